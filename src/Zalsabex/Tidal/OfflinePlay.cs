/*
 * Serializes one offline play record into a JDictionary with fixed keys. Duration is written as
 * deliveredDuration and Date as playDate, and playlistUuid is added only when it is non-null.
 */
using System;
using Base;

namespace Zalsabex.Tidal;

public class OfflinePlay
{
    public string TrackId { get; set; }
    public SoundQuality SoundQuality { get; set; }
    public double Duration { get; set; }
    public DateTime Date { get; set; }
    private string PlaylistUuid { get; set; }

    public object ToJson()
    {
        JDictionary result = new()
        {
            ["trackId"] = TrackId,
            ["soundQuality"] = SoundQuality,
            ["deliveredDuration"] = Duration,
            ["playDate"] = Date
        };
        if (PlaylistUuid != null)
            result["playlistUuid"] = PlaylistUuid;
        return result;
    }
}
