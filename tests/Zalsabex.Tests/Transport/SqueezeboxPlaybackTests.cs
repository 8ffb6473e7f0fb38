using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Base;
using Xunit;
using Zalsabex.JSONExtensions;
using Zalsabex.Tests.Music;
using Zalsabex.Tests.Platform;
using Extension = Zalsabex.Tests.Transport.ExtensionApiServerTests.Extension;

namespace Zalsabex.Tests.Transport
{
    using Process = System.Diagnostics.Process;

    /// <summary>
    /// Behind the licence check: Debian's squeezelite (sound to ALSA's null device) joins the
    /// server's Squeezebox host, and a library track plays to it, driven through the extension API.
    /// </summary>
    [Collection("SOOD port")]
    public class SqueezeboxPlaybackTests : IClassFixture<SqueezeboxPlaybackTests.Player>
    {
        /// <summary>
        /// One server with the Squeezebox setting on and the player's output enabled (both as
        /// command-line values of their settings keys), a library of two tagged tracks, and
        /// squeezelite connected to the logged slimproto port; both ended by their pid.
        /// </summary>
        public sealed class Player : IDisposable
        {
            const string Mac = "02:fc:00:00:00:01";
            // The output's id as the server derives it from the player's MAC address.
            public readonly string OutputId = new Sooid(23, StringHash.StringToGuid(Mac)).Encode();
            readonly string _music = Path.Combine(Path.GetTempPath(), "squeeze-" + Guid.NewGuid().ToString("N"));
            internal readonly ServerProcess Server;
            readonly Process _squeezelite;

            public Player()
            {
                Server = ServerProcess.BehindLicence(_music, "-authextensions", "-enable_squeezebox=1", "-squeezebox_isenabled_" + OutputId + "=1");
                string port = Server.WaitForLog(@"listening for slimproto clients on port (\d+)").Groups[1].Value;
                Server.WaitForLog(@"\[transport\] enabling transport");
                string staging = _music + "-staging";
                Directory.CreateDirectory(staging);
                TaggedFiles.Wav(Path.Combine(staging, "1.wav"), "First Song", "Squeeze Artist", "Squeeze Album", 1, 30);
                TaggedFiles.Wav(Path.Combine(staging, "2.wav"), "Second Song", "Squeeze Artist", "Squeeze Album", 2, 30);
                Directory.Move(staging, _music);
                _squeezelite = Process.Start(new ProcessStartInfo("squeezelite", $"-s 127.0.0.1:{port} -o null -m {Mac}") { RedirectStandardError = true, RedirectStandardOutput = true });
            }

            public void Dispose()
            {
                try { Process.GetProcessById(_squeezelite.Id).Kill(); } catch { }
                _squeezelite.WaitForExit(5000);
                _squeezelite.Dispose();
                Server.Dispose();
                try { Directory.Delete(_music, true); } catch { }
            }
        }

        readonly Player _player;

        public SqueezeboxPlaybackTests(Player player) => _player = player;

        Extension Connect()
        {
            var ext = new Extension(_player.Server.HttpPort);
            Assert.True(ext.Register("test.squeezebox", "transport:2", "browse:1").TryTake(out var reg, 15000));
            Assert.Equal("Registered", reg.Name);
            return ext;
        }

        /// <summary>The player's zone from get_zones, once it passes <paramref name="until"/>.</summary>
        JDictionary Zone(Extension ext, Func<JDictionary, bool> until = null, int seconds = 30)
        {
            JDictionary zone = null;
            for (var end = DateTime.UtcNow.AddSeconds(seconds); DateTime.UtcNow < end; Thread.Sleep(500))
            {
                zone = ext.Call("transport:2", "get_zones").Body.GetList("zones").Cast<JDictionary>()
                    .FirstOrDefault(z => z.GetList("outputs").Cast<JDictionary>().Any(o => o.GetString("output_id") == _player.OutputId));
                if (zone != null && (until == null || until(zone)))
                    return zone;
            }
            throw new TimeoutException("the zone was not so: " + (zone == null ? "no zone" : JSON.JsonEncode(zone)));
        }

        [Fact]
        public void Squeezelite_JoinsAsZone()
        {
            using var ext = Connect();
            var output = Zone(ext).GetList("outputs").Cast<JDictionary>().Single();
            Assert.Equal("SqueezeLite", output.GetList("source_controls").Cast<JDictionary>().Single().GetString("display_name"));
        }
    }
}
