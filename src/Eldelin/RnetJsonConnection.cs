/*
 * Serves one accepted TCP client of an RnetJsonServer using a framed binary protocol: each message
 * is an 8-byte big-endian header (total length including the header, then a message type) followed
 * by a body. Receives run one at a time. Each completed receive fills _readbuf, ev_client_read
 * passes it through a header/body state machine and dispatches complete messages, and then the
 * next receive starts. REQUEST bodies are decoded as JSON and handed to the server with a request
 * context. Replies come back through Respond, which frames them and puts them on a write chain
 * that keeps a single send in flight. Socket callbacks, writes, responses and Dispose all take the
 * server's lock L, and once Dispose has run, late callbacks see _isdisposed and return.
 */
using Base;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net.Sockets;
using System.Text;

namespace Eldelin
{
    public class RnetJsonConnection : IDisposable
    {
        public long ClientId
        {
            get { return _clientid; }
        }

        public System.Net.IPEndPoint RemoteEndPoint
        {
            get
            {
                return (System.Net.IPEndPoint)_sock.RemoteEndPoint;
            }
        }

        readonly RnetJsonServer _server;
        readonly Socket _sock;
        bool _isdisposed;

        /// <summary>
        /// Holds the periodic keepalive timer; Dispose cancels it on every call, before taking the
        /// lock.
        /// </summary>
        readonly Zalsabex.CallingThread.TimerOwner _keepaliveTimer = new Zalsabex.CallingThread.TimerOwner();
        /// <summary>
        /// Bumped by every BEGIN_KEEPALIVE and END_KEEPALIVE. A timer callback compares it with the
        /// value captured when the timer was armed and stops acting once they differ, so only the
        /// newest keepalive setup sends pings or enforces the timeout.
        /// </summary>
        int _keepalive_seq;
        int _keepalive_timeout_ms;
        /// <summary>
        /// Refreshed for every received byte, so any inbound traffic, including the client's own
        /// KEEPALIVE messages, counts as liveness for the keepalive timeout.
        /// </summary>
        DateTime _last_read_time = DateTime.UtcNow;

        /// <summary>
        /// Remote endpoint text captured at construction and used as the client tag in every log
        /// line for this connection.
        /// </summary>
        string _desc;

        /// <summary>
        /// Shared by all connections; the constructor increments it and copies the new value, so
        /// the first connection gets id 1.
        /// </summary>
        static long _clientidgen;
        long _clientid;

        // read state
        byte[] _readbuf = new byte[32 * 1024]; // 32K buffer
        /// <summary>
        /// Index of the next unconsumed byte in _readbuf; each completed receive resets it to 0,
        /// and ev_client_read advances it as bytes are consumed.
        /// </summary>
        int _readoff;
        int _readcount;                        // how much data is valid in _readbuf

        // write state
        readonly Queue<Tuple<byte[], int>> _pending_writes = new Queue<Tuple<byte[], int>>();
        /// <summary>
        /// _writebuf is the buffer being sent, or null when no send is in flight; _writeoff and
        /// _writecount describe its unsent slice and change as partial sends complete.
        /// </summary>
        int _writeoff;
        int _writecount;
        byte[] _writebuf;

        // message parsing state
        enum ParseState
        {
            ReadingHeader,
            ReadingBody
        }
        /// <summary>
        /// The parser starts by expecting a header and returns to ReadingHeader after each complete
        /// message.
        /// </summary>
        ParseState _readstate = ParseState.ReadingHeader;
        byte[] _headerbuf = new byte[HEADER_LENGTH];
        /// <summary>
        /// Counts header bytes collected so far, from 0 to 8; a header may arrive split across
        /// several receives.
        /// </summary>
        int _headerfill;
        uint _header_length;
        uint _header_message_type;
        /// <summary>
        /// Allocated per message at exactly the declared body length; _bodyfill counts the bytes
        /// copied into it so far.
        /// </summary>
        byte[] _bodybuf;
        int _bodyfill;
        /// <summary>
        /// Upper bound on the header's total-length field; a larger value, or one smaller than the
        /// header itself, drops the connection before any body buffer is allocated.
        /// </summary>
        const int MAX_MESSAGE_LEN = 4 * 1024 * 1024; // 4 MB

        const int HEADER_LENGTH = 8;

