using System.Diagnostics;

namespace PetitSearch
{
    /// <summary>
    /// A query text with the weight its hits get: 1 for the query as typed, less for a spelling
    /// correction of it. Distance is the correction's edit distance from the typed query.
    /// </summary>
    [DebuggerDisplay("{Query} ({Score})")]
    public class QueryScore
    {
        public string Query { get; set; }

        public double Score { get; set; } = 1;

        public int Distance { get; set; }

        public static implicit operator QueryScore(string query) => new QueryScore { Query = query, Score = 1 };
    }
}
