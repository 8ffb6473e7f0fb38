/*
 * Tracks one discovered remote audio server. The constructor publishes it in the device map, and
 * Dispose withdraws it. Init opens a JSON client to the server's address. ev_statechanged then
 * drives everything: after a connect it rebuilds the device set from an enumerate_devices
 * subscription, after a failure it retries with a growing delay, and after a drop it reconnects
 * with a fresh retry budget. Each device is kept in both a private dictionary and a shared list
 * that must stay in step, and every addition or removal re-derives the secondary-driver flags. The
 * public request methods each send one JSON request and turn its "status" into a Status for the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Base;
using Eldelin.Concurrency;
using Eldelin.Broker.Api;
using Eldelin.JSONExtensions;
using Zalsabex.JSONExtensions;

namespace Eldelin.Broker.Transport
{
    public class RaatServer : SharedObject<RaatServer, TransportThread>, Broker.Api.RaatServer, IDisposable
    {
        /// <summary>
        /// Initial retry wait in milliseconds; each retry multiplies it by 1.5 with truncation, so
        /// the waits run 500, 750, 1125, 1687.
        /// </summary>
        const int FirstConnectDelay = 500;
        /// <summary>
        /// _connectiter starts at 1 and is pre-incremented on each failure, so the fifth failed
        /// attempt brings it to 6 and gives up: five attempts in all, four retries.
        /// </summary>
        const int MaxConnectIter = 6;

        readonly Module _module;
        RaatServerDiscoveryData _data;
        bool _isdisposed;
        RnetJsonClient _client;
        int _connectdelay;
        int _connectiter;

        /// <summary>
        /// Keyed by the server's device_id; holds the same objects as _client_raatserverdevices,
        /// which is what Devices exposes.
        /// </summary>
        Dictionary<string, RaatServerAudioDevice> _devices = new Dictionary<string, RaatServerAudioDevice>();
        readonly SharedList<Api.RaatServerAudioDevice, TransportThread> _client_raatserverdevices = new SharedList<Api.RaatServerAudioDevice, TransportThread>();

        /// <summary>
        /// Does not connect; Init must be called afterwards to start the first connection.
        /// </summary>
        public RaatServer(Module module, RaatServerDiscoveryData data)
        {
            _data = data;
            _module = module;

            Log.WriteInfo("[raatserver] GOT SERVER {0}::{1} @ {2}:{3} {4} PROTOVER={5} RAATVER={6} {7}", data.MachineId, data.UniqueId, data.Address, data.Port, data.MachineName, data.ProtocolVersion, data.RaatVersion, data.IsDev ? "(DEV)" : "");

            var d = new DeviceMap.Device { Type = "raatserver", Id = UniqueId };
            d.Information = new JDictionary(
                "machine_name", _data.MachineName,
                "os_version", _data.OSVersion,
                "vendor", _data.Vendor,
                "model", _data.Model,
                "machine_id", _data.MachineId,
                "raat_version", _data.RaatVersion,
                "ips", new JList { _data.Address.ToString() });

            // Adds this server to the neighborhood; Dispose removes it again under the key
            // "raatserver/" + UniqueId.
            DeviceMap.Instance.ChangeNeighborhood(null, null, null, d, null);
        }

        internal IEnumerable<RaatServerAudioDevice> InternalDevices { get { return _devices.Values; } }

        public string MachineName { get { return _data.MachineName; } }
        public bool IsDev { get { return _data.IsDev; } }
        public string UniqueId { get { return _data.UniqueId; } }
        public int ProtocolVersion { get { return _data.ProtocolVersion; } }
        public string RaatVersion { get { return _data.RaatVersion; } }
        public RaatServerDiscoveryData DiscoveryData { get { return _data; } }

        public event Action<RaatServer> Connected;
        public event Action<RaatServer> Disconnected;
        public event Action<RaatServer> ConnectionFailed;
        /// <summary>
        /// Handlers are stored through the base class under the static ChangedEvent key rather than
        /// in a field of this instance.
        /// </summary>
        public event Action<Api.RaatServer> Changed { add { AddHandler(ChangedEvent, value); } remove { RemoveHandler(ChangedEvent, value); } }

        static Event<Action<Api.RaatServer>> ChangedEvent = new Event<Action<Api.RaatServer>>();

        void ev_statechanged(RnetJsonClient client, RnetJsonClient.State state)
        {
            // Drops callbacks from a client that _Connect has since replaced, and all callbacks
            // after Dispose.
            if (_isdisposed) return;
            if (_client != client) return;
            switch (state)
            {
                case RnetJsonClient.State.Connected:
                    {
                        Log.WriteTrace("[raatserver] [{0}] connected", _data.Summary);
                        // Tear down the existing devices
                        ClearDevices();
                        // Runs after the clear, so the device set is rebuilt entirely from what
                        // the server reports now.
                        EnumerateDevices();
                        OnConnected();
                        break;
                    }
                case RnetJsonClient.State.ConnectFailed:
                    {
                        ClearDevices();
                        if (++_connectiter == MaxConnectIter)
                        {
                            Log.WriteTrace("[raatserver] [{0}] client connection failed. Giving up", _data.Summary);
                            OnConnectionFailed();
                        }
                        else
                        {
                            Log.WriteTrace("[raatserver] [{0}] client connection failed. Retrying in {1}ms", _data.Summary, _connectdelay);
                            // The wait uses the current delay; the lambda then enlarges it for the
                            // next failure. The dispose check covers a server disposed while the
                            // timer was pending.
                            CallingThread.Current.AddOneShotTimer(_connectdelay,
                                () =>
                                {
                                    if (_isdisposed) return;
                                    _connectdelay = (int)(_connectdelay * 1.5);
                                    _Connect();
                                },
                                null);
                        }
                        break;
                    }
                case RnetJsonClient.State.Disconnected:
                    {
                        ClearDevices();
                        Log.WriteTrace("[raatserver] [{0}] lost client connection. Retrying(0)", _data.Summary);
                        OnDisconnected();
                        // Passing true resets the attempt counter and the delay, so a lost
                        // connection gets the full five attempts again.
                        _Connect(true);
                        break;
                    }
            }
        }


        public DataList<Api.RaatServerAudioDevice> Devices { get { return _client_raatserverdevices; } }

        void OnConnected()
        {
            if (Connected != null) Connected(this);
        }

        void OnDisconnected()
        {
            if (Disconnected != null) Disconnected(this);
        }

        void OnConnectionFailed()
        {
            if (ConnectionFailed != null) ConnectionFailed(this);
        }

        public void Update(RaatServerDiscoveryData data)
        {
            // Internet-discovered data never replaces data that came from another discovery path;
            // all other combinations overwrite it and fire Changed.
            if (!_data.IsInternetDiscovery && data.IsInternetDiscovery) return;
            WriteBarrier(false);
            _data = data;
            OnChanged();
        }

        protected override RaatServer Copy()
        {
            // MemberwiseClone is shallow, so the copy shares the device dictionary, the shared
            // list and the client with this instance.
            return (RaatServer)MemberwiseClone();
        }

        public RaatServerDiscoveryData Data { get { return _data; } }

        void EnumerateDevices()
        {
            JDictionary req = new JDictionary();
            req["request"] = "enumerate_devices";
            req["subscription_id"] = "0";
            // The same callback handles the initial Success reply carrying the whole list and the
            // later per-device notifications. Any other status is ignored.
            _client.SendRequest(req, (response, isf) =>
            {
                var status = response.GetString("status");
                switch (status)
                {
                    case "Success":
                        foreach (var jdev in response.GetList("devices"))
                            OnDeviceChangedOrAdded(jdev);
                        break;
                    case "DeviceAdded":
                        OnDeviceChangedOrAdded(response.GetObject("device"));
                        break;
                    case "DeviceRemoved":
                        OnDeviceRemoved(response.GetObject("device"));
                        break;
                    case "DeviceChanged":
                        OnDeviceChangedOrAdded(response.GetObject("device"));
                        break;
                }
            });
        }

        #region Broker.Api.RaatServer implementation

        string Api.RaatServer.IPAddress { get { return _data.Address.ToString(); } }

        string Api.RaatServer.MachineName { get { return _data.MachineName; } }

        string Api.RaatServer.OSVersion { get { return _data.OSVersion; } }

        string Api.RaatServer.Vendor { get { return _data.Vendor; } }

        string Api.RaatServer.Model { get { return _data.Model; } }

        Guid Api.RaatServer.MachineId { get { return _data.MachineId; } }

        int Api.RaatServer.ConfigVersion { get { return _data.ConfigVersion; } }

        string Api.RaatServer.RaatVersion { get { return _data.RaatVersion; } }

        public void Refresh(ResultCallback cb_result)
        {
            // Unlike the other requests, this one runs through Post, and its result is posted back
            // to the caller's context instead of being invoked on the response thread.
            Post(clientcx =>
            {
                JDictionary req = new JDictionary();
                req["request"] = "refresh";
                _client.SendRequest(req, (response, isf) =>
                {
                    var status = response.GetString("status");
                    clientcx.Post(()=> cb_result(new Status(status)));
                });
            });
        }

        public void RetryDevice(RaatServerAudioDevice device, ResultCallback cb_result)
        {
            JDictionary req = new JDictionary();
            req["request"] = "retry_device";
            // Devices are addressed on the server by their LocalUniqueId.
            req["device_id"] = device.LocalUniqueId;
            _client.SendRequest(req, (response, isf) =>
            {
                var status = response.GetString("status");
                cb_result(new Status(status));
            });
        }


        /// <summary>
        /// Only the subscription id is sent; no device id is included.
        /// </summary>
        public void DisableDevice(string sub_id, ResultCallback cb_result)
        {
            JDictionary req = new JDictionary();
            req["request"] = "disable_device";
            req["subscription_id"] = sub_id;
            _client.SendRequest(req, (response, isf) =>
            {
                var status = response.GetString("status");
                cb_result(new Status(status));
            });
        }

        public void EnableDevice(RaatServerAudioDevice device, string sub_id, ResultCallback cb_result)
        {
            JDictionary req = new JDictionary();
            req["request"] = "enable_device";
            req["device_id"] = device.LocalUniqueId;
            req["subscription_id"] = sub_id;
            _client.SendRequest(req, (response, isf) =>
            {
                var status = response.GetString("status");
                cb_result(new Status(status));
            });
        }

        public void SetDeviceConfig(RaatServerAudioDevice device, string config, ResultCallback cb_result)
        {
            JDictionary req = new JDictionary();
            req["request"] = "set_device_config";
            req["device_id"] = device.LocalUniqueId;
            // The config string is parsed into JSON before sending; a null config is sent as an
            // explicit null value.
            if (config != null)
                req["config"] = JSON.JsonDecode(config);
            else
                req["config"] = null;
            _client.SendRequest(req, (response, isf) =>
            {
                var status = response.GetString("status");
                cb_result(new Status(status));
            });
        }

        public void GetDeviceConfigInfo(RaatServerAudioDevice device, JDictionary options, ResultCallback<RaatServerAudioDeviceConfigInfo> cb_result)
        {
            JDictionary req = new JDictionary();
            req["request"] = "get_device_config";
            req["device_id"] = device.LocalUniqueId;
            // The options key is omitted entirely when no options are given.
            if (options != null)
                req["options"] = options;
            _client.SendRequest(req, (response, isf) =>
            {
                var status = response.GetString("status");
                // On Success, each of the three optional objects is re-encoded as a JSON string,
                // or left null if absent. Any other status is passed back as a plain Status.
                if (status == "Success")
                {
                    var conf = response.GetOptObject("config");
                    var conf_info = response.GetOptObject("config_info");
                    var dev_info = response.GetOptObject("device_info");
                    cb_result(new RaatServerAudioDeviceConfigInfo { DeviceInfo = dev_info == null ? (string)null : JSON.JsonEncode(dev_info), Config = conf == null ? (string)null : JSON.JsonEncode(conf), ConfigInfo = conf_info == null ? (string)null : JSON.JsonEncode(conf_info) });
                }
                else
                    cb_result(new Status(status));
            });
        }

        #endregion Broker.Api.RaatServer implementation

        /// <summary>
        /// Unknown device ids are ignored. A known device is disposed and removed from both
        /// collections before the flags are recomputed, so it no longer counts.
        /// </summary>
        void OnDeviceRemoved(object jdevice)
        {
            WriteBarrier(false);
            var uid = jdevice.GetString("device_id");
            RaatServerAudioDevice device;
            if (_devices.TryGetValue(uid, out device))
            {
                device.Dispose();
                _devices.Remove(uid);
                _client_raatserverdevices.Remove(device);
                AnalyticsHelper.NotifyLost(device);
                _ComputeIsSecondaryDriver();
            }
        }

        /// <summary>
        /// A known id only updates the existing object. A new id creates a device and registers it
        /// in both collections before the flags are recomputed, so the new device takes part in the
        /// comparison.
        /// </summary>
        void OnDeviceChangedOrAdded(object jdevice)
        {
            var uid = jdevice.GetString("device_id");
            RaatServerAudioDevice device;
            if (_devices.TryGetValue(uid, out device))
            {
                device.Update(jdevice, true);
            }
            else
            {
                device = new RaatServerAudioDevice(_module, this, jdevice);
                _devices[uid] = device;
                _client_raatserverdevices.Add(device);
                _ComputeIsSecondaryDriver();
                AnalyticsHelper.NotifyDiscovered(device);
            }
        }

        /// <summary>
        /// The dictionary is cleared only after the loop, since clearing it while enumerating
        /// Values would throw.
        /// </summary>
        void ClearDevices()
        {
            foreach (var dev in _devices.Values)
            {
                dev.Dispose();
                _client_raatserverdevices.Remove(dev);
                _ComputeIsSecondaryDriver();
                AnalyticsHelper.NotifyLost(dev);
            }
            _devices.Clear();
        }

        public void Dispose()
        {
            // The flag is set first so that late state callbacks and pending retry timers see the
            // disposed state and return.
            if (_isdisposed) return;
            _isdisposed = true;
            if (_client != null)
                _client.Dispose();
            foreach (var dev in _devices.Values)
            {
                dev.Dispose();
                _client_raatserverdevices.Remove(dev);
                _ComputeIsSecondaryDriver();
            }
            _devices.Clear();
            DeviceMap.Instance.ChangeNeighborhood(null, null, null, null, "raatserver/" + UniqueId);
        }

        /// <summary>
        /// True when a and b share at least one related product id. For example, products {7, 9}
        /// and {9} match on 9.
        /// </summary>
        static internal bool auat(RaatServerAudioDevice a, RaatServerAudioDevice b)
        {
            var b_related = b.RelatedProducts.Select(x => x.ProductId).ToSet();
            return a.RelatedProducts.Any(x => b_related.Contains(x.ProductId));
        }
        /// <summary>
        /// Flags a device as secondary when another device shares a product with it and the pair
        /// splits across asio and non-asio. If the device's products prefer asio, a non-asio device
        /// is secondary when a related asio device exists. Without that preference, an asio device
        /// is secondary when a related non-asio device exists. auat(dev, dev) is true, but the
        /// device's own type always fails the check, so it never pairs with itself.
        /// </summary>
        void _ComputeIsSecondaryDriver()
        {
            foreach (var dev in _devices.Values)
            {
                // Only an explicit prefer_asio of true under a product's "usb" object counts as a
                // preference.
                bool has_asio_pref = dev.RelatedProducts.Any(x => x.Json.GetOptObject("usb").GetOptBool("prefer_asio") == true);
                bool is_asio = dev.Type == "asio";
                bool is_secondary = false;
                if (has_asio_pref && !is_asio && _devices.Values.Any(x => auat(x, dev) && x.Type == "asio"))
                    is_secondary = true;
                else if (!has_asio_pref && is_asio && _devices.Values.Any(x => auat(x, dev) && x.Type != "asio"))
                    is_secondary = true;
                dev.SetIsSecondaryDriver(is_secondary);
            }
        }
        protected void OnChanged()
        {
            FireEvent<Action<Api.RaatServer>>(ChangedEvent, h => h(this));
        }
        /// <summary>
        /// Starts the first connection with a fresh attempt counter and delay.
        /// </summary>
        public void Init()
        {
            _Connect(true);
        }

        private void _Connect(bool init = false)
        {
            if (init)
            {
                _connectiter = 1;
                _connectdelay = FirstConnectDelay;
            }
            // The old client is disposed and replaced; the identity check in ev_statechanged then
            // filters out anything it still reports.
            if (_client != null) _client.Dispose();
            Log.WriteTrace("[raatserver] [{0}] connecting (attempt {1})", _data.Summary, _connectiter);
            _client = new RnetJsonClient(new IPEndPoint(_data.Address, _data.Port));
            _client.StateChanged += ev_statechanged;
            _client.Connect(10000);
        }
    }
}
