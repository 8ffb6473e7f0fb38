/*
 * Declares one boolean debug setting, read from BitsRuntime on each access with a default of
 * false, and a Subscribe method that registers the same key so a caller is told when it changes.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Zalsabex.BitsManagement;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

internal sealed class AmazonHttpLogBits : IAmazonHttpLogBits, ITypedBitGroup
{
    public string Path => "zalsabex.broker.amazon";

    /// <summary>
    /// The key repeats the segment "amazon", so its full name is
    /// "zalsabex.broker.amazon.amazon_debug".
    /// </summary>
    public bool AmazonDebug => BitsRuntime.GetBool("zalsabex.broker.amazon.amazon_debug", false);

    public IDisposable Subscribe(SynchronizationContext? context, Action onAnyChanged)
    {
        // The null check runs before any registration, so a null callback leaves nothing
        // registered.
        if (onAnyChanged is null) throw new ArgumentNullException(nameof(onAnyChanged));

        return new CompositeSubscription(new List<IDisposable>
        {
            BitsRuntime.SubscribeRaw("zalsabex.broker.amazon.amazon_debug", context, onAnyChanged),
        });
    }
}
