/*
 * Implements the library's search entry points: unified search, internet-radio search, voice
 * search and autocomplete. Each public entry point queues its work with Post, checks EnsureLoaded,
 * and returns results to the caller through clientcx.Post. Voice search and autocomplete share a
 * shape. They search the local index and playlists in parallel, plus tags for autocomplete, and
 * send those hits to the metadata service. The service's top results are then mapped by
 * BuildAutocompleteResults into items pointing at local or catalog objects. Autocomplete keeps one
 * CancellationTokenSource per cancel key in a dictionary guarded by _instantSearchLock, so a newer
 * request with the same key cancels the older one.
 */
#nullable enable
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Metadata;
using Zalsabex.Concurrency;
using Zalsabex.Search.Utils;
using Zalsabex.ServiceProxies.SearchService;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Zalsabex.Broker.Music
{
	public partial class LibraryApi : SharedObject<LibraryApi, MediaThread>, LocalLibrary, Api.Library
	{
        internal MusicStorageManager _storagemanager;
		bool _is_genre_mapping_supported;
		bool _edit_q_busy;
		BackgroundOperation _edit_bg_op;
        readonly State _state;
        Library _library;
        DateTime _firstrun;
        DateTime? _last_update_analytics_data;
        bool _analytics_data_timer_pending;
        DateTime? _last_update_push_data;
        bool _push_data_timer_pending;
        IList<MetadataContentSource> _supportedMetadataContentSources;
		#region Events

		/// <summary>
		/// Static, so one event is shared by every instance of the class rather than one per
		/// library.
		/// </summary>
		static Event<Action<Broker.Api.Library>> ChangedEvent;

		/// <summary>
		/// Also static and shared by every instance.
		/// </summary>
		static Event<Action<Zalsabex.Metadata.StreamingServicePreference>> StreamingPreferenceChangedEvent;

		#endregion

        #region Search API

        const int NudgeWaitBudgetMs = 1500;
		const string DROPS_REGION_BIT = "zalsabex.broker.essentials.collection_region";
		static bool? _force_foryou_override;

        const int MaxTitleGroups = 8;
        static readonly Regex _DiscOrYearMarker;
        public static Zalsabex.Logging.Logger ExportLog;
        const int MaxInlineExportBytes = 4194304;
        const int MaxInlineXlsBytes = 8388608;
        bool _supports_daily_picks;
        string _lastDailyPicksCollections;
        const int AverageCDQualityFlacBytesPerSecond = 97500;
        bool _didinit_recents;
        bool _supports_listen_later;
        const int DEFAULT_LISTEN_LATER_SECONDS_THRESHOLD = 1800;
        const double DEFAULT_LISTEN_LATER_PERCENT_THRESHOLD = 0.25;
        bool _didinit_listen_later;

        public void UnifiedSearch(SearchParameters p, ResultCallback<Api.UnifiedSearchResults> cb_result)
        {
            // Results are handed back through clientcx.Post; the search itself is Search2's.
            Post(async clientcx =>
            {
                // When this returns false the lambda stops without searching.
                if (!EnsureLoaded(clientcx, cb_result))
                    return;

                // Passing CancellationToken.None means Search2's own cancellation checks never
                // trigger from this caller. A Canceled result can still come from inside
                // ComputeSearch2.
                var searchresults = await Search2(p, SearchTrace.Start(), CancellationToken.None);
				clientcx.Post(() => cb_result(new Result<Api.UnifiedSearchResults>(searchresults)));
            });
        }

        /// <summary>
        /// For the outcomes it checks, this always returns a container. On success it is the
        /// initialized container itself; otherwise it is a fresh UnifiedSearchResults marked
        /// Cancelled or Error. Callers should read SearchResultState rather than test for null.
        /// </summary>
        async Task<Api.UnifiedSearchResults> Search2(SearchParameters p, SearchTrace trace, CancellationToken cancellationToken)
        {
            var unifiedSearchContainer = await _library.Index.InitializeUnifiedSearch(p, trace);
            // Cancellation is looked at only after initialization has finished, so a cancel during
            // InitializeUnifiedSearch is noticed here.
            if (cancellationToken.IsCancellationRequested)
            {
                return GetCancelledUnifiedSearchResults(p, trace);
            }

            var searchRes = await unifiedSearchContainer.ComputeSearch2(cancellationToken);

            if (searchRes.IsSuccess)
            {
                Base.Log.WriteInfo("[search] Successful search for query:'" + p.Terms + "'");
                return unifiedSearchContainer;
            }

            // it might not have been us that cancelled this search
            if (searchRes.Status == Status.Canceled)
            {
                return GetCancelledUnifiedSearchResults(p, trace);
            }
            
            Base.Log.WriteError("[search] error computing search results: " + searchRes.ErrorText);
            // The error container is a new object, not the partly computed one, so callers see
            // only the Error state set here.
            return new UnifiedSearchResults(_library, p, trace)
            {
                SearchResultState = Broker.Api.SearchResultState.Error
            };
        }

        /// <summary>
        /// Shared by both cancellation paths in Search2, so each produces the same Cancelled
        /// container and trace log line.
        /// </summary>
        private UnifiedSearchResults GetCancelledUnifiedSearchResults(SearchParameters p, SearchTrace trace)
        {
            Base.Log.WriteTrace("search for " + p.Terms + " cancelled");
            return new UnifiedSearchResults(_library, p, trace)
            {
                SearchResultState = Broker.Api.SearchResultState.Cancelled
            };
        }

        public void InternetRadioSearch(SearchParameters p, ResultCallback<InternetRadioSearchResults> cb_result)
        {
            // Unlike UnifiedSearch, this lambda is synchronous; the result is delivered from
            // Compute's completion callback.
            Post(clientcx =>
            {
                if (!EnsureLoaded(clientcx, cb_result))
                    return;

                InternetRadioSearchResults searchresults = new InternetRadioSearchResults(_library, p);
                // On success the computed container itself goes to cb_result. On failure the
                // failed result is wrapped so its status and error text reach the caller. Both
                // paths go through clientcx.Post.
                searchresults.Compute(result =>
                {
                    if (result.IsSuccess)
                        clientcx.Post(() => cb_result(searchresults));
                    else
                        clientcx.Post(() => cb_result(new Result<InternetRadioSearchResults>(result)));
                });
            });
        }

        public void VoiceSearch(VoiceSearchParameters vsp, ResultCallback<VoiceSearchResults> cb_result)
        {
            // Validation runs on the caller's thread before anything is posted. An invalid query
            // is answered synchronously with an empty list rather than an error.
            var vsQuery = BuildVoiceSearchQuery(vsp);
            if (!QueryValidator.IsValidQuery(vsQuery))
            {
                cb_result(new Result<VoiceSearchResults>(EmptyVoiceSearchResult));
                return;
            }
            Post(async clientcx =>
            {
                if (!EnsureLoaded(clientcx, cb_result))
                {
                    return;
                }

                // The voice path is given no cancellation token, so only a Canceled status from
                // the service call can end it early.
                var searchTask = await RunVoiceSearch(vsp,CancellationToken.None);
                if (!searchTask.IsSuccess)
                {
	                // The failure status and error text from RunVoiceSearch are passed through
	                // unchanged.
	                cb_result(new Result<VoiceSearchResults>(searchTask.Status, searchTask.ErrorText));
                    return;
                }

                // Only items with neither a Work nor a Tag are kept. Voice callers therefore
                // receive albums, performers, tracks, playlists and genres.
                var searchResultsContainer =  new VoiceSearchResults()
                {
                    Items = searchTask.Value.AutocompleteResults.Where(x => x.Work == null && x.Tag == null).ToDataList()
                };

                clientcx.Post(() => cb_result(new Result<VoiceSearchResults>(searchResultsContainer)));
            });
        }

        /// <summary>
        /// Works in two phases. First the local library index and the playlists are searched in
        /// parallel. Then those hits go to the metadata service, and its top results are mapped
        /// into AutocompleteResult items. Every exception is turned into an InvalidOperation result
        /// instead of propagating.
        /// </summary>
        private async Task<Result<InstantSearchResult>> RunVoiceSearch(VoiceSearchParameters searchParameters,
            CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return new Result<InstantSearchResult>(Status.Canceled);
            }

            try
            {
                // The trace is local to this call and is never returned, so its timings stay
                // within this method.
                var trace = new SearchTrace();

                trace.Start("VoiceSearchTotalClient");
                trace.Start("LibrarySearch");
                // The same text query as in VoiceSearch is rebuilt here for the playlist search.
                // The library search instead receives the individual fields, including AlbumName,
                // which the text query leaves out.
                var vsQuery = BuildVoiceSearchQuery(searchParameters);
                var librarySearchTask =
                    _library.Index.SearchIndex.VoiceSearchLibrary(searchParameters.MediaName, 
	                    searchParameters.ArtistName, 
	                    searchParameters.AlbumName, 
	                    searchParameters.GenreNames?.ToArray() ?? Array.Empty<string>(), 
	                    searchParameters.MoodNames?.ToArray() ?? Array.Empty<string>(), 
	                    searchParameters.MediaType, 
	                    searchParameters.ResultCount, 
                        trace,
                        cancellationToken);
                var playlistsTask = ComputePlaylists(vsQuery, useSpellingCorrection: true);

                // Both tasks must finish before .Result is read below, so those reads do not
                // block.
                await Task.WhenAll(librarySearchTask, playlistsTask);
                
                trace.Finish("LibrarySearch");
                // Cancellation is checked only after both local searches finish; neither
                // ComputePlaylists call receives the token.
                if (cancellationToken.IsCancellationRequested)
                {
                    trace.Finish("VoiceSearchTotalClient");
                    return new Result<InstantSearchResult>(Status.Canceled);
                }

                // The voice path uses the streaming context, while RunInstantSearch uses the
                // recommendation context. The same context object is inflated and used for lookups
                // below.
                var context = _library.State.Metadata.StreamingContext;
                // The service request is built from the local hits, so the response can refer back
                // to local objects by ClientObjectId.
                var apiRequest = SearchApiConverter.BuildApiVoiceRequest(searchParameters, librarySearchTask.Result, playlistsTask.Result, _library);
                var searchTask =
                    await _library.State.Metadata.VoiceSearch(apiRequest,
                        context,
                        searchParameters,
                        _library.LibraryApi.ContentPreferencesString,
                        cancellationToken);
                if (searchTask.Status == Status.Canceled)
                {
                    return new Result<InstantSearchResult>(Status.Canceled);
                }

                // This must run before BuildAutocompleteResults, whose catalog lookups go through
                // this same context.
                context.InflateDependencies(searchTask.Value.Deps);
                // An empty tag list is passed, so any "tag" top result in a voice response is
                // dropped.
                var autocompleteResults = BuildAutocompleteResults(searchTask,
                    context,
                    (await playlistsTask).Select(x => x.Document.Playlist).ToList(),
                    new List<LibraryTagDetails>(),
                    includeHidden: searchParameters.IncludeHiddenItems);

                trace.Finish("VoiceSearchTotalClient");
                return new Result<InstantSearchResult>(new InstantSearchResult
                {
                    AutocompleteResults = autocompleteResults.ToDataList(),
                    ApiResponse = searchTask.Value
                });
            }
            catch (Exception e)
            {
                // Exception details go only to the log; the caller gets the fixed text "Voice
                // search error".
                Base.Log.WriteException("[voice-search] Voice Search Broker Error.", e);
                return new Result<InstantSearchResult>(Status.InvalidOperation, "Voice search error");
            }
        }

        /// <summary>
        /// Joins media name, artist, genres and moods with single spaces; the album name is not
        /// included. Example: MediaName "Blue", ArtistName null, GenreNames ["jazz"], MoodNames
        /// null gives "Blue  jazz ". A null string appends nothing, but its separators remain.
        /// </summary>
        private static string BuildVoiceSearchQuery(VoiceSearchParameters vsp)
        {
	        StringBuilder queryString = new StringBuilder();

	        queryString.Append(vsp.MediaName);
	        queryString.Append(' ');
	        queryString.Append(vsp.ArtistName);
	        queryString.Append(' ');
	        queryString.Append(string.Join(" " , vsp.GenreNames ?? Enumerable.Empty<string>()));
	        queryString.Append(' ');
	        queryString.Append(string.Join(" " , vsp.MoodNames ?? Enumerable.Empty<string>()));
	        
	        return queryString.ToString();
        }


        private static VoiceSearchResults EmptyVoiceSearchResult
        {
	        // A new instance is built on every read, so no caller can change a shared empty
	        // result.
	        get => new VoiceSearchResults
	        {
		        Items = new EmptyDataList<AutocompleteResult>()
	        };
        }

        /// <summary>
        /// Explicit interface implementation, so it is reachable only through an Api.Library
        /// reference. Within one call the caller's callback can be invoked more than once: once per
        /// successful instant search, or with a failure.
        /// </summary>
        void Api.Library.UnifiedAutocomplete(AutocompleteParameters p, ResultCallback<UnifiedAutocompleteSearchResults> cb_result)
        {
            // An invalid query is answered synchronously on the caller's thread with an empty
            // result, and nothing is posted.
            if (!QueryValidator.IsValidQuery(p.Terms))
            {
                cb_result(new Result<UnifiedAutocompleteSearchResults>(EmptyAutocompleteResults));
                return;
            }
            // Only ComputeOld uses this trace.
            var clientTrace = SearchTrace.Start();
            Log.WriteInfo("UnifiedAutocomplete");
            Log.WriteInfo($"    {nameof(AutocompleteParameters.ProfileId)}={p.ProfileId}");
            Log.WriteInfo("    Query=" + p.Terms);
            Log.WriteInfo($"    {nameof(AutocompleteParameters.MaxCount)}={p.MaxCount}");
            Log.WriteInfo($"    {nameof(AutocompleteParameters.IncludeHidden)}={p.IncludeHidden}");
            Log.WriteInfo(string.Format("    {0}={1}", nameof(AutocompleteParameters.CancelKey), p.CancelKey));
            Log.WriteInfo($"    {nameof(AutocompleteParameters.RequestTimeoutInMs)}={p.RequestTimeoutInMs}");
            
            // A source is created for every call. With a cancel key it is registered below;
            // without one, only the timeout can cancel it.
            var cts = new CancellationTokenSource();
            lock (_instantSearchLock)
            {
                if (p.CancelKey is not null)
                {
                    // Example: two requests arrive with key "box". The second cancels the first's
                    // source and takes over the slot, so the first's RunInstantSearch returns
                    // Canceled at its next check.
                    if (_autocompleteCancellation.TryGetValue(p.CancelKey, out var previousSource))
                    {
                        previousSource.Cancel();
                        Log.WriteTrace("[search] cancelling previous autocomplete request for {0}", p.CancelKey);
                        _autocompleteCancellation.Remove(p.CancelKey);
                    }
                    _autocompleteCancellation[p.CancelKey] = cts;
                }
            }
            // The timeout starts before the work is posted, so time spent waiting in the queue
            // counts against it. A value of 0 cancels at once; a negative value other than -1
            // makes CancelAfter throw.
            cts.CancelAfter(TimeSpan.FromMilliseconds(p.RequestTimeoutInMs));
            
            Post(async clientcx =>
            {
	            // Runs RunInstantSearch twice with the same parameters and token, posting each
	            // successful result to the caller. A failure at either step reports once and
	            // stops.
	            async Task ComputeAndPostImmediateResults(SearchTrace trace, CancellationToken cancellationToken)
	            {
                    // The instant search reads its own parameters: up to 50 results, the top
                    // results capped at the autocomplete's count.
                    var searchParameters = new SearchParameters
                    {
                        Terms = p.Terms,
                        ProfileId = p.ProfileId,
                        MaxCount = 50,
                        CancelKey = p.CancelKey,
                        IsInstantSearch = true,
                        MaxTopResultCount = p.MaxCount,
                        RequestTimeoutInMs = p.RequestTimeoutInMs,
                        IncludeHidden = p.IncludeHidden
                    };
                    var instantSearch = await RunInstantSearch(searchParameters, cancellationToken);
                    if (!instantSearch.IsSuccess)
                    {
                        // This failure reply is invoked directly rather than through
                        // clientcx.Post.
                        cb_result(new Result<UnifiedAutocompleteSearchResults>(instantSearch.Status, instantSearch.ErrorText));
                        return;
                    }
                    // The first reply posted back carries this search's results: a caller over
                    // remoting, or one awaiting the call, takes only the first reply.
                    clientcx.Post(() =>
                    {
                        cb_result(new Result<UnifiedAutocompleteSearchResults>(new UnifiedAutocompleteSearchResults
                        {
                            AutocompleteResults = instantSearch.Value.AutocompleteResults
                        }));
                    });

                    trace.Start("Autocomplete3TotalClient");
                    var apiInstantSearch = await RunInstantSearch(searchParameters, cancellationToken);
                    if (!apiInstantSearch.IsSuccess)
                    {
                        cb_result(new Result<UnifiedAutocompleteSearchResults>(apiInstantSearch.Status,
                            apiInstantSearch.ErrorText));
                        return;
                    }

                    clientcx.Post(() =>
                    {
                        cb_result(new Result<UnifiedAutocompleteSearchResults>(new UnifiedAutocompleteSearchResults
                        {
                            AutocompleteResults = apiInstantSearch.Value.AutocompleteResults
                        }));
                    });
	            }
	            // Searches the library with clientTrace and CancellationToken.None, so neither the
	            // cancel key nor the timeout stops it.
	            async Task<LibrarySearchResults> ComputeOld()
	            {
		            return await _library.Index.SearchIndex.SearchLibrary2(p.Terms, p.MaxCount,
			            clientTrace, CancellationToken.None);
	            }

                Log.WriteInfo(" [autocomplete-running] " + _state.Config.DeviceType);
                var trace = SearchTrace.Start();
                trace.Start("Autocomplete3TotalClient");
                // Both tasks run concurrently. WhenAll finishes only when the slower one does, so
                // the total trace covers both.
                await Task.WhenAll(ComputeAndPostImmediateResults(trace, cts.Token),
	                ComputeOld());

                trace.Finish("Autocomplete3TotalClient");
            });
        }

        /// <summary>
        /// Same two-phase shape as RunVoiceSearch, with tags added as a third local search and the
        /// recommendation context in place of the streaming context. Unlike RunVoiceSearch it has
        /// no try/catch, so exceptions reach the awaiting caller.
        /// </summary>
        private async Task<Result<InstantSearchResult>> RunInstantSearch(SearchParameters searchParameters,
            CancellationToken cancellationToken)
        {
            // An already-cancelled token returns before any index work starts.
            if (cancellationToken.IsCancellationRequested)
            {
                return new Result<InstantSearchResult>(Status.Canceled);
            }
            var trace = new SearchTrace();

            trace.Start("InstantSearch2TotalClient");
            trace.Start("LibrarySearch");
            // Only the library search receives the token; the playlist and tag searches run to
            // completion even after a cancel.
            var librarySearchTask =
                _library.Index.SearchIndex.SearchLibrary2(searchParameters.Terms, searchParameters.MaxCount, trace,
                    cancellationToken);
            var playlistsTask = ComputePlaylists(searchParameters.Terms, useSpellingCorrection: true);
            var tagsTask = ComputeTags(searchParameters.ProfileId, searchParameters.Terms, useSpellingCorrection: true);

            await Task.WhenAll(librarySearchTask, playlistsTask, tagsTask);
            trace.Finish("LibrarySearch");
            // A cancel or timeout that arrives during the local searches is seen only here, after
            // all three have finished.
            if (cancellationToken.IsCancellationRequested)
            {
                trace.Finish("InstantSearch2TotalClient");
                return new Result<InstantSearchResult>(Status.Canceled);
            }

            var context = _library.State.Metadata.RecommendationContext;
            var apiRequest = SearchApiConverter.BuildApiSearch3Request(librarySearchTask.Result, playlistsTask.Result,
                tagsTask.Result, _library, searchParameters.ProfileId);
            var searchTask =
                await _library.State.Metadata.InstantSearch3(apiRequest,
                    context,
                    searchParameters.Terms,
                    count: searchParameters.MaxTopResultCount,
                    _library.LibraryApi.ContentPreferencesString,
                    cancellationToken);
            if (searchTask.Status == Status.Canceled)
            {
                return new Result<InstantSearchResult>(Status.Canceled);
            }
            // Failures other than cancellation keep their status and error text.
            if (!searchTask.IsSuccess)
            {
                return new Result<InstantSearchResult>(searchTask.Status, searchTask.ErrorText);
            }

            context.InflateDependencies(searchTask.Value.Deps);
            var autocompleteResults = BuildAutocompleteResults(searchTask,
                                context,
                                (await playlistsTask).Select(x => x.Document.Playlist).ToList(),
                                await tagsTask,
                                includeHidden: searchParameters.IncludeHidden);

            trace.Finish("InstantSearch2TotalClient");
            return new Result<InstantSearchResult>(new InstantSearchResult
            {
                AutocompleteResults = autocompleteResults.ToDataList(),
                ApiResponse = searchTask.Value
            });
        }

        /// <summary>
        /// Maps each service top result to an AutocompleteResult according to its Type string,
        /// keeping the service's order. Results carrying ClientObjectId resolve against the local
        /// library and are marked IsLocal. Results carrying only ObjectId resolve through the
        /// context's catalog lookups. Any result that resolves to null, or has an unknown type, is
        /// left out, so the list can be shorter than TopResults.
        /// </summary>
        private List<AutocompleteResult> BuildAutocompleteResults(Result<ApiInstantSearchResponse> searchTask,
            Context context,
            List<Broker.Api.Playlist> playlists,
            List<LibraryTagDetails> tags,
            bool includeHidden)
        {
	        var autocompleteResults = new List<AutocompleteResult>();
	        foreach (var topResult in searchTask.Value.TopResults)
	        {
	            try
	            {
	                // The score and queries are copied for every type. SearchQueries may be null,
	                // in which case an empty list is used.
	                AutocompleteResult autocompleteResult = new AutocompleteResult
	                {
	                    Score = topResult.Score,
	                    Queries = topResult.SearchQueries?.ToList() ?? new List<string>(),
	                };

	                switch (topResult.Type)
	                {
	                    case "album":
	                        // When both ids are present the local ClientObjectId wins and the
	                        // catalog ObjectId is ignored for lookup.
	                        if (topResult.ClientObjectId is not null)
	                        {
	                            // long.Parse throws FormatException or OverflowException for a
	                            // non-numeric or out-of-range id. Only KeyNotFoundException is
	                            // caught below, so such an exception leaves the whole method.
	                            var clientObjectId = long.Parse(topResult.ClientObjectId);
	                            autocompleteResult.Album = _library.MapToPrimaryAlbum(_library.GetAlbumById(clientObjectId, false, true));
	                            autocompleteResult.IsLocal = true;
	                        }
	                        else if (topResult.ObjectId is not null)
	                        {
	                            var objectId = new Sooid(topResult.ObjectId);
	                            autocompleteResult.Album = context.GetAlbumLite(objectId);
	                        }

	                        // An album that resolved to nothing is dropped without a log line.
	                        if (autocompleteResult.Album is null)
	                        {
	                            break;
	                        }

	                        // ObjectId and ClientObjectId are passed as they came from the
	                        // service, whichever one was used for the lookup.
	                        autocompleteResult.PublicId = 
		                        ComputePublicId(autocompleteResult.Album.ZalsabexAlbumId,
			                        topResult.ObjectId,
			                        topResult.ClientObjectId);
	                        
	                        autocompleteResults.Add(autocompleteResult);
	                        break;

	                    // All three type strings share one branch and are stored in the Performer
	                    // field.
	                    case "artist":
	                    case "performer":
	                    case "composer":
	                        if (topResult.ClientObjectId is not null)
	                        {
	                            var clientObjectId = long.Parse(topResult.ClientObjectId);
	                            autocompleteResult.Performer = _library.GetPerformerById(clientObjectId, false, true);
	                            autocompleteResult.IsLocal = true;
	                        }
	                        else if (topResult.ObjectId is not null)
	                        {
	                            var objectId = new Sooid(topResult.ObjectId);
	                            autocompleteResult.Performer = context.GetPerformerLite(objectId);
	                        }

	                        if (autocompleteResult.Performer is null)
	                        {
	                            break;
	                        }
	                        
	                        autocompleteResult.PublicId = 
		                        ComputePublicId(autocompleteResult.Performer.ZalsabexPerformerId,
			                        topResult.ObjectId,
			                        topResult.ClientObjectId);
	                        
	                        autocompleteResults.Add(autocompleteResult);
	                        break;

	                    case "track":
	                        if (topResult.ClientObjectId is not null)
	                        {
	                            var clientObjectId = long.Parse(topResult.ClientObjectId);
	                            autocompleteResult.Track = _library.GetTrackById(clientObjectId, false, true);
	                            autocompleteResult.IsLocal = true;
	                        }
	                        else if (topResult.ObjectId is not null)
	                        {
	                            var objectId = new Sooid(topResult.ObjectId);
	                            autocompleteResult.Track = context.GetTrackLite(objectId);
	                        }

	                        if (autocompleteResult.Track is null)
	                        {
	                            break;
	                        }
	                        
	                        autocompleteResult.PublicId = 
		                        ComputePublicId(autocompleteResult.Track.ZalsabexTrackId,
			                        topResult.ObjectId,
			                        topResult.ClientObjectId);
	                        
	                        autocompleteResults.Add(autocompleteResult);
	                        break;
	                    case "work":
	                        if (topResult.ClientObjectId is not null)
	                        {
	                            var clientObjectId = long.Parse(topResult.ClientObjectId);
	                            autocompleteResult.Work = _library.GetWorkById(clientObjectId, false, true);
	                            autocompleteResult.IsLocal = true;
	                        }
	                        else if (topResult.ObjectId is not null)
	                        {
	                            var objectId = new Sooid(topResult.ObjectId);
	                            autocompleteResult.Work = context.GetWorkLite(objectId);
	                        }

	                        if (autocompleteResult.Work is null)
	                        {
	                            break;
	                        }
	                        
	                        autocompleteResult.PublicId = 
		                        ComputePublicId(autocompleteResult.Work.ZalsabexWorkId,
			                        topResult.ObjectId,
			                        topResult.ClientObjectId);
	                        
	                        autocompleteResults.Add(autocompleteResult);
	                        break;

	                    case "playlist":
	                        // Playlists can be matched only locally; a playlist result with only a
	                        // catalog ObjectId is dropped.
	                        if (topResult.ClientObjectId is null)
	                        {
	                            break;
	                        }

	                        autocompleteResult.Score = topResult.Score;
	                        // Matches by comparing PlaylistId.ToString() with ClientObjectId, so
	                        // only playlists returned by ComputePlaylists in this same search can
	                        // be found.
	                        autocompleteResult.Playlist =
		                        (Broker.Api.Playlist)playlists.FirstOrDefault(x =>
			                        x.PlaylistId.ToString() == topResult.ClientObjectId);
	                        // IsLocal is set before the null check, but an unmatched playlist is
	                        // dropped anyway.
	                        autocompleteResult.IsLocal = true;

	                        if (autocompleteResult.Playlist is null)
	                        {
	                            break;
	                        }

	                        autocompleteResults.Add(autocompleteResult);
	                        break;

	                    case "tag":
	                        if (topResult.ClientObjectId is null)
	                        {
	                            break;
	                        }

	                        autocompleteResult.Score = topResult.Score;
	                        // Looked up only in the tag list passed in. That list is empty on the
	                        // voice path, so tags resolve only for autocomplete.
	                        autocompleteResult.Tag = tags.FirstOrDefault(x => x.TagId.ToString() == topResult.ClientObjectId);

	                        if (autocompleteResult.Tag is null)
	                        {
	                            break;
	                        }

	                        autocompleteResults.Add(autocompleteResult);
	                        break;

	                    case "genre":
	                        if (topResult.ClientObjectId is null && topResult.ObjectId is null)
	                        {
	                            break;
	                        }
	                        
	                        var getGenreParameters = new GetGenreParameters { IncludeHidden = includeHidden };
	                        // Either a local or a catalog id goes to the same _library.TryGetGenre
	                        // lookup, and the local id is preferred.
	                        var genreId = topResult.ClientObjectId ?? topResult.ObjectId;
	                        if (!_library.TryGetGenre(genreId, out var libraryGenre))
	                        {
	                            break;
	                        }
	                        // The single genre goes through the same list builder that genre
	                        // browsing uses, with the caller's IncludeHidden setting. An empty
	                        // list drops the result.
	                        var browserGenre = LibraryGenreUtils.ComputeBrowserGenreList(_library, 
				                getGenreParameters, 
				                new[] { libraryGenre }, 
				                g => new LibraryBrowserGenre(_library, getGenreParameters, g))
		                        .FirstOrDefault();
	                        if (browserGenre is null)
	                        {
		                        break;
	                        }

	                        autocompleteResult.Score = topResult.Score;
	                        autocompleteResult.Genre = browserGenre;
	                        autocompleteResults.Add(autocompleteResult);
	                        break;

	                    default:
	                        // Unknown type strings are logged at debug level and skipped.
	                        Base.Log.WriteDebug("[search] top result type unresolved " + topResult.Type);
	                        break;
	                }
	            }
	            catch (KeyNotFoundException e)
	            {
		            Log.WriteException($"[search] skipping unresolvable top result (type={topResult.Type}, " +
		                               $"clientObjectId={topResult.ClientObjectId}, objectId={topResult.ObjectId})", e);
	            }
	        }

	        return autocompleteResults;
        }

        /// <summary>
        /// The id is chosen in this order: the item's own Zalsabex id, then the raw catalog
        /// ObjectId, then the local id. The local id is used only if it parses as a long; otherwise
        /// the result is null.
        /// </summary>
        private static string ComputePublicId(long? zalsabexId, string objectId, string clientObjectId)
        {
	        return 
		        TinySooid.TryGet(zalsabexId)?.ToString() ??
		        objectId ??
		        TinySooid.TryGet(long.TryParse(clientObjectId, out var converted) ? converted : null)?.ToString();
        }

        /// <summary>
        /// Builds a fresh in-memory index of all non-deleted tags on every call, then searches it
        /// with the query. Indexing cost grows with the tag count on every autocomplete request. An
        /// unknown profile gives an empty list before any indexing.
        /// </summary>
        async Task<List<LibraryTagDetails>> ComputeTags(Sooid profileId,
            string query,
            bool useSpellingCorrection)
        {
            var profile = _library.State.Accounts.GetProfile(profileId);
            if (profile is null)
            {
                return new List<LibraryTagDetails>();
            }
            var liveTags =
                _library.TagManager.Tags.Where(x => !x.IsDeleted);
            var rescoreTagDocuments = liveTags.Select(tag =>  new RescoreTagDocument
            {
                Id = tag.TagId.ToString(),
                Name = tag.Name,
                Tag = tag
            }).ToList();

            // The spelling-correction flag is given both to the index here and to the search
            // request below.
            var tagIndex =
                PetitSearch.SearchIndex<RescoreTagDocument>.Create(true, useSpellingCorrection);

            await tagIndex.IndexDocuments(rescoreTagDocuments, CancellationToken.None);

            // At most 10 tags are returned, and any term may match (OR).
            var tagSearchRequest = new PetitSearch.SearchRequest(query,
                Size: 10,
                SearchOperator: PetitSearch.SearchOperator.Or,
                UseSpellingCorrection: useSpellingCorrection);

            var tagHits = await tagIndex.Search(tagSearchRequest, CancellationToken.None);
            // Details are computed for the profile found above.
            return tagHits.Hits.Select(x => x.Document.Tag.GetDetails(_library, profile)).ToList();
        }
        #endregion
	}
}
