/*
 * Keeps a media library in sync with a directory tree on disk and serves its files, playlists and
 * embedded cover images to a single change-detection client. BeginChangeDetection seeds a
 * FileSystemCache from the client's known files and queues a full scan. Every scan, forced rescan,
 * watcher event and Itunes XML import runs as a work item on one background worker thread at a
 * time, fed by _workqueue, and failed items come back through _retrylist after a growing delay. A
 * scan stamps each file and folder it sees with the current _scanseq and treats unstamped cache
 * entries as deleted. It compares timestamps or content signatures for the rest, keeps the
 * track/playlist link maps current, and reports adds, delayed removals and modifications through
 * the client. Transactions write imports into a .tmp folder, reserve unique permanent names, and
 * on commit announce, move and delete files, while a timer refreshes free space and retries failed
 * deletes.
 */
using Base;
using Base.IO;
using Zalsabex;
using Zalsabex.BitsManagement;
using Zalsabex.Logging;
using Eldelin;
using Eldelin.IO;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Zalsabex.JSONExtensions;
using Zalsabex.Storage.DirectoryITunes;

namespace Zalsabex.Storage
{
    using Utils = Eldelin.Utils;

    public partial class DirectoryStorage : IMutableStorageBackend
    {
        /// <summary>
        /// Raised from _RefreshFreeSpace only when either megabyte figure differs from the stored
        /// one; handlers run on whichever thread refreshed, the timer's or a committing one,
        /// outside _lock.
        /// </summary>
        public event StorageBackendFreeSpaceDelegate FreeSpaceChanged;

        #region IMutableStorageBackend implementation

        public Guid UniqueId { get; private set; }
        public string DisplayName { get; private set; }
        public string LocationOnDisk { get; private set; }
        /// <summary>
        /// Mandatory patterns first, then configured ones, with duplicates dropped in the
        /// constructor; scans and watcher checks match against the normalized copy in
        /// _norm_ignore_patterns, not against this list.
        /// </summary>
        public IList<string> IgnorePatterns { get; private set; }
        /// <summary>
        /// Substrings passed with the normalized patterns to
        /// StorageUtils.ShouldIgnoreMediaDirectory when deciding whether a scanned directory's
        /// files are skipped; never null after construction.
        /// </summary>
        public IList<string> IgnoreContains { get; private set; }

        /// <summary>
        /// The storage root doubles as the path prefix key.
        /// </summary>
        string IStorageBackend.PathPrefixKey
        {
            get { return LocationOnDisk; }
        }

        private readonly Timer _timer;
        private StorageBackendType? _type;
        /// <summary>
        /// Computed on first read from the drive holding LocationOnDisk, unless the constructor
        /// already set DefaultMusicFolder. If _GetBackendType throws InvalidPathException nothing
        /// is stored, so the next read tries again.
        /// </summary>
        public virtual StorageBackendType Type
        {
            get
            {
                if (_type == null)
                {
                    _type = _GetBackendType(LocationOnDisk);
                }
                return _type.Value;
            }
        }

        /// <summary>
        /// 0 while live, 1 once Dispose or the finalizer has run; swapped with Interlocked.Exchange
        /// so the cleanup body runs a single time.
        /// </summary>
        private int _isdisposed;
        /// <summary>
        /// Guards the free-space figures and _pendingtransactions.
        /// </summary>
        private readonly object _lock = new object();
        private Logger _logger;
        /// <summary>
        /// Turned on by the playlisttrace command-line switch, the playlist_trace bit, or debug
        /// logging; gates the verbose playlist tracing below.
        /// </summary>
        private bool _playlist_trace;
        private DirectoryWatcher _dirwatcher;

        /// <summary>
        /// Number of worker threads running queued work; _SpinWorkQueue keeps it at zero or one.
        /// </summary>
        private int _threadcount;
        private object _worklock = new object();
        /// <summary>
        /// Pending work items drained in order by the worker thread; ForceScan and Dispose empty it
        /// under _worklock.
        /// </summary>
        private HashedQueue<Action> _workqueue;
        /// <summary>
        /// Work that threw, plus directory rescans added by _QueueScanRetry; moved back into
        /// _workqueue once the queue runs empty.
        /// </summary>
        private HashSet<Action> _retrylist;
        /// <summary>
        /// True while a one-shot retry timer is pending, so a second drain does not add another
        /// timer.
        /// </summary>
        private bool _retrywaiting;
        /// <summary>
        /// Exponent of the retry backoff; returns to zero when a drain ends with no retry timer
        /// added.
        /// </summary>
        private int _retrycount;
        /// <summary>
        /// Path-keyed mirror of the files and directories seen on disk, rebuilt by each setup scan;
        /// null before the first setup and after Dispose.
        /// </summary>
        private FileSystemCache _fscache;
        /// <summary>
        /// The one change-detection client; set by BeginChangeDetection and cleared when it is
        /// removed, which also disposes this backend. A null client makes running scans abort.
        /// </summary>
        private StorageClient _client;

        /// <summary>
        /// Progress count for the scanning-disk event; reset to zero at the start of each initial
        /// or forced scan.
        /// </summary>
        private int _scanned_file_count;
        /// <summary>
        /// Time of the last progress report, used to throttle updates to about two per second.
        /// </summary>
        private DateTime _last_onscanningdisk;

        /// <summary>
        /// How long a batch of removals waits in _removequeue before it is reported.
        /// </summary>
        private TimeSpan _removedelay = TimeSpan.FromMilliseconds(500);
        private ITunesData _itunes;

        /// <summary>
        /// Transactions begun but neither committed nor disposed; _CommitTransaction refuses any
        /// transaction no longer in this list.
        /// </summary>
        private readonly List<IStorageBackendTransaction> _pendingtransactions = new List<IStorageBackendTransaction>();
        /// <summary>
        /// Permanent file keys reserved by _LockPermanentFileKey for moves not yet committed; new
        /// targets are made unique against these.
        /// </summary>
        private readonly HashSet<Sooid> _pendingfilekeys = new HashSet<Sooid>();
        /// <summary>
        /// Keys whose file deletion failed during a commit; retried by the timer through
        /// _RetryFailedDeletes.
        /// </summary>
        private readonly HashSet<Sooid> _removefailures = new HashSet<Sooid>();
        /// <summary>
        /// Batches of removed keys paired with the time they become due; appended by
        /// _QueueMediaFilesRemoved and drained by _SpinRemoveQueue.
        /// </summary>
        private readonly List<Tuple<DateTime, List<Sooid>>> _removequeue = new List<Tuple<DateTime, List<Sooid>>>();
        /// <summary>
        /// Restored from saved state and written back by _savestate under the key
        /// importeditunesfiles.
        /// </summary>
        private readonly HashSet<string> _importeditunesfiles;
        /// <summary>
        /// Restored and saved under ignoreditunesfiles; an XML path in this set is skipped by both
        /// the Itunes import and the cache release.
        /// </summary>
        private readonly HashSet<string> _ignoreditunesfiles;
        private readonly Action<JDictionary> _savestatecb;
        private readonly Action _emptydircb;
        private readonly StorageScanTrigger _initialScanTrigger;

        /// <summary>
        /// One-shot timer for the earliest pending removal batch; null when none is scheduled.
        /// </summary>
        private Timer _removetimer;

        /// <summary>
        /// Reverse index from a track path to the playlist keys listing it, built with the cache's
        /// path comparer so lookups follow its case rules; rebuilt on each setup scan.
        /// </summary>
        private Dictionary<string, HashSet<Sooid>> _track_to_playlists;
        /// <summary>
        /// Forward index from a playlist key to the track paths it listed last time, used by
        /// _UpdatePlaylistFile to diff old and new track lists.
        /// </summary>
        private Dictionary<Sooid, HashSet<string>> _playlist_to_tracks;
        private IList<string> _norm_ignore_patterns;

        /// <summary>
        /// Stamp written onto every file and directory seen in the listing being scanned; cache
        /// entries still holding an older stamp afterwards are treated as deleted. Advanced once
        /// per scanned directory.
        /// </summary>
        private int _scanseq = 1;
        /// <summary>
        /// Totals for watcher-triggered scans; replaced after each initial scan that neither
        /// aborted nor found the root missing. Volatile because the watcher callback reads it from
        /// another thread.
        /// </summary>
        private volatile ScanLineage _watcherLineage = new ScanLineage();
        /// <summary>
        /// Source of scan ids shared by initial, retry and watcher scans.
        /// </summary>
        private long _nextscanid;

        /// <summary>
        /// Working-set size of this process for the scan logs, or null if it cannot be read.
        /// </summary>
        private static long? _GetWorkingSetBytes() {
            try {
                using var process = Process.GetCurrentProcess();
                return process.WorkingSet64;
            } catch {
                return null;
            }
        }

        /// <summary>
        /// Formats a byte count for logs, writing unavailable for null.
        /// </summary>
        private static string _LogBytes(long? value) {
            return value?.ToString() ?? "unavailable";
        }

        /// <summary>
        /// After minus before, or unavailable when either reading is missing; for example 1000 and
        /// 1500 give 500.
        /// </summary>
        private static string _LogByteDelta(long? before, long? after) {
            return before != null && after != null ? (after.Value - before.Value).ToString() : "unavailable";
        }

        /// <summary>
        /// Totals shared by one scan and every retry it spawns, plus the log budget that limits how
        /// many retry and failure lines they write. Fields change through Interlocked because
        /// retries finish at different times.
        /// </summary>
        private sealed class ScanLineage {
            /// <summary>
            /// Retries queued but not yet completed; the lineage summary is logged when a completed
            /// retry brings this to zero.
            /// </summary>
            public long OutstandingRetries;
            public long Directories;
            public long Files;
            public long Adds;
            public long Removes;
            public long Modifications;
            public long EnumerationFailures;
            public long UnhandledExceptions;
            public readonly ScanLogBudget LogBudget = new();

            /// <summary>
            /// Adds one finished pass's counters into the lineage; callers do this only for passes
            /// that ran to the end without throwing.
            /// </summary>
            public void Accumulate(ScanDiagnostics diagnostics) {
                Interlocked.Add(ref Directories, diagnostics.Directories);
                Interlocked.Add(ref Files, diagnostics.Files);
                Interlocked.Add(ref Adds, diagnostics.Adds);
                Interlocked.Add(ref Removes, diagnostics.Removes);
                Interlocked.Add(ref Modifications, diagnostics.Modifications);
                Interlocked.Add(ref EnumerationFailures, diagnostics.EnumerationFailures);
                Interlocked.Add(ref UnhandledExceptions, diagnostics.UnhandledExceptions);
            }
        }

        /// <summary>
        /// Counters for one pass: an initial or forced scan, one retry, or one watcher scan. Only
        /// the worker thread running that pass writes them.
        /// </summary>
        private sealed class ScanDiagnostics {
            public long Id;
            public StorageScanTrigger Trigger;
            public ScanLineage Lineage;
            public long Directories;
            public long Files;
            public long Adds;
            public long Removes;
            public long Modifications;
            public long EnumerationFailures;
            public long UnhandledExceptions;
            /// <summary>
            /// Rescans this pass handed to the retry list.
            /// </summary>
            public long QueuedRetries;
            /// <summary>
            /// Set when the client went away or the backend was disposed during the pass.
            /// </summary>
            public bool Aborted;
            /// <summary>
            /// Set when the storage root itself did not exist.
            /// </summary>
            public bool RootMissing;
        }

        /// <summary>
        /// Reads configuration and saved Itunes state, starts two background jobs and a timer; no
        /// scanning happens until BeginChangeDetection. The timer first fires after 2 seconds and
        /// then every 30 seconds.
        /// </summary>
        public DirectoryStorage(DirectoryStorageConfig config, JDictionary state, Action<JDictionary> savestatecb, DirectoryWatcher dirwatcher, Action emptydircb)
        {
            _logger = StorageUtils.Logger.WithPrefix("directory");
            var bit = Bits.Get("zalsabex.broker.storage.playlist_trace");
            _playlist_trace = (CommandLine.Get("playlisttrace") != null) || bit.GetBool(false) || _logger.IsDebugEnabled;
            UniqueId = config.UniqueId;
            DisplayName = config.DisplayName;
            // Trailing separators are trimmed unless the path is one character long: '/music/'
            // becomes '/music', while a root of '/' stays '/' instead of becoming empty.
            LocationOnDisk = (config.LocationOnDisk.Length > 1) ?
                config.LocationOnDisk.TrimEnd(Path.DirectorySeparatorChar) : config.LocationOnDisk;
            // Mandatory patterns go in first so they apply even when the configuration lists none;
            // Distinct below drops configured duplicates.
            IgnorePatterns = StorageConstants.MandatoryIgnorePatterns.ToList();
            // Setting the backing field here means Type never consults the drive for the default
            // music folder.
            if (config.IsDefaultMusicFolder)
                _type = StorageBackendType.DefaultMusicFolder;
            if (config.IgnorePatterns != null)
                IgnorePatterns.AddAll(config.IgnorePatterns);
            IgnorePatterns = IgnorePatterns.Distinct().ToList();
            // Computed once here; every scan and watcher check reads this normalized form.
            _norm_ignore_patterns = StorageUtils.NormalizeIgnorePatterns(IgnorePatterns);
            IgnoreContains = config.IgnoreContains ?? new List<string>();

            IgnoreItunes = config.IgnoreItunes;
            IgnorePlaylists = config.IgnorePlaylists;
            _initialScanTrigger = config.InitialScanTrigger;
            _savestatecb = savestatecb;
            // Without saved state both Itunes path sets start empty.
            if(state != null) {
                _importeditunesfiles = new HashSet<string>(state.GetStringList("importeditunesfiles"));
                _ignoreditunesfiles = new HashSet<string>(state.GetStringList("ignoreditunesfiles"));
            } else {
                _importeditunesfiles = new HashSet<string>();
                _ignoreditunesfiles = new HashSet<string>();
            }
            _dirwatcher = dirwatcher;

            _workqueue = new HashedQueue<Action>();
            _retrylist = new HashSet<Action>();

            int debouncetimesecs;
            // A debounce bit, in seconds, overrides the watcher's event debounce time.
            if (Bits.Get("zalsabex.broker.storage.directory_watcher_debounce_time").TryGetInt32(out debouncetimesecs))
            {
                _logger.WriteTrace("bit for debounce timer set, secs: {0}", debouncetimesecs);
                _dirwatcher.DebounceEventsTime = new TimeSpan(0, 0, debouncetimesecs);
            }

            _logger.WriteTrace("directorystorage init, location({0}, dirwatcher is available: {1}) ", LocationOnDisk, _dirwatcher.IsAvailable);

            // Clears the tag-image temp folder on a pool thread so construction does not wait; a
            // failure is only logged.
            ThreadUtil.QueueUserWorkItem(_ => {
                try {
                    TemporaryImageCache.CleanImageTempDirOnce();
                } catch (Exception e) {
                    _logger.WriteError("dirstorage init: " + e.ToString());
                }
            });

            _emptydircb = emptydircb;
            // Runs on pool threads; both the free-space refresh and the delete retry catch their
            // own exceptions.
            _timer = new Timer(_ => {
                _RefreshFreeSpace();
                _RetryFailedDeletes();
            }, null, 2000, 30000);

            _logger.WriteTrace("init just before reorg delete thread, path: " + config.LocationOnDisk);
            // Deletes the storage's .tmp folder with up to 5 attempts, pausing 500 ms after each
            // failure except the last. created only marks success; the folder is not recreated
            // here, and TransferTempFile creates it again when needed.
            ThreadUtil.QueueUserWorkItem(_ => {
                int attempts = 5;
                bool created = false;
                while (!created && attempts > 0)
                {
                    attempts--;
                    var tempdir = LongPath.GetDirectoryInfo(_TempDirectory);
                    try
                    {
                        if (tempdir.Exists)
                        {
                            tempdir.Delete(true);
                        }
                        created = true;
                        _logger.WriteTrace("temp directory cleared, path: " + _TempDirectory);
                    }
                    catch (Exception ex)
                    {
                        // handle contention with anti virus software
                        if (attempts > 0)
                        {
                            Thread.Sleep(500);
                        }
                        else
                        {
                            _logger.WriteDebug("failed to clear/create temp directory ({0}) after 5 attempts: {1}", _TempDirectory, ex);
                        }
                    }
                }
            });
        }

        public void ForceScan()
        {
            ForceScan(StorageScanTrigger.Manual);
        }

        /// <summary>
        /// Drops all queued work, including pending watcher rescans and Itunes imports, then queues
        /// a full rescan without setup in a fresh lineage. Does nothing before
        /// BeginChangeDetection, and does not stop an item already running on the worker.
        /// </summary>
        public void ForceScan(StorageScanTrigger trigger)
        {
            if (_client == null)
                return;
            try {
                int discarded_work_count;
                lock (_worklock)
                {
                    discarded_work_count = _workqueue.Count;
                    _workqueue.Clear();
                }

                _logger.WriteInfo(
                    "[storage/scan] requested storage_id={0}, trigger={1}, path={2}, discarded_pending_work={3}",
                    UniqueId,
                    trigger,
                    LocationOnDisk,
                    discarded_work_count);
                var lineage = new ScanLineage();
                _EnqueueWork(() => _InitialScan(false, null, trigger, lineage));
            } catch(Exception e) {
                _logger.WriteError(e.ToString());
            }
        }

