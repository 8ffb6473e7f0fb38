/*
 * Edits the playlists and playlist folders held by PlaylistManagerV2. Playlist edits cover
 * reordering items, stream settings, description, cover image, profile, name, deletion and
 * per-profile hit counts. Folder edits cover creating, moving, renaming and deleting folders and
 * moving playlists between them. Most public methods do their work inside a Post callback and send
 * the result back to the caller through clientcx.Post. The shared _playlists, _playlistfolders and
 * _allplaylistfolders collections are read and changed there. Changes are written through
 * _library.Env or PlaylistDb, most edits end with SetTimestamp, and several report analytics
 * events when the playlist type maps to an analytics name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Zalsabex.Analytics;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Zalsabex.Http;
using Zalsabex.ServiceProxies.MelveTro;

using Base;

using WebHeaderCollection = System.Net.WebHeaderCollection;

using MessagePack;

using Zalsabex;
using Zalsabex.ServiceProxies.MetadataService2;
using Eldelin.Broker.Music;
using ManualPlaylistParameters = Zalsabex.Broker.Api.PlaylistParameters;


namespace Zalsabex.Broker.Music
{
	public partial class PlaylistManagerV2 : SharedObject<PlaylistManagerV2, MediaThread>, Playlists, IPlaylistManager
	{
		#region service/playlist

		public void MoveItem(Zalsabex.Broker.Api.Playlist apiplaylist, Zalsabex.Broker.Api.PlaylistItem item, InsertionPoint insertionpoint, Zalsabex.Broker.Api.PlaylistItem relative_to_item, Base.ResultCallback cb_done)
		{
			// The read-only check runs before Post, so this rejection invokes cb_done directly on
			// the calling thread rather than through the client context.
			if(apiplaylist.Type == PlaylistType.EldelinReadOnly)
			{
				cb_done.Invoke(Base.Status.InvalidOperation);
				return;
			}

			Post(clientcx =>
			{
				var localplaylist = (Playlist)apiplaylist;
				var localplaylistitemid = item.PlaylistItemId;

				// Track ids are collected before the item moves so the sync queue can get both the
				// old and the new order. Each item uses TrackId, falls back to FileKey, and is
				// skipped when it has neither.
				var affected_track_ids = localplaylist.Items
					.Select(x => x.TrackId ?? x.FileKey)
					.Where(x => x.HasValue)
					.Select(x => TinySooid.Get(x.Value))
					.ToList();

				// The move is a remove followed by a re-insert of the same item list; the removed
				// item's QueryIndex is taken as its old position.
				var itemtomove = localplaylist.RemoveItems(_library.Env,  [localplaylistitemid]);

				var oldidx = itemtomove[0].QueryIndex;

				// InsertItems returns the new position; when relative_to_item is null a null id is
				// passed and the insertion point alone places the item.
				var newidx = localplaylist.InsertItems(
					_library.Env,
					insertionpoint,
					(long?) relative_to_item?.PlaylistItemId,
					itemtomove);

				localplaylist.SetTimestamp();

				// Success is posted before the sync queue and analytics steps, so the caller hears
				// back even if those later steps are slow.
				if(cb_done != null)
					clientcx.Post(() => { cb_done.Invoke(Base.Status.Success); });

				// Only streaming playlists queue the move, passing the before and after id lists
				// along with the new and old indices.
				if(localplaylist.IsStreaming)
					localplaylist.SyncQueue.QueueMove(
						_library.State,
						affected_track_ids,
						localplaylist.Items.Select(x => x.TrackId ?? x.FileKey).Where(x => x.HasValue).Select(x => TinySooid.Get(x.Value)).ToList(),
						newidx,
						oldidx);

				// Reordering always moves one item here, so playlist_item_reordered_count is fixed
				// at 1.
				var event_type = LibraryUtils.PlaylistTypeToAnalytics(localplaylist.Type);
				if(event_type != null)
					EventManager.Instance.Report(new Zalsabex.Analytics.Event[] { new Zalsabex.Analytics.Event
							{
								Type = "core.library.playlist.tracks_reordered",
								Properties =
								{
									{ "playlist_name", localplaylist.Name },
									{ "playlist_type", event_type },
									{ "playlist_id", localplaylist.PlaylistId },
									{ "playlist_item_reordered_count", 1 },
									{ "playlist_item_count_after", localplaylist.ItemCount }
								}
							}});
			});
		}

		public void UpdatePlaylist(Zalsabex.Broker.Api.Playlist apiplaylist, PlaylistParameters parameters,
			Base.ResultCallback cb_result)
		{
			Post(clientcx =>
			{
				var playlist = (Playlist)apiplaylist;
				// A null parameters argument is replaced by the defaults for the playlist's type.
				var localparameters = parameters ?? Playlist.DefaultParameters.ForType(playlist.Type);

				// Only the Eldelin type has stream handling; every other type just gets a new
				// timestamp and Success.
				switch(playlist.Type)
				{
					case PlaylistType.Eldelin:
					{
						// A manual playlist's parameters are the playlist parameters with their
						// stream fields.
						var stream_token = ((ManualPlaylistParameters)localparameters).StreamToken;
						// A stream token without a transfer type is rejected; this return skips
						// SetTimestamp and invokes cb_result directly instead of through clientcx.
						if(stream_token != null && ((ManualPlaylistParameters)localparameters).StreamingTransferType == null)
						{
							cb_result.Invoke(Status.InvalidArgument);
							return;
						}

						// Any existing stream is disconnected first. A new token then reconnects
						// the playlist, and a null token leaves it disconnected.
						if(playlist.StreamToken != null)
							playlist.SyncQueue.OnDisconnect(_library.State);

						if(stream_token != null)
						{
							// The transfer id and type are stored before OnConnect so they are
							// already set when the connection starts.
							playlist.SetStreamTransferId(_library.Env, ((ManualPlaylistParameters)localparameters).StreamTransferId);
							playlist.SetStreamTransferType(_library.Env, ((ManualPlaylistParameters)localparameters).StreamingTransferType.GetValueOrDefault());
							playlist.SyncQueue.OnConnect(_library.State, stream_token.Value);
						}
						break;
					}
				}

				playlist.SetTimestamp();
				clientcx.Post(() => { cb_result.Invoke(Status.Success); });
			});
		}

		public void Delete(Zalsabex.Broker.Api.Playlist apiplaylist, Base.ResultCallback cb_result)
		{
			Post(clientcx =>
			{
				Playlist playlist = (Playlist)apiplaylist;

				// The deletion event is reported before Delete runs, so it is sent whatever result
				// the delete later reports.
				var event_type = LibraryUtils.PlaylistTypeToAnalytics(apiplaylist.Type);
				if(event_type != null)
				{
					EventManager.Instance.Report(new Zalsabex.Analytics.Event[] { new Zalsabex.Analytics.Event
					{
						Type = "core.library.playlist.deleted",
						Properties =
						{
							{ "playlist_name", apiplaylist.Name },
							{ "playlist_type", event_type },
							{ "playlist_id", playlist.PlaylistId }
						}
					} });
				}

				// Delete finishes asynchronously; its result is passed unchanged to the caller
				// through the client context.
				playlist.Delete(_library.Env, result => { clientcx.Post(() => { cb_result.Invoke(result); }); });
			});
		}

		public void SetDescription(Zalsabex.Broker.Api.Playlist apiplaylist, string new_description, Base.ResultCallback cb_result)
		{
			Post(clientcx =>
			{
				var localplaylist = (Playlist)apiplaylist;

				// An unchanged description returns Success without writing or updating the
				// timestamp.
				if(new_description == localplaylist.Description)
				{
					clientcx.Post(() => { cb_result.Invoke(Base.Status.Success); });
					return;
				}

				localplaylist.UpdateDescription(_library.Env, new_description, Eldelin.Broker.TimestampUtil.Get());
				localplaylist.SetTimestamp();
				clientcx.Post(() => { cb_result.Invoke(Base.Status.Success); });
			});
		}

		public void SetCoverImage(Zalsabex.Broker.Api.Playlist apiplaylist, long? imageid, Base.ResultCallback cb_result)
		{
			Post(clientcx =>
			{
				var localplaylist = (Playlist)apiplaylist;

				// The feature flag only blocks setting an image; a clear (null imageid) passes
				// this check even when cover images are disabled.
				if(imageid != null && !Playlist.CoverImagesEnabled)
				{
					Log.WriteWarning("[library/playlist] reject cover image: feature disabled, playlist={0}",
						localplaylist.PlaylistId);
					clientcx.Post(() => { cb_result.Invoke(Base.Status.NotImplemented); });
					return;
				}

				// Only Manual and ZalsabexReadonly playlists take cover images; every other type is
				// refused for both set and clear.
				if(localplaylist.Type != PlaylistType.Eldelin && localplaylist.Type != PlaylistType.EldelinReadOnly)
				{
					Log.WriteWarning("[library/playlist] reject cover image: unsupported playlist type {0} playlist={1}",
						localplaylist.Type,
						localplaylist.PlaylistId);
					clientcx.Post(() => { cb_result.Invoke(Base.Status.NotSupported); });
					return;
				}

				// ZalsabexReadonly playlists accept a cover image even though they are read-only;
				// other read-only playlists may only be cleared.
				if(imageid != null && localplaylist.IsReadOnly && localplaylist.Type != PlaylistType.EldelinReadOnly)
				{
					Log.WriteWarning("[library/playlist] reject cover image: read-only playlist {0}",
						localplaylist.PlaylistId);
					clientcx.Post(() => { cb_result.Invoke(Base.Status.NotSupported); });
					return;
				}

				// The image id is only checked when setting; it must resolve through
				// GetImageVerified or the call fails with InvalidArgument.
				if(imageid != null && _state.Images.GetImageVerified(imageid.Value) == null)
				{
					Log.WriteWarning("[library/playlist] reject cover image: unknown or unreadable image id {0} playlist={1}",
						imageid.Value,
						localplaylist.PlaylistId);
					clientcx.Post(() => { cb_result.Invoke(Base.Status.InvalidArgument); });
					return;
				}

				localplaylist.SetCoverImageId(_library.Env, imageid, Eldelin.Broker.TimestampUtil.Get());
				localplaylist.SetTimestamp();
				clientcx.Post(() => { cb_result.Invoke(Base.Status.Success); });

				var event_type = LibraryUtils.PlaylistTypeToAnalytics(localplaylist.Type);
				if(event_type != null)
				{
					EventManager.Instance.Report(new Zalsabex.Analytics.Event[] { new Zalsabex.Analytics.Event
					{
						// The event name depends on whether imageid set an image or cleared it.
						Type = imageid != null ? "core.library.playlist.cover_image_set" : "core.library.playlist.cover_image_cleared",
						Properties =
						{
							{ "playlist_name", localplaylist.Name },
							{ "playlist_type", event_type },
							{ "playlist_id", localplaylist.PlaylistId }
						}
					} });
				}
			});
		}

		public void SetProfile(Zalsabex.Broker.Api.Playlist apiplaylist, Zalsabex.Broker.Api.Profile profile, Base.ResultCallback cb_result)
		{
			Post(clientcx =>
			{
				Playlist localplaylist = (Playlist)apiplaylist;

				// An equal profile returns Success without writing; otherwise UpdateProfile is
				// called with a null timestamp, unlike the name and description edits.
				if(profile == localplaylist.Profile)
				{
					clientcx.Post(() => { cb_result.Invoke(Base.Status.Success); });
					return;
				}

				localplaylist.UpdateProfile(_library.Env, profile, null);
				localplaylist.SetTimestamp();
				clientcx.Post(() => { cb_result.Invoke(Base.Status.Success); });
			});
		}

		public void Rename(Zalsabex.Broker.Api.Playlist apiplaylist, string name, bool overwrite_on_duplicate_name, Base.ResultCallback cb_result)
		{
			// This overload passes allow_dupes as false, so a name clash either fails with
			// Duplicate or, with overwrite_on_duplicate_name, deletes the other playlist.
			Rename(apiplaylist, name, false, overwrite_on_duplicate_name, cb_result);
		}

		public void Rename(Zalsabex.Broker.Api.Playlist apiplaylist, string name, Base.ResultCallback cb_result)
		{
			// This overload passes allow_dupes as true, so the duplicate check is skipped
			// entirely.
			Rename(apiplaylist, name, true, false, cb_result);
		}

		private void Rename(Zalsabex.Broker.Api.Playlist apiplaylist, string name, bool allow_dupes, bool overwrite_on_duplicate_name, Base.ResultCallback cb_result)
		{
			Post(clientcx =>
			{
				// The old name is captured before UpdateName so the renamed event can report it as
				// playlist_name_previous.
				string oldname = apiplaylist.Name;
				Playlist localplaylist = (Playlist)apiplaylist;
				// This is an exact string match, while the duplicate check compares sort keys, so
				// a name that differs only in ways DefaultSortKey ignores still reaches the
				// duplicate check.
				if(name == localplaylist.Name)
				{
					clientcx.Post(() => { cb_result.Invoke(Base.Status.Success); });
					return;
				}

				// The playlist's own id is passed as ignoreplaylist so renaming never counts the
				// playlist as its own duplicate.
				if(!allow_dupes && !_HandleNameDuplicate(apiplaylist.Profile, localplaylist.Type, name, overwrite_on_duplicate_name, localplaylist.PlaylistId))
				{
					clientcx.Post(() => { cb_result.Invoke(Base.Status.Duplicate); });
					return;
				}

				localplaylist.UpdateName(_library.Env, name, Eldelin.Broker.TimestampUtil.Get());
				localplaylist.SetTimestamp();
				clientcx.Post(() => { cb_result.Invoke(Base.Status.Success); });

				var event_type = LibraryUtils.PlaylistTypeToAnalytics(localplaylist.Type);
				if(event_type != null)
					EventManager.Instance.Report(new Zalsabex.Analytics.Event[] { new Zalsabex.Analytics.Event
					{
						Type = "core.library.playlist.renamed",
						Properties =
						{
							{ "playlist_name", localplaylist.Name },
							{ "playlist_type", event_type },
							{ "playlist_id", localplaylist.PlaylistId },
							{ "playlist_name_previous", oldname },
							{ "playlist_item_count_after", localplaylist.ItemCount }
						}
					} });
			});
		}

		/// <summary>
		/// Looks for the first playlist other than ignoreplaylist with the same DefaultSortKey,
		/// type and profile. With no match it returns true. With a match it returns false, or with
		/// overwrite_on_duplicate_name it deletes that playlist through InternalDelete and returns
		/// true. Only the first match is handled.
		/// </summary>
		private bool _HandleNameDuplicate(Api.Profile profile, PlaylistType type, string name, bool overwrite_on_duplicate_name, System.Sooid? ignoreplaylist = null)
		{
			var sortkey = KeyNameHelper.DefaultSortKey(name);
			var dupe = _playlists.Values.FirstOrDefault(x => { 
				if(ignoreplaylist == null || x.PlaylistId != ignoreplaylist.Value)
					if(x.SortKey == sortkey && x.Type == type && x.Profile == profile)
						return true;
				return false; 
			});
			if(dupe != null &&
				overwrite_on_duplicate_name)
				dupe.InternalDelete(_library.Env);
			else if(dupe != null)
				return false;

			return true;
		}

		/// <summary>
		/// Work is posted without a client context because no callback is returned; an id not found
		/// in _playlists is ignored.
		/// </summary>
		public void NotifyPlaylistActive(System.Sooid profileid, System.Sooid playlistid)
		{
			Post(() =>
				 {
					 Playlist playlist;
					 if(_playlists.TryGetValue(playlistid, out playlist))
					 {
						 // A profile with no entry yet reads as 0, so its first hit stores 1. The
						 // new count is kept in memory and also written to PlaylistDb.
						 playlist.ProfileHitCount.TryGetValue(profileid, out int profileHitCount);
						 profileHitCount++;

						 playlist.ProfileHitCount[profileid] = profileHitCount;

						_library.PlaylistDb.Put(new PlaylistHitCount(profileid, playlistid,profileHitCount));
					 }
				 });

		}

		public void GetTopPlaylists(System.Sooid profileid, int count, Base.ResultCallback<DataList<Zalsabex.Broker.Api.Playlist>> cb_result)
		{
			Post(clientcx =>
			{
				// Only playlists with a positive hit count for this profile are kept, highest
				// first, at most count of them. OrderByDescending is stable, so ties keep the
				// enumeration order of _playlists.Values.
				var ret = _playlists.Values.Where(p => p.GetHitCount(profileid) > 0).OrderByDescending(p => p.GetHitCount(profileid)).Take(count).Select(x => (Zalsabex.Broker.Api.Playlist)x).ToDataList();

				clientcx.Post(() => cb_result.Invoke(new Result<DataList<Zalsabex.Broker.Api.Playlist>>(ret)));
			});
		}

		#endregion


		#region service/playlistfolder

		/// <summary>
		/// Keeps the id lookup and the full folder collection in step. TryAdd leaves an existing
		/// entry under the same id in place.
		/// </summary>
		private void _AddPlaylistFolder(PlaylistFolder folder)
		{
			_playlistfolders.TryAdd(folder.PlaylistFolderId, folder);
			_allplaylistfolders.Add(folder);
		}

		private void _RemovePlaylistFolder(PlaylistFolder folder)
		{
			_playlistfolders.Remove(folder.PlaylistFolderId);
			_allplaylistfolders.Remove(folder);
		}

		/// <summary>
		/// Walks up from folder through Parent links resolved in _playlistfolders and returns true
		/// on reaching ancestor. It returns false at a folder with no parent or an unregistered
		/// one. For root→A→B, checking (B, A) steps from B to A and returns true.
		/// </summary>
		private bool _IsSameOrDescendant(PlaylistFolder folder, PlaylistFolder ancestor)
		{
			while(folder != null)
			{
				if(folder.PlaylistFolderId == ancestor.PlaylistFolderId)
					return true;
				PlaylistFolder parent = null;
				if(folder.Parent == null || !_playlistfolders.TryGetValue(folder.Parent.PlaylistFolderId, out parent))
					return false;
				folder = parent;
			}
			return false;
		}

		public void GetRootPlaylistFolder(Base.ResultCallback<Zalsabex.Broker.Api.PlaylistFolder> cb_result)
		{
			Post(clientcx =>
			{
				// The root folder is returned through Post and clientcx even though nothing is
				// computed, so the callback runs on the client context like the other calls.
				clientcx.Post(() => cb_result.Invoke(new Result<Zalsabex.Broker.Api.PlaylistFolder>(_rootplaylistfolder)));
			});
		}

		public void NewFolder(string name, Sooid parentid, Base.ResultCallback<Zalsabex.Broker.Api.PlaylistFolder> cb_result)
		{
			// New folder ids use type 10 with a fresh Guid, the same type that SetFolderItems
			// treats as a folder.
			NewFolder(name, new Sooid(10, Guid.NewGuid()), parentid, cb_result);
		}

		public void NewFolder(string name, Sooid folderid, Sooid parentid, Base.ResultCallback<Zalsabex.Broker.Api.PlaylistFolder> cb_result)
		{
			Post(clientcx =>
			{
				Log.WriteInfo($"[music/playlist/api] NewFolder, name: {name}, folderid: {folderid}, parentid: {parentid}");

				PlaylistFolder parent;
				// If the parent id is unknown, no folder is created and the callback receives the
				// root folder instead of an error.
				if(_playlistfolders.TryGetValue(parentid, out parent))
				{
					// The depth is measured on the parent, so a parent already at
					// _playlist_folder_depth_limit cannot take a child.
					if(parent.GetFolderDepth() >= _playlist_folder_depth_limit)
					{
						Log.WriteWarning("[music/playlist/api] could not create new playlist folder - depth limit reached");
						clientcx.Post(() => cb_result.Invoke(new Status("FolderDepthLimitReached")));
						return;
					}

					var folder = new PlaylistFolder(folderid, name, parent, Api.PlaylistFolderType.Custom);
					_AddPlaylistFolder(folder);
					// The caller gets the folder before it is written to PlaylistDb and before the
					// creation event is reported.
					clientcx.Post(() => cb_result.Invoke(new Result<Zalsabex.Broker.Api.PlaylistFolder>(folder)));
					_library.PlaylistDb.Put(folder.ToDataMessage());

					EventManager.Instance.Report(new Zalsabex.Analytics.Event[] { new Zalsabex.Analytics.Event
					{
						Type = "core.library.playlist.folder_created",
						Properties =
						{
							{ "playlist_folder_id", folder.PlaylistFolderId },
							{ "playlist_folder_name", folder.Name },
							{ "playlist_folder_parent", parent.Name }
						}
					} });

					return;
				}
				clientcx.Post(() => cb_result.Invoke(new Result<Zalsabex.Broker.Api.PlaylistFolder>(_rootplaylistfolder)));
			});
		}

		public void DeleteFolder(Sooid folderid, Base.ResultCallback<Zalsabex.Broker.Api.PlaylistFolder> cb_result)
		{
			Post(clientcx =>
			{
				PlaylistFolder tomove;
				// An unknown folder id still reports Success. A known folder is detached from its
				// registered parent, which gets a new timestamp, before the folder's own Delete
				// runs.
				if(_playlistfolders.TryGetValue(folderid, out tomove))
				{
					PlaylistFolder oldparent;
					if(_playlistfolders.TryGetValue(tomove.Parent.PlaylistFolderId, out oldparent))
					{
						oldparent.RemoveChild(tomove);
						oldparent.SetTimestamp(null, true);
					}

					tomove.Delete(_library.Env);
				}

				clientcx.Post(() => cb_result.Invoke(new Result<Zalsabex.Broker.Api.PlaylistFolder>(Base.Status.Success)));
			});
		}

		public void MoveFolder(Sooid folderid, Sooid destinationid, Base.ResultCallback<Zalsabex.Broker.Api.PlaylistFolder> cb_result)
		{
			Post(clientcx =>
			{
				PlaylistFolder tomove;
				if(_playlistfolders.TryGetValue(folderid, out tomove))
				{
					PlaylistFolder destination;
					if(_playlistfolders.TryGetValue(destinationid, out destination))
					{
						// Refuses to move a folder into itself or any folder below it, which would
						// form a cycle; for A→B, moving A into B fails because B descends from A.
						if(_IsSameOrDescendant(destination, tomove))
						{
							clientcx.Post(() => cb_result.Invoke(new Result<Zalsabex.Broker.Api.PlaylistFolder>(Base.Status.InvalidOperation)));
							return;
						}

						// The destination's depth plus the moved folder's maximum depth must stay
						// below the limit, so the whole subtree is checked, not just the moved
						// folder.
						if(destination.GetFolderDepth() + tomove.GetMaximumDepth() >= _playlist_folder_depth_limit)
						{
							Log.WriteWarning("[music/playlist/api] could not move playlist folder to new parent - depth limit reached");
							clientcx.Post(() => cb_result.Invoke(new Status("FolderDepthLimitReached")));
							return;
						}

						PlaylistFolder oldparent;
						// The folder is detached from its old parent, when that parent is
						// registered, before it is attached to the destination.
						if(tomove.Parent != null && _playlistfolders.TryGetValue(tomove.Parent.PlaylistFolderId, out oldparent))
						{
							oldparent?.RemoveChild(tomove);
							oldparent?.SetTimestamp(null, true);
						}

						destination.AddChild(tomove);
						destination.SetTimestamp(null, true);
						tomove.SetParent(destination);
						tomove.SetTimestamp(null, true);
					}

					// If the destination id was unknown, nothing moves but the folder is still
					// returned as the result; only an unknown folder id gives NotFound.
					clientcx.Post(() => cb_result.Invoke(new Result<Zalsabex.Broker.Api.PlaylistFolder>(tomove)));
					return;
				}
				clientcx.Post(() => cb_result.Invoke(new Result<Zalsabex.Broker.Api.PlaylistFolder>(Base.Status.NotFound)));
			});
		}

		public void MovePlaylist(Zalsabex.Broker.Api.Playlist playlist, Sooid destination_sooid, ResultCallback<Zalsabex.Broker.Api.Playlist> cb_result)
		{
			Post(clientcx =>
			{
				Playlist localplaylist;
				PlaylistFolder destination;
				// Both the playlist and the destination folder must be registered, otherwise the
				// caller gets NotFound and nothing changes.
				if(_playlists.TryGetValue(playlist.PlaylistId, out localplaylist) &&
					_playlistfolders.TryGetValue(destination_sooid, out destination))
				{
					// oldproduct stays null when the playlist had no folder, so
					// playlist_folder_origin is reported as null.
					PlaylistFolder oldproduct = null;
					if(localplaylist.PlaylistFolderId.HasValue && _playlistfolders.TryGetValue(localplaylist.PlaylistFolderId.Value, out oldproduct))
					{
						oldproduct.RemovePlaylist(localplaylist);
						oldproduct.SetTimestamp(null, true);
					}

					destination.AddPlaylist(localplaylist);
					destination.SetTimestamp(null, true);
					// The playlist's own folder id is updated after the folder memberships change,
					// so both sides point at the destination.
					localplaylist.SetPlaylistFolderId(destination.PlaylistFolderId);
					localplaylist.SetTimestamp();
					clientcx.Post(() => cb_result.Invoke(new Result<Zalsabex.Broker.Api.Playlist>(localplaylist)));

					var event_type = LibraryUtils.PlaylistTypeToAnalytics(playlist.Type);
					if(event_type != null)
						EventManager.Instance.Report(new Zalsabex.Analytics.Event[] { new Zalsabex.Analytics.Event
							{
								Type = "core.library.playlist.moved",
								Properties =
								{
									{ "playlist_name", playlist.Name },
									{ "playlist_type", event_type },
									{ "playlist_id", playlist.PlaylistId },
									{ "playlist_folder_origin", oldproduct?.Name },
									{ "playlist_folder_destination", destination.Name },
									{ "playlist_item_count_after", playlist.ItemCount }
								}
							}});

					return;
				}
				clientcx.Post(() => cb_result.Invoke(new Result<Zalsabex.Broker.Api.Playlist>(Base.Status.NotFound)));
			});
		}

		public void RenameFolder(Sooid folderid, string new_name, Base.ResultCallback<Zalsabex.Broker.Api.PlaylistFolder> cb_result)
		{
			Post(clientcx =>
			{
				PlaylistFolder tochange;
				// An unknown folder id changes nothing, and the callback still fires with tochange
				// left null.
				if(_playlistfolders.TryGetValue(folderid, out tochange))
				{
					tochange.SetName(new_name);
					tochange.SetTimestamp(null, true);

					// Renaming one of the AllAlbums or AllTracks folders turns it into a Custom
					// folder.
					if(tochange.FolderType == PlaylistFolderType.AllAlbums || tochange.FolderType == PlaylistFolderType.AllTracks)
						tochange.SetFolderType(PlaylistFolderType.Custom);
				}

				clientcx.Post(() => cb_result.Invoke(new Result<Zalsabex.Broker.Api.PlaylistFolder>(tochange)));
			});
		}

		/// <summary>
		/// Runs on the caller's thread without Post, unlike the other entry points. Type 40 ids are
		/// playlists and type 10 ids are folders. Old items go back to the root first, then new
		/// ones move into folderid. Moves go through MovePlaylist and MoveFolder, which are
		/// asynchronous, with their results ignored.
		/// </summary>
		public void SetFolderItems(Sooid folderid, IEnumerable<Sooid> oldIds, IEnumerable<Sooid> newIds)
		{
			// Ids of any type other than 40 or 10 are ignored, and playlist ids not in _playlists
			// are skipped. An id in both lists is moved to the root and then to folderid.
			foreach(var item in oldIds)
				if(item.Type == 40)
				{
					Playlist localplaylist;
					if(_playlists.TryGetValue(item, out localplaylist))
						MovePlaylist(localplaylist, RootFolderId, res => {});
				}
				else if(item.Type == 10)
					MoveFolder(item, RootFolderId, res => {});

			foreach(var item in newIds)
				if(item.Type == 40)
				{
					Playlist localplaylist;
					if(_playlists.TryGetValue(item, out localplaylist))
						MovePlaylist(localplaylist, folderid, res => {});
				}
				else if(item.Type == 10)
					MoveFolder(item, folderid, res => {});
		}

		/// <summary>
		/// Collects items from several playlists and calls cb_items once when all of them are in.
		/// </summary>
		private void _GetPlaylistItems(IList<Zalsabex.Broker.Api.Playlist> playlists, Base.Callback<IList<PlaylistItem>> cb_items)
		{
			// left starts at 1 so cb_items cannot fire before the loop ends; the final finish call
			// removes that extra count.
			int left = 1;
			var ret = new List<PlaylistItem>();
			Action finish = () =>
			{
				if(--left == 0)
					cb_items(ret);
			};

			foreach(var playlist in playlists)
			{
				var localplaylist = playlist as Playlist;
				if(localplaylist != null)
				{
					// Local playlists are copied right away; any other Playlist goes through
					// GetItems, which may complete later.
					ret.AddRange(localplaylist.CopyItems(_library.Env));
					continue;
				}

				// Each pending GetItems adds one to left. With two remote playlists it goes 1→3,
				// and two callbacks plus the final finish bring it to 0. An empty or all-local
				// list fires cb_items at once.
				left++;
				playlist.GetItems(result =>
				{
					// A failed result adds nothing but still counts down, and entries with no
					// Track are dropped. Items are appended in completion order, not in playlist
					// order.
					if(result.IsSuccess)
						ret.AddRange(result.Value
							.Select(x => x.Track)
							.Where(x => x != null)
							.Select(x => new PlaylistItem(_library.Env, x)));

					finish();
				});
			}
			finish();
		}

		#endregion
	}
}
