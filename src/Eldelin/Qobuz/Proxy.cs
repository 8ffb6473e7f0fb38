/*
 * Wraps the remote music service's JSON web API. Each public method pairs one endpoint path with a
 * set of query parameters and a parser that turns the decoded JSON into a model object, and it
 * reports the outcome either through a callback or as a returned Task. Parameters go through
 * QueryParams, which drops null values and keeps keys sorted. Every GET is signed with a timestamp
 * and an MD5 over the endpoint, the parameters and the app secret before its URL is built.
 * HTTP_Async sends the request with the app id and a user token, maps HTTP status codes to Status
 * values, and HandleJsonResponse decodes and parses the body; list calls whose limit is above the
 * per-request cap are fetched in pages and joined.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Base;
using static Base.EasyHttp;

using Zalsabex.JSONExtensions;
using Eldelin.ConnectionTracker;


namespace Eldelin.Qobuz {
	/// <summary>
	/// One instance holds the login state in LoginResult, and every request that gets no explicit
	/// token reads its header value from there. Logging in, refreshing or logging out therefore
	/// changes what all later calls on the same instance send.
	/// </summary>
	public class Proxy {

		public static readonly int MaxPageLimit = 10000;

		// url of the api server
		private const string BaseUrl = "https://www.qobuz.com/api.json/0.2/";


		// Your application id
		private const string AppId = "YOUR_APP_ID";

		// Your application's secret
		private const string AppSecret = "YOUR_APP_SECRET";

		// Your cache instance
		private readonly IHttpCache _cache;

		// Result returned by latest login request
		public LoginResult LoginResult;

		public int HttpGetConnectionLimit = 20;

		/// <summary>
		/// The largest limit sent in one list request. GET_PartialListAsync splits any larger limit
		/// into pages of at most this size; for example, a limit of 2500 becomes requests for 1000,
		/// 1000 and 500 items.
		/// </summary>
		private const int _max_req_limit = 1000;

		/// <summary>
		/// Both properties are null before a login succeeds and again after LocalLogout, because
		/// each one reads through LoginResult.
		/// </summary>
		public string UserId { get { return (LoginResult != null) ? LoginResult.UserId : null; } }
		public string UserToken { get { return (LoginResult != null) ? LoginResult.UserToken : null; } }

		// You'll be notified here if any request returns a No User Authentication
		public event System.Action<Proxy> GotNotLoggedIn;

		/// <summary>
		/// Get internal state (to pass on to slave proxy).
		/// </summary>
		public JDictionary GetState()
		{
			// A snapshot of the base URL, app id, app secret and current user token. The token
			// entry is null when nobody is logged in, so a proxy built from this state starts out
			// unauthenticated.
			var state = new JDictionary();
			state.Add("baseUrl", BaseUrl);
			state.Add("appId", AppId);
			state.Add("appSecret", AppSecret);
			state.Add("userToken", (LoginResult != null) ? LoginResult.UserToken : null);
			return state;
		}

		// Send the "got not logged in" event
		private void OnNotLoggedIn()
		{
			// Raised from HTTP_Async whenever any request comes back with status 401, before that
			// request's own Unauthorized result reaches its caller.
			if (GotNotLoggedIn != null) {
				GotNotLoggedIn(this);
			}
		}

		private static readonly Logger Log = new Logger("qobuz", "qobuzdebug", "zalsabex.broker.qobuz.qobuz_debug");

		/// <summary>
		/// Chains to the full constructor with null client id and version, so the two constructors
		/// end in the same state.
		/// </summary>
		public Proxy(IHttpCache cache = null) : this(null, null, cache) { }
		public Proxy(string clientid, string clientversion, IHttpCache cache = null)
		{
			// A missing cache is replaced by a DummyHttpCache, so _cache is never null after
			// construction.
			_cache = cache ?? new DummyHttpCache();
		}

		public void Login(string username_or_email, string password, string device_manufacturer_id, ResultCallback<LoginResult> cb_result)
		{
			// Any input that contains '@' is sent as an email and anything else as a username. For
			// example, "a@b" goes out as email=a@b, and "anna" goes out as username=anna.
			var param_name = username_or_email.Contains("@") ? "email" : "username";
			// The password is hashed with Utils.StringMD5 before it goes into the query, so the
			// plain text is never part of the signed URL.
			GET("user/login", Params(param_name, username_or_email, "password", Utils.StringMD5(password), "device_manufacturer_id", device_manufacturer_id),
					LoginResult.Parse, (result) => {
						// Only a successful result replaces LoginResult. A failed login leaves any
						// earlier login, and so the auth header of later requests, as it was.
						if (result.IsSuccess) { LoginResult = result.Value; }
						cb_result(result);
					});
		}

		public void UpdateLoginInfo(string auth_token, ResultCallback<LoginResult> cb_result)
		{
			// Creates a placeholder result when nobody is logged in, so that the token can be set
			// on it before the request is sent.
			if (LoginResult == null) {
				LoginResult = new LoginResult();
			}
			// The token must be stored before the GET starts, because HTTP_Async reads
			// LoginResult.UserToken for the X-User-Auth-Token header. The login call then carries
			// no parameters and relies on that header alone.
			LoginResult.UserToken = auth_token;
			GET("user/login", Params(), LoginResult.Parse, (result) => {
				if (result.IsSuccess) { LoginResult = result.Value; }
				cb_result(result);
			});
		}

		/// <summary>
		/// Logout without contacting server
		/// </summary>
		public void LocalLogout()
		{
			// Only the local state is dropped. Requests made afterwards without an explicit access
			// token send no X-User-Auth-Token header at all.
			LoginResult = null;
		}

		public void GetUser(string user_id, ResultCallback<User> cb_result)
		{
			GET("user/get", Params("user_id", user_id), User.Parse, cb_result);
		}

		public void ResetPassword(string username, string email, ResultCallback<string> cb_result)
		{
			// The callback gets only the "status" string from the response, or the failure status
			// when the request or the parse fails.
			GET("user/resetPassword", Params("username", username, "email", email),
				o => o.GetString("status"),
				cb_result);
		}

		// WARNING: offset and limit are broken for some reason, so we turn them off
		public void GetAlbum(string album_id, ExtraAlbumData? extra, ResultCallback<Album> cb_result)
		{
			// The extra value is sent as the lower-cased enum name, and a null extra is dropped
			// from the query. A limit of 0 is not above the paging cap, so this is always a single
			// request.
			GET("album/get", Params("album_id", album_id, "extra", extra != null ? extra.ToString().ToLowerInvariant() : null, "offset", 0, "limit", 0),
				Album.Parse, cb_result);
		}

		public async void GetAlbumTracks(string album_id, int? offset, int? limit, ResultCallback<PartialList<Track>> cb_result)
		{
			// Awaits the Task form with no cancellation and hands the result to the callback.
			// Every async void wrapper in this class follows the same pattern.
			Result<PartialList<Track>> retval = await GetAlbumTracksAsync (album_id, offset, limit, CancellationToken.None);
			cb_result (retval);
		}

		public Task<Result<PartialList<Track>>> GetAlbumTracksAsync(string album_id, int? offset, int? limit, CancellationToken cancelToken)
		{
			// Reads the "tracks" list of the album response. A limit above the per-request cap
			// makes GET_PartialListAsync fetch the tracks in several pages.
			return GET_PartialListAsync("album/get", Params("album_id", album_id, "offset", offset, "limit", limit), null, PartialList<Track>.Parse(Track.Parse, "tracks"), cancelToken);
		}


		/// <summary>
		/// Get featured albums.
		/// </summary>
		/// <param name="filter_genre_ids">Filter albums by genre id.</param>
		/// <param name="filter_supplier_id">Filter albums by label.</param>
		/// <param name="type">Type of featured items. Can be new-releases-full, new-releases, new-resleases-press, best-sellers, most-streamed, highlight, press-awards, editor-picks, most-featured, qobuzissims.</param>
		public void GetFeaturedAlbums(IList<String> filter_genre_ids, string filter_supplier_id, FeaturedAlbumsType? type, int offset, int limit, ResultCallback<PartialList<Album>> cb_result)
		{
			// Forwards a null user token, and QueryParams then drops it, so the only token sent is
			// the one in the header.
			GetFeaturedAlbums(filter_genre_ids, filter_supplier_id, type, null, offset, limit, cb_result);
		}

		/// <summary>
		/// Get featured albums.
		/// </summary>
		/// <param name="filter_genre_ids">Filter albums by genre id.</param>
		/// <param name="filter_supplier_id">Filter albums by label.</param>
		/// <param name="type">Type of featured items. Can be new-releases-full, new-releases, new-resleases-press, best-sellers, most-streamed, highlight, press-awards, editor-picks, most-featured, qobuzissims.</param>
		/// <param name="user_token">user_auth_token. can be null.</param>
		public void GetFeaturedAlbums(IList<String> filter_genre_ids, string filter_supplier_id, FeaturedAlbumsType? type, string user_token, int offset, int limit, ResultCallback<PartialList<Album>> cb_result)
		{
			// A genre id list is sent under one key as comma-separated values by
			// QueryParams.ToString. For example, ["1","7"] becomes genre_ids=1,7.
			GET_PartialList("album/getFeatured", Params(
				"genre_ids", filter_genre_ids,
				"supplier_id", filter_supplier_id,
				"type", type.ToApiString(),
				"offset", offset,
				"limit", limit,
				"user_auth_token", user_token
			), PartialList<Album>.Parse(Album.Parse, "albums"), cb_result);
		}

		public void SearchAlbums(string query, int? offset, int? limit, ResultCallback<PartialList<Album>> cb_result)
		{
			// Like the other search methods, this pages automatically when the limit is above
			// 1000, because it goes through GET_PartialList.
			GET_PartialList("album/search", Params("query", query, "offset", offset, "limit", limit),
				PartialList<Album>.Parse(Album.Parse, "albums"), cb_result);
		}

		public void GetArticle(string article_id, ResultCallback<MagazineArticle> cb_result)
		{
			GET("article/get", Params("article_id", article_id), MagazineArticle.Parse, cb_result);
		}

		public void GetArticleRelatedContent(string article_id, ResultCallback<MagazineArticleRelatedContent> cb_result)
		{
			GET("article/getRelatedContent", Params("article_id", article_id), MagazineArticleRelatedContent.Parse, cb_result);
		}

		public void GetLastArticles(string filter_rubric_id, int? offset, int? limit, ResultCallback<PartialList<MagazineArticle>> cb_result)
		{
			// Takes a single rubric id. The overload below sends a list under the same key, where
			// it is comma-joined.
			GET_PartialList("article/listLastArticles", Params("rubric_ids", filter_rubric_id, "offset", offset, "limit", limit),
				PartialList<MagazineArticle>.Parse(MagazineArticle.Parse, "articles"), cb_result);
		}

		public void GetLastArticles(List<string> filter_rubric_ids, int? offset, int? limit, ResultCallback<PartialList<MagazineArticle>> cb_result)
		{
			GET_PartialList("article/listLastArticles", Params("rubric_ids", filter_rubric_ids, "offset", offset, "limit", limit),
				PartialList<MagazineArticle>.Parse(MagazineArticle.Parse, "articles"), cb_result);
		}

		public void GetArticleRubrics(int? offset, int? limit, ResultCallback<PartialList<MagazineRubric>> cb_result)
		{
			GET_PartialList("article/listRubrics", Params("offset", offset, "limit", limit),
				PartialList<MagazineRubric>.Parse(MagazineRubric.Parse, "rubrics"), cb_result);
		}

		public void SearchArticles(string query, int? offset, int? limit, ResultCallback<PartialList<MagazineArticle>> cb_result)
		{
			GET_PartialList("article/search", Params("query", query, "offset", offset, "limit", limit),
				PartialList<MagazineArticle>.Parse(MagazineArticle.Parse, "articles"), cb_result);
		}

		public void GetArtist(string artist_id, string album_filter, string playlist_filter, string track_filter, ResultCallback<Artist> cb_result)
		{
			// Fetches one artist. The filters are dropped from the query when they are null.
			GET("artist/get", Params("artist_id", artist_id, "album_filter", album_filter, "playlist_filter", playlist_filter, "track_filter", track_filter),
				Artist.Parse, cb_result);
		}

		public void GetArtistAlbums(string artist_id, int? offset, int? limit, string album_filter, string playlist_filter, string track_filter, ResultCallback<PartialList<Album>> cb_result)
		{
			// Uses the same artist/get endpoint but reads the "albums" list and adds offset and
			// limit, so large limits are paged.
			GET_PartialList("artist/get", Params("artist_id", artist_id, "offset", offset, "limit", limit, "album_filter", album_filter, "playlist_filter", playlist_filter, "track_filter", track_filter),
				PartialList<Album>.Parse(Album.Parse, "albums"), cb_result);
		}

		public void GetSimilarArtists(string artist_id, int? offset, int? limit, ResultCallback<PartialList<Artist>> cb_result)
		{
			GET_PartialList("artist/getSimilarArtist", Params("artist_id", artist_id, "offset", offset, "limit", limit),
				PartialList<Artist>.Parse(Artist.Parse, "artists"), cb_result);
		}

		public void SearchArtists(string query, int? offset, int? limit, ResultCallback<PartialList<Artist>> cb_result)
		{
			GET_PartialList("artist/search", Params("query", query, "offset", offset, "limit", limit),
				PartialList<Artist>.Parse(Artist.Parse, "artists"), cb_result);
		}

		public void GetCatalogSearchCount(string query, ResultCallback<CatalogSearchCount> cb_result)
		{
			GET("catalog/count", Params("query", query),
				CatalogSearchCount.Parse, cb_result);
		}

		public void GetCatalogAutocomplete(string query, int? limit, ResultCallback<List<AutocompleteResult>> cb_result)
		{
			// The response is expected to be a top-level JSON list. If it is not, the cast throws
			// inside the parser, and HandleJsonResponse turns that into InvalidRemoteData.
			GET("catalog/autocomplete", Params("query", query, "limit", limit),
				o => ((IEnumerable<object>)(JList)o).Select(x => AutocompleteResult.Parse(x)).ToList(), cb_result);
		}

		public void GetFeaturedArtists(string filter_genre_id, int? offset, int? limit, ResultCallback<PartialList<Artist>> cb_result)
		{
			// The "type" value chooses which section of catalog/getFeatured is returned, and the
			// parser key below must match it ("artists" here).
			GET_PartialList("catalog/getFeatured", Params(
				"genre_ids", filter_genre_id,
				"type", "artists",
				"offset", offset,
				"limit", limit
			), PartialList<Artist>.Parse(Artist.Parse, "artists"), cb_result);
		}

		public void GetFeaturedArtists(List<string> filter_genre_ids, int? offset, int? limit, ResultCallback<PartialList<Artist>> cb_result)
		{
			GET_PartialList("catalog/getFeatured", Params(
				"genre_ids", filter_genre_ids,
				"type", "artists",
				"offset", offset,
				"limit", limit
			), PartialList<Artist>.Parse(Artist.Parse, "artists"), cb_result);
		}

		public void GetFeaturedAlbums(string filter_genre_id, int? offset, int? limit, ResultCallback<PartialList<Album>> cb_result)
		{
			GET_PartialList("catalog/getFeatured", Params(
				"genre_id", filter_genre_id,
				"type", "albums",
				"offset", offset,
				"limit", limit
			), PartialList<Album>.Parse(Album.Parse, "albums"), cb_result);
		}

		public void GetFeaturedAlbums(List<string> filter_genre_ids, int? offset, int? limit, ResultCallback<PartialList<Album>> cb_result)
		{
			GET_PartialList("catalog/getFeatured", Params(
				"genre_ids", filter_genre_ids,
				"type", "albums",
				"offset", offset,
				"limit", limit
			), PartialList<Album>.Parse(Album.Parse, "albums"), cb_result);
		}

		public void GetFeaturedArticles(string filter_genre_id, int? offset, int? limit, ResultCallback<PartialList<MagazineArticle>> cb_result)
		{
			GET_PartialList("catalog/getFeatured", Params(
				"genre_ids", filter_genre_id,
				"type", "articles",
				"offset", offset,
				"limit", limit
			), PartialList<MagazineArticle>.Parse(MagazineArticle.Parse, "articles"), cb_result);
		}

		public void GetFeatureArticles(List<string> filter_genre_ids, int? offset, int? limit, ResultCallback<PartialList<MagazineArticle>> cb_result)
		{
			GET_PartialList("catalog/getFeatured", Params(
				"genre_ids", filter_genre_ids,
				"type", "articles",
				"offset", offset,
				"limit", limit
			), PartialList<MagazineArticle>.Parse(MagazineArticle.Parse, "articles"), cb_result);
		}

		public void GetFeaturedPlaylists(string filter_genre_id, int? offset, int? limit, ResultCallback<PartialList<Playlist>> cb_result)
		{
			GET_PartialList("catalog/getFeatured", Params(
				"genre_ids", filter_genre_id,
				"type", "playlists",
				"offset", offset,
				"limit", limit
			), PartialList<Playlist>.Parse(Playlist.Parse, "playlists"), cb_result);
		}

		public void GetFeaturedPlaylists(List<string> filter_genre_ids, int? offset, int? limit, ResultCallback<PartialList<Playlist>> cb_result)
		{
			GET_PartialList("catalog/getFeatured", Params(
				"genre_ids", filter_genre_ids,
				"type", "playlists",
				"offset", offset,
				"limit", limit
			), PartialList<Playlist>.Parse(Playlist.Parse, "playlists"), cb_result);
		}

		public void GetCommentCount(string commentable_id, CommentableType type, ResultCallback<int> cb_result)
		{
			// Reads only the integer "total" field. The commentable type goes out in its
			// ToApiString form.
			GET("comment/count", Params("commentable_id", commentable_id, "commentable_type", type.ToApiString()),
				o => o.GetInt("total"), cb_result);
		}

		public void GetCommentList(string commentable_id, CommentableType type, int? offset, int? limit, ResultCallback<PartialList<Comment>> cb_result)
		{
			GET("comment/get", Params("commentable_id", commentable_id, "commentable_type", type.ToApiString(), "offset", offset, "limit", limit),
				PartialList<Comment>.Parse(Comment.Parse, null),
				cb_result);
		}

		public void CreateComment(string commentable_id, CommentableType type, string content, ResultCallback<Comment> cb_result)
		{
			// The parameters travel in the query string with no body. Unlike the GET paths, POST
			// adds no request signature.
			POST("comment/create", Params("commentable_id", commentable_id, "commentable_type", type.ToApiString(), "content", content),
				null, Comment.Parse, cb_result);
		}

		public void DeleteComment(string comment_id, ResultCallback<string> cb_result)
		{
			POST("comment/delete", Params("comment_id", comment_id),
				null, o => o.GetString("status"), cb_result);
		}

		public void FlagComment(string comment_id, ResultCallback<string> cb_result)
		{
			// Defaults the flag type to Abuse.
			FlagComment(comment_id, FlagType.Abuse, cb_result);
		}

		public void FlagComment(string comment_id, FlagType type, ResultCallback<string> cb_result)
		{
			POST("comment/flag", Params("comment_id", comment_id, "type", type.ToApiString()),
				null, o => o.GetString("status"), cb_result);
		}

		public Task<Result<string>> CreateFavoritesAsync(IList<string> artist_ids, IList<string> album_ids, IList<string> track_ids, CancellationToken cancelToken)
		{
			// Uses GET even though it creates favorites. Null id lists are dropped by QueryParams,
			// so only the kinds that are given are sent, each one comma-joined.
			return GET_Async("favorite/create", Params(
					"artist_ids", artist_ids, "album_ids", album_ids, "track_ids", track_ids),
				null, o => o.GetString("status"), cancelToken);
		}

		/// <summary>
		/// The callback form of CreateFavoritesAsync, with no cancellation.
		/// </summary>
		public async void CreateFavorites(List<string> artist_ids, List<string> album_ids, List<string> track_ids, ResultCallback<string> cb_result)
		{
			Result<string> retval = await CreateFavoritesAsync (artist_ids, album_ids, track_ids, CancellationToken.None);
			cb_result (retval);
		}

		public void FavoriteTrack(string track_id, ResultCallback<string> cb_result)
		{
			// Wraps the single id in a one-item list and leaves the other kinds null, so only
			// track_ids is sent.
			CreateFavorites(null, null, new List<string> { track_id }, cb_result);
		}

		public Task<Result<string>> FavoriteTracksAsync(IList<string> track_ids, CancellationToken cancelToken)
		{
			return CreateFavoritesAsync(null, null, track_ids, cancelToken);
		}

		public void FavoriteAlbum(string album_id, ResultCallback<string> cb_result)
		{
			CreateFavorites(null, new List<string> { album_id }, null, cb_result);
		}

		public Task<Result<string>> FavoriteAlbumsAsync(IList<string> album_ids, CancellationToken cancelToken)
		{
			return CreateFavoritesAsync(null, album_ids, null, cancelToken);
		}

		public void FavoriteArtist(string artist_id, ResultCallback<string> cb_result)
		{
			CreateFavorites(new List<string> { artist_id }, null, null, cb_result);
		}

		public Task<Result<string>> FavoriteArtistsAsync(IList<string> artist_ids, CancellationToken cancelToken)
		{
			return CreateFavoritesAsync(artist_ids, null, null, cancelToken);
		}

		public void DeleteFavorites(IList<string> artist_ids, IList<string> album_ids, IList<string> track_ids, ResultCallback<string> cb_result)
		{
			// The same shape as CreateFavoritesAsync. Null lists are dropped, and each list that
			// is given is comma-joined under its own key.
			GET("favorite/delete", Params("artist_ids", artist_ids, "album_ids", album_ids, "track_ids", track_ids),
				o => o.GetString("status"), cb_result);
		}

		public void UnFavoriteTrack(string track_id, ResultCallback<string> cb_result)
		{
			DeleteFavorites(null, null, new List<string> { track_id }, cb_result);
		}

		public void UnFavoriteTracks(IList<string> track_ids, ResultCallback<string> cb_result)
		{
			DeleteFavorites(null, null, track_ids, cb_result);
		}

		public void UnFavoriteAlbum(string album_id, ResultCallback<string> cb_result)
		{
			DeleteFavorites(null, new List<string> { album_id }, null, cb_result);
		}

		public void UnFavoriteAlbums(IList<string> album_ids, ResultCallback<string> cb_result)
		{
			DeleteFavorites(null, album_ids, null, cb_result);
		}

		public void UnFavoriteArtist(string artist_id, ResultCallback<string> cb_result)
		{
			DeleteFavorites(new List<string> { artist_id }, null, null, cb_result);
		}

		public async void GetFavoriteTracks(string user_id, string access_token, int? offset, int? limit, ResultCallback<PartialList<Track>> cb_result)
		{
			Result<PartialList<Track>> retval = await GetFavoriteTracksAsync (user_id, access_token, offset, limit, CancellationToken.None);
			cb_result (retval);
		}

		public Task<Result<PartialList<Track>>> GetFavoriteTracksAsync(string user_id, string access_token, int? offset, int? limit, CancellationToken canceltoken)
		{
			// With an access token the user_id is left out of the query and the token identifies
			// the user. Without one, user_id is sent and the header falls back to LoginResult's
			// token.
			QueryParams queryParams = 
				access_token != null ?
				Params("type", "tracks", "offset", offset, "limit", limit) :
				Params("user_id", user_id, "type", "tracks", "offset", offset, "limit", limit);

			// The access token is passed on to HTTP_Async, where it takes precedence over
			// LoginResult.UserToken for the X-User-Auth-Token header.
			return GET_PartialListAsync("favorite/getUserFavorites", queryParams, access_token, null,
				PartialList<Track>.Parse(Track.Parse, "tracks"), canceltoken);
		}

		public async void GetFavoriteAlbums(string user_id, string access_token, int? offset, int? limit, ResultCallback<PartialList<Album>> cb_result)
		{
			Result<PartialList<Album>> retval = await GetFavoriteAlbumsAsync (user_id, access_token, offset, limit, CancellationToken.None);
			cb_result (retval);
		}

		public Task<Result<PartialList<Album>>> GetFavoriteAlbumsAsync(string user_id, string access_token, int? offset, int? limit, CancellationToken canceltoken)
		{
			QueryParams queryParams = access_token != null ?
				Params("type", "albums", "offset", offset, "limit", limit) :
				Params("user_id", user_id, "type", "albums", "offset", offset, "limit", limit);

			return GET_PartialListAsync("favorite/getUserFavorites", queryParams, access_token, null,
				PartialList<Album>.Parse(Album.Parse, "albums"), canceltoken);
		}

		public void GetFavoriteArtists(string user_id, string access_token, int? offset, int? limit, ResultCallback<PartialList<Artist>> cb_result)
		{
			// The same token rule as the tracks and albums variants, but this one is
			// callback-based through the GET_PartialList overload that carries a token.
			QueryParams queryParams = access_token != null ? 
				Params("type", "artists", "offset", offset, "limit", limit) :
				Params("user_id", user_id, "type", "artists", "offset", offset, "limit", limit);

			GET_PartialList("favorite/getUserFavorites", queryParams, access_token, null,
				PartialList<Artist>.Parse(Artist.Parse, "artists"), cb_result);
		}

		public void GetFavoriteArticles(string user_id, int? offset, int? limit, ResultCallback<PartialList<MagazineArticle>> cb_result)
		{
			GET_PartialList("favorite/getUserFavorites", Params("user_id", user_id, "type", "articles", "offset", offset, "limit", limit),
				PartialList<MagazineArticle>.Parse(MagazineArticle.Parse, "articles"), cb_result);
		}

		public void IsFavorite(string item_id, FavoriteType type, ResultCallback<bool> cb_result)
		{
			// The FavoriteType value is put into QueryParams as it is, so the query and the
			// signature both use its ToString name rather than a ToApiString form.
			GET("favorite/status", Params("item_id", item_id, "type", type),
				o => o.GetBool("status"), cb_result);
		}

		public void ToggleFavorite(string item_id, FavoriteType type, ResultCallback<bool> cb_result)
		{
			// The callback receives the "status" boolean of the response.
			GET("favorite/toggle", Params("item_id", item_id, "type", type),
				o => o.GetBool("status"), cb_result);
		}

		public void GetGenre(string genre_id, ResultCallback<Genre> cb_result)
		{
			GET("genre/get", Params("genre_id", genre_id), Genre.Parse, cb_result);
		}

		public void GetGenreList(string parent_genre_id, int? offset, int? limit, ResultCallback<PartialList<Genre>> cb_result)
		{
			GET_PartialList("genre/list", Params("parent_id", parent_genre_id, "offset", offset, "limit", limit),
				PartialList<Genre>.Parse(Genre.Parse, "genres"), cb_result);
		}

		public void GetFocus(string focus_id, ResultCallback<JDictionary> cb_result)
		{
			// The response dictionary is returned unparsed. A non-object response makes the cast
			// throw, and that is reported as InvalidRemoteData.
			GET("focus/get", Params("focus_id", focus_id),
				o => (JDictionary)o, cb_result);
		}

		public void GetFocusList(string parent_genre_id, int? offset, int? limit, ResultCallback<PartialList<FocusSummary>> cb_result)
		{
			GET_PartialList("focus/list", Params("parent_id", parent_genre_id, "offset", offset, "limit", limit),
				PartialList<FocusSummary>.Parse(FocusSummary.Parse, "focus"), cb_result);
		}

		public void GetLabel(string label_id, ResultCallback<Label> cb_result)
		{
			GET("label/get", Params("label_id", label_id), Label.Parse, cb_result);
		}

		public void GetLabelList(List<string> filter_genre_ids, int? offset, int? limit, ResultCallback<PartialList<Label>> cb_result)
		{
			GET_PartialList("label/list", Params("genre_ids", filter_genre_ids, "offset", offset, "limit", limit),
				PartialList<Label>.Parse(Label.Parse, "labels"), cb_result);
		}

		public async void GetPlaylist(string playlist_id, ResultCallback<Playlist> cb_result)
		{
			Result<Playlist> retval = await GetPlaylistAsync (playlist_id, CancellationToken.None);
			cb_result (retval);
		}

		public Task<Result<Playlist>> GetPlaylistAsync(string playlist_id, CancellationToken cancelToken)
		{
			return GET_Async<Playlist>("playlist/get", Params("playlist_id", playlist_id),
				null, Playlist.Parse, cancelToken);
		}

		public Task<Result<PartialList<Track>>> GetPlaylistTracksAsync(string playlist_id, int? offset, int? limit, CancellationToken cancelToken)
		{
			return GET_PartialListAsync("playlist/get", Params("playlist_id", playlist_id, "extra", "tracks", "offset", offset, "limit", limit),
				null, PartialList<Track>.Parse(Track.Parse, "tracks"), cancelToken);
		}

		public void GetPlaylistTracks(string playlist_id, int? offset, int? limit, ResultCallback<PartialList<Track>> cb_result)
		{
			GET_PartialList("playlist/get", Params("playlist_id", playlist_id, "extra", "tracks", "offset", offset, "limit", limit),
				PartialList<Track>.Parse(Track.Parse, "tracks"), cb_result);
		}

		public void GetPlaylistSubscribers(string playlist_id, int? offset, int? limit, ResultCallback<PartialList<User>> cb_result)
		{
			GET_PartialList("playlist/get", Params("playlist_id", playlist_id, "extra", "subscribers", "offset", offset, "limit", limit),
				PartialList<User>.Parse(User.Parse, "subscribers"), cb_result);
		}

		public void GetSimilarPlaylists(string playlist_id, int? offset, int? limit, ResultCallback<PartialList<Playlist>> cb_result)
		{
			// The extra value and the parser key differ ("getSimilarPlaylists" in the query,
			// "similarPlaylist" in the response), so both must be kept as they are.
			GET_PartialList("playlist/get", Params("playlist_id", playlist_id, "extra", "getSimilarPlaylists", "offset", offset, "limit", limit),
				PartialList<Playlist>.Parse(Playlist.Parse, "similarPlaylist"), cb_result);
		}

		public void GetFocusPlaylists(string playlist_id, int? offset, int? limit, ResultCallback<JDictionary> cb_result)
		{
			// Returns only the "items_focus" object of the response, cast to a JDictionary.
			GET("playlist/get", Params("playlist_id", playlist_id, "extra", "focusAll", "offset", offset, "limit", limit),
				o => (JDictionary)o.GetOptObject("items_focus"), cb_result);
		}

		public void GetFeaturedPlaylists(FeaturedPlaylistsType type, IList<string> tags, IList<string> genre_ids, int? offset, int? limit, ResultCallback<PartialList<Playlist>> cb_result)
		{
			// Goes through plain GET and not GET_PartialList, so a limit above 1000 is sent as one
			// request and no paging takes place.
			GET("playlist/getFeatured", Params(
					"type", type.ToApiString(), "tags", tags, "genre_ids", genre_ids, "offset", offset, "limit", limit
				),
				PartialList<Playlist>.Parse(Playlist.Parse, "playlists"), cb_result);
		}

		public void GetPlaylistTags(ResultCallback<IList<PlaylistTag>> cb_result)
		{
			// Reads the "tags" list and parses each entry with PlaylistTag.Parse.
			GET("playlist/getTags", Params(),
				o => o.GetList("tags", PlaylistTag.Parse),
				cb_result);
		}

		public async void GetUserPlaylists(string username, string user_id, PlaylistFilterType? filter, int? offset, int? limit, ResultCallback<PartialList<Playlist>> cb_result)
		{
			Result<PartialList<Playlist>> retval = await GetUserPlaylistsAsync (username, user_id, filter, offset, limit, CancellationToken.None);
			cb_result (retval);
		}

		public Task<Result<PartialList<Playlist>>> GetUserPlaylistsAsync(string username, string user_id, PlaylistFilterType? filter, int? offset, int? limit, CancellationToken cancelToken)
		{
			// The filter is converted with ToApiString, and username and user_id are both sent
			// whenever they are non-null.
			return GET_PartialListAsync("playlist/getUserPlaylists",
				Params("username", username, "user_id", user_id, "filter", filter.ToApiString(), "offset", offset, "limit", limit),
				null, PartialList<Playlist>.Parse(Playlist.Parse, "playlists"), cancelToken);
		}

		public async void GetUserPlaylistsZalsabex(string username, string user_id, PlaylistFilterType? filter, int? offset, int? limit, ResultCallback<PartialList<PlaylistLite>> cb_result)
		{
			Result<PartialList<PlaylistLite>> retval = await GetUserPlaylistsZalsabexAsync (username, user_id, filter, offset, limit, CancellationToken.None);
			cb_result (retval);
		}

		public Task<Result<PartialList<PlaylistLite>>> GetUserPlaylistsZalsabexAsync(string username, string user_id, PlaylistFilterType? filter, int? offset, int? limit, CancellationToken cancelToken)
		{
			return GET_PartialListAsync("playlist/getUserPlaylistsZalsabex",
				Params("username", username, "user_id", user_id, "filter", filter.ToApiString(), "offset", offset, "limit", limit),
				null, PartialList<PlaylistLite>.Parse(PlaylistLite.Parse, "playlists"), cancelToken);
		}

		public void SearchPlaylists(string query, int? offset, int? limit, ResultCallback<PartialList<Playlist>> cb_result)
		{
			GET_PartialList("playlist/search", Params("query", query, "offset", offset, "limit", limit),
				PartialList<Playlist>.Parse(Playlist.Parse, "playlists"), cb_result);
		}

		public void SubscribePlaylist(string playlist_id, ResultCallback<string> cb_result)
		{
			GET("playlist/subscribe", Params("playlist_id", playlist_id),
				o => o.GetString("status"), cb_result);
		}

		public async void UnsubscribePlaylist(string playlist_id, ResultCallback<string> cb_result)
		{
			Result<string> retval = await UnsubscribePlaylistAsync (playlist_id, CancellationToken.None);
			cb_result (retval);
		}

		public Task<Result<string>> UnsubscribePlaylistAsync(string playlist_id, CancellationToken cancelToken)
		{
			return GET_Async("playlist/unsubscribe", Params("playlist_id", playlist_id),
				null, o => o.GetString("status"), cancelToken);
		}

		public async void DeletePlaylist(string playlist_id, ResultCallback<string> cb_result)
		{
			Result<string> retval = await DeletePlaylistAsync(playlist_id, CancellationToken.None);
			cb_result(retval);
		}

		public Task<Result<string>> DeletePlaylistAsync(string playlist_id, CancellationToken cancelToken)
		{
			return GET_Async("playlist/delete", Params("playlist_id", playlist_id),
				null, o => o.GetString("status"), cancelToken);
		}

		public void UpdatePlaylist(string playlist_id, string new_name, string new_description, bool? new_is_public, bool? new_is_collaborative, IList<string> new_track_ids, ResultCallback<Playlist> cb_result)
		{
			GET("playlist/update", Params("playlist_id", playlist_id, "name", new_name, "description", new_description, "is_public", new_is_public, "is_collaborative", new_is_collaborative, "track_ids", new_track_ids),
				Playlist.Parse, cb_result);
		}

		public void UpdatePlaylistsPosition(List<string> playlist_ids, ResultCallback<string> cb_result)
		{
			// The ids are joined into one string before they reach QueryParams. A null list is
			// dropped rather than joined, which would throw.
			GET("playlist/updatePLaylistsPosition", Params("playlist_ids", playlist_ids != null ? string.Join(",", playlist_ids) : null),
				o => o.GetString("status"), cb_result);
		}

		public void UpdatePlaylistTracksPosition(string playlist_id, List<string> track_ids, int insert_before, ResultCallback<string> cb_result)
		{
			// insert_before is a plain int, so it is always present in the query, even when it is
			// 0.
			GET("playlist/updateTracksPosition", Params("playlist_id", playlist_id, "insert_before", insert_before, "playlist_track_ids", track_ids != null ? string.Join(",", track_ids) : null),
				o => o.GetString("status"), cb_result);
		}

		public void GetSalesArticles(string album_id, string track_id, ResultCallback<IList<SalesArticle>> cb_result)
		{
			GET("purchase/getArticles", Params("album_id", album_id, "track_id", track_id),
				o => o.GetList("articles", SalesArticle.Parse), cb_result);
		}

		public async void GetUserPurchasedTracks(string user_auth_token, string order_id, int? order_line_number, int? offset, int? limit, ResultCallback<PartialList<Track>> cb_result)
		{
			Result<PartialList<Track>> retval = await GetUserPurchasedTracksAsync (user_auth_token, order_id, order_line_number, offset, limit, CancellationToken.None);
			cb_result (retval);
		}

		public Task<Result<PartialList<Track>>> GetUserPurchasedTracksAsync(string user_auth_token, string order_id, int? order_line_number, int? offset, int? limit, CancellationToken cancelToken)
		{
			// The order line number is sent under the key "order_line_id". The user token travels
			// in the query here and is not used as the header override.
			return GET_PartialListAsync("purchase/getUserPurchases",
				Params("user_auth_token", user_auth_token, "order_id", order_id, "order_line_id", order_line_number, "offset", offset, "limit", limit),
				null, PartialList<Track>.Parse(Track.Parse, "tracks"), cancelToken);
		}

		public async void GetUserPurchasedAlbums(string user_auth_token, string order_id, int? order_line_number, int? offset, int? limit, ResultCallback<PartialList<Album>> cb_result)
		{
			Result<PartialList<Album>> retval = await GetUserPurchasedAlbumsAsync(user_auth_token, order_id, order_line_number, offset, limit, CancellationToken.None);
			cb_result(retval);
		}

		public Task<Result<PartialList<Album>>> GetUserPurchasedAlbumsAsync(string user_auth_token, string order_id, int? order_line_number, int? offset, int? limit, CancellationToken cancelToken)
		{
			return GET_PartialListAsync("purchase/getUserPurchases",
				Params("user_auth_token", user_auth_token, "order_id", order_id, "order_line_id", order_line_number, "offset", offset, "limit", limit),
				null, PartialList<Album>.Parse(Album.Parse, "albums"), cancelToken);
		}

		public void GetUserPurchases(string user_auth_token, string order_id, int? order_line_number, int? offset, int? limit, ResultCallback<string> cb_result)
		{
			// Returns the raw response dictionary as JSON text rather than a parsed model.
			GET("purchase/getUserPurchases", Params("user_auth_token", user_auth_token, "order_id", order_id, "order_line_number", order_line_number, "offset", offset, "limit", limit),
				o => ((JDictionary)o).ToString(),
				cb_result);
		}

		public void GetAllUserPurchasedIds(ResultCallback<PurchasedIds> cb_result)
		{
			GET("purchase/getUserPurchasesIds", Params(), PurchasedIds.Parse, cb_result);
		}

		public void GetTrack(string track_id, ResultCallback<Track> cb_result)
		{
			GET("track/get", Params("track_id", track_id), Track.Parse, cb_result);
		}

		public void GetFileUrl(string track_id, FormatId? format, FileIntent? intent, ResultCallback<StreamUrl> cb_result)
		{
			// The format is sent as its integer enum value and the intent through ToApiString.
			// Each one is dropped from the query when it is null.
			GET("track/getFileUrl", Params("track_id", track_id, "format_id", (format != null) ? (int)format : (int?)null, "intent", (intent != null) ? intent.Value.ToApiString() : null),
				StreamUrl.Parse, cb_result);
		}

		public void SearchTracks(string query, int? offset, int? limit, ResultCallback<PartialList<Track>> cb_result)
		{
			GET_PartialList("track/search", Params("query", query, "offset", offset, "limit", limit),
				PartialList<Track>.Parse(Track.Parse, "tracks"), cb_result);
		}

		public void ReportStreamingStart(List<StreamEvent> ev, ResultCallback<string> cb_result)
		{
			// Each event is converted to JSON, and the whole list is encoded into one string that
			// becomes the "events" field of a form-encoded body.
			var jev = new JList(from x in ev select x.ToJson());
			// This reaches the POST overload that takes a body and null QueryParams, so the URL
			// ends in a bare "?" and carries no signature.
			POST("track/reportStreamingStart", ParamsBody("events", JSON.JsonEncode(jev)),
				o => o.GetString("status"), cb_result);
		}

		public void ReportStreamingEnd(List<StreamEvent> ev, ResultCallback<string> cb_result)
		{
			var jev = new JList(from x in ev select x.ToJson());
			POST("track/reportStreamingEnd", ParamsBody("events", JSON.JsonEncode(jev)),
				o => o.GetString("status"), cb_result);
		}

		public void GetBannerList(int? offset, int? limit, ResultCallback<PartialList<BannerItem>> cb_result)
		{
			// Plain GET with a list parser, so no paging takes place for large limits.
			GET("banner/list", Params("offset", offset, "limit", limit),
				PartialList<BannerItem>.Parse(BannerItem.Parse, null), cb_result);
		}

		public async void GetAlbumsList(string fulltext_query, List<string> filter_genre_ids,
				List<LibraryQuality?> filter_qualities, List<LibrarySource?> filter_sources, 
				int? offset, int? limit, DateTime? modified_since,
				ResultCallback<PartialList<Album>> cb_result)
		{
			Result<PartialList<Album>> retval = await GetAlbumsListAsync (fulltext_query, filter_genre_ids, filter_qualities, filter_sources, offset, limit, modified_since, CancellationToken.None);
			cb_result (retval);
		}

		public Task<Result<PartialList<Album>>> GetAlbumsListAsync(string fulltext_query, List<string> filter_genre_ids,
			List<LibraryQuality?> filter_qualities, List<LibrarySource?> filter_sources, 
			int? offset, int? limit, DateTime? modified_since,
			CancellationToken cancelToken)
		{
			// Genre ids are comma-joined, and each quality and source is converted with
			// ToApiString before joining. modified_since goes through
			// QobuzUtils.ToUnixTimeSeconds, and null filters are dropped from the query.
			return GET_PartialListAsync("userLibrary/getAlbumsList", Params(
				"fulltext", fulltext_query, 
				"genres", filter_genre_ids != null ? string.Join(",", filter_genre_ids) : null,
				"quality", filter_qualities != null ? string.Join(",", (from x in filter_qualities select x.ToApiString())) : null,
				"source", filter_sources != null ? string.Join(",", (from x in filter_sources select x.ToApiString())) : null,
				"offset", offset, "limit", limit, "modified_since", QobuzUtils.ToUnixTimeSeconds(modified_since)),
				null, PartialList<Album>.Parse(Album.Parse, null), cancelToken);
		}

		public async void GetTracksList(string fulltext_query, List<string> filter_genre_ids,
				List<LibraryQuality?> filter_qualities, List<LibrarySource?> filter_sources, 
				int? offset, int? limit, DateTime? modified_since,
				ResultCallback<PartialList<Track>> cb_result)
		{
			Result<PartialList<Track>> retval = await GetTracksListAsync (fulltext_query, filter_genre_ids, filter_qualities, filter_sources, offset, limit, modified_since, CancellationToken.None);
			cb_result (retval);
		}

		public Task<Result<PartialList<Track>>> GetTracksListAsync(string fulltext_query, List<string> filter_genre_ids,
			List<LibraryQuality?> filter_qualities, List<LibrarySource?> filter_sources, 
			int? offset, int? limit, DateTime? modified_since,
			CancellationToken cancelToken)
		{
			return GET_PartialListAsync("userLibrary/getTracksList", Params(
				"fulltext", fulltext_query, 
				"genres", filter_genre_ids != null ? string.Join(",", filter_genre_ids) : null,
				"quality", filter_qualities != null ? string.Join(",", (from x in filter_qualities select x.ToApiString())) : null,
				"source", filter_sources != null ? string.Join(",", (from x in filter_sources select x.ToApiString())) : null,
				"offset", offset, "limit", limit, "modified_since", QobuzUtils.ToUnixTimeSeconds(modified_since)),
				null, PartialList<Track>.Parse(Track.Parse, null), cancelToken);
		}

		public async void GetArtistsList(string fulltext_query, List<string> filter_genre_ids,
				List<LibraryQuality?> filter_qualities, List<LibrarySource?> filter_sources, 
				int? offset, int? limit, DateTime? modified_since,
				ResultCallback<PartialList<Artist>> cb_result)
		{
			Result<PartialList<Artist>> retval = await GetArtistsListAsync (fulltext_query, filter_genre_ids, filter_qualities, filter_sources, offset, limit, modified_since, CancellationToken.None);
			cb_result (retval);
		}

		public Task<Result<PartialList<Artist>>> GetArtistsListAsync(string fulltext_query, List<string> filter_genre_ids,
			List<LibraryQuality?> filter_qualities, List<LibrarySource?> filter_sources, 
			int? offset, int? limit, DateTime? modified_since,
			CancellationToken cancelToken)
		{
			return GET_PartialListAsync("userLibrary/getArtistsList", Params(
				"fulltext", fulltext_query, 
				"genres", filter_genre_ids != null ? string.Join(",", filter_genre_ids) : null,
				"quality", filter_qualities != null ? string.Join(",", (from x in filter_qualities select x.ToApiString())) : null,
				"source", filter_sources != null ? string.Join(",", (from x in filter_sources select x.ToApiString())) : null,
				"offset", offset, "limit", limit, "modified_since", QobuzUtils.ToUnixTimeSeconds(modified_since)),
				null, PartialList<Artist>.Parse(Artist.Parse, null), cancelToken);
		}

		public void GetLabelsList(string fulltext_query, List<string> filter_genre_ids,
				List<LibraryQuality?> filter_qualities, List<LibrarySource?> filter_sources, 
				int? offset, int? limit, DateTime? modified_since,
				ResultCallback<PartialList<Label>> cb_result)
		{
			GET_PartialList("userLibrary/getLabelsList", Params(
				"fulltext", fulltext_query, 
				"genres", filter_genre_ids != null ? string.Join(",", filter_genre_ids) : null,
				"quality", filter_qualities != null ? string.Join(",", (from x in filter_qualities select x.ToApiString())) : null,
				"source", filter_sources != null ? string.Join(",", (from x in filter_sources select x.ToApiString())) : null,
				"offset", offset, "limit", limit, "modified_since", QobuzUtils.ToUnixTimeSeconds(modified_since)),
				PartialList<Label>.Parse(Label.Parse, null), cb_result);
		}

		public void GetArtistAlbums(string artist_id, string fulltext_query, List<string> filter_genre_ids,
				List<LibraryQuality?> filter_qualities, List<LibrarySource?> filter_sources, 
				int? offset, int? limit, DateTime? modified_since,
				ResultCallback<PartialList<Album>> cb_result)
		{
			GET_PartialList("userLibrary/getArtistAlbums", Params(
				"artist_id", artist_id, "fulltext", fulltext_query, 
				"genres", filter_genre_ids != null ? string.Join(",", filter_genre_ids) : null,
				"quality", filter_qualities != null ? string.Join(",", (from x in filter_qualities select x.ToApiString())) : null,
				"source", filter_sources != null ? string.Join(",", (from x in filter_sources select x.ToApiString())) : null,
				"offset", offset, "limit", limit, "modified_since", QobuzUtils.ToUnixTimeSeconds(modified_since)),
				PartialList<Album>.Parse(Album.Parse, null), cb_result);
		}

		public void GetLabelAlbums(string label_id, string fulltext_query, List<string> filter_genre_ids,
				List<LibraryQuality?> filter_qualities, List<LibrarySource?> filter_sources, 
				int? offset, int? limit, DateTime? modified_since,
				ResultCallback<PartialList<Album>> cb_result)
		{
			GET_PartialList("userLibrary/getLabelAlbums", Params(
				"label_id", label_id, "fulltext", fulltext_query, 
				"genres", filter_genre_ids != null ? string.Join(",", filter_genre_ids) : null,
				"quality", filter_qualities != null ? string.Join(",", (from x in filter_qualities select x.ToApiString())) : null,
				"source", filter_sources != null ? string.Join(",", (from x in filter_sources select x.ToApiString())) : null,
				"offset", offset, "limit", limit, "modified_since", QobuzUtils.ToUnixTimeSeconds(modified_since)),
				PartialList<Album>.Parse(Album.Parse, null), cb_result);
		}

		public void GetLibraryArtistInfo(string artist_id, ResultCallback<Artist> cb_result)
		{
			// Sent with limit 0, which is below the paging cap, so this is a single request.
			GET("userLibrary/getArtistInfoAndAlbums", Params("artist_id", artist_id, "limit", 0), Artist.Parse, cb_result);
		}

		public void GetLibraryAlbumInfo(string album_id, ResultCallback<Album> cb_result)
		{
			GET("userLibrary/getInfoAlbum", Params("album_id", album_id), Album.Parse, cb_result);
		}

		public void GetLibraryAlbumTracks(string album_id, string fulltext_query, List<string> filter_genre_ids,
				List<LibraryQuality?> filter_qualities, List<LibrarySource?> filter_sources, 
				int? offset, int? limit, DateTime? modified_since,
				ResultCallback<PartialList<Track>> cb_result)
		{
			GET_PartialList("userLibrary/getTracksAlbum", Params("album_id", album_id,
				"fulltext", fulltext_query, 
				 "genres", filter_genre_ids != null ? string.Join(",", filter_genre_ids) : null,
				"quality", filter_qualities != null ? string.Join(",", (from x in filter_qualities select x.ToApiString())) : null,
				"source", filter_sources != null ? string.Join(",", (from x in filter_sources select x.ToApiString())) : null,
				"offset", offset, "limit", limit, "modified_since", QobuzUtils.ToUnixTimeSeconds(modified_since)),
				PartialList<Track>.Parse(Track.Parse, null), cb_result);
		}

		public void GetLibraryLabelInfo(string label_id, ResultCallback<Label> cb_result)
		{
			GET("userLibrary/getLabelInfoAndAlbums", Params("label_id", label_id, "limit", 0),
				Label.Parse, cb_result);
		}

		public void HeadLibraryAlbum(string album_id, ResultCallback cb_result)
		{
			// The non-generic callback gets the decoded JSON as a plain object through the
			// identity parser in GET(endpoint, parameters, cb).
			GET("userLibrary/headLibraryAlbum", Params("album_id", album_id), cb_result);
		}

		public void HeadLibraryTrack(string track_id, ResultCallback cb_result)
		{
			GET("userLibrary/headLibraryTrack", Params("track_id", track_id), cb_result);
		}

		public void HeadFavoritesAlbum(string album_id, ResultCallback cb_result)
		{
			GET("userLibrary/headFavoritesAlbum", Params("album_id", album_id), cb_result);
		}

		public void HeadFavoritesTrack(string track_id, ResultCallback cb_result)
		{
			GET("userLibrary/headFavoritesTrack", Params("track_id", track_id), cb_result);
		}

		public void PutLibraryAlbums(List<string> album_ids, ResultCallback cb_result)
		{
			// string.Join throws ArgumentNullException on a null list, so a null album_ids list
			// fails before any request is made. The same holds for the three methods below.
			GET("userLibrary/putLibraryAlbums", Params("albums", string.Join(",", album_ids)), cb_result);
		}

		public void PutLibraryTracks(List<string> track_ids, ResultCallback cb_result)
		{
			GET("userLibrary/putLibraryTracks", Params("tracks", string.Join(",", track_ids)), cb_result);
		}

		public void DeleteLibraryAlbums(List<string> album_ids, ResultCallback cb_result)
		{
			GET("userLibrary/deleteLibraryAlbum", Params("albums", string.Join(",", album_ids)), cb_result);
		}

		public void DeleteLibraryTracks(List<string> track_ids, ResultCallback cb_result)
		{
			GET("userLibrary/deleteLibraryTrack", Params("tracks", string.Join(",", track_ids)), cb_result);
		}

		public Task<Result<IncrementalChangeSet>> SyncTracksAsync(string sync_token, int? limit, CancellationToken cancelToken)
		{
			// The sync token picks the point to continue from, and the parsed IncrementalChangeSet
			// is returned.
			return GET_Async("userLibrary/syncTracks", Params("sync_token", sync_token, "limit", limit),
				null, IncrementalChangeSet.Parse, cancelToken);
		}

		private Body JsonBody(object json)
		{
			// Builds a JSON request body with a UTF-8 content type.
			return new Body { Content = JSON.JsonEncode(json), ContentType = "application/json;charset=UTF-8" };
		}

		private Body ParamsBody(params object[] ps)
		{
			// Builds a form-encoded body with the same pair rules as the query parameters (even
			// count, no null key, null values skipped).
			return new Body { Content = ParamsToString(ps), ContentType = "application/x-www-form-urlencoded" };
		}

		private QueryParams Params()
		{
			// An empty parameter set. The request still gets signed when it goes through
			// GET_Async.
			return Params(new object[0]);
		}

		private QueryParams Params(params object[] ps)
		{
			return new QueryParams(ps);
		}

		private string ParamsToString(params object[] ps)
		{
			// Arguments alternate key, value. An odd count or a null key throws before anything is
			// sent.
			if (ps.Length % 2 != 0) { throw new ArgumentException("odd number of param pairs"); }
			var sb = new StringBuilder();
			for (var i = 0; i < ps.Length; i += 2) {
				if (i > 0) { sb.Append("&"); }
				var k = (string)ps[i];
				if (k == null) { throw new ArgumentException("null key"); }
				var v = ps[i + 1];
				// Pairs with a null value are left out. For example, ("a", null, "b", 2)
				// contributes only the b pair.
				if (v != null) {
					sb.Append(k);
					sb.Append("=");
					// Only the value is URL-encoded, and the key is appended as it is. For
					// example, ("events", "[...]") becomes "events=" followed by the encoded JSON
					// text.
					sb.Append(Utils.UrlEncode(v.ToString()));
				}
			}
			return sb.ToString();
		}

		private void GET(string endpoint, QueryParams parameters, ResultCallback cb_result)
		{
			// Adapts a non-generic callback by parsing with the identity function, so the callback
			// gets the decoded JSON object.
			GET<object>(endpoint, parameters, x => x, (result) => cb_result(result));
		}

		private void POST(string endpoint, QueryParams parameters, ResultCallback cb_result)
		{
			POST<object>(endpoint, parameters, (Body)null, x => x, (result) => cb_result(result));
		}

		private void POST(string endpoint, Body body, ResultCallback cb_result)
		{
			// Sends the body with an empty parameter set, so the URL still ends in "?" with
			// nothing after it.
			POST<object>(endpoint, Params(), body, x => x, (result) => cb_result(result));
		}

		private void POST<T>(string endpoint, Body body, Func<object, T> parse_json, ResultCallback<T> cb_result)
		{
			// Passes null QueryParams. String concatenation turns null into "", so the URL becomes
			// the endpoint followed by a bare "?".
			POST(endpoint, (QueryParams)null, body, parse_json, (result) => cb_result(result));
		}

		private void POST<T>(string endpoint, QueryParams parameters, Func<object, T> parse_json, ResultCallback<T> cb_result)
		{
			POST(endpoint, parameters, (Body)null, parse_json, (result) => cb_result(result));
		}

		private void DELETE(string endpoint, QueryParams parameters, ResultCallback cb_result)
		{
			DELETE<object>(endpoint, parameters, x => x, (result) => cb_result(result));
		}

		private void GET<T>(string endpoint, QueryParams parameters, Func<object, T> parse_json, ResultCallback<T> cb_result)
		{
			// Forwards with no client ETag, and so with no explicit access token in the GET_Async
			// chain either.
			GET(endpoint, parameters, (string)null, parse_json, cb_result);
		}

		private void GET_PartialList<T>(string endpoint, QueryParams parameters, Func<object, PartialList<T>> parse_json, ResultCallback<PartialList<T>> cb_result)
		{
			GET_PartialList(endpoint, parameters, (string)null, parse_json, cb_result);
		}

		/// <summary>
		/// Holds the query parameters, and it is the one place where they are formatted for the URL
		/// and hashed for the signature.
		/// </summary>
		class QueryParams
		{
			public SortedDictionary<string, object> Values { get; private set; }

			public QueryParams(object[] ps)
			{
				// The keys are kept sorted, which fixes the order they take both in the URL and in
				// the signature string. The order of the arguments does not matter.
				Values = new SortedDictionary<string, object>();

				// Parameters must come in key, value pairs, and an odd count throws.
				if (ps.Length % 2 != 0) { throw new ArgumentException("odd number of param pairs"); }
							
				for (var i = 0; i < ps.Length; i += 2) {
					var k = (string)ps[i];
					if (k == null) { throw new ArgumentException("null key"); }
					var v = ps[i + 1];
					if (v != null) {
						// Null values are not stored, so optional arguments simply vanish from the
						// query. A repeated key keeps the value it was given last.
						Values[k] = v;
					}
				}
			}
		
			public override string ToString()
			{
				var sb = new StringBuilder();
				var first = true;
				foreach (var kvp in Values) {
					var k = kvp.Key;
					var v = kvp.Value;
					if (v != null) {
						if (first)
							first = false;
						else
							sb.Append("&");

						// A list value is written as one key with comma-separated, individually
						// encoded items, and null items are skipped. For example, track_ids ["1",
						// null, "2"] becomes track_ids=1,2.
						var lv = v as IList;
						if (lv != null) {
							var first_item = true;
							foreach (var item in lv) {
								if (item != null) {
									if (first_item) {
										first_item = false;
										sb.Append(Utils.UrlEncode(k));
										sb.Append("=");
									}
									else
										sb.Append(",");

									sb.Append(Utils.UrlEncode(item.ToString()));
								}
							}
							// Skips the scalar path below, because the list has already been
							// written.
							continue;
						}

						sb.Append(Utils.UrlEncode(k));
						sb.Append("=");
						sb.Append(Utils.UrlEncode(v.ToString()));
					}
				}
				return sb.ToString();
			}

			/// <summary>
			/// Reads back the limit the caller gave. The cast works because a boxed int? with a
			/// value is a boxed int, and null values were never stored.
			/// </summary>
			internal int? Limit { get {
				object v;
				if (Values.TryGetValue("limit", out v)) {
					return (int)v;
				}
				return null;
			} }

			/// <summary>
			/// Reads back the caller's offset. Paging overwrites it with each page's offset.
			/// </summary>
			internal int? Offset { get {
				object v;
				if (Values.TryGetValue("offset", out v)) {
					return (int)v;
				}
				return null;
			}}

			/// <summary>
			/// Adds request_ts and request_sig. The signed string is the endpoint without slashes,
			/// then each sorted key followed by its value, then the timestamp, then the app secret,
			/// hashed with MD5. For example, track/get with track_id 42 starts
			/// "trackgettrack_id42".
			/// </summary>
			public void SignParams(string endpoint)
			{
				var md5 = new StringBuilder(endpoint.Replace("/", ""));

				// Drops any earlier signature first. The same QueryParams object is signed again
				// for each page, and without this step the old timestamp and signature would be
				// folded into the new hash.
				Values.Remove("request_ts");
				Values.Remove("request_sig");

				foreach (var kvp in Values) {
					var v = kvp.Value;
					if (v == null) { continue; }

					md5.Append(kvp.Key);
					var lv = v as IList;
					// Lists are joined with commas and their nulls are dropped, the same way
					// ToString writes them, so the signed text matches what the URL carries.
					md5.Append(lv != null ? string.Join(",", lv.Cast<object>().Where(x => x != null)) : v.ToString());
				}

				// The timestamp is in Unix seconds and is hashed as well as sent, so the signature
				// is tied to the moment it was made.
				var ts = QobuzUtils.ToUnixTimeSeconds(DateTime.UtcNow);
				md5.Append(ts);
				md5.Append(AppSecret);

				var sig = Utils.StringMD5(md5.ToString());

				// Stored as ordinary parameters, so ToString puts them into the URL in their
				// sorted places.
				Values["request_ts"] = ts;
				Values["request_sig"] = sig;
			}
		}

		class Body
		{
			public string Content;
			public string ContentType;
		}

		/// <summary>
		/// One outgoing request: method, full URL and an optional body.
		/// </summary>
		class Request
		{
			public string Url;
			public HttpMethod Method;
			public Body Body;

			public Request(HttpMethod method, string url, Body body = null, string client_etag = null)
			{
				Url = url;
				Method = method;
				this.Body = body;
			}
		}

		class Response
		{
			public string ContentType;
			public string Content;
		}

		private async void HTTP(Request request, string access_token, ResultCallback<Response> cb_result)
		{
			// Captures the caller's context before the await, so the callback can be posted back
			// to it afterwards.
			var cx = CallingThread.Current;

			Result<Response> result = await HTTP_Async(request, access_token, CancellationToken.None);

			// The callback runs through the captured context, not on whichever thread finished the
			// request.
			cx.Post(() => cb_result(result));
		}

		private async Task<Result<Response>> HTTP_Async(Request request, string access_token, CancellationToken canceltoken)
		{
			// Every request carries the fixed external user agent and a fresh header dictionary.
			var http_params = new Params { Url = request.Url, UserAgent = UserAgentStrings.ZalsabexExternal, Headers = new Dictionary<string, string>() };

			Log.WriteDebug("[http] beginning request {0} {1}", request.Method, request.Url);
			// An explicit access token wins. Otherwise the logged-in user's token is used, and
			// with neither, no auth header is sent.
			if (access_token != null) {
				http_params.Headers.Add("X-User-Auth-Token", access_token);
			}
			else if (LoginResult != null) {
				http_params.Headers.Add("X-User-Auth-Token", LoginResult.UserToken);
			}

			// The app id header is added on every request, whether a user is logged in or not.
			http_params.Headers.Add("X-App-Id", AppId);

			// A body is attached only to a POST that has one. A GET or DELETE never sends content.
			if (request.Method == HttpMethod.POST && request.Body != null) {
				http_params.Content = ContentFromString(request.Body.Content, request.Body.ContentType);
			}

			try {
				var http_result = await QueryAsync(request.Method, http_params, CancellationToken.None, null);

				// Any 2xx status counts as success, and the body is returned as text along with
				// its Content-Type header.
				if (http_result.StatusCode >= 200 && http_result.StatusCode < 300) {
					var text = await http_result.GetStringAsync();

					return new Response { ContentType = http_result.Headers["Content-Type"], Content = text };
				}

				// For non-2xx replies the body is read only so it can be logged before the status
				// is mapped.
				var response = await http_result.GetStringAsync();
				Log.WriteWarning("[http] error result from http request: {0}", response);

				// 400 and 402 both map to InvalidRequest.
				if (http_result.StatusCode == 400)
					return Status.InvalidRequest;

				// 401 first raises GotNotLoggedIn and then returns Unauthorized to the caller.
				if (http_result.StatusCode == 401) {
					OnNotLoggedIn();
					return Status.Unauthorized;
				}
		
				if (http_result.StatusCode == 402)
					return Status.InvalidRequest;
		
				if (http_result.StatusCode == 404)
					return Status.NotFound;

				// 999 is reported as a network error. Every other unlisted status becomes
				// UnexpectedError with the code in its message.
				if (http_result.StatusCode == 999)
					return new Result<Response>(Status.NetworkError, string.Format("got http status code: {0}", http_result.StatusCode));

				return new Result<Response>(Status.UnexpectedError, string.Format("got http status code: {0}", http_result.StatusCode));
			} catch (OperationCanceledException e) {
				return new Result<Response>(Status.NetworkTimeout, string.Format("got operationcanceled: {0}", e.ToString()));
			} catch (Exception e) {
				return new Result<Response>(Status.UnexpectedError, string.Format("got exception while sending web request: {0}", e.ToString()));
			}
		}

		/// <summary>
		/// Works in two stages: JSON decoding and then the caller's parser. A failure in either
		/// stage is logged and returned as InvalidRemoteData rather than thrown, and only a parse
		/// failure also logs the body.
		/// </summary>
		private Result<T> HandleJsonResponse<T>(string url, string etag, Func<object, T> parse_json, string responsebody)
		{
			object o;
			try {
				o = JSON.JsonDecode(responsebody);
			}
			catch (Exception e) {
				Log.WriteWarning("[http] {0} failed (json): {1}", url, e);
				return Status.InvalidRemoteData;
			}

			try {
				// When an ETag is given and the JSON is an object, it is stored under "ETag"
				// before parsing so the parser can read it.
				if (etag != null && o is JDictionary) {
					((JDictionary)o)["ETag"] = etag;
				}
				return parse_json(o);
			}
			catch (Exception e) {
				Log.WriteWarning("[http] {0} failed (deserialize): {1}", url, e);
				Log.WriteWarning("[http] content: {0}", responsebody);
				return Status.InvalidRemoteData;
			}
		}

		private async void GET_PartialList<T>(
			string endpoint, QueryParams parameters, string client_etag,
			Func<object, PartialList<T>> parse_json,
			ResultCallback<PartialList<T>> cb_result)
		{
			// The callback form of the paged GET, with no access token and no cancellation.
			Result<PartialList<T>> retval = await GET_PartialListAsync(endpoint, parameters, client_etag, parse_json, CancellationToken.None);
			cb_result (retval);
		}

		private async void GET_PartialList<T>(
			string endpoint, QueryParams parameters, string access_token, string client_etag,
			Func<object, PartialList<T>> parse_json,
			ResultCallback<PartialList<T>> cb_result)
		{
			Result<PartialList<T>> retval = await GET_PartialListAsync(endpoint, parameters, access_token, client_etag, parse_json, CancellationToken.None);
			cb_result(retval);
		}

		private async Task<Result<PartialList<T>>> GET_PartialListAsync<T>(string endpoint, QueryParams parameters, string client_etag,
			Func<object, PartialList<T>> parse_json, CancellationToken canceltoken)
		{
			// Forwards with a null access token and a null ETag, so the header falls back to
			// LoginResult's token.
			return await GET_PartialListAsync(endpoint, parameters, null, null, parse_json, canceltoken);
		}

		private async Task<Result<PartialList<T>>> GET_PartialListAsync<T>(string endpoint, QueryParams parameters, string access_token, string client_etag,
			Func<object, PartialList<T>> parse_json, CancellationToken canceltoken)
		{
			// Paging starts only when a limit was given and it is above 1000. Smaller or missing
			// limits go out as one request.
			if (parameters.Limit != null && parameters.Limit > _max_req_limit) {
				int offset, left;
				// A missing offset counts as 0, and left holds how many items are still wanted.
				offset = parameters.Offset ?? 0;
				left = parameters.Limit ?? _max_req_limit;
				var askedfor = left;
				var gotsofar = 0;

				// The joined result keeps the starting offset, and its TotalCount is updated from
				// each page.
				var ret_list = new PartialList<T> { Offset = offset, TotalCount = 0, Items = new List<T>() };

				// get pages from remote service
				while (left > 0) {
					// Each page asks for the smaller of the cap and what is still wanted. For
					// example, 2500 wanted gives 1000, then 1000, then 500.
					int pagelimit = Math.Min(_max_req_limit, left);

					// Overwrites the caller's offset and limit in place. GET_Async re-signs for
					// each page, so the new values are covered by the signature.
					parameters.Values["offset"] = offset;
					parameters.Values["limit"] = pagelimit;
					Result<PartialList<T>> result = await GET_Async(endpoint, parameters, access_token, null, parse_json, canceltoken);

					if (result.IsSuccess) {
						// got a page, stash it away
						foreach (T item in result.Value.Items) {
							ret_list.Items.Add(item);
						}
						// Collection stops when it reaches the server's total, reaches the amount
						// asked for, or a page adds nothing. For example, limit 2500 against a
						// total of 1800 returns after the second page of 800 items, because 1800
						// items are then in hand.
						ret_list.TotalCount = result.Value.TotalCount;

						// check to see if we should break;
						if (ret_list.Items.Count >= result.Value.TotalCount ||
							ret_list.Items.Count >= askedfor ||
							ret_list.Items.Count == gotsofar)
							return ret_list;

						// could be limits on remote side, pull what was returned.
						offset = result.Value.Offset + result.Value.Items.Count;
						// The offset moves by the number of items the server actually returned,
						// not by the page size, so short pages still lead to the next item. left
						// drops by the same count.
						left = left - result.Value.Items.Count;
						// Remembers the count so that a later page adding no items ends the loop
						// instead of repeating forever.
						gotsofar = ret_list.Items.Count;
					}
					else {
						// A failed page ends paging. Its status is returned, and the items already
						// gathered are discarded.
						return new Result<PartialList<T> >(result);
					}
				}
				// Reached when left has fallen to 0 or below without one of the early returns.
				return ret_list;
			}

			// Requests with a limit at or below the cap, or no limit, are sent as one GET.
			return await GET_Async(endpoint, parameters, access_token, null, parse_json, canceltoken);
		}

		private async void GET<T>(string endpoint, QueryParams parameters, string client_etag, Func<object, T> parse_json, ResultCallback<T> cb_result)
		{
			Result<T> retval = await GET_Async (endpoint, parameters, client_etag, parse_json, CancellationToken.None);
			cb_result (retval);
		}


		private async Task<Result<T>> GET_Async<T>(string endpoint, QueryParams parameters, string client_etag,
			Func<object, T> parse_json, CancellationToken canceltoken)
		{
			// Forwards with a null access token, so the header uses LoginResult's token if there
			// is one.
			return await GET_Async(endpoint, parameters, null, client_etag, parse_json, canceltoken);
		}


		private async Task<Result<T>> GET_Async<T>(string endpoint, QueryParams parameters, string access_token, string client_etag,
			Func<object, T> parse_json, CancellationToken canceltoken)
		{
			// Signing must come before the URL is built, because it adds request_ts and
			// request_sig to the parameters that ToString writes out.
			parameters.SignParams(endpoint);
			var url = BaseUrl + endpoint + "?" + parameters.ToString();

			// The client ETag goes to the Request constructor, and the cancel token is passed
			// through to HTTP_Async.
			Result<Response> intermediateResult = await HTTP_Async(new Request(HttpMethod.GET, url, null, client_etag), access_token, canceltoken);

			// On success the body is decoded and parsed. No ETag is injected on this path.
			if (intermediateResult.IsSuccess)
				return HandleJsonResponse(url, null, parse_json, intermediateResult.Value.Content);

			// A failed HTTP result is rewrapped as Result<T>, carrying its status and message to
			// the caller.
			return new Result<T>(intermediateResult);
		}

		private void POST<T>(string endpoint, QueryParams parameters, Body body, Func<object, T> parse_json, ResultCallback<T> cb_result)
		{
			// Unlike GET_Async, the URL is built from the parameters as given, with no timestamp
			// or signature added.
			var url = BaseUrl + endpoint + "?" + parameters;
			// Goes through HTTP, so the callback is posted back to the context captured when the
			// call was made.
			HTTP(new Request(HttpMethod.POST, url, body), null, (result) => {
				if (result.IsSuccess) {
					// A success with no response object is reported as a plain Success without
					// parsing.
					if (result.Value == null) {
						cb_result(Status.Success);
						return;
					}

					cb_result(HandleJsonResponse(url, null, parse_json, result.Value.Content));
				}
				else {
					cb_result(new Result<T>(result));
				}
			});
		}


		private void DELETE<T>(string endpoint, QueryParams parameters, Func<object, T> parse_json, ResultCallback<T> cb_result)
		{
			// Builds the same kind of unsigned URL as POST and sends no body.
			var url = BaseUrl + endpoint + "?" + parameters;
			HTTP(new Request(HttpMethod.DELETE, url), null, (result) => {
				if (result.IsSuccess) {
					cb_result(HandleJsonResponse(url, null, parse_json, result.Value.Content));
				}
				else {
					cb_result(new Result<T>(result));
				}
			});
		}
	}
}
