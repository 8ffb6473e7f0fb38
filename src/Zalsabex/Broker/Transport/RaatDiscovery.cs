/*
 * Discovers network audio endpoints and servers, and keeps two lists of each: an internal one
 * holding every accepted discovery, and a shared, client-facing one holding mainly connected
 * entries. Each discovery event is filtered, then matched against known entries by unique id or by
 * address and port. A match is updated in place; otherwise a new object is created, gets
 * connection handlers and is initialized. Connection events then add, remove or reorder
 * client-list entries, and wake-capable devices are put in standby instead of being discarded.
 * Init must run before any events arrive, and Dispose undoes it.
 */
using Base;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using Zalsabex;
using Zalsabex.Audio.Raat;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Zalsabex.JSONExtensions;
using Eldelin;
using Utils = Base.Utils;

namespace Zalsabex.Broker.Transport
{
    /// <summary>
    /// Owns both discovery sources and every object they produce; entries leave the internal lists
    /// only on certain connection failures or on Dispose.
    /// </summary>
    public class RaatDiscovery : IDisposable
    {
        internal readonly State _state;
        internal readonly Module _module;

        public RaatDiscovery(State state, Module module)
        {
            _state = state;
            _module = module;
        }

        /// <summary>
        /// Captured when the object is built, so reachability and wake events run Refresh on the
        /// creating thread rather than on the thread that raised them.
        /// </summary>
        readonly CallingThread _cx = CallingThread.Current;

        readonly Discovery _discovery = new Discovery();
        readonly RaatServerDiscovery _serverdiscovery = new RaatServerDiscovery();

        /// <summary>
        /// Every device accepted by ev_endpoint_discovered, connected or not; a device is removed
        /// only when its connection fails and it cannot be woken, or on Dispose.
        /// </summary>
        readonly List<RaatAudioDevice> _raatdevices = new List<RaatAudioDevice>();
        /// <summary>
        /// Every accepted server; removed only when its connection fails, or cleared on Dispose.
        /// </summary>
        readonly List<RaatServer> _raatservers = new List<RaatServer>();

        /// <summary>
        /// Exposed through AllRaatDevices: devices are added on connect or on rediscovery when
        /// missing, and removed on disconnect or connection failure.
        /// </summary>
        readonly SharedList<Broker.Api.RaatAudioDevice, TransportThread> _client_raatdevices = new SharedList<Broker.Api.RaatAudioDevice, TransportThread>();
        readonly SharedList<Broker.Api.RaatServer, TransportThread> _client_raatservers = new SharedList<Broker.Api.RaatServer, TransportThread>();

        public DataList<Broker.Api.RaatAudioDevice> AllRaatDevices
        {
            get { return _client_raatdevices; }
        }

        public DataList<Broker.Api.RaatServer> AllRaatServers
        {
            get { return _client_raatservers; }
        }

        /// <summary>
        /// Call once: a second call would attach each handler a second time and double every event.
        /// Handlers are attached before each Start.
        /// </summary>
        internal void Init()
        {
            _discovery.EndpointDiscovered += ev_endpoint_discovered;
            _discovery.Start();

            _serverdiscovery.RaatServerDiscovered += ev_server_discovered;
            _serverdiscovery.Start();

            _state.NetworkReachability.ReachabilityChanged += ev_reachability_changed;
            _state.SystemNotification.DidWake += ev_didwake;
        }

        void ev_reachability_changed(NetworkReachability r)
        {
            _cx.Post(() => Refresh());
        }

        /// <summary>
        /// Asks both discovery sources to look again; also posted after network reachability
        /// changes and after the system wakes.
        /// </summary>
        public void Refresh()
        {
            this._discovery.Refresh();
            this._serverdiscovery.Refresh(true);
        }

        void ev_didwake()
        {
            _cx.Post(() => Refresh());
        }

