/*
 * Mirrors a user's streaming-service favorites and playlists into the storage layer, as a backend
 * whose files are service track and playlist ids. BeginChangeDetection installs a single
 * StorageClient and a map of the files already stored. Each sync fetches the remote library
 * through subclass hooks (SyncFull or SyncIncremental) and merges it with playlists written
 * locally and with optimistic adds. It then persists the result to the StreamingCache and reports
 * adds, modifications and removals by diffing against that map. Syncs come from change detection,
 * explicit calls, finished playlist refreshes and background-work ticks; one sync holds the slot
 * at a time, and a forced request replaces the running one. Shared state is guarded by _lock,
 * while semaphores cap concurrent metadata fetches and a write/read sequence pair keeps a sync
 * from overwriting playlists edited after it started.
 */
using Base;
using Eldelin.Storage;
using Eldelin.Msg.Metadata;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using System.Xml;
using System.Text.Json;
using System.Security.Cryptography;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Music;
using Zalsabex;
using System.Diagnostics;
using System.Text;
using Zalsabex.ServiceProxies.MetadataService2;
using Zalsabex.Storage;
using Zalsabex.Logging;
using Zalsabex.Broker.Metadata;
using Zalsabex.BitsManagement;
using Zalsabex.Analytics;
using StorageBackendType = Zalsabex.Storage.StorageBackendType;
using DeletePreviewStatus = Zalsabex.Storage.DeletePreviewStatus;
using DeleteStatus = Zalsabex.Storage.DeleteStatus;

namespace Zalsabex.Broker.Streaming
{
    using Media = Zalsabex.ServiceProxies.MetadataService2.Media;
    public abstract partial class StreamingStorageBackend : IStorageBackend, IDisposable
    {
        /// <summary>
        /// Refresh phasing built from the interval bit and _phase_key. It is rebuilt whenever a
        /// watched bit changes and is read by ModificationTime and FullRefreshInterval, so
        /// UpdateBits has to run in the constructor before either is used.
        /// </summary>
        private RefreshPhase.Phasing _phasing;
        private readonly string _phase_key;
        /// <summary>
        /// Decides whether a full refresh is due from the cached library's LastScanned, the
        /// background-work schedule and the current interval. Its lambdas read those values on
        /// every call, so a replaced library or rebuilt phasing is seen without rebuilding the
        /// gate.
        /// </summary>
        private readonly FullRefreshGate _fullrefresh;
        private Bit bit_max_pending_http_requests_high;
        private Bit bit_max_pending_http_requests_low;
        private Bit bit_metadata_refresh_interval_hours;
        private Bit bit_disable_library_sync;
        private Bit bit_disable_playlist_sync;
        /// <summary>
        /// Starting sizes of _metaSem and _serviceSem: at most four metadata fetches (album,
        /// playlist or track batches) are in flight at once. The bits read in UpdateBits do not
        /// resize them.
        /// </summary>
        private int MaxPendingMetadataOpCount = 4;
        private int MaxPendingServiceOpCount = 4;
        private readonly object _lock = new object();
        private readonly Guid _uniqueId;
        private readonly State _state;
        private readonly string _user_id;
        private readonly string _cache_dir;
        private readonly StreamingCache _cache;
        private readonly ServiceLibrarySyncStatus _sync_status;

        /// <summary>
        /// Batch size for favorite requests in AddToLibrary; a positive constructor argument
        /// overrides the default of 50.
        /// </summary>
        private readonly int _partition_size = 50;
        
        /// <summary>
        /// Library being assembled by a running sync. TryGetCachedPlaylist looks here first, and
        /// _SyncCleanup clears it when the sync ends.
        /// </summary>
        protected CachedLibrary _temp_library; 
        /// <summary>
        /// Last library accepted by a successful sync, or loaded from the cache at construction. It
        /// is replaced as a whole under _lock; the incremental worker receives a clone instead of
        /// this object.
        /// </summary>
        private CachedLibrary _cachedlibrary;
        /// <summary>
        /// Persisted sync version for this user. When it is missing or below CurrentSyncVersion the
        /// next sync is forced to be full; it is written only after a sync is applied.
        /// </summary>
        private DurableRegistryKey _reg_sync_version;

        /// <summary>
        /// Number of _SyncPlaylist calls in flight; when the last one finishes, a playlist-only
        /// sync is requested.
        /// </summary>
        private int _playlist_sync_count = 0;
        /// <summary>
        /// Reference count of callers holding syncing back; DecrementDelaySync starts a forced sync
        /// when it returns to zero.
        /// </summary>
        private int _delay_sync_refcount = 0;
        private bool _delay_sync_isplaylistonly = true;
        /// <summary>
        /// Whether the most recently started sync was playlist-only; consulted when a forced
        /// request replaces it.
        /// </summary>
        private bool _last_sync_isplaylistonly = false;

        protected readonly Zalsabex.ServiceProxies.MetadataService2.Proxy _md2 = new Zalsabex.ServiceProxies.MetadataService2.Proxy(null, null);

        private StorageClient _client;
        private bool _isdisposed = false;
        /// <summary>
        /// Files the storage layer already holds, keyed by id. BeginChangeDetection seeds it, and
        /// it is kept in step with every add, modification and removal reported to _client. It is
        /// null when no change detection is active, which makes ProcessLibraryItems and the sync
        /// diff skip reporting.
        /// </summary>
        protected Dictionary<Sooid, LibraryItem> _existing_files = null;
        private readonly string _service_name;

        protected int _write_seq; //watermark for write order, updated under _lock only
        protected int _read_seq; // watermark for stable state, updated under _lock only
        /// <summary>
        /// Write numbers handed out by _increment_write_seq and not yet confirmed by
        /// _update_read_seq; its minimum holds _read_seq back.
        /// </summary>
        protected CheapValueSet<int> _pending_writes = new CheapValueSet<int>(EqualityComparer<int>.Default);

        protected SemaphoreSlim _serviceSem;
        protected SemaphoreSlim _metaSem;

        /// <summary>
        /// Worker of the running sync; together with _syncCancelSource it marks a sync as in
        /// progress for _Sync's busy check.
        /// </summary>
        private Task<Result<CachedLibrary>> _syncTask;
        private CancellationTokenSource _syncCancelSource;

        private Task<Result<PlaylistSyncItem>> _syncPlaylistTask;
        private CancellationTokenSource _syncPlaylistCancelSource;

        private StorageBackendType _backendType;
        private Context _metacx;
        private byte _trackIdType;
        private byte _playlistIdType;

        protected Logger _logger;

        /// <summary>
        /// Set by NeedsFullSync the first time it forces a version-driven full sync, so it forces
        /// one at most once per instance.
        /// </summary>
        private bool _didfullsync = false;
        /// <summary>
        /// Snapshot of _read_seq taken when a sync's worker starts. Playlists with a higher
        /// WriteSeq were written after that moment, and their local copy is kept over the service
        /// copy.
        /// </summary>
        private int? _sync_read_seq = 0;
        /// <summary>
        /// Time a version-driven full sync was requested. It pins ModificationTime until a sync is
        /// applied, which resets it to null.
        /// </summary>
        private DateTime? _fullsync_modtime = null;
        private DateTime? _fullsync_start_time = null;

        /// <summary>
        /// Longest time _Sync waits on its worker before treating the sync as failed; the timeout
        /// does not stop the worker itself.
        /// </summary>
        private static readonly TimeSpan SyncTimeout = TimeSpan.FromHours(6);

        /// <summary>
        /// Derives every per-service name (bit names, debug logger, cache directory) from the
        /// lowercased backend type, and every per-user name from an MD5 of user_id. The cached
        /// library comes from the StreamingCache when it has one for this user; otherwise an empty
        /// CachedLibrary is used. UpdateBits runs before any bit handler is attached, so _phasing
        /// is set even if no bit ever changes. The cache directory is created last if it does not
        /// exist yet.
        /// </summary>
        public StreamingStorageBackend(Zalsabex.Storage.StorageBackendType backendType, Zalsabex.Broker.Metadata.Context metacx, byte trackIdType, byte playlistIdType, State state, Guid uniqueid, StreamingCache cache, ServiceLibrarySyncStatus sync_status, string user_id, int partition_size = -1)
        {
            _service_name = backendType.ToString().ToLowerInvariant();
            bit_max_pending_http_requests_high = Bits.Get("zalsabex.broker.storage." + _service_name + ".max_pending_http_requests_high");
            bit_max_pending_http_requests_low = Bits.Get("zalsabex.broker.storage." + _service_name + ".max_pending_http_requests_low");
            bit_metadata_refresh_interval_hours = Bits.Get("zalsabex.broker.storage." + _service_name + ".metadata_refresh_interval_hours");
            bit_disable_library_sync = Bits.Get("zalsabex.broker.storage." + _service_name + ".disable_library_sync");
            bit_disable_playlist_sync = Bits.Get("zalsabex.broker.storage." + _service_name + ".disable_playlist_sync");
            // Zero or a negative value keeps the default partition size of 50.
            if (partition_size > 0)
            {
                _partition_size = partition_size;
            }
            _backendType = backendType;
            _metacx = metacx;
            _cache = cache;
            _sync_status = sync_status;
            _trackIdType = trackIdType;
            _playlistIdType = playlistIdType;
            _logger = new Logger(null, _service_name + "storagedebug", Bits.Gate("zalsabex.broker.storage." + _service_name + "debug"), new[] { "storage/streaming", backendType.ToString() });
            _state = state;
            _uniqueId = uniqueid;
            _user_id = user_id;
            // Cache files live under CacheLocation, then the service name, then the MD5 of the
            // user id, so two users of one service get separate directories.
            _cache_dir = Path.Combine(state.Config.CacheLocation, _service_name, Base.Utils.StringMD5(user_id));
            _cachedlibrary = _cache?.GetLibrary(user_id);
            if (_cachedlibrary == null)
            {
                _cachedlibrary = new CachedLibrary();
            }
            
            _reg_sync_version = new DurableRegistryKey(
                "Core", 
                backendType.ToString() + "_storage_sync_version_" + Base.Utils.StringMD5(user_id),
                $"[{backendType}] could not record sync_version; a full sync will be forced again on the next launch",
                _logger.WriteWarning);
            // Key passed to the phasing so the refresh bucket is computed per service and user.
            _phase_key = $"{_service_name}:{user_id}";
            _fullrefresh = new FullRefreshGate(
                watermark: () => _cachedlibrary.LastScanned,
                schedule: new Zalsabex.Broker.Music.BackgroundWorkRefreshSchedule(_state.BackgroundWork),
                now: () => DateTime.UtcNow,
                interval: () => FullRefreshInterval);
            _metaSem = new SemaphoreSlim(MaxPendingMetadataOpCount);
            _serviceSem = new SemaphoreSlim(MaxPendingServiceOpCount);
            UpdateBits();
            // Only the three bits that affect phasing are watched; the disable bits are read fresh
            // on each _Sync instead.
            bit_max_pending_http_requests_high.Changed += ev_bit_changed;
            bit_max_pending_http_requests_low.Changed += ev_bit_changed;
            bit_metadata_refresh_interval_hours.Changed += ev_bit_changed;

            // Background-work ticks and window openings can start a full refresh; Dispose removes
            // both handlers.
            _state.BackgroundWork.ScheduledWorkTime += _OnScheduledWorkTime;
            _state.BackgroundWork.WindowOpened += _OnWindowOpened;

            if (!Directory.Exists(_cache_dir))
            {
                Directory.CreateDirectory(_cache_dir);
            }
        }

