/*
 * Connects a streaming storage backend to a KKBox user's collection. It rebuilds a CachedLibrary
 * from the user's collected tracks, albums, private playlists and collected playlists through the
 * Proxy, and looks up track and album media through _md2. It also sends user edits back to the
 * service: favoriting, unfavoriting, and creating, patching and deleting playlists. SyncFull and
 * SyncIncremental both go through SyncKKBoxLibrary, which runs the sub-syncs concurrently and
 * passes new items to the base class's _process_* methods. Every service write waits on
 * _userWriteSem, and _lock is held while PreviewDelete scans CachedLibrary and while playlist
 * edits look up their cached playlist and take a write sequence number.
 */
using Base;
using Meltelio;
using LevelDb;
using CalriRio;
using Zalsabex.Broker.Api;
using Zalsabex;
using Zalsabex.Broker.Streaming;
using Zalsabex.FileSystem;
using Zalsabex.Http;
using Zalsabex.ServiceProxies.MetadataService2;
using Zalsabex.ServiceProxies.MelveTro;
using Eldelin;
using Zalsabex.Storage;
using Zalsabex;
using Zalsabex.KKBox;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Zalsabex.Broker.KKBox
{
    using Media = Zalsabex.ServiceProxies.MetadataService2.Media;
    class KKBoxStorageBackend : StreamingStorageBackend
    {
        readonly State _state;
        readonly Module _module;
        readonly Zalsabex.KKBox.Proxy _proxy;
        /// <summary>
        /// Caps how many write requests to the service are in flight at once. Every method that
        /// changes the user's collection or playlists waits on it, and each wait is matched by a
        /// Release in a finally block or in the proxy's completion callback.
        /// </summary>
        readonly System.Threading.SemaphoreSlim _userWriteSem;
        /// <summary>
        /// Held while PreviewDelete scans CachedLibrary and while the playlist edit methods look up
        /// their cached playlist and take a write sequence number, so those steps don't interleave
        /// with each other.
        /// </summary>
        readonly object _lock = new object();
        private const int _current_sync_version = 6;


        /// <summary>
        /// Passes the module's KKBox context, its user id and the KKBox library-sync background
        /// work item to the base class. The proxy given here makes every service call below except
        /// the media lookups, which go through _md2.
        /// </summary>
        public KKBoxStorageBackend( State state, Guid uniqueid, Module module, StreamingCache cache, Zalsabex.KKBox.Proxy proxy )
            : base( StorageBackendType.KKBox, module.KKBoxContext, 207, 208, state, uniqueid, cache, state.BackgroundWork.KKBoxLibrarySync, module.UserId, -1 )
        {
            _module = module;
            _state = state;
            _proxy = proxy;

            // The semaphore's initial count comes from the kkbox_write_concurrency_max setting,
            // with 1 passed to GetInt as the fallback. With that fallback value, user writes run
            // strictly one at a time.
            _userWriteSem = new System.Threading.SemaphoreSlim( Zalsabex.BitsManagement.Bits.Get( "zalsabex.broker.core.kkbox_write_concurrency_max" ).GetInt( 1 ) );
        }

        public override int CurrentSyncVersion
        {
            get { return _current_sync_version; }
        }

        Module Module
        {
            get { return _module; }
        }

        State State
        {
            get { return _state; }
        }

        Zalsabex.KKBox.Proxy Proxy
        {
            get { return _proxy; }
        }

        /// <summary>
        /// A full sync starts from an empty CachedLibrary with incremental false, so every
        /// collected track and album is queued as new and nothing is pruned.
        /// </summary>
        protected override async Task<Result<CachedLibrary>> SyncFull( System.Threading.CancellationToken cancelToken, LibrarySyncSummary summary )
        {
            return await SyncKKBoxLibrary( false, new CachedLibrary(), false, cancelToken, summary );
        }

        /// <summary>
        /// Reuses the caller's temp_library: items already in it are skipped, and entries the
        /// service no longer lists are removed from it.
        /// </summary>
        protected override async Task<Result<CachedLibrary>> SyncIncremental( bool isplaylistonly, CachedLibrary temp_library, CancellationToken cancelToken, LibrarySyncSummary summary )
        {
            return await SyncKKBoxLibrary( isplaylistonly, temp_library, true, cancelToken, summary );
        }

        /// <summary>
        /// Fills temp_library from the service and returns it only when every sub-sync succeeded.
        /// Track and album favorites run concurrently with the playlist sync, which handles private
        /// playlists before collected ones. The local lists collect only the items that still need
        /// processing; cached entries that are current stay in temp_library untouched.
        /// </summary>
        async Task<Result<CachedLibrary>> SyncKKBoxLibrary( bool isplaylistonly, CachedLibrary temp_library, bool incremental, CancellationToken cancelToken, LibrarySyncSummary summary )
        {
            var favorite_track_items = new List<LibraryItem>();
            var favorite_album_items = new List<LibraryItem>();
            var playlist_items = new List<LibraryItem>();
            var fav_playlist_items = new List<LibraryItem>();
            _temp_library = temp_library;

            var tasks = new List<Task<Result>>();

            // Example with incremental true: the service returns tracks A, B and C while
            // temp_library holds B and D. A and C become new items, B is skipped, and D is removed
            // from FavoriteTracks before _process_tracks runs on A and C.
            async Task<Result> task_sync_favorite_tracks()
            {
                var result = await Proxy.GetAllUserCollectedTracksAsync( Module.Territory );
                if ( result.IsFailure )
                    return result;
                // Cancellation is checked only after the fetch returns; a canceled sync reports
                // Status.Canceled instead of processing anything.
                if ( cancelToken.IsCancellationRequested )
                    return Status.Canceled;

                // Holds every id the service returned, including skipped ones, so the pruning step
                // below removes only entries that vanished from the server's list.
                var new_favorites = new List<Sooid>();
                foreach ( var track in result.Value )
                {
                    var id = KKBoxUtils.ToKKBoxTrackSooid( track.TrackId );
                    new_favorites.Add( id );
                    if ( incremental && temp_library.FavoriteTracks.ContainsKey( id ) )
                        continue;
                    // Creation time is left null, and the modification time is the backend's
                    // ModificationTime rather than a value from the service.
                    favorite_track_items.Add( new LibraryItem( id, created: (DateTime?)null, modified: ModificationTime ) );
                }
                if ( incremental )
                {
                    // ToList materializes the difference before the loop removes keys, since
                    // removing from the dictionary while enumerating its live Keys view would
                    // throw.
                    var to_remove = temp_library.FavoriteTracks.Keys.Except( new_favorites ).ToList();
                    foreach ( var id in to_remove ) temp_library.FavoriteTracks.Remove( id );
                }

                // ToList hands _process_tracks a copy of the collected items rather than the local
                // list itself.
                return await _process_tracks( temp_library.FavoriteTracks, favorite_track_items.ToList(), cancelToken, summary, true );
            }

            // Uses the same skip-and-prune logic as the track sync, applied to FavoriteAlbums.
            async Task<Result> task_sync_favorite_albums()
            {
                var result = await Proxy.GetAllUserCollectedAlbumsAsync( Module.Territory );
                if ( result.IsFailure )
                    return result;
                if ( cancelToken.IsCancellationRequested )
                    return Status.Canceled;

                var new_favorites = new List<Sooid>();
                foreach ( var album in result.Value )
                {
                    var id = KKBoxUtils.ToKKBoxAlbumSooid( album.AlbumId );
                    new_favorites.Add( id );
                    if ( incremental && temp_library.FavoriteAlbums.ContainsKey( id ) )
                        continue;
                    favorite_album_items.Add( new LibraryItem( id, created: (DateTime?)null, modified: ModificationTime ) );
                }
                if ( incremental )
                {
                    var to_remove = temp_library.FavoriteAlbums.Keys.Except( new_favorites ).ToList();
                    foreach ( var id in to_remove ) temp_library.FavoriteAlbums.Remove( id );
                }

                return await _process_albums( temp_library.FavoriteAlbums, favorite_album_items.ToList(), cancelToken, summary, true );
            }

            // Collected playlists get ids in the Shared category, while task_sync_user_playlists
            // uses Private. The category is part of what ToKKBoxPlaylistSooid builds each id from.
            async Task<Result> task_sync_playlists()
            {
                var result_playlists_collected = await Proxy.GetAllCollectedPlaylistsAsync( Module.Territory );
                if ( result_playlists_collected.IsFailure )
                    return result_playlists_collected;
                if ( cancelToken.IsCancellationRequested )
                    return Status.Canceled;

                var new_favorites = new List<Sooid>();
                foreach ( var playlist in result_playlists_collected.Value )
                {
                    var id = KKBoxUtils.ToKKBoxPlaylistSooid( playlist.PlaylistId, KKBoxPlaylist.PlaylistCategory.Shared );
                    new_favorites.Add( id );
                    CachedPlaylist cached_playlist;
                    // A playlist is reprocessed when it is not cached, its UpdatedAt differs from
                    // the cached Modified, its cached track list is empty, or its JSON is missing
                    // from Cache; otherwise the cached entry is copied into temp_library as is.
                    // For example, a cached playlist with 12 tracks and a matching timestamp is
                    // kept, but the same playlist with zero cached tracks is processed again.
                    var is_updated = !TryGetCachedPlaylist( id, out cached_playlist ) || cached_playlist.Modified != playlist.UpdatedAt || 0 == cached_playlist.TrackIds.Count || false == Cache.HasJsonPlaylist( id );
                    if ( is_updated )
                    {
                        // The service's JSON replaces any cached copy before the item is queued
                        // for _process_playlists.
                        Cache.PutJsonPlaylist( id, playlist.OriginalJson );
                        // Creation time is the zero DateTime, and the modification time is the
                        // service's UpdatedAt, which the next sync compares against the cached
                        // Modified.
                        fav_playlist_items.Add( new LibraryItem( id, new DateTime( 0 ), playlist.UpdatedAt ) );
                    }
                    else
                        temp_library.FavoritePlaylists[ id ] = cached_playlist;
                }
                // Pruned playlists also lose their cached JSON, so a leftover copy cannot satisfy
                // the HasJsonPlaylist test on a later sync.
                if ( incremental )
                {
                    var to_remove = temp_library.FavoritePlaylists.Keys.Except( new_favorites ).ToList();
                    foreach ( var id in to_remove )
                    {
                        temp_library.FavoritePlaylists.Remove( id );
                        Cache.DeleteJsonPlaylist( id );
                    }
                }

                return await _process_playlists( temp_library.FavoritePlaylists, fav_playlist_items, cancelToken, summary );
            }

            async Task<Result> task_sync_user_playlists()
            {
                var result_playlists_collected = await Proxy.GetAllPrivatePlaylistsAsync( Module.Territory );
                if ( result_playlists_collected.IsFailure )
                    return result_playlists_collected;
                if ( cancelToken.IsCancellationRequested )
                    return Status.Canceled;

                var new_favorites = new List<Sooid>();
                foreach ( var playlist in result_playlists_collected.Value )
                {
                    var id = KKBoxUtils.ToKKBoxPlaylistSooid( playlist.PlaylistId, KKBoxPlaylist.PlaylistCategory.Private );
                    new_favorites.Add( id );
                    CachedPlaylist cached_playlist;
                    // Unlike collected playlists, a private playlist with no UpdatedAt is always
                    // reprocessed, because there is no timestamp to compare. Its item then carries
                    // DateTime.MinValue as the modification time.
                    var is_updated = !TryGetCachedPlaylist( id, out cached_playlist ) || playlist.UpdatedAt == null || cached_playlist.Modified != playlist.UpdatedAt || 0 == cached_playlist.TrackIds.Count || false == Cache.HasJsonPlaylist( id );
                    if ( is_updated )
                    {
                        Cache.PutJsonPlaylist( id, playlist.OriginalJson );
                        playlist_items.Add( new LibraryItem( id, new DateTime( 0 ), playlist.UpdatedAt ?? DateTime.MinValue ) );
                    }
                    else
                        temp_library.Playlists[ id ] = cached_playlist;
                }
                if ( incremental )
                {
                    var to_remove = temp_library.Playlists.Keys.Except( new_favorites ).ToList();
                    foreach ( var id in to_remove )
                    {
                        temp_library.Playlists.Remove( id );
                        Cache.DeleteJsonPlaylist( id );
                    }
                }

                return await _process_playlists( temp_library.Playlists, playlist_items, cancelToken, summary );
            }

            // Runs private and then collected playlists in sequence; a failure in the first skips
            // the second and becomes the playlist result.
            async Task<Result> task_sync_all_playlists()
            {
                var result = await task_sync_user_playlists();
                if ( result.IsFailure )
                    return result;
                return await task_sync_playlists();
            }

            // With isplaylistonly, only the playlist sync runs, and the track and album favorites
            // in temp_library are left as they were.
            if ( isplaylistonly == false )
            {
                tasks.Add( task_sync_favorite_tracks() );
                tasks.Add( task_sync_favorite_albums() );
            }
            tasks.Add( task_sync_all_playlists() );

            // WhenAll waits for every sub-sync; the sub-syncs report failures through their
            // Result, which is read below.
            await Task.WhenAll( tasks );
            // Cancellation takes precedence over any failure the tasks returned.
            if ( cancelToken.IsCancellationRequested )
                return Status.Canceled;

            if ( tasks.All( t => t.Result.IsSuccess ) )
                return temp_library;
            // When several sub-syncs fail, the failure returned belongs to the earliest task in
            // the list, in the order tracks, albums, playlists.
            return new Result<CachedLibrary>( tasks.First( t => t.Result.IsFailure ).Result );
        }

        /// <summary>
        /// Looks up album media in the module's KKBox collection. NotFound becomes an empty list so
        /// a missing album is not an error, while other failures keep their status and error text.
        /// </summary>
        protected override async Task<Result<IList<Media>>> Locked_GetAlbumMediaAsync( Sooid albumSooid, CancellationToken cancelToken )
        {
            var result = await _md2.GetAlbumMedia( albumSooid.ToString(), new[] { _module.KKBoxContext.Collection }, cancelToken );
            if ( result.IsSuccess )
                return new Result<IList<Media>>( result.Value.media );
            if ( result.Status == Status.NotFound )
                return new List<Media>();
            return new Result<IList<Media>>( result.Status, result.ErrorText );
        }

        /// <summary>
        /// Rejects ids whose Type is not 208 or that TryGetKKBoxPlaylistParts cannot split. It then
        /// fetches every track of the playlist in its category and maps each one to a KKBox track
        /// Sooid; a NotFound from the service yields an empty list.
        /// </summary>
        protected override async Task<Result<IList<Sooid>>> Locked_GetPlaylistTrackIdsAsync( Sooid playlistsooid, CancellationToken cancelToken )
        {
            string category_str;
            string playlistStringId;
            if ( playlistsooid.Type != 208 || !KKBoxUtils.TryGetKKBoxPlaylistParts( playlistsooid, out category_str, out playlistStringId ) )
                return new Result<IList<Sooid>>( Status.NotFound );

            var result = await _proxy.GetAllPlaylistTracksAsync( category_str, playlistStringId, _module.Territory );
            if ( result.IsSuccess )
                return new Result<IList<Sooid>>( result.Value.Select( x => KKBoxUtils.ToKKBoxTrackSooid( x.TrackId ) ).ToList() );
            if ( result.Status == Status.NotFound )
                return new Result<IList<Sooid>>( new List<Sooid>() );
            return new Result<IList<Sooid>>( result.Status, result.ErrorText );
        }

        /// <summary>
        /// Sends all ids in one GetTracksMedia request against the module's collection; as with
        /// albums, NotFound maps to an empty result.
        /// </summary>
        protected override async Task<Result<IList<Media>>> Locked_GetMediaAsync( IEnumerable<Sooid> sooids, CancellationToken cancelToken )
        {
            var result = await _md2.GetTracksMedia( sooids.Select( x => x.ToString() ).ToList(), new[] { _module.KKBoxContext.Collection }, cancelToken );
            if ( result.IsSuccess )
                return new Result<IList<Media>>( result.Value.media );
            if ( result.Status == Status.NotFound )
                return new Result<IList<Media>>( new List<Media>() );
            return new Result<IList<Media>>( result.Status, result.ErrorText );
        }

        /// <summary>
        /// Adds the KKBox track and album ids from the media record to the base-generated tags.
        /// item.CreationTime is read as ticks and marked UTC to form the import date.
        /// </summary>
        protected override MediaFile TrackToMediaFile( LibraryItem item, Media media )
        {
            var tags = GenerateMediaTags( item, media );
            tags.KKBoxTrackId = new Sooid( media.trackId );
            tags.KKBoxAlbumId = new Sooid( media.albumId );
            tags.KKBoxImportDate = new DateTime( item.CreationTime, DateTimeKind.Utc );
            return new MediaFile( item.ItemId, null, null, null, item.CreationTime, item.ModificationTime, null, -1, MediaFileType.Audio_KKBox, tags.ToCleanTags() );
        }

        /// <summary>
        /// Creates a private playlist, then fetches it back so it can be cached and returned
        /// through cb_result as a MediaFile. The write semaphore covers only the create call and is
        /// released at the start of its callback, before the follow-up fetch.
        /// </summary>
        internal async void CreateNewPlaylistMediaFile( Zalsabex.Broker.Api.PlaylistParameters parameters, Base.ResultCallback<Zalsabex.Storage.MediaFile> cb_result )
        {
            await _userWriteSem.WaitAsync();
            _proxy.CreatePrivatePlaylist( parameters.Name, ( Result<string> result ) =>
                {
                    _userWriteSem.Release();
                    if ( result.IsSuccess )
                    {
                        var playlistid = result.Value;
                        _logger.WriteTrace( "Successfully posted new playlist " + parameters.Name + " / " + playlistid );
                        _proxy.GetPrivatePlaylist( playlistid, _module.Territory, ( Base.Result<Zalsabex.KKBox.Playlist> playlistResult ) =>
                            {
                                if ( playlistResult.IsSuccess )
                                {
                                    var playlist = playlistResult.Value;
                                    var playlistSooid = KKBoxUtils.ToKKBoxPlaylistSooid( playlist.PlaylistId, KKBoxPlaylist.PlaylistCategory.Private );
                                    var libraryItem = new LibraryItem( playlistSooid, created: (DateTime?)null, modified: playlist.UpdatedAt ?? DateTime.MinValue );
                                    var cached_playlist = new CachedPlaylist
                                    {
                                        PlaylistId = libraryItem.ItemId,
                                        Created = libraryItem.CreationDateTime,
                                        Modified = libraryItem.ModificationDateTime
                                    };
                                    Cache.PutJsonPlaylist( playlistSooid, playlist.OriginalJson );
                                    // The entry is cached before the conversion below, since
                                    // _PlaylistToMediaFile returns null when TryGetCachedPlaylist
                                    // finds nothing for the id.
                                    CachedLibrary.Playlists[ playlistSooid ] = cached_playlist;
                                    ProcessLibraryItems( new[] { libraryItem }, null );
                                    var file = _PlaylistToMediaFile( libraryItem, playlist.OriginalJson );
                                    cb_result( file );
                                }
                                else
                                {
                                    Base.Log.WriteWarning( "[storage/kkbox] Failed to get newly created playlist " + playlistid + " from KKBOX" );
                                    cb_result( new Result<MediaFile>( playlistResult ) );
                                }
                            } );
                    }
                    else
                    {
                        Base.Log.WriteWarning( "[storage/kkbox] Failed to post new playlist to KKBOX" );
                        cb_result( new Result<MediaFile>( result ) );
                    }
                } );
        }

        /// <summary>
        /// Builds a playlist MediaFile whose tags carry the raw playlist JSON, the cached track ids
        /// one per line, and, when the service supplied one, UpdatedAt in UTC round-trip ("o")
        /// format. A playlist that is not cached yields null, because the track list comes from the
        /// cache and not from the JSON.
        /// </summary>
        protected override MediaFile _PlaylistToMediaFile( LibraryItem item, Base.JDictionary playlist_json )
        {
            CachedPlaylist cached_playlist;
            if ( !TryGetCachedPlaylist( item.ItemId, out cached_playlist ) )
            {
                _logger.WriteWarning( "playlist not in cache, id: {0}", item.ItemId );
                return null;
            }

            var playlist = Zalsabex.KKBox.Playlist.Parse( playlist_json );
            var tags = new MultiDictionary<string, string>();
            tags.Replace( "playlist", JSON.JsonEncode( playlist_json, false, false ) );
            // Example: a cached playlist with tracks X and Y yields the encoded forms of X and Y
            // joined by a newline; an empty track list yields an empty string.
            tags.Replace( "playlisttracks", string.Join( "\n", cached_playlist.TrackIds.Select( x => x.Encode() ) ) );
            var mtime = playlist.UpdatedAt;
            if ( null != mtime )
                tags.Replace( "playlistmtime", mtime.Value.ToUniversalTime().ToString( "o" ) );

            return new MediaFile( item.ItemId, null, null, null, item.CreationTime, item.ModificationTime, null, -1, MediaFileType.Playlist_KKBox, tags );
        }

        /// <summary>
        /// Sends the albums' StringData values in one request; the finally block frees the
        /// semaphore whether the call succeeds, fails or throws.
        /// </summary>
        protected override async Task<Result> FavoriteAlbumsAsync( IEnumerable<Sooid> albumIds, CancellationToken cancelToken )
        {
            try
            {
                await _userWriteSem.WaitAsync();
                return await _proxy.AddAlbumsToCollection( albumIds.Select( x => x.StringData ).ToList(), cancelToken );
            }
            finally
            {
                _userWriteSem.Release();
            }
        }

        /// <summary>
        /// Follows the same pattern as FavoriteAlbumsAsync, but for tracks.
        /// </summary>
        protected override async Task<Result> FavoriteTracksAsync( IEnumerable<Sooid> trackIds, CancellationToken cancelToken )
        {
            try
            {
                await _userWriteSem.WaitAsync();
                return await _proxy.AddTracksToCollection( trackIds.Select( x => x.StringData ).ToList(), cancelToken );
            }
            finally
            {
                _userWriteSem.Release();
            }
        }

        /// <summary>
        /// The path and URL lookups here and in the next three methods report null for every key.
        /// </summary>
        public override void GetDisplayPathOrUrl( Sooid filekey, Callback<string> cb_path )
        {
            cb_path( null );
        }

        public override string GetDisplayPathOrUrlSync( Sooid filekey )
        {
            return null;
        }

        public override void GetLocalPath( Sooid filekey, Callback<string> cb_path )
        {
            cb_path( null );
        }

        public override string GetLocalPathSync( Sooid filekey )
        {
            return null;
        }

        /// <summary>
        /// Builds the data needed to drop a favorite when filekey is deleted. If the track is in a
        /// favorited album, one record is written for the first such album: "album", title, artist
        /// and album id, separated by NUL characters and ended by a newline. Title and artist come
        /// from cached media, or placeholder names are used when none is cached.
        /// </summary>
        public override DeletePreviewStatus PreviewDelete( Sooid filekey, out IDictionary<string, string> out_data )
        {
            lock ( _lock )
            {
                var tmp = new StringBuilder();
                var is_album = false;
                foreach ( var album in CachedLibrary.FavoriteAlbums.Values )
                {
                    if ( album.TrackIds.Contains( filekey ) )
                    {
                        var name = "Unknown Album";
                        var artist = "Unknown Artist";
                        Media media;
                        if ( Cache.TryGetMedia( filekey, out media ) )
                        {
                            name = media.albumTitle;
                            artist = media.albumArtist;
                        }
                        tmp.Append( "album" + "\0" + name + "\0" + artist + "\0" + album.AlbumId.ToString() + "\n" );
                        is_album = true;
                        Eldelin.Debug.WriteInfo( "kkbox add album " + filekey );
                        break;
                    }
                }

                // An album match wins: a track that is both a favorite and part of a favorite
                // album yields only the album record.
                if ( !is_album && CachedLibrary.FavoriteTracks.ContainsKey( filekey ) )
                {
                    Eldelin.Debug.WriteInfo( "kkbox add track " + filekey );
                    tmp.Append( "track\n" );
                }

                // An empty builder means the key is neither kind of favorite, so deletion is
                // reported as NotSupported with null data.
                if ( 0 < tmp.Length )
                {
                    out_data = new Dictionary<string, string>();
                    out_data[ "kkboxremovefavorites" ] = tmp.ToString();
                    return DeletePreviewStatus.Ok;
                }
                else
                {
                    out_data = null;
                    return DeletePreviewStatus.NotSupported;
                }
            }
        }

        /// <summary>
        /// Deletes a private playlist by the id part of playlistid; the category part is ignored
        /// and the Type is not checked here. Failures are only logged, since the method returns
        /// nothing to its caller.
        /// </summary>
        public async void DeletePlaylist( Sooid playlistid )
        {
            string category_str;
            string playlist_id;
            if ( !KKBoxUtils.TryGetKKBoxPlaylistParts( playlistid, out category_str, out playlist_id ) )
            {
                _logger.WriteWarning( "kkbox delete playlist received invalid playlist id " + playlistid );
                return;
            }
            await _userWriteSem.WaitAsync();
            Result<string> result;
            try
            {
                result = await _proxy.DeletePrivatePlaylist( new List<string> { playlist_id }, CancellationToken.None );
            }
            finally
            {
                _userWriteSem.Release();
            }
            if ( result.IsFailure )
                _logger.WriteWarning( "error deleting playlist, status: " + result.Status + " playlistid: " + playlistid );
        }

        /// <summary>
        /// Passes the new name and optional position to the service unchanged; as in
        /// DeletePlaylist, errors are only logged.
        /// </summary>
        public async void UpdatePlaylist( Sooid playlistid, string name, int? position )
        {
            string category_str;
            string playlist_id;
            if ( !KKBoxUtils.TryGetKKBoxPlaylistParts( playlistid, out category_str, out playlist_id ) )
            {
                _logger.WriteWarning( "kkbox update playlist received invalid playlist id " + playlistid );
                return;
            }
            await _userWriteSem.WaitAsync();
            Result<string> result;
            try
            {
                result = await _proxy.UpdatePrivatePlaylist( playlist_id, name, position, CancellationToken.None );
            }
            finally
            {
                _userWriteSem.Release();
            }
            if ( result.IsFailure )
            {
                _logger.WriteWarning( "error patching playlist, status: " + result.Status + " playlistid: " + playlistid );
            }
        }

        /// <summary>
        /// Inserts tracks at insertionpoint in a private playlist, and a call with more than 50 ids
        /// throws before anything is sent. A write sequence number is taken under _lock while the
        /// playlist is known to be cached. Once the service answers, that number goes to
        /// _update_read_seq before cb_result is called, whether or not the request succeeded.
        /// </summary>
        internal async void InsertItemsToPlaylist( Sooid playlistid, int insertionpoint, IList<Sooid> trackidstoinsert, Base.ResultCallback cb_result )
        {
            const int max_insertions_at_once = 50;
            if ( trackidstoinsert.Count > max_insertions_at_once )
            {
                throw new System.InvalidOperationException( $"kkbox insertitemstoplaylist items must be called with fewer than {max_insertions_at_once} items, got {trackidstoinsert.Count}" );
            }

            int write_seq;
            CachedPlaylist cached_playlist;
            lock ( _lock )
            {
                if ( !CachedLibrary.Playlists.TryGetValue( playlistid, out cached_playlist ) )
                {
                    _logger.WriteWarning( $"InsertItemsToPlaylist for {playlistid}, could not find cached playlist, returning" );
                    return;
                }

                write_seq = _increment_write_seq( cached_playlist );
            }

            string category_str;
            string playlistStringId;
            // Type must be 208, and the id must split into category and playlist parts, before the
            // service is called.
            if ( playlistid.Type != 208 || !KKBoxUtils.TryGetKKBoxPlaylistParts( playlistid, out category_str, out playlistStringId ) )
            {
                _logger.WriteWarning( $"InsertItemsToPlaylist received invalid KKBOX playlist id {playlistid}" );
                return;
            }

            try
            {
                await _userWriteSem.WaitAsync();
                var result = await _proxy.AddPrivatePlaylistTracks( playlistStringId, insertionpoint, trackidstoinsert.Select( x => x.StringData ).ToList(), System.Threading.CancellationToken.None );

                _update_read_seq( write_seq );
                cb_result( result );
            }
            finally
            {
                _userWriteSem.Release();
            }
        }

        /// <summary>
        /// Removes tracks by position from a private playlist, at most 50 indices per call, using
        /// the same write and read sequence handling as InsertItemsToPlaylist. An id that cannot be
        /// parsed reports NotFound through cb_result.
        /// </summary>
        public async void RemoveItemsFromPlaylist( Sooid playlistid, IList<int> indicestoremove, Base.ResultCallback cb_result )
        {
            const int max_removes_at_once = 50;
            if ( indicestoremove.Count > max_removes_at_once )
            {
                throw new System.InvalidOperationException( $"kkbox removeitemsfromplaylist must be called with fewer than {max_removes_at_once} items, got {indicestoremove.Count}" );
            }

            int write_seq;
            CachedPlaylist cached_playlist;
            lock ( _lock )
            {
                if ( !CachedLibrary.Playlists.TryGetValue( playlistid, out cached_playlist ) )
                {
                    _logger.WriteWarning( $"RemoveItemsFromPlaylist for {playlistid}, could not find cached playlist, returning" );
                    return;
                }

                write_seq = _increment_write_seq( cached_playlist );
            }

            string category_str;
            string playlistStringId;
            if ( playlistid.Type != 208 || !KKBoxUtils.TryGetKKBoxPlaylistParts( playlistid, out category_str, out playlistStringId ) )
            {
                _logger.WriteWarning( $"RemoveItemsFromPlaylist received invalid KKBOX playlist id {playlistid}" );
                cb_result( Status.NotFound );
                return;
            }

            try
            {
                await _userWriteSem.WaitAsync();
                var result = await _proxy.DeletePrivatePlaylistTracks( playlistStringId, indicestoremove );

                _update_read_seq( write_seq );
                cb_result( result );
            }
            finally
            {
                _userWriteSem.Release();
            }
        }

        /// <summary>
        /// Moves one track by sending single-element from and to lists in one patch request. For
        /// example, removeidx 3 and insertidx 0 send {3} and {0}. Sequence handling matches the
        /// other playlist edits.
        /// </summary>
        public async void MoveItemsInPlaylist( Sooid playlistid, int insertidx, int removeidx, Base.ResultCallback cb_result )
        {
            int write_seq;
            CachedPlaylist cached_playlist;
            lock ( _lock )
            {
                if ( !CachedLibrary.Playlists.TryGetValue( playlistid, out cached_playlist ) )
                {
                    _logger.WriteWarning( $"MoveItemsInPlaylist for {playlistid}, could not find cached playlist, returning" );
                    return;
                }

                write_seq = _increment_write_seq( cached_playlist );
            }

            string category_str;
            string playlistStringId;
            if ( playlistid.Type != 208 || !KKBoxUtils.TryGetKKBoxPlaylistParts( playlistid, out category_str, out playlistStringId ) )
            {
                _logger.WriteWarning( $"MoveItemsInPlaylist received invalid KKBOX playlist id {playlistid}" );
                cb_result( Status.NotFound );
                return;
            }

            try
            {
                await _userWriteSem.WaitAsync();

                _logger.WriteDebug( $"move item for {playlistid}, waiting for patch request, from: {removeidx} to {insertidx}" );
                var result = await _proxy.PatchPrivatePlaylistTracks( playlistStringId, new List<int> { removeidx }, new List<int> { insertidx }, CancellationToken.None );

                _update_read_seq( write_seq );
                cb_result( result );
            }
            finally
            {
                _userWriteSem.Release();
            }
        }

        /// <summary>
        /// Unfavorites tracks and then albums, one request for each group that Partition(50)
        /// yields. Each group waits for a semaphore slot and is sent without awaiting it; the
        /// proxy's callback frees the slot, so with a limit of 1 each group waits for the previous
        /// request to complete. The results are discarded.
        /// </summary>
        protected override async void RemoveItemsAsync( System.Collections.Generic.IList<string> track_ids, System.Collections.Generic.IList<string> album_ids )
        {
            if ( track_ids.Count > 0 )
            {
                foreach ( var ids in track_ids.Partition( 50 ) )
                {
                    await _userWriteSem.WaitAsync();
                    _proxy.DeleteTrackFavorites( ids.ToList(), _ => _userWriteSem.Release() );
                }
            }

            if ( album_ids.Count > 0 )
            {
                foreach ( var ids in album_ids.Partition( 50 ) )
                {
                    await _userWriteSem.WaitAsync();
                    _proxy.DeleteAlbumFavorites( ids.ToList(), _ => _userWriteSem.Release() );
                }
            }
        }

        /// <summary>
        /// Fetches one playlist's current state for the base class, holding the base _serviceSem
        /// only around the fetch. The invalid-id branch releases the semaphore itself because it
        /// returns before reaching the inner finally. Any exception is logged and reported as
        /// UnexpectedError, and the returned item's third argument is true when the playlist has no
        /// Owner.
        /// </summary>
        protected override async Task<Result<PlaylistSyncItem>> _SyncPlaylist( Sooid filekeysooid )
        {
            try
            {
                await _serviceSem.WaitAsync();

                string category_str;
                string playlistStringId;
                if ( filekeysooid.Type != 208 || !KKBoxUtils.TryGetKKBoxPlaylistParts( filekeysooid, out category_str, out playlistStringId ) )
                {
                    _serviceSem.Release();
                    _logger.WriteWarning( $"_SyncPlaylist received invalid KKBOX playlist id {filekeysooid}" );
                    return new Result<PlaylistSyncItem>( Status.NotFound );
                }

                Result<Zalsabex.KKBox.Playlist> getresult;
                try
                {
                    getresult = await _proxy.GetPlaylistAsync( playlistStringId, category_str, _state.KKBox.Territory, CancellationToken.None );
                }
                finally
                {
                    _serviceSem.Release();
                }

                if ( getresult.IsFailure )
                {
                    _logger.WriteWarning( $"Could not sync playlist with status ({getresult.Status}) {filekeysooid.StringData}" );
                    return new Result<PlaylistSyncItem>( getresult );
                }

                var playlist = getresult.Value;
                // The category string is parsed back, so the rebuilt Sooid uses the same category
                // as the requested id.
                var libraryItem = new LibraryItem( KKBoxUtils.ToKKBoxPlaylistSooid( playlist.PlaylistId, ( KKBoxPlaylist.StringToKKBoxPlaylistCategory( category_str ) ) ), created: (DateTime?)null, modified: playlist.UpdatedAt ?? DateTime.MinValue );
                return new PlaylistSyncItem( playlist.OriginalJson, libraryItem, playlist.Owner == null );
            }
            catch ( System.Exception e )
            {
                Base.Log.WriteWarning( $"[playlist] caught exception syncing playlist ({filekeysooid}): " + e );
                return new Result<PlaylistSyncItem>( Status.UnexpectedError );
            }
        }

        /// <summary>
        /// The dispose message is logged only once, but base.Dispose runs on every call.
        /// </summary>
        bool _isdisposed = false;
        public override void Dispose()
        {
            if ( !_isdisposed )
            {
                _isdisposed = true;
                _logger.WriteDebug( "dispose" );
            }
            base.Dispose();
        }
    }
}
