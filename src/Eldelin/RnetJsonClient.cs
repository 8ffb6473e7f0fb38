/*
 * Implements a client for a length-prefixed binary framing over TCP that carries JSON requests and
 * tagged, possibly multi-part responses. Connect (or the TcpClient constructor) reaches GotClient,
 * which starts the receive loop, the keep-alive timer and the overridable Initialize step before
 * reporting Connected. Outgoing frames go through SendMessage into a single in-flight write with a
 * FIFO of waiting buffers. Incoming bytes are parsed by ev_client_read into frames, and responses
 * are matched to pending callbacks by request id. State changes and response callbacks are posted
 * to the CallingThread captured at construction, while socket callbacks change shared state under
 * lock L; _connectseq marks which connection a deferred callback belongs to.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Collections.Generic;
using System.IO;
using Base;
using Zalsabex;
using Zalsabex.JSONExtensions;

namespace Eldelin {

public class RnetJsonClient : IDisposable {
    /// <summary>
    /// Debug-level tracing is on only when the "rnettrace" command-line option is present; it is
    /// read once and shared by all instances.
    /// </summary>
    private static bool _debug  = Zalsabex.CommandLine.Get("rnettrace") != null;
    private bool        _isdisposed;

    protected bool IsDisposed { get { return _isdisposed; } }

    protected virtual string LogName { get { return "rnet/RnetJsonClient"; } }

    void  WriteDebug(string s) { if (_debug) Log.WriteDebug( "["+LogName+"] "+s); }
    void  WriteDebug(string s, params object[] args) { if (_debug) Log.WriteDebug("["+LogName+"] "+string.Format(s, args)); }
    void  WriteTrace(string s) { Log.WriteTrace( "["+LogName+"] "+s); }
    void  WriteTrace(string s, params object[] args) { Log.WriteTrace("["+LogName+"] "+string.Format(s, args)); }
    void  WriteWarning(string s) { Log.WriteWarning("["+LogName+"] "+s); }
    void  WriteWarning(string s, params object[] args) { Log.WriteWarning("["+LogName+"] "+string.Format(s, args)); }

    /// <summary>
    /// Key under which repeated connect failures to this host and port are tracked.
    /// </summary>
    string Peer { get { return "rnet:"+_host+":"+_port.ToString(); } }

    // The first failure towards a peer is a warning; repeats stay at Debug until a connect succeeds.
    void  WriteConnectFailure(string s, Exception e) {
        if (RepeatFailures.Shared.ShouldWarn(Peer, e)) {
            Log.WriteWarning("["+LogName+"] "+s+" (repeats are logged at Debug until it connects)");
            return;
        }
        Log.WriteDebug("["+LogName+"] "+s);
    }

    /// <summary>
    /// Underlying socket of the TcpClient, for subclasses that need raw socket access.
    /// </summary>
    protected Socket Socket { get { return _client.Client; } }

    /// <summary>
    /// Raised through a Post to the captured CallingThread, with the state that was set at the time
    /// of the change.
    /// </summary>
    public event Action<RnetJsonClient, State> StateChanged;

    public enum State { Connecting, Connected, ConnectionFailed, Disconnected }
    /// <summary>
    /// Starts as Disconnected; Connect refuses to run from any other state.
    /// </summary>
    private State       _clientstate = State.Disconnected;

    /// <summary>
    /// CallingThread of the constructing thread; state notifications and response callbacks are
    /// marshalled onto it via Post.
    /// </summary>
    private readonly CallingThread _cx;
    private readonly TcpClient _client;
    private readonly string _host;
    private readonly int _port;

    /// <summary>
    /// Guards connection state, the pending-request table, the write queue and the parser. Monitor
    /// locks are reentrant, so the nested lock(L) calls between the read, write and dispatch paths
    /// do not block themselves.
    /// </summary>
    protected readonly object L = new object();

    /// <summary>
    /// Assigns under the lock and skips duplicates, so repeated OnDisconnected calls raise
    /// StateChanged once. The event is posted after L is released, so handlers are not invoked
    /// inside this lock.
    /// </summary>
    private void _ChangeState(State state) {
        lock (L) {
            if (_clientstate == state) { return; }
            _clientstate = state;
            //no recursive lock()
        }
        _cx.Post(() => { if (StateChanged != null) { StateChanged(this, state); } });
    }

    /// <summary>
    /// Last request id handed out; ids count up from 1 and advance only when _freerids is empty.
    /// </summary>
    int _ridgen;
    /// <summary>
    /// Callbacks of requests still waiting for their final response, keyed by request id.
    /// </summary>
    readonly Dictionary<int, ResponseCallback> _pending = new Dictionary<int, ResponseCallback>();
    /// <summary>
    /// Frames waiting for the in-flight write to finish, each with its valid length; ev_writedone
    /// drains them in order.
    /// </summary>
    readonly Queue<Tuple<byte[], int>> _pending_writes = new Queue<Tuple<byte[],int>>();

    /// <summary>
    /// Incremented per connect attempt and on disconnect. Closures capture the value when they are
    /// created and compare it later, so work from a superseded connection is dropped.
    /// </summary>
    int _connectseq;

    /// <summary>
    /// _readoff and _readcount describe the unparsed part of this buffer: each receive fills it
    /// from offset 0 and the parser consumes it forward.
    /// </summary>
    byte[] _readbuf = new byte[32768];
    int _readoff;
    int _readcount;

    /// <summary>
    /// _writeoff and _writecount track the unsent part of _writebuf; _writebuf is null when no
    /// write is in flight.
    /// </summary>
    int _writeoff;
    int _writecount;
    byte[] _writebuf;

    /// <summary>
    /// Ids released by final responses, reused oldest first before _ridgen advances.
    /// </summary>
    readonly Queue<int> _freerids = new Queue<int>();

    // keep-alive 

    const int DEFAULT_KEEPALIVE = 2000;         // ms between checks
    const int DEFAULT_KEEPALIVE_TIMEOUT = 10000;// ms without data before the connection is dropped
    readonly CallingThread.TimerOwner _keepaliveTimer = new CallingThread.TimerOwner();
    /// <summary>
    /// Set on each parsed batch of bytes through OnReadSomething, and compared against
    /// DEFAULT_KEEPALIVE_TIMEOUT by _SendKeepalive.
    /// </summary>
    DateTime _last_read_time;
 
    // parser
    enum ParseState { ReadingHeader, ReadingBody };
    /// <summary>
    /// Parser state carried across receives: a header may be split over several reads, so
    /// _headerfill counts the header bytes gathered so far and _bodyfill counts the body bytes.
    /// </summary>
    ParseState _readstate;
    int _headerfill;
    byte[] _headerbuf = new byte[8];
    /// <summary>
    /// Total frame length including the 8-byte header, read big-endian from header bytes 0 to 3.
    /// </summary>
    uint _header_length;
    uint _header_message_type;
    int _bodyfill;
    byte[] _bodybuf;


    /// <summary>
    /// Upper bound on a frame's total length, 4 MiB (4 * 1024 * 1024). Lengths above it, or below
    /// the header size, drop the connection.
    /// </summary>
    const int MAX_MESSAGE_LEN = 4194304;
    const int HEADER_LENGTH = 8;
    /// <summary>
    /// Message types, sent as the big-endian second word of each header.
    /// </summary>
    const uint REQUEST =         0x80000001;
    const uint RESPONSE =        0x80000002;
    const uint KEEPALIVE =       0x80000003;
    const uint BEGIN_KEEPALIVE = 0x80000004;
    const uint END_KEEPALIVE =   0x80000005;



    public RnetJsonClient(IPEndPoint ep) {
        _cx = CallingThread.Current;
        _host  = ep.Address.ToString();
        _port = ep.Port;
        _client = new TcpClient();
    }

    public RnetJsonClient(string host, int port) {
        _cx = CallingThread.Current;
        _host  = host;
        _port = port;
        _client = new TcpClient();
    }

    /// <summary>
    /// Wraps an already-connected TcpClient: no Connect is needed, and GotClient starts reading and
    /// keep-alive at once with sequence 1.
    /// </summary>
    public RnetJsonClient(TcpClient client) {
        _cx = CallingThread.Current;
        _client = client;
        GotClient(++_connectseq);
    }


    /// <summary>
    /// Runs every DEFAULT_KEEPALIVE ms from the periodic timer. It sends an empty KEEPALIVE frame,
    /// and if nothing was read for more than DEFAULT_KEEPALIVE_TIMEOUT ms (for example 10.5 s after
    /// the last byte) it disconnects.
    /// </summary>
    void _SendKeepalive() {

        SendMessage(KEEPALIVE, new byte[0]);

        if (DateTime.UtcNow - _last_read_time > TimeSpan.FromMilliseconds(DEFAULT_KEEPALIVE_TIMEOUT)) {
            WriteTrace("no data received for >{0}ms. Killing connection.", DEFAULT_KEEPALIVE_TIMEOUT);
            OnDisconnected();

        }
    }

    /// <summary>
    /// Setup is posted to the calling thread so the timer is created there. The captured connectseq
    /// lets the periodic callback notice that its connection was replaced or disposed.
    /// </summary>
    void _BeginKeepalive(int connectseq) {

        _cx.Post(()=> {

                // Payload is two 4-byte big-endian values, interval then timeout. Only the low 16
                // bits are filled, so 2000 is sent as 0,0,0x07,0xD0 and 10000 as 0,0,0x27,0x10.
                SendMessage(BEGIN_KEEPALIVE, new byte[] {
                        0,0,(DEFAULT_KEEPALIVE>>8)&0xff,DEFAULT_KEEPALIVE&0xff,
                        0,0,(DEFAULT_KEEPALIVE_TIMEOUT>>8)&0xff,DEFAULT_KEEPALIVE_TIMEOUT&0xff
                    });

                _SendKeepalive();

                // The timer is registered through _keepaliveTimer so Dispose can cancel it. Its
                // callback returns true without sending once _connectseq has moved on or the
                // client is disposed, and false otherwise.
                _keepaliveTimer.TrySetTimer(() => CallingThread.Current.AddPeriodicTimer(DEFAULT_KEEPALIVE, () => {
                            if (_connectseq != connectseq || _isdisposed) {
                                return true;
                            }
                            _SendKeepalive();
                            return false;
                        }));
            });
    }


    /// <summary>
    /// Hook run after the socket is up and before Connected is reported. The default reports
    /// success synchronously; an override passing false leads to ConnectionFailed and disposal.
    /// </summary>
    protected virtual void Initialize(Action<bool> cb_done) {
         cb_done(true);
    }

    /// <summary>
    /// Entry point once a TCP connection exists. The receive loop and the liveness check start
    /// before Initialize, so they are already active during an override's handshake.
    /// </summary>
    public void GotClient(int connectseq) {

        _client.Client.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, 1);

        _BeginRead();
        // Reset here so the first keep-alive check measures from this connection.
        _last_read_time = DateTime.UtcNow;
		_BeginKeepalive(connectseq);
		Initialize(ok =>
           {
                if (_isdisposed || _connectseq != connectseq) {
                    // Disposed or superseded while initializing; the result no longer matters.
                    return;
                }

               if (ok) {
                   _ChangeState(State.Connected);
               } else {
                   OnConnectionFailed();
               }
           });
    }

    // Opens the connection. The state callbacks run on _cx; Connect returns immediately.
    public void Connect(int? timeout_ms = null) {


        // The sequence is taken before the state check; the connect callback and GotClient compare
        // against this value.
        int connectseq = ++_connectseq;
        // Only a Disconnected client may connect; calling Connect while Connecting, Connected or
        // ConnectionFailed throws.
        if (_clientstate != State.Disconnected) {
            throw new InvalidOperationException("Connect called in "+_clientstate.ToString()+" state");
        }
        _ChangeState(State.Connecting);

        // 'once' keeps it strictly one-shot.
        // The attempt timer and the BeginConnect callback can both fire near the
        // deadline and both try to report; whichever one increments it to 1 owns the
        // outcome, the other does nothing.

        int once = 0;                                                                 
        // Optional deadline; if it fires first it reports ConnectionFailed, which disposes the
        // client.
        ITimer timeouttimer = null;                                                                              
        if (timeout_ms != null) {                                                                               
            timeouttimer = CallingThread.Current.AddOneShotTimer(timeout_ms.Value, () => {                    
                    if (Interlocked.Increment(ref once) != 1) { return; }                                      
                    OnConnectionFailed();                                                                    
                });                                                                                      
        }                                                                                                
        try {  
            _client.BeginConnect(_host, _port, ar => {
                    if (Interlocked.Increment(ref once) != 1) {                                        
                        // We timed out and owned the failure; just complete the late attempt.
                        try { _client.EndConnect(ar); } catch { }                                       
                        return;                                                                        
                    }                                                                                  
                    // The connect callback won the gate, so the pending deadline is cancelled.
                    CallingThread.CancelTimer(timeouttimer);                                                            
                    try {
                        _client.EndConnect(ar);
                        // Clears the repeated-failure record for this peer so the next failure is
                        // warned about again.
                        RepeatFailures.Shared.Succeeded(Peer);
                        GotClient(connectseq);

                    } catch (Exception e) {
                        WriteConnectFailure("failed to connect "+e.Message, e);
                        OnConnectionFailed();
                    }
                }, null);                                                           
        } catch (Exception e) {                                                                                  
            CallingThread.CancelTimer(timeouttimer);                                                                           
            WriteConnectFailure("BeginConnect failed: "+e.Message, e);                                                       
            // Report through the same single-winner gate as the timeout so the failure is reported once.
            if (Interlocked.Increment(ref once) != 1) { return; }
            OnConnectionFailed();                                                                                
        }                                                                                                        
    }   
   
    /// <summary>
    /// Writes whole frames in order: when the writer is idle the buffer starts sending at once,
    /// otherwise it waits in _pending_writes. An idle writer with queued buffers breaks the queue's
    /// invariant and throws. Zero-length writes return immediately.
    /// </summary>
    void _Write(byte[] buf, int len) {
        if (len == 0) { return; }
        lock (L) {
            // A late keepalive can arrive after disposal; drop it instead of writing to a
            // disposed TcpClient.
            if (_isdisposed) { return; }
            if (_writebuf == null) {
                if (_pending_writes.Count > 0) { throw new InvalidOperationException(); }
                _writebuf = buf;
                _writeoff = 0;
                _writecount = len;
                _BeginWrite();
            } else {
                _pending_writes.Enqueue(Tuple.Create(buf, len));
            }
        }
    }
  
    /// <summary>
    /// Prefers a recycled id, so after id 1 finishes, the next request reuses 1 instead of taking a
    /// fresh number.
    /// </summary>
    int _GetRequestId() {
        lock (L) {
            if (_freerids.Count != 0) {
                return _freerids.Dequeue();
            }
            return ++_ridgen;
        }
    }

    // Translates a {status, message} jdict response into a Base.Result for the callback.

    JsonResponseCallback _TranslateResponse(ResultCallback cb_result) {
        return (jobj,isf) => {

            try {
                var status = jobj.GetString("status");

                if (status == "Success") {
                    cb_result(Status.Success);
                }
                else {
                    cb_result(new Result(new Status(status), jobj.GetOptString("message")));
                }
            } catch (Exception e) {
                Log.WriteException("While parsing RNET/JSON response", e);
            }
        };
    }

    // send Json Body and parse it as json (strict).

    public delegate void JsonResponseCallback(object jobj, bool isfinal);
    
    /// <summary>
    /// Encodes the object as JSON text in UTF-8 and sends it. With a callback, each response part
    /// is decoded back to an object before cb_response sees it, and undecodable data drops the
    /// connection. quiet suppresses the SENT and GOT trace lines.
    /// </summary>
    public void SendRequest(object req_jobj, JsonResponseCallback cb_response = null, bool quiet = false) {
        var json = JSON.JsonEncode(req_jobj, false, false);

        if (cb_response == null) {
            SendRequest(System.Text.Encoding.UTF8.GetBytes(json), null, quiet);
        } else {
            SendRequest(System.Text.Encoding.UTF8.GetBytes(json), (response, len, isfinal) => {
                string resp_string = null;
                object resp_jobj;
                try {
                    resp_string = System.Text.Encoding.UTF8.GetString(response, 0, len);
                    if (!quiet) {
                        if (isfinal) {
                            WriteTrace("GOT {0}", resp_string);
                        } else {
                            WriteTrace("GOT NONFINAL {0}", resp_string);
                        }
                    }
                    resp_jobj = JSON.JsonDecode(resp_string);

                } catch (Exception e3) {
                    WriteWarning("================================================================================");
                    WriteWarning("Error parsing JSON: "+e3);

                    if (resp_string == null) {
                        // If UTF-8 decoding itself failed there is no text, so the raw bytes are
                        // dumped as a hex listing instead.
                        resp_string = Utils.ToXxd(response, 0, len);
                    }

                    WriteWarning("================================================================================\n{0}", resp_string);
                    WriteWarning("================================================================================");
                    // cb_response is not invoked for this part; the connection is dropped instead.
                    OnDisconnected();
                    return;
                }

                cb_response(resp_jobj, isfinal);
            }, quiet);
        }
        if(!quiet)WriteTrace("SENT {0}", json);
    }


    // Invokes the response callback with the response data from the request.

    protected delegate void ResponseCallback(byte[] response, int len, bool isfinal);

    void SendRequest(byte[] request_body, ResponseCallback callback = null, bool quiet = false) {
        SendRequest(request_body, 0, request_body.Length, callback, quiet);
    }

    /// <summary>
    /// Frames a request as a 4-byte big-endian request id followed by the body. With no callback
    /// the id is -1 (bytes FF FF FF FF) and no entry is registered, so any response is ignored.
    /// Requests made while not Connected or after Dispose are dropped silently and their callbacks
    /// are never invoked.
    /// </summary>
    void SendRequest(byte[] request_body, int request_body_off, int request_body_len, ResponseCallback callback = null, bool quiet = false) {
        lock (L) {
            // A request that arrives after Dispose must not register a pending entry.
            if (_isdisposed) { return; }
            // Not connected: drop the request instead of parking its callback on a dead connection.
            if (_clientstate != State.Connected) { return; }
            int rid = -1;
            // The entry is registered under L before the frame is written, and OnResponseReceived
            // takes the same lock, so a response cannot be looked up before its entry exists.
            if (callback != null) { rid = _GetRequestId(); _pending[rid] = callback; }
            var buf = new byte[4+request_body_len];
            buf[0] = (byte)(rid >> 24);
            buf[1] = (byte)(rid >> 16);
            buf[2] = (byte)(rid >> 8);
            buf[3] = (byte)(rid);
            Buffer.BlockCopy(request_body, request_body_off, buf, 4, request_body_len);
            SendMessage(REQUEST, buf);
        }
    }

    // Queue read and parser Intake.

    void _BeginRead() {
        // Arms one receive into _readbuf. If unparsed bytes remain they are parsed first, and
        // ev_client_read calls back here when done, so receives are chained one after another.
        TcpClient client;
        lock (L) {

            if (_isdisposed) {
                return;
            }

            client = _client;

            // Leftover bytes are parsed before another receive, because each receive overwrites
            // _readbuf from offset 0.
            if (_readcount > 0) {
                ev_client_read();
                return;
            }
            try {
                client.Client.BeginReceive(_readbuf, 0, _readbuf.Length, SocketFlags.None,
                                           ar => { lock (L) {
                                                    if (_isdisposed) { return; }
                                                   try {
                                                       _readoff = 0;
                                                       _readcount = client.Client.EndReceive(ar);
                                                       // A zero-byte receive means the peer closed its side
                                                       // of the connection.
                                                       if (_readcount == 0) {
                                                           OnDisconnected();
                                                           return;
                                                       }
                                                       ev_client_read(); //lock held
                                                   } catch (IOException) {
                                                       OnDisconnected();
                                                   } catch (SocketException) {
                                                       OnDisconnected();
                                                   } catch (ObjectDisposedException) {
                                                       OnDisconnected();
                                                   } catch (NullReferenceException) {
                                                       // _client.Close() can null out the socket out from under
                                                       // an in-flight read callback, so EndReceive NREs instead
                                                       // of throwing ObjectDisposedException. Same condition,
                                                       // same answer: the connection is gone.
                                                       OnDisconnected();
                                                   }
                                                   catch (Exception e) {
                                                       WriteWarning("error reading connection: {0}", e);
                                                       OnDisconnected();
                                                   } } },
                                           null);
            } catch (IOException) {
                OnDisconnected();
            } catch (SocketException) {
                OnDisconnected();
            } catch (ObjectDisposedException) {
                OnDisconnected();
            } catch (Exception e) {
                WriteWarning("error reading from connection: {0}", e);
                OnDisconnected();
            }
        }
    }

    /// <summary>
    /// Sends the unsent part of _writebuf. Partial sends advance _writeoff and re-arm until
    /// _writecount reaches zero, then ev_writedone starts the next queued frame; for example, a
    /// 100-byte frame accepted as 60 then 40 bytes takes two BeginSend calls.
    /// </summary>
    void _BeginWrite() {
        lock (L) {
            if (_isdisposed) {
                return;
            }
            if (_writecount == 0) {
                ev_writedone();
                return;
            }
            try {
            _client.Client.BeginSend(_writebuf, _writeoff, _writecount, SocketFlags.None,
                                        ar => { lock (L) {
                                                 if (_isdisposed) { return; }
                                                try {
                                                    int c = _client.Client.EndSend(ar);
                                                _writeoff += c; _writecount -= c;
                                                    if (_writecount != 0) { _BeginWrite(); }
                                                    else { ev_writedone(); } //lock held
                                                } catch (IOException) {
                                                    OnDisconnected();
                                                } catch (SocketException) {
                                                    OnDisconnected();
                                                } catch (ObjectDisposedException) {
                                                    OnDisconnected();
                                                } catch (Exception e) {
                                                    WriteWarning("error writing to connection: {0}", e);
                                                    OnDisconnected();
                                                } } },
                                        null);
            } catch (IOException) {
                OnDisconnected();
            } catch (SocketException) {
                OnDisconnected();
            } catch (ObjectDisposedException) {
                OnDisconnected();
            } catch (Exception e) {
                WriteWarning("error writing to connection: {0}", e);
                OnDisconnected();
            }
        }
    }

    /// <summary>
    /// Marks the client Disconnected and closes the socket without disposing. The seq bump makes
    /// this connection's Initialize callback and keep-alive timer stale.
    /// </summary>
    protected void OnDisconnected() {
        try {
            _ChangeState(State.Disconnected);
            _client.Close();
             // Bump the seq so callbacks tied to the old connection become stale.
              _connectseq++;
        } catch (Exception e) {
            Log.WriteException("OnDisconnected", e);
        }
    }

    /// <summary>
    /// Unlike OnDisconnected, this disposes the client and leaves the state at ConnectionFailed, in
    /// which Connect throws.
    /// </summary>
    protected void OnConnectionFailed() {
        try {

            _ChangeState(State.ConnectionFailed);
            Dispose();

        } catch (Exception e) {
            Log.WriteException("OnConnectionFailed", e);
        }
    }

    /// <summary>
    /// Same outcome as OnConnectionFailed, with the cause logged as a warning.
    /// </summary>
    protected void OnProtocolViolation(Exception e = null) {
        WriteWarning("protocol violation: {0}", e == null ? "unknown" : e.ToString());
        _ChangeState(State.ConnectionFailed);
        Dispose();
    }


    /// <summary>
    /// Runs under L after a frame is fully sent: it clears the in-flight buffer and starts the
    /// oldest queued frame, if there is one.
    /// </summary>
    void ev_writedone() {
        lock (L) {

            if (_isdisposed) { return; }

            _writebuf = null;

            if (_pending_writes.Count > 0) {
                var buf = _pending_writes.Dequeue();
                _writebuf = buf.Item1;
                _writeoff = 0;
                _writecount = buf.Item2;
                _BeginWrite();
            }
        }
    }

    // Called whenever data is received from the connection; records the time of the last read
    // for the keep-alive check.

    protected void OnReadSomething() {
        _last_read_time = DateTime.UtcNow;
    }

    /// <summary>
    /// Parses _readcount bytes from _readoff into frames; callers hold L. Header bytes are copied
    /// one at a time until 8 are present, then the body is copied in bulk, so a frame may span
    /// receives and one receive may hold several frames. For example, 24 bytes holding a 20-byte
    /// frame plus 4 header bytes of the next deliver one message and leave _headerfill at 4.
    /// </summary>
    void ev_client_read() {

        while (_readcount > 0) {

            OnReadSomething();
            if (_readstate == ParseState.ReadingHeader) {
                _headerbuf[_headerfill++] = _readbuf[_readoff++];
                _readcount--;
            
                if (_headerfill == HEADER_LENGTH) {

                    _header_length        = ((uint)_headerbuf[0] << 24) | ((uint)_headerbuf[1] << 16) | ((uint)_headerbuf[2] << 8) | _headerbuf[3];
                    _header_message_type  = ((uint)_headerbuf[4] << 24) | ((uint)_headerbuf[5] << 16) | ((uint)_headerbuf[6] << 8) | _headerbuf[7];
                    // Lengths below 8 cannot hold the header and lengths above MAX_MESSAGE_LEN are
                    // refused. The rest of the buffer is discarded and the return skips
                    // _BeginRead, so reading stops on this connection.
                    if (_header_length < HEADER_LENGTH || _header_length > MAX_MESSAGE_LEN) {
                        WriteWarning("invalid message length {0}", _header_length);
                        _readcount = 0;
                        OnDisconnected();
                        return;
                    }
                    _bodybuf = new byte[_header_length-HEADER_LENGTH];
                    _bodyfill = 0;
                    _readstate = ParseState.ReadingBody;
                }
            }
            if (_readstate == ParseState.ReadingBody) {

                // Body bytes still missing; for a length-8 frame this is 0, so an empty-bodied
                // frame is delivered immediately.
                int copylen = (int) _header_length - HEADER_LENGTH - _bodyfill;
                var copycount = Math.Min(_readcount, copylen);
                if (copycount > 0) {
                    Buffer.BlockCopy(_readbuf, _readoff, _bodybuf, _bodyfill, copycount);
                    _bodyfill += copycount;
                    _readcount -= copycount;
                    _readoff += copycount;
                }
                if (_bodyfill == (int) (_header_length-HEADER_LENGTH)) {
                    // complete message.
                    OnMessageReceived(_header_message_type, _bodybuf, (int) _header_length-HEADER_LENGTH);
                    // Resetting _headerfill and the state readies the parser for the next frame's
                    // header.
                    _headerfill = 0;
                    _readstate = ParseState.ReadingHeader;
                }
            }
        }
        // All buffered bytes have been consumed at this point, so this arms the next receive.
        _BeginRead();
    }

    // message handling

    void OnMessageReceived(uint message_type, byte[] body, int body_length) {

            // Response body layout: a 4-byte big-endian request id, one flag byte whose bit 0
            // marks the final part, then the payload. For example, a 12-byte body carries 7
            // payload bytes. Apart from RESPONSE and KEEPALIVE, any type, REQUEST included, is
            // only logged.
            switch (message_type) {
                case RESPONSE: {            
                        if (body_length < 4+1) {
                            WriteWarning("got truncated response of {0} bytes", body_length);
                            break;
                        }
                        int rid = (body[0] << 24) | (body[1] << 16) | (body[2] << 8) | body[3];

                        int responsebodylen = body_length - (4+1);
                        byte[] responsebody = new byte[responsebodylen];

                        Buffer.BlockCopy(body, 5, responsebody, 0, responsebodylen);

                        OnResponseReceived(rid, (body[4] & 0x1) == 1, responsebody, responsebodylen);
                        break;
                    }
                case KEEPALIVE:
                   break;
                default:
                    WriteWarning("got unknown message type {0}", message_type);
                    break;
            }
    }

    /// <summary>
    /// Posts the callback to the calling thread with the copied payload. A non-final part keeps the
    /// entry so more parts can follow; the final part removes it and frees the id for reuse. Ids
    /// with no entry, such as those of requests sent without a callback, are dropped.
    /// </summary>
    void OnResponseReceived(int rid, bool is_final, byte[] body, int len) {
        ResponseCallback cb;
        lock (L) {
            if (_isdisposed) { return; }

            if (_pending.TryGetValue(rid, out cb)) {
                _cx.Post(() => { cb(body, len, is_final); });
                if (is_final) {
                    _pending.Remove(rid);
                    _freerids.Enqueue(rid);
                }
            }
        }
    }

    void SendMessage(uint message_type, byte[] body) {
        SendMessage(message_type, body, 0, body.Length);
    }

    /// <summary>
    /// Prefixes the body with the 8-byte header: total length (body plus 8) and message type, both
    /// big-endian. For example, a 4-byte body yields a 12-byte frame starting 00 00 00 0C.
    /// </summary>
    void SendMessage(uint message_type, byte[] body, int off, int count) {        
        int fulllen = count + HEADER_LENGTH;
        byte[] buf = new byte[fulllen];
        buf[0] = (byte)(fulllen >> 24);
        buf[1] = (byte)(fulllen >> 16);
        buf[2] = (byte)(fulllen >> 8);
        buf[3] = (byte)(fulllen);        
        buf[4] = (byte)(message_type >> 24);
        buf[5] = (byte)(message_type >> 16);
        buf[6] = (byte)(message_type >> 8);
        buf[7] = (byte)(message_type);

        Buffer.BlockCopy(body, off, buf, 8, count);

        _Write(buf, fulllen);
    }

    /// <summary>
    /// Override point for subclass cleanup; the base only closes the TcpClient. Dispose() calls it
    /// once, under L.
    /// </summary>
    protected virtual void Dispose(bool disposing) {
        _client.Close();
    }

    /// <summary>
    /// Repeat calls do nothing: the flag is set under L, and the socket callbacks and send paths
    /// check _isdisposed, so late reads, writes and responses after disposal return without acting.
    /// </summary>
    public void Dispose() {
        
        // Dispose the keep-alive timer before taking the lock, to avoid a potential lock order inversion
        // with the timer's callback (which takes L then calls back into this client).
        _keepaliveTimer.DisposeAndCancel();
        lock (L) {
            if (_isdisposed) { return; }
            _isdisposed = true;
            Dispose(true);
        }
    }

}


}
