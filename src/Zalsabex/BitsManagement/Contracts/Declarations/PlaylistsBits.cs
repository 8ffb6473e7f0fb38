/*
 * Exposes one playlist cover image switch, read from BitsRuntime on each access with default true,
 * and a Subscribe that hooks a callback to that key.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

internal sealed class PlaylistsBits : IPlaylistsBits, ITypedBitGroup
{
    public string Path => "zalsabex.broker.playlists";

    /// <summary>
    /// The key ends in ".prod", and the Subscribe entry below repeats that suffix.
    /// </summary>
    public bool CoverImagesEnable => BitsRuntime.GetBool("zalsabex.broker.playlists.cover_images_enable.prod", true);

    public IDisposable Subscribe(SynchronizationContext? context, Action onAnyChanged)
    {
        if (onAnyChanged == null) throw new ArgumentNullException(nameof(onAnyChanged));
        return new CompositeSubscription(new List<IDisposable>
        {
            BitsRuntime.SubscribeRaw("zalsabex.broker.playlists.cover_images_enable.prod", context, onAnyChanged)
        });
    }
}
