/*
 * Builds the processing chain for a zone player that feeds one device, and records each added
 * stage in SignalPathElements for display. GetSRCPlan predicts the format a track will have after
 * leveling conversion, so a sample-rate plan can be made ahead of time, for example while
 * pre-loading. The constructor then applies the same DSD and float decisions to the real stream.
 * Stages go in this order: optional MQA core decode, optional float conversion and volume
 * leveling, the device's DspConfig.Build with the plan, and a processing-speed reporter passed to
 * SetStream.
 */
using System.Collections.Generic;

namespace Zalsabex.Broker.Transport;

public class ZonePlayerSingleEndpointStream : Zalsabex.Audio.ProxyStream, IZonePlayerEndpointStream
{
    public List<SignalPathElement> SignalPathElements { get; private set; }

    public event System.Action SignalPathChanged;

    private void OnSignalPathChanged()
    {
        if (SignalPathChanged != null)
        {
            SignalPathChanged();
        }
    }

    public static SRCPlan GetSRCPlan(IAudioDevice device, bool is_volume_leveling_enabled, bool is_xfade_enabled, Zalsabex.Audio.StreamFormat format)
    {
        // If we're volume leveling, we need to make the src plan that'll be used for this
        // track like we've decoded this track to DXD.  Also, this should be relevant to
        // the track we're pre-loading right now, not the track we're currently playing!
        if (is_volume_leveling_enabled)
        {
            // Asks for a plan on the unchanged format with the leveling/crossfade flag set.
            // Whether that plan's output rate reaches 2822400 Hz decides below whether DSD keeps
            // its rate as float.
            var allowDSD = device.CommonConfig.DspConfig.SampleRateConversion.GetSRCPlan(format, true).OutputFormat.SampleRate >= 2822400;

            var dsp = device.CommonConfig.DspConfig;

            if (format.BitsPerSample == 1)
            {
                if (dsp.SampleRateConversion.AllowDSDProcessing && allowDSD)
                {
                    format = format.GetFloatFormat();
                }
                else
                {
                    // Clones so the caller's format object is not changed; the fields set below
                    // describe a 352800 Hz, 64-bit float stream.
                    format = format.Clone();



                    format.SampleRate = 352800;
                    format.BitsPerSample = 64;
                    format.IsFloat = true;
                }
            }

            // Non-float PCM is planned as float because the constructor converts it to float
            // before leveling.
            if (!format.IsFloat)
            {
                format = format.GetFloatFormat();
            }
        }

        // Without leveling the format passes through untouched; the flag is true when either
        // leveling or crossfade is on.
        return device.CommonConfig.DspConfig.SampleRateConversion.GetSRCPlan(format, is_volume_leveling_enabled || is_xfade_enabled);
    }

    /// <summary>
    /// Delegates to DspConfig.BuildInitialSRCStream, which is handed the caller's signal path list
    /// along with the plan.
    /// </summary>
    static public Zalsabex.Audio.AudioStream BuildInitialSRCStream(System.Collections.Generic.IList<IAudioDevice> devices, Zalsabex.Audio.AudioEnv env, Zalsabex.Audio.AudioStream stream, SRCPlan plan, System.Collections.Generic.List<SignalPathElement> signal_path)
    {
        return DspConfig.BuildInitialSRCStream(devices, env, stream, plan, signal_path);
    }

    public ZonePlayerSingleEndpointStream(Zalsabex.Audio.AudioEnv env, Zalsabex.Audio.AudioStream stream, bool is_volume_leveling_enabled, bool is_xfade_enabled, IAudioDevice device, SRCPlan plan = null, bool initial_src_done = false)
        : base(env)
    {
        SignalPathElements = new List<SignalPathElement>();
        var original_format = stream.Format;

        // track this for our signal path display
        var dspconfig = device.CommonConfig.DspConfig;

        // Unlike the shared-endpoint variant, DSD may become float at its own rate, using the same
        // test as GetSRCPlan.
        var ensure_pcm = new System.Action(() =>
        {
            if (stream.Format.BitsPerSample == 1)
            {
                // With DSD processing allowed and a planned output rate of at least 2822400 Hz, DSD
                // becomes float directly and adds no DSD-to-PCM element.
                if (dspconfig.SampleRateConversion.AllowDSDProcessing &&
                    dspconfig.SampleRateConversion.GetSRCPlan(stream.Format, true).OutputFormat.SampleRate >= 2822400)
                {
                    stream = new Zalsabex.Audio.DSDToFloatStream(env, stream);
                }
                else
                {
                    stream = new Zalsabex.Audio.DsdToDxdStream(env,
                        stream,
                        dspconfig.SampleRateConversion.InternalDsdToPcmFilter,
                        dspconfig.SampleRateConversion.InternalDsdToPcmGain);

                    SignalPathElements.Add(new DsdToPcmSignalPathElement(original_format.SampleRate, stream.Format.SampleRate, Zalsabex.Broker.Api.SignalPathQuality.Lossless));
                }
            }
        });

        var ensure_float_pcm = new System.Action(() =>
        {
            ensure_pcm();

            if (!stream.Format.IsFloat)
            {
                SignalPathElements.Add(new UpgradeBitDepthSignalPathElement(stream.Format.BitsPerSample, 64));
                stream = Zalsabex.Audio.AudioStreamUtil.ToFloatStream(stream);
            }
        });

        // MQA decode runs first, on the raw source, and only when a plan is given that asks for
        // it. The element records the decoded stream's sample rate and bit depth.
        if (plan != null && plan.MQACoreDecode && stream.Format.Subtype == Zalsabex.Audio.StreamSubtype.MQA)
        {
            var decoder = new AudioFileStreamWrapper(env, stream, plan.MQAOutputMQB, plan.MQAEmbedMQB, true, false);
            stream = decoder;

            SignalPathElements.Add(new MQASignalPathElement(
                Zalsabex.Broker.Api.SignalPathQuality.Enhanced,
                "zalsabex_core_decoder",
                null, // cc_format,
                null, // cc_hash,
                (int?)stream.Format.SampleRate,
                (int?)stream.Format.BitsPerSample,
                plan.MQAOutputMQB
            ));

            if (plan.MQAEmbedMQB)
            {
                SignalPathElements.Add(new MQBPreserveSignalPathElement());
            }
        }

        if (is_volume_leveling_enabled)
        {
            ensure_float_pcm();
            var leveling = new Zalsabex.Audio.VolumeLevelingStream(env, stream);
            var leveling_element = new VolumeNormalizationSignalPathElement(0f); // 0dB by default
            stream = leveling;
            SignalPathElements.Add(leveling_element);

            // Replaces the element at the same index and updates the captured variable so later
            // gain changes find it. An element no longer in the list gives index -1, and then no
            // event fires.
            leveling.GainChanged += (linear_gain) =>
                                        {
                                            var db_gain = TransportUtil.LinearGainToDbGain(linear_gain);
                                            var idx = SignalPathElements.IndexOf(leveling_element);
                                            if (idx != -1)
                                            {
                                                SignalPathElements[idx] = leveling_element = new VolumeNormalizationSignalPathElement(db_gain);
                                                OnSignalPathChanged();
                                            }
                                        };
        }

        // Passes true when leveling or crossfade is on. The plan may be null when none was
        // supplied, and initial_src_done is passed through unchanged.
        stream = dspconfig.Build(env, stream, SignalPathElements, is_volume_leveling_enabled || is_xfade_enabled, plan, initial_src_done);

        stream = new Zalsabex.Audio.ReportProcessingSpeedStream(env, stream);

        SetStream(stream);
    }
}
