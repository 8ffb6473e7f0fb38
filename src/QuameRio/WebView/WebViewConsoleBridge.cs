using System;
using System.Text;
using Base;

namespace QuameRio.WebView
{
    /// <summary>
    /// Forwarding of a page's own <c>console.*</c> output into the application log:
    /// which lines to forward, and how to render one safely as a single log line.
    /// </summary>
    public static class WebViewConsoleBridge
    {
        /// <summary>
        /// Pure routing decision.
        ///
        ///  - off → false.
        ///  - verbose → every line (log/warn/error/info/debug).
        ///  - otherwise only warn/error.
        /// </summary>
        public static bool ShouldForward(string level, bool enabled, bool verbose)
        {
            if (!enabled) return false;
            if (verbose) return true;
            // Null level lowercases to null and is dropped unless verbose; "WARN" and "Error"
            // match.
            var l = level?.ToLowerInvariant();
            return l == "error" || l == "warn";
        }

        // Sources for the enabled/verbose switches, read on every access so a
        // change takes effect without a restart. They default to off.
        public static Func<bool> EnabledSource = () => false;
        public static Func<bool> VerboseSource = () => false;

        /// <summary>
        /// Live read of <see cref="EnabledSource"/>. A source that throws is reported
        /// once and reads as OFF: an unreadable switch never turns forwarding on.
        /// </summary>
        public static bool Enabled
        {
            // A throwing source never enables forwarding; only the first throw is logged.
            get { try { return EnabledSource(); } catch (Exception e) { WarnOnce(ref _saidEnabledThrew, "enabled", e); return false; } }
        }

        public static bool Verbose
        {
            get { try { return VerboseSource(); } catch (Exception e) { WarnOnce(ref _saidVerboseThrew, "verbose", e); return false; } }
        }

        /// <summary>
        /// Plain static flags, so concurrent first throws from both threads may each log once.
        /// </summary>
        private static bool _saidEnabledThrew;
        private static bool _saidVerboseThrew;

        // Once per source: the getters run on every page line, so a source that
        // keeps throwing would otherwise re-announce on the hottest path.
        private static void WarnOnce(ref bool said, string which, Exception e)
        {
            if (said) return;
            said = true;
            Log.WriteWarning(
                "[WebView] the page-console '{0}' source threw, so forwarding is off: {1}",
                which, e.Message);
        }

        // Caps bound one forwarded line: the message, and the level and origin
        // a page chooses freely.
        private const int MaxMessage = 1000;
        private const int MaxField = 120;

        /// <summary>
        /// Scheme://host[:port] with any userinfo (credentials) removed; path/query dropped.
        /// </summary>
        public static string Origin(string url)
        {
            if (string.IsNullOrEmpty(url)) return "?";
            var i = url.IndexOf("://", StringComparison.Ordinal);
            // No scheme separator: the text is returned whole, untrimmed, and OneLine caps it
            // later.
            if (i < 0) return url;
            var hostStart = i + 3;
            // The host part ends at the first path, query or fragment character, so an '@' inside
            // the query is not treated as userinfo.
            var end = url.IndexOfAny(new[] { '/', '?', '#' }, hostStart);
            var origin = end < 0 ? url : url.Substring(0, end);
            var at = origin.LastIndexOf('@');
            if (at > hostStart) origin = origin.Substring(0, hostStart) + origin.Substring(at + 1);
            return origin;
        }

        /// <summary>
        /// Flatten <paramref name="s"/> to ONE physical line: line breaks (CR, LF,
        /// CRLF, NEL, U+2028, U+2029) and other control characters become a space,
        /// so a page message cannot split into lines that read as native log
        /// statements. The result is cut at <paramref name="max"/> characters.
        /// </summary>
        public static string OneLine(string s, int max)
        {
            if (string.IsNullOrEmpty(s)) return s ?? "";
            var sb = new StringBuilder(s.Length);
            for (var i = 0; i < s.Length; i++)
            {
                var c = s[i];
                if (c == '\r' || c == '\n' || c == '\u0085' || c == '\u2028' || c == '\u2029')
                {
                    sb.Append(' ');
                    // CRLF collapses to one space, not two.
                    if (c == '\r' && i + 1 < s.Length && s[i + 1] == '\n') i++;
                    continue;
                }
                // Tab is kept; other C0 controls and DEL become a space. C1 controls other than
                // NEL pass through.
                if (c == '\t' || (c >= ' ' && c != '\x7f')) sb.Append(c);
                else sb.Append(' ');
            }
            s = sb.ToString();
            // The ellipsis is added after the cut, so a cut result is max + 1 characters long.
            return s.Length <= max ? s : s.Substring(0, max) + "…";
        }
        public static string Format(string level, string url, string message) =>
            "[webview/console] " + OneLine(level ?? "log", MaxField) + " " +
            OneLine(Origin(url), MaxField) + ": " + OneLine(message ?? "", MaxMessage);
    }
}
