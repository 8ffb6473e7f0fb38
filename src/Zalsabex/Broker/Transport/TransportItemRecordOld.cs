/*
 * Reads and holds the older saved form of a queue item, whose tracks use
 * TransportTrackRecordOldV2. The reading constructor reads the fixed fields first, then a flags
 * byte, then a counted list of tracks. The optional auto-swim mode comes last and is read only
 * when the flags say it is there.
 */
using System;
using Base;
using BinaryHelper = Zalsabex.Broker.Remoting.RemotingUtils;

namespace Zalsabex.Broker.Transport;

public class TransportItemRecordOld
{
    public TransportTrackRecordOldV2[] Tracks { get; set; }

    public DateTime DateAdded { get; set; }

    public int Index { get; set; }

    public int ShuffleIndex { get; set; }

    public bool IsFromSwim { get; set; }

    public bool IsFromMix { get; set; }

    public int TrackIndex { get; set; }

    public bool IsThumbsUp { get; set; }

    public TransportAutoSwimMode? AutoSwimMode { get; set; }

    public TransportItemRecordOld(TransportTrackRecordOldV2[] tracks, DateTime dateadded, bool isfromswim = false, bool isfrommix = false, int index = -1, int shuffleindex = -1, int trackindex = 0, bool isthumbsup = false, TransportAutoSwimMode? autoswimmode = null)
    {
        Tracks = tracks;
        DateAdded = dateadded;
        Index = index;
        ShuffleIndex = shuffleindex;
        IsFromMix = isfrommix;
        IsFromSwim = isfromswim;
        TrackIndex = trackindex;
        IsThumbsUp = isthumbsup;
        AutoSwimMode = autoswimmode;
    }

    public TransportItemRecordOld(byte[] r, ref int pos)
    {
        DateAdded = BinaryHelper.ReadDateTime(r, ref pos);
        Index = BinaryHelper.ReadInteger(r, ref pos);
        ShuffleIndex = BinaryHelper.ReadInteger(r, ref pos);
        TrackIndex = BinaryHelper.ReadInteger(r, ref pos);
        // Bit 1 is IsFromSwim, 2 is IsThumbsUp, 4 marks an auto-swim mode byte after the tracks,
        // and 8 is IsFromMix; for example, 13 sets swim, the mode byte and mix, but not thumbs up.
        var transportFlags = BinaryHelper.ReadByte(r, ref pos);
        IsFromSwim = (transportFlags & 1) != 0;
        IsThumbsUp = (transportFlags & 2) != 0;
        var hasAutoSwimMode = (transportFlags & 4) != 0;
        IsFromMix = (transportFlags & 8) != 0;

        // The track count comes first, then that many tracks are read one after another from the
        // shared position.
        Tracks = new TransportTrackRecordOldV2[BinaryHelper.ReadInteger(r, ref pos)];
        for (var i = 0; i < Tracks.Length; i++)
        {
            Tracks[i] = new TransportTrackRecordOldV2(r, ref pos);
        }

        if (hasAutoSwimMode)
        {
            AutoSwimMode = (TransportAutoSwimMode)BinaryHelper.ReadByte(r, ref pos);
        }
    }
}
