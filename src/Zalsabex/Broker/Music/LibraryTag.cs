/*
 * Abstract base for library tags. It copies a MusicDb Tag record into private fields and exposes
 * them through Read-wrapped getters. It also tracks the tags associated with this one and keeps
 * one details object per viewing profile. Construction and Load both mark the tag dirty with
 * DirtyFlag.Load before _Load copies the record; subclasses add their own handling through the
 * _...ForType hooks. Later, OnCompute runs the subclass computation and then updates every cached
 * details object. OnChanged fires the shared Changed event and forwards the change to the same
 * details objects. Mutating members call WriteBarrier before touching state.
 */
using System;
using System.Collections.Generic;
using Zalsabex.Broker.Api;
using System.Linq;
using MusicDb;
using Eldelin;
using Zalsabex.Core.OrderedCache;
using Zalsabex.Concurrency;
using Zalsabex.Broker.Music;
using Base;
using System.Globalization;
using Eldelin.Broker;

using DirtyFlag = Eldelin.Broker.Music.DirtyFlag;

namespace Zalsabex.Broker.Music
{
    using Tag = MusicDb.Tag;
    using TagItem = MusicDb.TagItem;
    using Profile = Zalsabex.Broker.Api.Profile;
    /// <summary>
    /// SELFTYPE is the concrete subclass itself, so the Read lambdas receive the instance typed as
    /// that subclass.
    /// </summary>
    public abstract class LibraryTag<SELFTYPE> : LibraryObject<SELFTYPE>, LibraryTag where SELFTYPE : LibraryTag<SELFTYPE>
    {
        protected readonly LibraryTagManager _manager;
        readonly Sooid _tagid;

        string _name;
        string _description;
        string _filterkey;
        string _sortkey;
        Profile _profile;
        DateTime _createdtime;
        DateTime _modifiedtime;
        Image _userimage;
        bool _isdeleted;
        bool? _wasmigrated;
        bool? _isshowwhenempty;
        CheapSet<LibraryTag> _tags;
        TagType _type;
        TagSubtype _subtype;
        long _timestamp;
        protected string _analytics_state;
        Guid? _storagebackend_id;
        Sooid? _filekey;
        Int64? _ctime;
        Int64? _mtime;

        public Sooid TagId
        {
            get { return _tagid; }
        }

        #region TagLite Members

        public Broker.Api.Broker Broker
        {
            get { return Modules.Core.Api; }
        }

        public string Name
        {
            get { return Read(self => self._name); }
        }

        public string Description
        {
            get { return Read(self => self._description); }
        }

        public string FilterKey
        {
            get { return Read(self => self._filterkey); }
        }

        public string SortKey
        {
            get { return Read(self => self._sortkey); }
        }

        public Profile Profile
        {
            get { return Read(self => self._profile); }
        }

        public DateTime CreatedTime
        {
            get { return Read(self => self._createdtime); }
        }

        public DateTime ModifiedTime
        {
            get { return Read(self => self._modifiedtime); }
        }

        /// <summary>
        /// IsReadOnly and IsDeletable are exact opposites, both decided only by whether a storage
        /// backend id is set.
        /// </summary>
        public bool IsReadOnly
        {
            get { return Read(self => self._storagebackend_id.HasValue); }
        }

        public bool IsDeletable
        {
            get { return Read(self => !self._storagebackend_id.HasValue); }
        }

        /// <summary>
        /// The enum name is lowercased, so TagType.Smart is reported as "smart"; Subtype follows
        /// the same rule.
        /// </summary>
        public string Type
        {
            get { return Read(self => self._type.ToString().ToLowerInvariant()); }
        }

        public string Subtype
        {
            get { return Read(self => self._subtype.ToString().ToLowerInvariant()); }
        }

        public Guid? StorageBackendId { get { return _storagebackend_id; } }
        public Sooid? FileKey { get { return _filekey; } }
        public Int64? ModificationTime { get { return _mtime; } }
        public Int64? CreationTime { get { return _ctime; } }
        public bool IsDeleted { get { return _isdeleted; } }


        Zalsabex.Broker.Api.DataList<TagLite> TagLite.Tags
        {
            get { return Read(self => self._tags.Select(x => x as TagLite).ToDataList()); }
        }

        public Image UserImage
        {
            get { return _userimage; }
        }

        public bool IsExplicit
        {
            get { return _type == TagType.Explicit; }
        }

        public bool IsSmart
        {
            get { return _type == TagType.Smart; }
        }

        public abstract bool IsAvailable { get; }

        #endregion

        public long Timestamp
        {
            get { return _timestamp; }
        }

