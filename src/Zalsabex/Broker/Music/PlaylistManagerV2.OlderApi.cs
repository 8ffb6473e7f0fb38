/*
 * Implements the older playlist API calls that create, edit and delete playlists and add tracks to
 * profile tags. Four of the six create overloads check the name first with _HandleNameDuplicate.
 * Each create builds a sequence of PlaylistItem, from media ids, track lites, another playlist or
 * a zone's queue, then hands it to a shared CreatePlaylist overload and reports through cb_result,
 * in most cases posted via _client. Edits go through _ChangePlaylist, which starts one async call
 * per set parameter and reports once, when all of them have finished. Tag additions run on the
 * thread pool.
 */
using System;
using System.Linq;
using System.Collections;
using System.Diagnostics;
using System.Threading;

using System.Collections.Concurrent;
using System.Collections.Generic;

using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Zalsabex.Http;
using Zalsabex.Concurrency;
using Zalsabex.Storage;
using ThreadState = System.Threading.ThreadState;

using Base;
using Eldelin.Broker.Music;

namespace Zalsabex.Broker.Music {
	public partial class PlaylistManagerV2 : SharedObject<PlaylistManagerV2, MediaThread>, Playlists, IPlaylistManager {

		private static readonly char[] _newline_separators = new char[] { '\n' };

		/// <summary>
		/// All six folder ids share the byte 10 and differ only in their Guid.
		/// </summary>
		public static readonly Sooid RootFolderId = new Sooid((byte) 10, new Guid("2fbd43db-3328-4514-91b5-3303e447c95c"));
		public static readonly Sooid TidalFolderId = new Sooid((byte) 10, new Guid("18fc3727-46a8-40ec-928b-6583e3ca8a0d"));
		public static readonly Sooid QobuzFolderId = new Sooid((byte) 10, new Guid("34f1b154-adc4-4257-8a11-406ce6b80a9a"));
		public static readonly Sooid KKBoxFolderId = new Sooid((byte) 10, new Guid("31ea0fa4-dda3-426a-94f1-1cea2b3ae73a"));
		public static readonly Sooid ITunesFolderId = new Sooid((byte) 10, new Guid("81b052ec-44f1-47b7-a78d-dcfdfe2c9428"));
		public static readonly Sooid ImportedFolderId = new Sooid((byte) 10, new Guid("7dd5ebeb-7ab7-439d-8d77-32b8efd0a68b"));

		/// <summary>
		/// Static, so the folder map is shared by every PlaylistManagerV2 instance rather than held
		/// per object.
		/// </summary>
		private static readonly Dictionary<Sooid, PlaylistFolder> _playlistfolders =
			new Dictionary<Sooid, PlaylistFolder>();

		private static readonly SharedList<global::Zalsabex.Broker.Api.PlaylistFolder> _allplaylistfolders = new SharedList<global::Zalsabex.Broker.Api.PlaylistFolder>();

		private static Event<Action<global::Zalsabex.Broker.Api.Playlists>> ChangedEvent = new Event<Action<global::Zalsabex.Broker.Api.Playlists>>();

		/// <summary>
		/// Passes moves straight to the backing list and answers Success whatever current_result
		/// holds; every removal is refused with NotSupported.
		/// </summary>
		private class LoadPlaylist : SharedList.Handler<PlaylistItem> {

			internal LoadPlaylist(SharedObject.EnvDepA env, SharedList<PlaylistItem> list) {
				this._list = list;
				this.Env = env;
			}

			protected override ListMedia.MoveResult _Move(ushort originslot, ushort destslot, SKeyList keys,
				ListMedia.MoveResult current_result) {
				this._list.Move(this.Env, originslot, destslot, keys);
				return ListMedia.MoveResult.Success;
			}

			protected override ListMedia.RemoveResult _Remove(Range range, SKeyList keys,
				ListMedia.RemoveResult current_result) {
				return ListMedia.RemoveResult.NotSupported;
			}
		}

