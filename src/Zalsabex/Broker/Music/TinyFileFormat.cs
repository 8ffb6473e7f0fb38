/*
 * Packs a track's file format, sample-rate code, bits per sample and channel count into one int,
 * one byte each, and turns such an int back into parts or display text. Unpack is the one decoder,
 * and every getter and ToDisplayString call it and keep only the parts they need. Pack and Unpack
 * share two code tables, for formats and for rates, that cannot be derived from the enum or from
 * the rate in Hz, so a change to either table or to the byte layout must be made in both.
 * SampleRateToString turns a decoded rate into text, and ToDisplayString joins that with channel
 * and bit-depth text.
 */
using System;
using Zalsabex.Audio;

namespace Zalsabex.Broker.Music
{
	/// <summary>
	/// The class holds no state, so its methods can be called in any order and from any thread.
	/// </summary>
	public static class TinyFileFormat
	{
		/// <summary>
		/// Example: FLAC, 96000 Hz, 24 bit, 2 channels shows as "FLAC 96kHz". Stereo adds no
		/// channel text, and FLAC skips bit depth.
		/// </summary>
		public static string ToDisplayString(int format, StreamChannelLayout layout = 0)
		{
			Unpack(format, out var _format, out var _samplerate, out var _bitspersample, out var _channels);
			// Null means the top byte was zero or held a code missing from the Unpack table, so a
			// packed value of 0 displays as "Unknown".
			if (_format == null) {
				return "Unknown";
			} else if (_format == MusicDb.FileFormat.Wav || _format == MusicDb.FileFormat.Alac || _format == MusicDb.FileFormat.Ogg || _format == MusicDb.FileFormat.Mp3 || _format == MusicDb.FileFormat.Aiff ||
				_format == MusicDb.FileFormat.Dff || _format == MusicDb.FileFormat.Source || _format == MusicDb.FileFormat.Flac || _format == MusicDb.FileFormat.Aac || _format == MusicDb.FileFormat.Tta) {
				// A null rate gives empty text here, and the closing Trim removes only the outer
				// spaces it leaves.
				string samplerateText = SampleRateToString(_samplerate);
				// Only these four formats skip the bit depth. For example Wav at 44100 Hz, 16 bit,
				// 2 channels shows as "WAV 44.1kHz 16bit".
				var fixedBitdepth = _format == MusicDb.FileFormat.Aiff || _format == MusicDb.FileFormat.Flac || _format == MusicDb.FileFormat.Aac || _format == MusicDb.FileFormat.Tta;
				string chanText;
				if (_channels == 1) {
					chanText = "MONO";
				} else if (_channels == 2) {
					chanText = "";
				} else if (layout != StreamChannelLayout.Unknown) {
					chanText = StreamChannelLayoutUtils.ToDisplayString(layout);
				} else {
					chanText = $"{_channels}ch";
				}

				// One bit per sample means DSD, so the bit depth is left out.
				if (_bitspersample == 1) {
					// Example: Dff at 2822400 Hz with 1 bit and 2 channels shows as "DFF DSD64".
					return $"{_format.Value.ToString().ToUpperInvariant()} {samplerateText} {chanText}".Trim(); //DSDxx, no bitspersample
				} else if (fixedBitdepth) {
					return $"{_format.Value.ToString().ToUpperInvariant()} {samplerateText} {chanText}".Trim();
				} else {
					return $"{_format.Value.ToString().ToUpperInvariant()} {samplerateText} {_bitspersample}bit {chanText}".Trim();
				}
			} else {
				// Formats not listed above, such as Dsf and Opus, show only their name.
				return _format.ToString();
			}
		}

		/// <summary>
		/// This returns the enum name as it is, while ToDisplayString upper-cases it.
		/// </summary>
		public static string ToFileFormatString(int format)
		{
			Unpack(format, out var _format, out _, out _, out _);
			if (_format == null) {
				return "Unknown";
			} else {
				return _format.Value.ToString();
			}
		}

		/// <summary>
		/// Same result as GetSampleRate: the decoded rate in Hz, or null for rate code 0 or an
		/// unknown code.
		/// </summary>
		public static int? ToSampleRate(int format)
		{
			Unpack(format, out var _, out var _samplerate, out var _, out var _);
			return _samplerate;
		}

