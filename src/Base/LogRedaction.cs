using System;
using System.Diagnostics.CodeAnalysis;

namespace Base
{
    /// <summary>
    /// Scrubs the log of things that are sensitive.
    /// </summary>
    public static class LogRedaction
    {
        private const string Redacted = "<redacted>";
        // Any URL path segment at least this long made of base64url-like characters
        // is treated as a token and redacted.
        private const int OpaqueSegmentMinLength = 32;

        // Shorter minimum for a single unlabeled value after a secret key; the
        // character set accepted for such values is stricter than for path segments.
        private const int OpaqueValueMinLength = 16;

        /// <summary>
        /// Sanitizes a URL for logging: drops userinfo and the query or fragment, and for http(s)
        /// URLs replaces opaque path segments with a length marker.
        /// </summary>
        [return: NotNullIfNotNull("url")]
        public static string UrlForLog(string url)
        {
            if (string.IsNullOrEmpty(url))
                return url;
            int scheme_end = url.IndexOf("://", StringComparison.Ordinal);
            if (scheme_end < 0)
                return url;
            int authority = scheme_end + 3;
            int slash = url.IndexOf('/', authority);
            if (slash < 0)
                slash = url.Length;
            int at = url.AsSpan(authority, slash - authority).LastIndexOf('@');
            int query = QueryStart(url, at < 0 ? authority : authority + at + 1, url.Length);
            // The query is looked for only past any userinfo, so a '?' or '#' in a password can't
            // cut it short. Query and fragment are dropped before userinfo is removed, so an '@'
            // in a query after the path can't cut into the host.
            string base_url = WithoutUserInfo(query < 0 ? url : url.Substring(0, query), authority);
            // Only http(s) paths are scanned for opaque segments.
            if (!IsHttpScheme(base_url.AsSpan(0, scheme_end)))
                return base_url;

            int path = base_url.IndexOf('/', authority);
            if (path < 0)
                return base_url;
            // Path segments are kept unless they look opaque
            System.Text.StringBuilder result = null;
            // The loop runs with start == Length so a trailing empty segment after '/' is still
            // handled.
            for (int start = path + 1; start <= base_url.Length;)
            {
                int end = base_url.IndexOf('/', start);
                if (end < 0)
                    end = base_url.Length;
                if (IsOpaque(base_url.AsSpan(start, end - start)))
                {
                    // Copying begins at the first opaque segment; until then the original string
                    // is kept, which avoids allocating when nothing changes.
                    result ??= new System.Text.StringBuilder(base_url, 0, start, base_url.Length);
                    // A segment of 40 opaque characters becomes "<redacted:40>".
                    result.Append("<redacted:").Append(end - start).Append('>');
                }
                else
                {
                    result?.Append(base_url, start, end - start);
                }
                if (end < base_url.Length)
                    result?.Append('/');
                start = end + 1;
            }
            return result?.ToString() ?? base_url;
        }

        /// <summary>
        /// Reduces a URL to its scheme, host and port for logging.
        /// </summary>
        [return: NotNullIfNotNull("url")]
        public static string HostOnly(string url)
        {
            if (string.IsNullOrEmpty(url))
                return url;
            // An unparseable URL is fully redacted, not returned as it is.
            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
                return Redacted;
            return uri.GetComponents(UriComponents.SchemeAndServer, UriFormat.UriEscaped) + "/";
        }

        /// <summary>
        /// Sanitizes a logged HTTP header value. Cookie-ish, authorization header may carry credentials.
        /// Location is a URL and needs scrubbing.
        /// </summary>
        public static string HeaderValueForLog(string name, string value)
        {
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(value))
                return value;
            // Substring matches include names such as "Authorization", "Proxy-Authenticate" and
            // "Set-Cookie".
            if (name.Contains("cookie", StringComparison.OrdinalIgnoreCase) ||
                name.Contains("auth", StringComparison.OrdinalIgnoreCase) ||
                name.Contains("token", StringComparison.OrdinalIgnoreCase))
                return Redacted;
            if (name.Equals("location", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("content-location", StringComparison.OrdinalIgnoreCase))
            {
                // A relative reference has no "://", which UrlForLog leaves whole, so its query is
                // dropped here.
                int relative_query = value.Contains("://", StringComparison.Ordinal) ? -1 : QueryStart(value, 0, value.Length);
                return UrlForLog(relative_query < 0 ? value : value.Substring(0, relative_query));
            }
            return value;
        }

