using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Cache;
using System.Net.Http;
using System.Reflection;
using System.Text;
using Zalsabex;
using System.Threading;
using System.Threading.Tasks;

namespace Base;

public abstract partial class EasyHttp : IDisposable
{
    protected const int _NestedRequestLimit = 5;

    public static bool DebugLoggingEnabled { get; set; }
    public static bool DisableAutoRedirect { get; set; }

    /// <summary>
    /// Optional egress guard for caller supplied URLs. A destination
    /// address for which the predicate returns <see langword="true"/> is
    /// blocked. While it is set, the default backing API cannot be switched
    /// away from <see cref="BackingApi.HttpClient"/>.
    /// </summary>
    public static Func<IPAddress, bool> BlockedDestination {
        get => _blocked_destination;
        set {
            lock (_lock) {
                if (value != null && DefaultBackingApi != BackingApi.HttpClient)
                    throw new InvalidOperationException(
                        "an egress guard (BlockedDestination) requires the HttpClient backend");
                _blocked_destination = value;
            }
        }
    }
    private static Func<IPAddress, bool> _blocked_destination;

    public static IList<IUrlRewriter> UrlRewriters { get; set; } = new List<IUrlRewriter>();
    public static IDnsProvider DnsProvider { get; set; }

	protected static long _request_id = 0;

	private static object _lock = new object();
	private static EasyHttp __instance = Create();

	protected static readonly int[] _RedirectStatusCodes =
		new int[] { 307, 308, 301, 302 };

	public static string DefaultUserAgent = "Zalsabex";

	/// <summary>
	/// Select which web requests API to use when making HTTP requests.
	/// </summary>
	/// <remarks>
	/// <see cref="BackingApi.HttpClient"/> is a wrapper around the modern <see cref="System.Net.Http.HttpClient"/> API.
	/// <see cref="BackingApi.HttpWebRequest"/> is a wrapper around the older <see cref="System.Net.HttpWebRequest"/> API.
	/// </remarks>
	public enum BackingApi {
		/// <summary>
		/// Use <see cref="System.Net.Http.HttpClient"/> API for http backend requests.
		/// </summary>
		HttpClient,
		/// <summary>
		/// Use <see cref="System.Net.HttpWebRequest"/> API for http backend requests.
		/// </summary>
		HttpWebRequest
	}

	public static BackingApi DefaultBackingApi { get; private set; } = BackingApi.HttpClient;

	/// <summary>
	/// Change the default backing API used for http requests, see <see cref="EasyHttp.BackingApi"/>
	/// </summary>
	/// <remarks>
	/// Changing this value re-creates an HTTP class an the appropriate backing API for it.
	/// This is generally only recommended to be done once at server startup via a commond line fag.
	///
	/// This also can cancel all in progress http requests.
	///
	/// </remarks>
	/// <param name="new_type"> the new default backing API for HTTP requests in Easy <see cref="EasyHttp"/>.</param>
	public static void SetDefaultBackingApi(BackingApi new_type)
	{
		// Swapping and disposing under the lock keeps two concurrent switches from each disposing
		// the other's new instance. Requests already running on the old instance may be cancelled
		// by its disposal.
		lock (_lock) {
			// The guard check runs under the lock, so a guarded process can never reach the switch
			// below; only the HttpClient backend is built with the guard in mind here.
			if (new_type != BackingApi.HttpClient && BlockedDestination != null)
				throw new InvalidOperationException(
					"cannot leave the HttpClient backend while an egress guard (BlockedDestination) is installed");
			// Setting the current value again is a no op, so the live instance is not recreated.
			if (DefaultBackingApi == new_type )
				return;
			Log.WriteDebug("[easyhttp] default backing API {0} -> {1}. This may cancel all in progress http requests", DefaultBackingApi, new_type);
			DefaultBackingApi = new_type;
			var new_instance = Create();
			var prev_instance = __instance;
			__instance = new_instance;
			prev_instance.Dispose();
		}
	}

	public static EasyHttp Create()
	{
		return CreateFor(Assembly.GetEntryAssembly());
	}

	internal static EasyHttp CreateFor(Assembly product)
	{
		if (DefaultBackingApi == BackingApi.HttpClient)
			return new HttpClientEasyHttp(ReportAndAllowCertificateErrorsAttribute.IsDeclaredBy(product)
				? CertificateValidation.ReportAndAllowErrors
				: CertificateValidation.Strict);
		if (DefaultBackingApi == BackingApi.HttpWebRequest)
			return new HttpWebRequestEasyHttp();
		throw new NotImplementedException($"{DefaultBackingApi} is not supported");
	}

