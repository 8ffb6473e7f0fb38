using System;
using System.Threading;
using System.Collections.Generic;

namespace Zalsabex.BitsManagement.Contracts.Declarations {
    /// <summary>Group "clientSentry".</summary>
    internal sealed class ClientSentryBits : IClientSentryBits, ITypedBitGroup {
        /// <summary>Path of this typed bit group.</summary>
        public string Path { get { return "zalsabex.client.sentry"; } }
        /// <summary>Sentry DSN (URL format for determination of endpoint, protocol, project id...)</summary>
        public string Dsn { get { return BitsRuntime.GetString("zalsabex.client.sentry.dsn", "https://SENTRY_PUBLIC_KEY@monitoring.example/4"); } }
        /// <summary>Subscribe to changes to any flag in this group on the given SynchronizationContext.</summary>
        public IDisposable Subscribe(SynchronizationContext context, Action onAnyChanged) {
            // A null callback throws before the subscription is created.
            if (onAnyChanged == null) throw new ArgumentNullException("onAnyChanged");
            // Only the DSN key is watched. A subscriber sees a change to it but must re-read Dsn,
            // and rebuild whatever was configured from the old value, for the change to take
            // effect.
            return new CompositeSubscription(new List<IDisposable> {
                BitsRuntime.SubscribeRaw("zalsabex.client.sentry.dsn", context, onAnyChanged)
            });
        }
    }
}