        private void ev_bit_changed(Bit a)
        {
            UpdateBits();
        }

        private void UpdateBits()
        {
            // Rebuilds the phasing from the refresh-interval bit, with 72 hours passed as the
            // value to use when the bit gives none. FullRefreshInterval and the bucket start
            // behind ModificationTime both follow from it.
            _phasing = RefreshPhase.Phasing.FromHours(bit_metadata_refresh_interval_hours.GetInt(72), _phase_key);
        }

        // While a forced full sync is pending this is frozen to the time it was requested;
        // otherwise it is the start of the current refresh bucket.
        public DateTime ModificationTime
        {
            get
            {
                return _fullsync_modtime ?? _phasing.BucketStart(DateTime.UtcNow);
            }
        }

        private TimeSpan FullRefreshInterval
        {
            get
            {
                return _phasing.Interval;
            }
        }

        /// <summary>
        /// Seeds _existing_files from the stored files, converting each to a LibraryItem, and
        /// starts a forced library sync whose diff against that map produces the add, modify and
        /// remove callbacks. The sync task is not awaited. _Sync runs on this thread until its
        /// first await while _lock is still held here; Monitor locks are re-entrant, so its own
        /// lock(_lock) does not block on this one.
        /// </summary>
        public Zalsabex.Storage.IEndChangeDetection BeginChangeDetection(
            IEnumerable<Zalsabex.Storage.ExistingMediaFile> existingFiles,
            Zalsabex.Storage.StorageBackendMediaFilesAddedDelegate cb_added,
            Zalsabex.Storage.StorageBackendMediaFilesRemovedDelegate cb_removed,
            Zalsabex.Storage.StorageBackendMediaFilesModifiedDelegate cb_modified)
        {
            lock (_lock)
            {
                _logger.WriteTrace("beginning change detection");
                // One StorageClient at a time; a second call throws until the first is removed.
                if (_client != null)
                    throw new InvalidOperationException("only one change detection allowed at a time");
                _client = new Zalsabex.Storage.StorageClient(this, existingFiles, cb_added, cb_removed, cb_modified);
                // When the client is removed, _EndChangeDetection clears _client and
                // _existing_files, so later syncs stop reporting.
                _client.Removed += _EndChangeDetection;
                // The first forced sync reconciles against exactly the stored files.
                _existing_files = new Dictionary<Sooid, LibraryItem>();
                foreach (var mf in existingFiles)
                {
                    _existing_files[mf.Key] = new LibraryItem(mf);
                }
                _Sync(true, false);
                return _client;
            }
        }

        /// <summary>
        /// Forced library sync: it replaces any running sync instead of being ignored.
        /// </summary>
        public void Sync()
        {
            _Sync(true, false);
        }

        /// <summary>
        /// Unforced playlist-only sync; dropped if any sync is already running.
        /// </summary>
        public void SyncPlaylists()
        {
            _Sync(false, true);
        }

        /// <summary>
        /// Fire-and-forget: the outcome reaches the caller only through cb_result.
        /// </summary>
        public void SyncPlaylist(Sooid playlistSooid, ResultCallback<Zalsabex.Storage.MediaFile> cb_result)
        {
            _ = _SyncPlaylist(playlistSooid, cb_result);
        }

        /// <summary>
        /// Each tick of the maintenance window, and its opening, give a due full refresh its turn:
        /// the unforced sync turns into a full one when the refresh is due and yields to a running
        /// sync.
        /// </summary>
        private void _OnScheduledWorkTime()
        {
            // Requires active change detection and a backend that is not disposed. The request is
            // unforced, so a running sync turns it into a no-op.
            if (_client != null && !_isdisposed && _ReadyForFullRefresh())
                _Sync(false, false);
        }

        private void _OnWindowOpened()
        {
            // A window opening is handled exactly like a scheduled tick.
            _OnScheduledWorkTime();
        }

        private void _EndChangeDetection(StorageClient client)
        {
            lock (_lock)
            {
                // The identity check turns a late or repeated Removed event from an earlier client
                // into a no-op.
                if (_client != client)
                {
                    //race
                    return;
                }
                _logger.WriteTrace("ending change detection");
                _existing_files = null;
                _client = null;
            }
        }

        //returns true if this is the first full sync since the last requested reset , used to take snapshot of library modtime
        private bool NeedsFullSync()
        {
            // Once a version-driven full sync has been chosen in this instance, later syncs rely
            // on the refresh schedule alone.
            if( _didfullsync )
            {
                return false;
            }
            // A missing key or a stored version below CurrentSyncVersion (say stored 3, current 4)
            // forces a full sync and freezes ModificationTime at this moment. _Sync writes 4 back
            // once a sync is applied.
            if(!_reg_sync_version.Exists || _reg_sync_version.Int < this.CurrentSyncVersion)
            {
                _logger.WriteTrace("forcing full sync because of version# {0} {1} => {2}", _reg_sync_version.Exists, _reg_sync_version.Int, this.CurrentSyncVersion);
                _fullsync_modtime = DateTime.UtcNow;
                return _didfullsync = true;
            }
            return false;
        }

        private bool _ReadyForFullRefresh()
        {
            // Asks the gate whether a full refresh is due. The following log lines are
            // informational and are emitted only when background scheduling is enabled.
            var ready = _fullrefresh.IsDue();
            if (ready && _state.BackgroundWork.BackgroundWorkSchedulingEnabled)
            {
                Base.Log.WriteInfo($"[bg scheduler] type {_backendType} ready for full refresh...");
                Base.Log.WriteInfo($"[bg scheduler]    now={DateTime.UtcNow} last_time={_fullrefresh.LastScanned} FullRefreshInterval={FullRefreshInterval} is within time window={_state.BackgroundWork.IsWithinUserBackgroundUpdateTimeWindow} time past due={_fullrefresh.TimePastDue}");
            }
            return ready;
        }

        protected void IncrementDelaySync()
        {
            Interlocked.Increment(ref _delay_sync_refcount);
        }

        private void DecrementDelaySync(bool isplaylistonly = false)
        {
            // Each decrement ANDs its flag into _delay_sync_isplaylistonly, so a single library
            // decrement makes the eventual sync a library sync. Only the decrement that brings the
            // count to zero starts the forced sync.
            _delay_sync_isplaylistonly = isplaylistonly && _delay_sync_isplaylistonly;
            if (Interlocked.Decrement(ref _delay_sync_refcount) == 0)
            {
                _Sync(true, _delay_sync_isplaylistonly);
            }
        }
        
        private State State
        {
            get
            {
                return _state;
            }
        }

        protected StreamingCache Cache
        {
            get
            {
                return _cache;
            }
        }

        protected CachedLibrary CachedLibrary
        {
            get
            {
                return _cachedlibrary;
            }
        }

        protected bool TryGetCachedPlaylist(Sooid sooid,out CachedPlaylist playlist)
        {
            // Looks in the sync's in-progress library first, favorites before private playlists,
            // then in the accepted library in the same order. A playlist present in both libraries
            // resolves to the in-progress copy.
            if(_temp_library != null)//this means we are doing an lazy sync, try to get favorites cache directly if we can
            {
                if (_temp_library.FavoritePlaylists.TryGetValue(sooid, out playlist) || _temp_library.Playlists.TryGetValue(sooid, out playlist))
                {
                    return true;
                }
            }
            return (CachedLibrary.FavoritePlaylists.TryGetValue(sooid, out playlist)) || CachedLibrary.Playlists.TryGetValue(sooid, out playlist);
        }

        public event StorageBackendAvailabilityChangedDelegate AvailabilityChanged
        {
            // Handlers are discarded; a streaming backend reports no availability or disk-scan
            // changes.
            add { }
            remove { }
        }

        public event StorageBackendIsScanningDiskChangedDelegate IsScanningDiskChanged
        {
            add { }
            remove { }
        }

        public StorageBackendType Type
        {
            get
            {
                return _backendType;
            }
        }

        public bool SupportsForceScan
        {
            get
            {
                return false;
            }
        }

