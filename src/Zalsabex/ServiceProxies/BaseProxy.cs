using System;
using System.Net;
using System.Net.Http;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections;
using MessagePack;
using Base;
using System;

namespace Zalsabex.ServiceProxies
{

#pragma warning disable CS0618
    public abstract class BaseProxy
    {

        private readonly string _defaultbaseurl;
        private int _protocolversion;

        // these are fixed after construction 
        private readonly string _proxybaseurl;			// base url to use, if this is set, everything else will be ignored
        private readonly string _cmdlinebaseurl;		// used by CommandLine Override
        private readonly Func<string> _get_overridebaseurl;	// function to call to override base url at run time
        private readonly Func<string> _get_environment;     // function to call to use an alpha url
        private readonly Func<string> _get_defaulturlparam;  // function to call to set default url parameter(s)
        private readonly string       _identification;      // sent as velnenia_id on every request when set
        /// <summary>
        /// callback to authenticate all outgoing requests
        /// </summary>

        private IAuthProvider? _authprovider;
        public IAuthProvider AuthProvider
        {
            get => _authprovider ?? DefaultAuthProvider;
            set => _authprovider = value;
        }

        private IHttpCache? _httpcache;
        public IHttpCache HttpCache
        {
            get => _httpcache ?? DefaultHttpCache;
            set => _httpcache = value;
        }

        public static IAuthProvider DefaultAuthProvider { get; set; } = new NullAuthProvider();
        public static IHttpCache?   DefaultHttpCache    { get; set; } = null;

        public int ProtocolVersion
        {
            get => _protocolversion;
            set => _protocolversion = value;
        }

        /// <summary>
        ///  get base url taking any applicable overrides into account
        /// </summary>

        protected string BaseUrl => baseUrl();
        
        /// <summary>
        /// Request deadline used by the default http parameters.
        /// </summary>
        public TimeSpan RequestTimeout { get; set; } = TimeSpan.FromSeconds(60);

        protected string baseUrl()
        {
            // Precedence is command line, then the subclass proxy url, then the run-time override,
            // then the default. Only the last two get the protocol version appended, so a default
            // of ".../v" with version 3 yields ".../v3", while the first two are used exactly as
            // given, minus a trailing slash.
            var burl = _cmdlinebaseurl                                       // check for command line base url first
                ?? _proxybaseurl                                             // next check if subclass proxy base url overrides
                ?? (_get_overridebaseurl() != null ? _get_overridebaseurl() + _protocolversion.ToString() : null)  // next check if run-time override
                ?? _defaultbaseurl + _protocolversion.ToString();			 // otherwise, return default base url;

            // is there an environment to override base url?
            if (!string.IsNullOrWhiteSpace(_get_environment()) && _get_overridebaseurl?.Invoke() == null && _cmdlinebaseurl == null)
            {
                try
                {
                    burl = burl.Insert(burl.IndexOf(".services.example", StringComparison.Ordinal), "-alpha");
                }
                catch (ArgumentOutOfRangeException)
                {
                    Base.Log.WriteWarning("[base_proxy] Failed to OverrideBaseUrl with Environment: '.services.example' not found in base url");
                }
            }
            return burl;
        }

        /// <summary>
        /// Command line and proxy urls are read once here and fixed for the object's lifetime; the
        /// override and environment callbacks run on every BaseUrl read, so their values can change
        /// between requests.
        /// </summary>
        protected BaseProxy(string defaultbaseurl, int protocolversion, string commandlinearg, Func<string> getoverridebaseurl, Func<string> getenvironment, string proxybaseurl,
            string? identification = null, Func<string?>? getdefaulturlparam = null)
        {
            _defaultbaseurl = defaultbaseurl;
            _protocolversion = protocolversion;
            // A trailing slash is trimmed because every request appends "/" + url, which would
            // otherwise produce a double slash.
            _cmdlinebaseurl = CommandLine.Get(commandlinearg)?.TrimEnd('/');    // cached in constructor
            _get_overridebaseurl = getoverridebaseurl;
            _get_environment = getenvironment;
            _proxybaseurl = proxybaseurl?.TrimEnd('/');
            _identification  = identification;
            _get_defaulturlparam = getdefaulturlparam;
        }

        /// <summary>
        /// default http parameters
        /// </summary>