	/// <summary>
	/// Registers an observer for the response header <paramref name="name"/>
	/// (case insensitive). After each completed request whose response carries
	/// that header, the observer is called with the response uri and the header
	/// value. Exceptions thrown by an observer are logged. Passing a null
	/// observer removes the registration.
	/// </summary>
    public static void ObserveResponseHeader(string name, Action<Uri, string> observer)
    {
        if (string.IsNullOrEmpty(name))
            throw new ArgumentException("a header name is required", nameof(name));
        // A null observer removes the name; registering again for a name replaces the earlier
        // observer, case insensitively.
        if (observer == null)
            _header_observers.TryRemove(name, out _);
        else
            _header_observers[name] = observer;
    }
	#region internals for header observation

    private static readonly ConcurrentDictionary<string, Action<Uri, string>> _header_observers
        = new ConcurrentDictionary<string, Action<Uri, string>>(StringComparer.OrdinalIgnoreCase);

    internal static void NotifyHeaderObservers(IHttpResult result)
    {
        if (_header_observers.IsEmpty || result == null)
            return;
        WebHeaderCollection headers;
        // Reading headers can throw when there is no response; that case simply skips observation.
        try { headers = result.Headers; }
        catch { return; } // no response headers (incomplete or transport failure) -> nothing to observe
        if (headers == null)
            return;
        Uri ret_uri;
        try { ret_uri = result.ResponseUri; }
        catch { ret_uri = null; }
        // Observers are looked up by header name, so each registered name gets at most one call
        // per request, with the value as the header collection reports it.
        foreach (var kv in _header_observers) {
            string value = headers[kv.Key];
            if (value == null)
                continue;
            // An observer failure is logged and does not stop the other observers or fail the
            // request.
            try { kv.Value(ret_uri, value); }
            catch (Exception ex)
            { Log.WriteWarning("[http] observer for {0} threw: {1}", kv.Key, ex.Message); }
        }
    }
	#endregion

    public static Task<IHttpResult> QueryAsync(HttpMethod method, Params p,
		CancellationToken canceltoken = default(CancellationToken),
		IAuthProvider auth = null)
    {
        return __instance.QueryInstanceAsync(method, p, canceltoken, auth);
    }

	public Task<IHttpResult> QueryInstanceAsync(HttpMethod method, Params p,
		CancellationToken canceltoken = default(CancellationToken),
		IAuthProvider auth = null)
	{
        // The whole request runs on the thread pool, so a caller's synchronous context is never
        // captured. Header observers run only after the request completes, including any redirects
        // followed by the backend.
        return Task.Run(async () => {
			var res = await QueryAsyncInternal(method, p, canceltoken, auth, 0);
			NotifyHeaderObservers(res);
			return res;
		});
	}

	/// <summary>
	/// Runs one request on the backing API; nestedrequestcount counts the redirects followed so far.
	/// </summary>
	protected abstract Task<IHttpResult> QueryAsyncInternal(HttpMethod method, Params p,
		CancellationToken canceltoken = default(CancellationToken),
		IAuthProvider auth = null, int nestedrequestcount = 0);

	protected static string BuildRequestUrl(Params p)
    {
        var url = p.Url;
        // Rewriters run before the query string is appended, so they see the url without the extra
        // parameters.
        if (p.RewriteUrl)
            url = ApplyUrlRewriters(url);
        if (p.UrlQueryString != null) {
            // Pairs with a null key or value are dropped, and if none remain the url is left
            // unchanged.
            var qs = p.UrlQueryString
                   .Where(x => x.Key != null && x.Value != null).ToList();
            // Pairs are appended with '&' when the url already has a '?', so rewritten or caller
            // supplied query strings are kept.
            if (qs.Count != 0) {
                // there may already be a query string on url
                if (url.Contains('?'))
                    url += "&";
                else
                    url += "?";
                url += string.Join("&", qs.Select(
					x => string.Format("{0}={1}",
						UrlEncoding.Encode(x.Key),
						UrlEncoding.Encode(x.Value))
				));
            }
        }
        return url;
	}

