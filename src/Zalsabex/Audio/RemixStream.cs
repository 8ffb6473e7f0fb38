/*
 * Builds an output with a chosen channel count from a list of RemixSpec entries. Each entry adds a
 * source channel, scaled by a linear gain, into a destination channel, and the native code does
 * the mixing. The constructor checks every mapping, converts the input to float and derives the
 * output format. Each read pulls the same number of frames into a private buffer and remixes them
 * into the caller's buffer.
 */
using System;
using System.Linq;

namespace Zalsabex.Audio
{
	public struct RemixSpec
	{
		public int SourceChannel;
		public int DestinationChannel;
		public double LinearGain;
		public int InvertPhase;

		public RemixSpec(int source, int dest, double gain, bool invert_phase = false)
		{
			SourceChannel = source;
			DestinationChannel = dest;
			LinearGain = gain;
			// Stored as 1 or 0 in an int rather than a bool.
			InvertPhase = invert_phase ? 1 : 0;
		}
	}
	
	public class RemixStream : AudioStream
	{
		private readonly AudioStream _backing;
		private readonly RemixSpec[] _spec;
		private readonly AudioBuffer _buffer;
		private StreamFormat _format;
	
		public RemixStream(AudioEnv env, AudioStream backing, int num_output_channels, RemixSpec[] spec) : base(env)
		{
			foreach (var i in spec)
			{
				// Checked against the original stream's channel count and the requested output
				// count. Any out-of-range index throws ArgumentException, while an empty spec
				// array passes.
				if (i.SourceChannel < 0 || i.SourceChannel >= backing.Format.Channels)
					throw new System.ArgumentException(string.Format("Invalid channel mapping (src channel spec {0} exceeds source channel count {1})", i.SourceChannel, backing.Format.Channels));
				if (i.DestinationChannel < 0 || i.DestinationChannel >= num_output_channels)
					throw new System.ArgumentException(string.Format("Invalid channel mapping (dest channel spec {0} exceeds dest channel count {1})", i.DestinationChannel, num_output_channels));
			}
		
			_buffer = new AudioBuffer(backing.Env);
			_backing = AudioStreamUtil.ToFloatStream(backing);
			_spec = spec;
		
			_format = _backing.Format.CloneForProcessing();
			_format.Channels = num_output_channels;
			// The layout is guessed from the channel count alone.
			_format.ChannelLayout = StreamChannelLayoutUtils.GuessChannelLayout(num_output_channels);
		
			AddSourceAudioStream(backing, true);
			SetPositionNs(backing.PositionNs);
		}

		protected override int ReadImp(AudioBuffer buf, int nsamples)
		{
			// The output length is whatever the backing stream delivered. On 0 it returns before
			// Init and before pinning the buffers.
			nsamples = _backing.Read(_buffer, nsamples);
			if (nsamples == 0)
				return 0;
		
			buf.Init(_format, nsamples, _buffer);

			unsafe
			{
				// Both buffers are pinned for the duration of the native call, which gets the
				// frame count, both channel counts and the whole spec array.
				fixed (double* srcp = &_buffer.FloatBuffer[0])
				fixed (double* dstp = &buf.FloatBuffer[0])
					AudioStreamNative.zalsabex_dsp_remix_double(srcp, dstp, nsamples, _backing.Format.Channels, _format.Channels,_spec.Length, _spec);
			}
			return nsamples;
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
			get 
			{
				// Lists each mapping, e.g. "2ch: 0 += 0 * 1, 1 += 1 * 1". Phase inversion is not
				// shown.
				return _backing.Description + " -> Remix(" + _format.Channels + "ch: " + string.Join(", ", _spec.Select(x => x.DestinationChannel + " += " + x.SourceChannel + " * " + x.LinearGain)) + ")";
			}
		}
	}
}
