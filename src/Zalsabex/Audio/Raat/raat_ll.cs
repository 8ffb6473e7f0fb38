/*
 * Runs a TCP client for a framed binary protocol in which every message is an 8-byte big-endian
 * header (total length including the header, then message type) followed by a body. Connect starts
 * an asynchronous connect. On success it starts the receive loop, the keepalive timer, optional
 * log polling, and then the virtual Initialize, whose answer decides Connected or
 * ConnectionFailed. Outgoing frames pass from SendMessage to _Write, which keeps one send in
 * flight and queues the rest. Incoming bytes pass through the header/body state machine in
 * ev_client_read to OnMessageReceived_LL, which routes responses by request id to callbacks in
 * _pending and posts them to the thread captured at construction. SyncRoot guards the buffer,
 * parse and pending state shared between socket callbacks and callers. DiscoveryData is a plain
 * property bag with a one-line Summary.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Zalsabex.BitsManagement;
using System.Text;
using Eldelin;
using System.Threading;
using System.Threading.Tasks;
using Base;
using Zalsabex.JSONExtensions;
using System;
using Zalsabex;


namespace Zalsabex.Audio.Raat
{
    /// <summary>
    /// Named Status values; for any status string other than Success, _TranslateResponse builds a
    /// new Status from that string.
    /// </summary>
    public static class RaatStatus
    {
        public static readonly Status ScriptError = new Status("ScriptError");
        public static readonly Status NotFound = new Status("NotFound");
        public static readonly Status HashMismatch = new Status("HashMismatch");
        public static readonly Status InvalidSignature = new Status("InvalidSignature");
        public static readonly Status UnsupportedKey = new Status("UnsupportedKey");
    }

    public class Client : IDisposable
    {
        /// <summary>
        /// Read once per process: any value for the raattrace command line option enables debug
        /// output for every instance and starts the 200 ms log polling in Connect.
        /// </summary>
        private static bool _debug = CommandLine.Get("raattrace") != null;

        /// <summary>
        /// Captured at construction; state events, keepalive setup, Initialize and response
        /// callbacks are posted here so they run there instead of on socket callback threads.
        /// </summary>
        protected readonly CallingThread Dispatcher;
        private readonly IPEndPoint _ipep;
        private TcpClient _client;
        private volatile bool _isdisposed = false;
        /// <summary>
        /// Last freshly minted request id, so minted ids start at 1; ids released by final
        /// responses are reused from _freerids before a new one is minted.
        /// </summary>
        private int _ridgen = 0;
        private readonly string _log_name;

        protected Zalsabex.BitsManagement.Bit _debug_bit;
        /// <summary>
        /// Connection generation, incremented by Connect and by OnDisconnected; the keepalive timer
        /// captures the value at connect time and bails out once it differs, so a timer from an
        /// earlier link does not ping a later one.
        /// </summary>
        private int _connectseq = 0;

        /// <summary>
        /// A request may receive several responses; isfinal is set only on the last one, after
        /// which the request id is released.
        /// </summary>
        public delegate void JsonResponseCallback(object jobj, bool isfinal);
        /// <summary>
        /// Keepalives are sent every 2000 ms, and the link is dropped when nothing has been read
        /// for more than 10000 ms.
        /// </summary>
        private const int LL_DEFAULT_KEEPALIVE = 2000;
        private const int LL_DEFAULT_KEEPALIVE_TIMEOUT = 10000;

        // BUFFER STATE
        private int _readoff = 0;
        /// <summary>
        /// Position and count of bytes from the last receive in _readbuf that ev_client_read has
        /// not consumed yet.
        /// </summary>
        private int _readcount = 0;
        /// <summary>
        /// Progress through _writebuf, the one frame currently being sent; _writebuf is null when
        /// no send is in flight.
        /// </summary>
        private int _writeoff = 0;
        private int _writecount = 0;
        private byte[] _writebuf;

        // PARSE STATE

        private enum ParseState { ReadingHeader, ReadingBody }
        private ParseState _readstate = ParseState.ReadingHeader;
        /// <summary>
        /// Header bytes gathered so far; a header may straddle several receives, so this survives
        /// between them.
        /// </summary>
        private int _headerfill = 0;
        /// <summary>
        /// Total frame length as sent, including the 8 header bytes, so the body is this minus 8.
        /// </summary>
        private uint _header_length = 0;
        private uint _header_message_type = 0;
        private byte[] _bodybuf = null;
        private int _bodyfill = 0;
        /// <summary>
        /// Frames claiming more than 4 MiB, or less than the header itself, are protocol
        /// violations, which bounds the body allocation.
        /// </summary>
        private const int MAX_MESSAGE_LEN = 4 * 1024 * 1024;
        private const int HEADER_LENGTH = 8;

        /// <summary>
        /// Refreshed for every byte-handling pass of ev_client_read and compared against the
        /// timeout in _SendKeepalive.
        /// </summary>
        private DateTime _last_read_time;

        /// <summary>
        /// Types with the high bit set belong to the link layer and are handled here; all others go
        /// to OnMessageRecieved.
        /// </summary>
        private const uint LL_REQUEST = 0x80000001u;
        private const uint LL_RESPONSE = 0x80000002u;
        private const uint LL_KEEPALIVE = 0x80000003u;
        private const uint LL_BEGIN_KEEPALIVE = 0x80000004u;
        private const uint LL_END_KEEPALIVE = 0x80000005u;

        protected bool IsDisposed
        {
            get { return _isdisposed; }
        }

        /// <summary>
        /// Subclasses may set _debug_bit to enable debug output per instance, alongside the
        /// process-wide flag.
        /// </summary>
        protected bool _debug_bit_enabled => _debug_bit != null && _debug_bit.GetBool();

        /// <summary>
        /// Only Debug output is gated by the flags; Trace and Warning lines always reach Log with
        /// the same prefix.
        /// </summary>
        private void WriteDebug(string s) { if (_debug || _debug_bit_enabled) Log.WriteDebug("[raat_ll/client] [" + _log_name + "] " + s); }
        private void WriteDebug(string s, params object[] args) { if (_debug || _debug_bit_enabled) Log.WriteDebug("[raat_ll/client] [" + _log_name + "] " + string.Format(s, args)); }
        private void WriteTrace(string s) { Log.WriteTrace("[raat_ll/client] [" + _log_name + "] " + s); }
        private void WriteTrace(string s, params object[] args) { Log.WriteTrace("[raat_ll/client] [" + _log_name + "] " + string.Format(s, args)); }
        private void WriteWarning(string s) { Log.WriteWarning("[raat_ll/client] [" + _log_name + "] " + s); }
        private void WriteWarning(string s, params object[] args) { Log.WriteWarning("[raat_ll/client] [" + _log_name + "] " + string.Format(s, args)); }

        private string Peer => "raat:" + _ipep?.ToString();
        /// <summary>
        /// RepeatFailures.Shared decides, per peer string and exception, whether this failure is
        /// worth a warning; otherwise it is logged at Debug, and Connect reports success to it
        /// after EndConnect.
        /// </summary>
        private void WriteConnectFailure(string s, Exception e)
        {
            if (RepeatFailures.Shared.ShouldWarn(Peer, e))
                Log.WriteWarning("[raat_ll/client] [" + _log_name + "] " + s
                    + " (repeats are logged at Debug until it connects)");
            else
                Log.WriteDebug("[raat_ll/client] [" + _log_name + "] " + s);
        }

        /// <summary>
        /// Returns the socket of the current TcpClient, which Connect replaces after a disconnect,
        /// so a held reference can go stale.
        /// </summary>
        protected Socket Socket { get { return _client.Client; } }

        public IPEndPoint LocalEndPoint
        {
            get
            {
                // Reads _client.Client once into a local so a concurrent replacement cannot change
                // which socket is queried mid-call.
                var sk = _client.Client; if (sk == null) return null;
                try
                {
                    return sk.LocalEndPoint as IPEndPoint;
                }
                catch (ObjectDisposedException)
                {
                    // bug 105512: We're reading the property in one
                    // thead, while someone disposes the socket
                    // underneath us.
                    return null;
                }
            }
        }

        /// <summary>
        /// True only after Initialize reported success, and until a disconnect, failure or Dispose
        /// changes the state.
        /// </summary>
        public bool IsConnected { get { return !_isdisposed && _clientstate == ClientState.Connected; } }
        protected readonly object SyncRoot = new object();
        private volatile ClientState _clientstate = ClientState.Disconnected;
        /// <summary>
        /// Timer owners hold the periodic keepalive and log timers so Dispose can cancel them.
        /// </summary>
        private readonly CallingThread.TimerOwner _keepaliveTimer = new CallingThread.TimerOwner();
        private readonly CallingThread.TimerOwner _logTimer = new CallingThread.TimerOwner();
        /// <summary>
        /// Maps request ids to response callbacks; the entry is removed and the id recycled when a
        /// final response arrives.
        /// </summary>
        private readonly Dictionary<int, ResponseCallback_LL> _pending = new Dictionary<int, ResponseCallback_LL>();
        /// <summary>
        /// Frames waiting while another send is in flight; FIFO order keeps frames on the wire in
        /// the order they were written.
        /// </summary>
        private readonly Queue<Tuple<byte[], int>> _pending_writes = new Queue<Tuple<byte[], int>>();
        private readonly Queue<int> _freerids = new Queue<int>();
        /// <summary>
        /// 32 KiB receive buffer; larger frames are assembled into _bodybuf across several
        /// receives.
        /// </summary>
        private byte[] _readbuf = new byte[32768];
        private byte[] _headerbuf = new byte[HEADER_LENGTH];
        /// <summary>
        /// -1 means no log entry has been seen yet, so the first get_log request carries no
        /// min_seq.
        /// </summary>
        private int _get_log_min_seq = -1;

        /// <summary>
        /// Creates the TcpClient only; nothing touches the network until Connect. Construct on the
        /// thread that should receive callbacks, since it becomes Dispatcher.
        /// </summary>
        public Client(IPEndPoint ipep, string log_name = "")
        {
            Dispatcher = CallingThread.Current;
            _ipep = ipep;
            _client = new TcpClient();
            _log_name = log_name;
        }

        public event Action<Client, ClientState> StateChanged;
        /// <summary>
        /// Stores the state under the lock and ignores repeats, then posts the event outside the
        /// lock so handlers run on the dispatcher thread without holding SyncRoot.
        /// </summary>
        private void _ChangeState(ClientState state)
        {
            lock (SyncRoot)
            {
                if (_clientstate == state) return;
                _clientstate = state;
            }
            Dispatcher.Post(() => { StateChanged?.Invoke(this, state); });
        }
        /// <summary>
        /// The silence check rides on the keepalive timer, so after more than 10000 ms without data
        /// it fires on the next 2000 ms tick; a peer that went quiet is dropped roughly 10 to 12
        /// seconds after its last byte.
        /// </summary>
        private void _SendKeepalive()
        {
            SendMessage(LL_KEEPALIVE, new byte[] { });

            if ((DateTime.UtcNow - _last_read_time) > TimeSpan.FromMilliseconds(LL_DEFAULT_KEEPALIVE_TIMEOUT))
            {
                WriteTrace("no data received for >{0}ms. Killing connection.", LL_DEFAULT_KEEPALIVE_TIMEOUT);
                // OnDisconnected bumps _connectseq, so this timer's next tick sees a changed
                // generation and stops sending.
                OnDisconnected($"no data received for >{LL_DEFAULT_KEEPALIVE_TIMEOUT}ms. Killing connection.");
            }
        }
        /// <summary>
        /// Everything is posted to the dispatcher, so the begin-keepalive frame, the first
        /// keepalive and the periodic timer are set up from that thread.
        /// </summary>
        private void _BeginKeepalive(int connectseq)
        {
            Dispatcher.Post(
                () =>
                {
                    // hack bit: tell client to watchdog if we don't see data for N msec.
                    //
                    var opts = new byte[]{
                      // watchdog: 0x000007d0 = 2000
                      0x00, 0x00,
                       0x07, 0xd0,
                      // timer: 0x00002710 = 10000
                      0x00, 0x00,
                      0x27, 0x10
                    };
                    WriteDebug("[debug]    _BeginKeepalive (0)");
                    SendMessage(LL_BEGIN_KEEPALIVE, opts);
                    WriteDebug("[debug]    _BeginKeepalive (1)");
                    // immediately send a keepalive
                    _SendKeepalive();
                    WriteDebug("[debug]    _BeginKeepalive (2)");
                    // The callback returns true, the value ev_log_timer also returns once
                    // disposed, when the generation changed or the client is disposed; otherwise
                    // it sends a keepalive and returns false.
                    _keepaliveTimer.TrySetTimer(() =>
                      CallingThread.Current.AddPeriodicTimer(LL_DEFAULT_KEEPALIVE, () =>
                      {
                          if (_connectseq != connectseq || _isdisposed) return true;
                          _SendKeepalive();
                          return false;
                      })
                    );
                });
        }

        /// <summary>
        /// Allowed only in the Disconnected state. After OnDisconnected the client can reconnect,
        /// but a failed attempt disposes it and leaves ConnectionFailed, which this check rejects.
        /// </summary>
        public void Connect(int? timeout_ms = null)
        {
            int connectseq = ++_connectseq;
            if (_clientstate != ClientState.Disconnected)
                throw new InvalidOperationException("Connect called in " + _clientstate.ToString() + " state");
            lock (SyncRoot)
            {
                // A client closed by OnDisconnected is replaced, and the buffer state of the old link is cleared.
                if (_client.Client == null)
                {
                    _client = new TcpClient();
                    // _readoff needs no reset: with _readcount at zero it is ignored, and the next
                    // receive sets it to 0.
                    _readcount = 0;
                    _headerfill = 0;
                    _readstate = ParseState.ReadingHeader;
                    _writebuf = null;
                    _pending_writes.Clear();
                }
            }
            _ChangeState(ClientState.Connecting);
            _client.Client.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, 1);
            int once = 0;
            // The timeout timer and the connect callback race on this counter, and whichever
            // brings it to 1 owns the outcome. Example: the timer fires first, once becomes 1 and
            // OnConnectionFailed disposes; a late connect callback sees 2, calls EndConnect only
            // to finish the operation, and returns.
            Action onceOnly = () => { if (Interlocked.Increment(ref once) == 1) OnConnectionFailed(); };
            // Without timeout_ms, only the socket's own connect failure ends a stalled attempt.
            if (timeout_ms != null) CallingThread.Current.AddOneShotTimer(timeout_ms.Value, onceOnly);
            try
            {
                _client.BeginConnect(_ipep.Address, _ipep.Port, (ar) =>
                {
                    if (Interlocked.Increment(ref once) != 1) { try { _client.EndConnect(ar); } catch { }; return; } // timed out
                    try
                    {
                        WriteDebug("[debug] (0) begin");
                        _client.EndConnect(ar);
                        RepeatFailures.Shared.Succeeded(Peer);
                        WriteDebug("[debug] (1) end connect");
                        // NoDelay must be on; otherwise the throw lands in the catch below and the
                        // attempt fails like any other connect error.
                        if (!_client.Client.NoDelay) throw new InvalidOperationException("no nodelay");
                        _BeginRead();
                        WriteDebug("[debug] (2) begin read");
                        // Seeds the silence watchdog, so the 10000 ms limit counts from connection
                        // time until the first byte arrives.
                        _last_read_time = DateTime.UtcNow;
                        _BeginKeepalive(connectseq);
                        WriteDebug("[debug] (3) begin keep alive");
                        if (_debug) _logTimer.TrySetTimer(() => CallingThread.Current.AddPeriodicTimer(200, ev_log_timer));
                        // State stays Connecting, although frames can already be sent, until
                        // Initialize reports back on the dispatcher; only true moves to Connected.
                        Dispatcher.Post(() => Initialize((ok) =>
                        {
                            if (_isdisposed) return;
                            if (ok)
                            {
                                WriteDebug("[debug] (4) ok");
                                _ChangeState(ClientState.Connected);
                            }
                            else
                            {
                                WriteDebug("[debug] (5) not ok");
                                OnConnectionFailed();
                            }
                        }));
                    }
                    catch (Exception e) { WriteConnectFailure("failed to connect(0) " + e.Message, e); OnConnectionFailed(); }
                }, null);
            }
            catch (Exception e) { WriteConnectFailure("failed to connect(1) " + e.Message, e); OnConnectionFailed(); }
        }

        /// <summary>
        /// Default reports success immediately. An override must call cb_done, because by then the
        /// connect timeout has already lost the race and the state would otherwise stay Connecting.
        /// </summary>
        protected virtual void Initialize(Action<bool> cb_done)
        {
            cb_done(true);
        }

        /// <summary>
        /// Keeps one send in flight: an idle link starts sending this buffer at once, and a busy
        /// one queues it. The queue is non-empty only while _writebuf is set, which the throw
        /// enforces; zero-length writes are ignored.
        /// </summary>
        private void _Write(byte[] buf, int len)
        {
            if (len == 0) return;
            lock (SyncRoot)
            {
                if (_isdisposed) return;
                if (_writebuf == null)
                {
                    if (_pending_writes.Count > 0) throw new InvalidOperationException();

                    _writebuf = buf;
                    _writeoff = 0;
                    _writecount = len;
                    _BeginWrite();
                }
                else _pending_writes.Enqueue(Tuple.Create(buf, len));
            }
        }
        /// <summary>
        /// Reuses released ids first, in release order. Example: ids 1, 2 and 3 are in use and 2
        /// gets its final response, so the next request gets 2 rather than 4.
        /// </summary>
        private int _GetRequestId()
        {
            lock (SyncRoot)
            {
                if (_freerids.Count != 0) return _freerids.Dequeue();
                return ++_ridgen;
            }
        }
        /// <summary>
        /// Task wrapper over the callback form; the task completes with the first Result delivered
        /// for the request.
        /// </summary>
        public Task<Result> RunScript(string script, string name, string module, string keypair, string signature)
        {
            var tcs = new TaskCompletionSource<Result>();
            RunScript(script, name, module, keypair, signature, (Result result) => { tcs.SetResult(result); });
            return tcs.Task;
        }
        /// <summary>
        /// Builds a load_script request; module and name are added only when non-null, while
        /// script, signature and keypair are always set. quiet is true, so neither the request nor
        /// its responses are traced.
        /// </summary>
        public void RunScript(string script, string name, string module, string keypair, string signature, ResultCallback cb_result)
        {
            var req = new JDictionary();
            req["request"] = "load_script";
            req["script"] = script;
            req["signature"] = signature;
            req["keypair"] = keypair;
            if (module != null) req["module"] = module;
            if (name != null) req["name"] = name;
            SendRequest_LL(req, _TranslateResponse(cb_result), true);
        }
        /// <summary>
        /// Each response, final or not, becomes a Result: the string Success maps to
        /// Status.Success, and any other status string becomes a new Status carrying the optional
        /// message.
        /// </summary>
        private JsonResponseCallback _TranslateResponse(ResultCallback cb_result)
        {
            return (object jobj, bool isf) =>
            {
                try
                {
                    var status = jobj.GetString("status");
                    if (status == "Success")
                    {
                        cb_result((Result)Status.Success);
                    }
                    else
                    {
                        cb_result(new Result(new Status(status), jobj.GetOptString("message")));
                    }
                }
                catch (Exception e)
                {
                    Log.WriteException("While parsing RAAT response", e);
                }
            };
        }

        /// <summary>
        /// Polls the peer's log every 200 ms when raattrace is on, asking for entries from min_seq
        /// onward and moving that cursor past the highest sequence seen.
        /// </summary>
        private bool ev_log_timer()
        {
            if (_isdisposed) return true;
            var jreq = new JDictionary();
            jreq["request"] = "get_log";
            if (_get_log_min_seq != -1) jreq["min_seq"] = _get_log_min_seq;
            SendRequest_LL(jreq, (r, isf) =>
            {
                var jobj = (JDictionary)r;
                if (jobj.GetString("status") == "Success")
                {
                    foreach (var entryv in jobj.GetList("entries"))
                    {
                        var s = entryv.GetInt("seq");
                        var level = entryv.GetString("level");
                        var time = entryv.GetDouble("time");
                        var txt = entryv.GetOptString("text");
                        if (txt != null)
                        {
                            // Next sequence after s, wrapping to 0 after int.MaxValue; entries
                            // without text leave the cursor where it is.
                            var new_log_min_seq = (s == int.MaxValue) ? 0 : (s + 1);

                            // Advances when newer, or on wraparound, meaning the new value is in
                            // the lower half while the old one is in the upper half. Example: the
                            // old cursor is 2147483600 and s is int.MaxValue, giving 0; 0 is not
                            // greater, but 0 < 1073741823 and the old value is above it, so the
                            // cursor becomes 0.
                            if (((new_log_min_seq) > _get_log_min_seq)
                              || ((new_log_min_seq < int.MaxValue / 2) && (_get_log_min_seq > int.MaxValue / 2)))
                            {
                                _get_log_min_seq = new_log_min_seq;
                            }

                            // The time field is printed divided by 1000000 with three decimals, so
                            // 1234567 prints as 1.235.
                            WriteDebug("[D#{0}] {1:0.000} {2} {3}", s, ((double)time) / 1000000, level, txt);
                        }
                    }
                }
            }, true);
            // Returns false on every tick while the client is not disposed.
            return false;
        }

        /// <summary>
        /// JSON overload: encodes the request as UTF-8. Without a callback, the request goes out
        /// with id -1 and no pending entry. With a callback, each response body is decoded first,
        /// and a body that fails to decode is logged, as a hex dump if even UTF-8 decoding failed,
        /// and drops the connection without calling cb_response.
        /// </summary>
        public void SendRequest_LL(object req_jobj, JsonResponseCallback cb_response = null, bool quiet = false)
        {
            var content = Base.JSON.JsonEncode(req_jobj, false, false);
            if (!quiet) WriteTrace("SENT {0}", content);
            if (cb_response == null)
            {
                // for most purposes, sending the request is enough. some operations require a response
                SendRequest_LL(Encoding.UTF8.GetBytes(content), null, quiet);
            }
            else
            {
                SendRequest_LL(Encoding.UTF8.GetBytes(content),
                               (body, len, isfinal) =>
                               {
                                   string body_str = null;
                                   object jobj;
                                   try
                                   {
                                       body_str = Encoding.UTF8.GetString(body, 0, len);
                                       if (!quiet) WriteTrace("GOT {0}", body_str);
                                       jobj = Base.JSON.JsonDecode(body_str);
                                   }
                                   catch (Exception e)
                                   {
                                       WriteWarning("================================================================================");
                                       WriteWarning("Error parsing JSON: " + e);
                                       if (body_str == null)
                                           body_str = body.ToXxd(0, len);
                                       WriteWarning("================================================================================\n{0}", body_str);
                                       WriteWarning("================================================================================");
                                       OnDisconnected("SendRequest_LL error parsing json");
                                       return;
                                   }
                                   // This runs inside the low-level callback, which
                                   // OnResponseReceived_LL posts to the dispatcher, so JSON
                                   // callbacks run there too.
                                   cb_response(jobj, isfinal);
                               }, quiet);
            }
        }
        protected delegate void ResponseCallback_LL(byte[] response, int len, bool isfinal);

        protected void SendRequest_LL(byte[] request_body, ResponseCallback_LL callback = null, bool quiet = false)
        {
            SendRequest_LL(request_body, 0, request_body.Length, callback, quiet);
        }

        /// <summary>
        /// The callback is registered under the same lock the receive path holds, so a response
        /// cannot be processed before its id is in _pending. Example: rid 5 with a 10-byte payload
        /// gives a 14-byte body starting 00 00 00 05, and SendMessage frames it as 22 bytes. Id -1
        /// is sent as ff ff ff ff.
        /// </summary>
        protected void SendRequest_LL(byte[] request_body, int request_body_off, int request_body_len, ResponseCallback_LL callback = null, bool quiet = false)
        {
            lock (SyncRoot)
            {
                if (_isdisposed) return;
                int rid = -1;
                if (callback != null)
                {
                    rid = _GetRequestId();
                    _pending[rid] = callback;
                }
                var body = new byte[4 + request_body_len];
                body[0] = (byte)(rid >> 24);
                body[1] = (byte)(rid >> 16);
                body[2] = (byte)(rid >> 8);
                body[3] = (byte)(rid >> 0);
                System.Buffer.BlockCopy(request_body, request_body_off, body, 4, request_body_len);
                SendMessage(LL_REQUEST, body);
            }
        }

        /// <summary>
        /// Parses bytes left over in _readbuf before asking the socket for more. The receive
        /// callback captures the TcpClient current at this call; a zero-byte receive or any error
        /// ends in OnDisconnected.
        /// </summary>
        private void _BeginRead()
        {
            TcpClient c;
            lock (SyncRoot)
            {
                if (_isdisposed) return;
                c = _client;
                if (_readcount > 0)
                {
                    WriteDebug("[debug]    _BeginRead (0)");
                    ev_client_read();
                    return;
                }
                try
                {
                    c.Client.BeginReceive(_readbuf, 0, _readbuf.Length, SocketFlags.None,
                        (ar) =>
                        {
                            lock (SyncRoot)
                            {
                                if (_isdisposed || c == null || c.Client == null) return;
                                try
                                {
                                    _readoff = 0;
                                    _readcount = c.Client.EndReceive(ar);
                                    if (_readcount == 0)
                                    {
                                        OnDisconnected("BeginRead ead count is 0");
                                        return;
                                    }
                                    ev_client_read();
                                }
                                catch (IOException e) { OnDisconnected("BeginRead IOException(0)"); }
                                catch (SocketException e) { OnDisconnected("BeginRead SocketException(0)"); }
                                catch (ObjectDisposedException e) { OnDisconnected("BeginRead ObjectDisposedException(0)"); }
                                catch (Exception e) { WriteWarning("error reading connection: {0}", e); OnDisconnected(); }
                            }
                        }, null);
                }
                catch (IOException e) { OnDisconnected("BeginRead IOException(1)"); }
                catch (SocketException e) { OnDisconnected("BeginRead SocketException(1)"); }
                catch (ObjectDisposedException e) { OnDisconnected("BeginRead ObjectDisposedException(1)"); }
                catch (Exception e) { WriteWarning("error reading from connection: {0}", e); OnDisconnected(); }
            }
        }
        /// <summary>
        /// Re-issues partial sends at the advanced offset. Example: a 22-byte frame whose first
        /// send reports 16 bytes continues at offset 16 with 6 left; reaching 0 hands over to
        /// ev_writedone for the next queued frame.
        /// </summary>
        private void _BeginWrite()
        {
            TcpClient c;
            lock (SyncRoot)
            {
                if (_isdisposed) return;
                c = _client;
                if (_writecount == 0)
                {
                    ev_writedone();
                    return;
                }
                try
                {
                    c.Client.BeginSend(_writebuf, _writeoff, _writecount, SocketFlags.None,
                        (ar) =>
                        {
                            lock (SyncRoot)
                            {
                                if (_isdisposed || c == null || c.Client == null) return;
                                try
                                {
                                    var nwrote = c.Client.EndSend(ar);

                                    _writeoff += nwrote;
                                    _writecount -= nwrote;
                                    if (_writecount != 0) _BeginWrite();
                                    else ev_writedone();
                                }
                                catch (IOException e) { OnDisconnected("BeginWrite IOException(0)"); }
                                catch (SocketException e) { OnDisconnected("BeginWrite SocketException(0)"); }
                                catch (ObjectDisposedException e) { OnDisconnected("BeginWrite ObjectDisposedException(0)"); }
                                catch (Exception e) { WriteWarning("error writing to connection: {0}", e); OnDisconnected(); }
                            }
                        }, null);
                }
                catch (IOException e) { OnDisconnected("BeginWrite IOException(1)"); }
                catch (SocketException e) { OnDisconnected("BeginWrite SocketException(1)"); }
                catch (ObjectDisposedException e) { OnDisconnected("BeginWrite ObjectDisposedException(1)"); }
                catch (Exception e) { WriteWarning("error writing to connection: {0}", e); OnDisconnected(); }
            }
        }

        /// <summary>
        /// Closes the link but does not dispose, so Connect can run again and will build a fresh
        /// TcpClient. Bumping _connectseq stops the old keepalive timer. It is often called with
        /// SyncRoot held, which _ChangeState can re-enter.
        /// </summary>
        protected void OnDisconnected(string reason = null)
        {
            try
            {
                WriteTrace("OnDisconnected: " + (reason ?? "unknown"));
                _ChangeState(ClientState.Disconnected);
                _client.Close();
                _connectseq++;
            }
            catch (Exception e)
            {
                Log.WriteException("OnDisconnected", e);
            }
        }
        /// <summary>
        /// Final: state ConnectionFailed, then Dispose; Connect rejects later calls because the
        /// state is not Disconnected.
        /// </summary>
        protected void OnConnectionFailed()
        {
            try
            {
                _ChangeState(ClientState.ConnectionFailed);
                Dispose();
            }
            catch (Exception e)
            {
                Log.WriteException("OnConnectionFailed", e);
            }
        }
        /// <summary>
        /// Treated like a failed connection: logged, marked ConnectionFailed and disposed, so the
        /// client cannot reconnect.
        /// </summary>
        protected void OnProtocolViolation(Exception e = null)
        {
            WriteWarning("protocol violation: {0}", e == null ? "unknown" : e.ToString());
            _ChangeState(ClientState.ConnectionFailed);
            Dispose();
        }

        /// <summary>
        /// Runs with SyncRoot held after a frame is fully sent; clears the slot and starts the
        /// oldest queued frame, if any.
        /// </summary>
        private void ev_writedone()
        {
            lock (SyncRoot)
            {
                if (_isdisposed) return;
                _writebuf = null;
                if (_pending_writes.Count > 0)
                {
                    var tup = _pending_writes.Dequeue();
                    _writebuf = tup.Item1;
                    _writeoff = 0;
                    _writecount = tup.Item2;
                    _BeginWrite();
                }
            }
        }
        protected void OnReadSomething() { _last_read_time = DateTime.UtcNow; }
        /// <summary>
        /// Copies header bytes one at a time so a header can straddle receives, then copies body
        /// bytes in bulk. The loop runs until every received byte is consumed, since one receive
        /// can carry several frames or part of one, and then restarts the read.
        /// </summary>
        private void ev_client_read()
        {
            // only called with SyncRoot, only called if we have data to read
            while (_readcount > 0)
            {
                OnReadSomething();
                if (_readstate == ParseState.ReadingHeader)
                {
                    _headerbuf[_headerfill++] = _readbuf[_readoff++];
                    _readcount--;
                    if (_headerfill == HEADER_LENGTH)
                    {
                        // Big-endian decode. Example: 00 00 00 10 80 00 00 02 gives length 16 and
                        // type LL_RESPONSE, leaving an 8-byte body.
                        _header_length = (uint)((_headerbuf[0] << 24) | (_headerbuf[1] << 16) | (_headerbuf[2] << 8) | (_headerbuf[3] << 0));
                        _header_message_type = (uint)((_headerbuf[4] << 24) | (_headerbuf[5] << 16) | (_headerbuf[6] << 8) | (_headerbuf[7] << 0));
                        // The length counts the header, so 8 is an empty body. Returning here
                        // skips _BeginRead, and the violation has already disposed the client.
                        if (_header_length < HEADER_LENGTH || _header_length > MAX_MESSAGE_LEN)
                        {
                            OnProtocolViolation(new InvalidDataException("invalid message length " + _header_length));
                            return;
                        }
                        _bodybuf = new byte[(int)_header_length - 8/*for header length + magic*/];
                        _bodyfill = 0;
                        _readstate = ParseState.ReadingBody;
                    }
                }
                // Checked in the same pass, so a frame of length 8 has remain 0 and is delivered
                // as soon as its header completes, without waiting for more bytes.
                if (_readstate == ParseState.ReadingBody)
                {
                    var remain = (int)_header_length - 8 - _bodyfill;
                    var move = Math.Min(_readcount, remain);
                    if (move > 0)
                    {
                        System.Buffer.BlockCopy(_readbuf, _readoff, _bodybuf, _bodyfill, move);
                        _bodyfill += move;
                        _readcount -= move;
                        _readoff += move;
                    }
                    // A new _bodybuf is allocated for each frame, so the receiver may keep the
                    // array it is handed; resetting _headerfill starts the next frame.
                    if (_bodyfill == _header_length - 8)
                    {
                        OnMessageReceived_LL(_header_message_type, _bodybuf, ((int)_header_length) - 8);
                        _headerfill = 0;
                        _readstate = ParseState.ReadingHeader;
                    }
                }
            }
            _BeginRead();
        }

        // internal LL_ messages; these can't appear in application data
        private void OnMessageReceived_LL(uint message_type, byte[] body, int body_length)
        {
            // Application messages (high bit clear) reach OnMessageRecieved with SyncRoot held, on
            // the socket callback thread.
            if ((message_type & 0x80000000u) != 0)
            {
                switch (message_type)
                {
                    case LL_RESPONSE:
                        {
                            // Body layout: a 4-byte id, a flag byte whose low bit marks the final
                            // response, then the payload. Example: 00 00 00 07 01 7b 7d gives rid
                            // 7, final, and a 2-byte payload.
                            if (body_length < 5)
                            {
                                OnProtocolViolation(new InvalidDataException("response message too short: " + body_length));
                                break;
                            }
                            var rid = ((body[0] << 24) | (body[1] << 16) | (body[2] << 8) | (body[3] << 0));
                            var bodylen = (body_length - 5);
                            var newbody = new byte[bodylen];
                            System.Buffer.BlockCopy(body, 5, newbody, 0, bodylen);
                            OnResponseReceived_LL(rid, ((body[4] & 1) == 1), newbody, bodylen);
                            break;
                        }
                    // The read loop has already refreshed _last_read_time, which is all an
                    // incoming keepalive is needed for.
                    case LL_KEEPALIVE:
                        break;
                    // Any other link-layer type, including begin/end keepalive arriving from the
                    // peer, is logged and dropped.
                    default:
                        WriteWarning("got unknown ll message type {0}", message_type);
                        break;
                }
            }
            else
            {
                OnMessageRecieved(message_type, body, body_length);
            }
        }
        /// <summary>
        /// Responses for unknown ids, such as requests sent without a callback, are dropped. On a
        /// final response the id is freed right away, possibly before the posted callback runs; the
        /// callback was already captured, so reuse of the id does not affect it.
        /// </summary>
        private void OnResponseReceived_LL(int rid, bool is_final, byte[] body, int len)
        {
            ResponseCallback_LL cb;
            lock (SyncRoot)
            {
                if (_isdisposed) return;
                if (_pending.TryGetValue(rid, out cb))
                {
                    Dispatcher.Post(() =>
                    {
                        cb(body, len, is_final);
                    });
                    if (is_final)
                    {
                        _pending.Remove(rid);
                        _freerids.Enqueue(rid);
                    }
                }
            }
        }

        protected void SendMessage(uint message_type, byte[] body)
        {
            SendMessage(message_type, body, 0, body.Length);
        }

        /// <summary>
        /// The header holds the total length including its own 8 bytes, then the type, both
        /// big-endian. Example: an empty keepalive becomes 00 00 00 08 80 00 00 03.
        /// </summary>
        protected void SendMessage(uint message_type, byte[] body, int off, int count)
        {
            var full_length = count + HEADER_LENGTH;
            var message = new byte[full_length];
            message[0] = (byte)(full_length >> 24);
            message[1] = (byte)(full_length >> 16);
            message[2] = (byte)(full_length >> 8);
            message[3] = (byte)(full_length);
            message[4] = (byte)(message_type >> 24);
            message[5] = (byte)(message_type >> 16);
            message[6] = (byte)(message_type >> 8);
            message[7] = (byte)(message_type);

            System.Buffer.BlockCopy(body, off, message, 8, count);
            _Write(message, full_length);
        }

        /// <summary>
        /// Hook for application messages; runs under SyncRoot on the receive thread, and the base
        /// version discards them.
        /// </summary>
        protected virtual void OnMessageRecieved(uint message_type, byte[] body, int body_length) { }

        /// <summary>
        /// Called once, with SyncRoot held, from the public Dispose; overrides can release more,
        /// and the base closes the TcpClient.
        /// </summary>
        protected virtual void Dispose(bool disposing) { _client.Close(); }

        /// <summary>
        /// Cancels both timers first, then marks the client disposed once under the lock so later
        /// calls return early; the read, write, send and response paths all check _isdisposed and
        /// stop.
        /// </summary>
        public void Dispose()
        {
            _keepaliveTimer.DisposeAndCancel();
            _logTimer.DisposeAndCancel();
            lock (SyncRoot)
            {
                if (_isdisposed) return;
                _isdisposed = true;
                Dispose(true);
            }
        }
    }

    // Sood discovery packet representation
    public sealed class DiscoveryData
    {
        // host info
        public IPAddress Address { get; set; }
        public int Port { get; set; }

        // device info
        public bool IsDev { get; set; }
        public string UniqueId { get; set; }
        public int ProtocolVersion { get; set; }
        public string Version { get; set; }
        public string RaatVersion { get; set; }
        public string Model { get; set; }
        public string Vendor { get; set; }
        public string Serial { get; set; }
        public string VendorModel { get; set; }
        public string OutputName { get; set; }
        public string ConfigUrl { get; set; }
        /// <summary>
        /// Lists start empty, so discovery parsing can append without null checks.
        /// </summary>
        public IList<string> CodeSigningKeys { get; set; } = new List<string>();
        public IList<string> Capabilities { get; set; } = new List<string>();
        public string AutoName { get; set; }
        public string AppPlatform { get; set; }
        /// <summary>
        /// Example: Vendor V, Model M and OutputName Out give "V M (Out) @ address:port"; a null
        /// OutputName drops the parenthesised part.
        /// </summary>
        public string Summary
        {
            get
            {
                return string.Format("{0} {1}{2} @ {3}:{4}",
                    Vendor,
                    Model,
                    OutputName == null ? "" : " (" + OutputName + ")",
                    Address,
                    Port);
            }
        }
    }
}
