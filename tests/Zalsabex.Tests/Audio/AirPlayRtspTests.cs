/*
 * Checks that RTSPClientV1 can connect again after a request failed because its receiver hung up.
 * The test listens on a loopback port, accepts the connection and drops it, so an OPTIONS request
 * fails. It then connects again, reads the next request's header up to its blank line and answers
 * 200 OK. The client's callbacks are turned into tasks, and every wait is bounded by Within.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Base;
using Xunit;
using Zalsabex.Audio.AirPlay.Legacy;

namespace Zalsabex.Tests.Audio
{
    // The legacy AirPlay RTSP connection against a receiver on loopback played by the test.
    public class AirPlayRtspTests
    {
        static async Task<T> Within<T>(Task<T> task)
        {
            // Whichever task finishes first wins the race; the last await returns the task's value
            // or rethrows its exception.
            var done = await Task.WhenAny(task, Task.Delay(TimeSpan.FromSeconds(10)));
            Assert.True(done == task, "the RTSP exchange did not finish in time");
            return await task;
        }

        static Task<Result> Connect(RTSPClientV1 client)
        {
            // Continuations run asynchronously, so test code does not resume on the thread that
            // raised the client's callback; TrySetResult ignores any second callback.
            var done = new TaskCompletionSource<Result>(TaskCreationOptions.RunContinuationsAsynchronously);
            client.Connect(r => done.TrySetResult(r));
            return done.Task;
        }

        static Task<Result<RTSPResponse>> Options(RTSPClientV1 client)
        {
            var done = new TaskCompletionSource<Result<RTSPResponse>>(TaskCreationOptions.RunContinuationsAsynchronously);
            client.Request(new RTSPRequest("OPTIONS", "*"), r => done.TrySetResult(r));
            return done.Task;
        }

        [Fact]
        public async Task AfterARequestFails_ConnectOpensANewConnection()
        {
            // Port 0 lets the system choose a free port, which is read back through LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var client = new RTSPClientV1((IPEndPoint)listener.LocalEndpoint);
            try
            {
                // The first receiver hangs up at once, so the request fails.
                Assert.True((await Within(Connect(client))).IsSuccess);
                (await Within(listener.AcceptTcpClientAsync())).Dispose();
                Assert.False((await Within(Options(client))).IsSuccess);

                // Connecting again reaches the receiver anew, which answers the next request.
                Assert.True((await Within(Connect(client))).IsSuccess);
                using var conn = await Within(listener.AcceptTcpClientAsync());
                var answered = Options(client);
                var s = conn.GetStream();
                var head = new StringBuilder();
                // The request is read one byte at a time until the empty line that ends an RTSP
                // header; its content is not checked.
                while (!head.ToString().EndsWith("\r\n\r\n"))
                    head.Append((char)s.ReadByte());
                var reply = Encoding.ASCII.GetBytes("RTSP/1.0 200 OK\r\nCSeq: 2\r\n\r\n");
                s.Write(reply, 0, reply.Length);
                var response = await Within(answered);
                Assert.True(response.IsSuccess);
                Assert.Equal(200, response.Value.Status);
            }
            finally
            {
                client.Dispose();
                listener.Stop();
            }
        }
    }
}
