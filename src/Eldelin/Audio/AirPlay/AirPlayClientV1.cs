/*
 * Streams 44.1 kHz, 16-bit stereo PCM to a network audio receiver. An RTSP session (RTSPClientV1)
 * first connects, runs optional pairing or verification, and checks OPTIONS. It then sends
 * ANNOUNCE, SETUP and RECORD, after which WriteFrames passes each PCM buffer through a native
 * encoder and sends the result as an RTP packet over UDP. Each session opens three UDP sockets: a
 * timing socket that answers the receiver's NTP-style timing requests, a control socket that sends
 * sync packets and serves retransmit requests from a history of recent packets, and an audio
 * socket for outgoing RTP. The required call order is Connect, then Prepare_44100_16_2, then
 * WriteFrames; metadata, image and position updates go out only after RECORD has succeeded.
 * NewSession rebuilds the sockets and the RTSP client, and Dispose releases them and the native
 * encoder exactly once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

using Base;
using Eldelin.Audio.Mdns;

using BinaryPlist = Zalsabex.Text.BinaryPlist;
using DMAPEncoder = Zalsabex.Text.DMAPEncoder;

namespace Eldelin.Audio.AirPlay
{
    public class AirPlayClientV1 : IAirPlayClient
    {
        /// <summary>
        /// P/Invoke entry points into a native encoder library, all using the Cdecl convention. The
        /// encoder handle is created in the constructor, used by WriteFrames and freed once in
        /// Dispose.
        /// </summary>
        private static class Native
        {
            /// <summary>
            /// The constructor calls this only with FramesPerPacket, 44100, 16 and 2, and
            /// WriteFrames relies on those settings.
            /// </summary>
            [System.Runtime.InteropServices.DllImport( "applealac", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
            public static extern System.IntPtr applealac_encoder_new( int frames_per_packet, int samplerate, int bitspersample, int channels );
            [System.Runtime.InteropServices.DllImport( "applealac", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
            public static extern void applealac_encoder_delete( System.IntPtr encoder );
            /// <summary>
            /// WriteFrames treats the returned int as the number of encoded bytes written into
            /// alac_data, and uses it to size the RTP payload.
            /// </summary>
            [System.Runtime.InteropServices.DllImport( "applealac", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
            public static extern int applealac_encoder_encode( System.IntPtr encoder, byte[] pcm_data, int pcm_size, byte[] alac_data );
        }

        private Logger Log = new Logger("airplay/client", "airplaydebug", "zalsabex.broker.transport.airplay_debug", null, null, null, false);
        /// <summary>
        /// Holds the receiver's endpoint and its capability flags (RequiresVerification,
        /// RequiresAuthSetup), which Connect and Prepare_44100_16_2 consult; because the field is
        /// readonly, NewSession always reconnects to the same device.
        /// </summary>
        private readonly AirPlayDeviceData _device;

        /// <summary>
        /// Set only by Dispose; OnDisconnected, the Connect callback, Flush and WriteFrames check
        /// it so they stop working on a disposed client.
        /// </summary>
        private bool _isdisposed = false;
        /// <summary>
        /// Guards session rebuild, disposal, the RTP counters changed by WriteFrames and Record,
        /// and lookups in the retransmit history.
        /// </summary>
        private object _lock = new object();
        private string _username = "AirTunes";
        private string _user_agent = "iTunes/12.6 (Macintosh; OS X 10.12.4)";
        /// <summary>
        /// NewSession sets this to the current UTC ticks; it is the last path segment of every
        /// session-level RTSP URL and appears in the SDP origin line.
        /// </summary>
        private string _session_id = null;
        private string _session_version = null;
        /// <summary>
        /// Regenerated by NewSession and sent as Client-Instance on every request built by
        /// CreateRequest.
        /// </summary>
        private string _client_id = null;
        private RTSPClientV1 _client = null;
        /// <summary>
        /// Timing socket: NewSession binds it, SETUP advertises its local port as timing_port, and
        /// it both receives timing requests and sends the replies.
        /// </summary>
        private Socket _timing_insock = null;
        private byte[] _timing_recv_buf = new byte[4096];
        /// <summary>
        /// Control socket: SETUP advertises its local port as control_port; it receives retransmit
        /// requests and also sends the sync packets built in WriteFrames.
        /// </summary>
        private Socket _control_insock = null;
        private byte[] _control_recv_buf = new byte[4096];
        /// <summary>
        /// Sends RTP audio from any free local port; ev_control_process also uses it to resend
        /// packets from the retransmit history.
        /// </summary>
        private Socket _audio_outsock = null;
        /// <summary>
        /// Ports taken from the Transport header of the SETUP reply; they stay zero until SETUP
        /// succeeds and are reset by NewSession and Dispose. Sync packets go to _control_port and
        /// audio to _server_port.
        /// </summary>
        private int _control_port = 0;
        private int _server_port = 0;
        /// <summary>
        /// Stage flags: OPTIONS accepted, ports parsed, and RECORD answered with 200. Teardown
        /// clears the last two but leaves _connect_ok set.
        /// </summary>
        private bool _connect_ok = false;
        private bool _setup_ok = false;
        private bool _record_ok = false;
        /// <summary>
        /// Volume in dB. It is stored while not recording, and Record sends it once RECORD
        /// succeeds.
        /// </summary>
        private double _volume = 0.0;

        /// <summary>
        /// Sets the RTP marker bit on the next audio packet; Record and a successful Flush raise
        /// it, and every WriteFrames call clears it.
        /// </summary>
        private bool _marker = false;
        /// <summary>
        /// When true, the next WriteFrames call may send a sync packet marked as the first one
        /// (byte 0 = 0x90) before its audio packet.
        /// </summary>
        private bool _first_sync = false;
        private ushort _rtp_seq = 0; // RTP sequence number
        private uint _rtp_time = 0; // RTP timestamp
        private uint _latency = 0;
        /// <summary>
        /// Time of the last sync packet sent. Null lets the next WriteFrames call send a sync
        /// packet at once; otherwise a new one is sent only after more than one second has passed.
        /// </summary>
        private DateTime? _last_sync_packet = null;
        /// <summary>
        /// Distance in RTP timestamp units that is subtracted from _rtp_time in sync packets and in
        /// the rtptime of SET_PARAMETER requests; at 44100 frames per second, 88200 is two seconds.
        /// </summary>
        private const int BufferLength = 88200;
        /// <summary>
        /// Number of recent audio packets kept for resending; it also caps how many packets a
        /// single retransmit request can cause.
        /// </summary>
        private const int RetransmitHistory = 1000;
        /// <summary>
        /// The queue records sequence numbers in the order they were stored, so the oldest can be
        /// evicted from _retransmit, which maps a sequence number (0 to 65535 as an int) to the
        /// exact packet bytes that were sent.
        /// </summary>
        private Queue<int> _retransmit_seqs = new Queue<int>();
        private Dictionary<int, byte[]> _retransmit = new Dictionary<int, byte[]>();
        /// <summary>
        /// Scratch output buffer for the encoder, reused for every packet and read only while _lock
        /// is held.
        /// </summary>
        private byte[] _alacbuf = new byte[4096];
        private IntPtr _alac_encoder;
        /// <summary>
        /// Chosen once per client and written into bytes 8 to 11 of every audio packet, so it stays
        /// the same across NewSession and Record.
        /// </summary>
        private int _sync_source_identifier;
        /// <summary>
        /// The wall-clock instant put into the first sync packet, and the number of frames counted
        /// since then; later sync packets take their NTP time from these two values rather than
        /// from the clock.
        /// </summary>
        private DateTime _first_sync_time;
        private long _frames_since_first_sync;

        /// <summary>
        /// Used both for PIN pairing in PairSetupPin and for the digest answer to a 401 from
        /// OPTIONS; when it is null, a 401 fails at once with Unauthorized.
        /// </summary>
        private string _password;
        /// <summary>
        /// Built after the first 401 and attached to every later OPTIONS request; once it is set, a
        /// further 401 is reported as Unauthorized and not retried.
        /// </summary>
        private string _auth_header;
        /// <summary>
        /// Static, so all instances share them; Encrypt uses them as the AES IV and key.
        /// </summary>
        private static readonly byte[] _iv = new byte[16];
        private static readonly byte[] _aes_key = new byte[16];

        /// <summary>
        /// Set when an OPTIONS reply carries an Apple-Response header; after that, ANNOUNCE adds
        /// the key attributes and WriteFrames encrypts every payload.
        /// </summary>
        private bool _encrypt;
        /// <summary>
        /// Long-term Ed25519 key pair for pairing. It comes from the constructor or is generated in
        /// PairSetupPin when either half is null; PairVerify sends _pubkey and signs with _privkey.
        /// </summary>
        private byte[] _pubkey;
        private byte[] _privkey;

        private const string _aes_base64 = "VjVbxWcmYgbBbhwBNpMk4Y5ZLQtShT874FfqJNIHK84qBU6YTxAjzeOTmblMupFC7CAxGZZMtNHm8TWWYWyVusi6yfC2tGBw5KGUKVrSN6pN7BaNqXDr0jhFC3clmJJiuNq8jApQacYI9NxmOPLQHh71Xj1T1Vd6cUInj6eXR5oLf1JqnoGBpaTKsOSQjpuehVqKPqLv0D0UGOWAs5mEiL5nSFRmK3cjRfsW4boR/H2v7tSSTYeU3dm2dtitgFtmzUdEWg+ep6enBv+stk9afYFkC4hQ+RALWjGpx6sr1IHhepaw2etot0bYQX5a7CkwaZkqyQS5nh3tukcPrlElKo";
        private const string _iv_base64 = "ePRBLI0XN5ArFaaz7ncNZw";

        /// <summary>
        /// Frames per encoded packet. The same value is passed to the encoder, appears as the first
        /// fmtp value in ANNOUNCE, and is added to the frame count on every WriteFrames call.
        /// </summary>
        public const int FramesPerPacket = 352;

        /// <summary>
        /// Raised by OnDisconnected after it has disposed the client.
        /// </summary>
        public event Action<IAirPlayClient> Disconnected;
        public event Action<string> Paired;
        /// <summary>
        /// Runs when the RTSP connection reports a disconnect. The event is raised only by a call
        /// that performed the disposal itself; after an explicit Dispose, this returns early and
        /// Disconnected does not fire.
        /// </summary>
        private void OnDisconnected()
        {
            lock (_lock) {
                if (_isdisposed) {
                    return;
                }
                else {
                    Dispose();
                }
            }

            // The delegate is copied to a local before the null check so that an unsubscribe
            // cannot happen between check and call; the handler runs outside _lock.
            var transport_cb = Disconnected;
            if (transport_cb != null) {
                transport_cb(this);
            }
        }
        /// <summary>
        /// Opens sockets and the RTSP client through NewSession but does not connect; Connect must
        /// be called before anything is sent.
        /// </summary>
        public AirPlayClientV1( MdnsDiscovery discovery, AirPlayDeviceData device, string password = null, byte[] pubkey = null, byte[] privkey = null )
        {
            _sync_source_identifier = Utils.Random.Next();
            _device = device;
            _password = password;
            _pubkey = pubkey;
            _privkey = privkey;
            _alac_encoder = Native.applealac_encoder_new( FramesPerPacket, 44100, 16, 2 );

            NewSession();
        }

        /// <summary>
        /// Disposes the previous RTSP client and closes the previous sockets before opening new
        /// ones, and resets ports and stage flags. The RTP counters are left alone because Record
        /// randomizes them again.
        /// </summary>
        public void NewSession()
        {
            lock (_lock) {

                if (_client != null) {
                    _client.Dispose();
                }

                if (_timing_insock != null) {
                    _timing_insock.Close();
                }
                if (_control_insock != null) {
                    _control_insock.Close();
                }
                if (_audio_outsock != null) {
                    _audio_outsock.Close();
                }

                _control_port = _server_port = 0;
                _connect_ok = _setup_ok = _record_ok = false;

                // Port 6002 is tried first, and any port is used if that bind throws. Setup reads
                // the port that was actually bound from LocalEndPoint, so either outcome works.
                _timing_insock = new Socket( AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp );
                try {
                    _timing_insock.Bind( new IPEndPoint( IPAddress.Any, 6002 ) );
                }
                catch {
                    _timing_insock.Bind( new IPEndPoint( IPAddress.Any, 0 ) );
                }
                // The receive loop starts only after the field holds the new socket, because the
                // loop ends as soon as _timing_insock no longer refers to the socket it was
                // started with.
                _TimingBeginRecv( _timing_insock );

                _audio_outsock = new Socket( AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp );
                _audio_outsock.Bind( new IPEndPoint( IPAddress.Any, 0 ) );

                // Same scheme as the timing socket, with 6001 as the preferred port.
                _control_insock = new Socket( AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp );
                try {
                    _control_insock.Bind( new IPEndPoint( IPAddress.Any, 6001 ) );
                }
                catch {
                    _control_insock.Bind( new IPEndPoint( IPAddress.Any, 0 ) );
                }
                _ControlBeginRecv( _control_insock );

                _client = new RTSPClientV1( _device.EndPoint );
                // Any disconnect of the RTSP connection disposes this whole client through
                // OnDisconnected.
                _client.Disconnected += d => OnDisconnected();

                _client_id = Guid.NewGuid().ToString( "N" ).Substring( 0, 16 ); // MUST be 64 bit random hex string (16-length hex string)
                // The session id is made from UTC ticks, so each NewSession gives the RTSP URLs a
                // new path segment.
                _session_id = DateTime.UtcNow.Ticks.ToString();
                _session_version = "0";
            }
        }

        /// <summary>
        /// Only disconnects the RTSP client; the sockets and the encoder are released by Dispose.
        /// </summary>
        public void Disconnect()
        {
            if (_client != null) {
                _client.Disconnect();
            }
        }

        /// <summary>
        /// Receive loop for the control socket. After each packet is handled, the finally block
        /// starts the next receive, so one bad packet does not stop the loop. The loop ends when
        /// NewSession has replaced the socket (identity check) or when the closed socket throws
        /// ObjectDisposedException, which is caught quietly. _control_recv_buf is shared, but only
        /// one receive is pending at a time because the next starts after processing.
        /// </summary>
        private void _ControlBeginRecv( Socket sock )
        {
            if (_control_insock != sock) { return; }

            // This sender value only satisfies BeginReceiveFrom's ref parameter; the real sender
            // comes from EndReceiveFrom.
            EndPoint sender = new IPEndPoint( 0, 0 );
            sock.BeginReceiveFrom(_control_recv_buf, 0, _control_recv_buf.Length, SocketFlags.None, ref sender, ar => {
                try {
                    if (_control_insock != sock) { return; }
                    try {
                        int bytesread = 0;
                        EndPoint ep = new IPEndPoint( 0, 0 );
                        bytesread = sock.EndReceiveFrom( ar, ref ep );
                        ev_control_process( (IPEndPoint)ep, _control_recv_buf, bytesread );
                    }
                    catch (ObjectDisposedException)
                    {
                    }
                    catch (Exception e)
                    {
                        Log.WriteWarning("in _ControlBeginRecv async cb: " + e.Message);
                    }
                    finally
                    {
                        // A new receive starts even after an error. After Dispose has closed the
                        // socket, this call throws ObjectDisposedException, which the outer catch
                        // absorbs, and the loop ends.
                        _ControlBeginRecv(sock);
                    }
                }
                catch (ObjectDisposedException)
                {
                }
                catch (Exception e2)
                {
                    Log.WriteWarning("in _ControlBeginRecv: " + e2.Message);
                }
            }, this);
        }

        /// <summary>
        /// Same loop shape as _ControlBeginRecv, for timing requests.
        /// </summary>
        private void _TimingBeginRecv( Socket sock )
        {
            if (_timing_insock != sock) { return; }

            EndPoint ep = new IPEndPoint( 0, 0 );
            sock.BeginReceiveFrom( _timing_recv_buf, 0, _timing_recv_buf.Length, SocketFlags.None, ref ep, ( ar ) => {
                try {
                    // The receive time is taken before any other work, so the reply's receive
                    // timestamp is as close to arrival as the callback allows.
                    DateTime t = DateTime.UtcNow;
                    if (_timing_insock != sock) { return; }
                    try {
                        int bytesread = 0;
                        EndPoint ep2 = new IPEndPoint( 0, 0 );
                        bytesread = sock.EndReceiveFrom( ar, ref ep2 );
                        ev_timing_process( (IPEndPoint)ep2, _timing_recv_buf, bytesread, t );
                    }
                    catch (ObjectDisposedException)
                    {
                    }
                    catch (Exception e)
                    {
                        Log.WriteWarning("in _TimingBeginRecv async cb: " + e.Message);
                    }
                    finally
                    {
                        _TimingBeginRecv(sock);
                    }
                }
                catch (ObjectDisposedException)
                {
                }
                catch (Exception e2)
                {
                    Log.WriteWarning("in _TimingBeginRecv: " + e2.Message);
                }
            }, this );
        }

        /// <summary>
        /// Accepts only 32-byte packets that start with 0x80 0xD2. The reply reuses the 8-byte
        /// header with byte 1 changed, copies the request's transmit timestamp (bytes 24 to 31)
        /// into bytes 8 to 15 as the origin time, and then writes the receive time at 16 and the
        /// send time at 24.
        /// </summary>
        private void ev_timing_process( IPEndPoint ep, byte[] buf, int bytesread, DateTime recv_time )
        {
            Log.WriteDebug("GOT TIMING PACKET FROM " + ep?.ToString() + "\n" + Utils.ToXxd(buf, 0, bytesread).Trim());
            if (bytesread != 32 || buf[0] != 0x80 || buf[1] != 0xD2) {
                Log.WriteWarning("ignoring invalid timing packet");
                return;
            }

            byte[] resp = new byte[32];
            Buffer.BlockCopy(buf, 0, resp, 0, 8);
            // 211 is 0xD3, the reply type sent for the 0xD2 request checked above.
            resp[1] = 211;
            Buffer.BlockCopy(buf, 24, resp, 8, 8);

            IPEndPoint ep1 = ep;
            WriteNTPTime( resp, 16, recv_time );
            WriteNTPTime( resp, 24, DateTime.UtcNow );
            try {
                _timing_insock.SendTo( resp, ep1 );
                Log.WriteDebug("responded to timing packet: " + ep1?.ToString() + "\n" + Utils.ToXxd(resp, 0, 32));
            }
            catch (Exception e)
            {
                Log.WriteWarning("failed to send rtp timing packet: {0} ({1})", e.Message, ep1);
            }
        }

        /// <summary>
        /// Writes a 64-bit big-endian NTP timestamp: whole seconds since 1900-01-01 UTC, then the
        /// fraction of a second scaled to 32 bits. For example, half a second past a whole second
        /// gives 5,000,000 ticks, and 0.5 × 4294967295 truncates to 2147483647 (0x7FFFFFFF).
        /// </summary>
        private void WriteNTPTime( byte[] buf, int off, DateTime now )
        {
            DateTime jan1st1900 = new DateTime( 1900, 1, 1, 0, 0, 0, DateTimeKind.Utc );

            UInt32 secs = (UInt32)(now - jan1st1900).TotalSeconds;
            UInt32 frac = (UInt32)(((now - jan1st1900).Ticks % TimeSpan.TicksPerSecond) / (double)TimeSpan.TicksPerSecond * UInt32.MaxValue);

            buf[off] = (byte)((secs >> 24) & 0xFF);
            buf[off+1] = (byte)((secs >> 16) & 0xFF);
            buf[off+2] = (byte)((secs >> 8) & 0xFF);
            buf[off+3] = (byte)((secs & 0xFF));

            buf[off+4] = (byte)((frac >> 24) & 0xFF);
            buf[off+5] = (byte)((frac >> 16) & 0xFF);
            buf[off+6] = (byte)((frac >> 8) & 0xFF);
            buf[off+7] = (byte)((frac & 0xFF));
        }

        /// <summary>
        /// Handles only packets of at least 8 bytes whose byte 1 is 0xD5; bytes 4 and 5 give the
        /// first lost sequence number and bytes 6 and 7 the count, both big-endian. For example, 00
        /// 0A 00 03 resends sequences 10, 11 and 12. Resends go from the audio socket to the device
        /// address and _server_port, not back to the requesting endpoint.
        /// </summary>
        private void ev_control_process( IPEndPoint ep, byte[] buf, int bytesread )
        {
            Log.WriteDebug("GOT CONTROL PACKET (bytes=" + bytesread.ToString() + ") FROM " + ep?.ToString() + "\n" + Utils.ToXxd(buf, 0, bytesread).Trim());
            if (bytesread >= 8 && buf[1] == 0xD5) { // retransmit packet
                int seqno = (buf[4] << 8) | buf[5];
                int len = (buf[6] << 8) | buf[7];
                Log.WriteTrace("server lost {0} packets starting at seq {1}", len, seqno);
                // No more than RetransmitHistory packets are ever kept, so a larger count is cut
                // down to that number.
                len = Math.Min(len, RetransmitHistory);
                for (int i = seqno; i < seqno + len; i++) {
                    byte[] pkt = null;
                    // WriteFrames also holds _lock while it changes the history, so this lookup
                    // never overlaps an insert or an eviction.
                    lock (_lock) {
                        _retransmit.TryGetValue(i, out pkt);
                    }
                    if (pkt != null) {
                        try {
                            IPEndPoint ep2 = new IPEndPoint(_device.EndPoint.Address, _server_port);
                            _audio_outsock.SendTo(pkt, ep2);
                            Log.WriteTrace("resent packet to " + ep2?.ToString() + " with seq " + i.ToString());
                        }
                        catch (Exception e)
                        {
                            Log.WriteWarning("failed to send rtp timing packet: {0}", e.Message);
                        }
                    }
                    else {
                        Log.WriteWarning("packet with seq {0} not found for retransmit", i);
                    }
                }
            }
        }

        /// <summary>
        /// Returns Success at once, on the calling thread, if OPTIONS was already accepted.
        /// Otherwise it connects the RTSP client and picks a path: no verification needed leads
        /// straight to OPTIONS; stored keys try pair-verify and fall back to full PIN pairing; no
        /// keys go directly to PIN pairing. If the client was disposed by the time the connection
        /// completes, the callback returns without calling cb_result.
        /// </summary>
        public void Connect(Base.ResultCallback cb_result)
        {
            // Captured before any asynchronous step so that connect and OPTIONS results can be
            // posted back to the thread that called Connect.
            var calling_thread = CallingThread.Current;
            if (_connect_ok) {
                cb_result(Status.Success);
                return;
            }

            Log.WriteTrace("Connecting to airplay server");
            _client.Connect(connect_result =>
            {
                if (_isdisposed) {
                    return;
                }

                if (!connect_result.IsSuccess)
                {
                    Log.WriteWarning("Failed to connect: {0}", connect_result);
                    calling_thread.Post(() => cb_result(connect_result), null, null);
                    return;
                }

                // Every OPTIONS outcome goes through this wrapper, so it reaches the caller's
                // thread. A pairing failure in pin_connect instead calls cb_result directly on the
                // thread that delivered the reply.
                Base.ResultCallback on_options = opts_result => calling_thread.Post(() => cb_result(opts_result), null, null);
                Action pin_connect = () => this.PinConnect(pin_result =>
                {
                    if (pin_result.IsSuccess) {
                        this.GetOptions(on_options);
                    }
                    else {
                        cb_result(pin_result);
                    }
                });

                if (!_device.RequiresVerification)
                {
                    this.GetOptions(on_options);
                }
                else if (_pubkey != null && _privkey != null)
                {
                    this.PairVerify(verify_result =>
                    {
                        if (verify_result.IsSuccess) {
                            this.GetOptions(on_options);
                        }
                        else {
                            pin_connect();
                        }
                    });
                }
                else
                {
                    pin_connect();
                }
            });
        }

        /// <summary>
        /// When quiet is null, requests are logged only while debug logging is on. Every request
        /// carries Client-Instance and User-Agent, plus DACP-ID and Active-Remote when those
        /// properties are set.
        /// </summary>
        private RTSPRequest CreateRequest(String method, String path, bool? quiet = null)
        {
            RTSPRequest req = new RTSPRequest(method, path) { Quiet = (quiet == null ? !Log.IsDebugEnabled : quiet.Value) };

            #region Required
            req.Headers["Client-Instance"] = _client_id;
            if (this.DACPId != null) {
                req.Headers["DACP-ID"] = this.DACPId;
            }
            if (this.ActiveRemote != null) {
                req.Headers["Active-Remote"] = this.ActiveRemote;
            }
            #endregion

            #region Optional
            req.Headers["User-Agent"] = _user_agent;
            #endregion

            return req;
        }

        /// <summary>
        /// Reports success at once; nothing is sent to the device.
        /// </summary>
        public void PairPinStart(Base.ResultCallback cb_result)
        {
            RTSPRequest req = this.CreateRequest("POST", "/pair-pin-start");
            cb_result(new Result(Status.Success));
        }

        /// <summary>
        /// Runs three POSTs to /pair-setup-pin. First it sends method and user as a binary plist,
        /// and the reply gives pk and salt. Next it sends the SRP client public key and proof. Last
        /// it sends this client's Ed25519 public key, encrypted with AES-GCM under a key and IV
        /// derived from the SRP session key. A transport failure is passed on unchanged, a non-200
        /// status becomes Unauthorized, and an unparsable plist becomes InvalidRemoteData.
        /// </summary>
        private void PairSetupPin(Base.ResultCallback cb_result)
        {
            RTSPRequest req = this.CreateRequest("POST", "/pair-setup-pin");
            var dict = new Dictionary<string, object>();
            dict["method"] = "pin";
            dict["user"] = "I1Y67NO1F5VFAVPG";
            var bplist = new BinaryPlist(dict).ToArray();
            // PIN pairing needs _password to be set, because it is turned into ASCII bytes for the
            // SRP session.
            var password = System.Text.Encoding.ASCII.GetBytes(_password);
            var clientid = System.Text.Encoding.ASCII.GetBytes("I1Y67NO1F5VFAVPG");

            req.Data = bplist;
            req.Headers["Content-Type"] = "application/x-apple-binary-plist";
            _client.Request(req, result1 =>
            {
                if (!result1.IsSuccess)
                {
                    cb_result(result1);
                    return;
                }

                if (result1.Value.Status != 200)
                {
                    cb_result(new Result(Status.Unauthorized));
                    return;
                }

                Dictionary<string, byte[]> val;
                if (!BinaryPlist.TryParseBinary(result1.Value.Data, out val))
                {
                    cb_result(new Result(Status.InvalidRemoteData));
                    return;
                }
                // The SRP session is built from the fixed client id, the password, and the pk and
                // salt from the first reply; if either entry is missing, the dictionary indexer
                // throws inside this callback.
                var SRPClient = new SRP6ClientSessionV1(clientid, password, val["pk"], val["salt"]);
                dict = new Dictionary<string, object>();
                dict["pk"] = SRPClient.ClientPK;
                dict["proof"] = SRPClient.ClientProof;
                bplist = new BinaryPlist(dict).ToArray();

                req = this.CreateRequest("POST", "/pair-setup-pin");
                req.Data = bplist;
                req.Headers["Content-Type"] = "application/x-apple-binary-plist";
                _client.Request(req, result2 =>
                {
                    if (!result2.IsSuccess)
                    {
                        cb_result(result2);
                        return;
                    }

                    if (result2.Value.Status != 200)
                    {
                        cb_result(new Result(Status.Unauthorized));
                        return;
                    }

                    Dictionary<string, byte[]> dict1;
                    if (!BinaryPlist.TryParseBinary(result2.Value.Data, out dict1))
                    {
                        cb_result(new Result(Status.InvalidRemoteData));
                        return;
                    }

                    // compute stuff
                    using (SHA512 SHA512Hash = SHA512.Create())
                    {
                        // The AES key is the first 16 bytes of SHA-512 over the label followed by
                        // the SRP session key; the IV below is built the same way with the IV
                        // label.
                        byte[] salt1 = Encoding.ASCII.GetBytes("Pair-Setup-AES-Key");
                        var saltedkey1 = new byte[salt1.Length + SRPClient.SessionKey.Length];
                        Buffer.BlockCopy(salt1, 0, saltedkey1, 0, salt1.Length);
                        Buffer.BlockCopy(SRPClient.SessionKey, 0, saltedkey1, salt1.Length, SRPClient.SessionKey.Length);
                        var hash = SHA512Hash.ComputeHash(saltedkey1);
                        var key = new byte[16];
                        Buffer.BlockCopy(hash, 0, key, 0, 16);

                        var salt2 = Encoding.ASCII.GetBytes("Pair-Setup-AES-IV");
                        var saltedkey2 = new byte[salt2.Length + SRPClient.SessionKey.Length];
                        Buffer.BlockCopy(salt2, 0, saltedkey2, 0, salt2.Length);
                        Buffer.BlockCopy(SRPClient.SessionKey, 0, saltedkey2, salt2.Length, SRPClient.SessionKey.Length);
                        var hash2 = SHA512Hash.ComputeHash(saltedkey2);
                        var iv = new byte[16];
                        Buffer.BlockCopy(hash2, 0, iv, 0, 16);

                        // Adds one to the IV as a big-endian counter, carrying into earlier bytes:
                        // a tail of 12 FF becomes 13 00, and the loop stops at the first byte that
                        // does not wrap to zero.
                        for (int i = iv.Length - 1; i >= 0; i--)
                        {
                            if (++iv[i] != 0)
                            {
                                break;
                            }
                        }

                        // AES-GCM with a 128-bit tag. Encrypting 32 input bytes gives 48 output
                        // bytes: epk takes the first 32, and authTag takes everything from outlen
                        // onward.
                        Org.BouncyCastle.Crypto.Modes.GcmBlockCipher gcm = new Org.BouncyCastle.Crypto.Modes.GcmBlockCipher( new Org.BouncyCastle.Crypto.Engines.AesEngine() );
                        var param = new Org.BouncyCastle.Crypto.Parameters.AeadParameters( new Org.BouncyCastle.Crypto.Parameters.KeyParameter( key ), 128, iv );
                        gcm.Init( true, param );
                        // A key pair is generated from a 32-byte random seed only when none was
                        // supplied. The new pair replaces the fields and is what the following
                        // PairVerify signs with.
                        if (_pubkey == null || _privkey == null)
                        {
                            var seed = new byte[32];
                            RandomNumberGenerator.Create().GetBytes(seed);
                            Chaos.NaCl.Ed25519.KeyPairFromSeed(out _pubkey, out _privkey, seed);
                        }
                        var input = new byte[32];
                        Buffer.BlockCopy(_pubkey, 0, input, 0, 32);
                        var output = new byte[gcm.GetOutputSize( input.Length )];
                        // ProcessBytes reports how much it has already written, and DoFinal
                        // appends the rest, including the tag, after that position.
                        var outlen = gcm.ProcessBytes( input, 0, input.Length, output, 0 );
                        gcm.DoFinal( output, outlen );
                        var epk = new byte[32];
                        Buffer.BlockCopy( output, 0, epk, 0, 32 );
                        var authTag = new byte[output.Length - outlen];
                        Buffer.BlockCopy( output, outlen, authTag, 0, authTag.Length );

                        dict = new Dictionary<string, object>();
                        dict["epk"] = epk;
                        dict["authTag"] = authTag;
                        bplist = new BinaryPlist( dict ).ToArray();

                        req = this.CreateRequest( "POST", "/pair-setup-pin" );
                        req.Data = bplist;
                        req.Headers["Content-Type"] = "application/x-apple-binary-plist";
                        _client.Request( req, result3 =>
                        {
                            if (!result3.IsSuccess) {
                                cb_result( result3 );
                                return;
                            }

                            if (result3.Value.Status != 200) {
                                cb_result( new Result( Status.Unauthorized ) );
                                return;
                            }
                            
                            Log.WriteDebug("pair-setup-pin finished");
                            cb_result( result3 );                            
                        } );
                    }
                } );
            } );
        }

        /// <summary>
        /// Runs two POSTs to /pair-verify. The first sends byte 0 = 1, three zero bytes, a fresh
        /// Curve25519 public key and the long-term Ed25519 public key. The reply's first 32 bytes
        /// are the receiver's ephemeral key, which gives the shared secret for the AES-CTR key and
        /// IV. The second POST sends the Ed25519 signature over both ephemeral keys, encrypted.
        /// Callers reach this only when _pubkey and _privkey are set.
        /// </summary>
        private void PairVerify( Base.ResultCallback cb_result )
        {
            var privkey = new byte[32];
            RandomNumberGenerator.Create().GetBytes( privkey );
            var pubkey = Chaos.NaCl.MontgomeryCurve25519.GetPublicKey( privkey );
            // With 32-byte keys, the body is 4 + 32 + 32 = 72 bytes.
            var data = new byte[4 + pubkey.Length + _pubkey.Length];
            data[0] = 1;
            Buffer.BlockCopy( pubkey, 0, data, 4, pubkey.Length );
            Buffer.BlockCopy( _pubkey, 0, data, 4 + pubkey.Length, _pubkey.Length );
            RTSPRequest req = this.CreateRequest( "POST", "/pair-verify" );
            req.Data = data;
            req.Headers["Content-Type"] = "application/octet-stream";
            this._client.Request( req, result1 =>
            {
                if (!result1.IsSuccess) {
                    cb_result( result1 );
                    return;
                }

                if (result1.Value.Status != 200) {
                    cb_result( new Result( Status.Unauthorized ) );
                    return;
                }

                // The reply must hold 32 key bytes plus at least 64 more, or it is rejected as
                // InvalidRemoteData.
                if (result1.Value.Data == null || result1.Value.Data.Length < 96) {
                    cb_result( new Result( Status.InvalidRemoteData ) );
                    return;
                }

                byte[] atss_pubkey = new byte[32];
                Buffer.BlockCopy( result1.Value.Data, 0, atss_pubkey, 0, 32 );
                var sessionkey = Chaos.NaCl.MontgomeryCurve25519.KeyExchange( atss_pubkey, privkey );

                using (SHA512 SHA512Hash = SHA512.Create())
                {
                    var salt1 = Encoding.ASCII.GetBytes("Pair-Verify-AES-Key");
                    var saltedkey1 = new byte[salt1.Length + sessionkey.Length];
                    Buffer.BlockCopy(salt1, 0, saltedkey1, 0, salt1.Length);
                    Buffer.BlockCopy(sessionkey, 0, saltedkey1, salt1.Length, sessionkey.Length);
                    var hash = SHA512Hash.ComputeHash(saltedkey1);
                    var key = new byte[16];
                    Buffer.BlockCopy(hash, 0, key, 0, 16);

                    var salt2 = Encoding.ASCII.GetBytes("Pair-Verify-AES-IV");
                    var saltedkey2 = new byte[salt2.Length + sessionkey.Length];
                    Buffer.BlockCopy(salt2, 0, saltedkey2, 0, salt2.Length);
                    Buffer.BlockCopy(sessionkey, 0, saltedkey2, salt2.Length, sessionkey.Length);
                    var hash2 = SHA512Hash.ComputeHash(saltedkey2);
                    var iv = new byte[16];
                    Buffer.BlockCopy(hash2, 0, iv, 0, 16);

                    // The signed message is this side's ephemeral public key followed by the
                    // receiver's, in that order.
                    var signature = Chaos.NaCl.Ed25519.Sign(pubkey.Concat(atss_pubkey).ToArray(), _privkey);

                    Org.BouncyCastle.Crypto.IBufferedCipher cipher = Org.BouncyCastle.Security.CipherUtilities.GetCipher( "AES/CTR/NoPadding" );
                    Org.BouncyCastle.Crypto.Parameters.ParametersWithIV ctAes = new Org.BouncyCastle.Crypto.Parameters.ParametersWithIV( Org.BouncyCastle.Security.ParameterUtilities.CreateKeyParameter( "AES", key ), iv );
                    cipher.Init( true, ctAes );
                    // The rest of the reply and then the signature go through a single CTR stream,
                    // so the signature is encrypted at the keystream position that follows the
                    // reply bytes. For a 96-byte reply, input is 64 + 64 = 128 bytes, and bytes 64
                    // to 127 hold the encrypted signature, which the blob copies.
                    var input = new byte[result1.Value.Data.Length - 32 + signature.Length];
                    var plen = cipher.ProcessBytes( result1.Value.Data, 32, result1.Value.Data.Length - 32, input, 0 );
                    plen += cipher.ProcessBytes( signature, 0, signature.Length, input, plen );
                    cipher.DoFinal();

                    // The blob is four zero bytes followed by the 64 encrypted signature bytes.
                    var blob = new byte[signature.Length + 4];
                    Buffer.BlockCopy(input, 64, blob, 4, 64);

                    req = this.CreateRequest("POST", "/pair-verify");
                    req.Data = blob;
                
                    req.Headers["Content-Type"] = "application/octet-stream";
                    _client.Request(req, result2 =>
                    {
                        if (!result2.IsSuccess)
                        {
                            cb_result( result2 );
                            return;
                        }

                        if (result2.Value.Status != 200)
                        {
                            cb_result( new Result( Status.Unauthorized ) );
                            return;
                        }
                    
                        cb_result( result2 );
                    } );
                }
            } );
        }

        /// <summary>
        /// Sends a fixed binary body and passes on only the transport status; the RTSP status code
        /// of the reply is not checked.
        /// </summary>
        public void AuthSetup( Base.ResultCallback cb_result )
        {
            RTSPRequest req = this.CreateRequest("POST", "/auth-setup");
            var data = new byte[] { 0x01, 0x59, 0x02, 0xed, 0xe9, 0x0d, 0x4e, 0xf2, 0xbd, 0x4c, 0xb6, 0x8a, 0x63, 0x30, 0x03, 0x82, 0x07, 0xa9, 0x4d, 0xbd, 0x50, 0xd8, 0xaa, 0x46, 0x5b, 0x5d, 0x8c, 0x01, 0x2a, 0x0c, 0x7e, 0x1d, 0x4e };
            req.Data = data;
            req.Headers["Content-Type"] = "application/octet-stream";
            _client.Request( req, res =>
            {
                cb_result( res.Status );
            } );
        }

        /// <summary>
        /// The connection counts as established only when the Public list contains all five
        /// required methods. If any is missing, the result is NotSupported and _connect_ok stays
        /// false. This is the only place that sets _connect_ok.
        /// </summary>
        public void GetOptions(Base.ResultCallback cb_result)
        {
            string[] required_options = new string[]{ "RECORD", "ANNOUNCE", "FLUSH", "TEARDOWN", "SETUP" };

            Log.WriteTrace("Requesting OPTIONS");
            Options(options_result =>
            {
                if (options_result.IsSuccess)
                {
                    var options = options_result.Value.ToList();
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
                }
                else
                {
                    Log.WriteWarning("Failed to get OPTIONS: {0}", options_result);
                    cb_result(options_result);
                }
            });
        }

        /// <summary>
        /// The start result is not looked at. Any failure in PairSetupPin is reported as
        /// Unauthorized; on success, a new PairVerify with the just-stored keys gives the final
        /// result.
        /// </summary>
        public void PinConnect(Base.ResultCallback cb_result)
        {
            this.PairPinStart(start_result =>
            {
                Log.WriteTrace( "pair-setup" );
                this.PairSetupPin( result =>
                {
                    if (result.IsSuccess)
                    {
                        Log.WriteTrace( "pair-setup success" );
                        this.PairVerify( r => cb_result( r ) );
                    }
                    else
                    {
                        cb_result( new Result( Status.Unauthorized ) );
                        Log.WriteTrace( "pair-setup fail" );
                    }
                } );
            } );
        }

        /// <summary>
        /// Sends OPTIONS * with a fixed Apple-Challenge header and any saved digest header. The
        /// Public header is reduced to a list by removing commas and splitting on spaces:
        /// "ANNOUNCE, SETUP, RECORD" becomes three entries. A 401 without Public triggers one
        /// digest retry through a recursive call. Any other reply without Public is
        /// InvalidRemoteData.
        /// </summary>
        private void Options(Base.ResultCallback<IList<string>> cb_result)
        {
            Log.WriteInfo("REQUESTING OPTIONS *");
            RTSPRequest req = this.CreateRequest("OPTIONS", "*");
            if (_auth_header != null) {
                req.Headers["Authorization"] = _auth_header;
            }
            req.Headers["Apple-Challenge"] = "09KF45soMYmvj6dpsUGiIg";
            _client.Request(req, (result) => {
                if (result.IsSuccess)
                {
                    if (result.Value.Headers.ContainsKey("Apple-Response")) {
                        // Only the presence of the header is checked; once set, _encrypt stays
                        // true for this object.
                        _encrypt = true;
                    }

                    string val;
                    if (result.Value.Headers.TryGetValue("Public", out val))
                    {
                        var options = val.Replace(",", "").Split(new char[] {' '}, StringSplitOptions.RemoveEmptyEntries);
                        cb_result(new Result<IList<string>>(options));
                    }
                    else if (result.Value.Status == 401)
                    {
                        // The retry happens once: after the first 401 the header is set, so a
                        // second 401 lands here as Unauthorized.
                        if (_auth_header != null || _password == null)
                        {
                            cb_result(new Result<IList<string>>(Status.Unauthorized));
                        }
                        else
                        {
                            if (result.Value.Headers.TryGetValue("WWW-Authenticate", out val))
                            {
                                string realm = null;
                                // If realm or nonce is missing from the challenge, it stays null,
                                // which string.Format writes as an empty string in both the hash
                                // input and the header.
                                Regex regex1 = new Regex("realm=\"([^\"]+)\"");
                                Match match1 = regex1.Match(val);
                                if (match1.Success)
                                {
                                    realm = match1.Groups[1].Value;
                                }

                                string nonce = null;
                                Regex regex2 = new Regex("nonce=\"([^\"]+)\"");
                                Match match2 = regex2.Match(val);
                                if (match2.Success)
                                {
                                    nonce = match2.Groups[1].Value;
                                }

                                // The digest uses this fixed user name, not the _username field
                                // used in the SDP.
                                var username = "iTunes";
                                var method = "OPTIONS";
                                var uri = "*";
                                var resp = ComputeHttpDigest(realm, username, _password, method, uri, nonce);
                                _auth_header = string.Format("Digest username=\"{0}\", realm=\"{1}\", nonce=\"{2}\", uri=\"{3}\", response=\"{4}\"", username, realm, nonce, uri, resp);

                                this.Options(cb_result);
                            }
                            else
                            {
                                cb_result(new Result<IList<string>>(Status.InvalidRemoteData));
                            }
                        }
                    }
                    else
                    {
                        cb_result(new Result<IList<string>>(Status.InvalidRemoteData));
                    }
                }
                else
                {
                    cb_result(new Result<IList<string>>(result));
                }
            } );
        }

        /// <summary>
        /// Returns the hash as lowercase hex, two characters per byte, so always 32 characters.
        /// </summary>
        private string MD5( string s )
        {
            var valueBytes = System.Text.Encoding.ASCII.GetBytes(s);
            var hashBytes = System.Security.Cryptography.MD5.Create().ComputeHash(valueBytes);
            var sb = new System.Text.StringBuilder();
            foreach (var hex in hashBytes)
                sb.Append(hex.ToString("x2"));

            return sb.ToString();
        }

        /// <summary>
        /// Digest without qop: HA1 hashes user:realm:password, HA2 hashes method:uri, and the
        /// response hashes HA1:nonce:HA2, each as hex text.
        /// </summary>
        private string ComputeHttpDigest( string realm, string username, string password, string method, string uri, string nonce )
        {
            var ha1 = MD5(string.Format("{0}:{1}:{2}", username, realm, password));
            var ha2 = MD5(string.Format("{0}:{1}", method, uri));
            var hresp = MD5(string.Format("{0}:{1}:{2}", ha1, nonce, ha2));
            return hresp;
        }

        /// <summary>
        /// Returns false without sending anything unless recording has started. Otherwise it sends
        /// a DMAP item as SET_PARAMETER and ignores the reply, so true means only that the request
        /// was handed to the RTSP client. rtptime is _rtp_time − 88200 in uint arithmetic, so
        /// _rtp_time 100000 gives 11800 and smaller values wrap modulo 2^32.
        /// </summary>
        public bool UpdateMetadata( String title, String artist, String album )
        {
            if (!_record_ok) return false;

            RTSPRequest req = this.CreateRequest("SET_PARAMETER", "rtsp://" + _device.EndPoint.Address?.ToString() + "/" + _session_id);
            req.Headers["Content-Type"] = "application/x-dmap-tagged";
            var rtptime = _rtp_time - BufferLength;
            req.Headers["RTP-Info"] = "rtptime=" + rtptime.ToString();
            DMAPEncoder dmap = new DMAPEncoder();
            dmap.Begin("mlit");
            dmap.WriteByte("mikd", 2); // itemkind
            // Null fields are sent as empty strings, and the artist is sent both as song artist
            // and as album artist.
            dmap.WriteString("asal", album ?? ""); // daap.songalbum
            dmap.WriteString("asar", artist ?? ""); // daap.songartist
            dmap.WriteString("asaa", artist ?? ""); // daap.songalbumartist
            dmap.WriteString("minm", title ?? ""); // dmap.itemname
            dmap.End("mlit");
            req.Data = dmap.ToArray();
            _client.Request(req, result => { } );

            return true;
        }

        /// <summary>
        /// Does nothing unless recording. A null image is sent as an empty image/none body; any
        /// reply is ignored.
        /// </summary>
        public void UpdateImage(Base.ByteBuffer imagebytes)
        {
            if (!_record_ok) return;

            RTSPRequest req = this.CreateRequest("SET_PARAMETER", "rtsp://" + _device.EndPoint.Address?.ToString() + "/" + _session_id);
            
            var rtptime = _rtp_time - BufferLength;
            req.Headers["RTP-Info"] = "rtptime=" + rtptime.ToString();
            if (imagebytes != null) {
                req.Headers["Content-Type"] = "image/jpeg";
                req.Data = imagebytes.ToArray();
            }
            else {
                // clear image flag
                req.Headers["Content-Type"] = "image/none";
                req.Data = new byte[0];
            }

            _client.Request(req, result => { } );
        }

        /// <summary>
        /// Sends progress as start/current/end RTP times at 44100 units per second, with null
        /// treated as 0. For example, rtptime 1,000,000, seek 10 and length 180 give addon 441,000,
        /// start 559,000, play 1,000,000 and stop 8,497,000. All values are uint and wrap.
        /// </summary>
        public bool UpdatePosition(int? length, int? seek)
        {
            if (!_record_ok) return false;

            RTSPRequest req = this.CreateRequest("SET_PARAMETER", "rtsp://" + _device.EndPoint.Address?.ToString() + "/" + _session_id);
            req.Headers["Content-Type"] = "text/parameters";
            var rtptime = _rtp_time - BufferLength;
            req.Headers["RTP-Info"] = "rtptime=" + rtptime.ToString();
            
            var addon = (uint)(44100 * (seek ?? 0));
            var start = rtptime - addon;
            var play = rtptime;
            var stop = rtptime - addon + ((uint)((length ?? 0) * 44100));
            req.StringData = string.Format("progress: {0}/{1}/{2}\r\n", start, play, stop);
            _client.Request(req, result => { } );

            return true;
        }

        /// <summary>
        /// On a disposed client, reports success without sending. RTP-Info carries the next
        /// sequence number and timestamp. After a 200 reply, the marker and first-sync flags are
        /// raised and the last sync time is cleared, so the next WriteFrames call sends a
        /// first-sync packet and a marked audio packet. Any other status becomes UnexpectedError.
        /// </summary>
        public void Flush( Base.ResultCallback cb_result )
        {
            if (_isdisposed) {
                cb_result( Status.Success );
                return;
            }

            RTSPRequest req = this.CreateRequest( "FLUSH", "rtsp://" + _device.EndPoint.Address?.ToString() + "/" + _session_id );
            req.Headers["RTP-Info"] = string.Format("seq={0};rtptime={1}", _rtp_seq, _rtp_time);

            Log.WriteTrace("Sending FLUSH");
            _client.Request( req, result =>
            {
                if (result.IsSuccess)
                {
                    if (result.Value.Status == 200)
                    {
                        Log.WriteTrace("FLUSH was successful");
                        _marker = true;
                        _first_sync = true;
                        _last_sync_packet = null;
                        cb_result( Status.Success );
                    }
                    else
                    {
                        Log.WriteWarning("FLUSH failed: {0} {1}", result.Value.Status, result.Value.StatusText);
                        cb_result( Status.UnexpectedError );
                    }
                }
                else
                {
                    Log.WriteWarning("FLUSH failed: {0}", result);
                    cb_result( result );
                }
            } );
        }

        /// <summary>
        /// The setup and record flags are cleared before the request is sent, so the update methods
        /// stop at once whatever the reply; _connect_ok stays set.
        /// </summary>
        public void Teardown(Base.ResultCallback cb_result)
        {
            RTSPRequest req = this.CreateRequest("TEARDOWN", "rtsp://" + _device.EndPoint.Address?.ToString() + "/" + _session_id);

            Log.WriteTrace("Sending TEARDOWN");

            _setup_ok = _record_ok = false;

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
            } );
        }

        /// <summary>
        /// The value is formatted with four decimals, so -15.5 is sent as "volume: -15.5000". The
        /// raw result is passed on, and the reply status is not checked.
        /// </summary>
        private void _SetVolume( double db, Base.ResultCallback cb_result )
        {
            RTSPRequest req = this.CreateRequest( "SET_PARAMETER", "rtsp://" + _device.EndPoint.Address?.ToString() + "/" + _session_id );
            req.Headers["Content-Type"] = "text/parameters";
            req.StringData = "volume: " + db.ToString("0.0000");

            Log.WriteTrace("Sending SET_PARAMETER volume {0}db", db);
            _client.Request( req, result =>
            {
                cb_result( result );
            } );
        }

        private void _GetVolume(Base.ResultCallback<RTSPResponse> cb_result)
        {
            RTSPRequest req = this.CreateRequest("GET_PARAMETER", "rtsp://" + _device.EndPoint.Address?.ToString() + "/" + _session_id);
            req.Headers["Content-Type"] = "text/parameters";
            req.StringData = "volume\n\n";

            _client.Request(req, result => {
                cb_result(result);
            });
        }

        /// <summary>
        /// The value is always stored. It is sent only while recording; otherwise the call succeeds
        /// at once and Record sends the stored value later.
        /// </summary>
        public void SetVolume( double db, Base.ResultCallback cb_result )
        {
            if (this.IsRecording)
            {
                _volume = db;
                this._SetVolume( db, cb_result );
            }
            else
            {
                _volume = db;
                cb_result(Status.Success);
            }
        }

        /// <summary>
        /// Advertises the local control and timing ports that were actually bound. The reply's
        /// Transport header is split on ';' into key=value parts, and parts without '=' are
        /// skipped: "...;server_port=6000;control_port=6001;timing_port=6002" gives all three. All
        /// three ports must parse, though timing_port is not stored.
        /// </summary>
        private void Setup( Base.ResultCallback cb_result )
        {
            RTSPRequest req = this.CreateRequest("SETUP", "rtsp://" + _device.EndPoint.Address?.ToString() + "/" + _session_id);
            req.Headers["Transport"] = string.Format("RTP/AVP/UDP;unicast;interleaved=0-1;mode=record;control_port={0};timing_port={1}",
                                                     ((IPEndPoint)_control_insock.LocalEndPoint).Port,
                                                     ((IPEndPoint)_timing_insock.LocalEndPoint).Port);
            Log.WriteTrace("Sending SETUP");

            _client.Request(req, result =>
            {
                if (result.IsSuccess)
                {
                    if (result.Value.Status == 200 && result.Value.Headers.ContainsKey("Transport"))
                    {
                        var transport = result.Value.Headers["Transport"];
                        var parts = transport.Split(';');
                        int? server_port = null;
                        int? control_port = null;
                        int? timing_port = null;
                        foreach (var part in parts)
                        {
                            int n = part.IndexOf('=');
                            if (n == -1) { continue; }
                            var k = part.Substring(0, n).Trim();
                            var v = part.Substring(n + 1).Trim();
                            int test;
                            if (k == "control_port" && Utils.TryParseInt(v, out test)) {
                                control_port = test;
                            }
                            if (k == "timing_port" && Utils.TryParseInt(v, out test)) {
                                timing_port = test;
                            }
                            if (k == "server_port" && Utils.TryParseInt(v, out test)) {
                                server_port = test;
                            }
                        }

                        if (control_port != null && server_port != null && timing_port != null) {
                            Log.WriteTrace("SETUP was successful");
                            _control_port = control_port.Value;
                            _server_port = server_port.Value;
                            _setup_ok = true;
                            cb_result(Status.Success);
                        }
                        else {
                            Log.WriteWarning("SETUP failed. Couldn't extract port information from Transport header '{0}'", transport);
                            cb_result(Status.InvalidRemoteData);
                        }
                    }
                    else
                    {
                        // Both a 200 reply without a Transport header and a non-200 reply are
                        // reported as InvalidRemoteData; only the log line differs.
                        if (result.Value.Status == 200)
                        {
                            Log.WriteWarning("SETUP failed: missing Transport header");
                            cb_result(Status.InvalidRemoteData);
                        }
                        else
                        {
                            Log.WriteWarning("SETUP failed: {0} {1}", result.Value.Status, result.Value.StatusText);
                            cb_result(Status.InvalidRemoteData);
                        }
                    }
                }
                else
                {
                    Log.WriteWarning("SETUP failed: {0}", result);
                    cb_result(result);
                }
            } );
        }

        public bool IsPrepared {
            get { return _setup_ok; }
        }
        public bool IsRecording
        {
            get { return _record_ok;  }
        }
        /// <summary>
        /// Returns Success at once if already recording. Otherwise it runs ANNOUNCE, SETUP and
        /// RECORD, each only after the previous one succeeds, and reports the first failure.
        /// AuthSetup comes first when the device requires it and the setting is on, which it is by
        /// default. Stages that already succeeded are not undone on a later failure.
        /// </summary>
        public void Prepare_44100_16_2(Base.ResultCallback cb_result)
        {
            if (_record_ok) {
                cb_result(Status.Success);
                return;
            }

            if (Bits.Get("zalsabex.broker.transport.airplay_send_authsetup").GetBool(true) && _device.RequiresAuthSetup)
            {
                AuthSetup(res =>
                {
                    if (res.IsSuccess)
                    {
                        this.Announce((announce_result) =>
                        {
                            if (announce_result.IsSuccess)
                            {
                                this.Setup((setup_result) =>
                                {
                                    if (setup_result.IsSuccess)
                                    {
                                        this.Record((record_result) =>
                                        {
                                            if (record_result.IsSuccess)
                                            {
                                                cb_result(Status.Success);
                                            }
                                            else
                                            {
                                                cb_result(record_result);
                                            }
                                        });
                                    }
                                    else
                                    {
                                        cb_result(setup_result);
                                    }
                                });
                            }
                            else
                            {
                                cb_result(announce_result);
                            }
                        });
                    }
                    else
                    {
                        // Only the status of the AuthSetup result is passed on.
                        cb_result(res.Status);
                    }
                });
            }
            else
            {
                this.Announce((announce_result) =>
                {
                    if (announce_result.IsSuccess)
                    {
                        this.Setup((setup_result) =>
                        {
                            if (setup_result.IsSuccess)
                            {
                                this.Record((record_result) =>
                                {
                                    if (record_result.IsSuccess)
                                    {
                                        cb_result(Status.Success);
                                    }
                                    else
                                    {
                                        cb_result(record_result);
                                    }
                                });
                            }
                            else
                            {
                                cb_result(setup_result);
                            }
                        });
                    }
                    else
                    {
                        cb_result(announce_result);
                    }
                });
            }
        }

        /// <summary>
        /// Only whole 16-byte blocks go through the cipher; the last len % 16 bytes are written to
        /// the output unchanged. For len 100, 96 bytes are encrypted and 4 are copied. WriteFrames
        /// takes only the first len bytes of the result.
        /// </summary>
        public byte[] Encrypt( byte[] blob, int len )
        {
            var aes = System.Security.Cryptography.Aes.Create();
            aes.KeySize = 128;
            aes.BlockSize = 128;
            aes.IV = _iv;
            aes.Key = _aes_key;
            var whole = (len / 16) * 16;
            var extra = len % 16;
            using (var crypto = new MemoryStream())
            {
                using (CryptoStream cryptoStream = new CryptoStream(crypto, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    cryptoStream.Write(blob, 0, whole);
                    cryptoStream.Flush();
                    if (extra > 0)
                    {
                        crypto.Write(blob, whole, extra);
                    }
                }
                return crypto.ToArray();
            }
        }

        /// <summary>
        /// Describes one audio stream with payload type 96. The fmtp line repeats the encoder
        /// settings, including 352 frames per packet, 16 bits, 2 channels and 44100 Hz. The origin
        /// line uses the local address of the RTSP connection and the connection line the device
        /// address. Key attributes are added only when OPTIONS switched on _encrypt.
        /// </summary>
        private void Announce( Base.ResultCallback cb_result )
        {
            RTSPRequest req = this.CreateRequest("ANNOUNCE", "rtsp://" + _device.EndPoint.Address?.ToString() + "/" + _session_id);
            req.Headers["Content-Type"] = "application/sdp";

            StringBuilder sdp = new StringBuilder();
            sdp.AppendFormat("v=0\r\n");
            sdp.AppendFormat("o={0} {1} {2} IN IP4 {3}\r\n", _username, _session_id, _session_version, _client.LocalEndPoint.Address);
            sdp.AppendFormat("s={0}\r\n", _username);
            sdp.AppendFormat("c=IN IP4 {0}\r\n", _device.EndPoint.Address);
            sdp.AppendFormat("t=0 0\r\n");
            sdp.AppendFormat("m=audio 0 RTP/AVP 96\r\n");
            sdp.AppendFormat("a=rtpmap:96 AppleLossless\r\n");
            sdp.AppendFormat("a=fmtp:96 352 0 16 40 10 14 2 255 0 0 44100\r\n");
            sdp.AppendFormat("a=min-latency:11025\r\n");
            if (_encrypt) {
                sdp.AppendFormat("a=rsaaeskey:VjVbxWcmYgbBbhwBNpMk4Y5ZLQtShT874FfqJNIHK84qBU6YTxAjzeOTmblMupFC7CAxGZZMtNHm8TWWYWyVusi6yfC2tGBw5KGUKVrSN6pN7BaNqXDr0jhFC3clmJJiuNq8jApQacYI9NxmOPLQHh71Xj1T1Vd6cUInj6eXR5oLf1JqnoGBpaTKsOSQjpuehVqKPqLv0D0UGOWAs5mEiL5nSFRmK3cjRfsW4boR/H2v7tSSTYeU3dm2dtitgFtmzUdEWg+ep6enBv+stk9afYFkC4hQ+RALWjGpx6sr1IHhepaw2etot0bYQX5a7CkwaZkqyQS5nh3tukcPrlElKo\r\n");
                sdp.AppendFormat("a=aesiv:ePRBLI0XN5ArFaaz7ncNZw\r\n");
            }
            sdp.AppendFormat("\r\n");

            req.StringData = sdp.ToString();

            Log.WriteTrace("Sending ANNOUNCE");
            Log.WriteDebug("\n" + sdp.ToString().Trim());
        
            _client.Request(req, result =>
            {
                if (result.IsSuccess)
                {
                    if (result.Value.Status == 200)
                    {
                        Log.WriteTrace("ANNOUNCE Succeeded");
                        cb_result(Status.Success);
                    }
                    else
                    {
                        Log.WriteWarning("ANNOUNCE failed: {0} {1}", result.Value.Status, result.Value.StatusText);
                        cb_result(Status.UnexpectedError);
                    }
                }
                else
                {
                    Log.WriteWarning("ANNOUNCE failed: {0}", result);
                    cb_result(result);
                }
            } );
        }
        
        /// <summary>
        /// Raises the first-sync flag. A first-sync packet is sent only once the last sync packet
        /// is more than a second old, or none has been sent; until then, WriteFrames sends no sync
        /// packet of either kind.
        /// </summary>
        public void SetFirstSync()
        {
            _first_sync = true;
        }

        /// <summary>
        /// buf holds interleaved 16-bit stereo, 4 bytes per frame, so 1408 bytes are 352 frames.
        /// Under _lock it may build a first-sync packet, then encodes, builds the RTP packet,
        /// stores it for retransmit, may build a periodic sync packet, and advances the sequence
        /// number and timestamp. Sends happen after the lock is released. It throws
        /// ObjectDisposedException after Dispose.
        /// </summary>
        public void WriteFrames( byte[] buf )
        {
            int nframes = buf.Length / 4;

            byte[] syncpkt = null;
            byte[] rtp_audio_pkt = null;
            lock (_lock) {

                if (_isdisposed) {
                    throw new ObjectDisposedException("AirPlayClient");
                }

                var now_time = DateTime.UtcNow;
                if (_first_sync && (_last_sync_packet == null || (now_time - _last_sync_packet.Value).TotalSeconds > 1.0))
                {
                    syncpkt = new byte[20];
                    // In this block _first_sync is true, so byte 0 is always 0x90; byte 1 = 0xD4
                    // marks a sync packet, and bytes 2 and 3 hold the fixed value 7.
                    syncpkt[0] = (byte)(_first_sync ? 0x90 : 0x80);
                    syncpkt[1] = 0xD4;
                    syncpkt[2] = 0;
                    syncpkt[3] = 7;
                    // With _rtp_time 500000, bytes 4 to 7 get 411800, bytes 8 to 15 the current
                    // NTP time, and bytes 16 to 19 get 500000.
                    uint offset = _rtp_time - BufferLength;
                    uint now = _rtp_time;
                    syncpkt[4] = (byte)((offset >> 24) & 0xFF);
                    syncpkt[5] = (byte)((offset >> 16) & 0xFF);
                    syncpkt[6] = (byte)((offset >> 8) & 0xFF);
                    syncpkt[7] = (byte)((offset) & 0xFF);
                    // This instant and a frame count reset to zero become the base for later sync
                    // packets, which extrapolate time from frames sent rather than reading the
                    // clock.
                    WriteNTPTime( syncpkt, 8, _first_sync_time = DateTime.UtcNow );
                    _frames_since_first_sync = 0;
                    syncpkt[16] = (byte)((now >> 24) & 0xFF);
                    syncpkt[17] = (byte)((now >> 16) & 0xFF);
                    syncpkt[18] = (byte)((now >> 8) & 0xFF);
                    syncpkt[19] = (byte)((now) & 0xFF);
                    Log.WriteTrace("Sending first sync packet rtptime={0} synctime={1}", offset, now);
                    _last_sync_packet = now_time;
                    _first_sync = false;
                }

                // _alacbuf can be reused because both the encoder call and the copy out of it
                // happen while _lock is held.
                int alac_size = Native.applealac_encoder_encode( _alac_encoder, buf, buf.Length, _alacbuf );

                // The 12-byte RTP header is version 2 (0x80), then payload type 96 with the marker
                // bit, a 16-bit sequence number, a 32-bit timestamp and the 32-bit sync source id,
                // all big-endian.
                rtp_audio_pkt = new byte[alac_size + 12];
                rtp_audio_pkt[0] = 0x80;
                rtp_audio_pkt[1] = (byte)(96 | (_marker ? 0x80 : 0) );
                rtp_audio_pkt[2] = (byte)((_rtp_seq >> 8) & 0xFF);
                rtp_audio_pkt[3] = (byte)(_rtp_seq & 0xFF);
                rtp_audio_pkt[4] = (byte)((_rtp_time >> 24) & 0xFF);
                rtp_audio_pkt[5] = (byte)((_rtp_time >> 16) & 0xFF);
                rtp_audio_pkt[6] = (byte)((_rtp_time >> 8) & 0xFF);
                rtp_audio_pkt[7] = (byte)((_rtp_time & 0xFF));
                rtp_audio_pkt[8] = (byte)((_sync_source_identifier >> 24) & 0xFF);
                rtp_audio_pkt[9] = (byte)((_sync_source_identifier >> 16) & 0xFF);
                rtp_audio_pkt[10] = (byte)((_sync_source_identifier >> 8) & 0xFF);
                rtp_audio_pkt[11] = (byte)((_sync_source_identifier & 0xFF));

                if (_encrypt) {

                    // Only alac_size bytes of the encrypted result are copied into the packet.
                    Buffer.BlockCopy(this.Encrypt(_alacbuf, alac_size), 0, rtp_audio_pkt, 12, alac_size);
                }
                else {
                    Buffer.BlockCopy(_alacbuf, 0, rtp_audio_pkt, 12, alac_size);
                }

                // Stores the same array that is sent. After the 1001st insert, the oldest sequence
                // number is dequeued and removed, so the history keeps at most 1000 packets.
                lock (_retransmit) {
                    _retransmit[_rtp_seq] = rtp_audio_pkt;
                    _retransmit_seqs.Enqueue(_rtp_seq);
                    if (_retransmit_seqs.Count > RetransmitHistory) {
                        _retransmit.Remove(_retransmit_seqs.Dequeue());
                    }
                }

                // Counts a full 352 frames per call, so the extrapolated sync time assumes that
                // every buffer holds FramesPerPacket frames.
                _frames_since_first_sync += 352;
                // Periodic sync, sent at most once a second after the first sync. In the same call
                // that sent a first sync, _last_sync_packet was just set, so this block does not
                // fire. Byte 0 is 0x80 here, and the offset takes off a further 352: _rtp_time
                // 600000 gives 511448. The NTP time is the first-sync time plus frames/44100, so
                // 44352 frames give about 1.0057 s.
                if (!_first_sync && (_last_sync_packet == null || (now_time - _last_sync_packet.Value).TotalSeconds > 1.0))
                {
                    syncpkt = new byte[20];
                    syncpkt[0] = (byte)(_first_sync ? 0x90 : 0x80);
                    syncpkt[1] = 0xD4;
                    syncpkt[2] = 0;
                    syncpkt[3] = 7;
                    uint offset = _rtp_time - BufferLength - 352;
                    uint now = _rtp_time;
                    syncpkt[4] = (byte)((offset >> 24) & 0xFF);
                    syncpkt[5] = (byte)((offset >> 16) & 0xFF);
                    syncpkt[6] = (byte)((offset >> 8) & 0xFF);
                    syncpkt[7] = (byte)((offset) & 0xFF);
                    WriteNTPTime( syncpkt, 8, _first_sync_time + TimeSpan.FromSeconds(((double)_frames_since_first_sync/44100.0)) );
                    syncpkt[16] = (byte)((now >> 24) & 0xFF);
                    syncpkt[17] = (byte)((now >> 16) & 0xFF);
                    syncpkt[18] = (byte)((now >> 8) & 0xFF);
                    syncpkt[19] = (byte)((now) & 0xFF);
                    _last_sync_packet = now_time;
                }

                // The sequence number is a ushort and wraps from 65535 to 0; the timestamp
                // advances by the frames in this buffer, for example 352.
                _marker = false;
                _rtp_seq++;
                _rtp_time += (uint)nframes;
            }

            // The network sends happen outside _lock. A failed send is only logged, and the packet
            // stays in the history so it can still be resent on request.
            if (syncpkt != null) {
                try {
                    _control_insock.SendTo(syncpkt, new IPEndPoint(_device.EndPoint.Address, _control_port));
                    Log.WriteDebug("Sent sync packet\n{0}", Utils.ToXxd(syncpkt, 0, syncpkt.Length));
                } catch (Exception e) {
                    Log.WriteWarning("failed to send sync packet: {0}", e.Message);
                }
            }

            try {
                _audio_outsock.SendTo( rtp_audio_pkt, new IPEndPoint( _device.EndPoint.Address, _server_port ) );
            } catch (Exception e) {
                Log.WriteWarning("failed to send rtp audio packet: {0}", e.Message);
            }
        }

        /// <summary>
        /// Under _lock, picks a random starting sequence number and timestamp, raises the marker
        /// and first-sync flags, and clears the history, so WriteFrames never sees a half-reset
        /// state. RTP-Info announces the starting values. After a 200 reply, _record_ok is set,
        /// Audio-Latency is read, and the stored volume is sent; the final result is that volume
        /// request's result.
        /// </summary>
        public void Record(Base.ResultCallback cb_result)
        {
            lock (_lock) {
                _rtp_seq = (ushort)Utils.Random.Next(65536);
                _rtp_time = (uint)Utils.Random.Next();
                _last_sync_packet = null;
                _marker = true;
                _first_sync = true;
                _retransmit.Clear(); 
                _retransmit_seqs.Clear();

            }

            RTSPRequest req = this.CreateRequest("RECORD", "rtsp://" + _device.EndPoint.Address?.ToString() + "/" + _session_id);
            req.Headers["RTP-Info"] = string.Format("seq={0};rtptime={1}", _rtp_seq, _rtp_time);
            req.Headers["Range"] = "npt=0-";

            Log.WriteTrace("Sending RECORD");
            Log.WriteDebug("RTP-Info: seq={0};rtptime={1}", _rtp_seq, _rtp_time);
            Log.WriteDebug("Range: npt=0-");

            _client.Request(req, result =>
            {
                if (result.IsSuccess)
                {
                    if (result.Value.Status == 200)
                    {
                        Log.WriteTrace("Record Succeeded");
                        _record_ok = true;
                        if (result.Value.Headers.ContainsKey("Audio-Latency")) {
                            _latency = (uint)Utils.ParseInt( result.Value.Headers["Audio-Latency"] );
                        } else {
                            _latency = 0;
                        }
                        // cb_result is handed to _SetVolume, so a failed volume request is
                        // reported to the caller even though recording has already started.
                        this._SetVolume(_volume, cb_result);
                    }
                    else
                    {
                        Log.WriteWarning("RECORD failed: {0} {1}", result.Value.Status, result.Value.StatusText);
                        cb_result(Status.UnexpectedError);
                    }
                }
                else
                {
                    Log.WriteWarning("RECORD failed: {0}", result);
                    cb_result(result);
                }
            } );
        }

        /// <summary>
        /// When non-null, CreateRequest adds these to every request as DACP-ID and Active-Remote.
        /// </summary>
        public string DACPId { get; set; }
        public string ActiveRemote { get; set; }
        /// <summary>
        /// Reports success at once without sending anything to the device.
        /// </summary>
        public void Feedback(Base.ResultCallback cb_result)
        {
            cb_result(Status.Success);
        }

        /// <summary>
        /// Runs its body only once, under _lock. It disposes the RTSP client and closes the three
        /// sockets, which ends their receive loops through ObjectDisposedException. It resets ports
        /// and flags, and deletes the native encoder and zeroes its handle. It does not raise
        /// Disconnected.
        /// </summary>
        public void Dispose()
        {
            lock( this._lock )
            {
                if (!_isdisposed) {
                    if (_client != null) {
                        _client.Dispose();
                    }

                    _timing_insock.Close();
                    _control_insock.Close();
                    _audio_outsock.Close();
                    _control_port = _server_port = 0;
                    _connect_ok = _setup_ok = _record_ok = false;
                    if (_alac_encoder != IntPtr.Zero) {
                        Native.applealac_encoder_delete( _alac_encoder );
                        _alac_encoder = IntPtr.Zero;
                    }
                    _isdisposed = true;
                }
            }
        }
    }
}
