/*
 * Holds one token produced by analysis: its transformed text, a byte position, an optional parent
 * token, and whether it may be used for prefix matching, which defaults to true.
 */
using System.Diagnostics;

namespace PetitSearch.Analysis
{
    [DebuggerDisplay("{TransformedToken} ({Position})")]
    public class AnalysisToken
    {
        public AnalysisToken(string transformedToken, byte position, AnalysisToken parentToken, bool useForPrefixMatching = true)
        {
            TransformedToken = transformedToken;
            Position = position;
            this.ParentToken = parentToken;
            UseForPrefixMatching = useForPrefixMatching;
        }
        public AnalysisToken ParentToken { get; }
        public string TransformedToken { get; }
        public byte Position { get; }
        public bool UseForPrefixMatching { get; }
    }
}
