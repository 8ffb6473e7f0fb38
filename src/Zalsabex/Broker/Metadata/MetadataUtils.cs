/*
 * Matches a filter regex against the keys of metadata works, tracks, performers and albums, and
 * turns audio formats into short display text. GenerateKeyTextFilter builds the regex once, and
 * callers pass it to the MatchKeyTextFilter overloads. Each overload tests the entity's filter
 * keys in a fixed order and stops at the first match. MetadataTrackFormat decides which formats
 * count as lossless and builds a string from format, sample rate, bit depth and MQA rate.
 * MetadataAlbumFormat wraps a service album format behind AlbumFormat and uses that string builder
 * for its FormatString.
 */
using System.Text.RegularExpressions;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Music;

namespace Zalsabex.Broker.Metadata
{
	public static class MetadataUtils
	{
		/// <summary>
		/// Passes true as the helper's second argument; callers reuse the returned Regex across the
		/// MatchKeyTextFilter overloads below.
		/// </summary>
		public static Regex GenerateKeyTextFilter(string textfilter)
		{
			return Zalsabex.TextFilterHelper.GenerateKeyTextFilter(textfilter, true);
		}
		public static bool MatchKeyTextFilter(Regex keytextfilter, string any_string)
		{
			return Zalsabex.TextFilterHelper.MatchKeyTextFilter(keytextfilter, any_string);
		}

		/// <summary>
		/// Tries the work's own key first, then each composer's key computed for env, then a filter
		/// key made from the instrumentation's display string. The first match returns true, so
		/// later keys are never computed.
		/// </summary>
		public static bool MatchKeyTextFilter(Regex keytextfilter, MetadataWorkLite work, SortEnv env)
		{
			if (Zalsabex.TextFilterHelper.MatchKeyTextFilterFast(keytextfilter, work.FilterKey))
				return true;

			foreach (MetadataPerformerLite performer_lite in work.Composers)
			{
				if (Zalsabex.TextFilterHelper.MatchKeyTextFilterFast(keytextfilter, performer_lite.GetFilterKey(env)))
					return true;
			}

			// Instrumentation is optional; without it a work can match only on its own key or its
			// composers.
			if (work.InternalInstrumentation != null)
			{
				if (Zalsabex.TextFilterHelper.MatchKeyTextFilterFast(keytextfilter, Zalsabex.KeyNameHelper.DefaultFilterKey(work.InternalInstrumentation.ToDisplayString(), true)))
					return true;
			}

			return false;
		}

		/// <summary>
		/// Checks the track key, then its album key, then the album's performed-by key unless
		/// textfilterignoresmainperformer is set.
		/// </summary>
		public static bool MatchKeyTextFilter(Regex keytextfilter, MetadataTrackLite track, SortEnv env, bool textfilterignoresmainperformer = false)
		{
			if (Zalsabex.TextFilterHelper.MatchKeyTextFilterFast(keytextfilter, track.FilterKey))
				return true;

			if (Zalsabex.TextFilterHelper.MatchKeyTextFilterFast(keytextfilter, track.Album.GetFilterKey(env)))
				return true;

			if (!textfilterignoresmainperformer && Zalsabex.TextFilterHelper.MatchKeyTextFilterFast(keytextfilter, track.Album.GetPerformedByFilterKey(env)))
				return true;

			return false;
		}

		/// <summary>
		/// Uses the plain MatchKeyTextFilter rather than the Fast variant used for works and
		/// tracks.
		/// </summary>
		public static bool MatchKeyTextFilter(Regex keytextfilter, MetadataPerformerLite performer, SortEnv env)
		{
			return Zalsabex.TextFilterHelper.MatchKeyTextFilter(keytextfilter, performer.GetFilterKey(env));
		}

		/// <summary>
		/// Matches on either the album's own key or its performed-by key; || skips computing the
		/// second key when the first already matches.
		/// </summary>
		public static bool MatchKeyTextFilter(Regex keytextfilter, MetadataAlbumLite album, SortEnv env)
		{
			return
				Zalsabex.TextFilterHelper.MatchKeyTextFilter(keytextfilter, album.GetFilterKey(env)) ||
				Zalsabex.TextFilterHelper.MatchKeyTextFilter(keytextfilter, album.GetPerformedByFilterKey(env));
		}
	}

