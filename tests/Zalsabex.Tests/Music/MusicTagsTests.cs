/*
 * MusicTags turns raw multi-valued tag pairs into typed values. It splits lists on ";" or ",",
 * reads "5/12" as track 5, reduces a timestamp to a date, splits "Name (role)" into a pair and
 * reads "-6.5 dB" as a number. ToCleanTags writes these back in a form that parses to the same
 * values. The second test takes disc and track numbers from the file path and reads a bare length
 * as seconds.
 */
using System;
using System.Collections.Generic;
using Base;
using Xunit;

namespace Zalsabex.Tests.Music
{
    public class MusicTagsTests
    {
        /// <summary>
        /// Reads keys and values alternately, so pairs must have an even length, since pairs[i + 1]
        /// is read.
        /// </summary>
        static MultiDictionary<string, string> _Raw(params string[] pairs)
        {
            var d = new MultiDictionary<string, string>();
            for (int i = 0; i < pairs.Length; i += 2)
                d.Add(pairs[i], pairs[i + 1]);
            return d;
        }

        [Fact]
        public void RawTags_ReadIntoTypedValues_AndSurviveToCleanTags()
        {
            // Keys come in mixed case, as with "TITLE" and "artist".
            var tags = new MusicTags(_Raw(
                "TITLE", "Song",
                "artist", "A; B",
                "genre", "Jazz, Blues",
                "TRACKNUMBER", "5/12",
                "date", "2003-05-12T00:00:00Z",
                "performer", "Jane Doe (violin)",
                "replaygain_track_gain", "-6.5 dB"), null);

            Assert.Equal("Song", tags.Title);
            Assert.Equal(new[] { "A", "B" }, tags.Performers);
            Assert.Equal(new[] { "Jazz", "Blues" }, tags.Genres);
            Assert.Equal(5, tags.TrackNumber);
            // Only year, month and day are kept from the timestamp.
            Assert.Equal(new NullDateValue(2003, 5, 12), tags.ReleaseDate);
            Assert.Equal(Tuple.Create("Jane Doe", "violin"), Assert.Single(tags.Personnel));
            Assert.Equal(-6.5, tags.ReplayGainTrackGainDb);

            // Through the single-valued dictionary the metadata search hints are sent as.
            var back = new MusicTags(tags.ToCleanTags().ToDictionary(), null);

            // Each typed value is compared with the first parse, so anything lost by ToCleanTags
            // fails here.
            Assert.Equal(tags.Title, back.Title);
            Assert.Equal(tags.Performers, back.Performers);
            Assert.Equal(tags.Genres, back.Genres);
            Assert.Equal(tags.TrackNumber, back.TrackNumber);
            Assert.Equal(tags.ReleaseDate, back.ReleaseDate);
            Assert.Equal(tags.Personnel, back.Personnel);
            Assert.Equal(tags.ReplayGainTrackGainDb, back.ReplayGainTrackGainDb);
        }

        [Fact]
        public void NumbersFromTheFileName_ComeFromThePath_AndLengthFallsBackToSeconds()
        {
            // The path gives disc 2 from the folder "CD2" and track 7 from the leading "07" of the
            // file name.
            var tags = new MusicTags(_Raw("length", "200"), "/music/Album/CD2/07 Song.flac", null);

            Assert.Equal(2, tags.MediaNumberFromFilename);
            Assert.Equal(7, tags.TrackNumberFromFilename);
            // A number from the file name does not fill TrackNumber.
            Assert.Null(tags.TrackNumber);
            // "200" is taken as seconds: 200 × 1000 = 200000 ms.
            Assert.Equal(200000, tags.BestEffortLengthMs);
            // A track number taken from the file name is not written into the clean tags.
            Assert.DoesNotContain("tracknumber", tags.ToCleanTags().Keys);
        }
    }
}
