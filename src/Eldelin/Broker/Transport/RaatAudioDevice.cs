/*
 * Models one player found on the network and tracks its transport connection, its format limits
 * and its endpoint. The constructor loads stored per-device settings and product matches. Init
 * starts a transport client, whose state and format events (filtered to the current client) fill
 * the supported rate and depth lists, run bridged-product detection again, and add the endpoint if
 * the device is enabled. Public setters and the nested Setup post their work, change fields after
 * WriteBarrier(false), restart the endpoint, raise Changed and save settings keyed by the encoded
 * endpoint id. SupportedFormats and the buffer and delay getters apply those limits when audio is
 * set up.
 */
using Base;
using Zalsabex.Audio;
using Zalsabex.Audio.Raat;
using Eldelin;
using Eldelin.Broker;
using Eldelin.Broker.Api;
using Eldelin.Concurrency;
using Zalsabex.JSONExtensions;
using System;
using System.Collections.Generic;
using System.Net;
using System.Linq;

namespace Eldelin.Broker.Transport
{
    /// <summary>
    /// Most public getters read through Read(self =&gt; ...), and every change is made after
    /// WriteBarrier(false). Copy below is a shallow MemberwiseClone, so copies share reference
    /// fields such as the lists and the client.
    /// </summary>
    public class RaatAudioDevice : SharedObject<RaatAudioDevice, TransportThread>, IDisposable, Api.RaatAudioDevice, Api.AudioDevice, RaatAudioDeviceBase, IAudioDevice, IComparable<RaatAudioDevice>
    {
        /// <summary>
        /// other must not be null, because other._data is read directly. String.Compare orders a
        /// null VendorModel or UniqueId before any string, and treats two nulls as equal.
        /// </summary>
        public int CompareTo(RaatAudioDevice other)
        {
            // Devices are ordered by VendorModel, then by UniqueId, both compared ordinally.
            var result = String.Compare(_data.VendorModel, other._data.VendorModel, StringComparison.Ordinal);
            if (result != 0)
                return result;
            result = String.Compare(_data.UniqueId, other._data.UniqueId, StringComparison.Ordinal);
            return result;
        }

        /// <summary>
        /// All config, device-database lookups, endpoint add and remove, and the transport-thread
        /// checks go through this module.
        /// </summary>
        protected readonly Module _module;

        /// <summary>
        /// Fixed once in the constructor from UniqueId. Update never changes it, even if the
        /// UniqueId in the new data differs, so every settings key and config entry stays tied to
        /// the first id.
        /// </summary>
        private readonly Sooid _endpointid;
        /// <summary>
        /// Replaced only by Update. Most getters read it through Read, but ToString, AutodetectData
        /// and the connect code read it directly.
        /// </summary>
        private DiscoveryData _data;
        private Endpoint _endpoint;

        /// <summary>
        /// The current transport client, or null before Init. Each _Connect replaces it, and the
        /// event handlers compare the sender against it so that a replaced client is ignored.
        /// </summary>
        private RaatTransportClient _client;

        private bool _isdisposed;
        /// <summary>
        /// These three lists are filled only when a client reaches Connected. Until then they are
        /// empty, so every Supports* check that needs more than one entry reports false.
        /// </summary>
        private DataList<int> _supported_dsd_multipliers = EmptyDataList<int>.Instance;
        private DataList<int> _supported_pcm_multipliers = EmptyDataList<int>.Instance;
        private DataList<int> _supported_max_bitspersample = EmptyDataList<int>.Instance;

        /// <summary>
        /// The first retry waits this many milliseconds. Each later retry waits 1.5 times as long
        /// as the one before.
        /// </summary>
        private const int FirstConnectDelay = 500;
        /// <summary>
        /// The attempt number at which retrying stops, counting from 1 after a fresh connect
        /// sequence.
        /// </summary>
        private const int MaxConnectIter = 6;

        private int _connectiter;
        private int _connectdelay;

        private bool _isconnected;
        private bool _isenabled;
        /// <summary>
        /// True once an enable or disable choice has been stored for this endpoint. EnableOnce
        /// refuses to act while it is set.
        /// </summary>
        private protected bool _isenabled_exists;

        private bool _iscertified;
        /// <summary>
        /// Copied from the client on connect. Until then it is false, so volume can't be disabled
        /// before the first connect.
        /// </summary>
        private bool _isvolumesupported;

        /// <summary>
        /// Set from the client on connect. SupportsWakeup is true only when this list has at least
        /// one entry.
        /// </summary>
        private IList<string> _wolginterfaces = EmptyArray<string>.Instance;

        private AudioDeviceCommonConfig _commonconfig;

        private Product _product;
        private Product _bridged_product;
        /// <summary>
        /// Set on connect from the ALSA long name, and only when a USB id is present. Setup allows
        /// a bridged product to be chosen only while this is non-null.
        /// </summary>
        private string _bridged_device_name;

        /// <summary>
        /// Filled by full autodetect when no exact bridged product is found. It is left unchanged
        /// when an override is in use.
        /// </summary>
        private IList<Product> _bridged_product_candidates = EmptyArray<Product>.Instance;

        /// <summary>
        /// Each limit pairs a storage handle with a nullable value in memory. Null means no limit:
        /// nothing filters formats, and _SaveSettings deletes the key.
        /// </summary>
        private EldelinSettings _setting_output_maxdsdsampleratemultiplier;
        private int? _maxdsdsampleratemultiplier;
        private EldelinSettings _setting_output_maxsampleratemultiplier;
        private int? _maxsampleratemultiplier;
        private EldelinSettings _setting_output_maxbitspersample;
        private int? _maxbitspersample;
        private EldelinSettings _setting_output_resyncdelay;
        /// <summary>
        /// Unlike the nullable limits, this is read without an Exists check, so it takes whatever
        /// the Double getter gives for a key that is missing.
        /// </summary>
        private double _resyncdelay;
        private EldelinSettings _setting_output_clockmasterpriority;
        private int? _clockmasterpriority;
        private EldelinSettings _setting_output_syncadjustment;
        private double _syncadjustment;
        private EldelinSettings _setting_output_disablevolume;
        private bool _isdisablevolume;
        private EldelinSettings _setting_output_bridged_product_override;
        /// <summary>
        /// Null means the bridged product is autodetected. Any other value is looked up as a
        /// product id.
        /// </summary>
        private string _bridged_product_override;

