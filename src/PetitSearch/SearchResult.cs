using System.Collections.Generic;
using System.Linq;

namespace PetitSearch
{
    public class SearchResult<TDocument>
    {
        public static SearchResult<TDocument> Empty => new SearchResult<TDocument>(new List<Hit<TDocument>>(), 0);

        public SearchResult(IList<Hit<TDocument>> hits, int total)
        {
            Hits = hits;
            Total = total;
        }

        /// <summary>Best hit first.</summary>
        public IList<Hit<TDocument>> Hits { get; }

        /// <summary>How many documents matched, which can exceed the hits returned.</summary>
        public int Total { get; }
    }

    /// <summary>
    /// A matching document: its id, score, the query that found it and, where the index stores
    /// documents, the document itself.
    /// </summary>
    public class Hit<TDocument>
    {
        public Hit(double score, TDocument document, string documentId, QueryScore searchQuery, IList<FieldScore> fieldScores)
        {
            Score = score;
            Document = document;
            DocumentId = documentId;
            SearchQuery = searchQuery;
            FieldScores = fieldScores;
        }

        public double Score { get; }
        public TDocument Document { get; }
        public string DocumentId { get; }
        public QueryScore SearchQuery { get; }
        public IList<FieldScore> FieldScores { get; }

        /// <summary>The queries that found the document: the one of SearchQuery, or none.</summary>
        public IList<QueryScore> SearchQueries => SearchQuery == null ? null : new[] { SearchQuery };

        /// <summary>
        /// Merges the hits of one document from several queries, given in ascending score order.
        /// </summary>
        public static Hit<TDocument> FromSortedHits(MultiSearchMergeScoreStrategy strategy, Hit<TDocument>[] sortedHits)
        {
            return strategy switch
            {
                MultiSearchMergeScoreStrategy.TopScore => sortedHits.Last(),
                _ => throw new System.ArgumentOutOfRangeException(nameof(strategy))
            };
        }
    }
}
