using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Base;

namespace Zalsabex.Http
{
    /// <summary>
    /// One request and the response to it.
    /// </summary>
    public sealed class HttpTransaction
    {
        internal readonly HttpServer._Connection _connection;

        internal readonly TaskCompletionSource<bool> _done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        internal bool _counted;
        internal bool _upgraded;
        internal bool _canceled;
        internal bool _close;

        public HttpRequest  Request  { get; private set; }
        public HttpResponse Response { get; private set; }

        /// <summary>
        /// Raised when the transaction ends before its response is complete (connection lost or
        /// <see cref="Cancel"/>).
        /// </summary>
        public event Action<HttpTransaction> Canceled;

        internal HttpTransaction(HttpServer._Connection connection, HttpRequest request)
        {
            _connection = connection;
            Request = request;
            Response = new HttpResponse(this);
        }

        /// <summary>
        /// Abandons the transaction and closes its connection.
        /// </summary>
        public void Cancel()
        {
            _connection.Dispose();
        }

        internal void _Cancel()
        {
            lock (_connection._server._lock)
            {
                if (_done.Task.IsCompleted)
                    return;
                _canceled = true;
            }

            _done.TrySetResult(false);

            var handler = Canceled;
            if (handler != null)
                _connection._server._DispatchCallback(() => handler(this));
        }

        internal void _Finish()
        {
            _done.TrySetResult(true);
        }
    }

    /// <summary>
    /// A piece of a body: of a request body handed to the reader, or of a response body the
    /// writer fills. <see cref="Complete"/> hands it back.
    /// </summary>
    public sealed class HttpBuffer
    {
        internal Action<HttpBuffer> _complete;

        public byte[] Buffer       { get; set; }
        public int    Offset       { get; set; }
        public int    Count        { get; set; }
        public bool   IsLastBuffer { get; set; }
        public bool   IsAbort      { get; set; }

        public void Complete()
        {
            var cb = _complete;
            _complete = null;
            if (cb != null)
                cb(this);
        }
    }

    public sealed class HttpRequest
    {
        readonly HttpServer._Connection _connection;

        public HttpMethod    Method         { get; private set; }
        public string        RawPath        { get; private set; }
        public string        Path           { get; private set; }
        public HttpQueryData QueryData      { get; private set; }
        public HttpHeaders   Headers        { get; private set; }
        public EndPoint      RemoteEndPoint { get { return _connection._remote; } }
        internal bool        IsHttp11       { get; private set; }

        /// <summary>
        /// The request's parameters: those of the query string, then those of a form body
        /// (application/x-www-form-urlencoded), as the remote file browser posts its "drive" and "path".
        /// </summary>
        public HttpQueryData Data { get; internal set; }

        public bool IsStreamingRequestBody { get { return _connection._HasBody; } }

        public string WebSocketSecKey
        {
            get { string s; return Headers.TryGetValue("Sec-WebSocket-Key", out s) ? s : null; }
        }

        HttpRequest(HttpServer._Connection connection)
        {
            _connection = connection;
            Headers = new HttpHeaders();
        }

        // parses "GET /path?query HTTP/1.1"; null when the line is not a request line of a known method
        internal static HttpRequest _Parse(string line, HttpServer._Connection connection)
        {
            var parts = line.Split(' ');
            if (parts.Length != 3 || !parts[2].StartsWith("HTTP/", StringComparison.Ordinal) || parts[1].Length == 0)
                return null;

            HttpMethod method;
            if (!char.IsLetter(parts[0][0]) || parts[0] != parts[0].ToUpperInvariant() || !Enum.TryParse(parts[0], true, out method))
                return null;

            var request = new HttpRequest(connection);
            request.Method = method;
            request.RawPath = parts[1];
            request.IsHttp11 = parts[2] != "HTTP/1.0";

            var target = parts[1];
            int q = target.IndexOf('?');
            request.Path = Uri.UnescapeDataString(q < 0 ? target : target.Substring(0, q));
            request.QueryData = new HttpQueryData(q < 0 ? null : target.Substring(q + 1));
            request.Data = request.QueryData;
            return request;
        }

        /// <summary>
        /// Hands the body to cb one buffer at a time: the next buffer comes after Complete() on
        /// the previous one, until one has IsLastBuffer set. A request without a body gives
        /// one empty last buffer.
        /// </summary>
        public void BeginStreamingRequestBody(Action<HttpBuffer> cb)
        {
            _connection._StreamBody(cb);
        }
    }

