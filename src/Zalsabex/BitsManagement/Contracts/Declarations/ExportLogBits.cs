/*
 * Exposes one export debug switch, read from BitsRuntime with default false on each access, and a
 * Subscribe that reports changes to that single key.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

internal sealed class ExportLogBits : IExportLogBits, ITypedBitGroup
{
    public string Path => "zalsabex.broker.export";

    public bool Debug => BitsRuntime.GetBool("zalsabex.broker.export.debug", false);

    public IDisposable Subscribe(SynchronizationContext? context, Action onAnyChanged)
    {
        // A null callback throws ArgumentNullException.
        if (onAnyChanged == null) throw new ArgumentNullException(nameof(onAnyChanged));
        return new CompositeSubscription(new List<IDisposable>
        {
            BitsRuntime.SubscribeRaw("zalsabex.broker.export.debug", context, onAnyChanged)
        });
    }
}
