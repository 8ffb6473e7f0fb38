/*
 * Exposes one extra logging switch, read from BitsRuntime with default false on each access, and a
 * Subscribe tied to that key.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

internal sealed class FtmsibBits : IFtmsibBits, ITypedBitGroup
{
    /// <summary>
    /// The path contains a hyphen, and the keys below repeat it exactly.
    /// </summary>
    public string Path => "zalsabex.broker.ftmsi-b";

    public bool EnableExtraLogging => BitsRuntime.GetBool("zalsabex.broker.ftmsi-b.enable_extra_logging", false);

    public IDisposable Subscribe(SynchronizationContext? context, Action onAnyChanged)
    {
        // A null callback throws.
        if (onAnyChanged == null) throw new ArgumentNullException(nameof(onAnyChanged));
        return new CompositeSubscription(new List<IDisposable>
        {
            BitsRuntime.SubscribeRaw("zalsabex.broker.ftmsi-b.enable_extra_logging", context, onAnyChanged)
        });
    }
}
