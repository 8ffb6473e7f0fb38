/*
 * Lowers stereo 88.2 or 96 kHz audio to 24- or 32-bit integer samples. The backing stream is first
 * converted to floating point. Each read passes the float frames, together with the divert words
 * carried in the source's MQBData, to a native handle from DSPCaps.Init. When those words are
 * missing, it falls back to native truncation with dither. Clipped-sample counts are reported to
 * the environment, and the handle is freed by DSPCaps.Clear on disposal.
 */
using System;
using Zalsabex.Audio;

namespace Zalsabex.Broker.Transport
{
    internal class TruncateBitDepthStream : AudioStream
    {
        private readonly AudioStream _backing;
        private readonly StreamFormat _format;
        private readonly IntPtr _caps;
        private readonly AudioBuffer _buffer;

        public TruncateBitDepthStream(AudioEnv env, AudioStream backing, int bitspersample) : base(env)
        {
            // The checks below test the float-converted stream's format, while the rate error
            // message shows the original backing stream's rate.
            _backing = AudioStreamUtil.ToFloatStream(backing);
            if (_backing.Format.SampleRate != 88200 && _backing.Format.SampleRate != 96000)
            {
                throw new ArgumentException(String.Format(
                    "only supports 88.2kHz and 96kHz, but got {0}", backing.Format.SampleRate));
            }
            if (_backing.Format.Channels != 2)
            {
                throw new ArgumentException("only supports 2ch content");
            }
            switch (bitspersample)
            {
                case 24:
                case 32:
                    break;
                default:
                    throw new ArgumentException("only supports 24 and 32bit output");
            }
            _buffer = new AudioBuffer(env);
            // The output keeps the source rate and channels but becomes integer samples at the
            // requested depth.
            _format = _backing.Format.Clone(); 
            _format.BitsPerSample = bitspersample;
            _format.IsFloat = false;
            _caps = DSPCaps.Init(16, 0);

            AddSourceAudioStream(backing, true);
            SetPositionNs(backing.PositionNs);
        }

        protected override unsafe int ReadImp(AudioBuffer buf, int nsamples)
        {
            // nsamples is replaced by the count actually read, so buf is sized to it and an empty
            // read returns 0.
            nsamples = _backing.Read(_buffer, nsamples);
            buf.Init(_format, nsamples);
            int clipped;
            // The native path needs the divert words attached to the source buffer; without them
            // the stream logs a warning and dithers instead.
            if (_buffer.MQBData != null)
            {
                fixed (double* floatin = _buffer.FloatBuffer)
                {
                    fixed (byte* output = buf.ByteBuffer)
                    {
                        fixed (uint* divert = _buffer.MQBData)
                        {
                            DSPCaps.Check(32, 0, _caps, _format.BitsPerSample, nsamples, floatin, output, divert, out clipped);
                        }
                    }
                }
            }
            else
            {
                Eldelin.Debug.WriteWarning("missing expected data. dithering instead " + Description);
                fixed (double* floatin = _buffer.FloatBuffer)
                {
                    fixed (byte* output = buf.ByteBuffer)
                    {
                        AudioStreamNative.zalsabex_dsp_truncate_dither_double(floatin, output, nsamples, _format.Channels, _format.BitsPerSample, 0, out clipped);
                    }
                }
            }
            // Clipped samples from either path are reported at the stream's current position.
            if (clipped > 0) Env.NotifySamplesClipped(PositionNs, clipped);
            return nsamples;
        }

        public override bool CanRead
        {
            get { return _backing.CanRead; }
        }

        public override StreamFormat Format
        {
            get { return _format; }
        }

        public override long? DurationSamples
        {
            get { return _backing.DurationSamples; }
        }

        public override string Description
        {
            get { return _backing.Description + " -> MQBEmbedStream"; }
        }

        public override void DisposeImp()
        {
            DSPCaps.Clear(64, 0, _caps);
        }
    }
}
