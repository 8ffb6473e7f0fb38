using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using Base;
using Xunit;
using Zalsabex.JSONExtensions;
using Zalsabex.Tests.Music;
using Zalsabex.Tests.Platform;
using Zalsabex.Tests.Tools;
using Extension = Zalsabex.Tests.Transport.ExtensionApiServerTests.Extension;

namespace Zalsabex.Tests.Transport
{
    /// <summary>
    /// The built server behind the licence check, its library filled from a folder of tagged FLAC
    /// files with an embedded front cover, browsed by an extension (-authextensions) through the
    /// extension API, and the album's image fetched by the key browse hands out; its searches answered
    /// through the search service's stand-in.
    /// </summary>
    [Collection("SOOD port")]
    public class ExtensionBrowseTests : IClassFixture<ExtensionBrowseTests.LibraryServer>
    {
        /// <summary>The server with its library imported, and an extension registered for browse and image.</summary>
        public sealed class LibraryServer : IDisposable
        {
            // A 2x1 PNG: its shape is seen again in the images served.
            static readonly byte[] Cover = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAIAAAABCAIAAAB7QOjdAAAADUlEQVR42mM4YGAARAAJBwJB9XIthQAAAABJRU5ErkJggg==");
            readonly string _watch = Path.Combine(Path.GetTempPath(), "music-" + Guid.NewGuid().ToString("N"));
            internal readonly SearchServiceStandIn SearchService;
            internal readonly ServerProcess Server;
            internal readonly Extension Extension;

            public LibraryServer()
            {
                string staging = _watch + "-staging";
                Directory.CreateDirectory(staging);
                TaggedFiles.Flac(Path.Combine(staging, "one.flac"), "First Light", "Ada Quill", "Small Tones", 1, albumartist: "Ada Quill", cover: Cover);
                TaggedFiles.Flac(Path.Combine(staging, "two.flac"), "Second Wind", "Ada Quill", "Small Tones", 2, albumartist: "Ada Quill", cover: Cover);
                try
                {
                    // The search service's requests are begun behind their signing as well (the hook's
                    // ZALSABEX_TEST_UNSIGNED), answered by the service's stand-in.
                    SearchService = new SearchServiceStandIn();
                    Server = ServerProcess.BehindLicence(_watch, new Dictionary<string, string> { ["ZALSABEX_TEST_UNSIGNED"] = "1" }, "-authextensions", SearchService.Argument);
                    Server.WaitForLog(@"\[transport\] enabling transport");
                    Directory.Move(staging, _watch);
                    Server.WaitForLog(@"\[library\] imported 2 tracks");
                    Extension = new Extension(Server.HttpPort);
                    Assert.True(Extension.Register("test.browse", "browse:1", "image:1").TryTake(out var reg, 15000));
                    Assert.Equal("Registered", reg.Name);
                }
                catch
                {
                    Dispose();
                    throw;
                }
            }

            public void Dispose()
            {
                Extension?.Dispose();
                Server?.Dispose();
                SearchService?.Dispose();
                try { Directory.Delete(_watch, true); } catch { }
                try { Directory.Delete(_watch + "-staging", true); } catch { }
            }
        }

        readonly LibraryServer _library;

        public ExtensionBrowseTests(LibraryServer library) => _library = library;

        /// <summary>
        /// The items of the list an item of the current list opens (the top level for null), opened
        /// again until one is titled <paramref name="title"/>, as the library settles after the import;
        /// in <paramref name="hierarchy"/> with its <paramref name="input"/> (a search's text).
        /// </summary>
        JDictionary[] Open(string itemkey, string title, string hierarchy = "browse", string input = null)
        {
            var until = DateTime.UtcNow.AddSeconds(30);
            while (true)
            {
                var items = _library.Extension.Browse(hierarchy, itemkey, input: input);
                if (items.Any(i => i.GetString("title") == title) || DateTime.UtcNow > until)
                    return items;
                Thread.Sleep(500);
            }
        }

        string Key(string itemkey, string title) =>
            Open(itemkey, title).Single(i => i.GetString("title") == title).GetString("item_key");

