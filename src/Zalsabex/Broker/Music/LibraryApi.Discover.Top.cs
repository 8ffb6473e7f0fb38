/*
 * Answers discovery requests: works by the same composer in the same form as a given work, and the
 * top performers, albums and tracks for a genre. Each public method hands a lambda to Post, which
 * supplies a ClientContext, and every result reaches the caller by posting cb_result onto that
 * context. Each lambda first checks the config flag DiscoveryFeaturesSupported and reports
 * NotFound when it is off. When the recommendation context has collections, the request goes to
 * the matching metadata Discover_ call. Otherwise DiscoverThings searches the local works, while
 * the top-item methods return an empty list.
 */
using System;
using System.Linq;
using Base;
using Zalsabex.Concurrency;
using Zalsabex.Broker.Api;

namespace Zalsabex.Broker.Music
{
    public partial class LibraryApi : SharedObject<LibraryApi, MediaThread>, Zalsabex.Broker.Api.LocalLibrary, Zalsabex.Broker.Api.Library
    {
        public async void DiscoverThings(Sooid profileid, Zalsabex.Broker.Api.WorkLite work, Base.ResultCallback<Zalsabex.Broker.Api.OneBox_WorksByForm> cb_result, object request_context, System.Threading.CancellationToken cancel = default(System.Threading.CancellationToken))
        {
            // Every branch of this lambda posts cb_result exactly once and then returns, so each
            // call gets one result.
            Post(async clientcx =>
            {
                if (!_library.State.Config.DiscoveryFeaturesSupported)
                {
                    clientcx.Post(() => cb_result(Base.Status.NotFound));
                    return;
                }

                // A non-empty Collections list chooses the metadata discovery service over the
                // local scan of _library.Works below.
                if (_library.State.Metadata.RecommendationContext.Collections.Count > 0)
                {
                    // FirstOrDefault yields 0 when the work has no source ids, so 0 means "no id"
                    // here and leads to NotFound.
                    var sourceid = Zalsabex.Broker.Extensions.GetSourceIds(work).FirstOrDefault();

                    if (sourceid != 0)
                    {
                        var result = await _library.State.Metadata.Discover_WorkMoreForm(_library.State.Metadata.RecommendationContext, sourceid, profileid);

                        if (result.IsSuccess)
                        {
                            clientcx.Post(() => cb_result(new Base.Result<OneBox_WorksByForm>(result.Value)));
                            return;
                        }

                        // On failure the result is cast to Base.Result and wrapped, so the caller
                        // receives the failure's status rather than a generic NotFound.
                        clientcx.Post(() => cb_result(new Base.Result<OneBox_WorksByForm>((Base.Result)result)));
                        return;
                    }

                    clientcx.Post(() => cb_result(Base.Status.NotFound));
                    return;
                }

                // The local search only runs for a work with exactly one composer and a non-null
                // form; any other work falls through to NotFound.
                if (work.Composers.Count == 1 && work.Form != null)
                {
                    // Works keeps works that list the same single composer and whose Form.Name
                    // equals work.Form, leaving out work itself. It orders them by Popularity,
                    // highest first, with null counted as 0. For example, popularities 5, null and
                    // 3 come out as 5, 3, null.
                    var ret = new OneBox_WorksByForm
                              {
                                  Form        = work.Form,
                                  Works       = _library.Works.Where(x => x.Composers.Contains(work.Composers.First()) &&
                                                                          x.Form?.Name == work.Form &&
                                                                          x != work)
                                                        .OrderByDescending(x => x.Popularity ?? 0)
                                                        .ToList()
                                                        .Select(x => (Zalsabex.Broker.Api.WorkLite)x)
                                                        .ToDataList(),
                              };

                    // At least three matches are needed. With two or fewer, the result is NotFound
                    // rather than a short list.
                    if (ret.Works.Count > 2)
                    {
                        clientcx.Post(() => cb_result(new Base.Result<OneBox_WorksByForm>(ret)));
                    }
                    else
                    {
                        clientcx.Post(() => cb_result(Status.NotFound));
                    }

                    return;
                }

                clientcx.Post(() => cb_result(Status.NotFound));
            });
        }

