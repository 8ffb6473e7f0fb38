/*
 * Adapts incoming mobile requests to the service proxy held in oep, with one method per endpoint,
 * passing along the scope's tx and the caller's KeypairResponse. Every method takes (body, kp) and
 * returns a Task, so any one of them fits a handler of that shape. The browse, focus and other
 * body-driven methods forward the JSON body unchanged. The object and show methods take an
 * identifier from the request path by removing a fixed prefix, and the V2 variants also pass the
 * body along.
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
		private sealed partial class RequestScope
		{
			/// <summary>
			/// Focus methods hand the whole body to the proxy and read nothing from path, so all
			/// their parameters must arrive in the JSON.
			/// </summary>
			internal Task FocusArtistBrowserCountries(JDictionary body, KeypairResponse kp)
			{
				return oep.API_focus_artistbrowser_countries(tx, kp, body);
			}

			internal Task FocusComposerBrowser(JDictionary body, KeypairResponse kp)
			{
				return oep.API_focus_composerbrowser(tx, kp, body);
			}

			internal Task FocusComposerBrowserCountries(JDictionary body, KeypairResponse kp)
			{
				return oep.API_focus_composerbrowser_countries(tx, kp, body);
			}

			internal Task FocusComposerBrowserBirthplaces(JDictionary body, KeypairResponse kp)
			{
				return oep.API_focus_composerbrowser_birthplaces(tx, kp, body);
			}

			internal Task FocusComposerBrowserDeathplaces(JDictionary body, KeypairResponse kp)
			{
				return oep.API_focus_composerbrowser_deathplaces(tx, kp, body);
			}

			internal Task FocusCompositionBrowser(JDictionary body, KeypairResponse kp)
			{
				return oep.API_focus_compositionbrowser(tx, kp, body);
			}

			internal Task FocusCompositionBrowserInstrumentations(JDictionary body, KeypairResponse kp)
			{
				return oep.API_focus_compositionbrowser_instrumentations(tx, kp, body);
			}

			internal Task FocusCompositionBrowserForms(JDictionary body, KeypairResponse kp)
			{
				return oep.API_focus_compositionbrowser_forms(tx, kp, body);
			}

			internal Task FocusCompositionBrowserComposers(JDictionary body, KeypairResponse kp)
			{
				return oep.API_focus_compositionbrowser_composers(tx, kp, body);
			}

			/// <summary>
			/// Browse methods forward the body as is, and the proxy call decides what comes back.
			/// </summary>
			internal Task BrowseArtistAlbums(JDictionary body, KeypairResponse kp)
			{
				return oep.API_browse_artist_albums(tx, kp, body);
			}

			internal Task BrowseArtistShows(JDictionary body, KeypairResponse kp)
			{
				return oep.API_browse_artist_shows(tx, kp, body);
			}

			internal Task BrowseArtistRecordings(JDictionary body, KeypairResponse kp)
			{
				return oep.API_browse_artist_recordings(tx, kp, body);
			}

			internal Task BrowseArtistCompositions(JDictionary body, KeypairResponse kp)
			{
				return oep.API_browse_artist_compositions(tx, kp, body);
			}

			internal Task BrowseCompositionAlbums(JDictionary body, KeypairResponse kp)
			{
				return oep.API_browse_composition_albums(tx, kp, body);
			}

			internal Task BrowseCompositionRecordings(JDictionary body, KeypairResponse kp)
			{
				return oep.API_browse_composition_recordings(tx, kp, body);
			}

			/// <summary>
			/// Sync, download, metadata, match, voice-search and link-resolve calls take only the
			/// body and ignore path.
			/// </summary>
			internal Task Sync(JDictionary body, KeypairResponse kp)
			{
				return oep.API_sync(tx, kp, body);
			}

			internal Task DownloadSmart(JDictionary body, KeypairResponse kp)
			{
				return oep.API_download_smart(tx, kp, body);
			}

			internal Task Metadata(JDictionary body, KeypairResponse kp)
			{
				return oep.API_metadata(tx, kp, body);
			}

			internal Task TracksMatch(JDictionary body, KeypairResponse kp)
			{
				return oep.API_tracks_match(tx, kp, body);
			}

			internal Task VoiceSearch(JDictionary body, KeypairResponse kp)
			{
				return oep.API_voicesearch(tx, kp, body);
			}

			internal Task LinkResolve(JDictionary body, KeypairResponse kp)
			{
				return oep.API_link_resolve(tx, kp, body);
			}

			/// <summary>
			/// Substring keeps everything after the prefix, so "/mixes/abc" gives "abc", and
			/// "/mixes/abc/x" gives "abc/x". Path must start with the prefix, because a shorter
			/// path makes Substring throw ArgumentOutOfRangeException. The body is not forwarded
			/// here.
			/// </summary>
			internal Task ObjectMix(JDictionary body, KeypairResponse kp)
			{
				return oep.API_object_mix(tx, kp, path.Substring("/mixes/".Length));
			}

			/// <summary>
			/// Uses the same prefix slice as ObjectMix, but the V2 call also passes the body ahead
			/// of the id.
			/// </summary>
			internal Task ObjectMixV2(JDictionary body, KeypairResponse kp)
			{
				return oep.API_object_mix_v2(tx, kp, body, path.Substring("/mixes/".Length));
			}

			internal Task ObjectPlaylist(JDictionary body, KeypairResponse kp)
			{
				return oep.API_object_playlist(tx, kp, path.Substring("/playlists/".Length));
			}

			internal Task ObjectPlaylistV2(JDictionary body, KeypairResponse kp)
			{
				return oep.API_object_playlist_v2(tx, kp, body, path.Substring("/playlists/".Length));
			}

			internal Task ObjectAlbum(JDictionary body, KeypairResponse kp)
			{
				return oep.API_object_album(tx, kp, path.Substring("/albums/".Length));
			}

			internal Task ObjectAlbumV2(JDictionary body, KeypairResponse kp)
			{
				return oep.API_object_album_v2(tx, kp, body, path.Substring("/albums/".Length));
			}

			internal Task ObjectTrack(JDictionary body, KeypairResponse kp)
			{
				return oep.API_object_track(tx, kp, path.Substring("/tracks/".Length));
			}

			internal Task ObjectTrackV2(JDictionary body, KeypairResponse kp)
			{
				return oep.API_object_track_v2(tx, kp, body, path.Substring("/tracks/".Length));
			}

			/// <summary>
			/// Takes no id from the path, so all track references must come in the body.
			/// </summary>
			internal Task ObjectTracksPost(JDictionary body, KeypairResponse kp)
			{
				return oep.API_object_tracks_post(tx, kp, body);
			}

			internal Task ObjectComposition(JDictionary body, KeypairResponse kp)
			{
				return oep.API_object_composition(tx, kp, path.Substring("/compositions/".Length));
			}

			internal Task ObjectArtist(JDictionary body, KeypairResponse kp)
			{
				return oep.API_object_artist(tx, kp, path.Substring("/artists/".Length));
			}

			internal Task ObjectArtistV2(JDictionary body, KeypairResponse kp)
			{
				return oep.API_object_artist_v2(tx, kp, body, path.Substring("/artists/".Length));
			}

			internal Task ObjectStation(JDictionary body, KeypairResponse kp)
			{
				return oep.API_object_station(tx, kp, path.Substring("/stations/".Length));
			}

			internal Task ObjectGenre(JDictionary body, KeypairResponse kp)
			{
				return oep.API_object_genre(tx, kp, path.Substring("/genres/".Length));
			}

			/// <summary>
			/// The prefix here is the singular "/folder/", so "/folder/f1" yields "f1".
			/// </summary>
			internal Task ObjectFolderV2(JDictionary body, KeypairResponse kp)
			{
				return oep.API_object_folder_v2(tx, kp, body, path.Substring("/folder/".Length));
			}

			internal Task ObjectContentLocation(JDictionary body, KeypairResponse kp)
			{
				return oep.API_object_contentlocation(tx, kp, path.Substring("/contentlocation/".Length));
			}

			internal Task ObjectFiles(JDictionary body, KeypairResponse kp)
			{
				return oep.API_object_files(tx, kp, path.Substring("/files/".Length));
			}

			/// <summary>
			/// The prefix is two segments, so "/playback/info/t9" yields "t9", and both segments
			/// are removed before the id.
			/// </summary>
			internal Task PlaybackInfo(JDictionary body, KeypairResponse kp)
			{
				return oep.API_playbackinfo(tx, kp, path.Substring("/playback/info/".Length));
			}

			internal Task Download(JDictionary body, KeypairResponse kp)
			{
				// The id comes from after "/download/", and the body is forwarded before it.
				return oep.API_download(tx, kp, body, path.Substring("/download/".Length));
			}

			internal Task Radio(JDictionary body, KeypairResponse kp)
			{
				// Unlike the other path-based calls, the session id is passed before the body.
				// "/radio/session/s1" yields "s1".
				return oep.API_radio(tx, kp, path.Substring("/radio/session/".Length), body);
			}

			internal Task CoreUpdate(JDictionary body, KeypairResponse kp)
			{
				// Forwards only tx and kp, so both the body and the path have no effect.
				return oep.API_coreupdate(tx, kp);
			}

			internal Task LinkGenerate(JDictionary body, KeypairResponse kp)
			{
				return oep.API_link_generate(tx, kp, body, path.Substring("/link/".Length));
			}

			internal Task ShowsByVenue(JDictionary body, KeypairResponse kp)
			{
				return oep.API_shows_by_venue(tx, kp, body, path.Substring("/shows/venue/".Length));
			}

			internal Task ShowsBySong(JDictionary body, KeypairResponse kp)
			{
				// Only this method percent-decodes its segment, so "/shows/song/Dark%20Star"
				// reaches the proxy as "Dark Star". The other methods pass any escapes through
				// unchanged.
				return oep.API_shows_by_song(tx, kp, body, Uri.UnescapeDataString(path.Substring("/shows/song/".Length)));
			}

			internal Task ArtistsShowsByYear(JDictionary body, KeypairResponse kp)
			{
				// "/shows/artists/by_year/1977" yields "1977" as a string, and no numeric parsing
				// happens here.
				return oep.API_artists_shows_by_year(tx, kp, body, path.Substring("/shows/artists/by_year/".Length));
			}

			internal Task ShowsByArtist(JDictionary body, KeypairResponse kp)
			{
				// The slice keeps whatever follows "/shows/by_artist/", including any further
				// slashes or escapes.
				return oep.API_shows_by_artist(tx, kp, body, path.Substring("/shows/by_artist/".Length));
			}
		}
	}
}
