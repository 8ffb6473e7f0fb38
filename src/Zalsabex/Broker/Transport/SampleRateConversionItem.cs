/*
 * Works out, for one audio output, how an incoming stream's rate and format must change before the
 * device gets it, and keeps the settings that steer that choice. _Load reads the device's formats
 * and the kdc store, derives the allowed modes and rates, replaces stored values that are missing
 * or no longer allowed, and ends in _Update, which copies the conversion rules into an array.
 * GetSRCPlan passes through GetSRCPlan_Stage1 to GetSRCPlan_Stage2, which weighs MQA decoding,
 * then the chosen mode, then a search for a rate the device accepts. Most public setters run on
 * the transport thread through Post, check the value, write both the field and kdc, and call
 * Update so the snapshot and the applied config follow. BuildAfterSRCStream downmixes channels
 * after conversion, and WillRemix tells in advance whether it will.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Base;
using Zalsabex.Audio;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Zalsabex.JSONExtensions;

namespace Zalsabex.Broker.Transport
{
    /// <summary>
    /// Holds one output's sample-rate conversion settings, persisted in kdc, and builds the
    /// SRCPlan that says how a stream is resampled, modulated to DSD or MQA-decoded before it
    /// reaches the device.
    /// </summary>
    public class SampleRateConversionItem : DspConfigItemImpBase<SampleRateConversionItem>, Zalsabex.Broker.Api.SampleRateConversionItem
    {
        /// <summary>
        /// Mode names offered for this device, built by _Load and always starting with "none";
        /// SetSampleRateConversionMode accepts only these, and a stored mode outside them falls
        /// back to the first entry.
        /// </summary>
        private DataList<string> _supported_sample_rate_conversion_modes;

        /// <summary>
        /// Distinct device rates in ascending order, keeping any format up to 768000 and 1-bit
        /// formats up to 22579200; used for the mode list, rule validation and the DSD output rate
        /// choices.
        /// </summary>
        private DataList<int> _supported_sample_rates;

        /// <summary>
        /// Array copy of _src_rules made by _Update; GetSRCPlan and MaxOutputRate read this array
        /// rather than the shared list.
        /// </summary>
        private SampleRateConversionRule[] _src_rules_snapshot;

        private string _dsd_to_pcm_filter;

        private double _dsd_to_pcm_gain;

        private string _src_filter_type;

        private string _sample_rate_conversion_mode;

        /// <summary>
        /// Target rate for the "dsd" mode; _Load keeps a stored rate only if it is in
        /// _supported_sample_rates and otherwise resets it to 2822400.
        /// </summary>
        private int _dsd_output_rate;

        /// <summary>
        /// dB value copied into every plan that modulates to 1-bit; the setter accepts whole values
        /// from -6 to 0.
        /// </summary>
        private double _dsd_output_gain_adjustment;

        private string _dsd_modulator;

        /// <summary>
        /// Recomputed by each _Update: true when the device lists any 1-bit format.
        /// </summary>
        private bool _supports_dsd_modulator;

        /// <summary>
        /// True only with more than two processors and a 1-bit device format;
        /// SetParallelDSDModulator refuses changes while it is false.
        /// </summary>
        private bool _supports_parallel_dsd_modulator;

        private bool _parallel_dsd_modulator;

        /// <summary>
        /// Follows whether the device has a 1-bit format; AllowDSDProcessing is true only when this
        /// and _allow_dsd_processing are both true.
        /// </summary>
        private bool _supports_allow_dsd_processing;

        private bool _allow_dsd_processing;

        /// <summary>
        /// Holds one rule per entry of TransportUtil.ValidSampleRates, cleared and rebuilt by each
        /// _Load.
        /// </summary>
        private SharedList<Zalsabex.Broker.Api.SampleRateConversionRule, TransportThread> _src_rules = new SharedList<Zalsabex.Broker.Api.SampleRateConversionRule, TransportThread>();

        public SampleRateConversionItem(DspConfig config, JDictionary data)
            : base(config, data, false)
        {
            // The item can be enabled and disabled but not removed; _Load then fills every
            // setting, so GetSRCPlan works right after construction.
            base.SupportsSetEnabled = true;
            base.SupportsRemove = false;
            _Load();
        }

        /// <summary>
        /// Rebuilds everything from the device formats and kdc. Each stored value that is missing
        /// or not in its allowed list falls back to a default, so bad saved settings never survive
        /// a load.
        /// </summary>
        internal void _Load()
        {
            // Example: device formats 44100/16, 96000/24, 2822400/1 and 1536000/32 give [44100,
            // 96000, 2822400]; the 32-bit 1536000 is over 768000 and not 1-bit, so it is dropped.
            _supported_sample_rates = (from x in (from x in _config.Device.SupportedFormats
                                                  where (x.BitsPerSample == 1 && x.SampleRate <= 22579200) || x.SampleRate <= 768000
                                                  select x.SampleRate).Distinct()
                                       orderby x
                                       select x).ToDataList();
            List<string> list = new List<string> { "none" };
            // Picking a maximum only means something when there are at least two rates to choose
            // from.
            if (_supported_sample_rates.Count > 1)
            {
                list.Add("max_sample_rate");
            }

            // Needs some rate whose double is also listed, e.g. 44100 with 88200; a device with
            // only 44100 and 96000 gets no power-of-two mode.
            if (_supported_sample_rates.Any((int x) => _supported_sample_rates.Any((int y) => y == 2 * x)))
            {
                list.Add("power_of_2_upsampling");
            }

            // Any listed rate of 2822400 or more makes modulation to 1-bit possible.
            if (_supported_sample_rates.Any((int x) => x >= 2822400))
            {
                list.Add("dsd");
            }

            // "custom" appears only when some real mode exists, so a device with a single rate
            // below 2822400 ends with just "none".
            if (list.Count > 1)
            {
                list.Add("custom");
            }

            _supported_sample_rate_conversion_modes = list.ToDataList();
            _src_rules.Clear();
            int[] validSampleRates = TransportUtil.ValidSampleRates;
            // Each valid input rate gets a rule built against the current supported rates; stored
            // outputs are applied to them further down.
            foreach (int inputSampleRate in validSampleRates)
            {
                _src_rules.Add(new SampleRateConversionRule(this, inputSampleRate, _supported_sample_rates));
            }

            // A missing or unlisted stored filter both become "minimum_phase".
            _src_filter_type = kdc.GetOptString("src_filter_type") ?? "minimum_phase";
            if (!SupportedSRCFilterType.Contains(_src_filter_type))
            {
                _src_filter_type = "minimum_phase";
            }

            // A missing stored modulator becomes "clans_order5", while a stored name not in the
            // static list becomes "order5".
            _dsd_modulator = kdc.GetOptString("dsd_modulator") ?? "clans_order5";
            if (!SupportedDSDModulator.Contains(_dsd_modulator))
            {
                _dsd_modulator = "order5";
            }

            bool supportsDsd = _config.Device.SupportedFormats.Any((StreamFormat x) => x.BitsPerSample == 1);
            _supports_parallel_dsd_modulator = Environment.ProcessorCount > 2 && supportsDsd;
            // The stored flag defaults to true and is read even when unsupported; the public
            // getter ANDs it with _supports_parallel_dsd_modulator.
            _parallel_dsd_modulator = kdc.GetOptBool("parallel_dsd_modulator") ?? true;
            _supports_allow_dsd_processing = supportsDsd;
            _allow_dsd_processing = kdc.GetOptBool("allow_dsd_processing") ?? true;
            // With no stored mode, or one this device no longer offers, the mode becomes the first
            // list entry, which is "none".
            _sample_rate_conversion_mode = kdc.GetOptString("sample_rate_conversion_mode") ?? _supported_sample_rate_conversion_modes.First();
            if (!_supported_sample_rate_conversion_modes.Contains(_sample_rate_conversion_mode))
            {
                _sample_rate_conversion_mode = _supported_sample_rate_conversion_modes.First();
            }

            _dsd_output_rate = kdc.GetOptInt("dsd_output_rate") ?? 2822400;
            if (!_supported_sample_rates.Contains(_dsd_output_rate))
            {
                _dsd_output_rate = 2822400;
            }

            // Read with GetOptInt and defaults to 0 dB.
            _dsd_output_gain_adjustment = kdc.GetOptInt("dsd_output_gain_adjustment") ?? 0;
            // Stored rules are matched to loaded rules by input rate; an entry whose input rate
            // has no rule changes nothing, and when two entries share an input rate the later one
            // wins.
            foreach (object item in kdc.GetOptList("sample_rate_custom_rules") ?? new JList())
            {
                foreach (SampleRateConversionRule rule in _src_rules)
                {
                    if (rule.InputSampleRate == item.GetInt("input_rate"))
                    {
                        int? outputRate = item.GetOptInt("output_rate");
                        // Only a stored output rate the device supports is kept; e.g. a rule of
                        // 44100 to 192000 on a device topping out at 96000 is reset to null,
                        // meaning no conversion for that input.
                        if (outputRate.HasValue && _supported_sample_rates.Contains(outputRate.Value))
                        {
                            rule.OutputSampleRate = outputRate;
                        }
                        else
                        {
                            rule.OutputSampleRate = null;
                        }
                    }
                }
            }

            // Missing or unlisted stored filters both fall back to "lowpass_30khz".
            string defaultFilter = "lowpass_30khz";
            _dsd_to_pcm_filter = kdc.GetOptString("dsd_to_pcm_filter") ?? defaultFilter;
            if (!SupportedDsdToPcmFilterValues.Contains(_dsd_to_pcm_filter))
            {
                _dsd_to_pcm_filter = defaultFilter;
            }

            // The gain is clamped to 0..6: a stored 7.5 becomes 6.0, a stored -1.0 becomes 0.0,
            // and a missing value is 6.0.
            _dsd_to_pcm_gain = kdc.GetOptDouble("dsd_to_pcm_gain") ?? 6.0;
            if (_dsd_to_pcm_gain < 0.0)
            {
                _dsd_to_pcm_gain = 0.0;
            }

            if (_dsd_to_pcm_gain > 6.0)
            {
                _dsd_to_pcm_gain = 6.0;
            }

            // _Update runs last so the snapshot holds the rules with their stored outputs just
            // applied.
            _Update();
        }

        private void _Update()
        {
            _supports_dsd_modulator = _config.Device.SupportedFormats.Any((StreamFormat x) => x.BitsPerSample == 1);
            // Each shared-list entry is cast back to this namespace's rule type, which is the type
            // _Load adds.
            SampleRateConversionRule[] array = _src_rules.Select((Zalsabex.Broker.Api.SampleRateConversionRule x) => (SampleRateConversionRule)x).ToArray();
            _src_rules_snapshot = array;
        }

        internal override void Update(bool? apply = null, bool force_apply = false)
        {
            // _Update runs first, so the rule snapshot and DSD support flag are current before
            // base.Update does its work.
            _Update();
            base.Update(apply, force_apply);
        }

        public IList<DspChannel> DspChannels
        {
            get
            {
                // Any OutputChannels value other than "2.0", "5.1" or "7.1" throws
                // InvalidOperationException.
                return _config.Device.CommonConfig.OutputChannels switch
                {
                    "2.0" => DspConfig.DspChannels_2_0,
                    "5.1" => DspConfig.DspChannels_5_1,
                    "7.1" => DspConfig.DspChannels_7_1,
                    _ => throw new InvalidOperationException(),
                };
            }
        }

        /// <summary>
        /// Fixed answers: this item declares MQA-incompatible DSP, no MQA-compatible DSP and no
        /// need for a float stream.
        /// </summary>
        public override bool HasMQACompatibleDSP => false;

        public override bool HasMQAIncompatibleDSP => true;

        public override bool RequiresFloatStream => false;

        internal string Mode => _sample_rate_conversion_mode;

        /// <summary>
        /// Hands SrcMaxOutputRate the mode, the device's non-1-bit rates, the DSD output rate and
        /// every rule output that is set; a snapshot not yet taken counts as no rules.
        /// </summary>
        internal int? MaxOutputRate => DspStageIntensity.SrcMaxOutputRate(_sample_rate_conversion_mode, (from x in _config.Device.SupportedFormats
                                                                                                         where x.BitsPerSample != 1
                                                                                                         select x.SampleRate), _dsd_output_rate, (from x in _src_rules_snapshot ?? Array.Empty<SampleRateConversionRule>()
                                                                                                                                                  where x.OutputSampleRate.HasValue
                                                                                                                                                  select x.OutputSampleRate.Value));

        /// <summary>
        /// Entry point for planning; all the work is in the two stages.
        /// </summary>
        internal SRCPlan GetSRCPlan(StreamFormat format, bool has_volume_leveling_or_xfade)
        {
            return GetSRCPlan_Stage1(format, has_volume_leveling_or_xfade);
        }

        internal SRCPlan GetSRCPlan_Stage1(StreamFormat format, bool has_volume_leveling_or_xfade)
        {
            // A 1-bit input that must become float for the configured DSP is planned twice: once
            // as 352800 64-bit float PCM, and, when DSD processing is allowed, once as the float
            // form of the stream itself.
            if (_config.RequiresFloatStream(format) && format.BitsPerSample == 1)
            {
                StreamFormat pcmFormat = format.Clone();
                pcmFormat.SampleRate = 352800;
                pcmFormat.BitsPerSample = 64;
                pcmFormat.IsFloat = true;
                SRCPlan pcmPlan = GetSRCPlan_Stage2(pcmFormat, has_volume_leveling_or_xfade);
                if (_config.SampleRateConversion.AllowDSDProcessing)
                {
                    SRCPlan nativeRatePlan = GetSRCPlan_Stage2(format.GetFloatFormat(), has_volume_leveling_or_xfade);
                    // The native plan wins when it ends in 1-bit output and the PCM plan does not,
                    // or when both reach the same output format; otherwise the PCM plan is
                    // returned.
                    if (nativeRatePlan.OutputFormat.BitsPerSample == 1 && pcmPlan.OutputFormat.BitsPerSample != 1)
                    {
                        return nativeRatePlan;
                    }

                    if (nativeRatePlan.OutputFormat.Equals(pcmPlan.OutputFormat))
                    {
                        return nativeRatePlan;
                    }
                }

                return pcmPlan;
            }

            return GetSRCPlan_Stage2(format, has_volume_leveling_or_xfade);
        }

        /// <summary>
        /// Steps run in order, and each can return early: MQA handling, then the selected mode,
        /// then a downward and an upward search for a rate the device lists, then a final same-rate
        /// modulation. ignoremqa is true only in the probe call made inside the MQA step.
        /// </summary>
        private SRCPlan GetSRCPlan_Stage2(StreamFormat format, bool has_volume_leveling_or_xfade, bool ignoremqa = false)
        {
            IList<StreamFormat> supportedFormats = _config.Device.SupportedFormats;
            bool allowDSDProcessing = _config.SampleRateConversion.AllowDSDProcessing;
            SRCPlan plan = new SRCPlan
            {
                SRCFilterType = _src_filter_type,
                OriginalFormat = format,
                InitialSRCFormat = format,
                AllowDSDProcessing = allowDSDProcessing
            };
            // Counts formats of any bit depth, so a 1-bit device rate also counts as supported
            // here.
            Predicate<int> isSupportedRate = (int rate) => supportedFormats.Any((StreamFormat x) => x.SampleRate == rate);
            // Maps a rate to its counterpart in the other family, e.g. 44100 to 48000, 88200 to
            // 96000, 96000 to 88200. Rates that are multiples of neither 44100 nor 48000 map to
            // themselves.
            Func<int, int> getNext441k48k = delegate (int r)
            {
                if (r % 44100 == 0)
                {
                    return r * 480 / 441;
                }

                return (r % 48000 == 0) ? (r * 441 / 480) : r;
            };
            // The whole MQA step is skipped when the core decoder is unavailable or during the
            // probe call.
            if (DspConfig.MQACoreDecoderSupported && !ignoremqa)
            {
                bool hasNoSubtype = format.Subtype == null;
                bool isMqa = format.Subtype == StreamSubtype.MQA;
                int coreDecodeOutputRate = AudioFileStreamWrapper.CoreDecodeOutputRate(format.SampleRate);
                // Core decoding starts out possible only when the input rate is accepted, the
                // device has a format of 24 bits or more at the decoded rate, the decoder is
                // enabled in the common config, the stream has no subtype and it has exactly two
                // channels.
                bool coreDecode = AudioFileStreamWrapper.IsAcceptedInputRate(format.SampleRate) && supportedFormats.Any((StreamFormat x) => x.SampleRate == coreDecodeOutputRate && x.BitsPerSample >= 24) && _config.Device.CommonConfig.EnableMQACoreDecoder && hasNoSubtype && format.Channels == 2;
                bool hasLevelingOrMqaDsp = has_volume_leveling_or_xfade || _config.HasMQACompatibleDSP;
                bool hasMQAIncompatibleDSP = _config.HasMQAIncompatibleDSP;
                MQACapabilities effectiveMQACapabilities = _config.Device.CommonConfig.EffectiveMQACapabilities;
                // With MQA capabilities other than None or Renderer and no volume leveling,
                // crossfade or MQA-compatible DSP, software decoding is switched off.
                if (effectiveMQACapabilities != MQACapabilities.None && effectiveMQACapabilities != MQACapabilities.Renderer && !hasLevelingOrMqaDsp)
                {
                    coreDecode = false;
                }

                // A stream with no subtype, or an MQA one, reaches a device with an MQA renderer
                // unchanged.
                bool hasMqaRenderer = effectiveMQACapabilities == MQACapabilities.Renderer || effectiveMQACapabilities == MQACapabilities.CoreDecoderAndRenderer;
                bool reachesRendererUnchanged = (hasNoSubtype || isMqa) && hasMqaRenderer;
                // MQB output is marked only for streams without a subtype, on a device with an MQA
                // renderer, when the config reports no MQA-incompatible DSP.
                bool outputMqb = hasNoSubtype && hasMqaRenderer && !hasMQAIncompatibleDSP;
                bool embedMqb = (hasNoSubtype && outputMqb && hasLevelingOrMqaDsp) || (format.Subtype == StreamSubtype.MQA && hasMqaRenderer);
                // When the device's capability is CoreDecoder and decoding is off for an unmarked
                // stream, a probe plans the decoded rate with MQA ignored; if that probe would
                // resample above the decoded rate, decoding is turned back on.
                if ((!coreDecode && effectiveMQACapabilities == MQACapabilities.CoreDecoder) && hasNoSubtype && !coreDecode)
                {
                    StreamFormat decodedFormat = format.Clone();
                    decodedFormat.SampleRate = coreDecodeOutputRate;
                    // Passing ignoremqa: true keeps the recursion one level deep, since the probe
                    // skips this whole block.
                    if (GetSRCPlan_Stage2(decodedFormat, has_volume_leveling_or_xfade, ignoremqa: true).InitialSRCFormat.SampleRate > decodedFormat.SampleRate)
                    {
                        coreDecode = true;
                    }
                }

                // From here on format is the decoded 64-bit float stream, so the mode and
                // compatibility steps plan from the decoded rate, not the original one.
                if (coreDecode)
                {
                    plan.MQACoreDecode = true;
                    plan.MQAOutputMQB = outputMqb;
                    plan.InitialSRCFormat = format.Clone();
                    plan.InitialSRCFormat.SampleRate = coreDecodeOutputRate;
                    plan.InitialSRCFormat.BitsPerSample = 64;
                    plan.InitialSRCFormat.IsFloat = true;
                    format = plan.InitialSRCFormat;
                }

                // MQB embedding is recorded only for MQA streams, or for unmarked streams that are
                // being core-decoded.
                if (format.Subtype == StreamSubtype.MQA || (format.Subtype == null && coreDecode))
                {
                    plan.MQAEmbedMQB = embedMqb;
                }

                // This return skips every later step; any core-decode fields set above remain in
                // the plan.
                if (reachesRendererUnchanged)
                {
                    return plan;
                }
            }

            // Mode-based conversion applies only while both the whole config and this item are
            // enabled; otherwise only the compatibility steps below run.
            if (_config.IsEnabled && IsEnabled)
            {
                string sample_rate_conversion_mode = _sample_rate_conversion_mode;
                if (sample_rate_conversion_mode == "max_sample_rate")
                {
                    // Takes the highest non-1-bit rate up to 768000, e.g. 384000 from [44100,
                    // 96000, 384000, 2822400]; Max needs at least one such rate in the device
                    // list.
                    int maxRate = supportedFormats.Where((StreamFormat x) => x.BitsPerSample != 1 && x.SampleRate <= 768000).Max((StreamFormat x) => x.SampleRate);
                    if (maxRate != format.SampleRate)
                    {
                        plan.InitialSRCFormat = format.Clone();
                        plan.InitialSRCFormat.SampleRate = maxRate;
                        plan.InitialSRCFormat.BitsPerSample = 64;
                        plan.InitialSRCFormat.IsFloat = true;
                    }

                    // Returns even when the rate already matches, so the compatibility search
                    // never runs; the target comes from the device list.
                    return plan;
                }
                else if (sample_rate_conversion_mode == "power_of_2_upsampling")
                {
                    // Doubles while the next rate is listed and within 768000, e.g. 44100 on a
                    // device with 88200, 176400 and 352800 but not 705600 ends at 352800.
                    int upsampledRate = format.SampleRate;
                    while (upsampledRate * 2 <= 768000 && isSupportedRate(upsampledRate * 2))
                    {
                        upsampledRate *= 2;
                    }

                    // When no doubling was possible the mode gives way to the compatibility steps
                    // below.
                    if (upsampledRate != format.SampleRate)
                    {
                        plan.InitialSRCFormat = format.Clone();
                        plan.InitialSRCFormat.SampleRate = upsampledRate;
                        plan.InitialSRCFormat.BitsPerSample = 64;
                        plan.InitialSRCFormat.IsFloat = true;
                        return plan;
                    }
                }
                else if (sample_rate_conversion_mode == "dsd")
                {
                    if (_dsd_output_rate != format.SampleRate)
                    {
                        // Resampling to 352800 happens for every input when DSD processing is off;
                        // when it is on, inputs above 768000 skip it and go straight to the
                        // modulator.
                        if (!allowDSDProcessing || format.SampleRate <= 768000)
                        {
                            plan.InitialSRCFormat = format.Clone();
                            plan.InitialSRCFormat.SampleRate = 352800;
                            plan.InitialSRCFormat.BitsPerSample = 64;
                            plan.InitialSRCFormat.IsFloat = true;
                        }

                        // Example: a 44100 PCM input with a 5644800 target gets a 352800 float
                        // stage and then 1-bit modulation at 5644800.
                        plan.SDMFormat = format.Clone();
                        plan.SDMFormat.SampleRate = _dsd_output_rate;
                        plan.SDMFormat.BitsPerSample = 1;
                        plan.SDMFormat.IsFloat = false;
                        plan.DSDModulator = _dsd_modulator;
                        plan.DSDOutputGainAdjustment = _dsd_output_gain_adjustment;
                        plan.ParallelDSDModulator = _parallel_dsd_modulator;
                        return plan;
                    }

                    // An input already at the target rate is modulated only when it is float and
                    // DSD processing is allowed; otherwise it falls through to the compatibility
                    // steps.
                    if (format.IsFloat && allowDSDProcessing)
                    {
                        plan.SDMFormat = format.Clone();
                        plan.SDMFormat.SampleRate = _dsd_output_rate;
                        plan.SDMFormat.BitsPerSample = 1;
                        plan.SDMFormat.IsFloat = false;
                        plan.DSDModulator = _dsd_modulator;
                        plan.DSDOutputGainAdjustment = _dsd_output_gain_adjustment;
                        plan.ParallelDSDModulator = _parallel_dsd_modulator;
                        return plan;
                    }
                }
                else if (sample_rate_conversion_mode == "custom")
                {
                    // A missing rule or a rule with no output rate leaves the stream to the
                    // compatibility steps below.
                    SampleRateConversionRule sampleRateConversionRule = _src_rules_snapshot.FirstOrDefault((SampleRateConversionRule x) => x.InputSampleRate == format.SampleRate);
                    if (sampleRateConversionRule?.OutputSampleRate is int ruleOutputRate)
                    {
                        if (ruleOutputRate != format.SampleRate)
                        {
                            // Targets of 2822400 or more are reached through modulation, with the
                            // same 352800 float stage rule as the "dsd" mode.
                            if (ruleOutputRate >= 2822400)
                            {
                                if (!allowDSDProcessing || format.SampleRate <= 768000)
                                {
                                    plan.InitialSRCFormat = format.Clone();
                                    plan.InitialSRCFormat.SampleRate = 352800;
                                    plan.InitialSRCFormat.BitsPerSample = 64;
                                    plan.InitialSRCFormat.IsFloat = true;
                                }

                                plan.SDMFormat = format.Clone();
                                plan.SDMFormat.SampleRate = ruleOutputRate;
                                plan.SDMFormat.BitsPerSample = 1;
                                plan.SDMFormat.IsFloat = false;
                                plan.DSDModulator = _dsd_modulator;
                                plan.DSDOutputGainAdjustment = _dsd_output_gain_adjustment;
                                plan.ParallelDSDModulator = _parallel_dsd_modulator;
                                return plan;
                            }

                            // A PCM target is a plain resample to the rule's rate, e.g. a rule of
                            // 44100 to 96000.
                            plan.InitialSRCFormat = format.Clone();
                            plan.InitialSRCFormat.SampleRate = ruleOutputRate;
                            plan.InitialSRCFormat.BitsPerSample = 64;
                            plan.InitialSRCFormat.IsFloat = true;
                            return plan;
                        }

                        // A rule mapping a rate to itself still modulates when the input is float
                        // at a DSD rate and DSD processing is allowed.
                        if (allowDSDProcessing && format.IsFloat && ruleOutputRate >= 2822400)
                        {
                            plan.SDMFormat = format.Clone();
                            plan.SDMFormat.SampleRate = ruleOutputRate;
                            plan.SDMFormat.BitsPerSample = 1;
                            plan.SDMFormat.IsFloat = false;
                            plan.DSDModulator = _dsd_modulator;
                            plan.DSDOutputGainAdjustment = _dsd_output_gain_adjustment;
                            plan.ParallelDSDModulator = _parallel_dsd_modulator;
                            return plan;
                        }

                        // Any other same-rate rule returns the plan unchanged and skips the
                        // compatibility search.
                        return plan;
                    }
                }
            }

            // A 1-bit input at a rate the device lacks becomes float first; without DSD processing
            // it is fixed at 352800 float PCM and that becomes the first conversion.
            if (format.BitsPerSample == 1 && !supportedFormats.Any((StreamFormat x) => x.SampleRate == format.SampleRate))
            {
                if (allowDSDProcessing)
                {
                    format = format.GetFloatFormat();
                }
                else
                {
                    format = format.Clone();
                    format.SampleRate = 352800;
                    format.BitsPerSample = 64;
                    format.IsFloat = true;
                    format.SampleRate = 352800;
                    plan.InitialSRCFormat = format;
                }
            }

            // Downward search: try the rate, then its 44100/48000 counterpart, then halve.
            // Example: 176400 on a device with 44100, 48000 and 96000 tries 176400, 192000, 88200,
            // then picks 96000.
            if (!isSupportedRate(format.SampleRate))
            {
                int i = format.SampleRate;
                int divisor = 1;
                int? foundRate = null;
                // Stops once the rate drops below 44100, so an input under 44100 skips this loop
                // entirely.
                while (i >= 44100)
                {
                    if (isSupportedRate(i))
                    {
                        foundRate = i;
                        break;
                    }

                    int counterpartRate = getNext441k48k(i);
                    if (isSupportedRate(counterpartRate))
                    {
                        foundRate = counterpartRate;
                        break;
                    }

                    i /= 2;
                    divisor *= 2;
                }

                if (foundRate.HasValue)
                {
                    plan.InitialSRCFormat = format.Clone();
                    plan.InitialSRCFormat.SampleRate = foundRate.Value;
                    plan.InitialSRCFormat.BitsPerSample = 64;
                    plan.InitialSRCFormat.IsFloat = true;
                    // IsCompatibilitySRC marks conversions made only because the device cannot
                    // take the rate.
                    plan.IsCompatibilitySRC = true;
                    // When the found rate is 2822400 or more, e.g. 5644800 halving to 2822400, the
                    // plan also modulates to 1-bit at that rate.
                    if (foundRate.Value >= 2822400)
                    {
                        plan.SDMFormat = format.Clone();
                        plan.SDMFormat.SampleRate = foundRate.Value;
                        plan.SDMFormat.BitsPerSample = 1;
                        plan.SDMFormat.IsFloat = false;
                        plan.DSDModulator = _dsd_modulator;
                        plan.DSDOutputGainAdjustment = _dsd_output_gain_adjustment;
                        plan.ParallelDSDModulator = _parallel_dsd_modulator;
                        return plan;
                    }

                    return plan;
                }
            }

            // Upward search, reached only when the downward one found nothing. Example: 22050 on a
            // device with only 44100 tries 22050 and 24000, then doubles to 44100.
            if (!isSupportedRate(format.SampleRate))
            {
                int j = format.SampleRate;
                int multiplier = 1;
                int? foundRate = null;
                // The bound of 768000 means inputs above it never enter this loop, and
                // counterparts here stay below 2822400, so the DSD branch below is never taken
                // from this search.
                while (j <= 768000)
                {
                    if (isSupportedRate(j))
                    {
                        foundRate = j;
                        break;
                    }

                    int counterpartRate = getNext441k48k(j);
                    if (isSupportedRate(counterpartRate))
                    {
                        foundRate = counterpartRate;
                        break;
                    }

                    j *= 2;
                    multiplier *= 2;
                }

                if (foundRate.HasValue)
                {
                    plan.InitialSRCFormat = format.Clone();
                    plan.InitialSRCFormat.SampleRate = foundRate.Value;
                    plan.InitialSRCFormat.BitsPerSample = 64;
                    plan.InitialSRCFormat.IsFloat = true;
                    plan.IsCompatibilitySRC = true;
                    if (foundRate.Value >= 2822400)
                    {
                        plan.SDMFormat = format.Clone();
                        plan.SDMFormat.SampleRate = foundRate.Value;
                        plan.SDMFormat.BitsPerSample = 1;
                        plan.SDMFormat.IsFloat = false;
                        plan.DSDModulator = _dsd_modulator;
                        plan.DSDOutputGainAdjustment = _dsd_output_gain_adjustment;
                        plan.ParallelDSDModulator = _parallel_dsd_modulator;
                        return plan;
                    }

                    return plan;
                }
            }

            // A float input at a supported rate of 2822400 or more is modulated to 1-bit at that
            // same rate when DSD processing is allowed.
            if (allowDSDProcessing && format.IsFloat && format.SampleRate >= 2822400)
            {
                plan.SDMFormat = format.Clone();
                plan.SDMFormat.BitsPerSample = 1;
                plan.SDMFormat.IsFloat = false;
                plan.DSDModulator = _dsd_modulator;
                plan.DSDOutputGainAdjustment = _dsd_output_gain_adjustment;
                plan.ParallelDSDModulator = _parallel_dsd_modulator;
            }

            // When no step changed it, InitialSRCFormat still equals the original format, meaning
            // no rate conversion.
            return plan;
        }

        protected override AudioStream BuildImp(AudioEnv env, AudioStream stream, List<SignalPathElement> signal_path)
        {
            // Stream work for this item goes through BuildAfterSRCStream rather than this
            // override.
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Tests the same output-mixing, output-channel and layout cases as BuildAfterSRCStream, so
        /// it is true exactly when that method would add a RemixStream.
        /// </summary>
        internal bool WillRemix(StreamFormat format)
        {
            if (_config.Device.CommonConfig.OutputMixing == "downmix_only")
            {
                if (_config.Device.CommonConfig.OutputChannels == "2.0")
                {
                    if (format.ChannelLayout == StreamChannelLayout.CH_5_0)
                    {
                        return true;
                    }

                    if (format.ChannelLayout == StreamChannelLayout.CH_5_1)
                    {
                        return true;
                    }

                    if (format.ChannelLayout == StreamChannelLayout.CH_7_1)
                    {
                        return true;
                    }
                }
                else if (_config.Device.CommonConfig.OutputChannels == "5.1" && format.ChannelLayout == StreamChannelLayout.CH_7_1)
                {
                    return true;
                }
            }

            return false;
        }

        internal AudioStream BuildAfterSRCStream(AudioEnv env, AudioStream stream, List<SignalPathElement> signal_path)
        {
            if (_config.Device.CommonConfig.OutputMixing == "downmix_only")
            {
                if (_config.Device.CommonConfig.OutputChannels == "2.0")
                {
                    if (stream.Format.ChannelLayout == StreamChannelLayout.CH_5_0)
                    {
                        // Each spec pairs two channel indices with a gain: indices 0, 1, 3 and 4
                        // at -6 dB, and index 2 paired with both 0 and 1 at -9 dB.
                        List<RemixSpec> list = new List<RemixSpec>();
                        double num = -6.0;
                        list.Add(new RemixSpec(0, 0, AudioStreamUtil.DbGainToLinearGain(num - 0.0), false));
                        list.Add(new RemixSpec(1, 1, AudioStreamUtil.DbGainToLinearGain(num - 0.0), false));
                        list.Add(new RemixSpec(2, 0, AudioStreamUtil.DbGainToLinearGain(num - 3.0), false));
                        list.Add(new RemixSpec(2, 1, AudioStreamUtil.DbGainToLinearGain(num - 3.0), false));
                        list.Add(new RemixSpec(3, 0, AudioStreamUtil.DbGainToLinearGain(num - 0.0), false));
                        list.Add(new RemixSpec(4, 1, AudioStreamUtil.DbGainToLinearGain(num - 0.0), false));
                        stream = _config.EnsureFloatStream(env, stream, signal_path);
                        stream = new RemixStream(env, stream, 2, list.ToArray());
                        signal_path.Add(new ChannelMixingSignalPathElement("5.0 to 2.0"));
                    }
                    else if (stream.Format.ChannelLayout == StreamChannelLayout.CH_5_1)
                    {
                        // Same gains as 5.0, but index 3 has no spec and so adds nothing to the
                        // two outputs, while indices 4 and 5 take the place of 3 and 4.
                        List<RemixSpec> list2 = new List<RemixSpec>();
                        double num2 = -6.0;
                        list2.Add(new RemixSpec(0, 0, AudioStreamUtil.DbGainToLinearGain(num2 - 0.0), false));
                        list2.Add(new RemixSpec(1, 1, AudioStreamUtil.DbGainToLinearGain(num2 - 0.0), false));
                        list2.Add(new RemixSpec(2, 0, AudioStreamUtil.DbGainToLinearGain(num2 - 3.0), false));
                        list2.Add(new RemixSpec(2, 1, AudioStreamUtil.DbGainToLinearGain(num2 - 3.0), false));
                        list2.Add(new RemixSpec(4, 0, AudioStreamUtil.DbGainToLinearGain(num2 - 0.0), false));
                        list2.Add(new RemixSpec(5, 1, AudioStreamUtil.DbGainToLinearGain(num2 - 0.0), false));
                        // EnsureFloatStream runs first and RemixStream wraps its result, producing
                        // 2 channels.
                        stream = _config.EnsureFloatStream(env, stream, signal_path);
                        stream = new RemixStream(env, stream, 2, list2.ToArray());
                        signal_path.Add(new ChannelMixingSignalPathElement("5.1 to 2.0"));
                    }
                    else if (stream.Format.ChannelLayout == StreamChannelLayout.CH_7_1)
                    {
                        List<RemixSpec> list3 = new List<RemixSpec>();
                        // The base gain is -6.8 dB instead of -6 dB; index 3 again has no spec,
                        // indices 4 and 6 join 0 and indices 5 and 7 join 1.
                        double num3 = -6.8;
                        list3.Add(new RemixSpec(0, 0, AudioStreamUtil.DbGainToLinearGain(num3 - 0.0), false));
                        list3.Add(new RemixSpec(1, 1, AudioStreamUtil.DbGainToLinearGain(num3 - 0.0), false));
                        list3.Add(new RemixSpec(2, 0, AudioStreamUtil.DbGainToLinearGain(num3 - 3.0), false));
                        list3.Add(new RemixSpec(2, 1, AudioStreamUtil.DbGainToLinearGain(num3 - 3.0), false));
                        list3.Add(new RemixSpec(4, 0, AudioStreamUtil.DbGainToLinearGain(num3 - 0.0), false));
                        list3.Add(new RemixSpec(5, 1, AudioStreamUtil.DbGainToLinearGain(num3 - 0.0), false));
                        list3.Add(new RemixSpec(6, 0, AudioStreamUtil.DbGainToLinearGain(num3 - 0.0), false));
                        list3.Add(new RemixSpec(7, 1, AudioStreamUtil.DbGainToLinearGain(num3 - 0.0), false));
                        stream = _config.EnsureFloatStream(env, stream, signal_path);
                        stream = new RemixStream(env, stream, 2, list3.ToArray());
                        signal_path.Add(new ChannelMixingSignalPathElement("7.1 to 2.0"));
                    }
                }
                else if (_config.Device.CommonConfig.OutputChannels == "5.1" && stream.Format.ChannelLayout == StreamChannelLayout.CH_7_1)
                {
                    // Keeps six channels at -3.2 dB each, with index 6 added into 4 and index 7
                    // into 5.
                    List<RemixSpec> list4 = new List<RemixSpec>();
                    double num4 = -3.2;
                    list4.Add(new RemixSpec(0, 0, AudioStreamUtil.DbGainToLinearGain(num4 - 0.0), false));
                    list4.Add(new RemixSpec(1, 1, AudioStreamUtil.DbGainToLinearGain(num4 - 0.0), false));
                    list4.Add(new RemixSpec(2, 2, AudioStreamUtil.DbGainToLinearGain(num4 - 0.0), false));
                    list4.Add(new RemixSpec(3, 3, AudioStreamUtil.DbGainToLinearGain(num4 - 0.0), false));
                    list4.Add(new RemixSpec(4, 4, AudioStreamUtil.DbGainToLinearGain(num4 - 0.0), false));
                    list4.Add(new RemixSpec(5, 5, AudioStreamUtil.DbGainToLinearGain(num4 - 0.0), false));
                    list4.Add(new RemixSpec(6, 4, AudioStreamUtil.DbGainToLinearGain(num4 - 0.0), false));
                    list4.Add(new RemixSpec(7, 5, AudioStreamUtil.DbGainToLinearGain(num4 - 0.0), false));
                    stream = _config.EnsureFloatStream(env, stream, signal_path);
                    stream = new RemixStream(env, stream, 6, list4.ToArray());
                    signal_path.Add(new ChannelMixingSignalPathElement("7.1 to 5.1"));
                }
            }

            return stream;
        }

        /// <summary>
        /// Changes only the stored rule list in kdc: the first entry with this input rate gets the
        /// new output, or a new entry is appended. The rule objects in _src_rules are left as they
        /// are.
        /// </summary>
        internal void UpdateSampleRateRule(int input_rate, int? output_rate)
        {
            JList optList = kdc.GetOptList("sample_rate_custom_rules") ?? new JList();
            bool flag = false;
            foreach (JDictionary item in optList)
            {
                if (item.GetInt("input_rate") == input_rate)
                {
                    // A null output_rate is stored as null, which _Load reads back as no
                    // conversion for that input.
                    item["output_rate"] = output_rate;
                    flag = true;
                    break;
                }
            }

            if (!flag)
            {
                optList.Add(new JDictionary("input_rate", input_rate, "output_rate", output_rate));
            }

            // The list is written back even when it was freshly created, so a first rule lands in
            // kdc.
            kdc["sample_rate_custom_rules"] = optList;
            Update();
        }

        internal DataList<int> SupportedSampleRates => _supported_sample_rates;

        /// <summary>
        /// Public getters go through Read with a lambda that receives the item, rather than reading
        /// the fields directly.
        /// </summary>
        public bool SupportsAllowDSDProcessing => Read((SampleRateConversionItem self) => self._supports_allow_dsd_processing);

        /// <summary>
        /// Internal form read directly from the fields; GetSRCPlan reaches it through
        /// _config.SampleRateConversion.
        /// </summary>
        internal bool AllowDSDProcessing => _supports_allow_dsd_processing && _allow_dsd_processing;

        bool Zalsabex.Broker.Api.SampleRateConversionItem.AllowDSDProcessing => Read((SampleRateConversionItem self) => self._supports_allow_dsd_processing && self._allow_dsd_processing);

        /// <summary>
        /// Work is posted to the transport thread; the result callback is posted back through the
        /// client context both on refusal and on success.
        /// </summary>
        public void SetAllowDSDProcessing(bool enable, ResultCallback cb_result)
        {
            SharedObject<SampleRateConversionItem, TransportThread>.Post(delegate (ClientContext clientcx)
            {
                if (!_supports_allow_dsd_processing)
                {
                    clientcx.Post(delegate
                    {
                        cb_result.Invoke(Base.Status.InvalidArgument);
                    });
                }
                else
                {
                    // The write barrier comes before any field changes; the value goes to both the
                    // field and kdc so a later _Load sees it.
                    WriteBarrier(false);
                    _allow_dsd_processing = enable;
                    kdc["allow_dsd_processing"] = enable;
                    // force_apply: true makes the change take effect at once, as the filter,
                    // modulator and gain setters also do.
                    Update(apply: true, force_apply: true);
                    clientcx.Post(delegate
                    {
                        cb_result.Invoke(Base.Status.Success);
                    });
                }
            });
        }

        public bool SupportsParallelDSDModulator => Read((SampleRateConversionItem self) => self._supports_parallel_dsd_modulator);

        /// <summary>
        /// Reports false on hardware without parallel support, whatever the stored flag holds.
        /// </summary>
        public bool ParallelDSDModulator => Read((SampleRateConversionItem self) => self._supports_parallel_dsd_modulator && self._parallel_dsd_modulator);

        public void SetParallelDSDModulator(bool enable, ResultCallback cb_result)
        {
            SharedObject<SampleRateConversionItem, TransportThread>.Post(delegate (ClientContext clientcx)
            {
                if (!_supports_parallel_dsd_modulator)
                {
                    clientcx.Post(delegate
                    {
                        cb_result.Invoke(Base.Status.InvalidArgument);
                    });
                }
                else
                {
                    WriteBarrier(false);
                    _parallel_dsd_modulator = enable;
                    kdc["parallel_dsd_modulator"] = enable;
                    Update(apply: true, force_apply: true);
                    clientcx.Post(delegate
                    {
                        cb_result.Invoke(Base.Status.Success);
                    });
                }
            });
        }

        public bool SupportsDSDModulator => Read((SampleRateConversionItem self) => self._supports_dsd_modulator);

        private static readonly DataList<string> _dsd_modulators;

        public DataList<string> SupportedDSDModulator => _dsd_modulators;

        public string DSDModulator => Read((SampleRateConversionItem self) => self._dsd_modulator);

        public void SetDSDModulator(string modulator_type, ResultCallback cb_result)
        {
            SharedObject<SampleRateConversionItem, TransportThread>.Post(delegate (ClientContext clientcx)
            {
                // Checks against the static modulator list, not against device support.
                if (!SupportedDSDModulator.Contains(modulator_type))
                {
                    clientcx.Post(delegate
                    {
                        cb_result.Invoke(Base.Status.InvalidArgument);
                    });
                }
                else
                {
                    WriteBarrier(false);
                    _dsd_modulator = modulator_type;
                    kdc["dsd_modulator"] = modulator_type;
                    Update(apply: true, force_apply: true);
                    clientcx.Post(delegate
                    {
                        cb_result.Invoke(Base.Status.Success);
                    });
                }
            });
        }

        public bool SupportsSRCFilterType => true;

        private static readonly DataList<string> _src_filter_types;

        public DataList<string> SupportedSRCFilterType => _src_filter_types;

        public string SRCFilterType => Read((SampleRateConversionItem self) => self._src_filter_type);

        public void SetSRCFilterType(string filter_type, ResultCallback cb_result)
        {
            SharedObject<SampleRateConversionItem, TransportThread>.Post(delegate (ClientContext clientcx)
            {
                if (!SupportedSRCFilterType.Contains(filter_type))
                {
                    clientcx.Post(delegate
                    {
                        cb_result.Invoke(Base.Status.InvalidArgument);
                    });
                }
                else
                {
                    WriteBarrier(false);
                    _src_filter_type = filter_type;
                    kdc["src_filter_type"] = filter_type;
                    Update(apply: true, force_apply: true);
                    clientcx.Post(delegate
                    {
                        cb_result.Invoke(Base.Status.Success);
                    });
                }
            });
        }

        public bool SupportsSampleRateConversionMode => true;

        public DataList<string> SupportedSampleRateConversionModes => Read((SampleRateConversionItem self) => self._supported_sample_rate_conversion_modes);

        public string SampleRateConversionMode => Read((SampleRateConversionItem self) => self._sample_rate_conversion_mode);

        public void SetSampleRateConversionMode(string mode, ResultCallback cb_result)
        {
            SharedObject<SampleRateConversionItem, TransportThread>.Post(delegate (ClientContext clientcx)
            {
                // Checked against the device-derived mode list, so "dsd" is refused on a device
                // with no rate of 2822400 or more.
                if (!SupportedSampleRateConversionModes.Contains(mode))
                {
                    clientcx.Post(delegate
                    {
                        cb_result.Invoke(Base.Status.InvalidArgument);
                    });
                }
                else
                {
                    WriteBarrier(false);
                    _sample_rate_conversion_mode = mode;
                    kdc["sample_rate_conversion_mode"] = mode;
                    // Calls Update with its default arguments, unlike the setters that force
                    // apply.
                    Update();
                    clientcx.Post(delegate
                    {
                        cb_result.Invoke(Base.Status.Success);
                    });
                }
            });
        }

        /// <summary>
        /// Rules are offered to clients only while the mode is "custom".
        /// </summary>
        public bool SupportsSampleRateConversionRules => Read((SampleRateConversionItem self) => self._sample_rate_conversion_mode == "custom");

        public DataList<Zalsabex.Broker.Api.SampleRateConversionRule> SampleRateConversionRules => Read((SampleRateConversionItem self) => self._src_rules);

        public bool SupportsDsdOutputRate => Read((SampleRateConversionItem self) => self._sample_rate_conversion_mode == "dsd");

        /// <summary>
        /// Rebuilt on each call as the supported rates of 2822400 or more.
        /// </summary>
        public DataList<int> SupportedDsdOutputRates => Read((SampleRateConversionItem self) => from x in self._supported_sample_rates
                                                                                                                where x >= 2822400
                                                                                                                select x).ToDataList();

        public int DsdOutputRate => Read((SampleRateConversionItem self) => self._dsd_output_rate);

        public void SetDsdOutputRate(int rate, ResultCallback cb_result)
        {
            SharedObject<SampleRateConversionItem, TransportThread>.Post(delegate (ClientContext clientcx)
            {
                if (!SupportedDsdOutputRates.Contains(rate))
                {
                    clientcx.Post(delegate
                    {
                        cb_result.Invoke(Base.Status.InvalidArgument);
                    });
                }
                else
                {
                    WriteBarrier(false);
                    _dsd_output_rate = rate;
                    kdc["dsd_output_rate"] = rate;
                    Update();
                    clientcx.Post(delegate
                    {
                        cb_result.Invoke(Base.Status.Success);
                    });
                }
            });
        }

        public bool SupportsDsdOutputGainAdjustmentDb => Read((SampleRateConversionItem self) => self._supports_dsd_modulator);

        /// <summary>
        /// A new list on each call; Contains compares exact double values, so -3.0 passes and -2.5
        /// is refused.
        /// </summary>
        public DataList<double> SupportedDsdOutputGainAdjustmentDb => new double[7] { -6.0, -5.0, -4.0, -3.0, -2.0, -1.0, 0.0 }.ToDataList();

        public double DsdOutputGainAdjustmentDb => Read((SampleRateConversionItem self) => self._dsd_output_gain_adjustment);

        public void SetDsdOutputGainAdjustmentDb(double db, ResultCallback cb_result)
        {
            SharedObject<SampleRateConversionItem, TransportThread>.Post(delegate (ClientContext clientcx)
            {
                if (!SupportedDsdOutputGainAdjustmentDb.Contains(db))
                {
                    clientcx.Post(delegate
                    {
                        cb_result.Invoke(Base.Status.InvalidArgument);
                    });
                }
                else
                {
                    WriteBarrier(false);
                    _dsd_output_gain_adjustment = db;
                    kdc["dsd_output_gain_adjustment"] = db;
                    Update(apply: true, force_apply: true);
                    clientcx.Post(delegate
                    {
                        cb_result.Invoke(Base.Status.Success);
                    });
                }
            });
        }

        /// <summary>
        /// Internal getters read the fields directly, without Read.
        /// </summary>
        internal string InternalDsdToPcmFilter => _dsd_to_pcm_filter;

        private static readonly DataList<string> _dsd_to_pcm_filters;

        public bool SupportsDsdToPcmFilter => true;

        public string DsdToPcmFilter => Read((SampleRateConversionItem self) => self._dsd_to_pcm_filter);

        public DataList<string> SupportedDsdToPcmFilterValues => _dsd_to_pcm_filters;

        public void SetDsdToPcmFilter(string filter, ResultCallback cb_result)
        {
            SharedObject<SampleRateConversionItem, TransportThread>.Post(delegate (ClientContext clientcx)
            {
                // A value outside SupportedDsdToPcmFilterValues stays in kdc and is replaced by
                // "lowpass_30khz" on the next _Load.
                WriteBarrier(false);
                _dsd_to_pcm_filter = filter;
                kdc["dsd_to_pcm_filter"] = filter;
                Update(apply: true, force_apply: true);
                clientcx.Post(delegate
                {
                    cb_result.Invoke(Base.Status.Success);
                });
            });
        }

        internal double InternalDsdToPcmGain => _dsd_to_pcm_gain;

        public bool SupportsDsdToPcmGain => true;

        public double DsdToPcmGain => Read((SampleRateConversionItem self) => self._dsd_to_pcm_gain);

        public void SetDsdToPcmGain(double gain, ResultCallback cb_result)
        {
            SharedObject<SampleRateConversionItem, TransportThread>.Post(delegate (ClientContext clientcx)
            {
                // A gain outside 0..6 stays in kdc and is clamped on the next _Load, e.g. 8.0
                // comes back as 6.0.
                WriteBarrier(false);
                _dsd_to_pcm_gain = gain;
                kdc["dsd_to_pcm_gain"] = gain;
                Update(apply: true, force_apply: true);
                clientcx.Post(delegate
                {
                    cb_result.Invoke(Base.Status.Success);
                });
            });
        }

        private static Event<Action<Zalsabex.Broker.Api.SampleRateConversionItem>> ChangedEvent;

        protected override void OnChanged()
        {
            // Handlers get this item, and base.OnChanged runs after them.
            FireEvent(ChangedEvent, delegate (Action<Zalsabex.Broker.Api.SampleRateConversionItem> h)
            {
                h(this);
            });
            base.OnChanged();
        }

        event Action<Zalsabex.Broker.Api.SampleRateConversionItem> Zalsabex.Broker.Api.SampleRateConversionItem.Changed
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

        static SampleRateConversionItem()
        {
            ChangedEvent = new Event<Action<Zalsabex.Broker.Api.SampleRateConversionItem>>();
            // These lists are the only values the modulator, SRC filter and DSD-to-PCM filter
            // checks in _Load accept.
            _dsd_modulators = new string[4] { "order5", "order7", "clans_order5", "clans_order7" }.ToDataList();
            _src_filter_types = new string[4] { "linear_phase", "minimum_phase", "linear_phase_smooth", "minimum_phase_smooth" }.ToDataList();
            _dsd_to_pcm_filters = new string[4] { "lowpass_24khz", "lowpass_30khz", "lowpass_50khz", "none" }.ToDataList();
        }
    }
}
