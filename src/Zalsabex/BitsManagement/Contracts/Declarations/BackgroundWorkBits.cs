/*
 * Declares one boolean on the core path, on by default, and a Subscribe method that registers its
 * key for change notification.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Zalsabex.BitsManagement;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

internal sealed class BackgroundWorkBits : IBackgroundWorkBits, ITypedBitGroup
{
    public string Path => "zalsabex.broker.core";

    /// <summary>
    /// The key ends in a ".prod" segment after the setting name, and Subscribe below uses the
    /// identical string.
    /// </summary>
    public bool BackgroundWorkSchedulingEnabled => BitsRuntime.GetBool("zalsabex.broker.core.background_work_scheduling_enabled.prod", true);

    public IDisposable Subscribe(SynchronizationContext? context, Action onAnyChanged)
    {
        if (onAnyChanged is null) throw new ArgumentNullException(nameof(onAnyChanged));
        return new CompositeSubscription(new List<IDisposable>
        {
            BitsRuntime.SubscribeRaw("zalsabex.broker.core.background_work_scheduling_enabled.prod", context, onAnyChanged),
        });
    }
}