        /// <summary>
        /// The order of the steps matters. _endpointid has to be set before the EndpointId config
        /// lookups and the settings keys are built, and the settings have to be loaded before
        /// product detection and the Setup originals that rely on them.
        /// </summary>
        public RaatAudioDevice(
            Module module,
            DiscoveryData data
            )
        {
            _module = module;

            _data = data;

            Debug.WriteInfo("[raat] Initializing ZalsabexReady Device");
            Debug.WriteInfo("[raat]     Address:         {0}", data.Address);
            Debug.WriteInfo("[raat]     Port:            {0}", data.Port);
            Debug.WriteInfo("[raat]     IsDev:           {0}", data.IsDev);
            Debug.WriteInfo("[raat]     UniqueId:        {0}", data.UniqueId);
            Debug.WriteInfo("[raat]     ProtocolVersion: {0}", data.ProtocolVersion);
            Debug.WriteInfo("[raat]     Version:         {0}", data.Version);
            Debug.WriteInfo("[raat]     RaatVersion:     {0}", data.RaatVersion);
            Debug.WriteInfo("[raat]     Model:           {0}", data.Model);
            Debug.WriteInfo("[raat]     Vendor:          {0}", data.Vendor);
            Debug.WriteInfo("[raat]     VendorModel:     {0}", data.VendorModel);
            Debug.WriteInfo("[raat]     Serial:          {0}", data.Serial);
            Debug.WriteInfo("[raat]     OutputName:      {0}", data.OutputName);
            Debug.WriteInfo("[raat]     AutoName:        {0}", data.AutoName);
            Debug.WriteInfo("[raat]     AppPlatform:     {0}", data.AppPlatform);
            Debug.WriteInfo("[raat]     Capabilities:    {0}", new JList(data.Capabilities).ToOneLine());

            // A UniqueId that is not a GUID is hashed into one, so the endpoint id stays stable
            // across runs.
            _endpointid = Guid.TryParse(_data.UniqueId, out var guid) ? new Sooid(23, guid) : new Sooid(23, Base.Utils.StringToGuid(_data.UniqueId));

            // Both values are looked up by EndpointId. A device with no stored choice starts
            // disabled unless LoadRaatIsEnabled reports otherwise.
            _isenabled_exists = _module.Config.RaatIsEnabledExists(EndpointId);
            _isenabled = _module.Config.LoadRaatIsEnabled(EndpointId);

            // Certification is decided only once, from the discovery vendor and model. A later
            // Update does not check it again.
            _iscertified = _module.DeviceDb.IsZalsabexReady(data.Vendor, data.Model);

            // Every key has the form raat_<encoded endpoint id>_<name>, so the settings follow the
            // device id and not its address.
            _setting_output_disablevolume = new EldelinSettings("raat_" + _endpointid.Encode() + "_isdisablevolume");

            _setting_output_maxsampleratemultiplier = new EldelinSettings("raat_" + _endpointid.Encode() + "_maxsampleratemultiplier");

            // A limit is loaded only when its key exists. Otherwise the field stays null, which
            // means no cap.
            if(_setting_output_maxsampleratemultiplier.Exists)
            {
                _maxsampleratemultiplier = _setting_output_maxsampleratemultiplier.Int;
            }

            _setting_output_maxbitspersample = new EldelinSettings("raat_" + _endpointid.Encode() + "_maxbitspersample");

            if (_setting_output_maxbitspersample.Exists)
            {
                _maxbitspersample = _setting_output_maxbitspersample.Int;
            }

            _setting_output_maxdsdsampleratemultiplier = new EldelinSettings("raat_" + _endpointid.Encode() + "_maxdsdsampleratemultiplier");

            if (_setting_output_maxdsdsampleratemultiplier.Exists)
            {
                _maxdsdsampleratemultiplier = _setting_output_maxdsdsampleratemultiplier.Int;
            }

            _setting_output_resyncdelay = new EldelinSettings("raat_" + _endpointid.Encode() + "_resyncdelay");

            // See the note on the field: the value is read even when the key is absent.
            _resyncdelay = _setting_output_resyncdelay.Double;

            _setting_output_clockmasterpriority = new EldelinSettings("raat_" + _endpointid.Encode() + "_clockmasterpriority");

            if(_setting_output_clockmasterpriority.Exists)
            {
                _clockmasterpriority = _setting_output_clockmasterpriority.Int;
            }

            _setting_output_syncadjustment = new EldelinSettings("raat_" + _endpointid.Encode() + "_syncadjustment");

            // A sync adjustment that was never stored counts as 0.0. _SaveSettings deletes the key
            // again for 0.0.
            _syncadjustment = _setting_output_syncadjustment.Exists ? _setting_output_syncadjustment.Double : 0.0;

            _isdisablevolume = _setting_output_disablevolume.Bool;

            // Made after all the settings are loaded, with this device passed in.
            _commonconfig = new(module, this);

            // Endpoint is still null at this point, so the published entry reports is_enabled
            // false and a null zone_name. SetEndpoint publishes it again later.
            _UpdatePushNeighborhood();

            // Uses the same key form as the other settings, with the encoded endpoint id.
            _setting_output_bridged_product_override = new EldelinSettings($"raat_{Sooid.Encode(EndpointId)}_bridged_product_override");
            // This is read again at the start of _UpdateBridgedProduct, which is called just
            // below.
            _bridged_product_override = _setting_output_bridged_product_override.Exists ? _setting_output_bridged_product_override.String : null;

            // Autodetect uses AutodetectData. At this point no client exists, so the ALSA bridged
            // data is missing until connect.
            _module.DeviceDb.Autodetect(AutodetectData, out _product);

            // _product is assigned only in the constructor. Reconnects later refresh only the
            // bridged product.
            _UpdateBridgedProduct();
        }

        /// <summary>
        /// When an override is set, the stored product id is looked up and the candidate list is
        /// left as it was. Any non-null override takes this branch, including an empty string.
        /// Without an override, full autodetect of the chained ALSA data sets both the bridged
        /// product and its candidates. When neither branch applies, the earlier values stay.
        /// </summary>
        private void _UpdateBridgedProduct()
        {
            // The override is read back from storage, so this method picks up whatever was saved
            // last.
            _bridged_product_override = _setting_output_bridged_product_override.Exists ? _setting_output_bridged_product_override.String : null;
            if (_bridged_product_override != null)
            {
                _module.DeviceDb.TryGetProduct(_bridged_product_override, out _bridged_product);
            }
            else if (AutodetectData.Next != null)
            {
                _module.DeviceDb.AutodetectFull(AutodetectData.Next, out _bridged_product, out _bridged_product_candidates);
            }
        }

        /// <summary>
        /// This device always asks that its product values be used in place of any others.
        /// </summary>
        public bool OverrideProduct => true;
        /// <summary>
        /// A product is reported as the bridge only when both it and a bridged product are known.
        /// Otherwise the result is null.
        /// </summary>
        public Product OverrideBridgeProductValue => _bridged_product is not null && _product is not null ? _product : null;
        /// <summary>
        /// The bridged product wins when one is known. For example, a player bridging a known USB
        /// device reports the USB product, and a player with nothing attached reports its own
        /// product.
        /// </summary>
        public Product OverrideProductValue => _bridged_product ?? _product;
        /// <summary>
        /// "candidate_match" means autodetect found only candidates and no exact bridged product.
        /// </summary>
        public string BridgedProductState => Read(self => self._bridged_product != null ? "exact_match" : self._bridged_product_candidates.Count > 0 ? "candidate_match" : "none");

        /// <summary>
        /// Uses the same id as the removal in Dispose, so that the added entry and the removed
        /// entry match.
        /// </summary>
        public string PushDeviceId => "roonready/" + _data.UniqueId;

        /// <summary>
        /// Publishes an entry keyed by type and UniqueId. It runs at construction and on every
        /// endpoint change, so is_enabled shows whether a live endpoint exists, not the stored
        /// _isenabled flag.
        /// </summary>
        private void _UpdatePushNeighborhood()
        {
            var neigborhood = DeviceMap.Instance;

            var device = new DeviceMap.Device
            {
                Type        = "roonready",
                Id          = _data.UniqueId,
                Information = new JDictionary(
                    "version",         _data.Version,
                    "raat_version",    _data.RaatVersion,
                    "vendor",          _data.Vendor,
                    "model",           _data.Model,
                    "serial",          _data.Serial,
                    "output_name",     _data.OutputName,
                    "ips",             new JList { _data.Address.ToString() },
                    "is_enabled",      Endpoint != null,
                    "zone_name",       Endpoint != null ? Endpoint.ComputedName ?? "" : null
                    )
            };

            // Only the fourth argument, the device entry, is given here. Dispose gives only the
            // fifth, a removal id.
            neigborhood.ChangeNeighborhood(null, null, null, device, null);
        }

        public Api.Product Product => Read(self => self._product);
        public Api.Product BridgedProduct => Read(self => self._bridged_product);
        /// <summary>
        /// This state depends only on the player's own product and never looks at the bridged
        /// product.
        /// </summary>
        public string ProductState => Read(self => (self._product != null ? "exact_match" : "none"));
        public string BridgedDeviceName => Read(self => self._bridged_device_name);

        /// <summary>
        /// Each call builds a new chain from the current client, so the result before the first
        /// connect differs from the result after it.
        /// </summary>
        public DeviceAutodetectData AutodetectData
        {
            get
            {
                // ALSA data from the player describes a locally attached device. It is chained as
                // Next, after the player's own vendor and model.
                DeviceAutodetectData ad_data = null;

                // Before Init, Client is null, so the chain holds only the player's own vendor and
                // model.
                if (Client != null)
                {
                    var alsa = Client.OutputInfo.GetOptObject("alsa_device");
                    if(alsa != null)
                    {
                        ad_data = new DeviceAutodetectData
                        {
                            Type = DeviceAutodetectType.Local,
                            Vendor = null,
                            Model = alsa.GetOptString("name"),
                            DescriptiveName = alsa.GetOptString("longname"),
                            UsbId = alsa.GetOptString("usbid")
                        };
                    }
                }

                // The ALSA entry has no vendor. It is matched only on its name, long name and USB
                // id.
                return new DeviceAutodetectData
                {
                    Type = DeviceAutodetectType.ZalsabexReady,
                    Vendor = _data.Vendor,
                    Model = _data.Model,
                    Next = ad_data
                };
            }
        }

