/*
 * Resolves shared artist and track links through the metadata service proxy and turns the replies
 * into broker responses. Each method parses the query string and calls the proxy with the current
 * streaming context's collections. It then fills a response: ids are set only when they parse, and
 * each returned artist or track has its dependencies inflated into that same context before a lite
 * object is obtained from it. Results and failures both reach the caller through the callback.
 */
using System;
using Base;
using Zalsabex.Concurrency;
using Zalsabex.ServiceProxies.MetadataService2;

namespace Zalsabex.Broker.Metadata;

public partial class Module : SharedObject<Module, MediaThread>, Api.Metadata
{
    /// <summary>
    /// Being async void, the caller cannot await this; the answer arrives only through cb_result,
    /// once, after the proxy call completes.
    /// </summary>
    public async void ResolveSharedArtistLink(string query, ResultCallback<ResolveSharedArtistLinkResponse> cb_result)
    {
        var query2 = ArtistLinkData.FromQueryString(query);
        // The context is read once so the proxy call and all inflation below use the same scope.
        var scope = StreamingContext;
        var res = await _proxy.ResolveSharedArtistLink(query2, Zalsabex.ServiceProxies.MetadataService2.DependencyMode.Full, null, scope.Collections);
        if (res.IsSuccess)
        {
            var data = new ResolveSharedArtistLinkResponse();
            if (Sooid.TryParse(res.Value.zalsabexArtistId, out var zalsabexArtistId))
                data.ZalsabexArtistId = zalsabexArtistId;
            if(res.Value.artist != null) {
                scope.InflateDependencies(res.Value.artist.deps, null);
                data.Artist = scope.GetOrCreatePerformerLite(res.Value.artist.performer, null);
            }
            cb_result(data);
        }
        else
        {
            cb_result(res.Status);
        }

    }

    public async void ResolveSharedTrackLink(string query, string? contentPreferences, ResultCallback<ResolveSharedTrackLinkResponse> cb_result)
    {
        var query2 = TrackLinkData.FromQueryString(query);
        var scope = StreamingContext;
        var res = await _proxy.ResolveSharedTrackLink(query2, Zalsabex.ServiceProxies.MetadataService2.DependencyMode.Full, contentPreferences,null, scope.Collections);
        if (res.IsSuccess)
        {
            var data = new ResolveSharedTrackLinkResponse();
            if (Sooid.TryParse(res.Value.zalsabexTrackId, out var zalsabexTrackId))
                data.ZalsabexTrackId = zalsabexTrackId;
            if (Sooid.TryParse(res.Value.zalsabexReleaseId, out var zalsabexReleaseId ))
                data.ZalsabexReleaseId = zalsabexReleaseId;
            // Specific and fallback tracks are each optional and handled independently, so a reply
            // may carry any mix of them.
            if (res.Value.specificTrack != null)
            {
                scope.InflateDependencies(res.Value.specificTrack.deps, null);
                data.SpecificTrack = scope.GetOrCreateTrackLite(res.Value.specificTrack.track, null);
            }
            if (Sooid.TryParse(res.Value.zalsabexRecordingId, out var zalsabexRecordingId))
                data.ZalsabexRecordingId = zalsabexRecordingId;
            if (Sooid.TryParse(res.Value.zalsabexAlbumId, out var zalsabexAlbumId))
                data.ZalsabexAlbumId = zalsabexAlbumId;
            if (res.Value.fallbackTrack1 != null)
            {
                scope.InflateDependencies(res.Value.fallbackTrack1.deps, null);
                data.FallbackTrack1 = scope.GetOrCreateTrackLite(res.Value.fallbackTrack1.track, null);
            }
            if (res.Value.fallbackTrack2 != null)
            {
                scope.InflateDependencies(res.Value.fallbackTrack2.deps, null);
                data.FallbackTrack2 = scope.GetOrCreateTrackLite(res.Value.fallbackTrack2.track, null);
            }
            cb_result(data);
        }
        else
        {
            // On failure no response object is built; the proxy's status is handed to the callback
            // instead.
            cb_result(res.Status);
        }

    }
}
