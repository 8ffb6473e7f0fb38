/*
 * Holds the retry and retention rules for backup syncing, a mutable sync context, the backup
 * manifest format and a resettable cancellation wrapper. Backup writes a manifest as a "PRIBENIA2"
 * header line, one JSON metadata line, then one "hash length path" line per file, and FromStream
 * reads that same layout back. Canceler keeps one CancellationTokenSource behind a lock, and
 * RetryDelay swaps it so a pending Delay wakes early instead of failing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Base;
using Zalsabex.FileSystem;
using Zalsabex.JSONExtensions;

namespace PribeNia
{
    public static class BackupRetryPolicy
    {
        public const int MaxNetworkRetries = 6;

        /// <summary>
        /// Gives up only once attempts exceeds 6, so an attempts value of 6 still retries and 7
        /// stops.
        /// </summary>
        public static bool ShouldGiveUp(int attempts)
        {
            return attempts > MaxNetworkRetries;
        }
    }

    public static class BackupRetentionPolicy
    {
        public const int StalledAfterConsecutiveSkips = 5;

        /// <summary>
        /// Not completed leaves the count unchanged, a completed run with no prune skip resets it
        /// to 0, and a completed run with a skip adds one. Starting from 4, one more completed but
        /// skipped run gives 5, and IsStalled then returns true.
        /// </summary>
        public static int NextConsecutiveSkips(int current, bool completed, bool pruneskipped)
        {
            if (!completed)
                return current;

            if (!pruneskipped)
                return 0;

            return current + 1;
        }

        public static bool IsStalled(int consecutiveskips)
        {
            return consecutiveskips >= StalledAfterConsecutiveSkips;
        }

        /// <summary>
        /// Counts as skipped when the sync itself was skipped, or when a cleanup result exists and
        /// failed; a null cleanup on its own does not count.
        /// </summary>
        public static bool PruneSkipped(bool syncskipped, Result cleanup)
        {
            return syncskipped || (cleanup != null && !cleanup.IsSuccess);
        }
    }

    /// <summary>
    /// Has no logic of its own; every member is publicly settable, so its contents depend entirely
    /// on the code that fills it.
    /// </summary>
    public class SyncCtx : ISyncCtx
    {
        public IFileSystemService FS { get; set; }
        public HashSet<String> LatestHashes { get; set; }
        public IList<String> Backups { get; set; }
        public IList<String> ObjectsRemoved { get; set; }
        public IList<String> BackupsRemoved { get; set; }
        public bool PruneSkipped { get; set; }
        public MultiDictionary<string, IFileSystemDir> hashdirs;
        public IFileSystemDir d_objects;
        public IFileSystemDir d_backups;
        public IList<IFileSystemDir> remove_object_dirs;
        public IList<IFileSystemDir> remove_manifest_dirs;
    }
    
    public class Backup
    {
        public class File
        {
            public String Hash { get; set; }
            public String Path { get; set; }
            public Int64 Length { get; set; }
        };

        public const String MarkerHash           = "deadbeefdeadbeefdeadbeefdeadbeefdeadbeefdeadbeefdeadbeefdeadbeef";
        public const String SqliteSnapshotSuffix  = ".sqlite.gz";

        public DateTime                         When { get; private set; }
        public String                           MachineId { get; set; }
        public Guid                             BrokerId { get; set; }
        public Eldelin.Version                  BrokerVersion { get; set; }
        public String                           MachineName { get; set; }
        public List<File>                       Files { get; private set; }

        private Guid?                           _id;
        /// <summary>
        /// The id is created on first read unless it was set earlier; the DateTime constructor
        /// reads it while building BackupName, which fixes it for that instance, and FromStream
        /// assigns it through the private setter.
        /// </summary>
        public  Guid                            BackupId { get { if (_id==null) _id = Guid.NewGuid(); return _id.Value; } private set { _id=value; } }
        public  String                          BackupName { get; private set; }
        public  Int32                           BackupVersion { get; private set; }

        private Backup() {
            Files = new List<File>();
            // Defaults to 2, the version ToStream writes in its header; FromStream overwrites it
            // with the parsed header version.
            BackupVersion = 2;
        }

        private Backup(String name) : this() {
            BackupName = name;
        }

        public Backup(DateTime when) : this()
        {
            When = when;
            // Each part is taken from the UTC time, so the name does not depend on the local time
            // zone: "b_", a four-digit year, then two-digit month, day, hour, minute and second,
            // an underscore and the Guid in its default text form.
            BackupName = String.Format("b_{0:0000}{1:00}{2:00}{3:00}{4:00}{5:00}_{6}",
                                       When.ToUniversalTime().Year, When.ToUniversalTime().Month, When.ToUniversalTime().Day,
                                       When.ToUniversalTime().Hour, When.ToUniversalTime().Minute, When.ToUniversalTime().Second,
                                       BackupId);
        }

        /// <summary>
        /// Returns null when the first line lacks the PRIBENIA prefix, its suffix is not an
        /// integer, or the version is above 2. With include_files false, the file lines are still
        /// read but discarded.
        /// </summary>
        static public async System.Threading.Tasks.Task<Backup> FromStream(Stream s, String name, bool include_files = true)
        {
            Backup             b = new Backup(name);

            using (var sr = new StreamReader(s, System.Text.Encoding.UTF8))
            {
                var header = await sr.ReadLineAsync();
                if (!header.StartsWith("PRIBENIA", StringComparison.Ordinal))
                    return null;
                // For "PRIBENIA2" the remainder "2" parses to 2.
                if (!Int32.TryParse(header.Substring("PRIBENIA".Length), out var h_version))
                    return null;
                if (h_version>2)
                    return null;
                var j = (JDictionary)JSON.JsonDecode(await sr.ReadLineAsync());

                // The stored time is converted to local time, so When is local.
                b.When            = DateTime.Parse((string)j["when"]).ToLocalTime();
                b.MachineId       = j.GetString("machine_id");
                b.BackupId        = j.GetGuid("backup_id");
                b.BrokerId        = j.GetGuid("broker_id");
                b.BrokerVersion   = Eldelin.Version.FromJSON(j.GetObject("broker_version").ToJDictionary());
                b.MachineName     = j.GetString("machine_name");
                b.BackupVersion   = h_version;

                while ((header = await sr.ReadLineAsync())!=null)
                {
                    // Each line is split at its first two spaces, so only the path may contain
                    // spaces: "abc 120 dir/a b.txt" gives hash "abc", size "120" and path "dir/a
                    // b.txt".
                    var i1      = header.IndexOf(' ');
                    var i2      = header.IndexOf(' ',i1+1);

                    var sh      = header.Substring(0, i1);++i1;
                    var sz      = header.Substring(i1, i2-i1); ++i2;
                    var sp      = header.Substring(i2).Replace("\\", "/");

                    if (include_files)
                        b.Files.Add(new Backup.File { Hash = sh, Length = Convert.ToInt64(sz), Path = sp });
                }
            }

            return b;
        }

        /// <summary>
        /// The whole manifest is built in a MemoryStream and rewound to position 0 so a reader
        /// starts at the header; the caller owns and disposes the returned stream.
        /// </summary>
        public Stream ToStream()
        {
            var j = new JDictionary
                {
                    { "when",             When },
                    { "machine_id",       MachineId },
                    { "backup_id",        BackupId },
                    { "broker_id",        BrokerId },
                    { "broker_version",   BrokerVersion.ToJSON() },
                    { "machine_name",     MachineName },
                };
            var s = new MemoryStream();

            byte[] x;
            x = System.Text.Encoding.UTF8.GetBytes("PRIBENIA2\n");
            s.Write(x, 0, x.Length);

            x = System.Text.Encoding.UTF8.GetBytes(j.ToOneLine() + "\n");
            s.Write(x, 0, x.Length);

            foreach (var i in Files)
            {
                // Backslashes become forward slashes, matching the normalisation in FromStream.
                x = System.Text.Encoding.UTF8.GetBytes(String.Format("{0} {1} {2}\n", i.Hash, i.Length, i.Path.Replace("\\", "/")));
                s.Write(x, 0, x.Length);
            }

            s.Position = 0;

            return s;
        }
    }
    
    /// <summary>
    /// Every access to the source goes through lock L. After Dispose sets it to null, Cancel,
    /// RetryDelay, Delay and the checks do nothing.
    /// </summary>
    public class Canceler : IDisposable
    {
        public CancellationToken Token
        {
            get
            {
                lock (L)
                {
                    return _c.Token;
                }
            }
        }
        public void Cancel()
        {
            lock (L)
            {
                if (_c == null)
                    return;
                _c.Cancel();
            }
        }
        /// <summary>
        /// The fresh source is installed before the old one is cancelled. A Delay waiting on the
        /// old token therefore finds a source that is not cancelled and returns normally, and later
        /// reads of Token get the new token.
        /// </summary>
        public void RetryDelay()
        {
            lock (L)
            {
                if (_c == null)
                    return;
                var p = _c;
                _c = new CancellationTokenSource();
                p.Cancel();
            }
        }
        public async Task Delay(int ms)
        {
            try
            {
                lock (L)
                {
                    if (_c == null)
                        return;
                    var x = _c.Token;
                }

                // Token is read again through the locked property, so after a RetryDelay the wait
                // uses the new token.
                await Task.Delay(ms, Token);
            }
            catch (OperationCanceledException)
            {
                lock (L)
                {
                    if (_c == null)
                        return;
                    // This separates a real Cancel, where the current source is cancelled and the
                    // exception propagates, from a RetryDelay swap, which only ends the wait
                    // early.
                    if (_c.IsCancellationRequested)
                        throw;
                    return;
                }
            }
        }
        public bool IsCancellationRequested
        {
            get
            {
                lock (L)
                {
                    if (_c == null)
                        return false;
                    return _c.IsCancellationRequested;
                }

            }
        }
        public void ThrowIfCancellationRequested()
        {
            lock (L)
            {
                if (_c == null)
                    return;
                _c.Token.ThrowIfCancellationRequested();
            }
        }
        /// <summary>
        /// Cancelling first wakes any pending waiters, and exceptions from their callbacks are
        /// swallowed so disposal still completes. A second Dispose finds null and returns.
        /// </summary>
        public void Dispose()
        {
            lock (L)
            {
                if (_c == null)
                    return;
                try
                {
                    _c.Cancel();
                }
                catch { }
                _c.Dispose();
                _c = null;
            }
        }

        private object L = new object();
        private CancellationTokenSource _c = new CancellationTokenSource();
    }
}
