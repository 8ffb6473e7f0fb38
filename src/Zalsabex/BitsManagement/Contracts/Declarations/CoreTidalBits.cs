/*
 * Exposes Tidal client settings, a client version string and seven boolean switches, each read
 * from BitsRuntime when the property is accessed, so a new value shows up on the next read.
 * Subscribe attaches one callback to all eight keys and returns them as one CompositeSubscription.
 * Its Path is the same as ServiceTokenBitsTidal's, but the two groups read different keys.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

internal sealed class CoreTidalBits : ICoreTidalBits, ITypedBitGroup
{
    public string Path => "zalsabex.broker.core.tidal";

    /// <summary>
    /// Passes a fixed version string as the default.
    /// </summary>
    public string ClientVersion => BitsRuntime.GetString("zalsabex.broker.core.tidal.client_version", "2026.1.13");

    public bool OptimizedPlaylistSyncing => BitsRuntime.GetBool("zalsabex.broker.core.tidal.optimized_playlist_syncing", true);

    public bool RefreshTokenAfterError => BitsRuntime.GetBool("zalsabex.broker.core.tidal.refresh_token_after_error", true);

    public bool ShowHiresPlaylists => BitsRuntime.GetBool("zalsabex.broker.core.tidal.show_hires_playlists", false);

    public bool ShowRecentlyUpdatedPlaylists => BitsRuntime.GetBool("zalsabex.broker.core.tidal.show_recently_updated_playlists", true);

    public bool ShowUserfeedPlaylists => BitsRuntime.GetBool("zalsabex.broker.core.tidal.show_userfeed_playlists", false);

    public bool UseMax => BitsRuntime.GetBool("zalsabex.broker.core.tidal.use_max", true);

    public bool UsePersonalizedSuggestions => BitsRuntime.GetBool("zalsabex.broker.core.tidal.use_personalized_suggestions", false);

    public IDisposable Subscribe(SynchronizationContext? context, Action onAnyChanged)
    {
        // A null callback throws before any key is subscribed.
        if (onAnyChanged == null) throw new ArgumentNullException(nameof(onAnyChanged));
        // Eight entries, one per property key and in the same order; keep them in step when adding
        // or renaming a property.
        return new CompositeSubscription(new List<IDisposable>
        {
            BitsRuntime.SubscribeRaw("zalsabex.broker.core.tidal.client_version", context, onAnyChanged),
            BitsRuntime.SubscribeRaw("zalsabex.broker.core.tidal.optimized_playlist_syncing", context, onAnyChanged),
            BitsRuntime.SubscribeRaw("zalsabex.broker.core.tidal.refresh_token_after_error", context, onAnyChanged),
            BitsRuntime.SubscribeRaw("zalsabex.broker.core.tidal.show_hires_playlists", context, onAnyChanged),
            BitsRuntime.SubscribeRaw("zalsabex.broker.core.tidal.show_recently_updated_playlists", context, onAnyChanged),
            BitsRuntime.SubscribeRaw("zalsabex.broker.core.tidal.show_userfeed_playlists", context, onAnyChanged),
            BitsRuntime.SubscribeRaw("zalsabex.broker.core.tidal.use_max", context, onAnyChanged),
            BitsRuntime.SubscribeRaw("zalsabex.broker.core.tidal.use_personalized_suggestions", context, onAnyChanged)
        });
    }
}
