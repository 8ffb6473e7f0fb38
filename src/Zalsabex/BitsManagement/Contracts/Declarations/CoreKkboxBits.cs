/*
 * Holds a single boolean setting, default true, fetched from BitsRuntime on every get, plus a
 * Subscribe that registers the callback for that one key and returns the handle wrapped in a
 * CompositeSubscription.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Zalsabex.BitsManagement;

namespace Zalsabex.BitsManagement.Contracts.Declarations
{
    internal sealed class CoreKkboxBits : ICoreKkboxBits, ITypedBitGroup
    {
        public string Path => "zalsabex.broker.core.kkbox";

        public Boolean AlwaysLogoutOnTokenRefreshFailure => BitsRuntime.GetBool("zalsabex.broker.core.kkbox.always_logout_on_token_refresh_failure", true);

        public IDisposable Subscribe(SynchronizationContext? context, Action onAnyChanged)
        {
            // Throws before subscribing, so a null callback registers nothing.
            if (onAnyChanged == null) throw new ArgumentNullException(nameof(onAnyChanged));
            return new CompositeSubscription(new List<IDisposable>
            {
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.kkbox.always_logout_on_token_refresh_failure", context, onAnyChanged)
            });
        }
    }
}
