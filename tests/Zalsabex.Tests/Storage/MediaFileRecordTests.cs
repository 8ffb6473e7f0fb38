/*
 * Turns a media file record into bytes with ToByteArray and reads it back through the byte-array
 * constructor. The checks cover a null path, repeated tag values and non-ASCII tag text. A second
 * test changes the first byte of the record and expects the constructor to refuse it with
 * FormatException.
 */
using System;
using System.Linq;
using Base;
using Zalsabex.Storage;
using Xunit;

namespace Zalsabex.Tests.Storage
{
    public class MediaFileRecordTests
    {
        [Fact]
        public void StoredRecordReadsBackWithNullPathsAndRepeatedTags()
        {
            var tags = new MultiDictionary<string, string>();
            tags.Add("artist", "A");
            tags.Add("artist", "B");
            tags.Add("title", "T\u00e9");
            // The third argument is the only null one, and it is the one that reads back as a null
            // ClumpingPath.
            var file = new MediaFile(new Sooid(3, 42L), "/music/a.flac", null, "/music/a.flac",
                100, 200, new byte[] { 1, 2, 3 }, 5000, MediaFileType.Audio_Dsf, tags);

            var back = new MediaFile(file.ToByteArray());

            Assert.Equal(file.Key, back.Key);
            Assert.Equal("/music/a.flac", back.UserVisiblePath);
            Assert.Null(back.ClumpingPath);
            Assert.Equal(100, back.CreationTime);
            Assert.Equal(200, back.ModificationTime);
            Assert.Equal(5000, back.Size);
            Assert.Equal(MediaFileType.Audio_Dsf, back.Type);
            Assert.Equal(new byte[] { 1, 2, 3 }, back.Signature);
            // Both values stored under "artist" come back, in the order they were added.
            Assert.Equal(new[] { "A", "B" }, back.Tags["artist"].ToArray());
            Assert.Equal("T\u00e9", back.Tags.First("title"));
        }

        [Fact]
        public void RecordOfAnotherVersionIsRefused()
        {
            var tags = new MultiDictionary<string, string>();
            var bytes = new MediaFile(new Sooid(3, 1L), "p", "c", "t", 0, 0, new byte[0], 0,
                MediaFileType.Audio_MP3, tags).ToByteArray();
            // The test treats the first byte as the record's version, and a record carrying 2
            // there must be rejected.
            bytes[0] = 2;
            Assert.Throws<FormatException>(() => new MediaFile(bytes));
        }
    }
}
