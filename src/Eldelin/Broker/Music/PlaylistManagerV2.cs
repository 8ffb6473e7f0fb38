/*
 * Turns playlist media files from storage backends into playlists, keeps those playlists in step
 * with later versions of the files, and edits playlist items. Streaming playlist files carry a
 * JSON "playlist" tag and newline-separated track ids in "playlisttracks", which
 * GetStreamingItemsAsync resolves to items through library metadata. Plain playlist files map each
 * id straight to a file-key item through GetFileKeyItems. UpdateStorageBackendPlaylist applies
 * only the fields that differ from the stored playlist, while _CreateStorageBackendPlaylist makes
 * a new playlist in a folder chosen by file type. Removal and insertion (_FinishInsert, then
 * _TranslateTracksAndInsert) re-stamp the playlist, queue the change on a streaming playlist's
 * SyncQueue and report an analytics event.
 */
namespace Eldelin.Broker.Music
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using Base;

    using Eldelin.Broker.Api;

    using Zalsabex.Broker.Api;
    using Zalsabex;
    using Eldelin.Broker.Music.Tidal;
    using Eldelin.Broker.Music.Qobuz;
    using Eldelin.Broker.Music.KKBox;
    using Eldelin.Concurrency;
    using Eldelin.CoreServices.Metadata;
    using Eldelin.Broker.Metadata;
    using Eldelin.Storage;

    using Extensions = Eldelin.Broker.Extensions;

    using Zalsabex.Analytics;

    public partial class PlaylistManagerV2 : SharedObject<PlaylistManagerV2, MediaThread>, Api.Playlists, IPlaylistManager
    {
        /// <summary>
        /// Builds one item per id in the "playlisttracks" tag, each pointing at a file key on the
        /// given storage backend and carrying no track. This is a lazy iterator, so reading the tag
        /// and decoding happen only when the result is enumerated, which is inside the callers' try
        /// blocks.
        /// </summary>
        IEnumerable<PlaylistItem> GetFileKeyItems(MediaFile file, Guid storagebackendid)
        {
            // The split drops empty entries, so a tag value such as "a\n\nb" yields two ids rather
            // than three.
            var trackfilekeys = file.Tags.First("playlisttracks")
                                         .Split(new [] {'\n' }, StringSplitOptions.RemoveEmptyEntries)
                                         .Select(x => Sooid.Decode(x));
            foreach (var fk in trackfilekeys)
                yield return new PlaylistItem(_library.Env,
                                              storagebackendid,
                                              TinySooid.Get(fk),
                                              null);
        }

        /// <summary>
        /// Resolves track ids to playlist items, reusing any item from existing_items that already
        /// has the same key and a UI_Track, and fetching metadata for the rest. It returns items in
        /// the order of tracksooids. Ids whose metadata batch failed are dropped from the result
        /// instead of failing the whole call.
        /// </summary>
        public async Task<List<PlaylistItem>> GetStreamingItemsAsync(
            IEnumerable<Sooid> tracksooids,
            IList<PlaylistItem> existing_items = null,
            Guid? storagebackendid = null)
        {
            var streaming_items = new List<PlaylistItem>();
            // An id is fetched only when existing_items is null or holds no item with that key and
            // a non-null UI_Track. For example, with ids [A,B,C] and a reusable item for B, only A
            // and C are fetched.
            var fetch_sooids = tracksooids.Where(x =>
                existing_items == null ||
                !existing_items.Any(y => y.Track.Key == x.ToString() && y.Track.UI_Track != null)).ToList();

            // Metadata is requested at most 100 ids per call, so 250 ids take three calls of 100,
            // 100 and 50.
            foreach (var sooids in fetch_sooids.Chunk(100))
            {
                var status = await _library.Metadata
                                           .GetManyAsync<Eldelin.Broker.Metadata.Track>(
                                                           _state.CentralServices.Community,
                                                           sooids);
                // A failed batch is logged and skipped, and the next batch is still tried.
                if (!status)
                {
                    Log.Write("[music/playlist/api] failed to load metadata for tracks {0}", status);
                }
                else
                {
                    streaming_items.AddRange(
                        status.Value.Select(x => new PlaylistItem(_library.Env, storagebackendid, x)) ?? 
                        new List<PlaylistItem>());
                }
            }

            // Reused items are added after all fetched items, then the list is put back into the
            // order of tracksooids.
            streaming_items.AddRange(existing_items?.Where(x =>
                tracksooids.Any(y => y.ToString() == x.Track.Key && x.Track.UI_Track != null)).ToList() ?? 
                new List<PlaylistItem>());
            // Puts the items back into request order. Continuing the example, fetched [C,A] plus
            // reused [B] gives [C,A,B], and walking keys A, B, C yields [A,B,C].
            var ordered_items = new List<PlaylistItem>();
            foreach (var key in tracksooids.Select(x => x.ToString()))
            {
                // Each match is removed from streaming_items once taken, so a repeated key in
                // tracksooids takes a different item each time, provided there are enough items
                // with that key.
                var index = streaming_items.FindIndex(x => x.Track.Key == key);
                // A key with no item, for example from a failed batch, is simply left out.
                if (index < 0) continue;
                ordered_items.Add(streaming_items[index]);
                streaming_items.RemoveAt(index);
            }
            // Items whose key matched no requested id are kept and added at the end rather than
            // discarded.
            ordered_items.AddRange(streaming_items);
            return ordered_items;
        }

        /// <summary>
        /// Refreshes an existing playlist from a changed media file on a storage backend. It
        /// rebuilds name, description, items and read-only state from the file, compares each with
        /// the playlist, and applies only what differs. Being async void, it cannot be awaited, so
        /// every exception is caught and logged.
        /// </summary>
        public async void UpdateStorageBackendPlaylist(Playlist playlist, IStorageBackend backend, MediaFile file)
        {
          try
          {
            // Read before the sync-queue check, so a malformed "playlistmtime" tag is logged
            // through the catch below even when the update is then ignored.
            var usermtime = GetUserModificationTime(file);
            // Ignore updates to playlists which have outstanding changes to sync elsewhere.
            if (playlist.IsSyncQueueNull == false)
            {
                // A non-null sync queue means local edits are still waiting to go out, and
                // applying the backend's copy now would overwrite them.
                Log.WriteDebug("[music/playlist/api] Change detected for playlist with changes still syncing, ignoring change until the queue is empty, name: {0}, backend: {1}", playlist.Name, backend.DisplayName);
                return;
            }

            Log.WriteDebug("[music/playlist/api] Updating playlist " + playlist.Name + " from " + backend.DisplayName);

            // Every file type below assigns items, name, description and readonly_playlist. Any
            // other file type returns without changing the playlist.
            IList<PlaylistItem> items;
            var readonly_playlist = false;
            string name, description;
            if (file.Type == MediaFileType.ZalsabexTidalPlaylist)
            {
                var tplaylist = Zalsabex.Tidal.Playlist.Parse(JSON.JsonDecode(file.Tags.First("playlist")));
                var trackstringsooids = file.Tags.First("playlisttracks")
                                            .Split(new [] {'\n' }, StringSplitOptions.RemoveEmptyEntries)
                                            .Select(x => Sooid.Decode(x));
                name = tplaylist.Title;
                description = tplaylist.Description;
                // Passing the current items lets tracks that already have a UI_Track be reused
                // instead of fetched again.
                items = await GetStreamingItemsAsync(trackstringsooids, playlist.Items.ToList(), backend.UniqueId);
                // Read-only state depends on the parsed playlist compared against the signed-in
                // user id of that service.
                readonly_playlist = tplaylist.GetIsReadOnly(_state.Tidal.UserId);
            }
            else if (file.Type == MediaFileType.ZalsabexQobuzPlaylist)
            {
                var tplaylist = Zalsabex.Qobuz.Playlist.Parse(JSON.JsonDecode(file.Tags.First("playlist")));
                var trackstringsooids = file.Tags.First("playlisttracks")
                                            .Split(new [] {'\n' }, StringSplitOptions.RemoveEmptyEntries)
                                            .Select(x => Sooid.Decode(x));
                name = tplaylist.Name;
                description = tplaylist.Description;
                items = await GetStreamingItemsAsync(trackstringsooids, playlist.Items.ToList(), backend.UniqueId);
                readonly_playlist = tplaylist.GetIsReadOnly(_state.Qobuz.UserId);
            }
            else if (file.Type == MediaFileType.ZalsabexKKBoxPlaylist)
            {
                var tplaylist = Zalsabex.KKBox.Playlist.Parse(JSON.JsonDecode(file.Tags.First("playlist")));
                var trackstringsooids = file.Tags.First("playlisttracks")
                                            .Split(new [] {'\n' }, StringSplitOptions.RemoveEmptyEntries)
                                            .Select(x => Sooid.Decode(x));
                name = tplaylist.Title;
                description = tplaylist.Description;
                items = await GetStreamingItemsAsync(trackstringsooids, playlist.Items.ToList(), backend.UniqueId);
                readonly_playlist = tplaylist.GetIsReadOnly(_state.KKBox.UserId);
            }
            else if (file.Type == MediaFileType.Playlist)
            {
                // Plain playlist files have no description and are always read-only.
                name = file.Tags.First("playlistname");
                description = null;
                items = GetFileKeyItems(file, backend.UniqueId).ToList();
                readonly_playlist = true;
            }
            else return;

            var itemsdidchange = false;
            // A different count is a change. With equal counts, each position is compared on
            // TrackId, FileKey and Track, so a pure reorder also counts as a change.
            if (items.Count != playlist.Items.Count) 
                itemsdidchange = true;
            else
            {
                for (var i = 0; i < items.Count; i++)
                {
                    // Track is compared with ==, so a Track that compares unequal under that
                    // operator counts as a change even when the ids match.
                    if (playlist.Items[i].TrackId == items[i].TrackId &&
                        playlist.Items[i].FileKey == items[i].FileKey &&
                        playlist.Items[i].Track == items[i].Track)
                        continue;
                    itemsdidchange = true;
                    break;
                }
            }

            Log.WriteDebug("[playlist] syncing playlist {0} from {1} with {2} items, itemsdidchange={3}",
                           name, backend.DisplayName, items.Count, itemsdidchange);

            // Each update method below is called only for a field that really differs, and
            // needs_change records whether any of them ran.
            var needs_change = false;
            // A file without "playlistmtime" gives null, which leaves the stored user modification
            // time untouched.
            if (usermtime != null && playlist.UserModificationTime != usermtime)
            {
                needs_change = true;
                playlist.UpdateUserModificationTime(_library.Env, usermtime);
            }
            if (playlist.Name != name)
            {
                needs_change = true;
                playlist.UpdateName(_library.Env, name);
            }
            if (playlist.Description != description)
            {
                needs_change = true;
                playlist.UpdateDescription(_library.Env, description);
            }
            if (itemsdidchange)
            {
                needs_change = true;
                // The whole item list is replaced, not patched position by position.
                playlist.SetItems(_library.Env, items);
            }
            if (playlist.IsReadOnly != readonly_playlist)
            {
                needs_change = true;
                playlist.UpdateIsReadOnly(_library.Env, readonly_playlist);
            }
            // Timestamps are touched only when something changed, so an identical file leaves the
            // playlist's timestamp as it was.
            if (needs_change)
            {
                playlist.SetStorageTimestamps(file.CreationTime, file.ModificationTime);
                playlist.SetTimestamp(null);
            }
          }
          catch (Exception ex)
          {
            Log.WriteWarning("[music/playlist/api] Failed to update playlist: " + ex);
          }
        }

        /// <summary>
        /// Returns the "playlistmtime" tag as UTC ticks (100 ns units), or null when the tag is
        /// absent. DateTime.Parse uses the current culture and throws on text it cannot read, which
        /// callers catch. ToUniversalTime treats values of Local or Unspecified kind as local time,
        /// so a value parsed without an offset is shifted by the machine's UTC offset.
        /// </summary>
        long? GetUserModificationTime(MediaFile file)
        {
            if (file.Tags.ContainsKey("playlistmtime"))
            {
                var mtime = DateTime.Parse(file.Tags.First("playlistmtime"));
                mtime = mtime.ToUniversalTime();
                return mtime.Ticks;
            }
            return null;
        }

        /// <summary>
        /// Creates a new playlist for a media file seen on a storage backend. Each known file type
        /// gets its own try block, so a parse or metadata failure is logged and creates nothing.
        /// File types not listed here are ignored.
        /// </summary>
        async void _CreateStorageBackendPlaylist(IStorageBackend backend, MediaFile file)
        {
            if (file.Type == MediaFileType.ZalsabexTidalPlaylist)
            {
                try
                {
                    var tplaylist = Zalsabex.Tidal.Playlist.Parse(JSON.JsonDecode(file.Tags.First("playlist")));
                    var trackstringsooids = file.Tags.First("playlisttracks")
                                                .Split(new [] {'\n' }, StringSplitOptions.RemoveEmptyEntries)
                                                .Select(x => Sooid.Decode(x));
                    var name = tplaylist.Title;
                    var description = tplaylist.Description;
                    // No existing items are passed, so metadata is fetched for every track id.
                    var items = await GetStreamingItemsAsync(trackstringsooids);
                    var playlist_folder_id = TidalFolderId;

                    // The file key becomes the playlist's storage key through TinySooid.Get, and
                    // the read-only flag depends on the service user id, as it does in
                    // UpdateStorageBackendPlaylist.
                    CreatePlaylist(
                        null,
                        _GetPlaylistType(file.Tags, backend.Type),
                        name,
                        description,
                        items,
                        backend.UniqueId,
                        TinySooid.Get(file.Key),
                        file.CreationTime,
                        file.ModificationTime,
                        GetUserModificationTime(file),
                        folderId: playlist_folder_id,
                        isReadOnly: tplaylist.GetIsReadOnly(_state.Tidal.UserId));
                }
                catch (Exception ex)
                {
                    Log.WriteWarning("[playlistcollection] Failed to create tidal playlist: " + ex);
                }
            }
            else if (file.Type == MediaFileType.ZalsabexQobuzPlaylist)
            {
                // Declared outside the try but assigned and used only inside it.
                Sooid playlist_folder_id;

                try
                {
                    var tplaylist = Zalsabex.Qobuz.Playlist.Parse(JSON.JsonDecode(file.Tags.First("playlist")));
                    var trackstringsooids = file.Tags.First("playlisttracks")
                                                .Split(new [] {'\n' }, StringSplitOptions.RemoveEmptyEntries)
                                                .Select(x => Sooid.Decode(x));
                    var name = tplaylist.Name;
                    var description = tplaylist.Description;
                    playlist_folder_id = QobuzFolderId;
                    var items = await GetStreamingItemsAsync(trackstringsooids);

                    CreatePlaylist(
                        null,
                        _GetPlaylistType(file.Tags, backend.Type),
                        name,
                        description,
                        items,
                        backend.UniqueId,
                        TinySooid.Get(file.Key),
                        file.CreationTime,
                        file.ModificationTime,
                        GetUserModificationTime(file),
                        folderId: playlist_folder_id,
                        isReadOnly: tplaylist.GetIsReadOnly(_state.Qobuz.UserId));
                }
                catch (Exception ex)
                {
                    Log.WriteWarning("[playlistcollection] Failed to create qobuz playlist: " + ex);
                }
            }
            else if (file.Type == MediaFileType.ZalsabexKKBoxPlaylist)
            {
                Sooid playlist_folder_id;

                try
                {
                    var tplaylist = Zalsabex.KKBox.Playlist.Parse(JSON.JsonDecode(file.Tags.First("playlist")));
                    var trackstringsooids = file.Tags.First("playlisttracks")
                                                .Split(new [] {'\n' }, StringSplitOptions.RemoveEmptyEntries)
                                                .Select(x => Sooid.Decode(x));
                    var name = tplaylist.Title;
                    var description = tplaylist.Description;
                    playlist_folder_id = KKBoxFolderId;
                    var items = await GetStreamingItemsAsync(trackstringsooids);

                    CreatePlaylist(
                        null,
                        _GetPlaylistType(file.Tags, backend.Type),
                        name,
                        description,
                        items,
                        backend.UniqueId,
                        TinySooid.Get(file.Key),
                        file.CreationTime,
                        file.ModificationTime,
                        GetUserModificationTime(file),
                        folderId: playlist_folder_id,
                        isReadOnly: tplaylist.GetIsReadOnly(_state.KKBox.UserId));
                }
                catch (Exception ex)
                {
                    Log.WriteWarning("[playlistcollection] Failed to create kkbox playlist: " + ex);
                }
            }
            else if (file.Type == MediaFileType.Playlist)
            {
                var playlist_type = _GetPlaylistType(file.Tags, backend.Type);
                // Plain playlist files go to ITunesFolderId when their type works out as Apple and
                // to ImportedFolderId otherwise.
                var playlist_folder_id = playlist_type == PlaylistType.Apple ? ITunesFolderId : ImportedFolderId;

                try
                {
                    // The item sequence is passed unenumerated, so decoding errors from
                    // GetFileKeyItems surface inside CreatePlaylist and reach the catch below.
                    CreatePlaylist(
                        null,
                        playlist_type,
                        file.Tags.First("playlistname"),
                        null,
                        GetFileKeyItems(file, backend.UniqueId),
                        backend.UniqueId,
                        TinySooid.Get(file.Key),
                        file.CreationTime,
                        file.ModificationTime,
                        GetUserModificationTime(file),
                        null,
                        null,
                        playlist_folder_id,
                        true);
                }
                catch (Exception ex)
                {
                    Log.WriteWarning("[playlistcollection] Failed to create readonly filekeylist playlist: " + ex);
                }
            }
        }

        /// <summary>
        /// Creates an empty playlist with a name and description, optionally inside a folder. The
        /// work runs through Post with a client context, and every outcome, including exceptions,
        /// reaches cb_result.
        /// </summary>
        public void CreatePlaylistFromParameters(
            PlaylistParameters parameters,
            ResultCallback<Api.Playlist> cb_result)
        {
            Post(clientcx =>
            {
                try
                {
                    // Resolve the folder if owner_id is provided
                    Folder folder = null;
                    // An OwnerId that names no folder fails the request before anything is
                    // created, while a null OwnerId creates the playlist with no folder.
                    if (parameters.OwnerId != null)
                    {
                        folder = _library.FolderCollection
                                        .GetByIdUnlocked(parameters.OwnerId.Value);
                        if (folder == null)
                        {
                            cb_result.Invoke(new Result<Api.Playlist>(Status.Failed));
                            return;
                        }
                    }

                    // Create a new CreatePlaylistParameters from the API parameters
                    var createParams = new CreatePlaylistParameters
                    {
                        Name = parameters.Name,
                        Description = parameters.Description
                    };

                    // Use the CreatePlaylist method to create the playlist
                    var playlist = _library.PlaylistCollection.CreatePlaylist(
                        clientcx,
                        null,
                        createParams,
                        folder
                    );

                    // Reached only after CreatePlaylist returns without throwing.
                    cb_result.Invoke(new Result<Api.Playlist>(playlist));
                }
                catch (Exception e)
                {
                    // The exception text goes back with the Failed status instead of being
                    // rethrown.
                    cb_result.Invoke(new Result<Api.Playlist>(Status.Failed, e.ToString()));
                }
            });
        }

        /// <summary>
        /// Creates a playlist on the streaming service implied by PlaylistFolderId, then inserts an
        /// item for it into the folder given by OwnerId. The service creates the media file, and
        /// failures it reports are passed straight to cb_result. Folder ids that map to no
        /// streaming service get NotImplemented.
        /// </summary>
        public void CreateStreamingServicePlaylist(
            PlaylistParameters parameters,
            ResultCallback<Api.Playlist> cb_result)
        {
            var playlist_type = FolderIdToPlaylistType(parameters.PlaylistFolderId);

            if (playlist_type == PlaylistType.TidalFolder)
            {
                _state.Tidal.CreateNewPlaylistMediaFile(parameters, existing_mediafile =>
                {
                    if (!existing_mediafile)
                    {
                        cb_result.Invoke(new Result<Api.Playlist>(existing_mediafile));
                        return;
                    }

                    var media_file = existing_mediafile.Value;

                    // The null-conditional operators turn a missing file or tag set into null,
                    // which the IsNullOrEmpty test below also covers.
                    var playlistId = media_file?.Tags?.First("playlistid");

                    if (!string.IsNullOrEmpty(playlistId))
                    {
                        var tidal_playlistitems = Zalsabex.Tidal.Playlist.Parse(JSON.JsonDecode(media_file.Tags.First("playlist")));

                        // Only this branch checks for album art first. When the check succeeds, it
                        // loads the art media file and then inserts; otherwise it answers with the
                        // playlist found under the media file key.
                        _state.Tidal.GetHiRezAlbumArtImageKey(
                            tidal_playlistitems.ImageId,
                            play_album_art =>
                            {
                                if (play_album_art)
                                    _state.Tidal.DB.GetMediaFile(MediaFileType.TidalPlaylistArt, tidal_playlistitems.ImageId, artfile =>
                                    {
                                        // The item references the service's playlist id, with the
                                        // other numeric fields left at zero.
                                        var item = new PlaylistItem(null, 0, tidal_playlistitems.Id, 0, 0, false);
                                        // Inserts at position 0 under OwnerId, which must have a
                                        // value here, and answers with the playlist found under
                                        // the new insert id.
                                        _InsertItems(parameters.OwnerId.Value, item, 0, media_file.Key, Enumerable.Empty<long>(), (insert_id, inserted) => cb_result.Invoke(new Result<Api.Playlist>(FindById(insert_id))));
                                    });
                                else cb_result.Invoke(new Result<Api.Playlist>(FindById(media_file.Key)));
                            });

                    }
                });
            }
            else if (playlist_type == PlaylistType.QobuzFolder)
            {
                _state.Qobuz.CreateNewPlaylistMediaFile(parameters, existing_mediafile =>
                {
                    if (!existing_mediafile)
                    {
                        cb_result.Invoke(new Result<Api.Playlist>(existing_mediafile));
                        return;
                    }

                    var media_file = existing_mediafile.Value;

                    var playlistId = media_file?.Tags?.First("playlistid");

                    if (!string.IsNullOrEmpty(playlistId))
                    {
                        var qobuz_playlistitems = Zalsabex.Qobuz.Playlist.Parse(JSON.JsonDecode(media_file.Tags.First("playlist")));
                        var item = new PlaylistItem(null, 0, qobuz_playlistitems.Id, 0, 0, false);

                        // Unlike the branch above, this one inserts straight away with no
                        // album-art step.
                        _InsertItems(parameters.OwnerId.Value, item, 0, media_file.Key, Enumerable.Empty<long>(), (insert_id, inserted) => cb_result.Invoke(new Result<Api.Playlist>(FindById(insert_id))));
                    }
                });
            }
            else if (playlist_type == PlaylistType.KKBoxFolder)
            {
                _state.KKBox.CreateNewPlaylistMediaFile(parameters, existing_mediafile =>
                {
                    if (!existing_mediafile)
                    {
                        cb_result.Invoke(new Result<Api.Playlist>(existing_mediafile));
                        return;
                    }

                    var media_file = existing_mediafile.Value;

                    var playlistId = media_file?.Tags?.First("playlistid");

                    if (!string.IsNullOrEmpty(playlistId))
                    {
                        var kkbox_playlistitems = Zalsabex.KKBox.Playlist.Parse(JSON.JsonDecode(media_file.Tags.First("playlist")));
                        var item = new PlaylistItem(null, 0, kkbox_playlistitems.Id, 0, 0, false);

                        _InsertItems(parameters.OwnerId.Value, item, 0, media_file.Key, Enumerable.Empty<long>(), (insert_id, inserted) => cb_result.Invoke(new Result<Api.Playlist>(FindById(insert_id))));
                    }
                });
            }
            else
            {
                // Folder ids outside the three service folders end here.
                Log.WriteWarning($"Playlist Type {playlist_type} not associated with a known streaming service");
                cb_result.Invoke(new Result<Api.Playlist>(Status.NotImplemented));
            }
        }

        /// <summary>
        /// Removes the given items by PlaylistItemId. Library playlists are left untouched and no
        /// work is posted.
        /// </summary>
        public void RemoveItems(Api.Playlist apiplaylist, IEnumerable<Api.PlaylistItem> items)
        {
            if (apiplaylist.Type == Api.PlaylistType.Library) return; // Not allowed
            Post(clientcx =>
            {
                var playlist = (Playlist)apiplaylist;
                var removed_item_ids = items.Select(x => x.PlaylistItemId).ToList();
                // Collected before RemoveItems runs, from every current item that has a TrackId.
                var removed_track_ids = playlist.Items
                                                .Where(x => x.TrackId != null)
                                                .Select(x => TinySooid.Get(x.TrackId.Value))
                                                .ToList();
                // The removed items are kept because their QueryIndex values are passed to the
                // sync queue below.
                var removed_items = playlist.RemoveItems(_library.Env, removed_item_ids);
                playlist.SetTimestamp(null);
                if (playlist.IsStreaming)
                {
                    // The queue receives the track ids collected above, the keys left afterwards
                    // (TrackId, falling back to FileKey, with items having neither skipped) and
                    // the query indexes of the removed items.
                    playlist.SyncQueue.QueueRemove(_library.State, removed_track_ids,
                        playlist.Items
                            .Select(x => x.TrackId ?? x.FileKey)
                            .Where(x => x != null)
                            .Select(x => TinySooid.Get(x.Value))
                            .ToList(), removed_items.Select(x => x.QueryIndex).ToList());
                }
                // Analytics are sent only for playlist types that PlaylistTypeToAnalytics maps to
                // a non-null value.
                var analytics = LibraryUtils.PlaylistTypeToAnalytics(playlist.Type);
                if (analytics != null)
                {
                    Zalsabex.Analytics.EventManager.Instance.Report(new Zalsabex.Analytics.Event
                    {
                        Type = "core.library.playlist.tracks_removed",
                        Properties = 
                        { 
                            { "playlist_name", playlist.Name }, 
                            { "playlist_type", analytics },
                            { "playlist_id", playlist.PlaylistId },
                            { "playlist_item_removed_count", removed_item_ids.Count },
                            { "playlist_item_count_after", playlist.ItemCount }
                        }
                    });
                }
            });
        }

        /// <summary>
        /// Entry point for finishing an insertion. An empty item list reports Success at once and
        /// changes nothing; otherwise the relative item is reduced to its id (null when there is no
        /// anchor) before translation and insertion.
        /// </summary>
        void _FinishInsert(
            Api.Playlist apiplaylist,
            IEnumerable<PlaylistItem> etoinsert,
            Api.InsertionPoint insertionpoint,
            Api.PlaylistItem relative_to_item,
            ResultCallback<Api.PlaylistInsertionResult> cb_result)
        {
            var toinsert = etoinsert.ToList();
            if (toinsert.Count == 0)
            {
                cb_result.Invoke(Status.Success);
                return;
            }

            var playlist = (Playlist)apiplaylist;

            long? relative_to_item_id = relative_to_item != null ? (long?)relative_to_item.PlaylistItemId : null;
            _TranslateTracksAndInsert(playlist, toinsert, insertionpoint, relative_to_item_id, cb_result);
        }

        /// <summary>
        /// Filters out invalid items, translates the rest into the playlist's metadata context when
        /// that context is not the generic one, reports counts to cb_result and then inserts. Being
        /// async void, it cannot be awaited, and its result reaches callers only through cb_result.
        /// </summary>
        async void _TranslateTracksAndInsert(
            Playlist playlist,
            IList<PlaylistItem> toinsert,
            Api.InsertionPoint insertionpoint,
            long? relative_to_item_id,
            ResultCallback<Api.PlaylistInsertionResult> cb_result)
        {
            var valid_playlistitems = toinsert.Where(x => x.IsValid).ToList();
            // A lazy query: the Count() in the log line and TranslatePlaylistItems each run it
            // again over valid_playlistitems, and items without a track id are left out.
            var roontrackids = valid_playlistitems
                .Select(x => x.Track.TryGetZalsabexTrackId())
                .Where(x => x != null)
                .Select(x => TinySooid.Get(x.Value));
            Log.WriteDebug($"[playlistcollection] toinsert count={toinsert.Count} valid_playlistitems count={valid_playlistitems.Count} roontrackids count={roontrackids.Count()}");

            // The context is looked up by the playlist type name in lower case, so an enum member
            // named X is looked up as "x".
            var keyname = playlist.Type.ToString().ToLowerInvariant();
            var context = _state.Metadata.GetContextByKeyName(keyname);

            IList<PlaylistItem> supported_playlistitems = valid_playlistitems;
            // For the generic context the valid items are inserted as they are, with no
            // translation.
            if (context != _state.Metadata.GenericContext)
            {
                var itemsresult = await TranslatePlaylistItems(roontrackids, context);
                if (itemsresult)
                {
                    supported_playlistitems = itemsresult.Value;
                }
                else
                {
                    // A failed translation reports only its status, and nothing is inserted.
                    cb_result.Invoke(itemsresult.Status);
                    return;
                }
            }

            Log.WriteDebug($"[playlistcollection] translated count to insert={supported_playlistitems.Count}");
            // The counts are taken after translation. For example, 10 valid items of which 7
            // translate give TotalTrackCount 10 and UntranslatedTrackCount 3.
            var insertionresult = new Api.PlaylistInsertionResult
            {
                TotalTrackCount = valid_playlistitems.Count,
                UntranslatedTrackCount = valid_playlistitems.Count - supported_playlistitems.Count
            };
            // The callback runs before the insert below, so the caller hears back before the
            // playlist has changed.
            cb_result.Invoke(insertionresult);

            var new_item_ids = playlist.InsertItems(_library.Env, insertionpoint, relative_to_item_id, supported_playlistitems);
            playlist.SetTimestamp(null);
            if (playlist.IsStreaming)
            {
                // The queue receives the new item ids, the full key list after insertion (TrackId,
                // falling back to FileKey) and the track ids of the inserted items.
                playlist.SyncQueue.QueueInsert(
                    _library.State, new_item_ids,
                    playlist.Items
                        .Select(x => x.TrackId ?? x.FileKey)
                        .Where(x => x != null)
                        .Select(x => TinySooid.Get(x.Value))
                        .ToList(),
                    supported_playlistitems
                        .Where(x => x.TrackId != null)
                        .Select(x => TinySooid.Get(x.TrackId.Value))
                        .ToList());
            }
            // The reported added count is toinsert.Count, which includes invalid and untranslated
            // items that were not inserted.
            var analytics = LibraryUtils.PlaylistTypeToAnalytics(playlist.Type);
            if (analytics != null)
            {
                Zalsabex.Analytics.EventManager.Instance.Report(new Zalsabex.Analytics.Event
                {
                    Type = "core.library.playlist.tracks_added",
                    Properties = 
                    { 
                        { "playlist_name", playlist.Name }, 
                        { "playlist_type", analytics },
                        { "playlist_id", playlist.PlaylistId },
                        { "playlist_item_added_count", toinsert.Count },
                        { "playlist_item_count_after", playlist.ItemCount }
                    }
                });
            }
        }
    }
}
