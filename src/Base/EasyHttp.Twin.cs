/*
 * Sends one HTTP request through HttpWebRequest and turns every outcome into an HttpResult,
 * including errors, timeouts and, when auto-redirect is off, redirect chains. Callers fill a
 * Params object and pass a Content body. QueryAsync (or GetAsync/PostAsync) runs
 * QueryAsyncInternal, which applies the static URL rewriters, appends the query string, optionally
 * resolves the host through DnsProvider, tunes the shared service point, signs with an
 * IAuthProvider, writes the body and reads the response. The static properties are process-wide
 * settings read on every request. Content subclasses write bodies directly into the request
 * stream.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Threading;
using System.Linq;
using System.Diagnostics;

namespace Base
{
	public class EasyHttp
	{
		public interface IUrlRewriter
		{
			// return true if rewriting took place.
			// set rewritten_url to the url that should be used instead of given url.
			bool Rewrite(string url, out string rewritten_url);
		}

		/// <summary>
		/// Rewriters run in list order and each sees the output of the previous one, so a later
		/// rewriter can rewrite an already rewritten url.
		/// </summary>
		public static IList<IUrlRewriter> UrlRewriters { get; set; } = new List<IUrlRewriter>();

		public interface IDnsProvider
		{
			// If hostname is can't be resolved, DnsResult.Failure should be returned.
			Task<DnsResult> Query(string hostname, CancellationToken canceltoken = default(CancellationToken));
		}

		public sealed class DnsResult
		{
			public bool IsSuccess { get; set; }
			public IPAddress Address { get; set; }
			public DateTime Expiration { get; set; }
			public string Info { get; set; }
			/// <summary>
			/// Shared instance with IsSuccess false and no address; QueryAsyncInternal falls back
			/// to the original host name whenever IsSuccess is false.
			/// </summary>
			public static readonly DnsResult Failure = new DnsResult();
		}

		public static IDnsProvider DnsProvider { get; set; }
		public static bool DebugLoggingEnabled { get; set; }
		/// <summary>
		/// When true, HttpWebRequest does not follow redirects and QueryAsyncInternal follows 301,
		/// 302, 307 and 308 itself, stripping credentials across origins.
		/// </summary>
		public static bool DisableAutoRedirect { get; set; }

		/// <summary>
		/// Incremented atomically per request so concurrent requests get distinct ids in log lines.
		/// </summary>
		static long _request_id = 0;

		public interface IAuthProvider
		{
			// return true if verification succeeds, false if
			// it does not, or if configuration error/
			bool Authorize(string method, string url, string contenthash, string contenttype, Action<string, string> set_header);

			// hashes and rewinds stream.
			string GetContentHash(Stream s);
		}

		public enum HttpMethod
		{
			Post,
			Put,
			Get,
			Delete,
			Head
		}

		public class Params
		{
			/// <summary>
			/// Trace defaults to true, so timing and failure logs are written unless a caller turns
			/// them off.
			/// </summary>
			public Params() { Trace = true; }

			public string Url { get; set; }
			public Dictionary<string, string> UrlQueryString { get; set; }
			public Dictionary<string, string> Headers { get; set; }
			public Content Content { get; set; } 
			public string AcceptType { get; set; }
			public string Authorization { get; set; }
			public DateTime? Date { get; set; }
			public string UserAgent { get; set; }
			public CookieContainer CookieJar { get; set; }
            public TimeSpan? TimeOut { get; set; }
			public bool Trace { get; set; }  // provide more debugging info
			public bool DisableProxy { get; set; }
			public System.Net.Cache.RequestCachePolicy CachePolicy { get; set; }
			public bool AllowGzipCompression { get; set; } = true;
			public bool KeepAlive { get; set; } = true;
			/// <summary>
			/// Any negative value means no Range header; 0 or more sends a Range request starting
			/// at that byte.
			/// </summary>
			public long StartOffset { get; set; } = -1;  // if set, this is offset of file to download.
			public int? MinConnectionLimit { get; set; }

            /// <summary>
            /// The copy shares the Headers and UrlQueryString dictionaries, the Content and the
            /// CookieJar with the original, so redirect handling replaces Headers with a new
            /// dictionary instead of editing it.
            /// </summary>
            public Params ShallowCopy()
            {
                return (Params)this.MemberwiseClone();
            }
		}
        
        const int _NestedRequestLimit = 5;
		/// <summary>
		/// nestedrequestcount is the redirect depth; it is 0 for the caller's request and grows by
		/// one for each manual redirect hop.
		/// </summary>
		static async Task<HttpResult> QueryAsyncInternal(HttpMethod method, Params p, CancellationToken canceltoken = default(CancellationToken), IAuthProvider auth = null, int nestedrequestcount=0)
		{
            var request_id = Interlocked.Increment(ref _request_id);
            Action<string> debug_log = (message) =>
            {
                if (DebugLoggingEnabled)
                    Log.WriteDebug($"[easyhttp] [{request_id}] {message}");
            };

            debug_log($"beginning {method.ToString()} request to {p.Url}");
			// POST and PUT get 600 seconds by default because they may upload bodies; other
			// methods get 120 seconds, unless Params.TimeOut overrides both.
			var timeout_duration = method == HttpMethod.Post || method == HttpMethod.Put ? TimeSpan.FromSeconds(600) : TimeSpan.FromSeconds(120);
			if(p.TimeOut!=null)
                timeout_duration = p.TimeOut.Value;
            // The timer starts now, so the time spent on DNS lookup, auth hashing and body upload
            // counts against the timeout.
            var timeout_cts = new CancellationTokenSource(timeout_duration);
			var timer = new System.Diagnostics.Stopwatch();
			timer.Start();
			// Placeholder so the catch handlers always have a non-null url to log and report, even
			// if the failure happens before p.Url is read.
			string url = "<<Unassigned>>";
			try
			{
				url = p.Url;

				foreach ( var r in UrlRewriters )
					if ( r.Rewrite(url, out var rewritten_url) )
						url = rewritten_url;

				// append url query string if present
				if ( p.UrlQueryString != null ) {
					var url_query = p.UrlQueryString.Where(x => x.Key != null && x.Value != null).ToList();
					if ( url_query.Count != 0 )
					{
						if ( url.IndexOf("?") >= 0 )
							url += "&";
						else
							url += "?";
						url += String.Join ( "&", url_query.Select ( x => String.Format ( "{0}={1}", Utils.UrlEncode ( x.Key ), Utils.UrlEncode ( x.Value ) ) ) );
					}
				}

				Uri uri;
				try
				{
					uri = new Uri(url);
				}
				catch(Exception e)
				{
					if(p.Trace)
						Log.WriteError("[easyhttp] error parsing url: {0}\n{1}", url, e);
					throw;
				}

				string overrideHost = null;
				// IP literals skip the lookup. On success the request connects to the resolved
				// address, while overrideHost keeps the original authority (host plus any
				// non-default port) for the Host header; on failure the name is left for normal
				// resolution.
				if ( DnsProvider != null && !IPAddress.TryParse ( uri.Host, out var _ ) ) {
					var dnsresult = await DnsProvider.Query ( uri.Host, canceltoken );
					if ( dnsresult.IsSuccess ) {
						overrideHost = uri.Authority;
						uri = new UriBuilder ( uri ) { Host = dnsresult.Address.ToString() }.Uri;
					}
				}

                // Grab the service point associated with this URI and bump the connection limit.
                // The connection limit must be atleast 2 to prevent a deadlock
                // (one for proxy detection, one for the web service call)
                // (note: This is an app-wide, static setting)
                var spoint = ServicePointManager.FindServicePoint(uri);
                // The limit is only raised, never lowered; with no MinConnectionLimit a limit of 2
                // becomes 4.
                int minConnectionLimit = p.MinConnectionLimit ?? 4;
                int origConnectionLimit = spoint.ConnectionLimit;
                if (origConnectionLimit < minConnectionLimit)
                    spoint.ConnectionLimit = minConnectionLimit;

                // turn off Expect100Continue, as it adds latency in cases where we know servers won't use 100-continue
                spoint.Expect100Continue = false;
                // override MaxIdleTime so we don't create lots of connections when posting frequently
                spoint.MaxIdleTime = 30000;
                // Connections are recycled after five minutes (300000 ms), so long-lived pooled
                // connections pick up DNS changes.
                spoint.ConnectionLeaseTimeout = 300000;

                // Setup request
                canceltoken.ThrowIfCancellationRequested();
                var req = (HttpWebRequest)WebRequest.Create(uri);

				// authorize header
				if ( auth != null )
				{
					// The body is hashed before it is sent, so the content is copied twice, once
					// into memory here and once into the request stream; Content types must
					// therefore be copyable more than once.
					var contenttype = "";
					string content_hash;
					if ( p.Content != null )
					{
						contenttype = p.Content.Headers.TryGetValue("Content-Type", out var vv) ? vv ?? "" : "";
						using ( var ms = new MemoryStream() )
						{
							await p.Content.CopyToStreamAsync(ms);
							ms.Position = 0;
							content_hash = auth.GetContentHash(ms);
						}
					}
					else
						content_hash = auth.GetContentHash(new MemoryStream());
					// The signer sees the upper-cased method and the final url after rewriting and
					// query-string appending, and adds its headers to the request through the
					// callback.
					auth.Authorize(method.ToString().ToUpperInvariant(), url, content_hash, contenttype, (string hdr, string val) => { req.Headers.Add(hdr, val); });
				}
				// The timeout aborts only while no response has arrived, but caller cancellation
				// aborts at any point. Both registrations are disposed when the block ends, so a
				// later timeout cannot abort a finished request.
				using ( timeout_cts.Token.Register(() => { if ( !req.HaveResponse ) req.Abort(); }) ) using ( canceltoken.Register(() => { req.Abort(); }) )
				{
					req.Method = method.ToString().ToUpper();
					req.KeepAlive = p.KeepAlive;

					if ( p.DisableProxy )
						req.Proxy = null;
                    if ( p.CachePolicy != null )
                        req.CachePolicy = p.CachePolicy;
					// Only GZip is enabled for automatic decompression, so a deflate-encoded
					// response body is returned undecoded.
					if(p.AllowGzipCompression)
						req.AutomaticDecompression = DecompressionMethods.GZip;

					if ( overrideHost != null )
						req.Host = overrideHost;

					// set request headers
					req.UserAgent = p.UserAgent ?? DefaultUserAgent;
					if ( p.CookieJar != null )
						req.CookieContainer = p.CookieJar;
					if ( p.Authorization != null )
						req.Headers.Add("Authorization", p.Authorization);
					if ( p.Date != null )
						req.Date = p.Date.Value;
					if(p.AcceptType != null)
						req.Accept = p.AcceptType;
					if ( p.StartOffset >= 0 )
						req.AddRange ( p.StartOffset );
					if ( p.Headers != null )
						foreach ( var hh in p.Headers )
						{
							if ( hh.Key != null && hh.Value != null )
								req.Headers.Add ( hh.Key, hh.Value );
						}
					if(p.Content != null)
					{
						if ( p.Content.Headers != null )
							foreach ( var c in p.Content.Headers )
							{
								if ( c.Key != null && c.Value != null )
								{
									// Content-Type and Content-Length are restricted headers on
									// HttpWebRequest and must go through its properties; adding
									// them with Headers.Add would throw.
									switch ( c.Key.ToLower() )
									{
										case "content-type":
											req.ContentType = c.Value;
											break;
										case "content-length":
											req.ContentLength = Convert.ToInt64 ( c.Value );
											break;
										default:
											req.Headers.Add ( c.Key, c.Value );
											break;
									}
								}
							}
						// write body of request
						canceltoken.ThrowIfCancellationRequested();
						// The Content-Length set above must match the bytes that CopyToStreamAsync
						// writes, or the request fails.
						using ( var requestStream = await Task<Stream>.Factory.FromAsync(req.BeginGetRequestStream, req.EndGetRequestStream, req) )
							await p.Content.CopyToStreamAsync ( requestStream );
					}
					else
					{
						// send a Content-Length header on POST/PUT even when there is no body
						if ( method == HttpMethod.Post || method == HttpMethod.Put )
							req.ContentLength = 0;
					}

					// when auto-redirect is disabled, redirects are followed manually below
					req.AllowAutoRedirect = !DisableAutoRedirect;

					canceltoken.ThrowIfCancellationRequested();
					// HttpWebRequest throws WebException for error status codes; such responses
					// are turned into results by the WebException handler below.
					var result = new HttpResult((HttpWebResponse) await Task<WebResponse>.Factory.FromAsync(req.BeginGetResponse, req.EndGetResponse, req  ) );
					timer.Stop();
					if ( p.Trace )
						Log.WriteDebug("[easyhttp] [{0}] {1} to {2} returned after {3} ms, status code: {4}, request body size: {5}", request_id, req.Method, url, timer.ElapsedMilliseconds, result.StatusCode, GetReadableByteSize(req.ContentLength));

					var redirect_codes = new int[] { 307, 308, 301, 302 };
					// Redirects are followed with the same method and content, except that 301 and 302
					// turn a POST into a GET without a body. The depth passed in
					// is checked before it is incremented, so at most six hops follow one call.
					if ( DisableAutoRedirect && Array.IndexOf(redirect_codes, result.StatusCode) >= 0 && result.Headers["Location"] != null && nestedrequestcount <= _NestedRequestLimit )
					{
						// The redirect target is resolved against the current url, so a relative
						// Location such as "/b" works; if it cannot be resolved, the raw header
						// value is used.
						var redirect_params = p.ShallowCopy();
						redirect_params.Url = Uri.TryCreate(new Uri(url), result.Headers["Location"], out var location_uri) ? location_uri.AbsoluteUri : result.Headers["Location"];
						var redirect_auth = auth;
						if ( !IsSameOrigin(url, redirect_params.Url) )
						{
							// credentials are only sent to the origin they were meant for
							redirect_params.Authorization = null;
							redirect_auth = null;
							// Only the Headers dictionary is filtered. Authorization,
							// Proxy-Authorization and Cookie entries are dropped
							// case-insensitively, and the original comparer is kept for the new
							// dictionary.
							if ( p.Headers != null )
								redirect_params.Headers = p.Headers
									.Where(h => !string.Equals(h.Key, "Authorization", StringComparison.OrdinalIgnoreCase)
										&& !string.Equals(h.Key, "Proxy-Authorization", StringComparison.OrdinalIgnoreCase)
										&& !string.Equals(h.Key, "Cookie", StringComparison.OrdinalIgnoreCase))
									.ToDictionary(h => h.Key, h => h.Value, p.Headers.Comparer);
						}
						if ( (result.StatusCode == 301 || result.StatusCode == 302) && method == HttpMethod.Post )
						{
							method = HttpMethod.Get;
							redirect_params.Content = null;
						}
						nestedrequestcount++;
						if ( p.Trace )
							Log.WriteDebug($"[easyhttp] [{request_id}] redirect detected, status code: {result.StatusCode}, redirect url: {redirect_params.Url}, depth: {nestedrequestcount}");
						// The recursive call gets a new request id and its own timeout, and its
						// result replaces this response.
						result = await QueryAsyncInternal(method, redirect_params, canceltoken, redirect_auth, nestedrequestcount);
					}
                    return result;
				}
			}
			catch(OperationCanceledException oce)
			{
				// Covers ThrowIfCancellationRequested and cancellation thrown from the DNS
				// provider.
				HttpFailure.Notify(url, oce);
				throw;  // caller expects a OperationCanceledException if canceltoken is canceled.
			}
			catch(System.Net.WebException we)
			{
				HttpFailure.Notify(url, we);
				// An abort caused by the caller's token is reported as cancellation rather than as
				// a failed result.
				if ( canceltoken.IsCancellationRequested )
				{
                    if ( p.Trace )
                        Log.WriteDebug($"[easyhttp] [{request_id}] {method.ToString().ToUpper()} to {url} canceled after {timer.ElapsedMilliseconds} ms");
                    throw new OperationCanceledException(we.Message, we, canceltoken);
				}
                // Aborting through the timeout registration surfaces as RequestCanceled, so that
                // status is also treated as a timeout and mapped to status code 998.
                if ( timeout_cts.IsCancellationRequested || we.Status == WebExceptionStatus.Timeout || we.Status == WebExceptionStatus.RequestCanceled )
				{
                    if ( p.Trace )
                        Log.WriteDebug($"[easyhttp] [{request_id}] {method.ToString().ToUpper()} to {url} timed out after {timer.ElapsedMilliseconds} ms");

					// Timeout.
					return new HttpResult("Request canceled due to timeout", 998);
                }
                // A non-success HTTP status arrives here with a response attached, and is returned
                // as a normal result carrying that status.
                if (we.Response != null)
                {
                    HttpResult resp = new HttpResult((HttpWebResponse)we.Response);
                    if ( p.Trace )
                        Log.WriteDebug($"[easyhttp] [{request_id}] {method.ToString().ToUpper()} to {url} returned after {timer.ElapsedMilliseconds} ms, status code: {resp.StatusCode}");
                    return resp;
                }

                if ( p.Trace )
					Log.WriteWarning($"[easyhttp] [{request_id}] {method.ToString()} {url} web exception without response: {we.Message} {we.InnerException?.Message}");
                // Failures with no response, such as connection or name-resolution errors, return
                // status code 999 with the exception text instead of throwing.
                return new HttpResult(we.ToString(), 999);
			}
			catch(Exception other)
			{
				if(p.Trace)
					Log.WriteWarning($"[easyhttp] {method.ToString()} {url} exception: {other.Message}");
				HttpFailure.Notify(url, other);
				// Any other exception, including a malformed url rethrown above, also becomes a
				// 999 result rather than propagating.
				return new HttpResult(other.ToString(), 999);
			}
		}

		static bool IsSameOrigin(string url, string location)
		{
			if ( !Uri.TryCreate(url, UriKind.Absolute, out var from) || !Uri.TryCreate(from, location, out var to) )
				return false;
			return Uri.Compare(from, to, UriComponents.SchemeAndServer, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0;
		}

		public static string DefaultUserAgent = "Zalsabex";

        /// <summary>
        /// Task.Run moves the synchronous setup, such as service point lookup and request creation,
        /// off the caller's thread.
        /// </summary>
        public static Task<HttpResult> QueryAsync(HttpMethod method, Params p, CancellationToken canceltoken = default(CancellationToken), IAuthProvider auth = null)
        {
            return Task.Run(() => QueryAsyncInternal(method, p, canceltoken, auth));
        }

		/// <summary>
		/// Uses integer division, so the value is truncated. For example 1536 divides once to 1 and
		/// gives "1 KB". Zero or negative sizes, including HttpWebRequest's -1 for an unset length,
		/// give "0 B".
		/// </summary>
		static string GetReadableByteSize(long byteSize)
		{
			if(byteSize <= 0)
				return "0 B";

			var byteSizes = new string[] { "B", "KB", "MB", "GB", "TB" };
			long copyByteSize = byteSize;
			for(var sizeIndex = 0; sizeIndex < byteSizes.Length; sizeIndex++)
			{
				if(copyByteSize >= 1024) copyByteSize /= 1024;
				else return $"{copyByteSize} {byteSizes[sizeIndex]}";
			}

			// Reached only for sizes of 1024^5 bytes or more, where every unit was consumed by
			// division.
			return $"invalid byte size {byteSize}";
		}

		public static async Task<HttpResult> GetAsync(Params p, CancellationToken token = default(CancellationToken), IAuthProvider auth = null)
		{
            return await EasyHttp.QueryAsync(HttpMethod.Get, p, token, auth);
		}

		public static async Task<HttpResult> PostAsync(Params p, CancellationToken token = default(CancellationToken), IAuthProvider auth = null)
		{
            return await EasyHttp.QueryAsync(HttpMethod.Post, p, token, auth);
        }

		/// <summary>
		/// Base for request bodies: subclasses write the bytes, and Headers carries the per-body
		/// headers that QueryAsyncInternal maps onto the request or a multipart section.
		/// </summary>
		public abstract class Content
		{
			public abstract Task CopyToStreamAsync(Stream dest);

			protected Content(string contenttype = null)
			{
				Headers = new Dictionary<string, string>();
				if(contenttype != null)
					Headers["Content-Type"] = contenttype;
			}

			private long? _contentlength;

			public long? ContentLength
			{
				get { return _contentlength; }
				// Keeps the Content-Length header in step with the property, so null removes the
				// header.
				protected set
				{
					_contentlength = value;
					if(_contentlength.HasValue)
						Headers["Content-Length"] = _contentlength.Value.ToString();
					else
						Headers.Remove("Content-Length");
				}
			}

			public Dictionary<string, string> Headers { get; set; }
		}

		/// <summary>
		/// Holds parts in insertion order; the parts' Headers are emitted as section headers, not
		/// request headers.
		/// </summary>
		public class MultiPartContent : Content, IEnumerable<Content>
		{
			string _boundary;

			List<Content> _contents = new List<Content>();

			public MultiPartContent(string contenttype = null) : base(null)
			{
				// A 32-hex-digit GUID serves as the boundary, and a new one is made for each
				// instance.
				_boundary = Guid.NewGuid().ToString("N");
				Headers["Content-Type"] = string.Format("{0}; boundary=\"{1}\"\r\n", contenttype ?? "multipart/mixed", _boundary);
			}

			public void Add(Content content)
			{
				_contents.Add(content);
			}

			public void Remove(Content content)
			{
				_contents.Remove(content);
			}

			public void RemoveAt(int idx)
			{
				_contents.RemoveAt(idx);
			}

			public Content this[int idx]
			{
				get { return _contents[idx]; }
			}

			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}

			public IEnumerator<Content> GetEnumerator()
			{
				return _contents.GetEnumerator();
			}

			/// <summary>
			/// Each part gets a CRLF, "--boundary", its header lines and a blank line, followed by
			/// its bytes. The body ends with CRLF "--boundary--" CRLF. No Content-Length is set, so
			/// the request uses HttpWebRequest's own handling of unknown length.
			/// </summary>
			public override async Task CopyToStreamAsync(Stream dest)
			{
				StringBuilder sb = new StringBuilder();
				foreach ( var content in _contents )
				{
					sb.AppendFormat ( "\r\n--{0}\r\n", _boundary );
					foreach ( var header in content.Headers )
						sb.AppendFormat ( "{0}: {1}\r\n", header.Key, header.Value );
					sb.AppendFormat ( "\r\n" );

					var s = sb.ToString();
					var buf = Encoding.UTF8.GetBytes ( s );
					await dest.WriteAsync ( buf, 0, buf.Length );	
					await content.CopyToStreamAsync( dest );
					sb.Clear();
				}

				sb.AppendFormat ( "\r\n--{0}--\r\n", _boundary );
				var end = sb.ToString();
				var endbuf = Encoding.UTF8.GetBytes ( end );
				await dest.WriteAsync( endbuf, 0, endbuf.Length );
				sb.Clear();
			}
		}

		public class MultiPartFormContent : MultiPartContent
		{
			public MultiPartFormContent(string contenttype = "multipart/form-data") : base(contenttype)  {  }
			/// <summary>
			/// Sets Content-Disposition on the part itself, replacing any earlier value; name is
			/// written unquoted and filename quoted.
			/// </summary>
			public void Add(Content content, string name, string filename = null)
			{
				if(filename == null)
					content.Headers["Content-Disposition"] = string.Format("form-data; name={0}", name);
				else
					content.Headers["Content-Disposition"] = string.Format("form-data; name={0}; filename=\"{1}\"", name, filename);
				Add(content);
			}
		}

		class StreamContent : Content
		{
			private Stream _stream;

			protected StreamContent() : base(null)   {   }

			public StreamContent(Stream stream, string contenttype  = null) : base(contenttype)
			{
				_stream = stream;
				// For a seekable stream the length counts from the current position; a
				// non-seekable stream leaves ContentLength null.
				if(stream.CanSeek)
					ContentLength = stream.Length - stream.Position;
			}

			/// <summary>
			/// Position is reset to 0 rather than to the starting position, so a second copy starts
			/// at the beginning of the stream.
			/// </summary>
			public override async Task CopyToStreamAsync(Stream dest)
			{
				await _stream.CopyToAsync(dest);

				// back to beginning, so content could be copied again.
				_stream.Position = 0;
			}
		}

		class BytesContent : Content
		{
			private byte[] _data;
			private int _offset;
			private int _length;

			protected BytesContent() : base(null) {   }

			public BytesContent(byte[] data, int offset, int length, string contenttype = null) : base(contenttype)
			{
				_data = data;
				_offset = offset;
				_length = length;
				// Sets the Content-Length header through the base setter, so the request length
				// always matches the slice written.
				ContentLength = _length;
			}

			public override async Task CopyToStreamAsync(Stream dest)
			{
				await dest.WriteAsync(_data, _offset, _length);
			}
		}

		/// <summary>
		/// A count of -1 means the whole buffer length, whatever the offset.
		/// </summary>
		public static Content ContentFromBytes(byte[] buf, int offset = 0, int count = -1, string contenttype = null)
		{
			if(count == -1)
				count = buf.Length;
			return new BytesContent(buf, offset, count, contenttype);
		}

		/// <summary>
		/// Encodes the string as UTF-8, so Content-Length is the byte count, not the character
		/// count.
		/// </summary>
		public static Content ContentFromString(string str, string contenttype = null)
		{
			var buf = Encoding.UTF8.GetBytes(str);
			return ContentFromBytes(buf, 0, -1, contenttype);
		}

		public static Content ContentFromStream(Stream s, string contenttype = null)
		{
			return new StreamContent(s, contenttype);
		}

		public static Content ContentFromPostForm(IEnumerable<KeyValuePair<string, string>> vals)
		{
			StringBuilder sb = new StringBuilder();
			foreach(var kv in vals)
			{
				if(sb.Length > 0)
					sb.Append('&');
				// Keys and values are percent-encoded with EscapeDataString and joined as k=v
				// pairs with '&'.
				sb.AppendFormat("{0}={1}", Uri.EscapeDataString(kv.Key), Uri.EscapeDataString(kv.Value));
			}
			return ContentFromString(sb.ToString(), "application/x-www-form-urlencoded");
		}

		public static Content ContentFromPostForm(params string[] p)
		{
			// Arguments are read as key, value pairs, so an odd count cannot be paired.
			if(p.Length % 2 != 0)
				throw new Exception("passed odd number of args");

			var list = new List<KeyValuePair<string, string>>();
			for(var i = 0; i < p.Length; i += 2)
			{
				// A pair whose key or value is null is skipped, not sent as empty.
				if ( p[ i+0] != null && p[i + 1] != null )
					list.Add(new KeyValuePair<string, string>(p[i + 0], p[i + 1]));
			}

			return ContentFromPostForm(list);
		}

		/// <summary>
		/// Serializes the object on one line and labels it application/json.
		/// </summary>
		public static Content ContentFromJSON(JDictionary j)
		{
			return EasyHttp.ContentFromString(j.ToOneLine(), "application/json");
		}
	}
}
