/*
 * Manages an editable grouping of library tracks into numbered discs, which Commit saves as one
 * album. Tracks arrive asynchronously through the broker's library API and are placed on the disc
 * whose number they carry. Every edit, here or in AlbumizerDisc, ends in Compute: it reassigns
 * tracks to discs, drops empty discs, refreshes each disc's summaries, and recomputes session-wide
 * flags, counts and the common directory prefix before raising Changed. Commit sends each track's
 * final disc and track numbers to the library in a single edit that gives all tracks one shared
 * album id.
 */
using System.Collections.Generic;
using System.Linq;
using Base;
using QuameRio;
using Zalsabex.Broker.Api;
using Eldelin;

namespace Zalsabex.Client.Models
{
    public class AlbumizerSession
    {
        /// <summary>
        /// albumn starts one above the album count, so the trailing finish(Success) after the loop
        /// is also needed and callbacks that arrive before the loop ends cannot reach zero early.
        /// With two albums it starts at 3 and reports after both lookups and the trailing call. The
        /// first failure is reported at once and later results are ignored; with no albums the
        /// trailing call alone reports success.
        /// </summary>
        public void AddAlbums(IList<AlbumBase> albums,
            System.Action<string> cb_result)
        {
            int albumn = albums.Count + 1;

            bool failed = false;

            var finish = new System.Action<Status>(status =>
            {
                if (failed)
                    return;

                if (status != Status.Success)
                {
                    failed = true;

                    cb_result((string)status);

                    return;
                }

                if (-- albumn == 0)
                    cb_result((string)status);
            });

            foreach (var album in albums)
            {
                // Each album needs two lookups: its track list including hidden tracks, then their
                // extended info. A failing status from either goes to finish, and tracks are added
                // only when both succeed.
                RootBase.Instance.Broker.Library.GetAlbumTrackLitesIncludingHidden(album,
                    tracklites =>
                    {
                        if (tracklites.IsSuccess)
                        {
                            RootBase.Instance.Broker.Library.GetExtendedTrackInfo(tracklites.Value, ExtendedTrackInfoIntent.Display, extinfos =>
                            {
                                if (extinfos.IsSuccess)
                                    _AddTracks(extinfos.Value);

                                finish(extinfos.Status);
                            });

                            return;
                        }

                        finish(tracklites.Status);
                    });
            }

            finish(Status.Success);
        }

        /// <summary>
        /// Both separator kinds are accepted when cutting CommonDirectoryPrefix back to a
        /// directory.
        /// </summary>
        internal static readonly char[] _slashes = ['\\', '/'];

        public bool SupportsFileSearch
        {
            get
            {
                return RootBase.Instance.Broker.Library.SupportsFileSearch;
            }
        }

        /// <summary>
        /// Search text is matched against tags and user-visible paths; on failure the callback gets
        /// the status and a null list.
        /// </summary>
        public void FileSearch(string terms, int count,
            System.Action<string, ListDataSource<FileSearchResult>> cb_result)
        {
            RootBase.Instance.Broker.Library.FileSearch(new FileSearchParameters
            {
                TextFilter = terms,
                TextFilterMatchesTags = true,
                TextFilterMatchesUserVisiblePath = true
            }, count, result =>
            {
                if (result.IsSuccess)
                    cb_result((string)result.Status, result.Value.ToListDataSource());
                else
                    cb_result((string)result.Status, null);
            });
        }

        public void MoveDisc(int oldidx, int newidx)
        {
            var d = _discs[oldidx];

            _discs.RemoveAt(oldidx);
            _discs.Insert(newidx, d);

            _did_reorder_discs = true;

            Compute();
        }

        public bool DidReorderDiscs
        {
            // A manual move counts only while disc numbers differ from their 1-based positions.
            get { return CanRenumberDiscs && _did_reorder_discs; }
        }

        public bool DidReorderAny
        {
            get; private set;
        }

        public bool DidReorderTracks
        {
            get; private set;
        }

        public string CommonDirectoryPrefix
        {
            get
            {
                return _common_directory_prefix;
            }
        }

