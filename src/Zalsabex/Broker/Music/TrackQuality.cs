using System;
using System.Diagnostics.CodeAnalysis;
using Base;
using MsgMetadata = Eldelin.Msg.Metadata;
using Zalsabex.Broker.Api;
using Zalsabex.Logging;

namespace Zalsabex.Broker.Music
{
	// only used internally for sorting in queries when multiple tracks exist for a work
	public static class TrackQuality
	{
		/// <summary>
		/// Builds a key where a larger value means a better track. From the high bits down it holds
		/// format group, sample-rate multiple, bits per sample, channels, bitrate and content
		/// source, so the higher fields decide first.
		/// </summary>
		public static ulong Parse(TrackQualityParameter parameter, bool ignoreContentSource = false, bool verbose = false)
		{
			var track = parameter.Track;
			var file_format = parameter.FileFormat;
			var sample_rate = parameter.SampleRate ?? 0;
			var bits_per_sample = parameter.BitsPerSample ?? 0;
			var channels = parameter.Channels ?? 0;
			// A bitrate of zero or below counts as unknown and adds nothing to the key.
			var bitrate = parameter.Bitrate <= 0 ? 0 : parameter.Bitrate;
			var is_library = parameter.IsLibrary;
			var is_service = parameter.IsService;
			var is_local = !is_service;
			var is_mqa = parameter.IsMQA;

			// One bit per sample is taken to mean DSD, whatever file format is given.
			bool is_dsd = bits_per_sample == 1;
			bool is_lossless = false;
			bool is_lossy = false;

			// Formats not listed here are neither lossless nor lossy, so they land in format group
			// 0.
			switch (file_format) {
			case "Dsf":
				is_lossless = true;
				break;
			case "Dff":
				is_lossless = true;
				break;
			case "Flac":
				is_lossless = true;
				break;
			case "Wav":
				is_lossless = true;
				break;
			case "Aiff":
				is_lossless = true;
				break;
			case "Alac":
				is_lossless = true;
				break;
			case "Aac":
				is_lossy = true;
				break;
			case "Ogg":
				is_lossy = true;
				break;
			case "Mp3":
				is_lossy = true;
				break;
			}

			if (is_lossless) {
				bitrate = 0; // ignore bitrate for lossless
			}

			// Example: DSD64 at 2822400 Hz with 1 bit becomes 176400 Hz and 16 bits, which sorts
			// it among 2x-plus lossless at 16 bit.
			if (is_dsd) {
				bits_per_sample *= 16; // scale up bits per sample for sorting purposes
				sample_rate /= 16; // scale down sample rate for sorting purposes
				// note: we have to scale bits per sample as otherwise we cannot sort dsd by quality because we cannot distguish files by defined values per file type
			}

			// This test runs after the DSD scaling, so DSD64 (scaled to 176400) also counts as
			// 2x-plus.
			bool is_2xplus_lossless = is_lossless && sample_rate >= 88200;
			bool is_1x_lossless = is_lossless && !is_2xplus_lossless;

			// format: subgroup
			int formatGroup;
			if (is_2xplus_lossless) {
				formatGroup = 4; // USER_GROUP Hi Nibble
			} else if (is_mqa) {
				formatGroup = 3; // USER_GROUP Hi Nibble
			} else if (is_1x_lossless) {
				formatGroup = 2; // USER_GROUP Hi Nibble
			} else if (is_lossy) {
				formatGroup = 1; // USER_GROUP Hi Nibble
			} else {
				formatGroup = 0; // USER_GROUP Hi Nibble
			}

			int contentSourceGroup = 0;
			if (is_local) {
				contentSourceGroup = 3;
			} else if (is_service && is_library) {
				contentSourceGroup = 2;
			} else if (is_service && !is_library) {
				contentSourceGroup = 1;
			}

			// Clearing the source nibble lets tracks differing only by source compare equal.
			if (ignoreContentSource) {
				contentSourceGroup = 0;
			}
			// Bit packing
			ulong lo = (ulong)contentSourceGroup; // one nibble (bitrate, cc, bs serve as well as sub-groupings )
			ulong dd = (ulong)(bitrate & 0xffff); // four nibbles, bitrate trimmed to 16 bits for sub-sorting
			// Channels are clamped to 2..255, so mono and unknown rank the same as stereo.
			ulong cc = (ulong)Math.Min(255, Math.Max(2, (int)channels)); // byte
			ulong bb = (ulong)bits_per_sample; // byte
			// Example: 96000 gives 2 and 176400 gives 4. Rates that divide by neither, such as
			// 32000, fall to 0.
			ulong a = (ulong)((sample_rate % 44100 == 0) ? sample_rate / 44100 : sample_rate / 48000); // only use significant part of sample-rate for value)
			ulong hi = (ulong)formatGroup; // one nibble
			// Each field must fit its width or it spills into the next field. Bits per sample has
			// 8 bits, and the rate multiple also has 8 bits.
			ulong retval = (hi << 44) | (a << 36) | (bb << 28) | (cc << 20) | (dd << 4) | lo;

			if (verbose) {
				Eldelin.Debug.WriteTrace($"{track?.DebugType} Quality ([trackid={track?.TrackId}] [title={track?.Title}]): {retval} (hexa: {retval:x})");
				Eldelin.Debug.WriteTrace($"format subgroup  is_service={is_service} is_local={is_local} is_library={is_library} is_mqa={is_mqa} is_dsd={is_dsd} is_lossless={is_lossless} is_lossy={is_lossy} is_2xplus_lossless={is_2xplus_lossless} is_1x_lossless={is_1x_lossless} fileformat={file_format} samplerate={sample_rate} bitspersample={bits_per_sample} channels={channels} bitrate={bitrate}");
				// The labels here shift against the variable names. The a label shows the format
				// group, bb shows the rate multiple, and so on.
				Eldelin.Debug.WriteTrace($"a={hi:x} bb={a:x2} cc={bb:x2} dd={cc:x2} eeee={dd:x4} f={lo:x}"); // hex chars
			}

			return retval;
		}

		public static string MusicDBFormatToString(MusicDb.FileFormat? format)
		{
			// Null is logged and given as "unknown" rather than thrown, so callers always get
			// text.
			if (!format.HasValue) {
				Log.WriteWarning("MusicDBFormatToString: format is null");
				return "unknown";
			}
			return format.ToString();
		}
	}
}
