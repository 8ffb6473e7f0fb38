/*
 * Wraps a Tidal service playlist as a read-only broker playlist that is shared through the media
 * thread. The constructor or Load copies the title, track count, description, duration and at most
 * one proxied cover image into fields, and sets the availability flags from the module's state for
 * the Tidal location. Getters for mutable fields go through Read. Every later change calls
 * WriteBarrier first and OnChanged afterwards, so subscribers to Changed are told. Item requests
 * are posted to the owning thread and fetch track lites through the module, and each result is
 * posted back to the caller's context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eldelin;
using Zalsabex.BitsManagement;
using Zalsabex.Concurrency;
using Zalsabex.Http;
using Base;
using Zalsabex.FileSystem;
using Zalsabex.Tidal;

using Zalsabex.Broker.Api;
using Zalsabex;
using Zalsabex.Broker.Metadata;
using Zalsabex.Broker.Music;
using Zalsabex.Broker.Tidal;


namespace Zalsabex.Broker.Tidal
{
    using Playlist = Zalsabex.Broker.Api.Playlist;
    using PlaylistItem = Zalsabex.Broker.Api.PlaylistItem;
    using PlaylistImproverHelper = Zalsabex.Broker.Api.PlaylistImproverHelper;
    using VirtualPlaylistItemQuery = Zalsabex.Broker.Api.VirtualPlaylistItemQuery;
    using Image = Zalsabex.Broker.Api.Image;
    using Profile = Zalsabex.Broker.Api.Profile;
public class TidalPlaylist : SharedObject<TidalPlaylist, MediaThread>, Playlist, IComparable<Playlist>, IComparable<TidalPlaylist>
{
  protected readonly Module _module;

  protected System.Sooid _playlistid;
  protected string _name;
  protected string _filterkey;
  protected string _sortkey;
  protected int? _itemcount;
  protected string _description;
  protected int? _duration;
  protected DataList<Image> _images;
  protected bool _isavailable;
  protected bool _isplayable;

  /// <summary>
  /// Both GetItems overloads fetch the track list through this Once instance, while
  /// GetItemsForPlayback calls the module directly on every request.
  /// </summary>
  protected Once<IList<TrackLite>> _once_playlistitems = new Once<IList<TrackLite>>();

  public TidalPlaylist(Module module, Zalsabex.Tidal.Playlist playlist)
  {
    _module = module;
    _Load(playlist);
  }

  /// <summary>
  /// _Load is not run here, so the name, keys, images and id stay at their defaults until Load is
  /// called.
  /// </summary>
  protected TidalPlaylist(Module module)
  {
    _module = module;
  }

  /// <summary>
  /// This event is static, so one object is shared by every instance and passed to AddHandler,
  /// RemoveHandler and FireEvent.
  /// </summary>
  static Event<Action<Playlist>> ChangedEvent = new Event<Action<Playlist>>();

  /// <summary>
  /// Load refreshes an existing instance from newer service data. It brackets the rewrite with
  /// WriteBarrier and OnChanged, while the public constructor writes the fields directly.
  /// </summary>
  internal void Load(Zalsabex.Tidal.Playlist playlist)
  {
    WriteBarrier(false);
    _Load(playlist);
    OnChanged();
  }

  void _Load(Zalsabex.Tidal.Playlist playlist)
  {
    _playlistid = TidalUtils.ToTidalPlaylistSooid(playlist.PlaylistId);
    _name = playlist.Title;
    // The filter key and the sort key both come from the title, each built with its own boolean
    // option.
    _filterkey = KeyNameHelper.DefaultFilterKey(_name, true);
    _sortkey = KeyNameHelper.DefaultSortKey(_name, false);
    _itemcount = playlist.NumberOfTracks;
    _description = playlist.Description;
    _duration = playlist.Duration;

    string squareimage = playlist.SquareImage;
    string image = playlist.Image;

    // A square image is preferred. With SquareImage set, the URL is requested at 750x750; with
    // only Image, at 1080x720; with neither, Images is an empty list.
    string baseimg = squareimage ?? image;
    string imagefmt = squareimage != null ? "750x750" : "1080x720";
    if (baseimg != null)
    {
      string imageurl = _module.Proxy.GetImageUrl(baseimg, imagefmt);
      _images = new[]{ ImageCollection.GetApiImageFromUrl(imageurl) }.ToDataList();
    }
    else
    {
      _images = EmptyDataList<Image>.Instance;
    }
    // Both flags come from a single state query, so here the playlist counts as playable exactly
    // when Tidal media is available.
    _isavailable = _isplayable = _module.State.GetIsMediaAvailable(Broker.BrokerId, Locations.Tidal);
  }

  protected override TidalPlaylist Copy()
  {
    // MemberwiseClone is shallow, so the copy shares the image list and the Once cache object with
    // the source.
    return (TidalPlaylist)MemberwiseClone();
  }

  /// <summary>
  /// Availability is checked again here, and fields are written and Changed raised only when the
  /// value differs. Repeated calls with no change raise nothing.
  /// </summary>
  internal void OnThreadExit()
  {
    bool isavailable = _module.State.GetIsMediaAvailable(Broker.BrokerId, Locations.Tidal);
    if (_isavailable != isavailable)
    {
      WriteBarrier(false);
      _isavailable = _isplayable = isavailable;
      OnChanged();
    }
  }

  internal void OnChanged()
  {
    FireEvent(ChangedEvent, h => h(this));
  }

  event Action<Playlist> Playlist.Changed { add { AddHandler(ChangedEvent, value); } remove { RemoveHandler( ChangedEvent, value); } }

  public System.Sooid PlaylistId { get { return _playlistid; } }

  /// <summary>
  /// Broker comes from Modules.Core.Api rather than from _module, and _Load reads its BrokerId for
  /// the availability query.
  /// </summary>
  public Zalsabex.Broker.Api.Broker Broker { get { return Modules.Core.Api; } }

  public MediaSource Source { get { return MediaSource.Tidal; } }

  public string Name { get { return Read(self => self._name); } }
  public string FilterKey { get { return Read(self => self._filterkey); } }
  public string SortKey { get { return Read(self => self._sortkey); } }
  public PlaylistType Type { get { return PlaylistType.Tidal; } }
  public bool IsReadOnly { get { return true; } }
  public bool IsDeletable { get { return false; } }
  public int? ItemCount { get { return Read(self => self._itemcount); } }
  public string Description { get { return Read(self => self._description); } }
  public string ExternalLink { get { return null; } }
  public string CuratedBy { get { return null; } }
  public DataList<string> Genres { get { return EmptyDataList<string>.Instance; } }
  public Profile Profile { get { return null; } }
  public DateTime? ModificationTime { get { return null; } }
  public Guid? LocationId { get { return Locations.Tidal; } }

  public bool ContainsLibraryItems { get { return false; } }

  public bool IsExportSupported { get { return false; } }
  public bool IsDownloadSupported { get { return false; } }

  public int? AlbumCount { get { return null; } }
  public int? MainPerformerCount { get { return null; } }
  /// <summary>
  /// TrackCount mirrors ItemCount, including its null case and any update made by GetItems.
  /// </summary>
  public int? TrackCount { get { return ItemCount; ; } }
  public int? LengthSeconds { get { return Read( self => self._duration ); } }
  public DataList<Image> Images { get { return Read( self => self._images ); } }
  public Image CoverImage { get { return null; } }

  public DataList<TagLite> Tags { get { return EmptyDataList<TagLite>.Instance; } }

  public virtual DataList<string> SampleArtistNames { get { return EmptyDataList<string>.Instance; } }

  public bool IsAvailable { get { return Read(self => self._isavailable); } }
  public bool IsPlayable { get { return Read(self => self._isplayable); } }

  #region Properties used by some services that browse playlists
  public System.Sooid? PlaylistFolderId { get { return null; } }
  public bool HasUnplayableItems { get { return false; } }

  public PlaylistImproverHelper ImproverHelper { get { return null; } }
  public bool IsImproverActive { get { return false; } }

  public AlbumQueryCriteria AlbumCriteria { get { return null; } }
  public TrackQueryCriteria TrackCriteria { get { return null; } }

  public bool SupportsVirtualItemsQuery { get { return false; } }
  public bool SupportsVirtualItemsQueryV2 { get { return false; } }

  public void VirtualItemsQuery(System.Sooid          profileid,
                                PlaylistItemQueryCriteria criteria,
                                VirtualQueryParameters queryparams,
                                ResultCallback<VirtualPlaylistItemQuery> cb_result)
  {
  }

  /// <summary>
  /// On success, each track lite is wrapped with its zero-based index, and the profile and criteria
  /// are handed to the items query. The query is registered with QueryManager and posted to the
  /// caller. On failure, the error result is rewrapped as a query result and posted the same way.
  /// </summary>
  public virtual void GetItems(System.Sooid profileid, PlaylistItemQueryCriteria criteria, ResultCallback<Query<PlaylistItem>> cb_result)
  {
    Post((clientcx) =>
    {
      _once_playlistitems.Do(cb => _module.GetPlaylistTrackLites(_playlistid, cb),
        result =>
        {
          if (result.IsSuccess)
          {
            var items = result.Value.Select((x, index) => (TidalPlaylistItem)new TidalPlaylistItem(this, index, x));
            var query = new TidalPlaylistItemsQuery(this, items, profileid, criteria);
            var ret = new Query<TidalPlaylistItem, PlaylistItem, MediaThread>(query, clientcx.OwnerToken);
            // items is a lazy Select, so each Count() call enumerates it again and builds new item
            // objects. For example, if _itemcount is null and 12 tracks arrive, the count becomes
            // 12 and Changed fires.
            if (_itemcount != items.Count())
            {
              WriteBarrier(false);
              _itemcount = items.Count();
              OnChanged();
            }
            _module.QueryManager.Manage(ret);
            clientcx.Post(()=> cb_result(ret));
          }
          else
          {
            clientcx.Post(()=> cb_result(new Result<Query<PlaylistItem>>(result))); 
          }
        });
    });
  }
  /// <summary>
  /// This overload works like the one above without profile or criteria, and it compares the cached
  /// count with the wrapped query's Count.
  /// </summary>
  public virtual void GetItems(ResultCallback<Query<PlaylistItem>> cb_result)
  {
    Post((clientcx) =>
    {
      _once_playlistitems.Do(cb => _module.GetPlaylistTrackLites(_playlistid, cb),
        result =>
        {
          if (result.IsSuccess)
          {
            var items = result.Value.Select((x, index) => (TidalPlaylistItem)new TidalPlaylistItem(this, index, x));
            var query = new TidalPlaylistItemsQuery(this, items);
            var ret = new Query<TidalPlaylistItem, PlaylistItem, MediaThread>(query, clientcx.OwnerToken);
            if (_itemcount != ret.Count)
            {
              WriteBarrier(false);
              _itemcount = ret.Count;
              OnChanged();
            }
            _module.QueryManager.Manage(ret);
            clientcx.Post(()=> cb_result(ret));
          }
          else
          {
            clientcx.Post(()=> cb_result(new Result<Query<PlaylistItem>>(result))); 
          }
        });
    });
  }

  /// <summary>
  /// Tracks are fetched again on each call and are not cached. The items are returned as a plain
  /// list and are not registered as a managed query.
  /// </summary>
  public virtual void GetItemsForPlayback(PlaylistItem from_item, ResultCallback<IList<PlaylistItem>> cb_result)
  {
    Post((clientcx) =>
    {
      _module.GetPlaylistTrackLites(_playlistid, result =>
        {
          if (result.IsSuccess)
          {
            var items = result.Value.Select((x, index) => (TidalPlaylistItem)new TidalPlaylistItem(this, index, x));
            // SkipWhile drops every item before the first one whose TrackId matches. For tracks A,
            // B, C with from_item B, the result is B, C; if nothing matches, the list is empty; if
            // from_item is null, all items are returned.
            if (from_item != null) items = items.SkipWhile(x => from_item.Track.TrackId != x.Track.TrackId);
            var ret = items.Select(x => (PlaylistItem)x).ToList();
            clientcx.Post(()=> cb_result(ret));
          }
          else
          {
            clientcx.Post(()=> cb_result(new Result<IList<PlaylistItem>>(result))); 
          }
        });
    });
  }

  #endregion

  #region IComparable<Playlist> Members

  /// <summary>
  /// The order is ascending by sort key; ties fall back to PlaylistId compared in reverse, so equal
  /// keys order by descending id. _sortkey is read directly here, not through Read.
  /// </summary>
  public int CompareTo(TidalPlaylist other)
  {
    int c1 = _sortkey.CompareTo(other._sortkey);
    return c1 != 0 ? c1 : other.PlaylistId.CompareTo(PlaylistId);
  }

  /// <summary>
  /// This overload uses the same ordering through public properties, so it can compare with any
  /// Playlist implementation.
  /// </summary>
  public int CompareTo(Playlist other)
  {
    int c1 = SortKey.CompareTo(other.SortKey);
    return c1 != 0 ? c1 : other.PlaylistId.CompareTo(PlaylistId);
  }

  #endregion

  /// <summary>
  /// Handlers are accepted and dropped, in line with IsDeletable returning false.
  /// </summary>
  event Action<Playlist> Playlist.Deleted
  {
    add { }
    remove { }
  }
}

}
