using System;
using System.Threading;
using System.Collections.Generic;

namespace Zalsabex.BitsManagement.Contracts.Declarations {
    /// <summary>Group "transportUpnp".</summary>
    internal sealed class TransportUpnpBits : ITransportUpnpBits, ITypedBitGroup {
        /// <summary>Path of this typed bit group.</summary>
        public string Path { get { return "zalsabex.broker.transport.upnp"; } }
        /// <summary>Enable Upnp DidStreamend fix to not prematurely finalize at 99% progress</summary>
        public bool EnableDidStreamEndFix { get { return BitsRuntime.GetBool("zalsabex.broker.transport.upnp.enable_did_stream_end_fix", true); } }
        /// <summary>Enables the GALVELIN position timer fix to additionally periodically reset our AVTransport position as well</summary>
        public bool EnableGalvelinPositionTimerFix { get { return BitsRuntime.GetBool("zalsabex.broker.transport.upnp.enable_galvelin_position_timer_fix", false); } }
        /// <summary>Enables UPNP device discovery debugging</summary>
        public bool DiscoveryDebug { get { return BitsRuntime.GetBool("zalsabex.broker.transport.upnp.discovery_debug", false); } }
        /// <summary>Subscribe to changes to any flag in this group on the given SynchronizationContext.</summary>
        public IDisposable Subscribe(SynchronizationContext context, Action onAnyChanged) {
            // A null callback throws before any subscription exists.
            if (onAnyChanged == null) throw new ArgumentNullException("onAnyChanged");
            // Three keys, matching the three getters; a new getter needs its key added here too or
            // its changes will not reach subscribers.
            return new CompositeSubscription(new List<IDisposable> {
                BitsRuntime.SubscribeRaw("zalsabex.broker.transport.upnp.enable_did_stream_end_fix", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.transport.upnp.enable_galvelin_position_timer_fix", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.transport.upnp.discovery_debug", context, onAnyChanged)
            });
        }
    }
}