        /// <summary>
        /// Allowed once per live client. When the returned client is removed, _client is cleared
        /// and this backend disposed. existing_files is enumerated later, by the setup scan on the
        /// worker thread, not during this call.
        /// </summary>
        public IEndChangeDetection BeginChangeDetection(IEnumerable<ExistingMediaFile> existing_files, StorageBackendMediaFilesAddedDelegate cb_added, StorageBackendMediaFilesRemovedDelegate cb_removed, StorageBackendMediaFilesModifiedDelegate cb_modified)
        {
            if (_client != null)
                throw new Exception("BeginChangeDetection() already in progress -- can't start another");

            _client = new StorageClient(this, existing_files, cb_added, cb_removed, cb_modified);
            _client.Removed += delegate(StorageClient sc)
            {
                _client = null;
                Dispose();
            };
            // Created before the scan is queued because setup hands non-file keys to it.
            _itunes = new ITunesData(_client, LocationOnDisk);

            var lineage = new ScanLineage();
            _EnqueueWork(() => _InitialScan(true, existing_files, _initialScanTrigger, lineage));

            return _client;
        }

        /// <summary>
        /// Timer job. Each failed key is deleted again: a key whose path no longer resolves is
        /// dropped for good, a successful delete leaves the set, and a failing one stays for the
        /// next tick. Parent folders of deleted files are then offered to CleanEmptyDirs.
        /// </summary>
        private void _RetryFailedDeletes()
        {
            try {
                lock (_removefailures) {
                    if(_removefailures.Count > 0) {
                        HashSet<string> parents = new HashSet<string>();

                        // Iterates a copy because the loop removes entries from the set.
                        foreach(var filekey in _removefailures.ToArray()) {
                            _logger.WriteTrace("Deleting (retry) " + filekey);
                            string path = GetLocalPathSync(filekey);

                            if (path == null)
                            {
                                _removefailures.Remove(filekey);
                                _logger.WriteWarning("while deleting file " + filekey + ": path does not resolve (will not retry)");
                                continue;
                            }

                            try {
                                LongPathFile.Delete(path);
                                parents.Add(Path.GetDirectoryName(path));
                                _removefailures.Remove(filekey);
                            } catch(Exception ex) {
                                lock (_removefailures) {
                                    _removefailures.Add(filekey);
                                }
                                _logger.WriteWarning("while deleting file " + filekey + ": " + ex.Message + " (will retry later)");
                            }

                            // This sits inside the per-key loop, so the parents collected so far
                            // are cleaned again after each key.
                            foreach(var parent in parents) {
                                ManagedDirectoryUtils.CleanEmptyDirs(LocationOnDisk, parent);
                            }
                        }
                    }
                }
            } catch(Exception e) {
                _logger.WriteWarning("while retrying deletes: " + e);
            }
        }

        /// <summary>
        /// Loads each key on the shared scheduler and calls back once, on the calling context, with
        /// every file that loaded. Keys that resolve to nothing, return null or throw are left out,
        /// and embedded cover entries for the loaded audio files are appended before the callback.
        /// An empty key list calls back at once on the caller's thread.
        /// </summary>
        public void GetMediaFiles(IEnumerable<Sooid> filekeys, Callback<IList<MediaFile>> cb_file)
        {
            // Materialized so the count and the loop enumerate the same keys once.
            filekeys = filekeys.ToList();
            var left = filekeys.Count();

            var ret = new List<MediaFile>();
            if (left == 0)
            {
                cb_file(ret);
                return;
            }

            CallingThread.Current.DoThreadPoolWork(cx =>
            {
                // Guards ret and left, which the scheduled tasks update from several threads.
                object l = new object();

                foreach(Sooid filekey in filekeys)
                {
                    var filekey_ = filekey;
                    __scheduler.Enqueue(() =>
                    {
                        try
                        {
                            MediaFile mf;
                            if (StorageUtils.IsPlaylistFileKey(filekey_))
                            {
                                mf = _GetPlaylistMediaFile(filekey_);
                            }
                            else
                            {
                                string path = GetLocalPathSync(filekey_);
                                // Returning here still runs the finally block, so a missing file
                                // still counts down left.
                                if (path == null || !LongPathFile.Exists(path))
                                    return;
                                FileNode fn;
                                // Prefers the cached node, which carries stored times; a fresh
                                // FileNode is built for paths the cache does not hold.
                                if (_fscache == null || !_fscache.TryGetFile_NoLoad(path, out fn)) {
                                    fn = new FileNode(path);
                                }
                                mf = _GetMediaFile(fn);
                            }

                            lock(l)
                            {
                                if (mf != null)
                                    ret.Add(mf);
                            }
                        }
                        catch (Exception e)
                        {
                            _logger.WriteWarning("getmediafiles: {0}", e);
                        }
                        finally
                        {
                            // The last task to finish, whatever its outcome, posts the callback;
                            // exactly one task sees left reach zero because the decrement and the
                            // test share the lock.
                            lock (l)
                            {
                                --left;
                                if (left == 0)
                                {
                                    _AddEmbeddedImages(ret);
                                    cx.Post(() => cb_file(ret));
                                }
                            }
                        }
                    });
                }
            });
        }

        public void GetDisplayPathOrUrl(Sooid filekey, Callback<string> cb_path)
        {
            // The display form is the local path; both variants rely on GetLocalPathSync.
            GetLocalPath(filekey, cb_path);
        }

        public string GetDisplayPathOrUrlSync(Sooid filekey)
        {
            return GetLocalPathSync(filekey);
        }

        /// <summary>
        /// Resolves on a pool thread and posts the path, or null after an exception, back to the
        /// caller's context.
        /// </summary>
        public void GetLocalPath(Sooid filekey, Callback<string> cb_path)
        {
            var cx = CallingThread.Current;
            ThreadUtil.QueueUserWorkItem(l =>
            {
                try
                {
                    string path = GetLocalPathSync(filekey);
                    cx.Post(() => cb_path(path));
                }
                catch (Exception e)
                {
                    _logger.WriteError(e.ToString());
                    cx.Post(() => cb_path(null));
                }
            });
        }

        /// <summary>
        /// Scratch folder for transferred files inside the storage root; the constructor deletes it
        /// at startup.
        /// </summary>
        private string _TempDirectory
        {
            get { return Path.Combine(LocationOnDisk, ".tmp"); }
        }

        /// <summary>
        /// Maps a key to a path: temporary keys into _TempDirectory, embedded-image keys to an
        /// extracted image file, other keys to a path under the root. Returns null when a key does
        /// not resolve or resolution throws, except that a temporary key resolving outside the temp
        /// folder raises ArgumentException.
        /// </summary>
        public virtual string GetLocalPathSync(Sooid filekey)
        {
            if (StorageUtils.IsTempFileKey(filekey))
            {
                // The first 16 key bytes become 32 lowercase hex characters, followed by the UTF-8
                // text of the rest; for example bytes 00 to 0f followed by '.mp3' give
                // '000102030405060708090a0b0c0d0e0f.mp3'. This runs outside the try below.
                byte[] keydata = filekey.RawByteArray;
                var extension = System.Convert.ToHexStringLower(keydata, 0, 16);
                var filename = Encoding.UTF8.GetString(keydata, 16, keydata.Length - 16);
                if (!PathContainment.TryResolveContained(_TempDirectory, extension + filename, out var resultPath)) {
                    throw new ArgumentException("temp file key resolves outside the storage temp directory");
                }

                return resultPath;
            }

            try
            {
                if (!StorageUtils.IsEmbeddedImageKey(filekey))
                {
                    return _PathFromFileKey(LocationOnDisk, filekey);
                }
                else
                {
                    // The image key resolves to the audio file's path; the path that
                    // ExtractTagImage returns for it is the result.
                    string fakeimagepath = _AudioPathFromEmbeddedImageKey(LocationOnDisk, filekey);
                    return fakeimagepath != null ? TemporaryImageCache.ExtractTagImage(fakeimagepath, null) : null;
                }
            }
            catch (Exception e)
            {
                _logger.WriteError(e.ToString());
                return null;
            }
        }

        /// <summary>
        /// Empties the work queue and releases the timer, cache and Itunes data. The disposing flag
        /// is not consulted. A scan already running notices through IsDisposed at its next abort
        /// check.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            _logger.WriteDebug("Dispose: {0}", LocationOnDisk);

            {
                lock (_worklock)
                {
                    _workqueue.Clear();
                }
            }

            _timer.Dispose();

            if (_fscache != null)
            {
                _fscache.Dispose();
                _fscache = null;
            }

            if (_itunes != null)
            {
                _itunes.Dispose();
                _itunes = null;
            }
        }

        protected bool IsDisposed { get { return _isdisposed != 0; } }

        /// <summary>
        /// Exceptions are swallowed here; an unhandled one on the finalizer thread would terminate
        /// the process.
        /// </summary>
        ~DirectoryStorage()
        {
            if (Interlocked.Exchange(ref _isdisposed, 1) == 0) {
                try {
                    Dispose(false);
                }
                catch {
                }
            }
        }

