using System;

namespace Zalsabex.Audio.AirPlay.Legacy
{
#region enums

    public static class AirPlayProtocol {
        /// <summary>
        /// Sent as the client's identification string in requests.
        /// </summary>
        public const string DefaultUserAgent = "iTunes/12.6 (Macintosh; OS X 10.12.4)";
    }

    public enum AudioPacketEncryptionType
    {
        None,
        AES,
        ChaChaPoly
    }

    public enum AirPlayEncryption
    {
        None,
        RSA,
        /// <summary>
        /// Value 3 is fixed explicitly, so MFiSAP is 4 and FairPlay_SAPv2_5 is 5; values are
        /// significant and must not be reordered.
        /// </summary>
        FairPlay = 3,
        MFiSAP,
        FairPlay_SAPv2_5
    }

    // Sources: https://openairplay.github.io/airplay-spec/status_flags.html
    [Flags]
    public enum AirPlayStatusFlags : UInt32
    {
        None = 0,
        PinRequired = 1 << 3,
        PasswordRequired = 1 << 7,
        OneTimePairingRequired = 1 << 9,
        DeviceWasSetupForHKAccessControl = 1 << 10,
        TightSyncIsGroupLeader = 1 << 13,
        ReceiverSessionIsActive = 1 << 17
    }

    // Sources: https://openairplay.github.io/airplay-spec/features.html
    [Flags]
    public enum AirPlayFeatureFlags : UInt64
    {
        None = 0,
        SupportsAirPlayAudio = 1 << 9,    // bit 0x200 (digital "air play audio")
        SupportsAudioRedundancy = 1 << 11,     // bit 0x800 - "Audio Redundancy"; SupportsAirPlayAudio dependency - Like requesting .AlacPCM
        SupportsFairPlayAuth = 1 << 14,  // bit 0x4000 - "FairPlay secure auth (v1 & v2 ?)"
        SupportsArtwork = 1 << 15,     // bit 0x8000
        SupportsProgress = 1 << 16,    // bit 0x10000 - "Updating current position"
        SupportsDaapNowPlaying = 1 << 17,    // bit 0x20000 - "DAAP now playing (meta data)"
        AudioFormats_0 = 1 << 18,    // bit 0x40000 (needed to support MaxFramesPerPacket == 352)
        AudioFormats_1 = 1 << 19,    // bit 0x80000
        AudioFormats_2 = 1 << 20,    // bit 0x100000
        AudioFormats_3 = 1 << 21,    // bit 0x200000 (needed to support AudioCodec.AAC)
        SupportsRSAAuth = 1 << 23,   // bit 0x800000 - "RSA authentication (v2) - swapped with 24" - but also "AirPlay 2"
        SupportsMFIAuth = 1 << 26,   // bit 0x4000000 - "MFi legacy pairing and decryption"
        SupportsLegacyPairing = 1 << 27, // bit 0x8000000
        HasUnifiedAdvertiserInfo = 1 << 30, // bit 0x40000000
        /// <summary>
        /// 1UL is required: 1 &lt;&lt; 31 is a negative int and would sign-extend into the upper 32
        /// bits.
        /// </summary>
        MaybeRequiresPairing = 1UL << 31,   // bit 0x80000000 - "AirPlay requires PIN-based authentication"
        IsCarPlay = 1UL << 32,  // bit 0x100000000 - "Supports AirPlay 2 CarPlay"
        SupportsUnifiedMediaControl = 1UL << 38, // bit 0x4000000000 - "Supports buffered mode via TCP/RTCP/HTTP"
        SupportsBufferedAudio = 1UL << 40, // bit 0x10000000000 - "Supports buffered mode (via RTP/UDP/HTTP)"
        SupportsPTP = 1UL << 41, // bit 0x20000000000 - "Supports PTP timing protocol (Apple protocol for time sync)"
        SupportsSystemPairing = 1UL << 43,  // bit 0x80000000000 - "Supports HomeKit pairing and access control"
        SupportsHomeKitPairing = 1UL << 46, // bit 0x400000000000 - "MetadataControlAndHomeKitPairing ? (Home pod)"
        CoreUtilsPairing = 1UL << 48, // bit 0x1000000000000
        SupportsBPlistNowPlaying = 1UL << 50, // bit 0x4000000000000 - "Supports common protocol BPLIST metadata"
        SupportsUnifiedPairingAndMFI = 1UL << 51, // bit 0x8000000000000 - "Unified pairing and MFI authentication"
        SupportsSetPeersExtended = 1UL << 52, // bit 0x10000000000000 - There is a "SetPeersExtended"-variant
        /// <summary>
        /// Composite masks overlap single-bit members, so test them with (flags &amp; mask) ==
        /// mask, not HasFlag on one bit.
        /// </summary>
        SupportsTransientPairing = (1UL << 48) | (1UL << 43), // bits 0x1080000000000 - "Supports system val - transient pairing, PeerManagement is also set"
        /// <summary>
        /// Shares bits 43 and 48 with SupportsTransientPairing; a speaker matching this mask also
        /// matches that one.
        /// </summary>
        SupportsCoreUtilsPairingAndEncryption = (1UL << 48) | (1UL << 46) | (1UL << 43) | (1UL << 38), // bits 0x1484000000000 - "Supports needed FPSetup2 and SETRATEANCHORTIME, etc."
        /// <summary>
        /// Combines bits 51, 41 and 40, all three required for the composite to match.
        /// </summary>
        SupportsMultiRoom = (1UL << 51) | (1UL << 41) | (1UL << 40) // bits 0x8030000000000 - "Supports grouping multiple devices together / Whole-home"
    }

