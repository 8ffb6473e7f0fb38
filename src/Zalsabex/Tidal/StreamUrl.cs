/*
 * Parses a stream URL response. url and trackId are read with GetString, and soundQuality is
 * mapped through ParseSoundQuality, which throws on unknown codes. Play time left and
 * EncryptionKey are optional, and EncryptionKey comes from the key encryptionString.
 */
using Zalsabex.JSONExtensions;
using static Zalsabex.Tidal.TidalUtils;

namespace Zalsabex.Tidal;

public class StreamUrl
{
    public string Url { get; set; }
    public string TrackId { get; set; }
    public int? PlayTimeLeftInMinutes { get; set; }
    public SoundQuality SoundQuality { get; set; }
    public string EncryptionKey { get; set; }

    public static StreamUrl Parse(object o)
    {
        return new()
        {
            Url = o.GetString("url"),
            TrackId = o.GetString("trackId"),
            PlayTimeLeftInMinutes = o.GetOptInt("playTimeLeftInMinutes"),
            SoundQuality = ParseSoundQuality(o.GetString("soundQuality")),
            EncryptionKey = o.GetOptString("encryptionString")
        };
    }
}
