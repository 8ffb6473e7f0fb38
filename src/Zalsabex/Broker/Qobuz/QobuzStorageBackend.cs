/*
 * Keeps a local cached copy of the user's Qobuz favorites (tracks, albums, owned and followed
 * playlists) in step with the service, and turns cached items into media files. Every sync enters
 * through SyncIncremental, which runs _sync_incremental inside a retry and backoff gate; a sync
 * token of "0" marks a full rebuild. _sync_incremental pages through the syncTracks change stream,
 * looks up metadata for each page and queues track and album processing tasks. It then lists every
 * user playlist and refetches the ones whose cached copy is stale. After a full rebuild,
 * _verify_full_resync_completeness checks the rebuilt counts against the service's favorite
 * totals. Write operations call the proxy while holding _serviceSem and read CachedLibrary under
 * _lock; some of them then start a playlist sync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Base;
using Zalsabex.BitsManagement;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Streaming;
using Zalsabex.Qobuz;
using Zalsabex.ServiceProxies.MetadataService2;
using Zalsabex.Storage;

#nullable disable
namespace Zalsabex.Broker.Qobuz;
using Media = Zalsabex.ServiceProxies.MetadataService2.Media;

internal partial class QobuzStorageBackend : StreamingStorageBackend
{
    /// <summary>
    /// Shared broker state; its BackgroundWork supplies the library sync job handed to the base
    /// constructor.
    /// </summary>
    private readonly State _state;

    private readonly Module _module;

    private readonly Zalsabex.Qobuz.Proxy _proxy;

    private const int _current_sync_version = 6;

    private bool _isdisposed;

    /// <summary>
    /// Persists counters for discarded full rebuilds across syncs, so repeated failures lead to
    /// backoff instead of an immediate retry.
    /// </summary>
    private readonly FullResyncRetryState _retrystate;

    /// <summary>
    /// Guards reads of CachedLibrary's favorite and playlist maps in the preview, delete and update
    /// paths.
    /// </summary>
    private readonly object _lock = new();

    public override int CurrentSyncVersion => _current_sync_version;

    /// <summary>
    /// Tells the base class that this backend checks full-resync completeness against the service's
    /// own totals.
    /// </summary>
    protected override bool HasAuthoritativeFullResyncCompletenessGate => true;

    private Module Module => _module;

    private State State => _state;

    private Zalsabex.Qobuz.Proxy Proxy => _proxy;

    /// <summary>
    /// The backend is keyed to the proxy's user id, both in the base class and in the retry store.
    /// </summary>
    public QobuzStorageBackend(State state, Guid uniqueid, Module module, StreamingCache cache, Zalsabex.Qobuz.Proxy proxy)
        : base(StorageBackendType.Qobuz, module.QobuzContext, 202, 203, state, uniqueid, cache, state.BackgroundWork.QobuzLibrarySync, proxy.UserId, -1)
    {
        _module = module;
        _state = state;
        _proxy = proxy;
        // Retry state is stored per user id and reads the clock through RealTime.UtcNow, so
        // backoff timing follows the same time source as the rest of the broker.
        _retrystate = new FullResyncRetryState(new RegistryFullResyncRetryStore(_proxy.UserId), () => RealTime.UtcNow);
    }

    /// <summary>
    /// A fresh library whose token is "0" makes _sync_incremental treat the run as a full rebuild,
    /// so a full sync is just an incremental sync from nothing.
    /// </summary>
    protected override async Task<Result<CachedLibrary>> SyncFull(CancellationToken cancelToken, LibrarySyncSummary summary)
    {
        return await SyncIncremental(false, new CachedLibrary
        {
            SyncToken = "0"
        }, cancelToken, summary);
    }

    /// <summary>
    /// Normalizes a token from the service or the cache. Because "0" is the full-rebuild sentinel,
    /// a missing token forces a rebuild rather than a request with no token.
    /// </summary>
    private string CoerceSyncToken(string token, string context)
    {
        if (string.IsNullOrEmpty(token))
        {
            _logger.WriteWarning($"Qobuz sync_token was null/empty ({context}); defaulting to \"0\"");
            return "0";
        }
        return token;
    }

    /// <summary>
    /// Wraps the real sync so that an exception comes back as an UnexpectedError result instead of
    /// escaping. The paid flag only chooses the log wording.
    /// </summary>
    protected override Task<Result<CachedLibrary>> SyncIncremental(bool isplaylistonly, CachedLibrary temp_library, CancellationToken cancelToken, LibrarySyncSummary summary)
    {
        return FullRebuildAttempt.RunAsync(_retrystate, isplaylistonly, (FullRebuildAttempt attempt) => _sync_incremental(isplaylistonly, temp_library, attempt, cancelToken, summary), delegate (Exception e, bool paid)
        {
            _logger.WriteWarning("{0}: Qobuz sync threw rather than returning a failure: {1}", paid ? "aborting full resync" : "aborting sync", e);
            return new Result<CachedLibrary>(Status.UnexpectedError, "Qobuz sync threw: " + e.GetType().Name + ": " + e.Message);
        });
    }

    /// <summary>
    /// The pass has two phases: the syncTracks stream for favorite tracks and albums (skipped when
    /// isplaylistonly), then a full playlist listing. All processing tasks are gathered in tasks
    /// and checked together at the end.
    /// </summary>
    private async Task<Result<CachedLibrary>> _sync_incremental(bool isplaylistonly, CachedLibrary temp_library, FullRebuildAttempt attempt, CancellationToken cancelToken, LibrarySyncSummary summary)
    {
        // The token is coerced before the "0" comparison below, so a null or empty token also
        // counts as a full rebuild.
        temp_library.SyncToken = CoerceSyncToken(temp_library.SyncToken, $"entry to SyncIncremental, isplaylistonly={isplaylistonly}");
        _logger.WriteDebug("starting incremental sync, token: {0}", temp_library.SyncToken);
        // favorite_track_ids and favorite_album_ids dedupe across pages, so an id seen on several
        // pages is queued only once. observed_favorite_track_ids follows each track's latest
        // favorite state and feeds the completeness check.
        HashSet<Sooid> favorite_track_ids = new HashSet<Sooid>();
        HashSet<Sooid> favorite_album_ids = new HashSet<Sooid>();
        HashSet<Sooid> observed_favorite_track_ids = new HashSet<Sooid>();
        List<Task<Result>> tasks = new List<Task<Result>>();
        // The library being built goes into the shared _temp_library field. It is replaced again
        // below if the service forces a rebuild.
        _temp_library = temp_library;
        bool full_rebuild = temp_library.SyncToken == "0";
        // A default gate means the run goes ahead unchanged. Declined returns Canceled without
        // touching the service. Any other gate lets the run go ahead but resets the live
        // CachedLibrary token to "0".
        FullRebuildAttempt.Gate gate = attempt.Begin(full_rebuild);
        if (gate != default)
        {
            if (gate == FullRebuildAttempt.Gate.Declined)
            {
                _logger.WriteInfo("skipping full resync: {0} consecutive discarded rebuilds, backing off {1} (last attempt {2} ago)", _retrystate.Failures, _retrystate.CurrentBackoff, _retrystate.SinceLastAttempt);
                return new Result<CachedLibrary>(Status.Canceled, "full resync backing off after repeatedly discarding a completed rebuild");
            }
            CachedLibrary.SyncToken = "0";
        }
        List<Sooid> notfound_playlist_sooids = new List<Sooid>();

        // The caller must already hold _serviceSem; the finally block releases it even on failure
        // or cancellation. That caps how many playlist fetches run at once.
        async Task<Result<Zalsabex.Qobuz.Playlist>> _trackLoad(string playlist_id)
        {
            try
            {
                Result<Zalsabex.Qobuz.Playlist> playlist_result = await _proxy.GetPlaylistAsync(playlist_id, cancelToken);
                if (((Result)playlist_result).Status == Status.NotFound)
                {
                    // Loads run concurrently, so the shared not-found list is locked. The ids are
                    // removed from the library once all loads finish.
                    lock (notfound_playlist_sooids)
                    {
                        notfound_playlist_sooids.Add(playlist_id.ToQobuzPlaylistSooid());
                    }
                }
                cancelToken.ThrowIfCancellationRequested();
                return playlist_result;
            }
            finally
            {
                _serviceSem.Release();
            }
        }

        if (!isplaylistonly)
        {
            _logger.WriteTrace("Syncing non-playlist items");
            // Page size for each syncTracks request.
            int sync_tracks_limit = 1000;
            Result<IncrementalChangeSet> sync_res = await _proxy.SyncTracksAsync(temp_library.SyncToken, sync_tracks_limit, cancelToken);
            if (((Result)sync_res).IsFailure)
            {
                _logger.WriteWarning($"got error while attempting to get changes from Qobuz: {sync_res}");
                return new Result<CachedLibrary>((Result)sync_res);
            }
            cancelToken.ThrowIfCancellationRequested();
            bool should_load_sync_res = false;
            // A "0" token in the response means the service wants a full resync. The partial
            // library is discarded and should_load_sync_res is set, so the loop asks for the first
            // page again with token "0" instead of using the page already received.
            if (sync_res.Value.SyncToken == "0")
            {
                full_rebuild = true;
                temp_library = new CachedLibrary
                {
                    SyncToken = "0"
                };
                _temp_library = temp_library;
                CachedLibrary.SyncToken = "0";
                should_load_sync_res = true;
                // Records on the retry state that this rebuild was forced by the service.
                attempt.OnForcedRebuild();
            }
            temp_library.SyncToken = CoerceSyncToken(sync_res.Value.SyncToken, "syncTracks response");
            Dictionary<Sooid, HashSet<Sooid>> playlistids_from_trackid = new Dictionary<Sooid, HashSet<Sooid>>();
            Dictionary<Sooid, HashSet<Sooid>> old_trackids_from_playlist = new Dictionary<Sooid, HashSet<Sooid>>();
            foreach (CachedPlaylist playlist in temp_library.Playlists.Values)
            {
                foreach (Sooid trackid in playlist.TrackIds)
                {
                    if (!playlistids_from_trackid.TryGetValue(trackid, out HashSet<Sooid> playlistids))
                    {
                        playlistids = new HashSet<Sooid>();
                    }
                    playlistids.Add(playlist.PlaylistId);
                    playlistids_from_trackid[trackid] = playlistids;
                }
                old_trackids_from_playlist[playlist.PlaylistId] = new HashSet<Sooid>(playlist.TrackIds);
            }
            Dictionary<Sooid, HashSet<Sooid>> new_trackids_from_playlist = old_trackids_from_playlist.ToDictionary((KeyValuePair<Sooid, HashSet<Sooid>> kvp) => kvp.Key, (KeyValuePair<Sooid, HashSet<Sooid>> kvp) => new HashSet<Sooid>(kvp.Value));
            HashSet<string> new_playlist_ids = new HashSet<string>();
            while (true)
            {
                // On the first pass the response fetched above is reused. Every later pass asks
                // for the next page with the token saved from the previous one.
                if (should_load_sync_res)
                {
                    sync_res = await _proxy.SyncTracksAsync(temp_library.SyncToken, sync_tracks_limit, cancelToken);
                    cancelToken.ThrowIfCancellationRequested();
                }
                else
                {
                    should_load_sync_res = true;
                }
                if (((Result)sync_res).IsFailure)
                {
                    _logger.WriteWarning($"got error while attempting to get changes from Qobuz: {sync_res}");
                    return new Result<CachedLibrary>((Result)sync_res);
                }
                IncrementalChangeSet changes = sync_res.Value;
                _logger.WriteDebug("got {0} changes from Qobuz synctracks", changes.Items.Count);
                // The token is saved before the empty-page check, so the token from the final
                // empty page becomes the starting point of the next incremental sync.
                temp_library.SyncToken = CoerceSyncToken(changes.SyncToken, "syncTracks response inside pagination loop");
                if (changes.Items.Count == 0)
                {
                    break;
                }
                // _metaSem limits concurrent metadata lookups. The finally block releases it on
                // the early-return paths too.
                await _metaSem.WaitAsync();
                IEnumerable<Media> metadata_tracks;
                Dictionary<Sooid, Media> metadata_tracks_hash;
                List<StreamingStorageBackend.LibraryItem> track_items;
                List<StreamingStorageBackend.LibraryItem> album_items;
                try
                {
                    Result<IList<Media>> metadata_tracks_status = await Locked_GetMediaAsync(changes.Items.Select((TrackSyncData sd) => sd.TrackId.ToQobuzTrackSooid()).ToList(), cancelToken);
                    if (((Result)metadata_tracks_status).IsFailure)
                    {
                        _logger.WriteWarning("failed to load metadata tracks for sync changes, returning");
                        return new Result<CachedLibrary>((Result)metadata_tracks_status);
                    }
                    cancelToken.ThrowIfCancellationRequested();
                    metadata_tracks = metadata_tracks_status.Value;
                    // The count is logged with a null-conditional before the null check, so a null
                    // list logs as an empty count instead of throwing.
                    _logger.WriteDebug("asked for {0} tracklites, got {1} tracklites", changes.Items.Count, metadata_tracks?.Count());
                    if (metadata_tracks == null)
                    {
                        Log.WriteWarning("media is null, returning with network error");
                        return new Result<CachedLibrary>(Status.NetworkError);
                    }
                }
                finally
                {
                    _metaSem.Release();
                }
                // Keyed by track id, so each change item can find its metadata in constant time.
                metadata_tracks_hash = metadata_tracks.ToDictionary((Media m) => new Sooid(m.trackId), (Media m) => m);
                track_items = new List<StreamingStorageBackend.LibraryItem>();
                album_items = new List<StreamingStorageBackend.LibraryItem>();
                foreach (TrackSyncData item in changes.Items)
                {
                    Sooid track_sooid = item.TrackId.ToQobuzTrackSooid();
                    DateTime? favorited_time = item.FavoritedAt;
                    // A change counts as a deletion when neither the track nor its album is a
                    // favorite, or when the item is flagged Deleted. For example, Favorite=false
                    // and AlbumFavorite=true with Deleted=false is not a deletion and adds only
                    // the album.
                    bool isdeleted = (!item.Favorite && !item.AlbumFavorite) || item.Deleted;
                    // The observed set is updated before the metadata lookup, so a track with no
                    // metadata still counts toward the completeness check.
                    if (item.Favorite && !isdeleted)
                    {
                        observed_favorite_track_ids.Add(track_sooid);
                    }
                    else if (isdeleted)
                    {
                        observed_favorite_track_ids.Remove(track_sooid);
                    }
                    // An item without metadata is skipped completely, and that includes its
                    // deletion below, because the album id is only known from metadata.
                    if (!metadata_tracks_hash.TryGetValue(track_sooid, out Media metadata_track))
                    {
                        _logger.WriteDebug("media not returned from metadata service for Qobuz track id: {0}", item.TrackId);
                        continue;
                    }
                    Sooid album_sooid = new Sooid(metadata_track.albumId);
                    // A deletion removes both the track and its album from the favorites, since
                    // the album id comes from the track's metadata.
                    if (isdeleted)
                    {
                        temp_library.FavoriteAlbums.Remove(album_sooid);
                        temp_library.FavoriteTracks.Remove(track_sooid);
                        continue;
                    }
                    // HashSet.Add returns false for an id already queued, so an album whose tracks
                    // arrive in many items is added only once per sync.
                    if (item.AlbumFavorite && favorite_album_ids.Add(album_sooid))
                    {
                        album_items.Add(new StreamingStorageBackend.LibraryItem(album_sooid, favorited_time, new DateTime?(ModificationTime), null));
                    }
                    if (item.Favorite && favorite_track_ids.Add(track_sooid))
                    {
                        track_items.Add(new StreamingStorageBackend.LibraryItem(track_sooid, favorited_time, new DateTime?(ModificationTime), metadata_track));
                    }
                }
                _logger.WriteDebug("processing {0} tracks and {1} albums", track_items.Count, album_items.Count);
                // The lists are copied and the processing tasks run while later pages are fetched.
                // Their results are checked only after every task finishes.
                tasks.Add(_process_tracks(temp_library.FavoriteTracks, track_items.ToList(), cancelToken, summary, true));
                tasks.Add(_process_albums(temp_library.FavoriteAlbums, album_items.ToList(), cancelToken, summary, true));
            }
            // Tells the retry state the change stream was read to its end.
            attempt.OnStreamExhausted();
            List<StreamingStorageBackend.LibraryItem> synctracks_playlist_items = new List<StreamingStorageBackend.LibraryItem>();
            List<Task<Result<Zalsabex.Qobuz.Playlist>>> synctracks_playlist_tasks = new List<Task<Result<Zalsabex.Qobuz.Playlist>>>();
            foreach (string qobuzid in new_playlist_ids)
            {
                await _serviceSem.WaitAsync();
                cancelToken.ThrowIfCancellationRequested();
                synctracks_playlist_tasks.Add(_trackLoad(qobuzid));
            }
            foreach (KeyValuePair<Sooid, HashSet<Sooid>> kvp3 in old_trackids_from_playlist)
            {
                Sooid playlist_sooid = kvp3.Key;
                HashSet<Sooid> old_trackids = kvp3.Value;
                if (!new_trackids_from_playlist.TryGetValue(playlist_sooid, out var new_trackids))
                {
                    new_trackids = new HashSet<Sooid>();
                }
                if (!old_trackids.SetEquals(new_trackids))
                {
                    await _serviceSem.WaitAsync();
                    cancelToken.ThrowIfCancellationRequested();
                    synctracks_playlist_tasks.Add(_trackLoad(playlist_sooid.StringData));
                }
            }
            await Task.WhenAll(synctracks_playlist_tasks);
            cancelToken.ThrowIfCancellationRequested();
            lock (notfound_playlist_sooids)
            {
                foreach (Sooid notfound_playlist_sooid in notfound_playlist_sooids)
                {
                    temp_library.Playlists.Remove(notfound_playlist_sooid);
                    temp_library.FavoritePlaylists.Remove(notfound_playlist_sooid);
                }
                notfound_playlist_sooids.Clear();
            }
            foreach (Result<Zalsabex.Qobuz.Playlist> item2 in from task in synctracks_playlist_tasks
                                                          select task.Result)
            {
                if (((Result)item2).IsSuccess)
                {
                    Zalsabex.Qobuz.Playlist playlist2 = item2.Value;
                    Sooid playlist_sooid_for_cache = playlist2.PlaylistId.ToQobuzPlaylistSooid();
                    Cache.PutJsonPlaylist(playlist_sooid_for_cache, playlist2.OriginalJson);
                    _module.RefreshPlaylist(playlist2);
                    synctracks_playlist_items.Add(new StreamingStorageBackend.LibraryItem(playlist_sooid_for_cache, playlist2.CreatedAt, playlist2.UpdatedAt, null));
                }
            }
            Task<Result> playlist_task = _process_playlists(temp_library.Playlists, synctracks_playlist_items, cancelToken, summary);
            tasks.Add(playlist_task);
            await playlist_task;
        }
        // A bit flag can turn off the playlist phase. Otherwise it runs for both full and
        // playlist-only syncs.
        if (!Bits.Get("zalsabex.broker.storage.qobuz.disable_playlist_sync").GetBool(false))
        {
            _logger.WriteTrace("Syncing playlist items");
            // Here sync_tracks_limit starts at 0 and grows by limit after each non-empty page, so
            // requests go out with 0, 500, 1000 and so on until a page comes back empty.
            int sync_tracks_limit = 0;
            int limit = 500;
            Dictionary<Sooid, CachedPlaylist> new_favorite_playlists = new Dictionary<Sooid, CachedPlaylist>();
            Dictionary<Sooid, CachedPlaylist> new_user_playlists = new Dictionary<Sooid, CachedPlaylist>();
            List<StreamingStorageBackend.LibraryItem> synctracks_playlist_items = new List<StreamingStorageBackend.LibraryItem>();
            List<StreamingStorageBackend.LibraryItem> favorite_playlist_items = new List<StreamingStorageBackend.LibraryItem>();
            List<StreamingStorageBackend.LibraryItem> reparked_playlist_items = new List<StreamingStorageBackend.LibraryItem>();
            List<Task<Result<Zalsabex.Qobuz.Playlist>>> synctracks_playlist_tasks = new List<Task<Result<Zalsabex.Qobuz.Playlist>>>();
            Result<Zalsabex.Qobuz.PartialList<PlaylistLite>> status;
            // Failures return straight from the loop, so in practice it ends only at the break on
            // an empty page.
            do
            {
                status = await _proxy.GetUserPlaylistsZalsabexAsync(null, null, null, sync_tracks_limit, limit, cancelToken);
                cancelToken.ThrowIfCancellationRequested();
                if (((Result)status).IsFailure)
                {
                    _logger.WriteWarning($"got error while attempting to list Qobuz user playlists: {status}");
                    return new Result<CachedLibrary>((Result)status);
                }
                Zalsabex.Qobuz.PartialList<PlaylistLite> all_playlists = status.Value;
                if (all_playlists.Items.Count == 0)
                {
                    break;
                }
                sync_tracks_limit += limit;
                foreach (PlaylistLite playlist3 in all_playlists.Items)
                {
                    Sooid playlist_sooid = playlist3.PlaylistId.ToQobuzPlaylistSooid();
                    // A cached playlist is reused without a fetch only when its modification time
                    // matches the listing, its track list is non-empty and its JSON is cached.
                    // Anything else is fetched again.
                    if (TryGetCachedPlaylist(playlist_sooid, out var cached_playlist) && cached_playlist.Modified == playlist3.UpdatedAt && cached_playlist.TrackIds.Count > 0 && Cache.HasJsonPlaylist(playlist_sooid))
                    {
                        reparked_playlist_items.Add(new StreamingStorageBackend.LibraryItem(playlist_sooid, cached_playlist.Created, cached_playlist.Modified, null));
                        // Playlists the current user owns go to the user map; all others are
                        // treated as followed favorites.
                        if (playlist3.Owner.UserId == _proxy.UserId)
                        {
                            new_user_playlists[playlist_sooid] = cached_playlist;
                        }
                        else
                        {
                            new_favorite_playlists[playlist_sooid] = cached_playlist;
                        }
                    }
                    else
                    {
                        // The semaphore is taken before each load starts and released inside
                        // _trackLoad, so the listing loop pauses while the concurrency limit is
                        // reached.
                        await _serviceSem.WaitAsync();
                        synctracks_playlist_tasks.Add(_trackLoad(playlist3.PlaylistId));
                    }
                }
            }
            while (!((Result)status).IsFailure);
            await Task.WhenAll(synctracks_playlist_tasks);
            cancelToken.ThrowIfCancellationRequested();
            // Playlists that returned NotFound are dropped from both playlist maps once every load
            // has finished.
            lock (notfound_playlist_sooids)
            {
                foreach (Sooid notfound_playlist_sooid2 in notfound_playlist_sooids)
                {
                    temp_library.Playlists.Remove(notfound_playlist_sooid2);
                    temp_library.FavoritePlaylists.Remove(notfound_playlist_sooid2);
                }
                notfound_playlist_sooids.Clear();
            }
            // Each fetched playlist has its JSON cached and is refreshed in the module. It is then
            // routed by owner, like the reused playlists above.
            foreach (Result<Zalsabex.Qobuz.Playlist> item3 in from task in synctracks_playlist_tasks
                                                          select task.Result)
            {
                if (((Result)item3).IsSuccess)
                {
                    Zalsabex.Qobuz.Playlist playlist4 = item3.Value;
                    Sooid playlist_sooid2 = playlist4.PlaylistId.ToQobuzPlaylistSooid();
                    Cache.PutJsonPlaylist(playlist_sooid2, playlist4.OriginalJson);
                    _module.RefreshPlaylist(playlist4);
                    if (playlist4.Owner.UserId == _proxy.UserId)
                    {
                        synctracks_playlist_items.Add(new StreamingStorageBackend.LibraryItem(playlist_sooid2, playlist4.CreatedAt, playlist4.UpdatedAt, null));
                    }
                    else
                    {
                        favorite_playlist_items.Add(new StreamingStorageBackend.LibraryItem(playlist_sooid2, playlist4.CreatedAt, playlist4.UpdatedAt, null));
                    }
                }
            }
            // The playlist maps are replaced with the entries seen in this listing. A playlist the
            // service no longer lists is therefore dropped, and fetched playlists are passed to
            // _process_playlists along with the new map.
            temp_library.Playlists = new_user_playlists;
            Task<Result> t = _process_playlists(temp_library.Playlists, synctracks_playlist_items, cancelToken, summary);
            tasks.Add(t);
            // User playlists are processed fully before the favorites map is swapped and its
            // processing queued.
            await t;
            temp_library.FavoritePlaylists = new_favorite_playlists;
            if (reparked_playlist_items.Count > 0)
            {
                // Reused playlists skip the fetch and go straight to ProcessLibraryItems with
                // their cached timestamps.
                ProcessLibraryItems(reparked_playlist_items, summary);
            }
            tasks.Add(_process_playlists(temp_library.FavoritePlaylists, favorite_playlist_items, cancelToken, summary));
        }
        // Every queued task must finish before the results are checked. That also makes the
        // task.Result reads below non-blocking.
        await Task.WhenAll(tasks);
        // Only a full rebuild that included the change stream is checked against the service
        // totals. A failed check discards the rebuilt library by returning the failure.
        if (full_rebuild && !isplaylistonly)
        {
            Result completeness = await _verify_full_resync_completeness(temp_library, observed_favorite_track_ids.Count, favorite_album_ids.Count, cancelToken);
            if (completeness.IsFailure)
            {
                return new Result<CachedLibrary>(completeness);
            }
        }
        // On any failure, the first failed task's status is returned, in the order the tasks were
        // queued.
        if (tasks.All((Task<Result> task) => task.Result.IsSuccess))
        {
            return temp_library;
        }
        Task<Result> failed_task = tasks.First((Task<Result> task) => task.Result.IsFailure);
        return new Result<CachedLibrary>(failed_task.Result);
    }

    /// <summary>
    /// Fetches the authoritative favorite album and track totals and compares them with what the
    /// rebuild produced, allowing a configurable shortfall. A failure result tells the caller to
    /// discard the rebuild.
    /// </summary>
    private async Task<Result> _verify_full_resync_completeness(CachedLibrary temp_library, int rebuilt_tracks_observed, int stream_observed_albums, CancellationToken cancelToken)
    {
        // Both slack values default to 16. With 500 authoritative albums, 484 rebuilt albums pass
        // and 483 fail.
        int album_slack = Bits.Get("zalsabex.broker.storage.qobuz.full_resync_album_shortfall_slack").GetInt(16);
        int track_slack = Bits.Get("zalsabex.broker.storage.qobuz.full_resync_track_shortfall_slack").GetInt(16);
        (Result<int> authoritative_albums_status, Result<int> authoritative_tracks_status) = await FullResyncProbeRunner.RunWithRetry<int, int>(() => _module.GetFavoriteAlbumsTotalAsync(cancelToken).WaitAsync(cancelToken), () => _module.GetFavoriteTracksTotalAsync(cancelToken).WaitAsync(cancelToken), (TimeSpan d) => Task.Delay(d, cancelToken), FullResyncRetryPolicy.ProbeTimeout, delegate (int attempt, Result a, Result t)
        {
            _logger.WriteInfo("full resync: completeness probe attempt {0}/{1} failed (albums={2}, tracks={3}); retrying in {4}s rather than discarding the rebuild", attempt, 3, a.Status, t.Status, FullResyncRetryPolicy.ProbeRetryDelay.TotalSeconds);
        });
        // If either probe still fails after its retries, the rebuild counts as incomplete. The
        // albums status is reported first when both fail.
        if (((Result)authoritative_albums_status).IsFailure || ((Result)authoritative_tracks_status).IsFailure)
        {
            Status probe_failure = (((Result)authoritative_albums_status).IsFailure ? ((Result)authoritative_albums_status).Status : ((Result)authoritative_tracks_status).Status);
            _logger.WriteWarning("full resync: could not fetch getUserFavorites to verify completeness ({0}); treating rebuild as incomplete", probe_failure);
            return new Result(Status.InvalidRemoteData, "could not verify Qobuz favorite counts");
        }
        int authoritative_albums = authoritative_albums_status.Value;
        int rebuilt_albums = temp_library.FavoriteAlbums.Count;
        int authoritative_tracks = authoritative_tracks_status.Value;
        // Tracks are compared using the favorite tracks observed in the stream, while albums use
        // the rebuilt FavoriteAlbums count. stream_observed_albums is only logged.
        int rebuilt_tracks = rebuilt_tracks_observed;
        _logger.WriteInfo("full resync completeness: albums rebuilt={0} authoritative={1} stream_observed={2} (shortfall {3}, slack {4}); tracks rebuilt={5} authoritative={6} (shortfall {7}, slack {8})", rebuilt_albums, authoritative_albums, stream_observed_albums, authoritative_albums - rebuilt_albums, album_slack, rebuilt_tracks, authoritative_tracks, authoritative_tracks - rebuilt_tracks, track_slack);
        int existing_favorite_files = ExistingFavoriteFileCount;
        // Zero totals while favorite files exist on disk are treated as a bad response, not as the
        // user having emptied the library.
        if (authoritative_albums == 0 && authoritative_tracks == 0 && existing_favorite_files > 0)
        {
            _logger.WriteWarning("aborting full resync: Qobuz reports 0 favorite albums and 0 tracks while {0} favorite files are on disk - treating as truncated/degraded, not an authoritative empty", existing_favorite_files);
            return new Result(Status.InvalidRemoteData, "Qobuz getUserFavorites returned zero totals for a non-empty library");
        }
        // For example, with 300 authoritative albums and slack 16, at least 284 rebuilt albums are
        // needed.
        if (rebuilt_albums < authoritative_albums - album_slack)
        {
            _logger.WriteWarning("aborting full resync: rebuilt {0} favorite albums but Qobuz reports {1} (slack {2}) - syncTracks likely truncated", rebuilt_albums, authoritative_albums, album_slack);
            return new Result(Status.InvalidRemoteData, $"truncated Qobuz full resync: {rebuilt_albums} albums rebuilt vs {authoritative_albums} authoritative");
        }
        if (rebuilt_tracks < authoritative_tracks - track_slack)
        {
            _logger.WriteWarning("aborting full resync: rebuilt {0} favorite tracks but Qobuz reports {1} (slack {2}) - syncTracks likely truncated", rebuilt_tracks, authoritative_tracks, track_slack);
            return new Result(Status.InvalidRemoteData, $"truncated Qobuz full resync: {rebuilt_tracks} tracks rebuilt vs {authoritative_tracks} authoritative");
        }
        return (Result)Status.Success;
    }

    /// <summary>
    /// Looks up album media restricted to this module's collection. NotFound becomes an empty list,
    /// so a missing album does not fail the caller, while other errors keep their status and text.
    /// </summary>
    protected override async Task<Result<IList<Media>>> Locked_GetAlbumMediaAsync(Sooid albumSooid, CancellationToken cancelToken)
    {
        Result<MediaContainer> tracks = await _md2.GetAlbumMedia(albumSooid.ToString(), new string[1] { _module.QobuzContext.Collection }, cancelToken);
        if (((Result)tracks).IsSuccess)
        {
            return new Result<IList<Media>>(tracks.Value.media);
        }
        if (((Result)tracks).Status == Status.NotFound)
        {
            return new Result<IList<Media>>(new List<Media>());
        }
        return new Result<IList<Media>>(((Result)tracks).Status, ((Result)tracks).ErrorText);
    }

    protected override async Task<Result<IList<Sooid>>> Locked_GetPlaylistTrackIdsAsync(Sooid playlistSooid, CancellationToken cancelToken)
    {
        // Requests from offset 0 with int.MaxValue so the whole playlist comes back in one call.
        // NotFound is again treated as an empty list.
        Result<Zalsabex.Qobuz.PartialList<Zalsabex.Qobuz.Track>> status = await _proxy.GetPlaylistTracksAsync(playlistSooid.StringData, 0, int.MaxValue, cancelToken);
        if (((Result)status).IsSuccess)
        {
            return new Result<IList<Sooid>>(status.Value.Items.Select((Zalsabex.Qobuz.Track track) => track.TrackId.ToQobuzTrackSooid()).ToList());
        }
        if (((Result)status).Status == Status.NotFound)
        {
            return new Result<IList<Sooid>>(new List<Sooid>());
        }
        return new Result<IList<Sooid>>(((Result)status).Status, ((Result)status).ErrorText);
    }

    /// <summary>
    /// Converts each Sooid to its string form for the metadata service and limits the lookup to
    /// this module's collection. Callers in this file hold _metaSem while calling it.
    /// </summary>
    protected override async Task<Result<IList<Media>>> Locked_GetMediaAsync(IEnumerable<Sooid> sooids, CancellationToken cancelToken)
    {
        Result<MediaContainer> metadata_tracks_status = await _md2.GetTracksMedia(sooids.Select((Sooid x) => x.ToString()).ToList(), new string[1] { _module.QobuzContext.Collection }, cancelToken);
        if (((Result)metadata_tracks_status).IsSuccess)
        {
            return new Result<IList<Media>>(metadata_tracks_status.Value.media);
        }
        if (((Result)metadata_tracks_status).Status == Status.NotFound)
        {
            return new Result<IList<Media>>(new List<Media>());
        }
        return new Result<IList<Media>>(((Result)metadata_tracks_status).Status, ((Result)metadata_tracks_status).ErrorText);
    }

    private Result<IList<T>> CheckResult<T>(Result<IList<T>> res)
    {
        if (((Result)res).IsSuccess)
        {
            return new Result<IList<T>>(res.Value ?? new List<T>());
        }
        if (((Result)res).Status == Status.NotFound)
        {
            return new Result<IList<T>>(new List<T>());
        }
        return new Result<IList<T>>(((Result)res).Status, ((Result)res).ErrorText);
    }

    /// <summary>
    /// Builds the common tags, then adds the Qobuz track and album ids. The import date is built
    /// from the item's creation ticks, read as UTC.
    /// </summary>
    protected override MediaFile TrackToMediaFile(StreamingStorageBackend.LibraryItem item, Media media)
    {
        MusicTags tags = GenerateMediaTags(item, media);
        tags.QobuzTrackId = new Sooid(media.trackId);
        tags.QobuzAlbumId = new Sooid(media.albumId);
        tags.QobuzImportDate = new DateTime(item.CreationTime, DateTimeKind.Utc);
        return new MediaFile(item.ItemId, null, null, null, item.CreationTime, item.ModificationTime, null, -1L, MediaFileType.Audio_Qobuz, tags.ToCleanTags());
    }

    /// <summary>
    /// Completes through cb_result, either with the new playlist's media file or with the proxy's
    /// failure.
    /// </summary>
    internal void CreateNewPlaylistMediaFile(PlaylistParameters parameters, ResultCallback<MediaFile> cb_result)
    {
        _proxy.CreatePlaylist(parameters.Name, delegate (Result<Zalsabex.Qobuz.Playlist> result)
        {
            if (((Result)result).IsSuccess)
            {
                Zalsabex.Qobuz.Playlist value = result.Value;
                Sooid sooid = value.PlaylistId.ToQobuzPlaylistSooid();
                _logger.WriteTrace($"Successfully posted new playlist {parameters.Name} / {sooid}");
                StreamingStorageBackend.LibraryItem library_item = new StreamingStorageBackend.LibraryItem(sooid, value.CreatedAt, value.UpdatedAt, null);
                // The new playlist is stored in CachedLibrary.Playlists before
                // _PlaylistToMediaFile runs, because that method returns null when no cached
                // playlist is found for the id.
                CachedPlaylist cached_playlist = new CachedPlaylist
                {
                    PlaylistId = library_item.ItemId,
                    Created = library_item.CreationDateTime,
                    Modified = library_item.ModificationDateTime
                };
                Cache.PutJsonPlaylist(sooid, value.OriginalJson);
                CachedLibrary.Playlists[sooid] = cached_playlist;
                ProcessLibraryItems(new StreamingStorageBackend.LibraryItem[1] { library_item }, null);
                MediaFile playlistToMediaFile = _PlaylistToMediaFile(library_item, value.OriginalJson);
                cb_result(playlistToMediaFile);
            }
            else
            {
                Log.WriteWarning("Failed to post new playlist to qobuz");
                cb_result(new Result<MediaFile>(result));
            }
        });
    }

    /// <summary>
    /// Returns null for a playlist that is not cached. Otherwise it packs the playlist JSON, the
    /// newline-separated encoded track ids and an optional mtime into the media file's dictionary.
    /// </summary>
    protected override MediaFile _PlaylistToMediaFile(StreamingStorageBackend.LibraryItem item, JDictionary playlist_json)
    {
        if (!TryGetCachedPlaylist(item.ItemId, out var cached_playlist))
        {
            return null;
        }
        Zalsabex.Qobuz.Playlist qobuz_playlist = Zalsabex.Qobuz.Playlist.Parse(playlist_json);
        MultiDictionary<string, string> dict = new MultiDictionary<string, string>();
        dict.Replace("playlist", JSON.JsonEncode(playlist_json, false, false));
        dict.Replace("playlisttracks", string.Join("\n", from x in cached_playlist.TrackIds
                                                         select x.Encode()));
        // Owned playlists use their update time and followed ones their creation time. The value
        // is written in UTC with the round-trip "o" format.
        DateTime? mtime = ((qobuz_playlist.Owner?.UserId == _proxy.UserId) ? qobuz_playlist.UpdatedAt : qobuz_playlist.CreatedAt);
        if (mtime.HasValue)
        {
            dict.Replace("playlistmtime", mtime.Value.ToUniversalTime().ToString("o"));
        }
        return new MediaFile(item.ItemId, null, null, null, item.CreationTime, item.ModificationTime, null, -1L, MediaFileType.Playlist_Qobuz, dict);
    }

    /// <summary>
    /// Any cached playlist with an empty track list counts as poisoned. This applies even when the
    /// playlist is really empty, so such a playlist is refetched on every check.
    /// </summary>
    protected override bool _IsCachedPlaylistPoisoned(CachedPlaylist cached, StreamingStorageBackend.PlaylistSyncItem sync_item)
    {
        if (cached.TrackIds.Count > 0)
        {
            return false;
        }
        _logger.WriteTrace("healing poisoned Qobuz playlist cache: cached TrackIds empty; forcing re-fetch");
        return true;
    }

    /// <summary>
    /// The proxy takes string ids, so each Sooid is passed as its StringData.
    /// </summary>
    protected override async Task<Result> FavoriteAlbumsAsync(IEnumerable<Sooid> albumIds, CancellationToken cancelToken)
    {
        return await _proxy.FavoriteAlbumsAsync(albumIds.Select((Sooid x) => x.StringData).ToList(), cancelToken);
    }

    protected override async Task<Result> FavoriteTracksAsync(IEnumerable<Sooid> trackIds, CancellationToken cancelToken)
    {
        return await _proxy.FavoriteTracksAsync(trackIds.Select((Sooid x) => x.StringData).ToList(), cancelToken);
    }

    /// <summary>
    /// Items from this backend have no display path or URL; the callback always receives null.
    /// </summary>
    public override void GetDisplayPathOrUrl(Sooid filekey, Callback<string> cb_path)
    {
        cb_path(null);
    }

    public override string GetDisplayPathOrUrlSync(Sooid filekey)
    {
        return null;
    }

    /// <summary>
    /// Items from this backend have no local file path, so null is always returned.
    /// </summary>
    public override void GetLocalPath(Sooid filekey, Callback<string> cb_path)
    {
        cb_path(null);
    }

    public override string GetLocalPathSync(Sooid filekey)
    {
        return null;
    }

    /// <summary>
    /// Reports how deleting a file would change the user's favorites. An album containing the file
    /// wins over a track favorite, so only one entry is ever produced.
    /// </summary>
    public override DeletePreviewStatus PreviewDelete(Sooid filekey, out IDictionary<string, string> out_data)
    {
        lock (_lock)
        {
            StringBuilder desc_builder = new StringBuilder();
            bool is_album = false;
            // Only the first favorite album that contains the track is described.
            foreach (CachedAlbum cached_album in CachedLibrary.FavoriteAlbums.Values)
            {
                if (!cached_album.TrackIds.Contains(filekey))
                {
                    continue;
                }
                string album_title = "Unknown Album";
                string album_artist = "Unknown Artist";
                // Placeholder names are used unless the track's media is in the cache.
                if (Cache.TryGetMedia(filekey, out var media))
                {
                    album_title = media.albumTitle;
                    album_artist = media.albumArtist;
                }
                // Fields are separated by NUL characters and the entry ends with a newline.
                desc_builder.Append("album\0" + album_title + "\0" + album_artist + "\0" + cached_album.AlbumId.ToString() + "\n");
                is_album = true;
                break;
            }
            if (!is_album && CachedLibrary.FavoriteTracks.ContainsKey(filekey))
            {
                Eldelin.Debug.WriteInfo("qobuz add track " + filekey);
                desc_builder.Append("track\n");
            }
            // When the file is neither in a favorite album nor a favorite track, out_data is null
            // and NotSupported is returned.
            if (desc_builder.Length > 0)
            {
                out_data = new Dictionary<string, string> { ["qobuzremovefavorites"] = desc_builder.ToString() };
                return DeletePreviewStatus.Ok;
            }
        }
        out_data = null;
        return DeletePreviewStatus.NotSupported;
    }

    /// <summary>
    /// Calls are fire-and-forget. Each one takes _serviceSem before it starts and its completion
    /// callback releases it, so the number of outstanding deletes stays bounded.
    /// </summary>
    protected override async void RemoveItemsAsync(IList<string> track_ids, IList<string> album_ids)
    {
        // If either list has more than 100 ids, tracks and albums are sent in separate chunks of
        // up to 100. For example, 250 tracks and 3 albums give four calls: 100, 100 and 50 tracks,
        // then 3 albums.
        if (track_ids.Count > 100 || album_ids.Count > 100)
        {
            foreach (List<string> part in track_ids.Partition(100))
            {
                await _serviceSem.WaitAsync();
                _proxy.DeleteFavorites(null, null, part, result => _serviceSem.Release());
            }
            foreach (List<string> part2 in album_ids.Partition(100))
            {
                await _serviceSem.WaitAsync();
                _proxy.DeleteFavorites(null, part2, null, result => _serviceSem.Release());
            }
        }
        else if (track_ids.Count != 0 || album_ids.Count != 0)
        {
            await _serviceSem.WaitAsync();
            _proxy.DeleteFavorites(null, album_ids, track_ids, result => _serviceSem.Release());
        }
    }

    /// <summary>
    /// The user's own playlists (CachedLibrary.Playlists) are deleted; favorited ones are
    /// unsubscribed. Unknown ids are ignored. Failures are only logged, and the next sync
    /// brings the library back in line.
    /// </summary>
    public async void DeletePlaylist(Sooid playlistid)
    {
        bool owned;
        // The lock covers only the ownership check; the proxy call runs outside it, using the
        // ownership value read here.
        lock (_lock)
        {
            owned = CachedLibrary.Playlists.ContainsKey(playlistid);
            if (!owned && !CachedLibrary.FavoritePlaylists.ContainsKey(playlistid))
                return;
        }
        Result<string> status;
        // The semaphore is released in finally, so a thrown proxy call does not leak a slot.
        await _serviceSem.WaitAsync();
        try
        {
            status = owned
                ? await _proxy.DeletePlaylistAsync(playlistid.StringData, CancellationToken.None)
                : await _proxy.UnsubscribePlaylistAsync(playlistid.StringData, CancellationToken.None);
        }
        finally
        {
            _serviceSem.Release();
        }
        if (!((Result)status).IsSuccess)
            _logger.WriteWarning("deleting playlist {0} failed: {1}", playlistid, status.Status);
        // A sync starts even after a failed delete, so the cached library follows whatever the
        // service now reports.
        await _Sync(false, true);
    }

    public async void UpdatePlaylist(Sooid playlistid, string title, string description, IList<Sooid> newtrackids, bool should_sync, ResultCallback cb_result)
    {
        // A null track list stays null and is passed on as such.
        List<string> newtrackids_list = newtrackids?.Select((Sooid x) => x.StringData).ToList();
        int write_seq;
        lock (_lock)
        {
            // Only playlists the user owns can be updated. An unknown or followed id fails at once
            // with UnexpectedError and no service call.
            if (!CachedLibrary.Playlists.TryGetValue(playlistid, out var cached_playlist))
            {
                cb_result(Status.UnexpectedError);
                return;
            }
            // A write sequence number is taken under the lock and handed to _update_read_seq once
            // the write has finished, whether it succeeded or not.
            write_seq = _increment_write_seq(cached_playlist);
        }
        Result<Zalsabex.Qobuz.Playlist> status;
        try
        {
            await _serviceSem.WaitAsync();
            status = await _proxy.UpdatePlaylistAsync(playlistid.StringData, title, description, null, null, newtrackids_list, CancellationToken.None);
            // One retry with identical arguments; cb_result receives the status of the last
            // attempt.
            if (!((Result)status).IsSuccess)
            {
                status = await _proxy.UpdatePlaylistAsync(playlistid.StringData, title, description, null, null, newtrackids_list, CancellationToken.None);
            }
        }
        finally
        {
            _serviceSem.Release();
        }
        _update_read_seq(write_seq);
        // With should_sync, the callback waits until a sync has been started and any running
        // SyncTask has finished, so the caller sees the refreshed library.
        if (should_sync)
        {
            await _Sync(false, true);
            if (SyncTask != null)
            {
                await SyncTask;
            }
        }
        cb_result(status);
    }

    protected override async Task<Result<StreamingStorageBackend.PlaylistSyncItem>> _SyncPlaylist(Sooid filekeysooid)
    {
        try
        {
            // The semaphore covers only the network fetch and is released before the result is
            // turned into a sync item.
            await _serviceSem.WaitAsync();
            Result<Zalsabex.Qobuz.Playlist> result;
            try
            {
                result = await _proxy.GetPlaylistAsync(filekeysooid.StringData, CancellationToken.None);
            }
            finally
            {
                _serviceSem.Release();
            }
            if (((Result)result).IsFailure)
            {
                _logger.WriteWarning($"Could not sync playlist with status ({((Result)result).Status}) {filekeysooid.StringData}");
                return new Result<StreamingStorageBackend.PlaylistSyncItem>((Result)result);
            }
            Zalsabex.Qobuz.Playlist str = result.Value;
            StreamingStorageBackend.LibraryItem library_item = new StreamingStorageBackend.LibraryItem(str.PlaylistId.ToQobuzPlaylistSooid(), str.CreatedAt, str.UpdatedAt, null);
            // The ownership flag compares the playlist owner with the proxy's user id, the same
            // way the bulk sync sorts playlists.
            StreamingStorageBackend.PlaylistSyncItem sync_item = new StreamingStorageBackend.PlaylistSyncItem(str.OriginalJson, library_item, str.Owner.UserId == _proxy.UserId);
            _module.RefreshPlaylist(str);
            return new Result<StreamingStorageBackend.PlaylistSyncItem>(sync_item);
        }
        catch (Exception e)
        {
            Log.WriteWarning($"[playlist] caught exception syncing playlist ({filekeysooid}): " + e?.ToString());
            return new Result<StreamingStorageBackend.PlaylistSyncItem>(Status.UnexpectedError);
        }
    }

    /// <summary>
    /// The flag only stops the log line from repeating; base.Dispose runs on every call.
    /// </summary>
    public override void Dispose()
    {
        if (!_isdisposed)
        {
            _isdisposed = true;
            _logger.WriteDebug("dispose");
        }
        base.Dispose();
    }
}
