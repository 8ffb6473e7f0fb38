/*
 * Read-through properties for the broker's remoting keys, each calling BitsRuntime with a fixed
 * key and fallback on every get, plus a Subscribe that registers one shared callback on all seven
 * keys. The keys in Subscribe mirror the getters one for one. A new property needs a matching
 * SubscribeRaw line, or subscribers are never told when it changes.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Threading;

namespace Zalsabex.BitsManagement.Contracts.Declarations
{
    internal sealed class RemotingBits : IRemotingBits, ITypedBitGroup
    {
        public string Path => "zalsabex.broker.remoting";

        public bool LatencyAnalyticsEnabled
        {
            get { return BitsRuntime.GetBool("zalsabex.broker.remoting.latency_analytics_enabled", false); }
        }

        /// <summary>
        /// Milliseconds: the fallback 30000 is 30 seconds, unlike CallTimeoutSecs, which counts
        /// seconds.
        /// </summary>
        public int ServerDeadPeerTimeoutMs
        {
            get { return BitsRuntime.GetInt("zalsabex.broker.remoting.server_dead_peer_timeout_ms", 30000); }
        }

        public bool UseInefficientHistoryBuffer
        {
            get { return BitsRuntime.GetBool("zalsabex.broker.remoting.use_inefficient_history_buffer", false); }
        }

        /// <summary>
        /// Seconds: the fallback 300 is five minutes.
        /// </summary>
        public int CallTimeoutSecs
        {
            get { return BitsRuntime.GetInt("zalsabex.broker.remoting.call_timeout_secs", 300); }
        }

        public int ReapWarnThreshold
        {
            get { return BitsRuntime.GetInt("zalsabex.broker.remoting.reap_warn_threshold", 300); }
        }

        /// <summary>
        /// Both sampling intervals pass 0 as their fallback.
        /// </summary>
        public int PendingCallsSampleInterval
        {
            get { return BitsRuntime.GetInt("zalsabex.broker.remoting.pending_calls_sample_interval", 0); }
        }

        public int OccupancySampleInterval
        {
            get { return BitsRuntime.GetInt("zalsabex.broker.remoting.occupancy_sample_interval", 0); }
        }

        public IDisposable Subscribe(SynchronizationContext context, Action onAnyChanged)
        {
            if (onAnyChanged == null) throw new ArgumentNullException(nameof(onAnyChanged));
            // The callback receives no argument naming the key, so a handler must re-read
            // whichever properties it needs. Because each key has its own subscription, a change
            // to several keys can invoke it several times.
            return new CompositeSubscription(new List<IDisposable>
            {
                BitsRuntime.SubscribeRaw("zalsabex.broker.remoting.latency_analytics_enabled", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.remoting.server_dead_peer_timeout_ms", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.remoting.use_inefficient_history_buffer", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.remoting.call_timeout_secs", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.remoting.reap_warn_threshold", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.remoting.pending_calls_sample_interval", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.remoting.occupancy_sample_interval", context, onAnyChanged),
            });
        }
    }
}