    public enum AirPlayCodec
    {
        /// <summary>
        /// Numeric values equal the matching AudioCodec members and must stay aligned.
        /// </summary>
        PCM = 0,    // AudioCodec.PCM
        ALAC = 1,   // AudioCodec.ALAC
        AAC = 2,    // AudioCodec.AAC
        AAC_ELD = 3 // AudioCodec.AAC_ELD
    }

    public enum AirPlayTransport
    {
        TCP,
        UDP
    }

    public enum AirPlayChannelType
    {
        Control,
        Events
    }

    public enum AirPlayMetadata
    {
        Text,
        Artwork,
        Progress,
        BPList
    }

    public enum AirPlayOptions
    {
        Announce,
        Setup,
        Record,
        Pause,
        Flush,
        Teardown,
        Options,
        GetParameter,
        SetParameter,
        Post,
        Get
    }

#endregion

    public interface IAirPlayClient : IDisposable
    {
        bool IsPrepared { get; }

        bool IsRecording { get; }

        string DACPId { get; set; }

        string ActiveRemote { get; set; }

        void Connect(Base.ResultCallback cb_result);

        void Disconnect();

        /// <summary>
        /// Fixes the stream format at 44100 Hz, 16-bit, 2 channels; run it before WriteFrames.
        /// </summary>
        void Prepare_44100_16_2(Base.ResultCallback cb_result);

        /// <summary>
        /// Synchronously writes numbered frames divided into Interleaved 16 bit LE, 44100hz,2 channel
        /// blocks, 1024 frames wide, followed by a little endian 32-bit number indexing
        /// the source of the sample that maps to the start of buffer 0 in a multiple of 1024 continuously
        /// increasing number wrapping around when it hits 2^32. Failure to provide continuous indexes
        /// suggests that the playback timing of the song should be reset.
        /// </summary>
        void WriteFrames(byte[] buf);

        void Flush(Base.ResultCallback cb_result);

        void SetFirstSync();

        void Feedback(Base.ResultCallback cb_result);

        // db - Decibel of the output that we wish to use, with respect to the dbs supported by that output.
        // 5.10 db means we want the output to be at 5.1 db of whatever range that output has.
        void SetVolume(double db, Base.ResultCallback cb_result);

        bool UpdateMetadata(string title, string artist, string album);

        void UpdateImage(Base.ByteBuffer imagebytes);

        bool UpdatePosition(int? length, int? seek);

        event Action<IAirPlayClient> Disconnected;

        void Teardown(Base.ResultCallback cb_result);

        event Action<string> Paired;
    }

    // https://tools.ietf.org/html/rfc2326
    internal interface IRTSPClient : IDisposable
    {
        event Action Disconnected;

        System.Net.IPEndPoint LocalEndPoint { get; }

        bool PeerClosed { get; }

        void Connect(Base.ResultCallback cb_result);

        void Disconnect();

        void Request(RTSPRequest request,Base.ResultCallback<RTSPResponse> cb_result);

        Base.Result ChangeEndpoint(System.Net.IPEndPoint new_endpoint);

        /// <summary>
        /// The session key here comes from the SRP exchange, e.g. SRP6ClientSessionV1.SessionKey.
        /// </summary>
        void InitEncryption(AudioPacketEncryptionType enc_type, byte[] session_key);
    }


/// Methods used in legacy pairing (AirPlay 1)

    internal enum TLVType : byte
    {
        Method         = 0x00,
        Identifier     = 0x01, // aka _pw in spec
        Salt           = 0x02,
        PublicKey      = 0x03,
        Proof          = 0x04,
        EncryptedDataWithTag  = 0x05,
        State          = 0x06,
        Error          = 0x07,
        RetryDelay     = 0x08,
        Signature      = 0x0A,
        Flags          = 0x13
    };
}
