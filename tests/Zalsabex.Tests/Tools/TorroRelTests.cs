/*
 * Runs the torrorel program with XDG_DATA_HOME pointed at a temporary folder that holds four empty
 * program files. From its output the test checks that it creates inbound and outbound TCP and UDP
 * rules for each program, sixteen in all, and reports no bad path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Zalsabex.Tests.Tools
{
    public sealed class TorroRelTests : IDisposable
    {
        readonly string _dir = Path.Combine(Path.GetTempPath(), "torrorel-" + Guid.NewGuid().ToString("N"));

        public TorroRelTests() => Directory.CreateDirectory(_dir);

        public void Dispose() => Directory.Delete(_dir, true);

        [Fact]
        public void Run_WithTheListedProgramsPresent_CreatesFourRulesForEach()
        {
            // The programs lie in the user's local app-data folder ($XDG_DATA_HOME here), under
            // Windows paths, which File.Exists here takes as one file name in that folder's parent.
            var appData = Path.Combine(_dir, "AppData");
            Directory.CreateDirectory(appData);
            // The files are left empty, since the test expects only their presence to matter.
            var programs = new[] { @"velnenia\application\teldevel.exe", @"velnenia\application\raatserver.exe", @"zalsabex\application\zalsabex.exe", @"zalsabex\application\raatserver.exe" }
                .Select(p => appData + @"\" + p).ToArray();
            foreach (var program in programs)
                File.WriteAllBytes(program, Array.Empty<byte>());

            // The variable is set only for the child process, and the test's own environment is
            // left unchanged.
            var (exit, output, _) = ProgramRun.Run("torrorel", _dir, new Dictionary<string, string> { ["XDG_DATA_HOME"] = appData });

            Assert.Equal(0, exit);
            Assert.DoesNotContain("bad exe path", output);
            // Only lines starting with "Creating " are counted: 4 programs times 4 rules gives 16.
            var created = output.Split('\n', StringSplitOptions.RemoveEmptyEntries).Where(l => l.StartsWith("Creating ")).ToList();
            Assert.Equal(16, created.Count);
            foreach (var program in programs)
            {
                var rules = created.Where(l => l.EndsWith(" rule for " + program)).ToList();
                // In "Creating Inbound TCP rule for <path>", words 1 and 2 are the direction and
                // the protocol, and they must come in exactly this order for each program.
                Assert.Equal(new[] { "Inbound TCP", "Outbound TCP", "Inbound UDP", "Outbound UDP" }, rules.Select(l => l.Split(' ')[1] + " " + l.Split(' ')[2]));
            }
        }
    }
}
