using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Base;
using Zalsabex.FileSystem;

namespace PribeNia
{
    /// <summary>
    /// The backup store on one file system. Under the backup folder each machine has a folder named
    /// by its machine id holding "objects" (every backed-up file once, named by its hash, in a
    /// folder named by the hash's first two characters) and "backups" (one manifest per backup,
    /// named by the backup's name, listing the files and the hash that holds each).
    /// </summary>
    public static class Backups
    {
        const String ObjectsDirName = "objects";
        const String BackupsDirName = "backups";
        const String TempSuffix     = ".tmp";

        /// <summary>
        /// Looks in dir for the backup folder: its "PribeNias" folder if it has one, null when dir
        /// itself is a backup folder (it holds a machine folder), NotFound otherwise.
        /// </summary>
        public static async Task<Result<IFileSystemEntry>> FindBackupDir(IFileSystemService fs, IFileSystemDir dir, CancellationToken token)
        {
            var ls = await fs.LsDir(dir, token);
            if (!ls.IsSuccess)
                return new Result<IFileSystemEntry>(ls);

            var named = ls.Value.FirstOrDefault(e => e.Directory != null && e.Name == "PribeNias");
            if (named != null)
                return new Result<IFileSystemEntry>(named);

            foreach (var e in ls.Value.Where(e => e.Directory != null && Guid.TryParse(e.Name, out _)))
            {
                var x = await fs.Exists(e.Directory, BackupsDirName, token);
                if (x.IsSuccess && x.Value == FileSystemEntryType.Directory)
                    return new Result<IFileSystemEntry>((IFileSystemEntry)null);
            }

            return Status.NotFound;
        }

        /// <summary>
        /// Makes this machine's folders under the backup folder dir.
        /// </summary>
        public static async Task<Result> CreateInitialDir(IFileSystemService fs, IFileSystemDir dir, String machineid, Canceler canceler)
        {
            var r = await _MkMachineDirs(canceler, fs, dir, machineid, null);
            return r.IsSuccess ? Status.Success : new Result(r);
        }

        /// <summary>
        /// The manifests of every machine's backups under dir, without their file lists.
        /// </summary>
        public static async Task<Result<List<Backup>>> GetRestoreItems(IFileSystemService fs, IFileSystemDir dir, CancellationToken token)
        {
            var ls = await fs.LsDir(dir, token);
            if (!ls.IsSuccess)
                return new Result<List<Backup>>(ls);

            var items = new List<Backup>();
            foreach (var machine in ls.Value.Where(e => e.Directory != null))
            {
                var d_backups = fs.GetDir(machine.Directory, BackupsDirName);
                var names = await fs.LsDir(d_backups, token);
                // A folder that is not a machine's backup folder has no "backups" in it.
                if (names.Status == Status.NotFound)
                    continue;
                if (!names.IsSuccess)
                    return new Result<List<Backup>>(names);

                foreach (var name in _ManifestNames(names.Value))
                {
                    var b = await _ReadManifest(fs, d_backups, name, false, token);
                    if (!b.IsSuccess)
                        return new Result<List<Backup>>(b);
                    if (b.Value != null)
                        items.Add(b.Value);
                }
            }
            return items;
        }

        /// <summary>
        /// Removes one backup's manifest and every object no other backup of that machine holds.
        /// </summary>
        public static async Task<Result> Remove(Canceler canceler, IFileSystemService fs, IFileSystemDir dir, String machineid, String backupname, Action<string, int?> progress)
        {
            progress?.Invoke("Initializing", null);
            var ctx = await _Scan(canceler, fs, fs.GetDir(dir, machineid), progress);
            if (!ctx.IsSuccess)
                return ctx;
            if (!ctx.Value.Backups.Contains(backupname))
                return Status.NotFound;

            var r = await _Prune(ctx.Value, canceler, new List<String> { backupname }, progress);
            if (!r.IsSuccess)
                return r;
            // Objects are only removed once every remaining manifest was read.
            if (ctx.Value.PruneSkipped || ctx.Value.ObjectsRemoved == null)
                return Status.Success;
            return await SyncCleanup(ctx.Value, canceler, progress);
        }

