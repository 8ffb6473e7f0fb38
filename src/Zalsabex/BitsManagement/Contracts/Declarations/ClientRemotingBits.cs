using System;
using System.Threading;
using System.Collections.Generic;

namespace Zalsabex.BitsManagement.Contracts.Declarations {
    /// <summary>Group "clientRemoting".</summary>
    internal sealed class ClientRemotingBits : IClientRemotingBits, ITypedBitGroup {
        /// <summary>Path of this typed bit group.</summary>
        public string Path { get { return "zalsabex.client.remoting"; } }
        /// <summary>Enable Timed Latency Analytics for Remoting. Measures request round-trip time and sends analytics every minute</summary>
        public bool LatencyAnalyticsEnabled { get { return BitsRuntime.GetBool("zalsabex.client.remoting.latency_analytics_enabled", false); } }
        /// <summary>Subscribe to changes to any flag in this group on the given SynchronizationContext.</summary>
        public IDisposable Subscribe(SynchronizationContext context, Action onAnyChanged) {
            // A null callback throws before the subscription is created.
            if (onAnyChanged == null) throw new ArgumentNullException("onAnyChanged");
            // A single key, the same one LatencyAnalyticsEnabled reads.
            return new CompositeSubscription(new List<IDisposable> {
                BitsRuntime.SubscribeRaw("zalsabex.client.remoting.latency_analytics_enabled", context, onAnyChanged)
            });
        }
    }
}
