/*
 * Applies, in place, the gains carried by volume-leveling regions that earlier stages attached to
 * each buffer. It then clears the regions so no later stage sees them. The output format drops the
 * DTS flag and the MQA subtype. Gain and GainChanged expose the last linear gain applied.
 */
namespace Zalsabex.Audio;

using System;

public class VolumeLevelingStream : AudioStream
{
	private readonly AudioStream _backing;
	private readonly StreamFormat _format;
	private double _last_gain;

	public Action<double>? GainChanged;
	
	public VolumeLevelingStream(AudioEnv env, AudioStream backing) : base(env)
	{
		_backing = backing;
		_backing = AudioStreamUtil.ToFloatStream(backing);
		_format = _backing.Format.Clone();
		_format.IsDts = false;
		if (_format.Subtype == StreamSubtype.MQA)
		    _format.Subtype = null;

		AddSourceAudioStream(backing, true);
		SetPositionNs(backing.PositionNs);
	}

	protected override int ReadImp(AudioBuffer buf, int nsamples)
	{
		nsamples = _backing.Read(buf, nsamples);
		if (nsamples == 0)
			return nsamples;

		if (buf.VolumeLeveling != null && buf.VolumeLeveling.Regions.Count > 0)
		{
			unsafe
			{
				fixed (double* dup = &buf.FloatBuffer[0])
				{
					foreach (var region in buf.VolumeLeveling.Regions)
					{
						// Zero, NaN and infinite gains are skipped.
						if (region.GainDb != 0 && !double.IsNaN(region.GainDb) && !double.IsInfinity(region.GainDb))
						{
							double linear_gain;

							// Positive gain is capped at minus the peak level, so the peak rises
							// to at most 0 dB. For example, GainDb 6 with PeakDb -3 applies 3 dB.
							// Cuts are applied as given.
							if (region.GainDb > 0)
								linear_gain = AudioStreamUtil.DbGainToLinearGain(Math.Min(region.GainDb, -region.PeakDb));
							else
								linear_gain = AudioStreamUtil.DbGainToLinearGain(region.GainDb);

							var offset = region.OffsetSamples;
							var count = region.CountSamples;
							// Clamps the region into the frames just read. Offset -10 with count
							// 100 becomes offset 0 with count 90, and a tail past nsamples is cut
							// off.
							if (offset < 0)
							{
								count += offset;
								offset = 0;
							}
							if (offset > nsamples)
								continue;

							if (count < 0)
								count = 0;

							if (offset + count > nsamples)
								count = nsamples - offset;

							if (count <= 0)
							{
								Base.Log.WriteWarning($"applying gain to 0 samples??? offset={region.OffsetSamples} count={region.CountSamples} nsamples={nsamples}");
								continue;
							}

							// Samples are interleaved, so the start index is the frame offset
							// times the channel count.
							var begin = offset * Format.Channels;
							AudioStreamNative.zalsabex_dsp_gain64(dup + begin, dup + begin, count, Format.Channels, linear_gain);
							// Listeners hear only about changes of the linear gain, not about
							// every region.
							if (_last_gain != linear_gain)
							{
								_last_gain = linear_gain;
								GainChanged?.Invoke(linear_gain);
							}
						}
					}
				}
			}
		}

		// Cleared so that no later stage applies the same regions again.
		buf.VolumeLeveling = null;

		return nsamples;
	}

	public double Gain
	{
		get
		{
			return _last_gain;
		}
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
			return _backing.Description + " -> VolumeLeveling(" + _last_gain + ")";
		}
	}
}
