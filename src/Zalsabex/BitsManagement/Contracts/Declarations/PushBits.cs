/*
 * Exposes one reconnect switch, ImmediateReconnect, read from BitsRuntime with default false at
 * every access, and a Subscribe that reports changes to that key.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

internal sealed class PushBits : IPushBits, ITypedBitGroup
{
    public string Path => "zalsabex.broker.push";

    public bool ImmediateReconnect => BitsRuntime.GetBool("zalsabex.broker.push.immediate_reconnect", false);

    public IDisposable Subscribe(SynchronizationContext? context, Action onAnyChanged)
    {
        // A null callback throws ArgumentNullException before subscribing.
        if (onAnyChanged == null) throw new ArgumentNullException(nameof(onAnyChanged));
        return new CompositeSubscription(new List<IDisposable>
        {
            BitsRuntime.SubscribeRaw("zalsabex.broker.push.immediate_reconnect", context, onAnyChanged)
        });
    }
}
