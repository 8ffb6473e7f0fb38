/*
 * Answers client library queries: unified and instant search, localized entity text, genres,
 * works, performers and artist drops. Each entry point queues its work with ClientContext.Post,
 * checks readiness through EnsureLoaded where it does so, then reads the library index or calls
 * the metadata, search or drops services, and posts the callback back through the client context
 * it was handed. Most failures are turned into empty, Stale or NotFound results rather than
 * thrown, so callers nearly always get a callback. Artist drops is the longest path: it resolves
 * the performer's provider ids, gathers local candidates, falls back to popular drops, requests
 * drop counts and then builds the drop collections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

using Base;
using Zalsabex;
using Zalsabex.Concurrency;
using Zalsabex.Audio;
using CalriRio;
using Zalsabex.Media;
using Zalsabex.Metadata;
using Zalsabex.ServiceProxies.DiscoveryService;
using Zalsabex.ServiceProxies.DropsDiscovery;
using Zalsabex.ServiceProxies.MetadataTextService;
using Zalsabex.ServiceProxies.MelveTro;
using Zalsabex.Broker.Api;

namespace Zalsabex.Broker.Music
{
    public partial class LibraryApi : SharedObject<LibraryApi, MediaThread>, LocalLibrary, Zalsabex.Broker.Api.Library
    {
        /// <summary>
        /// Runs Search2 with a new trace and CancellationToken.None, so nothing can cancel this
        /// search from here; results and failures both come back as values.
        /// </summary>
        void IUnifiedSearch.Search(SearchParameters p, ResultCallback<UnifiedSearchResults> cb_result)
        {
            ClientContext.Post(async (clientcx) =>
            {
                try
                {
                    // EnsureLoaded receives the callback, so when it returns false this path stops
                    // and posts nothing further itself.
                    if (!EnsureLoaded(clientcx, cb_result)) {
                        return;
                    }

                    var clientTrace = SearchTrace.Start();
                    var searchTask = await Search2(p, clientTrace, CancellationToken.None);
                    clientcx.Post(() => cb_result(new Result<UnifiedSearchResults>(searchTask)));
                }
                catch (Exception ex)
                {
                    Log.WriteException($"Failed to perform search for query {p.Terms}.", ex);
                    // Any exception, whether from Search2 or earlier, turns into an empty
                    // UnifiedSearchResults built from _library and p and marked Stale, not into a
                    // failure Result.
                    clientcx.Post(() => cb_result(new Result<UnifiedSearchResults>(new UnifiedSearchResults(_library, p) { SearchResultState = SearchResultState.Stale })));
                }
            });
        }

        /// <summary>
        /// Maps the autocomplete request onto a full SearchParameters, runs it, and wraps the
        /// autocomplete part of the result together with an instant search event.
        /// </summary>
        void IUnifiedSearch.RunInstantSearch(AutocompleteParameters p, ResultCallback<UnifiedAutocompleteSearchResults> cb_result)
        {
            var cts = new CancellationTokenSource();
            // The trace starts before the work is queued, so it also covers the time spent waiting
            // for the client context.
            var clientTrace = SearchTrace.Start();

            ClientContext.Post(async (clientcx) =>
            {
                try
                {
                    if (!EnsureLoaded(clientcx, cb_result)) {
                        return;
                    }

                    // The caller's MaxCount becomes MaxTopResultCount, while MaxCount itself is
                    // fixed; for example p.MaxCount 8 gives MaxCount 50 and MaxTopResultCount 8.
                    var searchParameters = new SearchParameters
                    {
                        Terms = p.Terms,
                        ProfileId = p.ProfileId,
                        MaxCount = 50,
                        CancelKey = p.CancelKey,
                        IsInstantSearch = true,
                        MaxTopResultCount = p.MaxCount,
                        RequestTimeoutInMs = p.RequestTimeoutInMs
                    };

                    var instantSearchResult = await RunInstantSearch(searchParameters, cts.Token);

                    // A failed search still posts an empty Stale result first, so the caller never
                    // sees the failure status; the status only decides whether the log entry is a
                    // trace (Canceled) or an error.
                    if (instantSearchResult.IsFailure)
                    {
                        var emptyResults = EmptyAutocompleteResults;
                        emptyResults.SearchResultState = SearchResultState.Stale;
                        clientcx.Post(() => cb_result(new Result<UnifiedAutocompleteSearchResults>(emptyResults)));

                        if (instantSearchResult.Status == Status.Canceled)
                        {
                            Log.WriteTrace($"[search] query '{p.Terms}' cancelled.");
                        }
                        else
                        {
                            Log.WriteError($"[search] error running instant search query '{p.Terms}', Status:{instantSearchResult.Status} ErrorMessage:{instantSearchResult.ErrorText}");
                        }
                        return;
                    }

                    // Only the autocomplete results are copied from the search value; the rest of
                    // that value goes only into the instant search event below.
                    var unifiedResultsContainer = new UnifiedAutocompleteSearchResults
                    {
                        AutocompleteResults = instantSearchResult.Value.AutocompleteResults,
                        SearchResultState = SearchResultState.Fresh
                    };

                    // The event is built after the container because it is given the container,
                    // and only then attached to it.
                    var instantSearchEvent = InitInstantSearchEvent(p.Terms, unifiedResultsContainer, clientTrace, instantSearchResult.Value);
                    unifiedResultsContainer.InstantSearchEvent = instantSearchEvent;

                    clientcx.Post(() => cb_result(new Result<UnifiedAutocompleteSearchResults>(unifiedResultsContainer)));
                }
                catch (Exception ex)
                {
                    // The exception path posts the same Stale empty shape as the failure path, and
                    // logs only after queuing the reply.
                    clientcx.Post(() =>
                    {
                        var emptyResults = EmptyAutocompleteResults;
                        emptyResults.SearchResultState = SearchResultState.Stale;
                        cb_result(new Result<UnifiedAutocompleteSearchResults>(emptyResults));
                    });
                    Log.WriteException("[search] error performing instant search", ex);
                }
            });
        }

        /// <summary>
        /// Fetches text blobs for an entity, resolves the links inside every blob through
        /// asynchronous callbacks, then posts one container whose blobs are sorted by the caller's
        /// source preferences, along with any images gathered.
        /// </summary>
        void ILibrary.GetLocalizedEntityText(Sooid? id, string blobtype, IList<string> sourcePrefs, ResultCallback<LocalizedDescriptionContainer> cb)
        {
            // -1 marks selfid as not yet computed; it is filled in from the Sooid inside the
            // queued work.
            long selfid = -1;

            ClientContext.Post(async (clientcx) =>
            {
                // A null id is reported through the callback as InvalidArgument instead of being
                // thrown.
                if (id == null)
                {
                    clientcx.Post(() => cb(new Result<LocalizedDescriptionContainer>(Status.InvalidArgument, "got null sooid parameter in GetLocalizedEntityText")));
                    return;
                }
                if (selfid == -1)
                {
                    selfid = TinySooid.Get(id.Value);
                }
                // The streaming context's collections are used when any streaming service is
                // logged in, otherwise the generic context's collections.
                var collections = LoggedInStreamingServices.Count() > 0 ? _state.Metadata.StreamingContext.Collections : _state.Metadata.GenericContext.Collections;
                // Source preferences are sent as one comma-joined string; for example
                // ["A:en","B:de"] becomes "A:en,B:de".
                var result = await _state.Metadata.MetadataTextProxy.GetEntityTextBlobs(id.ToString(),
                                                                                        blobtype,
                                                                                        string.Join(",", sourcePrefs),
                                                                                        collections,
                                                                                        ContentPreferencesString);
                if (result.IsSuccess)
                {
                    // completed counts finished link resolutions; PostBlob does nothing until it
                    // equals the number of blobs, so the container is built and posted only once,
                    // by the last callback.
                    int completed = 0;
                    Dictionary<string, Image> image_dictionary = new Dictionary<string, Image>();
                    var container = new LocalizedDescriptionContainer();
                    foreach (var b in result.Value.blobs)
                    {
                        // Blobs from this source get images resolved too; their images are merged
                        // into image_dictionary, and a later blob with the same key overwrites an
                        // earlier one.
                        if (b.source.ToString() == "Wikipedia") //special handling for images
                        {
                            LibraryUtils.ResolveMarkdownLinksAndImagesV2(_library, selfid, b.text, b.availableIds, (resolved)=>
                            {
                                b.text = resolved.Item1;
                                resolved.Item2.ToList().ForEach(x => { image_dictionary[x.Key] = x.Value; });
                                completed++;
                                PostBlob();
                            });
                        }
                        else
                        {
                            LibraryUtils.ResolveLinksV2(_library, selfid, b.text, b.availableIds, (newtext) =>
                            {
                                b.text = newtext;
                                completed++;
                                PostBlob();
                            });
                        }
                    }
                    // we may have gotten no blobs back, in which case PostBlob will never get called
                    if (result.Value.blobs.Length == 0)
                    {
                        clientcx.Post(() => cb(new Result<LocalizedDescriptionContainer>(Status.NotFound, $"No blobs returned for Sooid {id.ToString()}, sources: {string.Join(",", sourcePrefs)}")));
                    }
                    // A local function may be declared after the lambdas that call it; it reads
                    // result, completed, container and image_dictionary through the closure.
                    void PostBlob()
                    {
                        if (completed != result.Value.blobs.Length)
                            return;

                        // Each preference is expected to be "source:suffix", and only the part
                        // before the colon is kept, so "A:en" becomes "A"; a preference without a
                        // colon gives IndexOf -1, and Substring then throws
                        // ArgumentOutOfRangeException.
                        var sourceorder = sourcePrefs.Select(x => x.Substring(0, x.IndexOf(':'))).ToList();

                        // Sorting by position in sourceorder puts any source missing from the list
                        // first (index -1); OrderBy is stable, so equal keys keep the order the
                        // service returned.
                        var blobs = result.Value.blobs.Select(blob => new LocalizedDescriptionText
                        {
                            Source = blob.source.ToString(),
                            Language = blob.language,
                            Text = blob.text,
                            Author = blob.author,
                            SourceUrl = blob.sourceUrl
                        }).OrderBy(x => sourceorder.IndexOf(x.Source));

                        container.Blobs = blobs.ToDataList();
                        // A copy of the dictionary is stored, so the container does not share
                        // image_dictionary.
                        container.Images = new Dictionary<string, Image>(image_dictionary);

                        clientcx.Post(() => { cb(container); });
                    };
                }
                else
                {
                    // A failed text request is forwarded with its own status and message.
                    clientcx.Post(() => cb(new Result<LocalizedDescriptionContainer>(result)));
                }
            });
        }

        /// <summary>
        /// A synchronous index lookup with no service call; a miss is reported as NotFound.
        /// </summary>
        void ILibrary.GetTopLevelGenres(GetGenreParameters p, ResultCallback<ToplevelGenres> cb_result)
        {
            ClientContext.Post((clientcx)=>
                {
                    if (!EnsureLoaded(clientcx, cb_result))
                        return;

                    if (_library.Index.TryGetToplevelGenres(p, out var toplevels))
                    {
                        clientcx.Post(() => cb_result(toplevels));
                    }
                    else
                        clientcx.Post(() => cb_result(Status.NotFound));
                }
            );
        }

        /// <summary>
        /// Even when found, a genre is returned only if it has references or is the default genre;
        /// otherwise the reply is NotFound, the same as a miss.
        /// </summary>
        void ILibrary.GetGenre(GetGenreParameters p, string genre, ResultCallback<Genre> cb_result)
        {
            ClientContext.Post((clientcx) =>
                {
                    if (!EnsureLoaded(clientcx, cb_result))
                        return;

                    if (_library.Index.TryGetGenreDetails(p, genre, out var details))
                    {
                        if (details.LibraryGenre.HasReferences || details.LibraryGenre.IsDefaultGenre)
                        {
                            clientcx.Post(() => cb_result(details));
                            return;
                        }
                    }
                    clientcx.Post(()=>cb_result(Status.NotFound));
                }
            );
        }

        /// <summary>
        /// Serves work details from the index when the work already has references; otherwise it
        /// asks the metadata service, but only when streaming collections exist.
        /// </summary>
        void IWork.Get(long workid, GetWorkMode mode, ResultCallback<Work> cb_result)
        {
            ClientContext.Post((clientcx)=>
            {
                if (!EnsureLoaded(clientcx, cb_result))
                {
                    return;
                }

                if (_library.Index.TryGetWorkDetails(workid, out var details))
                {
                    if (details.LibraryWork.HasReferences)
                    {
                        // Upon request "configure to work" this is the case we can returned already covered
                        // information and not schedule a configuration request. This can happen if the work
                        // has been explicitly configured earlier, or if the reference information has also
                        // come through another configurations such as "configure to album".
                        if( mode == GetWorkMode.ConfigureToWorkFull )
                            details.ActivateFull();

                        clientcx.Post(() => cb_result(details));
                        return;
                    }
                }

                // With no streaming collections there is nothing to request from, so a work
                // without references ends as NotFound.
                if (_state.Metadata.StreamingContext.Collections.Count > 0)
                {
                    // The metadata result, success or failure, is posted back through the client
                    // context unchanged.
                    _state.Metadata.GetWork(workid, mode, _state.Metadata.StreamingContext, (result) => clientcx.Post(() => cb_result(result)));
                }
                else
                {
                    clientcx.Post(()=>cb_result(Status.NotFound));
                }
            });
        }

        /// <summary>
        /// Replies with cached performer details, fetched details, or both, depending on how far
        /// the cached details were filled in and on the requested mode.
        /// </summary>
        void ILibrary.GetPerformer(long performerId, GetPerformerMode mode, ResultCallback<Performer> cb_result)
        {
            ClientContext.Post((clientcx)=>
                {
                    if (!EnsureLoaded(clientcx, cb_result))
                        return;

                    if (_library.Index.TryGetPerformerDetails(performerId, out var details))
                    {
                        // && binds tighter than ||, so this reads as Complete, or Itunes with a
                        // nonzero mode; for example Itunes with mode 0 skips this branch and goes
                        // on to fetch.
                        if (details.DetailsFetched == LibraryPerformerDetails.Details.Complete || details.DetailsFetched == LibraryPerformerDetails.Details.Itunes && (int)mode != 0) //request was for details, or we've cached the complete view and they didn't ask for a lesser thing
                        {
                            clientcx.Post(()=>cb_result(details));
                            return;
                        }
                        else if(details.DetailsFetched == LibraryPerformerDetails.Details.BasicInformation || details.DetailsFetched == LibraryPerformerDetails.Details.Itunes)
                        {
                            // In this branch the caller gets only the fetched result, not the
                            // cached details.
                            _state.Metadata.GetPerformer(performerId, (PerformerMode) mode, details, _state.Metadata.StreamingContext, result => clientcx.Post(()=>cb_result(result)));
                            return;
                        }
                    }
                    // Reached when the lookup failed, or when DetailsFetched has a value neither
                    // branch above handles; non-null details are returned at once, and a
                    // background fetch only logs if it fails.
                    if(details != null)
                    { // this is a performer we have details on.  Return them, but acquire more data
                        clientcx.Post(()=>cb_result(details));
                        _state.Metadata.GetPerformer(performerId, (PerformerMode)mode, details, _state.Metadata.StreamingContext, result => { if (result.IsFailure) Log.WriteError("could not acquire extended metadata for performer " + performerId); });
                    }
                    else
                    {
                        clientcx.Post(()=>cb_result(Status.NotFound));
                    }
                }
            );
        }

        /// <summary>
        /// Builds artist drops in stages, recording a timestamp for each: resolve the performer's
        /// provider ids, gather local track and album candidates, fall back to popular drops when a
        /// list is empty, request drop counts, then build the collections.
        /// </summary>
        void ILocalLibrary.GetArtistDrops(long performerId, System.Sooid profileId, ResultCallback<ArtistDrops> cb_result)
        {
            ClientContext.Post(async (clientcx) =>
            {
                try
                {
                var timing = new DropsTiming();
                timing.EntryReceived = DateTime.UtcNow;

                // Performer id 0 gets an empty ArtistDrops at once, and no timing is sent.
                if (performerId == 0)
                {
                    clientcx.Post(() => cb_result(new Result<ArtistDrops>(new ArtistDrops())));
                    return;
                }

                var sel = performerId;

                // The index lookup runs on a pool thread rather than on the client context.
                var performer = (await Task.Run(()=>Library.Index.GetPerformer(sel)))!;
                timing.PerformerResolved = DateTime.UtcNow;
                IReadOnlyList<string>? resolvedIds = null;
                if (performer != null)
                {
                    // Ids are resolved only for a performer that has references; otherwise
                    // resolvedIds stays null and the outer else replies with empty drops.
                    if (performer.HasReferences)
                        resolvedIds = await DropsHelpers.ResolveAffinityIds(Library, await Task.Run(()=>performer.IdTypesOnly()), ProviderIDType.Discogs);
                }
                timing.IdsResolved = DateTime.UtcNow;

                if (resolvedIds != null && resolvedIds.Count != 0)
                {
                    var profileIdStr = profileId.ToString();
                    List<DropsHelpers.AffinityTrack>? candidates = null;

                    // The affinity task is started here but not awaited, so it runs while the
                    // local candidates are loaded, with an id limit of 10.
                    var affinity = Library.Index.GetAffinityAsync(profileIdStr, RecommendationHubConstants.OnlySearchClause.WithIdLimit(10));

                    var local_track_candidates = DropsHelpers.GetLocalTracksByAffinityIds(Library, resolvedIds, 10).ToList();
                    timing.LocalTracksLoaded = DateTime.UtcNow;
                    timing.LocalCandidatesCount = local_track_candidates.Count;

                    var local_album_candidates = DropsHelpers.GetLocalAlbumsByAffinityIds(Library, resolvedIds, 10).ToList();
                    timing.LocalAlbumsLoaded = DateTime.UtcNow;
                    // Candidates whose id encodes to null are dropped, so these lists can be
                    // shorter than the candidate lists.
                    List<string> candidateTrackIds = local_track_candidates.Select(t=>IdEncoder.GetEncodedAndScopedIdFromUid(IdSource.Discogs, t)).Where(id=>id != null).ToList()!;
                    List<string> candidateAlbumIds = local_album_candidates.Select(t=>IdEncoder.GetEncodedAndScopedIdFromUid(IdSource.Discogs, t)).Where(id=>id != null).ToList()!;

                    IReadOnlyList<string>? candidateTrackMbids = null;
                    if (candidateTrackIds.Count > 0)
                    {
                        if( DropsHelpers.DebugListing )
                        {
                            foreach( var id in candidateTrackIds )
                                Log.WriteError("LOCAL track candidate discogs id " + id );
                        }
                        // Local candidates are resolved with IdScope.Zalsabex.
                        candidateTrackMbids = await DropsHelpers.ResolveTracks(Library, candidateTrackIds, IdScope.Zalsabex);
                    }
                    timing.TracksResolved = DateTime.UtcNow;
                    IReadOnlyList<string>? candidateAlbumMbids = null;

                    if (candidateAlbumIds.Count > 0)
                    {
                        if( DropsHelpers.DebugListing )
                        {
                            foreach( var id in candidateAlbumIds )
                                Log.WriteError("LOCAL album candidate discogs id " + id );
                        }
                        candidateAlbumMbids = await DropsHelpers.ResolveAlbums(Library, candidateAlbumIds, IdScope.Zalsabex);
                    }
                    timing.AlbumsResolved = DateTime.UtcNow;

                    IAsyncEnumerable<PopularDropsResponse.PopularTrack>? popular_tracks = null;
                    IAsyncEnumerable<PopularDropsResponse.PopularAlbum>? popular_albums = null;

                    Task<Result<DropCountsResponse>> dropCounts;

                    // Popular drops are requested when either candidate list is null or empty;
                    // when both have entries, only drop counts are requested.
                    if ((candidateTrackMbids == null || candidateTrackMbids.Count == 0) || (candidateAlbumMbids == null || candidateAlbumMbids.Count == 0))
                    {
                        var popular_tasks = DropsHelpers.GetPopularDropsByArtists(_drops, resolvedIds.ToList(), rules: RecommendationHubConstants.PopularDropsRules.NoPreRelease, timingState: timing);
                        dropCounts = DropsHelpers.RequestDropCounts(_drops, resolvedIds.ToList(), timingState: timing);
                        // Exceptions from WhenAll are swallowed, and each task is checked
                        // afterwards: affinity just below, and drop counts when awaited further
                        // down, where a fault rethrows into the outer catch.
                        try { await Task.WhenAll(popular_tasks, affinity, dropCounts); } catch (Exception) { }

                        if( affinity.IsFaulted )
                        {
                            Log.WriteException("error reading artist affinity",affinity.Exception);
                        }
                        else if( !affinity.IsCompletedSuccessfully )
                        {
                            Log.WriteError("error reading artist affinity");
                        }
                        else
                        {
                            // Equipment tags are registered on the affinity object before popular
                            // tracks are processed against that same object.
                            influenceEquipment();

                            // Popular tracks are used only when there are no local track
                            // candidates and the popular response succeeded with a first release
                            // that has tracks.
                            if ((candidateTrackMbids == null || candidateTrackMbids.Count == 0)
                                && popular_tasks.Result.Result.IsSuccess
                                && popular_tasks.Result.Result.Value.FirstRelease != null
                                && popular_tasks.Result.Result.Value.FirstRelease.PopularTracks != null)
                            {
                                timing.TrackCandidatesRequested = DateTime.UtcNow;
                                popular_tracks = popular_tasks.Result.Result.Value.FirstRelease.PopularTracks;

                                var tracks = popular_tracks;
                                if(tracks != null)
                                    candidates = await DropsHelpers.ProcessPopularTrackResponse(popular_tracks!, Library, affinity.Result!);
                                timing.TrackCandidatesResolved = DateTime.UtcNow;
                            }

                            // Popular albums are kept as an unenumerated async sequence; they are
                            // read only after drop counts succeed.
                            if ((candidateAlbumMbids == null || candidateAlbumMbids.Count == 0) 
                                && popular_tasks.Result.Result.IsSuccess
                                && popular_tasks.Result.Result.Value.Other != null)
                            {
                                timing.AlbumCandidatesRequested = DateTime.UtcNow;
                                popular_albums = popular_tasks.Result.Result.Value.Other;
                            }
                        }
                    }
                    else
                    {
                        influenceEquipment();

                        dropCounts = DropsHelpers.RequestDropCounts(_drops, resolvedIds.ToList(), timingState: timing);
                        await Task.WhenAll(dropCounts);
                    }

                    // When drop counts fail, the reply is empty drops and the method returns
                    // without sending timing.
                    var drop_counts_task = await dropCounts;
                    if( drop_counts_task.IsFailure )
                    {
                        Log.WriteError("Error reading drop counts: " + drop_counts_task.ToString());
                        clientcx.Post(()=>cb_result(new Result<ArtistDrops>(new ArtistDrops())));
                        return;
                    }
                    timing.DropCountReceived = DateTime.UtcNow;

                    // Popular albums are used only when there are still no album candidates: they
                    // are mapped to affinity ids, set on the affinity object and sorted, then
                    // resolved to album ids.
                    if (popular_albums != null && (candidateAlbumMbids == null || candidateAlbumMbids.Count == 0))
                    {
                        var pop_albums = await popular_albums.ToListAsync();
                        if (pop_albums.Count > 0)
                        {
                            var pop_album_mbids = (pop_albums??throw new Exception("list became null")).Select(t=>t.MbId);
                            var pop_album_discogs = await DropsHelpers.ResolveAlbumListAffinity(Library, pop_album_mbids, ProviderIDType.Discogs);
                            if(DropsHelpers.DebugListing)
                                foreach( var id in pop_album_discogs )
                                    Log.WriteError("POPULAR album candidate discogs id " + id );

                            if( pop_album_discogs.Count > 0 )
                            {
                                // SetPopularAlbums runs before Sort, so the sort includes the
                                // popular albums.
                                affinity.Result!.SetPopularAlbums(pop_album_discogs);
                                affinity.Result!.Sort();
                                timing.AlbumCandidatesResolved = DateTime.UtcNow;

                                // Popular albums are resolved with the library scope, while local
                                // candidates above are resolved with IdScope.Zalsabex.
                                candidateAlbumMbids = await DropsHelpers.ResolveAlbums(Library, IdSource.Discogs, pop_album_discogs, Library.Scope);
                            }
                        }
                    }

                    if (candidateTrackMbids == null || candidateTrackMbids.Count == 0)
                    {
                        Log.WriteTrace($"[artist drops] no tracks found for '{performerId}'.");
                    }

                    if (candidateAlbumMbids == null || candidateAlbumMbids.Count == 0)
                    {
                        Log.WriteTrace($"[artist drops] no albums found for '{performerId}'.");
                    }

                    ArtistDropsResult? drops = null;

                    //this call is still synchronous, which *can* be slow
                    var result = await Task.Run(()=>Library.Index.TryBuildArtistDropCollections(Library.Library, performerId,
                        candidateTrackMbids, candidateAlbumMbids, drop_counts_task!.Value!, out drops));

                    if (!result)
                    {
                        Log.WriteInfo($"[artist drops] no drops found for this artist '{performerId}'.");
                        clientcx.Post(() => cb_result(new Result<ArtistDrops>(new ArtistDrops())));
                    }
                    else
                    {
                        clientcx.Post(() => cb_result(drops!));
                    }

                    // Timing is sent only on paths that reach this point.
                    timing.Complete = DateTime.UtcNow;
                    timing.Send(Log.WriteTrace);

                    // For each equipment entry of the artist, it finds the entry with the same
                    // ObjectReferenceId in the full list and registers one tag where the artist
                    // has a relation that entry lacks, checking designed, then featured, then part
                    // of.
                    void influenceEquipment()
                    {
                        if ((Library.Index.GetArtistEquipment(performerId) is {} artist_equipment) &&
                            (Library.Index.GetAllArtistEquipment(artist_equipment.Select(ae=>ae.ObjectReferenceId)) is {} all_artist_equipment))
                        {
                            foreach(var atag in artist_equipment)
                            {
                                var others = all_artist_equipment.FirstOrDefault(a=>a.ObjectReferenceId == atag.ObjectReferenceId);
                                if(others == null)
                                   continue;

                                if(atag.IsDesignedBy && !others.IsDesignedBy)
                                    affinity.Result!.RegisterTag(Zalsabex.Media.EntryClass.EquipmentDesigner);
                                else if(atag.IsFeaturedBy && !others.IsFeaturedBy)
                                    affinity.Result!.RegisterTag(Zalsabex.Media.EntryClass.EquipmentFeatured);
                                else if(atag.IsPartOf && !others.IsPartOf)
                                    affinity.Result!.RegisterTag(Zalsabex.Media.EntryClass.EquipmentPartner);
                            }
                        }
                    }
                }
                else
                {
                    // With no resolved ids there is nothing to look up, so the reply is empty
                    // drops.
                    Log.WriteInfo($"[artist drops] no scoped identifiers found for this artist '{performerId}'.");
                    clientcx.Post(()=>cb_result(new Result<ArtistDrops>(new ArtistDrops())));
                }
                }
                catch (Exception ex)
                {
                    // Any exception also ends in empty drops, so callers cannot tell an error from
                    // an artist with no drops.
                    Log.WriteException($"[artist drops] error building drops for '{performerId}'.", ex);
                    clientcx.Post(()=>cb_result(new Result<ArtistDrops>(new ArtistDrops())));
                }
            });
        }
    }
}
