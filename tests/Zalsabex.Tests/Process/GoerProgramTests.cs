using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Zalsabex.Tests.Process
{
    /// <summary>
    /// The VelneNia goer (build/VelneNia, beside the tests with the server through the project
    /// reference) as its users start it: it starts TeldeVel.exe beside itself, its pings are
    /// answered, it starts the server again when the server is killed, and QUIT sent to its IPC
    /// name ends it.
    /// </summary>
    // Servers that the programs start answer SOOD on its fixed port, so these run one at a time.
    [Collection("SOOD port")]
    public class GoerProgramTests
    {
        /// <summary>The processes whose parent is the given one and whose name is the given one.</summary>
        static List<int> Children(int parent, string name)
        {
            var found = new List<int>();
            foreach (var dir in Directory.GetDirectories("/proc"))
            {
                if (!int.TryParse(Path.GetFileName(dir), out int pid))
                    continue;
                try
                {
                    string stat = File.ReadAllText(Path.Combine(dir, "stat"));
                    int open = stat.IndexOf('('), close = stat.LastIndexOf(')');
                    string[] rest = stat.Substring(close + 2).Split(' ');
                    if (stat.Substring(open + 1, close - open - 1) == name && rest[0] != "Z" && int.Parse(rest[1]) == parent)
                        found.Add(pid);
                }
                catch (IOException) { }
            }
            return found;
        }

        static int WaitForChild(int goer, int notThis, int seconds)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            while (DateTime.UtcNow < until)
            {
                int pid = Children(goer, "TeldeVel.exe").FirstOrDefault(p => p != notThis);
                if (pid != 0)
                    return pid;
                Thread.Sleep(200);
            }
            return 0;
        }

        static bool WaitFor(Func<bool> done, int seconds)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            while (!done())
            {
                if (DateTime.UtcNow > until)
                    return false;
                Thread.Sleep(200);
            }
            return true;
        }

        [Fact]
        public void StartsTheServer_AnswersPings_RestartsAKilledServer_QuitEndsIt()
        {
            string modifier = "goertest" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string dataroot = Path.Combine(Path.GetTempPath(), modifier);
            Directory.CreateDirectory(Path.Combine(dataroot, "data"));
            var log = new ConcurrentQueue<string>();
            var si = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "VelneNia"), "-app=" + modifier + " -noraatserver") {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            si.Environment["ZALSABEX_DATAROOT"] = dataroot;
            si.Environment["XDG_DATA_HOME"] = Path.Combine(dataroot, "data");
            si.Environment["NO_COLOR"] = "1";
            var goer = System.Diagnostics.Process.Start(si);
            goer.OutputDataReceived += (_, e) => { if (e.Data != null) log.Enqueue(e.Data); };
            goer.ErrorDataReceived += (_, e) => { if (e.Data != null) log.Enqueue(e.Data); };
            goer.BeginOutputReadLine();
            goer.BeginErrorReadLine();
            int first = 0, second = 0;
            try
            {
                first = WaitForChild(goer.Id, 0, 15);
                Assert.NotEqual(0, first);
                // The goer logs each missed ping and the first answer after misses; other answers
                // pass silently. So: two pings' time with no miss, or a recovery after misses.
                var started = DateTime.UtcNow;
                Assert.True(WaitFor(() => log.Any(l => l.Contains("watchdog recovered"))
                    || (DateTime.UtcNow - started > TimeSpan.FromSeconds(12) && !log.Any(l => l.Contains("watchdog ping miss"))), 40),
                    string.Join("\n", log.Where(l => l.Contains("ZalsabexGoer"))));
                Assert.DoesNotContain(log, l => l.Contains("killing child"));

                System.Diagnostics.Process.GetProcessById(first).Kill();
                second = WaitForChild(goer.Id, first, 15);
                Assert.NotEqual(0, second);
                Assert.Contains(log, l => l.Contains("child exited code=137"));

                Assert.True(IPC.SendMessage("ZalsabexGoer-" + modifier, "QUIT"));
                Assert.True(goer.WaitForExit(15000), "the goer kept running after QUIT");
                Assert.True(WaitFor(() => Children(goer.Id, "TeldeVel.exe").Count == 0 && !Directory.Exists("/proc/" + second), 10));
            }
            finally
            {
                foreach (int pid in new[] { second, first, goer.HasExited ? 0 : goer.Id })
                {
                    try { if (pid != 0) System.Diagnostics.Process.GetProcessById(pid).Kill(); }
                    catch (ArgumentException) { }
                    catch (InvalidOperationException) { }
                }
                goer.Dispose();
                try { Directory.Delete(dataroot, true); } catch (IOException) { }
            }
        }
    }
}
