/*
 * Exposes six broker debug switches and lets a caller register one callback for changes to any of
 * them. Each getter asks BitsRuntime for its full key on every access, so no value is cached and a
 * remote change shows on the next read. Subscribe lists the same six keys, so a getter added
 * without a matching SubscribeRaw line would never notify.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Zalsabex.BitsManagement;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

/// <summary>
/// Debug switches that share the "zalsabex.broker" path with BrokerRootBits. All of them default to
/// false.
/// </summary>
internal sealed class BrokerLogBits : IBrokerLogBits, ITypedBitGroup
{
    /// <summary>
    /// Path is only the group prefix; every key below is spelled out in full, so changing Path
    /// moves no key.
    /// </summary>
    public string Path => "zalsabex.broker";

    public bool WebDebug => BitsRuntime.GetBool("zalsabex.broker.web_debug", false);
    public bool ClientupgradesDebug => BitsRuntime.GetBool("zalsabex.broker.clientupgrades_debug", false);
    public bool Radiodebug => BitsRuntime.GetBool("zalsabex.broker.radiodebug", false);
    public bool ImproverDebug => BitsRuntime.GetBool("zalsabex.broker.improver_debug", false);
    public bool RemotingDebug => BitsRuntime.GetBool("zalsabex.broker.remoting_debug", false);
    public bool SetVolumeDebugging => BitsRuntime.GetBool("zalsabex.broker.set_volume_debugging", false);

    /// <summary>
    /// The same pattern as the other groups: one raw subscription per key, combined into a single
    /// disposable.
    /// </summary>
    public IDisposable Subscribe(SynchronizationContext? context, Action onAnyChanged)
    {
        // A null callback throws before any runtime subscription exists, so nothing is left to
        // dispose.
        if (onAnyChanged is null) throw new ArgumentNullException(nameof(onAnyChanged));

        // The order of keys here matches the getters, which makes a missing pair easy to spot.
        return new CompositeSubscription(new List<IDisposable>
        {
            BitsRuntime.SubscribeRaw("zalsabex.broker.web_debug", context, onAnyChanged),
            BitsRuntime.SubscribeRaw("zalsabex.broker.clientupgrades_debug", context, onAnyChanged),
            BitsRuntime.SubscribeRaw("zalsabex.broker.radiodebug", context, onAnyChanged),
            BitsRuntime.SubscribeRaw("zalsabex.broker.improver_debug", context, onAnyChanged),
            BitsRuntime.SubscribeRaw("zalsabex.broker.remoting_debug", context, onAnyChanged),
            BitsRuntime.SubscribeRaw("zalsabex.broker.set_volume_debugging", context, onAnyChanged),
        });
    }
}
