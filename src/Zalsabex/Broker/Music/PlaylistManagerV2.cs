/*
 * Keeps the in-memory set of playlists and playlist folders, loads them from the playlist
 * database, and exposes sorted client-visible lists of them. Load reads every folder first,
 * ensures the default folders exist, links folder parents, then builds playlists and applies hit
 * counts. Changes made on the objects are flushed in EndMutation, which saves or deletes dirty
 * playlists and folders, refreshes their place in the client lists and re-sorts once when needed.
 * Lookups are posted to the manager's thread and answered through the caller's ClientContext,
 * falling back to streaming services or editorial playlists for ids not held locally. The Library
 * setter must run before Load, CreatePlaylist or EndMutation, which all dereference it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.KKBox;
using Zalsabex.Concurrency;
using Zalsabex.Storage;
using API = Zalsabex.Broker.Api;
using Eldelin.Broker.Music;

#nullable enable
namespace Zalsabex.Broker.Music;

public partial class PlaylistManagerV2 : SharedObject<PlaylistManagerV2, MediaThread>, API::Playlists, IPlaylistManager
{
	/// <summary>
	/// Supplies media availability, load status, configuration and the streaming service clients
	/// used for lookups.
	/// </summary>
	private readonly State _state;

	/// <summary>
	/// Assigned only through the Library setter; null until then.
	/// </summary>
	private Library _library = null!;

	/// <summary>
	/// Set by every playlist call of _UpdateClientLists; EndMutation sorts both lists once and
	/// clears it, so many updates in one mutation cost a single sort.
	/// </summary>
	private bool _clientlistsneedsort;

	/// <summary>
	/// Read once at construction from a feature bit, with 1000 passed as the default.
	/// </summary>
	private int _playlist_folder_depth_limit;

	/// <summary>
	/// Set during Load by _EnsureDefaultFoldersExist; CreatePlaylist uses it when no folder id is
	/// given or the given id is unknown.
	/// </summary>
	private PlaylistFolder _rootplaylistfolder = null!;

	/// <summary>
	/// Time of the last push of playlist counts; null forces the next _UpdatePushData call to push.
	/// </summary>
	private DateTime? _last_update_push_data;

	/// <summary>
	/// True while a deferred push is scheduled, so further calls in that window do nothing.
	/// </summary>
	private bool _push_data_timer_pending;

	/// <summary>
	/// Every playlist held, including ones hidden from the client lists by deletion or an
	/// unavailable location; deleted entries leave only when EndMutation saves them.
	/// </summary>
	private readonly Dictionary<Sooid, Playlist> _playlists = new Dictionary<Sooid, Playlist>();

	private readonly Dictionary<Sooid, long> _poison_repair_attempts = new Dictionary<Sooid, long>();

	/// <summary>
	/// Visible playlists only; filled solely by _UpdateClientLists, so it holds nothing but
	/// Playlist instances.
	/// </summary>
	private readonly SharedList<API::Playlist> _allplaylists = new SharedList<API::Playlist>();

	/// <summary>
	/// Subset of _allplaylists whose type is 5.
	/// </summary>
	private readonly SharedList<API::Playlist> _localplaylists = new SharedList<API::Playlist>();

	// The folder ids and folder tables, as the older PlaylistManagerV2.OlderApi.cs (kept out) declares
	// them.
	private static readonly char[] _newline_separators = new char[] { '\n' };

	/// <summary>
	/// Fixed ids of the default folders, so _EnsureDefaultFoldersExist finds the same folders after
	/// a reload instead of creating new ones.
	/// </summary>
	public static readonly Sooid RootFolderId = new Sooid((byte) 10, new Guid("2fbd43db-3328-4514-91b5-3303e447c95c"));
	public static readonly Sooid TidalFolderId = new Sooid((byte) 10, new Guid("18fc3727-46a8-40ec-928b-6583e3ca8a0d"));
	public static readonly Sooid QobuzFolderId = new Sooid((byte) 10, new Guid("34f1b154-adc4-4257-8a11-406ce6b80a9a"));
	public static readonly Sooid KKBoxFolderId = new Sooid((byte) 10, new Guid("31ea0fa4-dda3-426a-94f1-1cea2b3ae73a"));
	public static readonly Sooid ITunesFolderId = new Sooid((byte) 10, new Guid("81b052ec-44f1-47b7-a78d-dcfdfe2c9428"));
	public static readonly Sooid ImportedFolderId = new Sooid((byte) 10, new Guid("7dd5ebeb-7ab7-439d-8d77-32b8efd0a68b"));

	/// <summary>
	/// Static, so this table and _allplaylistfolders are shared by every instance of the class;
	/// Clear empties them too.
	/// </summary>
	private static readonly Dictionary<Sooid, PlaylistFolder> _playlistfolders = new Dictionary<Sooid, PlaylistFolder>();

	private static readonly SharedList<API::PlaylistFolder> _allplaylistfolders = new SharedList<API::PlaylistFolder>();

	private static Event<Action<API::Playlists>> ChangedEvent = new Event<Action<API::Playlists>>();

	public int DatabaseMigrationVersion => 2;

	/// <summary>
	/// Calls each registered Changed handler with this manager.
	/// </summary>
	internal void OnChanged()
	{
		FireEvent(ChangedEvent, delegate(Action<Zalsabex.Broker.Api.Playlists> h)
		{
			h(this);
		});
	}

	/// <summary>
	/// The interface event stores handlers in the static ChangedEvent.
	/// </summary>
	event Action<API::Playlists>? API::Playlists.Changed
	{
		add
		{
			AddHandler(ChangedEvent, value);
		}
		remove
		{
			RemoveHandler(ChangedEvent, value);
		}
	}

	public PlaylistManagerV2(State state)
	{
		_state = state;
		// Visibility depends on media availability, so a change must recompute every playlist's
		// client-list membership.
		_state.IsMediaAvailableChanged += new Action<State>(ev_ismediaavailable_changed);
		_playlist_folder_depth_limit = BitsManagement.Bits.Get("zalsabex.broker.core.playlist_folder_depth_limit.prod").GetInt(1000);
	}

	/// <summary>
	/// Pushes counts at most once per ten minutes. At t=0 a call pushes; at t=3 min it schedules a
	/// ten-minute timer; at t=5 min it returns at once because a timer is pending; at t=13 min the
	/// timer clears the stamp and pushes again.
	/// </summary>
	private void _UpdatePushData()
	{
		if (_push_data_timer_pending)
		{
			return;
		}
		DateTime date = DateTime.UtcNow;
		if (!_last_update_push_data.HasValue || date - _last_update_push_data.Value > TimeSpan.FromMinutes(10.0))
		{
			_last_update_push_data = date;
			// The array alternates keys and values: three pairs, with folder count taken from the
			// static folder table.
			DeviceMap.Instance.ChangeMyInfo("playlist", new JDictionary(new object[6] { "playlists", _allplaylists.Count, "playlist_folders", _playlistfolders.Count, "smart_playlists", Enumerable.Count(_allplaylists, (API::Playlist x) => x.Type == (API::PlaylistType)15) }));
			return;
		}
		if (!_push_data_timer_pending)
		{
			_push_data_timer_pending = true;
			// The callback nulls the stamp so the recursive call passes the time check and pushes.
			CallingThread.Current.AddOneShotTimer(TimeSpan.FromMinutes(10.0), delegate
			{
				_push_data_timer_pending = false;
				_last_update_push_data = null;
				_UpdatePushData();
			});
		}
	}

	/// <summary>
	/// Empties the tables without resetting _rootplaylistfolder, which stays pointing at the old
	/// root.
	/// </summary>
	public void Clear()
	{
		_playlists.Clear();
		_allplaylists.Clear();
		_localplaylists.Clear();
		_playlistfolders.Clear();
		_allplaylistfolders.Clear();
	}

	/// <summary>
	/// Maps the folder type of a known folder to a playlist type; unknown ids, a null id and other
	/// folder types all give 5. A folder of type 5, as the default TIDAL folder is created, gives
	/// 10, the same type _GetPlaylistType gives a Tidal backend.
	/// </summary>
	public PlaylistType FolderIdToPlaylistType(Sooid? folderid)
	{
		if (folderid.HasValue && _playlistfolders.TryGetValue(folderid.Value, out var value))
		{
			PlaylistFolderType folderType = value.FolderType;
			if (folderType == (PlaylistFolderType)5)
			{
				return (PlaylistType)10;
			}
			if (folderType == (PlaylistFolderType)6)
			{
				return (PlaylistType)12;
			}
			if (folderType == (PlaylistFolderType)7)
			{
				return (PlaylistType)14;
			}
			if (folderType == (PlaylistFolderType)4)
			{
				return (PlaylistType)1;
			}
			if (folderType == (PlaylistFolderType)3)
			{
				return (PlaylistType)11;
			}
		}
		return (PlaylistType)5;
	}

	/// <summary>
	/// The lookup runs on the manager's thread; the callback is posted back to the caller's context
	/// in both the found and not-found case.
	/// </summary>
	public void GetPlaylistFolder(Sooid playlistFolderId, ResultCallback<API::PlaylistFolder> cb_result)
	{
		Post(delegate(ClientContext clientcx)
		{
			_playlistfolders.TryGetValue(playlistFolderId, out var value);
			if ((object?)value != null)
			{
				clientcx.Post(delegate
				{
					cb_result(new Result<API::PlaylistFolder>(value));
				});
			}
			else
			{
				clientcx.Post(delegate
				{
					cb_result(new Result<API::PlaylistFolder>(Status.NotFound));
				});
			}
		});
	}

	public void GetPlaylist(Sooid playlistId, ResultCallback<API::Playlist> cb_result)
	{
		Post(delegate(ClientContext clientcx)
		{
			FinishGetPlaylistById(playlistId, clientcx, cb_result);
		});
	}

	/// <summary>
	/// A non-service Playlist is returned as passed; anything else is resolved again by id.
	/// </summary>
	public void GetPlaylist(API::PlaylistBase playlist, ResultCallback<API::Playlist> cb_result)
	{
		Post(delegate(ClientContext clientcx)
		{
			if (playlist is API::Playlist playlist2 && !playlist2.Type.IsServicePlaylist())
			{
				clientcx.Post(delegate
				{
					cb_result(new Result<API::Playlist>(playlist as API::Playlist));
				});
			}
			else
			{
				FinishGetPlaylistById(playlist.PlaylistId, clientcx, cb_result);
			}
		});
	}

	/// <summary>
	/// Searches the visible list first. If the id is absent there but held as a streaming playlist,
	/// it waits for all three service logins plus 50 ms and searches again. Otherwise it dispatches
	/// on the id type, each remote branch also requiring its service to be supported, and every
	/// outcome is posted to the caller's context.
	/// </summary>
	private async void FinishGetPlaylistById(Sooid playlistId, ClientContext clientcx, ResultCallback<API::Playlist> cb_result)
	{
		API::Playlist localplaylist = _allplaylists.Where((API::Playlist x) => ((API::PlaylistBase)x).PlaylistId == playlistId).FirstOrDefault();
		if (localplaylist == null && _playlists.TryGetValue(playlistId, out Playlist value) && value != null && value.IsStreaming)
		{
			Log.WriteInfo("[library/playlist] waiting for login for playlist {0}", playlistId);
			await Task.WhenAll(_state.Tidal.WaitForLogin(), _state.KKBox.WaitForLogin(), _state.Qobuz.WaitForLogin());
			await Task.Delay(50);
			localplaylist = _allplaylists.Where((API::Playlist x) => ((API::PlaylistBase)x).PlaylistId == playlistId).FirstOrDefault();
		}
		if (localplaylist != null)
		{
			// A streaming playlist found locally is returned immediately; its sync starts with an
			// empty callback and is not awaited.
			if (localplaylist is Playlist playlist2 && playlist2.IsStreaming)
			{
				playlist2.SyncPlaylist(delegate
				{
				});
			}
			clientcx.Post(delegate
			{
				cb_result(new Result<API::Playlist>(localplaylist));
			});
		}
		else if (!Zalsabex.Broker.Api.Utils.IsPlaylistId(playlistId))
		{
			// Ids that are not playlist ids get NotFound before any service is asked.
			Log.WriteWarning("[library/playlist] id is not a playlist {0}", playlistId);
			clientcx.Post(delegate
			{
				cb_result((Result<API::Playlist>)Status.NotFound);
			});
		}
		else if (playlistId.Type == 169 && _state.Config.TidalSupported)
		{
			_state.Tidal.GetPlaylist(playlistId, delegate(Result<API::Playlist> result)
			{
				clientcx.Post(delegate
				{
					cb_result(result);
				});
			});
		}
		else if (playlistId.Type == 165 && _state.Config.TidalSupported)
		{
			_state.Tidal.GetMix(playlistId, delegate(Result<API::Playlist> result)
			{
				clientcx.Post(delegate
				{
					cb_result(result);
				});
			});
		}
		else if (playlistId.Type == 203 && _state.Config.QobuzSupported)
		{
			_state.Qobuz.GetPlaylist(playlistId, delegate(Result<API::Playlist> result)
			{
				clientcx.Post(delegate
				{
					cb_result(result);
				});
			});
		}
		else if (KKBoxUtils.IsKKBoxPlaylist(playlistId) && _state.Config.KKBoxSupported)
		{
			_state.KKBox.GetPlaylistAny(playlistId, delegate(Result<API::Playlist> result)
			{
				clientcx.Post(delegate
				{
					cb_result(result);
				});
			});
		}
		else if (playlistId.Type == 131)
		{
			// Ids of this type are resolved through the library's editorial lookup, with no
			// support flag checked.
			_library.LibraryApi.GetZalsabexEditorialPlaylist(playlistId, delegate(Result<API::Playlist> result)
			{
				clientcx.Post(delegate
				{
					cb_result(result);
				});
			});
		}
		else
		{
			Log.WriteWarning("[library/playlist] playlist not found {0}", playlistId);
			clientcx.Post(delegate
			{
				cb_result((Result<API::Playlist>)Status.NotFound);
			});
		}
	}

	/// <summary>
	/// Unlike AllPlaylists, this also finds deleted-but-unsaved and unavailable playlists.
	/// </summary>
	public bool TryGetPlaylist(Sooid id, out Playlist playlist)
	{
		return _playlists.TryGetValue(id, out playlist);
	}

	public Playlist? GetPlaylistById(Sooid id)
	{
		if (_playlists.TryGetValue(id, out Playlist value))
		{
			return value;
		}
		return null;
	}

	/// <summary>
	/// Write-only; the value is only read back through _library.
	/// </summary>
	public Library Library
	{
		set
		{
			_library = value;
		}
	}

	/// <summary>
	/// Visibility depends on whether each playlist's location is available, so every playlist is
	/// rechecked. It is marked dirty without requesting a save.
	/// </summary>
	private void ev_ismediaavailable_changed(State state)
	{
		foreach (Playlist value in _playlists.Values)
		{
			_UpdateClientLists(value);
			value.Dirty(needssave: false);
		}
	}

	/// <summary>
	/// A missing folder id becomes the root id. The record is written to the database before the
	/// playlist is registered. An unknown folder id attaches the playlist to the root folder while
	/// its own folder id keeps the value passed. Analytics are reported only when the type has an
	/// analytics name, and items is enumerated again to count it.
	/// </summary>
	public Playlist CreatePlaylist(Profile profile, PlaylistType type, string name, string? description, IEnumerable<PlaylistItem> items, Guid? storagebackendid = null, long? filekey = null, long? ctime = null, long? mtime = null, long? usermtime = null, PlaylistSyncData? syncinfo = null, Sooid? playlistid = null, Sooid? playlistfolderid = null, bool isreadonly = false, AlbumQueryCriteria? albumcriteria = null, TrackQueryCriteria? trackcriteria = null)
	{
		if (!playlistfolderid.HasValue)
		{
			playlistfolderid = _rootplaylistfolder.PlaylistFolderId;
		}
		Playlist playlist = new Playlist(_library.Env, type, name, description, items, storagebackendid, filekey, ctime, mtime, syncinfo, profile, usermtime, playlistid, playlistfolderid, isreadonly, albumcriteria, trackcriteria);
		_library.PlaylistDb.Put(playlist.ToDataMessage());
		if (playlistfolderid.HasValue && _playlistfolders.TryGetValue(playlistfolderid.Value, out var value))
		{
			value.AddPlaylist(playlist);
			value.SetTimestamp(null, propagate: true);
		}
		else
		{
			_rootplaylistfolder.AddPlaylist(playlist);
			_rootplaylistfolder.SetTimestamp(null, propagate: true);
		}
		string text = LibraryUtils.PlaylistTypeToAnalytics(playlist.Type);
		if (text != null)
		{
			Zalsabex.Analytics.EventManager.Instance.Report(new Zalsabex.Analytics.Event
			{
				Type = "core.library.playlist.created",
				Properties = 
				{
					{
						"playlist_name",
						name
					},
					{
						"playlist_type",
						text
					},
					{
						"playlist_id",
						playlist.PlaylistId
					},
					{
						"playlist_item_count",
						Enumerable.Count(items)
					}
				}
			});
		}
		// Registers the playlist and places it in the client lists; _UpdateClientLists removes it
		// from its folder and adds it again, so the earlier AddPlaylist leaves no duplicate.
		_Load(playlist);
		return playlist;
	}

	public void Load()
	{
		Dictionary<Sooid, LoadPlaylistFolder> dictionary = new Dictionary<Sooid, LoadPlaylistFolder>();
		foreach (LoadPlaylistFolder loadLoadPlaylistFolder in _library.PlaylistDb.LoadLoadPlaylistFolders())
		{
			// All stored folders are registered before any parent is linked, so a parent is found
			// whatever order the database returns them in.
			_AddPlaylistFolder(new PlaylistFolder(loadLoadPlaylistFolder));
			dictionary.Add(loadLoadPlaylistFolder.PlaylistFolderId, loadLoadPlaylistFolder);
		}
		// The defaults must exist before linking, because folders whose parent is missing are
		// attached to the root.
		_EnsureDefaultFoldersExist();
		_LoadPlaylistFolders(dictionary);
		foreach (LoadPlaylist loadLoadPlaylist in _library.PlaylistDb.LoadLoadPlaylists())
		{
			// Each handler closure captures this iteration's record and playlist.
			LoadPlaylist temploadplaylist = loadLoadPlaylist;
			Playlist playlist = new Playlist(_library.Env, temploadplaylist);
			_Load(playlist);
			// While the library is still loading, client sorting and profile hits wait for the
			// next LoadStatus change; onchanged starts as null so the lambda can refer to itself
			// and unsubscribe.
			if (_state.LoadStatus.IsLibraryLoading)
			{
				Action<API::LoadStatus>? onchanged = null;
				onchanged = delegate(API::LoadStatus loadstatus)
				{
					Load(loadstatus, temploadplaylist, playlist, onchanged);
				};
				_state.LoadStatus.Changed += onchanged;
			}
			else
			{
				Load(_state.LoadStatus, temploadplaylist, playlist, null);
			}
		}
		// Hit counts for ids not in _playlists are ignored.
		foreach (PlaylistHitCount hitCount in _library.PlaylistDb.LoadHitCounts())
		{
			if (_playlists.TryGetValue(hitCount.PlaylistId, out var value))
			{
				value.ProfileHitCount[hitCount.ProfileId] = hitCount.HitCount;
			}
		}
		if (CommandLine.Get("testsmartplaylists") != null)
		{
			CreateTestSmartPlaylists(_library);
		}
		// Removes the handler only when one was registered, i.e. on the deferred path.
		void Load(API::LoadStatus loadstatus, LoadPlaylist loadPlaylist, Playlist playlist, Action<API::LoadStatus>? onchanged)
		{
			((API::PlaylistBase)playlist).ClientSort(loadPlaylist.LastPlayedTime.HasValue, loadPlaylist.HitCount > 0L);
			foreach (PlaylistHitCount profileHit in loadPlaylist.ProfileHits)
			{
				playlist.AddProfileHit(profileHit.ProfileId, profileHit.HitCount);
			}
			if (onchanged != null)
			{
				loadstatus.Changed -= onchanged;
			}
		}
	}

	/// <summary>
	/// Creates any missing default folder, saves it at once, and leaves existing ones untouched.
	/// The root has no parent and folder type 0, and the others are children of the root. OnChanged
	/// fires even when nothing was created.
	/// </summary>
	private void _EnsureDefaultFoldersExist()
	{
		WriteBarrier(false);
		if (!_playlistfolders.TryGetValue(RootFolderId, out var value))
		{
			PlaylistFolder playlistFolder = new PlaylistFolder(new Sooid(10, RootFolderId), "root", null, (PlaylistFolderType)0);
			_AddPlaylistFolder(playlistFolder);
			_library.PlaylistDb.Put(playlistFolder.ToDataMessage());
			_rootplaylistfolder = playlistFolder;
		}
		else
		{
			_rootplaylistfolder = value;
		}
		if (!_playlistfolders.ContainsKey(TidalFolderId))
		{
			PlaylistFolder playlistFolder2 = new PlaylistFolder(TidalFolderId, "TIDAL", _rootplaylistfolder, (PlaylistFolderType)5);
			_AddPlaylistFolder(playlistFolder2);
			_library.PlaylistDb.Put(playlistFolder2.ToDataMessage());
		}
		if (!_playlistfolders.ContainsKey(QobuzFolderId))
		{
			PlaylistFolder playlistFolder3 = new PlaylistFolder(QobuzFolderId, "Qobuz", _rootplaylistfolder, (PlaylistFolderType)6);
			_AddPlaylistFolder(playlistFolder3);
			_library.PlaylistDb.Put(playlistFolder3.ToDataMessage());
		}
		if (!_playlistfolders.ContainsKey(KKBoxFolderId))
		{
			PlaylistFolder playlistFolder4 = new PlaylistFolder(KKBoxFolderId, "KKBOX", _rootplaylistfolder, (PlaylistFolderType)7);
			_AddPlaylistFolder(playlistFolder4);
			_library.PlaylistDb.Put(playlistFolder4.ToDataMessage());
		}
		if (!_playlistfolders.ContainsKey(ITunesFolderId))
		{
			PlaylistFolder playlistFolder5 = new PlaylistFolder(ITunesFolderId, "iTunes", _rootplaylistfolder, (PlaylistFolderType)4);
			_AddPlaylistFolder(playlistFolder5);
			_library.PlaylistDb.Put(playlistFolder5.ToDataMessage());
		}
		if (!_playlistfolders.ContainsKey(ImportedFolderId))
		{
			PlaylistFolder playlistFolder6 = new PlaylistFolder(ImportedFolderId, "Imported", _rootplaylistfolder, (PlaylistFolderType)3);
			_AddPlaylistFolder(playlistFolder6);
			_library.PlaylistDb.Put(playlistFolder6.ToDataMessage());
		}
		OnChanged();
	}

	/// <summary>
	/// Folders with no stored parent id are left unlinked. A folder whose parent id is not in the
	/// table is linked to the root, so a folder whose parent was deleted still appears under the
	/// root.
	/// </summary>
	private void _LoadPlaylistFolders(Dictionary<Sooid, LoadPlaylistFolder> loadPlaylistFolders)
	{
		foreach (var (key, loadPlaylistFolder2) in loadPlaylistFolders)
		{
			if (!loadPlaylistFolder2.ParentId.HasValue)
			{
				continue;
			}
			_playlistfolders.TryGetValue(key, out var value);
			if (value != null)
			{
				if (_playlistfolders.TryGetValue(loadPlaylistFolder2.ParentId.Value, out var value2))
				{
					value.LoadParent(value2);
				}
				else
				{
					value.LoadParent(_rootplaylistfolder);
				}
			}
		}
	}

	private void _Load(Playlist playlist)
	{
		// The indexer replaces any entry with the same id instead of throwing.
		_playlists[playlist.PlaylistId] = playlist;
		_UpdateClientLists(playlist);
	}

	public DataList<API::Playlist> AllPlaylists => _allplaylists;

	public DataList<API::Playlist> LocalPlaylists => _localplaylists;

	public DataList<API::PlaylistFolder> AllPlaylistFolders => _allplaylistfolders;

	public API::PlaylistFolder RootFolder => _rootplaylistfolder;

	public bool SupportsPlaylistImprover => true;

	public bool SupportsPlaylistParameters => true;

	public bool SupportsPlaylistInsertionParameters => BitsManagement.Bits.Get("zalsabex.broker.support_playlist_duplication_exclusion.prod").GetBool(true);

	public bool SupportsSmartPlaylists => false;

	public bool SupportsSmartPlaylistsV2 => true;

	public bool SupportsPlaylistCoverImages => Playlist.CoverImagesEnabled;

	protected override PlaylistManagerV2 Copy()
	{
		// MemberwiseClone is shallow, so the copy shares every collection with this instance.
		return (PlaylistManagerV2)MemberwiseClone();
	}

	/// <summary>
	/// Removes the playlist from both lists and its folder, then re-adds it only if visible, so
	/// repeated calls never duplicate it. Visible means not deleted, and either no location or an
	/// available one. Example: when a playlist's location becomes unavailable, it leaves both lists
	/// and its folder but stays in _playlists.
	/// </summary>
	private void _UpdateClientLists(Playlist playlist)
	{
		_allplaylists.Remove(playlist);
		_localplaylists.Remove(playlist);
		if (playlist.PlaylistFolderId.HasValue && _playlistfolders.TryGetValue(playlist.PlaylistFolderId.Value, out var value))
		{
			value.RemovePlaylist(playlist);
		}
		if (!playlist.IsDeleted && (!playlist.LocationId.HasValue || _state.GetIsMediaAvailable(playlist.LocationId.Value)))
		{
			_allplaylists.Add(playlist);
			if (playlist.Type == (PlaylistType)5)
			{
				_localplaylists.Add(playlist);
			}
			if (playlist.PlaylistFolderId.HasValue && _playlistfolders.TryGetValue(playlist.PlaylistFolderId.Value, out var value2))
			{
				value2.AddPlaylist(playlist);
			}
		}
		_clientlistsneedsort = true;
	}

	/// <summary>
	/// Deleted folders are dropped from the list; the parent refreshes its client children either
	/// way.
	/// </summary>
	private void _UpdateClientLists(PlaylistFolder folder)
	{
		_allplaylistfolders.Remove(folder);
		if (folder.Parent != null && _playlistfolders.TryGetValue(folder.Parent.PlaylistFolderId, out var value))
		{
			value.RefreshClientChildren(folder);
		}
		if (!folder.IsDeleted)
		{
			_allplaylistfolders.Add(folder);
		}
	}

	/// <summary>
	/// Returns true when the lists were re-sorted or any folder changed. Since every dirty playlist
	/// passes through _UpdateClientLists and sets the sort flag, any playlist change also yields
	/// true.
	/// </summary>
	public bool EndMutation(bool mutated)
	{
		int dirtyPlaylistCount = 0;
		int dirtyFolderCount = 0;
		global::PT.Start("save playlists");
		// Snapshots are taken because deleted entries are removed from the tables during the
		// loops.
		Playlist[] playlistSnapshot = _playlists.Values.ToArray();
		foreach (Playlist playlist in playlistSnapshot)
		{
			if (playlist.EndMutation(_library.Env, mutated))
			{
				dirtyPlaylistCount++;
				if (playlist.NeedsSave)
				{
					// NeedsSave is cleared before writing, so one mutation writes each playlist at
					// most once.
					playlist.NeedsSave = false;
					if (playlist.IsDeleted)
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
				// Runs for deleted playlists too, removing them from the client lists after their
				// table entry is gone.
				_UpdateClientLists(playlist);
			}
		}
		global::PT.End();
		global::PT.Start("update folders, push data, client lists");
		bool folderChanged = false;
		PlaylistFolder[] folderSnapshot = _playlistfolders.Values.ToArray();
		foreach (PlaylistFolder playlistFolder in folderSnapshot)
		{
			if (playlistFolder.EndMutation(mutated))
			{
				dirtyFolderCount++;
				if (playlistFolder.NeedsSave)
				{
					playlistFolder.NeedsSave = false;
					if (playlistFolder.IsDeleted)
					{
						// The in-memory entry is removed before the database record.
						_RemovePlaylistFolder(playlistFolder);
						_library.PlaylistDb.DeleteFolder(playlistFolder.PlaylistFolderId);
					}
					else
					{
						Log.WriteTrace("[library/playlist] saving playlist folder {0} [{1}]", playlistFolder.PlaylistFolderId, playlistFolder.Name);
						_UpdateClientLists(playlistFolder);
						_library.PlaylistDb.Put(playlistFolder.ToDataMessage());
					}
				}
				folderChanged = true;
			}
		}
		// Counts are pushed only when something was dirty.
		if (dirtyPlaylistCount > 0 || dirtyFolderCount > 0)
		{
			_UpdatePushData();
			Log.WriteTrace($"finished updating {dirtyPlaylistCount} dirty playlists and {dirtyFolderCount} dirty playlist folders");
		}
		global::PT.End();
		if (_clientlistsneedsort)
		{
			global::PT.Start("sort client lists");
			_clientlistsneedsort = false;
			_allplaylists.Sort((API::Playlist x, API::Playlist y) => ((Playlist)x).CompareTo((Playlist)y));
			_localplaylists.Sort((API::Playlist x, API::Playlist y) => ((Playlist)x).CompareTo((Playlist)y));
			global::PT.End();
			return true;
		}
		return folderChanged;
	}

	/// <summary>
	/// A "playlisttype" tag of "iTunes" overrides the backend type; for example, a playlist on a
	/// Nas backend carrying that tag gets type 1. An unlisted backend type throws with its name.
	/// </summary>
	private PlaylistType _GetPlaylistType(MultiDictionary<string, string> tags, StorageBackendType type)
	{
		foreach (string value in tags.GetValues("playlisttype"))
		{
			if (value == "iTunes")
			{
				return (PlaylistType)1;
			}
		}
		return type switch
		{
			StorageBackendType.ITunes => (PlaylistType)1, 
			StorageBackendType.Tidal => (PlaylistType)10, 
			StorageBackendType.Qobuz => (PlaylistType)12, 
			StorageBackendType.KKBox => (PlaylistType)14, 
			StorageBackendType.IPod => (PlaylistType)8, 
			StorageBackendType.Local => (PlaylistType)11, 
			// The file-system kinds: drives and folders of the local machine, NAS and SMB shares.
			StorageBackendType.PermanentDrive or StorageBackendType.RemovableDrive or StorageBackendType.OpticalDisk or StorageBackendType.Folder or StorageBackendType.OrganizedDirectory or StorageBackendType.DefaultMusicFolder or StorageBackendType.Local2 => (PlaylistType)11, 
			StorageBackendType.Nas => (PlaylistType)11, 
			StorageBackendType.CIFSShare or StorageBackendType.OrganizedCIFSShare => (PlaylistType)11, 
			_ => throw new InvalidOperationException(type.ToString() ?? ""), 
		};
	}

	/// <summary>
	/// Lazy iterator over playlists with a file on the given backend, deleted ones included; a
	/// missing creation time becomes 0 and a missing modification time falls back to Timestamp.
	/// </summary>
	public IEnumerable<ExistingMediaFile> GetExistingFiles(Guid storagebackendid)
	{
		foreach (Playlist value in _playlists.Values)
		{
			if (value.StorageBackendId == storagebackendid && value.FileKey.HasValue)
			{
				yield return new ExistingMediaFile(TinySooid.Get(value.FileKey.Value), value.CreationTime ?? 0L, value.ModificationTime ?? value.Timestamp);
			}
		}
	}

	/// <summary>
	/// Only the first matching playlist is deleted; false tells the caller that no playlist
	/// matched.
	/// </summary>
	public bool NotifyStorageBackendPlaylistDeleted(IStorageBackend backend, Sooid filekey)
	{
		foreach (Playlist value in _playlists.Values)
		{
			if (value.StorageBackendId == backend.UniqueId && value.FileKeySooid == filekey)
			{
				value.InternalDelete(_library.Env);
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// If the stored modification time already covers the change, only moved timestamps are copied;
	/// otherwise the file is reread. True is returned as soon as a match is found, before any
	/// reread completes.
	/// </summary>
	public bool NotifyStorageBackendPlaylistModified(IStorageBackend backend, MediaFileModification mod)
	{
		foreach (Playlist value in _playlists.Values)
		{
			if (value.StorageBackendId == backend.UniqueId && value.FileKeySooid == mod.Key)
			{
				if (PlaylistStoragePolicy.IsAlreadyHeld(value.ModificationTime, mod.ModificationTime))
				{
					if (PlaylistStoragePolicy.StampsMoved(value.CreationTime, value.ModificationTime, mod.CreationTime, mod.ModificationTime))
					{
						value.SetStorageTimestamps(mod.CreationTime, mod.ModificationTime);
					}
				}
				else
				{
					_SyncStorageBackendPlaylist(backend, mod.Key);
				}
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Unlike the public overload, a match always triggers a reread, with no timestamp comparison.
	/// </summary>
	private bool NotifyStorageBackendPlaylistModified(IStorageBackend backend, Sooid filekey)
	{
		bool flag = false;
		foreach (Playlist value in _playlists.Values)
		{
			if (value.StorageBackendId == backend.UniqueId && value.FileKeySooid == filekey)
			{
				flag = true;
				break;
			}
		}
		if (!flag)
		{
			return false;
		}
		_SyncStorageBackendPlaylist(backend, filekey);
		return true;
	}

	/// <summary>
	/// Fetches just this one file; an empty result logs a warning and leaves the playlist
	/// unchanged.
	/// </summary>
	private void _SyncStorageBackendPlaylist(IStorageBackend backend, Sooid filekey)
	{
		backend.GetMediaFiles(new Sooid[1] { filekey }, delegate(IList<MediaFile> files)
		{
			MediaFile mediaFile = files.FirstOrDefault();
			if (mediaFile != null)
			{
				CreateOrUpdateStorageBackendPlaylist(backend, mediaFile);
			}
			else
			{
				Log.WriteWarning("[playlist] failed to sync playlist with " + backend.Type.ToString() + " storage backend. GetMediaFile returned null for " + filekey.ToString());
			}
		});
	}

	/// <summary>
	/// New files take the same create-or-update path as rereads of modified ones.
	/// </summary>
	public void NotifyStorageBackendPlaylistAdded(IStorageBackend backend, MediaFile file)
	{
		CreateOrUpdateStorageBackendPlaylist(backend, file);
	}
}
