/*
 * Converts between API string codes and the SoundQuality, ManifestType and EncryptionType enums.
 * Each parser matches exact, case-sensitive strings and throws ArgumentException on anything
 * unrecognised. The exceptions are null input, which gives SoundQuality.None or a null
 * EncryptionType.
 */
using System;

namespace Zalsabex.Tidal;

public static class TidalUtils
{
    /// <summary>
    /// Two codes map to HiRes, so the round trip loses detail. "LOSSLESS_HD" parses to HiRes, and
    /// SoundQualityToString turns that back into "HI_RES".
    /// </summary>
    public static SoundQuality ParseSoundQuality(string quality)
    {
        return quality switch
        {
            "HI_RES_LOSSLESS" => SoundQuality.HiResLossless,
            "HI_RES" => SoundQuality.HiRes,
            "LOSSLESS_HD" => SoundQuality.HiRes,
            "LOSSLESS" => SoundQuality.Lossless,
            "HIGH" => SoundQuality.High,
            "LOW" => SoundQuality.Low,
            null => SoundQuality.None,
            "NONE" => SoundQuality.None,
            _ => throw new ArgumentException("quality"),
        };
    }

    /// <summary>
    /// The reverse of ParseSoundQuality for the six named values. Any other enum value throws
    /// ArgumentException.
    /// </summary>
    public static string SoundQualityToString(SoundQuality quality)
    {
        return quality switch
        {
            SoundQuality.HiResLossless => "HI_RES_LOSSLESS",
            SoundQuality.HiRes => "HI_RES",
            SoundQuality.Lossless => "LOSSLESS",
            SoundQuality.High => "HIGH",
            SoundQuality.Low => "LOW",
            SoundQuality.None => "NONE",
            _ => throw new ArgumentException("quality"),
        };
    }

    /// <summary>
    /// Both the Apple and the generic HLS MIME types map to HttpLiveStreaming, and PlaybackInfo
    /// keeps the original string in OriginalManifestType. Null has no case here, so it throws.
    /// </summary>
    public static ManifestType ParseManifestType(string mime_type)
    {
        return mime_type switch
        {
            "application/vnd.tidal.emu" => ManifestType.ExternalManfifestUrl,
            "application/vnd.tidal.bts" => ManifestType.BasicTidalStream,
            "application/vnd.apple.mpegurl" => ManifestType.HttpLiveStreaming,
            "application/x-mpegurl" => ManifestType.HttpLiveStreaming,
            "application/dash+xml" => ManifestType.Dash,
            _ => throw new ArgumentException("mime type"),
        };
    }

    public static EncryptionType? ParseEncryptionType(string encryption_type)
    {
        // Null means the value was not given and yields null, kept distinct from an explicit
        // "NONE", which yields EncryptionType.None.
        if (encryption_type == null)
            return null;
        else
        {
            return encryption_type switch
            {
                "NONE" => EncryptionType.None,
                "CENC_CENC" => EncryptionType.Cenc,
                _ => throw new ArgumentException("encryption_type"),
            };
        }
    }
}
