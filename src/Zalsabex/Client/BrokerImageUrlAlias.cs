using System;

namespace Zalsabex.Client;

/// <summary>
/// The `broker://` image-URL alias, which names a broker image independently
/// of the host it is served from and is spliced onto a reachable base URL
/// when the image is resolved.
/// </summary>
public static class BrokerImageUrlAlias
{
    /// <summary>
    /// `broker://` — the canonical scheme, used by the broker when authoring
    /// image URLs that should travel through a web view or external client.
    /// </summary>
    public const string Scheme = "broker://";

    /// <summary>
    /// True if <paramref name="url"/> names a broker image by alias.
    /// </summary>
    public static bool IsBrokerUrl( string url ) =>
        url != null && url.StartsWith( Scheme, StringComparison.Ordinal );

    /// <summary>
    /// Splice an addressable core-HTTP base onto an alias, returning the URL the
    /// viewer's machine can fetch. Returns null if <paramref name="url"/> isn't
    /// an alias (caller should pass it through unchanged) or the base is null.
    /// </summary>
    public static string Splice( string url, string baseUrl )
    {
        if( !IsBrokerUrl( url ) || baseUrl == null )
            return null;
        return baseUrl + url.Substring( Scheme.Length );
    }
}