        /// <summary>
        /// Message type codes sent big-endian as the second header word; for example, REQUEST
        /// appears on the wire as 80 00 00 01.
        /// </summary>
        const uint REQUEST = 0x80000001;
        const uint RESPONSE = 0x80000002;
        const uint KEEPALIVE = 0x80000003;
        const uint BEGIN_KEEPALIVE = 0x80000004;
        const uint END_KEEPALIVE = 0x80000005;

        internal object L { get { return _server.L; } }

        /// <summary>
        /// Contexts of requests still waiting for a final Respond; a final Respond removes its
        /// context, and Dispose disposes whatever remains.
        /// </summary>
        readonly List<RnetJsonRequestContext> _pending_requests = new List<RnetJsonRequestContext>();

        public RnetJsonConnection(RnetJsonServer server, Socket sock)
        {
            _server = server;
            _sock = sock;

            _clientid = _clientidgen = _clientidgen + 1;

            _desc = _sock.RemoteEndPoint.ToString();

            // Starts the receive loop; from here on, each receive completion schedules the next
            // one through ev_client_read.
            _BeginRead();
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        void _Write(byte[] buf, int len)
        {
            // Zero-length writes are dropped, so every buffer this method starts or queues has a
            // nonzero _writecount.
            if (len == 0)
                return;

            lock (L)
            {
                if (_isdisposed)
                    return;

                // If there's nothing at the moment, just do it now.
                if (_writebuf == null)
                {
                    // Sanity check: with no write in flight, nothing should be queued.
                    if (_pending_writes.Count > 0)
                        throw (new InvalidOperationException());

                    // With nothing in flight, this buffer becomes the current send; otherwise it
                    // goes into the FIFO queue, which ev_writedone drains in order so frames never
                    // interleave on the socket.
                    _writebuf = buf;
                    _writeoff = 0;
                    _writecount = len;

                    _BeginWrite();
                }
                else
                {
                    // just queue it
                    _pending_writes.Enqueue(new Tuple<byte[], int>(buf, len));
                }
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        void _BeginRead()
        {
            lock (L)
            {
                if (_isdisposed)
                    return;

                // If we have any data that is already buffered, we can process that before we start doing anything new.
                if (_readcount > 0)
                {
                    // Leftover bytes are parsed before any new receive starts; ev_client_read ends
                    // by calling _BeginRead again, so the loop resumes once the buffer is drained.
                    ev_client_read();
                    return;
                }

                try
                {
                    // Receives into the whole 32K buffer. The callback runs on another thread, so
                    // it retakes the lock and rechecks _isdisposed before touching any state.
                    _sock.BeginReceive(_readbuf, 0, _readbuf.Length, SocketFlags.None, ar =>
                    {
                        lock (L)
                        {
                            if (_isdisposed)
                                return;

                            try
                            {
                                _readoff = 0;
                                // EndReceive returns the number of bytes that arrived; 0 means the
                                // peer closed its side, which is handled as a disconnect.
                                _readcount = _sock.EndReceive(ar);
                                if (_readcount == 0)
                                { // Socket was closed on us
                                    OnDisconnected();
                                    return;
                                }

                                // Parsing happens with the lock still held, because ev_client_read
                                // takes no lock of its own and relies on its callers for that.
                                ev_client_read();
                            }
                            catch (System.IO.IOException) { OnDisconnected(); }
                            catch (SocketException) { OnDisconnected(); }
                            catch (ObjectDisposedException) { OnDisconnected(); }
                            catch (NullReferenceException) { OnDisconnected(); }
                            catch (Exception e)
                            {
                                _server.WriteWarning("[client {0}] error reading connection: {1}", _desc, e);
                                OnDisconnected();
                            }
                        }
                    }, null);
                }
                catch (System.IO.IOException) { OnDisconnected(); }
                catch (SocketException) { OnDisconnected(); }
                catch (ObjectDisposedException) { OnDisconnected(); }
                catch (Exception e)
                {
                    _server.WriteWarning("[client {0}] error reading from connection: {1}", _desc, e);
                    OnDisconnected();
                }
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        void _BeginWrite()
        {
            lock (L)
            {
                if (_isdisposed)
                    return;

                // A buffer with nothing left to send goes straight to completion handling instead
                // of issuing an empty send.
                if (_writecount == 0)
                {
                    ev_writedone();
                    return;
                }

                try
                {
                    // BeginSend may accept fewer bytes than requested, so the callback advances
                    // _writeoff by the count sent and calls _BeginWrite again for the rest. For
                    // example, with 100 bytes and 60 sent, _writeoff becomes 60 and _writecount 40
                    // for the next send.
                    _sock.BeginSend(_writebuf, _writeoff, _writecount, SocketFlags.None, ar =>
                   {
                       lock (L)
                       {
                           if (_isdisposed)
                               return;

                           try
                           {
                               var packetlen = _sock.EndSend(ar);
                               _writeoff += packetlen;
                               _writecount -= packetlen;

                               if (_writecount != 0)
                               {
                                   _BeginWrite();
                               }
                               else
                               {
                                   ev_writedone();
                               }
                           }
                           catch (System.IO.IOException) { OnDisconnected(); }
                           catch (SocketException) { OnDisconnected(); }
                           catch (ObjectDisposedException) { OnDisconnected(); }
                           catch (Exception e)
                           {
                               _server.WriteWarning("[client {0}] error writing to connection: {1}", _desc, e);
                               OnDisconnected();
                           }
                       }
                   }, null);
                }
                catch (System.IO.IOException) { OnDisconnected(); }
                catch (SocketException) { OnDisconnected(); }
                catch (ObjectDisposedException) { OnDisconnected(); }
                catch (Exception e)
                {
                    _server.WriteWarning("[client {0}] error writing to connection: {1}", _desc, e);
                    OnDisconnected();
                }
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        void ev_writedone()
        {
            lock (L)
            {
                if (_isdisposed)
                    return;

                // Clearing _writebuf marks the writer idle, so if the queue is empty the next
                // _Write starts its send directly.
                _writebuf = null;

                // Now that we just finished a write, we should start the next one.

                // If we have another buffer queued up, then write that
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

        void SendMessage(uint message_type, byte[] body)
        {
            SendMessage(message_type, body, 0, body.Length);
        }

        /// <summary>
        /// Sends one JSON reply for request rid as a RESPONSE frame whose body is the 4-byte
        /// big-endian rid, a 1-byte final flag, and then the UTF-8 JSON text. A request can receive
        /// several non-final replies before its final one, and only the final reply removes cx from
        /// _pending_requests.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        internal void Respond(RnetJsonRequestContext cx, int rid, object jobj, bool isfinal)
        {
            lock (L)
            {
                // After Dispose, replies are dropped silently.
                if (_isdisposed)
                    return;

                string text = Base.JSON.JsonEncode(jobj, false, false);
                if (isfinal)
                    _server.WriteTrace("[client {0}] SENT {1}", _desc, text);
                else
                    _server.WriteTrace("[client {0}] SENT NONFINAL {1}", _desc, text);

                var bytes = Encoding.UTF8.GetBytes(text);
                var fullbuf = new byte[5 + bytes.Length];

                // Example: rid 258 is written as 00 00 01 02; with isfinal set and the JSON text
                // {}, the body is 7 bytes and the framed packet is 15.
                fullbuf[0] = (byte)(rid >> 24);
                fullbuf[1] = (byte)(rid >> 16);
                fullbuf[2] = (byte)(rid >> 8);
                fullbuf[3] = (byte)rid;
                fullbuf[4] = (byte)(isfinal ? 1 : 0);
                Buffer.BlockCopy(bytes, 0, fullbuf, 5, bytes.Length);

                SendMessage(RESPONSE, fullbuf);

                if (isfinal)
                    _pending_requests.Remove(cx);
            }
        }

        /// <summary>
        /// Frames body[off..off+count) behind the 8-byte header. The length word includes the
        /// header, so a 7-byte body gives packetlen 15, written as 00 00 00 0F.
        /// </summary>
        void SendMessage(uint message_type, byte[] body, int off, int count)
        {
            int packetlen = count + HEADER_LENGTH;

            var pkt = new byte[packetlen];

            pkt[0] = (byte)((packetlen >> 24) & 0xff);
            pkt[1] = (byte)((packetlen >> 16) & 0xff);
            pkt[2] = (byte)((packetlen >> 8) & 0xff);
            pkt[3] = (byte)(packetlen & 0xff);

            pkt[4] = (byte)((message_type >> 24) & 0xff);
            pkt[5] = (byte)((message_type >> 16) & 0xff);
            pkt[6] = (byte)((message_type >> 8) & 0xff);
            pkt[7] = (byte)(message_type & 0xff);

            Buffer.BlockCopy(body, off, pkt, HEADER_LENGTH, count);

            // _Write takes the lock itself, so this method needs no lock of its own.
            _Write(pkt, packetlen);
        }

        /// <summary>
        /// Consumes _readcount bytes of _readbuf starting at _readoff. Header bytes are taken one
        /// per loop iteration. Once eight have arrived, the length and type are decoded, and the
        /// same iteration copies as much of the body as is available. One receive can therefore
        /// complete several messages, and one message can span several receives.
        /// </summary>
        void ev_client_read()
        {
            while (_readcount > 0)
            {
                _last_read_time = DateTime.UtcNow;

                if (_readstate == ParseState.ReadingHeader)
                {
                    _headerbuf[_headerfill++] = _readbuf[_readoff++];
                    _readcount--;

                    if (_headerfill == HEADER_LENGTH)
                    {
                        // Big-endian decode. For example, header bytes 00 00 00 0C 80 00 00 01
                        // give length 12 and type REQUEST, so a 4-byte body follows.
                        _header_length = ((uint)_headerbuf[0] << 24) | ((uint)_headerbuf[1] << 16) | ((uint)_headerbuf[2] << 8) | _headerbuf[3];
                        _header_message_type = ((uint)_headerbuf[4] << 24) | ((uint)_headerbuf[5] << 16) | ((uint)_headerbuf[6] << 8) | _headerbuf[7];

                        if (_header_length < HEADER_LENGTH || _header_length > MAX_MESSAGE_LEN)
                        {
                            _server.WriteWarning("[client {0}] got invalid message length {1}", _desc, _header_length);
                            OnDisconnected();
                            return;
                        }

                        // A length of exactly 8 yields an empty body, which the body branch below
                        // completes at once with copysz 0.
                        _bodybuf = new byte[(int)_header_length - HEADER_LENGTH];
                        _bodyfill = 0;

                        _readstate = ParseState.ReadingBody;
                    }
                }

                if (_readstate == ParseState.ReadingBody)
                {
                    // Bytes still missing from this body. copysz takes no more than that, so any
                    // bytes of the next frame stay in _readbuf for the header branch.
                    int remaining = (int)(_header_length - HEADER_LENGTH) - _bodyfill;
                    int copysz = Math.Min(_readcount, remaining);

                    if (copysz > 0)
                    {
                        Buffer.BlockCopy(_readbuf, _readoff, _bodybuf, _bodyfill, copysz);
                        _bodyfill += copysz;
                        _readcount -= copysz;
                        _readoff += copysz;
                    }

                    if (_bodyfill == _header_length - HEADER_LENGTH)
                    {
                        // message complete
                        OnMessageReceived(_header_message_type, _bodybuf, (int)_header_length - HEADER_LENGTH);
                        // Resets for the next frame's header; bytes left in _readbuf are parsed on
                        // the next loop iteration.
                        _headerfill = 0;
                        _readstate = ParseState.ReadingHeader;
                    }
                }
            }

            // Starts the next receive; _BeginRead returns early if the connection was disposed
            // during parsing.
            _BeginRead();
        }

        /// <summary>
        /// Dispatches a complete frame by type. A malformed REQUEST or BEGIN_KEEPALIVE body drops
        /// the connection, while an unknown type is only logged and the connection stays open.
        /// </summary>
        void OnMessageReceived(uint message_type, byte[] body, int body_length)
        {
            switch (message_type)
            {
                case REQUEST:
                    // Format of body is: <RID 4 bytes> <TEXT OF REQUEST>
                    if (body_length < 4)
                    {
                        _server.WriteWarning("[client {0}] got invalid REQUEST (body_length = {1})", _desc, body_length);
                        OnDisconnected();
                        return;
                    }
                    // The rid is read as a signed big-endian int and echoed unchanged in every
                    // response; the remaining bytes, possibly none, are the request text.
                    int rid = (body[0] << 24) | (body[1] << 16) | (body[2] << 8) | (body[3]);
                    int reqtxt_len = body_length - 4;
                    byte[] reqtxt_buf = new byte[reqtxt_len];

                    Buffer.BlockCopy(body, 4, reqtxt_buf, 0, reqtxt_len);
                    OnRequestReceived(rid, reqtxt_buf, reqtxt_len);
                    break;

                case BEGIN_KEEPALIVE:
                    if (body_length != 8)
                    {
                        _server.WriteWarning("[client {0}] got invalid LL_BEGIN_KEEPALIVE (body_length = {1})", _desc, body_length);
                        OnDisconnected();
                        return;
                    }

                    // In a BEGIN_KEEPALIVE body, the first word is the interval handed to the
                    // periodic timer, and the second is the idle timeout in milliseconds, compared
                    // against the time since the last byte was read.
                    var interval = (body[0] << 24) | (body[1] << 16) | (body[2] << 8) | body[3];
                    _keepalive_timeout_ms = (body[4] << 24) | (body[5] << 16) | (body[6] << 8) | body[7];

                    // Capturing the new sequence value lets older timer callbacks recognise that
                    // they have been superseded.
                    var keepalive_seq = ++_keepalive_seq;

                    _keepaliveTimer.TrySetTimer(() => Zalsabex.CallingThread.Current.AddPeriodicTimer(interval, () =>
                    {
                        lock (L)
                        {
                            // The callback returns true on the disposed and superseded paths, and
                            // false after sending a ping.
                            if (_isdisposed)
                                return true;

                            if (_keepalive_seq != keepalive_seq)
                                return true;

                            // Example: with a timeout of 30000 and the last byte 31 seconds ago,
                            // the connection is closed; the SendMessage below then does nothing
                            // because _Write sees _isdisposed.
                            if ((DateTime.UtcNow - _last_read_time).TotalMilliseconds > _keepalive_timeout_ms)
                            {
                                _server.WriteTrace("[client {0}] keepalive timeout. Closing connection", _desc);
                                Dispose();
                            }

                            SendMessage(KEEPALIVE, new byte[0]);

                            return false;
                        }

                    }));
                    break;

                case END_KEEPALIVE:
                    // Changing the sequence makes the running timer callback take its early return
                    // on its next tick.
                    _keepalive_seq++;
                    break;

                case KEEPALIVE:
                    // Client keepalives need no reply; receiving their bytes has already refreshed
                    // _last_read_time.
                    break;

                default:
                    _server.WriteWarning("[client {0}] got unknown message type {1}", _desc, message_type);
                    break;
            }
        }

        /// <summary>
        /// Decodes the request text as UTF-8 JSON, registers a context for the rid, and passes both
        /// to the server, which answers later through Respond.
        /// </summary>
        void OnRequestReceived(int rid, byte[] body, int body_len)
        {
            object jsonobj = null;
            string line = null;

            try
            {
                line = Encoding.UTF8.GetString(body, 0, body_len);
                // don't log this here. Do all logging in the server
                _server.WriteTrace("[client {0}] GOT {1}", _desc, line);
                jsonobj = Base.JSON.JsonDecode(line);
            }
            catch (Exception e)
            {
                _server.WriteWarning("================================================================================");
                _server.WriteWarning("Error parsing JSON: " + e);

                // line is still null only if text decoding itself threw, so a dump of the raw
                // bytes is logged in its place.
                if (line == null)
                    line = Utils.ToXxd(body, 0, body_len);

                _server.WriteWarning("================================================================================\n{0}", line);
                _server.WriteWarning("================================================================================");

                OnDisconnected();
                return;
            }

            var cx = new RnetJsonRequestContext(this, rid);
            // The context is tracked before OnRequest is called, so a final Respond issued during
            // that call finds it in the list and removes it.
            _pending_requests.Add(cx);
            _server.OnRequest(cx, jsonobj);
        }

        void OnDisconnected()
        {
            _server.WriteTrace("[client {0}] disconnected", _desc);
            Dispose();
        }

        public void Close()
        {
            Dispose();
        }

        /// <summary>
        /// Only the first call gets past the _isdisposed check under the lock. That call disposes
        /// pending request contexts, closes the socket while ignoring any error, and tells the
        /// server to drop this connection. Later calls and late socket callbacks see _isdisposed
        /// and return.
        /// </summary>
        public void Dispose()
        {
            _keepaliveTimer.DisposeAndCancel();

            lock (L)
            {
                if (_isdisposed)
                    return;

                _isdisposed = true;

                foreach (var cx in _pending_requests)
                    cx.Dispose();

                try
                {
                    _sock.Close();
                }
                catch { }

                _server.OnConnectionDestroyed(this);
            }
        }
    }
}
