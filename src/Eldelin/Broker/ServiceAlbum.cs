/*
 * Gives streaming-service albums a shared implementation of Album, with fixed empty, null or false
 * catalogue defaults that subclasses override. The constructor copies the performers and tracks,
 * builds the persistent id from the broker id and AlbumId, and registers the album with the
 * state's ServiceDetailsCache. When the state reports a media-availability change, the cache calls
 * NotifyMediaAvailabilityChanged, which recomputes GetIsAvailable, stores the result in
 * _isavailable and raises Changed on a flip, then passes the notification to every track.
 * IsAvailable reads that stored flag through Read, and Destroy marks the album disposed and
 * destroys its tracks.
 */
using Base;
using Broker.Db;
using Eldelin.Broker.Metadata;
using Eldelin.Schema;
using Zalsabex;
using Exception = System.Exception;
using IStringResetDispatch = Eldelin.Broker.Music.IStringResetDispatch;
using Trigger = Eldelin.Concurrency.Trigger;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Metadata;
using Zalsabex.Broker.Music;
using Zalsabex.Concurrency;
using Zalsabex.Broker;

namespace Eldelin.Broker
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using Schema;

  /// <summary>
  /// Base for streaming-service albums. Availability is derived from GetIsAvailable and cached;
  /// most catalogue details are empty, null or false unless a subclass overrides them.
  /// </summary>
  public abstract class ServiceAlbum<T> : SharedObject<T, MediaThread>, Album, IToPersistentId<PersistentAlbumId, TinyPersistentAlbumId>, IServiceDetails
    where T : ServiceAlbum<T>
  {
    #region Events

    /// <summary>
    /// Static, so there is one key per closed type T rather than one per album; handlers are
    /// attached and removed through the inherited AddHandler and RemoveHandler.
    /// </summary>
    private static readonly Event<Action<Album, AlbumBase>> DeletedEvent = new Event<Action<Album, AlbumBase>>();
    public event Action<Album, AlbumBase> Deleted
    {
      add { AddHandler(DeletedEvent, value); }
      remove { RemoveHandler(DeletedEvent, value); }
    }
    protected void OnDeleted()
    {
      // Deleted handlers receive this album and null as the AlbumBase argument.
      FireEvent(DeletedEvent, h => h(this, null));
    }

    /// <summary>
    /// Handlers are discarded, because the source list has a single entry and never changes.
    /// </summary>
    public event Action<Album> AvailableSourcesChanged
    {
      add { }
      remove { }
    }

    private static readonly Event<Action<AlbumLite>> ChangedEvent = new Event<Action<AlbumLite>>();
    public event Action<AlbumLite> Changed
    {
      add { AddHandler(ChangedEvent, value); }
      remove { RemoveHandler(ChangedEvent, value); }
    }
    /// <summary>
    /// Recomputes availability before raising Changed, so handlers read the current value.
    /// </summary>
    protected void OnChanged()
    {
      OnCompute();
      // Handlers receive this album as its AlbumLite view.
      FireEvent(ChangedEvent, h => h(this));
    }

    #endregion

    #region Creation

    /// <summary>
    /// Shared state; the constructor uses its ServiceDetailsCache, and Broker returns its ApiRoot.
    /// </summary>
    internal readonly State _state;
    /// <summary>
    /// The same track instances are notified in NotifyMediaAvailabilityChanged and destroyed in
    /// Destroy.
    /// </summary>
    internal readonly DataList<Track> _tracks;
    /// <summary>
    /// Order matters: MainPerformer takes index 0 and PerformedBy joins the names in list order.
    /// </summary>
    private readonly DataList<PerformerLite> _mainperformers;
    /// <summary>
    /// Set only by Destroy; once true, availability notifications are ignored.
    /// </summary>
    private bool _isdisposed;
    /// <summary>
    /// Stays false until OnCompute or NotifyMediaAvailabilityChanged first runs, because the
    /// constructor does not compute it.
    /// </summary>
    private bool _isavailable;

    /// <summary>
    /// Read by the base constructor, Source, ContentSource, both persistent ids and SourceAlbumIds.
    /// </summary>
    public abstract long AlbumId { get; }

    public abstract string Title { get; }

    /// <summary>
    /// Called by OnCompute and by NotifyMediaAvailabilityChanged; its result is stored rather than
    /// read on every IsAvailable call.
    /// </summary>
    public abstract bool GetIsAvailable();

    public abstract void GetAlbums(Sooid profileid, MediaSource source, GetAlbumsMode mode, PerformerAlbumQueryCriteria criteria,
      ResultCallback<Query<AlbumLite>> cb_result);

    /// <summary>
    /// AlbumId is abstract and is read here, inside the base constructor, so a subclass must be
    /// able to return it before its own constructor body has run. Registering in the cache also
    /// happens during construction.
    /// </summary>
    public ServiceAlbum(State state, IEnumerable<PerformerLite> mainperformers, IEnumerable<Track> tracks)
    {
      _mainperformers = mainperformers.ToDataList();
      _state = state;
      _tracks = new ImmutableDataList<Track>(tracks);
      // Built once and returned by both ToPersistentId and PersistentAlbumId; it stores
      // TinySooid.Get(AlbumId), while ToTinyPersistentId stores AlbumId itself.
      _persistent_id = new PersistentAlbumId
      {
        BrokerId = ((Zalsabex.Broker.Api.Broker)Eldelin.Broker.Modules.Core.Api).BrokerId,
        ExternalAlbumIds = { TinySooid.Get(AlbumId) }
      };
      // Registers the album so that ServiceDetailsCache passes each State.IsMediaAvailableChanged
      // on to NotifyMediaAvailabilityChanged.
      _state.ServiceDetailsCache.Cache(this);
    }

    /// <summary>
    /// Fires Changed only when availability actually flips. Tracks are always told, even when the
    /// album's own state is unchanged; a disposed album does nothing.
    /// </summary>
    void IServiceDetails.NotifyMediaAvailabilityChanged()
    {
      // Also stops the notification from reaching tracks after Destroy.
      if (_isdisposed) return;

      var was_available = _isavailable;
      // For example, when was_available is false and this returns true, the field is written and
      // Changed fires; a later call that again returns true fires nothing.
      var is_available = GetIsAvailable();

      if (is_available != was_available)
      {
        // Runs before the field write so the new value is published to readers using Read.
        WriteBarrier();
        _isavailable = is_available;
        // OnChanged calls OnCompute, so GetIsAvailable runs a second time and its result is stored
        // again before handlers run.
        OnChanged();
      }

      // Each track is cast to IServiceDetails, so a track that does not implement it throws
      // InvalidCastException here.
      foreach (var track in _tracks)
      {
        ((IServiceDetails)track).NotifyMediaAvailabilityChanged();
      }
    }

    /// <summary>
    /// Refreshes the stored flag without raising Changed; OnChanged calls it first.
    /// </summary>
    protected void OnCompute()
    {
      _isavailable = GetIsAvailable();
    }

    /// <summary>
    /// Idempotent, because the flag makes a second call return early. Each track is cast to
    /// IServiceTrack, so every track must implement it.
    /// </summary>
    public virtual void Destroy()
    {
      if (_isdisposed) return;

      // The flag is set before the tracks are destroyed, so a second Destroy call made while this
      // loop runs returns at once.
      _isdisposed = true;

      // The typed foreach casts each element, so a track that is not an IServiceTrack throws
      // InvalidCastException before the rest are destroyed.
      foreach (IServiceTrack track in _tracks)
      {
        track.Destroy();
      }
    }
    #endregion

    #region Album members

    public virtual MediaSource Source
    {
      // Source and ContentSource both derive from AlbumId, so they return the same value unless a
      // subclass overrides one.
      get { return AlbumId.GetMediaSource(); }
    }

    public virtual MediaSource ContentSource
    {
      get { return AlbumId.GetMediaSource(); }
    }
    
    public TinyPersistentAlbumId ToTinyPersistentId()
    {
      // A new object is built on every call, unlike the cached PersistentAlbumId.
      return new TinyPersistentAlbumId
      {
        BrokerId = ((Zalsabex.Broker.Api.Broker)Eldelin.Broker.Modules.Core.Api).BrokerId,
        ExternalAlbumIds = { AlbumId }
      };
    }

    readonly PersistentAlbumId _persistent_id;

    public PersistentAlbumId ToPersistentId()
    {
      return _persistent_id;
    }

    public PersistentAlbumId PersistentAlbumId
    {
      get { return _persistent_id; }
    }
    /// <summary>
    /// Throws when the album has no main performers.
    /// </summary>
    public PerformerLite MainPerformer
    {
      get { return _mainperformers[0]; }
    }
    public DataList<PerformerLite> MainPerformers
    {
      get { return _mainperformers; }
    }

    public string PerformedBy
    {
      get
      {
        // For example, performers "A" and "B" give "A / B"; with no performers the result is an
        // empty string.
        return string.Join(" / ", _mainperformers.Select(x => x.Name));
      }
    }

    public virtual string SortKey
    {
      // Derived from the abstract Title, so each read recomputes the key.
      get { return KeyNameHelper.DefaultSortKey(Title, false); }
    }

    public virtual bool SortKeyIsCustom
    {
      get { return false; }
    }

    /// <summary>
    /// Keys the joined performer string, for example "A / B", not each name separately.
    /// </summary>
    public string PerformedBySortKey
    {
      get { return KeyNameHelper.DefaultSortKey(PerformedBy, false); }
    }

    public string LastFirstPerformedBySortKey
    {
      get { return null; }
    }

    public virtual int? Rating
    {
      get { return null; }
    }

    public DataList<Track> Tracks
    {
      get { return _tracks; }
    }

    public int? MaxMediaNumber
    {
      // With no tracks this reports 1 media, while MediaCount reports null.
      get { return _tracks.Count == 0 ? 1 : _tracks.Max(x => x.MediaNumber); }
    }

    public int? MediaCount
    {
      // Counts the distinct media numbers; for example, tracks on media 1, 1 and 2 give 2.
      get { return _tracks.Count == 0 ? (int?)null : _tracks.Select(x => x.MediaNumber).Distinct().Count(); }
    }

    /// <summary>
    /// Always true, and IsLoading is always false, because all album data is supplied at
    /// construction.
    /// </summary>
    public bool IsLoaded
    {
      get { return true; }
    }

    public virtual DataList<Image> Images
    {
      get { return EmptyDataList<Image>.Instance; }
    }

    public Image Image
    {
      get 
      {
        // Images is read once into a local, so the count check and the index use the same list,
        // even when an override builds a new list on each call.
        var images = Images;
        if (images.Count == 0) return null;
        return images[0];
      }
    }

    public virtual NullDate ReleaseDate
    {
      get { return null; }
    }

    public virtual NullDate OriginalReleaseDate
    {
      get { return null; }
    }

    public virtual NullDate RecordingStartDate
    {
      get { return null; }
    }

    public virtual NullDate RecordingEndDate
    {
      get { return null; }
    }

    public virtual NullDate Date
    {
      get { return null; }
    }

    public virtual DataList<string> Labels
    {
      get { return EmptyDataList<string>.Instance; }

    }

    public virtual DataList<string> Genres
    {
      get { return EmptyDataList<string>.Instance; }
    }

    public virtual DataList<string> LocalGenres
    {
      get { return EmptyDataList<string>.Instance; }
    }

    public virtual DataList<string> MetadataGenres
    {
      get { return EmptyDataList<string>.Instance; }
    }

    public virtual DataList<string> EditGenres
    {
      get { return EmptyDataList<string>.Instance; }
    }

    public virtual DataList<Credit> Credits
    {
      get { return EmptyDataList<Credit>.Instance; }
    }

    public virtual DataList<TagLite> Tags
    {
      get { return EmptyDataList<TagLite>.Instance; }
    }

    public virtual DateTime? ImportDate
    {
      get { return null; }
    }

    public virtual bool IsPick
    {
      get { return false; }
    }

    public virtual bool IsDuplicate
    {
      get { return false; }
    }

    public virtual bool IsHidden
    {
      get { return false; }
    }

    public virtual ProfileData<int?> ProfileRating
    {
      get { return EmptyProfileData<int?>.Instance; }
    }

    public virtual ProfileData<bool> IsFavorite
    {
      get { return EmptyProfileData<bool>.Instance; }
    }
    public virtual ProfileData<bool> IsBanned
    {
      get { return EmptyProfileData<bool>.Instance; }
    }

    public virtual bool IsCompilation
    {
      get { return false; }
    }

    public virtual bool IsSingle
    {
      get { return false; }
    }

    public virtual bool IsCastRecording
    {
      get { return false; }
    }

    public virtual bool IsLive
    {
      get { return false; }
    }

    public virtual bool IsExtendedPlay
    {
      get { return false; }
    }

    public virtual bool IsBootleg
    {
      get { return false; }
    }

    public virtual bool ContainsExplicitContent
    {
      get { return false; }
    }

    public virtual DataList<System.Sooid> ExternalReferences
    {
      get { return EmptyDataList<Sooid>.Instance; }
    }

    /// <summary>
    /// Reads the cached flag set by OnCompute or NotifyMediaAvailabilityChanged; it does not call
    /// GetIsAvailable itself.
    /// </summary>
    public bool IsAvailable
    {
      get
      {
        // Read returns the stored flag; nothing is recomputed here.
        return Read(self => self._isavailable);
      }
    }

    public DataList<MediaSource> AvailableSources
    {
      // A new list is built on each read.
      get { return new[] { Source }.ToDataList(); }
    }

    public virtual Review Review
    {
      get { return null; }
    }

    public virtual bool IsIdentified
    {
      get { return false; }
    }

    public virtual bool IsIdentificationInProgress
    {
      get { return false; }
    }

    public virtual ProfileData<PlayInfo> PlayInfo
    {
      get { return EmptyPlayInfoProfileData.Instance; }
    }

    public virtual ProfileData<PlayInfo> PlayInfoAggregated
    {
      get { return EmptyPlayInfoProfileData.Instance; }
    }

    public virtual Sooid? StoreAlbumId
    {
      get { return null; }
    }

    public virtual DataList<long> SourceAlbumIds
    {
      // A new one-element list holding AlbumId is built on each read.
      get { return new[] { AlbumId }.ToDataList(); }
    }

    public virtual bool IsExportSupported
    {
      get { return false; }
    }

    public virtual string Version
    {
      get { return null; }
    }

    public virtual AlbumFormat AlbumFormat
    {
      get { return null; }
    }
    public virtual int? BitRate
    {
      get { return null; }
    }

    public virtual string ProductCode
    {
      get { return null; }
    }

    public virtual string Country
    {
      get { return null; }
    }

    public virtual string CatalogNumber
    {
      get { return null; }
    }

    public virtual bool IsVariousArtists
    {
      // Tests the joined PerformedBy string, so with several performers the whole "A / B" text is
      // checked.
      get { return Munge.IsVariousArtistsString(PerformedBy); }
    }

    /// <summary>
    /// Not virtual, so this is null for every subclass.
    /// </summary>
    public long? TidalAlbumId
    {
      get { return null; }
    }

    public virtual long? LibraryAlbumId
    {
      get { return null; }
    }

    public virtual double? LoudnessRange
    {
      get { return null; }
    }

    public DataList<AuxFile> AssociatedImages
    {
      get { return EmptyDataList<AuxFile>.Instance; }
    }

    public DataList<AuxFile> AssociatedDocuments
    {
      get { return EmptyDataList<AuxFile>.Instance; }
    }

    public bool IsLoading
    {
      get { return false; }
    }

    public virtual DataList<AlbumLite> SeeAlso
    {
      get { return EmptyDataList<AlbumLite>.Instance; }
    }

    public virtual DataList<AlbumLite> SimilarAlbums
    {
      get { return EmptyDataList<AlbumLite>.Instance; }
    }

    public virtual DataList<AlbumLite> WasInfluencedBy
    {
      get { return EmptyDataList<AlbumLite>.Instance; }
    }

    public virtual DataList<AlbumLite> SoundsSimilar
    {
      get { return EmptyDataList<AlbumLite>.Instance; }
    }

    public virtual DataList<AlbumLite> WasInspiredBy
    {
      get { return EmptyDataList<AlbumLite>.Instance; }
    }

    public virtual DataList<AlbumLite> IsSequelTo
    {
      get { return EmptyDataList<AlbumLite>.Instance; }
    }

    public virtual DataList<AlbumLite> IsParodyOf
    {
      get { return EmptyDataList<AlbumLite>.Instance; }
    }

    public virtual DataList<AlternateAlbumVersion> AlternateVersions
    {
      get { return EmptyDataList<AlternateAlbumVersion>.Instance; }
    }

    public virtual AlbumType Type
    {
      // Every subclass reports Streaming unless it overrides this.
      get { return AlbumType.Streaming; }
    }

    public virtual Zalsabex.Broker.Api.Broker Broker
    {
      // Comes from _state, while both persistent ids take BrokerId from Modules.Core.Api.
      get { return _state.ApiRoot; }
    }
    #endregion
  }
}
