using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Zalsabex
{
    /// <summary>
    /// Builds the sort, filter and merge keys of names and titles: case and accents folded, so
    /// that "Björk" and "bjork" sort, match and merge alike. The flag of the sort and filter keys
    /// keeps the text literal (paths, filters); without it a leading article is dropped, so
    /// "The Beatles" sorts under B.
    /// </summary>
    public static class KeyNameHelper
    {
        static readonly string[] _articles = { "the ", "a ", "an " };

        static string Fold(string s)
        {
            var sb = new StringBuilder(s.Length);
            foreach (var c in s.Normalize(NormalizationForm.FormD))
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                    sb.Append(char.ToLowerInvariant(c));
            }
            return Regex.Replace(sb.ToString().Normalize(NormalizationForm.FormC), @"\s+", " ").Trim();
        }

        static string DropArticle(string key)
        {
            foreach (var a in _articles)
            {
                if (key.Length > a.Length && key.StartsWith(a, StringComparison.Ordinal))
                    return key.Substring(a.Length);
            }
            return key;
        }

        public static string DefaultSortKey(string s, bool literal = false)
        {
            if (s == null)
                return null;
            var key = Fold(s);
            return literal ? key : DropArticle(key);
        }

        public static string DefaultSortKey(string s, ref string cached)
        {
            return cached ?? (cached = DefaultSortKey(s, false));
        }

        /// <summary>Words only: punctuation becomes a space, so a filter matches word by word.</summary>
        public static string DefaultFilterKey(string s, bool literal = false)
        {
            if (s == null)
                return null;
            var key = Regex.Replace(Fold(s), @"[^\p{L}\p{N}/]+", " ").Trim();
            return literal ? key : DropArticle(key);
        }

        /// <summary>Letters and digits only, so spelling variants of one name merge.</summary>
        public static string DefaultMergeKey(string s)
        {
            if (s == null)
                return null;
            return Regex.Replace(DropArticle(Fold(s)), @"[^\p{L}\p{N}]+", "");
        }

        /// <summary>
        /// The merge key of s, prefixed by the key of a qualifier as DefaultWorkMergeKey does with
        /// a composer; every caller passes no qualifier (null), which gives DefaultMergeKey(s).
        /// </summary>
        public static string DefaultMergeKey(string s, string qualifier)
        {
            return DefaultWorkMergeKey(s, qualifier);
        }

        public static string DefaultWorkMergeKey(string title, string composer = null)
        {
            if (title == null)
                return null;
            var key = DefaultMergeKey(title);
            return composer == null ? key : DefaultMergeKey(composer) + "|" + key;
        }

        public static string CombinedFilterKey(params string[] texts)
        {
            return string.Join(" ", texts.Where(t => !string.IsNullOrEmpty(t))
                                         .Select(t => DefaultFilterKey(t, true)).Distinct());
        }

        static readonly Regex _ordinal = new Regex(@"\b(?:no|nr|num|number)\.?\s*(\d+)|#\s*(\d+)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        /// <summary>The number of a work in its series ("Symphony No. 5" gives 5).</summary>
        public static bool TryGetWorkOrdinal(string title, out int ordinal)
        {
            ordinal = 0;
            if (title == null)
                return false;
            var m = _ordinal.Match(Fold(title));
            if (!m.Success)
                return false;
            return int.TryParse(m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value, NumberStyles.None, CultureInfo.InvariantCulture, out ordinal);
        }

        static readonly Regex _tonality = new Regex(@"\bin ([a-h])(?:[ -]?(sharp|flat|#|b)(?![a-z]))?[ -]?(major|minor|dur|moll)?\b", RegexOptions.CultureInvariant);

        /// <summary>The key a work is in ("in C sharp minor" gives "c# minor"); empty when the title names none.</summary>
        public static string WorkTonalityKey(string title)
        {
            if (title == null)
                return "";
            var m = _tonality.Match(Fold(title));
            if (!m.Success)
                return "";
            var acc = m.Groups[2].Value;
            var note = m.Groups[1].Value + (acc == "sharp" || acc == "#" ? "#" : acc.Length > 0 ? "b" : "");
            var mode = m.Groups[3].Value;
            mode = mode == "moll" ? "minor" : mode == "dur" ? "major" : mode;
            return mode.Length > 0 ? note + " " + mode : note;
        }
    }
}
