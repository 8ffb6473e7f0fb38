/*
 * Represents one discovered AirPlay receiver as an audio output that the broker can enable,
 * connect and configure. The constructor restores persisted state (the enabled flag and the volume
 * and compatibility settings), starts a DACP server and matches the device against the product
 * database. Enable saves the password, connects any followers and then calls Connect, which loads
 * or creates an Ed25519 client key and builds either a V1 client (compat mode) or a V2 client. The
 * connect and disconnect callbacks keep _isconnected current and raise events. A group leader
 * keeps a set of followers whose models feed autodetection and whose connection events it passes
 * on, while the nested Setup stages volume and compat mode edits and applies them on commit
 * through _SettingsChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Security.Cryptography;
using Base;
using Eldelin.Broker.Api;
using Eldelin.Broker.Models;
using Eldelin.Concurrency;
using Zalsabex.Audio;
using Zalsabex.Audio.AirPlay;
using Zalsabex.Audio.Mdns;
using Zalsabex.Http.Server;

namespace Eldelin.Broker.Transport
{
    public class AirPlayDevice : SharedObject<AirPlayDevice,TransportThread>, AirPlayAudioDevice
    {
        /// <summary>
        /// Static, so all instances share it. Handlers register through the Changed event
        /// accessors, and OnChanged fires it with the device that changed as the argument.
        /// </summary>
        private static Event<Action<AirPlayAudioDevice>> ChangedEvent = new Event<Action<AirPlayAudioDevice>>();

        /// <summary>
        /// Set once by Dispose. Connect and SetDisableVolume check it so they refuse work after
        /// disposal.
        /// </summary>
        bool _isdisposed;
        /// <summary>
        /// Latest discovery record. UpdateData replaces it only when the new record differs and its
        /// protocol version is not lower.
        /// </summary>
        AirPlayDeviceData _data;
        MdnsDiscovery _discovery;
        DACPManager _dacp_manager;
        AirPlay _airplay;
        string _displayname;
        Endpoint _endpoint;
        IAirPlayClient _client;
        AudioDeviceCommonConfig _commonconfig;
        bool _isenabled;
        bool _isconnected;
        /// <summary>
        /// Refreshed by the constructor and by every UpdateData call, and exposed through LastSeen.
        /// </summary>
        DateTime _lastseen;
        DACPServer _dacpserver;
        /// <summary>
        /// Persisted per endpoint. The key is built from the encoded EndpointId, so each device
        /// keeps its own value.
        /// </summary>
        EldelinSettings _setting_output_disablevolume;
        /// <summary>
        /// In-memory copy of the setting. _SettingsChanged saves true and deletes the stored key
        /// for false, so a missing key reads back as false.
        /// </summary>
        bool _isdisablevolume;
        EldelinSettings _setting_output_compatmode;
        /// <summary>
        /// When true, Connect builds an AirPlayClientV1; otherwise it builds an AirPlayClientV2.
        /// </summary>
        bool _iscompatmode;
        Product _product;
        /// <summary>
        /// Other devices grouped under this one. Their models are folded into AutodetectData, and
        /// their connection events are passed on through this device's events.
        /// </summary>
        CheapSet<AirPlayDevice> _followers;

        /// <summary>
        /// Connected and Disconnected can carry either this device or one of its followers, because
        /// follower events are forwarded with the follower as the argument.
        /// </summary>
        internal event Action<AirPlayDevice> Enabled;
        internal event Action<AirPlayDevice> Disabled;
        internal event Action<AirPlayDevice> Connected;
        internal event Action<AirPlayDevice> Disconnected;

        /// <summary>
        /// Order matters here. EndpointId is derived from _data, so data must be assigned before
        /// the enabled flag and the setting keys are loaded, and the product lookup must run before
        /// the display name is built from the product's friendly name.
        /// </summary>
        public AirPlayDevice(AirPlay airplay, MdnsDiscovery discovery, DACPManager dacp_manager, AirPlayDeviceData data)
        {
            _airplay = airplay;
            _discovery = discovery;
            _dacp_manager = dacp_manager;
            _data = data;
            _lastseen = RealTime.UtcNow;
            _dacpserver = new DACPServer(_dacp_manager);
            // Each device runs its own DACP server, whose DACPId and ActiveRemote are handed to
            // every client that Connect builds.
            _dacpserver.Start();
            _isenabled = _airplay._module.Config.LoadAirPlayIsEnabled(EndpointId);
            _commonconfig = new AudioDeviceCommonConfig(airplay._module, this);

            _UpdatePushNeighborhood();

            _setting_output_disablevolume = new EldelinSettings("airplay_" + Sooid.Encode(EndpointId) + "_isdisablevolume");
            _isdisablevolume = _setting_output_disablevolume.Bool;

            _setting_output_compatmode = new EldelinSettings("airplay_" + Sooid.Encode(EndpointId) + "_iscompatmode");
            _iscompatmode = _setting_output_compatmode.Bool;

            // Autodetect fills _product and leaves it null when nothing matches. In that case the
            // display name falls back to the discovery name and model.
            _airplay._module.DeviceDb.Autodetect(AutodetectData, out _product);
            _displayname = TransportUtil.MakeDisplayName(_data.DisplayName, _product?.FriendlyName, _data.Model);

            // For one vendor's products, the device address is passed to the direct Songcast path
            // as a likely OpenHome host.
            if (_product != null && _product.Vendor.Name == "Linn")
            {
                _airplay._module._songcast_direct.NotifyLikelyOpenhomeIP(data.Address);
            }
        }

        /// <summary>
        /// Adding the device to itself is ignored. The leader's stored password is copied to the
        /// follower before membership is checked, so a repeated add still refreshes it. A new
        /// follower is subscribed to and handled as just connected, which recomputes the product
        /// match with the enlarged model list.
        /// </summary>
        internal void AddFollower(AirPlayDevice follower)
        {
            if (follower == this)
                return;

            // NOTE: the airplay side of the broker can only really support one password
            //       for all airplay devices so just copy the password for each follower
            //       when there is a group.

            string password;
            _airplay._module.Config.TryLoadAirPlayPassword(EndpointId, out password);
            _airplay._module.Config.SaveAirPlayPassword(follower.EndpointId, password);

            if (!_followers.Contains(follower))
            {
                _followers.Add(follower);
                follower.Connected += ev_follower_connected;
                follower.Disconnected += ev_follower_disconnected;
                ev_follower_connected(follower);
            }
        }

        /// <summary>
        /// Removing the device itself is ignored. The follower's saved password is cleared even if
        /// it was not in the set. Events are unsubscribed only when Remove actually removed it,
        /// after which ev_follower_connected recomputes the product and display name for the
        /// smaller group and raises Connected for that follower.
        /// </summary>
        void RemoveFollower(AirPlayDevice follower)
        {
            if (follower == this)
                return;

            _airplay._module.Config.SaveAirPlayPassword(follower.EndpointId, null);

            if (_followers.Remove(follower))
            {
                follower.Connected -= ev_follower_connected;
                follower.Disconnected -= ev_follower_disconnected;
                ev_follower_connected(follower);
            }
        }

        internal void ClearFollowers()
        {
            // Returns early when there are no followers. Otherwise it iterates a ToList copy,
            // because RemoveFollower changes _followers during the loop.
            if (!_followers.HasAtLeastOne)
                return;

            foreach (var follower in _followers.ToList())
                RemoveFollower(follower);
        }

        /// <summary>
        /// A device in no group, or a group leader, is shown. Other group members stay hidden
        /// behind their leader.
        /// </summary>
        internal bool ShouldBeVisible => DeviceData.GroupId == null || DeviceData.IsGroupLeader;
        public Product Product => Read(self => self._product);
        /// <summary>
        /// Reports "exact_match" when autodetection found a product, otherwise "none".
        /// </summary>
        public string ProductState => Read(self => self._product != null ? "exact_match" : "none");
        public Product BridgedProduct => null;
        public string BridgedProductState => "none";
        public bool OverrideProduct => false;
        public Product OverrideProductValue => null;
        public Product OverrideBridgeProductValue => null;

        public string BridgedDeviceName => null;

        /// <summary>
        /// Model joins the leader's model with each follower's model using '|'. For example, leader
        /// "A" with followers "B" and "C" gives "A|B|C". A new object is built on each read, so it
        /// reflects the current group.
        /// </summary>
        public DeviceAutodetectData AutodetectData => new DeviceAutodetectData()
        {
            Type = DeviceAutodetectType.AirPlay,
            Vendor = null,
            Model = _followers.Count == 0 ? DeviceData.Model : (DeviceData.Model + "|" + string.Join('|', _followers.Select(x => x.DeviceData.Model))),
            DescriptiveName = DeviceData.DisplayName
        };

        /// <summary>
        /// Persists the two flags: true is written and false deletes the key. If the current
        /// client's type no longer matches compat mode, that client is disconnected so that the
        /// next Connect builds the matching type.
        /// </summary>
        void _SettingsChanged()
        {
            if (SupportsDisableVolume)
            {
                if (_isdisablevolume)
                    _setting_output_disablevolume.Bool = true;
                else
                    _setting_output_disablevolume.Delete();
            }

            if (_iscompatmode)
                _setting_output_compatmode.Bool = true;
            else
                _setting_output_compatmode.Delete();

            if (_client != null)
            {
                if (_iscompatmode && _client is AirPlayClientV2)
                    _client.Disconnect();
                else if (!_iscompatmode && _client is AirPlayClientV1)
                    _client.Disconnect();
            }

            OnChanged();
        }

        /// <summary>
        /// Reads the field directly, without going through Read as DisableVolume does.
        /// </summary>
        internal bool DisableVolumeInternal => _isdisablevolume;
        public bool SupportsDisableVolume => true;
        public bool DisableVolume => Read(self => self._isdisablevolume && self._isdisablevolume);

        /// <summary>
        /// Runs on the object's queue through Post. It ignores disposed devices and unchanged
        /// values, so persistence and Changed happen only on an actual change.
        /// </summary>
        public void SetDisableVolume(bool enabled)
        {
            Post(() =>
            {
                if (_isdisposed)
                    return;

                if (!SupportsDisableVolume)
                    return;

                if (_isdisablevolume == enabled)
                    return;

                // WriteBarrier is called before mutating fields, as elsewhere in this class.
                WriteBarrier();
                _isdisablevolume = enabled;
                _SettingsChanged();
            });
        }

        /// <summary>
        /// Matches the id under which _UpdatePushNeighborhood registers this device and Dispose
        /// removes it.
        /// </summary>
        public string PushDeviceId => "airplay/" + _data.DeviceId;

        /// <summary>
        /// Publishes name, model, version, address and endpoint status to DeviceMap, at
        /// construction and whenever SetEndpoint runs. is_enabled reflects whether an endpoint is
        /// attached, not _isenabled, and zone_name is null when there is no endpoint.
        /// </summary>
        void _UpdatePushNeighborhood()
        {
            var neighborhood = DeviceMap.Instance;

            var device = new DeviceMap.Device { Type = "airplay", Id = _data.DeviceId };

            device.Information = new JDictionary(    // maintained mode
                "name", _data.DisplayName,
                "model", _data.Model,
                "version", _data.Version,
                "ips", new JList { _data.Address.ToString() },
                "is_enabled", Endpoint != null,
                "zone_name", Endpoint != null ? (Endpoint.ComputedName ?? "") : null);

            neighborhood.ChangeNeighborhood(update: device, removeId: null);
        }

        public DACPServer DACPServer => _dacpserver;

        /// <summary>
        /// Tears down any previous client first, swallowing its exceptions and raising Disconnected
        /// only if it had been connected. It then loads the password and pairing type, and loads or
        /// creates the client key pair before building the new client.
        /// </summary>
        public void Connect(ResultCallback cb_result)
        {
            if (_isdisposed)
            {
                cb_result(Status.UnexpectedError);
                return;
            }

            if (_client != null)
            {
                var old_client = _client;
                var was_connected = _isconnected;
                _client = null;
                try
                {
                    old_client.Disconnect();
                    old_client.Dispose();
                }
                catch {}

                if (was_connected)
                    OnDisconnected();
            }

            _isconnected = false;

            string password;
            _airplay._module.Config.TryLoadAirPlayPassword(EndpointId, out password);

            string pairing_type;
            _airplay._module.Config.TryLoadAirPlayPairingType(EndpointId, out pairing_type);

            byte[] client_key;
            byte[] client_pk;
            // On the first connect for an endpoint, a random 32-byte seed is drawn, an Ed25519 key
            // pair is derived from it and saved. Later connects reuse that same identity.
            if (!_airplay._module.Config.TryLoadAirPlayKey(EndpointId, out client_key, out client_pk))
            {
                var seed = new byte[32];
                RandomNumberGenerator.Create().GetBytes(seed);
                Chaos.NaCl.Ed25519.KeyPairFromSeed(out client_key, out client_pk, seed);
                _airplay._module.Config.SaveAirPlayKey(EndpointId, client_key, client_pk);
            }

            if (_iscompatmode)
            {
                _client = new AirPlayClientV1(_discovery, _data, password, client_key, client_pk)
                {
                    DACPId = _dacpserver.DACPId,
                    ActiveRemote = _dacpserver.ActiveRemote
                };
            }
            else
            {
                _client = new AirPlayClientV2(_discovery, _data, password, client_key, client_pk, pairing_type)
                {
                    DACPId = _dacpserver.DACPId,
                    ActiveRemote = _dacpserver.ActiveRemote
                };
            }

            // Captured locally so the callback can tell when a newer Connect or a teardown has
            // replaced _client. Results for a replaced client report Canceled.
            var client = _client;

            client.Disconnected += ev_disconnected;
            client.Paired += ev_paired;
            client.Connect(delegate(Result result)
            {
                if (_client != client)
                {
                    cb_result(Status.Canceled);
                    return;
                }

                if (result.IsSuccess)
                {
                    // A second success for a client already marked connected is dropped, and
                    // cb_result is not invoked again.
                    if (_isconnected)      // late connection callback
                        return;

                    _isconnected = true;
                    Post(() => OnConnected());
                    Debug.WriteInfo("[airplay] AirPlay device connected: {0}", this);
                    cb_result(Status.Success);
                }
                else
                {
                    // An Unauthorized result is reported to the caller, raises a warning alert
                    // tied to the endpoint's zone when there is one, and disables the device.
                    // Disabling clears the stored password and unlinks the endpoint.
                    if (result.Status == Status.Unauthorized)
                    {
                        cb_result(Status.Unauthorized);
                        _airplay._module._state.Alert(new Alert(AlertType.Warning, "AirPlay", "airplay_unauthorized", zone: _endpoint?.Zone?.ZoneId));
                        Disable(x => {});
                    }
                    else
                    {
                        // Any other failure disposes and clears the client and reports
                        // NetworkError. Disconnected is still posted even though the device never
                        // connected.
                        Debug.WriteInfo("[airplay] AirPlay device connection failed to: {0}", this);
                        _isconnected = false;
                        if (_client != null)
                        {
                            _client.Dispose();
                            _client = null;
                        }

                        Post(() => OnDisconnected());
                        cb_result(Status.NetworkError);
                    }
                }
            });
        }

        /// <summary>
        /// Only asks the client to disconnect. State cleanup happens in ev_disconnected when the
        /// client raises its event.
        /// </summary>
        internal void Disconnect()
        {
            if(_client!=null)
                _client.Disconnect();
        }

        /// <summary>
        /// Shallow clone, so copies share reference fields such as _followers, _client and _data.
        /// </summary>
        protected override AirPlayDevice Copy()
        {
            return (AirPlayDevice)MemberwiseClone();
        }

        /// <summary>
        /// The group's makeup or state changed, so the product match and display name are
        /// recomputed from the group's models. The event is then forwarded with the follower as the
        /// argument.
        /// </summary>
        void ev_follower_connected(AirPlayDevice follower)
        {
            WriteBarrier();
            _airplay._module.DeviceDb.Autodetect(AutodetectData, out _product);
            _displayname = TransportUtil.MakeDisplayName(_data.DisplayName, _product?.FriendlyName, _data.Model);
            if (Connected != null)
                Connected(follower);
            OnChanged();
        }

        void ev_follower_disconnected(AirPlayDevice follower)
        {
            WriteBarrier();
            _airplay._module.DeviceDb.Autodetect(AutodetectData, out _product);
            _displayname = TransportUtil.MakeDisplayName(_data.DisplayName, _product?.FriendlyName, _data.Model);
            if (Disconnected != null)
                Disconnected(follower);
            OnChanged();
        }

        /// <summary>
        /// Posted to the object's queue. It ignores events from a replaced client and events when
        /// the device is not marked connected, so this handler reports each connection's loss at
        /// most once.
        /// </summary>
        void ev_disconnected(IAirPlayClient client)
        {
            Post(delegate()
            {
                if (_client != client)
                    return;

                if (!_isconnected)
                    return;

                Debug.WriteInfo("[airplay] AirPlay device disconnected: {0}", this);
                WriteBarrier();
                _isconnected = false;
                if (_client != null)
                {
                    _client.Dispose();
                    _client = null;
                }

                OnDisconnected();
            });
        }

        /// <summary>
        /// The pairing type reported by the client is saved, and Connect passes it to the next
        /// AirPlayClientV2.
        /// </summary>
        void ev_paired(string type)
        {
            _airplay._module.Config.SaveAirPlayPairingType(EndpointId, type);
        }

        void OnConnected()
        {
            Debug.WriteTrace("[airplay] connected");
            if (Connected != null)
                Connected(this);
        }

        void OnDisconnected()
        {
            Debug.WriteTrace("[airplay] disconnected");
            if (Disconnected != null)
                Disconnected(this);
        }

        // Owner only

        internal bool UpdateData(AirPlayDeviceData data)
        {
            // Called by the owner on each discovery sighting. The record is replaced only when it
            // is not equivalent and its protocol version is not lower; for example, current
            // version 2 with incoming version 1 keeps the current record. The product is
            // re-detected only when the model changed, and the method returns true only when the
            // record was replaced.
            _lastseen = RealTime.UtcNow;

            if (!_data.IsEquivalentTo(data) && data.ProtocolVersion >= _data.ProtocolVersion)
            {
                WriteBarrier();
                var did_model_change = _data.Model != data.Model;
                _data = data;
                if (did_model_change)
                    _airplay._module.DeviceDb.Autodetect(AutodetectData, out _product);
                OnChanged();
                return true;
            }
            else
            {
                // Otherwise only the SeenAsAirPlay1 flag is merged in, so once it is set it stays
                // set.
                _data.SeenAsAirPlay1 = _data.SeenAsAirPlay1 || data.SeenAsAirPlay1;
                return false;
            }
        }

        public override string ToString()
        {
            return string.Format("AirPlayDevice[DeviceId={0}, Name={1}, Model={3}, IPEndPoint={2}]", _data.DeviceId, _data.Name, _data.EndPoint, _data.Model);
        }

        // AirPlayAudioDevice Members

        public EndpointType EndpointType => EndpointType.AirPlay;

        /// <summary>
        /// Returns the display name built from the discovery name, the product and the model.
        /// </summary>
        public string Name => Read(self => self.DescriptiveName);
        public string AirPlayDeviceId => Read(self => self._data.DeviceId);
        public string IPAddress => Read(self => self._data.Address.ToString());
        public string Model => Read(self => self._data.Model);
        public string Version => Read(self => self._data.Version);
        public string AirPlayVersion => Read(self => self._data.AirPlayVersion.ToString());
        public bool RequiresPassword => Read(self => self._data.RequiresPassword);
        public bool RequiresVerification => Read(self => self._data.RequiresOneTimePairing);
        public bool IsEnabled => Read(self => self._isenabled);
        Eldelin.Broker.Api.Endpoint AirPlayAudioDevice.Endpoint => Read(self => self._endpoint);

        // internal

        internal string InternalModel => _data.Model;

        public AudioDeviceCommonConfig CommonConfig => _commonconfig;
        AudioDeviceCommonConfig AirPlayAudioDevice.CommonConfig => _commonconfig;

        /// <summary>
        /// Creates the Setup on the object's queue, capturing the current flags, and hands it back
        /// on the caller's context through clientcx.
        /// </summary>
        public void BeginSetup(ResultCallback<AudioDeviceSetup> cb_result)
        {
            BeginSetup(BeginSetupParameters.Default, cb_result);
        }

        public void BeginSetup(BeginSetupParameters ps, ResultCallback<AudioDeviceSetup> cb_result)
        {
            Post(clientcx =>
            {
                var setup = new Setup(this);

                clientcx.Post(() =>
                {
                    cb_result(setup);
                });
            });
        }

        /// <summary>
        /// If the device is already enabled, this returns the current endpoint without
        /// reconnecting. Otherwise it persists the enabled flag and password, copies the password
        /// to every follower, starts their connects with results ignored, and connects this device.
        /// Enabled and Changed fire right away, before the connect result arrives.
        /// </summary>
        public void Enable(string password, ResultCallback<Endpoint> cb_result)
        {
            Post(clientcx =>
            {
                if (_isenabled)
                {
                    clientcx.Post(() => cb_result(_endpoint));
                    return;
                }

                WriteBarrier();
                _isenabled = true;
                _airplay._module.Config.SaveAirPlayIsEnabled(EndpointId, _isenabled);
                _airplay._module.Config.SaveAirPlayPassword(EndpointId, password);

                foreach (var follower in _followers)
                {
                    _airplay._module.Config.SaveAirPlayPassword(follower.EndpointId, password);
                    Log.WriteWarning("enabling, follower connect, follower: {0}", follower);
                    follower.Connect(_=>{});
                }

                Connect(delegate(Result result)
                {
                    if (result.IsSuccess)
                    {
                        clientcx.Post(() => cb_result(_endpoint));
                    }
                    else
                    {
                        clientcx.Post(() => cb_result(result));
                    }
                });

                if (Enabled != null)
                    Enabled(this);
                OnChanged();
            });
        }

        public MQACapabilities? MQACapabilities => Eldelin.Broker.Transport.MQACapabilities.None;

        /// <summary>
        /// Does nothing when the device is already disabled. Otherwise it persists the disabled
        /// state, clears the password, unlinks the endpoint and tears down the client, swallowing
        /// teardown exceptions. Disconnected is raised whenever a client existed, even if it had
        /// not connected yet.
        /// </summary>
        void _Disable()
        {
            if (!_isenabled)
                return;

            WriteBarrier();
            _isenabled = false;
            _airplay._module.Config.SaveAirPlayIsEnabled(EndpointId, _isenabled);
            _airplay._module.Config.SaveAirPlayPassword(EndpointId, null);
            _airplay._module.UnlinkEndpoints(new[] { EndpointId });

            if (_client != null)
            {
                try
                {
                    _client.Disconnect();
                    _client.Dispose();
                }
                catch {}

                _client = null;
                OnDisconnected();
            }

            if (Disabled != null)
                Disabled(this);
            OnChanged();
        }

        /// <summary>
        /// Always reports Success, including when the device was already disabled.
        /// </summary>
        public void Disable(ResultCallback cb_result)
        {
            Post(clientcx =>
            {
                _Disable();
                clientcx.Post(() => cb_result(Status.Success));
            });
        }

        /// <summary>
        /// Sends a POST to the device's pair-pin-start path with no cancellation, and the response
        /// is not observed.
        /// </summary>
        public void StartPin()
        {
            var url = "http://" + _data.EndPoint.ToString() + "/pair-pin-start";
            Log.WriteDebug("start pin, url: {0}", url);
            EasyHttp.PostAsync(new EasyHttp.Params { Url = url }, CancellationToken.None);
        }

        internal bool IsConnected => _isconnected;
        internal DateTime LastSeen => _lastseen;
        /// <summary>
        /// Derived from the device id converted to a Guid, so a given device always maps to the
        /// same endpoint id and the same persisted setting keys.
        /// </summary>
        public Sooid EndpointId => new Sooid(23, _data.DeviceId.StringToGuid());
        /// <summary>
        /// Only one format is offered: 2 channels, 16 bits, 44100 Hz.
        /// </summary>
        public IList<StreamFormat> SupportedFormats => new[] { new StreamFormat(2, 16, 44100) };
        internal AirPlayDeviceData DeviceData => _data;
        public Endpoint Endpoint => _endpoint;
        internal IAirPlayClient Client => _client;

        public string DescriptiveName => _displayname;
        public bool IsUserEnabled => _isenabled;

        /// <summary>
        /// A public group leader does not count itself. For example, a public leader with two
        /// followers gives 2, while any other leader with two followers gives 3.
        /// </summary>
        internal int GroupCount => _followers.Count + (DeviceData.IsPublicGroupLeader ? 0 : 1);

        /// <summary>
        /// Uses the same rule as GroupCount: the leader is yielded first unless it is a public
        /// group leader, followed by each follower.
        /// </summary>
        internal IEnumerable<AirPlayDevice> Devices
        {
            get
            {
                if (!DeviceData.IsPublicGroupLeader)
                    yield return this;

                foreach (var f in _followers)
                    yield return f;
            }
        }

        /// <summary>
        /// Stores the endpoint, fires Changed and republishes to DeviceMap so that is_enabled and
        /// zone_name follow the new endpoint.
        /// </summary>
        internal void SetEndpoint(Endpoint endpoint)
        {
            WriteBarrier();
            _endpoint = endpoint;
            OnChanged();

            _UpdatePushNeighborhood();
        }

        /// <summary>
        /// Repeated calls do nothing because of _isdisposed. It marks the device disabled without
        /// persisting that state, raises Disconnected, and disposes the DACP server (swallowing its
        /// errors) and the client. Finally it removes the device from DeviceMap.
        /// </summary>
        public void Dispose()
        {
            if (_isdisposed)
                return;

            _isdisposed = true;
            _isenabled = false;

            var client = _client;
            OnDisconnected();

            try { _dacpserver.Dispose(); } catch {}
            if (client != null)
            {
                client.Disconnect();
                client.Dispose();
            }

            var mapper = DeviceMap.Instance;      // maintained mode
            mapper.ChangeNeighborhood(removeId: "airplay/" + _data.DeviceId);
        }

        /// <summary>
        /// Adds and removes handlers on the static ChangedEvent through the base class registration
        /// methods.
        /// </summary>
        public event Action<AirPlayAudioDevice> Changed
        {
            add    { AddHandler(ChangedEvent, value);    }
            remove { RemoveHandler(ChangedEvent, value); }
        }

        protected void OnChanged()
        {
            FireEvent(ChangedEvent, h => h(this));
        }

        // Classes

        public class Setup : AudioDeviceSetupBase<Setup, AirPlayDevice>
        {
            /// <summary>
            /// Original values are captured at construction. The nullable fields hold pending edits
            /// and stay null until something is changed.
            /// </summary>
            bool _orig_disablevolume;
            bool? _new_disablevolume;
            bool _orig_compatmode;
            bool? _new_compatmode;

            public Setup(AirPlayDevice device) : base(device._airplay._module, device)
            {
                _orig_disablevolume = _device._isdisablevolume;
                _orig_compatmode = _device._iscompatmode;
            }

            public override bool AlwaysExclusiveMode => true;

            /// <summary>
            /// Counts as unsaved only when a pending value differs from the original, so setting a
            /// value back to its original is not an unsaved change.
            /// </summary>
            protected override bool HasUnsavedChanges => ((_new_disablevolume ?? _orig_disablevolume) != _orig_disablevolume) ||
                                                         ((_new_compatmode ?? _orig_compatmode) != _orig_compatmode);

            protected override bool SupportsVolumeControl => true;
            protected override DataList<AudioDeviceVolumeControl> SupportedVolumeControls =>
                new List<AudioDeviceVolumeControl>()
                {
                    new AudioDeviceVolumeControl("device"),
                    new AudioDeviceVolumeControl("fixed")
                }.ToDataList();

            /// <summary>
            /// Returns "fixed" when volume is disabled, otherwise "device", using the pending value
            /// when there is one.
            /// </summary>
            protected override AudioDeviceVolumeControl VolumeControl => Read(self =>
            {
                return (self._new_disablevolume ?? self._orig_disablevolume)
                    ? new AudioDeviceVolumeControl("fixed")
                    : new AudioDeviceVolumeControl("device");
            });

            protected override void SetVolumeControl(AudioDeviceVolumeControl value)
            {
                Dirty();
                // Any type other than "fixed" selects device volume.
                _new_disablevolume = value.Type == "fixed";
            }

            public override bool AirPlay_SupportsCompatMode => true;
            public override bool AirPlay_IsCompatMode => Read(self => self._new_compatmode ?? self._orig_compatmode);
            /// <summary>
            /// Runs through Post and only stages the value; nothing reaches the device until
            /// CommitImp.
            /// </summary>
            public override void AirPlay_SetIsCompatMode(bool value, ResultCallback cb_result)
            {
                Post(() =>
                {
                    Dirty();
                    _new_compatmode = value;
                    cb_result(Status.Success);
                });
            }

            /// <summary>
            /// Stages both flags as false. They still need a commit to take effect.
            /// </summary>
            protected override void RestoreDefaultsImp(ResultCallback cb_result)
            {
                _new_disablevolume = false;
                _new_compatmode = false;
                cb_result(Status.Success);
            }

            /// <summary>
            /// Copies only the edited values onto the device. _SettingsChanged then persists them
            /// and disconnects a client of the wrong type.
            /// </summary>
            protected override void CommitImp(ResultCallback cb_result)
            {
                _device.WriteBarrier();
                if (_new_disablevolume != null)
                    _device._isdisablevolume = (bool)_new_disablevolume;
                if (_new_compatmode != null)
                    _device._iscompatmode = (bool)_new_compatmode;

                _device._SettingsChanged();
                cb_result(Status.Success);
            }
        }
    }
}
