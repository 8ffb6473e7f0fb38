/*
 * Runs one server-side WebSocket connection over an HTTP connection's stream once the upgrade is
 * accepted. The constructor computes Sec-WebSocket-Accept, queues the 101 response as the first
 * outgoing frame, and starts two asynchronous loops. BeginRead feeds bytes to a
 * WebsocketFrameReader and dispatches each complete frame by opcode. BeginWrite sends one
 * EncodedFrame at a time, and ev_writedone picks the next one in the order pong, ping, data,
 * close. Both loops and every Complete() call run under the server's shared _lock. After a
 * received message, ping or pong goes to user code, no reading happens until its Complete() is
 * called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime;
using System.Security.Cryptography;
using System.Text;

namespace Zalsabex.Http
{
    public class WebSocketConnection : IDisposable
    {
        /// <summary>
        /// _Dispose ends by disposing this connection, whose stream is the one this class reads and
        /// writes.
        /// </summary>
        internal HttpServer._Connection _HttpConnection;  // WebSocket lives inside an HTTP connection

        internal readonly HttpServer        _server;
        internal readonly Stream            _stream;

        /// <summary>
        /// Read buffer size; BeginRead allocates a new buffer whenever this value no longer matches
        /// the current one.
        /// </summary>
        internal int _buffersize = 4096;
        private  byte[] _readbuf;
        /// <summary>
        /// _readoff and _readcount mark the unconsumed bytes in _readbuf. One socket read can hold
        /// several frames, so BeginRead processes these bytes before reading again.
        /// </summary>
        private  int _readoff;
        private  int _readcount;

        /// <summary>
        /// Caps both the reassembled incoming message, which is closed with 1009 when exceeded, and
        /// each outgoing message, which throws when exceeded.
        /// </summary>
        internal int _max_message_size = int.MaxValue;

        private  long   _bytesin;
        private  long   _bytesout;

        private Action<WebSocketMessage> _cb_read;
        private Action<WebSocketMessage> _cb_write;
        private Action<WebSocketClose>   _cb_close;
        private Action<WebSocketPing>    _cb_ping;
        private Action<WebSocketPing>    _cb_pong;
        /// <summary>
        /// Makes the close callback fire at most once, whether it is triggered by a received close
        /// frame or by _Dispose.
        /// </summary>
        private bool                     _fired_cb_close;

        /// <summary>
        /// Continuation frames carry no type, so the type of a fragmented message's first frame is
        /// kept here.
        /// </summary>
        private WebSocketMessageType     _pendingType;
        private MemoryStream             _pendingStream;
        private WebSocketFrame           _pendingRecFrame;

        /// <summary>
        /// True while a write chain is active. It starts true because the constructor begins by
        /// writing the handshake. Other methods call BeginWrite only when this is false, which
        /// keeps at most one write outstanding.
        /// </summary>
        private bool                 _writequeued = true;
        private WebsocketFrameReader _frameReader;
        private EncodedFrame _pendingSendFrame;     // frame being sent, we make sure we send it all
        /// <summary>
        /// Data frames queue up in order. Ping, pong and close each hold only the latest frame, so
        /// a second ping replaces an unsent first one.
        /// </summary>
        private Queue<EncodedFrame>  _pendingSendMessages;
        private EncodedFrame _pendingSendPing;
        private EncodedFrame _pendingSendPong;
        private EncodedFrame _pendingSendClose;

        /// <summary>
        /// A single message object is handed to the write callback each time; its Complete clears
        /// it for the next use.
        /// </summary>
        private SendWebSocketMessage _pendingSendMessage;

        /// <summary>
        /// _isclosed is set once a close frame is queued and stops new reads and close calls.
        /// _isdisposed is set at teardown and makes late I/O callbacks return at once.
        /// </summary>
        private bool       _isdisposed;
        private bool       _isclosed;

        internal WebSocketConnection(HttpServer._Connection connection, HttpRequest request, 
            Action<WebSocketMessage> cb_read, Action<WebSocketMessage> cb_write, Action<WebSocketClose> cb_close, 
            Action<WebSocketPing> cb_ping, Action<WebSocketPing> cb_pong,
            int max_message_size = int.MaxValue)
        {
            _HttpConnection = connection;

            _cb_read  = cb_read;
            _cb_write = cb_write;
            _cb_ping  = cb_ping;
            _cb_pong  = cb_pong;
            _cb_close = cb_close;
            _max_message_size = max_message_size;

            _server    = connection._server;
            _stream    = connection._stream;

            _pendingStream = new MemoryStream();
            _pendingSendMessages = new Queue<EncodedFrame>();

            // A reader parses exactly one frame; ev_buffer replaces it after each completed frame.
            _frameReader = new WebsocketFrameReader(this);

            // Outgoing messages are split into frames of at most this many payload bytes.
            MaxFrameSize = 4096;

            _pendingSendMessage = new SendWebSocketMessage(this);

            // Create response

            // Compute Sec-WebSocket-Accept
            string GUID = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";
            // The client's key is trimmed, the fixed handshake GUID is appended, and the result is
            // SHA-1 hashed and base64 encoded to form the accept value.
            string s = request.WebSocketSecKey.Trim() + GUID;
            byte[] h = SHA1.HashData(Encoding.UTF8.GetBytes(s));
            string SecWebSocketAccept = Convert.ToBase64String(h);

            const string HttpNewLine = "\r\n";

            string r = "HTTP/1.1 101 Switching Protocols" + HttpNewLine + "Upgrade: websocket" + HttpNewLine + "Connection: Upgrade" + HttpNewLine + "Sec-WebSocket-Accept: " + SecWebSocketAccept + HttpNewLine;

            string proto;

            // Only the first offered subprotocol is echoed: "chat, superchat" gives "chat".
            if (request.Headers.TryGetValue("Sec-WebSocket-Protocol", out proto))
                r += "Sec-WebSocket-Protocol: " + proto.Split(',')[0].Trim() + HttpNewLine;

            // The empty line ends the response headers.
            r += HttpNewLine;

            // the handshake response is sent as the first pending frame
            byte[] rh = Encoding.UTF8.GetBytes(r);
            // The handshake goes through the normal frame path, so once it is written ev_writedone
            // runs and the first write callback follows.
            _pendingSendFrame = new EncodedFrame(rh);

            // BeginWrite etc. loop starting with response writing
            BeginWrite();

            // BeginRead loops for each packet received
            BeginRead();
        }

        /// <summary>
        /// The public close, ping and ping-with-payload calls simply forward to the private
        /// helpers; the close without arguments sends code 1000 unless the connection is already
        /// closed or disposed.
        /// </summary>
        public void WebSocketClose(ushort code, string reason = null) { _Close(code, reason); }
        public void WebSocketClose() { _Close(); }
        public void WebSocketPing(byte[] buffer, int offset, int count) { _Ping(buffer, offset, count); }
        public void WebSocketPing() { _Ping(); }

        /// <summary>
        /// Writes whatever remains of _pendingSendFrame. Callers hold _lock, and the completion
        /// callback takes it again.
        /// </summary>
        private void BeginWrite()
        {
            // A missing or empty frame goes straight to choosing the next piece of work.
            if (_pendingSendFrame == null || _pendingSendFrame.Count == 0)
            {
                // no frames left to send in the current message, look for more work
                ev_writedone();
                return;
            }

            int writecount;

            try
            {                                                
                // The size is captured before the call, so the completion callback advances the
                // frame by the amount that was requested.
                writecount = _pendingSendFrame.Count;

                _stream.BeginWrite(_pendingSendFrame.Buffer, _pendingSendFrame.Offset, _pendingSendFrame.Count, (ar) =>
                {
                    lock (_server._lock)
                    {
                        // Once the connection is disposed, completions are ignored, so teardown
                        // neither disposes twice nor reports errors.
                        if (_isdisposed) // don't report exceptions during close
                            return;

                        try
                        {
                            _stream.EndWrite(ar);
                            _bytesout += writecount;

                            // If bytes remain after advancing, another write is issued for the
                            // rest; when none remain, the frame is dropped and the next one is
                            // chosen.
                            _pendingSendFrame.Offset += writecount;
                            _pendingSendFrame.Count  -= writecount;

                            if (_pendingSendFrame.Count > 0)
                                BeginWrite();
                            else
                            {
                                _pendingSendFrame = null; // send complete

                                // look for more work
                                ev_writedone();
                            }

                        }
                        catch (IOException)
                        {
                            // safe to ignore and let dispose happen
                            Dispose();
                        }
                        catch (System.Net.Sockets.SocketException)
                        {
                            // safe to ignore and let dispose happen
                            Dispose();
                        }
                        catch (ObjectDisposedException)
                        {
                            // safe to ignore and let dispose happen
                            Dispose();
                        }
                        catch (Exception exn)
                        {
                            // Only exceptions outside the I/O, socket and disposed types are
                            // reported to the server; every failure ends in Dispose.
                            _server.ev_error("Error writing connection", exn);
                            Dispose();
                        }
                    }
                }, null);
            }
            catch (IOException)
            {
                // safe to ignore and let dispose happen
                Dispose();
            }
            catch (System.Net.Sockets.SocketException)
            {
                // safe to ignore and let dispose happen
                Dispose();
            }
            catch (ObjectDisposedException)
            {
                // safe to ignore and let dispose happen
                Dispose();
            }
            catch (Exception exn)
            {
                _server.ev_error("Error writing connection", exn);
                Dispose();
            }
        }

        /// <summary>
        /// Priority is pong, then ping, then queued data frames, then close, so a close frame
        /// always follows the data queued before it. After the close frame is written and _isclosed
        /// is set, the connection is disposed. With nothing to send, the chain goes idle and the
        /// write callback is asked for another message.
        /// </summary>
        void ev_writedone()
        {
            // try to send remaining data
            if (_pendingSendPong != null)
            {
                _pendingSendFrame = _pendingSendPong;
                _pendingSendPong = null;
                _writequeued = true;
                BeginWrite();
                return;
            }

            if (_pendingSendPing != null)
            {
                _pendingSendFrame = _pendingSendPing;
                _pendingSendPing = null;
                _writequeued = true;
                BeginWrite();
                return;
            }

            if (_pendingSendMessages.Count > 0)
            {
                _pendingSendFrame = _pendingSendMessages.Dequeue();
                _writequeued = true;
                BeginWrite();
                return;
            }

            if (_pendingSendClose != null)
            {
                _pendingSendFrame = _pendingSendClose;
                _pendingSendClose = null;
                _writequeued = true;
                BeginWrite();
                return;
            }

            // send all pending data, do connection cleanup
            if (_isclosed)
            {
                _Dispose();
                return;
            }

            // The chain is idle now; the next _Ping, _Pong, _Close or send Complete restarts it.
            _writequeued = false;

            // request more websocket frames
            _server._DispatchCallback(() => _cb_write(_pendingSendMessage));
        }

        /// <summary>
        /// Starts one socket read, or reuses bytes that are already buffered. It runs under _lock
        /// and does nothing once the connection is closed or disposed.
        /// </summary>
        private void BeginRead()
        {
            lock (_server._lock)
            {
                if (_isdisposed || _isclosed) // don't launch reads after dispose or close
                    return;

                // Bytes left over from the previous read may already hold the next frame.
                if (_readcount > 0)
                {
                    // process buffered data before firing off another read
                    ev_buffer();
                    return;
                }

                try
                {
                    // create new buffer     
                    if (_readbuf == null || _readbuf.Length != _buffersize)
                        _readbuf = new byte[_buffersize];

                    _stream.BeginRead(_readbuf, 0, _buffersize, (ar) =>
                    {
                        lock (_server._lock)
                        {
                            if (_isdisposed || _isclosed) // don't report exceptions during close
                                return;
                            try
                            {
                                _readoff = 0;
                                // A new read fills the buffer from index 0, so the offset resets.
                                _readcount = _stream.EndRead(ar);

                                _bytesin += _readcount;

                                // A read of zero bytes means the peer closed the stream.
                                if (_readcount == 0)   // EOF
                                    Dispose();
                                else
                                    ev_buffer();
                            }
                            catch (IOException)
                            {
                                // safe to ignore and let dispose happen
                                Dispose();
                            }
                            catch (System.Net.Sockets.SocketException)
                            {
                                // safe to ignore and let dispose happen
                                Dispose();
                            }
                            catch (ObjectDisposedException)
                            {
                                // safe to ignore and let dispose happen
                                Dispose();
                            }
                            catch (Exception exn)
                            {
                                _server.ev_error("Error reading connection", exn);
                                Dispose();
                            }
                        }

                    }, null);
                }
                catch (IOException)
                {
                    // safe to ignore and let dispose happen
                    Dispose();
                }
                catch (System.Net.Sockets.SocketException)
                {
                    // safe to ignore and let dispose happen
                    Dispose();
                }
                catch (ObjectDisposedException)
                {
                    // safe to ignore and let dispose happen
                    Dispose();
                }
                catch (Exception exn)
                {
                    _server.ev_error("Error reading from connection", exn);
                    Dispose();
                }
            }
        }

        /// <summary>
        /// HandleData consumes only the bytes the current frame needs and returns that count; the
        /// rest stays buffered for the next frame.
        /// </summary>
        private void ev_buffer()
        {            
            // process the buffered read
            int read = _frameReader.HandleData(_readbuf, _readoff, _readcount);

            _readoff  += read;
            _readcount -= read;

            // On a complete frame, a fresh reader takes over. Each handler either reads on at once
            // (fragments) or waits for a Complete() call (whole messages, pings, pongs).
            if (_frameReader.FrameReady)
            {
                _pendingRecFrame  = _frameReader._frame;
                _frameReader = new WebsocketFrameReader(this);
                     
                switch (_pendingRecFrame.opcode)
                {
                    case Opcode.Binary:
                        ev_binary();
                        break;

                    case Opcode.Text:
                        ev_text();
                        break;

                    case Opcode.Continuation:
                        ev_continuation();
                        break;

                    case Opcode.Ping:
                        ev_ping();
                        break;

                    case Opcode.Pong:
                        ev_pong();
                        break;

                    case Opcode.Close:
                        ev_close();
                        break;
                        
                    default:
                        throw new InvalidOperationException();
                }
            }
            else
                // frame not complete yet, issue another read
                BeginRead();
        }

        void ev_binary()
        {
            // The limit applies to what is already buffered plus this frame. With 60 KB buffered,
            // an 8 KB frame and a 64 KB limit, the connection is closed with 1009 and the frame is
            // dropped.
            if (_pendingStream.Length + _pendingRecFrame.payloadLen > _max_message_size)
            {
                _Close((ushort)1009, "maximum message length is " + _max_message_size); // message too big
                return;
            }

            _pendingStream.Write(_pendingRecFrame.payloadData, 0, Math.Min(_pendingRecFrame.payloadLen, _pendingRecFrame.payloadData.Length));

            if (_pendingRecFrame.isLastFrame)
            {
                // The finished message is copied out and the buffer reset; reading pauses until
                // msg.Complete() is called.
                var msg = new RecWebSocketMessage(this);
                msg.Buffer = _pendingStream.ToArray();
                msg.Offset = 0;
                msg.Count  = (int) _pendingStream.Length;
                _pendingStream = new MemoryStream();

                _server._DispatchCallback(() => _cb_read(msg));
            }
            else
            {
                // Records the type for the continuation frames that follow and goes straight on to
                // read the next frame.
                _pendingType = WebSocketMessageType.Binary;
                // can't dispatch until message is complete
                BeginRead();
            }
        }

        void ev_text()
        {
            if (_pendingStream.Length + _pendingRecFrame.payloadLen > _max_message_size)
            {
                _Close((ushort)1009, "maximum message length is " + _max_message_size); // message too big
                return;
            }

            _pendingStream.Write(_pendingRecFrame.payloadData, 0, _pendingRecFrame.payloadLen);

            if (_pendingRecFrame.isLastFrame)
            {
                var msg = new RecWebSocketMessage(this);
                msg.Text = Encoding.UTF8.GetString(_pendingStream.ToArray());
                _pendingStream = new MemoryStream();

                _server._DispatchCallback(() => _cb_read(msg));
            }
            else
            { 
                _pendingType = WebSocketMessageType.Text;
                // can't dispatch until message is complete
                BeginRead();
            }
        }

        /// <summary>
        /// A continuation is appended through the handler for the message's original type, which
        /// also finishes it on the final frame.
        /// </summary>
        void ev_continuation()
        {
            if (_pendingType == WebSocketMessageType.Binary)
                ev_binary();
            else
                ev_text();
        }

        /// <summary>
        /// The ping payload is passed on. Without a callback, Complete runs at once, which queues
        /// the pong and resumes reading.
        /// </summary>
        void ev_ping()
        {
            var msg = new _WebSocketPing(this);
            msg.Buffer = _pendingRecFrame.payloadData;
            msg.Offset = 0;
            // The frame's payload array replaces the 128-byte buffer created in the constructor.
            msg.Count  = _pendingRecFrame.payloadLen;

            if (_cb_ping != null)
               _server._DispatchCallback(() => _cb_ping(msg));
            else 
                msg.Complete(); // flip back into websocket to send pong
        }

        /// <summary>
        /// Handled like a ping, except that Complete only resumes reading and sends nothing.
        /// </summary>
        void ev_pong()
        {
            var msg = new _WebSocketPong(this);
            msg.Buffer = _pendingRecFrame.payloadData;
            msg.Offset = 0;
            msg.Count = _pendingRecFrame.payloadLen;

            if (_cb_pong != null)
                _server._DispatchCallback(() => _cb_pong(msg));
            else
                msg.Complete();
        }

        /// <summary>
        /// With a close callback, the user's Complete sends the reply. Without one, the reply is
        /// sent at once, echoing the peer's code and reason. Reading does not resume in either
        /// case.
        /// </summary>
        void ev_close()
        {
            // decode close code and reason

            if (_cb_close != null)
            {
                // callback happens upon Complete() or in _dispatch after close is sent
                if (!_fired_cb_close)
                {
                    // Callback happens once
                    _fired_cb_close = true;

                    var msg = new _WebSocketClose(this);

                    // The payload is a 2-byte big-endian code followed by a UTF-8 reason: bytes 03
                    // E8 then "bye" decode to 1000 and "bye".
                    if (_pendingRecFrame.payloadLen != 0)
                    {
                        msg.Code = NetworkByteOrder.DecodeUShort(_pendingRecFrame.payloadData, 0);
                        msg.Reason = Encoding.UTF8.GetString(_pendingRecFrame.payloadData, 2, _pendingRecFrame.payloadLen - 2);
                    }

                    _server._DispatchCallback(() => _cb_close(msg));
                }
            }
            else
            {
                ushort? code = null;
                string reason = null;

                if (_pendingRecFrame.payloadLen >= 2)
                {
                    code = NetworkByteOrder.DecodeUShort(_pendingRecFrame.payloadData, 0);
                    reason = Encoding.UTF8.GetString(_pendingRecFrame.payloadData, 2, _pendingRecFrame.payloadLen - 2);
                }

                // An empty payload gives a null code, which _Close sends as a close frame with no
                // payload.
                _Close(code, reason);
            }
        }

        /// <summary>
        /// Turns one outgoing message into wire frames. Text becomes UTF-8 bytes, the size is
        /// checked, and the bytes are cut into MaxFrameSize chunks. The first chunk carries the
        /// message opcode, the rest carry Continuation, and only the last sets FIN. With
        /// MaxFrameSize 4096, 10000 bytes give frames of 4096, 4096 and 1808. An empty message
        /// still yields one empty final frame, because the do-while loop runs once.
        /// </summary>
        void EnqueueFrames(Queue<EncodedFrame> queue, SendWebSocketMessage message)
        {
            WebSocketFrame frame;
            Opcode         opcode;

            if (message.Type == WebSocketMessageType.Text)
            {
                opcode  = Opcode.Text;
                if (Encoding.UTF8.GetByteCount(message.Text) > _max_message_size)
                    throw new InvalidOperationException(string.Format("messages must be less than {0} bytes long", _max_message_size));

                message.Buffer = Encoding.UTF8.GetBytes(message.Text);
                message.Offset = 0;
                message.Count  = message.Buffer.Length;
                message.Text   = null;
            }
            else
            {
                opcode = Opcode.Binary;
                if (message.Count > _max_message_size)
                    throw new InvalidOperationException(string.Format("messages must be less than {0} bytes long", _max_message_size));
            }

            do
            {
                frame = new WebSocketFrame();
                frame.opcode     = opcode;
                frame.isMasked   = false;

                frame.maskingKey = new byte[4];
                new Random().NextBytes(frame.maskingKey);

                frame.payloadLen = Math.Min(this.MaxFrameSize, message.Count);
                frame.payloadData = new byte[frame.payloadLen];

                if (frame.payloadLen > 0)
                    Buffer.BlockCopy(message.Buffer, message.Offset, frame.payloadData, 0, frame.payloadLen);

                // The message's Offset and Count are consumed as frames are cut, so the loop ends
                // when Count reaches 0.
                message.Offset += frame.payloadLen;
                message.Count  -= frame.payloadLen;

                frame.isLastFrame = (message.Count == 0);

                queue.Enqueue(EncodeFrame(frame));

                opcode = Opcode.Continuation;
            }
            while (message.Count > 0);
        }

        /// <summary>
        /// Byte 0 holds the FIN bit 0x80 plus the opcode. Byte 1 holds the mask bit and the length:
        /// values up to 125 are stored inline, 126 is followed by a 2-byte big-endian length, and
        /// 127 by an 8-byte one.
        /// </summary>
        static EncodedFrame EncodeFrame(WebSocketFrame frame)
        {
            int offset = 2;

            byte b0;

            b0 = (frame.isLastFrame) ? (byte)0x80 : (byte)0;

            switch (frame.opcode)
            {
                case Opcode.Continuation: // 0
                    b0 += 0;
                    break;

                case Opcode.Text: // 1
                    b0 += 1;
                    break;

                case Opcode.Binary: // 2
                    b0 += 2;
                    break;

                case Opcode.Close: // 8
                    b0 += 8;
                    break;

                case Opcode.Ping: // 9
                    b0 += 9;
                    break;

                case Opcode.Pong: // 10
                    b0 += 10;
                    break;
            }

            byte b1 = 0;

            b1 |= (frame.isMasked) ? (byte)0x80 : (byte)0;

            // For payloadLen 300, b1 becomes 126, the header is 4 bytes, the encoded total is 304,
            // and bytes 2-3 hold 300 big-endian.
            if (frame.payloadLen <= 125)
                b1 += (byte)frame.payloadLen;
            else if (frame.payloadLen <= 65535)
            {
                offset += 2;
                b1 += 126;
            }
            else
            {
                offset += 8;
                b1 += 127;
            }

            if (frame.isMasked)
                offset += 4;

            int encodedLen = frame.payloadLen + offset;

            byte[] encodedBytes = new byte[encodedLen];

            int start = 0;
            int pos   = 0;

            encodedBytes[pos++] = b0;
            encodedBytes[pos++] = b1;

            if (frame.payloadLen > 125)
            {
                if (frame.payloadLen <= 65535)
                {
                    NetworkByteOrder.EncodeUShort((ushort)frame.payloadLen, encodedBytes, pos);
                    pos += 2;
                }
                else
                {
                    NetworkByteOrder.EncodeULong((ulong)frame.payloadLen, encodedBytes, pos);
                    pos += 8;
                }
            }

            if (frame.isMasked)
            {
                int i = 0;

                Buffer.BlockCopy(frame.maskingKey, 0, encodedBytes, pos, 4);
                pos += 4;

                // Masked payload bytes are XORed with the key, cycling through its four bytes.
                for (; i < frame.payloadLen; i++)
                    encodedBytes[pos + i] = (byte)(frame.payloadData[i] ^ frame.maskingKey[i % 4]);
            }
            else if (frame.payloadLen > 0)
                Buffer.BlockCopy(frame.payloadData, 0, encodedBytes, pos, frame.payloadLen);

            start = 0;

            return new EncodedFrame(encodedBytes, start, encodedLen);
        }

        private void _Ping()
        {
            _Ping(Array.Empty<byte>(), 0, 0);
        }

        /// <summary>
        /// The caller's bytes are copied, so the caller may reuse its buffer. The frame replaces
        /// any ping that has not been sent yet.
        /// </summary>
        private void _Ping(byte[] buffer, int offset, int count)
        {
            lock (_server._lock)
            {
                var ping = new byte[count];
                Buffer.BlockCopy(buffer, offset, ping, 0, count);

                var frame = new WebSocketFrame()
                {
                    opcode = Opcode.Ping,
                    isMasked = false,
                    payloadLen = count,
                    payloadData = ping,
                    isLastFrame = true, // ping is not fragmented
                };

                _pendingSendPing = EncodeFrame(frame);

                // An active write chain picks the ping up in ev_writedone; only an idle chain has
                // to be restarted here.
                if (!_writequeued)
                {
                    _writequeued = true;
                    BeginWrite();
                }
            }
        }

        /// <summary>
        /// Echoes the first Count bytes of ping.Buffer as the pong payload. It is called from
        /// _WebSocketPing.Complete while _lock is held.
        /// </summary>
        private void _Pong(WebSocketPing ping)
        {
            var frame = new WebSocketFrame()
            {
                opcode = Opcode.Pong,
                isMasked = false,
                payloadLen = ping.Count,
                payloadData = ping.Buffer,
                isLastFrame = true, // ping is not fragmented
            };

            _pendingSendPong = EncodeFrame(frame);

            if (!_writequeued)
            {
                _writequeued = true;
                BeginWrite();
            }
        }

        private void _Close()
        {
            if (_isdisposed || _isclosed)
                return;

            _Close((ushort)1000, null); // normal closure
        }

        /// <summary>
        /// Only the first call has any effect; it sets _isclosed, so reads stop launching. A null
        /// code sends an empty payload, and the frame is written after all data already queued.
        /// </summary>
        private void _Close(ushort? code, string reason = null)
        {
            lock (_server._lock)
            {
                if (_isdisposed || _isclosed)
                    return;

                _isclosed = true;

                if (reason == null) reason = string.Empty;

                var rb = Encoding.UTF8.GetBytes(reason);

                var frame = new WebSocketFrame();
                frame.isLastFrame = true;
                frame.opcode = Opcode.Close;

                if (code != null)
                {
                    frame.isMasked = false;
                    frame.payloadLen = 2 + rb.Length;
                    frame.payloadData = new byte[frame.payloadLen];

                    // The code goes first as 2 big-endian bytes, then the reason: 1009 with "too
                    // big" gives a 9-byte payload.
                    NetworkByteOrder.EncodeUShort((ushort)code, frame.payloadData, 0);
                    Buffer.BlockCopy(rb, 0, frame.payloadData, 2, rb.Length);
                }
                else
                {
                    frame.payloadLen = 0;
                }

                _pendingSendClose = EncodeFrame(frame);

                if (!_writequeued)
                {
                    _writequeued = true;
                    BeginWrite();
                }
            }
        }

        public int MaxFrameSize { get; set; }
        /// <summary>
        /// A received message; its Complete clears the content and resumes reading, which allows
        /// the next message to be dispatched.
        /// </summary>
        internal class RecWebSocketMessage : WebSocketMessage
        {
            private readonly WebSocketConnection _connection;

            internal RecWebSocketMessage(WebSocketConnection connection)
            {
                _connection = connection;
                Buffer = null;
                Text = null;
                Offset = 0;
                Count = 0;
            }

            public override void Complete()
            {
                lock (_connection._server._lock)
                {
                    Buffer = null;
                    Text = null;
                    Offset = 0;
                    Count = 0;

                    _connection.BeginRead();
                }
            }
        }

        /// <summary>
        /// The write callback fills Text, or Buffer/Offset/Count, and then calls Complete. An
        /// oversized message throws from EnqueueFrames before the fields are cleared. Setting both
        /// Text and Buffer throws from Type.
        /// </summary>
        internal class SendWebSocketMessage : WebSocketMessage
        {
            private readonly WebSocketConnection _connection;

            internal SendWebSocketMessage(WebSocketConnection connection)
            {
                _connection = connection;
                Buffer = null;
                Text = null;
                Offset = 0;
                Count = 0;
            }

            public override void Complete()
            {
                lock (_connection._server._lock)
                {
                    _connection.EnqueueFrames(_connection._pendingSendMessages, this);

                    Buffer = null;
                    Text = null;
                    Offset = 0;
                    Count = 0;

                    if (!_connection._writequeued)
                    {
                        _connection._writequeued = true;
                        _connection.BeginWrite();
                    }
                }
            }
        }

        /// <summary>
        /// Complete queues a pong carrying this object's Buffer and Count, then resumes reading.
        /// </summary>
        internal class _WebSocketPing : WebSocketPing
        {
            private readonly WebSocketConnection _connection;

            internal _WebSocketPing(WebSocketConnection connection)
            {
                _connection = connection;
                Buffer = new byte[128];
                Offset = 0;
                Count = 0;
            }

            public override void Complete()
            {
                lock (_connection._server._lock)
                {
                    _connection._Pong(this);
                    Offset = 0;
                    Count = 0;

                    _connection.BeginRead();
                }
            }
        }

        /// <summary>
        /// Shares the ping shape; Complete only resumes reading.
        /// </summary>
        internal class _WebSocketPong : WebSocketPing
        {
            private readonly WebSocketConnection _connection;

            internal _WebSocketPong(WebSocketConnection connection)
            {
                _connection = connection;
                Buffer = new byte[128];
                Offset = 0;
                Count = 0;
            }

            public override void Complete()
            {
                lock (_connection._server._lock)
                {
                    Offset = 0;
                    Count = 0;

                    _connection.BeginRead();
                }
            }
        }

        /// <summary>
        /// Complete sends a close frame with this Code and Reason; it does nothing if a close was
        /// already sent or the connection disposed.
        /// </summary>
        internal class _WebSocketClose : WebSocketClose
        {
            private readonly WebSocketConnection _connection;

            internal _WebSocketClose(WebSocketConnection connection)
            {
                _connection = connection;
                Reason = null;
                Code = null;
            }

            public override void Complete()
            {
                lock (_connection._server._lock)
                {
                    _connection._Close(Code, Reason);
                }
            }
        }


        // do the cleanup that goes with _isdisposed = true
        public void _Dispose()
        {
            lock (_server._lock)
            {
                if (_isdisposed)
                    return;

                // If no close callback has fired yet, one fires here with a null Code and Reason,
                // so the user sees exactly one close.
                if (!_fired_cb_close && _cb_close != null)
                {
                    _fired_cb_close = true;

                    var msg = new _WebSocketClose(this);

                    _server._DispatchCallback(() => _cb_close(msg));
                }

                // Setting both flags makes late I/O callbacks return early and makes _Close do
                // nothing.
                _isdisposed = true;
                _isclosed   = true;

                _HttpConnection.Dispose();
            }
        }

        /// <summary>
        /// A repeated call returns at the _isdisposed check.
        /// </summary>
        public void Dispose() { _Dispose(); }
    }

    /// <summary>
    /// Type is derived from which content is set: Text means Text, Buffer means Binary, neither
    /// means Empty, and both throws.
    /// </summary>
    public abstract class WebSocketMessage
    {
        public abstract void Complete();

        public WebSocketMessageType Type
        {
            get
            {
                if (Text != null && Buffer != null)
                    throw new InvalidOperationException("Text + Binary can't be set on the same WebSocketMessage");

                if (Text != null)
                    return WebSocketMessageType.Text;
                else if (Buffer != null)
                    return WebSocketMessageType.Binary;
                else
                    return WebSocketMessageType.Empty;

            }
        }

        public string Text   { get; set; }

        public byte[] Buffer { get; set; }
        public int Offset { get; set; }
        public int Count { get; set; }
    }

    public abstract class WebSocketClose
    {
        public abstract void Complete();

        public string Reason { get; set; }
        /// <summary>
        /// Null when the close frame had no payload or the close came from teardown.
        /// </summary>
        public ushort? Code { get; set; }
    }

    /// <summary>
    /// Shared by ping and pong: Buffer's first Count bytes are the payload.
    /// </summary>
    public abstract class WebSocketPing
    {
        public abstract void Complete();

        public byte[] Buffer { get; set; }
        public int Offset { get; set; }
        public int Count { get; set; }
    }
}
