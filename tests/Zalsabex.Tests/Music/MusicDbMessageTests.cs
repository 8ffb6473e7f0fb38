using System;
using Messaging;
using MusicDb;
using Xunit;

namespace Zalsabex.Tests.Music
{
    public class MusicDbMessageTests
    {
        static LocalTrack NewTrack() => new LocalTrack
        {
            TrackId = new Sooid(1, "t1"), ModificationTime = 7, FileKey = new Sooid(1, "f1"),
            StorageBackendId = new Guid("00000000-0000-0000-0000-000000000001"), ClumpingVersion = 2,
            AlbumId = new Sooid(1, "a1"),
        };

        [Fact]
        public void LocalTrack_StoredAndReadBack_KeepsEnumsListsAndNestedMessages()
        {
            var track = NewTrack();
            track.LengthMs = 180000;
            track.Format = FileFormat.Flac;
            track.MetadataLookupStatus = MetadataLookupStatus.NotFound;
            track.Date = new Eldelin.Msg.Common.DateTime { Year = 1999 };
            track.ImageIds.Add(11);
            track.ImageIds.Add(12);
            track.TrackPerformers.Add("Ann");

            var back = track.EncodeBinaryMessage().DecodeBinaryMessage<LocalTrack>();

            Assert.Equal((new Sooid(1, "t1"), 180000, (FileFormat?)FileFormat.Flac, (MetadataLookupStatus?)MetadataLookupStatus.NotFound),
                (back.TrackId, back.LengthMs, back.Format, back.MetadataLookupStatus));
            Assert.Equal(new long[] { 11, 12 }, back.ImageIds);
            Assert.Equal(("Ann", 1999, (int?)null), (back.TrackPerformers[0], back.Date.Year, back.TrackNumber));
            back.Validate("LocalTrack");

            // A required field never assigned is named, even though its default value was written.
            var e = Assert.Throws<FormatException>(() => NewTrack().Validate("LocalTrack"));
            Assert.Contains("LocalTrack/LengthMs", e.Message);
        }

        // Lyrics a user typed in are kept as an overlay; without an author or publisher they give
        // no copyright, and the lyrics are still served.
        [Fact]
        public void LyricsOverlay_WithoutAuthorOrPublisher_GivesNoCopyright()
        {
            var lyrics = new Zalsabex.Broker.Music.LyricsData(null, null, new LyricsOverlay { LyricsId = new Sooid(1, "l1"), Text = "la la" });

            lyrics.GetCopyright("US", out var author, out var publisher);

            Assert.Equal(("la la", (string)null, (string)null), (lyrics.Text, author, publisher));
        }

        // A credit the metadata service sends as a conductor's is kept as one; the broker numbers
        // its performer in the id store.
        [Fact]
        public void CreditData_OfConductorCredit_IsAConductorCredit()
        {
            string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "credits-" + Guid.NewGuid().ToString("N"));
            var db = new Zalsabex.Broker.Database(dir);
            Zalsabex.Broker.TinySooid.GlobalDb = new Zalsabex.Broker.TinySooidDb(db);
            try
            {
                var credit = new Zalsabex.Broker.Music.CreditData(new Eldelin.Msg.Metadata.Credit
                    { PerformerId = new Sooid(1, "p1"), Role = "Conductor", Type = Eldelin.Msg.Metadata.CreditType.Conductor });

                Assert.Equal(Zalsabex.Broker.Api.CreditType.Conductor, credit.Type);
            }
            finally
            {
                Zalsabex.Broker.TinySooid.GlobalDb.Dispose();
                Zalsabex.Broker.TinySooid.GlobalDb = null;
                db.Release();
                System.IO.Directory.Delete(dir, true);
            }
        }

        // An album of DSF files is lossless, as each of its tracks is.
        [Fact]
        public void LibraryAlbumFormat_OfDsfAlbum_IsLossless()
        {
            int dsf = Zalsabex.Broker.Music.TinyFileFormat.Pack(FileFormat.Dsf, 2822400, 1, 2);

            Assert.True(new Zalsabex.Broker.Music.LibraryAlbumFormat(false, dsf, null, Zalsabex.Audio.StreamChannelLayout.Unknown, null).IsLossless);
        }
    }
}
