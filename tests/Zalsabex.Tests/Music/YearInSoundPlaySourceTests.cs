/*
 * Builds one library play, passes it through YearInSoundPlaySource with a fixed format lookup, and
 * checks that the serialized play row ends with that format's fields.
 */
using System;
using System.Linq;
using Xunit;
using Zalsabex.Broker.Music;

namespace Zalsabex.Tests.Music
{
    public class YearInSoundPlaySourceTests
    {
        // A play of a library track is looked up like any other, so its row names the format.
        [Fact]
        public void Rows_PlayWithLibraryId_CarriesItsFormat()
        {
            var core = new YearInSoundCoreRow("user", Guid.Empty, "1.0", "linux", "os", 0, "UTC", "machine", null, "UTC", "scheduled", Array.Empty<YearInSoundProfileRow>());
            var play = new Play { PlayId = 1, Seconds = 200, Time = new DateTime(2026, 1, 2, 0, 0, 0, DateTimeKind.Utc), LibraryId = 5 };

            // The format delegate gives the same YearInSoundPlayFormat for every play, and its
            // first four values are the source, codec, sample rate and bit depth expected at the
            // end of the JSON line.
            var rows = new YearInSoundPlaySource(core, new[] { play }, x => x.ToString(),
                p => new YearInSoundPlayFormat("local", "flac", 44100, 16, 5)).Rows();

            // Single makes the test fail unless exactly one play row is produced.
            var line = YearInSoundPayloadSerializer.ToJsonLine(rows.OfType<YearInSoundPlayRow>().Single());
            Assert.EndsWith(",\"source\":\"local\",\"codec\":\"flac\",\"sample_rate\":44100,\"bit_depth\":16}", line);
        }
    }
}