        protected virtual Base.EasyHttp.Params DefaultParams()
        {
            Base.EasyHttp.Params p = new Base.EasyHttp.Params();
            p.TimeOut = RequestTimeout;
            p.Headers = new Dictionary<string, string>();
            p.MinConnectionLimit = 50;
            return p;
        }

        /// <summary>
        /// tack any default parameters to the url
        /// </summary>

        protected string AddDefaultParams(string url)
        {
            // identify the caller when an identification is set
            if (_identification != null)
            {
                // Appends with "&" if the url already carries a query, otherwise starts one with
                // "?". The identification is data-escaped, so characters like "&" or "=" in it
                // cannot split into extra parameters.
                url = url + (url.Contains('?') ? "&" : "?") + "velnenia_id=" + Uri.EscapeDataString(_identification);
            }

            // Runs after the identification, so when both are present velnenia_id comes
            // first in the query.
            string? defaultparam = _get_defaulturlparam?.Invoke();
            if (defaultparam != null)
            {
                // The default parameter is escaped as a whole uri fragment rather than as data, so
                // "a=1&b=2" keeps its "=" and "&" and can add several parameters at once.
                url = url + (url.Contains('?') ? "&" : "?") + Uri.EscapeUriString(defaultparam);
            }

            return url;
        }

        /// <summary>
        /// Join a collection of un-escaped values with a separator, escaping each value and rejecting empty query arguments.
        /// </summary>
        protected static string JoinEscaped(ICollection<string> values, string paramName, string separator = ",")
        {
            return JoinEscapedCore(values, paramName, separator, null);
        }

        /// <summary>
        /// Repeat a single key per value, the way HTTP multi-value query parameters are written, escaping each value and rejecting empty query arguments.
        /// </summary>        
        protected static string JoinEscapedAs(ICollection<string> values, string key, string separator = "&")
        {
            return JoinEscapedCore(values, key, separator, key);
        }

        /// <summary>
        /// When keyPerValue is set each value is written as key=value, so values {"a","b"} with key
        /// "id" give "id=a&amp;id=b"; otherwise they give "a,b". Empty or null values are skipped
        /// without leaving a stray separator.
        /// </summary>
        private static string JoinEscapedCore(ICollection<string> values, string paramName, string separator, string? keyPerValue)
        {
            if (values == null || values.Count == 0)
            {
                return ""; // an empty set is fine
            }

            var sb = new System.Text.StringBuilder();
            foreach (var value in values)
            {
                if (string.IsNullOrEmpty(value))
                {
                    continue; // ignore empty values within a non-empty set
                }
                // The separator is written only before a value that follows one already written,
                // which is why skipped empties leave no doubled separators.
                if (sb.Length > 0)
                {
                    sb.Append(separator);
                }
                if (keyPerValue != null)
                {
                    sb.Append(keyPerValue).Append('=');
                }
                sb.Append(Uri.EscapeDataString(value));
            }
            // A non-empty set whose every value was empty throws instead of returning "", so a
            // caller never sends a parameter with no value. ClassifyException maps this to
            // InvalidRequest.
            if (sb.Length == 0)
            {
                throw new EmptyQueryParameterException(paramName); // set non-empty but all values are ""
            }
            return sb.ToString();
        }

        /// <summary>
        /// Classify a non-success HTTP status code into an internal status.
        /// </summary>

        protected Status ConvertStatusCode(int code)
        {
            // 200 is the only code mapped to Success; other 2xx codes fall through to
            // UnexpectedError.
            if (code == 200)
            {
                return Status.Success;
            }
            // 304 must be handled by the caller using its cached copy; letting it through here
            // would turn a valid cache hit into an error, so it throws instead.
            if (code == 304)
            {
                throw new ArgumentException("304 status codes will be converted to an error by ConvertStatusCode, they must be handled before calling this function");
            }

            // 998 and 999 are not HTTP codes; they are treated here as network timeout and network
            // error.
            if (code == 998)
            {
                return Status.NetworkTimeout;
            }

            if (code == 999)
            {
                return Status.NetworkError;
            }

            if (code == 400 || code == 413)
            {
                return Status.InvalidRequest; // 413 Payload Too Large
            }

            if (code == 401 || code == 403)
            {
                return Status.Unauthorized;
            }

            if (code == 404)
            {
                return Status.NotFound;
            }

            if (code == 501)
            {
                return Status.NotImplemented;
            }

            if (code >= 502 && code <= 504)
            {
                return Status.ServiceUnavailable;
            }

            // everything else
            return Status.UnexpectedError;
        }

