/*
 * Treats a work as interesting when it has work-level metadata or more than one performance, using
 * the count that includes hidden performances while the root is set to show hidden items.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    internal static class DetailsUtil
    {
        public static bool IsWorkInteresting(WorkLite worklite)
        {
            return
                (RootBase.Instance.ShowHidden
                    ? worklite.PerformanceCountIncludingHidden
                    : worklite.PerformanceCount)
                > 1
                || worklite.HasWorkLevelMetadata;
        }
    } // class DetailsUtil
} // namespace
