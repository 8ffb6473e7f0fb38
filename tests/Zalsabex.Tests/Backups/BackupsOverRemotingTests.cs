using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Zalsabex.Tests.Platform;
using Zalsabex.Tests.Tools;
using Xunit;

namespace Zalsabex.Tests.Backups
{
    [Collection("SOOD port")]
    public class BackupsOverRemotingTests
    {
        /// <summary>
        /// The built server behind the licence check; tests/RemotingClient makes the client's backup
        /// settings' calls on a folder of its root drive over remoting. StartImmediateBackupNow stops
        /// at the licence check, which stays in force; behind it the tests' hook makes the line after
        /// the check (ZALSABEX_TEST_BACKUP), so the server writes its own backup in the folder, then
        /// lists it, stages it for its next start and removes it.
        /// </summary>
        [Fact]
        public void ABackupInAFolderOfAServerDrive_IsListedRestoredAndRemoved_OverRemoting()
        {
            using var server = ServerProcess.BehindLicence(Path.Combine(Path.GetTempPath(), "no-music-" + Guid.NewGuid().ToString("N")), new Dictionary<string, string> { ["ZALSABEX_TEST_BACKUP"] = "1" });
            server.WaitForLog(@"\[library\] loading complete$");
            var brokerid = server.WaitForLog(@"\[broker\] starting ([0-9a-f-]{36})").Groups[1].Value;

            var dest = Path.Combine(server.Root, "dest");
            var pribenias = Path.Combine(dest, "PribeNias");
            Directory.CreateDirectory(dest);

            // Every server on this machine answers SOOD and the helper takes the first answer.
            var run = ProgramRun.Run("RemotingClient", server.Root, "backups", brokerid, dest);
            for (int i = 0; run.Exit == 3 && i < 20; i++)
                run = ProgramRun.Run("RemotingClient", server.Root, "backups", brokerid, dest);
            Assert.True(run.Exit == 0, run.Out + run.Err + string.Join("\n", server.Log));
            var lines = run.Out.Split('\n').Select(l => l.TrimEnd('\r')).ToList();

            Assert.Contains("backup: Unauthorized: Not logged in.", lines);
            Assert.Contains("server's backup: Success", lines);
            server.WaitForLog(@"\[broker/backups\] successful sync on .*PribeNias");
            Assert.Single(lines, l => Regex.IsMatch(l, @"^item: b_\d{14}_[0-9a-f-]{36} "));
            Assert.Contains("restore: Success", lines);
            var staged = Directory.GetDirectories(server.Root, ".restore_on_launch", SearchOption.AllDirectories).Single();
            // A settings file of the server's data folder, as the backup took it.
            var settings = Path.Combine(Path.GetDirectoryName(staged), "Settings", "update_mode");
            Assert.Equal(File.ReadAllText(settings), File.ReadAllText(Path.Combine(staged, "Settings", "update_mode")));
            Assert.Contains("remove: Success", lines);
            Assert.Contains("items: 0", lines);
            Assert.Empty(Directory.GetFiles(pribenias, "*", SearchOption.AllDirectories));
        }
    }
}
