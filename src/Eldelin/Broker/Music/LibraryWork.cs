/*
 * Keeps one music work in the in-memory library in step with the WorkLiteData it is loaded from.
 * The constructor and Load both run _Load, which moves the work's registrations in the library's
 * by-id map, its performer dependencies and its merge-key map from the old values to the new ones.
 * When the work is referenced, _Load and UpdatePerformerMappings wrap their changes in OnDead and
 * OnAlive, so composers, period and form are released under the old values and retained under the
 * new ones. OnCompute later rebuilds the derived fields (images, performance counts, last plays,
 * profile data and data quality) from the attached performances. The WorkLite members expose this
 * state through this.Read, and the ISortableWork members supply the keys used for sorting and
 * filtering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using TransportDb;
using Eldelin.Concurrency;
using Eldelin.Broker.Api;
using Zalsabex.Broker.Api;
using Zalsabex;

namespace Eldelin.Broker.Music
{
    /// <summary>
    /// Each mutation goes through a LibraryMutationEnv, which is told through Dirty which kind of
    /// recompute the work needs. Copy uses MemberwiseClone, which is a shallow copy, so the
    /// original and the copy share any reference-typed collection until one of them replaces it.
    /// </summary>
    public class LibraryWork : 
       LibraryObject<LibraryWork>,
       WorkLite,
       WorkBase,
       FavoriteLite,
       IComparable<LibraryWork>,
       IToPersistentId<PersistentWorkId, TinyPersistentWorkId>,
       ISortableWork
    {
        /// <summary>
        /// Key under which this work is registered in the library's by-id map. _Load moves that
        /// registration when the loaded WorkId differs from this value.
        /// </summary>
        private long _workid;
        private long? _roonworkid;
        private long _timestamp;
        /// <summary>
        /// Composer row ids taken from the load. Each one is registered as a performer dependency
        /// of _workid and later resolved into _composers.
        /// </summary>
        private CheapValueSet<long> _composerids;
        /// <summary>
        /// Performer ids to leave out of _composers even when they also appear in _composerids.
        /// </summary>
        private CheapValueSet<long> _removecomposerids;
        /// <summary>
        /// Composers resolved by _LoadComposers. After that method runs the set is never empty,
        /// because the library's unknown composer is added when no id resolves.
        /// </summary>
        private CheapSet<LibraryPerformer> _composers;
        private string _title;
        private LibraryPeriod _period;
        private Instrumentation _instrumentation;
        private LibraryForm _form;
        private NullDateValue _startdate;
        private NullDateValue _enddate;
        private string _sortkey;
        private string _filterkey;
        private bool _isidentified;
        private bool _isgloballyinteresting;
        /// <summary>
        /// Score computed in OnCompute, starting at 1 and capped at 100.
        /// </summary>
        private int _dataquality;
        private bool _hasworklevelmetadata;
        private bool _isclassical;
        /// <summary>
        /// External source work ids. Each one that differs from _workid is also registered in the
        /// by-id map, and any entry here makes CanAutoMerge false.
        /// </summary>
        private ShortList<long> _sourceids;
        private CheapSet<Eldelin.Broker.Api.Image> _images;
        private CheapSet<LibraryPerformance> _performances;
        private bool _isexportsupported;
        /// <summary>
        /// Holds -1 when the load had no length; LengthSeconds turns that back into null.
        /// </summary>
        private int _lengthseconds;
        /// <summary>
        /// Raw merge keys. MergeKeys pairs each of them with every known composer before they are
        /// used in the library's merge-key map.
        /// </summary>
        private CheapSet<string> _mergekeys;
        private int _mergequality;
        private CatalogNumberData[] _catalognumbers = EmptyArray<CatalogNumberData>.Instance;
        private int _perfcount;
        private int _perfcount_includinghidden;
        private CheapSet<LibraryTag> _tags;
        /// <summary>
        /// The per-profile arrays below are filled by OnCompute and read by the profile getters
        /// near the end of the class.
        /// </summary>
        internal LibraryProfileFavoriteBanData[] _profilefavoritebandata = EmptyArray<LibraryProfileFavoriteBanData>.Instance;
        internal LibraryProfileListenLaterData[] _profilelistenlaterdata = EmptyArray<LibraryProfileListenLaterData>.Instance;
        internal LibraryProfileLastPlay[] _lastplay = EmptyArray<LibraryProfileLastPlay>.Instance;
        private double? _popularity;

        /// <summary>
        /// Passes true to Dirty, unlike the other call sites, and then loads. On this first _Load,
        /// _workid is still 0, so the work is registered under any non-zero WorkId.
        /// </summary>
        public LibraryWork(LibraryMutationEnv env,
                           WorkLiteData work)
        {
            env.Dirty(this, true, DirtyFlag.Load);
            _Load(env, work);
        }

        public override void Dirty(LibraryMutationEnv env)
        {
            env.Dirty(this, false, DirtyFlag.Load);
        }

        /// <summary>
        /// WriteBarrier runs before any field is touched, and the work is marked dirty for load
        /// before _Load changes its state.
        /// </summary>
        public void Load(LibraryMutationEnv env, WorkLiteData work)
        {
            WriteBarrier(false);
            env.Dirty(this, false, DirtyFlag.Load);
            _Load(env, work);
        }

        /// <summary>
        /// Built lazily on every enumeration as composer × key. For example, two known composers
        /// and three keys give six entries. A work whose only composer is the unknown composer
        /// gives none, so it never enters the merge-key map.
        /// </summary>
        public IEnumerable<WorkMergeKey> MergeKeys
        {
            get
            {
                foreach (var composer in _composers)
                {
                    if (!composer.IsUnknownComposer)
                    {
                        foreach (var key in _mergekeys)
                            yield return new WorkMergeKey(composer, key);
                    }
                }
            }
        }

        /// <summary>
        /// True only while the work has no source work ids.
        /// </summary>
        public bool CanAutoMerge
        {
            get { return _sourceids.Count < 1; }
        }

        /// <summary>
        /// The order of steps matters here. Ids are remapped first, then old references are
        /// released, then fields are replaced, merge keys are diffed and references are retained
        /// again.
        /// </summary>
        private void _Load(LibraryMutationEnv env,
                           WorkLiteData work)
        {
            // Insert or remove any inserted mappings for work ids 
            //
            if (work.WorkId != _workid)
            {
                // Drops the by-id entry for the old id before registering the work under the new
                // one.
                env.Library.RemoveWorkById(_workid);
                _workid = work.WorkId;
                env.Library.InsertWorkById(_workid, this);
            }

            // Unregisters the previous source ids first. Ids equal to _workid are skipped, because
            // removing them would delete the main registration made just above.
            foreach (long workid in _sourceids)
            {
                if (workid != _workid)
                    env.Library.RemoveWorkById(workid);
            }

            _sourceids = new ShortList<long>(work.SourceWorkIds);

            // Registers the new source ids. Again an id equal to _workid is skipped, since it is
            // already mapped.
            foreach (long workid in _sourceids)
            {
                if (workid != _workid)
                    env.Library.InsertWorkById(workid, this);
            }

            // Ensure any dependent search metadata tables are up to date
            if (HasReferences)
                OnDead(env);

            // At this point OnDead has run if the work is referenced, so the old composers, period
            // and form have been released. OnAlive at the end retains their replacements, which
            // keeps the retain counts balanced.
            _roonworkid = work.ZalsabexWorkId;
            _title = env.Library.Dedupe(work.Title);
            // The sort and filter keys are derived from the deduped title, and the results are
            // deduped as well.
            _sortkey = env.Library.Dedupe(KeyNameHelper.DefaultSortKey(_title, false));
            _filterkey = env.Library.Dedupe(KeyNameHelper.DefaultFilterKey(_title, true));
            _period = env.Library.GetPeriod(work.Period);
            _startdate = work.CompositionStartDate;
            _enddate = work.CompositionEndDate;
            _isidentified = work.IsIdentified;
            _isgloballyinteresting = work.IsGloballyInteresting;
            // A null length is stored as -1.
            _lengthseconds = work.LengthSeconds ?? -1;

            // Snapshot of the merge keys before composers and keys change. It is diffed against b
            // below.
            var a = MergeKeys.ToSet();

            // Apply updated mapping for composers to work
            foreach (long rowid in _composerids)
                env.Library.RemovePerformerDependency(rowid, _workid);

            // The dependencies of the old composer ids were removed just above. Only the new ids
            // are added back.
            _composerids = new CheapValueSet<long>(work.ComposerIds);
            _removecomposerids = new CheapValueSet<long>(work.RemoveComposerIds);

            foreach (long rowid in _composerids)
                env.Library.AddPerformerDependency(rowid, _workid);

            // Must run after _composerids and _removecomposerids have been replaced, because it
            // resolves composers from them.
            _LoadComposers(env);
            _mergequality = work.MergeQuality;
            _mergekeys.Clear();
            foreach (string key in work.MergeKeys)
                _mergekeys.Add(env.Library.Dedupe(key));

            // Merge keys after the reload. For example, if a = {A, B} and b = {B, C}, then A is
            // removed from the library map and C is added, while B is left alone.
            var b = MergeKeys.ToSet();

            // Update library merge key mapping if the merge keys they have changed

            foreach (var key in a.Except(b))
                env.Library.RemoveWorkByMergeKey(key, this);

            foreach (var key in b.Except(a))
                env.Library.AddWorkByMergeKey(key, this);

            // Left null when the load carries no instrumentation. The sort-key and API getters
            // treat null as "none".
            _instrumentation = work.Instrumentation != null ? new Instrumentation(env.Library, work.Instrumentation) : null;
            _catalognumbers = work.CatalogNumbers;
            _form = env.Library.GetForm(work.Form);

            // The timestamp is reset on every load.
            _timestamp = 0;
            _popularity = work.Popularity;

            // Ensure any dependent search metadata tables are up to date
            if (HasReferences)
                OnAlive(env);
        }

        /// <summary>
        /// Rebuilds _composers and _isclassical from the id sets. For example, with ids {1, 2} and
        /// remove ids {2}, only performer 1 is kept. If performer 1 is also unknown to the library,
        /// the unknown composer is used instead.
        /// </summary>
        private void _LoadComposers(LibraryMutationEnv env)
        {
            _composers.Clear();
            _isclassical = false;

            // Ids that do not resolve to a performer are ignored here and cannot exclude anything.
            var removecomposers = new List<LibraryPerformer>();
            foreach (var removeid in _removecomposerids)
            {
                var performer = env.Library.GetPerformerById(removeid, false, false);
                if (performer != null)
                {
                    removecomposers.Add(performer);
                }
            }

            bool unknowncomposer = true;
            foreach (var composerid in _composerids)
            {
                var performer = env.Library.GetPerformerById(composerid, false, false);
                // Skips ids that do not resolve, duplicate performers and excluded performers.
                // _isclassical becomes true if any kept composer is a classical composer.
                if (performer != null && !_composers.Contains(performer) && !removecomposers.Contains(performer))
                {
                    if (performer.IsClassicalComposer)
                        _isclassical = true;
                    _composers.Add(performer);
                    unknowncomposer = false;
                }
            }

            // Guarantees that _composers has at least one member, which the single-composer
            // branches of the sort-key methods rely on.
            if (unknowncomposer)
                _composers.Add(env.Library.GetUnknownComposer());
        }

        internal int MergeQuality
        {
            get { return _mergequality; }
        }

        /// <summary>
        /// Re-resolves composers from the stored ids without a full reload, using the same
        /// OnDead/OnAlive bracket and merge-key diff as _Load. Performer dependencies are left as
        /// they are, because the ids themselves do not change.
        /// </summary>
        public void UpdatePerformerMappings(LibraryMutationEnv env)
        {
            if (HasReferences)
                OnDead(env);

            var oldmergekeys = MergeKeys.ToSet();

            env.Dirty(this, false, DirtyFlag.Load);

            _LoadComposers(env);

            var newmergekeys = MergeKeys.ToSet();

            // Update library merge key mapping if the merge keys they have changed

            foreach (var key in oldmergekeys.Except(newmergekeys))
                env.Library.RemoveWorkByMergeKey(key, this);

            foreach (var key in newmergekeys.Except(oldmergekeys))
                env.Library.AddWorkByMergeKey(key, this);

            if (HasReferences)
                OnAlive(env);
        }

        /// <summary>
        /// Retains every composer, the period and the form, and registers this work with each
        /// composer. Tags are dirtied for recompute. OnDead undoes exactly this, so the two must
        /// stay symmetric.
        /// </summary>
        public override void OnAlive(LibraryMutationEnv env)
        {
            foreach (var performer in _composers)
            {
                env.Dirty(performer, false, DirtyFlag.Query_Discrete);
                env.Retain(performer);
                performer.AddWork(this);
            }

            if (_period != null)
                env.Retain(_period);

            if (_form != null)
                env.Retain(_form);

            foreach (var tag in _tags)
                env.Dirty(tag, false, DirtyFlag.Compute);
        }

        /// <summary>
        /// Mirror of OnAlive. It must run while _composers, _period and _form still hold the values
        /// that were retained.
        /// </summary>
        public override void OnDead(LibraryMutationEnv env)
        {
            foreach (var performer in _composers)
            {
                env.Dirty(performer, false, DirtyFlag.Query_Discrete);
                env.Release(performer);
                performer.RemoveWork(this);
            }

            if (_period != null)
                env.Release(_period);

            if (_form != null)
                env.Release(_form);

            foreach (var tag in _tags)
                env.Dirty(tag, false, DirtyFlag.Compute);
        }

        protected override LibraryWork Copy()
        {
            return (LibraryWork)MemberwiseClone();
        }

        /// <summary>
        /// Changes only the set of performances. The counts, images and last plays that depend on
        /// it change only on the next OnCompute.
        /// </summary>
        public void AddPerformance(LibraryPerformance performance)
        {
            _performances.Add(performance);
        }

        public void RemovePerformance(LibraryPerformance performance)
        {
            _performances.Remove(performance);
        }

        /// <summary>
        /// Recomputes every derived field from scratch, so results from an earlier run never carry
        /// over.
        /// </summary>
        public override void OnCompute(LibraryMutationEnv env)
        {
            WriteBarrier(false);

            _images.Clear();
            _isexportsupported = false;
            _lastplay = EmptyArray<LibraryProfileLastPlay>.Instance;
            _perfcount = _perfcount_includinghidden = 0;

            foreach (var performance in _performances)
            {
                // A performance without tracks is skipped entirely. It adds no image, no export
                // flag, no last play and no count.
                if (performance.Tracks.Count == 0)
                    continue;

                // New images are still accepted while five are held, so at most six distinct album
                // images are collected.
                if (_images.Count <= 5)
                {
                    // The image is taken from the album of the performance's first track.
                    var image = performance.Tracks.First.Album.MainImage;
                    if (image != null && !_images.Contains(image))
                        _images.Add(image);
                }

                _isexportsupported = _isexportsupported || performance.IsExportSupported;

                // Merges the last-play data of each performance into _lastplay with
                // LibraryUtils.AggregateMax.
                if (performance._lastplay.Length != 0)
                    _lastplay = LibraryUtils.AggregateMax(_lastplay, performance._lastplay);

                // Hidden performances count only toward the including-hidden total. When every
                // performance is hidden, _perfcount stays 0 and IsHidden is true.
                if (!performance.IsHidden)
                    ++_perfcount;
                ++_perfcount_includinghidden;
            }

            // Profile favorite, ban and listen-later data are looked up by the work id together
            // with the source ids.
            _profilefavoritebandata = env.Library.LoadProfileFavoriteBanData(_workid, _sourceids);
            _profilelistenlaterdata = env.Library.LoadProfileListenLaterData(_workid, _sourceids);

            _hasworklevelmetadata = false;

            // 
            // Data Quality [0, 100]
            //
            _dataquality = 1;

            // Worked example: an identified work (+30) with a period (+3), a form (+3) and three
            // performances (+2 × 5) scores 1 + 30 + 3 + 3 + 10 = 47.
            if (IsIdentified)
                _dataquality += 30;
            if (_composers.Any(x => x.AvatarCount > 0))
                _dataquality += 8;
            if (_period != null)
            {
                _dataquality += 3;
                _hasworklevelmetadata = true;
            }
            if (_form != null)
            {
                _dataquality += 3;
                _hasworklevelmetadata = true;
            }
            if (_startdate != NullDateValue.Empty)
            {
                _dataquality += 3;
                _hasworklevelmetadata = true;
            }
            if (_enddate != NullDateValue.Empty)
            {
                _dataquality += 3;
                _hasworklevelmetadata = true;
            }
            // Each performance beyond the first adds 5, so this term alone can exceed the cap,
            // which Math.Min then enforces.
            if (_performances.Count > 1)
                _dataquality += (_performances.Count - 1) * 5;
            _dataquality = Math.Min(100, _dataquality);
        }

        /// <summary>
        /// Flattens the tracks of all performances lazily, in set order.
        /// </summary>
        public IEnumerable<LibraryTrack> Tracks
        {
            get
            {
                foreach (var performance in _performances)
                {
                    foreach (var track in performance.Tracks)
                        yield return track;
                }
            }
        }

        /// <summary>
        /// Adds any composers not already present in the work's composer set. Does
        /// not add the composers as dependencies of this work but does inform them
        /// of this work for reference/compute change purposes
        /// </summary>
        /// <param name="env">Library mutation environment</param>
        /// <param name="composers">New composers to add</param>
        internal void MergeComposers(LibraryMutationEnv env, IEnumerable<LibraryPerformer> composers)
        {
            foreach (var composer in composers.Where(x => !_composers.Contains(x)))
            {
                _composers.Add(composer);
                // Retain and AddWork mirror OnAlive for the newly added composer only. A later
                // OnDead, which walks all of _composers, then releases it in balance.
                if (HasReferences)
                {
                    env.Retain(composer);
                    composer.AddWork(this);
                }
            }
        }

        public override string ToString()
        {
            return "LibraryWork[" +
                _workid + ", " +
                _title + ", " +
                "by " + (_composers.IsEmpty ? "<none>" : String.Join(", ", _composers.Select(x => x.ToString()))) + "]";
        }

        #region IToPersistentId<PersistentWorkId> Members

        /// <summary>
        /// Carries the raw library id and source ids. ToPersistentId wraps the same ids through
        /// TinySooid.Get.
        /// </summary>
        public TinyPersistentWorkId ToTinyPersistentId()
        {
            return new TinyPersistentWorkId
            {
                BrokerId = ((Eldelin.Broker.Api.Broker)Broker.Modules.Core.Api).BrokerId,
                LibraryWorkId = _workid,
                ExternalWorkIds = _sourceids.ToList(),

            };
        }

        public PersistentWorkId ToPersistentId()
        {
            return new PersistentWorkId
            {
                BrokerId = ((Eldelin.Broker.Api.Broker)Broker.Modules.Core.Api).BrokerId,
                LibraryWorkId = TinySooid.Get(_workid),
                ExternalWorkIds = _sourceids.Select(x => TinySooid.Get(x)).ToList(),
            };
        }

        /// <summary>
        /// Matches when the library id is present and equal to _workid, or when any external id
        /// equals any source id. For example, a tpid with no library id and external ids {7}
        /// matches a work whose source ids include 7.
        /// </summary>
        public bool Matches(TinyPersistentWorkId tpid)
        {
            if ((tpid.LibraryWorkId != null) &&
                tpid.LibraryWorkId == _workid)
                return true;
            foreach (var tpidext in tpid.ExternalWorkIds)
            {
                foreach (var id in _sourceids)
                {
                    if (tpidext == id)
                        return true;
                }
            }
            return false;
        }
        #endregion

        public long WorkId
        {
            get { return _workid; }
        }

        /// <summary>
        /// Unlike the plain getters around it, this value is read through this.Read.
        /// </summary>
        public long? ZalsabexWorkId
        {
            get { return this.Read(self => self._roonworkid); }
        }

        public long Timestamp
        {
            get { return _timestamp; }
        }

        /// <summary>
        /// Maps the stored -1 back to null.
        /// </summary>
        public int? LengthSeconds
        {
            get
            {
                if (_lengthseconds != -1)
                    return _lengthseconds;
                return null;
            }
        }

        public CheapSet<LibraryPerformer> Composers
        {
            get { return _composers; }
        }

        public string Title
        {
            get { return _title; }
        }

        public LibraryPeriod Period
        {
            get { return _period; }
        }

        public Instrumentation Instrumentation
        {
            get { return _instrumentation; }
        }

        public LibraryForm Form
        {
            get { return _form; }
        }

        public NullDateValue CompositionStartDate
        {
            get { return _startdate; }
        }

        public NullDateValue CompositionEndDate
        {
            get { return _enddate; }
        }

        public bool IsIdentified
        {
            get { return _isidentified; }
        }

        public string FilterKey
        {
            get { return _filterkey; }
        }

        public string SortKey
        {
            get { return _sortkey; }
        }

        public bool IsGloballyInteresting
        {
            get { return _isgloballyinteresting; }
        }

        public CheapSet<LibraryPerformance> Performances
        {
            get { return _performances; }
        }

        public CheapSet<Eldelin.Broker.Api.Image> Images
        {
            get { return _images; }
        }

        public ShortList<long> SourceIds
        {
            get { return _sourceids; }
        }

        /// <summary>
        /// Always true for a library work.
        /// </summary>
        public bool IsWorkInteresting
        {
            get { return true; }
        }

        public bool IsClassicalWork
        {
            get { return _isclassical; }
        }

        public bool IsExportSupported
        {
            get { return _isexportsupported; }
        }

        public int DataQuality
        {
            get { return _dataquality; }
        }

        public bool HasWorkLevelMetadata
        {
            get { return _hasworklevelmetadata; }
        }

        public int PerformanceCount
        {
            get { return _perfcount; }
        }

        /// <summary>
        /// True whenever OnCompute counted no visible performance, including when the work has no
        /// performances at all.
        /// </summary>
        public bool IsHidden
        {
            get { return _perfcount == 0; }
        }

        public int PerformanceCountIncludingHidden
        {
            get { return _perfcount_includinghidden; }
        }

        public CheapSet<LibraryTag> Tags
        {
            get { return _tags; }
        }

        public CatalogNumberData[] CatalogNumbers
        {
            get { return _catalognumbers; }
        }

        public double? Popularity
        {
            get { return _popularity; }
        }

        #region WorkLite Members

        /// <summary>
        /// The explicit interface members below wrap their reads in this.Read, whereas the public
        /// getters above return fields directly.
        /// </summary>
        long WorkBase.WorkId
        {
            get { return _workid; }
        }

        Eldelin.Broker.Api.Broker WorkBase.Broker
        {
            get { return Broker.Modules.Core.Api; }
        }

        MediaSource WorkBase.Source
        {
            get { return MediaSource.Broker; }
        }

        DataList<PerformerLite> WorkLite.Composers
        {
            get { return this.Read(self => self._composers.ToDataList<PerformerLite>()); }
        }

        string WorkLite.Title
        {
            get { return this.Read(self => self.Title); }
        }

        int? WorkLite.LengthSeconds
        {
            get { return this.Read(self => self.LengthSeconds); }
        }

        string WorkLite.SortKey
        {
            get { return this.Read(self => self.SortKey); }
        }

        DataList<TagLite> WorkLite.Tags
        {
            get { return this.Read(self => self._tags.Select(x => (TagLite)x).ToDataList()); }
        }

        string WorkLite.Period
        {
            get
            {
                return this.Read(self => self._period != null ? self._period.Name : null);
            }
        }

        Eldelin.Broker.Api.Instrumentation WorkLite.Instrumentation
        {
            get
            {
                return this.Read(self => self._instrumentation != null ? self._instrumentation.ToApi() : null);
            }
        }

        string WorkLite.Form
        {
            get
            {
                return this.Read(self => self._form != null ? self._form.Name : null);
            }
        }
        NullDate WorkLite.CompositionStartDate
        {
            get
            {
                return this.Read(self => self._startdate.ToNullDate());
            }
        }

        NullDate WorkLite.CompositionEndDate
        {
            get
            {
                return this.Read(self => self._enddate.ToNullDate());
            }
        }

        DataList<Eldelin.Broker.Api.Image> WorkLite.Images
        {
            get { return this.Read(self => self._images.ToDataList()); }
        }

        /// <summary>
        /// Library works supply no description.
        /// </summary>
        Description WorkLite.Description
        {
            get { return null; }
        }

        int? WorkLite.PerformanceCount
        {
            get { return this.Read(self => self.PerformanceCount); }
        }

        int? WorkLite.PerformanceCountIncludingHidden
        {
            get { return this.Read(self => self.PerformanceCountIncludingHidden); }
        }

        bool WorkLite.IsWorkInteresting
        {
            get
            {
                return this.Read(self => self.IsWorkInteresting);
            }
        }

        bool WorkLite.IsExportSupported
        {
            get
            {
                return this.Read(self => self.IsExportSupported);
            }
        }

        bool WorkLite.HasWorkLevelMetadata
        {
            get
            {
                return this.Read(self => self.HasWorkLevelMetadata);
            }
        }

        bool WorkLite.IsHidden
        {
            get
            {
                return this.Read(self => self.IsHidden);
            }
        }

        /// <summary>
        /// Built from the profile favorite and ban data loaded during the last OnCompute.
        /// </summary>
        ProfileData<bool> WorkLite.IsFavorite
        {
            get { return this.Read(self => new IsFavoriteProfileData(_profilefavoritebandata)); }
        }

        ProfileData<bool> WorkLite.IsBanned
        {
            get { return this.Read(self => new IsBannedProfileData(_profilefavoritebandata)); }
        }

        ProfileData<bool> WorkLite.IsListenLater {
            get { return this.Read(self => new IsListenLaterPendingData(_profilelistenlaterdata)); }
        }

        DataList<CatalogNumber> WorkLite.CatalogNumbers
        {
            get { return this.Read(self => self._catalognumbers.Select(x => x.ToApi()).ToDataList()); }
        }

        double? WorkLite.Popularity
        {
            get
            {
                return this.Read(self => self._popularity);
            }
        }

        #endregion

        /// <summary>
        /// Composition date for sorting etc., taken from end date if any, otherwise
        /// start date, otherwise none.
        /// </summary>
        public NullDateValue CompositionDate
        {
            // The end date is preferred. For example, a work with start 1805 and end 1808 sorts by
            // 1808, and one with only a start sorts by that start.
            get
            {
                return CompositionEndDate != NullDateValue.Empty ? CompositionEndDate :
                    (CompositionStartDate != NullDateValue.Empty ? CompositionStartDate :
                     NullDateValue.Empty);
             }
        }

        public DataList<long> SafeSourceIds
        {
            get { return this.Read(self => self._sourceids.ToDataList()); }
        }

        /// <summary>
        /// The first source id, or null when there are none.
        /// </summary>
        internal long? ExternalWorkId
        {
            get
            {
                return SourceIds.Count > 0 ? SourceIds[0] : null;
            }
        }

        /// <summary>
        /// Does nothing when the tag is already present. Otherwise the work is barriered and marked
        /// dirty before the set changes.
        /// </summary>
        public void Associate(LibraryMutationEnv env, LibraryTag tag)
        {
            if (_tags.Contains(tag))
                return;
            WriteBarrier(false);
            env.Dirty(this, false, DirtyFlag.Query_Discrete);
            _tags.Add(tag);
        }

        /// <summary>
        /// Does nothing when the tag is absent, mirroring Associate.
        /// </summary>
        public void Disassociate(LibraryMutationEnv env, LibraryTag tag)
        {
            if (!_tags.Contains(tag))
                return;
            WriteBarrier(false);
            env.Dirty(this, false, DirtyFlag.Query_Discrete);
            _tags.Remove(tag);
        }

        /// <summary>
        /// Simply the first performance in set order. No ranking is applied.
        /// </summary>
        internal LibraryPerformance BestPerformance
        {
            get
            {
                return Performances.FirstOrDefault();
            }
        }

        /// <summary>
        /// Transport form of the work: its id, title and each composer's transport metadata.
        /// </summary>
        internal WorkMetadata ToTransportMetadata()
        {
            return new WorkMetadata()
            {
                WorkId = WorkId,
                Title = Title,
                Composers = Composers.Select(x => x.ToTransportMetadataForComposer()).ToList(),
            };
        }

        /// <summary>
        /// Handlers are stored under the static ChangedEvent key through AddHandler. OnChanged
        /// fires them with this work.
        /// </summary>
        public event Action<WorkLite> Changed
        {
            add { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }

        /// <summary>
        /// Returns the timestamp of the first entry that marks this profile as a favorite, or null
        /// when there is none.
        /// </summary>
        internal DateTime? GetIsFavoriteTimestamp(Guid profileid)
        {
            foreach (var f in _profilefavoritebandata)
            {
                if (f.ProfileId == profileid && f.IsFavorite)
                    return f.StateTimestamp;
            }
            return null;
        }

        internal bool GetIsFavorite(Guid profileid)
        {
            return _profilefavoritebandata.Any(x => x.ProfileId == profileid && x.IsFavorite);
        }

        internal bool GetIsBanned(Guid profileid)
        {
            return _profilefavoritebandata.Any(x => x.ProfileId == profileid && x.IsBanned);
        }

        internal bool GetIsListenLater(Guid profileid)
        {
            return _profilelistenlaterdata.Any(x => x.ProfileId == profileid && x.IsPending);
        }

        /// <summary>
        /// Reads the play count of the first last-play entry for the profile.
        /// </summary>
        internal int GetPlayCount(Guid profileid)
        {
            return _lastplay.FirstOrDefault(x => x.ProfileId == profileid).PlayCount;
        }

        /// <summary>
        /// Returns the last-play time of the first entry for the profile, or null when the profile
        /// has none.
        /// </summary>
        internal DateTime? GetLastPlay(Guid profileid)
        {
            foreach (var lp in _lastplay)
            {
                if (lp.ProfileId == profileid)
                    return lp.LastPlay;
            }

            return null;
        }

        /// <summary>
        /// Orders works by WorkId alone.
        /// </summary>
        public int CompareTo(LibraryWork other)
        {
            return this.WorkId.CompareTo(other.WorkId);
        }

        public override void OnChanged()
        {
            FireEvent(ChangedEvent, h => h(this));
        }

        /// <summary>
        /// A single static key shared by every instance. AddHandler and FireEvent identify the
        /// event by it.
        /// </summary>
        private static Event<Action<WorkLite>> ChangedEvent = new Event<Action<WorkLite>>();

        #region ISortWork Members

        long ISortableWork.WorkId
        {
            get { return _workid; }
        }

        string ISortableWork.SortKey
        {
            get { return SortKey; }
        }

        NullDateValue ISortableWork.CompositionDate
        {
            get { return CompositionDate; }
        }

        /// <summary>
        /// A single composer gives that composer's own filter key. Several composers have their
        /// keys joined with spaces and passed back through DefaultFilterKey.
        /// </summary>
        string ISortableWork.GetComposersFilterKey(SortEnv env)
        {
            if (_composers.Count == 1)
                return ((ISortablePerformer)_composers.First).GetFilterKey(env);
            var r = _composers.Select(c => ((ISortablePerformer)c).GetFilterKey(env));
            return KeyNameHelper.DefaultFilterKey(String.Join(" ", r), true);
        }

        string ISortableWork.GetComposersSortKey(SortEnv env)
        {
            // Sets SortAsComposer on the caller's SortEnv before any composer key is requested,
            // and the flag stays set after the call returns.
            env.SortAsComposer = true;
            if (_composers.Count == 1)
                return ((ISortablePerformer)_composers.First).GetComposerSortKey(env);
            // The keys of several composers are joined with spaces in set order, without further
            // normalisation.
            var parts = new string[_composers.Count];
            int i = 0;
            foreach (var composer in _composers)
            {
                parts[i] = ((ISortablePerformer)composer).GetComposerSortKey(env);
                ++i;
            }
            return String.Join(" ", parts);
        }

        /// <summary>
        /// Chooses between the hidden-inclusive and visible counts that OnCompute computed,
        /// according to env.IncludeHidden.
        /// </summary>
        int? ISortableWork.GetPerformanceCount(SortEnv env)
        {
            return env.IncludeHidden ? _perfcount_includinghidden : _perfcount;
        }

        /// <summary>
        /// These sort keys are null when the work has no period, form or instrumentation.
        /// </summary>
        string ISortableWork.PeriodSortKey
        {
            get
            {
                return Period != null ? Period.SortKey : null;
            }
        }

        string ISortableWork.FormSortKey
        {
            get
            {
                return Form != null ? Form.SortKey : null;
            }
        }

        string ISortableWork.InstrumentationSortKey
        {
            get
            {
                return Instrumentation != null ? Instrumentation.SortKey : null;
            }
        }

        #endregion

        #region ISortableWork Members

        /// <summary>
        /// The localized variants likewise return null when the value is absent.
        /// </summary>
        string ISortableWork.GetLocalizedPeriodSortKey(String language)
        {
            return (Period == null) ? null : Period.GetLocalizedSortKey(language);
        }

        string ISortableWork.GetLocalizedFormSortKey(String language)
        {
            return (Form == null) ? null : Form.GetLocalizedSortKey(language);
        }

        string ISortableWork.GetLocalizedInstrumentationSortKey(String language)
        {
            return (Instrumentation == null) ? null : Instrumentation.GetLocalizedSortKey(language);
        }
        #endregion
    }
}
