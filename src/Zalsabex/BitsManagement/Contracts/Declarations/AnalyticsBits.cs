/*
 * Exposes two boolean settings under one prefix and lets a caller watch both with one callback.
 * Each property asks BitsRuntime on every access, with false when unset. Subscribe registers the
 * same callback and synchronization context once per key and returns one handle over both
 * registrations, so the callback cannot tell which key changed.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

internal sealed class AnalyticsBits : global::Zalsabex.BitsManagement.Contracts.Declarations.IAnalyticsBits
{
    public string Path => "zalsabex.analytics";

    /// <summary>
    /// The keys are written out in full rather than built from Path, so changing Path alone leaves
    /// them as they are.
    /// </summary>
    public bool DebugEvents => global::Zalsabex.BitsManagement.Contracts.BitsRuntime.GetBool("zalsabex.analytics.debug_events", false);

    public bool V2Enabled => global::Zalsabex.BitsManagement.Contracts.BitsRuntime.GetBool("zalsabex.analytics.v2_enabled", false);

    public IDisposable Subscribe(SynchronizationContext? context, Action onAnyChanged)
    {
        // The check comes first, so a null callback throws before any key is registered.
        if (onAnyChanged is null)
        {
            throw new ArgumentNullException(nameof(onAnyChanged));
        }

        return new CompositeSubscription(new List<IDisposable>
        {
            global::Zalsabex.BitsManagement.Contracts.BitsRuntime.SubscribeRaw("zalsabex.analytics.debug_events", context, onAnyChanged),
            global::Zalsabex.BitsManagement.Contracts.BitsRuntime.SubscribeRaw("zalsabex.analytics.v2_enabled", context, onAnyChanged),
        });
    }
}
