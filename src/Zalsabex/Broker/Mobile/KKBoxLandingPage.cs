/*
 * Assembles the KKBox landing page for the mobile browse view and serves its view-all lists. Build
 * creates one deferred fragment per category. When a fragment's async body runs, it turns a
 * callback-style KKBox API call into a Task, drops null items, and produces either a JSON payload
 * or an Empty placeholder. Playlist fragments also poll each playlist's Images until they appear
 * or 30 seconds pass, and only then serialize. The public Fetch*Async methods look a category name
 * up in case-insensitive tables of page size and fetcher, run one request from offset 0, and
 * return a JDictionary under a single key, or null when the request cannot be served. The KKBox
 * client is read from cx.Api on every call rather than cached.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

using Base;
using Zalsabex;
using Zalsabex.JSONExtensions;
using Zalsabex.Logging;

using Zalsabex.Broker.Api;

namespace Zalsabex.Broker.Mobile
{
    using KKBox = Zalsabex.Broker.Api.KKBox;
    /// <summary>
    /// KKBox landing page handler for playlist, album, and track categories.
    /// Builds KKBox fragments and fetches items for specified categories using TaskCompletionSource patterns.
    /// </summary>
    public static class KKBoxLandingPage
    {
        /// <summary>
        /// Page sizes for view-all requests, one per category, paired with fetchers in the tables
        /// below. The landing previews use their own fixed sizes instead: 18 items, or 5 for
        /// favorite tracks.
        /// </summary>
        private const int FeaturedPlaylistsViewMoreCount = 100;
        private const int NewHitsPlaylistsViewMoreCount = 100;
        /// <summary>
        /// Sessions view-all asks for 20 items, unlike the 100 used by every other category.
        /// </summary>
        private const int SessionsPlaylistsViewMoreCount = 20;
        private const int GenrePlaylistsViewMoreCount = 100;
        private const int MoodPlaylistsViewMoreCount = 100;
        private const int BecauseYouListenedViewMoreCount = 100;
        private const int DailyPicksViewMoreCount = 100;
        private const int FavoritePlaylistsViewMoreCount = 100;
        private const int FavoriteAlbumsViewMoreCount = 100;
        private const int FavoriteTracksViewMoreCount = 100;
        /// <summary>
        /// Logger shared by every method here; messages carry the caller's logPrefix so output from
        /// different fragments can be told apart.
        /// </summary>
        private static Logger Log = new Logger("mobile/page/kkbox_landing", "roonmobiledebug");

        /// <summary>
        /// Playlist image polling checks each playlist every 250 ms, logs a progress line every 5 s
        /// of waiting, and gives up after 30 s. With these values, a playlist whose images never
        /// arrive is checked about 120 times and logs progress near 5, 10, 15, 20 and 25 s.
        /// </summary>
        private static readonly TimeSpan PlaylistImagePollInterval = TimeSpan.FromMilliseconds(250);
        private static readonly TimeSpan PlaylistImageProgressLogInterval = TimeSpan.FromSeconds(5);
        private static readonly TimeSpan PlaylistImageMaxWait = TimeSpan.FromSeconds(30);
        /// <summary>
        /// Maps a view-all category name to its page size and the wrapped API call. The comparer
        /// makes lookup case-insensitive, so "NewHits" and "newhits" both find the newHits entry. A
        /// name not listed here makes FetchPlaylistsAsync log a warning and return null.
        /// </summary>
        private static readonly Dictionary<string, (int Count, Func<KKBox, int, int, Task<Result<PartialList<Playlist>>>> Fetch)> PlaylistViewAllFetchers =
            new Dictionary<string, (int Count, Func<KKBox, int, int, Task<Result<PartialList<Playlist>>>> Fetch)>(StringComparer.OrdinalIgnoreCase)
        {
            { "becauseYouListened", (BecauseYouListenedViewMoreCount, (kkbox, offset, count) => GetBecauseYouListenedAsync(kkbox, offset, count)) },
            { "dailyPicks", (DailyPicksViewMoreCount, (kkbox, offset, count) => GetDailyPicksAsync(kkbox, offset, count)) },
            { "newHits", (NewHitsPlaylistsViewMoreCount, (kkbox, offset, count) => GetNewHitsPlaylistsAsync(kkbox, offset, count)) },
            { "sessions", (SessionsPlaylistsViewMoreCount, (kkbox, offset, count) => GetSessionPlaylistsAsync(kkbox, offset, count)) },
            { "featured", (FeaturedPlaylistsViewMoreCount, (kkbox, offset, count) => GetFeaturedPlaylistsAsync(kkbox, offset, count)) },
            { "genre", (GenrePlaylistsViewMoreCount, (kkbox, offset, count) => GetGenrePlaylistsAsync(kkbox, offset, count)) },
            { "mood", (MoodPlaylistsViewMoreCount, (kkbox, offset, count) => GetMoodPlaylistsAsync(kkbox, offset, count)) },
            { "favoritePlaylists", (FavoritePlaylistsViewMoreCount, (kkbox, offset, count) => GetFavoritePlaylistsAsync(kkbox, offset, count)) }
        };
        /// <summary>
        /// Holds a single category, so only "favoriteAlbums" resolves in FetchAlbumsAsync; any
        /// other name returns null.
        /// </summary>
        private static readonly Dictionary<string, (int Count, Func<KKBox, int, int, Task<Result<PartialList<AlbumLite>>>> Fetch)> AlbumViewAllFetchers =
            new Dictionary<string, (int Count, Func<KKBox, int, int, Task<Result<PartialList<AlbumLite>>>> Fetch)>(StringComparer.OrdinalIgnoreCase)
        {
            { "favoriteAlbums", (FavoriteAlbumsViewMoreCount, (kkbox, offset, count) => GetFavoriteAlbumsAsync(kkbox, offset, count)) }
        };
        /// <summary>
        /// Holds a single category, so only "favoriteTracks" resolves in FetchTracksAsync.
        /// </summary>
        private static readonly Dictionary<string, (int Count, Func<KKBox, int, int, Task<Result<PartialList<TrackLite>>>> Fetch)> TrackViewAllFetchers =
            new Dictionary<string, (int Count, Func<KKBox, int, int, Task<Result<PartialList<TrackLite>>>> Fetch)>(StringComparer.OrdinalIgnoreCase)
        {
            { "favoriteTracks", (FavoriteTracksViewMoreCount, (kkbox, offset, count) => GetFavoriteTracksAsync(kkbox, offset, count)) }
        };

        /// <summary>
        /// Build full KKBox landing page with all fragments.
        /// </summary>
        public static Page Build(Context cx, BrowseSettings settings)
        {
            Log.WriteInfo("KKBoxLanding");

            // The fragments are handed to Page in this array order. Each Build* call only passes
            // an async body to Builder; the KKBox client is read inside that body, not at this
            // point.
            return new Page(
                "page.kkboxlanding",
                new[]
                {
                    BuildNewHitsPlaylists(cx, settings),
                    BuildFeaturedPlaylists(cx, settings),
                    BuildSessionsPlaylists(cx, settings),
                    BuildGenrePlaylists(cx, settings),
                    BuildMoodPlaylists(cx, settings),
                    BuildBecauseYouListened(cx, settings),
                    BuildDailyPicks(cx, settings),
                    BuildFavoritePlaylists(cx, settings),
                    BuildFavoriteAlbums(cx, settings),
                    BuildFavoriteTracks(cx, settings)
                }
            );
        }

        /// <summary>
        /// Landing previews ask each source for the first 18 items from offset 0; view-all uses the
        /// larger counts from the tables instead.
        /// </summary>
        private static PageItem BuildNewHitsPlaylists(Context cx, BrowseSettings settings)
        {
            return BuildPlaylistsFragment(
                cx,
                settings,
                "page.kkboxlanding.new_hits_playlists",
                "KKBox new hits playlists",
                kkbox => GetNewHitsPlaylistsAsync(kkbox, 0, 18));
        }

        private static PageItem BuildFeaturedPlaylists(Context cx, BrowseSettings settings)
        {
            return BuildPlaylistsFragment(
                cx,
                settings,
                "page.kkboxlanding.featured_playlists",
                "KKBox featured playlists",
                kkbox => GetFeaturedPlaylistsAsync(kkbox, 0, 18));
        }

        private static PageItem BuildSessionsPlaylists(Context cx, BrowseSettings settings)
        {
            return BuildPlaylistsFragment(
                cx,
                settings,
                "page.kkboxlanding.sessions_playlists",
                "KKBox sessions playlists",
                kkbox => GetSessionPlaylistsAsync(kkbox, 0, 18));
        }

        private static PageItem BuildGenrePlaylists(Context cx, BrowseSettings settings)
        {
            return BuildPlaylistsFragment(
                cx,
                settings,
                "page.kkboxlanding.genre_playlists",
                "KKBox genre playlists",
                kkbox => GetGenrePlaylistsAsync(kkbox, 0, 18));
        }

        private static PageItem BuildMoodPlaylists(Context cx, BrowseSettings settings)
        {
            return BuildPlaylistsFragment(
                cx,
                settings,
                "page.kkboxlanding.mood_playlists",
                "KKBox mood playlists",
                kkbox => GetMoodPlaylistsAsync(kkbox, 0, 18));
        }

        private static PageItem BuildFavoritePlaylists(Context cx, BrowseSettings settings)
        {
            return BuildPlaylistsFragment(
                cx,
                settings,
                "page.kkboxlanding.favorite_playlists",
                "KKBox favorite playlists",
                kkbox => GetFavoritePlaylistsAsync(kkbox, 0, 18));
        }

        private static Builder BuildFavoriteAlbums(Context cx, BrowseSettings settings)
        {
            return BuildAlbumsFragment(
                cx,
                settings,
                "page.kkboxlanding.favorite_albums",
                "KKBox favorite albums",
                kkbox => GetFavoriteAlbumsAsync(kkbox, 0, 18));
        }

        /// <summary>
        /// The favorite tracks preview asks for 5 items, while every other landing fragment asks
        /// for 18.
        /// </summary>
        private static Builder BuildFavoriteTracks(Context cx, BrowseSettings settings)
        {
            return BuildTracksFragment(
                cx,
                settings,
                "page.kkboxlanding.favorite_tracks",
                "KKBox favorite tracks",
                kkbox => GetFavoriteTracksAsync(kkbox, 0, 5));
        }

        /// <summary>
        /// This section is filled by kkbox.GetRecommendedSeeds through GetBecauseYouListenedAsync.
        /// </summary>
        private static PageItem BuildBecauseYouListened(Context cx, BrowseSettings settings)
        {
            return BuildPlaylistsFragment(
                cx,
                settings,
                "page.kkboxlanding.because_you_listened_to",
                "KKBox because you listened to",
                kkbox => GetBecauseYouListenedAsync(kkbox, 0, 18));
        }

        /// <summary>
        /// This section is filled by kkbox.GetRadioCategories through GetDailyPicksAsync.
        /// </summary>
        private static PageItem BuildDailyPicks(Context cx, BrowseSettings settings)
        {
            return BuildPlaylistsFragment(
                cx,
                settings,
                "page.kkboxlanding.daily_picks_for_you",
                "KKBox daily picks",
                kkbox => GetDailyPicksAsync(kkbox, 0, 18));
        }

        /// <summary>
        /// Fetch playlists for the specified category (for View-all paging).
        /// </summary>
        public static async Task<JDictionary> FetchPlaylistsAsync(
            Context cx,
            string category,
            BrowseSettings settings)
        {
            // Null here means the request could not be served at all: no KKBox service, an unknown
            // category, a failed Result, or a thrown exception. A successful but empty answer
            // instead returns a dictionary with an empty playlists list, so callers can tell the
            // two cases apart.
            var kkbox = cx.Api.KKBox;
            if (kkbox == null)
            {
                return null;
            }

            // A null category becomes the empty string because Dictionary.TryGetValue throws
            // ArgumentNullException on a null key. The empty string matches no entry and takes the
            // unknown-category path.
            if (!PlaylistViewAllFetchers.TryGetValue(category ?? string.Empty, out var entry))
            {
                Log.WriteWarning("KKBOX playlists unknown category=" + category);
                return null;
            }

            try
            {
                // Always one request from offset 0, sized by the table entry; for example
                // "sessions" asks for 20 items and "featured" for 100. No later pages are
                // requested here.
                var result = await entry.Fetch(kkbox, 0, entry.Count);
                if (!result.IsSuccess)
                {
                    Log.WriteWarning($"KKBOX playlists request failed status={result.Status}");
                    return null;
                }

                // A null Value or null Items yields null here, which the next check treats like
                // zero items; null entries inside the list are dropped.
                var playlists = result.Value?.Items?
                    .Where(p => p != null)
                    .ToList();

                if (playlists == null || playlists.Count == 0)
                {
                    var empty = new JDictionary();
                    empty.Add("playlists", new JList());
                    return empty;
                }

                // Playlists are serialized with PlaylistToApi in source order under the single key
                // "playlists". Unlike the landing fragment, view-all does not wait for playlist
                // images.
                var landing = new JDictionary();
                landing.Add(
                    "playlists",
                    playlists
                        .Select(p => p.PlaylistToApi())
                        .AsJList());
                return landing;
            }
            catch (Exception ex)
            {
                // Any exception from the fetcher, including one set on the wrapped task, is logged
                // and turned into null rather than propagated.
                Log.WriteWarning($"KKBOX playlists threw exception: {ex}");
                return null;
            }
        }

        /// <summary>
        /// Fetch albums for the specified category (for View-all paging).
        /// </summary>
        public static async Task<JDictionary> FetchAlbumsAsync(
            Context cx,
            string category,
            BrowseSettings settings)
        {
            // Same flow as FetchPlaylistsAsync over the album table: null for a missing service,
            // unknown category, failed result or exception, and an empty "albums" list for an
            // empty success.
            var kkbox = cx.Api.KKBox;
            if (kkbox == null)
            {
                return null;
            }

            if (!AlbumViewAllFetchers.TryGetValue(category ?? string.Empty, out var entry))
            {
                Log.WriteWarning("KKBOX albums unknown category=" + category);
                return null;
            }

            try
            {
                var result = await entry.Fetch(kkbox, 0, entry.Count);
                if (!result.IsSuccess)
                {
                    Log.WriteWarning($"KKBOX albums request failed status={result.Status}");
                    return null;
                }

                var albums = result.Value?.Items?
                    .Where(a => a != null)
                    .ToList();

                if (albums == null || albums.Count == 0)
                {
                    var empty = new JDictionary();
                    empty.Add("albums", new JList());
                    return empty;
                }

                var landing = new JDictionary();
                // Albums are emitted through AlbumIdToApi alone; BuildAlbumsFragment additionally
                // places metadata objects from ToApiMetadataObjects beside its payload.
                landing.Add(
                    "albums",
                    albums
                        .Select(a => a.AlbumIdToApi())
                        .AsJList());
                return landing;
            }
            catch (Exception ex)
            {
                Log.WriteWarning($"KKBOX albums threw exception: {ex}");
                return null;
            }
        }

        /// <summary>
        /// Fetch tracks for the specified category (for View-all paging).
        /// </summary>
        public static async Task<JDictionary> FetchTracksAsync(
            Context cx,
            string category,
            BrowseSettings settings)
        {
            // Track counterpart of FetchPlaylistsAsync; only "favoriteTracks" resolves, fetching
            // up to 100 tracks from offset 0.
            var kkbox = cx.Api.KKBox;
            if (kkbox == null)
            {
                return null;
            }

            if (!TrackViewAllFetchers.TryGetValue(category ?? string.Empty, out var entry))
            {
                Log.WriteWarning("KKBOX tracks unknown category=" + category);
                return null;
            }

            try
            {
                var result = await entry.Fetch(kkbox, 0, entry.Count);
                if (!result.IsSuccess)
                {
                    Log.WriteWarning($"KKBOX tracks request failed status={result.Status}");
                    return null;
                }

                var tracks = result.Value?.Items?
                    .Where(t => t != null)
                    .ToList();

                if (tracks == null || tracks.Count == 0)
                {
                    var empty = new JDictionary();
                    empty.Add("tracks", new JList());
                    return empty;
                }

                var landing = new JDictionary();
                // Tracks go out through TrackIdToApi under "tracks", again without the metadata
                // objects the landing fragment adds.
                landing.Add(
                    "tracks",
                    tracks
                        .Select(t => t.TrackIdToApi())
                        .AsJList());
                return landing;
            }
            catch (Exception ex)
            {
                Log.WriteWarning($"KKBOX tracks threw exception: {ex}");
                return null;
            }
        }

        /// <summary>
        /// Generic fragment builder for playlists.
        /// </summary>
        internal static PageItem BuildPlaylistsFragment(
            Context cx,
            BrowseSettings settings,
            string fragmentType,
            string logPrefix,
            Func<KKBox, Task<Result<PartialList<Playlist>>>> fetcher)
        {
            // Returns a Builder wrapping the async body, so the fetch happens whenever that body
            // is run. Every path yields a PageItem. The body returns Empty when the service is
            // missing, the result failed, items are null or all null, payload building threw, or
            // anything else threw. Otherwise it returns a Group holding one Json item keyed by
            // fragmentType.
            return new Builder(
                async () =>
                {
                    // The service is read inside the body, so its availability is judged when the
                    // fragment is built, not when Build was called.
                    var kkbox = cx.Api.KKBox;
                    if (kkbox == null)
                    {
                        Log.WriteInfo($"{logPrefix} request aborted: KKBox service unavailable");
                        return new Empty(fragmentType);
                    }

                    Log.WriteInfo($"{logPrefix} fragment-build-start");

                    try
                    {
                        var result = await fetcher(kkbox);
                        Log.WriteInfo($"{logPrefix} request completed status={result.Status} errorText={result.ErrorText}");

                        if (!result.IsSuccess)
                        {
                            Log.WriteWarning($"{logPrefix} request failed with status={result.Status}");
                            Log.WriteWarning($"{logPrefix} fragment-build-exception status={result.Status} error={result.ErrorText}");
                            // Failure paths that hold a Result pass it on to Empty; the outer
                            // catch has none and passes only the fragment type.
                            return new Empty(fragmentType, result: result);
                        }

                        var items = result.Value?.Items;
                        if (items == null)
                        {
                            Log.WriteWarning($"{logPrefix} request returned null items despite success");
                            Log.WriteWarning($"{logPrefix} fragment-build-exception null-items");
                            return new Empty(fragmentType, result: result);
                        }

                        // Null entries are dropped before counting, so a list of only nulls is
                        // treated the same as an empty list.
                        var playlists = items.Where(p => p != null).ToList();
                        if (playlists.Count == 0)
                        {
                            Log.WriteWarning($"{logPrefix} request yielded zero usable playlists");
                            Log.WriteWarning($"{logPrefix} fragment-build-exception zero-playlists");
                            return new Empty(fragmentType, result: result);
                        }

                        Log.WriteInfo(
                            $"{logPrefix} returning {playlists.Count} items; " +
                            $"firstPlaylist={playlists.First().PlaylistId}");

                        // Before anything is serialized, waits up to 30 s for each playlist's
                        // Images to become non-empty, with all playlists polled concurrently.
                        // Playlists still lacking images after the wait are logged but still
                        // included in the payload.
                        await EnsurePlaylistImagesAsync(playlists, logPrefix);

                        // These statistics read p.Images directly rather than through
                        // TryGetImageInfo. An InvalidOperationException from that getter here
                        // therefore reaches the outer catch, and the fragment becomes Empty.
                        var missingImages = playlists
                            .Where(p => p.Images == null || p.Images.Count == 0)
                            .Select(p => $"{p.PlaylistId}|{p.Name ?? "<no-name>"}")
                            .ToList();
                        // Samples are formatted as id|name for playlists missing images and
                        // id|imageCount for those with images, capped at five and three entries
                        // respectively.
                        var withImagesSample = playlists
                            .Where(p => p.Images != null && p.Images.Count > 0)
                            .Select(p => $"{p.PlaylistId}|{p.Images.Count}")
                            .Take(3)
                            .ToArray();
                        Log.WriteInfo(
                            $"{logPrefix} playlistImageStats total={playlists.Count} missing={missingImages.Count} " +
                            $"sampleMissing={string.Join(", ", missingImages.Take(5))} sampleWithImages={string.Join(", ", withImagesSample)}");
                        if (missingImages.Count > 0)
                        {
                            Log.WriteWarning(
                                $"{logPrefix} missing-images detected count={missingImages.Count}; " +
                                $"samples={string.Join(", ", missingImages.Take(5))}");
                        }

                        // The inner try separates serialization failures, which keep the Result
                        // for Empty, from fetch failures handled by the outer catch.
                        try
                        {
                            var landing = new JDictionary();
                            landing.Add(
                                "playlists",
                                playlists
                                    .Select(p => p.PlaylistToApi())
                                    .AsJList());

                            var payload = landing as JDictionary;
                            // ToOneLine serializes the whole payload only to measure its length
                            // for the trace log.
                            Log.WriteTrace(
                                $"{logPrefix} payload size={payload.ToOneLine().Length}");
                            Log.WriteInfo($"{logPrefix} fragment-build-finish payloadReady");

                            // Playlist fragments carry only the Json item; the album and track
                            // builders also put metadata objects in front of theirs.
                            return new Group(new PageItem[]
                            {
                                new Json(fragmentType, payload)
                            });
                        }
                        catch (Exception ex)
                        {
                            Log.WriteWarning($"{logPrefix} failed while building payload: {ex}");
                            Log.WriteWarning($"{logPrefix} fragment-build-exception payload-build error={ex.Message}");
                            return new Empty(fragmentType, result: result);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteWarning($"{logPrefix} threw exception: {ex}");
                        Log.WriteWarning($"{logPrefix} fragment-build-exception exception={ex.GetType().Name} message={ex.Message}");
                        return new Empty(fragmentType);
                    }
                });
        }

        /// <summary>
        /// Generic fragment builder for albums.
        /// </summary>
        private static Builder BuildAlbumsFragment(
            Context cx,
            BrowseSettings settings,
            string fragmentType,
            string logPrefix,
            Func<KKBox, Task<Result<PartialList<AlbumLite>>>> fetcher)
        {
            // Same shape as BuildPlaylistsFragment, without the image wait or image statistics and
            // with a single warning per failure.
            return new Builder(
                async () =>
                {
                    var kkbox = cx.Api.KKBox;
                    if (kkbox == null)
                    {
                        Log.WriteInfo($"{logPrefix} request aborted: KKBox service unavailable");
                        return new Empty(fragmentType);
                    }

                    try
                    {
                        var result = await fetcher(kkbox);
                        Log.WriteInfo($"{logPrefix} request completed status={result.Status} errorText={result.ErrorText}");

                        if (!result.IsSuccess)
                        {
                            Log.WriteWarning($"{logPrefix} request failed with status={result.Status}");
                            return new Empty(fragmentType, result: result);
                        }

                        var items = result.Value?.Items;
                        if (items == null)
                        {
                            Log.WriteWarning($"{logPrefix} request returned null items despite success");
                            return new Empty(fragmentType, result: result);
                        }

                        var albums = items.Where(a => a != null).ToList();
                        if (albums.Count == 0)
                        {
                            Log.WriteWarning($"{logPrefix} request yielded zero usable albums");
                            return new Empty(fragmentType, result: result);
                        }

                        // First() cannot throw here because the empty case has already returned
                        // above.
                        Log.WriteInfo(
                            $"{logPrefix} returning {albums.Count} items; " +
                            $"firstAlbum={albums.First().AlbumIdForMobile()}");

                        try
                        {
                            var landing = new JDictionary();
                            landing.Add(
                                "albums",
                                albums
                                    .Select(a => a.AlbumIdToApi())
                                    .AsJList());

                            var payload = landing as JDictionary;
                            Log.WriteTrace(
                                $"{logPrefix} payload size={payload.ToOneLine().Length}");

                            // Metadata objects built from the same album list come first in the
                            // Group, ahead of the Json payload listing album ids under "albums".
                            return new Group(new PageItem[]
                            {
                                albums.ToApiMetadataObjects(cx, settings),
                                new Json(fragmentType, payload)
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
                        Log.WriteWarning($"{logPrefix} threw exception: {ex}");
                        return new Empty(fragmentType);
                    }
                });
        }

        /// <summary>
        /// Generic fragment builder for tracks.
        /// </summary>
        private static Builder BuildTracksFragment(
            Context cx,
            BrowseSettings settings,
            string fragmentType,
            string logPrefix,
            Func<KKBox, Task<Result<PartialList<TrackLite>>>> fetcher)
        {
            // Mirrors BuildAlbumsFragment step for step, using TrackIdForMobile for the log line
            // and TrackIdToApi for the payload.
            return new Builder(
                async () =>
                {
                    var kkbox = cx.Api.KKBox;
                    if (kkbox == null)
                    {
                        Log.WriteInfo($"{logPrefix} request aborted: KKBox service unavailable");
                        return new Empty(fragmentType);
                    }

                    try
                    {
                        var result = await fetcher(kkbox);
                        Log.WriteInfo($"{logPrefix} request completed status={result.Status} errorText={result.ErrorText}");

                        if (!result.IsSuccess)
                        {
                            Log.WriteWarning($"{logPrefix} request failed with status={result.Status}");
                            return new Empty(fragmentType, result: result);
                        }

                        var items = result.Value?.Items;
                        if (items == null)
                        {
                            Log.WriteWarning($"{logPrefix} request returned null items despite success");
                            return new Empty(fragmentType, result: result);
                        }

                        var tracks = items.Where(t => t != null).ToList();
                        if (tracks.Count == 0)
                        {
                            Log.WriteWarning($"{logPrefix} request yielded zero usable tracks");
                            return new Empty(fragmentType, result: result);
                        }

                        Log.WriteInfo(
                            $"{logPrefix} returning {tracks.Count} items; " +
                            $"firstTrack={tracks.First().TrackIdForMobile()}");

                        try
                        {
                            var landing = new JDictionary();
                            landing.Add(
                                "tracks",
                                tracks
                                    .Select(t => t.TrackIdToApi())
                                    .AsJList());

                            var payload = landing as JDictionary;
                            Log.WriteTrace(
                                $"{logPrefix} payload size={payload.ToOneLine().Length}");

                            // As with albums, the metadata objects for the tracks come before the
                            // Json payload in the Group.
                            return new Group(new PageItem[]
                            {
                                tracks.ToApiMetadataObjects(cx, settings),
                                new Json(fragmentType, payload)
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
                        Log.WriteWarning($"{logPrefix} threw exception: {ex}");
                        return new Empty(fragmentType);
                    }
                });
        }

        // ===== Wrapped API calls =====

        private static Task<Result<PartialList<Playlist>>> GetNewHitsPlaylistsAsync(
            KKBox kkbox,
            int offset,
            int count)
        {
            // Bridges the callback-based KKBox call to a Task. RunContinuationsAsynchronously
            // stops code awaiting tcs.Task from running inline on whichever thread invokes the
            // callback. TrySetResult and TrySetException ignore a second completion, so a callback
            // arriving after a synchronous throw, or a repeated callback, does not throw. The task
            // completes only when the callback runs or the call throws synchronously.
            var tcs = new TaskCompletionSource<Result<PartialList<Playlist>>>(
                TaskCreationOptions.RunContinuationsAsynchronously);

            try
            {
                // The callback's Result is passed through unchanged, including failure results;
                // callers check IsSuccess themselves.
                kkbox.GetNewHitsPlaylists(offset, count, res => tcs.TrySetResult(res));
            }
            catch (Exception ex)
            {
                // A synchronous throw from the API call becomes a faulted task, so awaiting
                // callers see the exception at the await and their catch blocks handle it.
                tcs.TrySetException(ex);
            }

            return tcs.Task;
        }

        /// <summary>
        /// Same TaskCompletionSource bridge as GetNewHitsPlaylistsAsync; this one is internal
        /// rather than private, so it is reachable elsewhere in the assembly.
        /// </summary>
        internal static Task<Result<PartialList<Playlist>>> GetFeaturedPlaylistsAsync(
            KKBox kkbox,
            int offset,
            int count)
        {
            var tcs = new TaskCompletionSource<Result<PartialList<Playlist>>>(
                TaskCreationOptions.RunContinuationsAsynchronously);

            try
            {
                kkbox.GetFeaturedPlaylists(offset, count, res => tcs.TrySetResult(res));
            }
            catch (Exception ex)
            {
                tcs.TrySetException(ex);
            }

            return tcs.Task;
        }

        private static Task<Result<PartialList<Playlist>>> GetSessionPlaylistsAsync(
            KKBox kkbox,
            int offset,
            int count)
        {
            var tcs = new TaskCompletionSource<Result<PartialList<Playlist>>>(
                TaskCreationOptions.RunContinuationsAsynchronously);

            try
            {
                kkbox.GetSessionPlaylists(offset, count, res => tcs.TrySetResult(res));
            }
            catch (Exception ex)
            {
                tcs.TrySetException(ex);
            }

            return tcs.Task;
        }

        /// <summary>
        /// Genre playlists come from kkbox.GetGenres through the same callback-to-Task bridge.
        /// </summary>
        private static Task<Result<PartialList<Playlist>>> GetGenrePlaylistsAsync(
            KKBox kkbox,
            int offset,
            int count)
        {
            var tcs = new TaskCompletionSource<Result<PartialList<Playlist>>>(
                TaskCreationOptions.RunContinuationsAsynchronously);

            try
            {
                kkbox.GetGenres(offset, count, res => tcs.TrySetResult(res));
            }
            catch (Exception ex)
            {
                tcs.TrySetException(ex);
            }

            return tcs.Task;
        }

        /// <summary>
        /// Mood playlists come from kkbox.GetMoods.
        /// </summary>
        private static Task<Result<PartialList<Playlist>>> GetMoodPlaylistsAsync(
            KKBox kkbox,
            int offset,
            int count)
        {
            var tcs = new TaskCompletionSource<Result<PartialList<Playlist>>>(
                TaskCreationOptions.RunContinuationsAsynchronously);

            try
            {
                kkbox.GetMoods(offset, count, res => tcs.TrySetResult(res));
            }
            catch (Exception ex)
            {
                tcs.TrySetException(ex);
            }

            return tcs.Task;
        }

        /// <summary>
        /// Favorite playlists are read with kkbox.GetCollectedPlaylists.
        /// </summary>
        private static Task<Result<PartialList<Playlist>>> GetFavoritePlaylistsAsync(
            KKBox kkbox,
            int offset,
            int count)
        {
            var tcs = new TaskCompletionSource<Result<PartialList<Playlist>>>(
                TaskCreationOptions.RunContinuationsAsynchronously);

            try
            {
                kkbox.GetCollectedPlaylists(offset, count, res => tcs.TrySetResult(res));
            }
            catch (Exception ex)
            {
                tcs.TrySetException(ex);
            }

            return tcs.Task;
        }

        private static Task<Result<PartialList<Playlist>>> GetBecauseYouListenedAsync(
            KKBox kkbox,
            int offset,
            int count)
        {
            var tcs = new TaskCompletionSource<Result<PartialList<Playlist>>>(
                TaskCreationOptions.RunContinuationsAsynchronously);

            try
            {
                kkbox.GetRecommendedSeeds(offset, count, res => tcs.TrySetResult(res));
            }
            catch (Exception ex)
            {
                tcs.TrySetException(ex);
            }

            return tcs.Task;
        }

        private static Task<Result<PartialList<Playlist>>> GetDailyPicksAsync(
            KKBox kkbox,
            int offset,
            int count)
        {
            var tcs = new TaskCompletionSource<Result<PartialList<Playlist>>>(
                TaskCreationOptions.RunContinuationsAsynchronously);

            try
            {
                kkbox.GetRadioCategories(offset, count, res => tcs.TrySetResult(res));
            }
            catch (Exception ex)
            {
                tcs.TrySetException(ex);
            }

            return tcs.Task;
        }

        /// <summary>
        /// Same bridge typed for AlbumLite results; it feeds both the favorite albums fragment and
        /// the album view-all table.
        /// </summary>
        private static Task<Result<PartialList<AlbumLite>>> GetFavoriteAlbumsAsync(
            KKBox kkbox,
            int offset,
            int count)
        {
            var tcs = new TaskCompletionSource<Result<PartialList<AlbumLite>>>(
                TaskCreationOptions.RunContinuationsAsynchronously);

            try
            {
                kkbox.GetFavoriteAlbums(offset, count, res => tcs.TrySetResult(res));
            }
            catch (Exception ex)
            {
                tcs.TrySetException(ex);
            }

            return tcs.Task;
        }

        /// <summary>
        /// Track variant of the bridge, used by the favorite tracks preview with 5 items and by
        /// view-all with 100 items.
        /// </summary>
        private static Task<Result<PartialList<TrackLite>>> GetFavoriteTracksAsync(
            KKBox kkbox,
            int offset,
            int count)
        {
            var tcs = new TaskCompletionSource<Result<PartialList<TrackLite>>>(
                TaskCreationOptions.RunContinuationsAsynchronously);

            try
            {
                kkbox.GetFavoriteTracks(offset, count, res => tcs.TrySetResult(res));
            }
            catch (Exception ex)
            {
                tcs.TrySetException(ex);
            }

            return tcs.Task;
        }

        private static async Task EnsurePlaylistImagesAsync(List<Playlist> playlists, string logPrefix)
        {
            // An empty list returns at once. The only caller shown reaches here only after
            // checking for at least one playlist, so this is a guard.
            if (playlists.Count == 0)
            {
                return;
            }

            var stopwatch = Stopwatch.StartNew();

            // Every playlist is polled concurrently, so the total wait is bounded by the slowest
            // one rather than the sum. For example, ten playlists that never get images take about
            // 30 s in total, not 300 s. ConfigureAwait(false) lets the continuation resume on any
            // thread.
            var readyResults = await Task.WhenAll(
                playlists.Select(p => WaitForImagesAsync(p, logPrefix, PlaylistImageMaxWait))
            ).ConfigureAwait(false);

            stopwatch.Stop();

            // Each result pairs readiness with the playlist id; ids of playlists not ready are
            // collected for a warning that shows at most five samples.
            var readyCount = readyResults.Count(x => x.Ready);
            var timedOut = readyResults.Where(x => !x.Ready).Select(x => x.Id).ToList();

            Log.WriteInfo(
                $"{logPrefix} image-wait finished ready={readyCount} total={playlists.Count} " +
                $"elapsedMs={stopwatch.ElapsedMilliseconds} maxWaitMs={PlaylistImageMaxWait.TotalMilliseconds}");

            if (timedOut.Count > 0)
            {
                Log.WriteWarning(
                    $"{logPrefix} image-wait timed-out count={timedOut.Count} samples={string.Join(", ", timedOut.Take(5))}");
            }
        }

        /// <summary>
        /// Returns Ready true as soon as Images is readable and non-empty. Each loop pass checks
        /// the images, logs progress whenever elapsed time passes the next 5 s mark, then sleeps
        /// 250 ms. The id string is computed once so every log line for this playlist uses the same
        /// value.
        /// </summary>
        private static async Task<(bool Ready, string Id)> WaitForImagesAsync(Playlist playlist, string logPrefix, TimeSpan maxWait)
        {
            var playlistId = playlist.PlaylistId.ToString();
            var sw = Stopwatch.StartNew();
            var nextProgressLog = PlaylistImageProgressLogInterval;

            while (sw.Elapsed < maxWait)
            {
                var (hasAccess, imageCount) = TryGetImageInfo(playlist, logPrefix, playlistId);

                if (hasAccess && imageCount > 0)
                {
                    // A playlist whose images are present on the very first check, within the
                    // first millisecond, returns without an info line.
                    if (sw.ElapsedMilliseconds > 0)
                    {
                        Log.WriteInfo($"{logPrefix} playlist-images-ready playlistId={playlistId} waitMs={sw.ElapsedMilliseconds}");
                    }
                    return (Ready: true, Id: playlistId);
                }

                if (sw.Elapsed >= nextProgressLog)
                {
                    Log.WriteInfo(
                        $"{logPrefix} waiting-for-images playlistId={playlistId} elapsedMs={sw.ElapsedMilliseconds} maxWaitMs={maxWait.TotalMilliseconds}");
                    // Advancing the mark by one interval instead of resetting it to the current
                    // time keeps progress logs near 5, 10, 15 s and so on, even if one delay runs
                    // long.
                    nextProgressLog += PlaylistImageProgressLogInterval;
                }

                await Task.Delay(PlaylistImagePollInterval).ConfigureAwait(false);
            }

            // One last check after the loop, because images may arrive during the final delay that
            // pushed elapsed time past maxWait.
            var (hasAccessAfter, imageCountAfter) = TryGetImageInfo(playlist, logPrefix, playlistId);
            if (hasAccessAfter && imageCountAfter > 0)
            {
                Log.WriteInfo($"{logPrefix} playlist-images-ready post-timeout playlistId={playlistId} waitMs={sw.ElapsedMilliseconds}");
                return (Ready: true, Id: playlistId);
            }

            Log.WriteWarning(
                $"{logPrefix} playlist-images-timeout playlistId={playlistId} waitedMs={sw.ElapsedMilliseconds} maxWaitMs={maxWait.TotalMilliseconds}");
            return (Ready: false, Id: playlistId);
        }

        /// <summary>
        /// Reads Images once and reports its count, with null counted as 0. An
        /// InvalidOperationException from the getter is logged at debug level and reported as
        /// HasAccess false, which the wait loop treats as not ready and keeps polling. Other
        /// exception types are not caught here.
        /// </summary>
        private static (bool HasAccess, int Count) TryGetImageInfo(Playlist playlist, string logPrefix, string playlistId)
        {
            try
            {
                var images = playlist.Images;
                return (HasAccess: true, Count: images?.Count ?? 0);
            }
            catch (InvalidOperationException ex)
            {
                Log.WriteDebug($"{logPrefix} playlist-images-access-denied playlistId={playlistId} message={ex.Message}");
                return (HasAccess: false, Count: 0);
            }
        }
    }
}