        /// <summary>
        /// A server is accepted only if its dev flag matches this build's environment, it speaks
        /// protocol version 1 and it reports a valid port; a dev server seen by a non-dev build
        /// returns here.
        /// </summary>
        void ev_server_discovered(RaatServerDiscovery discovery, RaatServerDiscoveryData data)
        {
            if (data.IsDev != AppEnvironment.IsDevEnvironment)
            {
                return;
            }

            if (data.ProtocolVersion != 1)
            {
                return;
            }

            if (!data.HasValidPort)
            {
                return;
            }

            // The first entry in list order with the same unique id, or with the same address and
            // port, is treated as this server, so a known server is updated rather than
            // duplicated.
            RaatServer server = null;
            foreach (var s in _raatservers)
            {
                if (s.UniqueId == data.UniqueId)
                {
                    server = s;
                    break;
                }
                else if (s.DiscoveryData.Address.Equals(data.Address) && s.DiscoveryData.Port == data.Port)
                {
                    server = s;
                    break;
                }
            }
            
            // Known servers are updated in place without reattaching handlers, so each server's
            // events reach this object once.
            if (server != null)
            {
                server.Update(data);
                return;
            }

            Debug.WriteTrace("[raat] RAATServer discovered: {0}", new [] { data });

            _module.Dirty();

            // Handlers are attached before Init, so no connection event raised from Init is
            // missed.
            var raatServer = new RaatServer(_module, data);
            _raatservers.Add(raatServer);
            raatServer.Connected += ev_raatserver_connected;
            raatServer.ConnectionFailed += ev_raatserver_connectionfailed;
            raatServer.Disconnected += ev_raatserver_disconnected;

            raatServer.Init();
        }

        /// <summary>
        /// The server stays in _raatservers and only leaves the client list, so a later discovery
        /// of it updates this object instead of creating a new one.
        /// </summary>
        void ev_raatserver_disconnected(RaatServer server)
        {
            Debug.WriteInfo("[raat] RAATServer disconnected: {0}", new[] { server });

            _module.Dirty();

            _client_raatservers.Remove(server);
        }

        void ev_raatserver_connected(RaatServer server)
        {
            Debug.WriteInfo("[raat] RAATServer connected: {0}", new[] { server });

            _module.Dirty();

            // Prevents a second client entry when a server reconnects.
            if (!_client_raatservers.Contains(server))
                _client_raatservers.Add(server);
        }

        /// <summary>
        /// A failed server is dropped from both lists and disposed, so its next discovery creates a
        /// fresh object. Note that the endpoint source is refreshed here, not the server source.
        /// </summary>
        void ev_raatserver_connectionfailed(RaatServer server)
        {
            Debug.WriteWarning("[raat] RAATServer connection failed: {0}", new[] { server });
            
            _raatservers.Remove(server);

            _client_raatservers.Remove(server);

            server.Dispose();

            _discovery.Refresh();
        }

