using System;
using System.Linq;
using System.Threading.Tasks;
using Eldelin;
using Base;
using System.Collections.Generic;
using Zalsabex.Audio;
using Zalsabex.Audio.Raat;
using Zalsabex.Concurrency;
using Zalsabex.JSONExtensions;
using Zalsabex.Broker.Transport;
using Zalsabex.Broker.Audio;

namespace Zalsabex.Broker.Transport
{
    public partial class RaatServerAudioDevice : SharedObject<RaatServerAudioDevice, TransportThread>, Api.RaatServerAudioDevice, Api.AudioDevice, RaatAudioDeviceBase, IAudioDevice, IDisposable
    {
        /// <summary>
        /// Separator for the comma-separated code_signing_keys string in discovery data; Update
        /// splits on it, drops empty pieces and trims each key, so "k1, k2,,k3" becomes the three
        /// keys k1, k2 and k3.
        /// </summary>
        static readonly char[] __codesigningkeyseparators =
            new char[] { ',' };

        /// <summary>
        /// Runtime tunable read by GetRequestedBufferSize; when it is unset every device requests
        /// 5.0 regardless of sample rate.
        /// </summary>
        static Zalsabex.BitsManagement.Bit __bit_buffersize = Zalsabex.BitsManagement.Bits.Get("zalsabex.broker.raat_buffer_size");
        /// <summary>
        /// Runtime tunable used as the numerator in GetReadyThreshold; when unset it is 2.25 and is
        /// divided by the requested buffer size.
        /// </summary>
        static Zalsabex.BitsManagement.Bit __bit_ready_threshold = Zalsabex.BitsManagement.Bits.Get("zalsabex.broker.raat_ready_threshold");

        readonly Module _module;
        /// <summary>
        /// Computed once in the constructor from the server machine id and the platform device id,
        /// so the same output on the same machine gets the same id on every run; it keys the
        /// persisted enabled marker and the saved endpoint name.
        /// </summary>
        readonly Sooid _endpointid;
        readonly RaatServer _raatserver;
        /// <summary>
        /// String form of the same hash that produces the endpoint id; it is written as unique_id
        /// into every generated config.
        /// </summary>
        readonly string _globalid;

        /// <summary>
        /// Changed only through SetEndpoint; non-null means the module has published an endpoint
        /// for this device, and Update() uses null to decide whether to ask for one.
        /// </summary>
        Endpoint _endpoint;
        /// <summary>
        /// The current transport connection; _Connect replaces it, and event handlers compare the
        /// sending client against this field so events from a replaced client are ignored.
        /// </summary>
        RaatTransportClient _client;
        /// <summary>
        /// Last state reported by the current client; Update() counts the device as attached only
        /// when this is Connected, and null means no client exists.
        /// </summary>
        ClientState? _clientstate;
        /// <summary>
        /// Inverse of the reported "disconnected" flag; Update(jdevice) rewrites it from every
        /// device report.
        /// </summary>
        bool _sink_connected = true;
        bool _isdisposed;
        /// <summary>
        /// Attempt counter for the current connection cycle; _Connect(init: true) resets it to 1
        /// and each ConnectionFailed event increments it before comparing with MaxConnectIter.
        /// </summary>
        int _connectiter;
        /// <summary>
        /// Wait in milliseconds before the next retry; it starts at FirstConnectDelay and the retry
        /// timer multiplies it by 1.5 before reconnecting.
        /// </summary>
        int _connectdelay;

        /// <summary>
        /// User-level enabled flag; every change goes through SaveRaatServerIsEnabled so the marker
        /// survives restarts and is loaded again by the constructor.
        /// </summary>
        bool _isenabled;
        string _name;
        string _interfacename;
        string _vendor;
        string _model;
        string _type;
        string _platformid; /* used to match native device_id */
        string _usbid;
        string _auto_name;
        bool _auto_enable;
        IList<string> _code_signing_keys;

        bool _is_hdmi_port;
        bool _no_hardware_volume;

        string _status;
        string _error_message;
        bool _issystemoutput;
        /// <summary>
        /// Parsed config as reported by the server, or null when the device has never been
        /// configured; its external_config section backs the override properties at the end of the
        /// class.
        /// </summary>
        object _config;
        /// <summary>
        /// Port used by the most recent _Connect; Update() starts a new connection when discovery
        /// reports a tcp_port that differs from it.
        /// </summary>
        int _last_connect_port;
        /// <summary>
        /// Taken from discovery_data; null means the server advertised no port, in which case
        /// Update() keeps no client at all.
        /// </summary>
        int? _tcp_port;

        AudioDeviceCommonConfig _commonconfig;

        /// <summary>
        /// Near matches from the device database; it starts as an empty array rather than null so
        /// the Count checks in ProductState and _UpdateProduct work before the first detection.
        /// </summary>
        IList<Product> _product_candidates = Array.Empty<Product>();

        /// <summary>
        /// Exact product match from autodetection, or the product named by the config's
        /// product_override.
        /// </summary>
        Product _product;
        bool _is_secondary_driver;
        /// <summary>
        /// Last format list seen from a client, kept so SupportedFormats can still answer while the
        /// current client reports none.
        /// </summary>
        IList<StreamFormat> _lastsupportedformats;

        /// <summary>
        /// First retry wait in milliseconds; with the 1.5 growth the waits run 500, 750, 1125, 1687
        /// and so on.
        /// </summary>
        const int FirstConnectDelay = 500;
        /// <summary>
        /// The counter starts at 1 and each failure pre-increments it, so the eleventh consecutive
        /// failure reaches 12 and gives up; one cycle makes at most 11 attempts and schedules 10
        /// retries.
        /// </summary>
        const int MaxConnectIter = 12;
        /// <summary>
        /// Stamped per device by MigrateSettings after a successful migration; a stored value below
        /// 4 makes migration run again.
        /// </summary>
        const int MigrationVersion = 4;
        /// <summary>
        /// Type byte for this class's Sooid values; MigrateSettings also uses it to rebuild the
        /// older endpoint key that hashed only the local device id.
        /// </summary>
        const byte RaatEndpointSooidType = 23;

        /// <summary>
        /// Process-wide counter shared by every device instance; each Enable takes the next value
        /// so each enable request sent to the server carries a distinct id.
        /// </summary>
        static int __next_enable_subid;
        /// <summary>
        /// Id of the most recent enable request sent to the server; the next Enable disables the
        /// previous id once its own request answers, and _Disable disables this one.
        /// </summary>
        int? _enable_subid;
        /// <summary>
        /// Callback of an Enable still waiting for its endpoint; only one is held at a time, and
        /// SetEndpoint, _Disable or a newer Enable resolve and clear it.
        /// </summary>
        ResultCallback<Api.Endpoint> _pending_enable;

        public bool IsSecondaryDriver
        {
            get { return Read(self => self._is_secondary_driver); }
        }

        internal void SetIsSecondaryDriver(bool is_secondary_driver)
        {
            // Only a real change takes the write barrier and raises Changed, so repeating the same
            // value produces no event.
            if (_is_secondary_driver != is_secondary_driver)
            {
                WriteBarrier();
                _is_secondary_driver = is_secondary_driver;
                OnChanged();
            }
        }

