/*
 * Hosts the broker's local API endpoint. The constructor builds the service registry and registers
 * the local services and service consumers. Init then binds a TCP listener on the first usable
 * port in the configured range, optionally announces discovery data and publishes service
 * registrations, and marks the module ready. Connections arrive through the TCP accept loop or as
 * websocket transactions handed in from the HTTP server, and each becomes an ApiClient. Its
 * requests reach ev_request, which splits the request name, asks the registry for authorization
 * and dispatches to the matching local service. Several handlers defer their work through Post,
 * and one-time tokens are kept under a lock.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Eldelin.CoreRelease;
using Zalsabex.Http;
using Base;
using Eldelin.Concurrency;
using Eldelin.SOOD;
using Eldelin.ZoneControl;
using Zalsabex.Moo;
using Eldelin.Broker.Api;
using Zalsabex.Analytics;

namespace Eldelin.Broker.ZalsabexApi
{
    using Exception = System.Exception;
    using JsonException = Eldelin.JSONExtensions.JSONException;


    public class Module : SharedObject<Module, ZalsabexApiThread>, Eldelin.Broker.Api.ZalsabexApi
    {
        private readonly State _state;

        /// <summary>
        /// Null until Init runs with discovery enabled; each handler that sends it checks for null
        /// first.
        /// </summary>
        private Dictionary<string, string> _discoverydata = null;

        private Registry _registry;
        /// <summary>
        /// Replaced whenever StartTcpListener runs. ev_accepted compares the accepting socket
        /// against it to drop connections from an earlier listener.
        /// </summary>
        private Socket _listener;

        private TransportService_1 _svc_transport_1 = null;
        private TransportService_2 _svc_transport_2 = null;
        private TransportService_3 _svc_transport_3 = null;
        private AudioInputService_1 _svc_audioinput_1 = null;
        private RadianceService _svc_radiance = null;
        private PingService _svc_ping = null;
        private ImageService _svc_image = null;
        private BrowseService_1 _svc_browse_1 = null;
        private BrowseService_2 _svc_browse_2 = null;
        private ProfilesService_1 _svc_profiles_1 = null;
        private AnalyticsService _svc_analytics = null;
        private ClientLogService _svc_clientlog = null;

        /// <summary>
        /// Set at the end of Init even when initialization threw. NotifyWebSocketConnection reads
        /// it to refuse connections that arrive earlier.
        /// </summary>
        private bool _did_init = false;


        /// <summary>
        /// Lazily yields one endpoint per port in the range: loopback when the API is limited to
        /// localhost, any address otherwise. The bind loop stops at the first success, so later
        /// endpoints are never built.
        /// </summary>
        private IEnumerable<IPEndPoint> _EndpointRange
        {
            get
            {
                foreach (var port in ZalsabexPorts.ApiPortRange)
                {
                    if (_state.Config.ZalsabexApiLocalhostOnly)
                    {
                        yield return new IPEndPoint(IPAddress.Loopback, port);
                    }
                    else
                    {
                        yield return new IPEndPoint(IPAddress.Any, port);
                    }
                }
            }
        }


        /// <summary>
        /// Set only by Init when the radiance_dev bit is on; otherwise it stays null.
        /// </summary>
        public string RadianceToken
        {
            get;
            private set;
        }

        private readonly List<ApiClient> _clients = new List<ApiClient>();

        /// <summary>
        /// Maps each issued token to its entitlements. GenerateOneTimeToken and ConsumeOneTimeToken
        /// both lock on the dictionary itself.
        /// </summary>
        private Dictionary<string, string[]> _one_time_tokens = new Dictionary<string, string[]>();


        /// <summary>
        /// Throws before creating any service when the configuration does not support the API.
        /// </summary>
        public Module(State state)
        {
            _state = state;

            // sanity check
            if (!_state.Config.ZalsabexApiSupported)
            {
                throw new InvalidOperationException("zalsabex api not supported");
            }

            // instantiate services
            _svc_transport_1 = new TransportService_1(_state.ApiRoot);
            _svc_transport_2 = new TransportService_2(_state.ApiRoot);
            _svc_transport_3 = new TransportService_3(_state.ApiRoot);
            _svc_audioinput_1 = new AudioInputService_1(_state);
            _svc_image = new ImageService(_state);
            _svc_browse_1 = new BrowseService_1(_state);
            _svc_browse_2 = new BrowseService_2(_state);
            _svc_image = new ImageService(_state);
            _svc_ping = new PingService();
            _svc_radiance = new RadianceService(_state);
            _svc_clientlog = new ClientLogService();

            // The registry receives this module and must exist before the RegisterService calls
            // below.
            _registry = new Registry(_state, this);

            _svc_image = new ImageService(_state);
            _svc_profiles_1 = new ProfilesService_1(_state);

            _svc_analytics = new AnalyticsService(_state);

            _registry.RegisterService(_svc_ping);
            _registry.RegisterService(_svc_radiance);
            _registry.RegisterService(_svc_transport_1);
            _registry.RegisterService(_svc_transport_2);
            _registry.RegisterService(_svc_transport_3);
            Log.WriteInfo("[roonapi] audioinput is supported");
            _registry.RegisterService(_svc_audioinput_1);
            _registry.RegisterService(_svc_image);
            _registry.RegisterService(_svc_browse_1);
            _registry.RegisterService(_svc_browse_2);
            _registry.RegisterService(_svc_profiles_1);
            _registry.RegisterService(_svc_analytics);
            _registry.RegisterService(_svc_clientlog);

            // consumers
            _registry.RegisterServiceConsumer(new string[] { "com.roonlabs.zonedisplay:1" },
                delegate (Extension ext, string service)
                {
                    new ZoneDisplayServiceConsumer(_state, ext, service);
                },
                delegate (string[] entitlements)
                {
                    return entitlements.Any(x => x == "display_zone");
                }
            );

            _registry.RegisterServiceConsumer(new string[] { "com.roonlabs.volumecontrol:1" },
               delegate (Extension ext, string service)
               {
                   new VolumeServiceConsumer(_state, ext, service);
               },
               null
            );

            _registry.RegisterServiceConsumer(new string[] { "com.roonlabs.sourcecontrol:1" },
               delegate (Extension ext, string service)
               {
                   new SourceServiceConsumer(_state, ext, service);
               },
               null
            );

            // On thread exit, ev_exit calls OnThreadExit on the three transport services and the
            // profiles service.
            _state.ZalsabexApiThread.Exit += ev_exit;
        }

        /// <summary>
        /// Steps run in order: HTTPS port subscription, optional native services, TCP listener,
        /// then discovery and registrations. An exception is logged and not rethrown, so the
        /// remaining steps are skipped but the module is still marked initialized.
        /// </summary>
        public void Init()
        {
            Log.WriteInfo("[roonapi] initializing");

            // Subscribed outside the try block, so it stays attached even if init fails. The
            // handler does nothing while _discoverydata is null.
            _state.Server.HttpsPortChanged += ev_https_port_changed;

            try
            {
                if (!_state.Config.ZalsabexApiSupported)
                {
                    throw new InvalidOperationException("zalsabex api not supported");
                }

                // register native services
                if (_state.Config.CrestronSupported
                 || Bits.Get("zalsabex.broker.api.crestron").GetBool(false))
                {
                    Log.WriteInfo("[roonapi] crestron is supported");

                    _registry.RegisterService(new CrestronService());
                }

                if (_state.Config.Control4Supported
                 || Bits.Get("zalsabex.broker.api.control4").GetBool(false))
                {
                    Log.WriteInfo("[roonapi] control4 is supported");

                    _registry.RegisterService(new Control4Service());
                }


                // Must run before the discovery block, which reads the bound port from
                // _listener.LocalEndPoint. If no port can be bound, the exception ends Init here.
                StartTcpListener();


                // if discovery is supported, kick off our first SOOD cycle
                if (_state.Config.ZalsabexApiDiscoverySupported)
                {
                    _discoverydata = new Dictionary<string, string>();
                    _discoverydata["name"] = _state.Settings.MachineName;
                    _discoverydata["display_version"] = Debug.Version.DisplayValue;
                    _discoverydata["unique_id"] = _state.Config.UniqueId.ToString();
                    _discoverydata["service_id"] = _state.Config.ZalsabexApiDiscoveryServiceId.ToString();
                    // This is the port actually bound, which can be any port of the range.
                    _discoverydata["tcp_port"] = ((IPEndPoint)_listener.LocalEndPoint).Port.ToString();
                    _discoverydata["http_port"] = _state.Server.HttpPort.ToString();
                    if (_state.Server.HttpsPort.HasValue)
                    {
                        _discoverydata["https_port"] = _state.Server.HttpsPort.ToString();
                    }
                    else
                    {
                        _discoverydata.Remove("https_port");
                    }

                    if (Base.Utils.IsDevEnvironment)
                    {
                        _discoverydata["is_dev"] = "1";
                    }

                    // These handlers are attached only when discovery is enabled.
                    _state.Settings.MachineNameChanged += ev_machinenamechanged;
                    _state.NetworkReachability.ReachabilityChanged += ev_reachability_changed;

                    Connection.Instance.MessageReceived += ev_discovery_message;
                    // First announcement; later ones come from the name, reachability and HTTPS
                    // port handlers.
                    Connection.Instance.SendMessage(_discoverydata);

                    // Stays empty unless the radiance token is generated below, and is shared by
                    // both registrations.
                    var props = new JDictionary();

                    // make the radiance token
                    if (Bits.Get("zalsabex.broker.dsp.radiance_dev").GetBool(false))
                    {
                        string token_path = PathUtils.Combine(_state.Config.DatabaseLocation, "Radiance", "token");
                        Guid secret;

                        if (File.Exists(token_path))
                        {
                            // If the trimmed file text is not a GUID, Parse throws and the outer
                            // catch then skips both registrations.
                            secret = Guid.Parse(File.ReadAllText(token_path).Trim());
                        }
                        else
                        {
                            secret = Guid.NewGuid();
                            // The n format is 32 hex digits without hyphens, which Guid.Parse
                            // reads back on the next start.
                            File.WriteAllText(token_path, secret.ToString("n"));
                        }

                        // Hash of the unique id and the stored secret joined by a colon, so the
                        // token stays the same across restarts while the file is kept.
                        RadianceToken = Utils.StringSHA1(_state.Config.UniqueId.ToString("n") + ":" + secret.ToString("n"));
                        props = new JDictionary()
                        {
                            { "radianceToken", RadianceToken },
                            { "radianceVersion", 1 }
                        };
                    }

                    // The TCP and HTTP registrations share one key under the broker's unique id
                    // and differ only in service name and URL.
                    ServiceManager.Registration.AddOrUpdateService(
                        "broker/" + _state.Config.UniqueId.ToString(),
                        "com.roonlabs.zalsabex.api.tcp",
                        new string[] { "tcp://__LOCALADDR__:" + ((IPEndPoint)_listener.LocalEndPoint).Port.ToString() },
                        null,
                        props
                    );

                    ServiceManager.Registration.AddOrUpdateService(
                        "broker/" + _state.Config.UniqueId.ToString(),
                        "com.roonlabs.zalsabex.api.http",
                        new string[] { $"http://__LOCALADDR__:{_state.Server.HttpPort}/api" },
                        null,
                        props
                    );
                }

                Log.WriteInfo("[roonapi] listening on port " + ((IPEndPoint)_listener.LocalEndPoint).Port.ToString());
            }
            catch (Exception e)
            {
                Log.WriteException("roonapi init failed", e);
            }

            _did_init = true;
        }

        private void ev_exit()
        {
            _svc_transport_1.OnThreadExit();
            _svc_transport_2.OnThreadExit();
            _svc_transport_3.OnThreadExit();
            _svc_profiles_1.OnThreadExit();
        }

        /// <summary>
        /// The update runs through Post and resends the whole discovery dictionary, adding or
        /// removing https_port to match the server.
        /// </summary>
        private void ev_https_port_changed()
        {
            Post(delegate
            {
                if (_discoverydata == null)
                {
                    return;
                }

                if (_state.Server.HttpsPort.HasValue)
                {
                    _discoverydata["https_port"] = _state.Server.HttpsPort.ToString();

                }
                else
                {
                    _discoverydata.Remove("https_port");
                }

                Connection.Instance.SendMessage(_discoverydata);
            });
        }

        /// <summary>
        /// Disposes any earlier listener, opens an IPv4 stream socket, binds the first endpoint
        /// that accepts, and starts accepting with a backlog of 10. When every bind fails, the last
        /// bind exception is thrown to the caller.
        /// </summary>
        private void StartTcpListener()
        {
            bool bound = false;
            Exception lastException = null;

            if (_listener != null)
            {
                _listener.Dispose();
            }

            _listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            try
            {
                // A failure here is only logged; binding continues.
                _listener.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.IpTimeToLive, 1);
            }
            catch (SocketException e)
            {
                Log.WriteWarning("[roonapi] failed to set socket to reuseaddress, message: {0}", e);
            }

            foreach (IPEndPoint ep in _EndpointRange)
            {
                try
                {
                    _listener.Bind(ep);
                    bound = true;
                    break;
                }
                catch (Exception e)
                {
                    lastException = e;
                }
            }

            if (!bound)
            {
                throw lastException;
            }

            _listener.Listen(10);
            // The socket is passed as async state so ev_accept and ev_accepted know which listener
            // the connection came from.
            _listener.BeginAccept(ev_accept, _listener);
        }

        /// <summary>
        /// The token is a fresh GUID in n format; the entitlements array is stored as given.
        /// </summary>
        internal string GenerateOneTimeToken(params string[] entitlements)
        {
            lock (_one_time_tokens)
            {
                var token = Guid.NewGuid().ToString("n");
                _one_time_tokens[token] = entitlements;
                return token;
            }
        }

        /// <summary>
        /// A successful lookup removes the token, so a second call with the same token returns
        /// false.
        /// </summary>
        internal bool ConsumeOneTimeToken(string token, out string[] entitlements)
        {
            lock (_one_time_tokens)
            {
                if (_one_time_tokens.TryGetValue(token, out entitlements))
                {
                    _one_time_tokens.Remove(token);
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// The next accept starts before the new socket is posted to ev_accepted, so connections
        /// keep being accepted while one is set up. IO and socket errors also start a new accept.
        /// Any other exception is swallowed and no further accept is started.
        /// </summary>
        private void ev_accept(IAsyncResult r)
        {
            Socket listener = (Socket)r.AsyncState;
            Socket sock;

            try
            {
                sock = listener.EndAccept(r);
                sock.NoDelay = true;
                _listener.BeginAccept(ev_accept, listener);

                Post(delegate { ev_accepted(listener, sock); });
            }
            catch (System.IO.IOException) // end of stream
            {
                _listener.BeginAccept(ev_accept, listener);
            }
            catch (SocketException) // closed or disposed
            {
                _listener.BeginAccept(ev_accept, listener);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs through Post from ev_accept. A socket accepted by a listener that has since been
        /// replaced is closed and dropped.
        /// </summary>
        internal void ev_accepted(Socket listener, Socket sock)
        {
            // in case we closed and re-bound our listener while we were
            // trying to accept
            if (listener != _listener)
            {
                try
                {
                    sock.Close();
                }
                catch
                {
                }

                return;
            }

            // Each socket gets its own transport, connection and ApiClient, and the handlers are
            // attached before Start is called.
            MooSocketTransport transport = new MooSocketTransport(sock);
            MooConnection conn = new MooConnection(transport);

            ApiClient client = new ApiClient((IPEndPoint)sock.RemoteEndPoint, conn);

            Log.WriteInfo("[roonapi] " + client + " connected (tcp)");

            _clients.Add(client);

            client.Disconnected += delegate { ev_disconnected(client); };
            client.RequestReceived += ev_request;

            conn.Start();
        }

        private void ev_reachability_changed(NetworkReachability r)
        {
            // This is here to improve robustness of SOOD discovery in the face of SOOD or platform network interface faults.

            Post(delegate
            {
                try
                {
                    Log.WriteTrace("[roonapi] network reachability changed. Kicking off discovery cycle");

                    // A local copy, so the null check and the send use the same reference.
                    Dictionary<string, string> dd = _discoverydata;

                    if (dd != null)
                    {
                        Connection.Instance.SendMessage(dd);
                    }
                }
                catch
                {
                }
            });
        }

        /// <summary>
        /// Unlike the other discovery handlers, this runs directly rather than through Post. It
        /// updates the name in the shared dictionary before resending it.
        /// </summary>
        private void ev_machinenamechanged(Settings a)
        {
            Log.WriteTrace("[roonapi] machine name changed. Kicking off discovery cycle");

            var dd = _discoverydata;
            if (dd != null)
            {
                dd["name"] = _state.Settings.MachineName;
                Connection.Instance.SendMessage(dd);
            }
        }

        /// <summary>
        /// Answers only queries whose query_service_id parses as a GUID equal to the configured
        /// discovery service id; malformed or foreign queries are ignored silently.
        /// </summary>
        private void ev_discovery_message(IPAddress addr, Dictionary<string, string> discoverydata, Action<Dictionary<string, string>> cb_respond)
        {
            try
            {
                string query_service_id;
                Guid service_id;

                // validate message
                if (!discoverydata.TryGetValue("query_service_id", out query_service_id)
                 || !Guid.TryParse(query_service_id, out service_id))
                {
                    return;
                }

                // check if message is for us
                if (service_id != _state.Config.ZalsabexApiDiscoveryServiceId)
                {
                    return;
                }

                var dd = _discoverydata;

                // respond
                if (dd != null)
                {
                    // The reply is a copy, so later changes to _discoverydata do not alter what
                    // the callback received.
                    cb_respond(new Dictionary<string, string>(dd));
                }
            }
            catch (Exception e)
            {
                Log.WriteError("[brokerroonapi] error processing SOOD query: " + e);
            }
        }

        public DataList<ZalsabexApiExtension> Extensions
        {
            get { return _registry.ApiExtensions; }
        }

        public DataList<ZalsabexApiAuthorization> Authorizations
        {
            get { return _registry.ApiAuthorizations; }
        }

        /// <summary>
        /// Logs at once but defers removal from _clients through Post.
        /// </summary>
        private void ev_disconnected(ApiClient client)
        {
            Log.WriteInfo("[roonapi] " + client + " disconnected");
            Post(delegate { _clients.Remove(client); });
        }


        public void HandleImageRequest(HttpTransaction tx)
        {
            _svc_image.HandleImageRequest(tx);
        }

        /// <summary>
        /// Builds a client just as ev_accepted does, but from the websocket transaction. Before
        /// Init has finished, the request is answered with 503 Service Unavailable.
        /// </summary>
        public void NotifyWebSocketConnection(HttpTransaction tx)
        {
            // hook up client to our internal event loop
            Post(delegate
            {
                if (!_did_init)
                {
                    Log.WriteDebug("[roonapi] ignoring early websocket connection");
                    tx.Response.Respond(Zalsabex.Http.HttpStatusCode.ServiceUnavailable);
                    return;
                }

                MooWebSocketServerTransport transport = new MooWebSocketServerTransport(tx);
                MooConnection conn = new MooConnection(transport);

                ApiClient client = new ApiClient((IPEndPoint)tx.Request.RemoteEndPoint, conn);

                Log.WriteInfo("[roonapi] " + client + " connected (websocket)");

                _clients.Add(client);

                client.Disconnected += delegate { ev_disconnected(client); };
                client.RequestReceived += ev_request;

                conn.Start();
            });
        }

        /// <summary>
        /// Example: the name a.b:1/report splits at the first slash into service a.b:1 and request
        /// report, and a name with no slash is rejected. The body is decoded only for
        /// application/json, and JSON that is not an object leaves content null.
        /// </summary>
        private void ev_request(ApiRequestContext rcx, MooMessage req)
        {
            try
            {
                string name = req.Name;
                JDictionary content = null;

                if (req.ContentType == "application/json")
                {
                    content = JSON.JsonDecode(req.Content.AsString()) as JDictionary;
                }

                Log.WriteTrace("[roonapi] {0} GOT {1}{2}", rcx.Client, req.Name, content == null ? "" : " " + req.Content.AsString());

                int slash = name.IndexOf('/');

                if (slash == -1)
                {
                    rcx.Complete("InvalidRequest", new JDictionary { { "message", string.Format("invalid request: name should look like com.roonlabs.servicename:1/something", name) } });
                    return;
                }

                string svcname = name.Substring(0, slash);
                string reqname = name.Substring(slash + 1);

                // Authorization is checked before the service lookup, and an unknown service also
                // yields Unauthorized, so callers cannot tell the two cases apart.
                if (!_registry.CheckAuthorization(rcx, svcname, reqname, content))
                {
                    rcx.Complete("Unauthorized");
                    return;
                }

                ApiService svc;

                if (_registry.LocalServices.TryGetValue(svcname, out svc))
                {
                    ApiServiceRawRequest raw_svc = svc as ApiServiceRawRequest;

                    // The raw path is taken only when the service accepts raw requests, the body
                    // was not decoded into an object, and a content type was given.
                    if (raw_svc != null && content == null && !string.IsNullOrEmpty(req.ContentType))
                    {
                        raw_svc.OnRawRequestReceived(rcx, svcname, reqname, req);
                    }
                    else
                    {
                        svc.OnRequestReceived(rcx, svcname, reqname, content);
                    }
                }
                else
                {
                    rcx.Complete("Unauthorized");
                }
            }
            catch(ApiRequestFailure)
            {
                // OnRequestException should sometimes raise ApiRequestFailure with an
                // empty content, when it already responsed to the request
            }
            catch (JsonException e)
            {
                // Malformed JSON becomes InvalidRequest with the parser's message; other
                // exceptions are not caught here.
                rcx.Complete("InvalidRequest", new JDictionary { { "message", e.Message ?? "Unknown Error" } });
            }
        }

        /// <summary>
        /// MemberwiseClone is shallow: the copy shares the registry, listener, client list and
        /// token map with this instance.
        /// </summary>
        protected override Module Copy()
        {
            return (Module)MemberwiseClone();
        }
    }
}
