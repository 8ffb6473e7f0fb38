/*
 * Turns TIDAL identifier strings into Sooid values, each kind of object (track, album, playlist,
 * mix, user, performer) wrapped with its own fixed number. It also turns them into long ids by
 * passing that Sooid to TinySooid.Get.
 */
using Zalsabex.Broker.Api;
using Zalsabex.Tidal;

namespace Zalsabex.Broker.Tidal
{
	public static class TidalUtils
	{
		public static Sooid ToTidalTrackSooid( this string s) => new Sooid( 168, s );
		public static Sooid ToTidalAlbumSooid( this string s) => new Sooid( 166, s );
		public static Sooid ToTidalPlaylistSooid( this string s ) => new Sooid( 169, s );
		public static Sooid ToTidalMixSooid( this string s ) => new Sooid( 165, s );
		public static Sooid ToTidalUserSooid( this string s ) => new Sooid( 170, s );
		public static Sooid ToTidalPerformerSooid( this string s) => new Sooid( 167, s );

		/// <summary>
		/// Each long variant builds the matching Sooid first, so both forms for one string and kind
		/// stay consistent.
		/// </summary>
		public static long ToTidalTrackId(this string s) => TinySooid.Get( s.ToTidalTrackSooid() );
		public static long ToTidalAlbumId(this string s) => TinySooid.Get( s.ToTidalAlbumSooid() );
		public static long ToTidalPlaylistId(this string s) => TinySooid.Get( s.ToTidalPlaylistSooid() );
		public static long ToTidalMixId(this string s) => TinySooid.Get( s.ToTidalMixSooid() );
		public static long ToTidalUserId(this string s) => TinySooid.Get( s.ToTidalUserSooid() );
		public static long ToTidalPerformerId(this string s) => TinySooid.Get( s.ToTidalPerformerSooid() );
	}
}
