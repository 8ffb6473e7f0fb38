/*
 * Holds integer-audio helpers: volume-to-gain conversions, fixed-point scaling, 64-bit shift and
 * multiply wrappers, a dither source and a time-to-frames conversion. Only Dither has state: one
 * static generator word that every caller advances.
 */
namespace Zalsabex.Audio;

using System;

public static class DspUtil
{
	/// <summary>
	/// Treats volume as decibels, giving 10^(volume/20); for example, -6 gives about 0.501.
	/// Positive values are logged and clamped to unity.
	/// </summary>
	public static float RawVolumeToFloatGain(int volume)
	{
		if (volume > 0)
		{
			Base.Log.WriteError("RawVolumeToFloatGain(" + volume + ") was called");
		}

		if (volume >= 0)
			return 1.0f;
		else
			return (float)Math.Pow(10.0d, volume / 20.0d);
	}

	/// <summary>
	/// 0 means silence and 99 means unity. Other values are decibels below 99: 79 gives 10^(-20/20)
	/// = 0.1.
	/// </summary>
	public static float VolumeToFloatGain(int volume)
	{
		if (volume == 0)
			return 0.0f;
		else if (volume == 99)
			return 1.0f;
		else
			return (float)Math.Pow(10.0d, (volume - 99) / 20.0d);
	}

	/// <summary>
	/// Shared generator state for Dither. Each step produces a value in [0, 2^31), because every
	/// term of the XOR stays below 2^31.
	/// </summary>
	static int __rpdf = 0x3fffffff;

	/// <summary>
	/// C# masks a long shift count to its low six bits.
	/// </summary>
	public static long Int64ShllMod32(long accumulator, int p)
	{
		return accumulator << p;
	}

	public static ulong Int64ShllMod32(ulong accumulator, int p)
	{
		return accumulator << p;
	}

	/// <summary>
	/// An arithmetic shift: a signed long keeps its sign bit.
	/// </summary>
	public static long Int64ShraMod32(long accumulator, int p)
	{
		return accumulator >> p;
	}

	/// <summary>
	/// Both operands are widened before the multiply, so even int.MinValue squared fits without
	/// overflow.
	/// </summary>
	public static long Int32x32To64(int x, int y)
	{
		return ((long)x) * ((long)y);
	}

	/// <summary>
	/// Scales to Q31: 0.5 gives 1073741824. 1.0 gives 2^31, which is above int.MaxValue and clamps
	/// to it, while -1.0 maps exactly to int.MinValue. In-range values are truncated toward zero.
	/// </summary>
	public static int GainToInt(double gain)
	{
		double dither = gain;

		dither *= 2147483648.0; /* scale it */

		int s;

		if (dither > 2147483647.0)
			s = Int32.MaxValue;
		else if (dither < -2147483648.0)
			s = Int32.MinValue;
		else
			s = (int)dither; /* convert to int */
		return s;
	}

	public static int GainToInt(float gain)
	{
		float dither = gain;

		dither *= 2147483648.0f; /* scale it */

		int s;

		// 2147483520 is the largest float below 2^31, since floats near 2^31 are spaced 128 apart.
		// Anything larger would cast out of range.
		if (dither > 2147483520.0f)
			s = Int32.MaxValue;
		else if (dither < -2147483648.0f)
			s = Int32.MinValue;
		else
			s = (int)dither; /* convert to int */
		return s;
	}

	/// <summary>
	/// Advances the shared state twice and returns the difference of the two outputs. Both outputs
	/// are in [0, 2^31), so the difference cannot overflow. Results depend on the order of calls
	/// across all callers.
	/// </summary>
	public static int Dither()
	{
		int t, first;

		t = __rpdf >> 3;
		__rpdf = ((__rpdf & 7) << 28) ^ t ^ (t << 3);

		first = __rpdf;

		t = __rpdf >> 3;
		__rpdf = ((__rpdf & 7) << 28) ^ t ^ (t << 3);

		return first - __rpdf;
	}

	/// <summary>
	/// Truncates toward zero: 250 ms at 44100 Hz gives 0.25 × 44100 = 11025 frames.
	/// </summary>
	public static long MsToFrames(int samplerate, int ms)
	{
		return (long)(((double)ms / 1000.0) * (double)samplerate);
	}
}
