/*
 * Rewrites a URL for logs, replacing each sensitive query or fragment value with a length marker
 * and leaving everything else as written. ForLog strips the fragment, recurses on the rest, and
 * sends the text after '?' or '#' to RedactParams, which splits on '&' and lets AppendPair redact
 * one pair at a time.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace Base;

/// <summary>
/// Keeps secret-shaped query/fragment parameters out of log text.
/// Names come from <see cref="SensitiveUrlParams"/>; the path is left visible so
/// the log still says which endpoint was requested.
/// </summary>
public static class AppUrlLogRedaction
{
    // <redacted:N> says a value was there without saying what it was.
    private const string RedactedPrefix = "<redacted:";

    [return: NotNullIfNotNull(nameof(url))]
    public static string? ForLog(string? url)
    {
        if (string.IsNullOrEmpty(url)) return url;

        // The fragment is split off before '?' is searched, so a '?' inside the fragment is never
        // taken as the query start; "a?code=x#state=yy" becomes
        // "a?code=<redacted:1>#state=<redacted:2>".
        var hash = url.IndexOf('#');
        if (hash >= 0)
            return ForLog(url[..hash]) + "#" + RedactParams(url[(hash + 1)..]);

        var q = url.IndexOf('?');
        if (q < 0) return url;

        var sb = new StringBuilder(url.Length);
        sb.Append(url, 0, q + 1);
        sb.Append(RedactParams(url[(q + 1)..]));
        return sb.ToString();
    }

    private static string RedactParams(string query)
    {
        var sb = new StringBuilder(query.Length);
        var i = 0;
        // Using <= lets an empty final segment pass through, so "a&" keeps its trailing '&', and
        // an empty query runs once and yields "".
        while (i <= query.Length)
        {
            var amp = query.IndexOf('&', i);
            if (amp < 0) amp = query.Length;
            AppendPair(sb, query, i, amp);
            if (amp < query.Length) sb.Append('&');
            i = amp + 1;
        }
        return sb.ToString();
    }

    private static void AppendPair(StringBuilder sb, string query, int start, int end)
    {
        var eq = query.IndexOf('=', start);
        // The '=' is searched past end, so an '=' found beyond end belongs to a later pair and
        // this pair is copied unchanged.
        if (eq < 0 || eq > end)
        {
            sb.Append(query, start, end - start);
            return;
        }

        var name = query.AsSpan(start, eq - start);
        if (!IsSensitive(name))
        {
            sb.Append(query, start, end - start);
            return;
        }

        // Already a marker from a previous pass; leave it as it is.
        var valueStart = eq + 1;
        // N counts the raw, still percent-encoded characters: "token=abc123" becomes
        // "token=<redacted:6>".
        var length = end - valueStart;
        if (IsRedactionMarker(query.AsSpan(valueStart, length)))
        {
            sb.Append(query, start, end - start);
            return;
        }

        sb.Append(name)
          .Append('=')
          .Append(RedactedPrefix)
          .Append(length)
          .Append('>');
    }

    private static bool IsRedactionMarker(ReadOnlySpan<char> value)
    {
        // The smallest marker is the ten-character prefix, one digit and '>', twelve characters in
        // all; "<redacted:>" is not a marker.
        if (value.Length < RedactedPrefix.Length + 2) return false;
        if (!value.StartsWith(RedactedPrefix.AsSpan(), StringComparison.Ordinal)) return false;
        if (value[^1] != '>') return false;
        var digits = value[RedactedPrefix.Length..^1];
        for (var i = 0; i < digits.Length; i++)
            if (!char.IsAsciiDigit(digits[i])) return false;
        return true;
    }

    private static bool IsSensitive(ReadOnlySpan<char> name)
    {
        foreach (var n in SensitiveUrlParams.Names)
            if (name.Equals(n.AsSpan(), StringComparison.OrdinalIgnoreCase))
                return true;
        return false;
    }
}
