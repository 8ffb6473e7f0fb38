using System;
using System.Threading;
using System.Collections.Generic;

namespace Zalsabex.BitsManagement.Contracts.Declarations {
    /// <summary>Group "airplay".</summary>
    internal sealed class AirPlayBits : IAirPlayBits, ITypedBitGroup {
        /// <summary>Path of this typed bit group.</summary>
        public string Path { get { return "zalsabex.broker.transport.airplay"; } }
        /// <summary>Initial default for new AirPlay device-config entries</summary>
        public bool UseNewImplementation { get { return BitsRuntime.GetBool("zalsabex.broker.transport.airplay.use_new_implementation", true); } }
        /// <summary>Defaut to making connections via airplay2.</summary>
        public bool DefaultToAirplay2 { get { return BitsRuntime.GetBool("zalsabex.broker.transport.airplay.default_to_airplay2", false); } }
        /// <summary>Attempt an AirPlay2 connection before an AirPlay1 connection when starting a new output to the device.</summary>
        public bool ForceAirplay2First { get { return BitsRuntime.GetBool("zalsabex.broker.transport.airplay.force_airplay2_first", false); } }
        /// <summary>Attempt an AirPlay1 connection before an AirPlay2 connection when starting a new output to the device.</summary>
        public bool ForceAirplay1First { get { return BitsRuntime.GetBool("zalsabex.broker.transport.airplay.force_airplay1_first", false); } }
        /// <summary>Do not pair with MFi-enabled devices for HomeKit</summary>
        public bool SkipPairingForMfiDevices { get { return BitsRuntime.GetBool("zalsabex.broker.transport.airplay.skip_pairing_for_mfi_devices", false); } }
        /// <summary>Enable HomeKit pairing</summary>
        public bool EnableHomekitPairing { get { return BitsRuntime.GetBool("zalsabex.broker.transport.airplay.enable_homekit_pairing", true); } }
        /// <summary>Use PairVerify pairing version 2</summary>
        public bool UseTransientPairingV2 { get { return BitsRuntime.GetBool("zalsabex.broker.transport.airplay.use_transient_pairing_v2", false); } }
        /// <summary>Send PairVerify for /pair-verify-transient</summary>
        public bool SendPairverifyForTransientPairing { get { return BitsRuntime.GetBool("zalsabex.broker.transport.airplay.send_pairverify_for_transient_pairing", true); } }
        /// <summary>Return after PairVerifyTransient failure</summary>
        public bool ReturnAfterPairverifytransientFailure { get { return BitsRuntime.GetBool("zalsabex.broker.transport.airplay.return_after_pairverifytransient_failure", true); } }
        /// <summary>Return after PairVerifyTransient success</summary>
        public bool ReturnAfterPairverifytransientSuccess { get { return BitsRuntime.GetBool("zalsabex.broker.transport.airplay.return_after_pairverifytransient_success", false); } }
        /// <summary>Ignore AirPlay pairing failure</summary>
        public bool IgnorePairingFailure { get { return BitsRuntime.GetBool("zalsabex.broker.transport.airplay.ignore_pairing_failure", false); } }
        /// <summary>Ignore AirPlay pairing failure for MFi enabled devices</summary>
        public bool IgnorePairingFailureForMfiDevices { get { return BitsRuntime.GetBool("zalsabex.broker.transport.airplay.ignore_pairing_failure_for_mfi_devices", false); } }
        /// <summary>Subscribe to changes to any flag in this group on the given SynchronizationContext.</summary>
        public IDisposable Subscribe(SynchronizationContext context, Action onAnyChanged) {
            // The null check guards every raw subscription below, so a missing callback fails fast
            // with ArgumentNullException and nothing is registered.
            if (onAnyChanged == null) throw new ArgumentNullException("onAnyChanged");
            // Twelve keys under "zalsabex.broker.transport.airplay", matching the getters one for
            // one. ForceAirplay1First and ForceAirplay2First are separate keys and can both be
            // true at once; nothing here keeps them exclusive.
            return new CompositeSubscription(new List<IDisposable> {
                BitsRuntime.SubscribeRaw("zalsabex.broker.transport.airplay.use_new_implementation", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.transport.airplay.default_to_airplay2", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.transport.airplay.force_airplay2_first", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.transport.airplay.force_airplay1_first", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.transport.airplay.skip_pairing_for_mfi_devices", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.transport.airplay.enable_homekit_pairing", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.transport.airplay.use_transient_pairing_v2", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.transport.airplay.send_pairverify_for_transient_pairing", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.transport.airplay.return_after_pairverifytransient_failure", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.transport.airplay.return_after_pairverifytransient_success", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.transport.airplay.ignore_pairing_failure", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.transport.airplay.ignore_pairing_failure_for_mfi_devices", context, onAnyChanged)
            });
        }
    }
}
