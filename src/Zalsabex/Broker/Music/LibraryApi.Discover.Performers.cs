/*
 * Serves two genre-based performer lookups for a profile: top composers and recommended
 * performers. Each public method converts the profile to its id, then hands a local async routine
 * to Post and returns at once. That routine reads shared library config and recommendation state,
 * awaits the metadata source, and posts one result to cb_result through the caller's
 * ClientContext. Successful lists keep only entries that pass IsRecommendable for the profile and
 * are not already in the library, then are mapped to library objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;

namespace Zalsabex.Broker.Music
{
    public partial class LibraryApi : Zalsabex.Concurrency.SharedObject<LibraryApi, MediaThread>, Zalsabex.Broker.Api.LocalLibrary, Zalsabex.Broker.Api.Library
    {
        // Discover_GenreTopComposers
        public void Discover_GenreTopComposers(string genre, Guid profile,
            Zalsabex.Concurrency.ClientContext clientcx,
            ResultCallback<DataList<PerformerWithExtras>> cb_result,
            CancellationToken cancel = default)
        {
            // Same flow as the album lookup: NotFound when discovery is off, an empty list when
            // there are no collections, otherwise the source's list filtered and mapped.
            var profileid = profile.ToProfileSooid();

            // Runs only when Post dispatches it, so the config and collection checks see library
            // state at that moment, not when the request was made.
            async void send_data(Zalsabex.Concurrency.ClientContext clientcx)
            {
                if (_library.State.Config.DiscoveryFeaturesSupported == false)
                {
                    clientcx.Post(() => cb_result(Status.NotFound));
                    return;
                }

                // The same RecommendationContext whose collections are counted here is the one
                // handed to the source below.
                if (_library.State.Metadata.RecommendationContext.Collections.Count > 0)
                {
                    var result = await _library.State.Metadata.Discover_GenreTopComposers(
                        _library.State.Metadata.RecommendationContext, genre, profileid, default);

                    // The filter tests x.Performer for recommendability but passes the whole entry
                    // x to IsInLibrary.
                    if (result.IsSuccess)
                    {
                        // Filter to only contain usable items.
                        var ret = _library.MapToLibrary(result.Value.Where(x => IsRecommendable(profileid, x.Performer) && !IsInLibrary(x))).ToDataList();
                        // ret is built before posting and captured by the lambda, so the callback
                        // receives this already filtered and mapped list.
                        clientcx.Post(() => cb_result(new Result<DataList<PerformerWithExtras>>(ret)));
                    }
                    else
                    {
                        // Failures reach the caller as they came from the source.
                        clientcx.Post(() => cb_result(new Result<DataList<PerformerWithExtras>>(result)));
                    }
                }
                else
                {
                    clientcx.Post(() => cb_result(new Result<DataList<PerformerWithExtras>>(EmptyDataList<PerformerWithExtras>.Instance)));
                }
            }

            // The call returns before any lookup runs; the answer reaches cb_result later through
            // clientcx.
            Post(() => send_data(clientcx));
        }

        // Discover_GenreRecommendedPerformers
        public void Discover_GenreRecommendedPerformers(string genre, Guid profile,
            IList<string> languagePreferences,
            Zalsabex.Concurrency.ClientContext clientcx,
            ResultCallback<DataList<PerformerWithExtras>> cb_result,
            CancellationToken cancel = default)
        {
            // Only this lookup passes language preferences; the top composer lookup passes default
            // instead.
            var profileid = profile.ToProfileSooid();

            async void send_data(Zalsabex.Concurrency.ClientContext clientcx)
            {
                // As in the composer lookup, the config check comes first, so with discovery off
                // the collections are never examined.
                if (_library.State.Config.DiscoveryFeaturesSupported == false)
                {
                    clientcx.Post(() => cb_result(Status.NotFound));
                    return;
                }

                if (_library.State.Metadata.RecommendationContext.Collections.Count > 0)
                {
                    // languagePreferences goes to the source exactly as given, with no check or
                    // copy here.
                    var result = await _library.State.Metadata.Discover_GenreRecommendedPerformers(
                        _library.State.Metadata.RecommendationContext, genre, profileid, languagePreferences);

                    if (result.IsSuccess)
                    {
                        // Filter to only contain usable items.
                        var ret = _library.MapToLibrary(result.Value.Where(x => IsRecommendable(profileid, x.Performer) && !IsInLibrary(x))).ToDataList();
                        clientcx.Post(() => cb_result(new Result<DataList<PerformerWithExtras>>(ret)));
                    }
                    else
                    {
                        clientcx.Post(() => cb_result(new Result<DataList<PerformerWithExtras>>(result)));
                    }
                }
                else
                {
                    // An empty context answers with the shared empty instance, a success with zero
                    // items rather than NotFound.
                    clientcx.Post(() => cb_result(new Result<DataList<PerformerWithExtras>>(EmptyDataList<PerformerWithExtras>.Instance)));
                }
            }

            Post(() => send_data(clientcx));
        }
    }
}
