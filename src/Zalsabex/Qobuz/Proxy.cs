/*
 * Wraps a remote JSON web API in typed calls that build parameters, send the request and return
 * parsed results. Each call collects its arguments into a key-sorted QueryParams, and every GET
 * signs that set with a timestamp and an MD5 digest before the query string is built. All requests
 * pass through HTTP_Async, which adds the user-token and app-id headers, sends through EasyHttp
 * and maps HTTP status codes to Status values; HandleJsonResponse then decodes the body and runs a
 * caller-supplied parser. Paged GETs asking for more than _max_req_limit items are split into
 * several requests whose items are concatenated. LoginResult is the shared session state: the
 * login calls set it, LocalLogout clears it, and HTTP_Async reads it whenever no explicit token is
 * passed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Base;
using Zalsabex;
using Zalsabex.JSONExtensions;
using System.Collections;
using Zalsabex.Logging;

namespace Zalsabex.Qobuz
{
    /// <summary>
    /// One instance holds one session, LoginResult, and sends every request with the same app id.
    /// Public methods come in two styles. Methods with a ResultCallback report through that
    /// callback, and methods returning Task&lt;Result&lt;T&gt;&gt; can be awaited; many callback
    /// methods only await their Task twin and pass the result on.
    /// </summary>
    public class Proxy
    {
        public int HttpGetConnectionLimit = 20;
        private static readonly Logger Log = new Zalsabex.Logging.Logger("qobuz", "qobuzdebug", Zalsabex.BitsManagement.Bits.Gate("zalsabex.broker.qobuz.qobuz_debug"));

        public static readonly int MaxPageLimit = 10000;

        /// <summary>
        /// Ordered parameter set shared by query-string building and request signing. Because the
        /// same sorted order feeds both, the signature is computed over keys in exactly the order
        /// the query string lists them.
        /// </summary>
        private class QueryParams
        {
            /// <summary>
            /// The default string comparer orders the keys, so the caller's argument order has no
            /// effect on the output.
            /// </summary>
            public SortedDictionary<string, object> Values { get; private set; }

            /// <summary>
            /// The arguments alternate key, value. A key must be a string, and a null key throws. A
            /// null value drops the pair, so optional arguments passed as null never reach the
            /// query or the signature. If a key repeats, the later value overwrites the earlier
            /// one.
            /// </summary>
            public QueryParams(object[] ps)
            {
                Values = new SortedDictionary<string, object>();
                if (ps.Length % 2 != 0)
                    throw new ArgumentException("odd number of param pairs");
                for (int i = 0; i < ps.Length; i += 2)
                {
                    string k = (string)ps[i];
                    if (k == null)
                        throw new ArgumentException("null key");
                    object v = ps[i + 1];
                    if (v != null)
                        Values[k] = v;
                }
            }

            /// <summary>
            /// Builds key=value pairs joined by '&amp;', URL-encoding both keys and values. For
            /// example, Values {album_id: "12", limit: 50} produce "album_id=12&amp;limit=50".
            /// </summary>
            public override string ToString()
            {
                StringBuilder s = new StringBuilder();
                bool first = true;
                foreach (KeyValuePair<string, object> kp in Values)
                {
                    string k = kp.Key;
                    object v = kp.Value;
                    if (v != null)
                    {
                        if (first) first = false; else s.Append('&');
                        // The key is written once and the non-null items follow, joined by
                        // unencoded commas; each item is encoded on its own. For example,
                        // genre_ids [10, 64] becomes "genre_ids=10,64".
                        if (v is IList)
                        {
                            IList lv = v as IList;

                            bool first2 = true;
                            foreach (object vi in lv)
                            {
                                if (vi != null)
                                {
                                    if (first2)
                                    {
                                        first2 = false;
                                        s.Append(UrlEncoding.Encode(k));
                                        s.Append('=');
                                    }
                                    else
                                    {
                                        s.Append(',');
                                    }
                                    s.Append(UrlEncoding.Encode(vi.ToString()));
                                }
                            }
                        }
                        else
                        {
                            s.Append(UrlEncoding.Encode(k));
                            s.Append('=');
                            s.Append(UrlEncoding.Encode(v.ToString()));
                        }
                    }
                }
                return s.ToString();
            }

            /// <summary>
            /// Unboxes the stored value with (int), so it works only when "limit" was stored as a
            /// boxed int. A nullable int with a value boxes as int, so int? arguments qualify.
            /// Returns null when the pair was dropped for being null.
            /// </summary>
            internal int? Limit
            {
                get
                {
                    object o;
                    return Values.TryGetValue("limit", out o) ? (int?)((int)o) : null;
                }
            }

            /// <summary>
            /// Follows the same unboxing rule as Limit. GET_PartialListAsync reads it as the
            /// starting position for split requests.
            /// </summary>
            internal int? Offset
            {
                get
                {
                    object o;
                    return Values.TryGetValue("offset", out o) ? (int?)((int)o) : null;
                }
            }

            /// <summary>
            /// Adds request_ts and request_sig to Values. The digest input is the endpoint with
            /// every '/' removed, then each key followed directly by its value in sorted order,
            /// then the timestamp, then AppSecret.
            /// </summary>
            public void SignParams(string endpoint)
            {
                // For example, endpoint "track/get" with track_id=5 starts the input as
                // "trackgettrack_id5", followed by the timestamp and the secret.
                var str = new StringBuilder(endpoint.Replace("/", ""));
                
                // The two fields are removed first so they are never hashed into a new signature.
                // This matters because GET_PartialListAsync signs the same object again on every
                // follow-up request.
                Values.Remove("request_ts");
                Values.Remove("request_sig");
                foreach(var kp in Values)
                {
                    if (kp.Value != null)
                    {
                        str.Append(kp.Key);
                        // Values are appended with no URL encoding, a list as its items joined by
                        // commas as ToString writes it. The signature is therefore over raw
                        // values, while the query string carries encoded ones.
                        str.Append(kp.Value is IList lv ? string.Join(",", lv.Cast<object>().Where(x => x != null)) : kp.Value);

                    }
                }
                // The timestamp is whole Unix seconds of the current UTC time, and the same value
                // is both hashed and sent.
                var now = QobuzUtils.ToUnixTimeSeconds(DateTime.UtcNow);
                str.Append(now);
                str.Append(AppSecret);
                string str_md5 = Utils.StringMD5(str.ToString());

                // Both fields are stored after the digest is computed, so they appear in the query
                // string that ToString produces afterwards.
                Values["request_ts"] = now;
                Values["request_sig"] = str_md5;
            }
        }

        /// <summary>
        /// Request payload text, paired with the Content-Type header it is sent with.
        /// </summary>
        private class Body
        {
            public string Content;
            public string ContentType;
        }

        /// <summary>
        /// A single outgoing call: HTTP verb, full URL, and an optional body that HTTP_Async sends
        /// only for POST.
        /// </summary>
        private class Request
        {
            public string Url;
            public HttpMethod Method;
            public Body Body;

            public Request(HttpMethod method, string url, Body body = null, String client_etag = null)
            {
                Url = url;
                Method = method;

                Body = body;
            }
        }

        /// <summary>
        /// Content of a successful response. ContentType is read from the response headers and
        /// Content holds the body as text.
        /// </summary>
        private class Response
        {
            public string ContentType;
            public string Content;
        }

        /// <summary>
        /// Serialises an object with JSON.JsonEncode and labels it as UTF-8 JSON.
        /// </summary>
        private Body JsonBody(object json)
        {
            return new Body()
            {
                Content = JSON.JsonEncode(json),
                ContentType = "application/json;charset=UTF-8"
            };
        }

        /// <summary>
        /// Builds a form-encoded body from alternating key/value arguments. Unlike a QueryParams
        /// set, it is never signed.
        /// </summary>
        private Body ParamsBody(params object[] ps)
        {
            return new Body()
            {
                Content = ParamsToString(ps),
                ContentType = "application/x-www-form-urlencoded"
            };
        }

        /// <summary>
        /// An empty set. GET_Async still adds the signature fields to it.
        /// </summary>
        private QueryParams Params()
        {
            return Params(new object[] { });
        }

        private QueryParams Params(params object[] ps)
        {
            return new QueryParams(ps);
        }

        /// <summary>
        /// Joins the pairs in argument order without sorting. Values are URL-encoded but keys are
        /// written as given. A list value is written through its ToString, not expanded as
        /// QueryParams.ToString expands it. A pair whose value is null contributes neither key nor
        /// value.
        /// </summary>
        private String ParamsToString(params object[] ps)
        {
            if (ps.Length % 2 != 0)
                throw new ArgumentException("odd number of param pairs");
            StringBuilder s = new StringBuilder();
            bool first = true;
            for (int i = 0; i < ps.Length; i += 2)
            {
                if (first) first = false; else s.Append('&');
                string k = (string)ps[i];
                if (k == null)
                    throw new ArgumentException("null key");
                object v = ps[i + 1];
                if (v != null)
                {
                    s.Append(k);
                    s.Append('=');
                    s.Append(UrlEncoding.Encode(v.ToString()));
                }
            }
            return s.ToString();
        }

        /// <summary>
        /// The identity parser passes the decoded JSON through untouched, so cb_result receives the
        /// raw object tree as its value.
        /// </summary>
        private void GET(string endpoint, QueryParams parameters, ResultCallback cb_result)
        {
            GET<object>(endpoint, parameters, x => x,
                result => cb_result(result));
        }

        /// <summary>
        /// POST with query parameters and no body. The JSON result is passed through unparsed.
        /// </summary>
        private void POST(string endpoint, QueryParams parameters, ResultCallback cb_result)
        {
            POST<object>(endpoint, parameters, null, x => x,
                result => cb_result(result));
        }

        /// <summary>
        /// POST with a body and an empty parameter set, so the URL ends in "?" followed by an empty
        /// query.
        /// </summary>
        private void POST(string endpoint, Body body, ResultCallback cb_result)
        {
            POST<object>(endpoint, Params(), body, x => x,
                result => cb_result(result));
        }

        /// <summary>
        /// Passes a null parameter set, so parameters?.ToString() yields null and the URL ends in a
        /// bare "?".
        /// </summary>
        private void POST<T>(string endpoint, Body body, Func<object, T> parse_json, ResultCallback<T> cb_result)
        {
            POST<T>(endpoint, null, body, parse_json,
                result => cb_result(result));
        }

        private void POST<T>(string endpoint, QueryParams parameters, Func<object, T> parse_json, ResultCallback<T> cb_result)
        {
            POST<T>(endpoint, parameters, null, parse_json,
                result => cb_result(result));
        }

        private void DELETE(string endpoint, QueryParams parameters, ResultCallback cb_result)
        {
            DELETE<object>(endpoint, parameters, x => x,
                result => cb_result(result));
        }

        /// <summary>
        /// Forwards with a null etag to the overload that takes a client etag.
        /// </summary>
        private void GET<T>(string endpoint, QueryParams parameters, Func<object, T> parse_json, ResultCallback<T> cb_result)
        {
            GET<T>(endpoint, parameters, null, parse_json, cb_result);
        }

        /// <summary>
        /// Forwards with a null etag. The callback-style paged call still goes through
        /// GET_PartialListAsync, so large limits are split.
        /// </summary>
        private void GET_PartialList<T>(string endpoint, QueryParams parameters, Func<object, PartialList<T>> parse_json, ResultCallback<PartialList<T>> cb_result)
        {
            GET_PartialList<T>(endpoint, parameters, null, parse_json, cb_result);
        }

        /// <summary>
        /// Captures the CallingThread before awaiting. The result callback is then posted back to
        /// that captured context rather than run on whichever thread finished the request.
        /// </summary>
        private async void HTTP(Request request, string access_token, ResultCallback<Response> cb_result)
        {
            CallingThread cx = CallingThread.Current;

            var result = await HTTP_Async(request, access_token, CancellationToken.None);

            cx.Post(() => cb_result(result));
        }

        /// <summary>
        /// Sends one request and converts the outcome into a Result. A 2xx status yields a
        /// Response, a known error code yields its mapped Status, and an exception yields
        /// NetworkTimeout or UnexpectedError. The returns rely on Result's implicit conversions
        /// from a Response and from a Status.
        /// </summary>
        private async Task<Result<Response>> HTTP_Async(Request request, string access_token, CancellationToken canceltoken)
        {
            EasyHttp.Params eh_params = new EasyHttp.Params
            {
                Url = request.Url,
                UserAgent = _useragent.External,
                Headers = new Dictionary<string, string>()
            };

            Log.WriteDebug("[http] beginning request {0} {1}", request.Method, LogRedaction.UrlForLog(request.Url));

            // An explicit access_token takes precedence over the session token. With neither
            // present, no X-User-Auth-Token header is sent.
            if (access_token != null)
            {
                eh_params.Headers.Add("X-User-Auth-Token", access_token);
            }
            else if (LoginResult != null)
            {
                eh_params.Headers.Add("X-User-Auth-Token", LoginResult.UserToken);
            }

            // The app id header is added to every request, whether or not a user is logged in.
            eh_params.Headers.Add("X-App-Id", AppId);

            // A body is attached only to POST. A body given with any other verb is ignored.
            if ((request.Method == HttpMethod.Post) && (request.Body != null))
            {
                eh_params.Content = EasyHttp.ContentFromString(request.Body.Content, request.Body.ContentType);
            }

            try
            {
                IHttpResult http_result = await EasyHttp.QueryAsync(request.Method, eh_params);

                // Any status from 200 through 299 is success. The Content-Type header and the body
                // text are copied into the Response.
                if ((http_result.StatusCode >= 200) && (http_result.StatusCode < 300))
                {
                    string content = await http_result.GetStringAsync();
                    return new Response { ContentType = http_result.Headers["Content-Type"], Content = content };
                }
                else
                {
                    // The error body is read and logged together with the redacted URL before the
                    // status is mapped.
                    string responsebody = await http_result.GetStringAsync();
                    var safeurl = LogRedaction.UrlForLog(request.Url);
                    Log.WriteWarning("[http] {0} {1} => {2}: {3}", request.Method, safeurl, http_result.StatusCode, responsebody);

                    // A 429 status only adds a log line carrying the Retry-After value ("n/a" when
                    // absent). It then falls through to UnexpectedError like any unlisted code.
                    if (http_result.StatusCode == 429)
                    {
                        var retryAfter = http_result.Headers["Retry-After"];
                        Log.WriteWarning("[http] {0} {1} => 429 rate limited (Retry-After: {2}); retry behavior unchanged", request.Method, safeurl, retryAfter ?? "n/a");
                    }

                    // Status mapping: 400 and 402 become InvalidRequest, 401 becomes Unauthorized,
                    // 404 becomes NotFound, 999 becomes NetworkError, and anything else becomes
                    // UnexpectedError with the code in the message.
                    if (http_result.StatusCode == 400) return Status.InvalidRequest;
                    if (http_result.StatusCode == 401)
                    {
                        // GotNotLoggedIn fires before the Unauthorized result is returned.
                        // Handlers therefore run before the caller's callback sees the failure.
                        OnNotLoggedIn();
                        return Status.Unauthorized;
                    }
                    if (http_result.StatusCode == 402) return Status.InvalidRequest;
                    if (http_result.StatusCode == 404) return Status.NotFound;
                    if (http_result.StatusCode == 999) return new Result<Response>(Status.NetworkError, string.Format("got http status code: {0}", http_result.StatusCode));

                    return new Result<Response>(Status.UnexpectedError, string.Format("got http status code: {0}", http_result.StatusCode));
                }
            }
            catch (OperationCanceledException  e)
            {
                return new Result<Response>(Status.NetworkTimeout, string.Format("got operationcanceled: {0}", e.ToString()));
            }
            catch (Exception e)
            {
                return new Result<Response>(Status.UnexpectedError, string.Format("got exception while sending web request: {0}", e.ToString()));
            }
        }

        /// <summary>
        /// Runs in two stages, each with its own failure path. A body that is not valid JSON, or a
        /// parser that throws, yields InvalidRemoteData instead of an exception. A parser that
        /// casts or looks up keys can therefore fail safely on unexpected shapes.
        /// </summary>
        private Result<T> HandleJsonResponse<T>(string url, string etag, Func<object, T> parse_json, string responsebody)
        {
            object o_responsebody;
            try
            {
                o_responsebody = JSON.JsonDecode(responsebody);
            }
            catch (Exception e)
            {
                Log.WriteWarning("[http] {0} failed (json): {1}", LogRedaction.UrlForLog(url), e);
                return Status.InvalidRemoteData;
            }

            T result;
            try
            {
                // A non-null etag is injected into a top-level dictionary under "ETag" so that the
                // parser can read it. Any other JSON root is left untouched.
                if (etag != null && o_responsebody is JDictionary)
                    ((JDictionary)o_responsebody)["ETag"] = etag;

                result = parse_json(o_responsebody);
            }
            catch (Exception e)
            {
                Log.WriteWarning("[http] {0} failed (deserialize): {1}", LogRedaction.UrlForLog(url), e);
                // The raw body is logged only when deserialisation fails, so the mismatched
                // payload can be inspected.
                Log.WriteWarning("[http] content: {0}", responsebody);
                return Status.InvalidRemoteData;
            }

            return result;
        }

        /// <summary>
        /// Callback wrapper over GET_PartialListAsync. Being async void, it calls cb_result after
        /// the await resumes; it does not post to a CallingThread as HTTP does.
        /// </summary>
        private async void GET_PartialList<T>(string endpoint, QueryParams parameters, string client_etag, Func<object, PartialList<T>> parse_json, ResultCallback<PartialList<T>> cb_result)
        {
            var r = await GET_PartialListAsync(endpoint, parameters, client_etag, parse_json, CancellationToken.None);
            cb_result(r);
        }

        /// <summary>
        /// Same as the previous overload, but the access token is passed through to the request
        /// header.
        /// </summary>
        private async void GET_PartialList<T>(string endpoint, QueryParams parameters, string access_token, string client_etag, Func<object, PartialList<T>> parse_json, ResultCallback<PartialList<T>> cb_result)

        {

            var r = await GET_PartialListAsync(endpoint, parameters, access_token, client_etag, parse_json, CancellationToken.None);

            cb_result(r);

        }

        /// <summary>
        /// Forwards with a null access token, so HTTP_Async falls back to the session token.
        /// </summary>
        private async Task<Result<PartialList<T>>> GET_PartialListAsync<T>(string endpoint, QueryParams parameters, string client_etag, Func<object, PartialList<T>> parse_json, CancellationToken canceltoken)
        {
            return await GET_PartialListAsync(endpoint, parameters, null, client_etag, parse_json, canceltoken);
        }

        /// <summary>
        /// Fetches a paged list, splitting the request when the asked-for limit exceeds
        /// _max_req_limit. With no limit, or a limit within the cap, a single GET_Async call is
        /// made.
        /// </summary>
        private async Task<Result<PartialList<T>>> GET_PartialListAsync<T>(string endpoint, QueryParams parameters, string access_token, string client_etag, Func<object, PartialList<T>> parse_json, CancellationToken canceltoken)
        {
            if (parameters.Limit != null && parameters.Limit > _max_req_limit)
            {
                // The splitting starts from the caller's offset, or from 0 when no offset was
                // given. askedfor keeps the original limit for the stop test.
                int offset = parameters.Offset ?? 0;
                int left = parameters.Limit ?? _max_req_limit;
                var askedfor = left;

                var gotsofar = 0;

                // The combined list reports the caller's starting offset, and its TotalCount is
                // overwritten by each successful page.
                PartialList<T> ret_list = new PartialList<T>
                {
                    Offset = offset,
                    TotalCount = 0,
                    Items = new List<T>(),
                };

                // fx is declared null first so the lambda can call itself recursively, one call
                // per page.
                Func<Task<Result<PartialList<T>>>> fx = null;

                fx = async () =>
                {
                    // Reached only if a previous page used up the remaining count.
                    if (left <= 0) return ret_list;

                    // Each page asks for at most _max_req_limit items, and the last page asks only
                    // for what is left.
                    var lim = Math.Min(_max_req_limit, left);

                    // The caller's parameter object is overwritten in place. GET_Async re-signs it
                    // each time, which is why SignParams drops the old signature fields first.
                    parameters.Values["offset"] = offset;
                    parameters.Values["limit"] = lim;

                    var r = await GET_Async(endpoint, parameters, access_token, null, parse_json, canceltoken);

                    if (r.IsSuccess)
                    {
                        foreach (var item in r.Value.Items)
                        {
                            ret_list.Items.Add(item);
                        }

                        ret_list.TotalCount = r.Value.TotalCount;

                        // The loop stops once the server's total is reached, once the requested
                        // count is reached, or once a page adds nothing new (Items.Count still
                        // equals gotsofar). For example, limit 2500 at offset 0 with a total of
                        // 5000 gives pages of 1000, 1000 and 500, and stops at 2500.
                        if (ret_list.Items.Count >= r.Value.TotalCount || ret_list.Items.Count >= askedfor || ret_list.Items.Count == gotsofar)
                        {
                            return ret_list;
                        }

                        // The next offset comes from the offset the server reported plus the items
                        // it actually returned. A short page is therefore not skipped past.
                        offset = r.Value.Offset + r.Value.Items.Count;
                        left = left - r.Value.Items.Count;
                        gotsofar = ret_list.Items.Count;

                        return await fx();
                    }

                    // A failed page returns that failure. Items gathered from earlier pages are
                    // discarded.
                    return r;

                };

                return await fx();
            }

            return await GET_Async(endpoint, parameters, access_token, null, parse_json, canceltoken);
        }

        /// <summary>
        /// Callback wrapper over GET_Async&lt;T&gt; that uses no cancellation token.
        /// </summary>
        private async void GET<T>(string endpoint, QueryParams parameters, string client_etag, Func<object,T> parse_json,  ResultCallback<T> cb_result)
        {
            var r = await GET_Async<T>(endpoint, parameters, client_etag, parse_json, CancellationToken.None);

            cb_result(r);
        }

        private async Task<Result<T>> GET_Async<T>(string endpoint, QueryParams parameters, string client_etag, Func<object, T> parse_json, CancellationToken canceltoken)
        {
            return await GET_Async<T>(endpoint, parameters, null, client_etag, parse_json, canceltoken);
        }

        /// <summary>
        /// The core GET: it signs, builds the URL, sends the request and parses the response.
        /// parameters must be non-null, because SignParams is called on it before the
        /// null-conditional ToString.
        /// </summary>
        private async Task<Result<T>> GET_Async<T>(string endpoint, QueryParams parameters, string access_token, string client_etag, Func<object, T> parse_json, CancellationToken canceltoken)
        {
            parameters.SignParams(endpoint);

            // Endpoints are relative, for example "track/get", and are appended directly after
            // BaseUrl.
            string url = BaseUrl + endpoint + "?" + parameters?.ToString();

            var result = await HTTP_Async(new Request(HttpMethod.Get, url, null, client_etag), access_token, canceltoken);          
            if(result.IsSuccess)
            {
                return HandleJsonResponse<T>(url, null, parse_json, result.Value.Content);
            }
           
            // Copies the failure status and message into a Result of the caller's type.
            return new Result<T>(result);
        }

        /// <summary>
        /// POST through the callback-style HTTP helper, so cb_result runs on the captured
        /// CallingThread. The parameters go into the URL as given, without the signature fields
        /// that GET_Async adds.
        /// </summary>
        private void POST<T>(string endpoint, QueryParams parameters, Body body, Func<object, T> parse_json, ResultCallback<T> cb_result)
        {
            string url = BaseUrl + endpoint + "?" + parameters?.ToString();

            HTTP(new Request(HttpMethod.Post, url, body), null, result =>
            {
                if (result.IsSuccess)
                {
                    // A null Response value is reported as plain Success, with no parsing.
                    if (result.Value == null)
                    {
                        cb_result(Status.Success);
                    }
                    else
                    {
                        cb_result(HandleJsonResponse(url, null, parse_json, result.Value.Content));
                    }
                }
                else
                {
                    cb_result(new Result<T>(result));
                }
            });
        }

        /// <summary>
        /// Awaitable counterpart of POST&lt;T&gt;, using the same null-response and parsing rules.
        /// The URL query is unsigned, as in POST&lt;T&gt;.
        /// </summary>
        private async Task<Result<T>> POST_Async<T>(string endpoint, QueryParams parameters, Body body, Func<object, T> parse_json, CancellationToken canceltoken)
        {
            string url = BaseUrl + endpoint + "?" + parameters?.ToString();

            var res = await HTTP_Async(new Request(HttpMethod.Post, url, body), null, canceltoken);

            if (res.IsSuccess)
            {
                if (res.Value == null)
                {
                   return Status.Success;
                }
                else
                {
                    return HandleJsonResponse(url, null, parse_json, res.Value.Content);
                }
            }
            else
            {
                return new Result<T>(res);
            }
        }
        
        /// <summary>
        /// DELETE with its parameters in the query string. A successful body is always run through
        /// HandleJsonResponse, so an empty body is reported as InvalidRemoteData.
        /// </summary>
        private void DELETE<T>(string endpoint, QueryParams parameters, Func<object, T> parse_json, ResultCallback<T> cb_result)
        {
            string url = BaseUrl + endpoint + "?" + parameters?.ToString();

            HTTP(new Request(HttpMethod.Delete, url), null, result =>
            {
                if (result.IsSuccess)
                {
                    cb_result(HandleJsonResponse(url, null, parse_json, result.Value.Content));
                }
                else
                {
                    cb_result(new Result<T>(result));
                }
            });
        }

        /// <summary>
        /// The largest limit one request carries. Paged calls with a higher limit are split into
        /// requests of this size.
        /// </summary>
        private const int _max_req_limit = 1000;

        /// <summary>
        /// Endpoints are appended without a separator, so they must not start with '/'.
        /// </summary>
        private const string BaseUrl = "https://www.qobuz.com/api.json/0.2/";

        /// <summary>
        /// Sent in the X-App-Id header on every request.
        /// </summary>
        private const string AppId = "APP_ID_PLACEHOLDER";

        /// <summary>
        /// Used as the final part of every GET signature input, and included in GetState.
        /// </summary>
        private const string AppSecret = "APP_SECRET_PLACEHOLDER";

        /// <summary>
        /// The constructor substitutes a DummyHttpCache when no cache is given, so this field is
        /// non-null after construction.
        /// </summary>
        private readonly IHttpCache _cache;

        private readonly UserAgent _useragent;

        /// <summary>
        /// The session state. It is null when logged out, and HTTP_Async reads its UserToken
        /// whenever a call passes no explicit token.
        /// </summary>
        public LoginResult LoginResult;

        public string UserId { get { return LoginResult == null ? null : LoginResult.UserId; } }

        public string UserToken { get { return LoginResult == null ? null : LoginResult.UserToken; } }

        /// <summary>
        /// Raised from HTTP_Async whenever the server answers with a 401 status.
        /// </summary>
        public event Action<Proxy> GotNotLoggedIn;

        /// <summary>
        /// Snapshot of the connection settings and the current token. userToken is null when no one
        /// is logged in.
        /// </summary>
        public JDictionary GetState()
        {
            JDictionary state = new JDictionary();
            state.Add("baseUrl", BaseUrl);
            state.Add("appId", AppId);
            state.Add("appSecret", AppSecret);
            state.Add("userToken", LoginResult?.UserToken);
            return state;
        }

        private void OnNotLoggedIn()
        {
            // The handler is copied to a local first, so an unsubscribe between the null check and
            // the call cannot cause a null invocation.
            Action<Proxy> got_not_logged_in = GotNotLoggedIn;
            if (got_not_logged_in != null)
                got_not_logged_in(this);
        }

        /// <summary>
        /// Chains to the full constructor with null client id and version.
        /// </summary>
        public Proxy(UserAgent useragent, IHttpCache cache = null) : this(useragent, null, null, cache)
        {
        }


        public Proxy(UserAgent useragent, string clientid, string clientversion, IHttpCache cache = null)
        {
            _useragent = useragent;
            // Falls back to DummyHttpCache when no cache is supplied.
            _cache = cache ?? new DummyHttpCache();
        }

        /// <summary>
        /// A login name containing '@' is sent under "email" and any other name under "username".
        /// The password is sent as its MD5 digest, never as clear text. On success, LoginResult is
        /// replaced, so later requests carry the new user token.
        /// </summary>
        public void Login(string username_or_email, string password, string device_manufacturer_id, ResultCallback<LoginResult> cb_result)
        {
            bool is_email = username_or_email.Contains('@');
            GET("user/login",
                Params(
                    is_email ? "email" : "username", username_or_email,
                    "password", Utils.StringMD5(password),
                    "device_manufacturer_id", device_manufacturer_id),
                LoginResult.Parse,
                result => {
                    // On failure, the previous LoginResult is kept unchanged.
                    if (result.IsSuccess)
                    {
                        LoginResult = result.Value;
                    }
                    cb_result(result);
                });
        }

        /// <summary>
        /// Validates an existing token rather than a password. The token is stored first so that
        /// HTTP_Async sends it as X-User-Auth-Token, because this GET passes no explicit token.
        /// </summary>
        public void UpdateLoginInfo(string auth_token, ResultCallback<LoginResult> cb_result)
        {
            if(LoginResult == null)
            {
                // Creates an empty LoginResult so there is something to hold the token when no
                // session exists yet.
                LoginResult = new LoginResult();
            }
            LoginResult.UserToken = auth_token;
            GET("user/login",
                Params(),
                LoginResult.Parse,
                result =>
                {
                    if (result.IsSuccess)
                    {
                        // On success, the whole LoginResult is replaced by the parsed server
                        // reply. On failure, LoginResult keeps the bare token set above.
                        LoginResult = result.Value;
                    }
                    cb_result(result);
                });
        }

        /// <summary>
        /// Clears only local state and sends no request. Later calls go out without a user token
        /// unless one is passed explicitly.
        /// </summary>
        public void LocalLogout()
        {
            LoginResult = null;
        }

        public void GetUser(string user_id, ResultCallback<User> cb_result)
        {
            GET("user/get",
                Params("user_id", user_id),
                User.Parse, cb_result);
        }

        /// <summary>
        /// The response's "status" string is returned as the result.
        /// </summary>
        public void ResetPassword(string username, string email, ResultCallback<string> cb_result)
        {
            GET("user/resetPassword",
                Params(
                    "username", username,
                    "email", email),
                o => o.GetString("status"), cb_result);
        }

        /// <summary>
        /// The extra enum is sent in lower case. offset and limit are forced to 0; this is a plain
        /// GET, so no page splitting applies.
        /// </summary>
        public void GetAlbum(string album_id, ExtraAlbumData? extra, ResultCallback<Album> cb_result)
        {
            GET("album/get",
                Params(
                    "album_id", album_id,
                    "extra", extra == null ? null : extra.Value.ToString().ToLowerInvariant(),
                    "offset", 0,
                    "limit", 0),
                 Album.Parse, cb_result);
        }

        /// <summary>
        /// Callback wrapper that awaits GetAlbumTracksAsync with no cancellation.
        /// </summary>
        public async void GetAlbumTracks(string album_id, int? offset, int? limit, ResultCallback<PartialList<Track>> cb_result)
        {
            var x = await GetAlbumTracksAsync(album_id, offset, limit, CancellationToken.None);

            cb_result(x);
        }

        /// <summary>
        /// Reads the album endpoint's "tracks" list. A limit above _max_req_limit is fetched in
        /// several signed requests.
        /// </summary>
        public Task<Result<PartialList<Track>>> GetAlbumTracksAsync(string album_id, int? offset, int? limit, CancellationToken cancelToken)
        {
            return GET_PartialListAsync(
                "album/get",
                Params(
                    "album_id", album_id,
                    "offset", offset,
                    "limit", limit),
                null,
                PartialList<Track>.Parse(Track.Parse, "tracks"), cancelToken);
        }

        public void GetFeaturedAlbums(IList<string> filter_genre_ids, string filter_supplier_id, FeaturedAlbumsType? type, int offset, int limit, ResultCallback<PartialList<Album>> cb_result)
        {
            GetFeaturedAlbums(filter_genre_ids, filter_supplier_id, type, null, offset, limit, cb_result);
        }

        /// <summary>
        /// A non-null user_token goes into the query as user_auth_token. The header still uses the
        /// session token, because no explicit token is passed.
        /// </summary>
        public void GetFeaturedAlbums(IList<string> filter_genre_ids, string filter_supplier_id, FeaturedAlbumsType? type, string user_token, int offset, int limit, ResultCallback<PartialList<Album>> cb_result)
        {
            GET_PartialList(
                "album/getFeatured",
                Params(
                    "genre_ids", filter_genre_ids,
                    "supplier_id", filter_supplier_id,
                    "type", type.ToApiString(),
                    "offset", offset,
                    "limit", limit,
                    "user_auth_token", user_token),
                PartialList<Album>.Parse(Album.Parse, "albums"), cb_result);
        }

        /// <summary>
        /// A limit above _max_req_limit is split into several requests.
        /// </summary>
        public void SearchAlbums(string query, int? offset, int? limit, ResultCallback<PartialList<Album>> cb_result)
        {
            GET_PartialList(
                "album/search",
                Params(
                    "query", query,
                    "offset", offset,
                    "limit", limit),
                PartialList<Album>.Parse(Album.Parse, "albums"), cb_result);
        }

        public void GetArticle(string article_id, ResultCallback<MagazineArticle> cb_result)
        {
            GET("article/get",
                Params("article_id", article_id),
                MagazineArticle.Parse, cb_result);
        }

        public void GetArticleRelatedContent(string article_id, ResultCallback<MagazineArticleRelatedContent> cb_result)
        {
            GET("article/getRelatedContent",
                Params("article_id", article_id),
                MagazineArticleRelatedContent.Parse, cb_result);
        }

        /// <summary>
        /// A single rubric id is sent as a plain value. The list overload below sends its ids
        /// comma-joined under the same key.
        /// </summary>
        public void GetLastArticles(string filter_rubric_id, int? offset, int? limit, ResultCallback<PartialList<MagazineArticle>> cb_result)
        {
            GET_PartialList("article/listLastArticles",
                Params(
                    "rubric_ids", filter_rubric_id,
                    "offset", offset,
                    "limit", limit),
                PartialList<MagazineArticle>.Parse(MagazineArticle.Parse, "articles"), cb_result);
        }

        public void GetLastArticles(List<string> filter_rubric_ids, int? offset, int? limit, ResultCallback<PartialList<MagazineArticle>> cb_result)
        {
            GET_PartialList("article/listLastArticles",
                Params(
                    "rubric_ids", filter_rubric_ids,
                    "offset", offset,
                    "limit", limit),
                PartialList<MagazineArticle>.Parse(MagazineArticle.Parse, "articles"), cb_result);
        }

        public void GetArticleRubrics(int? offset, int? limit, ResultCallback<PartialList<MagazineRubric>> cb_result)
        {
            GET_PartialList("article/listRubrics",
                Params(
                    "offset", offset,
                    "limit", limit),
                PartialList<MagazineRubric>.Parse(MagazineRubric.Parse, "rubrics"), cb_result);
        }

        public void SearchArticles(string query, int? offset, int? limit, ResultCallback<PartialList<MagazineArticle>> cb_result)
        {
            GET_PartialList("article/search",
                Params(
                    "query", query,
                    "offset", offset,
                    "limit", limit),
                PartialList<MagazineArticle>.Parse(MagazineArticle.Parse, "articles"), cb_result);
        }

        public void GetArtist(string artist_id, string album_filter, string playlist_filter, string track_filter, ResultCallback<Artist> cb_result)
        {
            GET("artist/get",
                Params(
                    "artist_id", artist_id,
                    "album_filter", album_filter,
                    "playlist_filter", playlist_filter,
                    "track_filter", track_filter),
                Artist.Parse, cb_result);
        }

        /// <summary>
        /// Uses the artist endpoint and parses only its "albums" list, paged by offset and limit.
        /// </summary>
        public void GetArtistAlbums(string artist_id, int? offset, int? limit, string album_filter, string playlist_filter, string track_filter, ResultCallback<PartialList<Album>> cb_result)
        {
            GET_PartialList("artist/get",
                Params(
                    "artist_id", artist_id,
                    "offset", offset,
                    "limit", limit,
                    "album_filter", album_filter,
                    "playlist_filter", playlist_filter,
                    "track_filter", track_filter),
                PartialList<Album>.Parse(Album.Parse, "albums"), cb_result);
        }

        /// <summary>
        /// Paged list read from the "artists" key.
        /// </summary>
        public void GetSimilarArtists(string artist_id, int? offset, int? limit, ResultCallback<PartialList<Artist>> cb_result)
        {
            GET_PartialList("artist/getSimilarArtist",
                Params(
                    "artist_id", artist_id,
                    "offset", offset,
                    "limit", limit),
                PartialList<Artist>.Parse(Artist.Parse, "artists"), cb_result);
        }

        public void SearchArtists(string query, int? offset, int? limit, ResultCallback<PartialList<Artist>> cb_result)
        {
            GET_PartialList("artist/search",
                Params(
                    "query", query,
                    "offset", offset,
                    "limit", limit),
                PartialList<Artist>.Parse(Artist.Parse, "artists"), cb_result);
        }

        /// <summary>
        /// The whole response is parsed as a CatalogSearchCount.
        /// </summary>
        public void GetCatalogSearchCount(string query, ResultCallback<CatalogSearchCount> cb_result)
        {
            GET("catalog/count",
                Params("query", query),
                CatalogSearchCount.Parse, cb_result);
        }

        /// <summary>
        /// The response root must be a JSON array. Any other shape makes the cast throw, which
        /// HandleJsonResponse reports as InvalidRemoteData.
        /// </summary>
        public void GetCatalogAutocomplete(string query, int? limit, ResultCallback<List<AutocompleteResult>> cb_result)
        {
            GET("catalog/autocomplete",
                Params(
                    "query", query,
                    "limit", limit),
                o => ((JList)o).Select(x => AutocompleteResult.Parse(x)).ToList(), cb_result);
        }

        /// <summary>
        /// The "type" value selects which featured list is returned, and the parse key must match
        /// it.
        /// </summary>
        public void GetFeaturedArtists(string filter_genre_id, int? offset, int? limit, ResultCallback<PartialList<Artist>> cb_result)
        {
            GET_PartialList("catalog/getFeatured",
                Params(
                    "genre_ids", filter_genre_id,
                    "type", "artists",
                    "offset", offset,
                    "limit", limit),
                PartialList<Artist>.Parse(Artist.Parse, "artists"), cb_result);
        }

        public void GetFeaturedArtists(List<string> filter_genre_ids, int? offset, int? limit, ResultCallback<PartialList<Artist>> cb_result)
        {
            GET_PartialList("catalog/getFeatured",
                Params(
                    "genre_ids", filter_genre_ids,
                    "type", "artists",
                    "offset", offset,
                    "limit", limit),
                PartialList<Artist>.Parse(Artist.Parse, "artists"), cb_result);
        }

        /// <summary>
        /// Sends a single id under "genre_id", whereas the list overload sends "genre_ids".
        /// </summary>
        public void GetFeaturedAlbums(string filter_genre_id, int? offset, int? limit, ResultCallback<PartialList<Album>> cb_result)
        {
            GET_PartialList("catalog/getFeatured",
                Params(
                    "genre_id", filter_genre_id,
                    "type", "albums",
                    "offset", offset,
                    "limit", limit),
                PartialList<Album>.Parse(Album.Parse, "albums"), cb_result);
        }

        public void GetFeaturedAlbums(List<string> filter_genre_ids, int? offset, int? limit, ResultCallback<PartialList<Album>> cb_result)
        {
            GET_PartialList("catalog/getFeatured",
                Params(
                    "genre_ids", filter_genre_ids,
                    "type", "albums",
                    "offset", offset,
                    "limit", limit),
                PartialList<Album>.Parse(Album.Parse, "albums"), cb_result);
        }

        public void GetFeaturedArticles(string filter_genre_id, int? offset, int? limit, ResultCallback<PartialList<MagazineArticle>> cb_result)
        {
            GET_PartialList("catalog/getFeatured",
                Params(
                    "genre_ids", filter_genre_id,
                    "type", "articles",
                    "offset", offset,
                    "limit", limit),
                PartialList<MagazineArticle>.Parse(MagazineArticle.Parse, "articles"), cb_result);
        }

        public void GetFeatureArticles(List<string> filter_genre_ids, int? offset, int? limit, ResultCallback<PartialList<MagazineArticle>> cb_result)
        {
            GET_PartialList("catalog/getFeatured",
                Params(
                    "genre_ids", filter_genre_ids,
                    "type", "articles",
                    "offset", offset,
                    "limit", limit),
                PartialList<MagazineArticle>.Parse(MagazineArticle.Parse, "articles"), cb_result);
        }

        public void GetFeaturedPlaylists(string filter_genre_id, int? offset, int? limit, ResultCallback<PartialList<Playlist>> cb_result)
        {
            GET_PartialList("catalog/getFeatured",
                Params(
                    "genre_ids", filter_genre_id,
                    "type", "playlists",
                    "offset", offset,
                    "limit", limit),
                PartialList<Playlist>.Parse(Playlist.Parse, "playlists"), cb_result);
        }

        public void GetFeaturedPlaylists(List<string> filter_genre_ids, int? offset, int? limit, ResultCallback<PartialList<Playlist>> cb_result)
        {
            GET_PartialList("catalog/getFeatured",
                Params(
                    "genre_ids", filter_genre_ids,
                    "type", "playlists",
                    "offset", offset,
                    "limit", limit),
                PartialList<Playlist>.Parse(Playlist.Parse, "playlists"), cb_result);
        }

        /// <summary>
        /// Returns the integer "total" field of the response.
        /// </summary>
        public void GetCommentCount(string commentable_id, CommentableType type, ResultCallback<int> cb_result)
        {
            GET("comment/count",
                Params(
                    "commentable_id", commentable_id,
                    "commentable_type", type.ToApiString()),
                o => o.GetInt("total"), cb_result);
        }

        /// <summary>
        /// A plain GET, so a limit above _max_req_limit is sent as is rather than split. The parser
        /// is given no list key.
        /// </summary>
        public void GetCommentList(string commentable_id, CommentableType type, int? offset, int? limit, ResultCallback<PartialList<Comment>> cb_result)
        {
            GET("comment/get",
                Params(
                    "commentable_id", commentable_id,
                    "commentable_type", type.ToApiString(),
                    "offset", offset,
                    "limit", limit),
                PartialList<Comment>.Parse(Comment.Parse), cb_result);
        }

        /// <summary>
        /// POST with the fields in the query string and no body.
        /// </summary>
        public void CreateComment(string commentable_id, CommentableType type, string content, ResultCallback<Comment> cb_result)
        {
            POST("comment/create",
                Params(
                    "commentable_id", commentable_id,
                    "commentable_type", type.ToApiString(),
                    "content", content),
                null,
                Comment.Parse, cb_result);
        }

        /// <summary>
        /// Sent as a POST with the id in the query string. The response's "status" string is the
        /// result.
        /// </summary>
        public void DeleteComment(string comment_id, ResultCallback<string> cb_result)
        {
            POST("comment/delete",
                Params(
                    "comment_id", comment_id),
                null,
                o => o.GetString("status"), cb_result);
        }

        /// <summary>
        /// Flags with FlagType.Abuse when no type is given.
        /// </summary>
        public void FlagComment(string comment_id, ResultCallback<string> cb_result)
        {
            FlagComment(comment_id, FlagType.Abuse, cb_result);
        }

        public void FlagComment(string comment_id, FlagType type, ResultCallback<string> cb_result)
        {
            POST("comment/flag",
                Params(
                    "comment_id", comment_id,
                    "type", type.ToApiString()),
                null,
                o => o.GetString("status"), cb_result);
        }

        /// <summary>
        /// Each non-null id list is sent comma-joined under its key, and null lists are dropped.
        /// The request is a signed GET, not a POST.
        /// </summary>
        public Task<Result<string>> CreateFavoritesAsync(IList<string> artist_ids, IList<string> album_ids, IList<string> track_ids, CancellationToken cancelToken)
        {
            return GET_Async("favorite/create",
                Params(
                    "artist_ids", artist_ids,
                    "album_ids", album_ids,
                    "track_ids", track_ids),
                null,
                o => o.GetString("status"), cancelToken);
        }

        /// <summary>
        /// Callback wrapper over CreateFavoritesAsync with no cancellation.
        /// </summary>
        public async void CreateFavorites(List<string> artist_ids, List<string> album_ids, List<string> track_ids, ResultCallback<string> cb_result)
        {
            var result = await CreateFavoritesAsync(artist_ids, album_ids, track_ids, CancellationToken.None);
            cb_result(result);
        }

        /// <summary>
        /// Wraps a single id in a one-item list and leaves the other two kinds null.
        /// </summary>
        public void FavoriteTrack(string track_id, ResultCallback<string> cb_result)
        {
            CreateFavorites(null, null, new List<string> { track_id }, cb_result);
        }

        public Task<Result<string>> FavoriteTracksAsync(IList<string> track_ids, CancellationToken cancelToken)
        {
            return CreateFavoritesAsync(null, null, track_ids, cancelToken);
        }

        public void FavoriteAlbum(string album_id, ResultCallback<string> cb_result)
        {
            CreateFavorites(null, new List<string> { album_id }, null, cb_result);
        }

        public Task<Result<string>> FavoriteAlbumsAsync(IList<string> album_ids, CancellationToken cancelToken)
        {
            return CreateFavoritesAsync(null, album_ids, null, cancelToken);
        }

        public void FavoriteArtist(string artist_id, ResultCallback<string> cb_result)
        {
            CreateFavorites(new List<string> { artist_id }, null, null, cb_result);
        }

        public Task<Result<string>> FavoriteArtistsAsync(IList<string> artist_ids, CancellationToken cancelToken)
        {
            return CreateFavoritesAsync(artist_ids, null, null, cancelToken);
        }

        /// <summary>
        /// Same parameter rules as CreateFavoritesAsync, but through the callback GET.
        /// </summary>
        public void DeleteFavorites(IList<string> artist_ids, IList<string> album_ids, IList<string> track_ids, ResultCallback<string> cb_result)
        {
            GET("favorite/delete",
                Params(
                    "artist_ids", artist_ids,
                    "album_ids", album_ids,
                    "track_ids", track_ids),
                o => o.GetString("status"), cb_result);
        }

        /// <summary>
        /// Wraps the id in a one-item list, with the other kinds null.
        /// </summary>
        public void UnFavoriteTrack(string track_id, ResultCallback<string> cb_result)
        {
            DeleteFavorites(null, null, new List<string> { track_id }, cb_result);
        }

        public void UnFavoriteTracks(IList<string> track_ids, ResultCallback<string> cb_result)
        {
            DeleteFavorites(null, null, track_ids, cb_result);
        }

        public void UnFavoriteAlbum(string album_id, ResultCallback<string> cb_result)
        {
            DeleteFavorites(null, new List<string> { album_id }, null, cb_result);
        }

        public void UnFavoriteAlbums(IList<string> album_ids, ResultCallback<string> cb_result)
        {
            DeleteFavorites(null, album_ids, null, cb_result);
        }

        public void UnFavoriteArtist(string artist_id, ResultCallback<string> cb_result)
        {
            DeleteFavorites(new List<string> { artist_id }, null, null, cb_result);
        }

        /// <summary>
        /// Callback wrapper over GetFavoriteTracksAsync with no cancellation.
        /// </summary>
        public async void GetFavoriteTracks(string user_id, string access_token, int? offset, int? limit, ResultCallback<PartialList<Track>> cb_result)
        {
            var x = await GetFavoriteTracksAsync(user_id, access_token, offset, limit, CancellationToken.None);
            cb_result(x);
        }

        /// <summary>
        /// With an access_token, user_id is left out and the token goes into the auth header.
        /// Without one, user_id is sent and the header falls back to the session token.
        /// </summary>
        public Task<Result<PartialList<Track>>> GetFavoriteTracksAsync(string user_id, string access_token, int? offset, int? limit, CancellationToken canceltoken)
        {
            QueryParams parameters;

            if (access_token != null)
                parameters = Params(
                    "type", "tracks",
                    "offset", offset,
                    "limit", limit);
            else
                parameters = Params(
                    "user_id", user_id,
                    "type", "tracks",
                    "offset", offset,
                    "limit", limit);

            return GET_PartialListAsync(
                "favorite/getUserFavorites",
                parameters,
                access_token,
                null,
                PartialList<Track>.Parse(Track.Parse, "tracks"), canceltoken);
        }

        public async void GetFavoriteAlbums(string user_id, string access_token, int? offset, int? limit, ResultCallback<PartialList<Album>> cb_result)
        {
            var x = await GetFavoriteAlbumsAsync(user_id, access_token, offset, limit, CancellationToken.None);
            cb_result(x);
        }

        /// <summary>
        /// Same token and user_id rules as GetFavoriteTracksAsync, but reading "albums".
        /// </summary>
        public Task<Result<PartialList<Album>>> GetFavoriteAlbumsAsync(string user_id, string access_token, int? offset, int? limit, CancellationToken canceltoken)
        {
            QueryParams parameters;

            if (access_token != null)
                parameters = Params(
                    "type", "albums",
                    "offset", offset,
                    "limit", limit);
            else
                parameters = Params(
                    "user_id", user_id,
                    "type", "albums",
                    "offset", offset,
                    "limit", limit);

            return GET_PartialListAsync<Album>(
                "favorite/getUserFavorites",
                parameters,
                access_token,
                null,
                PartialList<Album>.Parse(Album.Parse, "albums"), canceltoken);
        }

        /// <summary>
        /// Follows the token rule of GetFavoriteTracksAsync, through the callback paged overload
        /// that takes an access token.
        /// </summary>
        public void GetFavoriteArtists(string user_id, string access_token, int? offset, int? limit, ResultCallback<PartialList<Artist>> cb_result)
        {
            QueryParams parameters;

            if (access_token != null)
                parameters = Params(
                    "type", "artists",
                    "offset", offset,
                    "limit", limit);
            else
                parameters = Params(
                    "user_id", user_id,
                    "type", "artists",
                    "offset", offset,
                    "limit", limit);

            GET_PartialList(
                "favorite/getUserFavorites",
                parameters,
                access_token,
                null,
                PartialList<Artist>.Parse(Artist.Parse, "artists"),
                cb_result);
        }

        /// <summary>
        /// Always sends user_id and uses the session token in the header.
        /// </summary>
        public void GetFavoriteArticles(string user_id, int? offset, int? limit, ResultCallback<PartialList<MagazineArticle>> cb_result)
        {
            GET_PartialList("favorite/getUserFavorites",
                Params(
                    "user_id", user_id,
                    "type", "articles",
                    "offset", offset,
                    "limit", limit),
                PartialList<MagazineArticle>.Parse(MagazineArticle.Parse, "articles"), cb_result);
        }

        /// <summary>
        /// The enum is stored as is, so its ToString name is both signed and sent as the "type"
        /// value.
        /// </summary>
        public void IsFavorite(string item_id, FavoriteType type, ResultCallback<bool> cb_result)
        {
            GET("favorite/status",
                Params(
                    "item_id", item_id,
                    "type", type),
                o => o.GetBool("status"), cb_result);
        }

        /// <summary>
        /// Sends the same parameters as IsFavorite. The boolean "status" field of the response is
        /// the result.
        /// </summary>
        public void ToggleFavorite(string item_id, FavoriteType type, ResultCallback<bool> cb_result)
        {
            GET("favorite/toggle",
                Params(
                    "item_id", item_id,
                    "type", type),
                o => o.GetBool("status"), cb_result);
        }

        public void GetGenre(string genre_id, ResultCallback<Genre> cb_result)
        {
            GET("genre/get",
                Params("genre_id", genre_id),
                Genre.Parse, cb_result);
        }

        /// <summary>
        /// The parent id is sent as "parent_id", and a null parent drops the key.
        /// </summary>
        public void GetGenreList(string parent_genre_id, int? offset, int? limit, ResultCallback<PartialList<Genre>> cb_result)
        {
            GET_PartialList("genre/list",
                Params(
                    "parent_id", parent_genre_id,
                    "offset", offset,
                    "limit", limit),
                PartialList<Genre>.Parse(Genre.Parse, "genres"), cb_result);
        }

        /// <summary>
        /// Returns the decoded root dictionary without a typed model. A non-dictionary root fails
        /// the cast and yields InvalidRemoteData.
        /// </summary>
        public void GetFocus(string focus_id, ResultCallback<JDictionary> cb_result)
        {
            GET("focus/get",
                Params("focus_id", focus_id),
                o => (JDictionary)o, cb_result);
        }

        /// <summary>
        /// Paged list read from the "focus" key.
        /// </summary>
        public void GetFocusList(string parent_genre_id, int? offset, int? limit, ResultCallback<PartialList<FocusSummary>> cb_result)
        {
            GET_PartialList("focus/list",
                Params(
                    "parent_id", parent_genre_id,
                    "offset", offset,
                    "limit", limit),
                PartialList<FocusSummary>.Parse(FocusSummary.Parse, "focus"), cb_result);
        }

        public void GetLabel(string label_id, ResultCallback<Label> cb_result)
        {
            GET("label/get",
                Params("label_id", label_id),
                Label.Parse, cb_result);
        }

        /// <summary>
        /// The genre id list is expanded by QueryParams into one comma-joined value.
        /// </summary>
        public void GetLabelList(List<string> filter_genre_ids, int? offset, int? limit, ResultCallback<PartialList<Label>> cb_result)
        {
            GET_PartialList("label/list",
                Params(
                    "genre_ids", filter_genre_ids,
                    "offset", offset,
                    "limit", limit),
                PartialList<Label>.Parse(Label.Parse, "labels"), cb_result);
        }

        /// <summary>
        /// Callback wrapper over GetPlaylistAsync with no cancellation.
        /// </summary>
        public async void GetPlaylist(string playlist_id, ResultCallback<Playlist> cb_result)
        {
            var r = await GetPlaylistAsync(playlist_id, CancellationToken.None);

            cb_result(r);
        }

        public Task<Result<Playlist>> GetPlaylistAsync(string playlist_id, CancellationToken cancelToken)
        {
            return GET_Async(
                "playlist/get",
                Params(
                    "playlist_id", playlist_id),
                null,
                Playlist.Parse, cancelToken);
        }

        /// <summary>
        /// "extra=tracks" makes the playlist endpoint include its tracks, which are parsed as a
        /// paged list. Large limits are split.
        /// </summary>
        public Task<Result<PartialList<Track>>> GetPlaylistTracksAsync(string playlist_id, int? offset, int? limit, CancellationToken cancelToken)
        {
            return GET_PartialListAsync(
                "playlist/get",
                Params(
                    "playlist_id", playlist_id,
                    "extra", "tracks",
                    "offset", offset,
                    "limit", limit),
                null,
                PartialList<Track>.Parse(Track.Parse, "tracks"), cancelToken);
        }

        public void GetPlaylistTracks(string playlist_id, int? offset, int? limit, ResultCallback<PartialList<Track>> cb_result)
        {
            GET_PartialList(
                "playlist/get",
                Params(
                    "playlist_id", playlist_id,
                    "extra", "tracks",
                    "offset", offset,
                    "limit", limit),
                PartialList<Track>.Parse(Track.Parse, "tracks"), cb_result);
        }

        /// <summary>
        /// The "extra" value selects the embedded list, and the parse key "subscribers" must match
        /// it.
        /// </summary>
        public void GetPlaylistSubscribers(string playlist_id, int? offset, int? limit, ResultCallback<PartialList<User>> cb_result)
        {
            GET_PartialList("playlist/get",
                Params(
                    "playlist_id", playlist_id,
                    "extra", "subscribers",
                    "offset", offset,
                    "limit", limit),
                PartialList<User>.Parse(User.Parse, "subscribers"), cb_result);
        }

        /// <summary>
        /// Requests the similar-playlists extra and parses the "similarPlaylist" key.
        /// </summary>
        public void GetSimilarPlaylists(string playlist_id, int? offset, int? limit, ResultCallback<PartialList<Playlist>> cb_result)
        {
            GET_PartialList("playlist/get",
                Params(
                    "playlist_id", playlist_id,
                    "extra", "getSimilarPlaylists",
                    "offset", offset,
                    "limit", limit),
                PartialList<Playlist>.Parse(Playlist.Parse, "similarPlaylist"), cb_result);
        }

        /// <summary>
        /// Returns the "items_focus" object of the response. GetOptObject allows the key to be
        /// absent, and the cast needs it to be a dictionary or null.
        /// </summary>
        public void GetFocusPlaylists(string playlist_id, int? offset, int? limit, ResultCallback<JDictionary> cb_result)
        {
            GET("playlist/get",
                Params(
                    "playlist_id", playlist_id,
                    "extra", "focusAll",
                    "offset", offset,
                    "limit", limit),
                o => (JDictionary)o.GetOptObject("items_focus"), cb_result);
        }

        /// <summary>
        /// A plain GET, so a limit above _max_req_limit is not split. tags and genre_ids are each
        /// comma-joined.
        /// </summary>
        public void GetFeaturedPlaylists(FeaturedPlaylistsType type, IList<string> tags, IList<string> genre_ids, int? offset, int? limit, ResultCallback<PartialList<Playlist>> cb_result)
        {
            GET("playlist/getFeatured",
                Params(
                    "type", type.ToApiString(),
                    "tags", tags,
                    "genre_ids", genre_ids,
                    "offset", offset,
                    "limit", limit),
                PartialList<Playlist>.Parse(Playlist.Parse, "playlists"), cb_result);
        }

        /// <summary>
        /// The result is the "tags" array, with each element parsed as a PlaylistTag.
        /// </summary>
        public void GetPlaylistTags(ResultCallback<IList<PlaylistTag>> cb_result)
        {
            GET("playlist/getTags",
                Params(),
                o => o.GetList("tags", PlaylistTag.Parse), cb_result);
        }

        public async void GetUserPlaylists(string username, string user_id, PlaylistFilterType? filter, int? offset, int? limit, ResultCallback<PartialList<Playlist>> cb_result)
        {
            var x = await GetUserPlaylistsAsync(username, user_id, filter, offset, limit, CancellationToken.None);
            cb_result(x);
        }

        /// <summary>
        /// Either username or user_id may be null, and the null one is dropped. Paged, with large
        /// limits split.
        /// </summary>
        public Task<Result<PartialList<Playlist>>> GetUserPlaylistsAsync(string username, string user_id, PlaylistFilterType? filter, int? offset, int? limit, CancellationToken cancelToken)
        {
            return GET_PartialListAsync(
                "playlist/getUserPlaylists",
                Params(
                    "username", username,
                    "user_id", user_id,
                    "filter", filter.ToApiString(),
                    "offset", offset,
                    "limit", limit),
                null,
                PartialList<Playlist>.Parse(Playlist.Parse, "playlists"), cancelToken);
        }

        public async void GetUserPlaylistsZalsabex(string username, string user_id, PlaylistFilterType? filter, int? offset, int? limit, ResultCallback<PartialList<PlaylistLite>> cb_result)
        {
            var x = await GetUserPlaylistsZalsabexAsync(username, user_id, filter, offset, limit, CancellationToken.None);
            cb_result(x);
        }

        /// <summary>
        /// Same parameters as GetUserPlaylistsAsync on a different endpoint, with entries parsed as
        /// PlaylistLite.
        /// </summary>
        public Task<Result<PartialList<PlaylistLite>>> GetUserPlaylistsZalsabexAsync(string username, string user_id, PlaylistFilterType? filter, int? offset, int? limit, CancellationToken cancelToken)
        {
            return GET_PartialListAsync(
                "playlist/getUserPlaylistsZalsabex",
                Params(
                    "username", username,
                    "user_id", user_id,
                    "filter", filter.ToApiString(),
                    "offset", offset,
                    "limit", limit),
                null,
                PartialList<PlaylistLite>.Parse(PlaylistLite.Parse, "playlists"), cancelToken);
        }

        public void SearchPlaylists(string query, int? offset, int? limit, ResultCallback<PartialList<Playlist>> cb_result)
        {
            GET_PartialList("playlist/search",
                Params(
                    "query", query,
                    "offset", offset,
                    "limit", limit),
                PartialList<Playlist>.Parse(Playlist.Parse, "playlists"), cb_result);
        }

        /// <summary>
        /// The response's "status" string is the result.
        /// </summary>
        public void SubscribePlaylist(string playlist_id, ResultCallback<string> cb_result)
        {
            GET("playlist/subscribe",
                Params("playlist_id", playlist_id),
                o => o.GetString("status"), cb_result);
        }

        public async void UnsubscribePlaylist(string playlist_id, ResultCallback<string> cb_result)
        {
            var r = await UnsubscribePlaylistAsync(playlist_id, CancellationToken.None);
            cb_result(r);
        }

        /// <summary>
        /// Sent as a signed GET. The response's "status" string is the result.
        /// </summary>
        public Task<Result<string>> UnsubscribePlaylistAsync(string playlist_id, CancellationToken cancelToken)
        {
            return GET_Async("playlist/unsubscribe",
                Params("playlist_id", playlist_id),
                null,
                o => o.GetString("status"), cancelToken);
        }

        public async void DeletePlaylist(string playlist_id, ResultCallback<string> cb_result)
        {
            var r = await DeletePlaylistAsync(playlist_id, CancellationToken.None);
            cb_result(r);
        }

        /// <summary>
        /// Sent as a signed GET. The response's "status" string is the result.
        /// </summary>
        public Task<Result<string>> DeletePlaylistAsync(string playlist_id, CancellationToken cancelToken)
        {
            return GET_Async("playlist/delete",
                Params("playlist_id", playlist_id),
                null,
                o => o.GetString("status"), cancelToken);
        }

        /// <summary>
        /// Callback wrapper over UpdatePlaylistAsync with no cancellation.
        /// </summary>
        public async void UpdatePlaylist(string playlist_id, string new_name, string new_description, bool? new_is_public, bool? new_is_collaborative, IList<string> new_track_ids, ResultCallback<Playlist> cb_result)
        {
            var r = await UpdatePlaylistAsync(playlist_id, new_name, new_description, new_is_public, new_is_collaborative, new_track_ids, CancellationToken.None);

            cb_result(r);
        }

        /// <summary>
        /// The name goes in a form body. With no parameter set, the URL ends in a bare "?" and is
        /// unsigned.
        /// </summary>
        public void CreatePlaylist(string name, ResultCallback<Playlist> cb_result)
        {
            POST("playlist/create",
                ParamsBody(
                    "name", name),
                Playlist.Parse, cb_result);
        }

        /// <summary>
        /// Null arguments leave their fields out of the form body, so only the given fields change.
        /// The bools are written via ToString as "True" or "False". Track ids are comma-joined
        /// first, then URL-encoded as a single value.
        /// </summary>
        public Task<Result<Playlist>> UpdatePlaylistAsync(string playlist_id, string new_name, string new_description, bool? new_is_public, bool? new_is_collaborative, IList<string> new_track_ids, CancellationToken cancelToken)
        {
            return POST_Async("playlist/update",
                 null,
                 ParamsBody(
                     "playlist_id", playlist_id,
                     "name", new_name,
                     "description", new_description,
                     "is_public", new_is_public,
                     "is_collaborative", new_is_collaborative,
                     "track_ids", new_track_ids == null ? null : new_track_ids.Join(",")),
                Playlist.Parse, cancelToken);
        }

        /// <summary>
        /// The ids are joined before being stored, so the value is one string rather than a list.
        /// </summary>
        public void UpdatePlaylistsPosition(List<string> playlist_ids, ResultCallback<string> cb_result)
        {
            GET("playlist/updatePLaylistsPosition",
                Params("playlist_ids", playlist_ids == null ? null : playlist_ids.Join(",")),
                o => o.GetString("status"), cb_result);
        }

        /// <summary>
        /// insert_before is always sent, because a non-nullable int is never dropped.
        /// </summary>
        public void UpdatePlaylistTracksPosition(string playlist_id, List<string> track_ids, int insert_before, ResultCallback<string> cb_result)
        {
            GET("playlist/updateTracksPosition",
                Params(
                    "playlist_id", playlist_id,
                    "insert_before", insert_before,
                    "playlist_track_ids", track_ids == null ? null : track_ids.Join(",")),
                o => o.GetString("status"), cb_result);
        }

        /// <summary>
        /// The result is the "articles" array, parsed element by element.
        /// </summary>
        public void GetSalesArticles(string album_id, string track_id, ResultCallback<IList<SalesArticle>> cb_result)
        {
            GET("purchase/getArticles",
                Params(
                    "album_id", album_id,
                    "track_id", track_id),
                o => o.GetList("articles", SalesArticle.Parse), cb_result);
        }

        /// <summary>
        /// Callback wrapper over GetUserPurchasedTracksAsync with no cancellation.
        /// </summary>
        public async void GetUserPurchasedTracks(string user_auth_token, string order_id, int? order_line_number, int? offset, int? limit, ResultCallback<PartialList<Track>> cb_result)
        {
            var r = await GetUserPurchasedTracksAsync(user_auth_token, order_id, order_line_number, offset, limit, CancellationToken.None);
            cb_result(r);
        }

        /// <summary>
        /// The token is passed as a query parameter. The header still carries the session token.
        /// </summary>
        public Task<Result<PartialList<Track>>> GetUserPurchasedTracksAsync(string user_auth_token, string order_id, int? order_line_number, int? offset, int? limit, CancellationToken cancelToken)
        {
            return GET_PartialListAsync("purchase/getUserPurchases",
                Params(
                    "user_auth_token", user_auth_token,
                    "order_id", order_id,
                    "order_line_id", order_line_number,
                    "offset", offset,
                    "limit", limit),
                null,
                PartialList<Track>.Parse(Track.Parse, "tracks"), cancelToken);  
        }

        public async void GetUserPurchasedAlbums(string user_auth_token, string order_id, int? order_line_number, int? offset, int? limit, ResultCallback<PartialList<Album>> cb_result)
        {
            var r = await GetUserPurchasedAlbumsAsync(user_auth_token, order_id, order_line_number, offset, limit, CancellationToken.None);

            cb_result(r);
        }

        public Task<Result<PartialList<Album>>> GetUserPurchasedAlbumsAsync(string user_auth_token, string order_id, int? order_line_number, int? offset, int? limit, CancellationToken cancelToken)
        {
            return GET_PartialListAsync("purchase/getUserPurchases",
                Params(
                    "user_auth_token", user_auth_token,
                    "order_id", order_id,
                    "order_line_id", order_line_number,
                    "offset", offset,
                    "limit", limit),
                null,
                PartialList<Album>.Parse(Album.Parse, "albums"), cancelToken);
        }

        /// <summary>
        /// The result is the decoded response dictionary turned back into text, not a typed model.
        /// </summary>
        public void GetUserPurchases(string user_auth_token, string order_id, int? order_line_number, int? offset, int? limit, ResultCallback<string> cb_result)
        {
            GET("purchase/getUserPurchases",
                Params(
                    "user_auth_token", user_auth_token,
                    "order_id", order_id,
                    "order_line_number", order_line_number,
                    "offset", offset,
                    "limit", limit),
                o => ((JDictionary)o).ToString(), cb_result);            
        }

        /// <summary>
        /// The whole response is parsed as PurchasedIds, and no parameters are sent beyond the
        /// signature.
        /// </summary>
        public void GetAllUserPurchasedIds(ResultCallback<PurchasedIds> cb_result)
        {
            GET("purchase/getUserPurchasesIds",
                Params(),
                PurchasedIds.Parse, cb_result);
        }

        public void GetTrack(string track_id, ResultCallback<Track> cb_result)
        {
            GET("track/get",
                Params("track_id", track_id),
                Track.Parse, cb_result);
        }

        /// <summary>
        /// The format enum is sent as its integer value and the intent as its API string. A null
        /// for either omits that key.
        /// </summary>
        public void GetFileUrl(string track_id, FormatId? format, FileIntent? intent, ResultCallback<StreamUrl> cb_result)
        {
            GET("track/getFileUrl",
                Params(
                    "track_id", track_id,
                    "format_id", format == null ? (int?)null : (int)format.Value,
                    "intent", intent == null ? null : intent.Value.ToApiString()),
                StreamUrl.Parse, cb_result);
        }

        public void SearchTracks(string query, int? offset, int? limit, ResultCallback<PartialList<Track>> cb_result)
        {
            GET_PartialList("track/search",
                Params(
                    "query", query,
                    "offset", offset,
                    "limit", limit),
                PartialList<Track>.Parse(Track.Parse, "tracks"), cb_result);
        }

        /// <summary>
        /// The events are serialised to one JSON array and sent as a single form field named
        /// "events".
        /// </summary>
        public void ReportStreamingStart(List<StreamEvent> ev, ResultCallback<string> cb_result)
        {
            JList json_ev = new JList(ev.Select(x => x.ToJson()));

            POST("track/reportStreamingStart",
                ParamsBody(
                    "events", JSON.JsonEncode(json_ev)),
                o => o.GetString("status"), cb_result);
        }

        /// <summary>
        /// Built the same way as ReportStreamingStart, but sent to the end-of-streaming endpoint.
        /// </summary>
        public void ReportStreamingEnd(List<StreamEvent> ev, ResultCallback<string> cb_result)
        {
            JList json_ev = new JList(ev.Select(x => x.ToJson()));

            POST("track/reportStreamingEnd",
                ParamsBody(
                    "events", JSON.JsonEncode(json_ev)),
                o => o.GetString("status"), cb_result);
        }

        /// <summary>
        /// A plain GET, so there is no page splitting. The parser takes no list key.
        /// </summary>
        public void GetBannerList(int? offset, int? limit, ResultCallback<PartialList<BannerItem>> cb_result)
        {
            GET("banner/list",
                Params(
                    "offset", offset,
                    "limit", limit),
                PartialList<BannerItem>.Parse(BannerItem.Parse), cb_result);
        }

        /// <summary>
        /// Callback wrapper over GetAlbumsListAsync with no cancellation.
        /// </summary>
        public async void GetAlbumsList(string fulltext_query, List<string> filter_genre_ids, List<LibraryQuality?> filter_qualities, List<LibrarySource?> filter_sources, int? offset, int? limit, DateTime? modified_since, ResultCallback<PartialList<Album>> cb_result)
        {
            var r = await GetAlbumsListAsync(fulltext_query, filter_genre_ids, filter_qualities, filter_sources, offset, limit, modified_since, CancellationToken.None);

            cb_result(r);
        }

        /// <summary>
        /// Filters are pre-joined into comma strings. Qualities and sources pass through
        /// ToApiString before joining. modified_since is sent as Unix seconds. The parser is given
        /// no list key, and large limits are split into pages.
        /// </summary>
        public Task<Result<PartialList<Album>>> GetAlbumsListAsync(
            string fulltext_query, List<string> filter_genre_ids, List<LibraryQuality?> filter_qualities, List<LibrarySource?> filter_sources, 
            int? offset, int? limit, DateTime? modified_since, CancellationToken cancelToken)
        {
            return GET_PartialListAsync("userLibrary/getAlbumsList",
                Params(
                    "fulltext", fulltext_query,
                    "genres", filter_genre_ids == null ? null : filter_genre_ids.Join(","),
                    "quality", filter_qualities == null ? null : filter_qualities.Select(x => x.ToApiString()).Join(","),
                    "source", filter_sources == null ? null : filter_sources.Select(x => x.ToApiString()).Join(","),
                    "offset", offset,
                    "limit", limit,
                    "modified_since", modified_since.ToUnixTimeSeconds()),
                null,
                PartialList<Album>.Parse(Album.Parse), cancelToken);
        }

        public async void GetTracksList(string fulltext_query, List<string> filter_genre_ids, List<LibraryQuality?> filter_qualities, List<LibrarySource?> filter_sources, int? offset, int? limit, DateTime? modified_since, ResultCallback<PartialList<Track>> cb_result)
        {
            var r = await GetTracksListAsync(fulltext_query, filter_genre_ids, filter_qualities, filter_sources, offset, limit, modified_since, CancellationToken.None);
            cb_result(r);
        }

        /// <summary>
        /// Uses the same filter encoding as GetAlbumsListAsync, but lists tracks.
        /// </summary>
        public Task<Result<PartialList<Track>>> GetTracksListAsync(
            string fulltext_query, List<string> filter_genre_ids, List<LibraryQuality?> filter_qualities, List<LibrarySource?> filter_sources, 
            int? offset, int? limit, DateTime? modified_since, CancellationToken cancelToken)
        {
            return GET_PartialListAsync("userLibrary/getTracksList",
                Params(
                    "fulltext", fulltext_query,
                    "genres", filter_genre_ids == null ? null : filter_genre_ids.Join(","),
                    "quality", filter_qualities == null ? null : filter_qualities.Select(x => x.ToApiString()).Join(","),
                    "source", filter_sources == null ? null : filter_sources.Select(x => x.ToApiString()).Join(","),
                    "offset", offset,
                    "limit", limit,
                    "modified_since", modified_since.ToUnixTimeSeconds()),
                null,
                PartialList<Track>.Parse(Track.Parse), cancelToken);
        }

        public async void GetArtistsList(string fulltext_query, List<string> filter_genre_ids, List<LibraryQuality?> filter_qualities, List<LibrarySource?> filter_sources, int? offset, int? limit, DateTime? modified_since, ResultCallback<PartialList<Artist>> cb_result)
        {
            var r = await GetArtistsListAsync(fulltext_query, filter_genre_ids, filter_qualities, filter_sources, offset, limit, modified_since, CancellationToken.None);

            cb_result(r);
        }

        /// <summary>
        /// Uses the same filter encoding as GetAlbumsListAsync, but lists artists.
        /// </summary>
        public Task<Result<PartialList<Artist>>> GetArtistsListAsync(
            string fulltext_query, List<string> filter_genre_ids, List<LibraryQuality?> filter_qualities, List<LibrarySource?> filter_sources, 
            int? offset, int? limit, DateTime? modified_since, CancellationToken cancelToken)
        {
            return GET_PartialListAsync("userLibrary/getArtistsList",
                Params(
                    "fulltext", fulltext_query,
                    "genres", filter_genre_ids == null ? null : filter_genre_ids.Join(","),
                    "quality", filter_qualities == null ? null : filter_qualities.Select(x => x.ToApiString()).Join(","),
                    "source", filter_sources == null ? null : filter_sources.Select(x => x.ToApiString()).Join(","),
                    "offset", offset,
                    "limit", limit,
                    "modified_since", modified_since.ToUnixTimeSeconds()),
                null,
                PartialList<Artist>.Parse(Artist.Parse), cancelToken);
        }

        /// <summary>
        /// Uses the same filter encoding, through the callback paged overload.
        /// </summary>
        public void GetLabelsList(string fulltext_query, List<string> filter_genre_ids, List<LibraryQuality?> filter_qualities, List<LibrarySource?> filter_sources, int? offset, int? limit, DateTime? modified_since, ResultCallback<PartialList<Label>> cb_result)
        {
            GET_PartialList("userLibrary/getLabelsList",
                Params(
                    "fulltext", fulltext_query,
                    "genres", filter_genre_ids == null ? null : filter_genre_ids.Join(","),
                    "quality", filter_qualities == null ? null : filter_qualities.Select(x => x.ToApiString()).Join(","),
                    "source", filter_sources == null ? null : filter_sources.Select(x => x.ToApiString()).Join(","),
                    "offset", offset,
                    "limit", limit,
                    "modified_since", modified_since.ToUnixTimeSeconds()),
                PartialList<Label>.Parse(Label.Parse), cb_result);
        }

        /// <summary>
        /// Has the same name as the catalog GetArtistAlbums, but queries the user library with the
        /// library filters.
        /// </summary>
        public void GetArtistAlbums(string artist_id, string fulltext_query, List<string> filter_genre_ids, List<LibraryQuality?> filter_qualities, List<LibrarySource?> filter_sources, int? offset, int? limit, DateTime? modified_since, ResultCallback<PartialList<Album>> cb_result)
        {
            GET_PartialList("userLibrary/getArtistAlbums",
                Params(
                    "artist_id", artist_id,
                    "fulltext", fulltext_query,
                    "genres", filter_genre_ids == null ? null : filter_genre_ids.Join(","),
                    "quality", filter_qualities == null ? null : filter_qualities.Select(x => x.ToApiString()).Join(","),
                    "source", filter_sources == null ? null : filter_sources.Select(x => x.ToApiString()).Join(","),
                    "offset", offset,
                    "limit", limit,
                    "modified_since", modified_since.ToUnixTimeSeconds()),
                PartialList<Album>.Parse(Album.Parse), cb_result);
        }

        public void GetLabelAlbums(string label_id, string fulltext_query, List<string> filter_genre_ids, List<LibraryQuality?> filter_qualities, List<LibrarySource?> filter_sources, int? offset, int? limit, DateTime? modified_since, ResultCallback<PartialList<Album>> cb_result)
        {
            GET_PartialList("userLibrary/getLabelAlbums",
                Params(
                    "label_id", label_id,
                    "fulltext", fulltext_query,
                    "genres", filter_genre_ids == null ? null : filter_genre_ids.Join(","),
                    "quality", filter_qualities == null ? null : filter_qualities.Select(x => x.ToApiString()).Join(","),
                    "source", filter_sources == null ? null : filter_sources.Select(x => x.ToApiString()).Join(","),
                    "offset", offset,
                    "limit", limit,
                    "modified_since", modified_since.ToUnixTimeSeconds()),
                PartialList<Album>.Parse(Album.Parse), cb_result);
        }

        /// <summary>
        /// Sends limit 0 alongside the artist id and parses the whole response as one Artist.
        /// </summary>
        public void GetLibraryArtistInfo(string artist_id, ResultCallback<Artist> cb_result)
        {
            GET("userLibrary/getArtistInfoAndAlbums",
                Params(
                    "artist_id", artist_id,
                    "limit", 0),
                Artist.Parse, cb_result);
        }

        public void GetLibraryAlbumInfo(string album_id, ResultCallback<Album> cb_result)
        {
            GET("userLibrary/getInfoAlbum",
                Params("album_id", album_id),
                Album.Parse, cb_result);
        }

        public void GetLibraryAlbumTracks(string album_id, string fulltext_query, List<string> filter_genre_ids, List<LibraryQuality?> filter_qualities, List<LibrarySource?> filter_sources, int? offset, int? limit, DateTime? modified_since, ResultCallback<PartialList<Track>> cb_result)
        {
            GET_PartialList("userLibrary/getTracksAlbum",
                Params(
                    "album_id", album_id,
                    "fulltext", fulltext_query,
                    "genres", filter_genre_ids == null ? null : filter_genre_ids.Join(","),
                    "quality", filter_qualities == null ? null : filter_qualities.Select(x => x.ToApiString()).Join(","),
                    "source", filter_sources == null ? null : filter_sources.Select(x => x.ToApiString()).Join(","),
                    "offset", offset,
                    "limit", limit,
                    "modified_since", modified_since.ToUnixTimeSeconds()),
                PartialList<Track>.Parse(Track.Parse), cb_result);
        }

        /// <summary>
        /// Sends limit 0 and parses the whole response as one Label.
        /// </summary>
        public void GetLibraryLabelInfo(string label_id, ResultCallback<Label> cb_result)
        {
            GET("userLibrary/getLabelInfoAndAlbums",
                Params(
                    "label_id", label_id,
                    "limit", 0),
                Label.Parse, cb_result);
        }
        
        /// <summary>
        /// The untyped GET passes the decoded JSON straight to cb_result.
        /// </summary>
        public void HeadLibraryAlbum(string album_id, ResultCallback cb_result)
        {
            GET("userLibrary/headLibraryAlbum", Params("album_id", album_id), cb_result);
        }

        public void HeadLibraryTrack(string track_id, ResultCallback cb_result)
        {
            GET("userLibrary/headLibraryTrack", Params("track_id", track_id), cb_result);
        }

        public void HeadFavoritesAlbum(string album_id, ResultCallback cb_result)
        {
            GET("userLibrary/headFavoritesAlbum", Params("album_id", album_id), cb_result);
        }

        public void HeadFavoritesTrack(string track_id, ResultCallback cb_result)
        {
            GET("userLibrary/headFavoritesTrack", Params("track_id", track_id), cb_result);
        }

        /// <summary>
        /// The ids are comma-joined into a single "albums" value and sent through a signed GET.
        /// </summary>
        public void PutLibraryAlbums(List<string> album_ids, ResultCallback cb_result)
        {
            GET("userLibrary/putLibraryAlbums", Params("albums", album_ids.Join(",")), cb_result);
        }

        public void PutLibraryTracks(List<string> track_ids, ResultCallback cb_result)
        {
            GET("userLibrary/putLibraryTracks", Params("tracks", track_ids.Join(",")), cb_result);
        }

        /// <summary>
        /// Comma-joined ids are sent under "albums" to the delete endpoint.
        /// </summary>
        public void DeleteLibraryAlbums(List<string> album_ids, ResultCallback cb_result)
        {
            GET("userLibrary/deleteLibraryAlbum", Params("albums", album_ids.Join(",")), cb_result);
        }

        public void DeleteLibraryTracks(List<string> track_ids, ResultCallback cb_result)
        {
            GET("userLibrary/deleteLibraryTrack", Params("tracks", track_ids.Join(",")), cb_result);
        }

        /// <summary>
        /// A single GET with no page splitting, even for a large limit. A null sync_token is
        /// dropped from the query.
        /// </summary>
        public Task<Result<IncrementalChangeSet>> SyncTracksAsync(string sync_token, int? limit, CancellationToken cancelToken)
        {
            return GET_Async("userLibrary/syncTracks", Params("sync_token", sync_token, "limit", limit),
                null, IncrementalChangeSet.Parse, cancelToken);
        }


    }
}
