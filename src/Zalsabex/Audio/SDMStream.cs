/*
 * Turns float PCM at 64, 128, 256 or 512 times 44100 Hz into 1-bit output through a native
 * sigma-delta converter. Samples are packed 8 per byte for each channel. Input is read in blocks
 * of a fifth of a second. In parallel mode two buffers alternate, so a background task reads the
 * next block while the current one is converted. ReadImp copies the packed bytes out in slices,
 * and the stream ends after a read returns 0.
 */
namespace Zalsabex.Audio;

using System;


public class SDMStream : AudioStream
{
	readonly AudioStream _backing;
	private readonly AudioBuffer _buffer1;
	private readonly AudioBuffer _buffer2;
	private readonly StreamFormat _format;
	private AudioBuffer _buffer;
	private System.Threading.Tasks.Task<int> _pending_read;
	private System.Threading.CancellationTokenSource _cts;

	readonly IntPtr _imp;
	readonly int _block_size;
	readonly SDMAlgorithm _algorithm;
	private readonly double _gain;

	public SDMStream(AudioEnv env, AudioStream backing, SDMAlgorithm algorithm, double gain, bool parallel = true) : base(env)
	{
		// Accepted rates are 2822400, 5644800, 11289600 and 22579200 Hz.
		if ((backing.Format.SampleRate != 44100 * 64 && backing.Format.SampleRate != 44100 * 64 * 2 && backing.Format.SampleRate != 44100 * 64 * 4 && backing.Format.SampleRate != 44100 * 64 * 8))
			throw new ArgumentException("invalid SDM sample rate");

		_buffer1 = new AudioBuffer(env);
		if (_parallel = parallel)
		{
			_buffer2 = new AudioBuffer(env);
			_cts = new System.Threading.CancellationTokenSource();
		}

		_backing = AudioStreamUtil.ToFloatStream(backing);
		_format = _backing.Format.CloneForProcessing();

		_buffer = _buffer1;
        _format.BitsPerSample = 1;
        _format.IsFloat = false;
        _algorithm = algorithm;
        _gain = gain;

		// For example, 2822400 / 5 = 564480. Each accepted rate gives a multiple of 8.
		_block_size = backing.Format.SampleRate / 5;
		
		if (_block_size % 8 != 0)
			throw new InvalidOperationException("SDM block size must be a multiple of 8");
		
		// One bit per frame per channel: 564480 stereo frames need 141120 bytes.
		_output_block = new byte[_block_size * _format.Channels / 8];

		_imp = AudioStreamNative.zalsabex_sdm_create(
			backing.Format.SampleRate,
			(int)algorithm,
			backing.Format.Channels,
			gain);

		AddSourceAudioStream(backing, true);
		SetPositionNs(backing.PositionNs);
	}

	private readonly bool _parallel;

	byte[] _output_block;
	int _output_block_count;
	int _output_block_off;
	bool _eof;

