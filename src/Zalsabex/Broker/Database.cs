/*
 * Opens and owns one broker data store in a data directory, on either LevelDB or a SQLite store,
 * and holds the static maintenance steps for such a directory: purge, the 1.0-to-single-database
 * migration, vacuum and vacuum cleanup. The constructor takes a directory lock, checks the
 * version, refuses the engine mixes and interrupted states it detects, opens exactly one engine
 * and starts a reference count at 1. Retain and Release adjust that count under a shared monitor,
 * and the last Release closes the engine and then the lock. Storage errors go through
 * OnCorruptionDetected, which separates unreachable storage from corruption and raises one of two
 * events. LevelDB-only members throw NotSupportedException on a SQLite store.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Zalsabex.Kv;
using Sqlite.Kv;
using Sqlite.KvMigration;
using Sqlite.Schema;


namespace Zalsabex.Broker
{
    /// <summary>
    /// Instances are shared by reference count rather than disposed directly. Whoever constructs
    /// one holds the first reference, each Retain adds one and each Release drops one. The engine
    /// and store lock stay open until the count reaches zero.
    /// </summary>
    public class Database
    {
        /// <summary>
        /// Serializes Retain, Release and GetKeySpace, so a key space is never handed out while a
        /// concurrent final Release is closing the engine.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// A successful constructor sets exactly one of these two, chosen by _engine, and the other
        /// stays null. That is why call sites use the null-forgiving operator only after an
        /// IsSqlite check.
        /// </summary>
        private readonly LevelDb.Database? _leveldb;
        private readonly Sqlite.Kv.Database? _sqlitedb;
        private readonly string _datadir;
        /// <summary>
        /// Owned from construction and released in only two places: the final Release, or the
        /// constructor's failure path.
        /// </summary>
        private readonly StoreLock _storelock;

        private readonly StorageEngine _engine;

        /// <summary>
        /// Set once when the count reaches zero and never cleared. After that, GetKeySpace, Retain
        /// and Release all throw ObjectDisposedException.
        /// </summary>
        private bool _isdisposed; // post-disposed state
        /// <summary>
        /// Starts at 1 at the end of a successful constructor and changes only under _lock.
        /// </summary>
        private int _refcnt;
        /// <summary>
        /// Both sizes are in MiB. They are written once, without the lock, by the background
        /// measurement the constructor queues, and stay null if that measurement throws before
        /// reaching them.
        /// </summary>
        private long? _brokerdbsize;
        private long? _datadirsize;

        /// <summary>
        /// Set only when an existing SQLite store passes the rows check during construction,
        /// holding the check's counts and how long it took. Null on LevelDB and when a new SQLite
        /// store is created.
        /// </summary>
        internal (Zalsabex.Broker.Music.StoreGate.Counts Counts, TimeSpan Elapsed)? RowsGate { get; }

        /// <summary>True when this database runs on the SQLite engine.</summary>
        public bool IsSqlite { get { return _engine == StorageEngine.Sqlite; } }

        /// <summary>
        /// On SQLite the key space comes from the open SQLite database. On LevelDB a new KeySpace
        /// wrapper is built around the shared handle on every call. The disposed check shares
        /// Release's lock, so no caller receives a key space after the final release.
        /// </summary>
        public IKeySpace GetKeySpace(byte ks)
        {
            lock(_lock)
            {
                if (_isdisposed)
                    throw new ObjectDisposedException("Database");
                if (IsSqlite)
                    return _sqlitedb!.GetKeySpace(ks);
                return new LevelDb.KeySpace(_leveldb!, ks);
            }
        }

        /// <summary>
        /// Runs the current LevelDB tree through a VacuumOperation that has no target database,
        /// logging timing around it. Any failure, including the simulated one, is logged, passed to
        /// OnCorruptionDetected so listeners hear of it, and then rethrown.
        /// </summary>
        public void Validate()
        {
            if (IsSqlite)
                throw new NotSupportedException("Validate is not available on a SQLite store: a SQLite backup pins and copies the store instead of closing it, and checks the copy.");
            try
            {
                VacuumOperation.Log.WriteInfo("==================================================================================================");
                VacuumOperation.Log.WriteInfo("===[ Validating Database ]========================================================================");
                VacuumOperation.Log.WriteInfo("==================================================================================================");

                // With CURRENT_DATABASE_VERSION at 4 this is <datadir>/broker_4.db, the same
                // directory the constructor opens.
                var dbdir = Path.Combine(_datadir, $"broker_{CURRENT_DATABASE_VERSION}.db");
                var sw = System.Diagnostics.Stopwatch.StartNew();

                VacuumOperation.Log.WriteInfo("Validating " + dbdir);

                // The -simulatecorruptbackup switch forces the failure path, so the event and the
                // rethrow can be exercised without damaging any data.
                if(CommandLine.Get("simulatecorruptbackup") != null)
                    throw new Exception("simulating corrupt backup");

                // A separate handle on the live directory, disposed before the success log. It
                // does not go through _leveldb.
                using(var db = new LevelDb.Database(dbdir))
                {
                    // The target is null here, where Vacuum passes a new database. Only whether
                    // the run completes or throws matters to this method.
                    var op = new VacuumOperation(_datadir, db, null);
                    op.Run();
                }

                VacuumOperation.Log.WriteInfo($"finished validation in {sw.ElapsedMilliseconds}ms");
                VacuumOperation.Log.WriteInfo("==================================================================================================");
                VacuumOperation.Log.WriteInfo("==================================================================================================");
                VacuumOperation.Log.WriteInfo("==================================================================================================");
            }
            catch(Exception e)
            {
                Base.Log.WriteWarning("[broker] validation failed: " + e);
                // The exception goes through the same classification as runtime errors. It may
                // therefore raise StorageUnavailableDetected instead of CorruptionDetected,
                // depending on how OnCorruptionDetected classifies it.
                OnCorruptionDetected(e);
                throw; // re-throw since this is a backup failure
            }
        }

        /// <summary>
        /// PreBackup and PostBackup form a pair on the live handle. PreBackup begins its temporary
        /// close and PostBackup ends it.
        /// </summary>
        public void PreBackup()
        {
            if (IsSqlite)
                throw new NotSupportedException("PreBackup is not available on a SQLite store: a SQLite backup pins and copies the store instead of closing it, and checks the copy.");
            _leveldb!.BeginTemporaryClose();
        }

        public void PostBackup()
        {
            if (IsSqlite)
                throw new NotSupportedException("PostBackup is not available on a SQLite store: a SQLite backup pins and copies the store instead of closing it, and checks the copy.");
            _leveldb!.EndTemporaryClose();
        }

        /// <summary>
        /// Exposes the raw LevelDB handle, outside the reference count and the key-space wrapper.
        /// It throws on a SQLite store, where no such handle exists.
        /// </summary>
        public LevelDb.Database UnsafeDatabase
        {
            get
            {
                if (IsSqlite)
                    throw new NotSupportedException("UnsafeDatabase is not available when -sqlitestorage is active");
                return _leveldb!;
            }
        }

        public string DataDirectory => _datadir;

        /// <summary>
        /// The SQLite store as files. Only available on a SQLite store.
        /// </summary>
        public StorePath SqlitePath
        {
            get
            {
                if (!IsSqlite)
                    throw new NotSupportedException("SqlitePath is not available on a LevelDB store");
                return new StorePath(_sqlitedb!.Path);
            }
        }

        /// <summary>
        /// Which engine a new store is created on: LevelDB, or SQLite
        /// when -sqlitestorage is given.
        /// </summary>
        internal static StorageEngine DefaultEngine
            => SqliteStorageEnabled ? StorageEngine.Sqlite : StorageEngine.LevelDb;

        /// <summary>
        /// Takes the engine from the -sqlitestorage switch and acquires the directory lock through
        /// the constructor chain below.
        /// </summary>
        public Database(string dbdir) : this(dbdir, DefaultEngine) {}

        /// <summary>
        /// StoreLock.Acquire runs in the argument list, before the main constructor body. If it
        /// throws there is nothing to release; if it succeeds, the main constructor owns the lock.
        /// </summary>
        internal Database(string dbdir, StorageEngine engine)
            : this(dbdir, engine, StoreLock.Acquire(dbdir)) {}

        /// <summary>
        /// Opens on a lock already held for <paramref name="dbdir"/>.
        /// Ownership passes in: on any failure the lock is released, and
        /// on success <see cref="Release"/> releases it.
        /// </summary>
        internal Database(string dbdir, StorageEngine engine, StoreLock held)
        {
            // Assigned before the try, so the catch below can always release the lock even if the
            // first step fails.
            _storelock   = held;
            try
            {
                _datadir = dbdir;
                _engine  = engine;
                // A process-wide flag, so only the first Database constructed in the process runs
                // this purge. It never purges everything, since all is false; transport data goes
                // only when -purgetransport is given.
                if(!__did_purge)
                {
                    __did_purge = true;
                    Purge(_datadir, false, CommandLine.Get("purgetransport") != null);
                }
                // The version check runs before the data directory is created, so it sees the
                // directory exactly as the caller left it.
                this.CheckValidDatabaseVersion();

                if(!Directory.Exists(_datadir))
                    Directory.CreateDirectory(_datadir);

                // Both paths are computed whatever the engine. The LevelDB branch opens
                // brokerdbdir, and both branches check sqlitepath to refuse an engine mix.
                var brokerdbdir = Path.Combine(_datadir, $"broker_{CURRENT_DATABASE_VERSION}.db");
                var sqlitepath  = StoreMigration.SqlitePath(_datadir);

                if (IsSqlite)
                {
                    // The last entry's Version is the one an existing file must match, and the
                    // whole chain is applied to the store further down.
                    SchemaDefinition[] chain = StoreMigration.StorageChain();
                    try
                    {
                        if (sqlitepath.Exists)
                        {
                            // The conversion gate's returned text is logged. Any exception it
                            // raises goes to the outer catch, which passes refusals and version
                            // errors through and wraps everything else as a refusal.
                            Base.Log.WriteInfo(Sqlite.Kv.Database.RequireConvertedFile(sqlitepath, chain[chain.Length - 1].Version));
                            LogEngineChoice(sqlitepath, "an existing store passed the conversion gate");
                            // The rows check reads the stored records against what this
                            // build can parse, and refuses before the store is written.
                            long t = System.Diagnostics.Stopwatch.GetTimestamp();
                            Zalsabex.Broker.Music.StoreGate.Counts counts;
                            // The rows check gets the music database's top migration version. Its
                            // own refusals and version errors pass through unchanged; any other
                            // failure, such as an unreadable file, becomes a
                            // StorageOpenRefusedException naming the main file.
                            try { counts = Zalsabex.Broker.Music.StoreGate.Check(sqlitepath, Zalsabex.Broker.Music.MusicDatabase.TopMigrationVersion); }
                            catch(Exception e) when(!(e is StorageOpenRefusedException)
                                && !(e is IncompatibleDatabaseVersionException))
                            {
                                throw new StorageOpenRefusedException(
                                    "[broker/database] the rows check could not read '"
                                    + sqlitepath.MainFile + "': " + e.Message, e);
                            }
                            // Stored as the pair of counts and elapsed time. The log line below
                            // formats Elapsed in seconds with one decimal, so 1234 ms shows as
                            // 1.2s.
                            RowsGate = (counts, System.Diagnostics.Stopwatch.GetElapsedTime(t));
                            Base.Log.WriteInfo($"[music/gate] the store passed: {counts.Records} TrackOverlay "
                                          + $"records checked, {counts.WithUnknownFields} with fields this build "
                                          + $"does not know, {counts.OlderEncoding} in an older encoding; "
                                          + $"{RowsGate.Value.Elapsed.TotalSeconds:F1}s");
                        }
                        else
                        {
                            // No SQLite file but LevelDB trees present means the directory was
                            // never converted. Opening would create an empty SQLite library beside
                            // the real data, so the open is refused. With no trees either, a fresh
                            // store is created.
                            var legacy = _LegacyTrees(_datadir);
                            if(legacy.Length != 0)
                            {
                                // Only the .prev and .tmp vacuum directories are named in the
                                // message, and only those that exist. The live vacuum path is
                                // discarded from the tuple.
                                var (_, frm, to) = _VacuumPaths(_datadir);
                                var vac = new[]{ frm, to }.Where(Directory.Exists)
                                    .Select(Path.GetFileName).ToArray();
                                // Empty when neither vacuum leftover exists. With both, the note
                                // joins their file names with " and ".
                                string vacnote = vac.Length == 0 ? ""
                                    : " An interrupted vacuum also left " + string.Join(" and ", vac)
                                      + " here; which of those is the library is not something this boot can tell.";
                                throw new StorageOpenRefusedException(
                                    $"[broker/database] -sqlitestorage is active but '{sqlitepath.MainFile}' does not exist. "
                                    + $"This data directory still holds LevelDB data ({string.Join(", ", legacy.Select(Path.GetFileName))}). "
                                    + "Convert a COPY of it with kvconvert and put the result here; kvconvert writes to the source as it reads, so converting the live tree in place is not supported."
                                    + vacnote
                                    + " The in-app migration did not run, because this directory holds no broker_4.db.");
                            }
                            LogEngineChoice(sqlitepath, "creating a new store: no database of either engine is present");
                        }
                    }
                    catch(Exception e) when(!(e is StorageOpenRefusedException)
                        && !(e is IncompatibleDatabaseVersionException))
                    {
                        // A failure while determining the storage state refuses the open.
                        throw new StorageOpenRefusedException($"[broker/database] could not determine the storage state of '{_datadir}' while choosing "
                            + $"a storage engine: {e.Message}", e);
                    }
                    // The schema is applied to both new and existing stores after the checks
                    // above. Here only StorageOpenRefusedException passes through; every other
                    // exception, version errors included, is wrapped as a refusal.
                    try { Sqlite.Kv.Database.ApplySchema(sqlitepath, chain); }
                    catch(Exception e) when(!(e is StorageOpenRefusedException))
                    {
                        throw new StorageOpenRefusedException(
                            "[broker/database] could not apply the storage schema to '"
                            + sqlitepath.MainFile + "': " + e.Message, e);
                    }
                    // The SQLite store is opened last, after every check and the schema step have
                    // succeeded.
                    _sqlitedb = new Sqlite.Kv.Database(sqlitepath);
                }
                else
                {
                    // A SQLite store with no LevelDB data beside it is refused rather
                    // than creating an empty LevelDB library next to it.
                    if(sqlitepath.Exists)
                    {
                        // On LevelDB, a SQLite file with no LevelDB data beside it is refused.
                        // With LevelDB data present the open continues, and only a log line says
                        // the SQLite file is being ignored.
                        var legacy = _LegacyTrees(_datadir);
                        if(legacy.Length == 0)
                        {
                            throw new StorageOpenRefusedException(
                                $"[broker/database] '{Path.GetFileName(sqlitepath.MainFile)}' is present in '{_datadir}' and "
                                + "no LevelDB data is, but -sqlitestorage is off. Creating a LevelDB store here would "
                                + "leave an empty library beside the real one. Start with -sqlitestorage to read it, "
                                + "or move it aside to start a new LevelDB library.");
                        }
                        Base.Log.WriteInfo(
                            $"[broker/database] '{Path.GetFileName(sqlitepath.MainFile)}' is present in "
                            + $"'{_datadir}' and is NOT being read: -sqlitestorage is off and this "
                            + $"directory holds LevelDB data ({string.Join(", ", legacy.Select(Path.GetFileName))}). "
                            + "Images added on this engine can overwrite the other engine's image files.");
                    }

                    // This check comes before the v4 migration and the open, so if it refuses,
                    // neither has touched the directory.
                    RefuseIfInterruptedVacuum(_datadir);

                    // If there are old-style broker databases then we need to merge them all into this (new) broker_4 formatted dir
                    this.MigrateToV4IfNeeded();

                    // The only LevelDB handle this instance keeps. It stays open until the final
                    // Release.
                    _leveldb = new LevelDb.Database(brokerdbdir);
                    // Errors the LevelDB library reports at run time go through the same
                    // classification as Validate failures and end in one of the two events.
                    _leveldb!.Error += delegate(LevelDb.Database _, System.Exception exc)
                    {
                        OnCorruptionDetected(exc);
                    };
                }

                // The constructing caller owns this first reference and must balance it with a
                // Release.
                _refcnt = 1;

                // get db sizes on background thread so we don't delay anything
                global::ThreadUtil.QueueUserWorkItem((_) =>
                {
                    // Runs on a worker thread, so the constructor returns before it finishes. Any
                    // exception is only logged, and each size property keeps whatever was set
                    // before the failure, or null.
                    try
                    {
                        if (IsSqlite)
                        {
                            // Bytes are divided by 1048576 (2^20) with integer division. So
                            // 5,000,000 bytes reports as 4 MiB, and anything under 1 MiB reports
                            // as 0.
                            _datadirsize = GetDirectorySize(new DirectoryInfo(_datadir), true) / 1048576L;
                            // On SQLite the broker size comes from the store path's Size instead
                            // of a directory walk.
                            _brokerdbsize = sqlitepath.Size / 1048576L;
                            Base.Log.WriteInfo($"Database Size for {_datadir}: {_datadirsize}MiB");
                            Base.Log.WriteInfo($"Database Size for {_sqlitedb!.Path}: {_brokerdbsize}MiB");
                        }
                        else
                        {
                            _datadirsize = GetDirectorySize(new DirectoryInfo(_datadir), true) / 1048576L;
                            _brokerdbsize = GetDirectorySize(new DirectoryInfo(brokerdbdir), true) / 1048576L;
                            Base.Log.WriteInfo($"Database Size for {_datadir}: {_datadirsize}MiB");
                            Base.Log.WriteInfo($"Database Size for {brokerdbdir}: {_brokerdbsize}MiB");
                        }
                    }
                    catch (Exception e)
                    {
                        Base.Log.WriteWarning("Error determining database size: " + e.Message);
                    }
                });
            }
            catch
            {
                // Release whichever engine was already open before the
                // throw, and the lock either way.
                try
                {
                    // _engine is set before any step that can throw, so this picks the engine that
                    // may have been opened. The null-conditional calls cover a failure before
                    // either engine opened.
                    if (IsSqlite)
                        _sqlitedb?.Dispose();
                    else
                        _leveldb?.Dispose();
                }
                finally { _storelock.Dispose(); }
                // The original exception is rethrown after the engine and lock cleanup, so the
                // caller sees why the open failed.
                throw;
            }
        }

        /// <summary>
        /// The size of the entire data directory in MiB, or null until
        /// the background measurement completes.
        /// </summary>
        public long? DataDirectorySizeMb => _datadirsize;

        /// <summary>
        /// The size of this broker's database in MiB: the LevelDB
        /// directory or the SQLite file, or null until the background
        /// measurement completes.
        /// </summary>
        public long? BrokerDatabaseSizeMb => _brokerdbsize;

        /// <summary>
        /// Sums file lengths in bytes, recursing into subdirectories in parallel when recursive is
        /// set. A null or missing directory counts as 0. Example: a directory with a 10-byte file
        /// and one subdirectory holding a 5-byte file returns 15.
        /// </summary>
        private long GetDirectorySize(DirectoryInfo directoryInfo, bool recursive = true)
        {
            long startDirectorySize = 0;

            if (directoryInfo == null || !directoryInfo.Exists)
                return startDirectorySize;

            foreach (FileInfo fileInfo in directoryInfo.GetFiles())
            {
                // Interlocked is needed because the parallel recursion below adds into the same
                // captured local from several threads.
                Interlocked.Add(ref startDirectorySize, fileInfo.Length);
            }

            if (recursive)
            {
                DirectoryInfo[] subDirectories = directoryInfo.GetDirectories();

                // Each subdirectory's total is computed by a full recursive call and then added
                // atomically.
                Parallel.ForEach(subDirectories, subDirectory =>
                {
                    Interlocked.Add(ref startDirectorySize, GetDirectorySize(subDirectory, recursive));
                });
            }

            return startDirectorySize;
        }

        /// <summary>
        /// Raised for storage that cannot be reached, as opposed to data found damaged. Listeners
        /// receive this instance.
        /// </summary>
        private void OnStorageUnavailableDetected(Exception e)
        {
            Base.Log.WriteError("[broker/database] storage unavailable, the database is not corrupt: " + e.Message);
            StorageUnavailableDetected?.Invoke(this); // invoke consumer
        }

        public event Action<Database>? StorageUnavailableDetected;

        /// <summary>
        /// The public entry passes no free-space probe, so the SQLite classification decides
        /// without one.
        /// </summary>
        public void OnCorruptionDetected(Exception e)
        {
            OnCorruptionDetected(e, null);
        }

        /// <summary>
        /// Classification order matters. A LevelDB exception flagged as storage-unavailable is
        /// decided first. StoreMigration then judges the error using the SQLite file's directory
        /// (null on LevelDB) and the optional free-space probe. Only what neither claims is
        /// reported as corruption, so at most one event fires per call.
        /// </summary>
        internal void OnCorruptionDetected(Exception e, Func<string, long?>? freeSpace)
        {
            if(e is LevelDb.Exception kvex && kvex.IsStorageUnavailable)
            {
                OnStorageUnavailableDetected(kvex);
                return;
            }
            if(StoreMigration.IsSqliteStorageUnavailable(
                e, _sqlitedb == null ? null : Path.GetDirectoryName(_sqlitedb.Path), freeSpace))
            {
                OnStorageUnavailableDetected(e);
                return;
            }

            Base.Log.WriteError("[broker/database] corruption detected: " + e.Message);
            CorruptionDetected?.Invoke(this); // invoke consumer
        }

        public event Action<Database>? CorruptionDetected;



        // The LevelDB trees in the data directory; an empty list when
        // there is none.
        internal static string[] _LegacyTrees(string datadir)
        {
            // Delegates to StoreMigration. Both engine-mix checks in the constructor and
            // LogEngineChoice depend on it.
            return StoreMigration._LegacyTrees(datadir);
        }

        // Logs which store is opened, and any LevelDB data left beside it.
        private void LogEngineChoice(StorePath sqlitepath, string why)
        {
            // Each legacy tree is listed with its last write time in UTC, in round-trip ("o")
            // format, so the log shows when the ignored data last changed.
            var legacy = _LegacyTrees(_datadir);
            string other = legacy.Length == 0
                ? ""
                : "; LevelDB data is also present ("
                  + string.Join(", ", legacy.Select(d => $"'{Path.GetFileName(d)}', last written {Directory.GetLastWriteTimeUtc(d):o}"))
                  + ") and is NOT being read. Images added on this engine can overwrite the other engine's image files";
            Base.Log.WriteInfo($"[broker/database] opening '{Path.GetFileName(sqlitepath.MainFile)}' -- {why}{other}");
        }


        /// <summary>
        /// Both delegates act only on _datadir, the directory this instance was built for.
        /// </summary>
        internal void CheckValidDatabaseVersion()
        {
            StoreMigration.CheckValidDatabaseVersion(_datadir);
        }

        internal void MigrateToV4IfNeeded()
        {
            StoreMigration.MigrateToV4IfNeeded(_datadir);
        }

        /// <summary>
        /// True when the lock this database holds covers
        /// <paramref name="dbdir"/>.
        /// </summary>
        internal bool HoldsLockOn(string dbdir)
        {
            // Tells whether a directory is already locked by this instance; the StoreLock itself
            // gives the answer.
            return _storelock.Covers(dbdir);
        }

        /// <summary>
        /// Returns this, so a caller can write var db = shared.Retain(). Every Retain needs a
        /// matching Release.
        /// </summary>
        public Database Retain()
        {
            lock (_lock)
            {
                if (_isdisposed)
                    throw new ObjectDisposedException("Database");
                ++_refcnt;
            }
            return this;
        }

        /// <summary>
        /// Decrements under the lock. At zero the instance is marked disposed first, then the
        /// engine is closed, and the store lock is released even if that close throws.
        /// </summary>
        public void Release()
        {
            lock (_lock)
            {
                if (_isdisposed)
                    throw new ObjectDisposedException("Database");
                // Example: construct (count 1), Retain (2), Release (1), Release (0) closes
                // everything, and a further Release throws ObjectDisposedException.
                if (--_refcnt == 0)
                {
                    _isdisposed = true;
                    try
                    {
                        if (IsSqlite)
                            _sqlitedb?.Dispose();
                        else
                            _leveldb?.Dispose();
                    }
                    finally { _storelock.Dispose(); }
                }
            }
        }


        /// <summary>
        /// Returns true once the directory is gone and false when the retries run out. Delete
        /// exceptions are ignored; only whether the directory still exists decides. With 60 retries
        /// 500 ms apart it makes up to 61 delete attempts and 60 sleeps, about 30 seconds.
        /// </summary>
        private static bool _DeleteTreeWithRetry(string dir)
        {
            int n = 0;
            while (true)
            {
                if (!Directory.Exists(dir))
                    return true;
                try { Directory.Delete(dir, recursive: true); } catch { }
                if (!Directory.Exists(dir))
                    return true;
                // n counts the retries already slept for. The check comes after the delete
                // attempt, so the last retry still gets its delete.
                if (n >= _PURGE_DELETE_ATTEMPTS)
                    return false;
                Thread.Sleep(_PURGE_DELETE_WAIT_MS);
                ++n;
            }
        }

        /// <summary>
        /// With all, deletes broker_1.db through broker_4.db, the vacuum and migration leftovers,
        /// images_1, the SQLite store files and transport. With transport alone, only the transport
        /// directory goes. The header and footer log lines appear only when something is purged.
        /// </summary>
        internal static void Purge(string datadir, bool all, bool transport)
        {
            transport |= all; // There is no reason to purge all and NOT purge transport too

            if(all || transport)
            {
                Base.Log.WriteDebug("[broker/database] ==================================================================================================");
                Base.Log.WriteDebug("[broker/database] ===[ Database Purge ]=============================================================================");
                Base.Log.WriteDebug("[broker/database] ==================================================================================================");
            }

            if(all)
            {
                // These plain deletes and the images one below are not retried, so a failure
                // propagates as the exception Directory.Delete throws.
                var file = Path.Combine(datadir, "broker_1.db"); // v1
                Base.Log.WriteInfo("Deleting {0}", file);
                if(Directory.Exists(file))
                    Directory.Delete(file, recursive: true);

                file = Path.Combine(datadir, "broker_2.db"); // v2
                Base.Log.WriteInfo("Deleting {0}", file);
                if(Directory.Exists(file))
                    Directory.Delete(file, recursive: true);

                file = Path.Combine(datadir, "broker_3.db"); // v3
                Base.Log.WriteInfo("Deleting {0}", file);
                if(Directory.Exists(file))
                    Directory.Delete(file, recursive: true);

                file = Path.Combine(datadir, "broker_4.db");
                Base.Log.WriteInfo("Deleting {0}", file);
                if(Directory.Exists(file))
                    Directory.Delete(file, recursive: true);

                // Leftovers of an interrupted vacuum or migration go too;
                // a purge that left them would make the next boot refuse.
                foreach(var leftover in new[]{ file + ".prev", file + ".tmp", StoreMigration.FrozenLevelDbPath(datadir) })
                {
                    // file holds the broker_4.db path at this point, so the leftovers are
                    // broker_4.db.prev, broker_4.db.tmp and the frozen LevelDB tree.
                    Base.Log.WriteInfo("Deleting {0}", leftover);
                    if(!_DeleteTreeWithRetry(leftover))
                    {
                        throw new StorageOpenRefusedException(
                            $"[broker/database] -purgeall could not remove '{leftover}'. "
                            + "Leaving it would make the next boot refuse on a state that the purge was meant to clear.");
                    }
                }

                var images = Path.Combine(datadir, "images_1"); // images
                Base.Log.WriteInfo("Deleting {0}", images);
                if(Directory.Exists(images))
                    Directory.Delete(images, recursive: true);

                // The SQLite store's files; any one still present after the delete refuses.
                var sqlitePath = StoreMigration.SqlitePath(datadir);
                // Each file of the SQLite store is deleted on its own. A file that was already
                // absent passes, because File.Delete does not throw for a missing file and
                // File.Exists then reports false.
                foreach(var p in sqlitePath.Files)
                {
                    Base.Log.WriteInfo("Deleting {0}", p);
                    // Keep the cause so the refusal can report it.
                    Exception? why = null;
                    try { File.Delete(p); } catch(Exception e) { why = e; }
                    if(File.Exists(p))
                        throw new StorageOpenRefusedException(
                            $"[broker/database] -purgeall could not remove '{p}'. Leaving it would make the next "
                            + $"-sqlitestorage boot read the library the purge was meant to clear. "
                            + $"Cause: {why?.Message ?? "the file remained after the delete."}");
                }
            }

            // Reached on -purgetransport alone and on every full purge, because all forces
            // transport on.
            if(transport)
            {
                var transportdir = Path.Combine(datadir, "transport");
                Base.Log.WriteInfo("Deleting {0}", transportdir);
                if(Directory.Exists(transportdir))
                    Directory.Delete(transportdir, recursive: true);
            }

            if(all || transport)
            {
                Base.Log.WriteDebug("[broker/database] ==================================================================================================");
                Base.Log.WriteDebug("[broker/database] ==================================================================================================");
                Base.Log.WriteDebug("[broker/database] ==================================================================================================");
            }
        }

        // Refuses a 1.0 migration that would delete a converted store, and
        // any 1.0 migration while -sqlitestorage is active.
        internal static void RefuseOverSqlite(string dbdir, List<string> userids, StorageEngine engine)
        {
            // The text lists each directory name; for example, user ids a and b give "music_a,
            // music_b".
            string found = string.Join(", ", userids.Select(u => "music_" + u));
            // A converted store is either a SQLite file or a frozen LevelDB tree.
            var sqlitestores = userids.Select(u => Path.Combine(dbdir, u))
                .Where(d => StoreMigration.SqlitePath(d).Exists
                    || Directory.Exists(StoreMigration.FrozenLevelDbPath(d)))
                .ToList();
            if(sqlitestores.Count > 0)
            {
                // Refused whichever engine is running: migrating deletes
                // these directories, with the converted store in them.
                throw new StorageOpenRefusedException(
                    $"[broker/database] '{dbdir}' still holds Zalsabex 1.0 data ({found}) beside a converted store in "
                  + $"{string.Join(", ", sqlitestores.Select(d => $"'{d}'"))}. Migrating it runs on the LevelDB path and "
                  + $"deletes those directories, with the converted store in them. The 1.0 data is stale: move the "
                  + $"music_ directories out of '{dbdir}' and start again.");
            }
            // Reached only when no converted store is present. On LevelDB the method returns and
            // migration goes ahead, but on SQLite it still refuses, because the migration runs on
            // the LevelDB path.
            if(engine == StorageEngine.Sqlite)
            {
                throw new StorageOpenRefusedException(
                    $"[broker/database] -sqlitestorage is active but '{dbdir}' still holds Zalsabex 1.0 data "
                  + $"({found}). Migrating it runs on the LevelDB "
                  + $"path and deletes {string.Join(", ", userids.Select(u => "'" + Path.Combine(dbdir, u) + "'"))}, with any broker_5.sqlite in it. If a converted store there is "
                  + "the library in use, the 1.0 data is stale: move the music_ directories out of "
                  + $"'{dbdir}' and start again. Otherwise start once without -sqlitestorage to migrate, then convert.");
            }
        }

        /// <summary>
        /// Both overloads end in the directory and broker-id form; this public one takes the engine
        /// from -sqlitestorage.
        /// </summary>
        public static void MigrateToSingleDatabase(State state)
            => MigrateToSingleDatabase(state, DefaultEngine);

        internal static void MigrateToSingleDatabase(State state, StorageEngine engine)
            => MigrateToSingleDatabase(state.Config.DatabaseLocation, state.BrokerId, engine);

        /// <summary>
        /// Merges each 1.0 user's music_&lt;id&gt; data and the shared databases into a new
        /// per-user directory named &lt;id&gt;, and moves the old pieces under
        /// SingleDatabaseMigrationBackup. Nothing happens when no 1.0 directories exist, and the
        /// engine refusal runs before any file is touched.
        /// </summary>
        internal static void MigrateToSingleDatabase(string dbdir, Guid brokerid, StorageEngine engine)
        {
            var userids = new List<string>();
            foreach(var d in Directory.GetDirectories(dbdir))
            {
                var name = Path.GetFileName(d);
                // A directory qualifies only with the ordinal prefix music_ followed by exactly 32
                // characters; those 32 characters are the user id.
                if(name.StartsWith("music_", StringComparison.Ordinal) && name.Length == "music_".Length + 32)
                    userids.Add(name.Substring("music_".Length));
            }

            if(userids.Count == 0)
                return;
            RefuseOverSqlite(dbdir, userids, engine);

            Base.Log.WriteDebug("[broker/database] ==================================================================================================");
            Base.Log.WriteDebug("[broker/database] ===[ Database Migration (1.0 -> 1.2) =============================================================");
            Base.Log.WriteDebug("[broker/database] ==================================================================================================");

            bool multiple = userids.Count > 1;
            var common_images_dir = Path.Combine(dbdir, "images_1");
            var common_transport_dir = Path.Combine(dbdir, "transport");
            var backup_dir = Path.Combine(dbdir, "SingleDatabaseMigrationBackup");
            var basicmetadata_dbname = "basicmetadata_" + brokerid.ToString("n") + ".db";

            // A backup directory from an earlier run is renamed to the first free suffix, .0
            // through .9, so this run's backup starts empty.
            if(Directory.Exists(backup_dir))
            {
                for(int i = 0; i < 10; ++i)
                {
                    if(!Directory.Exists(backup_dir + "." + i.ToString()))
                    {
                        Base.Log.WriteDebug("[broker/database] moving {0} -> {1}", backup_dir, backup_dir + "." + i.ToString());
                        Directory.Move(backup_dir, backup_dir + "." + i.ToString());
                        break;
                    }
                }
            }

            Base.Log.WriteDebug("[broker/database] Creating {0}", backup_dir);

            try { Directory.CreateDirectory(backup_dir); } catch { }

            // The shared 1.0 databases are opened once for all users. Each user's merge copies
            // every entry from them, so each new store gets its own full copy.
            using(var tinysooid_db         = new LevelDb.Database(Path.Combine(dbdir, "tinysooid.db")))
            using(var images_db            = new LevelDb.Database(Path.Combine(dbdir, "images_1.db")))
            using(var basicmetadata_db     = new LevelDb.Database(Path.Combine(dbdir, basicmetadata_dbname)))
            using(var metadata_cache_db    = new LevelDb.Database(Path.Combine(dbdir, "metadata_cache.db")))
            {
                foreach(var userid in userids)
                {

                    Base.Log.WriteDebug("[broker/database] Migrating {0} to single database", userid);

                    var old_dbdir  = Path.Combine(dbdir, userid);
                    var new_dbdir  = Path.Combine(dbdir, userid + ".tmp");

                    // The final <id> directory must be absent for the later move into it to
                    // succeed, and the .tmp staging directory must start empty, so leftovers of
                    // both are deleted.
                    if(Directory.Exists(old_dbdir))
                    {
                        Base.Log.WriteDebug("[broker/database]    deleting {0}", old_dbdir);
                        Directory.Delete(old_dbdir, true);
                    }

                    if(Directory.Exists(new_dbdir))
                    {
                        Base.Log.WriteDebug("[broker/database]    deleting {0}", new_dbdir);
                        Directory.Delete(new_dbdir, true);
                    }
                    var music_dbdir = Path.Combine(dbdir, "music_" + userid);
                    var music_backup_dir = Path.Combine(backup_dir, "music_" + userid);

                    Base.Log.WriteDebug("[broker/database] Creating {0}", new_dbdir);
                    Directory.CreateDirectory(new_dbdir);

                    // The genres file comes from the user's music_ directory first, then falls
                    // back to the shared one in dbdir. If neither exists, none is copied.
                    var genres_path = Path.Combine(music_dbdir, "genres_v2.pelravia");
                    var converted_genres_path = Path.Combine(dbdir, "genres_v2.pelravia");
                    var new_gernes_path = Path.Combine(new_dbdir, "genres_v2.pelravia");
                    if(File.Exists(genres_path))
                    {
                        Base.Log.WriteDebug("[broker/database]    copying {0} -> {1}", genres_path, new_gernes_path);
                        File.Copy(genres_path, new_gernes_path);
                    }
                    else if(File.Exists(converted_genres_path))
                    {
                        Base.Log.WriteDebug("[broker/database]    copying {0} -> {1}", converted_genres_path, new_gernes_path);
                        File.Copy(converted_genres_path, new_gernes_path);
                    }

                    var common_clientdata_dir     = Path.Combine(dbdir, "clientdata.db");
                    var new_clientdata_dir        = Path.Combine(new_dbdir, "clientdata.db");
                    Base.Log.WriteDebug("[broker/database]    copying {0} -> {1}", common_clientdata_dir, new_clientdata_dir);
                    // clientdata.db is copied into every user rather than moved; the shared one
                    // moves to backup after the loop.
                    Base.Utils.CopyDirectory(common_clientdata_dir, new_clientdata_dir);

                    // The new store is written as broker_1.db inside the staging directory. The
                    // key-space numbers below match the KEYSPACE_ constants, and the radio key
                    // space is left empty.
                    using(var old_music_db         = new LevelDb.Database(Path.Combine(music_dbdir, "music_2.db")))
                    using(var old_playlists_db     = new LevelDb.Database(Path.Combine(music_dbdir, "playlists.db")))
                    using(var old_profiledata_db   = new LevelDb.Database(Path.Combine(music_dbdir, "profiledata.db")))
                    using(var new_broker_db        = new LevelDb.Database(Path.Combine(new_dbdir, "broker_1.db")))
                    {
                        Base.Log.WriteDebug("[broker/database]    merging tinysooid db");
                        var new_keyspace = new_broker_db.GetKeySpace(1); // tinysooid
                        foreach(var kv in tinysooid_db)
                            new_keyspace.Put(kv.Key, kv.Value);

                        Base.Log.WriteDebug("[broker/database]    merging images db");
                        new_keyspace = new_broker_db.GetKeySpace(2); // images
                        foreach(var kv in images_db)
                            new_keyspace.Put(kv.Key, kv.Value);

                        Base.Log.WriteDebug("[broker/database]    merging basicmetadata db");
                        new_keyspace = new_broker_db.GetKeySpace(7); // basicmetadata
                        foreach(var kv in basicmetadata_db)
                            new_keyspace.Put(kv.Key, kv.Value);

                        Base.Log.WriteDebug("[broker/database]    merging metadata_cache db");
                        new_keyspace = new_broker_db.GetKeySpace(Database.KEYSPACE_METADATA_CACHE);
                        foreach(var kv in metadata_cache_db)
                            new_keyspace.Put(kv.Key, kv.Value);

                        Base.Log.WriteDebug("[broker/database]    merging profiledata db");
                        new_keyspace = new_broker_db.GetKeySpace(5); // profiledata
                        foreach(var kv in old_profiledata_db)
                            new_keyspace.Put(kv.Key, kv.Value);

                        Base.Log.WriteDebug("[broker/database]    merging playlists db");
                        new_keyspace = new_broker_db.GetKeySpace(4); // playlists
                        foreach(var kv in old_playlists_db)
                            new_keyspace.Put(kv.Key, kv.Value);

                        Base.Log.WriteDebug("[broker/database]    merging music db");
                        new_keyspace = new_broker_db.GetKeySpace(3); // music
                        foreach(var kv in old_music_db)
                            new_keyspace.Put(kv.Key, kv.Value);
                    }

                    Base.Log.WriteDebug("[broker/database]    merging complete");

                    var new_images_dir             = Path.Combine(new_dbdir, "images_1");

                    // With several users, the shared images_1 is copied into each one and deleted
                    // after the loop. With one user it is moved in directly, which can only happen
                    // once.
                    if(multiple)
                    {
                        // Multiple libraries means images cannot be in the same dir, so copy
                        Base.Log.WriteDebug("[broker/database] copying {0} -> {1}", common_images_dir, new_images_dir);
                        Base.Utils.CopyDirectory(common_images_dir, new_images_dir);
                    }
                    else
                    {
                        // Only one library, so just move images over
                        Base.Log.WriteDebug("[broker/database] moving {0} -> {1}", common_images_dir, new_images_dir);
                        Directory.Move(common_images_dir, new_images_dir);
                    }

                    var new_transport_dir          = Path.Combine(new_dbdir, "transport");
                    Base.Log.WriteDebug("[broker/database] moving {0} -> {1}", common_transport_dir, new_transport_dir);
                    // Transport is copied into each user, and the shared directory is deleted once
                    // after the loop.
                    Base.Utils.CopyDirectory(common_transport_dir, new_transport_dir);

                    Base.Log.WriteDebug("[broker/database] moving {0} -> {1}", new_dbdir, old_dbdir);
                    // Staging becomes the final <id> directory only after the merge and copies
                    // have finished. The music_ source then goes to backup, so a later run no
                    // longer finds it as 1.0 data.
                    Directory.Move(new_dbdir, old_dbdir);

                    Base.Log.WriteDebug("[broker/database] moving {0} -> {1}", music_dbdir, music_backup_dir);
                    Directory.Move(music_dbdir, music_backup_dir);
                }
            }

            // Clean up leftover old stuff
            Action<string> moveToBackupDir = (fn) =>
            {
                var ospath = Path.Combine(dbdir, fn);
                var osbpath = Path.Combine(backup_dir, fn);

                Base.Log.WriteDebug("[broker/database] moving {0} -> {1}", ospath, osbpath);
                Directory.Move(ospath, osbpath);
            };

            // These moves come after the using block above has closed the shared LevelDB
            // databases, so their directories are no longer open when they move.
            moveToBackupDir("tinysooid.db");
            moveToBackupDir("images_1.db");
            moveToBackupDir(basicmetadata_dbname);
            moveToBackupDir("metadata_cache.db");
            moveToBackupDir("clientdata.db");

            // With multiple libraries each one got a copy of images_1, so the
            // shared one goes; with one library it was moved into place
            if(multiple)
            {
                Base.Log.WriteDebug("[broker/database] deleting {0}", common_images_dir);
                Directory.Delete(common_images_dir, recursive: true);
            }

            // Each library got a copy of transport, so the shared one goes
            Base.Log.WriteDebug("[broker/database] deleting {0}", common_transport_dir);
            Directory.Delete(common_transport_dir, recursive: true);


            Base.Log.WriteDebug("[broker/database] ==================================================================================================");
            Base.Log.WriteDebug("[broker/database] ==================================================================================================");
            Base.Log.WriteDebug("[broker/database] ==================================================================================================");
        }

        private static (string vacdir, string prevdir, string tmpdir) _VacuumPaths(string datadir)
        {
            return StoreMigration._VacuumPaths(datadir);
        }

        // The vacuum's directory swap: the live database moves aside as
        // the backup, and the compacted one takes its place. If the
        // second move throws, the first is undone so the database is
        // back where it was.
        internal static void _SwapVacuumDirs(string dbdir, string prevdir, string tmpdir)
        {
            Directory.Move(dbdir, prevdir);
            try
            {
                Directory.Move(tmpdir, dbdir);
            }
            catch
            {
                // If the rollback move also fails, that failure is ignored and the second move's
                // error is rethrown, leaving the live data at prevdir.
                try { Directory.Move(prevdir, dbdir); } catch { }
                throw;
            }
        }

        private static void RefuseIfInterruptedVacuum(string datadir)
        {
            StoreMigration.RefuseIfInterruptedVacuum(datadir);
        }

        public static void CleanupVacuumLeftovers(string datadir)
            => CleanupVacuumLeftovers(datadir, DefaultEngine);

        internal static void CleanupVacuumLeftovers(string datadir, StorageEngine engine)
        {
            // The vacuum does not run on the SQLite engine, so there is nothing to clean up.
            if(engine == StorageEngine.Sqlite)
                return;

            // Leftovers are removed only while the live vacuum directory exists. Deletion failures
            // are ignored.
            var (vac, prev, tmp) = _VacuumPaths(datadir);
            if(!Directory.Exists(vac))
                return; // nothing interrupted
            // The backup and the staging directory left by an earlier vacuum are discarded.
            if(Directory.Exists(prev))
            {
                try { Directory.Delete(prev, recursive: true); } catch { }
            }
            if(Directory.Exists(tmp))
            {
                try { Directory.Delete(tmp, recursive: true); } catch { }
            }
        }

        public static void Vacuum(string datadir)
            => Vacuum(datadir, DefaultEngine);

        /// <summary>
        /// Whether a vacuum pass does anything for this engine; it only
        /// runs on LevelDB.
        /// </summary>
        internal static bool VacuumDoesWork(StorageEngine engine) => engine != StorageEngine.Sqlite;

        internal static void Vacuum(string datadir, StorageEngine engine)
        {

            // A local that hides the instance GetDirectorySize. It sums every file under the
            // folder, in bytes, sequentially.
            long GetDirectorySize(string folderPath)
            {
                var folder = new DirectoryInfo(folderPath);
                return folder.EnumerateFiles("*", SearchOption.AllDirectories)
                    .Sum(fi => fi.Length);
            }

            // On SQLite this returns before anything is logged, matching VacuumDoesWork.
            if(!VacuumDoesWork(engine))
                return;

            VacuumOperation.Log.WriteInfo("==================================================================================================");
            VacuumOperation.Log.WriteInfo("===[ Database Vacuum ]============================================================================");
            VacuumOperation.Log.WriteInfo("==================================================================================================");


            // As the log line says, the live tree is vacuumed into the staging tree, and the
            // backup ends up at prevdbdir.
            var (vacdbdir, prevdbdir, tmpdbdir) = _VacuumPaths(datadir);
            var sw = System.Diagnostics.Stopwatch.StartNew();

            VacuumOperation.Log.WriteInfo($"Vacuuming {vacdbdir} => {tmpdbdir} (backup will be in {prevdbdir})");

            // This check runs before anything below changes the directory.
            RefuseIfInterruptedVacuum(datadir);

            // This is not normal ... it should have been created in engage_database (i.e.
            // Database.cs constructor)
            if(!Directory.Exists(vacdbdir))
                return;

            // A staging directory left by an earlier vacuum is cleared first.
            if(Directory.Exists(tmpdbdir))
                Directory.Delete(tmpdbdir, recursive: true);

            var imagedir = Path.Combine(datadir, Zalsabex.Broker.Modules.Core.Config.ImagesDirectoryName);
            // Images are measured before and after the run, in whole MiB, so the log can compare
            // the two sizes.
            long old_imagedir_size = GetDirectorySize(imagedir) / 1048576L;
            using(var db = new LevelDb.Database(vacdbdir))
            using(var new_db = new LevelDb.Database(tmpdbdir))
            {
                // The operation gets both databases. Both handles are disposed before any sizes
                // are read and before any directory is moved.
                VacuumOperation op = new VacuumOperation(datadir, db, new_db);
                op.Run();
            }
            long new_imagedir_size = GetDirectorySize(imagedir) / 1048576L;

            // The staging tree is still at tmpdbdir here, because the swap comes later.
            VacuumOperation.Log.WriteInfo($"[db]     old size={GetDirectorySize(vacdbdir) / 1048576L}MiB, new size={GetDirectorySize(tmpdbdir) / 1048576L}MiB");
            VacuumOperation.Log.WriteInfo($"[images] old size={old_imagedir_size}MiB, new size={new_imagedir_size}MiB");


            VacuumOperation.Log.WriteInfo($"swapping {vacdbdir} => {prevdbdir} and {tmpdbdir} => {vacdbdir}");


            // Start transport afresh with an empty directory.
            var transportdir = Path.Combine(datadir, "transport");
            // Transport is reset only if it already exists; a missing transport directory is not
            // created here.
            if(Directory.Exists(transportdir)) { Directory.Delete(transportdir, recursive: true); Directory.CreateDirectory(transportdir); }

            // Directory.Move fails when the destination exists, so a stale backup is deleted
            // before the swap moves the live tree there.
            if(Directory.Exists(prevdbdir))
                Directory.Delete(prevdbdir, recursive: true);

            // _SwapVacuumDirs puts the database back if the second rename throws.
            _SwapVacuumDirs(vacdbdir, prevdbdir, tmpdbdir);

            // The backup is removed on a pool thread so the method returns without waiting. Any
            // failure there is ignored.
            ThreadPool.QueueUserWorkItem((_) =>
            {
                    // Deliver the `prev` db into the void
                    try { if(Directory.Exists(prevdbdir)) Directory.Delete(prevdbdir, recursive: true); } catch { }
                });


            VacuumOperation.Log.WriteInfo($"finished Vacuum in {sw.ElapsedMilliseconds}ms");
            VacuumOperation.Log.WriteInfo("==================================================================================================");
            VacuumOperation.Log.WriteInfo("==================================================================================================");
            VacuumOperation.Log.WriteInfo("==================================================================================================");
        }

        /// <summary>
        /// -sqlitestorage: the data store is a SQLite file.
        /// </summary>
        public static readonly bool SqliteStorageEnabled = CommandLine.Get("sqlitestorage") != null;

        /// <summary>Which engine a database directory holds.</summary>
        public enum StorageEngine
        {
            LevelDb = 0,
            Sqlite = 1,
        }

        /// <summary>
        /// Key-space ids passed to GetKeySpace. MigrateToSingleDatabase uses 1 to 7 as literals
        /// with the same meanings, so the two must change together.
        /// </summary>
        public const byte KEYSPACE_TINYSOOID        = 1;
        public const byte KEYSPACE_IMAGES           = 2;
        public const byte KEYSPACE_MUSIC            = 3;
        public const byte KEYSPACE_PLAYLISTS        = 4;
        public const byte KEYSPACE_PROFILEDATA      = 5;
        public const byte KEYSPACE_METADATA_CACHE   = 6;
        public const byte KEYSPACE_BASIC_METADATA   = 7;
        public const byte KEYSPACE_RADIO            = 8;

        /// <summary>
        /// Used in the broker_N.db directory name, so 4 yields the broker_4.db path that the
        /// constructor, Validate and Purge refer to.
        /// </summary>
        internal const int CURRENT_DATABASE_VERSION = 4;
        /// <summary>
        /// Static and shared by every instance in the process; the first constructor to run sets
        /// it.
        /// </summary>
        private static bool __did_purge = false;

        // Delete retry policy for the `-purgeall` path: up to 60 retries,
        // 500ms apart, about half a minute for each tree.
        private const int _PURGE_DELETE_ATTEMPTS = 60;
        private const int _PURGE_DELETE_WAIT_MS = 500;
    }
}
