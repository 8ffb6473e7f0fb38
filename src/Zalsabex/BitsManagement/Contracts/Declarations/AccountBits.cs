/*
 * Exposes four integer settings under the account path, each read from BitsRuntime on every
 * property access rather than held in a field, and lets a caller register one callback for changes
 * to any of them. Subscribe registers the same four keys that the getters read.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Zalsabex.BitsManagement;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

internal sealed class AccountBits : IAccountBits, ITypedBitGroup
{
    public string Path => "zalsabex.broker.account";

    public int HeartbeatInterval => BitsRuntime.GetIntClamped("zalsabex.broker.account.heartbeat_interval", 300, 1, int.MaxValue);
    public int AuthInterval => BitsRuntime.GetIntClamped("zalsabex.broker.account.auth_interval", 3600, 1, int.MaxValue);
    public int AuthRetryFloor => BitsRuntime.GetIntClamped("zalsabex.broker.account.auth_retry_floor", 30, 1, int.MaxValue);
    /// <summary>
    /// Unlike the other three, this one passes 0 rather than 1 as its lower bound, so zero falls
    /// inside its allowed range.
    /// </summary>
    public int AuthRetryMax => BitsRuntime.GetIntClamped("zalsabex.broker.account.auth_retry_max", 30, 0, int.MaxValue);

    public IDisposable Subscribe(SynchronizationContext? context, Action onAnyChanged)
    {
        if (onAnyChanged is null) throw new ArgumentNullException(nameof(onAnyChanged));

        return new CompositeSubscription(new List<IDisposable>
        {
            BitsRuntime.SubscribeRaw("zalsabex.broker.account.heartbeat_interval", context, onAnyChanged),
            BitsRuntime.SubscribeRaw("zalsabex.broker.account.auth_interval", context, onAnyChanged),
            BitsRuntime.SubscribeRaw("zalsabex.broker.account.auth_retry_floor", context, onAnyChanged),
            BitsRuntime.SubscribeRaw("zalsabex.broker.account.auth_retry_max", context, onAnyChanged),
        });
    }
}
