/*
 * Routes a mobile request to the module's API methods through a per-request scope object. The
 * scope captures the module, the transaction and the request path once. Every handler has the same
 * (body, keypair) signature, so a route table can hold them uniformly and invoke whichever one
 * matched. Handlers only forward: page and browser handlers pass the body, and item handlers also
 * pass the tail of the path after their fixed prefix.
 */
using System;
using System.Threading.Tasks;
using Zalsabex.ServiceProxies.MelveTro;
using Base;
using Zalsabex.Http;
using Zalsabex.Concurrency;

namespace Zalsabex.Broker.Mobile
{
	public partial class Module : SharedObject<Module, MobileThread>, Zalsabex.Broker.Api.Mobile
	{
		/// <summary>
		/// One request's routing state: HandleRequest creates a scope per request, and each route
		/// hands Authorize one of the scope's handlers, which calls the module's API method with
		/// the request's transaction and, for path routes, the part of the path after the prefix.
		/// </summary>
		private sealed partial class RequestScope
		{
			/// <summary>
			/// Module whose API methods every handler forwards to.
			/// </summary>
			private readonly Module oep;
			/// <summary>
			/// Passed as the first argument of every API call, so results go back on the request
			/// this scope was created for.
			/// </summary>
			private readonly HttpTransaction tx;
			/// <summary>
			/// Full request path. Only the prefix handlers read it, and each one drops exactly the
			/// length of its own prefix.
			/// </summary>
			private readonly string path;

			/// <summary>
			/// Stores the three values unchanged; nothing is computed until a handler runs.
			/// </summary>
			internal RequestScope(Module oep, HttpTransaction tx, string path)
			{
				this.oep = oep;
				this.tx = tx;
				this.path = path;
			}

			/// <summary>
			/// The API method takes its arguments in the order keypair then body, so this handler
			/// swaps them relative to its own signature.
			/// </summary>
			internal Task Hello(JDictionary body, KeypairResponse kp)
			{
				return oep.API_hello(tx, kp, body);
			}

			/// <summary>
			/// The body is accepted only to fit the shared handler shape and is not passed on.
			/// </summary>
			internal Task Profiles(JDictionary body, KeypairResponse kp)
			{
				return oep.API_profiles(tx, kp);
			}

			/// <summary>
			/// Like the other page handlers, this forwards (tx, kp, body) unchanged and returns the
			/// API method's task directly, without awaiting it.
			/// </summary>
			internal Task Albums(JDictionary body, KeypairResponse kp)
			{
				return oep.API_pages_album(tx, kp, body);
			}

			internal Task Show(JDictionary body, KeypairResponse kp)
			{
				return oep.API_pages_show(tx, kp, body);
			}

			internal Task Artist(JDictionary body, KeypairResponse kp)
			{
				return oep.API_pages_artist(tx, kp, body);
			}

			internal Task Search(JDictionary body, KeypairResponse kp)
			{
				return oep.API_pages_search(tx, kp, body);
			}

			internal Task SearchLanding(JDictionary body, KeypairResponse kp)
			{
				return oep.API_pages_searchlanding(tx, kp, body);
			}

			internal Task InstantSearch(JDictionary body, KeypairResponse kp)
			{
				return oep.API_pages_instantsearch(tx, kp, body);
			}

			internal Task Mix(JDictionary body, KeypairResponse kp)
			{
				return oep.API_pages_mix(tx, kp, body);
			}

			internal Task Playlist(JDictionary body, KeypairResponse kp)
			{
				return oep.API_pages_playlist(tx, kp, body);
			}

			internal Task FolderBrowser(JDictionary body, KeypairResponse kp)
			{
				return oep.API_pages_folderbrowser(tx, kp, body);
			}

			internal Task FolderItems(JDictionary body, KeypairResponse kp)
			{
				return oep.API_pages_folderdetails(tx, kp, body);
			}

			internal Task Station(JDictionary body, KeypairResponse kp)
			{
				return oep.API_pages_station(tx, kp, body);
			}

