/*
 * Round-trips a metadata Track with nested lists and messages through binary encoding, then checks
 * that Validate names a missing required field of a nested message by its path.
 * MetadataMessages.Init is called before any metadata message is encoded or decoded.
 */
using System;
using Eldelin.Msg.Metadata;
using Messaging;
using Xunit;

namespace Zalsabex.Tests.Messaging
{
    public class MetadataMessageTests
    {
        [Fact]
        public void Track_WithNestedMessages_RoundTripsAndValidates()
        {
            MetadataMessages.Init();
            var track = new Track { TrackId = new Sooid(1, "t1"), AlbumId = new Sooid(1, "a1"), Title = "Aria", TrackNumber = 3 };
            track.Credits.Add(new Credit { PerformerId = new Sooid(1, "p1"), Role = "Piano", Type = CreditType.Performer });
            track.PerformanceDates = new PerformanceDates { Type = DateType.Range, StartDate = new Eldelin.Msg.Common.DateTime { Year = 1981, Month = 4, Day = 2 } };
            track.TrackFormat = new TrackFormat { Format = FileFormat.Flac, SampleRate = 44100, BitsPerSample = 16, Channels = 2 };

            var back = PELRAVIAMessageHelper.DecodeBinaryMessage<Track>(PELRAVIAMessageHelper.EncodeBinaryMessage(track));

            // MediaNumber was never set, so it comes back null.
            Assert.Equal((new Sooid(1, "t1"), "Aria", (int?)3, (int?)null), (back.TrackId, back.Title, back.TrackNumber, back.MediaNumber));
            Assert.Equal((new Sooid(1, "p1"), "Piano", (CreditType?)CreditType.Performer), (back.Credits[0].PerformerId, back.Credits[0].Role, back.Credits[0].Type));
            // EndDate was left unset on the range and stays null after decoding.
            Assert.Equal((DateType.Range, 1981, true), (back.PerformanceDates.Type, back.PerformanceDates.StartDate.Year, back.PerformanceDates.EndDate == null));
            Assert.Equal((FileFormat.Flac, 44100, (int?)null), (back.TrackFormat.Format, back.TrackFormat.SampleRate, back.TrackFormat.MQAOriginalSampleRate));
            back.Validate("");

            // A required field of a nested message that was never set is named with its path.
            track.Credits.Add(new Credit { Role = "Violin" });
            // Validate runs on the original track after a second credit without PerformerId was
            // added. The [1] in the expected path is that credit's index in Credits.
            var e = Assert.Throws<FormatException>(() => track.Validate("Track"));
            Assert.Contains("Track[1]/Credits/PerformerId", e.Message);
        }
    }
}
