/*
 * Streams 44.1 kHz 16-bit stereo PCM to an AirPlay receiver as ALAC-encoded RTP over UDP,
 * controlled through an RTSP connection held in _client. Connect opens RTSP, pairs when the device
 * demands it and checks OPTIONS. Prepare_44100_16_2 then pairs if still needed and runs either the
 * version-1 setup (ANNOUNCE, SETUP, RECORD) or the version-2 setup (plist SETUP session, RECORD,
 * SETUP stream, FLUSH), and finally applies the stored volume. Pairing uses a legacy PIN scheme, a
 * transient scheme or a full TLV/SRP scheme, and the keys it leaves in _session_key and
 * _shared_secret also decide how audio packets are encrypted. Two local UDP sockets answer timing
 * requests and resend packets from a history that WriteFrames fills, and _lock guards the session
 * state that these socket callbacks share with the sending path.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using Eldelin.Audio.Mdns;
using Base;
using System.Threading.Tasks;
using Uri = System.Uri;
using System.IO;
using System.Linq;
using Claunia.PropertyList;
using Chaos.NaCl;
using NaCl.Core;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Text;
using ChaCha20Poly1305 = NaCl.Core.ChaCha20Poly1305;

namespace Eldelin.Audio.AirPlay
{
    public partial class AirPlayClientV2 : IAirPlayClient, IDisposable
    {
        #region INSTANCE PROPERTIES/FIELDS

        /// <summary>
        /// Discovery record for the receiver. Its EndPoint address is the destination of every
        /// session URL and of all sync, audio and retransmitted packets, and its feature and status
        /// flags steer the choice of pairing and protocol.
        /// </summary>
        private readonly AirPlayDeviceData _device;
        private bool _isdisposed;
        private string _username = "AirTunes";
        private string _user_agent = "iTunes/12.6 (Macintosh; OS X 10.12.4)";

        /// <summary>
        /// Each UDP socket has its own receive buffer. Reusing it is safe because each receive loop
        /// re-arms only after the previous datagram has been processed, so no second read can
        /// overwrite a buffer that is still being parsed.
        /// </summary>
        private byte[] _timing_recv_buf = new byte[4096];
        private byte[] _control_recv_buf = new byte[4096];
        private byte[] _event_recv_buf = new byte[4096];

        /// <summary>
        /// Set from UtcNow ticks in NewSession. It is the last path segment of every session RTSP
        /// URL, the session id in the SDP origin line and the streamConnectionID of the version-2
        /// stream SETUP.
        /// </summary>
        private long _session_id;
        private string _session_version;

        /// <summary>
        /// RTSP connection to the receiver. NewSession disposes it and replaces it, and every
        /// request in this class goes through it.
        /// </summary>
        private RTSPClientV2 _client;

        /// <summary>
        /// NewSession replaces these sockets. The receive loops compare their socket against these
        /// fields, so they stop once their socket has been replaced.
        /// </summary>
        private Socket _timing_insock;
        private Socket _control_insock;
        private TcpClient _event_client;
        private Socket _audio_outsock;

        /// <summary>
        /// Ports on the receiver side, learned from SETUP replies. _server_port receives audio and
        /// retransmitted packets, and _control_port receives sync packets. NewSession resets all
        /// four to zero.
        /// </summary>
        private int _control_port;
        private int _timing_port;
        private int _event_port;
        private int _server_port;
        /// <summary>
        /// _connect_ok lets _Connect return early, and _record_ok gates the SET_PARAMETER helpers
        /// and Prepare. _pairing_ok lets Pair return at once; it is cleared when a request is
        /// rejected with 403, 470 or 500.
        /// </summary>
        private bool _connect_ok;
        private bool _setup_ok;
        private bool _record_ok;
        private bool _pairing_ok;

        /// <summary>
        /// Selects which of the two setup sequences runs. The constructor sets it, OnPaired updates
        /// it after pairing, and Setup's fallbacks can flip it.
        /// </summary>
        private bool _use_airplay2;
        private string _last_pairing_type;

        /// <summary>
        /// Last requested volume in decibels. It is kept even while not recording, and
        /// Prepare_44100_16_2 sends it once setup completes.
        /// </summary>
        private double _volume;

        /// <summary>
        /// When true, the next audio packet carries the RTP marker bit. Record and Teardown set it
        /// and WriteFrames clears it after one packet, so only the first packet of a stream is
        /// marked.
        /// </summary>
        private bool _marker;
        private bool _first_sync; // first sync packet must be 0x90 every track
        /// <summary>
        /// Sequence number and RTP timestamp of the next audio packet. Record seeds both with
        /// random values, and WriteFrames advances them by one and by the frame count. Both wrap
        /// silently as unsigned values.
        /// </summary>
        private ushort _rtp_seq;
        private uint _rtp_time;
        /// <summary>
        /// Audio-Latency value from the RECORD reply, or zero when the reply has no such header.
        /// </summary>
        private uint _latency;
        /// <summary>
        /// Time the last sync packet was built. WriteFrames builds a new one only after more than
        /// one second has passed, and a null value forces one on the next call.
        /// </summary>
        private DateTime? _last_sync_packet;

        /// <summary>
        /// Guards the session state shared by the caller's thread, the socket callbacks,
        /// OnDisconnected and NewSession. WriteFrames sends on the sockets after releasing it.
        /// </summary>
        private readonly object _lock = new object();

        private Logger Log = new Logger("airplay/clientV2", "airplaydebug", "zalsabex.broker.transport.airplay_debug", (IEnumerable<string>)null, (IEnumerable<string>)null, (IEnumerable<string>)null, false);

        /// <summary>
        /// Sync packets give a playback RTP time this many frames behind the current one, and the
        /// metadata requests use the same 88200-frame offset for their RTP-Info time.
        /// </summary>
        private const int BufferLength = 88200 /*2 sec*/;
        /// <summary>
        /// Handle of the native ALAC encoder, created once in the constructor and used by every
        /// WriteFrames call.
        /// </summary>
        private IntPtr _alac_encoder;

        /// <summary>
        /// Sent audio packets keyed by RTP sequence number, plus a FIFO of those keys, so that only
        /// the newest 4000 packets are kept for retransmit requests.
        /// </summary>
        private Queue<int> _retransmit_seqs = new Queue<int>();
        private Dictionary<int, byte[]> _retransmit = new Dictionary<int, byte[]>();

        /// <summary>
        /// Static, so every client in the process sends the same Client-Instance header value.
        /// </summary>
        private static string _client_id = Guid.NewGuid().ToString("n");
        /// <summary>
        /// RTP synchronisation source, written into bytes 8 to 11 of every audio packet.
        /// </summary>
        private int _sync_source_identifier;
        /// <summary>
        /// Output buffer for the ALAC encoder, reused by every WriteFrames call while _lock is
        /// held.
        /// </summary>
        private byte[] _alacbuf = new byte[4096];

        #endregion


        #region INSTANCE CONSTRUCTORS

        private string _password;
        /// <summary>
        /// Digest Authorization header built after a 401 reply to OPTIONS. Once it is set, a
        /// further 401 is reported as Unauthorized instead of being retried.
        /// </summary>
        private string _auth_header;
        /// <summary>
        /// How packets are encrypted. Options sets AES when the reply carries Apple-Response, and
        /// SetupAirPlay2Stream sets ChaChaPoly when a 32-byte session key exists. Announce and
        /// WriteFrames read it.
        /// </summary>
        private AudioPacketEncryptionType _encryption_type;

        /// <summary>
        /// Static AES key and IV shared by all instances. The AES path of Encrypt uses them
        /// unchanged for every packet.
        /// </summary>
        private static readonly byte[] _iv = new byte[16];
        private static readonly byte[] _aes_key = new byte[16];
        /// <summary>
        /// Long-term Ed25519 key pair passed in by the caller. PairSetupPin generates a pair when
        /// either half is null, and the pair-verify and pair-setup paths sign with _privkey.
        /// </summary>
        private byte[] _pubkey;
        private byte[] _privkey;
        /// <summary>
        /// Client identifier. It is sent as the user in PIN pairing and as the Identifier TLV, and
        /// it is embedded in every signed device-info blob.
        /// </summary>
        private byte[] _client_device_id = Encoding.ASCII.GetBytes("I1Y67NO1F5VPGFAV");
        /// <summary>
        /// _shared_secret holds the whole SRP session key from PairSetup2, and _session_key starts
        /// as its first 32 bytes. PairVerifyHomeKit later overwrites _session_key with an X25519
        /// result; that key is sent to the receiver as shk and is used for ChaCha20-Poly1305 audio
        /// encryption.
        /// </summary>
        private byte[] _shared_secret;
        private byte[] _session_key;
        private RandomNumberGenerator _rng = RandomNumberGenerator.Create();

        /// <summary>
        /// Announce writes these as the rsaaeskey and aesiv SDP attributes when AES encryption is
        /// active.
        /// </summary>
        const string _aes_base64 = "AES_KEY_PLACEHOLDER";
        const string _iv_base64 = "AES_IV_PLACEHOLDER";

        /// <summary>
        /// Builds a client for one discovered device. It stores the credentials and the last
        /// pairing scheme, creates the ALAC encoder, decides whether pairing is still needed and
        /// which protocol to try first, and then opens the first session.
        /// </summary>
        public AirPlayClientV2(MdnsDiscovery discovery, AirPlayDeviceData device, string password, byte[] pubkey, byte[] privkey, string last_pairing_type)
        {
            // The SSRC stays the same for every session of this instance, because NewSession does
            // not change it.
            _sync_source_identifier = Utils.Random.Next();

            _device = device;

            _password = password;
            _pubkey = pubkey;
            _privkey = privkey;
            _last_pairing_type = last_pairing_type;

            // Every log line from this client is prefixed with the device address.
            Log = Log.WithPrefix(_device.Address.ToString());

            // The encoder is created for FramesPerPacket frames of 44.1 kHz, 16-bit, 2-channel
            // PCM, the only layout WriteFrames feeds it.
            _alac_encoder = Native.applealac_encoder_new(FramesPerPacket, 44100, 16, 2);

            // Pairing is treated as done unless the device needs a password or may require
            // pairing. Each later check can set it back to true because later checks win: a device
            // set up for access control, or a device with SupportsMFIAuth when the skip flag is
            // on, counts as paired.
            _pairing_ok = true;
            if (_device.RequiresPassword || (_device.Features & AirPlayFeatureFlags.MaybeRequiresPairing) != 0)
                _pairing_ok = false;
            if ((_device.StatusFlags & AirPlayStatusFlags.DeviceWasSetupForHKAccessControl) != 0)
                _pairing_ok = true;
            if (Bits.Get("zalsabex.broker.transport.airplay.skip_pairing_for_mfi_devices").GetBool(false) && (_device.Features & AirPlayFeatureFlags.SupportsMFIAuth) != 0)
                _pairing_ok = true;

            // Protocol choice in priority order: a device reporting ProtocolVersion 1 or higher
            // with a GroupId, then a device set up for access control, then a previous transient
            // or homekit pairing, and otherwise the default flag. Example: a device with
            // ProtocolVersion 1, no GroupId and a last pairing of "legacy" falls through to the
            // flag.
            if (_device.ProtocolVersion >= 1m && _device.GroupId != null)
            {
                // the device reports support for AirPlay2, we should not attempt airplay1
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
                // With no device hint and no earlier pairing, the configuration default decides,
                // and it is off unless set.
                _use_airplay2 = Bits.Get("zalsabex.broker.transport.airplay.default_to_airplay2").GetBool(false);
            }

            // The force flags are checked after all choices based on the device. When both are on,
            // force_airplay1_first wins because it is checked last.
            if (Bits.Get("zalsabex.broker.transport.airplay.force_airplay2_first").GetBool(false))
                _use_airplay2 = true;
            if (Bits.Get("zalsabex.broker.transport.airplay.force_airplay1_first").GetBool(false))
                _use_airplay2 = false;

            // Creates the sockets and the RTSP client; Connect and every request depend on _client
            // existing.
            NewSession();
        }

        /// <summary>
        /// Handler for the RTSP client's Disconnected event. Disposal runs under _lock so that it
        /// cannot interleave with WriteFrames or NewSession. A call that finds the client already
        /// disposed returns without raising the event, and the event is raised outside the lock.
        /// </summary>
        private void OnDisconnected()
        {
            lock (_lock)
            {
                if (_isdisposed)
                    return;
                Dispose();
            }
            Disconnected?.Invoke(this);
        }

        public event Action<IAirPlayClient> Disconnected;

        /// <summary>
        /// Records a successful pairing, so later Pair calls return at once, and steers the
        /// protocol. Legacy pairing selects the version-1 path, transient or homekit pairing
        /// selects version 2, and any other type string leaves _use_airplay2 unchanged.
        /// </summary>
        private void OnPaired(string type)
        {
            _last_pairing_type = type;
            _pairing_ok = true;
            if (type == "legacy")
                _use_airplay2 = false;
            else if (type == "transient" || type == "homekit")
                _use_airplay2 = true;
            Paired?.Invoke(type);
        }

        public event Action<string> Paired;

        /// <summary>
        /// Disposes any previous RTSP client and closes the old sockets, then builds fresh ones and
        /// clears the ports and handshake flags. Each receive loop is armed right after its bind,
        /// and the loops on the old sockets stop because they compare against the fields being
        /// replaced here.
        /// </summary>
        private void NewSession()
        {
            lock (_lock)
            {
                // The old sockets are closed before new ones are bound, so the fixed ports below
                // can be bound again.
                _client?.Dispose();

                _timing_insock?.Close();
                _control_insock?.Close();
                _event_client?.Close();
                _audio_outsock?.Close();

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
                    // The fixed port is tried first; if it is taken, the OS assigns a free one.
                    // SETUP requests read the port actually bound from LocalEndPoint, so either
                    // outcome works.
                    _timing_insock.Bind(new IPEndPoint(IPAddress.Any, 6002));
                }
                catch
                {
                    _timing_insock.Bind(new IPEndPoint(IPAddress.Any, 0));
                }
                // The loop starts at once, so timing requests are answered as soon as SETUP has
                // advertised this port.
                _TimingBeginRecv(_timing_insock);

                _audio_outsock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                // Audio and retransmitted packets leave from this ephemeral port; nothing is ever
                // read from this socket.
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

                // The RTSP client starts at the advertised endpoint, and Connect may redirect it
                // before connecting.
                _client = new RTSPClientV2(_device.EndPoint);
                // A dropped RTSP connection disposes this whole client through OnDisconnected.
                _client.Disconnected += (d) => this.OnDisconnected();

                // Each session gets a new id, so session URLs from an earlier session no longer
                // match.
                _session_id = DateTime.UtcNow.Ticks;
                _session_version = "0";
            }
        }

        /// <summary>
        /// Only asks the RTSP client to disconnect; the sockets and the rest of the state are left
        /// alone here.
        /// </summary>
        public void Disconnect()
        {
            _client?.Disconnect();
        }

        #endregion


        #region INSTANCE ROUTINES

        /// <summary>
        /// Arms one asynchronous receive on the control socket. The callback processes the datagram
        /// and re-arms in finally, which forms a loop that ends once the socket is no longer
        /// _control_insock or has been disposed; ObjectDisposedException is swallowed. Errors while
        /// processing are logged and do not stop the loop.
        /// </summary>
        private void _ControlBeginRecv(Socket sock)
        {
            if (_control_insock != sock) return;

            {
                EndPoint ep = new IPEndPoint(0, 0);

                sock.BeginReceiveFrom(_control_recv_buf, 0, _control_recv_buf.Length, SocketFlags.None, ref ep, (ar) =>
                {
                    // Checked again in the callback because NewSession may have replaced the
                    // socket while this receive was pending.
                    if (_control_insock != sock) return;
                    try
                    {

                        int bytesread = 0;
                        EndPoint ep2 = new IPEndPoint(0, 0);
                        try
                        {
                            // EndReceiveFrom also fills ep2 with the sender, which is passed along
                            // for logging.
                            bytesread = sock.EndReceiveFrom(ar, ref ep2);

                            this.ev_control_process((IPEndPoint)ep2, _control_recv_buf, bytesread);
                        }
                        catch (ObjectDisposedException) { }
                        catch (Exception ex)
                        {
                            Log.WriteWarning("in _ControlBeginRecv async cb: " + ex.Message);
                        }
                        finally
                        {
                            // Re-arming in finally keeps the loop alive after a bad packet. On a
                            // closed socket the new BeginReceiveFrom throws
                            // ObjectDisposedException, which the outer catch swallows, ending the
                            // loop.
                            this._ControlBeginRecv(sock);
                        }
                    }
                    catch (ObjectDisposedException) { }
                    catch (Exception x)
                    {
                        Log.WriteWarning("in _ControlBeginRecv: " + x.Message);
                    }

                }, this);
            }
        }

        /// <summary>
        /// Runs the same receive loop as _ControlBeginRecv, but for timing requests. The arrival
        /// time is taken before the identity check and before parsing, so the receive timestamp in
        /// the reply is as close to arrival as this loop can make it.
        /// </summary>
        private void _TimingBeginRecv(Socket sock)
        {
            if (_timing_insock != sock) return;
            {
                EndPoint ep = new IPEndPoint(0, 0);

                sock.BeginReceiveFrom(_timing_recv_buf, 0, _timing_recv_buf.Length, SocketFlags.None, ref ep, (ar) =>
                {
                    DateTime now = DateTime.UtcNow;
                    if (_timing_insock != sock) return;
                    try
                    {
                        int bytesread = 0;
                        EndPoint ep2 = new IPEndPoint(0, 0);
                        try
                        {
                            // The sender's endpoint is passed on, so the timing reply goes back to
                            // exactly that address and port.
                            bytesread = sock.EndReceiveFrom(ar, ref ep2);

                            this.ev_timing_process((IPEndPoint)ep2, _timing_recv_buf, bytesread, now);
                        }
                        catch (ObjectDisposedException) { }
                        catch (Exception ex)
                        {
                            Log.WriteWarning("in _TimingBeginRecv async cb: " + ex.Message);
                        }
                        finally
                        {
                            this._TimingBeginRecv(sock);
                        }
                    }
                    catch (ObjectDisposedException) { }
                    catch (Exception x)
                    {
                        Log.WriteWarning("in _TimingBeginRecv: " + x.Message);
                    }

                }, this);
            }
        }

        /// <summary>
        /// Reads the version-2 event TCP connection and only logs what arrives. The loop ends when
        /// _event_client is replaced or cleared (Teardown sets it to null), when the peer closes
        /// the connection, or when Connected turns false. Read exceptions are logged, and the loop
        /// reads again while the connection is still up.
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
                            int bytesread = await stream.ReadAsync(_event_recv_buf);

                            // A zero-byte read means the peer closed the connection; returning
                            // lets the using block dispose the stream.
                            if (bytesread == 0)
                                return;

                            Log.WriteDebug("GOT EVENT PACKET, {0} bytes: {1}", bytesread, Utils.ToXxd(_event_recv_buf, 0, bytesread));
                        }
                        catch (SocketException)
                        {
                            Log.WriteDebug("event socket closed");
                        }
                        catch (IOException)
                        {
                            Log.WriteDebug("event socket closed");
                        }
                        catch (Exception x)
                        {
                            Log.WriteWarning("in _EventBeginRecv: {0}", x);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteException("Attempting to connect to event port", e);
            }

        }

        /// <summary>
        /// Answers an NTP-style timing request to its sender. Only 32-byte packets that start with
        /// 0x80 0xd2 are accepted. The reply keeps the first 8 bytes, changes the type byte to
        /// 0xd3, moves the request's transmit time (offset 24) into the reference slot (offset 8),
        /// and fills the receive slot (16) and transmit slot (24) with local time.
        /// </summary>
        private void ev_timing_process(IPEndPoint ep, byte[] buf, int bytesread, DateTime recv_time)
        {
            Log.WriteDebug("GOT TIMING PACKET FROM " + ep + "\n" + Utils.ToXxd(buf, 0, bytesread).Trim());

            // Any other datagram on the timing port, including one that is shorter or longer, is
            // dropped without a reply.
            if (bytesread != 32 || buf[0] != 0x80 || buf[1] != 0xd2)
            {
                Log.WriteWarning("ignoring invalid timing packet");
                return;
            }

            var wbuf = new byte[32];

            Buffer.BlockCopy(buf, 0, wbuf, 0, 8);

            wbuf[1] = 0xd3;
            Buffer.BlockCopy(buf, 24, wbuf, 8, 8); // original transmit ts becomes reference ts

            IPEndPoint ep2 = ep;
            WriteNTPTime(wbuf, 16, recv_time); // copy local time into received timestamp
            WriteNTPTime(wbuf, 24, DateTime.UtcNow); // copy local time into transmitted timestamp

            // send timing resposne
            try
            {
                // The reply goes out from the timing socket itself, so its source port is the port
                // that SETUP advertised.
                _timing_insock.SendTo(wbuf, ep2);

                Log.WriteDebug("responded to timing packet: " + ep2 + "\n" + Utils.ToXxd(wbuf, 0, 32));
            }
            catch (Exception ex)
            {
                Log.WriteWarning("failed to send rtp timing packet: {0} ({1})", ex.Message, ep2);
            }

        }

        /// <summary>
        /// Writes a 64-bit big-endian NTP timestamp: whole seconds since the NTP epoch in the high
        /// 32 bits and the sub-second part, scaled to 0 through uint.MaxValue, in the low 32 bits.
        /// Example: a time exactly half a second past a whole second gives 0.5 × 4294967295,
        /// truncated to 2147483647, written as 7F FF FF FF. The seconds value is cast to uint and
        /// therefore wraps.
        /// </summary>
        private void WriteNTPTime(byte[] buf, int off, DateTime now)
        {
            // convert DateTime to 8 byte big endian ntp timestamp
            var ntp_epoch_base = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // first 32bits represent the whole seconds elapsed since the epoch base
            long sec_ts = (uint)(now - ntp_epoch_base).TotalSeconds;
            // second 32bits are a fraction of a second, mapped to the full 32bit range.
            ulong frac_ts = (ulong)((((now - ntp_epoch_base).Ticks % TimeSpan.TicksPerSecond) / (double)TimeSpan.TicksPerSecond) * uint.MaxValue);

            buf[off + 0] = (byte)((sec_ts >> 24) & 0xFF);
            buf[off + 1] = (byte)((sec_ts >> 16) & 0xFF);
            buf[off + 2] = (byte)((sec_ts >> 8) & 0xFF);
            buf[off + 3] = (byte)(sec_ts & 0xFF);
            buf[off + 4] = (byte)((frac_ts >> 24) & 0xFF);
            buf[off + 5] = (byte)((frac_ts >> 16) & 0xFF);
            buf[off + 6] = (byte)((frac_ts >> 8) & 0xFF);
            buf[off + 7] = (byte)(frac_ts & 0xFF);
        }

        /// <summary>
        /// Handles control-channel requests. Only retransmit requests (second byte 0xd5, at least 8
        /// bytes) are acted on; other packets are just logged. Bytes 4–5 give the first missing
        /// sequence number and bytes 6–7 the count, both big-endian; for example 00 64 00 03 asks
        /// for sequences 100, 101 and 102. Each stored packet is resent byte for byte, so it keeps
        /// its original sequence number, timestamp and encryption.
        /// </summary>
        private void ev_control_process(IPEndPoint ep, byte[] buf, int bytesread)
        {
            Log.WriteDebug("GOT CONTROL PACKET (bytes=" + bytesread + ") FROM " + ep + "\n" + Utils.ToXxd(buf, 0, bytesread).Trim());

            if (bytesread >= 8 && buf[1] == 0xd5)
            {
                // retransmit request
                int seqno = (buf[4] << 8) | (buf[5]);
                int num_packets = (buf[6] << 8) | (buf[7]);

                Log.WriteTrace("server lost {0} packets starting at seq {1}", num_packets, seqno);
                for (int i = seqno; i < seqno + num_packets; ++i)
                {
                    byte[] packet = null;
                    // The lookup runs under _lock because WriteFrames adds and evicts entries
                    // while holding it.
                    lock (_lock)
                    {
                        _retransmit.TryGetValue(i, out packet);
                    }
                    // if we don't have this packet, just skip it, hopefully it won't be asked for again
                    if (packet != null)
                    {
                        try
                        {
                            // Retransmitted packets go to the device's current audio port, the
                            // same destination as new packets.
                            var ep2 = new IPEndPoint(_device.EndPoint.Address, _server_port);
                            _audio_outsock.SendTo(packet, ep2);
                            Log.WriteTrace("resent packet to " + ep2 + " with seq " + i);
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

        #endregion

        #region IDisposable interface

        /// <summary>
        /// Public entry point: opens the RTSP connection, pairs if required, validates OPTIONS and
        /// reports through cb_result. With the fallback flag on (the default), it first points the
        /// client at the advertised Address and Port. If that attempt fails and a different mDNS
        /// responder address is known, it retries once at that address before reporting. If the
        /// endpoint switch itself fails, it connects to whatever endpoint the client already has.
        /// </summary>
        public void Connect(ResultCallback cb_result)
        {
            var quick_resolve = Bits.Get("zalsabex.broker.transport.airplay_enable_mdnsresponderaddress_fallback").GetBool(true);
            if (quick_resolve && _client.ChangeEndpoint(new IPEndPoint(_device.Address, _device.Port)).IsSuccess)
            {
                _Connect(connect_result =>
                {
                    if (connect_result.IsFailure && _device.MdnsResponderAddress != null && _device.MdnsResponderAddress != _device.Address)
                    {
                        if (_client.ChangeEndpoint(new IPEndPoint(_device.MdnsResponderAddress, _device.Port)).IsSuccess)
                        {
                            _Connect(cb_result);
                            return;
                        }
                    }
                    cb_result(connect_result);
                });
            }
            else
            {
                _Connect(cb_result);
            }
        }

        /// <summary>
        /// Reports success at once if OPTIONS has already passed. Otherwise it connects, pairs
        /// first when the device demands one-time pairing or a password, and then runs OPTIONS; an
        /// Unauthorized OPTIONS leads to one pairing attempt and one more OPTIONS. Results are
        /// posted back to the calling context, except for the already-connected shortcut, which
        /// calls back synchronously. If the client has been disposed by the time the connection
        /// completes, cb_result is never called.
        /// </summary>
        private void _Connect(ResultCallback cb_result)
        {
            // Captured before any await, so every later result can be posted back to the caller's
            // context.
            var cx = CallingThread.Current;

            if (_connect_ok)
            {
                cb_result(Status.Success);
                return;
            }

            Log.WriteTrace("Connecting to airplay server");

            _client.Connect(async (connect_result) =>
            {
                if (!_isdisposed)
                {
                    if (connect_result.IsSuccess)
                    {
                        // Pairing runs before OPTIONS for these devices, and a pairing failure is
                        // reported without trying OPTIONS.
                        if (_device.RequiresOneTimePairing || _device.RequiresPassword)
                        {
                            // We must pair with the device to get it to accept our password
                            var res = await Pair();
                            if (res.IsFailure)
                            {
                                cx.Post(() => cb_result(res));
                                return;
                            }
                        }

                        GetOptions(async opts_result =>
                        {
                            // Only an Unauthorized result leads to pairing; one more OPTIONS
                            // follows, and its result is final.
                            if (opts_result.Status == Status.Unauthorized)
                            {
                                var pair_res = await Pair();
                                if (pair_res.IsFailure)
                                {
                                    cx.Post(() => cb_result(pair_res));
                                    return;
                                }

                                GetOptions(opts_result2 =>
                                {
                                    cx.Post(() => cb_result(opts_result2));
                                });
                            }
                            else
                            {
                                cx.Post(() => cb_result(opts_result));
                            }
                        });
                    }
                    else
                    {
                        Log.WriteWarning("Failed to connect: {0}", connect_result);
                        cx.Post(() => cb_result(connect_result));
                    }
                }
            });
        }

        /// <summary>
        /// POSTs the fixed body as given to /auth-setup. The task carries only the status of the
        /// request result; the reply's RTSP status code and body are not inspected.
        /// </summary>
        private Task<Result> AuthSetup()
        {
            var req = CreateRequest("POST", "/auth-setup");

            req.Data = new byte[] { 1, 89, 2, 237, 233, 13, 78, 242, 189, 76, 182, 138, 99, 48, 3, 130, 7, 169, 77, 189, 80, 216, 170, 70, 91, 93, 140, 1, 42, 12, 126, 29, 78 };
            req.Headers["Content-Type"] = "application/octet-stream";

            var tcs = new TaskCompletionSource<Result>();

            _client.Request(req, res =>
            {
                tcs.SetResult(res.Status);
            });

            return tcs.Task;
        }

        /// <summary>
        /// Legacy PIN pairing. It optionally announces a PIN start, runs the three-message
        /// pair-setup-pin exchange with _password, and then runs pair-verify with the resulting
        /// keys. Success raises OnPaired("legacy"). A failed setup is reported as Unauthorized
        /// whatever the underlying status was, while the verify result is returned as it is.
        /// </summary>
        private async Task<Result> PinConnect()
        {
            Log.WriteDebug("starting pinconnect pairing");
            if (_device.RequiresOneTimePairing)
            {
                var tcs1 = new TaskCompletionSource<Result>();
                this.PairPinStart(start_result =>
                {
                    tcs1.SetResult(start_result);
                });
                // PairPinStart reports success without waiting for the device's reply, so this
                // await completes immediately and its result is never checked.
                await tcs1.Task;
            }

            var tcs = new TaskCompletionSource<Result>();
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
                    tcs.SetResult(verify_result);
                }
                else
                {
                    tcs.SetResult(new Result(Status.Unauthorized));
                    Log.WriteTrace("pair-setup fail");
                }
            });

            return await tcs.Task;
        }

        /// <summary>
        /// Marks the connection usable only if OPTIONS lists all five methods in required_options.
        /// A reply missing any of them yields NotSupported, and a failed request passes its own
        /// status through. The skip flag sets _connect_ok without contacting the device.
        /// </summary>
        private void GetOptions(ResultCallback cb_result)
        {
            var required_options = new string[] { "RECORD", "ANNOUNCE", "FLUSH", "TEARDOWN", "SETUP" };

            Log.WriteTrace("Requesting OPTIONS");

            if (Bits.Get("zalsabex.broker.transport.airplay_skip_options_request").GetBool(false))
            {
                Log.WriteTrace("Skipping options request and reporting success");
                _connect_ok = true;
                cb_result(Status.Success);
            }
            else
            {
                Options(options_result =>
                {
                    if (options_result.IsSuccess)
                    {
                        var options = options_result.Value.ToList();
                        // Names are matched exactly, and case-sensitively, against the list that
                        // Options split from the Public header.
                        if (required_options.All(x => options.Contains(x)))
                        {
                            _connect_ok = true;
                            Log.WriteTrace("Got good OPTIONS: {0}", string.Join(", ", options));
                            cb_result(Status.Success);
                        }
                        else
                        {
                            Log.WriteTrace("Got insufficient OPTIONS: {0}", string.Join(", ", options));
                            cb_result(Status.NotSupported);
                        }
                        return;
                    }
                    else
                    {
                        Log.WriteWarning("Failed to get OPTIONS: {0}", options_result);
                    }
                    cb_result(options_result);
                });
            }
        }

        /// <summary>
        /// Sends title, artist and album as a DMAP mlit item in a SET_PARAMETER request, and
        /// returns false without sending until RECORD has succeeded. The RTP-Info time is 88200
        /// frames behind the next packet's timestamp and wraps as uint: with _rtp_time at 1000 it
        /// is 4294880096. The reply is ignored, so true only means the request was handed to the
        /// RTSP client.
        /// </summary>
        public bool UpdateMetadata(string title, string artist, string album)
        {
            // this is almost identical to dacp track info
            if (!_record_ok)
                return false;

            var req = CreateRequest("SET_PARAMETER", "rtsp://" + _device.EndPoint.Address + "/" + _session_id);

            req.Headers["Content-Type"] = "application/x-dmap-tagged";

            var rtp_ts = _rtp_time - 88200;
            req.Headers["RTP-Info"] = "rtptime=" + rtp_ts;

            var dacp = new DMAPEncoder();

            dacp.Begin("mlit");
            // Order inside mlit: item kind 2, album, artist (written as both asar and asaa), then
            // title. Null strings become empty ones.
            dacp.WriteByte("mikd", 2);

            dacp.WriteString("asal", album ?? "");
            dacp.WriteString("asar", artist ?? "");
            dacp.WriteString("asaa", artist ?? "");
            dacp.WriteString("minm", title ?? "");

            dacp.End("mlit");

            req.Data = dacp.ToArray();

            _client.Request(req, result =>
            {
            });

            return true;
        }

        /// <summary>
        /// Sends cover art as a SET_PARAMETER body, using the same RTP-Info offset as
        /// UpdateMetadata. A null buffer sends an empty image/none body, and any other bytes are
        /// labelled image/jpeg whatever they contain. Does nothing before RECORD and ignores the
        /// reply.
        /// </summary>
        public void UpdateImage(ByteBuffer imagebytes)
        {
            // this is almost identical to dacp track info
            if (!_record_ok)
                return;

            var req = CreateRequest("SET_PARAMETER", "rtsp://" + _device.EndPoint.Address + "/" + _session_id);

            var rtp_ts = _rtp_time - 88200;
            req.Headers["RTP-Info"] = "rtptime=" + rtp_ts;

            if (imagebytes != null)
            {
                req.Headers["Content-Type"] = "image/jpeg";
                req.Data = imagebytes.ToArray();
            }
            else
            {
                req.Headers["Content-Type"] = "image/none";
                req.Data = Array.Empty<byte>();
            }

            _client.Request(req, result =>
            {
            });
        }

        /// <summary>
        /// Reports playback progress as start/current/end RTP times. Current is the same value used
        /// in RTP-Info; start is current minus the seek offset, and end is start plus the length,
        /// with both counted in seconds at 44100 frames each. Example: rtp_ts 1,000,000, seek 10
        /// and length 200 give 559000/1000000/9379000. A null seek or length counts as zero.
        /// </summary>
        public bool UpdatePosition(int? length, int? seek)
        {
            // this is almost identical to dacp track info
            if (!_record_ok)
                return false;

            var req = CreateRequest("SET_PARAMETER", "rtsp://" + _device.EndPoint.Address + "/" + _session_id);

            req.Headers["Content-Type"] = "text/parameters";

            var rtp_ts = _rtp_time - 88200;
            req.Headers["RTP-Info"] = "rtptime=" + rtp_ts;

            uint rtp_start = rtp_ts - (uint)((seek ?? 0) * 44100);
            uint rtp_cur = rtp_ts;
            uint rtp_end = rtp_ts - (uint)((seek ?? 0) * 44100) + (uint)((length ?? 0) * 44100);

            req.StringData = string.Format("progress: {0}/{1}/{2}\r\n", rtp_start, rtp_cur, rtp_end);

            _client.Request(req, result =>
            {
            });

            return true;
        }

        /// <summary>
        /// Sends FLUSH with the current values of the sequence and timestamp. A disposed client
        /// reports success without sending. A 200 reply is success, any other status is
        /// UnexpectedError, and a transport failure is passed through.
        /// </summary>
        public void Flush(ResultCallback cb_result)
        {
            if (_isdisposed)
            {
                cb_result(Status.Success);
                return;
            }

            var req = CreateRequest("FLUSH", "rtsp://" + _device.EndPoint.Address + "/" + _session_id);
            // These are the sequence and time of the next packet to be written, which is the first
            // packet after the flush.
            req.Headers["RTP-Info"] = "seq=" + _rtp_seq + ";rtptime=" + _rtp_time;

            Log.WriteTrace("Sending FLUSH");

            _client.Request(req, result =>
            {
                if (result.IsSuccess)
                {
                    if (result.Value.Status == 200)
                    {
                        Log.WriteTrace("FLUSH was successful");
                        cb_result(Status.Success);
                    }
                    else
                    {
                        Log.WriteWarning("FLUSH failed: {0} {1}", result.Value.Status, result.Value.StatusText);
                        cb_result(Status.UnexpectedError);
                    }
                }
                else
                {
                    Log.WriteWarning("FLUSH failed: {0}", result);
                    cb_result(result);
                }
            });
        }

        /// <summary>
        /// Marks the stream as neither set up nor recording, and closes the event connection,
        /// before TEARDOWN is sent, so the local state is reset even if the request fails. The
        /// marker and first-sync flags are re-armed, so the next stream starts with a marked packet
        /// and a 0x90 sync packet. Replies are mapped in the same way as in Flush.
        /// </summary>
        public void Teardown(ResultCallback cb_result)
        {
            var req = CreateRequest("TEARDOWN", "rtsp://" + _device.EndPoint.Address + "/" + _session_id);

            Log.WriteTrace("Sending TEARDOWN");

            // Cleared first, so SetVolume and the update methods stop sending at once, whatever
            // TEARDOWN returns.
            _setup_ok = _record_ok = false;

            if (_event_client != null)
            {
                _event_client.Close();
                _event_client = null;
            }

            _marker = true;
            _first_sync = true;
            _last_sync_packet = null;

            _client.Request(req, result =>
            {
                if (result.IsSuccess)
                {
                    if (result.Value.Status == 200)
                    {
                        Log.WriteTrace("TEARDOWN was successful");
                        cb_result(Status.Success);
                    }
                    else
                    {
                        Log.WriteTrace("TEARDOWN failed: {0} {1}", result.Value.Status, result.Value.StatusText);
                        cb_result(Status.UnexpectedError);
                    }
                }
                else
                {
                    Log.WriteTrace("TEARDOWN failed: {0}", result);
                    cb_result(result);
                }
            });
        }

        /// <summary>
        /// Sends the decibel value with four decimals; for example -15 becomes "volume: -15.0000".
        /// The request result is passed unchanged to cb_result.
        /// </summary>
        private void _SetVolume(double db, ResultCallback cb_result)
        {
            var req = CreateRequest("SET_PARAMETER", "rtsp://" + _device.EndPoint.Address + "/" + _session_id);

            req.Headers["Content-Type"] = "text/parameters";
            req.StringData = "volume: " + db.ToString("0.0000");

            Log.WriteTrace("Sending SET_PARAMETER volume {0}db", db);

            _client.Request(req, result =>
            {
                cb_result(result);
            });
        }

        /// <summary>
        /// Requests the volume parameter and hands the raw response to the caller to parse.
        /// </summary>
        private void _GetVolume(ResultCallback<RTSPResponse> cb_result)
        {
            var req = CreateRequest("GET_PARAMETER", "rtsp://" + _device.EndPoint.Address + "/" + _session_id);

            req.Headers["Content-Type"] = "text/parameters";
            req.StringData = "volume\n\n";

            _client.Request(req, result =>
            {
                cb_result(result);
            });
        }

        /// <summary>
        /// Always stores the value. It is sent only while recording; otherwise success is reported
        /// at once, and Prepare_44100_16_2 applies the stored value after setup.
        /// </summary>
        public void SetVolume(double db, ResultCallback cb_result)
        {
            if (_record_ok)
            {
                _volume = db;
                _SetVolume(db, cb_result);
            }
            else
            {
                _volume = db;
                cb_result(Status.Success);
            }
        }

        /// <summary>
        /// Chooses and runs one setup sequence, with fallback. A device with a GroupId is moved
        /// onto version 2 when that flag is on, and a one-time-pairing device can be forced onto
        /// version 1. Version 2 falls back to version 1 on InvalidProtocolVersion (a 400 or 501
        /// from _ConvertStatusAndLog) or, when the fallback flag is on, on any failure. Version 1
        /// falls back to version 2 only on InvalidProtocolVersion. Each fallback also flips
        /// _use_airplay2, so later calls start on the fallback path.
        /// </summary>
        private async Task<Result> Setup()
        {
            Log.WriteDebug("Setup start, protocolversion: {0}, requiresonetimepairing: {1}, groupid != null? {2}", _device.ProtocolVersion >= 1, _device.RequiresOneTimePairing, _device.GroupId != null);

            // force AP2 for paired devices
            if (_device.GroupId != null && Bits.Get("zalsabex.broker.transport.force_airplay2_for_stereo pairs").GetBool(true))
                _use_airplay2 = true;

            // This flag skips the version-2 attempt entirely, and no fallback applies to its
            // result.
            if (_device.RequiresOneTimePairing && Bits.Get("zalsabex.broker.transport.force_airplay1_for_onetimepairing").GetBool(false))
            {
                return await SetupAirPlay1();
            }
            else
            {
                if (_use_airplay2)
                {
                    var res = await SetupAirPlay2();
                    if (res.IsFailure)
                    {
                        if (res.Status == Status.InvalidProtocolVersion || Bits.Get("zalsabex.broker.transport.airplay_enable_2_to_1_playback_fallback").GetBool(false))
                        {
                            _use_airplay2 = false;
                            return await SetupAirPlay1();
                        }
                    }
                    return res;
                }
                else
                {
                    var res = await SetupAirPlay1();
                    if (res.IsFailure)
                    {
                        if (res.Status == Status.InvalidProtocolVersion)
                        {
                            _use_airplay2 = true;
                            return await SetupAirPlay2();
                        }
                    }
                    return res;
                }
            }
        }

        /// <summary>
        /// Version-2 sequence, stopping at the first failure: session SETUP (ports and event
        /// channel), RECORD (which also reseeds the sequence and timestamp), stream SETUP (audio
        /// port and encryption) and finally FLUSH.
        /// </summary>
        private async Task<Result> SetupAirPlay2()
        {
            var res = await SetupAirPlay2Session();
            if (res.IsFailure)
                return res;

            res = await Record();
            if (res.IsFailure)
                return res;

            res = await SetupAirPlay2Stream();
            if (res.IsFailure)
                return res;

            var tcs = new TaskCompletionSource<Result>();
            // FLUSH carries the sequence and time that RECORD has just seeded.
            Flush(result =>
            {
                tcs.SetResult(result);
            });

            res = await tcs.Task;
            if (res.IsFailure)
                return res;

            return Status.Success;
        }

        /// <summary>
        /// First version-2 SETUP. It sends a binary plist with timingProtocol NTP, plus a fixed set
        /// of sender description values when that flag is on, and accepts two forms of reply. A
        /// reply with a Transport header is parsed for control, timing and server ports as in
        /// version 1. A plist reply must contain eventPort; the event TCP connection is then opened
        /// and its reader started. A failed event connection is only logged, and the SETUP still
        /// counts as successful.
        /// </summary>
        private async Task<Result> SetupAirPlay2Session()
        {
            var req = CreateRequest("SETUP", "rtsp://" + _device.EndPoint.Address + "/" + _session_id);

            var uuid = Guid.NewGuid().ToString("D");

            req.Headers["Content-Type"] = "application/x-apple-binary-plist";

            var val = new NSDictionary();
            // Optional descriptive fields, off by default; timingProtocol is sent either way.
            if (Bits.Get("zalsabex.broker.transport.airplay2_send_extra_values_in_setup1").GetBool(false))
            {
                val.Add("deviceId", "2C:F0:5D:74:44:CE");
                val.Add("groupContainsGroupLeader", false);
                val.Add("groupUUID", Guid.NewGuid().ToString("D"));
                val.Add("isMultiSelectAirPlay", true);
                val.Add("macAddress", "2C:F0:5D:74:44:CE");
                val.Add("model", "Macmini9,1");
                val.Add("name", "Zalsabex");
                val.Add("osBuildVersion", "22F82");
                val.Add("osName", "macOS");
                val.Add("osVersion", "13.4.1");
                val.Add("senderSupportsRelay", false);
                val.Add("sessionUUID", Guid.NewGuid().ToString("D"));
                val.Add("sessionCorrelationUUID", uuid);
                val.Add("SourceVersion", "690.7.1");
                val.Add("statsCollectionEnabled", false);
            }
            val.Add("timingProtocol", "NTP");

            using (var stream = new MemoryStream())
            {
                PropertyListParser.SaveAsBinary(val, stream);
                req.Data = stream.ToArray();
                Log.WriteDebug("sending plist: {0}", val.ToXmlPropertyList());
            }

            Log.WriteTrace("Sending SETUP #1 (session)");

            var tcs = new TaskCompletionSource<Result>();
            _client.Request(req, async result =>
            {
                if (result.IsSuccess)
                {
                    // The Transport header is split on ';' and each key=value part is trimmed;
                    // parts without '=' are skipped. All three ports must parse. Example:
                    // "RTP/AVP/UDP;unicast;server_port=6000;control_port=6001;timing_port=6002"
                    // yields 6000, 6001 and 6002.
                    if (result.Value.Status == 200 && result.Value.Headers.ContainsKey("Transport"))
                    {
                        var transport = result.Value.Headers["Transport"];
                        var parts = transport.Split(new[] { ';' });
                        int? server_port = null;
                        int? control_port = null;
                        int? timing_port = null;
                        foreach (var part in parts)
                        {
                            var pos = part.IndexOf('=');
                            if (pos == -1)
                                continue;

                            var key = part.Substring(0, pos).Trim();
                            var value = part.Substring(pos + 1).Trim();

                            int temp;
                            if (key == "control_port" && Utils.TryParseInt(value, out temp))
                                control_port = temp;
                            if (key == "timing_port" && Utils.TryParseInt(value, out temp))
                                timing_port = temp;
                            if (key == "server_port" && Utils.TryParseInt(value, out temp))
                                server_port = temp;
                        }

                        if (control_port != null && server_port != null && timing_port != null)
                        {
                            Log.WriteTrace("SETUP was successful in airplay 1 mode");
                            _control_port = control_port.Value;
                            _timing_port = timing_port.Value;
                            _server_port = server_port.Value;

                            tcs.SetResult(Status.Success);
                        }
                        else
                        {
                            Log.WriteWarning("SETUP failed. Couldn't extract port information from Transport header '{0}'", transport);
                            tcs.SetResult(Status.InvalidRemoteData);
                        }

                        return;
                    }

                    string content_type;

                    if (result.Value.Status == 200 && result.Value.Headers.TryGetValue("Content-Type", out content_type) && content_type == "application/x-apple-binary-plist")
                    {
                        LogXmlPlist(result);
                        var resp = (NSDictionary)PropertyListParser.Parse(result.Value.Data);
                        int? timing_port = null;
                        int? event_port = null;
                        foreach (var kv in resp)
                        {
                            if (kv.Value is NSNumber num)
                            {
                                if (kv.Key == "timingPort")
                                {
                                    timing_port = num.ToInt();
                                }
                                if (kv.Key == "eventPort")
                                {
                                    event_port = num.ToInt();
                                }
                            }
                        }
                        // eventPort is required; a missing timingPort is stored as zero.
                        if (event_port != null)
                        {
                            _timing_port = timing_port ?? 0;
                            _event_port = event_port.Value;
                            // Replacing _event_client before connecting ends any earlier reader
                            // loop, since that loop checks this field.
                            this._event_client = new TcpClient();
                            try
                            {
                                await this._event_client.ConnectAsync(new IPEndPoint(this._device.EndPoint.Address, this._event_port));
                                // The reader runs detached and is not awaited; it keeps going
                                // until _event_client changes or the connection ends.
                                Task.Run(() => this._EventBeginRecv(this._event_client));
                            }
                            catch (Exception e)
                            {
                                Log.WriteWarning("Got exception connecting to device at {0},{1}: {2}", this._device.EndPoint.Address, this._event_port, e);
                            }

                            tcs.SetResult(result);
                        }
                        else
                        {
                            Log.WriteWarning("SETUP failed. Couldn't extract port information from plist");
                            tcs.SetResult(Status.InvalidRemoteData);
                        }
                    }
                    else if (result.Value.Status == 200)
                    {
                        Log.WriteWarning("SETUP failed: missing Transport header");
                        tcs.SetResult(Status.InvalidRemoteData);
                    }
                    else
                    {
                        // Non-200 replies are mapped so that 403, 470 and 500 lead to pairing and
                        // 400 and 501 lead to a protocol fallback in Setup.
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
        /// Second version-2 SETUP, describing one audio stream. It sends sample rate 44100,
        /// FramesPerPacket as spf, the session key as shk, and a type equal to the 0x60 payload
        /// type that WriteFrames puts in each RTP header. The local control socket's port is
        /// advertised either inside streamConnections, when the device supports SetPeersExtended,
        /// or as controlPort.
        /// </summary>
        private Task<Result> SetupAirPlay2Stream()
        {
            var req = CreateRequest("SETUP", "rtsp://" + _device.EndPoint.Address + "/" + _session_id);

            req.Headers["Content-Type"] = "application/x-apple-binary-plist";

            var val = new NSDictionary();
            var streams = new NSArray(1);
            var stream = new NSDictionary();
            if (Bits.Get("zalsabex.broker.transport.airplay2_send_extra_values_in_setup2").GetBool(true))
            {
                stream.Add("audioMode", "default");
                stream.Add("isMedia", true);
                stream.Add("supportsDynamicStreamID", false);
                stream.Add("streamConnectionID", _session_id);
                stream.Add("clientID", "com.zalsabex.Zalsabex");
            }
            stream.Add("audioFormat", 0x40000L);
            stream.Add("ct", 2L);
            stream.Add("shk", _session_key);
            stream.Add("spf", (long)FramesPerPacket);
            stream.Add("sr", 44100L);
            stream.Add("type", 0x60L);

            // This must be decided before the first WriteFrames call, because the packet layout
            // differs: with ChaChaPoly each packet gains a 16-byte tag and 8 nonce bytes.
            if (_session_key != null && _session_key.Length == 32)
                _encryption_type = AudioPacketEncryptionType.ChaChaPoly;

            if ((_device.Features & AirPlayFeatureFlags.SupportsSetPeersExtended) != 0)
            {
                var streamConnections = new NSDictionary();
                var streamConnectionTypeRTP = new NSDictionary();
                streamConnectionTypeRTP.Add("streamConnectionKeyUseStreamEncryptionKey", true);
                streamConnections.Add("streamConnectionTypeRTP", streamConnectionTypeRTP);
                var streamConnectionTypeRTCP = new NSDictionary();
                streamConnectionTypeRTCP.Add("streamConnectionKeyPort", (long)((IPEndPoint)this._control_insock.LocalEndPoint).Port);
                streamConnections.Add("streamConnectionTypeRTCP", streamConnectionTypeRTCP);
                stream.Add("streamConnections", streamConnections);
            }
            else
            {
                stream.Add("controlPort", (long)((IPEndPoint)this._control_insock.LocalEndPoint).Port);
            }

            streams.Add(stream);

            val.Add("streams", streams);

            using (var mem = new MemoryStream())
            {
                PropertyListParser.SaveAsBinary(val, mem);
                req.Data = mem.ToArray();
                Log.WriteDebug("sending plist: {0}", val.ToXmlPropertyList());
            }

            var tcs = new TaskCompletionSource<Result>();
            Log.WriteTrace("sending SETUP #2 (stream)");
            _client.Request(req, async (result) =>
            {
                string content_type;
                // Only a 200 reply with a binary plist body is parsed here. Everything else goes
                // through _ConvertStatusAndLog, where a 200 without that content type still maps
                // to Success and leaves the ports unchanged.
                if (result.IsSuccess && result.Value.Status == 200 && result.Value.Headers.TryGetValue("Content-Type", out content_type) && content_type == "application/x-apple-binary-plist")
                {
                    LogXmlPlist(result);
                    var resp = (NSDictionary)PropertyListParser.Parse(result.Value.Data);
                    int? dataPort;
                    int? controlPort;
                    dataPort = null;
                    controlPort = null;
                    // Searches every entry of streams for dataPort and controlPort, given either
                    // as plain numbers or as streamConnectionKeyPort inside streamConnections; a
                    // later match overwrites an earlier one.
                    foreach (var kv in resp)
                    {
                        if (kv.Key == "streams")
                        {
                            if (kv.Value is NSArray streams2)
                            {
                                foreach (var stream_in in streams2)
                                {
                                    if (stream_in is NSDictionary stream2)
                                    {
                                        foreach (var streamkv in stream2)
                                        {
                                            if (streamkv.Value is NSNumber num)
                                            {
                                                if (streamkv.Key == "dataPort")
                                                {
                                                    dataPort = num.ToInt();
                                                }
                                                if (streamkv.Key == "controlPort")
                                                {
                                                    controlPort = num.ToInt();
                                                }
                                            }
                                            else if (streamkv.Key == "streamConnections")
                                            {
                                                if (streamkv.Value is NSDictionary streamConnections)
                                                {
                                                    foreach (var streamConnection in streamConnections)
                                                    {
                                                        if (streamConnection.Key == "streamConnectionTypeRTP")
                                                        {
                                                            if (streamConnection.Value is NSDictionary conType && conType.TryGetValue("streamConnectionKeyPort", out var port) && port is NSNumber port2)
                                                            {
                                                                dataPort = port2.ToInt();
                                                            }
                                                        }
                                                        if (streamConnection.Key == "streamConnectionTypeRTCP")
                                                        {
                                                            if (streamConnection.Value is NSDictionary conType && conType.TryGetValue("streamConnectionKeyPort", out var port) && port is NSNumber port2)
                                                            {
                                                                controlPort = port2.ToInt();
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
                    // dataPort is required. If controlPort is missing, the local control socket's
                    // own port is stored as the receiver's control port.
                    if (dataPort != null)
                    {
                        _server_port = dataPort.Value;
                        _control_port = controlPort ?? ((IPEndPoint)this._control_insock.LocalEndPoint).Port;
                        tcs.SetResult(Status.Success);
                    }
                    else if (result.Value.Status == 200)
                    {
                        Log.WriteWarning("SETUP failed: could not get both control and data port information from response");
                        tcs.SetResult(Status.InvalidRemoteData);
                    }
                    else
                    {
                        Log.WriteWarning("SETUP failed: {0} {1}", result.Value.Status, result.Value.StatusText);
                        tcs.SetResult(Status.InvalidRemoteData);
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
        /// Sends SETPEERS with a binary plist array that holds only this host's address as seen on
        /// the RTSP connection, and returns the raw result.
        /// </summary>
        private Task<Result> _SetPeersAsync()
        {
            var req = CreateRequest("SETPEERS", "rtsp://" + _device.EndPoint.Address + "/" + _session_id);

            var val = new NSArray();
            val.Add(_client.LocalEndPoint.Address.ToString());

            using (var stream = new MemoryStream())
            {
                PropertyListParser.SaveAsBinary(val, stream);
                req.Data = stream.ToArray();
            }
            req.Headers["Content-Type"] = "/peer-list-changed";

            Log.WriteDebug("sending plist: {0}", val.ToXmlPropertyList());

            var tcs = new TaskCompletionSource<Result>();
            _client.Request(req, result =>
            {
                tcs.SetResult(result);
            });

            return tcs.Task;
        }

        /// <summary>
        /// Version-1 sequence: ANNOUNCE the SDP, SETUP the UDP transport, then RECORD, returning
        /// the first failure.
        /// </summary>
        private async Task<Result> SetupAirPlay1()
        {
            var res = await Announce();
            if (res.IsFailure)
                return res;

            res = await SetupAirPlay1Session();
            if (res.IsFailure)
                return res;

            res = await Record();
            if (res.IsFailure)
                return res;

            return res;
        }

        /// <summary>
        /// Offers the locally bound control and timing ports in the Transport header and reads the
        /// receiver's ports from the reply. All three ports must parse, but only the control and
        /// server ports are stored; timing requests are answered to whatever endpoint sends them.
        /// </summary>
        private async Task<Result> SetupAirPlay1Session()
        {
            var req = CreateRequest("SETUP", "rtsp://" + _device.EndPoint.Address + "/" + _session_id);

            // Example with ports 6001 and 6002 bound:
            // "RTP/AVP/UDP;unicast;interleaved=0-1;mode=record;control_port=6001;timing_port=6002".
            req.Headers["Transport"] = string.Format("RTP/AVP/UDP;unicast;interleaved=0-1;mode=record;control_port={0};timing_port={1}", ((IPEndPoint)this._control_insock.LocalEndPoint).Port, ((IPEndPoint)this._timing_insock.LocalEndPoint).Port);

            Log.WriteTrace("Sending SETUP");

            var tcs = new TaskCompletionSource<Result>();

            _client.Request(req, result =>
            {
                if (result.IsSuccess)
                {
                    if (result.Value.Status == 200 && result.Value.Headers.ContainsKey("Transport"))
                    {
                        var transport = result.Value.Headers["Transport"];
                        var parts = transport.Split(new[] { ';' });
                        int? server_port = null;
                        int? control_port = null;
                        int? timing_port = null;
                        foreach (var part in parts)
                        {
                            var pos = part.IndexOf('=');
                            if (pos == -1)
                                continue;

                            var key = part.Substring(0, pos).Trim();
                            var val = part.Substring(pos + 1).Trim();

                            int temp;
                            if (key == "control_port" && Utils.TryParseInt(val, out temp))
                                control_port = temp;
                            if (key == "timing_port" && Utils.TryParseInt(val, out temp))
                                timing_port = temp;
                            if (key == "server_port" && Utils.TryParseInt(val, out temp))
                                server_port = temp;
                        }

                        if (control_port != null && server_port != null && timing_port != null)
                        {
                            Log.WriteTrace("SETUP was successful");
                            _control_port = control_port.Value;
                            _server_port = server_port.Value;

                            tcs.SetResult(Status.Success);
                        }
                        else
                        {
                            Log.WriteWarning("SETUP failed. Couldn't extract port information from Transport header '{0}'", transport);
                            tcs.SetResult(Status.InvalidRemoteData);
                        }

                        return;
                    }
                    else if (result.Value.Status == 200)
                    {
                        Log.WriteWarning("SETUP failed: missing Transport header");
                        tcs.SetResult(Status.InvalidRemoteData);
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
        /// Maps an RTSP reply to a Status. Transport failures keep their own status, 200 is
        /// Success, and 400 and 501 become InvalidProtocolVersion, which Setup uses to switch
        /// protocol. 401 becomes NotLoggedIn. 403, 470 and 500 become Unauthorized and also clear
        /// _pairing_ok, so the next Pair call really pairs. Anything else is UnexpectedError.
        /// </summary>
        private Status _ConvertStatusAndLog(Result<RTSPResponse> result, string request_name)
        {

            if (result.IsFailure)
            {
                Log.WriteWarning("{0} failed: {1}", request_name, result);
                return result.Status;
            }

            if (result.Value.Status == 200)
            {
                Log.WriteTrace("{0} Succeeded", request_name);
                return Status.Success;
            }
            else if (result.Value.Status == 400)
            {
                Log.WriteWarning("{0} failed: {1} {2}, trying airplay1 fallback for shairport-sync", request_name, result.Value.Status, result.Value.StatusText);
                return Status.InvalidProtocolVersion;
            }
            else if (result.Value.Status == 401)
            {
                Log.WriteWarning("{0} failed: {1} {2}, attempting basic-auth fallback", request_name, result.Value.Status, result.Value.StatusText);
                return Status.NotLoggedIn;
            }
            else if (result.Value.Status == 403)
            {
                Log.WriteWarning("{0} failed: {1} {2}, attempting pairing", request_name, result.Value.Status, result.Value.StatusText);
                _pairing_ok = false;
                return Status.Unauthorized;
            }
            else if (result.Value.Status == 470)
            {
                Log.WriteWarning("{0} failed: {1} {2}, attempting pairing", request_name, result.Value.Status, result.Value.StatusText);
                _pairing_ok = false;
                return Status.Unauthorized;
            }
            else if (result.Value.Status == 500)
            {
                Log.WriteWarning("{0} failed: {1} {2}, attempting pairing", request_name, result.Value.Status, result.Value.StatusText);
                _pairing_ok = false;
                return Status.Unauthorized;
            }
            else if (result.Value.Status == 501)
            {
                Log.WriteWarning("{0} failed: {1} {2}, attempting fallback", request_name, result.Value.Status, result.Value.StatusText);
                return Status.InvalidProtocolVersion;
            }
            else
            {
                Log.WriteWarning("{0} failed: {1} {2}", request_name, result.Value.Status, result.Value.StatusText);
                return Status.UnexpectedError;
            }
        }

        public bool IsPrepared { get { return _setup_ok; } }

        public bool IsRecording { get { return _record_ok; } }

        /// <summary>
        /// Brings the session to the recording state and reports once through cb_result; it returns
        /// at once if RECORD has already succeeded. Order: Pair, optional auth-setup, Setup, then
        /// the stored volume. An Unauthorized Setup leads to one more Pair and one more Setup; that
        /// status has already cleared _pairing_ok, so this Pair runs a real exchange. The method is
        /// async void, so exceptions thrown here never reach cb_result.
        /// </summary>
        public async void Prepare_44100_16_2(ResultCallback cb_result)
        {
            if (_record_ok)
            {
                cb_result(Status.Success);
                return;
            }
            // Pair returns Success at once while _pairing_ok is set, so this costs nothing after
            // Connect has paired.
            var pair_res = await Pair();
            if (pair_res.IsFailure)
            {
                cb_result(pair_res);
                return;
            }

            // Auth-setup needs both the flag and the device's RequiresAuthSetup, and its failure
            // aborts preparation.
            if (Bits.Get("zalsabex.broker.transport.airplay_send_authsetup").GetBool(false) && _device.RequiresAuthSetup)
            {
                var auth_setup_result = await AuthSetup();
                if (auth_setup_result.IsFailure)
                {
                    cb_result(auth_setup_result);
                    return;
                }
            }
            var setup_result = await Setup();
            Log.WriteDebug("setup result: {0}", setup_result);
            if (setup_result.Status == Status.Unauthorized)
            {
                Log.WriteDebug("got unauthorized response to setup, attempting pairing");
                setup_result = await Pair();
                if (setup_result.IsSuccess)
                    setup_result = await Setup();
            }
            if (setup_result.IsFailure)
            {
                cb_result(setup_result);
                return;
            }

            var tcs = new TaskCompletionSource<Result>();

            // The stored volume is applied only after setup. A failure here fails the whole
            // preparation even though RECORD has already succeeded.
            _SetVolume(_volume, result =>
            {
                tcs.SetResult(result);
            });

            var res = await tcs.Task;
            if (res.IsFailure)
            {
                cb_result(res);
                return;
            }

            cb_result(Status.Success);
        }

        /// <summary>
        /// Encrypts one ALAC payload into output, according to _encryption_type. AES encrypts only
        /// whole 16-byte blocks with the static key and IV, appends the tail unencrypted and copies
        /// exactly len bytes out; for example, len 100 gives 96 encrypted bytes and 4 plain ones.
        /// ChaChaPoly writes the ciphertext at output_offset, the 16-byte tag right after it, and
        /// the eight random nonce bytes into the last 8 bytes of output; WriteFrames sizes output
        /// as header + len + 16 + 8.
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

                // only whole blocks are encrypted, the remainder is copied as is.
                int w = (len / 16) * 16;
                int more = len % 16;

                using (var mem = new System.IO.MemoryStream())
                {
                    using (var crypt_stream = new CryptoStream(mem, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        crypt_stream.Write(blob, 0, w);
                        crypt_stream.Flush();
                        if (more > 0)
                            mem.Write(blob, w, more);
                    }

                    Buffer.BlockCopy(mem.ToArray(), 0, output, output_offset, len);
                }
            }
            else if (_encryption_type == AudioPacketEncryptionType.ChaChaPoly)
            {
                // Each packet gets a new random nonce. Only its last eight bytes travel in the
                // packet, so its first four bytes are always zero.
                var nonce = new byte[12];
                _rng.GetBytes(nonce, 4, 8);
                var chacha = new ChaCha20Poly1305(_session_key);
                // The aad is passed in by WriteFrames as the RTP timestamp and SSRC (header bytes
                // 4–11), so those fields are authenticated but sent unencrypted.
                chacha.Encrypt(nonce, blob.AsSpan(0, len), output.AsSpan(output_offset, len), output.AsSpan(output_offset + len, 16), aad);
                Buffer.BlockCopy(nonce, 4, output, output.Length - 8, 8);
            }
            else
            {
                Buffer.BlockCopy(blob, 0, output, 0, len);
            }
        }

        /// <summary>
        /// Describes the stream in SDP: one AppleLossless audio track on payload type 96, whose
        /// fmtp parameters include 352 frames per packet (matching FramesPerPacket) and a 44100
        /// sample rate. The AES key and IV attributes are added only once OPTIONS has switched on
        /// AES, so OPTIONS has to run before ANNOUNCE for them to appear. The request is mapped
        /// through _ConvertStatusAndLog.
        /// </summary>
        private Task<Result> Announce()
        {
            var req = CreateRequest("ANNOUNCE", "rtsp://" + _device.EndPoint.Address + "/" + _session_id);

            req.Headers["Content-Type"] = "application/sdp";

            var sb = new StringBuilder();

            sb.AppendFormat("v=0\r\n");
            // SDP origin line: user name, session id, version, and this host's address on the RTSP
            // connection.
            sb.AppendFormat("o={0} {1} {2} IN IP4 {3}\r\n", _username, _session_id, _session_version, _client.LocalEndPoint.Address);
            sb.AppendFormat("s={0}\r\n", _username);
            sb.AppendFormat("c=IN IP4 {0}\r\n", _device.EndPoint.Address);
            sb.AppendFormat("t=0 0\r\n");
            sb.AppendFormat("m=audio 0 RTP/AVP 96\r\n");
            sb.AppendFormat("a=rtpmap:96 AppleLossless\r\n");
            sb.AppendFormat("a=fmtp:96 352 0 16 40 10 14 2 255 0 0 44100\r\n");
            sb.AppendFormat("a=min-latency:11025\r\n");
            if (_encryption_type == AudioPacketEncryptionType.AES)
            {
                sb.AppendFormat("a=rsaaeskey:{0}\r\n", _aes_base64);
                sb.AppendFormat("a=aesiv:{0}\r\n", _iv_base64);
            }
            sb.AppendFormat("\r\n");

            req.StringData = sb.ToString();

            Log.WriteTrace("Sending ANNOUNCE");
            Log.WriteDebug("\n" + sb.ToString().Trim());

            var tcs = new TaskCompletionSource<Result>();
            _client.Request(req, result =>
            {
                tcs.SetResult(_ConvertStatusAndLog(result, "ANNOUNCE"));
            });

            return tcs.Task;
        }

        /// <summary>
        /// Makes the next WriteFrames send a 0x90 first-sync packet, provided no sync has been sent
        /// yet or more than a second has passed since the last one; that packet also restarts the
        /// frame count used for later sync times.
        /// </summary>
        public void SetFirstSync()
        {
            _first_sync = true;
        }

        /// <summary>
        /// Frames per ALAC packet, used by the encoder, the SDP and the stream SETUP. WriteFrames
        /// counts exactly this many frames per call, so each call is expected to carry 352 frames,
        /// which is 1408 bytes of 16-bit stereo.
        /// </summary>
        public const int FramesPerPacket = 352;

        // frames since first sync, time of first sync, to calculate NTP time
        private DateTime _first_sync_time;
        /// <summary>
        /// Sync packets after the first take their NTP time from these, not from the clock: the
        /// first sync time plus the frames sent divided by 44100. Example: 126 packets after the
        /// first sync, 44352 frames have been counted, so the NTP time is about 1.0057 s after
        /// _first_sync_time.
        /// </summary>
        private long _frames_since_first_sync;

        /// <summary>
        /// Encodes one packet of PCM, wraps it in a 12-byte RTP header, optionally encrypts it,
        /// stores it for retransmission and sends it to the audio port, sending a sync packet to
        /// the control port first when one is due. The packet is built under _lock and the sends
        /// happen after the lock is released. Throws ObjectDisposedException once the client is
        /// disposed; send failures are logged, not thrown.
        /// </summary>
        public void WriteFrames(byte[] buf)
        {
            var num_frames = buf.Length / 4; // 16bit stereo frames (4 bytes)
            byte[] sync_packet_0 = null;
            byte[] viewbuf = null;
            lock (_lock)
            {
                // Checked under the lock, so OnDisconnected cannot dispose the client between this
                // check and building the packet.
                if (_isdisposed)
                    throw new ObjectDisposedException("AirPlayClient");

                var now = DateTime.UtcNow;

                if (_first_sync)
                {
                    // First sync packet, sent at most once per second. It carries type 0x90, a
                    // playback RTP time BufferLength frames behind, the wall-clock NTP time and
                    // the current RTP time, and it starts the frame count for later sync packets.
                    if (_last_sync_packet == null || (now - _last_sync_packet.Value).TotalSeconds > 1.0)
                    {
                        sync_packet_0 = new byte[20];
                        sync_packet_0[0] = (byte)(_first_sync ? 0x90 : 0x80);
                        sync_packet_0[1] = 0xd4;
                        sync_packet_0[2] = 0;
                        sync_packet_0[3] = 7;

                        // Example: _rtp_time 1,000,000 puts 911,800 in bytes 4–7 and 1,000,000 in
                        // bytes 16–19. Near zero both values wrap as uint.
                        uint time_minus_latency = _rtp_time - BufferLength;
                        uint time_now = _rtp_time;

                        sync_packet_0[4] = (byte)((time_minus_latency >> 24) & 0xff);
                        sync_packet_0[5] = (byte)((time_minus_latency >> 16) & 0xff);
                        sync_packet_0[6] = (byte)((time_minus_latency >> 08) & 0xff);
                        sync_packet_0[7] = (byte)((time_minus_latency >> 00) & 0xff);

                        // The assignment both records the reference time and writes it into the
                        // packet, so later NTP times follow a timeline built from frame counts
                        // instead of fresh clock reads.
                        WriteNTPTime(sync_packet_0, 8, _first_sync_time = DateTime.UtcNow);
                        _frames_since_first_sync = 0; // start counting elapsed frames

                        sync_packet_0[16] = (byte)((time_now >> 24) & 0xff);
                        sync_packet_0[17] = (byte)((time_now >> 16) & 0xff);
                        sync_packet_0[18] = (byte)((time_now >> 08) & 0xff);
                        sync_packet_0[19] = (byte)((time_now >> 00) & 0xff);

                        Log.WriteTrace("Sending first sync packet rtptime={0} synctime={1}", time_minus_latency, time_now);
                        _last_sync_packet = now;

                        _first_sync = false;
                    }
                }

                // Returns the length of the encoder's output; the native encoder writes into the
                // shared _alacbuf.
                int alac_len = Native.applealac_encoder_encode(_alac_encoder, buf, buf.Length, _alacbuf);

                if (_encryption_type == AudioPacketEncryptionType.ChaChaPoly)
                {
                    // ChaChaPoly layout: 12-byte header, ciphertext, 16-byte tag and 8 nonce
                    // bytes, which is alac_len + 36. Otherwise the packet is the header plus the
                    // payload.
                    viewbuf = new byte[alac_len + 12 + 12 + 12];
                }
                else
                {
                    viewbuf = new byte[alac_len + 12];
                }

                viewbuf[0] = (byte)0x80;
                // Byte 0 marks RTP version 2. Byte 1 holds payload type 0x60, with the marker bit
                // set on the first packet of a stream.
                viewbuf[1] = (byte)(0x60 | (_marker ? 0x80 : 0x00)); // 0x80 == marker bit
                viewbuf[2] = (byte)((_rtp_seq >> 8) & 0xFF);
                viewbuf[3] = (byte)((_rtp_seq >> 0) & 0xFF);
                viewbuf[4] = (byte)((_rtp_time >> 24) & 0xFF);
                viewbuf[5] = (byte)((_rtp_time >> 16) & 0xFF);
                viewbuf[6] = (byte)((_rtp_time >> 8) & 0xFF);
                viewbuf[7] = (byte)((_rtp_time >> 0) & 0xFF);
                viewbuf[8] = (byte)((_sync_source_identifier >> 24) & 0xFF);
                viewbuf[9] = (byte)((_sync_source_identifier >> 16) & 0xFF);
                viewbuf[10] = (byte)((_sync_source_identifier >> 8) & 0xFF);
                viewbuf[11] = (byte)((_sync_source_identifier >> 0) & 0xFF);

                // The AAD covers header bytes 4–11 (timestamp and SSRC). It is passed to Encrypt
                // for both modes, but only the ChaChaPoly path uses it.
                if (_encryption_type != AudioPacketEncryptionType.None)
                {
                    var aad = new byte[8];
                    Buffer.BlockCopy(viewbuf, 4, aad, 0, 8);
                    Encrypt(_alacbuf, alac_len, viewbuf, 12, aad);
                }
                else
                {
                    Buffer.BlockCopy(_alacbuf, 0, viewbuf, 12, alac_len);
                }

                // Keeps the newest 4000 packets: each send enqueues its sequence number and, once
                // the queue passes 4000 entries, the oldest key is dequeued and its packet
                // dropped.
                lock (_retransmit)
                {
                    _retransmit[_rtp_seq] = viewbuf;
                    _retransmit_seqs.Enqueue(_rtp_seq);
                    if (_retransmit_seqs.Count > 4000)
                    {
                        _retransmit.Remove(_retransmit_seqs.Dequeue());
                    }
                }

                _frames_since_first_sync += FramesPerPacket; // add total frames written since last sync

                if (!_first_sync)
                {
                    // Regular sync packet, also sent at most once per second. Its type byte is
                    // 0x80 because _first_sync is already false here.
                    if (_last_sync_packet == null || (now - _last_sync_packet.Value).TotalSeconds > 1.0)
                    {
                        sync_packet_0 = new byte[20];
                        sync_packet_0[0] = (byte)(_first_sync ? 0x90 : 0x80);
                        sync_packet_0[1] = 0xd4;
                        sync_packet_0[2] = 0;
                        sync_packet_0[3] = 7;

                        // Example: _rtp_time 1,000,000 gives a playback time of 1,000,000 − 88,200
                        // − 352 = 911,448.
                        uint time_last_latency = _rtp_time - BufferLength - FramesPerPacket;
                        uint time_now = _rtp_time;

                        sync_packet_0[4] = (byte)((time_last_latency >> 24) & 0xff);
                        sync_packet_0[5] = (byte)((time_last_latency >> 16) & 0xff);
                        sync_packet_0[6] = (byte)((time_last_latency >> 08) & 0xff);
                        sync_packet_0[7] = (byte)((time_last_latency >> 00) & 0xff);

                        WriteNTPTime(sync_packet_0, 8, _first_sync_time + TimeSpan.FromSeconds((double)_frames_since_first_sync / (double)44100)); // calculate ntp time based on the number of frames sent

                        sync_packet_0[16] = (byte)((time_now >> 24) & 0xff);
                        sync_packet_0[17] = (byte)((time_now >> 16) & 0xff);
                        sync_packet_0[18] = (byte)((time_now >> 08) & 0xff);
                        sync_packet_0[19] = (byte)((time_now >> 00) & 0xff);

                        _last_sync_packet = now;
                    }
                }

                // Cleared after every packet, so only the first packet after Record or Teardown
                // keeps the marker bit.
                _marker = false;

                _rtp_seq++;
                // The timestamp advances by the frames actually passed in, while the sync frame
                // count above advances by FramesPerPacket.
                _rtp_time += (uint)num_frames;
            }

            // The sync packet goes out from the control socket before the audio packet it
            // describes.
            if (sync_packet_0 != null)
            {
                try
                {
                    _control_insock.SendTo(sync_packet_0, new IPEndPoint(_device.EndPoint.Address, _control_port));
                    Log.WriteDebug("Sent sync packet\n{0}", Utils.ToXxd(sync_packet_0, 0, sync_packet_0.Length));
                }
                catch (Exception ex)
                {
                    Log.WriteWarning("failed to send sync packet: {0}", ex.Message);
                }
            }

            try
            {
                _audio_outsock.SendTo(viewbuf, new IPEndPoint(_device.EndPoint.Address, _server_port));
            }
            catch (Exception ex)
            {
                Log.WriteWarning("failed to send rtp audio packet: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Starts a new stream. It reseeds the sequence number (any 16-bit value) and the RTP time
        /// randomly, re-arms the marker and first-sync flags, clears the retransmit history, and
        /// then sends RECORD announcing those starting values. On success it sets _record_ok and
        /// stores Audio-Latency, or zero when the header is missing.
        /// </summary>
        private async Task<Result> Record()
        {

            //reinit rtp sequence & time
            lock (_lock)
            {
                _rtp_seq = (ushort)Utils.Random.Next(0x10000); // must be initial pseudo-random value
                _rtp_time = (uint)Utils.Random.Next();
                _last_sync_packet = null;
                _marker = true;
                _first_sync = true;
                _retransmit.Clear();
                _retransmit_seqs.Clear();
            }

            var req = CreateRequest("RECORD", "rtsp://" + _device.EndPoint.Address + "/" + _session_id);

            req.Headers["RTP-Info"] = string.Format("seq={0};rtptime={1}", _rtp_seq, _rtp_time);
            req.Headers["Range"] = "npt=0-";

            Log.WriteTrace("Sending RECORD");
            Log.WriteDebug("RTP-Info: seq=" + _rtp_seq + ";rtptime=" + _rtp_time);
            Log.WriteDebug("Range: npt=0-");

            var tcs = new TaskCompletionSource<Result>();

            _client.Request(req, result =>
            {
                var call_result = _ConvertStatusAndLog(result, "RECORD");
                if (call_result == Status.Success)
                {
                    _record_ok = true;

                    if (result.Value.Headers.ContainsKey("Audio-Latency"))
                    {
                        _latency = (uint)Utils.ParseInt(result.Value.Headers["Audio-Latency"]);
                    }
                    else
                    {
                        _latency = 0;
                    }
                }
                tcs.SetResult(new Result(call_result));
            });

            return await tcs.Task;
        }

        /// <summary>
        /// Sends SETRATEANCHORTIME with rate 1, the current RTP time, and the network-time fields
        /// exactly as written. Only a 200 reply counts as success.
        /// </summary>
        private Task<Result> SetRateAnchorTime()
        {
            var req = CreateRequest("SETRATEANCHORTIME", "rtsp://" + _device.EndPoint.Address + "/" + _session_id);

            var val = new NSDictionary();
            val.Add("rate", 1L);
            val.Add("rtpTime", _rtp_time);
            val.Add("networkTimeTimelineID", 1484067370472112136L);
            val.Add("networkTimeSecs", 1548L);
            val.Add("networkTimeFrac", -1842648143213101056L);
            val.Add("networkTimeFlags", 0L);

            using (var stream = new MemoryStream())
            {
                PropertyListParser.SaveAsBinary(val, stream);
                req.Data = stream.ToArray();
            }

            req.Headers["Content-Type"] = "application/x-apple-binary-plist";

            var tcs = new TaskCompletionSource<Result>();

            _client.Request(req, result =>
            {
                if (result.IsFailure)
                {
                    tcs.SetResult(result);
                    return;
                }
                if (result.Value.Status != 200)
                {
                    tcs.SetResult(Status.UnexpectedError);
                    return;
                }
                tcs.SetResult(Status.Success);
            });

            return tcs.Task;
        }

        /// <summary>
        /// When set, DACPId and ActiveRemote are copied into every later request by CreateRequest.
        /// </summary>
        public string DACPId { get; set; }

        public string ActiveRemote { get; set; }

        /// <summary>
        /// Builds every RTSP request with the common headers. A request is quiet unless debug
        /// logging is on or quiet is passed explicitly. Client-Instance and User-Agent are always
        /// set, and DACP-ID and Active-Remote only when they are non-null.
        /// </summary>
        private RTSPRequest CreateRequest(string method, string path, bool? quiet = null)
        {
            var req = new RTSPRequest(method, path) { Quiet = quiet != null ? quiet.Value : !Log.IsDebugEnabled };

            req.Headers["Client-Instance"] = _client_id;

            if (DACPId != null)
                req.Headers["DACP-ID"] = DACPId;

            if (ActiveRemote != null)
                req.Headers["Active-Remote"] = ActiveRemote;

            req.Headers["User-Agent"] = _user_agent;

            return req;
        }
        #endregion

        #region PIN Authentication

        /// <summary>
        /// Asks the device to start a PIN pairing; the reply is ignored and success is reported
        /// immediately.
        /// </summary>
        private void PairPinStart(ResultCallback cb_result)
        {
            var req = CreateRequest("POST", "/pair-pin-start");
            _client.Request(req, (_) => { });

            cb_result(new Result(Status.Success));
        }

        /// <summary>
        /// Three-message legacy PIN pairing. Message 1 sends method pin and the client id and gets
        /// back the SRP public value pk and a salt. Message 2 sends the client's SRP public value
        /// and proof. Message 3 sends this client's Ed25519 public key, encrypted with AES-GCM
        /// under a key and IV derived from the SRP session key. Any step that fails stops with its
        /// mapped status.
        /// </summary>
        private void PairSetupPin(ResultCallback cb_result)
        {
            var req = CreateRequest("POST", "/pair-setup-pin");

            var dict = new Dictionary<string, object>();
            dict["method"] = "pin";
            dict["user"] = System.Text.Encoding.ASCII.GetString(_client_device_id);
            var bplist = new BinaryPlist(dict).ToArray();

            // Checked after the message-1 plist is built, but before any key is generated or any
            // request is sent.
            if (_password == null)
            {
                cb_result(Status.InvalidOperation);
                return;
            }
            if (_pubkey == null || _privkey == null)
            {
                var seed = new byte[32];
                _rng.GetBytes(seed);
                // Generated keys are stored in the fields, so the later PairVerify and PairSetup3
                // calls use them.
                Chaos.NaCl.Ed25519.KeyPairFromSeed(out _pubkey, out _privkey, seed);
            }
            var password = System.Text.Encoding.ASCII.GetBytes(_password);
            req.Data = bplist;

            req.Headers["Content-Type"] = "application/x-apple-binary-plist";

            Log.WriteTrace("Sending pair-setup-pin #1");

            _client.Request(req, result1 =>
            {
                var call_result = _ConvertStatusAndLog(result1, "pair-setup-pin #1");

                if (call_result != Status.Success)
                {
                    cb_result(call_result);
                    return;
                }

                Dictionary<string, byte[]> resp_dict;
                // TryParseBinary must succeed. The pk and salt entries are then read directly, so
                // a reply lacking either of them throws.
                var real_bplist = BinaryPlist.TryParseBinary(result1.Value.Data, out resp_dict);

                if (!real_bplist)
                {
                    Log.WriteWarning("pair-setup-pin #1 failed to parse: {0} {1}", result1.Value.Status, result1.Value.StatusText);
                    cb_result(new Result(Status.InvalidRemoteData));
                    return;
                }

                // SRP with the client id as the user and the password as the secret, using the
                // device's pk and salt from message 1.
                var srp_client = SRP6ClientSession.CreateAirplay1(_client_device_id, password, resp_dict["pk"], resp_dict["salt"]);

                dict = new Dictionary<string, object>();
                dict["pk"] = srp_client.ClientPK;
                dict["proof"] = srp_client.ClientProof;
                bplist = new BinaryPlist(dict).ToArray();

                req = CreateRequest("POST", "/pair-setup-pin");
                req.Data = bplist;
                req.Headers["Content-Type"] = "application/x-apple-binary-plist";

                Log.WriteTrace("Sending pair-setup-pin #2");

                _client.Request(req, result2 =>
                {
                    call_result = _ConvertStatusAndLog(result2, "pair-setup-pin #2");
                    if (call_result != Status.Success)
                    {
                        cb_result(call_result);
                        return;
                    }

                    Dictionary<string, byte[]> resp_dict2;

                    if (!BinaryPlist.TryParseBinary(result2.Value.Data, out resp_dict2))
                    {
                        Log.WriteWarning("pair-setup-pin #2 failed to parse: {0} {1}", result2.Value.Status, result2.Value.StatusText);
                        cb_result(new Result(Status.InvalidRemoteData));
                        return;
                    }


                    // The key and the IV are each the first 16 bytes of SHA-512 over a label
                    // followed by the SRP session key, with a different label for each.
                    using (var sha512 = SHA512.Create())
                    {
                        var s = Encoding.ASCII.GetBytes("Pair-Setup-AES-Key");
                        var c = new byte[s.Length + srp_client.SessionKey.Length];
                        Buffer.BlockCopy(s, 0, c, 0, s.Length);
                        Buffer.BlockCopy(srp_client.SessionKey, 0, c, s.Length, srp_client.SessionKey.Length);

                        var session = sha512.ComputeHash(c);

                        var aeskey = new byte[16];
                        Buffer.BlockCopy(session, 0, aeskey, 0, 16);

                        var s2 = Encoding.ASCII.GetBytes("Pair-Setup-AES-IV");
                        var c2 = new byte[s2.Length + srp_client.SessionKey.Length];
                        Buffer.BlockCopy(s2, 0, c2, 0, s2.Length);
                        Buffer.BlockCopy(srp_client.SessionKey, 0, c2, s2.Length, srp_client.SessionKey.Length);

                        var session2 = sha512.ComputeHash(c2);

                        var aesiv = new byte[16];
                        Buffer.BlockCopy(session2, 0, aesiv, 0, 16);

                        // The IV's last byte is incremented with no carry into earlier bytes, so
                        // 0xFF becomes 0x00.
                        aesiv[aesiv.Length - 1]++;

                        // AES-GCM with a 128-bit tag, encrypting the 32-byte public key.
                        var gcm = new GcmBlockCipher(new AesEngine());
                        var aeadParams = new AeadParameters(new KeyParameter(aeskey), 128, aesiv);
                        gcm.Init(forEncryption: true, parameters: aeadParams);

                        var data = new byte[32];
                        Buffer.BlockCopy(_pubkey, 0, data, 0, 32);

                        // epk takes the first 32 output bytes, and authTag takes whatever follows
                        // the part that ProcessBytes wrote, which is the tail produced by DoFinal.
                        var enc = new byte[gcm.GetOutputSize(data.Length)];
                        var enc_len = gcm.ProcessBytes(data, 0, data.Length, enc, 0);
                        gcm.DoFinal(enc, enc_len);

                        var epk = new byte[32];
                        Buffer.BlockCopy(enc, 0, epk, 0, 32);

                        var authtag = new byte[enc.Length - enc_len];
                        Buffer.BlockCopy(enc, enc_len, authtag, 0, authtag.Length);

                        dict = new Dictionary<string, object>();
                        dict["epk"] = epk;
                        dict["authTag"] = authtag;
                        bplist = new BinaryPlist(dict).ToArray();

                        req = CreateRequest("POST", "/pair-setup-pin");
                        req.Data = bplist;
                        req.Headers["Content-Type"] = "application/x-apple-binary-plist";

                        Log.WriteTrace("Sending pair-setup-pin #3");

                        _client.Request(req, result3 =>
                        {
                            call_result = _ConvertStatusAndLog(result3, "pair-setup-pin #3");
                            cb_result(call_result);
                        });
                    }
                });
            });
        }

        /// <summary>
        /// Legacy pair-verify using a fresh X25519 key pair and the long-term Ed25519 key. The
        /// shared X25519 secret yields an AES key and IV, each the first 16 bytes of SHA-512 over a
        /// label plus the secret. Message 2 carries this client's signature over both X25519 public
        /// keys, encrypted with AES-CTR. _pubkey and _privkey must already be set.
        /// </summary>
        private async Task<Result> PairVerify()
        {
            var our_privkey = new byte[32];
            _rng.GetBytes(our_privkey);
            var our_pubkey = new byte[32];
            Org.BouncyCastle.Math.EC.Rfc7748.X25519.GeneratePublicKey(our_privkey, 0, our_pubkey, 0);

            // A 4-byte prefix whose first byte is 0x01, then the ephemeral key and _pubkey: 68
            // bytes in total when _pubkey is 32 bytes.
            var out_data = new byte[4 + our_pubkey.Length + _pubkey.Length];

            out_data[0] = 0x01;
            Buffer.BlockCopy(our_pubkey, 0, out_data, 4, our_pubkey.Length);
            Buffer.BlockCopy(_pubkey, 0, out_data, 4 + our_pubkey.Length, _pubkey.Length);

            var req = CreateRequest("POST", "/pair-verify");

            req.Data = out_data;
            req.Headers["Content-Type"] = "application/octet-stream";

            var tcs = new TaskCompletionSource<Result>();
            Log.WriteTrace("Sending pair-verify #1");

            _client.Request(req, result1 =>
            {
                var call_result = _ConvertStatusAndLog(result1, "pair-verify #1");
                if (call_result != Status.Success)
                {
                    tcs.SetResult(call_result);
                    return;
                }

                var their_pubkey = new byte[32];
                var their_proof = new byte[64];

                // The reply holds the device's 32-byte X25519 public key followed by a 64-byte
                // proof, so it must be at least 96 bytes; shorter data makes BlockCopy throw.
                Buffer.BlockCopy(result1.Value.Data, 0, their_pubkey, 0, their_pubkey.Length);
                Buffer.BlockCopy(result1.Value.Data, their_pubkey.Length, their_proof, 0, their_proof.Length);

                var ikm = new byte[32];
                Org.BouncyCastle.Math.EC.Rfc7748.X25519.ScalarMult(our_privkey, 0, their_pubkey, 0, ikm, 0);

                using (var sha512 = SHA512.Create())
                {
                    var s = Encoding.ASCII.GetBytes("Pair-Verify-AES-Key");
                    var c = new byte[s.Length + ikm.Length];
                    Buffer.BlockCopy(s, 0, c, 0, s.Length);
                    Buffer.BlockCopy(ikm, 0, c, s.Length, ikm.Length);

                    var session = sha512.ComputeHash(c);

                    var aeskey = new byte[16];
                    Buffer.BlockCopy(session, 0, aeskey, 0, 16);

                    var s2 = Encoding.ASCII.GetBytes("Pair-Verify-AES-IV");
                    var c2 = new byte[s2.Length + ikm.Length];
                    Buffer.BlockCopy(s2, 0, c2, 0, s2.Length);
                    Buffer.BlockCopy(ikm, 0, c2, s2.Length, ikm.Length);

                    var session2 = sha512.ComputeHash(c2);

                    var aesiv = new byte[16];
                    Buffer.BlockCopy(session2, 0, aesiv, 0, 16);

                    // Signed with the long-term Ed25519 private key over our ephemeral key
                    // followed by the device's key.
                    var signature2 = Ed25519.Sign(our_pubkey.Concat(their_pubkey).ToArray(), _privkey);

                    // The 128-byte input is the 64-byte device proof followed by the 64-byte
                    // client signature. Encrypting the whole buffer and keeping only bytes 64–127
                    // means the client signature is encrypted with counter blocks 4 to 7.
                    var signature = their_proof.Concat(signature2).ToArray();

                    var aes2 = System.Security.Cryptography.Aes.Create();
                    aes2.Key = aeskey;
                    var stream = new byte[signature.Length];
                    var enc = new byte[signature.Length];

                    //AES counter mode requires us to encrypt the current counter state internally for each block, increment said counter state, then xor our plaintext/ciphertext with that encrypted counter state
                    for (int i=0; i < signature.Length; i += aes2.BlockSize / 8)
                    {
                        // Each pass encrypts the counter with ECB to get the next 16 keystream
                        // bytes, then adds one to the 16-byte counter as a big-endian number with
                        // carry; for example ...00 FF becomes ...01 00. The 128 bytes take eight
                        // blocks.
                        aes2.EncryptEcb(aesiv.AsSpan(0, 16), stream.AsSpan(i, 16), PaddingMode.None);
                        for (int j = 15, carry = 1; j >= 0; j--)
                        {
                            carry += (aesiv[j]);
                            aesiv[j] = ((byte)(carry));
                            carry >>= 8;
                        }
                    }

                    for (int i =0; i < signature.Length;i++)
                    {
                        enc[i] = (byte)(signature[i] ^ stream[i]);
                    }

                    // Message 2 is four zero bytes followed by the 64 encrypted signature bytes.
                    var request_data = new byte[signature2.Length + 4];
                    Buffer.BlockCopy(enc, their_proof.Length, request_data, 4, signature2.Length);

                    var req2 = CreateRequest("POST", "/pair-verify");
                    req2.Data = request_data;
                    req2.Headers["Content-Type"] = "application/octet-stream";

                    Log.WriteTrace("Sending pair-verify #2");

                    _client.Request(req2, result2 =>
                    {
                        call_result = _ConvertStatusAndLog(result2, "pair-verify #2");
                        tcs.SetResult(call_result);
                    });
                }
            });

            return await tcs.Task;
        }

        #endregion

        #region PAIRING

        /// <summary>
        /// Decides which pairing to run and returns its status; already paired returns Success.
        /// With a password, a previous homekit pairing (and the flag on) leads to PairHomekit,
        /// which falls back to PairLegacy or PinConnect on InvalidProtocolVersion. Otherwise
        /// PairLegacy runs: NotFound may become Success or be followed by PairHomekit, and other
        /// failures may try PairHomekit or be ignored, depending on flags. Without a password,
        /// transient pairing runs if the device supports it; otherwise the result is Success.
        /// </summary>
        private async Task<Result> Pair()
        {
            Log.WriteDebug("pairing start, airplay device features: {0:X}, _pairing_ok? {1}, _password != null? {2}, features & supports transientpairing: {3}", (ulong)_device.Features, _pairing_ok, _password != null, (_device.Features & AirPlayFeatureFlags.SupportsTransientPairing));
            Result res;
            if (_pairing_ok)
            {
                res = Status.Success;
            }
            else if (_password != null)
            {
                if (_last_pairing_type == "homekit" && Bits.Get("zalsabex.broker.transport.airplay.enable_homekit_pairing").GetBool(true))
                {
                    res = await PairHomekit();

                    if (res.Status == Status.InvalidProtocolVersion)
                    {
                        if (Bits.Get("zalsabex.broker.transport.airplay_fallback_to_full_legacy_pairing").GetBool(true))
                            res = await PairLegacy();
                        else
                            res = await this.PinConnect();
                    }
                }
                else
                {
                    res = await this.PairLegacy();
                    if (res.Status == Status.NotFound)
                    {
                        if (Bits.Get("zalsabex.broker.transport.airplay_skip_pinconnect_on_notfound").GetBool(false))
                        {
                            res = new Result(Status.Success);
                        }
                        else if (Bits.Get("zalsabex.broker.transport.airplay_try_homekit_pairing_on_notfound").GetBool(true))
                        {
                            res = await PairHomekit();
                        }
                    } else if (res.IsFailure && Bits.Get("zalsabex.broker.transport.airplay_try_homekit_pairing_after_pinconnect").GetBool(true))
                    {
                        res = await PairHomekit();
                    } else if (res.IsFailure && Bits.Get("zalsabex.broker.transport.airplay_ignore_pinconnect_failure").GetBool(false))
                    {
                        res = new Result(Status.Success);
                    }
                }
            }
            else if ((_device.Features & AirPlayFeatureFlags.SupportsTransientPairing) != 0)
            {
                res = await PairTransient();
            }
            else
            {
                res = Status.Success;
            }

            // Applied last and overrides every pairing outcome; either flag turns any result into
            // Success, and both are off by default.
            if (Bits.Get("zalsabex.broker.transport.airplay.ignore_pairing_failure").GetBool(false))
                res = Status.Success;
            else if (Bits.Get("zalsabex.broker.transport.airplay.ignore_pairing_failure_for_mfi_devices").GetBool(false))
                res = Status.Success;

            return res;
        }


        #region LEGACY PAIRING

        /// <summary>
        /// With stored keys, it first tries PairVerify alone. PinConnect runs when that returns
        /// Unauthorized, or when no keys exist, since the initial value is Unauthorized. Other
        /// verify failures, such as NotFound, are returned without a PIN attempt.
        /// </summary>
        private async Task<Result> PairLegacy()
        {
            Log.WriteDebug("starting legacy pairing");
            Result res = new Result(Status.Unauthorized);
            if (_pubkey != null && _privkey != null)
                res = await PairVerify();
            if (res.Status == Status.Unauthorized)
                res = await PinConnect();
            if (res.IsSuccess)
                OnPaired("legacy");

            return res;
        }

        #endregion

        #region TRANSIENT PAIRING

        /// <summary>
        /// Can first try PairVerifyTransient with the stored public key. By default a failure there
        /// is returned at once, and a success continues into setup unless the return-on-success
        /// flag is on. The transient setup is PairSetup1 then PairSetup2 with the fixed PIN;
        /// PairSetup2 switches the RTSP channel to ChaCha20-Poly1305, and success is recorded
        /// through OnPaired.
        /// </summary>
        private async Task<Result> PairTransient()
        {
            Log.WriteDebug("starting transient pairing");
            if (_pubkey != null && _privkey != null && Bits.Get("zalsabex.broker.transport.airplay.send_pairverify_for_transient_pairing").GetBool(true))
            {
                var verifyres = await PairVerifyTransient();
                if (verifyres.IsFailure && Bits.Get("zalsabex.broker.transport.airplay.return_after_pairverifytransient_failure").GetBool(true))
                    return verifyres;

                if (verifyres.IsSuccess && Bits.Get("zalsabex.broker.transport.airplay.return_after_pairverifytransient_success").GetBool(false))
                    return verifyres;
            }

            var pair1_res = await this.PairSetup1();
            Log.WriteDebug("got response to first PairSetup request: {0}", pair1_res);
            if (pair1_res.IsFailure)
                return pair1_res;

            var pair2_res = await this.PairSetup2(pair1_res.Value);
            Log.WriteDebug("got response to second PairSetup request: {0}", pair2_res);
            if (pair2_res.IsFailure)
                return pair2_res;

            OnPaired("transient");

            return Status.Success;
        }

        #endregion

        #region HOMKIT PAIRING

        /// <summary>
        /// First tries PairVerifyHomeKit with the stored long-term keys and returns on success.
        /// Otherwise it runs the full non-transient setup (TLV states 1, 3 and 5, through
        /// PairSetup1, PairSetup2 and PairSetup3) with _password as the PIN, verifies again and
        /// records the homekit type. Any failing step returns its status.
        /// </summary>
        private async Task<Result> PairHomekit()
        {
            Log.WriteDebug("starting homekit pairing");
            if (_pubkey != null && _privkey != null)
            {
                var verifyres = await PairVerifyHomeKit();
                if (verifyres.IsSuccess)
                    return verifyres;
            }

            var pair1_res = await this.PairSetup1(false);
            Log.WriteDebug("got response to first PairSetup request: {0}", pair1_res);
            if (pair1_res.IsFailure)
                return pair1_res;

            var pair2_res = await this.PairSetup2(pair1_res.Value, false);
            Log.WriteDebug("got response to second PairSetup request: {0}", pair2_res);
            if (pair2_res.IsFailure)
                return pair2_res;

            var pair3_res = await this.PairSetup3();
            Log.WriteDebug("got response to third PairSetup request: {0}", pair3_res);
            if (pair3_res.IsFailure)
                return pair3_res;

            var verifyres2 = await PairVerifyHomeKit();
            if (verifyres2.IsFailure)
                return verifyres2;

            OnPaired("homekit");

            return Status.Success;
        }

        #endregion

        /// <summary>
        /// Sends pair-setup TLV state 1 with method 0, plus flags 0x10 when transient; X-Apple-HKP
        /// is 4 for transient pairing and 3 otherwise. The whole response is returned so that
        /// PairSetup2 can read the device's SRP public key and salt from it.
        /// </summary>
        private async Task<Result<RTSPResponse>> PairSetup1(bool istransient = true)
        {
            var req = CreateRequest("POST", "/pair-setup");

            req.Headers["X-Apple-HKP"] = istransient ? "4" : "3";
            req.Headers["X-Apple-Client-Name"] = "Zalsabex";
            req.Headers["Content-Type"] = "application/octet-stream";

            var tlv = new TLV();
            tlv.AddValue(TLVType.State, new byte[] { 0x01 });
            tlv.AddValue(TLVType.Method, new byte[] { 0x00 });
            if (istransient)
            {
                tlv.AddValue(TLVType.Flags, new byte[] { 0x10 });
            }

            req.Data = tlv.Encode();

            Log.WriteTrace("Sending pair-setup #1");

            var tcs = new TaskCompletionSource<Result<RTSPResponse>>();
            _client.Request(req, async result =>
            {
                var call_result = _ConvertStatusAndLog(result, "pair-setup #1");
                if (call_result != Status.Success)
                {
                    tcs.SetResult(call_result);
                    return;
                }

                // The reply TLV is only logged here; PairSetup2 decodes it again from the returned
                // response.
                var resp_tlv = TLV.Decode(result.Value.Data);

                foreach (var kv in resp_tlv)
                {
                    Log.WriteDebug($"key: {kv.Key}, val: {string.Join("", kv.Value.Select(x => x.ToString("X2")))}");
                }

                tcs.SetResult(result);
            });

            var res = await tcs.Task;

            return res;
        }

        /// <summary>
        /// Reads PublicKey and Salt from the first reply, returning InvalidRemoteData if either is
        /// missing. It then runs SRP with the user "Pair-Setup" and the PIN, and sends state 3 with
        /// the client's public key and proof. Any exception thrown while preparing the request
        /// becomes InvalidOperation.
        /// </summary>
        private async Task<Result<RTSPResponse>> PairSetup2(RTSPResponse pair1_resp, bool istransient = true)
        {
            try
            {
                var req = CreateRequest("POST", "/pair-setup");

                var pair1_tlv = TLV.Decode(pair1_resp.Data);
                foreach (var kv in pair1_tlv)
                {
                    Log.WriteDebug($"key: {kv.Key}, val: {string.Join("", kv.Value.Select(x => x.ToString("X2")))}");
                }

                if (!pair1_tlv.TryGetValue(TLVType.PublicKey, out var serverpubkey))
                {
                    Log.WriteDebug("PairSetup request 1 failed.  Couldn't find public key in response");
                    return Status.InvalidRemoteData;
                }
                if (!pair1_tlv.TryGetValue(TLVType.Salt, out var salt))
                {
                    Log.WriteDebug("PairSetup request 1 failed.  Couldn't find salt in response");
                    return Status.InvalidRemoteData;
                }

                var pin = (istransient) ? "3939" : _password;

                var client = SRP6ClientSession.CreateAirplay2(Encoding.ASCII.GetBytes("Pair-Setup"), Encoding.ASCII.GetBytes(pin), serverpubkey, salt);
                _shared_secret = client.SessionKey;

                // The whole SRP session key goes into _shared_secret and its first 32 bytes into
                // _session_key, so the SRP key must be at least 32 bytes long.
                _session_key = new byte[32];
                Buffer.BlockCopy(client.SessionKey, 0, _session_key, 0, _session_key.Length);

                req.Headers["X-Apple-HKP"] = istransient ? "4" : "3";
                req.Headers["X-Apple-Client-Name"] = "Zalsabex";
                req.Headers["Content-Type"] = "application/octet-stream";

                var tlv = new TLV();
                tlv.AddValue(TLVType.State, new byte[] { 0x03 });
                tlv.AddValue(TLVType.PublicKey, client.ClientPK);
                tlv.AddValue(TLVType.Proof, client.ClientProof);

                req.Data = tlv.Encode();

                Log.WriteTrace("Sending pair-setup #2");

                var tcs = new TaskCompletionSource<Result<RTSPResponse>>();
                _client.Request(req, result =>
                {
                    var call_result = _ConvertStatusAndLog(result, "pair-setup #2");
                    if (call_result != Status.Success)
                    {
                        tcs.SetResult(call_result);
                        return;
                    }

                    var resp_tlv = TLV.Decode(result.Value.Data);

                    foreach (var kv in resp_tlv)
                    {
                        Log.WriteDebug($"key: {kv.Key}, val: {string.Join("", kv.Value.Select(x => x.ToString("X2")))}");
                    }
                    // Only in transient mode is the RTSP channel encrypted from here on, with the
                    // full SRP session key; the non-transient flow switches later, in
                    // PairVerifyHomeKit.
                    if (istransient)
                        _client.InitEncryption(AudioPacketEncryptionType.ChaChaPoly, _shared_secret);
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
        /// Sends state 5: an inner TLV of client id, signature and long-term public key, encrypted
        /// with ChaCha20-Poly1305. The signed value and the encryption key are both 32-byte
        /// HKDF-SHA512 outputs from _shared_secret, each with its own salt and info labels. The
        /// signature covers the signed value, the client id and _pubkey. The reply must contain
        /// encrypted data, which is checked for presence only. Exceptions thrown before the request
        /// is sent become InvalidOperation.
        /// </summary>
        private async Task<Result> PairSetup3()
        {

            try
            {
                var req = CreateRequest("POST", "/pair-setup");

                var ltpksaltbytes = System.Text.Encoding.ASCII.GetBytes("Pair-Setup-Controller-Sign-Salt");
                var ltpksender = System.Text.Encoding.ASCII.GetBytes("Pair-Setup-Controller-Sign-Info");


                var ltpk = System.Security.Cryptography.HKDF.DeriveKey(HashAlgorithmName.SHA512, _shared_secret, 32, ltpksaltbytes, ltpksender);

                var signature = Ed25519.Sign(CreateDeviceInfo(ltpk, _pubkey), _privkey);


                var innertlv = new TLV();
                innertlv.AddValue(TLVType.Identifier, _client_device_id);
                innertlv.AddValue(TLVType.Signature, signature);
                innertlv.AddValue(TLVType.PublicKey, _pubkey);
                var encryptsalt = System.Text.Encoding.ASCII.GetBytes("Pair-Setup-Encrypt-Salt");
                var encryptsender = System.Text.Encoding.ASCII.GetBytes("Pair-Setup-Encrypt-Info");

                var ltk = System.Security.Cryptography.HKDF.DeriveKey(HashAlgorithmName.SHA512, _shared_secret, 32, encryptsalt, encryptsender);


                var innerencode = innertlv.Encode();
                // Room for the ciphertext plus the 16-byte Poly1305 tag that follows it.
                var innerencrypted = new byte[innerencode.Length + 16];

                var aad_nonce = new byte[12];
                // The nonce is four zero bytes followed by an 8-byte message label, the same
                // layout PairVerifyHomeKit uses.
                Buffer.BlockCopy(System.Text.Encoding.ASCII.GetBytes("PS-Msg05"), 0, aad_nonce, 4, 8);
                var chacha = new ChaCha20Poly1305(ltk);
                chacha.Encrypt(aad_nonce, innerencode.AsSpan(0, innerencode.Length), innerencrypted.AsSpan(0, innerencode.Length), innerencrypted.AsSpan(innerencode.Length, 16));

                req.Headers["X-Apple-HKP"] = "3";
                req.Headers["X-Apple-Client-Name"] = "Zalsabex";
                req.Headers["Content-Type"] = "application/octet-stream";

                var outertlv = new TLV();
                outertlv.AddValue(TLVType.State, new byte[] { 0x05 });
                outertlv.AddValue(TLVType.EncryptedDataWithTag, innerencrypted);

                req.Data = outertlv.Encode();

                Log.WriteTrace("Sending pair-setup #3");

                var tcs = new TaskCompletionSource<Result>();
                _client.Request(req, result =>
                {
                    var call_result = _ConvertStatusAndLog(result, "pair-setup #1");
                    if (call_result != Status.Success)
                    {
                        tcs.SetResult(call_result);
                        return;
                    }

                    var resp_tlv = TLV.Decode(result.Value.Data);

                    foreach (var kv in resp_tlv)
                    {
                        Log.WriteDebug($"key: {kv.Key}, val: {string.Join("", kv.Value.Select(x => x.ToString("X2")))}");
                    }

                    if (!resp_tlv.TryGetValue(TLVType.EncryptedDataWithTag, out var verify_result))
                    {
                        Log.WriteDebug("pair-setup #3 failed.  Couldn't find encrypted data in response");
                        tcs.SetResult(Status.InvalidRemoteData);
                        return;
                    }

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

        /// <summary>
        /// Sends a single pair-verify state 1 carrying the stored long-term public key and the
        /// transient headers. No reply body is parsed; only the mapped status is returned.
        /// </summary>
        private async Task<Result> PairVerifyTransient()
        {
            var req = CreateRequest("POST", "/pair-verify");

            req.Headers["X-Apple-HKP"] = "4";
            req.Headers["X-Apple-PD"] = "1";
            req.Headers["X-Apple-Client-Name"] = "Zalsabex";
            req.Headers["Content-Type"] = "application/octet-stream";

            var tlv = new TLV();
            tlv.AddValue(TLVType.State, new byte[] { 0x01 });
            tlv.AddValue(TLVType.PublicKey, _pubkey);

            req.Data = tlv.Encode();

            Log.WriteTrace("Sending pair-verify");

            var tcs = new TaskCompletionSource<Result>();
            _client.Request(req, async result =>
            {
                var call_result = _ConvertStatusAndLog(result, "pair-verify");
                if (call_result != Status.Success)
                {
                    tcs.SetResult(call_result);
                    return;
                }

                tcs.SetResult(result);
            });

            return await tcs.Task;
        }

        /// <summary>
        /// Two-round pair-verify with a fresh X25519 key pair. Round 1 sends the ephemeral public
        /// key. The reply's public key gives the shared secret, which becomes _session_key, and the
        /// reply's encrypted part, decrypted under an HKDF-SHA512 key with the nonce label
        /// PV-Msg02, must contain an Identifier and a Signature. Round 2 sends this client's id and
        /// an Ed25519 signature, encrypted under the same key with the label PV-Msg03. After a
        /// successful round 2 the RTSP channel is encrypted with _session_key.
        /// </summary>
        private async Task<Result> PairVerifyHomeKit()
        {
            var our_privkey = new byte[32];
            _rng.GetBytes(our_privkey);
            var our_pubkey = new byte[32];
            Org.BouncyCastle.Math.EC.Rfc7748.X25519.GeneratePublicKey(our_privkey, 0, our_pubkey, 0);

            var req = CreateRequest("POST", "/pair-verify");

            req.Headers["X-Apple-HKP"] = "3";
            req.Headers["Content-Type"] = "application/octet-stream";

            var tlv = new TLV();
            tlv.AddValue(TLVType.State, new byte[] { 0x01 });
            tlv.AddValue(TLVType.PublicKey, our_pubkey);

            req.Data = tlv.Encode();

            var tcs = new TaskCompletionSource<Result>();
            Log.WriteTrace("Sending pair-verify #1");
            _client.Request(req, result =>
            {
                var call_result = _ConvertStatusAndLog(result, "pair-verify #1");
                if (call_result != Status.Success)
                {
                    tcs.SetResult(call_result);
                    return;
                }

                var resp_tlv = TLV.Decode(result.Value.Data);

                foreach (var kv in resp_tlv)
                {
                    Log.WriteDebug($"key: {kv.Key}, val: {string.Join("", kv.Value.Select(x => x.ToString("X2")))}");
                }

                if (!resp_tlv.TryGetValue(TLVType.PublicKey, out var pubkey))
                {
                    Log.WriteDebug("PairVerify request 1 failed.  Couldn't find public key in response");
                    tcs.SetResult(Status.InvalidRemoteData);
                    return;
                }

                if (!resp_tlv.TryGetValue(TLVType.EncryptedDataWithTag, out var encdata))
                {
                    Log.WriteDebug("PairVerify request 1 failed.  Couldn't find encrypted data in response");
                    tcs.SetResult(Status.InvalidRemoteData);
                    return;
                }

                var pair_verify_key = new byte[32];
                Org.BouncyCastle.Math.EC.Rfc7748.X25519.ScalarMult(our_privkey, 0, pubkey, 0, pair_verify_key, 0);

                // An existing array is overwritten in place; when none exists, the X25519 output
                // array itself becomes the session key. Either way, _session_key ends up as the
                // 32-byte shared secret.
                if (_session_key == null)
                {
                    _session_key = pair_verify_key;
                }
                else
                {
                    Buffer.BlockCopy(pair_verify_key, 0, _session_key, 0, 32);
                }

                var info = System.Text.Encoding.ASCII.GetBytes("Pair-Verify-Encrypt-Info");
                var salt = System.Text.Encoding.ASCII.GetBytes("Pair-Verify-Encrypt-Salt");

                var session_key_derived = System.Security.Cryptography.HKDF.DeriveKey(HashAlgorithmName.SHA512, _session_key, 32, salt, info);

                var nonce = new byte[12];
                Buffer.BlockCopy(System.Text.Encoding.ASCII.GetBytes("PV-Msg02"), 0, nonce, 4, 8);

                var chacha = new ChaCha20Poly1305(session_key_derived);

                // The last 16 bytes of the encrypted field are the Poly1305 tag, and the rest
                // decrypts to a TLV.
                var dec = new byte[encdata.Length - 16];
                chacha.Decrypt(nonce, encdata.AsSpan(0, encdata.Length - 16), encdata.AsSpan(encdata.Length - 16, 16), dec);
                var tlv_resp = TLV.Decode(dec);

                if (!tlv_resp.TryGetValue(TLVType.Identifier, out var responseid))
                {
                    Log.WriteDebug("PairVerify request 1 failed.  Couldn't find deviceid in response");
                    tcs.SetResult(Status.InvalidRemoteData);
                    return;
                }

                if (!tlv_resp.TryGetValue(TLVType.Signature, out var responsesig))
                {
                    Log.WriteDebug("PairVerify request 1 failed.  Couldn't find signature in response");
                    tcs.SetResult(Status.InvalidRemoteData);
                    return;
                }

                // The signature covers our ephemeral key, the client id and the device's ephemeral
                // key, in that order.
                var signature = Ed25519.Sign(CreateDeviceInfo(our_pubkey, pubkey), _privkey);

                session_key_derived = System.Security.Cryptography.HKDF.DeriveKey(HashAlgorithmName.SHA512, _session_key, 32, salt, info);

                nonce = new byte[12];
                Buffer.BlockCopy(System.Text.Encoding.ASCII.GetBytes("PV-Msg03"), 0, nonce, 4, 8);

                var device_info = new TLV();
                device_info.AddValue(TLVType.Identifier, _client_device_id);
                device_info.AddValue(TLVType.Signature, signature);

                dec = device_info.Encode();
                encdata = new byte[dec.Length + 16];
                // Encrypted with the same derived key as the decryption above; only the nonce
                // label differs.
                chacha.Encrypt(nonce, dec.AsSpan(0, dec.Length), encdata.AsSpan(0, dec.Length), encdata.AsSpan(dec.Length, 16));

                var req2 = CreateRequest("POST", "/pair-verify");

                var tlv2 = new TLV();
                tlv2.AddValue(TLVType.State, new byte[] { 0x03 });
                tlv2.AddValue(TLVType.EncryptedDataWithTag, encdata);

                req2.Headers["X-Apple-HKP"] = "3";
                req2.Headers["X-Apple-Client-Name"] = "Zalsabex";
                req2.Headers["Content-Type"] = "application/octet-stream";

                req2.Data = tlv2.Encode();

                Log.WriteTrace("Sending pair-verify #2");

                _client.Request(req2, result2 =>
                {
                    var call_result2 = _ConvertStatusAndLog(result2, "pair-verify #2");
                    if (call_result2 != Status.Success)
                    {
                        tcs.SetResult(call_result2);
                        return;
                    }

                    var resp_tlv2 = TLV.Decode(result2.Value.Data);

                    foreach (var kv in resp_tlv2)
                    {
                        Log.WriteDebug($"key: {kv.Key}, val: {string.Join("", kv.Value.Select(x => x.ToString("X2")))}");
                    }

                    // messages sent encrypted from here
                    _client.InitEncryption(AudioPacketEncryptionType.ChaChaPoly, _session_key);

                    tcs.SetResult(result2);
                });
            });

            return await tcs.Task;
        }

        /// <summary>
        /// Concatenates the given key material, the client id and a public key into the blob that
        /// pairing signs. With 32-byte keys and the 16-byte client id, the blob is 80 bytes.
        /// </summary>
        private byte[] CreateDeviceInfo(byte[] device_x, byte[] pubkey)
        {
            var info = new byte[device_x.Length + _client_device_id.Length + pubkey.Length];
            Buffer.BlockCopy(device_x, 0, info, 0, device_x.Length);
            Buffer.BlockCopy(_client_device_id, 0, info, device_x.Length, _client_device_id.Length);
            Buffer.BlockCopy(pubkey, 0, info, device_x.Length + _client_device_id.Length, pubkey.Length);

            Log.WriteDebug("device_info: \n{0}", Utils.ToXxd(info));

            return info;
        }

        /// <summary>
        /// Sends GET /info with a plist qualifier asking for txtAirPlay. The reply is logged and
        /// returned as it is.
        /// </summary>
        private Task<Result> Info()
        {
            Log.WriteInfo("REQUESTING INFO");

            var req = CreateRequest("GET", "/info");

            req.Headers["Content-Type"] = "application/x-apple-binary-plist";

            var val = new NSDictionary();
            var val2 = new NSArray(1);
            val2.Add("txtAirPlay");
            val.Add("qualifier", val2);

            using (var stream = new MemoryStream())
            {
                PropertyListParser.SaveAsBinary(val, stream);
                req.Data = stream.ToArray();
            }

            var tcs = new TaskCompletionSource<Result>();

            _client.Request(req, result =>
            {
                Log.WriteDebug("got response to info request: {0}", result);
                LogXmlPlist(result);
                tcs.SetResult(result);
            });

            return tcs.Task;
        }

        /// <summary>
        /// POSTs /feedback and reports the mapped status; the reply body is only logged.
        /// </summary>
        public void Feedback(ResultCallback cb_result)
        {
            Log.WriteDebug("Sending /feedback request");

            var req = CreateRequest("POST", "/feedback");

            _client.Request(req, result =>
            {
                Log.WriteDebug("got response to feedback request: {0}", result);
                LogXmlPlist(result);
                var call_result = _ConvertStatusAndLog(result, "feedback");
                cb_result(call_result);
            });
        }

        /// <summary>
        /// Sends OPTIONS * with the fixed Apple-Challenge value and any stored digest header. Any
        /// reply carrying Apple-Response switches packet encryption to AES. A Public header is
        /// returned as method names, with commas removed and split on spaces; for example
        /// "ANNOUNCE, SETUP, RECORD" gives three names. A 401 with a password and no digest yet
        /// builds one from the realm and nonce in WWW-Authenticate and repeats the request once.
        /// </summary>
        private void Options(ResultCallback<IList<string>> cb_result)
        {
            Log.WriteInfo("REQUESTING OPTIONS *");

            var req = CreateRequest("OPTIONS", "*");

            if (_auth_header != null)
                req.Headers["Authorization"] = _auth_header;

            req.Headers["Apple-Challenge"] = "09KF45soMYmvj6dpsUGiIg";

            _client.Request(req, result =>
            {
                var call_result = _ConvertStatusAndLog(result, "OPTIONS");
                if (result.IsSuccess)
                {
                    if (result.Value.Headers.ContainsKey("Apple-Response"))
                    {
                        _encryption_type = AudioPacketEncryptionType.AES;
                    }
                    string options;
                    if (result.Value.Headers.TryGetValue("Public", out options))
                    {
                        var vals = options.Replace(",", "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        cb_result(new Result<IList<string>>(vals));
                    }
                    else if (result.Value.Status == 401)
                    {

                        // A second 401 after a digest was sent, or any 401 without a password,
                        // ends as Unauthorized, which _Connect answers by pairing.
                        if (_auth_header != null || _password == null)
                        {
                            cb_result(new Result<IList<string>>(Status.Unauthorized));
                        }
                        else
                        {
                            string auth_header_value;
                            if (result.Value.Headers.TryGetValue("WWW-Authenticate", out auth_header_value))
                            {
                                string realm = null;
                                // A missing realm or nonce stays null, which string.Format writes
                                // as empty text in both the hash input and the header.
                                var realm_regex = new Regex("realm=\"([^\"]+)\"");
                                var realm_match = realm_regex.Match(auth_header_value);
                                if (realm_match.Success)
                                {
                                    realm = realm_match.Groups[1].Value;
                                }

                                string nonce = null;
                                var nonce_regex = new Regex("nonce=\"([^\"]+)\"");
                                var nonce_match = nonce_regex.Match(auth_header_value);
                                if (nonce_match.Success)
                                {
                                    nonce = nonce_match.Groups[1].Value;
                                }

                                var username = "iTunes";
                                var method = "OPTIONS";
                                var uri = "*";
                                var response_hash = ComputeHttpDigest(realm, username, _password, method, uri, nonce);

                                _auth_header = string.Format("Digest username=\"{0}\", realm=\"{1}\", nonce=\"{2}\", uri=\"{3}\", response=\"{4}\"", username, realm, nonce, uri, response_hash);

                                Options(cb_result);
                            }
                            else
                            {
                                cb_result(new Result<IList<string>>(call_result));
                            }
                        }
                    }
                    else
                    {
                        cb_result(new Result<IList<string>>(call_result));
                    }
                }
                else
                {
                    cb_result(new Result<IList<string>>(call_result));
                }
            });
        }

        #endregion

        #region HELPERS

        /// <summary>
        /// Lowercase hex MD5 of the ASCII bytes of s; Encoding.ASCII turns characters outside ASCII
        /// into '?'.
        /// </summary>
        private string MD5(string s)
        {
            var data = System.Text.Encoding.ASCII.GetBytes(s);
            var md5_data = System.Security.Cryptography.MD5.Create().ComputeHash(data);

            var builder = new StringBuilder();

            foreach (var b in md5_data)
            {
                builder.Append(b.ToString("x2"));
            }

            return builder.ToString();
        }

        /// <summary>
        /// HTTP digest response without qop: the MD5 of user:realm:password and the MD5 of
        /// method:uri, then the MD5 of the first hash, the nonce and the second hash joined by
        /// colons.
        /// </summary>
        private string ComputeHttpDigest(string realm, string username, string password, string method, string uri, string nonce)
        {
            var partHash1 = MD5(string.Format("{0}:{1}:{2}", username, realm, password));
            var partHash2 = MD5(string.Format("{0}:{1}", method, uri));

            var result = MD5(string.Format("{0}:{1}:{2}", partHash1, nonce, partHash2));

            return result;
        }

        #endregion

        #region LOGGING


        /// <summary>
        /// Only when debug logging is on, re-parses a 200 reply whose content type is a binary
        /// plist and logs it as XML; any other reply is skipped.
        /// </summary>
        private void LogXmlPlist(Result<RTSPResponse> result)
        {
            if (!Log.IsDebugEnabled)
                return;

            string content_type;
            if (result.IsSuccess && result.Value.Status == 200 && result.Value.Headers.TryGetValue("Content-Type", out content_type) && content_type == "application/x-apple-binary-plist")
            {
                var val = (NSDictionary)PropertyListParser.Parse(result.Value.Data);
                Log.WriteDebug("got plist: {0}", val.ToXmlPropertyList());
            }
        }

        #endregion

        /// <summary>
        /// P/Invoke entry points of the native ALAC encoder library, all cdecl. The encoder is
        /// created from frames per packet, sample rate, bits per sample and channel count; encode
        /// turns PCM bytes into alac_data and returns the encoded length; delete releases the
        /// handle.
        /// </summary>
        private static class Native
        {
            [DllImport("applealac", EntryPoint = "applealac_encoder_new", CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr applealac_encoder_new(int frames_per_packet, int samplerate, int bitspersample, int channels);

            [DllImport("applealac", EntryPoint = "applealac_encoder_delete", CallingConvention = CallingConvention.Cdecl)]
            public static extern void applealac_encoder_delete(IntPtr encoder);

            [DllImport("applealac", EntryPoint = "applealac_encoder_encode", CallingConvention = CallingConvention.Cdecl)]
            public static extern int applealac_encoder_encode(IntPtr encoder, byte[] pcm_data, int pcm_size, byte[] alac_data);
        }
    }
}
