/*
 * Wraps one performer record from the metadata service in a shared object that the library's
 * performer, favorite, listen-later and sorting interfaces read through. The constructor and Load
 * both run _Load, which picks a display name from the localized names, derives filter and sort
 * keys, image handles and flags, and then reloads per-profile favorite, ban, listen-later and
 * discovery-strip rows. Getters mostly go through Read. Writers call WriteBarrier before mutating
 * and then OnChanged, which raises the Changed event. Localized sort and filter keys are
 * recomputed on demand and cached against the sort environment's LanguagePreferencesKey, while
 * many library-only counts and flags return fixed values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;

using Zalsabex.Broker.Music;

namespace Zalsabex.Broker.Metadata
{
    using Image = Zalsabex.Broker.Api.Image;
    public class MetadataPerformerLite : SharedObject<MetadataPerformerLite, MediaThread>, PerformerLite, PerformerBase, FavoriteLite, ListenLaterLite, IComparable<MetadataPerformerLite>, ISortablePerformer
    {
        /// <summary>
        /// Numeric id converted once from the service's performerId by TinySooid.Get in the
        /// constructor. Load never changes it, so CompareTo, the profile lookups and the
        /// various-artists and unknown-composer checks stay stable across reloads.
        /// </summary>
        readonly long _performerid;
        /// <summary>
        /// Raw record from the latest load, exposed through MD2Performer and read for composer
        /// popularity by IsComposerInteresting.
        /// </summary>
        ServiceProxies.MetadataService2.Performer _md2performer;
        readonly MediaSource _source;

        /// <summary>
        /// Context from the latest load; its Library supplies string deduplication, image handles,
        /// profile rows and the global-ban capability check.
        /// </summary>
        Context _metacx;

        public long PerformerId => _performerid;
        public Zalsabex.Broker.Api.Broker Broker => Zalsabex.Broker.Modules.Core.Api;
        public MediaSource Source => _source;

        #region PerformerLite
        string _name;
        string _lastfirstname;

        string _lastfirstsortkey;
        string _filterkey;
        /// <summary>
        /// Holds the LanguagePreferencesKey that _filterkey was last computed for; null until
        /// GetFilterKey first localizes.
        /// </summary>
        string _filterkey_source;
        string _sortkey;
        /// <summary>
        /// Holds the LanguagePreferencesKey that _sortkey and _lastfirstsortkey were last computed
        /// for; null until GetLocalizedSortKey first localizes.
        /// </summary>
        string _sortkey_source;
        int _workcount;
        int _interestingworkcount;

        PerformerType _performertype;

        LocalizedTextLookup _localizedName;

        public string Name => Read(self => self._name);
        public string LastFirstName => Read(self => self._lastfirstname);
        public string FilterKey => Read(self => self._filterkey);
        public string SortKey => Read(self => self._sortkey);
        public LocalizedTextLookup LocalizedName => Read(self => self._localizedName);
        // The metadata record carries no description of a performer.
        public string Description => null;

        /// <summary>
        /// Falls back to the plain sort key when no last-first key is stored.
        /// </summary>
        public string LastFirstSortKey => Read(self => self._lastfirstsortkey ?? self._sortkey);
        public int? MainPerformerAlbumCount => 0;
        public int? MainPerformerAlbumCountIncludingHidden => 0;
        public int? WorkCount => Read(self => self._workcount);
        public int? InterestingWorkCount => Read(self => self._interestingworkcount);
        public Image Avatar => Read(self => self._avatar);
        public int? AvatarCount => Read(self => self._avatarCount);
        public Image Photo => Read(self => self._photo);
        public int? PhotoCount => Read(self => self._photoCount);
        public bool HasLegacyImage => Read(self => self._hasLegacyImage);

        public ProfileData<bool> IsFavorite => EmptyProfileData<bool>.Instance;
        /// <summary>
        /// When the library API lacks global bans, an empty value is returned whatever ban rows are
        /// stored.
        /// </summary>
        public ProfileData<bool> IsBanned
        {
            get
            {
                if (!_metacx.Library.LibraryApi.SupportsGlobalBans)
                    return EmptyProfileData<bool>.Instance;

                // A new wrapper over the current ban rows is built on each read.
                return Read(self => new IsBannedProfileData(self._profiledata));
            }
        }
        public ProfileData<bool> IsListenLater
        {
            get { return Read(self => new IsListenLaterPendingData(self._listenlaterdata)); }
        }
        public ProfileData<bool> IsDiscoveryStripHidden
        {
            get { return Read(self => new IsDiscoveryStripHiddenData(self._discoverystripdata)); }
        }
        public ProfileData<PlayInfo> PlayInfo => EmptyPlayInfoProfileData.Instance;
        public ProfileData<int> FavoriteCount => EmptyProfileData<int>.Instance;

        public bool IsExportSupported => false;
        public bool IsComposerExportSupported => false;
        public bool IsIdentified => true;
        /// <summary>
        /// True when there are interesting works or the record's composer popularity is above zero.
        /// For example, a null workCount (stored as 0) and a composerPopularity of 0.4 still give
        /// true.
        /// </summary>
        public bool IsComposerInteresting { get { return Read(self => (self._interestingworkcount > 0 || _md2performer.composerPopularity.GetValueOrDefault() > 0)); } }
        public bool IsClassicalComposer { get { return Read(self => self._isclassicalcomposer); } }
        public bool IsPerformerInteresting => true;
        public bool IsProductionInteresting => true;
        bool _isclassicalcomposer;
        bool _isnameonly;

        /// <summary>
        /// Compares the immutable id against the library's fixed id, so no Read is needed.
        /// </summary>
        public bool IsVariousArtists { get { return _performerid == LibraryUtils.VariousArtistsId; } }
        public bool IsUnknownComposer { get { return _performerid == LibraryUtils.UnknownComposerId; } }

        public bool IsNameOnly => Read(self => self._isnameonly);

        public DataList<TagLite> PerformerTags => Read(self => EmptyDataList<TagLite>.Instance);
        public DataList<TagLite> ComposerTags => Read(self => EmptyDataList<TagLite>.Instance);

        public Double? PerformerPopularity => Read(self => self._performer_popularity);
        public Double? ComposerPopularity => Read(self => self._composer_popularity);
        public Double? Classicalness => Read(self => self._classicalness);
        public Double? Composerness => Read(self => self._composerness);
        public Double? Conductorness => Read(self => self._conductorness);
        public Double? Ensembleness => Read(self => self._ensembleness);
        public Double? Producerness => Read(self => self._producerness);
        public Double? AlbumArtistness => Read(self => self._albumartistness);
        public Double? Performerness => Read(self => self._performerness);

        CheapSet<string> _alsoknownas_sortkeys;
        CheapSet<string> _alsoknownas;
        Double? _performer_popularity;
        Double? _composer_popularity;
        Double? _classicalness;
        Double? _composerness;
        Double? _conductorness;
        Double? _ensembleness;
        Double? _producerness;
        Double? _albumartistness;
        Double? _performerness;

        public CheapSet<string> AlsoKnownAsSortKeys { get { return _alsoknownas_sortkeys; } }
        public CheapSet<string> AlsoKnownAs { get { return _alsoknownas; } }
        public PerformerType Type => Read(self => self._performertype);

        NullDate _birthdate;
        NullDate _deathdate;
        string _birthplace;
        string _deathplace;
        Image _avatar;
        int? _avatarCount;
        Image _photo;
        int? _photoCount;
        bool _hasLegacyImage;

        public string BirthPlace => Read(self => self._birthplace);
        public string DeathPlace => Read(self => self._deathplace);
        public NullDate BirthDate => Read(self => self._birthdate);
        public NullDate DeathDate => Read(self => self._deathdate);

        #endregion

        /// <summary>
        /// A single static Event is shared by every instance, so subscriptions go through the base
        /// class's AddHandler and RemoveHandler.
        /// </summary>
        static Event<Action<PerformerLite>> ChangedEvent = new Event<Action<PerformerLite>>();
        public event Action<PerformerLite> Changed { add { AddHandler(ChangedEvent, value); } remove { RemoveHandler(ChangedEvent, value); } }

        System.Sooid[] _sourceidsooids;
        long[] _sourceids;
        internal System.Sooid[] SourcePerformerIdSooids { get { return _sourceidsooids; } }
        /// <summary>
        /// Converts the stored source sooids to numeric ids on first read and caches the array.
        /// _Load sets the cache to null so that the next read reconverts from the new record.
        /// </summary>
        internal long[] SourcePerformerIds
        {
            get
            {
                if (_sourceids != null)
                    return _sourceids;

                return _sourceids = _sourceidsooids.Select(x => TinySooid.Get(x)).ToArray();
            }
        }

        System.Sooid? _roonperformeridsooid;
        long? _roonperformerid;
        /// <summary>
        /// This returns null when the service sent no zalsabexPerformerId. Otherwise the converted
        /// id is cached after the first read.
        /// </summary>
        public long? ZalsabexPerformerId
        {
            get
            {
                return Read(self =>
                {
                    // With no sooid from the service the result is null, even if a converted value
                    // had been cached earlier.
                    if (!self._roonperformeridsooid.HasValue)
                        return null;
                    if (self._roonperformerid.HasValue)
                        return self._roonperformerid;

                    // Converts once and stores the result, so later reads return the cached
                    // number.
                    return self._roonperformerid = TinySooid.Get(self._roonperformeridsooid);
                });
            }
        }

        internal MetadataPerformerLite(Context metacx, ServiceProxies.MetadataService2.Performer performer)
        {
            _performerid = TinySooid.Get(new System.Sooid(performer.performerId));
            _source = metacx.Source;
            // The constructor populates through _Load without its own WriteBarrier call, while the
            // LoadProfileChanges call at the end of _Load still raises Changed.
            _Load(metacx, performer);
        }

        private void _Load(Context metacx, ServiceProxies.MetadataService2.Performer performer)
        {
            _metacx = metacx;
            _md2performer = performer;

            _localizedName = LibraryUtils.ConvertLocalizedTextToApi(performer.localizedName, "artistName", false);

            // The first entry tagged "en" wins, then the first tagged "latn", then the first
            // tagged "*". For example, a list with only "ja" and "latn" entries yields the "latn"
            // one. A null lookup leaves all three null.
            var artistEnglish = _localizedName?.List.FirstOrDefault(x => x.Languages.Contains("en"));
            var artistLatin = _localizedName?.List.FirstOrDefault(x => x.Languages.Contains("latn"));
            var artistPlain = _localizedName?.List.FirstOrDefault(x => x.Languages.Contains("*"));
            var artistTranslation = artistEnglish ?? artistLatin ?? artistPlain;

            // Without a chosen localization, the record's plain name and last-first name are used
            // instead.
            _name = metacx.Library.DedupeNoPersist(artistTranslation?.Text ?? performer.name);
            _lastfirstname = metacx.Library.DedupeNoPersist(artistTranslation?.SortKey ?? performer.lastFirstName);
            // Filter and sort keys are derived from the chosen name, not from the record's raw
            // keys.
            _filterkey = metacx.Library.DedupeNoPersist(KeyNameHelper.DefaultFilterKey(_name, true));
            _sortkey = metacx.Library.DedupeNoPersist(KeyNameHelper.DefaultSortKey(_name, false));
            _lastfirstsortkey = metacx.Library.DedupeNoPersist(KeyNameHelper.DefaultSortKey(_lastfirstname, false));
            // Image handles are built from the performer's sooid, while the counts and the
            // legacy-image flag are copied from the record.
            _avatar = metacx.Library.Images.GetMetadataPerformerAvatar(new System.Sooid(performer.performerId));
            _avatarCount = performer.avatarCount;
            _photo = metacx.Library.Images.GetMetadataPerformerPhoto(new System.Sooid(performer.performerId));
            _photoCount = performer.photoCount;
            _hasLegacyImage = performer.hasImage;

            // A null workCount becomes 0. The interesting-work count simply mirrors the total.
            _workcount = performer.workCount ?? 0;
            _interestingworkcount = _workcount;

            // The sooids are rebuilt and the numeric cache is cleared together, so
            // SourcePerformerIds cannot return ids from a previous record.
            _sourceidsooids = performer.sourcePerformerIds.Select(x => new System.Sooid(x)).ToArray();
            _sourceids = null;
            // The service's flag wins. Only when it is null does the known-composer check over the
            // source ids decide.
            _isclassicalcomposer = performer.isClassicalComposer ?? KnownComposers.IsKnownComposer(performer.sourcePerformerIds.Select(x => new System.Sooid(x)).ToList());
            _isnameonly = performer.isNameOnly ?? false;

            _performer_popularity = performer.popularity;
            _composer_popularity = performer.composerPopularity;
            _classicalness = performer.classicalness;
            _composerness = performer.composerness;
            _conductorness = performer.conductorness;
            _ensembleness = performer.ensembleness;
            _producerness = performer.producerness;
            _albumartistness = performer.albumartistness;
            _performerness = performer.performerness;

            // Any other string, including null, maps to Unknown.
            switch (performer.performerType)
            {
                case "Individual": _performertype = PerformerType.Individual; break;
                case "Group": _performertype = PerformerType.Group; break;
                default: _performertype = PerformerType.Unknown; break;
            }

            if (performer.alsoKnownAs != null && performer.alsoKnownAs.Length > 0)
            {
                // Each alias gets its own sort key. The alias set keeps the raw strings as sent.
                _alsoknownas_sortkeys = new CheapSet<string>(performer.alsoKnownAs.Select(x => KeyNameHelper.DefaultSortKey(x, false)));
                _alsoknownas = new CheapSet<string>(performer.alsoKnownAs);
            }
            else
            {
                _alsoknownas_sortkeys.Clear();
                _alsoknownas.Clear();
            }

            _birthdate = performer.birthDate?.ToNullDate();
            _deathdate = performer.deathDate?.ToNullDate();
            _birthplace = performer.birthPlace;
            _deathplace = performer.deathPlace;

            // Only the sooid is stored here. The numeric ZalsabexPerformerId is worked out lazily
            // on first read, so the cached value is reset next.
            _roonperformeridsooid = (performer.zalsabexPerformerId != null ? new Sooid?(new Sooid(performer.zalsabexPerformerId)) : null);
            _roonperformerid = null;

            // Profile rows are reloaded last, against the performer id and an empty list.
            LoadProfileChanges();
        }

        /// <summary>
        /// Guards the write with WriteBarrier before _Load mutates fields. Because _Load's
        /// LoadProfileChanges also calls OnChanged, a Load raises Changed twice: once there and
        /// once here.
        /// </summary>
        internal void Load(Context metacx, ServiceProxies.MetadataService2.Performer performer)
        {
            WriteBarrier(false);
            _Load(metacx, performer);
            OnChanged();
        }

        /// <summary>
        /// MemberwiseClone is shallow, so arrays, sets, the record and the context are shared by
        /// reference between the copy and the original.
        /// </summary>
        protected override MetadataPerformerLite Copy()
        {
            return (MetadataPerformerLite)MemberwiseClone();
        }

        public void LoadProfileChanges()
        {
            WriteBarrier(false);
            // Each call replaces the three arrays whole rather than editing them in place.
            _profiledata = _metacx.Library.LoadProfileFavoriteBanData(PerformerId, new ShortList<long>(Array.Empty<long>()));
            _listenlaterdata = _metacx.Library.LoadProfileListenLaterData(PerformerId, new ShortList<long>(Array.Empty<long>()));
            _discoverystripdata = _metacx.Library.LoadProfileDiscoveryStripData(PerformerId, new ShortList<long>(Array.Empty<long>()));
            OnChanged();
        }

        internal void OnChanged()
        {
            // Every handler receives this instance as the changed performer.
            FireEvent(ChangedEvent, h => h(this));
        }

        #region ISortablePerformer
        long ISortablePerformer.PerformerId { get { return _performerid; } }
        /// <summary>
        /// Performer and composer keys share one method. The SortAsComposer flag inside the
        /// environment picks which last-first preference applies.
        /// </summary>
        string ISortablePerformer.GetPerformerSortKey(SortEnv env) { return this.GetLocalizedSortKey(env); }
        string ISortablePerformer.GetComposerSortKey(SortEnv env) { return this.GetLocalizedSortKey(env); }
        string ISortablePerformer.GetFilterKey(SortEnv env) { return this.GetFilterKey(env); }
        /// <summary>
        /// Library-only statistics such as album counts, play time and dates report zero or empty
        /// for metadata performers.
        /// </summary>
        int? ISortablePerformer.GetMainPerformerAlbumCount(SortEnv env) { return 0; }
        int? ISortablePerformer.GetWorkCount(SortEnv env) { return _workcount; }
        int ISortablePerformer.GetSecondsPlayed(SortEnv env) { return 0; }
        int ISortablePerformer.GetComposerSecondsPlayed(SortEnv env) { return 0; }
        NullDateValue ISortablePerformer.BirthDate => NullDateValue.Empty;
        NullDateValue ISortablePerformer.DeathDate => NullDateValue.Empty;
        IList<string> ISortablePerformer.GetAllSortKeys() { return this.GetAllSortKeys(); }

        #endregion

        /// <summary>
        /// Returns true as soon as any source id equals any external id of tpid, comparing every
        /// pair. An empty list on either side gives false.
        /// </summary>
        public bool Matches(TinyPersistentPerformerId tpid)
        {
            var pids1 = SourcePerformerIds;
            var pids2 = tpid.ExternalPerformerIds;

            foreach (var id1 in pids1)
                foreach (var id2 in pids2)
                    if (id1 == id2)
                        return true;

            return false;
        }

        /// <summary>
        /// Ordering uses only the numeric performer id.
        /// </summary>
        public int CompareTo(MetadataPerformerLite other)
        {
            return PerformerId.CompareTo(other.PerformerId);
        }

        public string GetFilterKey(Broker.Music.SortEnv sortEnv)
        {
            // Without localization, the filter key computed at load time is returned unchanged.
            if (!LibraryUtils.ShouldLocalize(sortEnv, this.LocalizedName))
                return _filterkey;

            // Cache key is invalidated if language preferences change
            if (_filterkey_source == sortEnv.LanguagePreferencesKey)
                return _filterkey;

            // The source key is recorded first, and the filter key is then rebuilt for the new
            // preferences.
            _filterkey_source = sortEnv.LanguagePreferencesKey;
            var translated = LocalizationPicker.PickLocalization(LocalizedName, sortEnv.LanguagePreferences).Text;
            var native = LocalizationPicker.GetNativeLocalization(LocalizedName)?.Text;

            // When the preferred localization differs from the native one, both texts go into a
            // combined key, so filtering by a translated spelling or by the native-script name can
            // match. When they are equal, a single default key is built.
            if (native != translated)
                _filterkey = KeyNameHelper.CombinedFilterKey(translated, native);
            else
                _filterkey = KeyNameHelper.DefaultFilterKey(translated, true);

            return _filterkey;
        }

        public string GetLocalizedSortKey(SortEnv sortEnv)
        {
            // Composer sorting follows OrderComposersByLastFirstName. Any other sorting follows
            // OrderByLastFirstName.
            var orderByLastFirstName = sortEnv.SortAsComposer ? sortEnv.OrderComposersByLastFirstName : sortEnv.OrderByLastFirstName;

            if (!LibraryUtils.ShouldLocalize(sortEnv, LocalizedName))
            {
                return orderByLastFirstName ?
                    (_lastfirstsortkey ?? _sortkey) :
                    _sortkey;
            }

            // Cache key is invalidated if language preferences change
            if (_sortkey_source == sortEnv.LanguagePreferencesKey)
            {
                return orderByLastFirstName ?
                    (_lastfirstsortkey ?? _sortkey) :
                    _sortkey;
            }

            // Both keys are regenerated together and overwrite the load-time values, then reused
            // until the preferences key changes.
            _sortkey_source = sortEnv.LanguagePreferencesKey;
            (_sortkey, _lastfirstsortkey) = this.GenerateSortKeys(sortEnv);

            return orderByLastFirstName ?
                (_lastfirstsortkey ?? _sortkey) :
                _sortkey;
        }

        /// <summary>
        /// Picks the localization for the given preferences and builds the sort key from its text
        /// and the last-first key from its own sort key.
        /// </summary>
        public (string sortKey, string lastFirstSortKey) GenerateSortKeys(SortEnv sortEnv)
        {
            var translated = LocalizationPicker.PickLocalization(LocalizedName, sortEnv.LanguagePreferences);
            return (KeyNameHelper.DefaultSortKey(translated.Text, false), KeyNameHelper.DefaultSortKey(translated.SortKey, false));
        }

        /// <summary>
        /// Returns one sort key per localized entry, in list order. Without localized names it
        /// returns the single default sort key.
        /// </summary>
        public IList<string> GetAllSortKeys()
        {
            var allSortKeys = new List<string>();
            if (_localizedName == null || _localizedName.List.Count == 0)
                allSortKeys.Add(_sortkey);
            else
                allSortKeys.AddRange(_localizedName.List.Select(lt => lt.SortKey));

            return allSortKeys;
        }

        internal bool GetIsFavorite(Guid profileid)
        {
            // True when any row for this profile is marked favorite.
            return _profiledata.Any(x => x.ProfileId == profileid && x.IsFavorite);
        }

        internal bool GetIsFavoriteAnyProfile()
        {
            // True when any profile has marked this performer favorite.
            return _profiledata.Any(x => x.IsFavorite);
        }

        internal bool GetIsBanned(Guid profileid)
        {
            return _profiledata.Any(x => x.ProfileId == profileid && x.IsBanned);
        }

        /// <summary>
        /// True when this profile has a pending listen-later row.
        /// </summary>
        public bool GetIsListenLater(Guid profileid)
        {
            return _listenlaterdata.Any(x => x.ProfileId == profileid && x.IsPending);
        }

        public override string ToString()
        {
            // Shows "<noname>" when no name has been loaded.
            return "MetadataPerformerLite[" + _performerid.ToString() + ", " + (_name ?? "<noname>") + "]";
        }

        internal ServiceProxies.MetadataService2.Performer MD2Performer => _md2performer;

        /// <summary>
        /// Starts as an empty array, so lookups before the first profile load find no rows.
        /// LoadProfileChanges replaces it.
        /// </summary>
        internal LibraryProfileFavoriteBanData[] _profiledata = Array.Empty<LibraryProfileFavoriteBanData>();

        internal LibraryProfileListenLaterData[] _listenlaterdata = Array.Empty<LibraryProfileListenLaterData>();
        internal LibraryProfileDiscoveryStripData[] _discoverystripdata = Array.Empty<LibraryProfileDiscoveryStripData>();
    }
}
