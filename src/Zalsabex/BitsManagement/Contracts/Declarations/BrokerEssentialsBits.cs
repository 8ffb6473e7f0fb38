/*
 * Exposes the broker essentials settings as typed properties that call BitsRuntime on every
 * access, and lets a caller register one callback for changes to any of its seven keys. Each
 * property passes its full key and a default to a typed getter. Subscribe registers the same
 * callback once per key and bundles the handles in one CompositeSubscription.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

internal sealed class BrokerEssentialsBits : IBrokerEssentialsBits, ITypedBitGroup
{
    /// <summary>
    /// Path is only reported; every key below is written out in full rather than built from it.
    /// </summary>
    public string Path => "zalsabex.broker.essentials";

    public bool Enable => BitsRuntime.GetBool("zalsabex.broker.essentials.enable", false);

    /// <summary>
    /// Passes default 30 with bounds 1 and 100 to GetIntClamped.
    /// </summary>
    public int PopularCount => BitsRuntime.GetIntClamped("zalsabex.broker.essentials.popular_count", 30, 1, 100, default(int?));

    public string CollectionRegion => BitsRuntime.GetString("zalsabex.broker.essentials.collection_region", "us");

    public int CreateMaxTracks => BitsRuntime.GetIntClamped("zalsabex.broker.essentials.create_max_tracks", 5, 0, 50, default(int?));

    /// <summary>
    /// An upper bound of int.MaxValue leaves the lower bound 1 as the only real limit.
    /// </summary>
    public int EngagementPlays => BitsRuntime.GetIntClamped("zalsabex.broker.essentials.engagement_plays", 4, 1, int.MaxValue, default(int?));

    public bool ForceForyou => BitsRuntime.GetBool("zalsabex.broker.essentials.force_foryou", false);

    public bool Timing => BitsRuntime.GetBool("zalsabex.broker.essentials.timing", false);

    public IDisposable Subscribe(SynchronizationContext? context, Action onAnyChanged)
    {
        // Checked first, so a null callback throws before any key is subscribed.
        if (onAnyChanged == null) throw new ArgumentNullException(nameof(onAnyChanged));
        // These keys must match the property keys one to one; a property added without an entry
        // here will not trigger the callback when its value changes.
        return new CompositeSubscription(new List<IDisposable>
        {
            BitsRuntime.SubscribeRaw("zalsabex.broker.essentials.enable", context, onAnyChanged),
            BitsRuntime.SubscribeRaw("zalsabex.broker.essentials.popular_count", context, onAnyChanged),
            BitsRuntime.SubscribeRaw("zalsabex.broker.essentials.collection_region", context, onAnyChanged),
            BitsRuntime.SubscribeRaw("zalsabex.broker.essentials.create_max_tracks", context, onAnyChanged),
            BitsRuntime.SubscribeRaw("zalsabex.broker.essentials.engagement_plays", context, onAnyChanged),
            BitsRuntime.SubscribeRaw("zalsabex.broker.essentials.force_foryou", context, onAnyChanged),
            BitsRuntime.SubscribeRaw("zalsabex.broker.essentials.timing", context, onAnyChanged)
        });
    }
}
