/*
 * Fetches pages of artist and release lists from the Zenvenex proxy and hands each page back
 * through a callback. Every public method wraps one proxy call, taking offset and count, in a
 * lambda and awaits one of two shared handlers, one for artists and one for releases, passing the
 * lambda and a label. It then posts the handler's result to the caller's ClientContext, so
 * cb_result is never called directly. Because the methods are async void, callers get results only
 * through that callback. SimilarAlbums first needs the album's service id and posts NotFound
 * without a request when none exists.
 */
using System;
using System.Linq;

using Base;
using Zalsabex.Concurrency;

namespace Zalsabex.Broker.Zenvenex;

public partial class Module : SharedRequestProcessor<Module, MediaThread>, Zalsabex.Broker.Api.Zenvenex, Zalsabex.Zenvenex.IZenvenexTokenRefreshHelper
{
        public async void Fav(int offset, int count, ResultCallback<Api.PartialList<Zalsabex.Broker.Api.ZenvenexArtist>> cb_result, ClientContext clientcx)
        {
            var result = await _HandleZenvenexArtistRequest(() => _zenvenex_proxy.GetFeaturedArtists(offset, count), "featured artists");
            // Posting through clientcx is the single way the result reaches the caller; the same
            // pattern closes every method below.
            clientcx.Post(() => cb_result(result));
        }

        /// <summary>
        /// Identical to Fav except for the proxy call and label.
        /// </summary>
        public async void Rec(int offset, int count, ResultCallback<Api.PartialList<Zalsabex.Broker.Api.ZenvenexArtist>> cb_result, ClientContext clientcx)
        {
            var result = await _HandleZenvenexArtistRequest(() => _zenvenex_proxy.GetRecommendedArtistsForUser(offset, count), "recommended artists");
            clientcx.Post(() => cb_result(result));
        }

        /// <summary>
        /// This and the three release methods below share the release handler and differ only in
        /// which proxy call they wrap.
        /// </summary>
        public async void RecentlyPlayed(int offset, int count, ResultCallback<Api.PartialList<Zalsabex.Broker.Api.AlbumLite>> cb_result, ClientContext clientcx)
        {
            var result = await _HandleZenvenexReleaseRequest(() => _zenvenex_proxy.GetRecentlyPlayedReleases(offset, count), "recently played releases");
            clientcx.Post(() => cb_result(result));
        }

        public async void RecentRels(int offset, int count, ResultCallback<Api.PartialList<Zalsabex.Broker.Api.AlbumLite>> cb_result, ClientContext clientcx)
        {
            var result = await _HandleZenvenexReleaseRequest(() => _zenvenex_proxy.GetRecentReleases(offset, count), "recent releases");
            clientcx.Post(() => cb_result(result));
        }

        public async void PopularRels(int offset, int count, ResultCallback<Api.PartialList<Zalsabex.Broker.Api.AlbumLite>> cb_result, ClientContext clientcx)
        {
            var result = await _HandleZenvenexReleaseRequest(() => _zenvenex_proxy.GetPopularReleases(offset, count), "popular releases");
            clientcx.Post(() => cb_result(result));
        }

        public async void RecommendedRels(int offset, int count, ResultCallback<Api.PartialList<Zalsabex.Broker.Api.AlbumLite>> cb_result, ClientContext clientcx)
        {
            var result = await _HandleZenvenexReleaseRequest(() => _zenvenex_proxy.GetRecommendedReleasesForUser(offset, count), "recommended releases");
            clientcx.Post(() => cb_result(result));
        }

        public async void SimilarAlbums(Zalsabex.Broker.Api.AlbumLite album, int offset, int count, ResultCallback<Api.PartialList<Zalsabex.Broker.Api.AlbumLite>> cb_result, ClientContext clientcx)
        {
            // Takes the first source id whose media source is ServicesZenvenex. FirstOrDefault returns
            // 0 when none matches, and the check below treats 0 as "no service id".
            var legacy_id = album.GetSourceIds().FirstOrDefault(x => Zalsabex.Broker.Api.Utils.GetMediaSource(x) == Zalsabex.Broker.Api.MediaSource.Zenvenex);
            if (legacy_id == 0)
            {
                Log.WriteWarning("Album {0} has no Zenvenex ID, cannot get similar releases", album.Title);
                // Answers through the same context and returns early, so no proxy request is made
                // for an album lacking a service id.
                clientcx.Post(() => cb_result(new(Status.NotFound)));
                return;
            }

            var sooid = TinySooid.Get(legacy_id);
            // int.Parse throws a FormatException if StringData is not a whole number, and that
            // happens before any request is sent.
            var result = await _HandleZenvenexReleaseRequest(() => _zenvenex_proxy.GetSimilarReleases(int.Parse(sooid.StringData), offset, count), "similar releases");

            clientcx.Post(() => cb_result(result));
        } 
}