	protected static string ApplyUrlRewriters(string url)
	{
		// Rewriters run in list order and each sees the previous one's output; a rewriter
		// returning false leaves the url as it was.
		foreach (var rewriter in UrlRewriters) {
			string rewritten_url;
			if (rewriter.Rewrite(url, out rewritten_url))
				url = rewritten_url;
		}
		return url;
	}

	protected static string GetReadableByteSize(long? byteSize)
    {
        // Null, zero and negative sizes all read as "0 B".
        if (!byteSize.HasValue || byteSize <= 0)
            return "0 B";
        string[] suffixes = { "B", "KB", "MB", "GB", "TB" };
        long? size = byteSize;
        int counter = 0;
        // Integer division truncates at each step, e.g. 1536 bytes gives "1 KB" and 1048575 gives
        // "1023 KB".
        while (size >= 1024) {
            size /= 1024;
            counter++;
        }
        // Sizes of 1024 TB or more fall past the suffix table and are reported as invalid rather
        // than indexed.
        if (counter >= suffixes.Length)
            return $"invalid byte size {byteSize}";
        return $"{size} {suffixes[counter]}";
    }

	public sealed class DnsResult
    {
        public bool IsSuccess { get; set; }
        public IPAddress Address { get; set; }
        public DateTime Expiration { get; set; }
		public string Info { get; set; }

        public static readonly DnsResult Failure = new DnsResult();
    }

	public interface IDnsProvider
    {
        Task<DnsResult> Query(string hostname, CancellationToken canceltoken = default(CancellationToken));
    }

    public class Params
    {
        public string Url { get; set; }
        public Dictionary<string, string> UrlQueryString { get; set; }
        public Dictionary<string, string> Headers { get; set; }
        public Content Content { get; set; }

        public string AcceptType { get; set; }
        public string Authorization { get; set; }
        public DateTime? Date { get; set; }
        public string UserAgent { get; set; }
        public CookieContainer CookieJar { get; set; }

        public bool AllowGzipCompression { get; set; } = true;
        public bool KeepAlive { get; set; } = true;
        public TimeSpan? TimeOut { get; set; }
        public bool Trace { get; set; }
        public bool DisableProxy { get; set; }
        public RequestCachePolicy CachePolicy { get; set; }
        public int? MinConnectionLimit { get; set; }
        public string OverrideHost { get; set; }
        /// <summary>
        /// -1 means no start offset is requested.
        /// </summary>
        public long StartOffset { get; set; } = -1;
        public bool RewriteUrl { get; set; } = true;

        /// <summary>
        /// The copy shares its dictionaries, cookie jar and content with the original, so changing
        /// one of those affects both.
        /// </summary>
        public Params ShallowCopy() { return (Params)MemberwiseClone(); }

        public Params()
        {
            // Tracing defaults to on for every new parameter set.
            Trace = true;
        }
    }

    public interface IAuthProvider
    {
        /// <param name="method">The request method</param>
        /// <param name="url">The complete URL, including any query parameters.</param>
        /// <param name="contenthash">A hash of the content, in string form, or null if there is no content.</param>
        /// <param name="contenttype">The content type, in string form</param>
        /// <param name="set_header">A function or lambda which sets a specified HTTP header</param>
        /// <returns>True if the request can be signed, false otherwise.</returns>
        bool Authorize(string method, string url, string contenthash, string contenttype, Action<string, string> set_header);
        string GetContentHash(Stream s);
    }

    public interface IUrlRewriter
    {
        /// <param name="url">The unmodified url</param>
        /// <param name="rewritten_url">The modified url, which the rewriter has selected,
        /// or null if the unmodified url should be used</param>
        /// <returns>True if a rewrite was made, false otherwise.</returns>
        bool Rewrite(string url, out string rewritten_url);
    }

    public abstract class Content
    {
        protected Content(string contenttype = null)
        {
            Headers = new Dictionary<string, string>();
            if (contenttype != null)
                Headers["Content-Type"] = contenttype;
        }
        public abstract Task CopyToStreamAsync(Stream dest);

        private long? _contentlength = null;
        public long? ContentLength { get {
                return _contentlength;
            } protected set
            {
                // Keeping the Content-Length header in step with the property means backends can
                // copy Headers without recomputing it.
                _contentlength = value;
                if (_contentlength.HasValue)
                    Headers["Content-Length"] = _contentlength.Value.ToString();
                else
                    Headers.Remove("Content-Length");
            }
        }

