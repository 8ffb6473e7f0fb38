/*
 * Looks up sharing links for albums, tracks and artists. Each method copies its non-null
 * identifiers into a dictionary, logs it, posts it to its own "links/..." path through the
 * inherited Post, logs the result and returns it. The static fields are passed to the base as
 * lambdas, so the base sees their values at the time it calls them.
 */
using BaseProxy = Zalsabex.ServiceProxies.BaseProxy;

namespace Zalsabex.ServiceProxies.SharingService
{
    public class Proxy : BaseProxy
    {
        /// <summary>
        /// A null baseurl is passed through to the base unchanged, like any other value.
        /// </summary>
        public Proxy(string? baseurl = null) : base("https://sharing-service.staging.example/", 1, "sharingservice",
            () => OverrideBaseUrl, () => Environment, baseurl)
        {
            // This 30-second limit applies to every request made through this instance.
            RequestTimeout = System.TimeSpan.FromSeconds(30);
        }

        /// <summary>
        /// Static, so one value is shared by every Proxy instance.
        /// </summary>
        public static string? OverrideBaseUrl;
        public static string? Environment;
        public async System.Threading.Tasks.Task<Base.Result<string>> GetAlbumLink(string? zalsabexAlbumId, string? zalsabexReleaseId, string? sourceAlbumId, string? upc)
        {
            Base.JDictionary request = new Base.JDictionary();
            // Null arguments are left out of the body. Passing only upc sends a one-key object,
            // and nothing checks that at least one identifier was given.
            request.AddValueIfNotNull("zalsabexAlbumId", zalsabexAlbumId);
            request.AddValueIfNotNull("zalsabexReleaseId", zalsabexReleaseId);
            request.AddValueIfNotNull("sourceAlbumId", sourceAlbumId);
            request.AddValueIfNotNull("upc", upc);
            Base.Log.WriteInfo("albumlink request: {0}", request.ToString());
            // Passing CancellationToken.None means callers cannot cancel the request.
            var result = await Post<string>("links/album", request, System.Threading.CancellationToken.None);
            // The result is logged at warning level on every call, even when it succeeds.
            Base.Log.WriteWarning("albumlink result: {0}", result);
            return result;
        }

        public async System.Threading.Tasks.Task<Base.Result<string>> GetTrackLink(string? zalsabexTrackId, string? zalsabexRecordingId, string? sourceTrackId, string? isrc)
        {
            Base.JDictionary request = new Base.JDictionary();
            request.AddValueIfNotNull("zalsabexTrackId", zalsabexTrackId);
            request.AddValueIfNotNull("zalsabexRecordingId", zalsabexRecordingId);
            request.AddValueIfNotNull("sourceTrackId", sourceTrackId);
            request.AddValueIfNotNull("isrc", isrc);
            Base.Log.WriteInfo("tracklink request: {0}", request.ToString());
            var result = await Post<string>("links/track", request, System.Threading.CancellationToken.None);
            Base.Log.WriteWarning("tracklink result: {0}", result);
            return result;
        }

        public async System.Threading.Tasks.Task<Base.Result<string>> GetArtistLink(string? zalsabexArtistId, string? sourceArtistId)
        {
            Base.JDictionary request = new Base.JDictionary();
            request.AddValueIfNotNull("zalsabexArtistId", zalsabexArtistId);
            request.AddValueIfNotNull("sourceArtistId", sourceArtistId);
            Base.Log.WriteInfo("artistlink request: {0}", request.ToString());
            var result = await Post<string>("links/artist", request, System.Threading.CancellationToken.None);
            Base.Log.WriteWarning("artistlink result: {0}", result);
            return result;
        }
    }
}
