using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using PetitSearch;

namespace Zalsabex.Broker.Music
{
    /// <summary>
    /// Rescores result documents against the query terms: they go into a throwaway in-memory index
    /// that is searched once with every term optional, each [Feature] property of the document
    /// class weighing in by its Importance. Hits come best first; a document that matches no term
    /// is left out.
    /// </summary>
    public static class Rescorer
    {
        public static async Task<SearchResult<TDocument>> Rescore<TDocument>(IList<TDocument> documents, string terms)
        {
            var features = typeof(TDocument).GetProperties()
                .Select(p => (Property: p, Attribute: p.GetCustomAttribute<FeatureAttribute>()))
                .Where(x => x.Attribute != null)
                .Select(x => new Feature { FeatureName = x.Property.Name, Factor = x.Attribute.Importance })
                .ToArray();

            using var index = SearchIndex<TDocument>.Create(true);
            await index.IndexDocuments(documents, CancellationToken.None);
            return await index.Search(new SearchRequest(terms, Size: Math.Max(1, documents.Count), SearchOperator: SearchOperator.Or, Features: features));
        }
    }
}
