using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace PetitSearch
{
    /// <summary>
    /// A full-text index of one document type: documents are added and removed by id, and a
    /// search returns the matching ones ranked.
    /// </summary>
    public interface ISearchEngine<TDocument> : IDisposable
    {
        Task<Dictionary<string, long>> IndexDocuments(IList<TDocument> documents, CancellationToken cancellationToken = default);

        Task Delete(IEnumerable<string> documentIds);

        Task<SearchResult<TDocument>> Search(SearchRequest request, CancellationToken cancellationToken = default);
    }

    /// <summary>An engine whose storage can be rewritten to drop deleted documents.</summary>
    public interface ISupportsCompaction
    {
        /// <summary>Returns how many segments were rewritten.</summary>
        int Compact(double minDeadRatio);
    }
}
