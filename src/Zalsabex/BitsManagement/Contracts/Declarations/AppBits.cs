/*
 * Exposes one integer setting, read from BitsRuntime on each access, and lets a caller watch it;
 * Subscribe wraps its single raw subscription in the same CompositeSubscription handle that groups
 * with several keys return.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

internal sealed class AppBits : global::Zalsabex.BitsManagement.Contracts.Declarations.IAppBits
{
    public string Path => "zalsabex.app";

    /// <summary>
    /// After the key come 30, 0 and int.MaxValue: the fallback and the clamp bounds, which rule out
    /// a negative throttle.
    /// </summary>
    public int InternetDiscoveryQueryThrottleSeconds => global::Zalsabex.BitsManagement.Contracts.BitsRuntime.GetIntClamped("zalsabex.app.internet_discovery_query_throttle_seconds", 30, 0, int.MaxValue);

    public IDisposable Subscribe(SynchronizationContext? context, Action onAnyChanged)
    {
        if (onAnyChanged is null)
        {
            throw new ArgumentNullException(nameof(onAnyChanged));
        }

        return new CompositeSubscription(new List<IDisposable>
        {
            global::Zalsabex.BitsManagement.Contracts.BitsRuntime.SubscribeRaw("zalsabex.app.internet_discovery_query_throttle_seconds", context, onAnyChanged),
        });
    }
}
