/*
 * Sends RTSP/1.0 requests over one TCP connection and parses the replies. Connect, Request and
 * Dispose each queue their blocking socket work on the private context _cx. Each result is handed
 * back by posting the callback to the context captured from CallingThread.Current when the call
 * was made. A request writes its header block and optional body, then reads the reply headers byte
 * by byte up to the blank line, then reads exactly Content-Length body bytes. Any failure inside
 * Request calls Disconnect, which drops the stream, swaps in a new TcpClient and raises
 * Disconnected, so a later Connect can open a fresh socket.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

using Base;
using Eldelin;

namespace Zalsabex.Audio.AirPlay.Legacy
{
    class RTSPClientV1 : IDisposable
    {
        IPEndPoint _endpoint;
        /// <summary>
        /// Set only inside Dispose's queued work, so a second Dispose finds it true and does
        /// nothing.
        /// </summary>
        bool _isdisposed;
        /// <summary>
        /// Set by Disconnect and cleared by Connect, so Disconnected fires once per connection even
        /// if several failures call Disconnect.
        /// </summary>
        bool _disconnected;

        /// <summary>
        /// Replaced with a new instance on every Disconnect, because a closed TcpClient cannot be
        /// connected again.
        /// </summary>
        TcpClient _tcp = new TcpClient();
        /// <summary>
        /// Null means not connected: Connect only dials when it is null, and Request refuses to
        /// send without it.
        /// </summary>
        NetworkStream _netstream;
        /// <summary>
        /// Next CSeq value; it starts at 1, goes up by one for each request that gets past the
        /// connection check, and is not reset on reconnect.
        /// </summary>
        int _cseq = 1;
        ThreadPoolSynchronizationContext _cx = new ThreadPoolSynchronizationContext();

        public RTSPClientV1(IPEndPoint endpoint)
        {
            _endpoint = endpoint;
            // Started before any call can post work to it.
            _cx.Start();
        }
            
        public void Dispose()
        {
            // Queued on _cx like the other calls, so the socket is closed from the same context
            // that uses it.
            _cx.Post(() => {
                if (_isdisposed)
                    return;
                
                _isdisposed = true;
                
                try {
                    // Each close has its own empty catch, so a failure in one, or a null
                    // _netstream when Connect never succeeded, still lets the rest run.
                    _tcp.Close();
                }
                catch {
                }
                
                try {
                    _netstream.Close();
                }
                catch {
                }
                
                _cx.Stop();
            });
        }

        public void Disconnect()
        {
            if (_disconnected)
                return;
            
            _disconnected = true;

            try { _netstream?.Close(); } catch {}
            _netstream = null;
            try { _tcp.Close(); } catch {}
            _tcp = new TcpClient();

            // Raised on whatever thread called Disconnect; when Request fails, that is the _cx
            // context, not the caller's.
            if (Disconnected != null)
                Disconnected(this);
        }

        public event Action<RTSPClientV1> Disconnected;

        public IPEndPoint LocalEndPoint {
            get {
                // Socket.LocalEndPoint can throw exceptions in certain edge cases.
                try { return (IPEndPoint)_tcp.Client?.LocalEndPoint;  }
                catch (ObjectDisposedException) {}
                catch (SocketException) {}
                return null;
            }
        }

        public void Connect(ResultCallback cb_result)
        {
            // Captured on the caller's thread before posting, so the callback runs back on the
            // caller's context and not on _cx.
            var cx = CallingThread.Current;
            _cx.Post(() => {
                // Cleared here so that a failure on the new connection can raise Disconnected
                // again.
                _disconnected = false;
                
                // An existing stream counts as connected, so a second Connect is a no-op. This
                // success is posted to the caller's context, like the results below.
                if (_netstream != null) {
                    cx.Post(() => cb_result(Base.Status.Success));
                    return;
                }

                try {
                    // Blocking connect on _cx; a failure leaves _netstream null, so later Requests
                    // get NotConnected until a Connect succeeds.
                    _tcp.Connect(_endpoint);
                    _netstream = _tcp.GetStream();
                    cx.Post(() => cb_result(Base.Status.Success));
                }
                catch (SocketException e) {
                    Log.WriteWarning("[airplay/rtsp] SocketException while connecting to RTSP server: " + e.Message);
                    cx.Post(() => cb_result(Base.Status.NetworkError));
                }
                catch (System.IO.IOException e) {
                    Log.WriteWarning("[airplay/rtsp] IOException while connecting to RTSP server: " + e.Message);
                    cx.Post(() => cb_result(Base.Status.NetworkError));
                }
                catch(ObjectDisposedException e) {
                    Log.WriteWarning("[airplay/rtsp] ObjectDisposedException while connecting to RTSP server: " + e.Message);
                    cx.Post(() => cb_result(Base.Status.NetworkTimeout));
                }
                catch(Exception e) {
                    Log.WriteWarning("[airplay/rtsp] Exception while connecting to RTSP server: " + e);
                    cx.Post(() => cb_result(Base.Status.UnexpectedError));
                }
            });
        }
        
        public void Request(RTSPRequest request, ResultCallback<RTSPResponse> cb_result)
        {
            var cx = CallingThread.Current;
            _cx.Post(() => {
                try {
                    if (_netstream == null) {
                        // Reported through the callback as a status, not thrown, and nothing is
                        // closed.
                        cx.Post(() => cb_result(new Base.Status("NotConnected")));
                        return;
                    }

                    RTSPResponse response = new RTSPResponse();
                    
                    var sb = new StringBuilder();
                    // Request line, for example OPTIONS * RTSP/1.0, followed by the caller's
                    // headers in their enumeration order.
                    sb.Append(request.Method + " " + request.Path + " RTSP/1.0\r\n");

                    foreach (var h in request.Headers)
                        sb.Append(h.Key + ": " + h.Value + "\r\n");

                    // CSeq is added after the caller's headers and is incremented even if the send
                    // later fails, so the first request carries CSeq 1 and the next CSeq 2.
                    sb.Append("CSeq: " + _cseq++ + "\r\n");

                    byte[] data = null;
                    
                    // Binary Data wins when both bodies are set; StringData is sent as UTF-8.
                    if (request.Data != null)
                        data = request.Data;
                    else if (request.StringData != null)
                        data = Encoding.UTF8.GetBytes(request.StringData);

                    // The length is the byte count, not the character count: a StringData of "é"
                    // is one character but sends Content-Length: 2.
                    if (data != null)
                        sb.Append("Content-Length: " + data.Length + "\r\n");

                    sb.Append("\r\n");

                    if (!request.Quiet) {
                        if (request.Data != null)
                            Log.WriteTrace("[airplay/rtsp] REQUEST {0}\n    {1}\n{2}", _endpoint, sb.ToString().Replace("\r\n", "\n    "), request.Data.ToXxd(0, request.Data.Length));
                        else if (request.StringData != null)
                            Log.WriteTrace("[airplay/rtsp] REQUEST {0}\n    {1}\n{2}", _endpoint, sb.ToString().Replace("\r\n", "\n    "), request.StringData);
                        else
                            Log.WriteTrace("[airplay/rtsp] REQUEST {0}\n    {1}", _endpoint, sb.ToString().Replace("\r\n", "\n    "));
                    }

                    var b_headers = Encoding.UTF8.GetBytes(sb.ToString());
                    _netstream.Write(b_headers, 0, b_headers.Length);

                    if (data != null)
                        _netstream.Write(data, 0, data.Length);

                    // Flushed before reading, so the whole request is sent before the client waits
                    // on the reply.
                    _netstream.Flush();

                    // The header buffer starts at 32 KiB and doubles each time it fills.
                    var b = new byte[32 * 1024];

                    var b_ix = 0;
                
                    // read headers
                    do {
                        if (b_ix == b.Length) {
                            var bigger = new byte[b.Length * 2];
                            b.CopyTo(bigger, 0);
                            b = bigger;
                        }
                    
                        // Headers are read one byte at a time so that no body bytes are consumed
                        // past the blank line; end of stream throws, which ends in
                        // UnexpectedError.
                        int r = _netstream.ReadByte();
                        if (r < 0)
                            throw new Exception("short read");

                        // The loop stops once more than four bytes have been read and the last
                        // four are CR LF CR LF.
                        b[b_ix++] = (byte)r;
                    } while (b_ix <= 4 || (b[b_ix - 1] != '\n' || b[b_ix - 2] != '\r' || b[b_ix - 3] != '\n' || b[b_ix - 4] != '\r'));


                    // Empty entries are dropped, so the final blank line yields no entry and
                    // lines[0] is the status line.
                    var lines = Encoding.UTF8.GetString(b, 0, b_ix).Split(_crlf, StringSplitOptions.RemoveEmptyEntries);

                    // At most three parts, so a status text with spaces stays whole: RTSP/1.0 454
                    // Session Not Found gives Status 454 and StatusText Session Not Found.
                    var h1 = lines[0].Split(_space, 3, StringSplitOptions.RemoveEmptyEntries);

                    string proto = h1[0];
                    // A wrong protocol, like a missing colon or a negative Content-Length below,
                    // throws FormatException, which the general catch turns into UnexpectedError
                    // after Disconnect.
                    if (proto != "RTSP/1.0")
                        throw new FormatException("invalid protocol: '" + proto + "'");

                    response.Status = h1[1].ParseInt();

                    if (h1.Length > 2)
                        response.StatusText = h1[2];

                    for (int i = 1; i < lines.Length; i++) {
                        var l = lines[i];
                        // Split at the first colon only, so values that contain colons survive;
                        // the value is trimmed but the name is not, and a repeated name keeps its
                        // last value.
                        int j = l.IndexOf(':');
                        if (j == -1)
                            throw new FormatException("invalid header");

                        var left = l.Substring(0, j);
                        var right = l.Substring(j + 1).Trim();
                        response.Headers[left] = right;
                    }

                    // Without Content-Length no body is read, and response.Data is left as
                    // RTSPResponse sets it.
                    if (response.Headers.TryGetValue("Content-Length", out var content_length_str)) {
                        int length = content_length_str.ParseInt();
                        if (length < 0)
                            throw new FormatException("invalid content length");

                        // the body buffer grows with the bytes actually received
                        using (var body = new System.IO.MemoryStream()) {
                            // The chunk is capped at 32 KiB, so Content-Length 50000 reads at most
                            // 32768 bytes per call until 50000 arrive; a length of 0 skips the
                            // loop and gives an empty Data.
                            var chunk = new byte[Math.Min(length, 32 * 1024)];
                            while (length > 0) {
                                int r = _netstream.Read(chunk, 0, Math.Min(length, chunk.Length));
                                if (r <= 0)
                                    throw new Exception("Short read");

                                body.Write(chunk, 0, r);
                                length -= r;
                            }
                            response.Data = body.ToArray();
                        }
                    }

                    if (!request.Quiet) {
                        Log.WriteTrace("[airplay/rtsp] RESPONSE Status={0} {1}", response.Status, response.StatusText);
                        Log.WriteTrace("[airplay/rtsp] Headers:\n    {0}\n", string.Join("\n    ", response.Headers.Select(x => x.Key + ": " + x.Value)));
                        // If decoding the body as StringData throws, the catch logs it as a hex
                        // dump instead.
                        try {
                            var s = response.StringData;
                            if (s != null && s.Length > 0)
                                Log.WriteTrace("[airplay/rtsp] Data:\n{0}", s);
                        }
                        catch {
                            if (response.Data != null && response.Data.Length > 0)
                                Log.WriteTrace("[airplay/rtsp] Data:\n{0}", response.Data.ToXxd(0, response.Data.Length));
                        }
                    }

                    // Read after the exchange so callers see the local address this connection
                    // used; it is null if the socket is already gone.
                    response.LocalEndPoint = LocalEndPoint;
                    cx.Post(() => cb_result(response));
                }
                catch (SocketException e) {
                    // Each failure drops the connection first, so a partly read reply is not left
                    // on a reused stream, then reports the same status mapping as Connect.
                    this.Disconnect();
                    Log.WriteWarning("[airplay/rtsp] SocketException in RTSP request: " + e.Message);
                    cx.Post(() => cb_result(Base.Status.NetworkError));
                }
                catch (System.IO.IOException e) {
                    this.Disconnect();
                    Log.WriteWarning("[airplay/rtsp] IOException in RTSP request: " + e.Message);
                    cx.Post(() => cb_result(Base.Status.NetworkError));
                }
                catch(ObjectDisposedException e) {
                    this.Disconnect();
                    Log.WriteWarning("[airplay/rtsp] ObjectDisposedException in RTSP request: " + e.Message);
                    cx.Post(() => cb_result(Base.Status.NetworkTimeout));
                }
                catch(Exception e) {
                    this.Disconnect();
                    Log.WriteWarning("[airplay/rtsp] Exception in RTSP request: " + e);
                    cx.Post(() => cb_result(Base.Status.UnexpectedError));
                }
            });
        }

        private static readonly string[] _crlf = { "\r\n" };
        private static readonly char[] _space = { ' ' };
    }
}
