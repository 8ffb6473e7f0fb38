/*
 * Builds request paths for a music metadata service's album, track and artist listings, and hands
 * each path to the inherited generic Get of MetadataService2.BaseProxy. Each call passes a
 * collection name and a cancellation token along with the path, and returns Get's Base.Result
 * wrapper. The constructor gives the base a fixed default host, the number 1, a service name, and
 * delegates over three static fields, so those settings are shared by every instance. The listing
 * methods keep no state between calls, and paging comes only from the offset and count placed in
 * the query string.
 */
using System;
using System.Threading.Tasks;
using Zalsabex.ServiceProxies.MetadataService2;

namespace Zalsabex.ServiceProxies.TidalService
{
	public class Proxy : MetadataService2.BaseProxy
	{
		/// <summary>
		/// The three static fields are passed as lambdas rather than as values, so each invocation
		/// of a delegate reads whatever the field holds at that moment, not what it held at
		/// construction. baseurl defaults to null and goes to the base unchanged, next to a literal
		/// null argument.
		/// </summary>
		public Proxy(String baseurl = null) : base("https://tidal.metadata.example/", 1, "tidalservice", () => OverrideBaseUrl, () => Environment, baseurl, null, () => DefaultUrlParam) { }
		/// <summary>
		/// This field and the two below are static, so one assignment applies to all instances; if
		/// nothing assigns them they stay null.
		/// </summary>
		public static string OverrideBaseUrl;
		public static string Environment;
		public static string DefaultUrlParam;

		/// <summary>
		/// Offset and count are interpolated without checks, so offset=100 and count=50 give
		/// "featured/top/albums?offset=100&amp;count=50", and zero or negative values pass through
		/// as written. The other listings without parameters below follow the same pattern and
		/// differ only in path and container type.
		/// </summary>
		public async Task<Base.Result<AlbumsContainer>> FeaturedTopAlbums(string collection, int offset = 0, int count = 50, System.Threading.CancellationToken ctok = default(System.Threading.CancellationToken)) {
			return await Get<AlbumsContainer>($"featured/top/albums?offset={offset}&count={count}", collection, ctok);
		}
		public async Task<Base.Result<AlbumsContainer>> FeaturedRecommendedAlbums(string collection, int offset = 0, int count = 50, System.Threading.CancellationToken ctok = default(System.Threading.CancellationToken)) {
			return await Get<AlbumsContainer>($"featured/recommended/albums?offset={offset}&count={count}", collection, ctok);
		}
		public async Task<Base.Result<AlbumsContainer>> FeaturedNewAlbums(string collection, int offset = 0, int count = 50, System.Threading.CancellationToken ctok = default(System.Threading.CancellationToken)) {
			return await Get<AlbumsContainer>($"featured/new/albums?offset={offset}&count={count}", collection, ctok);
		}
		public async Task<Base.Result<AlbumsContainer>> FeaturedStaffAlbums(string collection, int offset = 0, int count = 50, System.Threading.CancellationToken ctok = default(System.Threading.CancellationToken)) {
			return await Get<AlbumsContainer>($"featured/staff/albums?offset={offset}&count={count}", collection, ctok);
		}
		public async Task<Base.Result<AlbumsContainer>> RisingNewAlbums(string collection, int offset = 0, int count = 50, System.Threading.CancellationToken ctok = default(System.Threading.CancellationToken)) {
			return await Get<AlbumsContainer>($"rising/new/albums?offset={offset}&count={count}", collection, ctok);
		}
		public async Task<Base.Result<AlbumsContainer>> MasterRecommendedAlbums(string collection, int offset = 0, int count = 50, System.Threading.CancellationToken ctok = default(System.Threading.CancellationToken)) {
			return await Get<AlbumsContainer>($"master/recommended/albums?offset={offset}&count={count}", collection, ctok);
		}
		/// <summary>
		/// The genre is percent-encoded before it goes into the path, so "hip hop" becomes
		/// "hip%20hop" and a slash in the name cannot split the path. Uri.EscapeDataString throws
		/// ArgumentNullException for a null genre, before any request is made.
		/// </summary>
		public async Task<Base.Result<AlbumsContainer>> GenreAlbums(string genre, string collection, int offset = 0, int count = 50, System.Threading.CancellationToken ctok = default(System.Threading.CancellationToken)) {
			return await Get<AlbumsContainer>($"genres/{Uri.EscapeDataString(genre)}/albums?offset={offset}&count={count}", collection, ctok);
		}
		/// <summary>
		/// Track listings mirror the album ones above but deserialize into TracksContainer, with
		/// the same default page of 50 starting at offset 0.
		/// </summary>
		public async Task<Base.Result<TracksContainer>> FeaturedTopTracks(string collection, int offset = 0, int count = 50, System.Threading.CancellationToken ctok = default(System.Threading.CancellationToken)) {
			return await Get<TracksContainer>($"featured/top/tracks?offset={offset}&count={count}", collection, ctok);
		}
		public async Task<Base.Result<TracksContainer>> FeaturedRecommendedTracks(string collection, int offset = 0, int count = 50, System.Threading.CancellationToken ctok = default(System.Threading.CancellationToken)) {
			return await Get<TracksContainer>($"featured/recommended/tracks?offset={offset}&count={count}", collection, ctok);
		}
		public async Task<Base.Result<TracksContainer>> FeaturedNewTracks(string collection, int offset = 0, int count = 50, System.Threading.CancellationToken ctok = default(System.Threading.CancellationToken)) {
			return await Get<TracksContainer>($"featured/new/tracks?offset={offset}&count={count}", collection, ctok);
		}
		public async Task<Base.Result<TracksContainer>> FeaturedStaffTracks(string collection, int offset = 0, int count = 50, System.Threading.CancellationToken ctok = default(System.Threading.CancellationToken)) {
			return await Get<TracksContainer>($"featured/staff/tracks?offset={offset}&count={count}", collection, ctok);
		}
		public async Task<Base.Result<TracksContainer>> RisingNewTracks(string collection, int offset = 0, int count = 50, System.Threading.CancellationToken ctok = default(System.Threading.CancellationToken)) {
			return await Get<TracksContainer>($"rising/new/tracks?offset={offset}&count={count}", collection, ctok);
		}
		public async Task<Base.Result<TracksContainer>> GenreTracks(string genre, string collection, int offset = 0, int count = 50, System.Threading.CancellationToken ctok = default(System.Threading.CancellationToken)) {
			return await Get<TracksContainer>($"genres/{Uri.EscapeDataString(genre)}/tracks?offset={offset}&count={count}", collection, ctok);
		}

