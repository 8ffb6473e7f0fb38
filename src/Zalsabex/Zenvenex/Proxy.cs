/*
 * Wraps a set of remote HTTP endpoints as typed calls that return Result values, either as
 * awaitable tasks or through callbacks posted back to the calling thread. Each public method
 * builds a sorted QueryParams set or a POST body, picks a base URL, and hands a JSON-parsing
 * delegate to the generic GET or POST. Those attach the bearer AccessToken and send through
 * HTTP_Async, which maps HTTP status codes to Status values. On failure they pass the request to
 * CheckZenvenexStatus, which can ask RefreshHelper for a new token and resend the same Request
 * once. Successful bodies go through HandleJsonResponse, which decodes JSON and runs the delegate.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Zalsabex.JSONExtensions;

using Base;


namespace Zalsabex.Zenvenex
{
    public class Proxy
    {
        /// <summary>
        /// GET and POST use this base when their baseUrl argument is null; the other base URLs
        /// below are chosen explicitly per call by the high-level methods.
        /// </summary>
        private const string BaseUrl = @"https://catalog.zenvenex.net/api/v1/";
        private const string SubscriptionBaseUrl = @"https://subscriptions.zenvenex.net/api/v2/";
        private const string StreamApiBaseUrl = @"https://streamapi.zenvenex.net/";
        private const string StashBaseUrl = @"https://stash.zenvenex.net/api/v1/";
        private const string TelemetryBaseUrl = @"https://zenvenex.azure-api.net/playback-analytics/v1/";

        /// <summary>
        /// When null, CheckZenvenexStatus skips the refresh-and-retry path and every failure is
        /// returned as it came from HTTP_Async.
        /// </summary>
        public IZenvenexTokenRefreshHelper RefreshHelper;

        private readonly UserAgent _useragent;

        /// <summary>
        /// Shared by all instances; used for non-2xx responses, 429 details and JSON decode or
        /// parse failures.
        /// </summary>
        private static readonly Logging.Logger Log = new Logging.Logger("zenvenex", "nugsdebug", BitsManagement.Bits.Gate("zalsabex.broker.zenvenex.zenvenex_debug"));

        /// <summary>
        /// Empty parameter set; its ToString yields an empty string, so the URL built by GET ends
        /// in a bare "?".
        /// </summary>
        QueryParams Params()
        {
            return Params(new object[] { });
        }

        /// <summary>
        /// Arguments are alternating key/value pairs, e.g. Params("offset", 0, "limit", 100).
        /// </summary>
        QueryParams Params(params object[] ps)
        {
            return new QueryParams(ps);
        }

        /// <summary>
        /// Read each time a request is built, and read again by CheckZenvenexStatus after a
        /// successful refresh, so the retried request carries whatever value the property holds at
        /// that moment.
        /// </summary>
        public string AccessToken { get; set; }

        public Proxy(UserAgent useragent)
        {
            _useragent = useragent;
        }

        /// <summary>
        /// Holds query parameters sorted by key, so the query string's order does not depend on the
        /// order of the arguments.
        /// </summary>
        class QueryParams
        {
            public SortedDictionary<string, object> Values { get; private set; }

            /// <summary>
            /// An odd-length array throws ArgumentException, a non-string key throws from the cast,
            /// and a null key throws ArgumentException. Null values are dropped silently, and a
            /// repeated key keeps its last value.
            /// </summary>
            public QueryParams(object[] ps)
            {
                Values = new SortedDictionary<string, object>();
                if ((ps.Length % 2) != 0) throw new ArgumentException("odd number of param pairs");
                for (int i = 0; i < ps.Length; i += 2)
                {
                    string k = (string)ps[i];
                    if (k == null) throw new ArgumentException("null key");
                    object v = ps[i + 1];
                    if (v != null)
                    {
                        // Only sequences of reference types match IEnumerable<object>; an int
                        // array or a string does not, so those stay scalar and are written with
                        // ToString. Matching sequences are copied into a List so ToString's IList
                        // branch can join them.
                        if (v is IEnumerable<object>)
                            v = ((IEnumerable<object>)v).ToList();
                        Values[k] = v;
                    }
                }
            }

            /// <summary>
            /// Builds "key=value" pairs joined by '&amp;', with keys and values passed through
            /// UrlEncoding.Encode. For example, Params("offset", 0, "limit", 100) gives
            /// "limit=100&amp;offset=0" because of the key sort.
            /// </summary>
            public override string ToString()
            {
                var sb = new System.Text.StringBuilder();
                bool first_outer = true;
                foreach (KeyValuePair<string, object> kv in Values)
                {
                    string k = kv.Key;
                    object v = kv.Value;
                    if (v == null) continue;
                    if (first_outer) first_outer = false;
                    else sb.Append('&');
                    // A list becomes one key with its non-null items joined by raw commas: key
                    // "ids" with items "a" and "b" gives "ids=a,b". Only the items are encoded,
                    // not the separators.
                    if (v is IList)
                    {
                        bool first_inner = true;
                        foreach (object iv in (IList)v)
                        {
                            if (iv == null) continue;
                            if (first_inner)
                            {
                                first_inner = false;
                                sb.Append(UrlEncoding.Encode(k));
                                sb.Append('=');
                            }
                            else
                            {
                                sb.Append(',');
                            }
                            sb.Append(UrlEncoding.Encode(iv.ToString()));
                        }
                    }
                    else
                    {
                        sb.Append(UrlEncoding.Encode(k));
                        sb.Append('=');
                        sb.Append(UrlEncoding.Encode(v.ToString()));
                    }
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// Mutable so CheckZenvenexStatus can replace the Authorization header and send the same
        /// object again.
        /// </summary>
        class Request
        {
            public string Url;
            public HttpMethod Method;
            public Dictionary<string, string> Headers;
            public EasyHttp.Content Content;
            public Request(HttpMethod method, string url)
            {
                Url = url;
                Method = method;
                // Starts empty; GET and POST replace it with a new dictionary only when
                // AccessToken is set, and the refresh path writes the Authorization entry into
                // whichever dictionary is present.
                Headers = new Dictionary<string, string>();
                Content = null;
            }
        }

        /// <summary>
        /// Holds only the Content-Type header and the body text of a 2xx reply.
        /// </summary>
        class Response
        {
            public string ContentType;
            public string Content;
        }

        /// <summary>
        /// Sends one request with the external user agent and converts the outcome into a Result.
        /// The body is read on every status, so failures carry the server's text for
        /// CheckZenvenexStatus to inspect. Exceptions raised while sending or reading are converted
        /// into results instead of propagating.
        /// </summary>
        async Task<Result<Response>> HTTP_Async(Request request, CancellationToken canceltoken)
        {
            var p = new EasyHttp.Params()
            {
                Url = request.Url,
                UserAgent = _useragent.External,
                Headers = request.Headers ?? new Dictionary<string, string>(),
                Content = request.Content,
            };

            try
            {
                var http_result = await EasyHttp.QueryAsync(request.Method, p, canceltoken);

                // Any 2xx code counts as success, whatever the body holds; JSON checking happens
                // later in HandleJsonResponse.
                if (http_result.StatusCode >= 200 && http_result.StatusCode < 300)
                {
                    var text = await http_result.GetStringAsync();

                    return new Response
                    {
                        ContentType = http_result.Headers["Content-Type"],
                        Content = text
                    };
                }

                else
                {
                    // The URL is passed through LogRedaction.UrlForLog before logging, while the
                    // raw response text is logged as received.
                    string responseText = await http_result.GetStringAsync();
                    var redactedUrl = LogRedaction.UrlForLog(request.Url);
                    Log.WriteWarning("[zenvenex/http] {0} {1} => {2}: {3}", request.Method, redactedUrl, http_result.StatusCode, responseText);

                    if (http_result.StatusCode == 400)
                    {
                        return new Result<Response>(Status.InvalidRequest, responseText);
                    }
                    else if (http_result.StatusCode == 401 || http_result.StatusCode == 403)
                    {
                        return new Result<Response>(Status.Unauthorized, responseText);
                    }
                    else if (http_result.StatusCode == 402)
                    {
                        // Unlike the other branches, 402 returns a bare Status with no response
                        // text attached.
                        return Status.InvalidRequest;
                    }
                    else if (http_result.StatusCode == 404)
                    {
                        return new Result<Response>(Status.NotFound, responseText);
                    }
                    else if (http_result.StatusCode == 429)
                    {
                        // Retry-After is only logged; nothing here waits or retries, and the
                        // caller just gets QuotaExceeded.
                        var retryAfter = http_result.Headers["Retry-After"];
                        Log.WriteWarning("[zenvenex/http] {0} {1} => 429 rate limited (Retry-After: {2})", request.Method, redactedUrl, retryAfter ?? "n/a");
                        return new Result<Response>(Status.QuotaExceeded, responseText);
                    }
                    else if (http_result.StatusCode == 500 || http_result.StatusCode == 503)
                    {
                        return new Result<Response>(Status.ServiceUnavailable, responseText);
                    }
                    else if (http_result.StatusCode == 504)
                    {
                        return new Result<Response>(Status.NetworkTimeout, responseText);
                    }
                    else if (http_result.StatusCode == 999)
                    {
                        // 999 maps to NetworkError and every unlisted code to UnexpectedError;
                        // both carry a formatted message instead of the body.
                        return new Result<Response>(Status.NetworkError, string.Format("got http status code: {0}", http_result.StatusCode));
                    }
                    else
                    {
                        return new Result<Response>(Status.UnexpectedError, string.Format("got http status code: {0}", http_result.StatusCode));
                    }
                }
            }
            catch (OperationCanceledException ex)
            {
                // Cancellation through the caller's token, as used by Search, surfaces here as
                // NetworkTimeout rather than as a thrown exception.
                return new Result<Response>(Status.NetworkTimeout, string.Format("got operationcanceled: {0}", ex.ToString()));
            }
            catch (Exception ex)
            {
                return new Result<Response>(Status.UnexpectedError, string.Format("got exception while sending web request: {0}", ex.ToString()));
            }
        }

        /// <summary>
        /// Callback form with no query parameters; forwards to the callback overload below with an
        /// empty QueryParams.
        /// </summary>
        void GET<T>(string endpoint, Func<object, T> parse_json, ResultCallback<T> cb_result, string baseUrl = null)
        {
            GET<T>(endpoint, Params(), parse_json, cb_result, baseUrl);
        }

        /// <summary>
        /// The calling thread is captured before the request starts, and the result is posted back
        /// to it once the task completes. The callback therefore never runs on the thread pool
        /// continuation itself.
        /// </summary>
        void GET<T>(string endpoint, QueryParams parameters, Func<object, T> parse_json, ResultCallback<T> cb_result, string baseUrl = null)
        {
            var ct = CallingThread.Current;
            var t = GET<T>(endpoint, parameters, parse_json, CancellationToken.None, is_for_token_refresh: false, baseUrl);

            t.ContinueWith(task =>
            {
                ct.Post(() =>
                {
                    cb_result(task.Result);
                });
            });
        }

        /// <summary>
        /// The task-returning overloads below fill in the defaults (empty parameters, no
        /// cancellation, is_for_token_refresh false) and forward to the full GET.
        /// </summary>
        async Task<Result<T>> GET<T>(string endpoint, Func<object, T> parse_json, string baseUrl = null)
        {
            return await GET<T>(endpoint, Params(), parse_json, CancellationToken.None, is_for_token_refresh: false, baseUrl);
        }

        async Task<Result<T>> GET<T>(string endpoint, QueryParams parameters, Func<object, T> parse_json, string baseUrl = null)
        {
            return await GET<T>(endpoint, parameters, parse_json, CancellationToken.None, is_for_token_refresh: false, baseUrl);
        }

        async Task<Result<T>> GET<T>(string endpoint, QueryParams parameters, Func<object, T> parse_json, CancellationToken canceltoken, string baseUrl = null)
        {
            return await GET<T>(endpoint, parameters, parse_json, canceltoken, is_for_token_refresh: false, baseUrl);
        }

        /// <summary>
        /// Every GET path ends here. is_for_token_refresh set to true makes CheckZenvenexStatus
        /// forward failures unchanged, so the refresh-and-retry step is skipped.
        /// </summary>
        async Task<Result<T>> GET<T>(string endpoint, QueryParams parameters, Func<object, T> parse_json, CancellationToken canceltoken, bool is_for_token_refresh, string baseUrl = null)
        {
            // The "?" is always appended, and a null parameter set contributes nothing, so a call
            // without parameters requests a URL that ends in "?".
            var url = (baseUrl ?? BaseUrl) + endpoint + "?" + (parameters?.ToString());

            var req = new Request(HttpMethod.Get, url);
            // Without a token, the request keeps the empty header dictionary created by Request,
            // so no Authorization header is sent.
            if (!string.IsNullOrEmpty(AccessToken))
                req.Headers = new Dictionary<string, string> { { "Authorization", "Bearer " + AccessToken } };

            var http_result = await HTTP_Async(req, canceltoken);

            if (http_result.IsSuccess)
            {
                // Parse the JSON response.
                if (parse_json != null)
                {
                    return HandleJsonResponse(url, parse_json, http_result.Value.Content);
                }
                else
                {
                    // With no parser, the HTTP result is converted directly into Result<T>, which
                    // gives a successful result without parsed content.
                    return new Result<T>(http_result);
                }
            }

            else
            {
                // A retry that succeeds is parsed exactly like a first-time success; otherwise the
                // status from CheckZenvenexStatus is returned, which may be a remapped error.
                var zenvenex_status_result = await CheckZenvenexStatus(req, http_result, canceltoken, is_for_token_refresh);

                if (zenvenex_status_result.IsSuccess && parse_json != null)
                {
                    return HandleJsonResponse(url, parse_json, zenvenex_status_result.Value.Content);
                }
                else
                {
                    return new Result<T>(zenvenex_status_result);
                }
            }
        }

        /// <summary>
        /// Decides whether a failure means the access token has expired. If it has, the method
        /// refreshes the token and resends the same Request once. Otherwise it either maps the
        /// service's own error code to a Status or returns the original failure unchanged.
        /// </summary>
        async Task<Result<Response>> CheckZenvenexStatus(Request req, Result<Response> old_result, CancellationToken canceltoken, bool is_for_token_refresh)
        {
            if (is_for_token_refresh || RefreshHelper == null)
            {
                // Adapter had no way to refresh - just forward the error.
                return new Result<Response>(old_result);
            }

            bool authentication_expired = false;

            // Unauthorized here comes from HTTP_Async's mapping of 401 and 403.
            if (old_result.Status == Status.Unauthorized)
            {
                // ZENVENEX often indicates that the access token is invalid using standard
                // http codes / text.
                authentication_expired = true;
            }

            else
            {
                try
                {
                    // ZENVENEX indicates that the access token is invalid using its own codes / text.
                    var json = JSON.JsonDecode(old_result.ErrorText);

                    // Expects a body shaped like {"error":{"code":..., "message":...}}. Any other
                    // shape, or a missing code, falls through and returns the original result.
                    if (json is JDictionary)
                    {
                        var error = ((JDictionary)json).GetOptObject("error");
                        if (error != null)
                        {
                            int? err_code = error.GetOptInt("code");
                            string err_message = error.GetOptString("message");
                            if (err_code != null)
                            {
                                var result_status = ZenvenexStatus.ToStatus(err_code.Value, err_message);
                                // Only these two mapped statuses trigger a refresh. Any other
                                // recognised code ends the check here, returning a new status and
                                // message in place of the HTTP-level one.
                                if (result_status == ZenvenexStatus.InvalidAccessToken || result_status == ZenvenexStatus.InvalidAuthentication)
                                {
                                    authentication_expired = true;
                                }
                                else
                                {
                                    return new Result<Response>(result_status, $"[http/zenvenex] Got error from Zenvenex: {err_code}, {err_message}");
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A body that is not JSON is logged and the original HTTP failure is returned
                    // unchanged.
                    Log.WriteWarning("[zenvenex/http] {0} failed (json): {1}", req.Url, ex);
                    return new Result<Response>(old_result);
                }
            }

            if (authentication_expired)
            {
                // RefreshToken reports through a callback, so a TaskCompletionSource bridges that
                // callback back into this async method; the await below stays suspended until the
                // callback sets a result.
                var updated_result_tcs = new TaskCompletionSource<Result<Response>>();

                RefreshHelper.RefreshToken(async (refresh_res) =>
                {
                    if (refresh_res.IsSuccess)
                    {
                        // AccessToken is read here, after the refresh reported success, and the
                        // same Request (URL, method and body) is sent again.
                        req.Headers["Authorization"] = "Bearer " + AccessToken;
                        var http_result = await HTTP_Async(req, canceltoken);
                        updated_result_tcs.SetResult(http_result);
                    }
                    else
                    {
                        updated_result_tcs.SetResult(new Result<Response>(refresh_res));
                    }
                });

                // Only a successful retry replaces the outcome. If the refresh fails, or the retry
                // fails, the original failure is returned, not the refresh or retry error.
                var response = await updated_result_tcs.Task;

                if (response.IsSuccess)
                    return response;
            }

            return new Result<Response>(old_result);
        }

        /// <summary>
        /// Callback form of POST. Being async void, it captures the calling thread before awaiting
        /// and posts the result back to it afterwards.
        /// </summary>
        async void POST<T>(string endpoint, object postData, Func<object, T> parse_json, ResultCallback<T> cb_result, string baseUrl = null)
        {
            var ct = CallingThread.Current;
            var ret = await POST<T>(endpoint, postData, parse_json, CancellationToken.None, is_for_token_refresh: false, baseUrl);
            ct.Post(() =>
            {
                cb_result(ret);
            });
        }

        async Task<Result<T>> POST<T>(string endpoint, object postData, Func<object, T> parse_json, string baseUrl = null)
        {
            return await POST<T>(endpoint, postData, parse_json, CancellationToken.None, is_for_token_refresh: false, baseUrl);
        }

        async Task<Result<T>> POST<T>(string endpoint, object postData, Func<object, T> parse_json, CancellationToken canceltoken, string baseUrl = null)
        {
            return await POST<T>(endpoint, postData, parse_json, canceltoken, is_for_token_refresh: false, baseUrl);
        }

        /// <summary>
        /// Every POST path ends here. Unlike GET, the URL gets no query string, and data travels
        /// only in the body.
        /// </summary>
        async Task<Result<T>> POST<T>(string endpoint, object postData, Func<object, T> parse_json, CancellationToken canceltoken, bool is_for_token_refresh, string baseUrl = null)
        {
            var url = (baseUrl ?? BaseUrl) + endpoint;

            var req = new Request(HttpMethod.Post, url);
            if (!string.IsNullOrEmpty(AccessToken))
                req.Headers = new Dictionary<string, string> { { "Authorization", "Bearer " + AccessToken } };
            // A JDictionary with a "token" key is sent as a form body that holds only that entry;
            // any other keys in it are not sent. Arrays, such as the telemetry list, and every
            // other non-null object are JSON-encoded.
            if (postData != null)
            {
                // A post_data JDictionary keyed "token" (the token-refresh leg) is sent as an
                // application/x-www-form-urlencoded `token=` body; every other POST sends JSON.
                if (postData is JDictionary jd && jd.ContainsKey("token"))
                {
                    var token = jd["token"].ToString();
                    var form = "token=" + UrlEncoding.Encode(token);
                    req.Content = EasyHttp.ContentFromString(form, "application/x-www-form-urlencoded");
                }
                else
                {
                    var text = JSON.JsonEncode(postData, false, false);
                    req.Content = EasyHttp.ContentFromString(text, "application/json");
                }
            }

            var http_result = await HTTP_Async(req, canceltoken);

            if (http_result.IsSuccess)
            {
                // Parse the JSON response.
                if (parse_json != null)
                {
                    return HandleJsonResponse(url, parse_json, http_result.Value.Content);
                }
                else
                {
                    // A successful POST with no parser returns Success without keeping the
                    // response body.
                    return new Result<T>(Status.Success);
                }
            }

            else
            {
                // Failure handling matches GET: CheckZenvenexStatus may refresh the token and
                // resend the same body.
                var zenvenex_status_result = await CheckZenvenexStatus(req, http_result, canceltoken, is_for_token_refresh);

                if (zenvenex_status_result.IsSuccess && parse_json != null)
                {
                    return HandleJsonResponse(url, parse_json, zenvenex_status_result.Value.Content);
                }
                else
                {
                    return new Result<T>(zenvenex_status_result);
                }
            }
        }

        /// <summary>
        /// Decoding and parsing are guarded separately so the log says which stage failed. Both
        /// stages return InvalidRemoteData, using Result&lt;T&gt;'s implicit conversions from
        /// Status and from T.
        /// </summary>
        Result<T> HandleJsonResponse<T>(string url, Func<object, T> parse_json, string responsebody)
        {
            object json;
            T response;

            try
            {
                json = JSON.JsonDecode(responsebody);
            }
            catch (Exception ex)
            {
                Log.WriteWarning("[zenvenex/http] {0} failed (json): {1}", url, ex);
                return Status.InvalidRemoteData;
            }

            // Exceptions from the caller's parser, such as a missing key or Int32.Parse failing on
            // a year, are caught here and logged together with the full body.
            try
            {
                response = parse_json(json);
            }
            catch (Exception ex)
            {
                Log.WriteWarning("[zenvenex/http] {0} failed (deserialize): {1}", url, ex);
                Log.WriteWarning("[zenvenex/http] content: {0}", responsebody);

                return Status.InvalidRemoteData;
            }

            return response;
        }

        #region High level ZENVENEX functions

        /// <summary>
        /// Uses the subscription base URL and the callback form, so the result arrives on the
        /// calling thread.
        /// </summary>
        public void GetUserSubscriptions(ResultCallback<Subscription> cb_result)
        {
            GET("me/subscriptions", (o) => { return Subscription.Parse(o); }, cb_result, baseUrl: SubscriptionBaseUrl);
        }

        public async Task<Result<List<Artist>>> GetAllArtists()
        {
            return await GET<List<Artist>>("artists/all", (o) =>
            {
                return o.GetList("items").Select(Artist.Parse).ToList();
            });
        }

        /// <summary>
        /// The ids are joined into one string such as "1,2,3" and sent as a single scalar value. A
        /// null or empty id set leaves out the "ids" key entirely and sends only the paging
        /// parameters.
        /// </summary>
        public async Task<Result<PartialList<Artist>>> GetArtists(IEnumerable<int> artistIds = null, int offset = 0, int limit = 100)
        {
            QueryParams parameters = Params("offset", offset, "limit", limit);
            if (artistIds != null && artistIds.Any())
            {
                parameters = Params("ids", string.Join(",", artistIds), "offset", offset, "limit", limit);
            }

            return await GET<PartialList<Artist>>("artists", parameters, (o) =>
            {
                return PartialList<Artist>.Parse(o, Artist.Parse);
            });
        }

        public async Task<Result<ArtistPerformanceYears>> GetArtistPerformanceYears(int artistId)
        {
            QueryParams parameters = Params("artistId", artistId);
            return await GET<ArtistPerformanceYears>("artists/performance-years", parameters, ArtistPerformanceYears.Parse);
        }

        public async Task<Result<PartialList<Release>>> GetReleases(
            IEnumerable<int> artistIds,
            ReleaseOrderBy? orderBy = null,
            SortDirection? sortDirection = null,
            ContentType? contentType = null,
            int offset = 0,
            int limit = 200)
        {
            // Null enum arguments give null through ?., and QueryParams drops null values, so
            // unset filters are omitted from the query instead of being sent empty.
            var parameters = Params(
                "artistIds", string.Join(",", artistIds),
                "orderBy", orderBy?.ToApiString(),
                "order", sortDirection?.ToApiString(),
                "contentType", contentType?.ToApiString(),
                "offset", offset,
                "limit", limit);

            return await GET<PartialList<Release>>("releases", parameters, (o) =>
            {
                return PartialList<Release>.Parse(o, Release.Parse);
            });
        }

        public async Task<Result<PartialList<Release>>> GetRecentReleases()
        {
            return await GetRecentReleases(offset: 0, limit: 100);
        }

        public async Task<Result<PartialList<Release>>> GetRecentReleases(int offset, int limit)
        {
            // Passes "any" as contentType explicitly, unlike GetReleases, which leaves it out when
            // it is null.
            QueryParams parameters = Params("offset", offset, "limit", limit, "contentType", "any");
            return await GET<PartialList<Release>>("releases/recent", parameters, (o) =>
            {
                return PartialList<Release>.Parse(o, Release.Parse);
            });
        }

        public async Task<Result<PartialList<Release>>> GetFeaturedReleases()
        {
            return await GET<PartialList<Release>>("releases/featured", (o) =>
            {
                return PartialList<Release>.Parse(o, Release.Parse);
            });
        }

        public async Task<Result<PartialList<Release>>> GetFeaturedReleases(int offset, int limit)
        {
            QueryParams parameters = Params("offset", offset, "limit", limit);
            return await GET<PartialList<Release>>("releases/featured", parameters, (o) =>
            {
                return PartialList<Release>.Parse(o, Release.Parse);
            });
        }

        /// <summary>
        /// Same "releases" endpoint as GetReleases, but filtered by venue ids instead of artist
        /// ids.
        /// </summary>
        public async Task<Result<PartialList<Release>>> GetReleasesByVenues(IEnumerable<int> venueIds, int offset = 0, int limit = 100)
        {
            QueryParams parameters = Params("venueIds", string.Join(",", venueIds), "offset", offset, "limit", limit);
            return await GET<PartialList<Release>>("releases", parameters, (o) =>
            {
                return PartialList<Release>.Parse(o, Release.Parse);
            });
        }

        public async Task<Result<PartialList<Artist>>> GetFeaturedArtists()
        {
            return await GetFeaturedArtists(offset: 0, limit: 100);
        }

        public async Task<Result<PartialList<Artist>>> GetFeaturedArtists(int offset, int limit)
        {
            QueryParams parameters = Params("offset", offset, "limit", limit);
            return await GET<PartialList<Artist>>("artists/featured", parameters, (o) =>
            {
                return PartialList<Artist>.Parse(o, Artist.Parse);
            });
        }

        public async Task<Result<PartialList<Artist>>> GetPopularArtists(int offset = 0, int limit = 100)
        {
            QueryParams parameters = Params("offset", offset, "limit", limit);
            return await GET<PartialList<Artist>>("artists/popular", parameters, (o) =>
            {
                return PartialList<Artist>.Parse(o, Artist.Parse);
            });
        }

        public async Task<Result<PartialList<PopularRelease>>> GetPopularReleases(int offset = 0, int limit = 100)
        {
            QueryParams parameters = Params("offset", offset, "limit", limit);
            return await GET<PartialList<PopularRelease>>("releases/popular", parameters, (o) =>
            {
                return PartialList<PopularRelease>.Parse(o, PopularRelease.Parse);
            });
        }

        public async Task<Result<PartialList<PopularRelease>>> GetPopularArtistReleases(int artistId, int offset = 0, int limit = 100)
        {
            QueryParams parameters = Params("offset", offset, "limit", limit);
            return await GET<PartialList<PopularRelease>>($"artists/{artistId}/releases/popular", parameters, (o) =>
            {
                return PartialList<PopularRelease>.Parse(o, PopularRelease.Parse);
            });
        }

        public async Task<Result<PartialList<Release>>> GetSimilarReleases(int releaseId, int offset = 0, int limit = 100)
        {
            QueryParams parameters = Params("offset", offset, "limit", limit);
            return await GET<PartialList<Release>>($"releases/{releaseId}/similar", parameters, (o) =>
            {
                return PartialList<Release>.Parse(o, Release.Parse);
            });
        }

        public async Task<Result<PartialList<Artist>>> GetSimilarArtists(int artistId, int offset = 0, int limit = 100)
        {
            QueryParams parameters = Params("offset", offset, "limit", limit);
            return await GET<PartialList<Artist>>($"artists/{artistId}/similar", parameters, (o) =>
            {
                return PartialList<Artist>.Parse(o, Artist.Parse);
            });
        }

        /// <summary>
        /// The show payload is read from the "Response" object of the reply, not from the top
        /// level.
        /// </summary>
        public async Task<Result<Show>> GetShow(int showId)
        {
            return await GET<Show>($"shows/{showId}", (o) =>
            {
                return Show.Parse(o.GetObject("Response"));
            });
        }

        /// <summary>
        /// The key order here has no effect on the URL, because QueryParams sorts the keys.
        /// </summary>
        public async Task<Result<PartialList<Release>>> GetRecentlyPlayedReleases(int offset = 0, int limit = 100)
        {
            QueryParams parameters = Params("limit", limit, "offset", offset);
            return await GET<PartialList<Release>>("me/recently-played/releases", parameters, (o) =>
            {
                return PartialList<Release>.Parse(o, Release.Parse);
            });
        }

        public async Task<Result<PartialList<Artist>>> GetRecommendedArtistsForUser(int offset = 0, int limit = 100)
        {
            QueryParams parameters = Params("limit", limit, "offset", offset);
            return await GET<PartialList<Artist>>("me/artists/recommendations", parameters, (o) =>
            {
                return PartialList<Artist>.Parse(o, Artist.Parse);
            });
        }

        public async Task<Result<PartialList<Release>>> GetRecommendedReleasesForUser(int offset = 0, int limit = 100)
        {
            QueryParams parameters = Params("limit", limit, "offset", offset);
            return await GET<PartialList<Release>>("me/releases/recommendations", parameters, (o) =>
            {
                return PartialList<Release>.Parse(o, Release.Parse);
            });
        }

        /// <summary>
        /// Fixes contentType, sort order and sort field, so results come newest-first by date under
        /// whatever meaning the service gives those values.
        /// </summary>
        public async Task<Result<PartialList<Release>>> GetArtistReleases(IEnumerable<string> artistIds, int offset = 0, int limit = 100)
        {
            QueryParams parameters = Params(
                "artistIds", string.Join(",", artistIds),
                "limit", limit,
                "offset", offset,
                "contentType", "any",
                "order", "desc",
                "orderBy", "date");
            return await GET<PartialList<Release>>("releases", parameters, (o) =>
            {
                return PartialList<Release>.Parse(o, Release.Parse);
            });
        }

        public async Task<Result<PartialList<Release>>> GetArtistRecentReleases(IEnumerable<string> artistIds, int offset = 0, int limit = 100)
        {
            QueryParams parameters = Params(
                "artistIds", string.Join(",", artistIds),
                "limit", limit,
                "offset", offset,
                "contentType", "any");
            return await GET<PartialList<Release>>("releases/recent", parameters, (o) =>
            {
                return PartialList<Release>.Parse(o, Release.Parse);
            });
        }

        /// <summary>
        /// The favorites calls use the stash base URL instead of the catalog default.
        /// </summary>
        public async Task<Result<PartialList<Artist>>> GetFavoriteArtists(int offset = 0, int limit = 100)
        {
            QueryParams parameters = Params("limit", limit, "offset", offset);
            return await GET<PartialList<Artist>>("me/artists/favorite", parameters, (o) =>
            {
                return PartialList<Artist>.Parse(o, Artist.Parse);
            }, baseUrl: StashBaseUrl);
        }

        public async Task<Result<PartialList<Release>>> GetFavoriteReleases(int offset = 0, int limit = 100)
        {
            QueryParams parameters = Params("limit", limit, "offset", offset);
            return await GET<PartialList<Release>>("me/releases/favorite", parameters, (o) =>
            {
                return PartialList<Release>.Parse(o, Release.Parse);
            }, baseUrl: StashBaseUrl);
        }

        public async Task<Result<PartialList<Release>>> GetFavoriteArtistRecentReleases(int offset = 0, int limit = 100)
        {
            QueryParams parameters = Params("limit", limit, "offset", offset);
            return await GET<PartialList<Release>>("me/artists/favorite/releases", parameters, (o) =>
            {
                return PartialList<Release>.Parse(o, Release.Parse);
            }, baseUrl: StashBaseUrl);
        }

        /// <summary>
        /// Years are kept as strings and sorted with the default string comparer after removing
        /// duplicates. For example, ["2001","1999","2001"] becomes ["1999","2001"].
        /// </summary>
        public async Task<Result<IList<string>>> GetArtistPerformanceYears(IEnumerable<string> artistIds)
        {
            QueryParams parameters = Params("artistId", string.Join(",", artistIds));
            return await GET<IList<string>>("artists/performance-years", parameters, (o) =>
            {
                return o.GetStringList("showYears").Distinct().OrderBy(y => y).ToList();
            });
        }

        /// <summary>
        /// Each entry of "Response" is parsed as an int and sorted newest-first, e.g.
        /// ["1999","2003"] gives [2003, 1999]. A non-numeric entry throws, which HandleJsonResponse
        /// reports as InvalidRemoteData.
        /// </summary>
        public async Task<Result<IList<int>>> GetAllPerformanceYears()
        {
            QueryParams parameters = Params("method", "catalog.showYearCatalog");
            return await GET<IList<int>>("api.aspx", parameters, (o) =>
            {
                return o.GetStringList("Response").Select(y => Int32.Parse(y)).OrderByDescending(y => y).ToList();
            }, baseUrl: StreamApiBaseUrl);
        }

        public async Task<Result<PartialList<Artist>>> GetArtistsByYear(string year)
        {
            QueryParams parameters = Params("method", "catalog.artists", "year", year);
            return await GET<PartialList<Artist>>("api.aspx", parameters, (o) =>
            {
                // The stream endpoint returns the whole list at once, so it is wrapped as one
                // page: offset 0, with Limit and Total both equal to the count.
                var artists = o.GetObject("Response").GetList("artists").Select(Artist.ParseCatalogArtist).ToList();
                return new PartialList<Artist>
                {
                    Items = artists,
                    Offset = 0,
                    Limit = artists.Count,
                    Total = artists.Count
                };
            }, baseUrl: StreamApiBaseUrl);
        }

        public async Task<Result<PartialList<Artist>>> GetArtistsLegacy()
        {
            QueryParams parameters = Params("method", "catalog.artists");
            return await GET<PartialList<Artist>>("api.aspx", parameters, (o) =>
            {
                // Same wrapping as GetArtistsByYear, but without a year filter.
                var artists = o.GetObject("Response").GetList("artists").Select(Artist.ParseCatalogArtist).ToList();
                return new PartialList<Artist>
                {
                    Items = artists,
                    Offset = 0,
                    Limit = artists.Count,
                    Total = artists.Count
                };
            }, baseUrl: StreamApiBaseUrl);
        }

        public async Task<Result<List<Release>>> GetArtistShowsByYear(IEnumerable<string> artistIds, string year, int offset = 0, int limit = 50)
        {
            // Unlike the catalog calls, the artist ids are joined with "|", and paging uses
            // "startOffset". The result is a plain list with no paging totals.
            QueryParams parameters = Params(
                "method", "catalog.containersAll",
                "startOffset", offset,
                "showYears", year,
                "sortType", "asc",
                "sortBy", "performanceDate",
                "limit", limit,
                "availType", 1,
                "artistList", string.Join("|", artistIds));
            return await GET<List<Release>>("api.aspx", parameters, (o) =>
            {
                var shows = o.GetObject("Response").GetList("containers").Select(Release.ParseCatalogContainer).ToList();
                return shows;
            }, baseUrl: StreamApiBaseUrl);
        }

        public async Task<Result<List<Release>>> GetContainersBySong(string songTitle, int offset = 0, int limit = 50)
        {
            // Filters containers by the song title passed in songsPlayed, with the same paging
            // keys as GetArtistShowsByYear.
            QueryParams parameters = Params(
                "method", "catalog.containersAll",
                "startOffset", offset,
                "songsPlayed", songTitle,
                "limit", limit,
                "availType", 1);
            return await GET<List<Release>>("api.aspx", parameters, (o) =>
            {
                var containers = o.GetObject("Response").GetList("containers").Select(Release.ParseCatalogContainer).ToList();
                return containers;
            }, baseUrl: StreamApiBaseUrl);
        }

        /// <summary>
        /// The only public call that takes a caller's token; cancelling it yields a NetworkTimeout
        /// result rather than an exception.
        /// </summary>
        public async Task<Result<SearchResponse>> Search(string query, CancellationToken cancellationToken)
        {
            QueryParams parameters = Params("query", query);
            return await GET("search", parameters, (o) =>
            {
                return SearchResponse.Parse(o);
            }, cancellationToken);
        }

        public void GetStreamUrl(
            string trackId,
            string userId,
            string subscriptionId,
            string planId,
            DateTime? startDate,
            DateTime? endDate,
            int platformId,
            ResultCallback<StreamUrlResponse> cb_result)
        {
            // Parameters with null values (for example a missing subscriptionId) are dropped by
            // QueryParams; the date stamps come from the ToZenvenexTimestamp extension.
            QueryParams parameters = Params(
                "method", "subPlayer",
                "platformID", platformId,
                "orgn", "talvitra",
                "trackId", trackId,
                "nn_userID", userId,
                "subscriptionID", subscriptionId,
                "subCostplanIDAccessList", planId,
                "startDateStamp", startDate.ToZenvenexTimestamp(),
                "endDateStamp", endDate.ToZenvenexTimestamp(),
                "app", "1"
            );
            GET("bigriver/subPlayer.aspx", parameters, (o) => { return StreamUrlResponse.Parse(o); }, cb_result, baseUrl: StreamApiBaseUrl);
        }

        /// <summary>
        /// Each event is converted into a JDictionary, and the whole array is posted as JSON to the
        /// telemetry base URL. An empty array still sends a request with an empty list.
        /// </summary>
        public void SendTelemetryData(TelemetryEvent[] events, ResultCallback cb_result)
        {
            var dictEvents = new List<JDictionary>();

            foreach (var item in events)
            {
                var evt = new JDictionary();
                // int.Parse throws synchronously for a non-numeric or null id, before any request
                // is sent and without calling cb_result.
                evt["userId"] = int.Parse(item.UserId);
                evt["trackId"] = int.Parse(item.TrackId);
                evt["platform"] = "zalsabex";
                evt["format"] = item.Format;
                // The DateTime is formatted as it is, with a literal 'Z' appended; this method
                // does no time-zone conversion.
                evt["startedAt"] = item.StartedAt.ToString("yyyy-MM-ddTHH:mm:ss'Z'");
                if (item.EndedAt.HasValue)
                {
                    evt["endedAt"] = item.EndedAt.Value.ToString("yyyy-MM-ddTHH:mm:ss'Z'");
                }
                evt["source"] = "subscription";
                evt["duration"] = item.Duration;

                // One {start, end} object per range, in the same order as item.Ranges.
                JDictionary[] ranges = new JDictionary[item.Ranges.Count];
                for (int i = 0; i < item.Ranges.Count; i++)
                {
                    ranges[i] = new JDictionary
                    {
                        { "start", item.Ranges[i].Start },
                        { "end", item.Ranges[i].End }
                    };
                }
                evt["ranges"] = ranges;
                // Sets the key with a null value, so it is present in the dictionary that gets
                // encoded.
                evt["sitename"] = null;

                dictEvents.Add(evt);
            }

            // The identity parser keeps the decoded JSON as the result value, and the lambda
            // adapts the generic callback to the non-generic ResultCallback.
            POST<object>("playbacks", dictEvents.ToArray(), o => o, (result) => { cb_result(result); }, TelemetryBaseUrl);
        }

        #endregion
    }
}
