/*
 * Synthetic sources for testing: a constant level, a fixed-frequency sine, a replay of a supplied
 * buffer, a single impulse and silence. The generated streams are mono 64-bit float at a given
 * rate. Each tracks an absolute _position against a fixed length, clamps every read to what
 * remains, and returns 0 once that is exhausted. LiteralStream copies successive slices of its
 * buffer in that buffer's own format, choosing a float or a byte copy.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Zalsabex.Audio
{
    public class DCStream : AudioStream
    {
        private StreamFormat _format;
        private double _v;
        private long _nsamples;
        private long _position;

        public DCStream(AudioEnv env, int sample_rate, double v, long nsamples) : base(env)
        {
            _format = new StreamFormat(1, 64, sample_rate, StreamChannelLayout.Unknown, is_float: true);
            _v = v;
            _nsamples = nsamples;
        }

        protected override int ReadImp(AudioBuffer buf, int nsamples)
        {
            // Clamped to the remaining length, so n is 0 after the last sample.
            int n = (int)Math.Min(_nsamples - _position, (long)nsamples);
            buf.Init(_format, n);
            for (int i = 0; i < n; ++i)
            {
                // With one channel, element i is frame i.
                buf.FloatBuffer[i] = _v;
                _position++;
            }
            return n;
        }


        public override bool CanRead            { get { return true; } }
        public override StreamFormat Format     { get { return _format; } }
        public override long? DurationSamples   { get { return _nsamples; } }
        public override string Description      { get { return $"DC({_v}v for {_nsamples / (double)_format.SampleRate:0.00}s @ {AudioStreamUtil.SampleRateToString(_format.SampleRate)})"; } }
    }

    public class SineStream : AudioStream
    {
        private StreamFormat _format;
        private int _hz;
        private long _nsamples;
        private long _position;

        public SineStream(AudioEnv env, int sample_rate, int hz, long nsamples) : base(env)
        {
            _format = new StreamFormat(1, 64, sample_rate, StreamChannelLayout.Unknown, is_float: true);
            _hz = hz;
            _nsamples = nsamples;
        }

        protected override int ReadImp(AudioBuffer buf, int nsamples)
        {
            // Clamped to the remaining length; reads past the end yield 0.
            int n = (int)Math.Min(_nsamples - _position, (long)nsamples);
            buf.Init(_format, n);

            double gain = AudioStreamUtil.DbGainToLinearGain(-3);
            for (int i = 0; i < n; ++i)
            {
                // The phase comes from the absolute position, so the waveform continues smoothly
                // across separate reads; the amplitude is scaled to -3 dB.
                buf.FloatBuffer[i] = Math.Sin(_hz * (_position / (double)_format.SampleRate) * 2 * Math.PI) * gain;
                _position++;
            }
            return n;
        }


        public override bool CanRead            { get { return true; } }
        public override StreamFormat Format     { get { return _format; } }
        public override long? DurationSamples   { get { return _nsamples; } }
        public override string Description      { get { return $"Sine({_hz}hz for {_nsamples / (double)_format.SampleRate:0.00}s @ {AudioStreamUtil.SampleRateToString(_format.SampleRate)})"; } }
    }

    public class LiteralStream : AudioStream
    {
        AudioBuffer _buf;
        long _position;

        public LiteralStream(AudioEnv env, AudioBuffer buf) : base(env)
        {
            _buf = buf;
        }

        protected override int ReadImp(AudioBuffer buf, int nsamples)
        {
            // Frames left in the source buffer, capped at the request.
            int n = Math.Min(nsamples, (int)(_buf.SampleCount - _position));

            // Returns before Init, so an exhausted stream leaves buf untouched.
            if (n == 0)
                return 0;

            buf.Init(_buf.Format, n);

            if (_buf.Format.IsFloat)
            {
                // The source offset and the copy length are both converted from frames to array
                // elements of the buffer's format.
                Array.Copy(_buf.FloatBuffer, AudioStreamUtil.ComputeFloatBufferSize(_buf.Format, (int)_position), buf.FloatBuffer, 0, AudioStreamUtil.ComputeFloatBufferSize(_buf.Format, n));
            }
            else
            {
                // The same slice copy for non-float data, with offsets and lengths measured in
                // bytes.
                Buffer.BlockCopy(_buf.ByteBuffer, AudioStreamUtil.ComputeByteBufferSize(_buf.Format, (int)_position), buf.ByteBuffer, 0, AudioStreamUtil.ComputeByteBufferSize(_buf.Format, n));
            }

            _position += n;
            return n;
        }


        public override bool CanRead          { get { return true; } }
        /// <summary>
        /// Returns the supplied buffer's own format object rather than a copy.
        /// </summary>
        public override StreamFormat Format { get { return _buf.Format; } }
        public override long? DurationSamples { get { return _buf.SampleCount; } }
        public override string Description    { get { return $"Literal({_buf.SampleCount} samples)"; } }
    }

    public class ImpulseStream : AudioStream
    {
        private StreamFormat _format;
        private long _nsamples;
        private long _position;
        public ImpulseStream(AudioEnv env, int sample_rate) : base(env)
        {
            _format = new StreamFormat(1, 64, sample_rate, StreamChannelLayout.Unknown, is_float: true);
            // Length fixed at ten seconds of samples.
            _nsamples = sample_rate * 10;
        }

        protected override int ReadImp(AudioBuffer buf, int nsamples)
        {
            // The impulse position is 2.5 s into the stream, for example sample 120000 at 48000
            // Hz.
            int sec2p5 = (int)(_format.SampleRate * 2.5);
            int n = (int)Math.Min(_nsamples - _position, (long)nsamples);
            buf.Init(_format, n);
            for (int i = 0; i < n; ++i)
            {
                // Because _position is absolute, exactly one sample across all reads is 1.0 and
                // every other sample is 0.
                if (_position == sec2p5)
                    buf.FloatBuffer[i] = 1.0;
                else
                    buf.FloatBuffer[i] = 0.0;
                _position++;
            }
            return n;
        }


        public override bool CanRead            { get { return true; } }
        public override StreamFormat Format     { get { return _format; } }
        public override long? DurationSamples   { get { return _nsamples; } }
        public override string Description      { get { return $"Impulse"; } }
    }

    public class SilenceStream : AudioStream
    {
        private StreamFormat _format;
        private long _nsamples;
        private long _position;
        public SilenceStream(AudioEnv env, int sample_rate, long nsamples) : base(env)
        {
            _format = new StreamFormat(1, 64, sample_rate, StreamChannelLayout.Unknown, is_float: true);
            _nsamples = nsamples;
        }

        protected override int ReadImp(AudioBuffer buf, int nsamples)
        {
            // Clamped to the remaining length; 0 once the silence has fully played.
            int n = (int)Math.Min(_nsamples - _position, (long)nsamples);
            buf.Init(_format, n);
            for (int i = 0; i < n; ++i)
            {
                buf.FloatBuffer[i] = 0.0;
                _position++;
            }
            return n;
        }


        public override bool CanRead            { get { return true; } }
        public override StreamFormat Format     { get { return _format; } }
        public override long? DurationSamples   { get { return _nsamples; } }
        /// <summary>
        /// Reports the duration in seconds and the sample rate.
        /// </summary>
        public override string Description      { get { return $"Silence({_nsamples / (double)_format.SampleRate:0.00}s @ {AudioStreamUtil.SampleRateToString(_format.SampleRate)})"; } }
    }
}
