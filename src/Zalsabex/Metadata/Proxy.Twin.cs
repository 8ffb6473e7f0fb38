/*
 * Fetches and searches music metadata over HTTP, returning every outcome through callbacks as
 * typed results rather than return values or exceptions. Public operations build a URL with
 * _FormatUrl, whose base comes from BaseUrl and which always carries the user, license and token
 * query parameters. They then send it through _Get or _Post, which authorize the request, decode
 * the binary reply with _Decode and map HTTP status codes to Status values. _LogResult wraps each
 * caller's callback so timing and outcome are logged before the caller sees the result.
 * GetMetadata and UpdateMetadata split large id lists into chunks sent in parallel and merge the
 * replies under a lock into one response.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;

using Base;
using Messaging;
using Zalsabex.ServiceProxies;
using Eldelin;
using Eldelin.Msg;
using Eldelin.Msg.Common;
using Eldelin.Msg.Metadata;

using Debug = Eldelin.Debug;

namespace Zalsabex.Metadata
{
    /// <summary>
    /// Typed success or failure value; the payload exists only on success, so Data throws
    /// InvalidOperationException whenever Status is anything but Success, and callers should check
    /// IsSuccess first.
    /// </summary>
    public sealed class MetadataResult<T> : MetadataResult
    {
        private T _data;
        public T Data
        {
            get
            {
                if (Status != MetadataStatus.Success)
                {
                    throw new InvalidOperationException();
                }
                return _data;
            }
        }

        public MetadataResult(MetadataStatus status,string errorstring):base(status,errorstring)
        {}

        /// <summary>
        /// Success results carry no error string, so ErrorString stays null for them.
        /// </summary>
        public MetadataResult(T data) : base(MetadataStatus.Success)
        {
            _data = data;
        }
    }

    /// <summary>
    /// Holds the status and optional error text shared by all typed results; IsError and IsSuccess
    /// are both derived from the single stored status and always disagree.
    /// </summary>
    public abstract class MetadataResult
    {
        private MetadataStatus _status;
        private string _errorstring;

        public bool IsError => _status != MetadataStatus.Success;
        public bool IsSuccess => _status == MetadataStatus.Success;
        public MetadataStatus Status => _status;
        public string ErrorString=> _errorstring;

        protected MetadataResult(MetadataStatus status, string errorstring) : 
            this(status)
        {
            _errorstring = errorstring;
        }

        protected MetadataResult(MetadataStatus status)
        {
            _status = status;
        }

    }

    public class Proxy
    {
        private const string DefaultBaseUrl = "https://metadataserver.musicvendor.example/md/";
        private const int ProtocolVersion   = 4;
        private const int DefaultTimeout    = 60 * 1000;

        /// <summary>
        /// Both flags are fixed once, when the type is initialized, from whether the command-line
        /// switch is present at all; its value is ignored.
        /// </summary>
        public static bool _trace = Eldelin.EldelinCommandLine.Get("metadatatrace") != null;
        public static bool _quiet = Eldelin.EldelinCommandLine.Get("metadataquiet") != null;

        private IAuthProvider _authprovider;
        public IAuthProvider AuthProvider
        {
            // An instance provider set to null falls back to the shared static default again.
            get { return _authprovider ?? DefaultAuthProvider; }
            set { _authprovider = value; }
        }

        public static IAuthProvider DefaultAuthProvider { get; set; } = new NullAuthProvider();
        public static string Environment;

        public static string OverrideBaseUrl     = null;
        public static string DefaultUrlParam     = null;

        public static string CmdLineBaseUrl = EldelinCommandLine.Get("metadataserver");

        /// <summary>
        /// Precedence is command-line URL, then the URL given to the constructor, then
        /// OverrideBaseUrl, then the built-in default. Only the command-line value is used as
        /// given; the other three have ProtocolVersion appended as text, so a base ending in "/md/"
        /// becomes ".../md/4".
        /// </summary>
        protected string BaseUrl()
        {
            string result = CmdLineBaseUrl ?? 
                             _localBaseUrl ?? 
                             (OverrideBaseUrl != null ? OverrideBaseUrl + ProtocolVersion : null) ?? 
                             (DefaultBaseUrl + ProtocolVersion);
            // The environment tag is inserted only into the constructor URL or the default, never
            // into an explicit override or command-line URL.
            if (!string.IsNullOrWhiteSpace(Environment) && OverrideBaseUrl == null && CmdLineBaseUrl == null)
            {
                try
                {
                    // When the host suffix is absent, IndexOf returns -1 and Insert throws
                    // ArgumentOutOfRangeException; the catch then leaves result unchanged, so the
                    // untagged URL is used.
                    result = result.Insert(result.IndexOf(".musicvendor.example", StringComparison.Ordinal), "-alpha");
                }
                catch (ArgumentOutOfRangeException)
                {
                    Log.WriteWarning("[metadata_proxy] Failed to create url for Environment {Environment}: '.musicvendor.example' not found in base url");
                }
                
            }
            return result;
        }
        private string _localBaseUrl;
        private string _baseUrl => BaseUrl();
        /// <summary>
        /// Percentage of GET requests to fail on purpose, read once at construction; 0 disables it.
        /// </summary>
        private int _fail_percent;

        /// <summary>
        /// The cache argument is not stored or used by this constructor.
        /// </summary>
        public Proxy(IHttpCache cache = null, string baseUrl = null)
        {
            if (baseUrl != null)
            {
                _localBaseUrl = baseUrl + ProtocolVersion;
            }

            var bit = Bits.Get("zalsabex.broker.core.metadata.proxy.network_drop_percent");
            _fail_percent = bit.GetInt(0);
        }

        /// <summary>
        /// queryData is a flat list of name/value pairs and must have even length, or
        /// queryData[i+1] indexes past the end. Pairs whose value is null are dropped. For example
        /// {"content_hash","abc"} on "/updategenres" yields base +
        /// "/updategenres?uid=…&amp;lid=…&amp;token=…&amp;content_hash=abc". The auth parameters
        /// always come first.
        /// </summary>
        private string _FormatUrl(string path, string[] queryData = null, string collection = null, bool trace = false)
        {
            var querydata = new List<string>();

            if (queryData != null)
            {
                for(var i = 0; i < queryData.Length; i += 2)
                {
                    if(queryData[i+1] != null)
                        querydata.Add(queryData[i] + "=" + queryData[i+1]);
                }
            }

            if (collection != null)
                querydata.Add("collection=" + collection);
            if (trace)
                querydata.Add("trace=1");
            if (DefaultUrlParam != null)
                querydata.Add(DefaultUrlParam);
            return querydata.Count > 0 ? 
                _baseUrl + path + "?" + AuthParams + "&" + string.Join("&", querydata) : 
                _baseUrl + path + "?" + AuthParams;
        }

        /// <summary>
        /// The expected type is tested first, then NotFound and InvalidArgument, before the general
        /// ErrorResponse. A reply of any other type becomes UnexpectedError, with the mismatch
        /// written to the debug log.
        /// </summary>
        private Result<T> _Decode<T>(ByteBuffer bs) where T : IMessage
        {
            var message = PELRAVIAMessageHelper.DecodeBinaryMessage(bs.Data);
            if (message is T t)
            {
                return new Result<T>(t);
            }
            else if (message is NotFoundErrorResponse)
            {
                return new Result<T>(Status.NotFound);
            }
            else if (message is InvalidArgumentErrorResponse)
            {
                return new Result<T>(Status.InvalidArgument);
            }
            else if (message is ErrorResponse errorResponse)
            {
                // A generic server error has its Message converted into a Status, so callers see
                // the server's own error text as the status.
                return new Result<T>((Status)errorResponse.Message);
            }
            else
            {
                Debug.WriteDebug("Expected {0}, Got {1}", typeof (T), message.GetType());
                return new Result<T>(Status.UnexpectedError);
            }
        }

        /// <summary>
        /// Returns a wrapper around cb_result. The stopwatch and request id start when the wrapper
        /// is made, so the logged time covers authorization, transfer and decoding. Interlocked
        /// keeps ids unique across concurrent requests.
        /// </summary>
        private ResultCallback<T> _LogResult<T>(string url, bool trace, ResultCallback<T> cb_result) where T : IMessage
        {
            Stopwatch sw = Stopwatch.StartNew();
            long request_id = Interlocked.Increment(ref _request_id);
            if (!_quiet)
            {
                Debug.WriteTrace("[metadatasvc] REQ [{0}] {1}", request_id, Base.EasyHttp.SanitizeUrl(url));
            }

            return r =>
            {
                // Any exception thrown while logging is swallowed so that cb_result below is still
                // called exactly once.
                try
                {
                    sw.Stop();
                    if (r.IsSuccess)
                    {
                        if (_trace)
                        {
                            Debug.WriteTrace("[metadatasvc] GOT [{0}] ({1}ms) {2}", request_id, sw.ElapsedMilliseconds, r.Value.ToString());
                        }
                        else if(!_quiet)
                        {
                            Debug.WriteTrace("[metadatasvc] GOT [{0}] ({1}ms) {2}: {3}", request_id, sw.ElapsedMilliseconds, r.Value.GetType().FullName, _GetIdString(r.Value));
                        }
                    }
                    else if (r.Status == Status.NotFound)
                    {
                        if (!_quiet)
                        {
                            Debug.WriteTrace("[metadatasvc] NOTFOUND [{0}] {3} ({1}ms) {2}", request_id, sw.ElapsedMilliseconds, r.Status, Base.EasyHttp.SanitizeUrl(url));
                        }
                    }
                    else
                    {
                        // Failures other than NotFound are warned about even in quiet mode.
                        Debug.WriteWarning("[metadatasvc] FAIL [{0}] {3} ({1}ms) {2}", request_id, sw.ElapsedMilliseconds, r.Status, Base.EasyHttp.SanitizeUrl(url));
                    }
                }
                catch
                {
                }

                cb_result(r);
            };
        }

        private string AuthParams => 
            string.Format("uid={0}&lid={1}&token={2}", 
                                 Debug.UserId, 
                                 Debug.LicenseId, 
                                 Debug.Token);

        /// <summary>
        /// Being async void, this cannot report to its caller by return or exception; every outcome
        /// must go through cb_result.
        /// </summary>
        private async void _Get<T>(string url, bool trace, ResultCallback<T> cb_result) where T : IMessage
        {
            // simulate network drops so that failure handling gets exercised
            if ((_fail_percent != 0) && (new Random().Next(0,100) < _fail_percent))
            {
                Debug.WriteDebug("[metadatasvc] request returning error due to bit zalsabex.broker.core.metadata.proxy.network_drop_percent");
                cb_result(new Result<T>((Status)"TestingError"));
                return;
            }
                
            cb_result = _LogResult(url, trace, cb_result);
              
            var httpparams = 
                new EasyHttp.Params {
                    Url = url, 
                    Trace = trace,
                    UserAgent = UserAgentStrings.ZalsabexInternal, }; 

            // If authorization fails, the request is still sent, only without the Authorization
            // and Date headers.
            var ares = await AuthProvider.Authorize("GET", url, null, null);
            if (ares.IsSuccess)
            {
                httpparams.Authorization = ares.AuthorizationHeader;
                httpparams.Date = ares.DateHeader;               
            }

            using (IHttpResult hres = await EasyHttp.QueryAsync(HttpMethod.Get, httpparams))
            {
                if (hres.StatusCode == 200)
                {
                    // cb_result is called outside the try so that an exception thrown by the
                    // caller's callback is not caught and reported as a second, UnexpectedError
                    // result.
                    Result<T> result;
                    try
                    {
                        var bs = await hres.GetByteBufferAsync();
                        result = _Decode<T>(bs);
                    }
                    catch
                    {
                        cb_result(new Result<T>(Status.UnexpectedError));
                        return;
                    }
                    cb_result(result);
                }
                else if (hres.StatusCode == 404)
                {
                    cb_result(Status.NotFound);
                }
                else if ((hres.StatusCode == 401) || (hres.StatusCode == 403))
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
        /// The message is sent as a multipart body with a single part named "fsebin". A null
        /// request produces an empty body.
        /// </summary>
        private async void _Post<T>(string url, IMessage request, bool trace, ResultCallback<T> cb_result)
            where T : IMessage
        {                
            // The boundary is the current tick count in hex.
            var boundary = "_=" + DateTime.Now.Ticks.ToString("x");
            var contenttype = "multipart/form-data; boundary=" + boundary;
            using var ms = new ByteBufferStream();


            if (request != null)
            {
                var bs = PELRAVIAMessageHelper.ToByteBuffer(request);
                ms.Append(Encoding.UTF8.GetBytes("--" + boundary + "\r\n"));
                ms.Append(Encoding.UTF8.GetBytes("Content-Disposition: form-data; name=\"fsebin\"; filename=\"fsebin\";\r\n"));
                ms.Append(Encoding.UTF8.GetBytes("\r\n")); // end form data headers
                ms.Append(bs);
                ms.Append(Encoding.UTF8.GetBytes("\r\n"));  // end the data
                ms.Append(Encoding.UTF8.GetBytes("--" + boundary + "--\r\n"));     // end the request
            }

            // calculate the content hash before setting up the request (we use the stream to count the length and create the array)
            var contenthash = AuthProviderUtils.ContentHash(ms.Buffer);
            
            cb_result = _LogResult(url, trace, cb_result);

            var httpparams = new EasyHttp.Params() {
                Url = url, 
                Trace = trace,
                UserAgent = UserAgentStrings.ZalsabexInternal, };


            // do this just before sending it so the nonce is newer
            var ares = await AuthProvider.Authorize("POST", url, contenthash, contenttype);
            if (ares.IsSuccess)
            {
                httpparams.Authorization = ares.AuthorizationHeader;
                httpparams.Date = ares.DateHeader;
            }

            httpparams.Content = EasyHttp.ContentFromBytes(ms.Buffer.ToArray(), 0, -1, contenttype);
            using (IHttpResult hres = await EasyHttp.QueryAsync(HttpMethod.Post, httpparams))
            {
                if (hres.StatusCode == 200)
                {
                    Result<T> result;
                    try
                    {
                        ByteBuffer bs = await hres.GetByteBufferAsync();
                        result = _Decode<T>(bs);
                    }
                    catch
                    {
                        cb_result(new Result<T>(Status.UnexpectedError));
                        return;
                    }
                    cb_result(result);
                }
                else if (hres.StatusCode == 404)
                {
                    cb_result(Status.NotFound);
                }
                else if ((hres.StatusCode == 401) || (hres.StatusCode == 403))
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
        /// Produces repeated name/value pairs for _FormatUrl. Two ids give {name, e1, name, e2},
        /// which becomes "name=e1&amp;name=e2". values is enumerated twice, once by Count() and
        /// once by foreach, so it must yield the same items both times.
        /// </summary>
        private string[] _MakeArrayArg(string name, IEnumerable<Sooid> values)
        {
            string[] result = new string[values.Count()*2];
            int i = 0;
            foreach(Sooid sid in values)
            {
                result[i*2]   = name;
                result[i*2+1] = Sooid.Encode(sid);
                i++;
            }

            return result;
        }
        
        /// <summary>
        /// Returns the encoded ids of the known message types for compact logging. Lite lists are
        /// comma-joined, and any other type returns null.
        /// </summary>
        private static string _GetIdString(IMessage m)
        {
            if (m is AlbumData ad)
                return ad.Album.AlbumId.Encode();

            if(m is TrackData td)
                return td.Track.TrackId.Encode();

            if(m is PerformerData pd)
                return pd.Performer.PerformerId.Encode();

            if(m is PerformanceData pf)
                return pf.Performance.PerformanceId.Encode();

            if(m is WorkData wd)
                return wd.Work.WorkId.Encode();

            if (m is AlbumLitesData ald)
                return string.Join(", ", ald.Albums.Select(o => o.AlbumId.Encode()));

            if (m is TrackLitesData tld)
                return string.Join(", ", tld.Tracks.Select(o => o.TrackId.Encode()));

            if(m is PerformerLitesData pld)
                return string.Join(", ", pld.Performers.Select(o => o.PerformerId.Encode()));

            if(m is PerformanceLitesData pfld)
                return string.Join(", ", pfld.Performances.Select(o => o.PerformanceId.Encode()));

            if(m is WorkLitesData wld)
                return string.Join(", ", wld.Works.Select(o => o.WorkId.Encode()));

            return null;
        }

        /// <summary>
        /// Calls cb_result exactly once: either with the merged response after every chunk
        /// succeeds, or with the first failure. An empty id list completes immediately, on the
        /// calling thread, with an empty response.
        /// </summary>
        public void GetMetadata(IEnumerable<Sooid> metadataids, ResultCallback<GetMetadataResponse> cb_result, string mode = null, bool? overridetrace = false)
        {
            // For example, 250 ids in three chunks take left from 1 to 4. Replies may arrive while
            // the loop is still running, but the extra 1 keeps left above zero until the final
            // done() below. So cb_result cannot fire before every chunk has been sent and
            // answered.
            int left = 1; // bias by 1 so we cant call the cb_result before all our outstanding requests are satisfied
            bool failed = false;
            var response = new GetMetadataResponse();
            var done = new Action(() =>
            {
                if(Interlocked.Decrement(ref left) == 0)
                    cb_result(response);
            });

            foreach (var chunk in metadataids.ToList().Partition(100))
            {
                Interlocked.Increment(ref left);
                // A null mode value makes _FormatUrl drop the mode pair entirely.
                var query = _FormatUrl("/getmetadata", new[] { "mode", mode }.Concat(_MakeArrayArg("metadataid[]", chunk)).ToArray());
                _Get<GetMetadataResponse>(query, false, result =>
                {
                    if (result.IsSuccess)
                    {
                        // Chunk replies arrive concurrently, so appends to the shared Objects list
                        // are serialized on response.
                        lock (response)
                            response.Objects.AddAll(result.Value.Objects);
                        done();
                    }
                    // once you fail any chunk, the whole request just fails.
                    else
                    {
                        // A failed chunk never decrements left, so later successes cannot reach
                        // zero and deliver a partial response. The failed flag, checked under the
                        // lock, lets only the first failure be reported.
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

            // Releases the bias taken at the start; if every chunk has already answered, this call
            // delivers the response.
            done();
        }

        public void UpdateMetadata(IEnumerable<Sooid> metadataids, ResultCallback<UpdateMetadataResponse> cb_result, bool? overridetrace = false)
        {
            int left = 1; // again, biased to make sure everything stays until we are done.
            bool failed = false;
            var response = new UpdateMetadataResponse();
            var done = new Action(() =>
            {
                if(Interlocked.Decrement(ref left) == 0)
                {
                    // Chunks may return the same entry more than once, so only one hash is kept
                    // per MetadataId before delivery.
                    response.MetadataContentHash = response.MetadataContentHash.Distinct(x => x.MetadataId).ToList();
                    cb_result(response);
                }
            });

            foreach (var chunk in metadataids.ToList().Partition(100))
            {
                Interlocked.Increment(ref left);
                var query = _FormatUrl("/updatemetadata", _MakeArrayArg("metadataid[]",chunk));
                _Get<UpdateMetadataResponse>(query, false, result =>
                {
                    if (result.IsSuccess)
                    {
                        lock (response)
                            response.MetadataContentHash.AddAll(result.Value.MetadataContentHash);
                        done();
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

            done();
        }

        public void UpdateGenres(string content_hash, ResultCallback<GenresUpdate> cb_result)
        {
            const bool trace = false;
            // Without a content hash, no query parameter is added.
            var query = _FormatUrl("/updategenres", content_hash != null ? new[] { "content_hash", content_hash } : new string[0]);
            _Get(query, trace, cb_result);
        }

        /// <summary>
        /// The search and edition calls POST their request message to a URL that carries only the
        /// auth and default parameters.
        /// </summary>
        public void AutomaticSearch(AutomaticSearchRequest request, ResultCallback<LiteMetadata> cb_result)
        {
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

        /// <summary>
        /// Shared by all requests on this instance and advanced only through Interlocked.Increment
        /// in _LogResult.
        /// </summary>
        private long _request_id;
    }

    /// <summary>
    /// Pairs a response status with an optional message; Data is null unless one is supplied, and
    /// neither can change after construction.
    /// </summary>
    public class ServiceResponse
    {
        public ResponseStatus Status { get; private set; }
        public IMessage Data { get; private set; } //used to carry the resulting message back to the client based on a query

        public ServiceResponse(ResponseStatus s, IMessage d = null)
        {
            Status = s;
            Data = d;
        }

    }
}