		/// <summary>
		/// Same result as GetBitsPerSample, and null when the byte is 0.
		/// </summary>
		public static int? ToBitDepth(int format)
		{
			Unpack(format, out var _, out var _, out var _bitspersample, out var _);
			return _bitspersample;
		}

		/// <summary>
		/// Same result as GetChannels, and null when the byte is 0.
		/// </summary>
		public static int? ToChannel(int format)
		{
			Unpack(format, out var _, out var _, out var _, out var _channels);
			return _channels;
		}

		/// <summary>
		/// The keys are rates in Hz as Unpack returns them. The 44.1 kHz family of DSD rates maps
		/// to plain DSD names and the 48 kHz family maps to the "x48" names.
		/// </summary>
		public static string SampleRateToString(int? samplerate)
		{
			if (samplerate.HasValue) {
				switch (samplerate.Value) {
				case 8000: return "8kHz";
				case 11025: return "11kHz";
				case 12000: return "12kHz";
				case 16000: return "16kHz";
				case 22050: return "22kHz";
				case 24000: return "24kHz";
				case 32000: return "32kHz";
				case 44100: return "44.1kHz";
				case 48000: return "48kHz";
				case 88200: return "88.2kHz";
				case 96000: return "96kHz";
				case 176400: return "176.4kHz";
				case 192000: return "192kHz";
				case 352800: return "352.8kHz";
				case 384000: return "384kHz";
				case 705600: return "705.6kHz";
				case 768000: return "768kHz";
				case 2822400: return "DSD64";
				case 5644800: return "DSD128";
				case 11289600: return "DSD256";
				case 22579200: return "DSD512";
				case 3072000: return "DSD64x48";
				case 6144000: return "DSD128x48";
				case 12288000: return "DSD256x48";
				case 24576000: return "DSD512x48";
				}
				// Rates not listed show one decimal, for example 64000 gives "64.0kHz".
				return $"{samplerate.Value / 1000.0:0.0}kHz";
			}
			// An unknown rate gives an empty string, so callers that join text get no rate part.
			return "";
		}

		/// <summary>
		/// Returns the enum rather than its text, with null for the same cases in which
		/// ToFileFormatString returns "Unknown".
		/// </summary>
		public static MusicDb.FileFormat? GetFileFormat(int format)
		{
			Unpack(format, out var _format, out _, out _, out _);
			return _format;
		}

		public static int? GetSampleRate(int format)
		{
			Unpack(format, out var _, out var _samplerate, out var _, out var _);
			return _samplerate;
		}

		public static int? GetBitsPerSample(int format)
		{
			Unpack(format, out var _, out var _, out var _bitspersample, out var _);
			return _bitspersample;
		}

		public static int? GetChannels(int format)
		{
			Unpack(format, out var _, out var _, out var _, out var _channels);
			return _channels;
		}

