/*
 * Tests client proxies against LoopbackService, a local HttpListener that records the last request
 * it got and answers with one fixed reply or a per-path one. Each proxy test points the proxy's
 * static OverrideBaseUrl (or the EasyHttp URL rewriters) at the loopback, makes one call, checks
 * the parsed result and then what was sent. Its finally block puts the static setting back so
 * later tests get the default. Because these settings are shared static state, the tests sit in
 * the "ServiceProxies" collection, and xUnit runs a collection's tests one at a time. The last
 * test parses show JSON directly, with no server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using MessagePack;
using Xunit;

namespace Zalsabex.Tests.Proxies
{
    /// <summary>
    /// A loopback HTTP server that answers every request with one canned reply (or each path with
    /// its own, any other 404) and keeps what the proxy sent.
    /// </summary>
    sealed class LoopbackService : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        readonly int _status;
        readonly string _contenttype;
        readonly byte[] _reply;
        /// <summary>
        /// Null when the single-reply constructor is used. When it is set, a request whose RawUrl
        /// (path plus query) is a key gets 200 with that entry's content type and bytes. Any other
        /// request gets the 404 and empty body that the chained constructor stored.
        /// </summary>
        readonly IReadOnlyDictionary<string, (string contenttype, byte[] reply)> _paths;

        public string BaseUrl { get; }
        /// <summary>
        /// Each recorded property holds only the latest request and stays null until one arrives.
        /// They are set before the reply is written, so they are filled in by the time the client
        /// has its answer.
        /// </summary>
        public string Method { get; private set; }
        public string PathAndQuery { get; private set; }
        public string ContentType { get; private set; }
        public string Accept { get; private set; }
        public byte[] Body { get; private set; }

        public LoopbackService(int status, string contenttype, byte[] reply)
        {
            _status = status;
            _contenttype = contenttype;
            _reply = reply;
            // Binding to port 0 lets the OS pick a free port, which is read and then released so
            // HttpListener can claim it for BaseUrl.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUrl = $"http://127.0.0.1:{port}/";
            _listener.Prefixes.Add(BaseUrl);
            // The listener is started before Serve runs, so the loop's IsListening check is
            // already true; Serve is not awaited and runs for the object's whole life.
            _listener.Start();
            _ = Task.Run(Serve);
        }

        public LoopbackService(IReadOnlyDictionary<string, (string contenttype, byte[] reply)> paths) : this(404, null, Array.Empty<byte>())
        {
            _paths = paths;
        }

        async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext cx;
                // When Dispose closes the listener, the pending GetContextAsync throws and the
                // loop returns, which is how Serve ends.
                try { cx = await _listener.GetContextAsync(); } catch { return; }
                Method = cx.Request.HttpMethod;
                PathAndQuery = cx.Request.RawUrl;
                ContentType = cx.Request.ContentType;
                Accept = cx.Request.Headers["Accept"];
                // The whole request body is copied out before the reply is written.
                using (var ms = new MemoryStream())
                {
                    cx.Request.InputStream.CopyTo(ms);
                    Body = ms.ToArray();
                }
                // The key must match exactly, query included: with a key "/a", a request for
                // "/a?x=1" finds nothing and gets the fallback 404.
                var (status, contenttype, reply) = _paths != null && _paths.TryGetValue(PathAndQuery, out var p) ? (200, p.contenttype, p.reply) : (_status, _contenttype, _reply);
                cx.Response.StatusCode = status;
                if (contenttype != null) cx.Response.ContentType = contenttype;
                // The length is set before the body is written, so the response is sent with a
                // fixed length rather than chunked.
                cx.Response.ContentLength64 = reply.Length;
                await cx.Response.OutputStream.WriteAsync(reply);
                cx.Response.Close();
            }
        }

        public void Dispose() => _listener.Close();
    }

    [Collection("ServiceProxies")]
    public class ServiceProxyTests
    {
        [Fact]
        public async Task DailyPicks_PostsMessagePackAndReadsMessagePackReply()
        {
            // The reply carries an "unknown_field" key as well, to show the proxy's reader accepts
            // keys it does not map.
            var reply = MessagePackSerializer.Serialize(new Dictionary<string, object>
            {
                ["container_type"] = "daily",
                ["boxes"] = new object[] { new Dictionary<string, object> { ["box_type"] = "album", ["album_id"] = "a1" } },
                ["processed_zalsabex_ids"] = new[] { "z1" },
                ["unknown_field"] = 7,
            });
            using var service = new LoopbackService(200, "application/msgpack", reply);
            // The base URL ends in "v", and the path checked below starts "/v1/", so the proxy
            // supplies the rest of the version segment itself.
            ServiceProxies.RecommendationService.Proxy.OverrideBaseUrl = service.BaseUrl + "v";
            try
            {
                var proxy = new ServiceProxies.RecommendationService.Proxy();
                var request = new ServiceProxies.RecommendationService.DailyPicksRequest
                {
                    ProfileId = "p1",
                    Candidates = new[] { new ServiceProxies.RecommendationService.DailyPicksCandidate { Type = "album", ZalsabexId = "z1" } },
                };
                // DateTimeOffset.DateTime drops the +2 offset and keeps 08:30 with an unspecified
                // Kind; the test only checks that a localTime parameter is present.
                var localtime = new DateTimeOffset(2024, 5, 1, 8, 30, 0, TimeSpan.FromHours(2)).DateTime;

                var result = await proxy.DailyPicksAsync(request, localtime, new[] { "tidal" });

                Assert.True(result.IsSuccess, result.ErrorText);
                Assert.Equal("daily", result.Value.ContainerType);
                Assert.Equal("a1", result.Value.Boxes.Single().AlbumId);
                Assert.Equal(new[] { "z1" }, result.Value.ProcessedZalsabexIds);

                Assert.Equal("POST", service.Method);
                Assert.StartsWith("/v1/daily-picks?profileId=p1&localTime=", service.PathAndQuery);
                Assert.Contains("&c=tidal", service.PathAndQuery);
                Assert.Equal("application/msgpack", service.ContentType);
                // The untyped MessagePack reader gives nested maps as Dictionary<object, object>
                // and arrays as object[], hence the casts when reading the first candidate.
                var sent = MessagePackSerializer.Deserialize<Dictionary<string, object>>(service.Body);
                Assert.Equal("p1", sent["profile_id"]);
                Assert.Equal("z1", ((Dictionary<object, object>)((object[])sent["candidates"])[0])["zalsabex_id"]);
            }
            finally
            {
                ServiceProxies.RecommendationService.Proxy.OverrideBaseUrl = null;
            }
        }

        [Fact]
        public async Task DiscoveryQuery_PostsJsonAndReadsJsonReply()
        {
            var reply = Encoding.UTF8.GetBytes(
                "{\"devices\":[{\"deviceId\":\"d1\",\"expiration\":\"2030-01-02T03:04:05Z\",\"domains\":[\"home\"]," +
                "\"properties\":{\"name\":\"Den\"},\"services\":[{\"serviceId\":\"s1\",\"localEndpoints\":[\"10.0.0.2:9100\"],\"publicEndpoints\":[]}]}]}");
            using var service = new LoopbackService(200, "application/json", reply);
            ServiceProxies.DiscoveryService.Proxy.OverrideBaseUrl = service.BaseUrl + "v";
            try
            {
                var proxy = new ServiceProxies.DiscoveryService.Proxy();
                var request = new ServiceProxies.DiscoveryService.QueryRequest();
                request.domains.Add("home");
                request.serviceIds.Add("s1");

                var result = await proxy.Query(request);

                Assert.True(result.IsSuccess, result.ErrorText);
                var device = result.Value.devices.Single();
                Assert.Equal("d1", device.deviceId);
                Assert.Equal("Den", device.properties["name"]);
                Assert.Equal("10.0.0.2:9100", device.services.Single().localEndpoints.Single());

                Assert.Equal("POST", service.Method);
                Assert.Equal("/v1/query", service.PathAndQuery);
                Assert.StartsWith("application/json", service.ContentType);
                // Spaces are stripped before comparing, so any whitespace the JSON writer adds
                // does not matter; the expected text itself has no spaces inside values.
                Assert.Equal("{\"domains\":[\"home\"],\"serviceIds\":[\"s1\"]}", Encoding.UTF8.GetString(service.Body).Replace(" ", ""));
            }
            finally
            {
                ServiceProxies.DiscoveryService.Proxy.OverrideBaseUrl = null;
            }
        }

        [Fact]
        public async Task LastFmRequest_PostsSignedFormAndReadsXmlReply()
        {
            // The album has two images, and the test expects the "large" one to be the one kept.
            var reply = Encoding.UTF8.GetBytes(
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><lfm status=\"ok\"><album><name>Kind of Blue</name><artist>Miles Davis</artist>" +
                "<mbid>m1</mbid><image size=\"large\">http://img/l</image><image size=\"small\">http://img/s</image><listeners>12</listeners></album></lfm>");
            using var service = new LoopbackService(200, "text/xml", reply);
            var api = new Zalsabex.LastFm.WebServices { SessionKey = "sk1" };

            var xml = await api.Request(service.BaseUrl + "2.0/", "album.getInfo", new[] { "artist", "Miles Davis", "album", "Kind of Blue" });
            var album = (Zalsabex.LastFm.Album)Zalsabex.LastFm.WebServices.ParseResponse(xml).Single();

            Assert.Equal("Kind of Blue", album.Name);
            Assert.Equal("Miles Davis", album.Artist);
            Assert.Equal("http://img/l", album.Image);
            Assert.Equal(12, album.Listeners);

            Assert.Equal("POST", service.Method);
            Assert.Equal("/2.0/", service.PathAndQuery);
            Assert.StartsWith("application/x-www-form-urlencoded", service.ContentType);
            // The body is split on '&' (a leading one trimmed first) and each pair is split on
            // '='. Each value is URL-decoded, so "Miles+Davis" or "Miles%20Davis" both come back
            // as "Miles Davis".
            var pairs = Encoding.UTF8.GetString(service.Body).TrimStart('&').Split('&')
                .Select(p => p.Split('=')).Select(p => (Name: p[0], Value: WebUtility.UrlDecode(p[1]))).ToList();
            // Pairs are sent sorted by name, with api_sig last and left out of what gets signed.
            Assert.Equal(new[] { "album", "api_key", "artist", "method", "sk", "api_sig" }, pairs.Select(p => p.Name));
            Assert.Equal("album.getInfo", pairs.Single(p => p.Name == "method").Value);
            Assert.Equal("Miles Davis", pairs.Single(p => p.Name == "artist").Value);
            Assert.Equal("sk1", pairs.Single(p => p.Name == "sk").Value);
            // The consumer secret lives in a private instance field, so it is read by reflection
            // to rebuild the signature.
            var secret = (string)typeof(Zalsabex.LastFm.WebServices).GetField("_consumerSecret", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(api);
            // The signature string is each pair's name followed by its value, in the order sent,
            // then the secret appended: "albumKind of Blueapi_key…artistMiles
            // Davismethodalbum.getInfosksk1" + secret. Its MD5 in lowercase hex must equal
            // api_sig.
            var signed = string.Concat(pairs.Where(p => p.Name != "api_sig").Select(p => p.Name + p.Value)) + secret;
            var expected = Convert.ToHexString(System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(signed))).ToLowerInvariant();
            Assert.Equal(expected, pairs.Single(p => p.Name == "api_sig").Value);
        }

        [Fact]
        public async Task FailedReply_IsReportedWithTheStatusOfItsHttpCode()
        {
            using var service = new LoopbackService(503, "text/plain", Encoding.UTF8.GetBytes("busy"));
            ServiceProxies.InternetRadioService.Proxy.OverrideBaseUrl = service.BaseUrl + "v";
            try
            {
                var proxy = new ServiceProxies.InternetRadioService.Proxy();

                var result = await proxy.Stations(genre: "jazz", count: 2);

                Assert.False(result.IsSuccess);
                // A 503 answer comes back as Status.ServiceUnavailable, not as a general error.
                Assert.Equal(global::Base.Status.ServiceUnavailable, result.Status);
                Assert.Equal("GET", service.Method);
                // The query ends with "&" after format=msgpack, so each parameter, the last one
                // included, is sent followed by "&".
                Assert.Equal("/v2/api/stations/all?genre=jazz&count=2&format=msgpack&", service.PathAndQuery);
                Assert.Equal("application/msgpack", service.Accept);
            }
            finally
            {
                ServiceProxies.InternetRadioService.Proxy.OverrideBaseUrl = null;
            }
        }

        sealed class TidalToLoopback : global::Base.EasyHttp.IUrlRewriter
        {
            readonly string _baseurl;
            public TidalToLoopback(string baseurl) { _baseurl = baseurl; }
            public bool Rewrite(string url, out string rewritten_url)
            {
                rewritten_url = url.StartsWith("https://tidal.com/", StringComparison.Ordinal) ? _baseurl + url.Substring("https://tidal.com/".Length) : null;
                return rewritten_url != null;
            }
        }

        [Fact]
        public async Task TidalUserFeed_ServerError_IsReportedAsAFailure()
        {
            using var service = new LoopbackService(500, "text/plain", Encoding.UTF8.GetBytes("down"));
            // UrlRewriters is a shared static list, so the old one is kept here and put back in
            // finally.
            var rewriters = global::Base.EasyHttp.UrlRewriters;
            global::Base.EasyHttp.UrlRewriters = new List<global::Base.EasyHttp.IUrlRewriter> { new TidalToLoopback(service.BaseUrl) };
            try
            {
                var proxy = new Zalsabex.Tidal.Proxy(new FixedUserAgent("test", "test")) { ShowUserFeedPlaylists = true };
                // GetUserFeed reports through a callback, so a TaskCompletionSource turns it into
                // a task that can be awaited with a 30-second limit.
                var reply = new TaskCompletionSource<global::Base.Result<Zalsabex.Tidal.UserFeed>>();

                proxy.GetUserFeed(result => reply.SetResult(result));
                var result = await reply.Task.WaitAsync(TimeSpan.FromSeconds(30));

                Assert.Equal(global::Base.Status.UnexpectedError, result.Status);
                Assert.StartsWith("/v2/home/feed/static?", service.PathAndQuery);
            }
            finally
            {
                global::Base.EasyHttp.UrlRewriters = rewriters;
            }
        }

        [Fact]
        public async Task EmptyCollectionName_FailsAsInvalidRequestWithoutSending()
        {
            using var service = new LoopbackService(200, "application/msgpack", MessagePackSerializer.Serialize(new Dictionary<string, object>()));
            ServiceProxies.RecommendationService.Proxy.OverrideBaseUrl = service.BaseUrl + "v";
            try
            {
                var proxy = new ServiceProxies.RecommendationService.Proxy();

                // A single empty name in the list is enough for the request to be refused.
                var result = await proxy.GetHelloAsync(new[] { "" });

                Assert.Equal(global::Base.Status.InvalidRequest, result.Status);
                // Method is still null, which shows no request reached the listener: the proxy
                // rejected the input before sending.
                Assert.Null(service.Method);
            }
            finally
            {
                ServiceProxies.RecommendationService.Proxy.OverrideBaseUrl = null;
            }
        }

        [Fact]
        public void ZenvenexShow_WithoutContainerType_Parses()
        {
            var json = global::Base.JSON.JsonDecode(
                "{\"containerID\":42,\"tracks\":[{\"trackID\":7,\"songTitle\":\"Intro\"}],\"isInSubscriptionProgram\":true}");

            var show = global::Zalsabex.Zenvenex.Show.Parse(json);

            Assert.Equal(42, show.ShowId);
            Assert.Equal(7, show.Tracks.Single().TrackId);
            Assert.Null(show.ContainerType);
        }
    }
}
