/*
 * Answers a request for albums recommended for a genre and a profile. The public method converts
 * the profile Guid once. It then posts the local send_data to the object's own thread, where
 * send_data reads the shared library state, awaits the metadata query and posts its outcome to the
 * callback on the caller's client context.
 */
using System;
using System.Linq;
using System.Threading;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;

namespace Zalsabex.Broker.Music
{
    public partial class LibraryApi : Zalsabex.Concurrency.SharedObject<LibraryApi, MediaThread>, Zalsabex.Broker.Api.LocalLibrary, Zalsabex.Broker.Api.Library
    {
        // Discover_GenreRecommendedAlbums

        public void Discover_GenreRecommendedAlbums(string genre, Guid profile,
            Zalsabex.Concurrency.ClientContext clientcx,
            ResultCallback<DataList<AlbumWithExtras>> cb_result,
            CancellationToken cancel = default)
        {
            var profileid = profile.ToProfileSooid();

            async void send_data(Zalsabex.Concurrency.ClientContext clientcx)
            {
                // When discovery is unsupported the caller gets NotFound, but when there are no
                // recommendation collections below it gets a successful empty list.
                if (_library.State.Config.DiscoveryFeaturesSupported == false)
                {
                    clientcx.Post(() => cb_result(Status.NotFound));
                    return;
                }

                if (_library.State.Metadata.RecommendationContext.Collections.Count > 0)
                {
                    var result = await _library.State.Metadata.Discover_GenreRecommendedAlbums(
                    _library.State.Metadata.RecommendationContext, genre, profileid, this.ContentPreferencesString);

                    // A successful query keeps only albums that are recommendable for this profile
                    // and not already in the library, then maps them to library items; for
                    // example, if 10 albums come back and 3 are owned, at most 7 reach the caller.
                    if (result.IsSuccess)
                    {
                        // Filter to only contain usable items.
                        var ret = _library.MapToLibrary(result.Value.Where(x => IsRecommendable(profileid, x) && !IsInLibrary(x))).ToDataList();
                        clientcx.Post(() => cb_result(new Result<DataList<AlbumWithExtras>>(ret)));
                    }
                    else
                    {
                        // A failed query is rewrapped in the album-list result type, so its
                        // failure reaches the callback instead of an empty list.
                        clientcx.Post(() => cb_result(new Result<DataList<AlbumWithExtras>>(result)));
                    }
                }
                else
                {
                    clientcx.Post(() => cb_result(new Result<DataList<AlbumWithExtras>>(EmptyDataList<AlbumWithExtras>.Instance)));
                }
            }

            // Runs send_data on the media thread; it answers on the caller's client context.
            Post(() => send_data(clientcx));
        }
    }
}
