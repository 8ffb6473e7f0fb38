/*
 * Reads the older channel layout, which holds only the profile id, channel id and extra data, in
 * the same order as the first three fields of ChannelRecord's layout; ChannelRecord's upgrade
 * constructor copies these three values.
 */
using Base;
using ChannelMediaData = Eldelin.Broker.ChannelMediaData;
using BinaryHelper = Zalsabex.Broker.Remoting.RemotingUtils;

namespace Zalsabex.Broker.Transport;

public class ChannelRecordOld : ChannelMediaData
{
    public Sooid ProfileId { get; set; }

    public long ChannelId { get; set; }

    public byte[] ExtraData { get; set; }

    public ChannelRecordOld(byte[] r, ref int pos)
    {
        ProfileId = BinaryHelper.ReadSooid(r, ref pos);
        ChannelId = BinaryHelper.ReadLong(r, ref pos);
        ExtraData = BinaryHelper.ReadByteArray(r, ref pos);
    }
}
