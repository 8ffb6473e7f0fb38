/*
 * Starts the RAATServer executable from the test output folder twice on one refcount port to check
 * how long it lives. Separately, it checks that the broker's RAAT clock source survives a
 * malformed datagram. Start gives each process the test's data root through environment variables
 * and drains its output. Connect retries until the server accepts, and FreePort picks the port.
 * The lifetime test must hold a connection before starting the second instance, because that
 * instance is expected to find the port already taken.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Zalsabex.Broker.Transport;
using Xunit;

namespace Zalsabex.Tests.Process
{
    /// <summary>
    /// The RAATServer program (build/RAATServer, beside the tests through the project reference)
    /// as the server's runner uses it: it keeps running while a client holds its loopback port,
    /// a second one exits because the port is taken, and it exits by itself once no connection
    /// is left.
    /// </summary>
    public class RaatServerProgramTests
    {
        /// <summary>
        /// Binding port 0 lets the system pick a free loopback port. Stopping the listener releases
        /// the port so the server can bind it.
        /// </summary>
        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        static System.Diagnostics.Process Start(string args, string dataroot)
        {
            var si = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "RAATServer"), args) {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // Both variables point into the per-test folder, so the server's data lands there and
            // is deleted afterwards.
            si.Environment["ZALSABEX_DATAROOT"] = dataroot;
            si.Environment["XDG_DATA_HOME"] = Path.Combine(dataroot, "data");
            var p = System.Diagnostics.Process.Start(si);
            // Empty handlers with asynchronous reads drain both pipes, so the child never blocks
            // on a full output buffer.
            p.OutputDataReceived += (_, _) => { };
            p.ErrorDataReceived += (_, _) => { };
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            return p;
        }

        static TcpClient Connect(int port, System.Diagnostics.Process p)
        {
            var until = DateTime.UtcNow.AddSeconds(20);
            while (true)
            {
                // Retries every 200 ms while the server starts up. Once 20 seconds pass or the
                // process exits, the filter no longer matches and the SocketException propagates.
                try { return new TcpClient("127.0.0.1", port); }
                catch (SocketException) when (DateTime.UtcNow < until && !p.HasExited) { Thread.Sleep(200); }
            }
        }

        [Fact]
        public void RunsWhileHeld_SecondExitsOnThePort_ExitsWhenLetGo()
        {
            int port = FreePort();
            string dataroot = Path.Combine(Path.GetTempPath(), "raattest" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dataroot, "data"));
            // Both instances get the same app name and refcount port, so the second one finds the
            // port held by the first.
            string args = "-app=raattest -refcountport=" + port;
            System.Diagnostics.Process first = null, second = null;
            try
            {
                first = Start(args, dataroot);
                using (var held = Connect(port, first))
                {
                    second = Start(args, dataroot);
                    // The second instance is expected to exit with code 0, so a taken port counts
                    // as a normal exit and not an error.
                    Assert.True(second.WaitForExit(20000), "the second RAATServer kept running");
                    Assert.Equal(0, second.ExitCode);
                    Assert.False(first.HasExited);
                }
                // Closing the only held connection leaves the first instance with no connections,
                // so it must exit on its own within 15 seconds.
                Assert.True(first.WaitForExit(15000), "RAATServer kept running with no connection left");
            }
            finally
            {
                foreach (var p in new[] { first, second })
                {
                    // Kill can throw InvalidOperationException if the process exits between the
                    // check and the call; that case is ignored.
                    try { if (p != null && !p.HasExited) p.Kill(); } catch (InvalidOperationException) { }
                    p?.Dispose();
                }
                try { Directory.Delete(dataroot, true); } catch (IOException) { }
            }
        }

        /// <summary>
        /// The broker's RAAT clock source keeps listening after a datagram too short to be a
        /// reply, so a later sync with a device that answers every query succeeds.
        /// </summary>
        [Fact]
        public async Task ClockSource_SyncsAfterAShortDatagram()
        {
            using var clock = new RaatClockSource();
            using var device = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            // Three bytes are too few to be a reply. The 200 ms delay gives the clock source time
            // to receive and drop the datagram before the sync starts.
            device.Send(new byte[] { 1, 2, 3 }, 3, new IPEndPoint(IPAddress.Loopback, clock.LocalPort));
            await Task.Delay(200);
            using var stop = new CancellationTokenSource();
            _ = Task.Run(async () =>
            {
                while (!stop.IsCancellationRequested)
                {
                    var query = await device.ReceiveAsync(stop.Token);
                    // The fake device answers every query with 28 bytes: the reply tag in bytes 0
                    // to 7, the query's bytes 8 to 11 copied to the same offset, and zeros for the
                    // rest.
                    var reply = new byte[28];
                    Encoding.ASCII.GetBytes("RAATCLKR").CopyTo(reply, 0);
                    Array.Copy(query.Buffer, 8, reply, 8, 4);
                    await device.SendAsync(reply, reply.Length, query.RemoteEndPoint);
                }
            });

            var synced = new TaskCompletionSource<ClockSyncResult>();
            clock.Sync((IPEndPoint)device.Client.LocalEndPoint, r => synced.TrySetResult(r));
            // WaitAsync bounds the wait at 10 seconds, so a clock source that stopped listening
            // fails the test instead of hanging it.
            var result = await synced.Task.WaitAsync(TimeSpan.FromSeconds(10));
            stop.Cancel();
            Assert.True(result.IsSuccess);
        }
    }
}
