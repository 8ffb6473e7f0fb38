using PetitSearch;
using Zalsabex.Search.PetitSearch.Analysis;
using System.Collections.Generic;

namespace PetitSearch.Analysis
{
    public class DefaultAnalyser : IAnalyzer
    {
        public IList<AnalysisToken> Analyze(string text)
        {
            // Same chain as DefaultNoPrefixAnalyser: tokenize, fold to ASCII, normalize.
            return GeneralNormalizationFilter.CleanTokens(
                    AsciiTokenFilter.AscifyTokens(
                    DefaultTokenizer.Tokenize(text)));
        }

        public string GetName()
        {
            return "Default";
        }

        public bool SupportsPartialMatching()
        {
            // Query tokens may match indexed tokens they are a prefix of.
            return true;
        }
    }
}