			internal Task Genre(JDictionary body, KeypairResponse kp)
			{
				return oep.API_pages_genre(tx, kp, body);
			}

			internal Task QobuzLandingPage(JDictionary body, KeypairResponse kp)
			{
				return oep.API_pages_qobuzlanding(tx, kp, body);
			}

			internal Task TidalLandingPage(JDictionary body, KeypairResponse kp)
			{
				return oep.API_pages_tidallanding(tx, kp, body);
			}

			internal Task TidalLandingPageGenreBrowser(JDictionary body, KeypairResponse kp)
			{
				return oep.API_pages_tidallanding_genre(tx, kp, body);
			}

			internal Task TidalLandingPageMoodBrowser(JDictionary body, KeypairResponse kp)
			{
				return oep.API_pages_tidallanding_mood(tx, kp, body);
			}

			internal Task TidalGetMixes(JDictionary body, KeypairResponse kp)
			{
				// Substring removes the prefix by length alone. The prefix is 13 characters, so
				// "/tidal/mixes/abc" becomes "abc". The path is not checked here, so the route
				// must already have matched this prefix; a shorter path makes Substring throw
				// ArgumentOutOfRangeException.
				return oep.API_tidal_mixes(tx, kp, body, path.Substring("/tidal/mixes/".Length));
			}

			internal Task TidalGetPlaylist(JDictionary body, KeypairResponse kp)
			{
				return oep.API_tidal_playlists(tx, kp, body, path.Substring("/tidal/playlists/".Length));
			}

			internal Task TidalGetAlbum(JDictionary body, KeypairResponse kp)
			{
				// "/tidal/albums/" is 14 characters, so "/tidal/albums/123" yields "123". A path
				// that ends exactly at the prefix yields an empty string.
				return oep.API_tidal_albums(tx, kp, body, path.Substring("/tidal/albums/".Length));
			}

			internal Task TidalGetTracks(JDictionary body, KeypairResponse kp)
			{
				return oep.API_tidal_tracks(tx, kp, body, path.Substring("/tidal/tracks/".Length));
			}

			internal Task TidalGetGenrePlaylists(JDictionary body, KeypairResponse kp)
			{
				// The whole 23-character prefix is dropped at once, so
				// "/tidal/genre/playlists/pop" yields "pop". The route must therefore have matched
				// the full genre prefix, not just "/tidal/".
				return oep.API_tidal_genre_playlists(tx, kp, body, path.Substring("/tidal/genre/playlists/".Length));
			}

			internal Task TidalGetGenreAlbums(JDictionary body, KeypairResponse kp)
			{
				return oep.API_tidal_genre_albums(tx, kp, body, path.Substring("/tidal/genre/albums/".Length));
			}

			internal Task TidalGetGenreTracks(JDictionary body, KeypairResponse kp)
			{
				return oep.API_tidal_genre_tracks(tx, kp, body, path.Substring("/tidal/genre/tracks/".Length));
			}

			internal Task KkboxLandingPage(JDictionary body, KeypairResponse kp)
			{
				return oep.API_pages_kkboxlanding(tx, kp, body);
			}

			internal Task KkboxGetPlaylist(JDictionary body, KeypairResponse kp)
			{
				// The same length-based stripping applies here, with a prefix of 17 characters.
				return oep.API_kkbox_playlists(tx, kp, body, path.Substring("/kkbox/playlists/".Length));
			}

			internal Task KkboxGetAlbum(JDictionary body, KeypairResponse kp)
			{
				return oep.API_kkbox_albums(tx, kp, body, path.Substring("/kkbox/albums/".Length));
			}

			internal Task KkboxGetTracks(JDictionary body, KeypairResponse kp)
			{
				// "/kkbox/tracks/7" yields "7". Any text after the prefix, including further
				// slashes, is passed through as-is.
				return oep.API_kkbox_tracks(tx, kp, body, path.Substring("/kkbox/tracks/".Length));
			}

