/*
 * Provides an abstract base for tracks that come from an external service. A subclass supplies the
 * id, title, numbering, length, album, location and availability, and the remaining members
 * default to empty, null or false. Play history is loaded lazily: the first OnCompute subscribes
 * to the library's PlayRecorded and PlaysDeleted events and loads the plays for TrackId. Later
 * library events reload the plays and call OnChanged, which recomputes through OnCompute and
 * raises Changed. Availability flips reported through NotifyMediaAvailabilityChanged follow the
 * same path, and Destroy unsubscribes from the library events.
 */
using System;
using System.Collections.Generic;
using Eldelin.Metadata;
using Zalsabex;
using ILib = Zalsabex.Broker.Api;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Music;
using Zalsabex.Concurrency;
using Zalsabex.Metadata;
using Zalsabex.Broker;

namespace Eldelin.Broker
{
    public abstract class ServiceTrack<T> : SharedObject<T, MediaThread>, ILib.Track, ILib.TrackLite, ILib.TrackBase, ILib.FavoriteLite, WorkPartMunger.ITrack, IServiceTrack, IServiceDetails, IToPersistentId<PersistentTrackId, TinyPersistentTrackId> where T : ServiceTrack<T>
    {
        /// <summary>
        /// There is one static event object per concrete T, shared by all instances of that
        /// subclass.
        /// </summary>
        private static Event<Action<ILib.TrackLite>> ChangedEvent = new Event<Action<ILib.TrackLite>>();

        internal readonly State _state;
        /// <summary>
        /// Plays loaded for this track. It is null until the first OnCompute, which treats null as
        /// the signal to subscribe and load. PlayInfo and PlayInfoAggregated wrap it.
        /// </summary>
        LibraryProfileLastPlay[] _lastplay;
        private bool _isavailable;
        private PersistentTrackId _persistent_id;

        /// <summary>
        /// WorkName and PartName only forward to the Munged properties, and those are set from
        /// outside through their public setters.
        /// </summary>
        public string WorkName { get { return MungedWorkName; } }
        public string PartName { get { return MungedPartName; } }

        public string MungedWorkName { get; set; }
        public string MungedPartName { get; set; }
        public string MungedWorkId { get; set; }

        public bool IsAvailable { get { return Read(self => self._isavailable); } }

        #region ILibTrack Implementation

        public abstract long TrackId { get; }
        public abstract string Title { get; }
        public abstract int TrackNumber { get; }
        public abstract int MediaNumber { get; }
        public abstract int LengthSeconds { get; }
        public abstract ILib.AlbumLite Album { get; }
        public abstract Guid LocationId { get; }


        #endregion

        #region ILibTrack

        public virtual MediaSource Source { get { return Utils.GetMediaSource(this.TrackId); } }

        public virtual MediaSource ContentSource { get { return Utils.GetMediaSource(this.TrackId); } }

        public ServiceTrack(State state)
        {
            _state = state;

            // TrackId is read during base construction, before a subclass constructor body runs,
            // so an override must return the right id by then.
            _persistent_id = new PersistentTrackId
            {
                BrokerId = Modules.Core.Api.BrokerId,
                ExternalTrackIds = { TinySooid.Get(this.TrackId) }
            };
        }

        #endregion

        #region IServiceDetails Implementation

        void IServiceDetails.NotifyMediaAvailabilityChanged()
        {
            // There is no disposed check here, so a call after Destroy still recomputes
            // availability and can raise Changed.
            var isavailable = GetIsAvailable();
            if (isavailable != _isavailable)
            {
                WriteBarrier(false);
                _isavailable = isavailable;
                OnChanged();
            }
        }

        public abstract bool GetIsAvailable();

        #endregion

        protected void OnCompute()
        {
            _isavailable = GetIsAvailable();

            // The null check runs the subscription once, as long as LoadPlays returns a non-null
            // array. After that, OnCompute calls made from OnChanged only refresh availability.
            if (_lastplay == null)
            {
                _state.Music.Library.PlayRecorded += ev_play_recorded;
                _state.Music.Library.PlaysDeleted += ev_plays_deleted;
                // default(ShortList<long>) is passed as the second argument, the same as in both
                // event handlers.
                _lastplay = _state.Music.Library.LoadPlays(this.TrackId, default(ShortList<long>));
            }
        }

        /// <summary>
        /// Removes the handlers added in OnCompute. It leaves _lastplay set, so a later OnCompute
        /// will not subscribe again.
        /// </summary>
        public virtual void Destroy()
        {
            _state.Music.Library.PlayRecorded -= ev_play_recorded;
            _state.Music.Library.PlaysDeleted -= ev_plays_deleted;
        }

        #region IToPersistentId<TinyPersistentTrackId>

        public TinyPersistentTrackId ToTinyPersistentId()
        {
            return new TinyPersistentTrackId
            {
                BrokerId = Modules.Core.Api.BrokerId,
                ExternalTrackIds = { this.TrackId }
            };
        }

        public PersistentTrackId ToPersistentId()
        {
            return _persistent_id;
        }

