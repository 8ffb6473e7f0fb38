/*
 * Holds the tracks that share one disc number inside an albumizer session, and keeps per-disc
 * summaries and selection. Edits such as moving, sorting, renumbering or reselecting tracks change
 * the list or the internal fields and then call the session's Compute. Compute reassigns tracks to
 * discs, drops empty discs and calls UpdateData here. UpdateData rebuilds every summary property
 * and duplicate flag from the current track order, then raises Changed on each track and on the
 * disc, so listeners only see fully recomputed values.
 */
using System.Collections.Generic;
using System.Linq;
using QuameRio;

namespace Zalsabex.Client.Models
{
    public class AlbumizerDisc
    {
        public AlbumizerDisc(AlbumizerSession session, int medianumber)
        {
            _session = session;
            _medianumber = medianumber;
        }

        public event System.Action<AlbumizerDisc> Changed;

        internal void OnChanged()
        {
            if (Changed != null)
                Changed(this);
        }

        public ListDataSource<AlbumizerTrack> Tracks
        {
            get { return _tracks; }
        }

        public int MediaNumber
        {
            get
            {
                return _medianumber;
            }

            set
            {
                // Each track's stored number is written directly and announced, and the disc's own
                // number is set before the single Compute, so regrouping sees the disc and its
                // tracks carrying the same value.
                foreach (var track in Tracks)
                {
                    track._medianumber = value;
                    track.OnChanged();
                }

                _medianumber = value;

                _session.Compute();
            }
        }

        /// <summary>
        /// Removes whichever of the given tracks are on this disc and discards them; tracks from
        /// other discs are ignored. Returns true if at least one was removed and leaves the
        /// recompute to the caller.
        /// </summary>
        internal bool RemoveTracks(IList<AlbumizerTrack> tracks)
        {
            var found = false;

            foreach (var track in tracks)
            {
                if (Tracks.Remove(track))
                {
                    track.Discard();
                    found = true;
                }
            }

            return found;
        }

        /// <summary>
        /// newidx indexes the list after the removal: for tracks [A,B,C], MoveTrack(0,2) gives
        /// [B,C,A]. The flag stays set until SortTracks or RenumberTracks clears it.
        /// </summary>
        public void MoveTrack(int oldidx, int newidx)
        {
            var d = _tracks[oldidx];

            _tracks.RemoveAt(oldidx);
            _tracks.Insert(newidx, d);

            _did_reorder_tracks = true;

            _session.Compute();
        }

        public bool DidReorderTracks
        {
            // A manual move is reported only while the numbers are out of 1..n order; if the moved
            // order already matches the numbering, nothing is reported.
            get { return _did_reorder_tracks && CanRenumberTracks; }
        }

        /// <summary>
        /// A plain click flips one track. A shift-click with an anchor still on this disc sets
        /// every track from the anchor to the clicked track, both ends included and in either
        /// direction, to the opposite of the clicked track's state. For [A,B,C,D] with anchor B and
        /// a click on D: B opens the range, C is inside it, D closes it, so B, C and D change and A
        /// is untouched.
        /// </summary>
        public void SelectToggle(AlbumizerTrack track, bool shifted)
        {
            if (shifted && _last_selected != null && _tracks.Contains(_last_selected))
            {
                var value = !track.IsSelected;

                bool active = false;
                foreach (var d in _tracks)
                {
                    if (active) d._is_selected = value;

                    if (!active && (d == _last_selected || d == track))
                        active = true;
                    else if (active && (d == _last_selected || d == track))
                        active = false;

                    if (!active)
                        continue;

                    d._is_selected = value;

                    // Shift-clicking the anchor itself makes a one-track range, so the loop stops
                    // right after setting it.
                    if (_last_selected == track)
                        break;
                }
            }
            else
            {
                track._is_selected = !track._is_selected;
            }

            _last_selected = track;

            _session.Compute();
        }