        /// <summary>
        /// How many leading bytes of a non-success response to hand to
        /// OnRequestFailed, 0 disables both and skips the body read.
        /// </summary>
        protected virtual int FailureBodyLogBytes => 0;

        /// <summary>
        /// Called for a non-success HTTP response with its leading body,
        /// only when FailureBodyLogBytes is nonzero. An exception here does
        /// not affect the request.
        /// </summary>
        protected virtual void OnRequestFailed(string method, string url, int statuscode, string? body, bool truncated)
        {
        }

        // drain the failed response's leading body for diagnostics; any read
        // problem costs nothing but the message detail
        private async Task ReportRequestFailure(string method, string uri, IHttpResult hres)
        {
            // Zero or negative skips both the body read and the OnRequestFailed call.
            int cap = FailureBodyLogBytes;
            if (cap <= 0)
            {
                return;
            }
            string? body = null;
            bool truncated = false;
            try
            {
                // One byte beyond the cap is read so that truncation can be detected: with cap
                // 100, reading 101 bytes sets truncated and only the first 100 are decoded.
                byte[] buf = new byte[cap + 1];
                int total = 0;
                var stream = hres.GetStream();
                if (stream != null)
                {
                    while (total < buf.Length)
                    {
                        int n = await stream.ReadAsync(buf, total, buf.Length - total);
                        if (n <= 0)
                        {
                            break;
                        }
                        total += n;
                    }
                }
                truncated = total > cap;
                // Cutting at a byte count can split a multi-byte UTF-8 character at the end, which
                // decodes as a replacement character.
                body = System.Text.Encoding.UTF8.GetString(buf, 0, Math.Min(total, cap));
            }
            catch (Exception)
            {
                body = null;
            }

            try
            {
                // The url passes through SanitizeUrl before reaching the override, and any
                // exception it throws is logged rather than failing the request.
                OnRequestFailed(method, EasyHttp.SanitizeUrl(uri), hres.StatusCode, body, truncated);
            }
            catch (Exception e)
            {
                Log.WriteException("[base_proxy] failure diagnostics threw:", e);
            }
        }

        /// <summary>
        /// Canceled results are not logged, since caller cancellation is not a fault; every other
        /// status is logged with the url when one is given.
        /// </summary>
        protected internal static Result Failure(Exception e, string? url = null)
        {
            Status status = ClassifyException(e);
            // a cancelled request is not logged
            if (status != Status.Canceled)
            {
                Log.WriteException(url == null ? "[base_proxy] exception in web request:"
                                               : "[base_proxy] exception in web request for url " + url + ":", e);
            }
            return new Result(status, e?.Message);
        }

        protected internal static Result<T> Failure<T>(Exception e, string? url = null)
        {
            return new Result<T>(Failure(e, url));
        }

        // --------------------------------------------------------------------
        // Exception classification.
        // --------------------------------------------------------------------

        protected internal static Status ClassifyException(Exception? e)
        {
            if (e == null)
            {
                return Status.UnexpectedError;
            }

            // async call result exceptions can come back wrapped multiple levels deep
            if (e is AggregateException ae)
            {
                // Flatten unwraps nested AggregateExceptions so each real inner exception is
                // classified on its own.
                var inner = ae.Flatten().InnerExceptions;
                if (inner.Count == 0)
                {
                    return Status.UnexpectedError;
                }
                // any unexpected inner exception wins, otherwise the first classification
                var results = inner.Select(ClassifyException).ToList();
                // UnexpectedError from any inner exception wins over everything else; otherwise
                // the first inner exception's status is used, so a timeout alongside a network
                // error reports whichever came first.
                return results.Contains(Status.UnexpectedError) ? Status.UnexpectedError : results[0];
            }

            if (e is System.Reflection.TargetInvocationException tie && tie.InnerException != null)
            {
                return ClassifyException(tie.InnerException);
            }

            if (e is EmptyQueryParameterException)
            {
                return Status.InvalidRequest; // our own built request was unusable
            }

            // This test must come before the general cancellation check: an
            // OperationCanceledException wrapping a TimeoutException is how a request timeout can
            // surface, and it should count as a timeout, not a cancellation.
            if (e is OperationCanceledException && e.InnerException is TimeoutException)
            {
                return Status.NetworkTimeout;
            }

            // TaskCanceledException derives from OperationCanceledException, so the second test in
            // this condition never changes the result.
            if (e is OperationCanceledException || e is TaskCanceledException)
            {
                return Status.Canceled; // caller cancelled, not a fault in either direction
            }

            if (e is TimeoutException)
            {
                return Status.NetworkTimeout;
            }

            if (e is WebException webEx)
            {
                return webEx.Status switch
                {
                    WebExceptionStatus.RequestCanceled => Status.Canceled,
                    WebExceptionStatus.Timeout => Status.NetworkTimeout,
                    _ => Status.NetworkError
                };
            }

            if (e is System.Net.Sockets.SocketException se)
            {
                return se.SocketErrorCode == System.Net.Sockets.SocketError.TimedOut ? Status.NetworkTimeout : Status.NetworkError;
            }

            // Both are tested after the more specific socket and web exceptions so those keep
            // their timeout distinction.
            if (e is HttpRequestException || e is System.IO.IOException)
            {
                return Status.NetworkError;
            }

            return Status.UnexpectedError;
        }

