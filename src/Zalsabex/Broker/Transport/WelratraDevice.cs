/*
 * Represents one networked speaker, found over UPnP, as an audio output device in the broker. The
 * constructor takes the model, the UDN, the IP addresses and the display name from the root device
 * description. It also loads the settings stored for this endpoint, builds the UPnP client over
 * the transport, rendering and zone services, and publishes the device to the DeviceMap
 * neighborhood. The SharedObject base holds the state: getters go through Read, and mutating paths
 * call WriteBarrier before writing fields, mostly inside Post callbacks. Enable, Disable,
 * SetDisableVolume, SetEndpoint and the nested Setup's commit all end by raising Changed through
 * OnChanged.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Base;
using Zalsabex.Audio;
using Zalsabex.Audio.UPnP;
using Zalsabex.BitsManagement;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Zalsabex.Logging;
using Eldelin;
using ResultCallback=Base.ResultCallback;
using Zalsabex.Broker.Audio;

namespace Zalsabex.Broker.Transport
{
    public class WelratraDevice : SharedObject<WelratraDevice, TransportThread>, WelratraAudioDevice, AudioDevice, IDisposable, IAudioDevice, UPNPDevice
    {
        bool _isdisposed;
        Welratra _welratra;
        Endpoint _endpoint;
        bool _isenabled;
        AudioDeviceCommonConfig _commonconfig;
        bool _supports_24bit;

        EldelinSettings _setting_output_disablevolume;
        bool _isdisablevolume;

        EldelinSettings _setting_output_maxbitspersample;

        /// <summary>
        /// Null means no cap, so SupportedFormats returns every base format; the value is read from
        /// the stored setting and written back by _SettingsChanged.
        /// </summary>
        int? _maxbitspersample;

        /// <summary>
        /// Holds the distinct bit depths, sorted ascending. A count above one gates both the saving
        /// of the cap and Setup.SupportsMaxBitsPerSample.
        /// </summary>
        DataList<int> _supported_max_bitspersample = EmptyDataList<int>.Instance;

        string _deviceid;
        string _displayname;
        string _model;
        IPAddress _remoteip;
        IPAddress _localip;
        public UPNPClient Client { get; private set; }
        Logger _logger;
        Zalsabex.Broker.Api.Product _product;
        public string WelratraZoneName;
        public string ZoneCoordinator { get; set; }

        public WelratraDevice(Welratra welratra, RootDevice root, Service avtransport, Service renderingcontrol, Service zonemanager, string zonename, bool supports_24bit ) 
        {
            _welratra = welratra;

            // Substring(6) needs a model name of at least six characters; a shorter name throws
            // ArgumentOutOfRangeException and the device is never built.
            _model = root.Root.ModelName.Substring(6).ToUpperInvariant();

            // A ModelNumber of "S5" replaces the model string taken from the name with a fixed
            // label.
            if( root.Root.ModelNumber == "S5" )
            {
                _model = "PLAY:5 Gen 1";
            }

            _remoteip = root.RemoteIP;
            _deviceid = root.Root.UDN;
            _localip = root.LocalIP;
            // EndpointId hashes _deviceid, so the UDN must already be assigned above before the
            // stored enabled flag can be looked up.
            _isenabled = _welratra._module.Config.LoadWelratraIsEnabled(EndpointId);

            Client = new UPNPClient(this, avtransport, renderingcontrol, zonemanager, quirks: UPNPQuirks.Welratra, tag: "welratra" );
            // At this point _displayname is still null and _endpoint is unset, so the first
            // published entry has no name and is_enabled false. SetEndpoint publishes the entry
            // again later.
            _UpdatePushNeighborhood();
            _commonconfig = new AudioDeviceCommonConfig(welratra._module, this);
            _logger = new Logger("device/welratra", "sonosdebug", Bits.Gate("zalsabex.broker.transport.welratra_debug"));

            // Each settings key embeds the encoded EndpointId, so every device keeps its own
            // stored values.
            _setting_output_disablevolume = new EldelinSettings("welratra_" + Sooid.Encode(EndpointId) + "_isdisablevolume");
            _isdisablevolume = _setting_output_disablevolume.Bool;

            _setting_output_maxbitspersample = new EldelinSettings("welratra_" + EndpointId.Encode() + "_maxbitspersample");
            WelratraZoneName = zonename;

            _logger.WriteTrace("[welratra] device constructor, UDN: " + root.Root.UDN + " modelname: " + _model +
                               " remoteIP: " + _remoteip );
            _supports_24bit = supports_24bit;
            // With supports_24bit the base formats carry depths 16, 16, 24 and 24, giving [16,
            // 24]; without it the list is [16] and the cap cannot be edited.
            _supported_max_bitspersample = ( from x in BaseSupportedFormats 
                where x.BitsPerSample >1 
                select x.BitsPerSample ).OrderBy(x => x).Distinct().ToDataList();
            // Checking Exists keeps an absent setting as null (no cap) rather than reading a
            // default integer.
            _maxbitspersample = _setting_output_maxbitspersample.Exists
                ? _setting_output_maxbitspersample.Int
                : (int?)null;
            // Autodetect device.
            _welratra._module.DeviceDb.Autodetect( AutodetectData, out _product );

            // The display name is built from the zone name, the detected product's friendly name
            // (null if no product was found) and the model.
            _displayname = TransportUtil.MakeDisplayName( zonename, _product?.FriendlyName, _model );
        }

        /// <summary>
        /// Writes the in-memory values to the stored settings. False or null deletes the key
        /// instead of storing it, so a missing key means the default. The bit-depth cap is stored
        /// only when there is more than one depth to choose from.
        /// </summary>
        void _SettingsChanged()
        {
            if( SupportsDisableVolume )
            {
                if( _isdisablevolume )
                {
                    _setting_output_disablevolume.Bool = true;
                }
                else
                {
                    _setting_output_disablevolume.Delete();
                }
            }

            if(_supported_max_bitspersample.Count > 1)
            {
                if (_maxbitspersample.HasValue)
                {
                    _setting_output_maxbitspersample.Int = _maxbitspersample.Value;
                }
                else
                {
                    _setting_output_maxbitspersample.Delete();
                }
            }
            OnChanged();
        }

        public MQACapabilities? MQACapabilities => null;

        bool UPNPDevice.DisableVolume => _isdisablevolume;

        public bool SupportsDisableVolume => true;

        /// <summary>
        /// Goes through Read like the other public getters, instead of reading the field directly.
        /// </summary>
        public bool DisableVolume => Read(self => self._isdisablevolume && self._isdisablevolume);

        /// <summary>
        /// Runs on the owning thread through Post. It does nothing if the device is disposed or the
        /// value is unchanged, so Changed fires only on a real change.
        /// </summary>
        public void SetDisableVolume( bool enabled )
        {
            Post(() =>
                 {
                     if( _isdisposed )
                     {
                         return;
                     }

                     if( !SupportsDisableVolume )
                     {
                         return;
                     }

                     if( _isdisablevolume == enabled )
                     {
                         return;
                     }

                     // WriteBarrier comes before the field write, as in the other mutating paths
                     // of this class.
                     WriteBarrier();

                     _isdisablevolume = enabled;

                     _SettingsChanged();
                 } );
        }

        public Zalsabex.Broker.Api.Product Product => Read( self => self._product );
        /// <summary>
        /// Reports "exact_match" only when Autodetect produced a product in the constructor.
        /// </summary>
        public String ProductState => Read( self => self._product != null ? "exact_match" : "none" );
        public Zalsabex.Broker.Api.Product BridgedProduct => null;
        public String BridgedProductState => "none";

        public bool OverrideProduct => false;
        public Product OverrideProductValue => null;
        public Product OverrideBridgeProductValue => null;
        public String BridgedDeviceName => null;

        /// <summary>
        /// A new object is built on each access from the current model and display name.
        /// </summary>
        public DeviceAutodetectData AutodetectData => new DeviceAutodetectData
        {
            Type = DeviceAutodetectType.Welratra,
            Vendor = "Welratra",
            Model = InternalModel,
            DescriptiveName = DescriptiveName
        };

        /// <summary>
        /// Must match the key that Dispose builds from "welratra/" and the UDN when it removes the
        /// neighborhood entry.
        /// </summary>
        public string PushDeviceId => $"welratra/{ DeviceId }";

        /// <summary>
        /// Publishes the current snapshot of the device. zone_name is null when there is no
        /// endpoint, and an empty string when the endpoint has no computed name.
        /// </summary>
        void _UpdatePushNeighborhood()
        {
            DeviceMap.Instance.ChangeNeighborhood(
                null, null, null,
                new DeviceMap.Device
                {
                    Type = "welratra",
                    Id = DeviceId,
                    Information = new JDictionary( new object[]
                                  {
                                      "name", _displayname,
                                      "model", _model,
                                      "ips", new JList { _remoteip.ToString() },
                                      "is_enabled", Endpoint != null,
                                      "zone_name", Endpoint != null ? Endpoint.ComputedName ?? "" : null
                                  } )
                },
                null );
        }

        #region --- Cruft ---

        /// <summary>
        /// MemberwiseClone is shallow, so a copy shares the client, logger, config and settings
        /// objects with the device it came from.
        /// </summary>
        protected override WelratraDevice Copy()
        {
            return (WelratraDevice) MemberwiseClone();
        }

        #endregion

        #region WelratraDevices

        internal event Action<WelratraDevice> Enabled;
        internal event Action<WelratraDevice> Disabled;

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "WelratraDevice[DeviceId={0}, Name={1}, IPEndPoint={2}]", _deviceid, _displayname, _remoteip );
        }

        public EndpointType EndpointType => EndpointType.Welratra;

        public string Name => Read(self => self.DescriptiveName);

        public string WelratraDeviceId => Read(self => self._deviceid);

        public string IPAddress => Read(self => self._remoteip.ToString());

        public string Model => Read(self => self._model);

        public string Version => null;

        public bool IsEnabled => Read(self => self._isenabled);

        Zalsabex.Broker.Api.Endpoint WelratraAudioDevice.Endpoint => Read(self => self._endpoint);

        public string LocalIPAddress => Read(self => self._localip.ToString());

        public AudioDeviceCommonConfig CommonConfig => _commonconfig;

        Zalsabex.Broker.Api.AudioDeviceCommonConfig WelratraAudioDevice.CommonConfig => _commonconfig;

        public bool IsUserEnabled => _isenabled;

        #region Setup

        /// <summary>
        /// Edits are kept in the _new_* fields and the _edited_maxbitspersample flag. Only
        /// CommitImp copies them onto the device.
        /// </summary>
        public class Setup : AudioDeviceSetupBase<Setup, WelratraDevice>
        {
            public Setup( WelratraDevice device ) : base( device._welratra._module, device )
            {
                _orig_disablevolume = _device._isdisablevolume;
                // A device with no stored cap starts the dialog showing 24.
                _orig_maxbitspersample = _device._maxbitspersample ?? 24;
            }

            public override bool AlwaysExclusiveMode => true;

            protected override bool HasUnsavedChanges
            {
                get
                {
                    // Before any edit, MaxBitsPerSample returns _orig_maxbitspersample, so only a
                    // staged change can make this true.
                    return (_new_disablevolume ?? _orig_disablevolume) != _orig_disablevolume ||
                           MaxBitsPerSample != _orig_maxbitspersample;
                }
            }

            protected override bool SupportsVolumeControl => true;

            bool _orig_disablevolume;
            bool? _new_disablevolume;

            int? _orig_maxbitspersample;

            bool _edited_maxbitspersample;
            int? _new_maxbitspersample;

            protected override DataList<Zalsabex.Broker.Api.AudioDeviceVolumeControl> SupportedVolumeControls => new List<Zalsabex.Broker.Api.AudioDeviceVolumeControl>
                                                                                             {
                                                                                                new AudioDeviceVolumeControl("device"),
                                                                                                new AudioDeviceVolumeControl("fixed")
                                                                                             }
                .ToDataList();

            /// <summary>
            /// "fixed" stands for volume disabled and "device" for volume enabled; if nothing is
            /// staged, the original value decides.
            /// </summary>
            protected override Zalsabex.Broker.Api.AudioDeviceVolumeControl VolumeControl => Read(self => (_new_disablevolume ?? _orig_disablevolume) ? new AudioDeviceVolumeControl("fixed") : new AudioDeviceVolumeControl("device"));

            protected override void SetVolumeControl(Zalsabex.Broker.Api.AudioDeviceVolumeControl value)
            {
                Dirty();

                // Any type other than "fixed" is taken as device volume.
                _new_disablevolume = value.Type == "fixed";
            }

            public override bool SupportsMaxBitsPerSample => _device._supported_max_bitspersample.Count > 1;

            public override DataList<int> SupportedMaxBitsPerSample => _device._supported_max_bitspersample;

            /// <summary>
            /// After an edit to null this reports the largest supported depth, because the list is
            /// sorted ascending: 24 for [16, 24] and 16 for [16]. It does not report null.
            /// </summary>
            public override int? MaxBitsPerSample => Read(self =>
            {
                if (!_edited_maxbitspersample) return self._orig_maxbitspersample;
                return _new_maxbitspersample ?? _device._supported_max_bitspersample.LastOrDefault();
            });

            /// <summary>
            /// The edit is staged on the owning thread, and success is reported at once; nothing is
            /// saved until commit.
            /// </summary>
            public override void SetMaxBitsPerSample(int? value, ResultCallback cb_result)
            {
                Post(() =>
                {
                    Dirty();

                    _edited_maxbitspersample = true;

                    _new_maxbitspersample = value;

                    cb_result(Status.Success);
                });
            }

            protected override void RestoreDefaultsImp( ResultCallback cb_result)
            {
                // Stages device volume and no cap. Because the edited flag is set, commit writes
                // null and _SettingsChanged deletes the stored cap.
                _new_disablevolume = false;
                _edited_maxbitspersample = true;
                _new_maxbitspersample = null;

                cb_result( Status.Success );
            }

            /// <summary>
            /// Applies only the values that were touched, leaves the others as they were, and then
            /// saves and raises Changed through _SettingsChanged.
            /// </summary>
            protected override void CommitImp( ResultCallback cb_result )
            {
                _device.WriteBarrier();

                if( _new_disablevolume != null )
                {
                    _device._isdisablevolume = _new_disablevolume.Value;
                }

                if( _edited_maxbitspersample )
                {
                    _device._maxbitspersample = _new_maxbitspersample;
                }

                _device._SettingsChanged();
                cb_result( Status.Success );
            }
        }

        public void BeginSetup(ResultCallback<AudioDeviceSetup> cb_result)
        {
            this.BeginSetup(BeginSetupParameters.Default, cb_result);
        }

        public void BeginSetup(BeginSetupParameters ps, ResultCallback<AudioDeviceSetup> cb_result)
        {
            // The Setup is built on the device thread, and the callback goes back through clientcx
            // to the caller's context.
            Post(clientcx =>
                {
                    var setup = new Setup(this);
                    clientcx.Post(() => cb_result(setup));
                });
        }

        #endregion

        #region Members

        public UPNPDeviceManager Manager => _welratra;
        public string DeviceId => _deviceid;
        /// <summary>
        /// Derived by hashing the UDN, so the same device gets the same id, and with it the same
        /// settings keys, each time it is built.
        /// </summary>
        public Sooid EndpointId => new Sooid(23, StringHash.StringToGuid(_deviceid));
        public Endpoint Endpoint => _endpoint;
        public string InternalModel => _model;
        public string DescriptiveName => _displayname;
        public string LocalIP => _localip.ToString();

        /// <summary>
        /// Returns a new array on each access; the 24-bit formats appear only when the constructor
        /// flag allowed them.
        /// </summary>
        IList<StreamFormat> BaseSupportedFormats
        {
            get
            {
                if (_supports_24bit)
                {
                    return new[]
                    {
                        new StreamFormat(2, 16, 44100), 
                        new StreamFormat(2, 16, 48000),
                        new StreamFormat(2, 24, 44100), 
                        new StreamFormat(2, 24, 48000)
                    };
                }

                return new[]
                {
                    new StreamFormat(2, 16, 44100), 
                    new StreamFormat(2, 16, 48000)
                };
            }
        }

        public IList<StreamFormat> SupportedFormats
        {
            get
            {
                List<StreamFormat> formats = new List<StreamFormat>();

                foreach(var x in BaseSupportedFormats)
                {
                    // For example, a cap of 16 on a 24-bit device keeps the two 16-bit formats,
                    // while null keeps all four.
                    if(!_maxbitspersample.HasValue || x.BitsPerSample <= _maxbitspersample.Value)
                    {
                        formats.Add(x);
                    }
                }
                return formats;
            }
        }

        public void Enable( ResultCallback<Zalsabex.Broker.Api.Endpoint> cb_result )
        {
            _logger.WriteDebug( "enable" );
            Post( clientcx =>
                  {
                      // An already enabled device just returns its current endpoint, without
                      // saving the flag again or raising events.
                      if( _isenabled )
                      {
                          clientcx.Post( () => cb_result( _endpoint ) );
                          return;
                      }

                      WriteBarrier();

                      _isenabled = true;

                      // The flag is saved before the liveness check, so the device stays enabled
                      // even when CheckAlive fails. The failure reaches the caller as a Status
                      // converted from FailureMessage.
                      _welratra._module.Config.SaveWelratraIsEnabled( EndpointId, _isenabled );

                      _logger.WriteDebug( "enable inner" );
                      ActionResult result = Client.CheckAlive();
                      if( !result.Failed )
                      {
                          clientcx.Post( () => cb_result( _endpoint ) );
                      }
                      else
                      {
                          clientcx.Post(() => cb_result( new Result<Zalsabex.Broker.Api.Endpoint>( (Status)result.FailureMessage ) ) );
                      }
                      
                      // Enabled and Changed are raised whatever CheckAlive returned, after the
                      // result has been posted.
                      if(Enabled != null)
                      {
                          Enabled( this );
                      }
                      OnChanged();
                  } );
        }

        public void Disable( ResultCallback cb_result )
        {
            Post( clientcx =>
                  {
                      _Disable();
                      clientcx.Post( () => cb_result( Status.Success ) );
                  } );
        }

        /// <summary>
        /// Does nothing if the device is already disabled. Otherwise it saves the flag, unlinks
        /// this EndpointId from the module, and then raises Disabled and Changed.
        /// </summary>
        void _Disable()
        {
            if( !_isenabled )
            {
                return;
            }

            WriteBarrier();

            _isenabled = false;
            _welratra._module.Config.SaveWelratraIsEnabled( EndpointId, _isenabled );
            _welratra._module.UnlinkEndpoints( new[] { EndpointId } );

            if(Disabled != null)
            {
                Disabled( this );
            }
            OnChanged();
        }

        /// <summary>
        /// Publishing the neighborhood again updates is_enabled and zone_name from the new
        /// endpoint.
        /// </summary>
        internal void SetEndpoint( Endpoint endpoint )
        {
            WriteBarrier();

            _endpoint = endpoint;
            OnChanged();

            _UpdatePushNeighborhood();
        }

        /// <summary>
        /// Ungroups a UPNP device  <see cref="Welratra.UngroupDevice"/>
        /// </summary>
        public async Task<ActionResult> UngroupOtherDevice( string device_id )
        {
            return await _welratra.UngroupDevice( device_id );
        }

        /// <summary>
        /// Disposes the device. <see cref="Dispose()"/>
        /// </summary>
        public void Dispose()
        {
            // A second call returns at once. Later SetDisableVolume posts see _isdisposed and do
            // nothing.
            if( _isdisposed )
            {
                return;
            }

            _isdisposed = true;

            _logger.WriteTrace("disposing, id: {0}", DeviceId);

            // Clears the flag in memory only; unlike _Disable, the stored enabled state is left
            // unchanged.
            _isenabled = false;

            // Removes the entry by "welratra/" plus the UDN, matching PushDeviceId.
            DeviceMap.Instance.ChangeNeighborhood(null, null, null, null, "welratra/" + _deviceid);
            Client.Dispose();
        }

        protected void OnChanged()
        {
            // Handlers receive this device as a WelratraAudioDevice.
            FireEvent(ChangedEvent, h => h(this));
        }

        public event Action<WelratraAudioDevice> Changed
        {
            add
            {
                AddHandler(ChangedEvent, value);
            }
            remove
            {
                RemoveHandler(ChangedEvent, value);
            }
        }

        /// <summary>
        /// A single static event key that AddHandler, RemoveHandler and FireEvent take together
        /// with the instance.
        /// </summary>
        static readonly Event<Action<WelratraAudioDevice>> ChangedEvent = new Event<Action<WelratraAudioDevice>>();

        #endregion

        #endregion
    }
}
