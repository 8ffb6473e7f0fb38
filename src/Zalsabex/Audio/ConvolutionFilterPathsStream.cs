/*
 * Runs multichannel convolution in fixed-size blocks. Each block read from the float-converted
 * backing stream is mixed down into one mono input per path using that path's input weights. That
 * input is passed through the path's native filter, optionally blended with the dry signal, and
 * added into the interleaved output channels using the output weights. Processed samples that do
 * not fit the caller's request stay in the path output buffers, and Flush hands them out first on
 * the next read. Once the backing stream runs short, zero padding as long as the impulse response
 * drains the filter tail. The native filters are created in the constructor and destroyed in
 * DisposeImp.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using System.Collections.Concurrent;

namespace Zalsabex.Audio
{
	class ConvolutionFilterPathsStream : AudioStream
	{
		/// <summary>
		/// Per-path state: the native filter handle, its spec, and block-sized mono buffers.
		/// LastInputBuffer keeps the previous block's input for the delayed dry mix.
		/// </summary>
		class FilterPath
		{
			public IntPtr Filter;
			public ConvolutionFilterPathSpec Spec;
			public AudioBuffer LastInputBuffer;
			public AudioBuffer InputBuffer;
			public AudioBuffer OutputBuffer;
		}

		private readonly List<FilterPath> _paths = new List<FilterPath>();
		private readonly AudioStream _backing;
		private readonly StreamFormat _format;
		private readonly AudioBuffer _readbuf;
		private readonly StreamFormat _pathformat;
		/// <summary>
		/// Samples of zero padding still to feed after the backing stream comes up short; it starts
		/// at the untrimmed impulse response length.
		/// </summary>
		private int _zfill_length_remaining;
		private int _block_size;
		/// <summary>
		/// Count of processed samples still waiting in each path's OutputBuffer from index 0.
		/// </summary>
		private int _output_fill;
		/// <summary>
		/// Position inside _readbuf of the next undelivered sample, used only to copy attributes;
		/// path output buffers are compacted separately.
		/// </summary>
		private int _output_off;
		private double _mix;
		private bool _mixdelay_half;

		public int TapCount { get; private set; }

		public ConvolutionFilterPathsStream(AudioEnv env, AudioStream backing, StreamFormat outputformat, IList<ConvolutionFilterPathSpec> pathspecs, double mix = 1.0, bool mixdelay_half = false)
			: base(env)
		{
			this._backing = AudioStreamUtil.ToFloatStream(backing);
			this._format = outputformat;
			this._readbuf = new AudioBuffer(env);
			// Per-path buffers use the output format reduced to one channel.
			this._pathformat = this._format.CloneForProcessing();
			this._pathformat.Channels = 1;
			this._mix = mix;
			this._mixdelay_half = mixdelay_half;

			int length;
			{
				int? _chklength = null;
				foreach (var pathspec in pathspecs) {
					if (pathspec.ImpulseResponse.Length == 0) {
						throw new InvalidOperationException("0-length impulse response not allowed");
					} else if (_chklength == null) {
						_chklength = pathspec.ImpulseResponse.Length;
					} else if (_chklength.Value != pathspec.ImpulseResponse.Length) {
						throw new ArgumentException("invalid filter path spec: filters must all be the same length");
					}
				}

				// Every path has the same length here, or an exception has been thrown.
				length = _chklength.GetValueOrDefault();

				// find the tail of the data. truncate our impulse response file if we have
				// trailing zeros. this is literally the definition of "performance optimization"
				{
					// tail ends as the highest index holding a nonzero sample in any path. For
					// length 8 with the last nonzero at index 5, length becomes 6. A tail of 0
					// leaves the length as it is.
					int tail = 0;
					foreach (var ps in pathspecs) {
						int i = 0;
						foreach (var x in ps.ImpulseResponse) {
							if (x != 0) {
								tail = Math.Max(i, tail);
							}
							++i;
						}
					}
					if (tail > 0 && tail + 1 < length) {
						length = tail + 1;
						Log.WriteDebug("[convolution] adjusted filter length from {0} to {1} since filter had trailing zeroes", pathspecs[0].ImpulseResponse.Length, length);
					}
				}
				
				foreach (var pathspec in pathspecs) {
					this._paths.Add(new FilterPath()
						{
							Filter = AudioStreamNative.zalsabex_convolution_create(pathspec.ImpulseResponse, length),
							Spec = pathspec,
							InputBuffer = new AudioBuffer(env),
							LastInputBuffer = new AudioBuffer(env),
							OutputBuffer = new AudioBuffer(env),
						});
				}
			}

			// All filters share one length, so the first filter's block size serves for every path
			// and for each read from the backing stream.
			this._block_size = AudioStreamNative.zalsabex_convolution_get_block_size(this._paths.First().Filter);
			foreach (var path in this._paths) {
				path.LastInputBuffer.Init(_pathformat, this._block_size);
				path.InputBuffer.Init(_pathformat, this._block_size);
				path.OutputBuffer.Init(_pathformat, this._block_size);
			}

			this.AddSourceAudioStream(backing, true);

			SetPositionNs(backing.PositionNs);

			Log.WriteDebug("[convolution] performing convolution with {0} paths", pathspecs.Count);

			this.TapCount = length;
			// The zero fill uses the full impulse response length, not the trimmed TapCount.
			_zfill_length_remaining = _paths[0].Spec.ImpulseResponse.Length;
		}

		/// <summary>
		/// Adds up to left pending samples from every path into buf at offset, one accumulate call
		/// per weighted output channel. Pending samples beyond that are moved to the front of each
		/// output buffer. The counters passed by ref advance together, so callers can keep filling
		/// the same buffer.
		/// </summary>
		unsafe private void Flush(AudioBuffer buf, ref int offset, ref int left, ref int ret)
		{
			var n = Math.Min(this._output_fill, left);
			foreach (var path in this._paths) {
				fixed (double* output_fbuf = path.OutputBuffer.FloatBuffer) {
					fixed (double* buf_dest_fbuf = buf.FloatBuffer) {
						foreach (var wo in path.Spec.WeightedOutputChannels) {
							AudioStreamNative.zalsabex_convolution_accum_interleaved(buf_dest_fbuf, output_fbuf, offset, n, this._format.Channels, wo.Item1, wo.Item2);
						}
					}
				}
				if (n < this._output_fill) {
					Array.Copy(path.OutputBuffer.FloatBuffer, n, path.OutputBuffer.FloatBuffer, 0, this._output_fill - n);
				}
			}
			buf.CopyAttrsFrom(this._readbuf, this._output_off, offset, n);
			this._output_off += n;
			this._output_fill -= n;
			offset += n;
			left -= n;
			ret += n;
		}

		unsafe protected override int ReadImp(AudioBuffer buf, int nsamples)
		{
			// The output is zeroed because Flush adds into it instead of overwriting it.
			buf.Init(this._format, nsamples);

			fixed (double* dest_fbuf = buf.FloatBuffer) {
				AudioStreamNative.zalsabex_convolution_zero_buf(dest_fbuf, nsamples * this._format.Channels);
			}

			int offset = 0;
			int ret = 0;

			// Leftovers from the previous call are drained before any new block is read.
			Flush(buf, ref offset, ref nsamples, ref ret);

			while (nsamples > 0) {

				// When nsamples is still positive here, Flush has used up every pending sample, so
				// a nonzero fill count breaks that rule.
				if (this._output_fill != 0) {
					throw new InvalidOperationException();
				}

				this._readbuf.Init(this._format, this._block_size);

				fixed (double* ps = this._readbuf.FloatBuffer) {
					// The read buffer is zeroed first so a short read leaves silence after the
					// samples it returned.
					AudioStreamNative.zalsabex_convolution_zero_buf(ps, this._readbuf.FloatBuffer.Length);
				}

				var n = this._backing.Read(this._readbuf, this._block_size);
				if (n < this._block_size) {
					if (_zfill_length_remaining <= 0) {
						// we're EOF if the zerofill is exhausted
						break;
					} else {
						// A short read is topped up with silence from the zero fill budget. With
						// 1000 remaining, block 512 and 100 samples read, n becomes 512 and the
						// budget falls to 488.
						n += (int)Math.Min(_zfill_length_remaining, this._block_size - n);
						_zfill_length_remaining -= n;
					}
				}
				
				if (this._mixdelay_half) {
					foreach (var path in this._paths) {
						// we're about to overwrite the input buffer. we swap the buffers to do that. now the
						// last buffer has the current input buffer and the current input buffer can be overwritten
						var t = path.LastInputBuffer;
						// The swap keeps the block just processed as LastInputBuffer, so the dry
						// signal can be delayed across the block boundary.
						path.LastInputBuffer = path.InputBuffer;
						path.InputBuffer = t;
					}
				}
				
				foreach (var path in this._paths) {
					fixed (double* input_fbuf = path.InputBuffer.FloatBuffer) {
						fixed (double* src_fbuf = this._readbuf.FloatBuffer) {
							// The whole block is cleared, not just n samples, so no stale input
							// follows a short block.
							AudioStreamNative.zalsabex_convolution_zero_buf(input_fbuf, this._block_size);
							foreach (var wi in path.Spec.WeightedInputChannels) {
								AudioStreamNative.zalsabex_convolution_accum_path(input_fbuf, src_fbuf, n, this._backing.Format.Channels, wi.Item1, wi.Item2);
							}
						}
					}
				}

				// run to convolution engine
				foreach (var path in this._paths) {
					fixed (double* input_fbuf = path.InputBuffer.FloatBuffer) {
						fixed (double* output_fbuf = path.OutputBuffer.FloatBuffer) {
							// _output_fill takes the count from the last path converted; the code
							// treats it as common to all paths.
							this._output_fill = AudioStreamNative.zalsabex_convolution_convert(path.Filter, input_fbuf, output_fbuf, n);
							this._output_off = 0;
							if (this._mix != 1.0) {
								if (this._mixdelay_half) {
									// Dry samples are shifted by half the filter length (at most
									// one block), first taken from the end of the previous block,
									// then from the start of this one.
									var half_path_length = Math.Min(path.Spec.ImpulseResponse.Length / 2, this._block_size);
									// mix with a 50% chance of being incorrect latencywise
									fixed (double* buf_hlzero_mix = path.LastInputBuffer.FloatBuffer) {
										for (var i = 0; i < this._output_fill; ++i) {
											// With an impulse response of 1000 and a block of 512,
											// the delay is 500: outputs 0 to 499 take dry samples
											// 12 to 511 of the previous block, and later outputs
											// take this block's input shifted back by 500.
											var dry = i < half_path_length ? buf_hlzero_mix[this._block_size - half_path_length + i] : input_fbuf[i - half_path_length];
											output_fbuf[i] = (dry * (1 - this._mix)) + (output_fbuf[i] * this._mix);
										}
									}
								} else {
									// this will all be wrong data in half_path_length samples
									for (var i = 0; i < this._output_fill; ++i) {
										// Without the delay, the dry sample at the same index is
										// blended in undelayed.
										output_fbuf[i] = (input_fbuf[i] * (1 - this._mix)) + (output_fbuf[i] * this._mix);
									}
								}
							}
						}
					}
				}

				// Each new block is handed out at once; anything that does not fit stays pending
				// for the next call.
				Flush(buf, ref offset, ref nsamples, ref ret);
			}

			return ret;
		}

		public override bool CanRead {
			get {
				return this._backing.CanRead;
			}
		}

		public override StreamFormat Format {
			get {
				return this._format;
			}
		}

		public override long? DurationSamples {
			get {
				return this._backing.DurationSamples;
			}
		}

		public override string Description {
			get {
				return this._backing.Description + " -> Convolution ";
			}
		}

		/// <summary>
		/// Releases each path's native filter handle; the managed buffers need no explicit release.
		/// </summary>
		public override void DisposeImp()
		{
			foreach (var path in this._paths) {
				AudioStreamNative.zalsabex_convolution_destroy(path.Filter);
			}
		}
	}
}
