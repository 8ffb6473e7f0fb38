/*
 * Exposes four boolean settings under the broker API path, each read again from BitsRuntime on
 * every access with a fallback default, and lets a caller register one callback for a change to
 * any of them.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Zalsabex.BitsManagement;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

/// <summary>
/// The integration switches default to false, and SendZeroWaveform defaults to true.
/// </summary>
internal sealed class ApiBits : IApiBits, ITypedBitGroup
{
    public string Path => "zalsabex.broker.api";

    /// <summary>
    /// A getter call reads the current value, so a result kept by the caller can go stale; read it
    /// again after the change callback runs.
    /// </summary>
    public bool ClientLogEnabled => BitsRuntime.GetBool("zalsabex.broker.api.client_log_enabled", false);
    public bool Crestron => BitsRuntime.GetBool("zalsabex.broker.api.crestron", false);
    public bool Control4 => BitsRuntime.GetBool("zalsabex.broker.api.control4", false);
    public bool SendZeroWaveform => BitsRuntime.GetBool("zalsabex.broker.api.send_zero_waveform", true);

    /// <summary>
    /// One raw subscription per key, and disposing the result removes all four.
    /// </summary>
    public IDisposable Subscribe(SynchronizationContext? context, Action onAnyChanged)
    {
        // The check runs before any key is subscribed, so a null callback throws without creating
        // any raw subscription.
        if (onAnyChanged is null) throw new ArgumentNullException(nameof(onAnyChanged));

        // Each key here must match its getter string exactly, or a change to that setting will not
        // raise the callback.
        return new CompositeSubscription(new List<IDisposable>
        {
            BitsRuntime.SubscribeRaw("zalsabex.broker.api.client_log_enabled", context, onAnyChanged),
            BitsRuntime.SubscribeRaw("zalsabex.broker.api.crestron", context, onAnyChanged),
            BitsRuntime.SubscribeRaw("zalsabex.broker.api.control4", context, onAnyChanged),
            BitsRuntime.SubscribeRaw("zalsabex.broker.api.send_zero_waveform", context, onAnyChanged),
        });
    }
}
