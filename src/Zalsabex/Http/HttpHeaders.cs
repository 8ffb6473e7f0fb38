using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Net;
using System.Text;

namespace Zalsabex.Http
{
    public enum HttpMethod
    {
        Get,
        Head,
        Post,
        Put,
        Delete,
        Options,
    }

    public enum HttpStatusCode
    {
        OK                           = 200,
        NoContent                    = 204,
        PartialContent               = 206,
        MovedPermanently             = 301,
        NotModified                  = 304,
        BadRequest                   = 400,
        Unauthorized                 = 401,
        NotFound                     = 404,
        MethodNotAllowed             = 405,
        NotAcceptable                = 406,
        RequestedRangeNotSatisfiable = 416,
        InternalServerError          = 500,
        NotImplemented               = 501,
        BadGateway                   = 502,
        ServiceUnavailable           = 503,
    }

    /// <summary>
    /// Name/value pairs of a query string ("a=1&amp;b=2").
    /// </summary>
    public sealed class HttpQueryData : NameValueCollection
    {
        internal HttpQueryData(string query)
        {
            if (string.IsNullOrEmpty(query))
                return;

            foreach (var pair in query.Split('&'))
            {
                if (pair.Length == 0)
                    continue;

                int eq = pair.IndexOf('=');
                if (eq < 0)
                    Add(WebUtility.UrlDecode(pair), string.Empty);
                else
                    Add(WebUtility.UrlDecode(pair.Substring(0, eq)), WebUtility.UrlDecode(pair.Substring(eq + 1)));
            }
        }

        public bool Contains(string name)
        {
            return Get(name) != null;
        }
    }

    /// <summary>
    /// Headers of a request or a response. Names compare without regard to case; a header that
    /// comes more than once holds its values joined by ", ".
    /// </summary>
    public sealed class HttpHeaders
    {
        readonly Dictionary<string, string> _headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        readonly List<string> _order = new List<string>();

        internal void Add(string name, string value)
        {
            string existing;
            if (_headers.TryGetValue(name, out existing))
                _headers[name] = existing + ", " + value;
            else
                SetHeader(name, value);
        }

        public bool TryGetValue(string name, out string value)
        {
            return _headers.TryGetValue(name, out value);
        }

        public void SetHeader(string name, string value)
        {
            if (!_headers.ContainsKey(name))
                _order.Add(name);
            _headers[name] = value;
        }

        /// <summary>
        /// Sets a header whose name is already in its usual form.
        /// </summary>
        public void SetNormalizedHeader(string name, string value)
        {
            SetHeader(name, value);
        }

        internal void Remove(string name)
        {
            if (_headers.Remove(name))
                _order.RemoveAll(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
        }

        public long? ContentLength
        {
            get
            {
                string s;
                long l;
                if (TryGetValue("Content-Length", out s) && long.TryParse(s, NumberStyles.None, CultureInfo.InvariantCulture, out l))
                    return l;
                return null;
            }
            set
            {
                if (value == null)
                    Remove("Content-Length");
                else
                    SetHeader("Content-Length", value.Value.ToString(CultureInfo.InvariantCulture));
            }
        }

        public string ContentType
        {
            get { string s; return TryGetValue("Content-Type", out s) ? s : null; }
            set { SetHeader("Content-Type", value); }
        }

        /// <summary>
        /// The request's Range header, or null when it is absent or can't be parsed.
        /// </summary>
        public HttpRange Range
        {
            get
            {
                string s;
                if (!TryGetValue("Range", out s))
                    return null;
                try { return new HttpRange(s); }
                catch (FormatException) { return null; }
            }
        }

        public HttpContentRange ContentRange
        {
            get { string s; return TryGetValue("Content-Range", out s) ? new HttpContentRange(s) : null; }
            set { SetHeader("Content-Range", value.ToString()); }
        }

        public bool IsConnectionClose
        {
            get
            {
                string s;
                return TryGetValue("Connection", out s) && s.IndexOf("close", StringComparison.OrdinalIgnoreCase) >= 0;
            }
            set
            {
                if (value)
                    SetHeader("Connection", "close");
                else
                    Remove("Connection");
            }
        }

        internal bool IsChunked
        {
            get
            {
                string s;
                return TryGetValue("Transfer-Encoding", out s) && s.IndexOf("chunked", StringComparison.OrdinalIgnoreCase) >= 0;
            }
        }

        internal void WriteTo(StringBuilder sb)
        {
            foreach (var name in _order)
                sb.Append(name).Append(": ").Append(_headers[name]).Append("\r\n");
        }
    }
}
