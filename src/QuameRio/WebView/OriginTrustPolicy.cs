using System.Collections.Generic;

namespace QuameRio.WebView;

/// <summary>
/// The one rule for what a shell will SAY TO and ACT ON FOR a page, stated once. Exposed as
/// static, side-effect-free functions so a harness can exercise it directly. Both directions —
/// sending to a page and routing from it — consult the same predicate.
/// </summary>
public static class OriginTrustPolicy
{
    /// <summary>The app's own asset scheme.</summary>
    public const string AppScheme = "app";

    public static bool IsTrusted(string origin, IEnumerable<string> integrationOrigins)
    {
        if (IsAppSchemeOnly(origin)) return true;

        string scheme, host;
        int    port;
        if (TryParse(origin, out scheme, out host, out port) == false) return false;

        if (IsBaseline(scheme, host)) return true;

        if (integrationOrigins != null)
        {
            foreach (string pattern in integrationOrigins)
            {
                if (Matches(pattern, scheme, host, port)) return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The decision for a navigation: the blank document and trusted origins load in the surface,
    /// everything else gets <paramref name="offOrigin"/>.
    /// </summary>
    public static ExternalNavigationPolicy DecideNavigation(string url,
                                                            IEnumerable<string> trustedOrigins,
                                                            ExternalNavigationPolicy offOrigin)
    {
        // about:blank is allowed even though it has no "://" and could never be trusted by
        // IsTrusted.
        if (IsBlankDocument(url) == false && IsTrusted(url, trustedOrigins) == false) return offOrigin;
        return ExternalNavigationPolicy.Allow;
    }

    /// <summary>The blank document is allowed to load in the surface.</summary>
    private static bool IsBlankDocument(string url)
        => string.Equals(url, "about:blank", System.StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// True when any origin in the list is not part of the baseline set.
    /// </summary>
    public static bool HasNonBaselineOrigin(IEnumerable<string> origins)
    {
        if (origins == null) return false;
        foreach (string origin in origins)
        {
            string scheme, host;
            int    port;
            // Entries that do not parse are skipped here, not counted as non-baseline.
            if (TryParse(origin, out scheme, out host, out port) == false) continue;
            if (IsBaseline(scheme, host) == false) return true;
        }
        return false;
    }

    /// <summary>True for exactly <c>app://</c> with nothing after it (case-insensitive, trimmed).</summary>
    public static bool IsAppSchemeOnly(string origin)
    {
        if (origin == null) return false;
        string o = origin.Trim();
        if (o.Length != AppScheme.Length + 3) return false;
        return o.StartsWith(AppScheme + "://", System.StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>The always-permitted set: the app scheme, and localhost / 127.0.0.1 / ::1 on
    /// http or https. Nothing broader than this is hard-coded; other grants come only from a
    /// surface's own origins, checked by <see cref="Matches"/>.</summary>
    public static bool IsBaseline(string scheme, string host)
    {
        // Ordinal comparison is enough because TryParse already lower-cases the scheme.
        if (scheme == AppScheme) return true;

        if (scheme == "http" || scheme == "https")
        {
            if (host != null && LoopbackHosts.Contains(host)) return true;
        }
        return false;
    }

    /// <summary>One pattern, one origin. A host pattern "*." + suffix covers any subdomain of
    /// that suffix; otherwise the host must match exactly (port pinned when supplied).</summary>
    private static bool Matches(string pattern, string scheme, string host, int port)
    {
        string pScheme, pHost;
        int    pPort;
        if (TryParse(pattern, out pScheme, out pHost, out pPort) == false) return false;
        if (string.Equals(pScheme, scheme, System.StringComparison.OrdinalIgnoreCase) == false) return false;
        if (pPort != -1 && pPort != port) return false;

        if (pHost != null && pHost.StartsWith("*.", System.StringComparison.Ordinal))
        {
            // NEVER A WHOLE TLD: the wildcard suffix must have at least two labels.
            string suffix = pHost.Substring(1); // ".zalsabex.app"
            // "*.app" leaves ".app", a single label, so it matches nothing; "*.zalsabex.app" leaves
            // two labels.
            if (CountLabels(suffix) < 2) return false;
            // The host must be longer than the suffix and end with the leading dot, so
            // "zalsabex.app" itself is not covered by "*.zalsabex.app" and "evilzalsabex.app" is not
            // either.
            return host != null && host.Length > suffix.Length &&
                   host.EndsWith(suffix, System.StringComparison.OrdinalIgnoreCase);
        }
        return string.Equals(pHost, host, System.StringComparison.OrdinalIgnoreCase);
    }

    private static int CountLabels(string dottedSuffix)
    {
        int n = 0;
        foreach (string label in dottedSuffix.Split('.'))
        {
            if (label.Length > 0) n++;
        }
        return n;
    }

    /// <summary>The hand-off allow-list — which schemes the shell lets the OS act on:
    /// "http"/"https" and "mailto". Default DENY: a URL with no recognisable scheme is refused.</summary>
    public static bool MayHandOffToTheOs(string url)
    {
        if (string.IsNullOrWhiteSpace(url)) return false;
        int colon = url.IndexOf(':');
        // Colon at index 0 or missing means no scheme, which is refused.
        if (colon <= 0) return false;
        string scheme = url.Substring(0, colon).ToLowerInvariant();
        return scheme == "http" || scheme == "https" || scheme == "mailto";
    }

    // ─── Host parsing ─────────────────────────────────────────────────────────────────────
    // No System.Uri: a policy decision must be reproducible to the byte.

    private static readonly HashSet<string> LoopbackHosts = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase)
    {
        // HOST-ONLY SHAPES. TryParse splits the port out of the authority, so an entry with a
        // port baked in could never match.
        "localhost", "127.0.0.1", "::1", "[::1]"
    };

    /// <summary>The characters that end an http/https authority; everything after the first one is
    /// path, query or fragment and is not consulted.</summary>
    private static readonly char[] AuthorityTerminators = new char[] { '/', '?', '#', '\\' };

    private static bool _IsAllDigits(string s)
    {
        if (string.IsNullOrEmpty(s)) return false;
        foreach (char c in s)
        {
            // Only ASCII digits count, because int.TryParse would also accept signs and
            // surrounding spaces.
            if (c < '0' || c > '9') return false;
        }
        return true;
    }

    /// <summary>
    /// Splits "scheme://host[:port][/path...]" into its parts, or returns false if there is no
    /// scheme separator. Host is lower-cased; port is -1 when absent.
    /// </summary>
    public static bool TryParse(string s, out string scheme, out string host, out int port)
    {
        scheme = null;
        host   = null;
        port   = -1;
        if (string.IsNullOrWhiteSpace(s)) return false;

        s = s.Trim();
        int sep = s.IndexOf("://", System.StringComparison.Ordinal);
        // sep <= 0 rejects both a missing "://" and one with no scheme before it.
        if (sep <= 0) return false;

        scheme = s.Substring(0, sep).ToLowerInvariant();
        string rest = s.Substring(sep + 3);

        // The AUTHORITY is everything before the first '/', '?', '#' or '\', so a colon in the
        // path can never be read as a port.
        int term = rest.IndexOfAny(AuthorityTerminators);
        if (term >= 0) rest = rest.Substring(0, term);
        if (rest.Length == 0) return false;

        // Userinfo is dropped: only what follows the last '@' is the host.
        int at = rest.LastIndexOf('@');
        // LastIndexOf means "a@b@host" still yields "host".
        if (at >= 0) rest = rest.Substring(at + 1);

        int colon = rest.LastIndexOf(':');
        int bracketEnd = rest.LastIndexOf(']');
        // A colon inside an IPv6 bracket is not a port: in "[::1]:8080" the last ':' comes after
        // ']' and is taken as the port, while in "[::1]" it comes before and is not.
        if (colon > bracketEnd && colon >= 0)
        {
            string portText = rest.Substring(colon + 1);
            int parsedPort;
            // A port that is NOT all digits is a host that does not match rather than a host with a port.
            if (_IsAllDigits(portText)
                && int.TryParse(portText, out parsedPort) && parsedPort >= 0 && parsedPort <= 65535)
            {
                port = parsedPort;
                rest = rest.Substring(0, colon);
            }
            else
            {
                // A bare IPv6 without brackets, such as "::1", lands here, because its trailing
                // "1" counts as a port and ":" is left as the host.
                return false;
            }
        }

        host = rest.ToLowerInvariant();

        // An empty host is not a host in any scheme this matcher accepts.
        if (host.Length == 0) return false;

        // A TRAILING DOT is denied outright, so an exact pattern cannot be dodged with it.
        if (host.EndsWith(".", System.StringComparison.Ordinal)) return false;
        return true;
    }
}
