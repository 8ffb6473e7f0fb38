using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Base;
using Xunit;
using Zalsabex.Broker.Api;
using Zalsabex.JSONExtensions;
using Zalsabex.Tests.Music;
using Zalsabex.Tests.Platform;

namespace Zalsabex.Tests.Mobile
{
    /// <summary>
    /// The mobile API on the built server's HTTPS port (a free one, by the bit
    /// use_random_https_port), talked to as the mobile app talks to it: a user's server refuses it,
    /// and behind the login, the licence check and the keypair (the tests' startup hook with
    /// ZALSABEX_TEST_NOMOBILEAUTH) it answers in plain JSON for a library of tagged tracks.
    /// </summary>
    [Collection("SOOD port")]
    public class MobileApiTests : IClassFixture<MobileApiTests.MobileServer>
    {
        internal const string RandomHttpsPort = "-bit:zalsabex.broker.use_random_https_port=true";

        /// <summary>The server behind the checks with its library imported, and an HTTPS client of it.</summary>
        public sealed class MobileServer : IDisposable
        {
            readonly string _watch = Path.Combine(Path.GetTempPath(), "music-" + Guid.NewGuid().ToString("N"));
            internal readonly SearchServiceStandIn SearchService;
            internal readonly ServerProcess Server;
            internal readonly MobileClient Client;
            internal readonly string CoreId;

            public MobileServer()
            {
                string staging = _watch + "-staging";
                Directory.CreateDirectory(staging);
                TaggedFiles.Flac(Path.Combine(staging, "one.flac"), "First Light", "Ada Quill", "Small Tones", 1, albumartist: "Ada Quill");
                TaggedFiles.Flac(Path.Combine(staging, "two.flac"), "Second Wind", "Ada Quill", "Small Tones", 2, albumartist: "Ada Quill", rate: 48000);
                try
                {
                    SearchService = new SearchServiceStandIn();
                    var env = new Dictionary<string, string> { ["ZALSABEX_TEST_UNSIGNED"] = "1", ["ZALSABEX_TEST_NOMOBILEAUTH"] = "1" };
                    Server = ServerProcess.BehindLicence(_watch, env, SearchService.Argument, RandomHttpsPort);
                    CoreId = Server.WaitForLog(@"\[broker\] starting ([0-9a-f-]{36})").Groups[1].Value;
                    Client = new MobileClient(Server);
                    Server.WaitForLog(@"\[transport\] enabling transport");
                    Directory.Move(staging, _watch);
                    Server.WaitForLog(@"\[library\] imported 2 tracks");
                }
                catch
                {
                    Dispose();
                    throw;
                }
            }

            public void Dispose()
            {
                Client?.Dispose();
                Server?.Dispose();
                SearchService?.Dispose();
                try { Directory.Delete(_watch, true); } catch { }
                try { Directory.Delete(_watch + "-staging", true); } catch { }
            }
        }

        /// <summary>
        /// The mobile app's side: HTTPS to the server's port on loopback, trusting the certificate
        /// the server keeps in its data folder (and no other).
        /// </summary>
        internal sealed class MobileClient : IDisposable
        {
            readonly HttpClient _http;
            public readonly int Port;

            public MobileClient(ServerProcess server)
            {
                Port = int.Parse(server.WaitForLog(@"https listening on port (\d+)").Groups[1].Value);
                string pfx = Directory.GetFiles(server.Root, "https_certificate.pfx", SearchOption.AllDirectories).Single();
                using var kept = X509CertificateLoader.LoadPkcs12FromFile(pfx, null);
                string hash = kept.GetCertHashString();
                _http = new HttpClient(new HttpClientHandler { ServerCertificateCustomValidationCallback = (_, cert, _, _) => cert.GetCertHashString() == hash });
            }

            public HttpResponseMessage Send(HttpMethod method, string path, string json = null)
            {
                var request = new HttpRequestMessage(method, $"https://127.0.0.1:{Port}{path}");
                if (json != null)
                    request.Content = new StringContent(json, Encoding.UTF8, "application/json");
                return _http.Send(request);
            }

