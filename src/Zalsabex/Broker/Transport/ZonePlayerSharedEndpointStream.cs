/*
 * Builds the processing chain for a zone player that feeds several devices through one shared
 * endpoint, and records each stage it adds in SignalPathElements for display. When volume leveling
 * is on, the source is first made float PCM, with DSD going through a DSD-to-PCM stage that uses
 * the first device's DSP settings. It is then wrapped in a leveling stream whose gain changes
 * rewrite its display element and raise SignalPathChanged. DspConfig.BuildSharedEndpointStream
 * adds the rest of the chain, and a processing-speed reporter wraps the result before SetStream
 * hands it to the proxy.
 */
using System;
using System.Collections.Generic;

namespace Zalsabex.Broker.Transport
{
    public class ZonePlayerSharedEndpointStream
        : Zalsabex.Audio.ProxyStream, IZonePlayerEndpointStream
    {
        public List<SignalPathElement> SignalPathElements { get; private set; }
        public event System.Action SignalPathChanged;
        private void OnSignalPathChanged()
        {
            if (SignalPathChanged != null) {
                SignalPathChanged();
            }
        }
        
        public ZonePlayerSharedEndpointStream(Zalsabex.Audio.AudioEnv env, Zalsabex.Audio.AudioStream stream, bool is_volume_leveling_enabled, bool is_xfade_enabled, System.Collections.Generic.IList<IAudioDevice> devices)
            : base(env)
        {
            // track info for our signal path display
            SignalPathElements = new List<SignalPathElement>();

            var original_format = stream.Format;

            // Captures and reassigns the constructor's stream variable, so each conversion wraps
            // the previous stage. Only 1-bit input is changed, and in that case devices must hold
            // at least one entry.
            var ensure_pcm = new System.Action(() =>
            {
                if (stream.Format.BitsPerSample == 1)
                {
                    var dspconfig = devices[0].CommonConfig.DspConfig;
                    stream = new Zalsabex.Audio.DsdToDxdStream(env,
                    												stream,
                    												dspconfig.SampleRateConversion.InternalDsdToPcmFilter,
                    												dspconfig.SampleRateConversion.InternalDsdToPcmGain);

                    SignalPathElements.Add(new DsdToPcmSignalPathElement(original_format.SampleRate, stream.Format.SampleRate, Zalsabex.Broker.Api.SignalPathQuality.Lossless));
                }
            });

            // Runs ensure_pcm first so DSD is already PCM before the bit-depth check. The element
            // is added before conversion so it records the source bit depth, for example 24 to 64.
            var ensure_float_pcm = new System.Action(() =>
            {
                ensure_pcm();
                
                if (!stream.Format.IsFloat)
                {
					SignalPathElements.Add(new UpgradeBitDepthSignalPathElement(stream.Format.BitsPerSample, 64));
                    stream = Zalsabex.Audio.AudioStreamUtil.ToFloatStream(stream);
                }
            });

            if (is_volume_leveling_enabled)
            {
                ensure_float_pcm();
                var leveling = new Zalsabex.Audio.VolumeLevelingStream(env, stream);
                var leveling_element = new VolumeNormalizationSignalPathElement(0f); // 0dB by default
                stream = leveling;
                SignalPathElements.Add(leveling_element);

                // Swaps in a new element at the same index and updates the captured variable so
                // the next gain change finds it. If the element is no longer in the list, IndexOf
                // returns -1 and no event fires.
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

            stream = DspConfig.BuildSharedEndpointStream(env, stream, SignalPathElements, is_volume_leveling_enabled || is_xfade_enabled, devices);

            // report CPU usage
            stream = new Zalsabex.Audio.ReportProcessingSpeedStream(env, stream);

            SetStream(stream);
        }
    }
}
