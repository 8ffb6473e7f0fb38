/*
 * Maintains a UPnP event subscription for one event URL and delivers the property values the
 * device sends. Subscribe first connects to the device to learn which local address reaches it,
 * then opens a listener on that address and sends SUBSCRIBE with a callback URL pointing at it.
 * The response callback records the SID, reports the outcome through SubscriptionStatusChanged,
 * and arms a timer that renews at half the granted timeout through the same callback. Each
 * incoming NOTIFY is read as a minimal HTTP request, its XML property set becomes name/value pairs
 * for PropertyValuesUpdated, and the listener is re-armed. Cancel, Dispose and the finalizer set a
 * flag under _lock that every callback checks before acting.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Schema;
using Base;
using Eldelin;

namespace Zalsabex.Audio.UPnP
{
    public class EventSubscription : IDisposable, IUpnpSubscription
    {
        /// <summary>
        /// These separators split the notification header into lines and each header line into a
        /// name and a value.
        /// </summary>
        private static readonly string[] _crlf = new[] {"\r\n"};
        private static readonly char[] _colon = new[] {':'};

        private bool _iscanceled;
        /// <summary>
        /// Guards _iscanceled, _listener, _client and _timer, and serialises event parsing with
        /// cancellation.
        /// </summary>
        private object _lock = new object();

        private Uri _uri;

        /// <summary>
        /// This holds the subscription ID from the last successful SUBSCRIBE response, and renewals
        /// send it back to the device.
        /// </summary>
        private string _sid;

        /// <summary>
        /// The lambda tells the relay how to invoke a handler with a raised value. A property
        /// update carries the name/value pairs from one event message.
        /// </summary>
        private readonly LateAttachRelay<EventPropertyValueDelegate, List<KeyValuePair<string, string>>> _propvalues_relay =
            new LateAttachRelay<EventPropertyValueDelegate, List<KeyValuePair<string, string>>>((h, v) => h(v));

        private readonly LateAttachRelay<SubscriptionStatusDelegate, bool> _status_relay =
            new LateAttachRelay<SubscriptionStatusDelegate, bool>((h, v) => h(v));

        /// <summary>
        /// This is the in-flight SUBSCRIBE request. The response callback reads this field, so each
        /// renewal replaces it before starting its request.
        /// </summary>
        private HttpWebRequest _request;
        private Timer _timer;
        private TcpListener _listener;
        private TcpClient _client;

        public event EventPropertyValueDelegate PropertyValuesUpdated
        {
            add { _propvalues_relay.Add(value); }
            remove { _propvalues_relay.Remove(value); }
        }

        public event SubscriptionStatusDelegate SubscriptionStatusChanged
        {
            add { _status_relay.Add(value); }
            remove { _status_relay.Remove(value); }
        }

        /// <summary>
        /// The constructor only stores the URL; nothing is sent until Subscribe is called.
        /// </summary>
        internal EventSubscription(Uri uri)
        {
            _uri = uri;
        }

        /// <summary>
        /// Collects every child element of each property element in the UPnP event namespace as a
        /// pair of its qualified name and inner text, in document order. For a property whose child
        /// is Volume with text 30, the list gets (Volume, 30).
        /// </summary>
        private void _ParseEventMessage(string body)
        {
            if (body.Trim() == "")
                return; // Work around buggy implementations which return 0 bytes when there is nothing to report

            XmlDocument doc = new XmlDocument();
            // Malformed XML throws here, and the exception propagates to the caller.
            doc.Load(new StringReader(body));

            List<KeyValuePair<string, string>> r = new List<KeyValuePair<string, string>>();

            foreach (XmlNode n in doc.GetElementsByTagName("property", "urn:schemas-upnp-org:event-1-0"))
                foreach (XmlNode nn in n.ChildNodes)
                {
                    XmlElement e = nn as XmlElement;
                    if (e != null)
                    {
                        string name = e.Name;
                        string val = e.InnerText;
                        r.Add(new KeyValuePair<string, string>(name, val));
                    }
                }
            try
            {
                // Handlers are raised only when at least one pair was found. Their exceptions are
                // logged and rethrown, so the notification handler answers 500.
                if (r.Count > 0)
                    _propvalues_relay.Raise(r);
            }
            catch (Exception x)
            {
                Log.WriteWarning("[upnp/service] error in event handler: {0}", x);
                throw;
            }
        }

        internal void Subscribe()
        {
            lock (_lock)
            {
                // A subscription object is single-use: a second call, or a call after Cancel,
                // throws.
                if (_client != null || _listener != null || _iscanceled)
                    throw new InvalidOperationException();

                /* Determine what IP address is appropriate by connecting to the target IP */

                _client = new TcpClient();
                // This connection only serves to find the local address that reaches the device;
                // the listener and the SUBSCRIBE request follow in _TcpClientConnectCallback.
                _client.BeginConnect(_uri.Host, _uri.Port, _TcpClientConnectCallback, null);
            }
        }

        /* 
         * Same as _ReSubscribeCallback, but does a sync rather than async request.  Returns if we got an OK back from the zone.
         */
        public ActionResult TryRenew()
        {
            // Sends a synchronous renewal with the current SID. The result pairs true with the
            // transport status when no response arrived, or with the HTTP status when it was not
            // 200; it pairs false with null on 200. Neither _sid nor the renewal timer is changed.
            HttpWebRequest request = (HttpWebRequest) WebRequest.Create(_uri);
            _AddResubHeaders(request);
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse) request.GetResponse();
            }
            catch (WebException wex)
            {
                // HTTP error statuses arrive as a WebException carrying the response, so its
                // status code is still read below.
                response = (HttpWebResponse) wex.Response;
                if (response == null)
                    return new ActionResult(true, wex.Status.ToString());
            }

            HttpStatusCode code = response.StatusCode;
            response.Dispose();
            if (code != HttpStatusCode.OK)
                return new ActionResult(true, code.ToString());

            return new ActionResult(false, null);
        }

        #region connection startup

        private void _TcpClientConnectCallback(IAsyncResult result)
        {
            try
            {
                _client.EndConnect(result);

                IPAddress ip;
                // If no interface address is found, the local end of the connection just made is
                // used instead.
                if (!IPAddresses.TryGetLocalInterfaceAddress(((IPEndPoint) _client.Client.RemoteEndPoint).Address, out ip))
                {
                    ip = ((IPEndPoint) _client.Client.LocalEndPoint).Address;
                    // A dual-mode socket reports IPv4 as an IPv4-mapped IPv6 address, and mapping
                    // it back keeps the callback URL in plain IPv4 form.
                    if (ip.IsIPv4MappedToIPv6)
                        ip = ip.MapToIPv4();
                }

                _client.Close();

                lock (_lock)
                {
                    // Cancel may have run during the connect, or a listener may already exist; in
                    // either case nothing more is started.
                    if (_iscanceled || _listener != null)
                        return;

                    /* Bind a TCP socket to receive notifications on */
                    _listener = new TcpListener(new LenientIPEndPoint(ip, 0));
                    _listener.Start(10);
                    _listener.BeginAcceptTcpClient(_HandleNotificationCallback, null);

                    /* Issue UPnPv1 event subscription request */
                    _request = (HttpWebRequest) WebRequest.Create(_uri);
                    _request.Method = "SUBSCRIBE";
                    _request.Headers["CALLBACK"] = $"<http://{ip}:{((IPEndPoint) _listener.LocalEndpoint).Port}/>";
                    _request.Headers["NT"] = "upnp:event";
                    _request.Headers["TIMEOUT"] = "Second-1800"; // 30 min request
                    _request.ContentLength = 0;
                    _request.Timeout = 30000; // 30 second http timeout

                    _request.BeginGetResponse(_SubscribeWebResponseCallback, null);
                }
            }
            catch (Exception ex)
            {
                Log.WriteException("Exception in _TcpClientConnectCallback", ex);

                lock (_lock)
                {
                    // Failures after cancellation are not reported. Otherwise subscribers are told
                    // the subscription failed, and exceptions from their handlers are swallowed.
                    if (_iscanceled)
                        return;

                    try
                    {
                        _status_relay.Raise(false);
                    }
                    catch
                    {
                    }
                }
            }
        }

        #endregion

        #region Event Notifications

        /// <summary>
        /// Serves one notification per accepted connection. The finally block re-arms the accept
        /// unless the subscription was cancelled, so one bad request does not stop later ones.
        /// </summary>
        private void _HandleNotificationCallback(IAsyncResult result)
        {
            try
            {
                lock (_lock)
                {
                    if (_iscanceled)
                        return;
                }

                using (TcpClient client = _listener.EndAcceptTcpClient(result))
                {
                    MemoryStream ms = new MemoryStream();

                    NetworkStream ns = client.GetStream();

                    BufferedStream reader = new BufferedStream(ns);
                    StreamWriter writer = new StreamWriter(ns);

                    // Reads the header byte by byte into ms until a line of exactly two bytes, CR
                    // LF, ends it. cr_count is the length of the current line including its
                    // terminator: "NOTIFY / HTTP/1.1" plus CR LF gives 19 and the loop continues,
                    // while a lone CR LF gives 2 and the loop stops.
                    int cr_prev, cr_count;
                    do
                    {
                        cr_prev = 0;
                        cr_count = 0;
                        int ch2 = 0;
                        do
                        {
                            cr_prev = ch2;
                            // ReadByte returns -1 at end of stream, and the check that follows
                            // turns that into an exception.
                            ms.WriteByte((byte) (ch2 = reader.ReadByte()));
                            if (ch2 < 0)
                                throw new Exception("Premature End Of Stream");
                            ++cr_count;
                        } while (ch2 != '\n' || cr_prev != '\r');

                        // Why use / ignore this loop and counter ... Because some streams seem to send extraneous /
                        // premature / stray CRs.
                        // e.g. this might not properly hold CR LF CR LF ... but CR LF CR CR LF or even
                        // CR LF CR LF CR
                    } while (cr_count != 2);
                    // Empty entries are dropped, so lines[0] is the request line and the remaining
                    // entries are header fields.
                    string[] lines = Encoding
                        .UTF8
                        .GetString(ms.ToArray())
                        .Split(_crlf, StringSplitOptions.RemoveEmptyEntries);

                    // Only NOTIFY is accepted, ignoring case and leading blanks. Anything else
                    // gets a 400 reply and is logged by the outer catch.
                    if (!lines[0].Trim().ToLowerInvariant().StartsWith("notify", StringComparison.Ordinal))
                    {
                        writer.Write("HTTP/1.0 400 Bad Request\r\n\r\n");
                        writer.Flush();
                        throw new Exception("not a notify request");
                    }

                    int contentlength = -1;
                    for (int i = 1; i < lines.Length; ++i)
                    {
                        // The split happens at the first colon only, so values containing colons
                        // stay whole.
                        string[] nv = lines[i].Split(_colon, 2);
                        if (nv.Length == 2)
                        {
                            string key = nv[0].Trim();
                            string val = nv[1].Trim();
                            if (String.Compare(key, "content-length", StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                // A non-numeric value throws, and the request is dropped without a
                                // response.
                                contentlength = int.Parse(val, CultureInfo.InvariantCulture);
                            }
                        }
                    }

                    byte[] bytes;

                    // Without a Content-Length header, the body is everything until the sender
                    // closes the connection.
                    if (contentlength == -1)
                    {
                        MemoryStream msread = new MemoryStream();
                        _CopyStream(reader, msread);
                        bytes = msread.ToArray();
                    }
                    else
                    {
                        // A value of -1 takes the branch above, the same as an absent header; any
                        // other negative value is rejected here.
                        if (contentlength < 0)
                            throw new Exception("invalid content-length");

                        int rem = contentlength;

                        MemoryStream msbody = new MemoryStream();
                        byte[] chunk = new byte[32768];
                        // Reads exactly contentlength bytes, asking for at most 32768 per call, so
                        // 40000 needs at least two reads. A stream that ends early throws.
                        while (rem > 0)
                        {
                            int read = reader.Read(chunk, 0, Math.Min(chunk.Length, rem));
                            if (read <= 0)
                                throw new Exception("short read");
                            msbody.Write(chunk, 0, read);
                            rem -= read;
                        }
                        bytes = msbody.ToArray();
                    }

                    string str = Encoding.UTF8.GetString(bytes);

                    // parse xml - this may fail spectacularly
                    try
                    {
                        // Parsing and raising happen under _lock, so no notification is delivered
                        // once Cancel has returned.
                        lock (_lock)
                        {
                            if (_iscanceled)
                                return;

                            _ParseEventMessage(str);
                        }
                        // Any parse or handler failure is answered with 500 instead.
                        writer.Write("HTTP/1.0 200 OK\r\n\r\n");
                        writer.Flush();
                    }
                    catch
                    {
                        writer.Write("HTTP/1.0 500 Internal Server Error\r\n\r\n");
                        writer.Flush();
                    }
                }
            }
            catch (SocketException ex)
            {
                // Socket errors end the subscription. Cancel sets the flag, so the finally block
                // does not re-arm.
                Debug.WriteWarning("Canceling event subscription due to error handling notification socket: " + ex);
                Cancel();
            }
            catch (Exception ex)
            {
                Debug.WriteWarning("Error handling notification socket: " + ex);
            }
            finally
            {
                // The listener is re-armed after every notification, successful or not, unless the
                // subscription was cancelled.
                lock (_lock)
                    if (!_iscanceled)
                        _listener.BeginAcceptTcpClient(_HandleNotificationCallback, null);
            }
        }

        /// <summary>
        /// Copies until Read returns 0.
        /// </summary>
        private static void _CopyStream(BufferedStream from, MemoryStream to)
        {
            byte[] bytes = new byte[32768];
            while (true)
            {
                int r = from.Read(bytes, 0, bytes.Length);
                if (r <= 0)
                    break;
                to.Write(bytes, 0, r);
            }
        }

        #endregion

        #region subscription

        /// <summary>
        /// Handles both the initial SUBSCRIBE and every renewal. A WebException carrying a response
        /// is treated like a normal response, so an error status still reaches the checks below.
        /// </summary>
        private void _SubscribeWebResponseCallback(IAsyncResult result)
        {
            HttpWebResponse response;
            string str;

            try
            {
                try
                {
                    response = (HttpWebResponse) _request.EndGetResponse(result);
                }
                catch (WebException ex)
                {
                    response = (HttpWebResponse) ex.Response;
                }

                // The body is read before the lock is taken.
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    str = reader.ReadToEnd();

                lock (_lock)
                {
                    if (_iscanceled)
                        return;

                    string sid = response.Headers.Get("SID");
                    string tmo = response.Headers.Get("TIMEOUT");
                    int timeout_seconds = -1;

                    // Success needs status 200, both SID and TIMEOUT headers, and a TIMEOUT value
                    // that _ParseTimeout accepts.
                    bool ok = response.StatusCode == HttpStatusCode.OK &&
                              sid != null &&
                              tmo != null &&
                              _ParseTimeout(tmo, out timeout_seconds);
                    if (!ok)
                    {
                        Debug.WriteWarning("[upnp] Subscription failed, subscription uri: {0}, status code: {1}", _uri, response.StatusCode);
                    }

                    // Status handlers hear every outcome, including each renewal.
                    _status_relay.Raise(ok);

                    if (ok)
                    {
                        // The SID is stored trimmed because renewal headers send it back as is.
                        _sid = sid.Trim();

                        if (timeout_seconds > 0)
                        {
                            if (_timer != null)
                            {
                                try
                                {
                                    _timer.Dispose();
                                }
                                catch
                                {
                                }
                            }

                            // This one-shot timer fires at half the granted timeout: 1800 seconds
                            // gives 1800 × 500 = 900000 ms, so renewal comes after 15 minutes. An
                            // infinite timeout yields -1 and no timer, so no renewal is scheduled.
                            _timer = new Timer(_ReSubscribeCallback, null, timeout_seconds * 500, Timeout.Infinite);
                        }

                        // The response body is handled as an event message, and an empty body
                        // returns early.
                        _ParseEventMessage(str);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and, unless the subscription was cancelled, reported as a
                // failed subscription. Exceptions from status handlers are swallowed.
                Log.WriteWarning("Exception in _SubscribeWebResponseCallback, URI: {0}: {1}", _uri, ex);
                lock (_lock)
                {
                    if (_iscanceled)
                        return;

                    try
                    {
                        Debug.WriteWarning("[upnp] Subscription failed: " + ex.Message);
                        _status_relay.Raise(false);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// This timer callback sends the renewal. Its response goes through
        /// _SubscribeWebResponseCallback, which arms the next timer, so renewals chain for as long
        /// as the device keeps accepting them.
        /// </summary>
        private void _ReSubscribeCallback(object state)
        {
            _request = (HttpWebRequest) WebRequest.Create(_uri);
            _AddResubHeaders(_request);
            _request.BeginGetResponse(_SubscribeWebResponseCallback, null);
        }

        /// <summary>
        /// A renewal carries the SID and no CALLBACK or NT, which is how UPnP eventing tells it
        /// apart from a new subscription.
        /// </summary>
        private void _AddResubHeaders(HttpWebRequest request)
        {
            request.Method = "SUBSCRIBE";
            request.Headers["SID"] = _sid;
            request.Headers["TIMEOUT"] = "Second-1800"; // 30 min request
            request.Timeout = 30000; // 30 second http timeout
        }

        /// <summary>
        /// The value is accepted with or without a case-insensitive Second- prefix. "Second-1800"
        /// gives 1800; "Second-infinite" or "infinite" gives -1 with true; "abc" gives false.
        /// </summary>
        private bool _ParseTimeout(string timeout, out int timeout_seconds)
        {
            timeout = timeout.Trim().ToLowerInvariant();

            if (timeout.StartsWith("second-", StringComparison.Ordinal))
                timeout = timeout.Substring("second-".Length);

            if (timeout == "infinite")
            {
                timeout_seconds = -1;
                return true;
            }

            return int.TryParse(timeout, out timeout_seconds);
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Cancel();
        }

        /// <summary>
        /// The finalizer cancels as well, so a subscription that is never disposed still stops its
        /// listener and timer when collected.
        /// </summary>
        ~EventSubscription()
        {
            Dispose();
        }

        #endregion

        #region IUpnpSubscription Members

        /// <summary>
        /// Repeated calls are harmless: only the first stops the listener and the timer, and later
        /// calls just log and return.
        /// </summary>
        public void Cancel()
        {
            Log.WriteTrace("[upnp/service] canceling subscription, URI: {0}", _uri);

            lock (_lock)
            {
                if (_iscanceled)
                    return;
                _iscanceled = true;

                if (_listener != null)
                {
                    try
                    {
                        // Stopping the listener ends the pending accept, and its callback then
                        // finds _iscanceled set and does not re-arm.
                        _listener.Stop();
                    }
                    catch
                    {
                    }
                    _listener = null;
                }

                if (_timer != null)
                {
                    try
                    {
                        _timer.Dispose();
                    }
                    catch
                    {
                    }
                    _timer = null;
                }
            }
        }

        #endregion
    }
}
