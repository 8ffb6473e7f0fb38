/*
 * Fetches drop counts for tracks, a performer's popular drops and a token-gated discovery feed.
 * Each public call checks its arguments, sends one or more JSON requests through the base proxy,
 * and accepts the reply only if it has the expected top-level key before parsing it into a
 * response type. HTTP failures reach OnRequestFailed, and malformed replies are caught by
 * _CheckShape. Both report to one static gate keyed by route and signature, which decides whether
 * a failure gets a warning or is held back as a repeat. A later well-formed reply on that route
 * can log a recovery line.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Base;
using Zalsabex.JSONExtensions;

namespace Zalsabex.ServiceProxies.DropsDiscovery
{
    public class Proxy : BaseProxy
    {
        /// <summary>
        /// Read in two ways: once when the constructor picks the address, and again through the
        /// lambda the base class keeps. Setting it therefore reaches every instance.
        /// </summary>
        public static string OverrideBaseUrl = null;

        /// <summary>
        /// The address is used as given: the argument, else OverrideBaseUrl, else the production
        /// gateway.
        /// </summary>
        public Proxy( string baseurl )
            : base( ProdBaseUrl, 0, "dropsdiscovery", () => OverrideBaseUrl, () => null, baseurl ?? OverrideBaseUrl ?? ProdBaseUrl )
        {
        }

        /// <summary>
        /// Static, so repeats are held back across all instances.
        /// </summary>
        static readonly DropsFailureGate _failures = new DropsFailureGate();

        /// <summary>
        /// Tells the base class to use the same body size limit as DropsFailureLog. The body and
        /// its truncated flag then arrive here in OnRequestFailed.
        /// </summary>
        protected override int FailureBodyLogBytes => DropsFailureLog.MaxBodyReadBytes;

        /// <summary>
        /// A failure the gate lets through is written as a warning with the repeat count the gate
        /// reports. A held-back failure is still written, at debug level, with that count.
        /// </summary>
        protected override void OnRequestFailed( string method, string url, int statuscode, string body, bool truncated )
        {
            // The same RouteKey function is used here, in _CheckShape and in _NoteRecovery, so all
            // three touch the same gate entry for a route.
            var route = DropsFailureLog.RouteKey( url );
            // Includes the redacted body summary so a different error on the same route logs
            // again.
            var signature = statuscode + " " + DropsFailureLog.SummarizeBody( body, truncated );
            if( _failures.ShouldLog( route, signature, System.DateTime.UtcNow, out var repeats ) )
                Base.Log.WriteWarning( DropsFailureLog.FailureLine( method, url, statuscode, body, truncated, repeats ) );
            else
                Base.Log.WriteDebug( DropsFailureLog.RepeatLine( url, statuscode, repeats ) );
        }

        /// <summary>
        /// Returns true only for a non-null reply that has expectedkey. Otherwise it logs a shape
        /// failure, subject to the gate, and returns false. The caller then turns that into
        /// UnexpectedError. It runs only after the request succeeded, which is why the shape line
        /// reports status 200.
        /// </summary>
        bool _CheckShape( string url, Base.JDictionary jd, string expectedkey )
        {
            if( jd != null && jd.ContainsKey( expectedkey ) )
            {
                // A well-formed reply ends any failure streak on this route, including one from a
                // bad HTTP status.
                _NoteRecovery( DropsFailureLog.RouteKey( url ) );
                return true;
            }

            // Keys are copied in the dictionary's order, and a null key stays as a null entry. A
            // null reply gives an empty list. For example, a reply whose only key is "error",
            // checked for "tracks", gives the signature "shape:tracks:error".
            var keys = new System.Collections.Generic.List<string>();
            if( jd != null )
                foreach( var k in jd.Keys )
                    keys.Add( k != null ? k.ToString() : null );

            var route = DropsFailureLog.RouteKey( url );
            // Keys go into the signature so a changed shape logs again instead of counting as a
            // repeat.
            var signature = "shape:" + expectedkey + ":" + string.Join( ",", keys );
            if( _failures.ShouldLog( route, signature, System.DateTime.UtcNow, out var repeats ) )
                Base.Log.WriteWarning( DropsFailureLog.WithRepeats(
                    DropsFailureLog.ShapeLine( url, 200, expectedkey, keys ), repeats ) );
            // Unlike OnRequestFailed, a shape failure the gate holds back writes nothing at all.
            return false;
        }

        /// <summary>
        /// An info line is written only when the gate's NoteSuccess returns true, and it carries
        /// the repeat count the gate hands back.
        /// </summary>
        void _NoteRecovery( string route )
        {
            if( _failures.NoteSuccess( route, out var repeats ) )
                Base.Log.WriteInfo( DropsFailureLog.RecoveryLine( route, repeats ) );
        }

        string _AbsoluteUrl( string path ) => BaseUrl + "/" + path;

        public async Task<Base.Result<DropCountsResponse>> GetDropCounts(
            System.Collections.Generic.IReadOnlyList<string> trackIds,
            System.Threading.CancellationToken ctok )
        {
            // No ids means no request and an empty result, not an error.
            if( trackIds == null || trackIds.Count == 0 )
                return new Base.Result<DropCountsResponse>( new DropCountsResponse() ); 

            // The list's capacity is set to the number of ids asked for.
            var merged = new DropCountsResponse
            {
                Tracks = new System.Collections.Generic.List<DropCount>( trackIds.Count )
            };

            // Sends at most 500 ids per request and merges replies in order; any failing chunk
            // fails the whole call and drops chunks already fetched. 1200 ids make three requests:
            // 500, 500 and 200.
            for( var offset = 0; offset < trackIds.Count; offset += MaxTrackIdsPerRequest )
            {
                var chunk = trackIds.Skip( offset ).Take( MaxTrackIdsPerRequest ).ToList();
                var body = new Base.JDictionary();
                // Each chunk is sent as a JSON list under "trackIds".
                body.AddValue( "trackIds", chunk.AsJList() );

                var r = await PostJSON( "drop-counts", body, ctok );
                if( r.IsFailure )
                    return new Base.Result<DropCountsResponse>( r );
                // A full URL is built so RouteKey gives the same route name that OnRequestFailed
                // uses.
                if( !_CheckShape( _AbsoluteUrl( "drop-counts" ), r.Value, "tracks" ) )
                    return new Base.Result<DropCountsResponse>( Base.Status.UnexpectedError );

                // Tracks are added in each reply's order after the tracks from earlier chunks.
                foreach( var dc in DropCountsResponse.Parse( r.Value ).Tracks )
                    merged.Tracks.Add( dc );
            }

            return new Base.Result<DropCountsResponse>( merged );
        }

        public async Task<Base.Result<PopularDropsResponse>> GetPopularDrops(
            string performerId,
            System.Collections.Generic.IReadOnlyList<string> collections,
            int count = 10,
            string after = null,
            string start = null,
            string before = null,
            System.Threading.CancellationToken ctok = default )
        {
            // A null or empty performer id is rejected before any request is made.
            if( string.IsNullOrEmpty( performerId ) )
                return new Base.Result<PopularDropsResponse>( Base.Status.InvalidRequest );

            // What counts as "any collection" is decided by DropsDiscoveryUrls. A call that fails
            // here also sends nothing.
            if( !DropsDiscoveryUrls.HasAnyCollection( collections ) )
                return new Base.Result<PopularDropsResponse>( Base.Status.InvalidRequest );

            var path = BuildPopularDropsPath( performerId, collections, count, after, start, before );
            // Sends no extra headers, unlike the feed call.
            var r = await GetJSON( path, ctok, true, null );
            if( r.IsFailure )
                return new Base.Result<PopularDropsResponse>( r );
            if( !_CheckShape( _AbsoluteUrl( path ), r.Value, "drops" ) )
                return new Base.Result<PopularDropsResponse>( Base.Status.UnexpectedError );

            return new Base.Result<PopularDropsResponse>( PopularDropsResponse.Parse( r.Value ) );
        }

        public async Task<Base.Result<FeedResponse>> GetDiscoveryFeed(
            string feedToken,
            string start,
            int count,
            System.Threading.CancellationToken ctok = default )
        {
            if( string.IsNullOrEmpty( feedToken ) )
                return new Base.Result<FeedResponse>( Base.Status.InvalidRequest );

            var path = DropsDiscoveryUrls.BuildFeedPath( start, count );
            // The token travels only in a header, never in the path, so the path and its route key
            // do not carry it.
            var r = await GetJSON( path, ctok, true,
                new System.Collections.Generic.Dictionary<string, string>
                {
                    ["X-Drops-Feed-Token"] = feedToken
                } );
            if( r.IsFailure )
                return new Base.Result<FeedResponse>( r );
            if( !_CheckShape( _AbsoluteUrl( path ), r.Value, "drops" ) )
                return new Base.Result<FeedResponse>( Base.Status.UnexpectedError );

            return new Base.Result<FeedResponse>( FeedResponse.Parse( r.Value ) );
        }

        /// <summary>
        /// Lets callers get the same path GetPopularDrops requests without creating a proxy.
        /// </summary>
        public static string BuildPopularDropsPath(
            string performerId,
            System.Collections.Generic.IReadOnlyList<string> collections,
            int count,
            string after = null,
            string start = null,
            string before = null )
            => DropsDiscoveryUrls.BuildPopularDropsPath( performerId, collections, count, after, start, before );
        const string ProdBaseUrl = "https://drops-gateway.example/discovery";

        /// <summary>
        /// The chunk size GetDropCounts uses for each POST.
        /// </summary>
        const int MaxTrackIdsPerRequest = 500;
    }
}