        /// <summary>
        /// The exchange lets only the first of concurrent Dispose calls, or the finalizer, run the
        /// cleanup.
        /// </summary>
        public void Dispose()
        {
            if (Interlocked.Exchange(ref _isdisposed, 1) == 0) {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Counts media files under basedir without any storage instance, posting progress at most
        /// every 100 ms and a final count with true, both to the calling context. Dot-prefixed
        /// entries and ignored paths are skipped and unreadable folders are passed over. After an
        /// unexpected exception the count so far is still reported as final.
        /// </summary>
        public static void GetEstimatedFileCount(string basedir, List<string> ignorepatterns, Action<int, bool> count_cb)
        {
            var normpatterns = StorageUtils.NormalizeIgnorePatterns(ignorepatterns);
            CallingThread.Current.DoThreadPoolWork(cx =>
            {
                int totalcount = 0;  // result variable

                try
                {
                    // we use an internal function to save a bit of space
                    DateTime lastfire = DateTime.Now;
                    // Progress is checked only when a file is counted, so a long run of folders
                    // with no media sends no update.
                    Action count = delegate()
                    {
                        if ((DateTime.Now - lastfire).TotalMilliseconds >= 100)
                        {
                            lastfire = DateTime.Now;
                            cx.Post(() =>
                            {
                                count_cb(totalcount, false);
                            });
                        }
                    };
                    // Depth-first walk with an explicit stack, so a deep tree cannot overflow the
                    // call stack.
                    Stack<string> scanQueue = new Stack<string>();
                    scanQueue.Push(basedir);

                    while (scanQueue.Count > 0)
                    {
                        string currentDir = scanQueue.Pop();
                        IList<DirectoryEntry> entries;
                        try
                        {
                            entries = FastDirectoryScanner.Scan(currentDir);
                        }
                        catch(Exception ex)
                        {
                            StorageUtils.Logger.WriteTrace("Cannot iterate dir: {0}", currentDir, ex);
                            continue;
                        }
                        foreach (DirectoryEntry entry in entries)
                        {
                            StorageUtils.Logger.WriteTrace("getestimatedfilecount, entry.FullPath: {0}", entry.FullPath);
                            // Skips dot-prefixed entries, which also keeps the .tmp folder out of
                            // the count.
                            if (entry.Name[0] != '.')
                            {
                                if (entry.IsDirectory)
                                {
                                    // Exclude Ignore Patterns
                                    if (!StorageUtils.ShouldIgnorePath(basedir, normpatterns, entry.FullPath))
                                        scanQueue.Push(entry.FullPath);
                                }
                                else
                                {
                                    if (StorageUtils.ShouldIgnoreMediaFile(basedir, normpatterns, entry.FullPath))
                                        continue;
                                    
                                    ++totalcount;
                                    count();
                                }
                            }
                        }
                    }

                    cx.Post(() =>
                    {
                        count_cb(totalcount, true);
                    });
                }
                catch (Exception e)
                {
                    StorageUtils.Logger.WriteError("Error getting estimated file count: " + e);
                    cx.Post(() =>
                    {
                        count_cb(totalcount, true);
                    });
                }
            });
        }

        /// <summary>
        /// Queues work and starts the worker if none is running; when called from the worker
        /// itself, the item runs after the current one.
        /// </summary>
        private void _EnqueueWork(Action work)
        {
            lock (_worklock)
            {
                _workqueue.Enqueue(work);
            }
            _SpinWorkQueue();
        }

        /// <summary>
        /// Starts a background worker thread unless one is already running or the queue is empty.
        /// The worker runs items one at a time; an item that throws is logged and kept in
        /// _retrylist.
        /// </summary>
        private void _SpinWorkQueue()
        {
            lock (_worklock) {
                if (_threadcount >= 1) {
                    return;
                }
                if (_workqueue.Count == 0) {
                    return;
                }

                var work = _workqueue.Dequeue();
                _threadcount++;

                var workerthread = new Thread(() => {
                    while(true) {
                        try {
                            work();
                        }
                        catch(Exception e) {
                            _logger.WriteException("Unhandled storage exception", e);
                            _retrylist.Add(work);
                        }

                        // When the queue runs dry the worker gives up its slot and moves failed
                        // items back into the queue, to be started by a one-shot timer.
                        lock(_worklock) {
                            if(_workqueue.Count == 0) {
                                _threadcount--;
                                foreach(var work2 in _retrylist)
                                    _workqueue.Enqueue(work2);
                                _retrylist.Clear();

                                // If nothing failed, or a retry timer is already pending, no timer
                                // is added and the backoff resets; queued items then start when
                                // that timer fires or when new work is enqueued.
                                if(_workqueue.Count != 0 && !_retrywaiting) {
                                    // Backoff: 500 ms for retry count 0, then 30000 times 2 to the
                                    // count, e.g. 60000 ms for count 1 and 120000 ms for count 2.
                                    // A product that overflows to zero or below becomes
                                    // int.MaxValue.
                                    int delay = (_retrycount == 0) ? 500 : 30000 * (int) Math.Pow(2, _retrycount);
                                    if (delay <= 0)
                                        delay = int.MaxValue;
                                    ++_retrycount;
                                    _retrywaiting = true;
                                    _logger.WriteTrace("timer delay: {0}, retrycount: {1}", delay, _retrycount);

                                    CallingThread.Current.AddOneShotTimer(
                                        (long) delay,
                                        delegate() {
                                            // The timer only restarts the worker; the count keeps
                                            // growing until a drain ends with nothing to retry.
                                            _retrywaiting = false;
                                            _SpinWorkQueue();
                                        }
                                    );

                                    break;
                                } else {
                                    _retrycount = 0;
                                    break;
                                }
                            }

                            // The next item is taken while this thread still counts in
                            // _threadcount, so _SpinWorkQueue calls from other threads return
                            // without starting a second worker.
                            work = _workqueue.Dequeue();
                        }
                    }
                }) { IsBackground = true };

                workerthread.Start();
            }
        }

        /// <summary>
        /// Full scan from the storage root on the worker thread. With dosetup it first subscribes
        /// to watcher events and rebuilds the cache and playlist maps from the client's existing
        /// files, so the walk can tell new, changed and vanished files apart. Start and finish are
        /// logged with counters and memory use.
        /// </summary>
        private void _InitialScan(bool dosetup, IEnumerable<ExistingMediaFile> existingfiles, StorageScanTrigger trigger, ScanLineage lineage)
        {
            // A scan queued before the client went away, or after disposal, does nothing.
            if (_client == null || IsDisposed)
            {
                _logger.WriteDebug("XXX 1 noclient={0}, isdisposed={1}, dirwatcher available={2}", _client == null, IsDisposed, _dirwatcher.IsAvailable);
                return;
            }

            var diagnostics = new ScanDiagnostics {
                Id = Interlocked.Increment(ref _nextscanid),
                Trigger = trigger,
                Lineage = lineage
            };
            var duration = Stopwatch.StartNew();
            var actualManagedBytesBefore = GC.GetTotalMemory(false);
            var actualWorkingSetBefore = _GetWorkingSetBytes();
            var completed = false;
            _logger.WriteInfo(
                "[storage/scan] start storage_id={0}, id={1}, trigger={2}, setup={3}, path={4}, managed_bytes={5}, working_set_bytes={6}",
                UniqueId,
                diagnostics.Id,
                diagnostics.Trigger,
                dosetup,
                LocationOnDisk,
                actualManagedBytesBefore,
                _LogBytes(actualWorkingSetBefore));

            try {
                if (dosetup)
                {
                    _logger.WriteTrace("Begin queuing fs events, ignoreitunes: {0}, ignoreplaylists: {1}", IgnoreItunes, IgnorePlaylists);
                    // Removing before adding keeps a repeated setup from subscribing the handler
                    // twice.
                    _dirwatcher.DirectoryChanged -= OnSubdirectoryChanged;
                    _dirwatcher.DirectoryChanged += OnSubdirectoryChanged;

                    // A previous cache is disposed before the replacement is built.
                    if (_fscache != null)
                    {
                        _fscache.Dispose();
                        _fscache = null;
                    }
                    _fscache = new FileSystemCache(LocationOnDisk);
                    _track_to_playlists = new Dictionary<string, HashSet<Sooid>>(_fscache.PathComparer);
                    _playlist_to_tracks = new Dictionary<Sooid, HashSet<string>>();

                    List<Sooid> delevents = new List<Sooid>();
                    // Existing keys are sorted without touching disk: string keys that are not
                    // tag-file keys become file nodes with their stored times, and all other keys
                    // become '<key>.m3u' nodes plus entries in the Itunes data. Keys excluded by
                    // the current ignore settings are collected and reported removed at once.
                    foreach (ExistingMediaFile emf in existingfiles)
                    {
                        Sooid filekey = emf.Key;

                        if (filekey.IsString && !StorageUtils.IsTagFileKey(emf.Key))
                        {
                            /* the client object has cached all the existing files, we just need to setup
                            * just enough of our internal structures (mainly the filesystem cache) so our mapping
                            * into the filesystem (filekey -> path are setup) */
                            if (IgnorePlaylists && StorageUtils.IsPlaylistFileKey(emf.Key))
                            {
                                delevents.Add(emf.Key);
                            }
                            else
                            {
                                // A key that no longer resolves under the root gets no node, so
                                // the walk has nothing to report removed for it.
                                string itunespath = _PathFromFileKey(LocationOnDisk, emf.Key);
                                if (itunespath != null)
                                    _fscache.AddFile(new FileNode(_fscache, itunespath, emf.CreationTime, emf.ModificationTime));
                            }
                        }
                        else
                        {
                            if (IgnoreItunes)
                            {
                                delevents.Add(emf.Key);
                            }
                            else
                            {
                                _fscache.AddFile(new FileNode(_fscache, emf.Key.ToString() + ".m3u", emf.CreationTime, emf.ModificationTime));
                                _itunes.AddExistingFile(emf);
                            }
                        }
                    }

                    if (delevents.Count != 0)
                        _FireMediaFilesRemoved(delevents);
                }

                // Progress restarts at zero and the scanning flag goes on before the walk.
                _scanned_file_count = 0;
                _OnScanningDiskChanged(true, _scanned_file_count);
                _last_onscanningdisk = DateTime.UtcNow;

                var walk = Stopwatch.StartNew();
                _ScanTree(true, LocationOnDisk, true, diagnostics);
                walk.Stop();
                completed = true;
                // Only a walk that neither aborted nor lacked its root starts a new lineage for
                // watcher scans; otherwise watcher scans keep adding to the existing one.
                if (!diagnostics.Aborted && !diagnostics.RootMissing) {
                    _watcherLineage = new ScanLineage();
                }
                _logger.WriteTrace("initial scan of {0} took: {1} ms", LocationOnDisk, walk.ElapsedMilliseconds);
                _logger.WriteDebug("Building filesystem cache -- after initial scan");
            }
            catch (Exception e) {
                diagnostics.UnhandledExceptions++;
                _LogScanFailure(diagnostics, "initial_scan", LocationOnDisk, e);
                throw;
            } finally {
                duration.Stop();
                // Totals reach the lineage only for a walk that finished; a thrown scan adds
                // nothing, and its retry will accumulate its own pass.
                if (completed) {
                    diagnostics.Lineage.Accumulate(diagnostics);
                }
                var actualManagedBytesAfter = GC.GetTotalMemory(false);
                var actualWorkingSetAfter = _GetWorkingSetBytes();
                var status = ScanStatus.Get(completed, diagnostics.Aborted, diagnostics.RootMissing, diagnostics.QueuedRetries);
                _logger.WriteInfo(
                    "[storage/scan] finish storage_id={0}, id={1}, trigger={2}, status={3}, duration_ms={4}, directories={5}, files_seen={6}, adds={7}, removes={8}, modifications={9}, enumeration_failures={10}, unhandled_exceptions={11}, queued_retries={12}, managed_bytes={13}, managed_delta_bytes={14}, working_set_bytes={15}, working_set_delta_bytes={16}",
                    UniqueId,
                    diagnostics.Id,
                    diagnostics.Trigger,
                    status,
                    duration.ElapsedMilliseconds,
                    diagnostics.Directories,
                    diagnostics.Files,
                    diagnostics.Adds,
                    diagnostics.Removes,
                    diagnostics.Modifications,
                    diagnostics.EnumerationFailures,
                    diagnostics.UnhandledExceptions,
                    diagnostics.QueuedRetries,
                    actualManagedBytesAfter,
                    actualManagedBytesAfter - actualManagedBytesBefore,
                    _LogBytes(actualWorkingSetAfter),
                    _LogByteDelta(actualWorkingSetBefore, actualWorkingSetAfter));
                _logger.WriteDebug("Building filesystem cache -- finally clause");
                // Clears the scanning flag whether the walk finished, aborted or threw.
                _OnScanningDiskChanged(false, null);
            }
        }

        /// <summary>
        /// Counts the retry on this pass and on its lineage and adds a rescan of the directory to
        /// _retrylist, which the worker moves back to the queue once it drains.
        /// </summary>
        private void _QueueScanRetry(bool updatestatus, string scandirpath, bool recurse, ScanDiagnostics parent)
        {
            parent.QueuedRetries++;
            Interlocked.Increment(ref parent.Lineage.OutstandingRetries);
            _retrylist.Add(() => _RetryScanDirectory(updatestatus, scandirpath, recurse, parent));
        }

        /// <summary>
        /// Rescans one directory in its parent's lineage. Start and finish lines follow the
        /// lineage's log budget, which decides between logging, a suppression warning, or silence.
        /// When a completed retry brings the outstanding count to zero, a lineage summary is logged
        /// from the accumulated totals.
        /// </summary>
        private void _RetryScanDirectory(bool updatestatus, string scandirpath, bool recurse, ScanDiagnostics parent)
        {
            var diagnostics = new ScanDiagnostics {
                Id = Interlocked.Increment(ref _nextscanid),
                Trigger = parent.Trigger,
                Lineage = parent.Lineage
            };
            var decision = diagnostics.Lineage.LogBudget.NextRetry();
            var retrySequence = diagnostics.Lineage.LogBudget.RetryCount;
            var duration = Stopwatch.StartNew();
            var completed = false;
            if (decision == ScanLogDecision.Log) {
                _logger.WriteInfo(
                    "[storage/scan] retry start storage_id={0}, id={1}, parent_id={2}, trigger={3}, lineage_retry_seq={4}, path={5}",
                    UniqueId,
                    diagnostics.Id,
                    parent.Id,
                    diagnostics.Trigger,
                    retrySequence,
                    scandirpath);
            } else if (decision == ScanLogDecision.Suppress) {
                _logger.WriteWarning(
                    "[storage/scan] suppressing further retry start/finish logs storage_id={0}, trigger={1}",
                    UniqueId,
                    diagnostics.Trigger);
            }
            try {
                _ScanTree(updatestatus, scandirpath, recurse, diagnostics);
                completed = true;
            } finally {
                duration.Stop();
                if (completed) {
                    diagnostics.Lineage.Accumulate(diagnostics);
                }
                var status = ScanStatus.Get(completed, diagnostics.Aborted, diagnostics.RootMissing, diagnostics.QueuedRetries);
                if (decision == ScanLogDecision.Log) {
                    _logger.WriteInfo(
                        "[storage/scan] retry finish storage_id={0}, id={1}, parent_id={2}, trigger={3}, lineage_retry_seq={4}, status={5}, duration_ms={6}, directories={7}, files_seen={8}, adds={9}, removes={10}, modifications={11}, enumeration_failures={12}, unhandled_exceptions={13}, queued_retries={14}, lineage_failures={15}",
                        UniqueId,
                        diagnostics.Id,
                        parent.Id,
                        diagnostics.Trigger,
                        retrySequence,
                        status,
                        duration.ElapsedMilliseconds,
                        diagnostics.Directories,
                        diagnostics.Files,
                        diagnostics.Adds,
                        diagnostics.Removes,
                        diagnostics.Modifications,
                        diagnostics.EnumerationFailures,
                        diagnostics.UnhandledExceptions,
                        diagnostics.QueuedRetries,
                        diagnostics.Lineage.LogBudget.FailureCount);
                }
                // A retry that throws is not counted down; the worker keeps the same item for
                // another attempt, which can still bring the count to zero later.
                if (completed && Interlocked.Decrement(ref diagnostics.Lineage.OutstandingRetries) == 0) {
                    var lineageDecision = diagnostics.Lineage.LogBudget.NextLineageFinish();
                    if (lineageDecision == ScanLogDecision.Log) {
                        _logger.WriteInfo(
                            "[storage/scan] lineage finish storage_id={0}, trigger={1}, lineage_finish_seq={2}, retries={3}, failures={4}, directories={5}, files_seen={6}, adds={7}, removes={8}, modifications={9}, enumeration_failures={10}, unhandled_exceptions={11}",
                            UniqueId,
                            diagnostics.Trigger,
                            diagnostics.Lineage.LogBudget.LineageFinishCount,
                            diagnostics.Lineage.LogBudget.RetryCount,
                            diagnostics.Lineage.LogBudget.FailureCount,
                            Interlocked.Read(ref diagnostics.Lineage.Directories),
                            Interlocked.Read(ref diagnostics.Lineage.Files),
                            Interlocked.Read(ref diagnostics.Lineage.Adds),
                            Interlocked.Read(ref diagnostics.Lineage.Removes),
                            Interlocked.Read(ref diagnostics.Lineage.Modifications),
                            Interlocked.Read(ref diagnostics.Lineage.EnumerationFailures),
                            Interlocked.Read(ref diagnostics.Lineage.UnhandledExceptions));
                    } else if (lineageDecision == ScanLogDecision.Suppress) {
                        _logger.WriteWarning(
                            "[storage/scan] suppressing further lineage finish logs storage_id={0}, trigger={1}",
                            UniqueId,
                            diagnostics.Trigger);
                    }
                }
            }
        }

        /// <summary>
        /// Failures draw on the lineage's budget, so a burst of failing directories writes a
        /// limited number of warnings, then a suppression notice when the budget returns Suppress.
        /// </summary>
        private void _LogScanFailure(ScanDiagnostics diagnostics, string operation, string path, Exception ex) {
            var decision = diagnostics.Lineage.LogBudget.NextFailure();
            if (decision == ScanLogDecision.Log) {
                _logger.WriteWarning(
                    "[storage/scan] failure id={0}, trigger={1}, operation={2}, path={3}, retry=true, error={4}",
                    diagnostics.Id,
                    diagnostics.Trigger,
                    operation,
                    path,
                    ex.Message);
            } else if (decision == ScanLogDecision.Suppress) {
                _logger.WriteWarning(
                    "[storage/scan] suppressing further failures storage_id={0}, trigger={1}",
                    UniqueId,
                    diagnostics.Trigger);
            }
        }

        /// <summary>
        /// True when the client is gone or the backend is disposed; marks the pass as aborted so
        /// its status and logs show it. Checked between steps throughout a scan so teardown stops
        /// work promptly.
        /// </summary>
        private bool _ShouldAbortScan(ScanDiagnostics diagnostics) {
            if (_client != null && !IsDisposed) {
                return false;
            }
            diagnostics.Aborted = true;
            return true;
        }

        /// <summary>
        /// Scans a directory tree, then refreshes each playlist the walk flagged in plfanout, once
        /// per tree rather than once per folder.
        /// </summary>
        private void _ScanTree(bool updatestatus, string scandirpath, bool recurse, ScanDiagnostics diagnostics)
        {
            var plfanout = new HashSet<Sooid>();
            _ScanDirectory(updatestatus, scandirpath, recurse, diagnostics, plfanout);
            _FirePlaylistFanOut(plfanout, diagnostics);
        }

        /// <summary>
        /// Recomputes each flagged playlist: an unreadable one is offered again as an add, one
        /// whose tracks no longer resolve to cached files on disk becomes a removal, and the rest
        /// get a modification carrying the new signature. Events fire only after every key is
        /// processed, so an abort midway reports none.
        /// </summary>
        private void _FirePlaylistFanOut(HashSet<Sooid> plfanout, ScanDiagnostics diagnostics)
        {
            if (plfanout.Count == 0) {
                return;
            }

            // anyone who contains one of the files listed in plfanout should have it's hash recalculated

            var remove = new List<Sooid>();
            var add = new HashSet<FileNode>();
            var modify = new HashSet<MediaFileModification>();

            foreach(Sooid plkey in plfanout)
            {
                if (_ShouldAbortScan(diagnostics)) {
                    return;
                }

                string path;
                // Non-string keys name Itunes playlists, which the cache holds under the
                // '<key>.m3u' form.
                if (!plkey.IsString)
                {
                    var guid = plkey;
                    path = guid.ToString() + ".m3u";
                }
                else
                {
                    path = _PathFromFileKey(LocationOnDisk, plkey);
                }

                FileNode fn = default;
                if (path == null || !_fscache.TryGetFile(path, out fn))
                    continue;

                if(fn.IsUnreadable)
                {
                    add.Add(fn);
                }
                else
                {
                    StorageUtils.PlaylistInfo pinfo = _GetPlaylistInfo(plkey);
                    if(pinfo != null)
                    {
                        var keys = _GetPlaylistKeys(pinfo);
                        // With no listed track left in the cache and on disk, the playlist is
                        // flagged unreadable and removed.
                        fn.IsUnreadable = keys.Count == 0;
                        if (!fn.IsUnreadable)
                        {
                            modify.Add(new MediaFileModification(plkey,
                                0, // XXX Not accurate, but we only care about the summary
                                _GetPlaylistSig(pinfo, keys)));
                        }
                        else {
                            _AddDelEvents(remove, plkey);
                        }
                    }
                }
            }

            if (_ShouldAbortScan(diagnostics)) {
                return;
            }

            if(remove.Count > 0) {
                // Removals go through the delayed queue; adds and modifications are reported at
                // once.
                _QueueMediaFilesRemoved(remove);
            }
            if(add.Count > 0) {
                _FireLazyMediaFilesAdded(add.ToList());
            }
            if(modify.Count > 0) {
                _FireMediaFilesModified(new MediaFileModificationGroup(modify));
            }
            diagnostics.Adds += add.Count;
            diagnostics.Removes += remove.Count;
            diagnostics.Modifications += modify.Count;
        }

        /// <summary>
        /// Compares one directory's listing with the cache and reports the differences. Every entry
        /// seen gets the current _scanseq, and cached entries left with an older value are treated
        /// as deleted. New subdirectories are always descended into, known ones only when recurse
        /// is set. Playlists touched by added or removed tracks are collected in plfanout for the
        /// caller.
        /// </summary>
        private void _ScanDirectory(bool updatestatus, string scandirpath, bool recurse, ScanDiagnostics diagnostics, HashSet<Sooid> plfanout)
        {
            if (_ShouldAbortScan(diagnostics)) {
                return;
            }
            diagnostics.Directories++;
            _logger.WriteDebug("_ScanDirectory1 {0} {1} {2}", recurse ? " -r" : "", scandirpath, updatestatus ? "(initial/force)" : "");

            // Buckets: new files, removed keys, changed files, new or reloadable playlists
            // (reported as lazy adds), and playlists whose signature changed (reported as
            // modifications).
            List<FileNode> addevents = new List<FileNode>();
            List<Sooid> remove = new List<Sooid>();
            List<MediaFileModification> modevents = new List<MediaFileModification>();
            HashSet<FileNode> modevents_passive = new HashSet<FileNode>();
            HashSet<MediaFileModification> modevents_loadsig = new HashSet<MediaFileModification>();
            if (_ShouldAbortScan(diagnostics)) {
                return;
            }

            // A missing root only sets RootMissing and returns with the cache untouched; a missing
            // subfolder known to the cache is removed with everything under it.
            if (!LongPathDirectory.Exists(scandirpath))
            {
                if (scandirpath == LocationOnDisk)
                {
                    _logger.WriteWarning("[storage] storage location '{0}' is available but does not exist!", scandirpath);
                    diagnostics.RootMissing = true;
                    return;
                }
                else
                {
                    if (_ShouldAbortScan(diagnostics)) {
                        return;
                    }
                    if (_fscache.ContainsDirectory(scandirpath))
                    {
                        _RemoveDirectory(scandirpath, remove);
                        diagnostics.Removes += remove.Count;
                        if(remove.Count > 0) {
                            _QueueMediaFilesRemoved(remove);
                        }
                    }
                    return;
                }
            }
            if (_ShouldAbortScan(diagnostics)) {
                return;
            }

            // Creates the cache entry for a directory seen for the first time, such as the root on
            // a first scan.
            if (!_fscache.TryGetDirectory(scandirpath, out var thisdir)) {
                thisdir = _fscache.AddEmptyDirectory(scandirpath);
            }

            // We need to check if the directory we're scanning is ignored so that we can pass this information down the recursive calls
            bool shouldIgnoreMediaDirectory = StorageUtils.ShouldIgnoreMediaDirectory(LocationOnDisk, _norm_ignore_patterns, IgnoreContains, scandirpath);
            List<string> recursedirs = new List<string>();
            if (_ShouldAbortScan(diagnostics)) {
                return;
            }
            IList<DirectoryEntry> fsentries = null;
            try {
                fsentries = FastDirectoryScanner.Scan(scandirpath);
            }
            catch(Exception ex) {
                // An enumeration error removes nothing: this pass returns before touching the
                // cache and the directory is retried later.
                diagnostics.EnumerationFailures++;
                _LogScanFailure(diagnostics, "enumerate", scandirpath, ex);
                _QueueScanRetry(updatestatus, scandirpath, recurse, diagnostics);
                return;
            }
            // A root with no entries triggers the empty-directory callback.
            if (fsentries == null || fsentries.Count == 0)
            {
                if (scandirpath == LocationOnDisk)
                {
                    _logger.WriteTrace("[storage] Apparently empty directory: {0}", scandirpath);
                    _emptydircb();
                }
            }

            // Unchanged playlists to re-evaluate after the deletion pass.
            List<Tuple<FileNode,StorageUtils.PlaylistInfo>> recheckplaylists = new List<Tuple<FileNode, StorageUtils.PlaylistInfo>>();
            // Files whose cached path differs byte-wise from the listed one; re-added after the
            // old node is removed.
            List<FileNode> considerheavyrecheck = new List<FileNode>();

            foreach (DirectoryEntry entry in fsentries)
            {
                if (_ShouldAbortScan(diagnostics)) {
                    _logger.WriteDebug("XXX 7 noclient={0} isdisposed={1}", _client == null, IsDisposed);
                    return;
                }

                if (entry.IsDirectory)
                {
                    // Directories are tested with a trailing separator appended. A skipped folder
                    // gets no stamp, so a cached copy of it is removed in the subdirectory pass
                    // below.
                    if (StorageUtils.ShouldIgnorePath(LocationOnDisk, _norm_ignore_patterns, entry.FullPath + Path.DirectorySeparatorChar))
                    {
                        _logger.WriteDebug("scandirectory, ignoring directory path: {0}", entry.FullPath);
                        continue;
                    }

                    // A folder new to the cache is recursed into even on a non-recursive watcher
                    // scan.
                    bool recursedir = recurse;
                    if (_ShouldAbortScan(diagnostics)) {
                        return;
                    }
                    if (!_fscache.TryGetDirectory(entry.FullPath, out var dir))
                    {
                        /* original directories never hit the modification checker this way */
                        dir = _fscache.AddEmptyDirectory(entry.FullPath);
                        recursedir = true;
                    }
                    // Marks the folder as present so the subdirectory pass keeps it.
                    dir.Seq = _scanseq;
                    if(recursedir) {
                        recursedirs.Add(entry.FullPath);
                    }
                }
                else
                {
                    diagnostics.Files++;
                    // Only initial and forced scans report progress, at most once per half second.
                    if (updatestatus)
                    {
                        _scanned_file_count++;
                        var now = DateTime.UtcNow;
                        var tdiff = now - _last_onscanningdisk;
                        if (tdiff.TotalSeconds > 0.5)
                        {
                            _OnScanningDiskChanged(true, _scanned_file_count);
                            _last_onscanningdisk = now;
                        }
                    }
                    // Ignored files get no stamp, so a cached file that now matches a pattern is
                    // dropped from the cache below and reported removed.
                    if (shouldIgnoreMediaDirectory || StorageUtils.ShouldIgnorePath(LocationOnDisk, _norm_ignore_patterns, entry.FullPath))
                        continue;

                    // The Itunes XML import is queued as its own work item and runs after this
                    // scan finishes, since the worker runs one item at a time. The XML also
                    // continues below as a cached file so its deletion can be noticed.
                    if (StorageUtils.IsItunesXmlFile(entry.FullPath))
                    {
                        _logger.WriteTrace("found itunes file: {0}", entry.FullPath);
                        if (_ShouldAbortScan(diagnostics)) {
                            return;
                        }
                        var itunescopy = entry;
                        _EnqueueWork(() => _ScanItunesFile(itunescopy.FullPath, LocationOnDisk));
                    }

                    // Anything that is not media, playlist or Itunes XML is skipped without a
                    // stamp.
                    if (!StorageUtils.IsMediaFile(entry.FullPath, false) && !StorageUtils.IsPlaylistFile(entry.FullPath) && !StorageUtils.IsItunesXmlFile(entry.FullPath))
                        continue;

                    if (_ShouldAbortScan(diagnostics)) {
                        return;
                    }

                    bool isplaylist = StorageUtils.IsPlaylistFile(entry.FullPath);
                    StorageUtils.PlaylistInfo pinfo = null;
                    long sig = 0;

                    // A playlist's signature comes from its parsed, resolvable track list, so its
                    // contents rather than its file time decide whether it changed; other files
                    // compare by last-write ticks.
                    if(isplaylist)
                    {
                        Stopwatch swtimer = new Stopwatch();
                        swtimer.Start();
                        if (_playlist_trace)
                            _logger.WriteTrace("extracting playlist, scandir: " + entry.FullPath);
                        try
                        {
                            pinfo = StorageUtils.GetPlaylistInfo(entry.FullPath, null, false);
                        }
                        catch(Exception ex)
                        {
                            _logger.WriteWarning("getting playlist info, ex: {0}", ex);
                        }
                        swtimer.Stop();
                        // An unparseable playlist is skipped without a stamp, so a cached copy of
                        // it is removed below.
                        if (pinfo == null)
                        {
                            if (_playlist_trace)
                                _logger.WriteTrace("null playlist info for path: {0}", entry.FullPath);
                            continue;
                        }
                        sig = _GetPlaylistSig(pinfo);
                    }
                    else
                    {
                        sig = entry.LastWriteTimeUtc;
                    }

                    FileNode fn = default;
                    // New files go to addevents; new playlists go to modevents_passive, which is
                    // later reported as lazy adds.
                    if (!thisdir.TryGetFile(entry.FullPath, out fn) )
                    {
                        if(!isplaylist)
                        {
                            _AddFile(entry.FullPath, entry.CreationTimeUtc, sig, _scanseq, addevents);
                        }
                        else
                        {
                            _AddFile(entry.FullPath, entry.CreationTimeUtc, sig, _scanseq, modevents_passive, pinfo);
                        }
                    }
                    else
                    {
                        if (!isplaylist)
                        {
                            /* check modification times of existing files */
                            bool croundmod = ((fn.CreationTime % TimeSpan.TicksPerSecond == 0) || (entry.CreationTimeUtc % TimeSpan.TicksPerSecond == 0));
                            bool mroundmod = ((fn.ModificationTime % TimeSpan.TicksPerSecond == 0) || (entry.LastWriteTimeUtc % TimeSpan.TicksPerSecond == 0));
                            long cmpctouc = croundmod ? fn.CreationTime / TimeSpan.TicksPerSecond : fn.CreationTime;
                            long cmpctnuc = croundmod ? entry.CreationTimeUtc / TimeSpan.TicksPerSecond : entry.CreationTimeUtc;
                            long cmpmtouc = mroundmod ? fn.ModificationTime / TimeSpan.TicksPerSecond : fn.ModificationTime;
                            long cmpmtnuc = mroundmod ? entry.LastWriteTimeUtc / TimeSpan.TicksPerSecond : entry.LastWriteTimeUtc;

                            // Both pairs are then tested for a ten-second step, including a pair
                            // left in ticks. Example: stored 12345600000000 ticks becomes 1234560
                            // seconds, which ends in 0, so it and the listed value are both
                            // divided by 10 again.
                            if (croundmod || mroundmod)
                            {
                                bool oldccz = ((cmpctouc % 10) == 0) || ((cmpctnuc % 10) == 0);
                                bool oldmcz = ((cmpmtouc % 10) == 0) || ((cmpmtnuc % 10) == 0);

                                if (oldccz)
                                    cmpctouc = cmpctouc / 10;
                                if (oldccz)
                                    cmpctnuc = cmpctnuc / 10;
                                if (oldmcz)
                                    cmpmtouc = cmpmtouc / 10;
                                if(oldmcz)
                                    cmpmtnuc = cmpmtnuc / 10;
                            }

                            _logger.WriteDebug("check for modified file, cround: {0}, mround: {1}, path: {2} path matches? {3}",
                                croundmod, mroundmod, entry.FullPath, fn.Path == entry.FullPath);
                            _logger.WriteDebug("old ctime: {0}, old mtime: {1}", cmpctouc, cmpmtouc);
                            _logger.WriteDebug("new ctime: {0}, new mtime: {1}", cmpctnuc, cmpmtnuc);

                            if (fn.Path != entry.FullPath)
                            {
                                // this is a corner case for case sensitive file systems where the path, when ignoring case, already exists
                                // The paths (seems to be) the same, but the bytes aren't, I've seen this in the wild, but I can reproduce it on
                                // macOS with by creating a path with non-precomposed unicode normalization form d, and renaming it to precomposed form c
                                // (note, it does not seem to happen on ext4 in the same scenario)
                                // The trigger addfile() doesn't handle overwriting a node with a matching path
                                _logger.WriteDebug("add file to path mismatch list, saved path and file path have different bytes but the same normalization form D representation");
                                _logger.WriteDebug("entry fullpath bytes: {0}", Utils.ToXxd(Encoding.UTF8.GetBytes(entry.FullPath)));
                                _logger.WriteDebug("saved filenode bytes: {0}", Utils.ToXxd(Encoding.UTF8.GetBytes(fn.Path)));
                                // The old node stays unstamped and is removed in the deletion
                                // pass; this replacement is added under the listed path after
                                // that.
                                considerheavyrecheck.Add(new FileNode(_fscache, entry.FullPath, entry.CreationTimeUtc, sig){Seq = _scanseq});
                            }
                            else if (cmpctouc != cmpctnuc || cmpmtouc != cmpmtnuc)
                            {
                                _logger.WriteDebug("mod file: {0}", fn.Path);
                                fn.CreationTime = entry.CreationTimeUtc;
                                fn.ModificationTime = entry.LastWriteTimeUtc;
                                _ModifyFile(fn, _scanseq, modevents, addevents, remove, ignorestateonly: false);
                            }
                            else if (fn.IsUnreadable)
                            {
                                _logger.WriteDebug("adding skipped file: {0}", fn.Path);
                                _ModifyFile(fn, _scanseq, modevents, addevents, remove, ignorestateonly: false);
                            }
                            else
                            {
                                fn.Seq = _scanseq;
                            }
                        }
                        else
                        {
                            // For playlists ModificationTime holds the content signature, not a
                            // file time.
                            if (fn.ModificationTime != sig)
                            {
                                if (_playlist_trace)
                                    _logger.WriteTrace("modified playlist file: {0}", fn.Path);

                                fn.ModificationTime = sig;
                                _ModifyFile(fn, _scanseq, modevents_loadsig, modevents_passive, remove, pinfo, false);
                            }
                            else
                            {
                                if (_playlist_trace)
                                    _logger.WriteTrace("added playlist file: {0}", fn.Path);

                                // Rechecked after deletions, since whether a playlist is ignored
                                // depends on which files the cache holds.
                                recheckplaylists.Add(Tuple.Create(fn, pinfo));
                                fn.Seq = _scanseq;
                            }
                        }
                    }
                }
            }

            {
                // Deletion pass over a copy of the cached files, because _RemoveFile edits the
                // directory's file list.
                foreach (var fn in thisdir.Files.ToList())
                {
                    if (_ShouldAbortScan(diagnostics)) {
                        _logger.WriteDebug("XXX 8 noclient={0} isdisposed={1}", _client == null, IsDisposed);
                        return;
                    }
                    _logger.WriteDebug("check for file deletion, path: {0}, fn.seq: {1}, scanseq: {2}", fn.Path, fn.Seq, _scanseq);
                    if (fn.Seq != _scanseq)
                    {
                        _RemoveFile(fn.Path, remove);

                        // Losing an Itunes XML queues the release of the playlists it supplied.
                        if (StorageUtils.IsItunesXmlFile(fn.Path))
                        {
                            Log.WriteTrace("itunes xml file deleted: " + fn.Path);
                            _EnqueueWork(() => _FreeItunesCache(fn.Path));
                        }
                    }
                }

                // Runs after the deletion pass has removed the old node with the mismatched path.
                foreach (var fn in considerheavyrecheck)
                {
                    _logger.WriteDebug("add file from path changed list, path: {0}, fn.seq: {1}, scanseq: {2}", fn.Path, fn.Seq, _scanseq);
                    _AddFile(fn.Path, fn.CreationTime, fn.ModificationTime, _scanseq, addevents);
                }

                // With ignorestateonly set, an unchanged playlist yields no modification, only a
                // removal if it is now ignored or an add if it was unreadable.
                foreach (var plf in recheckplaylists)
                {
                    if (_playlist_trace)
                        _logger.WriteTrace("re-check existing playlist in directory, path: {0}", plf.Item1.Path);
                    _ModifyFile(plf.Item1, _scanseq, modevents_loadsig, modevents_passive, remove, plf.Item2, true);
                }

                foreach (var fn in new List<DirectoryNode>(thisdir.Subdirectories)) {
                    if (_ShouldAbortScan(diagnostics)) {
                        _logger.WriteDebug("XXX 9 noclient={0} isdisposed={1}", _client == null, IsDisposed);
                        return;
                    }

                    // Subfolders not stamped in this listing have vanished or are now ignored;
                    // their subtrees are removed.
                    if (fn.Seq != _scanseq)
                        _RemoveDirectory(fn.Path, remove);
                }
                // The stamp advances before recursion so each child directory uses its own value.
                _scanseq++;

                if (_ShouldAbortScan(diagnostics)) {
                    return;
                }

                // descend into the new folders
                foreach (string recursedir in recursedirs) {
                    if (_ShouldAbortScan(diagnostics)) {
                        _logger.WriteDebug("XXX 10 noclient={0} isdisposed={1}", _client == null, IsDisposed);
                        return;
                    }
                    // A child that throws is counted, logged and retried on its own while its
                    // siblings continue.
                    try {
                        _ScanDirectory(updatestatus, recursedir, true, diagnostics, plfanout);
                    } catch(Exception ex) {
                        diagnostics.UnhandledExceptions++;
                        _LogScanFailure(diagnostics, "recurse", recursedir, ex);
                        _QueueScanRetry(updatestatus, recursedir, true, diagnostics);
                    }
                }

                // Playlists listing a newly added track are flagged for a signature refresh; a
                // playlist no longer in the cache is reported removed and unlinked from the track.
                if (addevents.Count > 0)
                {
                    // prep the playlist regeneration list
                    foreach (var de in addevents)
                    {
                        if (_ShouldAbortScan(diagnostics)) {
                            return;
                        }
                        if (_track_to_playlists.TryGetValue(de.Path, out var playlists))
                        {
                            foreach (var playlist in playlists.ToList())
                            {
                                string path;
                                if (!playlist.IsString)
                                {
                                    var guid = playlist;
                                    path = guid.ToString() + ".m3u";
                                }
                                else
                                {
                                    path = _PathFromFileKey(LocationOnDisk, playlist);
                                }

                                FileNode fn0 = default;
                                if (path == null || !_fscache.TryGetFile(path, out fn0))
                                {
                                    _AddDelEvents(remove, playlist);
                                    playlists.Remove(playlist);
                                }
                                else
                                {
                                    plfanout.Add(playlist);
                                }
                            }
                        }
                    }
                }

                // The same for removed tracks. Playlist removals appended inside the loop are not
                // revisited, because it walks a snapshot.
                if (remove.Count > 0)
                {
                    // convert all the removed fsobjs into playlistids
                    foreach (Sooid removed in remove.ToList())
                    {
                        if (_ShouldAbortScan(diagnostics)) {
                            return;
                        }
                        // Resolves the removed key back to the path the reverse index is keyed by.
                        string path = GetLocalPathSync(removed);
                        if (path != null && _track_to_playlists.TryGetValue(path, out var playlists))
                        {
                            foreach (Sooid playlist in playlists.ToList())
                            {
                                string path2;
                                if (!playlist.IsString)
                                {
                                    System.Sooid plguid = playlist;
                                    path2 = plguid.ToString() + ".m3u";
                                }
                                else
                                {
                                    path2 = _PathFromFileKey(LocationOnDisk, playlist);
                                }

                                FileNode fn0 = default;
                                if (path2 == null || !_fscache.TryGetFile(path2, out fn0))
                                {
                                    _AddDelEvents(remove, playlist);
                                    playlists.Remove(playlist);
                                }
                                else
                                {
                                    // to ensure these stay around, add it to the fanout list.
                                    plfanout.Add(playlist);
                                }
                            }
                        }
                    }
                }

                if (_ShouldAbortScan(diagnostics)) {
                    return;
                }

                // Removals wait in the delayed queue; the other buckets are reported now, in this
                // order.
                if (remove.Count > 0)
                    _QueueMediaFilesRemoved(remove);
                if (addevents.Count > 0)
                    _FireLazyMediaFilesAdded(addevents);
                if (modevents.Count > 0)
                    _FireMediaFilesModified(new MediaFileModificationGroup(modevents));
                if (modevents_passive.Count > 0)
                    _FireLazyMediaFilesAdded(modevents_passive.ToList());
                if (modevents_loadsig.Count > 0)
                    _FireMediaFilesModified(new MediaFileModificationGroup(modevents_loadsig));
                // Passive playlist adds count as adds and signature changes as modifications.
                diagnostics.Adds += addevents.Count + modevents_passive.Count;
                diagnostics.Removes += remove.Count;
                diagnostics.Modifications += modevents.Count + modevents_loadsig.Count;

                 _logger.WriteDebug("_ScanDirectory2 {0} {1} {2}", recurse ? " -r" : "", scandirpath, updatestatus ? "(initial/force)" : "");
            }
        }

        /// <summary>
        /// Releases the playlists supplied by a deleted Itunes XML: their '&lt;key&gt;.m3u' cache
        /// nodes are removed and their keys reported removed at once, not through the delayed
        /// queue. Skipped after disposal, for XML paths in the ignored set, or when Itunes import
        /// is off.
        /// </summary>
        private void _FreeItunesCache(string filepath)
        {
            _logger.WriteTrace("_FreeItunesCache start, xml file path: {0}", filepath);

            if(IsDisposed) {
                return;
            }
            if(_ignoreditunesfiles.Contains(filepath)) {
                return;
            }
            if(IgnoreItunes) {
                return;
            }

            if(_itunes != null)
            {
                _itunes.FreeItunesCache(filepath, out List<Sooid> remove);

                if (remove.Count > 0)
                {
                    {
                        Log.WriteTrace("_FreeItunesCache deleted playlists count (some may not be visible): " + remove.Count);
                        foreach (Sooid pid in remove)
                        {
                            string path = pid.ToString() + ".m3u";
                            FileNode fn0 = default;
                            if (_fscache.TryGetFile(path, out fn0)) {
                                Log.WriteTrace("_FreeItunesCache fscache path exist " + path + ", removing it");
                                _fscache.RemoveFile(path);
                            } else {
                                Log.WriteTrace("_FreeItunesCache fscache path doesnt exist " + path);
                            }
                        }
                    }

                    _FireMediaFilesRemoved(remove);
                }
            }

            _logger.WriteTrace("_FreeItunesCache end, xml file path: {0}", filepath);
        }

        /// <summary>
        /// Imports an Itunes XML: playlists gone from it are unlinked and dropped from the cache,
        /// new ones are cached under '&lt;key&gt;.m3u' and announced lazily, and ones whose
        /// signature changed are reported modified, or removed when none of their tracks resolves
        /// any more.
        /// </summary>
        private void _ScanItunesFile(string filepath, string basedir)
        {
            _logger.WriteTrace("_ScanItunesFile start, path: {0}", filepath);
            if(IsDisposed) {
                return;
            }
            if(_ignoreditunesfiles.Contains(filepath)) {
                return;
            }
            if(IgnoreItunes) {
                return;
            }

            if(_itunes != null)
            {
                List<Sooid> addplaylists = new List<Sooid>();
                _itunes.ScanITunesLibrary(filepath, basedir, out var updatefiles, out var remove);
                // Iterates a snapshot because later steps append to remove.
                foreach(Sooid kid in remove.ToList())
                {
                    Sooid pid = kid;
                    string path = pid + ".m3u";
                    // Path.Combine with a single argument returns it unchanged.
                    path = Path.Combine(path);
                    _RemovePlaylistFile(kid, remove);
                    _fscache.RemoveFile(path);
                }

                MediaFileModificationGroup update = new MediaFileModificationGroup();
                foreach (Tuple<Sooid, StorageUtils.PlaylistInfo> tup in updatefiles.ToList())
                {
                    _UpdatePlaylistFile(tup.Item1, tup.Item2);

                    string path = tup.Item1.ToString() + ".m3u";
                    var keys = _GetPlaylistKeys(tup.Item2);
                    var sig = _GetPlaylistSig(tup.Item2, keys);

                    FileNode fn0 = default;
                    if (!_fscache.TryGetFile(path, out fn0))
                    {
                        // New playlist node with creation time 0 and the signature as its
                        // modification time.
                        FileNode fn = new FileNode(_fscache, path, 0, sig);
                        _fscache.AddFile(fn);
                        addplaylists.Add(tup.Item1);
                    }
                    else if (fn0.IsUnreadable && keys.Count != 0)
                    {
                        // A playlist that was empty and now has tracks is announced as an add
                        // rather than a modification.
                        fn0.ModificationTime = sig;
                        addplaylists.Add(tup.Item1);
                    }
                    else if (fn0.ModificationTime != sig)
                    {
                        fn0.ModificationTime = sig;
                        fn0.IsUnreadable = keys.Count == 0;
                        if (!fn0.IsUnreadable)
                        {
                            update.Add(new MediaFileModification(tup.Item1, 0, sig));
                        }
                        else
                        {
                            // A changed playlist left with no resolvable tracks becomes a removal.
                            remove.Add(tup.Item1);
                        }
                    }
                }

                if (addplaylists.Count > 0)
                {
                    // Playlist media files are built only when the client evaluates the lazy
                    // group; keys that produce null are dropped then.
                    _FireMediaFilesAdded(new LazyMediaFileGroup(delegate() {
                        return new MediaFileGroup(addplaylists.Select(key => _GetPlaylistMediaFile(key)).Where(x => x != null).ToList());
                    }, addplaylists.Count));
                }
                if (update.Count > 0)
                    _FireMediaFilesModified(update);
                if (remove.Count > 0)
                    _FireMediaFilesRemoved(remove);
            }

            _logger.WriteTrace("_ScanItunesFile end, path: {0}", filepath);
        }

        /// <summary>
        /// partitions the mediafiles so we dont hit the DB with a huge ass query
        /// </summary>
        private void _FireLazyMediaFilesAdded(List<FileNode> dir_files)
        {
            _logger.WriteDebug("_FireLazyMediaFilesAdded ({0} files in dir)", dir_files.Count);
            if (IsDisposed) {
                return;
            }
            int i = 0;
            // Groups of 30, so 65 nodes give 30, 30 and 5. Each group loads its files, refreshing
            // stat times first, only when evaluated; the count sent with it is its number of audio
            // files.
            foreach (List<FileNode> nodes in dir_files.Partition(30)) {

                foreach (FileNode node in nodes)
                {
                    _logger.WriteDebug("Dispatching Added (partition{0}): {1}", i, node.Path);
                }
    
                i++;

                if (IsDisposed) {
                    return;
                }

                _FireMediaFilesAdded(
                    new LazyMediaFileGroup(delegate() {
                        // A load failure is logged with its stack trace and rethrown to whoever
                        // evaluates the group.
                        try {
                            return _GetMediaFileGroup(nodes, true);
                        } catch(Exception e) {
                            _logger.WriteError("[directory] exception while getting media file group: " + e.StackTrace);
                            throw;
                        }
                    },
                    nodes.Count(x => StorageUtils.IsAudioFile(x.Path))
                )); // we add up the audio files to update indexing count
            }
        }

        /// <summary>
        /// Adds the node unless it is an Itunes XML, which is tracked in the cache but not reported
        /// as media.
        /// </summary>
        private void _AddAddEvents(ICollection<FileNode> addevents, FileNode fn)
        {
            if (IsDisposed) {
                return;
            }
            if (!StorageUtils.IsItunesXmlFile(fn.Path))
                addevents.Add(fn);
        }

        /// <summary>
        /// Adds the key unless it resolves to an Itunes XML path; a key that does not resolve at
        /// all is still added.
        /// </summary>
        private void _AddDelEvents(List<Sooid> delevents, Sooid key)
        {
            if (IsDisposed) {
                return;
            }

            string path;

            if (!key.IsString)
            {
                Sooid guid = key;
                path = guid.ToString() + ".m3u";
            }
            else
            {
                path = _PathFromFileKey(LocationOnDisk, key);
            }

            if (path == null || !StorageUtils.IsItunesXmlFile(path))
                delevents.Add(key);
        }

        /// <summary>
        /// Same rule as _AddDelEvents, applied to a modification's key.
        /// </summary>
        private void _AddModEvents(ICollection<MediaFileModification> modevents, MediaFileModification mfm)
        {
            if (IsDisposed) {
                return;
            }

            Sooid key = mfm.Key;
            string path;

            if (!key.IsString)
            {
                key = mfm.Key;
                path = key.ToString() + ".m3u";
            }
            else
            {
                path = _PathFromFileKey(LocationOnDisk, mfm.Key);
            }

            if (path == null || !StorageUtils.IsItunesXmlFile(path))
                modevents.Add(mfm);
        }

        /// <summary>
        /// Creates a cache node and, unless it is a flagged playlist, an add event. Missing times,
        /// null or 0, are read from disk for non-playlists; playlists keep the values passed in.
        /// </summary>
        private void _AddFile(string path, long? creationtime, long? modificationtime, int sseq, ICollection<FileNode> addevents, StorageUtils.PlaylistInfo pinfo = null)
        {
            if (IsDisposed) {
                return;
            }

            long cdt = creationtime.HasValue ? creationtime.Value : 0;
            long mdt = modificationtime.HasValue ? modificationtime.Value : 0;

            if (cdt == 0 || mdt == 0)
            {
                if (!StorageUtils.IsPlaylistFile(path))
                    LongPathFileInfo.GetStatTicks(path, out cdt, out mdt);
            }

            var fn = new FileNode(_fscache, path, cdt, mdt) { Seq = sseq };
            // For a playlist the link maps are updated, and the node is flagged unreadable when
            // the playlist should be ignored.
            if (StorageUtils.IsPlaylistFile(path))
            {
                fn.IsUnreadable = _UpdatePlaylistFile(_MakeFileKey(LocationOnDisk, path), pinfo);
            }

            // The node is cached even when flagged, so later scans see it as known and can retry
            // it.
            _fscache.AddFile(fn);
            if (fn.IsUnreadable)
                return;

            _AddAddEvents(addevents, fn);
        }

        /// <summary>
        /// Removes a directory's files, then its subfolders depth-first, then the directory itself
        /// from the cache. An abort midway leaves the remaining entries cached.
        /// </summary>
        private void _RemoveDirectory(string path, List<Sooid> delevents)
        {
            if (IsDisposed) {
                return;
            }

            var dir = _fscache.GetDirectory(path);
            foreach (var file in new List<FileNode>(dir.Files))
            {
                if (_client == null || IsDisposed) {
                    _logger.WriteDebug("XXX 11 noclient={0} isdisposed={1}", _client == null, IsDisposed);
                    return;
                }
                _RemoveFile(file.Path, delevents);
            }

            foreach (DirectoryNode subdir in new List<DirectoryNode>(dir.Subdirectories))
            {
                if (_client == null || IsDisposed) {
                    _logger.WriteDebug("XXX 12 noclient={0} isdisposed={1}", _client == null, IsDisposed);
                    return;
                }
                _RemoveDirectory(subdir.Path, delevents);
            }

            if (IsDisposed) {
                return;
            }
            
            _fscache.RemoveDirectory(path);
        }

        private void _RemovePlaylistFile(Sooid key, List<Sooid> delevents)
        {
            // The track-to-playlist links are dropped, and the playlist's own track set is
            // forgotten.
            if (_playlist_to_tracks.TryGetValue(key, out var tracks))
            {
                // don't modify tracks
                foreach (string track in tracks)
                {
                    if (_track_to_playlists.TryGetValue(track, out var playlists))
                        playlists.Remove(key);
                }
                _playlist_to_tracks.Remove(key);
            }
        }

        /// <summary>
        /// Playlist links are dropped even when the scan is aborting; the cache removal and the
        /// removal event follow only with a live client.
        /// </summary>
        private void _RemoveFile(string path, List<Sooid> delevents)
        {
            if (StorageUtils.IsPlaylistFile(path))
            {
                _RemovePlaylistFile(_MakeFileKey(LocationOnDisk, path), delevents);
            }
            if (_client == null || IsDisposed) {
                _logger.WriteDebug("XXX 13 noclient={0} isdisposed={1}", _client == null, IsDisposed);
                return;
            }
            _fscache.RemoveFile(path);
            _AddDelEvents(delevents, _MakeFileKey(LocationOnDisk, path));
        }

        /// <summary>
        /// Brings both link maps in line with the playlist's current tracks and returns true when
        /// it should be ignored, which callers store as IsUnreadable. Example: stored tracks {a, b}
        /// and new tracks {b, c} add this key to c's set and take it out of a's.
        /// </summary>
        private bool _UpdatePlaylistFile(Sooid key, StorageUtils.PlaylistInfo pinfo)
        {
            // For a first-seen playlist tracks stays the empty set, so every listed track counts
            // as added.
            if (!_playlist_to_tracks.TryGetValue(key, out var tracks))
            {
                tracks = new HashSet<string>();
                _playlist_to_tracks[key] = new HashSet<string>(pinfo.Tracks);
            }

            IEnumerable<string> tracksToAdded = pinfo.Tracks.Except(tracks);
            IEnumerable<string> tracksToRemove = tracks.Except(pinfo.Tracks);


            foreach (string it in tracksToAdded)
            {
                HashSet<Sooid> playlists;
                if (_track_to_playlists.TryGetValue(it, out playlists))
                {
                    playlists.Add(key);
                }
                else
                {
                    playlists = new HashSet<Sooid>();
                    playlists.Add(key);
                    _track_to_playlists[it] = playlists;
                }
            }

            foreach(string it in tracksToRemove) {
                if(_track_to_playlists.TryGetValue(it, out var playlists)) {
                    playlists.Remove(key);
                }
            }
            _playlist_to_tracks[key] = new HashSet<string>(pinfo.Tracks);

            string path;
            if (!key.IsString)
            {
                Sooid pid = key;
                path = pid.ToString() + ".m3u";
            }
            else
            {
                path = _PathFromFileKey(LocationOnDisk, key);
            }

            // A key that does not resolve to a path counts as ignored.
            if (path == null || _ShouldIgnorePlaylist(path, pinfo))
                return true;

            return false;
        }

        /// <summary>
        /// Records a change to an existing node. Playlists refresh their link maps first; one that
        /// should now be ignored gets a removal event if it was readable and is then flagged
        /// unreadable. Otherwise the node is stamped, an unreadable one is offered again as an add,
        /// and a readable one yields a modification unless ignorestateonly is set.
        /// </summary>
        private void _ModifyFile(FileNode fn, int sseq, ICollection<MediaFileModification> modevents, ICollection<FileNode> addevents, List<Sooid> delevents, StorageUtils.PlaylistInfo pinfo = null, bool ignorestateonly = false)
        {
            if (_client == null || IsDisposed)
                return;

            bool isplaylist = StorageUtils.IsPlaylistFile(fn.Path);

            /* we should always update the playlist, because we don't sufficiently track that */
            if (isplaylist && _UpdatePlaylistFile(_MakeFileKey(LocationOnDisk, fn.Path), pinfo))
            {
                if (!fn.IsUnreadable)
                {
                    _AddDelEvents(delevents, _MakeFileKey(LocationOnDisk, fn.Path));
                }

                fn.IsUnreadable = true; /* we need to pretend it has been flagged, until we can really handle flag updates */
                return;
            }

            _logger.WriteDebug("_ModifyFile: {0}", fn.Path);
            if (fn != null)
            {
                fn.Seq = sseq;
                if(fn.IsUnreadable)
                {
                    // Previously added as an unreadable playlist, should finally be loadable now
                    _AddAddEvents(addevents, fn);
                    return;
                }

                // Playlist modifications carry creation time 0, since their ModificationTime is a
                // content signature.
                if( !ignorestateonly)
                    _AddModEvents(modevents, new MediaFileModification(_MakeFileKey(LocationOnDisk, fn.Path), isplaylist ? 0 : fn.CreationTime, fn.ModificationTime));
            }
        }

        /// <summary>
        /// Raises IsScanningDiskChanged only when the flag or count differs from the stored values,
        /// and not after disposal.
        /// </summary>
        private void _OnScanningDiskChanged(bool scanning, int? scanned_file_count)
        {
            _logger.WriteDebug("OnScanningDiskChanged1, scanning: {0}, scanned_file_count: {1}, IsDisposed: {2}, IsScanningDisk: {3}, ScannedFileCount: {4}",
                scanning, scanned_file_count, IsDisposed, IsScanningDisk, ScannedFileCount);

            if (IsDisposed)
                return;
                        

            if (IsScanningDisk == scanning && scanned_file_count == ScannedFileCount)
                return;

            IsScanningDisk = scanning;
            ScannedFileCount = scanned_file_count;
            
            _logger.WriteDebug("OnScanningDiskChanged2, scanning: {0}, scanned_file_count: {1}, IsDisposed: {2}, IsScanningDisk: {3}, ScannedFileCount: {4}",
                scanning, scanned_file_count, IsDisposed, IsScanningDisk, ScannedFileCount);
            
            IsScanningDiskChanged?.Invoke(this, scanning, scanned_file_count);
        }

        protected void _FireMediaFilesAdded(LazyMediaFileGroup files)
        {
            if (_client != null)
                _client.FireMediaFilesAdded(files);
        }

        /// <summary>
        /// The forceloadstorage command-line switch suppresses every removal report.
        /// </summary>
        protected void _FireMediaFilesRemoved(List<Sooid> filekeys)
        {
            if (CommandLine.Get("forceloadstorage") != null)
                return;  // hack hack hack

            if (_client != null)
            {
                _client.FireMediaFilesRemoved(filekeys);
            }
        }

        protected void _FireMediaFilesModified(MediaFileModificationGroup files)
        {
            if (_client != null)
                _client.FireMediaFilesModified(files);
        }

        /// <summary>
        /// Each batch becomes due 500 ms after queuing; _SpinRemoveQueue reports due batches and
        /// schedules the rest.
        /// </summary>
        private void _QueueMediaFilesRemoved(List<Sooid> filekeys)
        {
            lock (_removequeue)
            {
                var tuple = Tuple.Create(DateTime.Now + _removedelay, filekeys);
                _removequeue.Add(tuple);
            }
            _SpinRemoveQueue();
        }

        /// <summary>
        /// Takes due batches off the head of the queue under its lock, arms a one-shot timer for
        /// the next deadline if none is set, and reports the taken batches outside the lock.
        /// Entries are appended with the same delay, so in queuing order the head is the next to
        /// come due.
        /// </summary>
        private void _SpinRemoveQueue()
        {
            List<List<Sooid>> todelete = new List<List<Sooid>>();

            lock (_removequeue)
            {
                while (true)
                {
                    if (_removequeue.Count == 0)
                    {
                        if (_removetimer != null)
                        {
                            _removetimer.Dispose();
                            _removetimer = null;
                        }
                        break;
                    }

                    var next = _removequeue[0];
                    if (next.Item1 > DateTime.Now)
                        break;

                    todelete.Add(next.Item2);
                    _removequeue.RemoveAt(0);
                }

                if (_removequeue.Count > 0 && _removetimer == null)
                {
                    // The due time is rounded up to whole milliseconds and floored at 0; a period
                    // of -1 makes the timer fire once.
                    _removetimer = new Timer(_ =>
                    {
                        if (_removetimer != null)
                        {
                            _removetimer.Dispose();
                            _removetimer = null;
                        }
                        _SpinRemoveQueue();
                    }, null, Math.Max((int)Math.Ceiling((_removequeue[0].Item1 - DateTime.Now).TotalMilliseconds), 0), -1);
                }
            }

            // After disposal the timer is released and the batches just taken are not reported.
            if (IsDisposed) {
                if (_removetimer != null)
                {
                    _removetimer.Dispose();
                    _removetimer = null;
                }
                return;
            }

            foreach (List<Sooid> remove in todelete)
                _FireMediaFilesRemoved(remove);
        }

        /// <summary>
        /// UNC paths are folders; removable and network drives count as removable; CD-ROM drives as
        /// optical. A path on a fixed or other drive that is not the drive root, such as D:\Music,
        /// becomes a folder, while D:\ stays a permanent drive. Any failure becomes
        /// InvalidPathException.
        /// </summary>
        private static StorageBackendType _GetBackendType(string basedir)
        {
            if (CommandLine.Get("forceloadstorage") != null)
                return StorageBackendType.PermanentDrive;

            try
            {
                StorageBackendType type = StorageBackendType.PermanentDrive;
                if (basedir.StartsWith("\\\\", StringComparison.Ordinal))
                    return StorageBackendType.Folder;

                var drive = new DriveInfo(Path.GetPathRoot(basedir));
                switch (drive.DriveType)
                {
                    case DriveType.Removable:
                        type = StorageBackendType.RemovableDrive;
                        break;
                    case DriveType.Network:
                        type = StorageBackendType.RemovableDrive;
                        break;
                    case DriveType.Fixed:
                        type = StorageBackendType.PermanentDrive;
                        break;
                    case DriveType.CDRom:
                        type = StorageBackendType.OpticalDisk;
                        break;
                }

                if (type == StorageBackendType.PermanentDrive && Path.GetPathRoot(basedir) != basedir)
                    type = StorageBackendType.Folder;

                return type;
            }
            catch
            {
                throw new InvalidPathException();
            }
        }

        /// <summary>
        /// Playlists go to _GetPlaylistMediaFile; audio files whose format or tags can't be read
        /// come back as skipped files with the reason; files that are neither audio nor images
        /// give null.
        /// </summary>
        private MediaFile _GetMediaFile(FileNode fn)
        {
            if (StorageUtils.IsPlaylistFile(fn.Path))
                return _GetPlaylistMediaFile(fn);

            var tags = new Zalsabex.Media.Tags();
            // Audio is probed for format, stream support and tags, stopping at the first failure
            // with a skipped entry.
            if (StorageUtils.IsAudioFile(fn.Path))
            {
                using (Zalsabex.Media.MediaFile media_file = fn.OpenMediaFile())
                {
                    Zalsabex.Media.AudioFileInfo file_properties;
                    var status = Zalsabex.Media.ServiceManager.AudioExtractionService.GetFileFormat(fn.Path, media_file, out file_properties);
                    if (status != Zalsabex.Media.Status.Success)
                        return _GetSkippedMediaFile(fn, status);
                    if (!Zalsabex.Media.Support.IsFileStreamValid(file_properties))
                        return _GetSkippedMediaFile(fn, "audio_stream_format_not_supported");

                    status = Zalsabex.Media.ServiceManager.TagExtractionService.GetTags(fn.Path, media_file, out tags);
                    if (status != Zalsabex.Media.Status.Success)
                        return _GetSkippedMediaFile(fn, status);
                    // The signature is taken from the tags before the format fields are copied
                    // into them.
                    fn.UpdateSignature(tags);
                    StorageUtils.CopyFormatToTags(file_properties, tags);
                }
            }
            else if (StorageUtils.IsValidImage(fn.Path))
            {
                // Images take a signature without an opened media file.
                fn.UpdateSignature((Zalsabex.Media.MediaFile)null);
                if (StorageUtils.IsFrontCoverImage(fn.Path))
                    tags.Replace("imagetype", "frontcover");
            }
            else
            {
                return null;
            }

            tags.Replace("originalpath", fn.Path);
            // The target path is the full path minus the root, keeping the leading separator: root
            // '/music' and '/music/a/b.mp3' give '/a/b.mp3'.
            return new MediaFile(_MakeFileKey(LocationOnDisk, fn.Path), fn.Path, StorageUtils.GetClumpingPath(LocationOnDisk, fn.Path), fn.Path.Substring(LocationOnDisk.Length),
                fn.CreationTime, fn.ModificationTime, fn.Signature, new LongPathFileInfo(fn.Path).Length, StorageUtils.GetFileType(fn.Path), tags);
        }

        /// <summary>
        /// Maps an extraction status to a skip reason; UnsupportedFormat and NotSupported share one
        /// reason, and unlisted statuses become unexpected_error.
        /// </summary>
        private MediaFile _GetSkippedMediaFile(FileNode fn, Zalsabex.Media.Status status)
        {
            switch (status)
            {
                case Zalsabex.Media.Status.IoFailure:
                    return _GetSkippedMediaFile(fn, "io_failure");
                case Zalsabex.Media.Status.UnsupportedFormat:
                    return _GetSkippedMediaFile(fn, "audio_stream_format_not_supported");
                case Zalsabex.Media.Status.CorruptFile:
                    return _GetSkippedMediaFile(fn, "corrupt_file");
                case Zalsabex.Media.Status.FileNotFound:
                    return _GetSkippedMediaFile(fn, "file_not_found");
                case Zalsabex.Media.Status.NotSupported:
                    return _GetSkippedMediaFile(fn, "audio_stream_format_not_supported");
                case Zalsabex.Media.Status.ExternalProcFailed:
                    return _GetSkippedMediaFile(fn, "external_decoder_failed");
                default:
                    return _GetSkippedMediaFile(fn, "unexpected_error");
            }
        }

        /// <summary>
        /// Skipped entries keep the node's times, have no signature, and report size -1 when the
        /// file is gone or cannot be examined.
        /// </summary>
        private MediaFile _GetSkippedMediaFile(FileNode fn, string reason)
        {
            Sooid filekey = _MakeFileKey(LocationOnDisk, fn.Path);
            var tags = new MultiDictionary<string, string>();
            long? length = null;
            try
            {
                var info = new LongPathFileInfo(fn.Path);
                if (info.Exists)
                    length = info.Length;
            }
            catch
            {
            }
            tags.Replace("skipped_reason", reason);
            return new MediaFile(filekey, fn.Path, StorageUtils.GetClumpingPath(LocationOnDisk, fn.Path), fn.Path.Substring(LocationOnDisk.Length),
                fn.CreationTime, fn.ModificationTime, null, length ?? -1, MediaFileType.Skipped_File, tags);
        }

        /// <summary>
        /// Resolves a playlist key to a node: path keys through GetLocalPathSync, others through
        /// the '&lt;key&gt;.m3u' form, preferring the cached node without loading it.
        /// </summary>
        private MediaFile _GetPlaylistMediaFile(Sooid filekey)
        {
            string path;
            if (filekey.IsString)
            {
                path = GetLocalPathSync(filekey);
                if (path == null)
                    return null;
            }
            else
            {
                Sooid guid = filekey;
                path = guid.ToString() + ".m3u";
            }

            FileNode fn;
            if (_fscache == null || !_fscache.TryGetFile_NoLoad(path, out fn)) {
                fn = new FileNode(path);
            }
            return _GetPlaylistMediaFile(filekey, fn);
        }

        private MediaFile _GetPlaylistMediaFile(FileNode fn)
        {
            Sooid filekey = _MakeFileKey(LocationOnDisk, fn.Path);
            return _GetPlaylistMediaFile(filekey, fn);
        }

        /// <summary>
        /// Builds a playlist entry. GUID keys read from the Itunes data and use a fixed length of
        /// 1024 with the '.m3u' form as both clumping and target path; file playlists are read from
        /// disk. An unreadable playlist gives a skipped entry, an ignored one gives null and is
        /// flagged unreadable.
        /// </summary>
        private MediaFile _GetPlaylistMediaFile(Sooid filekey, FileNode fn)
        {
            StorageUtils.PlaylistInfo pinfo;
            long length;
            var tags = new Zalsabex.Media.Tags();
            string clumpingpath;
            string targetpath;
            bool isitunes = filekey.IsGuid;

            if (isitunes)
            {
                pinfo = _itunes.GetPlaylistInfo(filekey);
                tags.Replace("playlisttype", "iTunes");
                length = 1024;
                clumpingpath = fn.Path;
                targetpath = fn.Path;
            }
            else
            {
                pinfo = StorageUtils.GetPlaylistInfo(fn.Path, null, false);
                length = new LongPathFileInfo(fn.Path).Length;
                clumpingpath = StorageUtils.GetClumpingPath(LocationOnDisk, fn.Path);
                targetpath = fn.Path.Substring(LocationOnDisk.Length);
            }

            if (pinfo == null)
            {
                _logger.WriteWarning("Unreadable playlist: " + fn.Path);
                return _GetSkippedMediaFile(fn, "unable_to_load_playlist");
            }

            fn.IsUnreadable = _ShouldIgnorePlaylist(fn.Path, pinfo);
            if (fn.IsUnreadable)
            {
                _logger.WriteWarning("Intentionally ignored playlist: " + fn.Path);
                return null;
            }

            _logger.WriteTrace("extracting playlist, getmediafile: " + fn.Path);
            var keys = _GetPlaylistKeys(pinfo);
            // Track keys are encoded one per line.
            string trackstring = _GetPlaylistString(pinfo.Name, keys);
            tags.Replace("playlistname", pinfo.Name);
            tags.Replace("playlisttracks", trackstring);
            if (!isitunes)
                tags.Replace("playlistmtime", new LongPathFileInfo(fn.Path).LastWriteTimeUtc.ToString("o"));

            // The content signature replaces the node's modification time and, as eight bytes,
            // serves as the file signature; creation time is reported as 0.
            long sig = _GetPlaylistSig(pinfo, keys);
            fn.ModificationTime = sig;
            byte[] sigbytes = BitConverter.GetBytes(sig);
            return new MediaFile(filekey, fn.Path, clumpingpath, targetpath, 0, fn.ModificationTime, sigbytes, length, StorageUtils.GetFileType(fn.Path), tags);
        }

        /// <summary>
        /// For each audio file with an embedded cover, appends an image entry and records its
        /// encoded key in the imagefilekeys tag, joined with '|' after any existing value, e.g.
        /// 'k1' becomes 'k1|k2'. Works on a snapshot, so appended image entries are not examined; a
        /// failure on one file is logged and the rest continue.
        /// </summary>
        private void _AddEmbeddedImages(List<MediaFile> mediafiles)
        {
            foreach (MediaFile mf in mediafiles.ToList())
            {
                try
                {
                    if (!mf.IsAudio)
                        continue;

                    var tags = new Zalsabex.Media.Tags(mf.Tags);
                    if (!tags.CoverFormat.HasValue)
                        continue;

                    MediaFile imagefile = _GetMediaFileForEmbeddedImage(mf, tags);
                    if (imagefile == null)
                        continue;

                    mediafiles.Add(imagefile);
                    if (!mf.Tags.ContainsKey("imagefilekeys"))
                        mf.Tags.Replace("imagefilekeys", Sooid.Encode(imagefile.Key));
                    else
                        mf.Tags.Replace("imagefilekeys", mf.Tags.First("imagefilekeys") + "|" + Sooid.Encode(imagefile.Key));
                }
                catch (Exception e)
                {
                    _logger.WriteWarning("add associated images, ex: {0}", e);
                }
            }
        }

        /// <summary>
        /// Builds the entry for a track's embedded cover, keyed by the track's path under the root.
        /// Returns null when tags cannot be read, there is no cover, it exceeds the maximum
        /// embedded size, or the key does not resolve. The target path is the track's with the
        /// image type's extension.
        /// </summary>
        private MediaFile _GetMediaFileForEmbeddedImage(MediaFile mf, Zalsabex.Media.Tags tags)
        {
            Sooid imagekey = _MakeEmbeddedImageKey(LocationOnDisk, mf.UserVisiblePath);
            Zalsabex.Media.Tags audiotags = tags;

            if (audiotags == null)
            {
                var status = Zalsabex.Media.ServiceManager.TagExtractionService.GetTags(mf.UserVisiblePath, out audiotags);
                if (status != Zalsabex.Media.Status.Success)
                {
                    _logger.WriteDebug("_GetMediaFileForEmbeddedImage: failed to read tags: " + mf.UserVisiblePath + ": " + status.ToString());
                    return null;
                }
            }

            if (!audiotags.CoverFormat.HasValue)
            {
                _logger.WriteWarning("requested image info for track with no embedded cover: " + mf.UserVisiblePath);
                return null;
            }

            long imagesize = audiotags.CoverSize.Value;
            MediaFileType imagetype = StorageUtils.GetFileType(audiotags.CoverFormat.Value);
            if (imagesize > StorageUtils.MaximumEmbeddedImageFileSize)
            {
                _logger.WriteWarning("skipping embedded image file because it's too large ({0}bytes): {1}", imagesize, mf.UserVisiblePath);
                return null;
            }

            string fakeimagepath = _FakeImagePathFromEmbeddedImageKey(LocationOnDisk, imagekey);
            if (fakeimagepath == null)
                return null;

            var imagetags = new MultiDictionary<string, string>();
            imagetags.Replace("originalpath", fakeimagepath);
            imagetags.Replace("imagetype", "frontcover");
            imagetags.Replace("is_embedded_image", "1");
            return new MediaFile(imagekey, mf.UserVisiblePath, StorageUtils.GetClumpingPath(LocationOnDisk, mf.UserVisiblePath),
                Path.ChangeExtension(mf.TargetPath, StorageUtils.GetExtensionForImageFileType(imagetype)),
                mf.CreationTime, mf.ModificationTime, audiotags.CoverSignature, imagesize, imagetype, imagetags);
        }

        /// <summary>
        /// Loads the nodes on the shared scheduler and blocks until every task has finished. Each
        /// node's IsUnreadable follows its result; a file that vanished is left out silently, and
        /// if any task threw, a stored exception is rethrown after all complete. Embedded cover
        /// entries are appended to the result.
        /// </summary>
        private MediaFileGroup _GetMediaFileGroup(List<FileNode> files, bool needsupdate)
        {
            var mediafiles = new List<MediaFile>();
            object l = new object();
            Exception failure = null;
            int left = files.Count;

            foreach (FileNode file in files)
            {
                var fn = file;
                __scheduler.Enqueue(() =>
                {
                    try
                    {
                        if (needsupdate)
                            fn.UpdateStatTimes();

                        MediaFile mf = _GetMediaFile(fn);
                        lock (l)
                        {
                            fn.IsUnreadable = mf == null || mf.Type == MediaFileType.Skipped_File;
                            if (mf != null)
                                mediafiles.Add(mf);
                        }
                    }
                    catch (FileNotFoundException)
                    {
                    }
                    catch (Exception e)
                    {
                        failure = e;
                    }
                    finally
                    {
                        lock (l)
                        {
                            --left;
                            // Wakes the waiting thread to recheck the count.
                            Monitor.Pulse(l);
                        }
                    }
                });
            }

            // The count is checked under the lock before each wait, so a pulse sent before Wait is
            // not missed.
            while (true)
            {
                lock (l)
                {
                    if (left == 0)
                        break;
                    Monitor.Wait(l);
                }
            }

            if (failure != null)
                throw failure;

            _AddEmbeddedImages(mediafiles);
            return new MediaFileGroup(mediafiles);
        }

        #endregion

        #region IWatchedDirectoryStorage implementation

        /// <summary>
        /// Current scan state, set only through _OnScanningDiskChanged.
        /// </summary>
        public bool IsScanningDisk { get; private set; }
        public int? ScannedFileCount { get; private set; }
        public event StorageBackendIsScanningDiskChangedDelegate IsScanningDiskChanged;

        /// <summary>
        /// Reads disk space and converts it to whole megabytes by dividing by 1048576, so
        /// 536870912000 bytes gives 512000. A failed read reports 0 and 0. FreeSpaceChanged fires
        /// outside the lock when either figure changed.
        /// </summary>
        private void _RefreshFreeSpace()
        {
            try {
                int totalspacemb, freespacemb;
                try {
                    Zalsabex.FileSystem.DiskSpace.Get(LocationOnDisk, out ulong totalspacebytes, out ulong freespacebytes);
                    totalspacemb = (int) (totalspacebytes / 1048576);
                    freespacemb = (int) (freespacebytes / 1048576);
                } catch {
                    totalspacemb = freespacemb = 0;
                }
                bool changed = false;

                lock (_lock) {
                    if (TotalSpaceMegabytes != totalspacemb || FreeSpaceMegabytes != freespacemb) {
                        TotalSpaceMegabytes = totalspacemb;
                        FreeSpaceMegabytes = freespacemb;
                        changed = true;
                    }
                }

                if (changed) {
                    var evstash = FreeSpaceChanged;
                    if(evstash != null) {
                        try {
                            evstash(this, TotalSpaceMegabytes, FreeSpaceMegabytes);
                        } catch(Exception e) {
                            _logger.WriteWarning("while reporting free space change: " + e);
                        }
                    }
                }
            } catch(Exception e) {
                _logger.WriteWarning("while updating freespace: " + e);
            }
        }

        /// <summary>
        /// Last figures from _RefreshFreeSpace; 0 until the first refresh or after a failed read.
        /// </summary>
        public int TotalSpaceMegabytes { get; private set; }
        public int FreeSpaceMegabytes { get; private set; }

        public bool IgnoreItunes { get; private set; }
        public bool IgnorePlaylists { get; private set; }
        public bool SupportsRealTimeWatching { get { return true; } }
        public bool SupportsForceScan { get { return true; } }

        /// <summary>
        /// Returns the resolved path under the key path for an existing file; unresolved, missing
        /// or failing keys give NotFound with null data.
        /// </summary>
        public DeletePreviewStatus PreviewDelete(Sooid filekey, out IDictionary<string, string> data)
        {
            data = null;
            try
            {
                string path = GetLocalPathSync(filekey);
                if (path == null || !LongPathFile.Exists(path))
                    return DeletePreviewStatus.NotFound;

                data = new Dictionary<string, string>();
                data["path"] = path;
                return DeletePreviewStatus.Ok;
            }
            catch (Exception e)
            {
                _logger.WriteWarning("[directory] while previewing delete: " + e);
            }

            return DeletePreviewStatus.NotFound;
        }

        /// <summary>
        /// Lazy: each file is deleted only when the caller advances the enumeration, and nothing
        /// happens if it is never enumerated. Each key yields one status.
        /// </summary>
        public IEnumerable<DeleteStatus> Delete(IEnumerable<Sooid> filekeys)
        {
            foreach (var filekey in filekeys)
            {
                string path = GetLocalPathSync(filekey);
                DeleteStatus result;
                try
                {
                    if (path == null || !LongPathFile.Exists(path))
                    {
                        _logger.WriteWarning("[directory] While deleting, file not found: {0}", path);
                        result = DeleteStatus.FailedNotFound;
                    }
                    else
                    {
                        _logger.WriteTrace("[directory] Deleting file: {0}", path);
                        LongPathFile.Delete(path);
                        try
                        {
                            // Removing the parent directory succeeds only if it is empty;
                            // otherwise the failure is ignored. The storage root is kept.
                            if (LongPath.GetDirectoryName(path).TrimEnd(Path.DirectorySeparatorChar) != LocationOnDisk.TrimEnd(Path.DirectorySeparatorChar))
                                LongPathDirectory.Delete(LongPath.GetDirectoryName(path));  // this fails if there's other stuff in there
                        }
                        catch
                        {
                            // intentionally ignored - this just means there's additional stuff there, we don't care
                        }
                        result = DeleteStatus.Deleted;
                    }
                }
                catch (UnauthorizedAccessException)
                {
                    _logger.WriteWarning("[directory] while deleting '{0}': UnauthorizedAccessException", path);
                    result = DeleteStatus.FailedPermissions;
                }
                catch (DirectoryNotFoundException)
                {
                    _logger.WriteWarning("[directory] while deleting '{0}': DirectoryNotFoundException", path);
                    result = DeleteStatus.FailedNotFound;
                }
                catch (IOException)
                {
                    _logger.WriteWarning("[directory] while deleting '{0}': IOException", path);
                    result = DeleteStatus.FailedInUse;
                }
                catch (Exception ex)
                {
                    _logger.WriteWarning("[directory] while deleting '{0}': {1}", path, ex);
                    result = DeleteStatus.FailedOther;
                }
                yield return result;
            }
        }

        #endregion

        #region ITransactionalStorageBackend implementation

        /// <summary>
        /// Registers the transaction so its commit can check it is still pending; fails after
        /// disposal.
        /// </summary>
        public IStorageBackendTransaction BeginTransaction()
        {
            lock (_lock)
            {
                if (IsDisposed)
                    throw new ObjectDisposedException("WatcheddirectoryStorage");

                var tx = new Transaction(this);
                _pendingtransactions.Add(tx);
                return tx;
            }
        }

        /// <summary>
        /// Collects adds, removals and temp-to-permanent moves, then applies them in one
        /// _CommitTransaction call. Each public method first checks under _txlock that the
        /// transaction is neither disposed nor committed.
        /// </summary>
        private class Transaction : IStorageBackendTransaction
        {
            private bool _isdisposed;
            private bool _iscommitted;
            private DirectoryStorage _storage;
            private object _txlock = new object();
            private List<MediaFile> _adds = new List<MediaFile>();
            private List<Sooid> _removes = new List<Sooid>();
            private List<_FileMove> _moves = new List<_FileMove>();

            public Transaction(DirectoryStorage storage)
            {
                _storage = storage;
            }

            /// <summary>
            /// Writes the stream, reassembled when is_backpatch is set, into a new file named by a
            /// fresh temp key, creating the temp folder if needed. The copy runs outside _txlock
            /// and the state is checked again afterwards. CreateNew fails rather than overwrite an
            /// existing file; any failure surfaces as TransactionFailedException.
            /// </summary>
            public Sooid TransferTempFile(Stream stream, string extension, bool is_backpatch, long length)
            {
                lock (_txlock)
                {
                    if (_isdisposed)
                        throw new ObjectDisposedException("DirectoryStorage.Transaction");
                    if (_iscommitted)
                        throw new InvalidOperationException();
                }

                try
                {
                    Sooid newkey = ManagedDirectoryUtils.GenerateTempFileKey(extension);
                    string newpath = _storage.GetLocalPathSync(newkey);
                    string dirpath = Path.GetDirectoryName(newpath);
                    if (!LongPathDirectory.Exists(dirpath))
                        LongPathDirectory.CreateDirectory(dirpath);

                    using (FileStream ofs = LongPathFile.Open(newpath, FileMode.CreateNew, FileAccess.Write, FileShare.None))
                    {
                        if (is_backpatch)
                        {
                            Backpatch.Reassemble(stream, ofs);
                        }
                        else
                        {
                            Utils.CopyStream(stream, ofs, length);
                        }
                    }

                    lock (_txlock)
                    {
                        if (_isdisposed)
                            throw new ObjectDisposedException("DirectoryStorage.Transaction");
                        if (_iscommitted)
                            throw new InvalidOperationException();

                        _storage._RefreshFreeSpace();
                        return newkey;
                    }
                }
                catch (Exception e)
                {
                    throw new TransactionFailedException("failed to transfer file", e);
                }
            }

            public void AddFile(MediaFile file)
            {
                lock (_txlock)
                {
                    if (_isdisposed)
                        throw new ObjectDisposedException("DirectoryStorage.Transaction");
                    if (_iscommitted)
                        throw new InvalidOperationException();

                    ArgumentNullException.ThrowIfNull(file);
                    _adds.Add(file);
                }
            }

            public void RemoveFile(Sooid filekey)
            {
                lock (_txlock)
                {
                    if (_isdisposed)
                        throw new ObjectDisposedException("DirectoryStorage.Transaction");
                    if (_iscommitted)
                        throw new InvalidOperationException();

                    _removes.Add(filekey);
                }
            }

            /// <summary>
            /// A temp key gets a reserved permanent key and a recorded move; any other key is
            /// returned unchanged with nothing recorded.
            /// </summary>
            public Sooid MoveTempFileToPermanentLocation(Sooid tempkey, MediaFile file)
            {
                lock (_txlock)
                {
                    if (_isdisposed)
                        throw new ObjectDisposedException("DirectoryStorage.Transaction");
                    if (_iscommitted)
                        throw new InvalidOperationException();

                    if (StorageUtils.IsTempFileKey(tempkey))
                    {
                        StorageUtils.Logger.WriteTrace("move temp to permanent, tempkey: {0}", tempkey);
                        Sooid targetkey = _storage._LockPermanentFileKey(tempkey, file.TargetPath);
                        _moves.Add(new _FileMove(tempkey, targetkey));
                        return targetkey;
                    }
                    else
                    {
                        return tempkey;
                    }
                }
            }

            /// <summary>
            /// Marked committed before the work runs, so a failed commit cannot be retried on the
            /// same transaction.
            /// </summary>
            public void Commit()
            {
                lock (_txlock)
                {
                    if (_isdisposed)
                        throw new ObjectDisposedException("DirectoryStorage.Transaction");
                    if (_iscommitted)
                        throw new InvalidOperationException();

                    _iscommitted = true;
                    _storage._CommitTransaction(this, _adds, _removes, _moves);
                }
            }

            /// <summary>
            /// Removes the transaction from the pending list; a later Commit on this object throws
            /// ObjectDisposedException.
            /// </summary>
            public void Dispose()
            {
                lock (_txlock)
                {
                    if (_isdisposed) return;
                    _isdisposed = true;
                }

                lock (_storage._lock)
                {
                    _storage._pendingtransactions.Remove(this);
                }
            }
        }

        /// <summary>
        /// A temp key and the permanent key reserved for it.
        /// </summary>
        private class _FileMove
        {
            public readonly Sooid SourceFileKey;
            public readonly Sooid DestinationFileKey;
            public _FileMove(Sooid source, Sooid dest) { SourceFileKey = source; DestinationFileKey = dest; }
        }

        /// <summary>
        /// Applies a commit: confirms the transaction is still pending, announces the adds,
        /// performs the moves, deletes removed files with failures left for the timer, then in
        /// every case cleans emptied folders and releases the reserved keys. Any exception is
        /// wrapped in TransactionFailedException.
        /// </summary>
        private void _CommitTransaction(IStorageBackendTransaction tx, List<MediaFile> adds, List<Sooid> removes, List<_FileMove> moves)
        {
            try
            {
                lock (_lock)
                {
                    if (IsDisposed)
                        throw new TransactionFailedException("backend was disposed");
                    if (!_pendingtransactions.Remove(tx))
                        throw new TransactionFailedException("transaction was invalidated");
                }
                HashSet<string> modifiedDirs = new HashSet<string>();

                HashSet<Sooid> permanentFileKeys = new HashSet<Sooid>();
                try
                {
                    if (adds.Count > 0)
                        _FireMediaFilesAdded(new LazyMediaFileGroup(new MediaFileGroup(adds)));

                    if (moves.Count > 0)
                    {
                        foreach (var move in moves)
                        {
                            string path1 = GetLocalPathSync(move.SourceFileKey);
                            string path2 = GetLocalPathSync(move.DestinationFileKey);

                            // A move onto its own path, as when a file is reimported in place, is
                            // skipped.
                            if (path1 == path2)
                            {
                                _logger.WriteTrace("Skipping move because paths are equal");
                                continue;
                            }

                            _logger.WriteTrace("Moving from " + path1 + " to " + path2);

                            if (path1 == null || path2 == null)
                            {
                                throw new InvalidOperationException();
                            }

                            string destdirname = Path.GetDirectoryName(path2);
                            if (!LongPathDirectory.Exists(destdirname))
                                LongPathDirectory.CreateDirectory(destdirname);
                            NativeFile.Move(path1, path2);
                            modifiedDirs.Add(Path.GetDirectoryName(path1));
                            // The moved file enters the cache with zero creation and modification
                            // times.
                            _fscache.AddFile(new FileNode(_fscache, path2, 0, 0));
                        }
                    }

                    if (removes.Count > 0)
                    {
                        foreach (Sooid filekey in removes)
                        {
                            string path = GetLocalPathSync(filekey);
                            if (path != null && LongPathFile.Exists(path))
                            {
                                _logger.WriteTrace("Deleting " + filekey);

                                try
                                {
                                    LongPathFile.Delete(path);
                                    modifiedDirs.Add(Path.GetDirectoryName(path));
                                }
                                catch (Exception ex)
                                {
                                    // A failed delete is queued for the timer retry and the commit
                                    // carries on.
                                    lock (_removefailures)
                                    {
                                        _removefailures.Add(filekey);
                                    }
                                    _logger.WriteWarning("while deleting filekey " + filekey + ": " + ex.Message + " (will retry later)");
                                }

                            }
                        }
                        _RefreshFreeSpace();
                    }
                }
                finally
                {
                    try {
                        foreach (string dir in modifiedDirs) {
                            ManagedDirectoryUtils.CleanEmptyDirs(LocationOnDisk, dir);
                        }
                    } catch(Exception ex) {
                        _logger.WriteWarning("while cleaning empty dirs: " + ex.Message);
                    }
                    // Move destinations are released even when a move failed, so their names can
                    // be reserved again.
                    _UnlockPermanentFileKeys(permanentFileKeys.Concat(moves.Select(x => x.DestinationFileKey)));
                }
            }
            catch (Exception e)
            {
                throw new TransactionFailedException("failed to commit transaction", e);
            }
        }

        #endregion

        #region Permanent file key naming

        private void _UnlockPermanentFileKeys(IEnumerable<Sooid> filekeys)
        {
            lock (_pendingfilekeys)
                foreach (Sooid filekey in filekeys)
                    _pendingfilekeys.Remove(filekey);
        }

        private void _UnlockPermanentFileKey(Sooid filekey)
        {
            lock (_pendingfilekeys)
                _pendingfilekeys.Remove(filekey);
        }

        /// <summary>
        /// This builds "&lt;root&gt;/Zalsabex Imports/&lt;cleaned components&gt;&lt;ext&gt;" from
        /// the target path, accepting both separator styles. The key is held in _pendingfilekeys
        /// until the commit unlocks it, so concurrent imports get distinct names.
        /// </summary>
        private Sooid _LockPermanentFileKey(Sooid existing_key, string targetpath)
        {
            lock (_pendingfilekeys)
            {
                string basedir = LocationOnDisk;
                string extension = Path.GetExtension(targetpath);
                // Example: 'Artist/Album/01 Song.mp3' gives extension '.mp3' and components
                // 'Artist', 'Album' and '01 Song'; each is cleaned and joined under the 'Zalsabex
                // Imports' folder, then the extension is reattached.
                string[] components = targetpath.Remove(targetpath.Length - extension.Length).Replace('/', Path.DirectorySeparatorChar).Replace('\\', Path.DirectorySeparatorChar).Split(Path.DirectorySeparatorChar);

                StringBuilder target = new StringBuilder(LocationOnDisk + Path.DirectorySeparatorChar + "Zalsabex Imports");
                foreach (var comp in components)
                {
                    target.Append(Path.DirectorySeparatorChar);
                    target.Append(ManagedDirectoryUtils.CleanPath(comp));
                }
                target.Append(extension);
                var finaltarget = target.ToString();
                _logger.WriteTrace(string.Format("lock, basedir: {0}, path: {1}", basedir, finaltarget));

                // Any cached directory that matches the start of the target ignoring case lends
                // its own spelling to that part of the target.
                foreach (var dnc in _fscache.Directories)
                {
                    string knowndir = dnc.Path;
                    if(knowndir.Length <= finaltarget.Length && finaltarget.Substring(0, knowndir.Length).ToLowerInvariant() == knowndir.ToLowerInvariant())
                    {
                        string rest = finaltarget.Substring(knowndir.Length);
                        finaltarget = knowndir + rest;
                    }
                }

                string ekpath = GetLocalPathSync(existing_key);

                if (ekpath != null && finaltarget.ToLowerInvariant() == ekpath.ToLowerInvariant())
                {
                    /* this case happens when the user modifies the tags and reimports == more or less operating on the same file */
                    finaltarget = finaltarget;
                }
                else
                {
                    // Other reservations are turned back into paths under the root and the target
                    // made unique against them.
                    HashSet<string> allpaths = new HashSet<string>(_pendingfilekeys.Select(x => Path.Combine(basedir, x.StringData)));
                    finaltarget = ManagedDirectoryUtils.MakePathUnique(finaltarget, allpaths);
                }

                // The reservation lasts until _CommitTransaction releases it.
                Sooid filekey = _MakeFileKey(basedir, finaltarget);
                _pendingfilekeys.Add(filekey);
                return filekey;
            }
        }
        #endregion

        #region Internal functions

        /// <summary>
        /// Writes both Itunes path sets through the state callback.
        /// </summary>
        private void _savestate()
        {
            JDictionary dict = new JDictionary();
            dict["importeditunesfiles"] = new JList(_importeditunesfiles);
            dict["ignoreditunesfiles"] = new JList(_ignoreditunesfiles);
            _savestatecb(dict);
        }

        /// <summary>
        /// One scheduler, built with 4, is shared by every instance of this class.
        /// </summary>
        private static ParallelWorkScheduler __scheduler = new ParallelWorkScheduler(4);

        /// <summary>
        /// Tests for the fixed prefix used by _MakeFileKey and _ShouldIgnorePlaylist.
        /// </summary>
        private bool _IsItunesPlaylistPath(string path)
        {
            return path.StartsWith("87:1:", StringComparison.Ordinal);
        }

        /// <summary>
        /// Resolves a key's string data to a path under basedir, or null when StorageKeyPath
        /// rejects it.
        /// </summary>
        private string _PathFromFileKey(string basedir, Sooid filekey) {
            return StorageKeyPath.TryResolve(basedir, filekey.StringData, out var resultPath) ? resultPath : null;
        }

        /// <summary>
        /// A path with the fixed prefix becomes a key from the path minus its last four characters.
        /// Others become keys from the part after the root with backslashes turned into '/': root
        /// '/music' and '/music/a/b.mp3' give 'a/b.mp3', made a playlist or normal key by
        /// extension.
        /// </summary>
        protected Sooid _MakeFileKey(string basedir, string filepath)
        {
            if (_IsItunesPlaylistPath(filepath))
            {
                return new Sooid(filepath.Remove(filepath.Length - 4));
            }

            string normpath;

            normpath = filepath.Substring(basedir.TrimEnd(Path.DirectorySeparatorChar).Length + 1);
            normpath = normpath.Replace('\\', '/');

            if (!StorageUtils.IsPlaylistFile(filepath))
            {
                return StorageUtils.MakeNormalFileKey(normpath);
            }
            else
            {
                return StorageUtils.MakePlaylistFileKey(normpath);
            }
        }

        /// <summary>
        /// Keyed by the audio path relative to the root, without the separator conversion
        /// _MakeFileKey applies.
        /// </summary>
        private static Sooid _MakeEmbeddedImageKey(string basedir, string filepath)
        {
            string normpath = filepath.Substring(basedir.TrimEnd(Path.DirectorySeparatorChar).Length + 1);
            return StorageUtils.MakeEmbeddedImageFileKey(normpath);
        }

        /// <summary>
        /// Resolves the relative part of an image key under basedir, or null.
        /// </summary>
        private static string _AudioPathFromEmbeddedImageKey(string basedir, Sooid imagekey)
        {
            return StorageKeyPath.TryResolveRelative(basedir, imagekey.StringData, out var resultPath) ? resultPath : null;
        }

        /// <summary>
        /// Same resolution, but refuses keys that are not embedded-image keys.
        /// </summary>
        private static string _FakeImagePathFromEmbeddedImageKey(string basedir, Sooid imagekey)
        {
            if (!StorageUtils.IsEmbeddedImageKey(imagekey))
                throw new ArgumentException("key does not correspond to an embedded image");
            return StorageKeyPath.TryResolveRelative(basedir, imagekey.StringData, out var resultPath) ? resultPath : null;
        }

        /// <summary>
        /// GUID keys read from the Itunes data, others from the playlist file on disk; null when
        /// the path does not resolve.
        /// </summary>
        private StorageUtils.PlaylistInfo _GetPlaylistInfo(Sooid key)
        {
            if (key.IsGuid)
            {
                return _itunes.GetPlaylistInfo(key);
            }

            string path = GetLocalPathSync(key);
            return path != null ? StorageUtils.GetPlaylistInfo(path) : null;
        }

        /// <summary>
        /// Keys of listed tracks found both in the cache and on disk, in playlist order; others are
        /// dropped.
        /// </summary>
        private List<Sooid> _GetPlaylistKeys(StorageUtils.PlaylistInfo pinfo)
        {
            var tracksKeys = new List<Sooid>();

            foreach (string path in pinfo.Tracks)
            {
                FileNode fn2 = default;
                if (_fscache.TryGetFile(path, out fn2))
                {
                    if (LongPathFile.Exists(fn2.Path))
                        tracksKeys.Add(_MakeFileKey(LocationOnDisk, fn2.Path));
                }
            }

            return tracksKeys;
        }


        /// <summary>
        /// Joins encoded keys with newlines and no trailing one; name is not part of the result.
        /// </summary>
        private string _GetPlaylistString(string name, IEnumerable<Sooid> tracks)
        {
            var b = new System.Text.StringBuilder();
            foreach (Sooid key in tracks)
            {
                b.Append(Sooid.Encode(key) + "\n");
            }
            if (b.Length > 0)
                b.Length--; // remove the last '\n'
            return b.ToString();
        }

        private long _GetPlaylistSig(StorageUtils.PlaylistInfo pinfo)
        {
            return _GetPlaylistSig(pinfo, _GetPlaylistKeys(pinfo));
        }

        /// <summary>
        /// SHA-1 of the track-key text followed by the name; the first eight bytes are read as a
        /// long, and its absolute value is negated, so a returned signature is zero or negative. A
        /// change to the name or to the resolvable tracks or their order changes it.
        /// </summary>
        private long _GetPlaylistSig(StorageUtils.PlaylistInfo pinfo, IEnumerable<Sooid> keys)
        {
            var asstring = _GetPlaylistString(pinfo.Name, keys); /* name or tracks text changes, recompute! */
            var sha1 = System.Security.Cryptography.SHA1.HashData(Encoding.UTF8.GetBytes(asstring + pinfo.Name));
            long sig = BitConverter.ToInt64(sha1, 0);
            return -1 * Math.Abs(sig);
        }

        /// <summary>
        /// True when ignore settings exclude the playlist, it is unreadable, none of its tracks is
        /// cached, or all its cached tracks sit in its own folder and that folder's audio files
        /// follow a contiguous numbering. Exceptions during the check are logged and count as not
        /// ignored.
        /// </summary>
        private bool _ShouldIgnorePlaylist(string path, StorageUtils.PlaylistInfo pinfo)
        {
            // Precedence makes this (IgnorePlaylists and not an Itunes path) or (IgnoreItunes and
            // an Itunes path).
            if (IgnorePlaylists && !_IsItunesPlaylistPath(path) || IgnoreItunes && _IsItunesPlaylistPath(path))
            {
                return true;
            }

            if (pinfo == null)
            {
                if (_playlist_trace)
                    _logger.WriteWarning("Unreadable playlist: " + path);
                return true;
            }

            string plf_directory = LongPath.GetDirectoryName(path);

            if (_playlist_trace)
                _logger.WriteTrace("=== PLAYLIST: {0}/{1} ================", pinfo.Name, plf_directory);
            bool isalldirandexist = true;
            var tracksKeys = new List<string>();
            foreach (string track in pinfo.Tracks)
            {
                FileNode fn2 = default;
                if (_fscache.TryGetFile(track, out fn2))
                {
                    tracksKeys.Add(fn2.Path);
                    if (LongPath.GetDirectoryName(fn2.Path) != plf_directory)
                    {
                        if (_playlist_trace)
                            _logger.WriteTrace("not dir:   " + fn2.Path);
                        isalldirandexist = false;
                    }
                    else
                    {
                        if (_playlist_trace)
                            _logger.WriteTrace(" in dir:   " + fn2.Path);
                    }
                }
                else
                {
                    if (_playlist_trace)
                        _logger.WriteTrace("  missing: " + track);
                }
            }

            // No listed track is in the cache.
            if (tracksKeys.Count == 0)
            {
                if (_playlist_trace)
                    _logger.WriteTrace("  ignore empty");
                return true;  // weird case.
            }

            if (_playlist_trace)
                _logger.WriteTrace("  allindir: " + isalldirandexist);
            try
            {
                if (isalldirandexist)
                {
                    var mediaidsetX = new ContiguousTrackHelper(true);
                    var discidsetX = new ContiguousTrackHelper(true);
                    var discAndz = new ContiguousTrackHelper(true);
                    var trackidAndz = new ContiguousTrackHelper(true);

                    // Handle .WAV and .AIFF files, which don't store 
                    // disk/track number tags.
                    // Files are sorted by name and checked to see 
                    // if files consist of one iteration of numbers 
                    // from start to finish. So either disk number, 
                    // track number, or disk-and-track-number. 
                    // See method for examples of this.
                    List<string> scanDirFiles = new List<string>();
                    // Disc and track numbers are read from each audio file's path in the folder,
                    // and every such path is kept for the name-sequence checks below.
                    if (_fscache.TryGetDirectory(plf_directory, out var scandir))
                    {
                        int? mediaSequence = null;
                        int? trackSequence = null;
                        foreach (var scanfile in scandir.Files
                                    .Where(o => StorageUtils.IsAudioFile(o.Path)))
                        {
                            if (MusicTagsUtils.TryGetMediaTrackNumbersFromPath(
                                scanfile.Path, out mediaSequence, out trackSequence))
                            {
                                if (_playlist_trace)
                                    _logger.WriteTrace("  found media/track {0}/{1} from {2}",
                                        mediaSequence,
                                        trackSequence,
                                        scanfile.Path);
                                mediaidsetX.Add(mediaSequence, trackSequence);
                            }
                            else
                            {
                                if (_playlist_trace)
                                    _logger.WriteTrace("  failed to get media/track from {0}", scanfile.Path);
                            }
                            scanDirFiles.Add(scanfile.Path);
                        }
                    }
                    else
                    {
                        if (_playlist_trace)
                            _logger.WriteTrace("  playlist_dir not found in fscache: {0}: ", plf_directory);
                    }

                    // check if files in scanned dir are all folowing a sequence 
                    // of one track iteration per file, e.g. wav and aiff files 
                    // that doesn't have tags for track and disc numbers.
                    foreach (var mediaTrackNums in GetMediaTrackNumsWholeAlbum(scanDirFiles))
                    {
                        discidsetX.Add(1, mediaTrackNums[1]);
                        trackidAndz.Add(mediaTrackNums[0], mediaTrackNums[1]);
                    }

                    // When every name-derived track number lies between 101 and 999, each is split
                    // into disc and track, e.g. 203 gives disc 2, track 3. An empty list passes
                    // All but adds nothing.
                    if (GetMediaTrackNumsWholeAlbum(scanDirFiles).All(l => l[1] != null && l[1] > 100 && l[1] < 1000))
                    {
                        foreach (var mediaTrackNums in GetMediaTrackNumsWholeAlbum(scanDirFiles))
                        {
                            // interpret playlist Folder + Track as Disc + Track
                            var trackNumber = (int)mediaTrackNums[1];
                            var derivedDisc = (int)Math.Floor((double)trackNumber / 100);
                            var derivedTrack = trackNumber % 100;
                            discAndz.Add(derivedDisc, derivedTrack);
                        }
                    }

                    // Any one contiguous scheme is enough to treat the folder as one album.
                    bool tracksAreContiguous = mediaidsetX.IsContiguous ||
                                discidsetX.IsContiguous ||
                                discAndz.IsContiguous;
                    // The media-and-track pairing counts only when every file has a media number.
                    if (GetMediaTrackNumsWholeAlbum(scanDirFiles).All(x => x[0] != null))
                    {
                        // only check for disc, track if none of the files are 
                        // only track sequence numbers.
                        tracksAreContiguous |= trackidAndz.IsContiguous;
                    }

                    if (_playlist_trace)
                        _logger.WriteTrace("  contiguous: " + tracksAreContiguous);
                    if (_playlist_trace & tracksAreContiguous)
                        _logger.WriteTrace("  ignore album");
                    return tracksAreContiguous;
                }
            }
            catch (Exception e)
            {
                _logger.WriteWarning("exception in ShouldIgnorePlaylist, assuming we should not ignore, path: {0}, message: {1}", path, e);
            }

            return false;
        }

        /***
        * Takes a list of file paths to audio files, e.g:
        *   - .../01.wav
        *   - .../02.wav
        * using the series of numbers in each file name to 
        * determine which track number.
        * Each number is a potential track number, and combinations,
        * so we can do checks.
        *    result e.g: 
        *       [[1, 1],    // media/track as disk/track
        *        [1, 2]]
        *   or, if the track number combinations exist: e.g: 
        *    result e.g: 
        *      [[1, 21],    // track/media/disk
        *       [2, 22],
        *       [3, 23],
        *       [4, 24],
        *       [5, 25],
        *       [6, 26],
        *       [7, 27],
        *       [8, 28],
        *       [9, 29],]
        *    
        *            or, if media/disk are in different order:
        *    result e.g: 
        *      [[1, 21, 13],  // track/disk/media
        *       [2, 22, 13],
        *       [3, 23, 13],
        */
        private static List<int?[]> GetMediaTrackNumsWholeAlbum(List<string> files)
        {
            var allParsedMediaTrackNumbers = new List<List<int?>>();
            // Fewer than two files give an empty result, since changes are measured between
            // neighbours.
            if (files == null || files.Count <= 1)
            {
                return new List<int?[]>();
            }
            foreach (var filepath in files)
            {
                // Splitting on runs of non-digits yields the digit groups; a name starting with a
                // non-digit gives a leading empty string, stored as null. 'Track 01' gives [null,
                // 1].
                string[] split = Regex.Split(
                    LongPath.GetFileNameWithoutExtension(filepath),
                    @"\D+");
                var numbersInString = new List<int?>();
                foreach (string num in split)
                {
                    int fileParsedNumber;
                    if (Int32.TryParse(num, out fileParsedNumber))
                    {
                        numbersInString.Add(fileParsedNumber);
                    }
                    else
                    {
                        numbersInString.Add(null);
                    }
                }
                allParsedMediaTrackNumbers.Add(numbersInString);
            }

            if (allParsedMediaTrackNumbers.Count == 0)
            {
                return new List<int?[]>();
            }

            // Check each number position if they increment.
            var numberPositionIncrementCounter = new List<List<int>>();
            // Only positions present in every name are compared.
            int minimumNumberCount = allParsedMediaTrackNumbers.Min(l => l.Count);

            if (minimumNumberCount == 0)
            {
                return new List<int?[]>();
            }

            for (int numberPosition = 0; numberPosition < minimumNumberCount; numberPosition++)
            {
                // Each counter holds the change count and the position it belongs to.
                List<int> numberPositionCandidate = new List<int> { 0, numberPosition };
                numberPositionIncrementCounter.Add(numberPositionCandidate);
            }

            List<int?> track1Track2 = allParsedMediaTrackNumbers[0];
            // Counts how often each position differs from the previous file's, ignoring nulls. For
            // '1-01', '1-02', '2-01', position 1 changes twice and position 0 once.
            for (int i = 1; i < allParsedMediaTrackNumbers.Count; i++)
            {
                List<int?> previousTrack1Track2 = track1Track2;
                track1Track2 = allParsedMediaTrackNumbers[i];
                for (int numberposition = 0; numberposition < minimumNumberCount; numberposition++)
                {
                    if (track1Track2[numberposition] != null && previousTrack1Track2[numberposition] != null &&
                        track1Track2[numberposition] != previousTrack1Track2[numberposition])
                    {
                        // adding an incremented number
                        numberPositionIncrementCounter[numberposition][0] += 1;
                    }
                }
            }
            // Sorted by change count, descending; the most changing position becomes the track
            // number and the runner-up the media number.
            numberPositionIncrementCounter.Sort((x, y) => y[0].CompareTo(x[0]));

            // One or more numbers in playlist might not even be contiguous
            // but we take the highest. E.g. checked numbers: 01,243
            int presumedTrackPosition = numberPositionIncrementCounter[0][1];
            // With a single position there is no media number and each pair gets media 1, so '01',
            // '02' give [1,1], [1,2]; the earlier example gives [1,1], [1,2], [2,1].
            int presumedMediaPosition = minimumNumberCount > 1 ? numberPositionIncrementCounter[1][1] : -1;

            // Keep all increments, but also which is the presumed track number and
            // which is presumed to be the media number. E.g: 3,22
            var result = new List<int?[]>();
            foreach (var mediaTrackNumPositions in allParsedMediaTrackNumbers)
            {
                int? presumedMediaNumber = presumedMediaPosition != -1 ? mediaTrackNumPositions[presumedMediaPosition] : 1;
                var mediaTrackPair = new int?[] {
                    presumedMediaNumber,
                    mediaTrackNumPositions[presumedTrackPosition]};
                result.Add(mediaTrackPair);
            }
            return result;
        }

        /// <summary>
        /// Watcher callback: skips ignored paths and queues a scan of the changed folder under the
        /// watcher lineage current at event time.
        /// </summary>
        private void OnSubdirectoryChanged(string path) {
            _logger.WriteDebug("SUB: " + path);

            if (StorageUtils.ShouldIgnorePath(LocationOnDisk, _norm_ignore_patterns, path))
                return;
            
            var lineage = _watcherLineage;
            _EnqueueWork(() => _ScanChangedDirectory(path, lineage));
        }

        /// <summary>
        /// Scans one folder without recursing into known subfolders, though folders new to the
        /// cache are still descended into. The finish line is logged at info level only when
        /// something changed, failed or did not complete, otherwise at debug level.
        /// </summary>
        private void _ScanChangedDirectory(string path, ScanLineage lineage)
        {
            var diagnostics = new ScanDiagnostics {
                Id = Interlocked.Increment(ref _nextscanid),
                Trigger = StorageScanTrigger.DirectoryWatcher,
                Lineage = lineage
            };
            var duration = Stopwatch.StartNew();
            var completed = false;
            _logger.WriteDebug(
                "[storage/scan] watcher start storage_id={0}, id={1}, trigger={2}, path={3}",
                UniqueId,
                diagnostics.Id,
                diagnostics.Trigger,
                path);
            try {
                _ScanTree(false, path, false, diagnostics);
                completed = true;
            } finally {
                duration.Stop();
                if (completed) {
                    diagnostics.Lineage.Accumulate(diagnostics);
                }
                var status = ScanStatus.Get(completed, diagnostics.Aborted, diagnostics.RootMissing, diagnostics.QueuedRetries);
                if (diagnostics.Adds != 0
                    || diagnostics.Removes != 0
                    || diagnostics.Modifications != 0
                    || diagnostics.EnumerationFailures != 0
                    || diagnostics.UnhandledExceptions != 0
                    || diagnostics.QueuedRetries != 0
                    || status != "completed") {
                    _logger.WriteInfo(
                        "[storage/scan] watcher finish storage_id={0}, id={1}, trigger={2}, status={3}, path={4}, duration_ms={5}, directories={6}, files_seen={7}, adds={8}, removes={9}, modifications={10}, enumeration_failures={11}, unhandled_exceptions={12}, queued_retries={13}",
                        UniqueId,
                        diagnostics.Id,
                        diagnostics.Trigger,
                        status,
                        path,
                        duration.ElapsedMilliseconds,
                        diagnostics.Directories,
                        diagnostics.Files,
                        diagnostics.Adds,
                        diagnostics.Removes,
                        diagnostics.Modifications,
                        diagnostics.EnumerationFailures,
                        diagnostics.UnhandledExceptions,
                        diagnostics.QueuedRetries);
                } else {
                    _logger.WriteDebug(
                        "[storage/scan] watcher finish storage_id={0}, id={1}, trigger={2}, status={3}, path={4}, duration_ms={5}, no_changes=true",
                        UniqueId,
                        diagnostics.Id,
                        diagnostics.Trigger,
                        status,
                        path,
                        duration.ElapsedMilliseconds);
                }
            }
        }
        #endregion

    }

}
