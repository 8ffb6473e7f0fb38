/*
 * Applies mobile-sync mutations to the local library, playlist manager and tag manager, each
 * handler taking one mutation record and translating its API-form ids (via SooidFromApi or
 * TinySooidFromApi) into library objects before calling the matching library operation. Marker
 * mutations set favorite/ban state or add and remove library items, and may then poll until added
 * items are imported and identified. Playlist and folder handlers branch on
 * SupportsPlaylistParameters: when it is true they use the manager's parameter-based calls, and
 * when it is false they either fall back to direct playlist updates or skip the mutation. Tag
 * handlers build an explicit-membership parameter set from the mutation's item list. Most library
 * calls take callbacks whose results are ignored, so several handlers return before the change is
 * confirmed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Linq;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Mobile;
using Zalsabex.Logging;

namespace Zalsabex.Broker.Music
{
	public partial class MobileSyncManager : IDisposable
	{
		/// <summary>
		/// Handles one marker mutation in two independent stages, favorite/ban and then library
		/// add/remove, followed by an optional wait. Since only one add can happen per call, the
		/// two waiting lists together hold at most one id.
		/// </summary>
		private async Task SyncMarkerMutation(MarkerMutation mutation, MarkerOperation op)
		{
			Log.WriteTrace($"    syncing marker mutation {op} {mutation.marker} {mutation.objectId}");
			
			// Filled only by the add-to-library branch and drained by the polling loop at the end
			// of this method.
			List<long> waitingForAddToLibraryTrackIds = new();
			List<long> waitingForAddToLibraryAlbumIds = new();

			Sooid? profileId = GetProfileId(mutation.profileId);
			Profile profile = GetProfile(mutation.profileId);

			// Favorites and bans are applied only when the mutation resolves to a profile id.
			if ((mutation.marker == "favorite" || mutation.marker == "banned") && profileId != null) {
				// Mapping: an Add on "favorite" gives Favorite and an Add on "banned" gives Ban. A
				// Remove on either marker gives None, so removing a favorite also clears a ban
				// state. Any other operation throws.
				FavoriteBanState state;
				if (mutation.marker == "favorite" && op == MarkerOperation.Add)
					state = FavoriteBanState.Favorite;
				else if (mutation.marker == "banned" && op == MarkerOperation.Add)
					state = FavoriteBanState.Ban;
				else if (op == MarkerOperation.Remove)
					state = FavoriteBanState.None;
				else
					throw new InvalidOperationException();
				switch (mutation.objectType)
				{
					// Each object type first looks in the library. It falls back to cached
					// streaming metadata only when the API supports global bans. If neither source
					// finds the object, the mutation is logged and dropped.
					case "album":
						AlbumLite? toFav = GetMutationLibraryAlbum(mutation.objectId);
						if (toFav is null && _library.LibraryApi.SupportsGlobalBans)
							toFav = _state.Metadata.GetCachedAlbumLite(
								mutation.objectId.TinySooidFromApi());
						if (toFav is not null) {
							_library.LibraryApi.FavoriteOrBan(profileId!.Value, toFav, state);
							break;
						}
						Log.WriteTrace("        album not found while syncing " + mutation.marker + ": " + mutation.objectId);
						break;
					case "track":
						TrackLite? toFav1 = GetMutationLibraryTrack(mutation.objectId);
						if (toFav1 is null && _library.LibraryApi.SupportsGlobalBans)
							toFav1 = _state.Metadata.GetCachedTrackLite(
								mutation.objectId.TinySooidFromApi());
						if (toFav1 is not null) {
							_library.LibraryApi.FavoriteOrBan(profileId!.Value, toFav1, state);
							break;
						}
						Log.WriteTrace("        track not found while syncing " + mutation.marker + ": " + mutation.objectId);
						break;
					case "artist":
						// Artist and composition ids are converted once up front because the same
						// id is used for both the library lookup and the cache fallback.
						long performerId = mutation.objectId.TinySooidFromApi();
						PerformerLite? toFav2 = _library.GetPerformerById(performerId, true, false);
						if (toFav2 is null && _library.LibraryApi.SupportsGlobalBans)
							toFav2 = _state.Metadata.GetCachedPerformerLite(performerId);
						if (toFav2 is not null) {
							_library.LibraryApi.FavoriteOrBan(profileId!.Value, toFav2, state);
							break;
						}
						Log.WriteTrace("        artist not found while syncing " + mutation.marker + ": " + mutation.objectId);
						break;
					case "composition":
						long workId = mutation.objectId.TinySooidFromApi();
						WorkLite? toFav3 = _library.GetWorkById(workId, true, false);
						if (toFav3 is null && _library.LibraryApi.SupportsGlobalBans)
							toFav3 = _state.Metadata.GetCachedWorkLite(workId);
						if (toFav3 is not null) {
							_library.LibraryApi.FavoriteOrBan(profileId!.Value, toFav3, state);
							break;
						}
						Log.WriteTrace("        work not found while syncing " + mutation.marker + ": " + mutation.objectId);
						break;
				}
			}

			// Only albums and tracks can be added to or removed from the library; any other object
			// type with the "library" marker is ignored.
			if (mutation.marker == "library") {
				if (mutation.objectType == "album" || mutation.objectType == "track") {
					long metadataId = mutation.objectId.TinySooidFromApi();

					if (op == MarkerOperation.Add) {
						Log.WriteInfo("        add-to-library for " + mutation.objectType + " " + mutation.objectId);
						// AddToLibrary is called without waiting for a result. Completion is
						// detected later by the polling loop, which looks the id up as an imported
						// album or track.
						_library.LibraryApi.AddToLibrary(profile, metadataId, "mobile_sync");
						if (mutation.objectType == "album")
							waitingForAddToLibraryAlbumIds.Add(metadataId);
						else if (mutation.objectType == "track")
							waitingForAddToLibraryTrackIds.Add(metadataId);
					} else if (op == MarkerOperation.Remove) {
						Log.WriteInfo("        remove-from-library for " + mutation.objectType + " " + mutation.objectId);
						// Bridges the two-step callback API (preview, then delete) into an
						// awaitable result. Every callback path sets the result exactly once: true
						// on a successful delete, false if either step fails.
						TaskCompletionSource<bool> tcs = new();
						_library.LibraryApi.PreviewDelete(new[] { mutation.objectId.TinySooidFromApi() }, (result) => {
							if (result.IsSuccess)
								_library.LibraryApi.Delete(result.Value, (result2) => {
									if (result2.IsSuccess) {
										Log.WriteWarning("            delete succeeded!");
										tcs.SetResult(true);
									} else {
										tcs.SetResult(false);
										Log.WriteWarning($"            delete failed(2): {result2}");
									}
								});
							else {
								tcs.SetResult(false);
								Log.WriteWarning($"            delete failed (1): {result}");
							}
						});
						// The short pause happens only after a successful delete. On failure the
						// method continues at once.
						if (await tcs.Task)
							await Task.Delay(TimeSpan.FromMilliseconds(50));
					}
				}
			}

			// Polls every 50 ms until each added id can be found as an imported item and is no
			// longer marked as identifying. It stops after about 10 seconds. Because each check
			// happens after the delay, the loop runs at most around 200 times before it gives up
			// with warnings.
			if ((waitingForAddToLibraryAlbumIds.Count + waitingForAddToLibraryTrackIds.Count) > 0) {
				Log.WriteTrace($"        waiting for add-to-library, {waitingForAddToLibraryAlbumIds.Count} albums, {waitingForAddToLibraryTrackIds.Count} tracks");
				Stopwatch sw = Stopwatch.StartNew();
				List<long> albumImportDonePendingIds, albumIdentifyDonePendingIds, trackImportDonePendingIds, trackIdentifyDonePendingIds;
				do {
					await Task.Delay(TimeSpan.FromMilliseconds(50));
					// Import pending means the lookup that passes true still returns null for the
					// service id.
					albumImportDonePendingIds = waitingForAddToLibraryAlbumIds.Where(id => _library.GetAlbumByServiceId(id, true) is null).ToList();
					albumIdentifyDonePendingIds = waitingForAddToLibraryAlbumIds.Where(id => {
						LibraryAlbum? x = _library.GetAlbumByServiceId(id, false);
						// Identification pending means the item exists and its album reports
						// IsIdentificationInProgress; an item not yet imported counts as not
						// identifying here.
						return x?.IsIdentificationInProgress ?? false;
					}).ToList();
					trackImportDonePendingIds = waitingForAddToLibraryTrackIds.Where(id => _library.GetTrackByServiceId(id, true) is null).ToList();
					trackIdentifyDonePendingIds = waitingForAddToLibraryTrackIds.Where(id => {
						LibraryTrack? x = _library.GetTrackByServiceId(id, false);
						return x?.Album.IsIdentificationInProgress ?? false;
					}).ToList();
					if ((trackImportDonePendingIds.Count + albumImportDonePendingIds.Count + albumIdentifyDonePendingIds.Count + trackIdentifyDonePendingIds.Count) == 0) {
						Log.WriteTrace($"        finished add-to-library in {sw.ElapsedMilliseconds}ms");
						// Returning here skips the warning block. This is safe only because the
						// wait is the last step of the method.
						return;
					}
				} while (sw.ElapsedMilliseconds <= 10000);
				// The pending lists from the last iteration explain the timeout. Nothing is
				// retried; the mutation is treated as handled.
				Log.WriteWarning($"        aborted add-to-library after {sw.ElapsedMilliseconds}ms:");
				if (albumImportDonePendingIds.Count > 0)
					Log.WriteWarning($"            still waiting for {albumImportDonePendingIds.Count} albums to be imported");
				if (albumIdentifyDonePendingIds.Count > 0)
					Log.WriteWarning($"            still waiting for {albumIdentifyDonePendingIds.Count} albums to be identified");
				if (trackImportDonePendingIds.Count > 0)
					Log.WriteWarning($"            still waiting for {trackImportDonePendingIds.Count} tracks to be imported");
				if (trackIdentifyDonePendingIds.Count > 0)
					Log.WriteWarning($"            still waiting for {trackIdentifyDonePendingIds.Count} tracks to be identified");
			}
		}

		/// <summary>
		/// An album that cannot be resolved in the library is skipped with no log. The rating is
		/// applied per profile.
		/// </summary>
		private void SyncAlbumRatingMutation(AlbumRatingMutation mutation)
		{
			Log.WriteTrace($"    syncing album rating mutation rating {mutation.rating} for {mutation.albumId}");
			Sooid profileId = GetProfileId(mutation.profileId)!.Value;
			LibraryAlbum? libraryAlbum = GetMutationLibraryAlbum(mutation.albumId);
			if (libraryAlbum is not null)
				_library.LibraryApi.SetProfileRating(profileId, libraryAlbum, mutation.rating);
		}

		/// <summary>
		/// Resolves mobile playlist entries to PlaylistItems in their original order, keeping each
		/// entry's playlistItemId when one is present. Entries not in the library are fetched
		/// together from streaming services in one bulk request and then read from the metadata
		/// cache. Any entry still missing is logged and left out. Example: for 3 entries where only
		/// the second cannot be found, the result holds the first and third, in that order.
		/// </summary>
		private async Task<IList<PlaylistItem>> GetPlaylistItemsAsync(EditPlaylistItem[] mitems)
		{
			// Indexed by input position so that items found in the second pass fall back into
			// their original slots.
			var results = new PlaylistItem?[mitems.Length];
			var unfound = new List<(int, long)>();

			for (int i = 0; i < mitems.Length; i++)
			{
				var x = mitems[i];
				var track = GetMutationTrack(x.trackId);
				if (track is not null)
				{
					results[i] = new PlaylistItem(_library.Env, track, x.playlistItemId is not null ? x.playlistItemId.SooidFromApi() : (Sooid?)null);
				}
				else
				{
					unfound.Add((i, x.trackId.TinySooidFromApi()));
				}
			}

			if (unfound.Count > 0)
			{
				// Try fetching missing tracks from streaming services in bulk
				if (_state.Metadata.StreamingContext.Collections.Count > 0)
				{
					// The HashSet removes duplicate track ids, so a track listed twice is fetched
					// once. Both positions are still filled from the cache afterwards.
					var ids = unfound.Select(x => TinySooid.Get(x.Item2)).ToHashSet();
					Log.WriteDebug($"[mobilesync] fetching {ids.Count} missing tracks from streaming services");
					// Only fills the metadata cache; the results are read back with
					// GetCachedTrackLite below.
					await _state.Metadata.GetTrackLitesAsync(ids, _state.Metadata.StreamingContext, null);
				}

				foreach (var (i, trackId) in unfound)
				{
					var track = _state.Metadata.GetCachedTrackLite(trackId);
					if (track is not null)
					{
						results[i] = new PlaylistItem(_library.Env, track, mitems[i].playlistItemId is not null ? mitems[i].playlistItemId.SooidFromApi() : (Sooid?)null);
					}
					else
					{
						Log.WriteWarning($"[mobilesync] track {trackId} ({TinySooid.Get(trackId)}) not found after streaming service fetch");
					}
				}
			}

			return results.Where(x => x is not null).ToList();
		}

		/// <summary>
		/// Creates a playlist either from parameters (name, profile, folder, focus filter),
		/// inserting the tracks afterwards, or by calling the older CreatePlaylist with resolved
		/// items. Either way it waits on the completion source before returning. The playlist id
		/// given by the mobile side is passed through when present, so later edits can find it by
		/// that id.
		/// </summary>
		private async Task SyncCreatePlaylistMutation(CreatePlaylistMutation mutation)
		{
			Log.WriteTrace($"    syncing create playlist mutation for '{mutation.name}', item count: {mutation.items.Length}");
			TaskCompletionSource<bool> tcs = new();
			PlaylistParameters playlistParameters = new PlaylistParameters() {
				PlaylistId = mutation.playlistId is null ? null : new(mutation.playlistId),
				Profile = GetProfile(mutation.profileId),
				Description = null, // not synced from mobile
				Name = mutation.name,
				PlaylistFolderId = mutation.parentId is null ? null : mutation.parentId.SooidFromApi(),
			};
			Playlist.ApplyFocusBlob(_library, playlistParameters, mutation.focusFilterBlob);
			// A lazy sequence of track ids; it is enumerated once for the log count and again by
			// InsertMedia.
			var itemids = mutation.items.Select(x => x.trackId.TinySooidFromApi());
			if (_library.PlaylistManager.SupportsPlaylistParameters) {
				_library.PlaylistManager.CreatePlaylistFromParameters(playlistParameters, (result) => {
					if (result.IsSuccess) {
						var playlist = result.Value;
						// A folder-type result gets no tracks inserted.
						if (playlist.Type != PlaylistType.LibraryFolder) {
							Log.WriteDebug("playlist created successfully, adding {0} items", itemids.Count());
							// Tracks go in at the beginning of the new, empty playlist. The
							// completion source is set to true whatever InsertMedia reports.
							_library.PlaylistManager.InsertMedia(playlist, itemids, InsertionPoint.Beginning, null, _ => {
								tcs.SetResult(true);
							});
						} else {
							tcs.SetResult(true);
						}
					} else {
						tcs.SetResult(false);
					}
				});
			} else {
				var profile = GetProfile(mutation.profileId);
				var type = _library.PlaylistManager.FolderIdToPlaylistType(mutation.parentId is null ? null : mutation.parentId.SooidFromApi());
				var name = mutation.name;
				// This path resolves items up front, including the streaming fetch, because
				// CreatePlaylist takes PlaylistItems rather than track ids.
				var items = await GetPlaylistItemsAsync(mutation.items);
				_library.PlaylistManager.CreatePlaylist(profile, type, name, null, items, null, null, null, null, null, null, mutation.playlistId is null ? null : new(mutation.playlistId), mutation.parentId is null ? null : mutation.parentId.SooidFromApi(), false, null, null);
				tcs.SetResult(true);
			}
			await tcs.Task;
		}

		/// <summary>
		/// Applies each field present in the edit (name, profile, items, parent) to an existing
		/// playlist. A playlist id that is not found is ignored. Changing the parent is applied
		/// only when parameter support is on, and the other fields use direct playlist updates when
		/// it is off.
		/// </summary>
		private async Task SyncEditPlaylistMutation(EditPlaylistMutation mutation)
		{
			Log.WriteTrace("    syncing edit playlist mutation for " + mutation.playlistId);
			bool improvements_enabled = _library.PlaylistManager.SupportsPlaylistParameters;
			// actually apply the change
			if (_library.PlaylistManager.TryGetPlaylist(mutation.playlistId.SooidFromApi(), out var playlist)) {
				bool hasChange = false;
				if (mutation.name != null) {
					if (improvements_enabled) {
						_library.PlaylistManager.Rename(playlist, mutation.name.newName, (_) => {});
					} else {
						playlist.UpdateName(_library.Env, mutation.name.newName, null);
					}
					hasChange = true;
				}
				if (mutation.profileId != null) {
					playlist.UpdateProfile(_library.Env, GetProfile(mutation.profileId.newProfileId), null);
					hasChange = true;
				}
				if (mutation.items != null) {
					// Both the old and the new lists are resolved, but only the parameter-based
					// replace uses the old list. The fallback simply overwrites the items with the
					// new list.
					var oldItems = await GetPlaylistItemsAsync(mutation.items.oldItems);
					var newItems = await GetPlaylistItemsAsync(mutation.items.newItems);
					if (improvements_enabled) {
						_library.PlaylistManager.ReplaceTracksForMobile(playlist, oldItems, newItems);
					} else {
						playlist.SetItems(_library.Env, newItems);
					}
					// The user-modification time is updated only for item changes, not for
					// renames, profile changes or moves.
					playlist.UpdateUserModificationTime(_library.Env, Eldelin.Broker.TimestampUtil.Get(), null);
					hasChange = true;
				}
				if (mutation.parentId != null && improvements_enabled) {
					Sooid newParentId = mutation.parentId.newParentId.SooidFromApi();
					_library.PlaylistManager.MovePlaylist(playlist, newParentId, (_) => {});
					hasChange = true;
				}
				if (hasChange) {
					playlist.SetTimestamp(null); // force recalc
				}
			}
		}

		/// <summary>
		/// Removes the playlist in two steps, InternalDelete on the playlist and then Delete on the
		/// manager, in that order. An id that is not found is skipped with no log.
		/// </summary>
		private void SyncDeletePlaylistMutation(DeletePlaylistMutation mutation)
		{
			Log.WriteTrace("    syncing delete playlist mutation for " + mutation.playlistId);
			Sooid playlistId = mutation.playlistId.SooidFromApi();
			// actually apply the change
			if (_library.PlaylistManager.TryGetPlaylist(playlistId, out var playlist)) {
				playlist.InternalDelete(_library.Env);
				_library.PlaylistManager.Delete(playlist, (_) => {});
			}
		}

		/// <summary>
		/// All three folder handlers do nothing when parameter support is off. They use the folder
		/// id supplied by the mobile side and ignore the callback results.
		/// </summary>
		private void SyncCreatePlaylistFolderMutation(CreatePlaylistFolderMutation mutation)
		{
			if (!_library.PlaylistManager.SupportsPlaylistParameters)
				return;
			Log.WriteTrace("    syncing create playlist mutation for '" + mutation.name + "'");
			_library.PlaylistManager.NewFolder(
				mutation.name,
				mutation.playlistFolderId.SooidFromApi(),
				mutation.parentId.SooidFromApi(),
				(result) => {});
		}

		private void SyncEditPlaylistFolderMutation(EditPlaylistFolderMutation mutation)
		{
			if (!_library.PlaylistManager.SupportsPlaylistParameters)
				return;
			Log.WriteTrace("    syncing edit playlist folder mutation for " + mutation.playlistFolderId);
			Sooid id = mutation.playlistFolderId.SooidFromApi();
			// actually apply the change
			if (mutation.name != null) {
				_library.PlaylistManager.RenameFolder(id, mutation.name.newName, (res) => {});
			}
			if (mutation.parentId != null) {
				_library.PlaylistManager.MoveFolder(id, mutation.parentId.newParentId.SooidFromApi(), (res) => {});
			}
		}

		private void SyncDeletePlaylistFolderMutation(DeletePlaylistFolderMutation mutation)
		{
			if (!_library.PlaylistManager.SupportsPlaylistParameters)
				return;
			Log.WriteTrace("    syncing delete playlist folder mutation for " + mutation.playlistFolderId);
			Sooid id = mutation.playlistFolderId.SooidFromApi();
			// actually apply the change
			_library.PlaylistManager.DeleteFolder(id, (result) => {});
		}

		/// <summary>
		/// Because this is async void, the caller cannot await it, and any exception, such as one
		/// from Guid.Parse, escapes the sync flow. The same applies to the ban-folder method. A
		/// mutation whose profile id does not resolve is skipped, as for favorite markers.
		/// </summary>
		private async void SyncFavoriteFolderMutation(FavoriteFolderMutation mutation)
		{
			if (!_library.LibraryApi.IsFolderBrowserSupported) {
				return;
			}
			Log.WriteTrace("    syncing favorite folder mutation for locationid=" + mutation.contentLocation.locationId + " relpath=" + mutation.contentLocation.relativePath);
			var profileId = GetProfileId(mutation.profileId);
			var res = await _library.LibraryApi.GetFolder(Guid.Parse(mutation.contentLocation.locationId), mutation.contentLocation.relativePath);
			if (!res.IsSuccess) {
				Log.WriteTrace("        folder not found while processing FavoriteFolderMutation");
				return;
			}
			var folder = res.Value;
			if (folder is LibraryFolder && profileId != null)
			{
				Log.WriteTrace("        folder found and processed");
				_library.LibraryApi.SetFolderFavoriteBanState(profileId!.Value, folder as LibraryFolder, (mutation.isFavorite ? FavoriteBanState.Favorite : FavoriteBanState.None));
			}
		}

		/// <summary>
		/// Mirrors the favorite-folder handler but sets Ban or None. Clearing a ban sets None,
		/// which also clears any favorite state on the folder.
		/// </summary>
		private async void SyncBanFolderMutation(BanFolderMutation mutation)
		{
			if (!_library.LibraryApi.IsFolderBrowserSupported) {
				return;
			}
			Log.WriteTrace("    syncing ban folder mutation for locationid=" + mutation.contentLocation.locationId + " relpath=" + mutation.contentLocation.relativePath);
			var profileId = GetProfileId(mutation.profileId);
			var res = await _library.LibraryApi.GetFolder(Guid.Parse(mutation.contentLocation.locationId), mutation.contentLocation.relativePath);
			if (!res.IsSuccess) {
				Log.WriteTrace("        folder not found while processing BanFolderMutation");
				return;
			}
			var folder = res.Value;
			if (folder is LibraryFolder && profileId != null)
			{
				Log.WriteTrace("        folder found and processed");
				_library.LibraryApi.SetFolderFavoriteBanState(profileId!.Value, folder as LibraryFolder, (mutation.isBanned ? FavoriteBanState.Ban : FavoriteBanState.None));
			}
		}

		/// <summary>
		/// Builds a parameter set that sets every Clear flag and lists the resolved items as
		/// additions, so the tag's explicit membership is replaced rather than merged. Items that
		/// cannot be resolved, and unknown object types, are skipped silently. An empty list gives
		/// only the Clear flags, with nothing added.
		/// </summary>
		private EditExplicitTagParameters GetEditExplicitTagParameters(IList<EditTagItem> items)
		{
			EditExplicitTagParameters tparams = new() {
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
						LibraryAlbum? album = GetMutationLibraryAlbum(item.objectId);
						if (album is null)
							break;
						tparams.AddAlbums.Add(album);
						break;
					}
					case "track": {
						LibraryTrack? track = GetMutationLibraryTrack(item.objectId);
						if (track is null)
							break;
						tparams.AddTracks.Add(track);
						break;
					}
					case "composition": {
						// Works and performers are looked up in the library only, with no
						// streaming-cache fallback as the marker handler has.
						LibraryWork? work = _library.GetWorkById(item.objectId.TinySooidFromApi(), false, false);
						if (work is null)
							break;
						tparams.AddWorks.Add(work);
						break;
					}
					case "artist": {
						LibraryPerformer? artist = _library.GetPerformerById(item.objectId.TinySooidFromApi(), false, false);
						if (artist is null)
							break;
						tparams.AddPerformers.Add(artist);
						break;
					}
					case "genre": {
						LibraryGenre? genre = _library.GetGenre(item.objectId);
						if (genre is null)
							break;
						tparams.AddGenres.Add(genre);
						break;
					}
					case "playlist": {
						if (!_library.PlaylistManager.TryGetPlaylist(item.objectId.SooidFromApi(), out var playlist))
							break;
						tparams.AddPlaylists.Add(playlist);
						break;
					}
					case "tag": {
						if (_library.TagManager.TryGetTag(item.objectId.SooidFromApi(), out var tag)) {
							tparams.AddTags.Add(tag);
						}
						break;
					}
				}
			}
			return tparams;
		}

		/// <summary>
		/// Creation and membership are two calls. If creation fails, the items are not applied and
		/// only a warning is logged. AllowDuplicateName lets a mobile tag share a name with an
		/// existing one.
		/// </summary>
		private void SyncCreateTagMutation(CreateTagMutation mutation)
		{
			Log.WriteTrace("    syncing create tag mutation for " + mutation.name);
			Profile profile = GetProfile(mutation.profileId);
			var mtag = _library.TagManager.Create(new() {
				Name = mutation.name,
				Profile = profile,
				TagId = mutation.tagId is null ? null : new Sooid(mutation.tagId),
				AllowDuplicateName = true,
			});
			if (mtag.IsSuccess) {
				var tag = mtag.Value.NewTag;
				var tparams = GetEditExplicitTagParameters(mutation.items);
				_library.TagManager.Edit(tag, new() { EditExplicitTag = tparams });
			} else {
				Log.WriteWarning($"error creating tag: {mtag}");
			}
		}

		/// <summary>
		/// Sends a single Edit. A field left null in the mutation becomes a null parameter: there
		/// is no rename when name is absent, and membership is left as is when no new items are
		/// given. A profile change whose new id is null sets ClearProfile.
		/// </summary>
		private void SyncEditTagMutation(EditTagMutation mutation)
		{
			Log.WriteTrace("    syncing edit tag mutation for " + mutation.tagId);
			Sooid tagId = mutation.tagId.SooidFromApi();
			// actually apply the change
			if (_library.TagManager.TryGetTag(tagId, out var tag)) {
				_library.TagManager.Edit(tag, new() {
					Name = mutation.name?.newName,
					AllowDuplicateName = true,
					ClearProfile = mutation.profileId != null && mutation.profileId.newProfileId == null,
					Profile = mutation.profileId != null ? GetProfile(mutation.profileId.newProfileId) : null,
					EditExplicitTag = mutation.items?.newItems is not null ? GetEditExplicitTagParameters(mutation.items.newItems) : null,
				});
			}
		}
	}
}
