using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Zalsabex
{
    /// <summary>
    /// The browsers' text filter: every word of the filter must begin a word of the item's filter
    /// key (KeyNameHelper.DefaultFilterKey), in any order. With raw set the filter is matched
    /// against the text as shown (case-insensitive), and the match spans the words, so the
    /// search highlighter can mark it.
    /// </summary>
    public static class TextFilterHelper
    {
        public static Regex GenerateKeyTextFilter(string textfilter, bool raw = false)
        {
            if (string.IsNullOrWhiteSpace(textfilter))
                return null;
            if (raw)
            {
                var words = textfilter.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                return new Regex(string.Join(@"\s+", words.Select(Regex.Escape)), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            }
            var keywords = KeyNameHelper.DefaultFilterKey(textfilter, true).Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (keywords.Length == 0)
                return null;
            return new Regex("^" + string.Concat(keywords.Select(w => @"(?=.*(?<![\p{L}\p{N}])" + Regex.Escape(w) + ")")), RegexOptions.CultureInvariant);
        }

        public static bool MatchKeyTextFilter(Regex keytextfilter, string any_string)
        {
            return MatchKeyTextFilterFast(keytextfilter, KeyNameHelper.DefaultFilterKey(any_string, true));
        }

        public static bool MatchKeyTextFilterFast(Regex keytextfilter, string filter_key)
        {
            return filter_key != null && keytextfilter.IsMatch(filter_key);
        }

        public static bool ExactMatchKeyTextFilter(string keytextfilter, string any_string)
        {
            return ExactMatchKeyTextFilterFast(keytextfilter, KeyNameHelper.DefaultFilterKey(any_string, true));
        }

        public static bool ExactMatchKeyTextFilterFast(string keytextfilter, string filter_key)
        {
            return filter_key != null && string.Equals(keytextfilter, filter_key, StringComparison.Ordinal);
        }
    }
}
