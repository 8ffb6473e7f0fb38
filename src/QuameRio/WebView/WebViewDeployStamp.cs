namespace QuameRio.WebView;

/// <summary>
/// Decisions about redeployed WebView documents: reading a deploy HEAD answer, whether a
/// reload is safe, and whether two document URLs name the same document.
/// </summary>
public static class WebViewDeployStamp
{
    public enum DeployProbeReading
    {
        /// <summary>A 2xx carrying a well-formed validator.</summary>
        Validator,
        /// <summary>304 Not Modified.</summary>
        Unchanged,
        /// <summary>Anything else: a non-2xx answer, or one with no usable validator.</summary>
        SayNothing,
    }

    /// <summary>
    /// The host's HEAD probe for an absolute document URL; it calls back with the current
    /// validator, or null when nothing can answer.
    /// </summary>
    public static Action<string, string?, Action<string?>>? Probe;

    /// <summary>The header's validator token (trimmed, weak prefix kept), or null when the
    /// header is missing, blank or an empty tag.</summary>
    public static string? ValidatorIn(string? etagHeader)
    {
        if (string.IsNullOrWhiteSpace(etagHeader)) return null;
        var t = etagHeader.Trim();
        // A weak tag is checked without its "W/" prefix, but the prefix is kept in the return
        // value.
        var bare = t.StartsWith("W/", StringComparison.Ordinal) ? t[2..].Trim() : t;
        // Both W/"" and "" count as no validator.
        if (bare.Length == 0 || bare == "\"\"") return null;
        return t;
    }

    /// <summary>
    /// Pure reading of a deploy HEAD answer: 304 is UNCHANGED; a 2xx with a well-formed
    /// validator returns it; anything else is <see cref="DeployProbeReading.SayNothing"/>.
    /// </summary>
    public static DeployProbeReading ReadHead(int status, string? etag, out string? validator)
    {
        validator = null;
        // A 304 is read before the 2xx check and carries no validator.
        if (status == 304) return DeployProbeReading.Unchanged;

        if (status < 200 || status > 299) return DeployProbeReading.SayNothing;

        validator = ValidatorIn(etag);
        return validator is null ? DeployProbeReading.SayNothing : DeployProbeReading.Validator;
    }

    /// <summary>
    /// The reload guard: a host that owns its display widget must not reload a page that is
    /// live.
    /// </summary>
    public static bool SafeToReload(bool ownedByAWidget, bool pageLive) =>
        !(ownedByAWidget && pageLive);

    /// <summary>True when the document a live page is loaded with is not the document the
    /// address now asks for, compared on <see cref="CanonicalDocumentUrl"/>.</summary>
    public static bool PointedElsewhere(string loadedUrl, string currentUrl)
    {
        var loaded = CanonicalDocumentUrl(loadedUrl);
        var current = CanonicalDocumentUrl(currentUrl);
        // If either URL fails to canonicalise, the answer is false, so an unknown URL never
        // triggers a move.
        return loaded is not null && current is not null
            && !string.Equals(loaded, current, StringComparison.Ordinal);
    }

    /// <summary>
    /// True when both URLs have the same non-null <see cref="CanonicalDocumentUrl"/>.
    /// </summary>
    public static bool SameDocumentUrl(string? a, string? b)
    {
        var ca = CanonicalDocumentUrl(a);
        // Two null or blank URLs are not the same document.
        return ca is not null && ca == CanonicalDocumentUrl(b);
    }

    /// <summary>
    /// A document URL's comparable form: query and fragment removed, a trailing
    /// <c>index.html</c> spelled the same as the route's directory URL, trailing slashes
    /// trimmed, and the whole lower-cased.
    /// </summary>
    public static string? CanonicalDocumentUrl(string? url)
    {
        if (string.IsNullOrWhiteSpace(url)) return null;
        var t = url.Trim();
        // The query and fragment are cut before the index.html check, so "/a/index.html?x" still
        // matches "/a/".
        var cut = t.IndexOfAny(new[] { '?', '#' });
        if (cut >= 0) t = t[..cut];
        if (t.EndsWith("/index.html", StringComparison.OrdinalIgnoreCase))
            t = t[..^"index.html".Length];
        return t.TrimEnd('/').ToLowerInvariant();
    }
}