        /// <summary>
        /// GET request for a JSON body as a Base.JDictionary, for endpoints
        /// that answer with a plain JSON object.
        /// </summary>

        protected async Task<Result<JDictionary>> GetJSON(string url, CancellationToken ctok, bool authorize = true, Dictionary<string, string>? extra_headers = null)
        {
            ByteBuffer? data = null;
            try
            {
                string uri = BaseUrl + "/" + url;
                uri = AddDefaultParams(uri);

                // check cache for server document
                //
                string? metag = null;
                // A cache hit with a null etag is taken as still fresh and returned without a
                // request. A hit with an etag is revalidated with If-None-Match, keeping data so a
                // 304 can be served from it.
                if (HttpCache != null && HttpCache.TryGetCachedRequest(url, out metag, out data))
                {
                    if (metag == null)
                    {
                        // MetaData is good, url cache is good, return it
                        return new Result<JDictionary>((JDictionary)Base.JSON.JsonDecode(System.Text.Encoding.UTF8.GetString(data!)));
                    }
                }

                // build web request
                Base.EasyHttp.Params httpparams = DefaultParams();
                httpparams.Url = uri;

                if (metag != null)
                {
                    httpparams.Headers["If-None-Match"] = metag;
                }
                if (extra_headers != null)
                {
                    foreach (var header in extra_headers)
                    { 
                        httpparams.Headers[header.Key] = header.Value; 
                    }
                }

                if (authorize)
                {
                    var authResult = await AuthProvider.Authorize("GET", uri, null, null);
                    if (authResult.IsSuccess)
                    {
                        httpparams.Authorization = authResult.AuthorizationHeader;
                        httpparams.Date = authResult.DateHeader;
                    }
                }

                using IHttpResult hres = await Base.EasyHttp.QueryAsync(HttpMethod.Get, httpparams, ctok);
                {
                    if (hres.StatusCode == 304)
                    {
                        // Only reachable when If-None-Match was sent, which needs a cache hit with
                        // an etag, so data is set here.
                        return new Result<JDictionary>((JDictionary)Base.JSON.JsonDecode(System.Text.Encoding.UTF8.GetString(data!)));
                    }

                    Status status = ConvertStatusCode(hres.StatusCode);
                    if (status != Status.Success)
                    {
                        Base.Log.WriteWarning($"[base_proxy] {Base.EasyHttp.SanitizeUrl(uri)} -> {status} (http {hres.StatusCode})");
                        await ReportRequestFailure("GET", uri, hres);
                        return new Result<JDictionary>(status);
                    }

                    var data2 = await hres.GetByteBufferAsync();

                    // store in cache 
                    //
                    if (HttpCache != null)
                    {
                        TimeSpan? expire = null;
                        // Cached only when the response has an etag or a Cache-Control lifetime;
                        // with neither there would be nothing to judge freshness by later.
                        HttpUtils.GetETag(hres.Headers, out metag);
                        HttpUtils.GetCacheControlExpiration(hres.Headers, out expire);

                        if (metag != null || expire != null)
                        {
                            HttpCache.PutCachedRequest(url, metag, expire, data2);
                        }
                    }
#pragma warning disable CS0612
                    var dict = (JDictionary)Base.JSON.JsonDecode(System.Text.Encoding.UTF8.GetString(data2));
#pragma warning restore CS0612
                    // Released after decoding, since the decode reads from data2; the cache
                    // receives data2 before this point.
                    data2.Release();
                    return new Result<JDictionary>(dict);
                }
            }
            catch (Exception e)
            {
                return Failure<JDictionary>(e);
            }
            finally
            {
                // Releases the cached buffer on every path, including the early cache return and
                // the 304 return.
                if (data != null)
                {
                    data.Release();
                }
            }
        }


