/*
 * Discovers RAAT audio endpoints and RAAT servers on the network, creates one device or server
 * object per unique discovery, and tracks which of them are currently connected. Discovery events
 * go into RaatDiscovery, which looks up or creates the object, hooks its connection events and
 * calls Init. The connection handlers then move objects in and out of the shared client lists
 * exposed to the rest of the broker. Network reachability changes and system wake both trigger a
 * re-scan. Endpoints advertising a display capability become TizenDisplayRaatAudioDevice, which
 * also registers as a zone display and answers app-channel requests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text.Json;
using System.Xml;
using Zalsabex.Audio;
using Zalsabex.Audio.Raat;
using Base;
using Base;
using Zalsabex.Core;
using Zalsabex.Core.OrderedCache;
using Eldelin.Broker.Api;
using Zalsabex.JSONExtensions;
using DiscoveryData = Zalsabex.Audio.Raat.DiscoveryData;
using JDictionary = Base.JDictionary;
using RaatStreamInfo = Zalsabex.Audio.RaatStreamInfo;

namespace Eldelin.Broker.Transport
{
    /// <summary>
    /// Keeps two tiers of state: the private lists hold every device or server object created so
    /// far, including ones in standby, while the SharedList fields hold only those that are
    /// connected and visible to clients.
    /// </summary>
    public class RaatDiscovery : IDisposable
    {
        /// <summary>
        /// Only stores its dependencies; nothing is discovered until Init is called.
        /// </summary>
        public RaatDiscovery(State state, Module module)
        {
            _state = state;
            _module = module;
        }

        public DataList<RaatAudioDevice> AllRaatDevices => _client_raatdevices;
        public DataList<RaatServerAudioDevice> AllRaatServerDevices => _client_raatserverdevices;
        public DataList<RaatServer> AllRaatServers => _client_raatservers;

        /// <summary>
        /// Handlers are attached before Start so that events raised once scanning begins are
        /// handled. Each discovery service is started only if the configuration enables it, but the
        /// reachability and wake hooks are always attached.
        /// </summary>
        internal void Init()
        {
            if (_state.Config.ZalsabexReadySupported)
            {
                _discovery.EndpointDiscovered += ev_endpoint_discovered;
                _discovery.Start();
            }

            if (_state.Config.RaatServerSupported)
            {
                _serverdiscovery.RaatServerDiscovered += ev_server_discovered;
                _serverdiscovery.Start();
            }

            _state.NetworkReachability.ReachabilityChanged += ev_reachability_changed;

            _state.SystemNotification.DidWake += ev_didwake;
        }

        /// <summary>
        /// The refresh is posted to the thread that constructed this object, captured in _cx,
        /// instead of running on the thread that raised the notification.
        /// </summary>
        void ev_reachability_changed(NetworkReachability r)
        {
            _cx.Post(() => Refresh());
        }

        /// <summary>
        /// The server scan is refreshed with the argument true, while the endpoint scan takes no
        /// argument.
        /// </summary>
        public void Refresh()
        {
            _discovery.Refresh();
            _serverdiscovery.Refresh(true);
        }

        void ev_didwake()
        {
            _cx.Post(() => Refresh());
        }

        /// <summary>
        /// Discoveries from the other environment (dev versus non-dev) and from any server protocol
        /// other than 1 are dropped without effect.
        /// </summary>
        private void ev_server_discovered(RaatServerDiscovery discovery, RaatServerDiscoveryData data)
        {
            if (data.IsDev != Utils.IsDevEnvironment)
                return;

            if (data.ProtocolVersion != 1)
                return;

            RaatServer server = null;
            // A known server matches either by unique id or by the same address and port, so a
            // server that reappears with a new id at the same socket is updated rather than
            // duplicated.
            foreach (var d in _raatservers)
            {
                if (d.UniqueId == data.UniqueId)
                {
                    server = d;
                    break;
                }

                if (d.DiscoveryData.Address.Equals(data.Address) && d.DiscoveryData.Port == data.Port)
                {
                    server = d;
                    break;
                }
            }

            if (server != null)
            {
                server.Update(data);
            }
            else
            {
                Debug.WriteTrace("[raat] RAATServer discovered: {0}", data);
                _module.Dirty();
                // Only the private list gets the new server; it reaches _client_raatservers once
                // its Connected event fires.
                var s = new RaatServer(_module, data);
                _raatservers.Add(s);
                s.Connected += ev_raatserver_connected;
                s.ConnectionFailed += ev_raatserver_connectionfailed;
                s.Disconnected += ev_raatserver_disconnected;
                s.Init();
            }
        }

        /// <summary>
        /// Removes the server from both tiers, so a later announcement of the same server will
        /// create a new RaatServer object.
        /// </summary>
        void ev_raatserver_disconnected(RaatServer server)
        {
            SentryHelper.AddBreadcrumb($"RAATServer disconnected: {server}", "device");

            _module.Dirty();

            _raatservers.Remove(server);
            _client_raatservers.Remove(server);
        }

        void ev_raatserver_connected(RaatServer server)
        {
            SentryHelper.AddBreadcrumb($"RAATServer connected: {server}", "device");

            _module.Dirty();

            // A server removed after a disconnect may connect again, so it is re-added to the
            // private list only if it is missing, which avoids a duplicate entry.
            if (!_raatservers.Contains(server))
                _raatservers.Add(server);
            _client_raatservers.Add(server);
        }

        /// <summary>
        /// The server is dropped from both lists and disposed, so the next announcement from it
        /// builds a fresh object and retries the connection.
        /// </summary>
        void ev_raatserver_connectionfailed(RaatServer server)
        {
            SentryHelper.AddBreadcrumb($"RAATServer connection failed: {server}", "device", level: Crumb.Warning);

            _raatservers.Remove(server);
            _client_raatservers.Remove(server);
            server.Dispose();
            _discovery.Refresh();
        }

        /// <summary>
        /// Only endpoint protocol version 3 is accepted; any other discovery is ignored.
        /// </summary>
        private void ev_endpoint_discovered(Discovery discovery, DiscoveryData data)
        {
            if (data.ProtocolVersion != 3)
                return;

            RaatAudioDevice d = null;
            foreach (var dev in _raatdevices)
            {
                if (dev.UniqueId == data.UniqueId)
                {
                    d = dev;
                    break;
                }

                if (dev.DiscoveryData.Address == data.Address && dev.DiscoveryData.Port == data.Port)
                {
                    d = dev;
                    break;
                }
            }
           
            // A device known from earlier but missing from the connected list, for example after a
            // disconnect or a failed connection on a wake-capable device, is put back into the
            // client list and initialized again on rediscovery.
            if (d != null)
            {
                d.Update(data);

                AudioDevice found = null; // check exists in _client_raatdevices
                foreach (var dev in _client_raatdevices)
                {
                    // ReSharper disable once PossibleUnintendedReferenceComparison ugh.
                    if (dev.UniqueId == d.UniqueId)
                    {
                        found = dev;
                        break;
                    }
                }

                if (found == null) // those endpoints have disappeared => reinit
                {
                    Debug.WriteTrace("[raat] Re-initializing endpoint: {0}", data);
                    _client_raatdevices.Add(d);
                    d.Init ();
                }
                
            }
            else
            {
                Debug.WriteTrace("[raat] Endpoint discovered: {0}", data);
                _module.Dirty();

                RaatAudioDevice dev;
                // The capability list decides the concrete type: an endpoint listing "display:1"
                // gets the display-aware subclass, and every other endpoint gets a plain
                // RaatAudioDevice.
                if (data.Capabilities.Contains("display:1"))
                {
                    dev = new TizenDisplayRaatAudioDevice(_module, data);
                }
                else
                {
                    dev = new RaatAudioDevice(_module, data);
                }
                
                // Like servers, new devices join only the private list here and reach
                // _client_raatdevices in ev_raat_connected.
                _raatdevices.Add(dev);

                AnalyticsHelper.NotifyDiscovered(dev);
                
                dev.Connected += ev_raat_connected;
                dev.ConnectionFailed += ev_raat_connectionfailed;
                dev.Disconnected += ev_raat_disconnected;
                dev.Init();
            }
        }

        internal void ev_threadexit()
        {
        }

        /// <summary>
        /// In both branches the device leaves the connected list but stays in _raatdevices, so a
        /// later discovery finds and re-initializes it. With no wake-on-LAN interfaces the module's
        /// endpoint is removed; with at least one, the endpoint is kept and put into standby.
        /// </summary>
        void ev_raat_disconnected(RaatAudioDevice device)
        {
            SentryHelper.AddBreadcrumb($"RAAT device disconnected: {device.Name}", "device");

            _module.Dirty();

            if (device.Client.WoLgInterfaces == null || !device.Client.WoLgInterfaces.Any())
            { 
                _client_raatdevices.Remove(device);
                _module._RemoveRaatEndpoint(device);
            }
            else
            {
                // we'll keep on the device until reconnected

                _client_raatdevices.Remove(device);
                device.Endpoint.Standby();
            }
        }

        /// <summary>
        /// The check by UniqueId prevents a duplicate when the device was already re-added by
        /// ev_endpoint_discovered during a reconnect. The list is re-sorted on every connect using
        /// the devices' own CompareTo.
        /// </summary>
        void ev_raat_connected(RaatAudioDevice device)
        {
            SentryHelper.AddBreadcrumb($"RAAT device connected: {device.Name}", "device");

            _module.Dirty();

            // No need to re-add a device that we are reconnecting on...
            if (!_client_raatdevices.Any(d => d.UniqueId == device.UniqueId))
            {
                _client_raatdevices.Add(device);
            }

            _client_raatdevices.Sort((x, y) => x.CompareTo(y));
        }

        /// <summary>
        /// Wake-capable devices are kept in _raatdevices with their endpoint in standby so they can
        /// be woken and rediscovered. Any other device is removed from both lists and disposed, so
        /// its next announcement builds a new object.
        /// </summary>
        void ev_raat_connectionfailed(RaatAudioDevice device)
        {
            SentryHelper.AddBreadcrumb($"RAAT device connection failed: {device.Name}", "device", level: Crumb.Warning);

            _module.Dirty();

            if (device.SupportsWakeup)
            {
                _client_raatdevices.Remove(device);
                device.Endpoint.Standby();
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
        /// Devices and servers are disposed before the event handlers are detached and the
        /// discovery services are disposed. The client lists are not cleared here.
        /// </summary>
        public void Dispose()
        {
            Debug.WriteTrace("[raat] disposing");

            foreach (var dev in _raatdevices)
            {
                dev.Dispose();
            }

            _raatdevices.Clear();

            foreach (var dev in _raatservers)
            {
                dev.Dispose();
            }
            _raatservers.Clear();

            _discovery.EndpointDiscovered -= ev_endpoint_discovered;
            _serverdiscovery.RaatServerDiscovered -= ev_server_discovered;
            _state.NetworkReachability.ReachabilityChanged -= ev_reachability_changed;
            _state.SystemNotification.DidWake -= ev_didwake;

            _discovery.Dispose();
            _serverdiscovery.Dispose();
        }

        internal readonly State _state;
        internal readonly Module _module;
        /// <summary>
        /// Captured when the object is constructed; the reachability and wake handlers post their
        /// refreshes to this thread.
        /// </summary>
        readonly CallingThread _cx = CallingThread.Current;
        private readonly Discovery _discovery = new Discovery();
        private readonly RaatServerDiscovery _serverdiscovery = new RaatServerDiscovery();
        private readonly List<RaatAudioDevice> _raatdevices = new List<RaatAudioDevice>();
        private readonly List<RaatServer> _raatservers = new List<RaatServer>();
        private readonly SharedList<RaatAudioDevice, TransportThread> _client_raatdevices = new SharedList<RaatAudioDevice, TransportThread>();
        private readonly SharedList<RaatServerAudioDevice, TransportThread> _client_raatserverdevices = new SharedList<RaatServerAudioDevice, TransportThread>();
        private readonly SharedList<RaatServer, TransportThread> _client_raatservers = new SharedList<RaatServer, TransportThread>();
    }



    /// <summary>
    /// Adds zone-display behaviour to a RAAT endpoint. On every connection state change it updates
    /// its zone-display registration with the module and sends an announcement over the app
    /// channel.
    /// </summary>
    public class TizenDisplayRaatAudioDevice : RaatAudioDevice, IZoneDisplay
    {
        /// <summary>
        /// The subclass subscribes to its own connection events; these are the handlers that
        /// DisposeImpl detaches.
        /// </summary>
        public TizenDisplayRaatAudioDevice(Module module, DiscoveryData data) : base(module, data)
        {
            Connected += ev_connected;
            Disconnected += ev_disconnected;
            ConnectionFailed += ev_connectionfailed;
        }

        /// <summary>
        /// The zone currently shown on the display, or null when none is active.
        /// </summary>
        SooId? _displayActiveZoneId = null;
        private bool _displayRegistered = false;
        /// <summary>
        /// Display implementation handed back by the module's registration callback. When it is
        /// set, activate, deactivate and settings calls are delegated to it.
        /// </summary>
        private IZoneDisplay _apiZoneDisplay = null;
        /// <summary>
        /// Makes DisposeImpl a no-op after its first call.
        /// </summary>
        private bool _isdisposed;

        public virtual void DisposeImpl()
        {
            if (_isdisposed)
                return;
            _isdisposed = true;

            ConnectionFailed -= ev_connectionfailed;
            Disconnected -= ev_disconnected;
            Connected -= ev_connected;
        }

        /// <summary>
        /// The app channel subscription is made before the announcement so that later info requests
        /// from the display reach AppChannelMessageHandler.
        /// </summary>
        void ev_connected(RaatAudioDevice device)
        {
            Client.SubscribeAppChannel(this.AppChannelMessageHandler);
            this.DisplayRegistration(enable: true);
            Announce();
        }

        void ev_disconnected(RaatAudioDevice device)
        {
            this.DisplayRegistration(enable: false);
            Announce();
        }

        void ev_connectionfailed(RaatAudioDevice device)
        {
            this.DisplayRegistration(enable: false);
            Announce();
        }

        /// <summary>
        /// When connected, the announcement carries this device's id, its encoded endpoint id and
        /// the local HTTP address and port. When not connected, it sends the same envelope with
        /// device_id and activate_tvEndpointId set to null. The address is passed by ref to
        /// EnsureIPv4Address, so it may be replaced before use. The display key in the URL is
        /// escaped, so a UniqueId of "a/b" appears as "a%2Fb".
        /// </summary>
        void Announce()
        {
            if (IsConnected)
            {
                var port = _module._state.Server.HttpPort;
                var address = Client.LocalEndPoint.Address;
                Utils.EnsureIPv4Address(ref address);
                Client.SendAppChannelMessage("roonapi:1", new JDictionary
                {{
                    "app_id", "YOUR_TIZEN_APP_ID"
                }, {
                    "app_message_port_name", "ZALSABEX_DISPLAY_PORT"
                }, {
                    "verb", "CONTINUE"
                }, {
                    "name", "Success"
                }, {
                    "data",  new JDictionary
                    {
                        {
                            "core_id", _module._state.BrokerId.ToString()
                        }, {
                            "display_name", _module._state.Settings.MachineName
                        }, {
                            "display_version", Debug.Version.DisplayValue
                        }, {
                            "device_id", this.UniqueId
                        }, {
                            "activate_tvEndpointId", this.EndpointId.Encode()
                        }, {
                            "roonapi", $"{address}:{port}"
                        }, {
                            "url", $"http://{address}:{port}/display/2/?display_key={Uri.EscapeDataString(this.UniqueId)}"
                        }
                    }
                }});
            }
            else
                Client.SendAppChannelMessage("roonapi:1", new JDictionary
                {{
                    "app_id", "YOUR_TIZEN_APP_ID"
                }, {
                    "app_message_port_name", "ZALSABEX_DISPLAY_PORT"
                }, {
                    "verb", "CONTINUE"
                }, {
                    "name", "Success"
                }, {
                    "data",  new JDictionary
                    {
                        {
                            "core_id", _module._state.BrokerId.ToString()
                        }, {
                            "display_name", _module._state.Settings.MachineName
                        }, {
                            "display_version", Debug.Version.DisplayValue
                        }, {
                            "device_id", null
                        }, {
                            "activate_tvEndpointId", null
                        }
                    }
                }});
        }

        /// <summary>
        /// Only an info request triggers a reply, which is a fresh announcement. Messages with any
        /// other or missing zalsabex_request value are ignored.
        /// </summary>
        void AppChannelMessageHandler(string sender, JDictionary message)
        {
            var op = message.GetOptString("zalsabex_request");

            if (op == "com.roonlabs.registry:1/info")
            {
                Announce();
            }
        }

        string IZoneDisplay.Type => "roonapi";

        string IZoneDisplay.UniqueId => UniqueId;
        SooId? IZoneDisplay.ActiveZoneId => _displayActiveZoneId;
        bool IZoneDisplay.SupportsEnableDisable => true;
        string IZoneDisplay.AutoName => AutoName;
        public SooId? AssociatedEndpointId => EndpointId;

        /// <summary>
        /// The current thread is captured at entry so the result callback always runs back on the
        /// caller's thread. With a module-provided display the active zone changes only after that
        /// display reports back, using whatever status it returned. Otherwise an open request is
        /// sent over the app channel, and the zone is recorded and Success reported right away,
        /// without waiting for any reply.
        /// </summary>
        private void DoActivate(SooId zone_id, JDictionary settings, ResultCallback cb_result)
        {
            var cx = CallingThread.Current;

            if (_apiZoneDisplay != null)
            {
                _apiZoneDisplay.Activate(zone_id, settings, clientResult =>
                {
                    _displayActiveZoneId = zone_id;
                    _zoneDisplayChanged?.Invoke(this);

                    cx.Post(() => cb_result.Invoke(clientResult));
                });
            }
            else
            {
                var port = _module._state.Server.HttpPort;
                var address = Client.LocalEndPoint.Address;
                Utils.EnsureIPv4Address(ref address);
                Client.SendAppChannelMessage("zone_display:1", new JDictionary
                    {{
                        "app_id", "YOUR_TIZEN_APP_ID"
                    }, {
                        "app_message_port_name", "ZALSABEX_DISPLAY_PORT"
                    }, {
                        "request", "open"
                    }, {
                        "app_init_data", new JDictionary
                        {
                            {
                                "zalsabex_request", "roonapi/com.roonlabs.zonedisplay:1.activate"
                            }, {
                                "display_key", this.UniqueId
                            }, {
                                "activate_tvEndpointId", this.EndpointId.Encode()
                            }, {
                                "settings", settings
                            }, {
                                "endpointId", zone_id.Encode()
                            }, {
                                "zoneId", zone_id.Encode()
                            }, {
                                "coreid", _module._state.BrokerId.ToString()
                            }, {
                                "url", $"http://{address}:{port}/display/2/?endpoint_id={Uri.EscapeDataString(zone_id.Encode())}&display_key={Uri.EscapeDataString(this.UniqueId)}"
                            }
                        }
                    }}
                );

                _displayActiveZoneId = zone_id;
                _zoneDisplayChanged?.Invoke(this);

                cx.Post(() => cb_result.Invoke(Status.Success));
            }
        }

        void IZoneDisplay.Activate(SooId zone_id, JDictionary settings, ResultCallback cb_result)
        {
            // A standby endpoint with a RAAT integration is woken first. Activation then proceeds
            // whatever the wake result was, and that result is only logged.
            if (Endpoint.IsStandby && Endpoint.EndpointIntegration is RaatEndpointIntegration ep)
            {
                Base.Log.WriteWarning($"Waking up device {DescriptiveName} to activate zone {zone_id.Encode()}");
                ep.WakeUp(result =>
                {
                    Base.Log.WriteWarning($"Woke up device {DescriptiveName} to activate zone {zone_id.Encode()}, result {result}");
                    DoActivate(zone_id, settings, cb_result);
                });
            }
            else
            {
                DoActivate(zone_id, settings, cb_result);
            }
        }

        /// <summary>
        /// Without a module-provided display, deactivation only clears local state and raises
        /// Changed; no message is sent over the app channel.
        /// </summary>
        void IZoneDisplay.Deactivate(ResultCallback cb_result)
        {
            var cx = CallingThread.Current;

            if (_apiZoneDisplay != null)
            {
                _apiZoneDisplay.Deactivate(clientResult => 
                {
                    _displayActiveZoneId = null;
                    _zoneDisplayChanged?.Invoke(this);

                    cx.Post(() => cb_result.Invoke(clientResult));
                });
            }
            else
            {
                _displayActiveZoneId = null;
                _zoneDisplayChanged?.Invoke(this);

                cx.Post(() => cb_result.Invoke(Status.Success));
            }
        }

        /// <summary>
        /// Without a module-provided display, Success is reported and the settings are not passed
        /// anywhere.
        /// </summary>
        void IZoneDisplay.UpdateSettings(JDictionary settings, ResultCallback cb_result)
        {
            var cx = CallingThread.Current;

            if (_apiZoneDisplay != null)
            {
                _apiZoneDisplay.UpdateSettings(settings, clientResult => cx.Post(() => cb_result.Invoke(clientResult)));
            }
            else
            {
                cx.Post(() => cb_result.Invoke(Status.Success));
            }
        }

        /// <summary>
        /// Backing delegate for the explicitly implemented IZoneDisplay.Changed event, so the class
        /// can raise it internally.
        /// </summary>
        private Action<IZoneDisplay> _zoneDisplayChanged;
        event Action<IZoneDisplay> IZoneDisplay.Changed
        {
            add
            {
                _zoneDisplayChanged += value;
            }
            remove
            {
                _zoneDisplayChanged -= value;
            }
        }

        /// <summary>
        /// Enabling while already registered first runs the disable path so the module never holds
        /// two registrations for this display. Changed is raised right after registering and again
        /// whenever the module's callback delivers a display. A null display from that callback
        /// also clears the active zone. Disabling unregisters, drops the delegated display and
        /// raises Changed, but leaves _displayActiveZoneId untouched.
        /// </summary>
        private void DisplayRegistration(bool enable)
        {
            if (enable)
            {
                if (_displayRegistered)
                {
                    Log.WriteTrace($"[DisplayRaatAudioDevice] Display already registered");

                    this.DisplayRegistration(false); // make sure we are not registered twice
                }

                    _module.RegisterZoneDisplay(this, serviceDisplay =>
                    {
                        _apiZoneDisplay = serviceDisplay;

                        if (_apiZoneDisplay == null)
                        {
                            _displayActiveZoneId = null;
                        }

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