        public Dictionary<string, string> Headers { get; set; }
    }

    public class MultiPartContent : Content, IEnumerable<Content>
    {
        public MultiPartContent(string contenttype = null) : base(null)
        {
            // A fresh random boundary per object keeps the separator unlikely to occur inside any
            // part's bytes.
            _boundary = Guid.NewGuid().ToString("N");
            Headers["Content-Type"] = string.Format("{0}; boundary=\"{1}\"",
				contenttype ?? "multipart/mixed", _boundary);
        }

        public void Add(Content content) { _contents.Add(content); }
        public void Remove(Content content) { _contents.Remove(content); }
        public void RemoveAt(int idx) { _contents.RemoveAt(idx); }
        public Content this[int idx] { get => _contents[idx]; }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return GetEnumerator();
		}
		public IEnumerator<Content> GetEnumerator() {
			return _contents.GetEnumerator();
		}


		public override async Task CopyToStreamAsync(Stream dest)
        {
            var part_headers = new StringBuilder();
            foreach (var c in _contents) {
                // Each part starts with CRLF, the boundary and its own headers, then a blank line
                // before its body.
                part_headers.AppendFormat("\r\n--{0}\r\n", _boundary);
                foreach (var header in c.Headers)
                    part_headers.AppendFormat("{0}: {1}\r\n", header.Key, header.Value);
                part_headers.AppendFormat("\r\n");
                var hbuf = Encoding.UTF8.GetBytes(part_headers.ToString());
                await dest.WriteAsync(hbuf, 0, hbuf.Length);
                await c.CopyToStreamAsync(dest);
                part_headers.Clear();
            }
            // The closing boundary has a trailing "--", marking the end of the multipart body.
            part_headers.AppendFormat("\r\n--{0}--\r\n", _boundary); // end boundary
            var buf = Encoding.UTF8.GetBytes(part_headers.ToString());
            await dest.WriteAsync(buf, 0, buf.Length);
            part_headers.Clear();
        }
        private List<Content> _contents = new List<Content> ();
        private string _boundary;
    }

    public class MultiPartFormContent : MultiPartContent
    {
        public MultiPartFormContent(string contenttype = "multipart/form-data") : base (contenttype) { }
        /// <summary>
        /// A name is written unquoted, so it should not contain spaces or semicolons; a filename is
        /// quoted.
        /// </summary>
        public void Add(Content content, string name, string filename = null)
        {
            if (filename == null)
                content.Headers["Content-Disposition"] = string.Format("form-data; name={0}", name);
            else
                content.Headers["Content-Disposition"] = string.Format("form-data; name={0}; filename=\"{1}\"", name, filename);
            Add(content);
        }
    }

    private class StreamContent : Content
    {
        protected StreamContent() : base(null) { }
        public StreamContent(Stream stream, string contenttype = null) : base(contenttype)
        {
            _stream = stream;
            // Content length is only known for seekable streams; otherwise it stays null and no
            // Content-Length header is set.
            if (stream.CanSeek) {
                _start = stream.Position;
                this.ContentLength = stream.Length - stream.Position;
            }
        }

        public override async Task CopyToStreamAsync(Stream dest)
        {
            // A non-seekable stream can be sent only once; a second send, such as a resend after a
            // redirect, throws instead of sending an empty body.
            if (_drained)
                throw new InvalidOperationException("Cannot resend a non-seekable stream body, the first send drained it. Buffer the content if it must survive a redirect.");
            await _stream.CopyToAsync(dest);
            // A seekable stream is rewound to where it stood at construction, not to zero, so the
            // same content object can be sent again with the same bytes.
            if (_stream.CanSeek)
                _stream.Position = _start;
            else
                _drained = true;
        }
        private Stream _stream;
        private long _start;
		private bool _drained;
	}


	private class BytesContent : Content
	{
		protected BytesContent() : base(null) { }
		public BytesContent(byte[] data, int offset, int length, string contenttype = null) : base(contenttype)
        {
            _data = data;
            _offset = offset;
            _length = length;
            ContentLength = _length;
        }

        public override async Task CopyToStreamAsync(Stream dest)
        {
            await dest.WriteAsync(_data, _offset, _length);
        }
        private byte[] _data;
		private int _offset;
		private int _length;
	}

    public static async Task<IHttpResult> GetAsync(Params p, CancellationToken token = default(CancellationToken), IAuthProvider auth = null)
    {
        return await EasyHttp.QueryAsync(HttpMethod.Get, p, token, auth);
    }

    public static async Task<IHttpResult> PostAsync(Params p, CancellationToken token = default(CancellationToken), IAuthProvider auth = null)
    {
        return await EasyHttp.QueryAsync(HttpMethod.Post, p, token, auth);
    }

    public static Content ContentFromBytes(byte[] buf, int offset = 0, int count = -1, string contenttype = null)
    {
        // A count of -1 means the rest of the buffer from offset, e.g. 10 bytes with offset 4
        // gives 6.
        if (count == -1)
            count = buf.Length - offset;
        return new BytesContent(buf, offset, count, contenttype);
    }
    public static Content ContentFromString(string str, string contenttype = null)
    {
        return ContentFromBytes(Encoding.UTF8.GetBytes(str), 0, -1, contenttype);
    }
    public static Content ContentFromStream(Stream s, string contenttype = null)
    {
        return new StreamContent(s, contenttype);
    }
    public static Content ContentFromPostForm(IEnumerable<KeyValuePair<string, string>> vals)
    {
        var sb = new StringBuilder();
        foreach (var pair in vals) {
            if (sb.Length > 0)
                sb.Append('&');
            // Keys and values are percent encoded, so '&' and '=' inside them cannot split fields.
            sb.AppendFormat("{0}={1}", Uri.EscapeDataString(pair.Key), Uri.EscapeDataString(pair.Value));
        }
        return ContentFromString(sb.ToString(), "application/x-www-form-urlencoded");
    }
    public static Content ContentFromPostForm(params string[] p)
    {
        // Arguments are key, value pairs; a pair with a null on either side is skipped, not sent
        // empty.
        if (p.Length % 2 != 0)
            throw new Exception("passed odd number of args");
        var coll = new List<KeyValuePair<string, string>>();
        for (int i = 0; i < p.Length; i += 2) {
            string k = p[i + 0], v = p[i + 1];
            if (k != null && v != null)
                coll.Add(new KeyValuePair<string, string>(k, v));
        }
        return EasyHttp.ContentFromPostForm(coll);
    }

    public static Content ContentFromJSON(JDictionary j)
    {
        return ContentFromString(j.ToOneLine(), "application/json");
    }

    // the names of SensitiveUrlParams plus "sk", each as a "name=" prefix
    public static readonly string[] UrlRedactParams
        = SensitiveUrlParams.Names.Select(n => n + "=").Append("sk=").ToArray();
    /// <summary>
    /// A copy of <paramref name="url"/> with the <b>values</b> of
    /// <see cref="UrlRedactParams"/> replaced by <c>xxxxxx</c>,
    /// for log and report use. Strict set keyed redaction, so no other
    /// part of the url (an ip:port, a host) is altered.
    /// </summary>
    public static string SanitizeUrl(string url)
    {
        StringBuilder sb = null;
        // Each listed name is redacted in turn over the result of the previous pass, so a url
        // carrying several sensitive parameters has all their values masked.
        foreach (string param in UrlRedactParams) {
            // Matching is a plain case insensitive substring search for "name=", so a longer
            // parameter name ending in a listed name, or the same text inside a path, is masked
            // too.
            int i = url.IndexOf(param, StringComparison.OrdinalIgnoreCase);
            if (i < 0)
                continue;
            if (sb == null)
                sb = new StringBuilder(url.Length);
            int from = 0;
            while (i >= 0) {
                int value_start = i + param.Length;
                // A value runs to the next '&' or to the end of the url, so a fragment after a
                // final sensitive value is masked with it. For example "a?sk=abc&b=1" becomes
                // "a?sk=xxxxxx&b=1".
                int value_end = url.IndexOf('&', value_start);
                if (value_end < 0)
                    value_end = url.Length;
                sb.Append(url, from, value_start - from);
                sb.Append("xxxxxx");
                from = value_end;
                // The search restarts after the masked value, so the inserted "xxxxxx" is never
                // scanned again and repeated occurrences of one name are each masked.
                i = url.IndexOf(param, value_end, StringComparison.OrdinalIgnoreCase);
            }
            sb.Append(url, from, url.Length - from);
            url = sb.ToString();
            sb.Clear();
        }
        return url;
    }

    public virtual void Dispose() { }
}
