/*
 * Exposes one boolean, DeezerDebug, read from BitsRuntime on each access with default false, and a
 * Subscribe that attaches the callback to that single key.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

internal sealed class DeezerHttpLogBits : IDeezerHttpLogBits, ITypedBitGroup
{
    public string Path => "zalsabex.broker.deezer";

    public bool DeezerDebug => BitsRuntime.GetBool("zalsabex.broker.deezer.deezer_debug", false);

    public IDisposable Subscribe(SynchronizationContext? context, Action onAnyChanged)
    {
        // Throws before subscribing when the callback is null.
        if (onAnyChanged == null) throw new ArgumentNullException(nameof(onAnyChanged));
        return new CompositeSubscription(new List<IDisposable>
        {
            BitsRuntime.SubscribeRaw("zalsabex.broker.deezer.deezer_debug", context, onAnyChanged)
        });
    }
}
