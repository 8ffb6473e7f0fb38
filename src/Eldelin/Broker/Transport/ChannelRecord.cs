/*
 * Holds per-channel playback state for a profile and converts it to and from a flat binary layout
 * through BinaryHelper. The byte-array constructor and WriteTo must handle the same nine fields in
 * the same order. A new field has to be appended to both, or every field after it is read from the
 * wrong offset.
 */
using System;
using System.IO;
using Base;

namespace Eldelin.Broker.Transport;

public class ChannelRecord : ChannelMediaData
{
    public Sooid ProfileId { get; set; }
    public long ChannelId  { get; set; }
    public byte[] ExtraData { get; set; }
    public string NowPlayingSubtitle { get; set; }
    public bool PlayLogged { get; set; }
    public long PlayId { get; set; }
    public bool LastFmScrobbled { get; set; }
    public bool ListenBrainzScrobbled { get; set; }
    public int AccountingSeconds { get; set; }

    public ChannelRecord(Sooid profileid, long channelid, byte[] extradata=null)
    {
        ProfileId = profileid;
        ChannelId = channelid;
        ExtraData = extradata;
    }

    /// <summary>
    /// The older record supplies only the three identity fields, so the play-state fields keep
    /// their defaults (false, 0, null).
    /// </summary>
    public ChannelRecord(ChannelRecordOld old)
    {
        ProfileId = old.ProfileId;
        ChannelId = old.ChannelId;
        ExtraData = old.ExtraData;
    }

    /// <summary>
    /// Reading starts at pos and leaves pos just past the last field, so records can be read back
    /// to back from one array.
    /// </summary>
    public ChannelRecord(byte[] r, int length, ref int pos)
    {
        ProfileId             = BinaryHelper.ReadSooid(r, ref pos);
        ChannelId             = BinaryHelper.ReadLong(r, ref pos);
        ExtraData             = BinaryHelper.ReadByteArray(r, ref pos);
        NowPlayingSubtitle    = BinaryHelper.ReadString(r, ref pos);
        PlayLogged            = BinaryHelper.ReadBoolean(r, ref pos);
        PlayId                = BinaryHelper.ReadLong(r, ref pos);
        LastFmScrobbled       = BinaryHelper.ReadBoolean(r, ref pos);
        ListenBrainzScrobbled = BinaryHelper.ReadBoolean(r, ref pos);
        AccountingSeconds     = BinaryHelper.ReadInteger(r, ref pos);
    }

    public void WriteTo(Stream ms)
    {
        BinaryHelper.WriteSooid(ProfileId, ms);
        BinaryHelper.WriteLong(ChannelId, ms);
        BinaryHelper.WriteByteArray(ExtraData, ms);
        // A null subtitle is written as an empty string, so after a round trip it comes back as ""
        // rather than null.
        BinaryHelper.WriteString(NowPlayingSubtitle ?? "", ms);
        BinaryHelper.WriteBoolean(PlayLogged, ms);
        BinaryHelper.WriteLong(PlayId, ms);
        BinaryHelper.WriteBoolean(LastFmScrobbled, ms);
        BinaryHelper.WriteBoolean(ListenBrainzScrobbled, ms);
        BinaryHelper.WriteInteger(AccountingSeconds, ms);
    }

    public ByteBuffer ToByteBuffer()
    {
        using (var stream = new ByteBufferStream()) {
            // The buffer is retained inside the using block, before the stream is disposed.
            WriteTo(stream);
            return stream.Buffer.Retain();
        }
    }
}
