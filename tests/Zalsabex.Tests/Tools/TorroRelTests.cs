using System;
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
            // The programs' paths are Windows paths, which File.Exists here takes as one file name
            // relative to the working directory: the programs are made there under those names.
            var programs = new[] { @"velnenia\application\teldevel.exe", @"velnenia\application\raatserver.exe", @"zalsabex\application\zalsabex.exe", @"zalsabex\application\raatserver.exe" }
                .Select(p => @"C:\Users\" + Environment.UserName + @"\AppData\Local\" + p).ToArray();
            foreach (var program in programs)
                File.WriteAllBytes(Path.Combine(_dir, program), Array.Empty<byte>());

            var (exit, output, _) = ProgramRun.Run("torrorel", _dir);

            Assert.Equal(0, exit);
            Assert.DoesNotContain("bad exe path", output);
            var created = output.Split('\n', StringSplitOptions.RemoveEmptyEntries).Where(l => l.StartsWith("Creating ")).ToList();
            Assert.Equal(16, created.Count);
            foreach (var program in programs)
            {
                var rules = created.Where(l => l.EndsWith(" rule for " + program)).ToList();
                Assert.Equal(new[] { "Inbound TCP", "Outbound TCP", "Inbound UDP", "Outbound UDP" }, rules.Select(l => l.Split(' ')[1] + " " + l.Split(' ')[2]));
            }
        }
    }
}
