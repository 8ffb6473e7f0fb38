using System;
using System.Threading;
using System.Collections.Generic;

namespace Zalsabex.BitsManagement.Contracts.Declarations {
    /// <summary>Group "transportDsp".</summary>
    internal sealed class TransportDspBits : ITransportDspBits, ITypedBitGroup {
        /// <summary>Path of this typed bit group.</summary>
        public string Path { get { return "zalsabex.broker.transport.dsp"; } }
        /// <summary>Return dummy/default OHD details</summary>
        public bool OhdDummyData { get { return BitsRuntime.GetBool("zalsabex.broker.transport.dsp.ohd_dummy_data", false); } }
        /// <summary>debug for OHD/0-latency"</summary>
        public bool OhdDebug { get { return BitsRuntime.GetBool("zalsabex.broker.transport.dsp.ohd_debug", false); } }
        /// <summary>Subscribe to changes to any flag in this group on the given SynchronizationContext.</summary>
        public IDisposable Subscribe(SynchronizationContext context, Action onAnyChanged) {
            // A null callback throws before anything is subscribed.
            if (onAnyChanged == null) throw new ArgumentNullException("onAnyChanged");
            // Only the two DSP keys are watched, the same two the getters read.
            return new CompositeSubscription(new List<IDisposable> {
                BitsRuntime.SubscribeRaw("zalsabex.broker.transport.dsp.ohd_dummy_data", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.transport.dsp.ohd_debug", context, onAnyChanged)
            });
        }
    }
}
