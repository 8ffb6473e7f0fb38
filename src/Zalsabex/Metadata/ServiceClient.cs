/*
 * Posts binary-encoded messages or JSON to a named service, with retries that a ServiceWatcher
 * governs. A probe of the service's /status URL reports whether the service is up. Each attempt is
 * authorized over the body hash. After a failed attempt, the watcher or a Retry-After header sets
 * the delay before a timer reposts. Same-origin 301 and 307 redirects are followed by reposting
 * under the base taken from the Location header. Callers get a Result through a callback, and
 * Dispose releases the watcher.
 */
using System;
using System.IO;
using System.Net;
using Messaging;
using Zalsabex.ServiceProxies;
using Base;

namespace Zalsabex.Metadata
{

    // this is a generic service client, that uses the services library for reliability.

    public class ServiceResponse
    {
        /// <summary>
        /// Status and data are fixed at construction; the setters are private.
        /// </summary>
        public ResponseStatus Status { get; private set; }
        public IMessage Data { get; private set; }

        public ServiceResponse(ResponseStatus s, IMessage d = null)
        {
            Status = s;
            Data = d;
        }
    }


    public class ServiceClient : IDisposable
    {
        string _svcname;
        int _protocolversion;
        string _urlroot;
        IAuthProvider _authprovider;

        string UrlBase { get { return _urlroot; } }
        public IAuthProvider AuthProvider { get { return _authprovider ?? DefaultAuthProvider; } set { _authprovider = value; } }
        public static IAuthProvider DefaultAuthProvider { get; set; } = new NullAuthProvider();

        string AuthParams => $"uid={Eldelin.Debug.UserId}&lid={Eldelin.Debug.LicenseId}&token={Eldelin.Debug.Token}";

        public ServiceWatcher Watcher { get; private set; }

        /// <summary>
        /// The service name is lowercased for log messages, but the watcher is created with the
        /// name as given.
        /// </summary>
        public ServiceClient(string servicename, int protocolversion, string urlroot)
        {
            _urlroot = urlroot;

            _svcname = servicename.ToLower();

            _protocolversion = protocolversion;

            Watcher = new ServiceWatcher(servicename, () =>
                {
                    // Any exception from the /status request, including a non-success HTTP status
                    // that GetResponse raises, makes the probe report false.
                    try
                    {
                        using ((WebRequest.Create(UrlBase + "/status") as HttpWebRequest).GetResponse())
                        {
                            return true;
                        }
                    }
                    catch
                    { }
                    return false;
                });
        }

        /// <summary>
        /// The request is encoded with the binary encoder. A reply is decoded only when its
        /// Content-Type is exactly "application/octet-stream". Any other type, a decode exception,
        /// or a null decoded message all end as NotAvailable.
        /// </summary>
        public void PostRequest(string url_path, IMessage request, ResultCallback<IMessage> cb_result)
        {
            var ms = new MemoryStream();
            var bw = new PELRAVIA.BinaryWriter(ms);
            var me = new PELRAVIAMessageEncoder(bw);
            me.EncodeMessage(request);

            _Post(UrlBase, url_path, ms.ToArray(), "application/pelravia-binary", (Result<HttpUtils.Response> result) =>
            {
                if (result.IsFailure)
                {
                    cb_result(result.Status);
                    return;
                }

                IMessage ret = null;
                if (result.Value.Headers["Content-Type"] == "application/octet-stream")
                {
                    try
                    {
                        var br = new PELRAVIA.BinaryReader(result.Value.ResponseStream);
                        var md = new PELRAVIAMessageDecoder(br);
                        ret = md.DecodeMessage();
                    }
                    catch (Exception e)
                    {
                        Eldelin.Debug.WriteWarning("error decoding response: " + e);
                    }
                }
                
                if (ret == null)
                {
                    cb_result(Status.NotAvailable);
                    return;
                }

                cb_result(new Result<IMessage>(ret));
            });
        }

        /// <summary>
        /// The JSON reply body is returned as raw bytes, whatever its content type.
        /// </summary>
        public void PostRequest(string url_path, string json, ResultCallback<byte[]> cb_result)
        {
            _Post(UrlBase, url_path, System.Text.Encoding.UTF8.GetBytes(json), "application/json", (Result<HttpUtils.Response> result) =>
            {
                if (result.IsFailure)
                {
                    cb_result(result.Status);
                    return;
                }
                cb_result(new Result<byte[]>(result.Value.ResponseStream.ToArray()));
            });
        }

