/*
 * Multiplies a stream by a fixed linear gain. When the gain is exactly 1.0 the source is read
 * unchanged and keeps its native sample format. Any other gain first converts the source to float,
 * then scales each read in place with a native routine.
 */
using System.Runtime.CompilerServices;

namespace Zalsabex.Audio
{
    public class GainStream : AudioStream
    {
        readonly AudioStream _backing;
        double               _linear_gain;

        public GainStream(AudioEnv env, AudioStream backing, double linear_gain) : base(env)
        {
            _backing = backing;
            _linear_gain = linear_gain;
            // Only a real gain change pays for float conversion; 1.0 keeps the source as it is.
            if (_linear_gain == 1.0)
                _backing = backing;
            else
                _backing = AudioStreamUtil.ToFloatStream(backing);

            AddSourceAudioStream(backing, true);
            SetPositionNs(backing.PositionNs);
        }

        protected override unsafe int ReadImp(AudioBuffer buf, int nsamples)
        {
            // as an optimization, only apply gain if it is not 1.0
            if (_linear_gain == 1.0)
                return _backing.Read(buf, nsamples);


            // The float source fills buf; the returned count bounds how much gets scaled.
            nsamples = _backing.Read(buf, nsamples);
            if (nsamples == 0)
                return nsamples;

            // Pins the array so the native routine gets a stable pointer. Passing the same pointer
            // as input and output makes the scaling happen in place.
            fixed (double* f = buf.FloatBuffer)
            {
                AudioStreamNative.zalsabex_dsp_gain64(f, f, nsamples, _backing.Format.Channels, _linear_gain);
            }
            return nsamples;
        }


        public override bool CanRead               { get { return _backing.CanRead; } }
        /// <summary>
        /// Returns a new processing clone on each access, which drops the DTS flag and any MQA data
        /// other than MQA_Core.
        /// </summary>
        public override StreamFormat Format        { get { return _backing.Format.CloneForProcessing(); } }
        public override long? DurationSamples      { get { return _backing.DurationSamples; } }
        public override string Description         { get { return _backing.Description + " -> DigitalGain(" + _linear_gain + ")"; } }

    }
}
