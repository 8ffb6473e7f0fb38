/*
 * Changes a stream's sample rate with a native polyphase converter built from the caller's
 * coefficients. The input is turned into float samples and read in blocks of a fifth of a second.
 * Each block is converted into a reusable output block, which ReadImp hands out in slices until it
 * is used up. When the input ends, one block of zero samples is fed through to flush the filter
 * before end of stream is reported. Volume-leveling regions on the input are moved to matching
 * output positions. DisposeImp frees the native converter.
 */
namespace Zalsabex.Audio;

using System;




public class PolyphaseResamplerStream : AudioStream
{
	private readonly AudioStream _backing;
	private readonly AudioBuffer _buffer;
	private readonly StreamFormat _format;
	private readonly IntPtr _imp;
	private readonly int _input_rate;
	private readonly int _output_rate;
	private readonly int _block_size;
	private readonly long _inherent_delay_ns;
	private readonly string? _desc;
	private readonly int _input_drain_samples;
	private readonly int _output_drain_samples;
	
	public PolyphaseResamplerStream(AudioEnv env, AudioStream backing, int output_rate, double[] coefs, string? desc = null, bool minphase = false) : base(env)
	{
		// Equal input and output rates are rejected, so this stream is only built when a rate
		// really changes.
		if (output_rate == backing.Format.SampleRate)
			throw new ArgumentException();
		
		_buffer = new AudioBuffer(env);
		
		_backing = AudioStreamUtil.ToFloatStream(backing);
		_format = _backing.Format.CloneForProcessing().GetFloatFormat();
		_format.SampleRate = output_rate;
		_input_rate = backing.Format.SampleRate;
		_output_rate = output_rate;
		// One fifth of a second of input per block, e.g. 44100 Hz gives 8820 samples.
		_block_size = _input_rate / 5;
		_desc = desc;

		_imp = AudioStreamNative.zalsabex_polyphase_create(
			_input_rate, output_rate,
			backing.Format.Channels,
			coefs,
			coefs.Length);

		// Coefficient counts are read at the least common multiple of both rates. For 44100 and
		// 48000 the LCM is 7056000, so 1000 taps give 6 input and 6 output drain samples after
		// integer truncation, and a delay of 500 / 7056000 s, about 70862 ns. With minphase the
		// delay stays 0.
		var s = Base.Utils.LeastCommonMultiple((long)_input_rate, (long)_output_rate);
		_input_drain_samples = (int) ((long)coefs.Length * _input_rate / s);
		_output_drain_samples = (int) ((long)coefs.Length * _output_rate / s);
		if (!minphase)
			_inherent_delay_ns = (long)Math.Round((coefs.Length / 2.0) / s * 1000000000);

		AddSourceAudioStream(backing, true);
		SetPositionNs(backing.PositionNs);
	}
	
	public override long InherentDelayNs 
	{
		get 
		{
			return _inherent_delay_ns;
		}
	}
	
	double[] _output_block;
	int _output_block_count;
	int _output_block_off;
	bool _eof;
	bool _did_drain;


