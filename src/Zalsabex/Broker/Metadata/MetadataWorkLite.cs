/*
 * Wraps one metadata-service work record as a library work object and derives from it the values
 * the library reads: a deduplicated title with filter and sort keys, album-cover images,
 * instrumentation parsed from the title, and catalog numbers for classical composers. Construction
 * and later reloads both run _Load, which also pulls per-profile favorite, ban and listen-later
 * data from the library by work id. Public getters go through the base class's Read, while reloads
 * call WriteBarrier before changing fields and raise Changed afterwards. The ISortableWork members
 * expose the keys used to order works by title, composer, period, form and date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex;
using Zalsabex.Broker.Modules;
using Zalsabex.Broker.Music;
using Zalsabex.Concurrency;
using Zalsabex.ServiceProxies.MetadataService2;

namespace Zalsabex.Broker.Metadata
{
    using Work = Zalsabex.ServiceProxies.MetadataService2.Work;
    using Image = Zalsabex.Broker.Api.Image;
    using CatalogNumber = Zalsabex.Broker.Api.CatalogNumber;
    public class MetadataWorkLite : SharedObject<MetadataWorkLite, MediaThread>, WorkLite, FavoriteLite, IComparable<MetadataWorkLite>, ISortableWork
    {
        private readonly long _workid;
        private readonly MediaSource _source;
        private Context _metacx;
        private Work _md2work;

        private DataList<PerformerLite> _composers;
        private string _title, _filterkey, _sortkey, _period;
        private NullDateValue _compositionstartdate, _compositionenddate;
        private Description _description;
        private DataList<Image> _images;
        private string _form;
        private int? _performancecount;
        private int? _lengthseconds;
        private CatalogNumberData[] _catalognumbers;
        private bool _hasworklevelmetadata;
        private bool _isgloballyinteresting;
        private Music.Instrumentation _instrumentation;
        private double? _popularity;

        private Sooid[] _sourceidsooids;
        private long[] _sourceids;

        private long? _roonworkid;
        private Sooid? _roonworkidsooid;

        /// <summary>
        /// Start as empty arrays, so the per-profile lookups below find no entries rather than a
        /// null array.
        /// </summary>
        internal LibraryProfileFavoriteBanData[] _profiledata = Array.Empty<LibraryProfileFavoriteBanData>();
        internal LibraryProfileListenLaterData[] _listenlaterdata = Array.Empty<LibraryProfileListenLaterData>();

        internal MetadataWorkLite(Context metacx, Work work)
        {
            // The id and source are set only here, so a later Load replaces every other field but
            // keeps the identity fixed at construction.
            _workid = TinySooid.Get(new Sooid(work.workId));
            _source = metacx.Source;
            _Load(metacx, work);
        }

        /// <summary>
        /// WriteBarrier comes before any field is overwritten and OnChanged comes after all fields
        /// are set. LoadProfileChanges, reached through _Load, also raises Changed, so listeners
        /// are notified during the load and again at its end.
        /// </summary>
        internal void Load(Context metacx, Work work)
        {
            WriteBarrier();
            _Load(metacx, work);
            OnChanged();
        }

        protected override MetadataWorkLite Copy()
        {
            // MemberwiseClone is shallow, so a copy shares the arrays, lists and cached values of
            // the instance it was made from.
            return (MetadataWorkLite)MemberwiseClone();
        }

        private void _Load(Context metacx, Work work)
        {
            _metacx = metacx;
            _md2work = work;
            // Composer order follows the record's composerIds, and that order is the one the
            // composer sort and filter keys join.
            _composers = work.composerIds.Select(x => metacx.GetPerformerLite(new Sooid(x))).ToDataList();
            _title = metacx.Library.DedupeNoPersist(work.title);
            // Both keys are derived from the deduplicated title, so they change whenever a reload
            // changes the title.
            _filterkey = metacx.Library.DedupeNoPersist(KeyNameHelper.DefaultFilterKey(_title));
            _sortkey = metacx.Library.DedupeNoPersist(KeyNameHelper.DefaultSortKey(_title));
            _period = work.period;
            _compositionstartdate = work.compositionStartDate.ToNullDateValue();
            _compositionenddate = work.compositionEndDate.ToNullDateValue();
            // Stays null when the record has no preview, and links are stripped from the preview
            // text.
            _description = work.descriptionPreview == null ? null : new Description { Text = LibraryUtils.StripLinks(work.descriptionPreview.text), Author = work.descriptionPreview.author };
            // Cover ids that the image store cannot resolve are dropped, so the list may be
            // shorter than sampleAlbumCoverIds.
            _images = work.sampleAlbumCoverIds.Select(x => metacx.Library.Images.GetMetadataAlbumCover(new Sooid(x))).Where(x => x != null).ToDataList<Api.Image>();
            // Instrumentation is parsed from the title text rather than read from a field of the
            // record; null means the title yielded none.
            MusicDb.Instrumentation instmt = InstrumentationMunge.GetInstrumentation(_title);
            _instrumentation = instmt == null ? null : new Music.Instrumentation(metacx.Library, instmt);
            _form = work.form;
            int performancecountany;
            // Only the "any" entry of the performance-count map is read.
            if (work.performanceCount != null && work.performanceCount.TryGetValue("any", out performancecountany))
            {
                _performancecount = performancecountany;
            }
            // Catalog numbers are built only when at least one composer is classical. The cast
            // below expects every composer to be a MetadataPerformerLite, and any other type
            // throws InvalidCastException.
            if (_composers.Any(x => x.IsClassicalComposer))
            {
                List<Sooid> sourcecomposeridssooids = _composers
                    .SelectMany(x => ((MetadataPerformerLite)x).SourcePerformerIdSooids).Distinct().ToList();
                _catalognumbers = CatalogNumberMunge.Munge(sourcecomposeridssooids, work.title, work.mainClassificationNumber, work.secondaryClassificationNumber);
            }
            else
            {
                _catalognumbers = Array.Empty<CatalogNumberData>();
            }
            _lengthseconds = work.lengthSeconds;
            _isgloballyinteresting = work.isGloballyInteresting ?? false;
            // True when the work has a description, a form, or at least one catalog number.
            _hasworklevelmetadata = _description != null || _form != null || _catalognumbers.Length > 0;
            _sourceidsooids = work.sourceWorkIds.Select(x => new Sooid(x)).ToArray();
            // Clears the cached numeric ids so SourceWorkIds rebuilds them from the newly loaded
            // source sooids on its next read.
            _sourceids = null;
            _popularity = work.popularity;
            _roonworkidsooid = work.zalsabexWorkId == null ? (Sooid?)null : new Sooid(work.zalsabexWorkId);
            // Clears the cached id for the same reason; ZalsabexWorkId converts it again on demand.
            _roonworkid = null;
            LoadProfileChanges();
        }

        /// <summary>
        /// Reloads favorite, ban and listen-later entries for this work id, then raises Changed.
        /// </summary>
        public void LoadProfileChanges()
        {
            WriteBarrier();
            _profiledata = _metacx.Library.LoadProfileFavoriteBanData(_workid, new ShortList<long>());
            _listenlaterdata = _metacx.Library.LoadProfileListenLaterData(_workid, new ShortList<long>());
            OnChanged();
        }

        /// <summary>
        /// Converts the stored sooid lazily and caches the result inside the Read callback. No
        /// sooid yields null, and later calls return the cached number.
        /// </summary>
        public long? ZalsabexWorkId
        {
            get
            {
                return Read(self =>
                {
                    if (self._roonworkidsooid == null)
                    {
                        return null;
                    }
                    if (self._roonworkid != null)
                    {
                        return self._roonworkid;
                    }
                    self._roonworkid = TinySooid.Get(self._roonworkidsooid);
                    return self._roonworkid;
                });
            }
        }

        /// <summary>
        /// Converts each source sooid on first access and keeps the array until the next reload
        /// clears it.
        /// </summary>
        internal long[] SourceWorkIds
        {
            get
            {
                if (_sourceids != null)
                {
                    return _sourceids;
                }
                return _sourceids = _sourceidsooids.Select(x => TinySooid.Get(x)).ToArray();
            }
        }

        internal Work MD2Work => _md2work;

        /// <summary>
        /// False when the profile has no entry, just as when its entry is not a favorite.
        /// </summary>
        internal bool GetIsFavorite(Guid profileid)
        {
            return _profiledata.Any(x => x.ProfileId == profileid && x.IsFavorite);
        }

        internal bool GetIsBanned(Guid profileid)
        {
            return _profiledata.Any(x => x.ProfileId == profileid && x.IsBanned);
        }

        internal bool GetIsListenLater(Guid profileid)
        {
            // Only entries that are still pending count as listen-later.
            return _listenlaterdata.Any(x => x.ProfileId == profileid && x.IsPending);
        }

        public long WorkId => _workid;
        public Api.Broker Broker => Modules.Core.Api;
        public MediaSource Source => _source;
        public DataList<PerformerLite> Composers => Read(self => self._composers);
        public string Title => Read(self => self._title);
        public string FilterKey => Read(self => self._filterkey);
        public string SortKey => Read(self => self._sortkey);
        public string Period => Read(self => self._period);
        public NullDate CompositionStartDate => Read(self => self._compositionstartdate.ToNullDate());
        public NullDate CompositionEndDate => Read(self => self._compositionenddate.ToNullDate());
        public Description Description => Read(self => self._description);
        public DataList<Image> Images => Read(self => self._images);
        public Api.Instrumentation Instrumentation => Read(self => self._instrumentation?.ToApi());
        public string Form => Read(self => self._form);
        public int? PerformanceCount => Read(self => self._performancecount);
        /// <summary>
        /// Returns the same stored count as PerformanceCount.
        /// </summary>
        public int? PerformanceCountIncludingHidden => Read(self => self._performancecount);
        public int? LengthSeconds => Read(self => self._lengthseconds);
        public bool IsWorkInteresting => Read(self => self._isgloballyinteresting);

        public ProfileData<bool> IsFavorite
        {
            get
            {
                // Always empty, whatever _profiledata holds; the favorite flag is read through
                // GetIsFavorite instead.
                return EmptyProfileData<bool>.Instance;
            }
        }

        public ProfileData<bool> IsBanned
        {
            get
            {
                // Ban data is exposed only when the library API supports global bans; otherwise an
                // empty value is returned.
                if (!_metacx.Library.LibraryApi.SupportsGlobalBans)
                {
                    return EmptyProfileData<bool>.Instance;
                }
                return Read(self => new IsBannedProfileData(self._profiledata));
            }
        }

        public ProfileData<bool> IsListenLater
        {
            get
            {
                return Read(self => new IsListenLaterPendingData(self._listenlaterdata));
            }
        }

        public bool IsExportSupported => false;

        /// <summary>
        /// Converts the catalog numbers to API objects and builds a new list on every read.
        /// </summary>
        public DataList<CatalogNumber> CatalogNumbers => _catalognumbers.Select(x => x.ToApi()).ToDataList();
        public DataList<TagLite> Tags => Read(self => EmptyDataList<TagLite>.Instance);
        public bool HasWorkLevelMetadata => _hasworklevelmetadata;
        public bool IsHidden => false;

        public double? Popularity => Read(self => self._popularity);

        internal Music.Instrumentation InternalInstrumentation => _instrumentation;

        public override string ToString()
        {
            return "MetadataWorkLite[" + _workid + ", " + _title + ", by " + (_composers.Count == 0 ? "<none>" : string.Join(", ", _composers.Select(x => x.ToString()))) + "]";
        }

        /// <summary>
        /// Orders works by numeric work id alone. A null argument throws NullReferenceException.
        /// </summary>
        public int CompareTo(MetadataWorkLite other)
        {
            return WorkId.CompareTo(other.WorkId);
        }

        /// <summary>
        /// Prefers the end date over the start date. A work with only a start date yields that
        /// date, and Empty comes back only when both dates are empty.
        /// </summary>
        internal NullDateValue CompositionDate
        {
            get
            {
                if (_compositionenddate != NullDateValue.Empty)
                {
                    return _compositionenddate;
                }
                if (_compositionstartdate != NullDateValue.Empty)
                {
                    return _compositionstartdate;
                }
                return NullDateValue.Empty;
            }
        }

        internal void OnChanged()
        {
            FireEvent(ChangedEvent, h=>h(this));
        }

        /// <summary>
        /// The static event key is shared by every instance, and subscriptions are registered
        /// through the base class's AddHandler and RemoveHandler.
        /// </summary>
        static readonly Event<Action<WorkLite>> ChangedEvent = new Event<Action<WorkLite>>();
        public event Action<WorkLite> Changed
        {
            add
            {
                AddHandler(ChangedEvent, value);
            }
            remove
            {
                RemoveHandler(ChangedEvent, value);
            }
        }

        long ISortableWork.WorkId => _workid;
        string ISortableWork.FilterKey => FilterKey;
        string ISortableWork.SortKey => SortKey;
        NullDateValue ISortableWork.CompositionDate => CompositionDate;
        /// <summary>
        /// A single composer gives that composer's own filter key. Several composers have their
        /// filter keys joined with spaces and normalized again as one key.
        /// </summary>
        string ISortableWork.GetComposersFilterKey(SortEnv env) => _composers.Count == 1 ? ((ISortablePerformer)_composers.First()).GetFilterKey(env) : KeyNameHelper.DefaultFilterKey(string.Join(" ", _composers.Select(c => ((ISortablePerformer)c).GetFilterKey(env))));
        /// <summary>
        /// Sets SortAsComposer on the caller's env before reading any keys, so the change stays on
        /// env after the call. Several composers' keys are joined with spaces without being
        /// normalized again.
        /// </summary>
        string ISortableWork.GetComposersSortKey(SortEnv env) { env.SortAsComposer = true; return _composers.Count == 1 ? ((ISortablePerformer)_composers.First()).GetComposerSortKey(env) : string.Join(" ", _composers.Select(c => ((ISortablePerformer)c).GetComposerSortKey(env))); }
        int? ISortableWork.GetPerformanceCount(SortEnv env) => _performancecount;
        /// <summary>
        /// Null when the work has no period. Otherwise the key is built from the raw period text.
        /// </summary>
        string ISortableWork.PeriodSortKey => Period == null ? null : KeyNameHelper.DefaultSortKey(Period);
        string ISortableWork.FormSortKey => Form == null ? null : KeyNameHelper.DefaultSortKey(Form);
        /// <summary>
        /// Works of this kind give no instrumentation sort key, even when instrumentation was
        /// parsed from the title.
        /// </summary>
        string ISortableWork.InstrumentationSortKey => null;
        /// <summary>
        /// With a language, the period is first looked up under the "period" category and the
        /// localized term is used for the key. With a null language, the raw period is used.
        /// </summary>
        string ISortableWork.GetLocalizedPeriodSortKey(string language) { var term = Period; if (term != null && language != null) term = Base.LocalizationDict.Instance.LookupLocalizedTerm(language, "period", term); return term == null ? null : KeyNameHelper.DefaultSortKey(term); }
        /// <summary>
        /// Same as the period key, but looks the form up under the "form" category.
        /// </summary>
        string ISortableWork.GetLocalizedFormSortKey(string language) { var term = Form; if (term != null && language != null) term = Base.LocalizationDict.Instance.LookupLocalizedTerm(language, "form", term); return term == null ? null : KeyNameHelper.DefaultSortKey(term); }
        string ISortableWork.GetLocalizedInstrumentationSortKey(string language) => null;
    }
}
