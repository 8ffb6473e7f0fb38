/*
 * Runs an RTSP control channel over a single TCP connection. Connect and Request do not do IO on
 * the caller's thread. They queue blocks through TryPost onto the _cx context and post each result
 * back to the caller's CallingThread. Each Request writes the header block and body, encrypting
 * them once InitEncryption has run, then reads until _tryparse assembles a complete response. Any
 * bytes beyond that response stay buffered for the next call. A failed request calls Disconnect,
 * which raises Disconnected once; later requests return NotConnected until Connect clears the flag
 * and rebuilds the socket. Dispose blocks further queuing, interrupts IO by closing the socket,
 * and queues the final teardown behind work already posted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Base;
using System.Threading.Tasks;
using Eldelin;
using Zalsabex.Audio.AirPlay.Legacy;

namespace Zalsabex.Audio.AirPlay
{
    class RTSPClientV2 : IRTSPClient, IDisposable, IRtspRequester
    {
        private IPEndPoint _endpoint;
        private bool _isdisposed;
        /// <summary>
        /// Grows by one per request built and is not reset by AbandonConnection, so a reconnect
        /// continues the sequence.
        /// </summary>
        private int _cseq = 1;
        private TcpClient _tcp = new TcpClient();
        /// <summary>
        /// A 0/1 flag changed only with Interlocked. It is set by Disconnect and cleared by the
        /// next Connect.
        /// </summary>
        private int _disconnected;

        private NetworkStream _netstream;
        private EncryptionContext _enc_ctx;
        /// <summary>
        /// Every Connect and Request block, and the final Dispose cleanup, runs on this context.
        /// </summary>
        private ThreadPoolSynchronizationContext _cx = new ThreadPoolSynchronizationContext();

        private readonly Func<TcpClient, IPEndPoint, CancellationToken, Task> _connect;
        private readonly TimeSpan _connect_timeout;
        /// <summary>
        /// Cancelled by Dispose. Connect links its timeout to this token, so either one aborts a
        /// pending connect.
        /// </summary>
        private readonly CancellationTokenSource _lifetime = new CancellationTokenSource();

        private readonly object _post_lock = new object();
        private bool _stopping;

        internal const int DataTimeoutMs = 15000;
        internal const int PairingTimeoutMs = 30000;
        internal const int RecordTimeoutMs = 30000;

        // Pairing paths other than pair-verify may wait on a person at the receiver.
        internal static bool IsInteractivePairingPath(string path)
        {
            // For example, "/pair-setup" gives true, while "/pair-verify", "/fp-setup" and null
            // give false.
            return path != null
                && path.StartsWith("/pair", StringComparison.Ordinal)
                && !path.StartsWith("/pair-verify", StringComparison.Ordinal);
        }

        internal static int ResolveTimeoutMs(bool isInteractivePairing)
        {
            return isInteractivePairing ? PairingTimeoutMs : DataTimeoutMs;
        }

        /// <summary>
        /// When set, it replaces the per-request timeout in Request. It does not affect the connect
        /// timeout.
        /// </summary>
        internal TimeSpan? RequestTimeoutOverride { get; set; }

        // RECORD may take a while.
        internal static int RequestTimeoutMs(RTSPRequest request)
        {
            // RECORD gets 30000 ms whatever its path or WaitsOnPerson flag says.
            if (request.Method == "RECORD")
            {
                return RecordTimeoutMs;
            }
            // Otherwise 30000 ms for requests that wait on a person or use an interactive pairing
            // path, and 15000 ms for everything else.
            return ResolveTimeoutMs(request.WaitsOnPerson || IsInteractivePairingPath(request.Path));
        }

        /// <summary>
        /// The default connect uses TcpClient.ConnectAsync with a cancellation token and a 15 s
        /// connect timeout.
        /// </summary>
        public RTSPClientV2(IPEndPoint endpoint)
            : this(
                endpoint,
                (tcp, target, ct) => tcp.ConnectAsync(target, ct).AsTask(),
                TimeSpan.FromMilliseconds(DataTimeoutMs)) { }

        /// <summary>
        /// The connect delegate and timeout can be supplied here. The queue is started at once, so
        /// Connect can post immediately.
        /// </summary>
        internal RTSPClientV2(
            IPEndPoint endpoint,
            Func<TcpClient, IPEndPoint, CancellationToken, Task> connect,
            TimeSpan connectTimeout)
        {
            _endpoint = endpoint;
            _connect = connect;
            _connect_timeout = connectTimeout;
            _cx.Start();
        }

        // Refuses new work once Dispose has started.
        private bool TryPost(Action work)
        {
            // Holding the lock while posting means that once Dispose sets _stopping, no later
            // block can be queued ahead of its cleanup.
            lock (_post_lock)
            {
                if (_stopping)
                {
                    return false;
                }
                _cx.Post(work);
                return true;
            }
        }

        public void Dispose()
        {
            // A second or concurrent Dispose returns here, so the teardown is queued only once.
            lock (_post_lock)
            {
                if (_stopping)
                {
                    return;
                }
                _stopping = true;
            }

            // Cancel first so queued blocks short-circuit before doing real IO.
            try
            {
                _lifetime.Cancel();
            }
            catch (ObjectDisposedException) { }

            // Interrupt in-flight reads/writes/connects by closing the socket.
            try { _tcp.Close(); }
            catch { }
            try { _netstream?.Close(); }
            catch { }

            // This runs after every block already queued. Those blocks see _stopping or a closed
            // socket and fail quickly instead of hitting disposed state.
            _cx.Post(() =>
            {
                if (_isdisposed)
                {
                    return;
                }
                _isdisposed = true;

                try { _lifetime.Dispose(); }
                catch { }
                try { _tcp.Close(); }
                catch { }
                try { _netstream.Close(); }
                catch { }

                if (_enc_ctx != null)
                {
                    _enc_ctx.Dispose();
                }
                // Stopping the queue is the last step, after the encryption context is released.
                _cx.Stop();
            });
        }

        /// <summary>
        /// Callers must pass a request whose Data is non-null, because Data.Length is read on both
        /// paths.
        /// </summary>
        private static string BodyForLog(RTSPRequest request)
        {
            // Image bodies are summarized instead of dumped.
            string content_type;
            if (request.Headers.TryGetValue("Content-Type", out content_type)
                && content_type.StartsWith("image/", StringComparison.OrdinalIgnoreCase))
            {
                return "<" + request.Data.Length + " bytes " + content_type + ">";
            }
            return Eldelin.Utils.ToXxd(request.Data, 0, request.Data.Length);
        }

        public void Disconnect()
        {
            // Fires once per connection even when several failing paths
            // observe the same shutdown.
            if (Interlocked.Exchange(ref _disconnected, 1) == 1)
            {
                return;
            }
            if (Disconnected != null)
            {
                Disconnected(this);
            }
        }

        public event Action<IRTSPClient> Disconnected;

        public IPEndPoint LocalEndPoint
        {
            get
            {
                try
                {
                    var socket = _tcp.Client;
                    // Returns null once the socket is gone or closed instead of throwing.
                    return socket == null ? null : (IPEndPoint)socket.LocalEndPoint;
                }
                catch (ObjectDisposedException) { return null; }
                catch (SocketException) { return null; }
            }
        }

        // SelectRead + Available==0 means the peer closed (or the socket is gone); not pending data.
        public bool PeerClosed
        {
            get
            {
                try
                {
                    var socket = _tcp.Client;
                    // Poll with a zero timeout does not block. It is readable with nothing
                    // available when the peer has sent FIN or reset, and a missing or failing
                    // socket also counts as closed.
                    return socket == null ||
                        (socket.Poll(0, SelectMode.SelectRead) && socket.Available == 0);
                }
                catch (ObjectDisposedException) { return true; }
                catch (SocketException) { return true; }
            }
        }

        public void Connect(ResultCallback cb_result)
        {
            // Captured on the caller's thread so cb_result runs there, not on the queue.
            var cx = CallingThread.Current;
            if (!TryPost(() =>
            {
                // Dispose may have started after this block was queued.
                if (Volatile.Read(ref _stopping))
                {
                    cx.Post(() => cb_result(Status.NetworkError), null, null);
                    return;
                }

                // A reconnect after a disconnect starts a fresh session;
                // drop the stale connection and encryption state.
                if (Interlocked.Exchange(ref _disconnected, 0) == 1)
                {
                    AbandonConnection();
                }

                // Already connected: report success without opening a second connection.
                if (_netstream != null)
                {
                    cx.Post(() => cb_result(Status.Success), null, null);
                    return;
                }

                try
                {
                    // The linked source fires on either Dispose or the connect timeout. With the
                    // default 15 s, an unreachable host fails after about 15 s.
                    using (var cts = CancellationTokenSource.CreateLinkedTokenSource(_lifetime.Token))
                    {
                        cts.CancelAfter(_connect_timeout);
                        try
                        {
                            _connect(_tcp, _endpoint, cts.Token).GetAwaiter().GetResult();
                        }
                        catch (OperationCanceledException)
                        {
                            // Translate to a TcpClient's normal timeout shape.
                            throw new SocketException((int)SocketError.TimedOut);
                        }
                    }

                    // New connections start with the 15000 ms data timeout. Request overrides it
                    // per request.
                    _tcp.ReceiveTimeout = _tcp.SendTimeout = ResolveTimeoutMs(isInteractivePairing: false);
                    _netstream = _tcp.GetStream();
                    cx.Post(() => cb_result(Status.Success), null, null);
                }
                catch (SocketException ex)
                {
                    AbandonConnection();
                    Log.WriteWarning("[airplay/rtsp] SocketException while connecting to RTSP server: " + ex.Message);
                    cx.Post(() => cb_result(Status.NetworkError), null, null);
                }
                catch (System.IO.IOException ex)
                {
                    AbandonConnection();
                    Log.WriteWarning("[airplay/rtsp] IOException while connecting to RTSP server: " + ex.Message);
                    cx.Post(() => cb_result(Status.NetworkError), null, null);
                }
                catch (ObjectDisposedException ex)
                {
                    AbandonConnection();
                    Log.WriteWarning("[airplay/rtsp] ObjectDisposedException while connecting to RTSP server: " + ex.Message);
                    cx.Post(() => cb_result(Status.NetworkTimeout), null, null);
                }
                catch (Exception ex)
                {
                    AbandonConnection();
                    Log.WriteWarning("[airplay/rtsp] Exception while connecting to RTSP server: " + ex);
                    cx.Post(() => cb_result(Status.UnexpectedError), null, null);
                }
            }))
            {
                // TryPost refused because Dispose has begun. The caller still gets exactly one
                // callback.
                cx.Post(() => cb_result(Status.NetworkError), null, null);
            }
        }

        /// <summary>
        /// Clears per-connection state. The ciphertext and parse counters are reset so bytes left
        /// from the old socket are never parsed as part of a new session's response.
        /// </summary>
        private void AbandonConnection()
        {
            try { _tcp.Dispose(); }
            catch { }
            _netstream = null;

            // Connect can run again after close; Dispose must leave it unable to reconnect.
            if (_stopping)
            {
                return;
            }
            _tcp = new TcpClient();
            // The new session starts in plaintext until InitEncryption is called again.
            if (_enc_ctx != null)
            {
                _enc_ctx.Dispose();
            }
            _enc_ctx = null;
            _ctextcount = _parsecount = 0;
        }

        public void Request(RTSPRequest request, ResultCallback<RTSPResponse> cb_result)
        {
            var cx = CallingThread.Current;

            if (!TryPost(() =>
            {
                // Captured before IO so the failure log shows the cipher state at the time the
                // request began.
                var was_encrypted = _enc_ctx != null;
                var total_read = 0;

                try
                {
                    // Not connected, disposing, or failed since the last Connect. Nothing is
                    // written.
                    if (_netstream == null || Volatile.Read(ref _stopping) || Volatile.Read(ref _disconnected) == 1)
                    {
                        cx.Post(() => cb_result(AirPlayStatus.NotConnected), null, null);
                        return;
                    }
                    // For example, a RECORD uses 30000 ms, "/pair-setup" uses 30000 ms and
                    // "/pair-verify" uses 15000 ms, unless RequestTimeoutOverride is set.
                    _tcp.SendTimeout = _tcp.ReceiveTimeout =
                        (int)(RequestTimeoutOverride ?? TimeSpan.FromMilliseconds(RequestTimeoutMs(request))).TotalMilliseconds;

                    // Build the RTSP header block.
                    var sb = new StringBuilder();
                    sb.Append(request.Method + " " + request.Path + " RTSP/1.0\r\n");
                    foreach (var kvp in request.Headers)
                    {
                        sb.Append(kvp.Key + ": " + kvp.Value + "\r\n");
                    }
                    // CSeq is added after the caller's headers and is consumed even if the write
                    // later fails.
                    sb.Append("CSeq: " + (_cseq++) + "\r\n");

                    byte[] data = null;
                    // Data takes priority over StringData. When neither is set, no body or
                    // Content-Length is sent.
                    if (request.Data != null)
                    {
                        data = request.Data;
                    }
                    else if (request.StringData != null)
                    {
                        data = Encoding.UTF8.GetBytes(request.StringData);
                    }
                    if (data != null)
                    {
                        sb.Append("Content-Length: " + data.Length + "\r\n");
                    }
                    // The empty line ends the header block. The receiver reads Content-Length
                    // bytes after it.
                    sb.Append("\r\n");

                    if (!request.Quiet)
                    {
                        if (request.Data != null)
                        {
                            Log.WriteTrace("[airplay/rtsp] REQUEST {0}\n    {1}\n{2}", _endpoint,
                                sb.ToString().Replace("\r\n", "\n    "),
                                BodyForLog(request));
                        }
                        else if (request.StringData != null)
                        {
                            Log.WriteTrace("[airplay/rtsp] REQUEST {0}\n    {1}\n{2}", _endpoint,
                                sb.ToString().Replace("\r\n", "\n    "),
                                request.StringData);
                        }
                        else
                        {
                            Log.WriteTrace("[airplay/rtsp] REQUEST {0}\n    {1}", _endpoint,
                                sb.ToString().Replace("\r\n", "\n    "));
                        }
                    }

                    var headerBytes = Encoding.UTF8.GetBytes(sb.ToString());
                    // Header and body go into one buffer so that, when encrypted, they go to
                    // Encrypt in a single call.
                    var plainBytes = new byte[headerBytes.Length + (data != null ? data.Length : 0)];
                    Buffer.BlockCopy(headerBytes, 0, plainBytes, 0, headerBytes.Length);
                    if (data != null)
                    {
                        Buffer.BlockCopy(data, 0, plainBytes, headerBytes.Length, data.Length);
                    }

                    var writeBytes = plainBytes;
                    if (_enc_ctx != null)
                    {
                        var plainLen = writeBytes.Length;
                        writeBytes = _enc_ctx.Encrypt(writeBytes);
                        if (!request.Quiet)
                        {
                            Log.WriteTrace(
                                "[airplay/rtsp] ENCRYPTED REQUEST {0} {1}: {2} plaintext -> {3} encrypted bytes",
                                request.Method, request.Path, plainLen, writeBytes.Length);
                        }
                    }
                    // The whole message is written before any read, so each call has one request
                    // outstanding on the stream.
                    _netstream.Write(writeBytes, 0, writeBytes.Length);
                    _netstream.Flush();

                    // Read until a full parsable response arrives.
                    RTSPResponse response;
                    // Each read takes up to 32 KiB. _tryparse keeps partial data between
                    // iterations, so a response may span several reads.
                    var buf = new byte[32768];
                    int num;
                    do
                    {
                        // Blocks for up to the receive timeout. A timeout surfaces as an
                        // IOException wrapping a SocketException, and IsReset maps that to
                        // NetworkError.
                        num = _netstream.Read(buf, 0, buf.Length);
                        total_read += num;
                        if (num == 0)
                        {
                            // Parser wants more but the peer closed; fail
                            // cleanly instead of growing the parse buffer on EOF.
                            throw new System.IO.EndOfStreamException("short read");
                        }
                    } while (!_tryparse(buf, 0, num, out response));

                    if (!request.Quiet)
                    {
                        Log.WriteTrace("[airplay/rtsp] RESPONSE Status={0} {1}", response.Status, response.StatusText);
                        Log.WriteTrace("[airplay/rtsp] Headers:\n    {0}\n",
                            string.Join("\n    ", response.Headers.Select(kvp => kvp.Key + ": " + kvp.Value)));

                        // StringData throws when the response has no body. This catch keeps
                        // logging from failing the request, and in that case logs nothing.
                        try
                        {
                            string responseContentType;
                            if (response.Headers.TryGetValue("Content-Type", out responseContentType)
                                && responseContentType == "application/octet-stream")
                            {
                                Log.WriteTrace("[airplay/rtsp] Data:\n{0}", Eldelin.Utils.ToXxd(response.Data, 0, response.Data.Length));
                            }
                            else
                            {
                                string str = response.StringData;
                                if (str != null && str.Length > 0)
                                {
                                    Log.WriteTrace("[airplay/rtsp] Data:\n{0}", str);
                                }
                            }
                        }
                        catch
                        {
                            if (response.Data != null && response.Data.Length > 0)
                            {
                                Log.WriteTrace("[airplay/rtsp] Data:\n{0}", Eldelin.Utils.ToXxd(response.Data, 0, response.Data.Length));
                            }
                        }
                    }

                    // The local endpoint is read after the exchange, while the socket is still
                    // open.
                    response.LocalEndPoint = LocalEndPoint;
                    cx.Post(() => cb_result(response), null, null);
                }
                catch (SocketException se)
                {
                    // Every failure path marks the connection dead, so later requests fail fast
                    // until Connect is called again.
                    Disconnect();
                    LogUnsatisfiedRequest(request, "SocketException", se.Message, was_encrypted, total_read);
                    // A connection reset becomes ConnectionClosed. Other socket errors become
                    // NetworkError.
                    cx.Post(() => cb_result(IsReset(se) ? AirPlayStatus.ConnectionClosed : Status.NetworkError), null, null);
                }
                catch (System.IO.EndOfStreamException eos)
                {
                    // RTSPClientV2 is per-connection, so an empty read means the
                    // device closed its control link and the tunnel is dead.
                    Disconnect();
                    LogUnsatisfiedRequest(request, "Connection closed", eos.Message, was_encrypted, total_read);
                    cx.Post(() => cb_result(AirPlayStatus.ConnectionClosed), null, null);
                }
                catch (System.IO.IOException ioe)
                {
                    Disconnect();
                    LogUnsatisfiedRequest(request, "IOException", ioe.Message, was_encrypted, total_read);
                    cx.Post(() => cb_result(IsReset(ioe) ? AirPlayStatus.ConnectionClosed : Status.NetworkError), null, null);
                }
                catch (ObjectDisposedException ode)
                {
                    Disconnect();
                    LogUnsatisfiedRequest(request, "ObjectDisposedException", ode.Message, was_encrypted, total_read);
                    cx.Post(() => cb_result(Status.NetworkTimeout), null, null);
                }
                catch (Exception ex)
                {
                    Disconnect();
                    LogUnsatisfiedRequest(request, "Exception", ex, was_encrypted, total_read);
                    cx.Post(() => cb_result(Status.UnexpectedError), null, null);
                }
            }))
            {
                cx.Post(() => cb_result(Status.NetworkError), null, null);
            }
        }

        private static void LogUnsatisfiedRequest(RTSPRequest request, string kind, object detail, bool was_encrypted, int total_read)
        {
            Log.WriteWarning(
                "[airplay/rtsp] {0} in RTSP request ({1} {2}, encrypted={3}, {4} response bytes received): {5}",
                kind, request.Method, request.Path, was_encrypted, total_read, detail);
        }

        // A peer reset is reported as a closed connection rather than a network error.
        private static bool IsReset(Exception e)
        {
            // Socket errors from NetworkStream usually arrive wrapped in an IOException, so the
            // inner exception is checked too.
            var se = (e as SocketException) ?? (e.InnerException as SocketException);
            return se != null && se.SocketErrorCode == SocketError.ConnectionReset;
        }

        public Result ChangeEndpoint(IPEndPoint new_endpoint)
        {
            // The new endpoint takes effect only on the next Connect, so it is refused while a
            // socket is connected.
            if (_tcp.Connected)
            {
                return new Status("AlreadyConnected");
            }
            _endpoint = new_endpoint;
            return Status.Success;
        }

        /// <summary>
        /// Adds count new bytes to the buffered state and tries to cut one response from it. It
        /// returns false while more bytes are needed and throws FormatException on malformed or
        /// oversized input. Leftover bytes remain in _parsebuf for the next call.
        /// </summary>
        internal bool	_tryparse(byte[] readbuf, int offset, int count, out RTSPResponse out_response)
        {
            out_response = null;

            // Decrypt incoming data if encryption is active.
            if (_enc_ctx != null)
            {
                // Doubles the ciphertext buffer when the new bytes would not fit after those
                // already held.
                if (_ctextcount + count > _ctextbuf.Length)
                {
                    byte[] biggerctext = new byte[_ctextbuf.Length * 2];
                    _ctextbuf.CopyTo(biggerctext, 0);
                    _ctextbuf = biggerctext;
                }

                Buffer.BlockCopy(readbuf, offset, _ctextbuf, _ctextcount, count);
                _ctextcount += count;

                byte[] output;
                // Decrypt reports how many ciphertext bytes it consumed. The unconsumed tail, such
                // as a partial frame, is shifted to the front to wait for more data.
                int used = _enc_ctx.Decrypt(_ctextbuf, _ctextcount, out output);

                readbuf = output;
                count = output.Length;
                offset = 0;
                _ctextcount -= used;
                Buffer.BlockCopy(_ctextbuf, used, _ctextbuf, 0, _ctextcount);
            }

            // Ensure parse buffer has space.
            if (_parsecount + count > _parsebuf.Length)
            {
                var biggerparse = _parsebuf.Length;
                var requiredparse = _parsecount + count;

                // For example, with a 32768-byte buffer, _parsecount 30000 and count 10000, the
                // required 40000 doubles the size once to 65536.
                while (requiredparse > biggerparse)
                {
                    biggerparse *= 2;
                }

                byte[] biggerbuffer = new byte[biggerparse];
                _parsebuf.CopyTo(biggerbuffer, 0);
                _parsebuf = biggerbuffer;
            }

            Buffer.BlockCopy(readbuf, offset, _parsebuf, _parsecount, count);
            _parsecount += count;

            var response = new RTSPResponse();
            int i = 0;

            // Rescans from the start on each call. It stops at the first position whose preceding
            // four bytes are CR LF CR LF, so i becomes the header length including the terminator.
            // For "RTSP/1.0 200 OK\r\n\r\n", i is 19.
            do
            {
                i++;
                if (i > _parsecount)
                {
                    // No header terminator yet — cap against a peer that
                    // streams arbitrary bytes to grow the parse buffer forever.
                    if (_parsecount > MaxHeaderBytes)
                    {
                        throw new System.FormatException("response headers exceed " + MaxHeaderBytes + " bytes");
                    }
                    return false;
                }
            }
            while (i <= 4 ||
                   (_parsebuf[i - 1] != '\n' ||
                    _parsebuf[i - 2] != '\r' ||
                    _parsebuf[i - 3] != '\n' ||
                    _parsebuf[i - 4] != '\r'));

            // Headers that did terminate can still exceed the cap.
            if (i > MaxHeaderBytes)
            {
                throw new System.FormatException("response headers exceed " + MaxHeaderBytes + " bytes");
            }

            // What remains counts the body plus any bytes of later responses.
            _parsecount -= i;
            // Removing empty entries drops the blank lines from the terminator, leaving the status
            // line followed by one entry per header.
            var headers = System.Text.Encoding.UTF8.GetString(_parsebuf, 0, i).Split(_crlf, StringSplitOptions.RemoveEmptyEntries);

            // The limit of 3 keeps spaces in the reason phrase. "RTSP/1.0 453 Not Enough
            // Bandwidth" splits into "RTSP/1.0", "453" and "Not Enough Bandwidth".
            var version_code = headers[0].Split(_space, 3, StringSplitOptions.RemoveEmptyEntries);
            var protocol = version_code[0];

            if (protocol != "RTSP/1.0")
            {
                throw new System.FormatException("invalid protocol: '" + protocol + "'");
            }

            response.Status = Base.Utils.ParseInt(version_code[1]);

            if (version_code.Length > 2)
            {
                response.StatusText = version_code[2];
            }

            for (int x = 1; x < headers.Length; x++)
            {
                var current = headers[x];
                // Splits at the first colon only, so values may contain colons. A repeated header
                // keeps the last value.
                int p = current.IndexOf(':');

                if (p == -1)
                {
                    throw new System.FormatException("invalid header");
                }

                string hkey = current.Substring(0, p);
                string hvalue = current.Substring(p + 1).Trim();
                response.Headers[hkey] = hvalue;
            }

            string content_length;

            // Without Content-Length, the response has no body and Data stays null.
            if (response.Headers.TryGetValue("Content-Length", out content_length))
            {
                int datalen = Base.Utils.ParseInt(content_length);
                // Accepted lengths run from 0 to 16 MiB inclusive.
                if (datalen < 0 || datalen > MaxBodyBytes)
                {
                    throw new System.FormatException("invalid Content-Length: " + content_length);
                }
                if (_parsecount >= datalen)
                {
                    response.Data = new byte[datalen];
                    Buffer.BlockCopy(_parsebuf, i, response.Data, 0, datalen);

                    i += datalen;
                    _parsecount -= datalen;
                }
                else
                {
                    // Body incomplete: keep the header bytes and wait for more.
                    _parsecount += i;
                    return false;
                }
            }

            out_response = response;

            // Moves the bytes that follow this response to the front of the buffer for the next
            // parse.
            Buffer.BlockCopy(_parsebuf, i, _parsebuf, 0, _parsecount);
            return true;
        }

        public void InitEncryption(AudioPacketEncryptionType enc_type, byte[] session_key)
        {
            // From here on, every request is encrypted as a whole and every read goes through
            // Decrypt before parsing.
            _enc_ctx = new EncryptionContext(enc_type, AirPlayChannelType.Control, session_key);
        }

        /// <summary>
        /// Ciphertext read from the socket but not yet consumed by Decrypt.
        /// </summary>
        private int _ctextcount;
        private byte[] _ctextbuf = new byte[32768];
        /// <summary>
        /// Plaintext waiting to form a full response. It starts at 32 KiB and doubles as needed.
        /// </summary>
        private int _parsecount;
        private byte[] _parsebuf = new byte[32768];
        private const int MaxHeaderBytes = 65536;
        private const int MaxBodyBytes = 16777216; // 16 MiB

        /// <summary>
        /// Reused separator arrays for the header and status-line splits.
        /// </summary>
        private static readonly string[] _crlf = new string[] { "\r\n" };
        private static readonly char[] _space = new char[] { ' ' };
    }
}