        public bool SupportsRealTimeWatching
        {
            get
            {
                return false;
            }
        }

        // Streaming-service backends are always available.
        public string ReasonForNotAvailable
        {
            get { return null; }
        }

        public abstract int CurrentSyncVersion { get; }

        public Guid UniqueId
        {
            get
            {
                return _uniqueId;
            }
        }

        public string DisplayName
        {
            get
            {
                return $"{_backendType} Storage Library";
            }
        }

        public bool IsAvailable
        {
            get
            {
                return true;
            }
        }


        public bool IsScanningDisk
        {
            get
            {
                return false;
            }
        }

        /// number of files scanned -- not aplicable to streaming services backends

        public int? ScannedFileCount
        {
            get { return null; }
        }

        public void ForceScan()
        {
            throw new NotSupportedException();
        }

        string IStorageBackend.PathPrefixKey
        {
            get { return ""; }
        }

        public abstract void GetLocalPath(Sooid filekey, Callback<string> cb_path);

        public abstract void GetDisplayPathOrUrl(Sooid filekey, Callback<string> cb_path);

        public abstract string GetLocalPathSync(Sooid filekey);

        public abstract string GetDisplayPathOrUrlSync(Sooid filekey);

        public abstract DeletePreviewStatus PreviewDelete(Sooid filekey, out IDictionary<string, string> data);

        private void NotifyMediaFilesModified(IList<LibraryItem> files)
        {
            // Sends only ids and times, and nothing at all while change detection is inactive.
            if (_client != null)
            {
                _client.FireMediaFilesModified(new MediaFileModificationGroup(files.Select((x) => new MediaFileModification(x.ItemId, x.CreationTime, x.ModificationTime))));
            }
        }

        private void NotifyAdds(IList<LibraryItem> litems, string tag = null)
        {
            // Media files are built before the client check, under _lock. Items whose track or
            // playlist data is missing from the cache are dropped, so the added group can be
            // smaller than litems.
            var mfiles = GetMediaFiles(litems);
            if (_client != null)
            {
                _client.FireMediaFilesAdded(new LazyMediaFileGroup(new MediaFileGroup(mfiles)));
            }
        }

        private List<MediaFile> GetMediaFiles(IList<LibraryItem> items)
        {
            lock (_lock)
            {
                return items
                    .Select<LibraryItem, MediaFile>((x) => 
                    _Locked_GetMediaFile(x))
                    .Where((x) => x != null).ToList();
            }
        }

        private MediaFile _Locked_GetMediaFile(LibraryItem item)
        {
            // Dispatches on the id's type byte: track ids are built from cached Media, playlist
            // ids from cached playlist JSON. A cache miss or any other type yields null, which
            // GetMediaFiles filters out; callers hold _lock.
            if (item.ItemId.Type == _trackIdType)
            {
                Media media = null;
                if (_cache.TryGetMedia(item.ItemId, out media))
                {
                    return TrackToMediaFile(item, media);
                }
                _logger.WriteWarning("media not found in cache for track {0}--should be impossible", item.ItemId);
                return null;
            }
            if (item.ItemId.Type == _playlistIdType)
            {
                JDictionary playlist;
                if (_cache.TryGetJsonPlaylist(item.ItemId, out playlist))
                {
                    return _PlaylistToMediaFile(item, playlist);
                }
                _logger.WriteWarning("playlistid {0} not found in cache--should be impossible", item.ItemId);
                return null;
            }
            return null;
        }

        protected void ProcessLibraryItems(IEnumerable<LibraryItem> items, LibrarySyncSummary summary = null)
        {
            // Diffs incoming items against _existing_files and updates the map before notifying.
            // An unknown id is an add; a known id whose creation or modification ticks differ is a
            // modification; equal times are ignored. For example, 120 new items are reported as
            // add batches of 50, 50 and 20. Only adds are counted into summary. Nothing happens
            // after Dispose or while change detection is inactive, and the callbacks fire while
            // _lock is held.
            lock (_lock)
            {
                if (_isdisposed)
                {
                    return;
                }
                if (_existing_files == null)
                {
                    return;
                }

                List<LibraryItem> newItems = new List<LibraryItem>();
                List<LibraryItem> modifiedItems = new List<LibraryItem>();

                foreach (var item in items)
                {
                    if (_existing_files.TryGetValue(item.ItemId, out var existingFile))
                    {
                        if (existingFile.CreationTime != item.CreationTime || existingFile.ModificationTime != item.ModificationTime)
                        {
                            _existing_files[item.ItemId] = item;
                            modifiedItems.Add(item);
                        }
                    }
                    else
                    {
                        _existing_files[item.ItemId] = item;
                        newItems.Add(item);
                    }
                }

                    _logger.WriteTrace($"Scan reported {modifiedItems.Count} items modified");
                if (modifiedItems.Count != 0)
                {
                    foreach (var chunk in modifiedItems.Partition(50))
                    {
                        NotifyMediaFilesModified(chunk.ToList());
                    }
                }
                    _logger.WriteTrace($"Scan reported {newItems.Count} items discovered");
                if (newItems.Count != 0)
                {
                    foreach (var chunk in newItems.Partition(50))
                    {
                        NotifyAdds(chunk.ToList(), null);
                    }

                    if (summary != null)
                    {
                        foreach (var item in newItems)
                        {
                            summary.RecordAddedItem();
                        }
                    }
                }
            }
        }

        private Dictionary<Sooid, LibraryItem> _ComputeLibraryItems(CachedLibrary temp_library)
        {
            // Flattens a library into one entry per id the storage layer should hold: every track
            // of every favorite album, favorite tracks, favorite playlists and private playlists.
            // Later loops overwrite earlier ones. A track that is both in a favorite album and a
            // favorite track carries the favorite track's times. A playlist found in both playlist
            // maps carries the private entry's times.
            var items = new Dictionary<Sooid, LibraryItem>();
            foreach (var album in temp_library.FavoriteAlbums.Values)
            {
                foreach (var trackid in album.TrackIds)
                {
                    items[trackid] = new LibraryItem(trackid, album.Created, album.Modified);
                }
            }
            foreach (var track in temp_library.FavoriteTracks.Values)
            {
                items[track.TrackId] = new LibraryItem(track.TrackId, track.Created, track.Modified);
            }
            foreach (var playlist in temp_library.FavoritePlaylists.Values)
            {
                items[playlist.PlaylistId] = new LibraryItem(playlist.PlaylistId, playlist.Created, playlist.Modified);
            }
            foreach (var playlist in temp_library.Playlists.Values)
            {
                items[playlist.PlaylistId] = new LibraryItem(playlist.PlaylistId, playlist.Created, playlist.Modified);
            }
            return items;
        }

        private void _SyncCleanup()
        {
            // Ends the current sync's bookkeeping: it cancels and disposes the token source and
            // disposes the worker once the worker completes, because a running task cannot be
            // disposed. It then clears the fields so the next _Sync sees no sync in progress; the
            // try swallows any exception from Cancel.
            lock (_lock)
            {
                try
                {
                    _syncCancelSource.Cancel();
                }
                catch
                {
                }
                _syncCancelSource?.Dispose();
                if (_syncTask != null)
                {
                    _syncTask.ContinueWith((t) =>
                    {
                        t.Dispose();
                    });
                }
                _temp_library = null;
                _syncCancelSource = null;
                _syncTask = null;
            }
        }

        public virtual void AddToLibrary(IList<Sooid> sooids, string tag = null)
        {
        // Favorites service albums and tracks remotely in batches of _partition_size, then reports
        // them locally right away through _fakeDiscovery without waiting for the remote calls. Ids
        // that are not service media, or are neither album nor track ids, are ignored. Each batch
        // runs in its own fire-and-forget retry loop, so failures only reach the log.
        _logger.WriteInfo("adding {0} items to library", sooids.Count);
        DateTime addedTime = DateTime.UtcNow;

        int max_retries = 2;

        async void ResilientFAV(Func<Task<Result>> fav_func)
        {
            // Runs fav_func up to max_retries times and stops at the first success; with
            // max_retries = 2, a batch that fails twice is logged twice and then given up.
            for (int retry_count = 0; retry_count < max_retries; ++retry_count)
            {
                Result result = await fav_func.Invoke();
                if (result.IsSuccess)
                {
                    break;
                }
                _logger.WriteWarning("failed to add albums, attempt {0} of {1}: {2}", retry_count + 1, max_retries, result.ErrorText);
            }
        }

        // Drop duplicate sooids, preserving first-seen order, so each item is favorited once.
        var originalCount = sooids.Count;
        sooids = sooids.Distinct().ToList();
        if (sooids.Count < originalCount)
        {
            _logger.WriteWarning("AddToLibrary called with {0} duplicate sooid(s); deduping", originalCount - sooids.Count);
        }

        // albums and tracks are lazy queries over the deduped list; _fakeDiscovery enumerates them
        // again.
        var albums = sooids.Where((x) => Zalsabex.Broker.Api.Utils.IsServiceMedia(x.Type) && Zalsabex.Broker.Api.Utils.IsAlbumId(x));
        if (albums.Any())
        {
            foreach (var partition in albums.ToList().Partition(_partition_size))
            {
                ResilientFAV(() => FavoriteAlbumsAsync(partition, CancellationToken.None));
            }
        }
        else
        {
            Base.Log.WriteWarning("No albums found to add to library ");
        }
        var tracks = sooids.Where((x) => Zalsabex.Broker.Api.Utils.IsServiceMedia(x.Type) && Zalsabex.Broker.Api.Utils.IsTrackId(x));
        if (tracks.Any())
        {
            foreach (var partition in tracks.ToList().Partition(_partition_size))
            {
                        ResilientFAV(() => FavoriteTracksAsync(partition.ToList(), CancellationToken.None));
                    }
        }
        else
        {
            Base.Log.WriteWarning("No tracks found to add to library ");
        }

        // The optimistic local add runs concurrently with the remote favorite calls.
        _fakeDiscovery(albums, tracks, addedTime);
    }

