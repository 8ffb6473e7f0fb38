/*
 * Reads single values from a receiver's property-list bytes, returning null when the data is
 * empty, cannot be parsed, is not a dictionary, or lacks the key with the expected number type.
 */
using Claunia.PropertyList;
using Zalsabex.Audio.AirPlay.Legacy;

namespace Zalsabex.Audio.AirPlay;

internal static class AirPlayInfoPlist
{
    internal static double? ParseInitialVolume(byte[]? infoPlist)
    {
        if (infoPlist == null || infoPlist.Length == 0) return null;
        try
        {
            if (PropertyListParser.Parse(infoPlist) is not NSDictionary root) return null;
            // A boolean NSNumber is rejected, so a true or false stored under initialVolume is not
            // read as 1 or 0.
            if (!root.TryGetValue("initialVolume", out var value) || value is not NSNumber number || number.GetNSNumberType() == NSNumber.BOOLEAN) return null;
            return number.ToDouble();
        }
        catch (Exception) { return null; }
    }

    internal static AirPlayStatusFlags? ParseStatusFlags(byte[]? infoPlist)
    {
        if (infoPlist == null || infoPlist.Length == 0) return null;
        try
        {
            if (PropertyListParser.Parse(infoPlist) is not NSDictionary root) return null;
            if (!root.TryGetValue("statusFlags", out var value) || value is not NSNumber number || number.GetNSNumberType() != NSNumber.INTEGER) return null;
            // Only integer numbers pass, and the long is cast through uint before it becomes the
            // flags value.
            return (AirPlayStatusFlags)(uint)number.ToLong();
        }
        catch (Exception) { return null; }
    }
}