	public static class MetadataTrackFormat
	{
		/// <summary>
		/// A null format is never lossless; only the six listed enum values return true, and every
		/// other value falls through to false.
		/// </summary>
		public static bool IsLossless(FileFormat? fileformat)
		{
			if (fileformat != null)
			{
				switch (fileformat.GetValueOrDefault())
				{
					case FileFormat.Alac:
						return true;
					case FileFormat.Flac:
						return true;
					case FileFormat.Wav:
						return true;
					case FileFormat.Dsf:
						return true;
					case FileFormat.Aiff:
						return true;
					case FileFormat.Dff:
						return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Case is ignored through ToLowerInvariant, so "FLAC" and "flac" both match; fileformat
		/// must not be null, since the call is made on it.
		/// </summary>
		public static bool IsLossless(string fileformat)
		{
			switch (fileformat.ToLowerInvariant())
			{
				case "dsf":
					return true;
				case "dff":
					return true;
				case "flac":
					return true;
				case "wav":
					return true;
				case "aiff":
					return true;
				case "alac":
					return true;
				default:
					return false;
			}
		}

		public static string? ToFormatString(this MetadataAlbumFormat af)
		{
			if (af == null)
				return null;

			// The MQA suffix appears only when an original MQA sample rate is present.
			var mqaStr = af.MQASampleRate != null ? $", MQA {Zalsabex.Broker.Music.TinyFileFormat.SampleRateToString(af.MQASampleRate)}" : "";
			// Bit depth is appended only for lossless formats, so Flac with 24 bits gets " 24bit"
			// and a lossy format gets nothing.
			var bitsStr = IsLossless(af.Format) ? $" {af.BitsPerSample}bit" : "";

			return $"{af.Format.ToString().ToUpperInvariant()} {Zalsabex.Broker.Music.TinyFileFormat.SampleRateToString(af.SampleRate)}{bitsStr}{mqaStr}";
		}

		public static string? ToFormatString(this Zalsabex.ServiceProxies.MetadataService2.TrackFormat tf)
		{
			if (tf == null)
				return null;

			var mqaStr = tf.mqaOriginalSampleRate != null ? $", MQA {Zalsabex.Broker.Music.TinyFileFormat.SampleRateToString(tf.mqaOriginalSampleRate)}" : "";
			// Same layout as the album version, but the format is the service's raw string and
			// losslessness is judged by the string overload.
			var bitsStr = IsLossless(tf.format) ? $" {tf.bitsPerSample}bit" : "";

			return $"{tf.format.ToUpperInvariant()} {Zalsabex.Broker.Music.TinyFileFormat.SampleRateToString(tf.sampleRate)}{bitsStr}{mqaStr}";

		}
	}

	/// <summary>
	/// Adapter over a service AlbumFormat; each property reads the wrapped object on every access,
	/// so nothing is cached.
	/// </summary>
	public class MetadataAlbumFormat : AlbumFormat
	{
		readonly Zalsabex.ServiceProxies.MetadataService2.AlbumFormat _format;

		public MetadataAlbumFormat(Zalsabex.ServiceProxies.MetadataService2.AlbumFormat format)
		{
			_format = format;
		}

		public bool IsMixed => _format.isMixed;
		/// <summary>
		/// Always reported as streaming, whatever the wrapped format says.
		/// </summary>
		public bool IsStreaming => true;
		public int? MQASampleRate => _format.mqaOriginalSampleRate;
		public FileFormat? Format
		{
			get
			{
				// Parses the service's format text on every read; any parse exception becomes
				// null, which IsLossless then treats as not lossless.
				try
				{
					return Base.Utils.Parse<FileFormat>(_format.format);
				}
				catch
				{
					return null;
				}
			}
		}
		public int? SampleRate => _format.sampleRate;
		public int? BitsPerSample => _format.bitsPerSample;
		public int? Channels => _format.channels;
		/// <summary>
		/// This source supplies no channel layout or lossy bit rate, so both are always null.
		/// </summary>
		public string? ChannelLayout => null;
		public int? LossyBitRate => null;
		public string? FormatString => this.ToFormatString();
	}
}
