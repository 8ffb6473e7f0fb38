/*
 * Finds the first match of a search needle in a text, returning null for a null text or no match,
 * and reuses the regex built for each thread's last needle.
 */
using System;
using System.Text.RegularExpressions;

namespace Eldelin
{
    public static class MatchHighlighter {

        /// <summary>
        /// Each thread keeps its own needle and regex pair, so the cache needs no locking.
        /// </summary>
        [ThreadStatic]
        static string __last_search_needle;

        [ThreadStatic]
        static Regex __last_search_regex;

        public static Match HighlightSearch(string needle, string haystack)
        {
            if (haystack == null)
                return null;

            Regex regex;

            if (__last_search_needle == needle)
            {
                regex = __last_search_regex;
            }
            else
            {
                // Updated together with the regex below so the cached pair always belongs to the
                // same needle.
                __last_search_needle = needle;
                regex = Zalsabex.TextFilterHelper.GenerateKeyTextFilter(needle, true);
                __last_search_regex = regex;
            }

            var match = regex.Match(haystack);

            if (match.Success)
                return match;
            return null;
        }
    }
}
