using PetitSearch.Analysis;

using System.Collections.Generic;

namespace Zalsabex.Search.PetitSearch.Analysis
{
    /// <summary>
    /// Trims punctuation from both ends of each token ("rock." gives "rock") and drops tokens
    /// that hold nothing else; inner punctuation stays ("ac/dc" is split before, "don't" stays).
    /// </summary>
    public static class GeneralNormalizationFilter
    {
        public static IList<AnalysisToken> CleanTokens(IList<AnalysisToken> tokens)
        {
            var result = new List<AnalysisToken>(tokens.Count);
            foreach (var token in tokens)
            {
                var text = token.TransformedToken;
                int start = 0, end = text.Length;
                while (start < end && !char.IsLetterOrDigit(text[start]))
                    start++;
                while (end > start && !char.IsLetterOrDigit(text[end - 1]))
                    end--;

                if (start == end)
                    continue;

                result.Add(start == 0 && end == text.Length
                    ? token
                    : new AnalysisToken(text.Substring(start, end - start), token.Position, token, token.UseForPrefixMatching));
            }
            return result;
        }
    }
}