        void ev_endpoint_discovered(Discovery discovery, DiscoveryData data)
        {
            // Only protocol version 3 endpoints are handled; all others are ignored.
            if (data.ProtocolVersion != 3)
            {
                return;
            }

            RaatAudioDevice device = null;
            foreach (var d in _raatdevices)
            {
                if (d.UniqueId == data.UniqueId)
                {
                    device = d;
                    break;
                }
                else if (Equals(d.DiscoveryData.Address, data.Address) && d.DiscoveryData.Port == data.Port)
                {
                    device = d;
                    break;
                }
            }

            // A rediscovered device is updated. If it is missing from the client list, for example
            // after a disconnect or a wake-capable failure, it is added back and initialized
            // again. Its handlers are not reattached.
            if (device != null)
            {
                device.Update(data);

                Broker.Api.AudioDevice clientDevice = null;
                foreach (var d in _client_raatdevices)
                {
                    // Client entries are matched by RaatUniqueId against the internal device's
                    // UniqueId.
                    if (d.RaatUniqueId == device.UniqueId)
                    {
                        clientDevice = d;
                        break;
                    }
                }

                if (clientDevice == null)
                {
                    Debug.WriteTrace("[raat] Re-initializing endpoint: {0}", new[] { data });
                    // The device is listed for clients before Init, so it can appear before its
                    // Connected event.
                    _client_raatdevices.Add(device);

                    device.Init();
                }

                return;
            }

            Debug.WriteTrace("[raat] Endpoint discovered: {0}", new[] { data });

            _module.Dirty();

            RaatAudioDevice raatDevice;
            // A device whose capabilities include display:1 gets the display subclass; any other
            // device gets the plain class.
            if (data.Capabilities.Contains("display:1"))
                raatDevice = new TizenDisplayRaatAudioDevice(_module, data);
            else
                raatDevice = new RaatAudioDevice(_module, data);

            this._raatdevices.Add(raatDevice);
            AnalyticsHelper.NotifyDiscovered(raatDevice);
            raatDevice.Connected += ev_raat_connected;
            raatDevice.ConnectionFailed += ev_raat_connectionfailed;
            raatDevice.Disconnected += ev_raat_disconnected;

            raatDevice.Init();
        }

        internal void ev_threadexit()
        {
        }

        /// <summary>
        /// Both branches drop the device from the client list but keep it in _raatdevices. Without
        /// wake interfaces the module also removes its endpoint. Otherwise the endpoint goes to
        /// standby, which a display device's Activate can later wake.
        /// </summary>
        void ev_raat_disconnected(RaatAudioDevice device)
        {
            Debug.WriteInfo("[raat] device disconnected: {0}", new [] { device.Name });

            _module.Dirty();

            if (device.Client.WoLgInterfaces == null || device.Client.WoLgInterfaces.Count == 0)
            {
                _client_raatdevices.Remove(device);
                _module._RemoveRaatEndpoint(device);
            }
            else
            {
                _client_raatdevices.Remove(device);
                device.Endpoint?.Standby();
            }            
        }

        void ev_raat_connected(RaatAudioDevice device)
        {
            Debug.WriteInfo("[raat] device connected: {0}", new[] { device.Name });

            _module.Dirty();

            // Adds the device only if no client entry has the same id, so reconnects do not
            // duplicate entries.
            if (!_client_raatdevices.Any(d => d.RaatUniqueId == device.UniqueId))
                _client_raatdevices.Add(device);

            // Ensure a deterministic order for the UI
            _client_raatdevices.Sort((x, y) => ((RaatAudioDevice)x).CompareTo((RaatAudioDevice)y));
        }

        /// <summary>
        /// Wake-capable devices stay in _raatdevices with their endpoint in standby. Others are
        /// removed from both lists and disposed, so their next discovery creates a new object.
        /// </summary>
        void ev_raat_connectionfailed(RaatAudioDevice device)
        {
            Debug.WriteWarning("[raat] device connection failed: {0}", new[] { device.Name });

            _module.Dirty();

            if (device.SupportsWakeup)
            {
                _client_raatdevices.Remove(device);

                device.Endpoint?.Standby();

                AnalyticsHelper.NotifyLost(device);
            }
            else
            {
                _client_raatdevices.Remove(device);
                _raatdevices.Remove(device);

                AnalyticsHelper.NotifyLost(device);

                device.Dispose();
            }
        }

        /// <summary>
        /// Disposes every device and server, including standby and disconnected ones still held
        /// internally, then detaches the four handlers Init attached and disposes both sources.
        /// </summary>
        public void Dispose()
        {
            Debug.WriteTrace("[raat] disposing");

            foreach (var d in _raatdevices)
                d.Dispose();
            _raatdevices.Clear();

            foreach (var d in _raatservers)
                d.Dispose();
            _raatservers.Clear();

            _discovery.EndpointDiscovered -= ev_endpoint_discovered;

            _serverdiscovery.RaatServerDiscovered -= ev_server_discovered;

            _state.NetworkReachability.ReachabilityChanged -= ev_reachability_changed;
            _state.SystemNotification.DidWake -= ev_didwake;

            _discovery.Dispose();
            _serverdiscovery.Dispose();
        }
    }