        /// <summary>
        /// Recomputes _product and _product_candidates. When the config has a product_override key,
        /// the override id is looked up directly (or the product is cleared when the value is not a
        /// string) and candidates are emptied, so ProductState can only be exact_match or none;
        /// otherwise the database autodetects from AutodetectData. Runs from Update(jdevice) and
        /// once more at the end of the constructor.
        /// </summary>
        void _UpdateProduct()
        {
            if (this.OverrideProduct)
            {
                if (this.OverrideProductId != null)
                {
                    _module.DeviceDb.TryGetProduct(this.OverrideProductId, out _product);
                    _product_candidates = Array.Empty<Product>();
                }
                else
                {
                    _product = null;
                    _product_candidates = Array.Empty<Product>();
                }
            }
            else
            {
                // AutodetectFull fills both the exact match and the candidate list from the same
                // autodetect data.
                _module.DeviceDb.AutodetectFull(this.AutodetectData, out _product, out _product_candidates);
                /* if no exact match, then take a look at the candidates if this is an ASIO device
                 * and try to see if there is a corresponding WASAPI (cross-platform) or
                 * CoreAudio (Mac cross-platform) device in the exact matches
                 */
                if (_product == null && _product_candidates.Count > 0 && Type == "asio")
                {
                    // Candidates are tried in list order against every internal device of the same
                    // server, and the first candidate that some CoreAudio or WASAPI device holds
                    // as its exact product is taken. Example: an ASIO device with candidates [A,
                    // B] and a WASAPI device whose exact product is B ends with _product = B.
                    foreach (var candidate in _product_candidates)
                    {
                        foreach (var d in _raatserver.InternalDevices)
                        {
                            // The cast to object makes this a reference comparison, so the
                            // candidate must be the same Product instance the other device holds.
                            if ((object)d._product == candidate)
                            {
                                if (d.Type == "coreaudio" || d.Type == "wasapi")
                                {
                                    _product = candidate;
                                }
                            }
                        }

                        /* exit early since we found a match */
                        if (_product != null)
                        {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Device id used in DeviceMap; _UpdatePushNeighborhood publishes the same
        /// server-id/platform-id pair without this prefix, with "raatserverdevice" carried in the
        /// Type field instead.
        /// </summary>
        public string PushDeviceId { get { return "raatserverdevice/" + _raatserver.UniqueId + "/" + _platformid; } }
        /// <summary>
        /// Publishes this device's description to DeviceMap, passing only the device argument of
        /// ChangeNeighborhood. It runs from the constructor and whenever SetEndpoint changes the
        /// endpoint, so is_enabled and zone_name follow the endpoint: zone_name is null without an
        /// endpoint and an empty string when the endpoint has no computed name.
        /// </summary>
        void _UpdatePushNeighborhood()
        {
            var dm = DeviceMap.Instance;
            var description = new DeviceMap.Device
            {
                Type = "raatserverdevice",
                Id = _raatserver.UniqueId + "/" + _platformid,
                Information = new JDictionary(
                        "raat_server", _raatserver.UniqueId,
                        "name", _name,
                        "vendor", _vendor,
                        "model", _model,
                        "type", _type,
                        "interface_name", _interfacename,
                        "usb_id", _usbid,
                        "is_enabled", this.Endpoint != null,
                        "zone_name", this.Endpoint != null ? (this.Endpoint.ComputedName ?? "") : null,
                        "is_private", this.PrivateToMachineId != null
                )
            };
            dm.ChangeNeighborhood(null, null, null, description, null);
        }

        /// <summary>
        /// Exact match first, then every candidate; with no exact match this is just the candidate
        /// list, which may be empty.
        /// </summary>
        internal System.Collections.Generic.IEnumerable<Product> RelatedProducts
        {
            get {
                if (_product != null)
                {
                    return (new [] {_product}).Concat(_product_candidates);
                }
                else
                {
                    return _product_candidates;
                }
            }
        }


        /* implements Product interface for public consumption */
        internal Product Product { get { return _product; }}
        internal IList<Product> ProductCandidates { get { return _product_candidates; }}
        Api.Product Api.AudioDevice.Product { get { return Read(self => self._product); }}
        public Api.Product BridgedProduct { get { return null; } }
        public string ProductState { get {
            // Three states: exact_match when _product is set, candidate_match when only candidates
            // exist, none otherwise.
            return Read(self => self._product != null ? "exact_match" :
                       (self._product_candidates.Count > 0 ? "candidate_match" : "none"));
        }}
        public string BridgedProductState { get { return "none"; } }
        public Product OverrideProductValue { get { return _product; } }
        public Product OverrideBridgeProductValue { get { return null; } }
        /* informative local names */
        public string BridgedDeviceName { get { return null; } }

        /* end Product interface implementation */

        public DeviceAutodetectData AutodetectData
        {
            // Two shapes. When both vendor and model are known they are used as reported.
            // Otherwise the model falls back to the device name and ASIO devices also pass their
            // platform id as AsioDriverId; for example an ALSA output with neither vendor nor
            // model and name "USB DAC" autodetects with Model "USB DAC" and no ASIO id.
            get
            {
                return (Vendor != null && Model != null) ? new DeviceAutodetectData()
                {
                    Type = DeviceAutodetectType.Local,
                    Vendor = Vendor,
                    Model = Model,
                    DescriptiveName = InterfaceName,
                    UsbId = UsbId,
                }
                :
                /* most RAAT device barely give us a model name, which isn't very
                 * useful for autodetect, for ALSA, we can try to use interface name I guess
                 * but it's usually stupid. we can perhaps check the hardware data from
                 * aplay... hmm.
                 */
                new DeviceAutodetectData()
                {
                    Type = DeviceAutodetectType.Local,
                    Vendor = Vendor,
                    Model = Model ?? Name,
                    DescriptiveName = InterfaceName,
                    UsbId = UsbId,
                    AsioDriverId = Type == "asio" ? LocalUniqueId : null,
                };
            }
        }

        /// <summary>
        /// Mobile outputs count as local for auto-enable and receive is_private in generated
        /// configs.
        /// </summary>
        static bool IsMobileType(string type)
        {
            return type == "ios" || type == "android";
        }

        /// <summary>
        /// True when the device asks for auto-enable and is on this machine or mobile, or when it
        /// is the system output on this machine even without asking. Examples: remote android with
        /// auto_enable gives true, remote wasapi with auto_enable gives false, local system output
        /// without auto_enable gives true.
        /// </summary>
        internal static bool AutoEnableRequested(bool autoEnable, bool sameMachine, bool isSystemOutput, string type)
        {
            bool localOrMobile = sameMachine || IsMobileType(type);

            return (autoEnable && localOrMobile) || (isSystemOutput && sameMachine);
        }

        /// <summary>
        /// Adds state checks on top of AutoEnableRequested so a device is auto-enabled at most once
        /// and a user decision is never overridden. Example: local alsa output with auto_enable,
        /// not enabled, no marker and an existing config gives true, since only mobile outputs and
        /// local system outputs are refused when a config already exists; the same case on android
        /// gives false.
        /// </summary>
        internal static bool ShouldAutoEnable(bool autoEnable, bool sameMachine, bool isSystemOutput, bool isEnabled, bool markerExists, bool hasConfig, string type)
        {
            bool systemOutputLocal = isSystemOutput && sameMachine;

            if (!AutoEnableRequested(autoEnable, sameMachine, isSystemOutput, type))
            {
                return false;
            }

            // A stored marker means an enable or disable was already recorded for this endpoint,
            // so it takes precedence over auto-enable.
            if (isEnabled || markerExists)
            {
                return false;
            }

            if (hasConfig && (IsMobileType(type) || systemOutputLocal))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// ALSA counts only when it reports hardware volume, and ASIO is never listed;
        /// Setup.UpdateVolume uses this to decide whether to offer the "device" volume mode.
        /// </summary>
        internal static bool SupportsDeviceVolume(string type, bool noHardwareVolume)
        {
            return (type == "alsa" && !noHardwareVolume)
                || type == "android"
                || type == "wasapi"
                || type == "coreaudio"
                || type == "ios";
        }

        /// <summary>
        /// The only case in which BuildAutoEnableConfig, GetDefaultConfig's ALSA branch and
        /// MigrateSettings leave out a device volume section.
        /// </summary>
        internal static bool HasNoUsableHardwareVolume(string type, bool noHardwareVolume)
        {
            return type == "alsa" && noHardwareVolume;
        }

        /// <summary>
        /// Builds the config for auto-enable: output on the local device, the global unique_id, an
        /// external_config section, a volume section on the same device unless ALSA lacks hardware
        /// volume, and is_private for mobile types. Example: type ios yields output, volume on the
        /// same device and external_config {is_private: true}.
        /// </summary>
        internal static JDictionary BuildAutoEnableConfig(string type, string localUniqueId, string name, string globalUniqueId, bool noHardwareVolume)
        {
            var config = new JDictionary();
            var output = new JDictionary();
            var external = new JDictionary();

            output["type"] = type;
            output["device"] = localUniqueId;
            output["name"] = name;

            config["external_config"] = external;
            config["output"] = output;
            config["unique_id"] = globalUniqueId;

            if (!HasNoUsableHardwareVolume(type, noHardwareVolume))
            {
                var volume = new JDictionary();
                volume["type"] = type;
                volume["device"] = localUniqueId;
                config["volume"] = volume;
            }

            if (IsMobileType(type))
            {
                external["is_private"] = true;
            }

            return config;
        }

        /// <summary>
        /// Set while an auto-enable SetConfig is outstanding so repeated device updates cannot
        /// start a second chain; the SetConfig callback clears it on success and on failure.
        /// </summary>
        bool _auto_enable_inflight;
        /// <summary>
        /// Each of these flags makes its log message appear at most once per device object.
        /// </summary>
        bool _auto_enable_wedge_logged;
        bool _auto_enable_remote_logged;

        /// <summary>
        /// Runs from the constructor and from every notifying Update(jdevice). It decides whether
        /// the RAAT server runs on this machine, asks ShouldAutoEnable, logs the two refused cases
        /// of interest once each, and otherwise sends a generated config with SetConfig and calls
        /// Enable only after the server accepts it.
        /// </summary>
        void MaybeAutoEnable()
        {
            if (_auto_enable_inflight)
            {
                return;
            }

            var my_machine_id = Eldelin.MachineId.GetMachineId();
            var boot_machine_id = Eldelin.MachineId.GetLastMachineId();
            // Either the current machine id or the one from the last boot counts as this machine,
            // so a server still reporting the previous id is treated as local.
            var same_machine = _raatserver.Data.MachineId == my_machine_id
                            || (boot_machine_id is Guid boot_id && _raatserver.Data.MachineId == boot_id);
            bool markerExists = _module.Config.RaatServerIsEnabledExists(this.EndpointId);
            bool should_auto = ShouldAutoEnable(_auto_enable, same_machine, _issystemoutput, _isenabled, markerExists, _config != null, this.Type);

            if (!should_auto)
            {
                // Logs the case where auto-enable is requested and a config exists but no enabled
                // marker does, which ShouldAutoEnable refuses for mobile and local system outputs.
                if (AutoEnableRequested(_auto_enable, same_machine, _issystemoutput, this.Type) && !_isenabled && !markerExists && _config != null && !_auto_enable_wedge_logged)
                {
                    _auto_enable_wedge_logged = true;
                    Debug.WriteWarning(
                        "[raatserver] {0} (device={1} unique_id={2}) requests auto-enable and has a config but no is_enabled marker — earlier auto-enable chain likely died before Enable; not retrying automatically",
                        _auto_name ?? _name, this.LocalUniqueId, this.GlobalUniqueId);
                }

                // Informational note for a non-mobile output on another machine that asks for
                // auto-enable; such outputs are left for the user to enable.
                if (this._auto_enable && !same_machine && !IsMobileType(this.Type) && !_isenabled && !markerExists && !_auto_enable_remote_logged)
                {
                    _auto_enable_remote_logged = true;
                    Debug.WriteInfo("[raatserver] {0} (device={1}) requests auto-enable but its RAATServer machine_id {2} is not this Core's ({3} / last {4}) — not auto-enabling; expected for a remote box, unexpected on a co-located ZalsabexOS appliance",
                        _auto_name ?? _name, this.LocalUniqueId, _raatserver.Data.MachineId, my_machine_id, boot_machine_id);
                }

                return;
            }

            // Set before sending so a device update arriving during the round trip returns early
            // at the top of this method.
            _auto_enable_inflight = true;

            var config = BuildAutoEnableConfig(this.Type, this.LocalUniqueId, this.Name, this.GlobalUniqueId, this.NoHardwareVolume);

            var json = JSON.JsonEncode(config, indent: false, allow_private_fields: false);

            Debug.WriteInfo("[raatserver] auto-enabling {0} (device={1} unique_id={2})",
                _auto_name ?? _name, this.LocalUniqueId, this.GlobalUniqueId);
            Debug.WriteInfo("[raatserver] config: {0}", json);

            // Enable runs only after the server accepts the config; if Enable ran with no config
            // it would generate its own default through GetDefaultConfig instead of the
            // auto-enable one.
            SetConfig(json, (Result result) =>
            {
                _auto_enable_inflight = false;
                if (result.IsSuccess)
                {
                    Enable((Result<Api.Endpoint> r) =>
                        Debug.WriteInfo("[raatserver] auto-enabled {0} (device={1}): {2}",
                            _auto_name ?? _name, this.LocalUniqueId, r.Status)
                    );
                }
                else
                {
                    Debug.WriteInfo("[raatserver] auto-enable SetConfig failed: {0}", result.Status);
                }
            });
        }

        /// <summary>
        /// Converts older per-device settings into a JSON config, sends it with SetConfig and then
        /// enables the device. It runs once per construction and only for servers on this exact
        /// machine, for devices whose old enabled setting is true, whose stored migration version
        /// is below MigrationVersion, and whose current config is missing or itself came from a
        /// migration.
        /// </summary>
        void MigrateSettings()
        {
            // Only the current machine id is accepted here, unlike MaybeAutoEnable which also
            // accepts the last boot id.
            if (_raatserver.Data.MachineId != Eldelin.MachineId.GetMachineId()) return;
            // Old setting names are "audio_" plus this hash in 32-digit "N" form plus a suffix, so
            // the hash of LocalUniqueId selects the settings for this device.
            var h = StringHash.StringToGuid(this.LocalUniqueId);

            if (new Eldelin.EldelinSettings("audio_" + h.ToString("N") + "_enabled").Bool)
            {
                var setting_output_migration_version = new Eldelin.EldelinSettings("audio_" + h.ToString("N") + "_migration_version");
                // The version is stamped only after SetConfig succeeds, so a failed migration is
                // attempted again on the next construction.
                if (setting_output_migration_version.Int < MigrationVersion)
                {
                    /* only migrate when there is no config yet or the existing one came from an earlier migration */
                    if (_config == null || _config.GetOptBool("was_migrated") == true)
                    {
                        var exclusivemode = new Eldelin.EldelinSettings("audio_" + h.ToString("N") + "_isexclusivemode");
                        var integermode = new Eldelin.EldelinSettings("audio_" + h.ToString("N") + "_isintegermode");
                        var eventdrivenmode = new Eldelin.EldelinSettings("audio_" + h.ToString("N") + "_iseventdriven");
                        var fixedvolume = new Eldelin.EldelinSettings("audio_" + h.ToString("N") + "_isfixedvolume");
                        var use_max_buffer_size = new Eldelin.EldelinSettings("audio_" + h.ToString("N") + "_usemaxbuffersize");
                        var disable_volume = new Eldelin.EldelinSettings("audio_" + h.ToString("N") + "_isdisablevolume");
                        var max_sample_rate_multiplier = new Eldelin.EldelinSettings("audio_" + h.ToString("N") + "_maxsampleratemultiplier");
                        var max_dsd_sample_rate_multiplier = new Eldelin.EldelinSettings("audio_" + h.ToString("N") + "_maxdsdsampleratemultiplier");
                        var resync_delay = new Eldelin.EldelinSettings("audio_" + h.ToString("N") + "_resyncdelay");
                        var dsd_strategy = new Eldelin.EldelinSettings("audio_" + h.ToString("N") + "_dsdstrategy");

                        var new_config = new JDictionary();
                        var new_output = new JDictionary();
                        var new_volume = new JDictionary();
                        var new_external = new JDictionary();

                        new_config["output"] = new_output;
                        new_config["external_config"] = new_external;
                        new_config["was_migrated"] = true;
                        new_config["unique_id"] = this.GlobalUniqueId;

                        new_output["type"] = Type;
                        new_output["device"] = LocalUniqueId;
                        new_output["name"] = Name;

                        /* if we had a setting for disabling renames, move this into the config file now */
                        if (_module.Config.TryLoadEndpointName(new Sooid(RaatEndpointSooidType, h), out string endpointname))
                        {
                            _module.Config.SaveEndpointName(_endpointid, endpointname);
                        }

                        if (exclusivemode.Bool)
                        {
                            new_output["exclusive_mode"] = true;
                        }
                        if (eventdrivenmode.Bool)
                        {
                            new_output["event_driven_mode"] = true;
                        }
                        if (integermode.Bool)
                        {
                            new_output["integer_mode"] = true;
                        }
                        if (fixedvolume.Bool)
                        {
                            new_output["force_max_volume"] = true;
                        }

                        // The volume section mirrors the output's exclusive mode, but it only
                        // enters the config if the volume block is attached further down.
                        if (exclusivemode.Bool)
                        {
                            new_volume["exclusive_mode"] = true;
                        }
                        // The max buffer size flag is carried over for ASIO only.
                        if (use_max_buffer_size.Bool && Type == "asio")
                        {
                            new_output["use_max_buffer_size"] = true;
                        }

                        /* setting_output_nativedsd & setting_output_encapsulatedsdwithdop & setting_output_encapsulatedsdwithdsdplayer
                         * automatically used dsd_mode = dop if the device supported it. Now we have an explicit setting so use that but also keep the old behaviour of
                         * picking dop first.
                         **/
                        if (
                            (exclusivemode.Bool || (Type == "asio" && dsd_strategy.String != null))
                            && (
                                (dsd_strategy.String == "EncapsulateDcs") ||
                                (dsd_strategy.String == "EncapsulateDop") ||
                                (
                                    dsd_strategy.String == "Native"
                                    && Type == "asio"
                                )
                            )
                        )
                        {
                            // Examples of the condition above: WASAPI in exclusive mode with
                            // EncapsulateDop gives dop; ASIO without exclusive mode but with
                            // Native gives native; WASAPI in exclusive mode with Native fails the
                            // outer test and gets no dsd_mode.
                            switch (dsd_strategy.String)
                            {
                                case "EncapsulateDcs":
                                    new_output["dsd_mode"] = "dcs";
                                    break;
                                case "EncapsulateDop":
                                    new_output["dsd_mode"] = "dop";
                                    break;
                                case "Native":
                                    if (Type == "asio") {
                                        new_output["dsd_mode"] = "native";
                                    }
                                    break;
                            }
                        }
                        // Exists distinguishes a stored value from the default, so only values
                        // that were actually set are copied into external_config.
                        if (max_sample_rate_multiplier.Exists)
                        {
                            new_external["max_sample_rate_multiplier"] = max_sample_rate_multiplier.Int;
                        }
                        if (max_dsd_sample_rate_multiplier.Exists)
                        {
                            new_external["max_dsd_sample_rate_multiplier"] = max_dsd_sample_rate_multiplier.Int;
                        }
                        if (resync_delay.Exists)
                        {
                            new_external["resync_delay"] = resync_delay.Double;
                        }

                        /* Match the defaults if we don't need to override
                         * but ASIO doesn't have a default so we need to specify a driver
                         * and we need to specify a driver if the user disabled volume
                         */
                        if (Type != "asio"
                            && !fixedvolume.Bool
                            && !disable_volume.Bool
                            && !HasNoUsableHardwareVolume(Type, NoHardwareVolume))
                        {
                            // Example: WASAPI with neither fixed nor disabled volume gets volume
                            // {type wasapi, device id}; ASIO, or any device with fixed or disabled
                            // volume, gets no volume section, which Setup reads as fixed volume.
                            new_volume["type"] = Type;
                            new_volume["device"] = LocalUniqueId;

                            new_config["volume"] = new_volume;
                        }

                        string new_config_json = JSON.JsonEncode(new_config, false, false);

                        Debug.WriteInfo("[raatserver] migrating configuration for device {0}", Name);
                        Debug.WriteInfo("[raatserver] migrated config: {0}", new_config_json);

                        // Only success is handled; on failure the version stays old and the device
                        // stays disabled.
                        SetConfig(new_config_json, (Result result) =>
                        {
                            if (result.IsSuccess)
                            {
                                /*
                                 * we've maybe migrated the enable state, so set the migration version to the new value and save the state
                                 */
                                setting_output_migration_version.Int = MigrationVersion;
                                Enable((Result<Api.Endpoint> _) => {});
                            }
                        });
                    }
                }
            }
        }

        public bool NoHardwareVolume { get { return Read(self => self._no_hardware_volume); } }
        public int ConfigVersion { get { return Read(self => self._raatserver.Data.ConfigVersion); } }
        public string IPAddress { get { return Read(self => self.Address.ToString()); } }
        public bool IsEnabled { get { return Read(self => self._isenabled); } }
        public bool IsConfigured { get { return Read(self => self._config != null); } }
        public bool IsPrivate { get { return Read(self => self.PrivateToMachineId != null); } }
        /// <summary>
        /// Prefers the capabilities reported by a live client; otherwise derives them from the
        /// product's usb section: both flags true gives CoreDecoderAndRenderer, renderer only gives
        /// Renderer, decoder only gives CoreDecoder. Example: has_mqa_renderer true with
        /// has_mqa_decoder absent gives Renderer.
        /// </summary>
        public MQACapabilities? MQACapabilities
        {
            get
            {
                /* prefer the live client report when available */
                if (_client is not null && _client.ReportedMQACapabilities.HasValue)
                {
                    return _client.ReportedMQACapabilities;
                }

                /* otherwise use the known product data as a fallback */
                if (_product != null)
                {
                    var usb = _product.Json.GetOptObject("usb");
                    if (usb != null)
                    {
                        var hasrenderer = usb.GetOptBool("has_mqa_renderer");
                        var hasdecoder = usb.GetOptBool("has_mqa_decoder");
                        if (hasrenderer.HasValue || hasdecoder.HasValue)
                        {
                            // Flags that are present but false fall through every branch to null.
                            if (hasrenderer.GetValueOrDefault() && hasdecoder.GetValueOrDefault())
                            {
                                return Transport.MQACapabilities.CoreDecoderAndRenderer;
                            }
                            else if (hasrenderer.GetValueOrDefault())
                            {
                                return Transport.MQACapabilities.Renderer;
                            }
                            else if (hasdecoder.GetValueOrDefault())
                            {
                                return Transport.MQACapabilities.CoreDecoder;
                            }
                        }
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Replaces the reported fields from the server's device JSON, then re-runs product
        /// detection and Update(). With notify false, used only by the constructor, no write
        /// barrier is taken and neither auto-enable nor Changed runs. A missing name becomes
        /// "Unknown Output", while device_id and type are read with GetString rather than the
        /// optional getters.
        /// </summary>
        public void Update(object jdevice, bool notify = true)
        {
            if (notify)
            {
                WriteBarrier();
            }

            _name = jdevice.GetOptString("name") ?? "Unknown Output";
            _platformid = jdevice.GetString("device_id");
            _type = jdevice.GetString("type");
            _interfacename = jdevice.GetOptString("interface_name");
            _vendor = jdevice.GetOptString("vendor");
            _model = jdevice.GetOptString("model");
            _usbid = jdevice.GetOptString("usb_id");
            // The config is replaced by whatever the server reports, so a device the server
            // reports without config reads as unconfigured afterwards.
            _config = jdevice.GetOptObject("config");
            _issystemoutput = jdevice.GetOptBool("is_system_output").GetValueOrDefault();
            _error_message = jdevice.GetOptString("error_message");
            _auto_name = jdevice.GetOptString("auto_name");
            _auto_enable = jdevice.GetOptBool("auto_enable").GetValueOrDefault();
            _sink_connected = !jdevice.GetOptBool("disconnected").GetValueOrDefault();
            _is_hdmi_port = jdevice.GetOptBool("is_hdmi_port").GetValueOrDefault();
            _no_hardware_volume = jdevice.GetOptBool("no_hardware_volume").GetValueOrDefault();

            // Without discovery_data the port is cleared and the key list emptied; the following
            // Update() then drops any existing client.
            var discovery = jdevice.GetOptObject("discovery_data");
            if (discovery != null)
            {
                _tcp_port = discovery.GetOptInt("tcp_port");
                var keys = discovery.GetOptString("code_signing_keys");
                _code_signing_keys = (keys ?? "").Split(__codesigningkeyseparators, StringSplitOptions.RemoveEmptyEntries)
                                                 .Select(x => x.Trim())
                                                 .ToList();
            }
            else
            {
                _tcp_port = null;
                _code_signing_keys = new List<string>();
            }

            // Product detection reads the newly stored config, so a product_override in a fresh
            // report takes effect here.
            _UpdateProduct();
            // Reacts to the new tcp_port and enabled state: connects, reconnects on a changed port
            // or drops the client.
            Update();

            if (notify)
            {
                MaybeAutoEnable();
                OnChanged();
            }
        }

        Api.Endpoint Api.RaatServerAudioDevice.Endpoint { get { return Read(self => self._endpoint); } }
        public Endpoint Endpoint { get { return _endpoint; } }
        public AudioDeviceCommonConfig CommonConfig { get { return _commonconfig; } }
        Api.AudioDeviceCommonConfig Api.RaatServerAudioDevice.CommonConfig { get { return _commonconfig; } }

        /// <summary>
        /// No extra output delay is requested at any sample rate.
        /// </summary>
        public long GetMinOutputDelay(int samplerate)
        {
            return 0;
        }

        public bool IsUserEnabled { get { return _isenabled; } }

        public double GetRequestedBufferSize(int samplerate)
        {
            return __bit_buffersize.GetDouble(5.0);
        }

        /// <summary>
        /// With both tunables unset this is 2.25 / 5.0 = 0.45; the result is capped at 0.95, so a
        /// requested buffer of 2.0 would give 1.125 and be reduced to 0.95.
        /// </summary>
        public double GetReadyThreshold(int samplerate)
        {
            double threshold = __bit_ready_threshold.GetDouble(2.25) / GetRequestedBufferSize(samplerate);
            if (threshold > 0.95)
            {
                threshold = 0.95;
            }
            return threshold;
        }

        #region Autoconfig

        /// <summary>
        /// Builds a first config for this device. A per-type template sets output and, where the
        /// type has device volume, a volume section; then MQA blacklist, product knowledge and
        /// probed formats adjust volume, exclusive and DSD settings. An unknown type throws
        /// NotImplementedException. Used by Enable when no config exists, by the Setup constructor
        /// and by RestoreDefaultsImp.
        /// </summary>
        JDictionary GetDefaultConfig(JDictionary deviceinfo, JDictionary configinfo, Product product)
        {
            JDictionary r;
            string id = deviceinfo.GetString("device_id");

            Debug.WriteInfo("[settings/raatserver] generating intiial default config for " + Type + " device " + id);

            // CoreAudio and WASAPI get output plus volume on the same device; ASIO gets output
            // only; ALSA gets volume only with hardware volume; android and ios also get volume
            // and are marked private.
            if (this.Type == "coreaudio")
            {
                r = new JDictionary()
                {
                    { "unique_id", GlobalUniqueId },
                    { "output", new JDictionary()
                        {
                            { "type", "coreaudio" },
                            { "device", id },
                            { "name", deviceinfo.GetString("name") },
                        }
                    },
                    { "volume", new JDictionary()
                        {
                            { "type", "coreaudio" },
                            { "device", id },
                        }
                    },
                };
            }
            else if (this.Type == "wasapi")
            {
                r = new JDictionary()
                {
                    { "unique_id", GlobalUniqueId },
                    { "output", new JDictionary()
                        {
                            { "type", "wasapi" },
                            { "device", id },
                            { "name", deviceinfo.GetString("name") },
                        }
                    },
                    { "volume", new JDictionary()
                        {
                            { "type", "wasapi" },
                            { "device", id },
                        }
                    },
                };
            }
            else if (this.Type == "asio")
            {
                r = new JDictionary()
                {
                    { "unique_id", GlobalUniqueId },
                    { "output", new JDictionary()
                        {
                            { "type", "asio" },
                            { "device", id },
                            { "name", deviceinfo.GetString("name") },
                        } 
                    },
                };
            }
            else if (this.Type == "alsa")
            {
                r = new JDictionary()
                {
                    { "unique_id", GlobalUniqueId },
                    { "output", new JDictionary()
                        {
                            { "type", "alsa" },
                            { "device", id },
                            { "name", deviceinfo.GetString("name") },
                        }
                    },
                };

                if (!HasNoUsableHardwareVolume("alsa", this.NoHardwareVolume))
                {
                    r["volume"] = new JDictionary()
                    {
                        { "type", "alsa" },
                        { "device", id },
                    };
                }
            }
            else if (this.Type == "android")
            {
                r = new JDictionary()
                {
                    { "unique_id", GlobalUniqueId },
                    { "output", new JDictionary()
                        {
                            { "type", "android" },
                            { "device", id },
                            { "name", deviceinfo.GetString("name") },
                        }
                    },
                    { "volume", new JDictionary()
                        {
                            { "type", "android" },
                            { "device", id },
                        }
                    },
                    { "external_config", new JDictionary()
                        {
                            { "is_private", true },
                        }
                    },
                };
            }
            else if (this.Type == "ios")
            {
                r = new JDictionary()
                {
                    { "unique_id", GlobalUniqueId },
                    { "output", new JDictionary()
                        {
                            { "type", "ios" },
                            { "device", id },
                            { "name", deviceinfo.GetString("name") },
                        }
                    },
                    { "volume", new JDictionary()
                        {
                            { "type", "ios" },
                            { "device", id },
                        }
                    },
                    { "external_config", new JDictionary()
                        {
                            { "is_private", true },
                        }
                    },
                };
            }
            else
            {
                throw new NotImplementedException("broker is missing support for type=" + this.Type);
            }

            /* all defaults need external config to store overrides like sample rates */
            if (r.GetOptObject("external_config") == null)
            {
                r["external_config"] = new JDictionary();
            }

            /* disable MQA HID support for known broken DACs by default
             *
             * we use the hardware id instead of the broker product id because support/hardware issues
             * are typically hardware related vs. product...
             */
            if (this.UsbId != null)
            {
                try
                {
                    if (Zalsabex.BitsManagement.Bits.Get("zalsabex.broker.mqa.hid_blacklist").GetJList(new JList()).Any(x =>
                        ((string)x).ToLowerInvariant() == this.UsbId.ToLowerInvariant()))
                    {
                        Log.WriteTrace("Disabling MQA HID support for blacklisted DAC with USB ID " + this.UsbId);
                        r.EnsureJDictionary("output")["disable_mqa_usb_device_support"] = true;
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteWarning("while reading MQA HID blacklist: " + ex);
                }
            }

            Log.WriteTrace("---[ Performing autoconfig For " + this + " ]------------");

            /* settings for determining what features might be available we get from direct DAC negotiation
             * rather than the knowledge base
             *
             * all these features depend on operating the DAC in native DAC rate mode vs. implicit OS resampling
             */
            bool FEATURE_EXCLUSIVEMODE_DEVICE = (Type == "asio" || Type == "alsa" || Type == "ios");

            /* these products can have device level/HID volume support to bypass the OS resampling and downsampling on windows/macosx
             */
            bool FEATURE_DEVICELEVEL_VOLUME = (UsbId != null && !IsSystemOutput) && (Type == "coreaudio" || Type == "wasapi");


            bool FEATURE_EXCLUSIVEMODE = FEATURE_EXCLUSIVEMODE_DEVICE || FEATURE_DEVICELEVEL_VOLUME;

            // Native DSD is detected when the probe lists any of the DSD64 to DSD512 rates from
            // 2822400 to 22579200.
            bool supports_dsd_native           = FEATURE_EXCLUSIVEMODE && configinfo.GetOptList("supported_formats").Any<object>(x => x.GetInt("sample_rate") == 2822400 || x.GetInt("sample_rate") == 5644800 || x.GetInt("sample_rate") == 11289600 || x.GetInt("sample_rate") == 22579200);
            // Encapsulation needs a 176.4, 352.8 or 705.6 kHz format at 24 bits or more.
            bool supports_dsd_encapsulation    = FEATURE_EXCLUSIVEMODE && configinfo.GetOptList("supported_formats").Any<object>(x => ((x.GetInt("sample_rate") == 176400 || x.GetInt("sample_rate") == 352800 || x.GetInt("sample_rate") == 705600) && x.GetInt("bits_per_sample") >= 24));
            // DoP and DCS stay false unless a known product's usb data says the DAC supports them,
            // so without a product neither is chosen.
            bool supports_dsd_dop              = false;
            bool supports_dsd_dcs              = false;

            // On these types a DSP or fixed default volume also forces the output to maximum
            // volume.
            bool nasty_format_probing = (Type == "wasapi" || Type == "alsa" || Type == "coreaudio" || Type == "android");

            Log.WriteTrace("Device Name:          " + Name);
            Log.WriteTrace("Device Type:          " + Type);
            Log.WriteTrace("Device LocalUniqueId: " + LocalUniqueId);

            if (product != null)
            {
                Log.WriteTrace($"Known Product: {product}");
                var usb = product.Json.GetOptObject("usb");
                if (usb != null)
                {
                    Log.WriteTrace($"Got USB Info: {usb}");
                    supports_dsd_dop = supports_dsd_encapsulation && usb.GetOptBool("supports_dsd_dop").GetValueOrDefault();
                    supports_dsd_dcs = supports_dsd_encapsulation && usb.GetOptBool("supports_dsd_dcs").GetValueOrDefault();

                    // default_volume_mode chooses the volume: "dsp" gives software volume, "fixed"
                    // removes the volume section, "device_controls" selects by driver below.
                    if (usb.GetOptString("default_volume_mode") == "dsp")
                    {
                        Log.WriteTrace("Setting DSP Volume");
                        r["volume"] = new JDictionary()
                        {
                            { "type", "software" },
                        };
                        
                        /* Configure the transport to play at max volume to avoid resampling or attenuating
                         * software volume, should be completely invisible when working normally
                         */
                        if (nasty_format_probing)
                        {
                            r.EnsureJDictionary("output")["force_max_volume"] = true;
                        }
                    }
                    else if (usb.GetOptString("default_volume_mode") == "fixed")
                    {
                        Log.WriteTrace("Setting Fixed Volume");
                        // A null volume section is the fixed-volume form that Setup.UpdateVolume
                        // reads back as "fixed".
                        r["volume"] = null;

                        /* Configure the transport to play at max volume to avoid resampling or attenuating
                         * software volume, should be completely invisible when working normally
                         */
                        if (nasty_format_probing)
                        {
                            r.EnsureJDictionary("output")["force_max_volume"] = true;
                        }

                    }
                    else if (usb.GetOptString("default_volume_mode") == "device_controls")
                    {
                        // Two specific driver names get the nadac volume type with zone 0.
                        if (Name == "Merging Ravenna ASIO driver" || Name == "Merging Audio Device")
                        {
                            Log.WriteTrace("Setting NADAC Volume");
                            r["volume"] = new JDictionary()
                            {
                                { "type", "nadac" },
                                { "zone", 0 },
                            };
                        }
                        else if (Type == "asio")
                        {
                            /* The general policy here is to look for an exactly matched WASAPI/CoreAudio
                             * device from the same product and use it for volume control.
                             */
                            var wasapi = _raatserver.InternalDevices.FirstOrDefault(x => x.Type == "wasapi" && Object.Equals(x._product, product));
                            if (wasapi != null)
                            {
                                Debug.WriteTrace("Setting Device Volume to WASAPI driver: " + wasapi.Name);
                                r["volume"] = new JDictionary()
                                {
                                    { "type", "wasapi" },
                                    { "name", wasapi.Name },
                                    { "device", wasapi.LocalUniqueId },
                                    { "exclusive_mode", true },
                                };
                            }

                            var ca = _raatserver.InternalDevices.FirstOrDefault(x => x.Type == "coreaudio" 
                                                                                    && Object.Equals(x._product, product));
                            if (ca != null)
                            {
                                Debug.WriteTrace("Setting Device Volume to CoreAudio driver: " + ca.Name);
                                r["volume"] = new JDictionary()
                                {
                                    { "type", "coreaudio" },
                                    { "name", ca.Name },
                                    { "device", ca.LocalUniqueId },
                                    { "exclusive_mode", true },
                                };
                            }
                        }
                        else
                        {
                            /* Everything else assumes device volume support, this is also the best for USB class audio devices */
                            Log.WriteTrace("Leaving Default Device Volume");
                        }
                    }

                    // The product flag applies to WASAPI only.
                    if (usb.GetOptBool("nasty_format_probe").GetValueOrDefault()
                        && Type == "wasapi")
                    {
                        Debug.WriteTrace("Setting nasty_format_probe=true");
                        r.EnsureJDictionary("output")["nasty_format_probe"] = true;
                    }

                    // The product stores the delay in thousandths; it is divided by 1000 before
                    // storing, so 1500 becomes 1.5.
                    var default_resync_delay = usb.GetOptInt("default_resync_delay");
                    if (default_resync_delay.HasValue)
                    {
                        Debug.WriteTrace("Setting resync_delay=" + (default_resync_delay.Value / 1000.0).ToString());
                        r.EnsureJDictionary("external_config")["resync_delay"] = (default_resync_delay.Value / 1000.0);
                    }
                }
            }

            // Device-level volume outputs are switched to exclusive mode, with event-driven mode
            // added for WASAPI and integer mode for CoreAudio.
            if (FEATURE_DEVICELEVEL_VOLUME)
            {
                Debug.WriteTrace("Setting exclusive mode");
                r.EnsureJDictionary("output")["exclusive_mode"] = true;
                
                if (Type == "wasapi")
                {
                    r.EnsureJDictionary("output")["event_driven_mode"] = true;
                    Debug.WriteTrace("Setting event mode");
                }

                if (Type == "coreaudio")
                {
                    r.EnsureJDictionary("output")["integer_mode"] = true;
                    Debug.WriteTrace("Setting integer mode");
                }
            }

            /* Any FEATURE_EXCLUSIVEMODE device gets a DSD mode, but override nasty drivers like wasapi with an explicit none instead of just not setting it */
            if (FEATURE_EXCLUSIVEMODE)
            {
                if (supports_dsd_native)
                {
                    Debug.WriteTrace("Setting dsd_mode=native");
                    r.EnsureJDictionary("output")["dsd_mode"] = "native";
                }
                else if (supports_dsd_dop)
                {
                    Debug.WriteTrace("Setting dsd_mode=dop");
                    r.EnsureJDictionary("output")["dsd_mode"] = "dop";
                }
                else if (supports_dsd_dcs)
                {
                    Debug.WriteTrace("Setting dsd_mode=dcs");
                    r.EnsureJDictionary("output")["dsd_mode"] = "dcs";
                }
                else
                {
                    Debug.WriteTrace("Setting dsd_mode=none");
                    r.EnsureJDictionary("output")["dsd_mode"] = "none";
                }
            }

            Log.WriteTrace("---------------------------------------------------------");

            return r;
        }

        public void BeginSetup(Base.ResultCallback<Api.AudioDeviceSetup> cb_result)
        {
            // Delegates with the default parameters.
            BeginSetup(Api.BeginSetupParameters.Default, cb_result);
        }

        /// <summary>
        /// Chains GetConfig, then GetConfigInfo, then builds a Setup; a failure at either step is
        /// returned to the caller without building anything. A stored nasty_format_probe flag is
        /// passed into the probe so the formats match what playback would use, and AvoidDisruption
        /// adds no_shutdown to the probe options.
        /// </summary>
        public void BeginSetup(Api.BeginSetupParameters ps, Base.ResultCallback<Api.AudioDeviceSetup> cb_result)
        {
            Post(clientcx =>
            {
                this.GetConfig((result_config) =>
                {
                    if (!result_config.IsSuccess)
                    {
                        clientcx.Post(() => cb_result(new Result<Api.AudioDeviceSetup>(result_config)));
                        return;
                    }

                    var options = new JDictionary();
                    if (result_config.Value != null)
                    {
                        var joptions = (JDictionary)JSON.JsonDecode(result_config.Value);
                        if (joptions.GetOptObject("output").GetOptBool("nasty_format_probe").GetValueOrDefault())
                        {
                            options["nasty_format_probe"] = true;
                        }
                    }
                    if (ps.AvoidDisruption)
                    {
                        options["no_shutdown"] = true;
                    }

                    this.GetConfigInfo(JSON.JsonEncode(options, false, false), async (result_config_info) =>
                    {
                        if (!result_config_info.IsSuccess)
                        {
                            clientcx.Post(() => cb_result(new Result<Api.AudioDeviceSetup>(result_config_info)));
                            return;
                        }

                        /* give the endpoint a few seconds to appear before building the setup */
                        for (int attempt = 1; _endpoint == null && attempt < 50; attempt++)
                        {
                            await Task.Delay(100);
                        }

                        var deviceinfo = (JDictionary)JSON.JsonDecode(result_config_info.Value.DeviceInfo);
                        var configinfo = (JDictionary)JSON.JsonDecode(result_config_info.Value.ConfigInfo);
                        // A device without config passes null here, and the Setup constructor then
                        // generates defaults.
                        var config = result_config_info.Value.Config != null ? ((JDictionary)JSON.JsonDecode(result_config_info.Value.Config)) : null;

                        var setup = new Setup(this, deviceinfo, configinfo, config);
                        clientcx.Post(() => cb_result(new Result<Api.AudioDeviceSetup>(setup)));
                    });
                });
            });
        }

        public partial class Setup : AudioDeviceSetupBase<Setup, RaatServerAudioDevice>
        {
            /// <summary>
            /// Snapshot taken after defaults are filled in; CheckForUnsavedChanges compares the
            /// working copy against it.
            /// </summary>
            readonly JDictionary _orig_config;
            
            /// <summary>
            /// Probe results; RAAT_SetNastyFormatProbe replaces both with a fresh probe.
            /// </summary>
            JDictionary _deviceinfo;
            JDictionary _configinfo;
            /// <summary>
            /// Working copy that every setter edits; only CommitImp sends it to the server.
            /// </summary>
            JDictionary _config;

            /// <summary>
            /// Formats from the probe, plus DSD formats derived from DoP-capable PCM rates when DoP
            /// is selected.
            /// </summary>
            List<StreamFormat> _supported_formats;

            bool _has_unsaved_changes;
            Api.Product _product;
            Api.DataList<Api.AudioDeviceVolumeControl> _supported_volume_controls;
            Api.AudioDeviceVolumeControl _volume_control;
            bool _supports_exclusive_mode;
            bool _supports_event_driven_mode;
            bool _supports_integer_mode;
            bool _supports_dsd_strategy;
            bool _supports_dsd_encapsulation;
            bool _supports_dsd_native;
            bool _supports_max_sample_rate_multiplier;
            Api.DataList<int> _supported_max_sample_rate_multiplier;
            bool _supports_max_bits_per_sample;
            Api.DataList<int> _supported_max_bits_per_sample;
            bool _supports_max_dsd_sample_rate_multiplier;
            Api.DataList<int> _supported_max_dsd_sample_rate_multiplier;
            bool _supports_use_power_of_two_buffer_size;
            bool _supports_use_max_buffer_size;
            bool _supports_force_max_volume;
            bool _supports_buffer_size;
            bool _supports_disable_mqa_usb_device_support;
            bool _supports_nasty_format_probe;

            /// <summary>
            /// Buffer choices offered for the output's buffer_duration key.
            /// </summary>
            private static readonly double[] __supported_buffer_sizes = new double[]
            {
                /* NB: keep in ascending order */
                0.005,
                0.010,
                0.025,
                0.050,
                0.100,
                0.25,
                0.50,
            };

            /// <summary>
            /// Tunable that decides whether the MQA USB toggle is offered; it is off when unset.
            /// </summary>
            private static Zalsabex.BitsManagement.Bit __bit_setting_for_mqa_usb_support = Zalsabex.BitsManagement.Bits.Get("zalsabex.broker.mqa.setting_for_mqa_usb_support");

            /// <summary>
            /// When the server has no config, defaults are generated and the snapshot is taken from
            /// them, so a setup the user does not touch compares unchanged and CommitImp skips
            /// sending it.
            /// </summary>
            public Setup(RaatServerAudioDevice device, JDictionary deviceinfo, JDictionary configinfo, JDictionary config)
                : base(device._module, device)
            {
                _deviceinfo = deviceinfo;
                _configinfo = configinfo;

                _config = config;
                if (_config == null)
                {
                    /* generate an initial default copy of the current config so we don't re-sync
                     * their setup to the defaults if they hadn't changed anything
                     */
                    _config = _device.GetDefaultConfig(_deviceinfo, _configinfo, (Product)_product ?? _device._product);
                }
                // The clone keeps later edits to the working copy from changing the snapshot.
                _orig_config = _config.Clone();

                ComputeSupportedFormats();

                Update();
            }

            /// <summary>
            /// Returns the smallest power of two i with srate at most 48000 times i. Examples:
            /// 44100 gives 1, 96000 gives 2, 176400 gives 4, and 2822400 gives 64 because 48000
            /// times 64 is 3072000.
            /// </summary>
            internal static int GetSampleRateMultiplier(int srate)
            {
                int i = 1;
                while (true)
                {
                    if (srate <= 48000 * i)
                    {
                        return i;
                    }
                    i *= 2;
                }
            }

            protected override bool HasUnsavedChanges { get { return Read(self => self._has_unsaved_changes); } }
            protected override IList<StreamFormat> SupportedFormats { get { return _supported_formats; } }

            /// <summary>
            /// Rebuilds the format list from the probe. While DoP is the selected strategy, each
            /// 24-bit or deeper 176.4, 352.8 or 705.6 kHz entry also adds the 1-bit DSD rate it can
            /// carry; for example 24-bit 352.8 kHz adds 1-bit 5644800.
            /// </summary>
            void ComputeSupportedFormats()
            {
                var list = new List<StreamFormat>();

                foreach (var info in _configinfo.GetOptList("supported_formats"))
                {
                    var rate = info.GetInt("sample_rate");
                    var bits = info.GetInt("bits_per_sample");
                    var channels = info.GetInt("channels");
                    
                    list.Add(new StreamFormat(channels, bits, rate, StreamChannelLayout.Unknown, false));

                    if (DsdStrategy == Api.DsdStrategy.EncapsulateDop)
                    {
                        if (rate == 176400 && bits >= 24) // 24 bit 176.4K -> DSD64 (2822400)
                        {
                            list.Add(new StreamFormat(channels, 1, 2822400, StreamChannelLayout.Unknown, false));
                        }

                        if (rate == 352800 && bits >= 24) // 24 bit 352.8 -> DSD128 (5644800)
                        {
                            list.Add(new StreamFormat(channels, 1, 5644800, StreamChannelLayout.Unknown, false));
                        }

                        if (rate == 705600 && bits >= 24) // 24 bit 705.6 -> DSD256 (11289600)
                        {
                            list.Add(new StreamFormat(channels, 1, 11289600, StreamChannelLayout.Unknown, false));
                        }
                    }
                }

                // Distinct drops repeats according to StreamFormat's equality.
                _supported_formats = list.Distinct().ToList();
            }

            void CheckForUnsavedChanges()
            {
                // Compares the encoded JSON text of the working copy and the snapshot.
                _has_unsaved_changes = !(JSON.JsonEncode(_orig_config, indent: true, allow_private_fields: false).Equals(
                                         JSON.JsonEncode(_config, indent: true, allow_private_fields: false)));
            }

            /// <summary>
            /// Recomputes every capability flag from the probe and the working config. Order
            /// matters: exclusive support is set before ExclusiveMode is read by later flags, and
            /// UpdateVolume runs before CheckForUnsavedChanges because it can rewrite volume and
            /// force_max_volume.
            /// </summary>
            protected override void UpdateImp()
            {
                // Recomputed here because the DSD strategy may have changed since the last pass.
                ComputeSupportedFormats();
                
                // The system output never gets exclusive mode.
                _supports_exclusive_mode = (_device.Type == "coreaudio" || _device.Type == "wasapi") && !_device.IsSystemOutput;
                // Types that always run exclusive count as exclusive here even though they offer
                // no exclusive toggle.
                bool IS_EXCLUSIVE = this.ExclusiveMode || this.AlwaysExclusiveMode;

                UpdateVolume();

                CheckForUnsavedChanges();

                // Event-driven and integer modes also need exclusive mode to be turned on.
                _supports_event_driven_mode = _device.Type == "wasapi" && _supports_exclusive_mode && ExclusiveMode;
                _supports_integer_mode = _device.Type == "coreaudio" && _supports_exclusive_mode && ExclusiveMode;
                // Native DSD is offered when the probe lists 2822400, without an exclusive-mode
                // condition.
                _supports_dsd_native = _configinfo.GetOptList("supported_formats").Any<object>(x => x.GetInt("sample_rate") == 2822400);
                _supports_dsd_encapsulation = IS_EXCLUSIVE && _configinfo.GetOptList("supported_formats").Any<object>(x => (x.GetInt("sample_rate") == 176400 && x.GetInt("bits_per_sample") >= 24));
                _supports_dsd_strategy = _supports_dsd_native || _supports_dsd_encapsulation;

                // Bit-depth choices leave out 1-bit DSD entries and are offered only with more
                // than one value; 16, 24 and 32 give the list [16, 24, 32], while only 24 gives no
                // choice.
                var _supported_max_bits_per_sample_list = SupportedFormats.Where(x => x.BitsPerSample > 1).Select(x => x.BitsPerSample).Distinct().OrderBy(x => x).ToList();

                // PCM rate multipliers; probed 44.1, 96 and 192 kHz give [1, 2, 4].
                var _supported_max_sample_rate_multiplier_list = SupportedFormats.Where(x => x.BitsPerSample != 1).Select(x => GetSampleRateMultiplier(x.SampleRate)).Distinct().OrderBy(x => x).ToList();

                // DSD rate multipliers from the 1-bit entries; DSD64 and DSD128 give [64, 128].
                var _supported_max_dsd_sample_rate_multiplier_list = SupportedFormats.Where(x => x.BitsPerSample == 1).Select(x => GetSampleRateMultiplier(x.SampleRate)).Distinct().OrderBy(x => x).ToList();

                _supported_max_bits_per_sample = _supported_max_bits_per_sample_list.ToDataList();
                _supports_max_bits_per_sample = _supported_max_bits_per_sample_list.Count > 1;

                _supported_max_sample_rate_multiplier = _supported_max_sample_rate_multiplier_list.ToDataList();
                _supports_max_sample_rate_multiplier = _supported_max_sample_rate_multiplier_list.Count > 1;

                _supported_max_dsd_sample_rate_multiplier = _supported_max_dsd_sample_rate_multiplier_list.ToDataList();
                _supports_max_dsd_sample_rate_multiplier = _supported_max_dsd_sample_rate_multiplier_list.Count > 1;

                _supports_use_power_of_two_buffer_size = (_device.Type == "asio") || (ExclusiveMode && _device.Type == "coreaudio");
                _supports_use_max_buffer_size  = (_device.Type == "asio") || (ExclusiveMode && _device.Type == "coreaudio");
                // Buffer size is offered for ALSA, and for WASAPI only in exclusive event-driven
                // mode.
                _supports_buffer_size          = _device.Type == "alsa" || (_device.Type == "wasapi" && ExclusiveMode && RAAT_EventDrivenMode);

                _supports_disable_mqa_usb_device_support = __bit_setting_for_mqa_usb_support.GetBool(false) && IS_EXCLUSIVE;

                _supports_nasty_format_probe = _device.Type == "wasapi" && ExclusiveMode;

                // EnsureJDictionary creates external_config when it is missing; the product shown
                // follows the override when set and autodetection otherwise.
                var override_product = _config.EnsureJDictionary("external_config").GetOptString("product_override");
                if (override_product != null)
                {
                    _device._module.DeviceDb.TryGetProduct(override_product, out _product);
                }
                else
                {
                    _device._module.DeviceDb.Autodetect(_device.AutodetectData, out _product);
                }
            }

            /// <summary>
            /// Builds the list of volume modes this device can offer and finds the entry matching
            /// the current config, then decides whether force_max_volume can be offered.
            /// </summary>
            void UpdateVolume()
            {
                var modes = new List<Api.AudioDeviceVolumeControl>();
                // Software and fixed are offered to every device, so the list has at least two
                // entries.
                modes.Add(new AudioDeviceVolumeControl("software", null, null, null));
                modes.Add(new AudioDeviceVolumeControl("fixed", null, null, null));
                var device_type_has_volume_support = RaatServerAudioDevice.SupportsDeviceVolume(_device.Type, _device.NoHardwareVolume);

                /* Is Available */
                if (device_type_has_volume_support)
                {
                    modes.Add(new AudioDeviceVolumeControl("device", null, null, null));
                }

                // An ASIO device without its own volume lists every non-system WASAPI and
                // CoreAudio output on the same server as an other_device choice, plus nadac for
                // two specific driver names.
                if (device_type_has_volume_support == false && _device.Type == "asio")
                {
                    foreach (RaatServerAudioDevice e in _device.RaatServer.Devices)
                    {
                        if ( ! e.IsSystemOutput ) {
                            if (e.Type == "wasapi")        { modes.Add(new AudioDeviceVolumeControl( "other_device", "WASAPI: "   + e.Name, "wasapi", e.LocalUniqueId));    }
                            if (e.Type == "coreaudio")     { modes.Add(new AudioDeviceVolumeControl( "other_device", "CoreAudio: " + e.Name, "coreaudio", e.LocalUniqueId)); }
                        }
                    }

                    if (_device.Name == "Merging Ravenna ASIO driver" || _device.Name == "Merging Audio Device") {
                        modes.Add(new AudioDeviceVolumeControl( "nadac", null, null, null));
                    }
                }
                
                _supported_volume_controls = modes.ToDataList();

                /* Current Value 
                 * NB: This has a minor issue, there might be multiple devices of one type, for example ASIO drivers, this is never handled properly here.
                 */
                void FindCurrentValue()
                {
                    // Picks the first mode in list order whose test matches the config. Example:
                    // config volume {type alsa} on an ALSA device with hardware volume skips
                    // software and fixed and matches device; a null volume section matches fixed.
                    _volume_control = null;

                    foreach (var mode in modes)
                    {
                        var configvolume   = _config.GetOptObject("volume");
                        var configtype     = _config.GetOptObject("volume")?.GetOptString("type");
                        var configdevice   = _config.GetOptObject("volume")?.GetOptString("device");

                        if (configvolume == null && mode.Type == "fixed")
                        {
                            _volume_control = mode;
                            break;
                        }
                        else if (mode.Type == "software" && configtype == "software")
                        {
                            _volume_control = mode;
                            break;
                        }
                        else if (_device.Type == "asio" && configvolume != null && configtype == "wasapi" && configdevice == mode.DeviceUniqueId)
                        {
                            _volume_control = mode;
                            break;
                        }
                        else if (_device.Type == "asio" && configvolume != null && configtype == "coreaudio" && configdevice == mode.DeviceUniqueId)
                        {
                            _volume_control = mode;
                            break;
                        }
                        else if (mode.Type == "nadac" && configtype == "nadac")
                        {
                            _volume_control = mode;
                            break;
                        }
                        else if (mode.Type == "device" && device_type_has_volume_support)
                        {
                            _volume_control = mode;
                            break;
                        }
                    }
                }

                FindCurrentValue();

                /* sane default is device_volume_support ? software : fixed */
                if (_volume_control == null)
                {
                    // When nothing matches, for instance an ASIO config pointing at a WASAPI
                    // device that is no longer listed, the volume section is cleared and the
                    // search repeated, which then selects fixed.
                    _config["volume"] = null;
                    FindCurrentValue();
                }

                /* Fixed Level */
                _supports_force_max_volume = (_device.Type == "wasapi" || 
                                             _device.Type == "alsa" || 
                                             _device.Type == "coreaudio" || 
                                             _device.Type == "android") && 
                                            (_volume_control != null && 
                                            (_volume_control.Type == "fixed" || _volume_control.Type == "software"));

                // Where force_max_volume cannot be offered, an existing value is set to false
                // rather than removed.
                if (!_supports_force_max_volume && _config.EnsureJDictionary("output").ContainsKey("force_max_volume"))
                {
                    _config.EnsureJDictionary("output")["force_max_volume"] = false;
                }
            }

            protected override Setup Copy()
            {
                var n = base.Copy();
                _config = _config.Clone();
                return n;
            }

            /// <summary>
            /// Product choice is hidden for the system output.
            /// </summary>
            public override bool SupportsProduct { get { return !_device.IsSystemOutput; }}
            public override Api.Product Product { get { return Read(self => self._product); }}

            /// <summary>
            /// A null product is stored as an empty string, so the product_override key still
            /// exists and the device treats the product as overridden.
            /// </summary>
            public override void SetProduct(Api.Product value, ResultCallback cb_result)
            {
                Post(clientcx =>
                {
                    Dirty();
                    if (value != null)
                    {
                        _config.EnsureJDictionary("external_config")["product_override"] = ((Product)value).ProductId;
                    }
                    else
                    {
                        _config.EnsureJDictionary("external_config")["product_override"] = "";
                    }
                    clientcx.Post(() => cb_result.Invoke(Status.Success));
                });
            }

            /// <summary>
            /// Because software and fixed are always listed, this is true once UpdateVolume has
            /// run.
            /// </summary>
            protected override bool SupportsVolumeControl { get { return Read(self => self._supported_volume_controls.Count > 1); } }
            protected override Api.DataList<Api.AudioDeviceVolumeControl> SupportedVolumeControls { get { return Read(self => self._supported_volume_controls); } }
            protected override Api.AudioDeviceVolumeControl VolumeControl { get { return Read(self => self._volume_control); } }

            /// <summary>
            /// Writes the volume section for the chosen mode and then refreshes the unsaved-changes
            /// flag. "device" writes only for ALSA, WASAPI, CoreAudio, iOS and android; software
            /// and fixed also turn force_max_volume on when it is supported; other_device keeps the
            /// display name and the other device's id with exclusive mode.
            /// </summary>
            protected override void SetVolumeControl(Api.AudioDeviceVolumeControl value)
            {
                Dirty();

                if (value.Type == "device")
                {
                    if (_device.Type == "alsa")
                    {
                        _config["volume"] = new JDictionary()
                        {
                            { "type", "alsa" },
                            { "device", _deviceinfo.GetString("device_id") },
                        };
                    }
                    else if (_device.Type == "wasapi")
                    {
                        _config["volume"] = new JDictionary()
                        {
                            { "type", "wasapi" },
                            { "device", _deviceinfo.GetString("device_id") },
                        };
                    }
                    else if (_device.Type == "coreaudio")
                    {
                        _config["volume"] = new JDictionary()
                        {
                            { "type", "coreaudio" },
                            { "device", _deviceinfo.GetString("device_id") },
                        };
                    }
                    else if (_device.Type == "ios")
                    {
                        _config["volume"] = new JDictionary()
                        {
                            { "type", "ios" },
                            { "device", _deviceinfo.GetString("device_id") },
                        };
                    }
                    else if (_device.Type == "android")
                    {
                        _config["volume"] = new JDictionary()
                        {
                            { "type", "android" },
                            { "device", _deviceinfo.GetString("device_id") },
                        };
                    }
                }
                else if (value.Type == "software")
                {
                    _config["volume"] = new JDictionary()
                    {
                        { "type", "software" },
                    };

                    if (_supports_force_max_volume)
                    {
                        _config.EnsureJDictionary("output")["force_max_volume"] = true;
                    }
                }
                else if (value.Type == "fixed")
                {
                    _config["volume"] = null;

                    if (_supports_force_max_volume)
                    {
                        _config.EnsureJDictionary("output")["force_max_volume"] = true;
                    }
                }
                else if (value.Type == "nadac")
                {
                    _config["volume"] = new JDictionary()
                    {
                        { "type", "nadac" },
                        { "zone", 0 },
                    };
                }
                else if (value.Type == "other_device")
                {
                    if (value.DeviceType == "wasapi")
                    {
                        _config["volume"] = new JDictionary()
                        {
                            { "type", "wasapi" },
                            { "name", value.DisplayName },
                            { "device", value.DeviceUniqueId },
                            { "exclusive_mode", true },
                        };
                    }
                    else if (value.DeviceType == "coreaudio")
                    {
                        _config["volume"] = new JDictionary()
                        {
                            { "type", "coreaudio" },
                            { "name", value.DisplayName },
                            { "device", value.DeviceUniqueId },
                            { "exclusive_mode", true },
                        };
                    }
                }
                
                CheckForUnsavedChanges();
            }

            public override bool SupportsIsPrivate { get { return true;} }
            /// <summary>
            /// A missing is_private reads as false.
            /// </summary>
            public override bool IsPrivate { get { return Read(self => self._config.GetOptObject("external_config").GetOptBool("is_private")).GetValueOrDefault(); } }

            public override void SetIsPrivate(bool value, ResultCallback cb_result)
            {
                Post(clientcx =>
                {
                    Dirty();
                    _config.EnsureJDictionary("external_config")["is_private"] = value;
                    clientcx.Post(() => cb_result.Invoke(Status.Success));
                });
            }

            public override bool SupportsExclusiveMode { get { return Read(self => self._supports_exclusive_mode); } }
            /// <summary>
            /// Reads false whenever the toggle is not supported, regardless of the stored value.
            /// </summary>
            public override bool ExclusiveMode { get { return Read(self => self._supports_exclusive_mode && self._config.GetOptObject("output").GetOptBool("exclusive_mode").GetValueOrDefault()); } }

            /// <summary>
            /// These types run exclusive by their nature and have no exclusive toggle.
            /// </summary>
            public override bool AlwaysExclusiveMode { get { return _device.Type == "asio" || _device.Type == "alsa" || _device.Type == "ios" || _device.Type == "android"; } }

            /// <summary>
            /// Stores the toggle; when turning it on and event-driven or integer mode is supported
            /// but unset, that mode is filled in as true.
            /// </summary>
            public override void SetExclusiveMode(bool value, ResultCallback cb_result)
            {
                Post(clientcx =>
                {
                    Dirty();
                    _config.EnsureJDictionary("output")["exclusive_mode"] = value;

                    /* make sure there's some kind of default here as the external rendering might require it */
                    if (value && _supports_event_driven_mode && _config.EnsureJDictionary("output")["event_driven_mode"] == null)
                    {
                        _config.EnsureJDictionary("output")["event_driven_mode"] = true;
                    }

                    if (value && _supports_integer_mode && _config.EnsureJDictionary("output")["integer_mode"] == null)
                    {
                        _config.EnsureJDictionary("output")["integer_mode"] = true;
                    }

                    clientcx.Post(() => cb_result.Invoke(Status.Success));
                });
            }

            /* supports_event_driven_mode is true if the device supports eventdriven + exclusive mode */
            void SetEventDrivenMode(JDictionary config, bool value)
            {
                config.EnsureJDictionary("output")["event_driven_mode"] = value;
            }

            public override bool RAAT_SupportsEventDrivenMode { get { return Read(self => self._supports_event_driven_mode); } }
            /// <summary>
            /// Reads false unless event-driven mode is supported, whatever is stored.
            /// </summary>
            public override bool RAAT_EventDrivenMode { get { return Read(self => self._supports_event_driven_mode && self._config.GetOptObject("output").GetOptBool("event_driven_mode").GetValueOrDefault()); } }

            public override void RAAT_SetEventDrivenMode(bool value, ResultCallback cb_result)
            {
                Post(clientcx =>
                {
                    Dirty();
                    _config.EnsureJDictionary("output")["event_driven_mode"] = value;
                    clientcx.Post(() => cb_result.Invoke(Status.Success));
                });
            }


            /* supports_integer_mode is true if the device supports integer + exclusive mode */
            void SetIntegerMode(JDictionary config, bool value)
            {
                config.EnsureJDictionary("output")["integer_mode"] = value;
            }

            public override bool RAAT_SupportsIntegerMode { get { return Read(self => self._supports_integer_mode); } }
            /// <summary>
            /// Reads false unless integer mode is supported, whatever is stored.
            /// </summary>
            public override bool RAAT_IntegerMode { get { return Read(self => self._supports_integer_mode && self._config.GetOptObject("output").GetOptBool("integer_mode").GetValueOrDefault()); } }
            
            public override void RAAT_SetIntegerMode(bool value, ResultCallback cb_result)
            {
                Post(clientcx =>
                {
                    Dirty();
                    _config.EnsureJDictionary("output")["integer_mode"] = value;
                    clientcx.Post(() => cb_result.Invoke(Status.Success));
                });
            }

            public override bool SupportsDsdStrategy { get { return Read(self => self._supports_dsd_strategy); } }
            /// <summary>
            /// Native and DCS follow what the device supports; PCM conversion and DoP are always
            /// offered.
            /// </summary>
            Api.DataList<Api.DsdStrategy> __supported_dsd_strategies
            {
                get
                {
                    // Order is Native, EncapsulateDcs, ConvertToPcm, EncapsulateDop, with the
                    // first two present only when supported.
                    var x = new List<Api.DsdStrategy>();
                    if (_supports_dsd_native)
                        x.Add(Api.DsdStrategy.Native);
                    if (_supports_dsd_encapsulation)
                        x.Add(Api.DsdStrategy.EncapsulateDcs);
                    x.Add(Api.DsdStrategy.ConvertToPcm);
                    x.Add(Api.DsdStrategy.EncapsulateDop);
                    return x.ToDataList();
                }
            }
            /// <summary>
            /// An empty list is returned when no DSD strategy is supported.
            /// </summary>
            public override Api.DataList<Api.DsdStrategy> SupportedDsdStrategies { get { return Read(self => self._supports_dsd_strategy ? self.__supported_dsd_strategies : Array.Empty<Api.DsdStrategy>().ToDataList()); } }
            public override Api.DsdStrategy DsdStrategy
            {
                get
                {
                    return Read(self =>
                        {
                            // Maps the stored dsd_mode string; "none" and any missing or other
                            // value read as ConvertToPcm.
                            switch (self._config.GetOptObject("output").GetOptString("dsd_mode"))
                            {
                                // "dop" maps to EncapsulateDop and "dcs" to EncapsulateDcs. Any missing or unknown mode
                                // reads as ConvertToPcm.
                                case "dop":    return Api.DsdStrategy.EncapsulateDop;
                                case "dcs":    return Api.DsdStrategy.EncapsulateDcs;
                                case "native": return Api.DsdStrategy.Native;
                                default:       return Api.DsdStrategy.ConvertToPcm;
                            }
                        }
                    );
                }
            }

            public override void SetDsdStrategy(Api.DsdStrategy value, ResultCallback cb_result)
            {
                Post(clientcx =>
                {
                    Dirty();
                    switch (value)
                    {
                        case Api.DsdStrategy.EncapsulateDop:
                            _config.EnsureJDictionary("output")["dsd_mode"] = "dop";
                            break;
                        case Api.DsdStrategy.EncapsulateDcs:
                            _config.EnsureJDictionary("output")["dsd_mode"] = "dcs";
                            break;
                        case Api.DsdStrategy.Native:
                            _config.EnsureJDictionary("output")["dsd_mode"] = "native";
                            break;
                        default: // DsdStrategy.ConvertToPcm
                            // ConvertToPcm is stored as an explicit "none", matching what
                            // GetDefaultConfig writes.
                            _config.EnsureJDictionary("output")["dsd_mode"] = "none";
                            break;
                    }
                    clientcx.Post(() => cb_result.Invoke(Status.Success));
                });
            }

            public override bool SupportsResyncDelay { get { return true; } }
            public override double ResyncDelay
            {
                get
                {
                    return Read(self =>
                    {
                        // A missing resync delay reads as 0.
                        return self._config.GetOptObject("external_config").GetOptDouble("resync_delay").GetValueOrDefault();
                    });
                }
            }

            public override void SetResyncDelay(double value, ResultCallback cb_result)
            {
                Post(clientcx =>
                {
                    Dirty();
                    _config.EnsureJDictionary("external_config")["resync_delay"] = value;
                    clientcx.Post(() => cb_result.Invoke(Status.Success));
                });
            }

            public override bool SupportsMaxSampleRateMultiplier { get { return Read(self => self._supports_max_sample_rate_multiplier); } }

            public override Api.DataList<int> SupportedMaxSampleRateMultipliers { get { return Read(self => self._supported_max_sample_rate_multiplier); } }

            public override int? MaxSampleRateMultiplier
            {
                get
                {
                    return Read(self =>
                    {
                        // Uses the stored value, otherwise the last entry of the ascending
                        // supported list, which is the largest; [1, 2, 4] gives 4, and an empty
                        // list gives 0.
                        var output = self._config.GetOptObject("external_config").GetOptInt("max_sample_rate_multiplier");
                        return (output != null)
                            ? output.GetValueOrDefault()
                            : self._supported_max_sample_rate_multiplier.LastOrDefault();
                    });
                }
            }

            public override void SetMaxSampleRateMultiplier(int? value, ResultCallback cb_result)
            {
                Post(clientcx =>
                {
                    Dirty();
                    // Storing null makes the getter fall back to the largest supported multiplier.
                    _config.EnsureJDictionary("external_config")["max_sample_rate_multiplier"] = value;
                    clientcx.Post(() => cb_result.Invoke(Status.Success));
                });
            }

            public override bool SupportsMaxBitsPerSample { get { return Read(self => self._supports_max_bits_per_sample); } }
            public override Api.DataList<int> SupportedMaxBitsPerSample { get { return Read(self => self._supported_max_bits_per_sample); } }

            public override int? MaxBitsPerSample
            {
                get
                {
                    return Read(self =>
                    {
                        // Same fallback as the sample-rate multiplier: stored value, otherwise the
                        // largest supported bit depth.
                        var output = self._config.GetOptObject("external_config").GetOptInt("max_bits_per_sample");
                        return (output != null)
                            ? output.GetValueOrDefault()
                            : self._supported_max_bits_per_sample.LastOrDefault();
                    });
                }
            }

            public override void SetMaxBitsPerSample(int? value, ResultCallback cb_result)
            {
                Post(clientcx =>
                {
                    Dirty();
                    _config.EnsureJDictionary("external_config")["max_bits_per_sample"] = value;
                    clientcx.Post(() => cb_result.Invoke(Status.Success));
                });
            }

            public override bool SupportsMaxDsdSampleRateMultiplier { get { return Read(self => self._supports_max_dsd_sample_rate_multiplier); } }

            public override Api.DataList<int> SupportedMaxDsdSampleRateMultipliers { get { return Read(self => self._supported_max_dsd_sample_rate_multiplier); } }

            public override int? MaxDsdSampleRateMultiplier
            {
                get
                {
                    return Read(self =>
                    {
                        // Same fallback for DSD: stored value, otherwise the largest supported DSD
                        // multiplier.
                        var output = self._config.GetOptObject("external_config").GetOptInt("max_dsd_sample_rate_multiplier");
                        return (output != null)
                            ? output.GetValueOrDefault()
                            : self._supported_max_dsd_sample_rate_multiplier.LastOrDefault();
                    });
                }
            }

            public override void SetMaxDsdSampleRateMultiplier(int? value, ResultCallback cb_result)
            {
                Post(clientcx =>
                {
                    Dirty();
                    _config.EnsureJDictionary("external_config")["max_dsd_sample_rate_multiplier"] = value;
                    clientcx.Post(() => cb_result.Invoke(Status.Success));
                });
            }

            public override bool RAAT_SupportsClockMasterPriority { get { return true; } }

            public override int? RAAT_ClockMasterPriority
            {
                get
                {
                    // Null when no priority is stored.
                    return Read(self => self._config.GetOptObject("external_config").GetOptInt("clock_master_priority"));
                }
            }

            public override void RAAT_SetClockMasterPriority(int? value, ResultCallback cb_result)
            {
                Post(clientcx =>
                {
                    Dirty();
                    _config.EnsureJDictionary("external_config")["clock_master_priority"] = value;
                    clientcx.Post(() => cb_result.Invoke(Status.Success));
                });
            }

            public override bool RAAT_SupportsSyncAdjustment { get { return true; } }

            public override double? RAAT_SyncAdjustment
            {
                get
                {
                    return Read(self => self._config.GetOptObject("external_config").GetOptDouble("sync_adjustment"));
                }
            }

            public override void RAAT_SetSyncAdjustment(double? value, ResultCallback cb_result)
            {
                Post(clientcx =>
                {
                    Dirty();
                    _config.EnsureJDictionary("external_config")["sync_adjustment"] = value;
                    clientcx.Post(() => cb_result.Invoke(Status.Success));
                });
            }

            public override bool RAAT_SupportsUsePowerOfTwoBufferSize { get { return Read(self => self._supports_use_power_of_two_buffer_size); } }

            public override bool RAAT_UsePowerOfTwoBufferSize
            {
                get
                {
                    return Read(self => (self._supports_use_power_of_two_buffer_size &&
                        self._config.GetOptObject("output").GetOptBool("use_power_of_two_buffer_size") == true)
                    );
                }
            }

            public override void RAAT_SetUsePowerOfTwoBufferSize(bool value, ResultCallback cb_result)
            {
                Post(clientcx =>
                {
                    Dirty();
                    _config.EnsureJDictionary("output")["use_power_of_two_buffer_size"] = value;
                    clientcx.Post(() => cb_result.Invoke(Status.Success));
                });
            }

            public override bool RAAT_SupportsUseMaxBufferSize { get { return Read(self => self._supports_use_max_buffer_size); } }

            public override bool RAAT_UseMaxBufferSize
            {
                get
                {
                    return Read(self => (self._supports_use_max_buffer_size &&
                        self._config.GetOptObject("output").GetOptBool("use_max_buffer_size") == true)
                    );
                }
            }

            public override void RAAT_SetUseMaxBufferSize(bool value, ResultCallback cb_result)
            {
                Post(clientcx =>
                {
                    Dirty();
                    _config.EnsureJDictionary("output")["use_max_buffer_size"] = value;
                    clientcx.Post(() => cb_result.Invoke(Status.Success));
                });
            }

            public override bool RAAT_SupportsForceMaxVolume { get { return Read(self => self._supports_force_max_volume); } }

            public override bool RAAT_ForceMaxVolume
            {
                get
                {
                    return Read(self => (self._supports_force_max_volume &&
                        self._config.GetOptObject("output").GetOptBool("force_max_volume") == true)
                    );
                }
            }

            public override void RAAT_SetForceMaxVolume(bool value, ResultCallback cb_result)
            {
                Post(clientcx =>
                {
                    Dirty();
                    _config.EnsureJDictionary("output")["force_max_volume"] = value;
                    clientcx.Post(() => cb_result.Invoke(Status.Success));
                });
            }

            public override bool RAAT_SupportsBufferSize { get { return Read(self => self._supports_buffer_size); } }
            /// <summary>
            /// The fixed buffer list is offered whether or not buffer size is supported;
            /// RAAT_SupportsBufferSize decides whether it is shown.
            /// </summary>
            public override Api.DataList<double> RAAT_SupportedBufferSizes { get { return __supported_buffer_sizes.ToDataList(); } }
            public override double? RAAT_BufferSize { get { return Read(self => self._config.GetOptObject("output").GetOptDouble("buffer_duration")); } }

            public override void RAAT_SetBufferSize(double? value, ResultCallback cb_result)
            {
                Post(clientcx =>
                {
                    Dirty();
                    _config.EnsureJDictionary("output")["buffer_duration"] = value;
                    clientcx.Post(() => cb_result.Invoke(Status.Success));
                });
            }

            public override bool RAAT_SupportsDisableMQADeviceSupport { get { return Read(self => self._supports_disable_mqa_usb_device_support); } }

            public override bool RAAT_DisableMQADeviceSupport
            {
                get
                {
                    return Read(self => (self._supports_disable_mqa_usb_device_support &&
                        self._config.GetOptObject("output").GetOptBool("disable_mqa_usb_device_support") == true)
                    );
                }
            }

            public override void RAAT_SetDisableMQADeviceSupport(bool value, ResultCallback cb_result)
            {
                Post(clientcx =>
                {
                    Dirty();
                    _config.EnsureJDictionary("output")["disable_mqa_usb_device_support"] = value;
                    clientcx.Post(() => cb_result.Invoke(Status.Success));
                });
            }

            public override bool RAAT_SupportsNastyFormatProbe { get { return Read(self => self._supports_nasty_format_probe); } }

            public override bool RAAT_NastyFormatProbe
            {
                get
                {
                    return Read(self => (
                        self._supports_nasty_format_probe && self._config.GetOptObject("output").GetOptBool("nasty_format_probe") == true)
                    );
                }
            }

            /// <summary>
            /// Stores the flag and then re-probes the device with the matching option, since the
            /// probe result depends on it, replacing the stored device and config info when the
            /// probe succeeds.
            /// </summary>
            public override void RAAT_SetNastyFormatProbe(bool value, ResultCallback cb_result)
            {
                Post(clientcx =>
                {
                    Dirty();
                    _config.EnsureJDictionary("output")["nasty_format_probe"] = value;

                    /* we need a new quick probe since this can change the device info or at least
                     * supports_dsd_dop, which we initially generated without this feature implied
                     */
                    var options = new JDictionary();
                    if (value == true)
                    {
                        options["nasty_format_probe"] = true;
                    }

                    _device.GetConfigInfo(JSON.JsonEncode(options, false, false), result_config_info =>
                    {
                        if (!result_config_info.IsSuccess)
                        {
                            clientcx.Post(() => cb_result.Invoke(new Result<Api.AudioDeviceSetup>(result_config_info)));
                            return;
                        }

                        var deviceinfo = result_config_info.Value.DeviceInfo;
                        var configinfo = result_config_info.Value.ConfigInfo;

                        // Marked dirty again because the probe data changed after the first edit.
                        Dirty();
                        _deviceinfo = (JDictionary)JSON.JsonDecode(deviceinfo);
                        _configinfo = (JDictionary)JSON.JsonDecode(configinfo);

                        clientcx.Post(() => cb_result.Invoke(Status.Success));
                    });
                });
            }

            /// <summary>
            /// Replaces the working config with fresh defaults while keeping any product_override,
            /// then recomputes the capability flags before answering success.
            /// </summary>
            protected override void RestoreDefaultsImp(ResultCallback cb_result)
            {
                var product_override = _config.EnsureJDictionary("external_config").GetOptString("product_override");
                _config = _device.GetDefaultConfig(_deviceinfo, _configinfo, (Product)_product ?? _device._product);
                if (product_override != null)
                {
                    _config.EnsureJDictionary("external_config")["product_override"] = product_override;
                }
                Update();
                cb_result(Status.Success);
            }

            /// <summary>
            /// Sends the working config only when it differs from the snapshot. Before sending, the
            /// volume section's exclusive mode is aligned with the output: ASIO volume is set to
            /// exclusive, other types copy the output's exclusive_mode when the output has one.
            /// </summary>
            protected override void CommitImp(ResultCallback cb_result)
            {
                _device.WriteBarrier();
                if (this.HasUnsavedChanges)
                {
                    /* NB: Synchronize dsd_native exclusive_mode, also probably synchronize event_driven_mode?
                     * in reality we need to automatically recommend these modes so they are by default matching
                     */
                    Log.WriteInfo("CommitImp({0})", JSON.JsonEncode(_config));
                    // Alignment happens only when both volume and output sections exist.
                    if (_config.GetOptObject("volume") != null && _config.GetOptObject("output") != null)
                    {
                        if (_device.Type == "asio")
                        {
                            _config.EnsureJDictionary("volume")["exclusive_mode"] = true;
                        }
                        else if (_config.EnsureJDictionary("output").ContainsKey("exclusive_mode"))
                        {
                            _config.EnsureJDictionary("volume")["exclusive_mode"] = _config.EnsureJDictionary("output").GetOptBool("exclusive_mode");
                        }
                    }

                    _device.SetConfig(JSON.JsonEncode(_config, indent: false, allow_private_fields: false), cb_result);
                }
                else
                {
                    // Nothing is sent when unchanged; the caller still gets success.
                    Log.WriteInfo("Skip CommitImp, no changes", JSON.JsonEncode(_config));
                    cb_result(Status.Success);
                }
            }
        }

        #endregion

        #region Public API props

        public Sooid EndpointId { get { return _endpointid; } }
        public string Name { get { return Read(self => self._name); } }
        public string InterfaceName { get { return Read(self => self._interfacename); } }
        public string Vendor { get { return Read(self => self._vendor); } }
        public string Model { get { return Read(self => self._model); } }
        public string Type { get { return Read(self => self._type); } }
        public string UsbId { get { return Read(self => self._usbid); } }
        public bool IsUsbDevice { get { return Read(self => self._usbid != null); } }
        public bool IsSinkConnected { get { return Read(self => self._sink_connected); } }
        public bool IsHdmiPort { get { return Read(self => self._is_hdmi_port); } }
        /// <summary>
        /// Machine id of the RAAT server this output belongs to, not of the local machine.
        /// </summary>
        public Guid MachineId { get { return _raatserver.Data.MachineId; } }

        public bool IsSystemOutput { get { return _issystemoutput; } }

        #endregion

        /// <summary>
        /// Logs an error when no client exists but still returns null.
        /// </summary>
        public RaatTransportClient Client
        {
            get
            {
                if (_client is null) { Log.WriteError("getting null client...."); }
                return _client;
            }
        }

        public System.Net.IPAddress Address { get { return _raatserver.Data.Address; } }
        public Api.RaatServer RaatServer { get { return _raatserver; } }
        /// <summary>
        /// The local id is the server's own device id; the global id is the machine-qualified hash.
        /// </summary>
        public string LocalUniqueId { get { return _platformid; } }
        public string GlobalUniqueId { get { return _globalid; } }
        public string UniqueId { get { return _globalid; } }
        public string AutoName { get { return _auto_name; } }
        public bool AutoEnable { get { return Read(self => self._auto_enable); } }
        string Api.RaatServerAudioDevice.Status { get { return Read(self => self._status); } }
        public string ErrorMessage { get { return Read(self => self._error_message); } }

        public override string ToString() { return DescriptiveName; }
        public string SignalPathModel { get { return _name; } }
        public string DescriptiveName { get { return _name; } }
        /// <summary>
        /// Shallow copy used by the SharedObject base.
        /// </summary>
        protected override RaatServerAudioDevice Copy() { return (RaatServerAudioDevice)MemberwiseClone(); }

        /// <summary>
        /// Builds the device from its first report. Fields are filled before the ids because the
        /// ids hash _platformid; then the enabled marker is loaded, settings are migrated,
        /// auto-enable is considered, a stale enabled marker without config is reset, an enabled
        /// device is re-enabled, and the device is published to DeviceMap.
        /// </summary>
        public RaatServerAudioDevice(Module module, RaatServer raatserver, object jdevice)
        {
            _module = module;
            _raatserver = raatserver;
            // No notification yet, so no barrier, auto-enable or Changed event during
            // construction.
            Update(jdevice, notify: false);

            Log.WriteInfo("[raatserver] GOT DEVICE {0}::{1} Type={2} Name={3} {4}{5}{6}",
                    raatserver.Data.UniqueId, _platformid, _type, _name, 
                    _interfacename == null ? "" : "InterfaceName=" + _interfacename,
                    _vendor == null ? "" : "Vendor=" + _vendor,
                    _usbid == null ? "" : "UsbId=" + _usbid);

            _endpointid = new Sooid(RaatEndpointSooidType, StringHash.StringToGuid(raatserver.Data.MachineId + "::" + _platformid));
            _globalid = StringHash.StringToGuid(raatserver.Data.MachineId + "::" + _platformid).ToString();

            // The enabled flag comes from module config, not from the server's report.
            _isenabled = _module.Config.LoadRaatServerIsEnabled(EndpointId);

            _commonconfig = new AudioDeviceCommonConfig(module, this);

            MigrateSettings();

            MaybeAutoEnable();

            // An enabled marker without any config would leave the device stuck enabling, so the
            // marker is cleared and saved.
            if (_isenabled && _config == null)
            {
                /* for some reason we're saved as enabled but there's no config data, we should
                 * save the state now so we don't get stuck in such a state
                 */
                _isenabled = false;

                module.Config.SaveRaatServerIsEnabled(EndpointId, _isenabled);
            }

            if (_isenabled)
            {
                Enable(r => {});
            }

            _UpdatePushNeighborhood();
            // Product detection runs again last.
            _UpdateProduct();
        }

        /// <summary>
        /// Posts an enable request. Returns at once with the existing endpoint when already
        /// enabled, cancels an older pending enable, persists the enabled flag and sends a new
        /// enable id to the server, first generating and sending a default config when none exists.
        /// The caller is answered by SetEndpoint when the endpoint appears, or with the failure if
        /// a step fails; after disposal the callback is never called.
        /// </summary>
        public void Enable(ResultCallback<Api.Endpoint> cb_result)
        {
            Post(clientcx =>
            {
                if (_isdisposed)
                {
                    return;
                }

                // Already enabled with an endpoint: immediate success, no server request.
                if (_isenabled && _endpoint != null)
                {
                    clientcx.Post(() => cb_result(new Result<Api.Endpoint>(_endpoint)));
                    return;
                }

                // Only one enable waits at a time; the older caller is told Canceled.
                if (_pending_enable != null)
                {
                    _pending_enable(Status.Canceled);
                    _pending_enable = null;
                }

                WriteBarrier();
                _isenabled = true;
                _module.Config.SaveRaatServerIsEnabled(EndpointId, _isenabled);

                var old_enable_subid = _enable_subid;
                // The previous id is kept so EnableDevice can disable it once the new request
                // answers.
                _enable_subid = ++__next_enable_subid;

                // The callback is resolved later by SetEndpoint when the endpoint appears, or is
                // canceled by _Disable or a newer Enable; a failure below answers and clears it.
                _pending_enable = r => clientcx.Post(() => cb_result(r));
                // Captured so this request clears the pending callback only if it is still its own
                // and a newer Enable has not replaced it.
                var pending = _pending_enable;

                if (_config == null)
                {
                    /* autogenerate a new default config */
                    this.GetConfigInfo("{}", result_config_info =>
                    {
                        if (!result_config_info.IsSuccess)
                        {
                            Fail(result_config_info);
                            return;
                        }

                        var deviceinfo = (JDictionary)JSON.JsonDecode(result_config_info.Value.DeviceInfo);
                        var configinfo = (JDictionary)JSON.JsonDecode(result_config_info.Value.ConfigInfo);

                        SetConfig(JSON.JsonEncode(GetDefaultConfig(deviceinfo, configinfo, _product), indent: false, allow_private_fields: false), result_set_config =>
                        {
                            if (!result_set_config.IsSuccess)
                            {
                                Fail(result_set_config);
                                return;
                            }

                            EnableDevice();
                        });
                    });
                }
                else
                {
                    EnableDevice();
                }

                // Runs before the server answers so status shows Enabling and a connection can
                // start as soon as a port is known.
                Update();
                OnChanged();

                // Sends the enable with this request's id. On success the marker is saved again
                // and Update() runs, leaving the caller for SetEndpoint; a failure other than
                // Canceled clears this request's pending callback and answers the caller. In every
                // case the previous enable id is then disabled on the server.
                void EnableDevice()
                {
                    _raatserver.EnableDevice(this, _enable_subid.ToString(), result =>
                    {
                        if (result.IsSuccess)
                        {
                            _module.Config.SaveRaatServerIsEnabled(EndpointId, _isenabled);
                            Update();
                        }
                        else if (result.Status != Status.Canceled)
                        {
                            if (_pending_enable == pending)
                            {
                                _pending_enable = null;
                            }
                            clientcx.Post(() => cb_result(new Result<Api.Endpoint>(result)));
                            Update();
                        }

                        /* clean up any previous enables for this device */
                        if (old_enable_subid != null)
                        {
                            _raatserver.DisableDevice(old_enable_subid.ToString(), _ => {});
                        }
                    });
                }

                // Records the failure as the error message, which makes Update() report Failed,
                // clears this request's pending callback and answers the caller.
                void Fail(Result r)
                {
                    WriteBarrier();
                    _error_message = (string)r.Status;
                    if (_pending_enable == pending)
                    {
                        _pending_enable = null;
                    }
                    Update();

                    clientcx.Post(() => cb_result(new Result<Api.Endpoint>(r)));
                }
            });
        }

        /// <summary>
        /// Does nothing when disposed or not enabled. Otherwise cancels a pending enable, disables
        /// the current enable id on the server, persists the disabled flag, unlinks and removes the
        /// endpoint and withdraws the device from DeviceMap.
        /// </summary>
        void _Disable()
        {
            if (_isdisposed) { return; }
            if (!_isenabled) { return; }

            if (_pending_enable != null)
            {
                _pending_enable(Status.Canceled);
                _pending_enable = null;
            }

            if (_enable_subid != null)
            {
                _raatserver.DisableDevice(_enable_subid.ToString(), _ => {});
                _enable_subid = null;
            }

            WriteBarrier();
            _isenabled = false;
            _module.Config.SaveRaatServerIsEnabled(EndpointId, _isenabled);

            _module.UnlinkEndpoints(new [] {_endpointid});
            _module._RemoveRaatEndpoint(this);
            OnChanged();

            var dm = DeviceMap.Instance;
            dm.ChangeNeighborhood(null, null, null, null, "raatserver/"+_raatserver.UniqueId+"/"+_platformid);
        }

        /// <summary>
        /// Connection changes are folded into Update(), which adds or removes the endpoint and
        /// recomputes the status.
        /// </summary>
        void OnConnected()
        {
            Update();
        }

        void OnDisconnected()
        {
            Update();
        }

        /// <summary>
        /// After the final failed attempt, the client is dropped once this Update() has run, so
        /// that one gives up and a later Update() sees no client and starts a new connection cycle.
        /// </summary>
        void OnConnectionFailed()
        {
            _module._RemoveRaatEndpoint(this);
            _client.Dispose();
            _clientstate = null;

            Update();
            _client = null;
        }

        /// <summary>
        /// Posts the config to the server and returns its answer. A null config disables the device
        /// first and is still passed on to the server.
        /// </summary>
        public void SetConfig(string config, ResultCallback cb_result)
        {
            Post(clientcx =>
            {
                if (_config != null)
                    ((JDictionary)_config).ToOneLine();

                if (this._raatserver == null)
                {
                    clientcx.Post(() => cb_result(Status.NotSupported));
                    return;
                }

                if (config == null)
                {
                    this._Disable();
                }

                _raatserver.SetDeviceConfig(this, config, result =>
                {
                    clientcx.Post(() => cb_result(result));
                });
            });
        }

        /// <summary>
        /// Asks the server to retry this device and returns its result on the caller's context.
        /// </summary>
        public void Retry(ResultCallback cb_result)
        {
            Post(clientcx =>
            {
                _raatserver.RetryDevice(this, result => clientcx.Post(() => cb_result(result)));
            });
        }

        /// <summary>
        /// Disables on the object's thread and reports success whether or not the device was
        /// enabled.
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
        /// Second and later calls return at once; the first drops the client and removes the
        /// endpoint.
        /// </summary>
        public void Dispose()
        {
            if (_isdisposed) return;
            _isdisposed = true;

            if (_client != null)
            {
                _client.Dispose();
                _client = null;
                _clientstate = null;
            }
            _module._RemoveRaatEndpoint(this);
        }

        /// <summary>
        /// Central state step. It drops the client when no port or not enabled, starts a new
        /// connection when a port is wanted and there is no client or the port changed, publishes
        /// the endpoint only while the current client is Connected, and sets the status string.
        /// </summary>
        void Update()
        {
            WriteBarrier();

            bool attached = _clientstate == ClientState.Connected;

            // A client is wanted only when the server advertised a port and the device is enabled.
            bool want_port = _tcp_port != null && _isenabled;

            if (!want_port && _client != null)
            {
                _module._RemoveRaatEndpoint(this);
                _client.Dispose();
                _client = null;
                _clientstate = null;
                OnDisconnected();
                attached = false;
            }

            if (want_port)
            {
                // A fresh connection is not yet attached, so the endpoint is removed below until
                // Connected arrives.
                if (_client == null || _last_connect_port != _tcp_port.Value)
                {
                    _Connect(init: true);
                    attached = false;
                }
            }

            if (attached)
            {
                if (_endpoint == null)
                {
                    _module._AddRaatEndpoint(this, Api.EndpointType.Raat);
                }
            }
            else
            {
                _module._RemoveRaatEndpoint(this);
            }

            // Status: Enabled when attached, Failed when an error message exists, Enabling
            // otherwise, Disabled when not enabled.
            if (_isenabled == true)
            {
                if (attached == true)
                    _status = "Enabled";
                else if (_error_message != null)
                    _status = "Failed";
                else
                    _status = "Enabling";
            }
            else
            {
                _status = "Disabled";
            }

            this.OnChanged();
        }

        /// <summary>
        /// Forces a new connection on the transport thread when asked about a given client. It
        /// returns early when no port is known, the device is disabled, or RaatReconnectGuard
        /// declines for the disposed state, current client and given client; otherwise it marks the
        /// state disconnected and reconnects with fresh counters even if OnDisconnected throws.
        /// </summary>
        public void Reconnect(RaatTransportClient stale)
        {
            _module._state.TransportThread.Post(() =>
            {
                if (_tcp_port is null || !_isenabled)
                {
                    return;
                }

                if (!RaatReconnectGuard.ShouldReconnect(_isdisposed, _client, stale))
                {
                    return;
                }

                Log.WriteTrace("[raatserver] [{0}] forcing a fresh connection", DescriptiveName);
                _clientstate = ClientState.Disconnected;
                try
                {
                    OnDisconnected();
                }
                finally
                {
                    _Connect(init: true);
                }
            });
        }

        /// <summary>
        /// Replaces any existing client with a new one to the server's address and current
        /// tcp_port, subscribes to its events and starts connecting with a 10000 timeout. init
        /// resets the attempt counter and the retry delay for a new cycle.
        /// </summary>
        private void _Connect(bool init = false)
        {
            if (_tcp_port == null)
            {
                return;
            }

            if (init)
            {
                _connectiter = 1;
                _connectdelay = FirstConnectDelay;
            }

            if (_client != null)
            {
                _client.Dispose();
            }

            Log.WriteInfo("[raatserver] [{0}] connecting (attempt {1})", DescriptiveName, _connectiter);
            _last_connect_port = _tcp_port.Value;
            _clientstate = ClientState.Disconnected;

            // The code signing keys from discovery are passed to the client, or an empty list when
            // none were read.
            _client = new RaatTransportClient(
                new System.Net.IPEndPoint(_raatserver.Data.Address, _last_connect_port = _tcp_port.Value),
                _module._state.Config.RaatClientType,
                DescriptiveName,
                _code_signing_keys ?? Array.Empty<string>()
            );

            _client.StateChanged += ev_statechanged;
            _client.SupportedFormatsChanged += ev_supported_formats_changed;

            _client.Connect(10000);
        }

        /// <summary>
        /// Ignored after disposal or for a client other than the current one; otherwise caches the
        /// formats and tells the DSP config they changed.
        /// </summary>
        private void ev_supported_formats_changed(RaatTransportClient client)
        {
            if (_isdisposed) { return; }
            if (_client != client) { return; }
            _lastsupportedformats = client.SupportedFormats;
            _commonconfig.DspConfig.NotifySupportedFormatsChanged();
        }

        /// <summary>
        /// Handles state changes from the current client only. Connected caches formats and
        /// publishes the endpoint through Update(); ConnectionFailed retries with growing delays
        /// until MaxConnectIter; Disconnected starts a new cycle at once.
        /// </summary>
        private void ev_statechanged(Zalsabex.Audio.Raat.Client client, ClientState state)
        {
            if (_isdisposed) { return; }

            if (_client != client) { return; } /* not our current client, can occur if we've reconnected while waiting because of transient errors */

            _clientstate = state;

            switch (state)
            {
                case ClientState.Connecting:
                    break;

                case ClientState.Connected:
                    Log.WriteTrace("[raatserver] [{0}] connected", DescriptiveName);
                    WriteBarrier();
                    _lastsupportedformats = _client.SupportedFormats;
                    OnConnected();
                    OnChanged();
                    break;

                case ClientState.ConnectionFailed:
                    // Example: the counter reaches 12 on the eleventh consecutive failure, after
                    // waits of 500, 750, 1125 ms and so on between attempts.
                    if (++_connectiter == MaxConnectIter)
                    {
                        Log.WriteTrace("[raatserver] [{0}] client connection failed. Giving up", DescriptiveName);
                        OnConnectionFailed();
                    }
                    else
                    {
                        Log.WriteTrace("[raatserver] [{0}] client connection failed. Retrying in {1}ms", DescriptiveName, _connectdelay);
                        // The timer checks again that the device is live and the client unchanged,
                        // because a reconnect or disposal may happen during the wait.
                        CallingThread.Current.AddOneShotTimer(_connectdelay, () =>
                        {
                            if (_isdisposed) { return; }
                            if (_client != client) { return; }
                            _connectdelay = (int)(_connectdelay * 1.5);
                            _Connect();
                        });
                    }
                    break;

                case ClientState.Disconnected:
                    Log.WriteTrace("[raatserver] [{0}] lost client connection. Retrying(1)", DescriptiveName);
                    try
                    {
                        OnDisconnected();
                    }
                    finally
                    {
                        // Runs in finally so the reconnect starts even when OnDisconnected throws;
                        // init restarts the attempt count.
                        _Connect(init: true);
                    }
                    break;
            }
        }

        /* NB: heuristics should be:
         * If we have user enabled == true but no configuration, we should clear the enabled flag from the config?
         * If it was enabled and we get config changes we should apply them and try to connect if not already connected
         * Never set our status back to disabled except when the user asks for it. We may have transient disconnect issues.
         */
        public void SetEndpoint(Endpoint endpoint)
        {
            // Resolves a pending Enable first: a non-null endpoint is its success, null is
            // reported as Canceled.
            if (_pending_enable != null)
            {
                if (endpoint is not null)
                {
                    _pending_enable(new Result<Api.Endpoint>(endpoint));
                }
                else
                {
                    _pending_enable(Status.Canceled);
                }
                _pending_enable = null;
            }

            // The same endpoint again changes nothing and raises no event.
            if (endpoint == _endpoint) { return; }

            WriteBarrier();
            _endpoint = endpoint;

            OnChanged();

            _UpdatePushNeighborhood();
        }

        /// <summary>
        /// Answers with the config as one-line JSON, or null when the device is unconfigured.
        /// </summary>
        public void GetConfig(ResultCallback<string> cb_result)
        {
            Post(clientcx =>
            {
                var config = (_config == null) ? null : JSON.JsonEncode(_config, indent: false, allow_private_fields: false);

                clientcx.Post(() => cb_result(config));
            });
        }

        /// <summary>
        /// Decodes the options JSON (a non-object decodes to null) and asks the server to probe the
        /// device, returning the device info, config info and config strings on the caller's
        /// context.
        /// </summary>
        public void GetConfigInfo(string options, ResultCallback<Api.RaatServerAudioDeviceConfigInfo> cb_result)
        {
            Post(clientcx =>
            {
                if (_raatserver == null)
                {
                    clientcx.Post(() => cb_result(Status.NotSupported));
                    return;
                }

                JDictionary doptions = null;
                if (options != null)
                {
                    doptions = JSON.JsonDecode(options) as JDictionary;
                }

                _raatserver.GetDeviceConfigInfo(this, doptions, result =>
                {
                    clientcx.Post(() => cb_result(result));
                });
            });
        }

        /// <summary>
        /// Formats of the current client filtered by the config limits; empty when no client
        /// exists, and the cached list when the client reports none. Example: a DSD multiplier of
        /// 64 allows up to 64 × 44100 = 2822400, dropping DSD128, and a PCM multiplier of 4 allows
        /// up to 192000.
        /// </summary>
        public IList<StreamFormat> SupportedFormats
        {
            get
            {
                var self = this;
                var fs = new List<StreamFormat>();

                if (_client != null)
                {
                    IList<StreamFormat> xs = _client?.SupportedFormats;

                    if (xs == null)
                    {
                        xs = _lastsupportedformats ?? new List<StreamFormat>(); // assign the last set if we've disconnected and unassigned, this is ultimately just presented back as UI data so its fine to show some arbitrary value
                    }

                    foreach (var x in xs)
                    {
                        if (self.MaxDsdSampleRateMultiplier != null && x.BitsPerSample == 1)
                        {
                            /* DSD base */
                            var mdsdrate = self.MaxDsdSampleRateMultiplier.Value * 44100;
                            if (x.SampleRate > mdsdrate) { continue; }
                        }

                        if (self.MaxSampleRateMultiplier != null && x.BitsPerSample != 1)
                        {
                            /* default audio base */
                            var maxrate = self.MaxSampleRateMultiplier.Value * 48000;
                            if (x.SampleRate > maxrate) { continue; }
                        }

                        if (self.MaxBitsPerSample != null && x.BitsPerSample > self.MaxBitsPerSample.Value)
                        {
                            continue;
                        }

                        fs.Add(x);
                    }
                }

                return fs;
            }
        }

        public Api.EndpointType EndpointType { get { return Api.EndpointType.Raat; } }

        /// <summary>
        /// Null when there is no config or no external_config section; every property below then
        /// gives its default.
        /// </summary>
        private object _ExternalConfig { get { return (_config != null) ? _config.GetOptObject("external_config") : null; } }
        public int? MaxDsdSampleRateMultiplier { get { return _ExternalConfig?.GetOptInt("max_dsd_sample_rate_multiplier"); } }
        public int? MaxBitsPerSample { get { return _ExternalConfig?.GetOptInt("max_bits_per_sample"); } }
        /* default is OFF */
        public double ResyncDelay { get { return _ExternalConfig?.GetOptDouble("resync_delay") ?? 0; } }
        /* default is OFF */
        public bool DisableVolume { get { return _ExternalConfig?.GetOptBool("disable_volume") == true; } }
        /// <summary>
        /// A private output is tied to the RAAT server's machine id.
        /// </summary>
        public Guid? PrivateToMachineId { get { return _ExternalConfig?.GetOptBool("is_private") == true ? (Guid?)_raatserver.Data.MachineId : null; } }
        public int? MaxSampleRateMultiplier { get { return _ExternalConfig?.GetOptInt("max_sample_rate_multiplier"); } }
        public double SyncAdjustment { get { return _ExternalConfig?.GetOptDouble("sync_adjustment") ?? 0; } }
        public int? ClockMasterPriority { get { return _ExternalConfig?.GetOptInt("clock_master_priority"); } }
        /// <summary>
        /// True whenever the key exists, including an empty or null value, which makes
        /// _UpdateProduct skip autodetection.
        /// </summary>
        public bool OverrideProduct { get { return _ExternalConfig is JDictionary && ((JDictionary)_ExternalConfig).ContainsKey("product_override"); } }
        public string OverrideProductId { get { return _ExternalConfig?.GetOptString("product_override"); } }

        /// <summary>
        /// Handlers are stored in the shared ChangedEvent and called by OnChanged with this device.
        /// </summary>
        public event Action<Api.RaatServerAudioDevice> Changed { add { AddHandler(ChangedEvent, value); } remove { RemoveHandler(ChangedEvent, value); } }
        protected void OnChanged() { FireEvent(ChangedEvent, h => h(this)); }
        static Event<Action<Api.RaatServerAudioDevice>> ChangedEvent = new Event<Action<Api.RaatServerAudioDevice>>();
    }
}
