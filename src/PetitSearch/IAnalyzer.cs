using System.Collections.Generic;
using PetitSearch.Analysis;

namespace PetitSearch
{
    /// <summary>
    /// Turns a field's text into tokens; the name is part of the internal field name, and
    /// SupportsPartialMatching tells whether its tokens may be matched by prefix.
    /// </summary>
    public interface IAnalyzer
    {
        IList<AnalysisToken> Analyze(string text);

        string GetName();

        bool SupportsPartialMatching();
    }
}
