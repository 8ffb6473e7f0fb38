/*
 * Exposes one integer fetched from BitsRuntime on each get, defaulting to 0, and a Subscribe that
 * runs a callback when that key changes.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Zalsabex.BitsManagement;

namespace Zalsabex.BitsManagement.Contracts.Declarations
{
    internal sealed class MetadataProxyBits : IMetadataProxyBits, ITypedBitGroup
    {
        public string Path => "zalsabex.broker.core.metadata.proxy";

        /// <summary>
        /// Despite the percent in the key, no 0 to 100 range is passed to GetInt, so any limit must
        /// be applied by callers.
        /// </summary>
        public Int32 NetworkDropPercent => BitsRuntime.GetInt("zalsabex.broker.core.metadata.proxy.network_drop_percent", 0);

        public IDisposable Subscribe(SynchronizationContext? context, Action onAnyChanged)
        {
            if (onAnyChanged == null) throw new ArgumentNullException(nameof(onAnyChanged));
            return new CompositeSubscription(new List<IDisposable>
            {
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.metadata.proxy.network_drop_percent", context, onAnyChanged)
            });
        }
    }
}