        [Fact]
        public void Browse_GoesFromTheTopLevel_ToAnArtistsAlbumsAndAnAlbumsTracks()
        {
            string artist = Key(Key(Key(null, "Library"), "Artists"), "Ada Quill");
            var album = Open(artist, "Small Tones").Single(i => i.GetString("title") == "Small Tones");
            Assert.Equal("Ada Quill", album.GetString("subtitle"));
            var tracks = Open(album.GetString("item_key"), "Play Album").Select(i => i.GetString("title") + " / " + i.GetOptString("subtitle"));
            Assert.Equal(new[] { "Play Album / ", "1. First Light / Ada Quill", "2. Second Wind / Ada Quill" }, tracks);
        }

        [Fact]
        public void AlbumImageKey_IsServed_ByTheImageService_AndOverHttp()
        {
            string key = Open(Key(Key(null, "Library"), "Albums"), "Small Tones").Single(i => i.GetString("title") == "Small Tones").GetString("image_key");
            Assert.NotNull(key);
            Assert.Equal("Success", _library.Extension.Call("image:1", "get_image", new JDictionary { { "image_key", key } }).Name);
            using var http = new HttpClient();
            var response = http.GetAsync($"http://127.0.0.1:{_library.Server.HttpPort}/api/image/{key}").Result;
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // An image of the cover's 2:1 shape, scaled.
            var format = Meltelio.Utils.DetectFormat(response.Content.ReadAsByteArrayAsync().Result, out int width, out int height, out _);
            Assert.Equal("image/" + format.ToString().ToLowerInvariant(), response.Content.Headers.ContentType.MediaType);
            Assert.Equal(2 * height, width);
        }

        string[] Row(string hierarchy, JDictionary[] list, string title) =>
            _library.Extension.Browse(hierarchy, list.Single(i => i.GetString("title") == title).GetString("item_key")).Select(i => i.GetString("title")).ToArray();

        /// <summary>
        /// Library -> Search and the search hierarchy: the index's candidates go to the search
        /// service, its stand-in here (stubs/SearchService), whose answer lists them; the glossary
        /// comes from the bundled file. The album's name lists the album (the top item and the
        /// Albums row) and its tracks, the artist's name the artist, and a text that matches
        /// nothing answers "No Results".
        /// </summary>
        [Fact]
        public void Search_FromLibraryAndTheSearchHierarchy_ListsTheAlbumItsTracksAndTheArtist()
        {
            string search = Key(Key(null, "Library"), "Search");
            foreach (var (hierarchy, itemkey) in new[] { ("browse", search), ("search", null) })
            {
                var album = Open(itemkey, "Albums", hierarchy, "Small Tones");
                Assert.Equal(new[] { "Small Tones", "Albums", "Tracks" }, album.Select(i => i.GetString("title")));
                Assert.Equal(new[] { "Small Tones" }, Row(hierarchy, album, "Albums"));
                Assert.Equal(new[] { "First Light", "Second Wind" }, Row(hierarchy, album, "Tracks").Order());
                Assert.Equal(new[] { "Ada Quill" }, Row(hierarchy, _library.Extension.Browse(hierarchy, itemkey, input: "Ada Quill"), "Artists"));
                Assert.Equal(new[] { "No Results" }, _library.Extension.Browse(hierarchy, itemkey, input: "Zzyzx").Select(i => i.GetString("title")));
            }
            Assert.DoesNotContain(_library.Server.Log, l => l.Contains("Failed to obtain any glossary"));
        }

        /// <summary>
        /// The client's search as the user types (Library.UnifiedAutocomplete), called over the v2
        /// remoting as the helper connects (tests/RemotingClient), has the album among its results.
        /// </summary>
        [Fact]
        public void Autocomplete_OverRemoting_HasTheAlbum()
        {
            string brokerid = _library.Server.WaitForLog(@"\[broker\] starting ([0-9a-f-]{36})").Groups[1].Value;
            // Every server on this machine answers SOOD and the helper takes the first answer.
            var run = ProgramRun.Run("RemotingClient", _library.Server.Root, "autocomplete", brokerid, "Small Tones");
            for (int i = 0; run.Exit == 3 && i < 20; i++)
                run = ProgramRun.Run("RemotingClient", _library.Server.Root, "autocomplete", brokerid, "Small Tones");
            Assert.True(run.Exit == 0, run.Out + run.Err);
            Assert.Contains("result: Small Tones", run.Out.Split('\n').Select(l => l.TrimEnd('\r')));
        }
    }
}
