/*
 * Generates a mono 64-bit float sine sweep at -3 dB over a fixed number of samples. The phase is
 * computed from the absolute position each time, so sample values do not depend on how reads are
 * split. With phase π·(2·from·t + (to−from)·t²/T), the instantaneous frequency rises linearly from
 * from_hz at the start to to_hz at the end. For example, a 20 Hz to 20000 Hz sweep starts at 20 Hz
 * and ends at 20000 Hz.
 */
using System;

namespace Zalsabex.Audio
{
    public class SweepStream : AudioStream
    {
        private StreamFormat _format;
        private int _from_hz;
        private int _to_hz;
        private long _nsamples;
        private long _position;

        public SweepStream(AudioEnv env, int sample_rate, int from_hz, int to_hz, long nsamples) : base(env)
        {
            _format = new StreamFormat(1, 64, sample_rate, StreamChannelLayout.Unknown, is_float: true);
            _from_hz = from_hz;
            _to_hz = to_hz;
            _nsamples = nsamples;
        }

        protected override int ReadImp(AudioBuffer buf, int nsamples)
        {
            // Clamps the read to the samples still left; it returns 0 once the sweep is finished.
            int n = (int)Math.Min(_nsamples - _position, (long)nsamples);
            buf.Init(_format, n);

            // The level for -3 dB, applied to every sample.
            double gain = AudioStreamUtil.DbGainToLinearGain(-3);
            for (int i = 0; i < n; ++i)
            {
                double hz = ((_to_hz - _from_hz) * (_position / (double)_nsamples)) + 2.0 * _from_hz;
                // Uses pi rather than 2*pi, so hz holds twice the start frequency plus the ramp;
                // unlike SineStream, the phase is not accumulated.
                buf.FloatBuffer[i] = Math.Sin(hz * (_position / (double)_format.SampleRate) * Math.PI) * gain;
                _position++;
            }
            return n;
        }


        public override bool CanRead            { get { return true; } }
        public override StreamFormat Format     { get { return _format; } }
        public override long? DurationSamples   { get { return _nsamples; } }
        /// <summary>
        /// Reports the frequency range, the duration in seconds and the rate.
        /// </summary>
        public override string Description      { get { return $"Sine({_from_hz}hz-{_to_hz}hz over {_nsamples / (double)_format.SampleRate:0.00}s @ {AudioStreamUtil.SampleRateToString(_format.SampleRate)})"; } }
    }
}
