/*
 * Exposes one front panel test switch, read from BitsRuntime with default false on each access,
 * plus a Subscribe on that key alone.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

internal sealed class RaatBits : IRaatBits, ITypedBitGroup
{
    public string Path => "zalsabex.broker.raat";

    public bool FrontpanelTest => BitsRuntime.GetBool("zalsabex.broker.raat.frontpanel_test", false);

    public IDisposable Subscribe(SynchronizationContext? context, Action onAnyChanged)
    {
        // A null callback throws before anything is subscribed.
        if (onAnyChanged == null) throw new ArgumentNullException(nameof(onAnyChanged));
        return new CompositeSubscription(new List<IDisposable>
        {
            BitsRuntime.SubscribeRaw("zalsabex.broker.raat.frontpanel_test", context, onAnyChanged)
        });
    }
}
