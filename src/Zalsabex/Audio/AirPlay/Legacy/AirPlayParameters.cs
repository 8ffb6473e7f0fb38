/*
 * Builds a volume text line from a decibel value.
 */
namespace Zalsabex.Audio.AirPlay.Legacy;
internal static class AirPlayParameters
{
    /// <summary>
    /// Invariant culture keeps a dot as the decimal mark, so -20 gives "volume: -20.0000".
    /// </summary>
    public static string Volume(double db) => "volume: " + db.ToString("0.0000", System.Globalization.CultureInfo.InvariantCulture);
}
