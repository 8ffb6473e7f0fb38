/*
 * Exposes a Google Drive account as a path-based file system over the Drive v2 REST API, using
 * OAuth 2 tokens kept in two fields. The refresh token persists through Init and Credentials. The
 * access token is fetched on demand; whenever a request gets 401 it is cleared and renewed by a
 * refresh, and the same request is sent again. Directory handles carry a slash path and, once
 * resolved, a Drive file id; LazyBuild turns a path into an id by looking up each segment by
 * title, starting from root. Uploads open a resumable session and send the stream in chunks of at
 * most 1 MiB with retries and backoff, while empty files go up in one multipart request.
 */
using System;
using System.IO;
using System.Net;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Base;
using Eldelin;
using Zalsabex.JSONExtensions;
using System.Net.Http;
using System.Net.Http.Headers;

namespace Zalsabex.FileSystem {
    /// <summary>
    /// Every operation returns a Result with a Status instead of throwing for expected failures.
    /// Most catch WebException as NetworkError and any other exception as UnexpectedError. Handles
    /// passed in as IFileSystemDir are cast to GoogleDriveFileSystemDir, so they must come from
    /// this class.
    /// </summary>
    internal class GoogleDriveFileSystem : IFileSystemOAuthService, IFileSystemService, IDisposable {
        /// <summary>
        /// Client id sent URL-encoded in the consent URL and in both token requests; SECRET goes
        /// only into the token requests.
        /// </summary>
        private const string KEY = "YOUR_CLIENT_ID.apps.googleusercontent.com";
        private const string SECRET = "YOUR_CLIENT_SECRET";

        /// <summary>
        /// Short-lived bearer token put on every Drive request. It stays null or empty until a
        /// refresh or FinishOAuth sets it, and Credentials never writes it out.
        /// </summary>
        string _accesstoken;
        /// <summary>
        /// Long-lived token from which new access tokens are obtained. Its presence alone decides
        /// LoggedIn, and it is the only value Init reads and Credentials writes.
        /// </summary>
        string _refreshtoken;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize (this);
        }

