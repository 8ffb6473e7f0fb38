using System;
using System.Threading;
using System.Collections.Generic;

namespace Zalsabex.BitsManagement.Contracts.Declarations {
    /// <summary>Group "transport".</summary>
    internal sealed class TransportBits : ITransportBits, ITypedBitGroup {
        /// <summary>Path of this typed bit group.</summary>
        public string Path { get { return "zalsabex.broker.transport"; } }
        /// <summary>Cubeb / audio output read timeout (ms)</summary>
        public int ReadTimeoutMs { get { return BitsRuntime.GetInt("zalsabex.broker.transport.read_timeout_ms", -1); } }
        /// <summary>Watchdog timer interval (ms)</summary>
        public int WatchdogIntervalMs { get { return BitsRuntime.GetIntChecked("zalsabex.broker.transport.watchdog_interval_ms", 60000, 1000, int.MaxValue, null, null, null); } }
        /// <summary>Seconds to wait for a device to complete startup (e.g. GALVELIN wake/sleep) before stopping output.</summary>
        public double WaitingForDeviceStartupAlertTimeout { get { return BitsRuntime.GetDoubleClamped("zalsabex.broker.transport.waiting_for_device_startup_alert_timeout", 1d, 0d, 3600d, null); } }
        /// <summary>Delay before resync of GALVELIN (ms)</summary>
        public int GalvelinResyncDelayMs { get { return BitsRuntime.GetInt("zalsabex.broker.transport.galvelin_resync_delay_ms", 1000); } }
        /// <summary>Plays silence. Devices: GALVELIN</summary>
        public bool ForceSilence { get { return BitsRuntime.GetBool("zalsabex.broker.transport.force_silence", false); } }
        /// <summary>Globally enable or disable Smart Shuffle</summary>
        public bool EnableSmartShuffle { get { return BitsRuntime.GetBool("zalsabex.broker.transport.enable_smart_shuffle.prod", true); } }
        /// <summary>Sets how far back listening history is considered for Smart Shuffle queue generation (in minutes). Defaults to 7 days.</summary>
        public double SmartShuffleWindowMinutes { get { return BitsRuntime.GetDoubleChecked("zalsabex.broker.transport.smart_shuffle_window_minutes", 10080d, 0d, double.MaxValue, 0d, 52560000, null); } }
        /// <summary>Play Audeze content through a built-in Audeze spatializer instead of relying on runtime detection.</summary>
        public bool AudezeSpatializer { get { return BitsRuntime.GetBool("zalsabex.broker.transport.audeze_spatializer", false); } }
        /// <summary>Shortens Sleep Timer end-of-zone warning/heartbeat intervals for QA/manual testing. Production default is 30 minutes to 30 seconds.</summary>
        public bool SleepTimerTestMode { get { return BitsRuntime.GetBool("zalsabex.broker.transport.sleep_timer_test_mode", false); } }
        /// <summary>enables debug logs for airplay</summary>
        public bool AirplayDebug { get { return BitsRuntime.GetBool("zalsabex.broker.transport.airplay_debug", false); } }
        /// <summary>Enables cast debug logging</summary>
        public bool CastDebug { get { return BitsRuntime.GetBool("zalsabex.broker.transport.cast_debug", false); } }
        /// <summary>Enables debug logs for galvelin speakers</summary>
        public bool GalvelinDebug { get { return BitsRuntime.GetBool("zalsabex.broker.transport.galvelin_debug", false); } }
        /// <summary>Enables mdns debug logging</summary>
        public bool MdnsDebug { get { return BitsRuntime.GetBool("zalsabex.broker.transport.mdns_debug", false); } }
        /// <summary>enables debug logs for welratra</summary>
        public bool WelratraDebug { get { return BitsRuntime.GetBool("zalsabex.broker.transport.welratra_debug", false); } }
        /// <summary>logging for outputs/zones</summary>
        public bool ZoneDebug { get { return BitsRuntime.GetBool("zalsabex.broker.transport.zone_debug", false); } }
        /// <summary>Production default is off; enables verbose Songcast log per packet</summary>
        public bool SongcastDirectDebug { get { return BitsRuntime.GetBool("zalsabex.broker.transport.songcast_direct_debug", false); } }
        /// <summary>Subscribe to changes to any flag in this group on the given SynchronizationContext.</summary>
        public IDisposable Subscribe(SynchronizationContext context, Action onAnyChanged) {
            // A null callback is rejected before any subscription is made, so no partial set of
            // raw subscriptions is ever left registered when the argument is missing.
            if (onAnyChanged == null) throw new ArgumentNullException("onAnyChanged");
            // One raw subscription per key, with the same sixteen keys the getters read, so any
            // flag change fires onAnyChanged once per changed key. A key added to a getter but not
            // here would change without notifying subscribers. Disposing the returned object is
            // meant to release all of them together.
            return new CompositeSubscription(new List<IDisposable> {
                BitsRuntime.SubscribeRaw("zalsabex.broker.transport.read_timeout_ms", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.transport.watchdog_interval_ms", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.transport.waiting_for_device_startup_alert_timeout", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.transport.galvelin_resync_delay_ms", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.transport.force_silence", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.transport.enable_smart_shuffle.prod", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.transport.smart_shuffle_window_minutes", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.transport.audeze_spatializer", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.transport.sleep_timer_test_mode", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.transport.airplay_debug", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.transport.cast_debug", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.transport.galvelin_debug", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.transport.mdns_debug", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.transport.welratra_debug", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.transport.zone_debug", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.transport.songcast_direct_debug", context, onAnyChanged)
            });
        }
    }
}