        /// <summary>
        /// The tag is marked dirty before its fields are filled. The tag id is fixed here and is
        /// never reassigned by Load.
        /// </summary>
        protected LibraryTag(LibraryTagManager manager, LibraryMutationEnv env, Tag data, IEnumerable<TagItem> useritems = null)
        {
            _manager = manager;
            _tagid = data.TagId;
            env.Dirty(this, false, DirtyFlag.Load);
            _Load(env, data, useritems);
        }

        // Should only be used after construction - e.g. to dirty an existing LibraryTag
        public void Load(LibraryMutationEnv env, Tag data, IEnumerable<TagItem> useritems = null)
        {
            // The only differences from the constructor are this WriteBarrier call and the fact
            // that the tag id is not touched.
            WriteBarrier();
            env.Dirty(this, false, DirtyFlag.Load);
            _Load(env, data, useritems);
        }

        void _Load(LibraryMutationEnv env, Tag data, IEnumerable<TagItem> useritems = null)
        {
            // When the tag is referenced, OnDead runs against the old state and OnAlive runs
            // against the new state. The tags linked before the reload and the tags linked after
            // it are therefore all dirtied.
            if (HasReferences)
                OnDead(env);

            // Missing optional values fall back to their defaults. An absent type gives the enum's
            // zero value, and an absent timestamp passes 0 to ToUtcDateTime.
            _type = data.Type.GetValueOrDefault();
            _subtype = data.Subtype.GetValueOrDefault();
            _name = data.Name;
            // Both keys come from the name, but the helpers receive different flags, so the filter
            // key and the sort key can differ for the same name.
            _filterkey = KeyNameHelper.DefaultFilterKey(_name, true);
            _sortkey = KeyNameHelper.DefaultSortKey(_name, false);
            // With no ProfileId the profile is null; ClearProfile can also set it to null later.
            _profile = data.ProfileId.HasValue ? env.Library.State.Accounts.GetProfile(data.ProfileId.Value) : null;
            _createdtime = TimestampUtil.ToUtcDateTime(data.CreateTimestamp.GetValueOrDefault());
            _modifiedtime = TimestampUtil.ToUtcDateTime(data.Timestamp.GetValueOrDefault());
			
            // When the record has no image id, the image is cleared, so a reload drops any image
            // the tag had before.
            if (data.ImageId != null)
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
            _timestamp = data.Timestamp.GetValueOrDefault();
            _analytics_state = data.AnalyticsState;

            // The subclass hook runs after every shared field is set, so it can read them.
            _LoadForType(env, data, useritems);

            if (HasReferences)
                OnAlive(env);
        }

        protected abstract void _LoadForType(LibraryMutationEnv env, Tag data, IEnumerable<TagItem> useritems = null);

        protected bool? IsShowWhenEmpty
        {
            get { return _isshowwhenempty; }
        }

        protected bool? WasMigrated
        {
            get { return _wasmigrated; }
        }

        /// <summary>
        /// One static event object is shared by every tag of this generic instantiation. Handlers
        /// are added and removed through AddHandler and RemoveHandler rather than stored per field.
        /// </summary>
        static Event<Action<TagLite>> ChangedEvent = new Event<Action<TagLite>>();

        public void ClearProfile()
        {
            WriteBarrier();
            _profile = null;
            OnChanged();
        }

        public override void OnDead(LibraryMutationEnv env)
        {                       
            _OnDeadForType(env);

            // Each associated tag is dirtied with DirtyFlag.Load so it reloads against this tag's
            // changed state.
            foreach (var tag in _tags)
            {
                env.Dirty(tag, false, DirtyFlag.Load);
            }
        }

        public override void OnAlive(LibraryMutationEnv env)
        {
            _OnAliveForType(env);

            foreach (var tag in _tags)
            {
                env.Dirty(tag, false, DirtyFlag.Load);
            }
        }

        public void Associate(LibraryMutationEnv env, LibraryTag tag)
        {
            // Associate does nothing for a tag that is already present: there is no write barrier
            // and no dirtying. Disassociate likewise does nothing for a tag that is absent.
            if (_tags.Contains(tag))
                return;

            WriteBarrier();
            env.Dirty(this, false, DirtyFlag.Load);
            _tags.Add(tag);
        }

        public void Disassociate(LibraryMutationEnv env, LibraryTag tag)
        {
            if (!_tags.Contains(tag))
                return;

            WriteBarrier();
            env.Dirty(this, false, DirtyFlag.Load);
            _tags.Remove(tag);
        }


        protected abstract void _OnAliveForType(LibraryMutationEnv env);
        protected abstract void _OnDeadForType(LibraryMutationEnv env);
        protected abstract void _OnComputeForType(LibraryMutationEnv env);

