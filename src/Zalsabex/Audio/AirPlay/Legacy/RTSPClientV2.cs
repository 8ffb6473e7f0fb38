/*
 * Sends RTSP/1.0 requests over one TCP connection and parses the replies, optionally wrapping both
 * directions in ChaCha20-Poly1305 framing. Connect, Request and Dispose queue their work on a
 * private synchronization context and post results back to the caller's CallingThread context
 * through the supplied callback. Request serializes the request line, headers, a CSeq and a
 * Content-Length, encrypts the whole message once InitEncryption has created an EncryptionContext,
 * writes it, then reads until _tryparse assembles a complete response. _tryparse keeps undecrypted
 * and unparsed bytes in two growable buffers across calls, so bytes past the end of one response
 * are kept for the next. EncryptionContext derives a key for each direction with HKDF and numbers
 * frames with separate send and receive counters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using Base;
using NaCl.Core;
using ChaCha20Poly1305 = NaCl.Core.ChaCha20Poly1305;

namespace Zalsabex.Audio.AirPlay.Legacy
{
    /// <summary>
    /// The socket failure paths in Request call Disconnect, which raises Disconnected at most once
    /// until the next Connect clears the flag.
    /// </summary>
    class RTSPClientV2 : IRTSPClient
    {
        /// <summary>
        /// Sequence number for the CSeq header. It starts at 1 and is incremented for every request
        /// that reaches header building, including one whose write later fails.
        /// </summary>
        private int _cseq = 1;
        private IPEndPoint _endpoint;
        private bool _isdisposed = false;
        /// <summary>
        /// Set by Disconnect so that Disconnected fires once per connection. Connect clears it.
        /// </summary>
        private bool _disconnected = false;
        public event Action Disconnected;
        private System.Net.Sockets.TcpClient _tcp = new System.Net.Sockets.TcpClient();
        private System.Net.Sockets.NetworkStream _netstream;
        private EncryptionContext _enc_ctx;
        /// <summary>
        /// Worker context on which Connect, Request and Dispose run their socket work. It is
        /// started in the constructor and stopped by Dispose.
        /// </summary>
        private Eldelin.ThreadPoolSynchronizationContext _cx = new Eldelin.ThreadPoolSynchronizationContext();
        /// <summary>
        /// Received ciphertext not yet decrypted. A trailing partial frame waits here until the
        /// rest of it arrives, and _ctextcount is how many leading bytes are valid.
        /// </summary>
        private int _ctextcount;
        private byte[] _ctextbuf = new byte[32768];
        /// <summary>
        /// Plaintext bytes not yet turned into a response, including any that follow a completed
        /// response.
        /// </summary>
        private int _parsecount;
        private byte[] _parsebuf = new byte[32768];

        public RTSPClientV2(IPEndPoint endpoint)
        {
            _endpoint = endpoint;
            // Must be started before anything is posted to it.
            _cx.Start();
        }

        public void Dispose()
        {
            // The _isdisposed check makes repeated calls harmless. Each close sits in its own try,
            // so one failing (for example a stream that was never created) does not skip the rest,
            // and stopping _cx comes last.
            _cx.Post(() =>
            {
                if (_isdisposed)
                    return;
                _isdisposed = true;
                try { _tcp.Close(); } catch { };
                try { _netstream.Close(); } catch { };
                if (_enc_ctx != null)
                    _enc_ctx.Dispose();
                _cx.Stop();
            });
        }

        public void Disconnect()
        {
            // Only the first call after a Connect raises the event.
            if (_disconnected)
                return;
            _disconnected = true;
            if (Disconnected != null)
                Disconnected();
        }

        /// <summary>
        /// Returns null rather than throwing when the socket is missing, disposed or raises a
        /// socket error.
        /// </summary>
        public IPEndPoint LocalEndPoint
        {
            get
            {
                try
                {
                    var socket = _tcp.Client;
                    return socket == null ? null : (IPEndPoint)socket.LocalEndPoint;
                }
                catch (ObjectDisposedException)
                {
                    return null;
                }
                catch (SocketException)
                {
                    return null;
                }
            }
        }

        public bool PeerClosed
        {
            get
            {
                try
                {
                    var socket = _tcp.Client;
                    // A socket that polls readable yet has no bytes available has seen the peer
                    // close its side. A missing or disposed socket also counts as closed.
                    return socket == null || (socket.Poll(0, SelectMode.SelectRead) && socket.Available == 0);
                }
                catch (ObjectDisposedException)
                {
                    return true;
                }
                catch (SocketException)
                {
                    return true;
                }
            }
        }

        public void Connect(ResultCallback cb_result)
        {
            // Captured before queuing so the callback runs on the caller's context, not on _cx.
            var cx = CallingThread.Current;
            _cx.Post(() =>
            {
                _disconnected = false;
                // An existing stream means the connection is already up, so no new connect is
                // attempted and success is reported at once.
                if (_netstream != null)
                {
                    cb_result(Status.Success);
                    return;
                }
                try
                {
                    _tcp.Connect(_endpoint);
                    // Send and receive timeouts come from the configuration key and default to 10
                    // 000 ms. A read that times out surfaces in Request as an IOException.
                    _tcp.ReceiveTimeout = _tcp.SendTimeout = Zalsabex.BitsManagement.Bits.Get("zalsabex.broker.transport.airplay_rtsp_socket_timeout_ms").GetInt(10 * 1000);
                    _netstream = _tcp.GetStream();
                    cx.Post(() => cb_result(Status.Success));
                }
                catch (SocketException err)
                {
                    Log.WriteWarning("[airplay/rtsp] SocketException while connecting to RTSP server: " + err.Message);
                    cx.Post(() => cb_result(Status.NetworkError));
                }
                catch (IOException err)
                {
                    Log.WriteWarning("[airplay/rtsp] IOException while connecting to RTSP server: " + err.Message);
                    cx.Post(() => cb_result(Status.NetworkError));
                }
                catch (ObjectDisposedException err)
                {
                    // A disposed client is reported as NetworkTimeout, other failures as
                    // NetworkError or UnexpectedError. Each status is posted to the caller's
                    // context.
                    Log.WriteWarning("[airplay/rtsp] ObjectDisposedException while connecting to RTSP server: " + err.Message);
                    cx.Post(() => cb_result(Status.NetworkTimeout));
                }
                catch (Exception err)
                {
                    Log.WriteWarning("[airplay/rtsp] Exception while connecting to RTSP server: " + err);
                    cx.Post(() => cb_result(Status.UnexpectedError));
                }
            });
        }

        public void Request(RTSPRequest request, ResultCallback<RTSPResponse> cb_result)
        {
            var cx = CallingThread.Current;
            _cx.Post(() =>
            {
                // Recorded before sending so the failure log shows whether this request went out
                // encrypted.
                var was_encrypted = _enc_ctx != null;
                var total_read = 0;
                // Logs the exception kind together with the request line, the encryption state and
                // how many response bytes arrived before the failure.
                void fail(string kind, object detail)
                {
                    Log.WriteWarning("[airplay/rtsp] {0} in RTSP request ({1} {2}, encrypted={3}, {4} response bytes received): {5}", kind, request.Method, request.Path, was_encrypted, total_read, detail);
                }

                try
                {
                    // A request made before a successful Connect fails with a NotConnected status
                    // and does not touch the socket.
                    if (_netstream == null)
                    {
                        cx.Post(() => cb_result(new Status("NotConnected")));
                        return;
                    }
                    var sb = new StringBuilder();
                    sb.Append(request.Method + " " + request.Path + " RTSP/1.0\r\n");
                    foreach (var header in request.Headers)
                        sb.Append(header.Key + ": " + header.Value + "\r\n");
                    // CSeq comes from the instance counter and is added after the caller's
                    // headers.
                    sb.Append("CSeq: " + (_cseq++) + "\r\n");
                    byte[] data = null;
                    // Binary Data takes precedence over StringData. Content-Length is sent only
                    // when there is a body, and it counts bytes (UTF-8 for string bodies), not
                    // characters.
                    if (request.Data != null)
                        data = request.Data;
                    else if (request.StringData != null)
                        data = Encoding.UTF8.GetBytes(request.StringData);
                    if (data != null)
                        sb.Append("Content-Length: " + data.Length + "\r\n");
                    // The blank line ends the header block.
                    sb.Append("\r\n");

                    // Quiet suppresses all trace logging for this request and its response.
                    if (!request.Quiet)
                    {
                        if (request.Data != null)
                            Log.WriteTrace("[airplay/rtsp] REQUEST {0}\n    {1}\n{2}", _endpoint, sb.ToString().Replace("\r\n", "\n    "), Eldelin.Utils.ToXxd(request.Data, 0, request.Data.Length));
                        else if (request.StringData != null)
                            Log.WriteTrace("[airplay/rtsp] REQUEST {0}\n    {1}\n{2}", _endpoint, sb.ToString().Replace("\r\n", "\n    "), request.StringData);
                        else
                            Log.WriteTrace("[airplay/rtsp] REQUEST {0}\n    {1}", _endpoint, sb.ToString().Replace("\r\n", "\n    "));
                    }

                    var header_data = Encoding.UTF8.GetBytes(sb.ToString());
                    // Header and body are joined into one buffer so that encryption covers the
                    // whole message as one sequence of frames.
                    var everything = new byte[header_data.Length + (data != null ? data.Length : 0)];
                    Buffer.BlockCopy(header_data, 0, everything, 0, header_data.Length);
                    if (data != null)
                        Buffer.BlockCopy(data, 0, everything, header_data.Length, data.Length);

                    if (_enc_ctx != null)
                    {
                        var plaintext_length = everything.Length;
                        // The length grows by 18 bytes for each frame of up to 1024 bytes (see
                        // EncryptionContext.Encrypt).
                        everything = _enc_ctx.Encrypt(everything);
                        if (!request.Quiet)
                        {
                            Log.WriteTrace("[airplay/rtsp] ENCRYPTED REQUEST {0} {1}: {2} plaintext -> {3} encrypted bytes", request.Method, request.Path, plaintext_length, everything.Length);
                        }
                    }

                    _netstream.Write(everything, 0, everything.Length);
                    _netstream.Flush();

                    // Each read is handed to _tryparse, which keeps its own buffers, so a response
                    // split across several reads is assembled over the iterations.
                    var readbuf = new byte[32768];
                    RTSPResponse response;
                    int count;
                    do
                    {
                        count = _netstream.Read(readbuf, 0, readbuf.Length);
                        total_read += count;
                        // Zero bytes means the peer closed the connection before a full response
                        // arrived.
                        if (count == 0)
                            throw new Exception("short read");
                    } while (!_tryparse(readbuf, 0, count, out response));

                    if (!request.Quiet)
                    {
                        Log.WriteTrace("[airplay/rtsp] RESPONSE Status={0} {1}", response.Status, response.StatusText);
                        Log.WriteTrace("[airplay/rtsp] Headers:\n    {0}\n", string.Join("\n    ", response.Headers.Select(x => x.Key + ": " + x.Value)));
                        try
                        {
                            string response_content_type;
                            // Octet-stream bodies are logged as a hex dump. Anything else is
                            // logged as text, with a fallback to a hex dump if reading StringData
                            // throws.
                            if (response.Headers.TryGetValue("Content-Type", out response_content_type) && response_content_type == "application/octet-stream")
                                Log.WriteTrace("[airplay/rtsp] Data:\n{0}", Eldelin.Utils.ToXxd(response.Data, 0, response.Data.Length));
                            else
                            {
                                var stringdata = response.StringData;
                                if (stringdata != null && stringdata.Length > 0)
                                    Log.WriteTrace("[airplay/rtsp] Data:\n{0}", stringdata);
                            }
                        }
                        catch
                        {
                            if (response.Data != null && response.Data.Length > 0)
                                Log.WriteTrace("[airplay/rtsp] Data:\n{0}", Eldelin.Utils.ToXxd(response.Data, 0, response.Data.Length));
                        }
                    }
                    // Attaches the socket's local address to the response for callers.
                    response.LocalEndPoint = LocalEndPoint;
                    cx.Post(() => cb_result(response));
                }
                catch (SocketException err)
                {
                    // Every failure raises Disconnected before it is logged and reported, and maps
                    // to the same statuses as Connect.
                    Disconnect();
                    fail("SocketException", err.Message);
                    cx.Post(() => cb_result(Status.NetworkError));
                }
                catch (IOException err)
                {
                    Disconnect();
                    fail("IOException", err.Message);
                    cx.Post(() => cb_result(Status.NetworkError));
                }
                catch (ObjectDisposedException err)
                {
                    Disconnect();
                    fail("ObjectDisposedException", err.Message);
                    cx.Post(() => cb_result(Status.NetworkTimeout));
                }
                catch (Exception err)
                {
                    Disconnect();
                    fail("Exception", err);
                    cx.Post(() => cb_result(Status.UnexpectedError));
                }
            });
        }

        public Result ChangeEndpoint(IPEndPoint new_endpoint)
        {
            // The endpoint can be changed only while the TCP client is not connected. This runs on
            // the caller's thread, not on _cx.
            if (_tcp.Connected)
                return new Status("AlreadyConnected");
            _endpoint = new_endpoint;
            return Status.Success;
        }

        /// <summary>
        /// Separators for splitting the header block into lines and the status line into fields.
        /// </summary>
        private static readonly string[] _crlf = new string[] { "\r\n" };
        private static readonly char[] _space = new char[] { ' ' };

        /// <summary>
        /// Appends one read's bytes to the pending buffers and tries to cut one complete response
        /// from the front. It returns false while the header terminator or the full Content-Length
        /// body is still missing, leaving every byte buffered for the next call. On success the
        /// consumed bytes are removed and any remainder stays at the start of _parsebuf.
        /// </summary>
        private bool _tryparse(byte[] readbuf, int offset, int count, out RTSPResponse out_response)
        {
            out_response = null;
            
            // With encryption active, the incoming bytes are ciphertext: they are appended, every
            // complete frame is decrypted, and any partial frame is carried forward.
            if (_enc_ctx != null)
            {
                // Grows the ciphertext buffer by doubling its size.
                if (_ctextcount + count > _ctextbuf.Length)
                {
                    var newsize = _ctextbuf.Length * 2;
                    var newbuf = new byte[newsize];
                    _ctextbuf.CopyTo(newbuf, 0);
                    _ctextbuf = newbuf;
                }
                Buffer.BlockCopy(readbuf, offset, _ctextbuf, _ctextcount, count);
                _ctextcount += count;

                // Decrypt reports how many bytes formed whole frames. Those bytes are dropped and
                // the remainder is moved to the front.
                var bytes_consumed = _enc_ctx.Decrypt(_ctextbuf, _ctextcount, out byte[] decrypted);
                // From here on, the decrypted bytes stand in for the received ones.
                readbuf = decrypted;
                count = decrypted.Length;
                offset = 0;

                _ctextcount -= bytes_consumed;
                Buffer.BlockCopy(_ctextbuf, bytes_consumed, _ctextbuf, 0, _ctextcount);
            }

            // Doubles the parse buffer until everything fits. For example, 32768 bytes held plus
            // 40000 new bytes needs 72768, so the size goes from 32768 to 65536 to 131072.
            if (_parsecount + count > _parsebuf.Length)
            {
                var newsize = _parsebuf.Length;
                while (_parsecount + count > newsize)
                    newsize = newsize * 2;
                var newbuf = new byte[newsize];
                _parsebuf.CopyTo(newbuf, 0);
                _parsebuf = newbuf;
            }
            Buffer.BlockCopy(readbuf, offset, _parsebuf, _parsecount, count);
            _parsecount += count;

            var res = new RTSPResponse();

            // Try to parse whatever we've got now

            int i = 0;
            // Advances i until the four bytes before it are CR LF CR LF, so i becomes the header
            // length including the blank line. For example, "RTSP/1.0 200 OK\r\nCSeq:
            // 3\r\nContent-Length: 4\r\n\r\n" ends with i = 47. Running past the buffered bytes
            // means the headers are still incomplete.
            while (i <= 4 || _parsebuf[i - 1] != (byte)'\n' || _parsebuf[i - 2] != (byte)'\r' || _parsebuf[i - 3] != (byte)'\n' || _parsebuf[i - 4] != (byte)'\r')
            {
                i++;
                if (i > _parsecount)
                    return false;
            }
            // _parsecount now counts only the bytes after the headers. It is restored if the body
            // turns out to be incomplete.
            _parsecount -= i;

            // Removing empty entries drops the trailing blank line, leaving the status line first
            // and one header per element after it.
            var parts = Encoding.UTF8.GetString(_parsebuf, 0, i).Split(_crlf, StringSplitOptions.RemoveEmptyEntries);

            // The split is limited to three fields, so a reason phrase with spaces such as "Not
            // Found" stays whole. A missing phrase leaves StatusText unset.
            var status_line_parts = parts[0].Split(_space, 3, StringSplitOptions.RemoveEmptyEntries);
            var proto = status_line_parts[0];
            // Anything other than an RTSP/1.0 status line throws, and that exception ends the
            // request as UnexpectedError.
            if (proto != "RTSP/1.0")
                throw new FormatException("invalid protocol: '" + proto + "'");
            res.Status = Utils.ParseInt(status_line_parts[1]);
            if (status_line_parts.Length > 2)
                res.StatusText = status_line_parts[2];

            for (int j = 1; j < parts.Length; j++)
            {
                var line = parts[j];
                // The key is everything before the first colon, unchanged, and the value is
                // trimmed. A repeated header keeps its last value.
                var colon = line.IndexOf(':');
                if (colon == -1)
                    throw new FormatException("invalid header");
                var key = line.Substring(0, colon);
                var value = line.Substring(colon + 1).Trim();
                res.Headers[key] = value;
            }

            string content_length;
            // Without a Content-Length header, the response is taken to have no body.
            if (res.Headers.TryGetValue("Content-Length", out content_length))
            {
                var length = Utils.ParseInt(content_length);
                // Continuing the example, 51 buffered bytes leave 4 after the headers, which is
                // enough for Content-Length 4, so i moves to 51 and nothing remains. With only 3
                // body bytes, the header bytes are put back and the call waits for more.
                if (_parsecount >= length)
                {
                    res.Data = new byte[length];
                    Buffer.BlockCopy(_parsebuf, i, res.Data, 0, length);
                    i += length;
                    _parsecount -= length;
                }
                else
                {
                    _parsecount += i;
                    return false;
                }
            }

            out_response = res;
            // Shifts any bytes after this response to the front so the next call starts at a
            // response boundary.
            Buffer.BlockCopy(_parsebuf, i, _parsebuf, 0, _parsecount);
            return true;
        }

        /// <summary>
        /// Switches both directions to ChaCha20-Poly1305 framing with Control-channel keys, with
        /// both counters starting at zero. Every later request is encrypted and every later
        /// response is decrypted. This runs on the caller's thread.
        /// </summary>
        public void InitEncryption(AudioPacketEncryptionType enc_type, byte[] session_key)
        {
            this._enc_ctx = new EncryptionContext(enc_type, AirPlayChannelType.Control, session_key);
        }
    }

    /// <summary>
    /// Frames a byte stream as ChaCha20-Poly1305 records. Each record is a 2-byte length, up to
    /// 1024 bytes of ciphertext and a 16-byte tag, and the length bytes are authenticated as
    /// associated data. Sending and receiving use separate keys and separate counters.
    /// </summary>
    class EncryptionContext : IDisposable
    {
        private readonly AudioPacketEncryptionType _type;
        private readonly byte[] _encryption_key;
        private readonly byte[] _decryption_key;
        private readonly RandomNumberGenerator _rng = RandomNumberGenerator.Create();

        // counter starts with 0 (zero) at the beginning of every control session.

        private ulong _encryption_counter;
        private ulong _decryption_counter;

        private NaCl.Core.ChaCha20Poly1305 _encryptor;
        private NaCl.Core.ChaCha20Poly1305 _decryptor;

        private readonly int _block_max;
        private readonly int _tag_len;

        public EncryptionContext(AudioPacketEncryptionType enc_type, AirPlayChannelType channel_type, byte[] shared_secret)
        {
            // Only ChaChaPoly is accepted; any other type throws here.
            if (enc_type != AudioPacketEncryptionType.ChaChaPoly)
                throw new InvalidOperationException("this constructor only supports chacha20poly1305 encryption");
           
            _type = enc_type;

            byte[] encryption_salt;
            byte[] encryption_info;
            byte[] decryption_salt;
            byte[] decryption_info;

            // Both keys share one salt per channel and differ only in the info string. The Events
            // channel pairs its Read info with encryption and its Write info with decryption, the
            // reverse of Control's naming.
            switch (channel_type)
            {
                case AirPlayChannelType.Control:
                    encryption_salt = Encoding.ASCII.GetBytes("Control-Salt");
                    encryption_info = Encoding.ASCII.GetBytes("Control-Write-Encryption-Key");
                    decryption_salt = Encoding.ASCII.GetBytes("Control-Salt");
                    decryption_info = Encoding.ASCII.GetBytes("Control-Read-Encryption-Key");
                    break;
                case AirPlayChannelType.Events:
                    encryption_salt = Encoding.ASCII.GetBytes("Events-Salt");
                    encryption_info = Encoding.ASCII.GetBytes("Events-Read-Encryption-Key");
                    decryption_salt = Encoding.ASCII.GetBytes("Events-Salt");
                    decryption_info = Encoding.ASCII.GetBytes("Events-Write-Encryption-Key");
                    break;
                default:
                    throw new NotImplementedException($"channel type {channel_type} is not yet implemented");
            }

            // HKDF with SHA-512 turns the shared secret into a 32-byte key for each direction, the
            // key size ChaCha20-Poly1305 requires.
            _encryption_key = HKDF.DeriveKey(HashAlgorithmName.SHA512, shared_secret, 32, encryption_salt, encryption_info);
            _decryption_key = HKDF.DeriveKey(HashAlgorithmName.SHA512, shared_secret, 32, decryption_salt, decryption_info);

            _encryptor = new ChaCha20Poly1305(_encryption_key);
            _decryptor = new ChaCha20Poly1305(_decryption_key);

            _encryption_counter = 0;
            _decryption_counter = 0;

            // A record carries at most 1024 plaintext bytes, and the Poly1305 tag is 16 bytes.
            _block_max = 1024;
            _tag_len = 128 / 8;
        }

        public byte[] Encrypt(byte[] plaintext)
        {
            if (_type == AudioPacketEncryptionType.ChaChaPoly)
            {
                // The nonce is four zero bytes followed by the 64-bit frame counter written with
                // BitConverter, so each frame gets a distinct nonce under the same key.
                var nonce = new byte[12];

                // The frame count rounds up. For example, 2500 bytes gives 1 + 2499/1024 = 3
                // frames (1024, 1024 and 452 bytes) and an output of 2500 + 3 × 18 = 2554 bytes.
                // Empty input still yields one frame of length 0.
                var nblocks = 1 + (plaintext.Length - 1) / _block_max;
                var ciphertext = new byte[plaintext.Length + nblocks * (_tag_len + 2)];

                var srcoff = 0;
                var dstoff = 0;
                for (int i = 0; i < nblocks; i++)
                {
                    var n = (ushort)(plaintext.Length - srcoff > _block_max ? _block_max : plaintext.Length - srcoff);
                    // The length prefix is written first because it is also passed as associated
                    // data.
                    BitConverter.TryWriteBytes(ciphertext.AsSpan(dstoff, 2), n);
                    dstoff += 2;

                    BitConverter.TryWriteBytes(nonce.AsSpan(4, 8), _encryption_counter);
                    // The counter advances once per frame and is never reset, so the peer must
                    // decrypt the frames in the same order.
                    _encryption_counter += 1;
                    _encryptor.Encrypt(nonce, plaintext.AsSpan(srcoff, n), ciphertext.AsSpan(dstoff, n), ciphertext.AsSpan(dstoff + n, _tag_len), ciphertext.AsSpan(dstoff - 2, 2));
                    srcoff += n;
                    dstoff += n + _tag_len;
                }
                return ciphertext;
            }
            else if (_type == AudioPacketEncryptionType.AES)
            {
                throw new NotImplementedException("aes encryption is not implemented for this method");
            }
            return plaintext;
        }

        /// <summary>
        /// Decrypts as many whole frames as the first count bytes hold and returns how many bytes
        /// they used, so the caller can keep a trailing partial frame for later. The plaintext is
        /// the frames' contents joined together, and it is empty if no frame is complete.
        /// </summary>
        public int Decrypt(byte[] ciphertext, int count, out byte[] plaintext)
        {
            if (_type == AudioPacketEncryptionType.ChaChaPoly)
            {
                var nonce = new byte[12];
                var decrypted = new byte[_block_max];

                using (var stream = new MemoryStream())
                {
                    var i = 0;
                    while (i < count)
                    {
                        // space for length
                        if (count - i < 2)
                            break;
                        // space for ciphertext bytes
                        var n = BitConverter.ToUInt16(ciphertext, i);
                        // A frame needs its 2-byte length, n ciphertext bytes and the 16-byte tag;
                        // the loop stops if any of these is still missing.
                        if (count - i < 2 + n + _tag_len)
                            break;

                        BitConverter.TryWriteBytes(nonce.AsSpan(4, 8), _decryption_counter);
                        // The counter is advanced before decrypting, matching Encrypt's numbering
                        // of one counter value per frame.
                        _decryption_counter += 1;
                        _decryptor.Decrypt(nonce, ciphertext.AsSpan(i + 2, n), ciphertext.AsSpan(i + 2 + n, _tag_len), decrypted.AsSpan(0, n), ciphertext.AsSpan(i, 2));
                        stream.Write(decrypted, 0, n);

                        i += 2 + n + _tag_len;
                    }
                    plaintext = stream.ToArray();
                    return i;
                }
            }
            else if (_type == AudioPacketEncryptionType.AES)
            {
                throw new NotImplementedException("aes encryption is not implemented for this method");
            }
            plaintext = ciphertext;
            return count;
        }

        public void Dispose()
        {
        }
    }
}
