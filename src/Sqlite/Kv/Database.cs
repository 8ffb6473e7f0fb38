/*
 * Stores byte-array keys and values in one WITHOUT ROWID SQLite table, and adds pooled point
 * reads, streamed range scans, typed multi-table batch writes, schema migration and validated
 * creation on top of it. A missing plain file is built under a per-process work name, checkpointed
 * and only then published; the constructor then opens the single write connection in WAL mode.
 * Put, Delete, Write and the index methods all run on that connection under the _write lock. Point
 * reads, counts and record reads lease a connection from an idle stack guarded by _gate, while
 * each scan opens a private connection that is tracked by weak reference in _scans. TryClose sets
 * _disposed under _gate, waits for leased reads and in-flight scan closes to drain, then closes
 * scans, idle readers and the write connection, folding any close failure into its result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Globalization;
using System.IO;
using Base;
using System.Threading;
using Microsoft.Data.Sqlite;
using System.Runtime.CompilerServices;
using Sqlite.Schema;
using SQLitePCL;

namespace Sqlite.Kv
{
    /// <summary>
    /// Key-value store built on a raw WITHOUT ROWID SQLite table: point
    /// get/put/delete, prefix scan, range scan, full iteration, Count and
    /// explicit write-transaction batching.
    ///
    /// Storage:
    ///   CREATE TABLE kv (k BLOB PRIMARY KEY, v BLOB NOT NULL) WITHOUT ROWID;
    ///
    /// Range scans are ordered by SQLite's BLOB comparator (memcmp + length tiebreak).
    ///
    /// Thread safety: writes are serialised by a writer lock; reads use pooled
    /// connections of their own, and every scan opens a private connection.
    /// </summary>
    [SuppressMessage("Style", "IDE1006", Justification = "existing public V1Database surface")]
    public class Database : IDisposable, IEnumerable<KeyValuePair<byte[], ByteBuffer>>
    {
        /// <summary>
        /// Caps how many returned read connections are kept for reuse, not how many may be leased
        /// at once. A lease returned while eight are already idle is closed instead of pooled.
        /// </summary>
        internal const int READ_POOL_MAX_IDLE = 8;

        /// <summary>
        /// Holds the provenance pairs source, entries, created_utc, tool_version and verify, which
        /// CreateAtomically writes and RequireConvertedFile reads back.
        /// </summary>
        private const string META_TABLE = "_kvconvert_meta";
        private const string CREATE_META =
            "CREATE TABLE IF NOT EXISTS " + META_TABLE + " " +
            "(k TEXT PRIMARY KEY, v TEXT) WITHOUT ROWID";
        private const string KV_TABLE = "kv";
        /// <summary>
        /// The exact string _DescribeKvTable must produce for an acceptable file: each column as
        /// name:TYPE:notnull:pk-ordinal, joined by '|', then the WITHOUT ROWID flag. k is the only
        /// key column (ordinal 1) and v has ordinal 0.
        /// </summary>
        private const string KV_SHAPE = "k:BLOB:1:1|v:BLOB:1:0|without_rowid=1";

        /// <summary>
        /// Rendered once during type initialisation from KvSchemaV1, so the DDL used when creating
        /// a store and the schema given to migrations come from one definition. If that schema had
        /// no kv table, the type initialiser would fail.
        /// </summary>
        public static readonly string CREATE_KV_TABLE = _RenderKvTable();

        private static string _RenderKvTable()
        {
            // Linear search by exact name; the first table called kv supplies the CREATE TABLE
            // text.
            foreach (var d in KvSchemaV1().Tables)
                if (d.Name == KV_TABLE) return d.ToCreateTableSql();
            throw new System.InvalidOperationException("KvSchemaV1 does not declare the '" + KV_TABLE + "' table.");
        }

        /// <summary>
        /// Name, declared type, NOT NULL, pk ordinal for every column of the
        /// table plus whether it was declared WITHOUT ROWID. pk ORDINAL, not
        /// just membership: k:BLOB:1:0&amp;v:BLOB:1:1 is a different index.
        /// </summary>
        private static string _DescribeKvTable(SqliteConnection conn)
        {
            var cols = new List<string>();
            using (var c = conn.CreateCommand())
            {
                c.CommandText = "PRAGMA table_info('" + KV_TABLE + "')";
                using var r = c.ExecuteReader();
                while (r.Read())
                    cols.Add(r.GetString(1) + ":" + r.GetString(2).ToUpperInvariant()
                             + ":" + r.GetInt32(3) + ":" + r.GetInt32(5));
            }
            // table_info does not report WITHOUT ROWID, so the stored CREATE statement is checked
            // instead. A missing table yields null, which is treated as empty DDL and so gives 0.
            int without = 0;
            using (var c = conn.CreateCommand())
            {
                c.CommandText = "SELECT sql FROM sqlite_master WHERE type='table' AND name='" + KV_TABLE + "'";
                if (TableDefinition.DdlDeclaresWithoutRowId(c.ExecuteScalar() as string ?? "")) without = 1;
            }
            // Columns come out in cid order, so a valid table gives
            // k:BLOB:1:1|v:BLOB:1:0|without_rowid=1. An added column, a swapped order or a rowid
            // table each changes the string.
            return string.Join("|", cols) + "|without_rowid=" + without;
        }

        private readonly SqliteConnection _conn;   // the single write connection
        private readonly string _path;
        /// <summary>
        /// Volatile because many paths read it without _gate so they can fail fast. Only TryClose
        /// sets it, inside _gate, and nothing clears it.
        /// </summary>
        private volatile bool _disposed;
        private bool _disposecomplete;   // first TryClose has run every close
        private bool _closefailed;       // some close failed
        /// <summary>
        /// Raised under _gate before a tracked scan connection is disposed outside the lock, and
        /// lowered afterwards; TryClose waits while it is above zero.
        /// </summary>
        private int _scanclosing;        // scan connections closing outside _gate

        /// <summary>
        /// Highest number of simultaneously leased read connections seen so far, raised in
        /// _TakeRead.
        /// </summary>
        private int _readpeak;
        /// <summary>
        /// Number of leases still out when TryClose started, kept for the diagnostic property
        /// below.
        /// </summary>
        private int _readliveatdispose;
        /// <summary>
        /// True from just before Write opens its transaction until that transaction ends, whether
        /// or not it committed.
        /// </summary>
        internal volatile bool WriteInProgress;
        /// <summary>
        /// Diagnostic hooks. AfterRecordParent runs after a record read finds its parent row, and
        /// RecordEndFault runs just before a record read's COMMIT or ROLLBACK. BeforeReadClose is
        /// copied into each read connection when it opens and is given that connection's native
        /// handle before it closes.
        /// </summary>
        internal Action AfterRecordParent;
        internal Action RecordEndFault;
        internal Action<sqlite3> BeforeReadClose;

        /// <summary>
        /// Guards the scan list, both read-pool collections, _scanclosing, _readpeak,
        /// _disposecomplete and _closefailed. It is also the monitor TryClose waits on and that
        /// returning leases and scan closes pulse.
        /// </summary>
        private readonly object _gate = new object();
        /// <summary>
        /// Weak references, so this list alone does not keep an abandoned scan's connection
        /// reachable; collected entries are pruned whenever a scan opens.
        /// </summary>
        private readonly List<WeakReference<SqliteConnection>> _scans = new List<WeakReference<SqliteConnection>>();
        /// <summary>
        /// A stack, so the most recently returned connection is the next one handed out.
        /// </summary>
        private readonly Stack<ReadConn> _readidle = new Stack<ReadConn>();
        /// <summary>
        /// Every connection currently leased. Under _gate a pooled connection is moved from here to
        /// _readidle in one step, so it is never in both.
        /// </summary>
        private readonly HashSet<ReadConn> _readlive = new HashSet<ReadConn>();
        /// <summary>
        /// Committed interned-name ids, keyed first by dictionary table and then by name, both
        /// compared ordinally. Only _PublishInterned fills it, after a commit.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, long>> _dictionaryIds =
            new Dictionary<string, Dictionary<string, long>>(StringComparer.Ordinal);

        /// <summary>
        /// A connection factory for every connection this instance opens, so a
        /// caller can wrap it with native hooks.
        /// </summary>
        private readonly Func<string, SqliteConnection> _connect;

        /// <summary>
        /// Built lazily by _EnsureWriteCommands on the first write and reused for the instance's
        /// life, with parameters rebound on each call. Outside Write their Transaction is null, so
        /// each Put or Delete autocommits.
        /// </summary>
        private SqliteCommand _ins, _del;
        private SqliteParameter _insK, _insV, _delK;

        /// <summary>
        /// Diagnostics are read under _gate so each value matches a state the locked code could
        /// have left.
        /// </summary>
        internal int PeakConcurrentReads { get { lock (_gate) return _readpeak; } }
        internal int IdleReadConnections { get { lock (_gate) return _readidle.Count; } }
        internal int LiveReadConnections { get { lock (_gate) return _readlive.Count; } }
        internal bool DisposeCompleted { get { lock (_gate) return _disposecomplete; } }
        internal int ReadsLiveAtDisposeEntry { get { lock (_gate) return _readliveatdispose; } }

        /// <summary>
        /// True before any write has built the parameters, and after every binding write, since
        /// Put, Delete and Write clear them in a finally. It reads the fields without a lock.
        /// </summary>
        internal bool WriteBindingsCleared =>
            (_insK == null || _insK.Value == null)
            && (_insV == null || _insV.Value == null)
            && (_delK == null || _delK.Value == null);

        // Range scans hold streaming readers, so they open their own
        // connections: writes keep committing while a scan walks old state.
        private SqliteConnection _OpenScanConnection()
        {
            // The disposed check and the registration run under the same lock TryClose uses to set
            // _disposed and snapshot _scans. Each scan connection is therefore either refused here
            // or included in that snapshot.
            lock (_gate)
            {
                if (_disposed)
                    throw new ObjectDisposedException("Sqlite.Kv.Database");
                var c = _connect(_ConnectionString(_path));
                c.Open();
                // Drops entries whose connection has been collected, so the list does not grow
                // with abandoned scans.
                _scans.RemoveAll(static w => !w.TryGetTarget(out _));
                _scans.Add(new WeakReference<SqliteConnection>(c));
                return c;
            }
        }

        private void _CloseScanConnection(SqliteConnection c)
        {
            // Only a connection still listed in _scans is closed here; once TryClose has claimed
            // and cleared the list, this returns and leaves the close to TryClose. Disposal
            // happens outside _gate, and _scanclosing tells TryClose that a close is still under
            // way.
            bool tracked = false;
            lock (_gate)
            {
                for (int i = 0; i < _scans.Count; i++)
                    if (_scans[i].TryGetTarget(out var s) && ReferenceEquals(s, c))
                    {
                        _scans.RemoveAt(i);
                        tracked = true;
                        _scanclosing++;
                        break;
                    }
            }
            if (!tracked)
                return;
            bool ok = false;
            // If Dispose throws, the finally still records the failure and lowers the counter,
            // waking TryClose when the last in-flight close ends; the exception then propagates to
            // the iterator's caller.
            try { c.Dispose(); ok = true; }
            finally
            {
                lock (_gate)
                {
                    if (!ok) _closefailed = true;
                    if (--_scanclosing == 0) Monitor.PulseAll(_gate);
                }
            }
        }

        /// <summary>
        /// Closes one iterator's cursor and connection as a unit, the cursor
        /// under that connection's own lock.
        /// </summary>
        private void _CloseScan(ScanCursor cur, SqliteConnection conn)
        {
            // lock(conn) keeps the cursor close from interleaving with a row step, or with
            // TryClose disposing the same claimed connection. The finally releases the connection
            // even if the cursor close throws.
            try
            {
                lock (conn)
                    _CloseScanCursor(cur);
            }
            finally
            {
                _CloseScanConnection(conn);
            }
        }

        /// <summary>
        /// Pops an idle connection or opens a new one while holding _gate, so a new connection and
        /// its commands are built inside the lock and concurrent first reads open one at a time.
        /// Because the lease joins _readlive under the same lock as the disposed check, TryClose
        /// can never miss a lease it must wait for.
        /// </summary>
        private ReadLease _TakeRead()
        {
            lock (_gate)
            {
                if (_disposed)
                    throw new ObjectDisposedException("Sqlite.Kv.Database");
                var c = _readidle.Count > 0 ? _readidle.Pop() : ReadConn.Open(this);
                _readlive.Add(c);
                if (_readlive.Count > _readpeak) _readpeak = _readlive.Count;
                return new ReadLease(this, c);
            }
        }

        /// <summary>
        /// Takes n leases recursively, each held by a using on its own stack frame, runs whileHeld
        /// while all n are out, then returns them innermost first. With n = 3 and an empty pool,
        /// three connections are opened, the peak reaches at least 3, and up to three become idle
        /// afterwards.
        /// </summary>
        internal void HoldReadsThenReturn(int n, Action whileHeld = null)
        {
            if (n == 0) { if (whileHeld != null) whileHeld(); return; }
            using var _ = _TakeRead();
            HoldReadsThenReturn(n - 1, whileHeld);
        }

        /// <summary>
        /// Returns its connection to the pool on Dispose; a default instance has a null _db and
        /// does nothing.
        /// </summary>
        private readonly struct ReadLease : IDisposable
        {
            private readonly Database _db;
            internal readonly ReadConn Conn;
            internal ReadLease(Database db, ReadConn c) { _db = db; Conn = c; }
            public void Dispose() { if (_db != null) _Return(_db, Conn); }
            private static void _Return(Database db, ReadConn r)
            {
                // A connection not in _readlive is ignored, so disposing two copies of the same
                // struct lease returns its connection only once.
                lock (db._gate)
                {
                    if (!db._readlive.Contains(r))
                        return;   // not ours, or already returned
                    // Pooled only while the instance is open, the connection is not marked broken
                    // and fewer than READ_POOL_MAX_IDLE connections are idle. Bindings are cleared
                    // before it becomes idle.
                    if (!db._disposed && !r.Broken && db._readidle.Count < READ_POOL_MAX_IDLE)
                    {
                        r.ClearBindings();
                        db._readlive.Remove(r);
                        db._readidle.Push(r);
                        return;
                    }
                }
                // Closed outside the gate: disposing a connection takes its
                // own locks.
                bool ok = false;
                // ReadConn.Dispose reports handled close failures as false, and a throw also
                // leaves ok false. The finally always drops the lease from _readlive and pulses
                // when the last one goes, so a waiting TryClose can proceed even after a failed
                // close.
                try { ok = r.Dispose(); }
                finally
                {
                    lock (db._gate)
                    {
                        if (!ok) db._closefailed = true;
                        db._readlive.Remove(r);
                        if (db._readlive.Count == 0)
                            Monitor.PulseAll(db._gate);
                    }
                }
            }
        }

        // ------------------------------------------------------------------
        // Connection string. Pooling=false makes Dispose close the native
        // connection synchronously.
        // ------------------------------------------------------------------

        private static string _ConnectionString(string path) =>
            new SqliteConnectionStringBuilder { DataSource = path, Pooling = false }.ToString();

        // ------------------------------------------------------------------
        // Construction
        //
        // path may be a filesystem path, ":memory:" (transient), or a SQLite
        // URI beginning with "file:". Only a plain filesystem path that does
        // not exist yet is created on disk first.
        // ------------------------------------------------------------------

        public Database(string path) : this(path, SqliteEngine.Connect) { }

        /// <summary>
        /// Opens the store's main file through the default connection factory.
        /// </summary>
        public Database(StorePath store) : this(store.MainFile) { }

        /// <summary>
        /// The factory opens this instance's write, read and scan connections; CreateAtomically and
        /// RequireConvertedFile connect through SqliteEngine.Connect instead.
        /// </summary>
        internal Database(string path, Func<string, SqliteConnection> connect)
        {
            _path = path;
            _connect = connect;

            // Only a non-blank path that is neither ":memory:" nor a "file:" URI (matched
            // case-insensitively) counts as a plain file that may be created.
            bool isFile = !string.IsNullOrWhiteSpace(path)
                && path != ":memory:"
                && !path.StartsWith("file:", StringComparison.OrdinalIgnoreCase);

            // A missing plain file is fully built and published before it is opened here, so the
            // kv table check below passes. An existing file is opened as found and must already
            // hold the table.
            if (isFile && !File.Exists(path))
                CreateAtomically(path, PublishSteps.Native);

            _conn = _connect(_ConnectionString(path));
            try
            {
                _conn.Open();

                // WAL is required so that readers run concurrently with the writer.
                string mode = _ExecScalar("PRAGMA journal_mode=WAL") as string;
                if (!string.Equals(mode, "wal", StringComparison.OrdinalIgnoreCase))
                    throw new Zalsabex.Kv.StorageOpenRefusedException(
                        $"Sqlite.Kv requires WAL journal mode; '{path}' reports '{mode}'. " +
                        "A database directory on a filesystem that cannot host the -shm file (NFS/SMB), " +
                        "or a :memory:/temp database, will do this.");

                // NORMAL is enough for WAL and avoids an fsync per batch.
                _Exec("PRAGMA synchronous=NORMAL");

                // Checks only that a table named kv exists; its shape is checked by
                // RequireConvertedFile, not here.
                _RequireKvTable();
            }
            catch (Exception e)
            {
                // The write connection is disposed on every failure, so a refused open keeps no
                // handle; any other exception is wrapped with the path.
                _conn.Dispose();
                // A refusal is already the right exception; pass it on as is.
                if (e is Zalsabex.Kv.StorageOpenRefusedException) throw;
                throw new Zalsabex.Kv.StorageOpenRefusedException(
                    "[sqlite/kv] '" + path + "' could not be opened: " + e.Message, e);
            }
        }

        public string Path => _path;

        /// <summary>
        /// Each call returns a new KeySpace bound to this instance and the given byte.
        /// </summary>
        public KeySpace GetKeySpace(byte ks) => new KeySpace(this, ks);

        // ------------------------------------------------------------------
        // Atomic creation: the new store is built under a work path and only
        // published at its final name once its tables exist.
        // ------------------------------------------------------------------

        internal static void CreateAtomically(string path, PublishSteps publish)
        {
            // The process id in the name keeps two processes building the same store on separate
            // work files; for path store.sqlite this gives store.sqlite.create-4242.tmp.
            var work = path + ".create-" + System.Environment.ProcessId + ".tmp";

            // Deletes every file in the target directory matching <name>.create-*.tmp*. That
            // covers this process's work file with its sidecars and any other process's leftovers.
            // Listing or deleting errors are ignored, and only files outside this process's work
            // set are traced.
            void Sweep()
            {
                var dir = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(path));
                if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir))
                    return;
                string[] found;
                try { found = Directory.GetFiles(dir, System.IO.Path.GetFileName(path) + ".create-*.tmp*"); }
                catch { return; }
                foreach (var p in found)
                    try
                    {
                        if (!File.Exists(p)) continue;
                        File.Delete(p);
                        if (!new StorePath(work).Files.Contains(p))
                            Log.WriteTrace("[sqlite.kv] swept a stale cross-pid leftover: {0}", p);
                    }
                    catch { }
            }

            // Clears leftovers before building, so the work file starts empty even if an earlier
            // attempt under the same process id died partway.
            Sweep();
            try
            {
                // With pooling off, leaving this using closes the native handle, so no connection
                // still holds the work file when it is published.
                var bld = new SqliteConnectionStringBuilder { DataSource = work, Pooling = false };
                using (var conn = SqliteEngine.Connect(bld.ToString()))
                {
                    conn.Open();
                    using (var cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = "PRAGMA journal_mode=WAL";
                        var mode = cmd.ExecuteScalar() as string;
                        if (!string.Equals(mode, "wal", StringComparison.OrdinalIgnoreCase))
                            throw new Zalsabex.Kv.StorageOpenRefusedException(
                                $"Sqlite.Kv requires WAL journal mode for '{path}'; reports '{mode}'.");
                    }
                    // One transaction creates kv, the meta table and its rows, so the work file
                    // has all of them or none.
                    using (var tx = conn.BeginTransaction())
                    {
                        //
                        // Provenance ships with the store: it reads as fresh
                        // rather than as a conversion that produced no data.
                        //
                        using var mc = conn.CreateCommand();
                        mc.Transaction = tx;
                        mc.CommandText = CREATE_KV_TABLE + ";" + CREATE_META +
                            ";INSERT INTO " + META_TABLE + "(k,v) VALUES" +
                            "('source','(created by the broker, not converted)')," +
                            "('entries','0')," +
                            "('created_utc',$created)," +
                            "('tool_version',$tool)," +
                            "('verify','fresh')";
                        // created_utc is written in the round-trip "o" format with the invariant
                        // culture, which RequireConvertedFile parses back with RoundtripKind.
                        // tool_version falls back to "unknown" when the assembly has no version.
                        mc.Parameters.AddWithValue("$created", DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture));
                        mc.Parameters.AddWithValue("$tool",
                            typeof(Database).Assembly.GetName().Version?.ToString() ?? "unknown");
                        mc.ExecuteNonQuery();
                        tx.Commit();
                    }
                    //
                    // Fold the WAL into the main file before the work file is
                    // renamed.
                    //
                    using (var cmd = conn.CreateCommand())
                    {
                        // TRUNCATE copies the WAL into the main file and empties the -wal file, so
                        // once the connection closes the work file alone holds the tables.
                        cmd.CommandText = "PRAGMA wal_checkpoint(TRUNCATE)";
                        cmd.ExecuteNonQuery();
                    }
                }
                //
                // Never replace a file that appeared while this one was
                // building.
                //
                if (File.Exists(path))
                    throw new Zalsabex.Kv.StorageOpenRefusedException(
                        "[sqlite/kv] '" + path + "' appeared while this boot was building a new store. Refusing " +
                        "to replace it -- a conversion may have completed against this data directory. Restart the " +
                        "broker to boot on the store that is there.");
                //
                // A failed remove must ABORT the publish, not fall through to
                // the rename.
                //
                try { DeleteSidecars(path); }
                catch (Exception we)
                {
                    throw new Zalsabex.Kv.StorageOpenRefusedException(
                        "[sqlite/kv] could not remove a leftover sidecar before publishing '" + path + "': " + we.Message, we);
                }
                // The completed, checkpointed work file is handed to the publish steps to appear
                // under its final name; the constructor passes PublishSteps.Native.
                publish.Publish(work, path);
            }
            catch (Exception e)
            {
                // Any failure runs Sweep again, removing this attempt's work files. Refusals pass
                // through unchanged and other exceptions are wrapped with the path.
                Sweep();
                if (e is Zalsabex.Kv.StorageOpenRefusedException) throw;
                throw new Zalsabex.Kv.StorageOpenRefusedException(
                    "[sqlite/kv] could not create '" + path + "': " + e.Message, e);
            }
        }

        /// <summary>
        /// Removes <paramref name="path"/>'s -wal and -shm. Only safe while no
        /// connection holds <paramref name="path"/>.
        /// </summary>
        public static void DeleteSidecars(string path) => new StorePath(path).DeleteSidecars();

        /// <summary>
        /// Validates the store's main file with the same checks.
        /// </summary>
        public static string RequireConvertedFile(StorePath store, int knownVersion) =>
            RequireConvertedFile(store.MainFile, knownVersion);

        /// <summary>
        /// Validates <paramref name="path"/> before this instance opens it and
        /// returns a one-line provenance summary for the boot trace.
        /// </summary>
        public static string RequireConvertedFile(string path, int knownVersion)
        {
            // Checks run in order: presence, user_version, kv existence, kv shape, meta existence,
            // verify value, then created_utc. The first failure throws, so a message names only
            // the first problem found.
            try
            {
                // A zero-length file is refused like a missing one, since SQLite would otherwise
                // open it as an empty database.
                if (!File.Exists(path) || new FileInfo(path).Length == 0)
                    throw new Zalsabex.Kv.StorageOpenRefusedException(
                        "[sqlite/kv] '" + path + "' does not look like a converted broker database (missing or empty). " +
                        "Expected a file produced by kvconvert, following the broker_4.db -> broker_5.sqlite convention.");

                // Read-only mode keeps validation from changing the file, for example its journal
                // mode or WAL.
                using (var conn = SqliteEngine.Connect(
                    new SqliteConnectionStringBuilder { DataSource = path, Mode = SqliteOpenMode.ReadOnly, Pooling = false }.ToString()))
                {
                    conn.Open();
                    //
                    // Version FIRST, before anything asserts a shape this
                    // build knows.
                    //
                    using (var vc = conn.CreateCommand())
                    {
                        vc.CommandText = "PRAGMA user_version";
                        // With knownVersion 3, a file at user_version 4 is refused here before any
                        // shape check, while versions 0 to 3 go on.
                        var ver = System.Convert.ToInt64(vc.ExecuteScalar(), CultureInfo.InvariantCulture);
                        if (ver > knownVersion)
                            throw new Zalsabex.Kv.StorageOpenRefusedException(
                                $"[sqlite/kv] '{path}' has user_version {ver}, so a newer build has changed " +
                                $"it. This build knows versions up to {knownVersion} and cannot read it; " +
                                "run the newer build again.");
                    }
                    using (var cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = "SELECT sql FROM sqlite_master WHERE type='table' AND name='" + KV_TABLE + "'";
                        var ddl = cmd.ExecuteScalar() as string;
                        // Null means sqlite_master has no table named kv.
                        if (ddl is null)
                            throw new Zalsabex.Kv.StorageOpenRefusedException(
                                "[sqlite/kv] '" + path + "' does not contain the expected '" + KV_TABLE + "' table. " +
                                "Expected a file produced by kvconvert, following the broker_4.db -> broker_5.sqlite convention.");

                        //
                        // The describe is the REAL table_info shape: a
                        // reordered pk, a type change, or a second declared
                        // column must refuse here.
                        //
                        string shape = _DescribeKvTable(conn);
                        // Compared as exact strings, so any difference in column name, type,
                        // nullability, key ordinal, column count or rowid flag refuses. The
                        // message shows both shapes and the stored DDL.
                        if (shape != KV_SHAPE)
                            throw new Zalsabex.Kv.StorageOpenRefusedException(
                                $"[sqlite/kv] '{path}' has a '{KV_TABLE}' table of the wrong shape.\n" +
                                $"  expected: {KV_SHAPE}\n" +
                                $"  found:    {shape}\n" +
                                $"  its DDL:  {ddl}");

                        using (var mc = conn.CreateCommand())
                        {
                            mc.CommandText = "SELECT name FROM sqlite_master WHERE type='table' AND name='" + META_TABLE + "'";
                            if (mc.ExecuteScalar() is null)
                                throw new Zalsabex.Kv.StorageOpenRefusedException(
                                    "[sqlite/kv] '" + path + "' has a '" + KV_TABLE + "' table but no " + META_TABLE + ", " +
                                    "so it did not come from kvconvert. Expected a file produced by kvconvert, " +
                                    "following the broker_4.db -> broker_5.sqlite convention.");
                        }
                        // A NULL value becomes an empty string. Keys are the meta table's primary
                        // key, so each appears once.
                        var meta = new Dictionary<string, string>();
                        using (var mc = conn.CreateCommand())
                        {
                            mc.CommandText = "SELECT k, v FROM " + META_TABLE;
                            using var mr = mc.ExecuteReader();
                            while (mr.Read())
                                meta[mr.GetString(0)] = mr.IsDBNull(1) ? "" : mr.GetString(1);
                        }
                        // 'full' is a clean kvconvert conversion; 'fresh' is a store
                        // the broker created because nothing was there to convert.
                        if (!meta.TryGetValue("verify", out var verify)
                            || (verify != "full" && verify != "fresh"))
                            throw new Zalsabex.Kv.StorageOpenRefusedException(
                                $"[sqlite/kv] '{path}' records verify='{verify ?? "(absent)"}', not 'full' or 'fresh'. " +
                                "Re-run kvconvert over the source without -noverify before booting on it.");
                        // Reached only when verify is "full" or "fresh". created_utc must be
                        // present and parse as a date with the invariant culture, and the hint
                        // offered depends on which of the two verify values it is.
                        if (!meta.TryGetValue("created_utc", out var created)
                            || !DateTime.TryParse(created, CultureInfo.InvariantCulture,
                                                  DateTimeStyles.RoundtripKind, out _))
                        {
                            string hint = verify == "fresh"
                                ? "Delete " + System.IO.Path.GetFileName(path) + " and its -wal and -shm siblings to let the broker " +
                                  "create a new one."
                                : "Re-run kvconvert over the source.";
                            throw new Zalsabex.Kv.StorageOpenRefusedException(
                                $"[sqlite/kv] '{path}' records verify='{verify}' but its created_utc is not usable " +
                                $"('{created ?? "(absent)"}'). " + hint);
                        }
                        // Any missing provenance key shows as "?" in the returned summary.
                        if (verify == "fresh")
                            return string.Format(
                                "[sqlite/kv] '{0}' created by this broker (not converted): created {1}",
                                path, meta.GetValueOrDefault("created_utc", "?"));
                        return string.Format(
                            "[sqlite/kv] '{0}' converted from '{1}': {2} entries, created {3}, kvconvert {4}",
                            path,
                            meta.GetValueOrDefault("source", "?"),
                            meta.GetValueOrDefault("entries", "?"),
                            meta.GetValueOrDefault("created_utc", "?"),
                            meta.GetValueOrDefault("tool_version", "?"));
                    }
                }
            }
            catch (Exception e) when (e is not Zalsabex.Kv.StorageOpenRefusedException)
            {
                // The filter lets refusals through untouched; every other failure, such as a
                // corrupt or unreadable file, is wrapped with the path.
                throw new Zalsabex.Kv.StorageOpenRefusedException(
                    "[sqlite/kv] '" + path + "' could not be validated as a converted broker database " +
                    "(possibly corrupt, unreadable, or left mid-checkpoint): " + e.Message, e);
            }
        }

        private void _RequireKvTable()
        {
            // Only existence is checked; the constructor wraps this InvalidOperationException into
            // a refusal.
            using var cmd = _conn.CreateCommand();
            cmd.CommandText = "SELECT name FROM sqlite_master WHERE type='table' AND name='" + KV_TABLE + "'";
            if (cmd.ExecuteScalar() is null)
                throw new InvalidOperationException(
                    "[sqlite/kv] '" + _path + "' exists but has no '" + KV_TABLE + "' table. " +
                    "Apply the schema with Sqlite.Kv.Database.ApplySchema before this constructor opens an existing file.");
        }

        // ------------------------------------------------------------------
        // Migrations, through MigrationEngine over a chain of SchemaDefinition
        // versions 1..n.
        // ------------------------------------------------------------------

        public static void ApplySchema(StorePath store, params SchemaDefinition[] chain) =>
            ApplySchema(store.MainFile, chain);
        public static void ApplySchema(string path, params SchemaDefinition[] chain)
        {
            // Element i must be labelled version i+1. [v1, v2, v3] passes, while [v1, v3] fails at
            // element 1 and [v2] fails at element 0.
            if (chain == null || chain.Length == 0)
                throw new ArgumentException("chain must be non-empty", nameof(chain));
            for (int i = 0; i < chain.Length; i++)
                if (chain[i].Version != i + 1)
                    throw new ArgumentException(
                        $"chain element {i} is labelled version {chain[i].Version}, not {i + 1}", nameof(chain));
            // Given the check above, the declared version equals the chain length.
            int declared = chain[chain.Length - 1].Version;
            //
            // An absent file is created first, through the constructor.
            //
            if (!File.Exists(path))
                using (new Database(path)) { }
            // By this point an absent file has been created and closed through the constructor,
            // with the v1 kv table. The migration engine gets a plain unpooled connection string,
            // not an instance's connection factory.
            SqliteEngine.EnsureLoaded();
            var engine = new MigrationEngine(
                new SqliteConnectionStringBuilder { DataSource = path, Pooling = false }.ToString());
            for (int i = 0; i < chain.Length; i++)
            {
                // Each migration is registered with index i, version chain[i].Version, its schema
                // and a copy of its after-steps.
                engine.RegisterMigration(new Migration(
                    i, chain[i].Version, chain[i], chain[i].AfterSteps.ToArray()));
            }
            // A file newer than the chain is refused, an older one is migrated up to the declared
            // version, and one at the declared version is left alone.
            int current = engine.GetCurrentVersion();
            if (current > declared)
                throw new Zalsabex.Kv.StorageOpenRefusedException(
                    $"[sqlite/kv] '{path}' has schema version {current}, and this build knows versions up " +
                    $"to {declared}, so a newer build has changed it. Run the newer build again.");
            if (current < declared)
                engine.MigrateTo(declared);
        }

        public static SchemaDefinition KvSchemaV1()
        {
            var chain = new SchemaDefinition(1);
            // k and v are both BLOB, k is the sole primary key and the table has no rowid, which
            // matches KV_SHAPE.
            chain.DefineTable(KV_TABLE, t =>
            {
                t.AddColumn("k", ColumnType.Blob);
                t.AddColumn("v", ColumnType.Blob);
                t.SetPrimaryKey("k");
                t.NoRowId();
            });
            // The conversion checkpoint table is not this schema's to manage.
            chain.TableOwnedElsewhere(META_TABLE);
            return chain;
        }

        /// <summary>
        /// Runs on the write connection with no transaction; the constructor uses these before the
        /// instance is returned to anyone.
        /// </summary>
        private void _Exec(string sql)
        {
            using var cmd = _conn.CreateCommand();
            cmd.CommandText = sql;
            cmd.ExecuteNonQuery();
        }

        private object _ExecScalar(string sql)
        {
            using var cmd = _conn.CreateCommand();
            cmd.CommandText = sql;
            return cmd.ExecuteScalar();
        }

        /// <summary>
        /// Reads the volatile flag without _gate. A close that starts right after this check is
        /// caught by the later checks made under _gate or _write.
        /// </summary>
        private void _Check()
        {
            if (_disposed)
                throw new ObjectDisposedException("Sqlite.Kv.Database");
        }

        // ------------------------------------------------------------------
        // Read path helpers
        // ------------------------------------------------------------------

        /// <summary>
        /// Increments a key prefix to find the exclusive upper bound of the
        /// prefix range.
        /// </summary>
        internal static byte[] Increment(byte[] p)
        {
            // Walks back from the last byte: the first byte below 0xFF is raised by one and
            // everything after it is dropped. {0x01,0x02} becomes {0x01,0x03}, and {0x01,0xFF}
            // becomes {0x02}, which still bounds every key starting 0x01 0xFF under BLOB ordering.
            // {0xFF,0xFF} and an empty array give null.
            for (int i = p.Length - 1; i >= 0; i--)
            {
                if (p[i] != 0xFF)
                {
                    var q = new byte[i + 1];
                    Array.Copy(p, q, i + 1);
                    q[i]++;
                    return q;
                }
            }
            // Callers treat null as no upper bound, so the scan runs to the end of the table.
            return null;  // all 0xFF: bound is +∞
        }

        /// <summary>
        /// Strips a prefix from a key.
        /// </summary>
        private static byte[] Slice(byte[] key, int stripOffset)
        {
            // Offset 0 returns the caller's array itself, not a copy. A key shorter than
            // stripOffset would give a negative length and throw.
            if (stripOffset == 0) return key;
            var s = new byte[key.Length - stripOffset];
            Array.Copy(key, stripOffset, s, 0, s.Length);
            return s;
        }

        /// <summary>
        /// The command and its open reader for one scan, created and closed together under the scan
        /// connection's lock.
        /// </summary>
        private sealed class ScanCursor
        {
            internal SqliteCommand Cmd;
            internal SqliteDataReader Reader;
        }

        // One pooled read connection with its point, existence and count
        // commands, the cached query commands and raw statements, and the
        // record transaction commands.
        private sealed class ReadConn
        {
            /// <summary>
            /// Caps the prepared commands cached in Queries, and is also given to RecordCursor
            /// along with RawQueries.
            /// </summary>
            internal const int MaxQueries = 64;

            internal SqliteConnection Conn;
            internal SqliteCommand Get;   internal SqliteParameter GetK;
            internal SqliteCommand Has;   internal SqliteParameter HasK;
            internal SqliteCommand CountAll;
            internal SqliteCommand CountRange; internal SqliteParameter CountLo, CountHi;
            internal readonly Dictionary<string, (SqliteCommand, SqliteParameter)> Queries = new Dictionary<string, (SqliteCommand, SqliteParameter)>();
            internal readonly Dictionary<string, sqlite3_stmt> RawQueries = new Dictionary<string, sqlite3_stmt>();
            internal string Path;
            /// <summary>
            /// Created by the first ReadRecord on this connection and kept for the connection's
            /// life.
            /// </summary>
            internal RecordCursor Cursor;
            internal Action<sqlite3> BeforeClose;   // diagnostic hook

            /// <summary>
            /// Created together by EnsureRecordCommands, which tests only Begin.
            /// </summary>
            internal SqliteCommand Begin, Commit, Rollback;
            /// <summary>
            /// Set when a record read's COMMIT or ROLLBACK fails; the lease then closes the
            /// connection instead of pooling it.
            /// </summary>
            internal bool Broken;

            internal void EnsureRecordCommands()
            {
                if (Begin != null) return;
                // Prepared once for the connection's life.
                Begin = _Prepared(Conn, "BEGIN");
                Commit = _Prepared(Conn, "COMMIT");
                Rollback = _Prepared(Conn, "ROLLBACK");
            }

            private static SqliteCommand _Prepared(SqliteConnection conn, string sql)
            {
                SqliteCommand c = conn.CreateCommand();
                c.CommandText = sql;
                c.Prepare();
                return c;
            }

            /// <summary>
            /// Opens the connection and builds the point, existence and count commands; the record
            /// commands and query caches are filled later, on demand.
            /// </summary>
            internal static ReadConn Open(Database db)
            {
                var c = new ReadConn();
                c.Path = db._path;
                c.BeforeClose = db.BeforeReadClose;
                c.Conn = db._connect(_ConnectionString(db._path));
                try
                {
                    c.Conn.Open();
                    c.Get = c.Conn.CreateCommand();
                    c.Get.CommandText = "SELECT v FROM " + KV_TABLE + " WHERE k=@k";
                    c.GetK = c.Get.Parameters.Add("@k", SqliteType.Blob);
                    c.Has = c.Conn.CreateCommand();
                    c.Has.CommandText = "SELECT 1 FROM " + KV_TABLE + " WHERE k=@k";
                    c.HasK = c.Has.Parameters.Add("@k", SqliteType.Blob);
                    c.CountAll = c.Conn.CreateCommand();
                    c.CountAll.CommandText = "SELECT COUNT(*) FROM " + KV_TABLE;
                    c.CountRange = c.Conn.CreateCommand();
                    // Both bounds are passed as non-null empty arrays only so that _WhereClause
                    // emits " WHERE k >= @lo AND k <  @hi"; those arrays are never bound.
                    c.CountRange.CommandText = "SELECT COUNT(*) FROM " + KV_TABLE
                        + _WhereClause(EMPTY_BOUND, EMPTY_BOUND);
                    c.CountLo = c.CountRange.Parameters.Add("@lo", SqliteType.Blob);
                    c.CountHi = c.CountRange.Parameters.Add("@hi", SqliteType.Blob);

                    return c;
                }
                catch
                {
                    // Through the counted close, so a failed close is recorded.
                    bool ok = false;
                    // Partly built commands are closed along with the connection; _SafeClose skips
                    // the nulls left by the step that failed.
                    try { ok = c.Dispose(); }
                    finally { if (!ok) db._closefailed = true; }
                    throw;
                }
            }

            //
            // Drops every bound value, so an idle connection holds no caller's
            // key after the call that supplied it.
            //
            internal void ClearBindings()
            {
                GetK.Value = null;
                HasK.Value = null;
                CountLo.Value = null;
                CountHi.Value = null;
                foreach (var e in Queries.Values)
                    e.Item2.Value = null;
            }

            /// <summary>
            /// Closes every command, then every raw statement, then the connection, folding each
            /// outcome into ok so one failed close does not stop the rest. The connection close
            /// sits in a finally, so it runs even when a command close throws something _SafeClose
            /// does not catch.
            /// </summary>
            internal bool Dispose()
            {
                bool ok = true;
                try
                {
                    ok &= _SafeClose("read command", Path, Get);
                    ok &= _SafeClose("read command", Path, Has);
                    ok &= _SafeClose("read command", Path, CountAll);
                    ok &= _SafeClose("read command", Path, CountRange);
                    foreach (var e in Queries.Values)
                        ok &= _SafeClose("read command", Path, e.Item1);
                    ok &= _SafeClose("read command", Path, Begin);
                    ok &= _SafeClose("read command", Path, Commit);
                    ok &= _SafeClose("read command", Path, Rollback);
                    foreach (var q in RawQueries.Values)
                        ok &= _SafeClose("read statement", Path, q);
                }
                finally
                {
                    // The diagnostic hook sees the native handle only while the connection still
                    // has one.
                    if (Conn?.Handle != null) BeforeClose?.Invoke(Conn.Handle);
                    ok &= _SafeClose("read connection", Path, Conn);
                }
                return ok;
            }
        }

        /// <summary>
        /// Opening under lock(conn) keeps TryClose from closing this connection mid-open, and
        /// _disposed is checked again inside that lock. On failure the half-built cursor is closed;
        /// if the instance was disposed meanwhile, the error is reported as ObjectDisposedException
        /// with the original as inner.
        /// </summary>
        private ScanCursor _OpenScanCursor(SqliteConnection conn, string cols, byte[] lo, byte[] hi)
        {
            var cur = new ScanCursor();
            lock (conn)
            {
                if (_disposed)
                    throw new ObjectDisposedException("Sqlite.Kv.Database");
                try
                {
                    cur.Cmd = conn.CreateCommand();
                    cur.Cmd.CommandText = _RangeSql(cols, lo, hi);
                    _BindRange(cur.Cmd, lo, hi);
                    cur.Reader = cur.Cmd.ExecuteReader();
                    return cur;
                }
                catch (Exception e)
                {
                    _CloseScanCursor(cur);
                    if (_disposed)
                        throw new ObjectDisposedException("Sqlite.Kv.Database is disposed", e);
                    throw;
                }
            }
        }

        private void _CloseScanCursor(ScanCursor cur)
        {
            // cur is null when the cursor open failed before assignment. The reader is closed
            // before its command, and errors are swallowed only once the instance is disposed,
            // when TryClose may already have closed the connection underneath.
            if (cur == null)
                return;
            try { cur.Reader?.Dispose(); }
            catch when (_disposed) { }
            try { cur.Cmd?.Dispose(); }
            catch when (_disposed) { }
        }

        private bool _TryReadPair(SqliteDataReader r, int stripOffset, out KeyValuePair<byte[], ByteBuffer> row)
        {
            // _disposed is tested before stepping and again at end of rows, so a reader that stops
            // because TryClose closed its connection reports ObjectDisposedException rather than a
            // normal end of scan. Any exception while disposed is converted the same way.
            if (_disposed)
                throw new ObjectDisposedException("Sqlite.Kv.Database");
            try
            {
                if (!r.Read())
                {
                    if (_disposed)
                        throw new ObjectDisposedException("Sqlite.Kv.Database");
                    row = default;
                    return false;
                }
                // Column 0 is the key and column 1 the value, matching the "k,v" column list. The
                // value goes into a rented buffer that the consumer must release.
                var key = (byte[])r.GetValue(0);
                row = new KeyValuePair<byte[], ByteBuffer>(Slice(key, stripOffset), _ReadBlob(r, 1));
                return true;
            }
            catch (Exception e) when (_disposed)
            {
                throw new ObjectDisposedException("Sqlite.Kv.Database is disposed", e);
            }
        }

        private bool _TryReadKey(SqliteDataReader r, int stripOffset, out byte[] row)
        {
            // Same disposed handling as _TryReadPair, for the "k" column list, reading only column
            // 0.
            if (_disposed)
                throw new ObjectDisposedException("Sqlite.Kv.Database");
            try
            {
                if (!r.Read())
                {
                    if (_disposed)
                        throw new ObjectDisposedException("Sqlite.Kv.Database");
                    row = null;
                    return false;
                }
                row = Slice((byte[])r.GetValue(0), stripOffset);
                return true;
            }
            catch (Exception e) when (_disposed)
            {
                throw new ObjectDisposedException("Sqlite.Kv.Database is disposed", e);
            }
        }

        private bool _TryReadValue(SqliteDataReader r, out ByteBuffer row)
        {
            // Same disposed handling as _TryReadPair, for the "v" column list; each value is a
            // rented buffer the consumer must release.
            if (_disposed)
                throw new ObjectDisposedException("Sqlite.Kv.Database");
            try
            {
                if (!r.Read())
                {
                    if (_disposed)
                        throw new ObjectDisposedException("Sqlite.Kv.Database");
                    row = null;
                    return false;
                }
                row = _ReadBlob(r, 0);
                return true;
            }
            catch (Exception e) when (_disposed)
            {
                throw new ObjectDisposedException("Sqlite.Kv.Database is disposed", e);
            }
        }

        /// <summary>
        /// Builds a "SELECT ... FROM kv [WHERE ...] ORDER BY k" string. lo is
        /// always inclusive; hi (when present) is exclusive. When both are
        /// null this is a full-table query.
        /// </summary>
        private static string _RangeSql(string cols, byte[] lo, byte[] hi) =>
            "SELECT " + cols + " FROM " + KV_TABLE + _WhereClause(lo, hi) + " ORDER BY k";

        private static string _WhereClause(byte[] lo, byte[] hi)
        {
            if (lo == null && hi == null) return "";
            // With cols "k,v", lo {0x01} and hi {0x02}, _RangeSql yields SELECT k,v FROM kv WHERE
            // k >= @lo AND k <  @hi ORDER BY k.
            var sb = new StringBuilder(" WHERE ");
            if (lo != null) sb.Append("k >= @lo");
            if (lo != null && hi != null) sb.Append(" AND ");
            if (hi != null) sb.Append("k <  @hi");
            return sb.ToString();
        }

        /// <summary>
        /// Non-null but empty, used only to make _WhereClause emit both placeholders when the
        /// cached range count is built.
        /// </summary>
        private static readonly byte[] EMPTY_BOUND = Array.Empty<byte>(); // non-null sentinels

        // ------------------------------------------------------------------
        // The value is copied straight into a rented ByteBuffer.
        // ------------------------------------------------------------------

        private static ByteBuffer _ReadBlob(SqliteDataReader r, int ordinal)
        {
            // GetBytes with a null buffer returns the value's length, so the buffer is rented at
            // exactly that size before the copy.
            int n = (int)r.GetBytes(ordinal, 0, null, 0, 0);
            var b = ByteBuffer.Get(n);
            if (n > 0)
            {
                // A zero-length value gets a rented buffer with no copy. If the copy throws, the
                // buffer goes back to the pool before the exception propagates.
                try { r.GetBytes(ordinal, 0, b.Data, 0, n); }
                catch { b.Release(); throw; }
            }
            return b;
        }

        // ------------------------------------------------------------------
        // Binding helpers
        // ------------------------------------------------------------------

        private static void _BindRange(SqliteCommand cmd, byte[] lo, byte[] hi)
        {
            // Only non-null bounds are bound, matching the placeholders _WhereClause emitted for
            // the same lo and hi.
            if (lo != null) cmd.Parameters.AddWithValue("@lo", (object)lo);
            if (hi != null) cmd.Parameters.AddWithValue("@hi", (object)hi);
        }

        // ------------------------------------------------------------------
        // Iteration: each scan owns a connection and a reader, and rows are
        // stepped only as the caller asks for them.
        //
        // stripOffset: strip the leading M bytes of each returned key.
        // ------------------------------------------------------------------
        private IEnumerable<KeyValuePair<byte[], ByteBuffer>> _Scan(
            byte[] lo, byte[] hi, int stripOffset)
        {
            // _Check runs at call time because _ScanIter is an iterator: its body, including
            // opening the connection, waits for the first MoveNext.
            _Check();
            return _ScanIter(lo, hi, stripOffset);
        }

        private IEnumerable<KeyValuePair<byte[], ByteBuffer>> _ScanIter(
            byte[] lo, byte[] hi, int stripOffset)
        {
            // The connection opens on the first MoveNext, so a scan that is never enumerated opens
            // nothing.
            var conn = _OpenScanConnection();
            ScanCursor cur = null;
            try
            {
                cur = _OpenScanCursor(conn, "k,v", lo, hi);
                while (true)
                {
                    KeyValuePair<byte[], ByteBuffer> row;
                    // Each row is stepped under lock(conn), and the lock is released before yield.
                    // Caller code therefore runs without it, and TryClose can close the connection
                    // between rows.
                    lock (conn)
                        if (!_TryReadPair(cur.Reader, stripOffset, out row))
                            break;
                    yield return row;
                }
            }
            finally
            {
                // Runs when the scan ends, throws, or has its enumerator disposed early. An
                // enumerator dropped without disposal keeps its connection open until TryClose.
                _CloseScan(cur, conn);
            }
        }

        /// <summary>
        /// Keys only: no v column is read.
        /// </summary>
        private IEnumerable<byte[]> _ScanKeys(
            byte[] lo, byte[] hi, int stripOffset)
        {
            // Same eager check and lazy connection as _Scan.
            _Check();
            return _ScanKeysIter(lo, hi, stripOffset);
        }

        /// <summary>
        /// Same life cycle as _ScanIter, with only the k column selected.
        /// </summary>
        private IEnumerable<byte[]> _ScanKeysIter(
            byte[] lo, byte[] hi, int stripOffset)
        {
            var conn = _OpenScanConnection();
            ScanCursor cur = null;
            try
            {
                cur = _OpenScanCursor(conn, "k", lo, hi);
                while (true)
                {
                    byte[] key;
                    lock (conn)
                        if (!_TryReadKey(cur.Reader, stripOffset, out key))
                            break;
                    yield return key;
                }
            }
            finally
            {
                _CloseScan(cur, conn);
            }
        }

        /// <summary>
        /// Values only: no k column is read.
        /// </summary>
        private IEnumerable<ByteBuffer> _ScanValues(byte[] lo, byte[] hi)
        {
            // Same eager check and lazy connection as _Scan; there is no strip offset because no
            // keys are returned.
            _Check();
            return _ScanValuesIter(lo, hi);
        }

        /// <summary>
        /// Same life cycle as _ScanIter, with only v selected; each yielded buffer is rented and
        /// must be released by the consumer.
        /// </summary>
        private IEnumerable<ByteBuffer> _ScanValuesIter(byte[] lo, byte[] hi)
        {
            var conn = _OpenScanConnection();
            ScanCursor cur = null;
            try
            {
                cur = _OpenScanCursor(conn, "v", lo, hi);
                while (true)
                {
                    ByteBuffer v;
                    lock (conn)
                        if (!_TryReadValue(cur.Reader, out v))
                            break;
                    yield return v;
                }
            }
            finally
            {
                _CloseScan(cur, conn);
            }
        }

        /// <summary>
        /// Uses a leased read connection, not a scan connection, so the count does not hold a
        /// streaming reader.
        /// </summary>
        internal int CountInRange(byte[] lo, byte[] hi)
        {
            _Check();
            using var lease = _TakeRead();
            var r = lease.Conn;

            try
            {
                // With both bounds the cached CountRange command is reused; its bindings are
                // cleared when the connection goes back to the idle pool.
                if (lo != null && hi != null)
                {
                    r.CountLo.Value = lo;
                    r.CountHi.Value = hi;
                    return Convert.ToInt32(r.CountRange.ExecuteScalar());
                }

                // An open-ended range builds its own query.
                using var cmd = r.Conn.CreateCommand();
                // When one or both bounds are null, a one-off command is built; with both null it
                // counts the whole table.
                cmd.CommandText = "SELECT COUNT(*) FROM " + KV_TABLE + _WhereClause(lo, hi);
                _BindRange(cmd, lo, hi);
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
            catch (Exception e) when (_disposed)
            {
                throw new ObjectDisposedException("Sqlite.Kv.Database is disposed", e);
            }
        }

        public int CountPrefixedWith(byte[] prefix)
        {
            // A null or empty prefix counts the whole table.
            if (prefix == null || prefix.Length == 0)
                return Count();
            // Prefix {0x05} counts keys in [{0x05}, {0x06}). An all-0xFF prefix gets a null upper
            // bound and counts from the prefix to the end.
            return CountInRange(prefix, Increment(prefix));
        }

        // ==================================================================
        // V1Database API surface
        // ==================================================================

        // ------------------------------------------------------------------
        // Writes
        // ------------------------------------------------------------------

        /// <summary>
        /// Writes are serialised by a dedicated lock rather than by the
        /// connection.
        /// </summary>
        private readonly object _write = new object();

        /// <summary>
        /// Called only under _write, which keeps the lazy creation single-threaded. The insert is
        /// an upsert, so putting an existing key replaces its value.
        /// </summary>
        private void _EnsureWriteCommands()
        {
            if (_ins != null)
                return;
            _ins = _conn.CreateCommand();
            _ins.CommandText = "INSERT INTO " + KV_TABLE + "(k,v) VALUES(@k,@v) "
                             + "ON CONFLICT(k) DO UPDATE SET v=@v";
            _insK = _ins.Parameters.Add("@k", SqliteType.Blob);
            _insV = _ins.Parameters.Add("@v", SqliteType.Blob);

            _del = _conn.CreateCommand();
            _del.CommandText = "DELETE FROM " + KV_TABLE + " WHERE k=@k";
            _delK = _del.Parameters.Add("@k", SqliteType.Blob);
        }

        /// <summary>
        /// Monitor.IsEntered is true only when the calling thread itself holds _write. This catches
        /// a write started from inside a running write on the same thread; other threads simply
        /// wait on the lock.
        /// </summary>
        private void _RejectWriteReentry()
        {
            if (Monitor.IsEntered(_write))
                throw new InvalidOperationException(
                    "[sqlite/kv] a write re-entered Write(WriteBatch) while it holds the transaction. " +
                    "The nested op would join the open transaction and roll back with it. " +
                    "Whatever callback got added inside Write()'s loop is the bug, not this guard.");
        }

        /// <summary>
        /// Runs after every write so the commands do not keep the caller's key and value arrays.
        /// </summary>
        private void _ClearWriteBindings()
        {
            _insK.Value = null;
            _insV.Value = null;
            _delK.Value = null;
        }

        /// <summary>
        /// Rechecks under _write, because TryClose may have set _disposed after the caller's
        /// _Check.
        /// </summary>
        private void _PrepareWrite()
        {
            if (_disposed)
                throw new ObjectDisposedException("Sqlite.Kv.Database");
            _EnsureWriteCommands();
        }

        /// <summary>
        /// Runs outside any batch, so the upsert commits on its own. The caller's buffer is read
        /// through ToArray and is not released here.
        /// </summary>
        public void Put(byte[] key, ByteBuffer val)
        {
            _Check();
            _RejectWriteReentry();
            lock (_write)
            {
                _PrepareWrite();
                try
                {
                    _insK.Value = key;
                    _insV.Value = val.ToArray();
                    _ins.ExecuteNonQuery();
                }
                finally { _ClearWriteBindings(); }
            }
        }

        /// <summary>
        /// String keys and values are encoded as UTF-8, and byte arrays are wrapped with
        /// ByteBuffer.Get before reaching the core Put.
        /// </summary>
        public void Put(string key, ByteBuffer val) =>
            Put(Encoding.UTF8.GetBytes(key), val);

        public void Put(string key, byte[] val) =>
            Put(Encoding.UTF8.GetBytes(key), ByteBuffer.Get(val));

        public void Put(byte[] key, byte[] val) => Put(key, ByteBuffer.Get(val));

        public void Put(byte[] key, string val) => Put(key, Encoding.UTF8.GetBytes(val));

        public void Put(string key, string val) =>
            Put(Encoding.UTF8.GetBytes(key), Encoding.UTF8.GetBytes(val));

        /// <summary>
        /// Deleting an absent key removes nothing and does not throw.
        /// </summary>
        public void Delete(byte[] key)
        {
            _Check();
            _RejectWriteReentry();
            lock (_write)
            {
                _PrepareWrite();
                try
                {
                    _delK.Value = key;
                    _del.ExecuteNonQuery();
                }
                finally { _ClearWriteBindings(); }
            }
        }

        public void Delete(string key) => Delete(Encoding.UTF8.GetBytes(key));

        // ------------------------------------------------------------------
        // Single-key reads
        // ------------------------------------------------------------------

        public bool TryGetValue(byte[] key, out ByteBuffer val)
        {
            // On a hit val is a rented buffer the caller must release; on a miss val is null.
            _Check();
            using var _lease = _TakeRead();
            var _conn = _lease.Conn;

            try
            {
                // The consumer returns the value buffer to the pool.
                _conn.GetK.Value = key;
                // using declarations release in reverse order, so the reader is disposed before
                // the lease returns the connection.
                using var r = _conn.Get.ExecuteReader();
                if (r.Read()) { val = _ReadBlob(r, 0); return true; }
                val = null;
                return false;
            }
            catch (Exception e) when (_disposed)
            {
                throw new ObjectDisposedException("Sqlite.Kv.Database is disposed", e);
            }
        }

        /// <summary>
        /// Copies the value out of the rented buffer and releases it, so the caller gets a plain
        /// array.
        /// </summary>
        public bool TryGetValue(byte[] key, out byte[] val)
        {
            if (TryGetValue(key, out ByteBuffer buffer)) { val = buffer.ToArray(); buffer.Release(); return true; }
            val = null; return false;
        }

        /// <summary>
        /// Decodes the value as UTF-8 directly from the buffer, then releases it.
        /// </summary>
        public bool TryGetValue(byte[] key, out string val)
        {
            if (TryGetValue(key, out ByteBuffer buffer)) { val = Encoding.UTF8.GetString(buffer.AsSpan()); buffer.Release(); return true; }
            val = null; return false;
        }

        public bool TryGetValue(string key, out byte[] val) =>
            TryGetValue(Encoding.UTF8.GetBytes(key), out val);

        public bool TryGetValue(string key, out string val) =>
            TryGetValue(Encoding.UTF8.GetBytes(key), out val);

        public bool Contains(byte[] key)
        {
            _Check();
            using var _lease = _TakeRead();
            var _conn = _lease.Conn;

            try
            {
                _conn.HasK.Value = key;
                // The existence query selects the constant 1, so ExecuteScalar gives null exactly
                // when no row matches.
                return _conn.Has.ExecuteScalar() != null;
            }
            catch (Exception e) when (_disposed)
            {
                throw new ObjectDisposedException("Sqlite.Kv.Database is disposed", e);
            }
        }
        public int Count()
        {
            _Check();
            using var _lease = _TakeRead();
            var _conn = _lease.Conn;

            // Counts every row through the cached COUNT(*) command.
            try { return Convert.ToInt32(_conn.CountAll.ExecuteScalar()); }
            catch (Exception e) when (_disposed)
            {
                throw new ObjectDisposedException("Sqlite.Kv.Database is disposed", e);
            }
        }

        // ------------------------------------------------------------------
        // Iteration
        // ------------------------------------------------------------------

        public IEnumerable<byte[]> Keys => _ScanKeys(null, null, 0);
        /// <summary>
        /// Keys and Values both walk the whole table lazily in key order, each on its own scan
        /// connection.
        /// </summary>
        public IEnumerable<ByteBuffer> Values => _ScanValues(null, null);

        public IEnumerable<byte[]> KeysPrefixedWith(byte[] prefix, int stripOffset = 0)
        {
            // stripOffset may not exceed the prefix length, so every returned key still has that
            // many bytes to strip.
            if (stripOffset > prefix.Length)
                throw new ArgumentException("stripOffset must be <= prefix length");
            // An empty prefix scans the whole table; otherwise the range is [prefix,
            // Increment(prefix)).
            return _ScanKeys(
                prefix.Length == 0 ? null : prefix,
                prefix.Length == 0 ? null : Increment(prefix),
                stripOffset);
        }

        /// <summary>
        /// Same range as KeysPrefixedWith, but returns rented value buffers instead of keys.
        /// </summary>
        public IEnumerable<ByteBuffer> ValuesPrefixedWith(byte[] prefix) =>
            _ScanValues(
                prefix.Length == 0 ? null : prefix,
                prefix.Length == 0 ? null : Increment(prefix));

        public IEnumerable<KeyValuePair<byte[], ByteBuffer>> LoadPrefixedBy(byte[] prefix, int stripOffset = 0)
        {
            if (stripOffset > prefix.Length)
                throw new ArgumentException("stripOffset must be <= prefix length");
            // Full pairs over the prefix range, with keys stripped by stripOffset.
            return _Scan(
                prefix.Length == 0 ? null : prefix,
                prefix.Length == 0 ? null : Increment(prefix),
                stripOffset);
        }

        /// <summary>
        /// With stripOffset 0 the scan runs from `from` to the end of the table.
        /// </summary>
        public IEnumerable<KeyValuePair<byte[], ByteBuffer>> LoadFrom(byte[] from, int stripOffset = 0)
        {
            if (stripOffset > from.Length)
                throw new ArgumentException("stripOffset must be <= from length");
            byte[] fromStripped = null;
            // A nonzero stripOffset also limits the scan to keys sharing from's first stripOffset
            // bytes. from {0x01,0x05} with stripOffset 1 scans [{0x01,0x05}, {0x02}) and returns
            // keys without their first byte.
            if (stripOffset > 0)
            {
                var buf = new byte[stripOffset];
                Array.Copy(from, buf, stripOffset);
                fromStripped = Increment(buf);
            }
            return _Scan(from, fromStripped, stripOffset);
        }

        public IEnumerable<KeyValuePair<byte[], ByteBuffer>> LoadInRange(byte[] start, byte[] end, int stripOffset = 0)
        {
            _CheckRangeArgs(start, end, stripOffset);
            // The upper bound is Increment(end), which includes every key that has end as a
            // prefix, so end {0x03} also returns {0x03,0x7F}. An all-0xFF end gives no upper
            // bound.
            return _Scan(start, Increment(end), stripOffset);
        }

        public IEnumerable<byte[]> KeysInRange(byte[] start, byte[] end, int stripOffset = 0)
        {
            _CheckRangeArgs(start, end, stripOffset);
            // Same inclusive-end range as LoadInRange, returning keys only.
            return _ScanKeys(start, Increment(end), stripOffset);
        }

        private static void _CheckRangeArgs(byte[] start, byte[] end, int stripOffset)
        {
            // start {0x01,0x02} and end {0x01,0x09} pass with stripOffset 1; with stripOffset 2
            // they fail because their second bytes differ.
            if (stripOffset > start.Length || stripOffset > end.Length)
                throw new ArgumentException("stripOffset too large");
            for (int i = 0; i < stripOffset; i++)
                if (start[i] != end[i])
                    throw new ArgumentException("start and end must have the same prefix of length stripOffset");
        }

        // ------------------------------------------------------------------
        // Typed reads
        // ------------------------------------------------------------------

        /// <summary>
        /// Runs the caller's column-pruned statement for one key and hands
        /// back its scalar columns and its trailing blob column.
        /// </summary>
        /// <param name="sql">A SELECT with scalar columns followed by one blob column, filtered by @pk.</param>
        /// <param name="pk">The raw PK bytes, bound to @pk.</param>
        /// <param name="valueColumns">Scalar columns in the statement.</param>
        /// <param name="values">values[0] is unused; [1..valueColumns] are null where the column is NULL.</param>
        /// <param name="blob">The blob column's bytes; empty-but-non-null on NULL.</param>
        public bool TryQueryRow(string sql, byte[] pk, int valueColumns, out object[] values, out byte[] blob)
        {
            // values has valueColumns + 1 slots, and slot 0 stays null. On a miss it comes back
            // all null, with a null blob.
            _Check();
            values = new object[valueColumns + 1];
            blob = null;
            using var _lease = _TakeRead();

            try
            {
                // A one-off command on the leased connection, not the per-connection cache that
                // _QueryRows uses.
                using var cmd = _lease.Conn.Conn.CreateCommand();
                cmd.CommandText = sql;
                cmd.Parameters.AddWithValue("@pk", pk);
                using var r = cmd.ExecuteReader();
                if (!r.Read()) return false;
                // Reader column i goes to values[i + 1]. With valueColumns 2, columns 0 and 1 fill
                // values[1] and values[2], and column 2 is the blob.
                for (int i = 0; i < valueColumns; i++)
                    values[i + 1] = r.IsDBNull(i) ? null : r.GetValue(i);
                // A NULL blob becomes an empty array, so a found row never yields a null blob.
                blob = r.IsDBNull(valueColumns) ? new byte[0] : (byte[])r[valueColumns];
                return true;
            }
            catch (Exception e) when (_disposed)
            {
                throw new ObjectDisposedException("Sqlite.Kv.Database is disposed", e);
            }
        }

        // ------------------------------------------------------------------
        // Typed writes: run inside Write()'s shared transaction, in enqueue
        // order.
        // ------------------------------------------------------------------

        private void _Run(SqliteTransaction tx, string sql, params (string name, object value)[] pars)
        {
            // Null values are bound as DBNull. The command joins the batch transaction and is
            // disposed after one execution.
            using var cmd = _conn.CreateCommand();
            cmd.Transaction = tx;
            cmd.CommandText = sql;
            foreach (var p in pars) cmd.Parameters.AddWithValue(p.name, p.value ?? (object)DBNull.Value);
            cmd.ExecuteNonQuery();
        }

        //
        // Columns are BOUND as @p0.., never interpolated.
        //
        private void _Run(SqliteTransaction tx, string sql, List<KeyValuePair<string, object>> cols)
        {
            using var cmd = _conn.CreateCommand();
            cmd.Transaction = tx;
            cmd.CommandText = sql;
            // Parameter i is named @p<i> in list order, so the SQL from TypedInsert must number
            // its placeholders in the same order as cols.
            for (int i = 0; i < cols.Count; i++)
                cmd.Parameters.AddWithValue("@p" + i, cols[i].Value ?? DBNull.Value);
            cmd.ExecuteNonQuery();
        }

        private void _WriteRowsUpsert(SqliteTransaction tx, WriteBatch.Op op)
        {
            // The parent row is upserted first. Then each child table's rows for the key are all
            // deleted and re-inserted in list order, so a child list shrinking from three rows to
            // one leaves one row.
            var r = op.RowsPut;
            _Run(tx, TypedInsert.SqlUpsert(op.Table, op.KeyColumn, op.Columns), op.Columns);
            foreach (var c in r.Children)
            {
                _Run(tx, TypedInsert.SqlDelete(c.Table, c.KeyColumn),
                     ("@pk", r.Key));
                for (int i = 0; i < c.Rows.Count; i++)
                {
                    var cols = RowsPut.ChildColumns(c, r.Key, i);
                    _Run(tx, TypedInsert.Sql(c.Table, cols), cols);
                }
            }
            var s = r.Side;
            // Set upserts a (key, blob) row in the side table, Delete removes it, and any other
            // mode leaves the side table alone.
            switch (s.Mode)
            {
                case SideBlobMode.Set:
                    var sideCols = new List<KeyValuePair<string, object>>
                        { new KeyValuePair<string, object>(s.KeyColumn, r.Key),
                          new KeyValuePair<string, object>(s.BlobColumn, s.Blob) };
                    _Run(tx, TypedInsert.SqlUpsert(s.Table, s.KeyColumn, sideCols), sideCols);
                    break;
                case SideBlobMode.Delete:
                    _Run(tx, TypedInsert.SqlDelete(s.Table, s.KeyColumn),
                         ("@pk", r.Key));
                    break;
            }
        }

        //
        // Id of a name in a dictionary table, assigned on first use inside
        // the writing transaction. Committed ids are cached; ids assigned by
        // a transaction are only staged and published once it commits.
        //
        private long _ResolveInterned(SqliteTransaction tx, string dictionary, string name,
                                      Dictionary<(string Dictionary, string Name), long> staged)
        {
            // Lookup order is the committed cache, then ids staged by this transaction, then the
            // table itself.
            if (_dictionaryIds.TryGetValue(dictionary, out var cache)
                && cache.TryGetValue(name, out var committed))
                return committed;
            if (staged.TryGetValue((dictionary, name), out var pending))
                return pending;
            // INSERT OR IGNORE adds the name only if it is absent, and the SELECT then reads the
            // id either way. A new name gets its id from the insert, and a second use in the same
            // batch finds it staged. The dictionary name is quoted into the SQL text, while the
            // name is bound as @n.
            using (var ins = _conn.CreateCommand())
            {
                ins.Transaction = tx;
                ins.CommandText = "INSERT OR IGNORE INTO \"" + dictionary + "\"(\"name\") VALUES(@n)";
                ins.Parameters.AddWithValue("@n", name);
                ins.ExecuteNonQuery();
            }
            using (var sel = _conn.CreateCommand())
            {
                sel.Transaction = tx;
                sel.CommandText = "SELECT \"id\" FROM \"" + dictionary + "\" WHERE \"name\" = @n";
                sel.Parameters.AddWithValue("@n", name);
                var id = (long)sel.ExecuteScalar();
                // Staged rather than cached, so a rolled-back batch leaves no id in _dictionaryIds
                // that the table does not hold.
                staged[(dictionary, name)] = id;
                return id;
            }
        }

        /// <summary>
        /// Called only after Commit; it moves staged ids into the committed cache and empties
        /// staged.
        /// </summary>
        private void _PublishInterned(Dictionary<(string Dictionary, string Name), long> staged)
        {
            foreach (var kv in staged)
            {
                if (!_dictionaryIds.TryGetValue(kv.Key.Dictionary, out var byName))
                    _dictionaryIds[kv.Key.Dictionary] = byName = new Dictionary<string, long>(StringComparer.Ordinal);
                byName[kv.Key.Name] = kv.Value;
            }
            staged.Clear();
        }

        private void _WriteStoredUpsert(SqliteTransaction tx, WriteBatch.Op op,
                                        Dictionary<(string Dictionary, string Name), long> staged)
        {
            // Same parent-then-replace-children order as _WriteRowsUpsert, but with no side table.
            var r = op.StoredPut;
            //
            // Parent FIRST, then each child table is replaced.
            //
            _Run(tx, TypedInsert.SqlUpsert(op.Table, op.KeyColumn, op.Columns), op.Columns);
            foreach (var child in r.Children)
            {
                _Run(tx, TypedInsert.SqlDelete(child.Table, child.KeyColumn), ("@pk", r.Key));
                for (int i = 0; i < child.Rows.Count; i++)
                {
                    var cols = RowsPut.ChildColumns(
                        child.Table, child.KeyColumn, child.OrdColumn, child.Rows[i], r.Key, i);
                    // For each interned column, the child column of that name has its string value
                    // replaced by the dictionary id before insertion.
                    foreach (var ic in child.Interned)
                        for (int j = 0; j < cols.Count; j++)
                            if (cols[j].Key == ic.IdColumn)
                                cols[j] = new KeyValuePair<string, object>(
                                    ic.IdColumn, _ResolveInterned(tx, ic.DictionaryTable, (string)cols[j].Value, staged));
                    _Run(tx, TypedInsert.Sql(child.Table, cols), cols);
                }
            }
        }

        private void _WriteRowsDelete(SqliteTransaction tx, WriteBatch.Op op)
        {
            var d = op.RowsDelete;
            // Dependent rows go first, then the parent row, all keyed by the same @pk.
            foreach (var (childTable, childKey) in d.Dependents)
                _Run(tx, TypedInsert.SqlDelete(childTable, childKey), ("@pk", d.Key));
            _Run(tx, TypedInsert.SqlDelete(op.Table, op.KeyColumn), ("@pk", d.Key));
        }

        /// <summary>
        /// Every row of a statement bound with @pk, each as its first
        /// <paramref name="columns"/> values, null where a column is NULL.
        /// </summary>
        public List<object[]> QueryRows(string sql, byte[] pk, int columns)
        {
            // A lease-based read of every matching row; NULL column values come back as null.
            _Check();
            using var _lease = _TakeRead();

            try { return _QueryRows(_lease.Conn, sql, pk, columns); }
            catch (Exception e) when (_disposed)
            {
                throw new ObjectDisposedException("Sqlite.Kv.Database is disposed", e);
            }
        }

        private static List<object[]> _QueryRows(ReadConn conn, string sql, byte[] pk, int columns)
        {
            var result = new List<object[]>();
            SqliteCommand overflow = null;
            try
            {
                // Commands are prepared and cached per connection up to
                // MaxQueries; past that a command is used once and disposed.
                if (!conn.Queries.TryGetValue(sql, out var entry))
                {
                    // overflow holds a command until it is cached, and one that stays uncached is
                    // disposed in the finally. With 64 texts already cached on a connection, a
                    // 65th distinct text runs unprepared and is disposed after this call.
                    var cmd = overflow = conn.Conn.CreateCommand();
                    cmd.CommandText = sql;
                    entry = (cmd, cmd.Parameters.Add("@pk", SqliteType.Blob));
                    if (conn.Queries.Count < ReadConn.MaxQueries)
                    {
                        cmd.Prepare();
                        conn.Queries[sql] = entry;
                        overflow = null;
                    }
                }
                // The bound key stays on a cached parameter until ClearBindings runs when the
                // connection goes back to the idle pool.
                entry.Item2.Value = pk;
                using var r = entry.Item1.ExecuteReader();
                while (r.Read())
                {
                    var row = new object[columns];
                    for (int i = 0; i < columns; i++)
                        row[i] = r.IsDBNull(i) ? null : r.GetValue(i);
                    result.Add(row);
                }
                return result;
            }
            finally
            {
                overflow?.Dispose();
            }
        }

        public RecordRows QueryRecord(string parentSql, int parentColumns,
                                      IReadOnlyList<ChildQuery> children, byte[] pk)
        {
            return _InRecordRead(conn =>
            {
                var parents = _QueryRows(conn, parentSql, pk, parentColumns);
                // A missing parent row gives null, not an empty record.
                if (parents.Count == 0) return null;
                AfterRecordParent?.Invoke();
                var childRows = new List<object[]>[children.Count];
                // A child query is skipped when the parent row holds the long 0 at that child's
                // CountIndex; any other value, including null, runs it. Only the first parent row
                // is used.
                for (int i = 0; i < childRows.Length; i++)
                    childRows[i] = parents[0][children[i].CountIndex] is long count && count == 0
                        ? new List<object[]>()
                        : _QueryRows(conn, children[i].Sql, pk, children[i].Columns);
                return new RecordRows(parents[0], childRows);
            });
        }

        public T ReadRecord<T>(string parentSql, IReadOnlyList<ChildQuery> children,
                               byte[] pk, Func<RecordCursor, T> read)
        {
            return _InRecordRead(conn =>
            {
                // The cursor is built on the connection's native handle, with its raw statement
                // cache and default timeout, and is reused by later calls.
                RecordCursor cursor = conn.Cursor
                    ?? (conn.Cursor = new RecordCursor(
                        conn.Conn.Handle, conn.RawQueries, ReadConn.MaxQueries, conn.Conn.DefaultTimeout));
                try
                {
                    // A missing parent gives default(T), and Reset in the finally readies the
                    // cursor for the next call.
                    if (!cursor.Start(parentSql, children, pk)) return default(T);
                    AfterRecordParent?.Invoke();
                    return read(cursor);
                }
                finally { cursor.Reset(); }
            });
        }

        /// <summary>
        /// Runs a record read inside a read transaction on the leased
        /// connection, so a parent and its children see one consistent
        /// snapshot. The transaction is committed, or rolled back on failure;
        /// a connection whose end statement fails is marked broken and dropped.
        /// </summary>
        private T _InRecordRead<T>(Func<ReadConn, T> read)
        {
            // The lease wraps the whole transaction, so a connection marked broken by _EndRecord
            // is closed rather than pooled when the lease returns.
            _Check();
            using var lease = _TakeRead();
            var conn = lease.Conn;
            try
            {
                conn.EnsureRecordCommands();
                // A plain BEGIN is deferred, so the snapshot is taken at the first read, and under
                // WAL the parent and its children then come from that one snapshot.
                conn.Begin.ExecuteNonQuery();
                T result;
                try
                {
                    result = read(conn);
                }
                catch
                {
                    // A failing rollback is swallowed so the read's own exception propagates.
                    try { _EndRecord(conn, conn.Rollback); } catch { }
                    throw;
                }
                // A failing commit propagates after the connection has been marked broken.
                _EndRecord(conn, conn.Commit);
                return result;
            }
            catch (Exception e) when (_disposed)
            {
                throw new ObjectDisposedException("Sqlite.Kv.Database is disposed", e);
            }
        }

        private void _EndRecord(ReadConn conn, SqliteCommand end)
        {
            // RecordEndFault runs first, so a hook that throws takes the same broken path as a
            // failing end statement.
            try { RecordEndFault?.Invoke(); end.ExecuteNonQuery(); }
            catch { conn.Broken = true; throw; }   // wedged: the lease drops it
        }

        /// <summary>
        /// Key column values of a typed table in key order, after
        /// <paramref name="after"/> when given, at most <paramref name="limit"/>.
        /// </summary>
        public List<byte[]> TypedKeys(string table, string keyColumn, byte[] after, int limit)
        {
            _Check();
            // TypedInsert.ValidateDelete is called on the table and key names before they are
            // placed in the SQL text.
            TypedInsert.ValidateDelete(table, keyColumn);
            var keys = new List<byte[]>();
            using var lease = _TakeRead();
            try
            {
                using var cmd = lease.Conn.Conn.CreateCommand();
                // after is exclusive: with keys {0x01}, {0x02} and {0x03}, after {0x01} and limit
                // 1 return {0x02}. Without after, the scan starts at the smallest key.
                cmd.CommandText = "SELECT \"" + keyColumn + "\" FROM \"" + table + "\""
                    + (after == null ? "" : " WHERE \"" + keyColumn + "\" > @after")
                    + " ORDER BY \"" + keyColumn + "\" LIMIT @limit";
                if (after != null) cmd.Parameters.AddWithValue("@after", after);
                cmd.Parameters.AddWithValue("@limit", limit);
                using var r = cmd.ExecuteReader();
                while (r.Read()) keys.Add((byte[])r[0]);
                return keys;
            }
            catch (Exception e) when (_disposed)
            {
                throw new ObjectDisposedException("Sqlite.Kv.Database is disposed", e);
            }
        }

        /// <summary>
        /// Runs every op of the batch in one transaction on the write connection, in enqueue order,
        /// then commits. If any op throws, the transaction is left uncommitted and disposing it
        /// rolls back.
        /// </summary>
        public void Write(WriteBatch batch)
        {
            _Check();
            try
            {
                // Once past _Check, the outer finally disposes the batch on every exit, including
                // this rejection and a rejected re-entry.
                if (batch._disposed)
                    throw new ObjectDisposedException("Sqlite.Kv.WriteBatch");
                _RejectWriteReentry();

                lock (_write)
                {
                    _PrepareWrite();
                    WriteInProgress = true;
                    try
                    {
                        using (var tx = _conn.BeginTransaction())
                        {
                            // The shared Put and Delete commands join this transaction for Put and
                            // Delete ops, and are detached again in the finally.
                            _ins.Transaction = tx;
                            _del.Transaction = tx;
                            //
                            // One command per statement text, reused while
                            // consecutive ops share it.
                            //
                            var tk = WriteBatch.OpKind.TypedInsert;
                            // tk, tkc, tt and tcols describe the typed command now held in tcmd,
                            // which is rebuilt when an op's kind, key column or shape differs.
                            // Three same-shape inserts in a row reuse one command, while an upsert
                            // between them forces two rebuilds.
                            string tt = null, tkc = null; string[] tcols = null;
                            SqliteCommand tcmd = null;
                            SqliteParameter[] tpars = null;
                            string dt = null, dkc = null;
                            SqliteCommand dcmd = null;
                            SqliteParameter dpar = null;
                            //
                            // Interned-name ids, staged for the transaction and
                            // published to the committed cache only when the
                            // batch commits.
                            //
                            var interned = new Dictionary<(string Dictionary, string Name), long>();
                            // Staged ids live only for this batch.
                            try
                            {
                                foreach (var op in batch._ops)
                                {
                                    switch (op.Kind)
                                    {
                                        case WriteBatch.OpKind.TypedInsert:
                                        case WriteBatch.OpKind.TypedUpsert:
                                            if (op.Kind != tk || op.KeyColumn != tkc || !TypedInsert.SameShape(tt, tcols, op))
                                            {
                                                tcmd?.Dispose();
                                                tcmd = _conn.CreateCommand();
                                                tcmd.Transaction = tx;
                                                tcmd.CommandText = op.Kind == WriteBatch.OpKind.TypedUpsert
                                                    ? TypedInsert.SqlUpsert(op.Table, op.KeyColumn, op.Columns)
                                                    : TypedInsert.Sql(op.Table, op.Columns);
                                                tk = op.Kind; tkc = op.KeyColumn;
                                                tpars = new SqliteParameter[op.Columns.Count];
                                                for (int i = 0; i < op.Columns.Count; i++)
                                                {
                                                    tpars[i] = new SqliteParameter { ParameterName = "@p" + i };
                                                    tcmd.Parameters.Add(tpars[i]);
                                                }
                                                tt = op.Table;
                                                tcols = new string[op.Columns.Count];
                                                for (int i = 0; i < op.Columns.Count; i++)
                                                    tcols[i] = op.Columns[i].Key;
                                            }
                                            // Only values are rebound for a reused command; null
                                            // values become DBNull.
                                            for (int i = 0; i < op.Columns.Count; i++)
                                                tpars[i].Value = op.Columns[i].Value ?? DBNull.Value;
                                            tcmd.ExecuteNonQuery();
                                            break;

                                        case WriteBatch.OpKind.TypedDelete:
                                            // The delete command is reused while the table and key
                                            // column stay the same.
                                            if (op.Table != dt || op.KeyColumn != dkc)
                                            {
                                                dcmd?.Dispose();
                                                dcmd = _conn.CreateCommand();
                                                dcmd.Transaction = tx;
                                                dcmd.CommandText = TypedInsert.SqlDelete(op.Table, op.KeyColumn);
                                                dpar = new SqliteParameter { ParameterName = "@pk" };
                                                dcmd.Parameters.Add(dpar);
                                                dt = op.Table; dkc = op.KeyColumn;
                                            }
                                            dpar.Value = op.KeyValue ?? DBNull.Value;
                                            dcmd.ExecuteNonQuery();
                                            break;

                                        case WriteBatch.OpKind.RowsUpsert:
                                            _WriteRowsUpsert(tx, op);
                                            break;

                                        case WriteBatch.OpKind.RowsDelete:
                                            _WriteRowsDelete(tx, op);
                                            break;

                                        case WriteBatch.OpKind.StoredRowsUpsert:
                                            _WriteStoredUpsert(tx, op, interned);
                                            break;

                                        // Raw kv deletes and puts reuse the shared commands, which
                                        // are now attached to this transaction.
                                        case WriteBatch.OpKind.Delete:
                                            _delK.Value = op.Key;
                                            _del.ExecuteNonQuery();
                                            break;

                                        case WriteBatch.OpKind.Put:
                                            _insK.Value = op.Key;
                                            _insV.Value = op.Val;
                                            _ins.ExecuteNonQuery();
                                            break;
                                    }
                                }
                                // Ids are published only after Commit returns; if Commit throws,
                                // they are discarded with the batch.
                                tx.Commit();
                                _PublishInterned(interned);
                                return;
                            }
                            finally
                            {
                                // Detaching the shared commands lets later Put and Delete calls
                                // autocommit again. Per-batch commands are disposed and bindings
                                // cleared even on failure.
                                _ins.Transaction = null;
                                _del.Transaction = null;
                                tcmd?.Dispose(); dcmd?.Dispose();
                                _ClearWriteBindings();
                            }
                        }
                    }
                    finally { WriteInProgress = false; }
                }
            }
            finally
            {
                // The batch is disposed whether it was written or failed, so a second Write of it
                // throws ObjectDisposedException.
                batch.Dispose();
            }
        }

        /// <summary>
        /// The table is matched case-insensitively, and an unknown table throws ArgumentException.
        /// Both index methods call this before _Check and before taking _write.
        /// </summary>
        private static IReadOnlyList<IndexDefinition> _DeclaredIndexes(SchemaDefinition declared, string table) =>
            (declared.Tables.FirstOrDefault(t =>
                 string.Equals(t.Name, table, StringComparison.OrdinalIgnoreCase))
             ?? throw new ArgumentException(
                 "[sqlite/kv] table '" + table + "' is not in the declared schema", nameof(table))).Indices;

        /// <summary>
        /// ONE transaction around the DROPs: a failure mid-group rolls back and
        /// every index is still present.
        /// </summary>
        public void DropDeclaredIndexes(SchemaDefinition declared, string table)
        {
            var indexes = _DeclaredIndexes(declared, table);
            _Check();
            _RejectWriteReentry();
            lock (_write)
            {
                _PrepareWrite();
                // Embedded double quotes in names are doubled, and IF EXISTS turns an absent index
                // into a no-op.
                using (var tx = _conn.BeginTransaction())
                {
                    foreach (var ix in indexes)
                        _ExecIn(tx, "DROP INDEX IF EXISTS \"" + ix.Name.Replace("\"", "\"\"") + "\"");
                    tx.Commit();
                }
            }
        }

        /// <summary>
        /// Creates each declared index that is absent and compares the stored
        /// definition against the declared one when it is present -- a
        /// differing index refuses rather than being adopted.
        /// </summary>
        public void CreateDeclaredIndexes(SchemaDefinition declared, string table)
        {
            // Same argument check and lock order as DropDeclaredIndexes.
            var indexes = _DeclaredIndexes(declared, table);
            _Check();
            _RejectWriteReentry();
            lock (_write)
            {
                _PrepareWrite();
                using (var tx = _conn.BeginTransaction())
                {
                    foreach (var ix in indexes)
                    {
                        using (var cmd = _conn.CreateCommand())
                        {
                            cmd.Transaction = tx;
                            // sql IS NOT NULL skips the indexes SQLite creates for keys and
                            // constraints, which have no stored statement.
                            cmd.CommandText =
                                "SELECT sql FROM sqlite_master WHERE type='index' AND name=@n AND sql IS NOT NULL";
                            cmd.Parameters.AddWithValue("@n", ix.Name);
                            var declaredSql = ix.ToSql();
                            var stored = cmd.ExecuteScalar();
                            // The stored text must equal ix.ToSql() exactly. On a mismatch the
                            // throw leaves the transaction uncommitted, so indexes created earlier
                            // in this call are rolled back.
                            if (stored is null) _ExecIn(tx, declaredSql);   // absent: create it
                            else if (!(stored is string s && s == declaredSql))
                                throw new InvalidOperationException(
                                    $"[sqlite/kv] index '{ix.Name}' in the file is '{stored}', not the declared '{declaredSql}'");
                        }
                    }
                    tx.Commit();
                }
            }
        }

        /// <summary>
        /// Runs one statement inside the given transaction on the write connection.
        /// </summary>
        private void _ExecIn(SqliteTransaction tx, string sql)
        {
            using var cmd = _conn.CreateCommand();
            cmd.Transaction = tx;
            cmd.CommandText = sql;
            cmd.ExecuteNonQuery();
        }

        // Dispose the enumerator when breaking out of a foreach: it holds a
        // reader and its own connection open for as long as it is alive.
        public IEnumerator<KeyValuePair<byte[], ByteBuffer>> GetEnumerator()
            => _Scan(null, null, 0).GetEnumerator();

        /// <summary>
        /// The non-generic enumerator is the same full scan.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            => _Scan(null, null, 0).GetEnumerator();

        /// <summary>
        /// Dispose discards TryClose's result; call TryClose directly to learn whether every close
        /// worked.
        /// </summary>
        public void Dispose() { TryClose(); }

        /// <summary>
        /// Closes every handle and reports whether doing so worked.
        /// </summary>
        [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification = "a faulting connection must not stop the handles after it from being closed")]
        public bool TryClose()
        {
            //
            // Claim the pool and mark it closed, then release the gate before
            // the closing: connection disposal takes internal locks.
            //
            List<SqliteConnection> scans;
            ReadConn[] idle;
            // Only the first caller claims the pool; later callers wait on _gate until it
            // finishes, then return its result.
            lock (_gate)
            {
                if (_disposed)
                {
                    //
                    // A second arrival waits for the first pass to finish,
                    // then reports its outcome.
                    //
                    while (!_disposecomplete)
                        Monitor.Wait(_gate);
                    return !_closefailed;
                }
                // From here on, _TakeRead and _OpenScanConnection refuse new work, and returned
                // leases are closed rather than pooled.
                _disposed = true;
                scans = new List<SqliteConnection>(_scans.Count);
                foreach (var w in _scans)
                    if (w.TryGetTarget(out var s)) scans.Add(s);
                // With the list cleared, scan iterators that finish later find their connection
                // untracked and leave its close to the loop below.
                _scans.Clear();
                idle = _readidle.ToArray();
                _readidle.Clear();
                // The wait below releases _gate, letting leases return and scan closes finish;
                // each pulses when its count reaches zero. The wait has no overall time limit.
                _readliveatdispose = _readlive.Count;
                //
                // Wait until every leased read and every closing scan
                // connection has returned, tracing every five seconds.
                //
                while (_readlive.Count > 0 || _scanclosing > 0)
                    if (!Monitor.Wait(_gate, 5000))
                        Log.WriteTrace("[sqlite.kv] TryClose() still waiting on {0} read(s) and {1} scan close(s)",
                                       _readlive.Count, _scanclosing);
            }
            // From here on, closing happens outside _gate, and ok gathers every result so one
            // failure does not stop the rest.
            bool ok = true;
            try
            {
                foreach (var c in scans)
                {
                    // Each scan connection is closed under its own lock, so no iterator is in the
                    // middle of a step on it.
                    lock (c) ok &= _TryDispose("scan connection for " + _path, c);
                }
                foreach (var c in idle)
                {
                    // ReadConn.Dispose handles only SQLite and invalid-operation errors, so
                    // anything else is caught and traced here.
                    try { ok &= c.Dispose(); }
                    catch (Exception e)
                    { _TraceClose("idle read connection for " + _path, e); ok = false; }
                }
                // Taking _write waits for any write in progress before the write commands and
                // connection close.
                lock (_write)
                {
                    ok &= _TryDispose("write command for " + _path, _ins);
                    ok &= _TryDispose("write command for " + _path, _del);
                    ok &= _TryDispose("write connection for " + _path, _conn);
                }
            }
            finally
            {
                // Runs even if closing throws, so waiting and later callers are never left blocked
                // on _disposecomplete.
                lock (_gate)
                {
                    if (!ok) _closefailed = true;
                    _disposecomplete = true;
                    Monitor.PulseAll(_gate);
                }
            }
            // The result also reflects close failures recorded earlier by returning leases and by
            // scan closes.
            lock (_gate) return !_closefailed;
        }

        private static bool _TryDispose(string what, IDisposable d)
        {
            // Catches every exception so TryClose can keep closing; a null handle counts as
            // success.
            try
            {
                d?.Dispose();
                return true;
            }
            catch (Exception e)
            {
                _TraceClose(what, e);
                return false;
            }
        }

        // SqliteException is the native-failure type and InvalidOperation the
        // double-close guard; anything else is not swallowed here.
        private static bool _SafeClose(string what, string path, IDisposable d)
        {
            // Only SqliteException and InvalidOperationException count as failed closes; any other
            // exception propagates to the caller.
            try
            {
                d?.Dispose();
                return true;
            }
            catch (SqliteException e)
            {
                _TraceClose(what + " for " + path, e);
            }
            catch (InvalidOperationException e)
            {
                _TraceClose(what + " for " + path, e);
            }
            return false;
        }

        /// <summary>
        /// Writes the failed handle's description and the full exception to the trace log.
        /// </summary>
        private static void _TraceClose(string what, Exception ex) =>
            Log.WriteTrace("[sqlite.kv] close of a {0} threw: {1}", what, ex);
    }
}
