/*
 * Wraps the Tidal web API in callback-style methods. Each public call builds an endpoint or full
 * URL with QueryParams or a Body and goes through the GET, POST or DELETE helpers. Those helpers
 * add the login's countryCode and pass a Request to HTTP, which sets token and ETag headers, sends
 * it through EasyHttp, answers 304 replies from the IHttpCache and maps status codes to Status
 * values. HandleJsonResponse decodes successful replies, and CheckTidalStatus decodes failures;
 * CheckTidalStatus can refresh the access token through RefreshHelper and resend the request once.
 * Paging helpers either split large limits into 50-item requests or walk whole lists page by page.
 * LoginResult and AccessToken are shared state read on each request, and the user and hi-res feeds
 * are kept in memory, with concurrent user feed requests merged under a lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using Zalsabex.JSONExtensions;
using System.Net.Http;

using Base;

namespace Zalsabex.Tidal
{
	// thread safety: this class should be usable from any thread.
	public class Proxy
	{
		public static readonly int MaxPageLimit = 10000; // tidal is unwilling to give anything in offline playlists beyond 10,000
		/// <summary>
		/// Passed as EasyHttp's MinConnectionLimit each time HTTP sends, so a change affects only
		/// requests started afterwards.
		/// </summary>
		public Int32 HttpGetConnectionLimit=20;

		/// <summary>
		/// Bearer token taken from an oAuthAccessToken query parameter by GET or DELETE. HTTP uses
		/// it only when AccessToken is null, and GET, POST and DELETE each reset it first so a
		/// value from an earlier call is not reused.
		/// </summary>
		string _accessTokenFromParams;

		static bool _trace = true;
		/// <summary>
		/// Trace logging stays on; debug output is enabled only when a tidaldebug command-line
		/// option is present.
		/// </summary>
		static bool _debugtrace = Zalsabex.CommandLine.Get("tidaldebug") != null;
		private void WriteTrace(string s) { if (_trace) { Log.WriteTrace("[tidal/http] " + s); } }
		/// <summary>
		/// The params overloads go through String.Format, so literal braces in s must be doubled.
		/// </summary>
		private void WriteTrace(string s, params object[] args) { if (_trace) { Log.WriteTrace("[tidal/http] " + String.Format(s, args)); } }
		private void WriteDebug(string s) { if (_debugtrace) { Log.WriteDebug("[tidal/http] " + s); } }
		private void WriteDebug(string s, params object[] args) { if (_debugtrace) { Log.WriteDebug("[tidal/http] " + String.Format(s, args)); } }

		private void WriteWarning(string s) { Log.WriteWarning("[tidal/http] " + s); }
		private void WriteWarning(string s, params object[] args) { Log.WriteWarning("[tidal/http] " + String.Format(s, args)); }

		/// <summary>
		/// Request payload paired with its MIME type; HTTP turns it into EasyHttp content.
		/// </summary>
		class Body
		{
			public string Content;
			public string ContentType;
		}

		Body JsonBody(object json)
		{
			// Serializes json with JSON.JsonEncode and labels it as UTF-8 JSON; used for the
			// offline play report.
			return new Body { Content = JSON.JsonEncode(json, false, false), ContentType = "application/json;charset=UTF-8" };
		}

		Body ParamsBody(params object[] ps)
		{
			// Builds a form-encoded body from alternating key and value arguments through
			// ParamsToString.
			return new Body { Content = ParamsToString(ps), ContentType = "application/x-www-form-urlencoded" };
		}

		/// <summary>
		/// Holds query arguments given as alternating key/value pairs. GET_PartialList rewrites
		/// offset and limit in place while paging, so an instance should serve only one call.
		/// </summary>
		class QueryParams
		{
			public Dictionary<string, object> Values { get; private set; }

			public QueryParams(object[] ps)
			{
				Values = new Dictionary<string, object>();
				// A trailing key without a value is rejected rather than silently dropped.
				if (ps.Length % 2 != 0) throw new ArgumentException("odd number of param pairs");
				for (int i = 0; i < ps.Length; i += 2)
				{
					var key = (string)ps[i];
					if (key == null) throw new ArgumentException("null key");
					var val = ps[i + 1];
					// Null values are skipped, so an unset optional argument such as offset never
					// appears in the query. A repeated key keeps its last value.
					if (val != null) Values[key] = val;
				}
			}

			/// <summary>
			/// Joins entries as key=value with &amp; between them, URL-encoding only the value;
			/// keys go in as written. The parameter order is the dictionary's enumeration order.
			/// </summary>
			public override string ToString()
			{
				var ret = new StringBuilder();
				bool first = true;
				foreach (var kvp in Values)
				{
					var key = kvp.Key;
					var val = kvp.Value;
					if (val != null)
					{
						if (first)
						{
							first = false;
						}
						else
						{
							ret.Append('&');
						}
						ret.Append(key);
						ret.Append('=');
						ret.Append(UrlEncoding.Encode(val.ToString()));
					}
				}
				return ret.ToString();
			}

			internal int? Limit
			{
				get
				{
					object limit;
					// The unboxing cast works only when an int was stored; any other boxed type
					// throws InvalidCastException. A missing key gives null.
					return Values.TryGetValue("limit", out limit) ? (int?)limit : (int?)null;
				}
			}

			internal int? Offset
			{
				get
				{
					object offset;
					return Values.TryGetValue("offset", out offset) ? (int?)offset : (int?)null;
				}
			}

			/// <summary>
			/// Only warns; the request is still sent with the larger limit unchanged.
			/// </summary>
			public void CheckRange(string endpoint)
			{
				if(Limit.HasValue && Limit.Value > 50)
				{
					Log.WriteWarning("[tidal/http] limit ({1}) > 50 for {0}. This will return a short list after Jun 1 2017.", endpoint, Limit.Value);
				}
			}
		}

		/// <summary>
		/// Trimmed from the end of composed URLs, so an unused '?' or a trailing '&amp;' separator
		/// never reaches the server.
		/// </summary>
		static readonly char[] _urltrimchars = new[] { '?', '&' };

		/// <summary>
		/// Everything HTTP needs to send or resend a request. Headers are rebuilt from the current
		/// Proxy state on each send, so a resend after a token refresh picks up the new token.
		/// </summary>
		class Request
		{
			public string Url;
			public string Method;
			public Body Body;
			/// <summary>
			/// ETag the caller already holds. When set, it is sent instead of any cached tag, and a
			/// 304 reply is passed back without substituting a cached body.
			/// </summary>
			public string ClientETag;
			public Request(string method, string url, Body body = null, string client_etag = null)
			{
				this.Url = url;
				this.Method = method;
				this.Body = body;
				this.ClientETag = client_etag;
			}
		}

		/// <summary>
		/// Decoded reply from HTTP. ETag is the server's new tag or, when the reply has none, the
		/// tag that was sent from the cache.
		/// </summary>
		class Response
		{
			public string ContentType;
			public string Content;
			public string ETag;
		}

		QueryParams Params(params object[] ps)
		{
			return new QueryParams(ps);
		}

		string ParamsToString(params object[] ps)
		{
			// Same validation as QueryParams, but this works straight from the array in argument
			// order, so repeated keys are all written.
			if (ps.Length % 2 != 0) throw new ArgumentException("odd number of param pairs");
			var ret = new StringBuilder();
			var first = true;
			for (int i = 0; i < ps.Length; i += 2)
			{
				if (first)
				{
					first = false;
				}
				else
				{
					ret.Append('&');
				}
				string key;
				key = (string)ps[i];
				if (key == null) throw new ArgumentException("null key");
				var val = ps[i + 1];
				if (val != null)
				{
					ret.Append(key);
					ret.Append('=');
					ret.Append(UrlEncoding.Encode(val.ToString()));
				}
			}
			return ret.ToString();
		}

		// remember to trim the final delimiters, if any

		string CommonQueryParameters
		{
			get
			{
				// Empty when no LoginResult is held; otherwise it is countryCode with the encoded
				// country. Callers append '&' after a non-empty value and trim the URL later.
				var ret = "";
				if (this.LoginResult != null)
				{
					ret += "countryCode=" + UrlEncoding.Encode(this.LoginResult.CountryCode);
				}
				return ret;
			}
		}

		private void GET(string endpoint, QueryParams parameters, ResultCallback cb_result)
		{
			// The untyped overloads pass the decoded JSON through unchanged and adapt the typed
			// callback to a plain ResultCallback, for calls whose reply body the caller does not
			// read.
			this.GET<object>(endpoint, parameters, x => x, result => cb_result(result));
		}

		private void POST(string endpoint, Body body, ResultCallback cb_result)
		{
			this.POST<object>(endpoint, body, null, x => x, result => cb_result(result));
		}
		private void POST(string endpoint, Body body, string etag, ResultCallback cb_result)
		{
			this.POST<object>(endpoint, body, etag, x => x, result => cb_result(result));
		}

		private void DELETE(string endpoint, QueryParams parameters, ResultCallback cb_result)
		{
			this.DELETE<object>(endpoint, parameters, null, x => x, result => cb_result(result));
		}

		private void DELETE(string endpoint, QueryParams parameters, string client_etag, ResultCallback cb_result)
		{
			this.DELETE<object>(endpoint, parameters, client_etag, x => x, result => cb_result(result));
		}

		private void GET<T>(string endpoint, QueryParams parameters, Func<object, T> parse_json, ResultCallback<T> cb_result)
		{
			// The convenience overloads fill in no client ETag and is_for_token_refresh = false
			// before reaching the full GET.
			this.GET(endpoint, parameters, null, false, parse_json, cb_result);
		}

		private void GET<T>(string endpoint, QueryParams parameters, bool is_for_token_refresh, Func<object, T> parse_json, ResultCallback<T> cb_result)
		{
			this.GET(endpoint, parameters, null, is_for_token_refresh, parse_json, cb_result);
		}

		private void GET_PartialList<T>(string endpoint, QueryParams parameters, Func<object, PartialList<T>> parse_json, ResultCallback<PartialList<T>> cb_result)
		{
			// Same as the full GET_PartialList, without a client ETag.
			this.GET_PartialList<T>(endpoint, parameters, null, parse_json, cb_result);
		}

		private async void HTTP(Request request, ResultCallback<Response> cb_result)
		{
			// Sends one request and reports its Result<Response> through cb_result. It maps the
			// method string to an HttpMethod, adds the Tidal token, bearer and If-None-Match
			// headers, awaits EasyHttp, and turns the status code into a Response or a Status.
			// Because the method is async void, control returns to the caller at the first await,
			// and the callback may run on another thread.
			WriteDebug("beginning request {0} {1}", request.Method, LogRedaction.UrlForLog(request.Url));

			var host_params = new EasyHttp.Params
			{
				Url = request.Url,
				UserAgent = this._useragent.External,
				MinConnectionLimit = HttpGetConnectionLimit
			};

			System.Net.Http.HttpMethod method;
			// Only GET, POST and DELETE are accepted; any other string throws before headers are
			// built.
			switch (request.Method)
			{
				case "GET":
					method = System.Net.Http.HttpMethod.Get;
					break;
				case "POST":
					method = System.Net.Http.HttpMethod.Post;
					break;
				case "DELETE":
					method = System.Net.Http.HttpMethod.Delete;
					break;
				default:
					throw new ArgumentException("tidal: unexpected http method '" + request.Method + "'");
			}

			host_params.Headers = new Dictionary<string, string>();
			// Only URLs containing /v2/, such as the home feed and module pages, carry the client
			// version header.
			if (request.Url.Contains("/v2/")) host_params.Headers.Add("X-Tidal-Client-Version", TidalClientVersion);
			// X-Tidal-Token is URL-encoded and sent with each request.
			host_params.Headers.Add("X-Tidal-Token", UrlEncoding.Encode(this.Token));
			// A logged-in AccessToken takes precedence over one passed as a query parameter. With
			// neither, no Authorization header is sent.
			if (this.AccessToken != null) host_params.Headers.Add("Authorization", "Bearer " + this.AccessToken);
			else if (this._accessTokenFromParams != null) host_params.Headers.Add("Authorization", "Bearer " + this._accessTokenFromParams);

			// Filled by the cache lookup below and reused in the 304 and ETag handling.
			string cachedtag = null;
			ByteBuffer cachedbody = null;

			// A caller's ETag takes precedence, and the cache is not consulted in that case, so
			// cachedbody stays null on that path. The 304 branch relies on this split.
			if (request.ClientETag != null)
			{
				host_params.Headers.Add("If-None-Match", request.ClientETag);
			}
			else if (_cache.TryGetCachedRequest(request.Url, out cachedtag, out cachedbody))
			{
				host_params.Headers.Add("If-None-Match", cachedtag);
			}

			// The wrapper logs the outcome and marks delivery. This stops the catch blocks from
			// sending a second result when an exception is thrown inside or after the caller's
			// callback.
			bool delivered = false;
			var old_cb_result = cb_result;
			cb_result = r =>
			{
				delivered = true;
				if (r.IsSuccess)
				{
					WriteTrace("{0} {1} => {2}", request.Method, LogRedaction.UrlForLog(request.Url), r.Status);
				}
				else
				{
					WriteWarning("{0} {1} => {2} {3}", request.Method, LogRedaction.UrlForLog(request.Url), r.Status, r.ErrorText);
				}
				old_cb_result(r);
			};

			if (request.Body != null)
			{
				// A null body content is sent as an empty string with the stated content type.
				host_params.Content = EasyHttp.ContentFromString(request.Body.Content ?? "", request.Body.ContentType);
			}

			try
			{
				// The result is disposed only after every branch, including the callbacks, has
				// run.
				using (var result = await EasyHttp.QueryAsync(method, host_params))
				{
					var response = new Response();
					var body = await result.GetByteBufferAsync();
					// The body is decoded as UTF-8 whatever the status, so error replies carry
					// their text into the Status results as ErrorText.
					response.Content = Encoding.UTF8.GetString(body);

					if (result.StatusCode >= 200 && result.StatusCode < 300)
					{
						response.ContentType = result.Headers["Content-Type"];
						WriteDebug("{0} {1} => {2} chars", request.Method, LogRedaction.UrlForLog(request.Url), response.Content.Length);

						// update our cache if we have it.
						string new_etag = result.Headers["ETag"];
						// A blank or missing ETag header leaves in place any tag found by the
						// cache lookup.
						if (!String.IsNullOrWhiteSpace(new_etag))
						{
							// Only GET and POST replies are cached, keyed by URL alone. A DELETE
							// still reports its new tag but stores nothing.
							if ((request.Method == "GET") || (request.Method == "POST"))
							{
								WriteDebug("caching etag " + new_etag);
								_cache.PutCachedRequest(request.Url, new_etag, null, body);
							}
							cachedtag = new_etag;
						}

						// Example: a GET sent with cached tag A that gets 200 with ETag B reports
						// B and caches B; with no ETag header it reports A.
						response.ETag = cachedtag;
						cb_result(response);
					}
					else if (result.StatusCode == 304)
					{
						// cached body. client should have this already.
						if (request.ClientETag != null)
						{
							// The Response carries the body as read from the 304 and no ETag,
							// because the caller keeps its own copy.
							WriteDebug("(cached by client)");
							cb_result(response);
						}
						else
						{
							// Reached only when the cache lookup succeeded, since If-None-Match
							// came from it. The stored bytes replace the 304 body and are labeled
							// as UTF-8 JSON.
							var cachedbodystr = Encoding.UTF8.GetString(cachedbody);

							WriteDebug("(cached) {0} chars", cachedbodystr.Length);
							response.ContentType = "application/json;charset=UTF-8";
							response.Content = cachedbodystr;
							response.ETag = cachedtag;
							cb_result(response);
						}
					}
					else if (result.StatusCode == 204)
					{
						// empty body, OK.
						response.Content = "";
						// 204 counts as a success with empty content.
						cb_result(response);
					}
					else if (result.StatusCode == 404)
					{
						// 404 passes no reply text. 400 and 401 below pass the reply text so that
						// CheckTidalStatus can read a subStatus from it.
						cb_result(Status.NotFound);
					}
					else if (result.StatusCode == 400)
					{
						cb_result(new Result<Response>(Status.InvalidRequest, response.Content));
					}
					else if (result.StatusCode == 401)
					{
						cb_result(new Result<Response>(Status.Unauthorized, response.Content));
					}
					else if (result.StatusCode == 998)
					{
						cb_result(Status.NetworkTimeout);
					}
					else if (result.StatusCode == 429)
					{
						// Retry-After is only logged. The caller sees the same UnexpectedError as
						// for any other unlisted status, and nothing here waits or retries.
						string retryAfter = result.Headers["Retry-After"];
						WriteWarning("{0} {1} => 429 rate limited (Retry-After: {2}); retry behavior unchanged", request.Method, LogRedaction.UrlForLog(request.Url), retryAfter ?? "n/a");
						cb_result(new Result<Response>(Status.UnexpectedError, response.Content));
					}
					else
					{
						// Every other status, including 5xx and 3xx codes other than 304, becomes
						// UnexpectedError with the body as its text.
						cb_result(new Result<Response>(Status.UnexpectedError, response.Content));
					}
				}
			}
			catch(OperationCanceledException)
			{
				// A cancellation raised by EasyHttp is reported as a timeout.
				if (!delivered) cb_result(Status.NetworkTimeout);
			}
			catch (IOException e)
			{
				Log.WriteWarning("Error in web request {0}: NetworkError ({1})", LogRedaction.UrlForLog(request.Url), e.Message);
				// I/O failures are logged with a redacted URL and reported as NetworkError.
				if (!delivered) cb_result(Status.NetworkError);
			}
			catch (Exception e)
			{
				Log.WriteWarning("Error in web request {0}: UnexpectedError ({1}\n{2})", LogRedaction.UrlForLog(request.Url), e.Message, e.StackTrace);
				// The stack trace is logged, but the caller sees only UnexpectedError.
				if (!delivered) cb_result(Status.UnexpectedError);
			}
		}

		// https://github.com/TIDAL-Developer/tidal-api-reference#Error-Codes for explanations

		void HandleJsonResponse<T>(string url, string etag, Func<object, T> parse_json, string responsebody, ResultCallback<T> cb_result)
		{
			// Decodes a successful reply and hands the parsed value to cb_result. A subStatus
			// field inside a 2xx body is treated as an error and mapped through TidalStatus.
			// Decode and parse exceptions both become InvalidRemoteData; parse failures also log
			// the whole body.
			object json;
			try { json = JSON.JsonDecode(responsebody); }
			catch (Exception ex)
			{
				WriteWarning("{0} failed (json): {1}", LogRedaction.UrlForLog(url), ex);
				cb_result(Status.InvalidRemoteData);
				return;
			}

			if (json.GetOptInt("subStatus") != null)
			{
				var ret_status = TidalStatus.ToStatus(json.GetOptInt("subStatus").Value);

				// NotLoggedIn raises GotNotLoggedIn before the caller receives the status.
				if (ret_status == Status.NotLoggedIn)
					OnNotLoggedIn();

				cb_result(ret_status);
				return;
			}

			T parsed;
			try {
				// The ETag is written into the decoded dictionary under "ETag", so parsers and
				// GetAll can read it back from a page's OriginalJson.
				if (etag != null && json is JDictionary)
				{
					((JDictionary)json)["ETag"] = etag;
				}

				// When the body decodes to null, a tag is present and a string result is
				// requested, the tag itself is the result. This is how the playlist edit methods
				// return the ETag needed for their next edit.
				if (etag != null && typeof(T) == typeof(string) && json == null)
				{
					parsed = (T)(Object)etag;
				}
				else
				{
					parsed = parse_json(json);
				}
			}
			catch (Exception ex)
			{
				WriteWarning("{0} failed (deserialize): {1}, response body: {2}", LogRedaction.UrlForLog(url), ex, responsebody);
				cb_result(Status.InvalidRemoteData);
				return;
			}
			cb_result(parsed);
		}

		private void GET_PartialList<T>(string endpoint, QueryParams parameters, string client_etag, Func<object, PartialList<T>> parse_json, ResultCallback<PartialList<T>> cb_result)
		{
			// A limit above 50 is served as a chain of requests of at most 50 items, each started
			// from the previous one's callback. Their items are merged into one PartialList, whose
			// Offset is the original offset and whose TotalCount is the last total reported. The
			// split path sends no client ETag and rewrites offset and limit inside parameters.
			// Smaller or absent limits go out as one GET carrying the client ETag.
			if (parameters.Limit != null && parameters.Limit > 50)
			{
				// get the complete list in groups of 50 and return a complete list

				int left;
				int offset;
				int askedfor;
				int gotsofar;

				offset = parameters.Offset ?? 0; // original offset
				left = parameters.Limit ?? 50; // how many total
				askedfor = left; // save for later.
				gotsofar = 0; // how many did we get back last time

				PartialList<T> ret = new PartialList<T> { Offset = offset, TotalCount = 0, Items = new List<T>() };

				Action spin = null;
				// Example with offset 0 and limit 120: requests ask for 0/50, 50/50 and 100/20,
				// and the third page brings the count to 120, which reaches askedfor. If the
				// server reports a total of 70, the second page brings the count to 70, which
				// reaches the total, and paging stops there.
				spin = delegate
				{
					// left reaches 0 without completion only when pages came back short but not
					// empty; what was gathered is then delivered as it is.
					if (left > 0)
					{
						int req_limit = Math.Min(50, left);
						parameters.Values["offset"] = offset;
						parameters.Values["limit"] = req_limit;
						this.GET(endpoint, parameters, null, parse_json, result =>
						{
							if (result.IsSuccess)
							{
								foreach (var r in result.Value.Items) ret.Items.Add(r);
								ret.TotalCount = result.Value.TotalCount;

								// complete if we have all in the parent tidal list.
								// complete if we have all that we asked for
								// complete if tidal gave us less than we asked for. this ensures we don't loop forever
								if (((ret.Items.Count >= result.Value.TotalCount) ||
									(ret.Items.Count >= askedfor) ||
									(ret.Items.Count == gotsofar)))
								{
									cb_result(ret);
								}
								else
								{
									// The next offset is the page's reported offset plus the
									// requested size, not the number of items received.
									offset = result.Value.Offset + req_limit;
									left -= req_limit;
									// Remembered so that a later page adding no items ends the
									// loop.
									gotsofar = ret.Items.Count;
									spin(); // next!
								}
							}
							else
							{
								// A failed page fails the whole call, and items already gathered
								// are not delivered.
								cb_result(new Result<PartialList<T>>(result));
							}
						});
					}
					else
					{
						cb_result(ret);
					}
				};
				spin();
			}
			else
			{
				this.GET(endpoint, parameters, client_etag, parse_json, cb_result);
			}
		}

		private void GET<T>(string endpoint, QueryParams parameters, string client_etag, Func<object, T> parse_json, ResultCallback<T> cb_result)
		{
			this.GET(endpoint, parameters, client_etag, false, parse_json, cb_result);
		}

		private void GET<T>(string endpoint, QueryParams parameters, string client_etag, bool is_for_token_refresh, Func<object, T> parse_json, ResultCallback<T> cb_result)
		{
			// Builds the full URL and sends it. An endpoint starting with http is used as is;
			// otherwise it is appended to BaseUrl. The login countryCode and then the encoded
			// parameters follow, and trailing separators are trimmed. For example, tracks/7 with
			// no login and no parameters becomes BaseUrl plus tracks/7, with the '?' removed.
			parameters.CheckRange(endpoint);

			// XXX ugly. endpoint is overloaded to be a full url.
			this._accessTokenFromParams = null;
			object tok_param;
			// An oAuthAccessToken parameter becomes the bearer token for this request. Because it
			// stays in Values, it is also sent in the query string.
			if (parameters.Values.TryGetValue("oAuthAccessToken", out tok_param))
			{
				this._accessTokenFromParams = (string)tok_param;
			}
			var url = (endpoint.StartsWith("http", StringComparison.Ordinal) ? endpoint : this.BaseUrl + endpoint) + "?";
			if (this.CommonQueryParameters != "") url += this.CommonQueryParameters + "&";
			if (parameters.ToString() != "") url += parameters;

			var req = new Request("GET", url.TrimEnd(_urltrimchars), client_etag: client_etag);
			this.HTTP(req, result =>
			{
				if (result.IsSuccess)
				{
					// The untrimmed url is passed only for log messages.
					HandleJsonResponse<T>(url, result.Value.ETag, parse_json, result.Value.Content, cb_result);
				}
				else
				{
					// Failures go through CheckTidalStatus, which may refresh the token and
					// resend, unless this GET is itself part of a refresh.
					this.CheckTidalStatus(req, result, is_for_token_refresh, parse_json, cb_result);
				}
			});
		}

		private void POST<T>(string endpoint, Body body, Func<object, T> parse_json, ResultCallback<T> cb_result)
		{
			this.POST<T>(endpoint, body, null, parse_json, cb_result);
		}

		private void POST<T>(string endpoint, Body body, string client_etag, Func<object, T> parse_json, ResultCallback<T> cb_result)
		{
			// Unlike GET, the endpoint here is always relative to BaseUrl and only countryCode
			// goes in the query; the payload travels in the body, and a caller's etag is sent as
			// If-None-Match.
			this._accessTokenFromParams = null;

			var url = this.BaseUrl + endpoint + "?";
			if (this.CommonQueryParameters != "") url += this.CommonQueryParameters + "&";

			var req = new Request("POST", url.TrimEnd(_urltrimchars), body, client_etag);
			this.HTTP(req, result =>
			{
				if (result.IsSuccess)
				{
					// A null Response value is reported as plain success without any parsing.
					if (result.Value == null)
					{
						cb_result(Status.Success);
					}
					else
					{
						HandleJsonResponse<T>(url, result.Value.ETag, parse_json, result.Value.Content, cb_result);
					}
				}
				else
				{
					this.CheckTidalStatus(req, result, false, parse_json, cb_result);
				}
			});
		}

		private void DELETE<T>(string endpoint, QueryParams parameters, string client_etag, Func<object, T> parse_json, ResultCallback<T> cb_result)
		{
			// Same URL building and token handling as GET, but the endpoint must be relative to
			// BaseUrl.
			this._accessTokenFromParams = null;
			object tok_param;
			if (parameters.Values.TryGetValue("oAuthAccessToken", out tok_param))
			{
				this._accessTokenFromParams = (string)tok_param;
			}

			var url = this.BaseUrl + endpoint + "?";
			if (this.CommonQueryParameters != "") url += this.CommonQueryParameters + "&";
			if (parameters.ToString() != "") url += parameters;

			var req = new Request("DELETE", url.TrimEnd(_urltrimchars), client_etag: client_etag);
			this.HTTP(req, result =>
			{
				if (result.IsSuccess)
				{
					HandleJsonResponse<T>(url, result.Value.ETag, parse_json, result.Value.Content, cb_result);
				}
				else
				{
					this.CheckTidalStatus<T>(req, result, false, parse_json, cb_result);
				}
			});
		}

		private void CheckTidalStatus<T>(Request req, Result<Response> http_result, bool is_for_token_refresh, Func<object, T> parse_json, ResultCallback<T> cb_result)
		{
			// check if TIDAL status is available
			// the substatus list is well-documented in https://github.com/TIDAL-Developer/tidal-api-reference
			object json;
			try 
			{ 
				json = JSON.JsonDecode(http_result.ErrorText); 
			}

			catch (Exception ex)
			{
				WriteWarning("{0} failed (json): {1}", LogRedaction.UrlForLog(req.Url), ex);
				cb_result(Status.InvalidRemoteData);
				return;
			}

			if (json.GetOptInt("subStatus") != null)
			{
				var ret_status = TidalStatus.ToStatus(json.GetOptInt("subStatus").Value);

				// Calls made during a token refresh skip this step, so a refresh request that
				// itself fails authentication cannot start another refresh.
				if (!is_for_token_refresh)
				{
					if (ret_status == TidalStatus.AccessTokenInvalid || ret_status == TidalStatus.MissingSessionId)
					{
						if (this.RefreshHelper != null)
						{
							// token refresh may be in progress by some other threads. The refresh helper will take care of this.
							this.RefreshHelper.RefreshToken(refresh_res =>
							{
								if (refresh_res.IsSuccess)
								{
									// The token must be stored before resending, because HTTP
									// rebuilds the Authorization header from AccessToken on each
									// send.
									this.AccessToken = refresh_res.Value;

									// redo the request after refreshing
									this.HTTP(req, result =>
									{
										// A failure on the resend is passed on as is, without
										// another CheckTidalStatus, so each call has at most one
										// refresh.
										if (result.IsSuccess)
										{
											HandleJsonResponse(req.Url, result.Value.ETag, parse_json, result.Value.Content, cb_result);
										}
										else
										{
											cb_result(new Result<T>(result));
										}
									});
								}
								else
								{
									// If the refresh fails, the original substatus is reported.
									cb_result(ret_status);
								}
							});
							// no need to proceed cb_result(ret_status) after token refreshing attempt.
							return;
						}
					}
				}

				if (ret_status == Status.NotLoggedIn)
					OnNotLoggedIn();
				
				cb_result(ret_status);
			}
			else
			{
				// No subStatus, so the status HTTP already chose, such as NotFound or
				// Unauthorized, is reported.
				cb_result(http_result.Status);
			}
		}

		public JDictionary GetState()
		{
			// Snapshot of connection and login state. The login fields are null when no
			// LoginResult is held, and the tokens are included as they are.
			var ret = new JDictionary();
			ret.Add("baseUrl", BaseUrl);
			ret.Add("accessToken", AccessToken);
			ret.Add("refreshToken", RefreshToken);
			ret.Add("token", Token);
			ret.Add("userId", LoginResult == null ? null : LoginResult.UserId);
			ret.Add("sessionId", LoginResult == null ? null : LoginResult.SessionId);
			ret.Add("countryCode", LoginResult == null ? null : LoginResult.CountryCode);
			return ret;
		}

		public string UserId // login result user id
		{
			get
			{
				return this.LoginResult == null ? null : this.LoginResult.UserId;
			}
		}

		/// <summary>
		/// Raised when a reply maps to NotLoggedIn, on the thread that handled that reply.
		/// </summary>
		public event Action<Proxy> GotNotLoggedIn;

		private void OnNotLoggedIn()
		{
			// Copying the delegate first keeps a concurrent unsubscribe from clearing it between
			// the check and the call.
			var evt = GotNotLoggedIn;
			if (evt != null) evt(this);
		}

		/// <summary>
		/// Supplies and stores ETag and body pairs keyed by URL for HTTP.
		/// </summary>
		private readonly IHttpCache _cache;
		private readonly UserAgent _useragent;

		/// <summary>
		/// LoginResult supplies the countryCode parameter and UserId, and AccessToken is the bearer
		/// token. Both are public fields read afresh on each request.
		/// </summary>
		public LoginResult LoginResult;
		public string AccessToken;
		public string RefreshToken;

		public Proxy(UserAgent useragent, IHttpCache cache = null) : this(useragent, null, null, cache) { }
		public Proxy(UserAgent useragent, string clientid, string clientversion, IHttpCache cache = null)
		{
			this._useragent = useragent;
			// Without a supplied cache a DummyHttpCache is used, so HTTP never checks _cache for
			// null.
			this._cache = cache ?? new DummyHttpCache();

			this.Token = "YOUR_TIDAL_TOKEN";
			this.BaseUrl = "https://api.tidal.com/v1/";
		}

		public void GetSessionFromToken(string access_token, string refresh_token, bool is_for_token_refresh, ResultCallback<Session> cb_result)
		{
			// Installs both tokens, then asks for the session with an empty id. On success,
			// GetSession rebuilds LoginResult from the reply with that empty SessionId.
			this.AccessToken = access_token;
			this.RefreshToken = refresh_token;

			this.GetSession("", is_for_token_refresh, cb_result);
		}

		public void Login(string username, string password, ResultCallback<LoginResult> cb_result)
		{
			// Form-posts the credentials. On success the LoginResult is kept, so later requests
			// carry its country code.
			this.POST<LoginResult>("login/username", this.ParamsBody("username", username, "password", password), LoginResult.Parse, result =>
			{
				if (result.IsSuccess)
				{
					this.LoginResult = result.Value;
				}
				cb_result(result);
			});
		}

		/// <summary>
		/// ShowUserFeedPlaylists and ShowHiResPlaylists gate the feed fetches; when a flag is
		/// false, its feed getter returns an empty feed without a request.
		/// </summary>
		public bool ShowUserFeedPlaylists;
		public bool ShowHiResPlaylists;
		public bool ShowRecentlyUpdatedPlaylists = true;
		/// <summary>
		/// Sent as the locale parameter on feed and page requests.
		/// </summary>
		public string Locale = "en_US";
		// Tidal's web clients now send a date-based X-Tidal-Client-Version on v2 calls.
		public string TidalClientVersion = "2026.1.13";
		public void LocalLogout()
		{
			// Drops the login only locally; the tokens stay set and no request is made.
			this.LoginResult = null;
		}

		public void LocalLogin(LoginResult cachedLoginResult)
		{
			LoginResult = cachedLoginResult;
		}

		public void Logout(ResultCallback cb_result)
		{
			// The session id is read into the body before LoginResult is cleared. The clearing
			// happens immediately, without waiting for the server's answer.
			POST("logout", ParamsBody(
				"sessionId", LoginResult == null ? null : LoginResult.SessionId
				), cb_result);

			this.LoginResult = null;
		}

		public void ReportOfflinePlays(IList<OfflinePlay> plays, ResultCallback cb_result)
		{
			// Each play is converted with ToJson and the whole list is posted as one JSON array.
			POST("report/offlineplays", JsonBody(new JList(plays.Select(x => x.ToJson()))), cb_result);
		}

		public void GetSession(string sessionid, bool is_for_token_refresh, ResultCallback<Session> cb_result)
		{
			// On success, LoginResult is replaced with the reply's user id and country and the
			// session id that was passed in.
			this.GET("sessions/" + sessionid, this.Params(), is_for_token_refresh, Session.Parse, result =>
			{
				if (result.IsSuccess)
				{
					this.LoginResult = new LoginResult { UserId = result.Value.UserId, SessionId = sessionid, CountryCode = result.Value.CountryCode };
				}
				cb_result(result);
			});
		}

		public void GetStreamUrl(string trackid, SoundQuality quality, ResultCallback<StreamUrl> cb_result)
		{
			this.GET("tracks/" + trackid + "/streamurl", this.Params("soundQuality", TidalUtils.SoundQualityToString(quality)), StreamUrl.Parse, cb_result);
		}

		public void GetPlaybackInfo(string trackid, SoundQuality quality, ResultCallback<PlaybackInfo> cb_result)
		{
			// Requests full streaming playback info at the given quality, converted to Tidal's
			// string form.
			this.GET("tracks/" + trackid + "/playbackinfopostpaywall",
				this.Params("audioquality", TidalUtils.SoundQualityToString(quality), "assetpresentation", "FULL", "playbackmode", "STREAM"), PlaybackInfo.Parse, cb_result);
		}

		public void GetPlaylist(string playlistid, ResultCallback<Playlist> cb_result)
		{
			this.GET("playlists/" + playlistid, this.Params(), Playlist.Parse, cb_result);
		}

		public void GetPlaylistTracks(string playlistid, int? offset, int? limit, ResultCallback<PartialList<Track>> cb_result)
		{
			// Offset and limit are optional; null drops them from the query, and a limit above 50
			// triggers the split paging in GET_PartialList.
			this.GET_PartialList("playlists/" + playlistid + "/tracks", Params("offset", offset, "limit", limit), PartialList<Track>.Parse(Track.Parse), cb_result);
		}

		private void GetAll<T>(Action<int, int, ResultCallback<PartialList<T>>> one, ResultCallback<ValueTuple<IList<T>, string>> cb_result)
		{
			// Walks a whole paged list 50 at a time through one(offset, count, callback). It stops
			// when the reported total is reached or a page comes back empty, then returns the
			// items with the ETag found in the last page's JSON. Example: a total of 120 gives
			// offsets 0, 50 and 100. A failing page ends the walk; the items so far and a null
			// ETag are passed as the result value rather than an error status.
			var offset = 0;
			var ret = new List<T>();
			Action spin = null;
			spin = () =>
			{
				one(offset, 50, result =>
				{
					if (result.IsSuccess)
					{
						ret.AddRange(result.Value.Items);
						if(result.Value.Offset + result.Value.Items.Count >= result.Value.TotalCount || result.Value.Items.Count == 0)
						{
							cb_result(new ValueTuple<IList<T>, string>(ret, result.Value.OriginalJson.GetOptString("ETag")));
						}
						else
						{
							// The next offset is the server's reported offset plus the items
							// actually received.
							offset = result.Value.Offset + result.Value.Items.Count;
							spin();
						}
					}
					else
					{
						Log.WriteWarning("[tidal] failed to load playlist items at offset {0}. Returning partial playlist.", offset);
						cb_result(new ValueTuple<IList<T>, string>(ret, null));
					}
				});
			};
			spin();
		}

		public void GetAllPlaylistTracks(string playlistid, ResultCallback<IList<Track>> cb_result)
		{
			this.GetAll<Track>((offset, count, cb) => this.GetPlaylistTracks(playlistid, offset, count, cb),
				r => { if (r.IsSuccess) cb_result(new Result<IList<Track>>(r.Value.Item1)); else cb_result(r.Status); });
		}

		public void GetAllPlaylistTracks(string playlistid, ResultCallback<ValueTuple<IList<Track>, string>> cb_result)
		{
			this.GetAll<Track>((offset, count, cb) => this.GetPlaylistTracks(playlistid, offset, count, cb), cb_result);
		}

		public void AddPlaylist(string userid, string title, string description, ResultCallback<Playlist> cb_result)
		{
			this.POST("users/" + userid + "/playlists", ParamsBody("title", title, "description", description), null, Playlist.Parse, cb_result);
		}

		public void AddTracksToPlaylist(string playlistid, int toIndex, IList<string> itemIds, string etag, ResultCallback<string> cb_result)
		{
			// Inserts items at toIndex, with itemIds joined by commas, and sends etag as
			// If-None-Match. The reply's ETag comes back as the string result for the next edit.
			this.POST("playlists/" + playlistid + "/items", ParamsBody(
				"itemIds", String.Join(',', itemIds),
				"toIndex", toIndex
				), etag, x => (string)x, cb_result);
		}

		public void DeleteTracksFromPlaylist(string playlistid, IList<int> indices, string etag, ResultCallback<string> cb_result)
		{
			// The indices to delete go into the path joined by commas, with no query parameters.
			this.DELETE("playlists/" + playlistid + "/items/" + String.Join(',', indices), Params(), etag, x => (string)x, cb_result);
		}

		public void MoveItemsInPlaylist(string playlistid, int toIndex, IList<int> fromIndices, string etag, ResultCallback<string> cb_result)
		{
			// The source indices go into the path joined by commas, and the destination goes in
			// the form body.
			this.POST("playlists/" + playlistid + "/items/" + String.Join(',', fromIndices), ParamsBody(
				"toIndex", toIndex
				), etag, x => (string)x, cb_result);
		}

		public void UpdatePlaylist(string playlistid, string title, string description, ResultCallback cb_result)
		{
			// A null title or description leaves its key out of the form body.
			this.POST("playlists/" + playlistid, ParamsBody("title", title, "description", description), cb_result);
		}

		public void GetArtist(string artistid, ResultCallback<Artist> cb_result)
		{
			this.GET("artists/" + artistid, this.Params(), Artist.Parse, cb_result);
		}

		public void GetArtistAlbums(string artistid, int? offset, int? limit, ResultCallback<PartialList<Album>> cb_result)
		{
			this.GET_PartialList("artists/" + artistid + "/albums", Params("offset", offset, "limit", limit), PartialList<Album>.Parse(Album.Parse), cb_result);
		}

		public void GetAllArtistAlbums(string albumid, ResultCallback<IList<Album>> cb_result)
		{
			// Pages with a limit of 100, which GET_PartialList serves as two 50-item requests per
			// step. Paging stops at the reported total or on an empty page, and unlike GetAll, any
			// error fails the whole call.
			var offset = 0;
			var ret = new List<Album>();
			Action spin = null;
			spin = () => this.GetArtistAlbums(albumid, offset, 100, result =>
			{
				if (result.IsSuccess)
				{
					ret.AddRange(result.Value.Items);
					if (result.Value.Offset + result.Value.Items.Count >= result.Value.TotalCount || result.Value.Items.Count == 0)
					{
						cb_result(ret);
					}
					else
					{
						offset = result.Value.Offset + result.Value.Items.Count;
						spin();
					}
				}
				else
				{
					cb_result(new Result<IList<Album>>(result));
				}
			});
			spin();
		}

		public void GetTrack(string trackid, ResultCallback<Track> cb_result)
		{
			this.GET("tracks/" + trackid, this.Params(), Track.Parse, cb_result);
		}

		public void GetAlbum(string albumid, ResultCallback<Album> cb_result)
		{
			this.GET("albums/" + albumid, this.Params(), Album.Parse, cb_result);
		}

		public void GetAlbumTracks(string albumid, int? offset, int? limit, ResultCallback<PartialList<Track>> cb_result)
		{
			GetAlbumTracks(albumid, null, offset, limit, cb_result);
		}

		public void GetAlbumTracks(string albumid, string country, int? offset, int? limit, ResultCallback<PartialList<Track>> cb_result)
		{
			// A null country leaves only the login's countryCode in the query.
			this.GET_PartialList("albums/" + albumid + "/tracks", Params("countryCode", country, "offset", offset, "limit", limit), PartialList<Track>.Parse(Track.Parse), cb_result);
		}


		public void GetAllAlbumTracks(string albumid, ResultCallback<IList<Track>> cb_result)
		{
			GetAllAlbumTracks(albumid, null, cb_result);
		}

		public void GetAllAlbumTracks(string albumid, string country, ResultCallback<IList<Track>> cb_result)
		{
			// Same paging as GetAllArtistAlbums: steps of 100, each served as two 50-item
			// requests, and any failed step fails the whole call.
			var offset = 0;
			var ret = new List<Track>();
			Action spin = null;
			spin = () => this.GetAlbumTracks(albumid, country, offset, 100, result =>
			{
				if (result.IsSuccess)
				{
					ret.AddRange(result.Value.Items);
					// As in the artist albums loop, an empty page also stops paging.
					if (result.Value.Offset + result.Value.Items.Count >= result.Value.TotalCount || result.Value.Items.Count == 0) { cb_result(ret); }
					else
					{
						offset = result.Value.Offset + result.Value.Items.Count;
						spin();
					}
				}
				else
				{
					cb_result(new Result<IList<Track>>(result));
				}
			});
			spin();
		}

		public void GetSubscription(string userid, bool is_for_token_refresh, ResultCallback<Subscription> cb_result)
		{
			// Can be called during a token refresh, in which case a token failure does not start
			// another refresh.
			this.GET("users/" + userid + "/subscription", Params(), is_for_token_refresh, Subscription.Parse, cb_result);
		}

		public void GetSyncTimestamp(string userid, ResultCallback<SyncTimestamp> cb_result)
		{
			// Reads the favorites root and parses it as a SyncTimestamp.
			this.GET("users/" + userid + "/favorites", this.Params(), SyncTimestamp.Parse, cb_result);
		}

		public void GetFavoriteAlbums(string userid, int? offset, int? limit, ResultCallback<PartialList<TimestampedItem<Album>>> cb_result)
		{
			this.GET_PartialList("users/" + userid + "/favorites/albums", Params("offset", offset, "limit", limit), PartialList<TimestampedItem<Album>>.Parse(TimestampedItem<Album>.Parse(Album.Parse)), cb_result);
		}

		public void GetFavoriteTracks(string userid, int? offset, int? limit, ResultCallback<PartialList<TimestampedItem<Track>>> cb_result)
		{
			this.GET_PartialList("users/" + userid + "/favorites/tracks", Params("offset", offset, "limit", limit), PartialList<TimestampedItem<Track>>.Parse(TimestampedItem<Track>.Parse(Track.Parse)), cb_result);
		}

		public void GetFavoritePlaylists(string userid, int? offset, int? limit, ResultCallback<PartialList<TimestampedItem<Playlist>>> cb_result)
		{
			this.GET_PartialList("users/" + userid + "/favorites/playlists", Params("offset", offset, "limit", limit), PartialList<TimestampedItem<Playlist>>.Parse(TimestampedItem<Playlist>.Parse(Playlist.Parse)), cb_result);
		}

		public void GetFavoriteArtists(string userid, int? offset, int? limit, ResultCallback<PartialList<TimestampedItem<Artist>>> cb_result)
		{
			this.GET_PartialList("users/" + userid + "/favorites/artists", Params("offset", offset, "limit", limit), PartialList<TimestampedItem<Artist>>.Parse(TimestampedItem<Artist>.Parse(Artist.Parse)), cb_result);
		}

		public void GetPlaylists(string userid, int? offset, int? limit, ResultCallback<PartialList<Playlist>> cb_result)
		{
			this.GET_PartialList("users/" + userid + "/playlists", Params("offset", offset, "limit", limit), PartialList<Playlist>.Parse(Playlist.Parse), cb_result);
		}

		public void DeletePlaylist(string playlistid, ResultCallback cb_result)
		{
			// DELETE replies are decoded, but the untyped callback ignores the value.
			this.DELETE("playlists/" + playlistid, Params(), cb_result);
		}

		public void DeleteFavoritePlaylist(string userid, string playlistid, ResultCallback cb_result)
		{
			this.DELETE("users/" + userid + "/favorites/playlists/" + playlistid, Params(), cb_result);
		}

		public void DeleteFavoriteAlbum(string userid, string albumid, ResultCallback cb_result)
		{
			this.DELETE("users/" + userid + "/favorites/albums/" + albumid, Params(), cb_result);
		}

		public void DeleteFavoriteTrack(string userid, string trackid, ResultCallback cb_result)
		{
			this.DELETE("users/" + userid + "/favorites/tracks/" + trackid, Params(), cb_result);
		}

		public void DeleteFavoriteArtist(string userid, string artistid, ResultCallback cb_result)
		{
			this.DELETE("users/" + userid + "/favorites/artists/" + artistid, Params(), cb_result);
		}

		// don't send etag on POST operations because the response is empty and doesn't have an etag.

		public void AddFavoriteAlbum(string userid, string albumid, ResultCallback cb_result)
		{
			// Each add sends the user and item ids as a form body on top of the user path.
			this.POST("users/" + userid + "/favorites/albums", this.ParamsBody(
				"userId", userid,
				"albumId", albumid), cb_result);
		}

		public void AddFavoriteTrack(string userid, string trackid, ResultCallback cb_result)
		{
			this.POST("users/" + userid + "/favorites/tracks", this.ParamsBody(
				"userId", userid,
				"trackId", trackid), cb_result);
		}

		public void AddFavoriteArtist(string userid, string artistid, ResultCallback cb_result)
		{
			this.POST("users/" + userid + "/favorites/artists", this.ParamsBody(
				"userId", userid,
				"artistId", artistid), cb_result);
		}

		public void GetDailyandHistoryMixes(ResultCallback<IList<Mix>> cb_result)
		{
			// With the user feed enabled, returns the feed's daily mixes followed by its history
			// mixes, falling back to the daily track mixes endpoint if the feed fails. With it
			// disabled, only that endpoint is used.
			if (ShowUserFeedPlaylists)
			{
				this.GetUserFeed(result =>
				{
					if (result.IsSuccess)
					{
						var mixes = new List<Mix>();
						mixes.AddRange(result.Value.DailyMixes);
						mixes.AddRange(result.Value.HistoryMixes);
						cb_result(mixes);
					}
					else
					{
						// Expects a JSON array and parses each entry as a Mix.
						this.GET("mixes/daily/track", this.Params(), o => new List<Mix>(((JList)o).Select(x => Mix.Parse(x))), cb_result);
					}
				});
			}
			else
			{
				this.GET("mixes/daily/track", this.Params(), o => new List<Mix>(((JList)o).Select(x => Mix.Parse(x))), cb_result);
			}
		}

		public void GetDailyMixes(ResultCallback<IList<Mix>> cb_result)
		{
			if (ShowUserFeedPlaylists)
			{
				this.GetUserFeed(result =>
				{
					// An empty daily list in the feed also falls back to the endpoint.
					if (result.IsSuccess && result.Value.DailyMixes.Count > 0)
					{
						cb_result(result.Value.DailyMixes);
					}
					else
					{
						this.GET("mixes/daily/track", this.Params(), o => new List<Mix>(((JList)o).Select(x => Mix.Parse(x))), cb_result);
					}
				});
			}
			else
			{
				this.GET("mixes/daily/track", this.Params(), o => new List<Mix>(((JList)o).Select(x => Mix.Parse(x))), cb_result);
			}
		}

		public void GetMixTracks(string mixid, int? offset, int? limit, ResultCallback<PartialList<Track>> cb_result)
		{
			// Mix items wrap each track under an item key.
			this.GET_PartialList("mixes/" + mixid + "/items", Params("offset", offset, "limit", limit), PartialList<Track>.Parse(x => Track.Parse((JDictionary)x.GetObject("item"))), cb_result);
		}

		public void GetAllMixTracks(string mixid, ResultCallback<IList<Track>> cb_result)
		{
			// Walks all mix items 50 at a time through GetAll and drops the ETag.
			this.GetAll<Track>((offset, count, cb) => this.GetMixTracks(mixid, offset, count, cb),
				r => { if (r.IsSuccess) cb_result(new Result<IList<Track>>(r.Value.Item1)); else cb_result(r.Status); });
		}

		public void GetHistoryMixes(ResultCallback<IList<Mix>> cb_result)
		{
			GetUserFeed(result =>
			{
				if (result.IsSuccess) cb_result(result.Value.HistoryMixes); else cb_result(result.Status);
			});
		}

		public void GetHiResHeadphoneClassicsPlaylists(ResultCallback<IList<Playlist>> cb_result)
		{
			GetHiResFeed(result =>
			{
				// GetHiResFeed reports success on every path, even when the fetch fails, so Value
				// is read without a check.
				cb_result(result.Value.HeadphoneClassicsPlaylists);
			});
		}

		public void GetPopularPlaylists(ResultCallback<IList<Playlist>> cb_result)
		{
			GetUserFeed(result =>
			{
				if (result.IsSuccess) cb_result(result.Value.PopularPlaylists); else cb_result(result.Status);
			});
		}

		public void GetEssentialPlaylists(ResultCallback<IList<Playlist>> cb_result)
		{
			GetUserFeed(result =>
			{
				if (result.IsSuccess) cb_result(result.Value.EssentialPlaylists); else cb_result(result.Status);
			});
		}

		public void GetRecentlyUpdatedPlaylists(ResultCallback<IList<Playlist>> cb_result)
		{
			// When the flag is off, an empty list is returned as a success without a request.
			if (ShowRecentlyUpdatedPlaylists)
			{
				GetUserFeed(result =>
				{
					if (result.IsSuccess) cb_result(result.Value.RecentlyUpdatedPlaylists); else cb_result(result.Status);
				});
			}
			else
			{
				cb_result(new Result<IList<Playlist>>(new List<Playlist>()));
			}
		}

		public void GetForgottenFavoritePlaylists(ResultCallback<IList<Playlist>> cb_result)
		{
			GetUserFeed(result =>
			{
				if (result.IsSuccess) cb_result(result.Value.ForgottenFavoritePlaylists); else cb_result(result.Status);
			});
		}

		public void GetHiResFeed(ResultCallback<HiResFeed> cb_result)
		{
			// Returns the hi-res page, kept in memory for 24 hours. Concurrent calls are not
			// merged. A failed fetch is reported as success with an empty feed and leaves the old
			// cache and its timestamp untouched.
			if (!ShowHiResPlaylists)
			{
				cb_result(new Result<HiResFeed>(new HiResFeed()));
				return;
			}

			if (this.hiResFeed != null)
			{
				// After ClearUserFeedCache the timestamp is MinValue, so the age check fails and a
				// fetch follows.
				TimeSpan timeSinceFeedUpdate = DateTime.Now - this.LastHiResFeedUpdate;
				if (timeSinceFeedUpdate.TotalHours < 24)
				{
					Log.WriteDebug("[tidal]: Using cached hi-res feed");
					cb_result(new Result<HiResFeed>(this.hiResFeed));
					return;
				}
			}

			// The full URL bypasses BaseUrl. countryCode is read from LoginResult without a null
			// check, so this path requires a login.
			this.GET("https://tidal.com/v1/pages/hires", this.Params(
				"locale", this.Locale,
				"deviceType", "BROWSER",
				"countryCode", this.LoginResult.CountryCode
				), HiResFeed.Parse, result =>
				{
					if (result.IsSuccess)
					{
						this.hiResFeed = result.Value;
						this.LastHiResFeedUpdate = DateTime.Now;
						cb_result(new Result<HiResFeed>(this.hiResFeed));
					}
					else
					{
						Log.WriteWarning("[tidal]: Failed to fetch Hi-Res feed");
						cb_result(new Result<HiResFeed>(new HiResFeed()));
					}
				});
		}

		/// <summary>
		/// Thread-safe and prevents multiple calls to GetUserFeedInternal() because they're
		/// expensive. Besides, the user feed is both slow to change and quick to generate on
		/// Tidal's servers.
		/// </summary>
		public void GetUserFeed(ResultCallback<UserFeed> cb_result)
		{
			if (!ShowUserFeedPlaylists)
			{
				cb_result(new Result<UserFeed>(new UserFeed()));
				return;
			}

			Result<UserFeed> cached_result = null;
			// The pending list also serves as the lock object. Inside the lock, a call either
			// joins a fetch already running, takes a cached feed younger than 4 hours, or becomes
			// the fetcher and registers its own callback first.
			lock (this.PendingTidalFeedRequests)
			{
				if (this.IsTidalFeedRequestInProgress)
				{
					this.PendingTidalFeedRequests.Add(cb_result);
					return;
				}
				if (userFeed != null)
				{
					TimeSpan timeSinceFeedUpdate = DateTime.Now - this.LastUserFeedUpdate;
					if (timeSinceFeedUpdate.TotalHours < 4)
					{
						Log.WriteDebug("[tidal]: Using cached user feed");
						cached_result = new Result<UserFeed>(this.userFeed);
					}
				}
				if (cached_result == null)
				{
					this.IsTidalFeedRequestInProgress = true;
					this.PendingTidalFeedRequests.Add(cb_result);
				}
			}
			if (cached_result != null)
			{
				// The cached result is delivered outside the lock, so a slow callback cannot block
				// other callers.
				cb_result(cached_result);
				return;
			}
			GetUserFeedInternal(result =>
			{
				ResultCallback<UserFeed>[] cbs;
				lock (this.PendingTidalFeedRequests)
				{
					// The feed is stored only on success. The waiters are taken and the flag is
					// cleared together, so a caller arriving afterwards starts a fresh fetch
					// instead of joining a finished one.
					if (result.IsSuccess)
					{
						this.userFeed = result.Value;
						this.LastUserFeedUpdate = DateTime.Now;
					}
					cbs = this.PendingTidalFeedRequests.ToArray();
					this.PendingTidalFeedRequests.Clear();
					this.IsTidalFeedRequestInProgress = false;
				}
				// Every waiter, including the caller that started the fetch, gets the same result
				// outside the lock; a throwing callback is logged and does not stop the rest.
				foreach (var cb in cbs)
				{
					try { cb(result); }
					catch (Exception e) { Log.WriteException("[tidal]: user feed pending callback failed", e); }
				}
			});
		}

		public void GetUserFeedInternal(ResultCallback<UserFeed> cb_result)
		{
			// The zzz format gives the local UTC offset, such as +02:00, which is sent as
			// timeOffset.
			string timeOffset = DateTimeOffset.Now.ToString("zzz");

			// Fetches the v2 home feed. If the first page names a cursor, a second request with
			// that cursor supplies the remaining sections, and each non-empty section there
			// replaces the first page's. A failed second request still delivers the first page.
			// This method also writes userFeed and its timestamp, so calling it directly refreshes
			// the cache without GetUserFeed's merging.
			this.GET("https://tidal.com/v2/home/feed/static",
				 Params(
					 "locale", Locale,
					 "deviceType", "BROWSER",
					 "platform", "WEB",
					 "timeOffset", timeOffset,
					 "countryCode", this.LoginResult?.CountryCode),
				 UserFeed.Parse,
				 result =>
				 {
					 if (result.IsSuccess)
					 {
						 this.userFeed = result.Value;
						 this.LastUserFeedUpdate = DateTime.Now;
						 if (this.userFeed.Cursor != null)
						 {
							 this.GET("https://tidal.com/v2/home/feed/static",
							 Params(
								 "cursor", this.userFeed.Cursor,
								 "locale", Locale,
								 "deviceType", "BROWSER",
								 "platform", "WEB",
								 "timeOffset", timeOffset,
								 "countryCode", this.LoginResult?.CountryCode),
							 UserFeed.Parse,
							 result2 =>
							 {
								 if (result2.IsSuccess)
								 {
									 UserFeed residualUserFeed = result2.Value;
									 // Example: if the first page has 3 daily mixes, and the
									 // second has none plus 2 history mixes, daily keeps the 3 and
									 // history becomes the second page's 2.
									 this.userFeed.HistoryMixes = residualUserFeed.HistoryMixes.Count > 0 ? residualUserFeed.HistoryMixes : this.userFeed.HistoryMixes;
									 this.userFeed.DailyMixes = residualUserFeed.DailyMixes.Count > 0 ? residualUserFeed.DailyMixes : this.userFeed.DailyMixes;
									 this.userFeed.EssentialPlaylists = residualUserFeed.EssentialPlaylists.Count > 0 ? residualUserFeed.EssentialPlaylists : this.userFeed.EssentialPlaylists;
									 this.userFeed.PopularPlaylists = residualUserFeed.PopularPlaylists.Count > 0 ? residualUserFeed.PopularPlaylists : this.userFeed.PopularPlaylists;
									 this.userFeed.RecentlyUpdatedPlaylists = residualUserFeed.RecentlyUpdatedPlaylists.Count > 0 ? residualUserFeed.RecentlyUpdatedPlaylists : this.userFeed.RecentlyUpdatedPlaylists;
									 this.userFeed.ForgottenFavoritePlaylists = residualUserFeed.ForgottenFavoritePlaylists.Count > 0 ? residualUserFeed.ForgottenFavoritePlaylists : this.userFeed.ForgottenFavoritePlaylists;
								 }
								 else
								 {
									 Log.WriteWarning("[tidal]: Failed to fetch remaining user feed");
								 }
								 cb_result(new Result<UserFeed>(this.userFeed));
							 });
						 }
						 else
						 {
							 cb_result(new Result<UserFeed>(this.userFeed));
						 }
					 }
					 else
					 {
						 Log.WriteWarning("[tidal]: Failed to fetch user feed");
						 // A failed fetch is passed on as the failure, so it is not cached as the
						 // feed and the mix getters fall back.
						 cb_result(new Result<UserFeed>(result));
					 }
				 });
		}

		public void ClearUserFeedCache()
		{
			// Replaces both feeds with empty ones and resets both timestamps to MinValue, so the
			// next getter fetches again. A user feed fetch already running still stores its result
			// when it finishes.
			this.userFeed = new UserFeed();
			this.hiResFeed = new HiResFeed();

			this.LastUserFeedUpdate = DateTime.MinValue;
			this.LastHiResFeedUpdate = DateTime.MinValue;
			Log.WriteDebug("User feed cache cleared");
		}

		// These 6 methods work for unauthorized users. They only used to get google cast data
		// Just for this purpose, they will return an etag, even in etag has null value.

		public void GetFavoriteAlbums_NoLogin(string oAuthAccessToken, string country, string userid, int? offset, int? limit, ResultCallback<PartialList<TimestampedItem<Album>>> cb_result, string etag = null)
		{
			// The token travels as oAuthAccessToken, which GET turns into the bearer token and
			// also leaves in the query string. A client etag applies only when limit is 50 or
			// less.
			this.GET_PartialList("users/" + userid + "/favorites/albums", Params("oAuthAccessToken", oAuthAccessToken, "countryCode", country, "offset", offset, "limit", limit), etag, PartialList<TimestampedItem<Album>>.Parse(TimestampedItem<Album>.Parse(Album.Parse)), cb_result);
		}

		public void GetFavoriteTracks_NoLogin(string oAuthAccessToken, string country, string userid, int? offset, int? limit, ResultCallback<PartialList<TimestampedItem<Track>>> cb_result, string etag = null)
		{
			this.GET_PartialList("users/" + userid + "/favorites/tracks", Params("oAuthAccessToken", oAuthAccessToken, "countryCode", country, "offset", offset, "limit", limit), etag, PartialList<TimestampedItem<Track>>.Parse(TimestampedItem<Track>.Parse(Track.Parse)), cb_result);
		}

		public void GetFavoritePlaylists_NoLogin(string oAuthAccessToken, string country, string userid, int? offset, int? limit, ResultCallback<PartialList<TimestampedItem<Playlist>>> cb_result, string etag = null)
		{
			this.GET_PartialList("users/" + userid + "/favorites/playlists", Params("oAuthAccessToken", oAuthAccessToken, "countryCode", country, "offset", offset, "limit", limit), etag, PartialList<TimestampedItem<Playlist>>.Parse(TimestampedItem<Playlist>.Parse(Playlist.Parse)), cb_result);
		}

		public void GetFavoriteArtists_NoLogin(string oAuthAccessToken, string country, string userid, int? offset, int? limit, ResultCallback<PartialList<TimestampedItem<Artist>>> cb_result, string etag = null)
		{
			this.GET_PartialList("users/" + userid + "/favorites/artists", Params("oAuthAccessToken", oAuthAccessToken, "countryCode", country, "offset", offset, "limit", limit), etag, PartialList<TimestampedItem<Artist>>.Parse(TimestampedItem<Artist>.Parse(Artist.Parse)), cb_result);
		}

		public void GetNewAlbumSuggestions_NoLogin(string oAuthAccessToken, string country, string locale, int? offset, int? limit, ResultCallback<PartialList<Album>> cb_result, string etag = null)
		{
			// Full v2 URL, parsed with the module-page parser; locale falls back to this Locale.
			this.GET_PartialList("https://tidal.com/v2/home/pages/NEW_ALBUM_SUGGESTIONS/view-all", Params("oAuthAccessToken", oAuthAccessToken, "countryCode", country, "locale", locale ?? this.Locale, "deviceType", "BROWSER", "platform", "WEB", "offset", offset, "limit", limit), etag, PartialList<Album>.ParseModulePage(Album.Parse), cb_result);
		}


		public void GetNewTrackSuggestions_NoLogin(string oAuthAccessToken, string country, string locale, int? offset, int? limit, ResultCallback<PartialList<Track>> cb_result, string etag = null)
		{
			this.GET_PartialList("https://tidal.com/v2/home/pages/NEW_TRACK_SUGGESTIONS/view-all", Params("oAuthAccessToken", oAuthAccessToken, "countryCode", country, "locale", locale ?? this.Locale, "deviceType", "BROWSER", "platform", "WEB", "offset", offset, "limit", limit), etag, PartialList<Track>.ParseModulePage(Track.Parse), cb_result);
		}

		public string GetImageUrl(string cover, string size)
		{
			if (cover == null) return null;
			// Dashes in the cover id become path separators, so 1a2b-3c becomes 1a2b/3c in the
			// image path, followed by the size as a jpg name.
			return String.Format("http://resources.tidal.com/images/{0}/{1}.jpg", cover.Replace("-", "/"), size);
		}

		public void GetPromotions(string country, int? offset, int? limit, ResultCallback<PartialList<Promotion>> cb_result)
		{
			this.GET_PartialList("promotions", Params("countryCode", country, "offset", offset, "limit", limit), PartialList<Promotion>.Parse(Promotion.Parse), cb_result);
		}

		public void GetMoods(string country, ResultCallback<IList<Mood>> cb_result)
		{
			// Expects a JSON list and parses each element with Mood.Parse.
			this.GET("moods", Params("countryCode", country), (object o) => o.GetList(Mood.Parse), cb_result);
		}

		public void GetGenres(string country, ResultCallback<IList<Genre>> cb_result)
		{
			this.GET("genres", Params("countryCode", country), (object o) => o.GetList(Genre.Parse), result =>
			{
				if (result.IsSuccess)
				{
					var ret = result.Value;
					// Drops Comedy and Soundtracks, renames three genres, then sorts by name. The
					// matches are copied with ToList first, because removing items while
					// enumerating the live query would throw.
					foreach (var remove in ret.Where(x => (x.Name == "Comedy") || (x.Name == "Soundtracks")).ToList())
					{
						ret.Remove(remove);
					}
					var first = ret.FirstOrDefault(x => x.Name == "Indie / Rock");
					if (first != null) first.Name = "Rock / Indie";
					var last = ret.FirstOrDefault(x => x.Name == "World Music");
					if (last != null) last.Name = "Global";
					var legacy = ret.FirstOrDefault(x => x.Name == "Retro");
					if (legacy != null) legacy.Name = "Legacy";

					// The ordering runs after the renames, so renamed genres are placed by their
					// new names.
					ret = ret.OrderBy(x => x.Name).ToList();

					cb_result(new Result<IList<Genre>>(ret));
				}
				else
				{
					cb_result(result.Status);
				}
			});
		}

		public void GetFeaturedAlbums(string type, string country, int? offset, int? limit, ResultCallback<PartialList<Album>> cb_result, string etag = null)
		{
			// type selects the featured section in the path; the wrappers below pass top,
			// recommended or new.
			this.GET_PartialList("featured/" + type + "/albums", Params("countryCode", country, "offset", offset, "limit", limit), etag, PartialList<Album>.Parse(Album.Parse), cb_result);
		}

		public void GetFeaturedTracks(string type, string country, int? offset, int? limit, ResultCallback<PartialList<Track>> cb_result, string etag = null)
		{
			this.GET_PartialList("featured/" + type + "/tracks", Params("countryCode", country, "offset", offset, "limit", limit), etag, PartialList<Track>.Parse(Track.Parse), cb_result);
		}

		public void GetGenrePlaylists(string country, string path, int? offset, int? limit, ResultCallback<PartialList<Playlist>> cb_result)
		{
			this.GET_PartialList("genres/" + path + "/playlists", Params("countryCode", country, "offset", offset, "limit", limit), PartialList<Playlist>.Parse(Playlist.Parse), cb_result);
		}

		public void GetMoodPlaylists(string country, string path, int? offset, int? limit, ResultCallback<PartialList<Playlist>> cb_result)
		{
			this.GET_PartialList("moods/" + path + "/playlists", Params("countryCode", country, "offset", offset, "limit", limit), PartialList<Playlist>.Parse(Playlist.Parse), cb_result);
		}

		public void GetFeaturedTopAlbums(string country, int? offset, int? limit, ResultCallback<PartialList<Album>> cb_result, string etag = null)
		{
			GetFeaturedAlbums("top", country, offset, limit, cb_result, etag);
		}

		public void GetFeaturedRecommendedAlbums(string country, int? offset, int? limit, ResultCallback<PartialList<Album>> cb_result, string etag = null)
		{
			GetFeaturedAlbums("recommended", country, offset, limit, cb_result, etag);
		}

		public void GetFeaturedNewAlbums(string country, int? offset, int? limit, ResultCallback<PartialList<Album>> cb_result, string etag = null)
		{
			GetFeaturedAlbums("new", country, offset, limit, cb_result, etag);
		}

		public void GetRisingNewAlbums(string country, int? offset, int? limit, ResultCallback<PartialList<Album>> cb_result, string etag = null)
		{
			this.GET_PartialList("rising/new/albums", Params("countryCode", country, "offset", offset, "limit", limit), etag, PartialList<Album>.Parse(Album.Parse), cb_result);

		}

		public void GetDiscoveryNewAlbums(string country, int? offset, int? limit, ResultCallback<PartialList<Album>> cb_result, string etag = null)
		{
			this.GET_PartialList("discovery/new/albums", Params("countryCode", country, "offset", offset, "limit", limit), etag, PartialList<Album>.Parse(Album.Parse), cb_result);
		}

		public void GetMasterRecommendedAlbums(string country, int? offset, int? limit, ResultCallback<PartialList<Album>> cb_result, string etag = null)
		{
			this.GET_PartialList("master/recommended/albums", Params("countryCode", country, "offset", offset, "limit", limit), etag, PartialList<Album>.Parse(Album.Parse), cb_result);
		}

		public void GetGenreAlbums(string genre, string country, int? offset, int? limit, ResultCallback<PartialList<Album>> cb_result, string etag = null)
		{
			this.GET_PartialList("genres/" + genre + "/albums", Params("countryCode", country, "offset", offset, "limit", limit), etag, PartialList<Album>.Parse(Album.Parse), cb_result);
		}

		public void GetFeaturedTopTracks(string country, int? offset, int? limit, ResultCallback<PartialList<Track>> cb_result, string etag = null)
		{
			GetFeaturedTracks("top", country, offset, limit, cb_result, etag);
		}

		public void GetFeaturedRecommendedTracks(string country, int? offset, int? limit, ResultCallback<PartialList<Track>> cb_result, string etag = null)
		{
			GetFeaturedTracks("recommended", country, offset, limit, cb_result, etag);
		}

		public void GetFeaturedNewTracks(string country, int? offset, int? limit, ResultCallback<PartialList<Track>> cb_result, string etag = null)
		{
			GetFeaturedTracks("new", country, offset, limit, cb_result, etag);
		}

		public void GetRisingNewTracks(string country, int? offset, int? limit, ResultCallback<PartialList<Track>> cb_result, string etag = null)
		{
			this.GET_PartialList("rising/new/tracks", Params("countryCode", country, "offset", offset, "limit", limit, "countryCode", country), etag, PartialList<Track>.Parse(Track.Parse), cb_result);
		}

		public void GetDiscoveryNewTracks(string country, int? offset, int? limit, ResultCallback<PartialList<Track>> cb_result, string etag = null)
		{
			this.GET_PartialList("discovery/new/tracks", Params("countryCode", country, "offset", offset, "limit", limit, "countryCode", country), etag, PartialList<Track>.Parse(Track.Parse), cb_result);
		}

		public void GetGenreTracks(string genre, string country, int? offset, int? limit, ResultCallback<PartialList<Track>> cb_result, string etag = null)
		{
			this.GET_PartialList("genres/" + genre + "/tracks", Params("countryCode", country, "offset", offset, "limit", limit), etag, PartialList<Track>.Parse(Track.Parse), cb_result);
		}

		public void GetFeaturedExclusivePlaylists(string country, int? offset, int? limit, ResultCallback<PartialList<Playlist>> cb_result, string etag = null)
		{
			this.GET_PartialList("featured/exclusive/playlists", Params("countryCode", country, "offset", offset, "limit", limit), etag, PartialList<Playlist>.Parse(Playlist.Parse), cb_result);
		}

		public void GetFeaturedRecommendedPlaylists(string country, int? offset, int? limit, ResultCallback<PartialList<Playlist>> cb_result, string etag = null)
		{
			this.GET_PartialList("featured/recommended/playlists", Params("countryCode", country, "offset", offset, "limit", limit), etag, PartialList<Playlist>.Parse(Playlist.Parse), cb_result);
		}

		public void GetFeaturedNewPlaylists(string country, int? offset, int? limit, ResultCallback<PartialList<Playlist>> cb_result, string etag = null)
		{
			this.GET_PartialList("featured/new/playlists", Params("countryCode", country, "offset", offset, "limit", limit, "countryCode", country), etag, PartialList<Playlist>.Parse(Playlist.Parse), cb_result);
		}

		public void GetFeaturedTopPlaylists(string country, int? offset, int? limit, ResultCallback<PartialList<Playlist>> cb_result, string etag = null)
		{
			this.GET_PartialList("featured/top/playlists", Params("countryCode", country, "offset", offset, "limit", limit, "countryCode", country), etag, PartialList<Playlist>.Parse(Playlist.Parse), cb_result);
		}

		public void GetFeaturedStaffPlaylists(string country, int? offset, int? limit, ResultCallback<PartialList<Playlist>> cb_result, string etag = null)
		{
			this.GET_PartialList("featured/staff/playlists", Params("countryCode", country, "offset", offset, "limit", limit, "countryCode", country), etag, PartialList<Playlist>.Parse(Playlist.Parse), cb_result);
		}

		public void GetMasterRecommendedPlaylists(string country, int? offset, int? limit, ResultCallback<PartialList<Playlist>> cb_result, string etag = null)
		{
			this.GET_PartialList("master/recommended/playlists", Params("countryCode", country, "offset", offset, "limit", limit, "countryCode", country), etag, PartialList<Playlist>.Parse(Playlist.Parse), cb_result);
		}

		public void GetGenrePlaylists(string genre, string country, int? offset, int? limit, ResultCallback<PartialList<Playlist>> cb_result, string etag = null)
		{
			this.GET_PartialList("genres/" + genre + "/playlists", Params("countryCode", country, "offset", offset, "limit", limit, "countryCode", country), etag, PartialList<Playlist>.Parse(Playlist.Parse), cb_result);
		}

		public void SearchAlbums(string country, string query, int? offset, int? limit, ResultCallback<PartialList<Album>> cb_result)
		{
			// The query text is encoded as a value by QueryParams; a null query drops the
			// parameter.
			this.GET_PartialList("search/albums", Params("query", query, "countryCode", country, "offset", offset, "limit", limit), PartialList<Album>.Parse(Album.Parse), cb_result);
		}

		public void SearchTracks(string country, string query, int? offset, int? limit, ResultCallback<PartialList<Track>> cb_result)
		{
			this.GET_PartialList("search/tracks", Params("query", query, "countryCode", country, "offset", offset, "limit", limit), PartialList<Track>.Parse(Track.Parse), cb_result);
		}

		public void SearchArtists(string country, string query, int? offset, int? limit, ResultCallback<PartialList<Artist>> cb_result)
		{
			this.GET_PartialList("search/artists", Params("query", query, "countryCode", country, "offset", offset, "limit", limit), PartialList<Artist>.Parse(Artist.Parse), cb_result);
		}

		/// <summary>
		/// Set only in the constructor; BaseUrl prefixes every relative endpoint.
		/// </summary>
		private string Token;
		private string BaseUrl;

		/// <summary>
		/// Guarded by locking PendingTidalFeedRequests; the flag stays true from the moment a
		/// caller becomes the fetcher until the waiters are taken.
		/// </summary>
		private bool IsTidalFeedRequestInProgress = false;
		private List<ResultCallback<UserFeed>> PendingTidalFeedRequests = new List<ResultCallback<UserFeed>>();
		/// <summary>
		/// Both feeds start empty, not null, so the cache checks depend on timestamps starting at
		/// MinValue.
		/// </summary>
		private UserFeed userFeed = new UserFeed();
		private HiResFeed hiResFeed = new HiResFeed();
		private DateTime LastUserFeedUpdate = DateTime.MinValue;
		private DateTime LastHiResFeedUpdate = DateTime.MinValue;

		/// <summary>
		/// Optional; when null, token errors are reported without a refresh attempt.
		/// </summary>
		public ITidalTokenRefreshHelper RefreshHelper;
	}
}