    public sealed class HttpResponse
    {
        readonly HttpTransaction _tx;
        internal bool _started;
        Action _cb_done;

        public HttpHeaders Headers     { get; private set; }
        public bool        GZipContent { get; set; }

        internal HttpResponse(HttpTransaction tx)
        {
            _tx = tx;
            Headers = new HttpHeaders();
        }

        public void SetHeader(string name, string value)
        {
            Headers.SetHeader(name, value);
        }

        public void Respond(HttpStatusCode status)
        {
            Respond(status, Array.Empty<byte>());
        }

        public void Respond(byte[] body)
        {
            Respond(HttpStatusCode.OK, body);
        }

        public void Respond(string body)
        {
            Respond(HttpStatusCode.OK, body);
        }

        public void Respond(HttpStatusCode status, string body)
        {
            if (Headers.ContentType == null)
                Headers.ContentType = "text/plain; charset=utf-8";
            Respond(status, Encoding.UTF8.GetBytes(body));
        }

        public void Respond(HttpStatusCode status, JDictionary body)
        {
            if (Headers.ContentType == null)
                Headers.ContentType = "application/json; charset=utf-8";
            Respond(status, Encoding.UTF8.GetBytes(JSON.JsonEncode(body)));
        }

        public void Respond(HttpStatusCode status, byte[] body)
        {
            string accept;
            if (GZipContent && body.Length > 0
                && _tx.Request.Headers.TryGetValue("Accept-Encoding", out accept)
                && accept.IndexOf("gzip", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                var ms = new MemoryStream();
                using (var gz = new GZipStream(ms, CompressionLevel.Fastest, true))
                    gz.Write(body, 0, body.Length);
                body = ms.ToArray();
                Headers.SetHeader("Content-Encoding", "gzip");
            }

            Headers.ContentLength = body.Length;
            var head = _Head(status);
            _ = _Send(async () =>
            {
                await _tx._connection._WriteRaw(head).ConfigureAwait(false);
                if (_tx.Request.Method != HttpMethod.Head && body.Length > 0)
                    await _tx._connection._WriteRaw(body).ConfigureAwait(false);
            });
        }

        /// <summary>
        /// Sends what remains of body; the response owns the stream and disposes it.
        /// </summary>
        public void Respond(HttpStatusCode status, Stream body)
        {
            if (body.CanSeek)
            {
                Respond(status, body, body.Length - body.Position);
                return;
            }

            var buffer = new byte[16384];
            BeginResponse(status, async buf =>
            {
                try
                {
                    int n = await body.ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(false);
                    buf.Buffer = buffer;
                    buf.Offset = 0;
                    buf.Count = n;
                    buf.IsLastBuffer = n == 0;
                }
                catch (IOException)
                {
                    buf.IsAbort = true;
                }
                buf.Complete();
            }, body.Dispose);
        }

        /// <summary>
        /// Sends the next tocopy bytes of body; the response owns the stream and disposes it.
        /// </summary>
        public void Respond(HttpStatusCode status, Stream body, long tocopy)
        {
            Headers.ContentLength = tocopy;
            var head = _Head(status);
            _ = _Send(async () =>
            {
                try
                {
                    await _tx._connection._WriteRaw(head).ConfigureAwait(false);
                    if (_tx.Request.Method == HttpMethod.Head)
                        return;

                    var buffer = new byte[16384];
                    while (tocopy > 0)
                    {
                        int n = await body.ReadAsync(buffer, 0, (int)Math.Min(buffer.Length, tocopy)).ConfigureAwait(false);
                        if (n == 0)
                            throw new IOException("stream ended " + tocopy + " bytes short");
                        await _tx._connection._Write(buffer, 0, n).ConfigureAwait(false);
                        tocopy -= n;
                    }
                }
                finally
                {
                    body.Dispose();
                }
            });
        }

        /// <summary>
        /// Starts a response whose body cb_buffer writes piece by piece: it is called with a buffer
        /// to fill and hand back with Complete(), again after each is sent, until one is the last
        /// (IsLastBuffer) or aborts the transaction (IsAbort). cb_done runs once the response has
        /// ended either way. Without a Content-Length header the body is sent chunked.
        /// </summary>
        public void BeginResponse(HttpStatusCode status, Action<HttpBuffer> cb_buffer, Action cb_done = null)
        {
            bool chunked = Headers.ContentLength == null && _tx.Request.IsHttp11;
            if (chunked)
                Headers.SetHeader("Transfer-Encoding", "chunked");
            else if (Headers.ContentLength == null)
                Headers.IsConnectionClose = true; // the end of the body is the end of the connection

            _cb_done = cb_done;
            _tx.Canceled += _ => _Done();

            var head = _Head(status);
            var connection = _tx._connection;
            bool nobody = _tx.Request.Method == HttpMethod.Head;

            _ = _Send(async () =>
            {
                await connection._WriteRaw(head).ConfigureAwait(false);
                if (nobody)
                    return;

                while (true)
                {
                    var buf = new HttpBuffer();
                    var filled = new TaskCompletionSource<HttpBuffer>(TaskCreationOptions.RunContinuationsAsynchronously);
                    buf._complete = b => filled.TrySetResult(b);
                    connection._server._DispatchCallback(() => cb_buffer(buf));

                    // ends when the buffer comes back, or the transaction is canceled
                    var ended = await Task.WhenAny(filled.Task, _tx._done.Task).ConfigureAwait(false);
                    if (ended != filled.Task)
                        return;

                    if (buf.IsAbort)
                    {
                        _tx.Cancel();
                        return;
                    }

                    if (buf.Count > 0)
                    {
                        if (chunked)
                            await connection._WriteRaw(Encoding.ASCII.GetBytes(buf.Count.ToString("X", CultureInfo.InvariantCulture) + "\r\n")).ConfigureAwait(false);
                        await connection._Write(buf.Buffer, buf.Offset, buf.Count).ConfigureAwait(false);
                        if (chunked)
                            await connection._WriteRaw(Encoding.ASCII.GetBytes("\r\n")).ConfigureAwait(false);
                    }

                    if (buf.IsLastBuffer)
                    {
                        if (chunked)
                            await connection._WriteRaw(Encoding.ASCII.GetBytes("0\r\n\r\n")).ConfigureAwait(false);
                        return;
                    }
                }
            });
        }

        void _Done()
        {
            var cb = _cb_done;
            _cb_done = null;
            if (cb != null)
                _tx._connection._server._DispatchCallback(cb);
        }

        /// <summary>
        /// Hands the connection to a WebSocket: the 101 answer is sent and frames flow through the
        /// callbacks from then on.
        /// </summary>
        public WebSocketConnection WebSocketUpgrade(Action<WebSocketMessage> cb_read, Action<WebSocketMessage> cb_write,
            Action<WebSocketClose> cb_close, Action<WebSocketPing> cb_ping, Action<WebSocketPing> cb_pong,
            int max_message_size = int.MaxValue)
        {
            if (_started)
                throw new InvalidOperationException("response already started");
            _started = true;

            _tx._upgraded = true;
            _tx._Finish();

            return new WebSocketConnection(_tx._connection, _tx.Request, cb_read, cb_write, cb_close, cb_ping, cb_pong, max_message_size);
        }

        // writes the response, then ends the transaction; a failed write closes the connection
        async Task _Send(Func<Task> write)
        {
            try
            {
                await write().ConfigureAwait(false);
                _tx._Finish();
                _Done();
            }
            catch (Exception exn)
            {
                if (!(exn is IOException || exn is System.Net.Sockets.SocketException || exn is ObjectDisposedException))
                    _tx._connection._server.ev_error("Error writing response", exn);
                _tx._connection.Dispose();
            }
        }

        byte[] _Head(HttpStatusCode status)
        {
            if (_started)
                throw new InvalidOperationException("response already started");
            _started = true;

            if (!_tx.Request.IsHttp11 || _tx.Request.Headers.IsConnectionClose)
                Headers.IsConnectionClose = true;
            _tx._close = Headers.IsConnectionClose;

            var sb = new StringBuilder();
            sb.Append("HTTP/1.1 ").Append((int)status).Append(' ').Append(_ReasonPhrase(status)).Append("\r\n");
            Headers.WriteTo(sb);
            sb.Append("\r\n");
            return Encoding.Latin1.GetBytes(sb.ToString());
        }

        // "InternalServerError" -> "Internal Server Error"
        static string _ReasonPhrase(HttpStatusCode status)
        {
            var name = status.ToString();
            var sb = new StringBuilder();
            for (int i = 0; i < name.Length; i++)
            {
                if (i > 0 && char.IsUpper(name[i]) && char.IsLower(name[i - 1]))
                    sb.Append(' ');
                sb.Append(name[i]);
            }
            return sb.ToString();
        }
    }
}
