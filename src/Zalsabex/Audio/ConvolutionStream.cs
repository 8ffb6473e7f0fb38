using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Base;
using System.Collections.Concurrent;

namespace Zalsabex.Audio
{
	public class ConvolutionStream : ProxyStream
	{
		public ConvolutionStream(AudioEnv env, AudioStream stream, ConvolutionFilterSpec spec)
			: this(env, stream, new[] { spec }, 1.0, false, null) {
		}

		public ConvolutionStream(AudioEnv env, AudioStream stream, IList<ConvolutionFilterSpec> specs, double mix = 1.0, bool mixdelay_half = false, string src_filter = null)
			: base(env)
		{
			ConvolutionFilterSpec spec = null;

			var stream_channel_layout = stream.Format.ChannelLayout;

			// Lets 5.0 and 5.1 (and 7.0 and 7.1) stand in for each other, but only when no spec
			// targets the stream's own layout and one targets the other.
			Func<StreamChannelLayout, StreamChannelLayout, StreamChannelLayout> swap_chlayout =
				(a, b) =>
					stream_channel_layout == a && !specs.Any(x => x.OutputChannelLayout == a) && specs.Any(x => x.OutputChannelLayout == b) ? b : stream_channel_layout;

			stream_channel_layout = swap_chlayout(StreamChannelLayout.CH_5_0, StreamChannelLayout.CH_5_1);
			stream_channel_layout = swap_chlayout(StreamChannelLayout.CH_5_1, StreamChannelLayout.CH_5_0);
			stream_channel_layout = swap_chlayout(StreamChannelLayout.CH_7_0, StreamChannelLayout.CH_7_1);
			stream_channel_layout = swap_chlayout(StreamChannelLayout.CH_7_1, StreamChannelLayout.CH_7_0);

			// Fallback order: layout and rate, then layout only, then rate only, then a DSD
			// step-down, then the highest-rate filter, then the first spec.
			if (spec == null) {
				spec = specs.FirstOrDefault(x => x.OutputChannelLayout == stream_channel_layout && x.FilterSampleRate == stream.Format.SampleRate);
			}

			if (spec == null) {
				spec = specs.FirstOrDefault(x => x.OutputChannelLayout == stream_channel_layout);
			}

			if (spec == null) {
				spec = specs.FirstOrDefault(x => x.FilterSampleRate == stream.Format.SampleRate);
			}

			// 2822400 Hz and up is treated as DSD rate; prefer a 705600 or 352800 filter, highest
			// first, and resample it up.
			if (spec == null && stream.Format.SampleRate >= 2822400) {
				// if we don't have "our" sample rate, step down to a lower one if
				// it is available. this is not very good but it is better than 
				// data not convolving at all
				var downtwo = specs.OrderByDescending(x => x.FilterSampleRate).FirstOrDefault(x => x.FilterSampleRate == 352800 || x.FilterSampleRate == 705600);
				if(downtwo != null && stream.Format.SampleRate > downtwo.FilterSampleRate) {	// only if the filter is lower (which is all it should be)
					spec = downtwo;
				}
			}

			// this is even less good.. for sure:
			// if we STILL don't have anything, use the biggest filter we have
			var bigone = specs.OrderByDescending(x => x.FilterSampleRate).FirstOrDefault();
			// Only takes the highest-rate filter when the stream rate is above it, so filters are
			// never resampled downward by this rule.
			if(spec == null && bigone != null && stream.Format.SampleRate > bigone.FilterSampleRate) {	// this should never be true EXCEPT if there's no matching sample rate filter, which seems to be common. Fine.
				spec = bigone;
			}

			if (spec == null) {
				spec = specs.FirstOrDefault();
			}

			if (spec == null) {
				throw new ArgumentException("at least one spec must be provided");
			}

			// possible optimization if our requested output format remains the same:
			if (spec.IsStandaloneFile && spec.InputChannels == 1 && spec.OutputChannels == 1 && spec.FilterPathSpecs.Count == 1) {
				// quick path for evaluating FFT has one input and one output with one filter. we don't have to worry about the channel layout stuff because we're not messing with LR or RL

				var output_format = stream.Format;
				IList<ConvolutionFilterPathSpec> path_specifications = new List<ConvolutionFilterPathSpec>();

				// feed each channel through the FFT separately. this is the same configuration we use
				// anyway for the more complex convolutions
				for (int chno = 0; chno < stream.Format.Channels; ++chno) {
					// The impulse response array is shared by all channels here;
					// PrepareFilterPaths only writes into it after Resample has made copies.
					path_specifications.Add(new ConvolutionFilterPathSpec() {
						ImpulseResponse = spec.FilterPathSpecs[0].ImpulseResponse,
						WeightedInputChannels = { Tuple.Create(chno, 1.0) },
						WeightedOutputChannels = { Tuple.Create(chno, 1.0) },
					});
				}
				path_specifications = PrepareFilterPaths(path_specifications, output_format, spec, src_filter);
				PathCount = path_specifications.Count;

				stream = new ConvolutionFilterPathsStream(env, stream, output_format, path_specifications, mix, mixdelay_half);
				TapCount = ((ConvolutionFilterPathsStream)stream).TapCount;
			} else {

				// convert to float stream on output format
				var output_format = stream.Format.GetFloatFormat();

				// set channel counts on the output filter to what our specification wants
				output_format.Channels = spec.OutputChannels;
				output_format.ChannelLayout = spec.EffectiveOutputChannelLayout;

				// The spec's channel count must match its layout, otherwise output channel indexes
				// would not line up with the layout.
				if (output_format.Channels != output_format.ChannelLayout.GetChannelsInOrder().Count()) {
					throw new ArgumentException("channel count is inconsistent with channel mask");
				}

				// generate a channel mapping that compacts all our channels at the beginning
				stream = new ChannelMappingStream(env, stream, StreamChannelLayoutUtils.GuessChannelLayout(spec.InputChannels).GetChannelsInOrder().Select(x => stream.Format.ChannelToIndex(x)).Select(x => x >= stream.Format.Channels ? null : x).ToArray());

				// Input delays run before the convolution, output delays after it; both are
				// converted from milliseconds at the output sample rate.
				if (spec.InputDelays.Any(x => x > 0)) {
					// Sized by channel count so channels without a listed delay get zero.
					var delays = new int[spec.InputChannels];
					for (int n = 0; n < spec.InputDelays.Count; ++n) {
						delays[n] = (int)output_format.MsToSamples(spec.InputDelays[n]);
					}
					stream = new ChannelDelayStream(env, stream, delays);
				}
			
				var path_specifications = PrepareFilterPaths(spec.FilterPathSpecs, output_format, spec, src_filter);

				// perform the convolution with the filter paths
				stream = new ConvolutionFilterPathsStream(env, stream, output_format, path_specifications, mix, mixdelay_half);
				PathCount = path_specifications.Count;
				TapCount = ((ConvolutionFilterPathsStream)stream).TapCount;

				// add delay
				if (spec.OutputDelays.Any(x => x > 0)) {
					var delays = new int[spec.OutputChannels];
					for (int n = 0; n < spec.OutputDelays.Count; ++n) {
						delays[n] = (int)output_format.MsToSamples(spec.OutputDelays[n]);
					}
					stream = new ChannelDelayStream(env, stream, delays);
				}
			}

			SetStream(stream);
		}


