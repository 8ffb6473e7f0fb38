/*
 * Keeps one library performance in step with the library's indexes and derives its data from its
 * tracks. Loading registers the object under its own id and under each source id, records a work
 * dependency, and files it in the per-work index. While the object has references, it retains its
 * work and is listed in it. Any change of work is therefore wrapped in OnDead before and OnAlive
 * after, which keeps retain and release balanced. OnCompute folds track data into cached
 * aggregates. The interface members read through Read, and the sort keys come from tracks and
 * their albums.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex;
using Zalsabex.Concurrency;
using MusicDb;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Modules;
using Zalsabex.Logging;
using BrokerCore = Zalsabex.Broker.Modules.Core;
using Eldelin.Broker.Music;

namespace Zalsabex.Broker.Music
{
    public class LibraryPerformance : LibraryObject<LibraryPerformance>, PerformanceLite, PerformanceBase, FavoriteLite, IToPersistentId<PersistentPerformanceId, TinyPersistentPerformanceId>, ISortablePerformance
    {
        long _performanceid;
        long _timestamp;
        long _workid;
        LibraryWork _work;
        int _lengthseconds;
        bool _isidentified;
        ShortList<long> _sourceids;
        CheapSet<LibraryTrack> _tracks;
        bool _tracksortdirty;
        bool _isexportsupported;
        bool? _iscomplete;
        double? _popularity;
        internal LibraryProfileLastPlay[] _lastplay = Array.Empty<LibraryProfileLastPlay>();

        public LibraryPerformance(LibraryMutationEnv env, PerformanceLiteData performance)
        {
            // A new object is marked dirty with isnew: true, while reloads pass false, so the
            // environment can tell a first load from a later one.
            env.Dirty(this, isnew: true, flags: DirtyFlag.Load);
            _Load(env, performance);
        }

        /// <summary>
        /// Reloads existing data, so the environment is marked with isnew false after the write
        /// barrier.
        /// </summary>
        public void Load(LibraryMutationEnv env, PerformanceLiteData performance)
        {
            WriteBarrier();
            env.Dirty(this, isnew: false, flags: DirtyFlag.Load);
            _Load(env, performance);
        }

        public override void Dirty(LibraryMutationEnv env)
        {
            env.Dirty(this, isnew: false, flags: DirtyFlag.Load);
        }

        void _Load(LibraryMutationEnv env, PerformanceLiteData performance)
        {
            // The work is resolved before any index changes, so a missing work throws and leaves
            // the registrations untouched.
            var work = env.Library.GetWorkById(performance.WorkId);
            // Captured before the id changes so that the old work dependency is removed under the
            // id it was added with.
            var oldperformanceid = _performanceid;
            if (work == null)
            {
                throw new Exception(
                    $"missing work {performance.WorkId} ({TinySooid.Get(performance.WorkId)}). can't load performance");
            }

            // On the first load the old id is the default 0, so the removal targets id 0 before
            // the real id is inserted.
            if (performance.PerformanceId != _performanceid)
            {
                env.Library.RemovePerformanceById(_performanceid);
                _performanceid = performance.PerformanceId;
                env.Library.InsertPerformanceById(_performanceid, this);
            }

            // The old source ids are dropped from the id index. An id equal to the performance id
            // is skipped so that the primary entry just registered stays in place.
            foreach (var sourceid in _sourceids)
            {
                if (sourceid != _performanceid)
                {
                    env.Library.RemovePerformanceById(sourceid);
                }
            }

            _sourceids = new ShortList<long>(performance.SourcePerformanceIds);
            foreach (var sourceid in _sourceids)
            {
                if (sourceid != _performanceid)
                {
                    env.Library.InsertPerformanceById(sourceid, this);
                }
            }

            // The old work is released here, before the fields change, and the new one is retained
            // by the OnAlive call below.
            if (HasReferences)
            {
                OnDead(env);
            }

            // A work id of 0 means no dependency, so nothing is removed or added for it.
            if (_workid != 0)
            {
                env.Library.RemoveWorkDependency(_workid, oldperformanceid);
            }

            _workid = performance.WorkId;

            if (_workid != 0)
            {
                env.Library.AddWorkDependency(_workid, _performanceid);
            }

            // The per-work index changes only when the resolved work object differs. A reload with
            // the same work keeps its entry.
            if (work != _work)
            {
                env.Library.RemovePerformanceByWork(this, _work);
                _work = work;
                env.Library.AddPerformanceByWork(this, _work);
            }

            _isidentified = performance.IsIdentified;
            _iscomplete = performance.IsComplete;

            if (HasReferences)
            {
                OnAlive(env);
            }

            _timestamp = 0;

            _EnsureSorted();

            // Uses the newly assigned work, so every merge key of that work is queued for a merge
            // pass.
            foreach (var key in _work.MergeKeys)
            {
                env.DirtyWorkMerge(key);
            }

            env.Dirty(this, isnew: false, flags: DirtyFlag.Load);
        }

        /// <summary>
        /// Swaps only the work object and leaves _workid alone, so the work dependency stays on the
        /// loaded work id. UpdateWorkMappings later resolves the work from that id again.
        /// </summary>
        public void SetWorkFromMerge(LibraryMutationEnv env, LibraryWork work)
        {
            if (work == _work)
            {
                return;
            }

            WriteBarrier();
            if (HasReferences)
            {
                OnDead(env);
            }

            env.Dirty(this, isnew: false, flags: DirtyFlag.Load);

            env.Library.RemovePerformanceByWork(this, _work);
            _work = work;
            env.Library.AddPerformanceByWork(this, _work);

            if (HasReferences)
            {
                OnAlive(env);
            }
        }

        /// <summary>
        /// Marks the object dirty and cycles release and retain so that dependants recompute. No
        /// fields change here.
        /// </summary>
        public void UpdatePerformerMappings(LibraryMutationEnv env)
        {
            if (HasReferences)
            {
                OnDead(env);
            }

            env.Dirty(this, isnew: false, flags: DirtyFlag.Load);

            if (HasReferences)
            {
                OnAlive(env);
            }
        }

        /// <summary>
        /// Re-resolves the work from the stored id, which undoes any work set by a merge.
        /// </summary>
        public void UpdateWorkMappings(LibraryMutationEnv env)
        {
            WriteBarrier();
            if (HasReferences)
            {
                OnDead(env);
            }

            env.Dirty(this, isnew: false, flags: DirtyFlag.Load);

            env.Library.RemovePerformanceByWork(this, _work);
            _work = env.Library.GetWorkById(_workid);
            env.Library.AddPerformanceByWork(this, _work);

            if (HasReferences)
            {
                OnAlive(env);
            }
        }

        /// <summary>
        /// The flag is set only by AddTrack, so removals and recomputes sort only after a track was
        /// added.
        /// </summary>
        void _EnsureSorted()
        {
            if (!_tracksortdirty)
            {
                return;
            }

            _tracksortdirty = false;

            _tracks.Sort();
        }

        public void AddTrack(LibraryTrack track)
        {
            WriteBarrier();
            _tracks.Add(track);
            _tracksortdirty = true;
        }

        public void RemoveTrack(LibraryTrack track)
        {
            WriteBarrier();
            _tracks.Remove(track);
        }

        public override void OnAlive(LibraryMutationEnv env)
        {
            if (_work != null)
            {
                env.Retain(_work);
                _work.AddPerformance(this);
            }
        }

        public override void OnDead(LibraryMutationEnv env)
        {
            if (_work != null)
            {
                env.Release(_work);
                _work.RemovePerformance(this);
            }
        }

        protected override LibraryPerformance Copy()
        {
            return (LibraryPerformance)MemberwiseClone();
        }

        /// <summary>
        /// Rebuilds every aggregate from scratch, so removed tracks leave nothing behind.
        /// </summary>
        public override void OnCompute(LibraryMutationEnv env)
        {
            WriteBarrier();

            _EnsureSorted();

            _isexportsupported = false;
             _lastplay = Array.Empty<LibraryProfileLastPlay>();
            _popularity = null;
            // Every track is visited, so last-play and popularity gather from all tracks.
            foreach (var track in _tracks)
            {
                // Export is supported if at least one track supports it.
                if (track.IsExportSupported)
                {
                    _isexportsupported = true;
                }

                if (track._lastplay.Length > 0)
                {
                    _lastplay = LibraryUtils.AggregateMax(_lastplay, track._lastplay);
                }

                // Takes the maximum over the tracks. For example, popularities 0.2 and 0.7 give
                // 0.7. With no tracks the value stays null.
                if (track.Popularity > (_popularity ?? -1))
                {
                    _popularity = track.Popularity;
                }
            }

            // An empty track set sums to 0.
            _lengthseconds = _tracks.Sum(x => x.LengthSeconds);
        }

        internal int GetPlayCount(Guid profileid)
        {
            // Reads the entry of the first aggregated last-play record that matches the profile.
            return _lastplay.FirstOrDefault(x => x.ProfileId == profileid).PlayCount;
        }

        internal DateTime? GetLastPlay(Guid profileid)
        {
            // The first matching profile wins. If the profile has no entry, the result is null.
            foreach (var lastplay in _lastplay)
            {
                if (lastplay.ProfileId == profileid)
                {
                    return lastplay.LastPlay;
                }
            }

            return null;
        }

        #region LibraryPerformance Properties

        public long PerformanceId => _performanceid;

        public long Timestamp => _timestamp;

        public LibraryWork Work => _work;

        /// <summary>
        /// Only the value -1 maps to null. Before the first OnCompute the field is 0, so the result
        /// is 0.
        /// </summary>
        public int? LengthSeconds => _lengthseconds != -1 ? _lengthseconds : (int?)null;

        public bool IsIdentified => _isidentified;

        public bool? IsComplete => _iscomplete;

        public bool IsExportSupported => _isexportsupported;

        internal CheapSet<LibraryTrack> Tracks => _tracks;

        /// <summary>
        /// An empty performance counts as hidden. Otherwise the album of the first track in set
        /// order decides.
        /// </summary>
        public bool IsHidden => _tracks.IsEmpty || _tracks.First.Album.IsHidden;

        public double? Popularity => _popularity;

        public ShortList<long> SourceIds => _sourceids;

        #endregion

        /// <summary>
        /// Prefers the earliest track start date, then the latest track end date, then Empty. For
        /// example, starts of 1960 and 1958 give 1958, even if some tracks have end dates.
        /// </summary>
        public NullDateValue FocusDate
        {
            get
            {
                if (_tracks.Any(x => x.PerformanceStartDate.HasValue))
                {
                    return _tracks.Min(x => x.PerformanceStartDate);
                }

                if (_tracks.Any(x => x.PerformanceEndDate.HasValue))
                {
                    return _tracks.Max(x => x.PerformanceEndDate);
                }

                return NullDateValue.Empty;
            }
        }

        internal TransportDb.PerformanceMetadata ToTransportMetadata()
        {
            return new TransportDb.PerformanceMetadata
            {
                PerformanceId = PerformanceId,
                Work = _work.ToTransportMetadata()
            };
        }

        /// <summary>
        /// Carries the raw ids, while ToPersistentId passes each id through TinySooid.Get.
        /// </summary>
        public TinyPersistentPerformanceId ToTinyPersistentId()
        {
            return new TinyPersistentPerformanceId
            {
                BrokerId = BrokerCore.Api.BrokerId,
                LibraryPerformanceId = _performanceid,
                ExternalPerformanceIds = _sourceids.ToList()
            };
        }

        public PersistentPerformanceId ToPersistentId()
        {
            return new PersistentPerformanceId
            {
                BrokerId = BrokerCore.Api.BrokerId,
                LibraryPerformanceId = TinySooid.Get(_performanceid),
                ExternalPerformanceIds = _sourceids.Select(x => TinySooid.Get(x)).ToList()
            };
        }

        /// <summary>
        /// Matches on the library id, or else on any external id that also appears among this
        /// performance's source ids.
        /// </summary>
        public bool Matches(TinyPersistentPerformanceId tpid)
        {
            if (tpid.LibraryPerformanceId == _performanceid)
            {
                return true;
            }

            foreach (var sourceid in tpid.ExternalPerformanceIds)
            {
                foreach (var id in _sourceids)
                {
                    if (sourceid == id)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public override string ToString()
        {
            return "LibraryPerformance[" + _performanceid + ", " + _work + "]";
        }

        #region PerformanceLite/Base

        long PerformanceBase.PerformanceId => _performanceid;

        Api.Broker PerformanceBase.Broker => BrokerCore.Api;

        MediaSource PerformanceBase.Source => MediaSource.Local;

        /// <summary>
        /// These members read through Read. Credits is always empty, IsPick is false, and Location
        /// and the dates are null.
        /// </summary>
        WorkLite PerformanceLite.Work => Read(x => x.Work);

        int PerformanceLite.TrackCount => Read(self => self._tracks.Count);

        int? PerformanceLite.LengthSeconds => Read(self => self.LengthSeconds);

        bool PerformanceLite.IsExportSupported => Read(self => self.IsExportSupported);

        bool PerformanceLite.IsHidden
        {
            get { return Read(x => x.IsHidden); }
        }

        bool? PerformanceLite.IsComplete => Read(x => x.IsComplete);

        DataList<Credit> PerformanceLite.Credits => EmptyDataList<Credit>.Instance;

        bool PerformanceLite.IsPick => false;

        string PerformanceLite.Location => null;

        NullDate PerformanceLite.StartDate => null;

        NullDate PerformanceLite.EndDate => null;

        #endregion

        #region Events

        /// <summary>
        /// Shared by all instances. AddHandler and RemoveHandler keep the handlers for each object,
        /// and OnChanged fires them with this object.
        /// </summary>
        static readonly Event<Action<PerformanceLite>> ChangedEvent = new Event<Action<PerformanceLite>>();

        public override void OnChanged()
        {
            FireEvent(ChangedEvent, h => h(this));
        }

        public event Action<PerformanceLite> Changed
        {
            add { this.AddHandler(ChangedEvent, value); }
            remove { this.RemoveHandler(ChangedEvent, value); }
        }

        #endregion

        long ISortablePerformance.PerformanceId => _performanceid;

        /// <summary>
        /// Extends FocusDate's order. If the tracks carry no dates, it walks the tracks in order
        /// and returns the first album recording start, recording end or album sort date that has a
        /// value.
        /// </summary>
        NullDateValue ISortablePerformance.GetDate(SortEnv env)
        {
            if (_tracks.Any(x => x.PerformanceStartDate.HasValue))
            {
                return _tracks.Min(x => x.PerformanceStartDate);
            }

            if (_tracks.Any(x => x.PerformanceEndDate.HasValue))
            {
                return _tracks.Max(x => x.PerformanceEndDate);
            }

            foreach (var track in _tracks)
            {
                var album = track.Album;
                if (album.RecordingStartDate.HasValue)
                {
                    return album.RecordingStartDate;
                }

                if (album.RecordingEndDate.HasValue)
                {
                    return album.RecordingEndDate;
                }

                var date = ((ISortableAlbum)album).GetDate(env);
                if (date.HasValue)
                {
                    return date;
                }
            }

            return NullDateValue.Empty;
        }

        /// <summary>
        /// Returns the first track's album, or null when there are no tracks.
        /// </summary>
        public LibraryAlbum Album
        {
            get
            {
                foreach (var track in _tracks)
                {
                    return track.Album;
                }

                return null;
            }
        }

        ISortableAlbum ISortablePerformance.Album
        {
            get
            {
                // Skips tracks without an album and throws if none has one, so callers may sort by
                // album only for performances that have an album.
                foreach (var track in _tracks)
                {
                    var album = track.Album;
                    if (album != null)
                    {
                        return album;
                    }
                }

                throw new InvalidOperationException("tried to sort a performance with no album by album");
            }
        }

        /// <summary>
        /// Returns the distinct location sort keys in track order, joined by spaces. It gives an
        /// empty string when no track has a location.
        /// </summary>
        string ISortablePerformance.GetLocationSortKey(SortEnv env)
        {
            var parts = new List<string>();
            foreach (var track in _tracks)
            {
                if (track.PerformanceLocation != null)
                {
                    var part = KeyNameHelper.DefaultSortKey(track.PerformanceLocation);
                    if (!parts.Contains(part))
                    {
                        parts.Add(part);
                    }
                }
            }

            return String.Join(" ", parts);
        }

        /// <summary>
        /// Collects the distinct performers of the given credit type across all tracks in
        /// first-seen order. It returns null for none, the single key for one, and the keys joined
        /// by spaces otherwise.
        /// </summary>
        string GetCreditsSortKey(SortEnv env, CreditType type)
        {
            var performers = new List<ISortablePerformer>();
            foreach (var track in _tracks)
            {
                foreach (var credit in track.Credits)
                {
                    if (credit.Type == type && !performers.Contains(credit.Performer))
                    {
                        performers.Add(credit.Performer);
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

            var parts = new string[performers.Count];
            var index = 0;
            foreach (var performer in performers)
            {
                parts[index++] = performer.GetPerformerSortKey(env);
            }

            return String.Join(" ", parts);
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

        /// <summary>
        /// Every branch returns during the first pass of the loop, so only the first track's album
        /// counts. It gives null when there are no tracks or no labels, and otherwise at most the
        /// first three label keys.
        /// </summary>
        string ISortablePerformance.GetLabelsSortKey(SortEnv env)
        {
            foreach (var track in _tracks)
            {
                var album = track.Album;
                if (album.Labels.Count == 0)
                {
                    return null;
                }

                if (album.Labels.Count == 1)
                {
                    return album.Labels[0].SortKey;
                }

                return String.Join(" ", album.Labels.Take(3).Select(x => x.SortKey));
            }

            return null;
        }
    }
}