        /// <summary>
        /// Every track, in disc and list order, gets a TrackEdit pointing at the same new
        /// AlbumEdit's id, with its current disc and track numbers. On success the callback
        /// receives the first track's album, so at least one track must be present.
        /// </summary>
        public void Commit(System.Action<string, AlbumBase> cb_result)
        {
            var edits = new LibraryEdit();
            var albumedit = new Zalsabex.Broker.Api.AlbumEdit();
            var tracks = _discs.SelectMany(x => x.Tracks).ToList();

            foreach (var track in tracks)
            {
                var trackedit = new Zalsabex.Broker.Api.TrackEdit { TrackId = track.Info.Track.TrackId };
                edits.Tracks.Add(trackedit);

                trackedit.AlbumId.EditValue = albumedit.AlbumId;
                trackedit.MediaNumber.EditValue = track.MediaNumber;
                trackedit.TrackNumber.EditValue = track.TrackNumber;
            }

            RootBase.Instance.Broker.Library.Edit(edits, editresult =>
            {
                if (editresult.IsSuccess)
                    cb_result((string)editresult.Status, tracks[0].Info.Track.Album);
                else
                    cb_result((string)editresult.Status, null);
            });
        }

        /// <summary>
        /// Same range logic as AlbumizerDisc.SelectToggle applied to discs: a shift-click sets
        /// every disc from the anchor to the clicked disc, inclusive, to the opposite of the
        /// clicked disc's state.
        /// </summary>
        public void SelectToggle(AlbumizerDisc disc, bool shifted)
        {
            if (shifted && _last_selected != null && _discs.Contains(_last_selected))
            {
                var value = !disc.IsSelected;

                bool active = false;
                foreach (var d in _discs)
                {
                    if (active) d._is_selected = value;

                    if (!active && (d == _last_selected || d == disc))
                        active = true;
                    else if (active && (d == _last_selected || d == disc))
                        active = false;

                    if (!active)
                        continue;

                    d._is_selected = value;

                    if (_last_selected == disc)
                        break;
                }
            }
            else
            {
                disc._is_selected = !disc._is_selected;
            }

            _last_selected = disc;

            Compute();
        }

        /// <summary>
        /// Clears both stored number overrides on every track; Compute then regroups tracks by the
        /// disc numbers they report after the reset.
        /// </summary>
        public void Revert()
        {
            foreach (var disc in _discs)
            {
                foreach (var track in disc.Tracks)
                {
                    track._tracknumber = track._medianumber = null;
                }
            }

            Compute();
        }

        /// <summary>
        /// media_number, when given, overrides the disc number of every added track; the callback
        /// gets the status whether or not tracks were added.
        /// </summary>
        public void AddTracks(int? media_number, IList<TrackBase> tracks,
            System.Action<string> cb_result)
        {
            RootBase.Instance.Broker.Library.GetExtendedTrackInfo(tracks, ExtendedTrackInfoIntent.Display, extinforesult =>
            {
                if (extinforesult.IsSuccess)
                    _AddTracks(extinforesult.Value, media_number);

                cb_result((string)extinforesult.Status);
            });
        }

        /// <summary>
        /// Tracks already in the session, matched by TrackId, are skipped. Incoming infos are taken
        /// in disc-then-track order, so discs created for them are appended in ascending number
        /// order.
        /// </summary>
        void _AddTracks(IList<ExtendedTrackInfo> infos, int? media_number = null)
        {
            var tracks = _discs
                .SelectMany(x => x.Tracks)
                .Select(x => x.Info.Track.TrackId)
                .ToSet();

            foreach (var info in infos.OrderBy(x => x.Track.MediaNumber).ThenBy(x => x.Track.TrackNumber))
            {
                if (tracks.Contains(info.Track.TrackId))
                    continue;

                Eldelin.Debug.WriteDebug("[client/albumizer] " + info.Track?.ToString());

                var atrack = new AlbumizerTrack(this, info);

                if (media_number != null)
                    atrack._medianumber = media_number;

                // _FindDisc reuses the disc with this number or appends a new one; Compute runs
                // once after the whole batch.
                atrack.Disc = _FindDisc(atrack);
            }

            Compute();
        }

        public void Discard()
        {
            foreach (var disc in Discs)
                disc.Discard();
        }

        public int DiscCount
        {
            get { return Discs.Count; }
        }

        public int TrackCount
        {
            get { return Discs.SelectMany(x => x.Tracks).Count(); }
        }

        public bool IsEdited
        {
            get; private set;
        }

        public bool HasDuplicateTracks
        {
            get; private set;
        }

        public int TidalTrackCount
        {
            get; private set;
        }

        public int QobuzTrackCount
        {
            get; private set;
        }

        public void MoveDiscsToDisc(IList<AlbumizerDisc> discs, int discn)
        {
            // The tracks are copied to a list first so the enumeration does not run over disc
            // lists while their tracks are renumbered.
            foreach (var track in discs.SelectMany(x => x.Tracks).ToList())
                track.MediaNumber = discn;

            Compute();
        }

        public void MoveTracksToDisc(IList<AlbumizerTrack> tracks, int discn)
        {
            foreach (var track in tracks)
                track.MediaNumber = discn;

            Compute();
        }

