using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace Zalsabex.Tests.Platform
{
    using Process = System.Diagnostics.Process;

    /// <summary>
    /// The built server program (build/TeldeVel) started as its users start it, on this machine,
    /// with its data in a temporary folder and an app-name modifier of its own.
    /// </summary>
    // Servers that the programs start answer SOOD on its fixed port, so these run one at a time.
    [Collection("SOOD port")]
    public class ServerProgramTests
    {
        static Process Start(string root, string modifier)
        {
            var psi = new ProcessStartInfo(ServerProcess.ServerExe()) { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
            psi.ArgumentList.Add("-app=" + modifier);
            psi.Environment["XDG_DATA_HOME"] = Path.Combine(root, "data");
            psi.Environment["ZALSABEX_DATAROOT"] = root;
            psi.Environment["NO_COLOR"] = "1";
            return Process.Start(psi);
        }

        [Fact]
        public async Task Server_OpensItsPort_AnswersThePing_AndHoldsItsLock()
        {
            string root = Path.Combine(Path.GetTempPath(), "teldevel-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "data"));
            string modifier = "t" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var port = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);
            var server = Start(root, modifier);
            try
            {
                server.OutputDataReceived += (_, e) =>
                {
                    var m = e.Data == null ? null : Regex.Match(e.Data, @"http listening on port (\d+)");
                    if (m != null && m.Success)
                        port.TrySetResult(int.Parse(m.Groups[1].Value));
                };
                server.ErrorDataReceived += (_, _) => { };
                server.BeginOutputReadLine();
                server.BeginErrorReadLine();
                int http = await port.Task.WaitAsync(TimeSpan.FromSeconds(40));

                // A path no part of the server owns.
                using (var client = new HttpClient())
                {
                    var response = await client.GetAsync($"http://127.0.0.1:{http}/nobody-owns-this");
                    Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);

                }

                // The goer's ping, answered on the goer's channel.
                var answered = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
                using (IPC.CreateServer("ZalsabexGoer-" + modifier, m => answered.TrySetResult(m)))
                {
                    // The server opens its HTTP port before its ping channel, so the ping may
                    // find no channel yet.
                    var until = DateTime.UtcNow.AddSeconds(20);
                    while (!IPC.SendMessage("VelneNia-" + modifier, "GOER-PING#7"))
                    {
                        Assert.True(DateTime.UtcNow < until);
                        await Task.Delay(200);
                    }
                    Assert.Equal("OK#7", await answered.Task.WaitAsync(TimeSpan.FromSeconds(10)));
                }

                // A second start of the same copy exits on the app lock.
                using (var second = Start(root, modifier))
                {
                    second.StandardOutput.ReadToEndAsync();
                    second.StandardError.ReadToEndAsync();
                    Assert.True(second.WaitForExit(30000));
                    Assert.NotEqual(0, second.ExitCode);
                }
                Assert.False(server.HasExited);
            }
            finally
            {
                try { Process.GetProcessById(server.Id).Kill(true); } catch { }
                server.WaitForExit(10000);
                server.Dispose();
                try { Directory.Delete(root, true); } catch { }
            }
        }
    }
}
