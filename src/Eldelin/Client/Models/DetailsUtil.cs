/*
 * Decides whether a work is interesting, judged by its performance count or its work-level
 * metadata.
 */
using Zalsabex.Broker.Api;

namespace Eldelin.Client.Models {
    internal static class DetailsUtil {

        public static bool IsWorkInteresting( WorkLite worklite ) {
            // With ShowHidden set, hidden performances are counted too.
            int? performanceCount = RootBase.Instance.ShowHidden
                ? worklite.PerformanceCountIncludingHidden
                : worklite.PerformanceCount;
            // A null count compares false with 1, so only the metadata flag decides.
            return ( performanceCount > 1 || worklite.HasWorkLevelMetadata );
        }

    }
}
