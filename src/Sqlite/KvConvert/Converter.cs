using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Base;
using LevelDb;
using Microsoft.Data.Sqlite;
using System;
using Sqlite.Kv;
using SqliteKvDatabase=Sqlite.Kv.Database;
using Exception=System.Exception;
using LevelDbDatabase=LevelDb.Database;

namespace Sqlite.KvConvert
{
    /// <summary>
    /// Convert a LevelDB directory into a Sqlite.Kv file -- directly, through libleveldb,
    /// with no intermediate CSV.
    ///
    /// Besides the conversion itself (copy, count cross-check, byte-for-byte verify and a
    /// sampled read-back through Sqlite.Kv.Database), it can take a census of a source
    /// without writing anything, and sweep the working files an abandoned run left behind.
    /// </summary>
    public static partial class Converter
    {
        const string CREATE_META="CREATE TABLE IF NOT EXISTS _kvconvert_meta (k TEXT PRIMARY KEY, v TEXT) WITHOUT ROWID";
        static readonly string CREATE_KV=SqliteKvDatabase.CREATE_KV_TABLE;
        const string META_TABLE="_kvconvert_meta";

        /// <summary>
        /// Convert one store, or inspect it, or sweep a failed conversion's residue --
        /// the single entry point everything else calls.
        /// </summary>
        /// <param name="o">The whole run, as the command line states it.
        /// Null is <see cref="ArgumentNullException"/>; a nonsense request -- no
        /// source or destination, a negative batch, a page size that is not a
        /// power of two -- is a <see cref="ConvertException"/> (exit code 2)
        /// raised before anything is opened.</param>
        /// <returns>Source, Dest, and, when verification ran, the counts it
        /// proved. A -stat run returns Dest==null and is the whole census;
        /// a -cleanup run returns Source==null and Dest set.</returns>
        /// <exception cref="ConvertException">Validation (2), a verification
        /// or environment failure (3), or the copy itself breaking (4).</exception>
        public static ConvertResult Run(ConvertOptions o)
        {
            ArgumentNullException.ThrowIfNull(o);
            if(o.Cleanup)
            {
                // This check comes before any source validation, so -cleanup works even if the
                // source is gone or was never given.
                if(o.StatOnly)
                    throw new ConvertException(2,"-cleanup and -stat do different things; pick one");
                if(string.IsNullOrEmpty(o.Dest))
                    throw new ConvertException(2,"-cleanup needs the destination file whose working files should be swept");
                return _Cleanup(o);
            }
            if(string.IsNullOrEmpty(o.Source))
                throw new ConvertException(2,"no source directory given");
            if(o.BatchMB<=0)
                throw new ConvertException(2,"-batchmb must be positive");
            if(o.Sample<0)
                throw new ConvertException(2,"-sample must be non-negative (0 disables the read-back sample)");
            // The mask test passes only powers of two. For example 4096 & 4095 is 0, while 3000 &
            // 2999 is not zero.
            if(o.PageSize!=0 && (o.PageSize<512 || o.PageSize>65536 || (o.PageSize & (o.PageSize-1))!=0))
                throw new ConvertException(2,"-pagesize must be a power of two between 512 and 65536 (0 uses SQLite's default): "+o.PageSize);

            // The source is checked before the -stat branch, so a census never opens a directory
            // that has no CURRENT file.
            _GuardSource(o.Source);

            if(o.StatOnly)
            {
                if(!string.IsNullOrEmpty(o.Dest))
                    throw new ConvertException(2,"-stat takes a source only; it produces no output file");
                var c=new ConvertResult { Source=o.Source, Dest=null };
                using(var src=_OpenSource(o.Source))
                    _Census(src,o,c);
                return c;
            }

            if(string.IsNullOrEmpty(o.Dest))
                throw new ConvertException(2,"no destination file given");
            // This first check fails fast, before an hour-long copy. The check is repeated just
            // before publishing because the path may appear in the meantime.
            _GuardDest(o.Dest,"destination");

            _ReportOrphanedWorkFiles(o);

            // Everything is written here first: a crash leaves the destination untouched 
            string work=WorkPath(o.Dest);
            // The working-file name carries this process id, so an existing one belongs to a run
            // with the same id or to leftover residue. Either way, it is not written into.
            _GuardDest(work,"working file");
            var res=new ConvertResult { Source=o.Source, Dest=o.Dest };
            var sampler=new Sampler(o.Sample);

            try
            {
                using(var src=_OpenSource(o.Source))
                {
                    _Copy(src,o,res,sampler,work);

                    // The check runs before verification. An empty source would otherwise pass the
                    // byte comparison with zero rows.
                    if(res.Entries==0 && !o.AllowEmpty)
                        throw new ConvertException(3,
                            "converted 0 entries from '"+o.Source+"'.\n"+
                            "  This is almost always a wrong source path: LevelDb.Database opens with\n"+
                            "  create_if_missing=1, so a typo yields an empty database that converts and\n"+
                            "  verifies cleanly. Pass -allowempty if the source really is empty.");

                    if(o.Verify)
                        _Verify(src,o,res,sampler,work);
                }

                // Published last: a crash before this point leaves *no* destination file, never a
                // half-copied one.
                _GuardDest(o.Dest,"destination");
                // A -wal or -shm file left beside the destination would be paired with the new
                // file when it opens, so it is removed first. Failing to remove it aborts the run
                // rather than publishing.
                try { SqliteKvDatabase.DeleteSidecars(o.Dest); }
                catch(Exception x)
                {
                    throw new ConvertException(3,
                        "could not remove a leftover sidecar before publishing '"+o.Dest+"': "+x.Message+"\n"+
                        "  Delete it by hand and re-run: SQLite would replay it into the converted store.");
                }

                // A false return means the file was renamed into place but the rename was not
                // confirmed durable. This is logged as a warning, not thrown.
                if(!(o.Publish??Sqlite.Kv.PublishSteps.Native).Publish(work,o.Dest))
                    o.Log?.WriteLine("WARNING: '"+o.Dest+"' is in place, but its rename may not be durable.");
            }
            finally
            {
                // This runs on success and on failure. After a successful publish the working path
                // has already been renamed, so only its sidecars, if any, remain to delete.
                _DeleteWorkFiles(work);
            }

            // The size stays at whatever ConvertResult defaults to if the stat fails.
            // _DestBytesText shows any negative value as unknown.
            try { res.DestFileBytes=new FileInfo(o.Dest).Length; } catch { }
            return res;
        }

