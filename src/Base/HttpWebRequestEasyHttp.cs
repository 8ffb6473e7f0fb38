using System;
using System.IO;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using Zalsabex;

namespace Base {
    /// <summary>
    /// WebRequest-based EasyHttp transport. Only cancellation through canceltoken is thrown;
    /// timeouts come back as status 998, and other transport failures as status 999 with the
    /// exception text as the body.
    /// </summary>
    public class HttpWebRequestEasyHttp : EasyHttp
    {
		/// <summary>
		/// Wraps either a live HttpWebResponse or an in-memory UTF-8 body built from a string, used
		/// for the synthetic 998/999 results.
		/// </summary>
		class HttpResult : HttpResultBase
		{
			int _statuscode;
			HttpWebResponse _resp;
			Stream _stream;
			WebHeaderCollection _headers;
			string _addressedhost;   // set when the request was proactively rewritten host -> IP; null otherwise
			string _resolvedhost;    // the IP that host resolved to for the addressed request (null if not enhanced)

			public override int StatusCode { get { return _statuscode; } }
			public override Uri ResponseUri { get { return _AsAddressed(_resp?.ResponseUri); } }
			public override WebHeaderCollection Headers { get { return _headers; } }
			/// <summary>
			/// Without a response this falls back to the in-memory body length, and it is 0 once
			/// disposed.
			/// </summary>
			public override long ContentLength { get { return _resp?.ContentLength ?? (_stream?.Length ?? 0); } }
			public override string ContentType { get { return _resp?.ContentType ?? ""; } }

			/// <summary>
			/// Keep the host-based Uri for callers once we internally re-wrote to an IP: callers
			/// must see the host, never the IP that the rewrite introduced. Only a response from the
			/// resolved IP of our addressed host is mapped back; any other response Uri is reported as delivered.
			/// </summary>
			Uri _AsAddressed( Uri responded)
			{
				if( responded == default || _resolvedhost == default || !string.Equals( responded.Host, _resolvedhost, StringComparison.OrdinalIgnoreCase))
					return responded;

				// Only the host is replaced; scheme, port, path and query stay as delivered.
				return new UriBuilder( responded){ Host = _addressedhost}.Uri;
			}
    		/// <summary>
    		/// Guards the handoff of _resp and _stream between GetStream and Dispose.
    		/// </summary>
    		object _stream_lock = new Object();

			public HttpResult(HttpWebResponse resp, string addressedhost = default, string resolvedhost = default)
			{
				_statuscode = (int)resp.StatusCode;
				_resp = resp;
				_addressedhost = addressedhost;
				_resolvedhost = resolvedhost;
				_headers = resp.Headers;
				_stream = resp.GetResponseStream();
			}

			/// <summary>
			/// Synthetic result with empty headers, so callers can index Headers without a null
			/// check.
			/// </summary>
			public HttpResult(string content, int statuscode)
			{
				_statuscode = statuscode;
				_resp = default;
				_headers = new WebHeaderCollection();
				_stream = new MemoryStream( System.Text.Encoding.UTF8.GetBytes(content));
			}

			/// <summary>
			/// After Dispose both fields are null, so this returns null.
			/// </summary>
			public override Stream GetStream()
			{
				lock( _stream_lock ) {
					if( _resp != null )
						return _resp.GetResponseStream();
					else
						return _stream;
				}
			}

			/// <summary>
			/// Fields are taken and cleared under the lock but disposed outside it. A second call
			/// finds nulls and does nothing, and dispose errors are swallowed.
			/// </summary>
			public override void Dispose()
			{
				HttpWebResponse resp;
				Stream stream;
				lock( _stream_lock ) {
					resp = _resp;
					_resp = null;

					stream = _stream;
					_stream = null;
				}

				if( resp != null)
					try { resp.Dispose();} catch { }

				if( stream != null)
					try { stream.Dispose();} catch { }
			}
		}