        /// <summary>
        /// Check the HTTP cache. If no cache is assign or the cached resource is stale, create web request and return.
        /// Otherwise, if resources is fresh and available, deserialize the MessagePack message and return result
        /// </summary>

        async public Task<Result<T>> Get<T>(string url, CancellationToken ctok)
        {
            ByteBuffer? data = null;
            try
            {
                string uri = BaseUrl + "/" + url;
                uri = AddDefaultParams(uri);


                // check cache for server document

                string? metag = null;
                // The same cache rule as GetJSON: a null etag means fresh, a non-null etag means
                // revalidate.
                if (HttpCache != null && HttpCache.TryGetCachedRequest(url, out metag, out data))
                {
                    if (metag == null)
                    {
                        // MetaData is good, url cache is good, return it
                        return new Result<T>(MessagePackSerializer.Deserialize<T>(data.Data));
                    }
                }

                // build web request
                Base.EasyHttp.Params httpparams = DefaultParams();
                httpparams.Url = uri;

                if (metag != null)
                {
                    httpparams.Headers["If-None-Match"] = metag;
                }
                httpparams.Headers["Accept"] = "application/msgpack";

                var authResult = await AuthProvider.Authorize("GET", uri, null, null);
                if (authResult.IsSuccess)
                {
                    httpparams.Authorization = authResult.AuthorizationHeader;
                    httpparams.Date = authResult.DateHeader;
                }

                // Disposed in the finally below instead of with a using declaration, so the
                // response is also disposed when deserialization throws.
                IHttpResult hres = await Base.EasyHttp.QueryAsync(HttpMethod.Get, httpparams, ctok);
                try
                {
                    if (hres.StatusCode == 304)
                    {
                        // Deserializes from the cached buffer on 304; only reachable after a cache
                        // hit that carried an etag.
                        var result = new Result<T>(MessagePackSerializer.Deserialize<T>(data!.Data));
                        data.Release();
                        data = null;
                        return result;
                    }

                    Status status = ConvertStatusCode(hres.StatusCode);
                    if (status != Status.Success)
                    {
                        Base.Log.WriteWarning($"[base_proxy] {Base.EasyHttp.SanitizeUrl(uri)} -> {status} (http {hres.StatusCode})");
                        return new Result<T>(status);
                    }
                    var data2 = await hres.GetByteBufferAsync();

                    // store in cache 
                    //
                    if (HttpCache != null)
                    {
                        TimeSpan? expire = null;
                        HttpUtils.GetETag(hres.Headers, out metag);
                        HttpUtils.GetCacheControlExpiration(hres.Headers, out expire);

                        if (metag != null || expire != null)
                        {
                            HttpCache.PutCachedRequest(url, metag, expire, data2);
                        }
                    }

                    try
                    {
                        return new Result<T>(MessagePackSerializer.Deserialize<T>(data2.Data));
                    }
                    catch (Exception e)
                    {
                        // Adds context to the exception before rethrowing it; the outer catch
                        // turns it into a failure Result.
                        e.Data.Add("msg", $"exception deserializing messagepack data from web service to {typeof(T).FullName}");
                        e.Data.Add("url", uri);
                        throw;
                    }
                    finally
                    {
                        data2.Release();
                    }
                }
                finally
                {
                    ((IDisposable)hres).Dispose();
                }
            }
            catch (Exception e)
            {
                return Failure<T>(e);
            }
            finally
            {
                if (data != null)
                {
                    data.Release();
                }
            }
        }

        /// <summary>
        /// Send a typed message body. Convenience over PostConditional for callers
        /// that neither cache the resource locally nor round-trip a validator; the
        /// ETag in the response is ignored here.
        /// </summary>
        protected async Task<Result<T>> Post<T>(string url, object body, CancellationToken ctok, int? requestTimeoutMs = null)
        {
            var (result, _) = await PostConditional<T>(url, body, null, ctok, requestTimeoutMs);
            return result;
        }

