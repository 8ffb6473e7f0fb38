/*
 * Folds each token's transformed text in four steps: it decomposes the text (FormD), drops the
 * combining marks, spells out the few letters that do not decompose, and recomposes the result
 * (FormC). AscifyTokens keeps the list's order and count. It returns the same token object
 * whenever folding changes nothing.
 */
using PetitSearch.Analysis;

using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Zalsabex.Search.PetitSearch.Analysis
{
    /// <summary>
    /// Folds accented and other Latin letters to plain ASCII, so "Beyoncé" and "beyonce" index
    /// alike; a folded token keeps the original as its parent.
    /// </summary>
    public static class AsciiTokenFilter
    {
        public static IList<AnalysisToken> AscifyTokens(IList<AnalysisToken> tokens)
        {
            var result = new List<AnalysisToken>(tokens.Count);
            foreach (var token in tokens)
            {
                var folded = Ascify(token.TransformedToken);
                result.Add(folded == token.TransformedToken
                    ? token
                    : new AnalysisToken(folded, token.Position, token, token.UseForPrefixMatching));
            }
            return result;
        }

        private static string Ascify(string text)
        {
            var builder = new StringBuilder(text.Length);
            // Decomposition splits "é" into "e" plus a combining acute accent, and the mark is
            // then skipped.
            foreach (var ch in text.Normalize(NormalizationForm.FormD))
            {
                if (CharUnicodeInfo.GetUnicodeCategory(ch) == UnicodeCategory.NonSpacingMark)
                    continue;

                // Only the lowercase letters listed are spelled out, so "ß" becomes "ss"; every
                // other character passes through unchanged.
                switch (ch)
                {
                    case 'ß': builder.Append("ss"); break;
                    case 'æ': builder.Append("ae"); break;
                    case 'œ': builder.Append("oe"); break;
                    case 'ø': builder.Append('o'); break;
                    case 'đ': builder.Append('d'); break;
                    case 'ł': builder.Append('l'); break;
                    case 'þ': builder.Append("th"); break;
                    default: builder.Append(ch); break;
                }
            }
            return builder.ToString().Normalize(NormalizationForm.FormC);
        }
    }
}