        // -- resource reporting ---------------------------------------------------

        // Peak resident set size of this process, self-reported. 0 when unavailable:
        // a figure the tool cannot stand behind is worse than none.
        static long _PeakRssBytes()
        {
            if(OperatingSystem.IsWindows())
            {
                using var p=Process.GetCurrentProcess();
                return p.PeakWorkingSet64;
            }

            // getrusage(RUSAGE_SELF). The call is attempted only when the marshalled size of
            // RUsage matches the 144-byte struct rusage of the 64-bit targets (eighteen 8-byte
            // fields); otherwise the figure is reported as unavailable rather than misread.
            try
            {
                // 144 bytes is 18 fields of 8 bytes each. A 32-bit libc, with 4-byte longs in the
                // struct, fails this test and reports 0.
                if(Marshal.SizeOf<RUsage>()!=144)
                    return 0;
                if(getrusage(0,out var ru)!=0)
                    return 0;
                // ru_maxrss is kilobytes on Linux, bytes on Darwin.
                return OperatingSystem.IsMacOS()? ru.ru_maxrss : ru.ru_maxrss*1024L;
            }
            // A platform that cannot answer gets "unavailable", not a crash.
            catch(DllNotFoundException) { return 0; }
            catch(EntryPointNotFoundException) { return 0; }
        }

        /// <summary>
        /// The field order must match struct rusage: two timevals, then ru_maxrss at offset 32,
        /// then thirteen more longs. Reordering the fields breaks the size check silently.
        /// </summary>
        internal struct RUsage
        {
            public long ru_utime_sec, ru_utime_usec;
            public long ru_stime_sec, ru_stime_usec;
            public long ru_maxrss;
            public long IxRss,IdRss,IsRss,MinorFaults,MajorFaults,SwapCount,BlockInputs,BlockOutputs,MessagesSent,MessagesReceived,Signals,VoluntarySwitches,InvoluntarySwitches;
        }

        [DllImport("libc",EntryPoint="getrusage",SetLastError=true)]
        static extern int getrusage(int who,out RUsage usage);

        // The peak RSS figure for the human reports, or "" when the figure is unavailable.
        static string _PeakRssRow()
        {
            var rss=_PeakRssBytes();
            // A value of 0 means unavailable, so the row is left out entirely.
            return rss>0? string.Format("   peak rss {0:N0} bytes",rss) : "";
        }

        // An unknown size renders as such rather than as blank or as a number.
        static string _DestBytesText(ConvertResult r)
            => r.DestFileBytes>=0? string.Format("{0:N0} bytes",r.DestFileBytes) : "size unknown (could not stat the output)";

        // -- sweep the working files -----------------------------------------------
        //
        // Best-effort: by the time this runs the destination is published or the run has
        // already failed, so a work file that will not delete is left behind rather than
        // turned into a failed conversion.
        static void _DeleteWorkFiles(string work)
        {
            // StorePath.Files gives the working file together with its sidecar files, so a WAL
            // left from the verify pass is removed as well.
            foreach(var f in new Sqlite.Kv.StorePath(work).Files)
                try { if(File.Exists(f)) File.Delete(f); } catch { }
        }