        /// <summary>
        /// Gets the top performers for a genre from the metadata service and keeps only those that
        /// pass IsRecommendable for the profile.
        /// </summary>
        public async void DiscoverTopPerformers(Sooid profileid, string genre, Base.ResultCallback<DataList<PerformerLite>> cb_result, object request_context, System.Threading.CancellationToken cancel = default(System.Threading.CancellationToken))
        {
            Post(async (ClientContext clientcx) =>
            {
                if (!_library.State.Config.DiscoveryFeaturesSupported)
                {
                    clientcx.Post(() => cb_result(Status.NotFound));
                    return;
                }

                if (_library.State.Metadata.RecommendationContext.Collections.Count > 0)
                {
                    var result = await _library.State.Metadata.Discover_GenreTopPerformers(_library.State.Metadata.RecommendationContext, genre, profileid);

                    if(result.IsSuccess)
                    {
                        // MapToLibrary converts the service result, and IsRecommendable then
                        // filters it per profile, so the list can be shorter than what the service
                        // returned.
                        var ret = _library.MapToLibrary(result.Value)
                                                         .Where(x => IsRecommendable(profileid, x))
                                                         .ToDataList<PerformerLite>();

                        clientcx.Post(() => cb_result(new Base.Result<DataList<PerformerLite>>(ret)));
                        return;
                    }

                    clientcx.Post(() => cb_result(new Base.Result<DataList<PerformerLite>>((Base.Result)result)));
                    return;
                }

                // With no recommendation collections this reports success with an empty list,
                // unlike DiscoverThings, which reports NotFound in that case.
                clientcx.Post(() => cb_result(new Base.Result<DataList<PerformerLite>>((DataList<PerformerLite>)EmptyDataList<PerformerLite>.Instance)));
            });
        }

        /// <summary>
        /// Works like DiscoverTopPerformers for albums, and also passes ContentPreferencesString to
        /// the metadata call.
        /// </summary>
        public async void DiscoverTopAlbums(Sooid profileid, string genre, Base.ResultCallback<DataList<AlbumLite>> cb_result, object request_context, System.Threading.CancellationToken cancel = default(System.Threading.CancellationToken))
        {
            Post(async (ClientContext clientcx) =>
            {
                if (!_library.State.Config.DiscoveryFeaturesSupported)
                {
                    clientcx.Post(() => cb_result(Status.NotFound));
                    return;
                }

                if (_library.State.Metadata.RecommendationContext.Collections.Count > 0)
                {

                    var result = await _library.State.Metadata.Discover_GenreTopAlbums(_library.State.Metadata.RecommendationContext, genre, profileid, ContentPreferencesString);

                    if(result.IsSuccess)
                    {
                        // Only albums that IsRecommendable accepts for profileid are kept.
                        var ret = _library.MapToLibrary(result.Value)
                                                         .Where(x => IsRecommendable(profileid, x))
                                                         .ToDataList<AlbumLite>();

                        clientcx.Post(() => cb_result(new Base.Result<DataList<AlbumLite>>(ret)));
                        return;
                    }

                    clientcx.Post(() => cb_result(new Base.Result<DataList<AlbumLite>>((Base.Result)result)));
                    return;
                }

                // No recommendation collections: success with the shared empty album list.
                clientcx.Post(() => cb_result(new Base.Result<DataList<AlbumLite>>((DataList<AlbumLite>)EmptyDataList<AlbumLite>.Instance)));
            });
        }

        /// <summary>
        /// Works like DiscoverTopAlbums for tracks, including ContentPreferencesString in the
        /// metadata request.
        /// </summary>
        public async void DiscoverTopTracks(Sooid profileid, string genre, Base.ResultCallback<DataList<TrackLite>> cb_result, object request_context, System.Threading.CancellationToken cancel = default(System.Threading.CancellationToken))
        {
            Post(async (ClientContext clientcx) =>
            {
                if (!_library.State.Config.DiscoveryFeaturesSupported)
                {
                    clientcx.Post(() => cb_result(Status.NotFound));
                    return;
                }

                if (_library.State.Metadata.RecommendationContext.Collections.Count > 0)
                {
                    var result = await _library.State.Metadata.Discover_GenreTopTracks(_library.State.Metadata.RecommendationContext, genre, profileid, ContentPreferencesString);

                    if(result.IsSuccess)
                    {
                        // Mapped tracks are filtered per profile with IsRecommendable before the
                        // list is built.
                        var ret = _library.MapToLibrary(result.Value)
                                                         .Where(x => IsRecommendable(profileid, x))
                                                         .ToDataList<TrackLite>();

                        clientcx.Post(() => cb_result(new Base.Result<DataList<TrackLite>>(ret)));
                        return;
                    }

                    clientcx.Post(() => cb_result(new Base.Result<DataList<TrackLite>>((Base.Result)result)));
                    return;
                }

                // No recommendation collections: success with the shared empty track list rather
                // than an error status.
                clientcx.Post(() => cb_result(new Base.Result<DataList<TrackLite>>((DataList<TrackLite>)EmptyDataList<TrackLite>.Instance)));
            });
        }
    }
}