		/// <summary>
		/// nestedrequestcount is the manual-redirect depth; every hop recurses into this method
		/// with its own id, timeout and registrations.
		/// </summary>
		protected override async Task<IHttpResult> QueryAsyncInternal(HttpMethod method, Params p, CancellationToken canceltoken = default(CancellationToken), IAuthProvider auth = null, int nestedrequestcount = 0) {
			long request_id = Interlocked.Increment(ref _request_id);

            // let's be 100% sure DebugLoggingEnabled propertly gates this
	    if( EasyHttp.DebugLoggingEnabled )
            	Log.WriteDebug( "[easyhttp] [{0}] beginning {1} request to {2}",
				request_id, method.ToString(), SanitizeUrl(p.Url));

            // POST and PUT get 10 minutes and other methods 120 seconds, unless p.TimeOut is set.
            TimeSpan defaulttimeout;
            if (method == HttpMethod.Post || method == HttpMethod.Put)
                defaulttimeout = TimeSpan.FromMinutes(10);
            else
                defaulttimeout = TimeSpan.FromSeconds(120);

			TimeSpan timeout = p.TimeOut.HasValue ? p.TimeOut.Value : defaulttimeout;

            // since we're using a cancellation token to abort, the timeout gets its own token source
            CancellationTokenSource timeout_cts = new CancellationTokenSource(timeout);

			try {
				var timer = new Stopwatch();
				timer.Start();
				// Placeholder, so failure notifications raised before the URL is built still carry
				// a string.
				string url = "<<Unassigned>>";
				string url_sanitized = null;
				string addressedhost = default, resolvedhost = default;
				try {
					// WebRequest was designed for the desktop .net framework, and could block on Create or other operations that
					// synchronously resolve DNS records. To mitigate this, we explicitly resolve the host with our own DNS client
					// if DNSProvider is set (overriding the DNS servers used by Mono-runtime to an external server, to avoid
					// hitting router-level DNS provider that can be biased to the IP range in use)
					// we also set the host in the request headers to the domain name

					// and finally make some decisions about the default connection reuse behavior (enforced by ServicePointManager)
					// im going to guess that WebRequest.Create() resolves a ServicePoint here, based on findings in the following issue
					// only repro we've seen was when lots of users getting into this scenario at once and we ran into a cap on the max concurrent connects
					// configured in ServicePoint
					// we'll match the behavior of MONO (or maybe PCL impl?) which appears to target a min value of 4 in FindServicePoint for each http request.
					url = p.Url;
					// Holds the unbuilt URL until the built one is sanitized, so the catch blocks
					// have something to log if BuildRequestUrl throws.
					url_sanitized = url;
					url = EasyHttp.BuildRequestUrl(p);
					url_sanitized = EasyHttp.SanitizeUrl(url);

					Uri uri;
					try {
						uri = new Uri(url);
					} catch (Exception e) {
						if (p.Trace)
							Log.WriteError("[easyhttp] error parsing url: {0}\n{1}", url_sanitized, e);

						throw;
					}

					string overrideHost = null;
					// An explicit OverrideHost skips resolution, and hosts that are already IP
					// literals are never resolved.
					if (p.OverrideHost != null) {
						overrideHost = p.OverrideHost;
					}
					else if (DnsProvider != null && !IPAddress.TryParse(uri.Host, out _)) {
						// WebRequest was designed for the desktop .net framework, and can block on Create or other operations that
						//  synchronously resolve DNS records. To mitigate this, we explicitly resolve the host with our async
						//  DNS code, then generate a custom Uri object that references the retrieved IP address instead of the domain name.
						//  We emit a new Host header so the request makes it to its destination.

						DnsResult dns_result = await DnsProvider.Query( uri.Host, canceltoken);

						// found a record using SDNS, let's use it for connectivity
						if (dns_result.IsSuccess) {
							// Authority keeps a non-default port in the Host header, e.g.
							// "example.com:8443".
							overrideHost = uri.Authority;

							UriBuilder ub = new UriBuilder(uri);
							ub.Host = dns_result.Address.ToString();

							// proactive rewrite: addressed=the host-based uri (stays starturi), delivered=the IP uri
							addressedhost = uri.Host;
							uri = ub.Uri;
							resolvedhost = uri.Host;	// the IP we delivered for our addressed host
						}
					}

					// NOTE: this code may block a bit on Uri host name resolution
					ServicePoint servicePoint = ServicePointManager.FindServicePoint( uri);

					// attempt to open this service point with at least the configured minimum connection limit
					int ServicePointConnectionLimit = servicePoint.ConnectionLimit;
					// The shared ServicePoint limit is only ever raised, never lowered; the
					// default minimum is 4.
					int RequestedMinConnectionLimit = p.MinConnectionLimit.GetValueOrDefault(4);
					if (ServicePointConnectionLimit < RequestedMinConnectionLimit)
						servicePoint.ConnectionLimit = RequestedMinConnectionLimit;

					// These settings apply to the shared ServicePoint, so they affect every
					// request to this endpoint. Times are in milliseconds: 30 s idle and a 5 min
					// lease.
					servicePoint.Expect100Continue = false;
					servicePoint.MaxIdleTime = 30 * 1000;
					servicePoint.ConnectionLeaseTimeout = 5 * 60 * 1000;
					// DnsRefreshTimeout is NOT overridden (intentionally): its purpose is cache the IP of the web server (mitigating TFO proactive writes and cached IPs beyond TTL expiration)
					// DnsRefreshTimeout = timeout in milliseconds to refresh DNS entries for a given service point.  Default is 60000, or 60 seconds.
					canceltoken.ThrowIfCancellationRequested();

					var req = (HttpWebRequest)WebRequest.Create( uri);

					// With auth, the body is copied once here for hashing and again when sent, so
					// p.Content must allow being copied more than once.
					if (auth != null) {
						var contenttype = "";
						string ct;
						if (p.Content != null)
						{
							contenttype = p.Content.Headers.TryGetValue("Content-Type", out ct) ? (ct ?? "") : "";

							using (var ms = new MemoryStream()) {
								await p.Content.CopyToStreamAsync(ms);

								ms.Position = 0;

								ct = auth.GetContentHash(ms);
							}
						}
						else {
							// A request without a body is signed with the hash of an empty stream.
							ct = auth.GetContentHash(new MemoryStream());
						}

						// Signs the built host-based URL and the upper-case method, not the
						// IP-rewritten uri.
						auth.Authorize(method.ToString().ToUpperInvariant(), url, ct, contenttype, (hdr, val) => {
							req.Headers.Add(hdr, val);
						});
					}

					// first registration callback wins if we somehow get errors being reported in multiple threads
					using( timeout_cts.Token.Register(() => {
						// If the timeout already elapsed during DNS or hashing, Register runs this
						// immediately. Once a response has arrived, the timeout no longer aborts.
						if( !req.HaveResponse)
							req.Abort(); // this causes continuation on the receiving task (this one) to throw a WebException
					}, false))
					using (canceltoken.Register(() => {
						// Caller cancellation aborts unconditionally; the resulting WebException
						// is turned into OperationCanceledException below.
						req.Abort();
					}, false))
					{
						req.Method = method.ToString().ToUpper();

						// the  KeepAlive property appears to block on non-mono frameworks as it needs to target a "http 1.1" value when acqiring its lock resource   We may want to avoid this sort of call in the future.
						req.KeepAlive = p.KeepAlive;

						if (p.DisableProxy)
							req.Proxy = null;

						if (p.CachePolicy != null)
							req.CachePolicy = p.CachePolicy;

						if (p.AllowGzipCompression)
							req.AutomaticDecompression = System.Net.DecompressionMethods.GZip;

						if (overrideHost != null)
							req.Host = overrideHost;

						req.UserAgent = p.UserAgent ?? DefaultUserAgent;

						if (p.CookieJar != null)
							req.CookieContainer = p.CookieJar;

						if (p.Authorization != null)
							req.Headers.Add("Authorization", p.Authorization);

						if (p.Date.HasValue)
							req.Date = p.Date.Value;

						if (p.AcceptType != null)
							req.Accept = p.AcceptType;

						// A negative StartOffset sends no Range header; 0 or more requests bytes
						// from that offset onward.
						if (p.StartOffset >= 0)
							req.AddRange(p.StartOffset);

						if (p.Headers != null)
							foreach (var kvp in p.Headers)
								if (kvp.Key != null && kvp.Value != null)
									req.Headers.Add(kvp.Key, kvp.Value);

						if (p.Content != null) {
							if (p.Content.Headers != null)
								foreach (var kvp in p.Content.Headers)
									if (kvp.Key != null && kvp.Value != null) {
										// Content-Type and Content-Length must be set through
										// properties, because WebHeaderCollection rejects them on
										// a request. A non-numeric Content-Length throws and ends
										// up as a 999 result.
										switch (kvp.Key.ToLower()) {
											case "content-type":
												req.ContentType = kvp.Value;
												break;
											case "content-length":
												req.ContentLength = Convert.ToInt64(kvp.Value);
												break;
											default:
												req.Headers.Add(kvp.Key, kvp.Value);
												break;
										}
									}

							canceltoken.ThrowIfCancellationRequested();
							// All headers must be set before the request stream is opened.
							using (var requestStream = await Task<Stream>.Factory.FromAsync(req.BeginGetRequestStream, req.EndGetRequestStream, null)) {
								await p.Content.CopyToStreamAsync(requestStream);
							}
						}
						else if (method == HttpMethod.Post || method == HttpMethod.Put) {
							// POST and PUT without a body still send Content-Length: 0.
							req.ContentLength = 0;
						}

						req.AllowAutoRedirect = !DisableAutoRedirect;
						canceltoken.ThrowIfCancellationRequested();
                        var factory = Task<WebResponse>.Factory;

						// 4xx and 5xx statuses throw WebException and are handled below. With
						// auto-redirect off, 3xx arrives here as a normal response.
						var result = new HttpResult( (HttpWebResponse)( await factory.FromAsync( req.BeginGetResponse, req.EndGetResponse, null)), addressedhost, resolvedhost);
						timer.Stop();
						if (p.Trace) {
							Log.WriteDebug("[easyhttp] [{0}] {1} to {2} returned after {3} ms, status code: {4}, request body size: {5}",
								request_id, req.Method, url_sanitized, timer.ElapsedMilliseconds,
								result.StatusCode, GetReadableByteSize(req.ContentLength));
						}

                        // Follows only while depth is 0 through 5, so there are at most six manual
                        // hops; after that the 3xx result is returned to the caller.
                        if (DisableAutoRedirect && Array.IndexOf(_RedirectStatusCodes, result.StatusCode) >= 0 && result.Headers[HttpResponseHeader.Location] != null && nestedrequestcount <= 5) {
							// manual redirect: re-issue the request to the server indicatd by the Location header
							var params_nest = p.ShallowCopy();
							string loc = result.Headers[HttpResponseHeader.Location];
							// A relative Location is resolved against the reported response Uri,
							// or the request uri when there is none.
							var newloc = new Uri( result.ResponseUri ?? uri, loc);
							params_nest.Url = newloc.AbsoluteUri;		// server-generated; reuse its parsed components verbatim
							// The Location URL already carries its own query, so the original
							// UrlQueryString is dropped.
							params_nest.UrlQueryString = default;

							// Credentials and custom headers are only carried to the same host and port;
							// a relative Location resolves against the uri, whose host may be the resolved IP.
							var startloc = new Uri(url);
							if (!(string.Equals(newloc.Host, startloc.Host, StringComparison.OrdinalIgnoreCase) || string.Equals(newloc.Host, uri.Host, StringComparison.OrdinalIgnoreCase)) || newloc.Port != startloc.Port) {
								params_nest.Authorization = default;
								params_nest.Headers = default;
								auth = null;
							}

                            // If the new location's host name is an IP address, force adding the Host header, so the intended host is respected
							if (IPAddress.TryParse(newloc.Host, out _))
								params_nest.OverrideHost = (overrideHost ?? uri.Authority);

							// 301 and 302 turn a POST into a GET without a body, as the automatic redirect does.
							if ((result.StatusCode == 301 || result.StatusCode == 302) && method == HttpMethod.Post) {
								method = HttpMethod.Get;
								params_nest.Content = default;
							}

							nestedrequestcount++;
							if (p.Trace) {
								Log.WriteDebug("[easyhttp] [{3}] redirect detected, status code: {0}, redirect url: {1}, depth: {2}",
									result.StatusCode, LogRedaction.UrlForLog( params_nest.Url), nestedrequestcount, request_id);
							}

							// Disposed before recursing so the connection is released for the next
							// hop.
							result.Dispose();
							return await QueryAsyncInternal(method, params_nest, canceltoken, auth, nestedrequestcount);
						}

						// Leaving the using blocks removes both abort registrations, so reading
						// the body afterwards is bounded by neither the timeout nor canceltoken.
						return result;						
					}
				}
				catch (OperationCanceledException e) {
					// Raised by ThrowIfCancellationRequested or the DNS query; listeners are
					// notified, and then it is rethrown.
					HttpFailure.Notify( url, e);
					throw;
				}
				catch (WebException e) {
					// Stays SocketError.SocketError when the base exception is not a
					// SocketException, since the failed cast is swallowed.
					var socketerr = SocketError.SocketError;

					try {
						// pull out the underlying socket error from the web exception
						socketerr = ((SocketException)e.GetBaseException()).SocketErrorCode;
					}
					catch {
						// ignore
					}

					/*
						1. cancellationtoken can result in a WebException instance being bubbled up, which breaks handling code in many places across the product
							that does not look for the OperationCanceledException
						2. timeouts will result in consumers not knowing if the request worked or not. consumers may call iteratively assuming it failed.

						so a cancellation is rethrown as an OperationCanceledException that keeps the original as its InnerException,
						and a timeout is reported with its own status code
					 */


					if (canceltoken.IsCancellationRequested) {
						// canceled by the provided canceltoken
						var oce = new OperationCanceledException(e.Message, e, canceltoken);
						// Checked first, so caller cancellation wins even when the timeout also
						// elapsed.
						HttpFailure.Notify( url, oce);
						if (p.Trace)
							Log.WriteDebug("[easyhttp] [{3}] {0} to {1} canceled after {2} ms", method.ToString().ToUpper(), url_sanitized, timer.ElapsedMilliseconds, request_id);
						throw oce;
					}
					else if (timeout_cts.IsCancellationRequested || e.Status == WebExceptionStatus.Timeout || e.Status == WebExceptionStatus.RequestCanceled) {
						HttpFailure.Notify( url, e);
						if (p.Trace)
							Log.WriteDebug("[easyhttp] [{3}] {0} to {1} timed out after {2} ms", method.ToString().ToUpper(), url_sanitized, timer.ElapsedMilliseconds, request_id);

						return new HttpResult("Request canceled due to timeout", 998);
					}
					else if (e.Response != null) {
						HttpFailure.Notify( url, e);
						// An HTTP error status is returned as a normal result that owns the error
						// response.
						var result = new HttpResult( (HttpWebResponse)e.Response, addressedhost, resolvedhost);
						if (p.Trace)
							Log.WriteDebug("[easyhttp] [{4}] {0} to {1} returned after {2} ms, status code: {3}", method.ToString().ToUpper(), url_sanitized, timer.ElapsedMilliseconds, result.StatusCode, request_id);			

						return result;
					}
					else if (socketerr == SocketError.NetworkUnreachable || socketerr == SocketError.HostUnreachable) {
						// This branch does not notify HttpFailure; it only logs.
						if( p.Trace) {
							// quiet on a known-expected reachability drop; here it is the expected case (network unreachable/host unreachable).
							var nmsg = $"[easyhttp] [{request_id}] {method.ToString()} {url_sanitized} check network configuration: socketerr ({socketerr}): {e.Message}";
							if( NetworkFailures.IsExpected( e))
								Log.WriteDebug( nmsg);
							else
								Log.WriteWarning( nmsg);
						}

						return new HttpResult(e.ToString(), 999);
					}
					else {
						HttpFailure.Notify( url, e);
						if( p.Trace) {
							// quiet on a known-expected reachability drop; an OS WebException without a response is the shape of "can't reach this host right now" (distinct from the intent-carrying case above).
							var emsg = $"[easyhttp] [{request_id}] {method.ToString()} {url_sanitized} web exception without response: socketmsg ({socketerr}):  {e.Message} {e.InnerException?.Message}";
							if( NetworkFailures.IsExpected( e))
								Log.WriteDebug( emsg);
							else
								Log.WriteWarning( emsg);
						}
							
						return new HttpResult(e.ToString(), 999);
					}
				}
				catch (Exception e) {
					if (p.Trace) {
						// quiet on a known-expected transient-connection drop; a warning is reserved for real failures.
						if( NetworkFailures.IsExpected( e))
							Log.WriteDebug( $"[easyhttp] {method.ToString()} {url_sanitized} exception: {e.Message}");
						else
							Log.WriteWarning( $"[easyhttp] {method.ToString()} {url_sanitized} exception: {e.Message}");
					}
					HttpFailure.Notify( url, e);
					return new HttpResult(e.ToString(), 999);
				}
			}
			finally {
				// Runs on every outcome; each redirect hop disposes its own source.
				timeout_cts.Dispose();
			}
        }
    }
}
