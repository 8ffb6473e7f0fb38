/*
 * Merges the three version lists of an alternate-versions object into one ranked list, using
 * _Bitrate as an estimated quality score.
 */
using System.Collections.Generic;
using System.Linq;
using Zendazo;
using QuameRio;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
	[Extension(typeof(Zalsabex.Broker.Api.AlternateAlbumVersions))]
	[ExposeProperty("library_group_versions", "LibraryGroupVersions")]
	[ExposeProperty("library_other_versions", "LibraryOtherVersions")]
	[ExposeProperty("streaming_versions", "StreamingVersions")]
	public static class brooexposure_BROKERAlternateAlbumVersions
	{
		///
		/// Get list of versions sorted by quality: Library versions go first and duplicates are pushed down to the end of the list
		/// 
		public static ListDataSource<Zalsabex.Broker.Api.AlternateAlbumVersion> property_get_by_quality(Zalsabex.Broker.Api.AlternateAlbumVersions o)
		{
			// Concatenation order is group, other, streaming; LINQ ordering is stable, so versions
			// tied on every key keep that order.
			var all = new List<Zalsabex.Broker.Api.AlternateAlbumVersion>();
			if (o.LibraryGroupVersions != null) all.AddRange(o.LibraryGroupVersions);
			if (o.LibraryOtherVersions != null) all.AddRange(o.LibraryOtherVersions);
			if (o.StreamingVersions != null) all.AddRange(o.StreamingVersions);

			// Versions without an album are dropped. Keys in turn: library albums first,
			// non-duplicates before duplicates, formats with MQASampleRate set first, higher
			// estimated bitrate, higher MQASampleRate, then explicit versions first.
			var sorted = all
				.Where(v => v.Album != null)
				.OrderByDescending(v => v.Album.LibraryAlbumId != null)
				.ThenBy(v => v.Album.IsDuplicate)
				.ThenByDescending(v => v.Album.AlbumFormat?.MQASampleRate != null)
				.ThenByDescending(v => _Bitrate(v.Album.AlbumFormat))
				.ThenByDescending(v => v.Album.AlbumFormat?.MQASampleRate ?? 0)
				.ThenByDescending(v => v.Album.ContainsExplicitContent);

			return new ListDataSource<Zalsabex.Broker.Api.AlternateAlbumVersion>(sorted);
		}

		/// <summary>
		/// Estimates bitrate: a null format gives 0, a set MQASampleRate gives a fixed 1728000, a
		/// known rate and depth give their product (48000 × 24 = 1152000), and otherwise a fixed
		/// 705600.
		/// </summary>
		private static int _Bitrate(Zalsabex.Broker.Api.AlbumFormat f)
		{
			if (f == null)
				return 0;

			if (f.MQASampleRate != null)
				return 2304000 * 3 / 4 /* account for 75% MQA compression efficiency */;
			else if (f.SampleRate != null && f.BitsPerSample != null)
				return f.SampleRate.Value * f.BitsPerSample.Value;
			else
				return 1411200 / 2 /* account for ~2-to-1 FLAC compression */;
		}
	}
}
