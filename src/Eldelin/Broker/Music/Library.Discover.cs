/*
 * Discovery queries and album edit info for the music library API. Each discovery method posts
 * async work onto the API client context and answers NotFound when the config turns discovery
 * features off. Otherwise it takes the first source id of the performer or album, awaits the
 * matching call on the metadata service with its recommendation context, and drops results that
 * fail IsRecommendable for the profile. The answer is posted back through clientcx.Post to the
 * callback. GetAlbumEditInfo instead needs the library to be loaded and builds its answer from
 * local albums alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Base;
using CalriRio.Library;
using Eldelin.Broker.Api;
using Zalsabex.Broker.Api;
using Zalsabex;
using Eldelin.Concurrency;

namespace Eldelin.Broker.Music
{
    public partial class LibraryApi
    {
        /// <summary>
        /// Finds performers similar to the given one and returns them mapped to library entries;
        /// each branch posts exactly one result to cb_result through the client context.
        /// </summary>
        public void Discover_PerformerSimilarPerformers(PerformerLite performer, SooId profileid, IList<string> languagePreferences, ResultCallback<DataList<PerformerWithExtras>> cb_result)
        {
            _library.State.ApiContext.Post(ClientContext.DefaultPriority, false, async clientcx =>
            {
                // With discovery disabled the metadata service is never queried; the caller gets
                // NotFound.
                if (!_library.State.Config.DiscoveryFeaturesSupported)
                {
                    clientcx.Post(() => cb_result(Status.NotFound));
                    return;
                }

                var performerId = 0L;

                // A LibraryPerformer is queried by its first source id, and FirstOrDefault yields
                // 0 when it has none; any other performer is queried by its own PerformerId.
                if (performer is LibraryPerformer libPerformer)
                    performerId = libPerformer.SourceIds.FirstOrDefault();
                else
                    performerId = performer.PerformerId;

                // A zero id has nothing to look up, so the caller gets a successful empty list
                // rather than an error.
                if (performerId != 0)
                {
                    var result = await _library.State.Metadata.Discover_PerformerSimilarPerformers(
                        _library.State.Metadata.RecommendationContext,
                        performerId,
                        profileid,
                        languagePreferences
                    ).ConfigureAwait(false);

                    if (result.IsSuccess)
                    {
                        // With collections in the recommendation context, every recommendable
                        // mapped result is returned. Without them, only entries that map to a
                        // LibraryPerformer are kept: of 3 results where 1 maps to a library
                        // performer, 1 is returned.
                        if (_library.State.Metadata.RecommendationContext.Collections.Count > 0)
                        {
                            var ret = _library.MapToLibrary(result.Value.Where(x => IsRecommendable(profileid, x)));
                            clientcx.Post(() => cb_result(ret));
                        }
                        else
                        {
                            var ret = _library.MapToLibrary(result.Value.Where(x => IsRecommendable(profileid, x)))
                                              .Where(x => x.Performer is LibraryPerformer)
                                              .ToDataList();
                            clientcx.Post(() => cb_result(ret));
                        }
                    }
                    else
                    {
                        // The failed metadata result is wrapped into the callback's result type so
                        // its status reaches the caller.
                        clientcx.Post(() => cb_result(new Base.Result<DataList<PerformerWithExtras>>(result)));
                    }
                }
                else
                {
                    // Typed empty array turned into a DataList, so the empty answer has the same
                    // shape as a real one.
                    var ret = new PerformerWithExtras[] { }.ToDataList();
                    clientcx.Post(() => cb_result(ret));
                }
            });
        }

        /// <summary>
        /// Same flow as the performer version, but the query is keyed by the album's first source
        /// id and passes null for one of the metadata call's arguments.
        /// </summary>
        public void Discover_AlbumSimilarPerformers(AlbumLite album, SooId profileid, IList<string> languagePreferences, ResultCallback<DataList<PerformerWithExtras>> cb_result)
        {
            _library.State.ApiContext.Post(ClientContext.DefaultPriority, false, async clientcx =>
            {
                if (!_library.State.Config.DiscoveryFeaturesSupported)
                {
                    clientcx.Post(() => cb_result(Status.NotFound));
                    return;
                }

                var sourceId = album.GetSourceIds().FirstOrDefault();

                // A zero source id, including an album with no source ids, gives an empty
                // successful list.
                if (sourceId != 0)
                {
                    var result = await _library.State.Metadata.Discover_AlbumSimilarPerformers(
                        _library.State.Metadata.RecommendationContext,
                        sourceId,
                        profileid,
                        null,
                        languagePreferences
                    ).ConfigureAwait(false);

                    if (result.IsSuccess)
                    {
                        // As above, an empty collection set limits the answer to performers that
                        // map to LibraryPerformer.
                        if (_library.State.Metadata.RecommendationContext.Collections.Count > 0)
                        {
                            var ret = _library.MapToLibrary(result.Value.Where(x => IsRecommendable(profileid, x)));
                            clientcx.Post(() => cb_result(ret));
                        }
                        else
                        {
                            var ret = _library.MapToLibrary(result.Value.Where(x => IsRecommendable(profileid, x)))
                                              .Where(x => x.Performer is LibraryPerformer)
                                              .ToDataList();
                            clientcx.Post(() => cb_result(ret));
                        }
                    }
                    else
                    {
                        clientcx.Post(() => cb_result(new Base.Result<DataList<PerformerWithExtras>>(result)));
                    }
                }
                else
                {
                    var ret = new PerformerWithExtras[] { }.ToDataList();
                    clientcx.Post(() => cb_result(ret));
                }
            });
        }

        /// <summary>
        /// Finds albums similar to the given one. Unlike the performer queries, the cancellation
        /// token is forwarded to the metadata call, and the results are never narrowed by the
        /// recommendation context's collections.
        /// </summary>
        public void Discover_AlbumSimilarAlbums(AlbumLite album, SooId profileid, IList<string> languagePreferences, CancellationToken ct, ResultCallback<DataList<AlbumWithMetadata>> cb_result)
        {
            _library.State.ApiContext.Post(ClientContext.DefaultPriority, false, async clientcx =>
            {
                if (!_library.State.Config.DiscoveryFeaturesSupported)
                {
                    clientcx.Post(() => cb_result(Status.NotFound));
                    return;
                }

                var sourceId = album.GetSourceIds().FirstOrDefault();

                if (sourceId != 0)
                {
                    var result = await _library.State.Metadata.Discover_AlbumSimilarAlbums(
                        _library.State.Metadata.RecommendationContext,
                        sourceId,
                        profileid,
                        null,
                        languagePreferences,
                        ct
                    ).ConfigureAwait(false);

                    if (result.IsSuccess)
                    {
                        // Every recommendable result is mapped to the library and returned,
                        // whatever the state of the collections.
                        var ret = _library.MapToLibrary(result.Value.Where(x => IsRecommendable(profileid, x))).ToDataList();
                        clientcx.Post(() => cb_result(ret));
                    }
                    else
                    {
                        // The failed result is handed to the callback unchanged.
                        clientcx.Post(() => cb_result(result));
                    }
                }
                else
                {
                    // No usable source id, so the caller gets an empty album list.
                    var ret = new AlbumWithMetadata[] { }.ToDataList();
                    clientcx.Post(() => cb_result(ret));
                }
            });
        }

        /// <summary>
        /// Builds edit info for each requested album from the library state; this lambda is
        /// synchronous and makes no metadata call.
        /// </summary>
        public void GetAlbumEditInfo(AlbumEditInfoParameters p, ResultCallback<IList<AlbumEditInfo>> cb_result)
        {
            _library.State.ApiContext.Post(ClientContext.DefaultPriority, false, clientcx =>
            {
                // When EnsureLoaded returns false, this method posts nothing further and stops.
                if (!EnsureLoaded(clientcx, cb_result))
                    return;

                var ret = new List<AlbumEditInfo>();

                // All or nothing: the first id that GetAlbumEditInfo cannot resolve posts NotFound
                // and throws away the infos computed so far. If 3 albums are asked for and the
                // second is missing, the caller gets NotFound, not 1 result. An empty Albums list
                // gives an empty result.
                foreach (var album in p.Albums)
                {
                    var libAlbum = _library.GetAlbumById(album);
                    if (libAlbum == null)
                    {
                        clientcx.Post(() => cb_result(Status.NotFound));
                        return;
                    }

                    ret.Add(LibraryEditInfo.Compute(_library, libAlbum));
                }

                clientcx.Post(() => cb_result(ret));
            });
        }

        /// <summary>
        /// Returns the "also from" box for a performer. The lookup needs the performer's first
        /// source id and takes textsources as an extra argument.
        /// </summary>
        public void Discover_PerformerAlsoFrom(PerformerLite performer, SooId profileid, string textsources, ResultCallback<OneBox_PerformerAlsoFrom> cb_result)
        {
            _library.State.ApiContext.Post(ClientContext.DefaultPriority, false, async clientcx =>
            {
                if (!_library.State.Config.DiscoveryFeaturesSupported)
                {
                    clientcx.Post(() => cb_result(Status.NotFound));
                    return;
                }

                var sourceId = performer.GetSourceIds().FirstOrDefault();

                // Unlike the similar-performer queries, a missing source id or an empty collection
                // set answers NotFound instead of an empty list.
                if (_library.State.Metadata.RecommendationContext.Collections.Count > 0 && sourceId != 0)
                {
                    var result = await _library.State.Metadata.Discover_PerformerAlsoFrom(
                        _library.State.Metadata.RecommendationContext,
                        sourceId,
                        profileid,
                        textsources
                    ).ConfigureAwait(false);

                    if (result.IsSuccess)
                    {
                        // The returned box is changed in place: its performer list is replaced by
                        // the recommendable subset before it is posted.
                        result.Value.Performers = result.Value.Performers
                            .Where(_ => IsRecommendable(profileid, _))
                            .ToDataList();

                        clientcx.Post(() => cb_result(new Base.Result<OneBox_PerformerAlsoFrom>(result.Value)));
                    }
                    else
                    {
                        // The failure result passes through to the callback unchanged.
                        clientcx.Post(() => cb_result(result));
                    }
                }
                else
                {
                    clientcx.Post(() => cb_result(Status.NotFound));
                }
            });
        }

        /// <summary>
        /// Returns the "more from collaborators" box for an album, under the same preconditions as
        /// Discover_PerformerAlsoFrom.
        /// </summary>
        public void Discover_MoreFromCollaborators(AlbumLite album, SooId profileid, ResultCallback<OneBox_MoreFromCollaborators> cb_result)
        {
            _library.State.ApiContext.Post(ClientContext.DefaultPriority, false, async clientcx =>
            {
                if (!_library.State.Config.DiscoveryFeaturesSupported)
                {
                    clientcx.Post(() => cb_result(Status.NotFound));
                    return;
                }

                var sourceId = album.GetSourceIds().FirstOrDefault();

                // Both a nonzero album source id and a non-empty collection set are needed before
                // the metadata service is asked.
                if (_library.State.Metadata.RecommendationContext.Collections.Count > 0 && sourceId != 0)
                {
                    var result = await _library.State.Metadata.Discover_MoreFromCollaborators(
                        _library.State.Metadata.RecommendationContext,
                        sourceId,
                        profileid
                    ).ConfigureAwait(false);

                    if (result.IsSuccess)
                    {
                        // The box's album list is replaced by the subset that passes
                        // IsRecommendable for this profile.
                        result.Value.Albums = result.Value.Albums
                            .Where(_ => IsRecommendable(profileid, _))
                            .ToDataList();

                        clientcx.Post(() => cb_result(new Base.Result<OneBox_MoreFromCollaborators>(result.Value)));
                    }
                    else
                    {
                        clientcx.Post(() => cb_result(result));
                    }
                }
                else
                {
                    // Missing collections or a zero source id are reported as NotFound.
                    clientcx.Post(() => cb_result(Status.NotFound));
                }
            });
        }
    }
}
