/*
 * Represents one music performance in the library and keeps the library's indexes in step with it.
 * Loading from PerformanceLiteData moves the performance's internal and external ids in the id
 * index, updates the work dependency and the work back reference, then dirties the work's merge
 * keys. Each mutator that changes references calls OnDead first and OnAlive afterwards, but only
 * when HasReferences is true, so the old work is released and the new one retained around the
 * change. Tracks arrive through AddTrack and are sorted lazily; OnCompute then folds export
 * support, play history, popularity and length from every track. The sorting interface derives
 * dates, album, location, credit and label keys from the tracks in sorted order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Broker.Api;
using Eldelin.Broker.Api;
using Eldelin.Broker.Core.Library;
using Eldelin.Concurrency;
using Zalsabex;

namespace Eldelin.Broker.Music
{
    public class LibraryPerformance : LibraryObject<LibraryPerformance>, PerformanceLite, FavoriteLite,
                                      ISortablePerformance, IToPersistentId<PersistentPerformanceId, TinyPersistentPerformanceId>
    {
        long _performanceid;                  // permanent id for this performance (this is the one used for external sources)
        long _timestamp;                      // don't use implementation detail in the library db's internal sequence
        long _workid;                         // id of the canonical work over this performance
        LibraryWork _work;                    // backref
        /// <summary>
        /// Starts as an empty array, not null, so GetPlayCount and GetLastPlay can iterate before
        /// the first OnCompute; OnCompute rebuilds it from the tracks.
        /// </summary>
        internal LibraryProfileLastPlay[] _lastplay = EmptyArray<LibraryProfileLastPlay>.Instance;

        // Computed
        int _lengthseconds;                                       // computed from sum of tracks
        bool _isidentified;                                       // is this proper? or should we use a track?
        /// <summary>
        /// Each id in this list that differs from _performanceid is registered in the library's id
        /// index pointing at this object; each load replaces the whole list.
        /// </summary>
        ShortList<long> _sourceids;                               // complete set of external performance ids
        /// <summary>
        /// Kept in sorted order through _EnsureSorted, so First and the first-track loops below see
        /// the lowest track by sort order.
        /// </summary>
        CheapSet<LibraryTrack> _tracks;                           // one or more media files found on drives managed by media scanner
        bool _tracksortdirty;                                     // true iff we've added a track but haven't resorted yet
        bool _isexportsupported;                                  // should we ever consider this performance exportable?
        bool? _iscomplete;                                        // os performances are all "true", discography might be partial
        double? _popularity;

        /// <summary>
        /// All fields are still default here, so the first _Load sees id 0, work id 0 and a null
        /// work.
        /// </summary>
        public LibraryPerformance(LibraryMutationEnv env, PerformanceLiteData performance)
        {
            env.Dirty(this, true, DirtyFlag.Load);
            _Load(env, performance);
        }

        /// <summary>
        /// WriteBarrier runs before any field changes, and the Dirty call marks this existing
        /// object as reloaded.
        /// </summary>
        public void Load(LibraryMutationEnv env, PerformanceLiteData performance)
        {
            WriteBarrier();
            env.Dirty(this, false, DirtyFlag.Load);
            _Load(env, performance);
        }

        public override void Dirty(LibraryMutationEnv env)
        {
            env.Dirty(this, false, DirtyFlag.Load);
        }

        /// <summary>
        /// The missing-work check throws before any index is touched, so a failed load leaves
        /// indexes and fields as they were.
        /// </summary>
        void _Load(LibraryMutationEnv env, PerformanceLiteData performance)
        {
            var new_work = env.Library.GetWorkById(performance.WorkId, false, false);
            // Kept because the work dependency below must be removed under the id it was added
            // with, and _performanceid may be reassigned first.
            var old_performanceid = _performanceid;
            if (new_work == null) {
                throw new Exception(string.Format("missing work {0} ({1}). can't load performance",
                                                  performance.WorkId, TinySooid.Get(performance.WorkId)));
            }

            // internal id
            if (performance.PerformanceId != _performanceid) {
                // Moves the index entry from the old internal id to the new one; on the first load
                // the old id is the default 0.
                env.Library.RemovePerformanceById(_performanceid);
                _performanceid = performance.PerformanceId;
                env.Library.InsertPerformanceById(_performanceid, this);
            }

            // external ids
            foreach (var id in _sourceids) {
                if (id != _performanceid) {
                    env.Library.RemovePerformanceById(id);
                }
            }
            _sourceids = new ShortList<long>(performance.SourcePerformanceIds);
            foreach (var id in _sourceids) {
                if (id != _performanceid) {
                    env.Library.InsertPerformanceById(id, this);
                }
            }

            // scalar fields & references to self / our work
            if (HasReferences)
                OnDead(env);

            // update external references
            if (_workid != 0)
                env.Library.RemoveWorkDependency(_workid, old_performanceid);
            _workid = performance.WorkId;
            if (_workid != 0)
                env.Library.AddWorkDependency(_workid, _performanceid);

            // update backrefs
            if (!ReferenceEquals(new_work, _work)) {
                env.Library.RemovePerformanceByWork(this, _work);
                _work = new_work;
                env.Library.AddPerformanceByWork(this, _work);
            }

            // scalar fields
            _isidentified = performance.IsIdentified;
            _iscomplete = performance.IsComplete;

            // Retains the new work and adds this performance to it, pairing with the OnDead call
            // above.
            if (HasReferences)
                OnAlive(env);

            // the rest
            _timestamp = 0;
            _EnsureSorted();
            // Every merge key of the current work is dirtied, because the set of performances
            // under that work may have changed.
            foreach (var key in _work.MergeKeys) {
                env.DirtyWorkMerge(key);
            }
            env.Dirty(this, false, DirtyFlag.Load);
        }

        /// <summary>
        /// Swaps only the work object; _workid and the work dependency are left as they were.
        /// Passing the current work is a no-op.
        /// </summary>
        public void SetWorkFromMerge(LibraryMutationEnv env, LibraryWork work)
        {
            if (ReferenceEquals(work, _work))
                return;

            if (HasReferences)
                OnDead(env);
            env.Dirty(this, false, DirtyFlag.Load);

            env.Library.RemovePerformanceByWork(this, _work);
            _work = work;
            env.Library.AddPerformanceByWork(this, _work);

            if (HasReferences)
                OnAlive(env);
        }

        /// <summary>
        /// With references, this releases and then retains the same work, so the work is
        /// re-notified while the object is marked dirty.
        /// </summary>
        public void UpdatePerformerMappings(LibraryMutationEnv env)
        {
            if (HasReferences)
                OnDead(env);
            env.Dirty(this, false, DirtyFlag.Load);
            if (HasReferences)
                OnAlive(env);
        }

        /// <summary>
        /// Re-resolves _work from the stored _workid. GetWorkById may return null, and OnAlive and
        /// OnDead then skip the work.
        /// </summary>
        public void UpdateWorkMappings(LibraryMutationEnv env)
        {
            if (HasReferences)
                OnDead(env);
            env.Dirty(this, false, DirtyFlag.Load);
            env.Library.RemovePerformanceByWork(this, _work);
            _work = env.Library.GetWorkById(_workid, false, false);
            env.Library.AddPerformanceByWork(this, _work);
            if (HasReferences)
                OnAlive(env);
        }

        #region local functions

        void _EnsureSorted()
        {
            if (!_tracksortdirty)
                return;
            _tracksortdirty = false;
            // Only runs after AddTrack set the flag; RemoveTrack leaves the flag unchanged.
            _tracks.Sort();
        }
        #endregion

        #region Filter backrefs

        public void AddTrack(LibraryTrack track)
        {
            _tracks.Add(track);
            _tracksortdirty = true;
        }
        public void RemoveTrack(LibraryTrack track)
        {
            _tracks.Remove(track);
        }
        #endregion
        #region IAggregatable

        /// <summary>
        /// OnAlive and OnDead must stay symmetric: every Retain and AddPerformance here is undone
        /// by the Release and RemovePerformance below.
        /// </summary>
        public override void OnAlive(LibraryMutationEnv env)
        {
            if (_work != null) {
                env.Retain(_work);
                _work.AddPerformance(this);
            }
        }

        public override void OnDead(LibraryMutationEnv env)
        {
            if (_work != null) {
                env.Release(_work);
                _work.RemovePerformance(this);
            }
        }
        #endregion
        #region LibraryObject methods

        protected override LibraryPerformance Copy()
        {
            // MemberwiseClone is shallow, so the copy shares reference-typed fields such as
            // _lastplay and _work with the original.
            return (LibraryPerformance) MemberwiseClone();
        }
        #endregion
        #region IComputable

        /// <summary>
        /// Resets every aggregate, then folds over all tracks. Popularity starts null and takes a
        /// track's value only when it beats the current value, or zero while still null; tracks of
        /// 0.3, null and 0.7 give 0.7, while a lone 0.0 leaves it null.
        /// </summary>
        public override void OnCompute(LibraryMutationEnv env)
        {
            WriteBarrier(); // should never refer to a re-usable BitVector or IntStack

            _EnsureSorted();

            _isexportsupported = false;
            _lastplay = EmptyArray<LibraryProfileLastPlay>.Instance;
            _popularity = null;
            // Every track is visited, so play history and popularity gather from all tracks.
            foreach (var track in _tracks) {
                if (track.IsExportSupported) {
                    _isexportsupported = true;
                }
                if (track._lastplay.Length > 0)
                    _lastplay = LibraryUtils.AggregateMax(_lastplay, track._lastplay); // tracks are rarely aggregated
                if (track.Popularity != null && track.Popularity > _popularity.GetValueOrDefault())
                    _popularity = track.Popularity;
            }

            // With no tracks the sum is 0, so LengthSeconds reports 0 rather than null.
            _lengthseconds = _tracks.Sum(x => x.LengthSeconds);
        }

        internal int GetPlayCount(Guid profileid)
        {
            return _lastplay.FirstOrDefault(x => x.ProfileId == profileid).PlayCount;
        }

        /// <summary>
        /// Returns null when the profile has no entry in the aggregated history.
        /// </summary>
        internal DateTime? GetLastPlay(Guid profileid)
        {
            foreach (var x in _lastplay) {
                if (x.ProfileId == profileid) {
                    return x.LastPlay;
                }
            }
            return null;
        }


        #endregion

        #region Public accessors

        // The proper way to refer to this performance
        public long PerformanceId
        {
            get { return _performanceid; }
        }

        public long Timestamp
        {
            get { return _timestamp; }
        }

        public LibraryWork Work => _work;

        public int? LengthSeconds
        {
            // -1 is the sentinel for an unknown length and maps to null.
            get { return _lengthseconds == -1 ? null : (int?)_lengthseconds; }
        }

        public bool IsIdentified
        {
            get { return _isidentified; }
        }

        public bool? IsComplete
        {
            get { return _iscomplete; }
        }

        public bool IsExportSupported
        {
            get { return _isexportsupported; }
        }

        internal CheapSet<LibraryTrack> Tracks
        {
            get { return _tracks; }
        }

        public bool IsHidden
        {
            // Depends on sort order: only the first track's album decides, and a performance with
            // no tracks counts as hidden.
            get { return _tracks.IsEmpty || _tracks.First.Album.IsHidden; }
        }

        /// <summary>
        /// The maximum popularity score of the tracks
        /// Return null if not available
        /// </summary>
        public double? Popularity => _popularity;

        // All performance ids associated with this performance
        public ShortList<long> SourceIds
        {
            get { return _sourceids; }
        }
        #endregion

        public NullDateValue FocusDate
        {
            get
            {
                // Prefers the earliest start date over all tracks, then the latest end date, and
                // otherwise returns Empty.
                if (_tracks.Any(x => x.PerformanceStartDate.HasValue))
                    return _tracks.Min(x => x.PerformanceStartDate);
                if (_tracks.Any(x => x.PerformanceEndDate.HasValue))
                    return _tracks.Max(x => x.PerformanceEndDate);
                return NullDateValue.Empty;
            }
        }

        #region Serialization
        internal TransportDb.PerformanceMetadata ToTransportMetadata()
        {
            return new TransportDb.PerformanceMetadata {
                PerformanceId = PerformanceId,
                Work = Work.ToTransportMetadata(),
            };
        }

        /// <summary>
        /// Holds raw long ids, while ToPersistentId below converts each id with TinySooid.Get.
        /// </summary>
        public TinyPersistentPerformanceId ToTinyPersistentId()
        {
            return new TinyPersistentPerformanceId {
                BrokerId = Broker.Modules.Core.Api.BrokerId,
                LibraryPerformanceId = _performanceid,
                ExternalPerformanceIds = _sourceids.ToList(),
            };
        }

        public PersistentPerformanceId ToPersistentId()
        {
            return new PersistentPerformanceId {
                BrokerId = Broker.Modules.Core.Api.BrokerId,
                LibraryPerformanceId = TinySooid.Get(_performanceid),
                ExternalPerformanceIds = _sourceids.Select(x => TinySooid.Get(x)).ToList(),
            };
        }

        /// <summary>
        /// Matches on the internal id, or on any external id the two share; the nested loops
        /// compare every pair.
        /// </summary>
        public bool Matches(TinyPersistentPerformanceId tpid)
        {
            if (tpid.LibraryPerformanceId == _performanceid)
                return true;
            foreach (var id in tpid.ExternalPerformanceIds) {
                foreach (var x in _sourceids) {
                    if (id == x)
                        return true;
                }
            }

            return false;
        }

        public override string ToString()
        {
            return "LibraryPerformance[" + _performanceid + ", " + _work + "]";
        }
        #endregion

        // Event handling
        static readonly Event<Action<PerformanceLite>> ChangedEvent = new Event<Action<PerformanceLite>>();
        public override void OnChanged() { FireEvent(ChangedEvent, h => h(this)); }
        public event Action<PerformanceLite> Changed { add { AddHandler(ChangedEvent, value); } remove { RemoveHandler(ChangedEvent, value); } }

        #region PerformanceBase

        long PerformanceBase.PerformanceId { get { return _performanceid; } }
        Broker.Api.Broker PerformanceBase.Broker => Broker.Modules.Core.Api;
        MediaSource PerformanceBase.Source => MediaSource.L;

        #endregion
        #region PerformanceLite

        /// <summary>
        /// Interface reads go through Read; Credits, IsPick, Location and the dates return fixed
        /// empty values.
        /// </summary>
        WorkLite PerformanceLite.Work { get { return Read(self => self.Work); } }
        int PerformanceLite.TrackCount { get { return Read(self => self._tracks.Count); } }
        int? PerformanceLite.LengthSeconds { get { return Read(self => self.LengthSeconds); } }
        bool PerformanceLite.IsExportSupported { get { return Read(self => self.IsExportSupported); } }
        bool PerformanceLite.IsHidden { get { return Read(self => self.IsHidden); } }
        bool? PerformanceLite.IsComplete { get { return Read(self => self.IsComplete); } }
        DataList<Credit> PerformanceLite.Credits { get { return EmptyDataList<Credit>.Instance; } }
        bool PerformanceLite.IsPick { get { return false; } }
        string PerformanceLite.Location { get { return null; } }
        NullDate PerformanceLite.StartDate { get { return null; } }
        NullDate PerformanceLite.EndDate { get { return null; } }

        #endregion

        #region ISortablePerformance

        long ISortablePerformance.PerformanceId => _performanceid;


        /// <summary>
        /// Falls back in order: track start dates, then track end dates, then, track by track, the
        /// album's recording start date, its recording end date and its own sortable date. It
        /// returns at the first value found.
        /// </summary>
        NullDateValue ISortablePerformance.GetDate(SortEnv env)
        {
            if (_tracks.Any(x => x.PerformanceStartDate.HasValue))
                return _tracks.Min(x => x.PerformanceStartDate);

            if (_tracks.Any(x => x.PerformanceEndDate.HasValue))
                return _tracks.Max(x => x.PerformanceEndDate);

            foreach (var track in _tracks) {
                var album = track.Album;
                {
                    if (album.RecordingStartDate.HasValue)
                        return album.RecordingStartDate;
                    if (album.RecordingEndDate.HasValue)
                        return album.RecordingEndDate;
                }

                var date = ((ISortableAlbum)album).GetDate(env);
                if (date.HasValue)
                    return date;
            }

            return NullDateValue.Empty;
        }
        /// <summary>
        /// Returns the album of the first track in sorted order, or null when there are no tracks.
        /// </summary>
        public LibraryAlbum Album
        {
            get
            {
                foreach (var track in _tracks) {
                    return track.Album;
                }
                return null;
            }
        }
        /// <summary>
        /// Unlike Album, this skips tracks whose album is null, and it throws when no track has an
        /// album.
        /// </summary>
        ISortableAlbum ISortablePerformance.Album
        {
            get
            {
                foreach (var track in _tracks) {
                    var album = (ISortableAlbum)track.Album;
                    if (album != null)
                        return album;
                }
                throw new InvalidOperationException("tried to sort a performance with no album by album");
            }
        }

        /// <summary>
        /// Normalizes each location, drops duplicates and joins the rest with spaces in track
        /// order; locations "Vienna", "Berlin", "Vienna" give the keys for Vienna and Berlin.
        /// </summary>
        string ISortablePerformance.GetLocationSortKey(SortEnv env)
        {
            var locations = new List<string>();

            foreach (var track in _tracks) {
                if (track.PerformanceLocation != null) {
                    var location = KeyNameHelper.DefaultSortKey(track.PerformanceLocation);
                    if (!locations.Contains(location))
                        locations.Add(location);
                }
            }

           return string.Join(" ", locations);
        }

        /// <summary>
        /// Collects distinct performers with the given credit type across all tracks. It returns
        /// null when there are none and a single key without joining when there is one.
        /// </summary>
        string GetCreditsSortKey(SortEnv env, CreditType type)
        {
            var results = new List<ISortablePerformer>();

            foreach (var x in _tracks) {
                foreach (var credit in x.Credits) {
                    if (credit.Type == type && !results.Contains(credit.Performer))
                        results.Add(credit.Performer);
                }
            }

            switch (results.Count) {
                case 0: return null;
                case 1: return results[0].GetPerformerSortKey(env);
            }

            var keys = new string[results.Count];
            var i = 0;
            foreach (var x in results)
                keys[i++] = x.GetPerformerSortKey(env);
            return string.Join(" ", keys);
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
            return GetCreditsSortKey(env, CreditType.MainPerformer);
        }

        /// <summary>
        /// Only the first track's album is consulted, because every branch returns inside the first
        /// iteration. It joins up to three label sort keys, and returns null when there are no
        /// tracks or no labels.
        /// </summary>
        string ISortablePerformance.GetLabelsSortKey(SortEnv env)
        {
            foreach (var track in _tracks) {
                var album = track.Album;
                if (album.Labels.Count == 0)
                    return null;
                if (album.Labels.Count == 1)
                    return album.Labels[0].SortKey;
                return string.Join(" ", album.Labels.Take(3).Select(x => x.SortKey));
            }
            return null;
        }

        #endregion
    }
}
