/*
 * Scales each channel by its own linear gain. When every gain is exactly 1.0, reads go straight to
 * the source in its own format. Otherwise the source is converted to 64-bit float, and a native
 * routine scales each block in place.
 */
using System.Linq;
using Base;

namespace Zalsabex.Audio {
    public class ChannelGainStream : AudioStream
    {
        readonly AudioStream _backing;
        readonly double[] _linear_gain;
        readonly bool _passthrough = false;
        
        public ChannelGainStream(AudioEnv env, AudioStream backing, double[] linear_gain) : base(env)
        {
            _backing = backing;
            _linear_gain = linear_gain;

            // This is an exact comparison, so a gain of 0.9999999 still takes the float path.
            if (_linear_gain.All(x => x == 1.0)) {
                _backing = backing;
                _passthrough = true;
            } else {
                _backing = AudioStreamUtil.ToFloatStream(backing);
            }
            AddSourceAudioStream(backing, dispose:true);
            SetPositionNs(backing.PositionNs);
        }

        protected override unsafe int ReadImp(AudioBuffer buf, int nsamples)
        {
            if (_passthrough) {
                return _backing.Read(buf, nsamples);
            }
            nsamples = _backing.Read(buf, nsamples);
            if (nsamples == 0) {
                return nsamples;
            }
            
            fixed(double* p = buf.FloatBuffer) {
                AudioStreamNative.zalsabex_dsp_channel_gain64(p, p, nsamples, _backing.Format.Channels, _linear_gain);
            }

            return nsamples;
        }
        
        public override bool CanRead => _backing.CanRead;
        /// <summary>
        /// Recomputed on every access; in passthrough it reflects the unconverted source format.
        /// </summary>
        public override StreamFormat Format => _backing.Format.CloneForProcessing();
        public override long? DurationSamples => _backing.DurationSamples;
        public override string Description => _backing.Description + " -> DigitalGain(" + string.Join(", ", _linear_gain) + ")";
    }
}
