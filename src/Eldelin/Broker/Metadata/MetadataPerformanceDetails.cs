/*
 * Presents a chosen subset of a performance's tracks, plus an optional work, as a performance that
 * can be read and sorted. SetTracks copies the tracks and groups them by album in the order set by
 * AlbumLiteQualityComparer. It then caches the running time of the first album and the highest
 * track popularity, and the accessors return these cached values. OnThreadExit passes the exit on
 * to every track, then checks media availability for this location; if it changed, it takes a
 * write barrier, stores the flag and raises the shared Changed event. The explicit
 * ISortablePerformance members build dates and sort keys by walking the tracks in their stored
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eldelin.Broker.Api;
using Eldelin.Broker.Music;
using Eldelin.Concurrency;
using Zalsabex;

namespace Eldelin.Broker.Metadata
{
    public class
        MetadataPerformanceDetails : SharedObject<MetadataPerformanceDetails, MediaThread>, Performance,
            ISortablePerformance
    {
        /// <summary>
        /// One static Event shared by all instances; every instance passes it to AddHandler,
        /// RemoveHandler and FireEvent.
        /// </summary>
        private static
            Eldelin.Concurrency.Event<Action<PerformanceLite>> ChangedEvent = new Event
                <Action<PerformanceLite>>();

        private readonly Context _metacx;
        private readonly PerformanceLite _performance;

        /// <summary>
        /// Last availability seen by OnThreadExit; it starts false, so the first check that returns
        /// true raises Changed.
        /// </summary>
        bool _isavailable;

        private DataList<Track> _tracks;

        private WorkLite _work;

        /// <summary>
        /// Sum of LengthSeconds over the tracks on the first (primary) album only, and 0 when there
        /// are no tracks.
        /// </summary>
        private int _lengthseconds;

        /// <summary>
        /// Null when no track's popularity is above 0.
        /// </summary>
        private double? _popularity;

        #region Actions

        /// <summary>
        ///     Create a performance made up of a set of tracks
        /// </summary>
        /// <param name="metacx"></param>
        /// <param name="performance">any old performance</param>
        /// <param name="tracks">a subset of the tracks on the original performance</param>
        /// <param name="work">the work; the performance's own work when null</param>
        internal MetadataPerformanceDetails(Context metacx,
            PerformanceLite performance, IEnumerable<Track> tracks = null, WorkLite work = null)
        {
            _metacx = metacx;


            _performance = performance;

            SetTracks(tracks);

            // SetWork falls back to _performance.Work, so _performance has to be assigned before
            // this call.
            SetWork(work);
        }

        internal void SetWork(WorkLite work)
        {
            _work = work != null
                ? ((WorkLite)work)
                : (_performance).Work;
        }

        internal void SetTracks(IEnumerable<Track> tracks)
        {
            //  We have to actually copy the data because the performance might be stopped and started and then mutate
            //  which means that the player could see a change it wasn't expecting resulting in crashes.

            if (tracks != null)
            {
                // materialize the tracks
                tracks = tracks.ToList();

                // sort the albums by quality so the best one comes first 
                var albums = tracks.Select(x => x.Album)
                    .Distinct()
                    .ToList();

                albums.Sort(AlbumLiteQualityComparer.Instance);

                // sort the tracks by album
                var new_set = new List<Track>();

                // Tracks keep their original order within each album. For example, tracks A1, B1,
                // A2 with album B ranked first become B1, A1, A2.
                foreach (var album in albums)
                    foreach (var x in tracks)
                        if (x.Album == album)
                            new_set.Add(x);

                tracks = new_set;
            }

            // make a copy of the track list 
            _tracks = (tracks != null) ? tracks.ToDataList() : EmptyDataList<Track>.Instance;

            // sum the length in seconds of the tracks on the primary album
            if (_tracks.Count > 0)
            {
                // Example: album X tracks of 200 and 300 seconds and an album Y track of 250
                // seconds give 500 when X comes first.
                var primaryalbum = _tracks[0].Album;

                _lengthseconds = 0;

                foreach (var track in _tracks)
                    if (track.Album == primaryalbum)
                        _lengthseconds += track.LengthSeconds;
            }
            else
            {
                _lengthseconds = 0;
            }

            // run through the tracks in the performance and find the most popular one.
            _popularity = null;
            // The running maximum starts from 0, so popularities 0.4 then 0.7 give 0.7, while
            // all-zero popularities leave null.
            foreach (var track in _tracks)
                if (track.Popularity > (_popularity ?? 0))
                    _popularity = track.Popularity;
        }

        /// <summary>
        /// Availability is read through the passed context's state, but for the LocationId of the
        /// context this instance was built with.
        /// </summary>
        internal void OnThreadExit(Context metacx)
        {
            if (_tracks != null)
                foreach (var track in _tracks)
                    ((MetadataTrackDetails)track).OnThreadExit(metacx);

            var availability = metacx.State.GetIsMediaAvailable(metacx.State.BrokerId, _metacx.LocationId);

            if (_isavailable != availability)
            {
                // Raised only after the barrier and the new value are in place, so handlers
                // observe the updated availability.
                WriteBarrier(false);

                _isavailable = availability;

                OnChanged();
            }
        }

        protected override MetadataPerformanceDetails Copy()
        {
            // Shallow clone: the copy shares the track list, work and underlying performance with
            // this instance.
            return (MetadataPerformanceDetails)MemberwiseClone();
        }

        #endregion

        #region Accessors

        public NullDateValue FocusDate
        {
            get
            {
                // Earliest start date if any track has one, otherwise the latest end date,
                // otherwise Empty.
                if (_tracks.Any(x => x.PerformanceStartDate != null))
                    return _tracks.Min(x => x.PerformanceStartDate.ToNullDateValue());
                if (_tracks.Any(x => x.PerformanceEndDate != null))
                    return _tracks.Max(x => x.PerformanceEndDate.ToNullDateValue());

                return NullDateValue.Empty;
            }
        }

        public long PerformanceId
        {
            // Goes through Read, whereas the ISortablePerformance version reads _performance
            // directly.
            get { return Read(self => _performance.PerformanceId); }
        }

        public Broker.Api.Broker Broker
        {
            get { return Modules.Core.Api; }
        }


        public MediaSource Source
        {
            get { return _metacx.Source; }
        }

        public WorkLite Work
        {
            get { return Read(self => self._work); }
        }

        public int? LengthSeconds
        {
            // Never null here; an empty track list yields 0.
            get { return Read(self => self._lengthseconds); }
        }


        public bool IsExportSupported
        {
            get
            {
                return false;
            }
        }

        public bool IsHidden
        {
            get { return false; }
        }

        public bool? IsComplete
        {
            get
            {
                return Read(self => self._performance.IsComplete);
            }
        }

        public string Location
        {
            get { return null; }
        }

        public NullDate StartDate
        {
            get { return null; }
        }

        public NullDate EndDate
        {
            get { return null; }
        }

        public bool IsPick
        {
            get { return false; }
        }


        public DataList<Credit> Credits
        {
            get { return EmptyDataList<Credit>.Instance; }
        }

        public DataList<Track> Tracks
        {
            // Holds the reordered copy made by SetTracks, not the caller's sequence.
            get { return _tracks; }
        }

        public int TrackCount
        {
            get { return _tracks.Count; }
        }

        public double? Popularity
        {
            get { return _popularity; }
        }

        #endregion

        #region Changed events handling - notify clients that a change occured

        public event Action<PerformanceLite> Changed
        {
            add { AddHandler((Event)ChangedEvent, value); }

            remove { RemoveHandler((Event)ChangedEvent, value); }
        }

        private void OnChanged()
        {
            FireEvent(ChangedEvent,
                h => h((PerformanceLite)this));
        }

        #endregion

        public void Destroy()
        {
        }

        long ISortablePerformance.PerformanceId
        {
            get { return _performance.PerformanceId; }
        }

        /// <summary>
        /// Track dates are tried first, in the same way as FocusDate. After that, each track's
        /// album (which must cast to MetadataAlbumLite) is tried in track order: recording start,
        /// then recording end, then the album's own sortable date.
        /// </summary>
        NullDateValue ISortablePerformance.GetDate(SortEnv env)
        {
            if (_tracks.Any(x => x.PerformanceStartDate != null))
                return _tracks.Min(x => x.PerformanceStartDate.ToNullDateValue());
            if (_tracks.Any(x => x.PerformanceEndDate != null))
                return _tracks.Max(x => x.PerformanceEndDate.ToNullDateValue());

            // The first album with any date wins, so the quality ordering from SetTracks decides
            // which album's date is used.
            foreach (var track in _tracks)
            {
                var album = (MetadataAlbumLite)track.Album;

                if (album.RecordingStartDate.HasValue)
                    return album.RecordingStartDate;

                if (album.RecordingEndDate.HasValue)
                    return album.RecordingEndDate;

                var date = ((ISortableAlbum)album).GetDate(env);

                if (date.HasValue)
                    return date;
            }

            return NullDateValue.Empty;
        }

        ISortableAlbum ISortablePerformance.Album
        {
            get
            {
                // Returns the first track album implementing ISortableAlbum. With no tracks, or
                // none qualifying, it throws.
                foreach (var track in _tracks)
                {
                    var album = track.Album as ISortableAlbum;

                    if (album != null)
                        return album;
                }

                throw new InvalidOperationException("tried to sort a performance with no album by album");
            }
        }

        private string GetCreditsSortKey(SortEnv env, CreditType type)
        {
            // find the performers
            var performers = new List<ISortablePerformer>();

            // Collects distinct performers of the requested credit type in first-seen order across
            // all tracks.
            foreach (var track in _tracks)
                foreach (var credit in track.Credits)
                    if (credit.Type == type && !performers.Contains((ISortablePerformer)credit.Performer))
                        performers.Add((ISortablePerformer)credit.Performer);

            if (performers.Count == 0)
                return null;

            if (performers.Count == 1)
                return performers[0].GetPerformerSortKey(env);

            // if there are multiple people then mash up the sortkeys to reflect the
            // sorting across the the list of credits.
            var keys = new string[performers.Count];

            var ix = 0;

            foreach (var performer in performers)
                keys[ix++] = performer.GetPerformerSortKey(env);

            // Example: conductors X then Y give "keyX keyY", space-separated, in first-seen order.
            return string.Join(" ", keys);
        }

        string ISortablePerformance.GetLabelsSortKey(SortEnv env)
        {
            // Only the first track's album is examined, because every branch returns on the first
            // pass. With no tracks the result is null.
            foreach (var track in _tracks)
            {
                var album = (MetadataAlbumLite)track.Album;

                if (album.Labels.Count == 0)
                    return null;

                if (album.Labels.Count == 1)
                    return KeyNameHelper.DefaultSortKey(album.Labels[0], false);

                // At most three labels are used; four labels give the keys of the first three
                // joined by spaces.
                return string.Join(" ", album.Labels.Take(3).Select(x => KeyNameHelper.DefaultSortKey(x, false)));
            }

            return null;
        }

        string ISortablePerformance.GetConductorsSortKey(SortEnv env)
        {
            return GetCreditsSortKey(env, CreditType.Conductor);
        }

        string ISortablePerformance.GetEnsemblesSortKey(SortEnv env)
        {
            return GetCreditsSortKey(env, CreditType.Ensemble);
        }

        string ISortablePerformance.GetMainPerformersSortKey(SortEnv env)
        {
            return GetCreditsSortKey(env, CreditType.Performer);
        }

        string ISortablePerformance.GetLocationSortKey(SortEnv env)
        {
            // Uses the underlying performance's location, while the Location property of this
            // class returns null.
            return KeyNameHelper.DefaultSortKey(_performance.Location, false);
        }
    }
}