		/// <summary>
		/// Runs _ChangePlaylist under _library.ReadEnv. On success with a folder id, the typed
		/// result comes from MovePlaylist's outcome, cast to Result&lt;Playlist&gt;. On success
		/// without a folder id, the playlist object itself is returned. A failure is wrapped into a
		/// typed Result carrying the same status.
		/// </summary>
		public void EditPlaylist(Profile profile, Base.ResultCallback<global::Zalsabex.Broker.Api.Playlist> cb_result,
			Playlist playlist, PlaylistParameters parameters) {


			Base.ResultCallback callback = result => {
				if (result.IsSuccess && parameters.PlaylistFolderId != null) {
					var playlistid = playlist.PlaylistId;
					var playlistfolderid = parameters.PlaylistFolderId.Value;
					this.MovePlaylist(playlistid, playlistfolderid,
						res => cb_result((Result<global::Zalsabex.Broker.Api.Playlist>) res));
				} else if (result.IsSuccess) {
					cb_result(playlist);
				} else {
					cb_result(new Result<global::Zalsabex.Broker.Api.Playlist>(result));
				}
			};

			this._ChangePlaylist(playlist, parameters, _library.ReadEnv, callback);
		}


		public void CreatePlaylist(Profile profile, PlaylistType type, string name, string description,
			PlaylistSyncData syncdata, Guid? guid, Base.ResultCallback<global::Zalsabex.Broker.Api.Playlist> cb_result,
			bool overwrite_on_duplicate_name) {
			// The folder comes from the playlist type. The full overload gets an empty item array,
			// null for every optional number and the parent id, no query criteria, and the
			// overwrite flag to settle duplicates itself. Its result reaches cb_result directly on
			// the calling thread rather than posted through _client.
			var playlistfolderid = DefaultPlaylistFolderId(type);
			Sooid? skeyPlaylistFolderId = playlistfolderid;
			cb_result((Result<global::Zalsabex.Broker.Api.Playlist>) this.CreatePlaylist(profile, type, name, description,
				new PlaylistItem[0], guid, default(long?), default(long?), default(long?), default(long?), syncdata,
				skeyPlaylistFolderId, default(Sooid?), overwrite_on_duplicate_name, (AlbumQueryCriteria) null,
				(TrackQueryCriteria) null));
		}

		public void CreatePlaylist(Profile profile, string name, string description,
			Base.ResultCallback<global::Zalsabex.Broker.Api.Playlist> cb_result, bool overwrite_on_duplicate_name) {

			// When the name exists and overwrite is not allowed, the caller gets Status.Duplicate
			// and nothing is created. As on the success path, cb_result is posted to on the
			// duplicate path only when it is not null.
			if (!this._HandleNameDuplicate(profile, PlaylistType.User, name, overwrite_on_duplicate_name)) {
				if (cb_result != null) {
					this._client.Post(() => { cb_result((Result<global::Zalsabex.Broker.Api.Playlist>) Status.Duplicate); });
				}
				return;
			}

			var ret = this.CreatePlaylist(profile, PlaylistType.User, name, description, Array.Empty<PlaylistItem>());
			if (cb_result != null) {
				this._client.Post(() => { cb_result(ret); });
			}
		}

		public void CreatePlaylist(Profile profile, string name, string description, IEnumerable<long> mediaids,
			Base.ResultCallback<global::Zalsabex.Broker.Api.Playlist> cb_result, bool overwrite_on_duplicate_name) {
			

			// The duplicate check runs inside this callback, after the media ids have been
			// resolved to items, so it sees the names as they stand at that later moment.
			Base.Callback<IList<PlaylistItem>> callback = items => {
				if (!this._HandleNameDuplicate(profile, PlaylistType.User, name, overwrite_on_duplicate_name)) {
					if (cb_result != null) {
						this._client.Post(() => { cb_result((Result<global::Zalsabex.Broker.Api.Playlist>) Status.Duplicate); });
					}
					return;
				}

				var ret = this.CreatePlaylist(profile, PlaylistType.User, name, description, items, default(Guid?));
				if (cb_result != null) {
					this._client.Post(() => { cb_result(ret); });
				}
			};

			// ToList materialises the ids before the asynchronous lookup starts, so the caller's
			// enumerable is read only once, here.
			this._GetPlaylistItems(mediaids.ToList(), callback);
		}

