using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace QuameRio.WebView
{
    /// <summary>
    /// A <c>major.minor.patch</c> bridge contract version. Only digit-run
    /// components, compared numerically element-wise; build metadata and
    /// pre-release letters are not part of this form.
    /// </summary>
    public readonly struct WebViewContractVersion : IComparable<WebViewContractVersion>, IEquatable<WebViewContractVersion>
    {
        public int Major { get; }
        public int Minor { get; }
        public int Patch { get; }

        public WebViewContractVersion(int major, int minor, int patch)
        {
            Major = major; Minor = minor; Patch = patch;
        }

        /// <summary>Strict form: <c>major.minor</c> or <c>major.minor.patch</c>,
        /// decimal components only, nothing else ("5", "5.0.0-beta", "v5.0.0"
        /// do not parse).</summary>
        public static bool TryParse(string text, out WebViewContractVersion version)
        {
            version = default(WebViewContractVersion);
            if (string.IsNullOrWhiteSpace(text)) return false;
            // Leading and trailing whitespace around the whole version is allowed; inside a
            // component it is not.
            var parts = text.Trim().Split('.');
            if (parts.Length < 2 || parts.Length > 3) return false;
            int major, minor, patch = 0;
            if (!Component(parts[0], out major)) return false;
            if (!Component(parts[1], out minor)) return false;
            // A two-part version gets patch 0, so "5.1" equals "5.1.0".
            if (parts.Length == 3 && !Component(parts[2], out patch)) return false;
            version = new WebViewContractVersion(major, minor, patch);
            return true;
        }

        public static WebViewContractVersion Parse(string text)
        {
            WebViewContractVersion v;
            if (!TryParse(text, out v))
                throw new FormatException("'" + text + "' is not a bridge contract version (expected major.minor or major.minor.patch)");
            return v;
        }

        /// <summary>Digit-run only: signs and whitespace ("+1", " 1") do not
        /// parse.</summary>
        private static bool Component(string s, out int value)
        {
            value = 0;
            if (string.IsNullOrEmpty(s)) return false;
            for (var i = 0; i < s.Length; i++)
                if (s[i] < '0' || s[i] > '9') return false;
            // The digit scan rejects signs first; TryParse then only fails on overflow past
            // int.MaxValue.
            return int.TryParse(s, NumberStyles.None, CultureInfo.InvariantCulture, out value);
        }

        public int CompareTo(WebViewContractVersion other)
        {
            if (Major != other.Major) return Major.CompareTo(other.Major);
            if (Minor != other.Minor) return Minor.CompareTo(other.Minor);
            return Patch.CompareTo(other.Patch);
        }

        public bool Equals(WebViewContractVersion other) => CompareTo(other) == 0;
        public override bool Equals(object obj) => obj is WebViewContractVersion && Equals((WebViewContractVersion)obj);
        /// <summary>
        /// Equal versions compare equal component-wise, so they hash alike.
        /// </summary>
        public override int GetHashCode() => unchecked((Major * 397) ^ Minor) * 397 ^ Patch;
        public override string ToString() => Major + "." + Minor + "." + Patch;
    }

    /// <summary>
    /// A SemVer-subset range: alternatives joined by <c>||</c> (the first match
    /// wins), terms joined by whitespace (a logical AND), and each term one of
    /// <c>*</c>/<c>x</c>, <c>^2.0.0</c>, <c>~2.0</c>, <c>&gt;=1.2.0</c>,
    /// <c>&lt;=1.2.0</c>, <c>&gt;1.2.0</c>, <c>&lt;2.0.0</c>, <c>=2.0.0</c> or a
    /// plain (possibly partial) version. A range is a numeric band.
    /// </summary>
    public sealed class WebViewContractRange
    {
        private enum Op { Any, Eq, Gt, Gte, Lt, Lte }

        private readonly struct Comparator
        {
            public readonly Op Op;
            public readonly WebViewContractVersion Version;

            public Comparator(Op op, WebViewContractVersion version)
            {
                Op = op;
                Version = version;
            }

            public bool Matches(WebViewContractVersion v)
            {
                var c = v.CompareTo(Version);
                switch (Op)
                {
                    case Op.Any: return true;
                    case Op.Eq: return c == 0;
                    case Op.Gt: return c > 0;
                    case Op.Gte: return c >= 0;
                    case Op.Lt: return c < 0;
                    case Op.Lte: return c <= 0;
                }
                return false;
            }
        }

        private readonly List<List<Comparator>> _alternatives;
        private readonly string _text;

        private WebViewContractRange(List<List<Comparator>> alternatives, string text)
        {
            _alternatives = alternatives;
            _text = text;
        }

        /// <summary>Parses the range text; returns false on any term outside the
        /// grammar above, never a guessed-at match.</summary>
        public static bool TryParse(string text, out WebViewContractRange range)
        {
            range = null;
            if (string.IsNullOrWhiteSpace(text)) return false;
            var alternatives = new List<List<Comparator>>();
            // An empty alternative such as "1.0.0 ||" or "||" makes the whole range fail, since it
            // has no terms.
            var rawAlternatives = text.Split(new[] { "||" }, StringSplitOptions.None);
            for (var a = 0; a < rawAlternatives.Length; a++)
            {
                var terms = rawAlternatives[a].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                // Whitespace-only alternatives are rejected rather than read as match-anything.
                if (terms.Length == 0) return false;
                var comparators = new List<Comparator>();
                for (var t = 0; t < terms.Length; t++)
                    if (!ParseTerm(terms[t], comparators)) return false;
                alternatives.Add(comparators);
            }
            if (alternatives.Count == 0) return false;
            // ToString returns the trimmed original text, not a normalised form.
            range = new WebViewContractRange(alternatives, text.Trim());
            return true;
        }

        public bool Matches(WebViewContractVersion version)
        {
            for (var a = 0; a < _alternatives.Count; a++)
            {
                var all = true;
                var conjunction = _alternatives[a];
                for (var c = 0; c < conjunction.Count; c++)
                    if (!conjunction[c].Matches(version)) { all = false; break; }
                if (all) return true;
            }
            return false;
        }

        public override string ToString() => _text;

        // ─── grammar ───

        private static bool ParseTerm(string term, List<Comparator> into)
        {
            if (term == "*" || term == "x" || term == "X")
            {
                // The default version is ignored because Any matches before the comparison result
                // is used.
                into.Add(new Comparator(Op.Any, default(WebViewContractVersion)));
                return true;
            }

            WebViewContractVersion bound;
            int specified;
            if (term[0] == '^')
            {
                WebViewContractVersion caret;
                if (!Partial(term.Substring(1), out caret, out specified)) return false;
                into.Add(new Comparator(Op.Gte, caret));
                // Caret always bumps the major, even for 0.x: "^0.2.3" is >=0.2.3 <1.0.0.
                into.Add(new Comparator(Op.Lt, new WebViewContractVersion(caret.Major + 1, 0, 0)));
                return true;
            }
            if (term[0] == '~')
            {
                WebViewContractVersion tilde;
                if (!Partial(term.Substring(1), out tilde, out specified)) return false;
                into.Add(new Comparator(Op.Gte, tilde));
                // Tilde bumps the minor even when only the major is written: "~2" is >=2.0.0
                // <2.1.0.
                into.Add(new Comparator(Op.Lt, new WebViewContractVersion(tilde.Major, tilde.Minor + 1, 0)));
                return true;
            }
            // The two-character operators are tested before '>' and '<' so ">=" is not read as '>'
            // followed by "=1.0".
            if (term.StartsWith(">=", StringComparison.Ordinal)) return Comparator2(term.Substring(2), Op.Gte, into);
            if (term.StartsWith("<=", StringComparison.Ordinal)) return Comparator2(term.Substring(2), Op.Lte, into);
            // A partial bound is zero-filled: ">1.2" means >1.2.0, so 1.2.1 matches.
            if (term[0] == '>') return Comparator2(term.Substring(1), Op.Gt, into);
            if (term[0] == '<') return Comparator2(term.Substring(1), Op.Lt, into);
            // "=" and a bare version share the same handling, so "=1.4" is a band, not an exact
            // match.
            if (term[0] == '=') term = term.Substring(1);

            if (!Partial(term, out bound, out specified)) return false;
            // Exact only with all three written; "1.4" becomes >=1.4.0 <1.5.0 and "1" becomes
            // >=1.0.0 <2.0.0.
            if (specified == 3) into.Add(new Comparator(Op.Eq, bound));
            else
            {
                into.Add(new Comparator(Op.Gte, bound));
                into.Add(new Comparator(Op.Lt, specified == 1
                    ? new WebViewContractVersion(bound.Major + 1, 0, 0)
                    : new WebViewContractVersion(bound.Major, bound.Minor + 1, 0)));
            }
            return true;
        }

        private static bool Comparator2(string rest, Op op, List<Comparator> into)
        {
            WebViewContractVersion value;
            int specified;
            if (!Partial(rest, out value, out specified)) return false;
            into.Add(new Comparator(op, value));
            return true;
        }

        /// <summary>A possibly-partial version ("1", "1.4", "2.0.0"): missing
        /// components are zero, and <c>x</c>/<c>X</c>/<c>*</c> are wildcards that
        /// end it there. <paramref name="specified"/> is how many components were
        /// actually written; a version with none written does not parse.</summary>
        private static bool Partial(string text, out WebViewContractVersion low, out int specified)
        {
            low = default(WebViewContractVersion);
            specified = 0;
            if (string.IsNullOrWhiteSpace(text)) return false;
            var parts = text.Trim().Split('.');
            if (parts.Length < 1 || parts.Length > 3) return false;
            var numbers = new int[3];
            for (var i = 0; i < parts.Length; i++)
            {
                var p = parts[i];
                // A wildcard stops reading; later parts are ignored, so "1.x.garbage" parses as
                // "1".
                if (p == "x" || p == "X" || p == "*") break; // wildcard cuts the rest
                if (p.Length == 0) return false;
                for (var c = 0; c < p.Length; c++)
                    if (p[c] < '0' || p[c] > '9') return false;
                if (!int.TryParse(p, NumberStyles.None, CultureInfo.InvariantCulture, out numbers[i])) return false;
                specified = i + 1;
            }
            // A leading wildcard such as "x.1" gives zero components and fails; bare "*" is
            // handled earlier in ParseTerm.
            if (specified == 0) return false;
            low = new WebViewContractVersion(numbers[0], numbers[1], numbers[2]);
            return true;
        }
    }

    /// <summary>
    /// The bridge-contract hash pin: SHA-256 over the UTF-8 bytes of the surface
    /// lines sorted ordinally and joined by "\n", lowercase-hex, first 16
    /// characters. Ordering-insensitive by construction.
    /// </summary>
    public static class WebViewContractHash
    {
        public const int Length = 16;

        /// <summary>Hash pin over the set of surface lines; null lines are
        /// skipped.</summary>
        public static string Compute(IEnumerable<string> surfaceLines)
        {
            var lines = new List<string>();
            if (surfaceLines != null)
                foreach (var line in surfaceLines)
                    if (line != null) lines.Add(line);
            // Ordinal sort makes the pin independent of input order and culture; duplicate lines
            // still count twice.
            lines.Sort(StringComparer.Ordinal);
            var canonical = string.Join("\n", lines.ToArray());
            var digest = SHA256.HashData(Encoding.UTF8.GetBytes(canonical));
            // Eight digest bytes give the 16 hex characters of Length.
            return Convert.ToHexStringLower(digest, 0, 8);
        }
    }

    /// <summary>
    /// The route derived FROM the contract version: the major version picks the
    /// <c>/vN/</c> path segment of an app's route.
    /// </summary>
    public static class WebViewContractRoute
    {
        /// <summary>"v4" for a major-4 version; unparseable text yields null
        /// (no versioned segment).</summary>
        public static string Segment(string contractVersion)
        {
            WebViewContractVersion v;
            // Anything TryParse rejects, including null, "5" or "v5.0.0", gives no segment.
            if (!WebViewContractVersion.TryParse(contractVersion, out v)) return null;
            return "v" + v.Major;
        }

        /// <summary>The app path leg: "app/v5". A version that cannot parse yields
        /// the bare app path — never an empty segment.</summary>
        public static string For(string app, string contractVersion)
        {
            var segment = Segment(contractVersion);
            return segment == null ? app : app + "/" + segment;
        }

        /// <summary>The full route a page is served from:
        /// <c>{baseUrl}/{app}[/{vN}]/</c>.</summary>
        public static string Compose(string baseUrl, string app, string contractVersion)
        {
            // Without a base the route is relative, like "app/v5/".
            if (string.IsNullOrEmpty(baseUrl)) return For(app, contractVersion) + "/";
            // Only trailing slashes of the base are trimmed; the app text is used as given.
            return baseUrl.TrimEnd('/') + "/" + For(app, contractVersion) + "/";
        }
    }
}