        /// <summary>
        /// Makes this machine's folders and lists the objects and backups already there.
        /// </summary>
        public static async Task<Result<SyncCtx>> SyncPrepare(Canceler canceler, IFileSystemService fs, IFileSystemDir dir, String machineid, String machinename, Action<string, int?> progress)
        {
            Log.WriteDebug("[pribenia] preparing sync for {0} ({1})", machineid, machinename);
            progress?.Invoke("Preparing", null);

            var machinedir = await _MkMachineDirs(canceler, fs, dir, machineid, progress);
            if (!machinedir.IsSuccess)
                return new Result<SyncCtx>(machinedir);

            return await _Scan(canceler, fs, machinedir.Value, progress);
        }

        /// <summary>
        /// Uploads the objects the destination lacks, writes the manifest and, when a number of
        /// backups to keep is given, removes the oldest manifests beyond it and lists the objects
        /// only they held in ObjectsRemoved for SyncCleanup.
        /// </summary>
        public static async Task<Result> Sync(SyncCtx ctx, Canceler canceler, Backup manifest, List<Backup.File> filestoupload, String tempdir, int? numberofbackupskept, Action<string, int?> progress)
        {
            var fs = ctx.FS;
            var uploads = filestoupload.Where(f => f.Hash != Backup.MarkerHash).GroupBy(f => f.Hash).Select(g => g.First()).ToList();
            long total = uploads.Sum(f => f.Length), done = 0;

            progress?.Invoke("Uploading", 0);
            foreach (var file in uploads)
            {
                canceler.ThrowIfCancellationRequested();
                if (!ctx.LatestHashes.Contains(file.Hash))
                {
                    var shard = await _Retry(canceler, progress, () => fs.MkDir(ctx.d_objects, _ShardName(file.Hash), canceler.Token));
                    if (!shard.IsSuccess)
                        return shard;

                    var put = await _Retry(canceler, progress, async () => {
                        using (var s = Base.IO.LongPathFile.OpenRead(file.Path))
                            return await fs.PutFile(s, shard.Value, file.Hash + TempSuffix, true, canceler.Token);
                    });
                    if (!put.IsSuccess)
                        return put;
                    // The object gets its name only once whole, so a cut upload never passes for it.
                    var mv = await _Retry(canceler, progress, () => fs.Move(shard.Value, file.Hash + TempSuffix, shard.Value, file.Hash, canceler.Token));
                    if (!mv.IsSuccess)
                        return mv;

                    ctx.LatestHashes.Add(file.Hash);
                    ctx.hashdirs.Add(file.Hash, shard.Value);
                }

                // A copy made for this backup in the temp folder is not needed once uploaded.
                if (tempdir != null && file.Path.StartsWith(tempdir, StringComparison.Ordinal))
                {
                    try { Base.IO.LongPathFile.Delete(file.Path); }
                    catch (Exception) { }
                }

                done += file.Length;
                progress?.Invoke("Uploading", total == 0 ? 100 : (int)(done * 100 / total));
            }

            progress?.Invoke("Finishing", null);
            var mput = await _Retry(canceler, progress, async () => {
                using (var s = manifest.ToStream())
                    return await fs.PutFile(s, ctx.d_backups, manifest.BackupName + TempSuffix, true, canceler.Token);
            });
            if (!mput.IsSuccess)
                return mput;
            var mmv = await _Retry(canceler, progress, () => fs.Move(ctx.d_backups, manifest.BackupName + TempSuffix, ctx.d_backups, manifest.BackupName, canceler.Token));
            if (!mmv.IsSuccess)
                return mmv;
            ctx.Backups.Add(manifest.BackupName);

            if (numberofbackupskept == null)
                return Status.Success;

            // Names begin with the backup's UTC time, so ordinal order is oldest first; the backup
            // just written is always kept.
            var sorted = ctx.Backups.OrderBy(x => x, StringComparer.Ordinal).ToList();
            var remove = sorted.Take(Math.Max(0, sorted.Count - Math.Max(1, numberofbackupskept.Value))).Where(x => x != manifest.BackupName).ToList();
            if (remove.Count == 0)
                return Status.Success;

            var pr = await _Prune(ctx, canceler, remove, progress);
            if (!pr.IsSuccess)
            {
                // The backup itself is written; only the pruning failed.
                Log.WriteWarning("[pribenia] pruning old backups failed: {0}", pr);
                ctx.PruneSkipped = true;
            }
            return Status.Success;
        }