        // Working files beside the destination are recognised by *shape*
        // (".kvconvert-<digits>.tmp" with anything after), not by checking whether the run
        // that made them is still alive -- so this only warns, and deleting them is left to
        // an explicit -cleanup.
        static void _ReportOrphanedWorkFiles(ConvertOptions o)
        {
            var found=WorkFilesBeside(o.Dest);
            if(found.Count==0)
                return;

            long total=0;
            foreach(var f in found)
                try { total+=new FileInfo(f).Length; } catch { }

            o.Log?.WriteLine(string.Format("WARNING: {0} working file(s) beside the destination, {1:N0} bytes total:",found.Count,total));
            foreach(var f in found)
                o.Log?.WriteLine("  "+Path.GetFileName(f));
            o.Log?.WriteLine("  Left over from an abandoned run, unless a second conversion is in flight now.");
            o.Log?.WriteLine("  They hold a full copy of the output, on the volume this run is about to fill.");
            o.Log?.WriteLine("  To delete them -- only when you know no run is in flight:");
            o.Log?.WriteLine("    kvconvert -cleanup "+o.Dest);
        }

        // Deletes every working file beside the destination, recognised by shape. A second
        // conversion in flight against the same destination would lose its file too, which
        // is why this only ever runs on an explicit -cleanup.
        static ConvertResult _Cleanup(ConvertOptions o)
        {
            var res=new ConvertResult { Source=null, Dest=o.Dest };
            var found=WorkFilesBeside(o.Dest);

            if(found.Count==0)
            {
                o.Log?.WriteLine("no working files beside "+o.Dest);
                return res;
            }

            var undeleted=new List<string>();
            foreach(var f in found)
            {
                long bytes=0;
                try { bytes=new FileInfo(f).Length; } catch { }
                try { File.Delete(f); }
                catch(Exception x) { undeleted.Add(f+": "+x.Message); continue; }
                o.Log?.WriteLine(string.Format("deleted {0} ({1:N0} bytes)",Path.GetFileName(f),bytes));
            }

            if(undeleted.Count>0)
                throw new ConvertException(3,"could not delete "+string.Join("; ",undeleted));

            return res;
        }

        /// <summary>
        /// Example: dest "a.db" run by pid 4711 gives "a.db.kvconvert-4711.tmp".
        /// </summary>
        public static string WorkPath(string dest)
            => dest+".kvconvert-"+Environment.ProcessId+".tmp";

        internal static List<string> WorkFilesBeside(string dest)
        {
            var found=new List<string>();
            var dir=Path.GetDirectoryName(Path.GetFullPath(dest));
            // A missing parent directory returns an empty list. _GuardDest reports that case
            // separately.
            if(string.IsNullOrEmpty(dir) || !Directory.Exists(dir))
                return found;

            // The trailing * also matches sidecars such as "...tmp-wal" and "...tmp-shm". The
            // pattern does not check that the middle part is digits.
            found.AddRange(Directory.GetFiles(dir,Path.GetFileName(dest)+".kvconvert-*.tmp*"));
            found.Sort(StringComparer.Ordinal);
            return found;
        }

        // -- guards ---------------------------------------------------------------

        static void _GuardSource(string dir)
        {
            if(!Directory.Exists(dir))
                throw new ConvertException(3,"source directory does not exist: "+dir);
            // Without a CURRENT file this is not a LevelDB database, and opening it would
            // create an empty one.
            if(!File.Exists(Path.Combine(dir,"CURRENT")))
                throw new ConvertException(3,
                    "'"+dir+"' has no CURRENT file, so it is not a LevelDB database.\n"+
                    "  Refusing to open it: LevelDb.Database would CREATE one there.");
        }

        static void _GuardDest(string path,string what)
        {
            // Only a regular file counts as existing here. A directory at this path is not caught
            // by this check.
            if(File.Exists(path))
                throw new ConvertException(3,what+" already exists: "+path+"\n"+
                    (what=="destination"
                        ? "  Refusing to write into it -- a copy into a non-empty target is a merge, and\n"+
                          "  keys present only in the target would survive. Delete it, and its -wal and\n"+
                          "  -shm siblings, then re-run. A -wal carries no database identity, so one left\n"+
                          "  behind is replayed into whatever store is written here."
                        : "  Refusing to write into it -- it is residue from an abandoned run, or a second\n"+
                          "  conversion is in flight against the same destination. Sweep it with\n"+
                          "  `kvconvert -cleanup <destination>` and re-run."));
            var parent=Path.GetDirectoryName(Path.GetFullPath(path));
            if(!string.IsNullOrEmpty(parent) && !Directory.Exists(parent))
                throw new ConvertException(3,"destination directory does not exist: "+parent);
        }

        /// <summary>
        /// Every open failure is wrapped in SourceOpenException, so callers see a single exception
        /// type for an unreadable source.
        /// </summary>
        static LevelDbDatabase _OpenSource(string dir)
        {
            try { return new LevelDbDatabase(dir); }
            catch(Exception x) { throw new SourceOpenException(dir,x); }
        }

