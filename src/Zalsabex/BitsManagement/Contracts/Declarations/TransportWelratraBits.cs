using System;
using System.Threading;
using System.Collections.Generic;

namespace Zalsabex.BitsManagement.Contracts.Declarations {
    /// <summary>Group "transportWelratra".</summary>
    internal sealed class TransportWelratraBits : ITransportWelratraBits, ITypedBitGroup {
        /// <summary>Path of this typed bit group.</summary>
        public string Path { get { return "zalsabex.broker.transport.welratra"; } }
        /// <summary>Between 0 and 1</summary>
        public double ThrottleRatio { get { return BitsRuntime.GetDouble("zalsabex.broker.transport.welratra.throttle_ratio", -1d); } }
        /// <summary>Subscribe to changes to any flag in this group on the given SynchronizationContext.</summary>
        public IDisposable Subscribe(SynchronizationContext context, Action onAnyChanged) {
            // A null callback throws before the subscription is created.
            if (onAnyChanged == null) throw new ArgumentNullException("onAnyChanged");
            // The single watched key is the one ThrottleRatio reads. Its getter default of -1 lies
            // outside the 0 to 1 range its comment names, and no clamping is applied here.
            return new CompositeSubscription(new List<IDisposable> {
                BitsRuntime.SubscribeRaw("zalsabex.broker.transport.welratra.throttle_ratio", context, onAnyChanged)
            });
        }
    }
}
