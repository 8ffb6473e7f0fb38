/*
 * Decodes a base64 manifest into JSON and fills the fields that match its ManifestType.
 * External-URL manifests get a nested manifest type and a URL list. Basic streams get codecs,
 * encryption and asset URLs. HLS and DASH keep only the raw JSON. Fields belonging to other types
 * stay null, so ManifestType should be checked before reading them.
 */
using System.Collections.Generic;
using System.Text;
using Base;
using Zalsabex.JSONExtensions;
using static Zalsabex.Tidal.TidalUtils;

namespace Zalsabex.Tidal;

public class PlaybackManifest
{
    public ManifestType ManifestType{get;set;}

    // External URL
    public ManifestType? ExternalManifestType { get; set; }
    public IList<string> ManifestUrls { get; set; }

    // Basic stream
    public string AssetType { get; set; }
    public IList<string> Codecs { get; set; }
    public EncryptionType? EncryptionType { get; set; }
    public string KeyId { get; set; }
    public IList<string> AssetUrls { get; set; }

    public JDictionary OriginalJson { get; set; }

    public static PlaybackManifest Parse(string base64, ManifestType type)
    {
        // Invalid base64 makes FromBase64String throw FormatException. The bytes are read as UTF-8
        // JSON text, and a decoded value that is not a JDictionary throws InvalidCastException.
        var bytes = System.Convert.FromBase64String(base64);
        var json = (JDictionary)JSON.JsonDecode(Encoding.UTF8.GetString(bytes));

        if(type == ManifestType.ExternalManfifestUrl)
        {
            return new()
            {
                ManifestType = type,
                ExternalManifestType = ParseManifestType(json.GetString("mimeType")),
                ManifestUrls = json.GetList("urls", x => x.ToString()),
                OriginalJson = json
            };
        }
        else if(type == ManifestType.BasicTidalStream)
        {
            return new()
            {
                ManifestType = type,
                AssetType = json.GetOptString("mimeType"),
                Codecs = json.GetList("codecs", x => x.ToString()),
                EncryptionType = ParseEncryptionType(json.GetOptString("encryptionType")),
                KeyId = json.GetOptString("keyId"),
                AssetUrls = json.GetList("urls", x => x.ToString()),
                OriginalJson = json
            };
        }
        else if(type == ManifestType.HttpLiveStreaming)
        {
            return new()
            {
                ManifestType = type,
                OriginalJson = json
            };
        }
        else if(type == ManifestType.Dash)
        {
            return new()
            {
                ManifestType = type,
                OriginalJson = json
            };
        }
        else
        {
            // Reached only for a ManifestType value without a branch above, which
            // ParseManifestType never returns because it yields only the four handled types.
            throw new System.ArgumentException("Manifest type");
        }
    }
}
