/*
 * Keeps two process-wide static maps. One maps each sentinel URL to its integration Entry;
 * Register, RegisterInline and Lookup use it. The other maps each asset authority root to a
 * responder; RegisterAssetAuthority fills it and ResolveAssetAsync reads it. ResolveAssetAsync
 * finds the responder by the request URL's root and hands it a completion wrapper that lets the
 * caller's callback run only once. WebViewAssetResponse carries the result, with one shared
 * NotFound instance for every miss.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Base;

namespace QuameRio.WebView;

public static class WebViewRegistry
{
    /// <summary>
    /// Keys are exact sentinel URLs compared ordinally, so URLs differing only in case are separate
    /// entries.
    /// </summary>
    private static readonly Dictionary<string, Entry> _byUrl = new Dictionary<string, Entry>(StringComparer.Ordinal);
    private static readonly Dictionary<string, Action<string, WebViewAssetCompletion>> _assetAuthorities =
        new Dictionary<string, Action<string, WebViewAssetCompletion>>(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Add fills every field once from its arguments.
    /// </summary>
    public sealed class Entry
    {
        public string SentinelUrl;
        public Func<WebViewConnection> Create;
        public string ShimJs;

        public string PageHtml;

        public Zendazo.WebViewIntegrationCardinality Cardinality;
        public string ContractVersion;

        /// <summary>
        /// Only inline integrations carry PageHtml; RegisterInline turns a null page into an empty
        /// one so the entry stays inline.
        /// </summary>
        public bool IsHosted => PageHtml == null;

        /// <summary>
        /// Inline entries have no separate document, so this is null for them.
        /// </summary>
        public string ContentUrl => IsHosted
            ? WebViewHostedContent.DocumentUrl(SentinelUrl, ContractVersion)
            : null;

    }

    /// <summary>
    /// Returns null when OriginTrustPolicy cannot parse the URL; otherwise returns the authority it
    /// reports.
    /// </summary>
    internal static string AuthorityName(string sentinelUrl)
    {
        if (!OriginTrustPolicy.TryParse(sentinelUrl, out _, out string authority, out _))
            return null;
        return authority;
    }

    /// <summary>
    /// Passes a null page, so the stored entry is hosted and gets a ContentUrl.
    /// </summary>
    public static void Register(string sentinelUrl, Func<WebViewConnection> create, string shimJs,
        Zendazo.WebViewIntegrationCardinality cardinality = Zendazo.WebViewIntegrationCardinality.SharedConnection,
        string contractVersion = null)
    {
        Add(sentinelUrl, create, shimJs, pageHtml: null, cardinality, contractVersion);
    }

    public static void RegisterInline(string sentinelUrl, Func<WebViewConnection> create, string shimJs,
        string pageHtml, Zendazo.WebViewIntegrationCardinality cardinality = Zendazo.WebViewIntegrationCardinality.SharedConnection,
        string contractVersion = null)
    {
        Add(sentinelUrl, create, shimJs, pageHtml ?? "", cardinality, contractVersion);
    }

    /// <summary>
    /// A null sentinelUrl throws ArgumentNullException from the dictionary before anything is
    /// stored.
    /// </summary>
    private static void Add(string sentinelUrl, Func<WebViewConnection> create, string shimJs,
        string pageHtml, Zendazo.WebViewIntegrationCardinality cardinality, string contractVersion)
    {
        // The first registration for a URL wins; later ones are logged and dropped.
        if (_byUrl.ContainsKey(sentinelUrl))
        {
            Log.WriteWarning("[WebView] duplicate integration registration for sentinel URL '{0}' — keeping first",
                new object[] { sentinelUrl });
            return;
        }
        // A dev override on a hosted page turns on verbose handshake logging.
        if (pageHtml == null && WebViewDevUrlOverride.For(sentinelUrl, contractVersion) != null)
            WebViewHandshake.Verbose = true;
        _byUrl[sentinelUrl] = new Entry
        {
            SentinelUrl = sentinelUrl,
            Create = create,
            ShimJs = shimJs,
            PageHtml = pageHtml,
            Cardinality = cardinality,
            ContractVersion = contractVersion,
        };
    }

    /// <summary>
    /// Needs an exact ordinal match; a null or unregistered URL gives null rather than throwing.
    /// </summary>
    public static Entry Lookup(string url) =>
        url != null && _byUrl.TryGetValue(url, out var entry) ? entry : null;

    public static void RegisterAssetAuthority(
        string authority,
        Action<string, WebViewAssetCompletion> respond)
    {
        if (string.IsNullOrWhiteSpace(authority))
            throw new ArgumentNullException(nameof(authority));
        if (respond == null)
            throw new ArgumentNullException(nameof(respond));
        var key = AuthorityOf(authority) ?? authority;
        // An authority that matches a sentinel URL key is refused, keeping asset serving and
        // integrations apart.
        if (_assetAuthorities.ContainsKey(key) || _byUrl.ContainsKey(key))
        {
            Log.WriteWarning(
                "[WebView] duplicate asset authority '{0}' — keeping first",
                new object[] { key });
            return;
        }
        _assetAuthorities[key] = respond;
    }

    public static void ResolveAssetAsync(
        string url,
        WebViewAssetCompletion done)
    {
        // With no callback there is nothing to answer, so the responder is not called at all.
        if (done == null)
            return;
        var authority = AuthorityOf(url);
        if (authority == null)
        {
            done(WebViewAssetResponse.NotFound);
            return;
        }
        if (!_assetAuthorities.TryGetValue(
                authority,
                out var respond))
        {
            done(WebViewAssetResponse.NotFound);
            return;
        }
        // Wraps the completion so done runs at most once, even if the authority both completes and
        // then throws, or completes twice.
        int fired = 0;
        var once = new WebViewAssetCompletion(result =>
        {
            // The first call swaps 0 to 1 and goes on; every later call sees 1 and only logs, even
            // when calls race on different threads.
            if (Interlocked.Exchange(ref fired, 1) != 0)
            {
                Log.WriteWarning(
                    "[WebView] {0} '{1}' completed twice for '{2}' — ignoring",
                    new object[]
                    {
                        "asset authority",
                        authority,
                        url
                    });
                return;
            }
            // A null result is reported as NotFound, so callers always get a response.
            done(result ?? WebViewAssetResponse.NotFound);
        });
        try
        {
            // The responder may call once right away or later; ResolveAssetAsync returns without
            // waiting.
            respond(url, once);
        }
        catch (Exception ex)
        {
            Log.WriteWarning(
                "[WebView] {0} '{1}' threw for '{2}': {3}",
                new object[]
                {
                    "asset authority",
                    authority,
                    url,
                    ex.Message
                });
            // If the responder already completed before throwing, this call is just the logged
            // duplicate.
            once(WebViewAssetResponse.NotFound);
        }
    }

    internal static string AuthorityOf(string url)
    {
        if (string.IsNullOrWhiteSpace(url))
            return null;
        var value = url.Trim();
        var schemeEnd = value.IndexOf(
            "://",
            StringComparison.Ordinal);
        if (schemeEnd <= 0)
            return null;
        var authorityEnd = value.IndexOf(
            '/',
            schemeEnd + 3);
        var root = authorityEnd < 0
            ? value
            : value.Substring(0, authorityEnd);
        return root.Length > schemeEnd + 3 ? root : null;
    }
}

public sealed class WebViewAssetResponse
{
    public int Status { get; private set; }
    public string ContentType { get; private set; }
    public byte[] Body { get; private set; }

    /// <summary>
    /// Any status but 404 counts as found.
    /// </summary>
    public bool IsFound => Status != 404;

    /// <summary>
    /// Always status 200; a null body becomes an empty array so Body is never null here.
    /// </summary>
    public static WebViewAssetResponse Serve(
        byte[] body,
        string contentType) =>
        new WebViewAssetResponse
        {
            Status = 200,
            Body = body ?? Array.Empty<byte>(),
            ContentType = contentType
        };

    /// <summary>
    /// One shared instance is handed out for every miss, the thrown-responder case and null
    /// results.
    /// </summary>
    public static readonly WebViewAssetResponse NotFound =
        new WebViewAssetResponse
        {
            Status = 404,
            Body = Array.Empty<byte>(),
            ContentType = "text/plain"
        };
}

/// <summary>Answers one asset request; called once.</summary>
public delegate void WebViewAssetCompletion(WebViewAssetResponse result);