        /// <summary>
        /// media_number holds the previous track's number and min_track_number the 1-based
        /// position. Example: track numbers [1,3,2] set CanRenumberTracks (3 at position 2) and
        /// CanSortTracks (2 after 3).
        /// </summary>
        internal void UpdateData()
        {
            int media_number = 0;
            int min_track_number = 1;

            _selected_tracks_count = 0;
            IsFileMediaNumberMixed = false;
            FileMediaNumber = null;
            IsDirectoryMixed = false;
            Directory = null;
            IsAlbumArtistMixed = false;
            AlbumArtist = null;
            IsAlbumTitleMixed = false;
            AlbumTitle = null;
            CanRenumberTracks = false;
            CanSortTracks = false;
            LengthSeconds = 0;

            foreach (var track in Tracks)
            {
                if (track.TrackNumber != min_track_number)
                    CanRenumberTracks = true;
                if (track.TrackNumber < media_number)
                    CanSortTracks = true;

                media_number = track.TrackNumber;
                ++min_track_number;

                if (track.IsSelected)
                    ++_selected_tracks_count;

                // AlbumTitle is cleared before the loop starts. Once it is
                // null because of a mix, each later track is compared against null.
                if (IsAlbumTitleMixed == false && AlbumTitle == null)
                    AlbumTitle = track.AlbumTitle;
                else if (AlbumTitle != track.AlbumTitle)
                {
                    AlbumTitle = null;
                    IsAlbumTitleMixed = true;
                }

                if (IsAlbumArtistMixed == false && AlbumArtist == null)
                    AlbumArtist = track.AlbumArtist;
                else if (AlbumArtist != track.AlbumArtist)
                {
                    AlbumArtist = null;
                    IsAlbumArtistMixed = true;
                }

                if (IsDirectoryMixed == false && Directory == null)
                    Directory = track.Directory;
                else if (Directory != track.Directory)
                {
                    Directory = null;
                    IsDirectoryMixed = true;
                }

                if (IsFileMediaNumberMixed == false && FileMediaNumber == null)
                    FileMediaNumber = track.FileMediaNumber;
                else if (FileMediaNumber != track.FileMediaNumber)
                {
                    FileMediaNumber = null;
                    IsFileMediaNumberMixed = true;
                }

                LengthSeconds += track.LengthSeconds ?? 0;
            }

            // The first track with a given number is recorded and its flag is reset; any later
            // track with that number marks both itself and the recorded track. For numbers
            // [1,2,2], the second and third tracks are flagged and the first stays clear.
            var seen_track_numbers = new Dictionary<int, AlbumizerTrack>();
            HasDuplicateTracks = false;

            foreach (var track in Tracks)
            {
                AlbumizerTrack other;
                if (seen_track_numbers.TryGetValue(track.TrackNumber, out other))
                {
                    track.IsDuplicateTrack = other.IsDuplicateTrack = true;

                    HasDuplicateTracks = true;
                }
                else
                {
                    seen_track_numbers[track.TrackNumber] = track;
                    track.IsDuplicateTrack = false;
                }
            }

            // Changed fires only after every summary and flag is rebuilt, tracks first and then
            // the disc.
            foreach (var track in Tracks)
                track.OnChanged();

            OnChanged();
        }

        public int LengthSeconds
        {
            get; set;
        }

        public int? FileMediaNumber
        {
            get; set;
        }

        public bool IsFileMediaNumberMixed
        {
            get; set;
        }

        public string Directory
        {
            get; set;
        }

        public bool IsDirectoryMixed
        {
            get; set;
        }

        public string AlbumArtist
        {
            get; set;
        }

        public bool IsAlbumArtistMixed
        {
            get; set;
        }

        public string AlbumTitle
        {
            get; set;
        }

        public bool IsAlbumTitleMixed
        {
            get; set;
        }

        public bool CanSortTracks
        {
            get; private set;
        }

        public bool CanRenumberTracks
        {
            get; private set;
        }

        public bool HasDuplicateTracks
        {
            get; private set;
        }

        /// <summary>
        /// Discards each track but leaves the track list as it is.
        /// </summary>
        internal void Discard()
        {
            foreach (var track in _tracks)
                track.Discard();
        }

        /// <summary>
        /// OrderBy is stable, so tracks with equal numbers keep their relative order. The cleared
        /// flag means a sorted list no longer counts as manually reordered.
        /// </summary>
        public void SortTracks()
        {
            Tracks.Replace(Tracks.OrderBy(x => x.TrackNumber).ToList());

            _did_reorder_tracks = false;

            _session.Compute();
        }

        public int SelectedTracksCount
        {
            get { return _selected_tracks_count; }
        }

        public bool AllTracksSelected
        {
            // An empty disc never reports all selected. The count comes from the last UpdateData
            // run.
            get { return _selected_tracks_count == _tracks.Count && _tracks.Count != 0; }
            set
            {
                // Writes each track's field directly and announces it, then a single Compute
                // refreshes the count.
                foreach (var track in _tracks)
                {
                    track._is_selected = value;
                    track.OnChanged();
                }

                _session.Compute();
            }
        }

        public bool IsSelected
        {
            get { return _is_selected; }

            set
            {
                _is_selected = value;

                _session.Compute();

                OnChanged();
            }
        }

        /// <summary>
        /// Numbers tracks 1..n in their current list order, so the displayed order becomes the
        /// numbering.
        /// </summary>
        public void RenumberTracks()
        {
            int track_number = 1;

            foreach (var track in Tracks)
            {
                track.TrackNumber = track_number;
                ++track_number;
            }

            _did_reorder_tracks = false;

            _session.Compute();
        }

        internal void FindDuplicateTracks()
        {

        }

        public ListDataSource<AlbumizerTrack> SelectedTracks
        {
            // Builds a new filtered list on each read, so the result does not follow later
            // selection changes.
            get { return _tracks.Where(x => x.IsSelected).ToListDataSource(); }
        }

        /// <summary>
        /// The session writes this directly when renumbering discs, bypassing the MediaNumber
        /// setter.
        /// </summary>
        internal int _medianumber;

        private ListDataSource<AlbumizerTrack> _tracks = new ListDataSource<AlbumizerTrack>();

        private AlbumizerSession _session;
        internal bool _is_selected;

        private int _selected_tracks_count;

        private bool _did_reorder_tracks;

        /// <summary>
        /// Anchor for shift-click ranges; it is ignored once that track is no longer on this disc.
        /// </summary>
        private AlbumizerTrack _last_selected;
    }
}