        /// <summary>
        /// Deletes the objects the last Sync or Remove listed in ObjectsRemoved.
        /// </summary>
        public static async Task<Result> SyncCleanup(SyncCtx ctx, Canceler canceler, Action<string, int?> progress)
        {
            int n = 0;
            foreach (var hash in ctx.ObjectsRemoved)
            {
                canceler.ThrowIfCancellationRequested();
                progress?.Invoke("Cleaning", ctx.ObjectsRemoved.Count == 0 ? 100 : n * 100 / ctx.ObjectsRemoved.Count);
                foreach (var d in ctx.hashdirs.GetValues(hash).ToList())
                {
                    var r = await _Retry(canceler, progress, () => ctx.FS.RmFile(d, hash, canceler.Token));
                    if (!r.IsSuccess && r.Status != Status.NotFound)
                        return r;
                    ctx.hashdirs.Remove(hash, d);
                }
                ctx.LatestHashes.Remove(hash);
                ++n;
            }
            return Status.Success;
        }

        /// <summary>
        /// Copies one backup's files into destdir (a local folder), each at its path in the
        /// manifest.
        /// </summary>
        public static async Task<Result> Restore(Canceler canceler, IFileSystemService fs, IFileSystemDir dir, String machineid, String backupname, String destdir, Action<string, int?> progress)
        {
            progress?.Invoke("Initializing", null);
            var machinedir = fs.GetDir(dir, machineid);
            var d_objects = fs.GetDir(machinedir, ObjectsDirName);
            var manifest = await _Retry(canceler, progress, () => _ReadManifest(fs, fs.GetDir(machinedir, BackupsDirName), backupname, true, canceler.Token));
            if (!manifest.IsSuccess)
                return manifest;
            if (manifest.Value == null)
                return new Result(Status.InvalidRemoteData, "unreadable backup manifest " + backupname);

            var files = manifest.Value.Files;
            long total = files.Sum(f => f.Length), done = 0;
            foreach (var file in files)
            {
                canceler.ThrowIfCancellationRequested();
                progress?.Invoke("Restoring", total == 0 ? 100 : (int)(done * 100 / total));

                var path = Path.Combine(destdir, file.Path.Replace('/', Path.DirectorySeparatorChar));
                Base.IO.LongPathDirectory.CreateDirectory(Path.GetDirectoryName(path));
                if (file.Hash == Backup.MarkerHash)
                {
                    // The marker carries no content: it is restored as an empty file.
                    using (Base.IO.LongPathFile.Open(path, FileMode.Create, FileAccess.Write, FileShare.None)) { }
                    continue;
                }

                var shard = fs.GetDir(d_objects, _ShardName(file.Hash));
                var r = await _Retry(canceler, progress, async () => {
                    using (var s = Base.IO.LongPathFile.Open(path, FileMode.Create, FileAccess.Write, FileShare.None))
                        return await fs.GetFile(shard, file.Hash, s, canceler.Token);
                });
                if (!r.IsSuccess)
                    return r;
                done += file.Length;
            }
            return Status.Success;
        }

        static String _ShardName(String hash)
        {
            return hash.Substring(0, 2);
        }

        static IEnumerable<String> _ManifestNames(IEnumerable<IFileSystemEntry> entries)
        {
            return entries.Where(e => e.Directory == null && !e.Name.EndsWith(TempSuffix, StringComparison.Ordinal)).Select(e => e.Name);
        }

        static async Task<Result<IFileSystemDir>> _MkMachineDirs(Canceler canceler, IFileSystemService fs, IFileSystemDir dir, String machineid, Action<string, int?> progress)
        {
            var machinedir = await _Retry(canceler, progress, () => fs.MkDir(dir, machineid, canceler.Token));
            if (!machinedir.IsSuccess)
                return machinedir;
            foreach (var name in new[] { ObjectsDirName, BackupsDirName })
            {
                var r = await _Retry(canceler, progress, () => fs.MkDir(machinedir.Value, name, canceler.Token));
                if (!r.IsSuccess)
                    return r;
            }
            return machinedir;
        }

