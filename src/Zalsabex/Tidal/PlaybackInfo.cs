/*
 * Parses a playback-info response. The manifest MIME type is mapped to a ManifestType, and that
 * type decides how PlaybackManifest.Parse decodes the base64 manifest. An unrecognised MIME type
 * or audio quality string throws ArgumentException from TidalUtils.
 */
using Zalsabex.JSONExtensions;
using static Zalsabex.Tidal.TidalUtils;

namespace Zalsabex.Tidal;

public class PlaybackInfo
{
    public string TrackId { get; set; }
    public string OriginalManifestType { get; set; }
    public SoundQuality SoundQuality { get; set; }
    public string AssetPresentation { get; set; }
    public ManifestType ManifestType { get; set; }
    public PlaybackManifest Manifest { get; set; }

    public static PlaybackInfo Parse(object o)
    {
        var manifestMimeType = o.GetString("manifestMimeType");
        // The type is computed once and used both for the ManifestType property and for decoding,
        // so the two always agree.
        var manifestType = ParseManifestType(manifestMimeType);
        return new()
        {
            TrackId = o.GetString("trackId"),
            OriginalManifestType = manifestMimeType,
            SoundQuality = ParseSoundQuality(o.GetString("audioQuality")),
            AssetPresentation = o.GetString("assetPresentation"),
            ManifestType = manifestType,
            Manifest = PlaybackManifest.Parse(o.GetString("manifest"), manifestType)
        };
    }
}
