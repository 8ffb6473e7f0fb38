/*
 * Exposes SlurpDebug, read from BitsRuntime with default false on each access, and a Subscribe on
 * that key alone.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

internal sealed class MusicLogBits : IMusicLogBits, ITypedBitGroup
{
    /// <summary>
    /// Same Path as CensusBits; the two groups read different keys under it.
    /// </summary>
    public string Path => "zalsabex.broker.music";

    public bool SlurpDebug => BitsRuntime.GetBool("zalsabex.broker.music.slurp_debug", false);

    public IDisposable Subscribe(SynchronizationContext? context, Action onAnyChanged)
    {
        if (onAnyChanged == null) throw new ArgumentNullException(nameof(onAnyChanged));
        return new CompositeSubscription(new List<IDisposable>
        {
            BitsRuntime.SubscribeRaw("zalsabex.broker.music.slurp_debug", context, onAnyChanged)
        });
    }
}
