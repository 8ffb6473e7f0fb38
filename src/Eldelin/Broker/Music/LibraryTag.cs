/*
 * Abstract base for library tags that copies a MusicDb.Tag record into private fields, with a
 * subclass hook for type-specific data. When a loaded tag has references, a reload is wrapped in
 * OnDead before the fields change and OnAlive after. Both hooks, along with association changes,
 * mark related tags dirty in the mutation environment. Per-profile details views are cached weakly
 * and refreshed on compute and change. The Accepts helpers start each check with this tag already
 * in the visited list. Most readable state goes through Read, while mutators call WriteBarrier
 * before changing fields.
 */
using Base;
namespace Eldelin.Broker.Music
{
    public abstract class LibraryTag<SELFTYPE> : LibraryObject<SELFTYPE>, LibraryTag
        where SELFTYPE : LibraryTag<SELFTYPE>
    {
        #region Constructor
        /// <summary>
        /// The manager and id are fixed before _Load, and the tag is marked dirty in env before its
        /// data is loaded.
        /// </summary>
        protected LibraryTag(LibraryTagManager manager, LibraryMutationEnv env, MusicDb.Tag data,
            IEnumerable<MusicDb.TagItem> useritems = null)
        {
            _manager = manager;
            _tagid = data.TagId;
            env.Dirty(this);
            _Load(env, data, useritems);
        }
        #endregion

        #region Internal Methods
        public void Load(LibraryMutationEnv env, MusicDb.Tag data, IEnumerable<MusicDb.TagItem> useritems = null)
        {
            // this method is called by the parent tag manager, but it's called without the aproval of
            // this thing's thread, so we tell it here that we are indeed about to access it.
            WriteBarrier(false);
            env.Dirty(this);
            _Load(env, data, useritems);
        }

        /// <summary>
        /// Tearing down before the fields change and rebuilding after lets subclass hooks remove
        /// what they registered under the old data and register it again under the new data.
        /// Without the first call, stale registrations would remain.
        /// </summary>
        private void _Load(LibraryMutationEnv env, MusicDb.Tag data, IEnumerable<MusicDb.TagItem> useritems = null)
        {
            if (HasReferences)
                OnDead(env);
            _type = data.Type.GetValueOrDefault();
            _subtype = data.Subtype.GetValueOrDefault();
            _name = data.Name;
            // Both keys come from the name, built with different flag values, so renaming a tag
            // changes filtering and sorting together.
            _filterkey = KeyNameHelper.DefaultFilterKey(_name, true);
            _sortkey = KeyNameHelper.DefaultSortKey(_name, false);
            // A missing ProfileId leaves the tag with no profile, and a missing ImageId clears any
            // previous user image.
            _profile = data.ProfileId.HasValue ? env.Library.State.Accounts.GetProfile(data.ProfileId.Value) : null;
            _createdtime = TimestampUtil.ToUtcDateTime(data.CreateTimestamp);
            _modifiedtime = TimestampUtil.ToUtcDateTime(data.Timestamp);
            if (data.ImageId.HasValue)
            {
                env.Library.Images.TryGetImage(data.ImageId.Value, out _userimage);
            }
            else
            {
                _userimage = null;
            }

            _description = data.Description;
            _isdeleted = data.IsDeleted.GetValueOrDefault();
            _storagebackend_id = data.StorageBackendId;
            _ctime = data.CreationTime;
            _mtime = data.ModificationTime;
            _filekey = data.FileKey;

            _wasmigrated = data.WasMigrated;
            _isshowwhenempty = data.IsShowWhenEmpty;

            _timestamp = data.Timestamp;
            _analytics_state = data.AnalyticsState;

            // The subclass hook runs after the shared fields are set and before OnAlive, so it can
            // read the new name, type and profile.
            _LoadForType(env, data, useritems);

            if (HasReferences)
                OnAlive(env);
        }
        #endregion

        #region Protected Properties
        protected bool? IsShowWhenEmpty => _isshowwhenempty;
        protected bool? WasMigrated => _wasmigrated;
        #endregion

        #region Protected Methods
        protected abstract void _LoadForType(LibraryMutationEnv env, MusicDb.Tag data,
            IEnumerable<MusicDb.TagItem> useritems = null);

        public abstract bool IsAvailable { get; }
        protected abstract void _OnAliveForType(LibraryMutationEnv env);
        protected abstract void _OnDeadForType(LibraryMutationEnv env);
        protected abstract void _OnComputeForType(LibraryMutationEnv env);
        #endregion

        #region Public Methods
        public void ClearProfile()
        {
            // this is operated on by the UI thread holding a write lock, so we assert here that the
            // read() functions will take a read() lock, they can assert we did the right thing later
            WriteBarrier(false);
            _profile = null;
            // Raises Changed and notifies every live details view after the profile is cleared.
            OnChanged();
        }
        /// <summary>
        /// Associated tags are dirtied so they get recomputed against this tag's new alive or dead
        /// state.
        /// </summary>
        public override void OnDead(LibraryMutationEnv env)
        {
            _OnDeadForType(env);
            foreach (LibraryTag tag in _tags)
                env.Dirty(tag);
        }

        public override void OnAlive(LibraryMutationEnv env)
        {
            _OnAliveForType(env);
            foreach (LibraryTag tag in _tags)
                env.Dirty(tag);
        }

        /// <summary>
        /// Adding an existing tag returns early, so it skips the write barrier and env is not
        /// marked dirty. Disassociate behaves the same way for a tag that is absent.
        /// </summary>
        public void Associate(LibraryMutationEnv env, LibraryTag tag)
        {
            if (_tags.Contains(tag))
                return;

            WriteBarrier(false);
            env.Dirty(this);
            _tags.Add(tag);
        }

        public void Disassociate(LibraryMutationEnv env, LibraryTag tag)
        {
            if (!_tags.Contains(tag))
                return;

            WriteBarrier(false);
            env.Dirty(this);
            _tags.Remove(tag);
        }

        /// <summary>
        /// Builds a snapshot list inside Read, so callers get a copy instead of the live set.
        /// </summary>
        DataList<global::Eldelin.Broker.Api.TagLite> global::Eldelin.Broker.Api.TagLite.Tags =>
            Read(self => self._tags.Select(x => (global::Eldelin.Broker.Api.TagLite)x).ToDataList());

        /// <summary>
        /// Sorts by SortKey with case-sensitive invariant-culture comparison, then by TagId. Two
        /// tags with equal sort keys therefore still get a fixed order, and the result is 0 only
        /// when the ids match.
        /// </summary>
        public int CompareTo(LibraryTag other)
        {
            var ret = string.Compare(this.SortKey, other.SortKey, false, System.Globalization.CultureInfo.InvariantCulture);

            if (ret != 0) return ret;

            return this.TagId.CompareTo(other.TagId);
        }

        /// <summary>
        /// The subclass computes first, so each details view updates against the recomputed state.
        /// </summary>
        public override void OnCompute(LibraryMutationEnv env)
        {
            WriteBarrier(false);
            _OnComputeForType(env);
            foreach (var tg in _details_objs)
                tg.Update();
        }

        public override void Dirty(LibraryMutationEnv env)
        {
            env.Dirty(this);
        }

        /// <summary>
        /// Both the full and instant scores rank the same text, the SortKey, so search ranking
        /// ignores Name and Description.
        /// </summary>
        double ITextSearchNode<object>.Score(object state, TextQuery query)
        {
            return query.Score(this.SortKey, true, null);
        }
        double ITextSearchNode<object>.InstantScore(object state, TextQuery query)
        {
            return query.Score(this.SortKey, true, null);
        }

        public override string ToString()
        {
            return "LibraryTag[" + _tagid.ToString() + ", " + _name + "]";
        }
        #endregion

        #region Event Stuffs
        /// <summary>
        /// Being static in a generic class, this event exists once per concrete SELFTYPE rather
        /// than once per tag.
        /// </summary>
        private static Event<Action<Api.TagLite>> ChangedEvent = new Event<Action<Api.TagLite>>();

        /// <summary>
        /// Fires Changed with this tag, then forwards the change to each live details view.
        /// </summary>
        public override void OnChanged()
        {
            WriteBarrier(false);
            FireEvent(ChangedEvent, h => h(this));
            foreach (var tg in _details_objs)
                tg.OnChanged();
        }

        public event Action<Api.TagLite> Changed
        {
            add { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }
        #endregion

        #region Details stuffs
        public void CompactWeakRefs()
        {
            _details_objs.Compact();
        }

        private readonly WeakList<LibraryTagDetails> _details_objs = new WeakList<LibraryTagDetails>();

        /// <summary>
        /// Looks up the cached view by comparing ViewerProfile with ==. On a miss, the subclass
        /// creates one and it is cached. The list holds weak references, so unused views can be
        /// collected, and CompactWeakRefs removes the dead entries.
        /// </summary>
        public LibraryTagDetails GetDetails(Library library, Api.Profile profile)
        {
            foreach (LibraryTagDetails tag in _details_objs)
                if (tag.ViewerProfile == profile)
                    return tag;

            var details = _GetDetailsForType(library, profile);
            _details_objs.Add(details);
            return details;
        }

        protected abstract LibraryTagDetails _GetDetailsForType(Library library, Api.Profile profile);

        public IEnumerable<LibraryTagDetails> DetailsObjects => _details_objs.ToList();
        #endregion

        #region Manifest misc stuffs

        public abstract void AccumulateSwimTracks(Library library, TagAccumulateSwimParameters ps,
            HashSet<Api.TrackLite> tracks, HashSet<LibraryTag> visited);
        public abstract void AccumulateImages(Library library, Api.Profile profile, HashSet<Api.Image> images,
            HashSet<LibraryTag> visited);

        #endregion

        #region AcceptsWork/Track/Album/Performer/Composer
        /// <summary>
        /// Each public Accepts overload seeds the visited list with this tag and defers to the
        /// subclass overload of the same name.
        /// </summary>
        public bool AcceptsWork(LibraryWork work)
        {
            return AcceptsWork(new List<LibraryTag> { this }, work);
        }

        public abstract bool AcceptsWork(List<LibraryTag> visited, LibraryWork work);

        public bool AcceptsTrack(LibraryTrack track)
        {
            return AcceptsTrack(new List<LibraryTag> { this }, track);
        }
        public abstract bool AcceptsTrack(List<LibraryTag> visited, LibraryTrack track);

        public bool AcceptsAlbum(LibraryAlbum album)
        {
            return AcceptsAlbum(new List<LibraryTag> { this }, album);
        }
        public abstract bool AcceptsAlbum(List<LibraryTag> visited, LibraryAlbum album);

        public bool AcceptsPerformer(LibraryPerformer performer)
        {
            return AcceptsPerformer(new List<LibraryTag> { this }, performer);
        }
        public abstract bool AcceptsPerformer(List<LibraryTag> visited, LibraryPerformer performer);

        public bool AcceptsComposer(LibraryPerformer performer)
        {
            return AcceptsComposer(new List<LibraryTag> { this }, performer);
        }
        public abstract bool AcceptsComposer(List<LibraryTag> visited, LibraryPerformer performer);
        #endregion

        #region Fields

        protected readonly LibraryTagManager _manager;
        private readonly Sooid _tagid;
        private string _name;
        private string _description;
        private string _filterkey;
        private string _sortkey;
        private Api.Profile _profile;
        private DateTime _createdtime;
        private DateTime _modifiedtime;
        private Image _userimage;
        private bool _isdeleted;
        private bool? _wasmigrated;
        private bool? _isshowwhenempty;

        private CheapSet<LibraryTag> _tags;
        private MusicDb.TagType _type;
        private MusicDb.TagSubtype _subtype;

        #region Metadata fields
        private long _timestamp;
        protected string _analytics_state;
        #endregion

        #region Release manager fields
        private Guid? _storagebackend_id;
        private Sooid? _filekey;
        private long? _ctime;
        private long? _mtime;
        #endregion
        #endregion

        #region Public Properties
        /// <summary>
        /// Unlike the properties below it, TagId needs no Read because _tagid is readonly and set
        /// once in the constructor.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "historical")]
        public Sooid TagId => _tagid;

        public Api.Broker Broker => Modules.Core.Api;
        public string Name => Read(self => self._name);
        public string Description => Read(self => self._description);
        public string FilterKey => Read(self => self._filterkey);
        public string SortKey => Read(self => self._sortkey);
        public Api.Profile Profile => Read(self => self._profile);
        public DateTime CreatedTime => Read(self => self._createdtime);
        public DateTime ModifiedTime => Read(self => self._modifiedtime);
        /// <summary>
        /// IsReadOnly and IsDeletable are exact opposites: a tag with a storage backend id is
        /// read-only and cannot be deleted.
        /// </summary>
        public bool IsReadOnly => Read(self => self._storagebackend_id.HasValue);
        public bool IsDeletable => Read(self => !self._storagebackend_id.HasValue);
        /// <summary>
        /// The enum name is lowercased, so for example TagType.Smart is reported as "smart".
        /// </summary>
        public string Type => Read(self => self._type.ToString().ToLowerInvariant());
        public string Subtype => Read(self => self._subtype.ToString().ToLowerInvariant());
        /// <summary>
        /// These release fields, like the members after this region, are returned without Read.
        /// </summary>
        public Guid? StorageBackendId => _storagebackend_id;
        public Sooid? FileKey => _filekey;
        public long? ModificationTime => _mtime;
        public long? CreationTime => _ctime;
        #endregion

        #region Protected Properties
        #endregion

        #region Private Properties
        #endregion

        public bool IsDeleted => _isdeleted;
        public Image UserImage => _userimage;
        public bool IsExplicit => _type == MusicDb.TagType.Explicit;
        public bool IsSmart => _type == MusicDb.TagType.Smart;
        public long Timestamp => _timestamp;
    }
}
