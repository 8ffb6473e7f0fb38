/*
 * Exposes KkboxDebug, a boolean read through BitsRuntime with default false on every access, and a
 * Subscribe that hooks a callback to that key alone.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

internal sealed class KkboxHttpLogBits : IKkboxHttpLogBits, ITypedBitGroup
{
    public string Path => "zalsabex.broker.kkbox";

    public bool KkboxDebug => BitsRuntime.GetBool("zalsabex.broker.kkbox.kkbox_debug", false);

    public IDisposable Subscribe(SynchronizationContext? context, Action onAnyChanged)
    {
        // Throws before subscribing when the callback is null.
        if (onAnyChanged == null) throw new ArgumentNullException(nameof(onAnyChanged));
        return new CompositeSubscription(new List<IDisposable>
        {
            BitsRuntime.SubscribeRaw("zalsabex.broker.kkbox.kkbox_debug", context, onAnyChanged)
        });
    }
}
