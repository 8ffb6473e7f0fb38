/*
 * Wraps one audio device's common configuration in an editable copy for script-bound UI. The
 * constructor seeds local fields from the AudioDeviceCommonConfigInfo, and each setter updates a
 * field, marks the edit dirty and raises Changed. Nothing reaches the device until method_save
 * sends the whole state back through the config's EditConfig in one request, and that call does
 * nothing if no setter or list change ran. The static exposure class builds the edit object
 * asynchronously from GetConfigInfo and fetches the DSP config, passing null to the callback when
 * the device lacks support or a request fails.
 */
using Zendazo;
using QuameRio;
using Base;
using Zalsabex.Broker.Api;
using System;

namespace Zalsabex.Client.Models
{
    public class AudioDeviceCommonConfigEdit
    {
        /// <summary>
        /// Copies the current values out of info. The MQA fields are read only when info reports
        /// support, so on other devices property_mqa_capabilities and
        /// property_supported_mqa_capabilities stay null.
        /// </summary>
        public AudioDeviceCommonConfigEdit(AudioDeviceCommonConfig config, AudioDeviceCommonConfigInfo info)
        {
            _config = config;
            _info   = info;

            _volumecontrol = info.ExternalVolumeControl;
            // The source-control list is created with the field and filled here from info's list.
            // Later adds and removes go through this field.
            _sourcecontrols.Replace(info.ExternalSourceControls);
            _supported_output_channels = new ListDataSource<string>(info.SupportedOutputChannels);
            _output_channels = info.OutputChannels;
            _supported_output_mixing = new ListDataSource<string>(info.SupportedOutputMixing);
            _output_mixing = info.OutputMixing;
            _swap_rear_and_surround_channels = info.SwapRearAndSurroundChannels;
            _enable_stereo_channel_mapping = info.EnableStereoChannelMapping;
            if (info.SupportsMQACapabilities)
            {
                _mqa_capabilities = info.MQACapabilities;
                _supported_mqa_capabilities = new ListDataSource<string>(_info.SupportedMQACapabilities);
            }
            if (info.SupportsEnableMQACoreDecoder)
            {
                _enable_mqa_core_decoder = info.EnableMQACoreDecoder;
            }
        }

        // -----------------------------------------------
        // External Volume Control
        // -----------------------------------------------
        public bool property_supports_external_volume_control
        {
            get { return _info.SupportsExternalVolumeControl; }
        }

        public ExternalVolumeControl property_external_volume_control
        {
            get { return _volumecontrol; }
            // Any assignment marks the edit dirty, even one that repeats the current value, so
            // method_save will send it.
            set { _volumecontrol = value; _dirty=true; OnChanged(); }
        }

        // -----------------------------------------------
        // External Source Control
        // -----------------------------------------------
        public bool property_supports_external_source_control
        {
            get { return _info.SupportsExternalSourceControl; }
        }

        public ListDataSource<ExternalSourceControl> property_external_source_controls
        {
            get { return _sourcecontrols; }
        }

        public void method_add_external_source_control(ExternalSourceControl source_control)
        {
            // Duplicates are ignored: adding an entry already in the list leaves the list
            // unchanged and raises no Changed event.
            if (!_sourcecontrols.Contains(source_control)) {
                _sourcecontrols.Add(source_control);
                _dirty=true;
                OnChanged();
            }
        }

        public void method_remove_external_source_control(ExternalSourceControl source_control)
        {
            // Only a removal that actually happened marks the edit dirty. Removing an entry that
            // is not present does nothing.
            if (_sourcecontrols.Remove(source_control)) {
                _dirty=true;
                OnChanged();
            }
        }

        // -----------------------------------------------
        // Output Channels
        // -----------------------------------------------
        public bool property_supports_output_channels
        {
            get { return _info.SupportsOutputChannels; }
        }

        public ListDataSource<string> property_supported_output_channels
        {
            get { return _supported_output_channels; }
        }

        public string property_output_channels
        {
            get { return _output_channels; }
        }

        /// <summary>
        /// Stores the string as given. The swap and stereo-mapping support checks read
        /// _output_channels, so listeners should re-read them when Changed fires.
        /// </summary>
        public void method_set_output_channels(string value)
        {
            _output_channels = value;
            _dirty=true;
            OnChanged();
        }

        // -----------------------------------------------
        // Output Mixing
        // -----------------------------------------------
        public bool property_supports_output_mixing
        {
            get { return _info.SupportsOutputMixing; }
        }

        public ListDataSource<string> property_supported_output_mixing
        {
            get { return _supported_output_mixing; }
        }

        public string property_output_mixing
        {
            get { return _output_mixing; }
        }

        public void method_set_output_mixing(string value)
        {
            _output_mixing = value;
            _dirty=true;
            OnChanged();
        }

        // -----------------------------------------------
        // Swap Rear And Surround Channels
        // -----------------------------------------------
        public bool property_supports_swap_rear_and_surround_channels
        {
            // Support also depends on the current channel setting. With info support and output
            // channels "7.1" this is true, but after method_set_output_channels("5.1") it becomes
            // false, while the stored swap flag stays as it was.
            get { return _info.SupportsSwapRearAndSurroundChannels && _output_channels == "7.1"; }
        }

        public bool property_swap_rear_and_surround_channels
        {
            get { return _swap_rear_and_surround_channels; }
        }

        public void method_set_swap_rear_and_surround_channels(bool value)
        {
            _swap_rear_and_surround_channels = value;
            _dirty=true;
            OnChanged();
        }

