/*
 * Adds per-service availability flags to an alternate album version, each delegating to _On with
 * one MediaSource value.
 */
using System.Linq;
using Zendazo;

namespace Zalsabex.Client.Models
{
	[Extension(typeof(Zalsabex.Broker.Api.AlternateAlbumVersion))]
	[ExposeProperty("version", "Version")]
	[ExposeProperty("album", "Album")]
	[ExposeProperty("track_count", "TrackCount")]
	[ExposeProperty("formats", "Formats")]
	[ExposeProperty("content_sources", "ContentSources")]
	[ExposeProperty("content_locations", "ContentLocations")]
	public static class brooexposure_BROKERAlternateAlbumVersion
	{
		public static bool property_get_on_tidal(Zalsabex.Broker.Api.AlternateAlbumVersion o)
		{
			return _On(o, Broker.Api.MediaSource.Tidal);
		}

		public static bool property_get_on_qobuz(Zalsabex.Broker.Api.AlternateAlbumVersion o)
		{
			return _On(o, Broker.Api.MediaSource.Qobuz);
		}

		public static bool property_get_on_kkbox(Zalsabex.Broker.Api.AlternateAlbumVersion o)
		{
			return _On(o, Broker.Api.MediaSource.KKBox);
		}

		/// <summary>
		/// True if the linked album's ContentSource has flag s or any entry of ContentSources has
		/// it; a null Album or null ContentSources skips that half, so both null yields false.
		/// </summary>
		private static bool _On(Zalsabex.Broker.Api.AlternateAlbumVersion o, Zalsabex.Broker.Api.MediaSource s)
		{
			return (o.Album != null && o.Album.ContentSource.HasFlag(s))
				|| (o.ContentSources != null && o.ContentSources.Any(x => x.HasFlag(s)));
		}
	}
}
