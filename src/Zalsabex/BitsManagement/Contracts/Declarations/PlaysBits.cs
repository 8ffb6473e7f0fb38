/*
 * Exposes one int setting, TestingThresholdSeconds, read from BitsRuntime on each access, and a
 * Subscribe bound to that key.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

internal sealed class PlaysBits : IPlaysBits, ITypedBitGroup
{
    public string Path => "zalsabex.broker.plays";

    /// <summary>
    /// Default 0, and no bounds are passed to GetInt, unlike the clamped getters in other groups.
    /// </summary>
    public int TestingThresholdSeconds => BitsRuntime.GetInt("zalsabex.broker.plays.testing_threshold_seconds", 0);

    public IDisposable Subscribe(SynchronizationContext? context, Action onAnyChanged)
    {
        if (onAnyChanged == null) throw new ArgumentNullException(nameof(onAnyChanged));
        return new CompositeSubscription(new List<IDisposable>
        {
            BitsRuntime.SubscribeRaw("zalsabex.broker.plays.testing_threshold_seconds", context, onAnyChanged)
        });
    }
}
