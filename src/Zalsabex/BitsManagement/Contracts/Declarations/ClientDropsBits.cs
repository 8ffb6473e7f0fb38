using System;
using System.Threading;
using System.Collections.Generic;

namespace Zalsabex.BitsManagement.Contracts.Declarations {
    /// <summary>Group "clientDrops".</summary>
    internal sealed class ClientDropsBits : IClientDropsBits, ITypedBitGroup {
        /// <summary>Path of this typed bit group.</summary>
        public string Path { get { return "zalsabex.client"; } }
        /// <summary>Subscribe to changes to any flag in this group on the given SynchronizationContext.</summary>
        public IDisposable Subscribe(SynchronizationContext context, Action onAnyChanged) {
            // The callback is still validated, even though this group currently declares no flags.
            if (onAnyChanged == null) throw new ArgumentNullException("onAnyChanged");
            // With no keys, the composite holds an empty list, so onAnyChanged is never invoked
            // and disposing it releases nothing. The group shares the "zalsabex.client" path with
            // ClientBits.
            return new CompositeSubscription(new List<IDisposable> {
            });
        }
    }
}