        // -----------------------------------------------
        // Enable Stereo Channel Mapping
        // -----------------------------------------------
        public bool property_supports_enable_stereo_channel_mapping
        {
            // This is the opposite test to the swap check. With info support, stereo mapping is
            // offered for every channel string except "2.0": "5.1" gives true and "2.0" gives
            // false.
            get { return _info.SupportsEnableStereoChannelMapping && _output_channels != "2.0"; }
        }

        public bool property_enable_stereo_channel_mapping
        {
            get { return _enable_stereo_channel_mapping; }
        }

        public void method_set_enable_stereo_channel_mapping(bool value)
        {
            _enable_stereo_channel_mapping = value;
            _dirty=true;
            OnChanged();
        }
        
        // -----------------------------------------------
        // MQA Pass Through Capabilities
        // -----------------------------------------------
        public bool property_supports_mqa_capabilities
        {
            get { return _info.SupportsMQACapabilities; }
        }

        public string property_mqa_capabilities
        {
            get { return _mqa_capabilities; }
        }

        public ListDataSource<string> property_supported_mqa_capabilities
        {
            get { return _supported_mqa_capabilities; }
        }

        /// <summary>
        /// Besides marking the edit dirty, this sets a separate flag, so method_save sends the MQA
        /// value only after this setter has run.
        /// </summary>
        public void method_set_mqa_capabilities(string value)
        {
            _mqa_capabilities = value;
            _mqa_capabilities_changed = true;
            _dirty = true;
            OnChanged();
        }

        // -----------------------------------------------
        // MQA Core Decoder enabled
        // -----------------------------------------------
        public bool property_supports_enable_mqa_core_decoder
        {
            get { return _info.SupportsEnableMQACoreDecoder; }
        }

        public bool property_enable_mqa_core_decoder
        {
            get { return _enable_mqa_core_decoder; }
        }

        public void method_set_enable_mqa_core_decoder(bool value)
        {
            // As with MQA capabilities, a separate changed flag decides whether the decoder
            // setting goes into the save request.
            _enable_mqa_core_decoder = value;
            _enable_mqa_core_decoder_changed = true;
            _dirty = true;
            OnChanged();
        }

        /// <summary>
        /// Runs after every accepted edit and does nothing when there are no subscribers.
        /// </summary>
        void OnChanged()
        {
            if (Changed != null) Changed(this);
        }

        public event Action<AudioDeviceCommonConfigEdit> Changed;

        /// <summary>
        /// Skips the request entirely when nothing was edited since construction.
        /// </summary>
        public void method_save()
        {
            if (!_dirty)
                return;

            // Sends the full current state. The clear flags, sent with the local volume control
            // and the whole source list, make the device's values match this object. The MQA
            // fields go as null unless their setters ran. The completion callback is empty, so the
            // request's result is not passed on.
            _config.EditConfig(new Zalsabex.Broker.Api.AudioDeviceCommonConfigEdit
            {
                ClearExternalVolumeControl = true,
                ExternalVolumeControl = _volumecontrol,
                ClearExternalSourceControls = true,
                AddExternalSourceControls   = _sourcecontrols,
                OutputChannels = _output_channels,
                OutputMixing = _output_mixing,
                SwapRearAndSurroundChannels = _swap_rear_and_surround_channels,
                EnableStereoChannelMapping = _enable_stereo_channel_mapping,
                MQACapabilities = _mqa_capabilities_changed ? _mqa_capabilities : null,
                EnableMQACoreDecoder = _enable_mqa_core_decoder_changed ? (bool?)_enable_mqa_core_decoder : null,
            }, _ => { });
        }

        readonly AudioDeviceCommonConfig     _config;
        readonly AudioDeviceCommonConfigInfo _info;
        ExternalVolumeControl _volumecontrol;
        /// <summary>
        /// Set by every setter and by each list change that takes effect, and checked by
        /// method_save.
        /// </summary>
        bool                  _dirty;
        readonly ListDataSource<ExternalSourceControl> _sourcecontrols                = new ListDataSource<ExternalSourceControl>();
        ListDataSource<string> _supported_output_channels;
        string                 _output_channels;
        ListDataSource<string> _supported_output_mixing;
        string                 _output_mixing;
        bool                   _swap_rear_and_surround_channels;
        bool                   _enable_stereo_channel_mapping;
        string                 _mqa_capabilities;
        ListDataSource<string> _supported_mqa_capabilities;
        /// <summary>
        /// These two flags record whether the MQA values were edited. They are kept apart from
        /// _dirty so that unedited MQA values are sent as null.
        /// </summary>
        bool                   _mqa_capabilities_changed;
        bool                   _enable_mqa_core_decoder;
        bool                   _enable_mqa_core_decoder_changed;
    }

    [Extension(typeof(AudioDeviceCommonConfig))]
    [ExposeProperty("supports_dsp_config",   "SupportsDspConfig")]
    public static class brooexposure_AudioDeviceCommonConfig
    {
        /// <summary>
        /// Requests the config info asynchronously. cb receives a new edit object on success or
        /// null on failure, so callers must check for null.
        /// </summary>
        public static void method_create_edit(AudioDeviceCommonConfig config, Action<AudioDeviceCommonConfigEdit> cb)
        {
            config.GetConfigInfo(result => {
                if (!result.IsSuccess)
                    cb(null);
                else
                    cb(new AudioDeviceCommonConfigEdit(config, result.Value));
            });
        }

        public static void method_get_dsp_config(AudioDeviceCommonConfig config, Action<DspConfig> cb)
        {
            // Without DSP support the callback runs at once with null and no request is made.
            // Otherwise it runs when GetDspConfig completes, with null on failure.
            if (!config.SupportsDspConfig) {
                cb(null);
                return;
            }

            config.GetDspConfig(result => {
                if (!result.IsSuccess)
                    cb(null);
                else
                    cb(result.Value);
            });
        }
    }
}
