/*
 * Implements a library playlist owned by the media thread. It can be a user playlist, a smart
 * playlist or a streaming-service playlist, and its ordered PlaylistItem list is either edited in
 * place, derived from a live track query, or pulled from and pushed to an external service or
 * storage backend. Most mutators call WriteBarrier and then Dirty, which marks the object for
 * recomputation and, optionally, for saving. EndMutation later retries loading missing items or
 * re-applies stored smart criteria, then runs OnCompute to rebuild counts, images, playability and
 * availability. _Update renumbers items after each change and notifies the playlist's own
 * QueryManager so open item queries follow; smart playlists get their items from a track query
 * whose Changed event rebuilds the list through ev_query_changed, throttled by ev_should_update.
 * Persistence goes through the LoadPlaylist constructor and ToDataMessage, and smart criteria can
 * also travel as a versioned base64 focus blob.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design.Serialization;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using DiffLib;
using Messages;
using MusicDb;
using Zalsabex.Core.OrderedCache;
using Zalsabex.Metadata;
using Zalsabex.Metadata.Api;
using Zalsabex.Search.PetitSearch;
using Zalsabex.Sharing.Api;
using Zalsabex.Storage.Core;
using Zalsabex.Storage.Core.Api;
using Zalsabex.Tidal.Api;
using Zalsabex.Tidal.Messages;
using Zalsabex.Tracking;
using Eldelin;
using Eldelin.Broker.Api;
using Eldelin.Broker.Credit;
using Eldelin.Broker.Remoting;
using Eldelin.Broker.Search;
using Eldelin.Concurrency;
using Zalsabex.Http;
using Eldelin.Metadata;
using Eldelin.Storage;
using Debug = Base.Debug;

namespace Eldelin.Broker.Music
{
	/// <summary>
	/// Shared object exposed through several playlist interfaces; public API getters go through
	/// Read, while internal members read and write the fields directly.
	/// </summary>
	public class Playlist : SharedObject<Playlist, MediaThread>, Api.Playlist, Api.PlaylistBase, IFocusablePlaylist, IComparable<Api.Playlist>, IComparable<Playlist>, ITextSearchNode<object>
	{
		private readonly Library _library;
		/// <summary>
		/// Playlist-local manager for the PlaylistItem queries opened by GetItems and
		/// VirtualItemsQuery; _Update, SetItems, RemoveItems and OnCompute notify it of item
		/// changes. The smart playlist's track query is managed by the library's QueryManager
		/// instead.
		/// </summary>
		private readonly QueryManager _querymanager = new QueryManager(false, false);

		private System.Sooid _playlistid;
		public System.Sooid PlaylistId
		{
			get { return _playlistid; }
		}

		public static readonly Logger Log = new Logger(
			null,
			"playlistdebug",
			null,
			new[] { "music", "playlist" },
			null,
			null,
			false
		);

		// bump this we ever extend focus blob
		private static byte _focusblobversion = 0;

		private Api.PlaylistType _type;

		private string _name;

		private string _description;

		/// <summary>
		/// Ordered items; for smart playlists the list is rebuilt wholesale by ev_query_changed.
		/// Items without a resolved Track stay in the list but are not counted as live.
		/// </summary>
		private global::System.Collections.Generic.List<PlaylistItem> _items = new global::System.Collections.Generic.List<PlaylistItem>();

		private string _filterkey;

		private string _sortkey;

		private long _createtimestamp;
		/// <summary>
		/// Reported timestamp is the later of the metadata timestamp and the last content change,
		/// e.g. _timestamp 100 and _contentchangetimestamp 250 give 250, so reordering items alone
		/// advances it.
		/// </summary>
		public long Timestamp
		{
			get { return Math.Max(_timestamp, _contentchangetimestamp); }
		}
		public long CreateTimestamp
		{
			get { return _createtimestamp; }
		}

		/// <summary>
		/// Metadata timestamp set through SetTimestamp; also the fallback for sorting and
		/// ModificationDateTime when no user modification time exists.
		/// </summary>
		private long _timestamp;

		/// <summary>
		/// Advanced by _Update and ev_query_changed whenever an item change is announced to the
		/// query manager; ToDataMessage does not write it.
		/// </summary>
		private long _contentchangetimestamp;

		private bool _isdeleted;

		private bool _isreadonly = false;

		/// <summary>
		/// Set by Dirty and cleared by EndMutation, which then runs OnCompute; it gates
		/// recomputation, while NeedsSave gates persistence.
		/// </summary>
		private bool _dirty;

		private SharedList<Api.Image> _images = new SharedList<Api.Image>();

		private bool _isexportsupported;

		// these are exposed via properties so that we can preserve unknown values if needed in the future
		private global::System.Nullable<System.Guid> _storagebackend_id;

		public System.Nullable<System.Guid> StorageBackendId
		{
			get { return _storagebackend_id; }
		}

		private global::System.Nullable<long> _filekey;

		public System.Nullable<long> FileKey
		{
			get { return _filekey; }
		}

		private global::System.Nullable<long> _mtime;

		public System.Nullable<long> ModificationTime
		{
			get { return _mtime; }
		}

		private global::System.Nullable<long> _usermtime;

		public System.Nullable<long> UserModificationTime
		{
			get { return _usermtime; }
		}

		private global::System.Nullable<long> _ctime;

		public System.Nullable<long> CreationTime
		{
			get { return _ctime; }
		}

		private global::System.Nullable<System.Sooid> _filekeysooid;

		public System.Nullable<System.Sooid> FileKeySooid
		{
			get { return _filekeysooid; }
		}

		private bool _containslibraryitems;

		private PlaylistSyncData _syncdata;

		public PlaylistSyncData SyncInfo
		{
			get { return _syncdata; }
		}

		/// <summary>
		/// Number of missing library items in our item list.
		/// </summary>
		private int _missing_fk_items;

		/// <summary>
		/// These aggregates are recomputed by OnCompute from the items that have a Track.
		/// </summary>
		private int _trackcount;

		private int _albumcount;

		private int _mainperformercount;

		private int _lengthseconds;

		private Api.Profile _profile;

		private global::System.Nullable<System.Sooid> _profileid;

		/// <summary>
		/// OnCompute sets this from the storage backend's media availability, or to true when the
		/// playlist has no storage backend.
		/// </summary>
		private bool _isavailable;

		private bool _isplayable;

		private bool _hasunplayable;

		public bool HasUnplayableItems
		{
			get { return _hasunplayable; }
		}

		/// <summary>
		/// Tags linked through Associate; Dirty marks each one for recomputation so tag-level data
		/// follows playlist changes.
		/// </summary>
		private global::Base.CheapSet<LibraryTag> _tags;

		/// <summary>
		/// Count of items with a Track, rebuilt by _Update and exposed as ItemCount.
		/// </summary>
		private int _liveitemcount;

		private System.Nullable<System.Sooid> _playlistfolderid;

		public System.Nullable<System.Sooid> PlaylistFolderId
		{
			get { return _playlistfolderid; }
		}

		/// <summary>
		/// Playlist synchronization for playlist imports.
		/// </summary>
		private global::Eldelin.Broker.Music.PlaylistSyncQueue _syncqueue;

		/// <summary>
		/// Incremented by every SyncPlaylist call so a completion can tell whether a newer sync
		/// started while it was awaiting.
		/// </summary>
		private int _playlist_sync_seq;
		/// <summary>
		/// Get the PlaylistSyncQueue that is associated with this playlist.
		/// Will create one if it doesn't exist.
		/// </summary>
		internal PlaylistSyncQueue SyncQueue
		{
			// Callers that must not create a queue use IsSyncQueueEmpty or IsSyncQueueNull instead
			// of this getter.
			get
			{
				if (_syncqueue == null)
				{
					_syncqueue = new PlaylistSyncQueue(_library.State, this);
				}

				return _syncqueue;
			}
		}

		/// <summary>
		/// Asks the matching streaming service to sync the remote playlist. Non-service playlists,
		/// playlists without a file key, and playlists whose sync queue holds entries get
		/// InvalidOperation. Otherwise the callback gets Pending if a newer call bumped the
		/// sequence during the await, or else the service result; a successful MediaFile is then
		/// merged through PlaylistManager.
		/// </summary>
		internal async void SyncPlaylist(global::Base.ResultCallback cb_result)
		{
			_playlist_sync_seq++;
			// If call A captures 3 and call B starts before A's service result arrives, the
			// counter becomes 4, so A reports Pending instead of applying a stale result.
			int current_seq = _playlist_sync_seq; // take current sequence number
			if (!IsSyncQueueEmpty)
			{
				Log.WriteDebug("got request to sync playlist, but sync queue is not empty");
			}
			// A non-empty sync queue blocks the sync entirely; the debug line above only records
			// why.
			if (!_type.IsServicePlaylist() || _filekeysooid is null || !IsSyncQueueEmpty)
			{
				cb_result(Base.Status.InvalidOperation);
				return;
			}

			// Bridges each service's callback into an awaitable; the backend is looked up inside
			// the callback, so it is resolved only when the service answers.
			var tcs =
				new TaskCompletionSource<global::Base.Result<Eldelin.Storage.MediaFile>>();
			global::Eldelin.Storage.IStorageBackend backend = null;
			if (_type == Api.PlaylistType.TidalPlaylist)
			{
				_library.State.Tidal.SyncPlaylist(
					_filekeysooid.Value,
					(res) =>
					{
						// When no backend matches the id, the result is still reported to the
						// caller but is not merged into the playlist manager.
						backend = _library.State.Storage.GetStorageBackendById(_library.State.Tidal.StorageBackendId.GetValueOrDefault());
						tcs.SetResult(res);
					});
			}
			if (_type == Api.PlaylistType.QobuzPlaylist)
			{
				_library.State.Qobuz.SyncPlaylist(
					_filekeysooid.Value,
					(res) =>
					{
						backend = _library.State.Storage.GetStorageBackendById(_library.State.Qobuz.StorageBackendId.GetValueOrDefault());
						tcs.SetResult(res);
					});
			}
			if (_type == Api.PlaylistType.KKBoxPlaylist)
			{
				_library.State.KKBox.SyncPlaylist(
					_filekeysooid.Value,
					(res) =>
					{
						backend = _library.State.Storage.GetStorageBackendById(_library.State.KKBox.StorageBackendId.GetValueOrDefault());
						tcs.SetResult(res);
					});
			}
			var result = await tcs.Task;

			if (current_seq != _playlist_sync_seq)
			{
				// this sync request is outdated
				cb_result(Base.Status.Pending);
				return;
			}

			// The storage backend may return a new MediaFile for this playlist.
			// If that's the case, insert the new file into the playlist manager. 
			cb_result(result);
			// The caller hears the result before the merge; a failed result or a null backend
			// skips the merge.
			if (result.IsSuccess && backend != null)
			{
				_library.PlaylistManager.UpdateStorageBackendPlaylist(this, backend, result.Value);
			}
		}

		/// <summary>
		/// True both when no queue was ever created and when it is empty; unlike SyncQueue, it
		/// never creates one.
		/// </summary>
		internal bool IsSyncQueueEmpty =>
			this._syncqueue == null || _syncqueue.Count == 0;

		internal bool IsSyncQueueNull =>
			this._syncqueue == null;

		public DateTime? ModificationDateTime
		{
			get
			{
				// Prefers the user modification time and falls back to the metadata timestamp; the
				// stamp is compared against DateTime tick counts. A stamp below
				// DateTime.MinValue.Ticks yields a fixed fallback date, a stamp in the future
				// yields the current UTC time, and anything else is converted.
				long stamp = Read(self => self._usermtime ?? self._timestamp);

				var gotime = DateTime.UtcNow;
				if (stamp < DateTime.MinValue.Ticks)
				{
					Log.WriteDebug($"[playlist] invalid modtime on playlist {_name} (too old): timestamp={_timestamp} usermtime={_usermtime}");
					gotime = new DateTime(2015, 05, 12);
				}
				else if (stamp < gotime.Ticks)
				{
					gotime = TimestampUtil.ToUtcDateTime(stamp);
				}
				else
				{
					Log.WriteDebug($"[playlist] invalid modtime on playlist {_name} (too new): timestamp={_timestamp} usermtime={_usermtime}");
				}

				return gotime;
			}
		}

		/// <summary>
		/// Explicit interface member that reads ModificationDateTime through Read.
		/// </summary>
		DateTime? Api.Playlist.ModificationTime => Read(p => p.ModificationDateTime);

		/// <summary>
		/// Remembers the PlaylistItem id last used for each track id, so a track that leaves and
		/// re-enters a smart playlist's query gets its earlier item id back in ev_query_changed.
		/// </summary>
		private readonly global::System.Collections.Generic.Dictionary<long, long> _item_tinysooids_by_trackid = new global::System.Collections.Generic.Dictionary<long, long>();

		private readonly global::System.Collections.Generic.Dictionary<long, PlaylistItem> _items_by_trackid = new global::System.Collections.Generic.Dictionary<long, PlaylistItem>();

		private readonly global::System.Collections.Generic.HashSet<long> _trackids_to_remove = new global::System.Collections.Generic.HashSet<long>();

		/// <summary>
		/// Virtual query results parked by VirtualItemsQuery until
		/// GenerateSmartPlaylistQueryIfNeeded has built the track query; each entry keeps the
		/// client context to post back to.
		/// </summary>
		private readonly global::System.Collections.Generic.List<(ClientContext, global::Base.ResultCallback<Api.VirtualPlaylistItemQuery>, Api.VirtualPlaylistItemQuery)> _pending_virtual_query_results = new();

		/// <summary>
		/// Lets ev_should_update force exactly one fast initial update of the smart track query.
		/// </summary>
		private bool _spl_updated_once = false;

		/// <summary>
		/// Number of open item queries from GetItems and VirtualItemsQuery; incremented on creation
		/// and decremented by ev_query_canceled. While positive, ev_should_update always lets the
		/// smart track query update.
		/// </summary>
		private int _live_query_count = 0;
		/// <summary>
		/// Tunable intervals read in ev_should_update, with defaults of 30 seconds for the
		/// fast-update interval and 5 minutes for the unconditional one.
		/// </summary>
		private readonly Bit _bit_track_query_update_interval = Bits.Get("zalsabex.broker.core.playlist_track_query_update_interval_ms");
		private readonly Bit _bit_track_query_update_interval_unconditional = Bits.Get("zalsabex.broker.core.playlist_track_query_update_interval_unconditional_ms");
		/// <summary>
		/// Time since the smart track query last updated; restarted by ev_should_update when it
		/// allows an update, and by ev_query_changed.
		/// </summary>
		private System.Diagnostics.Stopwatch _sw_since_last_update = new System.Diagnostics.Stopwatch();
		private readonly Bit _bit_track_query_update_budget = Bits.Get("zalsabex.broker.core.playlist_track_query_update_ms");


		// we need to keep a reference to the default track query as long as there are references to the query.
		private Api.Query<Api.TrackLite> _trackquery;

		/// <summary>
		/// Holds the most recent item query built by VirtualItemsQuery.
		/// </summary>
		private Query<PlaylistItem, Api.PlaylistItem, MediaThread> _itemquery;
		private Api.AlbumQueryCriteria _albumcriteria;
		private Api.TrackQueryCriteria _trackcriteria;
		/// <summary>
		/// Serialized criteria carried over from a loaded playlist. EndMutation deserializes them
		/// and applies them through SetQueryCriteria, and ToDataMessage writes them in preference
		/// to re-serializing the live criteria.
		/// </summary>
		private byte[] _albumcriteria_bytes;
		private byte[] _trackcriteria_bytes;

		public Api.AlbumQueryCriteria AlbumCriteria
		{
			get { return _albumcriteria; }
		}

		public Api.TrackQueryCriteria TrackCriteria
		{
			get { return _trackcriteria; }
		}

		/// <summary>
		/// no need to call dirty() separately for this, as it calls dirty()
		/// </summary>
		public void UpdateDescription(LibraryMutationEnv env, string new_description, long? updatetimestamp = null)
		{
			// Besides the description, this stamps the user modification time with now and sets
			// the metadata timestamp from updatetimestamp or now. For Tidal and Qobuz playlists it
			// also pushes the description to the service; those branches require _filekeysooid to
			// be set.
			WriteBarrier();
			this.Dirty();

			_description = new_description;

			long now = TimestampUtil.Get();
			UpdateUserModificationTime(_library.Env, now, updatetimestamp);

			if (_type == Api.PlaylistType.TidalPlaylist)
			{
				env.Library.State.Tidal.UpdatePlaylistDescription(this._filekeysooid!.Value, _description);
			}
			if (_type == Api.PlaylistType.QobuzPlaylist)
			{
				env.Library.State.Qobuz.UpdatePlaylistDescription(this._filekeysooid!.Value, _description, updateProvider: true);
			}
		}

		/// <summary>
		/// Replaces the profile and its cached id, which GenerateSmartPlaylistQueryIfNeeded needs
		/// to build a track query; this bumps the metadata timestamp but not the user modification
		/// time.
		/// </summary>
		public void UpdateProfile(LibraryMutationEnv env, Api.Profile profile, long? updatetimestamp = null)
		{
			WriteBarrier();
			this.Dirty();

			_profile = profile;
			_profileid = _profile?.ProfileId;

			SetTimestamp(updatetimestamp);
		}

		/// <summary>
		/// usermtime, which may be null, is stored as given and takes precedence in sorting and
		/// ModificationDateTime; updatetimestamp goes to the metadata timestamp through
		/// SetTimestamp.
		/// </summary>
		public void UpdateUserModificationTime(LibraryMutationEnv env, long? usermtime, long? updatetimestamp = null)
		{
			WriteBarrier();
			this.Dirty();

			_usermtime = usermtime;
			SetTimestamp(updatetimestamp);
		}

		/// <summary>
		/// Recomputes the sort and filter keys from the new name so search and ordering follow the
		/// rename. It then stamps the modification times and renames the playlist on Tidal, Qobuz
		/// or KKBox when it belongs to one of them.
		/// </summary>
		public void UpdateName(LibraryMutationEnv env, string newname, long? updatetimestamp = null)
		{
			WriteBarrier();
			SentryHelper.AddBreadcrumb(
				"Playlist renamed",
				"playlist",
				Crumb.Info);
			this.Dirty();

			_name = newname;
			_sortkey = KeyNameHelper.DefaultSortKey(_name, false);
			_filterkey = KeyNameHelper.DefaultFilterKey(_name, true);

			long now = TimestampUtil.Get();
			UpdateUserModificationTime(_library.Env, now, updatetimestamp);

			if (_type == Api.PlaylistType.TidalPlaylist)
			{
				env.Library.State.Tidal.UpdatePlaylistName(this._filekeysooid!.Value, newname);
			}
			if (_type == Api.PlaylistType.QobuzPlaylist)
			{
				env.Library.State.Qobuz.UpdatePlaylistName(this._filekeysooid!.Value, newname, updateProvider: true);
			}
			if (_type == Api.PlaylistType.KKBoxPlaylist)
			{
				env.Library.State.KKBox.UpdatePlaylistName(this._filekeysooid!.Value, newname);
			}
		}

		/// <summary>
		/// Changes only the flag and leaves the timestamps as they are; smart playlists report
		/// read-only through IsReadOnly whatever this flag holds.
		/// </summary>
		public void UpdateIsReadOnly(LibraryMutationEnv env, bool isreadonly, long? updatetimestamp = null)
		{
			WriteBarrier();
			this.Dirty();

			_isreadonly = isreadonly;
		}

		/// <summary>
		/// Records the storage backend's own creation and modification times, kept apart from the
		/// broker's timestamps.
		/// </summary>
		public void SetStorageTimestamps(long ctime, long mtime)
		{
			WriteBarrier();
			this.Dirty();

			_ctime = ctime;
			_mtime = mtime;
		}

		public void SetTimestamp(long? updatetimestamp = null)
		{
			WriteBarrier();
			this.Dirty();
			if (updatetimestamp.HasValue)
			{
				_timestamp = updatetimestamp.Value;
			}
			else
			{
				long now = TimestampUtil.Get();
				_timestamp = now;
			}
		}

		/// <summary>
		/// Replaces a smart playlist's criteria and rebuilds its track query; cb_result may be
		/// null. Other playlist types get InvalidOperation. InvalidArgument is returned unless
		/// exactly one criterion is given and it is of the same kind as any existing criteria, e.g.
		/// album criteria on a playlist that already has track criteria are refused. Identical
		/// track criteria, compared by serialized bytes, finish as Success without a rebuild.
		/// </summary>
		public void SetQueryCriteria(Api.AlbumQueryCriteria albumcriteria, Api.TrackQueryCriteria trackcriteria, Base.ResultCallback cb_result = null)
		{
			Log.WriteDebug($"updatequerycriteria start for {this} criteria: {albumcriteria}{trackcriteria}");
			if (_trackcriteria != null)
				Log.WriteDebug("old track criteria: {0}", Utils
					.ToXxd(TrackQueryCriteriaSerializer.Serialize(_library, _trackcriteria)));
			if (_trackcriteria != null)
				Log.WriteDebug("new track criteria: {0}", Utils
					.ToXxd(TrackQueryCriteriaSerializer.Serialize(_library, trackcriteria)));

			if (_type != Api.PlaylistType.SmartPlaylist)
			{
				Log.WriteWarning(
					"attempting to update query criteria for a non-smart playlist that is of type {0}, aborting", _type);
				cb_result?.Invoke(Base.Status.InvalidOperation);
				return;
			}

			if (((albumcriteria == null) && (trackcriteria == null)) ||
			    ((albumcriteria != null) && (trackcriteria != null)))
			{
				Log.WriteWarning(
					"attempting to update query criteria but either both track and album criteria are null or non-null");
				cb_result?.Invoke(Base.Status.InvalidArgument);
				return;
			}

			if ((_albumcriteria != null && trackcriteria != null) || (_trackcriteria != null && albumcriteria != null))
			{
				Log.WriteWarning(
					"attempting to update query criteria but new criteria type and old criteria type are different");
				cb_result?.Invoke(Base.Status.InvalidArgument);
				return;
			}

			if (_albumcriteria != null && albumcriteria != null &&
			    AlbumQueryCriteriaSerializer.Serialize(_library, _albumcriteria) ==
			    AlbumQueryCriteriaSerializer.Serialize(_library, albumcriteria))
			{
				Log.WriteDebug("skipping query criteria update because new and old album criteria are the same");
				if (_trackcriteria != null)
					Log.WriteDebug("old track criteria: {0}", AlbumQueryCriteriaSerializer.Stringify(_library, _albumcriteria));
				cb_result?.Invoke(Base.Status.Success);
				return;
			}

			if (_trackcriteria != null && trackcriteria != null && TrackQueryCriteriaSerializer.Serialize(_library, _trackcriteria).SequenceEqual(
				    TrackQueryCriteriaSerializer.Serialize(_library, trackcriteria)))
			{
				Log.WriteDebug("skipping query criteria update because new and old track criteria are the same");
				cb_result?.Invoke(Base.Status.Success);
				return;
			}

			// remove ev_query_changed handler on current trackquery and release old query
			if (_trackquery != null)
			{
				_trackquery.Changed -= ev_query_changed;
				_trackquery.Dispose();
				// Disposing and clearing the old query is required, because
				// GenerateSmartPlaylistQueryIfNeeded refuses with InvalidOperation while
				// _trackquery is set.
				_trackquery = null;
			}

			// Load-time bytes are dropped once the new criteria no longer require missing items;
			// while they still do, the bytes stay and EndMutation re-applies them after later
			// mutations or imports.
			if (albumcriteria is { RequiresMissingItems: false })
			{
				this._albumcriteria_bytes = null;
			}

			if (trackcriteria is { RequiresMissingItems: false })
			{
				this._trackcriteria_bytes = null;
			}

			// The completion callback logs the criteria now in effect and passes on the status
			// from GenerateSmartPlaylistQueryIfNeeded, e.g. NotAvailable while the library is not
			// loaded.
			if (albumcriteria != null)
			{
				this._albumcriteria = albumcriteria;
				this.Dirty();
				GenerateSmartPlaylistQueryIfNeeded((
					(r) =>
					{
						Log.WriteDebug($"updatequerycriteria finish for {this} criteria: {_albumcriteria}{_trackcriteria}");
						if (_albumcriteria != null)
							Log.WriteDebug("album criteria: {0}",
								AlbumQueryCriteriaSerializer.Stringify(_library, _albumcriteria));
						if (_trackcriteria != null)
							Log.WriteDebug("track criteria: {0}",
								TrackQueryCriteriaSerializer.Stringify(_library, _trackcriteria));
						cb_result?.Invoke(r);
					}));

			}
			else if(trackcriteria != null)
			{
				this._trackcriteria = trackcriteria;
				this.Dirty();
				GenerateSmartPlaylistQueryIfNeeded((
					(r) =>
					{
						Log.WriteDebug($"updatequerycriteria finish for {this} criteria: {_albumcriteria}{_trackcriteria}");
						if (_albumcriteria != null)
							Log.WriteDebug("album criteria: {0}",
								AlbumQueryCriteriaSerializer.Stringify(_library, _albumcriteria));
						if (_trackcriteria != null)
							Log.WriteDebug("track criteria: {0}",
								TrackQueryCriteriaSerializer.Stringify(_library, _trackcriteria));
						cb_result?.Invoke(r);
					}));
			}
		}

		// playlists are sorted by 'modification date' which is actually a property that we manually compute

		public int CompareTo(Playlist other)
		{
			// Orders by user modification time, or by the metadata timestamp when that is unset,
			// ascending. Ties fall back to playlist id in reverse, since other's id is compared to
			// this one: two playlists both stamped 500 put the larger id first.
			int cmp = (_usermtime ?? _timestamp).CompareTo(other._usermtime ?? other._timestamp);
			if (cmp != 0)
				return cmp;
			return other.PlaylistId.CompareTo(PlaylistId);
		}

		/// <summary>
		/// Same ordering against any API playlist, but through ModificationDateTime, which replaces
		/// out-of-range stamps, so for such stamps it can disagree with the other overload.
		/// </summary>
		public int CompareTo(Api.Playlist other)
		{
			int cmp = ModificationDateTime!.Value.CompareTo(other.ModificationTime);
			if (cmp != 0)
				return cmp;
			return other.PlaylistId.CompareTo(PlaylistId);
		}

		/// <summary>
		/// Builds the smart playlist's live track query once. It returns NotAvailable before the
		/// library loads, and InvalidOperation for non-smart playlists or when a track query
		/// already exists; otherwise it returns Success. On success it hooks ev_query_changed,
		/// fills the items immediately, then releases virtual queries parked by VirtualItemsQuery.
		/// </summary>
		public void GenerateSmartPlaylistQueryIfNeeded(Base.ResultCallback cb_result = null)
		{
			if (!_library.LibraryApi.EnsureLoaded())
			{
				Log.WriteWarning(
					"attempting to generate smart playlist query but we are not loaded yet, aborting", _type);
				cb_result?.Invoke(Base.Status.NotAvailable);
				return;
			}
			Log.WriteDebug($"generatesmartplaylistqueryifneeded for {this} criteria: {_albumcriteria}{_trackcriteria}");
			if(_albumcriteria != null)
				Log.WriteDebug("album criteria: {0}", AlbumQueryCriteriaSerializer.Stringify(_library,_albumcriteria));
			if(_trackcriteria != null)
				Log.WriteDebug("track criteria: {0}", TrackQueryCriteriaSerializer.Stringify(_library, _trackcriteria));

			if (_type != Api.PlaylistType.SmartPlaylist)
			{
				Log.WriteWarning(
					"attempting to generate smart playlist query for a non-smart playlist that is of type {0}, aborting",
					_type);
				cb_result?.Invoke(Base.Status.InvalidOperation);
				return;
			}

			var albumCriteria = _albumcriteria?.Clone();
			var trackCriteria = _trackcriteria?.Clone();
			// clone, since we modify the criteria generating a query based on it (Exclude*)

			if (albumCriteria != null)
			{
				// Banned items are excluded unless the criteria explicitly require them; album
				// criteria additionally require an available track.
				if (!albumCriteria.RequireIsBanned)
				{
					albumCriteria.ExcludeIsBanned = true;
					albumCriteria.ExcludeIsBannedTrack = true;
				}

				albumCriteria.RequireIsAvailableTrack = true;
			}
			else if (trackCriteria is { RequireIsBanned: false })
			{
				trackCriteria.ExcludeIsBanned = true;
				trackCriteria.ExcludeIsBannedAlbum = true;
			}

			Log.WriteDebug($"generatesmartplaylistqueryifneeded for {this} criteria: {albumCriteria}{trackCriteria}");
			if(albumCriteria != null)
				Log.WriteDebug("album criteria: {0}", AlbumQueryCriteriaSerializer.Stringify(_library,albumCriteria));
			if(trackCriteria != null)
				Log.WriteDebug("track criteria: {0}", TrackQueryCriteriaSerializer.Stringify(_library, trackCriteria));
			LibraryTrackFocusQuery trackquerycriteria = null;
			// Both branches require _profileid to be set; when a track query already exists, no
			// new one is built.
			if (albumCriteria != null && _trackquery == null)
				trackquerycriteria = new LibraryTrackFocusQuery	(_library, _profileid!.Value, albumCriteria);
			else if (trackCriteria != null && _trackquery == null)
				trackquerycriteria = new LibraryTrackFocusQuery(_library, _profileid!.Value, trackCriteria);
			else
			{
				cb_result?.Invoke(Base.Status.InvalidOperation);
				return;
			}
			// The query is managed by the library's QueryManager, and ev_should_update decides
			// when its accumulated changes are applied.
			var q = new Query<LibraryTrack, Api.TrackLite, MediaThread>(trackquerycriteria, null, ev_should_update, _library);
			_library.QueryManager.Manage(q);
			Log.WriteDebug($"generatesmartplaylistqueryifneeded finish getting track query for {this} query: {q}, _trackquery == null? {_trackquery == null}");
			if (_trackquery != null)
			{
				Log.WriteDebug("trackquery already set, aborting");
			}
			else
			{
				Log.WriteDebug($"generatesmartplaylistqueryifneeded finish getting track query for {this}, {q.Count} items in query");
				_trackquery = q;
				_trackquery.Changed += ev_query_changed;

				// Called once directly so the items reflect the query's current results without
				// waiting for a Changed event.
				ev_query_changed(_trackquery);
			}
			cb_result?.Invoke(Base.Status.Success);

			// return any pending queries;
			if (_pending_virtual_query_results.Count != 0)
			{
				// Each parked callback is posted to the client context that asked for it, with the
				// virtual query built at that time.
				foreach (var (clientcx, cb_result_virtualitems, virtquery) in _pending_virtual_query_results)
				{
					clientcx.Post(() => cb_result_virtualitems(virtquery));
				}
				_pending_virtual_query_results.Clear();
			}
		}

		/// <summary>
		/// Throttle for the smart track query; elapsedms and changedcount come from the query. It
		/// allows the first fast call (under 15 ms) and any call while item queries are open.
		/// Inside the user background update window it also allows a call after the unconditional
		/// interval, or a fast call after the shorter interval. E.g. with defaults and no item
		/// queries open, a 10 ms update 40 seconds after the last is allowed, while a 20 ms one
		/// waits for 5 minutes.
		/// </summary>
		private bool ev_should_update(long elapsedms, int changedcount)
		{
			bool should_update = false;

			if (elapsedms < 15 && !_spl_updated_once)
			{
				Log.WriteDebug("[query debug] initial update");
				_spl_updated_once = true;
				should_update = true;
			}

			if (_live_query_count > 0)
			{
				Log.WriteDebug($"[query debug] name={_name} live update _live_query_count={_live_query_count}");
				should_update = true;
			}

			if (_library.State.BackgroundWork.IsWithinUserBackgroundUpdateTimeWindow)
			{
				int update_unconditional_step_time = _bit_track_query_update_interval_unconditional.GetInt(5 * 60 * 1000);
				// always update every N minutes, regardless of the budget or elapsedms
				if (_sw_since_last_update.ElapsedMilliseconds > update_unconditional_step_time)
				{
					Log.WriteDebug($"[query debug] name={_name} {update_unconditional_step_time / 1000 / 60} minutes since last update");
					should_update = true;
				}

				update_unconditional_step_time = _bit_track_query_update_interval.GetInt(30 * 1000);
				if (elapsedms < 15 && _sw_since_last_update.ElapsedMilliseconds > update_unconditional_step_time)
				{
					Log.WriteDebug($"[query debug] name={_name} query update less than 15 ms, and {update_unconditional_step_time / 1000 / 60} minutes since last update");
					should_update = true;
				}
			}

			if (should_update)
			{
				// we're going to update now
				_sw_since_last_update.Restart();
			}
			else
			{
				Log.WriteDebug($"[query debug] name={_name} didn't update elapsedms={elapsedms} _sw_since_last_update ms={_sw_since_last_update.ElapsedMilliseconds}, changedcount: {changedcount}");
			}

			return should_update;
		}

		/// <summary>
		/// Renumbers and relinks items after any change: Index counts only items with a Track,
		/// while QueryIndex counts every item. Items whose QueryIndex changed, or all items when
		/// updateall is set, are announced to the query manager and advance the content timestamp.
		/// E.g. [A, B without track, C] gives Index 0 and 1 to A and C, leaves B's Index as it was,
		/// and sets QueryIndex to 0, 1 and 2. Dirty(false) marks for recompute without requesting a
		/// save.
		/// </summary>
		private void _Update(LibraryMutationEnv env, bool updateall = false)
		{
			WriteBarrier();
			Dirty(false);

			int index = 0;
			int queryindex = 0;
			_liveitemcount = 0;
			foreach (var item in _items)
			{
				item.SetPlaylist(env, this);
				if (item.Track != null)
				{
					_liveitemcount++;
					if (item.Index != index)
					{
						item.Index = index;
					}
					index++;
				}

				long now = TimestampUtil.Get();
				if (item.QueryIndex != queryindex)
				{
					item.QueryIndex = queryindex;
					_querymanager.NotifyBeginUpdate(item);
					_contentchangetimestamp = now;
				}
				else if (updateall)
				{
					_querymanager.NotifyBeginUpdate(item);
					_contentchangetimestamp = now;
				}
				queryindex++;
			}
		}

		/// <summary>
		/// Detaches and unregisters every item, then empties the list; smart playlists are left
		/// untouched because their items come from the query. Items are not renumbered and
		/// modification times are not changed here.
		/// </summary>
		public void RemoveAll(LibraryMutationEnv env)
		{
			if (_type == Api.PlaylistType.SmartPlaylist)
			{
				return;
			}

			this.WriteBarrier();
			SentryHelper.AddBreadcrumb(
				$"Playlist: cleared ({_items.Count} items)",
				"playlist",
				Crumb.Info);
			Dirty(true);

			foreach (var toremove in _items)
			{
				_querymanager.NotifyRemoved(toremove);
				toremove.SetPlaylist(env, null);
			}

			_items.Clear();
		}

		/// <summary>
		/// Replaces the whole list: RemoveAll detaches the old items, then the new ones are
		/// renumbered, linked, announced as added and counted for missing-file reloads. The result
		/// of the improver refresh is discarded.
		/// </summary>
		public void SetItems(LibraryMutationEnv env, IEnumerable<PlaylistItem> items)
		{
			if (_type == Api.PlaylistType.SmartPlaylist)
			{
				return;
			}

			this.WriteBarrier();
			this.Dirty();

			this.RemoveAll(env);

			_items.AddRange(items);
			this._Update(env);

			foreach (var item in _items)
			{
				item.SetPlaylist(env, this);
				_querymanager.NotifyAdded(item);
			}

			_missing_fk_items = _items.Count(x => x.Track == null && x.StorageBackendId != null && x.FileKey != null);

			this.RefreshPlaylistImprover((res) => { });
		}

		/// <summary>
		/// Drops items whose PlaylistItemId is in itemids, keeps the rest in order, and returns the
		/// removed items in list order; unknown ids are ignored and smart playlists get an empty
		/// list. updateall re-announces every remaining item, since positions may have shifted.
		/// </summary>
		public IList<PlaylistItem> RemoveItems(LibraryMutationEnv env, IEnumerable<long> itemids)
		{
			if (_type == Api.PlaylistType.SmartPlaylist)
			{
				return new List<PlaylistItem>();
			}
			this.WriteBarrier();
			this.Dirty();

			var removehash = new HashSet<long>();
			removehash.AddAll(itemids);

			var newitems = new List<PlaylistItem>();
			var removeditems = new List<PlaylistItem>();
			foreach (var item in _items)
			{
				if (removehash.Contains(item.PlaylistItemId))
				{
					_querymanager.NotifyRemoved(item);
					item.SetPlaylist(env, null);
					removeditems.Add(item);
				}
				else
				{
					newitems.Add(item);
				}
			}

			_items = newitems;

			_missing_fk_items = _items.Count(x => x.Track == null && x.StorageBackendId != null && x.FileKey != null);

			UpdateUserModificationTime(_library.Env, TimestampUtil.Get());

			this._Update(env, updateall: true);

			this.RefreshPlaylistImprover((res) => { });

			return removeditems;
		}

		/// <summary>
		/// Returns a new PlaylistItem for each item, in playlist order; the copies are not linked
		/// to this playlist.
		/// </summary>
		public IList<PlaylistItem> CopyItems(LibraryMutationEnv env)
		{
			var newitems = new List<PlaylistItem>();
			foreach (var item in _items)
			{
				newitems.Add(new PlaylistItem(env, item));
			}
			return newitems;
		}

		/// <summary>
		/// Copies only the listed items, in playlist order rather than the order of itemids;
		/// unknown ids are ignored.
		/// </summary>
		public IList<PlaylistItem> CopyItems(LibraryMutationEnv env, IEnumerable<long> itemids)
		{
			var newitems = new List<PlaylistItem>();

			var copyhash = new HashSet<long>();
			copyhash.AddAll(itemids);

			foreach (var item in _items)
			{
				if (copyhash.Contains(item.PlaylistItemId))
				{
					newitems.Add(new PlaylistItem(env, item));
				}
			}
			return newitems;
		}

		/// <summary>
		/// Inserts items at the position chosen by _FindInsertionPoint and returns that position. A
		/// smart playlist that already has items refuses and returns 0, but an empty one accepts
		/// items. New items are announced to the query manager after renumbering, so they are
		/// registered even when they have no library track.
		/// </summary>
		public int InsertItems(LibraryMutationEnv env, Api.InsertionPoint insertionpoint, long? relativeto, IList<PlaylistItem> items)
		{
			Log.WriteDebug($"InsertItems, _type: {_type}, _items.Count: {_items.Count}");

			if (_type == Api.PlaylistType.SmartPlaylist && _items.Count > 0)
			{
				return 0;
			}

			this.WriteBarrier();
			this.Dirty();

			int rv = this._FindInsertionPoint(insertionpoint, relativeto);
			int index = rv;

			var newitems = new List<PlaylistItem>(_items.Count + items.Count);
			foreach (var item in _items)
			{
				// index counts down to the insertion slot, and the batch goes in before the item
				// at that slot, e.g. rv 1 on [a, b, c] gives [a, x, y, b, c].
				if (index-- == 0)
				{
					newitems.AddRange(items);
				}
				newitems.Add(item);
			}
			// When rv equals the old count the loop never reaches zero, so the batch is appended
			// here, e.g. rv 3 on [a, b, c] gives [a, b, c, x].
			if (index-- == 0)
			{
				newitems.AddRange(items);
			}

			_items = newitems;
			_missing_fk_items = _items.Count(x => x.Track == null && x.StorageBackendId != null && x.FileKey != null);

			this._Update(env, updateall: true);

			// need to add here so that they are associated with the query mgr
			// even if there are no underlying library items
			foreach (var item in items)
			{
				_querymanager.NotifyAdded(item);
				item.SetPlaylist(env, this);
			}

			UpdateUserModificationTime(_library.Env, TimestampUtil.Get());

			this.RefreshPlaylistImprover((res) => { });

			return rv;
		}

		// logic for insertion - depending on the insertionpoint and whether a relativeto is relevant

		private int _FindInsertionPoint(Api.InsertionPoint insertionpoint, long? relativeto)
		{
			// Maps the insertion point to a position from 0 to the item count. BehindItem gives
			// the slot after the matching item, or the end when relativeto is missing or not
			// found; BeforeItem gives the matching slot, or 0 in those cases. E.g. on ids [10, 20,
			// 30], BehindItem 20 returns 2 and BeforeItem 99 returns 0. Unknown enum values throw
			// InvalidOperationException.
			int index = 0;
			switch (insertionpoint)
			{
				case Api.InsertionPoint.BehindItem:
					if (!relativeto.HasValue)
					{
						return _items.Count;
					}
					foreach (var item in _items)
					{
						if (item.PlaylistItemId == relativeto.Value)
						{
							return index + 1;
						}
						index++;
					}
					return _items.Count;
				case Api.InsertionPoint.BeforeItem:
					if (!relativeto.HasValue)
					{
						return 0;
					}
					foreach (var item in _items)
					{
						if (item.PlaylistItemId == relativeto.Value)
						{
							return index;
						}
						index++;
					}
					return 0;
				case Api.InsertionPoint.AtBeginning:
					return 0;
				case Api.InsertionPoint.AtEnd:
					return _items.Count;

				default:
					throw new global::System.InvalidOperationException();
			}
		}

		/// <summary>
		/// MemberwiseClone is shallow, so the copy shares the item list, dictionaries and other
		/// reference fields with this instance.
		/// </summary>
		protected override Playlist Copy()
		{
			return (Playlist)this.MemberwiseClone();
		}

		public string FilterKey
		{
			get { return _filterkey; }
		}

		public string SortKey
		{
			get { return _sortkey; }
		}

		string Api.Playlist.SortKey => _sortkey;

		public Api.Broker Broker
		{
			get { return Eldelin.Broker.Modules.Core.Api; }
		}

		public Api.MediaSource Source
		{
			get { return Api.MediaSource.Zalsabex; }
		}

		public string Name => Read(p => p._name);

		public string Description => Read(p => p._description);

		public string ExternalLink => null;

		public string CuratedBy => null;

		public Api.DataList<string> Genres => Api.EmptyDataList<string>.Instance;

		Api.DataList<Api.TagLite> Api.Playlist.Tags => Read(self => self._tags.Select(x => (Api.TagLite)x).ToDataList());

		Api.DataList<string> Api.Playlist.SampleArtistNames => Api.EmptyDataList<string>.Instance;

		public Api.PlaylistType Type => Read(p => p._type);

		/// <summary>
		/// Smart playlists always report read-only, since their items come from the track query.
		/// </summary>
		public bool IsReadOnly => Read(p => p._type == Api.PlaylistType.SmartPlaylist || p._isreadonly);

		/// <summary>
		/// Delete removes the service and NAS types remotely before deleting locally; the other
		/// types listed are deleted locally only.
		/// </summary>
		public bool IsDeletable => Read(p => (p._type == Api.PlaylistType.User ||
													p._type == Api.PlaylistType.TidalPlaylist ||
													p._type == Api.PlaylistType.QobuzPlaylist ||
													p._type == Api.PlaylistType.KKBoxPlaylist ||
													p._type == Api.PlaylistType.NasPlaylist ||
													p._type == Api.PlaylistType.SmartPlaylist));

		/// <summary>
		/// Counts only items with a resolved track, so it can be smaller than Items.Count.
		/// </summary>
		public int? ItemCount => Read(self => self._liveitemcount);

		public Guid? LocationId => Read(self => self._storagebackend_id);

		public IList<PlaylistItem> Items => Read(self => self._items);

		public bool IsDeleted => Read(self => self._isdeleted);

		public bool IsExportSupported => Read(self => self._isexportsupported);

		/// <summary>
		/// Download support is the same as export support, which OnCompute sets when any track
		/// supports export.
		/// </summary>
		public bool IsDownloadSupported => IsExportSupported;

		public bool ContainsLibraryItems => Read(self => self._containslibraryitems);

		public int? TrackCount => Read(self => self._trackcount);

		public int? AlbumCount => Read(self => self._albumcount);

		public int? MainPerformerCount => Read(self => self._mainperformercount);

		public int? LengthSeconds => Read(self => self._lengthseconds);

		public Api.DataList<Api.Image> Images => Read(self => self._images);

		public Api.Profile Profile => Read(self => self._profile);

		public bool IsAvailable => Read(self => self._isavailable);

		public bool IsPlayable => Read(self => self._isplayable);

		/// <summary>
		/// Internal check that reads _type directly instead of going through Read.
		/// </summary>
		internal bool IsStreaming => _type is Api.PlaylistType.TidalPlaylist or Api.PlaylistType.QobuzPlaylist or Api.PlaylistType.KKBoxPlaylist;

		/// <summary>
		/// Encodes the smart criteria as base64 of a version byte followed by two optional byte
		/// arrays, album first and then track; ApplyFocusBlob reads them back in the same order.
		/// Returns null when smart playlists v2 are unsupported.
		/// </summary>
		internal string GetFocusBlob()
		{
			if (!_library.PlaylistManager.SupportsSmartPlaylistsV2) return null;
			using (var s = new MemoryStream())
			{
				BinaryHelper.WriteByte(_focusblobversion, s);
				BinaryHelper.WriteOptionalByteArray(_albumcriteria != null? AlbumQueryCriteriaSerializer.Serialize(_library, _albumcriteria): null, s);
				BinaryHelper.WriteOptionalByteArray(_trackcriteria != null? TrackQueryCriteriaSerializer.Serialize(_library, _trackcriteria): null, s);

				var data = s.ToArray();
				Log.WriteDebug("getting focus blob for name: {1}, bytes: \n{0}",
					Utils.ToXxd(data), this._name);
				return Convert.ToBase64String(data);
			}
		}

		/// <summary>
		/// Decodes a blob made by GetFocusBlob into the parameters' criteria. A null blob or
		/// missing v2 support leaves p untouched, a version byte other than _focusblobversion
		/// throws InvalidVersionException, and an absent array sets that criterion to null.
		/// </summary>
		internal static void ApplyFocusBlob( Library library, Api.PlaylistParameters p, string blob )
		{
			if (!library.PlaylistManager.SupportsSmartPlaylistsV2) return;
			if (blob == null)
				return;
			var data = Convert.FromBase64String(blob);
			Log.WriteDebug("applying focus blob, bytes: \n{0}", Utils.ToXxd(data));

			int offset = 0;
			if (BinaryHelper.ReadByte(data, ref offset) != _focusblobversion)
				throw new global::Base.InvalidVersionException();

			var albumBlob =	BinaryHelper.ReadOptionalByteArray(data, ref offset);
			var trackBlob = BinaryHelper.ReadOptionalByteArray(data, ref offset);

			p.AlbumCriteria = albumBlob != null? AlbumQueryCriteriaSerializer.Deserialize(library, albumBlob): null;
			p.TrackCriteria = trackBlob != null? TrackQueryCriteriaSerializer.Deserialize(library, trackBlob): null;
		}

		/// <summary>
		/// Balances the increment made when an item query is created.
		/// </summary>
		private void ev_query_canceled(IQuery a)
		{
			_live_query_count--;
		}

		/// <summary>
		/// Rebuilds a smart playlist's items from the track query, in query order. Existing items
		/// are reused per track id, so open item queries keep the same objects; new tracks get a
		/// fresh item that reuses any id recorded for that track. Items that drop out are unlinked
		/// and announced, and _Update then renumbers the result.
		/// </summary>
		private void ev_query_changed(Api.Query<Api.TrackLite> query)
		{
			Log.WriteDebug("ev_query_changed for playlist " + this);

			global::PT.Start("ev_query_changed");

			if (_trackquery != null)
			{
				_sw_since_last_update.Restart();

				var items_by_trackid = new Dictionary<long, PlaylistItem>();

				global::PT.Start("set playlist for each item");
				foreach (var item in _items)
				{
					// Items without a track cannot be matched to query results and are unlinked;
					// when several items share a track id, TryAdd keeps the first.
					if (item.Track == null)
					{
						item.SetPlaylist(_library.Env, null);
						continue;
					}
					items_by_trackid.TryAdd(item.Track.TrackId, item);
				}
				global::PT.End();

				global::PT.Start("clear items");
				_items.Clear();
				global::PT.End();

				global::PT.Start("loop over tracks in query");
				foreach (var track in _trackquery)
				{
					PlaylistItem newitem;
					if (!items_by_trackid.TryGetValue(track.TrackId, out newitem))
					{
						Sooid? s = null;

						if (_item_tinysooids_by_trackid.TryGetValue(track.TrackId, out var tinysooid))
						{
							s = TinySooid.Get(tinysooid);
						}
						newitem = new PlaylistItem(_library.Env, track, s);
					}
					_items.Add(newitem);
					// Recording the id here keeps it for the track even after its item leaves the
					// list.
					_item_tinysooids_by_trackid[track.TrackId] = newitem.PlaylistItemId;
				}
				global::PT.End();

				global::PT.Start("remove items from dictionary");
				// After this pass the dictionary holds only the items whose tracks left the query.
				foreach (var item in _items)
				{
					items_by_trackid.Remove(item.Track.TrackId);
				}
				global::PT.End();

				global::PT.Start("clear playlistitem links");
				long now = TimestampUtil.Get();
				foreach (var removeditem in items_by_trackid.Values)
				{
					removeditem.SetPlaylist(_library.Env, null);
					_querymanager.NotifyBeginUpdate(removeditem);
					_contentchangetimestamp = now;
				}
				global::PT.End();
			}
			global::PT.Start("_Update");
			this._Update(_library.Env);
			global::PT.End();
			global::PT.End();
		}

		/// <summary>
		/// Marks the playlist for recomputation in EndMutation and invalidates the duplicate cache.
		/// With needssave false, as used for derived changes, NeedsSave is left as it is. Each
		/// associated tag is also marked for recomputation.
		/// </summary>
		internal void Dirty(bool needssave = true)
		{
			_dirty = true;
			_dups_cache = null;

			if (needssave)
			{
				NeedsSave = true;
			}

			foreach (var v in _tags)
			{
				_library.Env.Dirty(v, false, DirtyFlag.Compute);
			}
		}

		/// <summary>
		/// End-of-mutation hook that returns true when the playlist was dirty and OnCompute ran.
		/// When the mutation changed something or an import happened, a regular playlist first
		/// retries items that refer to a storage file but lack a track, and renumbers if any
		/// loaded. Under the same condition, a smart playlist re-applies the criteria bytes kept
		/// from loading.
		/// </summary>
		internal bool EndMutation(LibraryMutationEnv env, bool mutated)
		{
			bool loaded = false;

			if (_type != Api.PlaylistType.SmartPlaylist)
			{
				if (_missing_fk_items > 0 && (mutated || env.DidImport))
				{
					foreach (var item in _items)
					{
						if (item.Track == null && item.StorageBackendId != null && item.FileKey != null)
						{
							// always try to re-load items that are missing
							if (item.TryLoad(env))
							{
								// Each success lowers the missing count, so once it reaches 0
								// later calls skip the scan.
								_missing_fk_items--;
								Dirty(false);
								loaded = true;
							}
						}
					}
				}
			}
			else if (_type == Api.PlaylistType.SmartPlaylist)
			{
				if (mutated || env.DidImport)
				{
					Api.AlbumQueryCriteria albumCriteria = null;
					Api.TrackQueryCriteria trackCriteria = null;
					if (_albumcriteria_bytes != null)
					{
						albumCriteria = AlbumQueryCriteriaSerializer.Deserialize(this._library, _albumcriteria_bytes);
					}
					else if (_trackcriteria_bytes != null)
					{
						trackCriteria = TrackQueryCriteriaSerializer.Deserialize(this._library, _trackcriteria_bytes);
					}
					if (albumCriteria != null || trackCriteria != null)
					{
						// Goes through SetQueryCriteria, so equal track criteria end as a no-op;
						// the callback renumbers with updateall whatever status comes back.
						SetQueryCriteria(albumCriteria, trackCriteria, _ => _Update(_library.Env, true));
					}
				}
			}

			if (loaded)
			{
				// re-compute the list
				this._Update(env, true);
			}

			if (_dirty)
			{
				_dirty = false;

				this.WriteBarrier();
				this.OnCompute(env);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Recomputes aggregates from items with a Track: playable if any track is playable,
		/// has-unplayable if any is not, export support if any supports it, total length, and
		/// distinct track, album and main-performer counts. Images become up to 11 album images
		/// ordered by how many items use them. Query-manager updates are then flushed and
		/// availability is refreshed.
		/// </summary>
		private void OnCompute(LibraryMutationEnv env)
		{
			global::PT.Start("Playlist.OnCompute");

			var alltrackids = new global::System.Collections.Generic.HashSet<long>();
			var allalbumids = new global::System.Collections.Generic.HashSet<long>();
			var allmainperformers = new HashSet<long>();
			var albumimagecounts = new Dictionary<Api.Image, int>();
			_isplayable = false;
			_hasunplayable = false;
			_isexportsupported = false;
			_lengthseconds = 0;
			foreach (var item in _items)
			{
				if (item.Track != null)
				{
					_isplayable = _isplayable || item.Track.IsPlayable;
					_hasunplayable = _hasunplayable || !item.Track.IsPlayable;
					_isexportsupported = _isexportsupported || item.Track.IsExportSupported;
					_lengthseconds += item.Track.LengthSeconds;
					alltrackids.Add(item.Track.TrackId);
					allalbumids.Add(item.Track.Album.AlbumId);
					foreach (var performer in item.Track.Album.MainPerformers)
					{
						allmainperformers.Add(performer.PerformerId);
					}

					var image = item.Track.Album.Image;
					if (image != null)
					{
						if (!albumimagecounts.TryGetValue(image, out int count))
						{
							count = 0;
						}
						albumimagecounts[image] = count + 1;
					}
				}
			}

			_images.Replace(albumimagecounts.OrderByDescending(x => x.Value).Select(x => x.Key).Take(11));

			_trackcount = alltrackids.Count;
			_albumcount = allalbumids.Count;
			_mainperformercount = allmainperformers.Count;

			_querymanager.NotifyEndUpdates();

			// hack for playlists backed by new-style storage, doing it this way for simplicity
			if (_storagebackend_id != null)
			{
				bool wasavailable = this._isavailable;
				this._isavailable = env.Library.State.GetIsMediaAvailable(this._storagebackend_id.Value);
				// Only the change from available to unavailable fires Deleted and drops the sync
				// queue; a playlist that was already unavailable does not fire again.
				if (wasavailable && (!this._isavailable))
				{
					OnDeleted();
					RemoveSyncQueue();
				}
			}
			else
			{
				this._isavailable = true;
			}

			global::PT.End();
		}

		/// <summary>
		/// For a service playlist with a file key and backend id, asks that backend for the current
		/// media file and merges it through PlaylistManager. Nothing changes when the backend is
		/// not registered or returns no file. It runs each time an item query is opened.
		/// </summary>
		private void Refresh()
		{
			if (_type.IsServicePlaylist() && _filekeysooid.HasValue && _storagebackend_id.HasValue)
			{
				global::Eldelin.Storage.IStorageBackend backend = _library.StorageManager.Backends.FirstOrDefault(x => x.UniqueId == _storagebackend_id)?.StorageBackend;
				if (backend != null)
				{
					Log.WriteTrace($"[playlist] refreshing {_type} playlist with name {_name}");
					backend.GetMediaFiles(new[] { _filekeysooid.Value }, (mediafiles) =>
					{
						var mediafile = mediafiles?.FirstOrDefault();
						if (mediafile != null)
						{
							Log.WriteTrace("[playlist]   refresh succeeded, updating");
							_library.PlaylistManager.UpdateStorageBackendPlaylist(this, backend, mediafile);
							return;
						}
						Log.WriteTrace("[playlist]   refresh failed");
					});
				}
			}
		}

		/// <summary>
		/// Drops the sync queue, requesting a save only when it held entries, and fires Changed;
		/// smart playlists are skipped. A later SyncQueue access creates a fresh empty queue.
		/// </summary>
		public void RemoveSyncQueue()
		{
			if (_type == Api.PlaylistType.SmartPlaylist)
			{
				return;
			}

			this.WriteBarrier();
			if (_syncqueue != null)
			{
				if (_syncqueue.Count != 0)
				{
					NeedsSave = true;
				}
				_syncqueue.Clear();
			}
			_syncqueue = null;
			OnChanged();
		}

		/// <summary>
		/// Local deletion that runs once, since later calls see _isdeleted set. It unlinks items,
		/// fires Deleted, clears the sync queue, disposes the improver helper if it is still alive,
		/// and releases the smart track query.
		/// </summary>
		internal void InternalDelete(LibraryMutationEnv env)
		{
			if (!_isdeleted)
			{
				SentryHelper.AddBreadcrumb(
					$"Playlist deleted: {_type}",
					"playlist",
					Crumb.Info);
				this.Dirty();

				_isdeleted = true;

				foreach (var x in _items)
				{
					x.SetPlaylist(env, null);
				}

				this.OnDeleted();

				// clean subscribed playlist local state
				this.RemoveSyncQueue();

				(_improverHelper?.Target as IDisposable)?.Dispose(); // dispose of the helper

				_improverHelper = null;

				if (_trackquery != null)
				{
					_trackquery.Changed -= ev_query_changed;
					_trackquery.Dispose();
					_trackquery = null;
				}
			}
		}

		/// <summary>
		/// Streaming-service playlists are deleted remotely first and locally only when the service
		/// succeeds; otherwise the service result is passed on. NAS playlists are deleted on the
		/// storage backend on a thread-pool thread, with results posted back to the calling thread.
		/// All other types are deleted locally right away.
		/// </summary>
		public void Delete(LibraryMutationEnv env, Base.ResultCallback cb_result)
		{
			if (_type == Api.PlaylistType.TidalPlaylist)
			{
				env.Library.State.Tidal.DeletePlaylist(this._filekeysooid!.Value, (result) =>
				{
					if (result.IsSuccess)
					{
						this.InternalDelete(env);
						cb_result(Base.Status.Success);
					}
					else
					{
						cb_result(result);
					}
				});
				return;
			}
			if (_type == Api.PlaylistType.QobuzPlaylist)
			{
				env.Library.State.Qobuz.DeletePlaylist(this._filekeysooid!.Value, (result) =>
				{
					if (result.IsSuccess)
					{
						this.InternalDelete(env);
						cb_result(Base.Status.Success);
					}
					else
					{
						cb_result(result);
					}
				});
				return;
			}
			if (_type == Api.PlaylistType.KKBoxPlaylist)
			{
				env.Library.State.KKBox.DeletePlaylist(this._filekeysooid!.Value, (result) =>
				{
					if (result.IsSuccess)
					{
						this.InternalDelete(env);
						cb_result(Base.Status.Success);
					}
					else
					{
						cb_result(result);
					}
				});
				return;
			}
			if (_type == Api.PlaylistType.NasPlaylist)
			{
				// Requires both a backend id and a file key; an unknown backend ends with
				// UnexpectedError before any work is queued.
				var backend = env.Library.State.Storage.GetStorageBackendById(this._storagebackend_id!.Value);
				var filekey = this._filekeysooid!.Value;
				if (backend == null)
				{
					cb_result(Base.Status.UnexpectedError);
					return;
				}

				Base.Debug.WriteInfo("[playlist] Deleting playlist {0} from {1}", filekey, backend.DisplayName);

				CallingThread.Current.DoThreadPoolWork(
					(CallingThread cx) =>
					{
						try
						{
							// The first Success or NotFound result deletes the playlist locally,
							// and PermissionDenied maps to Unauthorized. Other statuses move on to
							// the next result; running out of results, or an exception, gives
							// UnexpectedError.
							foreach (var res in backend.Delete(new[] { filekey }))
							{
								Debug.WriteInfo("[playlist] delete result " + res.ToString());
								if (res == DeleteStatus.Success || res == DeleteStatus.NotFound)
								{
									cx.Post(
										() =>
										{
											this.InternalDelete(env);
											cb_result(Base.Status.Success);
										});
									return;
								}

								if (res == DeleteStatus.PermissionDenied)
								{
									cx.Post(() => cb_result(Base.Status.Unauthorized));
									return;
								}
							}
							cx.Post(() => cb_result(Base.Status.UnexpectedError));
						}
						catch (Exception e)
						{
							Base.Log.WriteException("while deleting playlist " + filekey, e);
							cx.Post(() => cb_result(Base.Status.UnexpectedError));
						}
					});

				return;
			}

			this.InternalDelete(env);
			cb_result(Base.Status.Success);
		}

		/// <summary>
		/// Opens a live item query on the media thread for one profile and criteria and returns it
		/// on the caller's context; smart playlists get InvalidOperation. The query is counted in
		/// _live_query_count until canceled, and opening it triggers a Refresh from the storage
		/// backend.
		/// </summary>
		public void GetItems(Sooid profileid, Api.PlaylistItemQueryCriteria criteria, global::Base.ResultCallback<Api.Query<Api.PlaylistItem>> cb_result)
		{
			this.Post(clientcx =>
			{
				if (_type == Api.PlaylistType.SmartPlaylist)
				{
					clientcx.Post(() => cb_result(Base.Status.InvalidOperation));
				}
				else
				{
					var pquerycriteria = new PlaylistItemFocusQuery(_library, this, profileid, criteria);
					var query = new Query<PlaylistItem, Api.PlaylistItem, MediaThread>((IQueryCriteria<PlaylistItem>)pquerycriteria);
					query.Canceled += ev_query_canceled;
					_live_query_count++;
					_querymanager.Manage(query);
					this.Refresh();
					Log.WriteTrace("query returned {0} {1}(s)", query.Count, typeof(Api.PlaylistItem));

					clientcx.Post(() => cb_result(query));
				}
			});
		}

		/// <summary>
		/// Same as the other overload, but with the default focus query over all items.
		/// </summary>
		public void GetItems(global::Base.ResultCallback<Api.Query<Api.PlaylistItem>> cb_result)
		{
			this.Post(clientcx =>
			{
				if (_type == Api.PlaylistType.SmartPlaylist)
				{
					clientcx.Post(() => cb_result(Base.Status.InvalidOperation));
				}
				else
				{
					var pquerycriteria = new PlaylistItemFocusQuery(_library, this);
					var query = new Query<PlaylistItem, Api.PlaylistItem, MediaThread>((IQueryCriteria<PlaylistItem>)pquerycriteria);
					query.Canceled += ev_query_canceled;
					_live_query_count++;
					_querymanager.Manage(query);

					this.Refresh();

					Log.WriteTrace("query returned {0} {1}(s)", query.Count, typeof(Api.PlaylistItem));

					clientcx.Post(() => cb_result(query));
				}
			});
		}


		/// <summary>
		/// Returns items from from_item onward, matched by reference, or all items when from_item
		/// is null; if from_item is not in the list, the result is empty. For smart playlists,
		/// pending query updates are flushed first so the list is complete.
		/// </summary>
		public void GetItemsForPlayback(Api.PlaylistItem from_item, global::Base.ResultCallback<IList<Api.PlaylistItem>> cb_result)
		{
			this.Post(clientcx =>
			{
				if (_type == Api.PlaylistType.SmartPlaylist && this._trackquery != null)
				{
					Log.WriteTrace("update smart playlist before playback");
					// we need all smart playlist items immediately
					((IQuery)this._trackquery).NotifyEndUpdates();
				}

				var items = (from_item != null? _items.SkipWhile(item => from_item != item) : _items).Select(x => (Api.PlaylistItem)x).ToList();
				clientcx.Post(() => cb_result(items));
			});
		}

		// This interface is used to support playlists with virtualized items and item count.
		// It is used to back NowPlaying queues
		public bool SupportsVirtualItemsQuery => false;

		/// <summary>
		/// Offered only for smart playlists, and only when the playlist manager supports smart
		/// playlists v2.
		/// </summary>
		public bool SupportsVirtualItemsQueryV2 => _library.PlaylistManager.SupportsSmartPlaylistsV2 && _type == Api.PlaylistType.SmartPlaylist;


		/// <summary>
		/// Builds an item query wrapped in a VirtualPlaylistItemQuery; unlike GetItems, smart
		/// playlists are accepted. If a smart playlist's track query does not exist yet, the result
		/// is parked and later delivered by GenerateSmartPlaylistQueryIfNeeded; otherwise it is
		/// posted right away.
		/// </summary>
		public void VirtualItemsQuery(
			Sooid profileid,
			Api.PlaylistItemQueryCriteria criteria,
			Api.VirtualQueryParameters queryparams,
			global::Base.ResultCallback<Api.VirtualPlaylistItemQuery> cb_result)
		{
			this.Post((clientcx) =>
			{
				var pquerycriteria = new PlaylistItemFocusQuery(_library, this, profileid, criteria);
				var q = new Query<PlaylistItem, Api.PlaylistItem, MediaThread>(pquerycriteria);
				this._itemquery = q;
				q.Canceled += ev_query_canceled;
				_live_query_count++;
				_querymanager.Manage(q);

				var virtquery = new VirtualPlaylistItemQuery(profileid, criteria, q, queryparams);

				this.Refresh();

				Log.WriteTrace("virtual query returned {0} {1}(s)", q.Count, typeof(Api.PlaylistItem));

				if (this._type == Api.PlaylistType.SmartPlaylist && this._trackquery == null)
				{
					this._pending_virtual_query_results.Add((clientcx, cb_result, virtquery));
				}
				else
				{
					clientcx.Post(() => cb_result(virtquery));
				}
			});
		}


		/// <summary>
		/// Per-profile hit counts; GetHitCount returns 0 for a profile with no entry.
		/// </summary>
		internal readonly global::System.Collections.Generic.Dictionary<Sooid, int> ProfileHitCount = new global::System.Collections.Generic.Dictionary<Sooid, int>();

		/// <summary>
		/// Both scores use the default sort key of the name, so instant and full search rank
		/// playlists the same way.
		/// </summary>
		double ITextSearchNode<object>.Score(object cx, TextQuery query)
		{
			return query.Score(KeyNameHelper.DefaultSortKey(Name, false), false, null);
		}

		double ITextSearchNode<object>.InstantScore(object cx, TextQuery query)
		{
			return query.Score(KeyNameHelper.DefaultSortKey(Name, false), false, null);
		}

		internal int GetHitCount(Sooid profileid)
		{
			this.ProfileHitCount.TryGetValue(profileid, out int rv);
			return rv;
		}

		/// <summary>
		/// Moves the playlist into a folder, marks it for saving and fires Changed.
		/// </summary>
		internal void SetPlaylistFolderId(Sooid new_folder_id)
		{
			WriteBarrier();
			Dirty();
			_playlistfolderid = new_folder_id;
			OnChanged();
		}

		public override string ToString()
		{
			return string.Format("Playlist[{0}, Name={1}, Type={2}, LocationId={3}, {4} Items]", _playlistid, _name, _type, _storagebackend_id, _items.Count);
		}

		/// <summary>
		/// Creates a new playlist, with a fresh id unless one is given and with the current time as
		/// both its metadata and creation timestamp. Criteria make it a smart playlist whatever
		/// type was passed, take precedence over items, and build the query at once through
		/// SetQueryCriteria. Otherwise items are required, and giving neither throws
		/// ArgumentException.
		/// </summary>
		public Playlist(
			LibraryMutationEnv env,
			Api.PlaylistType type,
			string name,
			string description,
			IEnumerable<PlaylistItem> items = null,
			Guid? storagebackendid = null,
			long? filekey = null,
			long? ctime = null,
			long? mtime = null,
			PlaylistSyncData syncinfo = null,
			Api.Profile profile = null,
			long? usermtime = null,
			Sooid? playlistid = null,
			Sooid? playlistfolderid = null,
			bool isreadonly = false,
			Api.AlbumQueryCriteria albumcriteria = null,
			Api.TrackQueryCriteria trackcriteria = null)
		{
			_library = env.Library;
			_playlistid = playlistid ?? new Sooid(40, Guid.NewGuid());
			_name = name;
			_description = description;
			_filterkey = KeyNameHelper.DefaultFilterKey(_name, true);
			_sortkey = KeyNameHelper.DefaultSortKey(_name, false);
			_timestamp = TimestampUtil.Get();
			_createtimestamp = _timestamp;
			_storagebackend_id = storagebackendid;
			_filekey = filekey;
			// Derived from the file key and used as the id in service calls and backend lookups.
			_filekeysooid = TinySooid.Get(_filekey);
			_type = type;
			_ctime = ctime;
			_mtime = mtime;
			_usermtime = usermtime;
			// _items is still empty at this point, so this always yields 0. Any items are assigned
			// below, and counted then.
			_missing_fk_items = _items.Count(x => x.Track == null && x.StorageBackendId != null && x.FileKey != null);
			_syncdata = syncinfo;
			_profile = profile;
			_profileid = _profile?.ProfileId;
			_playlistfolderid = playlistfolderid;
			_isreadonly = isreadonly;
			_improverHelper = null;

			if (albumcriteria != null || trackcriteria != null)
			{
				Log.WriteDebug($"creating new smartplaylist {_name} with criteria: {albumcriteria}{trackcriteria}");
				if (albumcriteria != null)
					Log.WriteDebug("album criteria: {0}", AlbumQueryCriteriaSerializer.Stringify(_library, albumcriteria));
				if (trackcriteria != null)
					Log.WriteDebug("track criteria: {0}", TrackQueryCriteriaSerializer.Stringify(_library, trackcriteria));
				_type = Api.PlaylistType.SmartPlaylist;
				// No callback is passed, so the status of building the query is not observed here.
				SetQueryCriteria(albumcriteria, trackcriteria);
			}
			else if (items != null)
			{
				_items = items.ToList();
				_missing_fk_items = _items.Count(x => x.Track == null && x.StorageBackendId != null && x.FileKey != null);
				Log.WriteDebug($"creating new playlist {_name} with {_items.Count} items");
			}
			else
			{
				throw new ArgumentException("exactly one of Items, AlbumCriteria, TrackCriteria must be non-null");
			}

			// Dirty(false) marks the new playlist for recomputation but not for saving.
			this.Dirty(false);

			foreach (var i in _items)
			{
				i.SetPlaylist(env, this);
			}

			this._Update(env, true);
		}

		//
		// loadsave - to and from data messages
		//
		public Playlist(global::Eldelin.Broker.Music.LibraryMutationEnv env, LoadPlaylist playlist)
		{
			// Restores a persisted playlist. Smart criteria are kept only as bytes here; the live
			// criteria and track query are built later, when EndMutation applies them. A missing
			// create timestamp falls back to the stored timestamp, and a missing read-only flag
			// means false.
			_library = env.Library;
			_playlistid = playlist.PlaylistId;
			_name = playlist.Name;
			_description = playlist.Description;
			_filterkey = KeyNameHelper.DefaultFilterKey(_name, true);
			_sortkey = KeyNameHelper.DefaultSortKey(_name, false);
			_timestamp = playlist.Timestamp;
			_createtimestamp = playlist.CreateTimestamp ?? _timestamp;
			_storagebackend_id = playlist.StorageBackendId;
			_filekey = playlist.FileKey;
			_ctime = playlist.CreationTime;
			_mtime = playlist.ModificationTime;
			_filekeysooid = TinySooid.Get(_filekey);
			_type = playlist.Type;
			_syncdata = playlist.SyncData;
			_usermtime = playlist.UserModificationTime;
			_playlistfolderid = playlist.PlaylistFolderId;
			_isreadonly = playlist.IsReadOnly.HasValue ? playlist.IsReadOnly.Value : false;
			_seenImprovementIds = playlist.SeenImprovementIds.ToHashSet();

			var items = new List<PlaylistItem>();
			int index = 0;
			foreach (var item in playlist.Items)
			{
				// Indexes follow the stored order and are recomputed by _Update at the end.
				items.Add(new PlaylistItem(env, item) { Index = index });
				index++;
			}
			_items = items;
			_missing_fk_items = _items.Count(x => x.Track == null && x.StorageBackendId != null && x.FileKey != null);

			_improverHelper = null;

			this.Dirty(false);

			_profileid = playlist.ProfileId;
			// The profile object is resolved through the mutation environment from the stored
			// profile id.
			_profile = env.GetProfile(playlist.ProfileId);

			foreach (var i in _items)
			{
				i.SetPlaylist(env, this);
			}

			Log.WriteDebug($"creating new playlist {_name} from loadplaylist with criteria: {playlist.AlbumCriteria}{playlist.TrackCriteria}");
			// A persisted sync queue is restored; otherwise the field stays null until SyncQueue
			// creates one.
			if (playlist.SyncQueue != null)
			{
				this._syncqueue = new PlaylistSyncQueue(env.Library.State,
					this,
					playlist.SyncQueue);
			}
			if (playlist.AlbumCriteria != null)
			{
				_albumcriteria_bytes = playlist.AlbumCriteria;
			} else if (playlist.TrackCriteria != null)
			{
				_trackcriteria_bytes = playlist.TrackCriteria;
			}

			this._Update(env, true);
		}

		/// <summary>
		/// Snapshots the persisted state; the content-change timestamp, computed aggregates and
		/// tags are not included. Criteria bytes kept from loading take precedence over
		/// re-serializing the live criteria, so loaded criteria are written back unchanged. The
		/// second pair of log lines serializes and deserializes the live criteria to show what a
		/// reload would produce.
		/// </summary>
		internal MusicDb.Playlist ToDataMessage()
		{
			if (_albumcriteria != null)
				Log.WriteDebug("to data message album criteria: {0}", AlbumQueryCriteriaSerializer.Stringify(_library, _albumcriteria));
			if (_trackcriteria != null)
				Log.WriteDebug("to data message track criteria: {0}", TrackQueryCriteriaSerializer.Stringify(_library, _trackcriteria));

			if (_albumcriteria != null)
				Log.WriteDebug("to data message album criteria: {0}", AlbumQueryCriteriaSerializer.Stringify(_library, AlbumQueryCriteriaSerializer.Deserialize(_library, AlbumQueryCriteriaSerializer.Serialize(_library, _albumcriteria))));
			if (_trackcriteria != null)
				Log.WriteDebug("to data message track criteria: {0}", TrackQueryCriteriaSerializer.Stringify(_library, TrackQueryCriteriaSerializer.Deserialize(_library, TrackQueryCriteriaSerializer.Serialize(_library, _trackcriteria))));

			return new global::MusicDb.Playlist
			{
				PlaylistId = _playlistid,
				Type = Utils.Parse<global::MusicDb.PlaylistType>(_type),
				Name = _name,
				Description = _description,
				Timestamp = _timestamp,
				CreateTimestamp = _createtimestamp,
				StorageBackendId = _storagebackend_id,
				CreationTime = _ctime,
				ModificationTime = _mtime,
				UserModificationTime = _usermtime,
				FileKey = this._filekey,
				Items = _items.Select(x => x.ToDataMessage()).ToList(),
				SyncData = _syncdata?.ToDataMessage(),
				ProfileId = _profileid,
				PlaylistFolderId = _playlistfolderid,
				IsReadOnly = _isreadonly,
				SyncQueue = _syncqueue?.ToDataMessage(),
				SeenImprovementIds = _seenImprovementIds.ToList(),
				AlbumCriteria = _albumcriteria_bytes ?? (_albumcriteria != null? AlbumQueryCriteriaSerializer.Serialize(_library, _albumcriteria): null),
				TrackCriteria = _trackcriteria_bytes ?? (_trackcriteria != null? TrackQueryCriteriaSerializer.Serialize(_library, _trackcriteria): null)
			};
		}

		/// <summary>
		/// Adding a tag that is already associated is a no-op; neither Associate nor Disassociate
		/// calls Dirty.
		/// </summary>
		public void Associate(LibraryMutationEnv env, LibraryTag tag)
		{
			if (_tags.Contains(tag))
			{
				return;
			}

			this.WriteBarrier();
			_tags.Add(tag);
		}

		public void Disassociate(LibraryMutationEnv env, LibraryTag tag)
		{
			if (!_tags.Contains(tag))
			{
				return;
			}

			this.WriteBarrier();
			_tags.Remove(tag);
		}


		// a hash to keep track of which items are duplicates.

		private global::System.Collections.Generic.HashSet<PlaylistItem> _dups_cache = null;
		/// <summary>
		/// Set by Dirty when needssave is true, and by RemoveSyncQueue when the queue held entries.
		/// </summary>
		internal bool NeedsSave;

		/// <summary>
		/// Returns every item whose track occurs more than once, cached until the next Dirty. E.g.
		/// items A and C both on track 7 and B on track 9 give {A, C}. Items without a track never
		/// count, and smart playlists always get an empty set.
		/// </summary>
		public global::System.Collections.Generic.HashSet<PlaylistItem> ComputeDuplicates()
		{
			if (_dups_cache != null)
			{
				return _dups_cache;
			}

			_dups_cache = new global::System.Collections.Generic.HashSet<PlaylistItem>();
			if (_type == Api.PlaylistType.SmartPlaylist)
			{
				return _dups_cache;
			}

			var dups = _items.Where(x => x.Track != null).ToLookup(x => x.Track.TrackId);
			foreach (var list in dups)
			{
				if (list.Count() > 1)
				{
					_dups_cache.AddAll(list);
				}
			}
			return _dups_cache;
		}

		/// <summary>
		/// Held through a WeakReference, so the helper can be collected when nothing else
		/// references it; readers check Target for null.
		/// </summary>
		private WeakReference _improverHelper;

		/// <summary>
		/// Null when no helper was created, after release, or once the weakly held helper has been
		/// collected.
		/// </summary>
		public Api.PlaylistImproverHelper ImproverHelper => this.Read(self => (Api.PlaylistImproverHelper)self._improverHelper?.Target);

		private bool _isImproverActive;

		public bool IsImproverActive => Read(self => self._isImproverActive);

		public HashSet<long> SeenImprovementIds =>
			Read(self => self._seenImprovementIds);

		private HashSet<long> _seenImprovementIds = new();

		/// <summary>
		/// Ids accumulate by union, so duplicates are absorbed and nothing is removed here; this
		/// fires Changed but does not call Dirty.
		/// </summary>
		public void UpdateSeenImprovementIds(IEnumerable<long> ids)
		{
			WriteBarrier();
			_seenImprovementIds.UnionWith(ids);
			OnChanged();
		}

		/// <summary>
		/// Activates the improver on the media thread, then creates or refreshes the helper, and
		/// RefreshPlaylistImprover reports the result; smart playlists get InvalidOperation.
		/// </summary>
		public void GeneratePlaylistImprover(global::Base.ResultCallback cb_result)
		{
			this.Post(() =>
			{
				if (_type is Api.PlaylistType.SmartPlaylist)
				{
					cb_result(Base.Status.InvalidOperation);
					return;
				}

				this.WriteBarrier();

				_isImproverActive = true;
				this.RefreshPlaylistImprover(cb_result);
				this.OnChanged();
			});
		}

		/// <summary>
		/// Deactivates the improver and disposes the helper if it is still alive; after this,
		/// RefreshPlaylistImprover returns InvalidOperation until GeneratePlaylistImprover runs
		/// again.
		/// </summary>
		public void ReleasePlaylistImprover(global::Base.ResultCallback cb_result)
		{
			this.Post(() =>
			{
				if (_type is Api.PlaylistType.SmartPlaylist)
				{
					cb_result(Base.Status.InvalidOperation);
					return;
				}

				this.WriteBarrier();

				Log.WriteDebug($"Releasing playlist improver, playlistid: {_playlistid}");

				_isImproverActive = false;
				(_improverHelper?.Target as IDisposable)?.Dispose(); // dispose of the helper
				_improverHelper = null;

				this.OnChanged();

				cb_result(Base.Status.Success);
			});
		}

		/// <summary>
		/// Requires improver support, an active improver and a non-smart playlist, else
		/// InvalidOperation; item edits call it with an empty callback, so inactive playlists are
		/// skipped quietly. The helper is created on first use and refreshed afterwards; if the
		/// weak target was collected, the refresh is skipped but Success is still reported.
		/// </summary>
		public void RefreshPlaylistImprover(global::Base.ResultCallback cb_result)
		{
			if (!_library.PlaylistManager.SupportsPlaylistImprover || !_isImproverActive ||
				_type is Api.PlaylistType.SmartPlaylist)
			{
				cb_result(Base.Status.InvalidOperation);
				return;
			}

			if (this._improverHelper == null)
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				void create()
				{
					PlaylistImproverHelper helper = PlaylistImproverHelper.GetPlaylistImproverHelper(this._library.State, this);
					this.WriteBarrier();
					this.Dirty();
					this._improverHelper = new WeakReference(helper);

					this.OnChanged();
				}

				create();
			}
			else
			{
				((PlaylistImproverHelper)this._improverHelper.Target)?.Refresh($"refreshing existing playlist improver for playlist id={this._playlistid} name={this._name}");
			}

			cb_result(Base.Status.Success);
		}

		/// <summary>
		/// Changed and Deleted are raised through the shared-object event mechanism, with the
		/// playlist itself as the argument.
		/// </summary>
		private static readonly Event<Action<Api.Playlist>> ChangedEvent = new Event<Action<Api.Playlist>>();

		internal void OnChanged()
		{
			this.FireEvent(ChangedEvent, handler => handler(this));
		}

		event Action<Api.Playlist> Api.Playlist.Changed
		{
			add { this.AddHandler(ChangedEvent, value); }
			remove { this.RemoveHandler(ChangedEvent, value); }
		}

		private static readonly Event<Action<Api.Playlist>> DeletedEvent = new Event<Action<Api.Playlist>>();

		internal void OnDeleted()
		{
			this.FireEvent(DeletedEvent, handler => handler(this));
		}

		event Action<Api.Playlist> Api.Playlist.Deleted
		{
			add { this.AddHandler(DeletedEvent, value); }
			remove { this.RemoveHandler(DeletedEvent, value); }
		}
	}
}