		/// <summary>
		/// Layout is format in bits 24-31, a rate code in bits 16-23, bits per sample in 8-15 and
		/// channels in 0-7. A zero byte or an unknown code reads as null.
		/// </summary>
		public static void Unpack(int ifileformat, out MusicDb.FileFormat? format, out int? samplerate, out int? bitspersample, out int? channels)
		{
			// Example: 0x020B1802 splits into format code 2 (Flac), rate code 11 (96000), 0x18 (24
			// bits) and 2 channels.
			var combined = (uint)ifileformat;
			var _channels = (byte)(combined & 0xff);
			var _bitspersample = (byte)((combined >> 8) & 0xff);
			var _samplerate = (byte)((combined >> 16) & 0xff);
			var _format = (byte)((combined >> 24) & 0xff);

			// A zero byte is how Pack stores an unknown count, so it reads back as null and not as
			// zero.
			channels = _channels == 0 ? (int?)null : _channels;
			bitspersample = _bitspersample == 0 ? (int?)null : _bitspersample;
			// These rate codes are stored data and must match Pack exactly. The codes are not in
			// rate order.
			switch (_samplerate) {
			case 1: samplerate = 8000; break;
			case 2: samplerate = 11025; break;
			case 3: samplerate = 12000; break;
			case 4: samplerate = 16000; break;
			case 5: samplerate = 22050; break;
			case 6: samplerate = 24000; break;
			case 7: samplerate = 32000; break;
			case 8: samplerate = 44100; break;
			case 9: samplerate = 88200; break;
			case 10: samplerate = 48000; break;
			case 11: samplerate = 96000; break;
			case 12: samplerate = 176400; break;
			case 13: samplerate = 192000; break;
			case 14: samplerate = 352800; break;
			case 15: samplerate = 384000; break;
			case 16: samplerate = 2822400; break;
			case 17: samplerate = 5644800; break;
			case 18: samplerate = 11289600; break;
			case 19: samplerate = 22579200; break;
			case 20: samplerate = 705600; break;
			case 21: samplerate = 768000; break;
			default: samplerate = null; break;
			}
			// Codes 9 to 13 have no format and read as null, the same as 0.
			switch (_format) {
			case 1: format = MusicDb.FileFormat.Wav; break;
			case 2: format = MusicDb.FileFormat.Flac; break;
			case 3: format = MusicDb.FileFormat.Alac; break;
			case 4: format = MusicDb.FileFormat.Aiff; break;
			case 5: format = MusicDb.FileFormat.Ogg; break;
			case 6: format = MusicDb.FileFormat.Aac; break;
			case 7: format = MusicDb.FileFormat.Mp3; break;
			case 8: format = MusicDb.FileFormat.Tta; break;
			case 14: format = MusicDb.FileFormat.Dsf; break;
			case 15: format = MusicDb.FileFormat.Dff; break;
			case 16: format = MusicDb.FileFormat.Source; break;
			case 17: format = MusicDb.FileFormat.Opus; break;
			default: format = null; break;
			}
		}

		/// <summary>
		/// Rates and formats without a code are stored as 0, and so are values of 256 or more.
		/// Unpack returns all of these as null, so they do not round-trip.
		/// </summary>
		public static int Pack(MusicDb.FileFormat? format, int? samplerate, int? bitspersample, int? channels)
		{
			// Formats not in this chain, and a null format, are stored as 0.
			byte _format = (byte)(format == MusicDb.FileFormat.Wav ? 1 :
				format == MusicDb.FileFormat.Flac ? 2 :
				format == MusicDb.FileFormat.Alac ? 3 :
				format == MusicDb.FileFormat.Aiff ? 4 :
				format == MusicDb.FileFormat.Ogg ? 5 :
				format == MusicDb.FileFormat.Aac ? 6 :
				format == MusicDb.FileFormat.Mp3 ? 7 :
				format == MusicDb.FileFormat.Tta ? 8 :
				format == MusicDb.FileFormat.Dsf ? 14 :
				format == MusicDb.FileFormat.Dff ? 15 :
				format == MusicDb.FileFormat.Source ? 16 :
				format == MusicDb.FileFormat.Opus ? 17 : 0);
			// The rate has to equal a listed value exactly. For example 64000 stores code 0 and
			// reads back as null.
			byte _samplerate = (byte)(samplerate == 8000 ? 1 :
				samplerate == 11025 ? 2 :
				samplerate == 12000 ? 3 :
				samplerate == 16000 ? 4 :
				samplerate == 22050 ? 5 :
				samplerate == 24000 ? 6 :
				samplerate == 32000 ? 7 :
				samplerate == 44100 ? 8 :
				samplerate == 88200 ? 9 :
				samplerate == 48000 ? 10 :
				samplerate == 96000 ? 11 :
				samplerate == 176400 ? 12 :
				samplerate == 192000 ? 13 :
				samplerate == 352800 ? 14 :
				samplerate == 384000 ? 15 :
				samplerate == 2822400 ? 16 :
				samplerate == 5644800 ? 17 :
				samplerate == 11289600 ? 18 :
				samplerate == 22579200 ? 19 :
				samplerate == 705600 ? 20 :
				samplerate == 768000 ? 21 : 0);
			// Values above 255 do not fit the byte and are stored as 0, which reads back as
			// unknown.
			byte _bitspersample = (bitspersample == null || bitspersample.Value >= 256) ? (byte)0 : (byte)bitspersample.Value;
			byte _channels = (channels == null || channels.Value >= 256) ? (byte)0 : (byte)channels.Value;
			// A format code of 128 or more sets the sign bit, which gives a negative int.
			return (_format << 24) | (_samplerate << 16) | (_bitspersample << 8) | _channels;
		}
	}
}
