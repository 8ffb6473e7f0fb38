// Stand-in for the ohNet UPnP library (OpenHome.Net, not served by any registry here): the
// control point's device list, devices and the proxy base, with the members that the Songcast
// Direct transport calls. It does the UPnP work itself: SSDP search and announcements over UDP
// multicast, device descriptions over HTTP, SOAP actions, and GENA event subscriptions whose
// NOTIFY requests a small HTTP listener of this process receives.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using OpenHome.Net.Core;

namespace OpenHome.Net.ControlPoint
{
    public delegate void CallbackAsyncComplete(IntPtr asyncHandle);

    public interface ICpDevice
    {
        string Udn();
        bool GetAttribute(string key, out string value);
    }

    public interface ICpDeviceList : IDisposable
    {
        void Refresh();
    }

    /// <summary>A UPnP device found on the network: its UDN, where its description lies and the
    /// services that description lists.</summary>
    public class CpDevice : ICpDevice
    {
        private readonly string _udn;
        private readonly string _location;
        internal readonly ControlPointStack Stack;
        internal readonly List<CpService> Services;

        internal CpDevice(string udn, string location, ControlPointStack stack, List<CpService> services)
        {
            _udn = udn;
            _location = location;
            Stack = stack;
            Services = services;
        }

        public string Udn() { return _udn; }

        public bool GetAttribute(string key, out string value)
        {
            // Only Upnp.Location gives a value here; ohNet also answers other Upnp. keys, such as
            // Upnp.FriendlyName and Upnp.DeviceXml, which return false in this stub.
            value = key == "Upnp.Location" ? _location : null;
            return value != null;
        }

        /// <summary>The device's service of the given domain and type at the given version or later.</summary>
        internal CpService FindService(string domain, string type, uint version)
        {
            string prefix = "urn:" + domain.Replace('.', '-') + ":service:" + type + ":";
            foreach (var s in Services)
            {
                uint v;
                if (s.ServiceType.StartsWith(prefix, StringComparison.Ordinal) && uint.TryParse(s.ServiceType.Substring(prefix.Length), out v) && v >= version)
                    return s;
            }
            return null;
        }

        public override string ToString() { return _udn; }
    }

    internal class CpService
    {
        public string ServiceType;
        public Uri ControlUrl;
        public Uri EventSubUrl;
    }

    public class CpDeviceList : ICpDeviceList
    {
        public delegate void ChangeHandler(CpDeviceList list, ICpDevice device);

        const string SsdpAddress = "239.255.255.250";
        const int SsdpPort = 1900;
        const int SearchMx = 1;

        private readonly ControlPointStack _stack;
        private readonly string _domain;
        private readonly string _type;
        private readonly uint _version;
        private readonly ChangeHandler _added;
        private readonly ChangeHandler _removed;
        private readonly object _lock = new object();
        private readonly Dictionary<string, CpDevice> _devices = new Dictionary<string, CpDevice>();
        private readonly Dictionary<string, DateTime> _lastseen = new Dictionary<string, DateTime>();
        private readonly HashSet<string> _pending = new HashSet<string>();
        private Socket _search;
        private Socket _notify;
        private bool _disposed;

        internal CpDeviceList(ControlPointStack stack, string domain, string type, uint version, ChangeHandler added, ChangeHandler removed)
        {
            _stack = stack;
            _domain = domain.Replace('.', '-');
            _type = type;
            _version = version;
            _added = added;
            _removed = removed;
            OpenNotifySocket();
            Refresh();
        }

        private string SearchTarget { get { return "urn:" + _domain + ":service:" + _type + ":" + _version; } }

        private void OpenNotifySocket()
        {
            try
            {
                var s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                s.Bind(new IPEndPoint(IPAddress.Any, SsdpPort));
                s.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(IPAddress.Parse(SsdpAddress), _stack.Adapter.IpAddress));
                _notify = s;
                StartReceiving(s);
            }
            catch (SocketException)
            {
                // Another listener holds the port without sharing it: devices are still found by
                // searching, only their announcements are missed.
            }
        }

