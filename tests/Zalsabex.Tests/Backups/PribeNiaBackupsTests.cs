/*
 * Exercises PribeNia backups against a temporary folder tree through the attached file system. The
 * BackUp helper prepares a sync context, builds a manifest of every source file with its hash and
 * length, and uploads only the files whose hash the context lacks. When the sync reports removed
 * objects, it also runs cleanup. The tests then find, list, restore and remove backups, and
 * inspect the object store on disk directly. Each test instance gets its own root folder, which
 * Dispose deletes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Zalsabex.FileSystem;
using Xunit;

namespace Zalsabex.Tests.Backups
{
    public class PribeNiaBackupsTests : IDisposable
    {
        /// <summary>
        /// A new GUID per instance gives each test its own empty root.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "pribenia-test-" + Guid.NewGuid().ToString("N"));
        private readonly IFileSystemService _fs = new AttachedFileSystemProvider().Use("user");
        /// <summary>
        /// Both backups in a test use this id, so they share one machine folder, which the pruning
        /// test reads as PribeNias/&lt;MachineId&gt;/objects.
        /// </summary>
        private const string MachineId = "6f1d3c2a-0b7e-4c8e-9a51-2f3d4e5f6a7b";

        public void Dispose()
        {
            if (Directory.Exists(_root))
                Directory.Delete(_root, true);
        }

        private string Src => Path.Combine(_root, "src");
        /// <summary>
        /// Nothing in these tests creates this folder before the first backup.
        /// </summary>
        private IFileSystemDir Dest => _fs.GetDir(Path.Combine(_root, "PribeNias"));

        /// <summary>
        /// Writes text under src at a relative path, creating any missing folders first.
        /// </summary>
        private void Write(string relpath, string text)
        {
            var path = Path.Combine(Src, relpath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        // What the broker's BackupCompute does: every file of src in the manifest, and those whose
        // hash the destination lacks in the upload list.
        internal static async Task<PribeNia.Backup> BackUp(IFileSystemService fs, IFileSystemDir dest, string src, DateTime when, int? kept, PribeNia.SyncCtx ctx = null)
        {
            using var canceler = new PribeNia.Canceler();
            // A caller may pass a context to reuse; otherwise a new one is prepared here and must
            // succeed.
            if (ctx == null)
            {
                var prep = await PribeNia.Backups.SyncPrepare(canceler, fs, dest, MachineId, "test machine", null);
                Assert.True(prep.IsSuccess, prep.ToString());
                ctx = prep.Value;
            }
            var manifest = new PribeNia.Backup(when) { MachineId = MachineId, BrokerVersion = new Eldelin.Version(100, "1.0", "test"), MachineName = "test machine" };
            var upload = new List<PribeNia.Backup.File>();
            foreach (var file in Directory.GetFiles(src, "*", SearchOption.AllDirectories))
            {
                string hash;
                using (var s = File.OpenRead(file))
                    hash = Eldelin.StreamHash.Sha256Xored(s, 0xff);
                var len = new FileInfo(file).Length;
                // Manifest paths are relative to src and always use forward slashes.
                manifest.Files.Add(new PribeNia.Backup.File { Hash = hash, Length = len, Path = Path.GetRelativePath(src, file).Replace('\\', '/') });
                // Upload entries keep the full source path rather than the relative one, and a
                // hash already in LatestHashes is not uploaded again.
                if (!ctx.LatestHashes.Contains(hash))
                    upload.Add(new PribeNia.Backup.File { Hash = hash, Length = len, Path = file });
            }
            // kept is passed straight through as Sync's retention argument.
            var r = await PribeNia.Backups.Sync(ctx, canceler, manifest, upload, null, kept, null);
            Assert.True(r.IsSuccess, r.ToString());
            // When Sync leaves ObjectsRemoved non-null, cleanup runs and must also succeed.
            if (ctx.ObjectsRemoved != null)
                Assert.True((await PribeNia.Backups.SyncCleanup(ctx, canceler, null)).IsSuccess);
            return manifest;
        }

        [Fact]
        public async Task ABackupIsListedAndRestoredFileForFile()
        {
            Write("Database/a.db", "library");
            Write("Settings/x.json", "{\"zone\":1}");
            Write("Settings/copy.json", "{\"zone\":1}");
            // BackupName comes from this manifest and is compared with the listed item below.
            var manifest = await BackUp(_fs, Dest, Src, new DateTime(2024, 1, 3, 2, 5, 9, DateTimeKind.Utc), null);

            // Found from the folder above it, then listed with the manifest's details.
            var found = await PribeNia.Backups.FindBackupDir(_fs, _fs.GetDir(_root), CancellationToken.None);
            Assert.True(found.IsSuccess);
            // Searching from the root finds its PribeNias child.
            Assert.Equal("PribeNias", found.Value.Name);
            var items = await PribeNia.Backups.GetRestoreItems(_fs, Dest, CancellationToken.None);
            Assert.True(items.IsSuccess);
            var item = Assert.Single(items.Value);
            Assert.Equal(manifest.BackupName, item.BackupName);
            Assert.Equal("test machine", item.MachineName);

            var restored = Path.Combine(_root, "restored");
            using var canceler = new PribeNia.Canceler();
            // Restores by machine id and backup name into a new folder, recreating the relative
            // layout.
            var r = await PribeNia.Backups.Restore(canceler, _fs, Dest, MachineId, item.BackupName, restored, null);
            Assert.True(r.IsSuccess, r.ToString());
            Assert.Equal("library", File.ReadAllText(Path.Combine(restored, "Database", "a.db")));
            Assert.Equal("{\"zone\":1}", File.ReadAllText(Path.Combine(restored, "Settings", "x.json")));
            // x.json and copy.json share one hash, so one stored object must restore to both
            // paths.
            Assert.Equal("{\"zone\":1}", File.ReadAllText(Path.Combine(restored, "Settings", "copy.json")));
        }

        [Fact]
        public async Task PruningDropsOnlyObjectsNoKeptBackupHolds()
        {
            Write("kept.txt", "in both");
            Write("old.txt", "only in the first");
            // kept is 1, so after the second backup only it should remain listed.
            var first = await BackUp(_fs, Dest, Src, new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc), 1);
            File.Delete(Path.Combine(Src, "old.txt"));
            Write("new.txt", "only in the second");
            var second = await BackUp(_fs, Dest, Src, new DateTime(2024, 1, 2, 0, 0, 0, DateTimeKind.Utc), 1);

            var items = await PribeNia.Backups.GetRestoreItems(_fs, Dest, CancellationToken.None);
            Assert.Equal(second.BackupName, Assert.Single(items.Value).BackupName);
            // Object file names are gathered from every subfolder under objects.
            var objects = Directory.GetFiles(Path.Combine(_root, "PribeNias", MachineId, "objects"), "*", SearchOption.AllDirectories).Select(Path.GetFileName).ToHashSet();
            // Exactly the second backup's hashes remain, so kept.txt's object, which both backups
            // hold, survived pruning.
            Assert.Equal(second.Files.Select(f => f.Hash).ToHashSet(), objects);
            Assert.DoesNotContain(first.Files.Single(f => f.Path == "old.txt").Hash, objects);

            // Removing the last backup leaves no objects behind.
            using var canceler = new PribeNia.Canceler();
            // Removing the only remaining backup must delete every file under the machine folder.
            var r = await PribeNia.Backups.Remove(canceler, _fs, Dest, MachineId, second.BackupName, null);
            Assert.True(r.IsSuccess, r.ToString());
            Assert.Empty(Directory.GetFiles(Path.Combine(_root, "PribeNias", MachineId), "*", SearchOption.AllDirectories));
        }
    }
}
