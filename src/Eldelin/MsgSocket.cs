/*
 * Frames messages over a TCP socket and exchanges them, with numbered requests that get streamed
 * responses, requests that expect no response, and a keepalive exchange. Every message starts with
 * an 8-byte big-endian header holding its total length and its type. MsgSocket parses incoming
 * bytes into messages, sends each request to a per-request context and each response to its
 * registered callback, and sends outgoing messages one at a time through a write queue. All
 * mutable state is guarded by the lock L, and events and callbacks are posted to the CallingThread
 * captured at construction. The listener classes accept connections and hand each socket to a
 * subclass that wraps it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Base;
using Zalsabex;

namespace Eldelin
{
    /// <summary>
    /// Subclasses supply the factory for request contexts and the conversion of request payloads,
    /// and the REQCTX constraint lets NewRequest hand out the subclass's own context type.
    /// </summary>
    public abstract class MsgSocket<REQ, RES, REQCTX> :
        IDisposable
        where
        REQCTX : MsgSocket<REQ, RES, REQCTX>._RequestContext
    {
        /// <summary>
        /// Given to the receiving side for one incoming request, keyed by its request id. The
        /// handler may send any number of non-final responses through it, followed by exactly one
        /// final response.
        /// </summary>
        public class _RequestContext
        {
            readonly MsgSocket<REQ, RES, REQCTX> _msock;
            readonly int _rid;
            /// <summary>
            /// Set once the final response has been sent; from then on both respond methods throw.
            /// </summary>
            bool _did_final;

            public MsgSocket<REQ, RES, REQCTX> MsgSocket
            {
                get { return _msock; }
            }

            internal _RequestContext(MsgSocket<REQ, RES, REQCTX> msock, int rid)
            {
                _msock = msock;
                _rid = rid;
            }

            /// <summary>
            /// Called from the owning socket's disconnect handling, which posts it to the calling
            /// thread. This lets handlers stop producing responses for a request whose connection
            /// is gone.
            /// </summary>
            internal void OnDisconnected()
            {
                Log.WriteDebug("[MsgSocket] OnDisconnected()");
                if (Disconnected != null)
                {
                    Disconnected();
                }
            }

            public event Action Disconnected;

            /// <summary>
            /// Checks and sets the final flag under the socket lock, so a second final response
            /// throws instead of being sent. Respond also removes this context from the socket's
            /// in-progress table. If the socket is already disposed, nothing is sent but the
            /// context is still marked final.
            /// </summary>
            protected void _Respond(byte[] buf)
            {
                lock (_msock.L)
                {
                    if (_did_final)
                    {
                        throw new InvalidOperationException("already sent final response on this cx");
                    }
                    _did_final = true;
                    _msock.Respond(_rid, buf, true);
                }
            }

            /// <summary>
            /// Sends an intermediate chunk flagged as non-final, and may be called repeatedly until
            /// _Respond sends the final response.
            /// </summary>
            protected void _RespondNonFinal(byte[] buf)
            {
                lock (_msock.L)
                {
                    if (_did_final)
                    {
                        throw new InvalidOperationException("already sent final response on this cx");
                    }
                    _msock.Respond(_rid, buf, false);
                }
            }
        }

        /// <summary>
        /// Every event and callback is posted to this CallingThread rather than raised on the
        /// socket's I/O completion threads.
        /// </summary>
        readonly CallingThread _cx;
        System.Net.Sockets.Socket _sock;
        bool _isdisposed;
        bool _disconnected;
        bool _initialized;

        /// <summary>
        /// The buffer currently being sent; null means no send is in flight, which _Write uses to
        /// choose between starting a send and queuing.
        /// </summary>
        byte[] _writebuf;
        /// <summary>
        /// Receive buffer; its 32 KiB size also caps the initial size of each message body buffer.
        /// </summary>
        byte[] _readbuf = new byte[32 * 1024];

        protected bool IsDisposed
        {
            get { return _isdisposed; }
        }

        public Socket Socket
        {
            get { return _sock; }
        }

        // id for next new request
        int _ridgen;

        /// <summary>
        /// Guards connection, parse, write-queue and request-table state; request contexts lock it
        /// too, so that responding and the final flag stay consistent.
        /// </summary>
        protected readonly object L = new object();
        readonly CallingThread.TimerOwner _keepaliveSendTimer = new CallingThread.TimerOwner();
        /// <summary>
        /// Idle timeout announced by the peer in a KEEPALIVE message; zero or negative means no
        /// idle check runs.
        /// </summary>
        int _keepalive_timeout_ms;
        /// <summary>
        /// One-shot timer that re-runs _CheckKeepAlive when the peer's idle deadline may have
        /// passed.
        /// </summary>
        Timer _keepalive_timer;

        /// <summary>
        /// Incoming requests whose final response has not yet been sent, keyed by request id; the
        /// whole dictionary is replaced when the connection drops.
        /// </summary>
        Dictionary<int, REQCTX> _requests_in_progress = new Dictionary<int, REQCTX>();

        public MsgSocket()
        {
            _cx = CallingThread.Current;
        }

        /// <summary>
        /// Adopts a socket that is already connected, such as one returned by accept, records both
        /// endpoints and starts reading. Calling Init twice, or after Connect, throws.
        /// </summary>
        public void Init(Socket sock)
        {
            lock (L)
            {
                System.ArgumentNullException.ThrowIfNull(sock, nameof(sock));
                if (_sock != null)
                {
                    throw new System.InvalidOperationException("can not Init() with socket twice");
                }
                _sock = sock;
                _localep = (IPEndPoint)_sock.LocalEndPoint;
                _remoteep = (IPEndPoint)_sock.RemoteEndPoint;
                GotClient();
            }
        }

        IPEndPoint _localep, _remoteep;

        public IPEndPoint LocalEndPoint
        {
            get { return _localep; }
        }

        public IPEndPoint RemoteEndPoint
        {
            get { return _remoteep; }
        }

        /// <summary>
        /// Blocks on ConnectAsync; because it uses Task.Wait, a timeout or connect error surfaces
        /// wrapped in an AggregateException.
        /// </summary>
        public void Connect(string host, int port, int? timeout_ms = null)
        {
            ConnectAsync(host, port, timeout_ms).Wait();
        }

        /// <summary>
        /// Creates an IPv4 TCP socket and starts an asynchronous connect. The task succeeds once
        /// the connect completes and reading has started, and it faults with the connect error, or
        /// with a TimeoutException if timeout_ms passes first. It throws immediately if a socket is
        /// already present.
        /// </summary>
        public Task ConnectAsync(string host, int port, int? timeout_ms = null)
        {
            var tcs = new TaskCompletionSource<bool>();

            lock (L)
            {
                System.ArgumentNullException.ThrowIfNull(host, nameof(host));
                if (_sock != null)
                {
                    throw new System.InvalidOperationException("can not Connect() when already initilized");
                }

                _sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            }

            // Decides the race between the timeout hook and the connect callback: whichever
            // increments it to 1 settles the task, and the other leaves the task alone.
            int once = 0;

            Action hook = delegate
                          {
                              if (Interlocked.Increment(ref once) != 1)
                              {
                                  return;
                              }
                              tcs.SetException(new TimeoutException());
                          };


            Timer timeouttimer = null;

            if (timeout_ms.HasValue)
            {
                // Without timeout_ms no timer exists, so only the connect callback can settle the
                // task.
                timeouttimer = CallingThread.Current.AddOneShotTimer(timeout_ms.Value, hook);
            }

            try
            {
                _sock.BeginConnect(host,
                                   port,
                                   delegate(IAsyncResult ar)
                                   {
                                       // The timeout already faulted the task; EndConnect is still
                                       // called to complete the asynchronous operation, and its
                                       // errors are ignored.
                                       if (Interlocked.Increment(ref once) != 1)
                                       {
                                           try
                                           {
                                               _sock.EndConnect(ar);
                                           }
                                           catch
                                           {
                                           }
                                           return;
                                       }
                                       // The connect won the race, so the timer is stopped and the
                                       // hook never runs.
                                       CallingThread.CancelTimer(timeouttimer);
                                       try
                                       {
                                           _sock.EndConnect(ar);
                                           lock (L)
                                           {
                                               // Taken under L because GotClient starts the read
                                               // loop and initialization, which touch shared state.
                                               GotClient();
                                           }
                                           tcs.SetResult(true);
                                       }
                                       catch (Exception ex)
                                       {
                                           tcs.SetException(ex);
                                       }
                                   },
                                   null);
            }
            catch
            {
                // BeginConnect threw before returning; the timer is cancelled so the hook cannot
                // fire later, and the caller gets the exception instead of a task.
                CallingThread.CancelTimer(timeouttimer);
                throw;
            }

            return tcs.Task;
        }

        public event Action<bool> Initialized;
        public event Action Disconnected;
        public event Action<REQCTX, REQ> NewRequest;

        /// <summary>
        /// Called under L for each incoming request, to create the context that NewRequest will
        /// receive.
        /// </summary>
        protected abstract REQCTX _NewRequestContext(int rid);

        /// <summary>
        /// Called on the calling thread just before NewRequest is raised, with the request payload
        /// after the 4-byte id has been stripped.
        /// </summary>
        protected abstract REQ _ConvertRequestMessage(byte[] msg);

        /// <summary>
        /// With a callback, a request id is allocated and the callback receives every response
        /// until one is marked final. Without a callback, id -1 is sent and nothing is registered,
        /// so any reply is dropped as not pending.
        /// </summary>
        protected void _SendRequest(byte[] request_body, _ResponseCallback callback = null)
        {
            _SendRequest(request_body, 0, request_body.Length, callback);
        }

        /// <summary>
        /// Sends KEEPALIVE with timeout_ms as a 4-byte big-endian value; the peer then disposes the
        /// connection after that long without receiving data. A NOP follows at once and then every
        /// DEFAULT_KEEPALIVE ms, so the peer keeps seeing traffic. With the default 10000 the
        /// payload is 00 00 27 10, making a 12-byte message.
        /// </summary>
        public void KeepAlive(int timeout_ms = 10 * 1000)
        {
            SendMessage(KEEPALIVE, [(byte)(timeout_ms >> 24),
                                    (byte)(timeout_ms >> 16),
                                    (byte)(timeout_ms >> 8),
                                    (byte)timeout_ms]);

            SendMessage(NOP, []);

            _keepaliveSendTimer.TrySetTimer(() =>
            {
                return CallingThread.Current.AddPeriodicTimer(DEFAULT_KEEPALIVE, () =>
                {
                    // The periodic callback returns true once the socket is disposed, and false
                    // after each NOP it sends.
                    if (_isdisposed)
                    {
                        return true;
                    }
                    SendMessage(NOP, []);
                    return false;
                });
            });
        }

        /// <summary>
        /// Only the first call marks the socket disposed and closes it through Dispose(bool); later
        /// calls just call DisposeAndCancel again. After disposal, sends are dropped and read and
        /// write completions return early.
        /// </summary>
        public void Dispose()
        {
            _keepaliveSendTimer.DisposeAndCancel();

            lock (L)
            {
                if (_isdisposed)
                {
                    return;
                }
                _isdisposed = true;
                Dispose(true);
            }
        }

        /// <summary>
        /// Lets subclasses run a handshake after the socket is connected and reading. An override
        /// must call cb_done, and only a true result raises Initialized; the default succeeds at
        /// once.
        /// </summary>
        protected virtual void Initialize(Action<bool> cb_done)
        {
            cb_done(true);
        }

        /// <summary>
        /// Acts only when the state changes, so disconnect notifications go out once. The
        /// in-progress table is swapped for an empty one under L, each context's OnDisconnected is
        /// posted, and then the socket's Disconnected event is posted after them.
        /// </summary>
        void _Disconnected(bool value)
        {
            if (_disconnected == value)
            {
                return;
            }

            _disconnected = value;
            if (value)
            {
                Dictionary<int, REQCTX> cx_list;

                lock (L)
                {
                    cx_list = _requests_in_progress;
                    _requests_in_progress = new Dictionary<int, REQCTX>();

                    foreach (REQCTX cx in cx_list.Values)
                    {
                        _cx.Post(cx.OnDisconnected);
                    }
                }

                _cx.Post(delegate
                         {
                             if (Disconnected != null)
                             {
                                 Disconnected();
                             }
                         });
            }
        }

        /// <summary>
        /// _initialized starts false, so Initialize reporting false returns here at once and never
        /// raises the event; only the first true posts Initialized(true).
        /// </summary>
        void _Initialized(bool value)
        {
            if (_initialized == value)
            {
                return;
            }
            _initialized = value;
            if (value)
            {
                _cx.Post(delegate
                         {
                             if (Initialized != null)
                             {
                                 Initialized(value);
                             }
                         });
            }
        }

        /// <summary>
        /// Shared start for the Init path and the connect path, always called with L held. Reading
        /// begins before Initialize runs, so a subclass handshake can receive replies.
        /// </summary>
        void GotClient()
        {
            _sock.SetSocketOption(SocketOptionLevel.Tcp,
                                  SocketOptionName.Debug,
                                  1);

            // Starts the idle clock at connect time, so a keepalive check made before any data
            // arrives measures from here.
            _last_read_time = DateTime.UtcNow;
            _BeginRead();
            Initialize(ok => { _Initialized(ok); });
        }

        /// <summary>
        /// Only one send is in flight at a time. If none is running, buf becomes the current buffer
        /// and sending starts; otherwise (buf, len) is queued, and ev_writedone sends queued
        /// buffers in order. Zero-length writes and writes after disposal are dropped.
        /// </summary>
        void _Write(byte[] buf, int len)
        {
            if (len == 0)
            {
                return;
            }
            lock (L)
            {
                if (_isdisposed)
                {
                    return;
                }
                if (_writebuf == null)
                {
                    // The queue can only be non-empty while a buffer is being sent, because
                    // ev_writedone always takes the next queued buffer before clearing the slot.
                    if (_pending_writes.Count > 0)
                    {
                        throw new InvalidOperationException();
                    }
                    _writebuf = buf;
                    _writeoff = 0;
                    _writecount = len;
                    _BeginWrite();
                }
                else
                {
                    _pending_writes.Enqueue(Tuple.Create(buf, len));
                }
            }
        }

        /// <summary>
        /// Reuses released ids in the order they were released before taking new ones from the
        /// counter, whose first id is 1. For example, with ids 1 and 2 in use and 1 finished, the
        /// next request gets 1 and the one after it gets 3.
        /// </summary>
        int _GetRequestId()
        {
            lock (L)
            {
                return (_freerids.Count != 0) ? _freerids.Dequeue() : ++_ridgen;
            }
        }

        /// <summary>
        /// isfinal is true on the last response for a request; after it, the callback is not called
        /// again for that id and the id is freed for reuse.
        /// </summary>
        public delegate void _ResponseCallback(byte[] response, bool isfinal);

        // allows you to queue up in-order sends of stream chunks from your
        // server handler, w/o having to handle the async completion notifications

        readonly Queue<Tuple<byte[], int>> _pending_writes = new Queue<Tuple<byte[], int>>();
        /// <summary>
        /// Callbacks of outgoing requests still awaiting their final response, keyed by request id.
        /// </summary>
        readonly Dictionary<int, _ResponseCallback> _pending = new Dictionary<int, _ResponseCallback>();
        /// <summary>
        /// Ids whose final response has arrived, reused by _GetRequestId before new ids are taken.
        /// </summary>
        readonly Queue<int> _freerids = new Queue<int>();

        //----------------------------------------------
        // Base message send operations
        //
        // (somewhat ugly to reuse multiple message types for both
        // request, response, and keepalive. however it's easy and
        // efficient to apply a single SendMessage() that works for
        // all types. did not want to deal with client/srvr and
        // req/resp distinctions in the base protocol, since they're
        // effectively the same except for flow direction. if more
        // scenarios make this more difficult, then can revisit.)
        //----------------------------------------------
        private void _SendRequest(byte[] request_body, int request_body_off, int request_body_len, _ResponseCallback callback = null)
        {
            lock (L)
            {
                if (_isdisposed)
                {
                    return;
                }
                // -1 marks a request that expects no response, and it goes out as four 0xFF bytes.
                int request_id = -1;
                if (callback != null)
                {
                    request_id = _GetRequestId();
                    _pending[request_id] = callback;
                }
                // The body is a 4-byte big-endian request id followed by the payload. For example,
                // id 3 with a 2-byte payload gives 00 00 00 03 plus the payload, 6 bytes, sent as
                // a 14-byte message.
                byte[] ba_out = new byte[4 + request_body_len];
                ba_out[0] = (byte)(request_id >> 24);
                ba_out[1] = (byte)(request_id >> 16);
                ba_out[2] = (byte)(request_id >> 8);
                ba_out[3] = (byte)(request_id);
                Buffer.BlockCopy(request_body,
                                 request_body_off,
                                 ba_out,
                                 4,
                                 request_body_len);
                SendMessage(REQUEST, ba_out);
            }
        }

        /// <summary>
        /// Either parses bytes still left in _readbuf or starts a new receive. Every ev_client_read
        /// ends by calling this again, which forms the read loop. A zero-byte receive, meaning the
        /// peer closed, and any receive error both end in OnDisconnected.
        /// </summary>
        private void _BeginRead()
        {
            lock (L)
            {
                if (_isdisposed)
                {
                    return;
                }
                if (_readcount > 0)
                {
                    ev_client_read();
                }
                else
                {
                    try
                    {
                        _sock.BeginReceive(_readbuf,
                                           0,
                                           _readbuf.Length,
                                           SocketFlags.None,
                                           delegate(IAsyncResult ar)
                                           {
                                               lock (L)
                                               {
                                                   if (_isdisposed)
                                                   {
                                                       return;
                                                   }

                                                   try
                                                   {
                                                       // The offset is reset before the count is set, so
                                                       // parsing starts at the beginning of the freshly
                                                       // filled buffer.
                                                       _readoff = 0;
                                                       _readcount = _sock.EndReceive(ar);
                                                       if (_readcount == 0)
                                                       {
                                                           OnDisconnected();
                                                           return;
                                                       }

                                                       ev_client_read();
                                                   }
                                                   catch (IOException)
                                                   {
                                                       OnDisconnected();
                                                   }
                                                   catch (SocketException)
                                                   {
                                                       OnDisconnected();
                                                   }
                                                   catch (ObjectDisposedException)
                                                   {
                                                       OnDisconnected();
                                                   }
                                                   catch (NullReferenceException)
                                                   {
                                                       OnDisconnected();
                                                   }
                                                   catch (Exception ex)
                                                   {
                                                       Log.WriteWarning("error reading connection: {0}", ex);
                                                       OnDisconnected();
                                                   }
                                               }
                                           },
                                           null);
                    }
                    catch (IOException)
                    {
                        OnDisconnected();
                    }
                    catch (SocketException)
                    {
                        OnDisconnected();
                    }
                    catch (ObjectDisposedException)
                    {
                        OnDisconnected();
                    }
                    catch (Exception ex)
                    {
                        Log.WriteWarning("error reading from connection: {0}", ex);
                        OnDisconnected();
                    }
                }
            }
        }

        enum ParseState { ReadingHeader, ReadingBody }

        /// <summary>
        /// The header is collected byte by byte into _headerbuf, and the body into _bodybuf, which
        /// grows as data arrives; all of this persists across receives.
        /// </summary>
        ParseState _readstate;
        int _headerfill;
        uint _header_length;
        uint _header_message_type;
        byte[] _headerbuf = new byte[8];
        byte[] _bodybuf;
        int _bodyfill;

        /// <summary>
        /// Runs under L and consumes every buffered byte. Header bytes are copied one at a time
        /// until 8 are collected, then body bytes are copied in bulk. One message can span many
        /// receives, and one receive can hold many messages.
        /// </summary>
        private void ev_client_read()
        {
            while (_readcount > 0)
            {
                _last_read_time = DateTime.UtcNow;
                if (_readstate == ParseState.ReadingHeader)
                {
                    _headerbuf[_headerfill++] = _readbuf[_readoff++];
                    _readcount--;
                    if (_headerfill == 8)
                    {
                        // Both header words are big-endian, and the length counts the 8 header
                        // bytes.
                        _header_length = (uint)(_headerbuf[0] << 24 | _headerbuf[1] << 16 | _headerbuf[2] << 8 | _headerbuf[3]);
                        _header_message_type = (uint)(_headerbuf[4] << 24 | _headerbuf[5] << 16 | _headerbuf[6] << 8 | _headerbuf[7]);
                        // A length below 8 cannot hold the header, and one above int.MaxValue
                        // would overflow the int casts below. Either disposes the socket and stops
                        // parsing.
                        if (_header_length < 8 || _header_length > int.MaxValue)
                        {
                            OnProtocolViolation(new InvalidDataException("invalid message length " + _header_length));
                            return;
                        }
                        // The body buffer starts no larger than one receive buffer, so a large
                        // declared length is not allocated in full before its bytes arrive. For
                        // example, a length of 100008 means a 100000-byte body that starts in a
                        // 32768-byte buffer.
                        _bodybuf = new byte[Math.Min((int)_header_length - 8, _readbuf.Length)];
                        _bodyfill = 0;
                        _readstate = ParseState.ReadingBody;
                    }
                }
                // There is no else here, so the pass that completes a header goes straight on to
                // the body, and a header-only message of length 8 is delivered even when no bytes
                // remain.
                if (_readstate == ParseState.ReadingBody)
                {
                    int remain_in_message = (int)_header_length - 8 - _bodyfill;
                    int copyable = Math.Min(_readcount, remain_in_message);
                    if (copyable > 0)
                    {
                        if (_bodyfill + copyable > _bodybuf.Length)
                        {
                            // The buffer grows to the larger of double its size and the size
                            // needed, capped at the body length; a 100000-byte body goes 32768,
                            // 65536, 100000.
                            Array.Resize(ref _bodybuf, (int)Math.Min((long)_header_length - 8, Math.Max((long)_bodybuf.Length * 2, _bodyfill + copyable)));
                        }
                        Buffer.BlockCopy(_readbuf, _readoff, _bodybuf, _bodyfill, copyable);
                        _bodyfill += copyable;
                        _readcount -= copyable;
                        _readoff += copyable;
                    }
                    if (_bodyfill == (int)(_header_length - 8))
                    {
                        OnMessageReceived(_header_message_type, _bodybuf, (int)_header_length - 8);
                        _headerfill = 0;
                        _readstate = ParseState.ReadingHeader;
                        // The message handler may have disposed the socket, for example after a
                        // keepalive timeout or a protocol violation, and parsing then stops
                        // without starting another receive.
                        if (_isdisposed)
                        {
                            return;
                        }
                    }
                }
            }
            _BeginRead();
        }

        /// <summary>
        /// Checks the minimum body size for each type before reading fixed fields: RESPONSE needs
        /// an id and a flag byte (5), REQUEST and KEEPALIVE need 4, and NOP and unknown types need
        /// none. Unknown types are logged and skipped; they do not end the connection.
        /// </summary>
        private void OnMessageReceived(uint message_type, byte[] body, int body_length)
        {
            int min_body_length = message_type == RESPONSE ? 5 :
                                  (message_type == REQUEST || message_type == KEEPALIVE) ? 4 : 0;
            if (body_length < min_body_length)
            {
                OnProtocolViolation(new InvalidDataException("message body too short for type " + message_type));
                return;
            }

            switch (message_type)
            {
                case REQUEST:
                {
                    int request_id = body[0] << 24 | body[1] << 16 | body[2] << 8 | body[3];

                    int request_body_length = body_length - 4;
                    byte[] request_body = new byte[request_body_length];
                    Buffer.BlockCopy(body,
                                     4,
                                     request_body,
                                     0,
                                     request_body_length);

                    OnRequestReceived(request_id, request_body);
                }
                    break;
                case RESPONSE:
                {
                    int request_id = body[0] << 24 | body[1] << 16 | body[2] << 8 | body[3];

                    int response_body_length = body_length - 5;
                    byte[] response_body = new byte[response_body_length];
                    Buffer.BlockCopy(body,
                                     5,
                                     response_body,
                                     0,
                                     response_body_length);

                    // Only bit 0 of the flag byte marks a response as final; the other bits are
                    // ignored.
                    OnResponseReceived(request_id, 1 == (body[4] & 1), response_body);
                }
                    break;
                case KEEPALIVE:
                {
                    lock (L)
                    {
                        // Replaces any earlier timeout from the peer. The value is decoded as a
                        // signed int, so a set high bit makes it negative, which turns the check
                        // off.
                        _keepalive_timeout_ms = (body[0] << 24) | (body[1] << 16) | (body[2] << 8) | body[3];
                        _CheckKeepAlive();
                    }
                }
                    break;
                case NOP:
                {
                }
                    break;
                default:
                    Log.WriteWarning("got unknown message type {0}", message_type);
                    break;
            }
        }

        /// <summary>
        /// Keeps a single one-shot timer set to the time left before the peer's timeout, measured
        /// from the last received byte. When it fires it checks again, so traffic received in
        /// between pushes the deadline back. Example: timeout 10000 and last data 3000 ms ago gives
        /// a 7000 ms timer; if data arrived 4000 ms before it fires, the check schedules 6000 more.
        /// </summary>
        private void _CheckKeepAlive()
        {
            lock (L)
            {
                if (_keepalive_timer != null)
                {
                    _keepalive_timer.Dispose();
                    _keepalive_timer = null;
                }
                int time_elapsed_ms = (int)(DateTime.UtcNow - _last_read_time).TotalMilliseconds;

                if (_keepalive_timeout_ms > 0)
                {
                    if (time_elapsed_ms >= _keepalive_timeout_ms)
                    {
                        // The deadline has passed with no data: the socket is marked disconnected,
                        // which posts the notifications, and then disposed.
                        _Disconnected(true);
                        Dispose();
                    }
                    else
                    {
                        int remain = _keepalive_timeout_ms - time_elapsed_ms;
                        // A due time of remain and a period of -1 make this System.Threading.Timer
                        // fire once.
                        _keepalive_timer = new Timer(delegate
                                                     {
                                                         _keepalive_timer.Dispose();
                                                         _keepalive_timer = null;
                                                         _CheckKeepAlive();
                                                     },
                                                     null,
                                                     remain,
                                                     -1);
                    }
                }
            }
        }

        /// <summary>
        /// Registers the context under L, then posts NewRequest with the converted payload to the
        /// calling thread, logging a warning if the post took more than 500 ms to run. If no
        /// handler is attached, the context stays in the in-progress table until disconnect.
        /// </summary>
        protected virtual void OnRequestReceived(int rid, byte[] msg)
        {
            lock (L)
            {
                if (_isdisposed)
                {
                    return;
                }
                REQCTX cx = _NewRequestContext(rid);
                _requests_in_progress[rid] = cx;
                var sw = Stopwatch.StartNew();
                _cx.Post(delegate
                         {
                             sw.Stop();
                             if (sw.ElapsedMilliseconds > 500)
                                 Log.WriteWarning("[msgsocket] Long delay before received callback, elapsed ms: {0}",
                                                  sw.ElapsedMilliseconds);
                             var x = NewRequest;
                             if (x != null)
                             {
                                 x(cx, _ConvertRequestMessage(msg));
                             }
                         });
            }
        }

        /// <summary>
        /// Posts each response to its callback on the calling thread; a final response removes the
        /// callback and frees its id. Responses for ids that are not pending, such as -1 or an id
        /// whose final response already arrived, are logged and dropped.
        /// </summary>
        void OnResponseReceived(int rid, bool is_final, byte[] body)
        {
            lock (L)
            {
                if (_isdisposed)
                {
                    return;
                }
                _ResponseCallback cb;
                if (_pending.TryGetValue(rid, out cb))
                {
                    if (cb != null)
                    {
                        _cx.Post(delegate { cb(body, is_final); });
                    }
                    if (is_final)
                    {
                        _pending.Remove(rid);
                        _freerids.Enqueue(rid);
                    }
                }
                else
                {
                    Log.WriteDebug("[msgsocket] dropped response rid:{0} final:{1} that is not pending", rid, is_final);
                }
            }
        }

        /// <summary>
        /// The body is the 4-byte id, a flag byte (1 for final, 0 otherwise) and the payload. A
        /// final response removes the request from the in-progress table, so a later disconnect
        /// does not notify its context. Nothing is sent after disposal.
        /// </summary>
        internal void Respond(int rid, byte[] response_body, bool isfinal)
        {
            lock (L)
            {
                if (_isdisposed)
                {
                    return;
                }
                byte[] ba_out = new byte[5 + response_body.Length];
                ba_out[0] = (byte)(rid >> 24);
                ba_out[1] = (byte)(rid >> 16);
                ba_out[2] = (byte)(rid >> 8);
                ba_out[3] = (byte)(rid);
                ba_out[4] = isfinal ? (byte)1 : (byte)0;
                Buffer.BlockCopy(response_body, 0, ba_out, 5, response_body.Length);
                SendMessage(RESPONSE, ba_out);

                if (isfinal)
                {
                    _requests_in_progress.Remove(rid);
                }
            }
        }

        /// <summary>
        /// These values travel in the second header word and select how OnMessageReceived handles
        /// the body.
        /// </summary>
        const uint REQUEST = 0x80000001;
        const uint RESPONSE = 0x80000002;
        const uint NOP = 0x80000003;
        const uint KEEPALIVE = 0x80000004;

        /// <summary>
        /// Position and count of the bytes in _readbuf not yet parsed.
        /// </summary>
        int _readoff, _readcount;
        /// <summary>
        /// Position and count of the bytes in _writebuf not yet sent.
        /// </summary>
        int _writeoff, _writecount;

        /// <summary>
        /// BeginSend may accept fewer bytes than offered, so each completion moves the offset
        /// forward and sends the rest, until the count reaches zero and ev_writedone moves on to
        /// the next queued buffer. Send errors end in OnDisconnected.
        /// </summary>
        private void _BeginWrite()
        {
            lock (L)
            {
                if (_isdisposed)
                {
                    return;
                }

                if (_writecount == 0)
                {
                    ev_writedone();
                }
                else
                {
                    try
                    {
                        _sock.BeginSend(_writebuf,
                                        _writeoff,
                                        _writecount,
                                        SocketFlags.None,
                                        delegate(IAsyncResult ar)
                                        {
                                            lock (L)
                                            {
                                                if (_isdisposed)
                                                {
                                                    return;
                                                }
                                                try
                                                {
                                                    int sent = _sock.EndSend(ar);
                                                    _writeoff += sent;
                                                    _writecount -= sent;
                                                    if (_writecount != 0)
                                                    {
                                                        _BeginWrite();
                                                    }
                                                    else
                                                    {
                                                        ev_writedone();
                                                    }
                                                }
                                                catch (IOException)
                                                {
                                                    OnDisconnected();
                                                }
                                                catch (SocketException)
                                                {
                                                    OnDisconnected();
                                                }
                                                catch (ObjectDisposedException)
                                                {
                                                    OnDisconnected();
                                                }
                                                catch (Exception ex)
                                                {
                                                    Log.WriteWarning("error writing to connection", ex);
                                                    OnDisconnected();
                                                }
                                            }
                                        },
                                        null);
                    }
                    catch (IOException)
                    {
                        OnDisconnected();
                    }
                    catch (SocketException)
                    {
                        OnDisconnected();
                    }
                    catch (ObjectDisposedException)
                    {
                        OnDisconnected();
                    }
                    catch (Exception ex)
                    {
                        Log.WriteWarning("error writing to connection", ex);
                        OnDisconnected();
                    }
                }
            }
        }

        private void SendMessage(uint message_type,
                                 byte[] body)
        {
            SendMessage(message_type, body, 0, body.Length);
        }

        /// <summary>
        /// Builds the wire frame: the big-endian total length (count + 8), the big-endian type,
        /// then the body. An empty NOP, for example, is 8 bytes, starting 00 00 00 08.
        /// </summary>
        private void SendMessage(uint message_type,
                                 byte[] body,
                                 int off,
                                 int count)
        {
            int message_length = count + 8;
            byte[] b = new byte[message_length];
            b[0] = (byte)(message_length >> 24);
            b[1] = (byte)(message_length >> 16);
            b[2] = (byte)(message_length >> 8);
            b[3] = (byte)(message_length);
            b[4] = (byte)(message_type >> 24);
            b[5] = (byte)(message_type >> 16);
            b[6] = (byte)(message_type >> 8);
            b[7] = (byte)(message_type);
            Buffer.BlockCopy(body, off, b, 8, count);
            _Write(b, message_length);
        }

        /// <summary>
        /// Handles a peer close and read or write failures: marks the socket disconnected, disposes
        /// it, and logs any exception so I/O callbacks do not throw.
        /// </summary>
        protected void OnDisconnected()
        {
            try
            {
                _Disconnected(true);
                Dispose();
            }
            catch (Exception e)
            {
                Log.WriteException("OnDisconnected", e);
            }
        }

        /// <summary>
        /// Logs the violation, then ends the connection in the same way as OnDisconnected.
        /// </summary>
        protected void OnProtocolViolation(Exception e = null)
        {
            Log.WriteWarning("protocol violation: {0}", e == null ? "unknown" : e.ToString());
            _Disconnected(true);
            Dispose();
        }

        /// <summary>
        /// Runs once the current buffer is fully sent. It starts the next queued buffer, or leaves
        /// _writebuf null so the next _Write starts a send directly. Taking L again is allowed
        /// because Monitor locks are reentrant.
        /// </summary>
        void ev_writedone()
        {
            // called with L held

            lock (L)
            {
                if (_isdisposed)
                {
                    return;
                }
                _writebuf = null;
                if (_pending_writes.Count > 0)
                {
                    var nextbuf_len_tuple = _pending_writes.Dequeue();
                    _writebuf = nextbuf_len_tuple.Item1;
                    _writeoff = 0;
                    _writecount = nextbuf_len_tuple.Item2;
                    _BeginWrite();
                }
            }
        }

        // If WE don't hear EITHER a) ANY message at ALL, or b) a KEEPALIVE, within some time,
        // we will close the connection. (KEEPALIVE without any more data is OK, we do not need the
        // high-frequency NOP, which is how you might manage your own keepalives.)
        DateTime _last_read_time;

        /// <summary>
        /// Interval in milliseconds between the NOPs that KeepAlive sends.
        /// </summary>
        const int DEFAULT_KEEPALIVE = 2 * 1000;
        const int DEFAULT_KEEPALIVE_TIMEOUT = 10 * 1000;

        /// <summary>
        /// Called once, under L, from Dispose. Subclasses can override it to release their own
        /// resources. Closing makes any pending receive or send complete, and the completion
        /// callbacks return early because the disposed flag is already set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            _sock.Close();
        }
    }

    /// <summary>
    /// Listener that wraps each accepted socket in a new JsonMsgSocket and starts it through Init.
    /// </summary>
    public class JsonMsgSocketListener : MsgSocketListener<JsonMsgSocket>
    {
        public JsonMsgSocketListener()
        {
        }

        public JsonMsgSocketListener(int port) : base(port)
        {
        }

        public JsonMsgSocketListener(IPEndPoint listenep) : base(listenep)
        {
        }

        public JsonMsgSocketListener(IEnumerable<int> ports) : base(ports)
        {
        }

        public JsonMsgSocketListener(IEnumerable<IPEndPoint> eps) : base(eps)
        {
        }

        /// <summary>
        /// Runs inside the delegate that OnNewClient posts, so Init runs on the listener's calling
        /// thread.
        /// </summary>
        protected override JsonMsgSocket _Convert(Socket sock)
        {
            JsonMsgSocket client = new JsonMsgSocket();
            client.Init(sock);
            return client;
        }
    }

    /*
     ================================================================================
                                    MsgSocketListener
     ================================================================================

    Simple framework for message-based RPC, based on Socket infra.

    No message contents/formatting.

    MsgSocket* are disposable: all pending requests are lost, and no
    events are delivered, and all queued messages are lost.

     */
    public class MsgSocketListener : MsgSocketListener<MsgSocket>
    {
        public MsgSocketListener()
        {
        }

        public MsgSocketListener(int port) : base(port)
        {
        }

        public MsgSocketListener(IPEndPoint listenep) : base(listenep)
        {
        }
        
        protected override MsgSocket _Convert(Socket sock)
        {
            MsgSocket client = new MsgSocket();
            client.Init(sock);
            return client;
        }
    }

    /// <summary>
    /// Listens on the first candidate endpoint that binds and accepts connections in a loop,
    /// starting the next accept before handling each new socket. Each socket is wrapped by _Convert
    /// and passed to NewClient on the CallingThread captured at construction.
    /// </summary>
    public abstract class MsgSocketListener<T> :
        IDisposable
    {
        bool _isdisposed;
        readonly IPEndPoint[] _listeneps;
        Socket _listensock;
        protected internal readonly object L = new object();
        private CallingThread _cx;

        /// <summary>
        /// Port 0 lets the operating system choose a port; read BoundPort after Start to learn
        /// which one.
        /// </summary>
        public MsgSocketListener() : this(new IPEndPoint(IPAddress.Any, 0))
        {
        }

        public MsgSocketListener(int port) : this(new IPEndPoint(IPAddress.Any, port))
        {
        }

        /// <summary>
        /// Each port becomes a candidate on all IPv4 addresses, tried in the order given.
        /// </summary>
        public MsgSocketListener(IEnumerable<int> portrange) : this(portrange.Select(x => new IPEndPoint(IPAddress.Any,
                                                                                                          x)).ToArray())
        {
        }

        public MsgSocketListener(IPEndPoint listenep) : this(new[] { listenep })
        {
        }

        public MsgSocketListener(IEnumerable<IPEndPoint> listeneps)
        {
            _listeneps = listeneps.ToArray();
            _cx = CallingThread.Current;
        }

        /// <summary>
        /// Reads the port from the bound socket, which is useful when port 0 was requested; throws
        /// if disposed or not yet started.
        /// </summary>
        public int BoundPort
        {
            get
            {
                lock (L)
                {
                    if (_isdisposed)
                    {
                        throw new ObjectDisposedException("MsgSocketListener");
                    }
                    if (_listensock == null)
                    {
                        throw new InvalidOperationException("MsgSocketListener must be started before reading BoundPort");
                    }
                    return ((IPEndPoint)_listensock.LocalEndPoint).Port;
                }
            }
        }

        /// <summary>
        /// Can run only once. It binds to the first endpoint that succeeds, rethrows the last bind
        /// error if none does, then listens with a backlog of 10 and starts accepting.
        /// </summary>
        public void Start()
        {
            lock (L)
            {
                if (_isdisposed)
                {
                    throw new ObjectDisposedException("MsgSocketListener");
                }
                if (_listensock != null)
                {
                    throw new InvalidOperationException("MsgSocketListener was already started");
                }
                _listensock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                _listensock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.IpTimeToLive, true);

                bool ok = false;
                Exception ex = null;
                foreach (IPEndPoint listenep in _listeneps)
                {
                    try
                    {
                        _listensock.Bind(new LenientIPEndPoint(listenep.Address, listenep.Port));
                    }
                    catch (Exception ex2)
                    {
                        // The error is kept and the next candidate is tried; only the last error
                        // reaches the caller.
                        ex = ex2;
                        continue;
                    }
                    ok = true;
                    break;
                }

                if (!ok)
                {
                    throw ex;
                }

                _listensock.Listen(10);
                _BeginAccept();
            }
        }

        public event Action<T> NewClient;

        /// <summary>
        /// Conversion happens inside the posted delegate, so _Convert, and the Init it calls, runs
        /// on the calling thread rather than the accept callback thread.
        /// </summary>
        internal void OnNewClient(Socket sock)
        {
            _cx.Post(delegate
                     {
                         var x = NewClient;
                         if (x != null)
                         {
                             x(_Convert(sock));
                         }
                     });
        }

        protected abstract T _Convert(Socket sock);

        private void _BeginAccept()
        {
            lock (L)
            {
                if (_isdisposed)
                {
                    return;
                }
                _listensock.BeginAccept(ev_accept, null);
            }
        }

        /// <summary>
        /// Completes one accept and starts the next before handing off the new socket. IOException
        /// and SocketException also start a new accept. ObjectDisposedException, raised once the
        /// listener is closed, and any other exception end the loop without output.
        /// </summary>
        void ev_accept(IAsyncResult r)
        {
            try
            {
                lock (L)
                {
                    if (_isdisposed)
                    {
                        return;
                    }

                    Socket sock = _listensock.EndAccept(r);
                    // Disables Nagle's algorithm so that small framed messages go out without
                    // delay.
                    sock.NoDelay = true;

                    _BeginAccept();
                    OnNewClient(sock);
                }
            }
            catch (IOException)
            {
                _BeginAccept();
            }
            catch (SocketException)
            {
                _BeginAccept();
            }
            catch (ObjectDisposedException)
            {
            }
            catch
            {
            }
        }

        /// <summary>
        /// Only the first call takes effect. Closing the listening socket ends the accept loop,
        /// while sockets already accepted are left open.
        /// </summary>
        public void Dispose()
        {
            Log.WriteDebug("[msgsocket] Dispose()");
            lock (L)
            {
                if (_isdisposed)
                {
                    return;
                }
                _isdisposed = true;

                if (_listensock != null)
                {
                    try
                    {
                        Log.WriteDebug("[msgsocket] Dispose(), listensock: ");
                    }
                    catch
                    {
                    }
                    try
                    {
                        _listensock.Close();
                    }
                    catch
                    {
                    }
                    _listensock = null;
                }
            }
        }
    }
}
