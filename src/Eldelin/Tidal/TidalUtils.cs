/*
 * Converts the service's string codes for sound quality, manifest MIME type and encryption into
 * enums, and converts sound quality back into a string. Any input not listed in a switch or if
 * chain throws ArgumentException.
 */
namespace Eldelin.Tidal {
    using System;

    public static class TidalUtils {
        /// <summary>
        /// Both "HI_RES" and "LOSSLESS_HD" map to HiRes, and both null and "NONE" map to None.
        /// Matching is case-sensitive, so "lossless" throws.
        /// </summary>
        public static SoundQuality ParseSoundQuality(string quality) {
            switch (quality) {
            case "HI_RES":      return SoundQuality.HiRes;
            case "LOSSLESS_HD": return SoundQuality.HiRes;
            case "LOSSLESS":    return SoundQuality.Lossless;
            case "HIGH":        return SoundQuality.High;
            case "LOW":         return SoundQuality.Low;
            case null:          return SoundQuality.None;
            case "NONE":        return SoundQuality.None;
            default:            throw new ArgumentException("quality");
            }
        }


        /// <summary>
        /// HiRes always becomes "HI_RES", so a value parsed from "LOSSLESS_HD" does not round-trip
        /// to its original string. An enum value outside the five listed throws.
        /// </summary>
        public static string SoundQualityToString(SoundQuality quality) {
            if (quality == SoundQuality.HiRes)   return "HI_RES";
            if (quality == SoundQuality.Lossless)return "LOSSLESS";
            if (quality == SoundQuality.High)    return "HIGH";
            if (quality == SoundQuality.Low)     return "LOW";
            if (quality == SoundQuality.None)    return "NONE";
            throw new ArgumentException("quality");
        }

        /// <summary>
        /// Two MIME types map to HttpLiveStreaming. A null mime_type falls to the default branch
        /// and throws.
        /// </summary>
        public static ManifestType ParseManifestType(string mime_type) {
            switch(mime_type) {
            case "application/vnd.tidal.emu": return ManifestType.ExternalManfifestUrl;
            case "application/vnd.tidal.bts": return ManifestType.BasicTidalStream;
            case "application/vnd.apple.mpegurl": return ManifestType.HttpLiveStreaming;
            case "application/x-mpegurl": return ManifestType.HttpLiveStreaming;
            case "application/dash+xml": return ManifestType.Dash;
            default: throw new ArgumentException("mime type");
            }
        }

        /// <summary>
        /// Unlike ParseSoundQuality, a null input returns null rather than a None value, while
        /// "NONE" gives EncryptionType.None.
        /// </summary>
        public static EncryptionType? ParseEncryptionType(string encryption_type) {
            switch (encryption_type) {
            case null:      return null;
            case "NONE":    return EncryptionType.None;
            case "CENC_CENC": return EncryptionType.Cenc;
            default:        throw new ArgumentException("encryption_type");
            }
        }
    }
}
