/*
 * Serves the Qobuz landing page for the mobile client and its View All pagers. Build lists
 * deferred rows made by four generic row builders (albums, playlists, performers, tracks), each
 * given a fetcher lambda. The fetchers are async wrappers that turn Qobuz's callback calls into
 * tasks through a TaskCompletionSource. The Fetch*Async pagers look the client's category up in a
 * static dispatch table and fetch one page of ViewAllCount items from offset zero. Genre ids are
 * trimmed and cleaned first and sent to the server, and for editorial playlists and tracks they
 * are applied again locally. Failures are logged and become null or an Empty item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Base;
using Zalsabex.Broker.Api; // for Qobuz types (PartialList<AlbumLite>, PerformerLite, Playlist, TrackLite)
using Zalsabex.JSONExtensions;
using Eldelin.Broker.Mobile;

namespace Zalsabex.Broker.Mobile
{
    using Qobuz = Zalsabex.Broker.Api.Qobuz;
    /// <summary>
    /// Every member is static. The only shared state is the logger and the four read-only dispatch
    /// tables, which the static initialiser builds once and no code here modifies afterwards.
    /// </summary>
    public static class QobuzLandingPage
    {
        /// <summary>
        /// One logger serves every method in the class. Failure paths write warnings through it,
        /// and Build writes one info line per page.
        /// </summary>
        private static Zalsabex.Logging.Logger Log = new Zalsabex.Logging.Logger("mobile/page/qobuz_landing", "roonmobiledebug", null, null, null, false);
        
        // Dispatch tables for the generic view-all endpoints.
        // Keys are the `category` value sent by the client.

        private static readonly Dictionary<string, (int Count, Func<Zalsabex.Broker.Api.Qobuz, int, int, List<string>, Task<Base.Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>>> Fetcher)> AlbumViewAllFetchers = new Dictionary<string, (int, Func<Zalsabex.Broker.Api.Qobuz, int, int, List<string>, Task<Base.Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>>>)>
        {
            { "grandSelection",      (ViewAllCount, (qobuz, offset, count, ids) => GetGrandSelectionAlbumsAsync(qobuz, offset, count, ids)) },
            { "stillTrending",       (ViewAllCount, (qobuz, offset, count, ids) => GetStillTrendingAlbumsAsync(qobuz, offset, count, ids)) },
            { "pressAwards",         (ViewAllCount, (qobuz, offset, count, ids) => GetPressAwardsAlbumsAsync(qobuz, offset, count, ids)) },
            { "topAlbums",           (ViewAllCount, (qobuz, offset, count, ids) => GetTopAlbumsOnQobuzAsync(qobuz, offset, count, ids)) },
            { "idealDiscography",    (ViewAllCount, (qobuz, offset, count, ids) => GetTasteIdealDiscographyAsync(qobuz, offset, count, ids)) },
            { "qobuzissimes",        (ViewAllCount, (qobuz, offset, count, ids) => GetTasteQobuzissimesAsync(qobuz, offset, count, ids)) },
            { "favoriteAlbums",      (ViewAllCount, (qobuz, offset, count, ids) => GetMyFavoriteAlbumsAsync(qobuz, offset, count)) },
        };

        /// <summary>
        /// Unlike the album table, these fetchers take IList&lt;string&gt;, which matches the
        /// playlist wrappers. Those wrappers also default their genre parameter to null. The
        /// myPlaylists entry discards the ids, so the user's own playlists are never narrowed on
        /// the server, and FetchPlaylistsAsync also skips its local filter for that key.
        /// </summary>
        private static readonly Dictionary<string, (int Count, Func<Zalsabex.Broker.Api.Qobuz, int, int, IList<string>, Task<Base.Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>>>> Fetcher)> PlaylistViewAllFetchers = new Dictionary<string, (int, Func<Zalsabex.Broker.Api.Qobuz, int, int, IList<string>, Task<Base.Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>>>>)>
        {
            { "newReleases",         (ViewAllCount, (qobuz, offset, count, ids) => GetPlaylistsNewReleasesAsync(qobuz, offset, count, ids)) },
            { "focus",               (ViewAllCount, (qobuz, offset, count, ids) => GetPlaylistsFocusAsync(qobuz, offset, count, ids)) },
            { "listeningWith",       (ViewAllCount, (qobuz, offset, count, ids) => GetPlaylistsListeningWithAsync(qobuz, offset, count, ids)) },
            { "labelStories",        (ViewAllCount, (qobuz, offset, count, ids) => GetPlaylistsLabelStoriesAsync(qobuz, offset, count, ids)) },
            { "moods",               (ViewAllCount, (qobuz, offset, count, ids) => GetPlaylistsMoodsAsync(qobuz, offset, count, ids)) },
            { "qobuzArtists",        (ViewAllCount, (qobuz, offset, count, ids) => GetPlaylistsQobuzArtistsAsync(qobuz, offset, count, ids)) },
            { "eventsAndMedia",      (ViewAllCount, (qobuz, offset, count, ids) => GetPlaylistsEventsAndMediaAsync(qobuz, offset, count, ids)) },
            { "hifiPartners",        (ViewAllCount, (qobuz, offset, count, ids) => GetPlaylistsHiFiPartnersAsync(qobuz, offset, count, ids)) },
            { "myPlaylists",         (ViewAllCount, (qobuz, offset, count, _) => GetMyPlaylistsAsync(qobuz, offset, count)) },
        };

        /// <summary>
        /// The artist and track tables take no genre list at all. Favourites are never filtered by
        /// genre.
        /// </summary>
        private static readonly Dictionary<string, (int Count, Func<Zalsabex.Broker.Api.Qobuz, int, int, Task<Base.Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.PerformerLite>>>> Fetcher)> ArtistViewAllFetchers = new Dictionary<string, (int, Func<Zalsabex.Broker.Api.Qobuz, int, int, Task<Base.Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.PerformerLite>>>>)>
        {
            { "favoriteArtists",     (ViewAllCount, (qobuz, offset, count) => GetMyFavoriteArtistsAsync(qobuz, offset, count)) },
        };

        /// <summary>
        /// The count in each entry is read back as cfg.Count by the pager, so changing it affects
        /// only that category's page size. The only key is favoriteTracks, and FetchTracksAsync
        /// applies no genre filter, so View All tracks are never filtered.
        /// </summary>
        private static readonly Dictionary<string, (int Count, Func<Zalsabex.Broker.Api.Qobuz, int, int, Task<Base.Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.TrackLite>>>> Fetcher)> TrackViewAllFetchers = new Dictionary<string, (int, Func<Zalsabex.Broker.Api.Qobuz, int, int, Task<Base.Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.TrackLite>>>>)>
        {
            { "favoriteTracks",      (ViewAllCount, (qobuz, offset, count) => GetMyFavoriteTracksAsync(qobuz, offset, count)) },
        };

        /// <summary>
        /// This is a const, so it is inlined into the dispatch tables above even though it is
        /// declared after them. A static readonly field would still be 0 when those initialisers
        /// run.
        /// </summary>
        private const int ViewAllCount = 100;

        // View All pager: fetches the Qobuz albums of the given category.
        // Returns the albums as a JSON dictionary, or null if the request failed.
        public static async Task<Base.JDictionary> FetchAlbumsAsync(Context cx, string category, IList<string> filterGenreIds, BrowseSettings settings)
        {
            // The View All pagers use null-conditional access, so a null context, a null Api or a
            // missing Qobuz service each give null rather than an exception.
            var qobuz = cx?.Api?.Qobuz;
            if (qobuz == null) return null;

            // TryGetValue throws on a null key, so a missing category is mapped to the empty
            // string, which matches no entry.
            if (!AlbumViewAllFetchers.TryGetValue(category ?? string.Empty, out var cfg))
            {
                // The raw category, which may be null, is logged. The method then answers null,
                // which is the same value a failed request gives, so the caller cannot tell an
                // unknown key from a failure by the return value alone.
                Log.WriteWarning("Qobuz albums unknown category=" + category);
                return null;
            }
            
            // The filter is normalised by dropping null and whitespace-only ids and trimming the
            // rest. For example, [" 12 ", "", null] becomes ["12"]. Duplicates are kept.
            var normalizedIds = filterGenreIds == null
                ? new System.Collections.Generic.List<string>()
                : filterGenreIds
                    .Where(id => !string.IsNullOrWhiteSpace(id))
                    .Select(id => id.Trim())
                    .ToList();
            
            // The fetch always starts at offset 0 and asks for cfg.Count items, which is 100 for
            // every current entry. This pager therefore returns one fixed page and never continues
            // from an earlier position.
            try
            {
                // A synchronous throw inside the Qobuz call is stored on the task by the wrapper
                // and surfaces here as an exception, which the catch below handles.
                var result = await cfg.Fetcher(qobuz, 0, cfg.Count, normalizedIds);

                // Null means the request failed. A successful request with no items gives an empty
                // "albums" list instead, so the client can tell "nothing there" apart from an
                // error.
                if (!result.IsSuccess)
                {
                    // Returning here before Value is read means a failed result never yields a
                    // partial album list.
                    Log.WriteWarning($"Qobuz albums request failed status={result.Status}");
                    return null;
                }
                
                // Null items are removed before serialisation, so AlbumIdToApi never sees a null.
                var albums = result.Value?.Items?.Where(a => a != null).ToList();
                // Example: Items [a1, null, a2] give albums [a1, a2] and a two-entry list. Items
                // [null], a null Items or a null Value all give an empty "albums" list, not null.
                if (albums == null || albums.Count == 0) { return new JDictionary { { "albums", new JList() } }; }

                // Only album ids are returned here, with no metadata objects, unlike the
                // landing-page album rows.
                return new JDictionary { { "albums", albums.Select(a => a.AlbumIdToApi()).AsJList() } };
            }
            catch (Exception ex)
            {
                // Any exception lands here, including one rethrown from the wrapper's task or
                // thrown by AlbumIdToApi. It is logged with its full text, including the stack
                // trace, and the method returns null.
                Log.WriteWarning($"Qobuz albums threw exception: {ex}");
                return null;
            }
        }

        // View All pager: resolves a Qobuz playlist list by category key.
        // `category` is the action key: "newReleases" | "focus" | "listeningWith"
        // | "labelStories" | "moods" | "qobuzArtists" | "eventsAndMedia" | "hifiPartners" | "myPlaylists".
        public static async Task<Base.JDictionary> FetchPlaylistsAsync(Context cx, string category, IList<string> filterGenreIds, BrowseSettings settings)
        {
            // This method starts with the same lookup-and-normalise steps as FetchAlbumsAsync.
            // Here the normalised list also drives the local genre filter further down.
            var qobuz = cx?.Api?.Qobuz;
            if (qobuz == null) return null;

            // The dictionary uses the default string comparer, so keys are case-sensitive:
            // "MyPlaylists" is treated as unknown and logged.
            if (!PlaylistViewAllFetchers.TryGetValue(category ?? string.Empty, out var cfg))
            {
                Log.WriteWarning("Qobuz playlists unknown category=" + category);
                return null;
            }
            
            // Example: [" Rock ", "rock", " "] becomes ["Rock", "rock"]. The server receives both
            // entries, while the case-insensitive HashSet below collapses them into one.
            var normalizedIds = filterGenreIds == null
                ? new System.Collections.Generic.List<string>()
                : filterGenreIds
                    .Where(id => !string.IsNullOrWhiteSpace(id))
                    .Select(id => id.Trim())
                    .ToList();

            // One catch at the end covers the fetch, the local filter and PlaylistToApi. A throw
            // in any of them gives null for the whole request.
            try {
                
                // The same normalised ids go to the server request and to the local filter below.
                var result = await cfg.Fetcher(qobuz, 0, cfg.Count, normalizedIds);
                if (!result.IsSuccess)
                {
                    // The status of the failed result is logged and no playlists are returned, so
                    // a failure differs from an empty list, which is a non-null dictionary.
                    Log.WriteWarning($"Qobuz playlists request failed status={result.Status}");
                    return null;
                }
                
                // Null Items is checked before null entries are removed. Null Items and a list of
                // only nulls both end in the same empty "playlists" list.
                var playlists = result.Value?.Items;
                
                if (playlists == null)
                {
                    return new JDictionary { { "playlists", new JList() } };
                }

                // Null playlists are removed first, so the p?.Genres guard in the filter never
                // meets a null playlist.
                var results = playlists.Where(p => p != null).ToList();

                // Editorial playlists are filtered again locally on their Genres. A playlist is
                // kept if any of its genres matches any requested id, compared case-insensitively.
                // For example, the filter ["rock"] keeps a playlist with ["Jazz","ROCK"] and drops
                // one whose Genres is null.
                if (category != "myPlaylists")
                {
                    // With no genre ids, no local filtering is done and every non-null playlist is
                    // returned.
                    if (normalizedIds.Count > 0)
                    {
                        // The set is built once per request, so each genre check is a hash lookup
                        // rather than a scan of the id list. Duplicate ids collapse here.
                        var genresFilter = new HashSet<string>(normalizedIds, StringComparer.OrdinalIgnoreCase);
                        // A playlist survives if any of its genre strings is in the set. Example:
                        // the filter ["12"] keeps Genres ["7","12"] and drops Genres ["7"] or an
                        // empty list. The playlist's own genre strings are compared as given,
                        // without trimming.
                        results = results.Where(
                                p => (p?.Genres ?? Enumerable.Empty<string>())
                                        .Any(genresFilter.Contains))
                                .ToList();
                    }
                }

                // An empty list is returned both when the server sends nothing and when the genre
                // filter removes everything.
                if (results.Count == 0)
                {
                    return new JDictionary { { "playlists", new JList() } };
                }

                // Filtering only removes entries, so the server's order is kept in the serialised
                // list.
                return new JDictionary { { "playlists", results.Select(p => p.PlaylistToApi()).AsJList() } };
            }
            catch (Exception ex)
            {
                Log.WriteWarning($"Qobuz playlists threw exception: {ex}");
                return null;
            }
        }



        // View All pager: fetches the Qobuz performers of the given category.
        // Returns the performers as a JSON dictionary, or null if the request failed.
        public static async Task<Base.JDictionary> FetchArtistsAsync(Context cx, string category, BrowseSettings settings)
        {
            // This pager takes no genre list, so View All artists are never filtered.
            var qobuz = cx?.Api?.Qobuz;
            if (qobuz == null) return null;

            // Only favoriteArtists is registered. Any other key, including the album and playlist
            // keys, is logged and answered with null.
            if (!ArtistViewAllFetchers.TryGetValue(category ?? string.Empty, out var cfg))
            {
                Log.WriteWarning("Qobuz artists unknown category=" + category);
                return null;
            }

            try
            {
                // Up to 100 performers are fetched from offset 0, while the landing row asks for
                // only 18.
                var result = await cfg.Fetcher(qobuz, 0, cfg.Count);

                if (!result.IsSuccess)
                {
                    Log.WriteWarning($"Qobuz artists request failed status={result.Status}");
                    return null;
                }

                // Performers are serialised with PerformerIdToApi here, while the landing row uses
                // PerformerLiteToApi with context and settings.
                var performers = result.Value?.Items?.Where(p => p != null).ToList();
                // A null Value, null Items or a list of only nulls all give an empty "artists"
                // list rather than null.
                if (performers == null || performers.Count == 0) { return new JDictionary { { "artists", new JList() } }; }

                return new JDictionary { { "artists", performers.Select(p => p.PerformerIdToApi()).AsJList() } };
            }
            catch (Exception ex)
            {
                // The full exception text is logged and null is returned, the same as for a failed
                // status.
                Log.WriteWarning($"Qobuz artists threw exception: {ex}");
                return null;
            }
        }

        // View All pager: resolves a Qobuz track list.
        public static async Task<Base.JDictionary> FetchTracksAsync(Context cx, string category, BrowseSettings settings)
        {
            var qobuz = cx?.Api?.Qobuz;
            if (qobuz == null) return null;

            // Only favoriteTracks is registered, so this pager never applies a genre filter.
            if (!TrackViewAllFetchers.TryGetValue(category ?? string.Empty, out var cfg))
            {
                Log.WriteWarning("Qobuz tracks unknown category=" + category);
                return null;
            }

            try
            {
                // Up to 100 tracks are fetched here, against only 5 on the landing row.
                var result = await cfg.Fetcher(qobuz, 0, cfg.Count);

                if (!result.IsSuccess)
                {
                    Log.WriteWarning($"Qobuz tracks request failed status={result.Status}");
                    return null;
                }

                var tracks = result.Value?.Items?.Where(t => t != null).ToList();
                // Null entries are removed before this count check, so a page of only nulls counts
                // as empty.
                if (tracks == null || tracks.Count == 0) { return new JDictionary { { "tracks", new JList() } }; }

                // Tracks are sent as ids only, through TrackIdToApi, without the metadata objects
                // the landing track row includes.
                return new JDictionary { { "tracks", tracks.Select(t => t.TrackIdToApi()).AsJList() } };
            }
            catch (Exception ex)
            {
                // The exception is logged in full and null is returned, so the caller sees the
                // same value as for an unknown key or a failed request.
                Log.WriteWarning($"Qobuz tracks threw exception: {ex}");
                return null;
            }
        }

        /// <summary>
        /// The page lists its rows in display order. Each entry is a deferred Builder, so no Qobuz
        /// request starts while this array is being built.
        /// </summary>
        public static Page Build(Context cx, BrowseSettings settings, IList<string> filter_genre_ids)
        {
            // normalize the incoming filter list once.
			var nonNullFilterGenreIds = filter_genre_ids == null
					? new System.Collections.Generic.List<string>()
					: filter_genre_ids
							.Where(id => !string.IsNullOrWhiteSpace(id))
							.Select(id => id.Trim())
							.ToList();
			
            // Each row gets its own fragment type. A failing row turns into an Empty with that
            // type and does not affect the other rows.
            var page = new Page("page.qobuzlanding",
                    						new PageItem[] {
											BuildGenres(cx, settings),
                                            BuildGrandSelectionAlbums(cx, settings, nonNullFilterGenreIds),
                                            BuildStillTrendingAlbums(cx, settings, nonNullFilterGenreIds),
                                            BuildPressAwardsAlbums(cx, settings, nonNullFilterGenreIds),
                                            BuildTopAlbumsOnQobuz(cx, settings, nonNullFilterGenreIds),
                                            BuildPlaylistsNewReleases(cx, settings, nonNullFilterGenreIds),
                                            BuildPlaylistsFocus(cx, settings, nonNullFilterGenreIds),
                                            BuildPlaylistsListeningWith(cx, settings, nonNullFilterGenreIds),
                                            BuildPlaylistsLabelStories(cx, settings, nonNullFilterGenreIds),
                                            BuildPlaylistsMoods(cx, settings, nonNullFilterGenreIds),
                                            BuildPlaylistsQobuzArtists(cx, settings, nonNullFilterGenreIds),
                                            BuildPlaylistsEventsAndMedia(cx, settings, nonNullFilterGenreIds),
                                            BuildPlaylistsHiFiPartners(cx, settings, nonNullFilterGenreIds),
                                            BuildTasteIdealDiscography(cx, settings, nonNullFilterGenreIds),
                                            BuildTasteQobuzissimes(cx, settings, nonNullFilterGenreIds),
                                            BuildMyPlaylists(cx, settings, nonNullFilterGenreIds),
                                            BuildMyFavoriteArtists(cx, settings, nonNullFilterGenreIds),
                                            BuildMyFavoriteAlbums(cx, settings, nonNullFilterGenreIds),
                                            BuildMyFavoriteTracks(cx, settings, nonNullFilterGenreIds)
                                            },                                            
                    						null);				 
			
            // This line marks only that the Page object exists. Each row logs its own outcome
            // later, from inside its Builder.
            Log.WriteInfo("Mobile Qobuz Landing Page: Build page finished, returning Page");
            return page;
        }
		
        /// <summary>
        /// The genre list is never filtered, since it is the source of the filter ids.
        /// </summary>
        private static Builder BuildGenres(Context cx, BrowseSettings settings)
        {
            // All work runs inside the Builder's delegate, so the Qobuz service is read and the
            // genre request made only when that delegate runs.
            return new Builder(async () =>
            {
                var qobuz = cx?.Api?.Qobuz;
                // Unlike the album, performer and track rows, a missing service here is not
                // logged, and the Empty carries no result.
                if (qobuz == null)
                {
                    return new Empty("page.qobuzlanding.genres");
                }

                // RunContinuationsAsynchronously keeps the code after the await from running
                // inline on whatever thread invokes the Qobuz callback.
                var tcs = new TaskCompletionSource<Result<IList<QobuzGenre>>>(
                    TaskCreationOptions.RunContinuationsAsynchronously);

                // The try covers only starting the call. The callback and the wait are handled
                // after it.
                try
                {
                    // The callback completes tcs with TrySetResult, so a second or late invocation
                    // is ignored and does not throw.
                    qobuz.GetGenres(null, res => tcs.TrySetResult(res));
                }
                catch (Exception ex)
                {
                    // Only the message is logged here. The returned Empty keeps the full exception
                    // text, with its stack trace, in its result.
                    Log.WriteWarning("qobuz: Genres: GetGenres threw: " + ex.Message);
                    // A synchronous throw from GetGenres is turned into an Empty that carries an
                    // UnexpectedError result, so the other rows still render.
                    return new Empty("page.qobuzlanding.genres", result: new Result<IList<QobuzGenre>>(Status.UnexpectedError, ex.ToString()));
                }

                // A callback that never fires would leave the builder waiting forever, so the wait
                // is capped at 10 seconds. If the callback arrives later, TrySetResult completes a
                // task nobody awaits and does not throw.
                var winner = await Task.WhenAny(tcs.Task, Task.Delay(TimeSpan.FromSeconds(10)));
                // Task.WhenAny returns whichever task finished first, and the comparison with
                // tcs.Task tells a real answer apart from the delay. The delay task is not
                // cancelled and completes later on its own.
                if (winner != tcs.Task)
                {
                    Log.WriteWarning("qobuz: Genres: GetGenres timed out");
                    // A timeout gives an Empty with no result, while a failed request below passes
                    // its result along.
                    return new Empty("page.qobuzlanding.genres");
                }

                // tcs.Task is already complete here, so this await only unwraps the result.
                var result = await tcs.Task;
                if (!result.IsSuccess)
                {
                    Log.WriteWarning($"qobuz: Genres: request failed status={result.Status}");
                    // The failed result is attached so its status stays with the row rather than
                    // being replaced by a plain Empty.
                    return new Empty("page.qobuzlanding.genres", result: result);
                }

                // Genres without a name are dropped. A genre list that is null, or that holds only
                // unnamed entries, takes the same empty branch below.
                var genres = result.Value?.Where(g => g != null && !string.IsNullOrEmpty(g.Name)).ToList();
                // Example: a Value of [{"Jazz", 10}, {"", 11}, null] keeps only the Jazz entry.
                if (genres == null || genres.Count == 0)
                {
                    Log.WriteWarning("qobuz: Genres: no genres returned");
                    // The Empty carries the successful result even though there is nothing to
                    // show, so it keeps a success status.
                    return new Empty("page.qobuzlanding.genres", result: result);
                }

                // Each genre is sent as {name, id}. The id is what the client sends back in
                // filter_genre_ids.
                var payload = new JDictionary
                {
                    { "genres", genres.Select(g => new JDictionary { { "name", g.Name }, { "id", g.GenreId } }).AsJList() }
                };

                // Genres are sent in server order after unnamed ones are dropped. This row is a
                // bare Json, not wrapped in a Group like the other rows.
                return new Json("page.qobuzlanding.genres", payload);
            });
        }
        
		
        /// <summary>
        /// Landing album rows ask for 18 items from offset 0, against 100 for the matching View All
        /// entry. The lambda's second argument is the copied id list that BuildAlbumsFragment
        /// supplies.
        /// </summary>
        private static Builder BuildGrandSelectionAlbums(Context cx, BrowseSettings settings, IList<string> filter_genre_ids)
        {
            // The album rows pass the filter only to the server call. BuildAlbumsFragment does no
            // local genre filtering.
            return BuildAlbumsFragment(cx, settings, filter_genre_ids,
                                       fragmentType: "page.qobuzlanding.new_releases.qobuz_grand_selection",
                                       logPrefix: "Qobuz grand selection albums",
                                       fetcher: (qobuz, a) => GetGrandSelectionAlbumsAsync(qobuz, 0, 18, a));
        }
		
        /// <summary>
        /// This row has the same shape as the grand selection row but is backed by
        /// GetStillTrendingAlbums. The View All key stillTrending reaches the same wrapper with
        /// count 100.
        /// </summary>
        private static Builder BuildStillTrendingAlbums(Context cx, BrowseSettings settings, IList<string> filter_genre_ids)
        {
            return BuildAlbumsFragment(cx, settings, filter_genre_ids,
                                       fragmentType: "page.qobuzlanding.new_releases.still_trending",
                                       logPrefix: "Qobuz still trending albums",
                                       fetcher: (qobuz, a) => GetStillTrendingAlbumsAsync(qobuz, 0, 18, a));
        }
		
        /// <summary>
        /// The press awards row's fragment type sits under the same new_releases prefix as the
        /// other three album rows, though it calls GetPressAwardsAlbums.
        /// </summary>
        private static Builder BuildPressAwardsAlbums(Context cx, BrowseSettings settings, IList<string> filter_genre_ids)
        {
            return BuildAlbumsFragment(cx, settings, filter_genre_ids,
                                       fragmentType: "page.qobuzlanding.new_releases.press_awards",
                                       logPrefix: "Qobuz press awards albums",
                                       fetcher: (qobuz, a) => GetPressAwardsAlbumsAsync(qobuz, 0, 18, a));
        }
		
        /// <summary>
        /// This is the top albums row. The View All key topAlbums reaches the same wrapper with
        /// count 100 instead of 18.
        /// </summary>
        private static Builder BuildTopAlbumsOnQobuz(Context cx, BrowseSettings settings, IList<string> filter_genre_ids)
        {
            return BuildAlbumsFragment(cx, settings, filter_genre_ids,
                                       fragmentType: "page.qobuzlanding.new_releases.top_albums_on_qobuz",
                                       logPrefix: "Qobuz top albums",
                                       fetcher: (qobuz, a) => GetTopAlbumsOnQobuzAsync(qobuz, 0, 18, a));
        }
		
        /// <summary>
        /// Playlist rows are typed as PageItem because BuildPlaylistsFragment is declared that way.
        /// The value they return is still a Builder.
        /// </summary>
        private static PageItem BuildPlaylistsNewReleases(Context cx, BrowseSettings settings, IList<string> filter_genre_ids)
        {
            // The fetcher captures filter_genre_ids directly, so the same ids drive both the
            // server request and the local filter in BuildPlaylistsFragment.
            return BuildPlaylistsFragment(cx, settings, filter_genre_ids,
                                       fragmentType: "page.qobuzlanding.playlists.new_releases",
                                       logPrefix: "Qobuz playlists new releases",
                                       fetcher: qobuz => GetPlaylistsNewReleasesAsync(qobuz, 0, 18, filter_genre_ids));
        }

        /// <summary>
        /// Fetches the new-release playlists without a genre filter.
        /// </summary>
        internal static Task<Result<PartialList<Playlist>>> GetFeaturedPlaylistsAsync(Qobuz qobuz,
            int offset, int count)
        {
            // The ids parameter is omitted, so the wrapper sends an empty genre list.
            return GetPlaylistsNewReleasesAsync(qobuz, offset, count);
        }

        /// <summary>
        /// The focus row's fragment type contains none of the exempt markers, so its playlists are
        /// filtered locally whenever any genre id is set.
        /// </summary>
        private static PageItem BuildPlaylistsFocus(Context cx, BrowseSettings settings, IList<string> filter_genre_ids)
        {
            return BuildPlaylistsFragment(cx, settings, filter_genre_ids,
                                       fragmentType: "page.qobuzlanding.playlists.focus",
                                       logPrefix: "Qobuz playlists focus",
                                       fetcher: qobuz => GetPlaylistsFocusAsync(qobuz, 0, 18, filter_genre_ids));
        }

        /// <summary>
        /// The listening-with row requests 18 playlists. It reuses the same filter list for the
        /// server call and the local filter.
        /// </summary>
        private static PageItem BuildPlaylistsListeningWith(Context cx, BrowseSettings settings, IList<string> filter_genre_ids)
        {
            return BuildPlaylistsFragment(cx, settings, filter_genre_ids,
                                       fragmentType: "page.qobuzlanding.playlists.listening_with",
                                       logPrefix: "Qobuz playlists listening with",
                                       fetcher: qobuz => GetPlaylistsListeningWithAsync(qobuz, 0, 18, filter_genre_ids));
        }

        /// <summary>
        /// For the label stories row, offset and count are fixed at 0 and 18, so this row never
        /// pages. Further items come only through View All.
        /// </summary>
        private static PageItem BuildPlaylistsLabelStories(Context cx, BrowseSettings settings, IList<string> filter_genre_ids)
        {
            return BuildPlaylistsFragment(cx, settings, filter_genre_ids,
                                       fragmentType: "page.qobuzlanding.playlists.label_stories",
                                       logPrefix: "Qobuz playlists label stories",
                                       fetcher: qobuz => GetPlaylistsLabelStoriesAsync(qobuz, 0, 18, filter_genre_ids));
        }

        /// <summary>
        /// The moods row is backed by GetMoodPlaylists. A mood playlist without genres drops out as
        /// soon as any filter id is set.
        /// </summary>
        private static PageItem BuildPlaylistsMoods(Context cx, BrowseSettings settings, IList<string> filter_genre_ids)
        {
            return BuildPlaylistsFragment(cx, settings, filter_genre_ids,
                                       fragmentType: "page.qobuzlanding.playlists.moods",
                                       logPrefix: "Qobuz playlists moods",
                                       fetcher: qobuz => GetPlaylistsMoodsAsync(qobuz, 0, 18, filter_genre_ids));
        }

        /// <summary>
        /// The log prefix for this row omits the word Qobuz before "artists", so its warnings read
        /// "Qobuz playlists artists".
        /// </summary>
        private static PageItem BuildPlaylistsQobuzArtists(Context cx, BrowseSettings settings, IList<string> filter_genre_ids)
        {
            return BuildPlaylistsFragment(cx, settings, filter_genre_ids,
                                       fragmentType: "page.qobuzlanding.playlists.qobuz_artists",
                                       logPrefix: "Qobuz playlists artists",
                                       fetcher: qobuz => GetPlaylistsQobuzArtistsAsync(qobuz, 0, 18, filter_genre_ids));
        }

        /// <summary>
        /// A playlist in the events and media row with no Genres disappears from it whenever any
        /// filter id is set.
        /// </summary>
        private static PageItem BuildPlaylistsEventsAndMedia(Context cx, BrowseSettings settings, IList<string> filter_genre_ids)
        {
            return BuildPlaylistsFragment(cx, settings, filter_genre_ids,
                                       fragmentType: "page.qobuzlanding.playlists.events_and_media",
                                       logPrefix: "Qobuz playlists events and media",
                                       fetcher: qobuz => GetPlaylistsEventsAndMediaAsync(qobuz, 0, 18, filter_genre_ids));
        }

        /// <summary>
        /// The fragment type says hifi_audio_partners while the View All key is hifiPartners. Both
        /// reach GetPlaylistsHiFiPartnersAsync.
        /// </summary>
        private static PageItem BuildPlaylistsHiFiPartners(Context cx, BrowseSettings settings, IList<string> filter_genre_ids)
        {
            return BuildPlaylistsFragment(cx, settings, filter_genre_ids,
                                       fragmentType: "page.qobuzlanding.playlists.hifi_audio_partners",
                                       logPrefix: "Qobuz playlists hifi partners",
                                       fetcher: qobuz => GetPlaylistsHiFiPartnersAsync(qobuz, 0, 18, filter_genre_ids));
        }
        
        /// <summary>
        /// Taste rows reuse the album fragment, so, like the new-release album rows, they rely on
        /// the server call for any genre filtering.
        /// </summary>
        private static Builder BuildTasteIdealDiscography(Context cx, BrowseSettings settings, IList<string> filter_genre_ids)
        {
            return BuildAlbumsFragment(cx, settings, filter_genre_ids,
                                       fragmentType: "page.qobuzlanding.taste.ideal_discography",
                                       logPrefix: "Qobuz taste ideal discography",
                                       fetcher: (qobuz, a) => GetTasteIdealDiscographyAsync(qobuz, 0, 18, a));
        }

        /// <summary>
        /// If the server returns nothing for the qobuzissimes row, the row is an explicit empty
        /// "albums" list rather than an Empty item.
        /// </summary>
        private static Builder BuildTasteQobuzissimes(Context cx, BrowseSettings settings, IList<string> filter_genre_ids)
        {
            return BuildAlbumsFragment(cx, settings, filter_genre_ids,
                                       fragmentType: "page.qobuzlanding.taste.qobuzissimes",
                                       logPrefix: "Qobuz taste qobuzissimes",
                                       fetcher: (qobuz, a) => GetTasteQobuzissimesAsync(qobuz, 0, 18, a));
        }
		
        /// <summary>
        /// The fragment type contains ".my_qobuz.", so BuildPlaylistsFragment skips its local
        /// filter, and GetMyPlaylistsAsync takes no genre list either. This row is therefore never
        /// filtered.
        /// </summary>
        private static PageItem BuildMyPlaylists(Context cx, BrowseSettings settings, IList<string> filter_genre_ids)
        {
            return BuildPlaylistsFragment(cx, settings, filter_genre_ids,
                                       fragmentType: "page.qobuzlanding.my_qobuz.my_playlists",
                                       logPrefix: "Qobuz my playlists",
                                       fetcher: qobuz => GetMyPlaylistsAsync(qobuz, 0, 18));
        }
		
        /// <summary>
        /// Up to 18 favourite artists are requested from offset 0. The performer fragment sends
        /// full performer objects rather than ids.
        /// </summary>
        private static PageItem BuildMyFavoriteArtists(Context cx, BrowseSettings settings, IList<string> filter_genre_ids)
        {
            // The performers fragment takes no genre list, so favourite artists are never
            // filtered.
            return BuildPerformersFragment(cx, settings,
                                       fragmentType: "page.qobuzlanding.my_qobuz.favorite_artists",
                                       logPrefix: "Qobuz my favorite artists",
                                       fetcher: qobuz => GetMyFavoriteArtistsAsync(qobuz, 0, 18));
        }
		
        /// <summary>
        /// Up to 18 favourite albums are requested. BuildAlbumsFragment still copies the filter
        /// list before this lambda drops it.
        /// </summary>
        private static Builder BuildMyFavoriteAlbums(Context cx, BrowseSettings settings, IList<string> filter_genre_ids)
        {
            // The genre list reaches this fetcher as its second argument but is discarded.
            return BuildAlbumsFragment(cx, settings, filter_genre_ids,
                                       fragmentType: "page.qobuzlanding.my_qobuz.favorite_albums",
                                       logPrefix: "Qobuz my favorite albums",
                                       fetcher: (qobuz, a) => GetMyFavoriteAlbumsAsync(qobuz, 0, 18));
        }

        /// <summary>
        /// Only 5 favourite tracks are requested, fewer than the 18 used by every other landing
        /// row.
        /// </summary>
        private static Builder BuildMyFavoriteTracks(Context cx, BrowseSettings settings, IList<string> filter_genre_ids)
        {
            // BuildTracksFragment skips its genre filter for ".my_qobuz." fragment types, so this
            // row is never filtered.
            return BuildTracksFragment(cx, settings, filter_genre_ids,
                                       fragmentType: "page.qobuzlanding.my_qobuz.favorite_tracks",
                                       logPrefix: "Qobuz my favorite tracks",
                                       fetcher: qobuz => GetMyFavoriteTracksAsync(qobuz, 0, 5));
        }
        
        // strives to return our "standard" usable qobuz listing page item given the fragmentType and associated parameters.
        internal static PageItem BuildPlaylistsFragment(Context cx, BrowseSettings settings, IList<string> filter_genre_ids,
                                       string fragmentType, string logPrefix,
                                       Func<Qobuz, Task<Result<PartialList<Playlist>>>> fetcher)
        {
            // The delegate has four outcomes. A missing service or any exception gives an Empty
            // without a result. A failed or null-items result gives an Empty with the result. No
            // playlists after filtering gives an explicit empty list. Otherwise the row is a Group
            // holding one Json of playlists.
            return new Builder(
                    async () =>
                    {
                        // Qobuz is reached by casting Api to the concrete Broker type, unlike the
                        // null-conditional access the View All pagers use.
                        var qobuz = ((Zalsabex.Broker.Api.Broker)cx.Api).Qobuz;
                        if (qobuz == null)
                        {
                            // This builder logs nothing for a missing service, unlike the
                            // performer, album and track builders.
                            return new Empty(fragmentType);
                        }

                        try
                        {
                            // Anything the fetcher throws, including an exception set on the
                            // wrapper's task, is caught by the outer catch and becomes a plain
                            // Empty.
                            var result = await fetcher(qobuz);

                            if (!result.IsSuccess)
                            {
                                // Both the status and the error text are logged, and the Empty
                                // keeps the result so its status travels with the row item.
                                Log.WriteWarning($"{logPrefix} fragment-build-exception status={result.Status} error={result.ErrorText}");
                                return new Empty(fragmentType, result: result);
                            }

                            var playlists = result.Value?.Items;
                            // Success with null Items is treated like a failure here, not as an
                            // empty list.
                            if (playlists == null)
                            {
                                Log.WriteWarning(logPrefix + " request returned null items despite success");
                                return new Empty(fragmentType, result: result);
                            }

                            // Null entries are removed once here, and every later step works on
                            // usable.
                            var usable = playlists.Where(p => p != null).ToList();

                            try
                            {
                                var idx = 0;
                                var ids = new List<string>();
                                
                                foreach (var p in usable)
                                {
                                    var searchablePlaylistId = p == null ? "<null>" : p.PlaylistId.SooidToApi();
                                    ids.Add(searchablePlaylistId);
                                    var src = p != null ? p.Source.ToString() : "<null>";
                                    var genres = (p != null && p.Genres != null) ? string.Join(", ", p.Genres) : "<null>";
                                    
                                    idx++;
                                }
                                
                            }
                            catch (Exception ex)
                            {
                                Log.WriteWarning($"{logPrefix} failed while logging playlist details: {ex}");
                            }
                            
                            // A null filter is treated as an empty one, which disables the local
                            // filter.
                            var normalizedIds = filter_genre_ids ?? new List<string>();

                            // Fragment types containing ".my_qobuz.", "page.home." or
                            // "page.searchlanding." are exempt from local genre filtering. Every
                            // other playlist row is narrowed to playlists that share at least one
                            // genre with the filter.
                            if (!(fragmentType ?? "").Contains(".my_qobuz."))
                            {
                                if (!(fragmentType ?? "").Contains("page.home."))
                                {
                                    // String.Contains is ordinal and case-sensitive, so a marker
                                    // spelled with different case, such as "Page.Home.", does not
                                    // exempt a row.
                                    if (!(fragmentType ?? "").Contains("page.searchlanding."))
                                    {
                                        // The ids are not trimmed or cleaned here. They arrive as
                                        // Build normalised them, and ids passed in by any other
                                        // caller are compared exactly as given.
                                        if (normalizedIds.Count > 0)
                                        {
                                            // Genre matching is case-insensitive. A playlist with
                                            // null Genres matches nothing and is dropped whenever
                                            // a filter is set.
                                            var genresFilter = new HashSet<string>(normalizedIds, StringComparer.OrdinalIgnoreCase);
                                            
                                            var beforeList = usable.Select(p => p != null ? p.PlaylistId.SooidToApi() : "<null>").ToList();
                                            // Example: the filter ["12","30"] applied to playlists
                                            // whose Genres are ["30"], null and ["5"] keeps only
                                            // the first.
                                            usable = usable.Where(
                                                    p => (p?.Genres ?? Enumerable.Empty<string>())
                                                        .Any(genresFilter.Contains)).ToList();
                                                        
                                            var afterList = usable.Select(p => p != null ? p.PlaylistId.SooidToApi() : "<null>").ToList();
                                                                  

                                        }
                                    }
                                }
                            }
                            
                            // This check runs after the genre filter, so a row can be empty even
                            // though the server returned playlists.
                            if (usable.Count == 0)
                            {
                                // This branch is reached when the server sent nothing, when it
                                // sent only nulls, and when the genre filter removed every
                                // playlist.
                                Log.WriteWarning(logPrefix + " request yielded zero usable playlists");

                                try
                                {
                                    var debugEmpty = new JDictionary
                                    {
                                        {
                                            "raw_playlist_ids",
                                            playlists.Select(p => p != null ? p.PlaylistId.SooidToApi() : "<null>").AsJList()
                                        },
                                        { "raw_count", playlists.Count }
                                    };
                                }
                                catch (Exception ex)
                                {
                                    Log.WriteWarning($"{logPrefix} failed building debug-empty payload: {ex}");
                                }

                                // Return a defined-empty Json payload so clients can
                                // render an explicit "nothing available" state instead
                                // of a generic error.
                                try
                                {
                                    var empty = new JDictionary
                                    {
                                        { "playlists", new JList() }
                                    };

                                    // The empty case is wrapped in a Group like the populated
                                    // case, so the client always receives the same shape for this
                                    // fragment type.
                                    return new Group(new PageItem[]
                                    {
                                        new Json(fragmentType, empty)
                                    });
                                }
                                catch (Exception ex)
                                {
                                    Log.WriteWarning($"{logPrefix} failed while building explicit-empty payload: {ex}");
                                    // If building the empty payload throws, the row falls back to
                                    // an Empty that carries the successful result.
                                    return new Empty(fragmentType, result: result);
                                }
                            }
                            
                            {
                                var first = usable.FirstOrDefault();
                                var first_id = first != null ? first.PlaylistId.SooidToApi() : "<null>";
                            }

                            try
                            {
                                // Shape the usable playlists for the client using the shared
                                // PlaylistToApi helper, wrapped in a Group/Json page item.
                                var playlistsApiDict = new JDictionary
                                {
                                    { "playlists", usable.Select(p => p.PlaylistToApi()).AsJList() }
                                };

                                // The populated row is a Group with a single Json. Unlike the
                                // album and track rows, no metadata objects are added alongside
                                // it.
                                return new Group(new PageItem[]
                                {
                                    new Json(fragmentType, playlistsApiDict)
                                });
                            }
                            catch (Exception ex)
                            {
                                Log.WriteWarning($"{logPrefix} failed while building payload: {ex}: {ex.Message}");
                                // A throw from PlaylistToApi on any one playlist drops the whole
                                // row to an Empty, not just that entry.
                                return new Empty(fragmentType, result: result);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Only the exception type and message are logged here, not the stack
                            // trace.
                            Log.WriteWarning($"{logPrefix} threw exception: {ex.GetType().Name} message={ex.Message}");
                            return new Empty(fragmentType);
                        }
                    }
                );
        }
        
        // API-call helpers for playlists
        // (bridge the threads of the callback-based API with the async "world" used by the existing code):


        /// <summary>
        /// Returns the new-release playlists, optionally filtered by genre.
        /// </summary>
        private static async Task<Result<PartialList<Playlist>>> GetNewReleasesPlaylistsAsync(Qobuz qobuz,
            int offset, int count, IList<string> filter_genre_ids = null)
        {
            // The body is the same as GetPlaylistsNewReleasesAsync: both call GetNewPlaylists with
            // a null list replaced by an empty one.
            var tcs = new TaskCompletionSource<Result<PartialList<Playlist>>>(
                                    TaskCreationOptions.RunContinuationsAsynchronously);

            try
            {
                // A null genre list is replaced with an empty list before the call.
                qobuz.GetNewPlaylists(offset, count, filter_genre_ids ?? new List<string>(),
                                      res => tcs.TrySetResult(res));
            }
            catch (Exception ex)
            {
                // A synchronous throw from the Qobuz call is stored on the task, so the await
                // below rethrows that same exception to the caller.
                tcs.TrySetException(ex);
            }

            // The task completes only when the callback runs or the call throws synchronously.
            // Unlike BuildGenres, no timeout is applied here.
            return await tcs.Task;
        }

        /// <summary>
        /// The album wrappers pass filter_genre_ids through unchanged, so callers must not pass
        /// null. Every caller in this file passes a non-null list.
        /// </summary>
        private static async Task<Result<PartialList<AlbumLite>>> GetGrandSelectionAlbumsAsync(Qobuz qobuz,
                    int offset, int count, List<string> filter_genre_ids)
        {
            // The landing row calls this with offset 0 and count 18. The grandSelection View All
            // entry calls it with offset 0 and count 100.
            var tcs = new TaskCompletionSource<Result<PartialList<AlbumLite>>>(
                                        TaskCreationOptions.RunContinuationsAsynchronously);

            try
            {
                // Because the result is set with TrySetResult, only the first callback counts. A
                // later invocation returns false and is ignored.
                qobuz.GetNewAlbums(offset, count, filter_genre_ids,
                                      res => tcs.TrySetResult(res));
            }
            catch (Exception ex)
            {
                tcs.TrySetException(ex);
            }

            return await tcs.Task;
        }
        /// <summary>
        /// This mirrors GetGrandSelectionAlbumsAsync but calls GetStillTrendingAlbums instead of
        /// GetNewAlbums.
        /// </summary>
        private static async Task<Result<PartialList<AlbumLite>>> GetStillTrendingAlbumsAsync(Qobuz qobuz,
                    int offset, int count, List<string> filter_genre_ids)
        {
            var tcs = new TaskCompletionSource<Result<PartialList<AlbumLite>>>(
                                        TaskCreationOptions.RunContinuationsAsynchronously);

            try
            {
                qobuz.GetStillTrendingAlbums(offset, count, filter_genre_ids,
                                      res => tcs.TrySetResult(res));
            }
            catch (Exception ex)
            {
                tcs.TrySetException(ex);
            }

            return await tcs.Task;
        }
        
        /// <summary>
        /// This has the same bridge shape as the other album wrappers and is backed by
        /// GetPressAwardsAlbums.
        /// </summary>
        private static async Task<Result<PartialList<AlbumLite>>> GetPressAwardsAlbumsAsync(Qobuz qobuz,
                    int offset, int count, List<string> filter_genre_ids)
        {
            var tcs = new TaskCompletionSource<Result<PartialList<AlbumLite>>>(
                                        TaskCreationOptions.RunContinuationsAsynchronously);

            try
            {
                qobuz.GetPressAwardsAlbums(offset, count, filter_genre_ids,
                                      res => tcs.TrySetResult(res));
            }
            catch (Exception ex)
            {
                tcs.TrySetException(ex);
            }

            return await tcs.Task;
        }
        
        /// <summary>
        /// This is the top-albums bridge. It is shared by the landing row and the topAlbums View
        /// All entry.
        /// </summary>
        private static async Task<Result<PartialList<AlbumLite>>> GetTopAlbumsOnQobuzAsync(Qobuz qobuz,
                    int offset, int count, List<string> filter_genre_ids)
        {
            var tcs = new TaskCompletionSource<Result<PartialList<AlbumLite>>>(
                                        TaskCreationOptions.RunContinuationsAsynchronously);

            try
            {
                qobuz.GetTopAlbums(offset, count, filter_genre_ids,
                                      res => tcs.TrySetResult(res));
            }
            catch (Exception ex)
            {
                tcs.TrySetException(ex);
            }

            return await tcs.Task;
        }

        /// <summary>
        /// The playlist wrappers default filter_genre_ids to null and replace it with an empty list
        /// before calling Qobuz.
        /// </summary>
        private static async Task<Result<PartialList<Playlist>>> GetPlaylistsNewReleasesAsync(Qobuz qobuz,
                    int offset, int count, IList<string> filter_genre_ids = null)
        {
            // The newReleases View All entry, the landing row and GetFeaturedPlaylistsAsync all
            // end here. The last leaves the ids null, so an empty list is sent.
            var tcs = new TaskCompletionSource<Result<PartialList<Playlist>>>(
                                        TaskCreationOptions.RunContinuationsAsynchronously);

            try
            {
                // A null filter gets a fresh empty list on each call, so no list instance is
                // shared between requests.
                qobuz.GetNewPlaylists(offset, count, filter_genre_ids ?? new List<string>(), res => tcs.TrySetResult(res));
            }
            catch (Exception ex)
            {
                tcs.TrySetException(ex);
            }

            return await tcs.Task;
        }

        /// <summary>
        /// This is the focus playlists bridge. As in the other playlist wrappers, a null genre list
        /// becomes an empty one before the call.
        /// </summary>
        private static async Task<Result<PartialList<Playlist>>> GetPlaylistsFocusAsync(Qobuz qobuz,
                    int offset, int count, IList<string> filter_genre_ids = null)
        {
            var tcs = new TaskCompletionSource<Result<PartialList<Playlist>>>(
                                        TaskCreationOptions.RunContinuationsAsynchronously);

            try
            {
                qobuz.GetFocusPlaylists(offset, count, filter_genre_ids ?? new List<string>(), res => tcs.TrySetResult(res));
            }
            catch (Exception ex)
            {
                tcs.TrySetException(ex);
            }

            return await tcs.Task;
        }

        /// <summary>
        /// This bridge is backed by GetListeningWithPlaylists. It is used by both the landing row
        /// and the listeningWith View All entry.
        /// </summary>
        private static async Task<Result<PartialList<Playlist>>> GetPlaylistsListeningWithAsync(Qobuz qobuz,
                    int offset, int count, IList<string> filter_genre_ids = null)
        {
            var tcs = new TaskCompletionSource<Result<PartialList<Playlist>>>(
                                        TaskCreationOptions.RunContinuationsAsynchronously);

            try
            {
                qobuz.GetListeningWithPlaylists(offset, count, filter_genre_ids ?? new List<string>(), res => tcs.TrySetResult(res));
            }
            catch (Exception ex)
            {
                tcs.TrySetException(ex);
            }

            return await tcs.Task;
        }

        /// <summary>
        /// This bridge is backed by GetLabelStoriesPlaylists. Its result is filtered locally by the
        /// caller, not here.
        /// </summary>
        private static async Task<Result<PartialList<Playlist>>> GetPlaylistsLabelStoriesAsync(Qobuz qobuz,
                    int offset, int count, IList<string> filter_genre_ids = null)
        {
            var tcs = new TaskCompletionSource<Result<PartialList<Playlist>>>(
                                        TaskCreationOptions.RunContinuationsAsynchronously);

            try
            {
                qobuz.GetLabelStoriesPlaylists(offset, count, filter_genre_ids ?? new List<string>(), res => tcs.TrySetResult(res));
            }
            catch (Exception ex)
            {
                tcs.TrySetException(ex);
            }

            return await tcs.Task;
        }

        /// <summary>
        /// This bridge is backed by GetMoodPlaylists. A synchronous throw surfaces as an exception
        /// when its task is awaited.
        /// </summary>
        private static async Task<Result<PartialList<Playlist>>> GetPlaylistsMoodsAsync(Qobuz qobuz,
                    int offset, int count, IList<string> filter_genre_ids = null)
        {
            var tcs = new TaskCompletionSource<Result<PartialList<Playlist>>>(
                                        TaskCreationOptions.RunContinuationsAsynchronously);

            try
            {
                qobuz.GetMoodPlaylists(offset, count, filter_genre_ids ?? new List<string>(), res => tcs.TrySetResult(res));
            }
            catch (Exception ex)
            {
                tcs.TrySetException(ex);
            }

            return await tcs.Task;
        }

        /// <summary>
        /// This bridge is backed by GetArtistPlaylists. It serves the qobuzArtists key and the
        /// qobuz_artists landing row.
        /// </summary>
        private static async Task<Result<PartialList<Playlist>>> GetPlaylistsQobuzArtistsAsync(Qobuz qobuz,
                    int offset, int count, IList<string> filter_genre_ids = null)
        {
            var tcs = new TaskCompletionSource<Result<PartialList<Playlist>>>(
                                        TaskCreationOptions.RunContinuationsAsynchronously);

            try
            {
                qobuz.GetArtistPlaylists(offset, count, filter_genre_ids ?? new List<string>(), res => tcs.TrySetResult(res));
            }
            catch (Exception ex)
            {
                tcs.TrySetException(ex);
            }

            return await tcs.Task;
        }

        /// <summary>
        /// This bridge is backed by GetEventPlaylists. It serves the eventsAndMedia key and the
        /// events_and_media landing row.
        /// </summary>
        private static async Task<Result<PartialList<Playlist>>> GetPlaylistsEventsAndMediaAsync(Qobuz qobuz,
                    int offset, int count, IList<string> filter_genre_ids = null)
        {
            var tcs = new TaskCompletionSource<Result<PartialList<Playlist>>>(
                                        TaskCreationOptions.RunContinuationsAsynchronously);

            try
            {
                qobuz.GetEventPlaylists(offset, count, filter_genre_ids ?? new List<string>(), res => tcs.TrySetResult(res));
            }
            catch (Exception ex)
            {
                tcs.TrySetException(ex);
            }

            return await tcs.Task;
        }

        /// <summary>
        /// This bridge is backed by GetHiFiAudioPartnerPlaylists. It serves the hifiPartners key
        /// and the hifi_audio_partners landing row.
        /// </summary>
        private static async Task<Result<PartialList<Playlist>>> GetPlaylistsHiFiPartnersAsync(Qobuz qobuz,
                    int offset, int count, IList<string> filter_genre_ids = null)
        {
            var tcs = new TaskCompletionSource<Result<PartialList<Playlist>>>(
                                        TaskCreationOptions.RunContinuationsAsynchronously);

            try
            {
                qobuz.GetHiFiAudioPartnerPlaylists(offset, count, filter_genre_ids ?? new List<string>(), res => tcs.TrySetResult(res));
            }
            catch (Exception ex)
            {
                tcs.TrySetException(ex);
            }

            return await tcs.Task;
        }
        
        /// <summary>
        /// Like the other album wrappers, this one passes the List&lt;string&gt; straight to
        /// GetIdealDiscographyAlbums without replacing a null.
        /// </summary>
        private static async Task<Result<PartialList<AlbumLite>>> GetTasteIdealDiscographyAsync(Qobuz qobuz,
                    int offset, int count, List<string> filter_genre_ids)
        {
            var tcs = new TaskCompletionSource<Result<PartialList<AlbumLite>>>(
                                        TaskCreationOptions.RunContinuationsAsynchronously);

            try
            {
                qobuz.GetIdealDiscographyAlbums(offset, count, filter_genre_ids,
                                      res => tcs.TrySetResult(res));
            }
            catch (Exception ex)
            {
                tcs.TrySetException(ex);
            }

            return await tcs.Task;
        }

        /// <summary>
        /// This is the qobuzissimes bridge. It serves the taste row, which requests 18 albums, and
        /// the View All entry, which requests 100.
        /// </summary>
        private static async Task<Result<PartialList<AlbumLite>>> GetTasteQobuzissimesAsync(Qobuz qobuz,
                    int offset, int count, List<string> filter_genre_ids)
        {
            var tcs = new TaskCompletionSource<Result<PartialList<AlbumLite>>>(
                                        TaskCreationOptions.RunContinuationsAsynchronously);

            try
            {
                qobuz.GetQobuzissimesAlbums(offset, count, filter_genre_ids,
                                      res => tcs.TrySetResult(res));
            }
            catch (Exception ex)
            {
                tcs.TrySetException(ex);
            }

            return await tcs.Task;
        }

        /// <summary>
        /// The user's own playlists are fetched by offset and count only, with no genre parameter.
        /// </summary>
        private static async Task<Result<PartialList<Playlist>>> GetMyPlaylistsAsync(Qobuz qobuz,
                    int offset, int count)
        {
            // No genre list is passed to GetMyPlaylists, so server-side filtering cannot apply to
            // the user's playlists.
            var tcs = new TaskCompletionSource<Result<PartialList<Playlist>>>(
                                        TaskCreationOptions.RunContinuationsAsynchronously);

            try
            {
                qobuz.GetMyPlaylists(offset, count, res => tcs.TrySetResult(res));
            }
            catch (Exception ex)
            {
                tcs.TrySetException(ex);
            }

            return await tcs.Task;
        }

        /// <summary>
        /// Favourite artists take only offset and count. With the landing row's values of 0 and 18,
        /// up to 18 performers come back.
        /// </summary>
        private static async Task<Result<PartialList<PerformerLite>>> GetMyFavoriteArtistsAsync(Qobuz qobuz,
                    int offset, int count)
        {
            var tcs = new TaskCompletionSource<Result<PartialList<PerformerLite>>>(
                                        TaskCreationOptions.RunContinuationsAsynchronously);

            try
            {
                qobuz.GetFavoriteArtists(offset, count, res => tcs.TrySetResult(res));
            }
            catch (Exception ex)
            {
                tcs.TrySetException(ex);
            }

            return await tcs.Task;
        }

        /// <summary>
        /// This builds a performer row with the same outcomes as the playlist row. Failure or null
        /// items give an Empty that carries the result. Zero performers give an explicit empty
        /// "artists" JSON.
        /// </summary>
        internal static PageItem BuildPerformersFragment(Context cx, BrowseSettings settings, string fragmentType, string logPrefix,
                                       Func<Qobuz, Task<Result<PartialList<PerformerLite>>>> fetcher)
        {
            // Unlike the playlist builder, every exit here is logged, including the
            // missing-service case.
            return new Builder(
                    async () =>
                    {
                        var qobuz = ((Zalsabex.Broker.Api.Broker)cx.Api).Qobuz;
                        if (qobuz == null)
                        {
                            Log.WriteWarning(logPrefix + " request aborted: Qobuz service unavailable");
                            return new Empty(fragmentType);
                        }

                        try
                        {
                            // This builder has no genre filter. Apart from dropping nulls, the
                            // fetcher's items are used as returned.
                            var result = await fetcher(qobuz);

                            if (!result.IsSuccess)
                            {
                                Log.WriteWarning($"{logPrefix} request failed with status={result.Status}");
                                return new Empty(fragmentType, result: result);
                            }

                            var performers = result.Value?.Items;
                            if (performers == null)
                            {
                                Log.WriteWarning(logPrefix + " request returned null items despite success");
                                return new Empty(fragmentType, result: result);
                            }

                            var usable = performers.Where(p => p != null).ToList();

                            // Example: Items [null, null] pass the null-items check but leave
                            // usable empty, which gives the explicit empty "artists" list.
                            if (usable.Count == 0)
                            {
                                Log.WriteWarning(logPrefix + " request yielded zero usable performers; returning empty payload to client");

                                try
                                {
                                    var empty = new JDictionary
                                    {
                                        { "artists", new JList() }
                                    };

                                    return new Group(new PageItem[]
                                    {
                                        new Json(fragmentType, empty)
                                    });
                                }
                                catch (Exception ex)
                                {
                                    Log.WriteWarning($"{logPrefix} failed while building empty payload: {ex}");
                                    return new Empty(fragmentType, result: result);
                                }
                            }

                            try
                            {
                                // PerformerLiteToApi receives the context and settings. A throw
                                // for any one performer drops the whole row to an Empty.
                                var performersApiDict = new JDictionary
                                {
                                    { "artists", usable.Select(p => p.PerformerLiteToApi(cx, settings)).AsJList() }
                                };

                                // As with playlists, the populated Group holds only the Json, with
                                // no metadata objects.
                                return new Group(new PageItem[]
                                {
                                    new Json(fragmentType, performersApiDict)
                                });
                            }
                            catch (Exception ex)
                            {
                                Log.WriteWarning($"{logPrefix} failed while building payload: {ex}: {ex.Message}");
                                return new Empty(fragmentType, result: result);
                            }
                        }
                        catch (Exception ex)
                        {
                            // This catch logs the full exception text, then its type name and
                            // message again.
                            Log.WriteWarning($"{logPrefix} threw exception: {ex}: {ex.GetType().Name} message={ex.Message}");
                            return new Empty(fragmentType);
                        }
                    }
                );
        }
		
        private static async Task<Result<PartialList<AlbumLite>>> GetMyFavoriteAlbumsAsync(Qobuz qobuz,
                    int offset, int count)
        {
            var tcs = new TaskCompletionSource<Result<PartialList<AlbumLite>>>(
                                        TaskCreationOptions.RunContinuationsAsynchronously);

            try
            {
                qobuz.GetFavoriteAlbums(offset, count, res => tcs.TrySetResult(res));
            }
            catch (Exception ex)
            {
                tcs.TrySetException(ex);
            }

            return await tcs.Task;
        }

        /// <summary>
        /// Favourite tracks are fetched by offset and count only. Any genre filtering for tracks
        /// happens afterwards in BuildTracksFragment.
        /// </summary>
        private static async Task<Result<PartialList<TrackLite>>> GetMyFavoriteTracksAsync(Qobuz qobuz,
                    int offset, int count)
        {
            var tcs = new TaskCompletionSource<Result<PartialList<TrackLite>>>(
                                        TaskCreationOptions.RunContinuationsAsynchronously);

            try
            {
                qobuz.GetFavoriteTracks(offset, count, res => tcs.TrySetResult(res));
            }
            catch (Exception ex)
            {
                tcs.TrySetException(ex);
            }

            return await tcs.Task;
        }
		
        /// <summary>
        /// This builds an album row. Any genre filtering depends on the fetcher, since no local
        /// filter is applied here. A populated row is a Group of metadata objects followed by the
        /// id Json.
        /// </summary>
        private static Builder BuildAlbumsFragment(Context cx, BrowseSettings settings, IList<string> filter_genre_ids,
                                       string fragmentType, string logPrefix,
                                       Func<Qobuz, List<string>, Task<Result<PartialList<AlbumLite>>>> fetcher)
        {
            // The delegate never filters albums itself. Whatever the fetcher returns, minus nulls,
            // is what the row shows.
            return new Builder(
                    async () =>
                    {
                        var qobuz = ((Zalsabex.Broker.Api.Broker)cx.Api).Qobuz;
                        if (qobuz == null)
                        {
                            Log.WriteWarning("10827 " + logPrefix + " request aborted: Qobuz service unavailable");
                            return new Empty(fragmentType);
                        }

                        // A null filter becomes an empty list, so the fetcher always receives a
                        // list, and the album wrappers, which pass it straight on, never get null
                        // from this path.
                        var normalizedIds = filter_genre_ids ?? new List<string>();

                        try
                        {
                            // ToList gives the fetcher its own List<string>, which also meets the
                            // List-typed parameter of the album wrappers.
                            var result = await fetcher(qobuz, normalizedIds.ToList());

                            if (!result.IsSuccess)
                            {
                                Log.WriteWarning($"{logPrefix} request failed with status={result.Status}");
                                return new Empty(fragmentType, result: result);
                            }

                            // Null Items is treated as a failure and gives an Empty with the
                            // result, while an empty list goes on to the explicit empty payload
                            // below.
                            var albums = result.Value?.Items;
                            if (albums == null)
                            {
                                Log.WriteWarning(logPrefix + " request returned null items despite success");
                                return new Empty(fragmentType, result: result);
                            }

                            // Example: Items [a1, null] give usable [a1] and an "albums" list with
                            // one id.
                            var usable = albums.Where(a => a != null).ToList();

                            // The empty album payload carries no metadata objects, only the Json
                            // with an empty list.
                            if (usable.Count == 0)
                            {
                                Log.WriteWarning(logPrefix + " request yielded zero usable albums");

                                try
                                {
                                    var empty = new JDictionary
                                    {
                                        { "albums", new JList() }
                                    };

                                    // The empty case returns a Group holding only the Json. The
                                    // populated case below puts the metadata objects first.
                                    return new Group(new PageItem[]
                                    {
                                        new Json(fragmentType, empty)
                                    });
                                }
                                catch (Exception ex)
                                {
                                    Log.WriteWarning($"{logPrefix} failed while building explicit-empty albums payload: {ex}");
                                    return new Empty(fragmentType, result: result);
                                }
                            }

                            try
                            {
                                // The "albums" list holds only the ids from AlbumIdToApi. The
                                // album details come from the metadata objects in the same Group.
                                var albumsApiDict = new JDictionary
                                {
                                    { "albums", usable.Select(a => a.AlbumIdToApi()).AsJList() }
                                };

                                // Pair the id-echo dict with the API metadata objects
                                // for the album rows.
                                return new Group(new PageItem[]
                                {
                                    usable.ToApiMetadataObjects(cx, settings, Priority.Default),
                                    new Json(fragmentType, albumsApiDict)
                                });
                            }
                            catch (Exception ex)
                            {
                                // A throw from AlbumIdToApi or from ToApiMetadataObjects gives an
                                // Empty that carries the successful result.
                                Log.WriteWarning($"{logPrefix} failed while building payload: {ex}");
                                return new Empty(fragmentType, result: result);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Exceptions from the fetch itself land here and give an Empty without
                            // a result, unlike the payload failures above.
                            Log.WriteWarning($"{logPrefix} threw exception: {ex}");
                            return new Empty(fragmentType);
                        }
                    }
                );
        }

        /// <summary>
        /// This builds a track row. Fragment types other than ".my_qobuz.", "page.home." and
        /// "page.searchlanding." are filtered on each track's album genres.
        /// </summary>
        private static Builder BuildTracksFragment(Context cx, BrowseSettings settings, IList<string> filter_genre_ids,
                                       string fragmentType, string logPrefix,
                                       Func<Qobuz, Task<Result<PartialList<TrackLite>>>> fetcher)
        {
            // Inside the delegate the steps run in this order: service check, fetch, status and
            // null-items checks, null removal, optional genre filter, then the empty or populated
            // payload.
            return new Builder(
                    async () =>
                    {
                        var qobuz = ((Zalsabex.Broker.Api.Broker)cx.Api).Qobuz;
                        if (qobuz == null)
                        {
                            Log.WriteWarning(logPrefix + " request aborted: Qobuz service unavailable");
                            return new Empty(fragmentType);
                        }

                        try
                        {
                            // The fetcher takes only the service, so filter_genre_ids never
                            // reaches the server for tracks and all track filtering is local.
                            var result = await fetcher(qobuz);

                            if (!result.IsSuccess)
                            {
                                Log.WriteWarning($"{logPrefix} request failed with status={result.Status}");
                                return new Empty(fragmentType, result: result);
                            }

                            var tracks = result.Value?.Items;
                            if (tracks == null)
                            {
                                Log.WriteWarning(logPrefix + " request returned null items despite success");
                                return new Empty(fragmentType, result: result);
                            }

                            // Nulls are dropped before filtering, so the filter lambda can read
                            // t.Album without a null check on t.
                            var usable = tracks.Where(t => t != null).ToList();

                            // A null filter becomes an empty list, which turns the local filter
                            // off.
                            var normalizedIds = filter_genre_ids ?? new List<string>();

                            // For the favorite_tracks row this first check already fails, so the
                            // filter below never runs on the landing page's only track row.
                            if (!(fragmentType ?? "").Contains(".my_qobuz."))
                            {
                                if (!(fragmentType ?? "").Contains("page.home."))
                                {
                                    if (!(fragmentType ?? "").Contains("page.searchlanding."))
                                    {
                                        if (normalizedIds.Count > 0)
                                        {
                                            // Example: the filter ["12"] keeps a track whose
                                            // Album.Genres is ["12"] and drops one whose
                                            // Album.Genres is ["7"].
                                            var genresFilter = new HashSet<string>(normalizedIds, StringComparer.OrdinalIgnoreCase);
                                            // A track whose Album or Album.Genres is null is
                                            // dropped whenever a genre filter is active.
                                            usable = usable.Where(
                                                t => (t.Album?.Genres ?? Enumerable.Empty<string>())
                                                    .Any(g => genresFilter.Contains(g))).ToList();
                                        }
                                    }
                                }
                            }

                            // The count is taken after filtering, so the filter can empty a row
                            // that the server filled.
                            if (usable.Count == 0)
                            {
                                Log.WriteWarning(logPrefix + " request yielded zero usable tracks");

                                try
                                {
                                    var empty = new JDictionary
                                    {
                                        { "tracks", new JList() }
                                    };

                                    return new Group(new PageItem[]
                                    {
                                        new Json(fragmentType, empty)
                                    });
                                }
                                catch (Exception ex)
                                {
                                    Log.WriteWarning($"{logPrefix} failed while building explicit-empty tracks payload: {ex}");
                                    return new Empty(fragmentType, result: result);
                                }
                            }

                            try
                            {
                                // The "tracks" list holds only the ids from TrackIdToApi. A throw
                                // while serialising any track drops the whole row to an Empty.
                                var tracksApiDict = new JDictionary
                                {
                                    { "tracks", usable.Select(t => t.TrackIdToApi()).AsJList() }
                                };

                                // The metadata for the usable tracks is sent alongside the id
                                // list, in the same order as the album row.
                                return new Group(new PageItem[]
                                {
                                    usable.ToApiMetadataObjects(cx, settings, Priority.Default),
                                    new Json(fragmentType, tracksApiDict)
                                });
                            }
                            catch (Exception ex)
                            {
                                Log.WriteWarning($"{logPrefix} failed while building payload: {ex}");
                                return new Empty(fragmentType, result: result);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Exceptions from the fetch land here, are logged in full, and give an
                            // Empty without a result.
                            Log.WriteWarning($"{logPrefix} threw exception: {ex}");
                            return new Empty(fragmentType);
                        }
                    }
                );
        }
    }
}
