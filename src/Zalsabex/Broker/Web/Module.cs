/*
 * Serves two kinds of HTTP requests for the broker: static files read from a local webroot under
 * the "/web" and "/display" prefixes, and hosted UI requests forwarded to a deployment named by
 * configuration. Static requests go through HandleWebRequest, which maps the path onto disk,
 * redirects bare directories, answers conditional and range requests and streams the file from one
 * buffer. Hosted UI requests go through HandleWebUiRequest, which serves a remembered copy when
 * Eldelin.WebUiRoute holds one and otherwise starts an asynchronous fetch. The fetch stores
 * non-empty results for later requests and answers the client exactly once. Every reply passes
 * through a Respond overload so that it is logged first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using System.Text.RegularExpressions;
using System.IO.Compression;
using System.Threading.Tasks;
using Zalsabex.Http;
using HttpMethod = Zalsabex.Http.HttpMethod;
using Zalsabex.BitsManagement;
using Base;
using Eldelin;
using Zalsabex.Logging;
using HttpStatusCode = Zalsabex.Http.HttpStatusCode;

namespace Zalsabex.Broker.Web
{
    public class Module : SharedRequestProcessor<Module,MiscThread> 
    {
        /// <summary>
        /// Shared broker state, used here only to read the server's HTTP port.
        /// </summary>
        private readonly State _state;
        /// <summary>
        /// Directory that static files are served from. It stays null when no candidate exists, and
        /// HandleWebRequest then answers every request with a 500.
        /// </summary>
        private string _webroot;

        /// <summary>
        /// Upper bound of 12000 ms (12 seconds) on each hosted UI fetch from the deployment.
        /// </summary>
        private const int WebUiTimeoutMs = 12000;
        
        /// <summary>
        /// Read once when the field initialises, with false as the default, so a configuration
        /// change takes effect only for a new Module. While false, any path element equal to "2"
        /// gets a 404.
        /// </summary>
        private bool _display2_enabled = Bits.Get( "zalsabex.broker.display2.enabled").GetBool(false);

        private Zalsabex.Logging.Logger Log = new Zalsabex.Logging.Logger("web", "webdebug", Bits.Gate("zalsabex.broker.web_debug"));

        public Module(State state)
        {
            _state = state;
            // Runs before the webroot is chosen. It only wires configuration delegates and logs,
            // so it does not depend on _webroot.
            _InitWebUi();
            // A source root takes precedence over the resource search paths. The loop below has no
            // break, so when several search paths contain a webroot folder, the last one in the
            // list wins.
            if( AppEnvironment.SourceRoot != null)
            {
                _webroot = Path.Combine(AppEnvironment.SourceRoot, "Broker", "Core", "webroot");
            }
            else
            {
                foreach( var ipath in AppEnvironment.ResourceSearchPaths)
                {
                    var tmp = Path.Combine(ipath, "webroot");
                    if( Directory.Exists( tmp))
                    {
                        _webroot = tmp;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the URL with an empty relative path, so the result ends in the first prefix
        /// followed by "/".
        /// </summary>
        public bool TryGetBaseUrl(IPAddress clientip, out string baseurl)
        {
            return TryGetUrl(clientip, "", out baseurl);
        }

        public bool TryGetUrl(IPAddress clientip, string relpath, out string baseurl)
        {
            IPAddress localip;
            if( IPAddresses.TryGetLocalInterfaceAddress(clientip, out localip))
            {
                baseurl = string.Format("http://{0}:{1}{2}/{3}", localip, HttpPort, Prefixes[0],
                    relpath.TrimStart('/'));
                return true;
            }

            baseurl = null;
            return false;
        }

        public int HttpPort
        {
            get { return _state.Server.HttpPort; }
        }

        /// <summary>
        /// A new array is built on each read. The order matters: "/web" is tried first when
        /// matching paths, and Prefixes[0] is used when building URLs.
        /// </summary>
        public string[] Prefixes
        {
            get { return new[] { "/web", "/display" }; }
        }

        internal void HandleWebRequest(HttpTransaction tx)
        {
            // This check comes first, so a missing webroot is reported as a server error rather
            // than as a missing file.
            if( this._webroot == null)
            {
                Log.WriteWarning($"Received {tx.Request.Method} request for {tx.Request.Path}, but webroot = null. Returning 500");
                this.Respond( tx, HttpStatusCode.InternalServerError);
                return;
            }
            // Any method other than GET or HEAD is answered with 404 here, not with 405 as the
            // hosted UI handler does.
            if (tx.Request.Method != HttpMethod.Get && tx.Request.Method != HttpMethod.Head)
            {
                this.Respond(tx, HttpStatusCode.NotFound);
                return;
            }

            // yeahhh...this isn't very testable but it does the job

            string path=null;
            // Strips the first prefix that matches ordinally, along with the leading slashes after
            // it. For example, "/display/2/index.html" gives "2/index.html".
            foreach( var prefix in this.Prefixes)
            {
                if( tx.Request.Path.StartsWith( prefix, StringComparison.Ordinal))
                {
                    path = tx.Request.Path.Substring(prefix.Length).TrimStart('/');
                    break;
                }
            }
            // The request matched neither prefix, so it is answered with a 400.
            if( path == null)
            {
                this.Respond(tx, HttpStatusCode.BadRequest);
                return;
            }


            // Simple protection against serving files to/above the root
            if (tx.Request.Path.Contains(".."))
            {
                this.Respond(tx, HttpStatusCode.BadRequest);
                return;
            }

            // Builds the disk path one element at a time from the webroot. Empty elements produced
            // by doubled slashes are dropped by RemoveEmptyEntries.
            var fullpath = _webroot;
            foreach (var elem in path.Split(_pathseparators, StringSplitOptions.RemoveEmptyEntries))
            {
                // With display 2 disabled, the path "2/index.html" splits into "2" and
                // "index.html", and the first element produces a 404.
                if (!this._display2_enabled && elem == "2")
                {
                    Log.WriteWarning("Display 2 is not enabled, but " + elem + " was requested");
                    this.Respond(tx, HttpStatusCode.NotFound);
                    return;
                }
                // Rejects an element that would make Path.Combine discard everything before it.
                if (Path.IsPathRooted(elem))
                {
                    this.Respond(tx, HttpStatusCode.BadRequest);
                    return;
                }
                fullpath = Path.Combine(fullpath, elem);
            }

            var isdir = new DirectoryInfo(fullpath).Exists;
            if (isdir)
            {
                // A directory request ending in '/' is swapped for the first index file that
                // exists, in IndexFiles order. If none exists, fullpath still names the directory,
                // FileInfo reports it as missing, and the request gets a 404.
                if (tx.Request.Path.EndsWith('/'))
                {
                    foreach (var ifile in this.IndexFiles)
                    {
                        var testpath = Path.Combine(fullpath, ifile);
                        if (File.Exists(testpath))
                        {
                            fullpath = testpath;
                            break;
                        }
                    }
                }
                else
                {
                    // Append '/', send user back there
                    tx.Response.Headers.SetHeader("Location", tx.Request.Path + '/');
                    // A directory requested without its trailing slash gets a 301 to the same path
                    // with '/' appended. This keeps relative links inside the served page
                    // resolving against the directory.
                    this.Respond(tx, HttpStatusCode.MovedPermanently);
                    return;
                }
            }

            var f = new FileInfo(fullpath);
            if (!f.Exists)
            {
                this.Respond(tx, HttpStatusCode.NotFound);
            }
            else
            {
                try
                {
                    // The headers are set before the method is inspected, so HEAD and GET carry
                    // the same metadata.
                    tx.Response.Headers.ContentType = MimeTypes.GetMimeType(fullpath);
                    tx.Response.Headers.SetHeader("Server", AppEnvironment.AppNameWithModifier + "/" + (Debug.Version?.MachineValue.ToString() ?? "0"));
                    tx.Response.Headers.SetHeader("Date", DateTime.UtcNow.ToString("R"));
                    tx.Response.Headers.SetHeader("Accept-Ranges", "bytes");
                    // The file's last-write time in RFC 1123 form. It is sent as Last-Modified and
                    // is also passed to HttpRange.Requested.
                    var datestr =  f.LastWriteTimeUtc.ToString("R");
                    tx.Response.Headers.SetHeader("Last-Modified", datestr);                    
                    tx.Response.Headers.SetHeader("Access-Control-Allow-Origin", "*");
                    // HTML pages are marked for revalidation on each use. Other files carry no
                    // Cache-Control header from this method.
                    if (fullpath.EndsWith(".html", StringComparison.OrdinalIgnoreCase))
                    {
                        tx.Response.Headers.SetHeader("Cache-Control", "no-cache, must-revalidate");
                    }

                    if (tx.Request.Method == HttpMethod.Head)
                    {
                        // HEAD reports the full file length and sends no body.
                        tx.Response.Headers.ContentLength = f.Length;
                        this.Respond(tx, HttpStatusCode.OK);
                    }
                    else if (tx.Request.Method == HttpMethod.Get)
                    {
                        string hdr;
                        // Answers 304 without reading the file when HttpDate.NotModifiedSince
                        // reports that the file has not changed since the client's date.
                        if (tx.Request.Headers.TryGetValue("If-Modified-Since", out hdr) && HttpDate.NotModifiedSince(f.LastWriteTimeUtc, hdr))
                        {
                            this.Respond(tx, HttpStatusCode.NotModified);
                            return;
                        }

                        long count;
                        long offset = 0;
                        
                        // The whole file is loaded into one buffer. Every exit path from here on
                        // must release it, either directly or through the completion callback of
                        // BeginResponse.
                        var bb = ByteBuffer.FromFile( fullpath);
                        var range = HttpRange.Requested( tx.Request.Headers, bb.Length, datestr, null);

                        HttpStatusCode status;
                        if( range != null)
                        {
                            // Resolve yields the concrete offset and count within the file length.
                            // A null result means the requested range cannot be met, so the reply
                            // is a 416 that carries the total length.
                            var resolved = range.Resolve( bb.Length);
                            if (resolved == null)
                            {
                                tx.Response.Headers.ContentRange = HttpContentRange.Unsatisfied(bb.Length);
                                bb.Release();
                                this.Respond(tx, HttpStatusCode.RequestedRangeNotSatisfiable);
                                return;
                            }

                            offset = resolved.Offset;
                            count = resolved.Count;
                            status = HttpStatusCode.PartialContent;
                            tx.Response.Headers.ContentRange = resolved;
                        }
                        else
                        {
                            // Without a Range header, the whole buffer is sent with status 200
                            // from offset 0.
                            count = bb.Length;
                            status = HttpStatusCode.OK;
                        }

                        tx.Response.Headers.ContentLength = count;
                        LogRequest( tx, status, $"{count} bytes");
                            
                        // The body is handed over as a single final buffer slice. Offset and count
                        // are narrowed to int for the buffer fields. The second callback releases
                        // the file buffer once the response is done with it.
                        tx.Response.BeginResponse(status, buf =>
                        {
                            buf.Buffer = bb.Data;
                            buf.Offset = (int)offset;
                            buf.Count = (int)count;
                            buf.IsLastBuffer = true;
                            buf.Complete();
                        }, () =>
                        {
                            bb.Release();
                        });
                    }
                    else {
                        // The method check at the top admits only GET and HEAD, so this branch is
                        // reached only if that check and this if/else disagree.
                        throw new InvalidOperationException();
                    }
                }
                catch (FileNotFoundException e)
                {
                    Log.WriteWarning($"error serving {path}: {e.Message}");
                    this.Respond(tx, HttpStatusCode.BadRequest);
                }
                catch (Exception e)
                {
                    Log.WriteWarning($"error serving {path}: {e.Message}");
                    this.Respond(tx, HttpStatusCode.InternalServerError);
                }
            }
        }

        /// <summary>
        /// Writes one trace line per reply, in the form "path =&gt; status desc in".
        /// </summary>
        private void LogRequest( HttpTransaction tx, HttpStatusCode status, string bodydesc = null)
        {
            Log.WriteTrace( string.Format( "{0} => {1} {2} in", tx.Request.Path, (int) status, bodydesc));
        }

        /// <summary>
        /// The body is treated as a composite format string filled from ps. The logged length is
        /// the length of the formatted text.
        /// </summary>
        public void Respond( HttpTransaction tx, HttpStatusCode status, string body, params object[] ps)
        {
            body = string.Format( body, ps);
            LogRequest( tx, status, $"{body.Length} chars");
            tx.Response.Respond( status, body);
        }
        
        public void Respond( HttpTransaction tx, HttpStatusCode status, string body)
        {
            LogRequest(tx, status, $"{body.Length} chars");
            tx.Response.Respond(status, body);
        }

        public void Respond(HttpTransaction tx, HttpStatusCode status, byte[] body)
        {
            LogRequest(tx, status, $"{body.Length} bytes");
            tx.Response.Respond(status, body);
        }

        public void Respond(HttpTransaction tx, HttpStatusCode status, Stream body)
        {
            LogRequest(tx, status, "streaming");
            tx.Response.Respond(status, body);
        }

        public void Respond(HttpTransaction tx, HttpStatusCode status, Stream body, long tocopy)
        {
               LogRequest(tx, status, $"streaming: {tocopy} bytes");
            tx.Response.Respond(status, body, tocopy);
        }

        /// <summary>
        /// Sends a reply with a status only. Callers set any headers on tx.Response beforehand.
        /// </summary>
        public void Respond(HttpTransaction tx, HttpStatusCode status)
        {
            LogRequest( tx, status);
            tx.Response.Respond(status);
        }




        /// <summary>Whether a request path belongs to the hosted UI.</summary>
        public static bool OwnsWebUiRequest(string path)
        {
            return Eldelin.WebUiRoute.Owns(path);
        }

        /// <summary>
        /// Configure the shared mapping and say, once, what this host will serve. The base url is read lazily from configuration.
        /// </summary>
        private void _InitWebUi()
        {
            // Each setting is given as a delegate, so WebUiRoute reads the current configuration
            // when it needs it rather than a value captured here.
            Eldelin.WebUiRoute.BaseUrlSource = () => Bits.Get("zalsabex.client.webui_base_url").GetString(null);

            Eldelin.WebUiRoute.BaseUrlIsFromCommandLine = () => Bits.IsFromCommandLine("zalsabex.client.webui_base_url");

            Eldelin.WebUiRoute.IsDevEnvironment = () => AppEnvironment.IsDevEnvironment;

            // Reading BaseUrl here resolves it once, at construction, just for this log line.
            Log.WriteInfo($"[webui] serving /webui/ and /assets/ from {Eldelin.WebUiRoute.BaseUrl}");
        }

        /// <summary>Serve a request for the hosted UI, from memory when a copy is remembered and from the deployment otherwise.</summary>
        internal void HandleWebUiRequest(HttpTransaction tx)
        {
            // Unlike the static handler, other methods on the hosted UI get 405.
            if (tx.Request.Method != HttpMethod.Get && tx.Request.Method != HttpMethod.Head)
            {
                this.Respond(tx, HttpStatusCode.MethodNotAllowed);
                return;
            }

            var path = tx.Request.Path;
            // The query string, including its leading '?', is forwarded to the deployment together
            // with the path.
            var query = _WebUiQueryOf(tx.Request.RawPath);
            var baseurl = Eldelin.WebUiRoute.BaseUrl;
            var upstream = Eldelin.WebUiRoute.Upstream(path, query, baseurl);
            // A null upstream means the path does not map onto the deployment, so the request gets
            // a 404 without any network call.
            if (upstream == null)
            {
                Log.WriteWarning($"[webui] '{path}' does not map onto the deployment at '{baseurl}'");
                this.Respond(tx, HttpStatusCode.NotFound);
                return;
            }

            // Remembered first.
            Eldelin.WebUiRoute.Entry remembered;
            // A remembered copy is served as a cache hit without contacting the deployment. It
            // carries no ETag, because no upstream tag is passed.
            if (Eldelin.WebUiRoute.TryServeRemembered(upstream, out remembered))
            {
                _WebUiServe(tx, path, upstream, remembered.Body, remembered.ContentType, cachehit: true);
                return;
            }

            // A document is revalidated at its source with the tag the client already holds.
            string known = null;
            string know;
            // Only documents forward the client's If-None-Match header, trimmed. Blank values are
            // not forwarded.
            if (Eldelin.WebUiRoute.IsDocument(path) && tx.Request.Headers.TryGetValue("If-None-Match", out know) && !string.IsNullOrWhiteSpace(know))
            {
                known = know.Trim();
            }
            // The returned task is not awaited, so this method returns at once and the client is
            // answered from the fetch when it completes.
            this._WebUiFetch(tx, path, upstream, known);
        }

        /// <summary>Fetch from the deployment and answer once, answering with a 500 if anything escapes the fetch.</summary>
        private async Task _WebUiFetch(HttpTransaction tx, string path, string upstream, string known)
        {
            // Anything that escapes the core fetch becomes a 500. A failure to send that 500 as
            // well is swallowed, because the task is never observed.
            try
            {
                await this._WebUiFetchCore(tx, path, upstream, known);
            }
            catch (Exception e)
            {
                this.Log.WriteWarning("[webui] serving '{0}' failed after the fetch: {1}", path, e.Message);
                try
                {
                    this.Respond(tx, HttpStatusCode.InternalServerError);
                }
                catch
                {
                    // The response already went, or the connection is gone with it. Nothing is owed.
                }
            }
        }

        private async Task _WebUiFetchCore(HttpTransaction tx, string path, string upstream, string known)
        {
            // Timestamp used to log the fetch duration. It is converted to seconds below.
            var started = System.Diagnostics.Stopwatch.GetTimestamp();
            byte[] body = null;
            string servertype = null;
            string upstreametag = null;
            var notmodified = false;
            // Holds either the upstream status code or the exception type and message, and is used
            // only in the failure log.
            string status;
            try
            {
                var @params = new Base.EasyHttp.Params { Url = upstream, TimeOut = TimeSpan.FromMilliseconds(WebUiTimeoutMs) };
                if (known != null)
                {
                    @params.Headers = new Dictionary<string, string> { { "If-None-Match", known } };
                }
                var method = tx.Request.Method == HttpMethod.Head ? System.Net.Http.HttpMethod.Head : System.Net.Http.HttpMethod.Get;
                using (var res = await Base.EasyHttp.QueryAsync(method, @params))
                {
                    status = res.StatusCode.ToString();
                    upstreametag = res.Headers?["ETag"];
                    // An upstream 304 is passed on to the client. Only a 2xx status fills body.
                    // Any other status leaves body null, and that counts as a failed fetch.
                    if (res.StatusCode == (int)HttpStatusCode.NotModified)
                    {
                        notmodified = true;
                    }
                    else if (res.StatusCode >= 200 && res.StatusCode <= 299)
                    {
                        servertype = res.ContentType;
                        if (method == System.Net.Http.HttpMethod.Head)
                        {
                            // A HEAD carries no bytes.
                            body = Array.Empty<byte>();
                        }
                        else
                        {
                            var bytes = await res.GetByteBufferAsync();
                            body = bytes.ToArray();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Network errors and timeouts end up here, leaving body null, so they take the
                // failure path below.
                status = e.GetType().Name + ": " + e.Message;
            }
            // Converts the tick difference to seconds. For example, a difference of 2 × Frequency
            // ticks gives 2.0, which is logged as "2.0s".
            var elapsed = (System.Diagnostics.Stopwatch.GetTimestamp() - started) / (double)System.Diagnostics.Stopwatch.Frequency;

            // Upstream says the client's copy is still current: pass the 304 on without a body.
            if (notmodified)
            {
                this.Log.WriteDebug($"[webui] '{path}' -> '{upstream}' still {known} (upstream 304 in {elapsed:F1}s); " +
                    "no document was fetched and none will be sent");
                // Prefers the tag the deployment returned and falls back to the tag the client
                // sent.
                _WebUiRespondNotModified(tx, upstreametag ?? known);
                return;
            }

            if (body == null)
            {
                this.Log.WriteError($"[webui] hosted fetch FAILED for '{path}' -> '{upstream}': {status} after {elapsed:F1}s");
                try
                {
                    _WebUiServeFailure( tx, path);
                }
                catch
                {
                }
                return;
            }

            // Fetched documents are logged at info level. Other resources are logged at debug
            // level.
            if (Eldelin.WebUiRoute.IsDocument(path))
            {
                this.Log.WriteInfo($"[webui] hosted fetch {body.Length} bytes for '{path}' -> '{upstream}' in {elapsed:F1}s");
            }
            else
            {
                this.Log.WriteDebug($"[webui] hosted fetch {body.Length} bytes for '{path}' -> '{upstream}' in {elapsed:F1}s");
            }

            // ContentTypeFor chooses the type to send. A non-null result from DisagreementWith is
            // only logged, and the body is still served with that chosen type.
            var contenttype = Eldelin.WebUiRoute.ContentTypeFor(upstream, servertype);
            var mistyped = Eldelin.WebUiRoute.DisagreementWith(upstream, servertype);
            if (mistyped != null)
            {
                this.Log.WriteWarning($"[webui] '{upstream}' was served as '{servertype}' — expected '{mistyped}'. " +
                    "Serving it as sent; if the surface misbehaves, fix the host's content types.");
            }

            // Only a non-empty body is remembered.
            if (body.Length != 0)
            {
                // Stores the fetched, unmodified body for later requests. The boot section is
                // applied afterwards in _WebUiServe on every serve, including cache hits.
                Eldelin.WebUiRoute.Remember(upstream, body, contenttype);
            }

            this._WebUiServe(tx, path, upstream, body, contenttype, cachehit: false, upstreametag: upstreametag);
        }

        /// <summary>
        /// Answer that the surface is current, carrying the revalidator forward.
        /// </summary>
        private void _WebUiRespondNotModified(HttpTransaction tx, string etag)
        {
            // The ETag header is sent only when a tag is known. Cache-Control always asks the
            // client to revalidate.
            if (!string.IsNullOrEmpty(etag))
            {
                tx.Response.Headers.SetHeader("ETag", etag);
            }
            tx.Response.Headers.SetHeader("Cache-Control", "no-cache, must-revalidate");
            this.Respond(tx, HttpStatusCode.NotModified);
        }

        /// <summary>
        /// There is no copy and the deployment could not be reached. A page is answered with the boot harness's failure state;
        /// anything that was not a page gets the bare failure.
        /// </summary>
        private void _WebUiServeFailure(HttpTransaction tx, string path)
        {
            // Anything that is not a document gets a bare 502. A document gets the boot harness's
            // failure page as the body of a 502.
            if (!Eldelin.WebUiRoute.IsDocument(path))
            {
                this.Respond(tx, HttpStatusCode.BadGateway);
                return;
            }

            var body = Eldelin.WebUiBoot.FailedDocumentBytes();
            this.Log.WriteInfo($"[webui] serving the boot harness's failure state for '{path}' ({body.Length} bytes) — " +
                "no page was fetched, so this is Zalsabex's chrome explaining that, not a cached page");
            tx.Response.Headers.ContentType = "text/html; charset=utf-8";
            // no-store prevents the failure page from being kept in place of the real page.
            tx.Response.Headers.SetHeader("Cache-Control", "no-store");
            if (tx.Request.Method == HttpMethod.Head)
            {
                // HEAD reports the length of the failure page without sending it.
                tx.Response.Headers.ContentLength = body.Length;
                this.Respond(tx, HttpStatusCode.BadGateway);
            }
            else
            {
                tx.Response.Respond(HttpStatusCode.BadGateway, body);
            }
        }

        private void _WebUiServe(HttpTransaction tx, string path, string upstream, byte[] body, string contenttype, bool cachehit, string upstreametag = null)
        {
            try
            {
                // The boot section is applied before the length of the body is taken.
                if (Eldelin.WebUiBoot.Applies(path, contenttype))
                {
                    // Apply may change the length of the body, so the HEAD length and the sent
                    // body below both use the result.
                    body = Eldelin.WebUiBoot.Apply(body, path);
                }

                tx.Response.Headers.ContentType = contenttype;
                tx.Response.Headers.SetHeader("Server", AppEnvironment.AppNameWithModifier + "/" + (Debug.Version?.MachineValue.ToString() ?? "0"));
                tx.Response.Headers.SetHeader("Date", DateTime.UtcNow.ToString("R"));
                // Cacheable upstream resources are marked immutable for 31536000 seconds, which is
                // 365 days. Everything else must be revalidated.
                tx.Response.Headers.SetHeader("Cache-Control", Eldelin.WebUiRoute.IsCacheable(upstream) ? "public, max-age=31536000, immutable" : "no-cache, must-revalidate");
                // The ETag is forwarded only for documents fetched with an upstream tag, so cache
                // hits never carry one.
                if (Eldelin.WebUiRoute.IsDocument(path) && !string.IsNullOrEmpty(upstreametag))
                {
                    tx.Response.Headers.SetHeader("ETag", upstreametag);
                }
                if (tx.Request.Method == HttpMethod.Head)
                {
                    // A 200 with the length that GET would produce, and no bytes.
                    tx.Response.Headers.ContentLength = body.Length;
                    this.Respond(tx, HttpStatusCode.OK);
                    return;
                }

                this.Log.WriteTrace($"[webui] {path} => 200 {body.Length} bytes{(cachehit ? " (cached)" : "")}");
                tx.Response.Respond(HttpStatusCode.OK, body);
            }
            catch (Exception e)
            {
                this.Log.WriteWarning($"[webui] failed to serve '{path}': {e.Message}");
                try
                {
                    this.Respond(tx, HttpStatusCode.InternalServerError);
                }
                catch
                {
                    // The response may already have gone; nothing is owed to a request that cannot be answered.
                }
            }
        }

        /// <summary>
        /// The query string of the request, taken from the raw path, or null when there is none.
        /// </summary>
        private static string _WebUiQueryOf(string rawpath)
        {
            // For example, "/webui/a?x=1" gives "?x=1", and a raw path without '?' gives null.
            if (rawpath == null)
            {
                return null;
            }

            var q = rawpath.IndexOf('?');
            return q < 0 ? null : rawpath.Substring(q);
        }

        /// <summary>
        /// Separator used to split a static request path into the elements that are joined onto the
        /// webroot.
        /// </summary>
        private static readonly char[] _pathseparators = { '/' };
        /// <summary>
        /// Index file names, tried in this order when a directory is requested with a trailing
        /// slash.
        /// </summary>
        private string[] IndexFiles = {"index.html" };
    }
}
