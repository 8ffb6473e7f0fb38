using System.Collections.Generic;
using System.Text.RegularExpressions;
using Zalsabex;
using Eldelin;

namespace Zalsabex.Client.Models
{
    // Decides which discs a text filter selects.
    public static class DiscTitleFilter
    {
        // (discnumber, title) of the candidates → every disc whose title the filter
        // matches. A title that is only a disc number never matches, nor does a
        // blank one. The filter is the per-token key-text match
        // (TextFilterHelper.GenerateKeyTextFilter). A blank filter selects none.
        public static HashSet<int> Matching(IEnumerable<(int discnumber, string title)> discs, string textfilter)
        {
            HashSet<int> matching = new();
            // Blank filter returns an empty set rather than selecting every disc.
            if (string.IsNullOrWhiteSpace(textfilter))
                return matching;
            // Trimmed so surrounding spaces do not become part of the tokens matched.
            Regex pattern = TextFilterHelper.GenerateKeyTextFilter(textfilter.Trim(), false);
            if (pattern == null)
                return matching;
            // Duplicate disc numbers collapse in the set; one matching title is enough to select
            // the disc.
            foreach (var disc in discs)
                if (!string.IsNullOrWhiteSpace(disc.title)
                    && !DiscTitleHelper.IsDiscNumberOnly(disc.title)
                    && TextFilterHelper.MatchKeyTextFilter(pattern, disc.title))
                    matching.Add(disc.discnumber);
            return matching;
        }
    }
}
