namespace QuameRio.WebView;

/// <summary>
/// A WebView integration's document URL on the core's web host, derived from its registered
/// <see cref="WebViewRegistry"/> sentinel.
/// </summary>
public static class WebViewHostedContent
{
    /// <summary>Supplies the core's base URL; null or blank when no core is addressable.</summary>
    public static Func<string?>? CoreBaseUrlSource;

    /// <summary>The core's base URL without a trailing slash, or null when there is none.</summary>
    public static string? CoreBaseUrl
    {
        get
        {
            string? url = null;
            try
            {
                // A source that throws is logged and treated as no core.
                url = CoreBaseUrlSource?.Invoke();
            }
            catch (Exception ex)
            {
                Base.Log.WriteWarning("[WebView] the core base-url source threw: {0}", ex.Message);
            }
            if (string.IsNullOrWhiteSpace(url)) return null;
            return url.Trim().TrimEnd('/');
        }
    }

    /// <summary>
    /// The document URL for a sentinel and optional contract, or null when the sentinel has
    /// no hosted route or no core is addressable.
    /// </summary>
    /// <param name="contractVersion">The per-item contract MAJOR.MINOR, or null.</param>
    /// <remarks>A developer override, when present, wins.</remarks>
    public static string? DocumentUrl(string sentinelUrl, string? contractVersion)
    {
        var devBase = WebViewDevUrlOverride.For(sentinelUrl, contractVersion);
        if (devBase != null) return devBase;

        var route = WebViewRegistry.AuthorityName(sentinelUrl);
        if (route == null)
        {
            Base.Log.WriteWarning("[WebView] '{0}' is not an app:// sentinel, so it has no hosted route", sentinelUrl ?? "(null)");
            return null;
        }

        var coreBase = CoreBaseUrl;
        if (coreBase == null)
        {
            Base.Log.WriteWarning("[WebView] no addressable core, so '{0}' has no document URL", sentinelUrl);
            return null;
        }

        return WebViewContractRoute.Compose(coreBase + "/webui", route, contractVersion);
    }
}
