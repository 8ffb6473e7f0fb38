/*
 * Exposes two debug switches under the media path, each defaulting to false and read from
 * BitsRuntime on every access. Subscribe attaches a single callback to both keys, so a change to
 * either one reaches the same handler.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

internal sealed class MediaLogBits : IMediaLogBits, ITypedBitGroup
{
    public string Path => "zalsabex.broker.media";

    public bool TagextractionserviceDebug => BitsRuntime.GetBool("zalsabex.broker.media.tagextractionservice_debug", false);

    public bool AudioextractionserviceDebug => BitsRuntime.GetBool("zalsabex.broker.media.audioextractionservice_debug", false);

    public IDisposable Subscribe(SynchronizationContext? context, Action onAnyChanged)
    {
        // A null callback throws before either key is subscribed.
        if (onAnyChanged == null) throw new ArgumentNullException(nameof(onAnyChanged));
        // Two entries, in the same order as the properties.
        return new CompositeSubscription(new List<IDisposable>
        {
            BitsRuntime.SubscribeRaw("zalsabex.broker.media.tagextractionservice_debug", context, onAnyChanged),
            BitsRuntime.SubscribeRaw("zalsabex.broker.media.audioextractionservice_debug", context, onAnyChanged)
        });
    }
}
