/*
 * Holds the common settings of one audio device's endpoint: external volume and source controls,
 * output channel layout and mixing, channel swap and stereo mapping, MQA options and auto-sleep.
 * Init must run first. It loads the stored JSON for the endpoint, or starts empty, and resolves
 * control ids through the module's external controls. It then fills each setting from its stored
 * value or a default taken from the device, and finally initialises the DSP config. GetInfo
 * reports the fields behind feature gates, while EditConfig writes each change to both the fields
 * and _data and saves the dictionary under the same endpoint id. The public methods do their work
 * inside Post and return results through the client context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Base;
using Zalsabex.BitsManagement;
using Zalsabex;
using Zalsabex.Concurrency;
using Zalsabex.JSONExtensions;
using Eldelin;

namespace Zalsabex.Broker.Transport
{
    public class AudioDeviceCommonConfig : SharedObject<AudioDeviceCommonConfig, TransportThread>, Zalsabex.Broker.Api.AudioDeviceCommonConfig
    {
        readonly Module _module;
        readonly IAudioDevice _device;
        readonly DspConfig _dspconfig;
        /// <summary>
        /// The stored JSON for this endpoint, kept in step with the fields because EditConfig
        /// writes every change to both and then saves the whole dictionary.
        /// </summary>
        JDictionary _data = null;

        ExternalVolumeControl _volumecontrol = null;
        List<ExternalSourceControl> _sourcecontrols = new List<ExternalSourceControl>();

        string _output_channels;
        string _output_mixing;
        bool _swap_rear_and_surround_channels;
        bool _enable_stereo_channel_mapping;
        /// <summary>
        /// Filled by Init and null until then; these lists validate stored and edited values and
        /// are also reported as the choices in GetInfo.
        /// </summary>
        List<string> _supported_output_channels = null;
        List<string> _supported_output_mixing = null;

        string _mqa_capabilities;   // MQACapabilities

        bool _enable_mqa_core_decoder;

        /// <summary>
        /// Shared by all instances; MQA settings are exposed and accepted only when this bit reads
        /// true and the module's MQA flag is on, and the MQA getters below also check it.
        /// </summary>
        private static Bit __mqa_bit = Bits.Get("zalsabex.broker.mqa.decoder.prod");

        /// <summary>
        /// Null means no auto-sleep value is stored.
        /// </summary>
        int? _auto_sleep_seconds;

        public AudioDeviceCommonConfig(Module module, IAudioDevice device)
        {
            _module = module;
            _device = device;
            // Built here, but it only loads its stored state when Init calls its Init.
            _dspconfig = new DspConfig(module, device);
        }

        public void Init()
        {
            // Keyed by the endpoint id, the same key EditConfig saves under.
            if (!_module.Config.TryLoadCommonConfig(_device.EndpointId, out _data))
                _data = new JDictionary();

            {
                var unique_id = _data.GetOptString("external_volume_control");
                // An id that no longer resolves leaves the control null and is only logged; _data
                // keeps the id until an edit rewrites the key from the field.
                if (unique_id != null && !_module.ExternalControls.TryGetExternalVolumeControl(unique_id, out _volumecontrol))
                {
                    Debug.WriteWarning("[audiodevicecommonconfig] volume control {0} not found", unique_id);
                }
            }

            // Cleared first so a repeated Init rebuilds the list instead of appending; ids that
            // don't resolve are skipped.
            _sourcecontrols.Clear();
            foreach (var unique_id in _data.GetStringList("external_source_controls"))
            {
                ExternalSourceControl sourcecontrol;
                if (_module.ExternalControls.TryGetExternalSourceControl(unique_id, out sourcecontrol))
                {
                    _sourcecontrols.Add(sourcecontrol);
                }
                else
                {
                    Debug.WriteWarning("[audiodevicecommonconfig] source control {0} not found", unique_id);
                }
            }

            // determine supported output modes
            {
                // default to just Stereo
                var supported_output_channels = new List<string>()
                {
                    "2.0"
                };
                // unless we know we can do more
                int max_channels = _device.SupportedFormats.Count is not 0 ? _device.SupportedFormats.Max(x => x.Channels) : 2;
                // Example: formats with 2 and 6 channels give a maximum of 6 and the list ["2.0",
                // "5.1"]; a device reporting no formats counts as 2 channels, leaving only "2.0".
                if (max_channels >= 6)
                    supported_output_channels.Add("5.1");
                if (max_channels >= 8)
                    supported_output_channels.Add("7.1");
                _supported_output_channels = supported_output_channels.ToList();

                var supported_output_mixing = new List<string>()
                {
                    "none",
                    "downmix_only"
                };
                _supported_output_mixing = supported_output_mixing.ToList();

                // Example: a stored "7.1" on a 6-channel device is not in the list and falls back
                // to "2.0"; the corrected value is not written back to _data here.
                _output_channels = _data.GetOptString("output_channels") ?? _supported_output_channels.First();
                    // if we stored an unsupported configuration mode, reset it to the first
                    if (!_supported_output_channels.Contains(_output_channels))
                        _output_channels = _supported_output_channels.First();

                // Unlike the channel layout, an unset or unsupported mixing value falls back to
                // "downmix_only", not to the first list entry.
                _output_mixing = _data.GetOptString("output_mixing") ?? "downmix_only";
                    // if we stored an unsupported configuration mode, reset it to "downmix_only"
                    if (!_supported_output_mixing.Contains(_output_mixing))
                        _output_mixing = "downmix_only";
            }

            _swap_rear_and_surround_channels = _data.GetOptBool("swap_rear_and_surround_channels") ?? false;
            _enable_stereo_channel_mapping = _data.GetOptBool("enable_stereo_channel_mapping") ?? false;

            // Without stored values, capabilities default to the device's own in API string form,
            // and the core decoder defaults to on only for MQA devices.
            _mqa_capabilities = _data.GetOptString("mqa_capabilities") ?? _device.MQACapabilities.ToApiString();

            _enable_mqa_core_decoder = _data.GetOptBool("enable_mqa_core_decoder") ?? _device.IsMQADevice();

            _auto_sleep_seconds = _data.GetOptInt("auto_sleep_seconds");

            // _Update runs last, so the in-use notifications cover the controls resolved above.
            _dspconfig.Init();

            _Update();
        }

        /// <summary>
        /// Tells the external-controls registry that each selected source control, and the volume
        /// control if there is one, is in use; runs after Init and after every edit.
        /// </summary>
        private void _Update()
        {
            foreach (var x in _sourcecontrols)
                _module.ExternalControls.NotifyExternalSourceControlInUse(x.UniqueId);

            if (_volumecontrol is not null)
                _module.ExternalControls.NotifyExternalVolumeControlInUse(_volumecontrol.UniqueId);
        }

        /// <summary>
        /// Returns the live list, not a copy; each EditConfig call assigns a new list to the field.
        /// </summary>
        public List<ExternalSourceControl> ExternalSourceControls => _sourcecontrols;

        public ExternalVolumeControl ExternalVolumeControl => _volumecontrol;

        internal string OutputChannels => _output_channels;
        internal string OutputMixing => _output_mixing;
        internal bool SwapRearAndSurroundChannels => _swap_rear_and_surround_channels;
        internal bool EnableStereoChannelMapping => _enable_stereo_channel_mapping;

        protected override AudioDeviceCommonConfig Copy()
        {
            // MemberwiseClone is shallow: the copy shares _data, the source-control list, the DSP
            // config and the device with this instance.
            return (AudioDeviceCommonConfig)MemberwiseClone();
        }

        /// <summary>
        /// Builds a new info object from the current fields; each optional area is filled only when
        /// its gate is on, so with the MQA gate off the MQA fields keep their defaults.
        /// </summary>
        internal Zalsabex.Broker.Api.AudioDeviceCommonConfigInfo GetInfo()
        {
            var info = new Zalsabex.Broker.Api.AudioDeviceCommonConfigInfo();

            // The selected controls are reported only when the module's API-support flag is on.
            if (!_module._state.Config.ZalsabexApiSupported)
            {
                info.SupportsExternalVolumeControl = false;
                info.SupportsExternalSourceControl = false;
            }
            else
            {
                info.SupportsExternalVolumeControl = true;
                info.ExternalVolumeControl = _volumecontrol;
                info.SupportsExternalSourceControl = true;
                info.ExternalSourceControls = _sourcecontrols.Select(x => (Zalsabex.Broker.Api.ExternalSourceControl)x).ToDataList();
            }

            // With multichannel support off, the supported lists are empty and the current values
            // are not reported.
            if (Zalsabex.Media.Support.EnableMultichannelSupport)
            {
                info.SupportsOutputChannels = true;
                info.SupportedOutputChannels = _supported_output_channels;
                info.OutputChannels = _output_channels;
                info.SupportsOutputMixing = true;
                info.SupportedOutputMixing = _supported_output_mixing;
                info.OutputMixing = _output_mixing;
                info.SupportsSwapRearAndSurroundChannels = true;
                info.SwapRearAndSurroundChannels = _swap_rear_and_surround_channels;
                info.SupportsEnableStereoChannelMapping = true;
                info.EnableStereoChannelMapping = _enable_stereo_channel_mapping;
            }
            else
            {
                info.SupportsOutputChannels = false;
                info.SupportedOutputChannels = [];
                info.SupportsOutputMixing = false;
                info.SupportedOutputMixing = [];
                info.SupportsSwapRearAndSurroundChannels = false;
                info.SupportsEnableStereoChannelMapping = false;
            }

            // Same gate as in EditConfig, so MQA settings are reported only when they can also be
            // edited.
            if (_module._state.Config.MQACoreDecoderSupported && __mqa_bit.GetBool(true))
            {
                info.SupportsMQACapabilities = true;
                info.SupportedMQACapabilities =
                [
                    "none",
                    "core_decoder_and_renderer",
                    "core_decoder",
                    "renderer",
                ];
                info.MQACapabilities = _mqa_capabilities;
                info.SupportsEnableMQACoreDecoder = true;
                info.EnableMQACoreDecoder = _enable_mqa_core_decoder;
            }

            // A null endpoint counts as unsupported; the stored value is reported either way, but
            // the choices (30 seconds up to 3 hours) only when auto-sleep is supported.
            info.SupportsAutoSleepSeconds = _device.Endpoint?.SupportsAutoSleep ?? false;
            info.AutoSleepSeconds = _auto_sleep_seconds;
            if (info.SupportsAutoSleepSeconds)
            {
                info.SupportedAutoSleepSecondsValues =
                [
                    30,
                    300,
                    900,
                    1800,
                    3600,
                    10800,
                ];
            }

            return info;
        }

        /// <summary>
        /// Builds the info inside the Post callback, then passes that object to cb_result through
        /// clientcx.Post.
        /// </summary>
        public void GetConfigInfo(ResultCallback<Zalsabex.Broker.Api.AudioDeviceCommonConfigInfo> cb_result)
        {
            SharedObject<AudioDeviceCommonConfig, TransportThread>.Post(clientcx =>
            {
                var ret = GetInfo();
                clientcx.Post(() => cb_result(ret));
            });
        }

        /// <summary>
        /// Every part of the edit is optional and applied in a fixed order, so later steps win; a
        /// clear flag plus a new volume control in the same edit ends with the new control set.
        /// </summary>
        internal void EditConfig(Zalsabex.Broker.Api.AudioDeviceCommonConfigEdit edit)
        {
            if (edit.ClearExternalVolumeControl)
                _volumecontrol = null;
            if (edit.ExternalVolumeControl is not null)
                _volumecontrol = (ExternalVolumeControl)edit.ExternalVolumeControl;
            // Example: current [A, B], add [B, C], remove [A] gives [B, C]; with the clear flag
            // set, the result is just the added controls minus the removed ones.
            if (edit.ClearExternalSourceControls)
                _sourcecontrols.Clear();
            _sourcecontrols = [.. _sourcecontrols.Concat(edit.AddExternalSourceControls).Except(edit.RemoveExternalSourceControls).Distinct().Select(x => (ExternalSourceControl)x)];
            // Changed fires at this point, after the control changes but before the remaining
            // settings are applied and saved.
            OnChanged();

            // The control keys are rebuilt from the fields, so an empty selection removes the key
            // rather than storing null or an empty list.
            if (_volumecontrol is null)
                _data.Remove("external_volume_control");
            else
                _data["external_volume_control"] = _volumecontrol.UniqueId;
            if (_sourcecontrols.Count == 0)
                _data.Remove("external_source_controls");
            else
                _data["external_source_controls"] = new JList(_sourcecontrols.Select(x => x.UniqueId));

            // A value not in the supported list is ignored without error and the current setting
            // stays.
            if (edit.OutputChannels is not null && _supported_output_channels.Contains(edit.OutputChannels))
                _data["output_channels"] = _output_channels = edit.OutputChannels;
            if (edit.OutputMixing is not null && _supported_output_mixing.Contains(edit.OutputMixing))
                _data["output_mixing"] = _output_mixing = edit.OutputMixing;

            if (edit.SwapRearAndSurroundChannels is not null)
                _data["swap_rear_and_surround_channels"] = _swap_rear_and_surround_channels = edit.SwapRearAndSurroundChannels.Value;
            if (edit.EnableStereoChannelMapping is not null)
                _data["enable_stereo_channel_mapping"] = _enable_stereo_channel_mapping = edit.EnableStereoChannelMapping.Value;

            // With the MQA gate off, MQA edits are dropped entirely.
            if (_module._state.Config.MQACoreDecoderSupported && __mqa_bit.GetBool(true))
            {
                if (edit.MQACapabilities is not null)
                {
                    _data["mqa_capabilities"] = _mqa_capabilities = edit.MQACapabilities;
                    // Choosing any capability other than "none" turns the core decoder on, but
                    // only if no decoder choice was ever stored; an EnableMQACoreDecoder in the
                    // same edit is applied after this and wins.
                    if (!_data.ContainsKey("enable_mqa_core_decoder") && _mqa_capabilities != "none")
                        _data["enable_mqa_core_decoder"] = _enable_mqa_core_decoder = true;
                }
                if (edit.EnableMQACoreDecoder is not null)
                    _data["enable_mqa_core_decoder"] = _enable_mqa_core_decoder = edit.EnableMQACoreDecoder.Value;
            }

            // Clearing takes precedence over a value given in the same edit.
            if (edit.ClearAutoSleepSeconds)
            {
                _data.Remove("auto_sleep_seconds");
                _auto_sleep_seconds = null;
            }
            else if (edit.AutoSleepSeconds is not null)
            {
                _data["auto_sleep_seconds"] = _auto_sleep_seconds = edit.AutoSleepSeconds;
            }

            // The whole dictionary is saved on every edit, even when nothing changed.
            _module.Config.SaveCommonConfig(_device.EndpointId, _data);

            _Update();
        }

        /// <summary>
        /// Applies the edit inside Post and always reports Success, since the internal overload
        /// skips invalid values without failing.
        /// </summary>
        public void EditConfig(Zalsabex.Broker.Api.AudioDeviceCommonConfigEdit edit, ResultCallback cb_result)
        {
            SharedObject<AudioDeviceCommonConfig, TransportThread>.Post(clientcx =>
            {
                EditConfig(edit);
                clientcx.Post(() => cb_result(Status.Success));
            });
        }

        /// <summary>
        /// Derived from the device through GetEffectiveCapabilities, independent of the stored
        /// setting.
        /// </summary>
        internal MQACapabilities EffectiveMQACapabilities => MQACapabilities.GetEffectiveCapabilities(_device);

        /// <summary>
        /// Parses the stored API string; with the bit off it returns None whatever is stored.
        /// </summary>
        internal MQACapabilities MQACapabilities => __mqa_bit.GetBool(true) ? _mqa_capabilities.FromApiString() : MQACapabilities.None;

        /// <summary>
        /// Needs both the stored flag and the bit.
        /// </summary>
        internal bool EnableMQACoreDecoder => _enable_mqa_core_decoder && __mqa_bit.GetBool(true);

        internal int? AutoSleepSeconds => _auto_sleep_seconds;

        public bool SupportsDspConfig => _module._state.Config.DspSettingsSupported;

        internal DspConfig DspConfig => _dspconfig;

        /// <summary>
        /// Passes back the DspConfig instance itself, not a copy.
        /// </summary>
        public void GetDspConfig(ResultCallback<Zalsabex.Broker.Api.DspConfig> cb_result)
        {
            SharedObject<AudioDeviceCommonConfig, TransportThread>.Post(clientcx =>
            {
                clientcx.Post(() => cb_result(_dspconfig));
            });
        }

        /// <summary>
        /// A plain event raised synchronously by OnChanged; nothing happens when no handler is
        /// attached.
        /// </summary>
        public event Action<AudioDeviceCommonConfig> Changed;

        internal void OnChanged()
        {
            if (Changed is not null)
                Changed(this);
        }
    }
}