	protected override int ReadImp(AudioBuffer buf, int nsamples)
	{
		var ret = 0;
		var buf_out_off = 0;
		buf.Init(_format, nsamples);

		while (nsamples > 0)
		{
			if (_output_block_off == _output_block_count && !_eof)
			{
				// Asks the native side how many output frames one full input block can yield. The
				// output array is only reallocated when it is too small for that many frames.
				int nneeded_out = AudioStreamNative.zalsabex_polyphase_needed_out_count(_imp, _block_size);

				if (_output_block == null || _output_block.Length < nneeded_out * _format.Channels)
					_output_block = new double[nneeded_out * _format.Channels];

				var n = _backing.Read(_buffer, _block_size);
				// The first empty read feeds _input_drain_samples frames of silence to push out
				// what is left in the filter. The next empty read sets _eof and leaves the loop.
				if (n == 0)
				{
					// we need to drain the input
					if (!_did_drain)
					{
						_did_drain = true;
						_buffer.Init(_backing.Format, _input_drain_samples);
						n = _input_drain_samples;
						for (var i = 0; i < n * _format.Channels; i++)
							_buffer.FloatBuffer[i] = 0.0;
					}
					else
					{
						_eof = true;
						break;
					}
				}

				var n_out = AudioStreamNative.zalsabex_polyphase_convert(
					_imp,
					_buffer.FloatBuffer,
					_output_block,
					n,
					nneeded_out);

				_output_block_off = 0;
				_output_block_count = n_out;
			}
			else
			{
				// The block is used up after end of input, so the call returns fewer frames than
				// asked. It returns 0 once nothing is left.
				if (_output_block_off == _output_block_count)
					break;

				var n = Math.Min(nsamples, _output_block_count - _output_block_off);

				// Region positions come in input frames and go to ns at the input rate. They are
				// made relative to the current read offset, cut to the remaining request, and
				// turned into output frames placed at buf_out_off. Example: a region at input
				// frame 4410 (44100 Hz) with offset 0 lands at output frame 4800 (48000 Hz).
				if (_buffer.VolumeLeveling != null)
				{
					if (buf.VolumeLeveling == null)
						buf.VolumeLeveling = new VolumeLeveling();

					var block_size_ns = _format.SamplesToNs(_output_block_count);
					var offset_ns = _format.SamplesToNs(_output_block_off);
					var n_ns = _format.SamplesToNs(nsamples);
					foreach (var region in _buffer.VolumeLeveling.Regions)
					{
						var region_offset_ns = _backing.Format.SamplesToNs(region.OffsetSamples);
						var region_size_ns = _backing.Format.SamplesToNs(region.CountSamples);

						if ((region_offset_ns + region_size_ns >= offset_ns) && (region_offset_ns < (offset_ns + block_size_ns)))
						{
							region_offset_ns -= offset_ns;
							if (region_offset_ns < 0)
							{
								region_size_ns += region_offset_ns;
								region_offset_ns = 0;
							}

							if (region_size_ns > (n_ns - region_offset_ns))
								region_size_ns = (n_ns - region_offset_ns);

							var new_region = region;
							new_region.OffsetSamples = (int)(_format.NsToSamples(region_offset_ns) + buf_out_off);
							new_region.CountSamples = (int)_format.NsToSamples(region_size_ns);
							buf.VolumeLeveling.Regions.Add(new_region);
						}
					}
				}


				// Frames are interleaved, so every offset and length is multiplied by the channel
				// count.
				Array.Copy(
					_output_block,
					_output_block_off * _format.Channels,
					buf.FloatBuffer,
					buf_out_off * _format.Channels,
					n * _format.Channels
				);
			
				nsamples -= n;
				ret += n;
				buf_out_off += n;
				_output_block_off += n;
			}
		}
		
		return ret;
	}

	public override bool CanRead
	{
		get
		{
			return _backing.CanRead;
		}
	}

	public override StreamFormat Format
	{
		get
		{
			return _format;
		}
	}

	public override long? DurationSamples
	{
		get
		{
			var backing_samples = _backing.DurationSamples;

			if (backing_samples == null)
				return null;

			// The backing length is scaled by the rate ratio, plus the drain output. For example,
			// 441000 frames going from 44100 to 48000 Hz give 480000 plus _output_drain_samples.
			return _output_drain_samples + (long)(backing_samples * (double)_output_rate / _input_rate);
		}
	}

	public override string Description 
	{
		get 
		{
			return _backing.Description + " -> PolyphaseSRC(" + AudioStreamUtil.SampleRateToString(_backing.Format.SampleRate) + " => " + AudioStreamUtil.SampleRateToString(_format.SampleRate) + (_desc != null ? " [" + _desc + "]" : "") + ")";
		}
	}

	public override void DisposeImp()
	{
		// Frees the native converter made in the constructor; _imp must not be used afterwards.
		AudioStreamNative.zalsabex_polyphase_destroy(_imp);
	}
}
