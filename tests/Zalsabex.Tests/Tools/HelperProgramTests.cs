using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;
using Zalsabex.Tests.Music;
using Zalsabex.Tests.Platform;

namespace Zalsabex.Tests.Tools
{
    /// <summary>
    /// ZalsabexHelper run as its users run it, against the built server started behind the licence
    /// check with a music folder of the test's.
    /// </summary>
    [Collection("SOOD port")]
    public sealed class HelperProgramTests : IDisposable
    {
        readonly string _dir = Path.Combine(Path.GetTempPath(), "helper-" + Guid.NewGuid().ToString("N"));

        public HelperProgramTests() => Directory.CreateDirectory(_dir);

        public void Dispose() => Directory.Delete(_dir, true);

        // A 1x1 PNG (one green pixel).
        static readonly byte[] Png = Convert.FromHexString(
            "89504e470d0a1a0a0000000d4948445200000001000000010802000000907753de0000000c49444154789c63f8cfc0000003010100c9fe92ef0000000049454e44ae426082");

        // The helper prints its JSON after the program's log lines; an artist is one flat object.
        static JsonElement Artist((int Exit, string Out, string Err) run, string name)
        {
            var m = Regex.Match(run.Out, "\\{[^{}]*\"Name\": \"" + name + "\"[^{}]*\\}");
            Assert.True(run.Exit == 0 && m.Success, name + " is not listed:\n" + run.Out + run.Err);
            return JsonDocument.Parse(m.Value).RootElement;
        }

        [Fact]
        public void Helper_ListsTheTaggedArtists_SetsAnImageTheNextListShows_AndFailsOnAMissingId()
        {
            string watch = Path.Combine(_dir, "music");
            using var server = ServerProcess.BehindLicence(watch);
            string brokerid = server.WaitForLog(@"\[broker\] starting ([0-9a-f-]{36})").Groups[1].Value;
            server.WaitForLog(@"\[transport\] enabling transport");
            string stage = Directory.CreateDirectory(Path.Combine(_dir, "stage")).FullName;
            TaggedFiles.Wav(Path.Combine(stage, "a.wav"), "First Song", "Ada Example", "Small Tones", 1);
            TaggedFiles.Mp3(Path.Combine(stage, "b.mp3"), "Other Song", "Bob Sample", "Big Tones", 1);
            Directory.Move(stage, watch);
            server.WaitForLog(@"\[library\] imported 2 tracks");
            server.WaitForLog(@"\[clumping\] finished");
            string png = Path.Combine(_dir, "one.png");
            File.WriteAllBytes(png, Png);
            var env = new Dictionary<string, string> { ["ZALSABEX_HOST"] = "127.0.0.1" };
            // Every server on the machine answers SOOD and the helper takes the first answer, the
            // first it names on standard error: the test stops at a run another server answered.
            (int Exit, string Out, string Err) Helper(params string[] args)
            {
                var run = ProgramRun.Run("ZalsabexHelper", _dir, env, args);
                Assert.True(Regex.Match(run.Err, "SOOD reply .*?unique_id=([0-9a-f-]{36})").Groups[1].Value == brokerid, "another server answered SOOD first:\n" + run.Err);
                return run;
            }

            var artists = Helper("artists");
            var ada = Artist(artists, "Ada Example");
            Assert.Equal(JsonValueKind.Null, ada.GetProperty("ImageUrl").ValueKind);
            Assert.Equal(JsonValueKind.Null, Artist(artists, "Bob Sample").GetProperty("ImageUrl").ValueKind);

            string id = ada.GetProperty("PerformerId").GetString();
            var set = Helper("set-image", id, png);
            Assert.True(set.Exit == 0, set.Err);
            string url = Regex.Match(set.Out, "\"Url\": \"([^\"]+)\"").Groups[1].Value;
            Assert.StartsWith("broker:///image/", url);

            artists = Helper("artists");
            Assert.Equal(url, Artist(artists, "Ada Example").GetProperty("ImageUrl").GetString());
            Assert.Equal(JsonValueKind.Null, Artist(artists, "Bob Sample").GetProperty("ImageUrl").ValueKind);

            var missing = Helper("set-image", "999999", png);
            Assert.Equal(1, missing.Exit);
            Assert.Contains("Zalsabex request failed (UnexpectedError).", missing.Err);
        }
    }
}
