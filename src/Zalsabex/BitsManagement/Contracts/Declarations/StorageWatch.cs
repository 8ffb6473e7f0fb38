/*
 * Declares three setting groups that share the "zalsabex.broker.storage" prefix. StorageWatchBits
 * holds the watcher debounce and debug flags at that level, while QobuzStorageBits and
 * TidalStorageBits hold extra keys under the service child paths. Each getter calls BitsRuntime on
 * every access, and each Subscribe registers the one callback on its own listed keys only.
 * QobuzStorageBits and TidalStorageBits report the same Path strings as the per-service storage
 * groups but read different keys, so their notifications never overlap.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Threading;

namespace Zalsabex.BitsManagement.Contracts.Declarations
{
    /// <summary>
    /// Storage watcher and trace flags under "zalsabex.broker.storage"; the per-service child paths
    /// are separate groups below, so their changes do not reach this group's subscribers.
    /// </summary>
    internal sealed class StorageWatchBits : IStorageWatchBits, ITypedBitGroup
    {
        public string Path => "zalsabex.broker.storage";

        public bool PlaylistTrace
        {
            get { return BitsRuntime.GetBool("zalsabex.broker.storage.playlist_trace", false); }
        }

        /// <summary>
        /// These are two debounce values with the same fallback of 2. This one's name gives no
        /// unit, while the next is named in seconds, so callers must not assume this one is also in
        /// seconds.
        /// </summary>
        public int DirectoryWatcherDebounceTime
        {
            get { return BitsRuntime.GetInt("zalsabex.broker.storage.directory_watcher_debounce_time", 2); }
        }

        public int VolumeWatcherDebounceSeconds
        {
            get { return BitsRuntime.GetInt("zalsabex.broker.storage.volume_watcher_debounce_seconds", 2); }
        }

        public bool Trace
        {
            get { return BitsRuntime.GetBool("zalsabex.broker.storage.trace", false); }
        }

        public bool VolumeWatcherDebug
        {
            get { return BitsRuntime.GetBool("zalsabex.broker.storage.volume_watcher_debug", false); }
        }

        /// <summary>
        /// The debug flag keys are single words such as "qobuzdebug" with no separator, unlike the
        /// other keys here, and Subscribe repeats them exactly.
        /// </summary>
        public bool QobuzDebug
        {
            get { return BitsRuntime.GetBool("zalsabex.broker.storage.qobuzdebug", false); }
        }

        public bool KkboxDebug
        {
            get { return BitsRuntime.GetBool("zalsabex.broker.storage.kkboxdebug", false); }
        }

        public bool DirectoryWatcherDebug
        {
            get { return BitsRuntime.GetBool("zalsabex.broker.storage.directory_watcher_debug", false); }
        }

        public IDisposable Subscribe(SynchronizationContext context, Action onAnyChanged)
        {
            if (onAnyChanged == null) throw new ArgumentNullException(nameof(onAnyChanged));
            return new CompositeSubscription(new List<IDisposable>
            {
                BitsRuntime.SubscribeRaw("zalsabex.broker.storage.playlist_trace", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.storage.directory_watcher_debounce_time", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.storage.volume_watcher_debounce_seconds", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.storage.trace", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.storage.volume_watcher_debug", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.storage.qobuzdebug", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.storage.kkboxdebug", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.storage.directory_watcher_debug", context, onAnyChanged),
            });
        }
    }

    /// <summary>
    /// Shares its Path with the qobuz storage group but reads only the two shortfall slack keys,
    /// each with fallback 16. A subscriber here is not notified by changes to that group's seven
    /// keys.
    /// </summary>
    internal sealed class QobuzStorageBits : IQobuzStorageBits, ITypedBitGroup
    {
        public string Path => "zalsabex.broker.storage.qobuz";

        public int FullResyncAlbumShortfallSlack
        {
            get { return BitsRuntime.GetInt("zalsabex.broker.storage.qobuz.full_resync_album_shortfall_slack", 16); }
        }

        public int FullResyncTrackShortfallSlack
        {
            get { return BitsRuntime.GetInt("zalsabex.broker.storage.qobuz.full_resync_track_shortfall_slack", 16); }
        }

        public IDisposable Subscribe(SynchronizationContext context, Action onAnyChanged)
        {
            if (onAnyChanged == null) throw new ArgumentNullException(nameof(onAnyChanged));
            return new CompositeSubscription(new List<IDisposable>
            {
                BitsRuntime.SubscribeRaw("zalsabex.broker.storage.qobuz.full_resync_album_shortfall_slack", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.storage.qobuz.full_resync_track_shortfall_slack", context, onAnyChanged),
            });
        }
    }

    /// <summary>
    /// Reads one key, sync_version, under the tidal storage path with fallback 8. Like
    /// QobuzStorageBits, it keeps its subscription separate from the tidal storage group that
    /// shares its Path.
    /// </summary>
    internal sealed class TidalStorageBits : ITidalStorageBits, ITypedBitGroup
    {
        public string Path => "zalsabex.broker.storage.tidal";

        public int SyncVersion
        {
            get { return BitsRuntime.GetInt("zalsabex.broker.storage.tidal.sync_version", 8); }
        }

        /// <summary>
        /// Still wraps its single subscription in a CompositeSubscription, so every group returns
        /// the same kind of handle.
        /// </summary>
        public IDisposable Subscribe(SynchronizationContext context, Action onAnyChanged)
        {
            if (onAnyChanged == null) throw new ArgumentNullException(nameof(onAnyChanged));
            return new CompositeSubscription(new List<IDisposable>
            {
                BitsRuntime.SubscribeRaw("zalsabex.broker.storage.tidal.sync_version", context, onAnyChanged),
            });
        }
    }
}
