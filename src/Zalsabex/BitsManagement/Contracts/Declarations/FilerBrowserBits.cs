/*
 * Declares a group with a path but no keys, so it has no properties to read.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

internal sealed class FilerBrowserBits : IFilerBrowserBits, ITypedBitGroup
{
    public string Path => "zalsabex.broker.filerbrowser";

    public IDisposable Subscribe(SynchronizationContext? context, Action onAnyChanged)
    {
        if (onAnyChanged == null) throw new ArgumentNullException(nameof(onAnyChanged));
        // Empty list: the callback is checked for null but registered on no key, so this group
        // never calls it.
        return new CompositeSubscription(new List<IDisposable>
        {
        });
    }
}
