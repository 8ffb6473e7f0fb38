/*
 * Hosts the broker's client API. Module binds a TCP listener to the first usable port in a range
 * and also takes websocket connections, wrapping each one in an ApiClient. It routes every
 * incoming message by splitting its name into "service/request", checking authorization, and
 * handing it to a registered ApiService. Most handlers hop onto Module's own thread through Post,
 * while discovery data is announced at startup and re-sent when the machine name, HTTPS port or
 * network reachability changes. BitsService_1 holds an engine subscription only while it has
 * subscribers and batches per-path change callbacks into one "Changed" frame per timer. Init must
 * follow construction, and websocket clients are refused until it finishes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Base;
using Zalsabex.BitsManagement;
using Zalsabex.BitsManagement.Contracts;
using Zalsabex.Broker.Api;
using Zalsabex.Moo;
using Eldelin;

namespace Zalsabex.Broker.ZalsabexApi
{
    /// <summary>
    /// Serves bits requests: plain queries go to BitsRemoteReplies, and subscriptions get an
    /// initial snapshot followed by batched change frames.
    /// </summary>
    public class BitsService_1 : ApiService
    {
        /// <summary>
        /// enabled is evaluated again on every request, flush and settings change, so toggling the
        /// setting takes effect without rebuilding the service. Activated and Deactivated drive the
        /// engine subscription so that it lives exactly as long as someone is subscribed.
        /// </summary>
        public BitsService_1(System.Func<bool> enabled, System.Action overridesChanged)
        {
            _enabled = enabled;
            _overrides_changed = overridesChanged;
            _bits = new BitsService(BitsRuntime.ManifestEntries);
            _subs.Activated += (ev_first_subscriber);
            _subs.Deactivated += (ev_last_subscriber);
            return;
        }

        public System.Collections.Generic.IList<string> ServiceIds
        {
            get
            {
                // A new single-element array is built on each read, so callers can't alter the
                // registered id list through it.
                return new string[] {"com.roonlabs.bits:1"};
            }
        }

        public void OnRequestReceived(ApiRequestContext rcx, string svcname, string reqname, Base.JDictionary request)
        {
            try
            {
                // BitsRemoteReplies gets the first chance at every request; when it returns true
                // it has already replied through the delegate, which forwards its reply name and
                // body to rcx.Complete. Only requests it declines reach the subscription switch
                // below.
                if ((BitsRemoteReplies.TryAnswer(_enabled(), _bits, reqname, request, _overrides_changed, delegate(string name, Base.JDictionary body)
                {
                    rcx.Complete(name, body);
                })))
                {
                    return;
                }

                //  The subscribe/unsubscribe protocol belongs to this service, so it is handled here.
                switch (reqname)
                {
                    case "subscribe_bits":
                    {
                        _Subscribe(rcx, request);
                        break;
                    }
                    case "unsubscribe_bits":
                    {
                        _subs.Unsubscribe(rcx, request);
                        break;
                    }
                    default:
                    {
                        // Any request name that neither TryAnswer nor the switch recognises is
                        // declined here.
                        rcx.Complete("InvalidRequest", null);
                        break;
                    }
                }
            }
            catch (System.ArgumentException argumentException)
            {
                // Only ArgumentException is converted to InvalidRequest here. Any other exception
                // propagates to Module.ev_request, which itself catches only ApiRequestFailure and
                // JSONException.
                Base.Log.WriteDebug("[roonapi/bits] {0} rejected: {1}", new object[] {reqname, argumentException.Message});
                rcx.Complete("InvalidRequest", null);
            }

            return;
        }

        //  A subscriber is answered once, up front, with the current state of every path.
        private void _Subscribe(ApiRequestContext rcx, Base.JDictionary request)
        {
            // Registration happens before the snapshot is sent, so this context is already in
            // _subs.Subscribers when the next _Flush iterates them. The snapshot covers all paths
            // through GetState, whereas later frames carry only the changed paths.
            _subs.Subscribe(rcx, request);
            rcx.Continue("Subscribed", new JDictionary {
                {"bits", BitsWire.EncodeState(_bits.GetState())}
            }, true);
            return;
        }

        public void OnSettingsChanged()
        {
            // When the setting turns off, every open subscription is completed with NotEnabled.
            // Turning it on does nothing here, so clients have to subscribe again.
            if (!_enabled())
            {
                _subs.CompleteAll("NotEnabled");
            }

            return;
        }

        private void ev_first_subscriber()
        {
            // The engine callback is registered only when the first subscriber arrives, so no
            // change traffic is collected while nobody is listening.
            _engine_subscription = _bits.Subscribe(_OnBitChanged);
            return;
        }

        private void ev_last_subscriber()
        {
            // Besides dropping the engine subscription, the pending paths and the flag are reset
            // so a later subscriber doesn't get stale paths. If a timer is still outstanding, it
            // later fires into _Flush, finds _pending empty and returns.
            if (_engine_subscription != null)
            {
                _engine_subscription.Dispose();
                _engine_subscription = null;
            }

            _pending.Clear();
            _flush_scheduled = false;
            return;
        }

        //  BitsService delivers one callback per path. Collect the paths and answer once,
        //  after a short delay.
        private void _OnBitChanged(string path)
        {
            // _pending is a set with ordinal comparison, so a path that changes three times within
            // one window is sent once.
            _pending.Add(path);
            if (_flush_scheduled)
            {
                return;
            }

            // Example: changes to "a" at t=0, "b" at t=10 and "a" again at t=30 schedule only one
            // timer, at t=0. That timer's flush then sends the pair {a, b} once.
            _flush_scheduled = true;
            // The one-shot timer is added on the current calling thread with delay 50, so _Flush
            // runs on the same thread that received the callbacks.
            Zalsabex.CallingThread.Current.AddOneShotTimer(50L, _Flush, null);
            return;
        }

        private void _Flush()
        {
            // The flag is cleared before anything else, so a change arriving after this point
            // schedules a fresh timer instead of being stranded.
            _flush_scheduled = false;
            if (_pending.Count == 0)
            {
                return;
            }

            // The paths are snapshotted and the set is cleared before sending, so the next window
            // starts empty even if sending raises more changes.
            System.Collections.Generic.List<string> stringlist = _pending.ToList<string>();
            _pending.Clear();
            // If the setting was switched off during the window, the collected changes are dropped
            // and subscribers are closed instead of notified.
            if (!_enabled())
            {
                _subs.CompleteAll("NotEnabled");
                return;
            }

            //  The 'Changed' frame carries the new state of every pending path, so a client
            //  needs no second call to learn what changed.
            JDictionary jdictionary = new JDictionary {
                {"bits", BitsWire.EncodeState(_bits.StateOf(stringlist))}
            };
            // One dictionary instance is shared by every subscriber's frame, so the state is
            // encoded once per flush regardless of subscriber count.
            foreach (var apirequestcontext in _subs.Subscribers)
            {
                apirequestcontext.Continue("Changed", jdictionary, true);
            }

            return;
        }

        /// <summary>
        /// Built from BitsRuntime.ManifestEntries; this is the source of both the subscription
        /// snapshot and the per-path StateOf lookups.
        /// </summary>
        private readonly Zalsabex.BitsManagement.BitsService _bits;
        private readonly ApiSubscriptionHelper _subs = new ApiSubscriptionHelper();
        /// <summary>
        /// Paths changed since the last flush; it is emptied by _Flush and by ev_last_subscriber.
        /// </summary>
        private readonly HashSet<string> _pending = new HashSet<string>(System.StringComparer.Ordinal);
        /// <summary>
        /// Non-null only between the first-subscriber and last-subscriber events.
        /// </summary>
        private IDisposable _engine_subscription;
        /// <summary>
        /// True while a flush timer is outstanding, so further changes only add to _pending.
        /// </summary>
        private bool _flush_scheduled;
        private readonly System.Func<bool> _enabled;
        private readonly System.Action _overrides_changed;
    }
    /// <summary>
    /// Module's own work runs on the ZalsabexApiThread. Event handlers raised elsewhere use Post to
    /// move onto it.
    /// </summary>
    public class Module : Zalsabex.Concurrency.SharedObject<Zalsabex.Broker.ZalsabexApi.Module, Zalsabex.Broker.ZalsabexApiThread>, Zalsabex.Broker.Api.ZalsabexApi
    {
        /// <summary>
        /// Construction fails fast when the API isn't supported, and Init repeats the same check.
        /// The constructor builds and registers the fixed set of services, while Init adds the
        /// conditional ones, so the registry is partly filled before Init runs.
        /// </summary>
        public Module(Zalsabex.Broker.State state)
        {
            _state = state;
            if (!_state.Config.ZalsabexApiSupported)
            {
                throw new System.InvalidOperationException("zalsabex api not supported");
            }

            _svc_transport_1 = new TransportService(_state.ApiRoot);
            _svc_transport_2 = new TransportService_2(_state.ApiRoot);
            _svc_transport_3 = new TransportService_3(_state.ApiRoot);
            _svc_audioinput_1 = new AudioInputService_1(_state);
            _svc_image = new ImageService(_state);
            _svc_browse_1 = new BrowseService(_state);
            _svc_browse_2 = new BrowseService_2(_state);
            _svc_image = new ImageService(_state);
            _svc_ping = new PingService();
            _svc_radiance = new RadianceService(_state);
            // The bits service gets the setting as a lambda rather than a value, so it always
            // reads the current BitsEditorEnabled.
            _svc_bits_1 = new BitsService_1(() => _state.Settings.BitsEditorEnabled, _state.Settings.OnBitsOverridesChanged);
            _svc_clientlog = new ClientLogService();
            _registry = new Registry(_state, this);
            _svc_image = new ImageService(_state);
            _svc_profiles_1 = new ProfilesService_1(_state);
            _svc_analytics = new AnalyticsService(_state);
            _registry.RegisterService(_svc_ping);
            _registry.RegisterService(_svc_radiance);
            _registry.RegisterService(_svc_transport_1);
            _registry.RegisterService(_svc_transport_2);
            _registry.RegisterService(_svc_transport_3);
            Base.Log.WriteInfo("[roonapi] audioinput is supported");
            _registry.RegisterService(_svc_audioinput_1);
            _registry.RegisterService(_svc_image);
            _registry.RegisterService(_svc_browse_1);
            _registry.RegisterService(_svc_browse_2);
            _registry.RegisterService(_svc_profiles_1);
            _registry.RegisterService(_svc_analytics);
            _registry.RegisterService(_svc_clientlog);
            _registry.RegisterService(_svc_bits_1);
            // Consumers are registered by service id with a factory that receives the extension
            // and the matched service name. Only for zone display is there a second delegate,
            // which accepts an entitlement list only when it contains the exact element
            // "display_zone".
            _registry.RegisterServiceConsumer(ZoneDisplayServiceIds, delegate(Zalsabex.Broker.ZalsabexApi.Extension extension, string service)
            {
                var zonedisplayserviceconsumer = new ZoneDisplayServiceConsumer(_state, extension, service);
            }, delegate(string[] entitlements)
            {
                return entitlements.Any(e => e == "display_zone");
            });
            // A null filter is passed for volume and source control, unlike zone display, which
            // has an entitlement check.
            _registry.RegisterServiceConsumer(VolumeControlServiceIds, delegate(Zalsabex.Broker.ZalsabexApi.Extension extension, string service)
            {
                var volumeserviceconsumer = new VolumeServiceConsumer(_state, extension, service);
            }, null);
            _registry.RegisterServiceConsumer(SourceControlServiceIds, delegate(Zalsabex.Broker.ZalsabexApi.Extension extension, string service)
            {
                var sourceserviceconsumer = new SourceServiceConsumer(_state, extension, service);
            }, null);
            // When the API thread exits, ev_exit lets the services that need it clean up.
            _state.ZalsabexApiThread.Exit += (ev_exit);
            return;
        }

        private System.Collections.Generic.IEnumerable<System.Net.IPEndPoint> _EndpointRange
        {
            get
            {
                // Ports are tried in ApiPortRange order. Each port is offered on every interface,
                // or on loopback only when ZalsabexApiLocalhostOnly is set.
                foreach (var i in Eldelin.ZalsabexPorts.ApiPortRange)
                {
                    // The sequence is lazy: StartTcpListener stops at the first endpoint that
                    // binds, so later ports in the range are never produced. Example: a range p1,
                    // p2 with localhost-only off yields Any:p1 and then Any:p2 only if p1 fails.
                    if (!(_state.Config.ZalsabexApiLocalhostOnly))
                    {
                        yield return new System.Net.IPEndPoint(System.Net.IPAddress.Any, i);
                    }
                    else
                    {
                        yield return new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, i);
                    }
                }
            }
        }

        /// <summary>
        /// This is set only inside Init when discovery is supported and the dev bit is on;
        /// otherwise it stays null.
        /// </summary>
        public string RadianceToken
        {
            get;
            private set;
        }

        /// <summary>
        /// The two event hooks are attached before the try, so they stay in place even if later
        /// setup fails. Every failure inside the try is logged, and _did_init is still set
        /// afterwards.
        /// </summary>
        public void Init()
        {
            Base.Log.WriteInfo("[roonapi] initializing");
            _state.Server.HttpsPortChanged += (ev_https_port_changed);
            _state.Settings.Changed += (ev_settings_changed);
            try
            {
                if (!_state.Config.ZalsabexApiSupported)
                {
                    throw new System.InvalidOperationException("zalsabex api not supported");
                }

                // Each integration service is registered when either its config flag or its bit is
                // set, and the bit defaults to false when absent.
                if ((_state.Config.CrestronSupported || Zalsabex.BitsManagement.Bits.Get("zalsabex.broker.api.crestron").GetBool(false)))
                {
                    Base.Log.WriteInfo("[roonapi] crestron is supported");
                    _registry.RegisterService(new CrestronService());
                }

                if ((_state.Config.Control4Supported || Zalsabex.BitsManagement.Bits.Get("zalsabex.broker.api.control4").GetBool(false)))
                {
                    Base.Log.WriteInfo("[roonapi] control4 is supported");
                    _registry.RegisterService(new Control4Service());
                }

                // The listener must be bound before the discovery block, because tcp_port and the
                // service registrations read its actual bound port from LocalEndPoint.
                StartTcpListener();
                if (_state.Config.ZalsabexApiDiscoverySupported)
                {
                    _discoverydata = new Dictionary<string, string>();
                    _discoverydata["name"] = _state.Settings.MachineName;
                    _discoverydata["display_version"] = Eldelin.Debug.Version.DisplayValue;
                    _discoverydata["unique_id"] = _state.Config.UniqueId.ToString();
                    _discoverydata["service_id"] = _state.Config.ZalsabexApiDiscoveryServiceId.ToString();
                    _discoverydata["tcp_port"] = (((IPEndPoint)_listener.LocalEndPoint).Port).ToString();
                    _discoverydata["http_port"] = _state.Server.HttpPort.ToString();
                    // The https_port key exists only while the server has an HTTPS port.
                    // ev_https_port_changed applies the same rule on later changes.
                    if (_state.Server.HttpsPort.HasValue)
                    {
                        _discoverydata["https_port"] = _state.Server.HttpsPort.ToString();
                    }
                    else
                    {
                        _discoverydata.Remove("https_port");
                    }

                    if ((Zalsabex.AppEnvironment.IsDevEnvironment))
                    {
                        _discoverydata["is_dev"] = "1";
                    }

                    // These change handlers and the discovery query handler are attached only when
                    // discovery is supported, which is also the only case where _discoverydata is
                    // non-null.
                    _state.Settings.MachineNameChanged += (ev_machinenamechanged);
                    ((Eldelin.NetworkReachability)_state.NetworkReachability).ReachabilityChanged += (ev_reachability_changed);
                    Eldelin.SOOD.Connection.Instance.MessageReceived += (ev_discovery_message);
                    Eldelin.SOOD.Connection.Instance.SendMessage(_discoverydata, null, null);
                    Base.JDictionary jdictionary = new JDictionary();
                    // The token file holds a GUID in "n" format, which is 32 hex digits without
                    // hyphens. An existing file is reused, so the token survives restarts;
                    // otherwise a new GUID is generated and written.
                    if (Zalsabex.BitsManagement.Bits.Get("zalsabex.broker.dsp.radiance_dev").GetBool(false))
                    {
                        var text = Path.Combine(_state.Config.DatabaseLocation, "Radiance", "token");
                        Guid guid;
                        if (File.Exists(text))
                        {
                            guid = Guid.Parse(File.ReadAllText(text).Trim());
                        }
                        else
                        {
                            guid = Guid.NewGuid();
                            File.WriteAllText(text, guid.ToString("n"));
                        }

                        // The token is StringHash.Sha1 of "<UniqueId>:<guid>", with both parts in
                        // "n" format. It stays stable as long as the unique id and the token file
                        // are unchanged.
                        RadianceToken = Zalsabex.StringHash.Sha1(_state.Config.UniqueId.ToString("n") + ":" + guid.ToString("n"));
                        jdictionary = new JDictionary {
                            {
                                "radianceToken",
                                RadianceToken
                            },
                            {"radianceVersion", 1}
                        };
                    }

                    // The TCP and HTTP endpoints are registered under the same "broker/"+UniqueId
                    // key and the same properties dictionary, which is empty unless the token
                    // branch ran.
                    Zalsabex.ServiceManager.Registration.AddOrUpdateService("broker/" + _state.Config.UniqueId.ToString(), "com.roonlabs.zalsabex.api.tcp", new string[] {"tcp://__LOCALADDR__:" + (((IPEndPoint)_listener.LocalEndPoint).Port).ToString()}, null, jdictionary);
                    Zalsabex.ServiceManager.Registration.AddOrUpdateService("broker/" + _state.Config.UniqueId.ToString(), "com.roonlabs.zalsabex.api.http", new string[] {$"http://__LOCALADDR__:{_state.Server.HttpPort}/api"}, null, jdictionary);
                }

                // This line also runs when discovery is off, and it depends on StartTcpListener
                // having succeeded; otherwise the catch logs the failure.
                Base.Log.WriteInfo("[roonapi] listening on port " + (((IPEndPoint)_listener.LocalEndPoint).Port).ToString());
            }
            catch (System.Exception exception)
            {
                Base.Log.WriteException("roonapi init failed", exception);
            }

            // This is set whether or not Init succeeded, so websocket connections are accepted
            // from here on even after a logged failure.
            _did_init = true;
            return;
        }

        /// <summary>
        /// Only the three transport services and the profiles service are notified on thread exit.
        /// </summary>
        private void ev_exit()
        {
            _svc_transport_1.OnThreadExit();
            _svc_transport_2.OnThreadExit();
            _svc_transport_3.OnThreadExit();
            _svc_profiles_1.OnThreadExit();
            return;
        }

        private void ev_settings_changed(Zalsabex.Broker.Api.Settings settings)
        {
            // Settings events may be raised on another thread, so the bits service's reaction is
            // posted onto Module's thread.
            Post(_svc_bits_1.OnSettingsChanged);
            return;
        }

        private void ev_https_port_changed()
        {
            Post(() => 
            {
                // _discoverydata is null when discovery is unsupported or Init hasn't reached that
                // block, and then there is nothing to re-announce.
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

                Eldelin.SOOD.Connection.Instance.SendMessage(_discoverydata, null, null);
            });
            return;
        }

        private void StartTcpListener()
        {
            // An existing listener is disposed before replacement. ev_accepted compares listener
            // identity, so connections arriving through the old socket are closed rather than
            // served.
            if (_listener != null)
            {
                _listener.Dispose();
            }

            _listener = new System.Net.Sockets.Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                // Failure to set ReuseAddress only logs a warning, and binding is still attempted.
                _listener.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);
            }
            catch (System.Net.Sockets.SocketException socketException)
            {
                Base.Log.WriteWarning("[roonapi] failed to set socket to reuseaddress, message: {0}", new object[] {socketException});
            }

            var flag = false;
            System.Exception exception = null;
            // Each candidate endpoint is tried in order, and the most recent bind error is kept.
            // If none succeeds, that error is thrown to Init's catch.
            foreach (var endpoint in _EndpointRange)
            {
                try
                {
                    _listener.Bind(new Base.LenientIPEndPoint(endpoint.Address, endpoint.Port));
                }
                catch (System.Exception bindException)
                {
                    exception = bindException;
                    continue;
                }

                flag = true;
                break;
            }

            if (!flag)
            {
                throw exception;
            }

            // The backlog is 10 pending connections. The listener is passed as async state so
            // ev_accept and ev_accepted know which socket the connection came from.
            _listener.Listen(10);
            _listener.BeginAccept(ev_accept, _listener);
            return;
        }

        /// <summary>
        /// Each call creates a fresh GUID string in "n" format mapped to the given entitlement
        /// array. The lock lets callers on any thread share the dictionary with
        /// ConsumeOneTimeToken.
        /// </summary>
        internal string GenerateOneTimeToken(params string[] entitlements)
        {
            string result;
            lock (_one_time_tokens)
            {
                var text = Guid.NewGuid().ToString("n");
                _one_time_tokens[text] = entitlements;
                result = text;
            }

            return result;
        }

        /// <summary>
        /// A token succeeds only once, because it is removed under the same lock that found it, so
        /// two concurrent consumers can't both get it. On failure TryGetValue leaves entitlements
        /// null.
        /// </summary>
        internal bool ConsumeOneTimeToken(string token, out string[] entitlements)
        {
            bool result;
            lock (_one_time_tokens)
            {
                var flag = _one_time_tokens.TryGetValue(token, out entitlements);
                if (flag)
                {
                    _one_time_tokens.Remove(token);
                }

                result = flag;
            }

            return result;
        }

        /// <summary>
        /// This runs on an I/O completion thread. It re-arms BeginAccept right after EndAccept so
        /// the next connection is accepted while this one is handed to Module's thread through
        /// Post. After an I/O or socket error it also re-arms; any other exception is swallowed
        /// without re-arming, which ends the accept loop.
        /// </summary>
        private void ev_accept(System.IAsyncResult async_result)
        {
            var socket = (System.Net.Sockets.Socket)async_result.AsyncState;
            try
            {
                var client = socket.EndAccept(async_result);
                client.NoDelay = true;
                _listener.BeginAccept(ev_accept, socket);
                Post(() => ev_accepted(socket, client));
            }
            catch(System.IO.IOException)
            {
                _listener.BeginAccept(ev_accept, socket);
            }
            catch(System.Net.Sockets.SocketException)
            {
                _listener.BeginAccept(ev_accept, socket);
            }
            catch
            {
            }

            return;
        }

        /// <summary>
        /// This runs on Module's thread through Post. Event handlers are attached before Start, so
        /// no message or disconnect from the connection can be missed.
        /// </summary>
        internal void ev_accepted(System.Net.Sockets.Socket listener, System.Net.Sockets.Socket sock)
        {
            if (!object.ReferenceEquals(listener, _listener))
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

            // TCP and websocket clients share the same ApiClient and MooConnection path and differ
            // only in the transport wrapper.
            var moomessageprocessor = new MooConnection(new MooSocketTransport(sock));
            var apiclient = new ApiClient((IPEndPoint)sock.RemoteEndPoint, moomessageprocessor);
            Base.Log.WriteInfo("[roonapi] " + apiclient?.ToString() + " connected (tcp)");
            _clients.Add(apiclient);
            apiclient.Disconnected += delegate
            {
                ev_disconnected(apiclient);
            };
            apiclient.RequestReceived += (ev_request);
            moomessageprocessor.Start();
            return;
        }

        private void ev_reachability_changed(Eldelin.NetworkReachability reachability)
        {
            // This is posted onto Module's thread, then the current discovery data is re-sent. A
            // null _discoverydata, or any error while sending, is silently ignored.
            Post(
            () =>
            {
                try
                {
                    Base.Log.WriteTrace("[roonapi] network reachability changed. Kicking off discovery cycle");
                    var dictionary1 = _discoverydata;
                    if (dictionary1 != null)
                    {
                        Eldelin.SOOD.Connection.Instance.SendMessage(dictionary1, null, null);
                    }
                }
                catch
                {
                }

                return;
            }
            )
            ;
            return;
        }

        private void ev_machinenamechanged(Zalsabex.Broker.Api.Settings _)
        {
            Base.Log.WriteTrace("[roonapi] machine name changed. Kicking off discovery cycle");
            // The name is changed in place in the shared dictionary, so later announcements and
            // query replies carry it as well.
            Dictionary<System.String,System.String> discoverydata = _discoverydata;
            if (discoverydata != null)
            {
                discoverydata["name"] = _state.Settings.MachineName;
                Eldelin.SOOD.Connection.Instance.SendMessage(discoverydata, null, null);
            }

            return;
        }

        private void ev_discovery_message(System.Net.IPAddress addr, System.Collections.Generic.Dictionary<string, string> discoverydata, System.Action<System.Collections.Generic.Dictionary<string, string>> cb_respond)
        {
            try
            {
                string text;
                Guid guid;
                // Queries without a query_service_id, or with one that doesn't parse as a GUID,
                // get no reply.
                if (!discoverydata.TryGetValue("query_service_id", out text) || !Guid.TryParse(text, out guid))
                {
                    return;
                }

                Dictionary<System.String,System.String> dictionary1 = _discoverydata;
                if ((guid == _state.Config.ZalsabexApiDiscoveryServiceId) && dictionary1 != null)
                {
                    // A reply goes out only when the queried id matches the configured discovery
                    // service id. The responder receives a copy, so it can't alter _discoverydata.
                    cb_respond.Invoke(new System.Collections.Generic.Dictionary<System.String,System.String>(dictionary1));
                }
            }
            catch (System.Exception exception)
            {
                Base.Log.WriteError("[brokerroonapi] error processing SOOD query: " + exception?.ToString());
            }

            return;
        }

        public Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.ZalsabexApiExtension> Extensions
        {
            get
            {
                return _registry.ApiExtensions;
            }
        }

        public Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.ZalsabexApiAuthorization> Authorizations
        {
            get
            {
                return _registry.ApiAuthorizations;
            }
        }

        private void ev_disconnected(Zalsabex.Broker.ZalsabexApi.ApiClient client)
        {
            Base.Log.WriteInfo("[roonapi] " + client?.ToString() + " disconnected");
            // Removal is posted because the disconnect event may be raised off Module's thread,
            // and _clients is changed only there.
            Post(() => _clients.Remove(client));
            return;
        }

        public void HandleImageRequest(Zalsabex.Http.HttpTransaction tx)
        {
            _svc_image.HandleImageRequest(tx);
            return;
        }

        /// <summary>
        /// The websocket path mirrors ev_accepted, except that before Init has finished the request
        /// is answered with 503 and no client is created.
        /// </summary>
        public void NotifyWebSocketConnection(Zalsabex.Http.HttpTransaction tx)
        {
            Post(
            () =>
            {
                if (!_did_init)
                {
                    Base.Log.WriteDebug("[roonapi] ignoring early websocket connection");
                    tx.Response.Respond(Zalsabex.Http.HttpStatusCode.ServiceUnavailable);
                    return;
                }

                var moomessageprocessor = new MooConnection(new MooWebSocketServerTransport(tx));
                var apiclient = new ApiClient((IPEndPoint)tx.Request.RemoteEndPoint, moomessageprocessor);
                Base.Log.WriteInfo("[roonapi] " + apiclient?.ToString() + " connected (websocket)");
                _clients.Add(apiclient);
                apiclient.Disconnected += delegate
                {
                    ev_disconnected(apiclient);
                };
                apiclient.RequestReceived += (ev_request);
                moomessageprocessor.Start();
                return;
            }
            )
            ;
            return;
        }

        private void ev_request(Zalsabex.Broker.ZalsabexApi.ApiRequestContext rcx, Zalsabex.Moo.MooMessage req)
        {
            try
            {
                string name = req.Name;
                Base.JDictionary jdictionary = null;
                // A body is decoded only for content type exactly "application/json", and the "as"
                // cast makes JSON that isn't an object yield null. A malformed body throws
                // JSONException, which becomes InvalidRequest below.
                if (req.ContentType == "application/json")
                {
                    jdictionary = Base.JSON.JsonDecode(req.Content.AsString(null)) as Base.JDictionary;
                }

                Base.Log.WriteTrace("[roonapi] {0} GOT {1}{2}", new object[] {rcx.Client, req.Name, jdictionary == null ? "" : " " + req.Content.AsString(null)});
                // The name is split at the first slash. Example: "com.example.svc:1/get_all" gives
                // service "com.example.svc:1" and request "get_all", while "a/b/c" gives service
                // "a" and request "b/c".
                int slashIndex = name.IndexOf('/');
                if (slashIndex == -1)
                {
                    rcx.Complete("InvalidRequest", new JDictionary {
                        {
                            "message",
                            string.Format("invalid request: name should look like com.roonlabs.servicename:1/something", name)
                        }
                    });
                    return;
                }

                var serviceName = name.Substring(0, slashIndex);
                var requestName = name.Substring(slashIndex + 1);
                // Authorization is checked before the service lookup, and an unknown service is
                // answered with the same Unauthorized, so a client can't tell the two cases apart.
                if (!_registry.CheckAuthorization(rcx, serviceName, requestName, jdictionary))
                {
                    rcx.Complete("Unauthorized", null);
                    return;
                }

                ApiService apiservice;
                if (_registry.LocalServices.TryGetValue(serviceName, out apiservice))
                {
                    var apiservicerawrequest = apiservice as ApiServiceRawRequest;
                    // The raw path is used only when the service accepts raw requests, the body
                    // didn't decode to a dictionary, and the message has a content type. Every
                    // other request goes to OnRequestReceived, possibly with a null body.
                    if (((apiservicerawrequest != null) && (jdictionary == null)) && (!string.IsNullOrEmpty(req.ContentType)))
                    {
                        apiservicerawrequest.OnRawRequestReceived(rcx, serviceName, requestName, req);
                    }
                    else
                    {
                        apiservice.OnRequestReceived(rcx, serviceName, requestName, jdictionary);
                    }
                }
                else
                {
                    rcx.Complete("Unauthorized", null);
                }
            }
            catch (Zalsabex.Broker.ZalsabexApi.ApiRequestFailure)
            {
            }
            catch (Zalsabex.JSONExtensions.JSONException exception)
            {
                rcx.Complete("InvalidRequest", new JDictionary {
                    {
                        "message",
                        exception.Message ?? "Unknown Error"
                    }
                });
            }

            return;
        }

        /// <summary>
        /// MemberwiseClone is shallow, so a copy shares the registry, the listener, the client
        /// list, the token dictionary and the discovery dictionary with this instance.
        /// </summary>
        protected override Zalsabex.Broker.ZalsabexApi.Module Copy()
        {
            return (Zalsabex.Broker.ZalsabexApi.Module)MemberwiseClone();
        }

        /// <summary>
        /// These service ids key the three consumer factories registered in the constructor.
        /// </summary>
        private static readonly string[] ZoneDisplayServiceIds = new string[] {"com.roonlabs.zonedisplay:1"};
        private static readonly string[] VolumeControlServiceIds = new string[] {"com.roonlabs.volumecontrol:1"};
        private static readonly string[] SourceControlServiceIds = new string[] {"com.roonlabs.sourcecontrol:1"};
        private readonly Zalsabex.Broker.State _state;
        /// <summary>
        /// This is null unless discovery was set up in Init, and every discovery handler checks for
        /// that.
        /// </summary>
        private Dictionary<System.String,System.String> _discoverydata;
        private Zalsabex.Broker.ZalsabexApi.Registry _registry;
        private System.Net.Sockets.Socket _listener;
        private TransportService _svc_transport_1;
        private TransportService_2 _svc_transport_2;
        private TransportService_3 _svc_transport_3;
        private AudioInputService_1 _svc_audioinput_1;
        private RadianceService _svc_radiance;
        private BitsService_1 _svc_bits_1;
        private PingService _svc_ping;
        private ImageService _svc_image;
        private BrowseService _svc_browse_1;
        private BrowseService_2 _svc_browse_2;
        private ProfilesService_1 _svc_profiles_1;
        private AnalyticsService _svc_analytics;
        private ClientLogService _svc_clientlog;
        private readonly System.Collections.Generic.List<Zalsabex.Broker.ZalsabexApi.ApiClient> _clients = new System.Collections.Generic.List<Zalsabex.Broker.ZalsabexApi.ApiClient>();
        /// <summary>
        /// Guarded by locking on itself; entries leave only through ConsumeOneTimeToken.
        /// </summary>
        private System.Collections.Generic.Dictionary<System.String,System.String[]> _one_time_tokens = new System.Collections.Generic.Dictionary<System.String,System.String[]>();
        /// <summary>
        /// Set at the end of Init; NotifyWebSocketConnection refuses websocket connections while it
        /// is false.
        /// </summary>
        private bool _did_init;
    }
    /// <summary>
    /// Registered only from Init when its config flag or bit is set; it declines every request with
    /// InvalidRequest.
    /// </summary>
    public class Control4Service : ApiService
    {
        public System.Collections.Generic.IList<string> ServiceIds
        {
            get
            {
                return new string[] {"com.roonlabs.control4:1"};
            }
        }

        public void OnRequestReceived(ApiRequestContext rcx, string svcname, string reqname, Base.JDictionary request)
        {
            rcx.Complete("InvalidRequest", null);
            return;
        }
    }
    /// <summary>
    /// Registered under the same kind of condition as Control4Service, and it likewise answers
    /// every request with InvalidRequest.
    /// </summary>
    public class CrestronService : ApiService
    {
        public System.Collections.Generic.IList<string> ServiceIds
        {
            get
            {
                return new string[] {"com.roonlabs.crestron:1"};
            }
        }

        public void OnRequestReceived(ApiRequestContext rcx, string svcname, string reqname, Base.JDictionary request)
        {
            rcx.Complete("InvalidRequest", null);
            return;
        }
    }
}