    /// <summary>
    /// Device for endpoints that advertise display:1. On connect it subscribes to the device's app
    /// channel, registers as a zone display with the module and announces how to reach this broker;
    /// activation goes through a service display when the module supplied one, and otherwise over
    /// the app channel.
    /// </summary>
    public class TizenDisplayRaatAudioDevice : RaatAudioDevice, IZoneDisplay
    {
        /// <summary>
        /// Zone shown on the display; set on activation, cleared on deactivation or when
        /// registration yields no service display.
        /// </summary>
        private Sooid? _displayActiveZoneId;
        private bool _displayRegistered = false;

        /// <summary>
        /// Set by the module's registration callback; when non-null, Activate, Deactivate and
        /// UpdateSettings are delegated to it.
        /// </summary>
        private IZoneDisplay _apiZoneDisplay = null;

        /// <summary>
        /// Backing delegate for IZoneDisplay.Changed, raised after each change of registration or
        /// active zone.
        /// </summary>
        private event Action<IZoneDisplay> _zoneDisplayChanged = null;

        public TizenDisplayRaatAudioDevice(Module module, DiscoveryData data) : base(module, data)
        {
            Connected += ev_connected;
            Disconnected += ev_disconnected;
            ConnectionFailed += ev_connectionfailed;
        }

        bool _isdisposed = false;
        /// <summary>
        /// The _isdisposed flag makes repeated calls detach the handlers only once.
        /// </summary>
        public virtual void DisposeImpl()
        {
            if (_isdisposed) return;
            _isdisposed = true;

            ConnectionFailed -= ev_connectionfailed;
            Disconnected -= ev_disconnected;
            Connected -= ev_connected;
        }

        /// <summary>
        /// The app channel is subscribed first, so info requests from the device are handled once
        /// registration and the announcement follow.
        /// </summary>
        private void ev_connected(RaatAudioDevice device)
        {
            this.Client.SubscribeAppChannel(AppChannelMessageHandler);
            DisplayRegistration(true);
            Announce();
        }

        /// <summary>
        /// Unregisters, then announces; since the device is no longer connected, Announce sends the
        /// variant with null ids.
        /// </summary>
        private void ev_disconnected(RaatAudioDevice device)
        {
            DisplayRegistration(false);
            Announce();
        }

        private void ev_connectionfailed(RaatAudioDevice device)
        {
            DisplayRegistration(false);
            Announce();
        }

        /// <summary>
        /// When connected with a known local endpoint, sends the local address (passed through
        /// EnsureIPv4Address) and HTTP port together with a display key, which is the URL-escaped
        /// unique id; an id "a b" gives display_key=a%20b. Otherwise it sends the same identity
        /// fields with device_id and activate_tvEndpointId set to null.
        /// </summary>
        private void Announce()
        {
            var endpoint = Client.LocalEndPoint;

            if (IsConnected && endpoint != null)
            {
                var serverPort = _module._state.Server.HttpPort;
                var serverAddress = endpoint.Address;
                Utils.EnsureIPv4Address(ref serverAddress);
                var uniqueId = UniqueId;
                var displayKey = Uri.EscapeDataString(uniqueId);
                Client.SendAppChannelMessage("roonapi:1", new JDictionary
                {
                    {"app_id", "YOUR_TIZEN_APP_ID"},
                    {"app_message_port_name", "ZALSABEX_DISPLAY_PORT"},
                    {"verb", "CONTINUE" },
                    {"name", "Success" },
                    {"data", new JDictionary
                            {
                                { "core_id", _module._state.BrokerId.ToString() },
                                {"display_name", _module._state.Settings.MachineName},
                                {"display_version", Debug.Version.DisplayValue},
                                {"device_id", uniqueId },
                                {"activate_tvEndpointId", EndpointId.Encode()},
                                {"roonapi", $"{serverAddress}:{serverPort}"},
                                {"url", $"http://{serverAddress}:{serverPort}/display/2/?display_key={displayKey}"}
                            }
                    }
                });
            }
            else
            {
                Client.SendAppChannelMessage("roonapi:1", new JDictionary
                {
                    {"app_id", "YOUR_TIZEN_APP_ID"},
                    {"app_message_port_name", "ZALSABEX_DISPLAY_PORT"},
                    {"verb", "CONTINUE" },
                    {"name", "Success" },
                    {"data", new JDictionary
                            {
                                { "core_id", _module._state.BrokerId.ToString() },
                                {"display_name", _module._state.Settings.MachineName},
                                {"display_version", Debug.Version.DisplayValue},
                                {"device_id", null },
                                {"activate_tvEndpointId", null},
                            }
                    }
                });
            }
        }

