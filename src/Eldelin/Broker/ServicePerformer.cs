/*
 * Provides an abstract base for performers that come from an external service. A subclass supplies
 * the id, name, availability check and album query, and inherits defaults for the wide performer
 * interfaces, which are mostly null, false or shared empty lists. The constructor builds the
 * persistent id once from the broker id and PerformerId, then hands the instance to the state's
 * ServiceDetailsCache. When NotifyMediaAvailabilityChanged sees availability flip, it stores the
 * new value and calls OnChanged, which recomputes through OnCompute and raises Changed with this
 * instance. Destroy only sets a flag, and after that availability notifications are ignored.
 */
using System;
using Zalsabex;
using ILib = Zalsabex.Broker.Api;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Music;
using Zalsabex.Concurrency;
using Zalsabex.Broker;

namespace Eldelin.Broker
{
    /// <summary>
    /// The self-referencing constraint makes T the concrete subclass, which is also the type
    /// argument given to SharedObject.
    /// </summary>
    public abstract class ServicePerformer<T> : SharedObject<T, MediaThread>, ILib.Performer, ILib.PerformerLite, ILib.PerformerBase, ILib.FavoriteLite, IToPersistentId<PersistentPerformerId, TinyPersistentPerformerId>, IServiceDetails where T : ServicePerformer<T>
    {
        /// <summary>
        /// This field is static in a generic class, so there is one Deleted event object per
        /// concrete T, shared by every instance of that subclass. AddHandler and FireEvent take it
        /// as their first argument.
        /// </summary>
        private static Event<Action<ILib.Performer, ILib.PerformerBase>> DeletedEvent = new Event<Action<ILib.Performer, ILib.PerformerBase>>();
        private static Event<Action<ILib.PerformerLite>> ChangedEvent = new Event<Action<ILib.PerformerLite>>();

        /// <summary>
        /// Shared broker state. The constructor uses its ServiceDetailsCache, and the Broker
        /// property returns its ApiRoot.
        /// </summary>
        internal readonly State _state;
        /// <summary>
        /// Cached result of GetIsAvailable. OnCompute sets it, NotifyMediaAvailabilityChanged
        /// compares it with a fresh value, and IsAvailable reads it.
        /// </summary>
        private bool _isavailable;
        /// <summary>
        /// Destroy sets this once and nothing clears it.
        /// </summary>
        private bool _isdisposed;
        private PersistentPerformerId _persistent_id;

        public abstract long PerformerId { get; }
        public abstract string Name { get; }

        public abstract bool GetIsAvailable();

        /// <summary>
        /// The abstract PerformerId is read here while the base constructor runs, before any
        /// subclass constructor body. An override must therefore already return the right id at
        /// this point, and the resulting persistent id stays fixed for the life of the instance.
        /// </summary>
        public ServicePerformer(State state)
        {
            _state = state;

            _persistent_id = new PersistentPerformerId
            {
                BrokerId = Modules.Core.Api.BrokerId,
                ExternalPerformerIds = { TinySooid.Get(this.PerformerId) }
            };

            // Registration is the last step, so the persistent id is already in place when the
            // cache receives the object.
            state.ServiceDetailsCache.Cache(this);
        }

        #region IToPersistentId<TinyPersistentPerformerId>

        /// <summary>
        /// Builds a new value on each call and holds the raw long id. ToPersistentId, by contrast,
        /// returns the single object made in the constructor, whose id is wrapped with
        /// TinySooid.Get.
        /// </summary>
        public TinyPersistentPerformerId ToTinyPersistentId()
        {
            return new TinyPersistentPerformerId
            {
                BrokerId = Modules.Core.Api.BrokerId,
                ExternalPerformerIds = { this.PerformerId }
            };
        }

        public PersistentPerformerId ToPersistentId()
        {
            return _persistent_id;
        }

        public PersistentPerformerId PersistentPerformerId { get { return _persistent_id; } }

        #endregion

        #region IServiceDetails Implementation

        void IServiceDetails.NotifyMediaAvailabilityChanged()
        {
            // After Destroy, availability changes are dropped and no Changed event fires.
            if (_isdisposed) return;

            var isavailable = GetIsAvailable();
            // Only a real flip is acted on. If the service reports the same value as the cache,
            // nothing is written and no event is raised.
            if (isavailable != _isavailable)
            {
                // The barrier call comes before the field is written.
                WriteBarrier(false);
                _isavailable = isavailable;
                // OnChanged runs OnCompute, which calls GetIsAvailable again and overwrites the
                // value just stored, and then raises Changed.
                OnChanged();
            }
        }

        #endregion

        /// <summary>
        /// Refreshes the cached availability. OnChanged calls it before raising Changed, and it is
        /// protected so subclasses can call it as well.
        /// </summary>
        protected void OnCompute()
        {
            _isavailable = GetIsAvailable();
        }

        /// <summary>
        /// Calling this twice has no further effect, because the second call returns at once. It
        /// does not raise Deleted; OnDeleted is separate.
        /// </summary>
        public virtual void Destroy()
        {
            if (_isdisposed) return;

            _isdisposed = true;
        }

