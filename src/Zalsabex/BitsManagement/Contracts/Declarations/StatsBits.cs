/*
 * Defines a one-flag group for memory usage analytics, read from BitsRuntime on each access with
 * fallback false. Its Subscribe wraps the single key's subscription in a CompositeSubscription,
 * giving the same shape as the other groups.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Threading;

namespace Zalsabex.BitsManagement.Contracts.Declarations
{
    internal sealed class StatsBits : IStatsBits, ITypedBitGroup
    {
        public string Path => "zalsabex.broker.stats";

        public bool MemoryUsageAnalyticsEnabled
        {
            get { return BitsRuntime.GetBool("zalsabex.broker.stats.memory_usage_analytics_enabled", false); }
        }

        public IDisposable Subscribe(SynchronizationContext context, Action onAnyChanged)
        {
            if (onAnyChanged == null) throw new ArgumentNullException(nameof(onAnyChanged));
            return new CompositeSubscription(new List<IDisposable>
            {
                BitsRuntime.SubscribeRaw("zalsabex.broker.stats.memory_usage_analytics_enabled", context, onAnyChanged),
            });
        }
    }
}
