using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Base;
using Zalsabex.BitsManagement;
using Zalsabex.BitsManagement.Contracts;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Music;
using Zalsabex.Broker.Remoting;
using Zalsabex.Http;
using HttpStatusCode = Zalsabex.Http.HttpStatusCode;
using Zalsabex.Logging;
using Eldelin;
using Eldelin.SOOD;

namespace Zalsabex.Broker.Distributed
{
    /// <summary>
    /// The broker's server side: the HTTP port that the web UI, the display, the extension API
    /// (websockets and images), exports, client upgrades and the remote file browser are reached
    /// on, and, while sharing is on, the remoting listener that other brokers and clients connect
    /// to, announced over SOOD and internet discovery. The HTTP port runs for the whole life of the
    /// state, since the modules hand out URLs on it whether or not sharing is on.
    ///
    /// Remoting runs the v2 protocol: each connection goes through <see cref="InitConnectionV2"/>
    /// and then lives on as a <see cref="ServerConnectionV2"/> session, which a client that lost its
    /// socket can resume. The first commit holds no v1 remoting server, so "tcp_port" names the v2
    /// listener too.
    ///
    /// Beside the HTTP port, an HTTPS port (the bit default_https_port, or a free port with
    /// use_random_https_port) serves the mobile API under /mobile/1/api/, with a self-signed
    /// certificate kept in the data folder, so its hash stays the same from start to start.
    /// </summary>
    public class Server : IDisposable
    {
        internal readonly Logger Log = new Logger("remoting/server", "remotingdebug", Bits.Gate("zalsabex.broker.remoting_debug"));

        private readonly State _state;
        private readonly HttpServer _http;
        private readonly HttpServer _https;
        private Socket _listener;
        private readonly List<InitConnectionV2> _initconnections = new List<InitConnectionV2>();
        private readonly Dictionary<Guid, ServerConnectionV2> _sessions = new Dictionary<Guid, ServerConnectionV2>();
        private Dictionary<string, string> _discoverydata;
        private bool _isdisposed;

        public event Action HttpsPortChanged;

        public Server(State state)
        {
            _state = state;
            _http = new HttpServer(0, 100, null, null, ZalsabexPorts.AppSpecificPortRange);
            _http.HandleRequest += ev_http_request;
            _http.ErrorMessage += (msg, e) => Log.WriteWarning(msg + ": " + e);
            _http.Start();
            Log.WriteInfo("http listening on port " + _http.BoundPort);

            try
            {
                var certificate = LoadOrCreateCertificate(Path.Combine(AppEnvironment.GetLocalApplicationDataDirectory(), "https_certificate.pfx"));
                _https = new HttpServer(BitsModel.BrokerRoot.UseRandomHttpsPort ? 0 : BitsModel.BrokerRoot.DefaultHttpsPort, 100, null, null, null, certificate);
                _https.HandleRequest += ev_https_request;
                _https.ErrorMessage += (msg, e) => Log.WriteWarning("https: " + msg + ": " + e.Message);
                _https.Start();
                HttpsPort = _https.BoundPort;
                HttpsCertHash = certificate.GetCertHashString(HashAlgorithmName.SHA256);
                Log.WriteInfo("https listening on port " + HttpsPort);
                HttpsPortChanged?.Invoke();
            }
            catch (Exception e)
            {
                Log.WriteError("no https port: " + e.Message);
            }
        }

        public int HttpPort => _http.BoundPort;

        public int? HttpsPort { get; private set; }

        public string HttpsCertHash { get; private set; }

        /// <summary>The self-signed certificate kept at <paramref name="path"/>, made there at the first start.</summary>
        static X509Certificate2 LoadOrCreateCertificate(string path)
        {
            if (!File.Exists(path))
            {
                using var key = RSA.Create(2048);
                var request = new CertificateRequest("CN=" + Environment.MachineName, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                using var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(20));
                File.WriteAllBytes(path, certificate.Export(X509ContentType.Pfx));
            }
            return X509CertificateLoader.LoadPkcs12FromFile(path, null);
        }

