/*
 * Exposes one boolean and three double intervals for network reachability, fetched from
 * BitsRuntime on each get, with the doubles read through a clamped getter given explicit bounds.
 * Subscribe ties one callback to all four keys.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Zalsabex.BitsManagement;

namespace Zalsabex.BitsManagement.Contracts.Declarations
{
    internal sealed class NetworkReachabilityBits : INetworkReachabilityBits, ITypedBitGroup
    {
        public string Path => "zalsabex.broker.core.network_reachability";

        public Boolean SimulateNetworkReachability => BitsRuntime.GetBool("zalsabex.broker.core.network_reachability.simulate_network_reachability", false);
        /// <summary>
        /// Min interval passes a range of 0.0 to 86400.0, so zero is inside it, while the rate
        /// interval on the next line passes 0.001 as its lower bound and so excludes zero.
        /// </summary>
        public Double ThrottleMinInterval => BitsRuntime.GetDoubleClamped("zalsabex.broker.core.network_reachability.throttle_min_interval", 3.0, 0.0, 86400.0);
        public Double ThrottleRateInterval => BitsRuntime.GetDoubleClamped("zalsabex.broker.core.network_reachability.throttle_rate_interval", 60.0, 0.001, 86400.0);
        /// <summary>
        /// The upper bound is Double.MaxValue, leaving 1.0 as the only effective limit on this
        /// value.
        /// </summary>
        public Double AvailabilityPollInterval => BitsRuntime.GetDoubleClamped("zalsabex.broker.core.network_reachability.availability_poll_interval", 5.0, 1.0, Double.MaxValue);

        public IDisposable Subscribe(SynchronizationContext? context, Action onAnyChanged)
        {
            if (onAnyChanged == null) throw new ArgumentNullException(nameof(onAnyChanged));
            return new CompositeSubscription(new List<IDisposable>
            {
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.network_reachability.simulate_network_reachability", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.network_reachability.throttle_min_interval", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.network_reachability.throttle_rate_interval", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.network_reachability.availability_poll_interval", context, onAnyChanged)
            });
        }
    }
}