        public Zalsabex.Broker.Api.MediaSource Source { get { return Utils.GetMediaSource(this.PerformerId); } }
        public bool IsLoaded { get { return true; } }

        public Zalsabex.Broker.Api.Image Image
        {
            get
            {
                var imgs = this.Images;
                // Returns the first image, or null when the list is empty. With the default empty
                // Images this is always null, so a subclass must override Images for an image to
                // appear.
                return imgs.Count == 0 ? null : imgs[0];
            }
        }

        #region Performer Implementation

        public bool IsAvailable
        {
            // Reads the cached flag through Read instead of calling GetIsAvailable. The result is
            // the value last stored by OnCompute or NotifyMediaAvailabilityChanged.
            get { return Read(self => self._isavailable); }
        }

        public DataList<Zalsabex.Broker.Api.MediaSource> AvailableSources
        {
            // Always a one-element list holding Source, which is derived from PerformerId.
            get { return new MediaSource[] { Source }.ToDataList(); }
        }

        public virtual string LastFirstName { get { return null; } }
        /// <summary>
        /// Falls back to SortKey, which is derived from Name. Overriding either of those changes
        /// this value unless this property is overridden too.
        /// </summary>
        public virtual string LastFirstSortKey { get { return SortKey; } }
        public virtual ILib.Broker Broker { get { return _state.ApiRoot; } }
        public virtual string SortKey { get { return KeyNameHelper.DefaultSortKey(Name); } }
        public virtual ILib.PerformerType Type { get { return PerformerType.Unknown; } }
        public virtual ProfileData<bool> IsFavorite { get { return EmptyProfileData<bool>.Instance; } }
        public virtual ProfileData<bool> IsBanned { get { return EmptyProfileData<bool>.Instance; } }
        public virtual int? Rating { get { return null; } }
        public virtual DataList<ILib.Image> Images { get { return EmptyDataList<ILib.Image>.Instance; } }
        public virtual ILib.Biography Biography { get { return null; } }
        public virtual ILib.Biography ClassicalBiography { get { return null; } }
        public virtual string BirthPlace { get { return null; } }
        public virtual string DeathPlace { get { return null; } }
        public virtual NullDate BirthDate { get { return null; } }
        public virtual NullDate DeathDate { get { return null; } }
        public virtual string Country { get { return null; } }
        public virtual YearRange YearsActive { get { return null; } }
        public virtual int? MainPerformerAlbumCount { get { return null; } }
        public virtual int? MainPerformerAlbumCountIncludingHidden { get { return null; } }
        public virtual int? WorkCount { get { return null; } }
        public virtual int? InterestingWorkCount { get { return null; } }
        public virtual DataList<TagLite> PerformerTags { get { return EmptyDataList<TagLite>.Instance; } }
        public virtual DataList<TagLite> ComposerTags { get { return EmptyDataList<TagLite>.Instance; } }
        public ProfileData<PlayInfo> PlayInfo { get { return EmptyPlayInfoProfileData.Instance; } }
        public ProfileData<int> FavoriteCount { get { return EmptyProfileData<int>.Instance; } }
        public virtual DataList<long> SourcePerformerIds { get { return new long[] { this.PerformerId }.ToDataList(); } }
        public virtual bool IsExportSupported { get { return false; } }
        public virtual bool IsComposerExportSupported { get { return false; } }
        public virtual DataList<string> Periods { get { return EmptyDataList<string>.Instance; } }
        public virtual DataList<string> Genres { get { return EmptyDataList<string>.Instance; } }
        public virtual DataList<string> LocalGenres { get { return EmptyDataList<string>.Instance; } }
        public virtual DataList<string> MetadataGenres { get { return EmptyDataList<string>.Instance; } }
        public virtual DataList<string> EditGenres { get { return EmptyDataList<string>.Instance; } }
        public virtual bool IsComposerInteresting { get { return false; } }
        public virtual bool IsComposerSuperInteresting { get { return false; } }
        /// <summary>
        /// The only one of the four interest flags that defaults to true.
        /// </summary>
        public virtual bool IsPerformerInteresting { get { return true; } }
        public virtual bool IsProductionInteresting { get { return false; } }
        public DataList<ILib.RelatedUrl> RelatedUrls { get { return EmptyDataList<ILib.RelatedUrl>.Instance; } }
        public virtual bool IsVariousArtists { get { return false; } }
        public virtual bool IsUnknownComposer { get { return false; } }
        public virtual bool IsClassicalComposer { get { return false; } }
        public DataList<string> CatalogNumberingSystemNames { get { return EmptyDataList<string>.Instance; } }
        public bool IsLoading { get { return false; } }

        public event Action<ILib.Performer, ILib.PerformerBase> Deleted
        {
            add { AddHandler(DeletedEvent, value); }
            remove { RemoveHandler(DeletedEvent, value); }
        }

        /// <summary>
        /// Both accessors ignore the handler, so subscribing has no effect and this class never
        /// raises the event.
        /// </summary>
        public event Action<ILib.Performer> AvailableSourcesChanged
        {
            add { }
            remove { }
        }