        /// <summary>
        /// Makes newly favorited items appear before the service confirms them. Album track lists
        /// are fetched one by one under _metaSem and written straight into the accepted library
        /// with Created = addedTime; tracks are fetched in batches of 50. Every fetched track is
        /// reported with modification ticks 0 via new DateTime(0), which marks it as an unconfirmed
        /// optimistic add. The next sync keeps such an add while it is younger than one refresh
        /// interval. Failed fetches are skipped without a log entry.
        /// </summary>
        protected async void _fakeDiscovery(IEnumerable<Sooid> albumSooids, IEnumerable<Sooid> trackSooids, DateTime addedTime)
        {
            await Task.Delay(100);
            List<Task<Result<IList<Media>>>> tasks = new List<Task<Result<IList<Media>>>>();

            foreach (var albumsooid in albumSooids)
            {
                // Each album fetch waits for a slot; the continuation releases the slot before it
                // looks at the result.
                await _metaSem.WaitAsync();
                tasks.Add(Locked_GetAlbumMediaAsync(albumsooid, CancellationToken.None).ContinueWith((task) =>
                {
                    _metaSem.Release();
                    if (task.Result.IsSuccess)
                    {
                        lock (_lock)
                        {
                            _cachedlibrary.FavoriteAlbums[albumsooid] = new CachedAlbum
                            {
                                AlbumId = albumsooid,
                                Created = addedTime,
                                TrackIds = task.Result.Value.Select((m) => new Sooid(m.trackId)).ToList(),
                            };
                        }
                    }
                    return task;
                }).Unwrap());
            }

            var trackpartitions = trackSooids.ToList().Partition(50);
            foreach (var partition in trackpartitions)
            {
                // Track batches are started without taking _metaSem.
                tasks.Add(Locked_GetMediaAsync(partition, CancellationToken.None));
            }

            await Task.WhenAll(tasks);
            var libraryItems = tasks
                .Where((task) => task.Result.IsSuccess)
                .SelectMany((task) => task.Result.Value)
                .Select((m) => new LibraryItem(new Sooid(m.trackId), addedTime, new DateTime(0)));
            ProcessLibraryItems(libraryItems);
        }

        /// <summary>
        /// Passed to StreamingCollapseGuard to say whether this backend has an authoritative
        /// completeness check for full resyncs; the base reports none, and subclasses can override
        /// it.
        /// </summary>
        protected virtual bool HasAuthoritativeFullResyncCompletenessGate => false;

        /// <summary>
        /// The sync and fetch hooks below throw NotSupportedException unless a subclass overrides
        /// them. _Sync calls SyncFull or SyncIncremental depending on its refresh decision.
        /// </summary>
        protected virtual Task<Result<CachedLibrary>> SyncFull(CancellationToken cancelToken, LibrarySyncSummary summary)
        {
            throw new NotSupportedException();
        }

        protected virtual Task<Result<CachedLibrary>> SyncIncremental(bool isplaylistonly, CachedLibrary current_library, CancellationToken cancelToken, LibrarySyncSummary summary)
        {
            throw new NotSupportedException();
        }

        protected virtual Task<Result<IList<Media>>> Locked_GetAlbumMediaAsync(Sooid albumSooid, CancellationToken cancelToken)
        {
            throw new NotSupportedException();
        }

        protected virtual Task<Result<IList<Sooid>>> Locked_GetPlaylistTrackIdsAsync(Sooid playlistSooid, CancellationToken cancelToken)
        {
            throw new NotSupportedException();
        }

        protected virtual Task<Result<IList<Media>>> Locked_GetMediaAsync(IEnumerable<Sooid> sooids, CancellationToken cancelToken)
        {
            throw new NotSupportedException();
        }

        protected virtual MediaFile TrackToMediaFile(LibraryItem item, Media media)
        {
            throw new NotSupportedException();
        }

        protected virtual MediaFile _PlaylistToMediaFile(LibraryItem item, JDictionary playlist_json)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Lets a subclass force a playlist refresh even when the cached and remote modification
        /// times match; the base returns false.
        /// </summary>
        protected virtual bool _IsCachedPlaylistPoisoned(CachedPlaylist cached, PlaylistSyncItem sync_item) => false;

        protected virtual Task<Result> FavoriteAlbumsAsync(IEnumerable<Sooid> albumIds, CancellationToken cancelToken)
        {
            return null;
        }

        protected virtual Task<Result> FavoriteTracksAsync(IEnumerable<Sooid> trackIds, CancellationToken cancelToken)
        {
            return null;
        }

        protected virtual void RemoveItemsAsync(IList<string> track_ids, IList<string> album_ids)
        {
            throw new NotSupportedException();
        }

        protected virtual Task<Result<PlaylistSyncItem>> _SyncPlaylist(Sooid filekey)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Copies track metadata from the service Media into MusicTags and lowercases the format
        /// name. When streaming rights are present, they are packed into a compact text message
        /// stored in TrackRights. A missing start or end date stays null, while a date string
        /// DateTime.Parse cannot read throws out of this method.
        /// </summary>
        protected MusicTags GenerateMediaTags(LibraryItem item, Media media)
        {
            var tags = new MusicTags(default(MusicTagsSettings));
            tags.Length = media.lengthSeconds;
            tags.Title = media.title;
            tags.Album = media.albumTitle;
            tags.AlbumArtist = media.albumArtist;
            tags.TrackNumber = media.trackNumber;
            tags.MediaNumber = media.mediaNumber;
            tags.SampleRate = media.sampleRate;
            tags.BitsPerSample = media.bitsPerSample;
            tags.Channels = media.channels;
            tags.MQASampleRate = media.mqaOriginalSampleRate;
            tags.Format = media.format?.ToString().ToLowerInvariant();
            if (media.streamingRights != null)
            {
                var rights = new TidalTrackCopyright { AllowStreaming = media.streamingRights.allowStreaming };

                DateTime? start = null;
                if (media.streamingRights.streamingStartDate != null)
                {
                    start = DateTime.Parse(media.streamingRights.streamingStartDate);
                }
                rights.StreamingStartDate = Eldelin.Msg.Common.DateTime.FromUtcDateTime(start);

                DateTime? end = null;
                if (media.streamingRights.streamingEndDate != null)
                {
                    end = DateTime.Parse(media.streamingRights.streamingEndDate);
                }
                rights.StreamingEndDate = Eldelin.Msg.Common.DateTime.FromUtcDateTime(end);

                tags.TrackRights = global::Messaging.PELRAVIAMessageHelper.EncodeCompactTextMessage(rights);
            }
            return tags;
        }

        /// <summary>
        /// Repeated calls return early through _isdisposed. It cancels a running sync, marks the
        /// sync status idle with no last time, and detaches every handler hooked in the
        /// constructor. A sync that finishes afterwards sees _isdisposed and applies nothing.
        /// </summary>
        public virtual void Dispose()
        {
            _logger.WriteDebug("dispose");
            if (_isdisposed)
            {
                return;
            }
            _isdisposed = true;
            _syncCancelSource?.Cancel();
            _sync_status.UpdateLastSyncTime(null);
            _sync_status.Update(false);
            bit_max_pending_http_requests_high.Changed -= ev_bit_changed;
            bit_max_pending_http_requests_low.Changed -= ev_bit_changed;
            bit_metadata_refresh_interval_hours.Changed -= ev_bit_changed;

            _state.BackgroundWork.ScheduledWorkTime -= _OnScheduledWorkTime;
            _state.BackgroundWork.WindowOpened -= _OnWindowOpened;
        }

