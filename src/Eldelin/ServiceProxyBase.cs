/*
 * Base for HTTP JSON service clients. Derived classes call GET or POST with an endpoint and a flat
 * array of alternating parameter names and values, and receive a Result through a callback. The
 * raw GET and POST build the URL or form body with _MakeQueryString and send it through EasyHttp.
 * HandleEasyHttpResponse then maps the HTTP status to a Base.Status, or parses a 200 body into a
 * JDictionary. The wrapper overloads inspect the body's "status" field, turning "Success" into a
 * parsed value or plain success and anything else into a failed Result. Non-success statuses also
 * go to the overridable OnErrorStatus hook, together with any "token" parameter that was sent.
 */
using Base;
using Zalsabex.JSONExtensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Threading.Tasks;

namespace Eldelin
{
    public class ServiceProxyBase
    {
        // This is a name guard: only params whose NAME matches the
        // allowlist below may be logged verbatim. Any param not in the
        // allowlist is logged as <<<REDACTED>>> unconditionally, so new
        // credentials-looking params added by a future service won't leak
        // into logs just because the author didn't remember to extend the
        // hardcoded checks in _MakeQueryString.
        private static readonly HashSet<string> _log_safe_params = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "machine", "machineid", "profile", "license", "bump",
            "type", "branding", "source", "joinmailinglist", "sendemail"
        };

        /// <summary>
        /// All trailing slashes are stripped from baseurl, because request URLs join it to the
        /// endpoint with a single '/'.
        /// </summary>
        public ServiceProxyBase(string servicename, string baseurl, string useragent)
        {
            _servicename = servicename;
            _baseurl = baseurl.TrimEnd('/');
            _useragent = useragent;
        }

        #region protected members

        /// <summary>
        /// Returns a fresh empty array on every access.
        /// </summary>
        protected object[] EmptyParams { get { return new object[0]; } }

        /// <summary>
        /// Returns the argument array itself, so callers can write Params("name", value, ...) to
        /// build the alternating name/value list that requests expect.
        /// </summary>
        protected object[] Params(params object[] ps)
        {
            return ps;
        }

