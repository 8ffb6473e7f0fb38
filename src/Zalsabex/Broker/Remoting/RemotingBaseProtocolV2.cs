/*
 * Runs a framed request/response protocol over a socket. It keeps every outgoing frame in a
 * sequence-numbered history buffer so that a replacement socket can be given the frames the peer
 * missed. Outgoing frames are queued in _pending_writes, then swapped into _writebuf and sent one
 * batch at a time. Incoming bytes pass through a header/body state machine that dispatches
 * requests to the subclass and matches responses to callbacks by request id. All connection, read,
 * write and pending-request state is shared under _lock, and every callback first checks that its
 * socket is still the current one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Zalsabex.Logging;
using System.Net.Sockets;
using Zalsabex.BitsManagement;

namespace Zalsabex.Broker.Remoting
{
    public abstract class RemotingBaseProtocolV2 : IDisposable
    {
        private readonly Logger Log = new Logger("remoting/remotingprotocolv2", "remotingdebug", Bits.Gate(new[] { "zalsabex.broker.remoting_debug" }));

        internal bool _isdisposed;
        internal readonly object _lock = new object();
        internal Socket _socket;

        // "request id" - the request ids are recycled as soon as the final response comes back
        private int _ridgen;
        /// <summary>
        /// Requests that expect a response, keyed by request id, from SendRequest until a final
        /// response, a sweep or disposal.
        /// </summary>
        private readonly Dictionary<int, PendingRequest> _pending = new Dictionary<int, PendingRequest>();
        /// <summary>
        /// Ids freed by final responses; they are handed out again first, in the order they were
        /// freed.
        /// </summary>
        private readonly Queue<int> _freerids = new Queue<int>();
        private IHistoryBuffer _history;
        /// <summary>
        /// Counts complete incoming frames; -1 means none yet, so the first frame is number 0,
        /// matching the peer's send numbering.
        /// </summary>
        private long _last_received_seq = -1;
        /// <summary>
        /// Sequence number of the last frame passed to the history buffer, counted even while no
        /// socket is attached.
        /// </summary>
        private long _last_sent_seq = -1;

        // The last sequence number we have received a message for.
        public long LastReceivedSeq => _last_received_seq;

        // The earliest sequence number we have stored in our ringbuffer, used to
        // decide if a reconnect will require a resend of all messages
        public long EarliestBufferedSeq { get { lock (_lock) { return _history.EarliestBufferedSeq; } } }

        // read buffer
        int _readoff, _readcount;
        /// <summary>
        /// Receive buffer; _readoff and _readcount mark the bytes not yet consumed by
        /// Locked_OnReadDone.
        /// </summary>
        byte[] _readbuf = new byte[32* 1024];

        // write buffers
        private Base.ByteBufferStream _pending_writes;
        int _writeoff, _writecount;
        Base.ByteBuffer _writebuf;

        // message processing states
        State _state;
        enum State { ReadingHeader, ReadingBody }

        // message header
        int _headerfill;
        byte[] _headerbuf = new byte[MAX_FRAME_HEADER_LENGTH];
        /// <summary>
        /// One header byte plus two flex ints of at most five bytes each (request id and body
        /// length).
        /// </summary>
        const int MAX_FRAME_HEADER_LENGTH = 11;
        bool _header_is_request, _header_is_response;
        int _header_request_cmd;
        int _header_body_nbytes;
        int? _header_request_rid;
        int _header_response_rid;
        bool _header_response_isfinal;

        // message body
        byte[] _bodybuf;
        int _bodyfill;

        protected abstract void OnRequestReceived(int cmd, int? rid, byte[] body);
        protected abstract void OnResponseReceived(ResponseCallback callback, byte[] body, bool isfinal);
        protected Socket Socket => _socket;

        /// <summary>
        /// The socket given here must not be null, because a socket option is set on it at once. A
        /// Bits flag selects which history buffer implementation is used.
        /// </summary>
        public RemotingBaseProtocolV2(Socket socket)
        {
            _socket = socket;
            _socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, 1);

            if (Bits.Get("zalsabex.broker.remoting.use_inefficient_history_buffer").GetBool(false))
                _history = new InefficientHistoryBuffer(this);
            else
                _history = new EfficientHistoryBuffer(this);
        }

        /// <summary>
        /// Swaps in a new socket, or detaches with null. Unsent queued bytes and any partly read
        /// frame are dropped because they belonged to the old stream. With a socket, every buffered
        /// frame from resume_from onward is queued again, and only then does reading start.
        /// </summary>
        public void SetSocket(Socket socket, long? resume_from = null)
        {
            lock (_lock)
            {
                if (_socket != null && socket != null)
                    Log.WriteWarning("stealing a perfectly good connection...hmmm");

                _socket?.Dispose();
                _socket = socket;

                _pending_writes?.Dispose();
                _pending_writes = null;
                _writeoff = 0;
                _writecount = 0;
                _writebuf = null;

                _state = State.ReadingHeader;
                _headerfill = 0;
                _header_is_request = false;
                _header_is_response = false;
                _header_request_cmd = 0;
                _header_body_nbytes = 0;
                _header_request_rid = null;
                _header_response_rid = 0;
                _header_response_isfinal = false;
                _bodyfill = 0;

                if (socket != null)
                {
                    if (!resume_from.HasValue)
                        throw new ArgumentException("resume_from is required when socket != null");

                    // The resume hooks wrap the replay while the lock is held, so no new frame can
                    // be interleaved with it.
                    OnBeginResume();

                    int ncount = 0, totalbytes = 0;
                    foreach (var (data, len) in _history.ResumeFrom(resume_from.Value))
                    {
                        Locked_WriteToSocket(data, len);
                        ncount++;
                        totalbytes += len;
                    }

                    Log.WriteTrace($"resume send {ncount} messages, {totalbytes / 1024}KiB");

                    OnEndResume();

                    BeginRead(_socket);
                    // Raised once here even before any bytes arrive.
                    OnReadSomething();
                }
            }
        }

        protected virtual void OnBeginResume()
        {
        }

        protected virtual void OnEndResume()
        {
        }

        protected virtual void Initialize()
        {
            BeginRead(_socket);
        }
        /// <summary>
        /// Appends to the pending stream. Only when no send is in flight is the queue handed to
        /// Locked_OnWriteDone, which may start sending it. Otherwise the completion of the current
        /// send picks it up.
        /// </summary>
        private void Locked_WriteToSocket(byte[] buf, int len)
        {
            if (_pending_writes == null)
                _pending_writes = new Base.ByteBufferStream();
            _pending_writes.Write(buf, 0, len);
            if (_writebuf == null)
                Locked_OnWriteDone(_socket);
        }

        /// <summary>
        /// Every frame gets the next sequence number and goes into history even while disconnected,
        /// so a later SetSocket can replay it. Any exception breaks the connection hard, because
        /// the numbering and the stream could now disagree.
        /// </summary>
        private void Write(byte[] buf, int len)
        {
            if (len == 0)
                return;

            lock (_lock)
            {
                if (_isdisposed)
                    return;

                try
                {
                    long seq = ++_last_sent_seq;

                    _history.Write(seq, buf, len);

                    if (_socket != null)
                    {
                        Locked_WriteToSocket(buf, len);
                    }
                }
                catch (Exception e)
                {
                    Log.WriteException("got exception writing data to history buffer or socket.  further attempts to write will fail, so killing the connection to force a reset", e);
                    BreakConnection();
                }
            }
        }

        protected delegate void ResponseCallback(byte[] response, bool isfinal);
        /// <summary>
        /// A pending request's callback, the Stopwatch timestamp when it was sent, and whether
        /// SweepExpiredRequests may time it out.
        /// </summary>
        private readonly struct PendingRequest
        {
            public readonly ResponseCallback Callback;
            public readonly long SentTicks;
            public readonly bool Sweepable;  // false = never reaped by SweepExpiredRequests
            public PendingRequest(ResponseCallback callback, long sentTicks, bool sweepable)
            {
                Callback = callback; SentTicks = sentTicks; Sweepable = sweepable;
            }
        }
        /// <summary>
        /// When true, queued bytes are sent only once they exceed 32 KiB or FlushDeferredWrites
        /// forces them out.
        /// </summary>
        public virtual bool DeferWrites => false;

        public void FlushDeferredWrites()
        {
            if (DeferWrites == false)
                return;

            lock (_lock)
            {
                // Forces a send only when nothing is in flight; otherwise the current send's
                // completion will take the queue.
                if (_writebuf == null && _pending_writes != null)
                    Locked_OnWriteDone(_socket, force: true);
            }
        }

        /* requests */
        private int _GetRequestId()
        {
            // _ridgen starts at 0, so fresh ids begin at 1.
            lock (_lock)
                return _freerids.Count != 0 ? _freerids.Dequeue() : ++_ridgen;
        }
        /// <summary>
        /// Frame layout: a header byte with the command and bit 64 set when a response is expected,
        /// then the request id if any, the body length as flex ints, and then the body. Example:
        /// cmd 5 with a callback gives header byte 69. The parser keeps only the header's low six
        /// bits as the command.
        /// </summary>
        protected void SendRequest(int cmd, byte[] body, ResponseCallback callback = null, bool sweepable = false)
        {
            lock (_lock)
            {
                if (_isdisposed)
                    return;

                byte cmd8 = (byte)cmd;
                int h = 0;
                byte[] write_buffer = new byte[body.Length + 1 + 10];
                if (callback != null)
                {
                    int rid = _GetRequestId();
                    write_buffer[h++] = (byte)(cmd8 | 64);
                    RemotingUtils.WriteFlexInt(rid, write_buffer, ref h);
                    // Registered under the same lock that the read path takes, so a response can
                    // never be processed before its entry exists.
                    _pending[rid] = new PendingRequest(callback, System.Diagnostics.Stopwatch.GetTimestamp(), sweepable);
                }
                else
                    write_buffer[h++] = cmd8;

                RemotingUtils.WriteFlexInt(body.Length, write_buffer, ref h);
                body.CopyTo(write_buffer, h);

                Write(write_buffer, h + body.Length);
            }
        }

        // Converts a span into Stopwatch timestamp units.
        internal static long AgeTicks(TimeSpan span) =>
            (long)(span.TotalSeconds * System.Diagnostics.Stopwatch.Frequency);

        // Fails sweepable requests that have had no final response within max_age:
        // removes their entries and fires their callbacks with timeout_body.
        protected void SweepExpiredRequests(TimeSpan max_age, byte[] timeout_body)
        {
            // Expired entries are collected during enumeration and removed afterwards, because the
            // dictionary cannot change while it is being enumerated. Their callbacks run later,
            // each under its own lock acquisition. An exception from one callback is logged and
            // does not stop the rest.
            List<ResponseCallback> timeouts = null;
            List<int> expired = null;

            lock (_lock)
            {
                if (_isdisposed)
                    return;

                long max_age_ticks = AgeTicks(max_age);
                long now = System.Diagnostics.Stopwatch.GetTimestamp();
                foreach (KeyValuePair<int, PendingRequest> kvp in _pending)
                {
                    if (kvp.Value.Sweepable && (now - kvp.Value.SentTicks) >= max_age_ticks)
                    {
                        (timeouts ?? (timeouts = new List<ResponseCallback>())).Add(kvp.Value.Callback);
                        (expired ?? (expired = new List<int>())).Add(kvp.Key);
                    }
                }

                if (expired != null)
                    foreach (int rid in expired)
                        _pending.Remove(rid);
            }

            if (timeouts == null)
                return;

            foreach (var cb in timeouts)
                lock (_lock)
                {
                  try { cb(timeout_body, true); }
                  catch (Exception e) { Log.WriteWarning("exception firing reaped remoting callback (continuing sweep): " + e); }
                }

            Log.WriteDebug("reaped {0} remoting request(s) with no final response after {1}s",
                timeouts.Count, (int)max_age.TotalSeconds);

            // The warning threshold is read from Bits, 300 by default; the debug log line is
            // written for every sweep that reaps anything.
            int reap_warn = Bits.Get("zalsabex.broker.remoting.reap_warn_threshold").GetInt(300);
            if (timeouts.Count >= reap_warn)
                Log.WriteWarning("reaped {0} remoting request(s) with no final response after {1}s",
                    timeouts.Count, (int)max_age.TotalSeconds);
        }

        /// <summary>
        /// Bit 128 marks a response and bit 64 a final one, so the header byte is 192 for final and
        /// 128 for non-final. The request id and body length follow as flex ints.
        /// </summary>
        protected void SendResponse(int rid, byte[] body, bool isfinal = true)
        {
            lock (_lock)
            {
                if (_isdisposed)
                    return;

                byte header = (byte)(128 | (isfinal ? 64 : 0));
                int h = 0;
                byte[] write_buffer = new byte[body.Length + 1 + 10];
                write_buffer[h++] = header;
                RemotingUtils.WriteFlexInt(rid, write_buffer, ref h);
                RemotingUtils.WriteFlexInt(body.Length, write_buffer, ref h);
                body.CopyTo(write_buffer, h);

                Write(write_buffer, h + body.Length);
            }
        }

        /// <summary>
        /// The socket parameter identifies which connection this read belongs to. Calls or
        /// callbacks for a socket that is no longer current do nothing, so a replaced connection
        /// cannot feed bytes into the new one's parser.
        /// </summary>
        private void BeginRead(Socket socket)
        {
            lock (_lock)
            {
                if (_isdisposed || _socket != socket)
                    return;

                // Never call BeginReceive while a read is still pending: a second
                // concurrent receive on the same socket re-enters the protocol and
                // corrupts the remoting byte stream. Let Locked_OnReadDone drain
                // the buffered data (it re-arms BeginRead when exhausted).
                if (_readcount > 0)
                {
                    Locked_OnReadDone(socket);
                    return;
                }

                try
                {
                    _socket.BeginReceive(_readbuf, 0, _readbuf.Length, SocketFlags.None, (ar) =>
                    {
                        lock (_lock)
                        {
                            // The receive is ended even after disposal: one left unended leaves its fault unobserved.
                            if (_isdisposed || _socket != socket)
                            {
                                try { socket.EndReceive(ar); } catch { }
                                return;
                            }

                            try
                            {
                                _readoff = 0;
                                // Resets the consume offset because the receive always fills
                                // _readbuf from the start.
                                _readcount = _socket.EndReceive(ar);

                                // don't think there's a thrown exception for this
                                if (_readcount == 0)
                                {
                                    // A zero-byte receive means the peer closed the connection, so
                                    // it is reported as a soft failure.
                                    ev_connectionfailed();
                                    return;
                                }

                                // Exceptions thrown here, including the parser's
                                // protocol-violation exceptions, land in the catches below and are
                                // reported as connection failure.
                                Locked_OnReadDone(socket);
                            }
                            catch (System.IO.IOException)               { ev_connectionfailed(); return; }
                            catch (System.Net.Sockets.SocketException)  { ev_connectionfailed(); return; }
                            catch (System.ObjectDisposedException)      { ev_connectionfailed(); return; }
                            catch (Exception e)          { Log.WriteWarning("error reading connection: {0}", e); ev_connectionfailed(); return; }
                        }

                    }, null);
                }
                catch (System.IO.IOException)               { ev_connectionfailed(); return; }
                catch (System.Net.Sockets.SocketException)  { ev_connectionfailed(); return; }
                catch (System.ObjectDisposedException)      { ev_connectionfailed(); return; }
                catch (Exception e)  { Log.WriteWarning("error reading from connection: {0}", e); ev_connectionfailed(); return; }

            }
        }

        /// <summary>
        /// Sends _writebuf from _writeoff, looping on partial sends. When nothing remains it moves
        /// on to the next queued batch.
        /// </summary>
        private void BeginWrite(Socket socket)
        {
            lock (_lock)
            {
                if (_isdisposed || socket != _socket)
                    return;
                
                if (_writecount == 0)
                {
                    Locked_OnWriteDone(socket);
                    return;
                }

                try
                {
                    _socket.BeginSend(_writebuf.Data, _writeoff, _writecount, SocketFlags.None, (ar) =>
                    {
                        RemotingTestHelper.SimulateUnresponsivenessIfNeeded();

                        lock (_lock)
                        {
                            if (_isdisposed || socket != _socket)
                            {
                                try { socket.EndSend(ar); } catch { }
                                return;
                            }

                            try
                            {
                                // EndSend may report fewer bytes than requested; the rest is sent
                                // by the next BeginWrite.
                                int nsent = _socket.EndSend(ar);
                                _writeoff += nsent;
                                _writecount -= nsent;
                                if (_writecount != 0)
                                    BeginWrite(socket);
                                else
                                    Locked_OnWriteDone(socket);
                            }
                            catch (System.IO.IOException)               { ev_connectionfailed(); return; }
                            catch (System.Net.Sockets.SocketException)  { ev_connectionfailed(); return; }
                            catch (System.ObjectDisposedException)      { ev_connectionfailed(); return; }
                            catch (Exception e)                          { Log.WriteWarning("error writing to connection", e); ev_connectionfailed(); return; }
                        }
                    }, null);
                }
                catch (System.IO.IOException)               { ev_connectionfailed(); return; }
                catch (System.Net.Sockets.SocketException)  { ev_connectionfailed(); return; }
                catch (System.ObjectDisposedException)      { ev_connectionfailed(); return; }
                catch (Exception e)                          { Log.WriteWarning("error writing to connection", e); ev_connectionfailed(); return; }
            }
        }

        /// <summary>
        /// Runs on I/O callbacks, so exceptions from handlers are logged here and not propagated.
        /// </summary>
        private void ev_connectionfailed()
        {
            try { OnConnectionFailed(); } catch (Exception e) { Log.WriteException("ev_connectionfailed", e); }
        }

        protected void OnProtocolViolation(Exception e = null)
        {
            Log.WriteWarning("protocol violation: {0}", e == null ? "unknown" : e.ToString());
            OnProtocolViolation();
        }
        
        /// <summary>
        /// Releases the finished batch, then takes the whole pending queue as the next batch. That
        /// happens if the send is forced, if deferral is off, or if the queue exceeds 32 KiB. The
        /// callers already hold _lock, and lock is reentrant, so taking it again here is harmless.
        /// </summary>
        private void Locked_OnWriteDone(Socket socket, bool force = false)
        {
            lock (_lock)
            {
                if (_isdisposed || socket != _socket)
                    return;

                if (_writebuf != null)
                {
                    _writebuf.Release();
                    _writebuf = null;
                }

                bool deferplz = force || (DeferWrites == false) || ((_pending_writes != null) && (_pending_writes.Length > 32 * 1024));
                if ((_pending_writes != null) & deferplz)
                {
                    // The stream's buffer is retained before the stream is disposed, so _writebuf
                    // stays valid until its own Release.
                    _writebuf = _pending_writes.Buffer.Retain();
                    _pending_writes.Dispose();
                    _pending_writes = null;
                    _writeoff = 0;
                    _writecount = _writebuf.Length;
                    BeginWrite(socket);
                }
            }
        }

        /// <summary>
        /// Called after every header byte and re-parses from the start each time. It returns false
        /// until the header byte and every flex int it announces are complete. Bit 128 separates
        /// responses from requests, and bit 64 means "has id" for a request or "final" for a
        /// response.
        /// </summary>
        private bool _ParseHeader()
        {
            // At least the header byte and one byte of a flex int are needed.
            if (_headerfill < 2)
                return false;

            byte header = _headerbuf[0];

            _header_is_response = (header & 128) != 0;
            _header_is_request  = (header & 128) == 0;

            int readoff = 1;
            if (_header_is_request)
            {
                _header_request_cmd = header & 63;
                if ((header & 64) != 0)
                {
                    if (!RemotingUtils.TryReadFlexInt(_headerbuf, ref readoff, _headerfill, out int rid))
                        return false;
                    _header_request_rid = rid;
                }
                else
                    _header_request_rid = null;
            }
            else
            {
                _header_response_isfinal = (header & 64) != 0;
                if (!RemotingUtils.TryReadFlexInt(_headerbuf, ref readoff, _headerfill, out _header_response_rid))
                    return false;
            }

            if (!RemotingUtils.TryReadFlexInt(_headerbuf, ref readoff, _headerfill, out _header_body_nbytes))
                return false;

            return true;
        }

        /// <summary>
        /// Consumes the receive buffer one byte at a time while reading a header and in blocks
        /// while reading a body. When a body completes it is dispatched and the next header begins.
        /// A protocol violation throws to the caller. ReadSomething is raised on every loop pass,
        /// which means once per header byte.
        /// </summary>
        private void Locked_OnReadDone(Socket socket)
        {
            while (_readcount > 0)
            {
                OnReadSomething();

                if (_state == State.ReadingHeader)
                {
                    // Reaching eleven bytes without a complete header means the peer sent
                    // something the parser cannot accept.
                    if (_headerfill == MAX_FRAME_HEADER_LENGTH)
                        throw new InvalidOperationException("protocol violated");

                    _headerbuf[_headerfill++] = _readbuf[_readoff++];
                    _readcount--;

                    if (_ParseHeader())
                    {
                        if (_header_body_nbytes < 0)
                            throw new InvalidOperationException("protocol violated");

                        // the body buffer grows as bytes actually arrive, up to the announced length
                        _bodybuf = new byte[Math.Min(_header_body_nbytes, _readbuf.Length)];
                        _bodyfill = 0;
                        _state = State.ReadingBody;
                    }
                }

                // A zero-length body is complete at once, so it is dispatched on the same pass
                // that finished its header.
                if (_state == State.ReadingBody)
                {
                    int nneeded = _header_body_nbytes - _bodyfill;
                    int n = Math.Min(_readcount, nneeded);
                    if (n > 0)
                    {
                        // Grows to the larger of double the current size and the bytes needed, and
                        // never beyond the announced length.
                        if (_bodyfill + n > _bodybuf.Length)
                            Array.Resize(ref _bodybuf, (int)Math.Min(_header_body_nbytes, Math.Max((long)_bodybuf.Length * 2, (long)_bodyfill + n)));
                        Buffer.BlockCopy(_readbuf, _readoff, _bodybuf, _bodyfill, n);
                        _bodyfill += n;
                        _readcount -= n;
                        _readoff   += n;
                    }

                    if (_bodyfill == _header_body_nbytes)
                    {
                        _last_received_seq++;
                        if (_header_is_request)
                            OnRequestReceived(_header_request_cmd, _header_request_rid, _bodybuf);
                        else if (_header_is_response)
                        {
                            PendingRequest pending;
                            // A response with an unknown id is logged and dropped, but it still
                            // counts toward _last_received_seq.
                            if (_pending.TryGetValue(_header_response_rid, out pending))
                            {
                                if (_header_response_isfinal)
                                {
                                    // don't recycle the rid on non-final responses: more can still arrive
                                    _pending.Remove(_header_response_rid);
                                    // The id is freed before the callback runs, so a request sent
                                    // from inside the callback may reuse it.
                                    _freerids.Enqueue(_header_response_rid);
                                }
                                OnResponseReceived(pending.Callback, _bodybuf, _header_response_isfinal);
                            }
                            else
                                Log.WriteWarning("got response that doesn't match up with a request rid={0}", _header_response_rid);
                        }

                        _headerfill = 0;
                        _state = State.ReadingHeader;
                    }
                }
            }

            // Re-arms the receive; BeginRead ignores a socket that has since been replaced or
            // disposed.
            BeginRead(socket);
        }

        public event Action<RemotingBaseProtocolV2> ReadSomething;
        protected virtual void OnReadSomething()
        {
            ReadSomething?.Invoke(this);
        }

        public event Action<RemotingBaseProtocolV2, bool> ConnectionFailed;

        /// <summary>
        /// A hard failure signals that resuming is not possible.
        /// </summary>
        internal void BreakConnection()
        {
            // used when our buffers are all screwed (and we're too disconnected to rewind anyways)
            OnConnectionFailed(hard: true);
        }

        protected virtual void OnConnectionFailed(bool hard=false)
        {
            ConnectionFailed?.Invoke(this, hard);
        }

        public event Action<RemotingBaseProtocolV2> ProtocolViolation;

        protected virtual void OnProtocolViolation()
        {
            ProtocolViolation?.Invoke(this);
        }

        /// <summary>
        /// Disposes the socket and fires every pending callback with a null body as final. The
        /// entries are not removed, but _isdisposed stops all later sends, sweeps and reads.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            _socket?.Dispose();

            foreach (var kvp in _pending)
                kvp.Value.Callback(null, true);
        }

        /// <summary>
        /// Repeat calls return at once, so the callbacks fire only once.
        /// </summary>
        public void Dispose()
        {
            lock (_lock)
            {
                if (_isdisposed)
                    return;

                _isdisposed = true;
                Dispose(true);
            }
        }

        /// <summary>
        /// Does nothing while detached, because there is no connection to time out; otherwise it
        /// reports a soft failure.
        /// </summary>
        protected virtual void OnTimeout()
        {
            lock (_lock)
            {
                if (_socket == null)
                    return;

                Log.WriteWarning("timed out");
                OnConnectionFailed();
            }
        }
    }
}
