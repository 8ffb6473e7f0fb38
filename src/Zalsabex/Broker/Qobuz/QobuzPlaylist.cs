/*
 * Presents a Qobuz playlist snapshot as a broker Playlist that lives on the media thread. Load
 * takes newer API data, skips older snapshots, and invalidates the cached track list when the
 * track count or update time changes, then raises Changed. GetTrackItems fetches the track list at
 * most once per generation through a Once cache. GetItems builds live queries over that list and
 * keeps weak references to them, so a later reload can replace their items and rebuild them.
 * GetItemsForPlayback always fetches the list fresh, and most other capabilities are fixed
 * constants.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Modules;
using Zalsabex.Concurrency;
using Zalsabex.Qobuz;
using Playlist = Zalsabex.Broker.Api.Playlist;
using Eldelin;
using static Zalsabex.Broker.Modules.Core;

namespace Zalsabex.Broker.Qobuz
{
    using Image = Zalsabex.Broker.Api.Image;
    using Profile = Zalsabex.Broker.Api.Profile;
    public class QobuzPlaylist : SharedObject<QobuzPlaylist, MediaThread>, Playlist
    {
        readonly Module _module;
        Sooid _playlistid;
        string _name;
        string _sortkey;
        string _filterkey;
        int? _itemcount;
        DateTime? _updatedat;
        int _reportedtrackcount;
        string _description;
        int? _duration;
        DataList<string> _genres = EmptyDataList<string>.Instance;
        DataList<Image> _images;
        bool _isavailable;
        bool _isplayable;
        /// <summary>
        /// Holds the single shared fetch of the track list; it is replaced rather than reset, both
        /// to invalidate it and to allow a retry after a failed fetch.
        /// </summary>
        Once<IList<TrackLite>> _once_playlistitems = new Once<IList<TrackLite>>();
        /// <summary>
        /// Incremented by InvalidateItems; fetch callbacks compare it against the value captured
        /// when the fetch started, so results from before an invalidation neither change state nor
        /// reach callers.
        /// </summary>
        int _itemsgeneration;

        /// <summary>
        /// Each entry pairs a live query with its criteria object, both held weakly so the playlist
        /// does not keep them alive; dead or disposed entries are pruned before each use.
        /// </summary>
        readonly List<(WeakReference<Query<QobuzPlaylistItem, PlaylistItem, MediaThread>> qref, WeakReference<QobuzPlaylistItemsQuery> qcriref)> _itemqueries = new();

        public QobuzPlaylist(Module module, Zalsabex.Qobuz.Playlist playlist)
        {
            _module = module;
            _Load(playlist);
        }

        internal void Load(Zalsabex.Qobuz.Playlist playlist, bool invalidateitems = false)
        {
            // An older snapshot is ignored, but a missing timestamp on either side lets the load
            // proceed; for example, a stored update time of 10:05 and an incoming one of 10:00
            // return here with nothing changed.
            if (_updatedat != null && playlist.UpdatedAt != null && playlist.UpdatedAt < _updatedat)
            {
                return;
            }

            // Check for track changes before loading new ones
            var hastrackchange = invalidateitems
                || _reportedtrackcount != playlist.TrackCount
                || _updatedat != playlist.UpdatedAt;

            // The change test above has to run before _Load, because _Load overwrites
            // _reportedtrackcount and _updatedat, which the test compares against.
            WriteBarrier();
            _Load(playlist);
            if (hastrackchange)
            {
                // Invalidation happens before Changed fires, so handlers that ask for items start
                // a new fetch instead of getting the stale cached list.
                InvalidateItems();
            }
            OnChanged();
        }

        /// <summary>
        /// Overwrites every field from the snapshot without a barrier or event; the constructor
        /// uses it directly, and Load wraps it. _itemcount goes back to the reported count even if
        /// a fetched list counted differently.
        /// </summary>
        void _Load(Zalsabex.Qobuz.Playlist playlist)
        {
            _playlistid = playlist.PlaylistId.ToQobuzPlaylistSooid();
            _name = playlist.Name;
            _filterkey = KeyNameHelper.DefaultFilterKey(playlist.Name, true);
            _sortkey = KeyNameHelper.DefaultSortKey(playlist.Name, false);
            _itemcount = playlist.TrackCount;
            _reportedtrackcount = playlist.TrackCount;
            _updatedat = playlist.UpdatedAt;
            _description = playlist.Description;
            _duration = playlist.Duration;

            if (playlist.ImageUrls300 != null)
            {
                _images = playlist.ImageUrls300.Select(url => ImageCollection.GetApiImageFromUrl(url)).ToDataList();
            }
            else
            {
                _images = EmptyDataList<Image>.Instance;
            }

            // Populate genres from Qobuz API data
            var genres = playlist.Genres == null ? new List<string>() : playlist.Genres.Where(g => g != null).SelectMany(g => new[] { g.GenreId, g.Name }.Where(v => !string.IsNullOrWhiteSpace(v))).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            // Both the id and the name of each genre are kept, with blanks dropped and
            // case-insensitive duplicates removed. For example, {"112","Jazz"} and {"112","jazz"}
            // give "112","Jazz", with the first spelling kept.
            _genres = genres.Count > 0 ? genres.ToDataList() : EmptyDataList<string>.Instance;

            // Availability and playability always take the same value, read from module state for
            // the Qobuz location.
            _isavailable = _isplayable = _module.State.GetIsMediaAvailable(Broker.BrokerId, Locations.Qobuz);
        }

        protected override QobuzPlaylist Copy()
        {
            // MemberwiseClone copies references, so a copy shares the same _itemqueries list and
            // Once instance as the original.
            return (QobuzPlaylist)MemberwiseClone();
        }

        /// <summary>
        /// Re-reads media availability and only writes and raises Changed when the value actually
        /// differs.
        /// </summary>
        internal void OnThreadExit()
        {
            var isavailable = _module.State.GetIsMediaAvailable(Broker.BrokerId, Locations.Qobuz);
            if (_isavailable != isavailable)
            {
                WriteBarrier();
                _isavailable = _isplayable = isavailable;
                OnChanged();
            }
        }

        static Event<Action<Playlist>> ChangedEvent = new Event<Action<Playlist>>();
        event Action<Playlist> Playlist.Changed
        {
            add { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }

        internal void OnChanged()
        {
            FireEvent(ChangedEvent, h => h(this));
        }

        public Sooid PlaylistId
        {
            get { return _playlistid; }
        }

        event Action<Playlist> Playlist.Deleted
        {
            // Handlers added here are discarded, so subscribers never receive a deletion notice
            // from this object.
            add { /* Do nothing */ }
            remove { /* Do nothing */ }
        }

        public Zalsabex.Broker.Api.Broker Broker
        {
            get { return Modules.Core.Api; }
        }

        public MediaSource Source
        {
            get { return MediaSource.Qobuz; }
        }

        public string Name
        {
            get { return Read(self => self._name); }
        }

        public string SortKey
        {
            get { return Read(self => self._sortkey); }
        }

        public string FilterKey
        {
            get { return Read(self => self._filterkey); }
        }

        public PlaylistType Type
        {
            get { return PlaylistType.Qobuz; }
        }

        public bool IsReadOnly
        {
            get { return true; }
        }

        public bool IsDeletable
        {
            get { return false; }
        }

        public int? ItemCount
        {
            get { return Read(self => self._itemcount); }
        }

        public string Description
        {
            get { return Read(self => self._description); }
        }

        public string ExternalLink
        {
            get { return null; }
        }

        public string CuratedBy
        {
            get { return null; }
        }

        public DataList<string> Genres
        {
            get { return Read(self => self._genres); }
        }

        public Profile Profile
        {
            get { return null; }
        }

        public DateTime? ModificationTime
        {
            get { return null; }
        }

        public Guid? LocationId
        {
            get { return Locations.Qobuz; }
        }

        public bool ContainsLibraryItems
        {
            get { return false; }
        }

        public bool IsExportSupported
        {
            get { return false; }
        }

        public bool IsDownloadSupported
        {
            get { return false; }
        }

        public int? AlbumCount
        {
            get { return null; }
        }

        public int? MainPerformerCount
        {
            get { return null; }
        }

        public int? TrackCount
        {
            // Mirrors ItemCount, which a completed fetch can correct to the real length of the
            // list.
            get { return ItemCount; }
        }

        public int? LengthSeconds
        {
            get { return Read(self => self._duration); }
        }

        public DataList<Image> Images
        {
            get { return Read(self => self._images); }
        }

        public Image CoverImage
        {
            get { return null; }
        }

        public DataList<TagLite> Tags
        {
            get { return EmptyDataList<TagLite>.Instance; }
        }

        public DataList<string> SampleArtistNames
        {
            get { return EmptyDataList<string>.Instance; }
        }

        public bool IsAvailable
        {
            get { return Read(self => self._isavailable); }
        }

        public bool IsPlayable
        {
            get { return Read(self => self._isplayable); }
        }

        public Sooid? PlaylistFolderId
        {
            get { return null; }
        }

        public bool HasUnplayableItems
        {
            get { return false; }
        }

        public PlaylistImproverHelper ImproverHelper
        {
            get { return null; }
        }

        public bool IsImproverActive
        {
            get { return false; }
        }

        public AlbumQueryCriteria AlbumCriteria
        {
            get { return null; }
        }

        public TrackQueryCriteria TrackCriteria
        {
            get { return null; }
        }

        /// <summary>
        /// Called from Load when tracks may have changed. Besides dropping the cache, it
        /// immediately refetches when at least one live query exists, so that open views get
        /// refreshed.
        /// </summary>
        internal void InvalidateItems()
        {
            // Increment generation to invalidate any in-flight partial loads
            _itemsgeneration++;

            // Creates a new once so that we invalidate the current one.
            _once_playlistitems = new Once<IList<TrackLite>>();

            // Clean up GC-ed items.
            _itemqueries.RemoveAll(w => !w.qref.TryGetTarget(out var q) || q.IsDisposed);

            // With no live query nothing is fetched now; the next GetItems fetches lazily through
            // the new Once.
            if (_itemqueries.Count > 0) // Avoid pinning
            {
                // Trigger a reload of the playlist items in response to invalidation.
                GetTrackItems(result => { });
            }
        }

        /// <summary>
        /// Delivers the cached track list, or starts the module fetch when this Once has not run
        /// yet. On success within the current generation it updates the item count and pushes the
        /// new list into every live query.
        /// </summary>
        void GetTrackItems(ResultCallback<IList<TrackLite>> callback)
        {
            var generation = _itemsgeneration;
            _once_playlistitems.Do(cb =>
                _module.GetPlaylistTrackLites(_playlistid, result =>
                {
                    // For example, if the generation is captured as 3 and InvalidateItems bumps it
                    // to 4 before the reply arrives, this block is skipped and the reply updates
                    // neither the count nor any query.
                    if (generation == _itemsgeneration && result.IsSuccess)
                    {
                        if (_itemcount != result.Value.Count)
                        {
                            WriteBarrier();
                            _itemcount = result.Value.Count;
                            OnChanged();
                        }

                        // Refresh the item queries that are still alive with the new tracks.
                        _itemqueries.RemoveAll(w => !w.qref.TryGetTarget(out var q) || q.IsDisposed);
                        foreach (var (qref, qcriref) in _itemqueries)
                        {
                            if (qref.TryGetTarget(out var query) && qcriref.TryGetTarget(out var itemsquery))
                            {
                                // Items are rebuilt with fresh positional indices from the new
                                // list, then the query is told to rebuild its view.
                                itemsquery.ReplaceItems(result.Value.Select((x, index) => new QobuzPlaylistItem(this, index, x)));
                                query.Rebuild();
                            }
                        }
                    }

                    if (generation == _itemsgeneration && !result.IsSuccess)
                    {
                        // Replacing the Once after a failure stops the error from staying cached,
                        // so the next request tries the fetch again.
                        _once_playlistitems = new Once<IList<TrackLite>>();
                    }

                    cb(result);
                }), result =>
            {
                // When an invalidation happened during the wait, the call starts over on the new
                // Once instead of handing the caller a list from the old generation.
                if (generation != _itemsgeneration)
                {
                    GetTrackItems(callback);
                    return;
                }
                callback(result);
            } );
        }

        public bool SupportsVirtualItemsQuery
        {
            get { return false; }
        }

        public bool SupportsVirtualItemsQueryV2
        {
            get { return false; }
        }

        public void VirtualItemsQuery(
            Sooid profileid,
            PlaylistItemQueryCriteria criteria,
            VirtualQueryParameters queryparams,
            ResultCallback<VirtualPlaylistItemQuery> cb_result)
        {
        }

        /// <summary>
        /// Posts to the media thread, then builds a query that carries the profile and criteria.
        /// The new query is registered for later refreshes, handed to the QueryManager, and the
        /// result is posted back on the client context.
        /// </summary>
        public void GetItems(Sooid profileid, PlaylistItemQueryCriteria criteria, ResultCallback<Query<PlaylistItem>> cb_result)
        {
            Post(clientcx => GetTrackItems(result => {
                if (result.IsSuccess)
                {
                    // QobuzPlaylistItem derives from PlaylistItem, but QobuzPlaylistItemsQuery doesn't, and Query<PlaylistItem> doesn't
                    // support variance. So we generate an enumerable of PlaylistItem ourselves.
                    var items = result.Value.Select((x, index) => new QobuzPlaylistItem(this, index, x));
                    var criteriaPlaylistItem = new QobuzPlaylistItemsQuery(this, items, profileid, criteria);
                    // The query is tied to the client context's owner token.
                    var query = new Query<QobuzPlaylistItem, PlaylistItem, MediaThread>(criteriaPlaylistItem, clientcx.OwnerToken);
                    _itemqueries.RemoveAll(w => !w.qref.TryGetTarget(out var q) || q.IsDisposed);
                    // Registering the query here is what lets GetTrackItems replace its items on
                    // later reloads.
                    _itemqueries.Add((new WeakReference<Query<QobuzPlaylistItem, PlaylistItem, MediaThread>>(query), new WeakReference<QobuzPlaylistItemsQuery>(criteriaPlaylistItem)));
                    _module.QueryManager.Manage(query);
                    clientcx.Post(() => cb_result(query));
                    return;
                }

                // On failure the error result is wrapped as a query result and posted back to the
                // client.
                clientcx.Post(() => cb_result(new Result<Query<PlaylistItem>>(result)));
            }));
        }

        /// <summary>
        /// Same flow as the overload above, but the items query is built without a profile or
        /// criteria.
        /// </summary>
        public void GetItems(ResultCallback<Query<PlaylistItem>> cb_result)
        {
            Post(clientcx => GetTrackItems(result => {
                if (result.IsSuccess)
                {
                    // QobuzPlaylistItem derives from PlaylistItem, but QobuzPlaylistItemsQuery doesn't, and Query<PlaylistItem> doesn't
                    // support variance. So we generate an enumerable of PlaylistItem ourselves.
                    var items = result.Value.Select((x, index) => new QobuzPlaylistItem(this, index, x));
                    var criteriaPlaylistItem = new QobuzPlaylistItemsQuery(this, items);
                    var query = new Query<QobuzPlaylistItem, PlaylistItem, MediaThread>(criteriaPlaylistItem, clientcx.OwnerToken);
                    _itemqueries.RemoveAll(w => !w.qref.TryGetTarget(out var q) || q.IsDisposed);
                    _itemqueries.Add((new WeakReference<Query<QobuzPlaylistItem, PlaylistItem, MediaThread>>(query), new WeakReference<QobuzPlaylistItemsQuery>(criteriaPlaylistItem)));
                    _module.QueryManager.Manage(query);
                    clientcx.Post(() => cb_result(query));
                    return;
                }

                clientcx.Post(() => cb_result(new Result<Query<PlaylistItem>>(result)));
            }));
        }

        public void GetItemsForPlayback(PlaylistItem from_item, ResultCallback<IList<PlaylistItem>> cb_result)
        {
            // Fetches from the module directly, with no Once cache and no generation check, so
            // each call asks for the current list.
            Post(clientcx => _module.GetPlaylistTrackLites(_playlistid, result =>
            {
                if (result.IsSuccess)
                {
                    var allitems = result.Value.Select((x, index) => (PlaylistItem)new QobuzPlaylistItem(this, index, x));
                    // Items are kept from the first one whose track id matches from_item onward.
                    // For example, tracks A,B,C from B give B,C; a track that is not found gives
                    // an empty list, and a null from_item gives all items.
                    var ret = from_item == null ? allitems : allitems.SkipWhile(x => from_item.Track.TrackId != x.Track.TrackId);
                    var items = ret.ToList();
                    clientcx.Post(() => cb_result(items));
                    return;
                }

                clientcx.Post(() => cb_result(new Result<IList<PlaylistItem>>(result)));
            }));
        }

        public int CompareTo(QobuzPlaylist other)
        {
            var key = _sortkey.CompareTo(other._sortkey);
            // Sort keys order first; ties fall back to the playlist id, compared with other on the
            // left, so equal keys order by descending id.
            return key != 0 ? key : other.PlaylistId.CompareTo(PlaylistId);
        }

        public int CompareTo(Playlist other)
        {
            // Same ordering as above, but it reads through the public properties, so it works for
            // any Playlist implementation.
            var key = SortKey.CompareTo(other.SortKey);
            return key != 0 ? key : other.PlaylistId.CompareTo(PlaylistId);
        }
    }
}