        // Redacts URLs and labeled secret values embedded in free text.
        [return: NotNullIfNotNull("text")]
        public static string Scrub(string text)
        {
            // Strings shorter than 8 characters are returned unchanged without scanning.
            if (text == null || text.Length < 8)
                return text;

            bool has_url = text.Contains("://", StringComparison.Ordinal);
            bool has_key = text.Contains("token", StringComparison.OrdinalIgnoreCase) ||
                           text.Contains("password", StringComparison.OrdinalIgnoreCase) ||
                           text.Contains("secret", StringComparison.OrdinalIgnoreCase) ||
                           text.Contains("bearer", StringComparison.OrdinalIgnoreCase);
            if (!has_url && !has_key)
                return text;
            try
            {
                if (has_url)
                    text = ScrubUrls(text);
                if (has_key)
                    text = MaskSecretValues(text);
                return text;
            }
            catch (Exception e)
            {
                // Fail closed: an error part-way through a rewrite must not hand back text that
                // might still contain something that should have been redacted.
                return $"[log redaction failed: {e.GetType().Name}]";
            }
        }

        static bool IsHttpScheme(ReadOnlySpan<char> scheme) =>
            scheme.Equals("http".AsSpan(), StringComparison.OrdinalIgnoreCase) ||
            scheme.Equals("https".AsSpan(), StringComparison.OrdinalIgnoreCase);

        // Base64 or base64url-like segment at least OpaqueSegmentMinLength long;
        // ~ , and * are allowed as well.
        static bool IsOpaque(ReadOnlySpan<char> segment)
        {
            if (segment.Length < OpaqueSegmentMinLength)
                return false;
            foreach (char c in segment)
            {
                if (!char.IsAsciiLetterOrDigit(c)
                    && c != '-' && c != '_' && c != '~' && c !=',' && c !='*'
                    && c != '+' && c != '=' 
                    // % can be intentionally encoded, so should still match the criteria
                    && c != '%' 
                )
                    return false;
            }
            return true;
        }

        // Like IsOpaque, with a shorter minimum and a stricter character set;
        // used for unquoted values after a secret label.
        static bool IsOpaqueValue(ReadOnlySpan<char> value)
        {
            if (value.Length < OpaqueValueMinLength)
                return false;
            foreach (char c in value)
            {
                if (!char.IsAsciiLetterOrDigit(c)
                    && c != '-' && c != '_' && c != '~' && c != '.'
                    && c != '+' && c != '=' && c != '/')
                    return false;
            }
            return true;
        }

        // "?", "#" or "%3F" opening a query or fragment, whichever comes first,
        static int QueryStart(string text, int from, int end)
        {
            // First ? or # found from from or -1
            int q = text.IndexOfAny(new[] { '?', '#' }, from, end - from);

            // An encoded "?" also ends the path, so a query hidden as %3F is dropped too.
            int enc = text.IndexOf("%3F", from, end - from, StringComparison.OrdinalIgnoreCase);
            if (enc >= 0 && (q < 0 || enc < q))
                q = enc;
            return q;
        }

        // Drops any userinfo (user:pass@host) from url's authority, which runs
        // from `authority` to the first '/' after it.
        private static string WithoutUserInfo(string url, int authority)
        {
            int slash = url.IndexOf('/', authority);
            if (slash < 0)
                slash = url.Length;
            // The last '@' counts, so "a@b:c@host" keeps only "host".
            int at = url.AsSpan(authority, slash - authority).LastIndexOf('@');
            return at < 0 ? url : string.Concat(url.AsSpan(0, authority), url.AsSpan(authority + at + 1));
        }

        // Characters that end a URL embedded in free text
        static bool EndsUrl(char c) =>
            char.IsWhiteSpace(c) || c == '"' || c == '\'' || c == '<' || c == '>' || c == '\\' || c == '`';

