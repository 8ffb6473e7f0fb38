/*
 * Runs one end-to-end SQLite check in a scratch directory and folds any failure into a
 * CanaryResult. Run walks a fixed sequence: load the engine, confirm the ZIPVFS VFS, open, set and
 * verify WAL, create the schema, write rows in one transaction, read them back and compare, check
 * integrity and foreign keys, and test snapshot isolation with a second connection. It then closes
 * and confirms the file header, updating a step variable before each stage so a failure names
 * where it happened. A CanaryFault injects a failure at one stage, and CanaryEngine picks the own
 * ZIPVFS engine or the plain bundle, which skips the ZIPVFS stages.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace Sqlite.Canary
{
    // Loads the engine, opens a ZIPVFS scratch database, runs real work through
    // it, and reports.
    public static class CanaryRunner
    {
        // 10 parents, 200 children, 210 rows, written in one transaction.
        const int Parents = 10;
        /// <summary>
        /// Child ids are p * 20 + c, running 0 to 199, and CompareRows relies on this by reading in
        /// id order.
        /// </summary>
        const int ChildrenPerParent = 20;

        // The VFS name the engine registers.
        const string ZipvfsName = "zipvfs";

        // Short, so a busy database fails promptly rather than stalling the run.
        const int BusyTimeoutSeconds = 1;

        /// <summary>
        /// The two-argument Run uses this, so those runs go through the own engine and its ZIPVFS
        /// checks.
        /// </summary>
        public const CanaryEngine DefaultEngine = CanaryEngine.Own;

        /// <summary>
        /// These are the first 16 bytes of an ordinary SQLite file, and IsZipvfsFile treats any
        /// other first 16 bytes as a ZIPVFS file.
        /// </summary>
        static byte[] PlainHeader { get; } = "SQLite format 3\0"u8.ToArray();

        /// <summary>
        /// The body is fixed per pair, so CompareRows can rebuild the expected text without storing
        /// it; for example, Body(2, 7) starts "canary row 2/7:".
        /// </summary>
        static string Body(int parent, int child)
            => $"canary row {parent}/{child}: the quick brown fox jumps over the lazy dog";

        // Never throws.
        public static CanaryResult Run(string dir, CanaryFault fault)
            => Run(dir, fault, DefaultEngine);

        public static CanaryResult Run(string dir, CanaryFault fault, CanaryEngine engine)
        {
            bool own = engine == CanaryEngine.Own;
            var sw = Stopwatch.StartNew();
            var result = new CanaryResult { Result = "pass" };
            // step is reassigned before each later stage, so the catch reports the last stage
            // entered; an injected engine load failure reports load_engine.
            var step = CanaryStep.LoadEngine;
            SqliteConnection conn = null;
            string path = null;

            try
            {
                // Crash and Hang never get past here: FailFast ends the process and the sleep
                // never returns, so no result is produced and whoever started the run must notice
                // the dead or stuck process.
                if (fault == CanaryFault.Crash)
                    Environment.FailFast("sqlite canary crash fault");
                if (fault == CanaryFault.NativeCrash)
                {
                    // This is set first so that, if the process survives the native fault and
                    // Crash throws, the failure is reported as native_crash_attempt.
                    step = CanaryStep.NativeCrashAttempt;
                    NativeCrash.Crash();
                }
                if (fault == CanaryFault.Hang)
                    Thread.Sleep(Timeout.Infinite);

                result.SqliteVersion = LoadEngine(fault);

                if (own)
                {
                    step = CanaryStep.ZipvfsRegistered;
                    // The zipvfs_unregistered fault asks for a different VFS name, so the open
                    // inside RequireVfs fails and the run fails at zipvfs_registered.
                    RequireVfs(fault == CanaryFault.ZipvfsUnregistered ? "zipvfs_unregistered" : ZipvfsName);
                }

                step = CanaryStep.Open;
                Directory.CreateDirectory(dir);
                path = Path.Combine(dir, "canary.db");
                // A directory is created at the -shm path before the database is opened, so the
                // shared-memory file cannot be created once WAL is requested.
                if (fault == CanaryFault.WalUnavailable)
                    BlockWal(path);

                // ZIPVFS is asked for through the URI; the bundle opens the bare path.
                string dataSource = own && fault != CanaryFault.Zipvfs
                    ? ZipvfsDataSource(path)
                    : path;
                // CreateSchema uses plain CREATE TABLE, so it expects a fresh file: a canary.db
                // that already has these tables fails at create_schema.
                conn = OpenConnection(dataSource, SqliteOpenMode.ReadWriteCreate);
                // With the own engine and the zipvfs fault, the database was opened by bare path,
                // so both WAL checks are skipped and the run is left to fail at zipvfs_engaged on
                // the plain header; the bundle engine always verifies WAL.
                bool verifyWal = !own || fault != CanaryFault.Zipvfs;
                if (verifyWal)
                {
                    step = CanaryStep.JournalMode;
                    RequireWal(conn, engine);
                }

                step = CanaryStep.CreateSchema;
                CreateSchema(conn);

                step = CanaryStep.Write;
                // The disk_write fault reopens the same data source read-only after the schema
                // exists, so the inserts in WriteRows fail at the write step.
                if (fault == CanaryFault.DiskWrite)
                {
                    conn.Close();
                    conn.Dispose();
                    conn = OpenConnection(dataSource, SqliteOpenMode.ReadOnly);
                }
                WriteRows(conn);

                step = CanaryStep.ReadCompare;
                CompareRows(conn, fault);

                step = CanaryStep.IntegrityCheck;
                CheckIntegrity(conn);

                if (verifyWal)
                {
                    step = CanaryStep.ReadDuringWrite;
                    // This runs after CompareRows because it adds a 201st child row, which the
                    // earlier exact row comparison would reject.
                    CheckReadDuringWrite(conn, dataSource, engine);
                }

                step = CanaryStep.Close;
                conn.Close();

                // The file on disk must carry ZIPVFS's header, not SQLite's plain one.
                if (own)
                {
                    step = CanaryStep.ZipvfsEngaged;
                    RequireZipvfsFile(path);
                }
            }
            catch (Exception e)
            {
                result.Result = "fail";
                result.FailedStep = step.Wire();
                // Only SqliteException carries an engine result code; every other exception,
                // including the InvalidDataException checks in this class, reports 0.
                result.ErrorCode = e is SqliteException s ? s.SqliteErrorCode : 0;
                result.ErrorText = e.GetType().Name + ": " + e.Message;
            }
            finally
            {
                // Errors from Dispose are swallowed so they cannot overwrite a verdict already
                // recorded in result.
                try { conn?.Dispose(); } catch { }
            }

            // Zipvfs is measured from the file even after a failure, and any error while reading
            // it just reports false; it is also false with the bundle engine or when no path was
            // chosen yet.
            try { result.Zipvfs = own && path != null && IsZipvfsFile(path); }
            catch { result.Zipvfs = false; }
            result.ElapsedMs = sw.ElapsedMilliseconds;
            return result;
        }

        static string LoadEngine(CanaryFault fault)
        {
            if (fault == CanaryFault.EngineLoad)
                throw new DllNotFoundException("injected engine load failure");
            // This selects the e_sqlite3 provider for SQLitePCL, which has to happen before
            // RequireVfs and OpenConnection make raw SQLite calls.
            SQLitePCL.raw.SetProvider(new SQLitePCL.SQLite3Provider_e_sqlite3());
            // Read through the provider, so the text is the same interop the database uses.
            return SQLitePCL.raw.sqlite3_libversion().utf8_to_string();
        }

        // Open-and-close an in-memory database naming the VFS, so a misspelled name
        // or an unregistered VFS fails at "zipvfs_registered" rather than later and
        // less legibly.
        static void RequireVfs(string name)
        {
            // The VFS name is the last argument, and sqlite3_open_v2 returns a non-OK code when no
            // VFS of that name exists; a handle can come back even on failure, hence the dispose
            // in finally.
            int rc = raw.sqlite3_open_v2(":memory:", out var db, raw.SQLITE_OPEN_READWRITE | raw.SQLITE_OPEN_MEMORY, name);
            try
            {
                if (rc != raw.SQLITE_OK)
                    throw new InvalidOperationException($"the {name} VFS is not registered (SQLite result {rc})");
            }
            finally { db?.Dispose(); }
        }

        // SQLite only parses a file: URI, and ZIPVFS is asked for in the query
        // string.
        static string ZipvfsDataSource(string path)
            => new Uri(path).AbsoluteUri + "?vfs=zipvfs&zv=zlib";

        // The bundle takes WAL directly; under ZIPVFS the WAL mode is ZIPVFS's own
        // and the file's journal is kept in memory.
        static void SetJournalModes(SqliteConnection conn, CanaryEngine engine)
        {
            if (engine == CanaryEngine.Bundle)
            {
                Exec(conn, "PRAGMA journal_mode=WAL");
                return;
            }
            Exec(conn, "PRAGMA zipvfs_journal_mode=WAL");
            Exec(conn, "PRAGMA journal_mode=MEMORY");
        }

        // Read back, not inferred from the write's return. Either a mismatch or a
        // refusal reaches the result as the same short shape, "<pragma> answers
        // '<actual>'", with the refusal's message appended.
        static void RequireWal(SqliteConnection conn, CanaryEngine engine)
        {
            string pragma = engine == CanaryEngine.Bundle ? "journal_mode" : "zipvfs_journal_mode";
            string error = null;
            int errorCode = 0;
            try
            {
                SetJournalModes(conn, engine);
                // A first write runs inside the same try, so an error it raises is reported
                // together with the journal-mode answer rather than at a later step.
                Exec(conn, "PRAGMA user_version=1");
            }
            catch (SqliteException e)
            {
                error = e.Message;
                errorCode = e.SqliteErrorCode;
            }

            string got;
            try
            {
                using var cmd = conn.CreateCommand();
                cmd.CommandText = $"PRAGMA {pragma}";
                // A NULL or non-text answer becomes "(no answer)", which then fails the "wal"
                // comparison.
                got = (cmd.ExecuteScalar() as string) ?? "(no answer)";
            }
            catch (SqliteException e)
            {
                got = "(unreadable)";
                // The first error wins: a failure from setting the mode is kept over a later one
                // from reading it back.
                if (error == null) error = e.Message;
                if (errorCode == 0) errorCode = e.SqliteErrorCode;
            }
            // For example, a bundle run whose journal_mode reads back as "delete" with no
            // exception throws "journal_mode answers 'delete'" with error code 0.
            if (error != null || got != "wal")
                throw new SqliteException($"{pragma} answers '{got}'" + (error == null ? "" : ": " + error), errorCode);
        }

        // A directory where the shared-memory file belongs, so it cannot be created.
        static void BlockWal(string path)
            => Directory.CreateDirectory(path + "-shm");

        // A reader holding an open snapshot must not see a row the writer commits
        // meanwhile; a fresh read afterwards must.
        static void CheckReadDuringWrite(SqliteConnection writer, string dataSource, CanaryEngine engine)
        {
            // Pooling is off, so this is a separate native connection with its own snapshot, and
            // it gets the same journal modes as the writer.
            using var reader = OpenConnection(dataSource, SqliteOpenMode.ReadWrite);
            SetJournalModes(reader, engine);
            // The transaction is deferred, so the read snapshot is taken by the first SELECT
            // below, not by BEGIN.
            using var tx = reader.BeginTransaction(deferred: true);

            long before = Scalar(reader, "SELECT count(*) FROM child");
            if (before != Parents * ChildrenPerParent)
                throw new InvalidDataException($"the reader saw {before} rows, expected {Parents * ChildrenPerParent}");

            // Id 1000000 lies outside the 0 to 199 range WriteRows used, so it cannot collide, and
            // parent 0 exists, so the writer's foreign-key check allows it.
            Exec(writer, "INSERT INTO child (id, parent_id, body) VALUES (1000000, 0, 'written during the read')");

            // The count must still be 200, because the reader's open transaction keeps the
            // snapshot from before the insert.
            long during = Scalar(reader, "SELECT count(*) FROM child");
            if (during != Parents * ChildrenPerParent)
                throw new InvalidDataException($"the open read saw {during} rows after the write, expected {Parents * ChildrenPerParent}");

            tx.Commit();
            // After the commit, this statement starts a new read, so it must see 201 rows.
            long after = Scalar(reader, "SELECT count(*) FROM child");
            if (after != Parents * ChildrenPerParent + 1)
                throw new InvalidDataException($"a fresh read saw {after} rows, expected {Parents * ChildrenPerParent + 1}");
        }

        static long Scalar(SqliteConnection conn, string sql)
        {
            using var cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            return (long)cmd.ExecuteScalar()!;
        }

        static bool IsZipvfsFile(string path)
        {
            if (!File.Exists(path)) return false;
            var buf = new byte[PlainHeader.Length];
            using var f = File.OpenRead(path);
            // A file shorter than 16 bytes counts as not ZIPVFS, as does one starting with the
            // plain header; any other start counts as ZIPVFS.
            return f.Read(buf, 0, buf.Length) == buf.Length && !PlainHeader.AsSpan().SequenceEqual(buf);
        }

        static void RequireZipvfsFile(string path)
        {
            if (!IsZipvfsFile(path))
                throw new InvalidDataException("the database file has no ZIPVFS header, so ZIPVFS did not engage");
        }

        // The mode and pooling are set through the builder rather than spelled
        // into a connection string by hand.
        static SqliteConnection OpenConnection(string dataSource, SqliteOpenMode mode)
        {
            // With pooling off, Close really releases the native connection, which the separate
            // reader connection and the header read after Close depend on.
            var builder = new SqliteConnectionStringBuilder
            {
                DataSource = dataSource,
                Mode = mode,
                Pooling = false,
                // One second rather than the default, so a busy database fails promptly.
                DefaultTimeout = BusyTimeoutSeconds,
            };
            var conn = new SqliteConnection(builder.ConnectionString);
            // If Open throws, the connection is disposed before the exception propagates, so
            // callers only ever own connections that opened.
            try { conn.Open(); return conn; }
            catch { conn.Dispose(); throw; }
        }

        static void Exec(SqliteConnection conn, string sql)
        {
            using var cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            cmd.ExecuteNonQuery();
        }

        static void CreateSchema(SqliteConnection conn)
        {
            // foreign_keys is set per connection, so only this connection enforces the REFERENCES
            // clause; the reader in CheckReadDuringWrite and a reopened read-only connection do
            // not set it.
            Exec(conn, "PRAGMA foreign_keys=ON");
            Exec(conn, "CREATE TABLE parent (id INTEGER PRIMARY KEY, name TEXT NOT NULL)");
            Exec(conn, "CREATE TABLE child (id INTEGER PRIMARY KEY, parent_id INTEGER NOT NULL REFERENCES parent(id), body TEXT NOT NULL)");
            Exec(conn, "CREATE INDEX child_parent ON child(parent_id)");
        }

        static void WriteRows(SqliteConnection conn)
        {
            // All inserts share one transaction, so there is a single commit, and a failure
            // partway leaves nothing written when tx is disposed uncommitted.
            using var tx = conn.BeginTransaction();
            using var parent = conn.CreateCommand();
            parent.Transaction = tx;
            parent.CommandText = "INSERT INTO parent (id, name) VALUES ($id, $name)";
            var pid = parent.Parameters.Add("$id", SqliteType.Integer);
            var pname = parent.Parameters.Add("$name", SqliteType.Text);

            using var child = conn.CreateCommand();
            child.Transaction = tx;
            child.CommandText = "INSERT INTO child (id, parent_id, body) VALUES ($id, $parent, $body)";
            var cid = child.Parameters.Add("$id", SqliteType.Integer);
            var cpar = child.Parameters.Add("$parent", SqliteType.Integer);
            var cbody = child.Parameters.Add("$body", SqliteType.Text);

            for (int p = 0; p < Parents; p++)
            {
                pid.Value = p; pname.Value = $"parent {p}";
                parent.ExecuteNonQuery();
                for (int c = 0; c < ChildrenPerParent; c++)
                {
                    cid.Value = p * ChildrenPerParent + c;
                    cpar.Value = p;
                    cbody.Value = Body(p, c);
                    child.ExecuteNonQuery();
                }
            }
            tx.Commit();
        }

        // Compared, not trusted: a decompressor that returns the right row count
        // but the wrong bytes is caught here.
        static void CompareRows(SqliteConnection conn, CanaryFault fault)
        {
            using var cmd = conn.CreateCommand();
            cmd.CommandText = "SELECT id, parent_id, body FROM child ORDER BY id";
            using var r = cmd.ExecuteReader();
            int i = 0;
            while (r.Read())
            {
                // Rows come back in id order, so index i maps back to the pair that wrote it: i =
                // 65 gives p = 65 / 20 = 3 and c = 65 % 20 = 5.
                int p = i / ChildrenPerParent, c = i % ChildrenPerParent;
                string body = Body(p, c);
                // Changing the expected body for row 0 makes the first comparison fail at
                // read_compare while the stored data stays as written.
                if (fault == CanaryFault.ReadMismatch && i == 0)
                    body += "!";   // a query-time fault, not a wrong INSERT'd value
                if (r.GetInt32(0) != i || r.GetInt32(1) != p || r.GetString(2) != body)
                    throw new InvalidDataException($"row {i} differs from the written value");
                i++;
            }
            // This catches missing rows; extra rows are caught inside the loop, because the id of
            // row 200 or later cannot equal i.
            if (i != Parents * ChildrenPerParent)
                throw new InvalidDataException($"read {i} rows, wrote {Parents * ChildrenPerParent}");
        }

        static void CheckIntegrity(SqliteConnection conn)
        {
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = "PRAGMA integrity_check";
                // integrity_check returns the single row "ok" when the database is healthy;
                // otherwise the first row, the first problem found, goes into the error text.
                string value = (string)cmd.ExecuteScalar()!;
                if (value != "ok") throw new InvalidDataException("integrity_check: " + value);
            }
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = "PRAGMA foreign_key_check";
                using var r = cmd.ExecuteReader();
                // foreign_key_check returns one row per violation and none when every reference
                // holds, so any row at all fails the check.
                if (r.Read()) throw new InvalidDataException("foreign_key_check reported a violation");
            }
        }
    }
}
