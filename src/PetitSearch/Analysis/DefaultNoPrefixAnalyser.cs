/*
 * Analyzer named "DefaultNoPrefix" that tokenizes text, runs the tokens through
 * AsciiTokenFilter.AscifyTokens and then GeneralNormalizationFilter.CleanTokens, and reports that
 * it does not support partial matching.
 */
using PetitSearch;
using Zalsabex.Search.PetitSearch.Analysis;
using System.Collections.Generic;

namespace PetitSearch.Analysis
{
    public class DefaultNoPrefixAnalyser : IAnalyzer
    {
        public IList<AnalysisToken> Analyze(string text)
        {
            return GeneralNormalizationFilter.CleanTokens(
                    AsciiTokenFilter.AscifyTokens(
                    DefaultTokenizer.Tokenize(text)));
        }

        public string GetName()
        {
            return "DefaultNoPrefix";
        }

        public bool SupportsPartialMatching()
        {
            return false;
        }
    }
}