        /// <summary>
        /// Only discs still in the session are discarded and removed; other entries are ignored.
        /// </summary>
        public void RemoveDiscs(IList<AlbumizerDisc> discs)
        {
            foreach (var disc in discs)
            {
                if (Discs.Contains(disc))
                {
                    disc.Discard();
                    Discs.Remove(disc);
                }
            }

            Compute();
        }

        public void RemoveTracks(IList<AlbumizerTrack> tracks)
        {
            var found = false;

            // Every disc is searched, and found records whether any of them reported a removal.
            foreach (var disc in Discs)
                found = disc.RemoveTracks(tracks) || found;

            if (found)
                Compute();
        }

        public AlbumizerDisc CurrentDisc
        {
            get { return _current_disc; }

            set
            {
                _current_disc = value;

                Compute();
            }
        }

        /// <summary>
        /// The track snapshot lets every track be reassigned to the disc matching its current
        /// number, creating discs as needed, before any summary is computed.
        /// </summary>
        internal void Compute()
        {
            // Update disc information on all tracks.
            foreach (var track in _discs.SelectMany(x => x.Tracks).ToList())
                track.Disc = _FindDisc(track);

            _common_directory_prefix = null;
            HasDuplicateTracks = false;
            DidReorderAny = _did_reorder_discs;
            DidReorderTracks = false;

            TidalTrackCount = 0;
            QobuzTrackCount = 0;

            _selected_discs_count = 0;

            int media_number = 1;
            bool can_renumber_discs = false;
            bool can_sort_discs = false;
            int prev_media_number = 0;

            var tracks_by_number = new HashSet<System.Tuple<int, int>>();

            IsEdited = false;

            // Iterates over an array copy because discs left empty are removed inside the loop.
            // media_number is the 1-based position, so disc numbers [1,3] allow renumbering, and
            // [2,1] allow both renumbering and sorting.
            foreach (var disc in Discs.ToArray())
            {
                if (disc.Tracks.Count == 0)
                {
                    disc.Discard();
                    Discs.Remove(disc);
                }
                else
                {
                    disc.UpdateData();

                    if (disc.MediaNumber != media_number)
                        can_renumber_discs = true;
                    if (disc.MediaNumber < prev_media_number)
                        can_sort_discs = true;

                    prev_media_number = disc.MediaNumber;

                    if (disc.IsSelected)
                        ++_selected_discs_count;
                }

                if (disc.DidReorderTracks)
                {
                    DidReorderAny = true;
                    DidReorderTracks = true;
                }

                foreach (var track in disc.Tracks)
                {
                    if (track.IsEdited)
                        IsEdited = true;

                    // Duplicates are detected across the whole session by the (disc number, track
                    // number) pair.
                    if (!tracks_by_number.Add(System.Tuple.Create(track.MediaNumber, track.TrackNumber)))
                        HasDuplicateTracks = true;

                    if (track.Info.ContentSource == MediaSource.Tidal)
                        ++TidalTrackCount;
                    if (track.Info.ContentSource == MediaSource.Qobuz)
                        ++QobuzTrackCount;

                    // The first path becomes the prefix; a later path that does not start with it
                    // cuts it at the first differing character. For C:/M/Al/1 and C:/M/Am/2 the
                    // first difference is at index 6, giving C:/M/A.
                    if (track.Path != null)
                    {
                        if (_common_directory_prefix == null)
                        {
                            _common_directory_prefix = track.Path;
                        }
                        else if (!track.Path.StartsWith(_common_directory_prefix, System.StringComparison.Ordinal))
                        {
                            for (int ii = 0; ii < System.Math.Min(track.Path.Length, _common_directory_prefix.Length); ++ii)
                            {
                                if (track.Path[ii] != _common_directory_prefix[ii])
                                    _common_directory_prefix = track.Path.Substring(0, ii);
                            }
                        }
                    }
                }

                ++media_number;
            }

            // The prefix is cut back to its last separator, so C:/M/A becomes C:/M/; a prefix
            // already ending in a separator, or holding none, is kept. An empty result means
            // nothing is shared and becomes null.
            if (_common_directory_prefix != null)
            {
                var end = _common_directory_prefix.LastIndexOfAny(_slashes);
                if (end != -1 && end != _common_directory_prefix.Length - 1)
                    _common_directory_prefix = _common_directory_prefix.Substring(0, end + 1);
            }

            if (_common_directory_prefix == "")
                _common_directory_prefix = null;

            // A current disc that was removed as empty is replaced by the first remaining disc, or
            // by null if none remain.
            if (_current_disc != null && !_discs.Contains(_current_disc))
                _current_disc = _discs.FirstOrDefault();

            CanSortDiscs = can_sort_discs;
            CanRenumberDiscs = can_renumber_discs;

            OnChanged();
        }

