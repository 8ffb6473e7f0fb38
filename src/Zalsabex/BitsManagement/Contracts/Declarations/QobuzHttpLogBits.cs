/*
 * Exposes QobuzDebug, a boolean read from BitsRuntime with default false on each access, and a
 * Subscribe bound to that key.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

internal sealed class QobuzHttpLogBits : IQobuzHttpLogBits, ITypedBitGroup
{
    /// <summary>
    /// Same Path as QobuzBits; this group reads only the debug key under it.
    /// </summary>
    public string Path => "zalsabex.broker.qobuz";

    public bool QobuzDebug => BitsRuntime.GetBool("zalsabex.broker.qobuz.qobuz_debug", false);

    public IDisposable Subscribe(SynchronizationContext? context, Action onAnyChanged)
    {
        if (onAnyChanged == null) throw new ArgumentNullException(nameof(onAnyChanged));
        return new CompositeSubscription(new List<IDisposable>
        {
            BitsRuntime.SubscribeRaw("zalsabex.broker.qobuz.qobuz_debug", context, onAnyChanged)
        });
    }
}
