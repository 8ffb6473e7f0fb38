/*
 * Holds one channel's saved play state and converts it to and from a flat binary form. WriteTo
 * writes the nine fields in a fixed order, and the byte-array constructor reads them back in that
 * same order, so adding or moving a field means changing both together. The ChannelRecordOld
 * constructor upgrades the shorter older layout. ToByteBuffer wraps WriteTo for callers that want
 * a buffer instead of a stream.
 */
using System;
using System.IO;
using Base;
using ChannelMediaData = Eldelin.Broker.ChannelMediaData;
using BinaryHelper = Zalsabex.Broker.Remoting.RemotingUtils;

namespace Zalsabex.Broker.Transport;

public class ChannelRecord : ChannelMediaData
{
    public Sooid ProfileId { get; set; }

    public long ChannelId { get; set; }

    public byte[] ExtraData { get; set; }

    public string NowPlayingSubtitle { get; set; }

    public bool PlayLogged { get; set; }

    public long PlayId { get; set; }

    public bool LastFmScrobbled { get; set; }

    public bool ListenBrainzScrobbled { get; set; }

    public int AccountingSeconds { get; set; }

    public ChannelRecord(Sooid profileid, long channelid, byte[] extradata = null)
    {
        ProfileId = profileid;
        ChannelId = channelid;
        ExtraData = extradata;
    }

    /// <summary>
    /// Only the three fields the old layout had are copied; the subtitle stays null, the flags stay
    /// false and PlayId and AccountingSeconds stay zero.
    /// </summary>
    public ChannelRecord(ChannelRecordOld old)
    {
        ProfileId = old.ProfileId;
        ChannelId = old.ChannelId;
        ExtraData = old.ExtraData;
    }

    public ChannelRecord(byte[] r, int length, ref int pos)
    {
        ProfileId = BinaryHelper.ReadSooid(r, ref pos);
        ChannelId = BinaryHelper.ReadLong(r, ref pos);
        ExtraData = BinaryHelper.ReadByteArray(r, ref pos);
        NowPlayingSubtitle = BinaryHelper.ReadString(r, ref pos);
        PlayLogged = BinaryHelper.ReadBoolean(r, ref pos);
        PlayId = BinaryHelper.ReadLong(r, ref pos);
        LastFmScrobbled = BinaryHelper.ReadBoolean(r, ref pos);
        ListenBrainzScrobbled = BinaryHelper.ReadBoolean(r, ref pos);
        AccountingSeconds = BinaryHelper.ReadInteger(r, ref pos);
    }     

    public void WriteTo(Stream ms)
    {
        BinaryHelper.WriteSooid(ProfileId, ms);
        BinaryHelper.WriteLong(ChannelId, ms);
        BinaryHelper.WriteByteArray(ExtraData, ms);
        // A null subtitle is written as an empty string, so the stream never carries a null here.
        BinaryHelper.WriteString(NowPlayingSubtitle ?? "", ms);
        BinaryHelper.WriteBoolean(PlayLogged, ms);
        BinaryHelper.WriteLong(PlayId, ms);
        BinaryHelper.WriteBoolean(LastFmScrobbled, ms);
        BinaryHelper.WriteBoolean(ListenBrainzScrobbled, ms);
        BinaryHelper.WriteInteger(AccountingSeconds, ms);
    }

    public ByteBuffer ToByteBuffer()
    {
        using (var tmp = new ByteBufferStream())
        {
            WriteTo(tmp);
            // The buffer is retained before the using block disposes the stream it was written
            // through.
            return tmp.Buffer.Retain();
        }
    }
}
