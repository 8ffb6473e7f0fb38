/*
 * AirPlay transport bits, declared as interface properties whose default implementations return
 * each bit's default value, with the Bit attribute holding its description. They cover the choice
 * of implementation and of AirPlay 1 or 2, pairing for MFi, HomeKit and transient receivers, and
 * two switches that report pairing as successful. Several bits act on the same decisions, so the
 * result comes from their combination and not from one bit alone.
 */
using Zalsabex;

namespace Zalsabex.BitsManagement.Contracts.Declarations
{
    /// <summary>
    /// Group path shared by every property below, written as a dotted path like the other groups in
    /// this namespace.
    /// </summary>
    [BitGroup("zalsabex.broker.transport.airplay")]
    public interface IAirPlayBits : ITypedBitGroup
    {
        [Bit("Use the new AirPlay implementation. On by default; turn it off to go back to the legacy implementation. The Core reads it once at start, so a change applies after a restart, and the start log names the implementation in use.")]
        bool UseNewImplementation => true;

        [Bit("[INFERRED] Use AirPlay 2 for a device that gives no sign that it needs it. Zalsabex reads this only when the device has no group id with protocol version 1 or higher, is not set up for HomeKit access control, and did not last pair by transient or HomeKit pairing. The force bits, the stereo-pair rule, the protocol fallbacks and a later pairing can still change the choice.")]
        bool DefaultToAirplay2 => false;

        /// <summary>
        /// Turning this on has no effect on a client while ForceAirplay1First is also on, because
        /// that bit is applied later.
        /// </summary>
        [Bit("Force the AirPlay 2 streaming path (`SETUP`) for all AirPlay outputs instead of the per-device AirPlay 1/2 heuristic. Diagnostic override, affects all AirPlay endpoints, applies on next play.")]
        bool ForceAirplay2First => false;

        [Bit("[INFERRED] Start every new AirPlay client on AirPlay 1. Zalsabex applies it after ForceAirplay2First, so it wins when both are on. It sets only the first choice: a device with a group id still gets AirPlay 2, an AirPlay 1 SETUP refused as the wrong protocol version moves to AirPlay 2, and a later transient or HomeKit pairing selects AirPlay 2.")]
        bool ForceAirplay1First => false;

        /// <summary>
        /// Off by default, so MFi devices pair normally unless a receiver that never answers
        /// pair-verify makes this needed.
        /// </summary>
        [Bit("Kill switch for receivers that never answer pair-verify. A device that advertises MFi auth starts as already paired, even when it advertises transient pairing. A later refusal from the receiver still starts pairing.")]
        bool SkipPairingForMfiDevices => false;

        [Bit("Let a device that has a password pair by HomeKit first. Zalsabex reads it for a device whose last pairing was HomeKit, and for a receiver that advertises transient pairing. An Apple TV gets AirPlay 2 only through a HomeKit pairing, so that receiver tries HomeKit first and keeps legacy pairing as the fallback where AirPlay 1 still plays. When it is off, these devices go to legacy pairing. The NotFound and after-pinconnect retries can still try HomeKit.")]
        bool EnableHomekitPairing => true;

        /// <summary>
        /// These four transient pairing bits work together. With the defaults, a saved keypair is
        /// first checked by pair-verify, a failed pair-verify ends transient pairing, and a
        /// successful one is not taken as the end of pairing.
        /// </summary>
        [Bit("if true, transient pairing treats the early pair-verify as best-effort and always continues to pair-setup (PairTransientV2, RRD-4241).")]
        bool UseTransientPairingV2 => false;

        [Bit("if true, we send a pair-verify request before attempting transient pairing if we have a saved keypair.")]
        bool SendPairverifyForTransientPairing => true;

        [Bit("if true, abort transient pairing and return after a failure pair-verify request.")]
        bool ReturnAfterPairverifytransientFailure => true;

        [Bit("if true, treat transient pairing as successful after a successful `pair-verify` request.")]
        bool ReturnAfterPairverifytransientSuccess => false;

        /// <summary>
        /// Both report-success bits are off by default, and turning on either one hides pairing
        /// failures for every device.
        /// </summary>
        [Bit("[INFERRED] Report every pairing attempt as successful, for every device, so the connection continues to SETUP when pairing failed.")]
        bool IgnorePairingFailure => false;

        [Bit("[INFERRED] Report every pairing attempt as successful. Despite the name, Zalsabex does not check the device's MFi flag, so this applies to every device, the same as IgnorePairingFailure.")]
        bool IgnorePairingFailureForMfiDevices => false;
    }
}