        /// <summary>
        /// Every call, retries and redirects included, re-authorizes because it recomputes the URL,
        /// hash and auth headers. The auth parameters are appended to the path, so url_path must
        /// not carry a query string of its own.
        /// </summary>
        async void _Post(string url_base, string url_path, byte[] data, string content_type, ResultCallback<HttpUtils.Response> cb_result)
        {
            var url = url_base + url_path + "?" + AuthParams;
            string auth_header = null;
            DateTime? date_header = null;

            var data_hash = Zalsabex.ServiceProxies.AuthProviderUtils.ContentHash(data);

            var auth = await AuthProvider.Authorize("POST", url, data_hash, content_type);
            if (auth.IsSuccess)
            {
                auth_header = auth.AuthorizationHeader;
                date_header = auth.DateHeader;
            }

            HttpUtils.PostAsync(url, data, (HttpUtils.Response resp) =>
                {
                    if (resp.Error != null)
                    {
                        // ask the watcher if we should retry, and for how long;
                        // if so, re-queue the attempt after the time, otherwise return error to caller;
                        // we can get other responses back from watcher;

                        int? waittime = null;
                        // Retry-After is read as a whole number of seconds; a value that does not
                        // convert (such as an HTTP date) is ignored, and the watcher's suggestion
                        // is used instead.
                        if (resp.StatusCode == HttpStatusCode.ServiceUnavailable)
                        {
                            // note wanted wait time if we can...
                            var hdr = resp.Headers["Retry-After"];
                            if (hdr != null)
                            {
                                try
                                {
                                    waittime = Convert.ToInt32(hdr);
                                }
                                catch
                                {
                                }
                            }
                        }
                        else if (resp.StatusCode == HttpStatusCode.Gone)
                        {
                            // this is odd; like other more actionable errors, the caller should know and be able to respond to it as well;
                            // we dont have a way of notifying whatever is on top that we're having this issue, so just give it to the user...;
                            Eldelin.Debug.WriteWarning("update is needed. our {0} supports protocol version, {1}, is out of date.", _svcname, _protocolversion);

                            cb_result(Status.InvalidProtocolVersion);
                            return;
                        }
                        else if (resp.StatusCode == HttpStatusCode.Forbidden)
                        {
                            // similar to above, but one we can handle gracefully if we need to
                            Eldelin.Debug.WriteWarning("our service credentials are out of date: update is needed.");

                            cb_result(Status.Unauthorized);
                            return;
                        }

                        // Called for each failed attempt other than 410 and 403. The watcher
                        // either returns a suggested delay or throws ServiceUnavailableException
                        // to stop the retries. A Retry-After value takes priority over the
                        // suggestion.
                        try
                        {
                            var suggestedwaittime = Watcher.OnRequestFailed(resp.Error, null);
                            if (!waittime.HasValue) waittime = suggestedwaittime;
                        }
                        catch (ServiceUnavailableException)
                        {
                            cb_result(Status.NotAvailable);
                            return;
                        }

                        // The delay is in seconds and the timer takes milliseconds, so a
                        // Retry-After of 5 gives 5000. The retry is scheduled on the current
                        // calling thread, and the same callback is handed on, so the caller still
                        // gets exactly one result.
                        CallingThread.Current.AddOneShotTimer((waittime.Value * 1000), () =>
                        {
                            // retry;
                            _Post(url_base, url_path, data, content_type, cb_result);
                        });
                        return;
                    }

                    if (resp.StatusCode == HttpStatusCode.OK)
                    {
                        cb_result(new Result<HttpUtils.Response>(resp));
                    }
                    else if ((resp.StatusCode == HttpStatusCode.Moved) || (resp.StatusCode == HttpStatusCode.RedirectKeepVerb))
                    {
                        // these responses carry the service's current url path, so take the new base from it;
                        // this is how a changed version number in the url is handed over

                        var url1 = resp.Headers["Location"];
                        if (_IsSameOrigin(url_base + url_path, url1) && url1.EndsWith(url_path, StringComparison.Ordinal))
                        {
                            var base1 = url1.Substring(0, url1.Length - url_path.Length);

                            _Post(base1, url_path, data, content_type, cb_result);
                        }
                        else
                        {
                            Eldelin.Debug.WriteWarning("[{0}] got http {1} with a location on another host while posting to service", _svcname, resp.StatusCode);
                            cb_result(Status.NetworkError);
                        }

                    }
                    else
                    {
                        Eldelin.Debug.WriteWarning("[{0}] got http {1} while posting to service", _svcname, resp.StatusCode);
                        cb_result(Status.NetworkError);
                    }

                    // Any completed HTTP exchange counts as a success for the watcher, including
                    // redirects and unexpected status codes.
                    Watcher.OnRequestSucceeded();
                }, content_type, 100000, ClientUserAgent.Instance.Internal, auth_header, date_header);
        }

        /// <summary>
        /// Compares scheme, host and port case-insensitively. A null or non-absolute location
        /// returns false.
        /// </summary>
        private static bool _IsSameOrigin(string current, string location)
        {
            Uri currentUri, locationUri;
            if (location == null
                || !Uri.TryCreate(current, UriKind.Absolute, out currentUri)
                || !Uri.TryCreate(location, UriKind.Absolute, out locationUri))
                return false;
            return Uri.Compare(currentUri, locationUri, UriComponents.SchemeAndServer, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// Setting Watcher to null makes a second Dispose a no-op.
        /// </summary>
        public void Dispose()
        {
            if (Watcher != null)
                Watcher.Dispose();
            Watcher = null;
        }
    }
}