        /// <summary>
        /// Send a typed message body with an optional ETag round trip.
        ///
        /// Returns the result together with the server's ETag for the response.
        /// A non-null ifNoneMatch is sent on the request; when the server answers
        /// Status.NotModified the caller should keep whatever copy it already has.
        /// On failure the returned tag is null.
        /// </summary>
        protected async Task<(Result<T> Result, string? ETag)> PostConditional<T>(string url, object body, string? ifNoneMatch, CancellationToken ctok, int? requestTimeoutMs = null)
        {
            try
            {
                string uri = BaseUrl + "/" + url;
                uri = AddDefaultParams(uri);

                Base.EasyHttp.Params httpparams;

                // A JDictionary body goes out as one-line JSON; anything else is
                // MessagePack-serialized. The content hash is computed over the exact bytes sent,
                // so the signature matches the body.
                if (body is JDictionary jd)
                {
                    jd.ToOneLine();
                    byte[] bodydata = System.Text.Encoding.UTF8.GetBytes(jd.ToOneLine());
                    var bodyhash = AuthProviderUtils.ContentHash(bodydata);

                    // build post request
                    httpparams = DefaultParams();
                    httpparams.Url = uri;
                    httpparams.Content = EasyHttp.ContentFromBytes(bodydata, 0, -1, "application/json");

                    var authResult = await AuthProvider.Authorize("POST", uri, bodyhash, "application/json");
                    if (authResult.IsSuccess)
                    {
                        httpparams.Authorization = authResult.AuthorizationHeader;
                        httpparams.Date = authResult.DateHeader;
                    }
                }
                else
                {
                    byte[] bodydata = MessagePackSerializer.Serialize(body);
                    var bodyhash = AuthProviderUtils.ContentHash(bodydata);

                    // build post request
                    httpparams = DefaultParams();
                    httpparams.Url = uri;
                    httpparams.Content = EasyHttp.ContentFromBytes(bodydata, 0, -1, "application/msgpack");
                    // Only the MessagePack branch applies requestTimeoutMs; JSON bodies keep the
                    // default RequestTimeout.
                    httpparams.TimeOut = requestTimeoutMs.HasValue ? TimeSpan.FromMilliseconds(requestTimeoutMs.Value) : RequestTimeout;
                    httpparams.AcceptType = "application/msgpack";

                    var authResult = await AuthProvider.Authorize("POST", uri, bodyhash, "application/msgpack");
                    if (authResult.IsSuccess)
                    {
                        httpparams.Authorization = authResult.AuthorizationHeader;
                        httpparams.Date = authResult.DateHeader;
                    }
                }

                // Set after the branches, since each branch replaces httpparams with fresh
                // defaults.
                if (ifNoneMatch != null)
                {
                    httpparams.Headers["If-None-Match"] = ifNoneMatch;
                }

                IHttpResult hres = await Base.EasyHttp.QueryAsync(HttpMethod.Post, httpparams, ctok);
                try
                {
                    if (hres.StatusCode == 304)
                    {
                        // Returns the caller's own tag on 304, because the server may not resend
                        // it and the caller's copy remains current.
                        return (new Result<T>(Status.NotModified), ifNoneMatch);
                    }

                    Status status = ConvertStatusCode(hres.StatusCode);
                    if (status != Status.Success)
                    {
                        Base.Log.WriteWarning($"[base_proxy] {Base.EasyHttp.SanitizeUrl(uri)} -> {status} (http {hres.StatusCode})");
                        return (new Result<T>(status), null);
                    }

                    string? etag = null;
                    // The tag is read before the body so both the string and MessagePack paths
                    // return it.
                    HttpUtils.GetETag(hres.Headers, out etag);

                    // A caller asking for T = string gets the body as text back,
                    // not as a MessagePack decode of it.
                    if (typeof(T) == typeof(string))
                    {
                        // The double cast through object is needed to convert the string into the
                        // generic T.
                        return (new Result<T>((T)(object)(await hres.GetStringAsync())), etag);
                    }

                    var data = await hres.GetByteBufferAsync();

                    try
                    {
                        return (new Result<T>(MessagePackSerializer.Deserialize<T>(data.Data)), etag);
                    }
                    catch (Exception e)
                    {
                        e.Data.Add("msg", $"exception deserializing messagepack data from web service to {typeof(T).FullName}");
                        e.Data.Add("url", uri);
                        throw;
                    }
                    finally
                    {
                        data.Release();
                    }
                }
                finally
                {
                    ((IDisposable)hres).Dispose();
                }
            }
            catch (Exception e)
            {
                // The failure logged here includes the relative url, unlike Get and GetJSON.
                return (Failure<T>(e, url), null);
            }
        }

