/*
 * Client for the metadata server. It turns id lists and request messages into authenticated HTTP
 * GETs and POSTs whose binary responses are decoded into typed Result callbacks. GetMetadata and
 * UpdateMetadata split large id lists into batches of 100 that run in parallel. Their callbacks
 * merge the batches under a lock and count down to a single final answer. The request URL is
 * rebuilt on each call from static and per-instance settings, so a change to OverrideBaseUrl,
 * DefaultUrlParam or Environment applies to the next request. A bit-controlled percentage of GETs
 * can be failed on purpose before any network access.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Threading;
using Messaging;
using Eldelin;
using Eldelin.Msg.Common;
using Eldelin.Msg.Metadata;
using Zalsabex;
using Zalsabex.BitsManagement;
using Zalsabex.ServiceProxies;
using Base;

namespace Zalsabex.Metadata
{
    public class Proxy
    {
        /// <summary>
        /// The protocol version is appended to this base, so the default request root ends in
        /// "md/4".
        /// </summary>
        const string DefaultBaseUrl = "https://metadataserver.example/md/";
        const int ProtocolVersion = 4;
        const int DefaultTimeout = 60000;

        public static IAuthProvider DefaultAuthProvider { get; set; } = new NullAuthProvider();
        public static string Environment;

        IAuthProvider _authprovider = null;
        /// <summary>
        /// Falls back to the static DefaultAuthProvider when no instance provider has been set,
        /// including after it is set back to null.
        /// </summary>
        public IAuthProvider AuthProvider { get { return _authprovider ?? DefaultAuthProvider; } set { _authprovider = value; } }

        public static string OverrideBaseUrl = null;
        public static string DefaultUrlParam = null;
        public static string CmdLineBaseUrl = Zalsabex.CommandLine.Get("metadataserver");
        public static bool _trace = Zalsabex.CommandLine.Get("metadatatrace") != null;
        public static bool _quiet = Zalsabex.CommandLine.Get("metadataquiet") != null;

        string _localBaseUrl;
        /// <summary>
        /// Precedence is: the command-line server as given, then the constructor URL with its
        /// version suffix, then OverrideBaseUrl plus version, then the default plus version. When
        /// Environment is non-blank and neither OverrideBaseUrl nor the command-line value is set,
        /// "-alpha" is inserted before the first ".example". With the default base,
        /// "metadataserver.example" becomes "metadataserver-alpha.example".
        /// </summary>
        protected string BaseUrl()
        {
            var baseurl = CmdLineBaseUrl ?? _localBaseUrl ?? ((OverrideBaseUrl != null) ? OverrideBaseUrl + ProtocolVersion : null) ?? (DefaultBaseUrl + ProtocolVersion);

            if (!string.IsNullOrWhiteSpace(Environment) && OverrideBaseUrl == null && CmdLineBaseUrl == null)
            {
                // If ".example" is absent, IndexOf returns -1 and Insert throws
                // ArgumentOutOfRangeException. That case is caught, and the URL is returned
                // unchanged after a warning.
                try
                {
                    // tack '-alpha' on before the domain
                    baseurl = baseurl.Insert(baseurl.IndexOf(".example", StringComparison.Ordinal), "-alpha");
                }
                catch (ArgumentOutOfRangeException)
                {
                    Base.Log.WriteWarning("[metadata_proxy] Failed to create url for Environment {Environment}: '.example' not found in base url");
                }
            }

            return baseurl;
        }

        /// <summary>
        /// This is a property, not a cached field, so every request re-evaluates BaseUrl().
        /// </summary>
        string _baseUrl => BaseUrl();

        public Proxy (IHttpCache cache = null, string baseUrl = null)
        {
            if (baseUrl != null)
                _localBaseUrl = baseUrl + ProtocolVersion;

            Bit fail_percent_bit = Bits.Get("zalsabex.broker.core.metadata.proxy.network_drop_percent");

            // The bit's integer value is read once per Proxy instance, with 0 as the default (no
            // injected failures).
            _fail_percent = fail_percent_bit.GetInt(0);
        }

        /// <summary>
        /// queryData is a flat array of name/value pairs; a pair whose value is null is dropped.
        /// For example, {"mode", null, "metadataid[]", "a"} yields only "metadataid[]=a". The auth
        /// parameters always come first, so the result is base + path +
        /// "?uid=...&amp;lid=...&amp;token=..." optionally followed by "&amp;" and the joined
        /// pairs.
        /// </summary>
        string _FormatUrl(string path, string[] queryData = null, string collection = null, bool trace = false)
        {
            var qd = new List<string>();

            if (queryData != null)
            {
                // Steps by two and reads i+1, so the array must have an even length.
                for (var i = 0; i < queryData.Length; i += 2)
                    if (queryData[i+1] != null)
                        qd.Add(queryData[i] + "=" + queryData[i+1]);
            }

            if (collection != null)
                qd.Add("collection=" + collection);  // only valid for /getmetadata and /updatemetadata

            if (trace)
                qd.Add("trace=1");                   // only valid for /getmetadata

            if (Proxy.DefaultUrlParam != null)
                qd.Add(Proxy.DefaultUrlParam);       // apply server-side test bits

            if (qd.Count > 0)
                return _baseUrl + path + "?" + AuthParams + "&" + string.Join("&", qd);
            return _baseUrl + path + "?" + AuthParams;
        }

        /// <summary>
        /// Maps the decoded message to a Result. The expected type T wins first, then the specific
        /// not-found and invalid-argument responses, then any other ErrorResponse carrying its
        /// message text. Anything else is logged and becomes UnexpectedError.
        /// </summary>
        Result<T> _Decode<T>(ByteBuffer bs) where T : IMessage
        {
            var message = PELRAVIAMessageHelper.DecodeBinaryMessage(bs.Data);
            if (message is T)
                return new Result<T>((T) message);
            if (message is NotFoundErrorResponse)
                return new Result<T>(Status.NotFound);
            if (message is InvalidArgumentErrorResponse)
                return new Result<T>(Status.InvalidArgument);
            if (message is ErrorResponse)
                return new Result<T>((message as ErrorResponse).Message);

            Eldelin.Debug.WriteDebug("Expected {0}, Got {1}", typeof(T), message.GetType());

            return new Result<T>(Status.UnexpectedError);
        }

        int _fail_percent;
        /// <summary>
        /// Shared counter for all requests on this instance, incremented with Interlocked so
        /// concurrent requests get distinct ids in the trace log.
        /// </summary>
        long _request_id;

        /// <summary>
        /// Logs the request now and returns a wrapper callback that logs the outcome before
        /// forwarding it. The stopwatch starts here, so the reported time includes authorization,
        /// the HTTP round trip and decoding. With metadatatrace the whole message is logged on
        /// success; otherwise only the type and ids are, and metadataquiet suppresses everything
        /// except failures.
        /// </summary>
        ResultCallback<T> _LogResult<T>(string url, bool trace, ResultCallback<T> cb_result) where T : IMessage
        {
            var sw = Stopwatch.StartNew();
            long request_id = Interlocked.Increment(ref _request_id);
            if (!_quiet) Eldelin.Debug.WriteTrace("[metadatasvc] REQ [{0}] {1}", request_id, EasyHttp.SanitizeUrl(url));

            return result =>
            {
                // Exceptions from logging are swallowed so that cb_result is still invoked exactly
                // once below.
                try
                {
                    sw.Stop();
                    if (result.IsSuccess)
                    {
                        if (_trace)
                        {
                            Eldelin.Debug.WriteTrace("[metadatasvc] GOT [{0}] ({1}ms) {2}",
                                request_id, sw.ElapsedMilliseconds, result.Value);
                        }
                        else if (!_quiet)
                        {
                            Eldelin.Debug.WriteTrace("[metadatasvc] GOT [{0}] ({1}ms) {2}: {3}",
                                request_id, sw.ElapsedMilliseconds, result.Value.GetType().FullName, _GetIdString(result.Value));
                        }
                    }
                    else if (result.Status == Status.NotFound)
                    {
                        if (!_quiet) Eldelin.Debug.WriteTrace("[metadatasvc] NOTFOUND [{0}] {3} ({1}ms) {2}",
                            request_id, sw.ElapsedMilliseconds, result.Status, EasyHttp.SanitizeUrl(url));
                    }
                    else
                    {
                        Eldelin.Debug.WriteWarning("[metadatasvc] FAIL [{0}] {3} ({1}ms) {2}",
                            request_id, sw.ElapsedMilliseconds, result.Status, EasyHttp.SanitizeUrl(url));
                    }
                }
                catch
                { }

                cb_result(result);
            };
        }

        string AuthParams => $"uid={Eldelin.Debug.UserId}&lid={Eldelin.Debug.LicenseId}&token={Eldelin.Debug.Token}";

        /// <summary>
        /// Each outcome reaches cb_result through one branch. HTTP 200 is decoded, 404 becomes
        /// NotFound, 401 and 403 become Unauthorized, codes above 900 become NetworkError, and
        /// anything else becomes UnexpectedError.
        /// </summary>
        async void _Get<T>(string url, bool trace, ResultCallback<T> cb_result) where T : IMessage
        {
            // Next(0, 100) returns 0..99, so a percent of 25 fails 25 of the 100 possible values.
            // This return happens before _LogResult wraps the callback, so injected failures are
            // not traced as requests.
            if (_fail_percent != 0 && new Random().Next(0, 100) < _fail_percent)
            {
                Eldelin.Debug.WriteDebug("[metadatasvc] request returning error due to bit zalsabex.broker.core.metadata.proxy.network_drop_percent");
                cb_result(new Result<T>("TestingError"));
                return;
            }

            cb_result = _LogResult(url, trace, cb_result);
            var httpparams = new EasyHttp.Params
            {
                UserAgent = ClientUserAgent.Instance.Internal,
                Url = url,
                Trace = trace,
            };

            // A failed authorization does not stop the request; it is sent without Authorization
            // and Date headers.
            var auth = await AuthProvider.Authorize("GET", url, null, null);
            if (auth.IsSuccess)
            {
                httpparams.Authorization = auth.AuthorizationHeader;
                httpparams.Date = auth.DateHeader;
            }

            using (var hres = await EasyHttp.QueryAsync(HttpMethod.Get, httpparams))
            {
                if (hres.StatusCode == 200)
                {
                    ByteBuffer bb = null;
                    Result<T> decoded;
                    // A read or decode exception becomes UnexpectedError, and the finally block
                    // releases the buffer on both paths before the callback runs.
                    try
                    {
                        bb = await hres.GetByteBufferAsync();
                        decoded = _Decode<T>(bb);
                    }
                    catch
                    {
                        cb_result(new Result<T>(Status.UnexpectedError));
                        return;
                    }
                    finally
                    {
                        bb?.Release();
                    }
                    cb_result(decoded);
                }
                else if (hres.StatusCode == 404)
                {
                    // The bare status is converted to a Result<T> implicitly.
                    cb_result(Status.NotFound);
                }
                else if (hres.StatusCode == 401 || hres.StatusCode == 403)
                {
                    cb_result(Status.Unauthorized);
                }
                else if (hres.StatusCode > 900)
                {
                    cb_result(new Result<T>(Status.NetworkError));
                }
                else
                {
                    cb_result(new Result<T>(Status.UnexpectedError));
                }
            }
        }

        /// <summary>
        /// Builds a multipart/form-data body with a single part named "fsebin" holding the encoded
        /// request. It hashes exactly those bytes for the auth provider, then sends them, so the
        /// signed hash matches the body. Response handling is the same status mapping as _Get.
        /// </summary>
        async void _Post<T>(string url, IMessage request, bool trace, ResultCallback<T> cb_result) where T : IMessage
        {
            string content_type;
            string auth_content_hash;
            HttpContent content;

            // as of right now, the post requests we make all have an encoded message as the
            // request body, just with different urls; so this is all in here;

            var boundary = "_=" + System.DateTime.Now.Ticks.ToString("x");
            // The boundary is derived from the current clock ticks in hex, and the same string is
            // used in the header and in the body delimiters.
            content_type = "multipart/form-data; boundary=" + boundary;

            using (var bbs = new ByteBufferStream())
            {
                // With a null request the body stays empty, and the hash and upload are of zero
                // bytes.
                if (request != null)
                {
                    var encoded_bin = PELRAVIAMessageHelper.ToByteBuffer(request);
                    try
                    {
                        bbs.Append(System.Text.Encoding.UTF8.GetBytes("--" + boundary + "\r\n"));
                        bbs.Append(System.Text.Encoding.UTF8.GetBytes("Content-Disposition: form-data; name=\"fsebin\"; filename=\"fsebin\";\r\n"));
                        bbs.Append(System.Text.Encoding.UTF8.GetBytes("\r\n"));
                        bbs.Append(encoded_bin);
                        bbs.Append(System.Text.Encoding.UTF8.GetBytes("\r\n"));
                        bbs.Append(System.Text.Encoding.UTF8.GetBytes("--" + boundary + "--\r\n"));
                    }
                    finally
                    {
                        // The encoded buffer is released once it has been appended, including when
                        // an append throws.
                        encoded_bin.Release();
                    }
                }
                // The hash must be taken from the final body before Authorize, because the
                // provider receives it with the content type.
                auth_content_hash = AuthProviderUtils.ContentHash(bbs.Buffer);

                cb_result = _LogResult(url, trace, cb_result);
                var httpparams = new EasyHttp.Params
                {
                    Url = url,
                    Trace = trace,
                    UserAgent = ClientUserAgent.Instance.Internal
                };

                var auth = await AuthProvider.Authorize("POST", url, auth_content_hash, content_type);
                if (auth.IsSuccess)
                {
                    httpparams.Authorization = auth.AuthorizationHeader;
                    httpparams.Date = auth.DateHeader;
                }
                // Passing -1 as the length after offset 0 sends the whole array produced from the
                // stream's buffer.
                httpparams.Content = EasyHttp.ContentFromBytes(bbs.Buffer.ToArray(), 0, -1, content_type);

                using (var hres = await EasyHttp.QueryAsync(HttpMethod.Post, httpparams))
                {
                    if (hres.StatusCode == 200)
                    {
                        ByteBuffer bb = null;
                        Result<T> decoded;
                        try
                        {
                            bb = await hres.GetByteBufferAsync();
                            decoded = _Decode<T>(bb);
                        }
                        catch
                        {
                            cb_result(new Result<T>(Status.UnexpectedError));
                            return;
                        }
                        finally
                        {
                            bb?.Release();
                        }
                        cb_result(decoded);
                    }
                    else if (hres.StatusCode == 404)
                    {
                        cb_result(Status.NotFound);
                    }
                    else if (hres.StatusCode == 401 || hres.StatusCode == 403)
                    {
                        cb_result(Status.Unauthorized);
                    }
                    else if (hres.StatusCode > 900)
                    {
                        cb_result(new Result<T>(Status.NetworkError));
                    }
                    else
                    {
                        cb_result(new Result<T>(Status.UnexpectedError));
                    }
                }
            }
        }

        /// <summary>
        /// Produces the flat name/value array that _FormatUrl expects. Three ids give six entries:
        /// name, id1, name, id2, name, id3. values is enumerated twice (Count and foreach), so it
        /// must yield the same items each time.
        /// </summary>
        string[] _MakeArrayArg(string name, IEnumerable<Sooid> values)
        {
            var args = new string[values.Count() * 2];
            int i = 0;
            foreach (var v in values)
            {
                args[i * 2] = name;
                args[i * 2 + 1] = Sooid.Encode(v);
                i++;
            }
            return args;
        }

        /// <summary>
        /// Used only for trace lines. It returns the encoded id of a single album, track,
        /// performer, performance or work, a comma-joined list for the lite collections, and null
        /// for any other message type.
        /// </summary>
        static string _GetIdString (IMessage m)
        {
            var album = m as AlbumData;
            if (album != null)
                return album.Album.AlbumId.Encode();
            var track = m as TrackData;
            if (track != null)
                return track.Track.TrackId.Encode();
            var performer = m as PerformerData;
            if (performer != null)
                return performer.Performer.PerformerId.Encode();
            var performance = m as PerformanceData;
            if (performance != null)
                return performance.Performance.PerformanceId.Encode();
            var work = m as WorkData;
            if (work != null)
                return work.Work.WorkId.Encode();
            var albums = m as AlbumLitesData;
            if (albums != null)
                return string.Join(", ", (from o in albums.Albums select o.AlbumId.Encode()));
            var tracks = m as TrackLitesData;
            if (tracks != null)
                return string.Join(", ", (from o in tracks.Tracks select o.TrackId.Encode()));
            var performers = m as PerformerLitesData;
            if (performers != null)
                return string.Join(", ", (from o in performers.Performers select o.PerformerId.Encode()));
            var performances = m as PerformanceLitesData;
            if (performances != null)
                return string.Join(", ", (from o in performances.Performances select o.PerformanceId.Encode()));
            var works = m as WorkLitesData;
            if (works != null)
                return string.Join(", ", (from o in works.Works select o.WorkId.Encode()));
            return null;
        }

        /// <summary>
        /// left starts at 1 and is incremented once per batch, and the final finish() call drops
        /// the starting 1. The response is delivered only when every batch has succeeded. For 250
        /// ids there are 3 batches, so left goes to 4, falls to 3 after the loop, and reaches 0 on
        /// the third success. An empty list gives left 1 → 0 at once and an empty response.
        /// </summary>
        public void GetMetadata(IEnumerable<Sooid> metadataids, ResultCallback<GetMetadataResponse> cb_result, string mode = null, bool? overridetrace = null)
        {
            int left = 1;
            bool failed = false;

            var response = new GetMetadataResponse();

            Action finish = delegate
            {
                if (Interlocked.Decrement(ref left) == 0)
                    cb_result(response);
            };

            // there's an IIS 60 second timeout for all requests... so, split a big list of
            // metadataids into multiple smaller requests, run in parallel;
            const int PARTITION_SIZE = 100;
            foreach (var part in metadataids.ToList().Partition(PARTITION_SIZE))
            {
                Interlocked.Increment(ref left);
                // The "mode" pair comes first, and a null mode is dropped by _FormatUrl.
                var url = _FormatUrl("/getmetadata", new string[] {"mode", mode}.Concat(_MakeArrayArg("metadataid[]", part)).ToArray());
                // The callbacks may run on other threads, so left is updated atomically and failed
                // and response.Objects under a lock on response.
                _Get(url, false, (Result<GetMetadataResponse> result) =>
                {
                    if (result.IsSuccess)
                    {
                        lock (response)
                            response.Objects.AddAll(result.Value.Objects);
                        finish();
                    }
                    else
                    {
                        // Only the first failing batch reports its error. A failed batch never
                        // calls finish(), so left cannot reach zero afterwards, and the merged
                        // success callback is never sent once any batch fails.
                        lock (response)
                        {
                            if (failed)
                                return;
                            failed = true;
                        }
                        cb_result(new Result<GetMetadataResponse>(result));
                    }
                });
            }

            // ensure that if |metadataids| is empty, we still send off a valid response;
            finish();
        }

        /// <summary>
        /// Uses the same batching and countdown as GetMetadata; after the last batch, the hash
        /// entries are reduced to one per MetadataId.
        /// </summary>
        public void UpdateMetadata(IEnumerable<Sooid> metadataids, ResultCallback<UpdateMetadataResponse> cb_result, bool? overridetrace = null)
        {
            // distinct doesn't really apply, because MetadataContentHash is a different object w/same ID, but isn't "equal" via the default lib comparer;
            // IEquatable or comparer callback seems more hacky than doing it manually at the end on just responses;

            int left = 1;
            bool failed = false;

            var response = new UpdateMetadataResponse();

            Action finish = delegate
            {
                if (Interlocked.Decrement(ref left) == 0)
                {
                    response.MetadataContentHash = response.MetadataContentHash.Distinct(x => x.MetadataId).ToList();
                    cb_result(response);
                }
            };

            // there's an IIS 60 second timeout for all requests... so, split a big list of
            // metadataids into multiple smaller requests, run in parallel;
            const int PARTITION_SIZE = 100;
            foreach(var part in metadataids.ToList().Partition(PARTITION_SIZE))
            {
                Interlocked.Increment(ref left);
                var url = _FormatUrl("/updatemetadata", _MakeArrayArg("metadataid[]", part));
                _Get(url, false, (Result<UpdateMetadataResponse> result) =>
                {
                    if (result.IsSuccess)
                    {
                        lock (response)
                            response.MetadataContentHash.AddAll(result.Value.MetadataContentHash);
                        finish();
                    }
                    else
                    {
                        lock (response)
                        {
                            if (failed)
                                return;
                            failed = true;
                        }
                        cb_result(new Result<UpdateMetadataResponse>(result));
                    }
                });
            }

            // ensure that if |metadataids| is empty, we still send off a valid response;
            finish();
        }

        /// <summary>
        /// A null content_hash sends no query arguments; otherwise the server receives
        /// "content_hash=&lt;value&gt;".
        /// </summary>
        public void UpdateGenres(string content_hash, ResultCallback<GenresUpdate> cb_result)
        {
            var opttrace = false;

            var args = (content_hash == null) ?
                default(string[]) :
                new[] { "content_hash", content_hash };

            var url = _FormatUrl("/updategenres", args, null, opttrace);

            _Get(url, opttrace, cb_result);
        }

        public void AutomaticSearch(AutomaticSearchRequest request, ResultCallback<LiteMetadata> cb_result)
        {
            // The search and edition calls carry their input in the POST body; the URL has only
            // the auth and default parameters.
            _Post(_FormatUrl("/automaticsearch"), request, false, cb_result);
        }

        public void UserSearch(UserSearchRequest request, ResultCallback<LiteMetadata> cb_result)
        {
            _Post(_FormatUrl("/usersearch"), request, false, cb_result);
        }

        public void GetMatchingEditions(GetMatchingEditionsRequest request, ResultCallback<GetMatchingEditionsResponse> cb_result)
        {
            _Post(_FormatUrl("/matcheditions"), request, false, cb_result);
        }

    }
}