        public event Action<ILib.PerformerLite> Changed
        {
            add { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }
        #endregion

        #region PerformerLite Implementation

        public virtual DataList<ILib.PerformerLite> MemberOf { get { return EmptyDataList<ILib.PerformerLite>.Instance; } }
        public virtual DataList<ILib.PerformerLite> Members { get { return EmptyDataList<ILib.PerformerLite>.Instance; } }
        public virtual DataList<ILib.PerformerLite> Conducted { get { return EmptyDataList<ILib.PerformerLite>.Instance; } }
        public virtual DataList<ILib.PerformerLite> Conductors { get { return EmptyDataList<ILib.PerformerLite>.Instance; } }
        public virtual DataList<ILib.PerformerLite> Founded { get { return EmptyDataList<ILib.PerformerLite>.Instance; } }
        public virtual DataList<ILib.PerformerLite> Founders { get { return EmptyDataList<ILib.PerformerLite>.Instance; } }
        public virtual DataList<ILib.PerformerLite> AlsoPerformedAs { get { return EmptyDataList<ILib.PerformerLite>.Instance; } }
        public virtual DataList<ILib.PerformerLite> SimilarTo { get { return EmptyDataList<ILib.PerformerLite>.Instance; } }
        public virtual DataList<ILib.PerformerLite> ComposerSimilarTo { get { return EmptyDataList<ILib.PerformerLite>.Instance; } }
        public virtual DataList<ILib.PerformerLite> Influenced { get { return EmptyDataList<ILib.PerformerLite>.Instance; } }
        public virtual DataList<ILib.PerformerLite> Followed { get { return EmptyDataList<ILib.PerformerLite>.Instance; } }
        public virtual DataList<ILib.PerformerLite> CollaboratorWith { get { return EmptyDataList<ILib.PerformerLite>.Instance; } }
        public virtual DataList<ILib.PerformerLite> IsAssociatedWith { get { return EmptyDataList<ILib.PerformerLite>.Instance; } }
        public virtual DataList<ILib.PerformerLite> StudiedWith { get { return EmptyDataList<ILib.PerformerLite>.Instance; } }
        public virtual DataList<ILib.PerformerLite> RelativeOf { get { return EmptyDataList<ILib.PerformerLite>.Instance; } }
        public virtual DataList<ILib.PerformerLite> SiblingOf { get { return EmptyDataList<ILib.PerformerLite>.Instance; } }
        public virtual DataList<ILib.PerformerLite> ChildOf { get { return EmptyDataList<ILib.PerformerLite>.Instance; } }
        public virtual DataList<ILib.PerformerLite> ParentOf { get { return EmptyDataList<ILib.PerformerLite>.Instance; } }
        public virtual DataList<ILib.PerformerLite> GrandparentOf { get { return EmptyDataList<ILib.PerformerLite>.Instance; } }
        public virtual DataList<ILib.PerformerLite> GrandchildOf { get { return EmptyDataList<ILib.PerformerLite>.Instance; } }
        public virtual DataList<ILib.PerformerLite> MarriedTo { get { return EmptyDataList<ILib.PerformerLite>.Instance; } }
        #endregion

        #region ILocalPerformerBase

        /// <summary>
        /// Calls the callback synchronously, before returning, with the shared empty list. GetWorks
        /// does the same with a new empty query.
        /// </summary>
        public virtual void GetBestTracks(System.Sooid profileid, Zalsabex.Broker.Api.MediaSource source,
                                          GetBestTracksMode mode, Base.ResultCallback<DataList<ILib.TrackLite>> cb_result)
        {
            cb_result.Invoke(EmptyDataList<ILib.TrackLite>.Instance);
        }

        public virtual void GetWorks(System.Sooid profileid, Zalsabex.Broker.Api.MediaSource source, GetWorksMode mode,
                                     ILib.PerformerWorkQueryCriteria criteria, Base.ResultCallback<Query<ILib.WorkLite>> cb_result)
        {
            cb_result.Invoke(new EmptyQuery<ILib.WorkLite>());
        }

        /// <summary>
        /// The one query that every subclass must implement.
        /// </summary>
        public abstract void GetAlbums(System.Sooid profileid, Zalsabex.Broker.Api.MediaSource source, GetAlbumsMode mode,
                                       PerformerAlbumQueryCriteria criteria, Base.ResultCallback<Query<AlbumLite>> cb_result);

        #endregion

        /// <summary>
        /// The order matters: the cached state is recomputed before handlers run, so a handler that
        /// reads IsAvailable sees the new value.
        /// </summary>
        protected void OnChanged()
        {
            OnCompute();
            FireEvent(ChangedEvent, delegate(Action<ILib.PerformerLite> h) { h(this); });
        }

        protected void OnDeleted()
        {
            // Handlers receive this instance as the first argument and null as the second.
            FireEvent(DeletedEvent, delegate(Action<ILib.Performer, ILib.PerformerBase> h) { h(this, null); });
        }
    }
}
