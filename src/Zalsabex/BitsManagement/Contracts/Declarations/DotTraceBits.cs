/*
 * Exposes two profiler switches, Install and EnableControl, both defaulting to false and read
 * through BitsRuntime on each access. Subscribe registers one callback on both keys and returns
 * the pair as a single CompositeSubscription.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

internal sealed class DotTraceBits : IDotTraceBits, ITypedBitGroup
{
    public string Path => "zalsabex.broker.dottrace";

    public bool Install => BitsRuntime.GetBool("zalsabex.broker.dottrace.install", false);

    public bool EnableControl => BitsRuntime.GetBool("zalsabex.broker.dottrace.enable_control", false);

    public IDisposable Subscribe(SynchronizationContext? context, Action onAnyChanged)
    {
        // A null callback throws before either key is subscribed.
        if (onAnyChanged == null) throw new ArgumentNullException(nameof(onAnyChanged));
        return new CompositeSubscription(new List<IDisposable>
        {
            BitsRuntime.SubscribeRaw("zalsabex.broker.dottrace.install", context, onAnyChanged),
            BitsRuntime.SubscribeRaw("zalsabex.broker.dottrace.enable_control", context, onAnyChanged)
        });
    }
}
