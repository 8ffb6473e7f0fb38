/*
 * Wraps one KKBox playlist record as a read-only broker Playlist whose fields live in a
 * SharedObject tied to MediaThread. The constructor and Load copy title, track count, description,
 * the first usable image and media availability into fields; getters read them through Read, and
 * writers call WriteBarrier before changing fields and OnChanged afterwards. The two GetItems
 * overloads and GetItemsForPlayback post work, route the module's track fetch through the shared
 * _once_playlistitems, and hand results back on the caller's client context. OnThreadExit
 * re-checks availability and raises Changed only when it has flipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Music;
using Zalsabex.Concurrency;
using Eldelin;
using static Zalsabex.KeyNameHelper;

namespace Zalsabex.Broker.KKBox;
using Playlist = Zalsabex.Broker.Api.Playlist;
using PlaylistItem = Zalsabex.Broker.Api.PlaylistItem;
using PlaylistImproverHelper = Zalsabex.Broker.Api.PlaylistImproverHelper;
using VirtualPlaylistItemQuery = Zalsabex.Broker.Api.VirtualPlaylistItemQuery;
using Image = Zalsabex.Broker.Api.Image;
using Profile = Zalsabex.Broker.Api.Profile;

public class KKBoxPlaylist : SharedObject<KKBoxPlaylist, MediaThread>, Playlist, IComparable<KKBoxPlaylist>
{
    public enum PlaylistCategory
    {
        Private,
        Shared,
        NewHits,
        Session,
        Featured,
        Genre,
        Mood,
        Radio,
        Seed
    }

    protected readonly Module _module;
    protected Sooid _playlistid;
    protected PlaylistCategory _playlistcategory;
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
    /// Shared by all three item methods, so every item request goes through this one object for the
    /// module's GetPlaylistTrackLites call.
    /// </summary>
    protected Once<IList<TrackLite>> _once_playlistitems = new();

    /// <summary>
    /// Static, so one handler list serves every instance; handlers receive the playlist that fired,
    /// which is how subscribers tell instances apart.
    /// </summary>
    private static Event<Action<Playlist>> ChangedEvent = new();

    /// <summary>
    /// The category is assigned before _Load because _Load folds it into the playlist Sooid.
    /// </summary>
    public KKBoxPlaylist(Module module, Zalsabex.KKBox.Playlist playlist, PlaylistCategory category)
    {
        _module = module;
        _playlistcategory = category;
        _Load(playlist);
    }

    /// <summary>
    /// Leaves every field but _module unset; a derived type must fill them itself.
    /// </summary>
    protected KKBoxPlaylist(Module module)
    {
        _module = module;
    }

    /// <summary>
    /// Used to refresh an existing instance: WriteBarrier precedes the field rewrite, and Changed
    /// fires once, after all fields are replaced.
    /// </summary>
    internal void Load(Zalsabex.KKBox.Playlist playlist)
    {
        WriteBarrier();
        _Load(playlist);
        OnChanged();
    }

    private void _Load(Zalsabex.KKBox.Playlist playlist)
    {
        // The id depends on both the raw id and _playlistcategory, so the same raw id under two
        // categories yields two different Sooids.
        _playlistid = KKBoxUtils.ToKKBoxPlaylistSooid(playlist.PlaylistId, _playlistcategory);
        _name = playlist.Title;
        // _filterkey is never assigned in this class and stays null unless a derived type sets it.
        _sortkey = DefaultSortKey(_name, false);
        _itemcount = playlist.NumberOfTracks;
        _description = playlist.Description;
        // A null Images list becomes an empty one, so the counts below read zero instead of
        // throwing.
        var rawImages = playlist.Images != null
            ? new List<Zalsabex.KKBox.Image>(playlist.Images)
            : new List<Zalsabex.KKBox.Image>();
        // Example: three images, the first with a blank URL, give usableImages of 2, and Take(1)
        // below keeps only the second.
        var usableImages = rawImages.Where(img => img != null && !string.IsNullOrWhiteSpace(img.Url)).ToList();
        Base.Log.WriteDebug(
            $"load KKBOX playlistId={playlist.PlaylistId} category={_playlistcategory} rawImageCount={rawImages.Count} usableImageCount={usableImages.Count} sampleRawUrl={rawImages.FirstOrDefault()?.Url ?? "<none>"} sampleUsableUrl={usableImages.FirstOrDefault()?.Url ?? "<none>"}");
        if (usableImages.Count > 0)
        {
            _images = usableImages
                .Take(1)
                .Select((x) => ImageCollection.GetApiImageFromUrl(x.Url))
                .ToDataList();
        }
        else
        {
            _images = EmptyDataList<Image>.Instance;
        }
        Base.Log.WriteDebug(
            $"load assigned KKBOX playlistId={playlist.PlaylistId} category={_playlistcategory} storedImageCount={_images.Count}");
        // Warns only when the source sent images but none had a URL; a playlist with no images at
        // all logs nothing.
        if (_images.Count == 0 && rawImages.Count > 0)
        {
            Base.Log.WriteWarning(
                $"load dropped-artwork KKBOX playlistId={playlist.PlaylistId} category={_playlistcategory} rawImageCount={rawImages.Count} usableImageCount={usableImages.Count}");
        }
        // Availability and playability always share one value here, which lets OnThreadExit
        // compare only _isavailable.
        _isavailable = _isplayable = _module.State.GetIsMediaAvailable(Broker.BrokerId, Locations.KKBox);
    }

    /// <summary>
    /// MemberwiseClone is shallow, so a copy shares reference fields such as _images and
    /// _once_playlistitems with the original.
    /// </summary>
    protected override KKBoxPlaylist Copy()
    {
        return (KKBoxPlaylist)MemberwiseClone();
    }

    internal void OnThreadExit()
    {
        // Re-queries module state; when the value is unchanged, no barrier is taken and no event
        // is raised.
        var is_available = _module.State.GetIsMediaAvailable(Broker.BrokerId, Locations.KKBox);
        if (_isavailable != is_available)
        {
            WriteBarrier();
            _isavailable = _isplayable = is_available;
            OnChanged();
        }
    }

    internal void OnChanged()
    {
        FireEvent(ChangedEvent, (h) => h(this));
    }

    /// <summary>
    /// Implemented explicitly, so subscribers reach it only through the Playlist interface, and all
    /// of them land in the static ChangedEvent.
    /// </summary>
    event Action<Playlist> Playlist.Changed
    {
        add => AddHandler(ChangedEvent, value);
        remove => RemoveHandler(ChangedEvent, value);
    }

    public Sooid PlaylistId => _playlistid;

    public Broker.Api.Broker Broker => Zalsabex.Broker.Modules.Core.Api;

    public MediaSource Source => MediaSource.KKBox;

    public string Name => Read(static (self) => self._name);

    public PlaylistCategory Category => Read(static (self) => self._playlistcategory);

    public string FilterKey => Read(static (self) => self._filterkey);

    public string SortKey => Read(static (self) => self._sortkey);

    public PlaylistType Type => PlaylistType.KKBox;

    public bool IsReadOnly => true;

    public bool IsDeletable => false;

    public int? ItemCount => Read(static (self) => self._itemcount);

    public string Description => Read(static (self) => self._description);

    public string ExternalLink => null;

    public string CuratedBy => null;

    public DataList<string> Genres => EmptyDataList<string>.Instance;

    public Profile Profile => null;

    public DateTime? ModificationTime => null;

    public Guid? LocationId => Locations.KKBox;

    public bool ContainsLibraryItems => false;

    public bool IsExportSupported => false;

    public bool IsDownloadSupported => false;

    public int? AlbumCount => null;

    public int? MainPerformerCount => null;

    /// <summary>
    /// Mirrors ItemCount, so it takes the corrected count once a fetch has run.
    /// </summary>
    public int? TrackCount => ItemCount;

    /// <summary>
    /// Stays null until a successful GetItems call assigns _duration.
    /// </summary>
    public int? LengthSeconds => Read(static (self) => self._duration);

    public DataList<Image> Images => Read(static (self) => self._images);

    public Image CoverImage => null;

    public DataList<TagLite> Tags => EmptyDataList<TagLite>.Instance;

    public virtual DataList<string> SampleArtistNames => EmptyDataList<string>.Instance;

    public bool IsAvailable => Read(static (self) => self._isavailable);

    public bool IsPlayable => Read(static (self) => self._isplayable);

    public Sooid? PlaylistFolderId => null;

    public bool HasUnplayableItems => false;

    public PlaylistImproverHelper ImproverHelper => null;

    public bool IsImproverActive => false;

    public AlbumQueryCriteria AlbumCriteria => null;

    public TrackQueryCriteria TrackCriteria => null;

    public bool SupportsVirtualItemsQuery => false;

    public bool SupportsVirtualItemsQueryV2 => false;

    public void VirtualItemsQuery(
        Sooid profileid,
        PlaylistItemQueryCriteria criteria,
        VirtualQueryParameters queryparams,
        ResultCallback<VirtualPlaylistItemQuery> cb_result)
    {
    }

    /// <summary>
    /// Wraps fetched tracks as items numbered by their list position, builds a filtered query with
    /// profileid and criteria, registers it with QueryManager, stores the summed track length, and
    /// posts the query back on clientcx; a failed fetch is re-wrapped as a failed result of the
    /// callback's type.
    /// </summary>
    public virtual void GetItems(Sooid profileid, PlaylistItemQueryCriteria criteria,
        ResultCallback<Query<PlaylistItem>> cb_result)
    {
        Post((ClientContext clientcx) =>
        {
            _once_playlistitems.Do((cb) => _module.GetPlaylistTrackLites(_playlistid, cb),
                (result) =>
                {
                    if (result.IsSuccess)
                    {
                        var playlist_items = result.Value.Select((x, index) => new KKBoxPlaylistItem(this, index, x));
                        var playlist_items_query =
                            new KKBoxPlaylistItemsQuery(this, playlist_items, profileid, criteria);
                        var query = new Query<KKBoxPlaylistItem, PlaylistItem, MediaThread>(playlist_items_query,
                            clientcx.OwnerToken);
                        // Example: a stored count of 50 and a fetch returning 48 set _itemcount to
                        // 48 and raise Changed; an equal count raises nothing.
                        if (_itemcount != result.Value.Count)
                        {
                            WriteBarrier();

                            _itemcount = result.Value.Count;
                            OnChanged();
                        }
                        _module.QueryManager.Manage(query);

                        // Enumerates the query to total track lengths, so LengthSeconds reflects
                        // the most recent fetch.
                        _duration = query.Sum((x) => x.Track.LengthSeconds);
                        clientcx.Post(() => cb_result(query));
                    }
                    else
                    {
                        clientcx.Post(() => cb_result(new Result<Query<PlaylistItem>>(result)));
                    }
                });
        });
    }

    /// <summary>
    /// Same flow as the overload above, but the query is built without profile or criteria.
    /// </summary>
    public virtual void GetItems(ResultCallback<Query<PlaylistItem>> cb_result)
    {
        Post((ClientContext clientcx) =>
        {
            _once_playlistitems.Do((cb) => _module.GetPlaylistTrackLites(_playlistid, cb),
                (result) =>
                {
                    if (result.IsSuccess)
                    {
                        var playlist_items = result.Value.Select((x, index) => new KKBoxPlaylistItem(this, index, x));
                        var playlist_items_query = new KKBoxPlaylistItemsQuery(this, playlist_items);
                        var query = new Query<KKBoxPlaylistItem, PlaylistItem, MediaThread>(playlist_items_query,
                            clientcx.OwnerToken);
                        if (_itemcount != result.Value.Count)
                        {
                            WriteBarrier();

                            _itemcount = result.Value.Count;
                            OnChanged();
                        }
                        _module.QueryManager.Manage(query);
                        _duration = query.Sum((x) => x.Track.LengthSeconds);
                        clientcx.Post(() => cb_result(query));
                    }
                    else
                    {
                        clientcx.Post(() => cb_result(new Result<Query<PlaylistItem>>(result)));
                    }
                });
        });
    }

    /// <summary>
    /// Builds no query, updates neither count nor duration, and registers nothing with
    /// QueryManager; it returns a plain list.
    /// </summary>
    public virtual void GetItemsForPlayback(PlaylistItem from_item, ResultCallback<IList<PlaylistItem>> cb_result)
    {
        Post((ClientContext clientcx) =>
        {
            _once_playlistitems.Do((cb) => _module.GetPlaylistTrackLites(_playlistid, cb),
                (result) =>
                {
                    if (result.IsSuccess)
                    {
                        var playlist_items = result.Value.Select((x, index) => new KKBoxPlaylistItem(this, index, x));
                        if (from_item != null)
                        {
                            // Indexes are assigned before SkipWhile, so items keep their original
                            // positions. Example: tracks A, B, C with from_item B return B and C;
                            // a track id that matches nothing returns an empty list.
                            playlist_items = playlist_items.SkipWhile(x => from_item.Track.TrackId != x.Track.TrackId);
                        }
                        var ret = playlist_items.Select(x => (PlaylistItem)x).ToList();
                        clientcx.Post(() => cb_result(ret));
                    }
                    else
                    {
                        clientcx.Post(() => cb_result(new Result<IList<PlaylistItem>>(result)));
                    }
                });
        });
    }

    /// <summary>
    /// Orders by sort key, then by PlaylistId with the operands reversed, so among equal keys the
    /// larger id sorts first.
    /// </summary>
    public int CompareTo(KKBoxPlaylist other)
    {
        var ret = _sortkey.CompareTo(other._sortkey);
        return ret != 0 ? ret : other.PlaylistId.CompareTo(PlaylistId);
    }

    /// <summary>
    /// Same rule through the public properties, so any Playlist can be compared, not just KKBox
    /// ones.
    /// </summary>
    public int CompareTo(Playlist other)
    {
        var ret = SortKey.CompareTo(other.SortKey);
        return ret != 0 ? ret : other.PlaylistId.CompareTo(PlaylistId);
    }

    /// <summary>
    /// Add and remove do nothing, so Deleted never fires, consistent with IsDeletable being false.
    /// </summary>
    event Action<Playlist> Playlist.Deleted
    {
        add { }
        remove { }
    }

    /// <summary>
    /// Matches only the exact, case-sensitive enum names; any other string, null included, falls to
    /// default and throws ArgumentException.
    /// </summary>
    public static PlaylistCategory StringToKKBoxPlaylistCategory(string category)
    {
        switch (category)
        {
            case "Shared":
                return PlaylistCategory.Shared;
            case "Private":
                return PlaylistCategory.Private;
            case "Session":
                return PlaylistCategory.Session;
            case "NewHits":
                return PlaylistCategory.NewHits;
            case "Featured":
                return PlaylistCategory.Featured;
            case "Genre":
                return PlaylistCategory.Genre;
            case "Mood":
                return PlaylistCategory.Mood;
            case "Radio":
                return PlaylistCategory.Radio;
            case "Seed":
                return PlaylistCategory.Seed;
            default:
                throw new ArgumentException("kkbox_playlist_category");
        }
    }

}
