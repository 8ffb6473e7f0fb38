/*
 * Exposes ZenvenexDebug, a boolean read from BitsRuntime with default false on each access, and a
 * Subscribe tied to that key.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

/// <summary>
/// Shares its path with the zenvenex token view but reads a different key.
/// </summary>
internal sealed class ZenvenexHttpLogBits : IZenvenexHttpLogBits, ITypedBitGroup
{
    /// <summary>
    /// ServiceTokenBitsZenvenex reports "zalsabex.broker.core.zenvenex"; this path has no ".core"
    /// segment.
    /// </summary>
    public string Path => "zalsabex.broker.zenvenex";

    public bool ZenvenexDebug => BitsRuntime.GetBool("zalsabex.broker.zenvenex.zenvenex_debug", false);

    public IDisposable Subscribe(SynchronizationContext? context, Action onAnyChanged)
    {
        // A null callback throws before subscribing.
        if (onAnyChanged == null) throw new ArgumentNullException(nameof(onAnyChanged));
        return new CompositeSubscription(new List<IDisposable>
        {
            BitsRuntime.SubscribeRaw("zalsabex.broker.zenvenex.zenvenex_debug", context, onAnyChanged)
        });
    }
}
