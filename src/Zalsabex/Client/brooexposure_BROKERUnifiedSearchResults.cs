/*
 * Script helpers for unified search results: whether any top result exists, and explicit disposal.
 */
using Zendazo;
using System;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client
{
    [Extension(typeof(UnifiedSearchResults))]
    public static class brooexposure_BROKERUnifiedSearchResults
    {
        /// <summary>
        /// False both when TopSearchResults is null and when it is empty.
        /// </summary>
        public static bool property_get_has_top_result(UnifiedSearchResults results)
        {
            return results.TopSearchResults != null && results.TopSearchResults.Count > 0;
        }

        /// <summary>Releases the results when the page is done with them.</summary>
        public static void method_discard(UnifiedSearchResults results)
        {
            results.Dispose();
        }
    }
}
