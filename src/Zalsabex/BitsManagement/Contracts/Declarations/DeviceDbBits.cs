/*
 * Exposes the device database image retry cooldown as an int read from BitsRuntime on every
 * access, with a Subscribe that reports changes to that one key.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

internal sealed class DeviceDbBits : IDeviceDbBits, ITypedBitGroup
{
    public string Path => "zalsabex.broker.devicedb";

    /// <summary>
    /// Default 300 with bounds 1 and int.MaxValue, so only the lower bound 1 limits the value.
    /// </summary>
    public int ImageRetryCooldownSec => BitsRuntime.GetIntClamped("zalsabex.broker.devicedb.image_retry_cooldown_sec", 300, 1, int.MaxValue, default(int?));

    public IDisposable Subscribe(SynchronizationContext? context, Action onAnyChanged)
    {
        if (onAnyChanged == null) throw new ArgumentNullException(nameof(onAnyChanged));
        return new CompositeSubscription(new List<IDisposable>
        {
            BitsRuntime.SubscribeRaw("zalsabex.broker.devicedb.image_retry_cooldown_sec", context, onAnyChanged)
        });
    }
}
