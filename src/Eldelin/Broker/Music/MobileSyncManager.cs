/*
 * Applies changes made on a mobile client to the local music library: playlists, playlist folders,
 * tags, folder favorite and ban states, listen-later entries, play history and recents. Each Sync
 * method takes one mutation record, resolves its API ids into library objects and calls the
 * matching manager in `_library`. Ids that cannot be resolved are mostly logged or skipped, not
 * treated as errors, so one bad entry does not stop the rest of a mutation. Playlist and tag item
 * lists go through `GetPlaylistItemsAsync` or `GetEditExplicitTagParameters`, which may fall back
 * to `_state.Metadata` for tracks that only exist on streaming services. Many manager calls take
 * completion callbacks; only playlist creation waits for its callback, and the rest ignore the
 * result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Core.Util;
using Zalsabex.Mobile.Models;
using Zalsabex.Mobile.Types;
using Eldelin.Broker.Api;
using Eldelin.Broker.Mobile;
using Eldelin.Broker.Transport;
using Profile = Eldelin.Broker.Api.Profile;

namespace Eldelin.Broker.Music {
    public partial class MobileSyncManager : IDisposable {
        #region Playlist Items

        /// <summary>
        /// Turns mobile playlist entries into `PlaylistItem`s in their original order, in two
        /// passes. First it resolves each track locally; then it batch-fetches the misses from
        /// streaming services and retries them from the metadata cache. Entries still unresolved
        /// are dropped, so the result can be shorter than the input. Example: three entries where
        /// the middle one is found nowhere yield two items, the first and the third, still in that
        /// order.
        /// </summary>
        async Task<IList<PlaylistItem>> GetPlaylistItemsAsync(
            IList<EditPlaylistItem> mitems) {
            // Sized to the input so each slot lines up with its entry in `mitems`; the second pass
            // fills gaps by index, and empty slots stay null until the final filter.
            var results = new PlaylistItem[mitems.Count];
            // Each miss keeps its original index next to its numeric id, so a late-resolved track
            // lands back in its proper position.
            var unfound = new List<(int, long)>();
            for (var i = 0; i < mitems.Count; i++) {
                var item = mitems[i];
                var track = GetMutationTrack(item.trackId);
                if (track != null) {
                    results[i] = new PlaylistItem(_library.Env, track,
                        item.playlistItemId?.SooidFromApi());
                } else {
                    unfound.Add((i, item.trackId.TinySooidFromApi()));
                }
            }

            if (unfound.Count > 0) {
                // The remote fetch only runs when streaming collections exist; without them the
                // cache lookup below still runs and can hit tracks cached by earlier fetches.
                if (_state.Metadata.StreamingContext.Collections.Count > 0) {
                    // The set removes duplicates, so a track listed twice is requested once, while
                    // the loop below still fills both of its positions from the cache.
                    var ids = unfound.Select(x => TinySooid.Get(x.Item2)).ToHashSet();
                    Log.WriteDebug("[mobilesync] fetching {0} missing tracks from streaming services", ids.Count);
                    await _state.Metadata.GetTrackLitesAsync(ids,
                        _state.Metadata.StreamingContext);
                }
                // The fetch above is expected to leave its results in the cache that
                // `GetCachedTrackLite` reads, so lookups here go to the cache and not to the
                // fetch's return value.
                foreach (var (index, sooidLong) in unfound) {
                    var track = _state.Metadata.GetCachedTrackLite(sooidLong);
                    if (track != null) {
                        results[index] = new PlaylistItem(_library.Env, track,
                            mitems[index].playlistItemId?.SooidFromApi());
                    } else {
                        Log.WriteWarning("[mobilesync] track {0} ({1}) not found after streaming service fetch",
                            sooidLong, TinySooid.Get(sooidLong));
                    }
                }
            }

            // Compacts away entries that no pass could resolve; the order of the rest is
            // preserved.
            return results.Where(x => x != null).ToList();
        }

        #endregion

        #region Playlist Mutations

        /// <summary>
        /// Creates a playlist from a mobile mutation and returns only after creation, and item
        /// insertion where it applies, has finished. The client-supplied playlist id is reused when
        /// present, so later edit or delete mutations from the same client can find the playlist
        /// under that id.
        /// </summary>
        async Task SyncCreatePlaylistMutation(CreatePlaylistMutation mutation) {
            Log.WriteTrace("    syncing create playlist mutation for '{0}', item count: {1}",
                mutation.name, mutation.items.Count());

            // Bridges the callback-based manager API to `await`. Every branch below must set a
            // result exactly once, or the await at the end never completes.
            var tcs = new TaskCompletionSource<bool>();
            var playlistparams = new PlaylistParameters {
                PlaylistId = mutation.playlistId == null
                    ? (Sooid?)null
                    : new Sooid(mutation.playlistId),
                Profile = GetProfile(mutation.profileId),
                Description = null,
                Name = mutation.name,
                PlaylistFolderId = mutation.parentId?.SooidFromApi()
            };

            Playlist.ApplyFocusBlob(_library, playlistparams,
                mutation.focusFilterBlob);

            // A lazy query over the mutation's track ids. It is enumerated once for the log count
            // and again by `InsertMedia`. Unlike the other path, ids here are not resolved through
            // `GetPlaylistItemsAsync`.
            var itemids =
                mutation.items.Select(x => x.trackId.TinySooidFromApi());

            // Two creation paths: the parameter-based manager creates first and inserts tracks in
            // a callback, while the older API takes the resolved items and creates everything in
            // one synchronous call.
            if (_library.PlaylistManager.SupportsPlaylistParameters) {
                _library.PlaylistManager.CreatePlaylistFromParameters(
                    playlistparams, cbresult => {
                        if (cbresult.IsSuccess) {
                            var playlist = cbresult.Value;

                            // Mix playlists get no tracks inserted; they complete right after
                            // creation.
                            if (playlist.Type != PlaylistType.Mix) {
                                Log.WriteDebug(
                                    "playlist created successfully, adding {0} items",
                                    itemids.Count());

                                // Tracks go to the end of the new, empty playlist. Completion is
                                // signalled whatever the insert result is.
                                _library.PlaylistManager.InsertMedia(playlist,
                                    itemids, InsertionPoint.End, null,
                                    reResult => { tcs.SetResult(true); });
                            } else {
                                tcs.SetResult(true);
                            }
                        } else {
                            // A failed creation still completes the task; false is the only sign
                            // of failure.
                            tcs.SetResult(false);
                        }
                    });
            } else {
                // The playlist type comes from the parent folder id. Items are resolved first,
                // which may wait on a streaming fetch before the playlist is created.
                var playlist = _library.PlaylistManager.CreatePlaylist(
                    GetProfile(mutation.profileId),
                    _library.PlaylistManager.FolderIdToPlaylistType(
                        mutation.parentId?.SooidFromApi()), mutation.name, null,
                    await GetPlaylistItemsAsync(mutation.items), null, null,
                    null, null, null, null, mutation.playlistId == null
                        ? (Sooid?)null
                        : new Sooid(mutation.playlistId),
                    mutation.parentId?.SooidFromApi());
                tcs.SetResult(true);
            }

            await tcs.Task;
        }

        /// <summary>
        /// Applies each non-null part of an edit (name, profile, items, parent folder) to an
        /// existing playlist. Nothing happens if the playlist id is unknown. Any applied part marks
        /// the playlist's timestamp afterwards.
        /// </summary>
        async Task SyncEditPlaylistMutation(EditPlaylistMutation mutation) {
            Log.WriteTrace("    syncing edit playlist mutation for " +
                           mutation.playlistId);

            // Chooses between the parameter-based manager calls and the older direct playlist
            // updates for each part below.
            var improvements_enabled =
                _library.PlaylistManager.SupportsPlaylistParameters;

            if (_library.PlaylistManager.TryGetPlaylist(
                    mutation.playlistId.SooidFromApi(), out var playlist)) {
                var anyChange = false;
                if (mutation.name != null) {
                    if (improvements_enabled) {
                        _library.PlaylistManager.Rename(playlist,
                            mutation.name.newName, res => {
                                // result gets ignored here
                            });
                    } else {
                        // The older path renames the playlist object directly rather than through
                        // the manager.
                        playlist.UpdateName(_library.Env,
                            mutation.name.newName);
                    }
                    anyChange = true;
                }

                if (mutation.profileId != null) {
                    playlist.UpdateProfile(_library.Env,
                        GetProfile(mutation.profileId.newProfileId));
                    anyChange = true;
                }

                // Both old and new item lists are resolved, because the parameter-based path
                // replaces tracks by comparing them; the older path just overwrites the list with
                // the new items.
                if (mutation.items != null) {
                    var oldItems =
                        await GetPlaylistItemsAsync(mutation.items.oldItems);
                    var newItems =
                        await GetPlaylistItemsAsync(mutation.items.newItems);
                    if (improvements_enabled) {
                        _library.PlaylistManager.ReplaceTracksForMobile(playlist,
                            oldItems, newItems);
                    } else {
                        playlist.SetItems(_library.Env, newItems);
                    }

                    playlist.UpdateUserModificationTime(_library.Env,
                        TimestampUtil.Get()); // The timestamp provided in the mutation is unreliable due to sorting algorithms.
                    anyChange = true;
                }

                // A move is only applied with the parameter-based manager. On the older path a
                // mutation that carries only a parent change sets no flag, so no timestamp is
                // marked.
                if (mutation.parentId != null && improvements_enabled) {
                    var idNewParentFolder = mutation.parentId.newParentId.SooidFromApi();
                    _library.PlaylistManager.MovePlaylist(playlist, idNewParentFolder, res => {
                        // result gets ignored here
                    });
                    anyChange = true;
                }

                // Ensure that playlist modification time gets updated on the server for any change.
                if (anyChange) {
                    playlist.SetTimestamp();
                }
            }
        }

        /// <summary>
        /// Deletes a playlist by its API id; an unknown id is a no-op. The playlist object is
        /// deleted first, then the manager is told to delete it, and the completion result is
        /// ignored.
        /// </summary>
        void SyncDeletePlaylistMutation(DeletePlaylistMutation mutation) {
            Log.WriteTrace("    syncing delete playlist mutation for " +
                           mutation.playlistId);
            var playlistid = mutation.playlistId.SooidFromApi();
            if (_library.PlaylistManager.TryGetPlaylist(playlistid,
                    out var playlist)) {
                playlist.InternalDelete(_library.Env);
                _library.PlaylistManager.Delete(playlist, res => {  });
            }
        }

        #endregion

        #region Playlist Folder Mutations

        /// <summary>
        /// Folder mutations need the parameter-based playlist manager; without it every folder
        /// create, edit and delete returns silently without logging.
        /// </summary>
        void SyncCreatePlaylistFolderMutation(
            CreatePlaylistFolderMutation mutation) {
            if (!_library.PlaylistManager.SupportsPlaylistParameters) {
                return;
            }
            Log.WriteTrace("    syncing create playlist mutation for '" +
                           mutation.name + "'");
            _library.PlaylistManager.NewFolder(mutation.name,
                mutation.playlistFolderId.SooidFromApi(), // The actual idea for the folder (the client has generated this particular id)
                mutation.parentId.SooidFromApi(),
                result => { // Completion method has to be provided even if it does nothing.
                    // currently we're not doing anything with the result
                });
        }

        /// <summary>
        /// Rename and move are independent: a mutation carrying both issues both calls, each with
        /// its result ignored, and they are not awaited, so their order of completion is not
        /// guaranteed here.
        /// </summary>
        void SyncEditPlaylistFolderMutation(
            EditPlaylistFolderMutation mutation) {
            if (!_library.PlaylistManager.SupportsPlaylistParameters) {
                return;
            }
            Log.WriteTrace("    syncing edit playlist folder mutation for " +
                           mutation.playlistFolderId);
            var sooid = mutation.playlistFolderId.SooidFromApi();
            if (mutation.name != null) {
                _library.PlaylistManager.RenameFolder(sooid,
                    mutation.name.newName, res => {
                        // result gets ignored here
                    });
            }

            if (mutation.parentId != null) {
                _library.PlaylistManager.MoveFolder(sooid,
                    mutation.parentId.newParentId.SooidFromApi(), res => {
                        // result gets ignored here
                    });
            }
        }

        /// <summary>
        /// Deletes a folder by its API id without checking first that the folder exists; whatever
        /// the manager reports is ignored.
        /// </summary>
        void SyncDeletePlaylistFolderMutation(
            DeletePlaylistFolderMutation mutation) {
            if (!_library.PlaylistManager.SupportsPlaylistParameters) {
                return;
            }
            Log.WriteTrace("    syncing delete playlist folder mutation for " +
                           mutation.playlistFolderId);
            var sooid = mutation.playlistFolderId.SooidFromApi();
            _library.PlaylistManager.DeleteFolder(sooid, result => { });
        }

        #endregion

        #region Other Mutations

        /// <summary>
        /// `async void`, so the caller cannot await it; everything after the `GetFolder` await runs
        /// after the caller has already moved on. `Guid.Parse` throws a `FormatException` if the
        /// location id is not a GUID.
        /// </summary>
        async void SyncFavoriteFolderMutation(FavoriteFolderMutation mutation) {
            if (!_library.LibraryApi.IsFolderBrowserSupported) {
                return;
            }
            Log.WriteTrace("    syncing favorite folder mutation for locationid=" +
                           mutation.contentLocation.locationId + " relpath=" +
                           mutation.contentLocation.relativePath);

            var profileid = GetProfileId(mutation.profileId);

            var folderres = await _library.LibraryApi.GetFolder(
                Guid.Parse(mutation.contentLocation.locationId),
                mutation.contentLocation.relativePath);
            if (!folderres.IsSuccess) {
                Log.WriteTrace("        folder not found while processing " +
                               "FavoriteFolderMutation");
                return;
            }

            var folder = folderres.Value;

            // Only library folders can carry a favorite state; any other folder kind is dropped
            // without a log line.
            if (!(folder is LibraryFolder)) return;
            
            Log.WriteTrace("        folder found and processed");

            // A false `isFavorite` sets the state to None, clearing both favorite and ban, not
            // only the favorite flag.
            _library.LibraryApi.SetFolderFavoriteBanState(profileid.Value,
                folder as LibraryFolder,
                mutation.isFavorite ? FavoriteBanState.Favorite : FavoriteBanState.None);
        }

        /// <summary>
        /// Mirrors the favorite handler with the ban state. Because both write the same
        /// favorite/ban field, a folder cannot be favorite and banned at once, and the last
        /// mutation applied wins.
        /// </summary>
        async void SyncBanFolderMutation(BanFolderMutation mutation) {
            if (!_library.LibraryApi.IsFolderBrowserSupported) {
                return;
            }
            Log.WriteTrace("    syncing ban folder mutation for locationid=" +
                           mutation.contentLocation.locationId + " relpath=" +
                           mutation.contentLocation.relativePath);

            var profileid = GetProfileId(mutation.profileId);

            var folderres = await _library.LibraryApi.GetFolder(
                Guid.Parse(mutation.contentLocation.locationId),
                mutation.contentLocation.relativePath);
            if (!folderres.IsSuccess) {
                Log.WriteTrace("        folder not found while processing " +
                               "BanFolderMutation");
                return;
            }

            var folder = folderres.Value;

            if (!(folder is LibraryFolder)) return;

            Log.WriteTrace("        folder found and processed");

            // Unbanning sets None, which also clears any favorite state the folder had.
            _library.LibraryApi.SetFolderFavoriteBanState(profileid.Value,
                folder as LibraryFolder,
                mutation.isBanned ? FavoriteBanState.Ban : FavoriteBanState.None);
        }

        /// <summary>
        /// Builds a full replacement of a tag's membership: every Clear flag is set, so after the
        /// edit the tag holds exactly the objects resolved here. Ids that resolve to nothing, and
        /// object types not listed below, are skipped silently. Example: an album that resolves, a
        /// track that does not, and an unknown type "folder" produce a tag containing only that
        /// album.
        /// </summary>
        EditExplicitTagParameters GetEditExplicitTagParameters(
            IList<EditTagItem> items) {
            var eetp = new EditExplicitTagParameters() { // Clear all members of this explicit tag so that we start from scratch
                ClearAlbums = true,
                ClearWorks = true,
                ClearTracks = true,
                ClearPerformers = true,
                ClearComposers = true,
                ClearGenres = true,
                ClearPlaylists = true,
                ClearTags = true
            };
            foreach (var item in items) {
                switch (item.objectType) {
                    case "album": {
                        var album = GetMutationLibraryAlbum(item.objectId);
                        if (album == null) {
                            break;
                        }
                        eetp.AddAlbums.Add(album);
                        break;
                    }
                    case "track": {
                        var track = GetMutationLibraryTrack(item.objectId);
                        if (track == null) {
                            break;
                        }
                        eetp.AddTracks.Add(track);
                        break;
                    }
                    case "composition": {
                        // Works and performers are looked up by their numeric id, with both flag
                        // arguments false.
                        var work =
                            _library.GetWorkById(item.objectId.TinySooidFromApi(),
                                false, false);
                        if (work == null) {
                            break;
                        }
                        eetp.AddWorks.Add(work);
                        break;
                    }
                    case "artist": {
                        var performer =
                            _library.GetPerformerById(item.objectId.TinySooidFromApi(),
                                false, false);
                        if (performer == null) {
                            break;
                        }
                        eetp.AddPerformers.Add(performer);
                        break;
                    }
                    case "genre": {
                        // Genres are looked up by the raw API string rather than a converted id.
                        var genre =_library.GetGenre(item.objectId);
                        if (genre == null) {
                            break;
                        }
                        eetp.AddGenres.Add(genre);
                        break;
                    }
                    case "playlist": {
                        if (!_library.PlaylistManager.TryGetPlaylist(
                                item.objectId.SooidFromApi(), out var playlist)) {
                            break;
                        }
                        eetp.AddPlaylists.Add(playlist);
                        break;
                    }

                    case "tag": {
                        if (_library.TagManager.TryGetTag(
                                item.objectId.SooidFromApi(), out var tag)) {
                            eetp.AddTags.Add(tag);
                        }
                        break;
                    }
                }
            }

            return eetp;
        }

        /// <summary>
        /// Creates a tag with the client's id when one is given, then sets its members in a second
        /// call using the full-replacement parameters. Duplicate names are allowed, so two tags can
        /// share a name. On failure the items are not applied and only a warning is logged.
        /// </summary>
        void SyncCreateTagMutation(CreateTagMutation mutation) {
            Log.WriteTrace("    syncing create tag mutation for " + mutation.name);

            var profile = GetProfile(mutation.profileId);
            var result =
                _library.TagManager.Create(new CreateTagParameters {
                    Name = mutation.name,
                    Profile = profile,
                    TagId = mutation.tagId == null
                        ? (Sooid?)null
                        : new Sooid(mutation.tagId),
                    AllowDuplicateName = true
                });

            if (result.IsSuccess) {
                var tag = result.Value.NewTag;
                var editExplicitTagParameters =
                    GetEditExplicitTagParameters(mutation.items);
                _library.TagManager.Edit(tag,
                    new EditTagParameters {
                        EditExplicitTag = editExplicitTagParameters
                    });
            } else {
                Log.WriteWarning($"error creating tag: {result}");
            }
        }

        /// <summary>
        /// Edits an existing tag, with null fields meaning no change. A profile wrapper whose new
        /// id is null clears the profile, an absent wrapper leaves it untouched, and membership is
        /// only replaced when new items are sent. An unknown tag id is ignored.
        /// </summary>
        void SyncEditTagMutation(EditTagMutation mutation) {
            Log.WriteTrace("    syncing edit tag mutation for " + mutation.tagId);

            var tagid = mutation.tagId.SooidFromApi();
            if (_library.TagManager.TryGetTag(tagid, out var tag)) {
                _library.TagManager.Edit(tag, new EditTagParameters {
                    Name = mutation.name?.newName,
                    AllowDuplicateName = true,
                    ClearProfile = mutation.profileId != null &&
                                   mutation.profileId.newProfileId == null,
                    Profile = mutation.profileId != null
                        ? GetProfile(mutation.profileId.newProfileId)
                        : null,
                    EditExplicitTag = mutation.items?.newItems != null
                        ? GetEditExplicitTagParameters(mutation.items.newItems)
                        : null
                });
            }
        }

        /// <summary>
        /// Any mutation type other than "addListenLaterItem" is treated as a clear. The timestamp
        /// keeps its offset on parsing and is then converted to UTC, so a time with a +02:00 offset
        /// is stored two hours earlier. If no timestamp is sent, null is passed.
        /// </summary>
        void SyncListenLaterItemMutation(ListenLaterMutation mutation) {
            var state = mutation.mutationType == "addListenLaterItem"
                ? ListenLaterState.AddToListenLater
                : ListenLaterState.ClearListenLater;
            var timestamp = mutation.timestamp == null
                ? (DateTime?)null
                : DateTimeOffset.Parse(mutation.timestamp).UtcDateTime;
            var profile = GetProfile(mutation.profileId);
            // Unlike the other handlers, listen-later checks that the profile resolves and stops
            // with a warning if it does not.
            if (profile == null) {
                Log.WriteWarning(
                    "   profileid not found while syncing listen later item: " +
                    mutation.profileId);
                return;
            }

            switch (mutation.objectType) {
                case "album": {
                    // An album that is not in the library is looked up in the metadata cache, so
                    // streaming-only albums can still be marked; it is only skipped if neither
                    // source has it.
                    var album = GetMutationLibraryAlbum(mutation.objectId);
                    if (album == null) {
                        album = _state.Metadata.GetCachedAlbumLite(
                            mutation.objectId.TinySooidFromApi());
                    }
                    if (album != null) {
                        _library.LibraryApi.SetListenLaterState(profile.ProfileId,
                            album, state, timestamp, true);
                    } else {
                        Log.WriteTrace(
                            "        album not found while syncing " +
                            mutation.mutationType + ": " + mutation.objectId);
                    }
                    break;
                }
                case "track": {
                    // Tracks fall back to the metadata cache the same way albums do.
                    var track = GetMutationLibraryTrack(mutation.objectId);
                    if (track == null) {
                        track = _state.Metadata.GetCachedTrackLite(
                            mutation.objectId.TinySooidFromApi());
                    }
                    if (track != null) {
                        _library.LibraryApi.SetListenLaterState(profile.ProfileId,
                            track, state, timestamp, true);
                    } else {
                        Log.WriteTrace(
                            "        track not found while syncing " +
                            mutation.mutationType + ": " + mutation.objectId);
                    }
                    break;
                }
                case "artist": {
                    var sooidlong = mutation.objectId.TinySooidFromApi();
                    // The streaming performer overlay (Tidal, Qobuz, KKBOX) makes
                    // GetPerformerById return a PerformerLite that isn't persisted
                    // to the leveldb work table, which raises KeyNotFoundException in
                    // PerformerLite.LoadWorks during GetListenLaterState. Use
                    // IncludeStreaming:false to stay in-library, then fall back to
                    // the metadata cache for anything still not resolvable.
                    var performer =
                        _library.GetPerformerById(sooidlong, true, false);
                    if (performer == null) {
                        performer =
                            _state.Metadata.GetCachedPerformerLite(sooidlong);
                    }
                    if (performer != null) {
                        _library.LibraryApi.SetListenLaterState(profile.ProfileId,
                            performer, state, timestamp, true);
                    } else {
                        Log.WriteTrace(
                            "        artist not found while syncing " +
                            mutation.mutationType + ": " + mutation.objectId);
                    }
                    break;
                }
                default:
                    Log.WriteWarning("Got unrecognized item type for ListenLaterMutation: " + mutation.objectType);
                    break;
            }
        }

        /// <summary>
        /// Records one mobile play. It builds a `Play` record, stores it locally if the play was
        /// long enough, queues Last.fm and ListenBrainz scrobbles, each by its own threshold, and
        /// reports playback telemetry when the timing fields are present. An unknown track stops
        /// all of this with a warning.
        /// </summary>
        void SyncPlayHistoryMutation(PlayHistoryMutation mutation) {
            var profileid = GetProfileId(mutation.profileId).Value;
            var timestamp = DateTimeOffset.Parse(mutation.timestamp).UtcDateTime;
            var trackId = mutation.trackId.TinySooidFromApi();
            Log.WriteTrace($"    syncing play history mutation for {profileid}: trackId={trackId}, ts={timestamp}");

            var track = GetMutationTrack(mutation.trackId);
            if (track == null) {
                Log.WriteWarning($"        track id {trackId} ({TinySooid.Get(trackId)}) not found while processing PlayHistoryMutation");
                return;
            }

            long? contentId = null;
            long? libraryId = null;
            long? metadataId = null;
            byte[] signature = null;

            // Library tracks supply separate content, library and edition ids plus an optional
            // file signature; other tracks reuse their track id as both content and metadata id
            // and have no library id or signature.
            if (track is LibraryTrack libraryTrack) {
                contentId = libraryTrack.ServiceTrackId;
                libraryId = libraryTrack.TrackId;
                metadataId = libraryTrack.EditionId;
                var trackSignature = libraryTrack.Signature;
                signature = trackSignature == null
                    ? null
                    : trackSignature.Value.ToByteArray();
            } else {
                contentId = track.TrackId;
                metadataId = track.TrackId;
            }

            // The play source comes from `playedHow`: "radio" and "mix" each set one flag, and any
            // other value leaves both false.
            var play = new Play() {
                ProfileId = profileid.GuidData,
                Seconds = mutation.playedSeconds,
                Time = timestamp,
                BrokerId = _state.BrokerId,
                MediaId = track.TrackId,
                MetadataId = metadataId,
                ContentId = contentId,
                LibraryId = libraryId,
                FileSignature = signature,
                IsFromSwim = mutation.playedHow == "radio",
                IsFromMix = mutation.playedHow == "mix",
                IsFromMobile = true
            };

            var playedSeconds = mutation.playedSeconds;
            // A missing length counts as zero, which `pct` below guards against. Example: 60
            // seconds played of 240 gives 25.
            var lengthSeconds = mutation.lengthSeconds ?? 0;
            var title = track.Title ?? "(unknown)";
            var pct = lengthSeconds > 0 ? playedSeconds * 100 / lengthSeconds : 0;

            // The local decision uses the length sent by the mobile client, while the two
            // scrobblers below use the track's own `LengthSeconds`, so they can decide differently
            // for the same play; the log lines always print the client's length.
            if (PlayRecording.ShouldRecordPlay(lengthSeconds, playedSeconds)) {
                _library.RecordPlay(Sooid.Empty, play);
                Log.WriteInfo($"[scrobble] recorded (Zalsabex) {playedSeconds}s/{lengthSeconds}s ({pct}%) \"{title}\"");
            } else {
                Log.WriteInfo($"[scrobble] skipped (Zalsabex) {playedSeconds}s/{lengthSeconds}s ({pct}%) \"{title}\"");
            }

            if (LastFmScrobbler.ShouldScrobble(track.LengthSeconds, mutation.playedSeconds)) {
                LastFmScrobbler.Enqueue((GetProfile(mutation.profileId), track, timestamp));
                Log.WriteInfo($"[scrobble] enqueued (Last.fm) {playedSeconds}s/{lengthSeconds}s ({pct}%) \"{title}\"");
            } else {
                Log.WriteInfo($"[scrobble] skipped (Last.fm) {playedSeconds}s/{lengthSeconds}s ({pct}%) \"{title}\"");
            }

            if (ListenBrainzScrobbler.ShouldScrobble(track.LengthSeconds, mutation.playedSeconds)) {
                ListenBrainzScrobbler.Enqueue((GetProfile(mutation.profileId), track, timestamp));
                Log.WriteInfo($"[scrobble] enqueued (ListenBrainz) {playedSeconds}s/{lengthSeconds}s ({pct}%) \"{title}\"");
            } else {
                Log.WriteInfo($"[scrobble] skipped (ListenBrainz) {playedSeconds}s/{lengthSeconds}s ({pct}%) \"{title}\"");
            }

            // Telemetry is sent only when format, start and end are all present; missing ranges
            // become an empty list, and each range's bounds are cast to int.
            if (mutation.format != null && mutation.startedAt != null &&
                mutation.endedAt != null) {
                var telemetryData = new ARCTelemetryData {
                    TrackId = trackId,
                    ProfileId = profileid,
                    Format = mutation.format,
                    StartedAt = DateTimeOffset
                        .Parse(mutation.startedAt)
                        .UtcDateTime,
                    EndedAt = DateTimeOffset
                        .Parse(mutation.endedAt)
                        .UtcDateTime,
                    Duration = mutation.playedSeconds,
                    Ranges = mutation.ranges?
                                 .Select(r => new ARCTelemetryRange {
                                     Start = (int)r.start,
                                     End = (int)r.end
                                 })
                                 .ToList() ?? []
                };

                // A failed report is only logged; it does not affect the recorded play.
                _state.ARCTelemetryReporter.ReportTelemetry(telemetryData,
                    result => {
                        if (!result.IsSuccess) {
                            Log.WriteWarning(
                                $"Failed to report ARC telemetry for track {trackId}: {result.Status}");
                        }
                    });
            }
        }

        /// <summary>
        /// Deletes one recent entry. Only ids that parse as Play-type Sooids are deleted; any other
        /// id is ignored silently. `Parse` on the timestamp throws if the text is not a valid date.
        /// </summary>
        void SyncDeleteRecentMutation(DeleteRecentMutation mutation) {
            var profileid = GetProfileId(mutation.profileId).Value;
            var timestamp =
                DateTimeOffset.Parse(mutation.timestamp).UtcDateTime;
            Log.WriteTrace("        syncing delete recent " + mutation.recentId);
            if (Sooid.TryParse(mutation.recentId, out var sooid) && sooid.Type == (byte)SooidType.Play) {
                _library.DeleteRecents(profileid.GuidData, new long[] {sooid.LongData});
            }
        }

        #endregion
    }
}