        /// <summary>
        /// The HTTPS port serves the mobile API: a path under its root goes to the Mobile module
        /// with the rest of the path, from its "/"; any other path is 404.
        /// </summary>
        void ev_https_request(HttpTransaction tx)
        {
            const string prefix = "/mobile/1/api/";
            string path = tx.Request.Path;
            if (path.StartsWith(prefix, StringComparison.Ordinal))
                Dispatch(tx, _state.Mobile, m => m.HandleApiRequest(tx, path.Substring(prefix.Length - 1)));
            else
                tx.Response.Respond(HttpStatusCode.NotFound);
        }

        /// <summary>
        /// Hands each request to the module that owns its path. Modules created after the server
        /// are looked up per request, so early requests for them get 503.
        /// </summary>
        void ev_http_request(HttpTransaction tx)
        {
            string path = tx.Request.Path;
            if (path.StartsWith(ExportRegistry.PathPrefix, StringComparison.Ordinal))
                ExportRegistry.HandleHttpRequest(tx);
            else if (path.StartsWith("/api/image/", StringComparison.Ordinal))
                Dispatch(tx, _state.ZalsabexApi, m => m.HandleImageRequest(tx));
            else if (path.StartsWith("/image/", StringComparison.Ordinal))
                Dispatch(tx, _state.Images, m => HandleImageRequest(tx, m));
            else if (path == "/api" || path.StartsWith("/api/", StringComparison.Ordinal))
                Dispatch(tx, _state.ZalsabexApi, m => m.NotifyWebSocketConnection(tx));
            else if (path.StartsWith("/updates/", StringComparison.Ordinal))
                Dispatch(tx, _state.ClientUpgrades, m => m.HandleWebRequest(tx));
            else if (path.StartsWith("/remotefs/", StringComparison.Ordinal))
                Dispatch(tx, _state.FileBrowser, m => m.HandleWebRequest(tx));
            else if (Web.Module.OwnsWebUiRequest(path))
                Dispatch(tx, _state.Web, m => m.HandleWebUiRequest(tx));
            else if (path.StartsWith("/devicedb/", StringComparison.Ordinal))
                Dispatch(tx, _state.Transport?.DeviceDb, m => m.HandleWebRequest(tx));
            else if (_state.Web != null && _state.Web.Prefixes.Any(p => path.StartsWith(p, StringComparison.Ordinal)))
                _state.Web.HandleWebRequest(tx);
            else
                tx.Response.Respond(HttpStatusCode.NotFound);
        }

        /// <summary>
        /// /image/&lt;key&gt;.&lt;scale spec&gt;&lt;ext&gt;, where the images' broker:///image/ addresses point
        /// (ImageCollection.RenderImage fetches them here, reading the ETag and original-size).
        /// </summary>
        async void HandleImageRequest(HttpTransaction tx, ImageCollection images)
        {
            try
            {
                string name = tx.Request.Path.Substring("/image/".Length);
                int dot = name.IndexOf('.'), ext = name.LastIndexOf('.');
                var spec = ImageScaleSpec.Parse(dot == ext ? null : name.Substring(dot + 1, ext - dot - 1));
                var result = await images.GetImageData(ImageCollection.ImageKeyToImageId(dot == -1 ? name : name.Substring(0, dot)), spec);
                if (result.Status != Status.Success)
                {
                    tx.Response.Respond(result.Status == Status.NotFound ? HttpStatusCode.NotFound : HttpStatusCode.InternalServerError);
                    return;
                }
                if (result.ETag != null)
                    tx.Response.SetHeader("ETag", result.ETag);
                if (result.OriginalWidth != null && result.OriginalHeight != null)
                    tx.Response.SetHeader("original-size", result.OriginalWidth + "x" + result.OriginalHeight);
                if (tx.Request.Headers.TryGetValue("If-None-Match", out var etag) && etag == result.ETag)
                {
                    tx.Response.Respond(HttpStatusCode.NotModified);
                    return;
                }
                tx.Response.Headers.ContentType = result.ContentType;
                tx.Response.Respond(HttpStatusCode.OK, result.Data.ToArray());
            }
            catch (Exception e)
            {
                Log.WriteWarning("image request " + tx.Request.Path + ": " + e.Message);
                tx.Response.Respond(HttpStatusCode.InternalServerError);
            }
        }