		public void CreatePlaylist(Profile profile, string name, string description,
			IEnumerable<global::Zalsabex.Broker.Api.TrackLite> tracks, Base.ResultCallback<global::Zalsabex.Broker.Api.Playlist> cb_result,
			bool overwrite_on_duplicate_name) {
			

			if (!this._HandleNameDuplicate(profile, PlaylistType.User, name, overwrite_on_duplicate_name)) {
				if (cb_result != null) {
					this._client.Post(() => { cb_result((Result<global::Zalsabex.Broker.Api.Playlist>) Status.Duplicate); });
				}
				return;
			}

			// Null track lites are dropped. The query is lazy and is enumerated only when the
			// CreatePlaylist overload reads it.
			var items = from trackLite in tracks
				where trackLite != null
				select new PlaylistItem(this._library.Env, trackLite);

			var ret = this.CreatePlaylist(profile, PlaylistType.User, name, description, items);
			if (cb_result != null) {
				this._client.Post(() => { cb_result(ret); });
			}
		}


		public void CreatePlaylist(string name, string description, global::Zalsabex.Broker.Api.Playlist apiplaylist,
			Base.ResultCallback<global::Zalsabex.Broker.Api.Playlist> cb_result, Profile profile, bool overwrite_on_duplicate_name) {
			
			if (!this._HandleNameDuplicate(profile, PlaylistType.User, name, overwrite_on_duplicate_name)) {
				this._client.Post(() => { cb_result((Result<global::Zalsabex.Broker.Api.Playlist>) Status.Duplicate); });
				return;
			}

			// The analytics event is only a side report; an editorial playlist still falls through
			// to the copy paths below.
			if (apiplaylist is ZalsabexEditorialPlaylist) {
				Zalsabex.Analytics.EventManager.Instance.Report(new Zalsabex.Analytics.Event()
				{
					Type = "core.music.zalsabex_playlist_copied_to_library",
					Properties =
					{
						{ "profile_id", profile.ProfileId.GuidData.ToString() },
						{ "zalsabex_playlist_name", apiplaylist.Name },
						{ "zalsabex_playlist_id", apiplaylist.PlaylistId.ToString() }
					}
				});
			}

			// A local Playlist has its items copied synchronously. Any other playlist type is read
			// through the asynchronous GetItems below, keeping only entries whose Track is set.
			if (apiplaylist is Playlist) {
				var editplaylist = (Playlist) apiplaylist;
				var ret = this.CreatePlaylist(profile, PlaylistType.User, name, description,
					editplaylist.CopyItems(this._library.Env));
				if (cb_result != null) {
					this._client.Post(() => { cb_result(ret); });
				}

				return;
			}

			apiplaylist.GetItems(result => {
				if (result.IsSuccess) {
					var items = from trackLite in result.Value.Where(x => x.Track != null).Select(x => x.Track)
						select new PlaylistItem(this._library.Env, trackLite);
					var ret = this.CreatePlaylist(profile, PlaylistType.User, name, description, items);
					this._client.Post(() => { cb_result(ret); });
				} else {
					this._client.Post(() => { cb_result(new Result<global::Zalsabex.Broker.Api.Playlist>(result)); });
				}
			});
		}

		/// <summary>
		/// Each queue entry can hold several tracks, so SelectMany flattens them before null tracks
		/// are dropped. This path does no duplicate-name check.
		/// </summary>
		public void CreatePlaylistFromPlay(Zone zone, string name, string description, Profile profile,
			Base.ResultCallback<global::Zalsabex.Broker.Api.Playlist> cb_result) {
			

			zone.Queue.GetItems(result => {
				if (result.IsSuccess) {
					var items = from trackLite in result.Value.SelectMany(x => x.Tracks).Select(x => x.Track)
						where trackLite != null
						select new PlaylistItem(this._library.Env, trackLite);

					var ret = this.CreatePlaylist(profile, PlaylistType.User, name, description, items);
					this._client.Post(() => { cb_result(ret); });
				} else {
					this._client.Post(() => { cb_result(new Result<global::Zalsabex.Broker.Api.Playlist>(result)); });
				}
			});
		}