        /// <summary>
        /// Runs one library or playlist sync end to end. It returns false only when an unforced
        /// request is dropped because a sync is already running; every other path, failure
        /// included, returns true. It refreshes bits, honours the disable bits, claims the sync
        /// slot under _lock, chooses full or incremental and starts the worker, waiting at most
        /// SyncTimeout. It then merges local state, guards against a collapsed answer, persists,
        /// reports removals and records the sync version. The finally block reports the outcome and
        /// releases the slot only if no forced sync has replaced this one.
        /// </summary>
        protected virtual async Task<bool> _Sync(bool force = false, bool isplaylistonly = false)
        {
            try
            {
                await Bits.Update();
            }
            catch (Exception e)
            {
                Base.Log.WriteException("error updating bits", e);
            }

            // With library sync disabled nothing else happens, not even a status update.
            if (bit_disable_library_sync.GetBool(false))
            {
                Eldelin.Debug.WriteInfo("---------------------------------");
                Eldelin.Debug.WriteInfo("---------------------------------");
                Eldelin.Debug.WriteInfo("-- Qobuz Library Sync Disabled --");
                Eldelin.Debug.WriteInfo("---------------------------------");
                Eldelin.Debug.WriteInfo("---------------------------------");
                return true;
            }
            if (bit_disable_playlist_sync.GetBool(false))
            {
                Eldelin.Debug.WriteInfo("---------------------------------");
                Eldelin.Debug.WriteInfo("---------------------------------");
                Eldelin.Debug.WriteInfo("-- Qobuz Playlist Sync Disabled -");
                Eldelin.Debug.WriteInfo("---------------------------------");
                Eldelin.Debug.WriteInfo("---------------------------------");
            }

                CancellationTokenSource syncCancelSource;
                CancellationToken cancelToken;
                lock (_lock)
                {
                    _logger.WriteTrace("sync force={0}, isplaylistonly = {1}", force, isplaylistonly);
                    // An unforced request (a scheduled tick, a finished playlist refresh,
                    // SyncPlaylists) never interrupts a running sync.
                    if (!force && (_syncTask != null || _syncCancelSource != null))
                    {
                        _logger.WriteTrace("sync requested, but another sync task is in progress. Ignoring request");
                        return false;
                    }

                    if (_syncTask != null || _syncCancelSource != null)
                    {
                        // a running sync is replaced; stay playlist-only only if it was playlist-only too and the library has been scanned before
                        isplaylistonly = _last_sync_isplaylistonly && isplaylistonly && _cachedlibrary.LastScanned != null && _cachedlibrary.LastScanned != DateTime.MinValue;
                        _SyncCleanup();
                    }
                    // Recorded for the replacement rule above. For example, a forced playlist-only
                    // request that replaces a running playlist-only sync stays playlist-only when
                    // LastScanned is set. It becomes a library sync when LastScanned is null or
                    // DateTime.MinValue.
                    _last_sync_isplaylistonly = isplaylistonly;

                    _sync_status.Update(true);

                    // The local copy lets the finally block tell whether this sync still owns the
                    // slot.
                    _syncCancelSource = syncCancelSource = new CancellationTokenSource();
                    cancelToken = syncCancelSource.Token;
                }


            var sync_type = "incremental";
            var mode = "immediate";
            Stopwatch sw = null;
            LibrarySyncSummary applied = new LibrarySyncSummary();
            LibrarySyncOutcome outcome = LibrarySyncOutcome.Failed;
            // The reporter receives the shared summary and _lock. Its callback reads sync_type,
            // mode and sw when it reports, so it sees the values chosen further down.
            LibrarySyncReporter reporter = new LibrarySyncReporter(applied, _lock, (applied_summary, probe_outcome) =>
                {
                    var cx = AnalyticsContextManager.Instance;
                    if (cx == null)
                    {
                        return;
                    }
                    cx.ReportLibrarySynced(applied_summary, probe_outcome, "streaming_resync", _backendType.ToString().ToLower(), sync_type, mode, sw?.ElapsedMilliseconds);
                });

            try
                {
                    var last_scan_time = _cachedlibrary.LastScanned ?? DateTime.MinValue;
                    // Taken before the worker starts. On success, non-playlist syncs store this
                    // time as the library's LastScanned.
                    var new_modtime = DateTime.UtcNow;

                    var fullsync = false;
                    // Playlist-only syncs never become full, because the condition below excludes
                    // them.
                    var needsfullsync = NeedsFullSync();
                    // can't do incremental sync on playlists yet, need to just redownload them all because we overwrite each time with new data that doesn't have fs busted into tracklists
                    if (!isplaylistonly && (_ReadyForFullRefresh() || needsfullsync))
                    {
                        _logger.WriteTrace("probably going to do a full refresh..checking bits, force: {0}, last_time: {1}, now: {2}, interval: {3}", needsfullsync, last_scan_time, new_modtime, FullRefreshInterval);
                        try
                        {
                            await Bits.Update();
                        }
                        catch (Exception e)
                        {
                            Base.Log.WriteException("error updating bits", e);
                        }
                        
                        // Bits are refreshed and the decision is checked again, so a bit change
                        // since the start of _Sync can still call off a scheduled full refresh. A
                        // version-forced full sync goes ahead regardless.
                        if (_ReadyForFullRefresh() || needsfullsync)
                        {
                            _logger.WriteTrace("going for it");
                            fullsync = true;
                        }
                        else
                        {
                            _logger.WriteTrace("nope, bits said no.");
                        }
                    }

                    sw = Stopwatch.StartNew();
                    sync_type = fullsync ? "full_refresh" : "incremental";
                    // mode is "scheduled" only when background scheduling is on and the current
                    // time is inside the user's background window; otherwise it stays "immediate".
                    if (_state.BackgroundWork.BackgroundWorkSchedulingEnabled && _state.BackgroundWork.IsWithinUserBackgroundUpdateTimeWindow)
                    {
                        mode = "scheduled";
                    }
                    try
                    {
                        EventManager.Instance.Report(new Event{ Type = "core.background_work.streaming_service_sync.started", Properties = { { "mode", mode }, { "streaming_service", _service_name }, { "sync_type", sync_type } } });
                    }
                    catch (Exception e)
                    {
                        _logger.WriteWarning($"[{_backendType}] failed to report sync started analytics: {e}");
                    }

                Task<Result<CachedLibrary>> worker;
                lock (_lock)
                {
                    _logger.WriteTrace($"sync starting, read_seq={_read_seq}, write_seq={_write_seq}, dofullupdate={fullsync}, isplaylistonly={isplaylistonly}, cachedlibrary.LastScanned={_cachedlibrary?.LastScanned}");
                    // Taken under _lock in the same step that starts the worker.
                    // _process_playlists and the merge below use it to recognise playlist writes
                    // made after this point.
                    _sync_read_seq = _read_seq;
                    if (fullsync)
                    {
                        _fullsync_start_time = Zalsabex.RealTime.UtcNow;
                        _syncTask = worker = SyncFull(cancelToken, applied);
                    }
                    else
                    {
                        // The incremental worker works on a clone, leaving _cachedlibrary
                        // unchanged for other readers until the result is accepted.
                        _syncTask = worker = SyncIncremental(isplaylistonly, _cachedlibrary.Clone(), cancelToken, applied);
                    }
                }

                // Bound the wait on the worker so a wedged task cannot wedge this sync; the worker
                // keeps running in the background and a timeout surfaces as a failed result.
                var boundedWorker = BoundedWait.OrNetworkTimeout(worker, SyncTimeout);

                var result = await boundedWorker;
                if (!worker.IsCompleted)
                {
                    _logger.WriteWarning($"[{_backendType}] {sync_type} sync did not finish within {SyncTimeout} and is still running; abandoning it so the next trigger can start a new sync. Its NetworkTimeout status below is the backstop, not a network failure");
                }
                sw.Stop();
                var elapsed_seconds = (long)sw.Elapsed.TotalSeconds;
                // A failed result leaves the accepted library and _existing_files untouched, and
                // ModificationTime stays frozen if it was.
                if (result.IsFailure)
                {
                    _fullsync_start_time = null;
                    _logger.WriteWarning("sync failed, status: {0}", result.Status);
                    _logger.WriteWarning("         error text: {0}", result.ErrorText);
                    try
                    {
                        var errorJson = new JDictionary { { "status", result.Status.ToString() }, { "error_text", result.ErrorText ?? "" } }.ToOneLine();
                        EventManager.Instance.Report(new Event{ Type = "core.background_work.streaming_service_sync.completed", Properties = { { "mode", mode }, { "streaming_service", _service_name }, { "sync_type", sync_type }, { "outcome", "failure" }, { "duration_seconds", elapsed_seconds }, { "error_json", errorJson } } });
                    }
                    catch (Exception e)
                    {
                        _logger.WriteWarning($"[{_backendType}] failed to report sync failure analytics: {e}");
                    }

                    return true;
                }

                // Library and full syncs stamp LastScanned with the time captured before the
                // worker ran. Playlist-only syncs keep the old value, so they do not move the
                // full-refresh gate's watermark.
                var cloned_library = result.Value.WithLastScanned(!isplaylistonly ? new_modtime : _cachedlibrary.LastScanned);

                _logger.WriteTrace($"sync completed in {sw.ElapsedMilliseconds}ms");

                lock (_lock)
                {
                    // A Dispose during the wait stops the result from being applied.
                    if (_isdisposed)
                    {
                        _logger.WriteInfo("     not reporting changes because dispose");
                        outcome = LibrarySyncOutcome.Aborted;
                        return true;
                    }

                    _logger.WriteInfo("library for userid {0} has:", _user_id);
                    if (!isplaylistonly)
                    {                        
                        _logger.WriteInfo("    {0} favorite tracks", cloned_library.FavoriteTracks.Count);
                        _logger.WriteInfo("    {0} favorite albums", cloned_library.FavoriteAlbums.Count);
                        _logger.WriteInfo("    {0} purchased tracks", cloned_library.PurchasedTracks.Count);
                        _logger.WriteInfo("    {0} purchased albums", cloned_library.PurchasedAlbums.Count);
                    }
                    _logger.WriteInfo("    {0} playlists", cloned_library.Playlists.Count);
                    _logger.WriteInfo("    {0} favorite playlists", cloned_library.FavoritePlaylists.Count);

                    // Count the incoming files before the recently written entries are merged in, so
                    // the collapse check compares the service answer against the current files.
                    var oldFilesCount = _existing_files != null ? _existing_files.Count : 0;
                    var incomingFilesCount = (fullsync && !isplaylistonly && _existing_files != null)
                        ? _ComputeLibraryItems(cloned_library).Count : 0;

                    // this is to enable the playlist model to have an empty collating list if we do a full sync right when a playlist is created playlist/create and List/Update calls
                    // and it lets us return Async_Pending and have the full refresh fix the list later going forward
                    foreach (var playlist in _cachedlibrary.Playlists.Values)
                    {
                        _logger.WriteDebug($"cachedplaylist with id {playlist.PlaylistId} has writeseq {playlist.WriteSeq}, our read seq is {_sync_read_seq}");
                        // Example: with _sync_read_seq 7, a cached playlist with WriteSeq 9 was
                        // written after the worker started, so the local copy replaces whatever
                        // the service returned.
                        if (playlist.WriteSeq > _sync_read_seq && _sync_read_seq != null)
                        {
                            _logger.WriteDebug($"cachedplaylist with id {playlist.PlaylistId} has writeseq {playlist.WriteSeq} which is greater that sync read seq {_sync_read_seq}, copying to temp library");
                            cloned_library.Playlists[playlist.PlaylistId] = playlist;
                        }
                    }

                    // keep recent optimistic adds that the service has not confirmed yet
                    var optimisticCutoff = (new_modtime - FullRefreshInterval);
                    foreach (var album in _cachedlibrary.FavoriteAlbums.Values)
                    {
                        if (new LibraryItem(album.AlbumId, album.Created, album.Modified).IsRecentOptimisticAdd(optimisticCutoff))
                        {
                            cloned_library.FavoriteAlbums[album.AlbumId] = album;
                        }
                    }
                    foreach (var track in _cachedlibrary.FavoriteTracks.Values)
                    {
                        if (new LibraryItem(track.TrackId, track.Created, track.Modified).IsRecentOptimisticAdd(optimisticCutoff))
                        {
                            cloned_library.FavoriteTracks[track.TrackId] = track;
                        }
                    }

                    // Computed after the merge, so it already includes carried-over playlists and
                    // optimistic adds; removals are derived from this set.
                    var incoming_favorites = _ComputeLibraryItems(cloned_library);

                    // Mass-deletion guard: if the service answers with far fewer favorites than we hold,
                    // abort this full sync before the suspect set is persisted or replaces the cached library.
                    if (fullsync && !isplaylistonly && _existing_files != null &&
                        StreamingCollapseGuard.IsSuspectedCollapse(_service_name, oldFilesCount, incomingFilesCount,
                            has_authoritative_gate: HasAuthoritativeFullResyncCompletenessGate))
                    {
                        _logger.WriteWarning($"[{_backendType}] ABORTING full resync: incoming={incomingFilesCount} collapsed from existing files={oldFilesCount}; suspected truncated remote data, keeping current library (sync_status={result.Status})");
                        try
                        {
                            EventManager.Instance.Report(new Event{ Type = "core.background_work.streaming_service_sync.completed", Properties = { { "mode", mode }, { "streaming_service", _service_name }, { "sync_type", sync_type }, { "outcome", "aborted_collapse" }, { "duration_seconds", elapsed_seconds }, { "existing_files", _existing_files.Count }, { "incoming_files", incomingFilesCount } } });
                        }
                        catch (Exception e)
                        {
                            _logger.WriteWarning($"[{_backendType}] failed to report sync collapse analytics: {e}");
                        }
                        // Nothing is persisted, _existing_files is unchanged, and the sync version
                        // is not written.
                        _fullsync_start_time = null;
                        outcome = LibrarySyncOutcome.Aborted;
                        return true;
                    }

                    // The library is persisted and swapped in before the change-detection check,
                    // so it is updated even when there is no client to notify.
                    _cache.PutLibrary(_user_id, cloned_library);
                    _cachedlibrary = cloned_library;

                    if (_existing_files == null)
                    {
                        Eldelin.Debug.WriteInfo("     not syncing changes because change detection inactive");
                        outcome = LibrarySyncOutcome.Aborted;
                        return true;
                    }

                    // Every stored id missing from the merged result becomes a removal candidate;
                    // for example, stored {A, B, C} against incoming {A, C} yields B.
                    var removed_fks = _existing_files.Keys.Except(incoming_favorites.Keys).ToList();

                    // Don't remove recent optimistic adds that the service has not confirmed yet.
                    var protectedFks = removed_fks.Where(fk => _existing_files.TryGetValue(fk, out var li)
                        && li.IsRecentOptimisticAdd(optimisticCutoff)).ToList();
                    if (protectedFks.Count > 0)
                    {
                        _logger.WriteInfo($"Protecting {protectedFks.Count} recent unconfirmed optimistic add(s) from sync delete");
                        removed_fks = removed_fks.Except(protectedFks).ToList();
                    }

                    if (removed_fks.Count > 0)
                    {
                        // a single refresh deleting more than half of a sizable library is logged loudly
                        if (_existing_files.Count >= 20 && removed_fks.Count > _existing_files.Count / 2)
                        {
                            // Example: 40 stored files with 25 removals triggers this warning; a
                            // library of fewer than 20 files does not.
                            _logger.WriteWarning($"[{_backendType}] LARGE sync delete: {removed_fks.Count} of {_existing_files.Count} (incoming={incoming_favorites.Count}, sync_status={result.Status})");
                        }
                        _logger.WriteInfo($"Syncing {removed_fks.Count} deletes (existing files={_existing_files.Count}, files count incoming={incoming_favorites.Count})");

                        // Removal callbacks go out in batches of 50 before the map is updated, the
                        // same batch size used for adds.
                        foreach (var chunk in removed_fks.Partition(50))
                        {
                            _client.FireMediaFilesRemoved(chunk);
                        }

                        foreach (var fk in removed_fks)
                        {
                            _existing_files.Remove(fk);
                            applied.RecordRemovedItem();
                        }
                    }

                    // Reached only when a sync is applied with change detection active. The
                    // version is recorded and ModificationTime is unfrozen; the earlier returns
                    // leave both as they were.
                    _reg_sync_version.Write(this.CurrentSyncVersion);
                    _fullsync_modtime = null;
                    _logger.WriteInfo("Scan reported Library updated LastScanned=" + _cachedlibrary.LastScanned);
                    if (fullsync && _fullsync_start_time != null)
                    {
                        var duration = Zalsabex.RealTime.UtcNow - _fullsync_start_time.Value;
                        _logger.WriteInfo($"[{_backendType}] full sync completed: duration={duration}");
                        _fullsync_start_time = null;
                    }
                    outcome = LibrarySyncOutcome.Success;
                    try
                    {
                        EventManager.Instance.Report(new Event{ Type = "core.background_work.streaming_service_sync.completed", Properties = { { "mode", mode }, { "streaming_service", _service_name }, { "sync_type", sync_type }, { "outcome", "success" }, { "duration_seconds", elapsed_seconds } } });
                    }
                    catch (Exception e)
                    {
                        _logger.WriteWarning($"[{_backendType}] failed to report sync success analytics: {e}");
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation, whether from Dispose, a replacing forced sync or the worker, is
                // recorded as aborted rather than failed.
                outcome = LibrarySyncOutcome.Aborted;
                var elapsed_seconds_cancel = sw != null ? (long)sw.Elapsed.TotalSeconds : 0L;
                sw?.Stop();
                _fullsync_start_time = null;
                try
                {
                    EventManager.Instance.Report(new Event{ Type = "core.background_work.streaming_service_sync.completed", Properties = { { "mode", mode }, { "streaming_service", _service_name }, { "sync_type", sync_type }, { "outcome", "cancelled" }, { "duration_seconds", elapsed_seconds_cancel } } });
                }
                catch (Exception e)
                {
                    _logger.WriteWarning($"[{_backendType}] failed to report sync cancellation analytics: {e}");
                }
                // When the exception did not come from this sync's own token being cancelled, the
                // current source is cancelled as well so its worker stops.
                if (!cancelToken.IsCancellationRequested)
                {
                    _syncCancelSource.Cancel();
                }
            }
            catch (Exception e)
            {
                outcome = LibrarySyncOutcome.Failed;
                var elapsed_seconds_ex = sw != null ? (long)sw.Elapsed.TotalSeconds : 0L;
                sw?.Stop();
                _fullsync_start_time = null;
                _logger.WriteWarning($"sync caught exception: {e}");
                try
                {
                    var errorJson = new JDictionary { { "exception_type", e.GetType().Name }, { "exception_message", e.Message ?? "" } }.ToOneLine();
                    EventManager.Instance.Report(new Event{ Type = "core.background_work.streaming_service_sync.completed", Properties = { { "mode", mode }, { "streaming_service", _service_name }, { "sync_type", sync_type }, { "outcome", "failure" }, { "duration_seconds", elapsed_seconds_ex }, { "error_json", errorJson } } });
                }
                catch (Exception ex)
                {
                    _logger.WriteWarning($"[{_backendType}] failed to report sync exception analytics: {ex}");
                }
                if (!cancelToken.IsCancellationRequested)
                {
                    _syncCancelSource.Cancel();
                }
            }
            finally
            {
                // Runs on every path after the slot is claimed, including the early returns inside
                // the try. The reporter sends the final outcome, and the status goes idle with the
                // current local time.
                reporter.Report(outcome);
                _sync_status.UpdateLastSyncTime(DateTime.Now);
                _sync_status.Update(false);
                lock (_lock)
                {
                    // A sync that was replaced leaves the replacing sync's state alone.
                    if (_syncCancelSource == syncCancelSource)
                    {
                        _SyncCleanup();
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Refreshes one playlist and answers cb_result with a MediaFile or a status. The read
        /// watermark taken at the start decides whether a concurrent local edit wins. If the cached
        /// copy has a real modification time equal to the service's and the subclass does not flag
        /// it, the cached data is reused; otherwise the JSON and track list are cached again. When
        /// the last concurrent call finishes, an unforced playlist-only sync follows.
        /// </summary>
        protected virtual async Task _SyncPlaylist(Sooid playlistSooid, ResultCallback<MediaFile> cb_result)
        {
            int read_seq;
            lock (_lock)
            {
                read_seq = _read_seq;
                _playlist_sync_count++;
                _logger.WriteTrace($"sync playlist {playlistSooid}");
            }
            try
            {
                var sync_result = await _SyncPlaylist(playlistSooid);
                if (sync_result.IsFailure)
                {
                    _logger.WriteWarning($"Could not sync playlist with status ({sync_result.Status}) {playlistSooid.StringData}");
                    cb_result(sync_result.Status);
                    return;
                }

                var sync_item = sync_result.Value;
                // Private playlists go to Playlists, others to FavoritePlaylists, both in the
                // accepted library.
                var cached_playlists = sync_item.IsPrivate ? CachedLibrary.Playlists : CachedLibrary.FavoritePlaylists;
                if (TryGetCachedPlaylist(playlistSooid, out var cached))
                {
                    // A MinValue time means the cached copy has no known service time, so the
                    // playlist is cached again.
                    if (cached.Modified != DateTime.MinValue)
                    {
                        if (cached.Modified == sync_item.LibraryItem.ModificationDateTime && !_IsCachedPlaylistPoisoned(cached, sync_item))
                        {
                            _logger.WriteTrace($"playlist has not been modified, skipping update for {playlistSooid}");
                            cb_result(_PlaylistToMediaFile(sync_item.LibraryItem, sync_item.PlaylistJson));
                            return;
                        }
                    }
                }

                _logger.WriteTrace($"Syncing changes to playlist {playlistSooid}");
                _cache.PutJsonPlaylist(playlistSooid, sync_item.PlaylistJson);
                var cache_result = await _cache_playlist_library_item_async(cached_playlists, sync_item.LibraryItem, read_seq, CancellationToken.None);
                if (cache_result.IsFailure)
                {
                    _logger.WriteWarning($"Failed to sync playlist with status ({cache_result.Status}): {playlistSooid}");
                    cb_result(cache_result.Status);
                    return;
                }

                var mediafile = _PlaylistToMediaFile(sync_item.LibraryItem, sync_item.PlaylistJson);
                _logger.WriteTrace($"Synced playlist successfully: {playlistSooid}");
                cb_result(mediafile);
            }
            catch (Exception e)
            {
                Base.Log.WriteError($"caught exception syncing playlist ({playlistSooid}): " + e);
                cb_result(Status.UnexpectedError);
            }
            finally
            {
                lock (_lock)
                {
                    _playlist_sync_count--;
                    // SyncPlaylists is unforced, so this request is dropped if a sync is already
                    // running.
                    if (_playlist_sync_count == 0)
                    {
                        SyncPlaylists();
                    }
                }
            }
        }

        /// <summary>
        /// One stored item as the diff sees it: an id, creation and modification times as DateTime
        /// ticks, and optionally Media that has already been fetched. A null time becomes 0 ticks,
        /// and modification ticks of 0 mark an add the service has not confirmed yet.
        /// </summary>
        protected class LibraryItem
        {
            public Sooid ItemId { get; private set; }
            public long CreationTime { get; private set; }
            public long ModificationTime { get; private set; }
            public Media Media { get; private set; }
            public DateTime CreationDateTime { get { return new DateTime(CreationTime); } }
            public DateTime ModificationDateTime { get { return new DateTime(ModificationTime); } }

            public bool IsUnconfirmedOptimisticAdd
            {
                get { return ModificationTime == 0; }
            }

            /// <summary>
            /// True only for unconfirmed adds created at or after cutoff. With cutoff set to now
            /// minus 72 hours, an add from 10 hours ago qualifies and one from 80 hours ago does
            /// not.
            /// </summary>
            public bool IsRecentOptimisticAdd(DateTime cutoff)
            {
                return IsUnconfirmedOptimisticAdd
                    && CreationDateTime >= cutoff;
            }

            public override string ToString()
            {
                return $"LibraryItem[ItemId={ItemId}, CreationTime={CreationTime} ModificationTime={ModificationTime}]";
            }

            public LibraryItem(ExistingMediaFile mf)
            {
                ItemId = mf.Key;
                CreationTime = mf.CreationTime;
                ModificationTime = mf.ModificationTime;
            }

            public LibraryItem(Sooid itemid, DateTime? created, DateTime? modified, Media media = null)
            {
                ItemId = itemid;
                CreationTime = (created != null) ? created.Value.Ticks : 0;
                ModificationTime = (modified != null) ? modified.Value.Ticks : 0;
                Media = media;
            }

            public LibraryItem(Sooid itemid, long? created, long? modified, Media media = null)
            {
                ItemId = itemid;
                CreationTime = created ?? 0;
                ModificationTime = modified ?? 0;
                Media = media;
            }
        }

        protected class UpdatesNeeded
        {
            public bool AlbumUpdateNeeded { get; set; }
            public bool TrackUpdateNeeded { get; set; }
            public bool PlaylistUpdateNeeded { get; set; }
        }

        /// <summary>
        /// Result of fetching one playlist: its JSON, its library item with times, and whether it
        /// is private, which picks Playlists or FavoritePlaylists.
        /// </summary>
        protected class PlaylistSyncItem
        {
            public JDictionary PlaylistJson { get; }
            public LibraryItem LibraryItem { get; }
            public bool IsPrivate { get; }

            public PlaylistSyncItem(JDictionary playlistJson, LibraryItem libraryItem, bool isPrivate)
            {
                PlaylistJson = playlistJson;
                LibraryItem = libraryItem;
                IsPrivate = isPrivate;
            }
        }

        protected int ExistingFavoriteFileCount
        {
            get
            {
                // Counts stored ids whose type is not the playlist type, under _lock; 0 when
                // change detection is inactive.
                lock (_lock)
                {
                    return _existing_files?.Keys.Count((k) => k.Type != _playlistIdType) ?? 0;
                }
            }
        }

        protected Task<Result<CachedLibrary>> SyncTask
        {
            get
            {
                return _syncTask;
            }
        }

        /// <summary>
        /// Starts one fetch per album and waits for a _metaSem slot before each, so at most
        /// MaxPendingMetadataOpCount run together, then waits for all of them. It returns Success
        /// only if every album succeeded, otherwise the first failure in input order; the other
        /// albums' results are still applied. An empty list returns Success.
        /// </summary>
        protected async Task<Result> _process_albums(Dictionary<Sooid, CachedAlbum> cached_albums, IList<LibraryItem> service_album_items, CancellationToken cancelToken, LibrarySyncSummary summary, bool add_to_library = true)
        {
            List<Task<Result>> tasks = new List<Task<Result>>();
            foreach (var album_item in service_album_items)
            {
                await _metaSem.WaitAsync();
                tasks.Add(_process_album_library_item_async(cached_albums, album_item, add_to_library, cancelToken, summary).ContinueWith((task) => { _metaSem.Release(); return task; }).Unwrap());
            }
            await Task.WhenAll(tasks);
            if (tasks.All((t) => t.Result.IsSuccess))
            {
                return Status.Success;
            }
            return tasks.First((t) => t.Result.IsFailure).Result;            
        }

        /// <summary>
        /// Fetches an album's tracks without the cancel token and checks cancellation only
        /// afterwards. Each track's Media is cached and the album entry is written into
        /// cached_albums with the album's times. When add_to_library is set, every track is
        /// reported with those same times. An album with no tracks is logged and counted a success
        /// without being cached.
        /// </summary>
        private async Task<Result> _process_album_library_item_async(Dictionary<Sooid, CachedAlbum> cached_albums, LibraryItem album_item, bool add_to_library, CancellationToken cancelToken, LibrarySyncSummary summary)
        {
            Sooid albumId = album_item.ItemId;                        
            var medias = await Locked_GetAlbumMediaAsync(albumId, CancellationToken.None);
            cancelToken.ThrowIfCancellationRequested();
            if (medias.IsFailure)
            {
                _logger.WriteWarning("error getting tracks for album: {0}, status: {1}, text: {2}", albumId, medias.Status, medias.ErrorText);
                return medias;
            }
            if (medias.Value.Count == 0)
            {
                _logger.WriteWarning("no tracks found for album id: {0}", album_item.ItemId);
                return Status.Success;
            }

            foreach (var media in medias.Value)
            {
                _cache.PutMedia(new Sooid(media.trackId), media);
            }

            var album = new CachedAlbum
            {
                AlbumId = albumId,
                Created = album_item.CreationDateTime,
                Modified = album_item.ModificationDateTime,
                TrackIds = medias.Value.Select((m) => new Sooid(m.trackId)).ToList(), 
            };
            cached_albums[albumId] = album;
            if(add_to_library)
            {
                ProcessLibraryItems(medias.Value.Select((m) => new LibraryItem(new Sooid(m.trackId), album_item.CreationTime, album_item.ModificationTime)), summary);
            }
             return Status.Success;
        }

        /// <summary>
        /// Holds a single _metaSem slot for the whole batch and releases it on every path. Items
        /// that already carry Media skip the fetch; the rest are fetched in one call. Only media
        /// whose id matches a requested item become cached favorites and are reported; any other
        /// returned media is cached but not added. Duplicate ItemIds in the input make ToDictionary
        /// throw ArgumentException before anything else happens.
        /// </summary>
        protected async Task<Result> _process_tracks(Dictionary<Sooid, CachedTrack> cached_tracks, IList<LibraryItem> service_track_items, CancellationToken cancelToken, LibrarySyncSummary summary, bool add_to_library = true)
        {
            var li_from_sooid = service_track_items.ToDictionary((li) => li.ItemId);

            await _metaSem.WaitAsync();
            try
            {
                var media_ids = new List<Sooid>();
                var media = new List<Media>();
                foreach (var service_track_item in service_track_items)
                {
                    if (service_track_item.Media != null)
                    {
                        media.Add(service_track_item.Media);
                    }
                    else
                    {
                        media_ids.Add(service_track_item.ItemId);
                    }
                }
                if (media_ids.Count != 0)
                {
                    _logger.WriteDebug($"getting media for {media_ids.Count} tracks from md2 service");
                    var ret = await Locked_GetMediaAsync(media_ids, CancellationToken.None);

                    if (ret.IsFailure)
                    {
                        _logger.WriteWarning("error getting tracks, status: {0}, text: {1}", ret.Status, ret.ErrorText);
                        return ret;
                    }
                    media.AddRange(ret.Value);
                }

                // Cancellation is checked only after the fetch, which itself runs with
                // CancellationToken.None.
                cancelToken.ThrowIfCancellationRequested();

                if (_logger.IsDebugEnabled)
                {
                    var fks = media.Select((m) => new Sooid(m.trackId).StringData);
                    var str0 = service_track_items.Select((x) => x.ItemId.StringData);
                    var diff = str0.Except(fks);
                    if (diff.Any())
                    {
                        _logger.WriteDebug("syncing library -- missing tracks: " + string.Join(", ", diff));
                    }
                }

                if (media.Count == 0)
                {
                    _logger.WriteWarning("no tracks found");
                    return Status.Success;
                }

                List<LibraryItem> added_items = new List<LibraryItem>();
                foreach (var m in media)
                {
                    _cache.PutMedia(new Sooid(m.trackId), m);
                    if (li_from_sooid.TryGetValue(new Sooid(m.trackId), out var li))
                    {
                        var track = new CachedTrack
                        {
                            TrackId = li.ItemId,
                            Created = li.CreationDateTime,
                            Modified = li.ModificationDateTime,
                        };
                        cached_tracks[li.ItemId] = track;
                        added_items.Add(li);
                    }
                }

                

                if (add_to_library)
                {
                    Base.Log.WriteInfo($"Adding {added_items.Count} tracks to library after processing");
                    ProcessLibraryItems(added_items, summary);
                }
            }
            finally
            {
                _metaSem.Release();
            }
            return Status.Success;
        }

        /// <summary>
        /// Caches every playlist's track list concurrently under _metaSem, judging each against the
        /// watermark taken when the sync started. It reports the successful items to the library
        /// before checking for failures. Returns the first failure in input order, or Success.
        /// Without that watermark it refuses to run and returns InvalidOperation.
        /// </summary>
        protected async Task<Result> _process_playlists(Dictionary<Sooid, CachedPlaylist> cached_playlists, IList<LibraryItem> service_playlist_items, CancellationToken cancelToken, LibrarySyncSummary summary)
        {
            if (_sync_read_seq == null) //this should never happen, but this value is critical for stable playlist tracklists
            {
                _logger.WriteWarning($"attempting to call _process_playlists without _sync_read_seq set will cause race conditions with playlist state, aborting");
                return Status.InvalidOperation;
            }

            List<Task<Result<LibraryItem>>> tasks = new List<Task<Result<LibraryItem>>>();

            foreach(var pl in service_playlist_items)
            {
                await _metaSem.WaitAsync();
                tasks.Add(_cache_playlist_library_item_async(cached_playlists, pl, _sync_read_seq.Value, cancelToken).ContinueWith((task) => { _metaSem.Release(); return task; }).Unwrap());
            }
            await Task.WhenAll(tasks);
            cancelToken.ThrowIfCancellationRequested();
            ProcessLibraryItems(tasks.Where(x => x.Result.IsSuccess).Select(x => x.Result.Value), summary);

            if (tasks.All((t) => t.Result.IsSuccess))
            {
                return Status.Success;
            }
            else
            {
                return tasks.First((t) => t.Result.IsFailure).Result;
            }
        }

        /// <summary>
        /// Builds the cached entry for one playlist. A cached copy with WriteSeq above read_seq was
        /// written after the caller's snapshot, so the call returns Pending and leaves it alone.
        /// For example, with read_seq 5, WriteSeq 6 is skipped while WriteSeq 5 is rebuilt and
        /// keeps 5. The fetched track ids replace the cached list, and the new entry is stored
        /// under _lock.
        /// </summary>
        private async Task<Result<LibraryItem>> _cache_playlist_library_item_async(Dictionary<Sooid, CachedPlaylist> cached_playlists, LibraryItem playlist_item, int read_seq, CancellationToken cancelToken)
        {
            int writeseq = 0;
            if (cached_playlists.TryGetValue(playlist_item.ItemId, out var playlist))
            {
                if(playlist.WriteSeq > read_seq) //playlist created/updated /listupdate in middle of sync, so we bail, because sync is startin
                {
                    // the async call sets the WriteSeq in object, and putmedia (its a hacky state managing process)
                    // so comparing _sync_read_seq and the sync item write seq tells us if its stale or not
                    _logger.WriteTrace($"playlist write seq ({playlist.WriteSeq}) is greater than the synctask read seq ({_sync_read_seq}), indicating a modification after this sync started, skipping update for {playlist_item.ItemId}");
                    return Status.Pending;
                }
                writeseq = playlist.WriteSeq;
            }

            var track_ids_xml = await Locked_GetPlaylistTrackIdsAsync(playlist_item.ItemId, CancellationToken.None);
            cancelToken.ThrowIfCancellationRequested();
            if (track_ids_xml.IsFailure)
            {
                _logger.WriteWarning("error getting tracks for playlist: {0}, status: {1}, text: {2}", playlist_item.ItemId, track_ids_xml.Status, track_ids_xml.ErrorText);
                return new Result<LibraryItem>(track_ids_xml);
            }

            var track_ids = track_ids_xml.Value;

            DateTime? modtime = playlist_item.ModificationDateTime;

            // With no service modification time but cached JSON, the returned item gets a
            // modification time derived from a SHA-1 hash of the title and the comma-joined track
            // ids. The first eight hash bytes are read as a long and made non-negative, so the
            // value changes whenever the title or the track list changes.
            if(playlist_item.ModificationDateTime == DateTime.MinValue)
            {
                // if we don't the modtime (edge case scenario where we have the json but no playlist_info call yet)
                JDictionary json;
                if(_cache.TryGetJsonPlaylist(playlist_item.ItemId, out json))
                {
                    StringBuilder x = new StringBuilder();
                    if (json.ContainsKey("title"))
                    {
                        x.Append(json["title"]);
                    }
                    x.Append(string.Join(',', track_ids));
                    long pseudo_modtime = Math.Abs((long)System.BitConverter.ToInt64(SHA1.HashData(Encoding.UTF8.GetBytes(x.ToString()))));
                    playlist_item = new LibraryItem(playlist_item.ItemId, playlist_item.CreationTime, pseudo_modtime, null);
                }
            }

            var library_playlist = new CachedPlaylist
            {
                PlaylistId = playlist_item.ItemId,
                Created = playlist_item.CreationDateTime,
                Modified = modtime,
                TrackIds = track_ids,
                WriteSeq = writeseq,
            };

            lock (_lock)
            {
                cached_playlists[playlist_item.ItemId] = library_playlist;
            }
            return playlist_item;
        }


        /// <summary>
        /// Assigns the next write number to the playlist and marks it pending; numbers start at 1
        /// and only grow.
        /// </summary>
        protected int _increment_write_seq(CachedPlaylist cachedPlaylist)
        {
            int current = ++_write_seq;
            cachedPlaylist.WriteSeq = current;
            _pending_writes.Add(current);
            return current;
        }

        /// <summary>
        /// Confirms a write and moves _read_seq to it only when no lower write is still pending.
        /// Example: with pending {3, 4}, confirming 3 leaves {4}, whose minimum is above 3, so
        /// _read_seq becomes 3. Confirming 4 then empties the set and _read_seq becomes 4.
        /// </summary>
        protected void _update_read_seq(int write_seq)
        {
            _pending_writes.Remove(write_seq);
            if (_pending_writes.Count == 0 || _pending_writes.Min() > write_seq)
            {
                _read_seq = write_seq;
            }
        }

        public virtual void GetMediaFiles(IEnumerable<Sooid> filekeys, Callback<IList<MediaFile>> cb_files)
        {
            // Resolves only ids present in _existing_files; unknown ids are dropped, so the
            // callback list can be shorter than filekeys.
            var existing_file_items = filekeys.Select((key) => _existing_files.TryGetValue(key, out var file) ? file : null).Where((x) => x != null).ToList();
            var files = GetMediaFiles(existing_file_items);
            cb_files(files);
        }

        /// <summary>
        /// An iterator: nothing runs until the result is enumerated, and the lock is taken then.
        /// Each key is removed from _existing_files and reported Deleted if it is a favorite track
        /// or belongs to a favorite album, FailedNotFound otherwise. The gathered ids go out in one
        /// RemoveItemsAsync call when enumeration ends or the enumerator is disposed. Example: a
        /// track that is itself a favorite and sits in two favorite albums yields one track id and
        /// two album ids.
        /// </summary>
        public IEnumerable<DeleteStatus> Delete(IEnumerable<Sooid> filekeys)
        {
            lock (_lock)
            {
                List<string> track_ids = new List<string>();
                List<string> album_ids = new List<string>();
                try
                {
                    // A track can belong to several favorite albums; dedupe both lists so each
                    // removal request names every distinct id once.
                    HashSet<Sooid> visited = new HashSet<Sooid>();
                    foreach (var filekey in filekeys)
                    {
                        bool didsomething = false;
                        if (this.CachedLibrary.FavoriteTracks.ContainsKey(filekey))
                        {
                            didsomething = true;
                            if (visited.Add(filekey))
                            {
                                track_ids.Add(filekey.StringData);
                            }
                        }

                        foreach (var album in this.CachedLibrary.FavoriteAlbums.Values)
                        {
                            if (album.TrackIds.Contains(filekey))
                            {
                                didsomething = true;
                                if (visited.Add(album.AlbumId))
                                {
                                    album_ids.Add(album.AlbumId.StringData);
                                }
                            }
                        }
                        _existing_files.Remove(filekey);

                        yield return didsomething ? DeleteStatus.Deleted : DeleteStatus.FailedNotFound;
                    }
                }
                finally
                {
                    // Send one removal batch for the whole call.
                    RemoveItemsAsync(track_ids, album_ids);
                }
            }
        }

        public CachedPlaylist GetCachedLibraryPlaylist(Sooid playlist_id)
        {
            lock (_lock)
            {
                // Looks only at private playlists of the accepted library, not at favorites or a
                // sync's in-progress library; returns null when absent.
                if (this.CachedLibrary.Playlists.TryGetValue(playlist_id, out var playlist))
                {
                    return playlist;
                }
            }
            return null;
        }
    }
}
