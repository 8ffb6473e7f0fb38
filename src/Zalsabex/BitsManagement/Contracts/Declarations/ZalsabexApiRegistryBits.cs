/*
 * Defines a single-setting group for a display keepalive interval in seconds, read from
 * BitsRuntime on every access and watched through one SubscribeRaw call.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Threading;

namespace Zalsabex.BitsManagement.Contracts.Declarations
{
    internal sealed class ZalsabexApiRegistryBits : IZalsabexApiRegistryBits, ITypedBitGroup
    {
        public string Path => "zalsabex.broker.roonapi";

        public int DisplayKeepaliveSeconds
        {
            // Passes a fallback of 20 with 3 and int.MaxValue as bounds. An upper bound of
            // int.MaxValue admits any int, so 3 is the only bound that can take effect.
            get { return BitsRuntime.GetIntClamped("zalsabex.broker.roonapi.display_keepalive_seconds", 20, 3, int.MaxValue, default(int?)); }
        }

        public IDisposable Subscribe(SynchronizationContext context, Action onAnyChanged)
        {
            if (onAnyChanged == null) throw new ArgumentNullException(nameof(onAnyChanged));
            return new CompositeSubscription(new List<IDisposable>
            {
                BitsRuntime.SubscribeRaw("zalsabex.broker.roonapi.display_keepalive_seconds", context, onAnyChanged),
            });
        }
    }
}
