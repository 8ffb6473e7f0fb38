/*
 * Runs one RTSP control session to an AirPlay receiver and streams 44.1 kHz 16-bit stereo audio to
 * it as RTP over UDP. Connect opens the connection and runs OPTIONS, pairing first when needed.
 * Prepare_44100_16_2 pairs, reads GET /info, runs SETUP and RECORD in AirPlay 1 or AirPlay 2 mode,
 * sets the volume and marks the session ready. WriteFrames, the metadata updates, Flush and
 * Teardown then act on that session. PairingOrchestrator chooses between legacy PIN, transient and
 * homekit pairing, and reconnects when the receiver drops the connection mid-pairing. A generation
 * counter (_session_seq) guarded by _lock lets callbacks from a replaced connection detect that
 * they are stale and drop their results.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Base;
using Zalsabex.Audio.AirPlay;
using Zalsabex.Audio.Mdns;
using System.Text;
using System.Threading;
using Zalsabex.Logging;
using System.Diagnostics;
using System.Globalization;
using System.Threading.Tasks;
using Claunia.PropertyList;
using Chaos.NaCl;
using NaCl.Core;
using ChaCha20Poly1305 = NaCl.Core.ChaCha20Poly1305;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using Zalsabex.Audio.AirPlay.Legacy;

namespace Zalsabex.Audio.AirPlay
{
    /// <summary>
    /// Client implementing AirPlay2 transport.
    /// </summary>
    public class AirPlayClientV2: IAirPlayClient, IDisposable
    {
		/// <summary>
		/// Receiver description; FetchDeviceInfoPlist can replace it with a copy that carries the
		/// status flags reported by GET /info, so later policy checks see the receiver's own flags
		/// rather than the mDNS ones.
		/// </summary>
		AirPlayDeviceData _device;
		/// <summary>
		/// Volatile because RTSP, event and UDP callbacks read it without taking _lock; it is only
		/// set to true, inside Dispose.
		/// </summary>
		volatile bool _isdisposed;
        /// <summary>
        /// Static, so every client in the process sends the same id; it is passed to each request
        /// through RequestSender in CreateRequest.
        /// </summary>
        static string _client_id = Guid.NewGuid().ToString("n");
        /// <summary>
        /// Replaced in the constructor by a logger prefixed with the receiver's address, so lines
        /// from several receivers can be told apart.
        /// </summary>
        Zalsabex.Logging.Logger Log = new Zalsabex.Logging.Logger("airplay/clientV2", "airplaydebug", AirPlayDebug.Gate);

        /// <summary>
        /// The setter wraps a parameterless factory and ignores the endpoint; it affects only
        /// clients built by later NewSession calls, because the constructor has already built the
        /// first one.
        /// </summary>
        internal Func<IRTSPClient> ClientFactory { set { _rtsp_factory = _ => value(); } }
		private string _username = "AirTunes";
        private string _user_agent = "iTunes/12.6 (Macintosh; OS X 10.12.4)";
        /// <summary>
        /// Generation counter that MarkSessionEnded increments; async steps capture it and compare
        /// it through SessionStands, so results from an older connection or session are turned into
        /// Canceled.
        /// </summary>
        private int _session_seq;
        /// <summary>
        /// Generation captured by BeginSetup at the start of a SETUP sequence; Prepare checks it
        /// before setting _setup_ok, so a session replaced mid-setup is never reported as prepared.
        /// </summary>
        private int _setup_session;
        /// <summary>
        /// Set from the UTC tick count in each NewSession; it forms SessionUri and is also sent as
        /// the SDP session id and the AirPlay 2 streamConnectionID.
        /// </summary>
        long _session_id;
        string _session_version;
        Func<IPEndPoint, IRTSPClient> _rtsp_factory;
        IRTSPClient _client;
        /// <summary>
        /// Lease on the shared timing and control UDP sockets; NewSession renews it, and both
        /// socket properties below return null while no lease is held.
        /// </summary>
        AirPlayUdpPorts.Lease _ports;
        Socket _timing_insock => _ports?.Timing;
        Socket _control_insock => _ports?.Control;
        // only created in AirPlay 2
        TcpClient _event_client;
        /// <summary>
        /// Separate UDP socket bound to an ephemeral port; both new RTP audio packets and resends
        /// leave through it toward _server_port.
        /// </summary>
        Socket _audio_outsock;
        /// <summary>
        /// Ports the receiver gave in its SETUP replies; 0 means not yet known, and NewSession
        /// resets all four to 0.
        /// </summary>
        int _control_port;
        int _timing_port;
        int _event_port;
        int _server_port;
        /// <summary>
        /// Set only when OPTIONS evaluates successfully; while it is true, _Connect skips the
        /// handshake and reports success at once.
        /// </summary>
        bool _connect_ok;
        /// <summary>
        /// _setup_ok, _record_ok and _session_open are cleared together by NewSession, SendTeardown
        /// and Dispose; _record_ok gates metadata, volume and event-timing logic.
        /// </summary>
        volatile bool _setup_ok;
        volatile bool _record_ok;
        volatile bool _session_open;
        /// <summary>
        /// True only for the current connection once a pairing succeeded on it; unlike _pairing_ok
        /// it is reset by every NewSession, and Prepare and Setup use it to decide whether a
        /// reconnect must also redo pairing.
        /// </summary>
        volatile bool _connection_is_paired;
        /// <summary>
        /// When true, the orchestrator returns success without pairing; Options clears it when the
        /// receiver asks for pairing, and ReconnectUnpaired sets it to go on without pairing.
        /// </summary>
        volatile bool _pairing_ok;
        /// <summary>
        /// Task of the Prepare run in progress, so concurrent Prepare_44100_16_2 calls share one
        /// run instead of starting parallel SETUP sequences.
        /// </summary>
        Task<Result> _preparing;
        /// <summary>
        /// While true and the owner has not ended the session, a dropped connection only sets
        /// _dropped_during_pairing (see OnDisconnected), letting the orchestrator reconnect instead
        /// of the client being disposed.
        /// </summary>
        volatile bool _pairing_fallback_armed;
        /// <summary>
        /// Set by Disconnect and Teardown; it is half of Ended, and it makes OnDisconnected dispose
        /// even while a pairing fallback is armed.
        /// </summary>
        volatile bool _ended_by_owner;
        volatile bool _dropped_during_pairing;
        volatile bool _closed_by_receiver;
        /// <summary>
        /// Chooses the SETUP path, the keep-alive interval and the TEARDOWN body; it can change
        /// after pairing (MarkPaired) and during Setup when the first protocol is refused.
        /// </summary>
        bool _use_airplay2;
        /// <summary>
        /// One of "legacy", "transient" or "homekit" after a pairing, or null; it steers the
        /// orchestrator's order, the homekit pairing id and Prepare's fallback decision.
        /// </summary>
        string _last_pairing_type;
        /// <summary>
        /// Last level in dB passed to SetVolume; Prepare applies it unless ResolveConnectVolumeDb
        /// picks the receiver's own initial level instead.
        /// </summary>
        double _volume;
        /// <summary>
        /// Tells ResolveConnectVolumeDb whether _volume came from SetVolume or is still the unset
        /// default.
        /// </summary>
        volatile bool _volume_set_by_broker;
        /// <summary>
        /// RTP marker bit for the next packet; Record and SendTeardown set it, and WriteFrames
        /// clears it after the first packet.
        /// </summary>
        bool _marker;
        /// <summary>
        /// RTP sequence number; as a ushort it wraps from 65535 to 0 in WriteFrames, and Record
        /// starts it at a random value.
        /// </summary>
        ushort _rtp_seq;
        /// <summary>
        /// RTP timestamp in frames; WriteFrames advances it by each packet's frame count, and
        /// Record starts it at a random non-negative value.
        /// </summary>
        uint _rtp_time;
        /// <summary>
        /// Two seconds of frames at 44100 Hz (88200); sent as latencyMax, used by SyncSchedule, and
        /// subtracted from _rtp_time to stamp metadata.
        /// </summary>
        const int BufferLength = 44100 * 2;
        /// <summary>
        /// Builds and encrypts RTP packets and keeps the history that answers retransmit requests;
        /// disposed in Dispose.
        /// </summary>
        readonly AirPlayAudioSender _sender;
        /// <summary>
        /// RTP synchronization source, chosen once per client so every packet of every session from
        /// this client carries the same value.
        /// </summary>
        int _sync_source_identifier;
        /// <summary>
        /// The code given at construction; null means no code is known, which changes the
        /// orchestrator's choice and stops OPTIONS from sending a digest.
        /// </summary>
        string _password;
        // Encoded digest or null if no digest used
        string _auth_header = null;
        public Func<string> PinProvider;

        /// <summary>
        /// True when a code can be obtained at all, either the stored password or a provider that
        /// may supply one later.
        /// </summary>
        internal bool HasPinSource {
            get { return _password != null || PinProvider != null; }
        }

        /// <summary>
        /// The provider wins when it returns a non-empty string; otherwise the stored password is
        /// used, which can be null, and PairSetupPin treats null as InvalidOperation.
        /// </summary>
        string ResolvePin() {
            var p = PinProvider?.Invoke();
            return string.IsNullOrEmpty(p) ? _password : p;
        }

        /// <summary>
        /// None until OPTIONS asks for encrypted audio (AES) or the stream SETUP confirms a 32-byte
        /// session key (ChaChaPoly); Reconnect resets it to None.
        /// </summary>
        AudioPacketEncryptionType _encryption_type;
        /// <summary>
        /// Long-term key pair: _privkey signs pairing messages with Ed25519 and _pubkey is sent as
        /// the client's public key; when either is null no saved-key verify is attempted.
        /// </summary>
        byte[] _pubkey;
        byte[] _privkey;
        /// <summary>
        /// Full SRP session key from PairSetup2; PairSetup3 derives its signing and encryption keys
        /// from it, and transient pairing encrypts the control connection with it.
        /// </summary>
        byte[] _shared_secret;
        /// <summary>
        /// Audio stream key: the first 32 bytes of the SRP key after pair-setup, or the X25519
        /// secret after homekit pair-verify; sent as shk in the stream SETUP and handed to the
        /// sender for each packet.
        /// </summary>
        byte[] _session_key;

        // pairing key used for event channel keys. null is not encrypted event channel..
        byte[] _channel_secret;

        /// <summary>
        /// Fixed id used as the SRP user in PIN pairing and as the homekit pairing id for receivers
        /// last paired by "homekit" with no saved id.
        /// </summary>
        internal const string LegacyClientDeviceId = "I1Y67NO1F5VPGFAV";
        /// <summary>
        /// The id sent as Identifier in homekit pair-setup and pair-verify, and signed as part of
        /// the device info; its ASCII bytes are cached alongside.
        /// </summary>
        string _homekit_pairing_id;
        byte[] _homekit_pairing_id_bytes;
        public string HomeKitPairingId => _homekit_pairing_id;

        /// <summary>
        /// Receiver identity learned from pair-setup #3; once set, pair-verify replies must be
        /// signed by it, pair-setup must prove it again, and OPTIONS will not send a digest on an
        /// unencrypted connection.
        /// </summary>
        volatile AirPlayReceiverKey _receiver_key;
        public AirPlayReceiverKey ReceiverKey {
            get { return _receiver_key; }
            set { _receiver_key = value; }
        }

        /// <summary>
        /// Takes the 16 bytes of a new random Guid, sets bit 1 and clears bit 0 of the first byte,
        /// and returns 32 upper-case hex digits; for example a first byte of 0x53 becomes 0x52.
        /// </summary>
        internal static string NewHomeKitPairingId() {
            var b = System.Guid.NewGuid().ToByteArray();
            b[0] = (byte)((b[0] | 0x02) & 0xFE);
            return Convert.ToHexString(b);
        }

        /// <summary>
        /// Salt and info strings for AirPlayCrypto.PairingKey; each pair derives a different key
        /// from the same shared secret, so pair-setup signing, pair-setup encryption and
        /// pair-verify encryption never share a key.
        /// </summary>
        const string PairSetupControllerSignSalt = "Pair-Setup-Controller-Sign-Salt";
        const string PairSetupControllerSignInfo = "Pair-Setup-Controller-Sign-Info";
        internal const string PairSetupEncryptSalt = "Pair-Setup-Encrypt-Salt";
        internal const string PairSetupEncryptInfo = "Pair-Setup-Encrypt-Info";
        const string PairVerifyEncryptSalt = "Pair-Verify-Encrypt-Salt";
        const string PairVerifyEncryptInfo = "Pair-Verify-Encrypt-Info";

        /// <summary>
        /// Decides, per packet, whether a sync packet goes out on the control socket; restarted by
        /// Record and SendTeardown.
        /// </summary>
        SyncSchedule _sync;
        /// <summary>
        /// Polls the current control client for a close by the receiver; only one watch exists at a
        /// time.
        /// </summary>
        PeerCloseWatch _close_watch;
        /// <summary>
        /// Stopwatch timestamp of the last successful RECORD, written and read with Interlocked so
        /// the event reader sees a whole value.
        /// </summary>
        long _record_at;
        /// <summary>
        /// Value sent as mrPlaybackState when the receiver takes binary-plist now-playing commands.
        /// </summary>
        const int PlaybackPlaying = 1;
        /// <summary>
        /// Sent to the receiver as spf in the stream SETUP and used by SyncSchedule; WriteFrames
        /// advances the RTP time by the frames actually written, not by this constant.
        /// </summary>
        public const int FramesPerPacket = 352;
        /// <summary>
        /// Set through the init accessor; it makes the orchestrator try pair-setup with the code
        /// before any saved key, and RunCodeBeforeSavedKeyAsync clears it so that happens once.
        /// </summary>
        volatile bool _code_just_entered;

        /// <summary>
        /// Guards the session counter, the client and socket fields, the RTP counters and the event
        /// client.
        /// </summary>
        readonly object _lock = new object();
        readonly SessionMetadata _metadata = new SessionMetadata();
        /// <summary>
        /// Separate streaks for audio, sync and resend sends, so a run of failures in one kind of
        /// traffic is logged apart from the others.
        /// </summary>
        readonly FailureStreak _audio_failures = new FailureStreak();
        readonly FailureStreak _sync_failures = new FailureStreak();
        readonly FailureStreak _resend_failures = new FailureStreak();
        /// <summary>
        /// ASCII bytes of the legacy device id; used as the SRP user name in PinConnect's setup.
        /// </summary>
        byte[] _client_device_id = Encoding.ASCII.GetBytes(LegacyClientDeviceId);
        System.Security.Cryptography.RandomNumberGenerator _rng = System.Security.Cryptography.RandomNumberGenerator.Create();

        /// <summary>Fired once the connection has dropped, so the owner can tear whatever it built on the connection down.</summary>
        public event Action<IAirPlayClient> Disconnected;

        /// <summary>
        /// Inside the lock, a dispose that has already happened makes it a no-op; while a pairing
        /// fallback is armed and the owner has not ended the session, it only records the drop for
        /// the orchestrator; otherwise it disposes and raises Disconnected after leaving the lock,
        /// so handlers never run while _lock is held.
        /// </summary>
        void OnDisconnected() {
            lock (_lock) {
                if (_isdisposed) {
                    return;
                }
                if (_pairing_fallback_armed && !_ended_by_owner) {
                    Log.WriteDebug("connection dropped during pairing");
                    _dropped_during_pairing = true;
                    return;
                }
                Dispose();
            }
            Disconnected?.Invoke(this);
        }

        /// <summary>
        /// Replaces any previous watch with one on the current client; when it fires it marks the
        /// close and disconnects that client, which reaches OnDisconnected through the handler
        /// NewSession attached.
        /// </summary>
        void WatchForClose() {
            IRTSPClient client;
            lock (_lock) {
                if (_isdisposed) {
                    return;
                }
                client = _client;
                StopWatchingForClose();
                // The callback captures the client as it is now, not the field, so a watch that
                // fires late can only disconnect the connection it was made for.
                _close_watch = new PeerCloseWatch(client, PeerClosePollInterval, () => {
                    Log.WriteInfo("the receiver closed the connection during the session");
                    _closed_by_receiver = true;
                    client.Disconnect();
                });
            }
        }

        /// <summary>
        /// The field is cleared before the old watch is disposed, so a second caller finds null and
        /// does not dispose it twice.
        /// </summary>
        void StopWatchingForClose() {
            var watch = _close_watch;
            _close_watch = null;
            watch?.Dispose();
        }

        /// <summary>
        /// How often the close watch polls; internal and settable so it can be shortened.
        /// </summary>
        internal TimeSpan PeerClosePollInterval { get; set; } = PeerCloseWatch.DefaultInterval;

        /// <summary>
        /// Default connector for the event port; it disposes the TcpClient when the connect fails
        /// or the timeout token cancels it, then rethrows so OpenEventConnection can log the
        /// failure.
        /// </summary>
        internal Func<IPEndPoint, CancellationToken, Task<TcpClient>> ConnectEventPort { get; set; } = async (endpoint, ct) => {
            var client = new TcpClient();
            try {
                await client.ConnectAsync(endpoint, ct);
                return client;
            } catch {
                client.Dispose();
                throw;
            }
        };

        /// <summary>
        /// Limit on the event-port connect; OpenEventConnection builds its cancellation token from
        /// it.
        /// </summary>
        internal TimeSpan EventConnectTimeout { get; set; } = TimeSpan.FromMilliseconds(15000);

        /// <summary>
        /// True only when the receiver's status flags say a password is required and a non-empty
        /// password is known; then a transient Unauthorized is treated as a refusal of that
        /// password instead of a cue to try the code.
        /// </summary>
        internal static bool TransientProvesPassword(AirPlayDeviceData device, string password) {
            if (!device.StatusFlags.HasFlag(AirPlayStatusFlags.PasswordRequired)) {
                return false;
            }
            return !string.IsNullOrEmpty(password);
        }

        /// <summary>
        /// Transient pair-setup uses the password only when TransientProvesPassword holds;
        /// otherwise it sends the fixed code below.
        /// </summary>
        internal static string TransientPin(AirPlayDeviceData device, string password) {
            return TransientProvesPassword(device, password) ? password : "3939";
        }

        /// <summary>
        /// Public constructor; a null factory makes the internal one build RTSPClientV2 clients.
        /// </summary>
        public AirPlayClientV2(
                MdnsDiscovery discovery,
                AirPlayDeviceData device,
                string password,
                byte[] pubkey,
                byte[] privkey,
                string last_pairing_type, // may be null. for server state restored (never got set)
				string coreName = null,
                string homekitPairingId = null) : this(device, password, pubkey, privkey, last_pairing_type, rtsp_factory: null, coreName: coreName, homekitPairingId: homekitPairingId)
		{
		}

		/// <summary>
		/// Order matters here: _last_pairing_type is set before SetHomeKitPairingId reads it, the
		/// logger gets its prefix before SyncSchedule takes it, and NewSession runs last because it
		/// needs the factory, the device and the logger.
		/// </summary>
		internal AirPlayClientV2(
				AirPlayDeviceData device,
                string password,
				byte[] pubkey,
				byte[] privkey,
				string last_pairing_type, // may be null. for server state restored (never got set)
				Func<IPEndPoint,IRTSPClient> rtsp_factory, // nullable this is test code injection
				string coreName = null, string homekitPairingId = null)
		{
            _rtsp_factory = rtsp_factory ?? (ep => new RTSPClientV2(ep));
            // Random.Shared.Next gives a non-negative value, so the SSRC never has its top bit
            // set.
            _sync_source_identifier = Random.Shared.Next();
			_device = device;
			_password = password;
            _pubkey = pubkey;
            _privkey = privkey;
            _last_pairing_type = last_pairing_type;
            SetHomeKitPairingId(homekitPairingId);
            _sender_name = SenderName(coreName);

            Log = Log.WithPrefix(_device.Address.ToString());
            _sync = new SyncSchedule(BufferLength, FramesPerPacket, Log);
            _sender = new AirPlayAudioSender(_rng, 4000);

            // Starts paired only for receivers that need no pairing step at all; see
            // InitialPairingOk.
            _pairing_ok = InitialPairingOk(_device);
            _use_airplay2 = ShouldUseAirPlay2(_device, _last_pairing_type);
            NewSession();
        }

        /// <summary>
        /// True when the receiver was set up for homekit access control, or when it neither
        /// requires a password nor advertises that it may require pairing.
        /// </summary>
        static bool SkipsPairingByDefault(AirPlayDeviceData device) =>
            device.StatusFlags.HasFlag(AirPlayStatusFlags.DeviceWasSetupForHKAccessControl) ||
            (!device.RequiresPassword && !device.Features.HasFlag(AirPlayFeatureFlags.MaybeRequiresPairing));

        /// <summary>
        /// Receivers that support transient pairing always start unpaired, even when
        /// SkipsPairingByDefault holds; for example a receiver with no password and no
        /// MaybeRequiresPairing flag but with SupportsTransientPairing gives false here.
        /// </summary>
        internal static bool InitialPairingOk(AirPlayDeviceData device) {
            return !device.Features.HasFlag(AirPlayFeatureFlags.SupportsTransientPairing) // Transient pairing doesn't require a pairing step
                && SkipsPairingByDefault(device);
        }

        /// <summary>
        /// True exactly for receivers that would skip pairing but start unpaired because of
        /// transient support; Prepare uses it to allow going on unpaired when pairing fails.
        /// </summary>
        internal static bool FallsBackToUnpairedOnPairingFailure(AirPlayDeviceData device) =>
            !InitialPairingOk(device) && SkipsPairingByDefault(device);

        /// <summary>
        /// Must run after _last_pairing_type is set, because that value decides between the legacy
        /// id and a new one.
        /// </summary>
        void SetHomeKitPairingId(string saved) {
            _homekit_pairing_id = ResolveHomeKitPairingId(saved, _last_pairing_type, NewHomeKitPairingId);
            _homekit_pairing_id_bytes = Encoding.ASCII.GetBytes(_homekit_pairing_id);
        }

        /// <summary>
        /// A saved id wins; with none, a receiver last paired by "homekit" gets
        /// LegacyClientDeviceId; otherwise mint supplies a new id, which tests can replace.
        /// </summary>
        internal static string ResolveHomeKitPairingId(string saved, string lastPairingType, Func<string> mint) {
            if (!string.IsNullOrEmpty(saved)) {
                return saved;
            }
            if (lastPairingType == "homekit") {
                return LegacyClientDeviceId;
            }
            return mint();
        }

        internal static bool ShouldUseAirPlay2(AirPlayDeviceData device, string last_pairing_type) =>
            ProtocolPolicy.ShouldUseAirPlay2First(device, last_pairing_type);

        public string DACPId { get; set; }
        public string ActiveRemote { get; set; }

        public string SessionGroupId { get; set; }

        /// <summary>
        /// Settable only at construction; the orchestrator clears the backing field after its first
        /// use.
        /// </summary>
        public bool CodeJustEntered {
            get { return _code_just_entered; }
            init { _code_just_entered = value; }
        }

        /// <summary>
        /// Set by the close watch and by the event reader; Reconnect and NewSession clear it, and a
        /// successful /feedback after the event connection ends also clears it.
        /// </summary>
        public bool ClosedByReceiver => _closed_by_receiver;

        readonly MediaRemoteNowPlaying _now_playing = new MediaRemoteNowPlaying();

        readonly string _sender_name;

        /// <summary>
        /// Pairing TLV error codes that RefusalStatus maps to ServiceUnavailable; every other
        /// non-zero code maps to Unauthorized.
        /// </summary>
        const byte ErrorBackoff = 3;
        const byte ErrorBusy = 7;

        /// <summary>
        /// Two seconds in AirPlay 2 mode and twenty in AirPlay 1 mode.
        /// </summary>
        public TimeSpan KeepAliveInterval => TimeSpan.FromSeconds(_use_airplay2 ? 2 : 20);

        /// <summary>
        /// Last status the receiver gave to /feedback; starting at 200 means only answers that
        /// differ from the previous one are logged.
        /// </summary>
        int _feedback_answer = 200;

        /// <summary>
        /// Remembers each answered status and reports it through RtspStatus; for example 200 gives
        /// Success and 454 gives SessionNotFound, while a transport failure passes its own status
        /// through.
        /// </summary>
        public void Feedback(ResultCallback cb_result) {
            SendFeedback(result => {
                if (result.IsSuccess && result.Value.Status != _feedback_answer) {
                    Log.WriteInfo("the receiver answers /feedback with {0} {1}", result.Value.Status, result.Value.StatusText);
                }
                if (result.IsSuccess) {
                    _feedback_answer = result.Value.Status;
                }
                cb_result.Invoke(result.IsFailure ? result.Status : RtspStatus(result.Value.Status));
            });
        }

        /// <summary>
        /// Goes through whichever client is current, without a session check;
        /// CheckControlAfterEventEnded relies on that.
        /// </summary>
        void SendFeedback(Action<Result<RTSPResponse>> cb_result) {
            var req = CreateRequest("POST", "/feedback");
            _client.Request(req, result => cb_result(result));
        }

        /// <summary>
        /// Sends OPTIONS, with the stored digest when one exists. A reply asking for pairing clears
        /// _pairing_ok. A method list means success. A 401 leads to one digest retry, and only when
        /// no digest was sent yet, a password exists and the connection is encrypted or no receiver
        /// identity is known. A second 401 after the digest reports Unauthorized instead of
        /// looping.
        /// </summary>
        void Options(ResultCallback<IList<string>> cb_result) {
            Log.WriteInfo("REQUESTING OPTIONS *");
            var req = OptionsReply.Prepare(CreateRequest("OPTIONS", "*"), _auth_header);
            _client.Request(req, result => {
                var status = _ConvertStatusAndLog(result, "OPTIONS");
                if (WantsPairing(status)) {
                    _pairing_ok = false;
                }
                if (result.IsFailure) {
                    cb_result(new Result<IList<string>>(status));
                    return;
                }
                // Switches the audio to AES before ANNOUNCE, which describes the stream as
                // encrypted only when this type is AES.
                if (OptionsReply.AsksForEncryptedAudio(result.Value)) {
                    _encryption_type = AudioPacketEncryptionType.AES;
                }
                var methods = OptionsReply.Methods(result.Value);
                if (methods != null) {
                    cb_result(new Result<IList<string>>(methods));
                    return;
                }
                if (result.Value.Status != 401) {
                    cb_result(new Result<IList<string>>(status));
                    return;
                }
                // 401 it wants a password
                if (_auth_header != null || _password == null) {
                    cb_result(new Result<IList<string>>(Status.Unauthorized));
                    return;
                }
                // A receiver that has proven its identity before is expected to be reached over an
                // encrypted channel, so an unencrypted connection asking for the code gets no
                // digest.
                if (_receiver_key != null && _channel_secret == null) {
                    Log.WriteWarning("OPTIONS: an unproven connection asks for the code of a receiver that gave its identity, so no digest is sent");
                    cb_result(new Result<IList<string>>(Status.Unauthorized));
                    return;
                }
                // The digest is kept in _auth_header, so the retry and later OPTIONS requests
                // carry it until NewSession clears it.
                _auth_header = OptionsReply.DigestFor(result.Value, _password, false);
                if (_auth_header != null) {
                    Options(cb_result);    // repeat the request with the digest
                    return;
                }
                cb_result(new Result<IList<string>>(status));
            });
        }

        /// <summary>
        /// OptionsReply.Evaluate decides whether the method list is enough; only a success marks
        /// the connection usable, so _Connect later skips the handshake.
        /// </summary>
        void GetOptions(ResultCallback cb_result) {
            Log.WriteTrace("Requesting OPTIONS");
            Options(methods => {
                var result = OptionsReply.Evaluate(methods, Log);
                if (result.IsSuccess) {
                    _connect_ok = true;
                }
                cb_result(result);
            });
        }

        /// <summary>
        /// Does nothing unless debug logging is on; it logs only 200 replies typed as binary
        /// plists, and a plist that does not parse is logged rather than thrown.
        /// </summary>
        void LogXmlPlist(Result<RTSPResponse> result) {
            if (!Log.IsDebugEnabled) {
                return;
            }
            if (result.IsSuccess && result.Value.Status == 200 && result.Value.Headers.TryGetValue("Content-Type", out var contentType) && contentType == "application/x-apple-binary-plist") {
                try {
                    Log.WriteDebug("got plist: {0}", PropertyListParser.Parse(result.Value.Data).ToXmlPropertyList());
                } catch (Exception e) {
                    Log.WriteDebug("got a plist that does not parse: {0}", e.Message);
                }
            }
        }

        /// <summary>
        /// Connects at the advertised address first and, if that fails, at the mDNS responder's
        /// address (see ConnectAtEitherAddress).
        /// </summary>
        public void Connect(ResultCallback cb_result) {
            AtEitherAddress(_Connect, cb_result);
        }

        /// <summary>
        /// Captures the caller's context so every result is posted back to it, and Failed makes
        /// sure an exception still delivers a callback. The order is TCP connect, then GET /info
        /// when policy asks for it, then pairing for receivers that need a one-time pairing or a
        /// password, then OPTIONS. If OPTIONS asks for pairing, it pairs and runs OPTIONS once
        /// more. An already connected client gets Success synchronously on the calling thread.
        /// </summary>
        void _Connect(ResultCallback cb_result) {
            var cx = CallingThread.Current;
            void Failed(Exception e) {
                Log.WriteWarning("Connect threw, reporting failure instead of dropping the callback: {0}", e);
                cx.Post(() => cb_result(Status.UnexpectedError));
            }
            if (!_connect_ok) {
                Log.WriteTrace("Connecting to airplay server");
                _client.Connect(async connect_result => {
                    try {
                        // The client may have been disposed while the TCP connect was in flight,
                        // so the callback reports Canceled instead of starting the handshake on a
                        // dead client.
                        if (_isdisposed)
                        {
                            cx.Post(() => cb_result(Status.Canceled));
                            return;
                        }
                        if (connect_result.IsSuccess) {
                            if (ProtocolPolicy.ReadsInfoBeforePairing(_device)) {
                                await FetchDeviceInfoPlist();
                            }
                            if (_device.RequiresOneTimePairing || _device.RequiresPassword) {
                                var res = await Pair();
                                if (res.IsFailure) {
                                    cx.Post(() => cb_result(res));
                                    return;
                                }
                            }
                            GetOptions(async opts_result => {
                                try {
                                    if (WantsPairing(opts_result.Status)) {
                                        var res = await Pair();
                                        if (res.IsFailure) {
                                            cx.Post(() => cb_result(res));
                                            return;
                                        }
                                        // OPTIONS runs again only once; a second request for
                                        // pairing is passed to the caller as it is.
                                        GetOptions(opts_result2 => {
                                            cx.Post(() => cb_result(opts_result2));
                                        });
                                        return;
                                    }
                                    cx.Post(() => cb_result(opts_result));
                                } catch (Exception e) {
                                    Failed(e);
                                }
                            });
                        } else {
                            Log.WriteWarning("Failed to connect: {0}", connect_result);
                            cx.Post(() => cb_result(connect_result));
                        }
                    } catch (Exception e) {
                        Failed(e);
                    }
                });
            } else {
                cb_result(Status.Success);
            }
        }

        /// <summary>
        /// When the receiver needs a one-time pairing, no password is stored and a provider exists,
        /// it first posts /pair-pin-start and waits for that step. It then runs the three-step
        /// pair-setup-pin and a legacy pair-verify, and records "legacy" only when the verify
        /// succeeds. Setup failures are wrapped by AirPlayStatus.PinSetupFailure.
        /// </summary>
        async Task<Result> PinConnect() {
            Log.WriteDebug("starting pinconnect pairing");
            if (_device.RequiresOneTimePairing && string.IsNullOrEmpty(_password) && PinProvider != null) {
                var start = new TaskCompletionSource<Result>();
                PairPinStart(res => start.SetResult(res));
                await start.Task;
            }
            var tcs = new TaskCompletionSource<Result>();
            Log.WriteTrace("pair-setup-pin");
            PairSetupPin(async setup_result => {
                try {
                    if (setup_result.IsSuccess) {
                        Log.WriteTrace("pair-setup-pin success");
                        var res = await PairVerify();
                        if (res.IsSuccess) {
                            OnPaired("legacy");
                        }
                        tcs.SetResult(res);
                    } else {
                        tcs.SetResult(new Result(AirPlayStatus.PinSetupFailure(setup_result.Status)));
                        Log.WriteTrace("pair-setup fail");
                    }
                } catch (Exception setup_exception) {
                    Log.WriteWarning("pair-verify after pair-setup-pin threw: {0}", setup_exception);
                    // TrySetResult, because the exception may come after the result was already
                    // set.
                    tcs.TrySetResult(new Result(Status.UnexpectedError));
                }
            });
            return await tcs.Task;
        }

        /// <summary>
        /// Setting _pairing_ok first makes any later Pair on the fresh connection return success at
        /// once, so the session goes on unpaired.
        /// </summary>
        async Task<Result> ReconnectUnpaired() {
            lock (_lock) {
                if (Ended) {
                    return Status.Canceled;
                }
                _pairing_ok = true;
            }
            return await Reconnect(true);
        }

        /// <summary>
        /// Under the lock it builds a new session (new client, port lease and generation), disarms
        /// the pairing fallback, clears the drop flag and drops the session key and audio
        /// encryption, so the new connection starts plain. It then connects at either address and,
        /// unless options is false, runs OPTIONS. Whenever the owner ends the session on the way it
        /// returns Canceled.
        /// </summary>
        internal async Task<Result> Reconnect(bool options = true) {
            lock (_lock) {
                if (Ended) {
                    return Status.Canceled;
                }
                NewSession();
                _pairing_fallback_armed = false;
                _dropped_during_pairing = false;
                _session_key = null;
                _encryption_type = AudioPacketEncryptionType.None;
            }
            var connected = new TaskCompletionSource<Result>();
            ConnectFreshSession(result => connected.TrySetResult(result));
            Result result = await connected.Task;
            if (result.IsFailure) {
                return result;
            }
            // Checked after the await because Disconnect or Dispose can run while the connect is
            // in flight.
            if (Ended) {
                return Status.Canceled;
            }
            if (!options) {
                return result;
            }
            var answer = new TaskCompletionSource<Result>();
            GetOptions(result => answer.TrySetResult(result));
            result = await answer.Task;
            return Ended ? Status.Canceled : result;
        }

        /// <summary>
        /// Connects the client NewSession just made, with the same two-address fallback as Connect.
        /// </summary>
        void ConnectFreshSession(ResultCallback cb_result) {
            AtEitherAddress(_client.Connect, cb_result);
        }

        void AtEitherAddress(Action<ResultCallback> connect, ResultCallback cb_result) {
            ConnectAtEitherAddress(_device, _client, connect, cb_result);
        }

        /// <summary>
        /// If the client cannot be pointed at the advertised address it connects once wherever it
        /// points. Otherwise, after a failed first attempt it retries once at the mDNS responder
        /// address, but only when that address exists, differs from the advertised one and the
        /// endpoint change succeeds. The second result is final; a first success is passed on
        /// untouched.
        /// </summary>
        internal static void ConnectAtEitherAddress(AirPlayDeviceData device, IRTSPClient client, Action<ResultCallback> connect, ResultCallback done) {
            if (client.ChangeEndpoint(new IPEndPoint(device.Address, device.Port)).IsFailure) {
                connect(done);
                return;
            }
            connect(first => {
                var responder = device.MdnsResponderAddress;
                if (first.IsFailure
                    && responder is not null
                    && !responder.Equals(device.Address)
                    && client.ChangeEndpoint(new IPEndPoint(responder, device.Port)).IsSuccess) {
                    connect(done);
                    return;
                }
                done(first);
            });
        }

        /// <summary>
        /// Order matters: the generation is bumped first so callbacks from the old client turn
        /// stale, then the watch, client, event connection and audio socket are closed, ports and
        /// flags reset, the UDP lease renewed and a new audio socket and client made. The
        /// Disconnected handler acts only while its client is still current, so disposing an old
        /// client never reaches OnDisconnected.
        /// </summary>
        void NewSession() {
            lock (_lock) {
                MarkSessionEnded();
                StopWatchingForClose();
                _client?.Dispose();
                CloseEventConnection();
                _audio_outsock?.Close();
                _control_port = 0;
                _timing_port = 0;
                _server_port = 0;
                _event_port = 0;
                _connect_ok = _setup_ok = _record_ok = _session_open = false;
                _closed_by_receiver = false;
                _connection_is_paired = false;
                _channel_secret = null;
                _auth_header = null;
                // Hands the old lease back to Renew, and routes control packets that arrive on the
                // new lease to ev_control_process.
                _ports = AirPlayUdpPorts.Shared.Renew(
                    _ports,
                    _device.HasAddress,
                    ev_control_process);
                _audio_outsock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                _audio_outsock.Bind(new IPEndPoint(IPAddress.Any, 0));
                var client = _rtsp_factory(_device.EndPoint);
                _client = client;
                client.Disconnected += _ => {
                    if (client == _client) {
                        OnDisconnected();
                    }
                };
                _session_id = DateTime.UtcNow.Ticks;
                _session_version = "0";
            }
        }

        /// <summary>
        /// Marks the end before disconnecting, so the resulting OnDisconnected disposes the client
        /// even when a pairing fallback is armed.
        /// </summary>
        public void Disconnect()
        {
            _ended_by_owner = true;
            _client?.Disconnect();
        }

        /// <summary>
        /// The field is swapped under the lock and the socket closed outside it; close errors are
        /// ignored because the connection is being dropped anyway.
        /// </summary>
        void CloseEventConnection() {
            TcpClient stale;
            lock (_lock) {
                stale = _event_client;
                _event_client = null;
            }
            try {
                stale?.Close();
            } catch {
            }
        }

        void MarkSessionEnded() {
            lock (_lock) {
                _session_seq++; // invalidate any in-flight connect/setup callbacks from the old connection
            }
        }

        /// <summary>
        /// True only while the generation still matches and the owner has not ended the session.
        /// </summary>
        bool SessionStands(int session) {
            lock (_lock) return session == _session_seq && !Ended;
        }

        bool Ended => _isdisposed || _ended_by_owner;

        internal int CurrentSession() {
            lock (_lock) return _session_seq;
        }

        /// <summary>
        /// Records the generation a SETUP sequence starts in, so Prepare can check at the end that
        /// it was not replaced.
        /// </summary>
        int BeginSetup() {
            lock (_lock) return _setup_session = _session_seq;
        }

        /// <summary>
        /// Turns any result into Canceled when the session it belongs to no longer stands.
        /// </summary>
        Result InSession(Result result, int session) => SessionStands(session) ? result : Status.Canceled;

        public event Action<string> Paired;
        /// <summary>
        /// Updates the pairing state without raising Paired; it also lets policy switch to AirPlay
        /// 2 for the given pairing type. OnPaired does both.
        /// </summary>
        void MarkPaired(string type) {
            Log.WriteDebug("pairing succeeded via {0}", type);
            _last_pairing_type = type;
            _pairing_ok = true;
            _connection_is_paired = true;
            this._use_airplay2 = ProtocolPolicy.UseAirPlay2AfterPairing(type, this._use_airplay2);
        }

        void OnPaired(string type) {
            MarkPaired(type);
            SavePairing(type);
        }

        /// <summary>
        /// A handler that throws is only logged, so a successful pairing is never reported as
        /// failed.
        /// </summary>
        void SavePairing(string type) {
            try {
                Paired?.Invoke(type);
            } catch (Exception e) {
                Log.WriteWarning("the pairing was made, but its handler failed: {0}", e);
            }
        }

        public event Action<string> RemoteControl;

        /// <summary>
        /// Every command except "pause" passes; a "pause" passes only when RECORD succeeded at
        /// least six seconds ago. For example a pause 4 s after RECORD is dropped, one at 7 s
        /// passes, and a "play" at 1 s passes.
        /// </summary>
        internal static bool ReachesZone(string control, TimeSpan? sinceRecord) =>
            control != "pause" || (sinceRecord is { } since && since >= SessionStartPause);

        /// <summary>
        /// Raised whenever the event read loop ends, however it ends.
        /// </summary>
        internal event Action EventReadEnded;

        internal static readonly TimeSpan SessionStartPause = TimeSpan.FromSeconds(6);

        /// <summary>
        /// Closes any earlier event connection, then connects within EventConnectTimeout. If the
        /// session was replaced meanwhile, the new connection is closed and false returned, which
        /// SETUP turns into Canceled. A failed connect is logged and the session goes on without
        /// events. On success the read loop starts on the thread pool; in both cases the close
        /// watch starts.
        /// </summary>
        async Task<bool> OpenEventConnection(IPEndPoint endpoint, int session) {
            CloseEventConnection();
            using var timeout = new CancellationTokenSource(EventConnectTimeout);
            TcpClient client = null;
            Exception failure = null;
            try {
                client = await ConnectEventPort(endpoint, timeout.Token);
            } catch (Exception e) {
                failure = e;
            }
            lock (_lock) {
                if (!SessionStands(session)) {
                    try {
                        client?.Close();
                    } catch {
                    }
                    return false;
                }
                if (client is not null) {
                    _event_client = client;
                    Task.Run(() => _EventBeginRecv(client));
                } else if (failure is not null) {
                    Log.WriteWarning("the event connection to {0} did not open, so the session goes on without it: {1}", endpoint, failure.Message);
                }
                WatchForClose();
                return true;
            }
        }

        /// <summary>
        /// async void, so every exception is caught inside and EventReadEnded is always raised. The
        /// loop runs while this client is still the current event client and connected. Each
        /// request is decoded by an EventChannel built from _channel_secret, which means plain text
        /// when it is null, and each one is answered.
        /// </summary>
        async void _EventBeginRecv(TcpClient client) {
            try {
                if (_event_client != client) {
                    return;
                }
                var channel = new EventChannel(_channel_secret);
                var buffer = new byte[4096];
                using (var stream = client.GetStream()) {
                    while (_event_client == client && client.Connected) {
                        try {
                            var bytes_read = await stream.ReadAsync(buffer, CancellationToken.None);
                            // A zero-byte read means the receiver closed the event connection; the
                            // close is recorded only if this is still the current event client,
                            // and the control connection is then probed.
                            if (bytes_read == 0) {
                                Log.WriteInfo("the receiver closed the event connection, checking the control connection");
                                if (_event_client == client) { _closed_by_receiver = true; }
                                CheckControlAfterEventEnded(client);
                                return;
                            }
                            foreach (var request in channel.Receive(buffer.AsSpan(0, bytes_read))) {
                                var (command, value) = request.Command;
                                Log.WriteDebug("the receiver sent {0} {1} on the event connection, CSeq {2}{3}",
                                    request.Method, request.Path, request.CSeq,
                                    command != null ? ": " + command + " " + value : "");
                                if (request.RemoteControl is { } control) {
                                    // The time since RECORD is given only while recording; before
                                    // that it is null, so ReachesZone drops a "pause".
                                    var since = _record_ok ? (TimeSpan?)Stopwatch.GetElapsedTime(Interlocked.Read(ref _record_at)) : null;
                                    if (ReachesZone(control, since)) {
                                        RemoteControl?.Invoke(control);
                                    } else {
                                        Log.WriteInfo("the receiver asked for {0} as the session started, so the zone is not told", control);
                                    }
                                }
                                // Every request is answered, including ones whose command is not
                                // passed on, so the receiver gets a reply for each CSeq.
                                await stream.WriteAsync(channel.Answer(request), CancellationToken.None);
                            }
                        } catch (SocketException) {
                            Log.WriteDebug("event socket closed");
                            CheckControlAfterEventEnded(client);
                            return;
                        } catch (IOException) {
                            Log.WriteDebug("event socket closed");
                            CheckControlAfterEventEnded(client);
                            return;
                        }
                    }
                }
            } catch (Exception e) {
                Log.WriteWarning("the event connection stopped: {0}", e);
            } finally {
                EventReadEnded?.Invoke();
            }
        }

        /// <summary>
        /// Probes the control connection with /feedback; a success while the control client has not
        /// seen a close clears _closed_by_receiver again, so an event connection closing on its own
        /// does not count as the receiver ending the session.
        /// </summary>
        void CheckControlAfterEventEnded(TcpClient client) {
            if (_event_client != client || _isdisposed) {
                return;
            }
            var control = _client;
            SendFeedback(result => {
                _ConvertStatusAndLog(result, "feedback");
                if (result.IsSuccess && !control.PeerClosed) { _closed_by_receiver = false; }
            });
        }

        /// <summary>
        /// Splits the Transport header on ';' and reads trimmed key=value parts, ignoring parts
        /// without '=' and values that do not parse; a later duplicate key overrides an earlier
        /// one. All three ports must be present. For example
        /// "RTP/AVP/UDP;unicast;server_port=6000;control_port=6001;timing_port=6002" gives 6000,
        /// 6001 and 6002, while a header without timing_port returns false with all three set to 0.
        /// </summary>
        internal static bool TryParseTransportPorts(string hdr, out int server, out int control, out int timing) {
            server = control = timing = 0;
            int? server_port = null;
            int? control_port = null;
            int? timing_port = null;
            foreach (var part in hdr.Split(';')) {
                var eq = part.IndexOf('=');
                if (eq == -1) {
                    continue;
                }
                var key = part.Substring(0, eq).Trim();
                var value = part.Substring(eq + 1).Trim();
                if (key == "control_port" && Utils.TryParseInt(value, out var port)) {
                    control_port = port;
                }
                if (key == "timing_port" && Utils.TryParseInt(value, out port)) {
                    timing_port = port;
                }
                if (key == "server_port" && Utils.TryParseInt(value, out port)) {
                    server_port = port;
                }
            }
            if (control_port.HasValue && server_port.HasValue && timing_port.HasValue) {
                server = server_port.Value;
                control = control_port.Value;
                timing = timing_port.Value;
                return true;
            }
            return false;
        }

        string SessionUri => "rtsp://" + _device.EndPoint.Address?.ToString() + "/" + _session_id.ToString();

        /// <summary>
        /// Called by the port lease for each packet on the control socket; retransmit requests
        /// found there are answered through Resend.
        /// </summary>
        void ev_control_process(byte[] buf, int bytesread) {
            Log.WriteDebug("GOT CONTROL PACKET (bytes=" + bytesread.ToString() + ")\n" + Eldelin.Utils.ToXxd(buf, 0, bytesread).Trim());
            _sender.Retransmit.Answer(buf, bytesread, Resend, Log);
        }

        /// <summary>
        /// Sends a stored RTP packet again to the receiver's data port; its failures are counted
        /// apart from new audio.
        /// </summary>
        void Resend(byte[] rtp_packet) {
            _resend_failures.Send(() => {
                _audio_outsock.SendTo(rtp_packet, new IPEndPoint(_device.EndPoint.Address, _server_port));
            }, Log, "resent audio packets");
        }

        RTSPRequest MetadataRequest() => CreateRequest("SET_PARAMETER", SessionUri);

        /// <summary>
        /// Works only after RECORD succeeded. Text metadata is stamped two seconds behind the
        /// current RTP time; with the default unchecked arithmetic an RTP time of 1000 gives
        /// 4294880096. It also reports the playing state and the now-playing info, and returns true
        /// when the text went out or the receiver takes binary-plist now-playing commands.
        /// </summary>
        public bool UpdateMetadata(string title, string artist, string album) {
            if (!_record_ok) {
                return false;
            }
            var sent = _metadata.SendText(_client, MetadataRequest, _rtp_time - BufferLength, title, artist, album, Log);
            SendPlaybackState(PlaybackPlaying);
            SendNowPlaying(_now_playing.SetText(title, artist, album));
            return sent || SendsBPlistNowPlaying;
        }

        bool SendsBPlistNowPlaying => (_device.Features & AirPlayFeatureFlags.SupportsBPlistNowPlaying) != 0;

        /// <summary>
        /// Now-playing info needs both binary-plist support and the protocol policy's agreement for
        /// the current mode.
        /// </summary>
        bool SendsNowPlayingInfo => SendsBPlistNowPlaying && ProtocolPolicy.TakesNowPlayingInfo(_device, _use_airplay2);

        /// <summary>
        /// Skipped for receivers without binary-plist now-playing support.
        /// </summary>
        void SendPlaybackState(int state) {
            if (!SendsBPlistNowPlaying) {
                return;
            }
            var parameters = new NSDictionary();
            parameters.Add("mrPlaybackState", (long)state);
            SendCommand("updateMRPlaybackState", parameters);
        }

        /// <summary>
        /// A null command from MediaRemoteNowPlaying sends nothing.
        /// </summary>
        void SendNowPlaying(NSDictionary command) {
            if (command != null && SendsNowPlayingInfo) {
                SendCommand("updateMRNowPlayingInfo", command);
            }
        }

        /// <summary>
        /// Posts a binary plist {type, params} to /command without waiting; a failure or any
        /// non-200 answer is only logged at debug level.
        /// </summary>
        void SendCommand(string type, NSDictionary parameters) {
            var root = new NSDictionary();
            root.Add("type", type);
            root.Add("params", parameters);
            var req = CreateRequest("POST", "/command");
            req.Headers["Content-Type"] = "application/x-apple-binary-plist";
            using (var stream = new MemoryStream()) {
                PropertyListParser.SaveAsBinary(root, stream);
                req.Data = stream.ToArray();
            }
            _client.Request(req, result => {
                if (result.IsFailure || result.Value.Status != 200) {
                    Log.WriteDebug("{0} was not accepted: {1}", type, result.IsFailure ? result.ToString() : result.Value.Status.ToString() + " " + result.Value.StatusText);
                }
            });
        }

        /// <summary>
        /// Works only after RECORD; the artwork goes out stamped like text metadata, and the same
        /// bytes also go into the now-playing info.
        /// </summary>
        public void UpdateImage(ByteBuffer imagebytes) {
            if (!_record_ok) {
                return;
            }
            _metadata.SendArtwork(_client, MetadataRequest, _rtp_time - BufferLength, imagebytes, Log);
            SendNowPlaying(_now_playing.SetArtwork(imagebytes?.ToArray()));
        }

        /// <summary>
        /// The now-playing position needs both length and seek. If it was paused and a new position
        /// is produced, the playing state is sent again. Returns true when progress metadata went
        /// out or now-playing info is accepted.
        /// </summary>
        public bool UpdatePosition(int? length, int? seek) {
            if (!_record_ok) {
                return false;
            }
            var sent = _metadata.SendProgress(_client, MetadataRequest, _rtp_time - BufferLength, length, seek, Log);
            if (length.HasValue && seek.HasValue) {
                var was_paused = _now_playing.IsPaused;
                var info = _now_playing.SetPosition(length.Value, seek.Value, DateTime.UtcNow);
                SendNowPlaying(info);
                if (was_paused && info != null) {
                    SendPlaybackState(PlaybackPlaying);
                }
            }
            return sent || SendsNowPlayingInfo;
        }

        /// <summary>
        /// Under the lock it picks a random RTP sequence and time, sets the marker and restarts
        /// sync and the retransmit history, so the receiver and the sender start from the same
        /// values. RECORD counts as a success only if the session still stands when the reply
        /// arrives; then the now-playing state is reset and the RECORD time is stored for
        /// ReachesZone.
        /// </summary>
        internal async Task<Result> Record(int record_session) {
            lock (_lock) {
                _rtp_seq = (ushort)Random.Shared.Next(65536);
                _rtp_time = (uint)Random.Shared.Next();
                _marker = true;
                _sync.Restart();
                _sender.Retransmit.Clear();
            }
            var req = CreateRequest("RECORD", SessionUri);
            req.Headers["RTP-Info"] = $"seq={_rtp_seq};rtptime={_rtp_time}";
            req.Headers["Range"] = "npt=0-";

            Log.WriteTrace("Sending RECORD");
            Log.WriteDebug("RTP-Info: seq={0};rtptime={1}", _rtp_seq, _rtp_time);
            Log.WriteDebug("Range: npt=0-");
            var tcs = new TaskCompletionSource<Result>();
            _client.Request(req, result => {
                var recorded = _ConvertStatusAndLog(result, "RECORD");
                if (recorded == Status.Success) {
                    lock (_lock) {
                        if (SessionStands(record_session)) {
                            _now_playing.Reset();
                            Interlocked.Exchange(ref _record_at, Stopwatch.GetTimestamp());
                            _record_ok = true;
                        } else {
                            recorded = Status.Canceled;
                        }
                    }
                    if (recorded == Status.Success) {
                        Log.WriteDebug("receiver reports Audio-Latency: {0}", AirPlayProtocol.ReportedAudioLatency(result.Value.Headers));
                    }
                }
                tcs.SetResult(new Result(recorded));
            });
            var recorded_result = await tcs.Task;
            return recorded_result;
        }

        internal static string SenderName(string coreName) {
            // Control characters are turned into spaces, and an empty or blank name gives just the
            // product name. For example, "Kitchen\n" becomes "Zalsabex - Kitchen".
            var sanitised = new string((coreName ?? "").Select(c => char.IsControl(c) ? ' ' : c).ToArray()).Trim();
            return sanitised.Length == 0 ? "Zalsabex" : $"Zalsabex - {sanitised}";
        }

        /// <summary>
        /// Logging of the request is quiet unless the caller says otherwise or debug logging is on.
        /// </summary>
        internal RTSPRequest CreateRequest(string method, string path, bool? quiet = null) =>
            AirPlayRequests.Create(method, path, quiet ?? !Log.IsDebugEnabled,
                new RequestSender(_client_id, DACPId, ActiveRemote, _user_agent, _sender_name));

        /// <summary>
        /// The X-Apple-HKP header is "4" for transient pairing and "3" otherwise.
        /// </summary>
        internal RTSPRequest CreatePairRequest(string path, bool istransient)
        {
            var req = CreateRequest("POST", path);
            req.Headers["X-Apple-HKP"] = istransient ? "4" : "3";
            req.Headers["Content-Type"] = "application/octet-stream";
            return req;
        }

        /// <summary>
        /// Logs only each key and its length, never the values.
        /// </summary>
        Dictionary<TLVType, byte[]> DecodeTlvAndDump(byte[] data)
        {
            var tlv = TLV.Decode(data);
            foreach (var pair in tlv) {
                Log.WriteDebug($"key: {pair.Key}, len: {pair.Value?.Length ?? 0}");
            }
            return tlv;
        }

        /// <summary>The byte string of the stream key inside a plist, which <see cref="PlistForLog"/> hides before it is logged.</summary>
        static readonly System.Text.RegularExpressions.Regex StreamKey = new(@"(<key>shk</key>\s*<data>)[^<]*(</data>)");

        /// <summary>
        /// Masks the shk data in the XML form, so the session key never reaches the log.
        /// </summary>
        internal static string PlistForLog(NSObject root) => StreamKey.Replace(root.ToXmlPropertyList(), "$1(not logged)$2");

        /// <summary>
        /// The request carries the binary plist, while the log gets the masked XML form.
        /// </summary>
        internal void SetPlistBody(RTSPRequest req, NSObject root)
        {
            using var stream = new MemoryStream();
            PropertyListParser.SaveAsBinary(root, stream);
            req.Data = stream.ToArray();
			Log.WriteDebug("sending plist: {0}", PlistForLog(root));
        }

        /// <summary>
        /// A TLV error is reported first (see Refusal); otherwise the State entry must be one byte
        /// equal to 4, or the reply is InvalidRemoteData.
        /// </summary>
        internal Status CheckM4Reply(Dictionary<TLVType, byte[]> reply, string step)
        {
            if (Refusal(reply, step) is { } refused) { return refused; }
            if (!reply.TryGetValue(TLVType.State, out var state) || state.Length != 1 || state[0] != 4)
            {
                Log.WriteWarning("{0} failed: the reply is not an M4 message", step);
                return Status.InvalidRemoteData;
            }
            return Status.Success;
        }

        /// <summary>
        /// An Error entry that is missing, empty or 0 counts as no error; otherwise code holds its
        /// first byte.
        /// </summary>
        internal static bool TlvReportsError(Dictionary<TLVType, byte[]> response, out byte code)
        {
            code = 0;
            if (response == null || !response.TryGetValue(TLVType.Error, out var error) || error == null || error.Length == 0) {
                return false;
            }
            code = error[0];
            return code != 0;
        }

        /// <summary>
        /// Returns null when there is no error; otherwise it maps the code through RefusalStatus
        /// and logs it with the retry delay when one is given.
        /// </summary>
        Status? Refusal(Dictionary<TLVType, byte[]> reply, string step)
        {
            if (!TlvReportsError(reply, out var code)) { return null; }
            var s = RefusalStatus(code);
            var delay = RetryDelaySeconds(reply);
            var after = delay is { } sec ? sec.ToString() + " s" : "not given";
            if (s == Status.ServiceUnavailable) { Log.WriteWarning("{0}: the receiver asks to pair again later (Error {1:X2}, retry delay {2})", step, code, after); }
            else { Log.WriteWarning("{0} rejected by the receiver: Error {1:X2}, retry delay {2}", step, code, after); }
            return s;
        }

        /// <summary>
        /// Codes 3 and 7 give ServiceUnavailable, which the orchestrator answers by trying saved
        /// legacy keys; every other non-zero code gives Unauthorized.
        /// </summary>
        internal static Status RefusalStatus(byte code) => code is ErrorBackoff or ErrorBusy ? Status.ServiceUnavailable : Status.Unauthorized;

        /// <summary>
        /// Reads a little-endian unsigned value of 1 to 4 bytes; for example {0x3C, 0x00} gives 60
        /// seconds. Empty, missing or longer values give null, and values above int.MaxValue are
        /// clamped.
        /// </summary>
        internal static int? RetryDelaySeconds(Dictionary<TLVType, byte[]> reply)
        {
            if (!reply.TryGetValue(TLVType.RetryDelay, out var value) || value == null || value.Length == 0 || value.Length > 4) {
                return null;
            }
            long seconds = 0;
            for (var i = value.Length - 1; i >= 0; --i) { seconds = (seconds << 8) | value[i]; }
            return (int)Math.Min(seconds, int.MaxValue);
        }

        /// <summary>
        /// An ended session fails the step with Canceled before anything is sent.
        /// </summary>
        void PairingRequest(RTSPRequest req, Action<Status> fail, ResultCallback<RTSPResponse> on_response)
        {
            if (Ended) { fail(Status.Canceled); return; }
            AirPlayRequests.SendPairingStep(_client, Log, req, fail, on_response);
        }

        /// <summary>
        /// Does not wait for the receiver's reply; success is reported as soon as the request is
        /// queued.
        /// </summary>
        void PairPinStart(ResultCallback cb_result) {
            if (Ended) {
                cb_result(Status.Canceled);
                return;
            }
            var req = CreateRequest("POST", "/pair-pin-start");
            _client.Request(req, _ => { /* No reply needed */ });
            cb_result(new Result(Status.Success));
        }

        /// <summary>
        /// Three posts to /pair-setup-pin. The first names the method and user and gets the
        /// receiver's SRP public key and salt. The second sends the SRP public key and proof; its
        /// status passes through AirPlayStatus.OfPinProof. The third sends the client's long-term
        /// public key encrypted with AES-GCM under a key and IV derived from the SRP session key. A
        /// null code stops before any request with InvalidOperation.
        /// </summary>
        internal void PairSetupPin(ResultCallback cb_result) {
            var req = CreateRequest("POST", "/pair-setup-pin");
            var dict = new Dictionary<string, object>();
            dict["method"] = "pin";
            dict["user"] = Encoding.ASCII.GetString(_client_device_id);
            var bplist = new BinaryPlist(dict).ToArray();
            var pin = ResolvePin();
            if (pin == null) { cb_result(Status.InvalidOperation); return; }
            var password = Encoding.ASCII.GetBytes(pin);
            req.Data = bplist;
            req.Headers["Content-Type"] = "application/x-apple-binary-plist";
            Log.WriteTrace("Sending pair-setup-pin #1");
            PairingRequest(req, status => cb_result(status), result1 =>
            {
                var status = _ConvertStatusAndLog(result1, "pair-setup-pin #1");
                if (status != Status.Success) {
                    cb_result(status);
                    return;
                }
                if (!BinaryPlist.TryParseBinary(result1.Value.Data, out var response)) {
                    Log.WriteWarning("pair-setup-pin #1 failed to parse: {0} {1}", result1.Value.Status, result1.Value.StatusText);
                    cb_result(new Result(Status.InvalidRemoteData));
                    return;
                }
                // The SRP session is kept for the nested steps; its session key feeds the
                // step-three key derivation.
                var SRPClient = SRP6ClientSession.CreateAirplay1(_client_device_id, password, response["pk"], response["salt"]);
                dict = new Dictionary<string, object>();
                dict["pk"] = SRPClient.ClientPK;
                dict["proof"] = SRPClient.ClientProof;
                bplist = new BinaryPlist(dict).ToArray();
                req = CreateRequest("POST", "/pair-setup-pin");
                req.Data = bplist;
                req.Headers["Content-Type"] = "application/x-apple-binary-plist";
                Log.WriteTrace("Sending pair-setup-pin #2");
                PairingRequest(req, status => cb_result(status), result2 =>
                {
                    status = AirPlayStatus.OfPinProof(_ConvertStatusAndLog(result2, "pair-setup-pin #2"));
                    if (status != Status.Success) {
                        cb_result(status);
                        return;
                    }
                    if (!BinaryPlist.TryParseBinary(result2.Value.Data, out response)) {
                        Log.WriteWarning("pair-setup-pin #2 failed to parse: {0} {1}", result2.Value.Status, result2.Value.StatusText);
                        cb_result(new Result(Status.InvalidRemoteData));
                        return;
                    }
                    // Key and IV each come from AirPlayCrypto.DeriveSha512Half over the SRP
                    // session key with their own label.
                    var okey = AirPlayCrypto.DeriveSha512Half("Pair-Setup-AES-Key", SRPClient.SessionKey);
                    var oiv = AirPlayCrypto.DeriveSha512Half("Pair-Setup-AES-IV", SRPClient.SessionKey);
                    // The derived IV's last byte is incremented by one before use, so the IV
                    // differs from the plain derived value.
                    for (int ii = oiv.Length - 1; ii >= 0; ii--)
                    {
                        oiv[ii]++;
                        if (oiv[ii] != 256)
                            break;
                    }
                    var GCM = new GcmBlockCipher(new AesEngine());
                    var parms = new AeadParameters(new KeyParameter(okey), 128, oiv);
                    GCM.Init(true, parms);
                    // Only the first 32 bytes of _pubkey are encrypted.
                    byte[] plaintext = new byte[32];
                    Buffer.BlockCopy(_pubkey, 0, plaintext, 0, 32);
                    byte[] ack = new byte[GCM.GetOutputSize(plaintext.Length)];
                    var len = GCM.ProcessBytes(plaintext, 0, plaintext.Length, ack, 0);
                    GCM.DoFinal(ack, len);
                    // epk is the first 32 bytes of the GCM output, and authTag is everything after
                    // the bytes ProcessBytes wrote.
                    byte[] epk = new byte[32];
                    Buffer.BlockCopy(ack, 0, epk, 0, 32);
                    byte[] authTag = new byte[ack.Length-len];
                    Buffer.BlockCopy(ack, len, authTag, 0, authTag.Length);
                    dict = new Dictionary<string,object>();
                    dict["epk"] = epk;
                    dict["authTag"] = authTag;
                    bplist = new BinaryPlist(dict).ToArray();
                    req = CreateRequest("POST", "/pair-setup-pin");
                    req.Data = bplist;
                    req.Headers["Content-Type"] = "application/x-apple-binary-plist";
                    Log.WriteTrace("Sending pair-setup-pin #3");
                    PairingRequest(req, status => cb_result(status), result3 =>
                    {
                        status = _ConvertStatusAndLog(result3, "pair-setup-pin #3");
                        cb_result(status);
                    });
                });
            });
        }

        /// <summary>
        /// Legacy pair-verify with a fresh X25519 key pair. Message one is a byte 1, three zero
        /// bytes, the ephemeral public key and the long-term public key (68 bytes with 32-byte
        /// keys). The reply must hold the receiver's ephemeral key (32 bytes) followed by 64
        /// encrypted bytes. The shared secret yields an AES key and IV, and message two carries the
        /// encrypted Ed25519 signature over both ephemeral keys.
        /// </summary>
        internal async Task<Result> PairVerify()
        {
            byte[] privkey = new byte[32];
            _rng.GetBytes(privkey);
            byte[] pubkey = new byte[32];
            Org.BouncyCastle.Math.EC.Rfc7748.X25519.GeneratePublicKey(privkey, 0, pubkey, 0);
            var msg = new byte[4 + pubkey.Length + _pubkey.Length];
            msg[0] = 1;
            Buffer.BlockCopy(pubkey, 0, msg, 4, pubkey.Length);
            Buffer.BlockCopy(_pubkey, 0, msg, 4 + pubkey.Length, _pubkey.Length);
            var req = CreateRequest("POST", "/pair-verify");
            req.Data = msg;
            req.Headers["Content-Type"] = "application/octet-stream";
            var tcs = new TaskCompletionSource<Result>();
            Log.WriteTrace("Sending pair-verify #1");
            PairingRequest(req, status => tcs.TrySetResult(status), result1 =>
            {
                var status = _ConvertStatusAndLog(result1, "pair-verify #1");
                if (status != Status.Success) {
                    tcs.SetResult(status);
                    return;
                }
                byte[] theirPubkey = new byte[32];
                byte[] encrypted = new byte[64];
                if (result1.Value.Data is null || result1.Value.Data.Length < theirPubkey.Length + encrypted.Length) {
                    Log.WriteWarning("pair-verify #1 returned 200 with a short body ({0} bytes, need {1})",
                        result1.Value.Data?.Length ?? 0, theirPubkey.Length + encrypted.Length);
                    tcs.SetResult(new Result(Status.InvalidRemoteData));
                    return;
                }
                Buffer.BlockCopy(result1.Value.Data, 0, theirPubkey, 0, theirPubkey.Length);
                Buffer.BlockCopy(result1.Value.Data, theirPubkey.Length, encrypted, 0, encrypted.Length);
                byte[] secret = new byte[32];
                Org.BouncyCastle.Math.EC.Rfc7748.X25519.ScalarMult(privkey, 0, theirPubkey, 0, secret, 0);
                byte[] key = AirPlayCrypto.DeriveSha512Half("Pair-Verify-AES-Key", secret);
                byte[] iv = AirPlayCrypto.DeriveSha512Half("Pair-Verify-AES-IV", secret);
                // The signature covers our ephemeral key followed by the receiver's, and is made
                // with the long-term private key.
                byte[] signature = Ed25519.Sign(pubkey.Concat(theirPubkey).ToArray(), _privkey);
                byte[] buf = encrypted.Concat(signature).ToArray();
                // In CTR mode the keystream runs on from the receiver's 64 bytes, so they are
                // passed through first and the signature is encrypted with the keystream from byte
                // 64 on.
                byte[] buf2 = AirPlayCrypto.AesCtrXor(key, iv, buf); // CTR Stream mode, encrypt == decrypt
                // Message two is four zero bytes followed by only the encrypted signature part of
                // that output.
                byte[] buf3 = new byte[signature.Length + 4];
                Buffer.BlockCopy(buf2, encrypted.Length, buf3, 4, signature.Length);
                req = CreateRequest("POST", "/pair-verify");
                req.Data = buf3;
                req.Headers["Content-Type"] = "application/octet-stream";
                Log.WriteTrace("Sending pair-verify #2");
                PairingRequest(req, status => tcs.TrySetResult(status), result2 =>
                {
                    status = _ConvertStatusAndLog(result2, "pair-verify #2");
                    tcs.SetResult(status);
                });
            });
            return await tcs.Task;
        }

        /// <summary>
        /// A new orchestrator for each call, so no strategy carries state from one pairing run to
        /// the next.
        /// </summary>
        internal Task<Result> Pair() => new PairingOrchestrator(this).RunAsync();

        /// <summary>
        /// Picks which pairing strategies run and in what order, and reconnects when the receiver
        /// drops the connection mid-pairing; the strategies are interfaces so tests can replace
        /// them.
        /// </summary>
        internal sealed class PairingOrchestrator
        {
            readonly AirPlayClientV2 _c;
            readonly IAirPlayPairing _legacy;
            readonly IAirPlayPairing _transient;
            readonly IAirPlayPairing _homekit;
            readonly IAirPlayPairing _homekit_setup;
            readonly IAirPlayPairing _legacy_verify;

            /// <summary>
            /// Uses legacy pairing with PIN setup, transient pairing and homekit pairing that
            /// verifies saved keys first; the setup-only homekit and verify-only legacy strategies
            /// get their defaults in the other constructor.
            /// </summary>
            public PairingOrchestrator(AirPlayClientV2 c)
                : this(c, new LegacyPinPairing(c), new TransientPairing(c), new HomeKitPairing(c), null, null)
            {
            }

            internal PairingOrchestrator(AirPlayClientV2 c, IAirPlayPairing legacy, IAirPlayPairing transient, IAirPlayPairing homekit, IAirPlayPairing homekitSetup = null, IAirPlayPairing legacyVerify = null)
            {
                _c = c;
                _legacy = legacy;
                _transient = transient;
                _homekit = homekit;
                _homekit_setup = homekitSetup ?? new HomeKitPairing(c, verify: false);
                _legacy_verify = legacyVerify ?? new LegacyPinPairing(c, pin: false);
            }

            /// <summary>
            /// If pairing failed, a drop was recorded and the failure is not a request for pairing,
            /// the deferred disconnect runs now, so the owner learns the connection is gone.
            /// </summary>
            public async Task<Result> RunAsync()
            {
                _c.Log.WriteDebug("pairing start, airplay device features: {0:X}, _pairing_ok? {1}, _password != null? {2}, features & supports transientpairing: {3}", (ulong)_c._device.Features, _c._pairing_ok, _c._password != null, _c._device.Features & AirPlayFeatureFlags.SupportsTransientPairing);
                var res = await SelectAndRunAsync();
                if (res.IsFailure && _c._dropped_during_pairing && !WantsPairing(res.Status)) {
                    _c.OnDisconnected();
                }
                return res;
            }

            /// <summary>
            /// Already paired gives success. A known receiver identity takes the proven path. With
            /// a code, the last pairing type and the receiver's features choose the order. Without
            /// a code, transient pairing runs where supported. Anything else goes on without
            /// pairing.
            /// </summary>
            async Task<Result> SelectAndRunAsync()
            {
                if (_c._pairing_ok) {
                    return Status.Success;
                }
                if (_c._receiver_key != null)
                {
                    return await RunProvenAsync();
                }

                if (_c._password != null)
                {
                    if (_c._last_pairing_type == "homekit") {
                        if (_c._code_just_entered) { return await RunCodeBeforeSavedKeyAsync(); }
                        return await RunHomekitPrimaryAsync();
                    }

                    if (PrefersHomekitPairing(_c._device)) {
                        return await RunHomekitThenLegacyAsync(false);
                    }

                    // A password-protected AirPlay 1 receiver with no one-time pairing gets no
                    // pairing step; the code is left for the OPTIONS digest.
                    if (_c._device.RequiresPassword && !_c._use_airplay2 && !_c._device.RequiresOneTimePairing) {
                        return Status.Success;
                    }
                    return await RunLegacyPrimaryAsync();
                }

                if (_c._device.Features.HasFlag(AirPlayFeatureFlags.SupportsTransientPairing)) {
                    return await RunTransientPrimaryAsync();
                }

                return Status.Success;
            }

            /// <summary>
            /// Transient pairing with drops tolerated. A drop that ended as ConnectionClosed is
            /// treated as Unauthorized. Unauthorized with a code source falls back to homekit
            /// pairing, after reconnecting when the connection dropped.
            /// </summary>
            async Task<Result> RunTransientPrimaryAsync() {
                var fallback_armed = _c._pairing_fallback_armed;
                var res = await WhileDropTolerated(() => _transient.PairAsync());
                if (_c.Ended) {
                    return res;
                }
                var dropped = _c._dropped_during_pairing;
                if (dropped && res.Status == AirPlayStatus.ConnectionClosed) {
                    res = new Result(Status.Unauthorized);
                }
                if (res.Status == Status.Unauthorized && _c.HasPinSource) {
                    if (dropped) {
                        var reconnected = await ReconnectForPairing(fallback_armed);
                        if (reconnected.IsFailure) {
                            return reconnected;
                        }
                    }
                    res = await _homekit.PairAsync();
                }

                return res;
            }

            /// <summary>
            /// Once the receiver's identity is known, transient pairing is never used; a
            /// just-entered code tries setup first, otherwise saved keys are verified, and with no
            /// saved keys the result is Unauthorized.
            /// </summary>
            async Task<Result> RunProvenAsync()
            {
                if (_c._code_just_entered)
                {
                    return await RunCodeBeforeSavedKeyAsync();
                }
                return HasSavedKeys ? await VerifySavedKeysAsync() : new Result(Status.Unauthorized);
            }

            /// <summary>
            /// The flag is cleared first so the code is tried once. If setup with the code fails
            /// while saved keys exist, it reconnects and verifies them. When that verify also asks
            /// for pairing or ends with a closed connection, the setup failure is returned as the
            /// more telling one; any other verify failure is returned.
            /// </summary>
            async Task<Result> RunCodeBeforeSavedKeyAsync()
            {
                _c._code_just_entered = false;
                var fallback_armed = _c._pairing_fallback_armed;
                var res = await WhileDropTolerated(() => _homekit_setup.PairAsync());
                if (res.IsSuccess || _c.Ended || !HasSavedKeys) {
                    return res;
                }
                var reconnected = await ReconnectForPairing(fallback_armed);
                if (reconnected.IsFailure) {
                    return reconnected;
                }
                var verified = await VerifySavedKeysAsync();
                if (verified.IsSuccess) {
                    return verified;
                }
                return WantsPairing(verified.Status) || verified.Status == AirPlayStatus.ConnectionClosed ? res : verified;
            }

            bool HasSavedKeys => _c._pubkey != null && _c._privkey != null;

            /// <summary>
            /// On success the pairing is recorded as "homekit" and the Paired event raised.
            /// </summary>
            async Task<Result> VerifySavedKeysAsync()
            {
                var verified = await WhileDropTolerated(() => _c.PairVerifyHomeKit());
                if (verified.IsSuccess) {
                    _c.OnPaired("homekit");
                }
                return verified;
            }

            /// <summary>
            /// For transient-capable receivers it runs the homekit-then-legacy sequence limited to
            /// protocol-version failures; otherwise homekit pairing, then legacy pairing only for
            /// InvalidProtocolVersion on receivers that play AirPlay 1 audio.
            /// </summary>
            async Task<Result> RunHomekitPrimaryAsync()
            {
                if (PrefersHomekitPairing(_c._device)) {
                    return await RunHomekitThenLegacyAsync(true);
                }
                var res = await _homekit.PairAsync();
                if (res.Status == Status.InvalidProtocolVersion) {
                    if (!ProtocolPolicy.RendersAirPlay1Audio(_c._device)) {
                        return WithoutLegacyFallback(res);
                    }
                    res = await _legacy.PairAsync();
                }
                return res;
            }

            /// <summary>
            /// For receivers that play no AirPlay 1 audio, a protocol-version failure is reported
            /// as Unauthorized.
            /// </summary>
            Result WithoutLegacyFallback(Result res)
            {
                _c.Log.WriteWarning("homekit pairing failed ({0}); this receiver plays no AirPlay 1 audio, so it is not paired by legacy", res);
                return res.Status == Status.InvalidProtocolVersion ? new Result(Status.Unauthorized) : res;
            }

            internal static bool PrefersHomekitPairing(AirPlayDeviceData device) => device.Features.HasFlag(AirPlayFeatureFlags.SupportsTransientPairing);

            /// <summary>
            /// Order: verify saved homekit keys; reconnect if that verify dropped; transient setup;
            /// on ServiceUnavailable try legacy keys; stop on access denied, receiver failure or a
            /// refused known password; reconnect if dropped; try legacy keys when last paired by
            /// "legacy"; homekit setup with the code; legacy keys on ServiceUnavailable; finally
            /// legacy pairing on a fresh connection, if allowed. With legacyOnlyOnWrongProtocol
            /// set, that last step runs only after InvalidProtocolVersion.
            /// </summary>
            async Task<Result> RunHomekitThenLegacyAsync(bool legacyOnlyOnWrongProtocol = false)
            {
                var fallbackArmed = _c._pairing_fallback_armed;
                var res = new Result(Status.Unauthorized);
                var verifyDropped = false;
                if (HasSavedKeys) {
                    res = await VerifySavedKeysAsync();
                    if (res.IsSuccess || _c.Ended) {
                        return res;
                    }
                    verifyDropped = _c._dropped_during_pairing;
                }
                if (verifyDropped) {
                    _c.Log.WriteWarning("homekit pair-verify dropped the connection, retrying homekit pair-setup on a fresh one");
                    var reconnected = await ReconnectForPairing(fallbackArmed);
                    if (reconnected.IsFailure) {
                        return reconnected;
                    }
                }
                res = await WhileDropTolerated(() => _transient.PairAsync());
                if (res.IsSuccess || _c.Ended) {
                    return res;
                }
                // A receiver that asks to pair again later may still accept the saved legacy keys.
                if (res.Status == Status.ServiceUnavailable) {
                    return await VerifyLegacyKeysAsync(res, fallbackArmed, legacyOnlyOnWrongProtocol);
                }
                if (res.Status == AirPlayStatus.AccessDenied || res.Status == AirPlayStatus.ReceiverFailed) {
                    return res;
                }
                if (res.Status == Status.Unauthorized && AirPlayClientV2.TransientProvesPassword(_c._device, _c._password)) {
                    _c.Log.WriteDebug("transient pairing refused the receiver's password");
                    return res;
                }
                _c.Log.WriteDebug("transient pairing failed ({0}), pairing with the code", res);
                if (_c._dropped_during_pairing) {
                    var reconnected = await ReconnectForPairing(fallbackArmed);
                    if (reconnected.IsFailure) {
                        return reconnected;
                    }
                }
                if (_c._last_pairing_type == "legacy")
                {
                    var legacy = await VerifyLegacyKeysAsync(res, fallbackArmed, legacyOnlyOnWrongProtocol);
                    if (legacy.IsSuccess || _c.Ended) { return legacy; }
                }
                res = await WhileDropTolerated(() => _homekit_setup.PairAsync());
                if (res.IsSuccess || _c.Ended) { return res; }
                if (res.Status == Status.ServiceUnavailable)
                {
                    return await VerifyLegacyKeysAsync(res, fallbackArmed, legacyOnlyOnWrongProtocol);
                }
                if (legacyOnlyOnWrongProtocol && res.Status != Status.InvalidProtocolVersion) {
                    return res;
                }
                if (!ProtocolPolicy.RendersAirPlay1Audio(_c._device)) {
                    return WithoutLegacyFallback(res);
                }
                _c.Log.WriteWarning("homekit pairing failed ({0}), falling back to legacy pairing on a fresh connection", res);
                var reconnectedForLegacy = await ReconnectForPairing(fallbackArmed);
                if (reconnectedForLegacy.IsFailure)
                {
                    return reconnectedForLegacy;
                }
                return await _legacy.PairAsync();
            }

            /// <summary>
            /// Returns the original failure unless a verify of saved legacy keys on a fresh
            /// connection succeeds. It is skipped when legacy is limited to protocol failures, when
            /// no keys are saved or when the receiver plays no AirPlay 1 audio. A drop during that
            /// verify reconnects again so the next step has a connection.
            /// </summary>
            async Task<Result> VerifyLegacyKeysAsync(Result failure, bool fallbackArmed, bool legacyOnlyOnWrongProtocol)
            {
                if (legacyOnlyOnWrongProtocol || !HasSavedKeys || !ProtocolPolicy.RendersAirPlay1Audio(_c._device))
                {
                    return failure;
                }
                var reconnected = await ReconnectForPairing(fallbackArmed);
                if (reconnected.IsFailure)
                {
                    return reconnected;
                }
                var verified = await WhileDropTolerated(() => _legacy_verify.PairAsync());
                if (verified.IsSuccess)
                {
                    return verified;
                }
                if (_c._dropped_during_pairing)
                {
                    var reconnectedForCode = await ReconnectForPairing(fallbackArmed);
                    if (reconnectedForCode.IsFailure)
                    {
                        return reconnectedForCode;
                    }
                }
                return failure;
            }

            /// <summary>
            /// Arms the fallback for the reconnect, so a drop while reconnecting does not dispose
            /// the client, then restores the caller's value.
            /// </summary>
            async Task<Result> ReconnectForPairing(bool fallbackArmed)
            {
                _c._pairing_fallback_armed = true;
                var reconnected = await _c.Reconnect(options: false);
                _c._pairing_fallback_armed = fallbackArmed;
                return reconnected;
            }

            /// <summary>
            /// Clears the drop flag, arms the fallback for the pairing step and restores the
            /// previous value in finally, so drops during the step are only recorded.
            /// </summary>
            async Task<Result> WhileDropTolerated(Func<Task<Result>> pairing)
            {
                var armed = _c._pairing_fallback_armed;
                _c._dropped_during_pairing = false;
                _c._pairing_fallback_armed = true;
                try {
                    return await pairing();
                } finally {
                    _c._pairing_fallback_armed = armed;
                }
            }

            /// <summary>
            /// Legacy pairing, then homekit pairing after any legacy failure.
            /// </summary>
            async Task<Result> RunLegacyPrimaryAsync()
            {
                var res = await _legacy.PairAsync();
                if (res.IsFailure)
                {
                    res = await _homekit.PairAsync();
                }
                return res;
            }
        }

        /// <summary>
        /// With _verify set and saved keys, it tries pair-verify first; a success ends the run, and
        /// a drop during it returns at once because the connection is gone. Otherwise it runs
        /// pair-setup M1, M3 and M5. Paired is raised right after setup, before the verify, so the
        /// new keys are saved even if that verify fails; the state is marked paired only after the
        /// verify.
        /// </summary>
        internal sealed class HomeKitPairing : IAirPlayPairing
        {
            readonly AirPlayClientV2 _c;
            readonly bool _verify;

            public HomeKitPairing(AirPlayClientV2 c, bool verify = true)
            {
                _c = c;
                _verify = verify;
            }

            public async Task<Result> PairAsync()
            {
                _c.Log.WriteDebug("starting homekit pairing");
                if (_verify && _c._pubkey != null && _c._privkey != null)
                {
                    _c._dropped_during_pairing = false;
                    var verified = await _c.PairVerifyHomeKit();
                    if (verified.IsSuccess)
                    {
                        _c.OnPaired("homekit");
                        return verified;
                    }
                    if (_c._dropped_during_pairing)
                    {
                        return verified;
                    }
                }
                var result1 = await _c.PairSetup1(istransient: false);
                _c.Log.WriteDebug("got response to first PairSetup request: {0}", result1);
                if (result1.IsFailure)
                {
                    return result1;
                }
                var result2 = await _c.PairSetup2(result1.Value, istransient: false);
                _c.Log.WriteDebug("got response to second PairSetup request: {0}", result2);
                if (result2.IsFailure)
                {
                    return result2;
                }
                var result3 = await _c.PairSetup3();
                _c.Log.WriteDebug("got response to third PairSetup request: {0}", result3);
                if (result3.IsFailure)
                {
                    return result3;
                }
                _c.SavePairing("homekit");
                var result = await _c.PairVerifyHomeKit();
                if (result.IsFailure)
                {
                    return result;
                }
                _c.MarkPaired("homekit");
                return Status.Success;
            }
        }

        /// <summary>
        /// Verifies saved legacy keys first; with _pin set, a failure that asks for pairing, or
        /// having no keys, leads to PIN pairing through PinConnect.
        /// </summary>
        internal sealed class LegacyPinPairing : IAirPlayPairing
        {
            readonly AirPlayClientV2 _c;
            readonly bool _pin;

            public LegacyPinPairing(AirPlayClientV2 c, bool pin = true)
            {
                _c = c;
                _pin = pin;
            }

            public async Task<Result> PairAsync()
            {
                _c.Log.WriteDebug("starting legacy pairing");
                var res = new Result(Status.Unauthorized);
                if (_c._pubkey != null && _c._privkey != null)
                {
                    res = await _c.PairVerify();
                    if (res.IsSuccess)
                    {
                        _c.OnPaired("legacy");
                        return res;
                    }
                }
                if (_pin && WantsPairing(res.Status))
                {
                    return await _c.PinConnect();
                }
                return res;
            }
        }

        /// <summary>
        /// With saved keys it first sends a transient pair-verify and stops on its failure; it then
        /// always runs the transient M1 and M3 steps, which also encrypt the control connection.
        /// </summary>
        internal sealed class TransientPairing : IAirPlayPairing
        {
            readonly AirPlayClientV2 _c;

            public TransientPairing(AirPlayClientV2 c)
            {
                _c = c;
            }

            public async Task<Result> PairAsync()
            {
                _c.Log.WriteDebug("starting transient pairing");
                if (_c._pubkey != null && _c._privkey != null)
                {
                    var verified = await _c.PairVerifyTransient();
                    if (verified.IsFailure)
                    {
                        return verified;
                    }
                }
                var result1 = await _c.PairSetup1(istransient: true);
                _c.Log.WriteDebug("got response to first PairSetup request: {0}", result1);
                if (result1.IsFailure)
                {
                    return result1;
                }
                var result2 = await _c.PairSetup2(result1.Value, istransient: true);
                _c.Log.WriteDebug("got response to second PairSetup request: {0}", result2);
                if (result2.IsFailure)
                {
                    return result2;
                }
                _c.OnPaired("transient");
                return Status.Success;
            }
        }

        /// <summary>
        /// Stores a copy of the secret, because PairVerifyHomeKit later writes into the existing
        /// _session_key array and the event channel key must not change with it.
        /// </summary>
        void EncryptControlConnection(byte[] secret) {
            _client.InitEncryption(AudioPacketEncryptionType.ChaChaPoly, secret);
            _channel_secret = secret.ToArray();
        }

        public bool IsPrepared => _setup_ok && !_isdisposed;

        public bool IsRecording => _record_ok && !_isdisposed;

        /// <summary>
        /// The first caller creates the shared task and runs PrepareOnce; concurrent callers await
        /// the same task. The field is cleared before the result is set, so a call after completion
        /// starts a new run. Continuations run asynchronously, so callbacks do not run inline
        /// inside SetResult. An exception from a callback is only logged.
        /// </summary>
        public async void Prepare_44100_16_2(ResultCallback cb_result) {
            TaskCompletionSource<Result> mine = null;
            Task<Result> preparing;
            lock (_lock) {
                if (_preparing is null) {
                    mine = new TaskCompletionSource<Result>(TaskCreationOptions.RunContinuationsAsynchronously);
                    _preparing = mine.Task;
                }
                preparing = _preparing;
            }
            if (mine is not null) {
                var res = await PrepareOnce();
                lock (_lock) {
                    _preparing = null;
                }
                mine.SetResult(res);
            }
            var report = await preparing;
            try {
                cb_result(report);
            } catch (Exception e) {
                Log.WriteWarning("the Prepare callback threw: {0}", e);
            }
        }

        /// <summary>
        /// A failed Prepare ends any open session with TEARDOWN unless already disposed; an
        /// exception becomes UnexpectedError so the callback still fires.
        /// </summary>
        async Task<Result> PrepareOnce()
        {
            try
            {
                var result = await Prepare();
                if (result.IsFailure && !_isdisposed)
                {
                    await EndSession();
                }
                return result;
            }
            catch (Exception e)
            {
                Log.WriteWarning("Prepare threw, reporting failure instead of dropping the callback: {0}", e);
                return Status.UnexpectedError;
            }
        }

        /// <summary>
        /// Returns at once once set up. It reconnects an idle connection the receiver closed, then
        /// pairs, going on unpaired only when the fallback is allowed. It reads GET /info in
        /// AirPlay 2 mode when the initial volume is unknown, then runs Setup. Unauthorized or
        /// ReceiverFailed from Setup leads to one re-pair and a second Setup. It then sets the
        /// volume and marks the session ready if it still stands.
        /// </summary>
        async Task<Result> Prepare()
        {
            if (_setup_ok)
            {
                return Status.Success;
            }
            // The unpaired fallback is allowed only for receivers that skip pairing by default,
            // play AirPlay 1 audio, were not last paired by transient or homekit, and have no
            // known identity.
            bool fallbackArmed = FallsBackToUnpairedOnPairingFailure(_device) && ProtocolPolicy.RendersAirPlay1Audio(_device) && _last_pairing_type != "transient" && _last_pairing_type != "homekit" && _receiver_key == null;

            if (_client.PeerClosed)
            {
                Log.WriteDebug("the receiver closed the idle connection, reconnecting");
                // A closed connection loses the encryption a pairing set up on it, so pairing must
                // run again on the new one.
                if (_connection_is_paired) { _pairing_ok = false; }
                var reconnected = await Reconnect(_pairing_ok);
                if (reconnected.IsFailure) { return reconnected; }
            }
            _pairing_fallback_armed = fallbackArmed;
            try
            {
                var paired = await Pair();
                if (paired.IsFailure && fallbackArmed && !_isdisposed)
                {
                    Log.WriteWarning("pairing failed ({0}), reconnecting unpaired", paired);
                    paired = await ReconnectUnpaired();
                }
                if (paired.IsFailure) { return paired; }
            }
            finally { _pairing_fallback_armed = false; }

            if (_use_airplay2 && _device.DeviceInitialVolumeDb is null)
            {
                await FetchDeviceInfoPlist();
            }

            var result = await Setup();
            Log.WriteDebug("setup result: {0}", result);
            if (result.Status == Status.Unauthorized || result.Status == AirPlayStatus.ReceiverFailed)
            {
                Log.WriteDebug("got {0} to setup, attempting pairing", result.Status);
                var tore_down = _session_open || _record_ok || _event_client != null;
                await EndSession();
                _pairing_ok = false;
                // A new connection is needed only when the old one was paired or a session was
                // torn down on it; otherwise pairing runs on the same connection.
                var session_again = (_connection_is_paired || tore_down) ? await Reconnect(options: false) : new Result(Status.Success);
                var repaired = session_again.IsFailure ? session_again : await Pair();
                result = repaired;
                if (result.IsSuccess)
                {
                    result = await Setup();
                    // A second Unauthorized becomes UnexpectedError, so the caller does not loop
                    // on pairing.
                    if (result.Status == Status.Unauthorized)
                    {
                        result = Status.UnexpectedError;
                    }
                }
            }
            if (result.IsFailure)
            {
                return result;
            }

            // For example, with the zone volume never set and the receiver reporting -20 dB, -20
            // is applied; once SetVolume has run, the stored level is applied.
            var initial = ResolveConnectVolumeDb(_device.DeviceInitialVolumeDb, _volume, zoneVolumeIsUnsetDefault: !_volume_set_by_broker);
            var applied = initial is { } chosen ? chosen : _volume;
            var volumeSet = new TaskCompletionSource<Result>(TaskCreationOptions.RunContinuationsAsynchronously);
            _SetVolume(applied, volumeResult => volumeSet.TrySetResult(volumeResult));
            result = await volumeSet.Task;
            if (result.IsFailure)
            {
                return result;
            }

            lock (_lock) {
                // A Disconnect or a reconnect during setup makes this Canceled instead of marking
                // a replaced session ready.
                if (!SessionStands(_setup_session)) { return Status.Canceled; }
                _setup_ok = true;
            }
            return Status.Success;
        }

        /// <summary>
        /// With no open session, recording or event connection it succeeds at once without sending
        /// TEARDOWN.
        /// </summary>
        Task<Result> EndSession()
        {
            if (!_session_open && !_record_ok && _event_client == null)
            {
                return Task.FromResult<Result>(Status.Success);
            }
            var torn_down = new TaskCompletionSource<Result>(TaskCreationOptions.RunContinuationsAsynchronously);
            SendTeardown(result => torn_down.TrySetResult(result));
            return torn_down.Task;
        }

        /// <summary>
        /// Never fails: every outcome, including a throw while sending, completes the task with
        /// true, because /info only refines device data.
        /// </summary>
        internal Task FetchDeviceInfoPlist() {
            if (Ended) {
                return Task.CompletedTask;
            }
            var answer = new TaskCompletionSource<bool>();
            try
            {
                var infoReq = CreateRequest("GET", "/info", quiet: true);
                _client.Request(infoReq, result => {
                    try {
                        if (result.IsSuccess && result.Value.Status == 200 && result.Value.Data != null) {
                            _device.ApplyInfoPlist(result.Value.Data);
                            // Only differing flags are applied, so policy checks after this use
                            // the receiver's own status flags.
                            if (AirPlayInfoPlist.ParseStatusFlags(result.Value.Data) is { } f && f != _device.StatusFlags) {
                                Log.WriteDebug("GET /info reports status flags {0:X}; the mDNS record said {1:X}",
                                    (uint)f, (uint)_device.StatusFlags);
                                _device = _device.WithStatusFlags(f);
                            }
                        }
                        Log.WriteDebug("GET /info answered {0}; the receiver's initial volume is {1}", result.IsSuccess ? result.Value.Status.ToString() : result.Status.ToString(), _device.DeviceInitialVolumeDb is { } v ? v.ToString("0.0", CultureInfo.InvariantCulture) : "not given");
                    } catch (Exception e) {
                        Log.WriteDebug("Failed to parse GET /info response (non-fatal): {0}", e);
                    } finally { answer.TrySetResult(true); }
                });
            }
            catch (Exception e)
            {
                Log.WriteDebug("GET /info request failed (non-fatal): {0}", e);
                answer.TrySetResult(true);
            }
            return answer.Task;
        }

        /// <remarks>
        /// The receiver's advertised initial volume is used only when the zone's level has never been set and the
        /// advertised one lies between -30 and 0 dB; otherwise the zone's stored level stands.
        /// </remarks>
        internal static double? ResolveConnectVolumeDb(double? deviceInitialVolumeDb, double? storedZoneVolumeDb, bool zoneVolumeIsUnsetDefault)
        {
            // A zone level that was set always wins, whatever the receiver reports.
            if (!zoneVolumeIsUnsetDefault)
            {
                return storedZoneVolumeDb;
            }
            if (!deviceInitialVolumeDb.HasValue)
            {
                return storedZoneVolumeDb;
            }
            // Levels outside -30 to 0 dB are ignored; for example -40 keeps the stored level,
            // while -12.5 is used.
            if (deviceInitialVolumeDb.Value < -30 || deviceInitialVolumeDb.Value > 0)
            {
                return storedZoneVolumeDb;
            }
            return deviceInitialVolumeDb;
        }

        /// <summary>
        /// Needs the local endpoint for the SDP body, so a client with none reports NetworkError
        /// without sending. A 403 reply becomes RefusesAirPlay1, which Setup uses to decide whether
        /// to try AirPlay 2.
        /// </summary>
        internal Task<Result> Announce() {
            var session = _client.LocalEndPoint;
            if (_isdisposed || session is null) { Log.WriteTrace("ANNOUNCE aborted: client disconnected before setup completed"); return Task.FromResult<Result>(Status.NetworkError); }
            var infoReq = CreateRequest("ANNOUNCE", SessionUri);
            infoReq.Headers["Content-Type"] = "application/sdp";
            infoReq.StringData = AirPlayAudioSender.AnnounceBody(_username, _session_id.ToString(), _session_version, session.Address, _device.EndPoint.Address, _encryption_type == AudioPacketEncryptionType.AES);
            Log.WriteTrace("Sending ANNOUNCE");
            Log.WriteDebug("\n" + infoReq.StringData.Trim());
            var tcs = new TaskCompletionSource<Result>();
            _client.Request(infoReq, result => {
                var refused = result.IsSuccess && result.Value.Status == 403;
                tcs.SetResult(refused ? AirPlayStatus.RefusesAirPlay1 : _ConvertStatusAndLog(result, "ANNOUNCE"));
            });
            return tcs.Task;
        }

        /// <summary>
        /// Asks the sync schedule to send a first-sync packet with the next audio packet.
        /// </summary>
        public void SetFirstSync() => _sync.FirstSyncNext();

        /// <summary>
        /// Buffers are 4 bytes per frame, so 1408 bytes advance the RTP time by 352 frames. Under
        /// the lock it builds an optional sync packet before and after the RTP packet, the later
        /// one replacing the earlier, and then advances the marker, sequence and time. Both packets
        /// are sent outside the lock. Throws ObjectDisposedException after Dispose.
        /// </summary>
        public void WriteFrames(byte[] buf) {
            var num_bytes = buf.Length;
            var num_frames = num_bytes / 4; // stereo 16 bits per sample = 4 bytes per frame
            byte[] sync_packet = null;
            byte[] rtp_packet = null;
            lock (_lock) {
                if (_isdisposed) throw new ObjectDisposedException("AirPlayClient");
                DateTime send_time = DateTime.UtcNow;
                sync_packet = _sync.BeforePacket(_rtp_time, send_time);

                rtp_packet = _sender.Packet(_marker, _rtp_seq, _rtp_time, _sync_source_identifier, _encryption_type, _session_key, buf);

                // A sync packet from after the audio packet replaces one from before it, so at
                // most one sync packet goes out per call.
                var synctime = _sync.AfterPacket(_rtp_time, send_time);
                if (synctime != null) {
                    sync_packet = synctime;
                }
                _marker = false;
                _rtp_seq++;
                _rtp_time += (uint)num_frames;
            }

            if (sync_packet != null) {
                _sync_failures.Send(() => {
                    _control_insock.SendTo(sync_packet, new IPEndPoint(_device.EndPoint.Address, _control_port));
                    Log.WriteDebug("Sent sync packet\n{0}", Eldelin.Utils.ToXxd(sync_packet, 0, sync_packet.Length));
                }, Log, "sync packets");
            }

            _audio_failures.Send(() => {
                _audio_outsock.SendTo(rtp_packet, new IPEndPoint(_device.EndPoint.Address, _server_port));
            }, Log, "rtp audio packets");
        }

        /// <summary>
        /// Closes the audio socket and ignores errors from a socket that is already closed.
        /// </summary>
        internal void CloseAudioSocket() {
            try {
                _audio_outsock.Close();
            } catch {
            }
        }

        /// <summary>
        /// Remembers the level; it is sent only while recording, otherwise success is reported and
        /// Prepare applies the level later.
        /// </summary>
        public void SetVolume(double db, ResultCallback cb_result) {
            _volume_set_by_broker = true;
            _volume = db;
            if (_record_ok)
            {
                _SetVolume(db, cb_result);
            }
            else
            {
                cb_result(Status.Success);
            }
        }

        /// <summary>
        /// The value is formatted by AirPlayParameters.Volume and sent as a text/parameters
        /// SET_PARAMETER on the session.
        /// </summary>
        void _SetVolume(double dB, ResultCallback cb_result) {
            var req = CreateRequest("SET_PARAMETER", SessionUri);
            req.Headers["Content-Type"] = "text/parameters";
            req.StringData = AirPlayParameters.Volume(dB);
            Log.WriteTrace("Sending SET_PARAMETER {0}", req.StringData);
            _client.Request(req, result => cb_result(result));
        }

        /// <summary>
        /// A group id forces AirPlay 2. If the first protocol gives a result that
        /// TriesTheOtherProtocol accepts, it ends the session, switches protocol and sets up again,
        /// reconnecting unpaired when moving to AirPlay 1 on a paired connection. A receiver that
        /// asks a person to accept is not retried over AirPlay 1. When AirPlay 2 came first and
        /// AirPlay 1 is then refused, the result is RefusesBothProtocols.
        /// </summary>
        async Task<Result> Setup() {
            Log.WriteDebug("Setup start, protocolversion: {0}, requiresonetimepairing: {1}, groupid != null? {2}", _device.ProtocolVersion >= 1, _device.RequiresOneTimePairing, _device.GroupId != null);

            if (_device.GroupId != null)
            {
                _use_airplay2 = true;
            }

            var airplay2First = _use_airplay2;
            Result firstResult;
            if (_use_airplay2)
            {
                firstResult = await SetupAirPlay2();
            }
            else
            {
                firstResult = await SetupAirPlay1();
            }

            var setupResult = firstResult;
            if (!TriesTheOtherProtocol(setupResult.Status, airplay2First, _device))
            {
                return setupResult;
            }

            if (airplay2First && ProtocolPolicy.AsksPersonToAccept(_device))
            {
                return AirPlayStatus.NotAccepted;
            }

            await EndSession();
            _use_airplay2 = !_use_airplay2;
            if (!_use_airplay2 && _connection_is_paired)
            {
                var reconnected = await ReconnectUnpaired();
                if (reconnected.IsFailure) { return reconnected; }
            }
            if (_use_airplay2)
            {
                setupResult = await SetupAirPlay2();
            }
            else
            {
                setupResult = await SetupAirPlay1();
            }
            return airplay2First && setupResult.Status == AirPlayStatus.RefusesAirPlay1 ? new Result(AirPlayStatus.RefusesBothProtocols) : setupResult;
        }

        /// <summary>
        /// InvalidProtocolVersion always switches; a refusal of AirPlay 1 switches only when
        /// AirPlay 1 came first and policy would prefer AirPlay 2 for this receiver.
        /// </summary>
        internal static bool TriesTheOtherProtocol(Status first, bool airplay2First, AirPlayDeviceData device) =>
            first == Status.InvalidProtocolVersion ||
            (!airplay2First && first == AirPlayStatus.RefusesAirPlay1 && ProtocolPolicy.ShouldUseAirPlay2First(device, null));

        /// <summary>
        /// Order: session SETUP, RECORD, stream SETUP, FLUSH; each result passes through InSession,
        /// so a replaced session turns into Canceled at the first step it reaches.
        /// </summary>
        async Task<Result> SetupAirPlay2() {
            var setup_session = BeginSetup();
            if (!SessionStands(setup_session)) { return Status.Canceled; }
            var result = InSession(await SetupAirPlay2Session(setup_session), setup_session);
            if (result.IsFailure) { return result; }
            result = InSession(await Record(setup_session), setup_session);
            if (result.IsFailure) { return result; }
            result = InSession(await SetupAirPlay2Stream(setup_session), setup_session);
            if (result.IsFailure) { return result; }
            var tcs = new TaskCompletionSource<Result>();
            Flush(result1 => tcs.SetResult(result1));
            result = InSession(await tcs.Task, setup_session);
            if (result.IsFailure) { return result; }
            return Status.Success;
        }

        /// <summary>
        /// Sends the local timing port, NTP timing and the sender name; group keys are added only
        /// when both a session group id and the receiver's tight-sync UUID exist. A reply with a
        /// Transport header is read in the AirPlay 1 form; a plist reply must contain eventPort,
        /// and the event connection is opened to it.
        /// </summary>
        async Task<Result> SetupAirPlay2Session(int session) {
            int timing_local_port;
            if (_isdisposed || !AirPlayUdpPorts.TryGetLocalPort(_timing_insock, out timing_local_port)) {
                Log.WriteTrace("SETUP aborted: client disconnected before setup completed");
                return Status.NetworkError;
            }
            var req = CreateRequest("SETUP", SessionUri);
            // Receivers that ask a person to accept mark the request so the client waits on that
            // person.
            req.WaitsOnPerson = ProtocolPolicy.AsksPersonToAccept(_device);
            req.Headers["Content-Type"] = "application/x-apple-binary-plist";
            var root = new NSDictionary();
            root.Add("timingProtocol", "NTP");
            root.Add("timingPort", (long)timing_local_port);
            root.Add("name", _sender_name);
            var group = SessionGroupId;
            if (group != null && _device.TightSyncUuid != null)
            {
                root.Add("groupUUID", group);
                root.Add("groupContainsGroupLeader", false);
                root.Add("isMultiSelectAirPlay", true);
                root.Add("senderSupportsRelay", true);
            }
            SetPlistBody(req, root);
            Log.WriteTrace("Sending SETUP #1 (session)");
            var tcs = new TaskCompletionSource<Result>();
            _client.Request(req, async result => {
                try {
                    if (result.IsFailure) {
                        Log.WriteWarning("SETUP failed: {0}", result);
                        tcs.SetResult(result);
                        return;
                    }
                    if (result.Value.Status != 200) {
                        tcs.SetResult(_ConvertStatusAndLog(result, "SETUP"));
                        return;
                    }
                    if (result.Value.Headers.TryGetValue("Transport", out var transport_hdr)) {
                        if (TryParseTransportPorts(transport_hdr, out var server_port, out var control_port, out var timing_port)) {
                            lock (_lock) {
                                if (SessionStands(session)) {
                                    Log.WriteTrace("SETUP was successful in airplay 1 mode");
                                    _session_open = true;
                                    _control_port = control_port;
                                    _timing_port = timing_port;
                                    _server_port = server_port;
                                }
                            }
                            // Ports are stored only while the session stands, and InSession turns
                            // the result into Canceled otherwise.
                            tcs.SetResult(InSession(Status.Success, session));
                        } else {
                            Log.WriteWarning("SETUP failed. Couldn't extract port information from Transport header '{0}'", transport_hdr);
                            tcs.SetResult(Status.InvalidRemoteData);
                        }
                        return;
                    }
                    if (result.Value.Headers.TryGetValue("Content-Type", out var contentType) && contentType == "application/x-apple-binary-plist") {
                        LogXmlPlist(result);
                        var dict = (NSDictionary)PropertyListParser.Parse(result.Value.Data);
                        int? timing_port = null;
                        int? event_port = null;
                        foreach (var pair in dict) {
                            if (pair.Value is NSNumber number) {
                                if (pair.Key == "timingPort") {
                                    timing_port = number.ToInt();
                                }
                                if (pair.Key == "eventPort") {
                                    event_port = number.ToInt();
                                }
                            }
                        }
                        if (event_port is not null) {
                            bool stands;
                            lock (_lock) {
                                stands = SessionStands(session);
                                if (stands) {
                                    // A plist without timingPort stores 0.
                                    _timing_port = timing_port.GetValueOrDefault();
                                    _event_port = event_port.Value;
                                    _session_open = true;
                                }
                            }
                            // A replaced session, or a session replaced while the event port
                            // connects, gives Canceled.
                            if (stands && await OpenEventConnection(new IPEndPoint(_device.EndPoint.Address, event_port.Value), session)) {
                                tcs.SetResult(result);
                            } else {
                                tcs.SetResult(Status.Canceled);
                            }
                        } else {
                            Log.WriteWarning("SETUP failed. Couldn't extract port information from plist");
                            tcs.SetResult(Status.InvalidRemoteData);
                        }
                        return;
                    }
                    Log.WriteWarning("SETUP failed: the reply has neither a Transport header nor a plist");
                    tcs.SetResult(Status.InvalidRemoteData);
                } catch (Exception e) {
                    Log.WriteWarning("SETUP #1 callback threw, failing instead of hanging: {0}", e);
                    tcs.TrySetResult(new Result(Status.InvalidRemoteData));
                }
            });
            return await tcs.Task;
        }

        /// <summary>
        /// Describes one audio stream: the session key as shk, 352 frames per packet, 44100 Hz, and
        /// latency between 11025 frames (a quarter second at that rate) and BufferLength. The local
        /// control port goes in streamConnections when the receiver supports the extended form,
        /// otherwise as controlPort. The reply's data and control ports may come flat or under
        /// streamConnections.
        /// </summary>
        internal Task<Result> SetupAirPlay2Stream(int stream_session) {
            int control_local_port;
            if (_isdisposed || !AirPlayUdpPorts.TryGetLocalPort(_control_insock, out control_local_port)) {
                Log.WriteTrace("SETUP aborted: client disconnected before setup completed");
                return Task.FromResult<Result>(Status.NetworkError);
            }
            var req = CreateRequest("SETUP", SessionUri);
            req.Headers["Content-Type"] = "application/x-apple-binary-plist";
            var root = new NSDictionary();
            var streams = new NSArray(1);
            var audioStream = new NSDictionary();
            audioStream.Add("audioMode", "default");
            audioStream.Add("isMedia", true);
            audioStream.Add("supportsDynamicStreamID", false);
            audioStream.Add("streamConnectionID", _session_id);
            audioStream.Add("clientID", "com.zalsabex.Zalsabex");
            audioStream.Add("audioFormat", 262144L);
            audioStream.Add("ct", 2L);
            audioStream.Add("shk", _session_key);
            audioStream.Add("spf", (long)FramesPerPacket);
            audioStream.Add("sr", 44100L);
            audioStream.Add("type", 96L);
            audioStream.Add("latencyMin", 11025L);
            audioStream.Add("latencyMax", (long)BufferLength);
            if ((_device.Features & AirPlayFeatureFlags.SupportsSetPeersExtended) != 0) {
                var streamConnections = new NSDictionary();
                var rtp = new NSDictionary();
                rtp.Add("streamConnectionKeyUseStreamEncryptionKey", true);
                streamConnections.Add("streamConnectionTypeRTP", rtp);
                var rtcp = new NSDictionary();
                rtcp.Add("streamConnectionKeyPort", (long)control_local_port);
                streamConnections.Add("streamConnectionTypeRTCP", rtcp);
                audioStream.Add("streamConnections", streamConnections);
            } else {
                audioStream.Add("controlPort", (long)control_local_port);
            }
            streams.Add(audioStream);
            root.Add("streams", streams);
            SetPlistBody(req, root);
            var tcs = new TaskCompletionSource<Result>();
            Log.WriteTrace("sending SETUP #2 (stream)");
            _client.Request(req, result => {
                try {
                    if (result.IsSuccess && result.Value.Status == 200 && result.Value.Headers.TryGetValue("Content-Type", out var contentType) && contentType == "application/x-apple-binary-plist") {
                        LogXmlPlist(result);
                        var dict = (NSDictionary)PropertyListParser.Parse(result.Value.Data);
                        int? data_port = null;
                        int? control_port = null;
                        foreach (var pair in dict) {
                            if (pair.Key == "streams" && pair.Value is NSArray array) {
                                foreach (var item in array) {
                                    if (item is NSDictionary dict2) {
                                        foreach (var pair2 in dict2) {
                                            if (pair2.Value is NSNumber number) {
                                                if (pair2.Key == "dataPort") {
                                                    data_port = number.ToInt();
                                                }
                                                if (pair2.Key == "controlPort") {
                                                    control_port = number.ToInt();
                                                }
                                            } else if (pair2.Key == "streamConnections" && pair2.Value is NSDictionary streamConnections) {
                                                foreach (var connectionPair in streamConnections) {
                                                    if (connectionPair.Key == "streamConnectionTypeRTP" && connectionPair.Value is NSDictionary rtp && rtp.TryGetValue("streamConnectionKeyPort", out var rtpPort) && rtpPort is NSNumber rtpNumber) {
                                                        data_port = rtpNumber.ToInt();
                                                    }
                                                    if (connectionPair.Key == "streamConnectionTypeRTCP" && connectionPair.Value is NSDictionary rtcp && rtcp.TryGetValue("streamConnectionKeyPort", out var rtcpPort) && rtcpPort is NSNumber rtcpNumber) {
                                                        control_port = rtcpNumber.ToInt();
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // A data port is required; a missing control port falls back to the local
                        // control port, and ChaChaPoly is chosen only for a 32-byte session key.
                        if (data_port is not null) {
                            lock (_lock) {
                                if (SessionStands(stream_session)) {
                                    _server_port = data_port.Value;
                                    _control_port = control_port.GetValueOrDefault(control_local_port);
                                    if (_session_key?.Length == 32) {
                                        _encryption_type = AudioPacketEncryptionType.ChaChaPoly;
                                    }
                                }
                            }
                            tcs.SetResult(InSession(Status.Success, stream_session));
                        } else {
                            Log.WriteWarning("SETUP failed: could not get both control and data port information from response");
                            tcs.SetResult(Status.InvalidRemoteData);
                        }
                        return;
                    }
                    tcs.SetResult(_ConvertStatusAndLog(result, "SETUP"));
                } catch (Exception e) {
                    Log.WriteWarning("SETUP #2 callback threw, failing instead of hanging: {0}", e);
                    tcs.TrySetResult(new Result(Status.InvalidRemoteData));
                }
            });
            return tcs.Task;
        }

        /// <summary>
        /// Order: ANNOUNCE, SETUP, RECORD, then the close watch starts; in AirPlay 2 mode the watch
        /// starts when the event connection opens instead.
        /// </summary>
        async Task<Result> SetupAirPlay1() {
            var setup_session = BeginSetup();
            if (!SessionStands(setup_session)) { return Status.Canceled; }
            var result = InSession(await Announce(), setup_session);
            if (result.IsFailure) { return result; }
            result = InSession(await SetupAirPlay1Session(setup_session), setup_session);
            if (result.IsFailure) { return result; }
            result = InSession(await Record(setup_session), setup_session);
            if (result.IsFailure) { return result; }
            WatchForClose();
            return result;
        }

        /// <summary>
        /// Offers the local control and timing ports in the Transport header; the reply's server
        /// and control ports are stored only while the session stands, and its timing port is not
        /// stored.
        /// </summary>
        internal async Task<Result> SetupAirPlay1Session(int setup_session) {
            int control_local_port;
            int timing_local_port;
            if (_isdisposed || !AirPlayUdpPorts.TryGetLocalPort(_control_insock, out control_local_port) || !AirPlayUdpPorts.TryGetLocalPort(_timing_insock, out timing_local_port)) {
                Log.WriteTrace("SETUP aborted: client disconnected before setup completed");
                return Status.NetworkError;
            }
            var req = CreateRequest("SETUP", SessionUri);
            req.Headers["Transport"] = $"RTP/AVP/UDP;unicast;interleaved=0-1;mode=record;control_port={control_local_port};timing_port={timing_local_port}";
            Log.WriteTrace("Sending SETUP");
            var tcs = new TaskCompletionSource<Result>();
            _client.Request(req, result => {
                if (result.IsSuccess) {
                    if (result.Value.Status != 200) {
                        tcs.SetResult(_ConvertStatusAndLog(result, "SETUP"));
                    } else {
                        if (result.Value.Headers.TryGetValue("Transport", out var transport_hdr)) {
                            if (TryParseTransportPorts(transport_hdr, out var server_port, out var control_port, out var timing_port)) {
                                lock (_lock) {
                                    if (SessionStands(setup_session)) {
                                        Log.WriteTrace("SETUP was successful");
                                        _session_open = true;
                                        _control_port = control_port;
                                        _server_port = server_port;
                                    }
                                }
                                tcs.SetResult(InSession(Status.Success, setup_session));
                            } else {
                                Log.WriteWarning("SETUP failed. Couldn't extract port information from Transport header '{0}'", transport_hdr);
                                tcs.SetResult(Status.InvalidRemoteData);
                            }
                        } else {
                            Log.WriteWarning("SETUP failed: missing Transport header");
                            tcs.SetResult(Status.InvalidRemoteData);
                        }
                    }
                } else {
                    Log.WriteWarning("SETUP failed: {0}", result);
                    tcs.SetResult(result);
                }
            });
            return await tcs.Task;
        }

        /// <summary>
        /// A transport failure keeps its own status; otherwise the RTSP code is mapped through
        /// RtspStatus and any non-success is logged with the raw code.
        /// </summary>
        Status _ConvertStatusAndLog(Result<RTSPResponse> result, string request_name) {
            if (result.IsFailure) {
                Log.WriteWarning("{0} failed: {1}", request_name, result);
                return result.Status;
            }
            var status = RtspStatus(result.Value.Status);
            if (status == Status.Success) {
                Log.WriteTrace("{0} Succeeded", request_name);
            } else {
                Log.WriteWarning("{0} failed: {1} {2}, reported as {3}", request_name, result.Value.Status, result.Value.StatusText, status);
            }
            return status;
        }

        /// <summary>
        /// Both Unauthorized and AccessDenied (from a 403) mean the receiver wants pairing.
        /// </summary>
        internal static bool WantsPairing(Status status) => status == Status.Unauthorized || status == AirPlayStatus.AccessDenied;

        /// <summary>
        /// 401 maps to NotLoggedIn and 470 to Unauthorized, so only 470 and 403 count as requests
        /// for pairing in WantsPairing; unlisted codes give UnexpectedError.
        /// </summary>
        internal static Status RtspStatus(int code) => code switch {
            200 => Status.Success,
            400 or 501 => Status.InvalidProtocolVersion,
            401 => Status.NotLoggedIn,
            404 => Status.NotFound,
            454 => AirPlayStatus.SessionNotFound,
            403 => AirPlayStatus.AccessDenied,
            470 => Status.Unauthorized,
            500 => AirPlayStatus.ReceiverFailed,
            _ => Status.UnexpectedError
        };

        /// <summary>
        /// A disposed client reports success without sending. The paused now-playing state is
        /// captured before FLUSH and sent only after a 200, and only if it is still paused then.
        /// </summary>
        public void Flush(ResultCallback cb_result) {
            if (_isdisposed) {
                cb_result(Status.Success);
                return;
            }
            var paused = _record_ok && SendsNowPlayingInfo ? _now_playing.Pause(DateTime.UtcNow) : null;
            var req = CreateRequest("FLUSH", SessionUri);
            req.Headers["RTP-Info"] = String.Format("seq={0};rtptime={1}", _rtp_seq, _rtp_time);
            Log.WriteTrace("Sending FLUSH");
            _client.Request(req, result => {
                if (result.IsSuccess) {
                    if (result.Value.Status == 200) {
                        Log.WriteTrace("FLUSH was successful");
                        if (paused != null && _now_playing.IsPaused) {
                            SendNowPlaying(paused);
                        }
                        cb_result(Status.Success);
                    } else {
                        Log.WriteWarning("FLUSH failed: {0} {1}", result.Value.Status, result.Value.StatusText);
                        cb_result(Status.UnexpectedError);
                    }
                } else {
                    Log.WriteWarning("FLUSH failed: {0}", result);
                    cb_result(result);
                }
            });
        }

        /// <summary>
        /// Marks the owner's end before sending, so a drop that follows disposes the client.
        /// </summary>
        public void Teardown(ResultCallback cb_result)
        {
            _ended_by_owner = true;
            SendTeardown(cb_result);
        }

        /// <summary>
        /// Local state is cleared before the request goes out: the generation is bumped, the
        /// session flags dropped, the watch and event connection closed, and the marker and sync
        /// reset. In AirPlay 2 mode the request carries an empty binary plist.
        /// </summary>
        void SendTeardown(ResultCallback cb_result)
        {
            var req = CreateRequest("TEARDOWN", SessionUri);
            if (_use_airplay2) {
                req.Headers["Content-Type"] = "application/x-apple-binary-plist";
                SetPlistBody(req, new NSDictionary());
            }
            Log.WriteTrace("Sending TEARDOWN");
            lock (_lock) {
                MarkSessionEnded();
                _session_open = _record_ok = _setup_ok = false;
            }
            StopWatchingForClose();
            CloseEventConnection();
            _marker = true;
            _sync.Restart();
            _client.Request(req, result => {
                if (result.IsSuccess) {
                    if (result.Value.Status == 200) {
                        Log.WriteTrace("TEARDOWN was successful");
                        cb_result(Status.Success);
                    } else {
                        Log.WriteTrace("TEARDOWN failed: {0} {1}", result.Value.Status, result.Value.StatusText);
                        cb_result(Status.UnexpectedError);
                    }
                } else {
                    Log.WriteTrace("TEARDOWN failed: {0}", result);
                    cb_result(result);
                }
            });
        }

        #region IDisposable implementation
        /// <summary>
        /// Idempotent; everything runs under the lock, and each close sits in its own try so one
        /// failure does not leave the other resources open.
        /// </summary>
        public void Dispose()
        {
            lock (_lock) {
                if (_isdisposed) {
                    return;
                }
                _isdisposed = true;
                MarkSessionEnded();
                _session_open = _record_ok = _setup_ok = false;
                StopWatchingForClose();
                try {
                    _client.Dispose();
                } catch { }
                try {
                    _ports?.Dispose();
                } catch {
                }
                try {
                    _event_client?.Close();
                } catch { }
                try {
                    _audio_outsock.Close();
                } catch {
                }
                _sender.Dispose();
            }
        }
        #endregion

        #region pair-verify
        /// <summary>
        /// Sends State 1 with the long-term public key and the headers for transient verify; only
        /// the RTSP status is checked, and the reply is returned as the result.
        /// </summary>
        async Task<Result> PairVerifyTransient()
        {
            var req = CreateRequest("POST", "/pair-verify");
            req.Headers["X-Apple-HKP"] = "4";
            req.Headers["X-Apple-PD"] = "1";
            req.Headers["Content-Type"] = "application/octet-stream";
            var infoReq = new TLV();
            infoReq.AddValue(TLVType.State, new byte[] { 1 });
            infoReq.AddValue(TLVType.PublicKey, _pubkey);
            req.Data = infoReq.Encode();
            var tcs = new TaskCompletionSource<Result>();
            Log.WriteTrace("Sending pair-verify");
            PairingRequest(req, status => tcs.TrySetResult(status), result1 =>
            {
                var status = _ConvertStatusAndLog(result1, "pair-verify");
                if (status != Status.Success) {
                    tcs.SetResult(status);
                    return;
                }
                tcs.SetResult(result1);
            });
            return await tcs.Task;
        }
        #endregion

        #region HomeKit pairing
        /// <summary>
        /// Homekit pair-verify with a fresh X25519 key pair. M1 sends the ephemeral key. M2 returns
        /// the receiver's key and encrypted data holding its identifier and signature, checked
        /// against the known identity when one exists. M3 sends our identifier and signature,
        /// encrypted. An M4 reply turns on encryption of the control connection with the shared
        /// secret.
        /// </summary>
        async Task<Result> PairVerifyHomeKit()
        {
            byte[] eph_privkey = new byte[32];
            _rng.GetBytes(eph_privkey);
            byte[] eph_pubkey = new byte[32];
            Org.BouncyCastle.Math.EC.Rfc7748.X25519.GeneratePublicKey(eph_privkey, 0, eph_pubkey, 0);

            var tlv8_1 = new TLV();
            tlv8_1.AddValue(TLVType.State, new byte[] { 1 });
            tlv8_1.AddValue(TLVType.PublicKey, eph_pubkey);
            var req = CreateRequest("POST", "/pair-verify");
            req.Headers["Content-Type"] = "application/octet-stream";
            req.Headers["X-Apple-HKP"] = "3";
            req.Data = tlv8_1.Encode();
            var tcs = new TaskCompletionSource<Result>();

            Log.WriteTrace("Sending pair-verify #1");
            PairingRequest(req, status => tcs.TrySetResult(status), result1 =>
            {
                var status = _ConvertStatusAndLog(result1, "pair-verify #1");
                if (status != Status.Success) {
                    tcs.SetResult(status);
                    return;
                }
                var response1 = DecodeTlvAndDump(result1.Value.Data);
                if (Refusal(response1, "homekit pair-verify #1") is { } refused) {
                    tcs.SetResult(refused);
                    return;
                }
                if (!response1.TryGetValue(TLVType.PublicKey, out var receiver_pubkey_bytes))
                {
                    Log.WriteDebug("PairVerify request 1 failed.  Couldn't find public key in response");
                    tcs.SetResult(Status.InvalidRemoteData);
                    return;
                }
                byte[] epv1_data_and_tag;
                if (!response1.TryGetValue(TLVType.EncryptedDataWithTag, out epv1_data_and_tag))
                {
                    Log.WriteDebug("PairVerify request 1 failed.  Couldn't find encrypted data in response");
                    tcs.SetResult(Status.InvalidRemoteData);
                    return;
                }

                byte[] secret = new byte[32];
                Org.BouncyCastle.Math.EC.Rfc7748.X25519.ScalarMult(eph_privkey, 0, receiver_pubkey_bytes, 0, secret, 0);
                // An existing key array is overwritten in place rather than replaced.
                if (_session_key == null) {
                    _session_key = secret;
                } else {
                    Buffer.BlockCopy(secret, 0, _session_key, 0, 32);
                }

                // The ChaCha20-Poly1305 key comes from the shared secret and the pair-verify salt
                // and info; the nonce is built from the message label.
                byte[] aes_key = AirPlayCrypto.PairingKey(_session_key, PairVerifyEncryptSalt, PairVerifyEncryptInfo);
                byte[] aes_nonce = AirPlayCrypto.PairingNonce("PV-Msg02");

                // The last 16 bytes of the encrypted entry are the Poly1305 tag, and the rest is
                // the ciphertext.
                byte[] plaintext = new byte[epv1_data_and_tag.Length - 16];
                var chachapoly = new ChaCha20Poly1305(aes_key);
                chachapoly.Decrypt(aes_nonce, epv1_data_and_tag.AsSpan(0, epv1_data_and_tag.Length - 16), epv1_data_and_tag.AsSpan(epv1_data_and_tag.Length - 16, 16), plaintext);
                var response2 = TLV.Decode(plaintext);
                byte[] receiver_device_id_bytes;
                if (!response2.TryGetValue(TLVType.Identifier, out receiver_device_id_bytes))
                {
                    Log.WriteDebug("PairVerify request 1 failed.  Couldn't find deviceid in response");
                    tcs.SetResult(Status.InvalidRemoteData);
                    return;
                }
                byte[] receiver_device_signature;
                if (!response2.TryGetValue(TLVType.Signature, out receiver_device_signature))
                {
                    Log.WriteDebug("PairVerify request 1 failed.  Couldn't find signature in response");
                    tcs.SetResult(Status.InvalidRemoteData);
                    return;
                }

                var receiver_key = _receiver_key;
                // With no known identity the signature is not checked here.
                if (receiver_key != null && !receiver_key.Signed(receiver_pubkey_bytes, receiver_device_id_bytes, eph_pubkey, receiver_device_signature)) {
                    Log.WriteWarning("homekit pair-verify: the reply is not signed by the receiver that paired with this code");
                    tcs.SetResult(Status.Unauthorized);
                    return;
                }

                // Signs our ephemeral key, the pairing id and the receiver's ephemeral key, in
                // that order (see CreateDeviceInfo).
                byte[] device_signature = Ed25519.Sign(CreateDeviceInfo(eph_pubkey, receiver_pubkey_bytes), _privkey);

                aes_nonce = AirPlayCrypto.PairingNonce("PV-Msg03");
                tlv8_1 = new TLV();
                tlv8_1.AddValue(TLVType.Identifier, _homekit_pairing_id_bytes);
                tlv8_1.AddValue(TLVType.Signature, device_signature);
                plaintext = tlv8_1.Encode();
                epv1_data_and_tag = new byte[plaintext.Length + 16];
                chachapoly = new ChaCha20Poly1305(aes_key);
                chachapoly.Encrypt(aes_nonce, plaintext.AsSpan(0, plaintext.Length), epv1_data_and_tag.AsSpan(0, plaintext.Length), epv1_data_and_tag.AsSpan(plaintext.Length, 16));
                var tlv8_2 = new TLV();
                tlv8_2.AddValue(TLVType.State, new byte[] { 3 });
                tlv8_2.AddValue(TLVType.EncryptedDataWithTag, epv1_data_and_tag);
                req = CreatePairRequest("/pair-verify", istransient: false);
                req.Data = tlv8_2.Encode();
                Log.WriteTrace("Sending pair-verify #2");
                PairingRequest(req, status => tcs.TrySetResult(status), result2 =>
                {
                    var acs_status = _ConvertStatusAndLog(result2, "pair-verify #2");
                    if (acs_status != Status.Success) {
                        tcs.SetResult(acs_status);
                        return;
                    }

                    var response4 = DecodeTlvAndDump(result2.Value.Data);
                    var tlv4_status = CheckM4Reply(response4, "pair-verify #2");
                    if (tlv4_status != Status.Success) {
                        tcs.TrySetResult(tlv4_status);
                        return;
                    }

                    Log.WriteDebug("enabling encrypted RTSP control channel (ChaChaPoly) after homekit pair-verify; all subsequent RTSP requests are encrypted");
                    EncryptControlConnection(_session_key);
                    tcs.SetResult(result2);
                });
            });
            return await tcs.Task;
        }

        /// <summary>
        /// Concatenates the key material, the pairing id bytes and the public key; with 32-byte
        /// keys and a 32-character minted id that is 96 bytes, and 80 bytes with the 16-character
        /// legacy id.
        /// </summary>
        internal byte[] CreateDeviceInfo(byte[] device_x, byte[] pubkey)
        {
            var pairing_id = _homekit_pairing_id_bytes;
            var device_info = new byte[device_x.Length + pairing_id.Length + pubkey.Length];
            Buffer.BlockCopy(device_x, 0, device_info, 0, device_x.Length);
            Buffer.BlockCopy(pairing_id, 0, device_info, device_x.Length, pairing_id.Length);
            Buffer.BlockCopy(pubkey, 0, device_info, device_x.Length + pairing_id.Length, pubkey.Length);
            return device_info;
        }
        #endregion

        #region HomeKit pair: pair-setup

        /// <summary>
        /// M1 carries State 1 and Method 0; a Flags entry is added only for transient pairing. A
        /// TLV error in the reply becomes the mapped refusal status.
        /// </summary>
        async Task<Result<RTSPResponse>> PairSetup1(bool istransient = true) {
            var req = CreatePairRequest("/pair-setup", istransient);
            var tlv8_1 = new TLV();
            tlv8_1.AddValue(TLVType.State, new byte[] { 1 });
            tlv8_1.AddValue(TLVType.Method, new byte[] { 0 });
            if (istransient) {
                tlv8_1.AddValue(TLVType.Flags, new byte[] { 0x10 }); // 16 = transient;
            }
            req.Data = tlv8_1.Encode();
            Log.WriteTrace("Sending pair-setup #1");
            var tcs = new TaskCompletionSource<Result<RTSPResponse>>();
            PairingRequest(req, status => tcs.TrySetResult(status), result =>
            {
                var status = _ConvertStatusAndLog(result, "pair-setup #1");
                if (status != Status.Success) {
                    tcs.SetResult(status);
                    return;
                }
                var response = DecodeTlvAndDump(result.Value.Data);
                if (Refusal(response, "pair-setup #1") is { } refused) {
                    tcs.SetResult(refused);
                    return;
                }
                tcs.SetResult(result);
            });
            return await tcs.Task;
        }

        /// <summary>
        /// Runs SRP with user "Pair-Setup" and the code, which is the transient code for transient
        /// pairing or ResolvePin otherwise, using the receiver's key and salt from M2. It keeps the
        /// full SRP key as _shared_secret and its first 32 bytes as _session_key, then sends M3 and
        /// checks for M4. Any exception, such as a null code, gives InvalidOperation.
        /// </summary>
        async Task<Result<RTSPResponse>> PairSetup2(RTSPResponse pair1_resp, bool istransient = true)
        {
            try
            {
                var response1 = TLV.Decode(pair1_resp.Data);
                byte[] receiver_pubkey_bytes; // B
                if (!response1.TryGetValue(TLVType.PublicKey, out receiver_pubkey_bytes))
                {
                    Log.WriteDebug("PairSetup request 1 failed.  Couldn't find public key in response");
                    return Status.InvalidRemoteData;
                }
                byte[] salt_bytes;
                if (!response1.TryGetValue(TLVType.Salt, out salt_bytes))
                {
                    Log.WriteDebug("PairSetup request 1 failed.  Couldn't find salt in response");
                    return Status.InvalidRemoteData;
                }

                var pin_string = istransient ? TransientPin(_device, _password) : ResolvePin();
                var srp_client = SRP6ClientSession.CreateAirplay2(
                    Encoding.ASCII.GetBytes("Pair-Setup"),
                    Encoding.ASCII.GetBytes(pin_string), receiver_pubkey_bytes, salt_bytes);
                _shared_secret = srp_client.SessionKey;
                _session_key = new byte[32];
                Buffer.BlockCopy(srp_client.SessionKey, 0, _session_key, 0, _session_key.Length);

                var req = CreatePairRequest("/pair-setup", istransient);
                var tlv8_3 = new TLV();
                tlv8_3.AddValue(TLVType.State, new byte[] { 3 });
                tlv8_3.AddValue(TLVType.PublicKey, srp_client.ClientPK); // A
                tlv8_3.AddValue(TLVType.Proof, srp_client.ClientProof); // M1
                req.Data = tlv8_3.Encode();
                Log.WriteTrace("Sending pair-setup #2");
                var tcs = new TaskCompletionSource<Result<RTSPResponse>>();
                PairingRequest(req, status => tcs.TrySetResult(status), result =>
                {
                    var m6_status = _ConvertStatusAndLog(result, "pair-setup #2");
                    if (m6_status != Status.Success) {
                        tcs.SetResult(m6_status);
                        return;
                    }
                    var response = DecodeTlvAndDump(result.Value.Data);
                    var m4_status = CheckM4Reply(response, "pair-setup #2");
                    if (m4_status != Status.Success) {
                        tcs.TrySetResult(m4_status);
                        return;
                    }

                    // Only non-transient setup checks the receiver's SRP proof, so a receiver that
                    // does not know the code is refused.
                    if (!istransient) {
                        if (!response.TryGetValue(TLVType.Proof, out var response_proof) ||
                            !response_proof.AsSpan().SequenceEqual(srp_client.ServerProof)) {
                            Log.WriteWarning("pair-setup #2: the receiver's proof does not match the code");
                            tcs.TrySetResult(Status.Unauthorized);
                            return;
                        }
                    }

                    if (istransient) {
                        Log.WriteDebug("enabling encrypted RTSP control channel (ChaChaPoly) after transient pair-setup; all subsequent RTSP requests are encrypted");
                        // Transient pairing has no verify step, so the control connection is
                        // encrypted here with the full shared secret.
                        EncryptControlConnection(_shared_secret);
                    }
                    tcs.SetResult(result);
                });
                return await tcs.Task;
            }
            catch (Exception e)
            {
                Log.WriteDebug("exception responding to pair-setup message 2: {0}", e);
                return Status.InvalidOperation;
            }
        }

        /// <summary>
        /// M5 signs a key derived from the shared secret, the pairing id and our long-term public
        /// key, then sends these with that key encrypted under ChaCha20-Poly1305. The M6 reply must
        /// open with the session's key. A receiver that gave an identity before must give one that
        /// checks again.
        /// </summary>
        async Task<Result> PairSetup3()
        {
            try
            {
                byte[] accessory_x = AirPlayCrypto.PairingKey(_shared_secret, PairSetupControllerSignSalt, PairSetupControllerSignInfo);
                byte[] device_signature = Ed25519.Sign(CreateDeviceInfo(accessory_x, _pubkey), _privkey);
                var tlv8 = new TLV();
                tlv8.AddValue(TLVType.Identifier, _homekit_pairing_id_bytes);
                tlv8.AddValue(TLVType.Signature, device_signature);
                tlv8.AddValue(TLVType.PublicKey, _pubkey);

                byte[] pairingKey = AirPlayCrypto.PairingKey(_shared_secret, PairSetupEncryptSalt, PairSetupEncryptInfo);
                byte[] plaintext = tlv8.Encode();
                byte[] resultBuffer = new byte[plaintext.Length + 16];
                byte[] encrypt_iV = AirPlayCrypto.PairingNonce("PS-Msg05");
                var chachapoly = new ChaCha20Poly1305(pairingKey);
                chachapoly.Encrypt(encrypt_iV, plaintext.AsSpan(0, plaintext.Length), resultBuffer.AsSpan(0, plaintext.Length), resultBuffer.AsSpan(plaintext.Length, 16));

                var tlv8_3 = new TLV();
                tlv8_3.AddValue(TLVType.State, new byte[] { 5 });
                tlv8_3.AddValue(TLVType.EncryptedDataWithTag, resultBuffer);
                var req = CreatePairRequest("/pair-setup", istransient: false);
                req.Data = tlv8_3.Encode();

                Log.WriteTrace("Sending pair-setup #3");
                var tcs = new TaskCompletionSource<Result>();
                PairingRequest(req, status => tcs.TrySetResult(status), result => {
                    var m6_status = _ConvertStatusAndLog(result, "pair-setup #3");
                    if (m6_status != Status.Success) {
                        tcs.SetResult(m6_status);
                        return;
                    }
                    var response = DecodeTlvAndDump(result.Value.Data);
                    if (Refusal(response, "pair-setup #3") is { } refusal) {
                        tcs.SetResult(refusal);
                        return;
                    }
                    if (!response.TryGetValue(TLVType.EncryptedDataWithTag, out var msg))
                    {
                        Log.WriteDebug("pair-setup #3 failed.  Couldn't find encrypted data in response");
                        tcs.SetResult(Status.InvalidRemoteData);
                        return;
                    }
                    if (!AirPlayReceiverKey.TryOpenPairSetupReply(_shared_secret, msg, out var proof)) {
                        Log.WriteWarning("pair-setup #3: the reply does not open with the session's key, so it is not the receiver's");
                        tcs.SetResult(Status.InvalidRemoteData);
                        return;
                    }
                    if (proof == null && _receiver_key != null) {
                        Log.WriteWarning("pair-setup #3: the reply carries no identity that checks, from a receiver that gave one before");
                        tcs.SetResult(Status.Unauthorized);
                        return;
                    }
                    if (proof == null) {
                        Log.WriteWarning("pair-setup #3: the reply carries no receiver identity that checks, so a later verify cannot prove the receiver");
                    }
                    // A reply whose identity does not check stores null here, so a later verify
                    // cannot check the receiver's signature.
                    _receiver_key = proof;
                    tcs.SetResult(result);
                });
                return await tcs.Task;
            }
            catch (Exception e)
            {
                Log.WriteDebug("exception responding to pair-setup message 3: {0}", e);
                return Status.InvalidOperation;
            }
        }
        #endregion
    }
}
