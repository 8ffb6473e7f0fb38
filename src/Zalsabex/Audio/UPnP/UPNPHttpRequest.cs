/*
 * Performs one minimal HTTP/1.0 exchange over a raw TcpClient. GetResponse connects and writes the
 * request line, the fixed headers, any appended headers and the optional body. It then reads the
 * response head byte by byte and parses the status line and the headers. GetResponseStream then
 * returns the stream positioned at the start of the body, and Dispose closes the connection.
 * Failures in connecting, sending and reading are wrapped in a private exception type, so callers
 * can catch them only as Exception.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Zalsabex.Audio.UPnP
{
    /// <summary>
    /// Use one instance for each request. Call AppendRequestHeader before GetResponse, and
    /// GetResponse before GetResponseStream.
    /// </summary>
    public class UPNPHttpRequest : IDisposable
    {
        private static readonly string[] _crlf = new[] {"\r\n"};
        private static readonly char[] _space = new char[] {' '};
        private static readonly char[] _colon = new char[] {':'};

        public UPNPHttpRequest(string url):this(new Uri(url))
        {
        }

        private class UPNPHttpRequestException : Exception
        {
            public UPNPHttpRequestException()
            {
            }

            public UPNPHttpRequestException(string s) : base(s)
            {
            }

            public UPNPHttpRequestException(string s, Exception inner) : base(s, inner)
            {
            }
        }

        private List<KeyValuePair<string, string>> _request_headers = new List<KeyValuePair<string, string>>();
        private List<KeyValuePair<string, string>> _response_headers = new List<KeyValuePair<string, string>>();

        public UPNPHttpRequest(Uri uri)
        {
            _uri = uri;
            // -1 means the response had no Content-Length header; the status stays 0 until a
            // response has been parsed.
            ContentLength = -1;
            StatusCode = 0;
        }

        public string ContentType { get; private set; }
        public string Location { get; private set; }
        public long ContentLength { get; private set; }
        public HttpStatusCode StatusCode { get; private set; }
        public string StatusMessage { get; private set; }

        private Uri _uri;
        private TcpClient _client;
        private NetworkStream _stream;
        private BufferedStream _readstream;
        private Stream _responsestream;

        /// <summary>
        /// Throws InvalidOperationException until GetResponse has parsed a response head.
        /// </summary>
        public Stream GetResponseStream()
        {
            if (_responsestream == null)
                throw new InvalidOperationException();
            return _responsestream;
        }

        /// <summary>
        /// Uri.Port is -1 for schemes that have no known default port, so those fall back to 80.
        /// </summary>
        private int _Port => _uri.Port > 0 ? _uri.Port : 80;

        public void GetResponse(string method)
        {
            GetResponse(method, null);
        }
        public void GetResponse ()
        {
            GetResponse("GET", null);
        }

        public void GetResponse(string method, byte[] reqdata)
        {
            try
            {
                // Opens a new connection on each call. With HTTP/1.0 and Connection: close, the
                // server marks the end of the body by closing the connection.
                _client = new TcpClient(_uri.Host, _Port);
                _stream = _client.GetStream();
            }
            catch (Exception ex)
            {
                throw new UPNPHttpRequestException("Error Connecting to " + _uri.Host + ":" + _Port, ex);
            }

            try
            {
                // The Host header carries only the host name, without the port.
                StringBuilder sb =
                    new StringBuilder(
                        method + " " + _uri.PathAndQuery + " HTTP/1.0" + "\r\n" +
                            "Host: " + _uri.Host + "\r\n" +
                            "Connection: close" + "\r\n" +
                            "User-Agent: Zalsabex" + "\r\n" +
                            (reqdata != null ? "Content-Length: " + reqdata.Length.ToString() + "\r\n" : "")
                    );
                foreach (KeyValuePair<string, string> kvp in _request_headers)
                    sb.Append(kvp.Key + ": " + kvp.Value + "\r\n");

                sb.Append("\r\n");

                _Write(sb.ToString());
                if (reqdata != null)
                    _Write(reqdata);
            }
            catch (Exception ex)
            {
                throw new UPNPHttpRequestException("Error sending http request", ex);
            }

            try
            {
                MemoryStream ms = new MemoryStream();
                _readstream = new BufferedStream(_stream);

                // The inner loop reads one line up to and including CR LF and counts its bytes.
                // The outer loop stops at a line of exactly 2 bytes, which is the blank line that
                // ends the head. For example, "HTTP/1.0 200 OK" plus CR LF counts 17, and the CR
                // LF that follows counts 2 and ends the loop.
                int cr_prev, cr_count;
                do
                {
                    cr_count = 0;
                    cr_prev = 0;
                    int ch = 0;
                    do
                    {
                        cr_prev = ch;
                        ms.WriteByte((byte) (ch = _readstream.ReadByte()));
                        // ReadByte returns -1 when the connection closes before the blank line,
                        // and reading then fails.
                        if (ch < 0)
                            throw new Exception("Premature End Of Stream");
                        ++cr_count;
                    } while (ch != '\n' || cr_prev != '\r');

                    // Why use / ignore this loop and counter ... Because some streams seem to send extraneous /
                    // premature / stray CRs.
                    // e.g. this might not properly hold CR LF CR LF ... but CR LF CR CR LF or even
                    // CR LF CR LF CR
                } while (cr_count != 2); 

                // Empty entries are dropped, so the blank closing line never becomes a header.
                string[] lines = Encoding.UTF8.GetString(ms.ToArray()).Split(_crlf, StringSplitOptions.RemoveEmptyEntries);

                // Splits into at most three parts so a reason phrase that contains spaces stays
                // whole. For example, "HTTP/1.1 404 Not Found" gives code 404 and the message "Not
                // Found".
                string[] statusline = lines[0].Trim().Split(_space, 3);

                StatusCode = (HttpStatusCode) int.Parse(statusline[1], CultureInfo.InvariantCulture);
                StatusMessage = statusline[2];

                for (int i = 1; i < lines.Length; ++i)
                {
                    // Splits at the first colon only, so values such as URLs keep their colons;
                    // lines without a colon are ignored. Every header is kept in order in
                    // ResponseHeaders. The three known headers also set their properties, and a
                    // repeated one overwrites the earlier value.
                    string[] nv = lines[i].Split(_colon, 2);
                    if (nv.Length == 2)
                    {
                        string key = nv[0].Trim();
                        string val = nv[1].Trim();
                        _response_headers.Add(new KeyValuePair<string, string>(key, val));
                        if (String.Compare(key, "content-length",StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            ContentLength = long.Parse(val, CultureInfo.InvariantCulture);
                        }
                        else if (String.Compare(key, "content-type", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            ContentType = val;
                        }
                        else if (String.Compare(key, "location", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            Location = val;
                        }
                    }
                }

                // This is the same BufferedStream that read the head, so any body bytes it had
                // already buffered past the blank line are still read first.
                _responsestream = _readstream;

            }
            catch (Exception ex)
            {
                throw new UPNPHttpRequestException("Error reading http response", ex);
            }
        }

        private void _Write(string str)
        {
            _Write(Encoding.UTF8.GetBytes(str));
        }

        private void _Write(byte[] bytes)
        {
            // Flushing after each write sends the head before the body and before the response is
            // read.
            _stream.Write(bytes, 0, bytes.Length);
            _stream.Flush();
        }

        #region IDisposable Members

        /// <summary>
        /// Both fields are set to null, so a second Dispose does nothing; exceptions raised while
        /// closing are ignored.
        /// </summary>
        public void Dispose()
        {
            if (_client != null)
            {
                try
                {
                    _client.Close();
                }
                catch
                {
                }
                _client = null;
            }
            if (_stream != null)
            {
                try
                {
                    _stream.Dispose();
                }
                catch
                {
                }
                _stream = null;
            }
        }

        #endregion

        /// <summary>
        /// The WebHeaderCollection only turns the enum into its standard header name; for example,
        /// HttpRequestHeader.ContentType becomes "Content-Type".
        /// </summary>
        public void AppendRequestHeader(HttpRequestHeader key, string val)
        {
            WebHeaderCollection names = new WebHeaderCollection();
            names.Add(key, string.Empty);
            _request_headers.Add(new KeyValuePair<string, string>(names.GetKey(0), val));
        }

        /// <summary>
        /// Returns the list itself, not a copy; GetResponse fills it.
        /// </summary>
        public IList<KeyValuePair<string, string>> ResponseHeaders
        {
            get { return _response_headers; }
        }
    }
}