        /// <summary>
        /// Lists the objects (by hash, with the folder that holds each) and the manifests of one
        /// machine folder.
        /// </summary>
        static async Task<Result<SyncCtx>> _Scan(Canceler canceler, IFileSystemService fs, IFileSystemDir machinedir, Action<string, int?> progress)
        {
            var ctx = new SyncCtx {
                FS = fs,
                LatestHashes = new HashSet<String>(),
                hashdirs = new MultiDictionary<String, IFileSystemDir>(),
                d_objects = fs.GetDir(machinedir, ObjectsDirName),
                d_backups = fs.GetDir(machinedir, BackupsDirName),
            };

            var shards = await _Retry(canceler, progress, () => fs.LsDir(ctx.d_objects, canceler.Token));
            if (!shards.IsSuccess)
                return new Result<SyncCtx>(shards);
            foreach (var shard in shards.Value.Where(e => e.Directory != null))
            {
                canceler.ThrowIfCancellationRequested();
                var objects = await _Retry(canceler, progress, () => fs.LsDir(shard.Directory, canceler.Token));
                if (!objects.IsSuccess)
                    return new Result<SyncCtx>(objects);
                foreach (var o in objects.Value.Where(e => e.Directory == null && !e.Name.EndsWith(TempSuffix, StringComparison.Ordinal)))
                {
                    ctx.LatestHashes.Add(o.Name);
                    ctx.hashdirs.Add(o.Name, shard.Directory);
                }
            }

            var manifests = await _Retry(canceler, progress, () => fs.LsDir(ctx.d_backups, canceler.Token));
            if (!manifests.IsSuccess)
                return new Result<SyncCtx>(manifests);
            ctx.Backups = _ManifestNames(manifests.Value).ToList();
            return ctx;
        }

        /// <summary>
        /// Removes the named manifests and lists in ObjectsRemoved the objects no remaining
        /// manifest holds. When a remaining manifest cannot be read, nothing is removed and
        /// PruneSkipped is set, since its objects cannot be told apart.
        /// </summary>
        static async Task<Result> _Prune(SyncCtx ctx, Canceler canceler, IList<String> remove, Action<string, int?> progress)
        {
            var fs = ctx.FS;
            var kept = new HashSet<String>();
            foreach (var name in ctx.Backups.Where(x => !remove.Contains(x)))
            {
                canceler.ThrowIfCancellationRequested();
                var b = await _Retry(canceler, progress, () => _ReadManifest(fs, ctx.d_backups, name, true, canceler.Token));
                if (!b.IsSuccess || b.Value == null)
                {
                    Log.WriteWarning("[pribenia] could not read manifest {0}, not pruning: {1}", name, b);
                    ctx.PruneSkipped = true;
                    return Status.Success;
                }
                foreach (var f in b.Value.Files)
                    kept.Add(f.Hash);
            }

            ctx.BackupsRemoved = new List<String>();
            foreach (var name in remove)
            {
                var r = await _Retry(canceler, progress, () => fs.RmFile(ctx.d_backups, name, canceler.Token));
                if (!r.IsSuccess)
                    return r;
                ctx.Backups.Remove(name);
                ctx.BackupsRemoved.Add(name);
            }

            ctx.ObjectsRemoved = ctx.hashdirs.Keys.Where(h => !kept.Contains(h)).ToList();
            return Status.Success;
        }

        static async Task<Result<Backup>> _ReadManifest(IFileSystemService fs, IFileSystemDir d_backups, String name, bool include_files, CancellationToken token)
        {
            var ms = new MemoryStream();
            var r = await fs.GetFile(d_backups, name, ms, token);
            if (!r.IsSuccess)
                return new Result<Backup>(r);
            ms.Position = 0;
            // A file that is not a manifest reads as null.
            return new Result<Backup>(await Backup.FromStream(ms, name, include_files));
        }

        static bool _IsNetworkError(Status s)
        {
            return s == Status.NetworkError || s == Status.NetworkTimeout || s == Status.ServiceUnavailable;
        }

        /// <summary>
        /// Runs op again after a network failure, waiting longer each time, until it succeeds,
        /// fails otherwise, or the retries allowed run out. The wait shows as "NetworkDelayed" and
        /// Canceler.RetryDelay ends it early.
        /// </summary>
        static async Task<R> _Retry<R>(Canceler canceler, Action<string, int?> progress, Func<Task<R>> op) where R : Result
        {
            int attempts = 0;
            while (true)
            {
                canceler.ThrowIfCancellationRequested();
                var r = await op();
                if (r.IsSuccess || !_IsNetworkError(r.Status) || BackupRetryPolicy.ShouldGiveUp(++attempts))
                    return r;
                Log.WriteInfo("[pribenia] network error ({0}), retry {1} of {2}", r, attempts, BackupRetryPolicy.MaxNetworkRetries);
                progress?.Invoke("NetworkDelayed", null);
                await canceler.Delay(attempts * 10000);
            }
        }
    }
}