		public int PathCount { get; private set; }
		public int TapCount { get; private set; }

		/// <summary>
		/// Resamples every path and rescales all of them by one shared factor, so the summed DC
		/// gain across paths stays as before while their relative levels are kept.
		/// </summary>
		static IList<ConvolutionFilterPathSpec> PrepareFilterPaths(IList<ConvolutionFilterPathSpec> filterpaths, StreamFormat output_format, ConvolutionFilterSpec spec, string src_filter)
		{
			if (spec.FilterSampleRate != output_format.SampleRate) {
				var a = filterpaths.Sum(x => x.ImpulseResponse.Sum());
				filterpaths = filterpaths.Select(x => x.Resample(spec.FilterSampleRate, output_format.SampleRate, src_filter)).ToList();
				var b = filterpaths.Sum(x => x.ImpulseResponse.Sum());
				// Divides by zero if the resampled paths sum to zero.
				var norm = a / b;
				foreach (var path in filterpaths) {
					for (int n = 0; n < path.ImpulseResponse.Length; ++n) {
						path.ImpulseResponse[n] *= norm;
					}
				}
				var c = filterpaths.Sum(x => x.ImpulseResponse.Sum());
				Log.WriteTrace("[convolution] normalized norm={0} before {1} after {2}", norm, a, c);
			}

			return filterpaths;
		}

	}
}
