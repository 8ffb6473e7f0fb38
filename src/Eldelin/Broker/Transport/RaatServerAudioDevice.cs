/*
 * Represents one audio output reported by a remote RAAT server and manages its whole lifecycle.
 * The constructor and Update(jdevice) copy the server's JSON description into fields, detect the
 * product, migrate legacy settings and may auto-enable the output. Update() then decides, from the
 * TCP port and the enabled flag, whether a RaatTransportClient should be connecting, and derives
 * the status string. Enable asks the server to enable the device under a fresh numeric sub-id,
 * first building and sending a default config when none exists, and holds the caller's callback in
 * _pending_enable until SetEndpoint answers it. The nested Setup class edits a cloned JSON config,
 * derives which options the device type and reported formats support, and sends the config back
 * through SetConfig on commit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Eldelin;
using Eldelin.Broker.Api;
using Base.Eldelin;
using Eldelin.Concurrency;
using MusicDb;

using Base;
using Zalsabex.Audio.Raat;
using Zalsabex.Audio;
using Eldelin.Broker;
using Zalsabex.JSONExtensions;

namespace Eldelin.Broker.Transport
{
    public class RaatServerAudioDevice : SharedObject<RaatServerAudioDevice, TransportThread>, Api.RaatServerAudioDevice, RaatAudioDeviceBase
    {
        /// <summary>
        /// Read by GetRequestedBufferSize with a default of 5.0 when the bit has no value;
        /// GetReadyThreshold divides by the result.
        /// </summary>
        static Bit __bit_buffersize = Bits.Get("zalsabex.broker.raat_buffer_size");
        /// <summary>
        /// Numerator of GetReadyThreshold, default 2.25; with both defaults the threshold is 2.25 /
        /// 5.0 = 0.45.
        /// </summary>
        static Bit __bit_ready_threshold = Bits.Get("zalsabex.broker.raat_ready_threshold");

        /// <summary>
        /// A setup session's editable copy of the device config. Getters read support flags and
        /// _config; most setters post an edit that marks the setup dirty and answer through
        /// clientcx. UpdateImp recomputes every support flag from the device type, _configinfo and
        /// _config, and CommitImp sends _config to the device. Boolean option getters AND their
        /// support flag with the stored value, so a stored true reads as false while the option is
        /// unsupported.
        /// </summary>
        public class Setup : AudioDeviceSetupBase<Setup, RaatServerAudioDevice>
        {
            /// <summary>
            /// Gates the option to disable MQA USB device support; it defaults to off and is
            /// further limited to exclusive outputs in UpdateImp.
            /// </summary>
            static Bit __bit_setting_for_mqa_usb_support = Bits.Get("zalsabex.broker.mqa.setting_for_mqa_usb_support");

            /// <summary>
            /// Baseline cloned once in the constructor; CheckForUnsavedChanges compares the working
            /// config with it as encoded JSON text, so edits that restore the same text count as
            /// unchanged.
            /// </summary>
            private readonly JDictionary _orig_config;


            /// <summary>
            /// _deviceinfo and _configinfo come from the server's config-info reply and are
            /// replaced by RAAT_SetNastyFormatProbe; _config is the working copy that every setter
            /// edits.
            /// </summary>
            private JDictionary _deviceinfo;
            private JDictionary _configinfo;
            private JDictionary _config;

            /// <summary>
            /// Filled only by ComputeSupportedFormats, which UpdateImp reruns, so it follows the
            /// current DSD strategy.
            /// </summary>
            private List<StreamFormat> _supported_formats;

            /// <summary>
            /// Set only by CheckForUnsavedChanges; when false, CommitImp sends nothing and succeeds
            /// at once.
            /// </summary>
            bool _has_unsaved_changes;
            protected override bool HasUnsavedChanges
            {
                get { return Read(self => self._has_unsaved_changes); }
            }

            protected override IList<StreamFormat> SupportedFormats
            {
                get { return _supported_formats; }
            }

            /// <summary>
            /// Product resolved in UpdateImp from the override id or by autodetection; it is still
            /// null when the constructor builds a default config, so that call falls back to the
            /// device's product.
            /// </summary>
            Api.Product _product;
            /// <summary>
            /// _supported_volume_controls and _volume_control are rebuilt by UpdateVolume; the
            /// support flags and option lists below are recomputed on each UpdateImp.
            /// </summary>
            DataList<AudioDeviceVolumeControl> _supported_volume_controls;
            AudioDeviceVolumeControl _volume_control;
            bool _supports_exclusive_mode;
            bool _supports_event_driven_mode;
            bool _supports_integer_mode;
            bool _supports_dsd_strategy;
            bool _supports_dsd_encapsulation;
            bool _supports_dsd_native;
            bool _supports_max_sample_rate_multiplier;
            DataList<int> _supported_max_sample_rate_multiplier;
            bool _supports_max_bits_per_sample;
            DataList<int> _supported_max_bits_per_sample;
            bool _supports_max_dsd_sample_rate_multiplier;
            DataList<int> _supported_max_dsd_sample_rate_multiplier;
            bool _supports_use_power_of_two_buffer_size;
            bool _supports_use_max_buffer_size;
            bool _supports_force_max_volume;
            bool _supports_buffer_size;
            bool _supports_disable_mqa_usb_device_support;
            bool _supports_nasty_format_probe;

            public Setup(RaatServerAudioDevice device, JDictionary deviceinfo, JDictionary configinfo, JDictionary config)
                : base(device._module, device)
            {
                _deviceinfo = deviceinfo;
                _configinfo = configinfo;
                _config = config;

                // BeginSetup passes null here when the config-info reply carries no config, so a
                // default is built from the same device and config info.
                if (_config == null)
                    _config = _device.GetDefaultConfig(_deviceinfo, _configinfo, (Product)_product ?? _device._product);

                // Cloned before Update runs, so any edit Update makes to _config, such as
                // UpdateVolume clearing a volume entry that matches no mode, differs from this
                // baseline and is reported as an unsaved change.
                _orig_config = _config.Clone();

                ComputeSupportedFormats();

                Update();
            }

            /// <summary>
            /// Returns the smallest power of two x with srate &lt;= 48000·x. Examples: 44100 gives
            /// 1, 96000 gives 2, 176400 gives 4 because 176400 &lt;= 192000, and 2822400 gives 64
            /// because 1536000 &lt; 2822400 &lt;= 3072000. Any rate at or below 48000, zero
            /// included, gives 1.
            /// </summary>
            static int GetSampleRateMultiplier(int srate)
            {
                int x = 1;
                while (true)
                {
                    if (srate <= 48000 * x)
                        return x;
                    x *= 2;
                }

            }
            /// <summary>
            /// Lists PCM formats from configinfo's supported_formats. When the stored DSD strategy
            /// is DoP, it also adds the 1-bit rate that each carrier rate of 24 bits or more can
            /// hold, each 16 times the carrier: 176400 gives 2822400, 352800 gives 5644800 and
            /// 705600 gives 11289600. Example: a 2-channel 24-bit 176400 entry yields itself plus a
            /// 2-channel 1-bit 2822400 format. DsdStrategy reads _config, so the list follows the
            /// stored dsd_mode and not the support flags.
            /// </summary>
            void ComputeSupportedFormats()
            {
                var ret = new List<StreamFormat>();
                foreach (var format in _configinfo.GetOptList("supported_formats"))
                {
                    int sample_rate = format.GetInt("sample_rate");
                    int bits_per_sample = format.GetInt("bits_per_sample");
                    int channels = format.GetInt("channels");

                    ret.Add(new StreamFormat(channels, bits_per_sample, sample_rate));

                    if (DsdStrategy == Api.DsdStrategy.Dop)
                    {
                        if (sample_rate == 176400 && bits_per_sample >= 24)
                            ret.Add(new StreamFormat(channels, 1, 2822400));
                        if (sample_rate == 352800 && bits_per_sample >= 24)
                            ret.Add(new StreamFormat(channels, 1, 5644800));
                        if (sample_rate == 705600 && bits_per_sample >= 24)
                            ret.Add(new StreamFormat(channels, 1, 11289600));
                    }
                }

                // Distinct drops repeats when the server reports the same format more than once.
                _supported_formats = ret.Distinct().ToList();
            }

            /// <summary>
            /// Called from UpdateImp and SetVolumeControl; it compares JSON text, so it depends on
            /// both configs encoding their keys in the same way.
            /// </summary>
            void CheckForUnsavedChanges()
            {
                _has_unsaved_changes = _orig_config.JsonEncode() != _config.JsonEncode();
            }

            /// <summary>
            /// Recomputes everything derived from the device type, _configinfo and _config, in an
            /// order that matters. ComputeSupportedFormats runs first so the multiplier lists below
            /// see the current DoP entries. UpdateVolume runs before CheckForUnsavedChanges so its
            /// edits to _config count as changes. _supports_event_driven_mode is set before
            /// _supports_buffer_size, which reads it through RAAT_EventDrivenMode.
            /// </summary>
            protected override void UpdateImp()
            {
                ComputeSupportedFormats();

                // The exclusive-mode choice is offered only for CoreAudio and WASAPI outputs that
                // are not the system output; the AlwaysExclusiveMode types get no choice.
                _supports_exclusive_mode = (_device.Type == "coreaudio" || _device.Type == "wasapi") && !_device.IsSystemOutput;

                bool is_exclusive = ExclusiveMode || AlwaysExclusiveMode;      // wasapi & coreaudio have user visible option other have no controll over this

                UpdateVolume();
                CheckForUnsavedChanges();

                // Event-driven mode (WASAPI) and integer mode (CoreAudio) depend on ExclusiveMode
                // as currently stored, so switching exclusive mode on offers them only from the
                // next update.
                _supports_event_driven_mode = _device.Type == "wasapi" && _supports_exclusive_mode && ExclusiveMode;

                _supports_integer_mode = _device.Type == "coreaudio" && _supports_exclusive_mode && ExclusiveMode;

                // Native DSD is detected only from an exact 2822400 entry. Encapsulation needs a
                // 176400 entry of at least 24 bits and an exclusive path. Either one makes the DSD
                // strategy option visible.
                _supports_dsd_native = _configinfo.GetOptList("supported_formats").Any(x => x.GetInt("sample_rate") == 2822400);
                _supports_dsd_encapsulation = is_exclusive && _configinfo.GetOptList("supported_formats").Any(x => x.GetInt("sample_rate") == 176400 && x.GetInt("bits_per_sample") >= 24);
                _supports_dsd_strategy = _supports_dsd_native || _supports_dsd_encapsulation;


                // Bit depths come from the raw configinfo list with 1-bit entries removed, while
                // the multipliers come from SupportedFormats, split into PCM and 1-bit. Example:
                // PCM rates 44100, 96000 and 192000 give [1, 2, 4], and DoP entries at 2822400 and
                // 5644800 give a DSD list of [64, 128]. Each list is sorted ascending, which the
                // Max* getters rely on when they fall back to the last element.
                var bits = _configinfo.GetOptList("supported_formats").Select(x => x.GetInt("bits_per_sample")).Where(x => x > 1).Select(x => x).Distinct().OrderBy(x => x).ToList();
                var sample_rates = SupportedFormats.Where(x => x.BitsPerSample != 1).Select(x => GetSampleRateMultiplier(x.SampleRate)).Distinct().OrderBy(x => x).ToList();
                var dsd_sample_rates = SupportedFormats.Where(x => x.BitsPerSample == 1).Select(x => GetSampleRateMultiplier(x.SampleRate)).Distinct().OrderBy(x => x).ToList();

                _supported_max_bits_per_sample = bits.ToDataList();
                // A limit is offered only when at least two values exist; with a single value the
                // choice has no alternative.
                _supports_max_bits_per_sample = bits.Count > 1;

                _supported_max_sample_rate_multiplier = sample_rates.ToDataList();
                _supports_max_sample_rate_multiplier = sample_rates.Count > 1;

                _supported_max_dsd_sample_rate_multiplier = dsd_sample_rates.ToDataList();
                _supports_max_dsd_sample_rate_multiplier = dsd_sample_rates.Count > 1;

                // Power-of-two and maximum buffer size are offered for ASIO always, and for
                // CoreAudio only in exclusive mode.
                _supports_use_power_of_two_buffer_size = _device.Type == "asio" || (ExclusiveMode && _device.Type == "coreaudio");
                _supports_use_max_buffer_size = _device.Type == "asio" || (ExclusiveMode && _device.Type == "coreaudio");
                // By operator precedence this reads alsa || (wasapi && exclusive && event-driven):
                // ALSA always gets a buffer size, and WASAPI gets it only in exclusive
                // event-driven mode.
                _supports_buffer_size = _device.Type == "alsa" || _device.Type == "wasapi" && ExclusiveMode && RAAT_EventDrivenMode;
                // Needs both the global bit and an exclusive path, whether the user chose it
                // (CoreAudio/WASAPI) or the device type always has it.
                _supports_disable_mqa_usb_device_support = __bit_setting_for_mqa_usb_support.GetBool(false) && is_exclusive;
                _supports_nasty_format_probe = _device.Type == "wasapi" && ExclusiveMode;

                // A product_override holding any string, including the empty string SetProduct
                // writes when it is cleared, takes precedence over autodetection. In both branches
                // the out parameter overwrites _product, so a previously found product never
                // survives a failed lookup.
                if (_config.EnsureJDictionary("external_config").GetOptString("product_override") is string overridden_product_id)
                    _device._module.DeviceDb.TryGetProduct(overridden_product_id, out _product);
                else
                    _device._module.DeviceDb.Autodetect(_device.AutodetectData, out _product);
            }

            /// <summary>
            /// Builds the volume modes this device can offer, picks the one that matches
            /// _config["volume"], and derives whether force-max-volume is offered. Software and
            /// fixed are always listed. Device-level control is listed only for the five types
            /// checked below. ASIO drivers can also borrow volume from another non-system WASAPI or
            /// CoreAudio output on the same server.
            /// </summary>
            void UpdateVolume()
            {
                var modes = new List<AudioDeviceVolumeControl>();
                modes.Add(new AudioDeviceVolumeControl("software"));
                modes.Add(new AudioDeviceVolumeControl("fixed"));

                bool device_type_has_volume_support = _device.Type == "alsa" || _device.Type == "android" ||_device.Type == "wasapi" || _device.Type == "coreaudio" || _device.Type == "ios";

                if (device_type_has_volume_support)
                    modes.Add(new AudioDeviceVolumeControl("device"));

                if (_device.Type == "asio")
                {
                    // Each non-system WASAPI or CoreAudio output on the server becomes an
                    // other_device entry that carries its type and local id, which
                    // FindCurrentValue and SetVolumeControl use.
                    foreach (var device in _device.RaatServer.Devices)
                    {
                        if (device.IsSystemOutput)
                            continue;

                        if (device.Type == "wasapi")
                            modes.Add(new AudioDeviceVolumeControl("other_device", "WASAPI: " + device.Name, "wasapi", device.LocalUniqueId));
                        if (device.Type == "coreaudio")
                            modes.Add(new AudioDeviceVolumeControl("other_device", "CoreAudio: " + device.Name, "coreaudio", device.LocalUniqueId));
                    }


                    // Two specific driver names get the extra nadac mode; GetDefaultConfig checks
                    // the same two names.
                    if (_device.Name == "Merging Ravenna ASIO driver" || _device.Name == "Merging Audio Device")
                        modes.Add(new AudioDeviceVolumeControl("nadac"));
                }

                this._supported_volume_controls = modes.ToDataList();

                // Walks the modes in list order and keeps the first match. With no volume entry,
                // software fails and fixed matches. With {type: software}, software matches. On a
                // WASAPI device with {type: wasapi}, software and fixed fail and the device mode
                // matches, because any device mode is taken once it is reached. For ASIO, an
                // other_device entry matches when its DeviceUniqueId equals the stored device id.
                void FindCurrentValue()
                {
                    _volume_control = null;
                    foreach (var x in modes)
                    {
                        var volume_overrides = _config.GetOptObject("volume");
                        var volume_mode = _config.GetOptObject("volume").GetOptString("type");
                        var volume_device = _config.GetOptObject("volume").GetOptString("device");

                        if (volume_overrides == null && x.Type == "fixed")
                            _volume_control = x;
                        else if (x.Type == "software" && volume_mode == "software")
                            _volume_control = x;
                        else if (_device.Type == "asio" && volume_overrides != null && volume_mode == "wasapi" && volume_device == x.DeviceUniqueId)
                            _volume_control = x;
                        else if (_device.Type == "asio" && volume_overrides != null && volume_mode == "coreaudio" && volume_device == x.DeviceUniqueId)
                            _volume_control = x;
                        else if (x.Type == "nadac" && volume_mode == "nadac")
                            _volume_control = x;
                        else if (x.Type == "device" && device_type_has_volume_support)
                        {
                            _volume_control = x;
                        }

                        if (_volume_control != null)
                            break; // we found what we want.
                    }
                }

                FindCurrentValue();
                // Nothing matched, for example an ASIO config that points at a borrowed output
                // that is no longer listed. The volume entry is cleared and the search repeated,
                // which then selects fixed.
                if (_volume_control == null)
                {
                    _config["volume"] = null;
                    FindCurrentValue();
                }

                // Force-max-volume is offered only for these four types, and only while the
                // current control is fixed or software, where the device's own volume would
                // otherwise be left as is.
                _supports_force_max_volume = (_device.Type == "wasapi" || _device.Type == "alsa" || _device.Type == "coreaudio" || _device.Type == "android") &&
                                             _volume_control != null && 
                                             (_volume_control.Type ==  "fixed" || _volume_control.Type == "software");
                // When unsupported, an existing key is set to false rather than removed; a config
                // that lacks the key is left untouched.
                if (!_supports_force_max_volume && _config.EnsureJDictionary("output").ContainsKey("force_max_volume") )
                    _config.EnsureJDictionary("output")["force_max_volume"] = false;
            }

            protected override Setup Copy()
            {
                var ret = base.Copy();
                _config = (JDictionary)_config.Clone();
                return ret;
            }

            /// <summary>
            /// System outputs cannot be tied to a product, so the product choice is hidden for
            /// them.
            /// </summary>
            public override bool SupportsProduct
            {
                get
                {
                    return !_device.IsSystemOutput;
                }
            }

            public override Api.Product Product
            {
                get
                {
                    return Read(self => self._product);
                }
            }

            /// <summary>
            /// Clearing the product stores an empty string instead of removing the key, so
            /// product_override stays present and both UpdateImp and the device's _UpdateProduct
            /// keep taking their override branch.
            /// </summary>
            public override void SetProduct(Api.Product value, ResultCallback cb_result)
            {
                Post(clientcx =>
                {
                    Dirty();
                    if(value != null)
                        _config.EnsureJDictionary("external_config")["product_override"] = ((Product)value).ProductId;
                    else
                        _config.EnsureJDictionary("external_config")["product_override"] = "";
                    
                    clientcx.Post(() => cb_result(Status.Success));
                });
            }

            /// <summary>
            /// Software and fixed are always listed by UpdateVolume, so the count is at least 2
            /// once an update has run.
            /// </summary>
            protected override bool SupportsVolumeControl
            {
                get
                {
                    return Read(self => self._supported_volume_controls.Count > 1);
                }
            }

            protected override DataList<AudioDeviceVolumeControl> SupportedVolumeControls
            {
                get
                {
                    return Read(self => self._supported_volume_controls);
                }
            }

            protected override AudioDeviceVolumeControl VolumeControl
            {
                get
                {
                    return Read(self => self._volume_control);
                }
            }

            /// <summary>
            /// Runs directly rather than through Post, and rewrites _config["volume"] from the
            /// chosen mode. Device mode points the device's own API at its device_id. Fixed removes
            /// the entry, which FindCurrentValue reads back as fixed. Software and fixed also turn
            /// on force_max_volume when the current support flag allows it. Type combinations not
            /// handled here, such as device mode on ASIO, leave the volume entry unchanged.
            /// </summary>
            protected override void SetVolumeControl(AudioDeviceVolumeControl value)
            {
                Dirty();

                if (value.Type == "device")
                {
                    if (_device.Type == "alsa")
                        _config["volume"] = new JDictionary 
                        {{ "type", "alsa" },
                         { "device", _deviceinfo.GetString("device_id") }};
                    else if (_device.Type == "wasapi")
                        _config["volume"] = new JDictionary
                        {{ "type", "wasapi" },
                         { "device", _deviceinfo.GetString("device_id") }};
                    else if (_device.Type == "coreaudio")
                        _config["volume"] = new JDictionary
                        {{ "type", "coreaudio" },
                         { "device", _deviceinfo.GetString("device_id") }};
                    else if (_device.Type == "ios")
                        _config["volume"] = new JDictionary
                        {{ "type", "ios" },
                         { "device", _deviceinfo.GetString("device_id") }};
                    else if (_device.Type == "android")
                        _config["volume"] = new JDictionary
                        {{ "type", "android" },
                         { "device", _deviceinfo.GetString("device_id") }};
                }
                else if (value.Type == "software")
                {
                    _config["volume"] = new JDictionary 
                        {{ "type", "software" }};
                    if (_supports_force_max_volume)
                        _config.EnsureJDictionary("output")["force_max_volume"] = true;
                }
                else if (value.Type == "fixed")
                {
                    _config["volume"] = null;

                    if (_supports_force_max_volume)
                        _config.EnsureJDictionary("output")["force_max_volume"] = true;
                }
                else if (value.Type == "nadac")
                {
                    _config["volume"] = new JDictionary
                    {{ "type", "nadac" },
                    { "zone", 0 }};
                }
                else if (value.Type == "other_device")
                {
                    // Borrowed volume entries record the other output's display name and id and
                    // ask for exclusive mode; CommitImp also forces exclusive_mode true for ASIO
                    // volume entries.
                    if (value.DeviceType == "wasapi")
                        _config["volume"] = new JDictionary
                        {
                            {"type", "wasapi"},
                            {"name", value.DisplayName},
                            {"device", value.DeviceUniqueId},
                            {"exclusive_mode", true}
                        };
                    else if (value.DeviceType == "coreaudio")
                        _config["volume"] = new JDictionary
                        {
                            {"type", "coreaudio"},
                            {"name", value.DisplayName},
                            {"device", value.DeviceUniqueId},
                            {"exclusive_mode", true}
                        };
                }

                // Because this setter runs synchronously, the unsaved flag is refreshed here
                // instead of waiting for the next update.
                CheckForUnsavedChanges();
            }

            public override bool SupportsIsPrivate
            {
                get
                {
                    return true;
                }
            }

            /// <summary>
            /// Only a stored true counts; a missing external_config or a missing key reads as not
            /// private.
            /// </summary>
            public override bool IsPrivate
            {
                get
                {
                    return Read(self => self._config.GetOptObject("external_config").GetOptBool("is_private") == true);
                }
            }

            public override void SetIsPrivate(bool value, ResultCallback cb_result)
            {
                Post(clientcx =>
                {
                    Dirty();
                    _config.EnsureJDictionary("external_config")["is_private"] = value;
                    clientcx.Post(() => cb_result(Status.Success));
                });
            }

            public override bool SupportsExclusiveMode
            {
                get
                {
                    return Read(self => self._supports_exclusive_mode);
                }
            }

            /// <summary>
            /// The stored value counts only where the exclusive choice is supported; the
            /// AlwaysExclusiveMode types report false here and true from AlwaysExclusiveMode.
            /// </summary>
            public override bool ExclusiveMode
            {
                get
                {
                    return Read(self => self._supports_exclusive_mode && self._config.GetOptObject("output").GetOptBool("exclusive_mode") == true);
                }
            }

            /// <summary>
            /// Not read through Read, since it depends only on the device type; these types give
            /// the player exclusive access by nature.
            /// </summary>
            public override bool AlwaysExclusiveMode
            {
                get
                {
                    return _device.Type == "asio" || _device.Type == "alsa" || _device.Type == "ios" || _device.Type =="android";
                }
            }

            /// <summary>
            /// When enabling, event_driven_mode and integer_mode are set to true only if the key
            /// holds no value, so a user's earlier explicit false survives. The support flags used
            /// are those from the last UpdateImp.
            /// </summary>
            public override void SetExclusiveMode(bool value, ResultCallback cb_result)
            {
                Post(clientcx =>
                {
                    Dirty();
                    _config.EnsureJDictionary("output")["exclusive_mode"] = value;
                    if (value && _supports_event_driven_mode && _config.EnsureJDictionary("output")["event_driven_mode"] == null)
                        _config.EnsureJDictionary("output")["event_driven_mode"] = true;

                    if (value && _supports_integer_mode && _config.EnsureJDictionary("output")["integer_mode"] == null)
                        _config.EnsureJDictionary("output")["integer_mode"] = true;

                    clientcx.Post(() => cb_result(Status.Success));
                });
            }

            void SetEventDrivenMode(JDictionary config, bool value)
            {
                config.EnsureJDictionary("output")["event_driven_mode"] = value;
            }

            public override bool RAAT_SupportsEventDrivenMode
            {
                get
                {
                    return Read(self => self._supports_event_driven_mode);
                }
            }

            public override bool RAAT_EventDrivenMode
            {
                get
                {
                    return Read(self => self._supports_event_driven_mode && self._config.GetOptObject("output").GetOptBool("event_driven_mode") == true);
                }
            }

            public override void RAAT_SetEventDrivenMode(bool value, ResultCallback cb_result)
            {
                Post(clientcx =>
                {
                    Dirty();
                    _config.EnsureJDictionary("output")["event_driven_mode"] = value;
                    clientcx.Post(() => cb_result(Status.Success));
                });
            }

            void SetIntegerMode(JDictionary config, bool value)
            {
                config.EnsureJDictionary("output")["integer_mode"] = value;
            }

            public override bool RAAT_SupportsIntegerMode
            {
                get
                {
                    return Read(self => self._supports_integer_mode);
                }
            }

            public override bool RAAT_IntegerMode
            {
                get
                {
                    return Read(self => self._supports_integer_mode && self._config.GetOptObject("output").GetOptBool("integer_mode") == true);
                }
            }

            public override void RAAT_SetIntegerMode(bool value, ResultCallback cb_result)
            {
                Post(clientcx =>
                {
                    Dirty();
                    _config.EnsureJDictionary("output")["integer_mode"] = value;
                    clientcx.Post(() => cb_result(Status.Success));
                });
            }

            public override bool SupportsDsdStrategy
            {
                get
                {
                    return Read(self => self._supports_dsd_strategy);
                }
            }

            /// <summary>
            /// None and Dop are always listed; Native and Dcs appear only when the matching
            /// capability was detected in UpdateImp.
            /// </summary>
            public override DataList<DsdStrategy> SupportedDsdStrategies
            {
                get
                {
                    return Read(self =>
                   {
                       var x = new List<Api.DsdStrategy>();
                       if (self._supports_dsd_native)
                           x.Add(Api.DsdStrategy.Native);
                       if (self._supports_dsd_encapsulation)
                           x.Add(Api.DsdStrategy.Dcs);

                       x.Add(Api.DsdStrategy.None);

                       x.Add(Api.DsdStrategy.Dop);
                       return x.ToDataList();
                   });
                }
            }

            /// <summary>
            /// Maps the stored dsd_mode string to the enum; a missing or unrecognized value reads
            /// as None.
            /// </summary>
            public override DsdStrategy DsdStrategy
            {
                get 
                {
                    return Read(self => self._config.GetOptObject("output").GetOptString("dsd_mode") switch
                    {
                        "dop" => Api.DsdStrategy.Dop,
                        "dcs" => Api.DsdStrategy.Dcs,
                        "native" => Api.DsdStrategy.Native,
                        _ => Api.DsdStrategy.None
                    });
                }
            }

            /// <summary>
            /// Every value other than Dop, Dcs and Native is stored as "none", which the getter
            /// reads back as None.
            /// </summary>
            public override void SetDsdStrategy(DsdStrategy value, ResultCallback cb_result)
            {
                Post(clientcx =>
                {
                    Dirty();
                    switch(value)
                    {
                        case Api.DsdStrategy.Dop: _config.EnsureJDictionary("output")["dsd_mode"] = "dop"; break;
                        case Api.DsdStrategy.Dcs: _config.EnsureJDictionary("output")["dsd_mode"] = "dcs"; break;
                        case Api.DsdStrategy.Native: _config.EnsureJDictionary("output")["dsd_mode"] = "native"; break;
                        default: _config.EnsureJDictionary("output")["dsd_mode"] = "none"; break;
                    }
                    clientcx.Post(() => cb_result(Status.Success));
                });
            }

            public override bool SupportsResyncDelay
            {
                get
                {
                    return true;
                }
            }

            /// <summary>
            /// Defaults to 0.0 when no resync_delay is stored.
            /// </summary>
            public override double ResyncDelay
            {
                get
                {
                    return Read(self => self._config.GetOptObject("external_config").GetOptDouble("resync_delay") ?? 0.0);
                }
            }

            public override void SetResyncDelay(double value, ResultCallback cb_result)
            {
                Post(clientcx =>
                {
                    Dirty();
                    _config.EnsureJDictionary("external_config")["resync_delay"] = value;
                    clientcx.Post(() => cb_result(Status.Success));
                });
            }

            public override bool SupportsMaxSampleRateMultiplier
            {
                get
                {
                    return Read(self => self._supports_max_sample_rate_multiplier);
                }
            }

            public override DataList<int> SupportedMaxSampleRateMultipliers
            {
                get
                {
                    return Read(self => self._supported_max_sample_rate_multiplier);
                }
            }

            /// <summary>
            /// A missing or null entry falls back to the largest supported multiplier, because the
            /// list is sorted ascending; with an empty list LastOrDefault gives 0.
            /// </summary>
            public override int? MaxSampleRateMultiplier
            {
                get
                {
                    return Read(self => self._config.GetOptObject("external_config").GetOptInt("max_sample_rate_multiplier") ?? self._supported_max_sample_rate_multiplier.LastOrDefault());
                }
            }

            public override void SetMaxSampleRateMultiplier(int? value, ResultCallback cb_result)
            {
                Post(clientcx =>
                {
                    Dirty();
                    _config.EnsureJDictionary("external_config")["max_sample_rate_multiplier"] = value;
                    clientcx.Post(() => cb_result(Status.Success));
                });
            }

            public override bool SupportsMaxBitsPerSample
            {
                get
                {
                    return Read(self => self._supports_max_bits_per_sample);
                }
            }

            public override DataList<int> SupportedMaxBitsPerSample
            {
                get
                {
                    return Read(self => self._supported_max_bits_per_sample);
                }
            }

            /// <summary>
            /// Same fallback as MaxSampleRateMultiplier, using the ascending list of bit depths
            /// above 1.
            /// </summary>
            public override int? MaxBitsPerSample
            {
                get
                {
                    return Read(self => self._config.GetOptObject("external_config").GetOptInt("max_bits_per_sample") ?? self._supported_max_bits_per_sample.LastOrDefault());
                }
            }

            public override void SetMaxBitsPerSample(int? value, ResultCallback cb_result)
            {
                Post(clientcx =>
                {
                    Dirty();
                    _config.EnsureJDictionary("external_config")["max_bits_per_sample"] = value;
                    clientcx.Post(() => cb_result(Status.Success));
                });
            }

            public override bool SupportsMaxDsdSampleRateMultiplier
            {
                get
                {
                    return Read(self => self._supports_max_dsd_sample_rate_multiplier);
                }
            }

            public override DataList<int> SupportedMaxDsdSampleRateMultipliers
            {
                get
                {
                    return Read(self => self._supported_max_dsd_sample_rate_multiplier);
                }
            }

            /// <summary>
            /// Falls back to the largest DSD multiplier, for example 128 for DSD lists [64, 128].
            /// </summary>
            public override int? MaxDsdSampleRateMultiplier
            {
                get
                {
                    return Read(self => self._config.GetOptObject("external_config").GetOptInt("max_dsd_sample_rate_multiplier") ?? self._supported_max_dsd_sample_rate_multiplier.LastOrDefault());
                }
            }

            public override void SetMaxDsdSampleRateMultiplier(int? value, ResultCallback cb_result)
            {
                Post(clientcx =>
                {
                    Dirty();
                    _config.EnsureJDictionary("external_config")["max_dsd_sample_rate_multiplier"] = value;
                    clientcx.Post(() => cb_result(Status.Success));
                });
            }

            public override bool RAAT_SupportsClockMasterPriority
            {
                get
                {
                    return true;
                }
            }

            /// <summary>
            /// No fallback: null when nothing is stored.
            /// </summary>
            public override int? RAAT_ClockMasterPriority
            {
                get
                {
                    return Read(self => self._config.GetOptObject("external_config").GetOptInt("clock_master_priority"));
                }
            }

            public override void RAAT_SetClockMasterPriority(int? value, ResultCallback cb_result)
            {
                Post(clientcx =>
                {
                    Dirty();
                    _config.EnsureJDictionary("external_config")["clock_master_priority"] = value;
                    clientcx.Post(() => cb_result(Status.Success));
                });
            }

            public override bool RAAT_SupportsSyncAdjustment
            {
                get
                {
                    return true;
                }
            }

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
                    clientcx.Post(() => cb_result(Status.Success));
                });
            }

            public override bool RAAT_SupportsUsePowerOfTwoBufferSize
            {
                get
                {
                    return Read(self => self._supports_use_power_of_two_buffer_size);
                }
            }
            /// <summary>
            /// Gated by the support flag, so a stored true is ignored for types other than ASIO or
            /// exclusive CoreAudio.
            /// </summary>
            public override bool RAAT_UsePowerOfTwoBufferSize
            {
                get
                {
                    return Read(self => self._supports_use_power_of_two_buffer_size && _config.GetOptObject("output").GetOptBool("use_power_of_two_buffer_size") == true);
                }
            }
            public override void RAAT_SetUsePowerOfTwoBufferSize(bool value, ResultCallback cb_result)
            {
                Post(clientcx =>
                {
                    Dirty();
                    _config.EnsureJDictionary("output")["use_power_of_two_buffer_size"] = value;
                    clientcx.Post(() => cb_result(Status.Success));
                });
            }

            public override bool RAAT_SupportsUseMaxBufferSize
            {
                get
                {
                    return Read(self => self._supports_use_max_buffer_size);
                }
            }
            public override bool RAAT_UseMaxBufferSize
            {
                get
                {
                    return Read(self => self._supports_use_max_buffer_size && _config.GetOptObject("output").GetOptBool("use_max_buffer_size") == true);
                }
            }
            public override void RAAT_SetUseMaxBufferSize(bool value, ResultCallback cb_result)
            {
                Post(clientcx =>
                {
                    Dirty();
                    _config.EnsureJDictionary("output")["use_max_buffer_size"] = value;
                    clientcx.Post(() => cb_result(Status.Success));
                });
            }

            public override bool RAAT_SupportsForceMaxVolume
            {
                get
                {
                    return Read(self => self._supports_force_max_volume);
                }
            }
            public override bool RAAT_ForceMaxVolume
            {
                get
                {
                    return Read(self => self._supports_force_max_volume && _config.GetOptObject("output").GetOptBool("force_max_volume") == true);
                }
            }
            public override void RAAT_SetForceMaxVolume(bool value, ResultCallback cb_result)
            {
                Post(clientcx =>
                {
                    Dirty();
                    _config.EnsureJDictionary("output")["force_max_volume"] = value;
                    clientcx.Post(() => cb_result(Status.Success));
                });
            }

            public override bool RAAT_SupportsBufferSize
            {
                get
                {
                    return Read(self => self._supports_buffer_size);
                }
            }
            /// <summary>
            /// Fixed list of buffer_duration choices, the same for every device type.
            /// </summary>
            public override DataList<double> RAAT_SupportedBufferSizes
            {
                get
                {
                    return new[] { 0.005, 0.01, 0.025, 0.05, 0.1, 0.25, 0.5 }.ToDataList();
                }
            }
            /// <summary>
            /// Unlike the boolean options, this getter is not gated by its support flag and returns
            /// null when nothing is stored.
            /// </summary>
            public override double? RAAT_BufferSize
            {
                get
                {
                    return Read(self => self._config.GetOptObject("output").GetOptDouble("buffer_duration"));
                }
            }
            public override void RAAT_SetBufferSize(double? value, ResultCallback cb_result)
            {
                Post(clientcx =>
                {
                    Dirty();
                    _config.EnsureJDictionary("output")["buffer_duration"] = value;
                    clientcx.Post(() => cb_result(Status.Success));
                });
            }

            public override bool RAAT_SupportsDisableMQADeviceSupport
            {
                get
                {
                    return Read(self => self._supports_disable_mqa_usb_device_support);
                }
            }
            public override bool RAAT_DisableMQADeviceSupport
            {
                get
                {
                    return Read(self => self._supports_disable_mqa_usb_device_support && _config.GetOptObject("output").GetOptBool("disable_mqa_usb_device_support") == true);
                }
            }
            public override void RAAT_SetDisableMQADeviceSupport(bool value, ResultCallback cb_result)
            {
                Post(clientcx =>
                {
                    Dirty();
                    _config.EnsureJDictionary("output")["disable_mqa_usb_device_support"] = value;
                    clientcx.Post(() => cb_result(Status.Success));
                });
            }

            public override bool RAAT_SupportsNastyFormatProbe
            {
                get
                {
                    return Read(self => self._supports_nasty_format_probe);
                }
            }
            public override bool RAAT_NastyFormatProbe
            {
                get
                {
                    return Read(self => self._supports_nasty_format_probe && _config.GetOptObject("output").GetOptBool("nasty_format_probe") == true);
                }
            }
            /// <summary>
            /// Stores the flag, then re-queries the device's config info, passing the probe option
            /// only when turning it on, and replaces _deviceinfo and _configinfo with the reply.
            /// The stored flag stays if the re-query fails, and the error is passed to cb_result.
            /// Because _configinfo changes, the next UpdateImp recomputes supported formats from
            /// the new list.
            /// </summary>
            public override void RAAT_SetNastyFormatProbe(bool value, ResultCallback cb_result)
            {
                Post(clientcx =>
                {
                    Dirty();

                    _config.EnsureJDictionary("output")["nasty_format_probe"] = value;

                    JDictionary config = new JDictionary();

                    if (value)
                        config["nasty_format_probe"] = true;

                    _device.GetConfigInfo(config.JsonEncode(), result_config_info =>
                    {
                        if (!result_config_info.IsSuccess)
                        {
                            clientcx.Post(() => cb_result(new Result<AudioDeviceSetup>(result_config_info)));
                            return;
                        }

                        var deviceinfo = result_config_info.Value.DeviceInfo;
                        var configinfo = result_config_info.Value.ConfigInfo;

                        Dirty();
                        _deviceinfo = (JDictionary)Base.JSON.JsonDecode(deviceinfo);
                        _configinfo = (JDictionary)Base.JSON.JsonDecode(configinfo);

                        clientcx.Post(() => cb_result(Status.Success));
                    });
                });
            }

            /// <summary>
            /// Regenerates the config from defaults but carries over any product_override, so a
            /// manually chosen product survives the reset. The default uses the product this setup
            /// resolved, or the device's product when none was resolved; Update then recomputes
            /// every flag.
            /// </summary>
            protected override void RestoreDefaultsImp(ResultCallback cb_result)
            {
                string overriden_product_id = _config.EnsureJDictionary("external_config").GetOptString("product_override");
                _config = _device.GetDefaultConfig(_deviceinfo, _configinfo, (Product)_product ?? _device._product);
                if (overriden_product_id != null)
                    _config.EnsureJDictionary("external_config")["product_override"] = overriden_product_id;

                Update();

                cb_result(Status.Success);
            }

            /// <summary>
            /// Before sending, copies the output's exclusive_mode into the volume entry when both
            /// entries exist, and forces it to true for ASIO, so the volume entry carries the same
            /// exclusive setting as the output. Example: WASAPI with output.exclusive_mode=false
            /// and volume {type: wasapi} sends volume.exclusive_mode=false.
            /// </summary>
            protected override void CommitImp(ResultCallback cb_result)
            {
                _device.WriteBarrier(false);

                if (_has_unsaved_changes)
                {
                    Log.WriteInfo("CommitImp({0})", _config.JsonEncode());
                    if (_config.GetOptObject("volume") != null && _config.GetOptObject("output") != null)
                    {
                        if(_device.Type == "asio")
                        {
                            _config.EnsureJDictionary("volume")["exclusive_mode"] = true;
                        }
                        else if(_config.EnsureJDictionary("output").ContainsKey("exclusive_mode"))
                        {
                             _config.EnsureJDictionary("volume")["exclusive_mode"] = _config.EnsureJDictionary("output").GetOptBool("exclusive_mode");
                        }
                    }
                    // Nothing is sent when the config is unchanged, and in that case the callback
                    // is answered at once.
                    _device.SetConfig(_config.JsonEncode(), cb_result);
                }
                else
                {
                    Log.WriteInfo("Skip CommitImp, no changes", _config.JsonEncode());
                    cb_result(Status.Success);
                }
            }
        }

        private readonly Module _module;
        /// <summary>
        /// Derived from the server's machine id and the platform device id, so the same output on
        /// the same machine keeps the same endpoint id across instances.
        /// </summary>
        private readonly Sooid _endpointid;
        private readonly RaatServer _raatserver;
        private readonly string _globalid;

        /// <summary>
        /// Set only by SetEndpoint; Update adds an endpoint only while this is null and the client
        /// is connected.
        /// </summary>
        private Endpoint _endpoint;
        /// <summary>
        /// The transport client and the last state it reported; both are cleared together whenever
        /// the client is disposed.
        /// </summary>
        private RaatTransportClient _client;
        private ClientState? _clientstate = null;

        /// <summary>
        /// Once set, Enable, _Disable and client events do nothing.
        /// </summary>
        private bool _isdisposed;
        /// <summary>
        /// _connectiter counts connection attempts from 1, and _connectdelay starts at
        /// FirstConnectDelay ms and grows by 1.5 on each retry; reaching MaxConnectIter stops
        /// retrying.
        /// </summary>
        private int _connectiter;
        private int _connectdelay;

        private const int FirstConnectDelay = 500;
        private const int MaxConnectIter = 12;

        /// <summary>
        /// _auto_enable_inflight blocks a second auto-enable chain while SetConfig is awaiting its
        /// reply; _auto_enable_wedge_logged limits the warning to once per instance.
        /// </summary>
        private bool _auto_enable_inflight;
        private bool _auto_enable_wedge_logged;

        /// <summary>
        /// Compared with the stored per-device migration version; MigrateSettings runs only while
        /// the stored value is lower.
        /// </summary>
        private const int MigrationVersion = 4;

        private bool _isenabled;
        private string _name;
        private string _interfacename;
        private string _vendor;
        private string _model;
        private string _type;
        private string _platformid;
        private string _usbid;
        private string _auto_name;
        private bool _auto_enable;
        private string _status;
        private string _error_message;
        private bool _issystemoutput;
        /// <summary>
        /// The config object as reported by the server, null while the output is unconfigured; it
        /// drives IsConfigured, the external_config properties and the path Enable takes.
        /// </summary>
        private object _config;

        /// <summary>
        /// Update reconnects when the reported TCP port differs from the port of the last
        /// connection.
        /// </summary>
        private int _last_connect_port;

        /// <summary>
        /// Null when discovery data gives no port; Update and _Connect then never create a client.
        /// </summary>
        private int? _tcp_port;
        private IList<string> _code_signing_keys;
        private AudioDeviceCommonConfig _commonconfig;

        private Product _product = null;
        private IList<Product> _product_candidates = EmptyArray<Product>.Instance;
        private bool _is_secondary_driver = false;

        /// <summary>
        /// Snapshot of formats saved on connect and on format changes; SupportedFormats falls back
        /// to it when the client reports none.
        /// </summary>
        private IList<StreamFormat> _lastsupportedformats = null;

        /// <summary>
        /// Order matters. Update(jdevice, false) fills the fields first without a write barrier,
        /// auto-enable or Changed event, because the ids below need _platformid. The enabled flag
        /// is then loaded, legacy settings migrated and auto-enable tried before the saved flag is
        /// acted on. The product is resolved again at the end.
        /// </summary>
        public RaatServerAudioDevice(Module module, RaatServer raatserver, object jdevice)
        {
            _module = module;
            _raatserver = raatserver;

            // update the device, (name, endpoint)
            Update(jdevice, false);

            Base.Log.WriteInfo("[raatserver] GOT DEVICE {0}::{1} Type={2} Name={3} {4}{5}{6}",
                raatserver.Data.UniqueId,
                _platformid,
                _type,
                _name,
                _interfacename == null ? "" : "InterfaceName=" + _interfacename,
                _vendor == null ? "" : "Vendor=" + _vendor,
                _usbid == null ? "" : "UsbId=" + _usbid);


            // Both ids hash the same machine-id::platform-id string, so the endpoint id and the
            // global id always name the same output.
            _endpointid = new Sooid(23, Utils.StringToGuid(raatserver.Data.MachineId + "::" + _platformid));
            _globalid = Utils.StringToGuid(raatserver.Data.MachineId + "::" + _platformid).ToString();

            _isenabled = _module.Config.LoadRaatServerIsEnabled(EndpointId);

            _commonconfig = new AudioDeviceCommonConfig(module, this);

            MigrateSettings();

            MaybeAutoEnable();

            // A saved enabled flag without a server-side config is cleared and persisted.
            // Migration and auto-enable re-enable the output through Enable in their own SetConfig
            // callbacks.
            if (_isenabled && _config == null)
            {
                _isenabled = false;
                _module.Config.SaveRaatServerIsEnabled(EndpointId, _isenabled);
            }

            if (_isenabled)
            {
                Enable(result => { });
            }

            _UpdatePushNeighborhood();
            _UpdateProduct();
        }

        /// <summary>
        /// True only when the device asks for auto-enable or is a local system output, is not
        /// enabled, has no stored is_enabled marker, and is not an already configured ios, android
        /// or local system output. Example: auto_enable=true, not enabled, no marker, no config,
        /// type wasapi gives true; the same with a config and type android gives false; any stored
        /// marker gives false.
        /// </summary>
        internal static bool ShouldAutoEnable(bool autoEnable, bool isSystemOutputLocal, bool isEnabled, bool markerExists, bool hasConfig, string type)
        {
            if (!(autoEnable || isSystemOutputLocal) || isEnabled || markerExists)
                return false;
            // auto_enable fires for android/ios claims too, which short-circuits
            // Android USB ownership handoff. android/ios outputs are handled through USB
            // ownership grants, not auto_enable — skip when a config already exists.
            if (hasConfig && ((type == "ios" || type == "android") || isSystemOutputLocal))
                return false;
            return true;
        }

        /// <summary>
        /// Called from the constructor and from each notifying Update(jdevice). autoElapsed is true
        /// for a system output whose server runs on this machine. On the auto-enable path it sends
        /// a minimal config and enables the output. The inflight flag is cleared in the callback
        /// whatever the result, and a failed SetConfig stores no marker, so a later Update(jdevice)
        /// can try again.
        /// </summary>
        private void MaybeAutoEnable()
        {
            if (_auto_enable_inflight)
                return;
            bool autoElapsed = _issystemoutput && _raatserver.Data.MachineId == Eldelin.MachineId.GetMachineId();
            bool isEnabledExists = _module.Config.RaatServerIsEnabledExists(EndpointId);
            if (!ShouldAutoEnable(_auto_enable, autoElapsed, _isenabled, isEnabledExists, _config != null, Type))
            {
                // Wedge sentinel: a prior auto_enable chain died before Enable and the
                // marker is gone, so no future MaybeAutoEnable run can recover. Surface
                // the state loudly so it isn't silent — only fires when a config already
                // exists (i.e. setup was previously complete).
                if ((_auto_enable || autoElapsed) && !_isenabled && !isEnabledExists && _config != null && !_auto_enable_wedge_logged)
                {
                    _auto_enable_wedge_logged = true;
                    Debug.WriteWarning("[raatserver] {0} requests auto-enable and has a config but no is_enabled marker — earlier auto-enable chain likely died before Enable; not retrying automatically", _auto_name ?? _name);
                }
                return;
            }
            _auto_enable_inflight = true;

            // Both output and volume use the device's own API and id; ios and android are marked
            // private, as GetDefaultConfig also does.
            var config = new JDictionary
            {
                { "output", new JDictionary
                  {
                      { "type", Type },
                      { "device", LocalUniqueId },
                      { "name", Name },
                  }},
                { "volume", new JDictionary
                  {
                      { "type", Type },
                      { "device", LocalUniqueId },
                  }},
                { "unique_id", GlobalUniqueId },
                { "external_config", new JDictionary() },
            };
            if (Type == "ios" || Type == "android")
                ((JDictionary)config["external_config"])["is_private"] = true;
            string configJson = JSON.JsonEncode(config);

            Debug.WriteInfo("[raatserver] auto-enabling {0}", _auto_name ?? _name);
            Debug.WriteInfo("[raatserver] config: {0}", configJson);
            SetConfig(configJson, result =>
            {
                _auto_enable_inflight = false;
                if (result.IsSuccess)
                    Enable(r => Debug.WriteInfo("[raatserver] auto-enabled {0}: {1}", _auto_name ?? _name, r.Status));
                else
                    Debug.WriteInfo("[raatserver] auto-enable SetConfig failed: {0}", result.Status);
            });
        }

        public bool IsSecondaryDriver { get { return Read(self => self._is_secondary_driver); } }

        /// <summary>
        /// Writes and raises Changed only on an actual change, so repeated calls with the same
        /// value fire no events.
        /// </summary>
        internal void SetIsSecondaryDriver(bool is_secondary_driver)
        {
            if(_is_secondary_driver != is_secondary_driver)
            {
                WriteBarrier();
                _is_secondary_driver = is_secondary_driver;
                OnChanged();
            }
        }

        /// <summary>
        /// With an override, only the named product is looked up and the candidates are cleared.
        /// Without one, full autodetection fills both the product and the candidate list.
        /// </summary>
        void _UpdateProduct()
        {
            if (OverrideProduct)
            {
                if (OverrideProductId != null)
                    _module.DeviceDb.TryGetProduct(OverrideProductId, out _product);
                else
                    _product = null;

                _product_candidates = EmptyArray<Product>.Instance;
            }
            else
            {
                _module.DeviceDb.AutodetectFull(AutodetectData, out _product, out _product_candidates);
                // Our ASIO drivers typically have no product present in our device DB. Try to infer the hardware
                // by looking at the associated WASAPI or coreaudio discovery.
                if (_product == null && _product_candidates.Count > 0 && Type == "asio")
                {
                    // Candidates are tried in order; the first one that a CoreAudio or WASAPI
                    // output on the same server already resolved to becomes this driver's product.
                    foreach (var candidate in _product_candidates)
                    {
                        foreach (var internal_device in _raatserver.InternalDevices)
                            if (internal_device._product == candidate && (internal_device.Type == "coreaudio" || internal_device.Type == "wasapi"))
                                _product = candidate;

                        if (_product != null)
                            break;
                    }
                }
            }
        }

        public string PushDeviceId { get { return "raatserverdevice/" + _raatserver.UniqueId + "/" + _platformid;  } }

        /// <summary>
        /// Publishes this output to the device map. is_enabled reflects whether an endpoint exists
        /// rather than _isenabled, and zone_name is null without an endpoint and an empty string
        /// when the endpoint has no computed name.
        /// </summary>
        void _UpdatePushNeighborhood()
        {
            DeviceMap.Instance.ChangeNeighborhood(null, null, null,
                new DeviceMap.Device
                {
                    Type = "raatserverdevice",
                    Id = _raatserver.UniqueId + "/" + _platformid,
                    Information = new JDictionary
                        {
                            { "raat_server", _raatserver.UniqueId },
                            { "name", _name },
                            { "vendor", _vendor },
                            { "model", _model },
                            { "type", _type },
                            { "interface_name", _interfacename },
                            { "usb_id", _usbid },
                            { "is_enabled", Endpoint != null },
                            { "zone_name", Endpoint != null ? (Endpoint.ComputedName ?? "") : null },
                            { "is_private", PrivateToMachineId != null },
                        },
                }, null);
        }

        /// <summary>
        /// Yields the exact product first, when known, followed by the candidates.
        /// </summary>
        internal IEnumerable<Product> RelatedProducts
        {
            get
            {
                if (_product != null)
                    return new Product[] { _product }.Concat(_product_candidates);
                else
                    return _product_candidates;
            }
        }

        internal Product Product
        {
            get
            {
                return _product;
            }
        }

        internal IList<Product> ProductCandidates
        {
            get
            {
                return _product_candidates;
            }
        }

        Api.Product Api.AudioDevice.Product
        {
            get
            {
                return Read(self => self._product);
            }
        }

        public Api.Product BridgedProduct
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// exact_match when a product was resolved, candidate_match when only candidates exist,
        /// otherwise none.
        /// </summary>
        public string ProductState
        {
            get
            {
                return Read(self =>
                {
                    if (self._product != null)
                        return "exact_match";
                    if (self._product_candidates.Count > 0)
                        return "candidate_match";

                    return "none";
                });
            }
        }

        public string BridgedProductState
        {
            get
            {
                return "none";
            }
        }

        public Product OverrideProductValue
        {
            get
            {
                return _product;
            }
        }

        public Product OverrideBridgeProductValue
        {
            get
            {
                return null;
            }
        }

        public string BridgedDeviceName
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// When vendor and model are both known they describe the device. Otherwise the name stands
        /// in for a missing model, and ASIO drivers also pass their local id as AsioDriverId.
        /// </summary>
        public DeviceAutodetectData AutodetectData
        {
            get
            {
                if (Vendor != null && Model != null)
                    return new DeviceAutodetectData() { Type = DeviceAutodetectType.Local, Vendor = Vendor, Model = Model, DescriptiveName = InterfaceName, UsbId = UsbId };
                else
                {
                    return new DeviceAutodetectData()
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
        }

        /// <summary>
        /// Converts legacy per-device settings into a RAAT config, only for outputs on this machine
        /// whose legacy enabled flag is set and whose stored migration version is below
        /// MigrationVersion. The legacy keys are built from the Guid of LocalUniqueId in "N"
        /// format, 32 hex digits without hyphens.
        /// </summary>
        void MigrateSettings()
        {
            if (_raatserver.Data.MachineId != Eldelin.MachineId.GetMachineId()) // settings don't apply to other machines
                return;

            var id = Utils.StringToGuid(LocalUniqueId);

            // Enabled and needs migration
            if (new EldelinSettings("audio_" + id.ToString("N") + "_enabled").Bool)
            {
                var setting_output_migration_version = new EldelinSettings("audio_" + id.ToString("N") + "_migration_version");
                if (setting_output_migration_version.Int < MigrationVersion)
                {
                    // Runs only when the server has no config yet or holds one this method wrote
                    // earlier (was_migrated), so a config made any other way is never overwritten.
                    var isNewStyleCfg = _config?.GetOptBool("was_migrated");
                    if (_config == null || isNewStyleCfg == true)
                    {
                        var setting_exclusive = new EldelinSettings("audio_" + id.ToString("N") + "_isexclusivemode");
                        var setting_integermode = new EldelinSettings("audio_" + id.ToString("N") + "_isintegermode");
                        var setting_eventdriven = new EldelinSettings("audio_" + id.ToString("N") + "_iseventdriven");
                        var setting_fixedvolume = new EldelinSettings("audio_" + id.ToString("N") + "_isfixedvolume");
                        var setting_usemaxbufsize = new EldelinSettings("audio_" + id.ToString("N") + "_usemaxbuffersize");
                        var setting_disablevolume = new EldelinSettings("audio_" + id.ToString("N") + "_isdisablevolume");
                        var setting_sample_multiplier = new EldelinSettings("audio_" + id.ToString("N") + "_maxsampleratemultiplier");
                        var setting_dsd_sample_multiplier = new EldelinSettings("audio_" + id.ToString("N") + "_maxdsdsampleratemultiplier");
                        var setting_resync = new EldelinSettings("audio_" + id.ToString("N") + "_resyncdelay");
                        var setting_dsd = new EldelinSettings("audio_" + id.ToString("N") + "_dsdstrategy");

                        JDictionary new_config = new JDictionary();
                        JDictionary output = new JDictionary();
                        JDictionary volumectl = new JDictionary();
                        JDictionary external_config = new JDictionary();

                        new_config["output"] = output;
                        new_config["external_config"] = external_config;
                        new_config["was_migrated"] = true;
                        new_config["unique_id"] = GlobalUniqueId;

                        output["type"] = Type;
                        output["device"] = LocalUniqueId;
                        output["name"] = Name;

                        // Carries the endpoint name saved under the legacy id, which uses the same
                        // type code with the legacy Guid, over to the new endpoint id.
                        if (_module.Config.TryLoadEndpointName(new Sooid(23, id), out string endpoint_name))
                            _module.Config.SaveEndpointName(_endpointid, endpoint_name);
                            
                        if (setting_exclusive.Bool)
                            output["exclusive_mode"] = true;
                        if (setting_eventdriven.Bool)
                            output["event_driven_mode"] = true;
                        if (setting_integermode.Bool)
                            output["integer_mode"] = true;
                        if (setting_fixedvolume.Bool)
                            output["force_max_volume"] = true;
                        if (setting_exclusive.Bool)
                            volumectl["exclusive_mode"] = true;
                        if (setting_usemaxbufsize.Bool && Type == "asio")
                            output["use_max_buffer_size"] = true;
                        // DSD settings carry over only for exclusive outputs or for ASIO drivers
                        // with a stored strategy. "Native" is kept only for ASIO, and any other
                        // string sets nothing.
                        if (setting_exclusive.Bool || (Type == "asio" && setting_dsd.String != null))
                        {
                            switch (setting_dsd.String)
                            {
                                case "EncapsulateDcs":
                                    output["dsd_mode"] = "dcs";
                                    break;
                                case "EncapsulateDop":
                                    output["dsd_mode"] = "dop";
                                    break;
                                case "Native":
                                    if (Type == "asio") // for asio we always use native
                                        output["dsd_mode"] = "native";
                                    break;
                            }
                        }
                        if (setting_sample_multiplier.Exists)
                            external_config["max_sample_rate_multiplier"] = setting_sample_multiplier.Int;
                        if (setting_dsd_sample_multiplier.Exists)
                            external_config["max_dsd_sample_rate_multiplier"] = setting_dsd_sample_multiplier.Int;
                        if (setting_resync.Exists)
                            external_config["resync_delay"] = setting_resync.Double;

                        // ASIO, fixed-volume and disabled-volume setups get no volume entry, which
                        // Setup reads back as fixed volume.
                        if (Type != "asio" && !setting_fixedvolume.Bool && !setting_disablevolume.Bool)
                        {
                            volumectl["type"] = Type;
                            volumectl["device"] = LocalUniqueId;
                            new_config["volume"] = volumectl;
                        }

                        var json = new_config.JsonEncode();
                        Debug.WriteInfo("[raatserver] migrating configuration for device {0}", Name);
                        Debug.WriteInfo("[raatserver] migrated config: {0}", json);
                        // The migration version is stored only on success, so a failed migration
                        // runs again the next time an instance is built.
                        SetConfig(json, result =>
                        {
                            if (result.IsSuccess)
                            {
                                setting_output_migration_version.Int = MigrationVersion;
                                Enable(cb_result: _ => { });
                            }
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Prefers what the connected client reports and otherwise falls back to the product's usb
        /// flags. There, a missing flag counts as false, but two missing flags give null. Example:
        /// has_mqa_renderer=true with has_mqa_decoder absent gives Renderer.
        /// </summary>
        public MQACapabilities? MQACapabilities
        {
            get
            {
                MQACapabilities? raat_capabilities = _client?.ReportedMQACapabilities;

                if (raat_capabilities.HasValue)
                    return _client.ReportedMQACapabilities;

                if (_product != null)
                {
                    var usbinfo = _product.Json.GetOptObject("usb");
                    if (usbinfo != null)
                    {
                        bool? mqa_renderer = usbinfo.GetOptBool("has_mqa_renderer");
                        bool? mqa_decoder = usbinfo.GetOptBool("has_mqa_decoder");
                        if (mqa_renderer != null || mqa_decoder != null)
                        {
                            bool has_renderer = mqa_renderer == true;
                            bool has_decoder = mqa_decoder == true;
                            if (has_renderer && has_decoder)
                                return Eldelin.Broker.Transport.MQACapabilities.CoreDecoderAndRenderer;
                            if (has_renderer)
                                return Eldelin.Broker.Transport.MQACapabilities.Renderer;
                            if (has_decoder)
                                return Eldelin.Broker.Transport.MQACapabilities.CoreDecoder;
                        }
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Replaces every reported field from the server's JSON, and absent optional keys clear
        /// their fields; a missing name becomes "Unknown Output". notify=false, used by the
        /// constructor, skips the write barrier, auto-enable and the Changed event. The product is
        /// re-resolved before Update() recomputes the connection and status.
        /// </summary>
        public void Update(object jdevice, bool notify = true)
        {
            if (notify) WriteBarrier();

            _name = jdevice.GetOptString("name") ?? "Unknown Output";
            _platformid = jdevice.GetString("device_id");
            _type = jdevice.GetString("type");
            _interfacename = jdevice.GetOptString("interface_name");
            _vendor = jdevice.GetOptString("vendor");
            _model = jdevice.GetOptString("model");
            _usbid = jdevice.GetOptString("usb_id");
            _config = jdevice.GetOptObject("config");
            _issystemoutput = jdevice.GetOptBool("is_system_output") == true;
            _error_message = jdevice.GetOptString("error_message");
            _auto_name = jdevice.GetOptString("auto_name");
            _auto_enable = jdevice.GetOptBool("auto_enable") == true;

            var jdiscoverdata = jdevice.GetOptObject("discovery_data");
            if (jdiscoverdata != null)
            {
                _tcp_port = jdiscoverdata.GetOptInt("tcp_port");
                string code_signing_keys = jdiscoverdata.GetOptString("code_signing_keys");
                // Comma-separated list with empty parts removed and the rest trimmed; for example
                // "a, b,,c" becomes ["a", "b", "c"].
                _code_signing_keys = (code_signing_keys ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToList();
            }
            else
            {
                _tcp_port = null;
                _code_signing_keys = new List<string>();
            }

            _UpdateProduct();

            Update();
            if (notify)
                MaybeAutoEnable();
            if (notify) OnChanged();
        }

        /// <summary>
        /// If the output is already enabled with an endpoint, the endpoint is answered at once.
        /// Otherwise an older pending enable is cancelled, the enabled flag is persisted, a new
        /// sub-id is taken and the caller is stored as _pending_enable. Success is answered later
        /// by SetEndpoint, not by the callbacks here. Without a config, the device's config info is
        /// fetched first and a default config is built and sent before the server is asked to
        /// enable.
        /// </summary>
        public void Enable(ResultCallback<Api.Endpoint> cb_result)
        {
            Post(clientcx =>
            {
                if (_isdisposed)
                    return;

                if (_isenabled && _endpoint != null)
                {
                    clientcx.Post(() => cb_result(_endpoint));
                    return;
                }

                // cancel any pending enable here
                if (_pending_enable != null)
                {
                    _pending_enable(Status.Canceled);
                    _pending_enable = null;
                }

                WriteBarrier();

                _isenabled = true;
                _module.Config.SaveRaatServerIsEnabled(EndpointId, _isenabled);

                var old_enable_subid = _enable_subid;
                // Sub-ids come from a counter shared by all instances: 0, 1, 2 and so on. The
                // previous sub-id is released once the new EnableDevice call answers, on success
                // or on failure.
                _enable_subid = __next_enable_subid++;

                _pending_enable = r => clientcx.Post(() => cb_result(r));
                // Captures this call's callback so that later failure paths clear _pending_enable
                // only if no newer Enable has replaced it.
                var pending = _pending_enable;

                if (_config == null)
                {
                    GetConfigInfo("{}", (Result<Api.RaatServerAudioDeviceConfigInfo> result_config_info) =>
                    {
                        if (!result_config_info.IsSuccess)
                        {
                            // handle failure
                            WriteBarrier();
                            // Recording the error makes Update report the status as Failed rather
                            // than Enabling.
                            _error_message = (string)result_config_info.Status;
                            Update();
                            if (_pending_enable == pending) _pending_enable = null;
                            clientcx.Post(() => cb_result(new Result<Api.Endpoint>(result_config_info)));

                            return;
                        }

                        JDictionary deviceinfo = (JDictionary)Base.JSON.JsonDecode(result_config_info.Value.DeviceInfo);
                        JDictionary configinfo = (JDictionary)Base.JSON.JsonDecode(result_config_info.Value.ConfigInfo);

                        SetConfig((GetDefaultConfig(deviceinfo, configinfo, _product)).JsonEncode(), result_set_config =>
                        {
                            if (!result_set_config.IsSuccess)
                            {
                                // handle failure
                                if (_pending_enable == pending) _pending_enable = null;
                                clientcx.Post(() => cb_result(new Result<Api.Endpoint>(result_set_config)));

                                return;
                            }

                            _raatserver.EnableDevice(this, _enable_subid.ToString(), result =>
                            {
                                if (result.IsSuccess)
                                {
                                    _module.Config.SaveRaatServerIsEnabled(EndpointId, _isenabled);
                                    Update();
                                }
                                else
                                {
                                    // Canceled results are not forwarded to cb_result; the cancel
                                    // paths (a newer Enable, _Disable, SetEndpoint(null)) answer
                                    // the pending callback themselves.
                                    if (result.Status != Status.Canceled)
                                    {
                                        if (_pending_enable == pending) _pending_enable = null;
                                        clientcx.Post(() => cb_result(new Result<Api.Endpoint>(result)));

                                        Update();
                                    }
                                }

                                if (old_enable_subid != null)
                                    _raatserver.DisableDevice(old_enable_subid.ToString(), _ => { });
                            });
                        });
                    });
                }
                else
                {
                    _raatserver.EnableDevice(this, _enable_subid.ToString(), result =>
                    {
                        if (result.IsSuccess)
                        {
                            _module.Config.SaveRaatServerIsEnabled(EndpointId, _isenabled);
                            Update();
                        }
                        else
                        {
                            if (result.Status != Status.Canceled)
                            {
                                // handle failure
                                if (_pending_enable == pending) _pending_enable = null;
                                clientcx.Post(() => cb_result(new Result<Api.Endpoint>(result)));

                                // weird state will this become displayable?
                                Update();
                            }
                        }

                        if (old_enable_subid != null)
                            _raatserver.DisableDevice(old_enable_subid.ToString(), _ => { });
                    });
                }

                // With _isenabled now true, this Update starts a connection whenever a TCP port is
                // known, while the server request above is still outstanding.
                Update();
                OnChanged();
            });
        }

        /// <summary>
        /// Cancels any pending enable, releases the current sub-id, persists the disabled flag and
        /// removes the endpoint both from links and from the module. It does nothing if the output
        /// is disposed or already disabled.
        /// </summary>
        void _Disable()
        {
            if (_isdisposed)
                return;

            if (!_isenabled)
                return;

            // cancel any pending enable here
            if (_pending_enable != null)
            {
                _pending_enable(Status.Canceled);
                _pending_enable = null;
            }

            if (_enable_subid != null)
            {
                _raatserver.DisableDevice(_enable_subid.ToString(), _ => { });
                _enable_subid = null;
            }

            WriteBarrier();

            _isenabled = false;
            _module.Config.SaveRaatServerIsEnabled(EndpointId, _isenabled);

            _module.UnlinkEndpoints(new Sooid[] { EndpointId });
            _module._RemoveRaatEndpoint(this);
            OnChanged();

            DeviceMap.Instance.ChangeNeighborhood(null, null, null, null, "raatserver/" + _raatserver.UniqueId + "/" + _platformid);
        }

        void OnConnected()
        {
            Update();
        }

        void OnDisconnected()
        {
            Update();
        }

        /// <summary>
        /// Runs after the last retry. Update runs while _client still holds the disposed client, so
        /// it does not start a new connection; setting _client to null afterwards lets the next
        /// Update start over from the first attempt.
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
        /// A null config disables the output first and is then still passed to the server.
        /// </summary>
        public void SetConfig(string config, ResultCallback cb_result)
        {
            Post(clientcx =>
            {
                if (_raatserver == null)
                {
                    clientcx.Post(() => cb_result(Status.NotSupported));
                    return;
                }

                if (config == null)
                    _Disable();

                _raatserver.SetDeviceConfig(this, config, result =>
                    {
                        clientcx.Post(() => cb_result(result));
                    });
            });
        }

        public void Retry(ResultCallback cb_result)
        {
            Post(clientcx =>
            {
                _raatserver.RetryDevice(this, result =>
                {
                    clientcx.Post(() => cb_result(result));
                });
            });
        }

        public void Disable(ResultCallback cb_result)
        {
            Post(clientcx =>
            {
                _Disable();
                clientcx.Post(() => cb_result(Status.Success));
            });
        }
        /// <summary>
        /// Only the first call has an effect; it drops the client and the endpoint but does not
        /// persist the enabled flag.
        /// </summary>
        public void Dispose()
        {
            if (_isdisposed)
                return;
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
        /// Reconciles the client with the desired state and derives the status. Example: enabled
        /// with a port but not yet connected gives Enabling, or Failed when an error message is
        /// set; connected gives Enabled; not enabled gives Disabled.
        /// </summary>
        void Update()
        {
            WriteBarrier();

            var cur_active = _clientstate == ClientState.Connected;

            // Activity needs both a reported TCP port and the user-enabled flag; losing either
            // disposes the client.
            bool should_be_active = _tcp_port != null && _isenabled;

            if (!should_be_active && _client != null)
            {
                _module._RemoveRaatEndpoint(this);
                _client.Dispose();
                _client = null;
                _clientstate = null;
                OnDisconnected();
                cur_active = false;
            }

            if (should_be_active)
            {
                // A new client is made when none exists or the server's port changed; until it
                // reports Connected the output counts as inactive and its endpoint is removed.
                if (_client == null || _last_connect_port != _tcp_port)
                {
                    _Connect(true);
                    cur_active = false;
                }
            }

            // The endpoint is added only once connected and only if none is set yet; SetEndpoint
            // later records it.
            if (cur_active && _endpoint == null)
            {
                _module._AddRaatEndpoint(this, EndpointType.RaatServerAudioDevice);
            }

            if (!cur_active)
                _module._RemoveRaatEndpoint(this);

            if (_isenabled)
            {
                if (cur_active)
                {
                    _status = "Enabled";
                }
                else
                {
                    if (_error_message != null)
                        _status = "Failed";
                    else
                        _status = "Enabling";
                }
            }
            else
                _status = "Disabled";

            OnChanged();
        }


        /// <summary>
        /// With init, the attempt count and delay are reset to their first values; without it the
        /// current back-off continues. Any previous client is disposed and replaced, and its events
        /// are ignored afterwards because the handlers compare the sender with _client.
        /// </summary>
        void _Connect(bool init = false)
        {
            // client not supported
            if (_tcp_port == null)
                return;

            if (init)
            {
                _connectiter = 1;
                _connectdelay = FirstConnectDelay;
            }

            if (_client != null)
                _client.Dispose();

            Base.Log.WriteInfo("[raatserver] [{0}] connecting (attempt {1})", DescriptiveName, _connectiter);

            _last_connect_port = (int)_tcp_port;

            if (_client != null)
                _client.Dispose();

            _clientstate = ClientState.Discovering;
            _client = new RaatTransportClient(new IPEndPoint(_raatserver.Data.Address, _last_connect_port = (int)_tcp_port), _module._state.Config.RaatClientType, DescriptiveName, _code_signing_keys ?? EmptyArray<string>.Instance);
            _client.StateChanged += ev_statechanged;
            _client.SupportedFormatsChanged += ev_supported_formats_changed;
            _client.Connect(10000);
        }

        /// <summary>
        /// Events from a replaced client are dropped so stale formats never overwrite the current
        /// ones.
        /// </summary>
        void ev_supported_formats_changed(RaatTransportClient client)
        {
            if (_isdisposed)
                return;
            if (_client != client)
                return;

            _lastsupportedformats = client.SupportedFormats;

            _commonconfig.DspConfig.NotifySupportedFormatsChanged();
        }

        /// <summary>
        /// Drives reconnection. Connected saves the formats and reruns Update so the endpoint is
        /// added. Error retries with growing delays. Discovering restarts from the first attempt.
        /// </summary>
        void ev_statechanged(Zalsabex.Audio.Raat.Client client, ClientState state)
        {
            if (_isdisposed)
                return;
            if (_client != client)
                return;

            _clientstate = state;
            switch (state)
            {
                case ClientState.Connected:
                    Base.Log.WriteTrace("[raatserver] [{0}] connected", DescriptiveName);
                    // save last suppored format
                    WriteBarrier();
                    _lastsupportedformats = _client.SupportedFormats;
                    OnConnected();
                    OnChanged();
                    break;

                case ClientState.Error:
                    // Trace of the retry schedule: attempts start at 1 and each error increments
                    // the count before this check, so the 11th error reaches 12 and gives up. The
                    // 10 retries in between wait 500, 750, 1125, 1687, 2530, 3795, 5692, 8538,
                    // 12807 and 19210 ms, with integer truncation.
                    if (++_connectiter == MaxConnectIter)
                    {
                        Base.Log.WriteTrace("[raatserver] [{0}] client connection failed. Giving up", DescriptiveName);
                        OnConnectionFailed();
                    }
                    else
                    {
                        Base.Log.WriteTrace("[raatserver] [{0}] client connection failed. Retrying in {1}ms", DescriptiveName, _connectdelay);
                        CallingThread.Current.AddOneShotTimer(_connectdelay, () =>
                        {
                            if (_isdisposed)
                                return;
                            if (_client != client)
                                return;

                            _connectdelay = (int)(_connectdelay * 1.5);
                            _Connect();
                        });
                    }
                    break;

                case ClientState.Discovering:
                    Base.Log.WriteTrace("[raatserver] [{0}] lost client connection. Retrying(1)", DescriptiveName);
                    OnDisconnected();
                    _Connect(true);
                    break;
            }
        }

        protected override RaatServerAudioDevice Copy()
        {
            return (RaatServerAudioDevice)this.MemberwiseClone();
        }

        /// <summary>
        /// The pending enable is answered first, with the endpoint or with Canceled for null, even
        /// when the endpoint itself is unchanged.
        /// </summary>
        public void SetEndpoint(Endpoint endpoint)
        {
            if (_pending_enable != null)
            {
                if (endpoint != null)
                    _pending_enable(endpoint);
                else
                    _pending_enable(Status.Canceled);

                _pending_enable = null;
            }

            if (endpoint == _endpoint)
                return;

            WriteBarrier();
            _endpoint = endpoint;
            OnChanged();
            _UpdatePushNeighborhood();
        }


        public void GetConfig(ResultCallback<string> cb_result)
        {
            Post(clientcx =>
            {
                // Null when unconfigured; BeginSetup then starts from an empty options object.
                string config = _config == null ? null : JSON.JsonEncode(_config);
                clientcx.Post(() => cb_result(config));
            });
        }

        public void GetConfigInfo(string options, ResultCallback<Api.RaatServerAudioDeviceConfigInfo> cb_result)
        {
            Post(clientcx =>
            {
                if (_raatserver == null)
                {
                    clientcx.Post(() => cb_result(Status.NotSupported));
                    return;
                }

                // Options that do not decode to a JSON object are passed on as null.
                JDictionary optionsj = options == null ? null : JSON.JsonDecode(options) as JDictionary;

                _raatserver.GetDeviceConfigInfo(this, optionsj, result =>
                {
                    clientcx.Post(() => cb_result(result));
                });
            });
        }

        /// <summary>
        /// Filters the client's formats, or the saved snapshot when the client reports none,
        /// through the configured limits. It returns an empty list whenever no client exists.
        /// Example: MaxSampleRateMultiplier 2 allows PCM up to 96000 and drops 176400;
        /// MaxDsdSampleRateMultiplier 64 allows 2822400 (64 × 44100) and drops 5644800;
        /// MaxBitsPerSample 24 drops 32-bit formats.
        /// </summary>
        public IList<StreamFormat> SupportedFormats
        {
            get
            {
                var self = this as RaatAudioDeviceBase;

                var ret = new List<StreamFormat>();

                if (_client != null)
                {
                    var supportedformats = _client?.SupportedFormats ?? _lastsupportedformats ?? new List<StreamFormat>();
                    foreach (var f in supportedformats)
                    {
                        // we are dsd encoding and the format is greater than provided then don't advertise
                        if (self.MaxDsdSampleRateMultiplier != null && f.BitsPerSample == 1)
                        {
                            var maxformat = (int)self.MaxDsdSampleRateMultiplier * 44100;

                            if (f.SampleRate > maxformat)
                                continue;
                        }

                        // we are nondsd encoding and the format is greater than provided then don't advertise
                        if (self.MaxSampleRateMultiplier != null && f.BitsPerSample != 1)
                        {
                            var maxformat = (int)self.MaxSampleRateMultiplier * 48000;

                            if (f.SampleRate > maxformat)
                                continue;
                        }

                        if (self.MaxBitsPerSample != null)
                        {
                            if (f.BitsPerSample > self.MaxBitsPerSample)
                                continue;
                        }

                        ret.Add(f);
                    }
                }

                return ret;
            }
        }


        public Api.EndpointType EndpointType => Api.EndpointType.RaatServerAudioDevice;

        public override string ToString()
        {
            return DescriptiveName;
        }

        public string SignalPathModel => _name;

        public string DescriptiveName => _name;

        /// <summary>
        /// Logs an error when no client exists but still returns null to the caller.
        /// </summary>
        public RaatTransportClient Client { get { if (_client == null) Base.Log.WriteError("getting null client...."); return _client; } }

        public IPAddress Address => _raatserver.Data.Address;

        public Api.RaatServer RaatServer => _raatserver;

        public string LocalUniqueId => _platformid;

        public string GlobalUniqueId => _globalid;

        public string UniqueId => _globalid;

        public Sooid EndpointId => _endpointid;

        public string Name
        {
            get { return Read(self => self._name); }
        }

        public string InterfaceName
        {
            get { return Read(self => self._interfacename); }
        }

        public string Vendor
        {
            get { return Read(self => self._vendor); }
        }

        public string Model
        {
            get { return Read(self => self._model); }
        }

        public string Type
        {
            get { return Read(self => self._type); }
        }

        public string UsbId
        {
            get { return Read(self => self._usbid); }
        }

        public bool IsUsbDevice
        {
            get { return Read(self => self._usbid != null); }
        }

        public Guid MachineId
        {
            get { return _raatserver.Data.MachineId; }
        }

        public bool IsSystemOutput { get { return _issystemoutput; } }

        string Api.RaatServerAudioDevice.Status
        {
            get { return Read(self => self._status); }
        }

        public string ErrorMessage
        {
            get { return Read(self => self._error_message); }
        }

        public string AutoName
        {
            get { return _auto_name; }
        }

        public bool AutoEnable
        {
            get { return Read(s => s._auto_enable); }
        }

        public int ConfigVersion
        {
            get { return Read(self => self._raatserver.Data.ConfigVersion); }
        }

        public string IPAddress
        {
            get { return Read(self => self.Address.ToString()); }
        }

        public bool IsEnabled
        {
            get { return Read(self => self._isenabled); }
        }

        public bool IsConfigured
        {
            get { return Read(self => self._config != null); }
        }

        public bool IsPrivate
        {
            get { return Read(self => self.PrivateToMachineId != null); }
        }

        Api.Endpoint Api.RaatServerAudioDevice.Endpoint => Read(self => self._endpoint);

        public Endpoint Endpoint => _endpoint;

        public AudioDeviceCommonConfig CommonConfig => _commonconfig;

        Api.AudioDeviceCommonConfig Api.RaatServerAudioDevice.CommonConfig => _commonconfig;

        public long GetMinOutputDelay(int samplerate)
        {
            return 0;
        }

        public bool IsUserEnabled { get { return _isenabled; } }

        /// <summary>
        /// Builds the first config for an output from its device info, reported formats and product
        /// data. It throws NotImplementedException for unknown types. ASIO gets no volume entry,
        /// which Setup reads as fixed volume, and android and ios are marked private.
        /// </summary>
        private JDictionary GetDefaultConfig(JDictionary deviceinfo, JDictionary configinfo, Product product)
        {
            JDictionary cfg;
            string uid = deviceinfo.GetString("device_id");

            Debug.WriteInfo("[settings/raatserver] generating intiial default config for " + Type + " device " + uid);
            if (Type == "coreaudio")
            {
                cfg = new JDictionary
                {
                    { "unique_id", GlobalUniqueId },
                    { "output", new JDictionary{ { "type", "coreaudio" }, 
                                                 { "device", uid },
                                                 { "name", deviceinfo.GetString("name")}}},
                    { "volume", new JDictionary   { { "type", "coreaudio"},
                                                    { "device", uid }}},
                };
            }
            else if (Type == "wasapi")
            {

                cfg = new JDictionary
                {
                    { "unique_id", GlobalUniqueId },
                    { "output", new JDictionary{ { "type", "wasapi" }, 
                                                 { "device", uid },
                                                 { "name", deviceinfo.GetString("name") } }},
                    { "volume", new JDictionary   { { "type", "wasapi" },
                                                    { "device", uid } }}
                };
            }
            else if (Type == "asio")
            {
                cfg = new JDictionary
                {
                    { "unique_id", GlobalUniqueId },
                    { "output", new JDictionary{ { "type", "asio" }, 
                                                 { "device", uid },
                                                 { "name", deviceinfo.GetString("name") } } }
                };
            }
            else if (Type == "alsa")
            {
                cfg = new JDictionary
                {
                    { "unique_id", GlobalUniqueId },
                    { "output", new JDictionary{ { "type", "alsa" }, 
                                                 { "device", uid },
                                                 { "name", deviceinfo.GetString("name") } } },
                    { "volume", new JDictionary   { { "type", "alsa" },
                                                { "device", uid } }}
                };
            }
            else if (Type == "android")
            {
                cfg = new JDictionary
                {
                    { "unique_id", GlobalUniqueId },
                    { "output", new JDictionary{ { "type", "android"},
                                                 { "device", uid },
                                                 { "name", deviceinfo.GetString("name") } }},
                    { "volume", new JDictionary   { { "type", "android" },
                                                    { "device", uid }}},
                    { "external_config", new JDictionary { {"is_private", true } } },
                };
            }
            else if (Type == "ios")
            {
                cfg = new JDictionary
                {
                    { "unique_id", GlobalUniqueId },
                    { "output", new JDictionary{ { "type", "ios"},
                                                 { "device", uid },
                                                 { "name", deviceinfo.GetString("name") } }},
                    { "volume", new JDictionary   { { "type", "ios" },
                                                    { "device", uid }}},
                    { "external_config", new JDictionary { {"is_private", true } } },
                };
            }
            else
                throw new NotImplementedException("broker is missing support for type=" + Type);

            // Guarantees external_config exists, since the steps below write into it.
            if (cfg.GetOptObject("external_config") == null)
                cfg["external_config"] = new JDictionary();

            // USB IDs on the configured list are matched case-insensitively and get MQA USB device
            // support disabled; a failure while reading the list is logged and the config is still
            // returned.
            if (UsbId != null)
            {
                try
                {
                    var blacklist = Bits.Get("zalsabex.broker.mqa.hid_blacklist").GetJList(new JList());
                    if (blacklist.Any(x => ((string)x).ToLowerInvariant() == UsbId.ToLowerInvariant()))
                    {
                        Base.Log.WriteTrace("Disabling MQA HID support for blacklisted DAC with USB ID " + UsbId);
                        cfg.EnsureJDictionary("output")["disable_mqa_usb_device_support"] = true;
                    }
                }
                catch (Exception ex)
                {
                    Base.Log.WriteWarning("while reading MQA HID blacklist: " + ex);
                }
            }

            Base.Log.WriteTrace($"---[ Performing autoconfig For {this} ]------------");

            // Native means the player always has exclusive access by type. HID-only means a
            // non-system USB output on CoreAudio or WASAPI, which this method also sets to
            // exclusive mode below.
            bool is_native = Type == "asio" || Type == "alsa" || Type == "ios";
            bool is_hidonly = (UsbId != null && !IsSystemOutput && (Type == "coreaudio" || Type == "wasapi")); // is there any reason why coreaudio dac's cant have a custom driver
            bool is_native_or_hidonly = is_native || is_hidonly;
            // Native DSD is any of the rates 2822400 × 2^k for k = 0 to 3. Encapsulation needs a
            // 176400, 352800 or 705600 carrier of at least 24 bits.
            bool supports_dsd_native = is_native_or_hidonly && configinfo.GetOptList("supported_formats").Any(x => x.GetInt("sample_rate") == 2822400 || x.GetInt("sample_rate") == 5644800 || x.GetInt("sample_rate") == 11289600 || x.GetInt("sample_rate") == 22579200);
            bool supports_dsd_encapsulation = is_native_or_hidonly && configinfo.GetOptList("supported_formats").Any(x => (x.GetInt("sample_rate") == 176400 || x.GetInt("sample_rate") == 352800 || x.GetInt("sample_rate") == 705600) && x.GetInt("bits_per_sample")>=24);
            bool supports_dsd_dop = false;
            bool supports_dsd_dcs = false;

            // Used only to decide whether the dsp and fixed volume defaults also force maximum
            // device volume.
            var force_exclusive = Type == "wasapi" || Type == "alsa" || Type == "coreaudio" || Type == "android";

            Base.Log.WriteTrace("Device Name:          " + Name);
            Base.Log.WriteTrace("Device Type:          " + Type);
            Base.Log.WriteTrace("Device LocalUniqueId: " + LocalUniqueId);

            if (product != null)
            {
                Base.Log.WriteTrace($"Known Product: {product}");

                var usbinfo = product.Json.GetOptObject("usb");
                if (usbinfo != null)
                {
                    Base.Log.WriteTrace($"Got USB Info: {usbinfo}");

                    supports_dsd_dop = supports_dsd_encapsulation && usbinfo.GetOptBool("supports_dsd_dop") == true;
                    supports_dsd_dcs = supports_dsd_encapsulation && usbinfo.GetOptBool("supports_dsd_dcs") == true;

                    // The product's default_volume_mode picks the volume entry: dsp selects
                    // software volume, fixed removes the entry, and device_controls keeps the
                    // device volume except for the special drivers and ASIO cases handled below.
                    if (usbinfo.GetOptString("default_volume_mode") == "dsp")
                    {
                        Base.Log.WriteTrace("Setting DSP Volume");
                        cfg["volume"] = new JDictionary { { "type", "software" } };

                        if(force_exclusive)
                            cfg.EnsureJDictionary("output")["force_max_volume"] = true;
                    }
                    else if (usbinfo.GetOptString("default_volume_mode") == "fixed")
                    {
                        Base.Log.WriteTrace("Setting Fixed Volume");
                        cfg["volume"] = null;

                        if (force_exclusive)
                            cfg.EnsureJDictionary("output")["force_max_volume"] = true;
                    }
                    else if (usbinfo.GetOptString("default_volume_mode") == "device_controls")
                    {
                        if (Name == "Merging Ravenna ASIO driver" || Name=="Merging Audio Device")
                        {
                            Base.Log.WriteTrace("Setting NADAC Volume");
                            cfg["volume"] = new JDictionary 
                            {
                                {"type", "nadac" },
                                {"zone", 0 }, 
                            };
                        }
                        else if(Type == "asio")
                        {
                            // Borrows volume from a WASAPI or CoreAudio output on the same server
                            // that resolved to the same product. The CoreAudio loop runs after the
                            // WASAPI one, so a CoreAudio match replaces a WASAPI choice.
                            if(product  != null)
                            {
                                // cross match the product to enabled coreaudio / wasapi device
                                foreach (var device in _raatserver.InternalDevices)
                                {
                                    if(device.Type == "wasapi" && Equals(device._product, product))
                                    {
                                        Debug.WriteTrace("Setting Device Volume to WASAPI driver: " + device.Name);

                                        cfg["volume"] = new JDictionary {
                                            { "type", "wasapi" },
                                            { "name", device.Name },
                                            { "device", device.LocalUniqueId },
                                            { "exclusive_mode", true }
                                        };
                                        break;
                                    }
                                }

                                foreach (var device in _raatserver.InternalDevices)
                                {
                                    if (device.Type == "coreaudio" && Equals(device._product, product))
                                    {
                                        Debug.WriteTrace("Setting Device Volume to CoreAudio driver: " + device.Name);

                                        cfg["volume"] = new JDictionary {
                                            { "type", "coreaudio" },
                                            { "name", device.Name },
                                            { "device", device.LocalUniqueId },
                                            { "exclusive_mode", true }
                                        };
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            Base.Log.WriteTrace("Leaving Default Device Volume");
                        }
                    }

                    if (usbinfo.GetOptBool("nasty_format_probe") == true && Type == "wasapi")
                    {
                        Debug.WriteTrace("Setting nasty_format_probe=true");
                        cfg.EnsureJDictionary("output")["nasty_format_probe"] = true;
                    }

                    var default_resync_delay = usbinfo.GetOptInt("default_resync_delay");
                    // The product gives the delay in milliseconds and the config stores seconds;
                    // for example 250 becomes 0.25.
                    if (default_resync_delay is int drv)
                    {
                        Debug.WriteTrace("Setting resync_delay=" + (drv / 1000.0));
                        cfg.EnsureJDictionary("external_config")["resync_delay"] = drv / 1000.0;
                    }
                }
            }

            // HID-only outputs default to exclusive mode, plus event-driven mode on WASAPI and
            // integer mode on CoreAudio.
            if (is_hidonly)
            {
                Debug.WriteTrace("Setting exclusive mode");
                cfg.EnsureJDictionary("output")["exclusive_mode"] = true;

                if (Type == "wasapi")
                {
                    cfg.EnsureJDictionary("output")["event_driven_mode"] = true;
                    Debug.WriteTrace("Setting event mode");
                }
                if (Type == "coreaudio")
                {
                    cfg.EnsureJDictionary("output")["integer_mode"] = true;
                    Debug.WriteTrace("Setting integer mode");
                }
            }

            // DSD mode priority is native, then DoP, then DCS, then none; DoP and DCS are chosen
            // only when the product's usb data confirms them.
            if (is_native_or_hidonly)
            {
                if (supports_dsd_native)
                {
                    Debug.WriteTrace("Setting dsd_mode=native");
                    cfg.EnsureJDictionary("output")["dsd_mode"] = "native";
                }
                else if (supports_dsd_dop)
                {
                    Debug.WriteTrace("Setting dsd_mode=dop");
                    cfg.EnsureJDictionary("output")["dsd_mode"] = "dop";
                }
                else if (supports_dsd_dcs)
                {
                    Debug.WriteTrace("Setting dsd_mode=dcs");
                    cfg.EnsureJDictionary("output")["dsd_mode"] = "dcs";
                }
                else
                {
                    Debug.WriteTrace("Setting dsd_mode=none");
                    cfg.EnsureJDictionary("output")["dsd_mode"] = "none";
                }
            }

            Base.Log.WriteTrace("---------------------------------------------------------");

            return cfg;
        }

        public void BeginSetup(ResultCallback<AudioDeviceSetup> cb_result)
        {
            BeginSetup(Api.BeginSetupParameters.Default, cb_result);
        }

        /// <summary>
        /// Reads the current config, builds config-info options from it and from the parameters,
        /// fetches fresh device and config info, and wraps them in a new Setup. The probe and
        /// no_shutdown options only affect this config-info request.
        /// </summary>
        public void BeginSetup(Api.BeginSetupParameters ps, ResultCallback<Api.AudioDeviceSetup> cb_result)
        {
            Post(clientcx =>
            {
                GetConfig(result_config =>
                {
                    if (!result_config.IsSuccess)
                    {
                        clientcx.Post(() => cb_result(new Result<AudioDeviceSetup>(result_config)));
                        return;
                    }

                    JDictionary config = new JDictionary();

                    if (result_config.Value != null)
                    {
                        // nasty_format_probe=true is an optimization to speed
                        // up the audio probe for wasapi under some circumstances,
                        // but it's relatively unsafe, so only apply them to the config info
                        // request if they were set in the current existing config: that is,
                        // only if the user is configuring the same output twice.
                        JDictionary rconfig = (JDictionary)JSON.JsonDecode(result_config.Value);
                        if (rconfig.GetOptObject("output").GetOptBool("nasty_format_probe") == true)
                            config["nasty_format_probe"] = true;
                    }

                    if (ps.AvoidDisruption)
                        config["no_shutdown"] = true;

                    GetConfigInfo(config.JsonEncode(), async result_config_info =>
                    {
                        if (!result_config_info.IsSuccess)
                        {
                            clientcx.Post(() => cb_result(new Result<AudioDeviceSetup>(result_config_info)));
                            return;
                        }

                        // sometimes its needed to wait shortly for reporting the correct supported formats
                        for (int i = 0; i < 50; i++)
                        {
                            if(_endpoint != null)
                                break;
                            await Task.Delay(100);
                        }

                        // After at most about 5 s of polling (50 × 100 ms), the setup is built
                        // whether or not an endpoint appeared.
                        var deviceinfo = result_config_info.Value.DeviceInfo;
                        var configinfo = result_config_info.Value.ConfigInfo;
                        var defaultconfig = result_config_info.Value.Config;

                        JDictionary deviceinfoj = (JDictionary)Base.JSON.JsonDecode(deviceinfo);
                        JDictionary configinfoj = (JDictionary)Base.JSON.JsonDecode(configinfo);
                        JDictionary defaultconfigj = defaultconfig != null ? (JDictionary)Base.JSON.JsonDecode(defaultconfig) : null;

                        // A null default config makes the Setup constructor build its own default.
                        var setup = new Setup(this, deviceinfoj, configinfoj, defaultconfigj);
                        clientcx.Post(() => cb_result((Api.AudioDeviceSetup)setup));
                    });
                });
            });
        }

        public double GetRequestedBufferSize(int samplerate)
        {
            // needs to be dynamic in the future
            return __bit_buffersize.GetDouble(5.0);
        }

        /// <summary>
        /// Ready threshold as a fraction of the requested buffer, capped at 0.95. Example: the
        /// defaults give 2.25 / 5.0 = 0.45; a buffer bit of 2.0 would give 1.125, which is capped
        /// to 0.95.
        /// </summary>
        public double GetReadyThreshold(int samplerate)
        {
            double ret = __bit_ready_threshold.GetDouble(2.25) / GetRequestedBufferSize(samplerate);
            if (ret > 0.95)
                ret = 0.95;
            return ret;
        }

        /// <summary>
        /// The properties below read the server-reported config, not a Setup's working copy, so
        /// they change only after the server reports the new config.
        /// </summary>
        object _ExternalConfig => _config?.GetOptObject("external_config");
        public int? MaxDsdSampleRateMultiplier => _ExternalConfig.GetOptInt("max_dsd_sample_rate_multiplier");
        public int? MaxBitsPerSample => _ExternalConfig.GetOptInt("max_bits_per_sample");
        public int? MaxSampleRateMultiplier => _ExternalConfig.GetOptInt("max_sample_rate_multiplier");
        public bool DisableVolume => _ExternalConfig.GetOptBool("disable_volume").GetValueOrDefault();
        public double ResyncDelay => _ExternalConfig.GetOptDouble("resync_delay").GetValueOrDefault(); //if none set use default 0
        /// <summary>
        /// Private outputs are tied to the server's machine id; otherwise null, which IsPrivate and
        /// the device map read as not private.
        /// </summary>
        public Guid? PrivateToMachineId => _ExternalConfig.GetOptBool("is_private") == true ? (Guid?)_raatserver.Data.MachineId : null;
        public double SyncAdjustment => _ExternalConfig.GetOptDouble("sync_adjustment").GetValueOrDefault();
        public int? ClockMasterPriority => _ExternalConfig.GetOptInt("clock_master_priority");
        /// <summary>
        /// True whenever the key exists, even holding the empty string that a cleared product
        /// writes.
        /// </summary>
        public bool OverrideProduct => _ExternalConfig is JDictionary dict && dict.ContainsKey("product_override");
        public string OverrideProductId => _ExternalConfig.GetOptString("product_override");

        protected void OnChanged()
        {
            FireEvent(ChangedEvent, h => h(this));
        }

        static Event<Action<Api.RaatServerAudioDevice>> ChangedEvent = new Event<Action<Api.RaatServerAudioDevice>>();
        public event Action<Api.RaatServerAudioDevice> Changed { add { AddHandler(ChangedEvent, value); } remove { RemoveHandler(ChangedEvent, value); } }

        /// <summary>
        /// __next_enable_subid is shared by all instances; _enable_subid is null until the first
        /// Enable and again after _Disable; _pending_enable holds the caller awaiting an endpoint.
        /// </summary>
        private static int __next_enable_subid;
        private int? _enable_subid;
        private ResultCallback<Api.Endpoint> _pending_enable;
    }
}
