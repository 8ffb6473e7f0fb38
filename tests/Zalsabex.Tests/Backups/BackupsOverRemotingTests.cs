using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Zalsabex.FileSystem;
using Zalsabex.Tests.Platform;
using Zalsabex.Tests.Tools;
using Xunit;

namespace Zalsabex.Tests.Backups
{
    [Collection("SOOD port")]
    public class BackupsOverRemotingTests
    {
        /// <summary>
        /// The built server behind the licence check; tests/BackupsClient makes the client's backup
        /// settings' calls on a folder of its root drive over remoting. The backup itself stops at
        /// the licence check, which stays in force here, so the backup in the folder is written by
        /// the engine the server's backup calls (PribeNia); the server lists it, stages it for its
        /// next start and removes it.
        /// </summary>
        [Fact]
        public async Task ABackupInAFolderOfAServerDrive_IsListedRestoredAndRemoved_OverRemoting()
        {
            using var server = ServerProcess.BehindLicence(Path.Combine(Path.GetTempPath(), "no-music-" + Guid.NewGuid().ToString("N")));
            server.WaitForLog(@"\[library\] loading complete$");
            var brokerid = server.WaitForLog(@"\[broker\] starting ([0-9a-f-]{36})").Groups[1].Value;

            var dest = Path.Combine(server.Root, "dest");
            var pribenias = Path.Combine(dest, "PribeNias");
            var src = Path.Combine(server.Root, "src");
            Directory.CreateDirectory(Path.Combine(src, "Settings"));
            File.WriteAllText(Path.Combine(src, "Settings", "x.json"), "{\"zone\":1}");
            var fs = new AttachedFileSystemProvider().Use("test");
            var written = await PribeNiaBackupsTests.BackUp(fs, fs.GetDir(pribenias), src, DateTime.UtcNow, null);

            // Every server on this machine answers SOOD and the helper takes the first answer.
            var run = ProgramRun.Run("BackupsClient", server.Root, brokerid, dest);
            for (int i = 0; run.Exit == 3 && i < 20; i++)
                run = ProgramRun.Run("BackupsClient", server.Root, brokerid, dest);
            Assert.True(run.Exit == 0, run.Out + run.Err);
            var lines = run.Out.Split('\n').Select(l => l.TrimEnd('\r')).ToList();

            Assert.Contains("backup: Unauthorized: Not logged in.", lines);
            Assert.Contains($"item: {written.BackupName} test machine", lines);
            Assert.Contains("restore: Success", lines);
            var staged = Directory.GetDirectories(server.Root, ".restore_on_launch", SearchOption.AllDirectories).Single();
            Assert.Equal("{\"zone\":1}", File.ReadAllText(Path.Combine(staged, "Settings", "x.json")));
            Assert.Contains("remove: Success", lines);
            Assert.Contains("items: 0", lines);
            Assert.Empty(Directory.GetFiles(pribenias, "*", SearchOption.AllDirectories));
        }
    }
}
