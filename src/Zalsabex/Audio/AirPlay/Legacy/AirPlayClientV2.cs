/*
 * Drives one AirPlay receiver as an RTSP sender: pairing, session setup, volume and now-playing
 * updates, and a UDP stream of ALAC-encoded 44.1 kHz stereo PCM. After Connect, Prepare_44100_16_2
 * pairs through a legacy, transient or HomeKit path, then runs either the AirPlay 1 sequence
 * (ANNOUNCE, SETUP, RECORD) or the AirPlay 2 one (session SETUP, RECORD, stream SETUP, FLUSH),
 * switching once to the other on a protocol-version failure. WriteFrames then encodes, optionally
 * encrypts and sends RTP packets, caching them for resend requests on the control socket and
 * adding sync packets, while the timing socket answers clock queries. NewSession replaces the RTSP
 * client and every socket, and a drop of the current client disposes the object unless a pairing
 * attempt has armed the reconnect fallback. Many branches depend on runtime Bits flags that are
 * read at the point of use.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;

using Zalsabex;
using Zalsabex.BitsManagement;
using Zalsabex.Audio.Mdns;
using Zalsabex.Logging;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using Org.BouncyCastle.Math.EC.Rfc7748;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Engines;
using NaCl.Core;
using Chaos.NaCl;
using System.Linq;
using System.Buffers.Binary;
using System.Collections.Generic;
using Claunia.PropertyList;
using ChaCha20Poly1305 = NaCl.Core.ChaCha20Poly1305;

namespace Zalsabex.Audio.AirPlay.Legacy
{
    /// <summary>
    /// One instance serves one receiver. It owns the RTSP client, three UDP sockets, an optional
    /// TCP event connection and a native encoder handle, and Dispose releases all of them. RTSP
    /// callbacks and socket receive loops run on other threads, so the session objects, the RTP
    /// counters and the retransmit cache are touched under _lock.
    /// </summary>
    public class AirPlayClientV2 : IAirPlayClient, IDisposable
    {
        /// <summary>
        /// Taken by NewSession, Dispose, OnDisconnected, the state reset in Reconnect and
        /// ReconnectUnpaired, the counter reset in Record, every WriteFrames call and each
        /// retransmit lookup. Monitor locks are re-entrant, so OnDisconnected can call Dispose
        /// while it still holds this lock.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Separator for splitting the OPTIONS Public header once its commas have been stripped.
        /// </summary>
        private static readonly char[] _space = new[] { ' ' };
        private readonly AirPlayDeviceData _device;
        /// <summary>
        /// Set once by Dispose under _lock. Async continuations check it so that a late reply on a
        /// disposed instance ends the setup chain with Canceled or NetworkError and does not start
        /// further requests.
        /// </summary>
        private bool _isdisposed;

        /// <summary>
        /// Ticks of the UTC time at which NewSession ran. It appears in every session-scoped RTSP
        /// URL and in the SDP origin line, so each reconnect uses a different value.
        /// </summary>
        private long _session_id;
        /// <summary>
        /// SDP origin session version; every NewSession resets it to "0".
        /// </summary>
        private string _session_version;
        /// <summary>
        /// Name written into the origin and session-name lines of the ANNOUNCE SDP.
        /// </summary>
        private string _username = "AirTunes";

        /// <summary>
        /// Sent as the User-Agent header on every request that CreateRequest builds.
        /// </summary>
        private string _user_agent = "iTunes/12.6 (Macintosh; OS X 10.12.4)";
        /// <summary>
        /// Static, so every instance in the process shares one random value of 32 hex digits, sent
        /// as Client-Instance.
        /// </summary>
        private static string _client_id = Guid.NewGuid().ToString("n");

        /// <summary>
        /// Debug output is gated by a Bits flag. The constructor replaces this logger with one
        /// prefixed by the receiver address.
        /// </summary>
        private Logger Log = new Logger("airplay/clientV2", "airplaydebug", Bits.Gate("zalsabex.broker.transport.airplay_debug"));

        /// <summary>
        /// Current RTSP connection. NewSession replaces it, and only a disconnect of the instance
        /// held here reaches OnDisconnected.
        /// </summary>
        private IRTSPClient _client;

        /// <summary>
        /// Local UDP socket that answers the receiver's timing queries. It is bound to port 6002
        /// when that port is free, otherwise to any free port.
        /// </summary>
        private Socket _timing_insock;
        /// <summary>
        /// Local UDP socket that receives resend requests. WriteFrames also sends sync packets from
        /// it. It is bound to port 6001 when that port is free.
        /// </summary>
        private Socket _control_insock;
        /// <summary>
        /// TCP connection to the eventPort named in the AirPlay 2 session SETUP reply. Incoming
        /// data is only read and logged.
        /// </summary>
        private TcpClient _event_client;
        /// <summary>
        /// UDP socket bound to an OS-chosen port. It sends RTP audio packets and resent packets to
        /// _server_port.
        /// </summary>
        private Socket _audio_outsock;

        /// <summary>
        /// Receiver's control port, which is the target of sync packets. Either SETUP variant sets
        /// it, and NewSession sets it back to zero.
        /// </summary>
        private int _control_port;
        /// <summary>
        /// Receiver timing port taken from the AirPlay 2 session SETUP reply.
        /// </summary>
        private int _timing_port;
        /// <summary>
        /// Receiver event port from the same reply; it is used to open _event_client.
        /// </summary>
        private int _event_port;
        /// <summary>
        /// Receiver's RTP data port. WriteFrames and ev_control_process send audio here; it stays 0
        /// until a SETUP reply has set it.
        /// </summary>
        private int _server_port;

        /// <summary>
        /// Set when OPTIONS succeeded or was skipped by flag. While it is set, _Connect reports
        /// success without connecting again.
        /// </summary>
        private bool _connect_ok;
        /// <summary>
        /// Set by Prepare_44100_16_2 once setup has succeeded and exposed as IsPrepared. Teardown
        /// and NewSession clear it.
        /// </summary>
        private bool _setup_ok;
        /// <summary>
        /// Set by a successful RECORD. Metadata, artwork, progress and live volume requests are
        /// sent only while it is set.
        /// </summary>
        private bool _record_ok;
        /// <summary>
        /// True once pairing succeeded or is judged unnecessary, and Pair returns success at once
        /// while it is set. A SETUP-stage reply of 403, 470 or 500 clears it, so the next Pair call
        /// pairs again.
        /// </summary>
        private bool _pairing_ok;

        // When the receiver drops the connection while a pairing attempt is in
        // flight, the drop is recorded instead of disposing the client, so
        // pairing can retry on a fresh connection.
        private volatile bool _pairing_fallback_armed;
        /// <summary>
        /// Set by OnDisconnected when the current client drops while the fallback is armed.
        /// WhileDropTolerated clears it at the start of each attempt, and PairHomekit and
        /// PairHomekitThenLegacy read it afterwards to decide whether to retry on a fresh
        /// connection.
        /// </summary>
        private volatile bool _dropped_during_pairing;

        // whether we should attempt the (presumably)
        // Airplay 2 setup strategy
        private bool _use_airplay2;

        // last pairing type
        private string _last_pairing_type;

        // output audio properties
        private double _volume;
        /// <summary>
        /// RTP marker bit for the next audio packet. Record and Teardown set it, and each
        /// WriteFrames packet clears it.
        /// </summary>
        private bool _marker;
        /// <summary>
        /// Asks WriteFrames for a first sync packet, the one with the extension bit set. Record,
        /// Teardown and SetFirstSync set it.
        /// </summary>
        private bool _first_sync;
        /// <summary>
        /// Sequence number of the next RTP packet. It wraps from 65535 to 0 as a ushort and is the
        /// key of the retransmit cache.
        /// </summary>
        private ushort _rtp_seq;
        /// <summary>
        /// RTP timestamp of the next packet, counted in samples. Each WriteFrames call advances it
        /// by its frame count, and it wraps as a uint.
        /// </summary>
        private uint _rtp_time;
        /// <summary>
        /// Audio-Latency value from the RECORD reply, or 0 when the reply has no such header.
        /// </summary>
        private uint _latency;
        /// <summary>
        /// Wall-clock time of the last sync packet, null until the first one is built. WriteFrames
        /// builds a new one once more than a second has passed.
        /// </summary>
        private DateTime? _last_sync_packet;
        /// <summary>
        /// Each receive loop has its own 4096-byte buffer and reuses it for every read.
        /// </summary>
        private byte[] _timing_recv_buf = new byte[4096];
        private byte[] _control_recv_buf = new byte[4096];
        private byte[] _event_recv_buf = new byte[4096];

        /// <summary>
        /// Sequence numbers in the order they were sent, so the oldest cache entry can be evicted
        /// once more than 4000 are held.
        /// </summary>
        private Queue<int> _retransmit_seqs = new Queue<int>();
        /// <summary>
        /// Sent audio packets keyed by sequence number, kept for resends. 4000 packets of 352
        /// frames hold 1,408,000 samples, about 32 seconds at 44100 Hz.
        /// </summary>
        private Dictionary<int, byte[]> _retransmit = new Dictionary<int, byte[]>();

        /// <summary>
        /// Samples subtracted from _rtp_time to get the "current" timestamp used in sync packets
        /// and RTP-Info headers. 88200 samples are two seconds at 44100 Hz.
        /// </summary>
        private const int BufferLength = 88200;

        /// <summary>
        /// Native encoder handle. The public constructor creates it, and Dispose frees it once and
        /// then sets it back to zero.
        /// </summary>
        private IntPtr _alac_encoder = IntPtr.Zero;
        /// <summary>
        /// Output buffer that the native encoder fills for each packet.
        /// </summary>
        private byte[] _alacbuf = new byte[4096];

        /// <summary>
        /// RTP SSRC written into bytes 8 to 11 of every audio packet. The public constructor gives
        /// it a random value for each instance.
        /// </summary>
        int _sync_source_identifier;

        /// <summary>
        /// Password used by PIN, digest and non-transient HomeKit pairing. When it is null, Pair
        /// takes the transient or the no-pairing branch.
        /// </summary>
        private string _password = null;
        /// <summary>
        /// Digest Authorization header computed after a 401 reply to OPTIONS. Once set it is sent
        /// with every later OPTIONS request, and a further 401 is reported as Unauthorized.
        /// </summary>
        private string _auth_header = null;

        /// <summary>
        /// Cipher for the audio payload. OPTIONS sets AES when the reply answers the challenge,
        /// stream SETUP sets ChaChaPoly when the session key is 32 bytes, and Reconnect sets it
        /// back to None.
        /// </summary>
        private AudioPacketEncryptionType _encryption_type;

        /// <summary>
        /// Byte form of the same id as LegacyClientDeviceId. It is the SRP user name in
        /// pair-setup-pin.
        /// </summary>
        private byte[] _client_device_id = Encoding.ASCII.GetBytes("I1Y67NO1F5VPGFAV");
        internal const string LegacyClientDeviceId = "I1Y67NO1F5VPGFAV";
        /// <summary>
        /// Source of the ephemeral X25519 private keys and of the random half of the nonce used for
        /// ChaCha audio packets.
        /// </summary>
        private RandomNumberGenerator _rng = RandomNumberGenerator.Create();

        // The HomeKit Pairing ID used in pair-setup/pair-verify; receivers
        // last paired via homekit keep the legacy device ID.
        private string _homekit_pairing_id;
        /// <summary>
        /// ASCII bytes of _homekit_pairing_id. They are used as the Identifier TLV and inside
        /// CreateDeviceInfo.
        /// </summary>
        private byte[] _homekit_pairing_id_bytes;

        /// <summary>
        /// Long-term public key. It is sent in legacy and transient pair-verify, in pair-setup-pin
        /// step 3 and in the HomeKit M5 TLV.
        /// </summary>
        private byte[] _pubkey;
        /// <summary>
        /// Long-term private key passed to Ed25519.Sign in every signing step.
        /// </summary>
        private byte[] _privkey;
        /// <summary>
        /// Full SRP session key from PairSetup2. It feeds both HKDF derivations in PairSetup3 and
        /// the RTSP encryption switched on after transient pair-setup.
        /// </summary>
        private byte[] _shared_secret;
        /// <summary>
        /// 32-byte key, first copied from the SRP key and later set from the X25519 result of
        /// HomeKit pair-verify. Stream SETUP sends it as shk, ChaCha audio encryption uses it, and
        /// Reconnect clears it.
        /// </summary>
        private byte[] _session_key;

        /// <summary>
        /// Creates the native encoder, decides from the discovery data whether pairing can be
        /// skipped, picks the first setup protocol and opens the first session. AirPlay 2 is chosen
        /// by the first matching case: a grouped device with protocol version 1 or higher, the
        /// HomeKit access-control status flag, a last pairing of transient or homekit, or else a
        /// default flag. The two force flags override that choice, and force_airplay1_first wins
        /// when both are on.
        /// </summary>
        public AirPlayClientV2(MdnsDiscovery discovery, AirPlayDeviceData device, string password, byte[] pubkey, byte[] privkey, string last_pairing_type, string homekit_pairing_id = null)
        {
            _sync_source_identifier = Eldelin.Utils.Random.Next();
            _device = device;
            _password = password;

            _pubkey = pubkey;
            _privkey = privkey;
            _last_pairing_type = last_pairing_type;

            // Must run after _last_pairing_type is assigned, because ResolveHomeKitPairingId
            // depends on it.
            SetHomeKitPairingId(homekit_pairing_id);

            // Every later log line from this instance is prefixed with the receiver address.
            Log = Log.WithPrefix(_device.Address.ToString());

            // The encoder takes FramesPerPacket frames of 44100 Hz, 16-bit, 2-channel PCM per
            // call. These figures match the fmtp line in ANNOUNCE and the spf and sr values in
            // stream SETUP.
            _alac_encoder = Native.applealac_encoder_new(FramesPerPacket, 44100, 16, 2);

            // Decides up front whether Pair can return success without pairing; see
            // InitialPairingOk.
            _pairing_ok = InitialPairingOk(_device);

            if (_device.ProtocolVersion >= 1 && _device.GroupId != null)
            {
                // Protocol version 1 and a GroupId means the device
                // participates in a group.
                // We assume it will only respond with AirPlay 2
                _use_airplay2 = true;
            }
            else if ((_device.StatusFlags & AirPlayStatusFlags.DeviceWasSetupForHKAccessControl) != 0)
            {
                _use_airplay2 = true;
            }
            else if (_last_pairing_type == "transient" || _last_pairing_type == "homekit")
            {
                _use_airplay2 = true;
            }
            else
            {
                // With no hint from discovery or pairing history, this flag decides, and it is off
                // unless set.
                _use_airplay2 = Bits.Get("zalsabex.broker.transport.airplay.default_to_airplay2").GetBool(false);
            }

            if (Bits.Get("zalsabex.broker.transport.airplay.force_airplay2_first").GetBool(false))
            {
                // unconditionally use airplay2
                _use_airplay2 = true;
            }

            // Checked last, so it overrides force_airplay2_first when both flags are on.
            if (Bits.Get("zalsabex.broker.transport.airplay.force_airplay1_first").GetBool(false))
            {
                // unconditionally use airplay1
                _use_airplay2 = false;
            }

            // Opens the sockets and the first RTSP client. ClientFactory is still null here,
            // because object initializers run only after the constructor, so this first session
            // always uses RTSPClientV2.
            NewSession();
        }

        /// <summary>
        /// True for devices flagged as set up for HomeKit access control. Also true for devices
        /// that need no password and whose features lack MaybeRequiresPairing.
        /// </summary>
        private static bool SkipsPairingByDefault(AirPlayDeviceData device)
        {
            // devices that were already set up for HomeKit access control
            // skip pairing
            if ((device.StatusFlags & AirPlayStatusFlags.DeviceWasSetupForHKAccessControl) != 0)
            {
                return true;
            }

            // a device that neither requires the password nor advertises
            // any pairing needs is not paired with
            return !device.RequiresPassword && (device.Features & AirPlayFeatureFlags.MaybeRequiresPairing) == 0;
        }

        /// <summary>
        /// True only when the skip_pairing_for_mfi_devices flag is on and the device advertises the
        /// SupportsMFIAuth feature.
        /// </summary>
        private static bool SkipsPairingForMfi(AirPlayDeviceData device)
        {
            return Bits.Get("zalsabex.broker.transport.airplay.skip_pairing_for_mfi_devices").GetBool(false) && (device.Features & AirPlayFeatureFlags.SupportsMFIAuth) != 0;
        }

        /// <summary>
        /// The order of checks matters: the MFI skip wins, then any device with transient pairing
        /// must pair, then SkipsPairingByDefault decides. For example, a transient-pairing device
        /// with no password requirement returns false here, although SkipsPairingByDefault alone
        /// would return true.
        /// </summary>
        internal static bool InitialPairingOk(AirPlayDeviceData device)
        {
            // for mfi devices it is okay to anticipate pairing success
            if (SkipsPairingForMfi(device))
            {
                return true;
            }

            // transient pairing devices have to complete pairing
            if ((device.Features & AirPlayFeatureFlags.SupportsTransientPairing) != 0)
            {
                return false;
            }

            return SkipsPairingByDefault(device);
        }

        /// <summary>
        /// True when pairing was required only because of the earlier checks in InitialPairingOk.
        /// Example: transient pairing advertised, no password, no MaybeRequiresPairing and no MFI
        /// skip gives !false &amp;&amp; true = true. Prepare_44100_16_2 then reconnects unpaired if
        /// pairing fails.
        /// </summary>
        internal static bool FallsBackToUnpairedOnPairingFailure(AirPlayDeviceData device)
        {
            // receivers that did not skip pairing initially but otherwise
            // would: if every pairing attempt fails, reconnect and stream
            // unpaired
            return !InitialPairingOk(device) && SkipsPairingByDefault(device);
        }

        /// <summary>
        /// Optional factory for RTSP clients. NewSession uses it when it is set and otherwise
        /// builds an RTSPClientV2 for the device endpoint.
        /// </summary>
        internal Func<IRTSPClient> ClientFactory { get; set; }

        /// <summary>
        /// Builds an instance around an existing RTSP client. It sets only the device, pairing
        /// identity, client, password and keys; it opens no sockets, creates no encoder and starts
        /// with _pairing_ok false.
        /// </summary>
        internal AirPlayClientV2(AirPlayDeviceData device, IRTSPClient client, string password, byte[] pubkey, byte[] privkey, string lastPairingType = null, string homekitPairingId = null)
        {
            _device = device;
            _last_pairing_type = lastPairingType;
            SetHomeKitPairingId(homekitPairingId);
            _client = client;

            // The identity check means that once a later NewSession replaces the client, drops of
            // this one are ignored.
            client.Disconnected += () =>
            {
                if (client == _client) OnDisconnected();
            };

            _password = password;
            _pubkey = pubkey;
            _privkey = privkey;
            _pairing_ok = false;
        }

        /// <summary>
        /// Resolves the pairing id once and keeps the string and its ASCII bytes in step.
        /// </summary>
        private void SetHomeKitPairingId(string saved)
        {
            _homekit_pairing_id = ResolveHomeKitPairingId(saved, _last_pairing_type, NewHomeKitPairingId);
            _homekit_pairing_id_bytes = Encoding.ASCII.GetBytes(_homekit_pairing_id);
        }

        // the Pairing ID used in pair-setup and pair-verify
        public string HomeKitPairingId { get { return _homekit_pairing_id; } }

        /// <summary>
        /// Builds a random 16-byte id and renders it as 32 uppercase hex digits. Example: a first
        /// GUID byte of 0x5D becomes (0x5D | 0x02) &amp; 0xFE = 0x5E, so the id starts with 5E.
        /// </summary>
        internal static string NewHomeKitPairingId()
        {
            var guid = Guid.NewGuid().ToByteArray();

            // random locally administered and unicast MAC-48 style id
            guid[0] = (byte)((guid[0] | 0x02) & 0xFE);

            return Convert.ToHexString(guid);
        }

        /// <summary>
        /// A saved id takes precedence, then the legacy id for receivers last paired via homekit,
        /// then a new id from mint. mint runs only in that last case. Example: saved null and
        /// lastPairingType "transient" produce a newly minted id.
        /// </summary>
        internal static string ResolveHomeKitPairingId(string saved, string lastPairingType, Func<string> mint)
        {
            if (!string.IsNullOrEmpty(saved))
            {
                return saved;
            }

            // devices already paired with the legacy device ID keep it
            // rather than pairing a second time under a generated id
            if (lastPairingType == "homekit")
            {
                return LegacyClientDeviceId;
            }

            return mint();
        }

        /// <summary>
        /// Runs when the current RTSP client reports a drop. Outside a pairing attempt it disposes
        /// this object and then raises Disconnected. During an armed attempt it only records the
        /// drop and raises nothing. An instance that is already disposed returns without raising
        /// the event.
        /// </summary>
        private void OnDisconnected()
        {
            lock (_lock)
            {
                if (_isdisposed) return;

                // A receiver that drops the connection while paired is a
                // dead session and is torn down; one that drops while a
                // pairing attempt is in flight is retried instead
                if (_pairing_fallback_armed)
                {
                    Log.WriteDebug("connection dropped during pairing");
                    _dropped_during_pairing = true;
                    return;
                }

                Dispose();
            }

            // Raised after the lock has been released, so handlers run without _lock held.
            Disconnected?.Invoke(this);
        }

        public event Action<IAirPlayClient> Disconnected;

        /// <summary>
        /// Records which method paired, marks pairing as done and aligns the protocol choice with
        /// it: legacy pairing selects AirPlay 1, while transient or homekit pairing select AirPlay
        /// 2. Paired subscribers receive the type string.
        /// </summary>
        private void OnPaired(string type)
        {
            Log.WriteDebug("pairing succeeded via {0}", type);

            _last_pairing_type = type;
            _pairing_ok = true;

            if (type == "legacy")
            {
                _use_airplay2 = false;
            }
            else if (type == "transient" || type == "homekit")
            {
                _use_airplay2 = true;
            }

            Paired?.Invoke(type);
        }

        /// <summary>
        /// Carries the pairing type passed to OnPaired: "legacy", "transient" or "homekit".
        /// </summary>
        public event Action<string> Paired;

        /// <summary>
        /// Connects the current client without pairing or OPTIONS. With the fallback flag on, it
        /// first points the client at the discovered address and port. If that connect fails, it
        /// retries once at the mDNS responder address when that address exists, differs and is
        /// accepted as the new endpoint. The callback gets the retry's result, or the first result
        /// when no retry happens.
        /// </summary>
        private void ConnectFreshSession(Base.ResultCallback cb_result)
        {
            if (!Bits.Get("zalsabex.broker.transport.airplay_enable_mdnsresponderaddress_fallback").GetBool(true))
            {
                // Flag off: connect to whatever endpoint the client already has.
                _client.Connect(cb_result);
                return;
            }

            // if we can't change the endpoint, proceed as before
            var change_res = _client.ChangeEndpoint(new IPEndPoint(_device.Address, _device.Port));
            
            if (change_res.IsFailure)
            {
                _client.Connect(cb_result);
                return;
            }

            _client.Connect(first =>
            {
                if (first.IsFailure &&
                    _device.MdnsResponderAddress != null &&
                    !_device.MdnsResponderAddress.Equals(_device.Address) &&
                    _client.ChangeEndpoint(new IPEndPoint(_device.MdnsResponderAddress, _device.Port)).IsSuccess)
                {
                    _client.Connect(cb_result);
                }
                else
                {
                    cb_result.Invoke(first);
                }
            });
        }

        /// <summary>
        /// Marks pairing as done before reconnecting, so the Pair call inside _Connect returns
        /// success at once and the device streams unpaired. A disposed instance returns Canceled.
        /// </summary>
        private async Task<Base.Result> ReconnectUnpaired()
        {
            lock (_lock)
            {
                if (_isdisposed) return (Base.Result)Base.Status.Canceled;

                // This device streams unpaired, and is marked as such so
                // that a reconnect skips the pairing attempt.
                _pairing_ok = true;
            }

            return await Reconnect();
        }

        /// <summary>
        /// Starts a new session, resets the encryption state, connects, and by default runs
        /// OPTIONS; options: false stops after the connect. A failure result is returned unchanged,
        /// and disposal at either await turns the outcome into Canceled.
        /// </summary>
        private async Task<Base.Result> Reconnect(bool options = true)
        {
            lock (_lock)
            {
                if (_isdisposed) return (Base.Result)Base.Status.Canceled;

                // NewSession runs while any pairing-fallback arming is still in place, and the
                // flag is cleared only afterwards. If disposing the old client raises its
                // Disconnected event, that client is still _client at that moment, and the armed
                // flag makes OnDisconnected record a drop instead of disposing this object.
                NewSession();

                _pairing_fallback_armed = false;

                // new session, start over
                _session_key = null;
                // AES is selected again only if the next OPTIONS reply answers the challenge.
                _encryption_type = AudioPacketEncryptionType.None;
            }

            var connected = new TaskCompletionSource<Base.Result>();

            ConnectFreshSession(result => connected.TrySetResult(result));

            var result = await connected.Task;

            if (result.IsFailure) return result;

            if (_isdisposed)
            {
                return (Base.Result)Base.Status.Canceled;
            }

            if (!options) return result;

            var answer = new TaskCompletionSource<Base.Result>();

            GetOptions(result => answer.TrySetResult(result));

            result = await answer.Task;

            return _isdisposed ? (Base.Result)Base.Status.Canceled : result;
        }

        /// <summary>
        /// Under _lock, tears down the current client and sockets and creates new ones. It zeroes
        /// the ports and the connect, setup and record flags, starts the receive loops on new
        /// timing and control sockets, and subscribes to the new RTSP client's disconnects. Earlier
        /// receive loops stop because each checks that its socket is still the current one.
        /// </summary>
        private void NewSession()
        {
            IRTSPClient client;

            lock (_lock)
            {
                if (_client != null) _client.Dispose();

                if (_timing_insock != null) _timing_insock.Close();
                if (_control_insock != null) _control_insock.Close();
                if (_event_client != null) _event_client.Close();
                if (_audio_outsock != null) _audio_outsock.Close();

                _control_port = 0;
                _timing_port = 0;
                _server_port = 0;
                _event_port = 0;

                _connect_ok = false;
                _setup_ok = false;
                _record_ok = false;

                _timing_insock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                try
                {
                    // The fixed port is tried first. If binding throws, any free port is used, and
                    // SETUP later reads the real port through TryGetLocalPort.
                    _timing_insock.Bind(new IPEndPoint(IPAddress.Any, 6002));
                }
                catch
                {
                    _timing_insock.Bind(new IPEndPoint(IPAddress.Any, 0));
                }
                _TimingBeginRecv(_timing_insock);

                _audio_outsock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                // Audio leaves from an OS-chosen port; neither SETUP variant sends this port to
                // the receiver.
                _audio_outsock.Bind(new IPEndPoint(IPAddress.Any, 0));

                _control_insock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                try
                {
                    _control_insock.Bind(new IPEndPoint(IPAddress.Any, 6001));
                }
                catch
                {
                    _control_insock.Bind(new IPEndPoint(IPAddress.Any, 0));
                }
                _ControlBeginRecv(_control_insock);

                // ClientFactory takes precedence when set; otherwise an RTSPClientV2 for the
                // advertised endpoint is built.
                client = ClientFactory?.Invoke() ??  new RTSPClientV2(_device.EndPoint);

                _client = client;

                client.Disconnected += () =>
                {
                    // if this is our latest client then handle disconnection
                    if (client == _client) OnDisconnected();
                };

                // Each session gets a new id from the current UTC ticks.
                _session_id = DateTime.UtcNow.Ticks;
                _session_version = "0";
            }
        }

        /// <summary>
        /// Asks the current client to disconnect. If the client then raises Disconnected, the event
        /// goes through OnDisconnected.
        /// </summary>
        public void Disconnect()
        {
            _client?.Disconnect();
        }

        /// <summary>
        /// Receive loop for the control socket. Each completed datagram goes to ev_control_process,
        /// and the finally block posts the next receive. The loop ends when the socket is no longer
        /// _control_insock, or when posting on a closed socket throws ObjectDisposedException,
        /// which is swallowed.
        /// </summary>
        private void _ControlBeginRecv(Socket sock)
        {
            if (_control_insock != sock) return;

            EndPoint remote = new IPEndPoint(0, 0);

            sock.BeginReceiveFrom(_control_recv_buf, 0, _control_recv_buf.Length, SocketFlags.None, ref remote, ar =>
            {
                try
                {
                    if (_control_insock != sock) return;

                    try
                    {
                        var bytesread = 0;
                        EndPoint tmp = new IPEndPoint(0, 0);

                        try
                        {
                            bytesread = sock.EndReceiveFrom(ar, ref tmp);

                            ev_control_process((IPEndPoint)tmp, _control_recv_buf, bytesread);
                        }
                        catch (ObjectDisposedException)
                        {
                        }
                        catch (Exception ex)
                        {
                            Log.WriteWarning("in _ControlBeginRecv async cb: " + ex.Message);
                        }
                    }
                    finally
                    {
                        _ControlBeginRecv(sock);
                    }
                }
                catch (ObjectDisposedException)
                {
                }
                catch (Exception ex)
                {
                    Log.WriteWarning("in _ControlBeginRecv: " + ex.Message);
                }

            }, this);
        }

        /// <summary>
        /// Same loop shape as _ControlBeginRecv, for the timing socket. The arrival time is
        /// captured at the start of the callback and passed on as the receive timestamp.
        /// </summary>
        private void _TimingBeginRecv(Socket sock)
        {
            if (_timing_insock != sock) return;

            EndPoint remote = new IPEndPoint(0, 0);

            sock.BeginReceiveFrom(_timing_recv_buf, 0, _timing_recv_buf.Length, SocketFlags.None, ref remote, ar =>
            {
                try
                {
                    // Taken before any other work, so the reply's receive time is as close to
                    // arrival as this callback allows.
                    var now = DateTime.UtcNow;

                    if (_timing_insock != sock) return;

                    try
                    {
                        var bytesread = 0;
                        EndPoint tmp = new IPEndPoint(0, 0);

                        try
                        {
                            bytesread = sock.EndReceiveFrom(ar, ref tmp);

                            ev_timing_process((IPEndPoint)tmp, _timing_recv_buf, bytesread, now);
                        }
                        catch (ObjectDisposedException)
                        {
                        }
                        catch (Exception ex)
                        {
                            Log.WriteWarning("in _TimingBeginRecv async cb: " + ex.Message);
                        }
                    }
                    finally
                    {
                        _TimingBeginRecv(sock);
                    }
                }
                catch (ObjectDisposedException)
                {
                }
                catch (Exception ex)
                {
                    Log.WriteWarning("in _TimingBeginRecv: " + ex.Message);
                }

            }, this);
        }

        /// <summary>
        /// Reads the event TCP stream and logs each chunk; nothing is parsed or answered. It stops
        /// when the client is replaced or disconnected, or when a read returns 0 bytes. Socket and
        /// IO errors are logged, and the loop then checks Connected again.
        /// </summary>
        private async void _EventBeginRecv(TcpClient client)
        {
            try
            {
                if (_event_client != client) return;

                using (var stream = client.GetStream())
                {
                    while (_event_client == client && client.Connected)
                    {
                        try
                        {
                            var count = await stream.ReadAsync(_event_recv_buf);

                            if (count == 0) return;

                            Log.WriteDebug("GOT EVENT PACKET, {0} bytes: {1}", count, Eldelin.Utils.ToXxd(_event_recv_buf, 0, count));

                            if (count == 0) return;
                        }
                        catch (SocketException)
                        {
                            Log.WriteDebug("event socket closed");
                        }
                        catch (IOException)
                        {
                            Log.WriteDebug("event socket closed");
                        }
                        catch (Exception ex)
                        {
                            Log.WriteWarning("in _EventBeginRecv: {0}", ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteException("Attempting to connect to event port", ex);
            }
        }

        /// <summary>
        /// Answers a 32-byte timing request whose first two bytes are 0x80 0xD2 with a 32-byte
        /// reply typed 0xD3. Bytes 0-7 copy the request header, 8-15 echo the request's bytes
        /// 24-31, 16-23 hold the receive time and 24-31 the send time, both as NTP timestamps.
        /// Packets of any other size or type are ignored.
        /// </summary>
        private void ev_timing_process(IPEndPoint ep, byte[] buf, int bytesread, DateTime recv_time)
        {
            Log.WriteDebug("GOT TIMING PACKET FROM {0}\n{1}", ep, Eldelin.Utils.ToXxd(buf, 0, bytesread).Trim());

            if (bytesread != 32 || buf[0] != 0x80 || buf[1] != 0xD2)
            {
                Log.WriteWarning("ignoring invalid timing packet");
                return;
            }

            var reply = new byte[32];
            Buffer.BlockCopy(buf, 0, reply, 0, 8);
            reply[1] = 0xD3;
            Buffer.BlockCopy(buf, 24, reply, 8, 8);

            var remote = ep;
            WriteNTPTime(reply, 16, recv_time);
            WriteNTPTime(reply, 24, DateTime.UtcNow);

            try
            {
                _timing_insock.SendTo(reply, remote);

                Log.WriteDebug("responded to timing packet: {0}\n{1}", remote, Eldelin.Utils.ToXxd(reply, 0, 32));
            }
            catch (Exception ex)
            {
                Log.WriteWarning("failed to send rtp timing packet: {0} ({1})", ex.Message, remote);
            }
        }

        /// <summary>
        /// Writes an NTP timestamp big-endian at off: 4 bytes of whole seconds since the epoch
        /// built below, then 4 bytes of fraction scaled to uint.MaxValue. Example: a time exactly
        /// half a second past a whole second gives a fraction of 0.5 * 4294967295, truncated to
        /// 2147483647 and written as 7F FF FF FF.
        /// </summary>
        private void WriteNTPTime(byte[] buf, int off, DateTime now)
        {
            var epoch = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            var seconds = (uint)((now - epoch).TotalSeconds);
            var fractions = (uint)((((now - epoch).Ticks % TimeSpan.TicksPerSecond) / (double)TimeSpan.TicksPerSecond) * uint.MaxValue);

            buf[off + 0] = (byte)((seconds >> 24) & 0xFF);
            buf[off + 1] = (byte)((seconds >> 16) & 0xFF);
            buf[off + 2] = (byte)((seconds >> 8) & 0xFF);
            buf[off + 3] = (byte)((seconds >> 0) & 0xFF);

            buf[off + 4] = (byte)((fractions >> 24) & 0xFF);
            buf[off + 5] = (byte)((fractions >> 16) & 0xFF);
            buf[off + 6] = (byte)((fractions >> 8) & 0xFF);
            buf[off + 7] = (byte)((fractions >> 0) & 0xFF);
        }

        /// <summary>
        /// Handles a resend request, a packet of at least 8 bytes with 0xD5 in byte 1. Bytes 4-5
        /// hold the first lost sequence number and bytes 6-7 the count, both big-endian. Each
        /// cached packet in that range is sent again from the audio socket to the receiver's data
        /// port; missing ones are logged. Example: seq 0x0064 with count 0x0003 resends packets
        /// 100, 101 and 102. Other control packets are only logged.
        /// </summary>
        private void ev_control_process(IPEndPoint ep, byte[] buf, int bytesread)
        {
            Log.WriteDebug("GOT CONTROL PACKET (bytes={0}) FROM {1}\n{2}", bytesread, ep, Eldelin.Utils.ToXxd(buf, 0, bytesread).Trim());

            if (bytesread >= 8 && buf[1] == 0xD5)
            {
                var seq = (buf[4] << 8) | (buf[5]);
                var count = (buf[6] << 8) | (buf[7]);

                Log.WriteTrace("server lost {0} packets starting at seq {1}", count, seq);

                for (int i = seq; i < (seq + count); i++)
                {
                    byte[] packet = null;

                    // Only the lookup happens under the lock; the send happens outside it, so
                    // WriteFrames is not held up by resends.
                    lock (_lock)
                    {
                        _retransmit.TryGetValue(i, out packet);
                    }

                    if (packet != null)
                    {
                        try
                        {
                            var remote = new IPEndPoint(_device.EndPoint.Address, _server_port);

                            _audio_outsock.SendTo(packet, remote);

                            Log.WriteTrace("resent packet to {0} with seq " + i, remote);
                        }
                        catch (Exception ex)
                        {
                            Log.WriteWarning("failed to send rtp timing packet: {0}", ex.Message);
                        }
                    }
                    else
                    {
                        Log.WriteWarning("packet with seq {0} not found for retransmit", i);
                    }
                }
            }
        }

        #region Connection management

        /// <summary>
        /// Public entry that connects, pairs if the device demands it, and runs OPTIONS. With the
        /// mDNS-responder fallback flag on, it targets the discovered address first. If that
        /// attempt fails, it repeats _Connect once at the responder address when one exists and
        /// differs; otherwise cb_result gets the first result.
        /// </summary>
        public void Connect(Base.ResultCallback cb_result)
        {
            if (!Bits.Get("zalsabex.broker.transport.airplay_enable_mdnsresponderaddress_fallback").GetBool(true))
            {
                //never try falling back to the mdns responder address
                _Connect(cb_result);
                return;
            }

            // If the endpoint cannot be changed, the client's current endpoint is used as it is.
            if (_client.ChangeEndpoint(new IPEndPoint(_device.Address, _device.Port)).IsSuccess)
            {
                _Connect(connect_res1 =>
                {
                    if (
                        connect_res1.IsFailure &&
                        _device.MdnsResponderAddress != null &&
                        _device.MdnsResponderAddress != _device.Address &&  // Not already tried.
                        _client.ChangeEndpoint(new IPEndPoint(_device.MdnsResponderAddress, _device.Port)).IsSuccess
                    )
                    {
                        _Connect(cb_result);
                    }
                    else
                    {
                        cb_result.Invoke(connect_res1);
                    }
                });
            }
            else
            {
                _Connect(cb_result);
            }
        }

        /// <summary>
        /// Connects unless OPTIONS already succeeded on this session. Pairing runs only for devices
        /// that require one-time pairing or a password; a pairing failure is reported and OPTIONS
        /// is skipped. Results are posted back to the thread that called _Connect, and if the
        /// instance is disposed by the time the connect completes, cb_result is not invoked.
        /// </summary>
        private void _Connect(Base.ResultCallback cb_result)
        {
            // Captured before the async hop, so the callbacks below can be posted back to the
            // caller's thread.
            var cx = CallingThread.Current;

            if (_connect_ok)
            {
                cb_result.Invoke(Base.Status.Success);
            }
            else
            {
                Log.WriteTrace("Connecting to airplay server");

                _client.Connect(async connect_result =>
                {
                    if (_isdisposed)
                    {
                        return;
                    }

                    if (connect_result.IsSuccess)
                    {
                        // skip pairing if we can
                        if (_device.RequiresOneTimePairing || _device.RequiresPassword)
                        {
                            // Pair returns success at once if _pairing_ok is already set.
                            var res = await Pair();
                            if (res.IsFailure)
                            {
                                cx.Post(() =>
                                {
                                    cb_result.Invoke(res);
                                });
                                return;
                            }
                        }

                        GetOptions(opts_result => cx.Post(() => cb_result.Invoke(opts_result)));
                    }
                    else
                    {
                        Log.WriteWarning("Failed to connect: {0}", connect_result);
                        cx.Post(() =>
                        {
                            cb_result.Invoke(connect_result);
                        });
                    }
                });
            }
        }

        /// <summary>
        /// Posts a fixed 33-byte octet-stream body to /auth-setup. It returns only the transport
        /// status of the reply and does not look at the RTSP status code or the body.
        /// </summary>
        private async Task<Base.Result> AuthSetup()
        {
            var req = CreateRequest("POST", "/auth-setup");
            req.Data = [
                0x01, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                0x00
            ];

            req.Headers["Content-Type"] = "application/octet-stream";

            var tcs = new TaskCompletionSource<Base.Result>();

            _client.Request(req, (Base.Result<RTSPResponse> res) =>
            {
                tcs.SetResult(res.Status);
            });

            return await tcs.Task;
        }

        /// <summary>
        /// PIN-based legacy pairing. For one-time-pairing devices it first posts /pair-pin-start.
        /// It then runs the three pair-setup-pin steps and a legacy pair-verify. Any pair-setup-pin
        /// failure becomes Unauthorized; the verify result is passed through, with
        /// OnPaired("legacy") called on success.
        /// </summary>
        private async Task<Base.Result> PinConnect()
        {
            Log.WriteDebug("starting pinconnect pairing");

            if (_device.RequiresOneTimePairing)
            {
                var tcs = new TaskCompletionSource<Base.Result>();

                PairPinStart(start_result => tcs.SetResult(start_result));

                // PairPinStart reports success without waiting for the reply, so this await
                // completes at once.
                await tcs.Task;
            }

            var pair = new TaskCompletionSource<Base.Result>();

            Log.WriteTrace("pair-setup-pin");

            PairSetupPin(async setup_result =>
            {
                if (setup_result.IsSuccess)
                {
                    Log.WriteTrace("pair-setup-pin success");

                    var verify_result = await PairVerify();

                    if (verify_result.IsSuccess)
                    {
                        OnPaired("legacy");
                    }

                    pair.SetResult(verify_result);
                }
                else
                {
                    pair.SetResult(Base.Status.Unauthorized);

                    Log.WriteTrace("pair-setup fail");
                }
            });

            return await pair.Task;
        }

        /// <summary>
        /// Runs OPTIONS and accepts the receiver only if its Public list contains every required
        /// method; a list lacking any of them gives NotSupported. Success sets _connect_ok, and the
        /// skip flag sets it without sending any request.
        /// </summary>
        private void GetOptions(Base.ResultCallback cb_result)
        {
            string[] required_options = ["RECORD", "ANNOUNCE", "FLUSH", "TEARDOWN", "SETUP"];

            Log.WriteTrace("Requesting OPTIONS");

            if (Bits.Get("zalsabex.broker.transport.airplay_skip_options_request").GetBool(false))
            {
                Log.WriteTrace("Skipping options request and reporting success");
                _connect_ok = true;
                cb_result.Invoke(Base.Status.Success);
                return;
            }

            Options(options_result =>
            {
                if (options_result.IsSuccess)
                {
                    var options = options_result.Value.ToList();

                    // Example: a Public list of ANNOUNCE, SETUP, RECORD, PAUSE, FLUSH and TEARDOWN
                    // passes; the same list without FLUSH gives NotSupported.
                    if (required_options.All(x => options.Contains(x)))
                    {
                        _connect_ok = true;

                        Log.WriteTrace("Got good OPTIONS: {0}", string.Join(", ", options));

                        cb_result.Invoke(Base.Status.Success);
                    }
                    else
                    {
                        Log.WriteTrace("Got insufficient OPTIONS: {0}", string.Join(", ", options));

                        cb_result.Invoke(Base.Status.NotSupported);
                    }
                }
                else
                {
                    Log.WriteWarning("Failed to get OPTIONS: {0}", options_result);

                    cb_result.Invoke(options_result);
                }
            });
        }
        #endregion

        #region Now Playing

        /// <summary>
        /// While recording, sends title, artist and album as one DMAP item; otherwise returns
        /// false. The artist string fills both the asar and asaa tags, null values become empty
        /// strings, and the reply is ignored. On devices with binary-plist now-playing support it
        /// also posts a playing state.
        /// </summary>
        public bool UpdateMetadata(string title, string artist, string album)
        {
            if (!_record_ok)
            {
                return false;
            }

            // Session-scoped URL made of the receiver address and _session_id, shared by all
            // per-session requests.
            var req = CreateRequest("SET_PARAMETER", "rtsp://" + _device.EndPoint.Address?.ToString() + "/" + _session_id);

            req.Headers["Content-Type"] = "application/x-dmap-tagged";

            // Two seconds (BufferLength) behind the next RTP time, with uint wrap-around. Example:
            // _rtp_time 50000 gives 4294929096.
            var current_time = _rtp_time - BufferLength;

            req.Headers["RTP-Info"] = "rtptime=" + current_time;
            
            var dmap = new DMAPEncoder();
            dmap.Begin("mlit");
            dmap.WriteByte("mikd", 2);
            dmap.WriteString("asal", album ?? "");
            dmap.WriteString("asar", artist ?? "");
            dmap.WriteString("asaa", artist ?? "");
            dmap.WriteString("minm", title ?? "");
            dmap.End("mlit");

            req.Data = dmap.ToArray();

            _client.Request(req, result => { });

            UpdatePlaybackState();

            return true;
        }

        /// <summary>
        /// Posts the binary plist {type: updateMRPlaybackState, params: {mrPlaybackState: 1}} to
        /// /command, only for devices with the SupportsBPlistNowPlaying feature. A failed or
        /// non-200 reply is logged at debug level and otherwise ignored.
        /// </summary>
        private void UpdatePlaybackState()
        {
            if ((_device.Features & AirPlayFeatureFlags.SupportsBPlistNowPlaying) == 0)
            {
                return;
            }

            var root_dict = new NSDictionary();

            root_dict.Add("mrPlaybackState", 1);     // 0=Not Active, 1=Playing, 2=Paused, 3=Updated, 4=Stopped

            var outer_dict = new NSDictionary();

            outer_dict.Add("type", "updateMRPlaybackState");
            outer_dict.Add("params", root_dict);

            var req = CreateRequest("POST", "/command");

            req.Headers["Content-Type"] = "application/x-apple-binary-plist";

            using (var buffer = new MemoryStream())
            {
                PropertyListParser.SaveAsBinary(outer_dict, buffer);
                req.Data = buffer.ToArray();
            }

            _client.Request(req, result =>
            {
                if (result.IsFailure || result.Value.Status != 200)
                {
                    Log.WriteDebug("updateMRPlaybackState was not accepted: {0}", result.IsFailure ? result.ToString() : result.Value.Status + " " + result.Value.StatusText);
                }
            });
        }

        /// <summary>
        /// While recording, sends cover art as a JPEG body; a null buffer sends an empty body typed
        /// image/none instead. Nothing is sent before RECORD has succeeded, and the reply is
        /// ignored.
        /// </summary>
        public void UpdateImage(Base.ByteBuffer imagebytes)
        {
            if (!_record_ok)
            {
                return;
            }

            var req = CreateRequest("SET_PARAMETER", "rtsp://" + _device.EndPoint.Address?.ToString() + "/" + _session_id);

            var current_time = _rtp_time - BufferLength;

            req.Headers["RTP-Info"] = "rtptime=" + current_time;

            if (imagebytes != null)
            {
                req.Headers["Content-Type"] = "image/jpeg";
                req.Data = imagebytes.ToArray();
            }
            else
            {
                req.Headers["Content-Type"] = "image/none";
                req.Data = [];
            }

            _client.Request(req, result => { });
        }

        /// <summary>
        /// Sends a progress line start/current/end in RTP samples. current is the buffered RTP
        /// time, start lies seek seconds before it, and end is start plus length seconds; null
        /// counts as 0. Example: current 1000000, seek 10 and length 180 give
        /// 559000/1000000/8497000. Returns false when not recording.
        /// </summary>
        public bool UpdatePosition(int? length, int? seek)
        {
            if (!_record_ok)
            {
                return false;
            }

            var req = CreateRequest("SET_PARAMETER", "rtsp://" + _device.EndPoint.Address?.ToString() + "/" + _session_id);

            req.Headers["Content-Type"] = "text/parameters";

            var current_time = _rtp_time - BufferLength;

            req.Headers["RTP-Info"] = "rtptime=" + current_time;

            var position_rel = current_time - (uint)((seek ?? 0) * 44100); 
            var position = current_time;
            var position_end = current_time - (uint)((seek ?? 0) * 44100) + (uint)((length ?? 0) * 44100);
            req.StringData = string.Format("progress: {0}/{1}/{2}\r\n", position_rel, position, position_end);

            _client.Request(req, result => { });

            return true;
        }
        #endregion

        #region Flush

        /// <summary>
        /// Sends FLUSH; a disposed instance reports success without sending anything. Only a 200
        /// reply counts as success, other statuses become UnexpectedError, and transport failures
        /// pass through.
        /// </summary>
        public void Flush(Base.ResultCallback cb_result)
        {
            if (_isdisposed)
            {
                cb_result.Invoke(Base.Status.Success);
                return;
            }

            var req = CreateRequest("FLUSH", "rtsp://" + _device.EndPoint.Address?.ToString() + "/" + _session_id);

            // RTP-Info names the sequence number and RTP time of the next packet WriteFrames will
            // send.
            req.Headers["RTP-Info"] = string.Format("seq={0};rtptime={1}", _rtp_seq, _rtp_time);

            Log.WriteTrace("Sending FLUSH");

            // Although we are flushing our buffer so that the receiver can
            // start playing new audio right away, we are checking for
            // success before continuing to make sure the new audio does not
            // enter the buffer before it has been flushed.
            _client.Request(req, result =>
            {
                if (result.IsSuccess)
                {
                    if (result.Value.Status == 200)
                    {
                        Log.WriteTrace("FLUSH was successful");
                        cb_result.Invoke(Base.Status.Success);
                    }
                    else
                    {
                        Log.WriteWarning("FLUSH failed: {0} {1}", result.Value.Status, result.Value.StatusText);
                        cb_result.Invoke(Base.Status.UnexpectedError);
                    }
                }
                else
                {
                    Log.WriteWarning("FLUSH failed: {0}", result);
                    cb_result.Invoke(result);
                }
            });
        }

        #endregion

        #region Teardown

        /// <summary>
        /// Ends the stream. Before the request is sent it clears the setup and record flags, closes
        /// the event connection and re-arms the marker and first-sync state for the next stream.
        /// The callback gets Success only for a 200 reply.
        /// </summary>
        public void Teardown(Base.ResultCallback cb_result)
        {
            var req = CreateRequest("TEARDOWN", "rtsp://" + _device.EndPoint.Address?.ToString() + "/" + _session_id);

            Log.WriteTrace("Sending TEARDOWN");

            _setup_ok = _record_ok = false;

            if (_event_client != null)
            {
                _event_client.Close();
                _event_client = null;
            }
            _marker = true;
            _first_sync = true;
            _last_sync_packet = null;

            _client.Request(req, (Base.Result<RTSPResponse> result) =>
            {
                if (result.IsSuccess)
                {
                    if (result.Value.Status == 200)
                    {
                        Log.WriteTrace("TEARDOWN was successful");
                        cb_result.Invoke(Base.Status.Success);
                    }
                    else
                    {
                        Log.WriteTrace("TEARDOWN failed: {0} {1}", result.Value.Status, result.Value.StatusText);
                        cb_result.Invoke(Base.Status.UnexpectedError);
                    }
                }
                else
                {
                    Log.WriteTrace("TEARDOWN failed: {0}", result);
                    cb_result.Invoke(result);
                }
            });
        }
        #endregion

        #region Set/Get Volume

        /// <summary>
        /// Sends a volume SET_PARAMETER whose text body comes from AirPlayParameters.Volume, and
        /// passes the raw result to the callback.
        /// </summary>
        private void _SetVolume(double db, Base.ResultCallback cb_result)
        {
            var req = CreateRequest("SET_PARAMETER", "rtsp://" + _device.EndPoint.Address?.ToString() + "/" + _session_id);

            req.Headers["Content-Type"] = "text/parameters";
            req.StringData = AirPlayParameters.Volume(db);

            Log.WriteTrace("Sending SET_PARAMETER {0}", req.StringData);

            _client.Request(req, result => cb_result.Invoke(result));
        }

        /// <summary>
        /// Sends GET_PARAMETER for volume and hands the full response to the callback.
        /// </summary>
        private void _GetVolume(Base.ResultCallback<RTSPResponse> cb_result)
        {
            var req = CreateRequest("GET_PARAMETER", "rtsp://" + _device.EndPoint.Address?.ToString() + "/" + _session_id);

            req.Headers["Content-Type"] = "text/parameters";
            req.StringData = "volume\n\n";

            _client.Request(req, result => cb_result.Invoke(result));
        }

        /// <summary>
        /// Stores the value in every case. While recording it is sent at once; otherwise the
        /// callback succeeds immediately, and Prepare_44100_16_2 sends the stored value after
        /// setup.
        /// </summary>
        public void SetVolume(double db, Base.ResultCallback cb_result)
        {
            if (_record_ok)
            {
                _volume = db;

                _SetVolume(db, cb_result);
            }
            else
            {
                _volume = db;
                cb_result.Invoke(Base.Status.Success);
            }
        }

        #endregion

        #region Setup
        /// <summary>
        /// Chooses and runs one setup protocol, switching to the other at most once. Grouped
        /// devices move to AirPlay 2 while the stereo-pair flag is on (default on).
        /// One-time-pairing devices go straight to AirPlay 1 when their flag is on. An AirPlay 2
        /// failure retries with AirPlay 1 if it is InvalidProtocolVersion (from 400 or 501) or the
        /// 2-to-1 flag is on. An AirPlay 1 InvalidProtocolVersion failure retries with AirPlay 2.
        /// </summary>
        private async Task<Base.Result> Setup()
        {
            Log.WriteDebug("Setup start, protocolversion: {0}, requiresonetimepairing: {1}, groupid != null? {2}", _device.ProtocolVersion >= 1, _device.RequiresOneTimePairing, _device.GroupId != null);

            // 'stereo pairs' seem to behave better with airplay2,
            // at least for the time being
            if (_device.GroupId != null && Bits.Get("zalsabex.broker.transport.force_airplay2_for_stereo pairs").GetBool(true))
            {
                _use_airplay2 = true;
            }

            // when enabled, one time pairing devices are always set up with airplay1
            if (_device.RequiresOneTimePairing && Bits.Get("zalsabex.broker.transport.force_airplay1_for_onetimepairing").GetBool(false))
            {
                return await SetupAirPlay1();
            }

            if (_use_airplay2)
            {
                var airplay2_result = await SetupAirPlay2();

                // fall back to airplay1 if the device rejects the airplay2 setup
                if (airplay2_result.IsFailure && (airplay2_result.Status == Base.Status.InvalidProtocolVersion || Bits.Get("zalsabex.broker.transport.airplay_enable_2_to_1_playback_fallback").GetBool(false)))
                {
                    _use_airplay2 = false;
                    return await SetupAirPlay1();
                }
                else
                {
                    return airplay2_result;
                }
            }
            else
            {
                var airplay1_result = await SetupAirPlay1();

                if (airplay1_result.IsFailure && airplay1_result.Status == Base.Status.InvalidProtocolVersion)
                {
                    _use_airplay2 = true;
                    return await SetupAirPlay2();
                }
                else
                {
                    return airplay1_result;
                }
            }
        }
        /// <summary>
        /// AirPlay 2 order: session SETUP, RECORD (which picks the starting sequence number and RTP
        /// time), stream SETUP, then FLUSH with those values. The first failing step's result is
        /// returned.
        /// </summary>
        private async Task<Base.Result> SetupAirPlay2()
        {
            var session_res = await SetupAirPlay2Session();

            if (session_res.IsFailure)
            {
                return session_res;
            }

            // Unlike the AirPlay 1 sequence, RECORD comes before the stream SETUP here.
            var res2 = await Record();

            if (res2.IsFailure)
            {
                return res2;
            }

            var stream_res = await SetupAirPlay2Stream();

            if (stream_res.IsFailure)
            {
                return stream_res;
            }

            var flushed = new TaskCompletionSource<Base.Result>();

            // Flush reads the sequence number and RTP time that Record has just chosen.
            Flush(result => flushed.SetResult(result));

            var flush_res = await flushed.Task;

            if (flush_res.IsFailure)
            {
                return flush_res;
            }

            return Base.Status.Success;
        }

        /// <summary>
        /// Sends the session-level SETUP as a binary plist with timingProtocol NTP and, behind a
        /// flag, a fixed set of sender-description values. A 200 binary-plist reply must contain a
        /// numeric eventPort; timingPort is stored when present. The event TCP connection is then
        /// opened and read in the background, and a failed connect is only logged.
        /// </summary>
        private async Task<Base.Result> SetupAirPlay2Session()
        {
            var req = CreateRequest("SETUP", "rtsp://" + _device.EndPoint.Address?.ToString() + "/" + _session_id);

            var session_correlation_uuid = Guid.NewGuid().ToString("D");

            req.Headers["Content-Type"] = "application/x-apple-binary-plist";

            var dict = new NSDictionary();

            if (Bits.Get("zalsabex.broker.transport.airplay2_send_extra_values_in_setup1").GetBool(false))
            {
                dict.Add("deviceId", "2C:F0:5D:74:44:CE");
                dict.Add("groupContainsGroupLeader", false);
                dict.Add("groupUUID", Guid.NewGuid().ToString("D"));
                dict.Add("isMultiSelectAirPlay", true);
                dict.Add("macAddress", "2C:F0:5D:74:44:CE");
                dict.Add("model", "Macmini9,1");
                dict.Add("name", "Zalsabex");
                dict.Add("osBuildVersion", "22F82");
                dict.Add("osName", "macOS");
                dict.Add("osVersion", "13.4.1");
                dict.Add("senderSupportsRelay", false);
                dict.Add("sessionUUID", Guid.NewGuid().ToString("D"));
                dict.Add("sessionCorrelationUUID", session_correlation_uuid);
                dict.Add("SourceVersion", "690.7.1");
                dict.Add("statsCollectionEnabled", false);
            }

            dict.Add("timingProtocol", "NTP");

            using (var buffer = new MemoryStream())
            {
                PropertyListParser.SaveAsBinary(dict, buffer);
                req.Data = buffer.ToArray();

                Log.WriteDebug("sending plist: {0}", dict.ToXmlPropertyList());
            }

            Log.WriteTrace("Sending SETUP #1 (session)");

            var tcs = new TaskCompletionSource<Base.Result>();

            _client.Request(req, async (result) =>
            {
                if (result.IsFailure)
                {
                    Log.WriteWarning("SETUP failed: {0}", result);
                    tcs.SetResult(result);
                }
                else if (result.Value.Status == 200 && result.Value.Headers.TryGetValue("Content-Type", out var h) && h == "application/x-apple-binary-plist")
                {
                    LogXmlPlist(result);

                    var plist = (NSDictionary)PropertyListParser.Parse(result.Value.Data);

                    int? local_event_port = null;

                    // Only numeric top-level entries are read, and a repeated key keeps its last
                    // value.
                    foreach (var kv in plist)
                    {
                        if (kv.Value is NSNumber num)
                        {
                            if (kv.Key == "timingPort")
                            {
                                _timing_port = num.ToInt();
                            }
                            if (kv.Key == "eventPort")
                            {
                                local_event_port = num.ToInt();
                            }
                        }
                    }

                    // Without an eventPort the reply counts as invalid, even when timingPort was
                    // present.
                    if (local_event_port != null)
                    {
                        _event_port = local_event_port.Value;
                        _event_client = new TcpClient();
                        try
                        {
                            await _event_client.ConnectAsync(new IPEndPoint(_device.EndPoint.Address, _event_port));
                            // Not awaited: the read loop runs on the thread pool.
                            Task.Run(() => _EventBeginRecv(_event_client));
                        }
                        catch (Exception ex)
                        {
                            Log.WriteWarning("Got exception connecting to device at {0},{1}: {2}", _device.EndPoint.Address, _event_port , ex);
                        }

                        // Completed whether or not the event connect succeeded.
                        tcs.SetResult(result);
                    }
                    else
                    {
                        Log.WriteWarning("SETUP failed. Couldn't extract port information from plist");
                        tcs.SetResult(Base.Status.InvalidRemoteData);
                    }
                }
                else if (result.Value.Status == 200)
                {
                    Log.WriteWarning("SETUP failed: missing Transport header");
                    tcs.SetResult(Base.Status.InvalidRemoteData);
                }
                else
                {
                    tcs.SetResult(_ConvertStatusAndLog(result, "SETUP"));
                }
            });

            return await tcs.Task;
        }

        // The control port passed at stream setup is a local socket, which
        // can already have been closed by the time a disposed client's setup
        // runs, so it is read leniently
        private static bool TryGetLocalPort(Socket sock, out int port)
        {
            // port stays 0 on every false path: a null socket, a non-IP endpoint, or an exception
            // from a closed socket.
            port = 0;

            try
            {
                if (sock?.LocalEndPoint is IPEndPoint ep)
                {
                    port = ep.Port;
                    return true;
                }

                return false;
            }
            catch (ObjectDisposedException)
            {
                return false;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        /// <summary>
        /// Sends the stream-level SETUP with one stream entry: ALAC, FramesPerPacket samples per
        /// packet at 44100 Hz, realtime type, and the session key as shk. Devices with
        /// SupportsSetPeersExtended get the local control port inside streamConnections; others get
        /// it as a plain controlPort. The reply must name a data port, either as dataPort or as the
        /// RTP streamConnections port.
        /// </summary>
        private Task<Base.Result> SetupAirPlay2Stream()
        {
            // local ports are read leniently: this can race a concurrent
            // dispose, and the member accessors throw once the sockets are closed
            if (_isdisposed || !TryGetLocalPort(_control_insock, out var local_control_port))
            {
                Log.WriteTrace("SETUP aborted: client disconnected before setup completed");
                return Task.FromResult<Base.Result>(Base.Status.NetworkError);
            }

            var req = CreateRequest("SETUP", "rtsp://" + _device.EndPoint.Address?.ToString() + "/" + _session_id);

            req.Headers["Content-Type"] = "application/x-apple-binary-plist";

            var dict = new NSDictionary();
            var stream = new NSArray(1);

            var stream_dict = new NSDictionary();

            if (Bits.Get("zalsabex.broker.transport.airplay2_send_extra_values_in_setup2").GetBool(true))
            {
                stream_dict.Add("audioMode", "default");
                stream_dict.Add("isMedia", true);
                stream_dict.Add("supportsDynamicStreamID", false);
                stream_dict.Add("streamConnectionID", _session_id);
                stream_dict.Add("clientID", "com.zalsabex.Zalsabex");
            }

            stream_dict.Add("audioFormat", 1 << 18);
            stream_dict.Add("ct", 2L);                              // 1 == PCM, 2 == ALAC, 4 == AAC, maybe more
            stream_dict.Add("shk", _session_key);
            stream_dict.Add("spf", (long)FramesPerPacket);          // samples per frame
            stream_dict.Add("sr", 44100L);                          // samplerate (Hz)
            stream_dict.Add("type", 96L);                           // 96 == realtime, 103 == buffered

            // Audio switches to ChaChaPoly as soon as the request is built, before any reply
            // arrives. A null key or one of another length leaves the current type unchanged.
            if (_session_key != null && _session_key.Length == 32)
            {
                _encryption_type = AudioPacketEncryptionType.ChaChaPoly;
            }

            if ((_device.Features & AirPlayFeatureFlags.SupportsSetPeersExtended) != 0)
            {
                var connection_array = new NSDictionary();

                var rtp_connection = new NSDictionary();
                rtp_connection.Add("streamConnectionKeyUseStreamEncryptionKey", true);
                connection_array.Add("streamConnectionTypeRTP", rtp_connection);

                var rtcp_connection = new NSDictionary();
                rtcp_connection.Add("streamConnectionKeyPort", local_control_port);
                connection_array.Add("streamConnectionTypeRTCP", rtcp_connection);

                stream_dict.Add("streamConnections", connection_array);
            }
            else
            {
                stream_dict.Add("controlPort", local_control_port);
            }

            stream.Add(stream_dict);

            dict.Add("streams", stream);

            using (var buffer = new MemoryStream())
            {
                PropertyListParser.SaveAsBinary(dict, buffer);
                req.Data = buffer.ToArray();

                Log.WriteDebug("sending plist: {0}", dict.ToXmlPropertyList());
            }

            var tcs = new TaskCompletionSource<Base.Result>();

            Log.WriteTrace("sending SETUP #2 (stream)");

            _client.Request(req, async (Base.Result<RTSPResponse> result) =>
            {
                if (result.IsSuccess)
                {
                    if (result.Value.Status == 200 && result.Value.Headers.TryGetValue("Content-Type", out var h) && h == "application/x-apple-binary-plist")
                    {
                        LogXmlPlist(result);

                        var plist = (NSDictionary)PropertyListParser.Parse(result.Value.Data);

                        int? remote_control_port = null;
                        int? remote_data_port = null;

                        // Every entry of the streams array is scanned, and later values overwrite
                        // earlier ones. Example: a reply stream {dataPort: 7000} with no control
                        // port sets _server_port to 7000 and _control_port to the local control
                        // port, such as 6001.
                        foreach (var kv in plist)
                        {
                            if (kv.Key == "streams")
                            {
                                if (kv.Value is NSArray arr)
                                {
                                    foreach (var obj in arr)
                                    {
                                        if (obj is NSDictionary dict)
                                        {
                                            foreach (var kv2 in dict)
                                            {
                                                if (kv2.Value is NSNumber num)
                                                {
                                                    if (kv2.Key == "dataPort")
                                                    {
                                                        remote_data_port = num.ToInt();
                                                    }
                                                    if (kv2.Key == "controlPort")
                                                    {
                                                        remote_control_port = num.ToInt();
                                                    }
                                                }
                                                else if (kv2.Key == "streamConnections")
                                                {
                                                    if (kv2.Value is NSDictionary conn_dict)
                                                    {
                                                        foreach (var kv3 in conn_dict)
                                                        {
                                                            if (kv3.Key == "streamConnectionTypeRTP" && kv3.Value is NSDictionary rtp)
                                                            {
                                                                if (rtp.TryGetValue("streamConnectionKeyPort", out var rtp_nsobj))
                                                                {
                                                                    if (rtp_nsobj is NSNumber rtp_num)
                                                                    {
                                                                        remote_data_port = rtp_num.ToInt();
                                                                    }
                                                                }
                                                            }
                                                            if (kv3.Key == "streamConnectionTypeRTCP" && kv3.Value is NSDictionary rtcp)
                                                            {
                                                                if (rtcp.TryGetValue("streamConnectionKeyPort", out var rtcp_nsobj))
                                                                {
                                                                    if (rtcp_nsobj is NSNumber rtcp_num)
                                                                    {
                                                                        remote_control_port = rtcp_num.ToInt();
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        if (remote_data_port != null)
                        {
                            _server_port = remote_data_port.Value;
                            // When the reply names no control port, the local control port read
                            // before the request is used.
                            _control_port = remote_control_port.GetValueOrDefault(local_control_port);

                            tcs.SetResult(Base.Status.Success);
                        }
                        else if (result.Value.Status == 200)
                        {
                            Log.WriteWarning("SETUP failed: could not get both control and data port information from response");
                            tcs.SetResult(Base.Status.InvalidRemoteData);
                        }
                        else
                        {
                            Log.WriteWarning("SETUP failed: {0} {1}", result.Value.Status, result.Value.StatusText);
                            tcs.SetResult(Base.Status.InvalidRemoteData);
                        }
                    }
                    else
                    {
                        tcs.SetResult(_ConvertStatusAndLog(result, "SETUP"));
                    }
                }
                else
                {
                    tcs.SetResult(_ConvertStatusAndLog(result, "SETUP"));
                }
            });

            return tcs.Task;
        }

        /// <summary>
        /// Sends SETPEERS with a one-element binary-plist array holding this host's local address
        /// on the RTSP connection. A disposed or disconnected client gives NetworkError without
        /// sending.
        /// </summary>
        private Task<Base.Result> _SetPeersAsync()
        {
            var client_local_ep = _client.LocalEndPoint;

            // the local endpoint comes back null once the connection is gone
            if (_isdisposed || client_local_ep == null)
            {
                Log.WriteTrace("SETPEERS aborted: client disconnected before setup completed");
                return Task.FromResult<Base.Result>(Base.Status.NetworkError);
            }

            var req = CreateRequest("SETPEERS", "rtsp://" + _device.EndPoint.Address?.ToString() + "/" + _session_id);

            var peers = new NSArray();

            peers.Add(client_local_ep.Address.ToString());

            using (var buffer = new MemoryStream())
            {
                PropertyListParser.SaveAsBinary(peers, buffer);
                req.Data = buffer.ToArray();
            }

            req.Headers["Content-Type"] = "/peer-list-changed";

            Log.WriteDebug("sending plist: {0}", peers.ToXmlPropertyList());

            var tcs = new TaskCompletionSource<Base.Result>();

            _client.Request(req, (result) => tcs.SetResult(result));

            return tcs.Task;
        }

        #endregion

        #region AirPlay 1
        /// <summary>
        /// AirPlay 1 order: ANNOUNCE with the SDP, SETUP with the transport ports, then RECORD.
        /// Each step runs only if the previous one succeeded.
        /// </summary>
        private async Task<Base.Result> SetupAirPlay1()
        {
            var announce_res = await Announce();

            if (announce_res.IsFailure)
            {
                return announce_res;
            }

            var setup_res = await SetupAirPlay1Session();

            if (setup_res.IsFailure)
            {
                return setup_res;
            }

            var record_res = await Record();

            return record_res;
        }

        /// <summary>
        /// Sends the AirPlay 1 SETUP with the local control and timing ports in the Transport
        /// header, then reads the receiver's ports from the reply's Transport header. control_port,
        /// timing_port and server_port must all parse, but only the control and server ports are
        /// stored. Example: server_port=6000;control_port=6001;timing_port=6002 sets _server_port
        /// to 6000 and _control_port to 6001.
        /// </summary>
        private async Task<Base.Result> SetupAirPlay1Session()
        {
            // local ports are read leniently because a late continuation can
            // race a concurrent dispose that closes the sockets under it
            if (_isdisposed || !TryGetLocalPort(_control_insock, out var local_control_port) || !TryGetLocalPort(_timing_insock, out var local_timing_port))
            {
                Log.WriteTrace("SETUP aborted: client disconnected before setup completed");
                return Base.Status.NetworkError;
            }

            var req = CreateRequest("SETUP", "rtsp://" + _device.EndPoint.Address?.ToString() + "/" + _session_id);

            req.Headers["Transport"] = string.Format("RTP/AVP/UDP;unicast;interleaved=0-1;mode=record;control_port={0};timing_port={1}",
                local_control_port, local_timing_port);

            Log.WriteTrace("Sending SETUP");

            var tcs = new TaskCompletionSource<Base.Result>();

            _client.Request(req, result => {
                if (result.IsSuccess)
                {
                    if (result.Value.Status == 200 && result.Value.Headers.TryGetValue("Transport", out var transport))
                    {
                        var transport_parts = transport.Split(';');

                        int? control_port = null;
                        int? timing_port = null;
                        int? server_port = null;

                        foreach (var part in transport_parts)
                        {
                            // Segments without '=', such as unicast, are skipped; keys and values
                            // are trimmed.
                            var index = part.IndexOf('=');

                            if (index != -1)
                            {
                                var key = part.Substring(0, index).Trim();
                                var value = part.Substring(index + 1).Trim();


                                if (key == "control_port" && Base.Utils.TryParseInt(value, out var val))
                                {
                                    control_port = val;
                                }

                                if (key == "timing_port" && Base.Utils.TryParseInt(value, out val))
                                {
                                    timing_port = val;
                                }

                                if (key == "server_port" && Base.Utils.TryParseInt(value, out val))
                                {
                                    server_port = val;
                                }
                            }
                        }

                        if ((control_port != null) && (server_port != null) && (timing_port != null))
                        {
                            Log.WriteTrace("SETUP was successful");

                            _control_port = control_port.Value;
                            _server_port = server_port.Value;

                            tcs.SetResult(Base.Status.Success);
                        }
                        else
                        {
                            Log.WriteWarning("SETUP failed. Couldn't extract port information from Transport header '{0}'", transport);
                            tcs.SetResult(Base.Status.InvalidRemoteData);
                        }
                    }
                    else if (result.Value.Status == 200)
                    {
                        Log.WriteWarning("SETUP failed: missing Transport header");
                        tcs.SetResult(Base.Status.InvalidRemoteData);
                    }
                    else
                    {
                        tcs.SetResult(_ConvertStatusAndLog(result, "SETUP"));
                    }
                }
                else
                {
                    Log.WriteWarning("SETUP failed: {0}", result);
                    tcs.SetResult(result);
                }
            });

            return await tcs.Task;
        }

        /// <summary>
        /// Maps an RTSP reply to a status and logs it. Transport failures pass through and 200 is
        /// Success. 400 and 501 become InvalidProtocolVersion, which makes Setup switch protocol.
        /// 401 becomes NotLoggedIn. 403, 470 and 500 become Unauthorized and clear _pairing_ok, so
        /// the next Pair call pairs again. Any other code becomes UnexpectedError.
        /// </summary>
        private Base.Status _ConvertStatusAndLog(Base.Result<RTSPResponse> result, string request_name)
        {
            if (result.IsFailure)
            {
                Log.WriteWarning("{0} failed: {1}", request_name, result);
                return result.Status;
            }
            else if (result.Value.Status == 200)
            {
                Log.WriteTrace("{0} Succeeded", request_name);
                return Base.Status.Success;
            }
            else if (result.Value.Status == 400)
            {
                Log.WriteWarning("{0} failed: {1} {2}, trying airplay1 fallback for shairport-sync", request_name, result.Value.Status, result.Value.StatusText);
                return Base.Status.InvalidProtocolVersion;
            }
            else if (result.Value.Status == 401)
            {
                Log.WriteWarning("{0} failed: {1} {2}, attempting basic-auth fallback", request_name, result.Value.Status, result.Value.StatusText);
                return Base.Status.NotLoggedIn;
            }
            else if (result.Value.Status == 403)
            {
                Log.WriteWarning("{0} failed: {1} {2}, attempting pairing", request_name, result.Value.Status, result.Value.StatusText);
                _pairing_ok = false;
                return Base.Status.Unauthorized;
            }
            else if (result.Value.Status == 470)
            {
                Log.WriteWarning("{0} failed: {1} {2}, attempting pairing", request_name, result.Value.Status, result.Value.StatusText);
                _pairing_ok = false;
                return Base.Status.Unauthorized;
            }
            else if (result.Value.Status == 500)
            {
                Log.WriteWarning("{0} failed: {1} {2}, attempting pairing", request_name, result.Value.Status, result.Value.StatusText);
                _pairing_ok = false;
                return Base.Status.Unauthorized;
            }
            else if (result.Value.Status == 501)
            {
                Log.WriteWarning("{0} failed: {1} {2}, attempting fallback", request_name, result.Value.Status, result.Value.StatusText);
                return Base.Status.InvalidProtocolVersion;
            }
            else
            {
                Log.WriteWarning("{0} failed: {1} {2}", request_name, result.Value.Status, result.Value.StatusText);
                return Base.Status.UnexpectedError;
            }
        }
        #endregion

        public bool IsPrepared => _setup_ok;

        public bool IsRecording => _record_ok;

        /// <summary>
        /// Reports Success at once when already recording. Otherwise it may reconnect first, then
        /// pairs, optionally sends auth-setup, and runs Setup. On Unauthorized it pairs again and
        /// retries Setup once, then marks the session prepared and applies the stored volume. The
        /// first failure goes to cb_result and stops the sequence; being async void, it reports
        /// only through cb_result.
        /// </summary>
        public async void Prepare_44100_16_2(Base.ResultCallback cb_result)
        {
            if (_record_ok)
            {
                // nothing to do
                cb_result.Invoke(Base.Status.Success);
                return;
            }

            // Receivers that could skip pairing but did not initially fall
            // back to streaming unpaired when pairing fails
            var fallback_to_unpaired = FallsBackToUnpairedOnPairingFailure(_device) && RendersAirPlay1Audio(_device) && _last_pairing_type != "transient" && _last_pairing_type != "homekit";

            // The receiver may have closed the idle connection since discovery,
            // in which case the writes done by pairing fail. Reconnect up front instead.
            if (!_pairing_ok && _client.PeerClosed)
            {
                Log.WriteDebug("the receiver closed the idle connection, reconnecting before pairing");

                var reconnected = await Reconnect(options: false);

                if (reconnected.IsFailure)
                {
                    cb_result.Invoke(reconnected);
                    return;
                }
            }

            Base.Result result;

            // While the fallback is armed, a connection drop during Pair is recorded rather than
            // disposing the instance, so ReconnectUnpaired can still run. The finally block
            // disarms it on every path.
            _pairing_fallback_armed = fallback_to_unpaired;

            try
            {
                result = await Pair();

                // A disposed instance is not reconnected, and the pairing failure is reported
                // unchanged.
                if (result.IsFailure && fallback_to_unpaired && !_isdisposed)
                {
                    Log.WriteWarning("transient pairing failed ({0}), reconnecting unpaired", result);

                    result = await ReconnectUnpaired();
                }
            }
            finally
            {
                _pairing_fallback_armed = false;
            }

            if (result.IsFailure)
            {
                cb_result.Invoke(result);
                return;
            }

            if (Bits.Get("zalsabex.broker.transport.airplay_send_authsetup").GetBool(false) && _device.RequiresAuthSetup)
            {
                result = await AuthSetup();

                if (result.IsFailure)
                {
                    cb_result.Invoke(result);
                    return;
                }
            }

            result = await Setup();

            Log.WriteDebug("setup result: {0}", result);

            // When Unauthorized comes from a 403, 470 or 500 reply, _pairing_ok was cleared as
            // well, so this Pair call pairs again instead of returning at once.
            if (result.Status == Base.Status.Unauthorized)
            {
                Log.WriteDebug("got unauthorized response to setup, attempting pairing");
                result = await Pair();

                if (result.IsSuccess)
                {
                    result = await Setup();
                }
            }

            if (result.IsFailure)
            {
                cb_result.Invoke(result);
                return;
            }

            // Set as soon as Setup succeeds; a volume failure below still leaves it set.
            _setup_ok = true;

            // make sure we play at the correct volume
            var complete = new TaskCompletionSource<Base.Result>();

            // Sends the volume stored by SetVolume, which may have been set before recording
            // began.
            _SetVolume(_volume, result => complete.SetResult(result));

            result = await complete.Task;

            if (result.IsFailure)
            {
                cb_result.Invoke(result);
                return;
            }

            cb_result.Invoke(Base.Status.Success);
        }

        /// <summary>
        /// Encrypts len bytes of blob into output at output_offset according to _encryption_type.
        /// AES encrypts the whole 16-byte blocks with the static key and IV and copies a trailing
        /// partial block unencrypted. ChaChaPoly writes the ciphertext, a 16-byte tag straight
        /// after it, and the 8 random nonce bytes at the very end of output. Example: len 1000 at
        /// offset 12 in a 1036-byte array puts the tag at 1012-1027 and the nonce at 1028-1035.
        /// </summary>
        private void Encrypt(byte[] blob, int len, byte[] output, int output_offset, byte[] aad = null)
        {
            if (_encryption_type == AudioPacketEncryptionType.AES)
            {
                var aes = Aes.Create();

                aes.KeySize = 128;
                aes.BlockSize = 128;
                aes.Key = _aes_key;
                aes.IV = _iv;

                // Example: len 1000 gives 992 encrypted bytes and 8 bytes copied unchanged; only
                // the first len bytes of the stream go to output.
                var stripped = (len / 16) * 16;
                var leftover = (len % 16);

                using (var memory = new MemoryStream())
                {
                    using (var encryptor = new CryptoStream(memory, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        encryptor.Write(blob, 0, stripped);
                        encryptor.Flush();

                        if (leftover > 0)
                        {
                            memory.Write(blob, stripped, leftover);
                        }
                    }

                    Buffer.BlockCopy(memory.ToArray(), 0, output, output_offset, len);
                }
            }
            else if (_encryption_type == AudioPacketEncryptionType.ChaChaPoly)
            {
                var nonce = new byte[12];

                // last 8 bytes of the nonce are random and appended to the packet
                _rng.GetBytes(nonce, 4, 8);

                // A new cipher is built for each packet with the session key; the first four bytes
                // of the nonce stay zero.
                var encrypt = new ChaCha20Poly1305(_session_key);

                encrypt.Encrypt(nonce, blob.AsSpan(0, len), output.AsSpan(output_offset, len), output.AsSpan(output_offset + len, 16), aad);

                // The 8 random nonce bytes always go into the last 8 bytes of output, whatever
                // output_offset is.
                Buffer.BlockCopy(nonce, 4, output, output.Length - 8, 8);
            }
            else
            {
                Buffer.BlockCopy(blob, 0, output, 0, len);
            }
        }

        /// <summary>
        /// Sends the AirPlay 1 ANNOUNCE. Its SDP describes one ALAC RTP stream (payload type 96) at
        /// 44100 Hz with FramesPerPacket frames per packet, with this host's local address as
        /// origin and the receiver as connection address. A disposed or disconnected client yields
        /// NetworkError without sending.
        /// </summary>
        private Task<Base.Result> Announce()
        {
            var client_local_ep = _client.LocalEndPoint;

            // leniently read: the client can disconnect between setup and this
            // step, clearing the endpoint
            if (_isdisposed || client_local_ep == null)
            {
                Log.WriteTrace("ANNOUNCE aborted: client disconnected before setup completed");
                return Task.FromResult<Base.Result>(Base.Status.NetworkError);
            }

            var req = CreateRequest("ANNOUNCE", "rtsp://" + _device.EndPoint.Address?.ToString() + "/" + _session_id);

            req.Headers["Content-Type"] = "application/sdp";

            var sb = new StringBuilder();

            sb.AppendFormat("v=0\r\n");
            // Origin line: username, session id, session version and this host's local IPv4
            // address on the RTSP connection.
            sb.AppendFormat("o={0} {1} {2} IN IP4 {3}\r\n", _username, _session_id, _session_version, client_local_ep.Address);
            sb.AppendFormat("s={0}\r\n", _username);
            sb.AppendFormat("c=IN IP4 {0}\r\n", _device.EndPoint.Address);
            sb.AppendFormat("t=0 0\r\n");

            sb.AppendFormat("m=audio 0 RTP/AVP 96\r\n");
            sb.AppendFormat("a=rtpmap:96 AppleLossless\r\n");
			// The fmtp parameters are fixed except for the leading frames-per-packet value.
			sb.AppendFormat("a=fmtp:96 {0}\r\n", FramesPerPacket +" 0 16 40 10 14 2 255 0 0 44100");
            // 11025 samples are a quarter of a second at 44100 Hz.
            sb.AppendFormat("a=min-latency:11025\r\n");

            // These two attributes carry fixed base64 values and are added only when OPTIONS
            // selected AES.
            if (_encryption_type == AudioPacketEncryptionType.AES)
            {
                // AES encryption info
                sb.AppendFormat("a=rsaaeskey:VjVbxWcmYgbBbhwBNpMk4Y5ZLQtShT874FfqJNIHK84qBU6YTxAjzeOTmblMupFC7CAxGZZMtNHm8TWWYWyVusi6yfC2tGBw5KGUKVrSN6pN7BaNqXDr0jhFC3clmJJiuNq8jApQacYI9NxmOPLQHh71Xj1T1Vd6cUInj6eXR5oLf1JqnoGBpaTKsOSQjpuehVqKPqLv0D0UGOWAs5mEiL5nSFRmK3cjRfsW4boR/H2v7tSSTYeU3dm2dtitgFtmzUdEWg+ep6enBv+stk9afYFkC4hQ+RALWjGpx6sr1IHhepaw2etot0bYQX5a7CkwaZkqyQS5nh3tukcPrlElKo\r\n");
                sb.AppendFormat("a=aesiv:ePRBLI0XN5ArFaaz7ncNZw\r\n");
            }

            sb.AppendFormat("\r\n");

            req.StringData = sb.ToString();

            Log.WriteTrace("Sending ANNOUNCE");
            Log.WriteDebug("\n" + sb.ToString().Trim());

            var tcs = new TaskCompletionSource<Base.Result>();

            _client.Request(req, result => {
                tcs.SetResult(_ConvertStatusAndLog(result, "ANNOUNCE"));
            });

            return tcs.Task;
        }

        // frames come in as 2 (16-bit) channels by 44.1khz PCM
        public const int FramesPerPacket = 352;

        #region Write Audio Frame(s)

        /// <summary>
        /// Wall-clock time stamped into the last first-sync packet; periodic sync packets
        /// extrapolate from it.
        /// </summary>
        DateTime _first_sync_time;
        /// <summary>
        /// Frames sent since that first sync; it sets the extrapolated NTP time of periodic sync
        /// packets.
        /// </summary>
        long _frames_since_first_sync;

        /// <summary>
        /// Asks WriteFrames for a first sync packet, which also restarts the extrapolation base.
        /// </summary>
        public void SetFirstSync()
        {
            _first_sync = true;
        }

        /// <summary>
        /// Encodes one buffer of interleaved 16-bit stereo PCM (4 bytes per frame) into one RTP
        /// audio packet and sends it, with at most one sync packet. Under _lock it builds the
        /// packets, caches the audio packet for resends and advances the sequence number and RTP
        /// time. The sends happen after the lock is released. It throws ObjectDisposedException
        /// after Dispose, and send errors are only logged.
        /// </summary>
        public void WriteFrames(byte[] buf)
        {
            byte[] sync = null;
            byte[] audio = null;

            // Example: a 1408-byte buffer holds 352 frames and advances _rtp_time by 352.
            var count = buf.Length / 4;

            lock (_lock)
            {
                if (_isdisposed) throw new ObjectDisposedException("AirPlayClient");

                var now = DateTime.UtcNow;

                // send a sync packet
                if (_first_sync && ((_last_sync_packet == null) || (now - _last_sync_packet.Value).TotalSeconds > 1))
                {
                    // First sync packet: bytes 0-1 are 0x90 0xD4, bytes 4-7 hold the RTP time two
                    // seconds back, 8-15 the current wall clock as NTP, and 16-19 the next RTP
                    // time. Example: _rtp_time 1000000 puts 911800 in bytes 4-7.
                    sync = new byte[20];

                    sync[0] = (byte)(0x80 | (_first_sync ? 0x10 : 0x00));
                    sync[1] = 0xD4;
                    sync[2] = 0x00;
                    sync[3] = 0x07;

                    var current_time = _rtp_time - BufferLength;
                    var original_time = _rtp_time;

                    sync[4] = (byte)((current_time >> 24) & 0xFF);
                    sync[5] = (byte)((current_time >> 16) & 0xFF);
                    sync[6] = (byte)((current_time >> 8) & 0xFF);
                    sync[7] = (byte)((current_time >> 0) & 0xFF);

                    // This wall-clock stamp becomes the base for later sync packets, and the frame
                    // counter restarts from zero.
                    WriteNTPTime(sync, 8, _first_sync_time = DateTime.UtcNow);

                    _frames_since_first_sync = 0;

                    sync[16] = (byte)((original_time >> 24) & 0xFF);
                    sync[17] = (byte)((original_time >> 16) & 0xFF);
                    sync[18] = (byte)((original_time >> 8) & 0xFF);
                    sync[19] = (byte)((original_time >> 0) & 0xFF);

                    Log.WriteTrace("Sending first sync packet rtptime={0} synctime={1}", current_time, original_time);

                    _last_sync_packet = now;
                    _first_sync = false;
                }

                // The native encoder writes into _alacbuf; its return value is the encoded length
                // used below.
                var encoded_length = Native.applealac_encoder_encode(_alac_encoder, buf, buf.Length, _alacbuf);

                // ChaChaPoly needs 24 extra bytes after the payload: the 16-byte tag and the
                // 8-byte nonce tail.
                if (this._encryption_type == AudioPacketEncryptionType.ChaChaPoly)
                {
                    audio = new byte[encoded_length + 36];
                }
                else
                {
                    audio = new byte[encoded_length + 12];
                }

                // RTP header: version 2, payload type 96, marker bit on the first packet after
                // Record or Teardown, then sequence number, timestamp and SSRC, all big-endian.
                audio[0] = 0x80;
                audio[1] = (byte)(_marker ? (0x80 | 0x60) : 0x60);
                audio[2] = (byte)((_rtp_seq >> 8) & 0xFF);
                audio[3] = (byte)((_rtp_seq >> 0) & 0xFF);

                audio[4] = (byte)((_rtp_time >> 24) & 0xFF);
                audio[5] = (byte)((_rtp_time >> 16) & 0xFF);
                audio[6] = (byte)((_rtp_time >> 8) & 0xFF);
                audio[7] = (byte)((_rtp_time >> 0) & 0xFF);

                audio[8] = (byte)((_sync_source_identifier >> 24) & 0xff);
                audio[9] = (byte)((_sync_source_identifier >> 16) & 0xff);
                audio[10] = (byte)((_sync_source_identifier >> 8) & 0xff);
                audio[11] = (byte)((_sync_source_identifier >> 0) & 0xff);

                if (this._encryption_type != AudioPacketEncryptionType.None)
                {
                    // The timestamp and SSRC bytes are the additional authenticated data for
                    // ChaChaPoly; the AES branch of Encrypt does not use them.
                    var aad = new byte[8];
                    Buffer.BlockCopy(audio, 4, aad, 0, 8);

                    Encrypt(_alacbuf, encoded_length, audio, 12, aad);
                }
                else
                {
                    Buffer.BlockCopy(_alacbuf, 0, audio, 12, encoded_length);
                }

                // Nested lock on the dictionary. Once the queue passes 4000 entries the oldest is
                // evicted, so the queue stays at 4000 at most.
                lock (_retransmit)
                {
                    _retransmit[_rtp_seq] = audio;
                    _retransmit_seqs.Enqueue(_rtp_seq);

                    if (_retransmit_seqs.Count > 4000)
                    {
                        _retransmit.Remove(_retransmit_seqs.Dequeue());
                    }
                }

                // Counted after the packet is built, so the periodic timestamp below already
                // includes this packet.
                _frames_since_first_sync += FramesPerPacket;

                // send the periodic sync packet after audio so the receiver does not
                // get confused about the time
                if (!_first_sync && ((_last_sync_packet == null) || (now - _last_sync_packet.Value).TotalSeconds > 1))
                {
                    // Periodic sync packet: byte 0 is 0x80 because _first_sync is false here,
                    // bytes 4-7 subtract one more packet of frames, and the NTP time is the
                    // first-sync stamp plus frames sent divided by 44100. Example: 44352 frames
                    // since the first sync add 1.0057 s. A first sync built earlier in this call
                    // set _last_sync_packet to now, so this block cannot also fire.
                    sync = new byte[20];

                    sync[0] = (byte)(0x80 | (_first_sync ? 0x10 : 0x00));
                    sync[1] = 0xD4;
                    sync[2] = 0x00;
                    sync[3] = 0x07;

                    var current_time = _rtp_time - BufferLength - FramesPerPacket;
                    var original_time = _rtp_time;

                    sync[4] = (byte)((current_time >> 24) & 0xFF);
                    sync[5] = (byte)((current_time >> 16) & 0xFF);
                    sync[6] = (byte)((current_time >> 8) & 0xFF);
                    sync[7] = (byte)((current_time >> 0) & 0xFF);

                    WriteNTPTime(sync, 8, _first_sync_time + TimeSpan.FromSeconds(_frames_since_first_sync / 44100.0));

                    sync[16] = (byte)((original_time >> 24) & 0xFF);
                    sync[17] = (byte)((original_time >> 16) & 0xFF);
                    sync[18] = (byte)((original_time >> 8) & 0xFF);
                    sync[19] = (byte)((original_time >> 0) & 0xFF);

                    _last_sync_packet = now;
                }

                // Only the first packet of a stream carries the marker.
                _marker = false;

                // ushort arithmetic wraps 65535 to 0.
                _rtp_seq++;
                _rtp_time += (uint)count;
            }

            try
            {
                if (sync != null)
                {
                    // Sync packets leave from the control socket and go to the receiver's control
                    // port.
                    _control_insock.SendTo(sync, new IPEndPoint(_device.EndPoint.Address, _control_port));

                    Log.WriteDebug("Sent sync packet\n{0}", Eldelin.Utils.ToXxd(sync, 0, sync.Length));
                }
            }
            catch (Exception ex)
            {
                Log.WriteWarning("failed to send sync packet: {0}", ex.Message);
            }

            try
            {
                // _server_port is 0 until a SETUP reply has set it.
                _audio_outsock.SendTo(audio, new IPEndPoint(_device.EndPoint.Address, _server_port));
            }
            catch (Exception ex)
            {
                Log.WriteWarning("failed to send rtp audio packet: {0}", ex.Message);
            }
        }

        /// <summary>
        /// 16-byte IV for the AES branch of Encrypt.
        /// </summary>
        static readonly byte[] _iv = [
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
        ];

        /// <summary>
        /// 16-byte key for the AES branch of Encrypt.
        /// </summary>
        static readonly byte[] _aes_key = [
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
        ];

        const string _aes_base64 = "VjVbxWcmYgbBbhwBNpMk4Y5ZLQtShT874FfqJNIHK84qBU6YTxAjzeOTmblMupFC7CAxGZZMtNHm8TWWYWyVusi6yfC2tGBw5KGUKVrSN6pN7BaNqXDr0jhFC3clmJJiuNq8jApQacYI9NxmOPLQHh71Xj1T1Vd6cUInj6eXR5oLf1JqnoGBpaTKsOSQjpuehVqKPqLv0D0UGOWAs5mEiL5nSFRmK3cjRfsW4boR/H2v7tSSTYeU3dm2dtitgFtmzUdEWg+ep6enBv+stk9afYFkC4hQ+RALWjGpx6sr1IHhepaw2etot0bYQX5a7CkwaZkqyQS5nh3tukcPrlElKo";

        const string _iv_base64 = "ePRBLI0XN5ArFaaz7ncNZw";

        /// <summary>
        /// Starts a new RTP stream. Under _lock it picks a random starting sequence number and RTP
        /// time, resets the marker and sync state and empties the retransmit cache; it then sends
        /// RECORD with those values and Range npt=0-. Success sets _record_ok and reads
        /// Audio-Latency, defaulting to 0.
        /// </summary>
        private async Task<Base.Result> Record()
        {
            lock (_lock)
            {
                // Next(65536) yields 0 through 65535, the whole ushort range.
                _rtp_seq = (ushort)Eldelin.Utils.Random.Next(ushort.MaxValue + 1);
                _rtp_time = (uint)Eldelin.Utils.Random.Next();
                _last_sync_packet = null;
                _marker = true;
                _first_sync = true;

                _retransmit.Clear();
                _retransmit_seqs.Clear();
            }

            var req = CreateRequest("RECORD", "rtsp://" + _device.EndPoint.Address?.ToString() + "/" + _session_id);

            req.Headers["RTP-Info"] = string.Format("seq={0};rtptime={1}", _rtp_seq, _rtp_time);
            req.Headers["Range"] = "npt=0-";

            Log.WriteTrace("Sending RECORD");
            Log.WriteDebug("RTP-Info: seq={0};rtptime={1}", _rtp_seq, _rtp_time);
            Log.WriteDebug("Range: npt=0-");

            var tcs = new TaskCompletionSource<Base.Result>();

            _client.Request(req, result => {
                var status = _ConvertStatusAndLog(result, "RECORD");

                if (status == Base.Status.Success)
                {
                    _record_ok = true;

                    if (result.Value.Headers.TryGetValue("Audio-Latency", out var val))
                    {
                        _latency = (uint)Base.Utils.ParseInt(val);
                    }
                    else
                    {
                        _latency = 0;
                    }
                }

                tcs.SetResult(status);
            });

            return await tcs.Task;
        }

        /// <summary>
        /// Sends SETRATEANCHORTIME with rate 1, the next RTP time and fixed network-time values.
        /// Only a 200 reply is Success; other statuses become UnexpectedError.
        /// </summary>
        private Task<Base.Result> SetRateAnchorTime()
        {
            var req = CreateRequest("SETRATEANCHORTIME", "rtsp://" + _device.EndPoint.Address?.ToString() + "/" + _session_id);

            var dict = new NSDictionary();

            // hardcoded network time values
            dict.Add("rate", 1);
            dict.Add("rtpTime", _rtp_time);
            dict.Add("networkTimeTimelineID", 1484067370472112136L);
            dict.Add("networkTimeSecs", 1548L);
            dict.Add("networkTimeFrac", -1842648143213101056L);
            dict.Add("networkTimeFlags", 0L);

            using (var buffer = new MemoryStream())
            {
                PropertyListParser.SaveAsBinary(dict, buffer);
                req.Data = buffer.ToArray();
            }

            req.Headers["Content-Type"] = "application/x-apple-binary-plist";

            var tcs = new TaskCompletionSource<Base.Result>();

            _client.Request(req, (Base.Result<RTSPResponse> result) =>
            {
                if (result.IsFailure)
                {
                    tcs.SetResult(result);
                }
                else if (result.Value.Status != 200)
                {
                    tcs.SetResult(Base.Status.UnexpectedError);
                }
                else
                {
                    tcs.SetResult(Base.Status.Success);
                }
            });

            return tcs.Task;
        }

        #endregion

        /// <summary>
        /// When set, sent as DACP-ID on every later request.
        /// </summary>
        public string DACPId { get; set; } = null;

        /// <summary>
        /// When set, sent as Active-Remote on every later request.
        /// </summary>
        public string ActiveRemote { get; set; } = null;

        /// <summary>
        /// Common request builder. Every request gets Client-Instance and User-Agent, plus DACP-ID
        /// and Active-Remote when those are set. A request is marked Quiet unless debug logging is
        /// on or quiet is passed explicitly.
        /// </summary>
        RTSPRequest CreateRequest(string method, string path, bool? quiet = null)
        {
            var req = new RTSPRequest(method, path)
            {
                Quiet = quiet ?? !Log.IsDebugEnabled,
                Headers =
                {
                    ["Client-Instance"] = _client_id,
                },
            };

            if (DACPId != null)
            {
                req.Headers["DACP-ID"] = DACPId;
            }

            if (ActiveRemote != null)
            {
                req.Headers["Active-Remote"] = ActiveRemote;
            }

            req.Headers["User-Agent"] = _user_agent;

            return req;
        }
        /// <summary>
        /// Posts /pair-pin-start and reports success at once, without waiting for or checking the
        /// reply.
        /// </summary>
        void PairPinStart(Base.ResultCallback cb_result)
        {
            var req = CreateRequest("POST", "/pair-pin-start");

            _client.Request(req, _ => { });

            cb_result.Invoke(Base.Status.Success);
        }

        /// <summary>
        /// Three-step PIN pairing over binary plists. Step 1 sends method pin with the device id
        /// and gets the receiver's SRP public key and salt. Step 2 sends the local SRP public key
        /// and proof. Step 3 sends the 32-byte long-term public key, encrypted with AES-GCM under a
        /// key and IV derived from the SRP session key. Each step's converted status decides
        /// whether the next one runs, and a null password returns InvalidOperation before anything
        /// is sent.
        /// </summary>
        internal void PairSetupPin(Base.ResultCallback cb_result)
        {
            var req = CreateRequest("POST", "/pair-setup-pin");

            var dict = new Dictionary<string, object>();

            dict["method"] = "pin";
            dict["user"] = Encoding.ASCII.GetString(_client_device_id);

            var bplist = new BinaryPlist(dict).ToArray();

            if (_password == null)
            {
                cb_result.Invoke(Base.Status.InvalidOperation);
                return;
            }

            var password = Encoding.ASCII.GetBytes(_password);

            req.Data = bplist;
            req.Headers["Content-Type"] = "application/x-apple-binary-plist";

            Log.WriteTrace("Sending pair-setup-pin #1");

            _client.Request(req, (Base.Result<RTSPResponse> result1) =>
            {
                var status = _ConvertStatusAndLog(result1, "pair-setup-pin #1");
                if (status != Base.Status.Success)
                {
                    cb_result.Invoke(status);
                    return;
                }

                if (!BinaryPlist.TryParseBinary(result1.Value.Data, out var pl))
                {
                    Log.WriteWarning("pair-setup-pin #1 failed to parse: {0} {1}", result1.Value.Status, result1.Value.StatusText);
                    cb_result.Invoke(Base.Status.InvalidRemoteData);
                    return;
                }

                // _password is the SRP secret; pk and salt come from the step 1 reply.
                var SRPClient = SRP6ClientSession.CreateAirplay1(_client_device_id, password, pl["pk"], pl["salt"]);

                dict = new Dictionary<string, object>();
                dict["pk"] = SRPClient.ClientPK;
                dict["proof"] = SRPClient.ClientProof;

                bplist = new BinaryPlist(dict).ToArray();

                req = CreateRequest("POST", "/pair-setup-pin");

                req.Data = bplist;
                req.Headers["Content-Type"] = "application/x-apple-binary-plist";

                Log.WriteTrace("Sending pair-setup-pin #2");

                _client.Request(req, (Base.Result<RTSPResponse> result2) =>
                {
                    status = _ConvertStatusAndLog(result2, "pair-setup-pin #2");

                    if (status != Base.Status.Success)
                    {
                        cb_result.Invoke(status);
                        return;
                    }

                    if (!BinaryPlist.TryParseBinary(result2.Value.Data, out var pl2))
                    {
                        Log.WriteWarning("pair-setup-pin #2 failed to parse: {0} {1}", result2.Value.Status, result2.Value.StatusText);
                        cb_result.Invoke(Base.Status.InvalidRemoteData);
                        return;
                    }

                    // The key is the first 16 bytes of SHA-512 over the label "Pair-Setup-AES-Key"
                    // followed by the SRP session key; the IV is built the same way from the IV
                    // label.
                    var salt = Encoding.ASCII.GetBytes("Pair-Setup-AES-Key");

                    var salt_buffer = new byte[salt.Length + SRPClient.SessionKey.Length];
                    Buffer.BlockCopy(salt, 0, salt_buffer, 0, salt.Length);
                    Buffer.BlockCopy(SRPClient.SessionKey, 0, salt_buffer, salt.Length, SRPClient.SessionKey.Length);

                    var hash = SHA512.HashData(salt_buffer);

                    // we need the first 16 bytes of the sha512 hash
                    var key = new byte[16];
                    Buffer.BlockCopy(hash, 0, key, 0, 16);

                    salt = Encoding.ASCII.GetBytes("Pair-Setup-AES-IV");

                    salt_buffer = new byte[salt.Length + SRPClient.SessionKey.Length];
                    Buffer.BlockCopy(salt, 0, salt_buffer, 0, salt.Length);
                    Buffer.BlockCopy(SRPClient.SessionKey, 0, salt_buffer, salt.Length, SRPClient.SessionKey.Length);

                    hash = SHA512.HashData(salt_buffer);

                    // we need the first 16 bytes of the sha512 hash
                    var iv = new byte[16];
                    Buffer.BlockCopy(hash, 0, iv, 0, 16);

                    // The IV's last byte is incremented before use, wrapping 0xFF to 0x00.
                    iv[iv.Length - 1]++;

                    // AES-GCM with a 128-bit tag, applied to the first 32 bytes of the long-term
                    // public key.
                    var gcm = new GcmBlockCipher(new AesEngine());
                    var ap = new AeadParameters(new KeyParameter(key), 128, iv);

                    gcm.Init(true, ap);

                    var blob = new byte[32];
                    Buffer.BlockCopy(_pubkey, 0, blob, 0, 32);

                    var output = new byte[gcm.GetOutputSize(blob.Length)];
                    var l1 = gcm.ProcessBytes(blob, 0, blob.Length, output, 0);
                    gcm.DoFinal(output, l1);

                    // epk is the first 32 bytes of output; authTag is everything after the bytes
                    // ProcessBytes returned, and it ends with the tag.
                    var epk = new byte[32];
                    Buffer.BlockCopy(output, 0, epk, 0, 32);

                    var authTag = new byte[(output.Length - l1)];
                    Buffer.BlockCopy(output, l1, authTag, 0, authTag.Length);

                    dict = new Dictionary<string, object>();

                    dict["epk"] = epk;
                    dict["authTag"] = authTag;

                    bplist = new BinaryPlist(dict).ToArray();

                    req = CreateRequest("POST", "/pair-setup-pin");

                    req.Data = bplist;
                    req.Headers["Content-Type"] = "application/x-apple-binary-plist";

                    Log.WriteTrace("Sending pair-setup-pin #3");

                    _client.Request(req, (Base.Result<RTSPResponse> result3) =>
                    {
                        status = _ConvertStatusAndLog(result3, "pair-setup-pin #3");
                        cb_result.Invoke(status);
                    });
                });
            });
        }

        /// <summary>
        /// Legacy pair-verify with a fresh X25519 key pair. Message 1 is 0x01, three zero bytes,
        /// the ephemeral public key and the long-term public key. The reply must hold at least 96
        /// bytes: the receiver's ephemeral key and 64 encrypted bytes. Message 2 carries an Ed25519
        /// signature over both ephemeral keys, encrypted in AES counter mode with a key and IV
        /// derived from the shared secret.
        /// </summary>
        internal async Task<Base.Result> PairVerify()
        {
            var privkey = new byte[32];

            _rng.GetBytes(privkey);

            var pubkey = new byte[32];

            X25519.GeneratePublicKey(privkey, 0, pubkey, 0);

            var blob = new byte[4 + pubkey.Length + _pubkey.Length];

            blob[0] = 0x01;

            Buffer.BlockCopy(pubkey, 0, blob, 1 + 3, pubkey.Length);
            Buffer.BlockCopy(_pubkey, 0, blob, 1 + 3 + pubkey.Length, _pubkey.Length);

            var req = CreateRequest("POST", "/pair-verify");

            req.Data = blob;

            req.Headers["Content-Type"] = "application/octet-stream";

            var tcs = new TaskCompletionSource<Base.Result>();

            Log.WriteTrace("Sending pair-verify #1");

            _client.Request(req, result1 =>
            {
                var status1 = _ConvertStatusAndLog(result1, "pair-verify #1");

                if (status1 != Base.Status.Success)
                {
                    tcs.SetResult(status1);
                    return;
                }

                var remote_pubkey = new byte[32];

                var remote_encpubkey = new byte[64];

                // Example: a 95-byte body is rejected; a body of 96 bytes or more proceeds, and
                // extra bytes are ignored.
                if (result1.Value.Data == null || result1.Value.Data.Length < remote_pubkey.Length + remote_encpubkey.Length)
                {
                    Log.WriteWarning("pair-verify #1 returned 200 with a short body ({0} bytes, need {1})",
                        result1.Value.Data?.Length ?? 0, remote_pubkey.Length + remote_encpubkey.Length);
                    tcs.SetResult(Base.Status.InvalidRemoteData);
                    return;
                }

                Buffer.BlockCopy(result1.Value.Data, 0, remote_pubkey, 0, remote_pubkey.Length);
                Buffer.BlockCopy(result1.Value.Data, remote_pubkey.Length, remote_encpubkey, 0, remote_encpubkey.Length);

                var sharedsecret = new byte[32];

                // Shared secret from the ephemeral private key and the receiver's ephemeral public
                // key.
                X25519.ScalarMult(privkey, 0, remote_pubkey, 0, sharedsecret, 0);

                var salt = Encoding.ASCII.GetBytes("Pair-Verify-AES-Key");
                var salt_buffer = new byte[salt.Length + sharedsecret.Length];
                
                Buffer.BlockCopy(salt, 0, salt_buffer, 0, salt.Length);
                Buffer.BlockCopy(sharedsecret, 0, salt_buffer, salt.Length, sharedsecret.Length);

                var hash = SHA512.HashData(salt_buffer);

                // we need the first 16 bytes of the sha512 hash
                var key = new byte[16];
                Buffer.BlockCopy(hash, 0, key, 0, 16);

                salt = Encoding.ASCII.GetBytes("Pair-Verify-AES-IV");

                salt_buffer = new byte[salt.Length + sharedsecret.Length];
                Buffer.BlockCopy(salt, 0, salt_buffer, 0, salt.Length);
                Buffer.BlockCopy(sharedsecret, 0, salt_buffer, salt.Length, sharedsecret.Length);

                hash = SHA512.HashData(salt_buffer);

                // we need the first 16 bytes of the sha512 hash
                var iv = new byte[16];
                Buffer.BlockCopy(hash, 0, iv, 0, 16);

                // sign the concatenation of the pubkeys
                
                var sig = Ed25519.Sign(pubkey.Concat(remote_pubkey).ToArray(), _privkey);

                // concat signature and remote encrypted pubkey
                var payload = remote_encpubkey.Concat(sig).ToArray();

                // Counter-mode keystream built by hand: each pass encrypts the current counter
                // block into pkbuf, then increments the 16-byte counter big-endian with carry.
                // Example: a counter ending in 00 FF becomes one ending in 01 00.
                var aes = Aes.Create();
                aes.Key = key;

                var pkbuf = new byte[payload.Length];
                var iv2 = new byte[payload.Length];

                // yes, this ends up encrypting the nonce an extra time
                // at the end, but that does not appear to matter
                for (int i = 0; i < payload.Length; i += 16)
                {
                    aes.EncryptEcb(iv, pkbuf.AsSpan(i, 16), PaddingMode.None);

                    uint c = 1;

                    for (int j = 15; j >= 0; j--)
                    {
                        c += (byte)iv[j];

                        iv[j] = (byte)c;

                        // keep overflow from iv[j]
                        c >>= 8;
                    }
                }

                // payload is the receiver's 64 bytes plus the 64-byte signature, so 8 keystream
                // blocks are generated and XORed over both halves.
                for (int i = 0; i < payload.Length; i++)
                {
                    iv2[i] = (byte)(payload[i] ^ pkbuf[i]);
                }

                // Only the signature half is sent, after four zero bytes, for 68 bytes in all. It
                // is encrypted with keystream blocks 4 to 7, the blocks that follow the 64 bytes
                // of receiver data.
                var epk = new byte[sig.Length + 4];

                Buffer.BlockCopy(iv2, remote_encpubkey.Length, epk, 4, sig.Length);

                req = CreateRequest("POST", "/pair-verify");

                req.Data = epk;

                req.Headers["Content-Type"] = "application/octet-stream";

                Log.WriteTrace("Sending pair-verify #2");

                _client.Request(req, result2 =>
                {
                    var status2 = _ConvertStatusAndLog(result2, "pair-verify #2");
                    tcs.SetResult(status2);
                });
            });

            return await tcs.Task;
        }
        /// <summary>
        /// Chooses a pairing path. Already paired returns Success. With a password: a receiver last
        /// paired via homekit repeats HomeKit pairing and falls back to legacy only if it renders
        /// AirPlay 1 audio; a transient-pairing receiver tries HomeKit, then legacy; any other
        /// receiver tries legacy, with HomeKit or flag-controlled success as fallbacks. Without a
        /// password, transient-capable receivers use transient pairing and all others skip it.
        /// Either override flag at the end reports Success.
        /// </summary>
        internal async Task<Base.Result> Pair()
        {
            Log.WriteDebug("pairing start, airplay device features: {0:X}, _pairing_ok? {1}, _password != null? {2}, features & supports transientpairing: {3}", (ulong)_device.Features, _pairing_ok, _password != null, _device.Features & AirPlayFeatureFlags.SupportsTransientPairing);

            Base.Result result;

            if (_pairing_ok)
            {
                result = Base.Status.Success;
            }
            else if (_password != null)
            {
                // a receiver last paired via homekit is paired the same way again
                if (_last_pairing_type == "homekit" && Bits.Get("zalsabex.broker.transport.airplay.enable_homekit_pairing").GetBool(true))
                {
                    result = await PairHomekit();

                    if (result.Status == Base.Status.InvalidProtocolVersion && !RendersAirPlay1Audio(_device))
                    {
                        // no AirPlay 1 audio to fall back to
                        result = WithoutLegacyFallback(result);
                    }
                    else if (result.Status == Base.Status.InvalidProtocolVersion)
                    {
                        // fall back to legacy pairing
                        if (Bits.Get("zalsabex.broker.transport.airplay_fallback_to_full_legacy_pairing").GetBool(true))
                        {
                            result = await PairLegacy();
                        }
                        else
                        {
                            result = await PinConnect();
                        }
                    }
                }
                else if (PrefersHomekitPairing(_device))
                {
                    result = await PairHomekitThenLegacy();
                }
                else
                {
                    result = await PairLegacy();

                    if (result.Status == Base.Status.NotFound)
                    {
                        if (Bits.Get("zalsabex.broker.transport.airplay_skip_pinconnect_on_notfound").GetBool(false))
                        {
                            // If pinconnect pair-setup result is "notfound", don't bother with pin
                            // connect, just report success. This allows us to continue with the
                            // setup attempt that in some cases may be successful.
                            result = Base.Status.Success;
                        }
                        else if (Bits.Get("zalsabex.broker.transport.airplay_try_homekit_pairing_on_notfound").GetBool(true))
                        {
                            result = await PairHomekit();
                        }
                    }
                    else if (result.IsFailure)
                    {
                        if (Bits.Get("zalsabex.broker.transport.airplay_try_homekit_pairing_after_pinconnect").GetBool(true))
                        {
                            result = await PairHomekit();
                        }
                        else if (Bits.Get("zalsabex.broker.transport.airplay_ignore_pinconnect_failure").GetBool(false))
                        {
                            result = Base.Status.Success;
                        }
                    }
                }
            }
            else if ((_device.Features & AirPlayFeatureFlags.SupportsTransientPairing) != 0)
            {
                // use_transient_pairing_v2 selects PairTransientV2, in which a failed verify does
                // not stop pair-setup.
                result = Bits.Get("zalsabex.broker.transport.airplay.use_transient_pairing_v2").GetBool(false) ? await PairTransientV2() : await PairTransient();
            }
            else
            {
                result = Base.Status.Success;
            }

            // NOTE: Do not enable the following two options at the same time, they
            //       should be used mutually exclusive
            if (Bits.Get("zalsabex.broker.transport.airplay.ignore_pairing_failure").GetBool(false))
            {
                result = Base.Status.Success;
            }
            else if (Bits.Get("zalsabex.broker.transport.airplay.ignore_pairing_failure_for_mfi_devices").GetBool(false))
            {
                result = Base.Status.Success;
            }

            return result;
        }

        // receivers advertising transient pairing are paired via HomeKit first
        internal static bool PrefersHomekitPairing(AirPlayDeviceData device)
        {
            return (device.Features & AirPlayFeatureFlags.SupportsTransientPairing) != 0 && Bits.Get("zalsabex.broker.transport.airplay.enable_homekit_pairing").GetBool(true);
        }

        /// <summary>
        /// Example: a model starting with AudioAccessory at OS major 27 returns false; the same
        /// model at major 26, a null OSVersion, or a model with neither prefix returns true.
        /// </summary>
        internal static bool RendersAirPlay1Audio(AirPlayDeviceData device)
        {
            // Apple TV and HomePod firmware from major version 27 on no
            // longer renders AirPlay 1 audio; anything else is expected to
            return !IsAppleTVOrHomePod(device.Model) || device.OSVersion == null || device.OSVersion.Major < 27;
        }

        // Without AirPlay 1 audio there is nothing to fall back to, so an
        // invalid protocol version from HomeKit pairing is reported as
        // unauthorized
        private Base.Result WithoutLegacyFallback(Base.Result res)
        {
            Log.WriteWarning("homekit pairing failed ({0}); this receiver plays no AirPlay 1 audio, so it is not paired by legacy", res);

            return res.Status == Base.Status.InvalidProtocolVersion ? new Base.Result(Base.Status.Unauthorized) : res;
        }

        /// <summary>
        /// Ordinal prefix test on the advertised model string; a null model gives false.
        /// </summary>
        private static bool IsAppleTVOrHomePod(string model)
        {
            return model != null && (model.StartsWith("AppleTV", StringComparison.Ordinal) || model.StartsWith("AudioAccessory", StringComparison.Ordinal));
        }

        /// <summary>
        /// HomeKit first, legacy second, with up to two reconnects. A pair-verify with the stored
        /// keys runs first; if it dropped the connection, pair-setup runs on a fresh one. If
        /// HomeKit pair-setup fails on a receiver that renders AirPlay 1 audio, the connection is
        /// replaced again and legacy pairing runs. On a receiver that does not, the failure is
        /// mapped by WithoutLegacyFallback.
        /// </summary>
        private async Task<Base.Result> PairHomekitThenLegacy()
        {
            // the retries reconnect with the pairing fallback armed, so the
            // caller's arming is restored after each step
            var armed = _pairing_fallback_armed;

            // Stays Unauthorized when no stored key pair exists and the verify step is skipped.
            Base.Result res = new Base.Result(Base.Status.Unauthorized);

            // a connection drop during pair-verify is retried with
            // pair-setup on a fresh connection
            var proof_rejected = false;

            if (_pubkey != null && _privkey != null)
            {
                res = await WhileDropTolerated(() => PairVerifyHomeKit());

                // If this object was disposed during the attempt, nothing more is tried.
                if (_isdisposed)
                {
                    return res;
                }

                if (res.IsSuccess)
                {
                    OnPaired("homekit");
                    return res;
                }

                // Read right after the verify attempt, before the next WhileDropTolerated clears
                // it.
                proof_rejected = _dropped_during_pairing;
            }

            if (proof_rejected)
            {
                Log.WriteWarning("homekit pair-verify dropped the connection, retrying homekit pair-setup on a fresh one");

                // Armed during the reconnect, so a drop raised while the old client is replaced is
                // recorded instead of disposing this object. The previous arming is restored right
                // after.
                _pairing_fallback_armed = true;

                var recon = await Reconnect(options: false);

                _pairing_fallback_armed = armed;

                if (recon.IsFailure)
                {
                    return recon;
                }
            }

            // verify: false skips the stored-key verify already tried above; PairHomekit still
            // ends with a pair-verify after pair-setup.
            res = await WhileDropTolerated(() => PairHomekit(verify: false));

            if (res.IsSuccess || _isdisposed)
            {
                return res;
            }

            if (!RendersAirPlay1Audio(_device))
            {
                return WithoutLegacyFallback(res);
            }

            Log.WriteWarning("homekit pairing failed ({0}), falling back to legacy pairing on a fresh connection", res);

            _pairing_fallback_armed = true;

            var reconnected = await Reconnect(options: false);

            _pairing_fallback_armed = armed;

            if (reconnected.IsFailure)
            {
                return reconnected;
            }

            return await PairLegacy();
        }

        /// <summary>
        /// Runs one pairing step with drops tolerated: it clears the drop flag, arms the fallback,
        /// and restores the previous arming afterwards, even on an exception. The drop flag is left
        /// as the step set it, for the caller to read.
        /// </summary>
        private async Task<Base.Result> WhileDropTolerated(Func<Task<Base.Result>> pairing)
        {
            var armed = _pairing_fallback_armed;

            _dropped_during_pairing = false;
            _pairing_fallback_armed = true;

            try
            {
                return await pairing();
            }
            finally
            {
                _pairing_fallback_armed = armed;
            }
        }

        /// <summary>
        /// Legacy pairing: pair-verify with the stored keys when both exist. If that fails with
        /// Unauthorized, or no keys exist, PIN pairing follows. Other failures, such as
        /// NetworkError, are returned without trying the PIN.
        /// </summary>
        private async Task<Base.Result> PairLegacy()
        {
            Log.WriteDebug("starting legacy pairing");

            Base.Result res = new Base.Result(Base.Status.Unauthorized);

            if (_pubkey != null && _privkey != null)
            {
                res = await PairVerify();

                if (res.IsSuccess)
                {
                    OnPaired("legacy");
                    return res;
                }
            }

            if (res.Status == Base.Status.Unauthorized)
            {
                res = await PinConnect();
            }

            return res;
        }

        /// <summary>
        /// Transient pairing. An optional pair-verify with the long-term key (on by default) runs
        /// first: its failure ends the attempt unless return_after_pairverifytransient_failure is
        /// off, and its success ends the attempt only when the matching flag is on. Then pair-setup
        /// M1 and M3 run with the transient flag; success calls OnPaired("transient"), and
        /// PairSetup2 has already switched on RTSP encryption.
        /// </summary>
        internal async Task<Base.Result> PairTransient()
        {
            Log.WriteDebug("starting transient pairing");

            if (_pubkey != null && _privkey != null && Bits.Get("zalsabex.broker.transport.airplay.send_pairverify_for_transient_pairing").GetBool(true))
            {
                Base.Result verify_result = await PairVerifyTransient();

                if (verify_result.IsFailure && Bits.Get("zalsabex.broker.transport.airplay.return_after_pairverifytransient_failure").GetBool(true))
                {
                    return verify_result;
                }
                else if (verify_result.IsSuccess && Bits.Get("zalsabex.broker.transport.airplay.return_after_pairverifytransient_success").GetBool(false))
                {
                    return verify_result;
                }
            }

            var setup1_response = await PairSetup1();

            Log.WriteDebug("got response to first PairSetup request: {0}", setup1_response);

            if (setup1_response.IsFailure)
            {
                return setup1_response;
            }

            var setup2_response = await PairSetup2(setup1_response.Value);

            Log.WriteDebug("got response to second PairSetup request: {0}", setup2_response);

            if (setup2_response.IsFailure)
            {
                return setup2_response;
            }

            OnPaired("transient");

            return Base.Status.Success;
        }

        // Transient pairing variant that treats pair-verify as best effort
        // and always continues to pair-setup.
        internal async Task<Base.Result> PairTransientV2()
        {
            // Only the return_after_pairverifytransient_success flag can end this variant before
            // pair-setup.
            Log.WriteDebug("starting transient pairing (v2)");

            if (_pubkey != null && _privkey != null && Bits.Get("zalsabex.broker.transport.airplay.send_pairverify_for_transient_pairing").GetBool(true))
            {
                Base.Result verify_result = await PairVerifyTransient();

                if (verify_result.IsSuccess && Bits.Get("zalsabex.broker.transport.airplay.return_after_pairverifytransient_success").GetBool(false))
                {
                    return verify_result;
                }

                // best effort: pair-setup is what determines whether
                // playback fails or not
                Log.WriteDebug("pair-verify (transient) result: {0} (best-effort, continuing to pair-setup)", verify_result);
            }

            var setup1_response = await PairSetup1();

            Log.WriteDebug("got response to first PairSetup request: {0}", setup1_response);

            if (setup1_response.IsFailure)
            {
                return setup1_response;
            }

            var setup2_response = await PairSetup2(setup1_response.Value);

            Log.WriteDebug("got response to second PairSetup request: {0}", setup2_response);

            if (setup2_response.IsFailure)
            {
                return setup2_response;
            }

            OnPaired("transient");

            return Base.Status.Success;
        }

        // HomeKit pairing: an optional pair-verify with the stored keys, then
        // pair-setup (M1, M3, M5) and a final pair-verify.
        private async Task<Base.Result> PairHomekit(bool verify = true)
        {
            // With verify true and stored keys, a successful pair-verify returns at once, skipping
            // pair-setup and OnPaired. A dropped connection also returns early, so the caller can
            // retry on a fresh one. Pair-setup here uses HKP header value 3, no transient flag,
            // and _password as the SRP secret.
            Log.WriteDebug("starting homekit pairing");

            if (verify && _pubkey != null && _privkey != null)
            {
                var verified = await PairVerifyHomeKit();

                if (verified.IsSuccess)
                {
                    return verified;
                }

                if (_dropped_during_pairing)
                {
                    return verified;
                }
            }

            // M1 and M3 go without the transient flag, so PairSetup2 does not switch on RTSP
            // encryption.
            var setup1_response = await PairSetup1(false);

            Log.WriteDebug("got response to first PairSetup request: {0}", setup1_response);

            if (setup1_response.IsFailure)
            {
                return setup1_response;
            }

            var setup2_response = await PairSetup2(setup1_response.Value, false);

            Log.WriteDebug("got response to second PairSetup request: {0}", setup2_response);

            if (setup2_response.IsFailure)
            {
                return setup2_response;
            }

            var setup3_response = await PairSetup3();

            Log.WriteDebug("got response to third PairSetup request: {0}", setup3_response);

            if (setup3_response.IsFailure)
            {
                return setup3_response;
            }

            // finalise pairing using pair-verify
            var verify_response = await PairVerifyHomeKit();

            if (verify_response.IsFailure)
            {
                return verify_response;
            }

            OnPaired("homekit");

            return Base.Status.Success;
        }

        /// <summary>
        /// Sends pair-setup M1: State 1 and Method 0, plus Flags 0x10 when transient, with HKP
        /// header value 4 for transient and 3 otherwise. A failed status or an error TLV in the
        /// reply ends it; otherwise the whole response is returned for PairSetup2 to decode.
        /// </summary>
        private async Task<Base.Result<RTSPResponse>> PairSetup1(bool istransient = true)
        {
            var req = CreateRequest("POST", "/pair-setup");

            req.Headers["X-Apple-HKP"] = istransient ? "4" : "3";
            req.Headers["X-Apple-Client-Name"] = "Zalsabex";
            req.Headers["Content-Type"] = "application/octet-stream";

            var state = new TLV();
            state.AddValue(TLVType.State, [0x01]);
            state.AddValue(TLVType.Method, [0x00]);
            if (istransient)
            {
                state.AddValue(TLVType.Flags, [0x10]); // set transient
            }

            req.Data = state.Encode();

            Log.WriteTrace("Sending pair-setup #1");

            var tcs = new TaskCompletionSource<Base.Result<RTSPResponse>>();

            _client.Request(req, async (result) => {

                var status = _ConvertStatusAndLog(result, "pair-setup #1");

                if (status != Base.Status.Success)
                {
                    tcs.SetResult(status);
                }
                else
                {
                    var tlv = TLV.Decode(result.Value.Data);

                    foreach (var v in tlv)
                    {
                        Log.WriteDebug("key: {0}, val: {1}", v.Key, string.Join("", v.Value.Select(x => x.ToString("X2"))));
                    }

                    // a receiver may decline the pair attempt with an error TLV
                    if (TlvReportsError(tlv, out var error))
                    {
                        Log.WriteWarning("pair-setup #1 rejected by the receiver: Error {0:X2}", error);
                        tcs.SetResult(Base.Status.Unauthorized);
                    }
                    else
                    {
                        tcs.SetResult(result);
                    }
                }
            });

            return await tcs.Task;
        }

        /// <summary>
        /// Builds M3 from the M2 reply. The receiver's SRP public key and salt are required; SRP
        /// runs with user Pair-Setup and either a fixed transient PIN or _password, and the local
        /// SRP public key and proof are sent. It keeps the full SRP key in _shared_secret and its
        /// first 32 bytes in _session_key. An accepted transient reply switches RTSP to ChaChaPoly.
        /// Exceptions thrown while building the request return InvalidOperation.
        /// </summary>
        private async Task<Base.Result<RTSPResponse>> PairSetup2(RTSPResponse pair1_resp, bool istransient = true)
        {
            try
            {
                var tlv = TLV.Decode(pair1_resp.Data);

                foreach (var v in tlv)
                {
                    Log.WriteDebug("key: {0}, val: {1}", v.Key, string.Join("", v.Value.Select(x => x.ToString("X2"))));
                }

                // the response may carry an error instead of the public key and salt
                if (TlvReportsError(tlv, out var pair_error))
                {
                    Log.WriteWarning("pair-setup #1 response rejected by the receiver: Error {0:X2}", pair_error);
                    return Base.Status.Unauthorized;
                }

                if (!tlv.TryGetValue(TLVType.PublicKey, out var pubkey))
                {
                    Log.WriteDebug("PairSetup request 1 failed.  Couldn't find public key in response");
                    return Base.Status.InvalidRemoteData;
                }

                if (!tlv.TryGetValue(TLVType.Salt, out var salt))
                {
                    Log.WriteDebug("PairSetup request 1 failed.  Couldn't find salt in response");
                    return Base.Status.InvalidRemoteData;
                }

                // Transient pairing uses the fixed PIN; HomeKit pair-setup uses the stored
                // password.
                var password = istransient == true ? "3939" : _password;

                var SRPClient = SRP6ClientSession.CreateAirplay2(Encoding.ASCII.GetBytes("Pair-Setup"), Encoding.ASCII.GetBytes(password), pubkey, salt);

                // the session key is truncated below to 32 bytes
                _shared_secret = SRPClient.SessionKey;

                // Copies the first 32 bytes, so the SRP session key must be at least that long.
                _session_key = new byte[32];

                Buffer.BlockCopy(SRPClient.SessionKey, 0, _session_key, 0, _session_key.Length);

                RTSPRequest req = CreateRequest("POST", "/pair-setup");

                req.Headers["X-Apple-HKP"] = istransient == true ? "4" : "3";
                req.Headers["X-Apple-Client-Name"] = "Zalsabex";
                req.Headers["Content-Type"] = "application/octet-stream";

                var tlvout = new TLV();

                tlvout.AddValue(TLVType.State, [0x03]);
                tlvout.AddValue(TLVType.PublicKey, SRPClient.ClientPK);
                tlvout.AddValue(TLVType.Proof, SRPClient.ClientProof);

                req.Data = tlvout.Encode();
                Log.WriteTrace("Sending pair-setup #2");

                var tcs = new TaskCompletionSource<Base.Result<RTSPResponse>>();

                _client.Request(req, (Base.Result<RTSPResponse> result) =>
                {
                    var status = _ConvertStatusAndLog(result, "pair-setup #2");
                    if (status != Base.Status.Success)
                    {
                        tcs.SetResult(status);
                    }
                    else
                    {
                        var pl_response = TLV.Decode(result.Value.Data);

                        foreach (var v in pl_response)
                        {
                            Log.WriteDebug("key: {0}, val: {1}", v.Key, string.Join("", v.Value.Select(x => x.ToString("X2"))));
                        }

                        if (TlvReportsError(pl_response, out var pair_error))
                        {
                            Log.WriteWarning("pair-setup #2 rejected by the receiver: Error {0:X2}", pair_error);
                            tcs.SetResult(Base.Status.Unauthorized);
                        }
                        else
                        {
                            if (istransient)
                            {
                                Log.WriteDebug("enabling encrypted RTSP control channel (ChaChaPoly) after transient pair-setup; all subsequent RTSP requests are encrypted");
                                // Uses the full SRP key, not the 32-byte _session_key.
                                _client.InitEncryption(AudioPacketEncryptionType.ChaChaPoly, _shared_secret);
                            }

                            tcs.SetResult(result);
                        }                       
                    }
                });

                return await tcs.Task;
            }
            catch (Exception e)
            {
                Log.WriteDebug("exception responding to pair-setup message 2: {0}", e);
                return Base.Status.InvalidOperation;
            }
        }

        /// <summary>
        /// Pair-setup M5. It derives a 32-byte signing value and an encryption key from
        /// _shared_secret with HKDF-SHA512, signs value || pairing id || long-term public key with
        /// Ed25519, and sends Identifier, Signature and PublicKey as a TLV encrypted with
        /// ChaCha20-Poly1305. The reply must carry encrypted data and no error TLV; its content is
        /// not decrypted here.
        /// </summary>
        private async Task<Base.Result> PairSetup3()
        {
            try
            {
                var InfoFooter = Encoding.ASCII.GetBytes("Pair-Setup-Controller-Sign-Salt");
                var InfoFooter2 = Encoding.ASCII.GetBytes("Pair-Setup-Controller-Sign-Info");

                // HKDF.DeriveKey takes the salt label first and the info label second.
                var internalKey = HKDF.DeriveKey(HashAlgorithmName.SHA512, _shared_secret, 32, InfoFooter, InfoFooter2);

                var accessoryTLV = new TLV();

                accessoryTLV.AddValue(TLVType.Identifier, _homekit_pairing_id_bytes);
                accessoryTLV.AddValue(TLVType.Signature, Ed25519.Sign(CreateDeviceInfo(internalKey, _pubkey), _privkey));
                accessoryTLV.AddValue(TLVType.PublicKey, _pubkey);

                var accessoryInfo = accessoryTLV.Encode();

                var InfoFooter3 = Encoding.ASCII.GetBytes("Pair-Setup-Encrypt-Salt");
                var InfoFooter4 = Encoding.ASCII.GetBytes("Pair-Setup-Encrypt-Info");
                var encryptionKeyM = HKDF.DeriveKey(HashAlgorithmName.SHA512, _shared_secret, 32, InfoFooter3, InfoFooter4);

                var encryptedDataWithTag = new byte[accessoryInfo.Length + 16];

                // Nonce: four zero bytes followed by the 8 ASCII bytes PS-Msg05.
                byte[] nonceM = new byte[12];
                Buffer.BlockCopy(Encoding.ASCII.GetBytes("PS-Msg05"), 0, nonceM, 4, 8);

                var chacha = new ChaCha20Poly1305(encryptionKeyM);

                chacha.Encrypt(nonceM, accessoryInfo.AsSpan(0, accessoryInfo.Length), encryptedDataWithTag.AsSpan(0, accessoryInfo.Length), encryptedDataWithTag.AsSpan(accessoryInfo.Length, 16));

                var Req = CreateRequest("POST", "/pair-setup");

                Req.Headers["X-Apple-HKP"] = "3";
                Req.Headers["X-Apple-Client-Name"] = "Zalsabex";
                Req.Headers["Content-Type"] = "application/octet-stream";

                var tlv = new TLV();

                tlv.AddValue(TLVType.State, [0x05]);
                tlv.AddValue(TLVType.EncryptedDataWithTag, encryptedDataWithTag);

                Req.Data = tlv.Encode();

                Log.WriteTrace("Sending pair-setup #3");

                var Result = new TaskCompletionSource<Base.Result>();

                _client.Request(Req, (Base.Result<RTSPResponse> result) =>
                {
                    var status = _ConvertStatusAndLog(result, "pair-setup #3");
                    if (status != Base.Status.Success)
                    {
                        Result.SetResult(status);
                    }
                    else
                    {
                        var tlv = TLV.Decode(result.Value.Data);

                        foreach (var v in tlv)
                        {
                            Log.WriteDebug("key: {0}, val: {1}", v.Key, string.Join("", v.Value.Select(x => x.ToString("X2"))));
                        }

                        if (TlvReportsError(tlv, out var pair_error))
                        {
                            Log.WriteWarning("pair-setup #3 rejected by the receiver: Error {0:X2}", pair_error);
                            Result.SetResult(Base.Status.Unauthorized);
                        }
                        else if (!tlv.TryGetValue(TLVType.EncryptedDataWithTag, out var encryptedDataWithTag_returned))
                        {
                            Log.WriteDebug("pair-setup #3 failed.  Couldn't find encrypted data in response");
                            Result.SetResult(Base.Status.InvalidRemoteData);
                        }
                        else
                        {
                            Result.SetResult(result);
                        }
                    }
                });

                return await Result.Task;
            }
            catch (Exception e)
            {
                Log.WriteDebug("exception responding to pair-setup message 3: {0}", e);
                return Base.Status.InvalidOperation;
            }
        }

        /// <summary>
        /// Transient pair-verify M1 with the long-term public key, HKP header value 4 and PD header
        /// value 1. Only the reply status is checked.
        /// </summary>
        private async Task<Base.Result> PairVerifyTransient()
        {
            var verify_request = CreateRequest("POST", "/pair-verify");

            verify_request.Headers["X-Apple-HKP"] = "4";
            verify_request.Headers["X-Apple-PD"] = "1";
            verify_request.Headers["X-Apple-Client-Name"] = "Zalsabex";
            verify_request.Headers["Content-Type"] = "application/octet-stream";

            var state = new TLV();
            state.AddValue(TLVType.State, [0x01]);
            state.AddValue(TLVType.PublicKey, _pubkey);
            verify_request.Data = state.Encode();

            Log.WriteTrace("Sending pair-verify");

            var tcs = new TaskCompletionSource<Base.Result>();

            _client.Request(verify_request, async (Base.Result<RTSPResponse> result) => {

                var status = _ConvertStatusAndLog(result, "pair-verify");

                if (status != Base.Status.Success)
                {
                    tcs.SetResult(status);
                }
                else
                {
                    tcs.SetResult(result);
                }
            });

            return await tcs.Task;
        }
        /// <summary>
        /// HomeKit pair-verify with a fresh X25519 key. The M2 reply must hold the receiver's
        /// ephemeral key and encrypted data. The shared secret becomes _session_key, and the data,
        /// decrypted with an HKDF key and nonce PV-Msg02, must contain Identifier and Signature. M3
        /// sends the pairing id and an Ed25519 signature over the local ephemeral key, pairing id
        /// and remote key, encrypted with nonce PV-Msg03. An accepted M4 turns on ChaChaPoly RTSP
        /// encryption with _session_key.
        /// </summary>
        private async Task<Base.Result> PairVerifyHomeKit()
        {
            byte[] eph_privkey = new byte[32];
            _rng.GetBytes(eph_privkey);
            byte[] eph_pubkey = new byte[32];
            X25519.GeneratePublicKey(eph_privkey, 0, eph_pubkey, 0);

            var request = new TLV();
            request.AddValue(TLVType.State, [0x01]);
            request.AddValue(TLVType.PublicKey, eph_pubkey);

            var req = CreateRequest("POST", "/pair-verify");

            req.Headers["Content-Type"] = "application/octet-stream";
            req.Headers["X-Apple-HKP"] = "3";

            req.Data = request.Encode();

            var tcs = new TaskCompletionSource<Base.Result>();

            Log.WriteTrace("Sending pair-verify #1");

            _client.Request(req, (result1) =>
            {
                var status = _ConvertStatusAndLog(result1, "pair-verify #1");
                if (status != Base.Status.Success)
                {
                    tcs.SetResult(status);
                    return;
                }

                var response = TLV.Decode(result1.Value.Data);

                foreach (var v in response)
                {
                    Log.WriteDebug("key: {0}, val: {1}", v.Key, string.Join("", v.Value.Select(x => x.ToString("X2"))));
                }

                // some devices only return an error TLV at pair-verify #1,
                // check for it before reading the public key
                if (TlvReportsError(response, out var verify_error))
                {
                    Log.WriteWarning("homekit pair-verify #1 rejected by the receiver: Error {0:X2}", verify_error);
                    tcs.SetResult(Base.Status.Unauthorized);
                    return;
                }

                if (!response.TryGetValue(TLVType.PublicKey, out var remote_pubkey))
                {
                    Log.WriteDebug("PairVerify request 1 failed.  Couldn't find public key in response");
                    tcs.SetResult(Base.Status.InvalidRemoteData);
                    return;
                }

                if (!response.TryGetValue(TLVType.EncryptedDataWithTag, out var received_encdata))
                {
                    Log.WriteDebug("PairVerify request 1 failed.  Couldn't find encrypted data in response");
                    tcs.SetResult(Base.Status.InvalidRemoteData);
                    return;
                }

                var remote_eph_x = new byte[32];
                X25519.ScalarMult(eph_privkey, 0, remote_pubkey, 0, remote_eph_x, 0);

                // A fresh key is stored as a new array; an existing 32-byte array, such as the one
                // from PairSetup2, is overwritten in place.
                if (_session_key == null)
                {
                    _session_key = remote_eph_x;
                }
                else
                {
                    System.Buffer.BlockCopy(remote_eph_x, 0, _session_key, 0, 32);
                }

                var InfoFooter = Encoding.ASCII.GetBytes("Pair-Verify-Encrypt-Salt");
                var InfoFooter2 = Encoding.ASCII.GetBytes("Pair-Verify-Encrypt-Info");

                // HKDF-SHA512 over the shared secret, with the Pair-Verify-Encrypt salt and info
                // labels.
                var encryptionKey = HKDF.DeriveKey(HashAlgorithmName.SHA512, _session_key, 32, InfoFooter, InfoFooter2);

                byte[] nonce = new byte[12];
                Buffer.BlockCopy(Encoding.ASCII.GetBytes("PV-Msg02"), 0, nonce, 4, 8);

                // The last 16 bytes of the encrypted data are the Poly1305 tag.
                var chacha_decrypted = new byte[received_encdata.Length - 16];

                var chacha = new ChaCha20Poly1305(encryptionKey);

                chacha.Decrypt(nonce, received_encdata.AsSpan(0, received_encdata.Length - 16), received_encdata.AsSpan(received_encdata.Length - 16, 16), chacha_decrypted);

                var chacha_response = TLV.Decode(chacha_decrypted);

                if (!chacha_response.TryGetValue(TLVType.Identifier, out var received_identifier))
                {
                    Log.WriteDebug("PairVerify request 1 failed.  Couldn't find deviceid in response");
                    tcs.SetResult(Base.Status.InvalidRemoteData);
                    return;
                }

                if (!chacha_response.TryGetValue(TLVType.Signature, out var received_signature))
                {
                    Log.WriteDebug("PairVerify request 1 failed.  Couldn't find signature in response");
                    tcs.SetResult(Base.Status.InvalidRemoteData);
                    return;
                }

                var pubkeysignature = Ed25519.Sign(CreateDeviceInfo(eph_pubkey, remote_pubkey), _privkey);

                var pair_verify3_response = new TLV();

                pair_verify3_response.AddValue(TLVType.Identifier, _homekit_pairing_id_bytes);
                pair_verify3_response.AddValue(TLVType.Signature, pubkeysignature);

                var InfoFooter3 = Encoding.ASCII.GetBytes("Pair-Verify-Encrypt-Salt");
                var InfoFooter4 = Encoding.ASCII.GetBytes("Pair-Verify-Encrypt-Info");

                // Same labels as encryptionKey above, so this derives the same key.
                var encryptionKeyM3 = HKDF.DeriveKey(HashAlgorithmName.SHA512, _session_key, 32, InfoFooter3, InfoFooter4);

                byte[] nonceM = new byte[12];
                Buffer.BlockCopy(Encoding.ASCII.GetBytes("PV-Msg03"), 0, nonceM, 4, 8);

                var request3_encrypted = pair_verify3_response.Encode();

                var request3_encrypted_tag = new byte[request3_encrypted.Length + 16];

                var chacha2 = new ChaCha20Poly1305(encryptionKeyM3);

                chacha2.Encrypt(nonceM, request3_encrypted.AsSpan(0, request3_encrypted.Length), request3_encrypted_tag.AsSpan(0, request3_encrypted.Length), request3_encrypted_tag.AsSpan(request3_encrypted.Length, 16));

                var pair_verify3_request = new TLV();

                pair_verify3_request.AddValue(TLVType.State, [0x03]);
                pair_verify3_request.AddValue(TLVType.EncryptedDataWithTag, request3_encrypted_tag);

                req = CreateRequest("POST", "/pair-verify");

                req.Headers["X-Apple-HKP"] = "3";
                req.Headers["X-Apple-Client-Name"] = "Zalsabex";
                req.Headers["Content-Type"] = "application/octet-stream";

                req.Data = pair_verify3_request.Encode();

                Log.WriteTrace("Sending pair-verify #2");

                _client.Request(req, (Base.Result<RTSPResponse> result2) => {
                    var status2 = _ConvertStatusAndLog(result2, "pair-verify #2");

                    if (status2 != Base.Status.Success)
                    {
                        tcs.SetResult(status2);
                    }
                    else
                    {
                        var pair_verify4_response = TLV.Decode(result2.Value.Data);

                        foreach (var v in pair_verify4_response)
                        {
                            Log.WriteDebug("key: {0}, val: {1}", v.Key, string.Join("", v.Value.Select(x => x.ToString("X2"))));
                        }

                        // some devices answer pair-verify #2 with an error TLV
                        if (TlvReportsError(pair_verify4_response, out var verify_error))
                        {
                            Log.WriteWarning("homekit pair-verify #2 rejected by the receiver: Error {0:X2}", verify_error);
                            tcs.SetResult(Base.Status.Unauthorized);
                        }
                        else
                        {
                            Log.WriteDebug("enabling encrypted RTSP control channel (ChaChaPoly) after homekit pair-verify; all subsequent RTSP requests are encrypted");
                            // From here on the RTSP client encrypts requests with the X25519
                            // secret; stream SETUP later sends the same key as shk.
                            _client.InitEncryption(AudioPacketEncryptionType.ChaChaPoly, _session_key);

                            tcs.SetResult(result2);
                        }
                    }
                });
            });

            return await tcs.Task;
        }

        // whether a TLV response carries a non-zero error code
        internal static bool TlvReportsError(Dictionary<TLVType, byte[]> response, out byte code)
        {
            // Examples: no Error entry or an empty value gives false with code 0; Error [0x02]
            // gives true with code 2; Error [0x00] gives false.
            code = 0;
            if (response == null || !response.TryGetValue(TLVType.Error, out var err) || err == null || err.Length == 0)
            {
                return false;
            }

            code = err[0];
            return code != 0;
        }

        /// <summary>
        /// Concatenates device_x, the pairing id bytes and pubkey. Example: two 32-byte keys around
        /// a 32-character generated id give 96 bytes; with the 16-character legacy id the result is
        /// 80 bytes.
        /// </summary>
        internal byte[] CreateDeviceInfo(byte[] device_x, byte[] pubkey)
        {
            var device_id = _homekit_pairing_id_bytes;

            byte[] buffer = new byte[(device_x.Length + device_id.Length + pubkey.Length)];

            System.Buffer.BlockCopy(device_x, 0, buffer, 0, device_x.Length);
            System.Buffer.BlockCopy(device_id, 0, buffer, device_x.Length, device_id.Length);
            System.Buffer.BlockCopy(pubkey, 0, buffer, (device_x.Length + device_id.Length), pubkey.Length);

            Log.WriteDebug("device_info: \n{0}", Eldelin.Utils.ToXxd(buffer));

            return buffer;
        }

        /// <summary>
        /// Sends GET /info with a binary-plist qualifier of txtAirPlay, logs the reply and returns
        /// the raw result.
        /// </summary>
        private Task<Base.Result> Info()
        {
            Log.WriteInfo("REQUESTING INFO");

            RTSPRequest req = CreateRequest("GET", "/info");

            req.Headers["Content-Type"] = "application/x-apple-binary-plist";

            var qualifier_array = new NSDictionary();

            var array_element_string = new NSArray(1);

            array_element_string.Add("txtAirPlay");

            qualifier_array.Add("qualifier", array_element_string);

            using (var buffer = new MemoryStream())
            {
                PropertyListParser.SaveAsBinary(qualifier_array, buffer);
                req.Data = buffer.ToArray();
            }

            var tcs = new TaskCompletionSource<Base.Result>();

            _client.Request(req, (result) => {
                Log.WriteDebug("got response to info request: {0}", result);

                LogXmlPlist(result);

                tcs.SetResult(result);
            });

            return tcs.Task;
        }

        /// <summary>
        /// Posts an empty /feedback request and reports the converted status.
        /// </summary>
        public void Feedback(Base.ResultCallback cb_result)
        {
            Log.WriteDebug("Sending /feedback request");

            RTSPRequest req = CreateRequest("POST", "/feedback");

            _client.Request(req, (Base.Result<RTSPResponse> result) => {

                Log.WriteDebug("got response to feedback request: {0}", result);
                
                LogXmlPlist(result);

                var status = _ConvertStatusAndLog(result, "feedback");

                cb_result.Invoke(status);
            });
        }

        /// <summary>
        /// Sends OPTIONS * with a fixed challenge header and, once computed, the digest header. A
        /// challenge answer in the reply switches audio to AES, and a Public header gives the
        /// method list. A first 401 with WWW-Authenticate and a known password computes a digest
        /// from the realm and nonce and resends once; a repeated 401, or a 401 without a password,
        /// gives Unauthorized.
        /// </summary>
        private void Options(Base.ResultCallback<IList<string>> cb_result)
        {
            Log.WriteInfo("REQUESTING OPTIONS *");

            RTSPRequest req = CreateRequest("OPTIONS", "*");

            if (_auth_header != null)
            {
                req.Headers["Authorization"] = _auth_header;
            }

            // Fixed challenge value; only whether the reply answers it is used.
            req.Headers["Apple-Challenge"] = "09KF45soMYmvj6dpsUGiIg";

            _client.Request(req, (Base.Result<RTSPResponse> result) => {

                var status = _ConvertStatusAndLog(result, "OPTIONS");

                if (result.IsSuccess)
                {
                    if (result.Value.Headers.ContainsKey("Apple-Response"))
                    {
                        // the receiver answered the challenge: use AES audio encryption
                        _encryption_type = AudioPacketEncryptionType.AES;
                    }

                    if (result.Value.Headers.TryGetValue("Public", out var public_by_header))
                    {
                        // Example: a Public header of "ANNOUNCE, SETUP, RECORD" becomes the list
                        // ANNOUNCE, SETUP, RECORD.
                        var array = public_by_header.Replace(",", "").Split(_space, StringSplitOptions.RemoveEmptyEntries);
                        cb_result.Invoke(new Base.Result<IList<string>>(array));
                    }
                    else if (result.Value.Status == 401)
                    {
                        // With _auth_header already set, no further retry is made, so the
                        // recursion stops after one digest attempt.
                        if (_auth_header != null || _password == null)
                        {
                            cb_result.Invoke(Base.Status.Unauthorized);
                        }
                        else if (result.Value.Headers.TryGetValue("WWW-Authenticate", out var authreq))
                        {
                            // the receiver issues a 401 digest challenge with a realm and a
                            // nonce; the only valid username is "iTunes"
                            string realm = null;
                            var realm_search = new Regex("realm=\"([^\"]+)\"");
                            var realm_match = realm_search.Match(authreq);

                            if (realm_match.Success)
                            {
                                realm = realm_match.Groups[1].Value;
                            }

                            string nonce = null;
                            var nonce_search = new Regex("nonce=\"([^\"]+)\"");
                            var nonce_match = nonce_search.Match(authreq);

                            if (nonce_match.Success)
                            {
                                nonce = nonce_match.Groups[1].Value;
                            }

                            string username = "iTunes";
                            string method = "OPTIONS";  // as we are using this with options do not alter this
                            string uri = "*";
                            // A realm or nonce that the header lacks stays null and formats as
                            // empty text in the digest.
                            var digest_response = ComputeHttpDigest(realm, username, this._password, method, uri, nonce);

                            _auth_header = string.Format("Digest username=\"{0}\", realm=\"{1}\", nonce=\"{2}\", uri=\"{3}\", response=\"{4}\"", username, realm, nonce, uri, digest_response);

                            // The recursive call sends a new OPTIONS that carries the
                            // Authorization header.
                            Options(cb_result);
                        }
                        else
                        {
                            cb_result.Invoke(status);
                        }
                    }
                    else
                    {
                        cb_result.Invoke(status);
                    }
                }
                else
                {
                    cb_result.Invoke(status);
                }
            });
        }

        /// <summary>
        /// Lowercase hex MD5 of the ASCII bytes, the form the digest computation needs.
        /// </summary>
        string MD5(string s)
        {
            return Convert.ToHexString(System.Security.Cryptography.MD5.HashData(Encoding.ASCII.GetBytes(s))).ToLowerInvariant();
        }

        /// <summary>
        /// Digest without qop: MD5(HA1:nonce:HA2), where HA1 = MD5(user:realm:password) and HA2 =
        /// MD5(method:uri).
        /// </summary>
        string ComputeHttpDigest(string realm, string username, string password, string method, string uri, string nonce)
        {

            var ha1 = MD5(string.Format("{0}:{1}:{2}", username, realm, password));
            var ha2 = MD5(string.Format("{0}:{1}", method, uri));
            return MD5(string.Format("{0}:{1}:{2}", ha1, nonce, ha2));
        }

        /// <summary>
        /// Decodes and logs a 200 binary-plist body; does nothing unless debug logging is on.
        /// </summary>
        private void LogXmlPlist(Base.Result<RTSPResponse> result)
        {
            if (!Log.IsDebugEnabled) return;

            if (result.IsSuccess && result.Value.Status == 200 && result.Value.Headers.TryGetValue("Content-Type", out var h) && h == "application/x-apple-binary-plist")
            {
                var msg = (NSDictionary)PropertyListParser.Parse(result.Value.Data);

                Log.WriteDebug("got plist: {0}", msg.ToXmlPropertyList());
            }
        }
        /// <summary>
        /// Only the first call does any work, under _lock. It closes the RTSP client, sockets and
        /// event connection, each in its own try so one failure does not skip the rest, and frees
        /// the native encoder once. It does not raise Disconnected; OnDisconnected raises it after
        /// calling Dispose.
        /// </summary>
        public void Dispose()
        {
            lock (_lock)
            {
                if (_isdisposed)
                {
                    return;
                }
                _isdisposed = true;

                try { _client.Dispose(); } catch {}
                try { _timing_insock.Close(); } catch {}
                try { _control_insock.Close(); } catch {}
                try { _audio_outsock.Close(); } catch {}
                try { _event_client?.Close(); } catch {}

                if (_alac_encoder != IntPtr.Zero)
                {
                    try { Native.applealac_encoder_delete(_alac_encoder); } catch { }
                }

                _alac_encoder = IntPtr.Zero;
            }
        }

        /// <summary>
        /// P/Invoke bindings to the native ALAC encoder library using cdecl calls. A handle from
        /// applealac_encoder_new is released with applealac_encoder_delete.
        /// </summary>
        private static class Native
        {
            // AppleALAC encoder

            [DllImport("applealac", CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr applealac_encoder_new(
                int frames_per_packet,
                int samplerate,
                int bitspersample,
                int channels
                );

            [DllImport("applealac", CallingConvention = CallingConvention.Cdecl)]
            public static extern void applealac_encoder_delete(IntPtr encoder);

            /// <summary>
            /// Encodes pcm_size bytes of PCM into alac_data; WriteFrames uses the return value as
            /// the encoded length.
            /// </summary>
            [DllImport("applealac", CallingConvention = CallingConvention.Cdecl)]
            public static extern int applealac_encoder_encode(
                IntPtr encoder,
                byte[] pcm_data,
                int pcm_size,
                byte[] alac_data
                );
        }
    }
}
