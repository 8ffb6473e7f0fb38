/*
 * Exposes one file system debug switch, CifsDebug, read through BitsRuntime with default false on
 * each access, and a Subscribe that hooks a callback to that key.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

internal sealed class FileSystemLogBits : IFileSystemLogBits, ITypedBitGroup
{
    public string Path => "zalsabex.broker.filesystem";

    public bool CifsDebug => BitsRuntime.GetBool("zalsabex.broker.filesystem.cifs_debug", false);

    public IDisposable Subscribe(SynchronizationContext? context, Action onAnyChanged)
    {
        // A null callback throws before anything is subscribed.
        if (onAnyChanged == null) throw new ArgumentNullException(nameof(onAnyChanged));
        return new CompositeSubscription(new List<IDisposable>
        {
            BitsRuntime.SubscribeRaw("zalsabex.broker.filesystem.cifs_debug", context, onAnyChanged)
        });
    }
}
