/*
 * Declares one boolean on the HLS audio path, off by default and re-read from BitsRuntime each
 * time it is accessed.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Zalsabex.BitsManagement;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

internal sealed class AudioHlsBits : IAudioHlsBits, ITypedBitGroup
{
    public string Path => "zalsabex.broker.audio.hls";

    public bool RetryOrSkipTsOnFailure => BitsRuntime.GetBool("zalsabex.broker.audio.hls.retry_or_skip_ts_on_failure", false);

    public IDisposable Subscribe(SynchronizationContext? context, Action onAnyChanged)
    {
        // A null callback throws before SubscribeRaw is called, so no half-built subscription is
        // left behind.
        if (onAnyChanged is null) throw new ArgumentNullException(nameof(onAnyChanged));

        return new CompositeSubscription(new List<IDisposable>
        {
            BitsRuntime.SubscribeRaw("zalsabex.broker.audio.hls.retry_or_skip_ts_on_failure", context, onAnyChanged),
        });
    }
}
