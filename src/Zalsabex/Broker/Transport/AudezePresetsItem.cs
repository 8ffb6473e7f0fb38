/*
 * Exposes a DSP configuration item that applies an Audeze headphone preset as a convolution
 * filter, with a wet/dry mix and a choice between two filter families, "lowlatency" and "clear".
 * State is loaded from the item's stored dictionary (kdc) in the constructor, and the setters
 * change it inside Post callbacks, calling WriteBarrier before writing shared fields and reporting
 * back through clientcx.Post. A preset is found by its PresetKey within the current family's list,
 * and it must be downloaded before it is committed. BuildImp parses the preset's filter data
 * lazily and caches the specs until the preset or family changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Broker.Api;
using Zalsabex.Audio;
using Zalsabex.Concurrency;
using Zalsabex.JSONExtensions;
using Eldelin;
using Base;
using Eldelin;
using Zalsabex.Broker.Audio;

namespace Zalsabex.Broker.Transport
{
    public class AudezePresetsItem : DspConfigItemImpBase<AudezePresetsItem>, Api.AudezePresetsItem
    {
        /// <summary>
        /// Null whenever no preset is active, including when the stored one is not yet downloaded;
        /// every DSP flag and BuildImp check this first.
        /// </summary>
        private AudezePreset _preset;
        /// <summary>
        /// Mix as a percentage: 100 means fully wet, and BuildImp divides by 100.
        /// </summary>
        private double _mix;
        private string _filter_type; // "lowlatency" or "clear"
        /// <summary>
        /// Filter specs parsed from _preset; they are cleared on each preset or family change so
        /// the next build parses them again.
        /// </summary>
        private IList<Zalsabex.Audio.ConvolutionFilterSpec> _lazyspecs;
        /// <summary>
        /// The preset list for the current family; _PickFilter replaces it on each lookup, and
        /// SupportedPresets reads it.
        /// </summary>
        private IList<AudezePreset> _all;

        public AudezePresetsItem(DspConfig config, Base.JDictionary data) : base(config, data, true)
        {
            // Missing keys fall back to a full mix and the low-latency family; any unknown family
            // string also becomes "lowlatency".
            _mix = kdc.GetOptDouble("mix") ?? 100.0;
            _filter_type = kdc.GetOptString("filter_type") ?? "lowlatency";
            if (_filter_type!="clear" && _filter_type!="lowlatency")
                _filter_type = "lowlatency";

            // If we don't have the filter downloaded, don't use it, and don't record it as our choice so we'll switch back when it's available.
            _preset = _PickFilter(_filter_type, kdc.GetOptString("preset"));
            // kdc still holds the preset key, so the choice is kept for a later load.
            if (_preset!=null && !_preset.IsDownloaded)
                _preset = null;
        }

        private AudezePreset _PickFilter(string filter_type, string presetkey)
        {
            Debug.WriteTrace("[transport/audeze] picking preset {0} {1}", filter_type, presetkey);
            WriteBarrier();
            // This assignment is a side effect of the lookup: even when no preset matches, _all
            // now lists the requested family.
            _all = (filter_type=="clear") ? _config.AudezePresets.AllClear : _config.AudezePresets.AllLowLatency;
            // Match by key only, so the same key in the other family's list resolves to that
            // family's filter.
            AudezePreset preset = _all.FirstOrDefault(x => x.PresetKey==presetkey);
            if (preset != null)
                Debug.WriteTrace("[transport/audeze] picked preset {0}", preset.FilterKey);
            else
                Debug.WriteTrace("[transport/audeze] picked null preset!");
            return preset;
        }

        public DeviceAutodetectData TransducerAutodetectData
        {
            get
            {
                if (_preset == null)
                    return null;
                
                return new DeviceAutodetectData
                {
                    Type = DeviceAutodetectType.Headphones,
                    Vendor = "Audeze",
                    Model = _preset.ModelName,
                };
            }
        }

        public Zalsabex.Audio.AudioDeviceBranding TransducerBranding
        {
            get
            {
                if (_preset==null) return null;
                return new Zalsabex.Audio.AudioDeviceBranding
                {
                    ManufacturerKey = "Audeze",
                    ModelKey = _preset.ModelName,
                };
            }
        }

        public bool SupportsMix { get { return true; } }
        /// <summary>
        /// Mix is read through Read rather than from the field directly, the same way the other
        /// getters use it.
        /// </summary>
        public double Mix { get { return Read(self => self._mix); } }
        public void SetMix(double value, Base.ResultCallback cb_result)
        {
            Post(clientcx =>
            {
                // An unchanged value returns success at once, without writing kdc or calling
                // Update.
                if (_mix == value)
                {
                    clientcx.Post(() => cb_result(Base.Status.Success));
                    return;
                }

                WriteBarrier();
                // The stored value and the field are set together, so a reload gets the new mix.
                kdc["mix"] = _mix = value;
                Update(null, false);
                clientcx.Post(() => cb_result(Base.Status.Success));
            });
        }

        /// <summary>
        /// Reports success straight away for a null preset; otherwise it waits for EnsureDownloaded
        /// and passes its error status through unchanged.
        /// </summary>
        private void _EnsureFilter(AudezePreset preset, Base.ResultCallback cb_result)
        {
            if (preset!=null)
            {
                preset.EnsureDownloaded(result =>
                {
                    if (result.IsSuccess)
                        cb_result(Base.Status.Success);
                    else
                        cb_result(result);
                });
            }
            else
                cb_result(Base.Status.Success);
        }

        public bool SupportsFilterType { get { return true; } }
        public string FilterType { get { return Read(self => self._filter_type); } }

        public void SetFilterType(string filter_type, Base.ResultCallback cb_result)
        {
            Post(clientcx =>
            {
                // The equality check comes before validation, so repeating the current value
                // always succeeds.
                if (_filter_type == filter_type)
                {
                    clientcx.Post(() => cb_result(Base.Status.Success));
                    return;
                }
                if (filter_type != "lowlatency" && filter_type != "clear")
                {
                    clientcx.Post(() => cb_result(Base.Status.InvalidArgument));
                    return;
                }
                
                Debug.WriteTrace("[audeze_presets] setting filter_type to {0}", filter_type);
                // The current preset's key is looked up in the new family, so switching families
                // keeps the same headphone model when the new list has it.
                var preset = _PickFilter(filter_type, _preset==null ? null : _preset.PresetKey);
                // No match in the new family: the family is still saved and the preset cleared,
                // but kdc's preset key is left as it was.
                if (preset==null)
                {
                    // we just need to save the filter_type for switching back outputs
                    WriteBarrier();
                    _preset = null;
                    _lazyspecs = null;
                    kdc["filter_type"] = _filter_type = filter_type;
                    _all = (filter_type=="clear") ? _config.AudezePresets.AllClear : _config.AudezePresets.AllLowLatency;
                    
                    Update(null, false);
                    clientcx.Post(() => cb_result(Base.Status.Success));
                    return;
                }

                // The download finishes before anything is committed; on failure the family,
                // preset and kdc all stay as they were.
                _EnsureFilter(preset, result =>
                {
                    if (result.IsSuccess)
                    {
                        WriteBarrier();
                        // _all is set again here because another lookup may have replaced it while
                        // the download was running.
                        _all = (filter_type=="clear") ? _config.AudezePresets.AllClear : _config.AudezePresets.AllLowLatency;
                        kdc["filter_type"] = _filter_type = filter_type;
                        _preset = preset;
                        _lazyspecs = null;
                        Update(null, false);
                        clientcx.Post(() => cb_result(Base.Status.Success));
                    }
                    else
                    {
                        Debug.WriteWarning($"[audeze_presets] failed to set filter_type: {result}");
                        clientcx.Post(() => cb_result(result));
                    }
                });
            });
        }

        public bool SupportsPreset { get { return true; } }
        /// <summary>
        /// Each call builds a new DataList from _all, passed through Read.
        /// </summary>
        public DataList<Api.AudezePreset> SupportedPresets { get { return Read(self => self._all.Select<AudezePreset, Api.AudezePreset>(x => x).ToDataList()); } }
        public Api.AudezePreset Preset { get { return Read(self => self._preset); } }

        public void SetPreset(Api.AudezePreset apipreset, Base.ResultCallback cb_result)
        {
            Post(clientcx =>
            {
                // The cast assumes the API object is this broker's AudezePreset type.
                var preset = (AudezePreset)apipreset;
                Debug.WriteTrace("[audeze_presets] setting preset to {0}", preset==null ? "(null)" : preset.PresetKey);
                // A null argument clears the selection and removes the stored key.
                if (preset == null)
                {
                    WriteBarrier();
                    _preset = null;
                    _lazyspecs = null;
                    kdc.Remove("preset");
                    Update(null, false);
                    clientcx.Post(() => cb_result(Base.Status.Success));
                    return;
                }
                
                // The caller's object is swapped for the entry with the same key in the current
                // family; a key that is absent there clears the preset but leaves kdc untouched.
                preset = _PickFilter(_filter_type, preset==null ? null : preset.PresetKey);
                // Captured before the download, from whether no preset was active when the request
                // was handled.
                bool set_enabled = (_preset == null && preset != null);
                if (preset == null)
                {
                    WriteBarrier();
                    _preset = null;
                    _lazyspecs = null;
                    Update(null, false);
                    clientcx.Post(() => cb_result(Base.Status.Success));
                }
                else
                {
                    _EnsureFilter(preset, result =>
                    {
                        if (result.IsSuccess)
                        {                 
                            WriteBarrier();
                            _preset = preset;
                            _lazyspecs = null;
                            kdc["preset"] = preset.PresetKey;
                            // Picking a preset when none was active also enables the item;
                            // otherwise only Update is called.
                            if (!IsEnabled && set_enabled)
                                SetEnabled(true);
                            else 
                                Update(null, false);
                            clientcx.Post(() => cb_result(Base.Status.Success));
                        }
                        else
                        {
                            Debug.WriteWarning($"[audeze_presets] failed to set preset: {result}");
                            clientcx.Post(() => cb_result(result));
                        }
                    });
                }
            });
        }

        /// <summary>
        /// Both MQA flags need an active preset and a mix of at least 1%, which matches the point
        /// where BuildImp stops bypassing; the family decides which of the two flags is set.
        /// </summary>
        public override bool HasMQACompatibleDSP
            { get { return _preset != null && _mix >= 1.0 && _filter_type!="clear"; } }
        public override bool HasMQAIncompatibleDSP
            { get { return _preset != null && _mix >= 1.0 && _filter_type=="clear"; } }
        public override bool RequiresFloatStream
            { get { return _preset != null && _mix >= 1.0; } }

        protected override AudioStream BuildImp(AudioEnv env, AudioStream stream, List<SignalPathElement> signal_path)
        {
            if (_preset==null) return stream;
            
            // For example, _mix 50 gives 0.5 here.
            var mix = _mix / 100.0;
            if (mix < 0.01) return stream; // Safety to avoid dreadful popping noises.

            if (_lazyspecs==null)
            {
                // The parse runs only on the first build after a change; the ".zip" name is passed
                // together with the preset's raw data.
                var parsed = ConvolutionFilterParser.Parse(_preset.PresetKey + ".zip", _preset.PresetData);
                if (!parsed.IsSuccess)
                {
                    Log.WriteWarning("[dspengine] failed to load convolution filter for preset {0}", _preset.PresetKey);
                    foreach (var error in parsed.Errors)
                        Log.WriteWarning("[dspengine]     {0}", error);
                }
                // The result is cached even when the parse fails; when Specs is null, the check
                // below returns the stream unchanged.
                _lazyspecs = parsed.Specs;
            }
            if (_lazyspecs==null) return stream;

            // The convolution works on float samples, so the stream is converted first and the
            // conversion is recorded in signal_path.
            stream = _config.EnsureFloatStream(env, stream, signal_path);
            signal_path.Add(new DspSignalPathElement(SignalPathQuality.HighQuality, "audeze_preset", _preset.PresetKey, null, null, null, null, null, null, null, null));

            // Above 99% the filter runs fully wet with the flag false; otherwise the mix fraction
            // is passed on, and the flag is true only for the "clear" family. For example, 50 with
            // "clear" gives ConvolutionStream(…, 0.5, true, …).
            if (mix > 0.99)
                stream = new ConvolutionStream(env, stream, _lazyspecs, 1.0, false, "linear_phase_precise");
            else
                stream = new ConvolutionStream(env, stream, _lazyspecs, mix, _filter_type=="clear", "linear_phase_precise");

            return stream;
        }

        protected override void OnChanged()
        {
            // Subscribers of this item's Changed event are notified before the base class handles
            // the change.
            FireEvent(ChangedEvent, h=>h(this));
            base.OnChanged();
        }

        /// <summary>
        /// A static Event object; FireEvent and AddHandler are given this instance, along with the
        /// item.
        /// </summary>
        static Event<Action<Api.AudezePresetsItem>> ChangedEvent = new Event<Action<Api.AudezePresetsItem>>();
        event Action<Api.AudezePresetsItem> Api.AudezePresetsItem.Changed
        {
            add { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }
    }
}