        /// <summary>
        /// The comparison is case-sensitive and uses the invariant culture on SortKey. Equal sort
        /// keys are ordered by TagId, so two tags named the same still compare in a fixed order.
        /// The result is 0 only when both the sort key and the id match.
        /// </summary>
        public int CompareTo(LibraryTag other)
        {
            int nameCompare = String.Compare(SortKey, other.SortKey, false, CultureInfo.InvariantCulture);
            if (nameCompare != 0)
            {
                return nameCompare;
            }

            return TagId.CompareTo(other.TagId);
        }

        public override void OnCompute(LibraryMutationEnv env)
        {
            WriteBarrier();
            _OnComputeForType(env);

            // Details objects are updated only after the subclass has computed, so they see the
            // new state.
            foreach (var details in _details_objs)
            {
                details.Update();
            }
        }

        public override void Dirty(LibraryMutationEnv env)
        {
            env.Dirty(this, false, DirtyFlag.Load);
        }

        /// <summary>
        /// Text search scores only the sort key. The full score and the instant score give the same
        /// value.
        /// </summary>
        double ITextSearchNode<object>.Score(object state, TextQuery query)
        {
            return query.Score(SortKey, true);
        }

        double ITextSearchNode<object>.InstantScore(object state, TextQuery query)
        {
            return query.Score(SortKey, true);
        }

        public event Action<TagLite> Changed
        {
            add { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }

        public override void OnChanged()
        {
            WriteBarrier();
            // Handlers run first, and then every live details object is told about the change.
            FireEvent<Action<TagLite>>(ChangedEvent, h => h(this));
            
            foreach (var tagdetails in _details_objs)
            {
                tagdetails.OnChanged();
            }
        }

        public void CompactWeakRefs()
        {
            _details_objs.Compact();
        }

        /// <summary>
        /// There is one details object per viewer profile. The list holds them weakly, so one that
        /// nobody else keeps can be rebuilt on the next GetDetails call.
        /// </summary>
        readonly WeakList<LibraryTagDetails> _details_objs = new WeakList<LibraryTagDetails>();
        public LibraryTagDetails GetDetails(Library library, Profile profile)
        {
            // This is a linear scan matching profiles with ==, so a null profile matches a details
            // object created for null. On a miss, the subclass builds a new details object, and it
            // is cached.
            foreach (var det in _details_objs)
            {
                if (det.ViewerProfile == profile)
                    return det;
            }

            var details = _GetDetailsForType(library, profile);
            _details_objs.Add(details);
            return details;
        }

        /// <summary>
        /// A copied list is returned, so callers can iterate it while the weak list changes.
        /// </summary>
        public IEnumerable<LibraryTagDetails> DetailsObjects { get { return _details_objs.ToList(); } }

        protected abstract LibraryTagDetails _GetDetailsForType(Library library, Profile profile);
        /// <summary>
        /// Each single-object overload starts a visited list containing only this tag and passes it
        /// to the subclass overload for the matching object type.
        /// </summary>
        public bool AcceptsWork(LibraryWork work) { return AcceptsWork(new List<LibraryTag> { this }, work); }
        public bool AcceptsTrack(LibraryTrack track) { return AcceptsTrack(new List<LibraryTag> { this }, track); }
        public bool AcceptsAlbum(LibraryAlbum album) { return AcceptsAlbum(new List<LibraryTag> { this }, album); }
        public bool AcceptsPerformer(LibraryPerformer performer) { return AcceptsPerformer(new List<LibraryTag> { this }, performer); }
        public bool AcceptsComposer(LibraryPerformer performer) { return AcceptsComposer(new List<LibraryTag> { this }, performer); }

        public abstract void AccumulateSwimTracks(Library library, TagAccumulateSwimParameters ps, HashSet<TrackLite> tracks, HashSet<LibraryTag> visited);
        public abstract void AccumulateImages(Library library, Profile profile, HashSet<Broker.Api.Image> images, HashSet<LibraryTag> visited);

        public abstract bool AcceptsWork(List<LibraryTag> visited, LibraryWork work);
        public abstract bool AcceptsTrack(List<LibraryTag> visited, LibraryTrack track);
        public abstract bool AcceptsAlbum(List<LibraryTag> visited, LibraryAlbum album);
        public abstract bool AcceptsPerformer(List<LibraryTag> visited, LibraryPerformer performer);
        public abstract bool AcceptsComposer(List<LibraryTag> visited, LibraryPerformer performer);

        public override string ToString()
        {
            return "LibraryTag[" + _tagid + ", " + _name + "]";
        }
    }
}
