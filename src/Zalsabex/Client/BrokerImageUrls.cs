using System;
using System.Linq;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client;

/// <summary>
/// The host-time answer for the alias — registered as the web view's core
/// base-URL source when the module loads, so hosted content can resolve
/// `broker://` image URLs whenever it asks.
/// </summary>
public static class BrokerImageUrls
{
    /// <summary>
    /// Runs once, before any other code in this module is used, so the source is set before any web
    /// view can ask.
    /// </summary>
    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void Init()
    {
        // Assigned whether or not a core is there yet: the source is asked at call time.
        QuameRio.WebView.WebViewHostedContent.CoreBaseUrlSource = BrokerBaseUrl;
        Base.Log.WriteInfo( "[WebView] broker base-url source registered" );
    }

    /// <summary>
    /// Reachable base URL for the host's selected core, without a trailing
    /// slash so `Splice`'s prefix concates to a single `/`.
    ///
    /// Resolved from the broker the client is connected to: when that is not
    /// the local broker, the matching remote broker's base URL is used,
    /// otherwise the local broker's own. Returns null when there is no local
    /// broker or no base URL is known.
    /// </summary>
    public static string BrokerBaseUrl()
    {
        if( RootBase.Instance is not { LocalBroker: { } localBroker } root )
            return null;

        Zalsabex.Broker.Api.Broker connected = root.Broker;
        // A null remote broker list, or no matching broker, leaves baseUrl null. The warning below
        // then reports it.
        string baseUrl = ( connected != null && connected.BrokerId != localBroker.BrokerId )
            ? localBroker.DistributedBroker?.AllRemoteBrokers?
                .FirstOrDefault( x => x.BrokerId == connected.BrokerId )?.BaseUrl
            : localBroker.LocalBaseUrl;
        if( string.IsNullOrEmpty( baseUrl ) )
        {
            Base.Log.WriteWarning( "[WebView] no addressable broker for this client" );
            return null;
        }
        return baseUrl.TrimEnd( '/' );
    }

    /// <summary>
    /// Bind a broker image URL (alias or already-resolved CDN template) to a
    /// target pixel count, replacing `__ZALSABEX_IMAGE_SIZE__` with the count.
    /// Returns null for an empty URL, a non-positive count or an alias that
    /// cannot be resolved.
    /// </summary>
    public static string ImageUrlFromBrokerUrl( string brokerUrl, int pixels )
    {
        if( string.IsNullOrEmpty( brokerUrl ) || pixels <= 0 )
            return null;
        string resolved = _Resolve( brokerUrl );
        if( resolved == null )
            return null;
        // For example, with pixels 300, ".../img/__ZALSABEX_IMAGE_SIZE__" becomes ".../img/300". A
        // URL without the token is returned unchanged.
        return resolved.Replace( "__ZALSABEX_IMAGE_SIZE__", pixels.ToString() );
    }

    /// <summary>
    /// Turn a `broker://...` alias into the URL the viewer's machine can actually
    /// fetch. Pass-through for any URL that isn't an alias. Returns null when the
    /// alias can't be resolved.
    /// </summary>
    private static string _Resolve( string url )
    {
        if( !BrokerImageUrlAlias.IsBrokerUrl( url ) )
            return url;

        string baseUrl = BrokerBaseUrl();
        if( baseUrl == null )
        {
            Base.Log.WriteWarning( "[WebView] broker-image: no addressable broker for '{0}'", url );
            return null;
        }
        return BrokerImageUrlAlias.Splice( url, baseUrl );
    }
}
