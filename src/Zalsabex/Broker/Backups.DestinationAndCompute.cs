/*
 * Backs up the local application data directory to a destination and reports progress through a
 * BackupStatus. StartBackup refuses to start if a backup or restore is already running or no store
 * is loaded. Otherwise it prepares the sync on the location and has BackupCompute fill the
 * manifest and the upload list, then syncs and runs a cleanup afterwards. BackupCompute enters the
 * media, transport and misc threads in nested SendSafe calls while it walks the directory, copying
 * files that need upload into a temp dir. It walks the directories named in DeferList only after
 * those calls return. A SQLite store is left out of the walk: a read transaction is pinned during
 * the walk, and its contents are later copied, checked with quick_check and gzipped. The shared
 * _state.Backups.InProgress flag is set for the whole run and cleared in a finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Base;
using Base.IO;

using Microsoft.Data.Sqlite;

using Sqlite.Kv;
using Sqlite.KvMigration;

using Eldelin;

using PribeNia;

namespace Zalsabex.Broker {

    /// <summary>
    /// Base class for a backup target: a subclass supplies the location and retention count through
    /// the protected StartBackup, and Status reads _status through the base class's Read.
    /// </summary>
    public abstract class BackupDestination<T> : Zalsabex.Concurrency.SharedObject<T,MiscThread>, Zalsabex.Broker.Api.BackupDestination where T : BackupDestination<T> {

        protected State _state;
        /// <summary>
        /// Replaced by a new BackupStatus built from the previous one at the start of each accepted
        /// run, so listeners are handed a fresh status object.
        /// </summary>
        protected BackupStatus _status = new BackupStatus();

        public BackupDestination(State state) {
            _state = state;
        }

        public Zalsabex.Broker.Api.BackupStatus Status { get { return Read(self=>self._status); } }

        public abstract Task StartBackup();

        /// <summary>
        /// Only a successful run or a storage-gate refusal reports the caller's auto flag to
        /// OnDone; every failure, cancellation or unexpected error reports false. Every return
        /// after InProgress is set goes through the finally, so the flag and the temp dir are
        /// always released.
        /// </summary>
        protected async Task StartBackup(FileBrowser.Entry location, int? numberofbackupskept, bool auto) {

            Log.WriteTrace("[broker/backups] doing backup now");

            // AlreadyInProgress is only recorded when _status has no ProgressState, so the status
            // of the run already underway is not overwritten.
            if (_state.Backups.InProgress) {
                Log.WriteTrace("[broker/backups] backup failed because another backup or restore was already in progress");
                if (_status.ProgressState == null)
                    _status.OnDone(new Status("AlreadyInProgress"), false);
                return;
            }

            // Refusal returns null when a store is loaded; any other value is the result to
            // report.
            var gate = BackupStorageGate.Refusal(_state);
            if (gate != null) {
                Log.WriteTrace("[broker/backups] backup refused: " + gate.ErrorText);
                _status.OnDone(gate, auto);
                return;
            }

            // The status swap happens before InProgress is set, so listeners see the new run as
            // soon as OnChanged fires.
            WriteBarrier();
            _status = new BackupStatus(_status);
            OnChanged();

            // Set only after every early return above has passed; the finally at the end of the
            // method clears it.
            _state.Backups.InProgress = true;

            _status.SetProgress("Computing", null);

            // The manifest's BackupId also names BackupCompute's temp dir, so each run gets its
            // own directory.
            var manifest = new PribeNia.Backup(DateTime.Now) {
                MachineId = MachineId.GetMachineId().ToString(),
                BrokerId = _state.BrokerId,
                BrokerVersion = Debug.Version,
                MachineName = _state.Settings.MachineName
            };

            var filestoupload = new List<PribeNia.Backup.File>();

            Log.WriteTrace("[broker/backups] computing list of files to back up");

            // Created outside the try but disposed in its finally, which deletes the temp dir even
            // when the sync fails.
            var bc = new BackupCompute(_state, manifest.BackupId);

            try {

                Action<string, int?> progress = (string state, int? progresspct) => {
                    _status.SetProgress(state, progresspct);
                };

                Log.WriteDebug("[broker/backups] preparing sync on {0}", location);
                // The result's value is a pair: Item1 is leased as the filesystem, and Item2 is
                // passed on to SyncPrepare.
                var sync_prep_result = await location.GetFSDir(_status.Canceler.Token);
                if (!sync_prep_result.IsSuccess) {
                    Log.WriteWarning("[broker/backups] failed sync prepare1 on {0}: {1}", location, sync_prep_result);
                    _status.OnDone(sync_prep_result, false);
                    return;
                }

                using (var fs = sync_prep_result.Value.Item1.Use("broker/backups/startbackup")) {
                    var sync_prep_result2 = await PribeNia.Backups.SyncPrepare(_status.Canceler, fs, sync_prep_result.Value.Item2, MachineId.GetMachineId().ToString(), _state.MachineName, progress);
                    if (!sync_prep_result2.IsSuccess) {
                        Log.WriteWarning("[broker/backups] failed sync prepare2 on {0}: {1}", location, sync_prep_result2);
                        _status.OnDone(sync_prep_result2, false);
                        return;
                    }

                    var syncctx = sync_prep_result2.Value;
                    Log.WriteDebug("[broker/backups] successful sync prepare on {0}", location);

                    // Fills manifest.Files with every file found and filestoupload only with files
                    // whose hash is not in syncctx.LatestHashes, so content already at the
                    // destination is listed but not sent again.
                    await bc.ComputeBackupFiles(manifest.Files, filestoupload, syncctx.LatestHashes, _status.Canceler);

                    Log.WriteDebug("[broker/backups] syncing on {0} - {1} files to upload, {2} manifest entries", location, filestoupload.Count, manifest.Files.Count);

                    // do sync
                    var syncresult2 = await PribeNia.Backups.Sync(syncctx, _status.Canceler, manifest, filestoupload, bc.TempDir, numberofbackupskept, progress);

                    // A failed sync ends the run here; the cleanup below runs only after a
                    // successful sync.
                    if (!syncresult2.IsSuccess) {
                        Log.WriteWarning("[broker/backups] failed sync on {0}: {1}", location, syncresult2.ToString());
                        _status.OnDone(syncresult2, false);
                        return;
                    }

                    Log.WriteDebug("[broker/backups] successful sync on {0}", location);

                    // Outcome of the post-sync cleanup (if it runs). A failed
                    // cleanup does not fail the backup itself.
                    Result cleanup_result = null;

                    // This sync removed objects: clean up after it.
                    if (syncctx.ObjectsRemoved != null) {
                        Log.WriteDebug("[broker/backups] cleaning up post-sync on {0}", location);
                        cleanup_result = await PribeNia.Backups.SyncCleanup(syncctx, _status.Canceler, progress);
                        if (!cleanup_result.IsSuccess)
                            Log.WriteWarning("[broker/backups] post-sync cleanup failed on {0}: {1}", location, cleanup_result);
                    }

                    // cleanup_result stays null when no objects were removed; PruneSkipped
                    // combines it with the sync's own PruneSkipped flag for the final status.
                    _status.OnDone(global::Base.Status.Success, auto, (bool?)BackupRetentionPolicy.PruneSkipped(syncctx.PruneSkipped, cleanup_result));
                }
            }
            catch (OperationCanceledException) {
                Log.WriteInfo("[broker/backups] canceled backup on {0}", location);
                _status.OnDone(global::Base.Status.Canceled, false);
            }
            catch (Exception x) {
                Log.WriteWarning("[broker/backups] unexpected error doing backup on {0}: {1}", location, x);
                _status.OnDone(global::Base.Status.UnexpectedError, false);
            }
            finally {
                // Disposed before InProgress is cleared, so a new backup cannot start while this
                // run's temp dir is still being deleted.
                await bc.DisposeAsync();

                _state.Backups.InProgress = false;
            }
        }

        internal void OnChanged() {
            FireEvent(ChangedEvent, h=>h(this));
        }

        /// <summary>
        /// Static, so there is one event object per closed type T; it is the key used by
        /// AddHandler, RemoveHandler and FireEvent, and each handler receives the destination that
        /// changed.
        /// </summary>
        private static Zalsabex.Concurrency.Event<Action<Zalsabex.Broker.Api.BackupDestination>> ChangedEvent = new Zalsabex.Concurrency.Event<Action<Zalsabex.Broker.Api.BackupDestination>>();
        public event Action<Zalsabex.Broker.Api.BackupDestination> Changed {
            add    { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }
    }

    // A read transaction held open on the live store database, so that a
    // stable snapshot of it can be copied. It must be disposed once the copy
    // is done.
    public sealed class SqliteSnapshotPin : IDisposable {

        /// <summary>Open the store read-only, begin a deferred transaction and
        /// run a real query, so the read snapshot is actually taken at this
        /// point. Any failure disposes the connection and rethrows.
        /// </summary>
        public static SqliteSnapshotPin Take(StorePath store) {
            // Pooling is off so that disposing the connection really closes the file instead of
            // returning it to a pool with the read transaction state.
            var builder = new SqliteConnectionStringBuilder {
                DataSource = store.MainFile,
                Mode = SqliteOpenMode.ReadOnly,
                Pooling = false
            };
            var conn = SqliteEngine.Connect(builder.ToString());
            try {
                conn.Open();
                using (var cmd = conn.CreateCommand()) {
                    cmd.CommandText = "BEGIN DEFERRED";
                    cmd.ExecuteNonQuery();
                }
                using (var cmd = conn.CreateCommand()) {
                    // Any read would do; sqlite_master exists in every SQLite database, so this
                    // query cannot fail because a table is missing.
                    cmd.CommandText = "SELECT count(*) FROM sqlite_master";
                    cmd.ExecuteScalar();
                }
                return new SqliteSnapshotPin(conn);
            }
            catch {
                // Take owns the connection until the pin is built; on any failure it is closed
                // here, so no open read transaction is left behind.
                conn.Dispose();
                throw;
            }
        }
        SqliteSnapshotPin(SqliteConnection conn) => _conn = conn;

        /// <summary>Write a standalone copy of the pinned database to
        /// <paramref name="destpath"/> using the SQLite online backup.
        /// At most once per pin.</summary>
        public string CopyTo(string destpath) {
            // The flag is set before the copy, so a failed copy cannot be retried on the same pin.
            if (_copied)
                throw new InvalidOperationException("SqliteSnapshotPin.CopyTo already called");
            _copied = true;

            var builder = new SqliteConnectionStringBuilder {
                DataSource = destpath,
                Pooling = false
            };
            using (var dest = SqliteEngine.Connect(builder.ToString())) {
                dest.Open();
                // The copy reads through the pinned connection into the new file at destpath.
                _conn.BackupDatabase(dest);
            }
            return destpath;
        }

        public void Dispose() {
            // Idempotent: SnapshotSqliteStore, its finally, and SqliteBackupPlan.Dispose may all
            // call Dispose on the same pin.
            if (_disposed)
                return;
            _disposed = true;
            try {
                using (var cmd = _conn.CreateCommand()) {
                    // Ends the read transaction so the pinned snapshot is released before the
                    // connection closes.
                    cmd.CommandText = "ROLLBACK";
                    cmd.ExecuteNonQuery();
                }
            }
            catch {
                // Closing the connection below ends the transaction anyway.
            }
            _conn.Dispose();
        }

        readonly SqliteConnection _conn;
        bool _copied;
        bool _disposed;
    }

    /// <summary>
    /// The gate a backup crosses before it starts work: it refuses when no
    /// store is loaded.
    /// </summary>
    static class BackupStorageGate {
        internal static Result Refusal(State state) {
            // A null state is treated like a missing store and is refused.
            if (state?.Database != null)
                return null;
            return new Result(Status.NotAvailable, "backups need a loaded library");
        }
    }

    /// <summary>
    /// Owns a per-destination temp dir under the local application data directory's Temp folder.
    /// That folder matches the "temp" entry in PrefixBlacklist, so the walk never picks up its own
    /// copies. Dispose deletes the temp dir.
    /// </summary>
    public class BackupCompute : IDisposable {

        public string TempDir => _tempdir;

        public BackupCompute(State state, Guid destinationid) {
            _state = state;
            // Format "n" gives the GUID as 32 hex digits without hyphens.
            _tempdir = Path.Combine(AppEnvironment.GetLocalApplicationDataDirectory(), "Temp", "backuptemp_" + destinationid.ToString("n"));
            _destinationid = destinationid;
        }

        /// <summary>
        /// Fills filesinmanifest with every walked file and filestoupload with those whose hash is
        /// new; a SQLite store adds a marker entry and its gzipped snapshot instead of its raw
        /// files.
        /// </summary>
        public async Task ComputeBackupFiles(List<PribeNia.Backup.File> filesinmanifest, List<PribeNia.Backup.File> filestoupload, HashSet<string> latesthashes, Canceler canceler) {
            // A backup needs a loaded store.
            if (_state?.Database == null)
                throw new InvalidOperationException("backups need an open store");

            // The walk, hashing and copying all block, so they run on the thread pool.
            await Task.Run(() => {

                // Any leftover temp dir for this destination is wiped so stale hash-named copies
                // cannot be mistaken for this run's.
                if (LongPathDirectory.Exists(_tempdir))
                    LongPathDirectory.Delete(_tempdir, true);
                LongPathDirectory.CreateDirectory(_tempdir);

                var dirtobackup = AppEnvironment.GetLocalApplicationDataDirectory();

                int filecount = 0;
                int uploadfilecount = 0;
                // Hashes each file and adds a manifest entry. When the hash is new and needs_copy
                // is true, the file is copied into the temp dir under its hash name, and the copy
                // is queued only if that name does not exist yet. Example: two identical files
                // with hash H give two manifest entries, one copy and one upload entry, while
                // uploadfilecount still rises to 2.
                Action<string, bool> on_file = (file, needs_copy) => {
                    // Logging and cancellation happen only on every 1000th file, e.g. at filecount
                    // 1000, 2000 and so on, so a cancel can wait up to 999 files.
                    if (++filecount % 1000 == 0) {
                        Log.WriteTrace("[broker/backups] [{0}] checked {1} files, planning to upload {2} files", _destinationid, filecount, uploadfilecount);

                        canceler.ThrowIfCancellationRequested();
                    }

                    long filelength = new LongPathFileInfo(file).Length;

                    string filehash;
                    using (var stream = LongPathFile.OpenRead(file)) {
                        filehash = StreamHash.Sha256Xored(stream, 0xff);
                    }

                    filesinmanifest.Add(new PribeNia.Backup.File {
                        Hash = filehash,
                        Length = filelength,
                        // normalized
                        Path = file.Substring(dirtobackup.Length + 1),
                    });

                    if (!latesthashes.Contains(filehash)) {
                        if (needs_copy) {
                            // Upload a copy taken now, named by its hash, rather than the live file.
                            var copypath =  Path.Combine(_tempdir, filehash);
                            if(!LongPathFile.Exists(copypath)) {
                                LongPathFile.Copy(file, copypath);
                                filestoupload.Add(new PribeNia.Backup.File {
                                    Hash = filehash,
                                    Length = filelength,
                                    Path = copypath,
                                });
                            }
                        }
                        else
                            filestoupload.Add(new PribeNia.Backup.File {
                                Hash = filehash,
                                Length = filelength,
                                Path = file,
                            });

                        ++uploadfilecount;
                    }
                };

                // Temporarily disable slow operations tracing in each of our threads.
                var transobthreshold = _state.TransportThread.TraceSlowOperationsThreshold;
                _state.TransportThread.TraceSlowOperationsThreshold = null;
                var mediaobthreshold = _state.MediaThread.TraceSlowOperationsThreshold;
                _state.MediaThread.TraceSlowOperationsThreshold = null;
                var miscobthreshold = _state.MiscThread.TraceSlowOperationsThreshold;
                _state.MiscThread.TraceSlowOperationsThreshold = null;

                // Directories from DeferList, walked once the threads run again.
                var deferred_dirs = new List<string>();
                // Assigned on the misc thread inside the nested callbacks and read back here after
                // they return.
                SqliteBackupPlan sqlite_plan = null;
                try {
                    try {
                        // Pause the media, transport and misc threads while the
                        // data directory is walked.
                        _state.LoadStatus.NotifyIsBackupInProgress(true);
                        // Entry order is media, then transport, then misc. Transport.PreBackup
                        // runs on the transport thread before the misc step, and its finally
                        // always calls PostBackup.
                        _state.MediaThread.SendSafe(()=> {
                            Log.WriteTrace("[broker/backups] [{0}] paused media thread", _destinationid);
                            _state.TransportThread.SendSafe(()=> {
                            _state.Transport.PreBackup();
                            try {
                                _state.MiscThread.SendSafe(() => {
                                    Log.WriteTrace("[broker/backups] [{0}] paused transport thread", _destinationid);
                                    var store = _state.Database;
                                    // A SQLite store skips PreBackup, Validate and PostBackup. Its
                                    // consistent copy comes from the pinned read transaction
                                    // instead, and its raw files are excluded from the walk.
                                    if (store.IsSqlite) {
                                        sqlite_plan = PrepareSqliteBackup(dirtobackup, store.SqlitePath, _tempdir, filesinmanifest, StoreMigration._AvailableBytes(_tempdir));
                                    }
                                    else {
                                        store.PreBackup();
                                    }
                                    // Tracks whether ClientData.PreBackup finished, so PostBackup
                                    // is only called to match a PreBackup that succeeded.
                                    var clientdataprebackup = false;
                                    try {
                                        if (sqlite_plan == null)
                                            store.Validate();
                                        _state.ClientData.PreBackup();
                                        clientdataprebackup = true;
                                        Log.WriteTrace("[broker/backups] [{0}] paused misc thread", _destinationid);
                                        // The "slowbackup" command-line value is a number of
                                        // seconds to sleep while the walk is held inside these
                                        // callbacks; a non-integer value is ignored.
                                        var sleepatthispoint = Zalsabex.CommandLine.Get("slowbackup");
                                        if(sleepatthispoint != null && int.TryParse(sleepatthispoint, out var sleepatthispointvalue)) {
                                            Eldelin.Debug.WriteDebug("[broker/backups] sleeping for {0} seconds because of -slowbackup...", sleepatthispointvalue);
                                            Thread.Sleep(sleepatthispointvalue * 1000);
                                            Eldelin.Debug.WriteDebug("[broker/backups] done sleeping");
                                        }
                                        // Files found in this walk are copied because they are
                                        // read inside the callbacks; directories named in
                                        // DeferList are only collected into deferred_dirs.
                                        foreach (var patch in __DirSearch(dirtobackup, deferred_dirs, sqlite_plan?.Exclusions)) {
                                            on_file(patch, true);
                                        }
                                    }
                                    finally {
                                        if (sqlite_plan == null)
                                            store.PostBackup();
                                        if (clientdataprebackup)
                                            _state.ClientData.PostBackup();
                                    }
                                });
                            }
                            finally  {
                                _state.Transport.PostBackup();
                            }
                            });
                        });
                    }
                    finally  {
                        _state.TransportThread.TraceSlowOperationsThreshold = transobthreshold;
                        _state.MediaThread.TraceSlowOperationsThreshold = mediaobthreshold;
                        _state.MiscThread.TraceSlowOperationsThreshold = miscobthreshold;
                        _state.LoadStatus.NotifyIsBackupInProgress(false);
                    }

                    // The snapshot copy, check and gzip run after the thread callbacks have
                    // returned; the pin keeps the store's read view fixed until then.
                    if (sqlite_plan != null)
                        SnapshotSqliteStore(sqlite_plan.Pin, sqlite_plan.StoreRelPath, _tempdir, latesthashes, filesinmanifest, filestoupload, canceler);

                    // Cancellation is checked after each deferred directory, on top of the
                    // every-1000-files check in on_file.
                    foreach (var deferred in deferred_dirs) {
                        // Walked after the threads resumed; these files are uploaded in place, without a temp copy.
                        foreach (var file in __DirSearch(dirtobackup, deferred)) {
                            on_file(file, false);
                        }
                        canceler.ThrowIfCancellationRequested();
                    }

                    Log.WriteTrace("[broker/backups] [{0}] checked {1} files, planning to upload {2} files", _destinationid, filecount, uploadfilecount);
                }
                finally {
                    // Make sure the read pin is released on every path.
                    sqlite_plan?.Dispose();
                }
            });
        }

        /// <summary>Prepare the SQLite store snapshot: check there is room for
        /// twice the store's size, add the marker entry to the manifest and
        /// take the read pin.
        /// </summary>
        internal static SqliteBackupPlan PrepareSqliteBackup(string dirtobackup, StorePath store, string tempdir, List<PribeNia.Backup.File> filesinmanifest, long availablebytes) {
            // The raw copy and its gzip both sit in the temp dir until SnapshotSqliteStore's
            // finally, hence twice the size. Example: a 500 MB store needs 1000 MB, so 800 MB free
            // throws. A negative availablebytes skips the check.
            var needed = store.Size * 2;
            if (availablebytes >= 0 && availablebytes < needed)
                throw new IOException($"[broker/backups] not enough free space at '{tempdir}' for a SQLite " +
                    $"backup snapshot: need {needed:N0} bytes, have {availablebytes:N0}");

            // Marks the backup as holding a SQLite store.
            filesinmanifest.Insert(0, new PribeNia.Backup.File {
                Hash = "deadbeefdeadbeefdeadbeefdeadbeefdeadbeefdeadbeefdeadbeefdeadbeef",
                Length = 0,
                Path = "Database/.requires_sqlite_engine",
            });

            return new SqliteBackupPlan {
                StoreRelPath = store.MainFile.Substring(dirtobackup.Length + 1),
                Exclusions = _SqliteFileExclusions(dirtobackup, store),
                // Taken last, after everything that can still throw.
                Pin = SqliteSnapshotPin.Take(store)
            };
        }

        /// <summary>The walk's exclusion list for a SQLite store (lowercased
        /// paths relative to the backed-up directory): the store's own files
        /// and the frozen-level database beside it.
        /// </summary>
        internal static HashSet<string> _SqliteFileExclusions(string dirtobackup, StorePath store) {
            // Builds keys the same way __DirSearch builds relpath: separators trimmed at the front
            // and lowercased, so Contains lookups match. Example: "C:\X\Database\s.sqlite" becomes
            // "database\s.sqlite".
            string Rel(string fullpath) =>
                fullpath.Substring(dirtobackup.Length).TrimStart(Path.DirectorySeparatorChar).ToLowerInvariant();
            // Falls back to the backed-up directory when the main file path has no directory part.
            var dbdir = Path.GetDirectoryName(store.MainFile) ?? dirtobackup;
            var extraexclude = new HashSet<string> {
                Rel(StoreMigration.FrozenLevelDbPath(dbdir))
            };
            foreach (var f in store.Files)
                extraexclude.Add(Rel(f));
            return extraexclude;
        }

        /// <summary>Run a read-only quick_check on the snapshot and return
        /// the pragma's single result ("ok" or findings).</summary>
        internal static string _RunQuickCheck(string snapshotpath) {
            var builder = new SqliteConnectionStringBuilder {
                DataSource = snapshotpath,
                Mode = SqliteOpenMode.ReadOnly,
                Pooling = false
            };
            using (var conn = SqliteEngine.Connect(builder.ToString())) {
                conn.Open();
                using (var cmd = conn.CreateCommand()) {
                    cmd.CommandText = "PRAGMA quick_check";
                    // A null scalar becomes "(no result)", which is not "ok", so the snapshot
                    // fails the check.
                    return cmd.ExecuteScalar()?.ToString() ?? "(no result)";
                }
            }
        }

        /// <summary>Copy the pinned store into the temp dir, check it, gzip
        /// it and add the artifact to the manifest and, when it is new, to
        /// the upload list. The pin is always released, and the raw temp copy
        /// deleted.</summary>
        internal static void SnapshotSqliteStore(SqliteSnapshotPin pin, string storerelpath, string tempdir, HashSet<string> latesthashes, List<PribeNia.Backup.File> filesinmanifest, List<PribeNia.Backup.File> filestoupload, Canceler canceler, Func<string, string> quickcheck = null) {
            // The raw copy goes into the temp dir under this name; the finally removes it through
            // _DeleteStoreFiles whether or not the run succeeds.
            var tempstore = new StorePath(Path.Combine(tempdir, "broker_5.sqlite"));
            var tempmain = tempstore.MainFile;
            var artifactpath = tempmain + ".gz";
            // Only becomes true once the artifact is in filestoupload; otherwise the finally
            // deletes the .gz.
            bool queued = false;
            try {
                canceler.ThrowIfCancellationRequested();
                // Copy from the pinned read snapshot, then release the pin.
                pin.CopyTo(tempmain);
                // Released right after the copy so the read transaction is not held through the
                // check and gzip; the finally's Dispose is then a no-op.
                pin.Dispose();
                canceler.ThrowIfCancellationRequested();

                // A snapshot that fails the check fails the backup.
                var check = (quickcheck ?? _RunQuickCheck)(tempmain);
                if (!string.Equals(check, "ok", StringComparison.Ordinal))
                    throw new InvalidOperationException("[broker/backups] quick_check failed on the SQLite snapshot: " + check);

                canceler.ThrowIfCancellationRequested();
                string artifacthash;
                long artifactlen;
                using (var ins = LongPathFile.OpenRead(tempmain))
                using (var outs = LongPathFile.Open(artifactpath, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None))
                using (var gz = new GZipStream(outs, CompressionLevel.Fastest)) {
                    // Copies in 80 KB chunks and checks for cancellation between chunks, so a
                    // cancel does not wait for a large store to finish compressing.
                    var buf = new byte[81920];
                    int n;
                    while ((n = ins.Read(buf, 0, buf.Length)) > 0) {
                        canceler.ThrowIfCancellationRequested();
                        gz.Write(buf, 0, n);
                    }
                }
                // Hashed only after the GZipStream is disposed at the end of the using block
                // above, so the hash covers the complete compressed file.
                using (var f = LongPathFile.OpenRead(artifactpath))
                    artifacthash = StreamHash.Sha256Xored(f, 0xff);
                artifactlen = new LongPathFileInfo(artifactpath).Length;

                filesinmanifest.Add(new PribeNia.Backup.File {
                    Hash = artifacthash,
                    Length = artifactlen,
                    Path = Path.ChangeExtension(storerelpath, ".sqlite.gz"),
                });
                // An artifact whose hash is already at the destination is listed in the manifest
                // but not queued, so it is deleted in the finally.
                if (!latesthashes.Contains(artifacthash)) {
                    filestoupload.Add(new PribeNia.Backup.File {
                        Hash = artifacthash,
                        Length = artifactlen,
                        Path = artifactpath,
                    });
                    queued = true;
                }
            }
            finally {
                pin.Dispose();
                Backups._DeleteStoreFiles(tempstore);
                // A queued artifact stays in place for the upload.
                if (!queued) {
                    try {
                        if (LongPathFile.Exists(artifactpath)) LongPathFile.Delete(artifactpath);
                    }
                    catch {
                        // best effort
                    }
                }
            }
        }

        /// <summary>
        /// Locked and idempotent. Deletion errors are swallowed, so disposing never throws because
        /// of a locked or missing temp file.
        /// </summary>
        public void Dispose() {
            lock (_lock) {
                if (_isdisposed)
                    return;

                _isdisposed = true;

                try {
                    if (LongPathDirectory.Exists(_tempdir))
                        LongPathDirectory.Delete(_tempdir, true);
                }
                catch {
                    // not a big deal...
                }
            }
        }

        public async Task DisposeAsync() {
            if (_isdisposed)
                return;

            // Recursive deletion blocks, so it runs on the thread pool; Dispose itself still
            // guards against running twice.
            await Task.Run(Dispose);
        }

        /// <summary>
        /// Entries are lowercased and use the platform separator to match relpath in __DirSearch.
        /// Matching is by prefix, so "logs" skips "logs\a.txt" and also any name that starts with
        /// "logs".
        /// </summary>
        static readonly string[] PrefixBlacklist = (new string[] {
                "lost+found",
                "Application",
                "Cache",
                "Database/Cache",
                "Database/Registry/Core/uniqueid",
                "Database/Registry/Core/backups_status",
                "Logs",
                "Database/Cx",
                "Database/Orbit",
                "Temp",
                "inprocess_audio_fifo",
                ".restore_tmp",
                ".restore_on_launch",
                ".restore_old",
                ".previous",
                "Database/Core/SingleDatabaseMigrationBackup",
                "Database/Core/music_noaccount",
                "PribeNias" })
                .Select(x => x.ToLowerInvariant().Replace('/', Path.DirectorySeparatorChar)).ToArray();

        /// <summary>Directory names the walk defers instead of walking them
        /// inline; see __DirSearch.</summary>
        static readonly string[] DeferList = new string[] {
                "images_1"
                }
            .Select(x => x.ToLowerInvariant()).ToArray();

        /// <summary>
        /// Starts a walk with basedir equal to dir, so relative paths are measured from the walk's
        /// root.
        /// </summary>
        internal static IEnumerable<string> __DirSearch(string dir, List<string> out_defer_dirs = null, HashSet<string> extraexclude = null) => __DirSearch(dir, dir, out_defer_dirs, extraexclude);

        // out_defer_dirs: when non-null, directories whose name is in DeferList are
        // not walked here - they're appended to the list for the caller to walk later
        // (after PostBackup).
        // extraexclude: lowercased paths relative to basedir that are skipped (the
        // SQLite store's own files, which are backed up as a snapshot instead).
        internal static IEnumerable<string> __DirSearch(string basedir, string dir, List<string> out_defer_dirs = null, HashSet<string> extraexclude = null) {
            // Files in a directory are yielded before its subdirectories are walked; the walk is
            // lazy, so the filesystem is read only as the caller iterates.
            foreach (var file in LongPathDirectory.GetFiles(dir)) {
                // Every path must lie under basedir, because relpath is cut from it by length.
                if (!file.StartsWith(basedir, StringComparison.Ordinal))
                    throw new InvalidOperationException();

                var relpath = file.Substring(basedir.Length).TrimStart(Path.DirectorySeparatorChar).ToLowerInvariant();

                // check black list
                if (PrefixBlacklist.Any(x => relpath.StartsWith(x, StringComparison.Ordinal)))
                    continue;

                if (extraexclude != null && extraexclude.Contains(relpath))
                    continue;

                // broker.lock is skipped by file name at any depth, ignoring case.
                if (string.Equals(LongPath.GetFileName(file), "broker.lock", StringComparison.OrdinalIgnoreCase))
                    continue;

                yield return file;
            }

            foreach (var subdir in LongPathDirectory.GetDirectories(dir)) {
                if (!subdir.StartsWith(basedir, StringComparison.Ordinal))
                    throw new InvalidOperationException();

                var relpath = subdir.Substring(basedir.Length).TrimStart(Path.DirectorySeparatorChar).ToLowerInvariant();

                // check black list
                if (PrefixBlacklist.Any(x => relpath.StartsWith(x, StringComparison.Ordinal)))
                    continue;

                if (extraexclude != null && extraexclude.Contains(relpath))
                    continue;

                // Deferral only happens when a list is passed; the later walks of deferred
                // directories pass none, so nested DeferList directories are walked inline there.
                if (out_defer_dirs != null && DeferList.Contains(LongPath.GetFileName(subdir))) {
                    out_defer_dirs.Add(subdir);
                    continue;
                }

                foreach (var file in __DirSearch(basedir, subdir, out_defer_dirs, extraexclude))
                    yield return file;
            }
        }

        /// <summary>
        /// Guards Dispose so the temp dir is deleted only once, even across threads.
        /// </summary>
        readonly object _lock = new object();
        readonly State _state;
        readonly Guid _destinationid;
        readonly string _tempdir;
        bool _isdisposed;

        /// <summary>What the SQLite snapshot needs: the store's relative path,
        /// the walk exclusions and the open read pin.</summary>
        internal sealed class SqliteBackupPlan : IDisposable {
            public string StoreRelPath { get; init; }
            public HashSet<string> Exclusions { get; init; }
            public SqliteSnapshotPin Pin { get; init; }
            public void Dispose() => Pin?.Dispose();
        }
    }
}
