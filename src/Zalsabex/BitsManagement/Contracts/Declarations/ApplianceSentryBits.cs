/*
 * Declares one string setting on the appliance path, fetched from BitsRuntime with a built-in
 * default on each access. Subscribe registers that single key and returns the registration wrapped
 * in a composite handle.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Zalsabex.BitsManagement;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

internal sealed class ApplianceSentryBits : IApplianceSentryBits, ITypedBitGroup
{
    public string Path => "zalsabex.broker.appliance.sentry";

    public string Dsn => BitsRuntime.GetString("zalsabex.broker.appliance.sentry.dsn", "https://SENTRY_PUBLIC_KEY@monitoring.vendor.example/3");

    public IDisposable Subscribe(SynchronizationContext? context, Action onAnyChanged)
    {
        if (onAnyChanged is null) throw new ArgumentNullException(nameof(onAnyChanged));

        return new CompositeSubscription(new List<IDisposable>
        {
            BitsRuntime.SubscribeRaw("zalsabex.broker.appliance.sentry.dsn", context, onAnyChanged),
        });
    }
}
