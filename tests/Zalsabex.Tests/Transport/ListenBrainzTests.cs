/*
 * Points the ListenBrainz client at a loopback listener that answers one request, then checks what
 * the client sent and how it read the reply. The submit test inspects the request path, the token
 * header and the JSON body, and reads back the rate-limit headers. The validate test sends a bad
 * token and expects Unauthorized through the callback. RootUrl is static and set by each test, so
 * the tests share one collection and xUnit does not run them in parallel.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Base;
using Xunit;
using Zalsabex.ListenBrainz;

namespace Zalsabex.Tests.Transport
{
    [Collection("ListenBrainz")]
    public class ListenBrainzTests
    {
        /// <summary>
        /// Answers one request on loopback with the given body and headers, and keeps what was sent.
        /// </summary>
        sealed class OneReply : IDisposable
        {
            readonly HttpListener _listener = new HttpListener();
            public string BaseUrl { get; }
            public string Path, Authorization, Body;

            public OneReply(int status, string reply, params (string, string)[] headers)
            {
                // Binding to port 0 lets the system pick a free port. The probe is stopped at once
                // so the HttpListener can take that port.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                // The base URL ends in "/1/", and the client appends endpoint names to it, which
                // gives paths such as "/1/submit-listens".
                BaseUrl = $"http://127.0.0.1:{port}/1/";
                _listener.Prefixes.Add(BaseUrl);
                _listener.Start();
                // Only one request is handled, in the background. Path, Authorization and Body are
                // stored before the response is written, so they are set by the time the client
                // has its reply.
                _ = Task.Run(async () =>
                {
                    var cx = await _listener.GetContextAsync();
                    Path = cx.Request.RawUrl;
                    Authorization = cx.Request.Headers["Authorization"];
                    // The request body is read to its end before any reply is sent.
                    Body = new StreamReader(cx.Request.InputStream).ReadToEnd();
                    foreach (var (k, v) in headers) cx.Response.AddHeader(k, v);
                    cx.Response.StatusCode = status;
                    var bytes = Encoding.UTF8.GetBytes(reply);
                    await cx.Response.OutputStream.WriteAsync(bytes);
                    cx.Response.Close();
                });
            }

            public void Dispose() => _listener.Close();
        }

        [Fact]
        public async Task SubmitSingle_PostsTheListenWithTheTokenAndKeepsTheRateLimit()
        {
            using var server = new OneReply(200, "{\"status\":\"ok\"}", ("X-RateLimit-Remaining", "3"), ("X-RateLimit-Reset-In", "7"));
            WebServices.RootUrl = server.BaseUrl;

            // The duration of 200 is in seconds, and the body is expected to carry it as 200000
            // milliseconds.
            var result = await new WebServices("tok").SubmitSingle(1700000000, "Artist", "Title", "Album", 200, "rec-1");

            Assert.True(result.Success);
            Assert.Equal(3, result.RateLimit.Remaining);
            Assert.Equal(7, result.RateLimit.ResetInSeconds);
            // No X-RateLimit-Limit header was sent, so Limit stays null, while the other two
            // headers are parsed as numbers.
            Assert.Null(result.RateLimit.Limit);
            Assert.Equal("/1/submit-listens", server.Path);
            Assert.Equal("Token tok", server.Authorization);
            using var doc = JsonDocument.Parse(server.Body);
            Assert.Equal("single", doc.RootElement.GetProperty("listen_type").GetString());
            var listen = doc.RootElement.GetProperty("payload")[0];
            Assert.Equal(1700000000, listen.GetProperty("listened_at").GetInt64());
            var meta = listen.GetProperty("track_metadata");
            Assert.Equal("Artist", meta.GetProperty("artist_name").GetString());
            Assert.Equal("Album", meta.GetProperty("release_name").GetString());
            Assert.Equal(200000, meta.GetProperty("additional_info").GetProperty("duration_ms").GetInt32());
            Assert.Equal("rec-1", meta.GetProperty("additional_info").GetProperty("recording_mbid").GetString());
        }

        [Fact]
        public async Task ValidateToken_InvalidTokenIsUnauthorized()
        {
            using var server = new OneReply(401, "{\"code\":401,\"valid\":false,\"message\":\"Invalid token\"}");
            WebServices.RootUrl = server.BaseUrl;

            // ValidateToken answers through a callback. The TaskCompletionSource turns that
            // callback into a task, and WaitAsync makes a lost callback fail after 10 s instead of
            // hanging.
            var done = new TaskCompletionSource<Result<UserInfo>>();
            // Here the token is passed to the call, not to the constructor.
            new WebServices().ValidateToken("bad", r => done.TrySetResult(r));
            var result = await done.Task.WaitAsync(TimeSpan.FromSeconds(10));

            Assert.False(result.IsSuccess);
            // The reply's 401 status comes back as Status.Unauthorized.
            Assert.Equal(Status.Unauthorized, result.Status);
            Assert.Equal("/1/validate-token", server.Path);
            Assert.Equal("Token bad", server.Authorization);
        }
    }
}
