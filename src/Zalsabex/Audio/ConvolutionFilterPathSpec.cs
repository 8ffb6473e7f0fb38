/*
 * Holds one convolution path: an impulse response, a weighted list of input channels summed into
 * the path, and a weighted list of output channels the path is added to, each entry being a
 * channel index and a gain. Clone gives an independent copy. Both resample methods start from that
 * copy and, when the rates differ, run the impulse response through a polyphase resampler stream
 * at the target rate. ResampleOld also rescales the result so its sample sum matches the original,
 * while Resample leaves gain correction to its caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using System.Collections.Concurrent;

namespace Zalsabex.Audio
{
	public sealed class ConvolutionFilterPathSpec
	{
		/// <summary>
		/// Both lists start empty so object initializers can add entries to them directly.
		/// </summary>
		public ConvolutionFilterPathSpec()
		{
			WeightedInputChannels = new List<Tuple<int, double>>();
			WeightedOutputChannels = new List<Tuple<int, double>>();
		}

		public double[] ImpulseResponse { get; set; }
		public List<Tuple<int, double>> WeightedInputChannels { get; set; }
		public List<Tuple<int, double>> WeightedOutputChannels { get; set; }

		/// <summary>
		/// The sample array is copied element by element, and the channel lists are rebuilt holding
		/// the same immutable tuples, so changing either copy leaves the other untouched.
		/// ImpulseResponse must be set before calling.
		/// </summary>
		public ConvolutionFilterPathSpec Clone()
		{
			var ret = new ConvolutionFilterPathSpec();

			var imp = new double[ImpulseResponse.Length];
			ImpulseResponse.CopyTo(imp, 0);
			ret.ImpulseResponse = imp;

			ret.WeightedInputChannels = WeightedInputChannels.Select(x => x).ToList();
			ret.WeightedOutputChannels = WeightedOutputChannels.Select(x => x).ToList();

			return ret;
		}

		public ConvolutionFilterPathSpec ResampleOld(int fromrate, int torate, string src_filter)
		{
			var ret = Clone();

			// With equal rates the unchanged clone is returned and no audio objects are created.
			if (fromrate != torate) {
				using (var env = new AudioEnv()) {
					var litbuf = new AudioBuffer(env);
					// The response is loaded as a one-channel float buffer at the source rate so a
					// LiteralStream can replay it into the resampler.
					litbuf.Init(new StreamFormat(1, 64, fromrate, StreamChannelLayout.Unknown, false){IsFloat = true}, ImpulseResponse.Length);
					Array.Copy(ImpulseResponse, 0, litbuf.FloatBuffer, 0, ImpulseResponse.Length);
					// The original sum is kept so the output can be scaled back to the same total
					// gain: a sum of 1.0 that comes out as 0.5 after resampling gets every sample
					// multiplied by 2.
					var amplitude = ImpulseResponse.Sum();
					using (var input = new LiteralStream(env, litbuf)) {
						using (var resampler = new AutoPolyphaseResamplerStream(env, input, torate, src_filter ?? "linear_phase_precise")) {
							var list = new List<double>();
							var buf = new AudioBuffer(env);
							for (;;) {
								// Each read asks for a fifth of a second at the output rate, e.g.
								// 9600 samples at 48000 Hz, and a return of 0 ends the loop.
								var n = resampler.Read(buf, resampler.Format.SampleRate / 5);
								if (n == 0) {
									break;
								}
								for (int f = 0; f < n; ++f) {
									list.Add(buf.FloatBuffer[f]);
								}
							}
							ret.ImpulseResponse = list.ToArray();
							var new_amplitude = ret.ImpulseResponse.Sum();
							for (int n = 0; n < ret.ImpulseResponse.Length; ++n) {
								ret.ImpulseResponse[n] *= amplitude / new_amplitude;
							}
							new_amplitude = ret.ImpulseResponse.Sum();
							Log.WriteTrace("[convolution] resampled {0} samples to {1} samples ({2} => {3}) before {4} after {5}", ImpulseResponse.Length, ret.ImpulseResponse.Length, fromrate, torate, amplitude, new_amplitude);
						}
					}
				}
			}

			return ret;
		}

		public ConvolutionFilterPathSpec Resample(int fromrate, int torate, string src_filter)
		{
			var ret = Clone();

			if (fromrate != torate) {
				using (var env = new AudioEnv()) {
					var litbuf = new AudioBuffer(env);
					litbuf.Init(new StreamFormat(1, 64, fromrate, StreamChannelLayout.Unknown, false){IsFloat = true}, ImpulseResponse.Length);
					Array.Copy(ImpulseResponse, 0, litbuf.FloatBuffer, 0, ImpulseResponse.Length);
					using (var input = new LiteralStream(env, litbuf)) {
						// A null filter name falls back to "linear_phase_precise", which the trace
						// message below also reports.
						using (var resampler = new AutoPolyphaseResamplerStream(env, input, torate, src_filter ?? "linear_phase_precise")) {
							var list = new List<double>();
							var buf = new AudioBuffer(env);
							for (;;) {
								var n = resampler.Read(buf, resampler.Format.SampleRate / 5);
								if (n == 0) {
									break;
								}
								for (int f = 0; f < n; ++f) {
									list.Add(buf.FloatBuffer[f]);
								}
							}
							// No gain correction happens here, so the sum may differ from the
							// original; ConvolutionStream.PrepareFilterPaths rescales all paths
							// together afterwards.
							ret.ImpulseResponse = list.ToArray();
							Log.WriteTrace("[convolution] resampled {0} samples to {1} samples using {4} ({2} => {3})", ImpulseResponse.Length, ret.ImpulseResponse.Length, fromrate, torate, src_filter ?? "linear_phase_precise");
						}
					}
				}
			}

			return ret;
		}

	}
}
