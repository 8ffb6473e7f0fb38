/*
 * Answers a request for the genres-for-you box for a profile. The work runs as send_data on the
 * object's own thread. When recommendation collections exist and discovery is supported, it awaits
 * the metadata query, maps each genre's performers to library items and posts the result on the
 * client context; otherwise it posts an empty list.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;

namespace Zalsabex.Broker.Music
{
    public partial class LibraryApi : Zalsabex.Concurrency.SharedObject<LibraryApi, MediaThread>, Zalsabex.Broker.Api.LocalLibrary, Zalsabex.Broker.Api.Library
    {
        public void Discover_GenresForYou(Guid profile,
            Zalsabex.Concurrency.ClientContext clientcx,
            ResultCallback<DataList<OneBox_GenreForYou>> cb_result,
            CancellationToken cancel = default)
        {
            var profileid = profile.ToProfileSooid();

            async void send_data(
                Zalsabex.Concurrency.ClientContext clientcx)
            {
                // Both conditions are checked together, so unlike the album discovery, a disabled
                // feature gives an empty list rather than NotFound.
                if (_library.State.Metadata.RecommendationContext.Collections.Count > 0 &&
                    _library.State.Config.DiscoveryFeaturesSupported)
                {
                    var result = await _library.State.Metadata.Discover_GenresForYou(
                    _library.State.Metadata.RecommendationContext, profileid, default);

                    if (result.IsSuccess)
                    {
                        // Performers are replaced in place on the returned items before that same
                        // result object is posted.
                        foreach (var x in result.Value)
                        {
                            x.Performers = _library.MapToLibrary(x.Performers);
                        }

                        clientcx.Post(() => cb_result(result));
                    }
                    else
                    {
                        // A failed query is not forwarded: the caller sees the same empty list as
                        // when the feature is unavailable.
                        await EmitNoResults();
                    }
                }
                else
                {
                    await EmitNoResults();
                }

                async Task EmitNoResults()
                {
                    clientcx.Post(() => cb_result(new Result<DataList<OneBox_GenreForYou>>(EmptyDataList<OneBox_GenreForYou>.Instance)));
                }
            }

            Post(() => send_data(clientcx));
        }
    }
}