        static SqliteConnection _OpenDest(string path,bool bulkLoad,int pageSize=0)
        {
            // Pooling=false: the file is published once this connection is disposed, so no
            // pooled handle may outlive it.
            var conn=SqliteEngine.Connect(new SqliteConnectionStringBuilder { DataSource=path, Pooling=false }.ToString());
            try
            {
                conn.Open();
                if(bulkLoad)
                {
                    // page_size only takes effect on a freshly created (still empty) database,
                    // so it is set first, before any table exists.
                    if(pageSize>0)
                        _Exec(conn,"PRAGMA page_size="+pageSize);
                    // This is a fresh working file, so a crash can lose it but never corrupt
                    // anything that existed before; no journal and no syncing during the load.
                    _Exec(conn,"PRAGMA journal_mode=OFF");
                    _Exec(conn,"PRAGMA synchronous=OFF");
                    // A negative value sets the cache size in KiB rather than in pages: 65536 KiB
                    // is 64 MB, whatever the page size.
                    _Exec(conn,"PRAGMA cache_size=-65536");  // 64 MB
                    _Exec(conn,CREATE_KV);
                }
            }
            catch { conn.Dispose(); throw; }
            return conn;
        }

        static void _Exec(SqliteConnection conn,string sql)
        {
            using var cmd=conn.CreateCommand();
            cmd.CommandText=sql;
            cmd.ExecuteNonQuery();
        }

        // -- copy -----------------------------------------------------------------

        static void _Copy(LevelDbDatabase src,ConvertOptions o,ConvertResult res,Sampler sampler,string work)
        {
            var sw=Stopwatch.StartNew();
            var lap=Stopwatch.StartNew();
            // Example: BatchMB=64 gives a 67,108,864-byte threshold, counted on key plus value
            // bytes, not on rows. A single huge entry can overshoot the threshold by its own size.
            long batchBytes=o.BatchMB*1024L*1024L;
            long inBatch=0;
            int commits=0;

            using var conn=_OpenDest(work,bulkLoad:true,pageSize:o.PageSize);

            using var cmd=conn.CreateCommand();
            cmd.CommandText="INSERT INTO kv(k,v) VALUES(@k,@v)";
            var pk=cmd.Parameters.Add("@k",SqliteType.Blob);
            var pv=cmd.Parameters.Add("@v",SqliteType.Blob);
            cmd.Prepare();

            _Exec(conn,"BEGIN");
            foreach(var kvp in src)
            {
                var key=kvp.Key;
                var val=kvp.Value;
                // Each yielded value buffer belongs to the caller and is released here, on
                // every path; only the canary test deliberately leaks them.
                try
                {
                    pk.Value=key;
                    // The value is copied out before Release runs in the finally block. Binding
                    // the buffer itself would leave the parameter pointing at freed memory.
                    pv.Value=val.ToArray();   // 2 GB ceiling, same as the Database.Get that feeds us
                    cmd.ExecuteNonQuery();

                    _Tally(res,key,val.Length);
                    sampler.Offer(key);
                    inBatch+=key.Length+val.Length;
                }
                finally { if(!o.LeakBuffersForCanaryTest) val.Release(); }

                if(inBatch>=batchBytes)
                {
                    // The commit comes after the buffer is released. The counters are only updated
                    // for rows whose insert succeeded.
                    _Exec(conn,"COMMIT");
                    _Exec(conn,"BEGIN");
                    inBatch=0;
                    commits++;
                }

                // Deterministic fault point for tests: counted on res.Entries so a test can
                // aim it at a row count; off (<=0) in every production run.
                if(o.ThrowAfterRowsForTest>0 && res.Entries>=o.ThrowAfterRowsForTest)
                    throw new ConvertException(4,"injected failure after "+res.Entries+" rows, "+commits+" commits (ThrowAfterRowsForTest)");

                if(lap.Elapsed.TotalSeconds>=15)
                {
                    o.Log?.WriteLine(string.Format("  ... {0:N0} entries, {1:N1} GB values, {2:N0}s",
                        res.Entries,res.ValBytes/1073741824.0,sw.Elapsed.TotalSeconds));
                    lap.Restart();
                }
            }
            // This final commit also covers the last partial batch, and an empty BEGIN/COMMIT pair
            // when the store has zero entries.
            _Exec(conn,"COMMIT");
            res.CopyElapsed=sw.Elapsed;

            // The metadata goes into a separate table, so the kv row counts and the byte
            // comparison never see it. The inserts run in autocommit mode, outside the batch
            // transaction.
            _WriteMeta(conn,o,res);

            // Return the working file to WAL mode before it is published.
            _Exec(conn,"PRAGMA journal_mode=WAL");

            // Count parity between the two stores is cheap and catches a whole class of copy
            // bugs (a dropped batch, a stuck commit) before the expensive byte-for-byte verify.
            if(res.Entries>0)
                _CrossCheckCounts(conn,res);
        }

