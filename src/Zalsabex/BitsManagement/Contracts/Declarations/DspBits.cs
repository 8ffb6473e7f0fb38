/*
 * Exposes two DSP switches, RadianceDev and Sonarworks, each defaulting to false and read from
 * BitsRuntime when accessed. Subscribe hooks one callback to both keys and bundles the two handles
 * into a CompositeSubscription.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

internal sealed class DspBits : IDspBits, ITypedBitGroup
{
    public string Path => "zalsabex.broker.dsp";

    public bool RadianceDev => BitsRuntime.GetBool("zalsabex.broker.dsp.radiance_dev", false);

    public bool Sonarworks => BitsRuntime.GetBool("zalsabex.broker.dsp.sonarworks", false);

    public IDisposable Subscribe(SynchronizationContext? context, Action onAnyChanged)
    {
        // Throws on a null callback before subscribing.
        if (onAnyChanged == null) throw new ArgumentNullException(nameof(onAnyChanged));
        return new CompositeSubscription(new List<IDisposable>
        {
            BitsRuntime.SubscribeRaw("zalsabex.broker.dsp.radiance_dev", context, onAnyChanged),
            BitsRuntime.SubscribeRaw("zalsabex.broker.dsp.sonarworks", context, onAnyChanged)
        });
    }
}