            /// <summary>A POST of a JSON body to the mobile API's <paramref name="route"/>.</summary>
            public HttpResponseMessage Post(string route, string json) => Send(HttpMethod.Post, "/mobile/1/api" + route, json);

            public void Dispose() => _http.Dispose();
        }

        readonly MobileServer _mobile;

        public MobileApiTests(MobileServer mobile) => _mobile = mobile;

        /// <summary>
        /// A user's server (no login) listens on HTTPS, refuses every mobile route with 503 and
        /// any other path with 404, and its extension API's discovery answer names the port.
        /// </summary>
        [Fact]
        public async Task UserServer_RefusesTheMobileApi_AndAnnouncesItsHttpsPort()
        {
            using var server = new ServerProcess(RandomHttpsPort);
            using var client = new MobileClient(server);
            Assert.Equal(HttpStatusCode.ServiceUnavailable, client.Post("/hello", "{}").StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, client.Send(HttpMethod.Get, "/mobile/2/api/hello").StatusCode);

            string brokerid = server.WaitForLog(@"\[broker\] starting ([0-9a-f-]{36})").Groups[1].Value;
            var answer = new TaskCompletionSource<Dictionary<string, string>>(TaskCreationOptions.RunContinuationsAsynchronously);
            var sood = Eldelin.SOOD.Connection.Instance;
            sood.AddUserIP(IPAddress.Loopback);
            for (int i = 0; i < 20 && !answer.Task.IsCompleted; i++)
            {
                sood.SendMessage(new Dictionary<string, string> { ["query_service_id"] = BrokerConfig.ApiDiscoveryServiceId.ToString() }, (_, reply) =>
                {
                    if (reply.TryGetValue("unique_id", out var id) && id == brokerid)
                        answer.TrySetResult(reply);
                });
                await Task.WhenAny(answer.Task, Task.Delay(500));
            }
            Assert.Equal(client.Port.ToString(), (await answer.Task.WaitAsync(TimeSpan.FromSeconds(5)))["https_port"]);
        }

        /// <summary>
        /// Behind the checks, hello takes the core's own id (200) and refuses another (401); a body
        /// that does not parse as a JSON object is 400 and a path no route has is 404.
        /// </summary>
        [Fact]
        public void Hello_TakesTheCoresId_AndBadBodiesAndPathsAreRefused()
        {
            var client = _mobile.Client;
            Assert.Equal(HttpStatusCode.OK, client.Post("/hello", $"{{\"coreId\":\"{_mobile.CoreId}\"}}").StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, client.Post("/hello", $"{{\"coreId\":\"{Guid.NewGuid()}\"}}").StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, client.Post("/hello", "{\"coreId\":").StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, client.Post("/pages/nothing", "{}").StatusCode);
        }

        /// <summary>
        /// A page's multipart/related reply as its parts: each part's fragment type
        /// (X-Torvolix-Fragment-Type), its id (X-Torvolix-Fragment-Id) and its JSON body.
        /// </summary>
        static (string Type, string Id, JDictionary Json)[] Parts(HttpResponseMessage reply)
        {
            string boundary = reply.Content.Headers.ContentType.Parameters.Single(p => p.Name == "boundary").Value;
            return reply.Content.ReadAsStringAsync().Result.Split("--" + boundary).Skip(1).SkipLast(1).Select(part =>
            {
                string head = part.Substring(0, part.IndexOf("\r\n\r\n")), body = part.Substring(head.Length + 4);
                string Header(string name) => head.Split("\r\n").FirstOrDefault(l => l.StartsWith(name + ": "))?.Substring(name.Length + 2);
                return (Header("X-Torvolix-Fragment-Type"), Header("X-Torvolix-Fragment-Id"), JSON.JsonDecode(body.TrimEnd()) as JDictionary);
            }).ToArray();
        }

