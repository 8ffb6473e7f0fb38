/*
 * Declares no settings. Subscribe still checks its callback and returns a composite handle, but
 * over an empty list, so no key ever invokes the callback.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Zalsabex.BitsManagement;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

internal sealed class BrokerDropsBits : IBrokerDropsBits, ITypedBitGroup
{
    public string Path => "zalsabex.broker";

    public IDisposable Subscribe(SynchronizationContext? context, Action onAnyChanged)
    {
        if (onAnyChanged is null) throw new ArgumentNullException(nameof(onAnyChanged));

        return new CompositeSubscription(new List<IDisposable>
        {
        });
    }
}
