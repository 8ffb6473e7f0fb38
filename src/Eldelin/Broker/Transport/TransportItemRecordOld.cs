/*
 * Decodes an older binary layout of a queue item with its tracks into settable properties; only
 * reading is provided here. Fields are read in a fixed order: date, three indexes, a flag byte,
 * the track count and the tracks, then an optional trailing byte.
 */
using System;

namespace Eldelin.Broker.Transport;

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

    public TransportItemRecordOld(TransportTrackRecordOldV2[] tracks, DateTime dateadded, bool isfromswim = false, bool isfrommix = false, int index = -1, int shuffleindex = -1, int trackindex = 0, bool isthumbsup = false, TransportAutoSwimMode? autoswimmode=default(TransportAutoSwimMode?))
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

        // Bit 0x1 is IsFromSwim, 0x2 is IsThumbsUp, 0x4 means an auto-swim mode byte follows the
        // tracks, and 0x8 is IsFromMix; flags 0x5, for example, give a swim item with an auto-swim
        // mode.
        var flags = BinaryHelper.ReadByte(r, ref pos);
        IsFromSwim = (flags & 0x1) != 0;
        IsThumbsUp = (flags & 0x2) != 0;
        var hasAutoSwimMode = (flags & 0x4) != 0;
        IsFromMix  = (flags & 0x8) != 0;

        Tracks = new TransportTrackRecordOldV2[BinaryHelper.ReadInteger(r, ref pos)];
        for (var x = 0; x < Tracks.Length; x++)
            Tracks[x] = new TransportTrackRecordOldV2(r, ref pos);

        // Read only after all the tracks, because this byte sits at the end of the record.
        if (hasAutoSwimMode)
            AutoSwimMode = (TransportAutoSwimMode)BinaryHelper.ReadByte(r, ref pos);
    }
}