        // Runs UrlForLog over each URL embedded in text; text otherwise stays the same. Only a change produces a new string,
        static string ScrubUrls(string text)
        {
            System.Text.StringBuilder result = null;
            int copied = 0, from = 0;
            while (true)
            {
                int scheme = text.IndexOf("://", from, StringComparison.Ordinal);
                if (scheme < 0)
                    break;
                int start = scheme;
                while (start > 0 && char.IsAsciiLetter(text[start - 1])) start--;
                int end = scheme + 3;
                while (end < text.Length && !EndsUrl(text[end])) end++;
                // Advance past this URL whether or not it changed, so unchanged URLs aren't rescanned.
                from = end;
                string url = text.Substring(start, end - start);
                string sanatized;
                if (text.AsSpan(start, scheme - start).Equals("zalsabex", StringComparison.OrdinalIgnoreCase))
                    sanatized = AppUrlLogRedaction.ForLog(WithoutUserInfo(url, scheme - start + 3));
                else
                    sanatized = UrlForLog(url);
                if (sanatized == url)
                    continue;
                result ??= new System.Text.StringBuilder(text.Length);
                // Text between URLs is copied as it stands; copied marks how far the original has
                // been emitted.
                result.Append(text, copied, start - copied).Append(sanatized);
                copied = end;
            }
            if (result == null)
                return text;
            return result.Append(text, copied, text.Length - copied).ToString();
        }

        // Skims over a leading or trailing quote, whether escaped or not, 
        static bool SkipQuote(string text, ref int p)
        {
            if (p + 1 < text.Length && text[p] == '\\' && (text[p + 1] == '"' || text[p + 1] == '\''))
            { p += 2; return true; }
            if (p < text.Length && (text[p] == '"' || text[p] == '\''))
            { p += 1; return true; }
            return false;
        }

        // literal secret names
        static readonly string[] SecretKeys = { "token", "password", "secret", "bearer" };

        // Masks whatever follows a labeled secret: labels matched case-insensitively, masking
        // starts after the (optionally quoted) separator and runs to the next delimiter in the text.
        // A value that is not token-shaped, like "password" in "password reset" is left as read.
        // Generic labels which are not-sensitive secrets exist ("password reset", "token: cancelled").
        static string MaskSecretValues(string text)
        {
            System.Text.StringBuilder result = null;
            int copied = 0, scan = 0;
            while (scan < text.Length)
            {
                int key = -1, keyLength = 0;
                foreach (string k in SecretKeys)
                {
                    int pos = text.IndexOf(k, scan, StringComparison.OrdinalIgnoreCase);
                    // The earliest match among all keys wins, so overlaps like "secrettoken"
                    // resolve to "secret".
                    if (pos >= 0 && (key < 0 || pos < key)) { key = pos; keyLength = k.Length; }
                }
                if (key < 0)
                    break;
                int value = key + keyLength;
                bool bearer = text.AsSpan(key).StartsWith("bearer ", StringComparison.OrdinalIgnoreCase);
                bool quoted = false, assigned = false;
                if (!bearer)
                {
                    // Skip the rest of a longer key name, e.g. sessionToken or token_id.
                    while (value < text.Length && (char.IsAsciiLetterOrDigit(text[value]) || text[value] == '-' || text[value] == '_')) value++;

                    // Go past a closing quote on the key and see if the secret is set or not
                    scan = value;
                    quoted |= SkipQuote(text, ref value);
                    while (value < text.Length && text[value] == ' ') value++;
                    if (value >= text.Length || (text[value] != ':' && text[value] != '='))
                        continue;
                    // A value after '=' is always masked; a value after ':' is masked only when
                    // quoted or token-shaped.
                    assigned = text[value] == '=';
                    value++;
                    while (value < text.Length && text[value] == ' ') value++;

                    // Go past an opening quote on the value
                    quoted |= SkipQuote(text, ref value);
                }
                else
                    value++;                                              // past the space after "bearer"

                scan = value;
                int end = value;
                // The value stops at whitespace, quotes, '<', '\\' or the listed separators, so
                // JSON and query delimiters stay intact.
                while (end < text.Length && !char.IsWhiteSpace(text[end])
                    && text[end] != '"' && text[end] != '\'' && text[end] != '<' && text[end] != '\\'
                    && text[end] != ',' && text[end] != ';' && text[end] != '}' && text[end] != ')' && text[end] != '&')
                    end++;
                // An empty value masks nothing; scanning moves on past it.
                if (end == value)
                    continue;
                if (!quoted && !assigned && !IsOpaqueValue(text.AsSpan(value, end - value)))
                    continue;
                result ??= new System.Text.StringBuilder(text.Length);
                result.Append(text, copied, value - copied).Append(Redacted);
                copied = end;
                scan = end;
            }
            if (result == null)
                return text;
            return result.Append(text, copied, text.Length - copied).ToString();
        }
    }
}