        /// <summary>
        /// Standard dispose pattern; the class holds no handles of its own, so this virtual
        /// overload does nothing unless a subclass adds work.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        public GoogleDriveFileSystem(){
        }

        /// <summary>
        /// A null string means no saved credentials and counts as success, leaving LoggedIn false.
        /// Any exception while decoding the JSON or reading refreshtoken returns false instead of
        /// propagating. Only the refresh token is restored, so the first request afterwards gets
        /// its access token through _CheckInitialAuth or the 401 retry path.
        /// </summary>
        public bool Init(string creds) {
            if(creds==null) {
                return true;
            }
            try {
                var json = JSON.JsonDecode(creds);
                _refreshtoken = json.GetString("refreshtoken");
                return true;
            }catch{
                return false;
            }
        }

        /// <summary>
        /// Serializes the refresh token into the same one-key JSON shape that Init reads, so the
        /// value round-trips through saved settings.
        /// </summary>
        public string Credentials {
            get {
                return "{ \"refreshtoken\": \""+_refreshtoken+"\" }";
            }
        }

        /// <summary>
        /// Makes a HttpWebRequest cancellable. The registration aborts the request when the token
        /// fires, which makes the pending call fail with a WebException; that exception is rethrown
        /// as OperationCanceledException. The check after the await covers a cancel that arrives
        /// once the response is already back. Disposing the registration at the end of the using
        /// block stops a later cancel from aborting a finished request.
        /// </summary>
        public async Task<HttpWebResponse> GetResponseAsync(HttpWebRequest request, CancellationToken ct) {
            using (ct.Register(request.Abort, false)) {
                try	{
                    var response = await request.GetResponseAsync();
                    ct.ThrowIfCancellationRequested();
                    return (HttpWebResponse) response;
                }
                catch(WebException ex)	{
                    if (ct.IsCancellationRequested){
                        throw new OperationCanceledException(ex.Message, ex, ct);
                    }
                    throw;
                }
            }
        }

        /// <summary>
        /// True once a refresh token is known, even before any access token exists. RefreshToken
        /// and FinishOAuth clear the token on unexpected failures, which turns this false.
        /// </summary>
        public bool LoggedIn {
            get {
                return _refreshtoken!=null;
            }
        }

        /// <summary>
        /// Raised when a request is rejected with 401 and refreshing the access token also fails;
        /// handlers run synchronously on the calling thread.
        /// </summary>
        public event Action NotLoggedIn;
        private void OnNotLoggedIn() {
            if ( NotLoggedIn != null) {
                NotLoggedIn();
            }
        }

        /// <summary>
        /// Builds the consent page address for the user to open. The out-of-band redirect makes the
        /// service show the authorization code to the user, who then passes it to FinishOAuth. The
        /// requested scope is full Drive access.
        /// </summary>
        public string RequestOAuthUrl() {
            return String.Format("https://accounts.google.com/o/oauth2/auth?client_id={0}&response_type=code&scope=https://www.googleapis.com/auth/drive&redirect_uri=urn:ietf:wg:oauth:2.0:oob", UrlEncoding.Encode(KEY));
        }

        /// <summary>
        /// Exchanges the authorization code for both tokens with a form-encoded POST. Any status
        /// from 400 up is reported as Unauthorized, for example an expired or already used code.
        /// Other non-200 codes, such as a 3xx, count as NetworkError. Only a 200 body is parsed,
        /// and both token fields are replaced from it.
        /// </summary>
        public async Task<Result> FinishOAuth(string code, CancellationToken canceltoken) {
            try {
                using (var client = new HttpClient()) {
                    using (var req = new HttpRequestMessage(HttpMethod.Post, "https://www.googleapis.com/oauth2/v3/token")) {
                        req.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                        // The redirect_uri must match the one in RequestOAuthUrl, because the
                        // token endpoint checks it against the one used to issue the code.
                        StringContent body = new StringContent(String.Format("code={0}&grant_type=authorization_code&client_id={1}&client_secret={2}&redirect_uri=urn:ietf:wg:oauth:2.0:oob", code, UrlEncoding.Encode(KEY), UrlEncoding.Encode(SECRET)));
                        body.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
                        req.Content = body;

                        using (var response = await client.SendAsync (req, canceltoken)) {
                            var message=await response.Content.ReadAsStringAsync();
                            if((int)response.StatusCode>=400) {
                                return new Result(Status.Unauthorized, "Received status doing POST /oauth2/v3/token: " + (int)response.StatusCode + " | BODY: " + message);
                            } else if(response.StatusCode!=HttpStatusCode.OK) {
                                return new Result(Status.NetworkError, "Received status doing POST /oauth2/v3/token: " + (int)response.StatusCode + " | BODY: " + message);
                            } else {
                                var json = JSON.JsonDecode(message);

                                _accesstoken = json.GetString("access_token");
                                _refreshtoken = json.GetString("refresh_token");
                                return Status.Success; 
                            }
                        }				
                    }
                }
            }catch(WebException e) {
                return new Result(Status.NetworkError, "WebException: " + e);
            } catch(Exception e) {
                // A failure other than a WebException, such as a reply that cannot be decoded,
                // clears both tokens, so LoggedIn turns false and no half-set token pair remains.
                _accesstoken=null;
                _refreshtoken=null;
                return new Result(Status.UnexpectedError, e.ToString());
            }
        }

        /// <summary>
        /// Verifies the session by reading the root folder's metadata, which runs the full 401,
        /// refresh and resend path of _GetInfoById. The metadata itself is dropped and only the
        /// status is kept.
        /// </summary>
        public async Task<Result> CheckAuth(CancellationToken canceltoken) {
            return new Result(await _GetInfoById("root", canceltoken));
        }

        /// <summary>
        /// Clears the access token first so a failed refresh leaves no stale bearer behind, then
        /// reports only whether the refresh succeeded. Callers loop back and resend their request
        /// when it returns true.
        /// </summary>
        private async Task<bool> _RetryLogin(CancellationToken canceltoken) {
            _accesstoken=null;
            var result=await RefreshToken(canceltoken);
            return result.IsSuccess;
        }

        /// <summary>
        /// Trades the refresh token for a new access token and returns the whole decoded reply. The
        /// reply is decoded whatever its status, so any failure to decode it or read access_token
        /// lands in the general catch. That catch clears both tokens and reports NotLoggedIn. A
        /// WebException leaves the tokens in place and reports NetworkError, so a network failure
        /// does not log the user out.
        /// </summary>
        public async Task<Result<JDictionary>> RefreshToken(CancellationToken canceltoken) {
            try {
                using (var client = new HttpClient()) {
                    using (var req = new HttpRequestMessage(HttpMethod.Post, "https://www.googleapis.com/oauth2/v3/token")) {
                        req.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                        StringContent body = new StringContent(String.Format("refresh_token={0}&grant_type=refresh_token&client_id={1}&client_secret={2}", _refreshtoken, UrlEncoding.Encode(KEY), UrlEncoding.Encode(SECRET)));
                        body.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
                        req.Content = body;

                        using (var response = await client.SendAsync (req, canceltoken)) {
                            string message=await response.Content.ReadAsStringAsync();

                            var json = JSON.JsonDecode(message);
                            _accesstoken = json.GetString("access_token");
                            return (JDictionary)json; 
                        }				
                    }
                }
            } catch(WebException e) {
                return new Result<JDictionary>(Status.NetworkError, "WebException: " + e);
            } catch(Exception x) {
                _accesstoken=null;
                _refreshtoken=null;
                return new Result<JDictionary>(Status.NotLoggedIn, x.ToString());
            }
        }

        /// <summary>
        /// Fetches one item's full metadata record by id; "root" is accepted as the id of the top
        /// folder. The loop exists only for the 401 case: after a successful refresh it sends the
        /// request again with the new token, and every other outcome returns. 404 maps to NotFound,
        /// and any other non-200 maps to NetworkError with the body attached.
        /// </summary>
        private async Task<Result<JDictionary>> _GetInfoById(string id, CancellationToken canceltoken) {
            try {
                while(true) {
                    using (var client = new HttpClient()) {
                        using (var req = new HttpRequestMessage(HttpMethod.Get, "https://www.googleapis.com/drive/v2/files/" + id)) {
                            req.Headers.Add ("Authorization", "Bearer " + _accesstoken);
                            req.Headers.Accept.Add (new MediaTypeWithQualityHeaderValue ("application/json"));

                            using (var response = await client.SendAsync (req, canceltoken)) {
                                string message=await response.Content.ReadAsStringAsync();
                                // 401 covers both an expired access token and the null one held
                                // before the first refresh, which goes out as a bare "Bearer "
                                // header; both lead to one refresh and a resend.
                                if(response.StatusCode==HttpStatusCode.Unauthorized) {
                                    if(await _RetryLogin(canceltoken)) {
                                        continue;
                                    }
                                    OnNotLoggedIn();
                                    return Status.NotLoggedIn;
                                } else if(response.StatusCode==HttpStatusCode.NotFound) {
                                    return new Result<JDictionary>(Status.NotFound, "ID Not Found: " + id);
                                } else if(response.StatusCode!=HttpStatusCode.OK) {
                                    return new Result<JDictionary>(Status.NetworkError, "Received status doing GET /drive/v2/files/ID: " + (int)response.StatusCode + " | BODY: " + message);
                                } else {
                                    // The as cast yields null when the body is not a JSON object,
                                    // so a success result can carry a null value.
                                    return JSON.JsonDecode(message) as JDictionary;
                                }
                            }
                        }
                    }
                }
            }catch(WebException e) {
                return new Result<JDictionary>(Status.NetworkError, "WebException: " + e);
            } catch(Exception e) {
                return new Result<JDictionary>(Status.UnexpectedError, e.ToString());
            }
        }

        /// <summary>
        /// Finds a child of parent by exact title, after resolving the parent's id through
        /// LazyBuild. The query excludes trashed items and asks for one result, so when several
        /// children share a title only the first one returned is seen. An empty items list becomes
        /// NotFound, the same as a 404 on the parent id. Callers use the returned child entry only
        /// for its id, and get type and title from a follow-up _GetInfoById.
        /// </summary>
        private async Task<Result<JDictionary>> _GetInfoByName(IFileSystemDir parent_, string name, CancellationToken canceltoken) {
            try {
                var parent = (GoogleDriveFileSystemDir)parent_;

                // LazyBuild returns at once when parent already has an id. That is why its own
                // calls back into this method, on handles built with an id, stop after one level.
                var lbresult=await LazyBuild(parent, canceltoken);
                if(!lbresult.IsSuccess) {
                    return new Result<JDictionary>(lbresult);
                }

                while(true) {
                    using (var client = new HttpClient()) {
                        // For the name report, the decoded query reads: trashed = false and title
                        // = "report". The name is URL-encoded and wrapped in encoded double
                        // quotes.
                        using (var req = new HttpRequestMessage(HttpMethod.Get, "https://www.googleapis.com/drive/v2/files/" + parent.Id + "/children?maxResults=1&q=trashed+%3D+false+and+title+%3D+%22" + UrlEncoding.Encode(name) + "%22")) {
                            req.Headers.Add ("Authorization", "Bearer " + _accesstoken);
                            req.Headers.Accept.Add (new MediaTypeWithQualityHeaderValue ("application/json"));

                            using (var response = await client.SendAsync (req, canceltoken)) {
                                var message=await response.Content.ReadAsStringAsync();
                                if(response.StatusCode==HttpStatusCode.Unauthorized) {
                                    if(await _RetryLogin(canceltoken)) {
                                        continue;
                                    }
                                    OnNotLoggedIn();
                                    return Status.NotLoggedIn;
                                } else if(response.StatusCode==HttpStatusCode.NotFound) {
                                    return new Result<JDictionary>(Status.NotFound, (string.Format("ID/Name Not Found: {0}/{1}", parent.Id, name)));
                                } else if(response.StatusCode!=HttpStatusCode.OK) {
                                    return new Result<JDictionary>(Status.NetworkError, "Received status doing GET /drive/v2/files/ID/children: " + (int)response.StatusCode + " | BODY: " + message);
                                } else {
                                    var json = JSON.JsonDecode(message);
                                    var items = json.GetList("items");

                                    if(items.Count==0) {
                                        return new Result<JDictionary>(Status.NotFound, (string.Format("ID/Name Not Found: {0}/{1}", parent.Id, name)));
                                    } else {
                                        return items[0] as JDictionary; 
                                    }
                                }
                            }
                        }
                    }
                }
            }catch(WebException e) {
                return new Result<JDictionary>(Status.NetworkError, "WebException: " + e);
            } catch(Exception e) {
                return new Result<JDictionary>(Status.UnexpectedError, e.ToString());
            }
        }

        /// <summary>
        /// Turns backslashes into forward slashes so that Windows-style paths split and combine the
        /// same way. Nothing else changes, so doubled or trailing slashes are kept.
        /// </summary>
        private static string NormalizePath(string fullpath) {
            return fullpath.Replace("\\","/");
        }

        /// <summary>
        /// Joins with at most one added slash. "docs" and "a.txt" give "docs/a.txt", "docs/" and
        /// "a.txt" give the same, and docs\sub and "x" give "docs/sub/x". A leading slash on name
        /// is kept, so "docs" and "/x" give "docs//x". Later splitting tolerates that, because
        /// empty segments are dropped.
        /// </summary>
        private static string PathCombine(string dir, string name) {
            dir=NormalizePath(dir);
            name=NormalizePath(name);

            if(!dir.EndsWith("/")) {
                return dir + "/" + name;
            } else {
                return dir + name;
            }
        }

        /// <summary>
        /// Fetches an access token only when none is held yet, as right after Init. An existing
        /// token is used as is until a request returns 401. Calling this before the first request
        /// saves one 401 round trip.
        /// </summary>
        private async Task<Result> _CheckInitialAuth(CancellationToken canceltoken) {
            if(string.IsNullOrEmpty(_accesstoken)) {
                return await RefreshToken(canceltoken);
            } else {
                return Status.Success;
            }
        }

        /// <summary>
        /// Sends one byte range of src to the resumable session URL in key with a PUT. src must be
        /// seekable, since its Position is set to offset and its Length is sent as the total.
        /// Request body buffering is off, so the bytes written must match ContentLength. The loop
        /// copies up to chunksize bytes in 32 KiB pieces and stops early if the stream ends.
        /// </summary>
        private async Task<Result> AddChunk(string key, Stream src, long offset, long chunksize, CancellationToken canceltoken) {
            var request = WebRequest.Create(key) as HttpWebRequest;
            
            request.Method = "PUT";
            request.ContentType= "application/octet-stream";
            request.Accept="application/json";
            request.ContentLength = chunksize; 
            request.Headers.Add ("Authorization", "Bearer " + _accesstoken);
            // Example: offset 1048576, chunksize 1048576 and a 3000000-byte source give bytes
            // 1048576-2097151/3000000. Math.Max keeps the end at 0 rather than -1 when offset and
            // chunksize are both 0.
            request.Headers.Add ("Content-Range", string.Format("bytes {0}-{1}/{2}",offset, Math.Max(0,offset+chunksize-1), src.Length));
            request.AllowWriteStreamBuffering=false;

            using(var ostream = await request.GetRequestStreamAsync()) {
                byte[] buf = new byte[32768];
                src.Position = offset;
                long len = chunksize;
                while (len > 0) {
                    int read = await src.ReadAsync(buf,0,(int)Math.Min(len,buf.Length),canceltoken);
                    if (read > 0) {
                        await ostream.WriteAsync (buf,0,read,canceltoken);
                        len -= read;
                    } else {
                        break;
                    }
                }
            }

            try {
                using (var response = await GetResponseAsync (request, canceltoken)) {
                    // 200 or 201 means this chunk completed the file.
                    if(response.StatusCode==HttpStatusCode.OK || response.StatusCode==HttpStatusCode.Created) {
                        // done
                        return Status.Success;
                    } else {
                        string error="";
                        try {
                            using(var respstream = new StreamReader(response.GetResponseStream())) {
                                error = respstream.ReadToEnd ();
                            }
                        }catch {}
                        return new Result(Status.NetworkError, "Received status doing PUT on " + key + ": " + (int)response.StatusCode + " | BODY: " + error);
                    }
                }
            } catch (WebException e) {
                var response = e.Response as HttpWebResponse;

                // HttpWebRequest raises statuses outside 2xx as WebException. The resumable
                // protocol's 308 therefore arrives here; it means the session accepted the chunk
                // and waits for more, so it counts as success.
                if(response!=null && response.StatusCode == (HttpStatusCode)308) {			
                    return Status.Success;
                }

                // Reads the error body if there is one; a failure while reading it is ignored so
                // that the status report still goes out.
                string error="";
                try {
                    if(e.Response!=null) {
                        using(var respstream = new StreamReader(e.Response.GetResponseStream())) {
                            error = respstream.ReadToEnd ();
                        }
                    }
                }catch {}
                return new Result(Status.NetworkError, "Received status doing PUT on " + key + ": " + (int)response.StatusCode + " | BODY: " + error);
            } catch(Exception e) {
                return new Result(Status.UnexpectedError, e.ToString());
            }
        }

        /// <summary>
        /// Opens a resumable upload session and sends no file bytes itself. The JSON body carries
        /// the new file's title, type and parent folder, and the X-Upload headers announce the type
        /// and total byte count still to come. On 200 it returns the session URL from the Location
        /// header, and AddChunk PUTs every chunk to that URL. The loop repeats only after a 401
        /// followed by a successful refresh.
        /// </summary>
        private async Task<Result<string>> StartChunk(string parentid, string name, long length, CancellationToken canceltoken) {
            try {
                while(true) {
                    using (var client = new HttpClient()) {
                        using (var req = new HttpRequestMessage(HttpMethod.Post, "https://www.googleapis.com/upload/drive/v2/files?uploadType=resumable")) {
                            req.Headers.Add ("Authorization", "Bearer " + _accesstoken);
                            req.Headers.Add ("X-Upload-Content-Type", "application/octet-stream");
                            req.Headers.Add ("X-Upload-Content-Length", length.ToString());
                            req.Headers.Accept.Add (new MediaTypeWithQualityHeaderValue ("application/json"));

                            var jbody = new JDictionary(){
                                {"mimeType", "application/octet-stream"},
                                {"title",name},
                                {"parents", new JList(){new JDictionary{{"id",parentid}}}}
                            };
                            StringContent body = new StringContent(jbody.ToOneLine());
                            body.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                            req.Content = body;


                            using (var response = await client.SendAsync (req, canceltoken)) {
                                var message=await response.Content.ReadAsStringAsync();
                                if(response.StatusCode==HttpStatusCode.Unauthorized) {
                                    if(await _RetryLogin(canceltoken)) {
                                        continue;
                                    }
                                    OnNotLoggedIn();
                                    return Status.NotLoggedIn;
                                }
                                if(response.StatusCode!=HttpStatusCode.OK) {
                                    return new Result<string>(Status.NetworkError, "Received status doing POST /upload/drive/v2/files?uploadType=resumable: " + (int)response.StatusCode + " | BODY: " + message);
                                }
                                return new Result<string>(response.Headers.Location.ToString());
                            }
                        }
                    }
                }
            }catch(WebException e) {
                return new Result<string>(Status.NetworkError, "WebException: " + e);
            } catch(Exception e) {
                return new Result<string>(Status.UnexpectedError, e.ToString());
            }
        }

        /// <summary>
        /// Creates a zero-byte file in one multipart request. PutFile uses it for empty sources
        /// instead of a resumable session. The first part holds the same metadata StartChunk sends,
        /// and the second is an empty octet-stream body.
        /// </summary>
        private async Task<Result> CreateEmptyFile(string parentid, string name, CancellationToken canceltoken) {
            try {
                while(true) {
                    using (var client = new HttpClient()) {
                        using (var req = new HttpRequestMessage(HttpMethod.Post, "https://www.googleapis.com/upload/drive/v2/files?uploadType=multipart")) {
                            req.Headers.Add ("Authorization", "Bearer " + _accesstoken);
                            req.Headers.Accept.Add (new MediaTypeWithQualityHeaderValue ("application/json"));
                            
                            var jbody = new JDictionary(){
                                {"mimeType", "application/octet-stream"},
                                {"title",name},
                                {"parents", new JList(){new JDictionary{{"id",parentid}}}}
                            };

                            // Part order matters here: metadata first, then the media part.
                            MultipartContent multi = new MultipartContent();
                            StringContent part1 = new StringContent(jbody.ToOneLine()); 
                            part1.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                            multi.Add(part1);
                            StringContent body = new StringContent("");
                            body.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                            multi.Add(body);
                            req.Content = multi;

                            using (var response = await client.SendAsync (req, canceltoken)) {
                                var message=await response.Content.ReadAsStringAsync();
                                if(response.StatusCode==HttpStatusCode.Unauthorized) {
                                    if(await _RetryLogin(canceltoken)) {
                                        continue;
                                    }
                                    OnNotLoggedIn();
                                    return Status.NotLoggedIn;
                                }
                                if(response.StatusCode!=HttpStatusCode.OK) {
                                    return new Result<string>(Status.NetworkError, "Received status doing POST /upload/drive/v2/files?uploadType=multipart: " + (int)response.StatusCode + " | BODY: " + message);
                                }
                                return Status.Success;
                            }
                        }
                    }
                }
            }catch(WebException e) {
                return new Result<string>(Status.NetworkError, "WebException: " + e);
            } catch(Exception e) {
                return new Result<string>(Status.UnexpectedError, e.ToString());
            }
        }

        /// <summary>
        /// Makes an unresolved handle that stores only the normalized path, with Id left null until
        /// LazyBuild looks it up. No request is made here, so a missing path only shows up on first
        /// use.
        /// </summary>
        public IFileSystemDir GetDir(string fullpath) {
            var result = new GoogleDriveFileSystemDir {
                Path = NormalizePath(fullpath),
                Service = this
            };
            return result;
        }

        /// <summary>
        /// Resolves dir.Path to a Drive id by walking from root and looking up each segment by
        /// title, then caches the id in dir.Id so later calls return at once. Example: "a/b" splits
        /// into a and b, giving root, then the id of a, then the id of b. An empty path or "/" has
        /// no segments and resolves to root. The first missing segment returns its NotFound result
        /// and leaves dir.Id null, so a later call tries again.
        /// </summary>
        private async Task<Result> LazyBuild(GoogleDriveFileSystemDir dir, CancellationToken canceltoken) {
            if(dir.Id==null) {
                var splitdir = dir.Path.Split(new char[]{'/','\\'}, StringSplitOptions.RemoveEmptyEntries);
                var currentdir = new GoogleDriveFileSystemDir {
                    Id = "root",
                    Service = this
                };

                foreach(var name in splitdir) {
                    var result = await _GetInfoByName(currentdir, name, canceltoken);
                    if(!result.IsSuccess) {
                        return result;
                    }
                    currentdir = new GoogleDriveFileSystemDir {
                        Id = result.Value.GetString("id"),
                        Service = this
                    };


                }
                dir.Id=currentdir.Id;
            }
            return Status.Success;
        }

        /// <summary>
        /// Combines with the parent's Path, not its Id, and leaves the new handle unresolved until
        /// LazyBuild runs on it.
        /// </summary>
        public IFileSystemDir GetDir(IFileSystemDir parent_, string name) {
            var parent = (GoogleDriveFileSystemDir)parent_;
            var result = new GoogleDriveFileSystemDir {
                Path = PathCombine(parent.Path, name),
                Service = this
            };
            return result;
        }

        /// <summary>
        /// Answers with the entry type using two requests: the title lookup gives only the id, and
        /// the full record by id gives the mimeType. The folder mime type means Directory; any
        /// other type, native documents included, counts as File. A missing name comes back as a
        /// failed NotFound result, not as a separate "absent" value.
        /// </summary>
        public async Task<Result<FileSystemEntryType>> Exists(IFileSystemDir parent_, string name, CancellationToken canceltoken) {
            var parent = (GoogleDriveFileSystemDir)parent_;

            var result1 = await _GetInfoByName(parent, name, canceltoken);
            if(result1.IsSuccess) {
                var result2 = await _GetInfoById(result1.Value.GetString("id"), canceltoken);
                if(result2.IsSuccess) {
                    if(result2.Value.GetString("mimeType") == "application/vnd.google-apps.folder") {
                        return new Result<FileSystemEntryType>(FileSystemEntryType.Directory);
                    } else {
                        return new Result<FileSystemEntryType>(FileSystemEntryType.File);
                    }
                } else {
                    return new Result<FileSystemEntryType>(result2);
                }
            } else {
                return new Result<FileSystemEntryType>(result1);
            }
        }

        /// <summary>
        /// Creates the whole path of a handle by delegating to the path form of MkDir, which makes
        /// every missing level.
        /// </summary>
        public async Task<Result<IFileSystemDir>> MkDir(IFileSystemDir parent_, CancellationToken canceltoken) {
            var parent = (GoogleDriveFileSystemDir)parent_;
            return await MkDir(parent.Path, canceltoken);
        }

        /// <summary>
        /// Get-or-create for one folder level. An existing folder with that title is returned as a
        /// handle with its id, and an existing non-folder gives NotFound. Only a NotFound lookup
        /// leads to creation; other failures, such as network errors, pass through, so a transient
        /// error never creates a duplicate folder. parent.Id is read after _GetInfoByName has
        /// resolved it through LazyBuild.
        /// </summary>
        public async Task<Result<IFileSystemDir>> MkDir(IFileSystemDir parent_, string name, CancellationToken canceltoken) {
            var parent = (GoogleDriveFileSystemDir)parent_;

            var result = await _GetInfoByName(parent, name, canceltoken);
            if(result.IsSuccess) {
                var result2 = await _GetInfoById(result.Value.GetString("id"), canceltoken);
                if(result2.IsSuccess) {
                    if(result2.Value.GetString("mimeType") == "application/vnd.google-apps.folder") {
                        var dirresult=new GoogleDriveFileSystemDir {
                            Id = result.Value.GetString("id"),
                            Service = this
                        };
                        return new Result<IFileSystemDir>(dirresult);
                    } else {
                        return new Result<IFileSystemDir>(Status.NotFound, (string.Format("ID/Directory Not Found: {0}/{1}", parent.Id, name)));
                    }
                } else {
                    return new Result<IFileSystemDir>(result2);
                }
            } else if(result.Status==Status.NotFound) {
                var resultmkdir = await _MkDir(parent.Id, name, canceltoken);
                if(resultmkdir.IsSuccess) {
                    return new Result<IFileSystemDir>(resultmkdir.Value);
                } else {
                    return new Result<IFileSystemDir>(resultmkdir);
                }
            } else {
                return new Result<IFileSystemDir>(result);
            }
        }
                
        /// <summary>
        /// Creates a folder as a Drive item with the folder mime type under the given parent id,
        /// without checking for an existing one; MkDir does that check first. On 200 it returns a
        /// handle holding only the new id.
        /// </summary>
        private async Task<Result<IFileSystemDir>> _MkDir(string parent, string name, CancellationToken canceltoken) {
            try{
                while(true) {
                    using (var client = new HttpClient()) {
                        using (var req = new HttpRequestMessage(HttpMethod.Post, "https://www.googleapis.com/drive/v2/files")) {
                            req.Headers.Add ("Authorization", "Bearer " + _accesstoken);
                            req.Headers.Accept.Add (new MediaTypeWithQualityHeaderValue ("application/json"));
                            var jbody = new JDictionary(){
                                {"mimeType","application/vnd.google-apps.folder"},
                                {"title",name},
                                {"parents",new JList(){new JDictionary{{"id",parent}}}}
                            };
                            StringContent body = new StringContent(jbody.ToOneLine());
                            body.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                            req.Content = body;

                            using (var response = await client.SendAsync (req, canceltoken)) {
                                var message=await response.Content.ReadAsStringAsync();
                                if(response.StatusCode==HttpStatusCode.Unauthorized) {
                                    if(await _RetryLogin(canceltoken)) {
                                        continue;
                                    }
                                    OnNotLoggedIn();
                                    return Status.NotLoggedIn;
                                }
                                if(response.StatusCode!=HttpStatusCode.OK) {
                                    return new Result<IFileSystemDir>(Status.NetworkError, "Received status doing (mkdir) POST /drive/v2/files: " + (int)response.StatusCode + " | BODY: " + message);
                                }
                                {
                                    var json=JSON.JsonDecode(message);
                                    return new GoogleDriveFileSystemDir {
                                        Id = json.GetString("id"),
                                        Service = this
                                    }; 
                                }
                            }
                        }
                    }
                }
            }catch(WebException e) {
                return new Result<IFileSystemDir>(Status.NetworkError, "WebException: " + e);
            } catch(Exception e) {
                return new Result<IFileSystemDir>(Status.UnexpectedError, e.ToString());
            }			
        }

        /// <summary>
        /// Walks the path from root like LazyBuild but creates missing levels on the way, so for
        /// "a/b/c" where only a exists, a is reused and b and c are made. A segment that exists but
        /// is not a folder stops the walk with NotFound. The returned handle holds the last level's
        /// id, or root's for an empty path.
        /// </summary>
        public async Task<Result<IFileSystemDir>> MkDir(string fullpath, CancellationToken canceltoken) {
            fullpath = NormalizePath(fullpath);
            var splitdir= fullpath.Split(new char[]{'/','\\'}, StringSplitOptions.RemoveEmptyEntries);

            GoogleDriveFileSystemDir currentdir = new GoogleDriveFileSystemDir {
                Id = "root",
                Service = this
            };

            foreach(var name in splitdir) {
                var result = await _GetInfoByName(currentdir, name, canceltoken);
                if(!result.IsSuccess) {
                    if(result.Status==Status.NotFound) {
                        // MkDir(parent, name) repeats the lookup just done before it creates the
                        // folder, so each created level costs two title lookups.
                        var mkdirresult=await MkDir(currentdir, name, canceltoken);
                        if(!mkdirresult.IsSuccess) {
                            return new Result<IFileSystemDir>(mkdirresult);
                        }
                        currentdir=(GoogleDriveFileSystemDir)mkdirresult.Value;
                    } else {
                        return new Result<IFileSystemDir>(result);
                    }
                } else {
                    var result2 = await _GetInfoById(result.Value.GetString("id"), canceltoken);
                    if(!result2.IsSuccess) {
                        return new Result<IFileSystemDir>(result2);
                    }
                    if(result2.Value.GetString("mimeType") != "application/vnd.google-apps.folder") {
                        return new Result<IFileSystemDir>(Status.NotFound, (string.Format("ID/Directory Not Found: {0}/{1}", currentdir.Id, name)));
                    }
                    currentdir = new GoogleDriveFileSystemDir {
                        Id = result.Value.GetString("id"),
                        Service = this
                    };
                }
            }
            return currentdir;
        }
        
        /// <summary>
        /// Lists the non-trashed children of a directory after resolving its path and making sure
        /// an access token is held. Each child costs one more _GetInfoById request for its title
        /// and mimeType, so a folder of n items takes n + 1 requests. Any single failure fails the
        /// whole listing, with no partial result. Folders get a Directory handle holding their id;
        /// files get none.
        /// </summary>
        public async Task<Result<List<IFileSystemEntry>>> LsDir(IFileSystemDir dir_, CancellationToken canceltoken) {
            try{
                var dir=(GoogleDriveFileSystemDir)dir_;

                var lbresult=await LazyBuild(dir, canceltoken);
                if(!lbresult.IsSuccess) {
                    return new Result<List<IFileSystemEntry>>(lbresult);
                }

                var initresult=await _CheckInitialAuth(canceltoken);
                if(!initresult.IsSuccess) {
                    return new Result<List<IFileSystemEntry>>(initresult);
                }

                while(true) {
                    using (var client = new HttpClient()) {
                        using (var req = new HttpRequestMessage(HttpMethod.Get, "https://www.googleapis.com/drive/v2/files/" + dir.Id + "/children?q=trashed+%3D+false")) {
                            req.Headers.Add ("Authorization", "Bearer " + _accesstoken);

                            using (var response = await client.SendAsync (req, canceltoken)) {
                                if(response.StatusCode==HttpStatusCode.Unauthorized) {
                                    if(await _RetryLogin(canceltoken)) {
                                        continue;
                                    }
                                    OnNotLoggedIn();
                                    return Status.NotLoggedIn;
                                } else if(response.StatusCode==HttpStatusCode.NotFound) {
                                    return new Result<List<IFileSystemEntry>>(Status.NotFound, "Directory Not Found: " + dir.Id);
                                }

                                var json = JSON.JsonDecode(await response.Content.ReadAsStringAsync());

                                var items=json.GetList("items");
                                var entries=new List<IFileSystemEntry>();
                                foreach(var itemobj in items) {
                                    var entry = new GoogleDriveFileSystemDirEntry{
                                    };

                                    var jid = itemobj.GetString("id");
                                    // fileSize is optional and arrives as a string. An absent or
                                    // unparsable value gives 0, since TryParse writes 0 when it
                                    // fails.
                                    var jfileSize = itemobj.GetOptString("fileSize");
                                    long size=0;
                                    if(jfileSize!=null) {				
                                        long.TryParse(jfileSize,out size);
                                    }
                                    entry.Size = size;

                                    var result = await _GetInfoById(jid, canceltoken);
                                    if(!result.IsSuccess) {
                                        return new Result<List<IFileSystemEntry>>(result);
                                    }

                                    var jmimeType = result.Value.GetOptString("mimeType");
                                    if(jmimeType=="application/vnd.google-apps.folder") {
                                        entry.Directory = new GoogleDriveFileSystemDir{Id = jid, Service = this};
                                    }
                                    entry.Name=result.Value.GetString("title");
                                    entries.Add(entry);
                                }
                                return entries; 
                            }
                        }
                    }
                }
            }catch(WebException e) {
                return new Result<List<IFileSystemEntry>>(Status.NetworkError, "WebException: " + e);
            } catch(Exception e) {
                return new Result<List<IFileSystemEntry>>(Status.UnexpectedError, e.ToString());
            }
        }

        /// <summary>
        /// Downloads a file found by title into outstream. alt=media asks for the contents rather
        /// than the metadata record. ResponseHeadersRead lets the status be checked before the body
        /// is read, so the body streams into outstream instead of being held in memory. The name
        /// lookup runs before the loop, so a 401 resend repeats only the download. A failure during
        /// the copy can leave part of the file already written to outstream.
        /// </summary>
        public async Task<Result> GetFile(IFileSystemDir parent_, string name, Stream outstream, CancellationToken canceltoken) {
            try {
                var parent=(GoogleDriveFileSystemDir)parent_;
                var initresult=await _CheckInitialAuth(canceltoken);
                if(!initresult.IsSuccess) {
                    return new Result<Stream>(initresult);
                }

                var references=await _GetInfoByName(parent, name, canceltoken);
                if(!references.IsSuccess) {
                    return new Result<Stream>(references);
                }

                while(true) {
                    using (var client = new HttpClient()) {
                        using (var req = new HttpRequestMessage(HttpMethod.Get, "https://www.googleapis.com/drive/v2/files/" + references.Value.GetString("id") + "?alt=media")) {
                            req.Headers.Add ("Authorization", "Bearer " + _accesstoken);
                            req.Headers.Accept.Add (new MediaTypeWithQualityHeaderValue ("application/json"));

                            using (var response = await client.SendAsync (req, HttpCompletionOption.ResponseHeadersRead, canceltoken)) {
                                if(response.StatusCode==HttpStatusCode.Unauthorized) {
                                    if(await _RetryLogin(canceltoken)) {
                                        continue;
                                    }
                                    OnNotLoggedIn();
                                    return Status.NotLoggedIn;
                                } else if(response.StatusCode==HttpStatusCode.NotFound) {
                                    return new Result<Stream>(Status.NotFound, string.Format("ID/File not found: {0}/{1}", parent.Id, name));
                                } else if(response.StatusCode!=HttpStatusCode.OK) {
                                    return new Result<Stream>(Status.NetworkError, "Received status doing GET /drive/v2/files/ID?alt=media: " + (int)response.StatusCode);
                                } else {
                                    using (Stream inputStream = await response.Content.ReadAsStreamAsync()) {
                                        inputStream.CopyTo(outstream);
                                    }
                                    return Status.Success;
                                }
                            }
                        }
                    }
                }
            }catch(WebException e) {
                return new Result<Stream>(Status.NetworkError, "WebException: " + e);
            } catch(Exception e) {
                return new Result<Stream>(Status.UnexpectedError, e.ToString());
            }
        }

        /// <summary>
        /// Deletes the first non-trashed item with the given title under parent, found by one title
        /// lookup; only a 204 reply counts as success. The lookup ignores the item's type, so a
        /// folder is deleted the same way as a file.
        /// </summary>
        public async Task<Result> RmFile(IFileSystemDir parent_, string name, CancellationToken canceltoken) {
            try {
                var parent=(GoogleDriveFileSystemDir)parent_;
                var initresult=await _CheckInitialAuth(canceltoken);
                if(!initresult.IsSuccess) {
                    return initresult;
                }

                var references=await _GetInfoByName(parent, name, canceltoken);
                if(!references.IsSuccess) {
                    return new Result(references);
                }

                while(true) {
                    using (var client = new HttpClient()) {
                        using (var req = new HttpRequestMessage(HttpMethod.Delete, "https://www.googleapis.com/drive/v2/files/" + references.Value.GetString("id"))) {
                            req.Headers.Add ("Authorization", "Bearer " + _accesstoken);
                            req.Headers.Accept.Add (new MediaTypeWithQualityHeaderValue ("application/json"));

                            using (var response = await client.SendAsync (req, canceltoken)) {
                                var message=await response.Content.ReadAsStringAsync();
                                if(response.StatusCode==HttpStatusCode.Unauthorized) {
                                    if(await _RetryLogin(canceltoken)) {
                                        continue;
                                    }
                                    OnNotLoggedIn();
                                    return Status.NotLoggedIn;
                                } else if(response.StatusCode==HttpStatusCode.NotFound) {
                                    return new Result(Status.NotFound, string.Format("ID/File not found: {0}/{1}", parent.Id, name));
                                } else if(response.StatusCode!=HttpStatusCode.NoContent) {
                                    return new Result(Status.NetworkError, "Received status doing DELETE /drive/v2/files/ID: " + (int)response.StatusCode + " | BODY: " + message);
                                } else {
                                    return Status.Success;
                                }
                            }
                        }
                    }
                }
            }catch(WebException e) {
                return new Result(Status.NetworkError, "WebException: " + e);
            } catch(Exception e) {
                return new Result(Status.UnexpectedError, e.ToString());
            }
        }

        /// <summary>
        /// Folders are Drive items looked up by title like files, so removing one goes through the
        /// same DELETE.
        /// </summary>
        public async Task<Result> RmDir(IFileSystemDir parent_, string name, CancellationToken canceltoken) {
            return await RmFile(parent_, name, canceltoken);
        }

        /// <summary>
        /// Uploads src as destname in destdir; src must be seekable, since its Length sizes the
        /// upload and AddChunk seeks within it. With overwrite false, any existing item of that
        /// title, file or folder, gives AlreadyExists, and a lookup failure other than NotFound is
        /// returned as is. With overwrite true, nothing is looked up or removed here, so the upload
        /// becomes a new item beside any item with the same title.
        /// </summary>
        public async Task<Result> PutFile (Stream src, IFileSystemDir destdir_, string destname, bool overwrite, CancellationToken canceltoken) {
            var destdir = (GoogleDriveFileSystemDir)destdir_;

            var lazyres=await LazyBuild(destdir, canceltoken);
            if(!lazyres.IsSuccess) {
                return new Result<JDictionary>(lazyres);
            }

            if(!overwrite) {
                var resinfo=await _GetInfoByName(destdir, destname, canceltoken);
                if(resinfo.IsSuccess) {
                    return new Result(new Status("AlreadyExists"), string.Format("File already exists: {0}/{1}", destdir.Id, destname));
                } else if(resinfo.Status!=Status.NotFound) {
                    return resinfo;
                }
            }

            long offset=0;
            // Chunks start at 1 MiB. Halving down to no less than 262144 keeps every non-final
            // chunk a multiple of 256 KiB, as resumable uploads require.
            const int maximumchunksize = 1024 * 1024 ;
            int chunksize = maximumchunksize;
            var length = src.Length;
            // A resumable session is opened only for non-empty sources; zero bytes go through
            // CreateEmptyFile.
            if(length==0) {
                var file = await CreateEmptyFile(destdir.Id, destname, canceltoken);
                if(!file.IsSuccess) {
                    return new Result(file);
                }
            } else {
                var key = await StartChunk(destdir.Id, destname, length, canceltoken);
                if(!key.IsSuccess) {
                    return new Result(key); 
                }

                // offset advances only after AddChunk succeeds, so a retried chunk resends the
                // same byte range from the same offset.
                while(offset<length) {
                    // Each chunk gets its own budget of five tries and a backoff that starts at
                    // one second; both reset when the next chunk starts.
                    int retries=5;
                    int timeout=1000;
                    while(true) {
                        try {
                            long chunk=Math.Min(chunksize, length-offset);
                            var addresult = await AddChunk(key.Value, src, offset, chunk, canceltoken);
                            if(!addresult.IsSuccess) {
                                return new Result(addresult);
                            }
                            offset += chunk;
                        } catch {
                            retries--;
                            if(retries==0) {
                                return new Result(Status.NetworkTimeout, "Failed to put file after many retries");
                            }
                            Thread.Sleep(timeout);
                            timeout*=2;
                            if(chunksize>262144) {
                                chunksize/=2;
                            }
                            continue;
                        }
                        break;
                    }
                }
            }

            return Status.Success;
        }

        /// <summary>
        /// Renames and/or moves an item found by title with one metadata PUT. The JSON body always
        /// carries mimeType, adds title only when the name changes, and adds addParents and
        /// removeParents only when the parent ids differ. Only the source parent is resolved,
        /// through the title lookup; newparent is not resolved here, so its Id must already be set.
        /// </summary>
        public async Task<Result> Move(IFileSystemDir parent_, string name, IFileSystemDir newparent_, string newname, CancellationToken canceltoken) {
            try {
                var parent=(GoogleDriveFileSystemDir)parent_;
                var newparent=(GoogleDriveFileSystemDir)newparent_;

                var initresult=await _CheckInitialAuth(canceltoken);
                if(!initresult.IsSuccess) {
                    return initresult;
                }

                var references=await _GetInfoByName(parent, name, canceltoken);
                if(!references.IsSuccess) {
                    return new Result(references);
                }
                while(true) {
                    using (var client = new HttpClient()) {
                        using (var req = new HttpRequestMessage(HttpMethod.Put, "https://www.googleapis.com/drive/v2/files/" + references.Value.GetString("id"))) {
                            req.Headers.Add("Authorization", "Bearer " + _accesstoken);
                            req.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue ("application/json"));
                            var jbody = new JDictionary{
                                {"mimeType", "application/octet-stream"}
                            };
                            if(name != newname){
                                jbody["title"]=newname;
                            }
                            if(parent.Id != newparent.Id) {
                                jbody["addParents"]=newparent.Id;
                                jbody["removeParents"]=parent.Id;
                            }
                            MultipartContent multi = new MultipartContent();
                            StringContent body = new StringContent(jbody.ToOneLine());
                            body.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                            multi.Add(body);
                            req.Content = multi;

                            using (var response = await client.SendAsync (req, canceltoken)) {
                                var message=await response.Content.ReadAsStringAsync();
                                if(response.StatusCode==HttpStatusCode.Unauthorized) {
                                    if(await _RetryLogin(canceltoken)) {
                                        continue;
                                    }
                                    OnNotLoggedIn();
                                    return Status.NotLoggedIn;
                                } else if(response.StatusCode==HttpStatusCode.NotFound) {
                                    return new Result(Status.NotFound, string.Format("ID/File not found: {0}/{1}", parent.Id, name));
                                } else if(response.StatusCode!=HttpStatusCode.NoContent) {
                                    return new Result(Status.NetworkError, "Received status doing DELETE /drive/v2/files/ID: " + (int)response.StatusCode + " | BODY: " + message);
                                } else {
                                    return Status.Success;
                                }
                            }
                        }
                    }
                }
            }catch(WebException e) {
                return new Result(Status.NetworkError, "WebException: " + e);
            } catch(Exception e) {
                return new Result(Status.UnexpectedError, e.ToString());
            }
        }

        public async Task<Result<FileSystemSpace>> GetSpace(IFileSystemDir dir_, CancellationToken canceltoken) {
            await Task.Delay(10);

            return new Result<FileSystemSpace>(
                new FileSystemSpace{
                    TotalBytes = 1099511627776, // 1Terabyte
                    AvailableBytes = 549755813888 // 512Gigabytes
                }
            );
        }
    }
}
