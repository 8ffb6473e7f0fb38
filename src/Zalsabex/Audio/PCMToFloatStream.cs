/*
 * Converts an integer PCM stream into the floating-point format from GetFloatFormat: each block is
 * read into a private buffer, then unpacked into the caller's buffer as doubles.
 */
using System;

namespace Zalsabex.Audio
{
    public class PCMToFloatStream : AudioStream
    {
        readonly AudioStream _backing;
        readonly AudioBuffer _buffer;
        readonly StreamFormat _format;

        /// <summary>
        /// Rejects input that is already floating point and 1-bit input. The output format is
        /// computed once here and reused for every read.
        /// </summary>
        public PCMToFloatStream(AudioEnv env, AudioStream backing) : base(env)
        {
            if (backing.Format.IsFloat) {
                throw new ArgumentException("Can't do PCMToFloatStream on a stream that is already floating point");
            }
            if (backing.Format.BitsPerSample == 1) {
                throw new ArgumentException("Can't do PCMToFloatStream on DSD content, use DSDToFloatStream instead");
            }

            _buffer = new AudioBuffer(env);

            _backing = backing;
            _format = _backing.Format.GetFloatFormat();
            AddSourceAudioStream(backing);
            SetPositionNs(backing.PositionNs);
        }

        protected override int ReadImp(AudioBuffer buf, int nsamples)
        {
            // The backing stream fills the private buffer because the caller's buffer is
            // re-initialized to the float format and receives the converted data.
            nsamples = _backing.Read(_buffer, nsamples);
            if (nsamples == 0) {
                return nsamples;
            }

            buf.Init(_format, nsamples, _buffer);
            AudioStreamUtil.UnpackToDouble(_backing.Format, _buffer.ByteBuffer, 0, buf.FloatBuffer, 0, nsamples);

            return nsamples;
        }

        public override bool CanRead {
            get { return _backing.CanRead; }
        }

        public override StreamFormat Format {
            get { return _format; }
        }

        public override long? DurationSamples {
            get { return _backing.DurationSamples; }
        }

        public override string Description {
            // For 16-bit input this reads "(int16 -> float64)".
            get { return _backing.Description + " -> PcmToFloatStream(int" + _backing.Format.BitsPerSample + " -> float64)"; }
        }
    }
}