        /// <summary>
        /// Typed GET. Transport and HTTP failures are converted to Result&lt;T&gt; unchanged. A
        /// body whose "status" is "Success" goes to result_parser, and any other status becomes a
        /// failed Result&lt;T&gt; carrying that status. Any exception while reading the status or
        /// parsing becomes InvalidRemoteData with the exception text. cb_result is called once in
        /// every branch.
        /// </summary>
        protected void GET<T>(string endpoint, object[] ps, Func<Base.JDictionary, T> result_parser, ResultCallback<T> cb_result)
        {
            GET(endpoint, ps, (result) =>
            {
                if (result.IsSuccess == false)
                {
                    cb_result(new Result<T>(result));
                }
                else
                {
                    Result<T> converted;
                    try
                    {
                        var status = result.Value.GetString("status");
                        if (status == "Success")
                        {
                            converted = result_parser(result.Value);
                        }
                        else
                        {
                            OnErrorStatus((Base.Status)status, SentToken(ps));
                            converted = new Result<T>((Base.Status)status);
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.WriteWarning("[{0}] INVALID REMOTE DATA: {1}", _servicename, e);
                        converted = new Result<T>(Base.Status.InvalidRemoteData, e.ToString());
                    }
                    cb_result(converted);
                }
            });
        }
        
        /// <summary>
        /// Same conversion as the typed GET, applied to a POST whose parameters travel in a form
        /// body.
        /// </summary>
        protected void POST<T>(string endpoint, object[] ps, Func<Base.JDictionary, T> result_parser, ResultCallback<T> cb_result)
        {
            POST(endpoint, ps, (result) =>
            {
                if (result.IsSuccess == false)
                {
                    cb_result(new Result<T>(result));
                }
                else
                {
                    Result<T> converted;
                    try
                    {
                        var status = result.Value.GetString("status");
                        if (status == "Success")
                        {
                            converted = result_parser(result.Value);
                        }
                        else
                        {
                            OnErrorStatus((Base.Status)status, SentToken(ps));
                            converted = new Result<T>((Base.Status)status);
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.WriteWarning("[{0}] INVALID REMOTE DATA: {1}", _servicename, e);
                        converted = new Result<T>(Base.Status.InvalidRemoteData, e.ToString());
                    }
                    cb_result(converted);
                }
            });
        }

        /// <summary>
        /// Untyped GET for calls whose only answer is a status. The Result carries whatever status
        /// the body names, and non-success statuses also go to OnErrorStatus. Unlike the typed
        /// form, a parse failure here is not logged.
        /// </summary>
        protected void GET(string endpoint, object[] ps, ResultCallback cb_result)
        {
            GET(endpoint, ps, (result) => {
                if (result.IsSuccess == false)
                {
                    cb_result(new Result(result));
                }
                else
                {
                    Result converted;
                    try
                    {
                        var status = result.Value.GetString("status");
                        converted = new Result((Base.Status)status);

                        if (status != Base.Status.Success)
                            OnErrorStatus((Base.Status)status, SentToken(ps));
                    }
                    catch (Exception e)
                    {
                        converted = new Result(Base.Status.InvalidRemoteData, e.ToString());
                    }
                    cb_result(converted);
                }
            });
        }

        /// <summary>
        /// POST counterpart of the untyped GET, with the same status handling.
        /// </summary>
        protected void POST(string endpoint, object[] ps, ResultCallback cb_result)
        {
            POST(endpoint, ps, (result) => {
                if (result.IsSuccess == false)
                {
                    cb_result(new Result(result));
                }
                else
                {
                    Result converted;
                    try
                    {
                        var status = result.Value.GetString("status");
                        converted = new Result((Base.Status)status);

                        if (status != Base.Status.Success)
                            OnErrorStatus((Base.Status)status, SentToken(ps));
                    }
                    catch (Exception e)
                    {
                        converted = new Result(Base.Status.InvalidRemoteData, e.ToString());
                    }
                    cb_result(converted);
                }
            });
        }

        // Called once per HTTP response whose body carried a non-Success
        // top-level "status" field. The default no-op is the right shape
        // for most services -- only services whose remote API actually
        // distinguishes "soft failure" from "hard failure" need to
        // override this.
        //
        // sentToken is the "token" value pulled from the request params so
        // an override can match the specific operation that just failed.
        // It is null when the request carried no token.
        protected virtual void OnErrorStatus(Base.Status status, string sentToken) { }

        // Scans a params array of name/value pairs for a name literally "token"
        // and returns its string value, or null if there is none.
        internal static string SentToken(object[] ps)
        {
            // Example: ["user", "bob", "token", "abc"] returns "abc". A trailing unpaired element
            // is never read, because the loop needs i + 1 inside the array, and a non-string token
            // value yields null.
            if (ps == null)
                return null;
            for (int i = 0; i + 1 < ps.Length; i += 2)
            {
                if (ps[i] as string == "token")
                    return ps[i + 1] as string;
            }
            return null;
        }

        #endregion

        #region private members

        string _baseurl;
        string _servicename;
        string _useragent;

        /// <summary>
        /// Maps one EasyHttp response to a Result&lt;JDictionary&gt;. Only 200 bodies are read and
        /// parsed. 404 becomes NotFound, 401 and 403 become Unauthorized, 999 becomes NetworkError
        /// and 998 NetworkTimeout (both logged with the sanitized URL), and any other code becomes
        /// UnexpectedError.
        /// </summary>
        async Task HandleEasyHttpResponse(string url, IHttpResult hres, object[] ps, ResultCallback<Base.JDictionary> cb_result)
        {
            if (hres.StatusCode == 200)
            {
                ByteBuffer buf;
                try
                {
                    // A failure while reading the body is reported as NetworkError rather than as
                    // bad data.
                    buf = await hres.GetByteBufferAsync();
                }
                catch
                {
                    cb_result(Base.Status.NetworkError);
                    return;
                }

                Result<Base.JDictionary> result;
                try
                {
                    // _ParseJSON already turns its own errors into an InvalidRemoteData result, so
                    // this catch only handles anything thrown outside it.
                    result = _ParseJSON(buf);
                }
                catch (Exception e)
                {
                    cb_result(new Result<Base.JDictionary>(Base.Status.InvalidRemoteData, e.Message));
                    return;
                }

                if (result.IsSuccess)
                {
                    // Check for non-error error status, like "Timeout"
                    var status = result.Value.GetOptString("status");
                    // A missing status counts as success here; only an explicit value other than
                    // "Success" reaches the hook.
                    if (status != null && status != "Success")
                        OnErrorStatus((Base.Status)status, SentToken(ps));
                }

                cb_result(result);
            }
            else if (hres.StatusCode == 404)
                cb_result(Status.NotFound);
            else if (hres.StatusCode == 401 || hres.StatusCode == 403)
                cb_result(Status.Unauthorized);
            else if (hres.StatusCode == 999)
            {
                Log.WriteWarning("[{0}] network error on {1} (999)", _servicename, EasyHttp.SanitizeUrl(url));
                cb_result(Status.NetworkError);
            }
            else if (hres.StatusCode == 998)
            {
                Log.WriteWarning("[{0}] timeout on {1} (998)", _servicename, EasyHttp.SanitizeUrl(url));
                cb_result(Status.NetworkTimeout);
            }
            else
            {
                Log.WriteWarning("[{0}] Error in web request {1} ({2})", _servicename, EasyHttp.SanitizeUrl(url), hres.StatusCode);
                cb_result(Status.UnexpectedError);
            }
        }

        /// <summary>
        /// Appends the query string only when there are parameters, so an empty list gives base +
        /// "/" + endpoint with no '?'. The response is disposed after HandleEasyHttpResponse has
        /// finished with it, and the result is delivered only through cb_result.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        protected async void GET(string endpoint, object[] ps, ResultCallback<Base.JDictionary> cb_result)
        {
            var querystring = _MakeQueryString(ps);
            string url = _baseurl + "/" + endpoint + (querystring == "" ? "" : "?") + querystring;

            Log.WriteTrace("[{0}] GET {1}", _servicename, EasyHttp.SanitizeUrl(url));

            var prms = new EasyHttp.Params
            {
                Url = url,
                UserAgent = _useragent,
            };

            using (var hres = await EasyHttp.GetAsync(prms))
            {
                await HandleEasyHttpResponse(url, hres, ps, cb_result);
            }
        }

        /// <summary>
        /// Sends the same encoded parameters as a form-urlencoded body, so the URL carries no query
        /// string.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        protected async void POST(string endpoint, object[] ps, ResultCallback<Base.JDictionary> cb_result)
        {
            string url = _baseurl + "/" + endpoint;
            string querystring = _MakeQueryString(ps);

            Log.WriteTrace("[{0}] POST {1}", _servicename, EasyHttp.SanitizeUrl(url));

            // Skip the ~3x the cost of building with useful values since it was for debugging only
            if (Log.IsTraceEnabled)
            {
                // The log copy is built separately with forlog set, which masks passwords,
                // token-like names and any name outside _log_safe_params; it is built only when
                // trace logging is enabled.
                Log.WriteTrace("[{0}] BODY {1}", _servicename, _MakeQueryString(ps, true));
            }

            var prms = new EasyHttp.Params
            {
                Url = url,
                UserAgent = _useragent,
                Content = EasyHttp.ContentFromString(querystring, "application/x-www-form-urlencoded"),
            };

            using (var hres = await EasyHttp.PostAsync(prms))
            {
                await HandleEasyHttpResponse(url, hres, ps, cb_result);
            }
        }

        /// <summary>
        /// Decodes bs.Data[0..bs.Length) as UTF-8 JSON. A top-level value that is not an object
        /// fails the JDictionary cast and, like malformed JSON, becomes an InvalidRemoteData
        /// result.
        /// </summary>
        Result<Base.JDictionary> _ParseJSON(ByteBuffer bs)
        {
            try
            {
                return new Result<Base.JDictionary>((Base.JDictionary)Base.JSON.JsonDecode(Encoding.UTF8.GetString(bs.Data, 0, bs.Length)));
            }
            catch (Exception e)
            {
                Debug.WriteWarning("[{0}] ERROR PARSING JSON: {1}", _servicename, e);
                return new Result<Base.JDictionary>(Status.InvalidRemoteData, e.ToString());
            }
        }

        /// <summary>
        /// Builds name=value pairs joined by '&amp;', URL-encoding both sides. Null values are
        /// skipped. A non-string enumerable value repeats the name with "[]" once per element; for
        /// example, ("ids", [1, 2]) gives ids[]=1&amp;ids[]=2 before encoding.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        protected string _MakeQueryString(object[] ps, bool forlog = false)
        {
            // An empty list gives "", which GET relies on to leave off the '?'.
            if (ps.Length == 0)
                return "";

            if ((ps.Length % 2) == 1)
                throw new ArgumentException("parameter list must have even length");

            var first = true;

            var sb = new StringBuilder();
            Action<string, object> appendit = (name, value) =>
            {
                if (first)
                    first = false;
                else
                    sb.Append('&');

                sb.Append(Zalsabex.UrlEncoding.Encode(name));
                sb.Append('=');

                // In log mode the checks run in order: a name equal to password, then any name
                // ending in token, then any name outside _log_safe_params. Array names carry the
                // "[]" suffix, so they never match the allowlist and are always masked in logs.
                if (name.Equals("password", StringComparison.OrdinalIgnoreCase) && forlog)
                {
                    sb.Append("<<<PASSWORD>>>");
                }
                else if (name.EndsWith("token", StringComparison.OrdinalIgnoreCase) && forlog)
                {
                    sb.Append("<<<TOKEN>>>");
                }
                else if (forlog && !_log_safe_params.Contains(name))
                {
                    sb.Append("<<<REDACTED>>>");
                }
                else
                {
                    sb.Append(Zalsabex.UrlEncoding.Encode(value.ToString()));
                }
            };

            for (var i = 0; i < ps.Length; i += 2)
            {
                var name = ps[i] as string;
                var value = ps[i + 1];

                if (name == null)
                    throw new ArgumentException("parameter name must be a non-null string");

                // Skip fields with null values.
                if (value == null)
                    continue;

                // Strings are enumerable too, so they are excluded here and kept as single values.
                if (!(value is string) && value is IEnumerable)
                {
                    var name2 = name + "[]";

                    var subenum = (IEnumerable)value;
                    foreach (var e2 in subenum)
                    {
                        appendit(name2, e2);
                    }
                }
                else
                {
                    appendit(name, value);
                }
            }

            return sb.ToString();
        }

        #endregion
    }

    /// <summary>
    /// Immutable pair of strings whose fields are set only by the constructor.
    /// </summary>
    struct StatsStringPair
    {
        public readonly string First;
        public readonly string Second;

        public StatsStringPair(string first, string second)
        {
            First = first;
            Second = second;
        }
    }
}