		/// <summary>
		/// An unknown id only logs a warning. Otherwise devices are told first, then the storage
		/// backend, then the tracks are cleared and the library entry is deleted.
		/// </summary>
		public void DeletePlaylist(long playlistid) {
			

			Playlist playlist;
			if (!this._library.TryGet(playlistid, out playlist)) {
				Base.Log.WriteWarning("No such playlist {0}", playlistid);
				return;
			}

			// Each device is notified on its own context through Post, and only when it has a
			// deletion handler set, so this loop does not wait for the devices.
			this._state.Devices.ForEach(devcx => {
				devcx.Post(() => {
					if (!devcx.Device._on_playlist_deleted.IsNull) {
						devcx.Device._on_playlist_deleted(playlistid);
					}
				});
			});

			try {
				// The backend is told only when it is found by LongId, the playlist is not
				// read-only (a null flag counts as writable) and a file key exists. Any exception
				// is swallowed, so the library deletion below still runs.
				if (playlist.StorageBackendId.HasValue) {
					var backend = this._state.Storage.AllStorageBackends.FirstOrDefault(x =>
						x.LongId == playlist.StorageBackendId.Value);

					if (null != backend) {
						if (false == playlist.IsReadOnly.GetValueOrDefault(false)) {
							if (playlist.FileKeySooid.HasValue) {
								this.NotifyStorageBackendPlaylistDeleted(backend, playlist.FileKeySooid.Value);
							}
						}
					}
				}
			}
			catch {
			}

			playlist.Tracks.Clear();
			this._library.Delete(playlistid);
		}


		/// <summary>
		/// Ids are deleted one at a time in list order; an unknown id just logs and the loop goes
		/// on.
		/// </summary>
		public void DeletePlaylists(IList<long> playlistids) {
			

			foreach (var playlistid in playlistids) {
				this.DeletePlaylist(playlistid);
			}
		}


		/// <summary>
		/// The profile first creates the tag by name. Only in its callback is the track added, on
		/// the thread pool.
		/// </summary>
		public void AddTag(Profile profile, Guid mediaid, string name) {
			

			ResultCallback<Profile.TagInfo> callback = tag => {
				ThreadPool.QueueUserWorkItem(delegate {
					// Any failed step returns silently. The steps are: the media id maps to no
					// media list, the list is not in the library, it is not a ProfileTag list, it
					// belongs to another profile, or the media id has no track id.
					var medialistid = this._library_state.TrackMedia.GetMediaList(mediaid);
					if (false == medialistid.HasValue) {
						return;
					}

					
					if (false == this._library.TryGet(medialistid.Value, out var medialist)) {
						return;
					}

					if (medialist.Type != global::Zalsabex.Broker.Api.PlaylistType.ProfileTag) {
						return;
					}

					var tagmedialist = (PlaylistTag) medialist;
					if (tagmedialist.ProfileId != profile.ProfileId) {
						return;
					}

					long trackid;
					if (false == this._library_state.TrackMedia.TryGetTrackId(mediaid, out trackid)) {
						return;
					}

					// The new item is keyed by the tag's DefaultMediaId, not by the track's own
					// media id.
					var tagmediaid = tagmedialist._tag.DefaultMediaId;
					tagmedialist.Tracks.Add(this._library.Env, new PlaylistItem(tagmediaid, trackid, tagmedialist),
						"TagAdd");
				});
			};

			_profiles.AddTag(profile, name, callback);
		}

		/// <summary>
		/// Same checks and insertion as the by-name overload, but for a tag that already exists,
		/// with no profile call first.
		/// </summary>
		public void AddTag(Profile profile, Guid mediaid, Profile.TagInfo taginfo) {
			ThreadPool.QueueUserWorkItem(delegate {
				var medialistid = this._library_state.TrackMedia.GetMediaList(mediaid);
				if (false == medialistid.HasValue) {
					return;
				}

				
				if (false == this._library.TryGet(medialistid.Value, out var medialist)) {
					return;
				}

				if (medialist.Type != global::Zalsabex.Broker.Api.PlaylistType.ProfileTag) {
					return;
				}

				var tagmedialist = (PlaylistTag) medialist;
				if (tagmedialist.ProfileId != profile.ProfileId) {
					return;
				}

				long trackid;
				if (false == this._library_state.TrackMedia.TryGetTrackId(mediaid, out trackid)) {
					return;
				}

				var tagmediaid = tagmedialist._tag.DefaultMediaId;
				tagmedialist.Tracks.Add(this._library.Env, new PlaylistItem(tagmediaid, trackid, tagmedialist),
					"TagAdd");
			});
		}

