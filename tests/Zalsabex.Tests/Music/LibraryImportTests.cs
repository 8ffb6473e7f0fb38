using System;
using System.IO;
using System.Linq;
using Base;
using Xunit;
using Zalsabex.JSONExtensions;
using Zalsabex.Tests.Platform;
using Zalsabex.Tests.Transport;

namespace Zalsabex.Tests.Music
{
    /// <summary>
    /// The built server behind the licence check fills its library from the default music folder:
    /// tagged FLAC, MP3 and WAV files come in as their tags say, a file that is no audio is
    /// skipped, and a file moved in while the server runs is imported. The library is read through
    /// the extension API's browse.
    /// </summary>
    [Collection("SOOD port")]
    public class LibraryImportTests
    {
        /// <summary>"title / subtitle / item_key" of each item of a hierarchy's top list, or of the list one of its items opens.</summary>
        static string[] Lines(ExtensionApiServerTests.Extension ext, string hierarchy, string itemkey = null)
        {
            return ext.Browse(hierarchy, itemkey).Select(x => x.GetString("title") + " / " + x.GetOptString("subtitle") + " / " + x.GetString("item_key")).ToArray();
        }

        /// <summary>Each album as "title / artist: track lines", read from the albums list and each album's own list.</summary>
        static string[] Albums(ExtensionApiServerTests.Extension ext)
        {
            return Lines(ext, "albums").Select(album =>
            {
                var parts = album.Split(" / ");
                var tracks = Lines(ext, "albums", parts[2]).Skip(1).Select(t => string.Join(" / ", t.Split(" / ").Take(2)));
                return parts[0] + " / " + parts[1] + ": " + string.Join(", ", tracks);
            }).ToArray();
        }

        /// <summary>The library settles after the import logs; its lists are read until they match.</summary>
        static void AssertSoon(string[] expected, Func<string[]> read)
        {
            var until = DateTime.UtcNow.AddSeconds(30);
            string[] seen;
            while (!(seen = read()).SequenceEqual(expected) && DateTime.UtcNow < until)
                System.Threading.Thread.Sleep(500);
            Assert.Equal(expected, seen);
        }

        [Fact]
        public void TaggedFolder_ComesIn_AsItsTagsSay_AndAFileAddedLater()
        {
            string watch = Path.Combine(Path.GetTempPath(), "music-" + Guid.NewGuid().ToString("N"));
            string staging = watch + "-staging";
            Directory.CreateDirectory(staging);
            try
            {
                TaggedFiles.Flac(Path.Combine(staging, "one.flac"), "First Light", "Ada Quill", "Small Tones", 1);
                TaggedFiles.Mp3(Path.Combine(staging, "two.mp3"), "Second Wind", "Ada Quill", "Small Tones", 2);
                TaggedFiles.Wav(Path.Combine(staging, "three.wav"), "Third Bell", "Bo Ferro", "Iron Songs", 1);
                File.WriteAllText(Path.Combine(staging, "notes.txt"), "not audio");
                using var server = ServerProcess.BehindLicence(watch, "-authextensions");
                server.WaitForLog(@"\[transport\] enabling transport");
                Directory.Move(staging, watch);
                // The scan sees the four files and adds the three audio files.
                server.WaitForLog(@"files_seen=4, adds=3");
                server.WaitForLog(@"\[library\] imported 3 tracks");
                using var ext = new ExtensionApiServerTests.Extension(server.HttpPort);
                Assert.True(ext.Register("test.library", "browse:1").TryTake(out var reg, 15000));
                Assert.Equal("Registered", reg.Name);
                // Without an album artist tag the clumping files an album under "Unknown Artist";
                // each track carries its own artist.
                const string smalltones = "Small Tones / Unknown Artist: 1. First Light / Ada Quill, 2. Second Wind / Ada Quill";
                AssertSoon(new[] { "Iron Songs / Unknown Artist: 1. Third Bell / Bo Ferro", smalltones }, () => Albums(ext));

                // A file moved into the folder while the server runs.
                TaggedFiles.Wav(staging + ".wav", "Late Arrival", "Bo Ferro", "Iron Songs", 2);
                File.Move(staging + ".wav", Path.Combine(watch, "late.wav"));
                server.WaitForLog(@"\[library\] imported 1 tracks");
                AssertSoon(new[] { "Iron Songs / Unknown Artist: 1. Third Bell / Bo Ferro, 2. Late Arrival / Bo Ferro", smalltones }, () => Albums(ext));
            }
            finally
            {
                try { Directory.Delete(watch, true); } catch { }
                try { Directory.Delete(staging, true); } catch { }
                try { File.Delete(staging + ".wav"); } catch { }
            }
        }
    }
}