        static void _WriteMeta(SqliteConnection conn,ConvertOptions o,ConvertResult res)
        {
            _Exec(conn,CREATE_META);
            using var cmd=conn.CreateCommand();
            cmd.CommandText="INSERT INTO _kvconvert_meta(k,v) VALUES(@k,@v)";
            var pk=cmd.Parameters.Add("@k",SqliteType.Text);
            var pv=cmd.Parameters.Add("@v",SqliteType.Text);

            // Null values are stored as empty text, so every metadata key always gets a row.
            void Put(string k,string v) { pk.Value=k; pv.Value=v??""; cmd.ExecuteNonQuery(); }

            Put("source",Path.GetFullPath(o.Source));
            Put("entries",res.Entries.ToString(CultureInfo.InvariantCulture));
            Put("key_bytes",res.KeyBytes.ToString(CultureInfo.InvariantCulture));
            Put("value_bytes",res.ValBytes.ToString(CultureInfo.InvariantCulture));
            Put("empty_keys",res.EmptyKeys.ToString(CultureInfo.InvariantCulture));
            Put("created_utc",DateTime.UtcNow.ToString("o",CultureInfo.InvariantCulture));
            Put("tool_version",typeof(Converter).Assembly.GetName().Version?.ToString()??"unknown");
            Put("verify",o.Verify?"full":"skipped");
            if(!string.IsNullOrEmpty(o.RunTag))
                Put("run_tag",o.RunTag);
        }

        // Tally- and census-only pass: walks the source exactly like _Copy (the same
        // `foreach`, hence the same buffer discipline and the same fresh iterator) and 
        // touches nothing else. No destination store is opened, written, flushed, sized, or 
        // published -- which makes the pass a safe first look at the real payload shapes.
        static void _Census(LevelDbDatabase src,ConvertOptions o,ConvertResult res)
        {
            var sw=Stopwatch.StartNew();
            var lap=Stopwatch.StartNew();

            foreach(var kvp in src)
            {
                var key=kvp.Key;
                try
                {
                    _Tally(res,key,kvp.Value.Length);

                    // Bucketed by first key byte and second key byte (256 when the key has only one).
                    if(key.Length>0)
                    {
                        // The bucket id packs both key bytes into one number. For example, key
                        // 0x05 0x0A gives 0x5000A, and the one-byte key 0x05 gives 0x50100. The
                        // 256 value cannot collide with a real second byte, which is at most 255.
                        var ksn=(key[0] << 16) | (key.Length>1 ? key[1] : 256);
                        if(!res.RecordTypes.TryGetValue(ksn,out var rt))
                        {
                            rt=new PrefixStat();
                            res.RecordTypes[ksn]=rt;
                        }
                        rt.Entries++;
                        rt.KeyBytes+=key.Length;
                        rt.ValBytes+=kvp.Value.Length;
                        if(kvp.Value.Length>rt.MaxValBytes) rt.MaxValBytes=kvp.Value.Length;
                    }
                }
                finally { kvp.Value.Release(); }

                if(lap.Elapsed.TotalSeconds>=15)
                {
                    o.Log?.WriteLine(string.Format("  ... {0:N0} entries, {1:N0}s",res.Entries,sw.Elapsed.TotalSeconds));
                    lap.Restart();
                }
            }

            res.CopyElapsed=sw.Elapsed;
        }

        static void _Tally(ConvertResult res,byte[] key,int valLen)
        {
            res.Entries++;
            res.KeyBytes+=key.Length;
            res.ValBytes+=valLen;

            if(key.Length==0)
            {
                // Counted so that a store which somehow has one does not verify cleanly while
                // silently dropping it.
                res.EmptyKeys++;
                // Empty keys stay out of Prefixes, so the per-prefix totals can add up to less
                // than Entries by exactly EmptyKeys.
                return;
            }

            var b=key[0];
            if(!res.Prefixes.TryGetValue(b,out var s))
            {
                s=new PrefixStat();
                res.Prefixes[b]=s;
            }
            s.Entries++;
            s.KeyBytes+=key.Length;
            s.ValBytes+=valLen;
            if(valLen>s.MaxValBytes) s.MaxValBytes=valLen;
        }

