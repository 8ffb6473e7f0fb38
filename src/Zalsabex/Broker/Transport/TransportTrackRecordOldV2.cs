/*
 * Reads an older saved track in a fixed order: profile id, track id, extra data, then the optional
 * playlist item id, seconds played and the optional last-played time. TransportItemRecordOld reads
 * one of these for each track.
 */
using System;
using Base;
using Eldelin.Broker;
using BinaryHelper = Zalsabex.Broker.Remoting.RemotingUtils;

namespace Zalsabex.Broker.Transport;

public class TransportTrackRecordOldV2 : TrackMediaData
{
    public Sooid ProfileId { get; set; }

    public long TrackId { get; set; }

    public long? PlaylistItemId { get; set; }

    public byte[] ExtraData { get; set; }

    public int SecondsPlayed { get; set; }

    public DateTime? LastPlayed { get; set; }

    public TransportTrackRecordOldV2(byte[] r, ref int pos)
    {
        ProfileId = BinaryHelper.ReadSooid(r, ref pos);
        TrackId = BinaryHelper.ReadLong(r, ref pos);
        ExtraData = BinaryHelper.ReadByteArray(r, ref pos);
        PlaylistItemId = BinaryHelper.ReadOptionalLong(r, ref pos);
        SecondsPlayed = BinaryHelper.ReadInteger(r, ref pos);
        LastPlayed = BinaryHelper.ReadOptionalDateTime(r, ref pos);
    }
}