		/// <summary>
		/// User-scoped calls escape both the user id and the access token, which travels as a query
		/// parameter. A null value for either makes EscapeDataString throw before Get runs.
		/// </summary>
		public async Task<Base.Result<TracksContainer>> FavoriteTracks(String userId, String oAuthAccessToken, string collection, int offset = 0, int count = 50, System.Threading.CancellationToken ctok = default(System.Threading.CancellationToken)) {
			return await Get<TracksContainer>($"users/{Uri.EscapeDataString(userId)}/favorites/tracks?offset={offset}&count={count}&oAuthAccessToken={Uri.EscapeDataString(oAuthAccessToken)}", collection, ctok);
		}
		public async Task<Base.Result<AlbumsContainer>> FavoriteAlbums(String userId, String oAuthAccessToken, string collection, int offset = 0, int count = 50, System.Threading.CancellationToken ctok = default(System.Threading.CancellationToken)) {
			return await Get<AlbumsContainer>($"users/{Uri.EscapeDataString(userId)}/favorites/albums?offset={offset}&count={count}&oAuthAccessToken={Uri.EscapeDataString(oAuthAccessToken)}", collection, ctok);
		}
		/// <summary>
		/// Artist favorites use the same path shape as the track and album favorites but return
		/// PerformersContainer.
		/// </summary>
		public async Task<Base.Result<PerformersContainer>> FavoriteArtists(String userId, String oAuthAccessToken, string collection, int offset = 0, int count = 50, System.Threading.CancellationToken ctok = default(System.Threading.CancellationToken)) {
			return await Get<PerformersContainer>($"users/{Uri.EscapeDataString(userId)}/favorites/artists?offset={offset}&count={count}&oAuthAccessToken={Uri.EscapeDataString(oAuthAccessToken)}", collection, ctok);
		}
		/// <summary>
		/// Suggestions add a locale, also escaped, as the last query parameter. For example, userId
		/// "a b" with locale "en-US" gives
		/// "users/a%20b/suggestions/albums?offset=0&amp;count=50&amp;oAuthAccessToken=…&amp;locale=en-US".
		/// </summary>
		public async Task<Base.Result<AlbumsContainer>> SuggestedNewAlbums(String userId, String oAuthAccessToken, String locale, string collection, int offset = 0, int count = 50, System.Threading.CancellationToken ctok = default(System.Threading.CancellationToken)) {
			return await Get<AlbumsContainer>($"users/{Uri.EscapeDataString(userId)}/suggestions/albums?offset={offset}&count={count}&oAuthAccessToken={Uri.EscapeDataString(oAuthAccessToken)}&locale={Uri.EscapeDataString(locale)}", collection, ctok);
		}
		public async Task<Base.Result<TracksContainer>> SuggestedNewTracks(String userId, String oAuthAccessToken, String locale, string collection, int offset = 0, int count = 50, System.Threading.CancellationToken ctok = default(System.Threading.CancellationToken)) {
			return await Get<TracksContainer>($"users/{Uri.EscapeDataString(userId)}/suggestions/tracks?offset={offset}&count={count}&oAuthAccessToken={Uri.EscapeDataString(oAuthAccessToken)}&locale={Uri.EscapeDataString(locale)}", collection, ctok);
		}
	}
}
