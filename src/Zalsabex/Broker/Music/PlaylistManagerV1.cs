/*
 * Keeps the in-memory set of playlists, loaded from and saved to the library's playlist database,
 * and exposes them to clients as two sorted shared lists: every visible playlist, and the
 * user-created ones. Public client operations are queued onto this object's own thread with Post,
 * and their callbacks are posted back onto the caller's client context. Edits change Playlist
 * objects in place; EndMutation later saves or deletes the playlists that report changes, rebuilds
 * their places in the client lists and sorts those lists. Playlists that mirror storage backend
 * files, meaning streaming-service playlists and file-key lists, are created or resynced from the
 * file's tags, with tracks resolved through the metadata cache. The Library property must be set
 * before Load, CreatePlaylist or any edit, since these use its Env and PlaylistDb.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zalsabex.Concurrency;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Storage;
using Base;
using Zalsabex.Analytics;
using Zalsabex.Tidal;
using Zalsabex.Qobuz;
using Zalsabex.KKBox;
using Eldelin.Broker.Music;

namespace Zalsabex.Broker.Music
{
	/// <summary>
	/// Shared object bound to MediaThread. Copy uses MemberwiseClone, which is shallow, so a copy
	/// shares the same dictionary, lists and Library as the instance it came from.
	/// </summary>
	public class PlaylistManagerV1 : SharedObject<PlaylistManagerV1, MediaThread>, Api.Playlists, IPlaylistManager
	{
		/// <summary>
		/// Reports schema version 1 for the stored playlist data handled here.
		/// </summary>
		public int DatabaseMigrationVersion => 1;

		/// <summary>
		/// The playlisttracks tag holds one encoded track or file id per line, so splitting uses
		/// only the newline.
		/// </summary>
		static readonly char[] _playlisttracksseparators = new char[] { '\n' };

		/// <summary>
		/// Master map keyed by PlaylistId. A playlist stays here after it is marked deleted, until
		/// EndMutation saves the deletion and removes it.
		/// </summary>
		readonly Dictionary<Sooid, Playlist> _playlists = new Dictionary<Sooid, Playlist>();
		/// <summary>
		/// Client-facing list of playlists that are not deleted and whose location is either unset
		/// or currently available; rebuilt entry by entry in _UpdateClientLists.
		/// </summary>
		readonly SharedList<Api.Playlist> _allplaylists = new SharedList<Api.Playlist>();
		/// <summary>
		/// Subset of _allplaylists limited to Type User, maintained alongside it by the same
		/// method.
		/// </summary>
		readonly SharedList<Api.Playlist> _localplaylists = new SharedList<Api.Playlist>();

		/// <summary>
		/// Gives access to config, streaming services, metadata cache, playback manager and media
		/// availability.
		/// </summary>
		readonly State _state;
		/// <summary>
		/// Null until the Library setter runs; every path that touches Env or PlaylistDb depends on
		/// it.
		/// </summary>
		Library _library;

		/// <summary>
		/// Set whenever _UpdateClientLists touches the client lists, and cleared by EndMutation
		/// once it has sorted them.
		/// </summary>
		bool _clientlistsneedsort;
		
		public PlaylistManagerV1(State state)
		{
			_state = state;
			// Media availability decides visibility in the client lists, so every change triggers
			// a full re-evaluation.
			_state.IsMediaAvailableChanged += ev_ismediaavailable_changed;
		}
		
		/// <summary>
		/// Empties only the in-memory collections; the database and the sort flag are left
		/// unchanged.
		/// </summary>
		public void Clear()
		{
			_playlists.Clear();
			_allplaylists.Clear();
			_localplaylists.Clear();
		}

		public void GetPlaylist(Sooid playlistId, ResultCallback<Api.Playlist> cb_result)
		{
			// The lookup runs on the manager's thread, and the result is delivered on the caller's
			// client context.
			Post(clientcx => FinishGetPlaylistById(playlistId, clientcx, cb_result));			
		}

		public void GetPlaylist(PlaylistBase playlist, ResultCallback<Api.Playlist> cb_result)
		{
			Post(clientcx =>
			{
				// An object that is already an Api.Playlist is handed straight back with no
				// lookup, even if this manager does not hold it.
				if(playlist is Api.Playlist)
				{
					clientcx.Post(() => cb_result((Api.Playlist)playlist));
					return;
				}

				// Any other PlaylistBase is resolved by its id, exactly as the id overload does.
				FinishGetPlaylistById(playlist.PlaylistId, clientcx, cb_result);
			});			
		}

		/// <summary>
		/// Tries the local visible list first, then one remote source chosen by the id's type, and
		/// answers NotFound otherwise. Each branch returns after starting its request, so exactly
		/// one callback is posted per call.
		/// </summary>
		private void FinishGetPlaylistById(Sooid playlistId, ClientContext clientcx, ResultCallback<Api.Playlist> cb_result)
		{
			// Searches the visible list rather than _playlists, so a locally held playlist that is
			// deleted or on unavailable media is not found here and drops through to the type
			// checks below.
			var localplaylist = _allplaylists
				.Where(x => x.PlaylistId == playlistId)
				.FirstOrDefault();

			if(localplaylist != null)
			{
				clientcx.Post(() => cb_result(localplaylist));
				return;
			}
			else if(playlistId.Type == SooidType.TidalPlaylist && _state.Config.TidalSupported)
			{
				// Used only when the config enables Tidal; with support off, a Tidal id ends in
				// NotFound.
				_state.Tidal.GetPlaylist(playlistId, (result) =>
					{
						clientcx.Post(() => cb_result(result));
					});

				return;
			}

			else if(playlistId.Type == SooidType.TidalMix && _state.Config.TidalSupported)
			{
				_state.Tidal.GetMix(playlistId, (result) =>
					{
						clientcx.Post(() => cb_result(result));
					});

				return;
			}
			else if(playlistId.Type == SooidType.QobuzPlaylist && _state.Config.QobuzSupported)
			{
				_state.Qobuz.GetPlaylist(playlistId, (result) =>
					{
						clientcx.Post(() => cb_result(result));
					});

				return;
			}
			else if(playlistId.Type == SooidType.KKBoxPlaylist && _state.Config.KKBoxSupported)
			{
				_state.KKBox.GetPlaylistAny(playlistId, (result) =>
					{
						clientcx.Post(() => cb_result(result));
					});

				return;
			}
			else if(playlistId.Type == SooidType.ZalsabexEditorialPlaylist)
			{
				// Editorial playlists come from the library API and need no config flag, but they
				// do need Library to be set.
				_library.LibraryApi.GetZalsabexEditorialPlaylist(playlistId, result =>
				{
					clientcx.Post(() => cb_result(result));
				});

				return;				
			}

			// Reached for unknown id types and for service ids whose support flag is off.
			clientcx.Post(() => cb_result(Status.NotFound));
		}

		/// <summary>
		/// Reads _playlists directly without Post, so it also returns playlists hidden from the
		/// client lists or already marked deleted.
		/// </summary>
		public bool TryGetPlaylist(Sooid id, out Playlist playlist)
		{
			return _playlists.TryGetValue(id, out playlist);
		}

		/// <summary>
		/// Same lookup as TryGetPlaylist, but answers null when the id is absent.
		/// </summary>
		public Playlist GetPlaylistById(Sooid id)
		{
			Playlist playlist;
			
			if(_playlists.TryGetValue(id, out playlist))
				return playlist;

			return null;
		}

		/// <summary>
		/// Write-only property; the manager cannot work until it is assigned.
		/// </summary>
		public Library Library
		{
			set
			{
				_library = value;
			}
		}

		/// <summary>
		/// Recomputes visibility for every playlist. The lists are not sorted here; the flag set by
		/// _UpdateClientLists leaves the sort to the next EndMutation.
		/// </summary>
		private void ev_ismediaavailable_changed(State state)
		{
			foreach(var playlist in _playlists.Values)
			{
				this._UpdateClientLists(playlist);
				playlist.Dirty(false);
			}
		}

		/// <summary>
		/// Builds the playlist, writes it to the database at once, reports analytics, and then
		/// registers it in memory and in the client lists. This runs synchronously, so it must be
		/// called on the manager's thread, as the Post-based wrappers do.
		/// </summary>
		public Playlist CreatePlaylist(Profile profile, global::Zalsabex.Broker.Api.PlaylistType type, string name, string description, IEnumerable<PlaylistItem> items, Guid? storagebackendid = null, long? filekey = null, long? ctime = null, long? mtime = null, long? usermtime = null, PlaylistSyncData syncinfo = null, Sooid? playlistid = null, Sooid? playlistfolderid = null, bool isreadonly = false, AlbumQueryCriteria albumcriteria = null, TrackQueryCriteria trackcriteria = null)
		{
			var playlist = new Playlist(_library.Env, type, name, description, items, storagebackendid: storagebackendid, filekey: filekey, ctime: ctime, mtime: mtime, syncinfo: syncinfo, 
										profile: profile, usermtime: usermtime, playlistid: playlistid, playlistfolderid: playlistfolderid, isreadonly, null, null);

			_library.PlaylistDb.Put(playlist.ToDataMessage());

			// Only the listed types produce an analytics label. MusicMix, FileKeyList and any
			// other type map to null, so creating a file-key-list playlist reports no event.
			string analyticsType = type switch
			{
				global::Zalsabex.Broker.Api.PlaylistType.User 		=> "user",
				global::Zalsabex.Broker.Api.PlaylistType.ITunes 	=> "itunes",
				global::Zalsabex.Broker.Api.PlaylistType.Tidal 		=> "tidal",
				global::Zalsabex.Broker.Api.PlaylistType.KKBox 		=> "kkbox",
				global::Zalsabex.Broker.Api.PlaylistType.Qobuz 		=> "qobuz",
				global::Zalsabex.Broker.Api.PlaylistType.File 		=> "file",
				global::Zalsabex.Broker.Api.PlaylistType.MusicMix 	=> null,
				_ => null
			};

			if(analyticsType != null)
			{
				// items.Count() enumerates the sequence again, so a lazy sequence such as the one
				// from GetFileKeyItems is decoded once more here. A null profile gives a null
				// profile_id.
				EventManager.Instance.Report(new Zalsabex.Analytics.Event()
				{
					Type = "core.library.playlist.created",
					Properties =
					{
						{ "playlist_name", name },
						{ "playlist_type", analyticsType },
						{ "profile_id", profile?.ProfileId.GuidData.ToString() },
						{ "playlist_item_count", items.Count() },
					}
				});				
			}

			// Registration marks the lists as unsorted; the new playlist sits at the end of each
			// list until EndMutation sorts them.
			_Load(playlist);

			return playlist;
		}

		/// <summary>
		/// Rebuilds the map from stored rows, then applies stored hit counts. The order matters
		/// because a count is kept only when its playlist is already in the map; counts for unknown
		/// ids are dropped.
		/// </summary>
		public void Load()
		{
			foreach (var loadplaylist in _library.PlaylistDb.LoadLoadPlaylists())
			{
				var playlist = new Playlist(this._library.Env, loadplaylist);
				this._Load(playlist);
			}

			foreach (var count in _library.PlaylistDb.LoadHitCounts())
			{
				Playlist playlist;
				if(this._playlists.TryGetValue(count.PlaylistId, out playlist))
				{
					playlist.ProfileHitCount[count.ProfileId] = count.HitCount;
				}
			}
		}

		private void _Load(Playlist playlist)
		{
			// An existing entry with the same id is replaced, not duplicated.
			_playlists[playlist.PlaylistId] = playlist;
			this._UpdateClientLists(playlist);
		}

		public DataList<Zalsabex.Broker.Api.Playlist> AllPlaylists
		{
			get { return _allplaylists; }
		}

		public DataList<Zalsabex.Broker.Api.Playlist> LocalPlaylists
		{
			get { return _localplaylists; }
		}
		
		public bool SupportsPlaylistParameters => false;

		public bool SupportsPlaylistInsertionParameters => false;

		public bool SupportsPlaylistImprover => false;

		public bool SupportsSmartPlaylists => false;

		public bool SupportsSmartPlaylistsV2 => false;

		public bool SupportsPlaylistCoverImages => false;

		protected override PlaylistManagerV1 Copy() { return (PlaylistManagerV1)this.MemberwiseClone(); }

		/// <summary>
		/// Removes the playlist and adds it back, so each list holds it at most once. Example: a
		/// deleted playlist is removed from both lists and not added back; a User playlist on
		/// available media goes back into both lists, at the end.
		/// </summary>
		private void _UpdateClientLists(Playlist playlist)
		{
			_allplaylists.Remove(playlist);
			_localplaylists.Remove(playlist);

			if(!playlist.IsDeleted)
			{
				// A playlist without a LocationId is always visible; one with a location is shown
				// only while that media is available.
				if(!playlist.LocationId.HasValue || this._state.GetIsMediaAvailable(playlist.LocationId.Value) )
				{
					_allplaylists.Add(playlist);

					if(playlist.Type == Api.PlaylistType.User)
					{
						_localplaylists.Add(playlist);
					}
				}
			}

			// Set even when nothing ended up in a list, so one call here is enough to force a
			// sort.
			_clientlistsneedsort = true;
		}

		/// <summary>
		/// Ends a batch of edits. It persists or deletes each playlist that reports a change,
		/// updates the client lists, and sorts them when needed. It returns true only when a sort
		/// happened, which tells the caller the client lists may have changed.
		/// </summary>
		public bool EndMutation(bool mutated)
		{
			// Iterates a snapshot, because deleted playlists are removed from _playlists inside
			// the loop.
			foreach(var playlist in _playlists.Values.ToArray())
			{
				// Only playlists whose own EndMutation reports a change are saved, deleted or
				// repositioned.
				if(playlist.EndMutation(_library.Env, mutated))
				{
					if(playlist.NeedsSave)
					{
						playlist.NeedsSave = false;

						// A deleted playlist loses its database row and its map entry here; the
						// _UpdateClientLists call below then takes it out of both client lists.
						if(playlist.IsDeleted)
						{
							_library.PlaylistDb.Delete(playlist.PlaylistId);
							_playlists.Remove(playlist.PlaylistId);
						}
						else
						{
							Log.WriteTrace("[library/playlist] saving playlist {0} [{1}]", playlist.PlaylistId, playlist.Name);
							_library.PlaylistDb.Put(playlist.ToDataMessage());
						}
					}

					_UpdateClientLists(playlist);
				}
			}

			if(_clientlistsneedsort)
			{
				_clientlistsneedsort = false;

				// The casts hold because _UpdateClientLists only ever adds Playlist instances.
				// Ordering comes from Playlist.CompareTo.
				_allplaylists.Sort((Api.Playlist x, Api.Playlist y) => ((Playlist)x).CompareTo(((Playlist)y)));

				_localplaylists.Sort((Api.Playlist x, Api.Playlist y) => ((Playlist)x).CompareTo(((Playlist)y)));


				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// A playlisttype tag with the value iTunes overrides the backend type. Otherwise the
		/// backend type decides, with every folder-like backend mapping to File. An unlisted
		/// backend type throws InvalidOperationException, which the storage creation paths catch
		/// and log.
		/// </summary>
		global::Zalsabex.Broker.Api.PlaylistType _GetPlaylistType(MultiDictionary<string, string> tags, StorageBackendType type)
		{
			foreach (var value in tags.GetValues("playlisttype"))
			{
				if (value == "iTunes")
					return global::Zalsabex.Broker.Api.PlaylistType.ITunes;
			}

			switch (type)
			{
				case StorageBackendType.iTunes:					return global::Zalsabex.Broker.Api.PlaylistType.ITunes;
				case StorageBackendType.Tidal:					return global::Zalsabex.Broker.Api.PlaylistType.Tidal;
				case StorageBackendType.Qobuz:					return global::Zalsabex.Broker.Api.PlaylistType.Qobuz;
				case StorageBackendType.KKBox:					return global::Zalsabex.Broker.Api.PlaylistType.KKBox;
				case StorageBackendType.FileKeyList:			return global::Zalsabex.Broker.Api.PlaylistType.FileKeyList;
				case StorageBackendType.Directory:
				case StorageBackendType.NetworkShare:
				case StorageBackendType.RemovableDrive:
				case StorageBackendType.InternalStorage:
				case StorageBackendType.CloudDrive:
				case StorageBackendType.RemoteShare:
				case StorageBackendType.ManagedStorage:
				case StorageBackendType.WatchedFolder:
				case StorageBackendType.ImportedFolder:			return global::Zalsabex.Broker.Api.PlaylistType.File;
				default: throw new System.InvalidOperationException(type.ToString());
			}
		}

		/// <summary>
		/// Lazily yields one entry per playlist on the given backend that has a FileKey. A missing
		/// creation time becomes 0, and a missing modification time falls back to the playlist's
		/// Timestamp.
		/// </summary>
		public IEnumerable<ExistingMediaFile> GetExistingFiles(Guid storagebackendid)
		{
			foreach(var playlist in _playlists.Values)
			{
				if(playlist.StorageBackendId == storagebackendid)
				{
					if(playlist.FileKey != null)
						yield return new ExistingMediaFile(file: TinySooid.Get(playlist.FileKey.Value), created: playlist.CreationTime ?? 0, modified: playlist.ModificationTime ?? playlist.Timestamp);
				}
			}
		}

		/// <summary>
		/// Marks only the first playlist that matches both backend and file key, then reports true.
		/// The map entry and the database row go away later, in EndMutation, once the playlist
		/// reports a deletion to save.
		/// </summary>
		public bool NotifyStorageBackendPlaylistDeleted(IStorageBackend backend, Sooid filekey)
		{
			foreach (var playlist in _playlists.Values)
			{
				if (playlist.StorageBackendId == backend.UniqueId && playlist.FileKeySooid == filekey)
				{
					playlist.InternalDelete(_library.Env);
					return true;
				}
			}
			
			return false;
		}

		public bool NotifyStorageBackendPlaylistModified(IStorageBackend backend, MediaFileModification mod)
		{
			// The book keeping of this may get complicated with the other ways it
			// can be updated (timer, on ev_login, manual user sync). So just test
			// if there is a corresponding playlist; if there is do it, and defer
			// all of the rest of the work to the real UpdateStorageBackendPlaylist.

			bool found = false;

			foreach (var playlist in _playlists.Values)
			{
				if (playlist.StorageBackendId == backend.UniqueId && playlist.FileKeySooid == mod.Key)
				{
					found = true;
					break;
				}
			}

			if(!found)
				return false;
			
			// The fetch completes later, so true here means only that a matching playlist exists,
			// not that the resync has finished. An empty result is logged, and the playlist is
			// left unchanged.
			backend.GetMediaFiles(keys: new[] { mod.Key }, cb_files: (files) =>
			{
				var file = files.FirstOrDefault();
				if (file != null)
					CreateOrUpdateStorageBackendPlaylist(backend, file);
				else
					Log.WriteWarning("[playlist] failed to sync playlist with " + backend.Type + " storage backend. GetMediaFile returned null for " + mod.Key);
				});

			return true;
		}

		public void NotifyStorageBackendPlaylistAdded(IStorageBackend backend, MediaFile file)
		{
			// Goes through the same create-or-update path, so a file already mirrored by a
			// playlist is updated rather than duplicated.
			CreateOrUpdateStorageBackendPlaylist(backend, file);
		}
		
		/// <summary>
		/// Looks for a playlist with the same backend and compact file key. If one exists it is
		/// updated; otherwise a new read-only mirror is created.
		/// </summary>
		internal void CreateOrUpdateStorageBackendPlaylist(IStorageBackend backend, MediaFile file)
		{
			var fkey = TinySooid.Get(file.Key);

			foreach(var pl in _playlists.Values)
			{
				if(pl.StorageBackendId == backend.UniqueId && pl.FileKey == fkey)
				{
					UpdateStorageBackendPlaylist(pl, backend, file);
					return;
				}
			}

			_CreateStorageBackendPlaylist(backend, file);
		}
		
		/// <summary>
		/// Lazily decodes each non-empty line into a file-key item on the given backend. Example:
		/// the text a, an empty line, then b yields two items, because RemoveEmptyEntries drops the
		/// blank line.
		/// </summary>
		IEnumerable<PlaylistItem> GetFileKeyItems(string tracks, Guid storagebackendid)
		{
			var fileRefs = tracks.Split(_playlisttracksseparators, StringSplitOptions.RemoveEmptyEntries)
													.Select(x => Sooid.Decode(x));

			foreach(var fileRef in fileRefs)
			{
				yield return new PlaylistItem(env: _library.Env, storagebackendid: storagebackendid, filekey: TinySooid.Get(fileRef));
			}
		}

		/// <summary>
		/// Works in three passes: it checks the metadata cache for every id, batch-fetches the
		/// misses when the streaming context has collections, then reads the cache again in the
		/// original order. Ids that still cannot be resolved are logged and left out, so the result
		/// can be shorter than the input.
		/// </summary>
		public async Task<List<PlaylistItem>> GetStreamingItemsAsync(IEnumerable<Sooid> tracksooids, IList<PlaylistItem> existing_items = null, Guid? storagebackendid = null)
		{
			var trackids = new List<long>();
			var tracks = new Dictionary<Sooid, TrackLite>();
			var missing = new HashSet<Sooid>();
			var ret = new List<PlaylistItem>();
			foreach (var tracksooid in tracksooids)
			{
				var trackid = TinySooid.Get(tracksooid);
				var track = _state.Metadata.GetCachedTrackLite(trackid);
				if (track != null)
					tracks[tracksooid] = track;
				else
					missing.Add(tracksooid);

				trackids.Add(trackid);
			}

			// With no streaming collections there is nothing to fetch from, and uncached tracks
			// simply drop out in the second pass.
			if (missing.Count > 0 && _state.Metadata.StreamingContext.Collections.Count > 0)
			{
				Log.WriteDebug($"[playlistcollection] fetching {missing.Count} missing tracks");
				// The fetched results are not used directly; the second pass reads them back
				// through GetCachedTrackLite.
				await _state.Metadata.GetTrackLitesAsync(missing, _state.Metadata.StreamingContext, null);
			}

			foreach (var trackid in trackids)
			{
				var tracklite = _state.Metadata.GetCachedTrackLite(trackid);
				if (tracklite != null)
				{
					// Reuses the PlaylistItemId of an existing item with the same TrackId.
					// Example: if track X appears twice in the new list but once in
					// existing_items, the first X keeps the old id and the second gets a new one.
					var ex = existing_items?.FirstOrDefault(x => x.TrackId == tracklite.TrackId);
					if (ex != null)
					{
						ret.Add(new PlaylistItem(_library.Env, tracklite, TinySooid.Get(ex.PlaylistItemId)));
						// Each existing item can be matched only once. Removing it alters the
						// caller's list, which is why the update path passes a copy made with
						// ToList.
						existing_items.Remove(ex);
					}
					else
						ret.Add(new PlaylistItem(_library.Env, tracklite, null));

				}
				else
				{
					Log.WriteWarning($"[playlistcollection] failed to resolve track {trackid}");
				}
			}
			return ret;
		}

		/// <summary>
		/// Reads the optional playlistmtime tag as a date, converts it to UTC and returns its
		/// ticks. DateTime.Parse throws on text it cannot parse, and a missing tag yields null.
		/// </summary>
		private Int64? GetUserModificationTime(MediaFile file)
		{
			if(file.Tags.ContainsKey("playlistmtime"))
			{
				var time = DateTime.Parse(file.Tags.First("playlistmtime"));
				time = time.ToUniversalTime();
				return time.Ticks;
			}

			return null;
		}

		/// <summary>
		/// Resyncs one mirrored playlist from its storage file. As an async void method it returns
		/// to the caller at its first await and finishes later, and callers cannot observe
		/// failures. Only four file types are handled; any other type returns without changes.
		/// </summary>
		public async void UpdateStorageBackendPlaylist(Playlist playlist, IStorageBackend backend, MediaFile file)
		{
			var usermtime = this.GetUserModificationTime(file);
			string name;
			string description;
			List<PlaylistItem> items;
			bool readonly_;

			if(file.Type == MediaFileType.Online_Global_Tidal_Playlist)
			{
				// The playlist tag carries the service's JSON description, and playlisttracks
				// carries the newline-separated track ids. A copy of the current items is passed
				// so that matching tracks keep their item ids.
				var tplaylist = Tidal.Playlist.Parse(Base.JSON.JsonDecode(file.Tags.First("playlist"))!);
				var tracksooids = file.Tags.First("playlisttracks").Split(_playlisttracksseparators, StringSplitOptions.RemoveEmptyEntries)
													.Select(x => Sooid.Decode(x));

				name = tplaylist.Title;
				description = tplaylist.Description;
				items = await GetStreamingItemsAsync(tracksooids, playlist.Items.ToList());
				// Read-only status depends on whether the signed-in service user owns or may edit
				// the playlist, as decided by the service's GetIsReadOnly.
				readonly_ = tplaylist.GetIsReadOnly(this._state.Tidal.UserId);
			}
			else if(file.Type == MediaFileType.Online_Global_Qobuz_Playlist)
			{
				var tplaylist = Qobuz.Playlist.Parse(Base.JSON.JsonDecode(file.Tags.First("playlist"))!);
				var tracksooids = file.Tags.First("playlisttracks").Split(_playlisttracksseparators, StringSplitOptions.RemoveEmptyEntries)
													.Select(x => Sooid.Decode(x));

				name = tplaylist.Name;
				description = tplaylist.Description;				
				items = await GetStreamingItemsAsync(tracksooids, playlist.Items.ToList());
				readonly_ = tplaylist.GetIsReadOnly(this._state.Qobuz.UserId);
			}
			else if(file.Type == MediaFileType.Online_Global_KKBox_Playlist)
			{
				var tplaylist = Zalsabex.KKBox.Playlist.Parse(Base.JSON.JsonDecode(file.Tags.First("playlist"))!);
				var tracksooids = file.Tags.First("playlisttracks").Split(_playlisttracksseparators, StringSplitOptions.RemoveEmptyEntries)
													.Select(x => Sooid.Decode(x));

				name = tplaylist.Title;
				description = tplaylist.Description;				
				items = await GetStreamingItemsAsync(tracksooids, playlist.Items.ToList());
				readonly_ = tplaylist.GetIsReadOnly(this._state.KKBox.UserId);
			}			
			else if(file.Type == MediaFileType.FileKeyList)
			{
				// Null tags means required tags are absent; missing names them for the log, and
				// the playlist is left unchanged.
				var tags = global::Zalsabex.Broker.PlaylistTagUtils.ReadFileKeyListTags(file, out var missing);
				if (tags == null)
				{
					Log.WriteWarning("[playlistcollection] filekeylist playlist '{0}' on {1} is missing the {2} tag(s), ignoring update", file.UserVisiblePath, backend.DisplayName, missing);
					return;
				}

				name = tags.Name;
				description = null;
				items = GetFileKeyItems(tags.Tracks, backend.UniqueId).ToList();
				// File-key lists always become read-only, with no description.
				readonly_ = true;
			}
			else
			{
				return;
			}

			Log.WriteDebug("[playlist] syncing playlist {0} from {1} with {2} items", name, backend.DisplayName, items.Count);

			// Items count as changed when the length differs, or when any position has a different
			// TrackId or FileKey. Example: three items with the first two swapped is a change,
			// because order is compared.
			bool itemschanged = false;

			if(items.Count != playlist.ItemCount)
			{
				itemschanged = true;
			}
			else
			{
				for (int i = 0; i < items.Count; i++)
				{
					if (playlist.Items[i].TrackId != items[i].TrackId
					    || playlist.Items[i].FileKey != items[i].FileKey)
					{
						itemschanged = true;
						break;
					}
				}
			}

			bool dostore = false;

			// A file without the playlistmtime tag gives null, which leaves the stored user time
			// unchanged rather than clearing it.
			if (usermtime != null && playlist.UserModificationTime != usermtime)
			{
				dostore = true;
				playlist.UpdateUserModificationTime(this._library.Env, usermtime, timestamp: null);
			}

			if (playlist.Name != name)
			{
				dostore = true;
				playlist.UpdateName(env: this._library.Env, name: name, timestamp: null);
			}

			if (playlist.Description != description)
			{
				dostore = true;
				playlist.UpdateDescription(env: this._library.Env, description: description, timestamp: null);
			}

			if (itemschanged)
			{
				dostore = true;
				playlist.SetItems(this._library.Env, items);
			}

			if(playlist.IsReadOnly != readonly_)
			{
				dostore = true;
				playlist.UpdateIsReadOnly(env: this._library.Env, isreadonly: readonly_, timestamp: null);
			}

			// Storage timestamps and the playlist timestamp are touched only when at least one
			// field actually changed.
			if (dostore)
			{
				playlist.SetStorageTimestamps(file.CreationTime, file.ModificationTime);
				playlist.SetTimestamp(null);
			}
		}
		
		/// <summary>
		/// Creates a new read-only mirror for a storage file. Each streaming branch runs its
		/// parsing, track lookup and creation inside a try block, so a bad tag or an unknown
		/// backend type is logged, not thrown. It is async void, so the caller continues before
		/// creation finishes.
		/// </summary>
		private async void _CreateStorageBackendPlaylist(IStorageBackend backend, MediaFile file)
		{
			if(file.Type == MediaFileType.Online_Global_Tidal_Playlist)
			{
				try
				{
					var tplaylist = Tidal.Playlist.Parse(Base.JSON.JsonDecode(file.Tags.First("playlist"))!);
					var tracksooids = file.Tags.First("playlisttracks").Split(_playlisttracksseparators, StringSplitOptions.RemoveEmptyEntries)
														.Select(x => Sooid.Decode(x));

					var name = tplaylist.Title;
					var description = tplaylist.Description;
					// Without existing items, every resolved track gets a fresh item id.
					var items = await GetStreamingItemsAsync(tracksooids);

					// The backend type drives both the playlist type and the analytics label, so a
					// Tidal backend yields a Tidal playlist and a tidal created event.
					var type = _GetPlaylistType(file.Tags, backend.Type);
					// Mirrored playlists belong to no profile.
					CreatePlaylist(profile: null,
													type: type,
													name: name,
													description: description,
													items: items,
													storagebackendid: backend.UniqueId,
													filekey: TinySooid.Get(file.Key),
													ctime: file.CreationTime,
													mtime: file.ModificationTime,
													usermtime: this.GetUserModificationTime(file),
													isreadonly: tplaylist.GetIsReadOnly(this._state.Tidal.UserId)
																									);
				}
				catch(Exception ex)
				{
					Log.WriteWarning("[playlistcollection] Failed to create readonly tidal playlist: " + ex);
				}
			}
			else if(file.Type == MediaFileType.Online_Global_Qobuz_Playlist)
			{
				try
				{
					var tplaylist = Qobuz.Playlist.Parse(Base.JSON.JsonDecode(file.Tags.First("playlist"))!);
					var tracksooids = file.Tags.First("playlisttracks").Split(_playlisttracksseparators, StringSplitOptions.RemoveEmptyEntries)
														.Select(x => Sooid.Decode(x));

					var name = tplaylist.Name;
					var description = tplaylist.Description;
					var items = await GetStreamingItemsAsync(tracksooids);

					var type = _GetPlaylistType(file.Tags, backend.Type);
					CreatePlaylist(profile: null,
													type: type,
													name: name,
													description: description,
													items: items,
													storagebackendid: backend.UniqueId,
													filekey: TinySooid.Get(file.Key),
													ctime: file.CreationTime,
													mtime: file.ModificationTime,
													usermtime: this.GetUserModificationTime(file),
													isreadonly: tplaylist.GetIsReadOnly(this._state.Qobuz.UserId)
													);
				}
				catch(Exception ex)
				{
					Log.WriteWarning("[playlistcollection] Failed to create readonly qobuz playlist: " + ex);
				}
			}
			else if(file.Type == MediaFileType.Online_Global_KKBox_Playlist)
			{
				try
				{
					var tplaylist = Zalsabex.KKBox.Playlist.Parse(Base.JSON.JsonDecode(file.Tags.First("playlist"))!);
					var tracksooids = file.Tags.First("playlisttracks").Split(_playlisttracksseparators, StringSplitOptions.RemoveEmptyEntries)
														.Select(x => Sooid.Decode(x));

					var name = tplaylist.Title;
					var description = tplaylist.Description;
					var items = await GetStreamingItemsAsync(tracksooids);

					var type = _GetPlaylistType(file.Tags, backend.Type);
					CreatePlaylist(profile: null,
													type: type,
													name: name,
													description: description,
													items: items,
													storagebackendid: backend.UniqueId,
													filekey: TinySooid.Get(file.Key),
													ctime: file.CreationTime,
													mtime: file.ModificationTime,
													usermtime: this.GetUserModificationTime(file),
													isreadonly: tplaylist.GetIsReadOnly(this._state.KKBox.UserId)
													);
				}
				catch(Exception ex)
				{
					Log.WriteWarning("[playlistcollection] Failed to create readonly kkbox playlist: " + ex);
				}
			}
			else if(file.Type == MediaFileType.FileKeyList)
			{
				// The tag check sits outside the try block; a missing tag stops creation with a
				// warning before anything else runs.
				var tags = global::Zalsabex.Broker.PlaylistTagUtils.ReadFileKeyListTags(file, out var missing);
				if (tags == null)
				{
					Log.WriteWarning("[playlistcollection] filekeylist playlist '{0}' on {1} is missing the {2} tag(s), not creating one", file.UserVisiblePath, backend.DisplayName, missing);
					return;
				}

				Log.WriteWarning("[playlistcollection] filekeylist, name: {0}, modificationtime: {1}", tags.Name, file.ModificationTime);

				try
				{
					var type = _GetPlaylistType(file.Tags, backend.Type);
					CreatePlaylist(profile: null,
								   type: type,
								   name: tags.Name,
								   description: null,
								   items: GetFileKeyItems(tags.Tracks, backend.UniqueId),
								   storagebackendid: backend.UniqueId,
								   filekey: TinySooid.Get(file.Key),
								   ctime: file.CreationTime,
								   mtime: file.ModificationTime,
								   usermtime: this.GetUserModificationTime(file),
								   isreadonly: true
								   );
				}
				catch(Exception ex)
				{
					Log.WriteWarning("[playlistcollection] Failed to create readonly filekeylist playlist: " + ex);
				}
			}
		}

		/// <summary>
		/// Creates an empty User playlist. The duplicate check and the creation both run on the
		/// manager's thread, so no other queued operation can interleave between them.
		/// </summary>
		public void CreatePlaylist(Profile profile, string name, string description, bool overwrite_on_duplicate_name, ResultCallback<Api.Playlist> cb_result = null)
		{
			Post(clientcx =>
			{
				if(!_HandleNameDuplicate(profile, global::Zalsabex.Broker.Api.PlaylistType.User, name, overwrite_on_duplicate_name))
				{
					// cb_result defaults to null, so it is checked on the duplicate path too.
					if(cb_result != null)
						clientcx.Post(() => cb_result(Status.Duplicate));
					return;
				}

				var ret = CreatePlaylist(profile, global::Zalsabex.Broker.Api.PlaylistType.User, name, description, Array.Empty<PlaylistItem>());

				if(cb_result != null)
					clientcx.Post(() => cb_result(ret));
			});
		}

		public void CreatePlaylistFromMediaIds(Profile profile, string name, string description, bool overwrite_on_duplicate_name, IEnumerable<long> mediaids, ResultCallback<Api.Playlist> cb_result)
		{
			Post(clientcx =>
			{
				// Tracks are resolved first and the duplicate check runs only afterwards, inside
				// the callback, just before creation.
				_GetPlaylistItems(mediaids.ToList(), items =>
				{
					if(!_HandleNameDuplicate(profile, global::Zalsabex.Broker.Api.PlaylistType.User, name, overwrite_on_duplicate_name))
					{
						if(cb_result != null)
							clientcx.Post(() => cb_result(Status.Duplicate));
						return;
					}

					var ret = CreatePlaylist(profile, global::Zalsabex.Broker.Api.PlaylistType.User, name, description, items);
				
					if(cb_result != null)
						clientcx.Post(() => cb_result(ret));
				});
			});
		}
		
		public void CreatePlaylistFromPlaylist(Profile profile, string name, string description, bool overwrite_on_duplicate_name, Api.Playlist apiplaylist, ResultCallback<Api.Playlist> cb_result)
		{
			Post(clientcx =>
			{
				if(!_HandleNameDuplicate(profile, global::Zalsabex.Broker.Api.PlaylistType.User, name, overwrite_on_duplicate_name))
				{
					clientcx.Post(() => cb_result(Status.Duplicate));
					return;
				}

				// Copying an editorial playlist is reported to analytics. This path reads
				// profile.ProfileId, so it needs a non-null profile.
				if(apiplaylist is ZalsabexEditorialPlaylist)
				{
					EventManager.Instance.Report(new Zalsabex.Analytics.Event()
					{
						Type = "core.music.zalsabex_playlist_copied_to_library",
						Properties =
						{
							{ "profile_id", profile.ProfileId.GuidData.ToString() },
							{ "zalsabex_playlist_name", apiplaylist.Name },
							{ "zalsabex_playlist_id", apiplaylist.PlaylistId.ToString() },
						}
					});
				}

				// A locally held playlist has its items copied synchronously. Any other playlist
				// is fetched through GetItems; entries without a Track are skipped, and a failed
				// fetch is returned as a failed result.
				if(apiplaylist is Playlist)
				{
					var playlist = (Playlist)apiplaylist;
					var ret = CreatePlaylist(profile, global::Zalsabex.Broker.Api.PlaylistType.User, name, description, playlist.CopyItems(this._library.Env));

					if(cb_result != null)
						clientcx.Post(() => cb_result(ret));
				}
				else
				{
					apiplaylist.GetItems((result) =>
					{
						if(result.IsSuccess)
						{
							var ret = CreatePlaylist(profile, global::Zalsabex.Broker.Api.PlaylistType.User, name, description, result.Value.Select(x => x.Track).Where(x => x != null).Select(x => new PlaylistItem(this._library.Env, x, null)));
						
							clientcx.Post(() => cb_result(ret));
						}
						else
						{
							clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.Playlist>(result)));
						}
					});
				}
			});
		}

		public void CreatePlaylistFromZone(Profile profile, string name, string description, bool overwrite_on_duplicate_name, Zone zone, ResultCallback<Api.Playlist> cb_result)
		{
			Post(clientcx =>
			{
				// Each queue entry can hold several tracks, so they are flattened in queue order,
				// and entries without a Track are dropped.
				zone.Queue.GetItems(result =>
				{
					if(result.IsSuccess)
					{
						var ret = CreatePlaylist(profile, global::Zalsabex.Broker.Api.PlaylistType.User, name, description, result.Value.SelectMany(x => x.Tracks).Select(x => x.Track).Where(x => x != null).Select(x => new PlaylistItem(this._library.Env, x, null)));
						
						clientcx.Post(() => cb_result(ret));
					}
					else
					{
						clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.Playlist>(result)));
					}
				});
			});
		}

		public void RemoveItems(Api.Playlist apiplaylist, IEnumerable<Api.PlaylistItem> items)
		{
			Post(clientcx =>
			{
				// The playlist must be a Playlist owned by this manager; any other Api.Playlist
				// makes the cast throw InvalidCastException.
				var playlist = (Playlist)apiplaylist;
				var removeditems = items.Select(x => x.PlaylistItemId).ToList();
				playlist.RemoveItems(_library.Env, removeditems);
				playlist.SetTimestamp(null);
			});
		}
		
		/// <summary>
		/// Shared by all insert operations. An empty item list changes nothing, not even the
		/// timestamp. With no relative item the reference id is null, and the insertion point alone
		/// decides where the items go.
		/// </summary>
		void _FinishInsert(Zalsabex.Broker.Api.Playlist apiplaylist, IEnumerable<PlaylistItem> etoinsert, InsertionPoint insertionpoint, Api.PlaylistItem relative_to_item)
		{
			var itemstoinsert = etoinsert.ToList();
			if(itemstoinsert.Count == 0)
				return;
				
			var playlist = (Playlist)apiplaylist;
			var refid = relative_to_item == null ? (long?)null : relative_to_item.PlaylistItemId;
			playlist.InsertItems(_library.Env, insertionpoint, refid, itemstoinsert);
			playlist.SetTimestamp(null);
		}

		public void InsertAlbums(Api.Playlist apiplaylist, IEnumerable<AlbumBase> ealbums, InsertionPoint insertionpoint, Api.PlaylistItem relative_to_item)
		{
			// The sequence is materialized before Post, so later changes to the caller's
			// collection do not affect the queued insert.
			var albums = ealbums.ToList();
			Post(clientcx => _GetPlaylistItems(albums, items => _FinishInsert(apiplaylist, items, insertionpoint, relative_to_item)));
		}

		public void InsertTracks(Api.Playlist apiplaylist, IEnumerable<Api.TrackBase> etracks, InsertionPoint insertionpoint, Api.PlaylistItem relative_to_item)
		{
			var tracks = etracks.ToList();
			Post(clientcx => _GetPlaylistItems(tracks, items => _FinishInsert(apiplaylist, items, insertionpoint, relative_to_item)));
		}

		public void InsertWorks(Api.Playlist apiplaylist, IEnumerable<WorkBase> eworks, InsertionPoint insertionpoint, Api.PlaylistItem relative_to_item)
		{
			var works = eworks.ToList();
			Post(clientcx => _GetPlaylistItems(works, items => _FinishInsert(apiplaylist, items, insertionpoint, relative_to_item)));
		}

		public void InsertPerformances(Api.Playlist apiplaylist, IEnumerable<Api.PerformanceBase> eperformances, InsertionPoint insertionpoint, Api.PlaylistItem relative_to_item)
		{
			var performances = eperformances.ToList();
			Post(clientcx => _GetPlaylistItems(performances, items => _FinishInsert(apiplaylist, items, insertionpoint, relative_to_item)));
		}

		public void InsertPerformers(Api.Playlist apiplaylist, IEnumerable<PerformerBase> eperformers, InsertionPoint insertionpoint, Api.PlaylistItem relative_to_item)
		{
			var performers = eperformers.ToList();
			// The false flag resolves tracks by performer, while InsertComposers passes true to
			// resolve them by composer.
			Post(clientcx => _GetPlaylistItems(performers, items => _FinishInsert(apiplaylist, items, insertionpoint, relative_to_item), treat_performers_as_composers: false));
		}

		public void InsertPlaylists(Api.Playlist apiplaylist, IEnumerable<Api.Playlist> eplaylists, InsertionPoint insertionpoint, Api.PlaylistItem relative_to_item)
		{
			var playlists = eplaylists.ToList();
			Post(clientcx => _GetPlaylistItems(playlists, items => _FinishInsert(apiplaylist, items, insertionpoint, relative_to_item)));
		}

		public void InsertComposers(Api.Playlist apiplaylist, IEnumerable<PerformerBase> ecomposers, InsertionPoint insertionpoint, Api.PlaylistItem relative_to_item)
		{
			var composers = ecomposers.ToList();
			Post(clientcx => _GetPlaylistItems(composers, items => _FinishInsert(apiplaylist, items, insertionpoint, relative_to_item), treat_performers_as_composers: true));
		}

		public void InsertMedia(Api.Playlist apiplaylist, IEnumerable<long> emediaids, InsertionPoint insertionpoint, Api.PlaylistItem relative_to_item)
		{
			var mediaids = emediaids.ToList();
			Post(clientcx => _GetPlaylistItems(mediaids, items => _FinishInsert(apiplaylist, items, insertionpoint, relative_to_item)));
		}
		
		public void MoveItemsFromPlaylist(Api.Playlist from_playlist, Api.Playlist to_playlist, IEnumerable<Api.PlaylistItem> items, InsertionPoint insertionpoint, Api.PlaylistItem relative_to_item)
		{			
			// Queued without a client context, because no callback is reported.
			this.Post(() =>
			{
				var apifrom = (Playlist)from_playlist;
				var apito = (Playlist)to_playlist;
                
				var removeditems = items.Select(x => x.PlaylistItemId).ToList();
				
				// Items are copied before they are removed from the source, so the copies still
				// exist to be inserted into the target.
				var copieditems = apifrom.CopyItems(_library.Env, removeditems);

				var refid = relative_to_item == null ? (long?)null : relative_to_item.PlaylistItemId;
				apifrom.RemoveItems(_library.Env, removeditems);
				apito.InsertItems(_library.Env, insertionpoint, refid, copieditems);
				apifrom.SetTimestamp(null);
				apito.SetTimestamp(null);
			});
		}

		public void CopyItemsFromPlaylist(Api.Playlist from_playlist, global::Zalsabex.Broker.Api.Playlist to_playlist, IEnumerable<Api.PlaylistItem> items, InsertionPoint insertionpoint, Api.PlaylistItem relative_to_item)
		{			
			Post(clientcx =>
			{
				var apifrom = (Playlist)from_playlist;
				var apito = (Playlist)to_playlist;
                
				var removeditems = items.Select(x => x.PlaylistItemId).ToList();
				// The source playlist is left untouched; only the target receives new copies.
				var copieditems = apifrom.CopyItems(_library.Env, removeditems);
				var refid = relative_to_item == null ? (long?)null : relative_to_item.PlaylistItemId;
				apito.InsertItems(_library.Env, insertionpoint, refid, copieditems);
				apito.SetTimestamp(null);
			});
		}

		public void MoveItems(Api.Playlist apiplaylist, IEnumerable<Api.PlaylistItem> items, InsertionPoint insertionpoint, Api.PlaylistItem relative_to_item, ResultCallback cb_done)
		{
			Post(clientcx =>
			{
				var playlist = (Playlist)apiplaylist;
				var removeditems = items.Select(x => x.PlaylistItemId).ToList();
				var copieditems = playlist.RemoveItems(_library.Env, removeditems); // remove the items
				var refid = relative_to_item == null ? (long?)null : relative_to_item.PlaylistItemId;
				playlist.RemoveItems(_library.Env, removeditems);
				playlist.InsertItems(_library.Env, insertionpoint, refid, copieditems);
				playlist.SetTimestamp(null);
				// cb_done is optional, and when given it receives Success.
				if (cb_done != null)
				{
						clientcx.Post(() =>
						{
						    cb_done(Status.Success);
						});
				}
			});
		}

		/// <summary>
		/// The playlist's own Delete decides the result, which is forwarded unchanged to the client
		/// context.
		/// </summary>
		public void Delete(Api.Playlist apiplaylist, ResultCallback cb_result)
		{
			Post(clientcx =>
			{
				((Playlist)apiplaylist).Delete(_library.Env, result =>
					{
						clientcx.Post(() => cb_result(result));
					});
			});
		}

		public void SetDescription(Api.Playlist apiplaylist, string new_description, ResultCallback cb_result)
		{
			Post(clientcx =>
			{
				var playlist = (Playlist)apiplaylist;

				// An unchanged description reports success without updating anything or touching
				// the timestamp.
				if(new_description == playlist.Description)
				{
					clientcx.Post(() => cb_result(Status.Success));
					return;
				}

				// Client edits pass the current time, while storage resyncs pass null.
				playlist.UpdateDescription(_library.Env, new_description, TimestampUtil.Get());
				playlist.SetTimestamp(null);
				clientcx.Post(() => cb_result(Status.Success));
			});
		}

		public void SetProfile(Api.Playlist apiplaylist, Profile profile, ResultCallback cb_result)
		{
			Post(clientcx =>
			{
				var playlist = (Playlist)apiplaylist;

				// An unchanged profile reports success and leaves the playlist as it is.
				if(profile == playlist.Profile)
				{
					clientcx.Post(() => cb_result(Status.Success));
					return;
				}

				playlist.UpdateProfile(_library.Env, profile, null);
				playlist.SetTimestamp(null);
				clientcx.Post(() => cb_result(Status.Success));
			});
		}

		public void Rename(Api.Playlist apiplaylist, string name, bool overwrite_on_duplicate_name, ResultCallback cb_result)
		{
			Post(clientcx =>
			{
				var playlist = (Playlist)apiplaylist;

				if(name == playlist.Name)
				{
					clientcx.Post(() => cb_result(Status.Success));
					return;
				}

				// The playlist's own id is excluded, so it never counts as a duplicate of itself.
				// With overwrite set, another playlist with a clashing name is deleted before the
				// rename.
				if(!_HandleNameDuplicate(apiplaylist.Profile, playlist.Type, name, overwrite_on_duplicate_name, playlist.PlaylistId))
				{
					clientcx.Post(() => cb_result(Status.Duplicate));
					return;
				}
				
				playlist.UpdateName(_library.Env, name, TimestampUtil.Get());
				playlist.SetTimestamp(null);
				clientcx.Post(() => cb_result(Status.Success));
			});
		}

		/// <summary>
		/// Looks for a playlist with the same sort key, type and profile, where a null profile
		/// matches only null. It returns true when the caller may proceed. With overwrite set, the
		/// first match found is marked deleted and the caller proceeds; without it, the caller gets
		/// false.
		/// </summary>
		bool _HandleNameDuplicate(Profile profile, global::Zalsabex.Broker.Api.PlaylistType type, string name, bool overwrite_on_duplicate_name, Sooid? ignoreplaylist = null)
		{
			var sortkey = KeyNameHelper.DefaultSortKey(name);
			var duplicateplaylist = _playlists.Values.FirstOrDefault(x => (!ignoreplaylist.HasValue || x.PlaylistId != ignoreplaylist.Value) && x.SortKey == sortkey && x.Type == type && x.Profile == profile);

			if(duplicateplaylist != null)
			{
				if (overwrite_on_duplicate_name)
					duplicateplaylist.InternalDelete(_library.Env);
				else
					return false;
			}
			return true;
		}
		
		/// <summary>
		/// Increments this profile's hit count and writes the new count to the database. A profile
		/// with no entry starts at 0, so its first activation stores 1.
		/// </summary>
		public void NotifyPlaylistActive(Sooid profileid, Sooid playlistid)
		{
			Post(() =>
			{
				Playlist playlist;
				if(this._playlists.TryGetValue(playlistid, out playlist))
				{
					int hits;

					playlist.ProfileHitCount.TryGetValue(profileid, out hits);
					hits++;
					playlist.ProfileHitCount[profileid] = hits;

					this._library.PlaylistDb.Put(new PlaylistHitCount(profileid, playlistid, hits));
				}
			});
		}

		/// <summary>
		/// Returns at most count playlists that this profile has used at least once, highest hit
		/// count first.
		/// </summary>
		public void GetTopPlaylists(Sooid profileid, int count, ResultCallback<DataList<Api.Playlist>> cb_result)
		{
			Post(queue =>
			{
				var ret = this._playlists.Values.Where(p => p.GetHitCount(profileid) > 0)
					.OrderByDescending(p => p.GetHitCount(profileid)).Take(count).Select(x => (Api.Playlist)x).ToDataList();

				queue.Post(() => cb_result(ret));
			});
		}

		/// <summary>
		/// Counts outstanding requests. left starts at 1 as a guard, each remote playlist adds 1,
		/// and the final finish() removes the guard. Example: with two remote playlists left
		/// reaches 3, and the two callbacks plus the last call bring it to 0, so cb_items runs
		/// once. Items from remote playlists are appended in completion order.
		/// </summary>
		void _GetPlaylistItems(IList<Api.Playlist> playlists, Callback<IList<PlaylistItem>> cb_items)
		{
			int left = 1;
			var ret = new List<PlaylistItem>();
			Action finish = () => 
			{
				if(--left == 0)
				{
					cb_items(ret);
				}				
			};

			foreach(var playlist in playlists)
			{
				var apiplaylist = playlist as Playlist;

				if(apiplaylist != null)
				{
					// Local playlists contribute copies of their items at once, in input order.
					ret.AddRange(apiplaylist.CopyItems(this._library.Env));					
				}
				else
				{
					left++;
					playlist.GetItems(result =>
					{
						if(result.IsSuccess)
						{
							// A failed fetch contributes nothing, but it still calls finish so the
							// count can reach zero.
							ret.AddRange(result.Value.Select(x => x.Track).Where(x => x != null).Select( x => new PlaylistItem(this._library.Env, x, null) ));
						}
						finish();
					});
				}
			}
			
			finish();
		}
		
		/// <summary>
		/// Turns each media entry's Track into a new item without an item id.
		/// </summary>
		List<PlaylistItem> _GetPlaylistItems(IEnumerable<TrackMedia> mediaitems)
		{
			return mediaitems.Select(x => x.Track).Select(x => new PlaylistItem(this._library.Env, x, null)).ToList();
		}

		void _GetPlaylistItems(IList<long> mediaids, Callback<IList<PlaylistItem>> cb_items)
		{
			// A failed lookup yields an empty list. An insert then changes nothing, and
			// CreatePlaylistFromMediaIds creates an empty playlist.
			_state.PlaybackManager.CreateTracks(Sooid.Empty, mediaids.ToList(), result =>
			{
				if(result.IsSuccess)
					cb_items(_GetPlaylistItems(result.Value));
				else
					cb_items(Array.Empty<PlaylistItem>());
			});
		}

		void _GetPlaylistItems(IList<AlbumBase> albums, Callback<IList<PlaylistItem>> cb_items)
		{
			_state.PlaybackManager.CreateTracksFromAlbums(Sooid.Empty, albums.ToList(), result =>
			{
				if(result.IsSuccess)
					cb_items(_GetPlaylistItems(result.Value));
				else
					cb_items(Array.Empty<PlaylistItem>());
			});		
		}

		void _GetPlaylistItems(IList<TrackBase> tracks, Callback<IList<PlaylistItem>> cb_items)
		{
			_state.PlaybackManager.CreateTracksFromTracks(Sooid.Empty, tracks.ToList(), result =>
			{
				if(result.IsSuccess)
					cb_items(_GetPlaylistItems(result.Value));
				else
					cb_items(Array.Empty<PlaylistItem>());
			});		
		}

		void _GetPlaylistItems(IList<WorkBase> works, Callback<IList<PlaylistItem>> cb_items)
		{
			_state.PlaybackManager.CreateTracksFromWorks(Sooid.Empty, works.ToList(), result =>
			{
				if(result.IsSuccess)
					cb_items(_GetPlaylistItems(result.Value));
				else
					cb_items(Array.Empty<PlaylistItem>());
			});		
		}

		void _GetPlaylistItems(IList<PerformanceBase> performances, Callback<IList<PlaylistItem>> cb_items)
		{
			_state.PlaybackManager.CreateTracksFromPerformances(Sooid.Empty, performances.ToList(), result =>
			{
				if(result.IsSuccess)
					cb_items(_GetPlaylistItems(result.Value));
				else
					cb_items(Array.Empty<PlaylistItem>());
			});		
		}

		/// <summary>
		/// The flag picks which playback manager lookup resolves the given people into tracks.
		/// </summary>
		void _GetPlaylistItems(IList<PerformerBase> performers, Callback<IList<PlaylistItem>> cb_items, bool treat_performers_as_composers)
		{
			if(treat_performers_as_composers)
			{
				_state.PlaybackManager.CreateTracksFromComposers(Sooid.Empty, performers.ToList(), result =>
				{
					if(result.IsSuccess)
						cb_items(_GetPlaylistItems(result.Value));
					else
						cb_items(Array.Empty<PlaylistItem>());
				});		
			}
			else
			{
				_state.PlaybackManager.CreateTracksFromPerformers(Sooid.Empty, performers.ToList(), result =>
				{
					if(result.IsSuccess)
						cb_items(_GetPlaylistItems(result.Value));
					else
						cb_items(Array.Empty<PlaylistItem>());
				});
			}
		}
		
		/// <summary>
		/// Static field, so every instance and every shallow copy shares one handler list.
		/// </summary>
		static Event<Action<global::Zalsabex.Broker.Api.Playlists>> ChangedEvent = new Event<Action<global::Zalsabex.Broker.Api.Playlists>>();
		/// <summary>
		/// Raises Changed through the base class's event helpers, passing this manager as the
		/// Playlists interface.
		/// </summary>
		internal void OnChanged() { FireEvent(ChangedEvent, h => h((global::Zalsabex.Broker.Api.Playlists)this)); }
		event Action<global::Zalsabex.Broker.Api.Playlists> global::Zalsabex.Broker.Api.Playlists.Changed { add { AddHandler(ChangedEvent, value); } remove { RemoveHandler(ChangedEvent, value); } }
		
		/// <summary>
		/// This manager keeps no folders: the folder list is always empty and the root folder is
		/// null.
		/// </summary>
		public DataList<PlaylistFolder> AllPlaylistFolders { get { return EmptyDataList<PlaylistFolder>.Instance; } }
		public PlaylistFolder RootFolder { get { return null; } }
		/// <summary>
		/// These operations answer NotImplemented synchronously on the caller's thread, without
		/// Post and without a client context.
		/// </summary>
		public void GetPlaylistFolder(Sooid playlistFolderId, ResultCallback<PlaylistFolder> cb_result) { cb_result(Status.NotImplemented); }

		public void CreatePlaylistFromParameters(PlaylistParameters parameters, ResultCallback<Api.Playlist> cb_result) { cb_result(Status.NotImplemented); }
		public void MatchUnplayableTracks(Api.Playlist playlist_to_fix, ResultCallback<PlaylistInsertionResult> cb_result) { cb_result(Status.NotImplemented); }
		public void CopyItemsFromPlaylist(Api.Playlist from_playlist, Api.Playlist to_playlist, IEnumerable<Api.PlaylistItem> items, InsertionPoint insertionpoint, Api.PlaylistItem relative_to_item, ResultCallback<PlaylistInsertionResult> cb_result) { cb_result(Status.NotImplemented); }
		public void MoveItem(Api.Playlist apiplaylist, Api.PlaylistItem item, InsertionPoint insertionpoint, Api.PlaylistItem relative_to_item, ResultCallback cb_done) { cb_done(Status.NotImplemented); }
		public void Rename(Api.Playlist apiplaylist, string name, ResultCallback cb_result) { cb_result(Status.NotImplemented); }
		public void GetRootPlaylistFolder(ResultCallback<PlaylistFolder> cb_result) { cb_result(Status.NotImplemented); }
		public void NewFolder(string name, Sooid folderid, Sooid parentid, ResultCallback<PlaylistFolder> cb_result) { cb_result(Status.NotImplemented); }
		public void NewFolder(string name, Sooid parentid, ResultCallback<PlaylistFolder> cb_result) { cb_result(Status.NotImplemented); }
		public void MoveFolder(Sooid folderid, Sooid destinationid, ResultCallback<PlaylistFolder> cb_result) { cb_result(Status.NotImplemented); }
		public void DeleteFolder(Sooid folderid, ResultCallback<PlaylistFolder> cb_result) { cb_result(Status.NotImplemented); }
		public void RenameFolder(Sooid folderid, string new_name, ResultCallback<PlaylistFolder> cb_result) { cb_result(Status.NotImplemented); }
		public void MovePlaylist(Api.Playlist playlist, Sooid destination_sooid, ResultCallback<Api.Playlist> cb_result) { cb_result(Status.NotImplemented); }
		public void InsertAlbums(Api.Playlist apiplaylist, IEnumerable<AlbumBase> ealbums, InsertionPoint insertionpoint, Api.PlaylistItem relative_to_item, ResultCallback<PlaylistInsertionResult> cb_result) { cb_result(Status.NotImplemented); }
		public void InsertTracks(Api.Playlist apiplaylist, IEnumerable<TrackBase> etracks, InsertionPoint insertionpoint, Api.PlaylistItem relative_to_item, ResultCallback<PlaylistInsertionResult> cb_result) { cb_result(Status.NotImplemented); }
		public void InsertWorks(Api.Playlist apiplaylist, IEnumerable<WorkBase> eworks, InsertionPoint insertionpoint, Api.PlaylistItem relative_to_item, ResultCallback<PlaylistInsertionResult> cb_result) { cb_result(Status.NotImplemented); }
		public void InsertPerformances(Api.Playlist apiplaylist, IEnumerable<PerformanceBase> eperformances, InsertionPoint insertionpoint, Api.PlaylistItem relative_to_item, ResultCallback<PlaylistInsertionResult> cb_result) { cb_result(Status.NotImplemented); }
		public void InsertPerformers(Api.Playlist apiplaylist, IEnumerable<PerformerBase> eperformers, InsertionPoint insertionpoint, Api.PlaylistItem relative_to_item, ResultCallback<PlaylistInsertionResult> cb_result) { cb_result(Status.NotImplemented); }
		public void InsertPlaylists(Profile profile, Api.Playlist apiplaylist, IEnumerable<Api.Playlist> eplaylists, InsertionPoint insertionpoint, Api.PlaylistItem relative_to_item, ResultCallback<PlaylistInsertionResult> cb_result) { cb_result(Status.NotImplemented); }
		public void InsertComposers(Api.Playlist apiplaylist, IEnumerable<PerformerBase> ecomposers, InsertionPoint insertionpoint, Api.PlaylistItem relative_to_item, ResultCallback<PlaylistInsertionResult> cb_result) { cb_result(Status.NotImplemented); }
		public void InsertMedia(Api.Playlist apiplaylist, IEnumerable<long> emediaids, InsertionPoint insertionpoint, Api.PlaylistItem relative_to_item, ResultCallback<PlaylistInsertionResult> cb_result) { cb_result(Status.NotImplemented); }
		public void UpdatePlaylist(Api.Playlist playlist, PlaylistParameters parameters, ResultCallback cb_result) { cb_result(Status.NotImplemented); }
        /// <summary>
        /// Logs a warning and then throws NotImplementedException.
        /// </summary>
        public void ReplaceTracksForMobile(Playlist playlist, IList<PlaylistItem> oldItems, IList<PlaylistItem> newItems)
        {
			Log.WriteWarning("ReplaceTracksForMobile called for PlaylistManager V1 -- this shouldn't be possible");
			throw new NotImplementedException();
		}
		
        /// <summary>
        /// Every folder id, including null, maps to the User playlist type.
        /// </summary>
        public global::Zalsabex.Broker.Api.PlaylistType FolderIdToPlaylistType(Sooid? folderid) { return global::Zalsabex.Broker.Api.PlaylistType.User; }
        public void CheckDuplicate(PlaylistDuplicateCheckParameters parameters, ResultCallback<PlaylistDuplicateCheckResult> cb_result) { cb_result(Status.NotImplemented); }
        public void InsertMediaUnified(Api.Playlist playlist, PlaylistInsertionParameters parameters, ResultCallback<PlaylistInsertionResult> cb_result) { cb_result(Status.NotImplemented); }

		/// <summary>
		/// Logs a warning and then throws NotImplementedException; SupportsPlaylistImprover reports
		/// false for this manager.
		/// </summary>
		public void GeneratePlaylistImprover(Api.Playlist apiplaylist, ResultCallback cb_result)
		{
			Log.WriteWarning("GeneratePlaylistImprover called for PlaylistManager V1 -- this shouldn't be possible");
			throw new NotImplementedException();
		}

		/// <summary>
		/// Logs a warning and then throws NotImplementedException, in the same way as
		/// GeneratePlaylistImprover.
		/// </summary>
		public void ReleasePlaylistImprover(Api.Playlist apiplaylist, ResultCallback cb_result)
		{
			Log.WriteWarning("ReleasePlaylistImprover called for PlaylistManager V1 -- this shouldn't be possible");
			throw new NotImplementedException();
		}
	}
}
