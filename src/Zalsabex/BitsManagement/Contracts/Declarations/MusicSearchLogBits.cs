/*
 * Exposes one search debug switch, read from BitsRuntime with default false on each access, and a
 * Subscribe bound to that key.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

internal sealed class MusicSearchLogBits : IMusicSearchLogBits, ITypedBitGroup
{
    /// <summary>
    /// Sits one segment below "zalsabex.broker.music", the path that CensusBits and MusicLogBits
    /// report.
    /// </summary>
    public string Path => "zalsabex.broker.music.search";

    public bool Debug => BitsRuntime.GetBool("zalsabex.broker.music.search.debug", false);

    public IDisposable Subscribe(SynchronizationContext? context, Action onAnyChanged)
    {
        if (onAnyChanged == null) throw new ArgumentNullException(nameof(onAnyChanged));
        return new CompositeSubscription(new List<IDisposable>
        {
            BitsRuntime.SubscribeRaw("zalsabex.broker.music.search.debug", context, onAnyChanged)
        });
    }
}
