/*
 * Exposes two Qobuz throttle settings as doubles read from BitsRuntime on every access, and a
 * Subscribe that fires one callback when either key changes. Path is shared with QobuzHttpLogBits.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

internal sealed class QobuzBits : IQobuzBits, ITypedBitGroup
{
    public string Path => "zalsabex.broker.qobuz";

    /// <summary>
    /// Default 5 with bounds 0 and 86400.
    /// </summary>
    public double ThrottleMinInterval => BitsRuntime.GetDoubleClamped("zalsabex.broker.qobuz.throttle_min_interval", 5, 0, 86400, default(double?));

    /// <summary>
    /// Default 900; its lower bound is 0.001 rather than 0, so zero lies outside the range passed,
    /// while the upper bound 86400 matches the other setting.
    /// </summary>
    public double ThrottleRateInterval => BitsRuntime.GetDoubleClamped("zalsabex.broker.qobuz.throttle_rate_interval", 900, 0.001, 86400, default(double?));

    public IDisposable Subscribe(SynchronizationContext? context, Action onAnyChanged)
    {
        if (onAnyChanged == null) throw new ArgumentNullException(nameof(onAnyChanged));
        return new CompositeSubscription(new List<IDisposable>
        {
            BitsRuntime.SubscribeRaw("zalsabex.broker.qobuz.throttle_min_interval", context, onAnyChanged),
            BitsRuntime.SubscribeRaw("zalsabex.broker.qobuz.throttle_rate_interval", context, onAnyChanged)
        });
    }
}