        /// <summary>
        /// POST a JSON body and return the JSON object the service answers with.
        /// </summary>

        protected async Task<Result<JDictionary>> PostJSON(string url, JDictionary body, CancellationToken ctok)
        {
            try
            {
                string uri = BaseUrl + "/" + url;
                uri = AddDefaultParams(uri);

                body.ToOneLine();
                byte[] bodydata = System.Text.Encoding.UTF8.GetBytes(body.ToOneLine());
                var bodyhash = AuthProviderUtils.ContentHash(bodydata);

                // build post request
                Base.EasyHttp.Params httpparams = DefaultParams();
                httpparams.Url = uri;
                httpparams.Content = EasyHttp.ContentFromBytes(bodydata, 0, -1, "application/json");

                var authResult = await AuthProvider.Authorize("POST", uri, bodyhash, "application/json");
                if (authResult.IsSuccess)
                {
                    httpparams.Authorization = authResult.AuthorizationHeader;
                    httpparams.Date = authResult.DateHeader;
                }

                using IHttpResult hres = await Base.EasyHttp.QueryAsync(HttpMethod.Post, httpparams, ctok);
                {
                    Status status = ConvertStatusCode(hres.StatusCode);
                    if (status != Status.Success)
                    {
                        Base.Log.WriteWarning($"[base_proxy] {Base.EasyHttp.SanitizeUrl(uri)} -> {status} (http {hres.StatusCode})");
                        await ReportRequestFailure("POST", uri, hres);
                        return new Result<JDictionary>(status);
                    }
                    return await hres.GetJDictionaryAsync();
                }
            }
            catch (Exception e)
            {
                return Failure<JDictionary>(e);
            }
        }

        /// <summary>
        /// Send a request with the given method and return the HTTP status.
        /// </summary>

        protected async Task<Result> Query(HttpMethod method, string url, CancellationToken ctok)
        {
            try
            {
                string uri = BaseUrl + "/" + url;
                uri = AddDefaultParams(uri);

                // build web request
                Base.EasyHttp.Params httpparams = DefaultParams();
                httpparams.Url = uri;

                // The method name is upper-cased for signing, so HttpMethod.Delete is signed as
                // "DELETE".
                var authResult = await AuthProvider.Authorize(method.ToString().ToUpperInvariant(), uri, null, null);
                if (authResult.IsSuccess)
                {
                    httpparams.Authorization = authResult.AuthorizationHeader;
                    httpparams.Date = authResult.DateHeader;
                }

                using IHttpResult hres = await Base.EasyHttp.QueryAsync(method, httpparams, ctok);
                {
                    // Any status, including 304, is passed straight to ConvertStatusCode here, so
                    // a 304 throws and ends as an UnexpectedError failure.
                    return new Result(ConvertStatusCode(hres.StatusCode));
                }
            }
            catch (Exception e)
            {
                return Failure(e);
            }
        }

        /// <summary>
        /// Used to get a raw stream from a web service.
        /// </summary>

        protected async Task<Result<ByteBuffer>> GetStream(string url, CancellationToken ctok)
        {
            try
            {
                string uri = BaseUrl + "/" + url;

                uri = AddDefaultParams(uri);

                // Built without DefaultParams and left unsigned: no timeout override, no default
                // headers and no Authorization are set here.
                Base.EasyHttp.Params httpparams = new EasyHttp.Params();
                httpparams.Url = uri;
                httpparams.MinConnectionLimit = 50;

                using IHttpResult hres = await Base.EasyHttp.QueryAsync(HttpMethod.Get, httpparams, ctok);
                if (hres.StatusCode != 200)
                {
                    return new Result<ByteBuffer>(ConvertStatusCode(hres.StatusCode));
                }
                else
                {
                    return await hres.GetByteBufferAsync();
                }
            }
            catch (Exception e)
            {
                return Failure<ByteBuffer>(e);
            }
        }
    }
#pragma warning restore CS0618
}