			internal Task QobuzGetAlbum(JDictionary body, KeypairResponse kp)
			{
				return oep.API_qobuz_albums(tx, kp, body, path.Substring("/qobuz/albums/".Length));
			}

			internal Task QobuzGetPlaylist(JDictionary body, KeypairResponse kp)
			{
				return oep.API_qobuz_playlists(tx, kp, body, path.Substring("/qobuz/playlists/".Length));
			}

			internal Task QobuzGetArtist(JDictionary body, KeypairResponse kp)
			{
				// "/qobuz/artists/" is 15 characters, so "/qobuz/artists/42" yields "42".
				return oep.API_qobuz_artists(tx, kp, body, path.Substring("/qobuz/artists/".Length));
			}

			internal Task QobuzGetTracks(JDictionary body, KeypairResponse kp)
			{
				return oep.API_qobuz_tracks(tx, kp, body, path.Substring("/qobuz/tracks/".Length));
			}

			internal Task ZenvenexLandingPage(JDictionary body, KeypairResponse kp)
			{
				return oep.API_pages_nugslanding(tx, kp, body);
			}

			/// <summary>
			/// The handlers from here on take no path segment; they forward only the transaction,
			/// the keypair and the body.
			/// </summary>
			internal Task Home(JDictionary body, KeypairResponse kp)
			{
				return oep.API_pages_home(tx, kp, body);
			}

			internal Task Composition(JDictionary body, KeypairResponse kp)
			{
				return oep.API_pages_composition(tx, kp, body);
			}

			internal Task GenreBrowser(JDictionary body, KeypairResponse kp)
			{
				return oep.API_pages_genrebrowser(tx, kp, body);
			}

			internal Task StationBrowser(JDictionary body, KeypairResponse kp)
			{
				return oep.API_pages_stationbrowser(tx, kp, body);
			}

			internal Task LiveRadioBrowse(JDictionary body, KeypairResponse kp)
			{
				return oep.API_pages_liveradio(tx, kp, body);
			}

			internal Task AlbumBrowser(JDictionary body, KeypairResponse kp)
			{
				return oep.API_pages_albumbrowser(tx, kp, body);
			}

			internal Task TrackBrowser(JDictionary body, KeypairResponse kp)
			{
				return oep.API_pages_trackbrowser(tx, kp, body);
			}

			internal Task ArtistBrowser(JDictionary body, KeypairResponse kp)
			{
				return oep.API_pages_artistbrowser(tx, kp, body);
			}

			internal Task ComposerBrowser(JDictionary body, KeypairResponse kp)
			{
				return oep.API_pages_composerbrowser(tx, kp, body);
			}

			internal Task CompositionBrowser(JDictionary body, KeypairResponse kp)
			{
				return oep.API_pages_compositionbrowser(tx, kp, body);
			}

			/// <summary>
			/// The focus handlers target the API_focus_ methods, again with the body passed through
			/// unchanged and no path segment.
			/// </summary>
			internal Task FocusAlbumBrowser(JDictionary body, KeypairResponse kp)
			{
				return oep.API_focus_albumbrowser(tx, kp, body);
			}

			internal Task FocusAlbumBrowserArtists(JDictionary body, KeypairResponse kp)
			{
				return oep.API_focus_albumbrowser_artists(tx, kp, body);
			}

			internal Task FocusAlbumBrowserLabels(JDictionary body, KeypairResponse kp)
			{
				return oep.API_focus_albumbrowser_labels(tx, kp, body);
			}

			internal Task FocusTrackBrowser(JDictionary body, KeypairResponse kp)
			{
				return oep.API_focus_trackbrowser(tx, kp, body);
			}

			internal Task FocusTrackBrowserArtists(JDictionary body, KeypairResponse kp)
			{
				return oep.API_focus_trackbrowser_artists(tx, kp, body);
			}

			internal Task FocusArtistBrowser(JDictionary body, KeypairResponse kp)
			{
				return oep.API_focus_artistbrowser(tx, kp, body);
			}
		}
	}
}
