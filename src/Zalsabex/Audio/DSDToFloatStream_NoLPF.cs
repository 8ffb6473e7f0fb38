/*
 * Turns 1-bit DSD from the backing stream straight into float samples, with no low-pass filtering.
 * The constructor accepts only non-float content of one bit per sample and reports the matching
 * float format. Each read pulls packed bytes into a private buffer, then unpacks them to doubles
 * with the backing format's layout.
 */
using System;
using Base;
using System.Collections.Concurrent;

namespace Zalsabex.Audio
{
	public class DSDToFloatStream_NoLPF : AudioStream
	{
		private readonly AudioStream _backing;
		private readonly AudioBuffer _buffer;
		private readonly StreamFormat _format;

		public DSDToFloatStream_NoLPF(AudioEnv env, AudioStream backing) : base(env)
		{
			// Float input is rejected first; the 1-bit check then rejects multi-bit PCM.
			if (backing.Format.IsFloat) {
				throw new ArgumentException("Can't do DSDToFloatStream_NoLPF on a stream that is already floating point");
			}

			if (backing.Format.BitsPerSample != 1) {
				throw new ArgumentException("Can't do DSDToFloatStream_NoLPF on PCM content, use PCMToFloatStream instead");
			}

			_buffer = new AudioBuffer(env);
			_backing = backing;
			_format = _backing.Format.GetFloatFormat();
			AddSourceAudioStream(backing, true);

			SetPositionNs(backing.PositionNs);
		}

		protected override int ReadImp(AudioBuffer buf, int nsamples)
		{
			// The request is passed straight to the backing stream, so output counts follow its
			// reads one to one.
			var backing_nsamples = _backing.Read(_buffer, nsamples);

			// End of input is passed on as 0, and the output buffer is left untouched.
			if (backing_nsamples == 0) {
				return backing_nsamples;
			}

			buf.Init(_format, backing_nsamples, _buffer);
			AudioStreamUtil.UnpackToDouble(_backing.Format, _buffer.ByteBuffer, 0, buf.FloatBuffer, 0, backing_nsamples);

			return backing_nsamples;
		}

		public override bool CanRead {
			get {
				return _backing.CanRead;
			}
		}

		public override StreamFormat Format {
			get {
				return _format;
			}
		}

		public override long? DurationSamples {
			get {
				return _backing.DurationSamples;
			}
		}

		public override string Description {
			get {
				return _backing.Description + " -> DSDToFloatStream_NoLPF(int" + _backing.Format.BitsPerSample + " -> float64)";
			}
		}
	}
}
