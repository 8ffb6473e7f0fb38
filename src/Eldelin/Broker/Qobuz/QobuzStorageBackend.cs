/*
 * Keeps a locally cached library of one streaming-service user's favorite tracks, favorite albums
 * and playlists in step with the service, and turns those items into media files for the storage
 * layer. A sync builds a temporary CachedLibrary in _temp_library. It first pages through
 * track-favorite changes from a sync token, looks up their metadata and queues track and album
 * processing tasks. It then lists the user's playlists page by page and refetches only those whose
 * modification time changed. All queued processing tasks are awaited together, and the temporary
 * library is returned only if every one succeeded. Service calls are throttled by the inherited
 * _serviceSem and metadata lookups by _metaSem, while playlist edits bump a write sequence under
 * _lock before calling the service and record a read sequence afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Text;

using Eldelin.Broker.Api;
using Eldelin.Storage;
using Base;
using Eldelin.Broker.Streaming;
using Json = Base.JSON;

using Zalsabex.Qobuz;
using Metadata = Zalsabex.ServiceProxies.MetadataService2;

namespace Eldelin.Broker.Qobuz
{
    /// <summary>
    /// Streaming backend whose favorite, playlist and removal calls all go through a single proxy
    /// bound to one user id; that user id also decides playlist ownership and names the cache
    /// folder.
    /// </summary>
    class QobuzStorageBackend : StreamingStorageBackend
    {
        private readonly Guid _uniqueid;
        private readonly State _state;
        private readonly Qobuz.Module _module;
        private readonly Zalsabex.Qobuz.Proxy _proxy;
        private readonly String _cache_dir;

        private const int _current_sync_version = 6;

        public override int CurrentSyncVersion
        {
            get
            {
                return _current_sync_version;
            }
        }

        private Module Module
        {
            get { return this._module; }
        }

        private State State
        {
            get { return this._state; }
        }

        private Zalsabex.Qobuz.Proxy Proxy
        {
            get { return this._proxy; }
        }

        /// <summary>
        /// The base class receives the module's context, the state's background-work sync object
        /// and the proxy's user id, so one backend instance serves exactly one user.
        /// </summary>
        public QobuzStorageBackend(State state, Guid uniqueid, Module module, StreamingCache cache, Zalsabex.Qobuz.Proxy proxy)
            : base(StorageBackendType.qobuz, module.QobuzContext, 202,
                   203, state, uniqueid, cache, state.BackgroundWork.QobuzLibrarySync, proxy.UserId)
        {
            _module = module;
            _state = state;
            _proxy = proxy;
            _uniqueid = uniqueid;
            // The cache folder is the configured cache location, then "qobuz", then a hash of the
            // user id, so each user gets a separate folder without the raw id appearing in the
            // path.
            _cache_dir = System.IO.Path.Combine(state.Config.CacheLocation, "qobuz", Base.Utils.StringMD5(_proxy.UserId));
        }

        /// <summary>
        /// Guards the reads of CachedLibrary in PreviewDelete and the write-sequence bump in
        /// UpdatePlaylist.
        /// </summary>
        private readonly Object _lock = new Object();

        private CallingThread _cb_cx;
        private StorageBackendMediaFilesAddedDelegate _cb_added;
        private StorageBackendMediaFilesRemovedDelegate _cb_removed;
        private StorageBackendMediaFilesModifiedDelegate _cb_modified;

        /// <summary>
        /// Library under construction by the running sync. It is set when SyncIncremental starts
        /// and is replaced if the service restarts from token "0". _PlaylistToMediaFile searches it
        /// before CachedLibrary, so playlists found by an unfinished sync can already be turned
        /// into media files.
        /// </summary>
        private CachedLibrary _temp_library;

        /// <summary>
        /// Resets the persisted token to "0" and runs the incremental path against an empty
        /// library, so every favorite and playlist comes back as new.
        /// </summary>
        protected async override Task<Result<CachedLibrary>> SyncFull(CancellationToken cancelToken)
        {
            this.CachedLibrary.SyncToken = "0";
            return await SyncIncremental(false, new CachedLibrary { SyncToken = "0" }, cancelToken);
        }

        /// <summary>
        /// Makes sure a request never carries an empty token: null or "" becomes "0" with a
        /// warning, and any other value, for example "1234", passes through unchanged.
        /// </summary>
        private string CoerceSyncToken(string token, string context)
        {
            if (string.IsNullOrEmpty(token))
            {
                _logger.WriteWarning("Qobuz sync_token was null/empty (" + context + "); defaulting to \"0\"");
                return "0";
            }
            return token;
        }
        /// <summary>
        /// Runs the favorites phase unless isplaylistonly is set, and runs the playlist phase
        /// unless the feature bit disables it. Each phase fails the whole sync on a failed listing
        /// page. Per-item processing is only queued here and is judged at the end.
        /// </summary>
        protected async override Task<Result<CachedLibrary>> SyncIncremental(bool isplaylistonly, CachedLibrary temp_library, CancellationToken cancelToken)
        {
            temp_library.SyncToken = CoerceSyncToken(temp_library.SyncToken, "entry to SyncIncremental, isplaylistonly=" + isplaylistonly);
            this._logger.WriteDebug("starting incremental sync, token: {0}", temp_library.SyncToken);
            HashSet<Sooid> favorite_track_ids = new HashSet<Sooid>();
            HashSet<Sooid> favorite_album_ids = new HashSet<Sooid>();

            var tasks = new List<Task<Result>>();

            // Kept in a field rather than a local so that get_playlist, _PlaylistToMediaFile and
            // the later steps all see the same library, even after it is replaced by a reset.
            this._temp_library = temp_library;

            // The caller must already hold _serviceSem. This helper releases it in finally
            // whatever the outcome, so each WaitAsync pairs with exactly one Release. A NotFound
            // reply removes the playlist from both playlist maps of the temporary library.
            async Task<Result<Zalsabex.Qobuz.Playlist>> get_playlist(string playlist_id)
            {
                try
                {
                    var playlist_res = await this._proxy.GetPlaylistAsync(playlist_id, cancelToken);
                    if (playlist_res.Status == Status.NotFound)
                    {
                        this._temp_library.Playlists.Remove(playlist_id.ToQobuzPlaylistSooid());
                        this._temp_library.FavoritePlaylists.Remove(playlist_id.ToQobuzPlaylistSooid());
                    }
                    cancelToken.ThrowIfCancellationRequested();
                    return playlist_res;
                }
                finally
                {
                    this._serviceSem.Release();
                }
            }

            if (!isplaylistonly)
            {
                this._logger.WriteTrace("Syncing non-playlist items");
                // Page size for each track-changes request.
                int sync_tracks_limit = 1000;
                // The first page is fetched before the loop so that its returned token can be
                // checked for a reset before any cached state is used.
                var sync_res = await this._proxy.SyncTracksAsync(this._temp_library.SyncToken, sync_tracks_limit, cancelToken);
                if (sync_res.IsFailure)
                {
                    this._logger.WriteWarning($"got error while attempting to get changes from Qobuz: {sync_res}");
                    return new Result<CachedLibrary>(sync_res);
                }
                cancelToken.ThrowIfCancellationRequested();
                bool should_load_sync_res = false;
                // A returned token of "0" means the service is restarting the change list. Both
                // the temporary and the persisted library are reset, and should_load_sync_res
                // makes the loop fetch again from "0" instead of processing this page. Otherwise
                // the loop consumes this already-fetched page first.
                if (sync_res.Value.SyncToken == "0")
                {
                    this._temp_library = new CachedLibrary { SyncToken = "0" };
                    this.CachedLibrary.SyncToken = "0";
                    should_load_sync_res = true;
                }
                this._temp_library.SyncToken = CoerceSyncToken(sync_res.Value.SyncToken, "syncTracks response");
                // Indexes the previous playlists both ways: track id to the set of playlists
                // holding it, and playlist id to its track set.
                var old_trackids_to_playlists = new Dictionary<Sooid, HashSet<Sooid>>();
                var old_trackids_from_playlist = new Dictionary<Sooid, HashSet<Sooid>>();
                foreach (var playlist in this._temp_library.Playlists.Values)
                {
                    foreach (var trackid in playlist.TrackIds)
                    {
                        HashSet<Sooid> playlists;
                        if (!old_trackids_to_playlists.TryGetValue(trackid, out playlists))
                        {
                            playlists = new HashSet<Sooid>();
                        }
                        playlists.Add(playlist.PlaylistId);
                        old_trackids_to_playlists[trackid] = playlists;
                    }
                    old_trackids_from_playlist[playlist.PlaylistId] = new HashSet<Sooid>(playlist.TrackIds);
                }
                // Deep copy, so the "new" sets are separate HashSet objects from the "old" ones
                // rather than shared references.
                var new_trackids_from_playlist = old_trackids_from_playlist.ToDictionary(
                    kvp => kvp.Key,
                    kvp => new HashSet<Sooid>(kvp.Value)
                );
                var new_playlist_ids = new HashSet<string>();
                // Each pass handles one page and advances the temporary token to the one the
                // response returns. The loop ends on the first page with no items, and that page's
                // token is still stored before the break.
                while (true)
                {
                    if (should_load_sync_res)
                    {
                        sync_res = await this._proxy.SyncTracksAsync(this._temp_library.SyncToken, sync_tracks_limit, cancelToken);                                                                                
                        cancelToken.ThrowIfCancellationRequested();
                    }
                    else
                    {
                        should_load_sync_res = true;
                    }
                    if (sync_res.IsFailure)
                    {
                        this._logger.WriteWarning($"got error while attempting to get changes from Qobuz: {sync_res}");
                        return new Result<CachedLibrary>(sync_res);
                    }

                    var changes = sync_res.Value;
                    this._logger.WriteDebug("got {0} changes from Qobuz synctracks", changes.Items.Count);                    
                    
                    this._temp_library.SyncToken = CoerceSyncToken(changes.SyncToken, "syncTracks response inside pagination loop");
                    if (changes.Items.Count == 0)
                    {
                        break;
                    }
                    // _metaSem is held only around the metadata call. The finally block releases
                    // it even on the early returns inside the try.
                    await _metaSem.WaitAsync();
                    IEnumerable<Metadata.Media> trackliteslist;
                    Dictionary<Sooid, Metadata.Media> trackslite_lut;
                    List<LibraryItem> all_favorited_tracks_in_these_changes, all_favorited_albums_in_these_changes;

                    try
                    {
                        var tracklites = await Locked_GetMediaAsync(changes.Items.Select(sd => sd.TrackId.ToQobuzTrackSooid()).ToList(), cancelToken);
                        if (tracklites.IsFailure)
                        {
                            this._logger.WriteWarning("failed to load metadata tracks for sync changes, returning");
                            return new Result<CachedLibrary>(tracklites);
                        }
                        cancelToken.ThrowIfCancellationRequested();
                        trackliteslist = tracklites.Value;
                        this._logger.WriteDebug("asked for {0} tracklites, got {1} tracklites", changes.Items.Count, trackliteslist?.Count());
                        if (trackliteslist == null)
                        {
                            Log.WriteWarning("media is null, returning with network error");
                            return new Result<CachedLibrary>(Base.Status.NetworkError);
                        }
                    }
                    finally
                    {
                        _metaSem.Release();
                    }
                    // ToDictionary throws ArgumentException if the metadata service returns the
                    // same track id twice.
                    trackslite_lut = trackliteslist.ToDictionary(m => new Sooid(m.trackId), m => m);

                    all_favorited_tracks_in_these_changes = new List<LibraryItem>();
                    all_favorited_albums_in_these_changes = new List<LibraryItem>();

                    foreach (var track in changes.Items)
                    {
                        Sooid trackid = track.TrackId.ToQobuzTrackSooid();
                        var fav_at = track.FavoritedAt;

                        // A change whose track has no metadata is skipped completely: it is
                        // neither added nor removed.
                        if (!trackslite_lut.TryGetValue(trackid, out Metadata.Media trackinfo))
                        {
                            this._logger.WriteDebug("media not returned from metadata service for Qobuz track id: {0}", track.TrackId);
                            continue;
                        }
                        Sooid albumid = new Sooid(trackinfo.albumId);
                        // A change with neither favorite flag set, or one marked deleted, removes
                        // both the track and its album from the favorites. For example,
                        // unfavoriting one track also drops that track's album entry when the
                        // album is a favorite.
                        if (new[] { track.Favorite, track.AlbumFavorite }.All(x => x == false) || track.Deleted)
                        {
                            if (this._temp_library.FavoriteAlbums.ContainsKey(albumid))
                            {
                                this._temp_library.FavoriteAlbums.Remove(albumid);
                            }
                            if (this._temp_library.FavoriteTracks.ContainsKey(trackid))
                            {
                                this._temp_library.FavoriteTracks.Remove(trackid);
                            }
                        }
                        else
                        {
                            if (track.AlbumFavorite)
                            {
                                // favorite_album_ids spans all pages. An album flagged through
                                // several of its tracks therefore yields one LibraryItem, dated by
                                // the first such track's FavoritedAt.
                                if (favorite_album_ids.Add(albumid))
                                {
                                    all_favorited_albums_in_these_changes.Add(new LibraryItem(albumid, fav_at, this.ModificationTime, null));
                                }
                            }
                            if (track.Favorite)
                            {
                                if (favorite_track_ids.Add(trackid))
                                {
                                    all_favorited_tracks_in_these_changes.Add(new LibraryItem(trackid, fav_at, this.ModificationTime, trackinfo));
                                }
                            }
                        }
                    }
                    this._logger.WriteDebug("processing {0} tracks and {1} albums", all_favorited_tracks_in_these_changes.Count, all_favorited_albums_in_these_changes.Count);
                    // The per-page processing tasks are queued but not awaited here. They are
                    // awaited together with the playlist tasks at the end, and ToList hands each
                    // task its own list.
                    tasks.Add(_process_tracks(
                        this._temp_library.FavoriteTracks,
                        all_favorited_tracks_in_these_changes.ToList(),
                        true));
                    tasks.Add(_process_albums(
                        this._temp_library.FavoriteAlbums,
                        all_favorited_albums_in_these_changes.ToList(),
                        true));
                }

                List<LibraryItem> synctracks_playlist_items = new List<LibraryItem>();
                List<Task<Result<Zalsabex.Qobuz.Playlist>>> synctracks_playlist_tasks = new List<Task<Result<Zalsabex.Qobuz.Playlist>>>();

                // Each get_playlist call is preceded by a WaitAsync, which limits how many
                // playlist requests are outstanding at once; get_playlist does the matching
                // release.
                foreach(var qobuzid in new_playlist_ids)
                {
                    await this._serviceSem.WaitAsync();
                    cancelToken.ThrowIfCancellationRequested();
                    synctracks_playlist_tasks.Add(get_playlist(qobuzid));
                }

                // A playlist whose track set differs between the two maps is refetched. A playlist
                // missing from the new map compares as an empty set.
                foreach(var kvp in old_trackids_from_playlist)
                {
                    Sooid playlist_sooid = kvp.Key;
                    HashSet<Sooid> old_sooids = kvp.Value;
                    HashSet<Sooid> new_sooids;
                    if(!new_trackids_from_playlist.TryGetValue(playlist_sooid, out new_sooids))
                    {
                        new_sooids = new HashSet<Sooid>();
                    }
                    if(!old_sooids.SetEquals(new_sooids))
                    {
                        await this._serviceSem.WaitAsync();
                        cancelToken.ThrowIfCancellationRequested();
                        synctracks_playlist_tasks.Add(get_playlist(playlist_sooid.StringData));
                    }
                }

                await Task.WhenAll(synctracks_playlist_tasks);
                cancelToken.ThrowIfCancellationRequested();

                // Only successful fetches are cached and reported. A failed fetch is dropped here
                // without failing the sync.
                foreach(var task in synctracks_playlist_tasks.Select(task => task.Result))
                {
                    if(task.IsSuccess)
                    {
                        Playlist playlist = task.Value;
                        Sooid playlist_id = playlist.PlaylistId.ToQobuzPlaylistSooid();
                        // The raw playlist JSON is cached under its id so that
                        // _PlaylistToMediaFile can rebuild the media file from it later.
                        this.Cache.PutJsonPlaylist(playlist_id, playlist.OriginalJson);
                        HashSet<Sooid> new_sooids;
                        if(!new_trackids_from_playlist.TryGetValue(playlist_id, out new_sooids))
                        {
                            new_sooids = new HashSet<Sooid>();
                        }
                        synctracks_playlist_items.Add(new LibraryItem(playlist_id, playlist.CreatedAt, playlist.UpdatedAt, null));
                    }
                }

                tasks.Add(_process_playlists(this._temp_library.Playlists, synctracks_playlist_items));

            }
            // The bit defaults to false, so the playlist phase runs unless the bit is explicitly
            // set to true.
            if (!Bits.Get("zalsabex.broker.storage.qobuz.disable_playlist_sync").GetBool(false))
            {
                // Sync best-effort playlist changes as well
                this._logger.WriteTrace("Syncing playlist items");
                // In this phase sync_tracks_limit is the listing offset, advanced by limit after
                // each non-empty page: 0, then 500, then 1000 and so on, until a page comes back
                // empty.
                int sync_tracks_limit = 0;
                int limit = 500;
                var new_favorite_playlists = new Dictionary<Sooid, CachedPlaylist>();
                var new_user_playlists = new Dictionary<Sooid, CachedPlaylist>();
                List<LibraryItem> synctracks_playlist_items = new List<LibraryItem>();
                List<LibraryItem> favorite_playlist_items = new List<LibraryItem>();
                List<Task<Result<Zalsabex.Qobuz.Playlist>>> synctracks_playlist_tasks = new List<Task<Result<Zalsabex.Qobuz.Playlist>>>();
                while (true)
                {

                    var c = await this._proxy.GetUserPlaylistsZalsabexAsync(null, null, null, sync_tracks_limit, limit, cancelToken);
                    cancelToken.ThrowIfCancellationRequested();
                    // A failed page fails the sync, so the playlist maps are not rebuilt from a
                    // partial listing.
                    if (c.IsFailure)
                    {
                        this._logger.WriteWarning($"got error while attempting to list Qobuz user playlists: {c}");
                        return new Result<CachedLibrary>(c);
                    }

                    var playlists_to_get = c.Value;
                    if (playlists_to_get.Items.Count == 0)
                    {
                        break;
                    }
                    sync_tracks_limit += limit;

                    foreach (var playlist in playlists_to_get.Items)
                    {
                        Sooid playlist_id = playlist.PlaylistId.ToQobuzPlaylistSooid();
                        // A playlist already cached in either map whose UpdatedAt equals the
                        // cached Modified time is reused as-is. Its owner decides whether it goes
                        // into the user map or the favorite map.
                        if ((this._temp_library.FavoritePlaylists.TryGetValue(playlist_id, out var cached_playlist) ||
                             this._temp_library.Playlists.TryGetValue(playlist_id, out cached_playlist)) &&
                              cached_playlist.Modified == playlist.UpdatedAt)
                        {
                            // in this case we want to copy over the old playlist, and not go query it
                            if (playlist.Owner.UserId == this._proxy.UserId)
                            {
                                new_user_playlists[playlist_id] = cached_playlist;
                            }
                            else
                            {
                                new_favorite_playlists[playlist_id] = cached_playlist;
                            }
                        }
                        else
                        {
                           
                            // A changed or unknown playlist is fetched instead, and its result
                            // becomes a LibraryItem in the loop below rather than an entry in the
                            // new maps.
                            await this._serviceSem.WaitAsync();
                            synctracks_playlist_tasks.Add(get_playlist(playlist.PlaylistId));
                        }
                    }
                }
                await Task.WhenAll(synctracks_playlist_tasks);
                cancelToken.ThrowIfCancellationRequested();

                foreach (var task in synctracks_playlist_tasks.Select(task => task.Result))
                {
                    if (task.IsSuccess)
                    {
                        var playlist = task.Value;
                        Sooid playlist_id = playlist.PlaylistId.ToQobuzPlaylistSooid();
                        this.Cache.PutJsonPlaylist(playlist_id, playlist.OriginalJson);
                        // Playlists owned by the proxy's user go to the user playlist list; all
                        // others are treated as favorited playlists.
                        if (playlist.Owner.UserId == this._proxy.UserId)
                        {
                            synctracks_playlist_items.Add(new LibraryItem(playlist_id, playlist.CreatedAt, playlist.UpdatedAt, null));
                        }
                        else
                        {
                            favorite_playlist_items.Add(new LibraryItem(playlist_id, playlist.CreatedAt, playlist.UpdatedAt, null));
                        }
                    }
                }

                // Both maps are replaced by the maps built from this listing, so playlists the
                // service no longer lists drop out. Fetched playlists are handed to
                // _process_playlists together with their target map.
                this._temp_library.Playlists = new_user_playlists;
                tasks.Add(_process_playlists(this._temp_library.Playlists, synctracks_playlist_items));

                this._temp_library.FavoritePlaylists = new_favorite_playlists;
                tasks.Add(_process_playlists(this._temp_library.FavoritePlaylists, favorite_playlist_items));
                
            }

          

            // Every queued task is awaited first. The sync succeeds only if all of them succeeded;
            // otherwise the status of the first failed task in queue order is returned.
            await Task.WhenAll(tasks);

            if (tasks.All(t => t.Result.IsSuccess))
            {
                var res = (Result<CachedLibrary>)this._temp_library;

                return res;
            }

            return new Result<CachedLibrary>(tasks.First(t => t.Result.IsFailure).Result);

        }


        /// <summary>
        /// Checks basically if we need to do a first sync.
        /// </summary>
        private async Task<bool> _check_favorite_counts()
        {
            // Returns true without any service call when the temporary library has at least as
            // many favorite tracks and albums as the persisted one. For example, 40 temporary
            // tracks against 50 cached tracks triggers the remote check below.
            if (this._temp_library.FavoriteTracks.Count >= this.CachedLibrary.FavoriteTracks.Count
                && this._temp_library.FavoriteAlbums.Count >= this.CachedLibrary.FavoriteAlbums.Count)
            {
                return true;
            }

            // The module's callback-based calls are adapted to tasks through TaskCompletionSource.
            // Both requests are started before either one is awaited.
            var tracks_tcs = new TaskCompletionSource<Result<PartialList<TrackLite>>>();
            this._module.GetFavoriteTracks(0, 0, res => tracks_tcs.SetResult(res));
            var albums_tcs = new TaskCompletionSource<Result<PartialList<AlbumLite>>>();
            this._module.GetFavoriteAlbums(0, 0, res => albums_tcs.SetResult(res));

            var tracks_res = await tracks_tcs.Task;
            var albums_res = await albums_tcs.Task;
            if (tracks_res.IsFailure || albums_res.IsFailure)
            {
                return false;
            }

            // Only TotalCount is compared. The result is true only when both service totals
            // exactly match the temporary counts, and a failed request also gives false.
            if (tracks_res.Value.TotalCount != this._temp_library.FavoriteTracks.Count
                || albums_res.Value.TotalCount != this._temp_library.FavoriteAlbums.Count)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Album media comes from the metadata service within the module's collection. NotFound
        /// becomes an empty successful list, and any other failure keeps its status and error text.
        /// </summary>
        protected async override Task<Result<IList<Metadata.Media>>> Locked_GetAlbumMediaAsync(Sooid albumSooid, CancellationToken cancelToken)
        {
            var albummedia = await this._md2.GetAlbumMedia(albumSooid.ToString(), new[] { this._module.QobuzContext.Collection }, cancelToken);
            if (albummedia.IsSuccess)
            {
                return new Result<IList<Metadata.Media>>(albummedia.Value.media);
            }
            else if (albummedia.Status == Status.NotFound)
            {

                return new Result<IList<Metadata.Media>>(new List<Metadata.Media>());
            }
            return new Result<IList<Metadata.Media>>(albummedia.Status, albummedia.ErrorText);
        }

        protected async override Task<Result<IList<Sooid>>> Locked_GetPlaylistTrackIdsAsync(Sooid playlistSooid, CancellationToken cancelToken)
        {
            // Requests the playlist's tracks from offset 0 with int.MaxValue as the count, so the
            // whole track list comes back in one call.
            var playlist = await this._proxy.GetPlaylistTracksAsync(playlistSooid.StringData, 0, int.MaxValue, cancelToken);
            if (playlist.IsSuccess)
            {
                return new Result<IList<Sooid>>(playlist.Value.Items.Select(track => track.TrackId.ToQobuzTrackSooid()).ToList());
            }
            else if (playlist.Status == Status.NotFound)
            {
                return new Result<IList<Sooid>>(new List<Sooid>());
            }
            return new Result<IList<Sooid>>(playlist.Status, playlist.ErrorText);
        }

        protected async override Task<Result<IList<Metadata.Media>>> Locked_GetMediaAsync(IEnumerable<Sooid> sooids, CancellationToken cancelToken)
        {
            var tracklst = await this._md2.GetTracksMedia(sooids.Select(x => x.ToString()).ToList(), new[] { this._module.QobuzContext.Collection }, cancelToken);
            if (tracklst.IsSuccess)
            {
                return new Result<IList<Metadata.Media>>(tracklst.Value.media);
            }
            else if (tracklst.Status == Status.NotFound)
            {

                return new Result<IList<Metadata.Media>>(new List<Metadata.Media>());
            }
            return new Result<IList<Metadata.Media>>(tracklst.Status, tracklst.ErrorText);
        }

        /// <summary>
        /// Normalizes a list result: success with a null value and NotFound both become an empty
        /// successful list, and any other failure keeps its status and text.
        /// </summary>
        private Result<IList<T>> CheckResult<T>(Result<IList<T>> res)
        {
            if (res.IsSuccess)
            {
                
                if (res.Value == null)
                {
                    return new Result<IList<T>>(new List<T>());
                }
                return new Result<IList<T>>(res.Value);
            }
            else if (res.Status == Status.NotFound)
            {

                // NotFound is turned into an empty successful list.
                return new Result<IList<T>>(new List<T>());
            }
            return new Result<IList<T>>(res.Status, res.ErrorText);
        }

        protected override Eldelin.Storage.MediaFile TrackToMediaFile(StreamingStorageBackend.LibraryItem item, Metadata.Media media)
        {
            var tags = GenerateMediaTags(item, media);
            tags.QobuzTrackId = new Sooid(media.trackId);
            tags.QobuzAlbumId = new Sooid(media.albumId);
            // CreationTime is passed to the DateTime(long, DateTimeKind) constructor, so it is
            // read as UTC ticks.
            tags.QobuzImportDate = new DateTime(item.CreationTime, DateTimeKind.Utc);
            return new MediaFile(item.ItemId, null, null, null, item.CreationTime, item.ModificationTime, null, -1, MediaFileType.qobuz_track, tags.ToCleanTags());
        }

        /// <summary>
        /// On success, the new playlist is registered in CachedLibrary.Playlists before
        /// ProcessLibraryItems and _PlaylistToMediaFile run, because _PlaylistToMediaFile returns
        /// null for a playlist found in no map. On failure, the callback receives the failed
        /// result.
        /// </summary>
        internal void CreateNewPlaylistMediaFile(PlaylistParameters parameters, Base.ResultCallback<MediaFile> cb_result)
        {
            this._proxy.CreatePlaylist(
                parameters.Name,
                result =>
                {
                    if (result.IsSuccess)
                    {
                        var playlist = result.Value;
                        var playlist_id = playlist.PlaylistId.ToQobuzPlaylistSooid();
                        this._logger.WriteTrace($"Successfully posted new playlist {parameters.Name} / {playlist_id}");
                        var new_playlist = new LibraryItem(playlist_id, playlist.CreatedAt, playlist.UpdatedAt, null);
                        var new_cached_playlist = new CachedPlaylist { PlaylistId = new_playlist.ItemId, Created = new_playlist.CreationDateTime, Modified = new_playlist.ModificationDateTime };
                        this.Cache.PutJsonPlaylist(playlist_id, playlist.OriginalJson);
                        this.CachedLibrary.Playlists[playlist_id] = new_cached_playlist;
                        ProcessLibraryItems(new[] { new_playlist });
                        var res = _PlaylistToMediaFile(new_playlist, playlist.OriginalJson);
                        cb_result(res);
                    }
                    else
                    {
                        Base.Log.WriteWarning("Failed to post new playlist to qobuz");
                        cb_result(new Result<MediaFile>(result));
                    }
                });

      
        }

        protected override MediaFile _PlaylistToMediaFile(LibraryItem item, Base.JDictionary playlist_json)
        {
            
            CachedPlaylist cached_playlist;
            // Lookup order is temporary favorites, temporary playlists, persisted favorites, then
            // persisted playlists, and the first hit wins. A playlist found in none of them yields
            // null.
            if ((this._temp_library == null || !this._temp_library.FavoritePlaylists.TryGetValue(item.ItemId, out cached_playlist)) &&
                (this._temp_library == null || !this._temp_library.Playlists.TryGetValue(item.ItemId, out cached_playlist)) &&
                !(this.CachedLibrary.FavoritePlaylists.TryGetValue(item.ItemId, out cached_playlist)) &&
                (!this.CachedLibrary.Playlists.TryGetValue(item.ItemId, out cached_playlist)))
            {
                return null;
            }
            var playlist = Zalsabex.Qobuz.Playlist.Parse(playlist_json);
            var tags = new MultiDictionary<string, string>();
            tags.Replace("playlist", Json.JsonEncode(playlist_json));
            tags.Replace("playlisttracks", string.Join("\n", cached_playlist.TrackIds.Select(x => x.Encode())));
            // The modification tag uses UpdatedAt for the user's own playlists and CreatedAt for
            // other playlists. A missing owner makes the comparison false, so CreatedAt is used.
            // The value is written in UTC round-trip "o" format.
            DateTime? date = playlist.Owner?.UserId == this._proxy.UserId ? playlist.UpdatedAt : playlist.CreatedAt;
            if (date != null)
            {
                tags.Replace("playlistmtime", date.Value.ToUniversalTime().ToString("o"));
            }
            return new MediaFile(
                item.ItemId, null, null, null,
                item.CreationTime, item.ModificationTime, null,
                -1, MediaFileType.qobuz_playlist,
                tags);


        }

        protected async override Task<Result> FavoriteAlbumsAsync(IEnumerable<Sooid> albumIds, CancellationToken cancelToken)
        {
            return await this._proxy.FavoriteAlbumsAsync(albumIds.Select(x => x.StringData).ToList(), cancelToken);
        }

        protected async override Task<Result> FavoriteTracksAsync(IEnumerable<Sooid> trackIds, CancellationToken cancelToken)
        {
            return await this._proxy.FavoriteTracksAsync(trackIds.Select(x => x.StringData).ToList(), cancelToken);
        }

        /// <summary>
        /// Streamed items have no display path, URL or local path, so both the callback and the
        /// sync variants below report null.
        /// </summary>
        public override void GetDisplayPathOrUrl(Sooid filekey, Callback<string> cb_path)
        {
            cb_path(null);
        }

        public override string GetDisplayPathOrUrlSync(Sooid filekey)
        {
            return null;
        }

        public override void GetLocalPath(Sooid filekey, Callback<string> cb_path)
        {
            cb_path(null);
        }

        public override string GetLocalPathSync(Sooid filekey)
        {
            return null;
        }

        public override DeletePreviewStatus PreviewDelete(Sooid filekey, out IDictionary<string, string> out_data)
        {
            // The first favorite album that contains the track produces an "album" line with
            // NUL-separated title, artist and album id, for example "album\0Title\0Artist\0id\n".
            // The title and artist come from the cached media of the track itself, with
            // placeholders if it is not cached. Only when no album matches does a favorite track
            // produce "track\n". Any message returns Confirm with the data under one key;
            // otherwise the result is NoChange with null data.
            lock (this._lock)
            {
                StringBuilder sb_message = new StringBuilder();
                bool found_owning_album = false;
                foreach (var album in (this.CachedLibrary.FavoriteAlbums.Values))
                {
                    if (album.TrackIds.Contains(filekey))
                    {
                        Metadata.Media lite;
                        bool _found = Cache.TryGetMedia(filekey, out lite);
                        string title = "Unknown Album";
                        string artist = "Unknown Artist";
                        if (_found)
                        {
                            title = lite.albumTitle;
                            artist = lite.albumArtist;
                        }
                        sb_message.Append("album\0" + title + "\0" + artist + "\0" + album.AlbumId.ToString() + "\n");
                        found_owning_album = true;
                        break;
                    }
                }
                if (!found_owning_album && this.CachedLibrary.FavoriteTracks.ContainsKey(filekey))
                {
                    Debug.WriteInfo("qobuz add track " + filekey.ToString());
                    sb_message.Append("track\n");
                }

                if (sb_message.Length > 0)
                {
                    out_data = new Dictionary<string, string>();
                    out_data["qobuzremovefavorites"] = sb_message.ToString();
                    return DeletePreviewStatus.Confirm;
                }

                out_data = null;
                return DeletePreviewStatus.NoChange;
            }
        }

        protected async override void RemoveItemsAsync(IList<string> track_ids, IList<string> album_ids)
        {
            // If either list has more than 100 entries, both lists are sent through Partition(100)
            // in separate calls, tracks first and then albums. Otherwise one combined call is
            // made. For example, 101 tracks with 2 albums takes the split path, while 100 tracks
            // with 100 albums takes the single call. Each call takes _serviceSem, and its
            // completion callback releases it.
            if (track_ids.Count > 100 || album_ids.Count > 100)
            {
                foreach (var part in track_ids.Partition(100))
                {
                    await this._serviceSem.WaitAsync();
                    this._proxy.DeleteFavorites(null, null, part, res => this._serviceSem.Release());
                }
                foreach (var part in album_ids.Partition(100))
                {
                    await this._serviceSem.WaitAsync();
                    this._proxy.DeleteFavorites(null, part, null, res => this._serviceSem.Release());
                }
            }
            else if (track_ids.Count > 0 || album_ids.Count > 0)
            {
                await this._serviceSem.WaitAsync();
                // DeleteFavorites takes albums before tracks, which is why the argument order here
                // is album_ids, then track_ids.
                this._proxy.DeleteFavorites(null, album_ids, track_ids, res => this._serviceSem.Release());
            }
        }

        /// <summary>
        /// Works only for playlists in CachedLibrary.Playlists; any other id reports
        /// UnexpectedError at once. The write sequence is bumped under _lock, the service update is
        /// tried up to twice, and the read sequence is recorded whatever the outcome. When
        /// should_sync is set, the method runs _Sync(false, true) and awaits any running SyncTask
        /// before invoking the callback with the last update result.
        /// </summary>
        public async void UpdatePlaylist(Sooid playlistid, String title, String description, IList<Sooid> newtrackids, bool should_sync, Base.ResultCallback cb_result)
        {
            // A null track list stays null and is passed through unchanged to the update call.
            var newtrackids_list = newtrackids?.Select(x => x.StringData).ToList();
            int write_seq;
            lock (this._lock)
            {
                CachedPlaylist cached_playlist;
                if (!this.CachedLibrary.Playlists.TryGetValue(playlistid, out cached_playlist))
                {
                    cb_result(Status.UnexpectedError);
                    return;
                }
                write_seq = _increment_write_seq(cached_playlist);
            }
            Result<Playlist> res;
            try
            {
                // The semaphore is held across both update attempts and released in finally, so an
                // exception in either attempt still frees it.
                await this._serviceSem.WaitAsync();
                res = await this._proxy.UpdatePlaylistAsync(playlistid.StringData, title, description, null, null, newtrackids_list, CancellationToken.None);
                if(!res.IsSuccess)
                {
                    res = await this._proxy.UpdatePlaylistAsync(playlistid.StringData, title, description, null, null, newtrackids_list, CancellationToken.None);
                }
            }
            finally
            {
                this._serviceSem.Release();
            }

           
            // Recorded even when both attempts failed, so the read sequence catches up to the
            // write sequence taken above.
            this._update_read_seq(write_seq);

            if (should_sync)
            {
                await this._Sync(false, true);
                if (this.SyncTask != null)
                {
                    await this.SyncTask;
                }
            }

            cb_result.Invoke(res);
        }

        /// <summary>
        /// Fetches one playlist under _serviceSem. A failed fetch returns its status, and any
        /// exception is logged and turned into UnexpectedError.
        /// </summary>
        protected async override Task<Result<PlaylistSyncItem>> _SyncPlaylist(Sooid filekeysooid)
        {

            try
            {
                await this._serviceSem.WaitAsync();
                Result<Zalsabex.Qobuz.Playlist> address;
                try
                {
                    address = await this._proxy.GetPlaylistAsync(filekeysooid.StringData, CancellationToken.None);
                }
                finally
                {
                    // The semaphore is released after the call, whether or not it throws.
                    this._serviceSem.Release();
                }
                if (address.IsFailure)
                {
                    this._logger.WriteWarning($"Could not sync playlist with status ({address.Status}) {filekeysooid.StringData}");
                    return new Result<PlaylistSyncItem>(address);
                }
                var playlist = address.Value;
                var item = new LibraryItem(playlist.PlaylistId.ToQobuzPlaylistSooid(), playlist.CreatedAt, playlist.UpdatedAt, null);
                // The flag is true when the playlist's owner is the proxy's user.
                return new PlaylistSyncItem(playlist.OriginalJson, item, playlist.Owner.UserId == this._proxy.UserId);

            }
            catch (Exception e)
            {
                Log.WriteWarning($"[playlist] caught exception syncing playlist ({filekeysooid}): " + e);
                return new Result<PlaylistSyncItem>(Status.UnexpectedError);                
            }
        }

        #region Disposable

        /// <summary>
        /// Lets the debug line log only once, while base.Dispose still runs on every call.
        /// </summary>
        private bool _isdisposed;

        public override void Dispose()
        {
            if (!this._isdisposed)
            {
                this._isdisposed = true;
                this._logger.WriteDebug("dispose");
            }

            base.Dispose();
        }

        #endregion
    }
}
