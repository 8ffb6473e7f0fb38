/*
 * Sends EasyHttp requests through HttpClient instances backed by SocketsHttpHandler and returns
 * each outcome as an IHttpResult, turning most failures into results instead of exceptions. Four
 * shared clients, one for each gzip and proxy combination, are created lazily. A request with a
 * cookie jar gets its own client, which is disposed after the call. QueryAsyncInternal builds an
 * HttpRequestMessage from Params and attaches per-request state through request options. It then
 * sends the request down a handler chain of telemetry, manual redirects and auth signing in front
 * of the socket handler, whose connect callback resolves and vets each destination address.
 * Timeouts become status 998, other failures 999, and the caller's own cancellation is rethrown.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Cache;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Base
{
    public class HttpClientEasyHttp : EasyHttp
    {
        /// <summary>Per-server connection cap used by the shared easyhttp handler.
        /// Overridable via ZALSABEX_easyhttp_max_connections_per_server; falls back to 64.</summary>
        private static int ReadMaxConnectionsPerServer()
        {
            int v;
            // A missing, non-numeric, zero or negative value gives 64. For example, "0" or "abc"
            // yield 64 and "16" yields 16.
            if (int.TryParse(Environment.GetEnvironmentVariable("ZALSABEX_easyhttp_max_connections_per_server"), out v) && v > 0)
                return v;
            return 64;
        }
        /// <summary>
        /// Read once when the type initializes, so changing the variable later has no effect. Every
        /// handler built by CreateHttpClient uses this cap.
        /// </summary>
        private static readonly int _MaxConnectionsPerServer = ReadMaxConnectionsPerServer();
        private static int _minconnlimit_warned;

        /// <summary>
        /// These keys carry per-request state from QueryAsyncInternal into the delegating handlers
        /// through HttpRequestMessage.Options. Clone copies every option onto each redirect hop.
        /// </summary>
        private static readonly HttpRequestOptionsKey<RequestTrace> TraceKey = new HttpRequestOptionsKey<RequestTrace>("zalsabex.easyhttp.trace");
        private static readonly HttpRequestOptionsKey<UrlState> UrlStateKey = new HttpRequestOptionsKey<UrlState>("zalsabex.easyhttp.urlstate");
        private static readonly HttpRequestOptionsKey<AuthContext> AuthContextKey = new HttpRequestOptionsKey<AuthContext>("zalsabex.easyhttp.authcontext");
        private static readonly HttpRequestOptionsKey<bool> RewriteUrlKey = new HttpRequestOptionsKey<bool>("zalsabex.easyhttp.rewriteurl");

        /// <summary>
        /// Copied into a handler when CreateHttpClient runs, so a change only reaches clients
        /// created afterwards. Shared clients that already exist keep the value they were built
        /// with.
        /// </summary>
        public static TimeSpan ConnectTimeout { get; set; } = TimeSpan.FromSeconds(30);

        /// <summary>
        /// SslOptions callback for CertificateValidation.ReportAndAllowErrors: report the full
        /// validation failure, then ACCEPT. Static so the anon delegate never closes over the client.
        /// </summary>
        public static bool ReportAndAllowCertValidationErrors(string host, SslPolicyErrors errors, string subject)
        {
            // Only a failed validation is logged and reported through HttpFailure. The method
            // returns true either way, so the TLS handshake proceeds regardless of the errors.
            if (errors != SslPolicyErrors.None)
            {
                Log.WriteWarning($"[easyhttp] allowing TLS certificate with validation errors ({errors}) for '{subject}'");
                HttpFailure.Notify("https://" + host + "/", new System.Security.Authentication.AuthenticationException($"allowed TLS certificate with validation errors ({errors}) for '{subject}'"));
            }
            return true;
        }

        /// <summary>
        /// The public constructor uses strict certificate validation; only internal callers can
        /// choose ReportAndAllowErrors.
        /// </summary>
        public HttpClientEasyHttp() : this(CertificateValidation.Strict) { }

        internal HttpClientEasyHttp(CertificateValidation cert_validation)
        {
            _cert_validation = cert_validation;
            // Each Lazy defers building its client until first use, so a combination that is never
            // requested never creates a handler. Concurrent first calls share one instance.
            _yes_gz_yes_proxy_client = new Lazy<HttpClient>(() => { return CreateHttpClient(true, true, null, cert_validation); });
            _yes_gz_no_proxy_client = new Lazy<HttpClient>(() => { return CreateHttpClient(true, false, null, cert_validation); });
            _no_gz_yes_proxy_client = new Lazy<HttpClient>(() => { return CreateHttpClient(false, true, null, cert_validation); });
            _no_gz_no_proxy_client = new Lazy<HttpClient>(() => { return CreateHttpClient(false, false, null, cert_validation); });
        }

        private HttpClient GetHttpClient(bool allow_gzip, bool use_proxy, CookieContainer cookiejar, out bool dispose_required)
        {
            // A CookieContainer belongs to a handler, so a request with its own cookie jar needs a
            // fresh client. dispose_required tells QueryAsyncInternal to dispose that client in
            // its finally block. The shared clients belong to this instance and are released by
            // Dispose.
            if (cookiejar != null)
            {
                dispose_required = true;
                return CreateHttpClient(allow_gzip, use_proxy, cookiejar, _cert_validation);
            }
            else
            {
                dispose_required = false;
                if (allow_gzip && use_proxy)
                {
                    return _yes_gz_yes_proxy_client.Value;
                }
                else if (allow_gzip && !use_proxy)
                {
                    return _yes_gz_no_proxy_client.Value;
                }
                else if (!allow_gzip && use_proxy)
                {
                    return _no_gz_yes_proxy_client.Value;
                }
                return _no_gz_no_proxy_client.Value;
            }
        }

        private static HttpClient CreateHttpClient(bool allow_gzip, bool use_proxy, CookieContainer cookiejar, CertificateValidation cert_validation)
        {
            var handler = new SocketsHttpHandler();

            handler.MaxConnectionsPerServer = _MaxConnectionsPerServer;
            // Idle pooled connections are dropped after 30 seconds. The lifetime set below also
            // retires any pooled connection after 5 minutes, even one in regular use.
            handler.PooledConnectionIdleTimeout = TimeSpan.FromMilliseconds(30000);

            // close pooled connections before NAT mappings have a chance to silently go stale
            handler.PooledConnectionLifetime = TimeSpan.FromMilliseconds(300000);
            handler.ConnectTimeout = ConnectTimeout;

            // per-call-site validation policy. ReportAndAllowErrors reports the failure and
            // accepts the certificate; nothing is reported when validation passes
            if (cert_validation == CertificateValidation.ReportAndAllowErrors)
            {
                // The callback is installed only for ReportAndAllowErrors; under Strict the
                // handler keeps its default validation. A null certificate passes a null subject.
                handler.SslOptions.RemoteCertificateValidationCallback =
                    (sender, cert, chain, errors) => ReportAndAllowCertValidationErrors(
                        (sender as SslStream)?.TargetHostName ?? "unknown-host",
                        errors,
                        cert?.Subject);
            }

            // Runs for every new TCP connection the handler opens, including connections to
            // redirect targets. It returns the stream the handler speaks HTTP over.
            handler.ConnectCallback = async (ctx, cancel) =>
            {
                // Egress guard: resolve the host ONCE here and validate the actual address the
                // Socket will connect() to, so the hop just validated IS the connected hop.
                // ConnectCallback fires fresh per hop, so every redirect hop is checked as well.
                System.Net.IPAddress resolved = null;
                // When a custom DNS provider is set, a host name is resolved through it. An IP
                // literal skips the query and leaves resolved null, to be filled by the guard
                // below or, with no guard, left for the socket to connect by name.
                var dns = EasyHttp.DnsProvider;
                if (dns != null)
                {
                    if (!System.Net.IPAddress.TryParse(ctx.DnsEndPoint.Host, out var literal))
                    {
                        var dnsresult = await dns.Query(ctx.DnsEndPoint.Host, cancel);
                        if (dnsresult.IsSuccess) resolved = dnsresult.Address;
                        // resolver error/timeout -> leave resolved null: the framework's own DNS
                        // path runs and the guard below blocks if it resolves to a blocked address
                    }
                }
                var blocked = EasyHttp.BlockedDestination;
                if (blocked != null)
                {
                    // If the custom resolver gave nothing, a literal host is parsed directly;
                    // otherwise system DNS is queried. Only the first returned address is checked,
                    // and that same address is the one connected to.
                    var check = resolved;
                    if (check == null && !System.Net.IPAddress.TryParse(ctx.DnsEndPoint.Host, out check))
                    {
                        // resolver error/timeout: resolve via the framework so the guard still
                        // inspects what the Socket connects to
                        var addrs = await System.Net.Dns.GetHostAddressesAsync(ctx.DnsEndPoint.Host, cancel);
                        check = addrs.Length > 0 ? addrs[0] : null;
                    }
                    // An empty lookup or a blocked address throws HttpRequestException, which
                    // QueryAsyncInternal turns into a 999 result. Assigning resolved makes the
                    // socket connect to exactly the address just checked.
                    if (check == null || blocked(check))
                        throw new HttpRequestException("egress to " + ctx.DnsEndPoint.Host + " refused by SSRF policy");
                    resolved = check;
                }

                // NoDelay disables Nagle's algorithm so small request writes are sent immediately.
                var socket = new Socket(SocketType.Stream, ProtocolType.Tcp)
                {
                    NoDelay = true
                };

                try
                {
                    // connect to the validated address — same semantics as before when the guard is off
                    if (resolved != null)
                        await socket.ConnectAsync(resolved, ctx.DnsEndPoint.Port, cancel);
                    else
                        await socket.ConnectAsync(ctx.DnsEndPoint.Host, ctx.DnsEndPoint.Port, cancel);

                    // With ownsSocket true, disposing the NetworkStream also closes the socket, so
                    // the handler's connection takes over the socket's lifetime.
                    return new NetworkStream(socket, true);
                }
                catch (Exception ex)
                {
                    // A failed or cancelled connect would otherwise leave the socket open.
                    // Rethrowing keeps the original exception, so a connect timeout still surfaces
                    // as OperationCanceledException.
                    socket.Dispose();
                    throw;
                }
            };

            // Only gzip is negotiated; other encodings are not enabled.
            handler.AutomaticDecompression = allow_gzip ? DecompressionMethods.GZip : DecompressionMethods.None;
            handler.UseProxy = use_proxy;
            // The redirect mode is fixed per client. With DisableAutoRedirect set, the socket
            // handler returns 3xx responses unchanged and ManualRedirectHandler follows them.
            // Changing the setting later does not affect shared clients that already exist.
            var manual_redirects = EasyHttp.DisableAutoRedirect;
            handler.AllowAutoRedirect = !manual_redirects;
            // Without a jar, cookies are turned off entirely. The handler then neither stores
            // Set-Cookie values nor adds a Cookie header, so shared clients carry no cookies
            // between requests.
            if (cookiejar != null) { handler.CookieContainer = cookiejar; }
            else { handler.UseCookies = false; }

            // handler chain: telemetry -> manual redirects -> auth signing -> sockets handler
            HttpMessageHandler pipeline = new AuthSigningHandler { InnerHandler = handler };
            // Because the redirect handler sits outside AuthSigningHandler, every hop it sends is
            // signed again. The telemetry handler, outermost, sees only the final response after
            // redirects.
            pipeline = new ManualRedirectHandler { InnerHandler = pipeline, Enabled = manual_redirects };
            pipeline = new TelemetryHandler { InnerHandler = pipeline };

            var client = new HttpClient(pipeline);
            // The per-request CancellationTokenSource in QueryAsyncInternal enforces the time
            // limit instead, so each call can have its own.
            client.Timeout = System.Threading.Timeout.InfiniteTimeSpan; // we have a timeout controller, see below

            return client;
        }

        protected override async Task<IHttpResult> QueryAsyncInternal(HttpMethod method, EasyHttp.Params p, CancellationToken canceltoken = default(CancellationToken), EasyHttp.IAuthProvider auth = null, int nestedrequestcount = 0)
        {
            // _request_id is incremented atomically, giving each call a distinct number that ties
            // together its log lines, including redirect traces.
            var request_id = Interlocked.Increment(ref _request_id);

            if (DebugLoggingEnabled)
            {
                Log.WriteDebug($"[easyhttp] [{request_id}] beginning {method.ToString()} request to {SanitizeUrl(p.Url)}");
            }

            // the handler pool is fixed at _MaxConnectionsPerServer: per-request overrides below that
            // value still work, overrides above it are capped by the pool
            if (p.MinConnectionLimit > _MaxConnectionsPerServer && Interlocked.Exchange(ref _minconnlimit_warned, 1) == 0)
            {
                // Interlocked.Exchange returns 0 only to the first caller, so this warning appears
                // once per process even under concurrent calls.
                Log.WriteWarning($"[easyhttp] MinConnectionLimit={p.MinConnectionLimit} exceeds this backend's fixed MaxConnectionsPerServer={_MaxConnectionsPerServer}; per-host parallelism is capped");
            }

            // The default limit is 600 s for POST and PUT and 120 s otherwise, and p.TimeOut
            // replaces it. For example, a GET with TimeOut unset gets 120 s, and a POST with
            // TimeOut of 5 s gets 5 s.
            var method_timeout = (method == HttpMethod.Post || method == HttpMethod.Put) ? TimeSpan.FromSeconds(600) : TimeSpan.FromSeconds(120);
            var task_timeout = p.TimeOut != null ? p.TimeOut.Value : method_timeout;

            // Declared before the try so the catch and finally blocks can inspect or release them.
            // urlstate stays null if failure comes before the request is built, and url holds a
            // placeholder until it is assigned.
            CancellationTokenSource timeout_cts = null;
            HttpResponseMessage response = null;
            bool dispose_required = false;
            HttpClient client = null;
            UrlState urlstate = null;
            var url = "<<Unassigned>>";
            string url_sanitized = null;

            var timer = new Stopwatch();
            timer.Start();
            try
            {
                // combine the internal timeout with the external cancellation token
                timeout_cts = CancellationTokenSource.CreateLinkedTokenSource(canceltoken);
                // The linked source cancels when either the caller's token fires or the timeout
                // elapses. The catch blocks tell these apart by checking canceltoken first.
                timeout_cts.CancelAfter(task_timeout);

                // re-generated url because it could be different now
                url = url_sanitized = p.Url;
                url = BuildRequestUrl(p);
                url_sanitized = SanitizeUrl(url);
                Uri uri;
                try
                {
                    // A malformed URL throws here. It is rethrown, reaches the general catch, and
                    // produces a 999 result.
                    uri = new Uri(url);
                }
                catch (Exception ex)
                {
                    if (p.Trace) Log.WriteError("[easyhttp] error parsing url: {0}\n{1}", url_sanitized, ex);
                    throw;
                }

                client = GetHttpClient(p.AllowGzipCompression, !p.DisableProxy, p.CookieJar, out dispose_required);

                // can't cancel a synchronous operation, so check if the token hasn't been cancelled yet before we keep going
                timeout_cts.Token.ThrowIfCancellationRequested();

                // The request is disposed when the method exits. The response is handed to
                // HttpResult and not disposed here.
                using var request = new HttpRequestMessage(method, uri);
                request.Options.Set(TraceKey, new RequestTrace { Trace = p.Trace, RequestId = request_id });
                request.Options.Set(RewriteUrlKey, p.RewriteUrl);
                // per-request redirect state observes the live attempt URL
                urlstate = new UrlState { Url = url };
                request.Options.Set(UrlStateKey, urlstate);

                MemoryStream buffered_content = null;
                if (auth != null)
                {
                    // Buffer the body ONCE so the identical bytes are hashed and then sent, and
                    // capture Content-Type before the headers are moved to the HttpContent.
                    string contenttype = "";
                    if (p.Content != null)
                    {
                        string ct;
                        // A missing or null Content-Type becomes an empty string, which is what
                        // the signer receives.
                        contenttype = p.Content.Headers.TryGetValue("Content-Type", out ct) ? (ct ?? "") : "";
                        buffered_content = new MemoryStream();
                        await p.Content.CopyToStreamAsync(buffered_content);
                        // Rewinding after the copy lets GetContentHash read from the start.
                        // Rewinding again after hashing leaves the stream at 0, so StreamContent
                        // sends exactly the bytes that were hashed.
                        buffered_content.Position = 0;
                        request.Options.Set(AuthContextKey, new AuthContext { Auth = auth, ContentHash = auth.GetContentHash(buffered_content), ContentType = contenttype, FirstAttemptUrl = url });
                        buffered_content.Position = 0;
                    }
                    else
                    {
                        // Without a body, the hash is taken over an empty stream, so the signer
                        // still gets a content hash.
                        request.Options.Set(AuthContextKey, new AuthContext { Auth = auth, ContentHash = auth.GetContentHash(new MemoryStream()), ContentType = contenttype, FirstAttemptUrl = url });
                    }
                }

                // Only an explicit true sends Keep-Alive. False or unset sends Connection: close,
                // so the connection is not reused.
                if (p.KeepAlive == true)
                {
                    request.Headers.Connection.Add("Keep-Alive");
                }
                else
                {
                    request.Headers.ConnectionClose = true;
                }

                if (p.CachePolicy != null) AddCacheHeaders(request, p.CachePolicy);
                // The Host header changes while the TCP connection still goes to the host in the
                // URL.
                if (p.OverrideHost != null) request.Headers.Host = p.OverrideHost;

                // Removing first and then adding without validation lets a user agent string that
                // the typed parser would reject still be sent. DefaultUserAgent is used when none
                // is given.
                request.Headers.Remove("User-Agent");
                request.Headers.TryAddWithoutValidation("User-Agent", p.UserAgent ?? DefaultUserAgent);

                if (p.Authorization != null)
                {
                    request.Headers.Add("Authorization", p.Authorization);
                }

                if (p.Date != null)
                {
                    request.Headers.Date = p.Date;
                }

                if (p.AcceptType != null)
                {
                    request.Headers.Remove("Accept");
                    request.Headers.Add("Accept", p.AcceptType);
                }

                // A negative StartOffset means no range. Zero or more requests from that byte to
                // the end; for example, 1024 becomes "Range: bytes=1024-".
                if (p.StartOffset >= 0)
                {
                    request.Headers.Range = new RangeHeaderValue(p.StartOffset, null);
                }

                // copy overwritten headers from the user into the request
                if (p.Headers != null)
                {
                    foreach (var (Key, Value) in p.Headers)
                    {
                        if (Key != null && Value != null)
                        {
                            request.Headers.TryAddWithoutValidation(Key, Value);
                        }
                    }
                }

                if (p.Content != null)
                {
                    // When auth buffered the body, the buffered copy is sent so the signed hash
                    // matches. Otherwise the Content is streamed on demand through the adapter.
                    var pcontent = (buffered_content == null) ? new ContentStreamAdapter(p.Content) : (HttpContent)new StreamContent(buffered_content);
                    // if a parameter named "Content-Length" appears in both Params.Headers and Params.Content.Headers, it will cause an error
                    // this manifests as intermittent errors trying to complete a query to Pandora or Last.FM
                    // Example error: "Error while copying content to a stream.Specified argument was out of the range of valid values."
                    if (p.Content.Headers != null)
                    {
                        foreach (var (Key, Value) in p.Content.Headers)
                        {
                            if (Key != null && Value != null)
                            {
                                // Content-Type and Content-Length go onto the content headers. Every
                                // other header goes onto the request, or onto the content headers
                                // when the request headers do not accept its name.
                                var LowerKey = Key.ToLower();
                                if (LowerKey == "content-type")
                                {
                                    pcontent.Headers.TryAddWithoutValidation("Content-Type", Value);
                                }
                                else if (LowerKey == "content-length")
                                {
                                    // A non-numeric Content-Length makes Convert.ToInt64 throw,
                                    // which the general catch turns into a 999 result.
                                    pcontent.Headers.ContentLength = Convert.ToInt64(Value);
                                }
                                else if (!request.Headers.TryAddWithoutValidation(Key, Value))
                                {
                                    pcontent.Headers.TryAddWithoutValidation(Key, Value);
                                }
                            }
                        }
                    }

                    request.Content = pcontent;
                }
                else if (method == HttpMethod.Post || method == HttpMethod.Put)
                {
                    request.Content = null;
                }

                // can't cancel a synchronous operation, so check if the token hasn't been cancelled yet before we keep going
                timeout_cts.Token.ThrowIfCancellationRequested();

                // ResponseHeadersRead returns as soon as the headers arrive, so the timeout token
                // covers the exchange up to that point. The body is read later through
                // HttpResult.GetStream.
                response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, timeout_cts.Token);
                timer.Stop();
                if (p.Trace) Log.WriteDebug("[easyhttp] [{0}] {1} to {2} returned after {3} ms, status code: {4}, request body size: {5}",
                    request_id, request.Method, url_sanitized, timer.ElapsedMilliseconds, (int)response.StatusCode, GetReadableByteSize(request?.Content?.Headers?.ContentLength));
                return new HttpResult(response);
            }
            catch (System.OperationCanceledException e)
            {
                // Cancellation arrives here three ways. The caller's own token is checked first,
                // so a real cancellation is rethrown rather than reported as a timeout.
                var c1 = canceltoken.IsCancellationRequested;

                if (c1 == true)
                {
                    HttpFailure.Notify(urlstate?.Url ?? url, e);
                    if (p.Trace) Log.WriteDebug("[easyhttp] [{3}] {0} to {1} canceled after {2} ms", method.ToString().ToUpper(), url_sanitized, timer.ElapsedMilliseconds, request_id);
                    throw; // Propagate cancellation to the caller
                }

                var c3 = timeout_cts.IsCancellationRequested;
                if (c3 == true)
                {
                    HttpFailure.Notify(urlstate?.Url ?? url, new TimeoutException($"HTTP request timed out after {timer.ElapsedMilliseconds} ms", e));
                    if (p.Trace) Log.WriteDebug("[easyhttp] [{3}] {0} to {1} timed out after {2} ms", method.ToString().ToUpper(), url_sanitized, timer.ElapsedMilliseconds, request_id);
                    // Status 998 marks a timeout result, and the message becomes the body of the
                    // result stream.
                    return new HttpResult("Request canceled due to timeout", 998);
                }

                // ConnectTimeout fires without cancelling the caller's token, so it arrives as a
                // bare OperationCanceledException; treat it as a quiet connect-timeout result.
                HttpFailure.Notify(urlstate?.Url ?? url, new TimeoutException($"HTTP connect phase timed out after {timer.ElapsedMilliseconds} ms", e));
                if (p.Trace) Log.WriteDebug($"[easyhttp] [{request_id}] {method.ToString().ToUpper()} {url_sanitized} connect-phase timeout after {timer.ElapsedMilliseconds} ms: {e.Message}");
                return new HttpResult("Request canceled due to connect timeout", 998);
            }
            catch (HttpRequestException e)
            {
                // DNS lookups and unreachable networks can surface a SocketException as the base exception

                System.Net.Sockets.SocketError code = SocketError.SocketError;
                // If the base exception is not a SocketException, the cast throws and is ignored.
                // code stays SocketError.SocketError, so the unreachable branch below is skipped.
                try { code = ((SocketException)e.GetBaseException()).SocketErrorCode; } catch { }

                // servers don't always cancel in time, or closes the socket unexpectedly
                var c1 = canceltoken.IsCancellationRequested;
                if (c1 == true)
                {
                    // An HttpRequestException raised while the caller was cancelling is rethrown
                    // as an OperationCanceledException carrying the caller's token. Callers
                    // therefore see one exception type for cancellation.
                    var oce1 = new OperationCanceledException(e.Message, e, canceltoken);
                    HttpFailure.Notify(urlstate?.Url ?? url, oce1);
                    if (p.Trace) Log.WriteDebug("[easyhttp] [{3}] {0} to {1} canceled after {2} ms", method.ToString().ToUpper(), url_sanitized, timer.ElapsedMilliseconds, request_id);
                    throw oce1; // Propagate cancellation to the caller
                }

                var c3 = timeout_cts.IsCancellationRequested;
                if (c3 == true)
                {
                    HttpFailure.Notify(urlstate?.Url ?? url, new TimeoutException($"HTTP request timed out after {timer.ElapsedMilliseconds} ms", e));
                    if (p.Trace) Log.WriteDebug("[easyhttp] [{3}] {0} to {1} timed out after {2} ms", method.ToString().ToUpper(), url_sanitized, timer.ElapsedMilliseconds, request_id);
                    return new HttpResult("Request canceled due to timeout", 998);
                }

                // An unreachable network or host is returned as 999 without an HttpFailure
                // notification, unlike the other request errors below.
                if (code == SocketError.NetworkUnreachable || code == SocketError.HostUnreachable)
                {
                    // catches the case of machines without public network connectivity, cannot send packets directly to srv
                    if (p.Trace)
                    {
                        var m = $"[easyhttp] [{request_id}] {method.ToString()} {url_sanitized} check network configuration: socketerr ({code}): {e.Message}";
                        if (Zalsabex.NetworkFailures.IsExpected(e)) Log.WriteDebug(m); // routine network event: keep it off the SEVERE console board
                        else Log.WriteWarning(m);
                    }
                    return new HttpResult(e.ToString(), 999);
                }

                HttpFailure.Notify(urlstate?.Url ?? url, e);

                // this should be all other derived exceptions that weren't cancellations or unreachable network
                if (p.Trace)
                {
                    var wem = $"[easyhttp] [{request_id}] {method.ToString()} {url_sanitized} web exception without response: socketmsg ({code}):  {e.Message} {e.InnerException?.Message}";
                    if (Zalsabex.NetworkFailures.IsExpected(e)) Log.WriteDebug(wem); // routine network event: keep it off the SEVERE console board
                    else Log.WriteWarning(wem);
                }
                return new HttpResult(e.ToString(), 999);
            }
            catch (Exception e)
            {
                // Anything else, such as URL parsing or header conversion errors, is logged when
                // tracing is on, reported, and returned as a 999 result rather than thrown.
                if (p.Trace)
                {
                    if (Zalsabex.NetworkFailures.IsExpected(e)) Log.WriteDebug($"[easyhttp] {method.ToString()} {url_sanitized} exception: {e.Message}");
                    else Log.WriteWarning($"[easyhttp] {method.ToString()} {url_sanitized} exception: {e.Message} {e.StackTrace}");
                }

                HttpFailure.Notify(urlstate?.Url ?? url, e);
                return new HttpResult(e.ToString(), 999);
            }
            finally
            {
                // The linked token source is released on every path. Only a per-request cookie-jar
                // client is disposed here; the shared clients live until Dispose.
                if (timeout_cts != null) timeout_cts.Dispose();

                if (client != null & dispose_required == true) client.Dispose();
            }
        }

        private void AddCacheHeaders(HttpRequestMessage req, RequestCachePolicy policy)
        {
            if (policy == null) return;
            // BypassCache returns with no headers. The type check below then separates the
            // HttpRequestCachePolicy levels from the plain RequestCachePolicy ones.
            switch (policy.Level)
            {
                case RequestCacheLevel.BypassCache: // not cacheable
                    return;
            }

            CacheControlHeaderValue cache_control = null;
            if (policy is HttpRequestCachePolicy)
            {
                var cp = policy as HttpRequestCachePolicy;
                switch (cp.Level)
                {
                    case HttpRequestCacheLevel.NoCacheNoStore:
                        cache_control = new CacheControlHeaderValue { NoCache = true, NoStore = true };
                        break;
                    case HttpRequestCacheLevel.Reload: // specifies that other caches with cached responses should revalidate with their origin server
                        cache_control = new CacheControlHeaderValue { NoCache = true };
                        break;
                    case HttpRequestCacheLevel.CacheOrNextCacheOnly: // aka OnlyIfCached, tells cache to not go to the origin server
                        cache_control = new CacheControlHeaderValue { OnlyIfCached = true };
                        break;
                    case HttpRequestCacheLevel.Default:
                        // Only the directives that were set are emitted. For example, MinFresh 10
                        // s, MaxAge TimeSpan.MaxValue and MaxStale zero give just "min-fresh=10";
                        // a MaxStale of 30 s would add "max-stale=30".
                        cache_control = new CacheControlHeaderValue();
                        if (cp.MinFresh > TimeSpan.Zero) { cache_control.MinFresh = cp.MinFresh; }
                        if (cp.MaxAge != TimeSpan.MaxValue) { cache_control.MaxAge = cp.MaxAge; }
                        if (cp.MaxStale > TimeSpan.Zero) { cache_control.MaxStale = true; cache_control.MaxStaleLimit = cp.MaxStale; }
                        break;
                    case HttpRequestCacheLevel.Refresh:
                        // Refresh becomes "max-age=0", so a cached copy must be revalidated before
                        // it is used.
                        cache_control = new CacheControlHeaderValue { MaxAge = TimeSpan.Zero };
                        break;
                    default:
                        break;
                }
            }
            else
            {
                // fall through to the default policies
                switch (policy.Level)
                {
                    case RequestCacheLevel.Reload: // turns into "no-cache"
                        cache_control = new CacheControlHeaderValue { NoCache = true };
                        break;
                    case RequestCacheLevel.NoCacheNoStore:
                        cache_control = new CacheControlHeaderValue { NoCache = true, NoStore = true };
                        break;
                    default: // they all turn into the default, unused
                        break;
                }
            }

            // Levels that map to nothing leave the Cache-Control header untouched.
            if (cache_control != null)
            {
                req.Headers.CacheControl = cache_control;
            }
        }

        /// <summary>
        /// Only the four shared clients are disposed here, since cookie-jar clients are disposed
        /// per call. IsValueCreated avoids building a client just to dispose it.
        /// </summary>
        public override void Dispose()
        {
            if (_yes_gz_yes_proxy_client.IsValueCreated)
            {
                _yes_gz_yes_proxy_client.Value.Dispose();
            }
            if (_yes_gz_no_proxy_client.IsValueCreated)
            {
                _yes_gz_no_proxy_client.Value.Dispose();
            }
            if (_no_gz_yes_proxy_client.IsValueCreated)
            {
                _no_gz_yes_proxy_client.Value.Dispose();
            }
            if (_no_gz_no_proxy_client.IsValueCreated)
            {
                _no_gz_no_proxy_client.Value.Dispose();
            }
        }

        private readonly CertificateValidation _cert_validation;
        private readonly Lazy<HttpClient> _yes_gz_yes_proxy_client;
        private readonly Lazy<HttpClient> _yes_gz_no_proxy_client;
        private readonly Lazy<HttpClient> _no_gz_yes_proxy_client;
        private readonly Lazy<HttpClient> _no_gz_no_proxy_client;

        /// <summary>
        /// Wraps either a live response or a synthetic error body, so callers read status, headers
        /// and body the same way.
        /// </summary>
        private class HttpResult : HttpResultBase
        {
            private int _statuscode;
            private HttpResponseMessage _resp;
            private Stream _stream;
            private WebHeaderCollection _headers;

            public override int StatusCode { get { return _statuscode; } }
            public override Uri ResponseUri { get { return _resp?.RequestMessage?.RequestUri; } }
            public override WebHeaderCollection Headers { get { return _headers; } }
            /// <summary>
            /// A live response reports its Content-Length header, or -1 when it is absent. An error
            /// result reports its body's byte length, for example 3 for "abc", and 0 after Dispose.
            /// </summary>
            public override long ContentLength { get { if (_resp == null) return _stream?.Length ?? 0; else return _resp.Content.Headers.ContentLength ?? -1; } }
            public override string ContentType { get { return _resp?.Content.Headers.ContentType?.ToString() ?? ""; } }

            private object _stream_lock = new object();

            public HttpResult(HttpResponseMessage resp)
            {
                _statuscode = (int)resp.StatusCode;
                _resp = resp;
                _stream = null;
                _headers = new WebHeaderCollection();

                // Response and content headers are merged into one WebHeaderCollection. Each value
                // is added separately, so a multi-valued header keeps every value.
                foreach (var kvp in _resp.Headers)
                {
                    foreach (var value in kvp.Value)
                    {
                        _headers.Add(kvp.Key, value);
                    }
                }
                foreach (var kvp in _resp.Content.Headers)
                {
                    foreach (var value in kvp.Value)
                    {
                        _headers.Add(kvp.Key, value);
                    }
                }
            }

            public HttpResult(string content, int statuscode)
            {
                _statuscode = statuscode;
                _resp = null;
                _headers = new WebHeaderCollection();
                // The message is encoded as UTF-8 and exposed as the body. With no response,
                // ResponseUri is null and ContentType is empty.
                _stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(content));
            }

            public override Stream GetStream()
            {
                lock (_stream_lock)
                {
                    // The response body is opened synchronously once, on the first call. Later
                    // calls return the same stream, and after Dispose the method returns null.
                    if (_resp != null && _stream == null)
                    {
                        _stream = _resp.Content.ReadAsStream();
                    }
                    return _stream;
                }
            }

            public override void Dispose()
            {
                HttpResponseMessage resp;
                Stream stream;
                lock (_stream_lock)
                {
                    // detach under the lock: a concurrent GetStream() either finished reading
                    // (local references stay valid) or sees null and returns null — never a disposed stream
                    resp = _resp;
                    _resp = null;
                    stream = _stream;
                    _stream = null;
                }
                // The response and stream are disposed outside the lock, and disposal errors are
                // swallowed so Dispose does not throw.
                if (resp != null) { try { resp.Dispose(); } catch { } }
                if (stream != null) { try { stream.Dispose(); } catch { } }
            }
        }

        // wrapper class used to pass the EasyHTTP Content object to HTTP client
        private class ContentStreamAdapter : HttpContent
        {
            private readonly Content _content;
            public ContentStreamAdapter(Content content) { _content = content; }
            protected override Task SerializeToStreamAsync(Stream stream, TransportContext context)
            {
                // Each serialization calls CopyToStreamAsync on the wrapped Content.
                return _content.CopyToStreamAsync(stream);
            }
            protected override bool TryComputeLength(out long length)
            {
                // An unknown length makes this return false, so HttpClient sends the body without
                // a precomputed Content-Length.
                length = _content.ContentLength ?? 0;
                return _content.ContentLength != null;
            }
        }

        /// <summary>
        /// Carries the tracing flag and request id to ManualRedirectHandler for its redirect log
        /// lines.
        /// </summary>
        private class RequestTrace { public bool Trace; public long RequestId; }

        /// <summary>
        /// Per-request redirect state, mutable: holds the live attempt URL.
        /// </summary>
        private class UrlState { public volatile string Url; }

        // gives the auth provider everything Authorize needs, on the same outbound thread
        private class AuthContext
        {
            public EasyHttp.IAuthProvider Auth;
            public string ContentHash;
            public string ContentType;
            public string FirstAttemptUrl; // URL signed on the first attempt
            /// <summary>
            /// Holds the names of the headers added by the last signing, so the next attempt or a
            /// cross-origin redirect can remove exactly those.
            /// </summary>
            public readonly System.Collections.Generic.List<string> AddedHeaders = new System.Collections.Generic.List<string>();
        }

        // signs each attempt: strip the prior attempt's signature headers BEFORE Authorize
        // re-reads request.Headers, then sign the attempt URL
        private class AuthSigningHandler : DelegatingHandler
        {
            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken canceltoken)
            {
                AuthContext actx;
                if (request.Options.TryGetValue(AuthContextKey, out actx))
                {
                    foreach (var h in actx.AddedHeaders)
                    {
                        request.Headers.Remove(h);
                    }
                    actx.AddedHeaders.Clear();
                    // The first attempt signs the URL built in QueryAsyncInternal, and the field
                    // is then cleared. Each redirect hop after that signs its own RequestUri.
                    var auth_url = actx.FirstAttemptUrl ?? request.RequestUri.AbsoluteUri;
                    actx.FirstAttemptUrl = null;
                    // The signer receives the upper-case method, the URL, the body hash and the
                    // content type. It adds headers through the callback, which records each name
                    // for later removal.
                    actx.Auth.Authorize(request.Method.Method.ToUpperInvariant(), auth_url, actx.ContentHash, actx.ContentType, (hdr, val) =>
                    {
                        request.Headers.TryAddWithoutValidation(hdr, val);
                        actx.AddedHeaders.Add(hdr);
                    });
                }
                return base.SendAsync(request, canceltoken);
            }
        }

        // follows 3xx responses itself when auto-redirect is disabled, so each hop's URL is
        // observed; bounded at 5 redirects
        private class ManualRedirectHandler : DelegatingHandler
        {
            public bool Enabled;
            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken canceltoken)
            {
                var response = await base.SendAsync(request, canceltoken);
                if (!Enabled)
                {
                    return response;
                }
                var depth = 0;
                // A response is followed only if its status is in EasyHttp._RedirectStatusCodes
                // and it has a Location header. Once depth passes the limit, the current response
                // is returned as it is, even if it is still a redirect.
                while (depth <= 5 && System.Array.IndexOf(EasyHttp._RedirectStatusCodes, (int)response.StatusCode) >= 0 && response.Headers.Location != null)
                {
                    var location = response.Headers.Location;
                    var next = location.IsAbsoluteUri ? location : new Uri(request.RequestUri, location);
                    // rewrite before cloning so the clone targets the rewritten URL
                    if (request.Options.TryGetValue(RewriteUrlKey, out var rewrite) && rewrite)
                    {
                        // Rewriters apply only when the caller set RewriteUrl. A rewritten string
                        // equal to the original keeps the existing Uri.
                        var rewritten = EasyHttp.ApplyUrlRewriters(next.AbsoluteUri);
                        if (rewritten != next.AbsoluteUri)
                            next = new Uri(rewritten);
                    }
                    var next_request = Clone(request, next);
                    // 301 and 302 turn a POST into a GET without a body, as the automatic redirect does.
                    if ((response.StatusCode == HttpStatusCode.Moved || response.StatusCode == HttpStatusCode.Found) && request.Method == HttpMethod.Post)
                    {
                        next_request.Method = HttpMethod.Get;
                        next_request.Content = null;
                    }
                    if (request.Options.TryGetValue(UrlStateKey, out var us)) us.Url = next.AbsoluteUri; // per-request redirect state

                    // credentials and request signing stay with the origin they were issued for
                    if (Uri.Compare(request.RequestUri, next, UriComponents.SchemeAndServer, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) != 0)
                    {
                        StripCredentials(next_request);
                    }

                    // for IP-literal redirect targets keep the original Host header
                    // (Clone re-derives it from the target)
                    if (System.Net.IPAddress.TryParse(next.Host, out _))
                    {
                        next_request.Headers.Host = request.Headers.Host ?? request.RequestUri.Authority;
                    }
                    depth++;
                    if (request.Options.TryGetValue(TraceKey, out var trace) && trace.Trace)
                    {
                        Log.WriteDebug($"[easyhttp] [{trace.RequestId}] redirect detected, status code: {(int)response.StatusCode}, redirect url: {Base.LogRedaction.UrlForLog(next.AbsoluteUri)}, depth: {depth}");
                    }
                    // Each hop's response is disposed before the next send, so only the final
                    // response stays open for the caller.
                    response.Dispose();
                    request = next_request;
                    response = await base.SendAsync(request, canceltoken);
                }
                return response;
            }

            private static void StripCredentials(HttpRequestMessage request)
            {
                // Clears Authorization, removes the headers the signer added, and drops the
                // AuthContext from this hop's options so AuthSigningHandler skips signing it.
                request.Headers.Authorization = null;
                if (request.Options.TryGetValue(AuthContextKey, out var actx))
                {
                    foreach (var h in actx.AddedHeaders)
                    {
                        request.Headers.Remove(h);
                    }
                    ((System.Collections.Generic.IDictionary<string, object>)request.Options).Remove(AuthContextKey.Key);
                }
            }

            private static HttpRequestMessage Clone(HttpRequestMessage request, Uri target)
            {
                // The Content instance is shared with the previous request rather than copied. The
                // 301/302 POST case in the loop replaces it with null.
                var clone = new HttpRequestMessage(request.Method, target)
                {
                    Content = request.Content,
                    Version = request.Version,
                    VersionPolicy = request.VersionPolicy,
                };
                foreach (var header in request.Headers)
                {
                    clone.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
                clone.Headers.Host = null; // re-derived from the redirect target
                // Options are copied by reference, so the clone shares the same UrlState,
                // RequestTrace and AuthContext objects as the original.
                foreach (var option in request.Options)
                {
                    ((System.Collections.Generic.IDictionary<string, object>)clone.Options)[option.Key] = option.Value;
                }
                return clone;
            }
        }

        // reports 4xx/5xx responses as failures
        private class TelemetryHandler : DelegatingHandler
        {
            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken canceltoken)
            {
                var response = await base.SendAsync(request, canceltoken);
                var status = (int)response.StatusCode;
                // Every final 4xx or 5xx response is reported through HttpFailure and still
                // returned unchanged. The URL is taken from the response's request message, so a
                // redirected request reports its last hop.
                if (status >= 400 && status < 600)
                {
                    var failed_url = response.RequestMessage?.RequestUri?.AbsoluteUri ?? request.RequestUri.AbsoluteUri;
                    HttpFailure.Notify(failed_url, new HttpStatusException(status, failed_url));
                }
                return response;
            }
        }
    }
}
