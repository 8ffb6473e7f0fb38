/*
 * Starts real servers on loopback and talks to them with HttpClient, ClientWebSocket or a raw
 * TcpClient. Each handler gets an HttpTransaction and answers through its Response, either at once
 * with Respond or through callbacks. BeginResponse pulls body buffers one at a time, and
 * WebSocketUpgrade passes read, write and close messages that the handler must Complete. Waits use
 * ten-second timeouts, so a stuck server fails the test instead of hanging it.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using Zalsabex.Audio.AirPlay;
using Zalsabex.Http;
using HttpStatusCode = Zalsabex.Http.HttpStatusCode;
using WebSocketMessageType = System.Net.WebSockets.WebSocketMessageType;

namespace Zalsabex.Tests.Http
{
    // The HTTP server stack over loopback: the DACP control server as AirPlay runs it, a streamed
    // response, a WebSocket, and how requests are framed on a kept-alive connection.
    public class HttpServerTests
    {
        /// <summary>
        /// DACPServer takes a registry; this one ignores both calls, as nothing here checks
        /// registration.
        /// </summary>
        sealed class Registry : IDacpRegistry
        {
            public void AddDACPServer(DACPServer server) { }
            public void RemoveDACPServer(DACPServer server) { }
        }

        /// <summary>
        /// Port 0 lets the system pick a free port, read back through BoundPort. The handler is
        /// attached before Start, so no request can arrive without it.
        /// </summary>
        static HttpServer StartServer(Action<HttpTransaction> handler)
        {
            var server = new HttpServer(0, 100, IPAddress.Loopback);
            server.HandleRequest += handler;
            server.Start();
            return server;
        }

        [Fact]
        public async Task DacpServerAnswersControlRequests()
        {
            using var dacp = new DACPServer(new Registry());
            var control = new TaskCompletionSource<(string, double)>();
            // TrySetResult keeps a second Control event from throwing on an already completed
            // task.
            dacp.Control += (s, command, value) => control.TrySetResult((command, value));
            dacp.Start();

            using var client = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:" + dacp.BoundPort) };

            // The volume property is reported as a setvolume command carrying its value, and the
            // request is answered with 204 No Content.
            var res = await client.GetAsync("/ctrl-int/1/setproperty?dmcp.device-volume=-15.25");
            Assert.Equal(System.Net.HttpStatusCode.NoContent, res.StatusCode);
            Assert.Equal(("setvolume", -15.25), await control.Task.WaitAsync(TimeSpan.FromSeconds(10)));

            // A path the DACP server does not serve is answered with 404.
            res = await client.GetAsync("/other");
            Assert.Equal(System.Net.HttpStatusCode.NotFound, res.StatusCode);
        }

        [Fact]
        public async Task BeginResponseStreamsBuffersUntilTheLast()
        {
            var done = new TaskCompletionSource<bool>();
            using var server = StartServer(tx =>
            {
                // n belongs to this transaction, so each request counts its own buffers from 1.
                int n = 0;
                tx.Response.BeginResponse(HttpStatusCode.OK, buf =>
                {
                    n++;
                    buf.Buffer = Encoding.ASCII.GetBytes("part" + n + ";");
                    buf.Offset = 0;
                    buf.Count = buf.Buffer.Length;
                    // The third buffer is marked last; that ends the body and then runs the
                    // completion callback passed next.
                    buf.IsLastBuffer = n == 3;
                    buf.Complete();
                }, () => done.TrySetResult(true));
            });

            using var client = new HttpClient();
            var body = await client.GetStringAsync("http://127.0.0.1:" + server.BoundPort + "/stream");

            Assert.Equal("part1;part2;part3;", body);
            Assert.True(await done.Task.WaitAsync(TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public async Task WebSocketEchoesAMessage()
        {
            using var server = StartServer(tx =>
            {
                // Write slots and read messages arrive in no fixed order; the echo goes out once
                // both are present.
                WebSocketMessage slot = null;
                string pending = null;
                object gate = new object();

                // Called under gate from both callbacks, so whichever of slot and pending arrives
                // second sends the reply.
                void Send()
                {
                    if (slot != null && pending != null)
                    {
                        var s = slot;
                        s.Text = pending;
                        // Both are cleared before Complete. If Complete hands over a new slot
                        // straight away (the lock is reentrant), that slot is stored rather than
                        // overwritten or answered with a stale reply.
                        slot = null;
                        pending = null;
                        s.Complete();
                    }
                }

                // read.Complete accepts the next message, and close.Complete answers the client's
                // close so CloseAsync sees NormalClosure.
                tx.Response.WebSocketUpgrade(
                    read => { lock (gate) { pending = "echo: " + read.Text; Send(); } read.Complete(); },
                    write => { lock (gate) { slot = write; Send(); } },
                    close => close.Complete(),
                    null, null);
            });

            using var ws = new ClientWebSocket();
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10));
            await ws.ConnectAsync(new Uri("ws://127.0.0.1:" + server.BoundPort + "/api"), cts.Token);

            await ws.SendAsync(Encoding.UTF8.GetBytes("hello"), WebSocketMessageType.Text, true, cts.Token);

            var buffer = new byte[256];
            var got = await ws.ReceiveAsync(buffer, cts.Token);
            Assert.Equal(WebSocketMessageType.Text, got.MessageType);
            Assert.True(got.EndOfMessage);
            Assert.Equal("echo: hello", Encoding.UTF8.GetString(buffer, 0, got.Count));

            await ws.CloseAsync(WebSocketCloseStatus.NormalClosure, "bye", cts.Token);
            Assert.Equal(WebSocketCloseStatus.NormalClosure, ws.CloseStatus);
        }

        [Fact]
        public async Task WebSocketAnswersOneOfTheOfferedProtocols()
        {
            using var server = StartServer(tx => tx.Response.WebSocketUpgrade(read => read.Complete(), write => { }, close => close.Complete(), null, null));

            using var ws = new ClientWebSocket();
            ws.Options.AddSubProtocol("chat");
            ws.Options.AddSubProtocol("json");
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10));
            await ws.ConnectAsync(new Uri("ws://127.0.0.1:" + server.BoundPort + "/api"), cts.Token);

            // The server answers with the first subprotocol the client offered.
            Assert.Equal("chat", ws.SubProtocol);
            await ws.CloseAsync(WebSocketCloseStatus.NormalClosure, "bye", cts.Token);
        }

        // Three requests on one connection: a chunked body the handler reads (with a chunk
        // extension and a trailer), a Content-Length body the handler never reads (the server
        // must skip it to find the next request), then a request that closes the connection.
        // Repeated headers arrive joined; names compare without regard to case.
        [Fact]
        public async Task KeptAliveConnectionFramesBodiesAndHeaders()
        {
            using var server = StartServer(tx =>
            {
                if (tx.Request.Path == "/chunked")
                {
                    var body = new MemoryStream();
                    // Each buffer of the decoded chunked body arrives here in order and is
                    // appended.
                    tx.Request.BeginStreamingRequestBody(buf =>
                    {
                        body.Write(buf.Buffer, buf.Offset, buf.Count);
                        // The flag is read before Complete, so the check does not touch the buffer
                        // after it is completed.
                        bool last = buf.IsLastBuffer;
                        buf.Complete();
                        if (last)
                        {
                            // The lower-case name finds both X-Dup and x-dup, whose values come
                            // back joined as "1, 2".
                            tx.Request.Headers.TryGetValue("x-dup", out var dup);
                            tx.Response.Respond(HttpStatusCode.OK, Encoding.ASCII.GetString(body.ToArray()) + "|" + dup);
                        }
                    });
                }
                else
                    tx.Response.Respond(HttpStatusCode.OK, tx.Request.Path + "?" + tx.Request.QueryData["q"]);
            });

            using var tcp = new TcpClient();
            await tcp.ConnectAsync(IPAddress.Loopback, server.BoundPort);
            var stream = tcp.GetStream();
            // Chunk sizes are hex: 5 covers "hello" and 6 covers " world". ";ext=1" is a chunk
            // extension, and 0 ends the body before the trailer. Content-Length 11 covers exactly
            // "not a start", so the server must skip 11 bytes to reach the GET.
            var requests =
                "POST /chunked HTTP/1.1\r\nHost: a\r\nTransfer-Encoding: chunked\r\nX-Dup: 1\r\nx-dup: 2\r\n\r\n" +
                "5;ext=1\r\nhello\r\n6\r\n world\r\n0\r\nTrailer: t\r\n\r\n" +
                "POST /ignored HTTP/1.1\r\nHost: a\r\nContent-Length: 11\r\n\r\nnot a start" +
                "GET /last?q=a%20b HTTP/1.1\r\nHost: a\r\nConnection: close\r\n\r\n";
            var bytes = Encoding.ASCII.GetBytes(requests);
            await stream.WriteAsync(bytes, 0, bytes.Length);

            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10));
            var all = new MemoryStream();
            // Reads until the server closes the connection, which the Connection: close request
            // asks for; the token bounds the wait.
            await stream.CopyToAsync(all, cts.Token);
            var text = Encoding.ASCII.GetString(all.ToArray());

            // Splitting on the status-line prefix works because no body contains "HTTP/1.1 ".
            var responses = text.Split("HTTP/1.1 ", StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(3, responses.Length);
            Assert.StartsWith("200 OK\r\n", responses[0]);
            Assert.EndsWith("\r\n\r\nhello world|1, 2", responses[0]);
            // The unread body was skipped, and the missing q value adds nothing after the '?'.
            Assert.EndsWith("\r\n\r\n/ignored?", responses[1]);
            Assert.Contains("Connection: close\r\n", responses[2]);
            // The %20 in the query comes back decoded as a space.
            Assert.EndsWith("\r\n\r\n/last?a b", responses[2]);
        }
    }
}
