using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using Base;
using Xunit;
using Zalsabex.Audio;
using Zalsabex.Broker.Transport;
using Zalsabex.JSONExtensions;
using Zalsabex.Tests.Music;
using Zalsabex.Tests.Platform;
using Extension = Zalsabex.Tests.Transport.ExtensionApiServerTests.Extension;

namespace Zalsabex.Tests.Transport
{
    using Process = System.Diagnostics.Process;

    /// <summary>
    /// Behind the licence check: Debian's squeezelite joins the server's Squeezebox host, and a
    /// library track plays to it, driven through the extension API.
    /// </summary>
    [Collection("SOOD port")]
    public class SqueezeboxPlaybackTests : IClassFixture<SqueezeboxPlaybackTests.Host>
    {
        const string NullMac = "02:fc:00:00:00:01", PacedMac = "02:fc:00:00:00:02";

        // An output's id as the server derives it from the player's MAC address.
        static string OutputId(string mac) => new Sooid(23, StringHash.StringToGuid(mac)).Encode();

        /// <summary>
        /// One server with the Squeezebox setting on and both players' outputs enabled (as
        /// command-line values of their settings keys), and a library of two tagged tracks.
        /// </summary>
        public sealed class Host : IDisposable
        {
            readonly string _music = Path.Combine(Path.GetTempPath(), "squeeze-" + Guid.NewGuid().ToString("N"));
            internal readonly ServerProcess Server;
            internal readonly string SlimprotoPort, CometdPort;

            public Host()
            {
                Server = ServerProcess.BehindLicence(_music, "-authextensions", "-enable_squeezebox=1",
                    "-squeezebox_isenabled_" + OutputId(NullMac) + "=1", "-squeezebox_isenabled_" + OutputId(PacedMac) + "=1");
                try
                {
                    var ports = Server.WaitForLog(@"listening for slimproto clients on port (\d+), http clients on port (\d+)");
                    SlimprotoPort = ports.Groups[1].Value;
                    CometdPort = ports.Groups[2].Value;
                    Server.WaitForLog(@"\[transport\] enabling transport");
                    string staging = _music + "-staging";
                    Directory.CreateDirectory(staging);
                    TaggedFiles.Wav(Path.Combine(staging, "1.wav"), "First Song", "Squeeze Artist", "Squeeze Album", 1, 30);
                    TaggedFiles.Wav(Path.Combine(staging, "2.wav"), "Second Song", "Squeeze Artist", "Squeeze Album", 2, 30);
                    Directory.Move(staging, _music);
                }
                catch
                {
                    // A fixture that fails to start is not disposed by the runner.
                    Dispose();
                    throw;
                }
            }

            public void Dispose()
            {
                Server.Dispose();
                try { Directory.Delete(_music, true); } catch { }
            }
        }

        readonly Host _host;

        public SqueezeboxPlaybackTests(Host host) => _host = host;

        Process Squeezelite(string mac, string output) =>
            Process.Start(new ProcessStartInfo("squeezelite", $"-s 127.0.0.1:{_host.SlimprotoPort} -m {mac} {output}") { RedirectStandardOutput = true, RedirectStandardError = true });

        static void End(Process process)
        {
            try { Process.GetProcessById(process.Id).Kill(); } catch { }
            process.WaitForExit(5000);
            process.Dispose();
        }

        Extension Connect()
        {
            var ext = new Extension(_host.Server.HttpPort);
            Assert.True(ext.Register("test.squeezebox", "transport:2", "browse:1").TryTake(out var reg, 15000));
            Assert.Equal("Registered", reg.Name);
            return ext;
        }

        /// <summary>The player's zone from get_zones, once it passes <paramref name="until"/>.</summary>
        static JDictionary Zone(Extension ext, string mac, Func<JDictionary, bool> until = null)
        {
            JDictionary zone = null;
            for (var end = DateTime.UtcNow.AddSeconds(30); DateTime.UtcNow < end; Thread.Sleep(300))
            {
                zone = ext.Call("transport:2", "get_zones").Body.GetList("zones").Cast<JDictionary>()
                    .FirstOrDefault(z => z.GetList("outputs").Cast<JDictionary>().Any(o => o.GetString("output_id") == OutputId(mac)));
                if (zone != null && (until == null || until(zone)))
                    return zone;
            }
            throw new TimeoutException("the zone was not so: " + (zone == null ? "no zone" : JSON.JsonEncode(zone)));
        }

        static int? Seek(JDictionary zone) => zone.GetOptObject("now_playing")?.GetOptInt("seek_position");

        static string Title(JDictionary zone) => zone.GetOptObject("now_playing")?.GetOptObject("one_line").GetString("line1");

        /// <summary>Opens the item of that title among browse's albums items, for the zone.</summary>
        static JDictionary[] Open(Extension ext, JDictionary[] items, string title, string zoneid) =>
            ext.Browse("albums", items.First(i => i.GetString("title") == title).GetString("item_key"), zoneid);

        static void Control(Extension ext, string zoneid, string control) =>
            Assert.Equal("Success", ext.Call("transport:2", "control", new JDictionary { { "zone_or_output_id", zoneid }, { "control", control } }).Name);

