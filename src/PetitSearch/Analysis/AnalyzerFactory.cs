using System;

namespace PetitSearch.Analysis
{
    /// <summary>
    /// Makes an analyzer from the name its GetName returns, as AnalyzersAttribute names them.
    /// </summary>
    public static class AnalyzerFactory
    {
        public static IAnalyzer GetAnalyser(string name)
        {
            return name switch
            {
                "Default" => new DefaultAnalyser(),
                "DefaultNoPrefix" => new DefaultNoPrefixAnalyser(),
                _ => throw new ArgumentException("Unknown analyzer " + name, nameof(name))
            };
        }
    }
}
