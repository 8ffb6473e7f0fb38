/*
 * Holds an on/off switch and a refresh interval for messaging, both fetched from BitsRuntime on
 * every get, and a Subscribe that runs one callback when either key changes.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Zalsabex.BitsManagement;

namespace Zalsabex.BitsManagement.Contracts.Declarations
{
    internal sealed class MessagingBits : IMessagingBits, ITypedBitGroup
    {
        public string Path => "zalsabex.broker.core.messaging";

        public Boolean Enable => BitsRuntime.GetBool("zalsabex.broker.core.messaging.enable", true);
        /// <summary>
        /// Default 480 with plain GetInt and no range, so bounds, including whether zero is
        /// allowed, are left to callers.
        /// </summary>
        public Int32 RefreshIntervalMinutes => BitsRuntime.GetInt("zalsabex.broker.core.messaging.refresh_interval_minutes", 480);

        public IDisposable Subscribe(SynchronizationContext? context, Action onAnyChanged)
        {
            if (onAnyChanged == null) throw new ArgumentNullException(nameof(onAnyChanged));
            return new CompositeSubscription(new List<IDisposable>
            {
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.messaging.enable", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.messaging.refresh_interval_minutes", context, onAnyChanged)
            });
        }
    }
}