        public PersistentTrackId PersistentTrackId { get { return _persistent_id; } }

        #endregion

        #region ILib.Track Implementation

        public IList<Sooid> ComposerIds { get { return Base.EmptyArray<Sooid>.Instance; } }
        public IList<CatalogNumber> CatalogNumbers { get { return Base.EmptyArray<CatalogNumber>.Instance; } }
        /// <summary>
        /// Builds a new ContentLocation on each access from LocationId, with null as the second
        /// argument.
        /// </summary>
        public ContentLocation ContentLocation { get { return new ContentLocation(this.LocationId, null); } }

        public virtual ILib.Broker Broker { get { return _state.ApiRoot; } }
        public virtual bool HasLyrics { get { return false; } }
        public virtual bool IsPick { get { return false; } }
        public virtual ProfileData<bool> IsFavorite { get { return EmptyProfileData<bool>.Instance; } }
        public virtual ProfileData<bool> IsBanned { get { return EmptyProfileData<bool>.Instance; } }
        /// <summary>
        /// Each access builds a new wrapper over the current _lastplay, which is null before the
        /// first OnCompute. PlayInfoAggregated returns the same data.
        /// </summary>
        public virtual ProfileData<PlayInfo> PlayInfo { get { return new PlayInfoProfileData(_lastplay); } }
        public virtual ProfileData<PlayInfo> PlayInfoAggregated { get { return new PlayInfoProfileData(_lastplay); } }
        public DataList<Credit> Credits { get { return EmptyDataList<Credit>.Instance; } }
        public virtual int FileCount { get { return 0; } }
        public virtual bool ExportSupported { get { return false; } }
        public virtual DataList<Sooid> PlaylistIds { get { return EmptyDataList<Sooid>.Instance; } }
        public virtual DataList<ILib.Playlist> Playlists { get { return EmptyDataList<ILib.Playlist>.Instance; } }
        public virtual DataList<ILib.TagLite> Tags { get { return EmptyDataList<ILib.TagLite>.Instance; } }
        public virtual int? MediaCount { get { return null; } }
        public virtual bool IsPlayable { get { return true; } }
        public virtual bool IsDuplicate { get { return false; } }
        public virtual bool IsHidden { get { return false; } }
        public virtual bool IsTrackHidden { get { return false; } }
        public virtual ILib.PerformanceLite Performance { get { return null; } }
        public virtual ILib.Performance PerformanceDetails { get { return null; } }
        public virtual bool ContainsExplicitContent { get { return false; } }
        public virtual bool IsPerformerPick { get { return false; } }
        public virtual long? LibraryTrackId { get { return null; } }
        public virtual DataList<long> SourceTrackIds { get { return new long[] { this.TrackId }.ToDataList(); } }
        public virtual bool IsExportSupported { get { return false; } }
        public virtual bool IsCorrupt { get { return false; } }
        public virtual bool IsLive { get { return false; } }
        public virtual string SortKey { get { return KeyNameHelper.DefaultSortKey(Title); } }
        public virtual double? Popularity { get { return null; } }
        public virtual DataList<ILib.PerformerLite> MainPerformers { get { return EmptyDataList<ILib.PerformerLite>.Instance; } }
        public virtual bool IsDeleted { get { return false; } }
        public virtual string Format { get { return null; } }
        public virtual int? LossyBitRate { get { return null; } }
        public virtual int? MQASampleRate { get { return null; } }
        public virtual DateTime? ImportDate { get { return null; } }
        public virtual double? LoudnessRange { get { return null; } }
        public string RelativePath { get { return null; } }

        #region Performance Info
        public NullDate PerformanceStartDate { get { return null; } }
        public NullDate PerformanceEndDate { get { return null; } }
        public string PerformanceLocation { get { return null; } }
        #endregion
        
        #endregion


        /// <summary>
        /// Reloads on any deletion in the library, because the event carries no track id. Every
        /// subscribed track instance therefore reloads and raises Changed.
        /// </summary>
        void ev_plays_deleted(Library library)
        {
            WriteBarrier(false);
            _lastplay = _state.Music.Library.LoadPlays(this.TrackId, default(ShortList<long>));
            OnChanged();
        }

        void ev_play_recorded(Library library, Play rec)
        {
            // Only plays whose MediaId equals this TrackId trigger a reload. For example, a play
            // of track 42 is ignored by the instance for track 7.
            if (rec.MediaId == this.TrackId)
            {
                WriteBarrier(false);
                _lastplay = _state.Music.Library.LoadPlays(this.TrackId, default(ShortList<long>));
                OnChanged();
            }
        }

        /// <summary>
        /// Recomputes availability before handlers run, and on first use also subscribes and loads
        /// plays.
        /// </summary>
        protected void OnChanged()
        {
            OnCompute();
            FireEvent(ChangedEvent, delegate(Action<ILib.TrackLite> h) { h(this); });
        }

        public event Action<ILib.TrackLite> Changed
        {
            add { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }
    }
}
