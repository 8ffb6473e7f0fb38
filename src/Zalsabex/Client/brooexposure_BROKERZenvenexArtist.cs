/*
 * Maps five properties by attribute and adds avatar, photo and name getters that return null when
 * no Artist is linked.
 */
using Zendazo;
using QuameRio;
using Zalsabex.Broker.Api;
using Zalsabex.Client;

namespace Zalsabex.Client {
	/// <summary>
	/// Script-facing extension of ZenvenexArtist; the extra getters read through the linked Artist,
	/// which may be null.
	/// </summary>
	[ExtensionAttribute(typeof(ZenvenexArtist))]
	[ExposePropertyAttribute("artist_id", "ArtistId")]
	[ExposePropertyAttribute("num_shows", "NumShows")]
	[ExposePropertyAttribute("num_albums", "NumAlbums")]
	[ExposePropertyAttribute("artist_name", "ArtistName")]
	[ExposePropertyAttribute("artist", "Artist")]
	public static class brooexposure_BROKERZenvenexArtist
	{
		/// <summary>
		/// The value is returned as object, so scripts receive whatever Avatar holds.
		/// </summary>
		public static object property_get_avatar(ZenvenexArtist o)
		{
			return o.Artist?.Avatar;
		}
		
		public static object property_get_photo(ZenvenexArtist o)
		{
			return o.Artist?.Photo;
		}
		
		public static string property_get_name(ZenvenexArtist o)
		{
			if(o.Artist == null)
			{
				return null;
			}
			
			// The name is looked up through the shared RootBase instance's localization service
			// instead of being read directly from the Artist.
			return RootBase.Instance.Localization.GetLocalizedPerformerName(o.Artist);
		}
	}
}