        // Compare the destination's per-prefix row counts with what the source yielded, BEFORE
        // the file is published. A mismatch means the copy is not the store.
        internal static void _CrossCheckCounts(SqliteConnection conn,ConvertResult res)
        {
            var got=new SortedDictionary<byte,long>();
            long gotEmpty=0;
            using(var cmd=conn.CreateCommand())
            {
                // substr on a BLOB returns a one-byte BLOB, so each group matches one source
                // prefix. An empty key gives an empty BLOB.
                cmd.CommandText="SELECT substr(k,1,1), COUNT(*) FROM kv GROUP BY 1";
                using var r=cmd.ExecuteReader();
                while(r.Read())
                {
                    var pk=r.GetFieldValue<byte[]>(0);
                    // A zero-length key has no first byte, so it lands in no prefix bucket.
                    if(pk==null || pk.Length==0) { gotEmpty=r.GetInt64(1);  continue; }
                    got[pk[0]]=r.GetInt64(1);
                }
            }

            if(gotEmpty!=res.EmptyKeys)
                throw new ConvertException(4,string.Format(
                    "post-copy count mismatch for zero-length keys: copied {0:N0}, database holds {1:N0}",
                    res.EmptyKeys,gotEmpty));

            foreach(var kv in res.Prefixes)
            {
                // A missing bucket leaves n at 0, which the message reports as "holds 0".
                if(!got.TryGetValue(kv.Key,out var n) || n!=kv.Value.Entries)
                    throw new ConvertException(4,string.Format(
                        "post-copy count mismatch for prefix 0x{0:X2}: copied {1:N0}, database holds {2:N0}",
                        kv.Key,kv.Value.Entries,n));
            }
            // This second pass catches rows under a prefix the source never produced, which the
            // first loop cannot see.
            foreach(var kv in got)
            {
                if(!res.Prefixes.ContainsKey(kv.Key))
                    throw new ConvertException(4,string.Format(
                        "database holds {0:N0} rows under prefix 0x{1:X2} that the copy never wrote",
                        kv.Value,kv.Key));
            }
        }

        // -- verify ---------------------------------------------------------------

        /// <summary>Standalone check of a converted store against its source LevelDB directory:
        /// full byte parity -- keys and values, in the same ordinal order -- plus an optional
        /// sampled read-back through Sqlite.Kv.Database.
        /// <para>Returns the number of entries compared and verified identical.</para></summary>
        public static long Verify(string sourceDir,string destPath,TextWriter? log=null,int sample=0,bool allowEmpty=false)
        {
            _GuardSource(sourceDir);
            if(!File.Exists(destPath))
                throw new ConvertException(3,"destination does not exist: "+destPath);

            var o=new ConvertOptions { Source=sourceDir, Dest=destPath, Log=log, Sample=sample };
            var res=new ConvertResult { Source=sourceDir, Dest=destPath };
            var sampler=new Sampler(sample);

            using var src=_OpenSource(sourceDir);

            // Standalone verify has no copy pass to have walked the source, so offer the
            // sample candidates from a pass of its own. Offer keeps only the key array,
            // so releasing each value buffer straight after is sound.
            if(sample>0)
                foreach(var kvp in src)
                    try { sampler.Offer(kvp.Key); } finally { kvp.Value.Release(); }

            _Verify(src,o,res,sampler,destPath);

            if(res.VerifiedEntries==0 && !allowEmpty)
                throw new ConvertException(3,
                    "verified 0 entries: '"+sourceDir+"' and '"+destPath+"' are both empty, so\n"+
                    "  the comparison agreed without comparing anything. Pass allowEmpty:true if a\n"+
                    "  zero-entry pair is genuinely what you meant to check.");

            return res.VerifiedEntries;
        }