        /// <summary>Searches again; devices that do not answer within the search window are removed.</summary>
        public void Refresh()
        {
            Socket s;
            lock (_lock)
            {
                if (_disposed) return;
                if (_search == null)
                {
                    _search = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                    _search.Bind(new IPEndPoint(_stack.Adapter.IpAddress, 0));
                    _search.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, _stack.Adapter.IpAddress.GetAddressBytes());
                    StartReceiving(_search);
                }
                s = _search;
            }
            DateTime started = DateTime.UtcNow;
            byte[] msg = Encoding.ASCII.GetBytes("M-SEARCH * HTTP/1.1\r\nHOST: " + SsdpAddress + ":" + SsdpPort + "\r\nMAN: \"ssdp:discover\"\r\nMX: " + SearchMx + "\r\nST: " + SearchTarget + "\r\n\r\n");
            var target = new IPEndPoint(IPAddress.Parse(SsdpAddress), SsdpPort);
            try
            {
                s.SendTo(msg, target);
                s.SendTo(msg, target);
            }
            catch (Exception)
            {
                return;
            }
            Task.Delay(TimeSpan.FromSeconds(SearchMx + 2)).ContinueWith(_ => RemoveUnseenSince(started));
        }

        private void RemoveUnseenSince(DateTime started)
        {
            List<CpDevice> gone;
            lock (_lock)
            {
                if (_disposed) return;
                gone = _devices.Values.Where(d => _lastseen[d.Udn()] < started).ToList();
                foreach (var d in gone)
                {
                    _devices.Remove(d.Udn());
                    _lastseen.Remove(d.Udn());
                }
            }
            foreach (var d in gone)
                _removed?.Invoke(this, d);
        }

        private void StartReceiving(Socket s)
        {
            var thread = new Thread(() =>
            {
                var buf = new byte[8192];
                while (true)
                {
                    int n;
                    try { n = s.Receive(buf); }
                    catch (Exception) { return; }
                    try { Handle(Encoding.ASCII.GetString(buf, 0, n)); }
                    catch (Exception) { }
                }
            });
            thread.IsBackground = true;
            thread.Name = "ohNet ssdp";
            thread.Start();
        }

        /// <summary>A search answer or an announcement: alive adds the device, byebye removes it.</summary>
        private void Handle(string message)
        {
            var lines = message.Split(new[] { "\r\n" }, StringSplitOptions.None);
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var line in lines.Skip(1))
            {
                int colon = line.IndexOf(':');
                if (colon > 0)
                    headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
            }
            string st;
            if (!headers.TryGetValue(lines[0].StartsWith("NOTIFY", StringComparison.Ordinal) ? "NT" : "ST", out st) || !MatchesTarget(st))
                return;
            string usn;
            if (!headers.TryGetValue("USN", out usn) || !usn.StartsWith("uuid:", StringComparison.OrdinalIgnoreCase))
                return;
            string udn = usn.Substring(5);
            int sep = udn.IndexOf("::", StringComparison.Ordinal);
            if (sep >= 0) udn = udn.Substring(0, sep);

            string nts;
            if (headers.TryGetValue("NTS", out nts) && nts == "ssdp:byebye")
            {
                CpDevice gone = null;
                lock (_lock)
                {
                    if (_devices.TryGetValue(udn, out gone))
                    {
                        _devices.Remove(udn);
                        _lastseen.Remove(udn);
                    }
                }
                if (gone != null)
                    _removed?.Invoke(this, gone);
                return;
            }

            string location;
            if (!headers.TryGetValue("LOCATION", out location))
                return;
            lock (_lock)
            {
                if (_disposed) return;
                if (_devices.ContainsKey(udn))
                {
                    _lastseen[udn] = DateTime.UtcNow;
                    return;
                }
                if (!_pending.Add(udn))
                    return;
            }
            Task.Run(() => AddDevice(udn, location));
        }

        private bool MatchesTarget(string st)
        {
            string prefix = "urn:" + _domain + ":service:" + _type + ":";
            uint v;
            return st.StartsWith(prefix, StringComparison.Ordinal) && uint.TryParse(st.Substring(prefix.Length), out v) && v >= _version;
        }

        private async Task AddDevice(string udn, string location)
        {
            CpDevice device = null;
            try
            {
                string xml = await Http.Client.GetStringAsync(location);
                device = new CpDevice(udn, location, _stack, ReadServices(xml, udn, new Uri(location)));
            }
            catch (Exception)
            {
            }
            lock (_lock)
            {
                _pending.Remove(udn);
                if (device == null || _disposed || _devices.ContainsKey(udn))
                    return;
                _devices[udn] = device;
                _lastseen[udn] = DateTime.UtcNow;
            }
            _added?.Invoke(this, device);
        }

        /// <summary>The services of the device with this UDN in a device description (the root
        /// device when none carries it); their URLs resolve against URLBase or the description's own.</summary>
        internal static List<CpService> ReadServices(string xml, string udn, Uri location)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            var ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("d", "urn:schemas-upnp-org:device-1-0");
            var urlbase = doc.SelectSingleNode("/d:root/d:URLBase", ns);
            Uri baseuri = urlbase != null && !string.IsNullOrWhiteSpace(urlbase.InnerText) ? new Uri(urlbase.InnerText.Trim()) : location;

            XmlNode device = null;
            foreach (XmlNode d in doc.SelectNodes("//d:device", ns))
            {
                var u = d.SelectSingleNode("d:UDN", ns);
                if (u != null && u.InnerText.Trim().Equals("uuid:" + udn, StringComparison.OrdinalIgnoreCase))
                    device = d;
            }
            device = device ?? doc.SelectSingleNode("/d:root/d:device", ns);

            var services = new List<CpService>();
            foreach (XmlNode s in device.SelectNodes("d:serviceList/d:service", ns))
            {
                services.Add(new CpService
                {
                    ServiceType = s.SelectSingleNode("d:serviceType", ns).InnerText.Trim(),
                    ControlUrl = new Uri(baseuri, s.SelectSingleNode("d:controlURL", ns).InnerText.Trim()),
                    EventSubUrl = new Uri(baseuri, s.SelectSingleNode("d:eventSubURL", ns).InnerText.Trim()),
                });
            }
            return services;
        }

        public void Dispose()
        {
            lock (_lock)
            {
                if (_disposed) return;
                _disposed = true;
                _search?.Dispose();
                _notify?.Dispose();
                _devices.Clear();
            }
        }
    }

    public class CpUpnpDeviceListFactory
    {
        private readonly ControlPointStack _stack;

        public CpUpnpDeviceListFactory(ControlPointStack stack)
        {
            _stack = stack;
        }

        /// <summary>A list of the devices offering the service (domain as "av.openhome.org") at this
        /// version or later.</summary>
        public ICpDeviceList CreateListServiceType(string domain, string serviceType, uint version, CpDeviceList.ChangeHandler added, CpDeviceList.ChangeHandler removed)
        {
            return new CpDeviceList(_stack, domain, serviceType, version, added, removed);
        }
    }

    public class ProxyError : Exception
    {
        public readonly uint Code;

        public ProxyError(uint code, string description) : base(description)
        {
            Code = code;
        }
    }

    internal static class Http
    {
        internal static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
    }

    /// <summary>
    /// Base of the service proxies: invokes the service's actions as SOAP requests and keeps its
    /// evented properties from GENA notifications. The first notification after Subscribe raises
    /// the initial event, later ones the changed handlers of the properties they carry, then the
    /// general changed handler. Handlers run on the library's threads.
    /// </summary>
    public class CpProxy : IDisposable
    {
        const int SubscriptionSeconds = 1800;

        private static long _nexthandle;
        private static readonly ConcurrentDictionary<long, Task<string[]>> _pendingactions = new ConcurrentDictionary<long, Task<string[]>>();

        private readonly CpDevice _device;
        private readonly CpService _service;
        private readonly string _domain;
        private readonly string _type;
        private readonly object _lock = new object();
        private readonly Dictionary<string, string> _properties = new Dictionary<string, string>();
        private readonly Dictionary<string, Action> _propertychanged = new Dictionary<string, Action>();
        private Action _initialevent;
        private Action _changed;
        private string _callbackpath;
        private string _sid;
        private Timer _renew;
        private bool _initialreceived;

        protected CpProxy(string domain, string type, uint version, ICpDevice device)
        {
            _device = (CpDevice)device;
            _domain = domain;
            _type = type;
            _service = _device.FindService(domain, type, version);
        }

        private CpService Service
        {
            get
            {
                if (_service == null)
                    throw new ProxyError(401, "device " + _device.Udn() + " has no " + _domain + " " + _type + " service");
                return _service;
            }
        }

        public void SetPropertyInitialEvent(Action handler) { lock (_lock) _initialevent = handler; }
        public void SetPropertyChanged(Action handler) { lock (_lock) _changed = handler; }
        protected void SetPropertyChanged(string property, Action handler) { lock (_lock) _propertychanged[property] = handler; }

        protected string PropertyString(string name)
        {
            lock (_lock)
            {
                string value;
                return _properties.TryGetValue(name, out value) ? value : null;
            }
        }

        protected uint PropertyUint(string name)
        {
            uint value;
            uint.TryParse(PropertyString(name), out value);
            return value;
        }

        protected bool PropertyBool(string name)
        {
            return ParseBool(PropertyString(name));
        }

        protected static bool ParseBool(string value)
        {
            return value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase) || string.Equals(value, "yes", StringComparison.OrdinalIgnoreCase);
        }

        protected static string Arg(bool value) { return value ? "1" : "0"; }
        protected static string Arg(uint value) { return value.ToString(); }

        /// <summary>Invokes an action with its named input arguments and returns its output
        /// arguments in the order the device answers them.</summary>
        protected string[] Invoke(string action, params string[] namesAndValues)
        {
            return InvokeAsync(action, namesAndValues).GetAwaiter().GetResult();
        }

        protected void BeginInvoke(string action, CallbackAsyncComplete callback, params string[] namesAndValues)
        {
            long handle = Interlocked.Increment(ref _nexthandle);
            var task = InvokeAsync(action, namesAndValues);
            _pendingactions[handle] = task;
            task.ContinueWith(_ => callback(new IntPtr(handle)));
        }

        protected string[] EndInvoke(IntPtr asyncHandle)
        {
            Task<string[]> task;
            if (!_pendingactions.TryRemove(asyncHandle.ToInt64(), out task))
                throw new ProxyError(0, "unknown async handle");
            return task.GetAwaiter().GetResult();
        }

        private async Task<string[]> InvokeAsync(string action, string[] namesAndValues)
        {
            var service = Service;
            var body = new StringBuilder();
            body.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?><s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\" s:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\"><s:Body>");
            body.Append("<u:").Append(action).Append(" xmlns:u=\"").Append(service.ServiceType).Append("\">");
            for (int i = 0; i + 1 < namesAndValues.Length; i += 2)
                body.Append('<').Append(namesAndValues[i]).Append('>').Append(SecurityElementEscape(namesAndValues[i + 1])).Append("</").Append(namesAndValues[i]).Append('>');
            body.Append("</u:").Append(action).Append("></s:Body></s:Envelope>");

            var request = new HttpRequestMessage(HttpMethod.Post, service.ControlUrl);
            request.Content = new StringContent(body.ToString(), Encoding.UTF8, "text/xml");
            request.Headers.TryAddWithoutValidation("SOAPACTION", "\"" + service.ServiceType + "#" + action + "\"");
            HttpResponseMessage response;
            try
            {
                response = await Http.Client.SendAsync(request).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                throw new ProxyError(0, action + ": " + e.Message);
            }
            string text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            var doc = new XmlDocument();
            try
            {
                doc.LoadXml(text);
            }
            catch (XmlException)
            {
                throw new ProxyError((uint)response.StatusCode, action + ": HTTP " + (int)response.StatusCode);
            }
            if (!response.IsSuccessStatusCode)
            {
                var code = doc.GetElementsByTagName("errorCode");
                var desc = doc.GetElementsByTagName("errorDescription");
                uint errorcode;
                uint.TryParse(code.Count > 0 ? code[0].InnerText : null, out errorcode);
                throw new ProxyError(errorcode, action + ": " + (desc.Count > 0 ? desc[0].InnerText : "HTTP " + (int)response.StatusCode));
            }
            var reply = doc.GetElementsByTagName(action + "Response", service.ServiceType);
            if (reply.Count == 0)
                throw new ProxyError(0, action + ": no response element");
            return reply[0].ChildNodes.OfType<XmlElement>().Select(e => e.InnerText).ToArray();
        }

        private static string SecurityElementEscape(string value)
        {
            return System.Security.SecurityElement.Escape(value ?? "");
        }

        public void Subscribe()
        {
            var service = Service;
            string path;
            lock (_lock)
            {
                if (_callbackpath != null) return;
                _initialreceived = false;
                _callbackpath = "/" + Guid.NewGuid().ToString("N");
                path = _callbackpath;
            }
            EventServer.Register(path, this);
            Task.Run(() => SendSubscribe(service, path, null));
        }

        private async Task SendSubscribe(CpService service, string path, string sid)
        {
            var request = new HttpRequestMessage(new HttpMethod("SUBSCRIBE"), service.EventSubUrl);
            if (sid == null)
            {
                var address = _device.Stack.Adapter.IpAddress;
                request.Headers.TryAddWithoutValidation("CALLBACK", "<http://" + address + ":" + EventServer.Port + path + ">");
                request.Headers.TryAddWithoutValidation("NT", "upnp:event");
            }
            else
            {
                request.Headers.TryAddWithoutValidation("SID", sid);
            }
            request.Headers.TryAddWithoutValidation("TIMEOUT", "Second-" + SubscriptionSeconds);
            int seconds = SubscriptionSeconds;
            try
            {
                var response = await Http.Client.SendAsync(request).ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    // A renewal the device no longer knows starts a fresh subscription.
                    if (sid != null)
                        await SendSubscribe(service, path, null).ConfigureAwait(false);
                    return;
                }
                IEnumerable<string> values;
                if (response.Headers.TryGetValues("SID", out values))
                    sid = values.First();
                if (response.Headers.TryGetValues("TIMEOUT", out values))
                {
                    string t = values.First();
                    int parsed;
                    if (t.StartsWith("Second-", StringComparison.OrdinalIgnoreCase) && int.TryParse(t.Substring(7), out parsed) && parsed > 0)
                        seconds = parsed;
                }
            }
            catch (Exception)
            {
                seconds = 60;
            }
            lock (_lock)
            {
                if (_callbackpath != path) return;
                _sid = sid;
                _renew?.Dispose();
                _renew = new Timer(_ => Task.Run(() => SendSubscribe(service, path, _sid)), null, TimeSpan.FromSeconds(Math.Max(seconds / 2, 5)), Timeout.InfiniteTimeSpan);
            }
        }

        public void Unsubscribe()
        {
            string sid, path;
            lock (_lock)
            {
                path = _callbackpath;
                sid = _sid;
                _callbackpath = null;
                _sid = null;
                _renew?.Dispose();
                _renew = null;
            }
            if (path == null) return;
            EventServer.Unregister(path);
            if (sid != null && _service != null)
            {
                var request = new HttpRequestMessage(new HttpMethod("UNSUBSCRIBE"), _service.EventSubUrl);
                request.Headers.TryAddWithoutValidation("SID", sid);
                Http.Client.SendAsync(request).ContinueWith(t => { var _ = t.Exception; });
            }
        }

        /// <summary>A NOTIFY body: the property set of the service's evented variables.</summary>
        internal void ReportEvent(string propertyset)
        {
            var doc = new XmlDocument();
            doc.LoadXml(propertyset);
            var changed = new List<Action>();
            Action initial = null, any;
            lock (_lock)
            {
                foreach (XmlElement property in doc.GetElementsByTagName("property", "urn:schemas-upnp-org:event-1-0"))
                {
                    foreach (XmlElement variable in property.ChildNodes.OfType<XmlElement>())
                    {
                        _properties[variable.LocalName] = variable.InnerText;
                        Action handler;
                        if (_propertychanged.TryGetValue(variable.LocalName, out handler) && handler != null)
                            changed.Add(handler);
                    }
                }
                any = _changed;
                if (!_initialreceived)
                {
                    _initialreceived = true;
                    initial = _initialevent;
                }
            }
            if (initial != null)
            {
                initial();
                return;
            }
            foreach (var handler in changed)
                handler();
            any?.Invoke();
        }

        public virtual void Dispose()
        {
            Unsubscribe();
        }
    }

    /// <summary>Receives the GENA NOTIFY requests of every subscription of this process and hands
    /// each to the proxy whose callback path it names.</summary>
    internal static class EventServer
    {
        private static readonly ConcurrentDictionary<string, CpProxy> _proxies = new ConcurrentDictionary<string, CpProxy>();
        private static TcpListener _listener;
        private static readonly object _lock = new object();

        internal static int Port
        {
            get
            {
                lock (_lock)
                {
                    if (_listener == null)
                    {
                        _listener = new TcpListener(IPAddress.Any, 0);
                        _listener.Start();
                        var thread = new Thread(AcceptLoop) { IsBackground = true, Name = "ohNet events" };
                        thread.Start(_listener);
                    }
                    return ((IPEndPoint)_listener.LocalEndpoint).Port;
                }
            }
        }

        internal static void Register(string path, CpProxy proxy) { _proxies[path] = proxy; }
        internal static void Unregister(string path) { _proxies.TryRemove(path, out _); }

        private static void AcceptLoop(object state)
        {
            var listener = (TcpListener)state;
            while (true)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                Task.Run(() => Serve(client));
            }
        }

        private static void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    var stream = client.GetStream();
                    string requestline = ReadLine(stream);
                    var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    string line;
                    while (!string.IsNullOrEmpty(line = ReadLine(stream)))
                    {
                        int colon = line.IndexOf(':');
                        if (colon > 0)
                            headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                    }
                    string lengthtext;
                    int length = headers.TryGetValue("Content-Length", out lengthtext) ? int.Parse(lengthtext) : 0;
                    var body = new byte[length];
                    for (int read = 0; read < length; )
                    {
                        int n = stream.Read(body, read, length - read);
                        if (n <= 0) break;
                        read += n;
                    }
                    var parts = requestline.Split(' ');
                    CpProxy proxy;
                    bool known = parts.Length >= 2 && parts[0] == "NOTIFY" && _proxies.TryGetValue(parts[1], out proxy);
                    string status = known ? "200 OK" : "412 Precondition Failed";
                    byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                    stream.Write(reply, 0, reply.Length);
                    if (known && _proxies.TryGetValue(parts[1], out proxy))
                        proxy.ReportEvent(Encoding.UTF8.GetString(body));
                }
                catch (Exception)
                {
                }
            }
        }

        private static string ReadLine(Stream stream)
        {
            var sb = new StringBuilder();
            int c;
            while ((c = stream.ReadByte()) >= 0 && c != '\n')
            {
                if (c != '\r') sb.Append((char)c);
            }
            return sb.ToString();
        }
    }
}