        /// <summary>
        /// Only a zalsabex_request equal to the info string triggers a new announcement; any other
        /// value is ignored.
        /// </summary>
        private void AppChannelMessageHandler(string sender, JDictionary message)
        {
            var request = message.GetOptString("zalsabex_request");
            if (request == "com.torvolix.registry:1/info")
            {
                Announce();
            }
        }

        string IZoneDisplay.Type => "roonapi";
        string IZoneDisplay.UniqueId => UniqueId;

        Sooid? IZoneDisplay.ActiveZoneId => _displayActiveZoneId;
        bool IZoneDisplay.SupportsEnableDisable => true;
        string IZoneDisplay.AutoName => ((RaatAudioDeviceBase)this).AutoName;

        public Sooid? AssociatedEndpointId => EndpointId;

        /// <summary>
        /// Three paths: delegate to the service display; fail with NotConnected when there is no
        /// local endpoint; or send an open request over the app channel. The callback is always
        /// posted to the thread captured on entry.
        /// </summary>
        private void DoActivate(Sooid zone_id, JDictionary settings, ResultCallback cb_result)
        {
            var cx = CallingThread.Current;

            if (_apiZoneDisplay != null)
            {
                _apiZoneDisplay.Activate(
                    zone_id,
                    settings,
                    clientResult =>
                    {
                        // The zone is recorded only on success, but Changed is raised either way.
                        if (clientResult.IsSuccess)
                            this._displayActiveZoneId = zone_id;
                        _zoneDisplayChanged?.Invoke(this);

                        cx.Post(() => cb_result(clientResult));
                    });
                return;
            }

            var serverPort = _module._state.Server.HttpPort;

            var endpoint = Client.LocalEndPoint;
            if (endpoint == null)
            {
                Log.WriteWarning("Cannot activate zone {0} on {1}: the RAAT connection is down", zone_id.Encode(), DescriptiveName);
                cx.Post(() => cb_result(new Status("NotConnected")));
                return;
            }

            var serverAddress = endpoint.Address;

            Utils.EnsureIPv4Address(ref serverAddress);
            // The zone id is sent as both endpointId and zoneId and is escaped again inside the
            // url query.
            Client.SendAppChannelMessage("zone_display:1", new JDictionary
            {
                {"app_id", "YOUR_TIZEN_APP_ID"},
                {"app_message_port_name", "ZALSABEX_DISPLAY_PORT"},
                {"request", "open" },
                {"app_init_data", new JDictionary
                        {
                            { "zalsabex_request", "roonapi/com.torvolix.zonedisplay:1.activate" },
                            { "display_key", UniqueId },
                            { "activate_tvEndpointId", EndpointId.Encode() },
                            { "settings", settings },
                            { "endpointId", zone_id.Encode() },
                            { "zoneId", zone_id.Encode() },
                            { "coreid", _module._state.BrokerId.ToString() },
                            { "url", $"http://{serverAddress}:{serverPort}/display/2/?endpoint_id={Uri.EscapeDataString(zone_id.Encode())}&display_key={Uri.EscapeDataString(UniqueId)}" },
                        }
                }
            });

            // The zone is marked active and success is reported as soon as the message is sent; no
            // reply is awaited.
            _displayActiveZoneId = zone_id;
            _zoneDisplayChanged?.Invoke(this);

            cx.Post(() => cb_result(Status.Success));
        }

