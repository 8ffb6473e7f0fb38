/*
 * Represents one discovered legacy AirPlay receiver as a shared object that runs on the transport
 * thread. It holds the latest discovery data, the settings saved for its endpoint (enabled flag,
 * password, pairing type and id, key pair, volume and compat-mode flags) and the live client.
 * Enable saves these settings, starts connects on any followers and then connects this device;
 * Connect picks a V1 or V2 client by compat mode, wires up disconnect and pairing events, and
 * reports through a callback. A group leader keeps a set of followers whose connect and disconnect
 * events re-run product autodetection and are raised again on the leader. Mutations call
 * WriteBarrier first and fire Changed afterward.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using Base;
using Chaos.NaCl;
using Zalsabex.Audio;
using Zalsabex.Audio.AirPlay.Legacy;
using Zalsabex.Audio.Mdns;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Zalsabex.Kv;
using Eldelin;
using Zalsabex.Broker.Audio;

namespace Zalsabex.Broker.Transport.LegacyAirPlay
{
    public class AirPlayDevice : Zalsabex.Concurrency.SharedObject<AirPlayDevice, TransportThread>, Api.AirPlayAudioDevice, IDisposable, IAudioDevice
    {
        /// <summary>
        /// Set once by Dispose; Connect and the posted body of SetDisableVolume check it and bail
        /// out.
        /// </summary>
        bool _isdisposed;

        /// <summary>
        /// Latest discovery record, replaced by UpdateData only when the new record differs and its
        /// protocol version is not lower.
        /// </summary>
        AirPlayDeviceData _data;

        // owned by us
        MdnsDiscovery _discovery;
        DACPManager _dacp_manager;
        AirPlay _airplay;
        String _displayname;
        Endpoint _endpoint;
        /// <summary>
        /// Current client, replaced on every Connect; client callbacks compare against it so
        /// results from a replaced client are dropped.
        /// </summary>
        IAirPlayClient _client;
        AudioDeviceCommonConfig _commonconfig;
        bool _isenabled;
        /// <summary>
        /// True from a successful connect until a disconnect or failure, so a repeated success does
        /// not raise Connected twice.
        /// </summary>
        bool _isconnected;
        DateTime _lastseen;
        DACPServer _dacpserver;
        /// <summary>
        /// Persistent flags keyed by the encoded endpoint id; _SettingsChanged stores true and
        /// deletes the key for false, so an absent key reads as off.
        /// </summary>
        EldelinSettings _setting_output_disablevolume;
        bool _isdisablevolume;
        EldelinSettings _setting_output_compatmode;
        bool _iscompatmode;
        /// <summary>
        /// Autodetected product, null when nothing matched; recomputed when the model changes or
        /// followers come and go.
        /// </summary>
        Api.Product _product;
        /// <summary>
        /// Devices grouped under this leader; their models join the autodetect model, and their
        /// connection events are raised again on this device.
        /// </summary>
        CheapSet<AirPlayDevice> _followers;

        public AirPlayDevice(AirPlay airplay, MdnsDiscovery discovery, DACPManager dacp_manager, AirPlayDeviceData data)
        {
            _airplay = airplay;
            _discovery = discovery;
            _dacp_manager = dacp_manager;
            _data = data;
            _lastseen = RealTime.UtcNow;
            // The DACP server is started before any client exists because Connect copies its
            // DACPId and ActiveRemote into each new client.
            _dacpserver = new DACPServer(_dacp_manager);
            _dacpserver.Start();
            // EndpointId is derived from _data, so _data must be assigned before this line.
            _isenabled = _airplay._module.Config.LoadAirPlayIsEnabled(EndpointId);
            _commonconfig = new AudioDeviceCommonConfig(airplay._module, this);
            _UpdatePushNeighborhood();

            _setting_output_disablevolume = new EldelinSettings("airplay_" + Sooid.Encode(EndpointId) + "_isdisablevolume");
            _isdisablevolume = _setting_output_disablevolume.Bool;

            _setting_output_compatmode = new EldelinSettings("airplay_" + Sooid.Encode(EndpointId) + "_iscompatmode");
            _iscompatmode = _setting_output_compatmode.Bool;


            // AutodetectData reads the follower set, so autodetection here sees only this device's
            // own model.
            _airplay._module.DeviceDb.Autodetect(AutodetectData, out _product);
            _displayname = TransportUtil.MakeDisplayName(_data.DisplayName, _product?.FriendlyName, _data.Model);

            if (_product != null && _product.Vendor.Name == "Linn")
            {
                // tell songcast direct that this could probably be an openhome device
                _airplay._module._songcast_direct.NotifyLikelyOpenhomeIP(data.Address);
            }

        }

        /// <summary>
        /// Copies the leader's saved password onto the follower so both connect with the same
        /// credentials. Handlers are attached only on first add, and ev_follower_connected runs at
        /// once so the product is recomputed for the new set of models.
        /// </summary>
        internal void AddFollower(AirPlayDevice follower)
        {
            if (follower == this)
                return;

            // share password
            String password;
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
        /// Clears the follower's saved password, and unsubscribes only when the follower was
        /// actually in the set.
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
            if (!_followers.HasAtLeastOne)
                return;
            // Iterates a copy because RemoveFollower removes entries from the set being walked.
            foreach (var follower in _followers.ToList())
            {
                RemoveFollower(follower);
            }
        }
        /// <summary>
        /// A device is shown when it is not grouped or when it leads its group.
        /// </summary>
        internal bool ShouldBeVisible { get { return DeviceData.GroupId == null || DeviceData.IsGroupLeader; } }

        public Api.Product Product { get { return Read(self => self._product); } }
        public String ProductState { get { return Read(self => self._product != null ? "exact_match" : "none"); } }
        public Api.Product BridgedProduct { get { return null; } }
        public String BridgedProductState { get { return "none"; } }
        public Boolean OverrideProduct { get { return false; } }
        public Product OverrideProductValue { get { return null; } }
        public Product OverrideBridgeProductValue { get { return null; } }
        public String BridgedDeviceName { get { return null; } }

        public DeviceAutodetectData AutodetectData
        {
            get
            {
                // The model joins the follower models with '|', e.g. leader "A" with followers "B"
                // and "C" gives "A|B|C", in follower enumeration order.
                return new DeviceAutodetectData
                {
                    Type = DeviceAutodetectType.AirPlay,
                    Vendor = null,
                    Model = _followers.Count == 0 ? (DeviceData.Model) : (DeviceData.Model + "|" + string.Join('|', _followers.Select(x => x.DeviceData.Model))),
                    DescriptiveName = DeviceData.DisplayName
                };
            }
        }

        /// <summary>
        /// Persists both flags, then makes the client's protocol match compat mode: a V2 client
        /// with compat on, or a V1 client with compat off, is disconnected so the next Connect
        /// builds the other kind.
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


        // helper for migration code in AirPlay.cs
        internal bool DisableVolumeInternal { get { return _isdisablevolume; } }
        public bool SupportsDisableVolume { get { return true; } }
        public bool DisableVolume { get { return Read(self => self._isdisablevolume && self._isdisablevolume); } }
        /// <summary>
        /// Posted to the owning thread; it does nothing when the object is disposed or the value is
        /// unchanged, which avoids a redundant Changed event.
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

                WriteBarrier();
                _isdisablevolume = enabled;
                _SettingsChanged();
            });
        }

        /// <summary>
        /// Same key that Dispose passes to DeviceMap to drop this device from the neighborhood.
        /// </summary>
        public String PushDeviceId { get { return "airplay/" + _data.DeviceId; } }

        /// <summary>
        /// Publishes this device to DeviceMap. "is_enabled" means an endpoint is linked, not the
        /// user enabled flag; "zone_name" is null without an endpoint and "" when the endpoint has
        /// no computed name.
        /// </summary>
        void _UpdatePushNeighborhood()
        {
            var dm = DeviceMap.Instance;
            var dev = new DeviceMap.Device { Type = "airplay", Id = _data.DeviceId };

            dev.Information = new JDictionary(
                "name", _data.DisplayName,
                "model", _data.Model,
                "version", _data.Version,
                "ips", new JList{ _data.Address.ToString() },
                "is_enabled", Endpoint != null,
                "zone_name", Endpoint != null ? Endpoint.ComputedName ?? "" : null
            );

            dm.ChangeNeighborhood(null, null, null, dev, null);
        }

        public DACPServer DACPServer { get { return _dacpserver; } }

        /// <summary>
        /// Loads the password, pairing type and pairing id for this endpoint. On the first connect
        /// it creates an Ed25519 key pair and saves it, so later connects present the same
        /// identity.
        /// </summary>
        public void Connect(ResultCallback cb_result)
        {
            if (_isdisposed)
            {
                cb_result(Status.UnexpectedError);
                return;
            }

            // This method will try to connect to the AirPlay device

            _isconnected = false;

            String password;
            _airplay._module.Config.TryLoadAirPlayPassword(EndpointId, out password);
            String pairing_type;
            _airplay._module.Config.TryLoadAirPlayPairingType(EndpointId, out pairing_type);
            String homekit_pairingid;
            _airplay._module.Config.TryLoadAirPlayPairingId(EndpointId, out homekit_pairingid);

            byte[] pubkey, privkey;
            if (!_airplay._module.Config.TryLoadAirPlayKey(EndpointId, out pubkey, out privkey))
            {
                // A 32-byte random seed is what Ed25519.KeyPairFromSeed expects.
                byte[] seed = new byte[32];
                RandomNumberGenerator
                    .Create()
                    .GetBytes(seed);
                Ed25519.KeyPairFromSeed(out pubkey, out privkey, seed);
                _airplay._module.Config.SaveAirPlayKey(EndpointId, pubkey, privkey);
            }

            // The V1 client takes no pairing type or id; only V2 receives the saved pairing state.
            if (_iscompatmode)
            {
                _client = new AirPlayClientV1(_discovery, _data, password, pubkey, privkey)
                {
                    DACPId = _dacpserver.DACPId,
                    ActiveRemote = _dacpserver.ActiveRemote,
                };
            }
            else
            {
                _client = new AirPlayClientV2(_discovery, _data, password, pubkey, privkey, pairing_type, homekit_pairingid)
                {
                    DACPId = _dacpserver.DACPId,
                    ActiveRemote = _dacpserver.ActiveRemote,
                };
            }

            // Local copy for the callback: if _client has since been replaced or cleared, the
            // result belongs to an older attempt.
            IAirPlayClient client = _client;

            // Handlers are attached before Connect so pairing that completes during the connect is
            // saved.
            client.Disconnected += ev_disconnected;
            client.Paired += ev_paired;

            client.Connect(result =>
            {
                if (_client != client)
                {
                    // this was a stale connect attempt
                    cb_result(Status.Canceled);
                    return;
                }

                if (result.IsSuccess)
                {
                    // A success that arrives while already marked connected is ignored.
                    if (_isconnected)
                        return;

                    _isconnected = true;

                    // Posted so Connected listeners run on this device's thread.
                    Post(() =>
                    {
                        OnConnected();
                    });

                    Debug.WriteInfo("[airplay] AirPlay device connected: {0}", this);

                    cb_result(Status.Success);
                }
                else
                {
                    // On Unauthorized the caller is told first. Then, on the device thread, an
                    // alert naming the endpoint (or the display name) is raised and the device is
                    // disabled, which clears its saved password and unlinks its endpoint.
                    if (result.Status == Status.Unauthorized)
                    {
                        cb_result(Status.Unauthorized);
                        Post(clientcx =>
                        {
                            _airplay._module._state.Alert(BuildUnauthorizedAlert(_data.Address.ToString(), _endpoint?.Name ?? DescriptiveName, _endpoint?.Zone?.ZoneId));
                            _Disable();
                        });
                        return;
                    }

                    Debug.WriteInfo("[airplay] AirPlay device connection failed to: {0}", this);

                    // Every other failure disposes the client, raises Disconnected and reports
                    // NetworkError, whatever the underlying status was.
                    _isconnected = false;

                    if (_client != null)
                    {
                        _client.Dispose();
                        _client = null;
                    }

                    Post(() =>
                    {
                        OnDisconnected();
                    });

                    cb_result(Status.NetworkError);
                }
            });
        }

        /// <summary>
        /// Only asks the client to disconnect; state is cleaned up later in ev_disconnected.
        /// </summary>
        internal void Disconnect()
        {
            if (_client != null)
                _client.Disconnect();
        }

        protected override AirPlayDevice Copy()
        {
            // MemberwiseClone makes a shallow copy for SharedObject snapshots, so reference-type
            // fields are shared between the copy and the original.
            return (AirPlayDevice)MemberwiseClone();
        }

        /// <summary>
        /// Follower models are part of AutodetectData, so product and display name are recomputed
        /// before the follower's event is raised again to this device's listeners.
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
        /// Posted to the device thread. Events from a replaced client, or events arriving while not
        /// connected, are ignored; otherwise the client is disposed and cleared.
        /// </summary>
        void ev_disconnected(IAirPlayClient client)
        {
            Post(() =>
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
        /// Saves the pairing type; for "homekit" it also saves the V2 client's pairing id, which
        /// the next Connect passes back to AirPlayClientV2.
        /// </summary>
        void ev_paired(String type)
        {
            _airplay._module.Config.SaveAirPlayPairingType(EndpointId, type);
            if (type == "homekit")
            {
                var client = _client as AirPlayClientV2;
                if (client != null)
                {
                    _airplay._module.Config.SaveAirPlayPairingId(EndpointId, client.HomeKitPairingId);
                }
            }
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
        // events
        internal event Action<AirPlayDevice> Enabled;
        internal event Action<AirPlayDevice> Disabled;
        internal event Action<AirPlayDevice> Connected;
        internal event Action<AirPlayDevice> Disconnected;

        /// <summary>
        /// Returns true only when the stored data was replaced. Equivalent data, or data with a
        /// lower ProtocolVersion, is kept out, and only the SeenAsAirPlay1 flag is merged.
        /// Autodetection re-runs only when the model string changed.
        /// </summary>
        internal bool UpdateData(AirPlayDeviceData data)
        {
            _lastseen = RealTime.UtcNow;

            if (!_data.IsEquivalentTo(data))
            {
                if (data.ProtocolVersion >= _data.ProtocolVersion)
                {
                    WriteBarrier();
                    bool recompute_autodetect = _data.Model != data.Model;
                    _data = data;

                    if (recompute_autodetect)
                    {
                        _airplay._module.DeviceDb.Autodetect(AutodetectData, out _product);
                    }

                    OnChanged();
                    return true;
                }
            }

            // preserve seen as air play 1 in the data
            _data.SeenAsAirPlay1 |= data.SeenAsAirPlay1;

            return false;
        }

        public override string ToString()
        {
            return string.Format("AirPlayDevice[DeviceId={0}, Name={1}, Model={3}, IPEndPoint={2}]",
                _data.DeviceId,
                _data.Name,
                _data.EndPoint,
                _data.Model
                );
        }

        public EndpointType EndpointType { get { return EndpointType.AirPlay; } }
        public String Name { get { return Read(self => self.DescriptiveName); } }
        public String AirPlayDeviceId { get { return Read(self => self._data.DeviceId); } }
        public String IPAddress { get { return Read(self => self._data.Address.ToString()); } }
        public String Model { get { return Read(self => self._data.Model); } }
        public String Version { get { return Read(self => self._data.Version); } }
        public String AirPlayVersion { get { return Read(self => self._data.AirPlayVersion.ToString()); } }
        public Boolean RequiresPassword { get { return Read(self => self._data.RequiresPassword); } }
        public Boolean RequiresVerification { get { return Read(self => self._data.RequiresOneTimePairing); } }
        public Boolean IsEnabled { get { return Read(self => self._isenabled); } }

        /// <summary>
        /// Explicit interface implementation that reads the endpoint through the shared-object Read
        /// snapshot.
        /// </summary>
        Api.Endpoint AirPlayAudioDevice.Endpoint { get { return Read(self => self._endpoint); } }

        internal String InternalModel { get { return _data.Model; } }
        public AudioDeviceCommonConfig CommonConfig { get { return _commonconfig; } }
        Api.AudioDeviceCommonConfig Api.AirPlayAudioDevice.CommonConfig { get { return _commonconfig; } }

        /// <summary>
        /// Handlers go into the static ChangedEvent registry through the base class; OnChanged
        /// fires them with this device.
        /// </summary>
        public event Action<AirPlayAudioDevice> Changed
        {
            add { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }

        public void BeginSetup(ResultCallback<AudioDeviceSetup> cb_result)
        {
            BeginSetup(BeginSetupParameters.Default, cb_result);
        }

        /// <summary>
        /// Stages edits in nullable fields, where null means untouched; CommitImp copies only the
        /// values that were set onto the device.
        /// </summary>
        public class Setup : AudioDeviceSetupBase<Setup, AirPlayDevice>
        {
            bool _orig_disablevolume;
            bool? _new_disablevolume;
            bool _orig_compatmode;
            bool? _new_compatmode;

            public Setup(AirPlayDevice device)
                : base(device._airplay._module, device)
            {
                _orig_disablevolume = _device._isdisablevolume;
                _orig_compatmode = _device._iscompatmode;
            }

            public override bool AlwaysExclusiveMode
            {
                get
                {
                    // all airplay outputs are always 16bit, 44.1k
                    return true;
                }
            }

            protected override bool HasUnsavedChanges
            {
                get
                {
                    // Compares the staged value with the original, so setting a value back to its
                    // original counts as no change; e.g. original false, staged true, then staged
                    // false gives false.
                    return (_new_disablevolume ?? _orig_disablevolume) != _orig_disablevolume
                        || (_new_compatmode ?? _orig_compatmode) != _orig_compatmode;
                }
            }

            protected override bool SupportsVolumeControl { get { return true; } }

            protected override DataList<Api.AudioDeviceVolumeControl> SupportedVolumeControls
            {
                get
                {
                    return (new List<Api.AudioDeviceVolumeControl>()
                    {
                            new AudioDeviceVolumeControl("device"),
                            new AudioDeviceVolumeControl("fixed"),
                    }).ToDataList();
                }
            }

            protected override Api.AudioDeviceVolumeControl VolumeControl
            {
                get
                {
                    // "fixed" when disable-volume is on, otherwise "device".
                    return Read(self => (self._new_disablevolume ?? self._orig_disablevolume) ? new AudioDeviceVolumeControl("fixed") : new AudioDeviceVolumeControl("device"));
                }
            }

            protected override void SetVolumeControl(Api.AudioDeviceVolumeControl value)
            {
                Dirty();
                // Any type other than "fixed" maps to device-controlled volume.
                _new_disablevolume = value.Type == "fixed";
            }

            public override bool AirPlay_SupportsCompatMode { get { return true; } }

            public override bool AirPlay_IsCompatMode
            {
                get
                {
                    return Read(self => self._new_compatmode ?? self._orig_compatmode);
                }
            }

            public override void AirPlay_SetIsCompatMode(bool value, ResultCallback cb_result)
            {
                // Staged on the setup's thread; it reports success at once because nothing is
                // applied until commit.
                Post(() =>
                {
                    Dirty();
                    _new_compatmode = value;
                    cb_result(Status.Success);
                });
            }

            /// <summary>
            /// Stages both flags as false; the device changes only when the setup is committed.
            /// </summary>
            protected override void RestoreDefaultsImp(ResultCallback cb_result)
            {
                _new_disablevolume = false;
                _new_compatmode = false;
                cb_result(Status.Success);
            }

            protected override void CommitImp(ResultCallback cb_result)
            {
                // Writes the staged values onto the device, then _SettingsChanged persists them
                // and may disconnect a client of the wrong protocol.
                _device.WriteBarrier();
                if (_new_disablevolume.HasValue)
                    _device._isdisablevolume = _new_disablevolume.Value;
                if (_new_compatmode.HasValue)
                    _device._iscompatmode = _new_compatmode.Value;

                _device._SettingsChanged();
                cb_result(Status.Success);
            }
        }

        /// <summary>
        /// The setup is built on the device thread and handed back on the caller's context.
        /// </summary>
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
        /// When already enabled, returns the current endpoint, which may be null. Otherwise it
        /// saves the flag and password, copies the password to each follower and starts its
        /// connect, then connects this device. Enabled and Changed fire right away, without waiting
        /// for the connect result.
        /// </summary>
        public void Enable(String password, ResultCallback<Api.Endpoint> cb_result)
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

                foreach (var dev in _followers)
                {
                    _airplay._module.Config.SaveAirPlayPassword(dev.EndpointId, password);
                    Log.WriteWarning("enabling, follower connect, follower: {0}", dev);
                    // The follower connect results are discarded.
                    dev.Connect(delegate (Result a) { });
                }
                Connect(result =>
                {
                    if (result.IsSuccess)
                        clientcx.Post(() => cb_result(_endpoint));
                    else
                        clientcx.Post(() => cb_result(new Result<Api.Endpoint>(result)));
                });

                if (Enabled != null)
                    Enabled(this);

                OnChanged();
            });
        }

        public MQACapabilities? MQACapabilities { get { return Transport.MQACapabilities.None; } }

        /// <summary>
        /// Does nothing when already disabled. It clears the saved password, unlinks the endpoint,
        /// and swallows errors from client teardown. Disconnected is raised only when a client
        /// existed.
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
                catch
                {
                }
                _client = null;
                OnDisconnected();
            }

            if (Disabled != null)
                Disabled(this);

            OnChanged();
        }

        /// <summary>
        /// Always reports success after _Disable runs.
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
        /// Sends a POST to the receiver's pair-pin-start path without awaiting it, and reports true
        /// immediately.
        /// </summary>
        public void StartPin(ResultCallback<bool> cb_result)
        {
            var url = "http://" + _data.EndPoint.ToString() + "/pair-pin-start";
            Log.WriteDebug("start pin, url: {0}", url);
            EasyHttp.PostAsync(BuildPinStartParams(url));
            cb_result(new Result<bool>(true));
        }

        /// <summary>
        /// The alert text gets the ip_address and zone_name parameters; zoneid may be null.
        /// </summary>
        public static Alert BuildUnauthorizedAlert(String ipaddress, String zonename, Sooid? zoneid)
        {
            var alert = new Alert(AlertType.Error, "AirPlay", "airplay_unauthorized", zoneid: zoneid);
            alert.TextParameters["ip_address"] = ipaddress;
            alert.TextParameters["zone_name"] = zonename;
            return alert;


        }

        public static EasyHttp.Params BuildPinStartParams(String url)
        {
            return new EasyHttp.Params
            {
                Url = url,
                UserAgent = "iTunes/12.6 (Macintosh; OS X 10.12.4)",
            };
        }

        internal bool IsConnected { get { return _isconnected; } }
        internal DateTime LastSeen { get { return _lastseen; } }

        /// <summary>
        /// Computed from DeviceId on every read; it is the key for all per-endpoint config and
        /// settings used here.
        /// </summary>
        public Sooid EndpointId
        {
            get
            {
                var guid = StringHash.StringToGuid(_data.DeviceId);
                return new Sooid(23, guid);
            }
        }

        /// <summary>
        /// A single stereo 16-bit 44.1 kHz format, which matches AlwaysExclusiveMode in Setup.
        /// </summary>
        public IList<Zalsabex.Audio.StreamFormat> SupportedFormats
        {
            get
            {
                StreamFormat format = new StreamFormat(2, 16, 44100, StreamChannelLayout.Unknown, false);
                return new[] { format };
            }
        }

        internal AirPlayDeviceData DeviceData { get { return _data; } }
        public Endpoint Endpoint { get { return _endpoint; } }
        internal IAirPlayClient Client { get { return _client; } }
        public String DescriptiveName { get { return _displayname; } }
        public Boolean IsUserEnabled { get { return _isenabled; } }

        /// <summary>
        /// Counts followers plus this device unless it is a public group leader; e.g. 2 followers
        /// give 3, or 2 for a public leader. This matches what Devices yields.
        /// </summary>
        internal int GroupCount
        {
            get
            {
                return _followers.Count + (DeviceData.IsPublicGroupLeader ? 0 : 1);
            }
        }
        internal IEnumerable<AirPlayDevice> Devices
        {
            get
            {
                if (!DeviceData.IsPublicGroupLeader)
                    yield return this;

                foreach (var device in _followers)
                {
                    yield return device;
                }
            }
        }

        /// <summary>
        /// The published neighborhood info depends on the endpoint, so it is sent again after
        /// linking.
        /// </summary>
        internal void SetEndpoint(Endpoint endpoint)
        {
            WriteBarrier();
            _endpoint = endpoint;
            OnChanged();
            _UpdatePushNeighborhood();
        }

        /// <summary>
        /// Runs once. It raises Disconnected even when not connected, swallows errors from
        /// disposing the DACP server, disconnects and disposes the client, and removes the device
        /// from the neighborhood under its push id.
        /// </summary>
        public void Dispose()
        {
            if (_isdisposed)
                return;
            _isdisposed = true;

            _isenabled = false;

            var client = _client;
            OnDisconnected();
            try
            {
                _dacpserver.Dispose();
            }
            catch
            {
            }
            if (client != null)
            {
                client.Disconnect();
                client.Dispose();
            }

            DeviceMap.Instance.ChangeNeighborhood(null, null, null, null, "airplay/" + _data.DeviceId);
        }

        /// <summary>
        /// A single static registry shared by all instances; handlers are told apart by the
        /// instance passed to FireEvent.
        /// </summary>
        static Event<Action<AirPlayAudioDevice>> ChangedEvent = new Event<Action<AirPlayAudioDevice>>();
        protected void OnChanged()
        {
            FireEvent(ChangedEvent, h => h(this));
        }
    }

}