        static void _Verify(LevelDbDatabase src,ConvertOptions o,ConvertResult res,Sampler sampler,string work)
        {
            var sw=Stopwatch.StartNew();

            // BLOB keys sort bytewise, the same ordinal order LevelDB iterates in, so the two
            // sides can be walked in step.
            using(var conn=_OpenDest(work,bulkLoad:false))
            using(var cmd=conn.CreateCommand())
            {
                cmd.CommandText="SELECT k,v FROM kv ORDER BY k";
                using var r=cmd.ExecuteReader();

                // A separate enumerator is used here rather than a foreach, so that the end of the
                // source can be detected and the reader checked for extra rows.
                using var srcEnum=src.GetEnumerator();

                // Either side running out before the other is a mismatch.
                long i=0;
                while(true)
                {
                    if(srcEnum.MoveNext()==false)
                    {
                        if(r.Read())
                            throw new ConvertException(4,string.Format(
                                "SQLite has more rows than LevelDB: extra key at ordinal {0:N0}: {1}",
                                i,Hex(r.GetFieldValue<byte[]>(0))));
                        break;
                    }
                    var kvp=srcEnum.Current;
                    try
                    {
                        if(!r.Read())
                            throw new ConvertException(4,string.Format(
                                "SQLite is missing rows: LevelDB key at ordinal {0:N0} absent: {1}",
                                i,Hex(kvp.Key)));

                        var sk=r.GetFieldValue<byte[]>(0);
                        // Keys are compared before values. Once the first key differs, every later
                        // ordinal would also mismatch, so the first difference is the one
                        // reported.
                        if(!kvp.Key.AsSpan().SequenceEqual(sk.AsSpan()))
                            throw new ConvertException(4,string.Format(
                                "key differs at ordinal {0:N0}:\n  leveldb {1}\n  sqlite  {2}",
                                i,Hex(kvp.Key),Hex(sk)));

                        var sv=r.GetFieldValue<byte[]>(1);
                        if(!kvp.Value.AsSpan().SequenceEqual(sv.AsSpan()))
                            throw new ConvertException(4,string.Format(
                                "value differs for key {0} (ordinal {1:N0}): leveldb {2} bytes, sqlite {3} bytes\n  leveldb {4}\n  sqlite  {5}",
                                Hex(kvp.Key),i,kvp.Value.Length,sv.Length,Hex(kvp.Value.AsSpan()),Hex(sv.AsSpan())));

                        i++;
                    }
                    finally { kvp.Value.Release(); }
                }
                // i counts only the pairs that matched, so it equals the number of source entries
                // when the loop ends normally.
                res.VerifiedEntries=i;
            }

            // An independent reader: the converted store must be readable through
            // Sqlite.Kv.Database, checked on a sample of keys.
            var probes=sampler.Take(o.Sample);
            if(probes.Count>0)
            {
                // Test hook; never set in production.
                var db=o.OpenReadbackForTest != null
                    ? o.OpenReadbackForTest(work)
                    : new SqliteKvDatabase(work);
                ByteBuffer? got=null;
                // The read-back handle is closed on every path, before the file is published.
                bool closed;
                try
                {
                if(o.AfterReadbackOpenForTest!=null)
                    o.AfterReadbackOpenForTest();

                foreach(var key in probes)
                {
                    // got is reused across iterations and released in the finally block each time,
                    // so every TryGetValue call gets a fresh buffer.
                    if(!db.TryGetValue(key,out got))
                        throw new ConvertException(4,"Sqlite.Kv.Database cannot read back key "+Hex(key)+" -- the raw scan agreed, so this is a reader/writer disagreement, not a copy fault");
                    ByteBuffer? want=null;
                    try
                    {
                        if(!src.TryGetValue(key,out want))
                            throw new ConvertException(4,"sampled key vanished from the source: "+Hex(key));
                        if(!want.AsSpan().SequenceEqual(got.AsSpan()))
                            throw new ConvertException(4,"Sqlite.Kv.Database returned a different value for "+Hex(key));
                    }
                    finally { want?.Release(); got.Release(); }
                }

                res.SampleChecked=probes.Count;

                }
                finally { closed=db.TryClose(); }
                if(!closed)
                    throw new ConvertException(3,"the read-back connection on "+work+" did not close cleanly, so a handle may still hold the file");
            }

            res.VerifyElapsed=sw.Elapsed;
        }

        // -- reports --------------------------------------------------------------
        //
        // Two writers for one result: -stat reports what is in a store (no output file
        // exists), the conversion report what the run proved.

        public static void ReportCensus(ConvertResult r,TextWriter w)
        {
            w.WriteLine();
            w.WriteLine("  census of "+r.Source+"  (no output file written)");
            w.WriteLine();
            w.WriteLine("    ks  byte1        entries        key bytes      value bytes    largest value");
            w.WriteLine("  ----  -----  -------------  ---------------  ---------------  ---------------");
            // Buckets are ordered by total bytes, largest first, so the heaviest record shapes
            // appear at the top.
            foreach(var kv in System.Linq.Enumerable.OrderByDescending(r.RecordTypes,kv => kv.Value.KeyBytes+kv.Value.ValBytes))
            {
                var ks=kv.Key>>16;
                // 256 marks a one-byte key. It is shown as "--", not as a byte value.
                var b1=kv.Key & 0xFFFF;
                w.WriteLine(string.Format("  0x{0:X2}  {1,5}  {2,13:N0}  {3,15:N0}  {4,15:N0}  {5,15:N0}",
                    ks,b1==256?"--":b1.ToString(),kv.Value.Entries,kv.Value.KeyBytes,kv.Value.ValBytes,kv.Value.MaxValBytes));
            }
            w.WriteLine("  ----  -----  -------------  ---------------  ---------------  ---------------");
            w.WriteLine(string.Format("               {0,13:N0}  {1,15:N0}  {2,15:N0}",
                r.Entries,r.KeyBytes,r.ValBytes));
            if(r.EmptyKeys>0)
                w.WriteLine(string.Format("  NOTE: {0:N0} zero-length physical keys (no keyspace byte) -- unexpected shape",r.EmptyKeys));
            w.WriteLine();
            w.WriteLine("  byte1 is the SECOND PHYSICAL KEY BYTE -- a record type only where the keyspace uses one.");
            w.WriteLine(string.Format("  {0} buckets across {1} keyspaces, read in {2:N1}s{3}",
                r.RecordTypes.Count,r.Prefixes.Count,r.CopyElapsed.TotalSeconds,_PeakRssRow()));
            w.WriteLine();
        }

