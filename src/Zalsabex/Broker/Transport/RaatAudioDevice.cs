/*
 * Represents one discovered network audio device and manages its connection, its per-device
 * settings and its endpoint. It owns a RaatTransportClient, reconnecting with a growing delay
 * after failed attempts and starting over after a dropped connection; events from any client other
 * than the current one are ignored. On connect it derives the sample-rate multipliers and bit
 * depths the device offers, and SupportedFormats filters the reported formats by the user's
 * limits. Settings persist under keys built from EndpointId. Each change calls WriteBarrier,
 * restarts the endpoint through the module, raises Changed and saves. The nested Setup collects
 * edits and applies them together in CommitImp.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Base;
using Zalsabex;
using Zalsabex.Audio;
using Zalsabex.Audio.Raat;
using Zalsabex.BitsManagement;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using MusicDb;
using Zalsabex.JSONExtensions;
using Eldelin;
using Debug = Eldelin.Debug;
using Zalsabex.Broker.Audio;

namespace Zalsabex.Broker.Transport
{
    /// <summary>
    /// A RAAT audio device.
    /// </summary>
    public class RaatAudioDevice : SharedObject<RaatAudioDevice, TransportThread>, IDisposable, Zalsabex.Broker.Api.RaatAudioDevice, Zalsabex.Broker.Api.AudioDevice, RaatAudioDeviceBase, IAudioDevice, IComparable<RaatAudioDevice>
    {
        /// <summary>
        /// Both bits are read at call time, so changing them affects the next buffer or threshold
        /// request; without them the code uses 5 and 2.25.
        /// </summary>
        private static readonly Bit __bit_buffersize = Bits.Get("zalsabex.broker.raat_buffer_size");
        private static readonly Bit __bit_ready_threshold = Bits.Get("zalsabex.broker.raat_ready_threshold");

        private static readonly Event<Action<Zalsabex.Broker.Api.RaatAudioDevice>> ChangedEvent = new Event<Action<Zalsabex.Broker.Api.RaatAudioDevice>>();

        public event Action<Zalsabex.Broker.Api.RaatAudioDevice> Changed
        {
            add { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }

        protected readonly Module _module;

        /// <summary>
        /// Derived once in the constructor from UniqueId; Update with new discovery data does not
        /// recompute it.
        /// </summary>
        private readonly Sooid _endpointid;
        private DiscoveryData _data;
        private Endpoint _endpoint;
        private RaatTransportClient _client;
        private bool _isdisposed;

        /// <summary>
        /// Attempt number and the delay before the next retry; _Connect(true) resets them to 1 and
        /// FirstConnectDelay.
        /// </summary>
        private int _connectiter;
        private int _connectdelay;

        private bool _isconnected;

        private bool _isenabled;
        /// <summary>
        /// True once a stored enabled flag exists or Enable or _Disable has saved one; EnableOnce
        /// refuses to act while it is set.
        /// </summary>
        private protected bool _isenabled_exists;
        private bool _iscertified;
        private bool _isvolumesupported;
        private AudioDeviceCommonConfig _commonconfig;
        private Product _product;
        private Product _bridged_product;
        private string _bridged_device_name;
        /// <summary>
        /// The last format list the client reported, kept so SupportedFormats still has data while
        /// no client exists.
        /// </summary>
        private IList<StreamFormat> _lastsupportedformats;

        /// <summary>
        /// The three capability lists start empty and are filled on each Connected state. The
        /// Supports properties need more than one entry, so before the first connection none of
        /// those settings is offered.
        /// </summary>
        private DataList<int> _supported_dsd_multipliers = EmptyDataList<int>.Instance;

        private DataList<int> _supported_pcm_multipliers = EmptyDataList<int>.Instance;

        private DataList<int> _supported_max_bitspersample = EmptyDataList<int>.Instance;

        public int CompareTo(RaatAudioDevice other)
        {
            // Orders devices by VendorModel, then by UniqueId, both compared ordinally;
            // string.Compare ranks a null string before any non-null one.
            int x = string.Compare(_data.VendorModel, other._data.VendorModel,
                StringComparison.Ordinal);
            if (x != 0)
                return x;

            x = string.Compare(_data.UniqueId, other._data.UniqueId,
                StringComparison.Ordinal);

            return x;
        }

        /// <summary>
        /// Delay in ms before the first retry, and the attempt number at which retrying stops.
        /// </summary>
        private const int FirstConnectDelay = 500;
        private const int MaxConnectIter = 6;

        private IList<Product> _bridged_product_candidates = Array.Empty<Product>();

        private EldelinSettings _setting_output_maxdsdsampleratemultiplier;

        private int? _maxdsdsampleratemultiplier;

        private EldelinSettings _setting_output_maxsampleratemultiplier;

        private int? _maxsampleratemultiplier;

        private EldelinSettings _setting_output_maxbitspersample;

        private int? _maxbitspersample;

        private EldelinSettings _setting_output_resyncdelay;

        private double _resyncdelay;

        private EldelinSettings _setting_output_clockmasterpriority;

        private int? _clockmasterpriority;

        private EldelinSettings _setting_output_syncadjustment;
        private double _syncadjustment;

        private EldelinSettings _setting_output_disablevolume;
        private bool _isdisablevolume;

        private EldelinSettings _setting_output_bridged_product_override;
        private string _bridged_product_override;

        /// <summary>
        /// Incremented by every fresh connect and every scheduled retry; a retry timer acts only if
        /// the value it captured is still current.
        /// </summary>
        private int _retryseq;

        /// <summary>
        /// Empty until a connection reports interfaces, so SupportsWakeup is false until then.
        /// </summary>
        private IList<string> _wolginterfaces = Array.Empty<string>();

        public RaatAudioDevice(Module module, DiscoveryData data)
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
            Debug.WriteInfo("[raat]     Capabilities:    {0}",
                new JList(data.Capabilities).ToOneLine());

            Guid uuid;
            // A UniqueId that parses as a GUID is used directly; any other string is turned into a
            // GUID by StringHash.StringToGuid. Either way the id is wrapped in a Sooid.
            if (Guid.TryParse(_data.UniqueId, out uuid))
            {
                _endpointid = new Sooid(23, uuid);
            }
            else
            {
                _endpointid = new Sooid(23,
                    StringHash.StringToGuid(_data.UniqueId));
            }

            _isenabled_exists = _module.Config.RaatIsEnabledExists(EndpointId);
            _isenabled = _module.Config.LoadRaatIsEnabled(EndpointId);

            _iscertified = _module.DeviceDb.IsZalsabexReady(data.Vendor, data.Model);

            // Every key is "raat_" plus the encoded endpoint id plus a suffix, so a device
            // rediscovered with the same UniqueId finds its old settings.
            _setting_output_disablevolume = new EldelinSettings("raat_" + _endpointid.Encode() + "_isdisablevolume");
            _setting_output_maxsampleratemultiplier = new EldelinSettings("raat_" + _endpointid.Encode() + "_maxsampleratemultiplier");
            _setting_output_maxbitspersample = new EldelinSettings("raat_" + _endpointid.Encode() + "_maxbitspersample");
            _setting_output_maxdsdsampleratemultiplier = new EldelinSettings("raat_" + _endpointid.Encode() + "_maxdsdsampleratemultiplier");
            _setting_output_resyncdelay = new EldelinSettings("raat_" + _endpointid.Encode() + "_resyncdelay");
            _setting_output_clockmasterpriority = new EldelinSettings("raat_" + _endpointid.Encode() + "_clockmasterpriority");
            _setting_output_syncadjustment = new EldelinSettings("raat_" + _endpointid.Encode() + "_syncadjustment");

            _isdisablevolume = _setting_output_disablevolume.Bool;
            // An absent setting loads as null, which means no limit; an absent sync adjustment
            // loads as 0.
            _maxsampleratemultiplier = _setting_output_maxsampleratemultiplier.Exists ? _setting_output_maxsampleratemultiplier.Int : (int?)null;
            _maxbitspersample = _setting_output_maxbitspersample.Exists ? _setting_output_maxbitspersample.Int : (int?)null;
            _maxdsdsampleratemultiplier = _setting_output_maxdsdsampleratemultiplier.Exists ? _setting_output_maxdsdsampleratemultiplier.Int : (int?)null;
            _resyncdelay = _setting_output_resyncdelay.Double;
            _syncadjustment = _setting_output_syncadjustment.Exists ? _setting_output_syncadjustment.Double : 0;
            _clockmasterpriority = _setting_output_clockmasterpriority.Exists ? _setting_output_clockmasterpriority.Int : (int?)null;

            _commonconfig = new AudioDeviceCommonConfig(module, this);

            // Runs while Endpoint is still null, so the first neighborhood entry reports
            // is_enabled false and no zone name.
            _UpdatePushNeighborhood();

            _setting_output_bridged_product_override = new EldelinSettings("raat_" + Sooid.Encode(EndpointId) + "_bridged_product_override");
            _bridged_product_override = _setting_output_bridged_product_override.Exists ? _setting_output_bridged_product_override.String : null;

            // At construction Client is null, so AutodetectData has no local USB entry. Until a
            // connection exists, a bridged product can come only from a stored override.
            _module.DeviceDb.Autodetect(AutodetectData, out _product);
            _UpdateBridgedProduct();
        }

        private void _UpdateBridgedProduct()
        {
            // Re-reads the stored override on every call, so a value just saved by _SaveSettings
            // takes effect here. With no override and no USB entry in AutodetectData, neither out
            // field is touched and earlier values remain.
            _bridged_product_override = _setting_output_bridged_product_override.Exists ? _setting_output_bridged_product_override.String : null;

            if (_bridged_product_override != null)
            {
                _module.DeviceDb.TryGetProduct(_bridged_product_override, out _bridged_product);
            }
            else
            {
                if (AutodetectData.Next != null)
                    _module.DeviceDb.AutodetectFull(AutodetectData.Next, out _bridged_product, out _bridged_product_candidates);
            }
        }

        public bool OverrideProduct
        {
            get { return true; }
        }

        public Product OverrideBridgeProductValue
        {
            // While a bridged product is known, the device's own product is reported as the
            // bridge, and OverrideProductValue reports the bridged one; otherwise there is no
            // bridge value and the device's own product is used.
            get { return _bridged_product == null ? null : _product; }
        }

        public Product OverrideProductValue
        {
            get { return _bridged_product == null ? _product : _bridged_product; }
        }

        public string BridgedProductState
        {
            get {
                // "exact_match" when a bridged product was resolved, "candidate_match" when
                // autodetection produced only candidates, otherwise "none".
                return Read(self => self._bridged_product != null ? "exact_match"
                    : self._bridged_product_candidates.Count > 0 ? "candidate_match"
                    : "none");
            }
        }

        public string UniqueId
        {
            get { return _data.UniqueId; }
        }

        public string PushDeviceId
        {
            get { return $"roonready/{_data.UniqueId}"; }
        }

        private void _UpdatePushNeighborhood()
        {
            Zalsabex.DeviceMap map = Zalsabex.DeviceMap.Instance;

            // Publishes the device to DeviceMap under a type and id pair; Dispose removes it using
            // the same prefix-and-UniqueId key that PushDeviceId returns.
            DeviceMap.Device local_device = new Zalsabex.DeviceMap.Device()
            {
                Type = "roonready",
                Id = _data.UniqueId,
            };

            // is_enabled and zone_name come from Endpoint, which is why SetEndpoint calls this
            // again after every change.
            local_device.Information =
            new JDictionary
            {
                { "version", _data.Version },
                { "raat_version", _data.RaatVersion },
                { "vendor", _data.Vendor },
                { "model", _data.Model },
                { "serial", _data.Serial },
                { "output_name", _data.OutputName },
                { "ips", new JList { _data.Address.ToString() } },

                { "is_enabled", Endpoint != null },
                { "zone_name", Endpoint != null ? Endpoint.ComputedName ?? "" : null }
            };

            // Update neighborhood right away
            map.ChangeNeighborhood(null, null, null, local_device, null);
        }


        /// <summary>
        /// The product information.
        /// </summary>
        public Zalsabex.Broker.Api.Product Product
        {
            get { return Read(self => self._product); }
        }

        /// <summary>
        /// The bridged product information, if the device is bridged to a USB DAC.
        /// </summary>
        public Zalsabex.Broker.Api.Product BridgedProduct
        {
            get { return Read(self => self._bridged_product); }
        }

        public string ProductState
        {
            get { return Read(self => self._product != null ? "exact_match" : "none"); }
        }

        /// <summary>
        /// The device name for a bridged device.
        /// </summary>
        public string BridgedDeviceName
        {
            get { return Read(self => self._bridged_device_name); }
        }

        /// <summary>
        /// The entries we will consider when autodetecting the device.
        /// </summary>
        public DeviceAutodetectData AutodetectData
        {
            get
            {
                // Builds a chain of up to two entries: the device's own vendor and model, followed
                // by a local USB entry. The USB entry exists only when the connected client's
                // output info has an alsa_device object, and it carries that object's name,
                // longname and usbid.
                DeviceAutodetectData usb = null;
                if (Client != null)
                {
                    object alsadevice = Client.OutputInfo.GetOptObject("alsa_device");

                    if (alsadevice != null)
                    {
                        usb = new DeviceAutodetectData()
                        {
                            Type = DeviceAutodetectType.Local,
                            Vendor = null,
                            Model = alsadevice.GetOptString("name"),
                            DescriptiveName = alsadevice.GetOptString("longname"),
                            UsbId = alsadevice.GetOptString("usbid")
                        };
                    }
                }

                return new DeviceAutodetectData()
                {
                    Type = DeviceAutodetectType.ZalsabexReady,
                    Vendor = _data.Vendor,
                    Model = _data.Model,
                    Next = usb
                };
            }
        }

        /// <summary>
        /// Each setting is written only while the device supports it; an unsupported setting keeps
        /// whatever was stored before. A setting at its default (false, null or 0) is deleted
        /// instead of stored, which matches the constructor reading an absent key as the default.
        /// </summary>
        private void _SaveSettings()
        {
            if (SupportsDisableVolume)
            {
                if (_isdisablevolume) _setting_output_disablevolume.Bool = true;
                else _setting_output_disablevolume.Delete();
            }

            if (SupportsMaxSampleRateMultiplier)
            {
                if (_maxsampleratemultiplier != null) _setting_output_maxsampleratemultiplier.Int = (int)_maxsampleratemultiplier;
                else _setting_output_maxsampleratemultiplier.Delete();
            }

            if (SupportsMaxBitsPerSample)
            {
                if (_maxbitspersample != null) _setting_output_maxbitspersample.Int = (int)_maxbitspersample;
                else _setting_output_maxbitspersample.Delete();
            }

            if (SupportsMaxDsdSampleRateMultiplier)
            {
                if (_maxdsdsampleratemultiplier != null) _setting_output_maxdsdsampleratemultiplier.Int = (int)_maxdsdsampleratemultiplier;
                else _setting_output_maxdsdsampleratemultiplier.Delete();
            }

            if (SupportsResyncDelay)
            {
                if (_resyncdelay != 0) _setting_output_resyncdelay.Double = _resyncdelay;
                else _setting_output_resyncdelay.Delete();
            }

            if (SupportsClockMasterPriority)
            {
                if (_clockmasterpriority != null) _setting_output_clockmasterpriority.Int = (int)_clockmasterpriority;
                else _setting_output_clockmasterpriority.Delete();
            }

            if (SupportsSyncAdjustment)
            {
                if (_syncadjustment != 0)
                    _setting_output_syncadjustment.Double = _syncadjustment;
                else
                    _setting_output_syncadjustment.Delete();
            }

            if (_bridged_product_override != null)
            {
                _setting_output_bridged_product_override.String = _bridged_product_override;
            }
            else
            {
                _setting_output_bridged_product_override.Delete();
            }

            // Re-resolves the bridged product so that a changed override takes effect immediately.
            _UpdateBridgedProduct();
        }

        /// <summary>
        /// Whether MaxDsdSampleRateMultiplier is supported.
        /// </summary>
        public bool SupportsMaxDsdSampleRateMultiplier
        {
            // Needs at least two distinct multipliers; with only one there is nothing to limit.
            get { return Read(self => self._supported_dsd_multipliers.Count > 1); }
        }

        int? Zalsabex.Broker.Api.RaatAudioDevice.MaxDsdSampleRateMultiplier
        {
            get
            {
                return Read(self => self._maxdsdsampleratemultiplier);
            }
        }

        public DataList<int> SupportedMaxDsdSampleRateMultipliers
        {
            get { return Read(self => self._supported_dsd_multipliers); }
        }

        int? RaatAudioDeviceBase.MaxDsdSampleRateMultiplier
        {
            get
            {
                // The RaatAudioDeviceBase getters read the field directly without Read;
                // SupportedFormats goes through these.
                return _maxdsdsampleratemultiplier;
            }
        }

        public void SetMaxDsdSampleRateMultiplier(int? rate)
        {
            Post(delegate ()
            {
                if (_isdisposed) return;
                if (!SupportsMaxDsdSampleRateMultiplier) return;
                // All direct setters share this pattern. They drop the call if disposed,
                // unsupported or unchanged, call WriteBarrier, restart the endpoint so the new
                // limit applies, raise Changed and persist.
                if (_maxdsdsampleratemultiplier == rate) return;

                WriteBarrier();
                _maxdsdsampleratemultiplier = rate;
                _Restart();
                OnChanged();
                _SaveSettings();
            });
        }

        /// <summary>
        /// Whether MaxBitsPerSample is supported.
        /// </summary>
        public bool SupportsMaxBitsPerSample
        {
            get { return Read(self => self._supported_max_bitspersample.Count > 1); }
        }

        /// <summary>
        /// The supported bits per sample values.
        /// </summary>
        public DataList<int> SupportedMaxBitsPerSample
        {
            get { return Read(self => self._supported_max_bitspersample); }
        }

        int? Zalsabex.Broker.Api.RaatAudioDevice.MaxBitsPerSample
        {
            get
            {
                return Read(self => self._maxbitspersample);
            }
        }

        int? RaatAudioDeviceBase.MaxBitsPerSample
        {
            get
            {
                return _maxbitspersample;
            }
        }

        public void SetMaxBitsPerSample(int? rate)
        {
            Post(delegate ()
            {
                if (_isdisposed) return;
                if (!SupportsMaxBitsPerSample) return;
                if (_maxbitspersample == rate) return;

                WriteBarrier();
                _maxbitspersample = rate;
                _Restart();
                OnChanged();
                _SaveSettings();
            });
        }

        /// <summary>
        /// Whether SupportedMaxSampleRateMultipliers and MaxSampleRateMultiplier are supported.
        /// </summary>
        public bool SupportsMaxSampleRateMultiplier
        {
            get { return Read(self => self._supported_pcm_multipliers.Count > 1); }
        }

        /// <summary>
        /// The supported rates for the PCM multiplier.
        /// </summary>
        public DataList<int> SupportedMaxSampleRateMultipliers
        {
            get { return Read(self => self._supported_pcm_multipliers); }
        }

        int? Zalsabex.Broker.Api.RaatAudioDevice.MaxSampleRateMultiplier
        {
            get
            {
                return Read(self => self._maxsampleratemultiplier);
            }
        }

        int? RaatAudioDeviceBase.MaxSampleRateMultiplier
        {
            get
            {
                return _maxsampleratemultiplier;
            }
        }

        public void SetMaxSampleRateMultiplier(int? rate)
        {
            Post(delegate ()
            {
                if (_isdisposed) return;
                if (!SupportsMaxSampleRateMultiplier) return;
                if (_maxsampleratemultiplier == rate) return;

                WriteBarrier();
                _maxsampleratemultiplier = rate;
                _Restart();
                OnChanged();
                _SaveSettings();
            });
        }

        public bool SupportsDisableVolume
        {
            get { return Read(self => self._isvolumesupported); }
        }

        bool Zalsabex.Broker.Api.RaatAudioDevice.DisableVolume
        {
            get
            {
                return Read(self => self._isdisablevolume);
            }
        }

        bool RaatAudioDeviceBase.DisableVolume
        {
            get
            {
                // The stored preference counts only while the connected device reports volume
                // support.
                return SupportsDisableVolume && _isdisablevolume;
            }
        }

        public void SetDisableVolume(bool enabled)
        {
            Post(delegate ()
            {
                if (_isdisposed) return;
                if (!SupportsDisableVolume) return;
                if (_isdisablevolume == enabled) return;

                WriteBarrier();
                _isdisablevolume = enabled;
                _Restart();
                OnChanged();
                _SaveSettings();
            });
        }

        public bool SupportsResyncDelay
        {
            get { return true; }
        }

        double Zalsabex.Broker.Api.RaatAudioDevice.ResyncDelay
        {
            get
            {
                return Read(self => self._resyncdelay);
            }
        }

        double RaatAudioDeviceBase.ResyncDelay
        {
            get
            {
                return _resyncdelay;
            }
        }

        public void SetResyncDelay(double delay)
        {
            Post(delegate ()
            {
                if (_isdisposed)
                    return;
                if (!SupportsResyncDelay)
                    return;
                if (_resyncdelay == delay)
                    return;

                WriteBarrier();
                _resyncdelay = delay;
                _Restart();
                OnChanged();
                _SaveSettings();
            });
        }

        public bool SupportsSyncAdjustment
        {
            get { return true; }
        }

        double Zalsabex.Broker.Api.RaatAudioDevice.SyncAdjustment
        {
            get
            {
                return Read(self => self._syncadjustment);
            }
        }

        double RaatAudioDeviceBase.SyncAdjustment
        {
            get
            {
                return _syncadjustment;
            }
        }

        public void SetSyncAdjustment(double adjustment)
        {
            Post(delegate ()
                 {
                     if (_isdisposed)
                         return;
                     if (!SupportsSyncAdjustment)
                         return;
                     if (_syncadjustment == adjustment)
                         return;

                     WriteBarrier();
                     _syncadjustment = adjustment;
                     _Restart();
                     OnChanged();
                     _SaveSettings();
                 });
        }

        public bool SupportsClockMasterPriority
        {
            get { return true; }
        }

        int? Zalsabex.Broker.Api.RaatAudioDevice.ClockMasterPriority
        {
            get
            {
                return Read(self => self._clockmasterpriority);
            }
        }

        int? RaatAudioDeviceBase.ClockMasterPriority
        {
            get
            {
                return _clockmasterpriority;
            }
        }

        public void SetClockMasterPriority(int? rate)
        {
            Post(delegate ()
            {
                if (_isdisposed)
                    return;
                if (!SupportsClockMasterPriority)
                    return;
                if (_clockmasterpriority == rate)
                    return;

                WriteBarrier();
                _clockmasterpriority = rate;
                _Restart();
                OnChanged();
                _SaveSettings();
            });
        }

        /// <summary>
        /// Whether the target supports WakeOnLAN.
        /// </summary>
        public bool SupportsWakeup
        {
            get { return _wolginterfaces.Count > 0; }
        }

        /// <summary>
        /// The network interfaces that can send the magic packet.
        /// </summary>
        public IList<string> WoLgInterfaces
        {
            get
            {
                return _wolginterfaces;
            }
        }

        /// <summary>
        /// Restart the device.
        /// </summary>
        private void _Restart()
        {
            // Must run on the transport thread. With no endpoint nothing is restarted, and new
            // values apply whenever an endpoint is next added.
            _module._state.TransportThread.Check();

            if (_endpoint != null)
            {
                _module._RemoveRaatEndpoint(this);

                // The endpoint is removed now and re-added after 50 ms. Enabled state is checked
                // when the timer fires, so a disable in between is respected.
                CallingThread.Current.AddOneShotTimer(50, delegate
                {
                    if (_isenabled)
                        _module._AddRaatEndpoint(this, Zalsabex.Broker.Api.EndpointType.Raat);
                });
            }
        }

        /// <summary>
        /// Enable the device.
        /// </summary>
        /// <param name="cb_result"></param>
        public void Enable(ResultCallback<Zalsabex.Broker.Api.Endpoint> cb_result)
        {
            Post(delegate(ClientContext clientcx)
            {
                if (_isdisposed)
                {
                    return;
                }

                // Enabling an already enabled device succeeds without doing anything.
                if (_isenabled)
                {
                    clientcx.Post(() => cb_result(Status.Success));
                    return;
                }

                bool shouldbypasscert = Bits.Get("zalsabex.broker.zalsabex_ready_developer_access").GetBool(false);
                // An uncertified device is refused only when the allow bit is explicitly false and
                // developer access is off. With both bits unset, the allow bit defaults to true
                // and the device is enabled.
                if (IsNotCertified && !Bits.Get("zalsabex.broker.allow_uncertified_zalsabex_ready_devices").GetBool(true) && !shouldbypasscert)
                {
                    clientcx.Post(() => cb_result(new Status("UncertifiedZalsabexReady")));
                    return;
                }

                WriteBarrier();
                _isenabled = true;
                // Saving also sets _isenabled_exists, so later EnableOnce calls are refused.
                _module.Config.SaveRaatIsEnabled(EndpointId, _isenabled);
                _isenabled_exists = true;

                _module._AddRaatEndpoint(this, Zalsabex.Broker.Api.EndpointType.Raat);

                OnChanged();
                clientcx.Post(() => cb_result(Status.Success));
            });
        }

        /// <summary>
        /// Enable the device, if it's never been enabled before.
        /// </summary>
        public void EnableOnce(ResultCallback<Zalsabex.Broker.Api.Endpoint> cb_result)
        {
            // Once any enabled state has been stored, including a disable, EnableOnce reports
            // "IsEnabledExists" instead of enabling.
            if (_isenabled_exists)
            {
                Post(clientcx =>
                {
                    Log.WriteInfo("[roonapi/registry] RAAT device {0} has already enabled before.",
                        RaatUniqueId);
                    clientcx.Post(() => cb_result(new Status("IsEnabledExists")));
                });
                return;
            }

            Enable(cb_result);
        }

        public bool SupportsForceExit
        {
            get
            {
                return Bits.Get("zalsabex.broker.zalsabex_ready_developer_access").GetBool(false);
            }
        }

        public void ForceExit()
        {
            Post(() => Client.ForceExit());
        }

        /// <summary>
        /// Disable the device. Runs on the transport thread.
        /// </summary>
        private void _Disable()
        {
            if (_isdisposed)
                return;
            if (!_isenabled)
                return;
            // Must run on the transport thread; disabling a disposed or already disabled device
            // does nothing.
            _module._state.TransportThread.Check();

            WriteBarrier();
            _isenabled = false;
            _module.Config.SaveRaatIsEnabled(EndpointId, _isenabled);
            _isenabled_exists = true;
            // Links to the endpoint id are removed before the endpoint itself is removed.
            _module.UnlinkEndpoints(new[] { EndpointId });

            _module._RemoveRaatEndpoint(this);

            OnChanged();
        }

        /// <summary>
        /// Disable the device.
        /// </summary>
        /// <param name="cb_result"></param>
        public void Disable(ResultCallback cb_result)
        {
            Post(delegate(ClientContext clientcx)
            {
                _Disable();

                clientcx.Post(() => cb_result(Status.Success));
            });
        }

        virtual public void DisposeImp()
        {
        }

        public void Dispose()
        {
            if (_isdisposed)
                return;
            // The flag is set first, so Dispose runs only once, and posted setters and state
            // events see it and return early.
            _isdisposed = true;

            // Subclass hook, run while the client is still alive.
            DisposeImp();

            if (_client != null)
                _client.Dispose();

            Zalsabex.DeviceMap.Instance.ChangeNeighborhood(null, null, null, null, "roonready/" + _data.UniqueId);
        }

        /// <summary>
        /// Initialize the device.
        /// </summary>
        public void Init()
        {
            // Starts the first connection with the counters reset.
            _Connect(true);
        }

        public void Reconnect(RaatTransportClient stale)
        {
            _module._state.TransportThread.Post(delegate ()
            {
                // RaatReconnectGuard decides from the disposed flag, the current client and the
                // stale one whether this request still applies.
                if (!RaatReconnectGuard.ShouldReconnect(_isdisposed,
                        _client, stale)) return;

                Debug.WriteTrace("[raat] [{0}] forcing a fresh connection", _data.Summary);

                // The device is marked disconnected and subscribers hear Disconnected before a
                // fresh connection starts. The finally block reconnects even if a handler throws.
                _isconnected = false;
                try
                {
                    OnDisconnected();
                }
                finally
                {
                    _Connect(true);
                }
            });
        }

        private void _Connect(bool init = false)
        {
            _module._state.TransportThread.Check();

            // A fresh connect resets the attempt counter and delay. Bumping _retryseq cancels any
            // retry timer that is still pending.
            if (init)
            {
                _connectiter = 1;
                _connectdelay = FirstConnectDelay;
                _retryseq++;
            }

            // Disposing the old client before replacing it leaves one live client; events from the
            // old one are dropped anyway because it no longer equals _client.
            if (_client != null)
                _client.Dispose();

            Debug.WriteTrace("[raat] [{0}] connecting to {1}:{2} (attempt {3})", _data.Summary,
                _data.Address, _data.Port, _connectiter);

            _client = new RaatTransportClient(
                new IPEndPoint(_data.Address, _data.Port),
                _module._state.Config.RaatClientType, _data.Summary, _data.CodeSigningKeys);

            // Handlers are attached before Connect, so a state change raised during connection is
            // not missed.
            _client.StateChanged += ev_statechanged;
            _client.SupportedFormatsChanged += ev_supported_formats_changed;
            _client.Connect(10000);
        }

        public IList<StreamFormat> SupportedFormats
        {
            get
            {
                RaatAudioDeviceBase self = this;
                List<StreamFormat> result = new List<StreamFormat>();
                // Uses the live client's list first, then the last cached list, then an empty
                // list.
                var formats = _client?.SupportedFormats ?? _lastsupportedformats ?? new List<StreamFormat>();
                foreach (var fmt in formats)
                {
                    // A 1-bit format is treated as DSD, with limits counted in multiples of 44100.
                    // With a DSD limit of 64, 2822400 passes and 5644800 is dropped.
                    if (self.MaxDsdSampleRateMultiplier.HasValue && fmt.BitsPerSample == 1)
                    {
                        int maxdsdrate = self.MaxDsdSampleRateMultiplier.Value * 44100;
                        if (fmt.SampleRate > maxdsdrate)
                            continue;
                    }
                    // PCM limits are multiples of 48000: a limit of 2 allows up to 96000, so 88200
                    // passes and 176400 is dropped.
                    if (self.MaxSampleRateMultiplier.HasValue && fmt.BitsPerSample != 1)
                    {
                        int maxpcmrate = self.MaxSampleRateMultiplier.Value * 48000;
                        if (fmt.SampleRate > maxpcmrate)
                            continue;
                    }
                    // The bit-depth limit also applies to 1-bit formats, but any limit of 1 or
                    // more lets them through.
                    if (self.MaxBitsPerSample.HasValue)
                    {
                        if (fmt.BitsPerSample > self.MaxBitsPerSample.Value)
                            continue;
                    }

                    result.Add(fmt);
                }
                return result;
            }
        }

        private void ev_supported_formats_changed(RaatTransportClient client)
        {
            if(_isdisposed)
                return;
            // Events from a replaced client are ignored; only the current client updates the cache
            // and notifies the DSP config.
            if(_client != client)
                return;
            _lastsupportedformats = client.SupportedFormats;
            _commonconfig.DspConfig.NotifySupportedFormatsChanged();
        }

        private void ev_statechanged(Zalsabex.Audio.Raat.Client client, ClientState state)
        {
            Debug.WriteTrace("[raat] [{0}] => {1}", _data.Summary, state);
            if (_isdisposed)
                return;
            // A replaced client's events are dropped here, so a late state change from a disposed
            // connection cannot restart the connect cycle.
            if (_client != client)
                return;
            _module._state.TransportThread.Check();

            switch (state)
            {
                case ClientState.Connected:
                    {
                        Debug.WriteTrace("[raat] [{0}] connected", _data.Summary);

                        WriteBarrier();
                        _isconnected = true;
                        _wolginterfaces = _client.WoLgInterfaces;
                        _isvolumesupported = _client.IsVolumeSupported;

                        // Distinct bit depths of the PCM formats, in ascending order. Formats at
                        // 16, 24 and 24 bits give [16, 24].
                        _supported_max_bitspersample =
                            _client.SupportedFormats.Where(x => x.BitsPerSample > 1)
                            .Select(x => x.BitsPerSample)
                            .OrderBy(x => x)
                            .Distinct()
                            .ToDataList();

                        // A rate that divides evenly by 44100 counts in 44100 steps, any other
                        // rate in 48000 steps. 44100, 48000, 96000 and 192000 give 1, 1, 2, 4,
                        // which becomes [1, 2, 4]; rates below 44100 are left out. OrderBy runs
                        // before Distinct, and Distinct keeps that order, so the last entry is the
                        // largest.
                        _supported_pcm_multipliers =
                            _client.SupportedFormats.Where(x => x.BitsPerSample > 1 && x.SampleRate >= 44100)
                            .Select(x => x.SampleRate % 44100 == 0 ? x.SampleRate / 44100 : x.SampleRate / 48000)
                            .OrderBy(x => x)
                            .Distinct()
                            .ToDataList();

                        // DSD multipliers use the same rule: 2822400 gives 64 and 5644800 gives
                        // 128.
                        _supported_dsd_multipliers =
                            _client.SupportedFormats.Where(x => x.BitsPerSample == 1)
                            .Select(x => x.SampleRate % 44100 == 0 ? x.SampleRate / 44100 : x.SampleRate / 48000)
                            .OrderBy(x => x)
                            .Distinct()
                            .ToDataList();

                        _lastsupportedformats = _client.SupportedFormats;

                        // If this is an alsa device, we need to extract the product
                        // so we can use if for mqa detection.
                        var alsadevice = Client.OutputInfo.GetOptObject("alsa_device");
                        // Only an alsa_device with a usbid yields a bridged device name.
                        if (alsadevice != null && alsadevice.GetOptString("usbid") != null)
                        {
                            _bridged_device_name = alsadevice.GetOptString("longname");

                            if (_bridged_device_name != null)
                            {
                                int at_usb = _bridged_device_name.IndexOf(" at usb",
                                    StringComparison.Ordinal);
                                // Trims the bus suffix: "Name at usb-1.2" becomes "Name". A
                                // position of 0 leaves the name as it is, so a name that is only
                                // the suffix is not emptied.
                                if (at_usb > 0)
                                {
                                    _bridged_device_name = _bridged_device_name.Substring(0,
                                        at_usb);
                                }
                            }
                        }
                        // Run after the client exists, so AutodetectData now includes the USB
                        // entry.
                        _UpdateBridgedProduct();

                        OnConnected();

                        // An enabled device gets its endpoint back on every reconnect.
                        if (_isenabled)
                            _module._AddRaatEndpoint(this, Zalsabex.Broker.Api.EndpointType.Raat);

                        OnChanged();
                        break;
                    }

                case ClientState.ConnectionFailed:
                    {
                        _isconnected = false;

                        // The counter starts at 1, so attempts 2 to 5 are retried and the fifth
                        // failure gives up. Retry delays run 500, 750, 1125 and 1687 ms.
                        if (++_connectiter == MaxConnectIter)
                        {
                            Debug.WriteTrace(
                                "[raat] [{0}] client connection failed. Giving up",
                                _data.Summary);

                            OnConnectionFailed();
                            break;
                        }

                        Debug.WriteTrace("[raat] [{0}] client connection failed. "
                            + "Retrying in {1}ms",
                            _data.Summary, _connectdelay);

                        // Captured so that a later fresh connect or newer retry makes this timer
                        // do nothing.
                        int retryseq = ++_retryseq;
                        CallingThread.Current.AddOneShotTimer(_connectdelay,
                            delegate
                            {
                                _module._state.TransportThread.Check();
                                if (_isdisposed)
                                    return;
                                if (retryseq != _retryseq)
                                    return;

                                // The delay grows by half, truncated to an int, before each retry.
                                _connectdelay = (int) (_connectdelay*1.5);
                                _Connect();
                            });
                        break;
                    }

                case ClientState.Disconnected:
                    {
                        _isconnected = false;
                        Debug.WriteTrace(
                            "[raat] [{0}] lost client connection. Retrying",
                            _data.Summary);

                        // A dropped connection reports Disconnected and then starts a fresh
                        // connect cycle with reset counters; the finally block keeps reconnecting
                        // even if a handler throws.
                        try
                        {
                            OnDisconnected();
                        }
                        finally
                        {
                            _Connect(true);
                        }

                        break;
                    }

                case ClientState.Connecting:
                    break;
            }
        }

        protected override RaatAudioDevice Copy()
        {
            // A shallow copy for SharedObject: lists and the client are shared, not duplicated.
            return (RaatAudioDevice) MemberwiseClone();
        }

        public void Update(DiscoveryData data)
        {
            // New discovery data replaces the old, but EndpointId, the settings keys and the
            // neighborhood entry are not rebuilt.
            WriteBarrier();
            _data = data;
            OnChanged();
        }

        public event Action<RaatAudioDevice> Connected;
        public event Action<RaatAudioDevice> Disconnected;
        public event Action<RaatAudioDevice> ConnectionFailed;

        public void SetEndpoint(Endpoint endpoint)
        {
            // Setting the same endpoint again is a no-op, so Changed and the neighborhood update
            // run only on a real change.
            if (ReferenceEquals(endpoint, _endpoint))
                return;

            WriteBarrier();
            _endpoint = endpoint;
            OnChanged();

            _UpdatePushNeighborhood();
        }

        private void OnConnected()
        {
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
        /// Return a string representation of this.
        /// </summary>
        public override string ToString()
        {
            // Uses VendorModel when present, otherwise Vendor and Model joined by a space, and
            // appends the output name in parentheses. "VendorA ModelB" with output "Den" gives
            // "VendorA ModelB (Den)".
            return string.Format("{0}{1}",
                _data.VendorModel ?? (_data.Vendor + " " + _data.Model),
                _data.OutputName == null ? "" :  " (" + _data.OutputName + ")");
        }

        public string DescriptiveName
        {
            get { return ToString(); }
        }

        public string SignalPathModel
        {
            get { return null; }
        }


        /// <summary>
        /// Get the underlying RAAT client.
        /// </summary>
        public RaatTransportClient Client
        {
            get { return _client; }
        }

        string RaatAudioDeviceBase.AutoName
        {
            get { return _data.AutoName; }
        }

        IPAddress RaatAudioDeviceBase.Address
        {
            get { return _data.Address; }
        }

        string RaatAudioDeviceBase.UniqueId
        {
            get { return Read(self => self._data.UniqueId); }
        }

        public Sooid EndpointId
        {
            get { return _endpointid; }
        }

        public DiscoveryData DiscoveryData
        {
            get { return _data; }
        }

        public bool IsPrivate
        {
            get { return false; }
        }

        public Guid? PrivateToMachineId
        {
            get { return null; }
        }

        public string RaatUniqueId
        {
            get { return Read(self => self._data.UniqueId); }
        }

        public EndpointType EndpointType
        {
            get { return EndpointType.Raat; }
        }

        public string Name
        {
            get { return DescriptiveName; }
        }

        public string IPAddress
        {
            get { return Read(self => self._data.Address.ToString()); }
        }

        public int Port
        {
            get { return Read(self => self._data.Port); }
        }

        internal string InternalModel
        {
            get { return _data.Model; }
        }
        public string VendorModel
        {
            get { return Read(self => self._data.VendorModel); }
        }

        public string Vendor
        {
            get { return Read(self => self._data.Vendor); }
        }

        public string Model
        {
            get { return Read(self => self._data.Model); }
        }

        public string OutputName
        {
            get { return Read(self => self._data.OutputName); }
        }

        public string Serial
        {
            get { return Read(self => self._data.Serial); }
        }

        public string RaatVersion
        {
            get { return Read(self => self._data.RaatVersion); }
        }

        public string Version
        {
            get { return Read(self => self._data.Version); }
        }

        public string ConfigUrl
        {
            get { return Read(self => self._data.ConfigUrl); }
        }

        public bool IsEnabled
        {
            get { return Read(self => self._isenabled); }
        }

        Zalsabex.Broker.Api.Endpoint Zalsabex.Broker.Api.RaatAudioDevice.Endpoint
        {
            get
            {
                return Read(self => self._endpoint);
            }
        }

        public Endpoint Endpoint
        {
            get { return _endpoint; }
        }

        public bool IsNotCertified
        {
            get { return Read(self => !self._iscertified); }
        }

        public AudioDeviceCommonConfig CommonConfig
        {
            get { return _commonconfig; }
        }

        Zalsabex.Broker.Api.AudioDeviceCommonConfig Zalsabex.Broker.Api.RaatAudioDevice.CommonConfig
        {
            get { return _commonconfig; }
        }

        public bool IsUserEnabled
        {
            get { return _isenabled; }
        }

        public bool IsConnected
        {
            get { return _isconnected; }
        }

        /// <summary>
        /// Begin the setup process.
        /// </summary>
        /// <param name="cb_result"></param>
        public void BeginSetup(ResultCallback<AudioDeviceSetup> cb_result)
        {
            BeginSetup(BeginSetupParameters.Default, cb_result);
        }

        /// <summary>
        /// Begin the setup process.
        /// </summary>
        /// <param name="cb_result"></param>
        public void BeginSetup(BeginSetupParameters ps, ResultCallback<AudioDeviceSetup> cb_result)
        {
            Post(delegate(ClientContext clientcx)
            {
                var setup = new Setup(this);
                clientcx.Post(delegate
                {
                    cb_result(setup);
                });
            });
        }

        private bool IsDcsAlsaDevice
        {
            get
            {
                try
                {
                    // Any exception, for example while no client exists, is logged and treated as
                    // false.
                    return _client.OutputInfo.GetOptObject("alsa_device") != null;
                }
                catch (Exception e)
                {
                    Debug.WriteWarning("while trying to determine IsDcsAlsaDevice: " + e);
                }
                return false;
            }
        }

        public long GetMinOutputDelay(int samplerate)
        {
            // Vendor-specific constants. The third vendor's value applies only when there is no
            // alsa_device output, and any vendor not listed gets 0.
            if (_data.Vendor == "NAD" || _data.Vendor == "Bluesound")
                return 150000000;

            if (_data.Vendor == "Data Conversion Systems Ltd" && !IsDcsAlsaDevice)
                return 600000000;

            // For this vendor, when the model contains the matched substring, 96000 or 2822400
            // gives the lower value and 384000 gives the higher.
            if (_data.Vendor == "Naim Audio" && _data.Model.Contains("Uniti"))
            {
                // Uniti seems to produce v large values under PCM < 192k
                if (samplerate <= 192000 || samplerate == 2822400)
                    return 650000000;

                return 750000000;
            }

            return 0;
        }
        public MQACapabilities? MQACapabilities
        {
            get
            {
                if (_client != null)
                {
                    // Sources are tried in order: what the client reports, then the device
                    // product's "raat" section, then the bridged product's "usb" section.
                    if (_client.ReportedMQACapabilities is { } report)
                        return report;
                }

                if (_product != null)
                {
                    var zalsabex_audio_params = _product.Json.GetOptObject("raat");
                    if (zalsabex_audio_params != null)
                    {
                        bool? has_mqa_renderer = zalsabex_audio_params.GetOptBool("has_mqa_renderer");
                        bool? has_mqa_decoder = zalsabex_audio_params.GetOptBool("has_mqa_decoder");

                        // When flags are present but both are false, no case returns and the next
                        // source is tried.
                        if (has_mqa_renderer != null || has_mqa_decoder != null)
                        {
                            if (has_mqa_renderer.GetValueOrDefault() && has_mqa_decoder.GetValueOrDefault())
                                return Zalsabex.Broker.Transport.MQACapabilities.CoreDecoderAndRenderer;
                            if(has_mqa_renderer.GetValueOrDefault())
                                return Zalsabex.Broker.Transport.MQACapabilities.Renderer;
                            if (has_mqa_decoder.GetValueOrDefault())
                                return Zalsabex.Broker.Transport.MQACapabilities.CoreDecoder;
                        }
                    }
                }

                if (_bridged_product != null)
                {
                    var usb_params = _bridged_product.Json.GetOptObject("usb");
                    if (usb_params != null)
                    {
                        bool? has_mqa_renderer = usb_params.GetOptBool("has_mqa_renderer");
                        bool? has_mqa_decoder = usb_params.GetOptBool("has_mqa_decoder");

                        if (has_mqa_renderer != null || has_mqa_decoder != null)
                        {
                            if (has_mqa_renderer.GetValueOrDefault() && has_mqa_decoder.GetValueOrDefault())
                                return Zalsabex.Broker.Transport.MQACapabilities.CoreDecoderAndRenderer;
                            if (has_mqa_renderer.GetValueOrDefault())
                                return Zalsabex.Broker.Transport.MQACapabilities.Renderer;
                            if (has_mqa_decoder.GetValueOrDefault())
                                return Zalsabex.Broker.Transport.MQACapabilities.CoreDecoder;
                        }
                    }
                }

                return null;
            }
        }

        public double GetRequestedBufferSize(int samplerate)
        {
            // For this vendor without an alsa_device output, rates below 352800 get 4 and higher
            // rates get 2; every other device uses the bit, defaulting to 5.
            if (_data.Vendor == "Data Conversion Systems Ltd" && !IsDcsAlsaDevice)
            {
                if (samplerate < 352800)
                {
                    Debug.WriteDebug("[transport/raat] engaged dCS workaround: buffersize=4s");
                    return 4;
                }
                else
                {
                    Debug.WriteDebug("[transport/raat] engaged dCS workaround: buffersize=2s");
                    return 2;
                }
            }

            return __bit_buffersize.GetDouble(5);
        }

        public double GetReadyThreshold(int samplerate)
        {
            if (_data.Vendor == "Data Conversion Systems Ltd" && !IsDcsAlsaDevice)
            {
                Debug.WriteDebug("[transport/raat] engaged dCS workaround: readythreshold=0.45");
                return 0.45;
            }

            // The threshold is a fraction of the buffer: 2.25 / 5 = 0.45 by default, capped at
            // 0.95.
            double v = __bit_ready_threshold.GetDouble(2.25) / GetRequestedBufferSize(samplerate);
            if (v > 0.95) v = 0.95;

            return v;
        }

        protected void OnChanged()
        {
            FireEvent<Action<Zalsabex.Broker.Api.RaatAudioDevice>>(ChangedEvent,
                h => h(this));
        }

        /// <summary>
        /// An editing session for the device settings.
        /// </summary>
        public class Setup : AudioDeviceSetupBase<RaatAudioDevice.Setup, RaatAudioDevice>
        {
            /// <summary>
            /// Each setting keeps its value at open time. A nullable "new" value covers edits whose
            /// type has no empty value, and an "edited" flag separates "set to null" from "not
            /// touched".
            /// </summary>
            private bool _orig_disablevolume;
            private bool? _new_disablevolume;
            private double _orig_resyncdelay;
            private double? _new_resyncdelay;
            private int _orig_maxsampleratemultiplier;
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
            private Zalsabex.Broker.Api.Product _bridged_product;

            public override bool AlwaysExclusiveMode
            {
                get { return true; }
            }

            public Setup(RaatAudioDevice device) : base(device._module, device)
            {
                _orig_disablevolume = _device._isdisablevolume;
                _orig_resyncdelay = _device._resyncdelay;
                // A stored null limit is shown as the largest supported value; with [1, 2, 4] and
                // no limit this is 4, or 0 when the list is empty.
                _orig_maxsampleratemultiplier = _device._maxsampleratemultiplier ?? _device._supported_pcm_multipliers.LastOrDefault();
                _orig_maxdsdsampleratemultiplier = _device._maxdsdsampleratemultiplier ?? _device._supported_dsd_multipliers.LastOrDefault();
                _orig_maxbitspersample = _device._maxbitspersample ?? _device._supported_max_bitspersample.LastOrDefault();
                _orig_syncadjustment = _device._syncadjustment;
                _orig_clockmasterpriority = _device._clockmasterpriority;
                _orig_bridged_product_override = _device._bridged_product_override;
            }

            protected override void UpdateImp()
            {
                // Resolves the bridged product for display from the edited override if there is
                // one, else the stored one, else by autodetecting the device's current data.
                string productid = _edited_bridged_product_override
                    ? _new_bridged_product_override
                    : _orig_bridged_product_override;

                if (productid != null)
                {
                    _device._module.DeviceDb.TryGetProduct(productid, out _bridged_product);
                    return;
                }

                Product product, bridged;
                _device._module.DeviceDb.Autodetect(_device.AutodetectData, out product, out bridged);
                _bridged_product = bridged != null ? product : null;
            }

            protected override bool HasUnsavedChanges
            {
                get
                {
                    // Each value is compared as it would be shown. A multiplier of null edited
                    // over an original of 4, with [1, 2, 4] supported, still reads 4 and does not
                    // count as a change.
                    return (_new_disablevolume ?? _orig_disablevolume) != _orig_disablevolume
                        || MaxSampleRateMultiplier != _orig_maxsampleratemultiplier
                        || MaxDsdSampleRateMultiplier != _orig_maxdsdsampleratemultiplier
                        || MaxBitsPerSample != _orig_maxbitspersample
                        || (_new_resyncdelay ?? _orig_resyncdelay) != _orig_resyncdelay
                        || (_new_syncadjustment ?? _orig_syncadjustment) != _orig_syncadjustment
                        || RAAT_ClockMasterPriority != _orig_clockmasterpriority
                        || (_edited_bridged_product_override ? _new_bridged_product_override : _orig_bridged_product_override) != _orig_bridged_product_override;
                }
            }

            public override bool SupportsBridgedProduct
            {
                get { return _device._bridged_device_name != null; }
            }

            public override Zalsabex.Broker.Api.Product BridgedProduct
            {
                get { return Read(self => self._bridged_product); }
            }

            public override void SetBridgedProduct(Zalsabex.Broker.Api.Product value, ResultCallback cb_result)
            {
                Post(delegate(ClientContext clientcx)
                {
                    Dirty();
                    _edited_bridged_product_override = true;
                    // Clearing the product stores an empty id rather than null, so the clear
                    // counts as an edit and is committed.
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

            protected override DataList<Zalsabex.Broker.Api.AudioDeviceVolumeControl> SupportedVolumeControls
            {
                get
                {
                    return new List<Zalsabex.Broker.Api.AudioDeviceVolumeControl>
                    {
                        new AudioDeviceVolumeControl("device", null, null, null),
                        new AudioDeviceVolumeControl("fixed", null, null, null)
                    }.ToDataList();
                }
            }

            protected override Zalsabex.Broker.Api.AudioDeviceVolumeControl VolumeControl
            {
                get
                {
                    // "fixed" volume control corresponds to DisableVolume being true.
                    return Read(self => (self._new_disablevolume ?? self._orig_disablevolume)
                        ? new AudioDeviceVolumeControl("fixed", null, null, null)
                        : new AudioDeviceVolumeControl("device", null, null, null));
                }
            }

            protected override void SetVolumeControl(Zalsabex.Broker.Api.AudioDeviceVolumeControl value)
            {
                Post(delegate ()
                {
                    Dirty();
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

            public override void SetResyncDelay(double delay, ResultCallback cb_result)
            {
                Post(delegate(ClientContext clientcx)
                {
                    Dirty();
                    _new_resyncdelay = delay;
                    clientcx.Post(() => cb_result(Status.Success));
                });
            }

            public override bool SupportsMaxSampleRateMultiplier
            {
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
                    // When edited, null falls back to the largest supported multiplier, matching
                    // how the original was derived.
                    return Read(self => !_edited_maxsampleratemultiplier
                        ? self._orig_maxsampleratemultiplier
                        : self._new_maxsampleratemultiplier ?? _device._supported_pcm_multipliers.LastOrDefault());
                }
            }

            public override void SetMaxSampleRateMultiplier(int? value, ResultCallback cb_result)
            {
                Post(delegate ()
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
                    return Read(self => !_edited_maxdsdsampleratemultiplier
                        ? self._orig_maxdsdsampleratemultiplier
                        : self._new_maxdsdsampleratemultiplier ?? _device._supported_dsd_multipliers.LastOrDefault());
                }
            }

            public override void SetMaxDsdSampleRateMultiplier(int? value, ResultCallback cb_result)
            {
                Post(delegate ()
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
                get
                {
                    return Read(self => !_edited_maxbitspersample
                        ? self._orig_maxbitspersample
                        : self._new_maxbitspersample ?? _device._supported_max_bitspersample.LastOrDefault());
                }
            }

            public override void SetMaxBitsPerSample(int? value, ResultCallback cb_result)
            {
                Post(delegate ()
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
                get
                {
                    // The clock master priority has no fallback: null is shown as null.
                    return Read(self => _edited_clockmasterpriority
                        ? self._new_clockmasterpriority
                        : self._orig_clockmasterpriority);
                }
            }

            public override void RAAT_SetClockMasterPriority(int? value, ResultCallback cb_result)
            {
                Post(delegate ()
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
                get { return Read(self => self._new_syncadjustment ?? self._orig_syncadjustment); }
            }

            public override void RAAT_SetSyncAdjustment(double? value, ResultCallback cb_result)
            {
                Post(delegate ()
                {
                    Dirty();
                    _new_syncadjustment = value;
                });
            }

            protected override void RestoreDefaultsImp(ResultCallback cb_result)
            {
                // Every setting is marked edited with its default. The multiplier and bit-depth
                // limits become null and display as the largest supported value.
                _new_disablevolume = false;
                _new_resyncdelay = 0;
                _edited_maxsampleratemultiplier = true;
                _new_maxsampleratemultiplier = null;
                _edited_maxbitspersample = true;
                _new_maxbitspersample = null;
                _edited_maxdsdsampleratemultiplier = true;
                _new_maxdsdsampleratemultiplier = null;
                _new_syncadjustment = null;
                _edited_clockmasterpriority = true;
                _new_clockmasterpriority = null;
                cb_result(Status.Success);
            }

            protected override MQACapabilities? DefaultMQACapabilities
            {
                get
                {
                    // Prefers the bridged product chosen in this session, then falls back to the
                    // device's own MQACapabilities.
                    if (_bridged_product != null)
                    {
                        var usb_params = ((Product)_bridged_product).Json.GetOptObject("usb");
                        if (usb_params != null)
                        {
                            bool? has_mqa_renderer = usb_params.GetOptBool("has_mqa_renderer");
                            bool? has_mqa_decoder = usb_params.GetOptBool("has_mqa_decoder");

                            if (has_mqa_renderer != null || has_mqa_decoder != null)
                            {
                                if (has_mqa_renderer.GetValueOrDefault() && has_mqa_decoder.GetValueOrDefault())
                                    return Zalsabex.Broker.Transport.MQACapabilities.CoreDecoderAndRenderer;
                                if (has_mqa_renderer.GetValueOrDefault())
                                    return Zalsabex.Broker.Transport.MQACapabilities.Renderer;
                                if (has_mqa_decoder.GetValueOrDefault())
                                    return Zalsabex.Broker.Transport.MQACapabilities.CoreDecoder;
                            }
                        }
                    }

                    return _device.MQACapabilities;
                }
            }

            protected override void CommitImp(ResultCallback cb_result)
            {
                // One barrier covers every field written here; only edited values are applied.
                _device.WriteBarrier();
                if (_new_disablevolume.HasValue)
                    _device._isdisablevolume = _new_disablevolume.Value;
                if (_new_resyncdelay.HasValue)
                    _device._resyncdelay = _new_resyncdelay.Value;
                if (_edited_maxsampleratemultiplier)
                    _device._maxsampleratemultiplier = _new_maxsampleratemultiplier;
                if (_edited_maxbitspersample)
                    _device._maxbitspersample = _new_maxbitspersample;
                if (_edited_maxdsdsampleratemultiplier)
                    _device._maxdsdsampleratemultiplier = _new_maxdsdsampleratemultiplier;
                if (_new_syncadjustment.HasValue)
                    _device._syncadjustment = _new_syncadjustment.Value;
                if (_edited_clockmasterpriority)
                    _device._clockmasterpriority = _new_clockmasterpriority;
                if (_edited_bridged_product_override)
                    _device._bridged_product_override = _new_bridged_product_override;

                // Restarts the endpoint once for all changes, then notifies and persists;
                // _SaveSettings skips any setting the device does not support.
                _device._Restart();
                _device.OnChanged();
                _device._SaveSettings();
                cb_result(Status.Success);
            }
        }
    }
}
