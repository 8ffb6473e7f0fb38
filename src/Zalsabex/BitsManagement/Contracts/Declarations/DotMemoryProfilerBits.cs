/*
 * Exposes two profiler timing settings as ints read from BitsRuntime on every access, and a
 * Subscribe that fires one callback when either key changes.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

internal sealed class DotMemoryProfilerBits : IDotMemoryProfilerBits, ITypedBitGroup
{
    public string Path => "zalsabex.broker.dotmemoryprofiler";

    /// <summary>
    /// No bounds are passed to GetInt here, unlike GetIntClamped elsewhere; the defaults are 30 and
    /// 7200.
    /// </summary>
    public int InitialSnapshotSeconds => BitsRuntime.GetInt("zalsabex.broker.dotmemoryprofiler.initial_snapshot_seconds", 30);

    public int Interval => BitsRuntime.GetInt("zalsabex.broker.dotmemoryprofiler.interval", 7200);

    public IDisposable Subscribe(SynchronizationContext? context, Action onAnyChanged)
    {
        if (onAnyChanged == null) throw new ArgumentNullException(nameof(onAnyChanged));
        // Two entries, matching the two property keys.
        return new CompositeSubscription(new List<IDisposable>
        {
            BitsRuntime.SubscribeRaw("zalsabex.broker.dotmemoryprofiler.initial_snapshot_seconds", context, onAnyChanged),
            BitsRuntime.SubscribeRaw("zalsabex.broker.dotmemoryprofiler.interval", context, onAnyChanged)
        });
    }
}