        /// <summary>
        /// A standby endpoint with RAAT integration is woken first, and activation continues in the
        /// wake callback whatever the result, which is only logged. Any other endpoint is activated
        /// directly.
        /// </summary>
        void IZoneDisplay.Activate(Sooid zone_id, JDictionary settings, ResultCallback cb_result)
        {
            if (Endpoint.IsStandby)
            {
                if (Endpoint.EndpointIntegration is RaatEndpointIntegration raatEndpoint)
                {
                    Log.WriteWarning("Waking up device {0} to activate zone {1}", this.DescriptiveName, zone_id.Encode());

                    raatEndpoint.WakeUp(result =>
                    {
                        Log.WriteWarning("Woke up device {0} to activate zone {1}, result {2}", this.DescriptiveName, zone_id.Encode(), result);
                        DoActivate(zone_id, settings, cb_result);
                    });
                    return;
                }
            }
            DoActivate(zone_id, settings, cb_result);
        }

        void IZoneDisplay.Deactivate(ResultCallback cb_result)
        {
            var cx = CallingThread.Current;
            if (_apiZoneDisplay != null)
            {
                _apiZoneDisplay.Deactivate(
                    clientResult =>
                    {
                        // The active zone is cleared even when the delegated deactivation fails.
                        this._displayActiveZoneId = null;
                        _zoneDisplayChanged?.Invoke(this);

                        cx.Post(() => cb_result(clientResult));
                    }
                );
                return;
            }

            this._displayActiveZoneId = null;
            _zoneDisplayChanged?.Invoke(this);

            cx.Post(() => cb_result(Status.Success));
        }

        void IZoneDisplay.UpdateSettings(JDictionary settings, ResultCallback cb_result)
        {
            var cx = CallingThread.Current;
            if (_apiZoneDisplay != null)
            {
                _apiZoneDisplay.UpdateSettings(
                    settings,
                    clientResult => cx.Post(() => cb_result(clientResult))
                );
                return;
            }

            // Without a service display, success is posted and the settings are not used.
            cx.Post(() => cb_result(Status.Success));
        }

        event Action<IZoneDisplay> IZoneDisplay.Changed
        {
            add => _zoneDisplayChanged += value;
            remove => _zoneDisplayChanged -= value;
        }

        /// <summary>
        /// Enabling while already registered first unregisters, so each registration is preceded by
        /// an unregister. The callback may later set or clear _apiZoneDisplay. Disabling clears the
        /// service display but leaves _displayActiveZoneId as it was.
        /// </summary>
        private void DisplayRegistration(bool enable)
        {
            if (enable)
            {
                if (_displayRegistered)
                {
                    Log.WriteTrace("[DisplayRaatAudioDevice] Display already registered");
                    DisplayRegistration(false);
                }

                _module.RegisterZoneDisplay(this, serviceDisplay =>
                {
                    this._apiZoneDisplay = serviceDisplay;
                    if (this._apiZoneDisplay == null)
                        this._displayActiveZoneId = null;

                    _zoneDisplayChanged?.Invoke(this);
                });
                _displayRegistered = true;
                _zoneDisplayChanged?.Invoke(this);
            }
            else
            {
                _module.UnregisterZoneDisplay(this);
                _apiZoneDisplay = null;
                _displayRegistered = false;
                _zoneDisplayChanged?.Invoke(this);
            }
        }
    }
}