        static void Dispatch<T>(HttpTransaction tx, T module, Action<T> handle) where T : class
        {
            if (module == null)
                tx.Response.Respond(HttpStatusCode.ServiceUnavailable);
            else
                handle(module);
        }

        /// <summary>
        /// Opens the remoting listener and announces this broker; runs on the misc thread.
        /// </summary>
        public void Start()
        {
            _state.MiscThread.Check();
            if (_isdisposed || _listener != null)
                return;

            _listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            SocketException last = null;
            foreach (var port in ZalsabexPorts.AppSpecificPortRange.Where(p => p != HttpPort))
            {
                try
                {
                    _listener.Bind(new IPEndPoint(IPAddress.Any, port));
                    last = null;
                    break;
                }
                catch (SocketException e)
                {
                    last = e;
                }
            }
            if (last != null)
            {
                Log.WriteError("no free port for the remoting listener: " + last.Message);
                _listener.Dispose();
                _listener = null;
                return;
            }
            _listener.Listen(64);
            int tcpport = ((IPEndPoint)_listener.LocalEndPoint).Port;
            Log.WriteInfo("remoting listening on port " + tcpport);
            _Accept(_listener);

            _discoverydata = new Dictionary<string, string>
            {
                ["unique_id"] = _state.Config.UniqueId.ToString(),
                ["name"] = _state.Settings.MachineName,
                ["service_id"] = BrokerConfig.ZalsabexDiscoveryServiceId.ToString(),
                ["tcp_port"] = tcpport.ToString(),
                ["tcp_port_v2"] = tcpport.ToString(),
                ["http_port"] = HttpPort.ToString(),
                ["protocol_version"] = Constants.ProtocolVersion,
                ["protocol_hash"] = Constants.ProtocolHash,
                ["device_type"] = _state.Settings.DeviceType.ToString(),
                ["device_class"] = _state.Settings.DeviceClass.ToString(),
                ["display_version"] = Eldelin.Debug.Version.DisplayValue,
                ["os_version"] = AppEnvironment.OSVersion,
            };
            string userid = _state.Accounts?.Account?.UserId;
            if (userid != null)
                _discoverydata["user_id"] = userid;
            if (AppEnvironment.IsDevEnvironment)
                _discoverydata["is_dev"] = "1";
            Connection.Instance.MessageReceived += ev_discovery_message;
            Connection.Instance.SendMessage(_discoverydata, null, null);

            // Peers that find this broker over internet discovery read the ports and the protocol
            // from these services; the device itself is registered by the state.
            string deviceid = "broker/" + _state.Config.UniqueId;
            var protocol = new JDictionary { { "protocolVersion", Constants.ProtocolVersion }, { "protocolHash", Constants.ProtocolHash } };
            ServiceManager.Registration.AddOrUpdateService(deviceid, "com.roonlabs.zalsabex.broker.http", new[] { "http://__LOCALADDR__:" + HttpPort }, null, null);
            ServiceManager.Registration.AddOrUpdateService(deviceid, "com.roonlabs.zalsabex.broker.tcp", new[] { "tcp://__LOCALADDR__:" + tcpport }, null, protocol);
            ServiceManager.Registration.AddOrUpdateService(deviceid, "com.roonlabs.zalsabex.broker.tcpv2", new[] { "tcp://__LOCALADDR__:" + tcpport }, null, protocol);
            _state.UpdateInternetDiscovery(true);
        }

        /// <summary>Closes the listener, stops answering discovery and ends every connection.</summary>
        public void Stop()
        {
            _state.MiscThread.Check();
            if (_listener == null)
                return;

            Connection.Instance.MessageReceived -= ev_discovery_message;
            _discoverydata = null;
            _listener.Dispose();
            _listener = null;

            foreach (var init in _initconnections.ToList())
                init.Dispose();
            _initconnections.Clear();
            foreach (var conn in _sessions.Values.ToList())
                conn.Dispose();
            _sessions.Clear();
        }