        /// <summary>
        /// Writes each value in memory back to storage. A set value is written, and a null or zero
        /// value deletes the key. It finishes by calling _UpdateBridgedProduct, so every save also
        /// refreshes the bridged product from the override it just wrote.
        /// </summary>
        private void _SaveSettings()
        {
            // A setting the player does not support is left untouched in storage, not deleted.
            if(SupportsDisableVolume)
            {
                if(_isdisablevolume)
                {
                    _setting_output_disablevolume.Bool = true;
                }
                else
                {
                    _setting_output_disablevolume.Delete();
                }
            }

            if (SupportsMaxSampleRateMultiplier)
            {
                if (_maxsampleratemultiplier.HasValue)
                {
                    _setting_output_maxsampleratemultiplier.Int = _maxsampleratemultiplier.Value;
                }
                else
                {
                    _setting_output_maxsampleratemultiplier.Delete();
                }
            }

            if (SupportsMaxBitsPerSample)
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

            if (SupportsMaxDsdSampleRateMultiplier)
            {
                if (_maxdsdsampleratemultiplier.HasValue)
                {
                    _setting_output_maxdsdsampleratemultiplier.Int = _maxdsdsampleratemultiplier.Value;
                }
                else
                {
                    _setting_output_maxdsdsampleratemultiplier.Delete();
                }
            }

            if (SupportsResyncDelay)
            {
                // Zero is the default, so it is deleted instead of being stored.
                if(_resyncdelay != 0.0)
                {
                    _setting_output_resyncdelay.Double = _resyncdelay;
                }
                else
                {
                    _setting_output_resyncdelay.Delete();
                }
            }

            if (SupportsClockMasterPriority)
            {
                if (_clockmasterpriority.HasValue)
                {
                    _setting_output_clockmasterpriority.Int = _clockmasterpriority.Value;
                }
                else
                {
                    _setting_output_clockmasterpriority.Delete();
                }
            }

            if (SupportsSyncAdjustment)
            {
                if (_syncadjustment != 0.0)
                {
                    _setting_output_syncadjustment.Double = _syncadjustment;
                }
                else
                {
                    _setting_output_syncadjustment.Delete();
                }
            }

            // The override is saved with no support check, so it is stored whatever the connection
            // state is.
            if (_bridged_product_override != null)
            {
                _setting_output_bridged_product_override.String = _bridged_product_override;
            }
            else
            {
                _setting_output_bridged_product_override.Delete();
            }

            _UpdateBridgedProduct();
        }

        //
        // DSD Sample Rate
        //

        public bool SupportsMaxDsdSampleRateMultiplier
        {
            // At least two distinct DSD rates are needed, for example 64 and 128. A player with
            // only one DSD rate has nothing to choose between.
            get { return Read(self => self._supported_dsd_multipliers.Count > 1); }
        }

        int? Api.RaatAudioDevice.MaxDsdSampleRateMultiplier
        {
            get { return Read(self => self._maxdsdsampleratemultiplier); }
        }

        public DataList<int> SupportedMaxDsdSampleRateMultipliers
        {
            get { return Read(self => self._supported_dsd_multipliers); }
        }

        /// <summary>
        /// The members of the RaatAudioDeviceBase interface read the fields directly, without Read.
        /// SupportedFormats relies on this to see the live values.
        /// </summary>
        int? RaatAudioDeviceBase.MaxDsdSampleRateMultiplier
        {
            get { return _maxdsdsampleratemultiplier; }
        }

        /// <summary>
        /// null clears the limit. The Supports check runs inside the posted action against the
        /// current list, so a call made before the first connect is dropped. The equality check
        /// uses nullable comparison, so setting null when the value is already null also returns
        /// early.
        /// </summary>
        public void SetMaxDsdSampleRateMultiplier(int? rate)
        {
            Post(() =>
            {
                if (_isdisposed)
                    return;
                if (!SupportsMaxDsdSampleRateMultiplier)
                    return;
                if (_maxdsdsampleratemultiplier == rate)
                    return;
                // Every setter works the same way: it ignores calls after dispose, calls for
                // unsupported options, and calls with no change. Then it writes the field,
                // restarts the output, notifies listeners, and saves.
                WriteBarrier(false);
                _maxdsdsampleratemultiplier = rate;
                // The restart comes before the save. The endpoint that is added back after 50 ms
                // reads the new field value, not storage.
                _Restart();
                OnChanged();
                _SaveSettings();
            });
        }

        //
        // Max Bits Per Sample
        //

        public bool SupportsMaxBitsPerSample
        {
            get { return Read(self => self._supported_max_bitspersample.Count > 1); }
        }

        public DataList<int> SupportedMaxBitsPerSample
        {
            get { return Read(self => self._supported_max_bitspersample); }
        }

        int? Api.RaatAudioDevice.MaxBitsPerSample
        {
            get { return Read(self => self._maxbitspersample); }
        }

        int? RaatAudioDeviceBase.MaxBitsPerSample
        {
            get { return _maxbitspersample; }
        }

        /// <summary>
        /// The value is a bit depth, compared directly with each format's BitsPerSample in
        /// SupportedFormats.
        /// </summary>
        public void SetMaxBitsPerSample(int? rate)
        {
            Post(() =>
            {
                if (_isdisposed)
                    return;
                if (!SupportsMaxBitsPerSample)
                    return;
                if (_maxbitspersample == rate)
                    return;
                WriteBarrier(false);
                _maxbitspersample = rate;
                _Restart();
                OnChanged();
                _SaveSettings();
            });
        }

        //
        // Max Sample Rate
        //

        public bool SupportsMaxSampleRateMultiplier
        {
            get { return Read(self => self._supported_pcm_multipliers.Count > 1); }
        }

        public DataList<int> SupportedMaxSampleRateMultipliers
        {
            get { return Read(self => self._supported_pcm_multipliers); }
        }

        int? Api.RaatAudioDevice.MaxSampleRateMultiplier
        {
            get { return Read(self => self._maxsampleratemultiplier); }
        }

        int? RaatAudioDeviceBase.MaxSampleRateMultiplier
        {
            get { return _maxsampleratemultiplier; }
        }

        /// <summary>
        /// The value multiplies 48000 in the SupportedFormats filter. The 44100 family passes when
        /// its rate is below that product.
        /// </summary>
        public void SetMaxSampleRateMultiplier(int? rate)
        {
            Post(() =>
            {
                if (_isdisposed)
                    return;
                if (!SupportsMaxSampleRateMultiplier)
                    return;
                if (_maxsampleratemultiplier == rate)
                    return;
                WriteBarrier(false);
                _maxsampleratemultiplier = rate;
                _Restart();
                OnChanged();
                _SaveSettings();
            });
        }

        //
        // Disable Volume
        //

        public bool SupportsDisableVolume
        {
            // False until a client connects and reports that it supports volume.
            get { return Read(self => self._isvolumesupported); }
        }

        bool Api.RaatAudioDevice.DisableVolume
        {
            get { return Read(self => self._isdisablevolume); }
        }

