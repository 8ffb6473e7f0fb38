/*
 * Exposes one file browser debug switch, read from BitsRuntime with default false at each access,
 * plus a Subscribe bound to that key only.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

internal sealed class FileBrowserBits : IFileBrowserBits, ITypedBitGroup
{
    /// <summary>
    /// Path is "zalsabex.broker.filebrowser"; FilerBrowserBits reports "filerbrowser", which is a
    /// different path.
    /// </summary>
    public string Path => "zalsabex.broker.filebrowser";

    public bool NassharemakerDebug => BitsRuntime.GetBool("zalsabex.broker.filebrowser.nassharemaker_debug", false);

    public IDisposable Subscribe(SynchronizationContext? context, Action onAnyChanged)
    {
        if (onAnyChanged == null) throw new ArgumentNullException(nameof(onAnyChanged));
        return new CompositeSubscription(new List<IDisposable>
        {
            BitsRuntime.SubscribeRaw("zalsabex.broker.filebrowser.nassharemaker_debug", context, onAnyChanged)
        });
    }
}
