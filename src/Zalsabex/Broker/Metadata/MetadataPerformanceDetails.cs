/*
 * Groups the tracks taken from media that make up one performance and exposes them through the
 * Performance and ISortablePerformance interfaces. The constructor runs SetTracks and then
 * SetWork: SetTracks orders the tracks by album quality and caches the running length and peak
 * popularity, and SetWork picks the work, falling back to the one on the performance. OnThreadExit
 * passes the exit on to each track, then refreshes the media availability flag and raises Changed
 * only when that flag flips. The sort members build dates and keys from the ordered tracks, their
 * credits and their albums.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Broker.Api;
using Zalsabex;
using Zalsabex.Broker.Modules;
using Zalsabex.Concurrency;

namespace Zalsabex.Broker.Metadata
{
    /// <summary>
    /// Represents a group of tracks that represent the same performance (same work and almost the same recording).
    /// </summary>
    public class MetadataPerformanceDetails : SharedObject<MetadataPerformanceDetails, MediaThread>, Performance, Zalsabex.Broker.Music.ISortablePerformance
    {
        #region Fields

        readonly Context _metacx;
        readonly PerformanceLite _performance;
        bool _isavailable;
        /// <summary>
        /// Never null after construction, because SetTracks stores the shared empty list when given
        /// null; tracks are grouped by album in album-quality order.
        /// </summary>
        DataList<Track> _tracks;
        WorkLite _work;
        /// <summary>
        /// Sum of the lengths of the tracks on the first album only, so copies of the same
        /// recording on other albums are not added twice.
        /// </summary>
        int _lengthseconds;
        /// <summary>
        /// Highest positive track popularity, or null when no track has one.
        /// </summary>
        double? _popularity;

        #endregion

        #region Construction

        /// <summary>
        /// The constructor is internal because we don't expect consumers to make these, only to get them by extraction from media
        /// </summary>
        internal MetadataPerformanceDetails(
            Context metacx, 
            PerformanceLite performance,
            IEnumerable<Track> tracks = null, 
            WorkLite work = null )  
        {
            _metacx = metacx;
            _performance = performance;
            SetTracks(tracks);
            SetWork(work);
        }

        /// <summary>
        /// A null argument falls back to the work on the underlying performance.
        /// </summary>
        internal void SetWork(WorkLite work)
        {
            if (work != null)
            {
                _work = work;
            }
            else
            {
                _work = _performance.Work;
            }
        }

        internal void SetTracks(IEnumerable<Track> tracks)
        {
            if (tracks != null)
            {
                // Materialised once, because the sequence is enumerated again for the album list
                // and for every album in the loop below.
                tracks = tracks.ToList();
                // Distinct albums, put in the order AlbumLiteQualityComparer defines, so the best
                // album's tracks come first.
                var albums = tracks.Select(x => x.Album).Distinct().ToList();
                albums.Sort(AlbumLiteQualityComparer.Instance);
                var newtracks = new List<Track>();
                // Regroups the tracks album by album, keeping their original order within each
                // album; for tracks A1 (album X), B1 (album Y), A2 (album X), with Y ranked first,
                // the result is B1, A1, A2.
                foreach (var album in albums)
                {
                    foreach (var track in tracks)
                    {
                        if (track.Album == album)
                        {
                            newtracks.Add(track);
                        }
                    }
                }
                tracks = newtracks;
            }
            if (tracks != null)
            {
                _tracks = tracks.ToDataList();
            }
            else
            {
                _tracks = EmptyDataList<Track>.Instance;
            }

            // Only tracks sharing the first track's album are summed; two albums each holding one
            // 300-second track give 300, not 600.
            if (_tracks.Count > 0)
            {
                var album = _tracks[0].Album;
                _lengthseconds = 0;
                foreach (var track in _tracks)
                {
                    if (track.Album == album)
                    {
                        _lengthseconds += track.LengthSeconds;
                    }
                }
            }
            else
            {
                _lengthseconds = 0;
            }

            // Starts at null and compares against GetValueOrDefault, which gives 0, so a
            // popularity of 0 or below is never stored and all-zero tracks leave the value null.
            _popularity = null;
            foreach (var track in _tracks)
            {
                if (track.Popularity != null && track.Popularity > _popularity.GetValueOrDefault())
                {
                    _popularity = track.Popularity;
                }
            }
        }

        internal void OnThreadExit(Context metacx)
        {
            if (_tracks != null)
            {
                // The cast requires every track in the list to be a MetadataTrackDetails.
                foreach (MetadataTrackDetails track in _tracks)
                {
                    track.OnThreadExit(metacx);
                }
            }

            // Availability is looked up for this broker at the location of the context held since
            // construction, not the context passed in.
            var isavailable = metacx.State.GetIsMediaAvailable(metacx.State.BrokerId, _metacx.LocationId);
            // The write follows WriteBarrier, and Changed fires only on a real flip, so repeated
            // exits with unchanged availability raise no event.
            if (_isavailable != isavailable)
            {
                WriteBarrier();
                _isavailable = isavailable;
                OnChanged();
            }
        }

        /// <summary>
        /// MemberwiseClone is shallow, so the copy shares the same track list, performance and work
        /// objects.
        /// </summary>
        protected override MetadataPerformanceDetails Copy()
        {
            return (MetadataPerformanceDetails)MemberwiseClone();
        }

        /// <summary>
        /// Returns the earliest track start date, or else the latest track end date, or else Empty;
        /// unlike GetDate it never falls back to album dates.
        /// </summary>
        public NullDateValue FocusDate
        {
            get
            {
                if (_tracks.Any(x => x.PerformanceStartDate != null))
                {
                    return _tracks.Min(x => x.PerformanceStartDate.ToNullDateValue());
                }
                if (_tracks.Any(x => x.PerformanceEndDate != null))
                {
                    return _tracks.Max(x => x.PerformanceEndDate.ToNullDateValue());
                }
                return NullDateValue.Empty;
            }
        }

        #endregion



        #region DB-2-backed fields

        public long PerformanceId { get { return Read(self => self._performance.PerformanceId); } }

        #endregion

        #region Implementation of Performance

        /// <summary>
        /// Taken from the core module rather than from the context.
        /// </summary>
        public Api.Broker Broker { get { return Modules.Core.Api; } }

        public MediaSource Source { get { return _metacx.Source; } }

        public WorkLite Work { get { return Read(self => self._work); } }

        public int? LengthSeconds { get { return Read(self => self._lengthseconds); } }

        public bool IsExportSupported { get { return false; } }

        public bool IsHidden { get { return false; } }

        public bool? IsComplete { get { return Read(self => self._performance.IsComplete); } }

        public string Location { get { return null; } }

        public NullDate StartDate { get { return null; } }

        public NullDate EndDate { get { return null; } }

        public bool IsPick { get { return false; } }

        public DataList<Credit> Credits { get { return EmptyDataList<Credit>.Instance; } }

        public DataList<Track> Tracks { get { return _tracks; } }

        public int TrackCount { get { return _tracks.Count; } }

        public double? Popularity { get { return _popularity; } }

        #endregion

        #region Notification

        /// <summary>
        /// Handlers are stored under the single static ChangedEvent key through the base class's
        /// AddHandler and RemoveHandler.
        /// </summary>
        public event Action<PerformanceLite> Changed
        {
            add { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }

        void OnChanged()
        {
            FireEvent(ChangedEvent, h => { h(this); });
        }

        static readonly Event<Action<PerformanceLite>> ChangedEvent = new Event<Action<PerformanceLite>>();

        #endregion

        #region Thread Relationships

        public void Destroy()
        {
        }

        #endregion

        #region Implementation of ISortablePerformance

        long Music.ISortablePerformance.PerformanceId { get { return _performance.PerformanceId; } }

        /// <summary>
        /// Uses track dates first, then walks the tracks in album-quality order and returns the
        /// first album with a recording start, a recording end or its own sortable date. Every
        /// album must be a MetadataAlbumLite.
        /// </summary>
        NullDateValue Music.ISortablePerformance.GetDate(Music.SortEnv env)
        {
            if (_tracks.Any(x => x.PerformanceStartDate != null))
            {
                return _tracks.Min(x => x.PerformanceStartDate.ToNullDateValue());
            }
            if (_tracks.Any(x => x.PerformanceEndDate != null))
            {
                return _tracks.Max(x => x.PerformanceEndDate.ToNullDateValue());
            }
            foreach (var track in _tracks)
            {
                var album = (MetadataAlbumLite)track.Album;
                if (album.RecordingStartDate.HasValue)
                {
                    return album.RecordingStartDate;
                }
                if (album.RecordingEndDate.HasValue)
                {
                    return album.RecordingEndDate;
                }
                var date = ((Music.ISortableAlbum)album).GetDate(env);
                if (date.HasValue)
                {
                    return date;
                }
            }
            return NullDateValue.Empty;
        }

        /// <summary>
        /// Returns the first track album that implements ISortableAlbum, which is the best-ranked
        /// one; with no tracks, or none that qualify, it throws.
        /// </summary>
        Music.ISortableAlbum Music.ISortablePerformance.Album
        {
            get
            {
                foreach (var track in _tracks)
                {
                    var result = track.Album as Music.ISortableAlbum;
                    if (result != null)
                    {
                        return result;
                    }
                }
                throw new InvalidOperationException("tried to sort a performance with no album by album");
            }
        }

        /// <summary>
        /// Gathers the distinct performers of the given credit type across all tracks, in track
        /// order, and joins their sort keys with spaces: two conductors with keys "keyA" and "keyB"
        /// give "keyA keyB". It returns null when none match, and a single performer's key is
        /// returned unjoined.
        /// </summary>
        string GetCreditsSortKey(Music.SortEnv env, CreditType type)
        {
            var performers = new List<Music.ISortablePerformer>();
            foreach (var track in _tracks)
            {
                foreach (var credit in track.Credits)
                {
                    var performer = (Music.ISortablePerformer)credit.Performer;
                    if (credit.Type == type && !performers.Contains(performer))
                    {
                        performers.Add(performer);
                    }
                }
            }
            if (performers.Count == 0)
            {
                return null;
            }
            if (performers.Count == 1)
            {
                return performers[0].GetPerformerSortKey(env);
            }
            var keys = new string[performers.Count];
            var i = 0;
            foreach (var performer in performers)
            {
                keys[i++] = performer.GetPerformerSortKey(env);
            }
            return string.Join(" ", keys);
        }

        /// <summary>
        /// The loop returns on its first pass, so only the first track's album counts; at most
        /// three label keys are joined, and a performance with no tracks gives null.
        /// </summary>
        string Music.ISortablePerformance.GetLabelsSortKey(Music.SortEnv env)
        {
            foreach (var track in _tracks)
            {
                var album = (MetadataAlbumLite)track.Album;
                if (album.Labels.Count == 0)
                {
                    return null;
                }
                if (album.Labels.Count == 1)
                {
                    return KeyNameHelper.DefaultSortKey(album.Labels[0]);
                }
                return string.Join(" ", album.Labels.Take(3).Select(x => KeyNameHelper.DefaultSortKey(x)));
            }
            return null;
        }

        string Music.ISortablePerformance.GetConductorsSortKey(Music.SortEnv env)
        {
            return GetCreditsSortKey(env, CreditType.Conductor);
        }

        string Music.ISortablePerformance.GetEnsemblesSortKey(Music.SortEnv env)
        {
            return GetCreditsSortKey(env, CreditType.Ensemble);
        }

        string Music.ISortablePerformance.GetMainPerformersSortKey(Music.SortEnv env)
        {
            return GetCreditsSortKey(env, CreditType.Performer);
        }

        /// <summary>
        /// Uses the performance's own location, although the Location property of this class
        /// returns null.
        /// </summary>
        string Music.ISortablePerformance.GetLocationSortKey(Music.SortEnv env)
        {
            return KeyNameHelper.DefaultSortKey(_performance.Location);
        }

        #endregion
    }
}