        /// <summary>
        /// The search page with the body the app sends (q and its browseSettings): the library's
        /// candidates go to the search service's stand-in, and the artist's name lists the artist
        /// (its id under page.search.artists, its object.artist named) and its two tracks, each
        /// also under libraryTracks, searched again while the library's index settles after the
        /// import.
        /// </summary>
        [Fact]
        public void SearchPage_ListsTheArtist()
        {
            var until = DateTime.UtcNow.AddSeconds(30);
            while (true)
            {
                var parts = Parts(_mobile.Client.Post("/pages/search", "{\"q\":\"Ada Quill\",\"browseSettings\":{\"uiLanguage\":\"en\"}}"));
                var names = parts.Single(p => p.Type == "page.search.artists").Json.GetList<string>("artists", a => a.GetString("artistId"))
                    .Select(id => parts.Single(p => p.Type == "object.artist" && p.Id == id).Json.GetString("name")).ToArray();
                if (names.Length > 0 || DateTime.UtcNow > until)
                {
                    Assert.Equal(new[] { "Ada Quill" }, names);
                    var tracks = parts.Single(p => p.Type == "page.search.tracks").Json;
                    Assert.Equal(2, tracks.GetList("tracks", t => t.GetString("trackId")).Count);
                    Assert.Equal(tracks.GetList("tracks", t => t.GetString("trackId")), tracks.GetList("libraryTracks", t => t.GetString("trackId")));
                    return;
                }
                Thread.Sleep(500);
            }
        }

        /// <summary>
        /// The library's pages, reached as the app reaches them: the album browser lists the
        /// album's id, the album's page its two tracks and its main artist's id, and that
        /// artist's page the album among the artist's library albums. An id that is no album's
        /// answers the page's error fragment under that id.
        /// </summary>
        [Fact]
        public void AlbumAndArtistPages_ListTheLibrarysTracksAndAlbum()
        {
            var client = _mobile.Client;
            const string settings = "\"browseSettings\":{\"uiLanguage\":\"en\"}";
            var browser = Parts(client.Post("/pages/albumbrowser", $"{{\"version\":3,{settings}}}"));
            string albumId = Assert.Single(browser.Single(f => f.Type == "page.albumbrowser.items.sorted.album_title").Json.GetList("primarySort", x => (string)x));

            var album = Parts(client.Post("/pages/album", $"{{\"albumId\":\"{albumId}\",{settings}}}"));
            var trackIds = album.Single(f => f.Type == "page.album.tracks").Json.GetList("tracks", t => t.GetString("trackId"));
            Assert.Equal(new[] { "First Light", "Second Wind" }, trackIds.Select(id => album.Single(f => f.Type == "object.track" && f.Id == id).Json.GetString("title")));
            string artistId = Assert.Single(album.Single(f => f.Type == "page.album.info").Json.GetList("mainArtistsIds", x => (string)x));

            var artist = Parts(client.Post("/pages/artist", $"{{\"artistId\":\"{artistId}\",{settings}}}"));
            Assert.Equal("Ada Quill", artist.Single(f => f.Type == "object.artist" && f.Id == artistId).Json.GetString("name"));
            var groups = artist.Single(f => f.Type == "page.artist.library_albums").Json.GetList("groups", g => g.GetList("items", i => i.GetString("albumId")));
            Assert.Contains(albumId, groups.SelectMany(g => g));

            var none = Assert.Single(Parts(client.Post("/pages/album", $"{{\"albumId\":\"{artistId}\",{settings}}}")));
            Assert.Equal(("page.unexpected_error", artistId), (none.Type, none.Id));
        }

