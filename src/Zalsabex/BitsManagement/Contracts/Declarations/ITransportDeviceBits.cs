/*
 * Declares switches for device connections: Airplay connection, setup and pairing, FLAC encoding
 * for two speaker families over UPnP, and a stream-time report. The group prefix is the same one
 * ITransportBits uses. Several pairing switches form one ordered chain, so whether one takes
 * effect depends on the others as well as on its own value.
 */
namespace Zalsabex.BitsManagement.Contracts.Declarations;

[BitGroup("zalsabex.broker.transport")]
public interface ITransportDeviceBits : ITypedBitGroup
{
	[Bit("if true, Zalsabex will fallback to the ip address in mdns packets instead of the address it received the packet from when connecting to Airplay devices.")]
	bool AirplayEnableMdnsresponderaddressFallback { get => true; }

	[Bit("attempt to fix airplay playback to some roku devices: https://issues.musicvendor.example/browse/ZALSABEX-9430")]
	bool AirplaySkipOptionsRequest { get => false; }

	[Bit("[INFERRED] Use AirPlay 1 for any device that needs one-time PIN pairing, skipping AirPlay 2 setup entirely. Tested before the AirPlay 2 branch, so it overrides the group-id and per-device signals that would otherwise select AirPlay 2.")]
	bool ForceAirplay1ForOnetimepairing { get => false; }

	[Bit("[INFERRED] Fall back to AirPlay 1 when AirPlay 2 setup fails for any reason. Without it, Zalsabex falls back only when the device refuses AirPlay 2 as the wrong protocol version.", Path = "airplay_enable_2_to_1_playback_fallback")]
	bool AirplayEnable2To1PlaybackFallback { get => false; }

	/// <summary>
	/// Setup1 defaults to off and Setup2 to on, so by default only the second SETUP request carries
	/// the extra fields.
	/// </summary>
	[Bit("[INFERRED] Add sender-identity fields to the first AirPlay 2 SETUP request, which opens the session. These include device id, MAC address, model, name, OS name, version and build, source version, and new group and session UUIDs. The values are fixed (a Mac mini, macOS 13.4.1, MAC 2C:F0:5D:74:44:CE), so every core that turns this on reports the same device identity.")]
	bool Airplay2SendExtraValuesInSetup1 { get => false; }

	[Bit("[INFERRED] Add stream-descriptor fields to the second AirPlay 2 SETUP request, which opens the audio stream: audioMode, isMedia, supportsDynamicStreamID, streamConnectionID (the session id) and clientID com.zalsabex.Zalsabex.")]
	bool Airplay2SendExtraValuesInSetup2 { get => true; }

	[Bit("if true, Zalsabex will send a post request to /auth-setup before sending Announce message, if the airplay device reports supporting encryption type #4.")]
	bool AirplaySendAuthsetup { get => false; }

	/// <summary>
	/// This defaults to on, so when Homekit pairing is refused, pair-verify with the stored keys
	/// runs before PIN pairing.
	/// </summary>
	[Bit("[INFERRED] When HomeKit pairing is refused as the wrong protocol version, retry with the full legacy flow: pair-verify with the stored keys, then PIN pairing. When it is off, Zalsabex goes straight to PIN pairing. Zalsabex reads it only for a device that has a password, last paired by HomeKit, and still plays AirPlay 1 audio.")]
	bool AirplayFallbackToFullLegacyPairing { get => true; }

	/// <summary>
	/// Trace with defaults: on NotFound this switch is off, so the next test,
	/// AirplayTryHomekitPairingOnNotfound, is reached and, being on, tries Homekit pairing; turning
	/// this on skips pairing whatever that second switch says.
	/// </summary>
	[Bit("[INFERRED] Treat a legacy pairing that returns NotFound as successful, so the connection continues without pairing. Zalsabex tests it before AirplayTryHomekitPairingOnNotfound, so it wins over that bit.")]
	bool AirplaySkipPinconnectOnNotfound { get => false; }

	[Bit("[INFERRED] When legacy pairing returns NotFound, try HomeKit pairing. Zalsabex reads it only when AirplaySkipPinconnectOnNotfound is off. It does not check EnableHomekitPairing.")]
	bool AirplayTryHomekitPairingOnNotfound { get => true; }

	/// <summary>
	/// Trace with defaults: on any other failure this switch is on, so Homekit pairing is tried and
	/// AirplayIgnorePinconnectFailure is never consulted; that switch takes effect only once this
	/// one is turned off.
	/// </summary>
	[Bit("[INFERRED] When legacy pairing fails for a reason other than NotFound, try HomeKit pairing. It does not check EnableHomekitPairing. While it is on, Zalsabex never reaches AirplayIgnorePinconnectFailure, because both are in the same chain and this one comes first.")]
	bool AirplayTryHomekitPairingAfterPinconnect { get => true; }

	[Bit("if set to true, Zalsabex will pretend that airplay devices always accept the password, regardless of their responses.")]
	bool AirplayIgnorePinconnectFailure { get => false; }

	/// <summary>
	/// The default of 10000 ms allows ten seconds for each send or receive, and a changed value
	/// applies from the next connect.
	/// </summary>
	[Bit("[INFERRED] How long the AirPlay RTSP control connection waits on a send or a receive before it fails. It covers every request on that connection, including pairing, OPTIONS, SETUP, RECORD, volume and FLUSH. A receiver that hangs during HomeKit pairing is dropped after this time. Zalsabex reads the value on each connect.")]
	[Unit("ms")]
	int AirplayRtspSocketTimeoutMs { get => 10000; }

	/// <summary>
	/// DisableWelratraFlac and DisableGalvelinFlac are independent, so FLAC can be turned off for
	/// one speaker family and kept for the other.
	/// </summary>
	[Bit("disables flac encoding of data sent to Welratra speakers over UPNP.")]
	bool DisableWelratraFlac { get => false; }

	[Bit("disables flac encoding of data sent to GALVELIN speakers over UPNP.")]
	bool DisableGalvelinFlac { get => false; }

	[Bit("if set to true, changes the upnp backend to report a new streamtime to the broker after updating position offsets to account for a new stream path reported by the upnp device. intended to address RN-4007")]
	bool UpnpUpdateStreamtimeAfterPath { get => false; }
}
