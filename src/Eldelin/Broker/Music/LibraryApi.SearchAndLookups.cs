/*
 * Answers library read requests: full search, instant autocomplete search, localized entity text,
 * and lookups of albums, genres, works and performers. Each request is handled by a local function
 * that takes a ClientContext. Most first call EnsureLoaded and stop if it returns false, then
 * query _library.Index or remote metadata, and deliver the outcome by posting the callback through
 * clientcx.Post. Failures are reported as Result values carrying a Status such as NotFound or
 * InvalidArgument, or as result objects whose SearchResultState is Error. Localized text waits for
 * several asynchronous link-resolution callbacks and answers only once their count matches the
 * number of returned blobs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Runtime.Serialization;
using Base;
using Zalsabex;
using Eldelin.Broker.Api;
using Eldelin.Concurrency;
using Zalsabex.Metadata;
using Zalsabex.Metadata.Api;
using Zalsabex.Search;
using MusicDb;
using Zalsabex.Metadata.Constants;
using Zalsabex.Drm;
using Zalsabex.Core.Engineering;
using Zalsabex.Tidal;
using Zalsabex.KKBOX;
using Zalsabex.Qobuz;
using Zalsabex.ServiceProxies.MetadataTextService;
using Zalsabex.ServiceProxies.DataplexService;
using System.Collections.Concurrent;
using Language = Zalsabex.Metadata.Language;
using Zalsabex.Http;

namespace Eldelin.Broker.Music {
    public partial class LibraryApi : SharedObject<LibraryApi, MediaThread>, LocalLibrary, Library {
        /// <summary>
        /// Full search: awaits Search2 with a fresh SearchTrace and posts the unified results; any
        /// exception is logged, and the client gets an empty UnifiedSearchResults marked Error
        /// rather than a failed Result.
        /// </summary>
        public void Search( SearchParameters p, ResultCallback<UnifiedSearchResults>cb_result )
        {
            // Being async void, nothing awaits this function, so every outcome, including the
            // catch path, has to be reported through cb_result.
            async void ExecuteSearch(ClientContext clientcx) {
                if (!EnsureLoaded(clientcx, cb_result)) return;

                try {
                    var trace = SearchTrace.Start();
                    // CancellationToken.None means this search cannot be stopped through a token,
                    // unlike instant search, which passes cts.Token.
                    var searchCt = CancellationToken.None;
                    var searchTask = await Search2(p, trace, searchCt);
                    clientcx.Post(() => cb_result.Invoke(new(searchTask)));
                } catch (Exception ex) {
                    Log.WriteException(
                        $"Failed to perform search for query {p.Terms}.", ex);

                    // The Result wrapper itself is a success; the failure travels in
                    // SearchResultState so the client can show an error state with the query
                    // parameters attached.
                    clientcx.Post(() => cb_result.Invoke(
                        new Result<UnifiedSearchResults>(
                            new UnifiedSearchResults(_library, p, null) {
                                SearchResultState = SearchResultState.Error
                            })));
                }
            }
        }

        /// <summary>
        /// Instant (autocomplete) search: maps the autocomplete parameters onto SearchParameters,
        /// runs the token-aware RunInstantSearch overload and posts either results with an attached
        /// instant-search event or an empty Error container.
        /// </summary>
        public void RunInstantSearch(AutocompleteParameters p, SearchTrace clientTrace, CancellationTokenSource cts, ResultCallback<UnifiedAutocompleteSearchResults> cb_result)
        {
            async void ExecuteInstantSearch(ClientContext clientcx)
            {
                if (!EnsureLoaded(clientcx, cb_result)) return;

                try
                {
                    // The caller's MaxCount becomes MaxTopResultCount while the search cap is
                    // fixed at 50; for example p.MaxCount = 8 asks for up to 8 top results from a
                    // search limited to 50 items.
                    var instantSearchParams = new SearchParameters
                    {
                        Terms = p.Terms,
                        ProfileId = p.ProfileId,
                        MaxCount = 50,// for instant_search we dont need exact count
                        CancelKey = p.CancelKey,
                        IsInstantSearch = true,
                        MaxTopResultCount = p.MaxCount,
                        RequestTimeoutInMs = p.RequestTimeoutInMs,
                    };
                    // Cancelling cts arrives here as a failed result with Status.Canceled, not as
                    // an exception, so it goes through the IsFailure branch below.
                    var result = await RunInstantSearch(instantSearchParams, cts.Token);

                    if(result.IsFailure)
                    {
                        // indicates search error such as cancel or http overload
                        // send result object with _library only so client will display either cancelled gracefully or "search issue try again" type error message
                        var emptyResults = EmptyAutocompleteResults;
                        // The state is set on the object returned by EmptyAutocompleteResults
                        // before it is posted; the client is answered first, then the outcome is
                        // logged.
                        emptyResults.SearchResultState = SearchResultState.Error;
                        clientcx.Post(() => cb_result.Invoke(new Result<UnifiedAutocompleteSearchResults>(emptyResults)));

                        // A cancel is an expected outcome and is logged only at trace level; any
                        // other failure status is logged as an error with its status and error
                        // text.
                        if (result.Status == Status.Canceled)
                        {
                            Log.WriteTrace($"[search] query \'{p.Terms}\' cancelled.");
                        }
                        else
                        {
                            Log.WriteError($"[search] error running instant search query \'{p.Terms}\', Status:{result.Status} ErrorMessage:{result.ErrorText}");
                        }
                        return;
                    }

                    // Only the autocomplete results are copied into the container; the full
                    // result.Value is still passed to InitInstantSearchEvent below.
                    var unifiedResultsContainer = new UnifiedAutocompleteSearchResults
                    {
                        AutocompleteResults = result.Value.AutocompleteResults,
                        SearchResultState = SearchResultState.Success
                    };
                    
                    // using container object to transport event trace
                    var instantSearchEvent = InitInstantSearchEvent(p.Terms, unifiedResultsContainer, clientTrace, result.Value);
                    // The event is attached before posting, so the client receives results and
                    // trace data in one callback.
                    unifiedResultsContainer.InstantSearchEvent = instantSearchEvent;
                    clientcx.Post(() => cb_result.Invoke(new Result<UnifiedAutocompleteSearchResults>(unifiedResultsContainer)));
                }
                catch (Exception ex)
                {
                    // Exceptions also answer the client with an Error-state empty container, so
                    // the caller is not left without a reply; logging happens after posting.
                    clientcx.Post(
                        () =>
                        {
                            var emptyResults = EmptyAutocompleteResults;
                            emptyResults.SearchResultState = SearchResultState.Error;
                            cb_result.Invoke(new Result<UnifiedAutocompleteSearchResults>(emptyResults));
                        });

                    Log.WriteException($"[search] error performing instant search", ex);
                }
            }
        }

        /// <summary>
        /// Fetches localized text blobs for an entity, resolves the links (and, for Wikipedia,
        /// images) embedded in each blob, then posts them sorted by source preference together with
        /// the collected images.
        /// </summary>
        public void GetLocalizedEntityText(Sooid? id, string blobtype,
            IList<string> sourcePrefs,
            ResultCallback<LocalizedDescriptionContainer> cb)
        {
            // -1 means not yet computed; the value is captured by the local function and filled
            // from TinySooid on first use.
            long selfid = -1;

            async void execute(ClientContext clientcx)
            {
                // A missing id answers InvalidArgument immediately, before any remote request is
                // made.
                if (!id.HasValue)
                {
                    clientcx.Post(() => cb.Invoke(new Result<LocalizedDescriptionContainer>(Status.InvalidArgument,
                        "got null sooid parameter in GetLocalizedEntityText")));
                    return;
                }

                if (selfid == -1)
                {
                    selfid = TinySooid.Get(id.Value);
                }

                // With at least one logged-in streaming service the streaming collections are
                // queried; otherwise the generic ones are used.
                IList<string> collections =
                    LoggedInStreamingServices.Count > 0 ?
                        _state.Metadata.StreamingContext.Collections :
                        _state.Metadata.GenericContext.Collections;

                // The source preferences are sent as one comma-joined string, e.g. ["A:en",
                // "B:en"] becomes "A:en,B:en".
                var result = await _state.Metadata.MetadataTextProxy.GetEntityTextBlobs(
                    id.ToString(),
                    blobtype,
                    string.Join(",", sourcePrefs),
                    collections,
                    ContentPreferencesString,
                    new());

                if (result.IsSuccess)
                {
                    // Shared by every resolution callback below; each callback increments it, and
                    // only the one that brings it up to the blob count builds and posts the
                    // container.
                    var completed = 0;
                    var image_dictionary = new Dictionary<string,Image>();
                    var container = new LocalizedDescriptionContainer();

                    foreach (var b in result.Value.blobs)
                    {
                        // we need to resolve markdown image links, we don't have geometry at that time
                        // so finalize once we get the image geometry
                        if (b.source.ToString() == "Wikipedia")
                        {
                            // For Wikipedia blobs, Item1 is the rewritten text and Item2 the
                            // images it found; images are merged by key into image_dictionary, so
                            // a later blob overwrites an earlier one with the same key.
                            LibraryUtils.ResolveMarkdownLinksAndImagesV2(_library, selfid, b.text, b.availableIds,
                            resolved =>
                            {
                                b.text = resolved.Item1;
                                resolved.Item2.ToList().ForEach(x => { image_dictionary[x.Key] = x.Value; }); 
                                ++completed;
                                FinalizeLocalizedDescriptionBlob(completed, image_dictionary, container);
                            });
                        }
                        else
                        {
                            // in theory should make sure we keep track of number of requests versus
                            // callback received, since callback may not happen if there's no Sooid
                            // embedded.  For now we'll assume that data is clean enough that
                            // doesn't happen
                            LibraryUtils.ResolveLinksV2(_library, selfid, b.text, b.availableIds,
                                newtext =>
                                {
                                    // The resolved text replaces the blob's text in place, so the
                                    // finalize step reads the rewritten text from
                                    // result.Value.blobs.
                                    b.text = newtext;
                                    ++completed;
                                    FinalizeLocalizedDescriptionBlob(completed, image_dictionary, container);
                                });
                        }
                    }

                    // With zero blobs no resolution callback runs and the finalize step is never
                    // reached, so this NotFound post is the only reply.
                    if (result.Value.blobs.Length == 0)
                    {
                        clientcx.Post(() => cb.Invoke(new Result<LocalizedDescriptionContainer>(Status.NotFound,
                            $"No blobs returned for Sooid {id.ToString()}, sources: {sourcePrefs}")));
                    }
            
                    // Gate for the batch: returns until completed equals the blob count; with 3
                    // blobs the first two callbacks return early and the third builds and posts
                    // the container.
                    void FinalizeLocalizedDescriptionBlob(int completed, Dictionary<string,Image> image_dictionary, LocalizedDescriptionContainer container)
                    {
                        if (completed != result.Value.blobs.Length)
                            return;
                        
                        // order by priority
                        var sourceorder = sourcePrefs.Select(x => x.Substring(0, x.IndexOf(":", StringComparison.Ordinal))).ToList();
                        // The order key is each preference's prefix before ':', so "B:en","A:en"
                        // ranks B before A; a source missing from the list gets IndexOf -1 and
                        // sorts ahead of all listed ones.
                        var sortedblobs = result.Value.blobs.Select(blob =>
                            new LocalizedDescriptionText{ Source = blob.source.ToString(), Language = blob.language, Text = blob.text, Author = blob.author, SourceUrl = blob.sourceUrl }).OrderBy(x => sourceorder.IndexOf(x.Source));

                        container.Blobs = sortedblobs.ToDataList();
                        // A new dictionary is built from the working one, so the container holds
                        // its own dictionary of the gathered images.
                        container.Images = new Dictionary<string,Image>(image_dictionary);

                        clientcx.Post(() =>
                        {
                            cb.Invoke(container);
                        });
                    }
                }
                else
                {
                    // A failed proxy call is passed on to the client as a Result built from the
                    // proxy's result.
                    clientcx.Post(() => cb.Invoke(new Result<LocalizedDescriptionContainer>(result)));
                }
            }
        }

        /// <summary>
        /// Album lookup: an album counts as present only if the index has it and it still has
        /// references; FullAlbum mode also activates its full details before posting.
        /// </summary>
        public void GetAlbum( long albumid, GetAlbumMode mode, ResultCallback<Album>cb_result )
        {
            void execute(ClientContext clientcx) {
                if (!EnsureLoaded(clientcx, cb_result))
                    return;

                if (_library.Index.TryGetAlbumDetails(albumid, out var details) && details.LibraryAlbum.HasReferences) {
                    // Shallow mode skips activation, relying on the earlier GetAlbums call for it.
                    if( mode == GetAlbumMode.FullAlbum )		// GetAlbumMode.Shallow assumes its called in response to a GetAlbums
                                                                        // that did all the activation we need.
                        details.ActivateFull();

                    clientcx.Post(() => cb_result( details ));
                } else {
                    clientcx.Post(() => cb_result( Status.NotFound ));
                }
            }
        }

        /// <summary>
        /// Top-level genre lookup for the given parameters; NotFound when the index yields nothing.
        /// </summary>
        public void GetToplevelGenres( GetGenreParameters p, ResultCallback<ToplevelGenres>cb_result )
        {
            void execute(ClientContext clientcx) {
                if (!EnsureLoaded(clientcx, cb_result))
                    return;

                if (_library.Index.TryGetToplevelGenres( p, out var toplevels )) {
                    clientcx.Post(() => cb_result( toplevels ));
                } else {
                    clientcx.Post(() => cb_result( Status.NotFound ));
                }
            }
        }

        public void GetGenre( GetGenreParameters p, string genre, ResultCallback<Genre>cb_result )
        {
            void execute( ClientContext clientcx ) {
                if( !EnsureLoaded( clientcx, cb_result ))
                    return;

                // A genre without references is still returned when it is the default genre.
                if (_library.Index.TryGetGenreDetails(p, genre, out var details ) && (details.LibraryGenre.HasReferences || details.LibraryGenre.IsDefaultGenre)) {
                    clientcx.Post(() => cb_result( details ));
                } else {
                    clientcx.Post(() => cb_result( Status.NotFound ));
                }
            }
        }

        /// <summary>
        /// Work lookup: tries the playable library index first and falls back to remote metadata
        /// when streaming collections exist; otherwise answers NotFound.
        /// </summary>
        public void GetWork(long workid, GetWorkMode mode, ResultCallback<Work> cb_result)
        {
            void execute(ClientContext clientcx)
            {
                if (!EnsureLoaded(clientcx, cb_result))
                    return;

                if (_library.Index.TryGetWorkDetails(workid, out var details) && details.LibraryWork.HasReferences) {
                    // Only Full mode activates full details; other modes post the details as
                    // found.
                    if (mode == GetWorkMode.Full)
                        details.ActivateFull();

                    clientcx.Post(() => cb_result(details));
                    return;
                }

                // Work is not in the playable library index. Try remote metadata.
                if (_state.Metadata.StreamingContext.Collections.Count > 0)
                {
                    // The remote metadata result, whether success or failure, is posted to the
                    // client unchanged.
                    _state.Metadata.GetWork(workid, mode, _state.Metadata.StreamingContext, result =>
                    {
                        clientcx.Post(() => cb_result(result));
                    });
                    return;
                }

                clientcx.Post(() => cb_result(Status.NotFound));
            }
        }

        /// <summary>
        /// Performer lookup: a performer counts as present only if indexed and referenced; Full
        /// mode activates full details.
        /// </summary>
        public void GetPerformer( long performerid, GetPerformerMode mode, ResultCallback<Performer>cb_result )
        {
            void execute(ClientContext clientcx ) {
                if (!EnsureLoaded(clientcx, cb_result))
                    return;

                if (_library.Index.TryGetPerformerDetails(performerid, out var details) && details.LibraryPerformer.HasReferences) {
                    if (mode == GetPerformerMode.Full)
                        details.ActivateFull();

                    clientcx.Post(() => cb_result(details));
                } else {
                    clientcx.Post(() => cb_result(Status.NotFound));
                }
            }
        }

        /// <summary>
        /// Batch lookup of lite performers: ids the index does not know are skipped silently, so
        /// the list follows input order but may be shorter, and an empty input yields a successful
        /// empty list.
        /// </summary>
        public void GetPerformersLite( List<long> performerids, ResultCallback<IList<PerformerLite>>cb_result )
        {
            void execute(ClientContext clientcx ) {
                if (!EnsureLoaded(clientcx, cb_result))
                    return;
                var performers = new List<PerformerLite>();
                foreach (var performerid in performerids) {
                    if (_library.Index.TryGetLibraryPerformerLite(performerid, out var performer))
                        performers.Add(performer);
                }
                clientcx.Post(() => cb_result( new Result<IList<PerformerLite>>(performers) ));
            }
        }
    }
}
