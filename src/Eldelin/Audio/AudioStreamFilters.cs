/*
 * Provides stream stages that either wrap another stream and change its samples in place, or
 * generate one-channel 64-bit float test signals. A wrapping stage reads a block from its backing
 * stream into the caller's buffer. It then passes that same array to a native routine that writes
 * its result over the input, and returns the backing stream's sample count unchanged. A generator
 * keeps its own position across Read calls, caps each read at the samples left, and returns 0 once
 * its set length is used up. MelSpectrogram and IIRStream each own a native handle from
 * construction until disposal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace Eldelin.Audio
{
    /*
     * Applies a linear factor to the stream's input to increase/decrease its gain.
     */
    public class GainStream : AudioStream
    {
        /// <summary>
        /// The stream actually read from. After construction it is the float-converted form of the
        /// source whenever the gain differs from 1.0.
        /// </summary>
        readonly AudioStream _backing;
        /// <summary>
        /// Linear multiplier, not decibels: 0.5 halves every sample's amplitude, and exactly 1.0
        /// selects the passthrough path.
        /// </summary>
        double _linear_gain;

        public GainStream(AudioEnv env, AudioStream backing, double linear_gain)
            : base(env)
        {
            _backing = backing;
            _linear_gain = linear_gain;

            // Only a gain other than 1.0 needs float samples, because the native gain routine
            // works on a double array. At exactly 1.0 the source is read untouched and keeps its
            // own format.
            if (_linear_gain != 1.0)
                _backing = backing.ToFloatStream();
            else
                _backing = backing;
            // The original source is registered here, not the float wrapper created just above.
            AddSourceAudioStream(backing, true);

            // Starts this stream's position where the source already is, so positions reported
            // downstream line up with the source's.
            this.SetPositionNs(backing.PositionNs);
        }

        protected override int ReadImp(AudioBuffer buf, int nsamples)
        {
            // This uses the same exact comparison as the constructor, so this path runs only when
            // no float conversion took place.
            if (_linear_gain == 1.0)
            {
                return _backing.Read(buf, nsamples);
            }

            nsamples = _backing.Read(buf, nsamples);
            // Zero samples means the source has ended, so nothing is scaled.
            if (nsamples == 0)
                return nsamples;
            unsafe
            {
                // Pinning stops the array from moving while native code writes through the
                // pointer. Input and output are the same pointer, so scaling happens in place over
                // all channels.
                fixed (double* ptr = buf.FloatBuffer)
                {
                    AudioStreamNative.zalsabex_dsp_gain64(ptr, ptr, nsamples, _backing.Format.Channels, _linear_gain);
                }
            }
            return nsamples;
        }

        public override bool CanRead { get { return _backing.CanRead; } }
        /// <summary>
        /// Reports the backing format as a processing copy; when the gain is not 1.0 that format is
        /// float.
        /// </summary>
        public override StreamFormat Format { get { return _backing.Format.CloneForProcessing(); } }
        public override long? DurationSamples
        {
            get
            {
                return _backing.DurationSamples;
            }
        }
        public override string Description
        {
            get
            {
                // A gain of 0.5 appends " -> DigitalGain(0.5)" to the source's description.
                return _backing.Description + " -> DigitalGain(" + _linear_gain.ToString() + ")";
            }
        }
    }

    /*
     * Generates a sine wave that sweeps from from_hz to to_hz.
     */
    public class SweepStream : AudioStream
    {
        StreamFormat _format;
        int _from_hz;
        int _to_hz;
        /// <summary>
        /// Total length in samples; reads return 0 once _position reaches it.
        /// </summary>
        long _nsamples;
        /// <summary>
        /// Count of samples produced so far. It persists across reads so each block continues the
        /// waveform where the last one stopped.
        /// </summary>
        long _position;

        public SweepStream(AudioEnv env, int sample_rate, int from_hz, int to_hz, long nsamples)
            : base(env)
        {
            // Generators produce one channel of 64-bit float samples at the requested rate.
            _format = new StreamFormat(1, 64, sample_rate, StreamChannelLayout.Unknown, is_float: true);
            _from_hz = from_hz;
            _to_hz = to_hz;
            _nsamples = nsamples;
        }

        protected override int ReadImp(AudioBuffer buf, int nsamples)
        {
            // Caps the read at what is left. With 48000 total, 47000 done and 4096 requested, rv
            // is 1000; at the end rv is 0 and the buffer is initialised empty.
            int rv = (int)Math.Min(_nsamples - _position, nsamples);
            buf.Init(_format, rv);
            // Output peaks at -3 dB rather than full scale.
            double s = AudioStreamUtil.DbGainToLinearGain(-3);
            // Each sample depends only on the absolute position. Sweeping 100 Hz to 1100 Hz,
            // halfway through gives p = 0.25 × 1000 + 100 = 350, the mean of 100 and the current
            // 600 Hz.
            for (int i = 0; i < rv; i++)
            {
                // Instantaneous frequency rises linearly with position from from_hz to to_hz;
                // p is the mean frequency so far.
                var p = ((((double)_position / (double)_nsamples) / 2) * (_to_hz - _from_hz)) + _from_hz;
                // With a linearly rising frequency the phase is the integral, which halves the
                // slope term in p above.
                buf.FloatBuffer[i] = Math.Sin(p * ((double)_position / (double)_format.SampleRate) * 2 * Math.PI) * s;
                _position++;
            }
            return rv;
        }

        public override bool CanRead { get { return true; } }
        public override StreamFormat Format { get { return _format; } }
        public override long? DurationSamples { get { return _nsamples; } }
        /// <summary>
        /// Length is shown in seconds: 96000 samples at 48000 Hz prints 2.00s.
        /// </summary>
        public override string Description { get { return string.Format("Sine({0}hz-{1}hz over {2:0.00}s @ {3})", _from_hz, _to_hz, (double)_nsamples / (double)_format.SampleRate, AudioStreamUtil.SampleRateToString(_format.SampleRate)); } }
    }

    /*
     * Just generates a DC.
     */
    public class DCStream : AudioStream
    {
        StreamFormat _format;
        /// <summary>
        /// Constant written to every sample, in float units.
        /// </summary>
        double _v;
        long _nsamples;
        long _position;

        public DCStream(AudioEnv env, int sample_rate, double v, long nsamples)
            : base(env)
        {
            _format = new StreamFormat(1, 64, sample_rate, StreamChannelLayout.Unknown, is_float: true);
            _v = v;
            _nsamples = nsamples;
        }

        protected override int ReadImp(AudioBuffer buf, int nsamples)
        {
            // Same cap as the other generators: rv reaches 0 once every sample has been produced.
            int rv = (int)Math.Min(_nsamples - _position, nsamples);
            buf.Init(_format, rv);
            for (int i = 0; i < rv; i++)
            {
                buf.FloatBuffer[i] = _v;
                _position++;
            }
            return rv;
        }

        public override bool CanRead { get { return true; } }
        public override StreamFormat Format { get { return _format; } }
        public override long? DurationSamples { get { return _nsamples; } }
        public override string Description { get { return string.Format("DC({0}v for {1:0.00}s @ {2})", _v, (double)_nsamples / (double)_format.SampleRate, AudioStreamUtil.SampleRateToString(_format.SampleRate)); } }
    }

    /*
     * Just generates a sine.
     */
    public class SineStream : AudioStream
    {
        StreamFormat _format;
        int _hz;
        long _nsamples;
        long _position;

        public SineStream(AudioEnv env, int sample_rate, int hz, long nsamples)
            : base(env)
        {
            _format = new StreamFormat(1, 64, sample_rate, StreamChannelLayout.Unknown, is_float: true);
            _hz = hz;
            _nsamples = nsamples;
        }

        protected override int ReadImp(AudioBuffer buf, int nsamples)
        {
            int rv = (int)Math.Min(_nsamples - _position, nsamples);
            buf.Init(_format, rv);
            // Peak level is -3 dB, as in the sweep.
            double s = AudioStreamUtil.DbGainToLinearGain(-3);
            for (int i = 0; i < rv; i++)
            {
                // Phase is taken from the absolute position, so block boundaries leave no jump. At
                // 1000 Hz, 48000 Hz and position 12 the argument is π/2, the peak.
                buf.FloatBuffer[i] = Math.Sin(_hz * ((double)_position / (double)_format.SampleRate) * 2 * Math.PI) * s;
                _position++;
            }
            return rv;
        }

        public override bool CanRead { get { return true; } }
        public override StreamFormat Format { get { return _format; } }
        public override long? DurationSamples { get { return _nsamples; } }
        public override string Description { get { return string.Format("Sine({0}hz for {1:0.00}s @ {2})", _hz, (double)_nsamples / (double)_format.SampleRate, AudioStreamUtil.SampleRateToString(_format.SampleRate)); } }
    }

    /*
     * Streams a literal AudioBuffer.
     */
    public class LiteralStream : AudioStream
    {
        /// <summary>
        /// Source buffer. Its format and sample count define this stream's format and length.
        /// </summary>
        AudioBuffer _buf;
        /// <summary>
        /// Index of the next sample to copy from _buf.
        /// </summary>
        long _position;

        public LiteralStream(AudioEnv env, AudioBuffer buf)
            : base(env)
        {
            _buf = buf;
        }

        protected override int ReadImp(AudioBuffer buf, int nsamples)
        {
            // The samples remaining cap the read; once _position equals SampleCount, rv is 0.
            int rv = Math.Min(nsamples, (int)(_buf.SampleCount - _position));

            // Returns before Init, so at the end the caller's buffer is left as it was.
            if (rv == 0)
                return 0;

            buf.Init(_buf.Format, rv);

            // Float and integer samples live in different arrays, so the copy reads from and
            // writes to the matching pair.
            if (_buf.Format.IsFloat)
            {
                // The source offset is the format's size for the _position samples already sent,
                // and the length is its size for rv samples. Each block therefore starts right
                // after the previous one.
                Array.Copy(_buf.FloatBuffer, _buf.Format.ComputeFloatBufferSize((int)_position), buf.FloatBuffer, 0, _buf.Format.ComputeFloatBufferSize(rv));
            }
            else
            {
                Buffer.BlockCopy(_buf.ByteBuffer, _buf.Format.ComputeByteBufferSize((int)_position), buf.ByteBuffer, 0, _buf.Format.ComputeByteBufferSize(rv));
            }
            _position += rv;
            return rv;
        }

        public override bool CanRead { get { return true; } }

        public override StreamFormat Format
        {
            get
            {
                // Format and length come straight from the wrapped buffer.
                return _buf.Format;
            }
        }

        public override long? DurationSamples
        {
            get
            {
                return _buf.SampleCount;
            }
        }

        public override string Description { get { return string.Format("Literal({0} samples)", _buf.SampleCount); } }
    }

    /*
     * Generates a single impulse.
     */
    public class ImpulseStream : AudioStream
    {
        StreamFormat _format;
        long _nsamples;
        long _position;

        public ImpulseStream(AudioEnv env, int sample_rate)
            : base(env)
        {
            _format = new StreamFormat(1, 64, sample_rate, StreamChannelLayout.Unknown, is_float: true);
            // Fixed length of ten seconds, e.g. 480000 samples at 48000 Hz.
            _nsamples = sample_rate * 10;
        }

        protected override int ReadImp(AudioBuffer buf, int nsamples)
        {
            // The single 1.0 sample sits 2.5 s in, which is sample 120000 at 48000 Hz. The cast
            // truncates when 2.5 × rate is not a whole number.
            int i_pos = (int)(_format.SampleRate * 2.5);
            int rv = (int)Math.Min(_nsamples - _position, nsamples);
            buf.Init(_format, rv);
            for (int i = 0; i < rv; i++)
            {
                // Compared against the absolute position, so the impulse lands on the same sample
                // whatever block sizes the caller reads.
                if (_position == i_pos)
                    buf.FloatBuffer[i] = 1.0;
                else
                    buf.FloatBuffer[i] = 0.0;

                _position++;
            }
            return rv;
        }

        public override bool CanRead { get { return true; } }
        public override StreamFormat Format { get { return _format; } }
        public override long? DurationSamples { get { return _nsamples; } }
        public override string Description { get { return $"Impulse"; } }
    }

    /*
     * Generates silence.
     */
    public class SilenceStream : AudioStream
    {
        StreamFormat _format;
        long _nsamples;
        long _position;

        public SilenceStream(AudioEnv env, int sample_rate, long nsamples)
            : base(env)
        {
            _format = new StreamFormat(1, 64, sample_rate, StreamChannelLayout.Unknown, is_float: true);
            _nsamples = nsamples;
        }

        protected override int ReadImp(AudioBuffer buf, int nsamples)
        {
            // Caps the read like the other generators; every sample produced is 0.
            int rv = (int)Math.Min(_nsamples - _position, nsamples);
            buf.Init(_format, rv);
            for (int i = 0; i < rv; i++)
            {
                buf.FloatBuffer[i] = 0;
                _position++;
            }
            return rv;
        }

        public override bool CanRead { get { return true; } }
        public override StreamFormat Format { get { return _format; } }
        public override long? DurationSamples { get { return _nsamples; } }
        public override string Description { get { return string.Format("Silence({0:0.00}s @ {1})", (double)_nsamples / (double)_format.SampleRate, AudioStreamUtil.SampleRateToString(_format.SampleRate)); } }
    }
    /*
     * Produces a mel spectrogram.
     */
    public class MelSpectrogram : IDisposable
    {
        /// <summary>
        /// Native handle created in the constructor and released only by Dispose.
        /// </summary>
        readonly IntPtr _imp;

        /// <summary>
        /// The flag and the lock together make the native destroy run at most once, even if Dispose
        /// is called concurrently.
        /// </summary>
        bool _isdisposed;
        readonly object _lock = new object();

        public MelSpectrogram(int sample_rate, int nfft, int nmels, int maxfreq)
        {
            _imp = AudioStreamNative.zalsabex_mel_create(sample_rate, nfft, nmels, maxfreq);
        }

        public void Push(AudioBuffer buf) {
            // Only float buffers are accepted, because the native push takes the double array.
            if (!buf.IsFloat) {
                throw new InvalidOperationException("requires float buffer");
            }
            AudioStreamNative.zalsabex_mel_push(_imp, buf.FloatBuffer, buf.SampleCount);
        }

        public double[] GetSpectrogram(out int width, out int height) {
            // The native size call fills height before width. The result holds width × height
            // values, filled by the generate call.
            AudioStreamNative.zalsabex_mel_size(_imp, out height, out width);
            var r = new double[width * height];
            AudioStreamNative.zalsabex_mel_generate_double(_imp, r);
            return r;
        }

        public void Dispose() {
            lock (_lock) {
                if (_isdisposed)
                    return;
                _isdisposed = true;
                // Destroy runs inside the lock after the flag is set, so a later Dispose returns
                // without touching the freed handle.
                AudioStreamNative.zalsabex_mel_destroy(_imp);
            }
        }
    }

    /*
     * Provides a digital IIR filter.
     *
     * NOTE: cannot be cloned yet because _imp is allocated in the constructor and not freed
     * until the object is disposed.
     */
    public class IIRStream : AudioStream
    {
        readonly AudioStream _backing;
        /// <summary>
        /// Native filter state sized by the channel count of the float-converted source; freed in
        /// DisposeImp.
        /// </summary>
        readonly IntPtr _imp;

        public IIRStream(AudioEnv env, AudioStream backing, IList<IIRFilterSpec> specs = null)
            : base(env)
        {
            // Filtering works on doubles, so the source is converted to float first.
            _backing = backing.ToFloatStream();

            _imp = AudioStreamNative.zalsabex_iir_create(_backing.Format.Channels);

            // Specs are optional, since filters can also be added later through AddFilter.
            if (specs != null)
            {
                foreach (var s in specs) {
                    AddFilter(s);
                }
            }

            AddSourceAudioStream(backing, true);

            this.SetPositionNs(backing.PositionNs);
        }

        public void AddFilter(IIRFilterSpec spec)
        {
            // Each second-order section becomes one native filter entry, added in list order. A
            // null Channel is passed as -1.
            foreach (var s in spec.SecondOrderSections)
            {
                AudioStreamNative.zalsabex_iir_add_filter(_imp,
                    spec.Channel ?? -1,
                    s.A1, s.A2, s.B0, s.B1, s.B2);
            }
        }

        protected override int ReadImp(AudioBuffer buf, int nsamples)
        {
            // Reads into the caller's buffer and filters that same array in place. Zero samples
            // means the source has ended.
            nsamples = _backing.Read(buf, nsamples);
            if (nsamples == 0)
                return nsamples;
            unsafe
            {
                fixed (double* ptr = buf.FloatBuffer)
                {
                    AudioStreamNative.zalsabex_iir_process(_imp, ptr, ptr, nsamples);
                }
            }
            return nsamples;
        }

        public override bool CanRead { get { return _backing.CanRead; } }
        public override StreamFormat Format { get { return _backing.Format.CloneForProcessing(); } }
        public override long? DurationSamples
        {
            get
            {
                return _backing.DurationSamples;
            }
        }
        public override string Description
        {
            get
            {
                return _backing.Description + " -> IIR ";
            }
        }

        public override void DisposeImp()
        {
            // Frees the native filter object created in the constructor.
            AudioStreamNative.zalsabex_iir_destroy(_imp);
        }
    }

    /*
     * Inverts the phase of an audio stream. `invert_channels` can specify per-channel whether
     * to invert the phase - the default is to invert all channels.
     */
    public class InvertPhaseStream : AudioStream
    {
        readonly AudioStream _backing;
        /// <summary>
        /// One byte per channel, 1 to invert and 0 to keep, in the form the native routines take.
        /// </summary>
        readonly byte[] _invert_channels;

        public InvertPhaseStream(AudioEnv env, AudioStream backing, bool[] invert_channels = null)
            : base(env)
        {
            if (invert_channels == null)
            {
                // By default every channel is flagged, so a stereo source gives {1, 1}.
                _invert_channels = new byte[backing.Format.Channels];
                for (int i = 0; i < _invert_channels.Length; i++)
                {
                    _invert_channels[i] = 1;
                }
            }
            else
            {
                // The flag array must have exactly one entry per source channel; any other length
                // throws.
                if (invert_channels.Length != backing.Format.Channels)
                {
                    throw new ArgumentException("invalid invert_channels array");
                }

                // Converts the caller's bool flags to bytes, with true as 1 and false as 0.
                _invert_channels = invert_channels.Select(x => x ? (byte)1 : (byte)0).ToArray();
            }
            _backing = backing;
            AddSourceAudioStream(backing, true);
            SetPositionNs(backing.PositionNs);
        }

        protected override int ReadImp(AudioBuffer buf, int nsamples)
        {
            nsamples = _backing.Read(buf, nsamples);
            if (nsamples == 0)
                return nsamples;
            unsafe
            {
                // Float samples go to the double routine. Integer samples go to the byte routine,
                // which is also given the bit depth.
                if (_backing.Format.IsFloat)
                {
                    fixed (double* ptr = buf.FloatBuffer)
                    {
                        AudioStreamNative.zalsabex_invert_phase_double(ptr, ptr, _backing.Format.Channels, nsamples, _invert_channels);
                    }
                }
                else
                {
                    fixed (byte* ptr = buf.ByteBuffer)
                    {
                        AudioStreamNative.zalsabex_invert_phase(ptr, ptr, _backing.Format.Channels, _backing.Format.BitsPerSample, nsamples, _invert_channels);
                    }
                }
            }
            return nsamples;
        }

        public override bool CanRead { get { return _backing.CanRead; } }
        public override StreamFormat Format { get { return _backing.Format.CloneForProcessing(); } }
        public override long? DurationSamples { get { return _backing.DurationSamples; } }
        public override string Description {
            get {
                var inv = new List<string>();
                for (int i = 0; i < _invert_channels.Length; i++)
                {
                    // Lists only inverted channels by index, so flags {0, 1} give
                    // "InvertPhase(ch1)".
                    if (1 == _invert_channels[i])
                    {
                        inv.Add("ch" + i.ToString());
                    }
                }
                return _backing.Description + " -> InvertPhase(" + string.Join(", ", inv) + ")";
            }
        }
    }
}
