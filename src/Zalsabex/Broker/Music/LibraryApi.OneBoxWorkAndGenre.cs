/*
 * Answers discovery queries about a work, a genre or a composer. Each query hands a body to Post,
 * which supplies a client context clientcx. The body checks
 * _library.State.Config.DiscoveryFeaturesSupported, then either works out a service id or checks
 * that _library.State.Metadata.RecommendationContext has collections. It then awaits one Discover_
 * call on _library.State.Metadata, maps the service entries to library objects with
 * _library.MapToLibrary, and gives the outcome to cb_result through clientcx.Post. The
 * recommended-performers overload differs: it passes clientcx and cb_result on to
 * Discover_GenreRecommendedPerformers, and the two album recommendation queries wrap their results
 * in a RecommendationList stored in _recc_lists. Every Supports property returns the constant
 * true.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Base;
using MusicDb;
using Messaging;
using PribeNia;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex;
using Zalsabex.Concurrency;
using Zalsabex.Logging;
using Eldelin;
using Zalsabex;
using Base;

namespace Zalsabex.Broker.Music
{
    public partial class LibraryApi
        : SharedObject<LibraryApi, MediaThread>
        , LocalLibrary
    {
        /// <summary>
        /// Looks up the ensembles most linked to a work; the outcome reaches the caller only
        /// through cb_result, as a mapped list, an empty list or a failed status, and nothing is
        /// returned directly.
        /// </summary>
        public void GetOneBoxWorkTopEnsembles(WorkLite work, System.Sooid profileid, ResultCallback<DataList<PerformerWithExtras>> cb_result)
        {
            // The work runs inside Post, and every result goes back through clientcx.Post so the
            // callback runs in the client's context and not on the thread that awaited the
            // service.
            Post(async (clientcx) =>
            {
                // Every discovery call first checks the configuration; when discovery is off, the
                // client always receives NotFound and no service request is made.
                if (!_library.State.Config.DiscoveryFeaturesSupported)
                {
                    // Casting Status.NotFound gives a failed Result with no value, so a client has
                    // to check the status before reading Value.
                    clientcx.Post(() => { cb_result((Result<DataList<PerformerWithExtras>>)Status.NotFound); });
                    // Without this return the body would go on to query the service and post a
                    // second callback for the same request.
                    return;
                }

                // A LibraryWork carries its service id as the first of its SourceIds; any other
                // WorkLite uses WorkId directly. A work with no source ids ends up as 0.
                long workId = 0;
                // The type test comes first so the as-cast below cannot give null.
                if (work is LibraryWork)
                {
                    // Only the first source id is used: for SourceIds {42, 77} the service is
                    // asked about 42 and 77 is ignored.
                    workId = (work as LibraryWork).SourceIds.FirstOrDefault();
                }
                else
                {
                    // Any WorkLite that is not a LibraryWork is taken to carry the service id in
                    // WorkId itself.
                    workId = work.WorkId;
                }

                // Zero means there is no service id to ask about, so the client gets an empty list
                // instead of an error.
                if (workId != 0)
                {
                    // profileid is forwarded unchanged, and RecommendationContext is read here for
                    // the request and read again after the await to choose between the full and
                    // the filtered mapping.
                    Result<IList<PerformerWithExtras>> result = await _library.State.Metadata.Discover_WorkTopEnsembles(_library.State.Metadata.RecommendationContext, workId, profileid);
                    // Only a successful result has a Value to map; the else branch never touches
                    // Value.
                    if (result.IsSuccess)
                    {
                        // With at least one collection in the recommendation context every mapped
                        // performer is returned; with none, only performers that mapped to a
                        // LibraryPerformer survive, so unmapped service entries are dropped.
                        DataList<PerformerWithExtras> ret = (_library.State.Metadata.RecommendationContext.Collections.Count > 0) ? _library.MapToLibrary(result.Value) : _library.MapToLibrary(result.Value).Where(x => x.Performer is LibraryPerformer).ToDataList();

                        // ret is captured by the lambda, so the list built on this side is exactly
                        // what the client callback receives.
                        clientcx.Post(() => { cb_result(new Result<DataList<PerformerWithExtras>>(ret)); });
                    }
                    else
                    {
                        // A failed service result is passed through as is, so the client sees the
                        // service's status.
                        clientcx.Post(() => { cb_result(new Result<DataList<PerformerWithExtras>>(result)); });
                    }
                }
                else
                {
                    // Reached when the id resolved to 0; the request is answered without
                    // contacting the service at all.
                    clientcx.Post(() => { cb_result(new Result<DataList<PerformerWithExtras>>(EmptyDataList<PerformerWithExtras>.Instance)); });
                }
            });
        }

        /// <summary>
        /// Returns the constant true even when DiscoveryFeaturesSupported is off, so a caller that
        /// checks this property can still receive NotFound from the method below.
        /// </summary>
        public bool SupportsOneBoxWorkTopConductors { get { return true; } }
        /// <summary>
        /// Same sequence as the ensembles query, differing only in calling
        /// Discover_WorkTopConductors: configuration check, id from the first SourceId or from
        /// WorkId, service call, mapping and callback.
        /// </summary>
        public void GetOneBoxWorkTopConductors(WorkLite work, System.Sooid profileid, ResultCallback<DataList<PerformerWithExtras>> cb_result)
        {
            Post(async (clientcx) =>
            {
                if (!_library.State.Config.DiscoveryFeaturesSupported)
                {
                    // A disabled discovery configuration is reported as NotFound before the work
                    // argument is even inspected.
                    clientcx.Post(() => { cb_result((Result<DataList<PerformerWithExtras>>)Status.NotFound); });
                    return;
                }

                // Starts at 0 so a work that yields no id falls through to the empty-list branch.
                long workId = 0;
                if (work is LibraryWork)
                {
                    workId = (work as LibraryWork).SourceIds.FirstOrDefault();
                }
                else
                {
                    workId = work.WorkId;
                }

                if (workId != 0)
                {
                    // The conductors query takes the same three arguments as the ensembles query:
                    // the context, the resolved work id and the profile id.
                    Result<IList<PerformerWithExtras>> result = await _library.State.Metadata.Discover_WorkTopConductors(_library.State.Metadata.RecommendationContext, workId, profileid);
                    if (result.IsSuccess)
                    {
                        // Example: if the service returns three conductors and only one maps to a
                        // LibraryPerformer, a context with collections yields all three, while a
                        // context with none yields only that one.
                        DataList<PerformerWithExtras> ret = (_library.State.Metadata.RecommendationContext.Collections.Count > 0) ? _library.MapToLibrary(result.Value) : _library.MapToLibrary(result.Value).Where(x => x.Performer is LibraryPerformer).ToDataList();

                        clientcx.Post(() => { cb_result(new Result<DataList<PerformerWithExtras>>(ret)); });
                    }
                    else
                    {
                        // The failed result is converted to the list result type, carrying its
                        // status rather than a value.
                        clientcx.Post(() => { cb_result(new Result<DataList<PerformerWithExtras>>(result)); });
                    }
                }
                else
                {
                    // For conductors too, a work without a service id produces an empty list, not
                    // NotFound.
                    clientcx.Post(() => { cb_result(new Result<DataList<PerformerWithExtras>>(EmptyDataList<PerformerWithExtras>.Instance)); });
                }
            });
        }

        /// <summary>
        /// Constant true, whatever the configuration; whether the query really runs is decided per
        /// call.
        /// </summary>
        public bool SupportsOneBoxWorkTopPerformers { get { return true; } }
        /// <summary>
        /// Top performers of a work, following the same steps as the ensemble and conductor queries
        /// with Discover_WorkTopPerformers as the service call.
        /// </summary>
        public void GetOneBoxWorkTopPerformers(WorkLite work, System.Sooid profileid, ResultCallback<DataList<PerformerWithExtras>> cb_result)
        {
            Post(async (clientcx) =>
            {
                if (!_library.State.Config.DiscoveryFeaturesSupported)
                {
                    clientcx.Post(() => { cb_result((Result<DataList<PerformerWithExtras>>)Status.NotFound); });
                    return;
                }

                long workId = 0;
                if (work is LibraryWork)
                {
                    workId = (work as LibraryWork).SourceIds.FirstOrDefault();
                }
                else
                {
                    workId = work.WorkId;
                }

                if (workId != 0)
                {
                    // The result is an IList of PerformerWithExtras, the same shape as the other
                    // two work queries, so the same mapping and filter rule applies.
                    Result<IList<PerformerWithExtras>> result = await _library.State.Metadata.Discover_WorkTopPerformers(_library.State.Metadata.RecommendationContext, workId, profileid);
                    if (result.IsSuccess)
                    {
                        // When Collections.Count is 0, Where keeps an entry only if its Performer
                        // is a LibraryPerformer; ToDataList then builds the list the client
                        // receives.
                        DataList<PerformerWithExtras> ret = (_library.State.Metadata.RecommendationContext.Collections.Count > 0) ? _library.MapToLibrary(result.Value) : _library.MapToLibrary(result.Value).Where(x => x.Performer is LibraryPerformer).ToDataList();

                        clientcx.Post(() => { cb_result(new Result<DataList<PerformerWithExtras>>(ret)); });
                    }
                    else
                    {
                        clientcx.Post(() => { cb_result(new Result<DataList<PerformerWithExtras>>(result)); });
                    }
                }
                else
                {
                    clientcx.Post(() => { cb_result(new Result<DataList<PerformerWithExtras>>(EmptyDataList<PerformerWithExtras>.Instance)); });
                }
            });
        }

        /// <summary>
        /// Constant true, like every Supports property in this class part.
        /// </summary>
        public bool SupportsOneBoxWorkMoreForm { get { return true; } }
        /// <summary>
        /// Returns one OneBox_WorksByForm for the work rather than a list, so its empty-id and
        /// success paths differ from the three top-list queries.
        /// </summary>
        public void GetOneBoxWorkMoreForm(WorkLite work, System.Sooid profileid, ResultCallback<OneBox_WorksByForm> cb_result)
        {
            Post(async(clientcx) =>
            {
                if (!_library.State.Config.DiscoveryFeaturesSupported)
                {
                    clientcx.Post(() => { cb_result((Result<OneBox_WorksByForm>)Status.NotFound); });
                    return;
                }

                long workId = 0;
                if (work is LibraryWork)
                {
                    workId = (work as LibraryWork).SourceIds.FirstOrDefault();
                }
                else
                {
                    workId = work.WorkId;
                }

                if (workId != 0)
                {
                    // The service returns a single OneBox_WorksByForm; its Works collection is the
                    // only part mapped to the library.
                    Result<OneBox_WorksByForm> result = await _library.State.Metadata.Discover_WorkMoreForm(_library.State.Metadata.RecommendationContext, workId, profileid);
                    if (result.IsSuccess)
                    {
                        // The service result is changed in place: its Works are replaced by their
                        // library-mapped form before it is posted to the client.
                        result.Value.Works = _library.MapToLibrary(result.Value.Works);

                        // The lambda posts result.Value after its Works has been replaced, so the
                        // client receives the mapped works.
                        clientcx.Post(() => { cb_result(new Result<OneBox_WorksByForm>(result.Value)); });
                    }
                    else
                    {
                        // On failure the service's status is kept and no Works mapping happens.
                        clientcx.Post(() => { cb_result(new Result<OneBox_WorksByForm>(result)); });
                    }
                }
                else
                {
                    // Unlike the list methods, a work without a service id reports NotFound here,
                    // because there is no empty OneBox_WorksByForm to return.
                    clientcx.Post(() => { cb_result((Result<OneBox_WorksByForm>)Status.NotFound); });
                }
            });
        }

        /// <summary>
        /// Constant true; the genre queries below check configuration and collections on each call.
        /// </summary>
        public bool SupportsOneBoxGenreTopPerformers { get { return true; } }
        /// <summary>
        /// The genre string is passed to the service as given; this method does not check it for
        /// null or empty.
        /// </summary>
        public void GetOneBoxGenreTopPerformers(string genre, System.Sooid profileid, ResultCallback<DataList<PerformerLite>> cb_result)
        {
            Post(async (clientcx) =>
            {
                if (!_library.State.Config.DiscoveryFeaturesSupported)
                {
                    clientcx.Post(() => { cb_result((Result<DataList<PerformerLite>>)Status.NotFound); });
                    return;
                }

                // Genre queries are only sent when the recommendation context has at least one
                // collection; otherwise the client receives an empty list.
                if (_library.State.Metadata.RecommendationContext.Collections.Count > 0)
                {
                    // Top performers by genre go to Discover_GenreTopPerformers without
                    // ContentPreferencesString, unlike the album and track queries.
                    Result<IList<PerformerLite>> result = await _library.State.Metadata.Discover_GenreTopPerformers(_library.State.Metadata.RecommendationContext, genre, profileid);
                    if (result.IsSuccess)
                    {
                        // Genre top lists are mapped without filtering, so entries that did not
                        // map to the library are still returned.
                        DataList<PerformerLite> ret = _library.MapToLibrary(result.Value).ToDataList();

                        // ret is the DataList built from the mapped entries, captured for the
                        // client callback.
                        clientcx.Post(() => { cb_result(new Result<DataList<PerformerLite>>(ret)); });
                    }
                    else
                    {
                        clientcx.Post(() => { cb_result(new Result<DataList<PerformerLite>>(result)); });
                    }
                }
                else
                {
                    // With no collections, genre top performers come back as an empty list without
                    // any service request.
                    clientcx.Post(() => { cb_result(new Result<DataList<PerformerLite>>(EmptyDataList<PerformerLite>.Instance)); });
                }
            });
        }

        /// <summary>
        /// Constant true, independent of DiscoveryFeaturesSupported.
        /// </summary>
        public bool SupportsOneBoxGenreTopAlbums { get { return true; } }
        /// <summary>
        /// Top albums of a genre; the service is only called when the recommendation context has
        /// collections.
        /// </summary>
        public void GetOneBoxGenreTopAlbums(string genre, System.Sooid profileid, ResultCallback<DataList<AlbumLite>> cb_result)
        {
            Post(async (clientcx) =>
            {
                if (!_library.State.Config.DiscoveryFeaturesSupported)
                {
                    clientcx.Post(() => { cb_result((Result<DataList<AlbumLite>>)Status.NotFound); });
                    return;
                }

                if(_library.State.Metadata.RecommendationContext.Collections.Count > 0)
                {
                    // ContentPreferencesString is passed as the fourth argument, so the album list
                    // depends on the content preferences held by this object as well as on the
                    // genre and the profile.
                    Result<IList<AlbumLite>> result = await _library.State.Metadata.Discover_GenreTopAlbums(_library.State.Metadata.RecommendationContext, genre, profileid, ContentPreferencesString);
                    if (result.IsSuccess)
                    {
                        // MapToLibrary is applied to the whole list, and ToDataList turns the
                        // mapped sequence into the DataList type the callback expects.
                        DataList<AlbumLite> ret = _library.MapToLibrary(result.Value).ToDataList();

                        clientcx.Post(() => { cb_result(new Result<DataList<AlbumLite>>(ret)); });
                    }
                    else
                    {
                        clientcx.Post(() => { cb_result(new Result<DataList<AlbumLite>>(result)); });
                    }
                }
                else
                {
                    // An empty list here means there is nothing to show, not an error status.
                    clientcx.Post(() => { cb_result(new Result<DataList<AlbumLite>>(EmptyDataList<AlbumLite>.Instance)); });
                }
            });
        }
        
        /// <summary>
        /// Constant true, independent of DiscoveryFeaturesSupported.
        /// </summary>
        public bool SupportsOneBoxGenreTopTracks { get { return true; } }
        /// <summary>
        /// Top tracks of a genre, built like the album query but calling Discover_GenreTopTracks
        /// and returning TrackLite entries.
        /// </summary>
        public void GetOneBoxGenreTopTracks(string genre, System.Sooid profileid, ResultCallback<DataList<TrackLite>> cb_result)
        {
            Post(async (clientcx) =>
            {
                if (!_library.State.Config.DiscoveryFeaturesSupported)
                {
                    clientcx.Post(() => { cb_result((Result<DataList<TrackLite>>)Status.NotFound); });
                    return;
                }

                if(_library.State.Metadata.RecommendationContext.Collections.Count > 0)
                {
                    // Also takes ContentPreferencesString, like the album query.
                    Result<IList<TrackLite>> result = await _library.State.Metadata.Discover_GenreTopTracks(_library.State.Metadata.RecommendationContext, genre, profileid, ContentPreferencesString);
                    if (result.IsSuccess)
                    {
                        DataList<TrackLite> ret = _library.MapToLibrary(result.Value).ToDataList();

                        clientcx.Post(() => { cb_result(new Result<DataList<TrackLite>>(ret)); });
                    }
                    else
                    {
                        clientcx.Post(() => { cb_result(new Result<DataList<TrackLite>>(result)); });
                    }
                }
                else
                {
                    clientcx.Post(() => { cb_result(new Result<DataList<TrackLite>>(EmptyDataList<TrackLite>.Instance)); });
                }
            });
        }

        /// <summary>
        /// Constant true, independent of DiscoveryFeaturesSupported.
        /// </summary>
        public bool SupportsOneBoxGenreTopWorks { get { return true; } }
        /// <summary>
        /// Top works of a genre; the service result is a list of WorkLite, mapped to library works
        /// before the callback.
        /// </summary>
        public void GetOneBoxGenreTopWorks(string genre, System.Sooid profileid, ResultCallback<DataList<WorkLite>> cb_result)
        {
            Post(async(clientcx) =>
            {
                if (!_library.State.Config.DiscoveryFeaturesSupported)
                {
                    clientcx.Post(() => { cb_result((Result<DataList<WorkLite>>)Status.NotFound); });
                    return;
                }

                if(_library.State.Metadata.RecommendationContext.Collections.Count > 0)
                {
                    // No content preferences are passed for works, only the context, the genre and
                    // the profile.
                    Result<IList<WorkLite>> result = await _library.State.Metadata.Discover_GenreTopWorks(_library.State.Metadata.RecommendationContext, genre, profileid);
                    if (result.IsSuccess)
                    {
                        DataList<WorkLite> ret = _library.MapToLibrary(result.Value).ToDataList();

                        clientcx.Post(() => { cb_result(new Result<DataList<WorkLite>>(ret)); });
                    }
                    else
                    {
                        clientcx.Post(() => { cb_result(new Result<DataList<WorkLite>>(result)); });
                    }
                }
                else
                {
                    clientcx.Post(() => { cb_result(new Result<DataList<WorkLite>>(EmptyDataList<WorkLite>.Instance)); });
                }
            });
        }

        /// <summary>
        /// Constant true, independent of DiscoveryFeaturesSupported.
        /// </summary>
        public bool SupportsOneBoxGenreTopComposers { get { return true; } }
        /// <summary>
        /// Top composers of a genre, returned as PerformerWithExtras like the work-level performer
        /// queries, but without their LibraryPerformer filter.
        /// </summary>
        public void GetOneBoxGenreTopComposers(string genre, System.Sooid profileid, ResultCallback<DataList<PerformerWithExtras>> cb_result)
        {
            Post(async (clientcx) =>
            {
                if (!_library.State.Config.DiscoveryFeaturesSupported)
                {
                    clientcx.Post(() => { cb_result((Result<DataList<PerformerWithExtras>>)Status.NotFound); });
                    return;
                }

                if(_library.State.Metadata.RecommendationContext.Collections.Count > 0)
                {
                    Result<IList<PerformerWithExtras>> result = await _library.State.Metadata.Discover_GenreTopComposers(_library.State.Metadata.RecommendationContext, genre, profileid);
                    if (result.IsSuccess)
                    {
                        // Every mapped composer is kept, whatever type its Performer has.
                        DataList<PerformerWithExtras> ret = _library.MapToLibrary(result.Value).ToDataList();

                        clientcx.Post(() => { cb_result(new Result<DataList<PerformerWithExtras>>(ret)); });
                    }
                    else
                    {
                        clientcx.Post(() => { cb_result(new Result<DataList<PerformerWithExtras>>(result)); });
                    }
                }
                else
                {
                    clientcx.Post(() => { cb_result(new Result<DataList<PerformerWithExtras>>(EmptyDataList<PerformerWithExtras>.Instance)); });
                }
            });
        }

        /// <summary>
        /// Constant true, independent of DiscoveryFeaturesSupported.
        /// </summary>
        public bool SupportsOneBoxGenreNewReleases { get { return true; } }
        /// <summary>
        /// The configuration and collection checks, the service call and the callback all happen in
        /// the localized method, so both entry points behave the same apart from textsources.
        /// </summary>
        public void GetOneBoxGenreNewReleases(string genre, System.Sooid profileid, ResultCallback<DataList<AlbumWithExtras>> cb_result)
        {
            // Passes null text sources, so this is the localized call with no localization.
            GetOneBoxGenreNewReleasesLocalized(genre, profileid, null, cb_result);
        }

        public bool SupportsOneBoxGenreNewReleasesLocalized { get { return true; } }
        /// <summary>
        /// Builds a RecommendationList of the genre's new releases; textsources goes to the service
        /// as the last argument, and null is passed to it by the overload above.
        /// </summary>
        public void GetOneBoxGenreNewReleasesLocalized(string genre, System.Sooid profileid, string textsources, ResultCallback<DataList<AlbumWithExtras>> cb_result)
        {
            Post(async(clientcx) =>
            {
                if (!_library.State.Config.DiscoveryFeaturesSupported)
                {
                    clientcx.Post(() => { cb_result((Result<DataList<AlbumWithExtras>>)Status.NotFound); });
                    return;
                }

                // An empty recommendation context ends the request early with an empty list,
                // before any service call.
                if(_library.State.Metadata.RecommendationContext.Collections.Count == 0)
                {
                    clientcx.Post(() => { cb_result(new Result<DataList<AlbumWithExtras>>(EmptyDataList<AlbumWithExtras>.Instance)); });
                    return;
                }

                // NotFound from the service is treated as an empty result rather than an error, so
                // the client still gets an empty RecommendationList; any other failure returns a
                // bare empty list instead.
                Result<IList<AlbumWithExtras>> result = await _library.State.Metadata.Discover_GenreNewReleases(_library.State.Metadata.RecommendationContext, profileid, genre, ContentPreferencesString, textsources);
                // Starts empty so that a NotFound result, which adds nothing, still produces a
                // usable empty list.
                List<AlbumWithExtras> ret = new List<AlbumWithExtras>();
                if (result.IsSuccess)
                {
                    // ret is a new list holding the service entries; unlike the top lists, they
                    // are not passed through MapToLibrary, and RecommendationList later receives
                    // _library and a selector returning each entry's Album.
                    ret.AddRange(result.Value);
                }
                else if (result.Status != Status.NotFound)
                {
                    // Other failures return a bare empty list and skip both the RecommendationList
                    // and _recc_lists.
                    clientcx.Post(() => { cb_result(new Result<DataList<AlbumWithExtras>>(EmptyDataList<AlbumWithExtras>.Instance)); });
                    return;
                }

                // Here new releases are built with the flags true, false, the reverse of the
                // recommended albums below, although both come from Discover_GenreNewReleases.
                RecommendationList<AlbumWithExtras> ret_2 = new RecommendationList<AlbumWithExtras>(_library, ret, (AlbumWithExtras a) => { return a.Album; }, "GenreNewReleases", true, false);
                // The list is kept in _recc_lists after being handed to the client; every call
                // adds another entry, so repeated requests grow this collection.
                _recc_lists.Add(ret_2);

                // ret_2 is handed over as the DataList result, so RecommendationList is what the
                // client holds as a DataList of AlbumWithExtras.
                clientcx.Post(() => { cb_result(new Result<DataList<AlbumWithExtras>>(ret_2)); });
            });
        }

        public bool SupportsOneBoxGenreRecommendedAlbums { get { return true; } }
        /// <summary>
        /// Recommended albums of a genre; like new releases, the result is wrapped in a
        /// RecommendationList that is kept in _recc_lists.
        /// </summary>
        public void GetOneBoxGenreRecommendedAlbums(string genre, System.Sooid profileid, ResultCallback<DataList<AlbumWithExtras>> cb_result)
        {
            Post(async (clientcx) =>
            {
                if (!_library.State.Config.DiscoveryFeaturesSupported)
                {
                    clientcx.Post(() => { cb_result((Result<DataList<AlbumWithExtras>>)Status.NotFound); });
                    return;
                }

                if(_library.State.Metadata.RecommendationContext.Collections.Count > 0)
                {
                    // Recommended albums reuse the new-releases query with no text sources; only
                    // the list name and the two flags differ from
                    // GetOneBoxGenreNewReleasesLocalized.
                    Result<IList<AlbumWithExtras>> result = await _library.State.Metadata.Discover_GenreNewReleases(_library.State.Metadata.RecommendationContext, profileid, genre, ContentPreferencesString, null);

                    // Declared as IEnumerable so it can hold either the service's list itself or a
                    // new empty List.
                    IEnumerable<AlbumWithExtras> ret;
                    // Any failure, NotFound included, becomes an empty list, so the caller never
                    // sees an error status from the service here.
                    if (result.IsSuccess)
                    {
                        // The service list is used directly, with no copy and no MapToLibrary
                        // step.
                        ret = result.Value;
                    }
                    else
                    {
                        // A failure of any kind ends up here as an empty list, so the
                        // RecommendationList below is still built.
                        ret = new List<AlbumWithExtras>();
                    }

                    // Each album entry is exposed to RecommendationList through its Album
                    // property, under the name GenreRecommendedAlbums.
                    RecommendationList<AlbumWithExtras> ret_2 = new RecommendationList<AlbumWithExtras>(_library, ret, (AlbumWithExtras a) => { return a.Album; }, "GenreRecommendedAlbums", false, true);
                    // Added whether the service call succeeded or not, so a list built from a
                    // failure is also kept.
                    _recc_lists.Add(ret_2);

                    clientcx.Post(() => { cb_result(new Result<DataList<AlbumWithExtras>>(ret_2)); });
                }
                else
                {
                    // Without collections the list is neither built nor stored in _recc_lists.
                    clientcx.Post(() => { cb_result(new Result<DataList<AlbumWithExtras>>(EmptyDataList<AlbumWithExtras>.Instance)); });
                }
            });
        }

        /// <summary>
        /// Constant true, independent of DiscoveryFeaturesSupported.
        /// </summary>
        public bool SupportsOneBoxGenreRecommendedPerformers { get { return true; } }
        /// <summary>
        /// Both overloads end in the same posted call, so their behaviour differs only in
        /// languagePreferences.
        /// </summary>
        public void GetOneBoxGenreRecommendedPerformers(string genre, System.Sooid profileid, ResultCallback<DataList<PerformerWithExtras>> cb_result)
        {
            // Passes null language preferences through.
            GetOneBoxGenreRecommendedPerformers(genre, profileid, null, cb_result);
        }
        /// <summary>
        /// Unlike the other queries, the posted lambda is not async and makes no configuration or
        /// collections check of its own; clientcx and cb_result are handed to
        /// Discover_GenreRecommendedPerformers, which answers the client. The profile goes in as
        /// profileid.GuidData rather than as the Sooid itself.
        /// </summary>
        public void GetOneBoxGenreRecommendedPerformers(string genre, System.Sooid profileid, IList<string> languagePreferences, ResultCallback<DataList<PerformerWithExtras>> cb_result)
        {
            // The recommended performers of the genre, kept to those the profile may be offered
            // and not already in the library.
            Post(clientcx => Discover_GenreRecommendedPerformers(genre, profileid.GuidData, languagePreferences, clientcx, cb_result));
        }

        /// <summary>
        /// Constant true, independent of DiscoveryFeaturesSupported.
        /// </summary>
        public bool SupportsOneBoxGenreWorksByForm { get { return true; } }
        /// <summary>
        /// Form groups of a genre's works; the service already returns a DataList of groups, so no
        /// ToDataList step is needed.
        /// </summary>
        public void GetOneBoxGenreWorksByForm(string genre, System.Sooid profileid, ResultCallback<DataList<OneBox_WorksByForm>> cb_result)
        {
            Post(async(clientcx) =>
            {
                if (!_library.State.Config.DiscoveryFeaturesSupported)
                {
                    clientcx.Post(() => { cb_result((Result<DataList<OneBox_WorksByForm>>)Status.NotFound); });
                    return;
                }

                if(_library.State.Metadata.RecommendationContext.Collections.Count > 0)
                {
                    // The context, the genre and the profile are passed, with no content
                    // preferences.
                    Result<DataList<OneBox_WorksByForm>> result = await _library.State.Metadata.Discover_GenreWorksByForm(_library.State.Metadata.RecommendationContext, genre, profileid);

                    if (result.IsSuccess)
                    {
                        // Each form group is mapped to the library in place before the whole list
                        // goes back to the client.
                        foreach(OneBox_WorksByForm current in result.Value)
                        {
                            // Each group's Works is replaced, while the group objects and their
                            // order stay as the service returned them.
                            current.Works = _library.MapToLibrary(current.Works);
                        }

                        // result.Value is the same list whose groups were just updated in the
                        // loop.
                        clientcx.Post(() => { cb_result(new Result<DataList<OneBox_WorksByForm>>(result.Value)); });
                    }
                    else
                    {
                        // On failure the service's status reaches the client unchanged.
                        clientcx.Post(() => { cb_result(new Result<DataList<OneBox_WorksByForm>>(result)); });
                    }
                }
                else
                {
                    // A context with no collections reports NotFound here, while the other genre
                    // lists return an empty list in the same case.
                    clientcx.Post(() => { cb_result((Result<DataList<OneBox_WorksByForm>>)Status.NotFound); });
                }
            });
        }

        /// <summary>
        /// Constant true, independent of DiscoveryFeaturesSupported.
        /// </summary>
        public bool SupportsOneBoxComposerWorksByForm { get { return true; } }
        /// <summary>
        /// Form groups of one composer's works, keyed by the performer's first source id instead of
        /// a genre.
        /// </summary>
        public void GetOneBoxComposerWorksByForm(PerformerLite performer, System.Sooid profileid, ResultCallback<DataList<OneBox_WorksByForm>> cb_result)
        {
            Post(async (clientcx) =>
            {
                if (!_library.State.Config.DiscoveryFeaturesSupported)
                {
                    clientcx.Post(() => { cb_result((Result<DataList<OneBox_WorksByForm>>)Status.NotFound); });
                    return;
                }

                // The composer is looked up by the first of its source ids; a performer with none
                // gives 0 and is answered with NotFound.
                long performerId = performer.GetSourceIds().FirstOrDefault();

                // Both conditions must hold: a context with collections and a non-zero performer
                // id; failing either gives NotFound rather than an empty list.
                if (_library.State.Metadata.RecommendationContext.Collections.Count > 0 && performerId != 0)
                {
                    // The performer id takes the place of the genre; the context and the profile
                    // are passed as in the genre query.
                    Result<DataList<OneBox_WorksByForm>> result = await _library.State.Metadata.Discover_ComposerWorksByForm(_library.State.Metadata.RecommendationContext, performerId, profileid);

                    if (result.IsSuccess)
                    {
                        foreach (OneBox_WorksByForm current in result.Value)
                        {
                            // Mapped in place, the same way as the genre groups.
                            current.Works = _library.MapToLibrary(current.Works);
                        }

                        // The list with its updated groups is posted back as the success value.
                        clientcx.Post(() => { cb_result(new Result<DataList<OneBox_WorksByForm>>(result.Value)); });
                    }
                    else
                    {
                        clientcx.Post(() => { cb_result(new Result<DataList<OneBox_WorksByForm>>(result)); });
                    }
                }
                else
                {
                    clientcx.Post(() => { cb_result((Result<DataList<OneBox_WorksByForm>>)Status.NotFound); });
                }
            });
        }

        /// <summary>
        /// Constant true, like the other Supports properties, with no configuration check.
        /// </summary>
        public bool SupportsOneBoxFeaturedCoveredPerformer { get { return true; } }
    }
}
