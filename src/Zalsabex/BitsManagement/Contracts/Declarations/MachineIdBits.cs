/*
 * Declares one JSON-backed object setting on the base path and a Subscribe method that registers
 * its key. This group's callback is therefore separate from the one ApiGatewayBits registers for
 * its own keys on the same path.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Zalsabex.BitsManagement;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

/// <summary>
/// Shares the path "zalsabex.base" with ApiGatewayBits but declares a separate key.
/// </summary>
internal sealed class MachineIdBits : IMachineIdBits, ITypedBitGroup
{
    public string Path => "zalsabex.base";

    /// <summary>
    /// The default comes from JsonDefault("null"), and the type is nullable.
    /// </summary>
    public object? MachineIdBlacklist => BitsRuntime.GetObject("zalsabex.base.machine_id_blacklist", BitsRuntime.JsonDefault("null"));

    public IDisposable Subscribe(SynchronizationContext? context, Action onAnyChanged)
    {
        if (onAnyChanged is null) throw new ArgumentNullException(nameof(onAnyChanged));

        return new CompositeSubscription(new List<IDisposable>
        {
            BitsRuntime.SubscribeRaw("zalsabex.base.machine_id_blacklist", context, onAnyChanged),
        });
    }
}
