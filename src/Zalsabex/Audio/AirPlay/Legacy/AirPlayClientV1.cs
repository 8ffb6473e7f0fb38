/*
 * Streams 44.1 kHz, 16-bit stereo PCM to an older-protocol receiver, using one RTSP connection and
 * three UDP sockets. The constructor creates the native encoder and calls NewSession, which binds
 * the timing and control sockets, starts their receive loops and builds the RTSP client. Connect
 * opens RTSP, pairs when the device requires it (stored-key pair-verify first, then PIN setup) and
 * checks OPTIONS. Prepare_44100_16_2 then runs the optional auth-setup, ANNOUNCE, SETUP and
 * RECORD, and WriteFrames encodes, frames, stores and sends each packet. _lock guards disposal,
 * the RTP counters and the retransmit store, which the receive loops read while answering timing
 * and resend requests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

using Eldelin;
using Zalsabex;
using Zalsabex.BitsManagement;
using Base;
using Zalsabex.Audio.Mdns;
using Zalsabex.Logging;
using Utils = Eldelin.Utils;

namespace Zalsabex.Audio.AirPlay.Legacy;

/// <summary>
/// Every RTSP exchange completes through a callback, so the methods that take a ResultCallback
/// report there and not by return value; a method can return before its callback runs.
/// </summary>
public class AirPlayClientV1 : IAirPlayClient, IDisposable
{
    /// <summary>
    /// Separator for splitting the OPTIONS reply's Public header once its commas are removed.
    /// </summary>
    private static readonly char[] _space = [' '];

    /// <summary>
    /// Supplies the receiver address used in every RTSP URI and as the destination of every UDP
    /// packet, plus the RequiresVerification and RequiresAuthSetup flags that pick the connect and
    /// prepare paths.
    /// </summary>
    private readonly AirPlayDeviceData _device;
    /// <summary>
    /// Guards disposal, session rebuilding, the RTP counters and the retransmit tables; WriteFrames
    /// holds it for a whole packet, including the native encode.
    /// </summary>
    private readonly object _lock = new ();

    private Logger Log = new("airplay/client", "airplaydebug", Bits.Gate("zalsabex.broker.transport.airplay_debug"));
    private bool _isdisposed;

    private string _username = "AirTunes";
    private string _user_agent = "iTunes/12.6 (Macintosh; OS X 10.12.4)";
    /// <summary>
    /// _session_id is the UTC tick count at NewSession and forms the last path segment of each
    /// per-session RTSP URI and the SDP origin line; _client_id is the first 16 hex digits of a
    /// fresh GUID, sent as Client-Instance.
    /// </summary>
    private string _session_id;
    private string _session_version;
    private string _client_id;

    /// <summary>
    /// Replaced by each NewSession, and its Disconnected event disposes this object.
    /// </summary>
    private RTSPClientV1 _client;

    /// <summary>
    /// Only one receive is outstanding per socket, so each inbound socket can reuse a single
    /// 4096-byte buffer across receives.
    /// </summary>
    private Socket _timing_insock;
    private byte[] _timing_recv_buf = new byte[4096];

    private Socket _control_insock;
    private byte[] _control_recv_buf = new byte[4096];

    /// <summary>
    /// Bound to an ephemeral port; original audio packets and resends both leave from it toward
    /// _server_port.
    /// </summary>
    private Socket _audio_outsock;

    /// <summary>
    /// Both ports come from the SETUP reply and stay 0 until SETUP succeeds.
    /// </summary>
    private int _control_port;
    private int _server_port;

    /// <summary>
    /// Progress flags: GetOptions sets _connect_ok, Setup sets _setup_ok and Record sets
    /// _record_ok. NewSession clears all three and Teardown clears the last two.
    /// </summary>
    private bool _connect_ok;
    private bool _setup_ok;
    private bool _record_ok;

    /// <summary>
    /// Volume in dB, kept while not recording so Record can apply it once the receiver accepts
    /// RECORD.
    /// </summary>
    private double _volume;
    /// <summary>
    /// When set, the next audio packet carries the RTP marker bit; RECORD and a successful FLUSH
    /// set it, and every packet clears it.
    /// </summary>
    private bool _marker;
    /// <summary>
    /// Requests a sync packet with the 0x10 flag in its first byte. Record, Flush and SetFirstSync
    /// set it, and the sync step clears it once sent.
    /// </summary>
    private bool _first_sync;
    /// <summary>
    /// _rtp_seq wraps at 65536 as a ushort, and _rtp_time advances by the sample count of each
    /// packet written. Record seeds both at random.
    /// </summary>
    private ushort _rtp_seq;
    private uint _rtp_time;
    private uint _latency;
    /// <summary>
    /// Time the last sync packet was built; null forces a sync on the next WriteFrames call.
    /// </summary>
    private DateTime? _last_sync_packet;

    /// <summary>
    /// 88200 samples, two seconds at 44100 Hz. Sync packets and metadata requests give an RTP time
    /// this far behind the current one.
    /// </summary>
    private const int BufferLength = 88200;
    /// <summary>
    /// Native encoder handle, created in the constructor and freed once in Dispose, which then
    /// zeroes it.
    /// </summary>
    private IntPtr _alac_encoder;

    /// <summary>
    /// Random synchronization source id, written big-endian into bytes 8 to 11 of each audio
    /// packet.
    /// </summary>
    private int _sync_source_identifier;

    /// <summary>
    /// Used as the HTTP Digest secret after a 401 on OPTIONS and as the SRP password during PIN
    /// pairing.
    /// </summary>
    private string _password;
    /// <summary>
    /// Digest header built after the first 401 and resent with every later OPTIONS; a non-null
    /// value also stops a second digest attempt.
    /// </summary>
    private string _auth_header;
    /// <summary>
    /// Set when the OPTIONS reply carries the challenge-response header. It adds the key attributes
    /// to the SDP and makes WriteFrames pass payloads through Encrypt.
    /// </summary>
    private bool _encrypt;

    /// <summary>
    /// Fixed 16-byte AES key and IV, used unchanged for every audio packet.
    /// </summary>
    private static readonly byte[] _iv = Encoding.ASCII.GetBytes("AES_IV_PLACEHOLD");
    private static readonly byte[] _aes_key = Encoding.ASCII.GetBytes("AES_KEY_PLACEHLD");

    /// <summary>
    /// Long-term Ed25519 key pair. When both are given, Connect tries pair-verify with them first;
    /// PairSetupPin creates a new pair when either is missing.
    /// </summary>
    private byte[] _pubkey;
    private byte[] _privkey;

    /// <summary>
    /// Written into the SDP as the rsaaeskey and aesiv attributes when _encrypt is set.
    /// </summary>
    private const string _aes_base64 = "AES_KEY_RSA_BASE64_PLACEHOLDER";
    private const string _iv_base64 = "AES_IV_BASE64_PLACEHOLDER";

    /// <summary>
    /// Samples per channel per audio packet. The encoder is created with it, and it is the first
    /// fmtp value in the SDP.
    /// </summary>
    public const int FramesPerPacket = 352;
    
    /// <summary>
    /// Later sync packets take their NTP time from _first_sync_time plus _frames_since_first_sync /
    /// 44100 seconds, which ties the sync clock to the count of packets sent and not to the wall
    /// clock.
    /// </summary>
    private DateTime _first_sync_time;
    private long _frames_since_first_sync;

    /// <summary>
    /// The queue keeps insertion order so the oldest sequence number can be evicted once more than
    /// 1000 are stored; the dictionary maps sequence number to the exact packet sent.
    /// </summary>
    private Queue<int> _retransmit_seqs = new Queue<int>();
    private Dictionary<int, byte[]> _retransmit = new Dictionary<int, byte[]>();
    /// <summary>
    /// Scratch output for the native encoder, reused by each packet while _lock is held.
    /// </summary>
    private byte[] _alacbuf = new byte[4096];

    /// <summary>
    /// Passing the key pair from an earlier pairing lets Connect skip PIN pairing when pair-verify
    /// succeeds. The encoder is created for 352 frames per packet, 44100 Hz, 16 bits and 2
    /// channels, which matches the SDP sent in Announce.
    /// </summary>
    public AirPlayClientV1(MdnsDiscovery discovery, AirPlayDeviceData device, string password = null, byte[] pubkey = null, byte[] privkey = null)
    {
        _sync_source_identifier = Utils.Random.Next();
        _device = device;
        _password = password;
        _pubkey = pubkey;
        _privkey = privkey;
        _alac_encoder = Native.applealac_encoder_new(FramesPerPacket, 44100, 16, 2);
        NewSession();
    }

    /// <summary>
    /// Runs when the RTSP client reports a disconnect. It disposes under the lock, then raises
    /// Disconnected outside it, so handlers can call back into this object. An object that is
    /// already disposed raises nothing.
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

    // fired on unexpected disconnect
    public event Action<IAirPlayClient> Disconnected;

    public event Action<string> Paired;

    /// <summary>
    /// Rebuilds the transport. Old sockets are closed, and once the fields point at the new sockets
    /// the old receive loops stop at their identity checks.
    /// </summary>
    public void NewSession()
    {
        lock (_lock)
        {
            if (_client != null)
                _client.Dispose();

            if (_timing_insock != null)
                _timing_insock.Close();

            if (_control_insock != null)
                _control_insock.Close();

            if (_audio_outsock != null)
                _audio_outsock.Close();

            // All progress flags start false, so Connect and Prepare_44100_16_2 run their full
            // sequences again on the new session.
            _control_port = 0;
            _server_port = 0;
            _connect_ok = false;
            _setup_ok = false;
            _record_ok = false;

            _timing_insock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            try
            {
                // Fixed port 6002 is tried first; if binding fails, for example because it is
                // already in use, an ephemeral port is taken instead. SETUP reads the actual port
                // from the socket, so either choice works.
                _timing_insock.Bind(new IPEndPoint(IPAddress.Any, 6002));
            }
            catch
            {
                _timing_insock.Bind(new IPEndPoint(IPAddress.Any, 0));
            }

            // The receive loop starts before any RTSP traffic, so timing requests that arrive
            // right after SETUP are answered.
            _TimingBeginRecv(_timing_insock);

            _audio_outsock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            _audio_outsock.Bind(new IPEndPoint(IPAddress.Any, 0));

            // The control socket both receives resend requests and sends sync packets; it prefers
            // 6001 and falls back to any free port.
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

            _client = new RTSPClientV1(_device.EndPoint);
            // The RTSP client's disconnect is routed into OnDisconnected, which disposes this
            // whole object.
            _client.Disconnected += d => OnDisconnected();

            _client_id = Guid.NewGuid().ToString("N").Substring(0, 16);
            // Tick counts give a new numeric session id each time a session is built within this
            // process.
            _session_id = DateTime.UtcNow.Ticks.ToString();
            _session_version = "0";
        }
    }

    /// <summary>
    /// Closes only the RTSP connection; sockets and the encoder are released by Dispose.
    /// </summary>
    public void Disconnect()
    {
        if (_client != null)
            _client.Disconnect();
    }

    /// <summary>
    /// Keeps exactly one receive pending. Each completion re-arms the next receive in its finally
    /// block, so one bad packet does not end the loop.
    /// </summary>
    private void _ControlBeginRecv(Socket sock)
    {
        if (_control_insock != sock)
            return;

        EndPoint ep = new IPEndPoint(0, 0);

        sock.BeginReceiveFrom(_control_recv_buf, 0, _control_recv_buf.Length, SocketFlags.None, ref ep, (ar) =>
        {
            try
            {
                // A callback that completes after NewSession swapped in a new socket returns here
                // without re-arming, so only the current socket keeps a loop.
                if (_control_insock != sock)
                    return;
                try
                {
                    int bytesread = 0;
                    EndPoint remote_ep = new IPEndPoint(0, 0);
                    bytesread = sock.EndReceiveFrom(ar, ref remote_ep);
                    ev_control_process((IPEndPoint)remote_ep, _control_recv_buf, bytesread);
                }
                catch (ObjectDisposedException)
                {
                    // the socket has been closed
                }
                catch (Exception e)
                {
                    Log.WriteWarning("in _ControlBeginRecv async cb: " + e.Message);
                }
                finally
                {
                    // If the socket was closed, BeginReceiveFrom throws ObjectDisposedException,
                    // the outer catch absorbs it and the loop ends.
                    _ControlBeginRecv(sock);
                }
            }
            catch (ObjectDisposedException)
            {
                // the socket has been closed
            }
            catch (Exception e)
            {
                Log.WriteWarning("in _ControlBeginRecv: " + e.Message);
            }
        }, this);
    }

    /// <summary>
    /// Same single-pending-receive loop as the control socket, here answering the receiver's timing
    /// requests.
    /// </summary>
    private void _TimingBeginRecv(Socket sock)
    {
        if (_timing_insock != sock)
            return;

        EndPoint ep = new IPEndPoint(0, 0);

        sock.BeginReceiveFrom(_timing_recv_buf, 0, _timing_recv_buf.Length, SocketFlags.None, ref ep, (ar) =>
        {
            try
            {
                // The arrival time is taken before any processing, so the reply's receive
                // timestamp is as close as possible to the real arrival.
                DateTime recv_time = DateTime.UtcNow;

                if (_timing_insock != sock)
                    return;
                try
                {
                    int bytesread = 0;
                    EndPoint remote_ep = new IPEndPoint(0, 0);
                    bytesread = sock.EndReceiveFrom(ar, ref remote_ep);
                    ev_timing_process((IPEndPoint)remote_ep, _timing_recv_buf, bytesread, recv_time);
                }
                catch (ObjectDisposedException)
                {
                    // the socket has been closed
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
                // the socket has been closed
            }
            catch (Exception e)
            {
                Log.WriteWarning("in _TimingBeginRecv: " + e.Message);
            }
        }, this);

    }

    /// <summary>
    /// Answers a 32-byte timing request, whose second byte must be 0xd2, with a 32-byte reply of
    /// type 0xd3 sent back to the sender's address and port.
    /// </summary>
    void ev_timing_process(IPEndPoint ep, byte[] buf, int bytesread, DateTime recv_time)
    {
        Log.WriteDebug("GOT TIMING PACKET FROM " + ep + "\n" + Utils.ToXxd(buf, 0, bytesread).Trim());
        if (bytesread != 32 || buf[0] != 0x80 || buf[1] != 0xd2)
        {
            Log.WriteWarning("ignoring invalid timing packet");
            return;
        }

        // Bytes 0 to 7 of the header are echoed back, except byte 1, which becomes the reply type.
        byte[] packet = new byte[32];
        Buffer.BlockCopy(buf, 0, packet, 0, 8);
        packet[1] = 0xd3;

        // The request's transmit time in bytes 24 to 31 becomes the reply's origin time in bytes 8
        // to 15, so the receiver can match the reply to its request and measure the round trip.
        Buffer.BlockCopy(buf, 24, packet, 8, 8);

        var remote = (IPEndPoint)ep;

        // Bytes 16 to 23 hold when the request arrived and bytes 24 to 31 when the reply is sent.
        WriteNTPTime(packet, 16, recv_time);
        WriteNTPTime(packet, 24, DateTime.UtcNow);

        try
        {
            _timing_insock.SendTo(packet, remote);
            Log.WriteDebug("responded to timing packet: " + remote + "\n" + Utils.ToXxd(packet, 0, 32));
        }
        catch (Exception e)
        {
            Log.WriteWarning("failed to send rtp timing packet: {0} ({1})", e.Message, remote);
        }
    }

    /// <summary>
    /// Writes an 8-byte NTP timestamp big-endian: whole seconds since 1900-01-01 UTC, then the
    /// fraction of a second scaled to 32 bits.
    /// </summary>
    void WriteNTPTime(byte[] buf, int off, DateTime now)
    {
        var date = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        var secs = (uint)(now - date).TotalSeconds;
        // The sub-second part is scaled by uint.MaxValue. For example, 0.5 s gives 2147483647.5,
        // which truncates to 0x7FFFFFFF.
        var frac = (uint)(((double)(((now - date).Ticks % TimeSpan.TicksPerSecond) / (double)TimeSpan.TicksPerSecond)) * uint.MaxValue);

        buf[off + 0] = (byte)((secs >> 24) & 0xff);
        buf[off + 1] = (byte)((secs >> 16) & 0xff);
        buf[off + 2] = (byte)((secs >> 8) & 0xff);
        buf[off + 3] = (byte)((secs >> 0) & 0xff);

        buf[off + 4] = (byte)((frac >> 24) & 0xff);
        buf[off + 5] = (byte)((frac >> 16) & 0xff);
        buf[off + 6] = (byte)((frac >> 8) & 0xff);
        buf[off + 7] = (byte)((frac >> 0) & 0xff);
    }

    /// <summary>
    /// Serves resend requests. Bytes 4 to 5 give the first lost sequence number and bytes 6 to 7
    /// the count; each stored packet in that range is sent again from the audio socket.
    /// </summary>
    void ev_control_process(IPEndPoint ep, byte[] buf, int bytesread)
    {
        Log.WriteDebug("GOT CONTROL PACKET (bytes=" + bytesread.ToString() + ") FROM " + ep + "\n" + Utils.ToXxd(buf, 0, bytesread).Trim());

        // Anything shorter than 8 bytes, or whose type byte is not 0xd5, is ignored.
        if (bytesread < 8 || buf[1] != 0xd5)
            return;

        int seqno = (buf[4] << 8) | buf[5];
        int num_lost = (buf[6] << 8) | buf[7];

        // The count is capped at the number of stored packets. For example, a request for 5000
        // packets starting at 100 against 1000 stored packets checks only 100 to 1099.
        lock (_lock)
            num_lost = Math.Min(num_lost, _retransmit_seqs.Count);

        Log.WriteTrace("server lost {0} packets starting at seq {1}", num_lost, seqno);
        // The lock is held only for each lookup, so sends happen outside it and WriteFrames is not
        // held up by the network.
        for (int i = seqno; i < seqno + num_lost; ++i)
        {
            byte[] packet = null;
            lock (_lock)
                _retransmit.TryGetValue(i, out packet);
            if (packet != null)
            {
                try
                {
                    // A resend goes to the same address and port as the original audio packet.
                    var remote = new IPEndPoint(_device.EndPoint.Address, _server_port);
                    _audio_outsock.SendTo(packet, remote);
                    Log.WriteTrace("resent packet to " + remote + " with seq " + i.ToString());
                }
                catch (Exception e)
                {
                    Log.WriteWarning("failed to send rtp timing packet: {0}", e.Message);
                }
            }
            else
            {
                Log.WriteWarning("packet with seq {0} not found for retransmit", i);
            }
        }
    }

    // this function will connect and all the required setup messages through to OPTIONS.
    // it is NOT guaranteed that this function has negotiated encryption with the peer
    // if encryption is not supported they will stream unencrypted
    public void Connect(ResultCallback cb_result)
    {
        // The calling thread is captured so the final OPTIONS result can be posted back to it.
        var ct = CallingThread.Current;

        // After GetOptions has succeeded once in this session, a repeat call succeeds at once
        // without any traffic.
        if (_connect_ok)
        {
            cb_result(Status.Success);
            return;
        }

        Log.WriteTrace("Connecting to airplay server");
        _client.Connect(connect_result =>
        {
            // If the object was disposed while the RTSP connect was pending, cb_result is never
            // called.
            if (_isdisposed)
                return;

            if (connect_result.IsSuccess)
            {
                if (_device.RequiresVerification)
                {
                    // With a stored key pair, pair-verify is tried first and PIN pairing runs only
                    // if it fails; without one, PIN pairing runs straight away. Either path ends
                    // with OPTIONS.
                    if(_pubkey != null && _privkey != null)
                    {
                        PairVerify(verify_result =>
                        {
                            if (verify_result.IsSuccess)
                            {
                                GetOptions(opts_result => ct.Post(() => cb_result(opts_result)));
                                return;
                            }
                            PinConnect(pin_result =>
                            {
                                if (pin_result.IsSuccess)
                                GetOptions(opts_result => ct.Post(() => cb_result(opts_result)));
                                else
                                    cb_result(pin_result);
                            });
                        });
                        return;
                    }
                    else
                    {
                        PinConnect(pin_result =>
                        {
                            if (pin_result.IsSuccess)
                            GetOptions(opts_result => ct.Post(() => cb_result(opts_result)));
                            else
                                cb_result(pin_result);
                        });
                        return;
                        
                    }
                }
                // Devices that do not require verification go straight to OPTIONS.
                GetOptions(opts_result => ct.Post(() => cb_result(opts_result)));
                return;
            }

            Log.WriteWarning("Failed to connect: {0}", connect_result);
            ct.Post(() => cb_result(connect_result));
        });
    }

    /// <summary>
    /// Posts a fixed byte body to /auth-setup as application/octet-stream and hands the result's
    /// status to the callback; the reply body is not read.
    /// </summary>
    public void AuthSetup(ResultCallback cb_result)
    {
        var request = CreateRequest("POST", "/auth-setup");
        request.Data = new byte[] { 0x01, 0x59, 0x02, 0xed, 0xe9, 0x0d, 0x4e, 0xf2, 0xbd, 0x4c, 0xb6, 0x8a, 0x63, 0x30, 0x03, 0x82, 0x07, 0xa9, 0x4d, 0xbd, 0x50, 0xd8, 0xaa, 0x46, 0x5b, 0x5d, 0x8c, 0x01, 0x2a, 0x0c, 0x7e, 0x1d, 0x4e };
        request.Headers["Content-Type"] = "application/octet-stream";
        _client.Request(request, result => cb_result(result.Status));
    }

    /// <summary>
    /// Chains the PIN start step, the three-step PIN pair-setup and then pair-verify. Any
    /// pair-setup failure is reported as Unauthorized, whatever caused it.
    /// </summary>
    public void PinConnect(ResultCallback cb_result)
    {
        PairPinStart(start_result =>
        {
            Log.WriteTrace("pair-setup");

            PairSetupPin(setup_result => 
            {
                if (setup_result.IsSuccess)
                {
                    Log.WriteTrace("pair-setup success");

                    PairVerify(verify_result => 
                    {
                        cb_result(verify_result);
                    });
                }
                else
                {
                    // The callback runs before the trace line, so a callback that throws also
                    // skips that log entry.
                    cb_result(new Result(Status.Unauthorized));
                    Log.WriteTrace("pair-setup fail");
                }
            });
        });
    }

    /// <summary>
    /// Sends OPTIONS and requires all five methods the streaming sequence uses; a reply missing any
    /// of them yields NotSupported.
    /// </summary>
    public void GetOptions(ResultCallback cb_result)
    {
        string[] required_options = ["RECORD", "ANNOUNCE", "FLUSH", "TEARDOWN", "SETUP"];

        Log.WriteTrace("Requesting OPTIONS");
        Options(options_result =>
        {
            if (options_result.IsSuccess)
            {
                var options = options_result.Value.ToList();

                if (required_options.All(x => options.Contains(x)))
                {
                    // Later Connect calls in this session return success at once because of this
                    // flag.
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
    /// Sends title, artist and album as a DMAP-encoded list item. It returns false before RECORD
    /// succeeds; true means only that the request was handed to RTSP, since its reply is ignored.
    /// </summary>
    public bool UpdateMetadata(string title, string artist, string album)
    {
        if (!_record_ok)
            return false;

        var request = CreateRequest("SET_PARAMETER", "rtsp://" + _device.EndPoint.Address + "/" + _session_id);
        request.Headers["Content-Type"] = "application/x-dmap-tagged";
        // The RTP time lags the current one by 88200 samples, two seconds. For example, 100000
        // becomes 11800, and the uint subtraction wraps when _rtp_time is smaller.
        var latency = _rtp_time - BufferLength;
        request.Headers["RTP-Info"] = "rtptime=" + latency;

        var dmap = new DMAPEncoder();
        dmap.Begin("mlit");
        dmap.WriteByte("mikd", 0x02);
        dmap.WriteString("asal", album ?? "");
        dmap.WriteString("asar", artist ?? "");
        // The artist string is sent under two DMAP tags, asar and asaa.
        dmap.WriteString("asaa", artist ?? "");
        dmap.WriteString("minm", title ?? "");
        dmap.End("mlit");

        request.Data = dmap.ToArray();

        // Fire-and-forget: the reply is discarded and nothing reports failure.
        _client.Request(request, result => { return; });
        return true;
    }

    /// <summary>
    /// Sends cover art as image/jpeg. A null buffer sends image/none with an empty body instead.
    /// </summary>
    public void UpdateImage(ByteBuffer imagebytes)
    {
        if (!_record_ok)
            return;

        var request = CreateRequest("SET_PARAMETER", "rtsp://" + _device.EndPoint.Address + "/" + _session_id);

        var latency = _rtp_time - BufferLength;
        request.Headers["RTP-Info"] = "rtptime=" + latency;

        if (imagebytes != null)
        {
            request.Headers["Content-Type"] = "image/jpeg";
            request.Data = imagebytes.ToArray();
        }
        else
        {
            request.Headers["Content-Type"] = "image/none";
            request.Data = Array.Empty<byte>();
        }

        _client.Request(request, result => { return; });
    }

    /// <summary>
    /// Sends progress as three RTP times (start/current/end), with a missing length or seek
    /// counting as 0.
    /// </summary>
    public bool UpdatePosition(int? length, int? seek)
    {
        if (!_record_ok)
            return false;

        var request = CreateRequest("SET_PARAMETER", "rtsp://" + _device.EndPoint.Address + "/" + _session_id);
        request.Headers["Content-Type"] = "text/parameters";

        var latency = _rtp_time - BufferLength;
        request.Headers["RTP-Info"] = "rtptime=" + latency;

        // Start lies seek seconds of samples before the lagged current time, and end lies length
        // seconds after start. For example, with latency 2000000, seek 30 and length 200, start is
        // 677000 and end is 9497000.
        UInt32 start = latency - (UInt32)(seek.GetValueOrDefault() * 44100);
        UInt32 current = latency;
        UInt32 end = latency - (UInt32)(seek.GetValueOrDefault() * 44100) + (UInt32)(length.GetValueOrDefault() * 44100);

        request.StringData = string.Format("progress: {0}/{1}/{2}\r\n", start, current, end);

        _client.Request(request, result => { return; });
        return true;
    }

    /// <summary>
    /// Asks the receiver to drop buffered audio up to the current seq and rtptime. After disposal
    /// it reports success without sending anything.
    /// </summary>
    public void Flush(ResultCallback cb_result)
    {
        if(_isdisposed)
        {
            cb_result(Status.Success);
            return;
        }
        var request = CreateRequest("FLUSH", "rtsp://" + _device.EndPoint.Address + "/" + _session_id);
        request.Headers["RTP-Info"] = string.Format("seq={0};rtptime={1}", _rtp_seq, _rtp_time);

        Log.WriteTrace("Sending FLUSH");
        _client.Request(request,
            result =>
            {
                if (result.IsSuccess)
                {
                    if (result.Value.Status == 200)
                    {
                        Log.WriteTrace("FLUSH was successful");
                        // On a 200 reply the next packet carries the marker, and clearing
                        // _last_sync_packet makes the first sync go out with that packet instead
                        // of waiting up to a second.
                        _marker = true;
                        _first_sync = true;
                        _last_sync_packet = null;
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
    /// Ends the RTSP session; status 200 is success and any other status maps to UnexpectedError.
    /// </summary>
    public void Teardown(ResultCallback cb_result)
    {
        var request = CreateRequest("TEARDOWN", "rtsp://" + _device.EndPoint.Address + "/" + _session_id);

        Log.WriteTrace("Sending TEARDOWN");
        // The flags are cleared before the request is sent, so metadata, artwork, position and
        // volume updates stop at once, whatever the receiver replies.
        _setup_ok = _record_ok = false;
        _client.Request(request,
            result =>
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
    /// Sends the volume text built by AirPlayParameters.Volume and passes the RTSP result on
    /// unchanged.
    /// </summary>
    void _SetVolume(double db, ResultCallback cb_result)
    {
        var request = CreateRequest("SET_PARAMETER", "rtsp://" + _device.EndPoint.Address + "/" + _session_id);
        request.Headers["Content-Type"] = "text/parameters";
        request.StringData = AirPlayParameters.Volume(db);

        Log.WriteTrace("Sending SET_PARAMETER {0}", request.StringData);
        _client.Request(request, result => cb_result(result));
    }

    void _GetVolume(ResultCallback<RTSPResponse> cb_result)
    {
        var request = CreateRequest("GET_PARAMETER", "rtsp://" + _device.EndPoint.Address + "/" + _session_id);
        request.Headers["Content-Type"] = "text/parameters";
        request.StringData = "volume\n\n";

        _client.Request(request, result => cb_result(result));
    }

    /// <summary>
    /// The level is always stored but sent only while recording; otherwise success is reported at
    /// once and Record applies the stored level after RECORD.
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
    /// Reads a socket's bound port, returning false when the socket is null, closed or has no IP
    /// endpoint.
    /// </summary>
    private static bool TryGetLocalPort(Socket sock, out int port)
    {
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
        catch (ObjectDisposedException) { return false; }
        catch (SocketException) { return false; }
    }

    private void Setup(ResultCallback cb_result)
    {
        // A disposed object or a closed socket aborts with NetworkError before any request,
        // because SETUP must announce live local control and timing ports.
        if (_isdisposed
            || !TryGetLocalPort(_control_insock, out int ctrl_port)
            || !TryGetLocalPort(_timing_insock, out int time_port))
        {
            Log.WriteTrace("SETUP aborted: client disconnected before setup completed");
            cb_result(Status.NetworkError);
            return;
        }

        var request = CreateRequest("SETUP", "rtsp://" + _device.EndPoint.Address + "/" + _session_id);
        // Tells the receiver which local UDP ports send sync packets and answer timing requests.
        request.Headers["Transport"] = string.Format("RTP/AVP/UDP;unicast;interleaved=0-1;mode=record;control_port={0};timing_port={1}", ctrl_port, time_port);

        Log.WriteTrace("Sending SETUP");
        _client.Request(request,
            result =>
            {
                if (result.IsSuccess)
                {
                    if (result.Value.Status == 200 && result.Value.Headers.TryGetValue("Transport", out string response))
                    {
                        // The Transport reply is split into key=value pairs. For example,
                        // ";server_port=6000;control_port=6001;timing_port=6002" yields server
                        // 6000 and control 6001.
                        var parts = response.Split(';');

                        int? server_port = null; ;
                        int? remote_control_port = null;
                        int? remote_timing_port = null;

                        foreach (var p in parts)
                        {
                            int split = p.IndexOf('=');
                            if (split != -1)
                            {
                                var k = p.Substring(0, split).Trim();
                                var v = p.Substring(split + 1).Trim();

                                if (k == "control_port" && Base.Utils.TryParseInt(v, out int value1))
                                    remote_control_port = value1;

                                if (k == "timing_port" && Base.Utils.TryParseInt(v, out int value2))
                                    remote_timing_port = value2;

                                if (k == "server_port" && Base.Utils.TryParseInt(v, out int value3))
                                    server_port = value3;
                            }
                        }

                        // All three ports must parse, or SETUP fails with InvalidRemoteData and
                        // the flags stay unchanged.
                        if (remote_control_port != null && server_port != null && remote_timing_port != null)
                        {
                            Log.WriteTrace("SETUP was successful");
                            _control_port = (int)remote_control_port;
                            _server_port = (int)server_port;
                            _setup_ok = true;

                            cb_result(Status.Success);
                        }
                        else
                        {
                            Log.WriteWarning("SETUP failed. Couldn't extract port information from Transport header '{0}'", response);
                            cb_result(Status.InvalidRemoteData);
                        }
                    }
                    else if (result.Value.Status == 200)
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
                else
                {
                    Log.WriteWarning("SETUP failed: {0}", result);
                    cb_result(result);
                }
            });
    }

    public bool IsPrepared => _setup_ok;

    public bool IsRecording => _record_ok;

    /// <summary>
    /// Runs the setup sequence (optional auth-setup, ANNOUNCE, SETUP, RECORD) and reports the first
    /// failure, or success once RECORD and the volume request both succeed. A client that is
    /// already recording succeeds at once.
    /// </summary>
    public void Prepare_44100_16_2(ResultCallback cb_result)
    {
        if (_record_ok)
        {
            cb_result(Status.Success);
        }
        else
        {
            // The auth-setup step needs both the runtime bit, which defaults to true, and the
            // device flag; its failure stops the sequence before ANNOUNCE.
            if (Bits.Get("zalsabex.broker.transport.airplay_send_authsetup").GetBool(true) && _device.RequiresAuthSetup)
            {
                AuthSetup(res => {
                    if (res.IsSuccess)
                        BeginAnnounce();
                    else
                        cb_result(res.Status);
                });
            }
            else
            {
                BeginAnnounce();
            }
        }

        // Each step starts only from the previous step's success callback, so the RTSP requests go
        // out strictly in order.
        void BeginAnnounce()
        {
            Announce(announce_result =>
            {
                if (announce_result.IsSuccess)
                {
                    Setup(setup_result =>
                    {
                        if (setup_result.IsSuccess)
                        {
                            Record(record_result =>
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
    /// AES-128 in the default CBC mode, with the fixed key and IV restarted for each call. Only
    /// whole 16-byte blocks go through the cipher, and the trailing len % 16 bytes are appended
    /// unencrypted. For example, 1000 bytes give 992 encrypted bytes followed by 8 clear ones.
    /// </summary>
    public byte[] Encrypt(byte[] blob, int len)
    {
        var aes = System.Security.Cryptography.Aes.Create();
        aes.KeySize = 128;
        aes.BlockSize = 128;
        aes.IV = _iv;
        aes.Key = _aes_key;

        int remainder = len % 16;
        int blocklen = len - remainder;

        using (var ms = new System.IO.MemoryStream())
        {
            using (var stream = new System.Security.Cryptography.CryptoStream(ms, aes.CreateEncryptor(), System.Security.Cryptography.CryptoStreamMode.Write))
            {
                stream.Write(blob, 0, blocklen);
                stream.Flush();

                // copy the remainder bytes
                if (remainder > 0)
                {
                    // The clear remainder is written straight to the memory stream after the
                    // encrypted blocks. Callers copy only the first len bytes of the result.
                    ms.Write(blob, blocklen, remainder);
                }
            }
            return ms.ToArray();
        }
    }

    /// <summary>
    /// Describes the stream in SDP. It aborts with NetworkError when the object is disposed or the
    /// RTSP socket has no local endpoint, because the origin line needs the local address.
    /// </summary>
    private void Announce(ResultCallback cb_result)
    {
        var localep = _client.LocalEndPoint;
        if (_isdisposed || localep == null)
        {
            Log.WriteTrace("ANNOUNCE aborted: client disconnected before setup completed");
            cb_result(Status.NetworkError);
            return;
        }

        var request = CreateRequest("ANNOUNCE", "rtsp://" + _device.EndPoint.Address + "/" + _session_id);
        request.Headers["Content-Type"] = "application/sdp";

        var data = new StringBuilder();
        data.AppendFormat("v=0\r\n");
        data.AppendFormat("o={0} {1} {2} IN IP4 {3}\r\n", _username, _session_id, _session_version, localep.Address);
        data.AppendFormat("s={0}\r\n", _username);
        // The connection line names the receiver's address, while the origin line above names this
        // host's.
        data.AppendFormat("c=IN IP4 {0}\r\n", _device.EndPoint.Address);
        data.AppendFormat("t=0 0\r\n");
        data.AppendFormat("m=audio 0 RTP/AVP 96\r\n");
        data.AppendFormat("a=rtpmap:96 AppleLossless\r\n");
        // Among the format parameters, 352 matches FramesPerPacket and 44100 the sample rate used
        // by the encoder.
        data.AppendFormat("a=fmtp:96 352 0 16 40 10 14 2 255 0 0 44100\r\n");
        data.AppendFormat("a=min-latency:11025\r\n");
        // _encrypt is set by OPTIONS during Connect, so it is already decided when ANNOUNCE is
        // sent.
        if(_encrypt)
        {
            data.AppendFormat($"a=rsaaeskey:{_aes_base64}\r\n");
            data.AppendFormat($"a=aesiv:{_iv_base64}\r\n");
        }
        data.AppendFormat("\r\n");

        request.StringData = data.ToString();

        Log.WriteTrace("Sending ANNOUNCE");
        Log.WriteDebug("\n" + data.ToString().Trim());
        _client.Request(request,
            result =>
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
            });
    }

    /// <summary>
    /// Requests a sync packet flagged as first. Since _last_sync_packet is left as it is, that
    /// packet waits until a second has passed since the previous sync.
    /// </summary>
    public void SetFirstSync()
    {
        _first_sync = true;
    }

    /// <summary>
    /// Encodes one buffer of interleaved 16-bit stereo PCM, where each sample frame takes 4 bytes
    /// (1408 bytes give 352 samples), and sends it as one RTP packet, preceded by a sync packet
    /// when one is due. It throws ObjectDisposedException after disposal.
    /// </summary>
    public void WriteFrames(byte[] buf)
    {
        // av_samples
        int nb_samples = (buf.Length / 4);

        byte[] cp = null;
        byte[] avout = null;

        lock (_lock)
        {
            if (_isdisposed)
                throw new ObjectDisposedException("AirPlayClient");

            DateTime now = DateTime.UtcNow;
            if (_first_sync)
            {
                // A sync is sent at most once per second. A pending first sync within that second
                // keeps _first_sync set, and the regular sync below is skipped while it stays set.
                if (_last_sync_packet == null || (now - _last_sync_packet.Value).TotalSeconds > 1)
                {
                    cp = new byte[20];

                    // With _first_sync set, the first byte is 0x90 here, and the type byte is
                    // 0xd4.
                    cp[0] = (byte)(_first_sync ? 0x80 | 0x10 : 0x80);
                    cp[1] = (byte)(0x54 | 0x80);
                    cp[2] = 0;
                    cp[3] = 7;

                    // Bytes 4 to 7 carry the RTP time two seconds behind this packet and bytes 16
                    // to 19 carry this packet's RTP time.
                    UInt32 delayed = _rtp_time - BufferLength;
                    UInt32 current = _rtp_time;

                    cp[4] = (byte)(delayed >> 24 & 0xff);
                    cp[5] = (byte)(delayed >> 16 & 0xff);
                    cp[6] = (byte)(delayed >> 8 & 0xff);
                    cp[7] = (byte)(delayed >> 0 & 0xff);

                    // The wall-clock time sent here becomes the anchor for later sync times, and
                    // the frame count restarts from zero.
                    WriteNTPTime(cp, 8, _first_sync_time = DateTime.UtcNow);
                    _frames_since_first_sync = 0;

                    cp[16] = (byte)(current >> 24 & 0xff);
                    cp[17] = (byte)(current >> 16 & 0xff);
                    cp[18] = (byte)(current >> 8 & 0xff);
                    cp[19] = (byte)(current >> 0 & 0xff);

                    Log.WriteTrace("Sending first sync packet rtptime={0} synctime={1}", delayed, current);
                    _last_sync_packet = now;
                    _first_sync = false;
                }
            }

            // Returns the encoded length written into _alacbuf. The RTP header below takes 12
            // bytes in front of it.
            int alaclen = Native.applealac_encoder_encode(_alac_encoder, buf, buf.Length, _alacbuf);

            avout = new byte[alaclen + 12];

            avout[0] = 0x80;
            // 0x80 in byte 0 is RTP version 2. Byte 1 is payload type 0x60 (96), the type the SDP
            // declares, with bit 0x80 as the marker.
            avout[1] = (byte)(0x60 | (_marker ? 0x80 : 0x00));
            avout[2] = (byte)((_rtp_seq >> 8) & 0xff);
            avout[3] = (byte)(_rtp_seq & 0xff);
            avout[4] = (byte)((_rtp_time >> 24) & 0xff);
            avout[5] = (byte)((_rtp_time >> 16) & 0xff);
            avout[6] = (byte)((_rtp_time >> 8) & 0xff);
            avout[7] = (byte)((_rtp_time >> 0) & 0xff);

            avout[8] = (byte)((_sync_source_identifier >> 24) & 0xff);
            avout[9] = (byte)((_sync_source_identifier >> 16) & 0xff);
            avout[10] = (byte)((_sync_source_identifier >> 8) & 0xff);
            avout[11] = (byte)((_sync_source_identifier >> 0) & 0xff);
            // Only alaclen bytes are copied, so the unencrypted tail and any extra bytes from
            // Encrypt are handled as described there.
            if(_encrypt)
                Buffer.BlockCopy(Encrypt(_alacbuf, alaclen), 0, avout, 12, alaclen);
            else
                Buffer.BlockCopy(_alacbuf, 0, avout, 12, alaclen);

            // The packet is stored whole, header included, so a resend is the same bytes as the
            // original.
            lock (_retransmit)
            {
                _retransmit[_rtp_seq] = avout;
                _retransmit_seqs.Enqueue(_rtp_seq);

                // 1000 packets of 352 samples hold about 8 seconds of audio (1000 × 352 / 44100 ≈
                // 7.98 s); older sequence numbers can no longer be resent.
                if (_retransmit_seqs.Count > 1000)
                    _retransmit.Remove(_retransmit_seqs.Dequeue());
            }

            // The count grows by FramesPerPacket per call, not by nb_samples, so the sync clock
            // assumes full packets.
            _frames_since_first_sync += FramesPerPacket;

            if (!_first_sync)
            {
                // The regular sync also goes out at most once per second, and its NTP time comes
                // from the first-sync anchor plus samples sent.
                if (_last_sync_packet == null || (now - _last_sync_packet.Value).TotalSeconds > 1)
                {
                    cp = new byte[20];

                    cp[0] = (byte)(_first_sync ? 0x80 | 0x10 : 0x80);
                    cp[1] = (byte)(0x54 | 0x80);
                    cp[2] = 0;
                    cp[3] = 7;

                    // The lagged time is one packet further back than in the first sync. For
                    // example, with _rtp_time 1000000 it is 1000000 − 88200 − 352 = 911448.
                    UInt32 delayed = _rtp_time - BufferLength - FramesPerPacket;
                    UInt32 current = _rtp_time;

                    cp[4] = (byte)(delayed >> 24 & 0xff);
                    cp[5] = (byte)(delayed >> 16 & 0xff);
                    cp[6] = (byte)(delayed >> 8 & 0xff);
                    cp[7] = (byte)(delayed >> 0 & 0xff);

                    WriteNTPTime(cp, 8, _first_sync_time + TimeSpan.FromSeconds(_frames_since_first_sync / 44100.0));

                    cp[16] = (byte)(current >> 24 & 0xff);
                    cp[17] = (byte)(current >> 16 & 0xff);
                    cp[18] = (byte)(current >> 8 & 0xff);
                    cp[19] = (byte)(current >> 0 & 0xff);

                    _last_sync_packet = now;
                }
            }

            // The marker, sequence and time are advanced only after the packet and sync are built,
            // so both carry this packet's values.
            _marker = false;
            ++_rtp_seq;
            _rtp_time += (uint)nb_samples;
        }

        // Sends happen outside the lock; a sync packet leaves from the control socket toward the
        // receiver's control port before the audio packet.
        if (cp != null)
        {
            try
            {
                _control_insock.SendTo(cp, new IPEndPoint(_device.EndPoint.Address, _control_port));
                Log.WriteDebug("Sent sync packet\n{0}", Utils.ToXxd(cp, 0, cp.Length));
            }
            catch (Exception e)
            {
                Log.WriteWarning("failed to send sync packet: {0}", e.Message);
            }
        }

        try
        {
            _audio_outsock.SendTo(avout, new IPEndPoint(_device.EndPoint.Address, _server_port));
        }
        catch (Exception e)
        {
            Log.WriteWarning("failed to send rtp audio packet: {0}", e.Message);
        }
    }

    /// <summary>
    /// Starts the stream. It resets the RTP state, sends RECORD with the starting seq and time, and
    /// on a 200 reply marks recording and sends the stored volume.
    /// </summary>
    public void Record(ResultCallback cb_result)
    {
        lock (_lock)
        {
            // A random starting sequence and timestamp, set under the lock so WriteFrames never
            // sees a half-reset state; the old retransmit entries are dropped with them.
            _rtp_seq = (ushort)Utils.Random.Next(65536);
            _rtp_time = (uint)Utils.Random.Next();
            _last_sync_packet = null;
            _marker = true;
            _first_sync = true;
            _retransmit.Clear();
            _retransmit_seqs.Clear();
        }

        var request = CreateRequest("RECORD", "rtsp://" + _device.EndPoint.Address + "/" + _session_id);
        request.Headers["RTP-Info"] = string.Format("seq={0};rtptime={1}", _rtp_seq, _rtp_time);
        request.Headers["Range"] = "npt=0-";

        Log.WriteTrace("Sending RECORD");
        Log.WriteDebug("RTP-Info: seq={0};rtptime={1}", _rtp_seq, _rtp_time);
        Log.WriteDebug("Range: npt=0-");

        _client.Request(request, 
            result =>
            {
                if (result.IsSuccess)
                {
                    if (result.Value.Status == 200)
                    {
                        Log.WriteTrace("Record Succeeded");
                        _record_ok = true;

                        // A missing Audio-Latency header counts as zero.
                        if (result.Value.Headers.TryGetValue("Audio-Latency", out string latency))
                            _latency = (uint)Base.Utils.ParseInt(latency);
                        else
                            _latency = 0;

                        // cb_result receives the volume request's result, so a failed volume set
                        // fails Prepare_44100_16_2 even though RECORD succeeded.
                        _SetVolume(_volume, cb_result);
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
            });
    }

    /// <summary>
    /// Whatever values are set here are added as headers to every request built afterwards.
    /// </summary>
    public string DACPId { get; set; }
    public string ActiveRemote { get; set; }

    /// <summary>
    /// Adds the headers every request carries. Unless quiet is passed, a request is quiet whenever
    /// debug logging is off.
    /// </summary>
    private RTSPRequest CreateRequest(string method, string path, bool? quiet = null)
    {
        var request = new RTSPRequest(method, path);
        request.Quiet = quiet ?? !Log.IsDebugEnabled;

        var headers = request.Headers;
        headers["Client-Instance"] = _client_id;

        if (DACPId != null)
            headers["DACP-ID"] = DACPId;

        if (ActiveRemote!=null)
            headers["Active-Remote"] = ActiveRemote;

        headers["User-Agent"] = _user_agent;

        return request;
    }

    public void PairPinStart(ResultCallback cb_result)
    {
        CreateRequest("POST", "/pair-pin-start");
        cb_result(new Result(Status.Success));
    }

    /// <summary>
    /// PIN pair-setup in three POSTs of binary plists. The first sends the method and user id and
    /// gets the receiver's SRP public key and salt; the second sends this side's SRP public key and
    /// proof; the third sends the long-term public key sealed with AES-GCM. Any non-200 reply maps
    /// to Unauthorized.
    /// </summary>
    private void PairSetupPin(ResultCallback cb_result)
    {
        var req = CreateRequest("POST", "/pair-setup-pin");

        var dict = new Dictionary<string, object>();
        dict["method"] = "pin";
        dict["user"] = "I1Y67NO1F5VFAVPG";

        // Without a stored pair, a new Ed25519 pair is made from a 32-byte random seed; later
        // pair-verify calls and the sealed key use that pair.
        if (_pubkey == null || _privkey == null)
        {
            var seed = new byte[32];
            System.Security.Cryptography.RandomNumberGenerator.Fill(seed);
            Chaos.NaCl.Ed25519.KeyPairFromSeed(out _pubkey, out _privkey, seed);
        }

        var bplist = new BinaryPlist(dict).ToArray();
        // _password must be non-null here, because it is the SRP password.
        var password = ASCIIEncoding.ASCII.GetBytes(_password);
        var clientid = ASCIIEncoding.ASCII.GetBytes("I1Y67NO1F5VFAVPG");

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
            //next stage
            Dictionary<string, byte[]> bplist_in;
            if (!BinaryPlist.TryParseBinary(result1.Value.Data, out bplist_in))
            {
                cb_result(new Result(Status.InvalidRemoteData));
                return;
            }

            // The fixed user id also serves as the SRP identity.
            var SRPClient = new SRP6ClientSessionV1(clientid, password, bplist_in["pk"], bplist_in["salt"]);
            var proof = SRPClient.ClientProof;
            var pk = SRPClient.ClientPK;

            dict = new Dictionary<string, object>();
            dict["pk"] = pk;
            dict["proof"] = proof;

            bplist = new BinaryPlist(dict).ToArray();

            //next request
            req = CreateRequest("POST", "/pair-setup-pin");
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
                Dictionary<string, byte[]> bplist_in2;
                if (!BinaryPlist.TryParseBinary(result2.Value.Data, out bplist_in2))
                {
                    cb_result(new Result(Status.InvalidRemoteData));
                    return;
                }

                // The AES key is the first 16 bytes of SHA-512 over the label "Pair-Setup-AES-Key"
                // followed by the SRP session key; the IV is derived the same way from its own
                // label.
                var epk_info = UTF8Encoding.UTF8.GetBytes("Pair-Setup-AES-Key");
                var epk_value = new byte[epk_info.Length + SRPClient.SessionKey.Length];
                System.Buffer.BlockCopy(epk_info, 0, epk_value, 0, epk_info.Length);
                System.Buffer.BlockCopy(SRPClient.SessionKey, 0, epk_value, epk_info.Length, SRPClient.SessionKey.Length);
                var epk_sha512 = System.Security.Cryptography.SHA512.HashData(epk_value);

                var epk_key = new byte[16]; //truncate to 128 bits
                System.Buffer.BlockCopy(epk_sha512, 0, epk_key, 0, 16);

                var epk_iv_info = UTF8Encoding.UTF8.GetBytes("Pair-Setup-AES-IV");
                var epk_iv_value = new byte[epk_iv_info.Length + SRPClient.SessionKey.Length];
                System.Buffer.BlockCopy(epk_iv_info, 0, epk_iv_value, 0, epk_iv_info.Length);
                System.Buffer.BlockCopy(SRPClient.SessionKey, 0, epk_iv_value, epk_iv_info.Length, SRPClient.SessionKey.Length);
                var epk_iv_sha512 = System.Security.Cryptography.SHA512.HashData(epk_iv_value);

                var epk_iv = new byte[16]; //truncate to 128 bits
                System.Buffer.BlockCopy(epk_iv_sha512, 0, epk_iv, 0, 16);

                // The IV's last byte is incremented, with 0xFF wrapping to 0x00, and the loop
                // leaves after that byte.
                for (int i = epk_iv.Length - 1; i >= 0; i--)
                {
                    if (++epk_iv[i] != 0x100)
                        break;
                }

                //run AES GCM
                var bc_aes_gcm = new Org.BouncyCastle.Crypto.Modes.GcmBlockCipher(new Org.BouncyCastle.Crypto.Engines.AesEngine());
                // The 128 passed here sets a 128-bit authentication tag.
                var aead = new Org.BouncyCastle.Crypto.Parameters.AeadParameters(new Org.BouncyCastle.Crypto.Parameters.KeyParameter(epk_key), 128, epk_iv);
                bc_aes_gcm.Init(true, aead);
                var aes_gcm_input = new byte[32];
                Buffer.BlockCopy(_pubkey, 0, aes_gcm_input, 0, 32);
                // GetOutputSize leaves room for the 32 encrypted key bytes plus the tag. epk takes
                // the first 32 output bytes, and authTag takes everything after what ProcessBytes
                // produced.
                var aes_gcm_output = new byte[bc_aes_gcm.GetOutputSize(aes_gcm_input.Length)];
                var bc_aes_len = bc_aes_gcm.ProcessBytes(aes_gcm_input, 0, aes_gcm_input.Length, aes_gcm_output, 0);
                bc_aes_gcm.DoFinal(aes_gcm_output, bc_aes_len);
                var epk = new byte[32];
                Buffer.BlockCopy(aes_gcm_output, 0, epk, 0, 32);
                byte[] authtag = new byte[aes_gcm_output.Length - bc_aes_len];
                Buffer.BlockCopy(aes_gcm_output, bc_aes_len, authtag, 0, authtag.Length);

                //final request
                dict = new Dictionary<string, object>();
                dict["epk"] = epk;
                dict["authTag"] = authtag;

                bplist = new BinaryPlist(dict).ToArray();

                //next request
                req = CreateRequest("POST", "/pair-setup-pin");
                req.Data = bplist;
                req.Headers["Content-Type"] = "application/x-apple-binary-plist";

                _client.Request(req, result3 =>
                {
                    if (!result3.IsSuccess)
                    {
                        cb_result(result3);
                        return;
                    }
                    if (result3.Value.Status != 200)
                    {
                        cb_result(new Result(Status.Unauthorized));
                        return;
                    }
                    Log.WriteDebug("pair-setup-pin finished");

                    // The third reply is handed on as is; its body is not read.
                    cb_result(result3);
                });

            });

        });
    }

    /// <summary>
    /// Pair-verify in two POSTs. It needs _pubkey and _privkey already set: Connect calls it only
    /// with a stored pair or after PIN setup, which creates one.
    /// </summary>
    private void PairVerify(ResultCallback cb_result)
    {
        // A new X25519 key pair for each attempt, so each verification uses a fresh shared secret.
        var privkey = new byte[32];
        System.Security.Cryptography.RandomNumberGenerator.Create().GetBytes(privkey);
		var pubkey = Chaos.NaCl.MontgomeryCurve25519.GetPublicKey(privkey);

        // The first message is 68 bytes: 0x01, three zero bytes, the 32-byte ephemeral public key
        // and the 32-byte long-term Ed25519 public key.
        var indata = new byte[1 + 3 + pubkey.Length + _pubkey.Length];
        indata[0] = 0x1;
        Buffer.BlockCopy(pubkey, 0, indata, 1 + 3, pubkey.Length);
        Buffer.BlockCopy(_pubkey, 0, indata, 1 + 3 + pubkey.Length, _pubkey.Length);

        var req = CreateRequest("POST", "/pair-verify");
        req.Data = indata;
        req.Headers["Content-Type"] = "application/octet-stream";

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

            // The reply starts with the receiver's 32-byte ephemeral public key, so a shorter body
            // is rejected.
            if (result1.Value.Data == null || result1.Value.Data.Length < 32)
            {
                cb_result(new Result(Status.InvalidRemoteData));
                return;
            }

            var device_pubkey = new byte[32];
            Buffer.BlockCopy(result1.Value.Data, 0, device_pubkey, 0, 32);
            var sharedsecret = Chaos.NaCl.MontgomeryCurve25519.KeyExchange(device_pubkey, privkey);
            var info = UTF8Encoding.UTF8.GetBytes("Pair-Verify-AES-Key");
            var enckey_in = new byte[info.Length+sharedsecret.Length];
            Buffer.BlockCopy(info, 0, enckey_in, 0, info.Length);
            Buffer.BlockCopy(sharedsecret, 0, enckey_in, info.Length, sharedsecret.Length);

            // The AES key and IV are each the first 16 bytes of SHA-512 over their label followed
            // by the shared secret.
            var sha = System.Security.Cryptography.SHA512.HashData(enckey_in);
            var enckey = new byte[16];
            Buffer.BlockCopy(sha, 0, enckey, 0, 16);

            //init vector
            info = UTF8Encoding.UTF8.GetBytes("Pair-Verify-AES-IV");
            var iv_in = new byte[info.Length + sharedsecret.Length];
            Buffer.BlockCopy(info, 0, iv_in, 0, info.Length);
            Buffer.BlockCopy(sharedsecret, 0, iv_in, info.Length, sharedsecret.Length);

            var iv_out = System.Security.Cryptography.SHA512.HashData(iv_in);
            var iv = new byte[16];
            Buffer.BlockCopy(iv_out, 0, iv, 0, 16);

            //sign
            var sign_in = pubkey.Concat(device_pubkey).ToArray();
            // This side proves it holds the long-term key by signing its own ephemeral public key
            // followed by the receiver's.
            var signature = Chaos.NaCl.Ed25519.Sign(sign_in, _privkey);

            // The reply must carry at least 64 bytes after the key, because the keystream offset
            // below depends on it.
            if (result1.Value.Data.Length - 32 < signature.Length)
            {
                cb_result(new Result(Status.InvalidRemoteData));
                return;
            }

            //encrypt aes/ctr/nopad
            var cipher = Org.BouncyCastle.Security.CipherUtilities.GetCipher("AES/CTR/NoPadding");
            var parm = Org.BouncyCastle.Security.ParameterUtilities.CreateKeyParameter("AES", enckey);
            var piv = new Org.BouncyCastle.Crypto.Parameters.ParametersWithIV(parm, iv);

            cipher.Init(true, piv);
            var data_in = new byte[result1.Value.Data.Length -32+ signature.Length];
            // In CTR mode the reply's encrypted bytes are run through the cipher first only to
            // advance the keystream; the signature is then encrypted with the keystream that
            // follows them.
            var data_out_len = cipher.ProcessBytes(result1.Value.Data, 32, result1.Value.Data.Length-32, data_in, 0);
            cipher.ProcessBytes(signature, 0, signature.Length, data_in, data_out_len);

            cipher.DoFinal();
            var enc = new byte[signature.Length+4];
            // The second message is four zero bytes followed by 64 bytes from data_in at offset
            // 64. With a 96-byte reply that is exactly the encrypted signature.
            Buffer.BlockCopy(data_in, 64, enc, 4, 64);

            req = CreateRequest("POST", "/pair-verify");
            req.Data = enc;
            req.Headers["Content-Type"] = "application/octet-stream";

            _client.Request(req, result2 =>
            {
                if (!result2.IsSuccess)
                {
                    cb_result(result2);
                    return;
                }
                if (result2.Value.Status !=200)
                {
                    cb_result(new Result(Status.Unauthorized));
                    return;
                }
                cb_result(result2);
            });
        });
    }

    /// <summary>
    /// Sends OPTIONS and returns the method names from the Public header. After a 401 it retries
    /// once with HTTP Digest credentials when a password is set.
    /// </summary>
    private void Options(ResultCallback<IList<string>> cb_result)
    {
        Log.WriteInfo("REQUESTING OPTIONS *");
        var request = CreateRequest("OPTIONS", "*");

        if (_auth_header != null)
            request.Headers["Authorization"] = _auth_header;
        // Fixed challenge value; only the presence of the response header is checked, never its
        // content.
        request.Headers["Apple-Challenge"] = "09KF45soMYmvj6dpsUGiIg";


        _client.Request(request, 
            result =>
            {
                if (result.IsSuccess)
                {
                    if (result.Value.Headers.ContainsKey("Apple-Response"))
                    {
                        _encrypt = true;
                    }
                    if(result.Value.Headers.TryGetValue("Public", out string options))
                    {
                        // Commas are removed and the rest split on spaces. For example, "ANNOUNCE,
                        // SETUP, RECORD" yields three names.
                        var headers = options.Replace(",", "").Split(_space, StringSplitOptions.RemoveEmptyEntries);
                        cb_result(new Result<IList<string>>(headers));
                    }
                    else if (result.Value.Status == 401)
                    {
                        // did not get back public options, likely needs authentication

                        if (_auth_header != null || _password == null)
                        {
                            // A second 401 after digest was already tried, or a 401 with no
                            // password, ends as Unauthorized, so there is at most one retry.
                            cb_result(new Result<IList<string>>(Status.Unauthorized));
                            return;
                        }

                        // Realm and nonce are taken from the quoted values in WWW-Authenticate; if
                        // either is missing, null is formatted as an empty string.
                        if (result.Value.Headers.TryGetValue("WWW-Authenticate", out string w3a))
                        {
                            string realm = null;

                            var rx1 = new Regex("realm=\"([^\"]+)\"");
                            var m1 = rx1.Match(w3a);
                            if (m1.Success)
                                realm = m1.Groups[1].Value;

                            string nonce = null;

                            var rx2 = new Regex("nonce=\"([^\"]+)\"");
                            var m2 = rx2.Match(w3a);
                            if (m2.Success)
                                nonce = m2.Groups[1].Value;

                            var username = "iTunes";
                            var method = "OPTIONS";
                            var uri = "*";

                            var response = ComputeHttpDigest(realm, username, _password, method, uri, nonce);

                            // Built for method OPTIONS and URI "*", so this header is valid only
                            // for OPTIONS, the only request that sends it.
                            _auth_header = string.Format("Digest username=\"{0}\", realm=\"{1}\", nonce=\"{2}\", uri=\"{3}\", response=\"{4}\"", username, realm, nonce, uri, response);
                            Options(cb_result);
                        }
                        else
                        {
                            cb_result(new Result<IList<string>>(Status.InvalidRemoteData));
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
            });
    }

    /// <summary>
    /// Lowercase hex of the MD5 of the string's ASCII bytes, the form HTTP Digest expects.
    /// </summary>
    private string MD5(string s)
    {
        return BitConverter
            .ToString(System.Security.Cryptography.MD5.HashData(ASCIIEncoding.ASCII.GetBytes(s)))
            .Replace("-", "").ToLower();
    }

    /// <summary>
    /// HTTP Digest without qop: the MD5 of HA1, the nonce and HA2, joined by colons, where HA1
    /// hashes user, realm and password and HA2 hashes method and URI.
    /// </summary>
    private string ComputeHttpDigest(string realm, string username, string password, string method, string uri, string nonce)
    {
        string ha1 = MD5(username + ":" + realm + ":" + password);

        string ha2 = MD5(method + ":" + uri);

        string response = MD5(ha1 + ":" + nonce + ":" + ha2);

        return response;
    }

    /// <summary>
    /// Releases everything at most once under the lock. Each release has its own try, so one
    /// failure does not skip the rest. Closing the sockets ends the receive loops, and Disconnected
    /// is not raised from here.
    /// </summary>
    public void Dispose()
    {
        lock (_lock)
        {
            if (_isdisposed)
                return;

            _isdisposed = true;

            try
            {
                _client.Dispose();
            }
            catch
            {
            }
            try
            {
                _timing_insock.Close();
            }
            catch
            {
            }
            try
            {
                _control_insock.Close();
            }
            catch
            {
            }
            try
            {
                _audio_outsock.Close();
            }
            catch
            {
            }

            // The handle is zeroed after deletion so a later call can never free it twice.
            if (_alac_encoder != IntPtr.Zero)
            {
                try
                {
                    Native.applealac_encoder_delete(_alac_encoder);
                }
                catch
                {
                }
            }
            _alac_encoder = IntPtr.Zero;
        }
    }

    /// <summary>
    /// Reports success without sending any request.
    /// </summary>
    public void Feedback(ResultCallback cb_result)
    {
        // we don't need to send feedback so just pretend it's successful.
        cb_result(Status.Success);
    }

    /// <summary>
    /// P/Invoke bindings to the native encoder library with the cdecl calling convention.
    /// </summary>
    private static class Native
    {
        [DllImport("applealac", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr applealac_encoder_new(int frames_per_packet, int samplerate, int bitspersample, int channels);

        [DllImport("applealac", CallingConvention = CallingConvention.Cdecl)]
        public static extern void applealac_encoder_delete(IntPtr encoder);

        /// <summary>
        /// Returns the number of encoded bytes written to alac_data; WriteFrames passes a 4096-byte
        /// buffer for it.
        /// </summary>
        [DllImport("applealac", CallingConvention = CallingConvention.Cdecl)]
        public static extern int applealac_encoder_encode(IntPtr encoder, byte[] pcm_data, int pcm_size, byte[] alac_data);
    }
}