        /// <summary>Answers a SOOD query for brokers with this broker's discovery data.</summary>
        void ev_discovery_message(IPAddress addr, Dictionary<string, string> data, Action<Dictionary<string, string>> cb_respond)
        {
            var discoverydata = _discoverydata;
            if (discoverydata != null && data.TryGetValue("service_id", out string serviceid) &&
                Guid.TryParse(serviceid, out Guid guid) && guid == BrokerConfig.ZalsabexDiscoveryServiceId)
                cb_respond(new Dictionary<string, string>(discoverydata));
        }

        async void _Accept(Socket listener)
        {
            while (true)
            {
                Socket socket;
                try
                {
                    socket = await listener.AcceptAsync();
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                catch (SocketException e)
                {
                    if (listener != _listener)
                        return;
                    Log.WriteWarning("accept failed: " + e.Message);
                    continue;
                }

                _state.MiscThread.Post(() =>
                {
                    if (listener != _listener)
                    {
                        socket.Dispose();
                        return;
                    }
                    socket.NoDelay = true;
                    _initconnections.Add(new InitConnectionV2(_state, socket, this));
                });
            }
        }

        internal void InitConnectionV2_NewConnection(InitConnectionV2 init, Guid brokerid)
        {
            _initconnections.Remove(init);
            var (sessionid, socket) = init.ConsumeSocket();
            init.Dispose();

            var conn = new ServerConnectionV2(_state, socket, this, sessionid, brokerid, null);
            // The connection writes the API's objects by the type directory, as the remote brokers
            // read them.
            RemotingTypeHelper.Register(conn);
            _sessions[sessionid] = conn;
            conn.Start();
        }

        /// <summary>
        /// A session resumes when it is still held here, its history still reaches back to where
        /// the client wants the server to resume from, and the client still holds everything past
        /// what the server last received.
        /// </summary>
        internal bool InitConnectionV2_TryResume(Guid sessionid, long servermayresumefrom, long clientcanresumefrom, out RemotingBaseProtocolV2 connection)
        {
            connection = null;
            if (!_sessions.TryGetValue(sessionid, out var conn))
                return false;
            if (conn.EarliestBufferedSeq > servermayresumefrom || clientcanresumefrom > conn.LastReceivedSeq + 1)
                return false;
            connection = conn;
            return true;
        }

        internal void InitConnectionV2_ResumeConnection(InitConnectionV2 init, RemotingBaseProtocolV2 connection, long servermayresumefrom, Guid brokerid)
        {
            _initconnections.Remove(init);
            var (_, socket) = init.ConsumeSocket();
            init.Dispose();
            connection.SetSocket(socket, servermayresumefrom);
        }

        internal void InitConnectionV2_NotifyFailed(InitConnectionV2 init)
        {
            _initconnections.Remove(init);
            init.Dispose();
        }

        internal void NotifyClosed(ServerConnectionV2 conn)
        {
            _state.MiscThread.Post(() =>
            {
                if (conn.SessionId.HasValue && _sessions.TryGetValue(conn.SessionId.Value, out var held) && held == conn)
                    _sessions.Remove(conn.SessionId.Value);
            });
        }

        /// <summary>
        /// Test hook for clients' reconnect handling: "disconnect" drops every connection's socket
        /// (the sessions stay, so clients can resume them), "unresponsive &lt;seconds&gt;" stalls
        /// new handshakes for that long.
        /// </summary>
        public void TestRemoteCoreConnection(string cmd)
        {
            var parts = (cmd ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 1 && parts[0] == "disconnect")
            {
                _state.MiscThread.Post(() =>
                {
                    foreach (var conn in _sessions.Values)
                        conn.BreakConnection();
                });
            }
            else if (parts.Length == 2 && parts[0] == "unresponsive" && int.TryParse(parts[1], out int seconds))
            {
                RemotingTestHelper.SimulateUnresponsiveness(TimeSpan.FromSeconds(seconds));
            }
            else
            {
                Log.WriteWarning("TestRemoteCoreConnection: unknown command '" + cmd + "'");
            }
        }

        public void Dispose()
        {
            if (_isdisposed)
                return;
            _isdisposed = true;
            Connection.Instance.MessageReceived -= ev_discovery_message;
            _listener?.Dispose();
            _http.Dispose();
            _https?.Dispose();
        }
    }
}
