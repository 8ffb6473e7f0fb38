/*
 * Orders album and track versions so that the preferred one sorts first; a negative result means
 * the first argument ranks earlier. The two album comparers apply the same tests in a different
 * order of precedence. The first tests library membership and duplicates first, then ALAC format,
 * a bitrate estimate, MQA sample rate and explicit content. The library-last variant runs the
 * format and bitrate tests first and uses library membership and duplicates only as final
 * tie-breaks. The track comparers delegate to an album comparer on each track's Album, and the
 * library-last track comparer first puts playable tracks ahead.
 */
using System.Collections.Generic;
using Eldelin.Broker.Api;
using Eldelin.Broker.Music;

namespace Eldelin.Broker
{

	class AlbumLiteQualityComparer : IComparer<AlbumLite>
	{
		public static AlbumLiteQualityComparer Instance = new AlbumLiteQualityComparer();

		public int Compare(AlbumLite a, AlbumLite b)
		{
			// Estimates a quality figure per album. No format gives 0, any MQA rate gives the
			// fixed 1728000, and otherwise it is sample rate times bits per sample, falling back
			// to 705600 when either is missing. For example, 96000 × 24 = 2304000 outranks the MQA
			// figure, while 44100 × 24 = 1058400 does not.
			int GetBitrate(AlbumLite alb)
			{
				var fmt = alb.AlbumFormat;

				if (fmt == null)
				{
					return 0;
				}

				if (fmt.MQASampleRate != null)
				{
					return 1728000;
				}

				if (fmt.SampleRate != null)
				{
					if (fmt.BitsPerSample != null)
					{
						return fmt.SampleRate.Value * fmt.BitsPerSample.Value;
					}
				}

				return 705600;
			}

			{
				// Library albums win before any format test, so a library copy outranks a
				// higher-quality non-library version.
				var xlibrary = a is LibraryAlbum;
				var ylibrary = b is LibraryAlbum;

				if (xlibrary && !ylibrary)
				{
					return -1;
				}

				if (ylibrary && !xlibrary)
				{
					return +1;
				}
			}

			{
				// Non-duplicates rank ahead of duplicates; two albums that are both duplicates, or
				// both not, fall through.
				var xdup = a.IsDuplicate;
				var ydup = b.IsDuplicate;

				if (!xdup && ydup)
				{
					return -1;
				}

				if (!ydup && xdup)
				{
					return +1;
				}
			}

			// ALAC outranks every bitrate; a missing format counts as not ALAC.
			var xalac = a.AlbumFormat != null && (a.AlbumFormat.Format == FileFormat.M4A_ALAC);
			var yalac = b.AlbumFormat != null && (b.AlbumFormat.Format == FileFormat.M4A_ALAC);

			if (xalac && !yalac)
			{
				return -1;
			}

			if (yalac && !xalac)
			{
				return +1;
			}

			// Higher estimate first; two MQA albums always tie here because both get the same
			// fixed figure.
			var xbr = GetBitrate(a);
			var ybr = GetBitrate(b);

			if (xbr > ybr)
			{
				return -1;
			}

			if (xbr < ybr)
			{
				return +1;
			}

			// Breaks the MQA tie: only when both albums carry an MQA sample rate does the higher
			// rate rank first.
			if (a.AlbumFormat != null)
			{
				if (a.AlbumFormat.MQASampleRate != null)
				{
					if (b.AlbumFormat != null)
					{
						if (b.AlbumFormat.MQASampleRate != null)
						{
							if (a.AlbumFormat.MQASampleRate > b.AlbumFormat.MQASampleRate)
							{
								return -1;
							}
							if (b.AlbumFormat.MQASampleRate > a.AlbumFormat.MQASampleRate)
							{
								return +1;
							}
						}
					}
				}
			}

			// Among otherwise equal versions, the explicit one ranks first.
			if (a.ContainsExplicitContent && !b.ContainsExplicitContent)
			{
				return -1;
			}

			if (b.ContainsExplicitContent && !a.ContainsExplicitContent)
			{
				return +1;
			}

			return 0;
		}
	}

