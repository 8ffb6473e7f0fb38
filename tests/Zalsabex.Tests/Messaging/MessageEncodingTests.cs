/*
 * Exercises PELRAVIAMessageHelper's binary encoding. A typed message is encoded, decoded and cast
 * back to its concrete type. The tests show that unset optional fields stay null, unknown fields
 * and unknown enum names are carried through and printed, and truncated or foreign bytes are
 * rejected. One test reads two Range bodies packed into one stream, using a shared position.
 */
using System;
using System.IO;
using Messaging;
using Xunit;

namespace Zalsabex.Tests.Messaging
{
    public class MessageEncodingTests
    {
        [Fact]
        public void FieldMessage_RoundTripsThroughBinaryEncoding()
        {
            // TrackId is beyond the int range and Timestamp is negative, so both 64-bit width and
            // sign must survive.
            var m = new MusicDb.TrackSyncData { BrokerId = Guid.NewGuid(), TrackId = 1234567890123L, Timestamp = -5 };

            var back = (MusicDb.TrackSyncData)PELRAVIAMessageHelper.DecodeBinaryMessage(PELRAVIAMessageHelper.EncodeBinaryMessage(m));

            Assert.Equal(m.BrokerId, back.BrokerId);
            Assert.Equal(m.TrackId, back.TrackId);
            Assert.Equal(m.Timestamp, back.Timestamp);
            Assert.False(back.HasUnknownFields);
            // Validate with an empty path is expected not to throw, because all required fields
            // were set.
            back.Validate("");
        }

        [Fact]
        public void OptionalFields_LeftUnsetStayUnset()
        {
            var m = new MusicDb.ReplayGainData { TrackGainDb = -6.5 };

            var back = (MusicDb.ReplayGainData)PELRAVIAMessageHelper.DecodeBinaryMessage(PELRAVIAMessageHelper.EncodeBinaryMessage(m));

            Assert.Equal(-6.5, back.TrackGainDb);
            // AlbumGainDb was never assigned, so it decodes as null rather than zero.
            Assert.Null(back.AlbumGainDb);
        }

        [Fact]
        public void UnknownFields_AreKeptAndWrittenBackOut()
        {
            var m = new MusicDb.ReplayGainData { TrackGainDb = 1.0 };
            // FutureField and FutureChild are not members of the message type; the decoded copy
            // reports them through HasUnknownFields.
            m.SetField("FutureField", "kept");
            m.MakeObjectField("FutureChild").SetField("Inner", 7);

            var back = (MusicDb.ReplayGainData)PELRAVIAMessageHelper.DecodeBinaryMessage(PELRAVIAMessageHelper.EncodeBinaryMessage(m));

            Assert.True(back.HasUnknownFields);
            string text = back.ToString();
            Assert.Contains("FutureField=\"kept\"", text);
            // ToString shows an unknown string quoted and an unknown nested object in braces.
            Assert.Contains("FutureChild={ Inner=7 }", text);
        }

        [Fact]
        public void BinaryBody_OptionalPresenceIsRead()
        {
            var withCount = new Eldelin.Msg.Common.Range { Offset = 3, MaxCount = 10 };
            var without = new Eldelin.Msg.Common.Range { Offset = 4 };
            var s = new MemoryStream();
            // Both bodies are written back to back with no framing between them.
            withCount.Serialize(s);
            without.Serialize(s);
            byte[] bytes = s.ToArray();

            int pos = 0;
            var a = new Eldelin.Msg.Common.Range();
            // Deserialize moves pos past the bytes it consumed, so the second read starts where
            // the first ended. pos ending at bytes.Length shows nothing was skipped or left over.
            a.Deserialize(bytes, ref pos);
            var b = new Eldelin.Msg.Common.Range();
            b.Deserialize(bytes, ref pos);

            Assert.Equal(bytes.Length, pos);
            Assert.Equal((3, (int?)10), (a.Offset, a.MaxCount));
            // The Range that never set MaxCount reads it back as null.
            Assert.Equal((4, (int?)null), (b.Offset, b.MaxCount));
        }

        [Fact]
        public void TruncatedOrUnknownData_IsRejected()
        {
            byte[] bytes = PELRAVIAMessageHelper.EncodeBinaryMessage(new MusicDb.TrackSyncData { TrackId = 1 });

            // Cutting the last three bytes makes decoding throw FormatException.
            Assert.Throws<FormatException>(() => PELRAVIAMessageHelper.DecodeBinaryMessage(bytes.AsSpan(0, bytes.Length - 3).ToArray()));
            // A one-byte buffer holding 9 is rejected with InvalidDocumentVersionException, not
            // FormatException.
            Assert.Throws<InvalidDocumentVersionException>(() => PELRAVIAMessageHelper.DecodeBinaryMessage(new byte[] { 9 }));
        }

        [Fact]
        public void EnumFields_KnownNamesReadBackAndUnknownNamesAreKept()
        {
            var known = new MusicDb.StreamingWaveform { ServiceTrackId = new Sooid(1, "t1"), Waveform = new byte[] { 1, 2 }, Source = MusicDb.StreamingWaveformSource.CloudCache };
            var unknown = new MusicDb.StreamingWaveform { ServiceTrackId = new Sooid(1, "t2") };
            // Source is set by name to a string that is not a member of the enum.
            unknown.SetField("Source", "FutureSource");

            // The known case goes through ToByteBuffer and the generic decode overload, a second
            // encode and decode path.
            var knownBack = PELRAVIAMessageHelper.DecodeBinaryMessage<MusicDb.StreamingWaveform>(PELRAVIAMessageHelper.ToByteBuffer(known));
            var unknownBack = (MusicDb.StreamingWaveform)PELRAVIAMessageHelper.DecodeBinaryMessage(PELRAVIAMessageHelper.EncodeBinaryMessage(unknown));

            Assert.Equal(MusicDb.StreamingWaveformSource.CloudCache, knownBack.Source);
            Assert.Equal(new byte[] { 1, 2 }, knownBack.Waveform);
            Assert.Equal(new Sooid(1, "t1"), knownBack.ServiceTrackId);
            // The unknown name reads back as Messaging_Unknown, while the original string is kept
            // among the unknown fields.
            Assert.Equal(MusicDb.StreamingWaveformSource.Messaging_Unknown, unknownBack.Source);
            Assert.True(unknownBack.HasUnknownFields);
            Assert.Contains("Source=\"FutureSource\"", unknownBack.ToString());
        }
    }
}
