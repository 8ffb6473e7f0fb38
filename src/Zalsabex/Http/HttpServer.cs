/*
 * Accepts TCP connections and turns each into a _Connection that parses HTTP/1.1 requests out of
 * one shared read buffer, handing each request as an HttpTransaction to HandleRequest through
 * _DispatchCallback. Requests on one connection are handled strictly one after another: the next
 * is read only after the current transaction finishes and any body the handler left unread has
 * been drained. One lock, _lock, guards the connection set, the in-flight transaction count and
 * both disposed flags. Subscribe HandleRequest and then call Start; Dispose stops the listener and
 * then closes every open connection outside the lock, which cancels their in-flight transactions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Zalsabex.Http
{
    /// <summary>
    /// HTTP/1.1 server on a TCP port. Every request is handed to <see cref="HandleRequest"/> as an
    /// <see cref="HttpTransaction"/>, on the synchronization context given (or the thread pool).
    /// Given a certificate, it serves HTTPS: each connection is a TLS server stream first.
    /// </summary>
    public class HttpServer : IDisposable
    {
        /// <summary>
        /// One lock shared by the server and all its connections, which take it as _server._lock:
        /// it guards _connections, _transactions and the disposed flags of both classes.
        /// </summary>
        internal readonly object _lock = new object();

        readonly int                 _port;
        readonly int                 _maxConcurrentTransactions;
        readonly IPAddress           _specificInterfaceAddress;
        readonly SynchronizationContext _synchronizationContext;
        /// <summary>
        /// Tried in order only when _port is 0; a nonzero _port ignores this range.
        /// </summary>
        readonly IEnumerable<int>    _portRange;
        readonly X509Certificate2    _certificate;

        TcpListener                  _listener;
        readonly HashSet<_Connection> _connections = new HashSet<_Connection>();
        /// <summary>
        /// Requests currently handed to handlers and not yet finished; _BeginTransaction compares
        /// it with _maxConcurrentTransactions and _EndTransaction lowers it.
        /// </summary>
        int                          _transactions;
        bool                         _isdisposed;

        /// <summary>
        /// Raised on the dispatch context for each admitted request; with no subscriber every
        /// request is answered 404.
        /// </summary>
        public event Action<HttpTransaction>   HandleRequest;
        public event Action<string>            DebugMessage;
        public event Action<string, Exception> ErrorMessage;

        /// <param name="port">port to listen on; 0 takes the first free port of portRange, or any free port</param>
        /// <param name="maxConcurrentTransactions">requests beyond this many in flight are answered 503</param>
        public HttpServer(int port, int maxConcurrentTransactions = 100, IPAddress specificInterfaceAddress = null,
            SynchronizationContext synchronizationContext = null, IEnumerable<int> portRange = null, X509Certificate2 certificate = null)
        {
            _port = port;
            _maxConcurrentTransactions = maxConcurrentTransactions;
            _specificInterfaceAddress = specificInterfaceAddress;
            _synchronizationContext = synchronizationContext;
            _portRange = portRange;
            _certificate = certificate;
        }

        /// <summary>
        /// Set by Start to the port actually bound, which for port 0 is the one the range or the OS
        /// picked.
        /// </summary>
        public int BoundPort { get; private set; }

        public void Start()
        {
            lock (_lock)
            {
                // Start after Dispose throws, because Dispose returns early once disposed and
                // would never stop a listener opened now.
                if (_isdisposed)
                    throw new ObjectDisposedException(nameof(HttpServer));

                var address = _specificInterfaceAddress ?? IPAddress.Any;

                // A fixed port, or port 0 with no range, binds directly; port 0 there asks the OS
                // for any free port.
                if (_port != 0 || _portRange == null)
                    _listener = _Listen(address, _port);
                else
                {
                    SocketException last = null;
                    // Ports are tried in order until one binds; for a range 8080 to 8082 with 8080
                    // taken, the exception from 8080 is kept and 8081 is used.
                    foreach (var port in _portRange)
                    {
                        try
                        {
                            _listener = _Listen(address, port);
                            break;
                        }
                        catch (SocketException exn)
                        {
                            last = exn;
                        }
                    }

                    // When every port failed the last failure is rethrown; an empty range throws
                    // AddressNotAvailable instead.
                    if (_listener == null)
                        throw last ?? new SocketException((int)SocketError.AddressNotAvailable);
                }

                BoundPort = ((IPEndPoint)_listener.LocalEndpoint).Port;
                ev_debug("listening on " + _listener.LocalEndpoint);

                // The accept loop runs without being awaited, so Start returns as soon as the port
                // is bound.
                _ = _AcceptLoop(_listener);
            }
        }

        static TcpListener _Listen(IPAddress address, int port)
        {
            var listener = new TcpListener(address, port);
            listener.Start();
            return listener;
        }

        /// <summary>
        /// Ends on ObjectDisposedException, which stopping the listener causes; a SocketException
        /// is reported and accepting goes on unless the server was disposed meanwhile.
        /// </summary>
        async Task _AcceptLoop(TcpListener listener)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync().ConfigureAwait(false);
                }
                catch (ObjectDisposedException) { return; }
                catch (SocketException exn)
                {
                    lock (_lock)
                    {
                        if (_isdisposed)
                            return;
                    }
                    ev_error("Error accepting connection", exn);
                    continue;
                }

                _Connection connection;
                lock (_lock)
                {
                    // A client accepted just as Dispose ran is closed here, since Dispose has
                    // already copied _connections and would never see it.
                    if (_isdisposed)
                    {
                        client.Dispose();
                        return;
                    }

                    connection = new _Connection(this, client);
                    _connections.Add(connection);
                }

                // Not awaited: each connection runs on its own, and its Dispose removes it from
                // _connections.
                _ = connection._Run();
            }
        }

        internal void ev_error(string message, Exception exn)
        {
            // Copied to a local so an unsubscribe between the null check and the call cannot leave
            // it null.
            var handler = ErrorMessage;
            if (handler != null)
                handler(message, exn);
        }

        internal void ev_debug(string message)
        {
            var handler = DebugMessage;
            if (handler != null)
                handler(message);
        }

        /// <summary>
        /// Runs cb on the given synchronization context, or on the thread pool, and reports any
        /// exception from cb through ErrorMessage instead of letting it escape onto that thread.
        /// </summary>
        internal void _DispatchCallback(Action cb)
        {
            SendOrPostCallback run = _ =>
            {
                try
                {
                    cb();
                }
                catch (Exception exn)
                {
                    ev_error("Error in HTTP callback", exn);
                }
            };

            if (_synchronizationContext != null)
                _synchronizationContext.Post(run, null);
            else
                ThreadPool.QueueUserWorkItem(_ => run(null));
        }

        // hands a parsed request to the handler; false when too many transactions are in flight
        bool _BeginTransaction(HttpTransaction tx)
        {
            lock (_lock)
            {
                // Check and increment share one lock so two connections can't both take the last
                // slot; with a limit of 100 and 100 in flight, the next request gets false and
                // _Run answers it 503.
                if (_transactions >= _maxConcurrentTransactions)
                    return false;
                _transactions++;
            }

            _DispatchCallback(() =>
            {
                var handler = HandleRequest;
                if (handler == null)
                {
                    tx.Response.Respond(HttpStatusCode.NotFound);
                    return;
                }

                try
                {
                    handler(tx);
                }
                catch (Exception exn)
                {
                    ev_error("Error handling " + tx.Request.Method + " " + tx.Request.RawPath, exn);
                    // A 500 can only be written while nothing of the response has been sent; once
                    // it has started, the status can no longer change.
                    if (!tx.Response._started)
                        tx.Response.Respond(HttpStatusCode.InternalServerError);
                }
            });
            return true;
        }

        void _EndTransaction()
        {
            // _Run calls this only for transactions _BeginTransaction counted, so requests
            // answered 503 never lower the count.
            lock (_lock)
                _transactions--;
        }

        public void Dispose()
        {
            List<_Connection> connections;
            lock (_lock)
            {
                if (_isdisposed)
                    return;
                // Set before the listener stops, so the accept loop sees the flag when its pending
                // accept fails and exits quietly.
                _isdisposed = true;

                if (_listener != null)
                    _listener.Stop();

                // A copy is taken because each connection's Dispose takes _lock and removes itself
                // from _connections; disposing outside the lock keeps the set from changing while
                // it is iterated.
                connections = new List<_Connection>(_connections);
            }

            foreach (var connection in connections)
                connection.Dispose();
        }

        /// <summary>
        /// One accepted TCP connection: reads requests one after the other, each after the
        /// previous response is written, until either side closes or a WebSocket takes it over.
        /// </summary>
        internal class _Connection : IDisposable
        {
            internal readonly HttpServer _server;
            internal readonly Stream     _stream;
            readonly TcpClient           _client;
            internal readonly EndPoint   _remote;

            const int _buffersize = 16384;
            /// <summary>
            /// Bytes read from the stream but not yet consumed: _readoff is the next unread byte
            /// and _readcount how many remain, shared by line and body reads so bytes past the
            /// headers are not lost.
            /// </summary>
            readonly byte[] _readbuf = new byte[_buffersize];
            int _readoff;
            int _readcount;

            // body of the current request
            long _bodyremaining;
            /// <summary>
            /// For a Content-Length body _bodyremaining counts bytes left in the whole body; for a
            /// chunked one it counts bytes left in the current chunk, and _bodydone turns true
            /// after the last chunk's trailers.
            /// </summary>
            bool _chunked;
            bool _bodydone;
            /// <summary>
            /// Set once a handler streams the body through _StreamBody; _Run then does not drain
            /// it, since its reads and the handler's would share the same buffer.
            /// </summary>
            internal bool _bodystreaming;

            HttpTransaction _current;
            bool _isdisposed;

            internal _Connection(HttpServer server, TcpClient client)
            {
                _server = server;
                _client = client;
                // The SslStream is only created here; _Run authenticates it before reading any
                // request.
                _stream = server._certificate == null ? client.GetStream() : new SslStream(client.GetStream(), false);
                _remote = client.Client.RemoteEndPoint;
            }

            internal async Task _Run()
            {
                try
                {
                    if (_stream is SslStream tls)
                        await tls.AuthenticateAsServerAsync(_server._certificate).ConfigureAwait(false);

                    while (true)
                    {
                        var request = await _ReadRequest().ConfigureAwait(false);
                        if (request == null)
                            break;

                        var tx = new HttpTransaction(this, request);
                        lock (_server._lock)
                        {
                            if (_isdisposed)
                                return;
                            _current = tx;
                        }

                        // Over the limit the request is answered 503 without reaching a handler,
                        // and the connection stays open for the next one.
                        if (!_server._BeginTransaction(tx))
                            tx.Response.Respond(HttpStatusCode.ServiceUnavailable);
                        else
                            tx._counted = true;

                        // The next request is not read until this transaction finishes, so
                        // responses go out in request order.
                        await tx._done.Task.ConfigureAwait(false);

                        if (tx._counted)
                            _server._EndTransaction();

                        if (tx._upgraded)
                            return; // the WebSocket owns the stream now

                        if (tx._canceled || tx._close)
                            break;

                        if (_bodystreaming && !_bodydone)
                            break; // body still being read by the handler: can't find the next request

                        // Body the handler didn't read is read and thrown away so the next read
                        // starts at the next request line; with Content-Length 10 and 4 bytes
                        // read, the other 6 are skipped.
                        byte[] skip = new byte[_buffersize];
                        while (await _ReadBody(skip, 0, skip.Length).ConfigureAwait(false) > 0) { }
                    }
                }
                catch (IOException) { }
                catch (SocketException) { }
                catch (ObjectDisposedException) { }
                catch (Exception exn)
                {
                    _server.ev_error("Error reading connection", exn);
                }

                // Reached on a clean close, a break or an error; the returns above, for a disposed
                // connection or a WebSocket upgrade, skip it.
                Dispose();
            }

            async Task<HttpRequest> _ReadRequest()
            {
                string line = await _ReadLine().ConfigureAwait(false);
                if (line == null)
                    return null;

                var request = HttpRequest._Parse(line, this);
                if (request == null)
                {
                    // A request line that doesn't parse is answered 400 and null is returned,
                    // which makes _Run end the connection.
                    await _WriteRaw(Encoding.ASCII.GetBytes("HTTP/1.1 400 Bad Request\r\nContent-Length: 0\r\nConnection: close\r\n\r\n")).ConfigureAwait(false);
                    return null;
                }

                while (true)
                {
                    line = await _ReadLine().ConfigureAwait(false);
                    if (line == null)
                        return null;
                    if (line.Length == 0)
                        break;

                    int colon = line.IndexOf(':');
                    // A header line without a colon, or starting with one, is skipped instead of
                    // failing the request.
                    if (colon <= 0)
                        continue;
                    request.Headers.Add(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim());
                }

                _chunked = request.Headers.IsChunked;
                // Chunked encoding takes precedence over Content-Length; with neither, the body is
                // empty, so a GET without those headers has _bodydone true at once.
                _bodyremaining = _chunked ? 0 : (request.Headers.ContentLength ?? 0);
                _bodydone = !_chunked && _bodyremaining == 0;
                _bodystreaming = false;

                // a form body is read here, so its fields are in the request's Data when it is handled
                if (request.Headers.ContentType != null && request.Headers.ContentType.StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase))
                {
                    var form = new MemoryStream();
                    byte[] buffer = new byte[_buffersize];
                    int n;
                    while ((n = await _ReadBody(buffer, 0, buffer.Length).ConfigureAwait(false)) > 0)
                        form.Write(buffer, 0, n);
                    // Data combines the query-string fields with the form fields, the form body
                    // decoded as UTF-8; the body is fully consumed, so the handler sees no body
                    // left.
                    request.Data = new HttpQueryData(null) { request.QueryData, new HttpQueryData(Encoding.UTF8.GetString(form.ToArray())) };
                }

                return request;
            }

            // a line ending in CRLF (or LF), without it; null at the end of the stream before any byte
            async Task<string> _ReadLine()
            {
                var line = new List<byte>();
                while (true)
                {
                    if (_readcount == 0 && !await _Fill().ConfigureAwait(false))
                    {
                        if (line.Count == 0)
                            return null;
                        throw new IOException("connection closed within a line");
                    }

                    while (_readcount > 0)
                    {
                        byte b = _readbuf[_readoff++];
                        _readcount--;

                        if (b == (byte)'\n')
                        {
                            if (line.Count > 0 && line[line.Count - 1] == (byte)'\r')
                                line.RemoveAt(line.Count - 1);
                            // Latin1 maps each byte to one char, so header bytes come through
                            // unchanged whatever their value.
                            return Encoding.Latin1.GetString(line.ToArray());
                        }
                        line.Add(b);
                    }
                }
            }

            /// <summary>
            /// Called only when the buffer is empty; reads up to 16384 bytes and returns false at
            /// the end of the stream.
            /// </summary>
            async Task<bool> _Fill()
            {
                _readoff = 0;
                _readcount = await _stream.ReadAsync(_readbuf, 0, _readbuf.Length).ConfigureAwait(false);
                return _readcount > 0;
            }

            async Task<int> _ReadRaw(byte[] buffer, int offset, int count)
            {
                if (_readcount == 0 && !await _Fill().ConfigureAwait(false))
                    throw new IOException("connection closed within a request body");

                // Never hands out more than is already buffered, so a read can return fewer bytes
                // than asked for.
                int n = Math.Min(count, _readcount);
                Buffer.BlockCopy(_readbuf, _readoff, buffer, offset, n);
                _readoff += n;
                _readcount -= n;
                return n;
            }

            /// <summary>
            /// Reads the next bytes of the current request's body; 0 once it has all been read.
            /// </summary>
            internal async Task<int> _ReadBody(byte[] buffer, int offset, int count)
            {
                if (_bodydone)
                    return 0;

                if (!_chunked)
                {
                    // The count is capped at _bodyremaining so bytes belonging to the next request
                    // are never returned as body.
                    int n = await _ReadRaw(buffer, offset, (int)Math.Min(count, _bodyremaining)).ConfigureAwait(false);
                    _bodyremaining -= n;
                    _bodydone = _bodyremaining == 0;
                    return n;
                }

                // At a chunk boundary the next size line is read first; a size of 0 ends the body
                // and 0 is returned.
                if (_bodyremaining == 0)
                {
                    await _NextChunk().ConfigureAwait(false);
                    if (_bodydone)
                        return 0;
                }

                int read = await _ReadRaw(buffer, offset, (int)Math.Min(count, _bodyremaining)).ConfigureAwait(false);
                _bodyremaining -= read;

                if (_bodyremaining == 0)
                {
                    await _ReadLine().ConfigureAwait(false); // CRLF after the chunk's data
                    // Reading the next size line at once lets _bodydone turn true together with
                    // the last data chunk, so that buffer can already carry IsLastBuffer.
                    await _NextChunk().ConfigureAwait(false);
                }
                return read;
            }

            // reads a chunk-size line; the last chunk (size 0) is followed by trailers and an empty line
            async Task _NextChunk()
            {
                string line = await _ReadLine().ConfigureAwait(false);
                if (line == null)
                    throw new IOException("connection closed within a chunked body");

                int semi = line.IndexOf(';');
                if (semi >= 0)
                    line = line.Substring(0, semi);

                long size;
                // Extensions after ';' are dropped and the size is hex, so "1a;x=y" means 26
                // bytes; a size that doesn't parse, or is negative, fails the connection.
                if (!long.TryParse(line.Trim(), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out size) || size < 0)
                    throw new IOException("bad chunk size: " + line);

                if (size > 0)
                {
                    _bodyremaining = size;
                    return;
                }

                while (true)
                {
                    line = await _ReadLine().ConfigureAwait(false);
                    // Trailer lines are read and ignored up to the empty line; the end of the
                    // stream also stops the loop.
                    if (string.IsNullOrEmpty(line))
                        break;
                }
                _bodydone = true;
            }

            internal bool _HasBody
            {
                get { return !_bodydone; }
            }

            internal void _StreamBody(Action<HttpBuffer> cb)
            {
                _bodystreaming = true;
                // Not awaited: each buffer is read asynchronously, and the next one is read only
                // after the handler completes the previous one.
                _ = _NextBodyBuffer(cb);
            }

            async Task _NextBodyBuffer(Action<HttpBuffer> cb)
            {
                var buf = new HttpBuffer();
                try
                {
                    var data = new byte[_buffersize];
                    int n = await _ReadBody(data, 0, data.Length).ConfigureAwait(false);

                    buf.Buffer = data;
                    buf.Offset = 0;
                    buf.Count = n;
                    buf.IsLastBuffer = _bodydone;
                }
                catch (Exception exn)
                {
                    // A dropped connection is expected and not reported; anything else is, and
                    // either way the connection is disposed, which cancels the current
                    // transaction.
                    if (!(exn is IOException || exn is SocketException || exn is ObjectDisposedException))
                        _server.ev_error("Error reading request body", exn);
                    Dispose();
                    return;
                }

                // The next read starts only when this buffer's _complete runs, and stops after the
                // last buffer, so reading follows the handler's pace.
                buf._complete = b =>
                {
                    if (!b.IsLastBuffer)
                        _ = _NextBodyBuffer(cb);
                };
                // The callback goes through the same dispatch as HandleRequest, so the handler
                // sees body buffers on the same context and its exceptions are reported.
                _server._DispatchCallback(() => cb(buf));
            }

            internal Task _WriteRaw(byte[] buffer)
            {
                // Writes go straight to the stream, the TLS one when a certificate is set, with no
                // buffering in this class.
                return _stream.WriteAsync(buffer, 0, buffer.Length);
            }

            internal Task _Write(byte[] buffer, int offset, int count)
            {
                return _stream.WriteAsync(buffer, offset, count);
            }

            public void Dispose()
            {
                HttpTransaction current;
                lock (_server._lock)
                {
                    if (_isdisposed)
                        return;
                    _isdisposed = true;
                    // Removed under the server lock so the server's Dispose, which copies
                    // _connections under that lock, sees a consistent set.
                    _server._connections.Remove(this);
                    current = _current;
                }

                // Closing the client makes a pending read or write in _Run fail, so its loop stops
                // through the catch blocks.
                try { _client.Dispose(); }
                catch { }

                // The transaction that was in flight is canceled outside the lock, after the
                // socket is already closed.
                if (current != null)
                    current._Cancel();
            }
        }
    }
}
