using System;
using System.Collections.Generic;
using System.Threading;

using Zalsabex.BitsManagement;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

/// <summary>
/// Holds a single debug switch for the "zalsabex.broker.audio" path, and it defaults to false.
/// </summary>
internal sealed class AudioLogBits : IAudioLogBits, ITypedBitGroup
{
    public string Path => "zalsabex.broker.audio";

    public bool Hslradiodebug => BitsRuntime.GetBool("zalsabex.broker.audio.hslradiodebug", false);

    public IDisposable Subscribe(SynchronizationContext? context, Action onAnyChanged)
    {
        if (onAnyChanged is null) throw new ArgumentNullException(nameof(onAnyChanged));

        return new CompositeSubscription(new List<IDisposable>
        {
            BitsRuntime.SubscribeRaw("zalsabex.broker.audio.hslradiodebug", context, onAnyChanged),
        });
    }
}
