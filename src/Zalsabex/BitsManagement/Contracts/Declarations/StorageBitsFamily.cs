/*
 * Supplies per-service storage settings through one IStorageBits shape. Three sealed classes
 * hard-code the keys for the "tidal", "qobuz" and "kkbox" paths, and StorageBitsRuntime builds the
 * same seven keys for any other service name from a path computed at construction.
 * StorageBitsFamily.Get is the entry point: it returns a shared static instance for the three
 * known names, and for any other name it creates, caches and reuses one StorageBitsRuntime. All
 * four classes use identical key suffixes and fallbacks (8, 2, 72, false, false, 100, 10), so a
 * change to one fallback must be copied to the other three to keep services consistent.
 */
#pragma warning disable 1591

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Zalsabex.BitsManagement.Contracts.Declarations
{
    /// <summary>
    /// Keys are literal strings under "zalsabex.broker.storage.tidal". A StorageBitsRuntime built
    /// with the key "tidal" would produce exactly the same strings, but Get returns this instance
    /// for that name instead.
    /// </summary>
    internal sealed class StorageBitsTidal : IStorageBits, ITypedBitGroup
    {
        public string Path => "zalsabex.broker.storage.tidal";

        /// <summary>
        /// Read on each access, so the next caller sees a changed value without re-subscribing. The
        /// fallback is 8, paired with 2 for the low limit below.
        /// </summary>
        public int MaxPendingHttpRequestsHigh
        {
            get { return BitsRuntime.GetInt("zalsabex.broker.storage.tidal.max_pending_http_requests_high", 8); }
        }

        public int MaxPendingHttpRequestsLow
        {
            get { return BitsRuntime.GetInt("zalsabex.broker.storage.tidal.max_pending_http_requests_low", 2); }
        }

        public int MetadataRefreshIntervalHours
        {
            // Passes a fallback of 72 hours (3 days) with 1 and 87600 as bounds; 87600 hours is
            // 3650 days.
            get { return BitsRuntime.GetIntClamped("zalsabex.broker.storage.tidal.metadata_refresh_interval_hours", 72, 1, 87600, default(int?)); }
        }

        public bool DisableLibrarySync
        {
            get { return BitsRuntime.GetBool("zalsabex.broker.storage.tidal.disable_library_sync", false); }
        }

        public bool DisablePlaylistSync
        {
            get { return BitsRuntime.GetBool("zalsabex.broker.storage.tidal.disable_playlist_sync", false); }
        }

        /// <summary>
        /// Falls back to 100 here and to 10 for the denominator below. The two keys are read by
        /// separate calls, so a caller that combines them sees each key's value as of its own read.
        /// </summary>
        public int FullResyncCollapseMin
        {
            get { return BitsRuntime.GetInt("zalsabex.broker.storage.tidal.full_resync_collapse_min", 100); }
        }

        public int FullResyncCollapseDenominator
        {
            get { return BitsRuntime.GetInt("zalsabex.broker.storage.tidal.full_resync_collapse_denominator", 10); }
        }

        public IDisposable Subscribe(SynchronizationContext context, Action onAnyChanged)
        {
            if (onAnyChanged == null) throw new ArgumentNullException(nameof(onAnyChanged));
            return new CompositeSubscription(new List<IDisposable>
            {
                BitsRuntime.SubscribeRaw("zalsabex.broker.storage.tidal.max_pending_http_requests_high", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.storage.tidal.max_pending_http_requests_low", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.storage.tidal.metadata_refresh_interval_hours", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.storage.tidal.disable_library_sync", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.storage.tidal.disable_playlist_sync", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.storage.tidal.full_resync_collapse_min", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.storage.tidal.full_resync_collapse_denominator", context, onAnyChanged),
            });
        }
    }

    /// <summary>
    /// Same seven keys and fallbacks as the tidal class, under the "qobuz" path. QobuzStorageBits
    /// uses this same path for two other keys, and the two groups subscribe independently.
    /// </summary>
    internal sealed class StorageBitsQobuz : IStorageBits, ITypedBitGroup
    {
        public string Path => "zalsabex.broker.storage.qobuz";

        public int MaxPendingHttpRequestsHigh
        {
            get { return BitsRuntime.GetInt("zalsabex.broker.storage.qobuz.max_pending_http_requests_high", 8); }
        }

        public int MaxPendingHttpRequestsLow
        {
            get { return BitsRuntime.GetInt("zalsabex.broker.storage.qobuz.max_pending_http_requests_low", 2); }
        }

        public int MetadataRefreshIntervalHours
        {
            get { return BitsRuntime.GetIntClamped("zalsabex.broker.storage.qobuz.metadata_refresh_interval_hours", 72, 1, 87600, default(int?)); }
        }

        public bool DisableLibrarySync
        {
            get { return BitsRuntime.GetBool("zalsabex.broker.storage.qobuz.disable_library_sync", false); }
        }

        public bool DisablePlaylistSync
        {
            get { return BitsRuntime.GetBool("zalsabex.broker.storage.qobuz.disable_playlist_sync", false); }
        }

        public int FullResyncCollapseMin
        {
            get { return BitsRuntime.GetInt("zalsabex.broker.storage.qobuz.full_resync_collapse_min", 100); }
        }

        public int FullResyncCollapseDenominator
        {
            get { return BitsRuntime.GetInt("zalsabex.broker.storage.qobuz.full_resync_collapse_denominator", 10); }
        }

        public IDisposable Subscribe(SynchronizationContext context, Action onAnyChanged)
        {
            if (onAnyChanged == null) throw new ArgumentNullException(nameof(onAnyChanged));
            return new CompositeSubscription(new List<IDisposable>
            {
                BitsRuntime.SubscribeRaw("zalsabex.broker.storage.qobuz.max_pending_http_requests_high", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.storage.qobuz.max_pending_http_requests_low", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.storage.qobuz.metadata_refresh_interval_hours", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.storage.qobuz.disable_library_sync", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.storage.qobuz.disable_playlist_sync", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.storage.qobuz.full_resync_collapse_min", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.storage.qobuz.full_resync_collapse_denominator", context, onAnyChanged),
            });
        }
    }

    /// <summary>
    /// Same seven keys and fallbacks under the "kkbox" path, returned by Get for that exact name.
    /// </summary>
    internal sealed class StorageBitsKkbox : IStorageBits, ITypedBitGroup
    {
        public string Path => "zalsabex.broker.storage.kkbox";

        public int MaxPendingHttpRequestsHigh
        {
            get { return BitsRuntime.GetInt("zalsabex.broker.storage.kkbox.max_pending_http_requests_high", 8); }
        }

        public int MaxPendingHttpRequestsLow
        {
            get { return BitsRuntime.GetInt("zalsabex.broker.storage.kkbox.max_pending_http_requests_low", 2); }
        }

        public int MetadataRefreshIntervalHours
        {
            get { return BitsRuntime.GetIntClamped("zalsabex.broker.storage.kkbox.metadata_refresh_interval_hours", 72, 1, 87600, default(int?)); }
        }

        public bool DisableLibrarySync
        {
            get { return BitsRuntime.GetBool("zalsabex.broker.storage.kkbox.disable_library_sync", false); }
        }

        public bool DisablePlaylistSync
        {
            get { return BitsRuntime.GetBool("zalsabex.broker.storage.kkbox.disable_playlist_sync", false); }
        }

        public int FullResyncCollapseMin
        {
            get { return BitsRuntime.GetInt("zalsabex.broker.storage.kkbox.full_resync_collapse_min", 100); }
        }

        public int FullResyncCollapseDenominator
        {
            get { return BitsRuntime.GetInt("zalsabex.broker.storage.kkbox.full_resync_collapse_denominator", 10); }
        }

        public IDisposable Subscribe(SynchronizationContext context, Action onAnyChanged)
        {
            if (onAnyChanged == null) throw new ArgumentNullException(nameof(onAnyChanged));
            return new CompositeSubscription(new List<IDisposable>
            {
                BitsRuntime.SubscribeRaw("zalsabex.broker.storage.kkbox.max_pending_http_requests_high", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.storage.kkbox.max_pending_http_requests_low", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.storage.kkbox.metadata_refresh_interval_hours", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.storage.kkbox.disable_library_sync", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.storage.kkbox.disable_playlist_sync", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.storage.kkbox.full_resync_collapse_min", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.storage.kkbox.full_resync_collapse_denominator", context, onAnyChanged),
            });
        }
    }

    /// <summary>
    /// Builds its seven keys at run time from the prefix stored in _path, so any service name
    /// outside the three fixed ones gets the same settings shape and fallbacks.
    /// </summary>
    internal sealed class StorageBitsRuntime : IStorageBits, ITypedBitGroup
    {
        /// <summary>
        /// Fixed for the instance's lifetime. Every getter and Subscribe append their suffix to
        /// this value, so reads and notifications refer to the same keys.
        /// </summary>
        private readonly string _path;

        /// <summary>
        /// The name is appended as-is, so an empty key gives the path "zalsabex.broker.storage." and
        /// keys such as ".max_pending_http_requests_high" are appended after it.
        /// </summary>
        internal StorageBitsRuntime(string key)
        {
            // Example: key "abc" gives the path "zalsabex.broker.storage.abc" and the high-limit
            // key "zalsabex.broker.storage.abc.max_pending_http_requests_high".
            _path = "zalsabex.broker.storage." + key;
        }

        public string Path => _path;

        public int MaxPendingHttpRequestsHigh
        {
            // Concatenates on every get, so the key string is rebuilt on each access rather than
            // stored.
            get { return BitsRuntime.GetInt(_path + ".max_pending_http_requests_high", 8); }
        }

        public int MaxPendingHttpRequestsLow
        {
            get { return BitsRuntime.GetInt(_path + ".max_pending_http_requests_low", 2); }
        }

        public int MetadataRefreshIntervalHours
        {
            get { return BitsRuntime.GetIntClamped(_path + ".metadata_refresh_interval_hours", 72, 1, 87600, default(int?)); }
        }

        public bool DisableLibrarySync
        {
            get { return BitsRuntime.GetBool(_path + ".disable_library_sync", false); }
        }

        public bool DisablePlaylistSync
        {
            get { return BitsRuntime.GetBool(_path + ".disable_playlist_sync", false); }
        }

        public int FullResyncCollapseMin
        {
            get { return BitsRuntime.GetInt(_path + ".full_resync_collapse_min", 100); }
        }

        public int FullResyncCollapseDenominator
        {
            get { return BitsRuntime.GetInt(_path + ".full_resync_collapse_denominator", 10); }
        }

        public IDisposable Subscribe(SynchronizationContext context, Action onAnyChanged)
        {
            if (onAnyChanged == null) throw new ArgumentNullException(nameof(onAnyChanged));
            // Uses the same concatenations as the getters. Editing a suffix in one place but not
            // the other would leave that setting read from one key and watched on another.
            return new CompositeSubscription(new List<IDisposable>
            {
                BitsRuntime.SubscribeRaw(_path + ".max_pending_http_requests_high", context, onAnyChanged),
                BitsRuntime.SubscribeRaw(_path + ".max_pending_http_requests_low", context, onAnyChanged),
                BitsRuntime.SubscribeRaw(_path + ".metadata_refresh_interval_hours", context, onAnyChanged),
                BitsRuntime.SubscribeRaw(_path + ".disable_library_sync", context, onAnyChanged),
                BitsRuntime.SubscribeRaw(_path + ".disable_playlist_sync", context, onAnyChanged),
                BitsRuntime.SubscribeRaw(_path + ".full_resync_collapse_min", context, onAnyChanged),
                BitsRuntime.SubscribeRaw(_path + ".full_resync_collapse_denominator", context, onAnyChanged),
            });
        }
    }

    /// <summary>
    /// Looks up storage settings by service name. It maps the three fixed names to their static
    /// instances and caches one runtime instance for each other name.
    /// </summary>
    internal static class StorageBitsFamily
    {
        /// <summary>
        /// Created once at type initialization and shared by every caller of Get for the matching
        /// name.
        /// </summary>
        internal static readonly IStorageBits Tidal = new StorageBitsTidal();
        internal static readonly IStorageBits Qobuz = new StorageBitsQobuz();
        internal static readonly IStorageBits Kkbox = new StorageBitsKkbox();
        /// <summary>
        /// Ordinal comparison keeps names case-sensitive, matching the case-sensitive switch in
        /// Get. For example, "Tidal" misses the "tidal" case and is cached here as its own entry
        /// with path "zalsabex.broker.storage.Tidal".
        /// </summary>
        private static readonly ConcurrentDictionary<string, IStorageBits> _other =
            new ConcurrentDictionary<string, IStorageBits>(StringComparer.Ordinal);

        internal static IStorageBits Get(string service)
        {
            // A null service matches none of the cases, since a switch on a null string skips
            // every constant label, so it falls to the default branch.
            switch (service)
            {
                case "tidal": return Tidal;
                case "qobuz": return Qobuz;
                case "kkbox": return Kkbox;
                // Null becomes the empty string because ConcurrentDictionary throws on a null key.
                // If two threads race on a new name, GetOrAdd may run the factory more than once,
                // but only one instance is stored and every caller receives that stored instance.
                default: return _other.GetOrAdd(service ?? string.Empty, key => new StorageBitsRuntime(key));
            }
        }
    }
}