        public bool CanSortDiscs
        {
            get; private set;
        }

        public bool CanRenumberDiscs
        {
            get; private set;
        }

        /// <summary>
        /// Numbers discs 1..n in list order and writes the fields directly on each disc and its
        /// tracks, so one Compute follows instead of one per call to the disc's MediaNumber setter.
        /// </summary>
        public void RenumberDiscs()
        {
            int media_number = 1;

            foreach (var disc in Discs)
            {
                disc._medianumber = media_number;

                foreach (var track in disc.Tracks)
                {
                    track._medianumber = media_number;
                    track.OnChanged();
                }

                ++media_number;
            }

            _did_reorder_discs = false;

            Compute();
        }

        public int SelectedDiscsCount
        {
            get { return _selected_discs_count; }
        }

        public bool AllDiscsSelected
        {
            // With no discs, 0 equals 0 and this reports true. The setter writes each disc's field
            // directly and then recomputes once.
            get { return _selected_discs_count == _discs.Count; }
            set
            {
                foreach (var disc in _discs)
                {
                    disc._is_selected = value;
                    disc.OnChanged();
                }

                Compute();
            }
        }

        /// <summary>
        /// Sorts discs by number and then each disc's tracks; every step runs its own Compute.
        /// </summary>
        public void SortAll()
        {
            SortDiscs();

            foreach (var disc in _discs)
            {
                disc.SortTracks();
            }
        }

        public void SortDiscs()
        {
            Discs.Replace(Discs.OrderBy(x => x.MediaNumber).ToList());

            _did_reorder_discs = false;

            Compute();
        }

        public event System.Action<AlbumizerSession> Changed;
        internal void OnChanged()
        {
            if (Changed != null)
                Changed(this);
        }

        public ListDataSource<AlbumizerDisc> Discs
        {
            get { return _discs; }
        }

        /// <summary>
        /// Returns the first disc with the track's number, or appends a new disc with that number;
        /// the track itself is not added here.
        /// </summary>
        private AlbumizerDisc _FindDisc(AlbumizerTrack track)
        {
            foreach (var disc in Discs)
            {
                if (disc.MediaNumber == track.MediaNumber)
                    return disc;
            }

            var newdisc = new AlbumizerDisc(this, track.MediaNumber);
            Discs.Add(newdisc);
            return newdisc;
        }

        public int MaxMediaNumber
        {
            // LINQ Max throws on an empty sequence, so this needs at least one disc.
            get { return _discs.Max(x => x.MediaNumber); }
        }

        /// <summary>
        /// Tracks are grouped by AutoGroupingKey within each disc, and all groups are handled in
        /// key order. The first group on a disc number keeps it; each later group whose first track
        /// has a taken number moves as a whole to one above the highest number claimed so far.
        /// Example: groups a and b both on disc 1 leave a on 1 and move b to 2, and Compute then
        /// regroups them into discs.
        /// </summary>
        public void AutoRemoveDuplicates()
        {
            var groups = new List<IGrouping<string, AlbumizerTrack>>();

            foreach (var disc in _discs.ToList())
                foreach (var group in disc.Tracks.ToLookup(x => x.AutoGroupingKey).ToList())
                    groups.Add(group);

            groups.Sort((x, y) => Zendazo.Lib.SmartComparer.Compare(x.Key, y.Key));

            var tracks_by_number = new HashSet<int>();

            foreach (var group in groups)
            {
                var group_list = group.ToList();

                // Has any of the tracks in this group held a number already?
                if (!tracks_by_number.Add(group_list[0].MediaNumber))
                {
                    // Move to this track to the next available number
                    var idx = tracks_by_number.Max() + 1;

                    foreach (var track in group_list)
                        track._medianumber = idx;

                    tracks_by_number.Add(idx);
                }
            }

            Compute();
        }

        public ListDataSource<AlbumizerDisc> SelectedDiscs
        {
            get { return _discs.Where(x => x.IsSelected).ToListDataSource(); }
        }

        private ListDataSource<AlbumizerDisc> _discs = new ListDataSource<AlbumizerDisc>();

        private int _selected_discs_count;

        /// <summary>
        /// Read through CommonDirectoryPrefix; null when no track has a path or the paths share
        /// nothing.
        /// </summary>
        public string _common_directory_prefix;

        bool _did_reorder_discs;

        /// <summary>
        /// Anchor disc for shift-click range selection.
        /// </summary>
        AlbumizerDisc _last_selected;

        AlbumizerDisc _current_disc;
    }
}
