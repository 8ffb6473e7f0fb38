/*
 * Exposes one switch, Enabled, which defaults to false and is read through BitsRuntime on each
 * access, and a Subscribe that hooks a callback to that key alone.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

internal sealed class Display2Bits : IDisplay2Bits, ITypedBitGroup
{
    public string Path => "zalsabex.broker.display2";

    public bool Enabled => BitsRuntime.GetBool("zalsabex.broker.display2.enabled", false);

    public IDisposable Subscribe(SynchronizationContext? context, Action onAnyChanged)
    {
        // A null callback throws ArgumentNullException.
        if (onAnyChanged == null) throw new ArgumentNullException(nameof(onAnyChanged));
        return new CompositeSubscription(new List<IDisposable>
        {
            BitsRuntime.SubscribeRaw("zalsabex.broker.display2.enabled", context, onAnyChanged)
        });
    }
}
