/*
 * Wraps one boolean, off by default, that is fetched again from BitsRuntime on each get, plus a
 * Subscribe that registers a callback on that single key and returns it as a
 * CompositeSubscription.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Zalsabex.BitsManagement;

namespace Zalsabex.BitsManagement.Contracts.Declarations
{
    internal sealed class MobileSyncBits : IMobileSyncBits, ITypedBitGroup
    {
        public string Path => "zalsabex.broker.core.mobilesync";

        public Boolean EnableTagExpansion => BitsRuntime.GetBool("zalsabex.broker.core.mobilesync.enable_tag_expansion", false);

        public IDisposable Subscribe(SynchronizationContext? context, Action onAnyChanged)
        {
            // The null check comes first, so nothing is registered when the callback is missing.
            if (onAnyChanged == null) throw new ArgumentNullException(nameof(onAnyChanged));
            return new CompositeSubscription(new List<IDisposable>
            {
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.mobilesync.enable_tag_expansion", context, onAnyChanged)
            });
        }
    }
}
