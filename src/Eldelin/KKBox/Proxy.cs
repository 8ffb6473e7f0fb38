/*
 * Wraps a remote JSON web API behind callback-based and Task-based methods that return parsed
 * Result values. Each public method builds an endpoint path plus either a QueryParams set (GET) or
 * a JSON Body (POST/DELETE), then hands a parse function to the GET/POST/DELETE helpers. All
 * requests go through HTTP_Async, which adds a bearer token (a per-call user_token, or else the
 * shared AccessToken field) and maps non-2xx codes to a Status. GET and POST failures then pass
 * through CheckKKBoxStatus, which reads the server's error object and, when a RefreshHelper is
 * set, may refresh the token and resend the request once. Paging is handled in two places:
 * GET_PartialListAsync splits one large limit into chunks, and GetAll walks pages one callback at
 * a time.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Text;
using Base;
using Zalsabex.JSONExtensions;

namespace Eldelin.KKBox
{
    /// <summary>
    /// Token fields are public and read at send time, so assigning AccessToken affects every
    /// request started afterwards, including retries issued by CheckKKBoxStatus.
    /// </summary>
    public class Proxy
    {
        // Constants
        private const string KKBoxClientId = "YOUR_KKBOX_CLIENT_ID"; // Zalsabex's KKBOX client id.

        /// <summary>
        /// Public page ceiling offered to callers; request splitting in GET_PartialListAsync is
        /// driven by _max_req_limit, not by this value.
        /// </summary>
        public static readonly int MaxPageLimit = 10000;
        /// <summary>
        /// Largest limit sent in one GET; GET_PartialListAsync splits any larger limit, e.g. limit
        /// 2500 becomes requests for 1000, 1000 and then 500.
        /// </summary>
        private const int _max_req_limit = 1000;

        /// <summary>
        /// Endpoints are appended directly after this prefix, so they must not start with "/". Only
        /// GET accepts a baseurl_override, which GetTokenInfo uses.
        /// </summary>
        private const string BaseUrl = "https://api.kkbox.com/v1.1/";
        /// <summary>
        /// Static, so shared by all instances; it logs HTTP error bodies and JSON failures, while
        /// GetAll and CheckKKBoxStatus write to Base.Log instead.
        /// </summary>
        private static readonly Logger Log = new Logger("kkbox", "kkboxdebug", "zalsabex.broker.kkbox.kkbox_debug");

        //Member variables
        private readonly IHttpCache _cache;
        private string _clientid, _clientversion;

        // Access Tokens
        public TokenInfo TokenInfo;
        /// <summary>
        /// Sent as "Bearer" token whenever a request is given no user_token. CheckKKBoxStatus
        /// compares it with the token a failed request carried before deciding to refresh.
        /// </summary>
        public string AccessToken;
        /// <summary>
        /// Within this class it is only read by GetState.
        /// </summary>
        public string RefreshToken;
        /// <summary>
        /// When null, CheckKKBoxStatus never refreshes or resends; a rejected token is reported as
        /// an error.
        /// </summary>
        public IKKBoxTokenRefreshHelper RefreshHelper;
        public int HttpGetConnectionLimit = 20;

        /// <summary>
        /// Builds a keyed snapshot of the connection state; userId and territory are null whenever
        /// TokenInfo is null, for example after Logout.
        /// </summary>
        public JDictionary GetState()
        {
            var result = new JDictionary();
            result.Add("baseUrl", BaseUrl);
            result.Add("accessToken", AccessToken);
            result.Add("refreshToken", RefreshToken);
            result.Add("userId", TokenInfo?.Subject);
            result.Add("territory", TokenInfo?.Territory);
            result.Add("deviceId", DeviceId);
            return result;
        }

        /// <summary>
        /// Null when no TokenInfo is held.
        /// </summary>
        public string UserId
        {
            get { return TokenInfo?.Subject; }
        }
        // The username of an active account, or null if not logged in.
        public string Username
        {
            get { return TokenInfo?.Username; }
        }
        /// <summary>
        /// Only reported by GetState here; the device methods below take their own deviceid
        /// argument instead of reading this property.
        /// </summary>
        public string DeviceId { get; set; }

        // Constructors
        public Proxy(IHttpCache cache = null) : this(null, null, cache) { }
        /// <summary>
        /// The cache falls back to a DummyHttpCache when none is given, so _cache is never null
        /// after construction.
        /// </summary>
        public Proxy(string clientid, string clientversion, IHttpCache cache = null)
        {
            _clientid = clientid;
            _clientversion = clientversion;
            _cache = cache ?? new DummyHttpCache();
        }

        // Checks validity of Access Token, get TokenInfo
        public void GetTokenInfo(string token, bool is_for_token_refresh, ResultCallback<TokenInfo> cb_result)
        { GET("oauth2/tokeninfo", Params("access_token", token), TokenInfo.Parse, cb_result, is_for_token_refresh, "https://account.kkbox.com/"); }

        // Logout
        public void Logout(ResultCallback<Result> cb_result)
        {
            // Clears only TokenInfo, so UserId and Username then read null while AccessToken and
            // RefreshToken keep their values.
            TokenInfo = null;
        }
        //=========Connect Web Plus GET Library======
        // Streaming URL
        public void GetPlaybackUrls(string trackid, string deviceid, ResultCallback<TrackVariants> cb_result)
        {
            // Sent as JSON body {"track_id": ..., "device_id": ...}; the POST overload used here
            // passes null query parameters, so the URL ends in a bare "?" and is not signed.
            JDictionary new_dict = new JDictionary { { "track_id", trackid }, { "device_id", deviceid } };
            POST("streaming", JsonBody(new_dict), TrackVariants.Parse, cb_result);
        }

        // Device Authorization
        public void DeviceAuthorize(string deviceid, ResultCallback<DeviceAuthorizationResult> cb_result)
        {
            // The three device calls share one shape: a JSON body holding only device_id, posted
            // to a different endpoint, with the reply parsed as DeviceAuthorizationResult.
            JDictionary new_dict = new JDictionary { { "device_id", deviceid } };
            POST("device-authorize", JsonBody(new_dict), DeviceAuthorizationResult.Parse, cb_result);
        }

        public void DeviceDeauthorize(string deviceid, ResultCallback<DeviceAuthorizationResult> cb_result)
        {
            JDictionary new_dict = new JDictionary { { "device_id", deviceid } };
            POST("device-deauthorize", JsonBody(new_dict), DeviceAuthorizationResult.Parse, cb_result);
        }

        public void DeviceCanPlay(string deviceid, ResultCallback<DeviceAuthorizationResult> cb_result)
        {
            JDictionary new_dict = new JDictionary { { "device_id", deviceid } };
            POST("canplay", JsonBody(new_dict), DeviceAuthorizationResult.Parse, cb_result);
        }
        //=========Search Operations Using Actual Web Plus Library======
        // Search Tracks

        public void SearchTracks(string query, string territory, int? offset, int? limit, ResultCallback<PartialList<Track>> cb_result)
        { GET_PartialList("search", null, Params("q", query, "type", "track", "territory", territory, "offset", offset, "limit", limit), PartialList<Track>.Parse(Track.Parse, null, "tracks"), cb_result); }

        // Search Albums

        public void SearchAlbums(string query, string territory, int? offset, int? limit, ResultCallback<PartialList<Album>> cb_result)
        { GET_PartialList("search", null, Params("q", query, "type", "album", "territory", territory, "offset", offset, "limit", limit), PartialList<Album>.Parse(Album.Parse, null, "albums"), cb_result); }

        // Search Artists
        public void SearchArtists(string query, string territory, int? offset, int? limit, ResultCallback<PartialList<Artist>> cb_result)
        { GET_PartialList("search", null, Params("q", query, "type", "artist", "territory", territory, "offset", offset, "limit", limit), PartialList<Artist>.Parse(Artist.Parse, null, "artists"), cb_result); }

        // Search Playlists
        public void SearchPlaylists(string query, string territory, int? offset, int? limit, ResultCallback<PartialList<Playlist>> cb_result)
        { GET_PartialList("search", null, Params("q", query, "type", "playlist", "territory", territory, "offset", offset, "limit", limit), PartialList<Playlist>.Parse(Playlist.Parse, null, "playlists"), cb_result); }

        // Recommendations
        // Daily recommended tracks is depricated. Use GetRecommendedTracksFromListened instead.
        public void GetDailyRecommendedTracks(string territory, int? offset, int? limit, ResultCallback<PartialList<Track>> cb_result, string etag = null)
        { GET_PartialList("me/daily-recommended-tracks", null, Params("territory", territory, "offset", offset, "limit", limit), etag, PartialList<Track>.Parse(Track.Parse), cb_result); }

        //Recommended track is function of user's listening.
        public void GetRecommendedTracksFromListened(string territory, int? offset, int? limit, ResultCallback<PartialList<Track>> cb_result, string etag = null)
        { GET_PartialList("me/recommendations-from-listened", null, Params("territory", territory, "offset", offset, "limit", limit), etag, PartialList<Track>.Parse(Track.Parse), cb_result); }

        //Seeds, These routes need a user_token
        public void GetRecommendedSeedTracks(string user_token, string territory, int? offset, int? limit, ResultCallback<PartialList<Track>> cb_result, string etag = null)
        { GET_PartialList("me/recommended-seed-tracks", user_token, Params("territory", territory, "offset", offset, "limit", limit), etag, PartialList<Track>.Parse(Track.Parse, null, "seed_tracks"), cb_result); }
        /// <summary>
        /// The track id becomes part of the path. A non-null user_token replaces AccessToken in the
        /// Authorization header; GetAllPlaylistTracks passes null and a playlist id here, so the
        /// shared token is used.
        /// </summary>
        public void GetRecommendedTracksFromSeed(string user_token, string trackId, string territory, int? offset, int? limit, ResultCallback<PartialList<Track>> cb_result, string etag = null)
        { GET_PartialList("me/recommended-seed-tracks/" + trackId, user_token, Params("territory", territory, "offset", offset, "limit", limit), etag, PartialList<Track>.Parse(Track.Parse, null, "tracks"), cb_result); }

        /// <summary>
        /// This path ends in "/", so the URL reads ".../recommended-tracks/?" before the query
        /// string.
        /// </summary>
        public void GetRecommendedTracks(string trackId, string territory, int? offset, int? limit, ResultCallback<PartialList<Track>> cb_result, string etag = null)
        { GET_PartialList("tracks/" + trackId + "/recommended-tracks/", null, Params("territory", territory, "offset", offset, "limit", limit), etag, PartialList<Track>.Parse(Track.Parse, null, "tracks"), cb_result); }

        // Multiple Track Metadata
        //Careful, now returns a PartialList instead of Track.
        public void GetMultipleTracks(string trackids, string territory, ResultCallback<PartialList<Track>> cb_result)
        { GET_PartialList("tracks", null, Params("ids", trackids, "territory", territory), PartialList<Track>.Parse(Track.Parse, "data"), cb_result); }

        // Single Track Metadata
        public void GetTrack(string trackid, string territory, ResultCallback<Track> cb_result)
        { GET("tracks/" + trackid, Params("territory", territory), Track.Parse, cb_result); }

        // Single Album Metadata
        public void GetAlbum(string albumid, string territory, ResultCallback<Album> cb_result)
        { GET("albums/" + albumid, Params("territory", territory), Album.Parse, cb_result); }

        // Album Tracks
        public void GetAlbumTracks(string albumid, string territory, int? offset, int? limit, ResultCallback<PartialList<Track>> cb_result)
        { GET_PartialList("albums/" + albumid + "/tracks", null, Params("territory", territory, "offset", offset, "limit", limit), PartialList<Track>.Parse(Track.Parse), cb_result); }

        // Single Artist Metatdata
        public void GetArtist(string artistid, string territory, ResultCallback<Artist> cb_result)
        { GET("artists/" + artistid, Params("territory", territory), Artist.Parse, cb_result); }

        // Artist's Albums
        public void GetArtistAlbums(string artistid, string territory, int? offset, int? limit, ResultCallback<PartialList<Album>> cb_result)
        { GET_PartialList("artists/" + artistid + "/albums", null, Params("territory", territory, "offset", offset, "limit", limit), PartialList<Album>.Parse(Album.Parse), cb_result); }

        // Related Artists
        public void GetRelatedArtists(string artistid, string territory, int? offset, int? limit, ResultCallback<PartialList<Artist>> cb_result)
        { GET_PartialList("artists/" + artistid + "/related-artists", null, Params("territory", territory, "offset", offset, "limit", limit), PartialList<Artist>.Parse(Artist.Parse), cb_result); }

        // Artist's Top Tracks
        public void GetArtistTopTracks(string artistid, string territory, int? offset, int? limit, ResultCallback<PartialList<Track>> cb_result)
        { GET_PartialList("artists/" + artistid + "/top-tracks", null, Params("territory", territory, "offset", offset, "limit", limit), PartialList<Track>.Parse(Track.Parse), cb_result); }


        // Playlists (Public and Shared)
        public async void GetPlaylist(string playlist_id, string playlist_type, string territory, ResultCallback<Playlist> cb_result)
        { var t = await GetPlaylistAsync(playlist_id, playlist_type, territory, System.Threading.CancellationToken.None); cb_result(t); }

        /// <summary>
        /// Maps a playlist type to a path prefix that already ends in "/", so the id is appended
        /// directly. Types outside these five, including the Genre, Mood, Radio and Seed types that
        /// GetAllPlaylistTracks accepts, throw NotImplementedException; a null type is reported as
        /// "NULL".
        /// </summary>
        internal string GetPlaylistEndpoint(string playlist_type)
        {
            switch (playlist_type)
            {
                case "Private": return "me/playlists/";
                case "Shared": return "shared-playlists/";
                case "NewHits": return "new-hits-playlists/";
                case "Session": return "session-playlists/";
                case "Featured": return "featured-playlists/";
                default: throw new NotImplementedException("[kkbox/proxy] Unrecognized playlist type for GetPlaylistEndpoint: " + (playlist_type ?? "NULL"));
            }

        }
        /// <summary>
        /// Because this method is not itself async, an unknown playlist_type throws from the call
        /// rather than through the returned Task.
        /// </summary>
        public Task<Result<Playlist>> GetPlaylistAsync(string playlist_id, string playlist_type, string territory, System.Threading.CancellationToken cancelToken)
        {
            // No user token or etag is passed, and the final false lets a failure go through
            // CheckKKBoxStatus for a possible token refresh.
            return GET_Async(GetPlaylistEndpoint(playlist_type) + playlist_id, null, Params("territory", territory), null, Playlist.Parse, cancelToken, false);
        }

        // This is an internal method.
        private void GetAll<T>(Action<int, int, ResultCallback<PartialList<T>>> one, ResultCallback<IList<T>> cb_result)
        {
            // offset and ret are captured by the spin lambda and live across every page request of
            // one GetAll call.
            int offset = 0;
            var ret = new List<T>();
            // Declared as null first so the lambda below can call itself for the next page.
            Action spin = null;

            // Asks for pages of 50, but the wrapper lambdas passed in may ignore count. Most of
            // them request 500 or 100 per page instead.
            spin = () => one(offset, 50, result =>
            {
                if (result.IsSuccess)
                {
                    ret.AddRange(result.Value.Items);
                    // Stops when the server says the end is reached or a page holds fewer than 50
                    // items. With 500-item pages and TotalCount 1200: offsets 0 and 500 return 500
                    // each, then offset 1000 returns 200, and 1000+200 >= 1200 ends the loop. An
                    // empty page also ends it, because 0 < 50.
                    if (result.Value.Offset + result.Value.Items.Count >= result.Value.TotalCount || result.Value.Items.Count < 50)
                    {
                        cb_result(ret);
                        return;
                    }

                    // The next offset comes from the server-reported Offset plus the items
                    // received, not from a local counter.
                    offset = result.Value.Offset + result.Value.Items.Count;
                    spin();
                }
                else
                {
                    // A failed page is logged, and the items gathered so far are delivered through
                    // the same callback in place of an error result.
                    Base.Log.WriteWarning("[kkbox] failed to load playlist items at offset {0}. Returning partial playlist.", offset);
                    cb_result(ret);
                }
            });
            // Starts the first request; each later request is issued from inside the previous
            // callback, so pages are fetched one at a time and in order.
            spin();
        }

        // Get All Playlist Tracks
        public Task<Result<IList<Track>>> GetAllPlaylistTracksAsync(string playlisttype, string playlistid, string territory)
        {
            // Bridges the callback API to a Task; the Task completes only when
            // GetAllPlaylistTracks invokes its callback.
            var tcs = new TaskCompletionSource<Result<IList<Track>>>();
            GetAllPlaylistTracks(playlisttype, playlistid, territory, (Result<IList<Track>> result) => tcs.SetResult(result));
            return tcs.Task;
        }

        /// <summary>
        /// Picks the track-listing endpoint from an exact, case-sensitive match on the type string.
        /// </summary>
        public void GetAllPlaylistTracks(string playlisttype, string playlistid, string territory, ResultCallback<IList<Track>> cb_result)
        {
            // We need to check what type of playlist this is to make the right API request.
            // Collection section should use Private Playlist Type, "Curated" playlist should use Featured Playlist Type.

            if (playlisttype == "Private")
            {
                // The five playlist-type branches ignore GetAll's count and ask for 500 per page.
                // The Genre, Mood, Radio and Seed branches pass count (50) through.
                GetAll<Track>((offset, count, cb) => GetPrivatePlaylistTracks(playlistid, territory, offset, 500, cb), cb_result);
            }

            else if (playlisttype == "Shared")
            {
                GetAll<Track>((offset, count, cb) => GetSharedPlaylistTracks(playlistid, territory, offset, 500, cb), cb_result);
            }

            else if (playlisttype == "NewHits")
            {
                GetAll<Track>((offset, count, cb) => GetNewHitsPlaylistTracks(playlistid, territory, offset, 500, cb), cb_result);
            }

            else if (playlisttype == "Session")
            {
                GetAll<Track>((offset, count, cb) => GetSessionPlaylistTracks(playlistid, territory, offset, 500, cb), cb_result);
            }

            else if (playlisttype == "Featured")
            {
                GetAll<Track>((offset, count, cb) => GetFeaturedPlaylistTracks(playlistid, territory, offset, 500, cb), cb_result);
            }

            else if (playlisttype == "Genre")
            {
                // A null user_token makes these station and category requests use the shared
                // AccessToken.
                GetAll<Track>((offset, count, cb) => GetGenreStationTracks(null, playlistid, territory, offset, count, cb), cb_result);
            }

            else if (playlisttype == "Mood")
            {
                GetAll<Track>((offset, count, cb) => GetMoodStationTracks(null, playlistid, territory, offset, count, cb), cb_result);
            }

            else if (playlisttype == "Radio")
            {
                GetAll<Track>((offset, count, cb) => GetRadioCategoryTracks(null, playlistid, territory, offset, count, cb), cb_result);
            }
            //This is a special "Recommendation of the day" list based on your KKBOX radio listening and your history.
            else if (playlisttype == "Seed")
            {
                // For the Seed type, the playlist id is used as the seed track id.
                GetAll<Track>((offset, count, cb) => GetRecommendedTracksFromSeed(null, playlistid, territory, offset, count, cb), cb_result);
            }
            else
            {
                // Unknown types are answered at once with InvalidRequest, and no HTTP request is
                // made.
                cb_result(new Result<IList<Track>>(Status.InvalidRequest, "[kkbox/proxy] Unrecognized playlist type: " + (playlisttype ?? "NULL")));
            }
        }

        //Charts 
        public void GetChartPlaylists(string territory, int? offset, int? limit, ResultCallback<PartialList<Playlist>> cb_result)
        { GET_PartialList("charts", null, Params("territory", territory, "offset", offset, "limit", limit), PartialList<Playlist>.Parse(Playlist.Parse), cb_result); }

        /// <summary>
        /// Single chart metadata. Unlike the list and track calls beside it, it takes no paging
        /// parameters.
        /// </summary>
        public void GetChartPlaylist(string playlistid, string territory, ResultCallback<Playlist> cb_result)
        { GET("charts/" + playlistid, Params("territory", territory), Playlist.Parse, cb_result); }

        public void GetChartPlaylistTracks(string playlistid, string territory, int? offset, int? limit, ResultCallback<PartialList<Track>> cb_result)
        { GET_PartialList("charts/" + playlistid + "/tracks", null, Params("territory", territory, "offset", offset, "limit", limit), PartialList<Track>.Parse(Track.Parse), cb_result); }

        //Featured Playlists
        public void GetFeaturedPlaylists(string territory, int? offset, int? limit, ResultCallback<PartialList<Playlist>> cb_result)
        { GET_PartialList("featured-playlists", null, Params("territory", territory, "offset", offset, "limit", limit), PartialList<Playlist>.Parse(Playlist.Parse), cb_result); }

        public void GetFeaturedPlaylist(string playlistid, string territory, ResultCallback<Playlist> cb_result)
        { GET("featured-playlists/" + playlistid, Params("territory", territory), Playlist.Parse, cb_result); }

        public void GetFeaturedPlaylistTracks(string playlistid, string territory, int? offset, int? limit, ResultCallback<PartialList<Track>> cb_result)
        { GET_PartialList("featured-playlists/" + playlistid + "/tracks", null, Params("territory", territory, "offset", offset, "limit", limit), PartialList<Track>.Parse(Track.Parse), cb_result); }

        // New Hits Playlists
        public void GetNewHitsPlaylists(string territory, int? offset, int? limit, ResultCallback<PartialList<Playlist>> cb_result)
        { GET_PartialList("new-hits-playlists", null, Params("territory", territory, "offset", offset, "limit", limit), PartialList<Playlist>.Parse(Playlist.Parse), cb_result); }

        public void GetNewHitsPlaylist(string playlistid, string territory, ResultCallback<Playlist> cb_result)
        { GET("new-hits-playlists/" + playlistid, Params("territory", territory), Playlist.Parse, cb_result); }

        public void GetNewHitsPlaylistTracks(string playlistid, string territory, int? offset, int? limit, ResultCallback<PartialList<Track>> cb_result)
        { GET_PartialList("new-hits-playlists/" + playlistid + "/tracks", null, Params("territory", territory, "offset", offset, "limit", limit), PartialList<Track>.Parse(Track.Parse), cb_result); }

        // Session Playlists
        public void GetSessionPlaylists(string territory, int? offset, int? limit, ResultCallback<PartialList<Playlist>> cb_result)
        { GET_PartialList("session-playlists", null, Params("territory", territory, "offset", offset, "limit", limit), PartialList<Playlist>.Parse(Playlist.Parse), cb_result); }

        public void GetSessionPlaylist(string playlistid, string territory, ResultCallback<Playlist> cb_result)
        { GET("session-playlists/" + playlistid, Params("territory", territory), Playlist.Parse, cb_result); }

        public void GetSessionPlaylistTracks(string playlistid, string territory, int? offset, int? limit, ResultCallback<PartialList<Track>> cb_result)
        { GET_PartialList("session-playlists/" + playlistid + "/tracks", null, Params("territory", territory, "offset", offset, "limit", limit), PartialList<Track>.Parse(Track.Parse), cb_result); }

        // Get Public shared playlist metadata
        public void GetSharedPlaylist(string playlistid, string territory, ResultCallback<Playlist> cb_result)
        { GET("shared-playlists/" + playlistid, Params("territory", territory), Playlist.Parse, cb_result); }
        // Get Public Shared Playlist Tracks
        public void GetSharedPlaylistTracks(string playlistid, string territory, int? offset, int? limit, ResultCallback<PartialList<Track>> cb_result)
        { GET_PartialList("shared-playlists/" + playlistid + "/tracks", null, Params("territory", territory, "offset", offset, "limit", limit), PartialList<Track>.Parse(Track.Parse), cb_result); }

        // Get Categories includes all subcategories of: mood-stations, genre-stations,
        // featured-playlist-categories, children-categories, radio-categories, and new-release-categories
        public void GetChildrenMainCategories(string territory, int? offset, int? limit, ResultCallback<PartialList<Category>> cb_result)
        { GET_PartialList("children-categories/", null, Params("territory", territory, "offset", offset, "limit", limit), PartialList<Category>.Parse(Category.Parse), cb_result); }

        /// <summary>
        /// Uses the same path as the main-category listing plus the category id, and passes
        /// "subcategories" to the list parser.
        /// </summary>
        public void GetChildrenSubcategories(string categoryid, string territory, int? offset, int? limit, ResultCallback<PartialList<Category>> cb_result)
        { GET_PartialList("children-categories/" + categoryid, null, Params("territory", territory, "offset", offset, "limit", limit), PartialList<Category>.Parse(Category.Parse, "subcategories"), cb_result); }

        public void GetPlaylistsOfChildrenCategory(string categoryid, string territory, int? offset, int? limit, ResultCallback<PartialList<Playlist>> cb_result)
        { GET_PartialList("children-categories/" + categoryid + "/playlists", null, Params("territory", territory, "offset", offset, "limit", limit), PartialList<Playlist>.Parse(Playlist.Parse), cb_result); }

        // Get Featured Playlist Categories
        public void GetFeaturedPlaylistCategories(string territory, int? offset, int? limit, ResultCallback<PartialList<Category>> cb_result)
        { GET_PartialList("featured-playlist-categories/", null, Params("territory", territory, "offset", offset, "limit", limit), PartialList<Category>.Parse(Category.Parse), cb_result); }

        public void GetFeaturedPlaylistCategory(string categoryid, string territory, ResultCallback<Category> cb_result)
        { GET("featured-playlist-categories/" + categoryid, Params("territory", territory), Category.Parse, cb_result); }

        public void GetPlaylistsOfFeaturedCategory(string categoryid, string territory, int? offset, int? limit, ResultCallback<PartialList<Playlist>> cb_result)
        { GET_PartialList("featured-playlist-categories/" + categoryid + "/playlists", null, Params("territory", territory, "offset", offset, "limit", limit), PartialList<Playlist>.Parse(Playlist.Parse), cb_result); }

        // Get New Release Categories
        public void GetNewReleaseCategories(string territory, int? offset, int? limit, ResultCallback<PartialList<Category>> cb_result)
        { GET_PartialList("new-release-categories/", null, Params("territory", territory, "offset", offset, "limit", limit), PartialList<Category>.Parse(Category.Parse), cb_result); }

        public void GetNewReleaseCategory(string categoryid, string territory, ResultCallback<Category> cb_result)
        { GET("new-release-categories/" + categoryid, Params("territory", territory), Category.Parse, cb_result); }

        public void GetAlbumsOfNewReleaseCategory(string categoryid, string territory, int? offset, int? limit, ResultCallback<PartialList<Album>> cb_result)
        { GET_PartialList("new-release-categories/" + categoryid + "/albums", null, Params("territory", territory, "offset", offset, "limit", limit), PartialList<Album>.Parse(Album.Parse), cb_result); }

        // Radio categories
        public void GetRadioCategories(string territory, int? offset, int? limit, ResultCallback<PartialList<Category>> cb_result)
        { GET_PartialList("radio-categories/", null, Params("territory", territory, "offset", offset, "limit", limit), PartialList<Category>.Parse(Category.Parse), cb_result); }

        /// <summary>
        /// Only territory is placed in the query string for this call.
        /// </summary>
        public void GetRadioCategory(string categoryid, string territory, int? offset, int? limit, ResultCallback<Category> cb_result)
        { GET("radio-categories/" + categoryid, Params("territory", territory), Category.Parse, cb_result); }

        public void GetRadioCategoryTracks(string user_token, string categoryid, string territory, int? offset, int? limit, ResultCallback<PartialList<Track>> cb_result)
        { GET_PartialList("radio-categories/" + categoryid + "/tracks", user_token, Params("territory", territory, "offset", offset, "limit", limit), PartialList<Track>.Parse(Track.Parse), cb_result); }

        // Genre Stations

        public void GetGenreStations(string territory, int? offset, int? limit, ResultCallback<PartialList<GenreStation>> cb_result)
        { GET_PartialList("genre-stations", null, Params("territory", territory, "offset", offset, "limit", limit), PartialList<GenreStation>.Parse(GenreStation.Parse), cb_result); }

        public void GetGenreStation(string stationid, string territory, ResultCallback<GenreStation> cb_result)
        { GET("genre-stations/" + stationid, Params("territory", territory), GenreStation.Parse, cb_result); }

        /// <summary>
        /// Tracks are read from the station resource itself, not from a /tracks sub-path. The list
        /// parser is pointed at the "tracks" key.
        /// </summary>
        public void GetGenreStationTracks(string user_token, string stationid, string territory, int? offset, int? limit, ResultCallback<PartialList<Track>> cb_result)
        { GET_PartialList("genre-stations/" + stationid, user_token, Params("territory", territory, "offset", offset, "limit", limit), PartialList<Track>.Parse(Track.Parse, null, "tracks"), cb_result); }

        // Mood Stations

        public void GetMoodStations(string territory, int? offset, int? limit, ResultCallback<PartialList<MoodStation>> cb_result)
        { GET_PartialList("mood-stations", null, Params("territory", territory, "offset", offset, "limit", limit), PartialList<MoodStation>.Parse(MoodStation.Parse), cb_result); }

        public void GetMoodStation(string stationid, string territory, ResultCallback<MoodStation> cb_result)
        { GET("mood-stations/" + stationid, Params("territory", territory), MoodStation.Parse, cb_result); }

        /// <summary>
        /// Same shape as GetGenreStationTracks: the track list comes from the station resource
        /// under the "tracks" key.
        /// </summary>
        public void GetMoodStationTracks(string user_token, string stationid, string territory, int? offset, int? limit, ResultCallback<PartialList<Track>> cb_result)
        { GET_PartialList("mood-stations/" + stationid, user_token, Params("territory", territory, "offset", offset, "limit", limit), PartialList<Track>.Parse(Track.Parse, null, "tracks"), cb_result); }

        // User's profile
        public void GetUserProfile(string userid, ResultCallback<User> cb_result)
        { GET("me", Params(), User.Parse, cb_result); }

        // User's Collected Albums
        public void GetCurrentUserCollectedAlbums(string user_token, string territory, int? offset, int? limit, ResultCallback<PartialList<Album>> cb_result)
        { GET_PartialList("me/album-collection", user_token, Params("territory", territory, "offset", offset, "limit", limit), PartialList<Album>.Parse(Album.Parse), cb_result); }

        /// <summary>
        /// Collects every collected album by paging through GetAll, 500 per request.
        /// </summary>
        public void GetAllUserCollectedAlbums(string territory, ResultCallback<IList<Album>> cb_result)
        {
            GetAll<Album>((offset, count, cb) => GetCurrentUserCollectedAlbums(null, territory, offset, 500, cb), cb_result);
        }
        /// <summary>
        /// Task bridge over the callback version; the Task completes when that callback fires.
        /// </summary>
        public Task<Result<IList<Album>>> GetAllUserCollectedAlbumsAsync(string territory)
        {
            var tcs = new TaskCompletionSource<Result<IList<Album>>>();
            GetAllUserCollectedAlbums(territory, (Result<IList<Album>> res) => tcs.SetResult(res));
            return tcs.Task;
        }
        // User's Collected Tracks
        public void GetAllUserCollectedTracks(string territory, ResultCallback<IList<Track>> cb_result)
        {
            // Pages the favorite-tracks endpoint 500 at a time through GetAll.
            GetAll<Track>((offset, count, cb) => GetCurrentUserCollectedTracks(null, territory, offset, 500, cb), cb_result);
        }
        public Task<Result<IList<Track>>> GetAllUserCollectedTracksAsync(string territory)
        {
            var tcs = new TaskCompletionSource<Result<IList<Track>>>();
            GetAllUserCollectedTracks(territory, (Result<IList<Track>> res) => tcs.SetResult(res));
            return tcs.Task;
        }
        /// <summary>
        /// The same "me/favorite" path is read here, added to by AddTracksToCollection, and cleared
        /// by DeleteTrackFavorites.
        /// </summary>
        public void GetCurrentUserCollectedTracks(string user_token, string territory, int? offset, int? limit, ResultCallback<PartialList<Track>> cb_result)
        { GET_PartialList("me/favorite", user_token, Params("territory", territory, "offset", offset, "limit", limit), PartialList<Track>.Parse(Track.Parse), cb_result); }

        /// <summary>
        /// Takes no user_token, so the shared AccessToken is always sent.
        /// </summary>
        public void GetCurrentUserCollectedPlaylists(string territory, int? offset, int? limit, ResultCallback<PartialList<Playlist>> cb_result)
        { GET_PartialList("me/playlist-collection", null, Params("territory", territory, "offset", offset, "limit", limit), PartialList<Playlist>.Parse(Playlist.Parse), cb_result); }

        // Get all collected playlists
        public void GetAllCollectedPlaylists(string territory, ResultCallback<IList<Playlist>> cb_result)
        {
            // Playlist collections are paged 100 at a time.
            GetAll<Playlist>((offset, count, cb) => GetCurrentUserCollectedPlaylists(territory, offset, 100, cb), cb_result);
        }
        public Task<Result<IList<Playlist>>> GetAllCollectedPlaylistsAsync(string territory)
        {
            var tcs = new TaskCompletionSource<Result<IList<Playlist>>>();
            GetAllCollectedPlaylists(territory, (Result<IList<Playlist>> res) => tcs.SetResult(res));
            return tcs.Task;
        }

        // User's created Playlist
        //Get all private playlists
        public void GetAllPrivatePlaylists(string territory, ResultCallback<IList<Playlist>> cb_result)
        {
            // Private playlists are paged 100 at a time.
            GetAll<Playlist>((offset, count, cb) => GetCurrentUserPrivatePlaylists(offset, 100, cb), cb_result);
        }
        public Task<Result<IList<Playlist>>> GetAllPrivatePlaylistsAsync(string territory)
        {
            var tcs = new TaskCompletionSource<Result<IList<Playlist>>>();
            GetAllPrivatePlaylists(territory, (Result<IList<Playlist>> res) => tcs.SetResult(res));
            return tcs.Task;
        }
        /// <summary>
        /// Only offset and limit go into the query; no territory is sent.
        /// </summary>
        public void GetCurrentUserPrivatePlaylists(int? offset, int? limit, ResultCallback<PartialList<Playlist>> cb_result)
        { GET_PartialList("me/playlists", null, Params("offset", offset, "limit", limit), PartialList<Playlist>.Parse(Playlist.Parse), cb_result); }

        public void GetPrivatePlaylist(string playlistid, string territory, ResultCallback<Playlist> cb_result)
        { GET("me/playlists/" + playlistid, Params("territory", territory), Playlist.Parse, cb_result); }

        /// <summary>
        /// Used by GetAllPlaylistTracks for the "Private" type, with 500 items per page.
        /// </summary>
        public void GetPrivatePlaylistTracks(string playlistid, string territory, int? offset, int? limit, ResultCallback<PartialList<Track>> cb_result)
        { GET_PartialList("me/playlists/" + playlistid + "/tracks", null, Params("territory", territory, "offset", offset, "limit", limit), PartialList<Track>.Parse(Track.Parse), cb_result); }

        // User's shared Playlists (Playlists shared by others)
        public void GetCurrentUserSharedPlaylists(int? offset, int? limit, ResultCallback<PartialList<Playlist>> cb_result)
        { GET_PartialList("me/shared-playlists", null, Params("offset", offset, "limit", limit), PartialList<Playlist>.Parse(Playlist.Parse, "playlists"), cb_result); }

        // Add Tracks to Collection
        public Task<Result<string>> AddTracksToCollection(IList<string> trackids, System.Threading.CancellationToken cancelToken)
        {
            // Builds the body {"track_ids": [...]}. The reply is returned as the decoded JSON's
            // ToString text rather than as a parsed model.
            var newdict = new JDictionary { { "track_ids", trackids } };
            // Null query parameters leave the URL ending in "?". A failure can go through
            // CheckKKBoxStatus and one token refresh.
            return POST_Async("me/favorite", null, JsonBody(newdict), (x => x.ToString()), cancelToken);
        }

        // Add Albums to Collection
        public Task<Result<string>> AddAlbumsToCollection(IList<string> albumids, System.Threading.CancellationToken cancelToken)
        {
            // Same shape as AddTracksToCollection, using the album_ids key and the
            // album-collection endpoint.
            var newdict = new JDictionary { { "album_ids", albumids } };
            return POST_Async("me/album-collection", null, JsonBody(newdict), (x => x.ToString()), cancelToken);
        }

        // Delete Tracks or Albums from Collection
        public void DeleteTrackFavorites(IList<string> trackids, ResultCallback cb_result)
        {
            // Goes through the callback-based DELETE path, which has no token-refresh step; a
            // rejected token comes straight back as Unauthorized.
            var newdict = new JDictionary { { "track_ids", trackids } };
            DELETE("me/favorite", JsonBody(newdict), cb_result);
        }
        public void DeleteAlbumFavorites(IList<string> albumids, ResultCallback cb_result)
        {
            // Same shape as DeleteTrackFavorites, using the album_ids key and the album-collection
            // endpoint.
            var newdict = new JDictionary { { "album_ids", albumids } };
            DELETE("me/album-collection", JsonBody(newdict), cb_result);
        }

        // Delete Playlist from Collections
        public Task<Result<string>> DeleteSharedPlaylist(IList<string> playlistids, System.Threading.CancellationToken cancelToken)
        {
            // DELETE_Async returns failures as received, without a status check or token refresh.
            var newdict = new JDictionary { { "playlist_ids", playlistids } };
            return DELETE_Async("me/playlist-collection", null, JsonBody(newdict), (x => x.ToString()));
        }
        public Task<Result<string>> DeletePrivatePlaylist(IList<string> playlistids, System.Threading.CancellationToken cancelToken)
        {
            var newdict = new JDictionary { { "playlist_ids", playlistids } };
            return DELETE_Async("me/playlists", null, JsonBody(newdict), (x => x.ToString()));
        }

        // Create a playlist
        public void CreatePrivatePlaylist(string name, ResultCallback<Result> cb_result)
        {
            // A null parse function makes POST<T> wrap the raw Response result instead of decoding
            // JSON.
            var newdict = new JDictionary { { "name", name } };
            POST("me/playlists", JsonBody(newdict), null, cb_result);
        }

        // Add Tracks to a created playlist
        public void AddTracksToPrivatePlaylist(string playlistid, string[] trackids, ResultCallback<Track> cb_result)
        {
            var array = new JList(trackids);
            // The body is the bare JSON array of track ids, with no wrapping key.
            POST("me/playlists/" + playlistid + "/tracks", JsonBody(trackids), null, cb_result);
        }

        // Get other user's profile
        public void GetPublicUserProfile(string userid, ResultCallback<User> cb_result)
        { GET("users/" + userid, Params(), User.Parse, cb_result); }

        // Get other user's collected albums
        public void GetPublicUserCollectedAlbums(string userid, string territory, int? offset, int? limit, ResultCallback<PartialList<Album>> cb_result)
        { GET_PartialList("users/" + userid + "/album-collection", null, Params("territory", territory, "offset", offset, "limit", limit), PartialList<Album>.Parse(Album.Parse, "data"), cb_result); }

        // Get other user's collected playlists
        public void GetPublicUserCollectedPlaylists(string userid, string territory, int? offset, int? limit, ResultCallback<PartialList<Playlist>> cb_result)
        { GET_PartialList("users/" + userid + "/playlist-collection", null, Params("territory", territory, "offset", offset, "limit", limit), PartialList<Playlist>.Parse(Playlist.Parse, "data"), cb_result); }

        // Get other user's collected shared playlists
        public void GetPublicUserSharedPlaylists(string userid, int? offset, int? limit, ResultCallback<PartialList<Playlist>> cb_result)
        { GET_PartialList("users/" + userid + "/shared-playlists", null, Params("offset", offset, "limit", limit), PartialList<Playlist>.Parse(Playlist.Parse, "data"), cb_result); }

        // Bodies
        private Body JsonBody(object json)
        { return new Body { Content = JSON.JsonEncode(json), ContentType = "application/json;charset=UTF-8" }; }
        /// <summary>
        /// Form-encodes the pairs with ParamsToString; only the values are URL-encoded.
        /// </summary>
        private Body ParamsBody(params object[] ps)
        { return new Body { Content = ParamsToString(ps), ContentType = "application/x-www-form-urlencoded" }; }

        /// <summary>
        /// An empty parameter set; GET still signs it, so even this request carries request_ts and
        /// request_sig.
        /// </summary>
        private QueryParams Params() { return Params(new object[0]); }
        /// <summary>
        /// Holds query values in a SortedDictionary, so both the URL string and the signature
        /// follow the dictionary's sorted key order, not the order the arguments were given in.
        /// </summary>
        class QueryParams
        {
            public SortedDictionary<string, object> Values { get; private set; }
            public QueryParams(object[] ps)
            {
                Values = new SortedDictionary<string, object>();
                // Arguments alternate key, value. Params("territory", t, "offset", null, "limit",
                // 20) stores limit=20 and territory=t, and drops offset.
                if (ps.Length % 2 != 0) throw new ArgumentException("odd number of param pairs");
                for (int i = 0; i < ps.Length; i += 2)
                {
                    // A key that is not a string fails this cast, and a null key throws
                    // ArgumentException.
                    string key = (string)ps[i];
                    if (key == null) throw new ArgumentException("null key");
                    object val = ps[i + 1];
                    // Null values are skipped, so optional int? arguments left null reach neither
                    // the URL nor the signature. A repeated key keeps the later value.
                    if (val != null)
                    { Values[key] = val; }
                }
            }

            /// <summary>
            /// Joins the entries as key=value with "&amp;". List values become one key with
            /// comma-separated, individually encoded items, e.g. {ids: ["1","2"], territory: t}
            /// gives "ids=1,2&amp;territory=t".
            /// </summary>
            public override string ToString()
            {
                var res = new StringBuilder();
                bool first = true;
                foreach (var kv in Values)
                {
                    string key = kv.Key;
                    object val = kv.Value;
                    if (val == null)
                    { continue; }
                    if (first) first = false;
                    else res.Append("&");
                    // A string is not an IList, so string values take the single-value branch.
                    var list = val as System.Collections.IList;
                    if (list != null)
                    {
                        bool first2 = true;
                        foreach (var item in list)
                        {
                            if (item == null)
                            { continue; }
                            if (first2)
                            { first2 = false; res.Append(Utils.UrlEncode(key)); res.Append("="); }
                            else res.Append(",");
                            res.Append(Utils.UrlEncode(item.ToString()));
                        }
                    }
                    else
                    {
                        res.Append(Utils.UrlEncode(key));
                        res.Append("=");
                        res.Append(Utils.UrlEncode(val.ToString()));
                    }
                }
                return res.ToString();
            }
            //Utility
            internal int? Limit
            {
                // Returns the stored limit, or null when absent. The cast assumes the value was
                // stored as an int (a non-null int? boxes to int).
                get
                {
                    object boxed = 0;
                    if (Values.TryGetValue("limit", out boxed))
                    { return (int)boxed; }
                    return null;
                }
            }
            internal int? Offset
            {
                // Same lookup as Limit, for the "offset" key.
                get
                {
                    object boxed = 0;
                    if (Values.TryGetValue("offset", out boxed))
                    { return (int)boxed; }
                    return null;
                }
            }
            /// <summary>
            /// Signs the request: endpoint with every "/" removed, then each key and value in
            /// sorted order, then the Unix time in seconds, hashed with MD5. For "albums/5/tracks"
            /// with {limit: 20, territory: t} at time s, the hashed text is
            /// "albums5trackslimit20territory" + t + s.
            /// </summary>
            public void SignParams(string endpoint)
            {
                var str = new StringBuilder(endpoint.Replace("/", ""));
                // Old stamp and signature are removed first, so re-signing the same object (as the
                // paging loop does) never folds a previous signature into the new one.
                Values.Remove("request_ts");
                Values.Remove("request_sig");

                foreach (var pair in Values)
                {
                    if (pair.Value == null) continue;
                    str.Append(pair.Key);
                    // Values are appended through their own ToString before any URL encoding, so
                    // the signature covers the raw values, not the encoded query text.
                    str.Append(pair.Value);
                }

                var unixtimestamp = KKBoxUtils.ToUnixTimeSeconds(DateTime.UtcNow);
                str.Append(unixtimestamp);
                var sig = Utils.StringMD5(str.ToString());
                // Added after hashing, so they appear in the URL but are not part of the signed
                // text.
                Values["request_ts"] = unixtimestamp;
                Values["request_sig"] = sig;
            }
        }
        private QueryParams Params(params object[] ps)
        { return new QueryParams(ps); }

        /// <summary>
        /// Unlike QueryParams, keeps the caller's argument order and leaves keys unencoded.
        /// </summary>
        private string ParamsToString(params object[] ps)
        {
            if (ps.Length % 2 != 0) throw new ArgumentException("odd number of param pairs");
            var res = new StringBuilder();
            bool first = true;
            for (int i = 0; i < ps.Length; i += 2)
            {
                if (first) first = false;
                else res.Append("&");
                string key = (string)ps[i];
                if (key == null) throw new ArgumentException("null key");
                object val = ps[i + 1];
                if (val != null)
                {
                    res.Append(key);
                    res.Append("=");
                    res.Append(Utils.UrlEncode(val.ToString()));
                }
            }
            return res.ToString();
        }

        // GET without parsing json.
        private void GET(string endpoint, QueryParams parameters, ResultCallback cb_result)
        { GET<object>(endpoint, parameters, x => x, result => cb_result(result)); }

        // POST without expecting any data in the response and without sending parameters
        private void POST(string endpoint, QueryParams parameters, ResultCallback cb_result)
            { POST<object>(endpoint, parameters, null, x => x, result => cb_result(result)); }

        // POST without expecting any data in the response
        private void POST(string endpoint, Body body, ResultCallback cb_result)
        { POST<object>(endpoint, Params(), body, x => x, result => cb_result(result)); }
        /// <summary>
        /// Callback POST with a body and no query parameters.
        /// </summary>
        private void POST<T>(string endpoint, Body body, Func<object, T> parse_json, ResultCallback<T> cb_result)
        { POST(endpoint, null, body, parse_json, result => cb_result(result)); }
        /// <summary>
        /// Callback POST with query parameters and no body.
        /// </summary>
        private void POST<T>(string endpoint, QueryParams parameters, Func<object, T> parse_json, ResultCallback<T> cb_result)
        { POST(endpoint, parameters, null, parse_json, result => cb_result(result)); }

        /// <summary>
        /// The DELETE overloads parse the reply with the identity function, so the callback
        /// receives the decoded JSON object.
        /// </summary>
        private void DELETE(string endpoint, QueryParams parameters, ResultCallback cb_result)
        { DELETE<object>(endpoint, parameters, null, x => x, result => cb_result(result)); }
        private void DELETE(string endpoint, Body body, ResultCallback cb_result)
        { DELETE<object>(endpoint, null, body, x => x, result => cb_result(result)); }


        //GET requests ----------------------------------
        //Overload
        private void GET<T>(string endpoint, QueryParams parameters, Func<object, T> parse_json, ResultCallback<T> cb_result, bool is_for_token_refresh = false, string baseurl_override = null) { GET(endpoint, parameters, null, parse_json, cb_result, is_for_token_refresh, baseurl_override); }
        /// <summary>
        /// Paged GET without a client etag.
        /// </summary>
        private void GET_PartialList<T>(string endpoint, string user_token, QueryParams parameters, Func<object, PartialList<T>> parse_json, ResultCallback<PartialList<T>> cb_result)
        { GET_PartialList(endpoint, user_token, parameters, null, parse_json, cb_result); }

        /// <summary>
        /// Captures the caller's CallingThread before awaiting, and posts the callback back to it,
        /// so DELETE callbacks run on the context that started the request.
        /// </summary>
        private async void HTTP(Request request, ResultCallback<Response> cb_result)
        {
            var cx = CallingThread.Current;
            var ret = await HTTP_Async(request, System.Threading.CancellationToken.None, null);
            cx.Post(() => cb_result(ret), null, null);

        }
        class Body
        {
            public string Content;
            public string ContentType;
        }
        /// <summary>
        /// AuthToken is not set by the constructor; HTTP_Async fills it with the token actually
        /// sent, and CheckKKBoxStatus compares it with AccessToken.
        /// </summary>
        class Request
        {
            public string Url;
            public EasyHttp.HttpMethod Method;
            public Body Body;
            public string AuthToken;

            public Request(EasyHttp.HttpMethod method, string url, Body body = null, string client_etag = null)
            {
                this.Url = url; this.Method = method; this.Body = body;
            }
        }
        class Response
        {
            public string ContentType;
            public string Content;
        }


        /// <summary>
        /// Sends one request and turns the outcome into a Result. A 2xx reply yields a Response
        /// with its Content-Type and body text. Other codes become a Status with the server's text
        /// as the error. A cancellation becomes NetworkTimeout, and any other exception becomes
        /// UnexpectedError.
        /// </summary>
        private async Task<Result<Response>> HTTP_Async(Request request, System.Threading.CancellationToken canceltoken, string user_token)
        {
            var nv = new EasyHttp.Params()
            {
                Url = request.Url,
                UserAgent = UserAgentStrings.ZalsabexExternal,
                Headers = new Dictionary<String, String>()
            };

            // A per-call user_token takes precedence; otherwise AccessToken is read at this
            // moment, which is the value a retry will compare against.
            if (user_token != null)
            {
                nv.Headers.Add("Authorization", "Bearer " + user_token);
                request.AuthToken = user_token;
            }
            else
            {
                nv.Headers.Add("Authorization", "Bearer " + AccessToken);
                request.AuthToken = AccessToken;
            }

            // Only POST and DELETE carry a body; a body set on a GET request is never sent.
            if (request.Method == EasyHttp.HttpMethod.Post || request.Method == EasyHttp.HttpMethod.Delete)
            { if (request.Body != null) nv.Content = EasyHttp.ContentFromString(request.Body.Content, request.Body.ContentType); }

            try
            {
                var http_result = await EasyHttp.QueryAsync(request.Method, nv, System.Threading.CancellationToken.None);

                // Any 2xx code counts as success, so a 204 still produces a Response, carrying
                // whatever text the reply has.
                if (http_result.StatusCode >= 200 && http_result.StatusCode < 300)
                {
                    string t = await http_result.GetStringAsync();
                    return new Response
                    {
                        ContentType = http_result.Headers["Content-Type"],
                        Content = t
                    };
                }
                // The error body is logged and kept as the result's error text, which
                // CheckKKBoxStatus later decodes as JSON.
                var errtext = await http_result.GetStringAsync();
                Log.WriteWarning("[kkbox/http] error result from http request: {0}", errtext);
                // Status codes are mapped as follows: 400 and 402 become InvalidRequest, 401 and
                // 403 become Unauthorized, 404 becomes NotFound, and 500 and 503 become
                // UnexpectedError. 999 becomes NetworkError, and anything else becomes
                // UnexpectedError with the code in its message.
                switch (http_result.StatusCode)
                {
                    case 400: return new Result<Response>(Status.InvalidRequest, errtext);
                    case 401:
                    case 403: return new Result<Response>(Status.Unauthorized, errtext);
                    // Returns the status alone, without the server's text.
                    case 402: return Status.InvalidRequest;
                    case 404: return new Result<Response>(Status.NotFound, errtext);
                    case 500:
                    case 503: return new Result<Response>(Status.UnexpectedError, errtext);
                    case 999:
                        return new Result<Response>(Status.NetworkError, string.Format("got http status code: {0}", http_result.StatusCode));
                    default:
                        return new Result<Response>(Status.UnexpectedError, string.Format("got http status code: {0}", http_result.StatusCode));
                }
            }
            catch (OperationCanceledException oce)
            { return new Result<Response>(Status.NetworkTimeout, string.Format("got operationcanceled: {0}", oce.ToString())); }
            catch (Exception e)
            { return new Result<Response>(Status.UnexpectedError, string.Format("got exception while sending web request: {0}", e.ToString())); }
        }
        /// <summary>
        /// Decodes in two stages, so a malformed body and a body that parse_json rejects both give
        /// InvalidRemoteData but are logged differently. Only the second case also logs the full
        /// body.
        /// </summary>
        private Result<T> HandleJsonResponse<T>(string url, string etag, Func<object, T> parse_json, string responsebody)
        {
            object json;
            try { json = JSON.JsonDecode(responsebody); }
            catch (Exception e) { Log.WriteWarning("[kkbox/http] {0} failed (json): {1}", url, e); return Status.InvalidRemoteData; }
            T ret;
            try
            {
                // When an etag is given and the root is a JSON object, it is stored under "ETag"
                // before parsing. Every caller in this class passes null here.
                if (etag != null && json is JDictionary)
                    ((JDictionary)json)["ETag"] = etag;
                ret = parse_json(json);
            }
            catch (Exception e)
            {
                Log.WriteWarning("[kkbox/http] {0} failed (deserialize): {1}", url, e);
                Log.WriteWarning("[kkbox/http] content: {0}", responsebody);
                return Status.InvalidRemoteData;
            }
            return ret;
        }
        /// <summary>
        /// Awaits the Task version and then invokes the callback; since this is async void, the
        /// callback runs after the request completes.
        /// </summary>
        private async void GET_PartialList<T>(string endpoint, string user_token, QueryParams parameters, string client_etag, Func<object, PartialList<T>> parse_json, ResultCallback<PartialList<T>> cb_result)
        { var t = await GET_PartialListAsync<T>(endpoint, user_token, parameters, client_etag, parse_json, System.Threading.CancellationToken.None); cb_result(t); }
        /// <summary>
        /// With limit 2500, offset 0 and TotalCount 1800: the first request (limit 1000) returns
        /// 1000 items, leaving 1500 left. The second returns 800, the total reaches 1800 &gt;=
        /// 1800, and the loop returns. Limits of 1000 or less, or no limit at all, are sent as a
        /// single request.
        /// </summary>
        private async Task<Result<PartialList<T>>> GET_PartialListAsync<T>(string endpoint, string user_token, QueryParams parameters, string client_etag, Func<object, PartialList<T>> parse_json, System.Threading.CancellationToken canceltoken)
        {
            // Requests above the page limit are split into several requests
            if (parameters.Limit != null && parameters.Limit > _max_req_limit)
            {
                // A missing offset starts at 0; left cannot be null here because the branch
                // requires a limit.
                int offset = parameters.Offset ?? 0;
                int left = parameters.Limit ?? _max_req_limit;
                int askedfor = left;
                int gotsofar = 0;
                // The merged list keeps the starting offset, and TotalCount is overwritten with
                // each page's value.
                var ret_list = new PartialList<T> { Offset = offset, TotalCount = 0, Items = new List<T>() };

                while (left > 0)
                {
                    int limit = Math.Min(_max_req_limit, left);

                    // Overwrites offset and limit in the caller's QueryParams, and each GET_Async
                    // call re-signs them.
                    parameters.Values["offset"] = offset;
                    parameters.Values["limit"] = limit;

                    var result = await GET_Async<PartialList<T>>(endpoint, user_token, parameters, null, parse_json, canceltoken, false);
                    if (result.IsSuccess)
                    {
                        foreach (var item in result.Value.Items)
                            ret_list.Items.Add(item);
                        ret_list.TotalCount = result.Value.TotalCount;
                        // Stops once every item the server has is collected, once the requested
                        // count is reached, or once a page adds nothing new (count equals
                        // gotsofar), so an empty page cannot loop forever.
                        if (ret_list.Items.Count >= result.Value.TotalCount || ret_list.Items.Count >= askedfor || ret_list.Items.Count == gotsofar)
                            return ret_list;
                        // The next offset is computed from the server's reported Offset.
                        offset = result.Value.Offset + result.Value.Items.Count;
                        left -= result.Value.Items.Count;
                        gotsofar = ret_list.Items.Count;
                    }
                    else
                    {
                        // A failed chunk discards the items already merged and returns only the
                        // error.
                        return new Result<PartialList<T>>(result);
                    }
                }
                // Reached when left drops to 0 or below.
                return ret_list;
            }
            else
                return await GET_Async<PartialList<T>>(endpoint, user_token, parameters, null, parse_json, canceltoken, false);
        }

        /// <summary>
        /// Callback wrapper around GET_Async; the callback is invoked once the request, and any
        /// refresh retry, has finished.
        /// </summary>
        private async void GET<T>(string endpoint, QueryParams parameters, string client_etag, Func<object, T> parse_json, ResultCallback<T> cb_result, bool is_for_token_refresh = false, string baseurl_override = null) {
            var ret = await GET_Async(endpoint, null, parameters, client_etag, parse_json, System.Threading.CancellationToken.None, is_for_token_refresh, baseurl_override); cb_result(ret);
        }


        /// <summary>
        /// Signs parameters before building the URL, so every GET carries request_ts and
        /// request_sig; parameters must therefore be non-null.
        /// </summary>
        private async Task<Result<T>> GET_Async<T>(string endpoint, string user_token, QueryParams parameters, string client_etag, Func<object, T> parse_json, System.Threading.CancellationToken canceltoken, bool is_for_token_refresh, string baseurl_override = null)
        {
            // Parameters normally contain territory, offset, and limit
            parameters.SignParams(endpoint);
            // The override replaces only the base; the endpoint and signed query are appended the
            // same way.
            var url = (baseurl_override ?? BaseUrl) + endpoint + "?" + parameters?.ToString();
            var req = new Request(EasyHttp.HttpMethod.Get, url, null, client_etag);
            Result<Response> result = await HTTP_Async(req, canceltoken, user_token);
            if (result.IsSuccess)
            {
                // A null parse function wraps the raw Response result into Result<T> instead of
                // decoding JSON.
                return parse_json != null ? HandleJsonResponse(url, null, parse_json, result.Value.Content) : new Result<T>(result);
            }
            else
            {
                // Calls marked as part of a token refresh skip CheckKKBoxStatus, so a failed token
                // check cannot start another refresh.
                if (is_for_token_refresh == false)
                {
                    var after_status_check = await CheckKKBoxStatus(req, result, canceltoken);

                    if (after_status_check.IsSuccess)
                    {return HandleJsonResponse(url, null, parse_json, after_status_check.Value.Content);}

                    return new Result<T>(after_status_check);
                }
                return new Result<T>(result);
            }
        }
        
        /// <summary>
        /// POST requests are not signed; parameters may be null, leaving the URL ending in "?".
        /// </summary>
        private async void POST<T>(String endpoint, QueryParams parameters, Body body, Func<object, T> parse_json, ResultCallback<T> cb_result)
        {
            var url = BaseUrl + endpoint + "?" + parameters?.ToString();
            var req = new Request(EasyHttp.HttpMethod.Post, url, body);
            Result<Response> result = await HTTP_Async(req, System.Threading.CancellationToken.None, null);

            if (result.IsSuccess)
            {
                // A success without a Response object reports plain Success.
                if (result.Value == null)
                { cb_result(Status.Success); }
                else
                {
                    if (parse_json != null)
                        cb_result(HandleJsonResponse(url, null, parse_json, result.Value.Content));
                    else
                        cb_result(new Result<T>(result));
                }
            }
            else
            {
                // This request was denied. Check to see whether the token needs to be refreshed.
                var after_status_check = await CheckKKBoxStatus(req, result, System.Threading.CancellationToken.None);

                // A success after the status check is parsed only when a parse function exists;
                // otherwise that success is wrapped as is.
                if (after_status_check.IsSuccess && parse_json != null)
                { cb_result(HandleJsonResponse(url, null, parse_json, after_status_check.Value.Content)); }
                else
                { cb_result(new Result<T>(after_status_check)); }
            
            }
        }
        
        /// <summary>
        /// Task-returning version of the POST flow, with the same success, parse and status-check
        /// rules as POST&lt;T&gt;.
        /// </summary>
        private async Task<Result<T>> POST_Async<T>(String endpoint, QueryParams parameters, Body body, Func<object, T> parse_json, System.Threading.CancellationToken cancelToken)
        {
            var url = BaseUrl + endpoint + "?" + parameters?.ToString();
            var req = new Request(EasyHttp.HttpMethod.Post, url, body);
            Result<Response> result = await HTTP_Async(req, cancelToken, null);

            if (result.IsSuccess)
            {
                if (result.Value != null)
                { return parse_json != null ? HandleJsonResponse(url, null, parse_json, result.Value.Content) : new Result<T>(result); }
                // Reached only when a success carries no Response object.
                return new Result<T>(Status.Success);
            }
            else
            {
                // This request was denied. Check to see whether the token needs to be refreshed.
                var after_status_check = await CheckKKBoxStatus(req, result, System.Threading.CancellationToken.None);

                if (after_status_check.IsSuccess && parse_json != null)
                { return HandleJsonResponse(url, null, parse_json, after_status_check.Value.Content); }

                return new Result<T>(after_status_check);
            }
        }
        /// <summary>
        /// Neither signed nor checked against the server's error object: a failure is returned
        /// unchanged, and a success is always passed to HandleJsonResponse.
        /// </summary>
        private async Task<Result<T>> DELETE_Async<T>(String endpoint, QueryParams parameters, Body body, Func<object, T> parse_json)
        {
            var url = BaseUrl + endpoint + "?" + parameters?.ToString();
            var req = new Request(EasyHttp.HttpMethod.Delete, url, body);
            Result<Response> result = await HTTP_Async(req, System.Threading.CancellationToken.None, null);

            if (result.IsSuccess)
            { return HandleJsonResponse(url, null, parse_json, result.Value.Content); }

            return new Result<T>(result);
        }
        /// <summary>
        /// Callback DELETE built on HTTP; the callback is posted back to the calling context, and
        /// failures are passed on with no token refresh.
        /// </summary>
        private void DELETE<T>(string endpoint, QueryParams parameters, Body body, Func<object, T> parse_json, ResultCallback<T> cb_result)
        {
            var url = BaseUrl + endpoint + "?" + parameters?.ToString();
            var req = new Request(EasyHttp.HttpMethod.Delete, url, body);
            HTTP(req, (Result<Response> result) =>
            {
                if (result.IsSuccess)
                {
                    cb_result(HandleJsonResponse(url, null, parse_json, result.Value.Content));
                }
                else
                {
                    cb_result(new Result<T>(result));
                }
            });
        }
        /// <summary>
        /// Reads the failed result's error text as JSON and looks at its "error" object. Its code
        /// is mapped to a Status via KKBoxStatus.ToStatus. An invalid token may trigger one refresh
        /// and resend, an EmptyList code becomes a successful "{}" reply, and anything else becomes
        /// an error holding the code and message.
        /// </summary>
        private async Task<Result<Response>> CheckKKBoxStatus(Request req, Result<Response> old_result, System.Threading.CancellationToken canceltoken)
        {
            // Stays at the default Status when the error object has no code.
            Status status = default;
            object err_obj;
            try
            { err_obj = JSON.JsonDecode(old_result.ErrorText).GetOptObject("error"); }
            catch (Exception e)
            {
                // Error text that is not JSON replaces the original failure with
                // InvalidRemoteData.
                Base.Log.WriteWarning($"{req.Url} failed (json): {e}");
                return Status.InvalidRemoteData;
            }
            // Without an "error" object the original failed result is returned unchanged at the
            // end.
            if (err_obj != null)
            {
                var err_code = err_obj.GetOptInt("code");
                var err_msg = err_obj.GetOptString("message");
                if (err_code.HasValue)
                    status = KKBoxStatus.ToStatus(err_code.Value, err_msg);
                // Lets this method await the RefreshHelper's callback.
                var tcs = new TaskCompletionSource<Result<Response>>();
                // also, if we have expired token, refresh it, try again, store new one
                if (RefreshHelper != null)
                {
                    // Triggers on the mapped InvalidAccessToken status, or on a message exactly
                    // equal to "Invalid Authentication".
                    if (status == KKBoxStatus.InvalidAccessToken || err_msg == "Invalid Authentication")
                    {
                        // AccessToken is only out of date when the method called was authorized with the current
                        //  app-wide access token. If the user signed out and signed back in, and a request
                        //  was in progress with the older (user) access token, we don't want to replace the app's
                        //  still valid token with the user's old token.
                        if (req.AuthToken == this.AccessToken)
                        {
                            // After a successful refresh, the same Request is resent once with
                            // whatever AccessToken holds at that moment. It calls HTTP_Async
                            // directly, so a second rejection is not refreshed again.
                            RefreshHelper.RefreshToken(async (Result<string> refresh_res) =>
                                {
                                    if (refresh_res.IsSuccess)
                                    {
                                        tcs.SetResult(await HTTP_Async(req, canceltoken, this.AccessToken));
                                    }
                                    else
                                    {
                                        // A failed refresh resolves with the original failed
                                        // result.
                                        tcs.SetResult(old_result);
                                    }
                                });
                            var retry_request = await tcs.Task;
                            if (retry_request.IsSuccess) { return retry_request; }
                            // A failed resend reports the first error's status, code and message,
                            // not the resend's.
                            return new Result<Response>(status, $"[http/kkbox] Got error from KKBOX: {err_code}, {err_msg}");
                        }
                        else
                        {
                            // The request carried a token other than the current AccessToken, so
                            // it is resent with the current one without refreshing, and that
                            // result is returned directly.
                            return await HTTP_Async(req, canceltoken, this.AccessToken);
                        }
                    }
                }
                // An EmptyList error code becomes a successful reply with content "{}" so callers
                // parse it as an empty result, not as a failure.
                if (status == KKBoxStatus.EmptyList)
                {
                    return new Response() { ContentType = "application/json", Content = "{}" };
                }
                // Any other mapped error comes back with the status plus the server's code and
                // message in the text.
                return new Result<Response>(status, $"[http/kkbox] Got error from KKBOX: {err_code}, {err_msg}");
            }
            return new Result<Response>(old_result);
        }
    }
}
