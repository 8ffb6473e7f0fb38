using System;
using System.Threading;
using System.Collections.Generic;

namespace Zalsabex.BitsManagement.Contracts.Declarations {
    /// <summary>Group "clientEssentials".</summary>
    internal sealed class ClientEssentialsBits : IClientEssentialsBits, ITypedBitGroup {
        /// <summary>Path of this typed bit group.</summary>
        public string Path { get { return "zalsabex.client.essentials"; } }
        /// <summary>Interval in ms between essentials card-count polls. Floored at 15s so a misconfiguration cannot hammer the Core.</summary>
        public int CountPollMs { get { return BitsRuntime.GetIntClamped("zalsabex.client.essentials.count_poll_ms", 300000, 15000, int.MaxValue, null); } }
        /// <summary>Window in ms after the Essentials home row settles during which the UI gently polls for the card count. Floored at 1 minute.</summary>
        public int CountPollWindowMs { get { return BitsRuntime.GetIntClamped("zalsabex.client.essentials.count_poll_window_ms", 1800000, 60000, int.MaxValue, null); } }
        /// <summary>Server-side floor for essentials home strip catalog misses. If a live catalog lookup returns fewer usable cards than this threshold, the strip falls back to cached usable cards.</summary>
        public int MinStripCards { get { return BitsRuntime.GetIntClamped("zalsabex.client.essentials.min_strip_cards", 7, 1, int.MaxValue, null); } }
        /// <summary>Delay before revealing the Essentials home row. Raise for QC sessions that need a visually stable window (e.g. 120000 = 2 min stagger).</summary>
        public int RevealMs { get { return BitsRuntime.GetIntClamped("zalsabex.client.essentials.reveal_ms", 750, 0, int.MaxValue, null); } }
        /// <summary>the image strip on home woild include foryou images</summary>
        public bool StripForyou { get { return BitsRuntime.GetBool("zalsabex.client.essentials.strip_foryou", false); } }
        /// <summary>Subscribe to changes to any flag in this group on the given SynchronizationContext.</summary>
        public IDisposable Subscribe(SynchronizationContext context, Action onAnyChanged) {
            // A null callback throws before any subscription exists.
            if (onAnyChanged == null) throw new ArgumentNullException("onAnyChanged");
            // The getters clamp values against floors: 15000 ms for the poll interval, 60000 ms
            // for the poll window, 1 for the card count and 0 for the reveal delay. A raw change
            // below a floor still fires onAnyChanged, and re-reading the property then returns the
            // floor, for example 5000 read as 15000.
            return new CompositeSubscription(new List<IDisposable> {
                BitsRuntime.SubscribeRaw("zalsabex.client.essentials.count_poll_ms", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.client.essentials.count_poll_window_ms", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.client.essentials.min_strip_cards", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.client.essentials.reveal_ms", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.client.essentials.strip_foryou", context, onAnyChanged)
            });
        }
    }
}
