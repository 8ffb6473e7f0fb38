/*
 * Models one playlist as an object shared on the media thread. For manual and service playlists it
 * holds the item list; for smart playlists it holds criteria and a live track query that rebuilds
 * the items. Mutators call WriteBarrier and Dirty. EndMutation later resolves pending items,
 * reloads stored criteria and, when dirty, runs OnCompute to refresh counts, images, cover and
 * availability. _Update renumbers items and brackets their changes with the item query manager,
 * whose NotifyEndUpdates runs in OnCompute. Deletion, renames and syncs go through the matching
 * streaming service or storage backend first. The improver helper's lifetime follows per-owner
 * references and a ten-minute retention timer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Base;
using Zalsabex.BitsManagement;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Zalsabex.Logging;
using Zalsabex.Storage;
using Eldelin;
using Eldelin.Broker;
using Eldelin.Broker.Music;
using DeleteStatus = Zalsabex.Storage.DeleteStatus;

namespace Zalsabex.Broker.Music
{
    using Profile = Zalsabex.Broker.Api.Profile;
    /// <summary>
    /// Reads of mutable state go through Read(self =&gt; ...) and writes start with WriteBarrier,
    /// which the shared-object base uses to coordinate snapshots on the media thread.
    /// </summary>
    public class Playlist : SharedObject<Playlist, MediaThread>, Api.Playlist, Api.PlaylistBase, IFocusablePlaylist, IComparable<Api.Playlist>, IComparable<Playlist>, ITextSearchNode<object>, IConnectionScopedShared
    {
        private static readonly Bit _bit_cover_images = Bits.Get("zalsabex.broker.playlists.cover_images_enable.prod");

        /// <summary>
        /// The bit is read on every access, and true is used as the fallback, so cover images are
        /// shown unless the bit turns them off.
        /// </summary>
        internal static bool CoverImagesEnabled => _bit_cover_images.GetBool(true);

        /// <summary>
        /// A helper can outlive activation during the retention period; it is only exposed while
        /// the improver state is active, otherwise callers see null.
        /// </summary>
        public Api.PlaylistImproverHelper ImproverHelper => Read(self => 
            self._improverState.Active ? self._improverHelper : null);

        /// <summary>
        /// Raised by RemoveAll, SetItems, RemoveItems and InsertItems. Smart playlist rebuilds in
        /// ev_query_changed do not change it.
        /// </summary>
        internal long ItemsVersion => Read(self => self._itemsVersion);
        public bool IsImproverActive => Read(self => self._improverState.Active);

        /// <summary>
        /// The set only grows: UpdateSeenImprovementIds unions new ids in. It is written by
        /// ToDataMessage and restored by the load constructor.
        /// </summary>
        public HashSet<long> SeenImprovementIds => Read(self => self._seenImprovementIds);
        public void UpdateSeenImprovementIds(IEnumerable<long> ids)
        {
            // Repeated ids are absorbed by the set; listeners get Changed even when nothing new
            // was added.
            WriteBarrier();
            _seenImprovementIds.UnionWith(ids);
            OnChanged();
        }

        /// <summary>
        /// Combines metadata edits and content reordering. For example, _timestamp 100 and
        /// _contentchangetimestamp 250 give 250, because _Update and ev_query_changed stamp the
        /// content time when item positions change.
        /// </summary>
        public long Timestamp => Math.Max(_timestamp, _contentchangetimestamp);
        public long CreateTimestamp => _createtimestamp;
        public Guid? StorageBackendId => _storagebackend_id;
        public long? FileKey => _filekey;
        public long?  ModificationTime => _mtime;
        public long?  UserModificationTime => _usermtime;
        public long?  CreationTime => _ctime;
        public Sooid? FileKeySooid => _filekeysooid;
        public PlaylistSyncData SyncInfo => _syncdata;

        public Sooid? PlaylistFolderId => _playlistfolderid;
        public bool HasUnplayableItems => _hasunplayable;

        public AlbumQueryCriteria AlbumCriteria => _albumcriteria;
        public TrackQueryCriteria TrackCriteria => _trackcriteria;

        /// <summary>
        /// Created on first access, so reading this property makes IsSyncQueueNull false from then
        /// on.
        /// </summary>
        internal PlaylistSyncQueue SyncQueue => _syncqueue ??= new PlaylistSyncQueue(_library.State, this);

        /// <summary>
        /// Asks the playlist's streaming service to sync it and reports the outcome through
        /// cb_result. Only service playlists with a file key and an empty sync queue proceed;
        /// anything else gets InvalidOperation. On success the returned media file is applied
        /// through PlaylistManager.UpdateStorageBackendPlaylist, after the callback has run.
        /// </summary>
        internal async void SyncPlaylist(ResultCallback cb_result)
        {
            // The sequence is bumped before any check, so even a call rejected below makes an
            // earlier in-flight sync report Pending instead of applying its result.
            _playlist_sync_seq++;
            var current_seq = _playlist_sync_seq;
            if (!IsSyncQueueEmpty) 
                Log.WriteDebug("got request to sync playlist, but sync queue is not empty");

            if (!_type.IsServicePlaylist() || !_filekeysooid.HasValue || !IsSyncQueueEmpty)
            {
                cb_result(Status.InvalidOperation);
                return;
            }

            // Bridges the service's callback into an await; the callback sets both the backend and
            // the result before completing it.
            var tcs = new TaskCompletionSource<Result<MediaFile>>();

            IStorageBackend backend = null;

            if (_type == PlaylistType.Tidal)
            {
                _library.State.Tidal.SyncPlaylist(_filekeysooid.Value, res =>
                {
                    // The backend is looked up when the service answers. When the service has no
                    // backend id, GetValueOrDefault passes Guid.Empty; if the lookup then yields
                    // null, the playlist update step below is skipped.
                    backend = _library.State.Storage.GetStorageBackendById(_library.State.Tidal.StorageBackendId.GetValueOrDefault());
                    tcs.SetResult(res);
                });
            }

            if (_type == PlaylistType.Qobuz)
            {
                _library.State.Qobuz.SyncPlaylist(_filekeysooid.Value, res =>
                {
                    backend = _library.State.Storage.GetStorageBackendById(_library.State.Qobuz.StorageBackendId.GetValueOrDefault());
                    tcs.SetResult(res);
                });
            }

            if (_type == PlaylistType.KKBox)
            {
                _library.State.KKBox.SyncPlaylist(_filekeysooid.Value, res =>
                {
                    backend = _library.State.Storage.GetStorageBackendById(_library.State.KKBox.StorageBackendId.GetValueOrDefault());
                    tcs.SetResult(res);
                });
            }

            var result = await tcs.Task;
            // Worked case: call A captures seq 1 and awaits; call B raises the counter to 2. When
            // A resumes, 1 != 2, so A reports Pending and leaves the playlist untouched.
            if (current_seq != _playlist_sync_seq)
            {
                cb_result(Status.Pending);
                return;
            }
            cb_result(result);

            // Only a successful result with a resolved backend updates the stored playlist.
            if (result.IsSuccess && backend != null)
            {
                _library.PlaylistManager.UpdateStorageBackendPlaylist(this, backend, result.Value);
            }
           
        }

        /// <summary>
        /// True both when no queue was ever created and when one exists but holds no entries.
        /// </summary>
        internal bool IsSyncQueueEmpty => _syncqueue == null || _syncqueue.Count == 0;
        internal bool IsSyncQueueNull => _syncqueue == null;

        /// <summary>
        /// Picks the user modification time, else the metadata timestamp. Negative ticks (below
        /// DateTime.MinValue.Ticks, which is 0) fall back to a fixed date; ticks at or after the
        /// current UTC ticks yield now; anything between is converted through TimestampUtil. The
        /// getter never returns null despite the nullable type.
        /// </summary>
        public DateTime? ModificationDateTime
        {
            get
            {
                var ticks = Read(self => self._usermtime ?? self._timestamp);
                // Defaulting to now is what the "too new" branch returns.
                var result = DateTime.UtcNow;

                if (ticks < DateTime.MinValue.Ticks)
                {
                    Log.WriteDebug($"[playlist] invalid modtime on playlist {_name} (too old): timestamp={_timestamp} usermtime={_usermtime}");
                    result = new DateTime( 2015,5,12);
                }
                else if (ticks < result.Ticks)
                {
                    result = TimestampUtil.ToUtcDateTime(ticks);
                }
                else
                {
                    Log.WriteDebug($"[playlist] invalid modtime on playlist {_name} (too new): timestamp={_timestamp} usermtime={_usermtime}");
                }

                return result;
            }
        }

        /// <summary>
        /// Explicit interface implementation used by CompareTo(Api.Playlist) on the other side of a
        /// comparison.
        /// </summary>
        DateTime? Api.Playlist.ModificationTime => Read(self => self.ModificationDateTime);

        /// <summary>
        /// Returns every item whose track appears more than once, all copies included: tracks A, B,
        /// A give both A items. Items without a resolved track are ignored. The result is cached
        /// until Dirty clears it, and callers receive the cached set itself.
        /// </summary>
        public HashSet<PlaylistItem> ComputeDuplicates()
        {
            if (_dups_cache != null)
                return _dups_cache;

            // The cache is created before the smart check, so the empty result for smart playlists
            // is cached too.
            _dups_cache = new HashSet<PlaylistItem>();

            // Bail out early if we're a SPL. We won't ever have dups since we're just an expression of enumerated tracks.
            if (_type == PlaylistType.Smart)
                return _dups_cache;

            // Groups live items by TrackId; any group with more than one member is a set of
            // duplicates.
            var group = _items.Where(x => x.Track != null).ToLookup(x => x.Track.TrackId);

            foreach (var g in group)
            {
                if (g.Count() > 1)
                {
                    _dups_cache.AddAll(g);
                }
            }

            return _dups_cache;
        }

        /// <summary>
        /// Tracks the item queries created by GetItems and VirtualItemsQuery. NotifyBeginUpdate on
        /// each changed item and NotifyEndUpdates in OnCompute bracket a batch of changes for those
        /// queries.
        /// </summary>
        private readonly QueryManager _querymanager = new(false, false);
        /// <summary>
        /// For manual playlists this is the stored order; for smart playlists ev_query_changed
        /// rebuilds it from the track query's results.
        /// </summary>
        private List<PlaylistItem> _items = new();
        /// <summary>
        /// Filled by OnCompute with up to 11 album images, most frequent first.
        /// </summary>
        private readonly SharedList<Api.Image> _images = [];
        /// <summary>
        /// Restarted whenever a smart playlist update is allowed or applied; its elapsed time feeds
        /// the update policy in ev_should_update.
        /// </summary>
        private Stopwatch _sw_since_last_update = new();
        public static readonly Logger Log = new(debugflag: "playlistdebug", prefixes: ["music", "playlist"]);
        /// <summary>
        /// The interval bits are read at use, with 30000 ms and 300000 ms as the fallbacks there.
        /// </summary>
        private Bit _bit_track_query_update_interval = Bits.Get("zalsabex.broker.core.playlist_track_query_update_interval_ms");
        private Bit _bit_track_query_update_interval_unconditional = Bits.Get("zalsabex.broker.core.playlist_track_query_update_interval_unconditional_ms");
        private Bit _bit_track_query_update_budget = Bits.Get("zalsabex.broker.core.playlist_track_query_update_ms");

        /// <summary>
        /// Maps a TrackId to the PlaylistItemId last used for it, so a track that leaves a smart
        /// playlist and later returns gets its old item id back. Entries are only added or
        /// overwritten here.
        /// </summary>
        private Dictionary<long, long> _item_tinysooids_by_trackid = new();

        private Dictionary<long,PlaylistItem> _items_by_trackid = new Dictionary<long, PlaylistItem>();
        private HashSet<long> _trackids_to_remove = [];

        /// <summary>
        /// Callers of VirtualItemsQuery on a smart playlist whose track query doesn't exist yet
        /// wait here. GenerateSmartPlaylistQueryIfNeeded answers them only after it gets past its
        /// checks and reaches its success path.
        /// </summary>
        private readonly PendingResults<(ClientContext cx, ResultCallback<Api.VirtualPlaylistItemQuery> cb_result, Api.VirtualPlaylistItemQuery virtquery)> _pending_virtual_query_results = new();
        
        /// <summary>
        /// Retention state for the improver helper. Its transitions (Activate, RefsChanged,
        /// ItemsChanged, Expired, Delete) each return a decision whose Action is applied in this
        /// class.
        /// </summary>
        private PlaylistImproverRetention _improverState = PlaylistImproverRetention.Initial;
        private HashSet<long> _seenImprovementIds = [];

        /// <summary>
        /// Per-profile hit counts; a profile with no entry counts as zero.
        /// </summary>
        internal readonly Dictionary<Sooid, int> ProfileHitCount = new();

        /// <summary>
        /// Creates a playlist that has not been stored yet. When either criteria object is given,
        /// items is ignored and the playlist becomes Smart. Otherwise items is required, and an
        /// ArgumentException is thrown when it is null.
        /// </summary>
        public Playlist
        (
            LibraryMutationEnv env, 
            PlaylistType type, 
            string name, 
            string description, 
            IEnumerable<PlaylistItem> items = null, 
            Guid? storagebackendid = null,
            long? filekey = null, long? ctime = null, 
            long? mtime = null, 
            PlaylistSyncData syncinfo = null, 
            Profile profile = null,
            long? usermtime = null,
            Sooid? playlistid = null,
            Sooid? playlistfolderid = null,
            bool isreadonly = false,
            AlbumQueryCriteria albumcriteria = null,
            TrackQueryCriteria trackcriteria = null
        )
        {
            _improverRefs = NewImproverRefs();
            _library = env.Library;

            // A missing id is replaced by a fresh one built around a new Guid.
            _playlistid = playlistid ?? new Sooid(40, Guid.NewGuid());
            _name = name;
            _description = description;
            // Filter and sort keys are derived from the name and must be refreshed whenever the
            // name changes, as UpdateName does.
            _filterkey = KeyNameHelper.DefaultFilterKey(_name, true);
            _sortkey = KeyNameHelper.DefaultSortKey(_name, false);
            _timestamp = TimestampUtil.Get();
            _createtimestamp = _timestamp;
            _storagebackend_id = storagebackendid;
            _filekey = filekey;
            _filekeysooid = TinySooid.Get(_filekey);

            _type = type;
            _ctime = ctime;
            _mtime = mtime;
            _usermtime = usermtime;
            // This count runs before _items is assigned below, so it always gives 0 here; the
            // real count is taken once the items are assigned.
            _missing_fk_items = _items.Count(x => x.Track is null && x.StorageBackendId.HasValue && x.FileKey.HasValue);
            _syncdata = syncinfo;
            _profile  = profile;
            _profileid = _profile?.ProfileId;
            _playlistfolderid = playlistfolderid;
            _isreadonly = isreadonly;
            _improverHelper = null;

            // when creating a new smartplaylist, track criteria or album criteria must non-empty but not both
            if (albumcriteria != null || trackcriteria != null)
            {
                Log.WriteDebug($"creating new smartplaylist {_name} with criteria: {albumcriteria}{trackcriteria}");

                if (_albumcriteria != null)
                    Log.WriteDebug("album criteria: {0}", AlbumQueryCriteriaSerializer.Stringify(_library, albumcriteria));
                if (_trackcriteria != null)
                    Log.WriteDebug("track criteria: {0}", TrackQueryCriteriaSerializer.Stringify(_library, trackcriteria));

                // The type must be Smart before SetQueryCriteria runs, because that method rejects
                // every other type with InvalidOperation.
                _type = PlaylistType.Smart;
                // Stores the criteria and tries to build the track query. If the library is not
                // loaded yet the query build returns NotAvailable, but the criteria are already
                // stored.
                SetQueryCriteria(albumcriteria, trackcriteria);
            }
            else if (items != null)
            {
                _items = items.ToList();
                _missing_fk_items = _items.Count(x => x.Track is null && x.StorageBackendId.HasValue && x.FileKey.HasValue);
                Log.WriteDebug($"creating new playlist {_name} with {_items.Count} items");
            }
            else
            {
                throw new ArgumentException("exactly one of Items, AlbumCriteria, TrackCriteria must be non-null");
            }

            // Marks the playlist for recomputation at the next EndMutation without asking for a
            // save.
            Dirty(needssave:false);
            
            foreach (var item in _items)
            {
                item.SetPlaylist(env, this);
            } 

            // Passing true makes _Update notify every item, not only the ones whose position
            // moved, and assigns their first Index and QueryIndex.
            _Update(env, true);
        }

        /// <summary>
        /// Both scores rank the playlist by its name's sort key, so instant and full search agree.
        /// </summary>
        double ITextSearchNode<object>.Score(object cx, TextQuery query) => query.Score(KeyNameHelper.DefaultSortKey(Name, false));
        double ITextSearchNode<object>.InstantScore(object cx, TextQuery query) => query.Score(KeyNameHelper.DefaultSortKey(Name, false));

        internal int GetHitCount(Sooid profileid)
        {
            // TryGetValue leaves hits at 0 for unknown profiles, which is the value returned.
            ProfileHitCount.TryGetValue(profileid, out var hits);
            return hits;
        }

        /// <summary>
        /// Adds hits a profile has on record (as loaded with the playlist) to its count.
        /// </summary>
        internal void AddProfileHit(Sooid profileid, int hits)
        {
            // Worked case: a stored count of 3 plus 2 new hits stores 5; an unknown profile starts
            // from 0.
            ProfileHitCount[profileid] = GetHitCount(profileid) + hits;
        }
        internal void SetPlaylistFolderId(Sooid new_folder_id)
        {
            WriteBarrier();
            Dirty();
            _playlistfolderid = new_folder_id;
            OnChanged();
        }

        public override string ToString() => string.Format("Playlist[{0}, Name={1}, Type={2}, LocationId={3}, {4} Items]",
            _playlistid, _name, _type, _storagebackend_id, _items.Count);
       
        /// <summary>
        /// Rebuilds a playlist from its persisted record. Smart criteria stay as raw bytes here;
        /// EndMutation deserializes them and applies them on the next mutation or import. Album
        /// bytes win when both are present.
        /// </summary>
        public Playlist(LibraryMutationEnv env, LoadPlaylist playlist)
        {
            _improverRefs = NewImproverRefs();
            _library = env.Library;

            _playlistid = playlist.PlaylistId;
            _name = playlist.Name;
            _description = playlist.Description;
            _filterkey = KeyNameHelper.DefaultFilterKey(_name, true);
            _sortkey = KeyNameHelper.DefaultSortKey(_name, false);
            _timestamp = playlist.Timestamp;
            // Records without a creation timestamp use the last modification timestamp.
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
           // A missing read-only flag counts as writable.
           _isreadonly = playlist.IsReadOnly ?? false;
           _coverimageid = playlist.CoverImageId;

           _seenImprovementIds = playlist.SeenImprovementIds.ToHashSet(); 
            
            // Indexes start from the stored position, including items whose tracks aren't
            // resolved; _Update below renumbers Index over resolved items only.
            _items = playlist.Items.Select((item, i) => new PlaylistItem(env, item) { Index = i }).ToList();
            // Counts items that can still be resolved later: no track yet, but a storage backend
            // and file key. EndMutation retries these.
            _missing_fk_items = _items.Count(x => x.Track is null && x.StorageBackendId.HasValue && x.FileKey.HasValue);

            _improverHelper = null;
            Dirty(false);
            _profileid = playlist.ProfileId;
            _profile = env.GetProfile(playlist.ProfileId);

            foreach (var item in _items)
            {
                item.SetPlaylist(env, this);
            }

            Log.WriteDebug($"creating new playlist {_name} from loadplaylist with criteria: {playlist.AlbumCriteria}{playlist.TrackCriteria}");
            // A sync queue is rebuilt only when the record carried one; otherwise it is created
            // lazily through SyncQueue.
            if (playlist.SyncQueue != null) _syncqueue = new PlaylistSyncQueue(env.Library.State, this, playlist.SyncQueue);

            if (playlist.AlbumCriteria != null) _albumcriteria_bytes = playlist.AlbumCriteria;
            else if (playlist.TrackCriteria != null) _trackcriteria_bytes = playlist.TrackCriteria;

            _Update(env, true);
        }

        /// <summary>
        /// Builds the persisted record. For criteria, raw bytes from loading win over the live
        /// criteria; the live criteria are serialized only when no bytes are held.
        /// </summary>
        internal MusicDb.Playlist ToDataMessage()
        {
            if (_albumcriteria != null)
            {
                Log.WriteDebug("to data message album criteria: {0}", AlbumQueryCriteriaSerializer.Stringify(_library, _albumcriteria));
            }

            if (_trackcriteria != null)
            {
                Log.WriteDebug("to data message track criteria: {0}", TrackQueryCriteriaSerializer.Stringify(_library, _trackcriteria));
            }

            // These debug lines serialize and deserialize the criteria once so the log shows what
            // a later load would produce.
            if (_albumcriteria != null)
            {
                Log.WriteDebug("to data message album criteria: {0}", AlbumQueryCriteriaSerializer.Stringify(_library, AlbumQueryCriteriaSerializer.Deserialize(_library, AlbumQueryCriteriaSerializer.Serialize(_library, _albumcriteria))));
            }

            if (_trackcriteria != null)
            {
                Log.WriteDebug("to data message track criteria: {0}", TrackQueryCriteriaSerializer.Stringify(_library, TrackQueryCriteriaSerializer.Deserialize(_library, TrackQueryCriteriaSerializer.Serialize(_library, _trackcriteria))));
            }

            return new MusicDb.Playlist
            {
                PlaylistId = _playlistid,
                Type = Base.Utils.Parse<MusicDb.PlaylistType>(_type),
                Name = _name,
                Description = _description,
                Timestamp = _timestamp,
                CreateTimestamp = _createtimestamp,
                StorageBackendId = _storagebackend_id,
                CreationTime = _ctime,
                ModificationTime = _mtime,
                UserModificationTime = _usermtime,
                FileKey = _filekey,
                Items = _items.Select(x => x.ToDataMessage()).ToList(),
                SyncData = _syncdata?.ToDataMessage(),
                ProfileId = _profileid,
                PlaylistFolderId = _playlistfolderid,
                IsReadOnly = _isreadonly,
                CoverImageId = _coverimageid,
                SyncQueue = _syncqueue?.ToDataMessage(),
                SeenImprovementIds = _seenImprovementIds.ToList(),
                AlbumCriteria = _albumcriteria_bytes ?? (_albumcriteria != null ? AlbumQueryCriteriaSerializer.Serialize(_library, _albumcriteria) : null),
                TrackCriteria = _trackcriteria_bytes ?? (_trackcriteria != null ? TrackQueryCriteriaSerializer.Serialize(_library, _trackcriteria) : null)
            };
        }

        /// <summary>
        /// Projects each library tag to its light form on every read.
        /// </summary>
        DataList<TagLite> Api.Playlist.Tags => Read(self => self._tags.Select(x => (TagLite)x).ToDataList());
        DataList<string> Api.Playlist.SampleArtistNames => EmptyDataList<string>.Instance;

        /// <summary>
        /// Adding a tag that is already present is a no-op and takes no write barrier.
        /// </summary>
        public void Associate(LibraryMutationEnv env, LibraryTag tag)
        {
            if (_tags.Contains(tag))
                return;

            WriteBarrier();
            _tags.Add(tag);
        }

        public void Disassociate(LibraryMutationEnv env, LibraryTag tag)
        {
            if (!_tags.Contains(tag))
                return;

            WriteBarrier();
            _tags.Remove(tag);
        }

        /// <summary>
        /// Runs at most once per playlist, guarded by _isdeleted. It unlinks every item, fires
        /// Deleted, drops any sync queue, ends the improver and disposes the smart track query.
        /// </summary>
        internal void InternalDelete(LibraryMutationEnv env)
        {
            if (!_isdeleted)
            {
                Log.WriteInfo($"[playlist] deleted: {this._type}");
                Dirty();
                _isdeleted = true;

                foreach (var item in _items)
                {
                    item.SetPlaylist(env, null);
                }

                OnDeleted();

                // this playlist is being deleted, so remove the currently active sync queue if there is one.
                // (PlaylistSyncQueue handles its own deletion, so we aren't taking over anything that should be handled elsewhere.)
                RemoveSyncQueue();

                CancelImproverRetention();
                // Moves the retention state to its deleted form, so later improver calls start
                // from that state.
                _improverState = _improverState.Delete().State;
                _improverHelper?.Dispose();
                _improverHelper = null;

                if (_trackquery != null)
                {
                    // The handler is detached before disposal so no further changes reach
                    // ev_query_changed.
                    _trackquery.Changed -= ev_query_changed;
                    _trackquery.Dispose();
                    _trackquery = null;
                }
            }
        }

        /// <summary>
        /// Service playlists (Tidal, Qobuz, KKBox) are deleted on the service first and removed
        /// locally only on success. Extension playlists are deleted through their storage backend
        /// on the thread pool. Every other type is removed locally at once and reports Success.
        /// </summary>
        public void Delete(LibraryMutationEnv env, ResultCallback cb_result)
        {
            if (_type == PlaylistType.Tidal)
            {
                env.Library.State.Tidal.DeletePlaylist(_filekeysooid.Value, result =>
                {
                    if (result.IsSuccess)
                    {
                        InternalDelete(env);
                        cb_result(Status.Success);
                    } else
                    {
                        cb_result(result);
                    }
                });
            }

            else if (_type == PlaylistType.Qobuz)
            {
                env.Library.State.Qobuz.DeletePlaylist(_filekeysooid.Value, result =>
                {
                    if (result.IsSuccess)
                    {
                        InternalDelete(env);
                        cb_result(Status.Success);
                    }
                    else
                    {
                        cb_result(result);
                    }
                });
            }

            else if (_type == PlaylistType.KKBox)
            {
                env.Library.State.KKBox.DeletePlaylist(_filekeysooid.Value, result =>
                {
                    if (result.IsSuccess)
                    {
                        InternalDelete(env);
                        cb_result(Status.Success);
                    }
                    else
                    {
                        cb_result(result);
                    }
                });
            }

            else if (_type == PlaylistType.Extension)
            {
                // Extension playlists need both a storage backend id and a file key; .Value throws
                // InvalidOperationException when either is missing.
                var backend = env.Library.State.Storage.GetStorageBackendById(_storagebackend_id.Value);
                var filekey = _filekeysooid.Value;

                if (backend == null)
                {
                    cb_result(Status.UnexpectedError);
                    return;
                }

                Eldelin.Debug.WriteInfo("[playlist] Deleting playlist {0} from {1}", filekey, backend.DisplayName);

                // The backend delete runs on the thread pool; every outcome, including
                // InternalDelete, is posted back through cx to the calling context.
                CallingThread.Current.DoThreadPoolWork(cx =>
                {
                    try
                    {
                        // The first status that settles the outcome ends the loop. Deleted or
                        // FailedNotFound both count as deleted, FailedPermissions maps to Unauthorized, and any
                        // other sequence ends in UnexpectedError.
                        foreach (var res in backend.Delete([filekey]))
                        {
                            Eldelin.Debug.WriteInfo("[playlist] delete result " + res);

                            if ((res == DeleteStatus.Deleted) || (res == DeleteStatus.FailedNotFound))
                            {
                                // Deleted and FailedNotFound both end with the playlist removed
                                // locally and Success reported.
                                cx.Post(() =>
                                {
                                    InternalDelete(env);
                                    cb_result(Status.Success);
                                });
                                return;
                            } else if (res == DeleteStatus.FailedPermissions)
                            {
                                cx.Post(() =>
                                {
                                    cb_result(Status.Unauthorized);
                                });
                                return;
                            }
                        }
                        // Reached when the backend gave no status that settles the outcome,
                        // including when it gave none at all.
                        cx.Post(() =>
                        {
                            cb_result(Status.UnexpectedError);
                        });
                    }
                    catch (Exception e) 
                    {
                        Base.Log.WriteException("while deleting playlist " + filekey, e);
                        cx.Post(() =>
                        {
                            cb_result(Status.UnexpectedError);
                        });
                    }
                });
            }
            else
            {
                // local playlists don't have any kind of interface to be deleted from, so just do that here and 
                // notify success to the result callback.
                InternalDelete(env);
                cb_result(Status.Success);
            }
        }

        /// <summary>
        /// Changes only the storage-side times; _timestamp and the user modification time stay as
        /// they are.
        /// </summary>
        public void SetStorageTimestamps(long ctime, long mtime)
        {
            WriteBarrier();
            Dirty();
            _ctime = ctime;
            _mtime = mtime;
        }

        /// <summary>
        /// With no value given, the current time is used.
        /// </summary>
        public void SetTimestamp(long? updatetimestamp = null)
        {
            WriteBarrier();
            Dirty();
            if (updatetimestamp != null)
                _timestamp = updatetimestamp.Value;
            else
                _timestamp = TimestampUtil.Get();
        }

        /// <summary>
        /// Sets the user modification time to now and _timestamp to updatetimestamp or now. Only
        /// Tidal and Qobuz are told of the new description.
        /// </summary>
        public void UpdateDescription(LibraryMutationEnv env, string new_description, long? updatetimestamp = null)
        {
            WriteBarrier();
            Dirty();
            _description = new_description;
            UpdateUserModificationTime(_library.Env, TimestampUtil.Get(), updatetimestamp);
            if (_type == PlaylistType.Tidal)
                env.Library.State.Tidal.UpdatePlaylistDescription(_filekeysooid.Value, new_description);
            if (_type == PlaylistType.Qobuz)
                env.Library.State.Qobuz.UpdatePlaylistDescription(_filekeysooid.Value, new_description, true);
        }

        public void UpdateProfile(LibraryMutationEnv env, Profile profile, long? updatetimestamp = null)
        {
            WriteBarrier();
            Dirty();
            _profile = profile;
            _profileid = _profile?.ProfileId;
            // SetTimestamp takes its own barrier and Dirty again; the effect is the same as one
            // call.
            SetTimestamp(updatetimestamp);
        }
        
        /// <summary>
        /// A null usermtime is allowed; ModificationDateTime and CompareTo then fall back to
        /// _timestamp.
        /// </summary>
        public void UpdateUserModificationTime(LibraryMutationEnv env, long? usermtime, long? updatetimestamp = null)
        {
            WriteBarrier();
            Dirty();
            _usermtime = usermtime;
            SetTimestamp(updatetimestamp);
        }

        /// <summary>
        /// Renames locally, refreshes sort and filter keys so ordering and search follow the new
        /// name, updates modification times, then pushes the name to Tidal, Qobuz or KKBox when the
        /// playlist belongs to one.
        /// </summary>
        public void UpdateName(LibraryMutationEnv env, string newname, long? updatetimestamp = null)
        {
            WriteBarrier();
            Log.WriteInfo($"[playlist] renamed");
            Dirty();
            _name = newname;
            _sortkey = KeyNameHelper.DefaultSortKey(_name, false);
            _filterkey = KeyNameHelper.DefaultFilterKey(_name, true);

            UpdateUserModificationTime(_library.Env, TimestampUtil.Get(), updatetimestamp);

            if (_type == PlaylistType.Tidal)
                env.Library.State.Tidal.UpdatePlaylistName(_filekeysooid.Value, newname);
            if (_type == PlaylistType.Qobuz)
                env.Library.State.Qobuz.UpdatePlaylistName(_filekeysooid.Value, newname, true);
            if (_type == PlaylistType.KKBox)
                env.Library.State.KKBox.UpdatePlaylistName(_filekeysooid.Value, newname);
        }

        /// <summary>
        /// updatetimestamp is not used here. IsReadOnly still reports true for smart playlists
        /// whatever this flag says.
        /// </summary>
        public void UpdateIsReadOnly(LibraryMutationEnv env, bool isreadonly, long? updatetimestamp = null)
        {
            WriteBarrier();
            Dirty();
            _isreadonly = isreadonly;
        }
        /// <summary>
        /// Clearing _coverimage_resolvedid makes the next OnCompute resolve the new image id.
        /// Passing null removes the custom cover.
        /// </summary>
        public void SetCoverImageId(LibraryMutationEnv env, long? imageid, long? updatetimestamp = null)
        {
            WriteBarrier();
            Dirty();
            _coverimageid = imageid;
            _coverimage_resolvedid = null;
            if (imageid.HasValue)
            {
                Log.WriteInfo("[playlist] set cover image playlist={0} imageid={1}", _playlistid, imageid.Value);
            } else
            {
                Log.WriteInfo("[playlist] cleared cover image playlist={0}", _playlistid);
            }
            UpdateUserModificationTime(_library.Env, TimestampUtil.Get(), updatetimestamp);
        }
        /// <summary>
        /// Regular playlists have tracks as their contents. Smart playlists use a query criteria object instead.
        /// </summary>
        public void SetQueryCriteria(AlbumQueryCriteria albumcriteria, TrackQueryCriteria trackcriteria, ResultCallback cb_result = null)
        {
            Log.WriteDebug($"updatequerycriteria start for {ToString()} criteria: {albumcriteria}{trackcriteria}");

            if (_trackcriteria != null)
                Log.WriteDebug("old track criteria: {0}", TrackQueryCriteriaSerializer.Serialize(_library, _trackcriteria).ToXxd());
            if (_trackcriteria != null)
                Log.WriteDebug("new track criteria: {0}", TrackQueryCriteriaSerializer.Serialize(_library, trackcriteria).ToXxd());

            // Runs only after a rebuild attempt; the early returns below invoke cb_result
            // directly.
            void finish(Result r)
            {
                Log.WriteDebug($"updatequerycriteria finish for {ToString()} criteria: {_albumcriteria}{_trackcriteria}");
                if (_albumcriteria != null)
                    Log.WriteDebug("album criteria: {0}", AlbumQueryCriteriaSerializer.Stringify(_library, _albumcriteria));
                if (_trackcriteria != null)
                    Log.WriteDebug("track criteria: {0}", TrackQueryCriteriaSerializer.Stringify(_library, _trackcriteria));

                if (cb_result != null) cb_result(r);
            }

            // Don't allow changing query criteria for non-smart playlists
            if (_type != PlaylistType.Smart)
            {
                Log.WriteWarning("attempting to update query criteria for a non-smart playlist that is of type {0}, aborting", _type);
                cb_result?.Invoke(Status.InvalidOperation);
                return;
            }
            // Need either album criteria or track criteria, and not both
            if ((albumcriteria == null && trackcriteria == null) || (albumcriteria != null && trackcriteria != null))
            {
                Log.WriteWarning("attempting to update query criteria but either both track and album criteria are null or non-null");
                cb_result?.Invoke(Status.InvalidArgument);
                return;
            }
            // Can't update track criteria to album criteria or vice versa
            if ((_albumcriteria != null && trackcriteria != null) || (_trackcriteria != null && albumcriteria != null))
            {
                Log.WriteWarning("attempting to update query criteria but new criteria type and old criteria type are different");
                cb_result?.Invoke(Status.InvalidArgument);
                return;
            }
            // Skip update if the album criteria is the same
            if (_albumcriteria != null && albumcriteria != null && AlbumQueryCriteriaSerializer.Serialize(_library, _albumcriteria).SequenceEqual(AlbumQueryCriteriaSerializer.Serialize(_library, albumcriteria)))
            {
                Log.WriteDebug("skipping query criteria update because new and old album criteria are the same");
                if (_trackcriteria != null)
                    Log.WriteDebug("old track criteria: {0}", AlbumQueryCriteriaSerializer.Stringify(_library, _albumcriteria));
                cb_result?.Invoke(Status.Success);
                return;
            }

            // Skip update if the track criteria is the same
            if (_trackcriteria != null && trackcriteria != null && TrackQueryCriteriaSerializer.Serialize(_library, _trackcriteria).SequenceEqual(TrackQueryCriteriaSerializer.Serialize(_library, trackcriteria)))
            {
                Log.WriteDebug("skipping query criteria update because new and old track criteria are the same");
                cb_result?.Invoke(Status.Success);
                return;
            }

            // The old query must go first: GenerateSmartPlaylistQueryIfNeeded refuses to build
            // while _trackquery is set.
            if (_trackquery != null)
            {
                _trackquery.Changed -= ev_query_changed;
                _trackquery.Dispose();
                _trackquery = null;
            }

            // When the new criteria RequiresMissingItems, the stored bytes stay, and ToDataMessage
            // keeps writing those bytes rather than serializing the new criteria.
            if (albumcriteria != null && !albumcriteria.RequiresMissingItems)
                _albumcriteria_bytes = null;

            if (trackcriteria != null && !trackcriteria.RequiresMissingItems)
                _trackcriteria_bytes = null;

            if (albumcriteria != null)
            {
                _albumcriteria = albumcriteria;
                Dirty();
                GenerateSmartPlaylistQueryIfNeeded(r => finish(r));
            }
            else if (trackcriteria != null)
            {
                _trackcriteria = trackcriteria;
                Dirty();
                GenerateSmartPlaylistQueryIfNeeded(r => finish(r));
            }
        }

        /// <summary>
        /// Orders by user modification time, else timestamp, ascending. Ties compare ids in
        /// reverse: with equal times, this id 5 against other id 7 gives 7.CompareTo(5) = 1, so the
        /// higher id sorts first.
        /// </summary>
        public int CompareTo(Playlist other)
        {
            var result = (_usermtime ?? _timestamp).CompareTo(other._usermtime ?? other._timestamp);
            if (result != 0)
                return result;
            return other.PlaylistId.CompareTo(this.PlaylistId);
        }

        public int CompareTo(Api.Playlist other)
        {
            // ModificationDateTime never yields null, so .Value is always set.
            var result = this.ModificationDateTime.Value.CompareTo(other.ModificationTime);
            if (result != 0)
                return result;
            return other.PlaylistId.CompareTo(this.PlaylistId);
        }

        /// <summary>
        /// Builds the live track query behind a smart playlist. It needs a loaded library, a Smart
        /// type, no existing query and a profile id, which .Value requires below. The query is
        /// registered with the library's query manager, throttled by ev_should_update, and fills
        /// _items at once through ev_query_changed. Waiting virtual queries are answered at the
        /// end.
        /// </summary>
        public void GenerateSmartPlaylistQueryIfNeeded(ResultCallback cb_result = null)
        {
            if (!_library.LibraryApi.EnsureLoaded())
            {
                Log.WriteWarning("attempting to generate smart playlist query but we are not loaded yet, aborting", _type);
                cb_result?.Invoke(Status.NotAvailable);
                return;
            }

            Log.WriteDebug($"generatesmartplaylistqueryifneeded for {ToString()} criteria: {_albumcriteria}{_trackcriteria}");

            if (_albumcriteria != null)
                Log.WriteDebug("album criteria: {0}", AlbumQueryCriteriaSerializer.Stringify(_library, _albumcriteria));
            if (_trackcriteria != null)
                Log.WriteDebug("track criteria: {0}", TrackQueryCriteriaSerializer.Stringify(_library, _trackcriteria));

            // Don't allow changing query criteria for non-smart playlists
            if (_type != PlaylistType.Smart)
            {
                Log.WriteWarning("attempting to generate smart playlist query for a non-smart playlist that is of type {0}, aborting", _type);
                cb_result?.Invoke(Status.InvalidOperation);
                return;
            }

            // The filters added below go onto clones, so the stored criteria and their serialized
            // bytes never carry them.
            var album_criteria_copy = _albumcriteria?.Clone();
            var track_criteria_copy = _trackcriteria?.Clone();

            // Shouldn't be possible to have an SPL without at least one track
            // that isn't available but exclude tracks that are not available just to be safe
            if (album_criteria_copy != null)
            {
                // Banned albums and tracks are excluded unless the criteria ask for banned items.
                // Album criteria also require an available track; track criteria get no
                // availability filter.
                if (!album_criteria_copy.RequireIsBanned)
                {
                    album_criteria_copy.ExcludeIsBanned = true;
                    album_criteria_copy.ExcludeIsBannedTrack = true;
                }

                album_criteria_copy.RequireIsAvailableTrack = true;
            }
            else if (track_criteria_copy != null)
            {
                if (!track_criteria_copy.RequireIsBanned)
                {
                    track_criteria_copy.ExcludeIsBanned = true;
                    track_criteria_copy.ExcludeIsBannedAlbum = true;
                }
            }

            Log.WriteDebug($"generatesmartplaylistqueryifneeded for {ToString()} criteria: {album_criteria_copy}{track_criteria_copy}");

            if (album_criteria_copy != null)
                Log.WriteDebug("album criteria: {0}", AlbumQueryCriteriaSerializer.Stringify(_library, album_criteria_copy));
            if (track_criteria_copy != null)
                Log.WriteDebug("track criteria: {0}", TrackQueryCriteriaSerializer.Stringify(_library, track_criteria_copy));

            LibraryTrackFocusQuery track_focus_query = null;

            // Also reached with both criteria null, which ends in InvalidOperation just like an
            // existing query.
            if (album_criteria_copy != null && _trackquery == null)
                track_focus_query = new LibraryTrackFocusQuery(_library, _profileid.Value, album_criteria_copy);
            else if (track_criteria_copy != null && _trackquery == null)
                track_focus_query = new LibraryTrackFocusQuery(_library, _profileid.Value, track_criteria_copy);
            else
            {
                cb_result?.Invoke(Status.InvalidOperation);
                return;
            }

            var track_query = new Query<LibraryTrack, TrackLite, MediaThread>(track_focus_query, SharedState<MediaThread>.CurrentOwnerToken, null, ev_should_update, _library);

            _library.QueryManager.Manage(track_query);

            Log.WriteDebug($"generatesmartplaylistqueryifneeded finish getting track query for {ToString()} query: {track_query}, _trackquery == null? {_trackquery == null}");

            if (_trackquery != null)
            {
                Log.WriteDebug("trackquery already set, aborting");
            }
            else
            {
                Log.WriteDebug($"generatesmartplaylistqueryifneeded finish getting track query for {ToString()}, {track_query.Count} items in query");

                _trackquery = track_query;
                _trackquery.Changed += ev_query_changed;
                // The direct call fills _items from the query's current results instead of waiting
                // for its first Changed event.
                ev_query_changed(_trackquery);
            }

            cb_result?.Invoke(Status.Success);

            // TakeAll empties the waiting list; each caller is answered on its own client context.
            foreach (var (cx, cb_result2, virtquery) in _pending_virtual_query_results.TakeAll())
            {
                cx.Post(() => cb_result2(new Result<Api.VirtualPlaylistItemQuery>(virtquery)));
            }
        }

        /// <summary>
        /// Throttles smart playlist rebuilds. SmartPlaylistUpdatePolicy.Decide weighs the query's
        /// elapsed time and change count, whether the first update happened, how many item queries
        /// are live, the background window, and the time since the last update against the interval
        /// bits (defaults 300000 ms and 30000 ms).
        /// </summary>
        private bool ev_should_update(long elapsedms, int changedcount)
        {
            var policy = SmartPlaylistUpdatePolicy.Decide(
                elapsedms,
                changedcount,
                _spl_updated_once,
                _live_query_count,
                _library.State.BackgroundWork.IsWithinUserBackgroundUpdateTimeWindow,
                _sw_since_last_update.ElapsedMilliseconds,
                _bit_track_query_update_interval_unconditional.GetInt(300000),
                _bit_track_query_update_interval.GetInt(30000));

            if (policy == SmartPlaylistUpdate.None)
            {
                Log.WriteDebug($"[query debug] name={_name} didn't update elapsedms={elapsedms} _sw_since_last_update ms={_sw_since_last_update.ElapsedMilliseconds}, changedcount: {changedcount}");
                return false;
            }

            Log.WriteDebug($"[query debug] name={_name} update={policy} elapsedms={elapsedms} _live_query_count={_live_query_count} changedcount={changedcount}");

            // Recording the first update lets later decisions treat the playlist as initialised.
            if (policy == SmartPlaylistUpdate.Initial)
                _spl_updated_once = true;

            _sw_since_last_update.Restart();
            return true;
        }

        /// <summary>
        /// Renumbers items and notifies the item queries. Index counts only items with a track, and
        /// unresolved items keep their old Index. QueryIndex counts every item. For [track,
        /// unresolved, track], Index becomes 0, unchanged, 1 and QueryIndex 0, 1, 2. Items whose
        /// QueryIndex moved are notified and stamp the content time; with updateall every item is.
        /// </summary>
        private void _Update(LibraryMutationEnv env, bool updateall = false)
        {
            WriteBarrier();
            Dirty(false);
            var affectedindex = 0;
            var affectedqueryindex = 0;
            // Recomputed on every pass, so ItemCount reports only items that have a track.
            _liveitemcount = 0;
            foreach (var item in _items)
            {
                item.SetPlaylist(env, this);
                if (item.Track != null)
                {
                    ++_liveitemcount;

                    if (item.Index != affectedindex)
                    {
                        item.Index = affectedindex;
                    }
                    ++affectedindex;
                }

                var tempts = TimestampUtil.Get();
                if (item.QueryIndex != affectedqueryindex)
                {
                    item.QueryIndex = affectedqueryindex;
                    _querymanager.NotifyBeginUpdate(item);
                    _contentchangetimestamp = tempts;
                }
                else if (updateall)
                {
                    _querymanager.NotifyBeginUpdate(item);
                    _contentchangetimestamp = tempts;
                }
                ++affectedqueryindex;
            }
        }

        /// <summary>
        /// Unlinks and drops every item of a manual playlist and notifies the queries first. It
        /// does not renumber, update modification times or touch the improver. Smart playlists are
        /// left untouched.
        /// </summary>
        public void RemoveAll(LibraryMutationEnv env)
        {
            if (_type == PlaylistType.Smart)
                return;

            WriteBarrier();
            Log.WriteInfo($"[playlist] cleared ({_items.Count} items)");
            Dirty();
            foreach (var item in _items)
            {
                _querymanager.NotifyBeginUpdate(item);
                item.SetPlaylist(env, null);
            }
            // still need to clear the items to maintain the query manager invariants,
            // which expect the items list and query index in each query to be consistent
            _items.Clear();

            _itemsVersion++;
        }

        public void SetItems(LibraryMutationEnv env, IEnumerable<PlaylistItem> items)
        {
            if (_type == PlaylistType.Smart)
                return;

            WriteBarrier();
            Dirty();

            // RemoveAll raises _itemsVersion too, so SetItems raises it by two in total: 4 becomes
            // 6.
            RemoveAll(env);

            _items.AddRange(items);
            // _Update without updateall notifies only moved items; the loop below then notifies
            // every new item as well.
            _Update(env);

            foreach (var item in _items)
            {
                item.SetPlaylist(env, this);
                _querymanager.NotifyBeginUpdate(item);
            }

            _missing_fk_items = _items.Count(x => x.Track is null && x.StorageBackendId.HasValue && x.FileKey.HasValue);

            _itemsVersion++;
            OnImproverItemsChanged();
        }

        /// <summary>
        /// Removes items by PlaylistItemId and returns them in playlist order. Unknown ids are
        /// ignored, and smart playlists return an empty list. The surviving items go into a new
        /// list, then are renumbered with every item notified.
        /// </summary>
        public IList<PlaylistItem> RemoveItems(LibraryMutationEnv env, IEnumerable<long> itemids)
        {
            if (_type == PlaylistType.Smart)
                return new List<PlaylistItem>();

            WriteBarrier();
            Dirty();

            var remove_itemids = new HashSet<long>();

            remove_itemids.AddAll(itemids);

            var items = new List<PlaylistItem>();
            var removed = new List<PlaylistItem>();

            foreach (var item in _items)
            {
                if (remove_itemids.Contains(item.PlaylistItemId))
                {
                    _querymanager.NotifyBeginUpdate(item);
                    item.SetPlaylist(env, null);
                    removed.Add(item);
                }
                else
                {
                    items.Add(item);
                }
            }

            _items = items;

            _missing_fk_items = _items.Count(x => x.Track is null && x.StorageBackendId.HasValue && x.FileKey.HasValue);

            UpdateUserModificationTime(_library.Env, TimestampUtil.Get());

            _Update(env, true);

            _itemsVersion++;

            OnImproverItemsChanged();

            return removed;
        }

        /// <summary>
        /// The copies come from PlaylistItem's copy constructor and are not linked to this
        /// playlist; inserting them elsewhere links them there.
        /// </summary>
        public IList<PlaylistItem> CopyItems(LibraryMutationEnv env)
        {
            var items = new List<PlaylistItem>();

            foreach (var item in _items)
            {
                items.Add(new PlaylistItem(env, item));
            }

            return items;
        }

        /// <summary>
        /// The copies follow playlist order, not the order of itemids, and repeated ids copy an
        /// item once.
        /// </summary>
        public IList<PlaylistItem> CopyItems(LibraryMutationEnv env, IEnumerable<long> itemids)
        {
            var items = new List<PlaylistItem>();

            var copy_itemids = new HashSet<long>();

            copy_itemids.AddAll(itemids);

            foreach (var item in _items)
            {
                if (copy_itemids.Contains(item.PlaylistItemId))
                {
                    items.Add(new PlaylistItem(env, item));
                }

            }
            return items;
        }

        /// <summary>
        /// Inserts items as a block and returns the position of the first inserted item. A smart
        /// playlist accepts items only while it is empty.
        /// </summary>
        public int InsertItems(LibraryMutationEnv env, InsertionPoint insertionpoint, long? relativeto, IList<PlaylistItem> items)
        {
            Log.WriteDebug($"InsertItems, _type: {_type}, _items.Count: {_items.Count}");

            if (_type == PlaylistType.Smart && _items.Count > 0)
                return 0;

            WriteBarrier();
            Dirty();

            int index0 = _FindInsertionPoint(insertionpoint, relativeto);
            var index = index0;
            var affecteditems = new List<PlaylistItem>(_items.Count + items.Count);

            // Counts down to the target: the new block goes in front of the item at index0. With
            // [a, b, c] and index0 1, the block lands between a and b.
            foreach (var item in _items)
            {
                if (index-- == 0)
                {
                    affecteditems.AddRange(items);
                }
                affecteditems.Add(item);
            }

            // When index0 equals the item count, no item matched during the loop and the block is
            // appended: with three items and index0 3, the countdown reaches zero here.
            if (index-- == 0)
                affecteditems.AddRange(items);

            _items = affecteditems;

            _missing_fk_items = _items.Count(x => x.Track is null && x.StorageBackendId.HasValue && x.FileKey.HasValue);

            _Update(env, true);

            foreach (var item in items)
            {
                _querymanager.NotifyBeginUpdate(item);
                item.SetPlaylist(env, this);
            }

            UpdateUserModificationTime(_library.Env, TimestampUtil.Get());

            _itemsVersion++;

            OnImproverItemsChanged();

            return index0;
        }

        /// <summary>
        /// Maps an insertion request to a list position. After an item at position 2 gives 3; After
        /// with no id or an unknown id gives the end. Before gives that item's position; Before
        /// with no id or an unknown id gives 0. Unknown enum values throw.
        /// </summary>
        private int _FindInsertionPoint(InsertionPoint insertionpoint, long? relativeto)
        {
            var index = 0;
            switch (insertionpoint)
            {
                case InsertionPoint.After:
                    if (!relativeto.HasValue)
                        return _items.Count;

                    foreach (var check in _items)
                    {
                        if (check.PlaylistItemId == relativeto.Value)
                            return index + 1;

                        ++index;
                    }
                    return _items.Count;

                case InsertionPoint.Before:
                    if (!relativeto.HasValue)
                        return 0;

                    foreach (var check in _items)
                    {
                        if (check.PlaylistItemId == relativeto.Value)
                            return index;

                        ++index;
                    }
                    return 0;

                case InsertionPoint.Beginning:
                    return 0;

                case InsertionPoint.End:
                    return _items.Count;

                default:
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// MemberwiseClone is shallow: the copy shares _items, _tags, the caches and every other
        /// reference-typed field with the original.
        /// </summary>
        protected override Playlist Copy()
        {
            return (Playlist)this.MemberwiseClone();
        }

        
        public Sooid PlaylistId => _playlistid;
        public string FilterKey => _filterkey;
        public string SortKey => _sortkey;
        string Api.Playlist.SortKey => _sortkey;

        public Broker.Api.Broker Broker => Modules.Core.Api;
        public MediaSource Source => MediaSource.Local;
        
        public string Name => Read(self => self._name);
        public string Description  => Read(self => self._description);
        public string ExternalLink => null;
        public string CuratedBy => null;

        public DataList<string> Genres => EmptyDataList<string>.Instance;
        
        public PlaylistType Type => Read(self => self._type);
        /// <summary>
        /// Smart playlists are read-only whatever _isreadonly says.
        /// </summary>
        public bool IsReadOnly => Read(self => self._type == PlaylistType.Smart || self._isreadonly);
        public bool IsDeletable => Read(self =>
            self._type == PlaylistType.Eldelin || self._type == PlaylistType.Tidal || self._type == PlaylistType.Qobuz || self._type == PlaylistType.KKBox
            || self._type == PlaylistType.Extension || self._type == PlaylistType.Smart);
        /// <summary>
        /// Counts only items with a resolved track: 5 items with 2 unresolved give 3.
        /// </summary>
        public int? ItemCount => Read(self => self._liveitemcount);

        public Guid? LocationId => Read(self => self._storagebackend_id);

        public IList<PlaylistItem> Items => Read(self => self._items);
        public bool IsDeleted => Read(self => self._isdeleted);
        public bool IsExportSupported => Read(self => self._isexportsupported);
        public bool IsDownloadSupported => IsExportSupported;
        public bool ContainsLibraryItems => Read(self => self._containslibraryitems);
        public int? TrackCount => Read(self => self._trackcount);
        public int? AlbumCount => Read(self => self._albumcount);
        public int? MainPerformerCount => Read(self => self._mainperformercount);
        public int? LengthSeconds => Read(self => self._lengthseconds);

        public DataList<Api.Image> Images => Read(self => self._images);
        public Api.Image CoverImage => Read(self => CoverImagesEnabled ? self._coverimage : null);
        public Profile Profile => Read(self => self._profile);
        public bool IsAvailable => Read(self => self._isavailable);
        public bool IsPlayable => Read(self => self._isplayable);

        /// <summary>
        /// Lists the three streaming service types handled by SyncPlaylist, Delete and UpdateName.
        /// </summary>
        internal bool IsStreaming => _type == PlaylistType.Qobuz || _type == PlaylistType.Tidal || _type == PlaylistType.KKBox;

        /// <summary>
        /// The parameters a playlist is updated with when the caller gives none: no stream token,
        /// so an update without parameters ends a manual playlist's stream.
        /// </summary>
        internal static class DefaultParameters
        {
            /// <summary>
            /// The type is not consulted, and each call returns a fresh instance the caller may
            /// change.
            /// </summary>
            internal static PlaylistParameters ForType(PlaylistType type) => new PlaylistParameters();
        }

        /// <summary>
        /// The stream a manual playlist is connected to (set by its sync queue's OnConnect, cleared
        /// by OnDisconnect), and the transfer id and kind its last update gave.
        /// </summary>
        internal Sooid? StreamToken => _streamtoken;

        /// <summary>
        /// The stream setters fire Changed but don't call Dirty, so they ask for no recompute and
        /// no save.
        /// </summary>
        internal void SetStreamToken(Sooid? token)
        {
            WriteBarrier();
            _streamtoken = token;
            OnChanged();
        }

        internal void SetStreamTransferId(LibraryMutationEnv env, Guid? transferid)
        {
            WriteBarrier();
            _streamtransferid = transferid;
            OnChanged();
        }

        internal void SetStreamTransferType(LibraryMutationEnv env, PlaylistType transfertype)
        {
            WriteBarrier();
            _streamtransfertype = transfertype;
            OnChanged();
        }
        /// <summary>
        /// Encodes the smart playlist criteria as base64: a version byte, then the optional album
        /// criteria bytes, then the optional track criteria bytes. ApplyFocusBlob reads the same
        /// fields in the same order. Returns null when smart playlists v2 are unsupported.
        /// </summary>
        internal string GetFocusBlob()
        {
            if (!_library.PlaylistManager.SupportsSmartPlaylistsV2)
                return null;

            using var stream = new MemoryStream();

            // write focus blob version header
            BinaryHelper.WriteByte(_focusblobversion, stream);

            BinaryHelper.WriteOptionalByteArray(_albumcriteria != null ? AlbumQueryCriteriaSerializer.Serialize(_library, _albumcriteria) : null, stream);
            BinaryHelper.WriteOptionalByteArray(_trackcriteria != null ? TrackQueryCriteriaSerializer.Serialize(_library, _trackcriteria) : null, stream);

            var data = stream.ToArray();
            Log.WriteDebug("getting focus blob for name: {1}, bytes: \n{0}", data.ToXxd(), _name);
            return Convert.ToBase64String(data);
        }

        /// <summary>
        /// Decodes a blob from GetFocusBlob into p. With v2 unsupported or a null blob, p is left
        /// untouched. A version mismatch throws InvalidVersionException, and
        /// Convert.FromBase64String throws FormatException on malformed input. Both criteria on p
        /// are overwritten, one of them normally with null.
        /// </summary>
        internal static void ApplyFocusBlob(Library library, PlaylistParameters p, string blob)
        {
            if (!library.PlaylistManager.SupportsSmartPlaylistsV2)
                return;

            if (blob == null)
                return;

            var data = Convert.FromBase64String(blob);
            Log.WriteDebug("applying focus blob, bytes: \n{0}", data.ToXxd());

            var offset = 0;
            if (BinaryHelper.ReadByte(data, ref offset) != _focusblobversion)
                throw new InvalidVersionException();

            var album_bytes = BinaryHelper.ReadOptionalByteArray(data, ref offset);
            var track_bytes = BinaryHelper.ReadOptionalByteArray(data, ref offset);

            p.AlbumCriteria = album_bytes != null ? AlbumQueryCriteriaSerializer.Deserialize(library, album_bytes) : null;
            p.TrackCriteria = track_bytes != null ? TrackQueryCriteriaSerializer.Deserialize(library, track_bytes) : null;
        }

        /// <summary>
        /// Clamped at zero so an extra cancellation can't drive the live count negative.
        /// </summary>
        private void ev_query_canceled(IQuery query)
        {
            if (_live_query_count > 0)
                _live_query_count--;
        }

        /// <summary>
        /// Rebuilds a smart playlist's items in the track query's order. Existing PlaylistItem
        /// objects are reused per TrackId, so their ids and state carry over. New tracks get a
        /// cached item id when one is known. Items for tracks that left the result are unlinked and
        /// notified, then _Update renumbers.
        /// </summary>
        private void ev_query_changed(Query<TrackLite> query)
        {
            Log.WriteDebug("ev_query_changed for playlist " + ToString());
            PT.Start("ev_query_changed");
            if (_trackquery != null)
            {
                _sw_since_last_update.Restart();

                var tracks = new Dictionary<long, PlaylistItem>();
                
                PT.Start("set playlist for each item");
                foreach (var item in _items)
                {
                    // Unresolved items are unlinked here and never re-added, since the list is
                    // refilled only from query results.
                    if (item.Track == null)
                    {
                        item.SetPlaylist(_library.Env, null);
                    }
                    else
                    {
                        tracks.TryAdd(item.Track.TrackId, item);
                    }
                }
                PT.End();

                PT.Start("clear items");
                _items.Clear();
                PT.End();

                PT.Start("loop over tracks in query");
                // Worked case: old items for tracks {1, 2}, query now {2, 3}. Track 2 keeps its
                // item; track 3 gets a new item, reusing its old id if seen before. The dictionary
                // is left with {1}, whose item is unlinked below.
                foreach (var track in _trackquery)
                {
                    if (!tracks.TryGetValue(track.TrackId, out var item))
                    {
                        // if we know this playlistitem's id already, use it. It would be better if we used a different query state storager per concrete query type, but we don't have room
                        // to extend QueryState right now, it would require a large refactor.
                        Sooid? sooid_from_cache = null;
                        if (_item_tinysooids_by_trackid.TryGetValue(track.TrackId, out var existing_playlist_item_sooid))
                        {
                            sooid_from_cache = TinySooid.Get(existing_playlist_item_sooid);
                        }
                        item = new PlaylistItem(_library.Env, track, sooid_from_cache);
                    }

                    _items.Add(item);
                    // Remembering the id lets the track get the same item id back if it drops out
                    // and returns.
                    _item_tinysooids_by_trackid[track.TrackId] = item.PlaylistItemId;
                }
                PT.End();

                PT.Start("remove items from dictionary");
                // this should largely only contain removed items now since we've extracted the playlistItems
                foreach (var item in _items)
                {
                    tracks.Remove(item.Track.TrackId);
                }
                PT.End();

                PT.Start("clear playlistitem links");

                // One timestamp is shared by every removal in this rebuild.
                var timestamp = TimestampUtil.Get();
                foreach (var item in tracks.Values)
                {
                    item.SetPlaylist(_library.Env, null);
                    _querymanager.NotifyBeginUpdate(item);
                    _contentchangetimestamp = timestamp;
                }
                PT.End();
            }

            PT.Start("_Update");
            _Update(_library.Env);
            PT.End();
            PT.End();
        }

        /// <summary>
        /// Sets the flag EndMutation consumes, drops the duplicates cache and, unless needssave is
        /// false, asks for a save. Each associated tag is also marked for recomputation.
        /// </summary>
        internal void Dirty(bool needssave = true)
        {
            _dirty = true;
            _dups_cache = null;
            if (needssave)
            {
                this.NeedsSave = true;
            }

            foreach (var tag in _tags)
            {
                _library.Env.Dirty(tag, false, DirtyFlag.Compute);
            }
        }

        /// <summary>
        /// Called at the end of a mutation. Manual playlists retry loading unresolved items, but
        /// only while some remain and this mutation changed something or imported media. Smart
        /// playlists re-apply criteria held as raw bytes under the same condition. Returns true
        /// when the playlist was dirty and OnCompute ran.
        /// </summary>
        internal bool EndMutation(LibraryMutationEnv env, bool mutated)
        {
            var appended_local_tracks = false;

            if (_type != PlaylistType.Smart)
            {
                if (_missing_fk_items > 0 && (mutated || env.DidImport))
                {
                    foreach (var item in _items)
                    {
                        if (item.Track is not null) continue;
                        if (!item.StorageBackendId.HasValue) continue;
                        if (!item.FileKey.HasValue) continue;

                        if (item.TryLoad(env))
                        {
                            // Each resolved item lowers the pending count and asks for a
                            // recompute, not a save.
                            _missing_fk_items--;
                            this.Dirty(false);

                            appended_local_tracks = true;
                        }
                    }
                }
            }
            else if (_type == PlaylistType.Smart) 
            {
                if (mutated || env.DidImport)
                {
                    AlbumQueryCriteria loaded_albumcriteria = null;
                    TrackQueryCriteria loaded_trackcriteria = null;

                    // Album bytes win when both kinds are held, matching the load constructor.
                    if (_albumcriteria_bytes != null)
                    {
                        loaded_albumcriteria = AlbumQueryCriteriaSerializer.Deserialize(_library, _albumcriteria_bytes);
                    }
                    else if (_trackcriteria_bytes != null)
                    {
                        loaded_trackcriteria = TrackQueryCriteriaSerializer.Deserialize(_library, _trackcriteria_bytes);
                    }

                    if (loaded_albumcriteria != null || loaded_trackcriteria != null)
                    {
                        // The callback ignores the status and renumbers all items on every
                        // outcome, including an early rejection.
                        SetQueryCriteria(loaded_albumcriteria, loaded_trackcriteria, (r) =>
                        {
                            _Update(_library.Env, true);
                        });
                    }
                }
            }

            if (appended_local_tracks)
            {
                _Update(env, true);
            }

            // The flag is cleared before recomputing, so only a new Dirty call makes the next
            // EndMutation recompute again.
            if (_dirty)
            {
                _dirty = false;
                WriteBarrier();

                OnCompute(env);
                return true;
            }
            return false;

        }

        /// <summary>
        /// Recomputes the derived state from items with a track: playable and unplayable flags,
        /// export support, total length, and distinct track, album and main performer counts. It
        /// also ranks album images, resolves the custom cover, closes the item queries' update
        /// batch and refreshes availability.
        /// </summary>
        private void OnCompute(LibraryMutationEnv env)
        {
            PT.Start("Playlist.OnCompute");
            var seen1 = new HashSet<long>();
            var seen2 = new HashSet<long>();
            var seen3 = new HashSet<long>();
            var seenimages = new Dictionary<Api.Image, int>();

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
                    seen1.Add(item.Track.TrackId);
                    seen2.Add(item.Track.Album.AlbumId);

                    foreach (var performer in item.Track.Album.MainPerformers)
                        seen3.Add(performer.PerformerId);

                    var image = item.Track.Album.Image;
                    if (image != null)
                    {
                        if (!seenimages.TryGetValue(image, out var count))
                            count = 0;
                        seenimages[image] = count + 1;
                    }
                }
            }

            // Images are ranked by how many items use them, keeping the top 11: an image used by 3
            // items comes before one used once.
            _images.Replace(seenimages.OrderByDescending(x => x.Value).Select(x => x.Key).Take(11));

            if (_coverimageid.HasValue && CoverImagesEnabled)
            {
                // Resolution is retried on each compute until it succeeds. The warned id makes the
                // warning appear once per image id, and a later success logs the restore and
                // clears it.
                if (_coverimage_resolvedid != _coverimageid)
                {
                    _coverimage = _library.Images.GetImageVerified(_coverimageid.Value);
                    if (_coverimage != null)
                    {
                        _coverimage_resolvedid = _coverimageid;
                        if (_coverimage_warnedid == _coverimageid)
                        {
                            Log.WriteInfo(
                                "[playlist] cover image {0} original restored for playlist {1}",
                                _coverimageid.Value,
                                _playlistid);
                            _coverimage_warnedid = null;
                        }
                    }
                    else if (_coverimage_warnedid != _coverimageid)
                    {
                        Log.WriteWarning(
                            "[playlist] cover image {0} original missing for playlist {1}, showing mosaic until restored",
                            _coverimageid.Value,
                            _playlistid);
                        _coverimage_warnedid = _coverimageid;
                    }
                }
            }
            else
            {
                _coverimage = null;
                _coverimage_resolvedid = null;
                _coverimage_warnedid = null;
            }

            _trackcount = seen1.Count;
            _albumcount = seen2.Count;
            _mainperformercount = seen3.Count;
            _querymanager.NotifyEndUpdates();

            // Determine if our media is still around. Issue updated events for the playlist as the albums become available.
            if (_storagebackend_id.HasValue)
            {
                var prevavail = _isavailable;
                _isavailable = env.Library.State.GetIsMediaAvailable(_storagebackend_id.Value);
                // Deleted fires only when the media goes from available to unavailable.
                // _isavailable starts false, so a first compute with missing media fires nothing.
                if (prevavail && !_isavailable)
                {
                    OnDeleted();

                    // This sync queue is moot, since this playlist is gone. Remove it here.
                    RemoveSyncQueue();
                }
            }
            else
            {
                // Playlists without a storage backend count as always available.
                _isavailable = true;
            }
            PT.End();
        }

        /// <summary>
        /// For a service playlist with a file key and a known backend, fetches its media file and
        /// applies it through PlaylistManager. A missing file is only traced.
        /// </summary>
        private void Refresh()
        {
            if (_type.IsServicePlaylist() && _filekeysooid.HasValue && _storagebackend_id.HasValue)
            {
                var backend = _library.StorageManager.Backends
                    .FirstOrDefault(x => x.UniqueId == _storagebackend_id)?.StorageBackend;

                if (backend != null)
                {
                    Log.WriteTrace($"[playlist] refreshing {_type} playlist with name {_name}");

                    backend.GetMediaFiles([_filekeysooid.Value], (mediafiles) =>
                    {
                        var file = mediafiles?.FirstOrDefault();

                        if (file != null)
                        {
                            Log.WriteTrace("[playlist]   refresh succeeded, updating");
                            _library.PlaylistManager.UpdateStorageBackendPlaylist(this, backend, file);
                        }
                        else
                        {
                            Log.WriteTrace("[playlist]   refresh failed");
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Clears and drops a manual playlist's sync queue. A save is requested only when the queue
        /// still had entries, and Changed fires even when there was no queue. Smart playlists are
        /// skipped.
        /// </summary>
        public void RemoveSyncQueue()
        {
            if (_type == PlaylistType.Smart)
                return;

            WriteBarrier();
            if (_syncqueue != null)
            {
                if (_syncqueue.Count > 0)
                {
                    this.NeedsSave = true;
                }
                _syncqueue.Clear();
            }
            _syncqueue = null;
            this.OnChanged();
        }

        public bool SupportsVirtualItemsQuery => false;

        /// <summary>
        /// Only smart playlists use the v2 virtual query, and only when the manager supports smart
        /// playlists v2.
        /// </summary>
        public bool SupportsVirtualItemsQueryV2
             => _library.PlaylistManager.SupportsSmartPlaylistsV2 && _type == PlaylistType.Smart;

        /// <summary>
        /// Builds an item query on the playlist's context, keeps it as _itemquery, counts it as
        /// live and triggers a refresh. For a smart playlist whose track query isn't built yet, the
        /// answer waits until GenerateSmartPlaylistQueryIfNeeded succeeds.
        /// </summary>
        public void VirtualItemsQuery(Sooid profileid, PlaylistItemQueryCriteria criteria, VirtualQueryParameters queryparams, ResultCallback<Api.VirtualPlaylistItemQuery> cb_result)
        {
            Post(clientcx =>
            {
                var query = new Query<PlaylistItem, Api.PlaylistItem, MediaThread>(new PlaylistItemFocusQuery(_library, this, profileid, criteria), clientcx.OwnerToken, null, null, null);
                _itemquery = query;
                query.Canceled += ev_query_canceled;

                _live_query_count++;
                _querymanager.Manage(query);
                VirtualPlaylistItemQuery virtquery = new VirtualPlaylistItemQuery(profileid, criteria, query, queryparams);

                // Update items in the playlist if needed
                Refresh();

                Log.WriteTrace("virtual query returned {0} {1}(s)", query.Count, typeof(Api.PlaylistItem));
                
                if (_type == PlaylistType.Smart && _trackquery == null)
                {
                    _pending_virtual_query_results.Add((clientcx, cb_result, virtquery));
                }
                else
                {
                    clientcx.Post(() => cb_result(virtquery));
                }
            });
        }

        /// <summary>
        /// Each query counts as live until its Canceled event, and that count feeds the smart
        /// update policy.
        /// </summary>
        public void GetItems(Sooid profileid, PlaylistItemQueryCriteria criteria, ResultCallback<Query<Api.PlaylistItem>> cb_result)
        {
            Post(clientcx =>
            {
                if (_type == PlaylistType.Smart)
                {
                    clientcx.Post(() => cb_result(Status.InvalidOperation));
                    return;
                }
                var query = new Query<PlaylistItem, Api.PlaylistItem, MediaThread>(new PlaylistItemFocusQuery(_library, this, profileid, criteria), clientcx.OwnerToken, null, null, null);
                query.Canceled += ev_query_canceled;

                _live_query_count++;
                _querymanager.Manage(query);
                
                // Update items in the playlist if needed
                Refresh();

                Log.WriteTrace("query returned {0} {1}(s)", query.Count, typeof(Api.PlaylistItem));
                
                clientcx.Post(() => cb_result(query));
                
            });   
        }

        public void GetItems(ResultCallback<Query<Api.PlaylistItem>> cb_result)
        {
            Post(clientcx =>
            {
                if (_type == PlaylistType.Smart)
                {
                    clientcx.Post(() => cb_result(Status.InvalidOperation));
                    return;
                }
                var query = new Query<PlaylistItem, Api.PlaylistItem, MediaThread>(new PlaylistItemFocusQuery(_library, this), clientcx.OwnerToken, null, null, null);
                query.Canceled += ev_query_canceled;

                _live_query_count++;
                _querymanager.Manage(query);

                // Update items in the playlist if needed
                Refresh();

                Log.WriteTrace("query returned {0} {1}(s)", query.Count, typeof(Api.PlaylistItem));
                
                clientcx.Post(() => cb_result(query));
            });
        }

        /// <summary>
        /// Returns a snapshot of the items for playback, starting from from_item when given. For
        /// smart playlists, pending query updates are flushed first. If from_item is not in the
        /// list, SkipWhile skips everything and the result is empty.
        /// </summary>
        public void GetItemsForPlayback(Api.PlaylistItem from_item, ResultCallback<IList<Api.PlaylistItem>> cb_result)
        {
            Post(clientcx =>
            {

                if (_type == PlaylistType.Smart)
                {
                    if (_trackquery != null)
                    {
                        Log.WriteTrace("update smart playlist before playback");

                        ((IQuery)_trackquery).NotifyEndUpdates();
                    }
                }

                var items = from_item != null 
                    ? _items.SkipWhile(item => from_item != item).Select(x => (Api.PlaylistItem)x).ToList()
                    : _items.Select(x => (Api.PlaylistItem)x).ToList();

                clientcx.Post(() => cb_result(items));
            });
        }

        /// <summary>
        /// Flushes pending smart playlist resorts and recomputes before mobile sync; it does
        /// nothing unless the track query reports pending resorts.
        /// </summary>
        internal void ApplyPendingSmartPlaylistChanges()
        {
            if (_type != PlaylistType.Smart || _trackquery is not IQueryResortStats stats || stats.PendingResortCount == 0)
                return;

            Log.WriteTrace("update smart playlist before mobile sync");

            WriteBarrier();
            var old_items = _items;
            var old_contentchange_timestamp = _contentchangetimestamp;
            // If the flush rebuilds the items through ev_query_changed, the rebuild lands on this
            // copy, so the old list and content timestamp can be put back on failure.
            _items = new List<PlaylistItem>(_items);

            try
            {
                ((IQuery)_trackquery).NotifyEndUpdates();
            }
            catch (Exception e)
            {
                Log.WriteWarning("update smart playlist before mobile sync failed: " + e.Message);
                _items = old_items;
                _contentchangetimestamp = old_contentchange_timestamp;
                return;
            }

            try
            {
                // A failed recompute is only logged; the flushed items stay in place.
                OnCompute(_library.Env);
            }
            catch (Exception e)
            {
                Log.WriteWarning("recompute smart playlist before mobile sync failed: " + e.Message);
            }
        }

        /// <summary>
        /// Tracks improver references per owner; work is scheduled through Post and the label names
        /// the playlist in diagnostics.
        /// </summary>
        private ConnectionScopedRefs<MediaThread> NewImproverRefs() =>
            new(Post, () => $"Playlist improver({_playlistid})");

        /// <summary>
        /// Posted to the playlist's context. Owners that hold no reference cause no state change.
        /// </summary>
        public void ReleaseAllForOwner(object owner)
        {
            Post(() =>
            {
                if (!_improverRefs.Holds(owner))
                    return;

                _improverRefs.ReleaseAllForOwner(owner);
                OnImproverRefsChanged();
            });
        }

        /// <summary>
        /// Activates the improver for the calling owner. The owner token is captured before Post
        /// because it identifies the caller's context. Each owner holds at most one reference from
        /// this call. Smart and deleted playlists get InvalidOperation.
        /// </summary>
        public void GeneratePlaylistImprover(ResultCallback cb_result)
        {
            var owner = SharedState<MediaThread>.CurrentOwnerToken;
            Post(() =>
            {
                if (_type == PlaylistType.Smart)
                {
                    cb_result(Status.InvalidOperation);
                    return;
                }
                if (_isdeleted)
                {
                    cb_result(Status.InvalidOperation);
                    return;
                }

                WriteBarrier();
                if (!_improverRefs.Holds(owner))
                    _improverRefs.Retain(owner);

                CancelImproverRetention();
                var activateDecision = _improverState.Activate();

                if (_library.PlaylistManager.SupportsPlaylistImprover)
                {
                    ApplyImproverDecision(activateDecision, cb_result);
                }
                else
                {
                    // Without improver support, the activation's state is kept but the old
                    // HelperExists flag is restored, and InvalidOperation is reported.
                    _improverState = activateDecision.State with { HelperExists = _improverState.HelperExists };
                    cb_result(Status.InvalidOperation);
                }
                OnChanged();
            });
        }

        /// <summary>
        /// Drops one of the caller's references and reports Success even when the caller held none.
        /// </summary>
        public void ReleasePlaylistImprover(ResultCallback cb_result)
        {
            var owner = SharedState<MediaThread>.CurrentOwnerToken;
            Post(() =>
            {
                if (_type == PlaylistType.Smart)
                {
                    cb_result(Status.InvalidOperation);
                    return;
                }

                Log.WriteDebug($"Releasing playlist improver, playlistid: {_playlistid}");
                if (_improverRefs.Holds(owner))
                    _improverRefs.ReleaseOnceFor(owner);
                OnImproverRefsChanged();
                cb_result(Status.Success);
            });
        }

        /// <summary>
        /// Applies the state machine's answer to a changed reference total. Nothing happens unless
        /// the state changed or a retention timer is requested.
        /// </summary>
        private void OnImproverRefsChanged()
        {
            var decision = _improverState.RefsChanged(_improverRefs.Total);
            if (decision.Action != PlaylistImproverRetentionAction.StartRetentionTimer && decision.State == _improverState)
                return;

            WriteBarrier();
            CancelImproverRetention();
            _improverState = decision.State;

            if (decision.Action == PlaylistImproverRetentionAction.StartRetentionTimer)
            {
                // The timer carries the generation current when it was scheduled and hands it to
                // ExpireImproverRetention, which passes it to Expired.
                var generation = _improverState.Generation;
                _improverRetentionTimer = CallingThread.Current.AddOneShotTimer(
                    TimeSpan.FromMinutes(10),
                    () => Post(() => ExpireImproverRetention(generation)),
                    null);
            }
            OnChanged();
        }

        /// <summary>
        /// Disposes the helper only when the retention state answers DisposeHelper for this
        /// generation.
        /// </summary>
        internal void ExpireImproverRetention(long generation)
        {
            var decision = _improverState.Expired(generation);
            if (decision.Action != PlaylistImproverRetentionAction.DisposeHelper)
                return;

            WriteBarrier();
            _improverRetentionTimer = null;
            _improverState = decision.State;
            _improverHelper?.Dispose();
            _improverHelper = null;
            OnChanged();
        }

        private void CancelImproverRetention()
        {
            CallingThread.CancelTimer(_improverRetentionTimer);
            _improverRetentionTimer = null;
        }

        /// <summary>
        /// Re-syncs an active improver with the current items; otherwise returns InvalidOperation.
        /// </summary>
        public void RefreshPlaylistImprover(ResultCallback cb_result)
        {
            if (!_library.PlaylistManager.SupportsPlaylistImprover || !_improverState.Active || _type == PlaylistType.Smart)
            {
                cb_result(Status.InvalidOperation);
                return;
            }
            ApplyImproverDecision(_improverState.ItemsChanged(), cb_result);
        }

        /// <summary>
        /// Runs after SetItems, RemoveItems and InsertItems so an active improver follows the new
        /// items. Its status is discarded.
        /// </summary>
        private void OnImproverItemsChanged()
        {
            if (!_library.PlaylistManager.SupportsPlaylistImprover || _type == PlaylistType.Smart)
                return;
            ApplyImproverDecision(_improverState.ItemsChanged(), _ => { });
        }

        /// <summary>
        /// Stores the new state first, then runs the requested action on the helper. Success is
        /// reported whatever the action was.
        /// </summary>
        private void ApplyImproverDecision(PlaylistImproverRetentionDecision decision, ResultCallback cb_result)
        {
            _improverState = decision.State;
            if (decision.Action == PlaylistImproverRetentionAction.CreateHelper)
            {
                var generating_helper = PlaylistImproverHelper.GetPlaylistImproverHelper(_library.State, this);
                WriteBarrier();
                Dirty();
                _improverHelper = generating_helper;
                OnChanged();
            }
            else if (decision.Action == PlaylistImproverRetentionAction.SyncHelper)
            {
                _improverHelper.SyncWithItems($"refreshing existing playlist improver for playlist id={_playlistid} name={_name}");
            }
            else if (decision.Action == PlaylistImproverRetentionAction.RevalidateHelper)
            {
                _improverHelper.Revalidate($"revalidating retained playlist improver for playlist id={_playlistid} name={_name}");
            }
            else if (decision.Action == PlaylistImproverRetentionAction.DisposeHelper)
            {
                CancelImproverRetention();
                _improverHelper?.Dispose();
                _improverHelper = null;
            }
            cb_result(Status.Success);
        }

        internal void OnChanged()
        {
            // Changed is how listeners learn of renames, stream updates, improver changes and
            // queue removal.
            FireEvent(ChangedEvent, h => h(this));
        }

        private static Event<Action<Api.Playlist>> ChangedEvent = new Event<Action<Api.Playlist>>();
        event Action<Api.Playlist> Api.Playlist.Changed
        {
            add { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }

        internal void OnDeleted()
        {
            FireEvent(DeletedEvent, h => h(this));
        }
        
        private static Event<Action<Api.Playlist>> DeletedEvent = new Event<Action<Api.Playlist>>();
        event Action<Api.Playlist> Api.Playlist.Deleted
        {
            add { AddHandler(DeletedEvent, value); }
            remove { RemoveHandler(DeletedEvent, value); }
        }

        private readonly Sooid _playlistid;

        private PlaylistType _type;
        /// <summary>
        /// ApplyFocusBlob rejects blobs whose first byte differs from this value.
        /// </summary>
        private static byte _focusblobversion = 0;

        private string _name;
        private string _description;
        private string _filterkey;
        private string _sortkey;
        private long _createtimestamp;
        private long _timestamp;

        /// <summary>
        /// Set by _Update and ev_query_changed when items move or leave; Timestamp reports the
        /// later of this and _timestamp.
        /// </summary>
        private long _contentchangetimestamp;

        private bool _isdeleted;
        private bool _isreadonly;
        private bool _dirty;
        private bool _isexportsupported;
        private bool _containslibraryitems;

        private PlaylistSyncData _syncdata;
        private int _trackcount;
        private int _albumcount;
        private int _mainperformercount;
        private int _lengthseconds;
        private Profile _profile;
        private Sooid? _profileid;
        private bool _isavailable;
        private bool _isplayable;
        private bool _hasunplayable;
        private Guid? _storagebackend_id;
        private long? _filekey;
        private Sooid? _filekeysooid;
        private long? _ctime;
        private long? _mtime;
        private long? _usermtime;

        /// <summary>
        /// Items with no track but with a storage backend and file key, which EndMutation keeps
        /// trying to resolve.
        /// </summary>
        private int _missing_fk_items;
        private readonly Library _library;
        private CheapSet<LibraryTag> _tags;

        private int _liveitemcount;

        /// <summary>
        /// Bumped by every SyncPlaylist call so only the latest call applies its result.
        /// </summary>
        private int _playlist_sync_seq;
        /// <summary>
        /// Raised by GetItems and VirtualItemsQuery, lowered on cancel, and passed to the smart
        /// update policy.
        /// </summary>
        private int _live_query_count;
        /// <summary>
        /// Set once the policy allows the initial smart playlist update.
        /// </summary>
        private bool _spl_updated_once;

        private Query<TrackLite> _trackquery;
        private AlbumQueryCriteria _albumcriteria;
        private TrackQueryCriteria _trackcriteria;

        /// <summary>
        /// Criteria bytes as loaded. While set, ToDataMessage writes them and EndMutation reapplies
        /// them.
        /// </summary>
        private byte[] _albumcriteria_bytes;
        private byte[] _trackcriteria_bytes;

        private PlaylistImproverHelper _improverHelper;
        private ITimer _improverRetentionTimer;
        private long _itemsVersion;
        private readonly ConnectionScopedRefs<MediaThread> _improverRefs;

        private Sooid? _playlistfolderid;

        private long? _coverimageid;
        private Api.Image _coverimage;

        /// <summary>
        /// Id last resolved into _coverimage, so OnCompute resolves again only after the id
        /// changes.
        /// </summary>
        private long? _coverimage_resolvedid;
        private long? _coverimage_warnedid;

        private PlaylistSyncQueue _syncqueue;
        private Sooid? _streamtoken;
        private Guid? _streamtransferid;
        private PlaylistType _streamtransfertype;

        private HashSet<PlaylistItem> _dups_cache;

        /// <summary>
        /// Set by Dirty unless told otherwise, and by RemoveSyncQueue when entries are dropped.
        /// </summary>
        internal bool NeedsSave;

        // Current active query for items in this playlist
        Query<PlaylistItem, Api.PlaylistItem, MediaThread> _itemquery;
    }

    /// <summary>
    /// A loaded playlist that has play data (a last play or hits) is marked dirty, so the end of
    /// the mutation puts it back into the client lists and sorts them again.
    /// </summary>
    internal static class PlaylistBaseClientSort
    {
        /// <summary>
        /// Other playlist types, and calls with neither flag set, are left as they are.
        /// </summary>
        internal static void ClientSort(this Api.PlaylistBase playlist, bool hasplayed, bool hashits)
        {
            if ((hasplayed || hashits) && playlist is Playlist localplaylist)
                localplaylist.Dirty(needssave: false);
        }
    }
}