        [Fact]
        public void Squeezelite_JoinsAsZone()
        {
            var squeezelite = Squeezelite(NullMac, "-o null");
            try
            {
                using var ext = Connect();
                var output = Zone(ext, NullMac).GetList("outputs").Cast<JDictionary>().Single();
                Assert.Equal("SqueezeLite", output.GetList("source_controls").Cast<JDictionary>().Single().GetString("display_name"));
            }
            finally
            {
                End(squeezelite);
            }
        }

        /// <summary>
        /// A controller's pause (cometd, as Squeezebox apps send it) for a player that is not
        /// connected is answered, as a request for a connected one is.
        /// </summary>
        [Fact]
        public void CometdPause_ForAPlayerNotConnected_IsAnswered()
        {
            using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
            var request = "[{\"channel\":\"/slim/request\",\"id\":\"1\",\"data\":{\"response\":\"/0000abcd/slim/request\",\"request\":[\"02:fc:00:00:00:09\",[\"pause\"]]}}]";
            var response = http.PostAsync($"http://127.0.0.1:{_host.CometdPort}/cometd", new StringContent(request)).Result;
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var answer = (JList)JSON.JsonDecode(response.Content.ReadAsStringAsync().Result);
            Assert.True(((JDictionary)answer.Single()).GetBool("successful"));
        }

        [Fact]
        public void LibraryTrack_PlaysInTheZone_AndPauseSeekNextChangeIt()
        {
            // ALSA's null device takes samples as fast as they are decoded; squeezelite's samples on
            // standard output (16-bit stereo), read here at 44.1 kHz, pace it as a sound card does.
            var squeezelite = Squeezelite(PacedMac, "-o - -a 16");
            var samples = squeezelite.StandardOutput.BaseStream;
            new Thread(() =>
            {
                var buffer = new byte[17640];
                var clock = Stopwatch.StartNew();
                long read = 0;
                int n;
                try
                {
                    while ((n = samples.Read(buffer)) > 0)
                        Thread.Sleep((int)Math.Max(0, (read += n) * 1000 / 176400 - clock.ElapsedMilliseconds));
                }
                catch (ObjectDisposedException)
                {
                    // squeezelite ended.
                }
            }) { IsBackground = true }.Start();
            try
            {
                using var ext = Connect();
                string zoneid = Zone(ext, PacedMac).GetString("zone_id");
                var albums = ext.Browse("albums", null, zoneid);
                for (var end = DateTime.UtcNow.AddSeconds(60); albums.Length == 0 && DateTime.UtcNow < end; Thread.Sleep(500))
                    albums = ext.Browse("albums", null, zoneid);
                var tracks = Open(ext, albums, "Squeeze Album", zoneid);
                // Play Now leaves the session at the album's tracks.
                tracks = Open(ext, Open(ext, tracks, "1. First Song", zoneid), "Play Now", zoneid);

                // The server streams it, squeezelite plays it: the zone plays and its position advances.
                var playing = Zone(ext, PacedMac, z => z.GetString("state") == "playing" && Seek(z) >= 2);
                Assert.StartsWith("First Song", Title(playing));
                Control(ext, zoneid, "pause");
                Zone(ext, PacedMac, z => z.GetString("state") == "paused");
                var seek = ext.Call("transport:2", "seek", new JDictionary { { "zone_or_output_id", zoneid }, { "how", "absolute" }, { "seconds", 20 } });
                Assert.Equal("Success", seek.Name);
                Control(ext, zoneid, "play");
                Zone(ext, PacedMac, z => z.GetString("state") == "playing" && Seek(z) >= 21);
                Open(ext, Open(ext, tracks, "2. Second Song", zoneid), "Queue", zoneid);
                Control(ext, zoneid, "next");
                Zone(ext, PacedMac, z => z.GetString("state") == "playing" && Title(z).StartsWith("Second Song"));

                var control = ext.Call("transport:2", "control", new JDictionary { { "zone_or_output_id", "no-such-zone" }, { "control", "play" } });
                Assert.Equal("ZoneNotFound", control.Name);
            }
            finally
            {
                End(squeezelite);
            }
        }
    }

    /// <summary>
    /// DoP, as the Squeezebox zone player packs DSD for a player set to take it so: a mono frame
    /// carries its two DSD bytes as a channel of a stereo frame does, the earlier one above.
    /// </summary>
    public class DopEncapsulationTests
    {
        static byte[] PackOneFrame(int channels, byte[] dsd)
        {
            var dop = new ZonePlayerDopEncapsulation(new StreamFormat(channels, 1, 2822400), (buf, off, frames, _) =>
            {
                Array.Copy(dsd, 0, buf, off, frames * channels);
                return frames;
            });
            var pcm = new byte[3 * channels];
            Assert.Equal(1, dop.ReadFrames(pcm, 0, 1, 0));
            return pcm;
        }

        [Fact]
        public void MonoFrame_CarriesItsDsdBytes_AsAStereoChannelDoes()
        {
            var stereo = PackOneFrame(2, new byte[] { 0x11, 0x33, 0x22, 0x44 });
            Assert.Equal(stereo.Take(3), PackOneFrame(1, new byte[] { 0x11, 0x22 }));
        }
    }
}
