/*
 * Wraps the remote music API's REST endpoints in callback-style and Task-returning methods that
 * share one login state. Public methods build a QueryParams or a JSON Body and call the
 * GET/POST/PATCH/DELETE helpers. Those helpers build the URL from BaseUrl, send it through
 * HTTP_Async with a bearer token, and turn the reply into a typed Result through
 * HandleJsonResponse and the caller's parse function. Failed GET (unless flagged as a token
 * refresh), POST and PATCH calls pass through CheckKKBoxStatus, which maps the API's error code to
 * a Status and may refresh AccessToken through RefreshHelper and retry once. Paged reads go
 * through GET_PartialListAsync, which splits limits above 1000, or through GetAll, which keeps
 * requesting pages until the list ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Base;
using System.Linq;
using System.Net;
using Zalsabex;
using static Base.JSON;
using static Zalsabex.JSONExtensions.Extensions;

using ThreadPool = System.Threading.ThreadPool;

namespace Zalsabex.KKBox
{
    /// <summary>
    /// One instance holds one login. AccessToken, RefreshToken, TokenInfo and DeviceId are public
    /// and set by callers. Each request reads AccessToken at the moment it is sent, unless it
    /// carries its own user_token. Changing the field therefore affects requests issued afterwards,
    /// and also the retry that follows a refresh.
    /// </summary>
    public class Proxy {
        /// <summary>
        /// Ordered set of query parameters that renders as a URL query string. Keys are kept sorted
        /// by the SortedDictionary's default string comparer, so the same pairs give the same
        /// string whatever order they were passed in. Null values are dropped at construction.
        /// </summary>
        private class QueryParams {
            public SortedDictionary<string, object> Values { get; private set; }

            /// <summary>
            /// Takes alternating key, value arguments. Example:
            /// {"territory","TW","offset",null,"limit",20} stores limit=20 and territory=TW; the
            /// null offset never becomes a key. A repeated key keeps its last value, because the
            /// indexer overwrites earlier entries.
            /// </summary>
            public QueryParams(object[] ps) {
                Values = new SortedDictionary<string, object>();

                // An odd count would leave the last key without a value, so the whole call is
                // rejected before anything is stored.
                if ((ps.Length & 0x1) == 0x1) {
                    throw new ArgumentException("odd number of param pairs");
                }

                for (int i = 0; i < ps.Length; i += 2) {
                    // The cast throws InvalidCastException when a key slot holds a non-string. A
                    // null key passes the cast and is rejected by the check below.
                    string key = (string)ps[i];

                    if (key == null) {
                        throw new ArgumentException("null key");
                    }

                    // The even-length check above guarantees that i + 1 is in range.
                    object val = ps[i + 1];

                    // Skipping nulls is what lets the public methods pass optional offset and
                    // limit unconditionally. Omitted arguments leave no key in the URL, and the
                    // Limit and Offset getters return null for them.
                    if (val != null) {
                        Values[key] = val;
                    }
                }
            }

            /// <summary>
            /// Joins key=value pairs with '&amp;', URL-encoding keys and values. A value that
            /// implements IList is written once as key=a,b,c: each element is encoded, null
            /// elements are skipped, and the commas stay unencoded. Example: ids=["a","b"] and
            /// territory="TW" render as ids=a,b&amp;territory=TW. The request helpers call this
            /// implicitly when they concatenate the object into the URL.
            /// </summary>
            public override string ToString() {
                var sb = new StringBuilder();
                bool first = true;

                foreach (var kvp in Values) {
                    var key = kvp.Key;
                    var val = kvp.Value;

                    if (val != null) {
                        if (first) {
                            first = false;
                        } else {
                            sb.Append('&');
                        }

                        // A string does not implement IList, so strings take the scalar branch
                        // below. Arrays and List<T> take the list branch.
                        var enumerable = val as IList;

                        if (enumerable != null) {
                            // Tracks the first non-null element, so that "key=" is written once,
                            // directly before it, and commas go only between elements.
                            bool first3 = true;

                            foreach (var thing in enumerable) {
                                if (thing != null) {
                                    if (first3) {
                                        first3 = false;
                                        sb.Append(UrlEncoding.Encode(key));
                                        sb.Append('=');
                                    } else {
                                        sb.Append(',');
                                    }

                                    sb.Append(UrlEncoding.Encode(thing.ToString()));
                                }
                            }
                        } else {
                            // Scalar values are rendered with ToString, so an int limit of 20
                            // becomes "20" before encoding.
                            sb.Append(UrlEncoding.Encode(key));
                            sb.Append('=');
                            sb.Append(UrlEncoding.Encode(val.ToString()));
                        }
                    }
                }

                return sb.ToString();
            }

            /// <summary>
            /// Reads back the limit stored by the constructor or by GET_PartialListAsync. The cast
            /// expects a boxed int. A non-null int? argument boxes to int, so the public methods'
            /// limits work; a long or a string stored under "limit" would throw
            /// InvalidCastException.
            /// </summary>
            internal int? Limit {
                get {
                    object ret;

                    if (Values.TryGetValue("limit", out ret)) {
                        return (int)ret;
                    }

                    return null;
                }
            }

            /// <summary>
            /// Same rule as Limit. GET_PartialListAsync treats a null offset as 0.
            /// </summary>
            internal int? Offset {
                get {
                    object ret;

                    if (Values.TryGetValue("offset", out ret)) {
                        return (int)ret;
                    }

                    return null;
                }
            }
        }

        /// <summary>
        /// Request payload together with the value of its Content-Type header. HTTP_Async attaches
        /// it only to POST, DELETE and PATCH requests.
        /// </summary>
        private class Body {
            public string Content;
            public string ContentType;

            public Body() {}
        }

        /// <summary>
        /// Encodes the object with JSON.JsonEncode using the flags shown and labels it as UTF-8
        /// JSON. Every write endpoint in this class sends its body this way.
        /// </summary>
        private Body JsonBody(object json)
        {
            return new Body() { Content = JSON.JsonEncode(json, false, false), ContentType = "application/json;charset=UTF-8" };
        }

        /// <summary>
        /// Form-encoded alternative to JsonBody. It is built by ParamsToString, so the pairs keep
        /// their argument order instead of being sorted.
        /// </summary>
        private Body ParamsBody(params object[] ps)
        {
            return new Body() { Content = ParamsToString(ps), ContentType = "application/x-www-form-urlencoded" };
        }

        /// <summary>
        /// An empty set renders as an empty string, so URLs built from it end in a bare '?'.
        /// </summary>
        private QueryParams Params()
        {
            return Params(new object[] {});
        }

        private QueryParams Params(params object[] ps)
        {
            return new QueryParams(ps);
        }

        /// <summary>
        /// Builds a form string in argument order rather than sorted order. Only values are
        /// URL-encoded; keys are appended as given, so they must already be URL-safe. Example:
        /// ("a",1,"b",2) gives a=1&amp;b=2.
        /// </summary>
        private string ParamsToString(params object[] ps)
        {
            // Same pairing rule as QueryParams: an odd count cannot be split into key, value
            // pairs.
            if ((ps.Length & 0x1) != 0) {
                throw new ArgumentException("odd number of param pairs");
            }

            var sb = new StringBuilder();
            bool first = true;

            for (int i = 0; i < ps.Length; i += 2) {
                if (first) {
                    first = false;
                } else {
                    sb.Append('&');
                }

                // The cast throws on a non-string key; a null key is rejected just below.
                var key = (string)ps[i];

                if (key == null) {
                    throw new ArgumentException("null key");
                }

                object val = ps[i + 1];

                if (val != null) {
                    sb.Append(key);
                    sb.Append('=');
                    sb.Append(UrlEncoding.Encode(val.ToString()));
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Mutable description of one call. The same instance is sent again when CheckKKBoxStatus
        /// retries, which is why its URL and Body must stay valid after the first attempt.
        /// </summary>
        private class Request {
            public string Url;
            public HttpMethod Method;
            public Body Body;
            /// <summary>
            /// Filled in by HTTP_Async with the token it actually sent. CheckKKBoxStatus compares
            /// it with the current AccessToken to decide whether a refresh is still needed.
            /// </summary>
            public string AuthToken;
            public Request(HttpMethod method, string url, Body body = null, string client_etag = null)
            {
                Url = url;
                Method = method;
                this.Body = body;
            }
        }

        /// <summary>
        /// Text and Content-Type of a 2xx reply. CheckKKBoxStatus also builds one holding "{}" when
        /// the API reports an empty list.
        /// </summary>
        private class Response {
            public string ContentType;
            public string Content;

            public Response() {}
        }

        /// <summary>
        /// The untyped overloads below pass the identity parser x =&gt; x, so the caller receives
        /// the decoded JSON object itself. They adapt ResultCallback&lt;object&gt; to the untyped
        /// ResultCallback.
        /// </summary>
        private void GET(string endpoint, QueryParams parameters, ResultCallback cb_result) {
            GET<object>(endpoint, parameters, x => x, (result => cb_result(result)));
        }

        /// <summary>
        /// Query-string POST with no body. HTTP_Async then sends no content at all.
        /// </summary>
        private void POST(string endpoint, QueryParams parameters, ResultCallback cb_result) {
            POST<object>(endpoint, parameters, null, x => x, (result => cb_result(result)));
        }

        /// <summary>
        /// Uses an empty Params(), so the URL ends in a bare '?'.
        /// </summary>
        private void POST(string endpoint, Body body, ResultCallback cb_result) {
            POST<object>(endpoint, Params(), body, x => x, (result => cb_result(result)));
        }

        /// <summary>
        /// Passes null parameters. String concatenation renders a null QueryParams as an empty
        /// string, so the URL matches the one built with Params().
        /// </summary>
        private void POST<T>(string endpoint, Body body, Func<object, T> parse_json, ResultCallback<T> cb_result)
        {
            POST<T>(endpoint, null, body, parse_json, result => cb_result(result));
        }

        /// <summary>
        /// Typed POST with query parameters and no body.
        /// </summary>
        private void POST<T>(string endpoint, QueryParams parameters, Func<object, T> parse_json,
            ResultCallback<T> cb_result)
        {
            POST<T>(endpoint, parameters, null, parse_json, result => cb_result(result));
        }

        /// <summary>
        /// Untyped DELETE with query parameters. The error path of DELETE&lt;T&gt; is used, so no
        /// token refresh is attempted.
        /// </summary>
        private void DELETE(string endpoint, QueryParams parameters, ResultCallback cb_result) {
            DELETE<object>(endpoint, parameters, null, x => x, (result => cb_result(result)));
        }

        /// <summary>
        /// DELETE carrying a JSON or form body. DeleteTrackFavorites and DeleteAlbumFavorites use
        /// it to send id lists.
        /// </summary>
        private void DELETE(string endpoint, Body body, ResultCallback cb_result)
        {
            DELETE<object>(endpoint, null, body, x => x, (result => cb_result(result)));
        }

        /// <summary>
        /// Untyped PATCH with query parameters only.
        /// </summary>
        private void PATCH(string endpoint, QueryParams parameters, ResultCallback cb_result) {
            PATCH<object>(endpoint, parameters, null, x => x, (result => cb_result(result)));
        }

        /// <summary>
        /// Untyped PATCH carrying a body.
        /// </summary>
        private void PATCH(string endpoint, Body body, ResultCallback cb_result)
        {
            PATCH<object>(endpoint, null, body, x => x, (result => cb_result(result)));
        }

        /// <summary>
        /// Forwards with no client etag. is_for_token_refresh turns off CheckKKBoxStatus for this
        /// call, so a request made while refreshing cannot start another refresh. baseurl_override
        /// replaces BaseUrl for this call only.
        /// </summary>
        private void GET<T>(string endpoint, QueryParams parameters, Func<object, T> parse_json,
            ResultCallback<T> cb_result, bool is_for_token_refresh = false, string baseurl_override = null)
        {
            GET<T>(endpoint, parameters, null, parse_json, cb_result, is_for_token_refresh, baseurl_override);
        }

        /// <summary>
        /// Entry point used by the paged public methods that have no etag argument.
        /// </summary>
        private void GET_PartialList<T>(string endpoint, string user_token, QueryParams parameters,
            Func<object, PartialList<T>> parse_json, ResultCallback<PartialList<T>> cb_result)
        {
            GET_PartialList<T>(endpoint, user_token, parameters, null, parse_json, cb_result);
        }

        
        /// <summary>
        /// Captures CallingThread.Current before awaiting and posts the callback back through it,
        /// so cb_result runs where HTTP was called. Being async void, the method returns at the
        /// first await, and its only result path is the callback.
        /// </summary>
        private async void HTTP(Request request, ResultCallback<Response> cb_result) {
            var cx = CallingThread.Current;
            var ret = await HTTP_Async(request);
            cx.Post(() => cb_result(ret));
        }

        /// <summary>
        /// Sends one request. Non-2xx statuses and exceptions raised inside the try come back as
        /// failed Results rather than exceptions. A non-null user_token replaces AccessToken for
        /// this call only. send_auth false sends no Authorization header and leaves
        /// request.AuthToken untouched.
        /// </summary>
        private async Task<Result<Response>> HTTP_Async(Request request, CancellationToken canceltoken = default, string user_token = null,
            bool send_auth = true)
        {
            var eh_params = new EasyHttp.Params
            {
                Url = request.Url,
                UserAgent = _useragent.External,
                Headers = new Dictionary<string, string>()
            };

            // The bearer header uses user_token when given, otherwise the shared AccessToken as it
            // is at this moment.
            if (send_auth) {
                var at = user_token ?? AccessToken;
                eh_params.Headers.Add("Authorization", "Bearer " + at);
                // Recorded so that CheckKKBoxStatus can tell whether AccessToken has changed since
                // this attempt.
                request.AuthToken = at;
            }

            // A GET never carries a body, even when Request.Body is set.
            if (request.Method == HttpMethod.Post ||
                request.Method == HttpMethod.Delete ||
                request.Method == HttpMethod.Patch)
            {
                if (request.Body != null) {
                    eh_params.Content = EasyHttp.ContentFromString(request.Body.Content, request.Body.ContentType);
                }
            }

            try {
                var http_result = await EasyHttp.QueryAsync(request.Method, eh_params, CancellationToken.None);

                // Any 2xx, including 204, produces a Response. The body is read as a string
                // whatever its Content-Type.
                if (http_result.StatusCode >= 200 && http_result.StatusCode < 300) {
                    var content = await http_result.GetStringAsync();

                    return new Response {
                        ContentType = http_result.Headers["Content-Type"],
                        Content = content
                    };
                } else {
                    // The error body is read before mapping. For 400, 401, 403, 404, 500 and 503
                    // it becomes the Result's error text, which CheckKKBoxStatus later decodes as
                    // JSON to find the API's error code.
                    var response_content = await http_result.GetStringAsync();
                    // Logs the URL as returned by LogRedaction.UrlForLog, together with the status
                    // code and the full response body.
                    var log_url = LogRedaction.UrlForLog(request.Url);
                    Log.WriteWarning("[kkbox/http] {0} {1} => {2}: {3}", request.Method, log_url, http_result.StatusCode, response_content);

                    // A 429 is only logged with its Retry-After header; it then takes the generic
                    // UnexpectedError path below.
                    if (http_result.StatusCode == 429) {
                        var retry_after = http_result.Headers["Retry-After"];
                        Log.WriteWarning("[kkbox/http] {0} {1} => 429 rate limited (Retry-After: {2}); retry behavior unchanged",
                            request.Method, log_url, retry_after ?? "n/a");
                    }

                    // Example: a 401 whose body holds an error object becomes Status.Unauthorized
                    // with that body attached, which gives CheckKKBoxStatus what it needs to
                    // decide on a refresh. A 403 maps the same way. A 402 maps to InvalidRequest
                    // with no text.
                    if (http_result.StatusCode == 400) {
                        return new Result<Response>(Status.InvalidRequest, response_content);
                    } else if (http_result.StatusCode == 401) {
                        return new Result<Response>(Status.Unauthorized, response_content);
                    } else if (http_result.StatusCode == 402) {
                        return new Result<Response>(Status.InvalidRequest);
                    } else if (http_result.StatusCode == 403) {
                        return new Result<Response>(Status.Unauthorized, response_content);
                    } else if (http_result.StatusCode == 404) {
                        return new Result<Response>(Status.NotFound, response_content);
                    } else if (http_result.StatusCode == 500 || http_result.StatusCode == 503) {
                        return new Result<Response>(Status.UnexpectedError, response_content);
                    } else if (http_result.StatusCode == 999) {
                        return new Result<Response>(Status.NetworkError, $"got http status code: {http_result.StatusCode}");
                    }

                    // Every other non-2xx code, including 429, ends here with only the numeric
                    // code in the text.
                    return new Result<Response>(Status.UnexpectedError, $"got http status code: {http_result.StatusCode}");
                }
            } catch (OperationCanceledException e) {
                return new Result<Response>(Status.NetworkTimeout, $"got operationcanceled: {e}");
            } catch (Exception e) {
                return new Result<Response>(Status.UnexpectedError, $"got exception while sending web request: {e}");
            }
        }

        /// <summary>
        /// Decodes the body, then hands the JSON to parse_json. The two stages fail separately: bad
        /// JSON and an exception from the parser both return InvalidRemoteData, and only a parser
        /// failure also logs the raw body. url serves only as log text. A Status return converts
        /// implicitly to Result&lt;T&gt;.
        /// </summary>
        private Result<T> HandleJsonResponse<T>(string url, string etag, Func<object, T> parse_json,
            string responsebody)
        {
            object json;

            try
            {
                json = JsonDecode(responsebody);
            }
            catch(Exception e)
            {
                Log.WriteWarning("[kkbox/http] {0} failed (json): {1}", url, e);

                return Status.InvalidRemoteData;
            }
            try
            {

                // When an etag is given and the top level is a JSON object, the etag is stored
                // under "ETag" before parsing, so the parser can read it like any other field.
                // Arrays and scalars are parsed without it.
                if (etag != null && json is JDictionary)
                {
                    ((JDictionary)json)["ETag"] = etag;
                }

                // Exceptions thrown by parse_json, for example on a missing required field, are
                // caught below rather than reaching the caller.
                return parse_json(json);
                
            }
            catch(Exception e)
            {
                Log.WriteWarning("[kkbox/http] {0} failed (deserialize): {1}", url, e);
                Log.WriteWarning("[kkbox/http] content: {0}", responsebody);

                return Status.InvalidRemoteData;
            }
        }

        /// <summary>
        /// Async void wrapper. cb_result runs on whatever context the await resumed on, not through
        /// CallingThread as in HTTP.
        /// </summary>
        private async void GET_PartialList<T>(string endpoint, string user_token, QueryParams parameters, string client_etag,
            Func<object, PartialList<T>> parse_json, ResultCallback<PartialList<T>> cb_result)
        {
            var result = await GET_PartialListAsync<T>(endpoint, user_token, parameters, client_etag, parse_json);
            cb_result(result);
        }

        public static readonly int MaxPageLimit = 10_000;
        /// <summary>
        /// Largest limit sent in one request. GET_PartialListAsync splits any larger limit into
        /// requests of at most this size.
        /// </summary>
        private const int _max_req_limit = 1000;

        /// <summary>
        /// Fetches a page list, splitting large limits. Trace: offset 0 and limit 2500 with 5000
        /// available. Round 1 asks 0/1000, gets 1000 and leaves 1500. Round 2 asks 1000/1000,
        /// bringing the total to 2000 and leaving 500. Round 3 asks 2000/500, reaches 2500 =
        /// askedfor and returns. TotalCount comes from the last page.
        /// </summary>
        private async Task<Result<PartialList<T>>> GET_PartialListAsync<T>(string endpoint, string user_token,
            QueryParams parameters, string client_etag, Func<object, PartialList<T>> parse_json,
            CancellationToken canceltoken = default)
        {
            var req_limit = parameters.Limit;
            // A null limit, or one of 1000 or less, goes straight to the single request at the
            // end.
            if (req_limit != null && (req_limit > _max_req_limit))
            {
                var offset = parameters.Offset ?? 0;
                var left = parameters.Limit ?? _max_req_limit;
                var askedfor = left;
                int gotsofar = 0;
                // Accumulates across rounds. Offset records where the caller started, not where
                // the last page began.
                var ret_list = new PartialList<T> { Offset = offset, TotalCount = 0, Items = new List<T>() };

                while (left > 0)
                {
                    var subreqlimit = Math.Min(_max_req_limit, left);
                    // Writes offset and limit into the caller's QueryParams each round. After the
                    // call that object holds the last page's values, not the original ones.
                    parameters.Values["offset"] = offset;
                    parameters.Values["limit"] = subreqlimit;

                    // Each page is sent as a plain GET_Async, so auth failures on any page still
                    // go through CheckKKBoxStatus.
                    var subres = await GET_Async<PartialList<T>>(endpoint, user_token, parameters, null, parse_json, canceltoken, false);
                    if (subres.IsSuccess)
                    {
                        foreach (var x in subres.Value.Items)
                        {
                            ret_list.Items.Add(x);
                        }

                        ret_list.TotalCount = subres.Value.TotalCount;

                        // Stops once the server's total is reached, once the requested count is
                        // met, or when a page adds no items. The last case (gotsofar unchanged)
                        // ends the loop if the server keeps answering with empty pages.
                        if (ret_list.Items.Count >= subres.Value.TotalCount
                            || ret_list.Items.Count >= askedfor
                            || ret_list.Items.Count == gotsofar)
                        {
                            return ret_list;
                        }

                        // The next offset is taken from the server's own Offset plus the items it
                        // returned, so a short page shifts later requests instead of leaving a
                        // gap.
                        offset = subres.Value.Offset + subres.Value.Items.Count;
                        left = left - subres.Value.Items.Count;
                        gotsofar = ret_list.Items.Count;
                    }
                    else
                    {
                        // A failed page returns only the error; the items gathered in earlier
                        // rounds are discarded.
                        return new Result<PartialList<T>>(subres);
                    }
                }

                return ret_list;
            }

            // Single request: the parameters are sent unchanged and no etag is passed.
            return await GET_Async(endpoint, user_token, parameters, client_etag: null, parse_json, canceltoken, false);
        }

        /// <summary>
        /// Callback form of GET_Async. A null user_token means the shared AccessToken is used, and
        /// the call cannot be cancelled.
        /// </summary>
        private async void GET<T>(string endpoint, QueryParams parameters, string client_etag, Func<object, T> parse_json,
            ResultCallback<T> cb_result, bool is_for_token_refresh = false, string baseurl_override = null)
        {
            var result = await GET_Async<T>(endpoint, null, parameters, client_etag, parse_json, CancellationToken.None, is_for_token_refresh, baseurl_override);
            cb_result(result);
        }

        /// <summary>
        /// Builds the URL and sends a GET. A success is parsed, or passed through untyped when
        /// parse_json is null. A failure normally goes through CheckKKBoxStatus, whose own success
        /// (a retry that worked, or the empty-list "{}") is parsed as if it were the first reply.
        /// </summary>
        private async Task<Result<T>> GET_Async<T>(string endpoint, string user_token, QueryParams parameters, string client_etag, Func<object, T> parse_json, CancellationToken canceltoken, bool is_for_token_refresh, string baseurl_override = null) {
            // Example: BaseUrl + "tracks/abc" + '?' + "territory=TW". A null or empty parameter
            // set leaves a trailing '?'.
            var url = (baseurl_override ?? BaseUrl) + endpoint + '?' + parameters;
            var req = new Request(HttpMethod.Get, url, client_etag: client_etag);
            var result = await HTTP_Async(req, canceltoken, user_token);

            if (result.IsSuccess) {
                return parse_json != null ? HandleJsonResponse(url, null, parse_json, result.Value.Content) : new Result<T>(result);
            } else {
                // Refresh-related GETs skip CheckKKBoxStatus and return the raw failure, so they
                // cannot trigger a nested refresh and retry.
                if (!is_for_token_refresh)
                {
                    var errorresult = await CheckKKBoxStatus(req, result, canceltoken);
                    if (errorresult.IsSuccess)
                        return HandleJsonResponse(url, null, parse_json, errorresult.Value.Content);
                    else
                        return new Result<T>(errorresult);
                }
                else {
                    return new Result<T>(result);
                }
            }
        }
        
        /// <summary>
        /// Callback form of POST_Async with the same branches. Here the error result is parsed only
        /// when a parser exists; otherwise the callback gets it untyped.
        /// </summary>
        private async void POST<T>(string endpoint, QueryParams parameters, Body body, Func<object, T> parse_json, ResultCallback<T> cb_result) {
            var url = BaseUrl + endpoint + '?' + parameters;

            var req = new Request(HttpMethod.Post, url, body);
            var result = await HTTP_Async(req);

            if (result.IsSuccess) {
                if (result.Value == null) {
                    cb_result(Status.Success); // for some reason this endpoint returns http 204 with no content.
                } else if (parse_json != null) {
                    cb_result(HandleJsonResponse(url, null, parse_json, result.Value.Content));
                } else {
                    cb_result(new Result<T>(result));
                }
            } else {
                var errorresult = await CheckKKBoxStatus(req, result, CancellationToken.None);
                // Without a parser, even a successful retry is returned untyped rather than
                // parsed.
                if (errorresult.IsSuccess && parse_json != null)
                    cb_result(HandleJsonResponse(url, null, parse_json, errorresult.Value.Content));
                else
                    cb_result(new Result<T>(errorresult));
            }
        }

        /// <summary>
        /// Task form of the POST helper. The cancellation token reaches HTTP_Async for the first
        /// attempt; CheckKKBoxStatus is given CancellationToken.None.
        /// </summary>
        private async Task<Result<T>> POST_Async<T>(string endpoint, QueryParams parameters, Body body,
            Func<object, T> parse_json, CancellationToken cancelToken)
        {
            var url = BaseUrl + endpoint + '?' + parameters;

            var req = new Request(HttpMethod.Post, url, body);
            var result = await HTTP_Async(req, cancelToken);

            if (result.IsSuccess)
            {
                if (result.Value == null)
                {
                    return Status.Success; // for some reason this endpoint returns http 204 with no content.
                }
                else if (parse_json != null)
                {
                    return HandleJsonResponse(url, null, parse_json, result.Value.Content);
                }
                else
                {
                    return new Result<T>(result);
                }
            }
            else
            {
                // Failures may be retried after a token refresh inside CheckKKBoxStatus before the
                // result is returned.
                var errorresult = await CheckKKBoxStatus(req, result, CancellationToken.None);
                if (errorresult.IsSuccess && parse_json != null)
                    return HandleJsonResponse(url, null, parse_json, errorresult.Value.Content);
                else
                    return new Result<T>(errorresult);
            }
        }

        /// <summary>
        /// Task form of DELETE. Failures are returned as they are, with no CheckKKBoxStatus step,
        /// so an expired token is not refreshed here. A success always goes through
        /// HandleJsonResponse with parse_json.
        /// </summary>
        private async Task<Result<T>> DELETE_Async<T>(string endpoint, QueryParams parameters, Body body, Func<object, T> parse_json)
        {
            var url = BaseUrl + endpoint + '?' + parameters;

            var req = new Request(HttpMethod.Delete, url, body);
            var result = await HTTP_Async(req);

            if (result.IsSuccess)
            {
                return HandleJsonResponse(url, null, parse_json, result.Value.Content);
            }
            else
            {
                return new Result<T>(result);
            }
        }

        /// <summary>
        /// Callback form of DELETE. It goes through HTTP, so cb_result is posted back through the
        /// captured CallingThread, unlike the async void POST and PATCH helpers, which call it
        /// directly.
        /// </summary>
        private void DELETE<T>(string endpoint, QueryParams parameters, Body body, Func<object, T> parse_json, ResultCallback<T> cb_result) {
            var url = BaseUrl + endpoint + '?' + parameters;

            var req = new Request(HttpMethod.Delete, url, body);

            HTTP(
                req,
                result =>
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
        /// Callback form of PATCH, with the same branches as the POST helper.
        /// </summary>
        private async void PATCH<T>(string endpoint, QueryParams parameters, Body body, Func<object, T> parse_json, ResultCallback<T> cb_result) {
            var url = BaseUrl + endpoint + '?' + parameters;

            var req = new Request(HttpMethod.Patch, url, body);
            var result = await HTTP_Async(req);

            if (result.IsSuccess) {
                if (result.Value == null) {
                    cb_result(Status.Success); // for some reason this endpoint returns http 204 with no content.
                } else if (parse_json != null) {
                    cb_result(HandleJsonResponse(url, null, parse_json, result.Value.Content));
                } else {
                    cb_result(new Result<T>(result));
                }
            } else {
                var errorresult = await CheckKKBoxStatus(req, result, CancellationToken.None);
                if (errorresult.IsSuccess && parse_json != null)
                    cb_result(HandleJsonResponse(url, null, parse_json, errorresult.Value.Content));
                else
                    cb_result(new Result<T>(errorresult));
            }
        }

        /// <summary>
        /// Task form of PATCH. It mirrors POST_Async, including passing CancellationToken.None to
        /// CheckKKBoxStatus.
        /// </summary>
        private async Task<Result<T>> PATCH_Async<T>(string endpoint, QueryParams parameters, Body body, Func<object, T> parse_json, CancellationToken cancelToken)
        {
            var url = BaseUrl + endpoint + '?' + parameters;

            var req = new Request(HttpMethod.Patch, url, body);
            var result = await HTTP_Async(req, cancelToken);

            if (result.IsSuccess)
            {
                if (result.Value == null)
                {
                    return Status.Success; // for some reason this endpoint returns http 204 with no content.
                }
                else if (parse_json != null)
                {
                    return HandleJsonResponse(url, null, parse_json, result.Value.Content);
                }
                else
                {
                    return new Result<T>(result);
                }
            }
            else
            {
                var errorresult = await CheckKKBoxStatus(req, result, CancellationToken.None);
                if (errorresult.IsSuccess && parse_json != null)
                    return HandleJsonResponse(url, null, parse_json, errorresult.Value.Content);
                else
                    return new Result<T>(errorresult);
            }
        }

        /// <summary>
        /// Interprets a failed reply. It decodes the error text as JSON and reads its "error"
        /// object, then maps "code" to a Status. After an auth error it may refresh and resend
        /// once, and it turns the empty-list error into a successful "{}". A reply without an error
        /// object is returned as the original failure.
        /// </summary>
        private async Task<Result<Response>> CheckKKBoxStatus(Request req, Result<Response> old_result, CancellationToken canceltoken)
        {
            object error;

            try
            {
                // If decoding throws, for instance on the plain-text messages HTTP_Async writes
                // for exceptions and unmapped codes, the call reports InvalidRemoteData instead of
                // the original status.
                error = JsonDecode(old_result.ErrorText).GetOptObject("error");
            }
            catch(Exception e)
            {
                Base.Log.WriteWarning($"{req.Url} failed (json): {e}");

                return Status.InvalidRemoteData;
            }

            // Stays UnexpectedError when the error object carries no numeric code.
            Status status = Status.UnexpectedError;

            if (error != null)
            {
                var err_code = error.GetOptInt("code");
                var err_msg = error.GetOptString("message");

                if (err_code != null)
                {
                    status = KKBoxStatus.ToStatus(err_code.Value, err_msg);
                }

                // Bridges RefreshHelper's callback to await: the retry's result is delivered
                // through this TaskCompletionSource.
                var redo = new TaskCompletionSource<Result<Response>>();

                // With no RefreshHelper set, auth errors are only mapped to a Status and returned.
                if (RefreshHelper != null)
                {
                    // A refresh is attempted when the code maps to InvalidAccessToken, or when the
                    // message text matches exactly, which also covers replies without a code.
                    if (status == KKBoxStatus.InvalidAccessToken || err_msg == "Invalid Authentication")
                    {
                        //race condition: only refresh if access token hasn't changed since the failed call.
                        if (req.AuthToken == AccessToken)
                        {
                            // The resend reads AccessToken inside the refresh callback, so it uses
                            // whatever token the refresh stored there. A failed refresh is passed
                            // on as the retry's result.
                            RefreshHelper.RefreshToken(async refresh_res => {
                                if (refresh_res.IsSuccess)
                                {
                                    // redo the call
                                    var res2 = await HTTP_Async(req, canceltoken, AccessToken);
                                    // SetResult may be called only once. The refresh callback must
                                    // therefore fire once per RefreshToken call, or SetResult
                                    // throws.
                                    redo.SetResult(res2);
                                }
                                else
                                {
                                    redo.SetResult(new Result<Response>(refresh_res));
                                }
                            });

                            // If the retry also fails, the method falls through and returns the
                            // error built from the first reply, not the retry's.
                            var retry_res = await redo.Task;
                            if (retry_res.IsSuccess)
                                return retry_res;
                        }
                        else
                        {
                            //race condition: token already changed since the initial failed call
                            return await HTTP_Async(req, canceltoken, AccessToken);
                        }
                    }
                }

                // Example: the API's empty-list error code becomes a 2xx-like Response holding
                // "{}", which the list parsers see as a page with no items.
                if (status == KKBoxStatus.EmptyList)
                {
                    // replace the empty list error with an empty json object.
                    return new Response { ContentType = "application/json", Content = "{}" };
                }

                // The text carries the API's code and message for logs. The Status itself comes
                // from KKBoxStatus.ToStatus.
                return new Result<Response>(status, $"[http/kkbox] Got error from KKBOX: {err_code}, {err_msg}");
            }

            // No "error" object: the original failure is copied through unchanged.
            return new Result<Response>(old_result);
        }

        private const string KKBoxClientId = "KKBOX_CLIENT_ID_PLACEHOLDER";
        /// <summary>
        /// Ends in '/', so endpoints are appended without a leading slash. GET_Async's
        /// baseurl_override replaces it for a single call, and GetState reports it.
        /// </summary>
        private const string BaseUrl = "https://api.kkbox.com/v1.1/";

        public int HttpGetConnectionLimit = 20;

        /// <summary>
        /// Set only by the constructor, and replaced with a DummyHttpCache when none is given, so
        /// it is not null after construction.
        /// </summary>
        private readonly IHttpCache _cache;
        /// <summary>
        /// Its External value is sent as the User-Agent header on every request.
        /// </summary>
        private readonly UserAgent _useragent;
        private string _clientid;
        private string _clientversion;
        /// <summary>
        /// Source of UserId, Username and the user and territory fields in GetState. Those read as
        /// null while it is unset or after Logout.
        /// </summary>
        public TokenInfo TokenInfo;

        /// <summary>
        /// Read by HTTP_Async for each request without a user_token, and compared with
        /// Request.AuthToken in CheckKKBoxStatus. A refresh is expected to write the new token
        /// here.
        /// </summary>
        public string AccessToken;
        public string RefreshToken;
        /// <summary>
        /// When set, CheckKKBoxStatus may call RefreshToken on auth errors and resend the failed
        /// request once.
        /// </summary>
        public IKKBoxTokenRefreshHelper RefreshHelper;


        /// <summary>
        /// Snapshot of the login as a JSON object, including both tokens. TokenInfo fields use
        /// null-conditional access, so a missing TokenInfo gives null entries instead of throwing.
        /// </summary>
        public JDictionary GetState()
        {
            var ret = new JDictionary();

            ret.Add("baseUrl", BaseUrl);
            ret.Add("accessToken", AccessToken);
            ret.Add("refreshToken", RefreshToken);
            ret.Add("userId", TokenInfo?.Subject);
            ret.Add("territory", TokenInfo?.Territory);
            ret.Add("deviceId", DeviceId);

            return ret;
        }

        public string UserId
        {
            get
            {
                return TokenInfo?.Subject;
            }
        }

        public string Username
        {
            get
            {
                return TokenInfo?.Username;
            }
        }

        /// <summary>
        /// Here it is read only by GetState; the device endpoints take an explicit deviceid
        /// argument instead.
        /// </summary>
        public string DeviceId { get; set; }

        /// <summary>
        /// Delegates with null client id and version, so both constructors share one initialisation
        /// path.
        /// </summary>
        public Proxy(UserAgent useragent, IHttpCache cache = null)
            : this(useragent, null, null, cache)
        {
        }

        public Proxy(UserAgent useragent, string clientid, string clientversion, IHttpCache cache = null)
        {
            _useragent = useragent;
            _clientid = clientid;
            _clientversion = clientversion;
            _cache = cache ?? new DummyHttpCache();
        }

        /// <summary>
        /// Asks the account service about a token. The token goes in the query string, and no
        /// Authorization header is sent (send_auth false), so this works without AccessToken being
        /// set.
        /// </summary>
        public async void GetTokenInfo(string token, ResultCallback<TokenInfo> cb_result)
        {
            var url = "https://account.kkbox.com/oauth2/tokeninfo?" + Params("access_token", token);
            var req = new Request(HttpMethod.Get, url);
            var result = await HTTP_Async(req, send_auth: false);

            if (result.IsSuccess)
            {
                // Passes the endpoint without its query string as HandleJsonResponse's url, so any
                // warning it logs does not include the access_token value.
                cb_result(HandleJsonResponse("https://account.kkbox.com/oauth2/tokeninfo", null, TokenInfo.Parse, result.Value.Content));
            }
            else
            {
                cb_result(new Result<TokenInfo>(result));
            }
        }

        /// <summary>
        /// Clears only TokenInfo, so UserId and Username read null afterwards; AccessToken and
        /// RefreshToken keep their values.
        /// </summary>
        public void Logout(ResultCallback<Result> cb_result) {
            TokenInfo = null;
        }

        /// <summary>
        /// POSTs a JSON body holding the track and device ids to "streaming" and parses the reply
        /// with TrackVariants.Parse.
        /// </summary>
        public void GetPlaybackUrls(string trackid, string deviceid, ResultCallback<TrackVariants> cb_result)
        {
            var postBody = new JDictionary {
                { "track_id", trackid },
                { "device_id", deviceid },
            };

            POST<TrackVariants>("streaming", JsonBody(postBody), TrackVariants.Parse, cb_result);
        }

        /// <summary>
        /// Sends the same {device_id} body as DeviceDeauthorize and DeviceCanPlay; the three differ
        /// only in endpoint.
        /// </summary>
        public void DeviceAuthorize(string deviceid, ResultCallback<DeviceAuthorizationResult> cb_result) {
            var postBody = new JDictionary {
                { "device_id", deviceid }
            };

            POST<DeviceAuthorizationResult>("device-authorize", JsonBody(postBody), DeviceAuthorizationResult.Parse, cb_result);
        }

        /// <summary>
        /// Like DeviceAuthorize, but POSTs to "device-deauthorize".
        /// </summary>
        public void DeviceDeauthorize(string deviceid, ResultCallback<DeviceAuthorizationResult> cb_result) {
            var postBody = new JDictionary {
                { "device_id", deviceid }
            };

            POST<DeviceAuthorizationResult>("device-deauthorize", JsonBody(postBody), DeviceAuthorizationResult.Parse,
                cb_result);
        }

        /// <summary>
        /// Like DeviceAuthorize, but POSTs to "canplay".
        /// </summary>
        public void DeviceCanPlay(string deviceid, ResultCallback<DeviceAuthorizationResult> cb_result)
        {
            var postBody = new JDictionary {
                { "device_id", deviceid }
            };

            POST<DeviceAuthorizationResult>("canplay", JsonBody(postBody), DeviceAuthorizationResult.Parse, cb_result);
        }
        
        /* returns search results for album, artist and/or track with matching keywords */
        public void SearchTracks(string query, string territory, int? offset, int? limit, ResultCallback<PartialList<Track>> cb_result) {
            // The four search methods share the "search" endpoint. "type" selects the result kind,
            // and the matching parser reads the list under the corresponding key ("tracks" here).
            // A limit above 1000 is split by GET_PartialListAsync.
            GET_PartialList<Track>(
                "search",
                null,
                Params("q", query, "type", "track", "territory", territory, "offset", offset, "limit", limit),
                PartialList<Track>.Parse(Track.Parse, null, "tracks"),
                cb_result);
        }

        public void SearchAlbums(string query, string territory, int? offset, int? limit, ResultCallback<PartialList<Album>> cb_result)
        {
            // Same as SearchTracks with type "album", parsed from the "albums" key.
            GET_PartialList<Album>(
                "search",
                null,
                Params("q", query, "type", "album", "territory", territory, "offset", offset, "limit", limit),
                PartialList<Album>.Parse(Album.Parse, null, "albums"),
                cb_result);
        }

        public void SearchArtists(string query, string territory, int? offset, int? limit, ResultCallback<PartialList<Artist>> cb_result)
        {
            // Same as SearchTracks with type "artist", parsed from the "artists" key.
            GET_PartialList<Artist>(
                "search",
                null,
                Params("q", query, "type", "artist", "territory", territory, "offset", offset, "limit", limit),
                PartialList<Artist>.Parse(Artist.Parse, null, "artists"),
                cb_result);
        }

        public void SearchPlaylists(string query, string territory, int? offset, int? limit, ResultCallback<PartialList<Playlist>> cb_result)
        {
            // Same as SearchTracks with type "playlist", parsed from the "playlists" key.
            GET_PartialList<Playlist>(
                "search",
                null,
                Params("q", query, "type", "playlist", "territory", territory, "offset", offset, "limit", limit),
                PartialList<Playlist>.Parse(Playlist.Parse, null, "playlists"),
                cb_result);
        }

        public void GetDailyRecommendedTracks(string territory, int? offset, int? limit, ResultCallback<PartialList<Track>> cb_result, string etag = null) {
            // Uses the overload that takes an etag. GET_PartialListAsync does not forward it, so
            // the request carries none.
            GET_PartialList(
                "me/daily-recommended-tracks",
                null,
                Params("territory", territory, "offset", offset, "limit", limit),
                etag,
                PartialList<Track>.Parse(Track.Parse),
                cb_result);
        }

        public void GetRecommendedTracksFromListened(string territory, int? offset, int? limit,
            ResultCallback<PartialList<Track>> cb_result, string etag = null)
        {
            // Same shape as GetDailyRecommendedTracks, on the listened-based recommendation
            // endpoint.
            GET_PartialList(
                "me/recommendations-from-listened",
                null,
                Params("territory", territory, "offset", offset, "limit", limit),
                etag,
                PartialList<Track>.Parse(Track.Parse),
                cb_result);
        }

        public void GetRecommendedSeedTracks(string user_token, string territory, int? offset, int? limit,
            ResultCallback<PartialList<Track>> cb_result, string etag = null)
        {
            // A non-null user_token replaces AccessToken for every page of this request.
            GET_PartialList(
                "me/recommended-seed-tracks",
                user_token,
                Params("territory", territory, "offset", offset, "limit", limit),
                etag,
                PartialList<Track>.Parse(Track.Parse, null, "seed_tracks"),
                cb_result);
        }

        public void GetSeedTrack(string user_token, string playlistid, string territory, int? offset, int? limit, ResultCallback<Track> cb_result, string etag = null)
        {
            // Reads a single item under the seed-track path with only territory in the query,
            // parsing the reply as one Track rather than a page.
            GET(
                $"me/recommended-seed-tracks/{playlistid}",
                Params(
                    "territory", territory),
                Track.Parse,
                cb_result);
        }

        public void GetRecommendedTracksFromSeed(string user_token, string trackId, string territory, int? offset, int? limit,
            ResultCallback<PartialList<Track>> cb_result, string etag = null)
        {
            // Same seed-track path as GetSeedTrack, but read as a paged track list under the
            // "tracks" key.
            GET_PartialList(
                $"me/recommended-seed-tracks/{trackId}",
                user_token,
                Params("territory", territory, "offset", offset, "limit", limit),
                etag,
                PartialList<Track>.Parse(Track.Parse, null, "tracks"),
                cb_result);
        }

        public void GetRecommendedTracks(string trackId, string territory, int? offset, int? limit,
            ResultCallback<PartialList<Track>> cb_result, string etag = null)
        {
            // Paged track list for one track id, sent with the shared AccessToken.
            GET_PartialList(
                $"tracks/{trackId}/recommended-tracks",
                null,
                Params("territory", territory, "offset", offset, "limit", limit),
                etag,
                PartialList<Track>.Parse(Track.Parse, null, "tracks"),
                cb_result);
        }

        /// <summary>
        /// trackids is one string, so it is sent as a single ids value rather than through
        /// QueryParams' comma join for lists. The reply is parsed with "data" as the second Parse
        /// argument.
        /// </summary>
        public void GetMultipleTracks(string trackids, string territory, ResultCallback<PartialList<Track>> cb_result) {
            GET_PartialList<Track>(
                "tracks",
                null,
                Params("ids", trackids, "territory", territory),
                PartialList<Track>.Parse(Track.Parse, "data", null),
                cb_result);
        }

        public void GetTrack(string trackid, string territory, ResultCallback<Track> cb_result) {
            // Single-resource GET with only territory in the query; the typed parser builds the
            // result.
            GET("tracks/" + trackid, Params("territory", territory), Track.Parse, cb_result);
        }

        public void GetAlbum(string albumid, string territory, ResultCallback<Album> cb_result) {
            // Same pattern as GetTrack, for albums.
            GET("albums/" + albumid, Params("territory", territory), Album.Parse, cb_result);
        }
            
        public void GetAlbumTracks(string albumid, string territory, int? offset, int? limit, ResultCallback<PartialList<Track>> cb_result) {
            // Paged read; offset and limit are omitted from the URL when null.
            GET_PartialList<Track>(
                "albums/" + albumid + "/tracks",
                null,
                Params("territory", territory, "offset", offset, "limit", limit),
                PartialList<Track>.Parse(Track.Parse),
                cb_result);
        }

        public void GetArtist(string artistid, string territory, ResultCallback<Artist> cb_result) {
            // Same pattern as GetTrack, for artists.
            GET("artists/" + artistid, Params("territory", territory), Artist.Parse, cb_result);
        }

        public void GetArtistAlbums(string artistid, string territory, int? offset, int? limit, ResultCallback<PartialList<Album>> cb_result) {
            // Paged read of an artist's albums.
            GET_PartialList<Album>(
                "artists/" + artistid + "/albums",
                null,
                Params("territory", territory, "offset", offset, "limit", limit),
                PartialList<Album>.Parse(Album.Parse),
                cb_result);
        }

        public void GetRelatedArtists(string artistid, string territory, int? offset, int? limit, ResultCallback<PartialList<Artist>> cb_result) {
            // Paged read of an artist's related artists.
            GET_PartialList<Artist>(
                "artists/" + artistid + "/related-artists",
                null,
                Params("territory", territory, "offset", offset, "limit", limit),
                PartialList<Artist>.Parse(Artist.Parse),
                cb_result);
        }

        public void GetArtistTopTracks(string artistid, string territory, int? offset, int? limit, ResultCallback<PartialList<Track>> cb_result) {
            // Paged read of an artist's top tracks.
            GET_PartialList<Track>(
                "artists/" + artistid + "/top-tracks",
                null,
                Params("territory", territory, "offset", offset, "limit", limit),
                PartialList<Track>.Parse(Track.Parse),
                cb_result);
        }

        /// <summary>
        /// Async void wrapper over GetPlaylistAsync with no cancellation. An unknown playlist_type
        /// throws inside this method rather than reaching cb_result.
        /// </summary>
        public async void GetPlaylist(string playlist_id, string playlist_type, string territory, ResultCallback<Playlist> cb_result)
        {
            var ret = await GetPlaylistAsync(playlist_id, playlist_type, territory, CancellationToken.None);
            cb_result(ret);
        }

        /// <summary>
        /// Maps a playlist type name to its endpoint prefix, each ending in '/' so the id can be
        /// appended directly. Example: "Shared" with id "x" gives "shared-playlists/x".
        /// </summary>
        internal string GetPlaylistEndpoint(string playlist_type)
        {
            // Basically a whitelist of sutable playlist_types
            switch (playlist_type)
            {
                case "Private":
                    return "me/playlists/";
                case "Shared":
                    return "shared-playlists/";
                case "NewHits":
                    return "new-hits-playlists/";
                case "Session":
                    return "session-playlists/";
                case "Featured":
                    return "featured-playlists/";
                default:
                    // Genre, Mood, Radio, Seed and any other name land here. GetAllPlaylistTracks
                    // accepts more types than this switch.
                    throw new NotImplementedException("[kkbox/proxy] Unrecognized playlist type for GetPlaylistEndpoint: " +
                        (playlist_type ?? "NULL"));
            }
        }

        /// <summary>
        /// Not async: an unknown type throws before any task is returned, so callers awaiting the
        /// task never see that failure through it.
        /// </summary>
        public Task<Result<Playlist>> GetPlaylistAsync(string playlist_id, string playlist_type, string territory, CancellationToken cancelToken)
        {
            return GET_Async<Playlist>(GetPlaylistEndpoint(playlist_type) + playlist_id,
                null, Params("territory", territory), null, Playlist.Parse, cancelToken, false);
        }

        /// <summary>
        /// Requests pages through `one` until the list ends, then calls cb_result once. Trace with
        /// pages of 500 and a total of 1200: offset 0 returns 500, offset 500 returns 500, offset
        /// 1000 returns 200, and 1000 + 200 &gt;= 1200 ends the loop. An empty first page ends it
        /// at once.
        /// </summary>
        private async void GetAll<T>(Action<int, int, ResultCallback<PartialList<T>>> one, ResultCallback<IList<T>> cb_result) {
            int offset = 0;
            var ret = new List<T>();

            // Declared before it is assigned so that the lambda can call itself recursively from
            // inside the page callback.
            Action spin = null;
            spin = () => {
                // Always passes 50 as the count. Several callers ignore it and request 500 or 100
                // per page instead.
                one(offset, 50, result => {
                    if (result.IsSuccess) {
                        ret.AddRange(result.Value.Items);

                        // Also stops when a page returns fewer than 50 items, so a server that
                        // under-reports TotalCount still ends the loop.
                        if (result.Value.Offset + result.Value.Items.Count >= result.Value.TotalCount ||
                            result.Value.Items.Count < 50) {
                            cb_result(ret);
                        } else {
                            // Advances from the server's reported Offset, not from the local
                            // offset, so the position follows what the server actually returned.
                            offset = result.Value.Offset + result.Value.Items.Count;
                            spin();
                        }
                    } else {
                        // A failed page hands back the items gathered so far rather than an error
                        // status, with only a warning logged.
                        Log.WriteWarning("[kkbox] failed to load playlist items at offset {0}. Returning partial playlist.", offset);
                        cb_result(ret);
                    }
                });
            };
            spin();
        }

        /// <summary>
        /// Bridges the callback API to a Task. It relies on GetAllPlaylistTracks calling back once,
        /// since a second SetResult would throw.
        /// </summary>
        public Task<Result<IList<Track>>> GetAllPlaylistTracksAsync(string playlisttype, string playlistid, string territory)
        {
            var tcs = new TaskCompletionSource<Result<IList<Track>>>();
            GetAllPlaylistTracks(playlisttype, playlistid, territory, result => tcs.SetResult(result));
            return tcs.Task;
        }

        /// <summary>
        /// Chooses the paged source by type name. The five playlist kinds request 500 items per
        /// page. The station and seed kinds pass GetAll's count of 50 and a null user token, so
        /// they use AccessToken.
        /// </summary>
        public void GetAllPlaylistTracks(string playlisttype, string playlistid, string territory, ResultCallback<IList<Track>> cb_result) {
            if (playlisttype == "Private")
            {
                GetAll<Track>((offset, count, cb) => GetPrivatePlaylistTracks(playlistid, territory, offset, 500, cb), cb_result);
            }
            else if (playlisttype == "Shared")
            {
                GetAll<Track>((offset, count, cb) => GetSharedPlaylistTracks(playlistid, territory, offset, 500, cb), cb_result);
            }
            else if (playlisttype == "NewHits")
            {
                GetAll<Track>((offset, count, cb) => GetNewHitsPlaylistTracks(playlistid, territory, offset, 500, cb), cb_result);
            }
            else if (playlisttype == "Session")
            {
                GetAll<Track>((offset, count, cb) => GetSessionPlaylistTracks(playlistid, territory, offset, 500, cb), cb_result);
            }
            else if (playlisttype == "Featured")
            {
                GetAll<Track>((offset, count, cb) => GetFeaturedPlaylistTracks(playlistid, territory, offset, 500, cb), cb_result);
            }
            else if (playlisttype == "Genre")
            {
                GetAll<Track>((offset, count, cb) => GetGenreStationTracks(null, playlistid, territory, offset, count, cb), cb_result);
            }
            else if (playlisttype == "Mood")
            {
                GetAll<Track>((offset, count, cb) => GetMoodStationTracks(null, playlistid, territory, offset, count, cb), cb_result);
            }
            else if (playlisttype == "Radio")
            {
                GetAll<Track>((offset, count, cb) => GetRadioCategoryTracks(null, playlistid, territory, offset, count, cb), cb_result);
            }
            else if (playlisttype == "Seed")
            {
                GetAll<Track>((offset, count, cb) => GetRecommendedTracksFromSeed(null, playlistid, territory, offset, count, cb), cb_result);
            }
            else
            {
                // Unknown types are reported through the callback as InvalidRequest, unlike
                // GetPlaylistEndpoint, which throws.
                cb_result(new Result<IList<Track>>(Status.InvalidRequest, "[kkbox/proxy] Unrecognized playlist type: " + (playlisttype ?? "NULL")));
            }
        }
            
        public void GetChartPlaylists(string territory, int? offset, int? limit, ResultCallback<PartialList<Playlist>> cb_result) {
            // Paged chart playlists; a limit above 1000 is split into several requests.
            GET_PartialList<Playlist>(
                "charts",
                null,
                Params("territory", territory, "offset", offset, "limit", limit),
                PartialList<Playlist>.Parse(Playlist.Parse),
                cb_result);
        }

        public void GetChartPlaylist(string playlistid, string territory, ResultCallback<Playlist> cb_result) {
            // Single chart playlist by id.
            GET("charts/" + playlistid, Params("territory", territory), Playlist.Parse, cb_result);
        }

        public void GetChartPlaylistTracks(string playlistid, string territory, int? offset, int? limit,
            ResultCallback<PartialList<Track>> cb_result) {
            // Paged tracks of one chart playlist.
            GET_PartialList<Track>(
                "charts/" + playlistid + "/tracks",
                null,
                Params("territory", territory, "offset", offset, "limit", limit),
                PartialList<Track>.Parse(Track.Parse),
                cb_result);
        }

        public void GetFeaturedPlaylists(string territory, int? offset, int? limit, ResultCallback<PartialList<Playlist>> cb_result) {
            // Paged featured playlists.
            GET_PartialList<Playlist>(
                "featured-playlists",
                null,
                Params("territory", territory, "offset", offset, "limit", limit),
                PartialList<Playlist>.Parse(Playlist.Parse),
                cb_result);
        }

        public void GetFeaturedPlaylist(string playlistid, string territory, ResultCallback<Playlist> cb_result) {
            GET("featured-playlists/" + playlistid, Params("territory", territory), Playlist.Parse, cb_result);
        }

        public void GetFeaturedPlaylistTracks(string playlistid, string territory, int? offset, int? limit, ResultCallback<PartialList<Track>> cb_result) {
            // Paged tracks of a featured playlist; GetAllPlaylistTracks' "Featured" branch calls
            // this with a limit of 500.
            GET_PartialList(
                "featured-playlists/" + playlistid + "/tracks",
                null,
                Params("territory", territory, "offset", offset, "limit", limit),
                PartialList<Track>.Parse(Track.Parse),
                cb_result);
        }

        public void GetNewHitsPlaylists(string territory, int? offset, int? limit, ResultCallback<PartialList<Playlist>> cb_result) {
            // Paged new-hits playlists.
            GET_PartialList<Playlist>(
                "new-hits-playlists",
                null,
                Params("territory", territory, "offset", offset, "limit", limit),
                PartialList<Playlist>.Parse(Playlist.Parse),
                cb_result);
        }

        public void GetNewHitsPlaylist(string playlistid, string territory, ResultCallback<Playlist> cb_result) {
            GET("new-hits-playlists/" + playlistid, Params("territory", territory), Playlist.Parse, cb_result);
        }

        public void GetNewHitsPlaylistTracks(string playlistid, string territory, int? offset, int? limit, ResultCallback<PartialList<Track>> cb_result) {
            // Paged tracks of a new-hits playlist, used by the "NewHits" branch of
            // GetAllPlaylistTracks.
            GET_PartialList(
                "new-hits-playlists/" + playlistid + "/tracks",
                null,
                Params("territory", territory, "offset", offset, "limit", limit),
                PartialList<Track>.Parse(Track.Parse),
                cb_result);
        }

        public void GetSessionPlaylists(string territory, int? offset, int? limit, ResultCallback<PartialList<Playlist>> cb_result) {
            GET_PartialList<Playlist>(
                "session-playlists",
                null,
                Params("territory", territory, "offset", offset, "limit", limit),
                PartialList<Playlist>.Parse(Playlist.Parse),
                cb_result);
        }

        public void GetSessionPlaylist(string playlistid, string territory, ResultCallback<Playlist> cb_result) {
            GET("session-playlists/" + playlistid, Params("territory", territory), Playlist.Parse, cb_result);
        }

        public void GetSessionPlaylistTracks(string playlistid, string territory, int? offset, int? limit, ResultCallback<PartialList<Track>> cb_result) {
            // Paged tracks of a session playlist, used by the "Session" branch.
            GET_PartialList<Track>(
                "session-playlists/" + playlistid + "/tracks",
                null,
                Params("territory", territory, "offset", offset, "limit", limit),
                PartialList<Track>.Parse(Track.Parse),
                cb_result);
        }

        public void GetSharedPlaylist(string playlistid, string territory, ResultCallback<Playlist> cb_result) {
            GET("shared-playlists/" + playlistid, Params("territory", territory), Playlist.Parse, cb_result);
        }

        public void GetSharedPlaylistTracks(string playlistid, string territory, int? offset, int? limit, ResultCallback<PartialList<Track>> cb_result) {
            // Paged tracks of a shared playlist, used by the "Shared" branch.
            GET_PartialList<Track>(
                "shared-playlists/" + playlistid + "/tracks",
                null,
                Params("territory", territory, "offset", offset, "limit", limit),
                PartialList<Track>.Parse(Track.Parse),
                cb_result);
        }

        public void GetChildrenMainCategories(string territory, int? offset, int? limit, ResultCallback<PartialList<Category>> cb_result) {
            GET_PartialList<Category>(
                "children-categories",
                null,
                Params("territory", territory, "offset", offset, "limit", limit),
                PartialList<Category>.Parse(Category.Parse),
                cb_result);
        }

        public void GetChildrenSubcategories(string categoryid, string territory, int? offset, int? limit, ResultCallback<PartialList<Category>> cb_result) {
            // The category endpoint's page is parsed with "subcategories" as the second Parse
            // argument, unlike the list of main categories.
            GET_PartialList<Category>(
                "children-categories/" + categoryid,
                null,
                Params("territory", territory, "offset", offset, "limit", limit),
                PartialList<Category>.Parse(Category.Parse, "subcategories", null),
                cb_result);
        }

        public void GetPlaylistsOfChildrenCategory(string categoryid, string territory, int? offset, int? limit, ResultCallback<PartialList<Playlist>> cb_result) {
            // Paged playlists under one children's category.
            GET_PartialList<Playlist>(
                "children-categories/" + categoryid + "/playlists",
                null,
                Params("territory", territory, "offset", offset, "limit", limit),
                PartialList<Playlist>.Parse(Playlist.Parse),
                cb_result);
        }

        public void GetFeaturedPlaylistCategories(string territory, int? offset, int? limit, ResultCallback<PartialList<Category>> cb_result) {
            GET_PartialList<Category>(
                "featured-playlist-categories",
                null,
                Params("territory", territory, "offset", offset, "limit", limit),
                PartialList<Category>.Parse(Category.Parse),
                cb_result);
        }

        public void GetFeaturedPlaylistCategory(string categoryid, string territory, ResultCallback<Category> cb_result) {
            GET("featured-playlist-categories/" + categoryid, Params("territory", territory), Category.Parse, cb_result);
        }

        public void GetPlaylistsOfFeaturedCategory(string categoryid, string territory, int? offset, int? limit, ResultCallback<PartialList<Playlist>> cb_result) {
            // Paged playlists under one featured category.
            GET_PartialList<Playlist>(
                "featured-playlist-categories/" + categoryid + "/playlists",
                null,
                Params("territory", territory, "offset", offset, "limit", limit),
                PartialList<Playlist>.Parse(Playlist.Parse),
                cb_result);
        }

        public void GetNewReleaseCategories(string territory, int? offset, int? limit, ResultCallback<PartialList<Category>> cb_result) {
            GET_PartialList<Category>(
                "new-release-categories",
                null,
                Params("territory", territory, "offset", offset, "limit", limit),
                PartialList<Category>.Parse(Category.Parse),
                cb_result);
        }

        public void GetNewReleaseCategory(string categoryid, string territory, ResultCallback<Category> cb_result) {
            GET("new-release-categories/" + categoryid, Params("territory", territory), Category.Parse, cb_result);
        }

        public void GetAlbumsOfNewReleaseCategory(string categoryid, string territory, int? offset, int? limit, ResultCallback<PartialList<Album>> cb_result) {
            // Paged albums under one new-release category.
            GET_PartialList<Album>(
                "new-release-categories/" + categoryid + "/albums",
                null,
                Params("territory", territory, "offset", offset, "limit", limit),
                PartialList<Album>.Parse(Album.Parse),
                cb_result);
        }

        public void GetRadioCategories(string territory, int? offset, int? limit, ResultCallback<PartialList<Category>> cb_result) {
            GET_PartialList<Category>(
                "radio-categories",
                null,
                Params("territory", territory, "offset", offset, "limit", limit),
                PartialList<Category>.Parse(Category.Parse),
                cb_result);
        }

        public void GetRadioCategory(string categoryid, string territory, int? offset, int? limit, ResultCallback<Category> cb_result) {
            // Only territory is sent; the offset and limit arguments are not added to the query.
            GET("radio-categories/" + categoryid, Params("territory", territory), Category.Parse, cb_result);
        }

        public void GetRadioCategoryTracks(string user_token, string categoryid, string territory, int? offset, int? limit, ResultCallback<PartialList<Track>> cb_result) {
            // A non-null user_token replaces AccessToken. GetAllPlaylistTracks' "Radio" branch
            // passes null.
            GET_PartialList<Track>(
                "radio-categories/" + categoryid + "/tracks",
                user_token,
                Params("territory", territory, "offset", offset, "limit", limit),
                PartialList<Track>.Parse(Track.Parse),
                cb_result);
        }

        public void GetGenreStations(string territory, int? offset, int? limit, ResultCallback<PartialList<GenreStation>> cb_result) {
            GET_PartialList<GenreStation>(
                "genre-stations",
                null,
                Params("territory", territory, "offset", offset, "limit", limit),
                PartialList<GenreStation>.Parse(GenreStation.Parse),
                cb_result);
        }

        public void GetGenreStation(string stationid, string territory, ResultCallback<GenreStation> cb_result) {
            GET("genre-stations/" + stationid, Params("territory", territory), GenreStation.Parse, cb_result);
        }

        public void GetGenreStationTracks(string user_token, string stationid, string territory, int? offset, int? limit, ResultCallback<PartialList<Track>> cb_result) {
            // Uses the same path as GetGenreStation but parses the reply as a track page under
            // "tracks".
            GET_PartialList<Track>(
                "genre-stations/" + stationid,
                user_token,
                Params("territory", territory, "offset", offset, "limit", limit),
                PartialList<Track>.Parse(Track.Parse, null, "tracks"),
                cb_result);
        }

        public void GetMoodStations(string territory, int? offset, int? limit, ResultCallback<PartialList<MoodStation>> cb_result) {
            GET_PartialList<MoodStation>(
                "mood-stations",
                null,
                Params("territory", territory, "offset", offset, "limit", limit),
                PartialList<MoodStation>.Parse(MoodStation.Parse),
                cb_result);
        }

        public void GetMoodStation(string stationid, string territory, ResultCallback<MoodStation> cb_result) {
            GET("mood-stations/" + stationid, Params("territory", territory), MoodStation.Parse, cb_result);
        }

        public void GetMoodStationTracks(string user_token, string stationid, string territory, int? offset, int? limit, ResultCallback<PartialList<Track>> cb_result) {
            // Uses the same path as GetMoodStation but parses the reply as a track page under
            // "tracks".
            GET_PartialList<Track>(
                "mood-stations/" + stationid,
                user_token,
                Params("territory", territory, "offset", offset, "limit", limit),
                PartialList<Track>.Parse(Track.Parse, null, "tracks"),
                cb_result);
        }

        public void GetUserProfile(string userid, ResultCallback<User> cb_result) {
            // Always reads "me" with an empty query, so the profile returned belongs to the
            // AccessToken's user.
            GET("me", Params(), User.Parse, cb_result);
        }

        public void GetCurrentUserCollectedAlbums(string user_token, string territory, int? offset, int? limit, ResultCallback<PartialList<Album>> cb_result) {
            // Paged album collection of the token's user; user_token, when given, selects a
            // different token.
            GET_PartialList<Album>(
                "me/album-collection",
                user_token,
                Params("territory", territory, "offset", offset, "limit", limit),
                PartialList<Album>.Parse(Album.Parse),
                cb_result);
        }

        public void GetAllUserCollectedAlbums(string territory, ResultCallback<IList<Album>> cb_result) {
            // Collects every album page, 500 at a time, through GetAll.
            GetAll<Album>(
                (offset, count, cb) => GetCurrentUserCollectedAlbums(null, territory, offset, 500, cb),
                cb_result);
        }

        /// <summary>
        /// Task bridge; GetAll calls back once, so the single SetResult holds.
        /// </summary>
        public Task<Result<IList<Album>>> GetAllUserCollectedAlbumsAsync(string territory)
        {
            var tcs = new TaskCompletionSource<Result<IList<Album>>>();
            GetAllUserCollectedAlbums(territory, res => tcs.SetResult(res));
            return tcs.Task;
        }

        public void GetAllUserCollectedTracks(string territory, ResultCallback<IList<Track>> cb_result)
        {
            // Collects every favourite-track page, 500 at a time.
            GetAll<Track>(
                (offset, count, cb) => GetCurrentUserCollectedTracks(null, territory, offset, 500, cb),
                cb_result);
        }

        public Task<Result<IList<Track>>> GetAllUserCollectedTracksAsync(string territory)
        {
            var tcs = new TaskCompletionSource<Result<IList<Track>>>();
            GetAllUserCollectedTracks(territory, res => tcs.SetResult(res));
            return tcs.Task;
        }

        public void GetCurrentUserCollectedTracks(string user_token, string territory, int? offset, int? limit, ResultCallback<PartialList<Track>> cb_result) {
            // Paged favourite tracks; the same "me/favorite" path is used by AddTracksToCollection
            // and DeleteTrackFavorites.
            GET_PartialList<Track>(
                "me/favorite",
                user_token,
                Params("territory", territory, "offset", offset, "limit", limit),
                PartialList<Track>.Parse(Track.Parse),
                cb_result);
        }

        public void GetCurrentUserCollectedPlaylists(string territory, int? offset, int? limit, ResultCallback<PartialList<Playlist>> cb_result)
        {
            GET_PartialList<Playlist>(
                "me/playlist-collection",
                null,
                Params("territory", territory, "offset", offset, "limit", limit),
                PartialList<Playlist>.Parse(Playlist.Parse),
                cb_result);
        }

        public void GetAllCollectedPlaylists(string territory, ResultCallback<IList<Playlist>> cb_result)
        {
            // Collects collected playlists 100 per page.
            GetAll<Playlist>(
                (offset, count, cb) => GetCurrentUserCollectedPlaylists(territory, offset, 100, cb),
                cb_result);
        }

        public Task<Result<IList<Playlist>>> GetAllCollectedPlaylistsAsync(string territory)
        {
            var tcs = new TaskCompletionSource<Result<IList<Playlist>>>();
            GetAllCollectedPlaylists(territory, res => tcs.SetResult(res));
            return tcs.Task;
        }

        public void GetAllPrivatePlaylists(string territory, ResultCallback<IList<Playlist>> cb_result)
        {
            // Collects private playlists 100 per page; territory is not part of that request.
            GetAll<Playlist>(
                (offset, count, cb) => GetCurrentUserPrivatePlaylists(offset, 100, cb),
                cb_result);
        }

        public Task<Result<IList<Playlist>>> GetAllPrivatePlaylistsAsync(string territory)
        {
            var tcs = new TaskCompletionSource<Result<IList<Playlist>>>();
            GetAllPrivatePlaylists(territory, res => tcs.SetResult(res));
            return tcs.Task;
        }

        public void GetCurrentUserPrivatePlaylists(int? offset, int? limit, ResultCallback<PartialList<Playlist>> cb_result) {
            // No territory is sent; only offset and limit, when they are non-null.
            GET_PartialList<Playlist>(
                "me/playlists",
                null,
                Params("offset", offset, "limit", limit),
                PartialList<Playlist>.Parse(Playlist.Parse),
                cb_result);
        }

        public void GetPrivatePlaylist(string playlistid, string territory, ResultCallback<Playlist> cb_result) {
            GET("me/playlists/" + playlistid, Params("territory", territory), Playlist.Parse, cb_result);
        }

        public void GetPrivatePlaylistTracks(string playlistid, string territory, int? offset, int? limit, ResultCallback<PartialList<Track>> cb_result) {
            // Paged tracks of a private playlist, used by GetAllPlaylistTracks' "Private" branch.
            GET_PartialList<Track>(
                "me/playlists/" + playlistid + "/tracks",
                null,
                Params("territory", territory, "offset", offset, "limit", limit),
                PartialList<Track>.Parse(Track.Parse),
                cb_result);
        }

        public void GetCurrentUserSharedPlaylists(int? offset, int? limit, ResultCallback<PartialList<Playlist>> cb_result)
        {
            // Parsed with "playlists" as the second Parse argument, unlike the other playlist
            // pages here.
            GET_PartialList<Playlist>(
                "me/shared-playlists",
                null,
                Params("offset", offset, "limit", limit),
                PartialList<Playlist>.Parse(Playlist.Parse, "playlists", null),
                cb_result);
        }

        /// <summary>
        /// POSTs {"track_ids": [...]} as JSON. The Result's string is the decoded reply's ToString;
        /// an empty reply body yields Status.Success with no parsed value.
        /// </summary>
        public Task<Result<string>> AddTracksToCollection(IList<string> trackids, CancellationToken cancelToken)
        {
            var postBody = new JDictionary {
                { "track_ids", trackids }
            };

            // Passes null parameters, so the URL is the endpoint followed by a bare '?'.
            return POST_Async("me/favorite", null, JsonBody(postBody), x => x.ToString(), cancelToken);
        }

        /// <summary>
        /// Same as AddTracksToCollection, with album ids on the album collection endpoint.
        /// </summary>
        public Task<Result<string>> AddAlbumsToCollection(IList<string> albumids, CancellationToken cancelToken)
        {
            var postBody = new JDictionary {
                { "album_ids", albumids }
            };

            return POST_Async("me/album-collection", null, JsonBody(postBody), x => x.ToString(), cancelToken);
        }

        /// <summary>
        /// Sends the ids in a JSON body of a DELETE request. Failures reach cb_result without a
        /// token refresh.
        /// </summary>
        public void DeleteTrackFavorites(IList<string> trackids, ResultCallback cb_result)
        {
            var postBody = new JDictionary {
                { "track_ids", trackids }
            };

            DELETE("me/favorite", JsonBody(postBody), cb_result);
        }

        /// <summary>
        /// Same as DeleteTrackFavorites, with album ids on the album collection endpoint.
        /// </summary>
        public void DeleteAlbumFavorites(IList<string> albumids, ResultCallback cb_result)
        {
            var postBody = new JDictionary {
                { "album_ids", albumids }
            };

            DELETE("me/album-collection", JsonBody(postBody), cb_result);
        }

        /// <summary>
        /// Removes ids from the playlist collection endpoint through DELETE_Async; the reply is
        /// returned as its ToString text.
        /// </summary>
        public Task<Result<string>> DeleteSharedPlaylist(IList<string> playlistids, CancellationToken cancelToken)
        {
            var postBody = new JDictionary {
                { "playlist_ids", playlistids }
            };

            return DELETE_Async("me/playlist-collection", null, JsonBody(postBody), x => x.ToString());
        }

        /// <summary>
        /// Same body shape as DeleteSharedPlaylist, sent to the private playlist endpoint.
        /// </summary>
        public Task<Result<string>> DeletePrivatePlaylist(IList<string> playlistids, CancellationToken cancelToken)
        {
            var postBody = new JDictionary {
                { "playlist_ids", playlistids }
            };

            return DELETE_Async("me/playlists", null, JsonBody(postBody), x => x.ToString());
        }

        /// <summary>
        /// Creates a playlist from a JSON {name} body and returns the "playlist_id" string from the
        /// reply.
        /// </summary>
        public void CreatePrivatePlaylist(string name, ResultCallback<string> cb_result) {
            var postBody = new JDictionary {
                { "name", name }
            };

            POST("me/playlists", JsonBody(postBody), x => x.GetString("playlist_id"), cb_result);
        }

        /// <summary>
        /// PATCHes name and position together in one JSON body.
        /// </summary>
        public Task<Result<string>> UpdatePrivatePlaylist(string playlistid, string name, int? position, CancellationToken cancelToken)
        {
            var postBody = new JDictionary {
                { "name", name },
                { "position", position }
            };

            return PATCH_Async("me/playlists/" + playlistid, null, JsonBody(postBody), x => x.ToString() , cancelToken);
        }

        /// <summary>
        /// Reorders tracks with one move per index pair. Example: from [0,3] and to [2,1] give
        /// moves [{from:0,to:2},{from:3,to:1}], listed in the order given.
        /// </summary>
        public Task<Result<string>> PatchPrivatePlaylistTracks(string playlistid, IList<int> fromindices,
            IList<int> toindices, CancellationToken cancelToken)
        {
            // Unequal lists cannot be paired, so the call throws here, before any request is made,
            // instead of returning a failed task.
            if (fromindices.Count != toindices.Count)
            {
                throw new ArgumentException($"fromindices length ({fromindices.Count}) must equal toindices length ({toindices.Count})");
            }

            var moves = new JList();

            for (int i = 0; i < fromindices.Count; i++)
            {
                moves.Add(new JDictionary { { "from", fromindices[i] }, { "to", toindices[i] } });
            }

            var postBody = new JDictionary { { "moves", moves } };

            return PATCH_Async("me/playlists/" + playlistid + "/tracks", null, JsonBody(postBody), (x => x.ToString()), cancelToken);
        }

        /// <summary>
        /// Removes tracks by position in a JSON body; failures are returned without a token
        /// refresh.
        /// </summary>
        public Task<Result<string>> DeletePrivatePlaylistTracks(string playlistid, IList<int> positions)
        {
            var postBody = new JDictionary {
                { "positions", positions }
            };

            return DELETE_Async("me/playlists/" + playlistid + "/tracks", null, JsonBody(postBody), (x => x.ToString()));
        }

        /// <summary>
        /// Inserts the track ids at one position, in one JSON body.
        /// </summary>
        public Task<Result<string>> AddPrivatePlaylistTracks(string playlistid, int position, IList<string> trackids, CancellationToken cancelToken)
        {
            var postBody = new JDictionary {
                { "position", position },
                { "track_ids", trackids }
            };

            return POST_Async("me/playlists/" + playlistid + "/tracks", null, JsonBody(postBody), (x => x.ToString()), cancelToken);
        }

        public void GetPublicUserProfile(string userid, ResultCallback<User> cb_result) {
            // Profile of another user by id, with an empty query.
            GET("users/" + userid, Params(), User.Parse, cb_result);
        }

        public void GetPublicUserCollectedAlbums(string userid, string territory, int? offset, int? limit, ResultCallback<PartialList<Album>> cb_result) {
            // The public user pages are parsed with "data" as the second Parse argument.
            GET_PartialList<Album>(
                "users/" + userid + "/album-collection",
                null,
                Params("territory", territory, "offset", offset, "limit", limit),
                PartialList<Album>.Parse(Album.Parse, "data", null),
                cb_result);
        }

        public void GetPublicUserCollectedPlaylists(string userid, string territory, int? offset, int? limit, ResultCallback<PartialList<Playlist>> cb_result) {
            // Paged public playlist collection of another user.
            GET_PartialList<Playlist>(
                "users/" + userid + "/playlist-collection",
                null,
                Params("territory", territory, "offset", offset, "limit", limit),
                PartialList<Playlist>.Parse(Playlist.Parse, "data", null),
                cb_result);
        }

        public void GetPublicUserSharedPlaylists(string userid, int? offset, int? limit, ResultCallback<PartialList<Playlist>> cb_result) {
            // Paged shared playlists of another user; no territory is sent.
            GET_PartialList<Playlist>(
                "users/" + userid + "/shared-playlists",
                null,
                Params("offset", offset, "limit", limit),
                PartialList<Playlist>.Parse(Playlist.Parse, "data", null),
                cb_result);
        }

        /// <summary>
        /// One logger shared by every Proxy instance, used for the warnings in HTTP_Async,
        /// HandleJsonResponse and GetAll. CheckKKBoxStatus writes through Base.Log instead.
        /// </summary>
        private readonly static Zalsabex.Logging.Logger Log = new Zalsabex.Logging.Logger("kkbox", "kkboxdebug", Zalsabex.BitsManagement.Bits.Gate(new[] { "zalsabex.broker.kkbox.kkbox_debug" }), null, null, false);
    }
}