	class TrackLiteQualityComparer : IComparer<TrackLite>
	{
		public static TrackLiteQualityComparer Instance = new TrackLiteQualityComparer();

		public int Compare(TrackLite at, TrackLite bt)
		{
			// Only the albums are compared, so two tracks from equally ranked albums compare as 0.
			return AlbumLiteQualityComparer.Instance.Compare(at.Album, bt.Album);
		}
	}

	/// <summary>
	/// Same tests as AlbumLiteQualityComparer, but library membership and duplicates only break
	/// ties left after format, bitrate, MQA and explicit content.
	/// </summary>
	class AlbumLiteLibraryLastQualityComparer : IComparer<AlbumLite>
	{
		public static AlbumLiteLibraryLastQualityComparer Instance = new AlbumLiteLibraryLastQualityComparer();

		public int Compare(AlbumLite a, AlbumLite b)
		{
			int GetBitrate(AlbumLite alb)
			{
				var fmt = alb.AlbumFormat;

				if (fmt == null)
				{
					return 0;
				}

				if (fmt.MQASampleRate != null)
				{
					return 1728000;
				}

				if (fmt.SampleRate != null)
				{
					if (fmt.BitsPerSample != null)
					{
						return fmt.SampleRate.Value * fmt.BitsPerSample.Value;
					}
				}

				return 705600;
			}

			var xalac = a.AlbumFormat != null && (a.AlbumFormat.Format == FileFormat.M4A_ALAC);
			var yalac = b.AlbumFormat != null && (b.AlbumFormat.Format == FileFormat.M4A_ALAC);

			if (xalac && !yalac)
			{
				return -1;
			}

			if (yalac && !xalac)
			{
				return +1;
			}

			var xbr = GetBitrate(a);
			var ybr = GetBitrate(b);

			if (xbr > ybr)
			{
				return -1;
			}

			if (xbr < ybr)
			{
				return +1;
			}

			if (a.AlbumFormat != null)
			{
				if (a.AlbumFormat.MQASampleRate != null)
				{
					if (b.AlbumFormat != null)
					{
						if (b.AlbumFormat.MQASampleRate != null)
						{
							if (a.AlbumFormat.MQASampleRate > b.AlbumFormat.MQASampleRate)
							{
								return -1;
							}
							if (b.AlbumFormat.MQASampleRate > a.AlbumFormat.MQASampleRate)
							{
								return +1;
							}
						}
					}
				}
			}

			if (a.ContainsExplicitContent && !b.ContainsExplicitContent)
			{
				return -1;
			}

			if (b.ContainsExplicitContent && !a.ContainsExplicitContent)
			{
				return +1;
			}

			{
				// Only reached when every quality test above tied.
				var xlibrary = a is LibraryAlbum;
				var ylibrary = b is LibraryAlbum;

				if (xlibrary && !ylibrary)
				{
					return -1;
				}

				if (ylibrary && !xlibrary)
				{
					return +1;
				}
			}

			{
				var xdup = a.IsDuplicate;
				var ydup = b.IsDuplicate;

				if (!xdup && ydup)
				{
					return -1;
				}

				if (!ydup && xdup)
				{
					return +1;
				}
			}

			return 0;
		}
	}

	class TrackLiteLibraryLastQualityComparer : IComparer<TrackLite>
	{
		public static TrackLiteLibraryLastQualityComparer Instance = new TrackLiteLibraryLastQualityComparer();

		public int Compare(TrackLite at, TrackLite bt)
		{
			// Playability outranks all album quality, so an unplayable track never sorts ahead of
			// a playable one.
			if (at.IsPlayable && !bt.IsPlayable)
			{
				return -1;
			}

			if (bt.IsPlayable && !at.IsPlayable)
			{
				return +1;
			}

			return AlbumLiteLibraryLastQualityComparer.Instance.Compare(at.Album, bt.Album);
		}
	}
}
