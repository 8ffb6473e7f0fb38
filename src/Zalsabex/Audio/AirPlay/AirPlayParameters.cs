/*
 * Formats decibels as an invariant-culture volume parameter line, e.g. "volume: -15.0000".
 */
using System.Globalization;

namespace Zalsabex.Audio.AirPlay;

internal static class AirPlayParameters
{
    public static string Volume(double db) => $"volume: {db.ToString("0.0000", CultureInfo.InvariantCulture)}";
}
