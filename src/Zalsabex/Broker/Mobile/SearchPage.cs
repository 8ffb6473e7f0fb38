/*
 * Builds the mobile search page as a Page whose async builder runs a unified library search for
 * the query. On success it returns a Group of named JSON sections: top results, albums, tracks,
 * composers, artists, compositions, genres, tags, playlists, stations, and two show sections. Each
 * album, track, composer, performer and work section comes after the metadata objects for the same
 * items. Each of those sections lists every ID plus the subset whose source is the library. A
 * failed search yields an Abort instead of any sections.
 */
using System;
using System.Linq;
using Base;
using Meltelio;
using Zalsabex.BitsManagement;
using Zalsabex.Broker.Api;
using Zalsabex.JSONExtensions;
using Zalsabex.Logging;
using Zalsabex.ServiceProxies.MetadataService2;
using Zalsabex;
using Broker = Zalsabex.Broker.Api.Broker;

namespace Zalsabex.Broker.Mobile;

static public class SearchPage {
	/// <summary>
	/// The search runs inside the async delegate handed to Builder, not in Build's own body, and
	/// that closure captures cx, q and settings.
	/// </summary>
	public static Page Build( Context cx, string q, BrowseSettings settings ) {
		return new Page( "page.search", new Builder( async () => {
			Log.WriteInfo( "Search(" + q + ")" );

			// Asks for at most 20 results, excludes hidden items, and passes the context's profile
			// id.
			var parms = new SearchParameters {
				ProfileId = cx.ProfileId,
				Terms = q,
				MaxCount = 20,
				IncludeHidden = false,
			};

			var result = await cx.Api.Library.UnifiedSearch( parms );
			// Only the status is logged, not the returned items.
			Log.WriteInfo( "    result " + result.Status );

			// The property pattern both checks IsSuccess and binds Value to results, so every
			// branch below reads a non-failed result. Top-result entries use ?., so a missing top
			// item becomes a null value under its key. The library album and track lists check
			// only the first nested entry: an album whose Albums[0] is not from the library is
			// left out even if later entries are. The two show sections require the
			// zenvenex_enabled bit (read with GetBool(true)) and a logged-in state, treating a
			// null State or Zenvenex as logged out. Otherwise they emit an Empty under the same
			// key.
			return result is { IsSuccess: true, Value: var results } ? new Group( [
					new Json( "page.search.top_result", new JDictionary {
						{ "album", results.TopAlbum?.AlbumIdToApi() },
						{ "track", results.TopTrack?.TrackIdToApi() },
						{ "artist", results.TopPerformer?.PerformerIdToApi() },
						{ "composer", results.TopComposer?.PerformerIdToApi() },
						{ "composition", results.TopWork?.WorkIdToApi() },
						{ "libraryAlbum", results.TopLibraryAlbum?.AlbumIdToApi() },
						{ "libraryTrack", results.TopLibraryTrack?.TrackIdToApi() },
						{ "libraryArtist", results.TopLibraryPerformer?.PerformerIdToApi() },
						{ "libraryComposer", results.TopLibraryComposer?.PerformerIdToApi() },
						{ "libraryComposition", results.TopLibraryWork?.WorkIdToApi() }
					} ),
					results.Albums.ToApiMetadataObjects( cx, settings ),
					new Json( "page.search.albums", new() {
						{ "albums", results.Albums.Select(x => x.AlbumIdToApi()).AsJList( ) },
						{ "libraryAlbums", results.Albums.Where(x => x.Albums[0].Source == MediaSource.Library ).Select(x => x.AlbumIdToApi()).AsJList( ) }
					} ),
					results.Tracks.ToApiMetadataObjects( cx, settings ),
					new Json( "page.search.tracks", new() {
						{ "tracks", results.Tracks.Select(x => x.TrackIdToApi( )).AsJList( ) },
						{ "libraryTracks", results.Tracks.Where( x => x.Tracks[0].Source == MediaSource.Library ).Select(x => x.TrackIdToApi( )).AsJList( ) }
					} ),
					results.Composers.ToApiMetadataObjects( cx, settings ),
					new Json( "page.search.composers", new() {
						{ "artists", results.Composers.Select(x => x.PerformerIdToApi( )).AsJList( ) },
						{ "libraryArtists", results.Composers.Where( x => x.Source == MediaSource.Library ).Select(x => x.PerformerIdToApi( )).AsJList( ) }
					} ),
					results.Performers.ToApiMetadataObjects(cx, settings),
					new Json( "page.search.artists", new() {
						{ "artists", results.Performers.Select(x => x.PerformerIdToApi( )).AsJList( ) },
						{ "libraryArtists", results.Performers.Where( x => x.Source == MediaSource.Library ).Select(x => x.PerformerIdToApi( )).AsJList( ) },
					} ),
					results.Works.ToApiMetadataObjects( cx, settings ),
					new Json( "page.search.compositions", new() {
						{ "compositions", results.Works.Select(x => x.WorkIdToApi( )).AsJList( ) },
						{ "libraryCompositions", results.Works.Where( x => x.Source == MediaSource.Library ).Select(x => x.WorkIdToApi( )).AsJList( ) },
					} ),
					new Json( "page.search.genres", new() {
						{ "genres", results.Genres.Select(x => x.ToJson( )).AsJList( ) }
					} ),
					new Json( "page.search.tags", new() {
						{ "tags", results.Tags.Select(x => x.TagToApi( )).AsJList( ) }
					} ),
					new Json( "page.search.playlists", new() {
						{ "playlists", results.Playlists.Select(x => x.PlaylistToApi( )).AsJList( ) }
					} ),
					new Json( "page.search.stations", new() {
						{ "stations", results.Channels.Select(x => x.ChannelToApi( )).AsJList( ) }
					} ),
					new Builder( async () => Bits.Get( "zalsabex.broker.core.zenvenex_enabled.prod" ).GetBool( true ) && (cx.State?.Zenvenex?.IsLoggedIn ?? false)
						? new Json( "page.search.show_songs", new JDictionary {
							{ "showSongs", results.ZenvenexSongs.Select( x => new JDictionary { 
								{ "title", x.Title },
							}).AsJList( ) }
						} )
						: new Empty("page.search.show_songs")),
					new Builder( async () => Bits.Get( "zalsabex.broker.core.zenvenex_enabled.prod" ).GetBool( true ) && (cx.State?.Zenvenex?.IsLoggedIn ?? false)
						? new Json( "page.search.show_venues", new JDictionary {
							{ "showVenues", results.ZenvenexVenues.Select( x => new JDictionary {
								{ "id", x.Id },
								{ "name", x.Name }
							}).AsJList() }
						} )
						: new Empty("page.search.show_venues"))
				] )
				: new Abort( );
		} ) );
	}

	/// <summary>
	/// Maps a genre to its name and image. A null genre gives null rather than throwing, so a null
	/// entry in results.Genres becomes a null item in the genres list.
	/// </summary>
	static JDictionary ToJson( this BrowserGenre g ) {
		return g is not null ? new() {
			{ "name", g.Name },
			{ "imageUri", g.Image.ImageToApi() }
		} : null;
	}

	/// <summary>
	/// One static logger is shared by every search build and is written to both before and after
	/// the search call.
	/// </summary>
	static private Logger Log = new Logger( "mobile/page/search", "roonmobiledebug" );
}