        /// <summary>
        /// A track plays as the app plays it, as far as the checks let it: the search page gives
        /// each track's playbackTrackId, whose playback info is JSON null for a track the app plays
        /// as it is (the 44.1 kHz FLAC) and an HLS playlist of Opus segments for a lossy quality of
        /// the 48 kHz one. The audio route takes its track from a token sealed to a playback keypair
        /// of the maker's mobile service, so GET and HEAD alike stop at the keypair, 500 with no body.
        /// </summary>
        [Fact]
        public void Playback_InfoAnswersForTheSearchedTracks_AndTheAudioStopsAtTheKeypair()
        {
            var client = _mobile.Client;
            var ids = new Dictionary<string, string>();
            for (var until = DateTime.UtcNow.AddSeconds(30); ids.Count < 2 && DateTime.UtcNow < until; Thread.Sleep(500))
                ids = Parts(client.Post("/pages/search", "{\"q\":\"Small Tones\",\"browseSettings\":{\"uiLanguage\":\"en\"}}"))
                    .Where(p => p.Type == "object.track").ToDictionary(p => p.Json.GetString("title"), p => p.Json.GetString("playbackTrackId"));

            var info = client.Send(HttpMethod.Get, "/mobile/1/api/playback/info/" + ids["First Light"]);
            Assert.Equal(HttpStatusCode.OK, info.StatusCode);
            Assert.Equal("application/json", info.Content.Headers.ContentType.MediaType);
            Assert.Equal("null", info.Content.ReadAsStringAsync().Result);
            info = client.Send(HttpMethod.Get, "/mobile/1/api/playback/info/" + ids["Second Wind"] + "?quality=lossy");
            Assert.Equal(HttpStatusCode.OK, info.StatusCode);
            string playlist = (JSON.JsonDecode(info.Content.ReadAsStringAsync().Result) as JDictionary).GetString("hlsPlaylist");
            Assert.StartsWith("#EXTM3U", playlist);
            Assert.Contains(".opus", playlist);

            foreach (var method in new[] { HttpMethod.Get, HttpMethod.Head })
            {
                var audio = client.Send(method, $"/mobile/1/api/playback/{Guid.NewGuid()}/00112233");
                Assert.Equal(HttpStatusCode.InternalServerError, audio.StatusCode);
                Assert.Empty(audio.Content.ReadAsByteArrayAsync().Result);
            }
        }

        /// <summary>
        /// The HLS playlist of a lossy quality gives its target duration in whole seconds, as the
        /// playlist syntax requires.
        /// </summary>
        [Fact]
        public void Playback_HlsPlaylistsTargetDurationIsWholeSeconds()
        {
            var client = _mobile.Client;
            string id = null;
            for (var until = DateTime.UtcNow.AddSeconds(30); id == null && DateTime.UtcNow < until; Thread.Sleep(500))
                id = Parts(client.Post("/pages/search", "{\"q\":\"Small Tones\",\"browseSettings\":{\"uiLanguage\":\"en\"}}"))
                    .FirstOrDefault(p => p.Type == "object.track" && p.Json.GetString("title") == "Second Wind").Json?.GetString("playbackTrackId");

            var info = client.Send(HttpMethod.Get, "/mobile/1/api/playback/info/" + id + "?quality=lossy");
            string playlist = (JSON.JsonDecode(info.Content.ReadAsStringAsync().Result) as JDictionary).GetString("hlsPlaylist");
            Assert.Matches(@"(?m)^#EXT-X-TARGETDURATION:\d+$", playlist);
        }

        /// <summary>
        /// A FLAC file cut short (its header promises 25 s, its frames stop sooner) is transcoded
        /// as the playback route transcodes it, losslessly and for a lossy quality: once Encode is
        /// done and the segmentizer disposed, each of the playlist's segments is ready or failed,
        /// and none is left for a reader to wait on.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Playback_SegmentsOfAFileCutShort_AreAllSettled(bool lossy)
        {
            string dir = Path.Combine(Path.GetTempPath(), "hls-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string path = TaggedFiles.Flac(Path.Combine(dir, "cut.flac"), "Cut", "Ada Quill", "Small Tones", 1, seconds: 25, rate: 48000);
                using (var file = File.OpenWrite(path))
                    file.SetLength(file.Length / 3);
                using var env = new Zalsabex.Audio.AudioEnv();
                using var stream = lossy ? new Zalsabex.Broker.Mobile.TranscodeStream(env, path, new JList(), 48000, 24, true) : new Zalsabex.Broker.Mobile.TranscodeStream(env, path, new JList());
                var log = new Zalsabex.Logging.Logger("test/hls");
                Eldelin.Broker.Mobile.HlsSegmentizer segmentizer = lossy ? new Zalsabex.Broker.Mobile.HlsOpusSegmentizer(log, stream, dir, 10, 96000) : new Zalsabex.Broker.Mobile.HlsFlacSegmentizer(log, stream, dir, 10);
                using (segmentizer)
                {
                    Assert.Equal(3, segmentizer.Segments.Count);
                    Record.Exception(segmentizer.Encode);
                }
                Assert.All(segmentizer.Segments, segment => Assert.True(segment.EnsureReady().IsCompleted));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
