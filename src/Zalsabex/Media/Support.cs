/*
 * Decides whether a stream's channel count, bit depth and sample rate fall in the supported set,
 * and which open statuses mean a corrupt or unsupported file.
 */
using Zalsabex.Audio;
using System;
using System.Linq;

namespace Zalsabex.Media
{
	public static class Support 
	{
		public static bool EnableMultichannelSupport = false;

		static private readonly int[] SupportedSampleRates = { 
			8000,
			11025,
			12000,
			16000,
			22050,
			24000,
			32000,
			44100,
			48000, 
			88200,
			96000,
			176400,
			192000,
			352800,
			384000,
			705600,
			768000
		};

		/// <summary>
		/// Rates accepted only for 1-bit streams.
		/// </summary>
		static private readonly int[] SupportedInterleavedSampleRates = { 
			2822400,
			5644800,
			11289600,
			22579200
		};

		public static bool IsCorruptOpenStatus(Status status) 
		{
			return 
				status == Status.CorruptFile ||
				status == Status.UnsupportedFormat;
		}

		public static bool IsFileStreamValid(AudioFileInfo sparams) 
		{
			return IsStreamValid(sparams);
		}

		public static bool IsStreamValid(AudioFileInfo sparams)
		{
			// kind of channels check
			if (EnableMultichannelSupport) {
				// With multichannel on, 1 to 8 channels pass; otherwise only mono or stereo.
				if (sparams.Channels < 1 || sparams.Channels > 8) {
					return false;
				}
			}
			else {
				if (sparams.Channels != 1 && sparams.Channels != 2) {
					return false;
				}
			}

			// bits per sample and sample rate must have special conditions
			if (sparams.BitsPerSample == 1) {
				return SupportedInterleavedSampleRates.Contains(sparams.SampleRate);
			}
			else if (sparams.BitsPerSample != 16 && sparams.BitsPerSample != 24 && sparams.BitsPerSample != 32) {
				return false;
			}

			// Example: 24-bit stereo at 96000 passes. 16-bit at 2822400 fails here, and 1-bit at
			// 44100 already failed above.
			if (SupportedSampleRates.Contains(sparams.SampleRate)) {
				return true;
			}

			return false;
		}
	}
}