        public static void Report(ConvertResult r,TextWriter w)
        {
            w.WriteLine();
            w.WriteLine("  "+r.Source+"  ->  "+r.Dest);
            w.WriteLine();
            w.WriteLine("  prefix      entries        key bytes        value bytes      largest value");
            w.WriteLine("  ------  -----------  ---------------  -----------------  -----------------");
            foreach(var kv in r.Prefixes)
            {
                w.WriteLine(string.Format("    0x{0:X2}  {1,11:N0}  {2,15:N0}  {3,17:N0}  {4,17:N0}",
                    kv.Key,kv.Value.Entries,kv.Value.KeyBytes,kv.Value.ValBytes,kv.Value.MaxValBytes));
            }
            w.WriteLine("  ------  -----------  ---------------  -----------------  -----------------");
            w.WriteLine(string.Format("   total  {0,11:N0}  {1,15:N0}  {2,17:N0}",
                r.Entries,r.KeyBytes,r.ValBytes));
            if(r.EmptyKeys>0)
                w.WriteLine(string.Format("  NOTE: {0:N0} zero-length physical keys (no keyspace byte) -- unexpected shape",r.EmptyKeys));
            w.WriteLine();
            w.WriteLine(string.Format("  copy    {0,8:N1}s   {1,10:N0} entries/s",
                r.CopyElapsed.TotalSeconds,r.CopyElapsed.TotalSeconds>0?r.Entries/r.CopyElapsed.TotalSeconds:0));
            // A run that verified zero rows still shows a verify line, as long as any verify time
            // elapsed.
            if(r.VerifiedEntries>0 || r.VerifyElapsed>TimeSpan.Zero)
                w.WriteLine(string.Format("  verify  {0,8:N1}s   {1:N0} entries compared byte-for-byte, {2:N0} sampled through Sqlite.Kv",
                    r.VerifyElapsed.TotalSeconds,r.VerifiedEntries,r.SampleChecked));
            else
                w.WriteLine("  verify  SKIPPED (-noverify) -- nothing has checked this output");
            w.WriteLine(string.Format("  output  {0}{1}",_DestBytesText(r),_PeakRssRow()));
            w.WriteLine();
        }

        // -- helpers ---------------------------------------------------------------

        internal static string Hex(byte[]? b)
            => b==null ? "(null)" : Hex(b.AsSpan());

        internal static string Hex(ReadOnlySpan<byte> b)
            => System.Convert.ToHexString(b);

        /// <summary>
        /// Uniform-per-prefix reservoir sample of physical keys.
        ///
        /// A single shared reservoir would pick each key with probability proportional to its
        /// prefix's share of the store, so small prefixes would rarely be sampled at all. A
        /// reservoir per prefix gives each of them its own share of the read-back.
        /// </summary>
        internal sealed class Sampler
        {
            readonly int _cap;
            readonly Dictionary<byte,List<byte[]>> _res=new Dictionary<byte,List<byte[]>>();
            readonly Dictionary<byte,long> _seen=new Dictionary<byte,long>();
            /// <summary>
            /// A fixed seed makes the same source produce the same sample on every run, so
            /// read-back failures can be reproduced.
            /// </summary>
            readonly Random _rng=new Random(20260812);

            public Sampler(int cap) { _cap=cap; }

            public void Offer(byte[] key)
            {
                // Empty keys are never sampled, because they have no prefix to bucket under.
                if(_cap<=0 || key.Length==0)
                    return;
                var p=key[0];
                if(!_res.TryGetValue(p,out var list))
                {
                    list=new List<byte[]>();
                    _res[p]=list;
                    _seen[p]=0;
                }
                var n=++_seen[p];

                if(list.Count<_cap)
                    list.Add(key);                       // kept by reference: the iterator allocates a fresh array per key
                else
                {
                    // This is Algorithm R: the n-th key replaces a slot with probability cap/n.
                    // For example, with cap 4 the 10th key lands in a slot with probability 0.4.
                    var j=(long)(_rng.NextDouble()*n);
                    if(j<_cap)
                        list[(int)j]=key;
                }
            }

            /// <summary>Round-robin across prefixes, so a small store still yields a sample
            /// from each of them rather than mostly from whichever block is biggest.</summary>
            public List<byte[]> Take(int total)
            {
                var r=new List<byte[]>();
                if(total<=0 || _res.Count==0)
                    return r;
                var lists=_res.Values.ToList();
                int i=0;
                // Each round takes the i-th kept key from every prefix. Prefixes hold at most _cap
                // keys, so the loop ends once all of them run out.
                while(r.Count<total)
                {
                    bool any=false;
                    foreach(var l in lists)
                        if(i<l.Count) { r.Add(l[i]); any=true; if(r.Count>=total) break; }
                    if(!any)
                        break;
                    i++;
                }
                return r;
            }
        }
    }
}
