using System;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client
{
    /// <summary>
    /// Script members of search results: whether a top result was found (the library's top
    /// results are only set together with these) and discard, which releases the results.
    /// </summary>
    [Zendazo.Extension(typeof(global::Zalsabex.Broker.Api.UnifiedSearchResults))]
    public static class brooexposure_BROKERUnifiedSearchResults
    {
        public static bool property_get_has_top_result(UnifiedSearchResults results)
        {
            return results.TopAlbum != null || results.TopTrack != null || results.TopPerformer != null
                || results.TopComposer != null || results.TopWork != null;
        }

        public static void method_discard(UnifiedSearchResults results)
        {
            results.Dispose();
        }
    }

    /// <summary>
    /// A listen-later item's time, in the local zone like a history play's.
    /// </summary>
    [Zendazo.Extension(typeof(global::Zalsabex.Broker.Api.ListenLaterItem))]
    public static class brooexposure_BROKERListenLaterItem
    {
        public static NullDateTime property_get_time(ListenLaterItem item)
        {
            return new NullDateTime(item.Timestamp.ToLocalTime());
        }
    }
}
