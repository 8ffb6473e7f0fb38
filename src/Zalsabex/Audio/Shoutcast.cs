/*
 * Opens internet radio streams over a raw socket. ShoutcastHttpRequest sends a hand-built GET and
 * parses the status line and headers itself, leaving the stream at the first body byte. When
 * metadata was requested, ShoutcastStream wraps that body, strips the interleaved metadata blocks
 * and raises an event for each stream title. ShoutcastUtil maps the Content-Type header to a media
 * kind. Call GetResponse before using any header property or the response stream, because both are
 * filled only there, and pass IcyMetadataInterval to ShoutcastStream as its interval.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;

namespace Zalsabex.Audio
{
    /// <summary>
    /// One GET of an internet radio stream. Shoutcast servers answer "ICY 200 OK" instead of an
    /// HTTP status line, which HttpClient refuses, so the request is written and its head read here.
    /// </summary>
    public class ShoutcastHttpRequest : IDisposable
    {
        private readonly UserAgent _useragent;
        private readonly Uri _uri;
        private TcpClient _client;
        private Stream _stream;
        /// <summary>
        /// Lookups ignore case, so content-type matches whatever casing the server sends. A
        /// repeated header keeps its last value.
        /// </summary>
        private readonly Dictionary<string, string> _headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public ShoutcastHttpRequest(UserAgent useragent, string url)
        {
            _useragent = useragent;
            _uri = new Uri(url);
        }

        /// <summary>
        /// Asks the server to interleave metadata blocks with the audio (Icy-MetaData: 1).
        /// </summary>
        public bool SupportIcyMetadata { get; set; }

        public HttpStatusCode StatusCode { get; private set; }
        public bool IsIcyServer { get; private set; }
        public string ContentType => _Header("content-type");
        public string IcyName => _Header("icy-name");
        public string IcyDescription => _Header("icy-description");
        public string IcyUrl => _Header("icy-url");
        /// <summary>
        /// Some servers send a list such as "128,128", and only the first entry is parsed, giving
        /// 128. A missing or non-numeric value gives null.
        /// </summary>
        public int? IcyBitrate => int.TryParse(_Header("icy-br")?.Split(',')[0], out int v) ? v : null;
        /// <summary>
        /// Gives 0 when the header is absent or not a number, which means there are no metadata
        /// blocks to strip.
        /// </summary>
        public int IcyMetadataInterval => int.TryParse(_Header("icy-metaint"), out int v) ? v : 0;

        string _Header(string name) => _headers.TryGetValue(name, out var v) ? v : null;

        public void GetResponse()
        {
            _client = new TcpClient();
            _client.Connect(_uri.Host, _uri.Port);
            _stream = _client.GetStream();
            // For https, TLS is layered over the socket stream, and every later write and read
            // goes through the SslStream.
            if (_uri.Scheme == Uri.UriSchemeHttps)
            {
                var ssl = new SslStream(_stream);
                ssl.AuthenticateAsClient(_uri.Host);
                _stream = ssl;
            }

            var req = new StringBuilder();
            // HTTP/1.0 with Connection: close makes the server end the body by closing the
            // connection, so chunked encoding and keep-alive never have to be handled.
            req.Append("GET " + _uri.PathAndQuery + " HTTP/1.0\r\n");
            req.Append("Host: " + _uri.Authority + "\r\n");
            if (_useragent?.External != null)
                req.Append("User-Agent: " + _useragent.External + "\r\n");
            if (SupportIcyMetadata)
                req.Append("Icy-MetaData: 1\r\n");
            req.Append("Connection: close\r\n\r\n");
            var bytes = Encoding.ASCII.GetBytes(req.ToString());
            _stream.Write(bytes, 0, bytes.Length);
            _stream.Flush();

            // "ICY 200 OK" or "HTTP/1.1 200 OK"
            string status = _ReadLine() ?? throw new IOException("no response");
            // Splitting into at most three parts keeps the reason phrase whole: "ICY 200 OK" gives
            // "ICY", "200" and "OK".
            var parts = status.Split(' ', 3);
            if (parts.Length < 2 || !int.TryParse(parts[1], out int code))
                throw new IOException("invalid status line: '" + status + "'");
            StatusCode = (HttpStatusCode)code;
            IsIcyServer = parts[0] == "ICY";

            string line;
            // The head ends at the first empty line, or at end of stream when _ReadLine returns
            // null.
            while (!string.IsNullOrEmpty(line = _ReadLine()))
            {
                int colon = line.IndexOf(':');
                // Skips lines that have no colon or that start with one.
                if (colon <= 0) continue;
                string name = line.Substring(0, colon).Trim();
                _headers[name] = line.Substring(colon + 1).Trim();
                // A server that answers with an HTTP status line is still treated as ICY once any
                // icy- header appears.
                if (name.StartsWith("icy-", StringComparison.OrdinalIgnoreCase))
                    IsIcyServer = true;
            }
        }

        // The head is read a byte at a time so that nothing of the body is taken from the stream.
        string _ReadLine()
        {
            var sb = new StringBuilder();
            while (true)
            {
                int b = _stream.ReadByte();
                // At end of stream a partial line is still returned. The result is null only when
                // nothing was read.
                if (b < 0) return sb.Length > 0 ? sb.ToString() : null;
                if (b == '\n') break;
                // Each byte becomes one char, so non-ASCII header bytes are read as Latin-1 code
                // points.
                if (b != '\r') sb.Append((char)b);
            }
            return sb.ToString();
        }

        /// <summary>
        /// The body as it arrives, metadata blocks included when they were asked for.
        /// </summary>
        public Stream GetResponseStream() => _stream;

        public void Dispose()
        {
            _stream?.Dispose();
            _client?.Dispose();
        }
    }

    /// <summary>
    /// The audio of an ICY body: after every interval bytes of audio the server puts a length byte
    /// (in units of 16 bytes) and that much metadata, "StreamTitle='...';...". Reads return only
    /// audio; each title is handed to IcyMetadataReceived.
    /// </summary>
    public class ShoutcastStream : Stream
    {
        private readonly Stream _inner;
        private readonly int _interval;
        /// <summary>
        /// Counts the audio bytes left before the next metadata length byte. At 0, the next Read
        /// starts with a metadata block. The interval must be positive: with 0, every Read takes a
        /// length byte and then returns 0.
        /// </summary>
        private int _until_meta;

        public event IcyMetadataRecievedDelegate IcyMetadataReceived;

        public ShoutcastStream(Stream inner, int interval)
        {
            _inner = inner;
            _interval = interval;
            _until_meta = interval;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (_until_meta == 0)
            {
                // A length byte of 0 means no metadata this time. A length byte of 2 means 32
                // bytes of metadata follow.
                int len = _inner.ReadByte();
                if (len < 0) return 0;
                if (len > 0)
                {
                    var meta = new byte[len * 16];
                    // A metadata block cut short by end of stream is reported as end of stream.
                    if (_inner.ReadAtLeast(meta, meta.Length, false) != meta.Length) return 0;
                    // Blocks are padded with NULs to a multiple of 16 bytes, and the NULs are
                    // trimmed before parsing.
                    _OnMetadata(Encoding.UTF8.GetString(meta).TrimEnd('\0'));
                }
                _until_meta = _interval;
            }
            // The read is capped at _until_meta, so it never crosses into a metadata block. A
            // short read only lowers the count.
            int n = _inner.Read(buffer, offset, Math.Min(count, _until_meta));
            _until_meta -= n;
            return n;
        }

        void _OnMetadata(string meta)
        {
            const string key = "StreamTitle='";
            // For example, "StreamTitle='Artist - Song';StreamUrl='';" yields Artist - Song.
            // Without the closing "';", the last quote ends the title. If that quote lies before
            // the title's start, no event is raised.
            int start = meta.IndexOf(key, StringComparison.Ordinal);
            if (start < 0) return;
            start += key.Length;
            int end = meta.IndexOf("';", start, StringComparison.Ordinal);
            if (end < 0) end = meta.LastIndexOf('\'');
            if (end < start) return;
            IcyMetadataReceived?.Invoke(meta.Substring(start, end - start));
        }

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => false;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override void Flush() { }
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

        protected override void Dispose(bool disposing)
        {
            // The wrapper owns the inner stream and closes it along with itself.
            if (disposing) _inner.Dispose();
            base.Dispose(disposing);
        }
    }

    public static class ShoutcastUtil
    {
        /// <summary>
        /// The media type of a Content-Type value, parameters ignored; Unknown for anything else.
        /// </summary>
        public static ShoutcastMediaType GetMediaType(string contentType)
        {
            // A null content type makes the switch value null, which falls to default.
            // "audio/MPEG; charset=x" becomes audio/mpeg and gives Mp3.
            switch (contentType?.Split(';')[0].Trim().ToLowerInvariant())
            {
                case "audio/mpeg":
                case "audio/mp3":
                case "audio/mpg":
                    return ShoutcastMediaType.Mp3;
                case "audio/aac":
                case "audio/aacp":
                case "audio/x-aac":
                    return ShoutcastMediaType.Aac;
                case "audio/flac":
                case "audio/x-flac":
                    return ShoutcastMediaType.Flac;
                case "application/ogg":
                case "audio/ogg":
                    return ShoutcastMediaType.OggFlac;
                default:
                    return ShoutcastMediaType.Unknown;
            }
        }
    }
}