		private IEnumerable<global::Zalsabex.Broker.Api.TrackLite> _GetAlbumPlaylistTracks(TrackIndexFlags indexflags,
			long firstdisc, Profile profile, AlbumQueryCriteria albumcriteria, TrackQueryCriteria trackcriteria)
		{
			// Offset 0 and count int.MaxValue fetch every matching media id. Ids with no track
			// lite are filtered out, and the result stays lazy.
			var mediaids = this._library.GetMediaIdsForAlbum(firstdisc, indexflags, profile, albumcriteria, trackcriteria,
				0, int.MaxValue);
			return mediaids.Select(mediaid => this._library_state.TrackMedia.TryGetTrackLite(mediaid))
				.Where(x => null != x);
		}

		private void _ChangePlaylist(global::Zalsabex.Broker.Api.Playlist apiplaylist, PlaylistParameters parameters, SharedObject.Env env,
			Base.ResultCallback cb_result) {
			MediaThread._global_client.Post(() => {
				var playlist = (Playlist) apiplaylist;
				// && binds tighter than ||, so this rejects four cases: both criteria set, a
				// PlaylistId set, or ClearCoverImage together with a CoverImageId.
				if (parameters.AlbumCriteria != null && parameters.TrackCriteria != null ||
				    parameters.PlaylistId != null || parameters.ClearCoverImage &&
				    parameters.CoverImageId != null) {
					this._client.Post(() => { cb_result((Result) Status.InvalidArgument); });
					return;
				}

				// left starts at 1 as a guard, so operations that finish early cannot bring it to
				// zero before all of them have been started. Example: Name and Description set
				// raise left to 3; the two operations and the final call at the end each decrement
				// once, and whichever reaches 0 posts the result.
				var left = 1;
				var ret = new Result(Status.Success);
				Action<Result> callback = r => {
					// Any failure overwrites ret, so when several operations fail the caller sees
					// whichever failure was recorded last.
					if (r.IsFailure) {
						ret = r;
					}

					if (Interlocked.Decrement(ref left) != 0) {
						return;
					}

					this._client.Post(() => { cb_result(ret); });
				};

				if (parameters.Profile != null) {
					Interlocked.Increment(ref left);
					this.SetProfile(apiplaylist, parameters.Profile, r => callback(r));
				}

				if (parameters.Name != null) {
					Interlocked.Increment(ref left);
					this.Rename(apiplaylist, parameters.Name, r => callback(r));
				}

				if (parameters.Description != null) {
					Interlocked.Increment(ref left);
					this.SetDescription(apiplaylist, parameters.Description, r => callback(r));
				}

				if (parameters.PlaylistFolderId != null) {
					Interlocked.Increment(ref left);
					this.MovePlaylist(apiplaylist, parameters.PlaylistFolderId.Value, r => callback(r));
				}

				if (parameters.AlbumCriteria != null || parameters.TrackCriteria != null) {
					Interlocked.Increment(ref left);
					Base.Log.WriteDebug("updating query criteria playlist null? {0}, apiplaylist? {1}", playlist == null,
						apiplaylist == null);
					playlist.SetQueryCriteria(parameters.AlbumCriteria, parameters.TrackCriteria, r => callback(r));
				}

				// Passing null as the image id clears the cover. The validation above keeps the
				// clear and set options from both being requested.
				if (parameters.ClearCoverImage) {
					Interlocked.Increment(ref left);
					this.SetCoverImage(apiplaylist, null, r => callback(r));
				}
				else if (parameters.CoverImageId != null) {
					Interlocked.Increment(ref left);
					this.SetCoverImage(apiplaylist, parameters.CoverImageId, r => callback(r));
				}

				// Releases the initial guard count. Passing the success value leaves any recorded
				// failure in place, and with no parameters set this call alone posts Success.
				callback(ret);
			}, env);
		}
	}

}
