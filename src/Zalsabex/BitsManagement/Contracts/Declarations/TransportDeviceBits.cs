using System;
using System.Threading;
using System.Collections.Generic;

namespace Zalsabex.BitsManagement.Contracts.Declarations {
    /// <summary>Group "transportDevice".</summary>
    internal sealed class TransportDeviceBits : ITransportDeviceBits, ITypedBitGroup {
        /// <summary>Path of this typed bit group.</summary>
        public string Path { get { return "zalsabex.broker.transport"; } }
        /// <summary>Fallback to mdnsresponderAddress if resolving metainfo.local failes to first address</summary>
        public bool AirplayEnableMdnsresponderaddressFallback { get { return BitsRuntime.GetBool("zalsabex.broker.transport.airplay_enable_mdnsresponderaddress_fallback", true); } }
        /// <summary>airplay skip options request</summary>
        public bool AirplaySkipOptionsRequest { get { return BitsRuntime.GetBool("zalsabex.broker.transport.airplay_skip_options_request", false); } }
        /// <summary>force airplay 1 for onetimepairing</summary>
        public bool ForceAirplay1ForOnetimepairing { get { return BitsRuntime.GetBool("zalsabex.broker.transport.force_airplay1_for_onetimepairing", false); } }
        /// <summary>Enable airplay 2-1 fallback for  PlaybackChange (clears skip2to1 for solo and multi renderers)</summary>
        public bool AirplayEnable2To1PlaybackFallback { get { return BitsRuntime.GetBool("zalsabex.broker.transport.airplay_enable_2_to_1_playback_fallback", false); } }
        /// <summary>airplay 2 send extra values in setup1</summary>
        public bool Airplay2SendExtraValuesInSetup1 { get { return BitsRuntime.GetBool("zalsabex.broker.transport.airplay2_send_extra_values_in_setup1", false); } }
        /// <summary>airplay 2 send extra values in setup2</summary>
        public bool Airplay2SendExtraValuesInSetup2 { get { return BitsRuntime.GetBool("zalsabex.broker.transport.airplay2_send_extra_values_in_setup2", true); } }
        /// <summary>airplay sends authsetup</summary>
        public bool AirplaySendAuthsetup { get { return BitsRuntime.GetBool("zalsabex.broker.transport.airplay_send_authsetup", false); } }
        /// <summary>airplay fallback to full legacy pairing</summary>
        public bool AirplayFallbackToFullLegacyPairing { get { return BitsRuntime.GetBool("zalsabex.broker.transport.airplay_fallback_to_full_legacy_pairing", true); } }
        /// <summary>WARNING: REGARDLESS OF SOURCE, WE WILL notify airplay of pinconnect. Airplay devices should not allow negotiation or connection if pinconnect fails</summary>
        public bool AirplaySkipPinconnectOnNotfound { get { return BitsRuntime.GetBool("zalsabex.broker.transport.airplay_skip_pinconnect_on_notfound", false); } }
        /// <summary>AirPlay2 try HomeKit pairing setup on notfound</summary>
        public bool AirplayTryHomekitPairingOnNotfound { get { return BitsRuntime.GetBool("zalsabex.broker.transport.airplay_try_homekit_pairing_on_notfound", true); } }
        /// <summary>AirPlay2 try HomeKit pairing setup after pinconnect</summary>
        public bool AirplayTryHomekitPairingAfterPinconnect { get { return BitsRuntime.GetBool("zalsabex.broker.transport.airplay_try_homekit_pairing_after_pinconnect", true); } }
        /// <summary>AirPlay2 ignore pinconnect failure (continue connection)</summary>
        public bool AirplayIgnorePinconnectFailure { get { return BitsRuntime.GetBool("zalsabex.broker.transport.airplay_ignore_pinconnect_failure", false); } }
        /// <summary>AirPlay RTSP operation timeout in milliseconds</summary>
        public int AirplayRtspSocketTimeoutMs { get { return BitsRuntime.GetInt("zalsabex.broker.transport.airplay_rtsp_socket_timeout_ms", 10000); } }
        /// <summary>Don’t send flac to Welratra</summary>
        public bool DisableWelratraFlac { get { return BitsRuntime.GetBool("zalsabex.broker.transport.disable_welratra_flac", false); } }
        /// <summary>Don’t send flac to GALVELIN</summary>
        public bool DisableGalvelinFlac { get { return BitsRuntime.GetBool("zalsabex.broker.transport.disable_galvelin_flac", false); } }
        /// <summary>UPNP update streamtime after path set AVTransportURI </summary>
        public bool UpnpUpdateStreamtimeAfterPath { get { return BitsRuntime.GetBool("zalsabex.broker.transport.upnp_update_streamtime_after_path", false); } }
        /// <summary>Subscribe to changes to any flag in this group on the given SynchronizationContext.</summary>
        public IDisposable Subscribe(SynchronizationContext context, Action onAnyChanged) {
            // The check runs first, so a null callback throws before any raw subscription is
            // created. The context is passed through unchecked; its handling is left to
            // SubscribeRaw.
            if (onAnyChanged == null) throw new ArgumentNullException("onAnyChanged");
            // This list must mirror the getters above key for key; a getter whose key is missing
            // here would change silently. This group shares the "zalsabex.broker.transport" path
            // with TransportBits, so both groups read keys under one prefix and their key names
            // must not collide.
            return new CompositeSubscription(new List<IDisposable> {
                BitsRuntime.SubscribeRaw("zalsabex.broker.transport.airplay_enable_mdnsresponderaddress_fallback", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.transport.airplay_skip_options_request", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.transport.force_airplay1_for_onetimepairing", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.transport.airplay_enable_2_to_1_playback_fallback", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.transport.airplay2_send_extra_values_in_setup1", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.transport.airplay2_send_extra_values_in_setup2", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.transport.airplay_send_authsetup", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.transport.airplay_fallback_to_full_legacy_pairing", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.transport.airplay_skip_pinconnect_on_notfound", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.transport.airplay_try_homekit_pairing_on_notfound", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.transport.airplay_try_homekit_pairing_after_pinconnect", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.transport.airplay_ignore_pinconnect_failure", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.transport.airplay_rtsp_socket_timeout_ms", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.transport.disable_welratra_flac", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.transport.disable_galvelin_flac", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.transport.upnp_update_streamtime_after_path", context, onAnyChanged)
            });
        }
    }
}
