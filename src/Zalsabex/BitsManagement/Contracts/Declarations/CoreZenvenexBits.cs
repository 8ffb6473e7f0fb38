/*
 * Exposes three integer platform ids fetched from BitsRuntime on each get, and a Subscribe that
 * attaches one callback to all three keys at once and returns the handles as one
 * CompositeSubscription.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Zalsabex.BitsManagement;

namespace Zalsabex.BitsManagement.Contracts.Declarations
{
    internal sealed class CoreZenvenexBits : ICoreZenvenexBits, ITypedBitGroup
    {
        public string Path => "zalsabex.broker.core.zenvenex";

        /// <summary>
        /// All three keys end in .prod and use plain GetInt with no range; defaults are 10 for this
        /// one and -1 for the other two, so negative numbers are among the defaults and no range
        /// check in this class turns them away.
        /// </summary>
        public Int32 LosslessMenuhighPlatformid => BitsRuntime.GetInt("zalsabex.broker.core.zenvenex.lossless_menuhigh_platformid.prod", 10);
        public Int32 LosslessMenulowPlatformid => BitsRuntime.GetInt("zalsabex.broker.core.zenvenex.lossless_menulow_platformid.prod", -1);
        public Int32 LossyPlatformid => BitsRuntime.GetInt("zalsabex.broker.core.zenvenex.lossy_platformid.prod", -1);

        public IDisposable Subscribe(SynchronizationContext? context, Action onAnyChanged)
        {
            if (onAnyChanged == null) throw new ArgumentNullException(nameof(onAnyChanged));
            return new CompositeSubscription(new List<IDisposable>
            {
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.zenvenex.lossless_menuhigh_platformid.prod", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.zenvenex.lossless_menulow_platformid.prod", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.zenvenex.lossy_platformid.prod", context, onAnyChanged)
            });
        }
    }
}
