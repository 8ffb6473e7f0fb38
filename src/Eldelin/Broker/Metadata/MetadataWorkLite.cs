/*
 * Wraps one metadata-service Work record as a library work object, copying and converting its
 * fields into private state so the public WorkLite and ISortableWork members can answer from that
 * state. Construction and Load both run _Load, which ends by pulling per-profile favorite, ban and
 * listen-later data through LoadProfileChanges. Most public getters go through the base class's
 * Read, and mutating paths call WriteBarrier first and raise the shared Changed event afterwards.
 * Source ids and the zalsabex work id are converted lazily and cached, and _Load clears those
 * caches so a reload converts them again.
 */
using System;
using System.Collections.Immutable;
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex.ServiceProxies.MetadataService2;
using Eldelin.Concurrency;
using Eldelin.Broker.Music;
using Eldelin.Broker.Api;
using Eldelin.Broker.Modules;
using Zalsabex;

namespace Eldelin.Broker.Metadata
{
    public class MetadataWorkLite : SharedObject<MetadataWorkLite, MediaThread>,
        WorkLite,
        IComparable<MetadataWorkLite>,
        ISortableWork
	{
        /// <summary>
        /// A single static Event object shared by every instance; OnChanged and the Changed
        /// accessors pass it to the base class's FireEvent, AddHandler and RemoveHandler.
        /// </summary>
        private static Event<Action<WorkLite>> ChangedEvent = new Event<Action<WorkLite>>();

        private readonly long _workid;
        private readonly MediaSource _source;

        /// <summary>
        /// Starts as an empty array so the GetIs* methods can call Any before any profile data is
        /// loaded.
        /// </summary>
        internal LibraryProfileFavoriteBanData[] _profiledata = EmptyArray<LibraryProfileFavoriteBanData>.Instance;
        internal LibraryProfileListenLaterData[] _listenlaterdata = EmptyArray<LibraryProfileListenLaterData>.Instance;

        private Context _metacx;
        private Work    _md2work;
        private DataList<PerformerLite>  _composers;
        private String  _title;
        private String  _filterkey;
        private String  _sortkey;
        private String _period;
        private NullDateValue _compositionstartdate;
        private NullDateValue _compositionenddate;
        private Description _description;
        private DataList<Image> _images;
        private String _form;
        private Int32? _performancecount;
        private Int32? _lengthseconds;
        private CatalogNumberData[] _catalognumbers;
        private Boolean _hasworklevelmetadata;
        private Boolean _isgloballyinteresting;
        private Music.Instrumentation _instrumentation;
        
        private Double? _popularity;
        private Sooid[] _sourceidsooids;
        private Int64[] _sourceids;

        private Sooid? _roonworkidsooid;
        private Int64? _roonworkid;

        internal MetadataWorkLite(Context metacx, Work work)
        {
            // The work id and source are readonly and set only here, so a later Load with a
            // different Work never changes the identity that CompareTo and WorkId report.
            _workid = TinySooid.Get(new Sooid(work.workId));
            _source = metacx.Source;

            _Load(metacx, work);
        }

        internal void Load(Context metacx, Work work)
        {
            // WriteBarrier runs before any field is overwritten, and OnChanged runs only after
            // _Load finishes. _Load also ends in LoadProfileChanges, which raises Changed itself,
            // so one Load raises Changed twice.
            WriteBarrier();

            _Load(metacx, work);

            OnChanged();
        }

        protected override MetadataWorkLite Copy()
        {
            // MemberwiseClone is shallow, so the clone shares the same arrays, DataLists, Work and
            // Context references as this instance.
            return (MetadataWorkLite) MemberwiseClone();
        }

        private void _Load(Context metacx, Work work)
        {
            _metacx = metacx;
            _md2work = work;
            // Each composer id is resolved through the context; the resulting list keeps the order
            // of work.composerIds, which the composer sort and filter keys depend on.
            _composers = work.composerIds.Select(x => metacx.GetPerformerLite(new Sooid(x))).ToDataList();
            _title = metacx.Library.DedupeNoPersist(work.title);
            _filterkey = metacx.Library.DedupeNoPersist(KeyNameHelper.DefaultFilterKey(_title, true));
            _sortkey = metacx.Library.DedupeNoPersist(KeyNameHelper.DefaultSortKey(_title, false));
            _period = work.period;
            _compositionstartdate = work.compositionStartDate.ToNullDateValue();
            _compositionenddate = work.compositionEndDate.ToNullDateValue();
            _description = work.descriptionPreview == null ? null : new Description   
            {
                Text = LibraryUtils.StripLinks(work.descriptionPreview.text),
                Author = work.descriptionPreview.author
            };
            _images = work.sampleAlbumCoverIds.Select(x => metacx.Library.Images.GetMetadataAlbumCover(new Sooid(x))).ToDataList();
            var instrumentation = InstrumentationMunge.GetInstrumentation(_title);
            _instrumentation = instrumentation == null ? null : new Music.Instrumentation(metacx.Library, instrumentation);
            _form = work.form;
            Int32 performancecount;
            // Only the "any" entry of the performance-count dictionary is used; a null dictionary
            // or a missing key skips the assignment.
            if (work.performanceCount != null && work.performanceCount.TryGetValue("any", out performancecount))
                _performancecount = performancecount;
            if (_composers.Any(x => x.IsClassicalComposer))
            {
                // Catalog numbers are built only when at least one composer is classical. Every
                // composer is then cast to MetadataPerformerLite, so a composer of another type
                // would throw InvalidCastException. Ids shared by several composers are passed
                // once thanks to Distinct.
                var ids = _composers.SelectMany(x => ((MetadataPerformerLite)x).SourcePerformerIdSooids).Distinct().ToList();
                _catalognumbers = CatalogNumberMunge.Munge(ids, work.title, work.mainClassificationNumber, work.secondaryClassificationNumber);
            }
            else
                _catalognumbers = new CatalogNumberData[0];
            _lengthseconds = work.lengthSeconds;
            _isgloballyinteresting = work.isGloballyInteresting.GetValueOrDefault();
            // Only description, form and catalog numbers count; a work with just images, period or
            // popularity reports false.
            _hasworklevelmetadata = 
                _description != null ||
                _form != null ||
                _catalognumbers.Length > 0;
            _sourceidsooids = work.sourceWorkIds.Select(x => new Sooid(x)).ToArray();
            // Clearing the cache makes SourceWorkIds convert the new _sourceidsooids on its next
            // read instead of returning ids from the previous Work.
            _sourceids = null;
            _popularity = work.popularity;
            _roonworkidsooid = work.zalsabexWorkId == null ? null : (Sooid?) new Sooid(work.zalsabexWorkId);
            // Cleared for the same reason. ZalsabexWorkId recomputes from _roonworkidsooid on next
            // read.
            _roonworkid = null;

            // Runs last so _metacx and _workid are already set when the profile data is requested.
            LoadProfileChanges();
        }

        public Int64? ZalsabexWorkId
        {
            get
            {
                return Read<Int64?>(self =>
                {
                    if (self._roonworkidsooid == null)
                        return null;
                    // The converted id is cached in _roonworkid. _Load resets it to null, so a
                    // reload with a different zalsabexWorkId is converted again.
                    return self._roonworkid ?? (self._roonworkid = TinySooid.Get(self._roonworkidsooid)).Value;
                });
            }
        }

        public void LoadProfileChanges()
        {
            WriteBarrier();

            // Both arrays are replaced as whole references rather than edited, and OnChanged fires
            // once after both are assigned.
            _profiledata = 
                _metacx.Library.LoadProfileFavoriteBanData(_workid, new ShortList<Int64>());
            _listenlaterdata = 
                _metacx.Library.LoadProfileListenLaterData(_workid, new ShortList<long>());

            OnChanged();
        }

        internal Int64[] SourceWorkIds
        {
            get
            {
                // Converts and caches on first read; this path does not go through Read, and the
                // cache stays until _Load resets it.
                return _sourceids ?? (_sourceids = _sourceidsooids.Select(x => TinySooid.Get(x)).ToArray());
            }
        }

        internal Work MD2Work { get { return _md2work; } }

        internal bool GetIsFavorite(Guid profileid)
        {
            // True when any favorite/ban row for this profile has the flag set; an unknown profile
            // id yields false.
            return _profiledata.Any(x => x.ProfileId == profileid && x.IsFavorite);
        }

        internal bool GetIsBanned(Guid profileid)
        {
            return _profiledata.Any(x => x.ProfileId == profileid && x.IsBanned);
        }

        internal bool GetIsListenLater(Guid profileid)
        {
            return _listenlaterdata.Any(x => x.ProfileId == profileid && x.IsPending);
        }

        public long WorkId { get { return _workid; } }
        public Api.Broker Broker { get { return Modules.Core.Api; } } 
        public MediaSource Source { get { return _source; } }
        public DataList<PerformerLite> Composers { get { return Read(self => self._composers); } }   
        public string Title { get { return Read(self => self._title); } }
        public string FilterKey { get { return Read(self => self._filterkey); } }
        public string SortKey { get { return Read(self => self._sortkey); } }
        public string Period { get { return Read(self => self._period); } }
        public NullDate CompositionStartDate { get { return Read(self => self._compositionstartdate.ToNullDate()); } }
        public NullDate CompositionEndDate { get { return Read(self => self._compositionenddate.ToNullDate()); } }
        public Description Description { get { return Read(self => self._description); } }
        public DataList<Image> Images { get { return Read(self => self._images); } }
        public Api.Instrumentation Instrumentation { get { return Read(self => self._instrumentation == null ? null : self._instrumentation.ToApi()); } }
        public String Form { get { return Read(self => self._form); } }        
        public Int32? PerformanceCount { get { return Read(self => self._performancecount); } }
        public int? PerformanceCountIncludingHidden { get { return Read(self => self._performancecount); } }
        public Int32? LengthSeconds { get { return Read(self => self._lengthseconds); } }
        public Boolean IsWorkInteresting { get { return Read(self => self._isgloballyinteresting); } }
        public ProfileData<bool> IsFavorite { get { return EmptyProfileData<bool>.Instance; } }
        /// <summary>
        /// The SupportsGlobalBans check is made outside Read; when it is false, every caller gets
        /// the empty profile data regardless of _profiledata.
        /// </summary>
        public ProfileData<bool> IsBanned { get { return _metacx.Library.LibraryApi.SupportsGlobalBans ? Read(self => new IsBannedProfileData(self._profiledata)) : EmptyProfileData<bool>.Instance; } }
        public ProfileData<bool> IsListenLater { get { return Read(self => new IsListenLaterPendingData(self._listenlaterdata)); } }
        public Boolean IsExportSupported { get { return false; } }
        /// <summary>
        /// Converts every CatalogNumberData on each call, so callers get a new list each time.
        /// </summary>
        public DataList<CatalogNumber> CatalogNumbers { get { return _catalognumbers.Select(x => x.ToApi()).ToDataList(); } }
        public DataList<TagLite> Tags { get { return Read(self => EmptyDataList<TagLite>.Instance); } }
        public bool HasWorkLevelMetadata { get { return _hasworklevelmetadata; } }

        public bool IsHidden { get { return false; } }
        public Double? Popularity { get { return Read(self => self._popularity); } }

        internal Music.Instrumentation InternalInstrumentation { get { return _instrumentation; } }
        
        public override string ToString()
        {
            return "MetadataWorkLite["+_workid+", "+_title+", by "+(_composers.Count()==0? "<none>" : String.Join(", ", _composers.Select(x=>x.ToString())))+"]";
        }

        public int CompareTo(MetadataWorkLite other)
        {
            // Orders purely by numeric work id; a null other throws NullReferenceException.
            return WorkId.CompareTo(other.WorkId);
        }

        internal NullDateValue CompositionDate
        {
            get
            {
                // The end date wins when present. Example: start 1805, end empty gives 1805; start
                // 1805, end 1808 gives 1808; both empty gives Empty.
                if (_compositionenddate != NullDateValue.Empty)
                    return _compositionenddate;
                if (_compositionstartdate != NullDateValue.Empty)
                    return _compositionstartdate;
                return NullDateValue.Empty;
            }
        }

        internal void OnChanged()
        {
            FireEvent(ChangedEvent, h => h((WorkLite)this));
        }
        public event Action<WorkLite> Changed
        {
            add { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }

        long ISortableWork.WorkId => _workid;
        string ISortableWork.FilterKey => FilterKey;
        string ISortableWork.SortKey => SortKey;
        NullDateValue ISortableWork.CompositionDate => CompositionDate;
        string ISortableWork.GetComposersFilterKey(SortEnv env)
        {
            // One composer returns that composer's filter key unchanged; with several, their keys
            // are joined by spaces and passed through DefaultFilterKey again. With zero composers
            // the join is empty and DefaultFilterKey is applied to an empty string.
            if (_composers.Count == 1)
                return ((ISortablePerformer)_composers.First()).GetFilterKey(env);
            var s = _composers.Select(c => ((ISortablePerformer)c).GetFilterKey(env));
            return KeyNameHelper.DefaultFilterKey(string.Join(" ", s), true);
        }
        string ISortableWork.GetComposersSortKey(SortEnv env)
        {
            // This sets the flag on the caller's env before any composer key is computed, and it
            // stays set after the method returns.
            env.SortAsComposer = true;

            if (_composers.Count == 1)
                return ((ISortablePerformer)_composers.First()).GetComposerSortKey(env);
            // Unlike the filter key, the joined composer sort keys are not passed through
            // DefaultSortKey again; two composers with keys A and B give "A B".
            var strings = new string[_composers.Count];
            int i = 0;
            foreach (var composer in _composers)
                strings[i++] = ((ISortablePerformer)composer).GetComposerSortKey(env);
            return string.Join(" ", strings);
        }
        int? ISortableWork.GetPerformanceCount(SortEnv env)
        {
            // Returns the raw field and ignores env, matching PerformanceCount.
            return _performancecount;
        }
        /// <summary>
        /// These non-localized keys go through the public Period and Form getters, and thus through
        /// Read.
        /// </summary>
        string ISortableWork.PeriodSortKey => Period == null ? null : KeyNameHelper.DefaultSortKey(Period, false);
        string ISortableWork.FormSortKey => Form == null ? null : KeyNameHelper.DefaultSortKey(Form, false);
        string ISortableWork.InstrumentationSortKey => null;
        string ISortableWork.GetLocalizedPeriodSortKey(string language)
        {
            string s = Period;
            // With a null language the untranslated value is keyed directly; a null Period gives a
            // null key whatever the language.
            if (s != null && language != null)
                s = LocalizationDict.Instance.LookupLocalizedTerm(language, "period", s, false);
            return s == null ? null : KeyNameHelper.DefaultSortKey(s, false);
        }
        string ISortableWork.GetLocalizedFormSortKey(string language)
        {
            string s = Form;
            // Same lookup as the period key but in the "form" category, so form and period terms
            // are translated separately.
            if (s != null && language != null)
                s = LocalizationDict.Instance.LookupLocalizedTerm(language, "form", s, false);
            return s == null ? null : KeyNameHelper.DefaultSortKey(s, false);
        }
        string ISortableWork.GetLocalizedInstrumentationSortKey(string language)
        {
            return null;
        }
	}
}
