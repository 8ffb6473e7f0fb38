/*
 * Decodes a 1-bit DSD stream into 64-bit float PCM at a sample rate divided by the converter's
 * decimation factor. The constructor gets the target PCM rate from
 * DsdToPcmConverter.GetPcmSampleRate, builds the converter and derives the output format from it.
 * Each ReadImp asks the source for decimation-times-as-many DSD samples, then converts them into
 * the caller's float buffer. DisposeImp releases the converter.
 */
using System;
using System.Runtime.CompilerServices;

namespace Zalsabex.Audio
{
    public class DsdToPcmStream : AudioStream
    {
        readonly AudioStream       _backing;
        readonly AudioBuffer       _dsdbuf;
        readonly StreamFormat      _format;
        readonly DsdToPcmConverter _conv;

        public DsdToPcmStream(AudioEnv env, AudioStream backing, string? filter_setting = null, double? gain_setting = null)
            : base(env)
        {
            if (backing.Format.IsFloat)
                throw new ArgumentException("Can't do DSDToFloatStream on a stream that is already floating point");

            if (backing.Format.BitsPerSample != 1)
                throw new ArgumentException("Can't do DSDToFloatStream on PCM content, use PCMToFloatStream instead");

            _dsdbuf = new AudioBuffer(env);
            // The converter is given the channel count, the DSD rate and the PCM rate chosen for
            // that DSD rate, plus optional filter and gain settings.
            _conv = new DsdToPcmConverter((int)backing.Format.Channels, backing.Format.SampleRate, DsdToPcmConverter.GetPcmSampleRate((int)backing.Format.SampleRate), filter_setting, gain_setting);

            _backing = backing;
            _format = _backing.Format.GetFloatFormat();
            // Output rate is the DSD rate divided by Decimation; for example, a factor of 8
            // applied to 2822400 Hz gives 352800 Hz.
            _format.SampleRate = _format.SampleRate / _conv.Decimation;

            AddSourceAudioStream(backing, true);
            SetPositionNs(backing.PositionNs);
        }

        protected override unsafe int ReadImp(AudioBuffer buf, int nsamples)
        {
            // Scales the PCM request up to DSD samples; asking for 1000 PCM frames with a
            // decimation of 8 reads up to 8000 DSD samples.
            int nread = nsamples * _conv.Decimation;
            nread = _backing.Read(_dsdbuf, nread);
            // A zero read means end of source and is passed straight through.
            if (nread == 0)
                return nread;

            // Integer division, so DSD samples that do not add up to a whole PCM frame yield no
            // output frame.
            nsamples = nread / _conv.Decimation;

            buf.Init(_format, nsamples, _dsdbuf);

            // The DSD length is passed as nread / 8, and the output length in PCM frames.
            _conv.ConvertFloat64(_dsdbuf.ByteBuffer, nread / 8, buf.FloatBuffer, nsamples);

            return nsamples;
        }

        public override bool CanRead               { get { return _backing.CanRead; } }
        public override StreamFormat Format        { get { return _format; } }
        /// <summary>
        /// Scaled by the decimation factor; a null source duration stays null.
        /// </summary>
        public override long? DurationSamples      { get { return _backing.DurationSamples / _conv.Decimation; } }
        public override string Description         { get { return _backing.Description + " -> DsdToPcmConverter(" + AudioStreamUtil.SampleRateToString(_backing.Format.SampleRate) + " => " + AudioStreamUtil.SampleRateToString(_format.SampleRate) + ")"; } }

        public override void DisposeImp()
        {
            _conv.Dispose();
        }

    }
}