	protected override int ReadImp(AudioBuffer buf, int nsamples)
	{
		var ret = 0;
		var buf_out_off = 0;

		while (nsamples > 0)
		{
			if (_output_block_off == _output_block_count && !_eof)
			{
				int n;

				// The first fill reads at once and starts a task filling the other buffer. Later
				// fills wait for that task, switch _buffer to the buffer it filled, and start the
				// next read into the freed buffer unless it returned 0. So the task never writes
				// the buffer being converted.
				if (_parallel)
				{
					if (_pending_read == null)
					{
						n = _backing.Read(_buffer, _block_size);
						var bufx = (_buffer == _buffer1) ? _buffer2 : _buffer1;
						_pending_read = System.Threading.Tasks.Task.Run(() => _backing.Read(bufx, _block_size));
					}
					else
					{
						_pending_read.Wait();
						// A canceled background read ends the call with 0 frames. A failed one is
						// rethrown wrapped with the AggregateException as the inner exception.
						if (_pending_read.IsCanceled)
						{
							_pending_read = null;
							return 0;
						}
						else if (_pending_read.IsFaulted)
						{
							var aggregate_exception = _pending_read.Exception;
							_pending_read = null;
							throw new Exception("bg read failed", aggregate_exception);
						}
						else if (_pending_read.IsCompleted)
						{
							n = _pending_read.Result;
							_buffer = (_buffer == _buffer1) ? _buffer2 : _buffer1;
							if (n != 0)
							{
								var bufx = (_buffer == _buffer1) ? _buffer2 : _buffer1;
								_pending_read = System.Threading.Tasks.Task.Run(() => _backing.Read(bufx, _block_size));
							}
						}
						else
						{
							_pending_read = null;
							throw new InvalidOperationException("bad state for _pending_read?");
						}
					}
				}
				else
				{
					n = _backing.Read(_buffer, _block_size);
				}

				if (n == 0)
				{
					_eof = true;
					break;
				}
				// Pads the frame count with silent frames to a multiple of 8 so each channel fills
				// whole bytes, e.g. 100 frames become 104.
				while (n % 8 != 0)
				{
					for (var i = 0; i < _format.Channels; i++)
						_buffer.FloatBuffer[n * _format.Channels + i] = 0.0;
					n++;
				}

				// Clip counting is requested only when reporting is enabled; otherwise IntPtr.Zero
				// is passed instead.
				if (Env.EnableSamplesClippedReporting)
				{
					var nclips = 0;
					AudioStreamNative.zalsabex_sdm_convert(
						_imp,
						_buffer.FloatBuffer,
						_output_block,
						n,
						out nclips);
					
					if (nclips > 0)
						Env.NotifySamplesClipped(PositionNs, nclips);
				}
				else
				{
					AudioStreamNative.zalsabex_sdm_convert(
						_imp,
						_buffer.FloatBuffer,
						_output_block,
						n,
						IntPtr.Zero);
				}

				_output_block_off = 0;
				_output_block_count = n;
			}
			else
			{
				if (_output_block_off == _output_block_count)
					break;

				var n = Math.Min(nsamples, _output_block_count - _output_block_off);

				// Set up once per call, at the first copy, sized to the whole request.
				if (buf_out_off == 0)
					buf.Init(_format, nsamples);
				
				// Regions are cut to the slice being copied, [blocks_offset_ns, blocks_offset_ns +
				// iblock_size_ns], then placed relative to the slice start plus buf_out_off. Input
				// and output share one rate here, so the ns values map straight back to frames.
				if (_buffer.VolumeLeveling != null)
				{
					if (buf.VolumeLeveling == null)
						buf.VolumeLeveling = new VolumeLeveling();

					var blocks_offset_ns = _format.SamplesToNs(_output_block_off);
					var iblock_size_ns = _format.SamplesToNs(n);
					foreach (var region in _buffer.VolumeLeveling.Regions)
					{
						var region_offset_ns = _backing.Format.SamplesToNs(region.OffsetSamples);
						var region_size_ns = _backing.Format.SamplesToNs(region.CountSamples);

						if ((region_offset_ns + region_size_ns >= blocks_offset_ns) && (region_offset_ns < (blocks_offset_ns + iblock_size_ns)))
						{
							if (region_offset_ns < blocks_offset_ns)
							{
								region_size_ns -= (blocks_offset_ns - region_offset_ns);
								region_offset_ns = blocks_offset_ns;
							}

							if (region_offset_ns + region_size_ns > blocks_offset_ns + iblock_size_ns)
								region_size_ns = (blocks_offset_ns + iblock_size_ns) - region_offset_ns;

							var new_region = region;
							new_region.OffsetSamples = (int)_format.NsToSamples(region_offset_ns - blocks_offset_ns) + buf_out_off;
							new_region.CountSamples = (int)_format.NsToSamples(region_size_ns);
							buf.VolumeLeveling.Regions.Add(new_region);
						}
					}
				}

				// Byte positions are frame counts times channels divided by 8, e.g. 16 stereo
				// frames take 4 bytes.
				Buffer.BlockCopy(
					_output_block,
					_output_block_off * _format.Channels / 8,
					buf.ByteBuffer,
					buf_out_off * _format.Channels / 8,
					n * _format.Channels / 8);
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
			return _backing.DurationSamples;
		}
	}

	public override string Description 
	{
		get 
		{
			return _backing.Description + " -> SDM(" + _algorithm + " gain=" + _gain + ")";
		}
	}
	
	public override void DisposeImp()
	{
		// Cancels and then waits for any background read before freeing the native converter, so
		// no read is still running when disposal finishes.
		var pending = _pending_read;
		if (_cts != null)
			_cts.Cancel();
		if (pending != null)
			pending.Wait();
		AudioStreamNative.zalsabex_sdm_destroy(_imp);
	}
}