        bool RaatAudioDeviceBase.DisableVolume
        {
            // Disabled volume is reported only when the player supports volume, so a stored true
            // has no effect on a player that lacks volume control.
            get { return (SupportsDisableVolume && _isdisablevolume); }
        }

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
                WriteBarrier(false);
                _isdisablevolume = enabled;
                _Restart();
                OnChanged();
                _SaveSettings();
            });
        }

        //
        // Resync Delay
        //

        public bool SupportsResyncDelay
        {
            // Always true, so the Supports check in SetResyncDelay never rejects a value.
            get { return true; }
        }

        double Api.RaatAudioDevice.ResyncDelay
        {
            get { return Read(self => self._resyncdelay); }
        }

        double RaatAudioDeviceBase.ResyncDelay
        {
            get { return _resyncdelay; }
        }

        /// <summary>
        /// Any value is accepted. A delay of 0.0 is treated as the default, and saving it deletes
        /// the key.
        /// </summary>
        public void SetResyncDelay(double delay)
        {
            Post(() =>
            {
                if (_isdisposed)
                    return;
                if (!SupportsResyncDelay)
                    return;
                if (_resyncdelay == delay)
                    return;
                WriteBarrier(false);

                _resyncdelay = delay;

                _Restart();

                OnChanged();
                _SaveSettings();
            });
        }

        /// <summary>
        /// Always true, so SetSyncAdjustment checks only for disposal and for no change.
        /// </summary>
        public bool SupportsSyncAdjustment
        {
            get { return true; }
        }

        double Api.RaatAudioDevice.SyncAdjustment
        {
            get { return Read(static self => self._syncadjustment); }
        }

        double RaatAudioDeviceBase.SyncAdjustment
        {
            get { return _syncadjustment; }
        }

        /// <summary>
        /// Set the sync adjustment for the device
        /// </summary>
        public void SetSyncAdjustment(double adjustment)
        {
            Post(() =>
            {
                if (_isdisposed)
                    return;
                if (!SupportsSyncAdjustment)
                    return;
                if (_syncadjustment == adjustment)
                    return;

                WriteBarrier(false);
                _syncadjustment = adjustment;
                _Restart();

                OnChanged();
                _SaveSettings();
            });
        }

        /// <summary>
        /// Always true, so the clock master priority can be set before any connect.
        /// </summary>
        public bool SupportsClockMasterPriority
        {
            get { return true; }
        }

        int? Api.RaatAudioDevice.ClockMasterPriority
        {
            get { return Read(self => self._clockmasterpriority); }
        }

        int? RaatAudioDeviceBase.ClockMasterPriority
        {
            get { return _clockmasterpriority; }
        }

        public void SetClockMasterPriority(int? rate)
        {
            Post(() =>
            {
                if (_isdisposed)
                    return;
                if (!SupportsClockMasterPriority)
                    return;
                if (_clockmasterpriority == rate)
                    return;
                WriteBarrier(false);
                _clockmasterpriority = rate;
                _Restart();
                OnChanged();
                _SaveSettings();
            });
        }

        //
        // Wakeup
        //

        public bool SupportsWakeup => _wolginterfaces.Count > 0;
        /// <summary>
        /// An empty array until the first connect, and then whatever the client reported.
        /// </summary>
        public IList<string> WoLgInterfaces => _wolginterfaces;

        /// <summary>
        /// Removes the live endpoint and adds it back 50 ms later, so the new settings take effect.
        /// The add is skipped if the device was disabled in the meantime. Nothing happens when
        /// there is no endpoint.
        /// </summary>
        private void _Restart()
        {
            // Must run on the transport thread, since endpoint add and remove and timers are tied
            // to it.
            _module._state.TransportThread.Check();
            // _endpoint is set from outside through SetEndpoint. Without a live endpoint, the new
            // values simply wait until the endpoint is next added.
            if (_endpoint is not null)
            {
                _module._RemoveRaatEndpoint(this);

                // The timer is registered on the calling thread, which the Check above has just
                // confirmed is the transport thread.
                CallingThread.Current.AddOneShotTimer(
                    50L,
                    () =>
                    {
                        if (_isenabled)
                            _module._AddRaatEndpoint(this, EndpointType.ZalsabexReady);
                    },
                    null
                );
            }
        }

        //
        // Endpoint On/Off
        //

        public void Enable(ResultCallback<Api.Endpoint> cb_result)
        {
            // The work runs posted. Every branch except the disposed one posts cb_result back to
            // the caller's context. After disposal the callback is never called.
            Post(clientcx =>
            {
                if (_isdisposed)
                    return;
                // Enabling a device that is already enabled reports success without writing config
                // or adding the endpoint again.
                if (_isenabled)
                {
                    clientcx.Post(() => cb_result(Status.Success));
                    return;
                }
                // Developer access is off unless the bit is set. Uncertified devices are allowed
                // unless their bit is explicitly false.
                var developerAccessBit = Bits.Get("zalsabex.broker.zalsabex_ready_developer_access").GetBool(false);
                // An uncertified device is refused only when uncertified devices are switched off
                // and developer access is off as well.
                if (IsNotCertified && !Bits.Get("zalsabex.broker.allow_uncertified_zalsabex_ready_devices").GetBool(true) && !developerAccessBit)
                {
                    clientcx.Post(() => cb_result(new Status("UncertifiedZalsabexReady")));
                    return;
                }
                WriteBarrier(false);

                _isenabled = true;
                // Saving marks that the user has made a choice, which EnableOnce then respects.
                _module.Config.SaveRaatIsEnabled(EndpointId, _isenabled);
                _isenabled_exists = true;

                // The endpoint is added at once, whether or not the client is connected at this
                // moment.
                _module._AddRaatEndpoint(this, EndpointType.ZalsabexReady);

                OnChanged();
                clientcx.Post(() => cb_result(Status.Success));
            });
        }

        /// <summary>
        /// _isenabled_exists is read on the calling thread, before anything is posted. Only the
        /// refusal path is posted; the other path defers to Enable, which posts its own work.
        /// </summary>
        public void EnableOnce(ResultCallback<Api.Endpoint> cb_result)
        {
            // Enabling is done only when no enable or disable choice was ever stored.
            if (_isenabled_exists)
            {
                Post(clientcx =>
                                {
                                    Log.WriteInfo("[roonapi/registry] RAAT device {0} has already enabled before.", RaatUniqueId);
                                    clientcx.Post(() => cb_result(new Status("IsEnabledExists")));
                                });
                return;
            }

            Enable(cb_result);
        }

        /// <summary>
        /// ForceExit is offered only to users with the developer-access bit.
        /// </summary>
        public bool SupportsForceExit => Bits.Get("zalsabex.broker.zalsabex_ready_developer_access").GetBool(false);

        public void ForceExit()
        {
            // The action uses whichever client is current when it runs.
            Post(() => Client.ForceExit());
        }

        /// <summary>
        /// Must be called on the transport thread. A device that is disposed or already disabled is
        /// left unchanged.
        /// </summary>
        private void _Disable()
        {
            if (_isdisposed)
                return;
            if (!_isenabled)
                return;

            _module._state.TransportThread.Check();

            WriteBarrier(false);

            _isenabled = false;
            _module.Config.SaveRaatIsEnabled(EndpointId, _isenabled);
            // Storing false also counts as a user choice, so a later EnableOnce refuses.
            _isenabled_exists = true;

            // Endpoints are unlinked before removal.
            _module.UnlinkEndpoints(new[] { EndpointId });

            // The removal happens after the unlink, as the comment above requires.
            _module._RemoveRaatEndpoint(this);

            OnChanged();
        }

        /// <summary>
        /// Success is posted even when _Disable returned early because the device was disposed or
        /// already disabled.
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
        /// A hook for subclasses. It runs after the disposed flag is set and before the client is
        /// disposed.
        /// </summary>
        public virtual void DisposeImp()
        {

        }

        /// <summary>
        /// A second call returns at once. Events and retry timers that arrive later see _isdisposed
        /// and stop.
        /// </summary>
        public void Dispose()
        {
            if (_isdisposed)
                return;

            _isdisposed = true;

            DisposeImp();

            if (_client != null)
                _client.Dispose();

            // Removes this device from the push neighborhood under the same id that was used to
            // add it.
            DeviceMap.Instance.ChangeNeighborhood(null, null, null, null, "roonready/" + _data.UniqueId);
        }

        /// <summary>
        /// Starts a fresh connect sequence from attempt 1, with the first delay.
        /// </summary>
        public void Init()
        {
            _Connect(true);
        }

        /// <summary>
        /// Tags each scheduled retry. A timer acts only while its captured number still equals this
        /// value.
        /// </summary>
        int _retryseq;

        /// <summary>
        /// Any earlier client is disposed before a new one is made. Its events are then ignored by
        /// the _client != client checks.
        /// </summary>
        private void _Connect(bool init = false)
        {
            _module._state.TransportThread.Check();

            // A fresh connect sequence resets the attempt count and delay, and bumps _retryseq so
            // that any pending retry timer is cancelled.
            if (init)
            {
                _connectiter = 1;
                _connectdelay = FirstConnectDelay;
                _retryseq += 1;
            }

            // Disposing first means that at most one client is live for each device.
            if (_client != null)
                _client.Dispose();

            Debug.WriteTrace("[raat] [{0}] connecting (attempt {1})", _data.Summary, _connectiter);
            SentryHelper.RecordNetworkOperation("RAAT connect", $"{_data.Address}:{_data.Port}", _data.Summary); // IP/port + readable device name
            // The client is built from the current _data. An address changed through Update takes
            // effect only on the next connect.
            _client = new RaatTransportClient(
                new IPEndPoint(_data.Address, _data.Port),
                _module._state.Config.RaatClientType,
                _data.Summary,
                _data.CodeSigningKeys);

            // The handlers are attached before Connect is called, so the first state change is not
            // missed.
            _client.StateChanged += ev_statechanged;
            _client.SupportedFormatsChanged += ev_supported_formats_changed;

            // Connect timeout of 10000 ms, presumably milliseconds.
            _client.Connect(10000);
        }

        /// <summary>
        /// Survives when the client is replaced, so SupportedFormats has data while a reconnect is
        /// under way.
        /// </summary>
        private IList<StreamFormat> _lastsupportedformats;
        public IList<StreamFormat> SupportedFormats
        {
            get
            {
                // Reading through the interface gives the raw fields without going through Read,
                // so the filter uses the live values.
                RaatAudioDeviceBase _rad_copy = this;

                var formats = new List<StreamFormat>();
                // If there is no client, the formats from the last connect or last format change
                // are used. If neither exists, the result is an empty list.
                foreach (var format in (_client?.SupportedFormats ?? _lastsupportedformats ?? new List<StreamFormat>()))
                {
                    // Only 1-bit formats are DSD. See the example below.
                    if (_rad_copy.MaxDsdSampleRateMultiplier.HasValue
                        && format.BitsPerSample == 1)
                    {
                        // A DSD cap of 64 allows rates up to 64 * 44100 = 2822400. Faster DSD
                        // formats are dropped, while PCM formats are not affected by this cap.
                        var sr = _rad_copy.MaxDsdSampleRateMultiplier.Value * 44100;
                        if (format.SampleRate > sr)
                            continue;
                    }
                    if (_rad_copy.MaxSampleRateMultiplier.HasValue
                        && format.BitsPerSample != 1)
                    {
                        // The PCM cap is measured against the 48 kHz family. A cap of 2 allows up
                        // to 96000, so 88200 also passes, but 176400 is dropped.
                        var sr = _rad_copy.MaxSampleRateMultiplier.Value * 48000;
                        if (format.SampleRate > sr)
                            continue;
                    }
                    // This cap also applies to DSD formats, but a cap of 1 or more never drops a
                    // 1-bit format. For example, a cap of 24 keeps 16-bit and 24-bit PCM and drops
                    // 32-bit.
                    if (_rad_copy.MaxBitsPerSample.HasValue)
                    {
                        if (format.BitsPerSample > _rad_copy.MaxBitsPerSample.Value)
                            continue;
                    }
                    formats.Add(format);
                }
                return formats;
            }
        }

        /// <summary>
        /// Only the cached format list and the DSP config are refreshed here. The multiplier and
        /// bit-depth lists keep the values they had from the last connect.
        /// </summary>
        private void ev_supported_formats_changed(RaatTransportClient client)
        {
            if (_isdisposed)
                return;

            // Events from a client that has since been replaced are ignored.
            if (_client != client)
                return;

            _lastsupportedformats = client.SupportedFormats;
            // Lets the DSP config re-read the formats, which pass through the current limits in
            // SupportedFormats.
            _commonconfig.DspConfig.NotifySupportedFormatsChanged();
        }

        /// <summary>
        /// The trace comes before the disposed and stale-client checks, so every transition is
        /// logged, including ones that are then ignored.
        /// </summary>
        private void ev_statechanged(Client client, ClientState state)
        {
            Debug.WriteTrace("[raat] [{0}] => {1}", _data.Summary, state);
            if (_isdisposed)
                return;

            if (_client != client)
                return;

            // Checked only after the stale-client filter, so the thread check applies only to
            // events from the live client.
            _module._state.TransportThread.Check();

            switch (state)
            {
                case ClientState.Connected:
                {
                    Debug.WriteTrace("[raat] [{0}] connected", _data.Summary);
                    // One barrier covers all the field updates in this case.
                    WriteBarrier(false);

                    _isconnected = true;
                    _wolginterfaces = _client.WoLgInterfaces;
                    _isvolumesupported = _client.IsVolumeSupported;
                    // Holds the distinct PCM bit depths in ascending order, so LastOrDefault is
                    // the deepest one. With fewer than two entries the Supports* check reports
                    // false, because there is nothing to choose between.
                    _supported_max_bitspersample = (from x in _client.SupportedFormats where (x.BitsPerSample > 1) select x.BitsPerSample).OrderBy(x => x).Distinct().ToDataList();
                    // Each PCM rate becomes a multiple of its base family: 88200 / 44100 gives 2,
                    // 96000 is not a multiple of 44100 so 96000 / 48000 gives 2. Both families
                    // fold onto the same multiplier, and rates below 44100 are left out.
                    _supported_pcm_multipliers = (from x in _client.SupportedFormats where ((x.BitsPerSample > 1) && (x.SampleRate >= 44100)) select x.SampleRate % 44100 == 0 ? x.SampleRate / 44100 : x.SampleRate / 48000).OrderBy(x => x).Distinct().ToDataList();
                    // DSD formats are the ones with BitsPerSample == 1. For example, 2822400 /
                    // 44100 gives 64, so the stored value is the raw rate ratio. The limit filter
                    // in SupportedFormats later multiplies it back by 44100.
                    _supported_dsd_multipliers = (from x in _client.SupportedFormats where (x.BitsPerSample == 1) select x.SampleRate % 44100 == 0 ? x.SampleRate / 44100 : x.SampleRate / 48000).OrderBy(x => x).Distinct().ToDataList();
                    // Cached so that SupportedFormats still has data if the client is later
                    // replaced.
                    _lastsupportedformats = _client.SupportedFormats;

                    // The USB suffix is cut from the ALSA long name, so "X at usb-..." becomes
                    // "X". A match at index 0 is left whole.
                    var alsa = Client.OutputInfo.GetOptObject("alsa_device");
                    // Without a USB id, the name from an earlier connect is kept as it was.
                    if(alsa?.GetOptString("usbid") != null)
                    {
                        _bridged_device_name = alsa.GetOptString("longname");
                        if(_bridged_device_name != null)
                        {
                            int at_usb = _bridged_device_name.IndexOf(" at usb", StringComparison.Ordinal);
                            if (at_usb > 0)
                                _bridged_device_name = _bridged_device_name.Substring(0, at_usb);
                        }
                    }

                    // Connecting can expose ALSA data, so bridged product detection is run again
                    // with the fuller autodetect data.
                    _UpdateBridgedProduct();

                    // Connected listeners run before the endpoint is added.
                    OnConnected();

                    // The endpoint is added only for devices the user has enabled.
                    if (_isenabled)
                        _module._AddRaatEndpoint(this, EndpointType.ZalsabexReady);
                    
                    OnChanged();
                    break;
                }

                case ClientState.FailedToConnect:
                {
                    // The connection flag is cleared, but the endpoint is left in place.
                    _isconnected = false;
                    // Attempts start at 1, so the connect is given up after the fifth failure,
                    // when the count reaches MaxConnectIter (6).
                    _connectiter++;

                    if (_connectiter == MaxConnectIter)
                    {
                        Debug.WriteTrace("[raat] [{0}] client connection failed. Giving up", _data.Summary);

                        OnConnectionFailed();
                    }
                    else
                    {
                        Debug.WriteTrace("[raat] [{0}] client connection failed. Retrying in {1}ms", _data.Summary, _connectdelay);

                        // Only the newest scheduled retry may run. A later init or retry bumps
                        // _retryseq and makes this one stale.
                        var retrynum = ((++_retryseq));

                        // The wait uses the current delay. The delay grows only when the timer
                        // fires, just before the next connect.
                        CallingThread.Current.AddOneShotTimer(
                            _connectdelay,
                            () =>
                            {
                                // The timer runs on the thread it was added on, which is checked
                                // again here.
                                _module._state.TransportThread.Check();

                                if (_isdisposed)
                                    return;
                                if (retrynum != _retryseq)
                                    return;

                                // The delay grows by 1.5 times before each retry after the first:
                                // 500, 750, 1125, 1687 ms.
                                _connectdelay = (int)(_connectdelay * 1.5);
                                // A connect without init keeps the attempt count and the grown
                                // delay.
                                _Connect();
                            },
                            null
                            );
                    }

                    break;
                }

                case ClientState.Disconnected:
                {
                    // The endpoint is not removed here. Only the connection flag changes before
                    // the reconnect.
                    _isconnected = false;
                    Debug.WriteTrace("[raat] [{0}] lost client connection. Retrying", _data.Summary);

                    // Listeners run before the new client is made.
                    OnDisconnected();
                    // A dropped connection starts a fresh retry sequence, rather than going on
                    // with the old attempt count.
                    _Connect(true);
                    break;
                }
            }
        }

        /// <summary>
        /// A shallow copy, so lists, the client and the settings handles are shared with the
        /// original.
        /// </summary>
        protected override RaatAudioDevice Copy()
        {
            return (RaatAudioDevice)MemberwiseClone();
        }

        /// <summary>
        /// Replaces the discovery data without reconnecting or publishing the neighborhood again.
        /// The running client keeps the old address, and _endpointid and certification stay as they
        /// were computed at construction.
        /// </summary>
        public void Update(DiscoveryData data)
        {
            WriteBarrier(false);
            _data = data;
            OnChanged();
        }

        /// <summary>
        /// These are plain events, raised synchronously from ev_statechanged on the transport
        /// thread. They are separate from Changed, which goes through FireEvent.
        /// </summary>
        public event Action<RaatAudioDevice> Connected;
        public event Action<RaatAudioDevice> Disconnected;
        public event Action<RaatAudioDevice> ConnectionFailed;

        private void OnConnected()
        {
            // The null check skips the call when there are no subscribers.
            if (Connected != null)
                Connected(this);
        }
        private void OnDisconnected()
        {
            if (Disconnected != null)
                Disconnected(this);
        }
        private void OnConnectionFailed()
        {
            if (ConnectionFailed != null)
                ConnectionFailed(this);
        }

        /// <summary>
        /// Reference equality stops the work when nothing changes, and null clears the endpoint.
        /// Publishing again keeps is_enabled and zone_name in line with the live endpoint.
        /// </summary>
        public void SetEndpoint(Endpoint endpoint)
        {
            if (endpoint == _endpoint)
                return;
            WriteBarrier(false);
            _endpoint = endpoint;
            OnChanged();

            _UpdatePushNeighborhood();
        }

        public override string ToString()
        {
            // VendorModel is used first, with Vendor and Model as the fallback. For example,
            // VendorModel null, Vendor "A", Model "B" and OutputName "Out" give "A B (Out)".
            return $"{_data.VendorModel ?? (_data.Vendor + " " + _data.Model)}{(_data.OutputName == null ? "" : " (" + _data.OutputName + ")")}";
        }

        /// <summary>
        /// ToString reads _data directly, without Read.
        /// </summary>
        public string DescriptiveName => ToString();
        public string SignalPathModel => null;

        public RaatTransportClient Client => _client;

        string RaatAudioDeviceBase.AutoName => _data.AutoName;
        IPAddress RaatAudioDeviceBase.Address => _data.Address;
        /// <summary>
        /// Goes through Read, unlike the AutoName and Address members above.
        /// </summary>
        string RaatAudioDeviceBase.UniqueId => Read(self => self._data.UniqueId);

        /// <summary>
        /// Always the value computed in the constructor.
        /// </summary>
        public Sooid EndpointId => _endpointid;

        public DiscoveryData DiscoveryData => _data;
        public bool IsPrivate => false;
        public Guid? PrivateToMachineId => null;

        public string RaatUniqueId => Read(self => self._data.UniqueId);
        public EndpointType EndpointType => EndpointType.ZalsabexReady;
        public string Name => DescriptiveName;
        public string IPAddress => Read(self => self._data.Address.ToString());
        public int Port => Read(self => self._data.Port);

        internal string InternalModel => _data.Model;

        public string VendorModel => Read(self => self._data.VendorModel);
        public string Vendor => Read(self => self._data.Vendor);
        public string Model => Read(self => self._data.Model);
        public string OutputName => Read(self => self._data.OutputName);
        public string Serial => Read(self => self._data.Serial);
        public string RaatVersion => Read(self => self._data.RaatVersion);
        public string Version => Read(self => self._data.Version);
        public string ConfigUrl => Read(self => self._data.ConfigUrl);

        public bool IsEnabled => Read(self => self._isenabled);
        Api.Endpoint Api.RaatAudioDevice.Endpoint => Read(self => self._endpoint);

        /// <summary>
        /// Read without Read, unlike the interface member above.
        /// </summary>
        public Endpoint Endpoint => _endpoint;

        /// <summary>
        /// Inverts the certification computed at construction. Enable uses it to decide whether the
        /// allow bits must be checked.
        /// </summary>
        public bool IsNotCertified => Read(self => !self._iscertified);

        public MQACapabilities? MQACapabilities
        {
            get
            {
                // _client may be null, and then the value comes from the product entries. A value
                // the client reports always wins.
                var client = _client?.ReportedMQACapabilities;
                if (client.HasValue)
                    return _client.ReportedMQACapabilities;

                // MQA capabilities come from the first source that has them: what the client
                // reports, then the player's "raat" product entry, then the bridged product's
                // "usb" entry.
                var product = _product?.Json?.GetOptObject("raat");
                if (product != null)
                {
                    var mqa_renderer = product.GetOptBool("has_mqa_renderer");
                    var mqa_core_decoder = product.GetOptBool("has_mqa_decoder");
                    // If a flag is present but false, the search falls through to the next source.
                    if (mqa_renderer.HasValue || mqa_core_decoder.HasValue)
                    {
                        // Both flags true gives the combined value, and one true flag gives the
                        // matching single value. For example, a renderer flag of true with no
                        // decoder flag gives Renderer.
                        if (mqa_renderer == true && mqa_core_decoder == true)
                            return Eldelin.Broker.Transport.MQACapabilities.CoreDecoderAndRenderer;
                        else if (mqa_renderer == true)
                            return Eldelin.Broker.Transport.MQACapabilities.Renderer;
                        else if (mqa_core_decoder == true)
                            return Eldelin.Broker.Transport.MQACapabilities.CoreDecoder;
                    }
                }

                // The bridged product is checked only after the player's own entry gives nothing.
                var bridged = _bridged_product?.Json?.GetOptObject("usb");
                if (bridged != null)
                {
                    var mqa_renderer = bridged.GetOptBool("has_mqa_renderer");
                    var mqa_core_decoder = bridged.GetOptBool("has_mqa_decoder");
                    if (mqa_renderer.HasValue || mqa_core_decoder.HasValue)
                    {
                        if (mqa_renderer == true && mqa_core_decoder == true)
                            return Eldelin.Broker.Transport.MQACapabilities.CoreDecoderAndRenderer;
                        else if (mqa_renderer == true)
                            return Eldelin.Broker.Transport.MQACapabilities.Renderer;
                        else if (mqa_core_decoder == true)
                            return Eldelin.Broker.Transport.MQACapabilities.CoreDecoder;
                    }
                }

                // Null when no source has either flag set to true.
                return null;
            }
        }

        //
        // Audio Device Setup
        //


        public AudioDeviceCommonConfig CommonConfig { get { return _commonconfig; } }

        Api.AudioDeviceCommonConfig Api.RaatAudioDevice.CommonConfig { get { return _commonconfig; } }

        /// <summary>
        /// Reads _isenabled directly, without Read.
        /// </summary>
        public bool IsUserEnabled => _isenabled;
        public bool IsConnected => _isconnected;

        public void BeginSetup(ResultCallback<AudioDeviceSetup> cb_result)
        {
            // Delegates with the default parameters.
            BeginSetup(BeginSetupParameters.Default, cb_result);
        }

        public void BeginSetup(BeginSetupParameters ps, ResultCallback<AudioDeviceSetup> cb_result)
        {
            Post(clientcx =>
            {
                // The Setup takes its originals from the device fields while this posted action
                // runs.
                var setup = new Setup(this);
                clientcx.Post(() => cb_result(setup));
            });
        }

        /// <summary>
        /// The Bit handles are fetched once for the class. Their values are read on each call to
        /// the getters below.
        /// </summary>
        private static Bit __bit_buffersize = Bits.Get("zalsabex.broker.raat_buffer_size");
        private static Bit __bit_ready_threshold = Bits.Get("zalsabex.broker.raat_ready_threshold");

        /// <summary>
        /// Stages edits without touching the device until CommitImp. Each setting keeps an original
        /// and a new value. The nullable limits also keep an edited flag, because null is itself a
        /// valid new value meaning no limit. Getters show the new value when edited, otherwise the
        /// original.
        /// </summary>
        public class Setup : AudioDeviceSetupBase<Setup, RaatAudioDevice>
        {
            private bool _orig_disablevolume;
            private bool? _new_disablevolume;

            private double _orig_resyncdelay;
            private double? _new_resyncdelay;

            /// <summary>
            /// This holds the effective value, either the saved limit or the highest supported one,
            /// so it is never null.
            /// </summary>
            private int _orig_maxsampleratemultiplier;
            /// <summary>
            /// Tells a limit cleared to null apart from one that was never touched. Only edited
            /// limits are copied when committing.
            /// </summary>
            private bool _edited_maxsampleratemultiplier;
            private int? _new_maxsampleratemultiplier;

            private int _orig_maxdsdsampleratemultiplier;
            private bool _edited_maxdsdsampleratemultiplier;
            private int? _new_maxdsdsampleratemultiplier;

            private int _orig_maxbitspersample;
            private bool _edited_maxbitspersample;
            private int? _new_maxbitspersample;

            private double _orig_syncadjustment;
            private double? _new_syncadjustment;

            private int? _orig_clockmasterpriority;
            private bool _edited_clockmasterpriority;
            private int? _new_clockmasterpriority;

            private string _orig_bridged_product_override;
            private bool _edited_bridged_product_override;
            private string _new_bridged_product_override;
            /// <summary>
            /// Computed in UpdateImp from the staged override.
            /// </summary>
            private Eldelin.Broker.Api.Product _bridged_product;

            public override bool AlwaysExclusiveMode => true;

            /// <summary>
            /// Reads the device fields directly, without Read.
            /// </summary>
            public Setup(RaatAudioDevice device)
                : base(device._module, device)
            {
                _orig_disablevolume = _device._isdisablevolume;
                _orig_resyncdelay = _device._resyncdelay;
                // If no limit is saved, the original value shows the highest supported multiplier.
                // When the supported list is empty, this is 0.
                _orig_maxsampleratemultiplier = _device._maxsampleratemultiplier ?? _device._supported_pcm_multipliers.LastOrDefault();
                // Follows the same fallback as the PCM value: the saved limit, else the highest
                // supported rate, else 0.
                _orig_maxdsdsampleratemultiplier = _device._maxdsdsampleratemultiplier ?? _device._supported_dsd_multipliers.LastOrDefault();
                _orig_maxbitspersample = _device._maxbitspersample ?? _device._supported_max_bitspersample.LastOrDefault();
                _orig_syncadjustment = _device._syncadjustment;
                _orig_clockmasterpriority = _device._clockmasterpriority;
                _orig_bridged_product_override = _device._bridged_product_override;
            }

            /// <summary>
            /// Works out the bridged product for the staged override, so a product can be shown
            /// before it is committed.
            /// </summary>
            protected override void UpdateImp()
            {
                var current_bridged_product_override = _edited_bridged_product_override ? _new_bridged_product_override : _orig_bridged_product_override;
                if (current_bridged_product_override is not null)
                {
                    _device._module.DeviceDb.TryGetProduct(current_bridged_product_override, out _bridged_product);
                }
                else
                {
                    // Without an override, the three-argument Autodetect runs against the device's
                    // current chain.
                    _device._module.DeviceDb.Autodetect(_device.AutodetectData, out Product product, out Product bridged);
                    // This keeps the primary product only when a bridged product is also detected;
                    // otherwise the result is null.
                    _bridged_product = bridged != null ? product : null;
                }
            }

            protected override bool HasUnsavedChanges
            {
                get
                {
                    // A field that was never edited falls back to its original value, so it never
                    // counts as a change.
                    if ((_new_disablevolume ?? _orig_disablevolume) != _orig_disablevolume)
                        return true;
                    // Suppose no limit is saved and the highest supported value is 4, so the
                    // original is 4. Editing to null shows 4, which is no change. Editing to 2
                    // shows 2, which counts as a change.
                    if (MaxSampleRateMultiplier != _orig_maxsampleratemultiplier)
                        return true;
                    if (MaxDsdSampleRateMultiplier != _orig_maxdsdsampleratemultiplier)
                        return true;
                    if (MaxBitsPerSample != _orig_maxbitspersample)
                        return true;
                    if ((_new_resyncdelay ?? _orig_resyncdelay) != _orig_resyncdelay)
                        return true;
                    if ((_new_syncadjustment ?? _orig_syncadjustment) != _orig_syncadjustment)
                        return true;
                    // The nullable values are compared as they are, so a priority cleared to null
                    // while the original was null is no change.
                    if (RAAT_ClockMasterPriority != _orig_clockmasterpriority)
                        return true;

                    // The compare is by string value, so staging the same product id again is no
                    // change.
                    return (_edited_bridged_product_override ? _new_bridged_product_override : _orig_bridged_product_override) != _orig_bridged_product_override;
                }
            }

            /// <summary>
            /// A bridged product can be chosen only if the last connect found an ALSA device with a
            /// USB id.
            /// </summary>
            public override bool SupportsBridgedProduct => _device._bridged_device_name != null;
            public override Eldelin.Broker.Api.Product BridgedProduct => Read(self => self._bridged_product);
            /// <summary>
            /// The value must be this layer's Product, because of the cast. A null product is
            /// staged as an empty string.
            /// </summary>
            public override void SetBridgedProduct(Eldelin.Broker.Api.Product value, ResultCallback cb_result)
            {
                Post(clientcx =>
                {
                    Dirty();
                    _edited_bridged_product_override = true;
                    if (value != null)
                        _new_bridged_product_override = ((Product)value).ProductId;
                    else
                        _new_bridged_product_override = "";
                    clientcx.Post(() => cb_result(Status.Success));
                });
            }

            protected override bool SupportsVolumeControl
            {
                get { return true; }
            }

            protected override DataList<Api.AudioDeviceVolumeControl> SupportedVolumeControls
            {
                // Offers exactly two options, and "fixed" stands for disabled device volume.
                get { return new List<Api.AudioDeviceVolumeControl>() { new AudioDeviceVolumeControl("device"), new AudioDeviceVolumeControl("fixed") }.ToDataList<Api.AudioDeviceVolumeControl>(); }
            }

            protected override Api.AudioDeviceVolumeControl VolumeControl
            {
                get { return Read(self => ((self._new_disablevolume ?? self._orig_disablevolume) ? new AudioDeviceVolumeControl("fixed") : new AudioDeviceVolumeControl("device"))); }
            }

            protected override void SetVolumeControl(Api.AudioDeviceVolumeControl value)
            {
                Post(() =>
                {
                    Dirty();
                    // Any type other than "fixed" stages device volume, meaning disable volume is
                    // false.
                    _new_disablevolume = value.Type == "fixed";
                });
            }

            public override bool SupportsResyncDelay
            {
                get { return true; }
            }

            public override double ResyncDelay
            {
                get { return Read(self => self._new_resyncdelay ?? self._orig_resyncdelay); }
            }

            /// <summary>
            /// The delay is staged and reported through clientcx. It reaches the device only when
            /// committed.
            /// </summary>
            public override void SetResyncDelay(double delay, ResultCallback cb_result)
            {
                Post(clientcx =>
                {
                    Dirty();

                    _new_resyncdelay = delay;
                    clientcx.Post(() => cb_result(Status.Success));
                });
            }

            public override bool SupportsMaxSampleRateMultiplier
            {
                // The Setup support checks read the device's lists directly, without Read.
                get { return _device._supported_pcm_multipliers.Count > 1; }
            }

            public override DataList<int> SupportedMaxSampleRateMultipliers
            {
                get { return _device._supported_pcm_multipliers; }
            }

            public override int? MaxSampleRateMultiplier
            {
                get
                {
                    // If the limit was cleared (edited to null), the highest supported value is
                    // shown. That way clearing reads the same as the unlimited default and does
                    // not count as an unsaved change.
                    return Read(self => self._edited_maxsampleratemultiplier ? self._new_maxsampleratemultiplier ?? _device._supported_pcm_multipliers.LastOrDefault() : self._orig_maxsampleratemultiplier);
                }
            }

            /// <summary>
            /// Marks the limit as edited even when the value is null, so committing clears the
            /// stored limit. The callback runs inside the posted action itself, not through a
            /// client context.
            /// </summary>
            public override void SetMaxSampleRateMultiplier(int? value, ResultCallback cb_result)
            {
                Post(() =>
                {
                    Dirty();
                    _edited_maxsampleratemultiplier = true;
                    _new_maxsampleratemultiplier = value;
                    cb_result(Status.Success);
                });
            }

            public override bool SupportsMaxDsdSampleRateMultiplier
            {
                get { return _device._supported_dsd_multipliers.Count > 1; }
            }

            public override DataList<int> SupportedMaxDsdSampleRateMultipliers
            {
                get { return _device._supported_dsd_multipliers; }
            }

            public override int? MaxDsdSampleRateMultiplier
            {
                get
                {
                    // Follows the same display rule as MaxSampleRateMultiplier above.
                    return Read(self => self._edited_maxdsdsampleratemultiplier ? self._new_maxdsdsampleratemultiplier ?? self._device._supported_dsd_multipliers.LastOrDefault() : self._orig_maxdsdsampleratemultiplier);
                }
            }

            public override void SetMaxDsdSampleRateMultiplier(int? value, ResultCallback cb_result)
            {
                Post(() =>
                {
                    Dirty();
                    _edited_maxdsdsampleratemultiplier = true;
                    _new_maxdsdsampleratemultiplier = value;
                });
            }

            public override bool SupportsMaxBitsPerSample
            {
                get { return _device._supported_max_bitspersample.Count > 1; }
            }

            public override DataList<int> SupportedMaxBitsPerSample
            {
                get { return _device._supported_max_bitspersample; }
            }

            public override int? MaxBitsPerSample
            {
                get { return Read(self => self._edited_maxbitspersample ? self._new_maxbitspersample ?? _device._supported_max_bitspersample.LastOrDefault() : self._orig_maxbitspersample); }
            }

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

            public override bool RAAT_SupportsClockMasterPriority
            {
                get { return true; }
            }

            public override int? RAAT_ClockMasterPriority
            {
                // The edited flag lets a priority cleared to null show as null instead of the
                // original.
                get { return Read(self => self._edited_clockmasterpriority ? self._new_clockmasterpriority : self._orig_clockmasterpriority); }
            }

            public override void RAAT_SetClockMasterPriority(int? value, ResultCallback cb_result)
            {
                Post(() =>
                {
                    Dirty();
                    _edited_clockmasterpriority = true;
                    _new_clockmasterpriority = value;
                });
            }

            public override bool RAAT_SupportsSyncAdjustment
            {
                get { return true; }
            }

            public override double? RAAT_SyncAdjustment
            {
                // An unset staged value shows the original.
                get { return Read(self => self._new_syncadjustment ?? self._orig_syncadjustment); }
            }

            public override void RAAT_SetSyncAdjustment(double? value, ResultCallback cb_result)
            {
                Post(() =>
                {
                    Dirty();
                    _new_syncadjustment = value;
                });
            }

            /// <summary>
            /// Stages defaults without touching the device. Each limit is set to edited-to-null,
            /// which committing turns into deleted keys. The bridged override is not reset here.
            /// </summary>
            protected override void RestoreDefaultsImp(ResultCallback cb_result)
            {
                // False means device volume. A resync delay of 0.0 is deleted from storage when
                // saved.
                _new_disablevolume = false;
                _new_resyncdelay = 0.0;

                _edited_maxsampleratemultiplier = true;
                _new_maxsampleratemultiplier = null;

                _edited_maxbitspersample = true;
                _new_maxbitspersample = null;

                _edited_maxdsdsampleratemultiplier = true;
                _new_maxdsdsampleratemultiplier = null;

                // Null here leaves the committed sync adjustment unchanged, unlike the other
                // fields, which restore their defaults.
                _new_syncadjustment = null;

                _edited_clockmasterpriority = true;
                _new_clockmasterpriority = null;

                cb_result(Status.Success);
            }

            /// <summary>
            /// Checks the staged bridged product's "usb" entry first, then the device's own live
            /// chain.
            /// </summary>
            protected override MQACapabilities? DefaultMQACapabilities
            {
                get
                {
                    // The staged product is cast to this layer's Product before its JSON is read.
                    var bridged = ((Product)_bridged_product)?.Json?.GetOptObject("usb");
                    if (bridged != null)
                    {
                        var mqa_renderer = bridged.GetOptBool("has_mqa_renderer");
                        var mqa_core_decoder = bridged.GetOptBool("has_mqa_decoder");
                        if (mqa_renderer.HasValue || mqa_core_decoder.HasValue)
                        {
                            if (mqa_renderer == true && mqa_core_decoder == true)
                                return Eldelin.Broker.Transport.MQACapabilities.CoreDecoderAndRenderer;
                            else if (mqa_renderer == true)
                                return Eldelin.Broker.Transport.MQACapabilities.Renderer;
                            else if (mqa_core_decoder == true)
                                return Eldelin.Broker.Transport.MQACapabilities.CoreDecoder;
                        }
                    }
                    return _device.MQACapabilities;
                }
            }


            protected override void CommitImp(ResultCallback cb_result)
            {
                // All edits are applied inside one write barrier. After that the output restarts
                // once, listeners are notified, and the settings are saved.
                _device.WriteBarrier(false);

                // A nullable staged value is applied only when it was set, so a field that was
                // never edited keeps the device's value.
                if (_new_disablevolume != null)
                {
                    _device._isdisablevolume = (bool)_new_disablevolume;
                }
                if (_new_resyncdelay != null)
                {
                    _device._resyncdelay = (double)_new_resyncdelay;
                }
                // For the flagged limits, the edited flag decides, so an edit to null is committed
                // as no limit.
                if (_edited_maxsampleratemultiplier)
                {
                    _device._maxsampleratemultiplier = _new_maxsampleratemultiplier;
                }
                if (_edited_maxbitspersample)
                {
                    _device._maxbitspersample = _new_maxbitspersample;
                }
                if (_edited_maxdsdsampleratemultiplier)
                {
                    _device._maxdsdsampleratemultiplier = _new_maxdsdsampleratemultiplier;
                }
                if (_new_syncadjustment != null)
                {
                    _device._syncadjustment = (double)_new_syncadjustment;
                }
                if (_edited_clockmasterpriority)
                {
                    _device._clockmasterpriority = _new_clockmasterpriority;
                }
                // An empty string staged by clearing is committed as it is, not as null.
                if(_edited_bridged_product_override)
                {
                    _device._bridged_product_override = _new_bridged_product_override;
                }
                // Restart comes before save. The saved bridged override is then applied again
                // inside _SaveSettings.
                _device._Restart();
                // Listeners run after the restart is scheduled, and before storage is written.
                _device.OnChanged();
                _device._SaveSettings();

                // The callback is called directly on the current thread.
                cb_result(Status.Success);
            }
        }

        /// <summary>
        /// Returns a fixed minimum output delay for three vendor cases, and 0 for every other
        /// player. Vendor names are compared exactly and are case-sensitive. The sample rate
        /// matters only in the third case.
        /// </summary>
        public long GetMinOutputDelay(int samplerate)
        {
            if (_data.Vendor == "NAD" || _data.Vendor == "Bluesound")
            {
                // The first two vendors get this value at every sample rate.
                return 150000000;
            }
            else if (_data.Vendor == "Data Conversion Systems Ltd" && !IsDcsAlsaDevice)
            {
                return 600000000;
            }
            else if (_data.Vendor == "Naim Audio" && _data.Model.Contains("Uniti"))
            {
                // 352800 * 8 is 2822400. That rate gets the shorter delay, along with anything up
                // to 192000.
                if (samplerate <= 192000 || samplerate == 352800 * 8)
                    return 650000000;
                else
                    return 750000000;
            }

            return 0;
        }

        /// <summary>
        /// True only when the live client reports an ALSA device entry. Any exception is logged and
        /// counts as false.
        /// </summary>
        private bool IsDcsAlsaDevice
        {
            get
            {
                try
                {
                    // A missing client or output info counts as not ALSA, through the catch.
                    var alsa = _client.OutputInfo.GetOptObject("alsa_device");
                    return (alsa != null);
                }
                catch (Exception e)
                {
                    Debug.WriteWarning("while trying to determine IsDcsAlsaDevice: " + e);
                }

                return false;
            }
        }

        public double GetRequestedBufferSize(int samplerate)
        {
            // This vendor's own players get fixed buffers, 4 s below 352800 and 2 s at or above
            // it. Its ALSA-bridged devices use the default instead.
            if (_data.Vendor == "Data Conversion Systems Ltd" && !IsDcsAlsaDevice)
            {
                if (samplerate < 352800)
                {
                    // Below 352800, for example at 192000, the buffer is 4.0.
                    Debug.WriteDebug("[transport/raat] engaged dCS workaround: buffersize=4s");
                    return 4.0;
                }
                else
                {
                    Debug.WriteDebug("[transport/raat] engaged dCS workaround: buffersize=2s");
                    return 2.0;
                }
            }

            // Defaults to 5 seconds unless the bit overrides it.
            return __bit_buffersize.GetDouble(5.0);
        }

        /// <summary>
        /// Returns the fraction of the buffer that must fill before the output is ready.
        /// </summary>
        public double GetReadyThreshold(int samplerate)
        {
            if (_data.Vendor == "Data Conversion Systems Ltd" && !IsDcsAlsaDevice)
            {
                Debug.WriteDebug("[transport/raat] engaged dCS workaround: readythreshold=0.45");
                // This fixed value applies in the same vendor case as the fixed buffers above.
                return 0.45;
            }

            // This is a fraction of the buffer, for example 2.25 / 5.0 = 0.45. It is capped at
            // 0.95 for small buffers.
            var ret = __bit_ready_threshold.GetDouble(2.25) / GetRequestedBufferSize(samplerate);
            // For example, a buffer bit of 2.0 gives 2.25 / 2.0 = 1.125, which is capped to 0.95.
            if (ret > 0.95)
                ret = 0.95;
            return ret;
        }

        /// <summary>
        /// One static event is shared by all devices. FireEvent below passes the instance that
        /// changed, so handlers can tell the devices apart.
        /// </summary>
        private static Event<Action<Api.RaatAudioDevice>> ChangedEvent = new Event<Action<Api.RaatAudioDevice>>();

        protected void OnChanged()
        {
            // Called after each change to state and before settings are saved, so listeners may
            // see values that are not yet stored.
            FireEvent(ChangedEvent, h => h(this));
        }

        public event Action<Api.RaatAudioDevice> Changed
        {
            // Handlers are kept in the shared static event through AddHandler and RemoveHandler.
            add { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }
    }
}
