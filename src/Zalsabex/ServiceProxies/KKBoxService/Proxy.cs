/*
 * Wraps a set of HTTP GET endpoints as typed methods on a proxy built over the shared metadata
 * base proxy. Each method builds a relative path with offset and count query parameters and hands
 * it, with the collection name and cancellation token, to the inherited generic Get, returning its
 * task of Base.Result unchanged. User-scoped methods also append the access token through
 * Uri.EscapeDataString, so a null token throws ArgumentNullException before any request starts.
 * Default page sizes are 10 for genre stations and recommended seed tracks and 50 for the rest.
 */
using System;
using System.Threading.Tasks;
using System.Threading;
using MetadataService2 = Zalsabex.ServiceProxies.MetadataService2;

namespace Zalsabex.ServiceProxies.KKBoxService
{
	/// <summary>
	/// Adds only request-building methods; the base class does the sending and decoding.
	/// </summary>
	public class Proxy : MetadataService2.BaseProxy
	{
		/// <summary>
		/// Static, so one value is shared by every instance of this proxy.
		/// </summary>
		static public string OverrideBaseUrl;
		/// <summary>
		/// Shared across all instances; the constructor passes it to the base as a lambda, not as a
		/// value.
		/// </summary>
		static public string Environment;
		/// <summary>
		/// Shared across all instances and, like the two fields above, handed to the base as a
		/// lambda.
		/// </summary>
		static public string DefaultUrlParam;
		/// <summary>
		/// The lambdas read these static fields each time the base calls them, so a value assigned
		/// after construction is still picked up.
		/// </summary>
		public Proxy( string baseurl = null ) : base("https://kkbox.metadata-proxy.example/", 1, "kkboxservice", () => OverrideBaseUrl, () => Environment, baseurl, null, () => DefaultUrlParam ) { }

		///<summary>/v1/radio-categories/{categoryId}/tracks</summary>
		public Task<Base.Result<MetadataService2.TracksContainer>> RadioCategoryTracks( string categoryId, string collection, int offset = 0, int count = 50, CancellationToken ctok = default(CancellationToken) ) { return Get<MetadataService2.TracksContainer>( $"radio-categories/{categoryId}/tracks?offset={offset}&count={count}", collection, ctok ); }

		///<summary>/v1/genre-stations/{stationId}</summary>
		public Task<Base.Result<MetadataService2.TracksContainer>> GenreStationTracks( string oAuthAccessToken, string stationId, string collection, int offset = 0, int count = 10, CancellationToken ctok = default(CancellationToken) ) { return Get<MetadataService2.TracksContainer>( $"genre-stations/{stationId}?offset={offset}&count={count}&oAuthAccessToken={Uri.EscapeDataString(oAuthAccessToken)}", collection, ctok ); }

		///<summary>/v1/mood-stations/{stationId}</summary>
		public Task<Base.Result<MetadataService2.TracksContainer>> MoodStationTracks( string stationId, string collection, int offset = 0, int count = 50, CancellationToken ctok = default(CancellationToken) ) { return Get<MetadataService2.TracksContainer>( $"mood-stations/{stationId}?offset={offset}&count={count}", collection, ctok ); }

		///<summary>/v1/me/album-collection</summary>
		public Task<Base.Result<MetadataService2.AlbumsContainer>> FavoriteAlbums( string oAuthAccessToken, string collection, int offset = 0, int count = 50, CancellationToken ctok = default(CancellationToken) ) { return Get<MetadataService2.AlbumsContainer>( $"me/album-collection?offset={offset}&count={count}&oAuthAccessToken={Uri.EscapeDataString(oAuthAccessToken)}", collection, ctok ); }

		///<summary>/v1/me/favorite</summary>
		public Task<Base.Result<MetadataService2.TracksContainer>> FavoriteTracks( string oAuthAccessToken, string collection, int offset = 0, int count = 50, CancellationToken ctok = default(CancellationToken) ) { return Get<MetadataService2.TracksContainer>( $"me/favorite?offset={offset}&count={count}&oAuthAccessToken={Uri.EscapeDataString(oAuthAccessToken)}", collection, ctok ); }

		///<summary>/v1/me/recommended-seed-tracks</summary>
		public Task<Base.Result<MetadataService2.TracksContainer>> RecommendedSeedTracks( string oAuthAccessToken, string collection, int offset = 0, int count = 10, CancellationToken ctok = default(CancellationToken) ) { return Get<MetadataService2.TracksContainer>( $"me/recommended-seed-tracks?offset={offset}&count={count}&oAuthAccessToken={Uri.EscapeDataString(oAuthAccessToken)}", collection, ctok ); }

		///<summary>/v1/me/recommended-seed-tracks/{seedTrackID}</summary>
		public Task<Base.Result<MetadataService2.TracksContainer>> RecommendedSeedTracksFromTrackID( string seedTrackID, string oAuthAccessToken, string collection, int offset = 0, int count = 50, CancellationToken ctok = default(CancellationToken) ) { return Get<MetadataService2.TracksContainer>( $"me/recommended-seed-tracks/{Uri.EscapeDataString(seedTrackID)}?offset={offset}&count={count}&oAuthAccessToken={Uri.EscapeDataString(oAuthAccessToken)}", collection, ctok ); }
	}
}
