/*
 * Builds the mobile home page as a Page of named sections whose contents come from library, radio
 * and streaming-service calls. Build captures the context, settings, local time and stats period
 * in local async functions, and each function makes its own API call. On success a function
 * returns a Group of hydrated metadata objects plus a Json payload under a "page.home.*" name; on
 * failure, or when certain lists are empty, it returns an Empty with the same name and the raw
 * result. Each function is wrapped in a Builder lambda, so Build itself makes no call and awaits
 * nothing.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.JSONExtensions;
using Zalsabex.Logging;

namespace Zalsabex.Broker.Mobile
{
    /// <summary>
    /// Stateless apart from the shared logger; all per-request data flows through the parameters of
    /// Build.
    /// </summary>
    public static class HomePage
    {
        /// <summary>
        /// Item count requested for the TIDAL playlist section; the Qobuz section passes this same
        /// value, so changing it changes both.
        /// </summary>
        private const int TidalPlaylistsCount = 20;
        /// <summary>
        /// Item count requested for the KKBox playlist section, independent of the other two
        /// services.
        /// </summary>
        private const int KkboxPlaylistCarouselCount = 20;

        /// <summary>
        /// Shared by every call to Build; each call writes one info entry before any section is
        /// built.
        /// </summary>
        private static Logger Log = new Logger("mobile/page/home", "roonmobiledebug");

        /// <summary>
        /// Returns a Page whose items are deferred: the local functions close over cx, settings,
        /// localtime and profilestatsperiod, so those values must stay valid until the builders
        /// run. profilestatsperiod reaches only the listening-stats section and defaults to "week"
        /// when the caller omits it.
        /// </summary>
        public static Page Build(Context cx, BrowseSettings settings, DateTime localtime, string profilestatsperiod = "week")
        {
            Log.WriteInfo("Home");

            // Read once here and used for genre names in the listening-stats section; the
            // genres-for-you section reads settings.UiLanguage directly instead.
            var uiLanguage = settings.UiLanguage;

            // Produces an Empty both on a failed call and on a successful call with zero boxes,
            // because the payload reads the date from the first box and would have nothing to
            // show.
            async Task<PageItem> dailyPicks()
            {
                // The "o" format sends the local time as a round-trip ISO 8601 string that keeps
                // its offset, so picks can be generated for the caller's own day.
                var result = await cx.Api.Library.GetDailyPicks(cx.ProfileId, new DailyPicksParameters { LocalTime = localtime.ToString("o") });
                if (result.IsSuccess && result.Value.Count > 0)
                {
                    // Every album ID, seed album and seed performer referenced in the JSON is
                    // hydrated in the same Group so the client can resolve them. Seeds are
                    // filtered for null before hydration and written as JSON null in the box, and
                    // displayAlbums, displayArtists and genres come out as null when the box lacks
                    // them. generatedForDate is taken from the first box only, which the Count
                    // check above makes available.
                    var boxes = result.Value;
                    return
                        new Group(
                            // hydrate related albums, seed albums and performers
                            MobileApiHelperExtensions.ToApiMetadataObjects(boxes.SelectMany(x => x.Albums), cx, settings),
                            MobileApiHelperExtensions.ToApiMetadataObjects(boxes.Where(x => x.SeedAlbum != null).Select(x => x.SeedAlbum!), cx, settings),
                            MobileApiHelperExtensions.ToApiMetadataObjects(boxes.Where(x => x.SeedPerformer != null).Select(x => x.SeedPerformer!), cx, settings),
                            new Json(
                                "page.home.daily_picks",
                                new JDictionary
                                {
                                    { "generatedForDate", boxes.First().GeneratedForDate },
                                    { "boxes", boxes.Select(b => new JDictionary {
                                        { "oneBoxType", b.OneBoxType },
                                        { "reason", b.Reason },
                                        { "itemType", b.ItemType },
                                        { "seedAlbum", b.SeedAlbum == null ? null! : b.SeedAlbum.AlbumIdToApi() },
                                        { "seedArtist", b.SeedPerformer == null ? null! : b.SeedPerformer.PerformerIdToApi() },
                                        { "albums", b.Albums.Select(x => x.AlbumIdToApi()).AsJList() },
                                        { "displayAlbums", b.DisplayAlbums?.Select(x => x.AlbumIdToApi()).AsJList() },
                                        { "displayArtists", b.DisplayArtists?.AsJList() },
                                        { "genres", b.Genres?.AsJList() }
                                    }).AsJList() }
                                }
                            )
                        );

                }
                // The failed or empty result is handed to Empty so the section keeps its name and
                // the outcome of the call.
                return new Empty(
                    "page.home.daily_picks", profile: null, label: null, priority: null, result: result
                );
            }

            // Unlike daily picks there is no Count check here, so a successful call with no mixes
            // yields a Group whose "mixes" list is empty rather than an Empty.
            async Task<PageItem> yourDailyMixes()
            {
                // settings.LocalizationLanguages is passed with the null-forgiving operator, so a
                // null value is not caught at this point and reaches GetMixes as is.
                var mixes = await cx.Api.Library.GetMixes(cx.ProfileId, localtime, settings.LocalizationLanguages!);
                if (mixes.IsSuccess)
                {
                    return
                        new Group(
                            new Json(
                                "page.home.your_daily_mixes",
                                new JDictionary
                                {
                                    { "mixes", mixes.Value.Select(x => x.MixToApi()).AsJList() }
                                }
                            )
                        );
                }
                return new Empty(
                    "page.home.your_daily_mixes", profile: null, label: null, priority: null, result: mixes
                );
            }

            // Like daily picks, both a failed call and an empty playlist list give an Empty for
            // this section.
            async Task<PageItem> zalsabexEditorialPlaylists()
            {
                var result = await cx.Api.Library.GetZalsabexEditorialPlaylists(cx.ProfileId);
                if (result.IsSuccess && result.Value.Count > 0)
                {
                    return
                        new Group(
                            new Json(
                                "page.home.zalsabex_editorial_playlists",
                                new JDictionary
                                {
                                    { "playlists", result.Value.Select(x => x.PlaylistToApi()).AsJList() }
                                }
                            )
                        );
                }
                return new Empty(
                    "page.home.zalsabex_editorial_playlists", profile: null, label: null, priority: null, result: result
                );
            }

            // Builds the play-time chart data for the profile around the given local time; only
            // the Value of a successful result is read and then discarded.
            async Task<PageItem> recentListening()
            {
                // Takes the full Profile object, where most sections here pass only cx.ProfileId.
                var result = await cx.Api.Library.GetProfileListening(cx.Profile, localtime);
                if (result.IsSuccess)
                {
                    // The payload is built inside try so Discard runs on the result once
                    // construction finishes or throws. Dates are serialised with the same
                    // round-trip "o" format used for the daily-picks request.
                    try
                    {
                        return
                            new Group(
                                new Json(
                                    "page.home.recent_listening",
                                    new JDictionary
                                    {
                                        { "dailyMinutesPlayed", result.Value.DailyPlayTimeMinutes.AsJList() },
                                        { "dates", result.Value.Dates.Select(x => x.ToString("o")).AsJList() },
                                        { "weeklyMinutesPlayed", result.Value.WeeklyPlayTimeMinutes.AsJList() },
                                        { "totalMinutesPlayed", result.Value.TotalPlayTimeMinutes },
                                        { "maxDailyMinutesPlayed", result.Value.MaxDailyPlayTimeMinutes },
                                        { "maxWeeklyMinutesPlayed", result.Value.MaxWeeklyPlayTimeMinutes }
                                    }
                                )
                            );
                    }
                    finally
                    {
                        // The null-conditional call skips Discard when the successful result
                        // carries no Value.
                        result.Value?.Discard();
                    }
                }

                return new Empty(
                    "page.home.recent_listening", profile: null, label: null, priority: null, result: result
                );
            }

            // Reports top artists, albums and genres for profilestatsperiod. The period written
            // out comes from the result, and validPeriods lists the alternatives the client may
            // request next.
            async Task<PageItem> whatVeBeenListeningTo()
            {
                // Also takes the full Profile rather than the profile ID.
                var result = await cx.Api.Library.GetProfileStats(cx.Profile, profilestatsperiod);
                if (result.IsSuccess)
                {
                    // Performers and albums are hydrated in the Group, and the Json refers to them
                    // by ID with the minutes counted for each. Albums are identified through
                    // AlbumIdForMobile before conversion, performers through PerformerId directly.
                    // Genre entries whose Value is null are dropped, and names are converted in
                    // uiLanguage.
                    try
                    {
                        return
                            new Group(
                                MobileApiHelperExtensions.ToApiMetadataObjects(result.Value.TopPerformers.Select(x => x.Value), cx, settings),
                                MobileApiHelperExtensions.ToApiMetadataObjects(result.Value.TopAlbums.Select(x => x.Value), cx, settings),
                                new Json(
                                    "page.home.what_youve_been_listening_to",
                                    new JDictionary
                                    {
                                            { "isProfileEmpty", result.Value.IsProfileEmpty },
                                            { "period", result.Value.Period },
                                            { "validPeriods", result.Value.ValidPeriods.AsJList() },
                                            { "topArtists", result.Value.TopPerformers.Select(x => new JDictionary { { "artistId", x.Value.PerformerId.TinySooidToApi() }, { "minutesPlayed", x.Count } }).AsJList() },
                                            { "maxArtistMinutesPlayed", result.Value.MaxPerformerPlayTimeMinutes},
                                            { "topAlbums", result.Value.TopAlbums.Select(x=> new JDictionary { { "albumId", x.Value.AlbumIdForMobile().TinySooidToApi() }, { "minutesPlayed", x.Count } }).AsJList() },
                                            { "maxAlbumMinutesPlayed", result.Value.MaxAlbumPlayTimeMinutes },
                                            { "genres", result.Value.Genres.Where(x => x.Value != null).Select(x => new JDictionary { { "genre", x.Value.BrowserGenreToApi(uiLanguage) }, { "minutesPlayed", x.Count } }).AsJList() }
                                    }
                                )
                            );
                    }
                    finally
                    {
                        // Runs after the Group is built or construction throws, matching the
                        // recent-listening section; a null Value is skipped.
                        result.Value?.Discard();
                    }
                }
                return new Empty(
                    "page.home.what_youve_been_listening_to", profile: null, label: null, priority: null, result: result
                );
            }

            // A successful call always gives a Group, even with no genres, in which case "genres"
            // is an empty list.
            async Task<PageItem> genresForYou()
            {
                var result = await cx.Api.Library.GetOneBoxGenresForYou(cx.ProfileId);
                if (result.IsSuccess)
                {
                    // Each genre entry carries both the raw Name and a localized form for the UI
                    // language, plus the IDs of its performers, all of which are hydrated from the
                    // flattened performer list.
                    return
                        new Group(
                            // hydrate artists
                            result.Value.SelectMany(x => x.Performers).ToApiMetadataObjects(cx, settings),
                            new Json(
                                "page.home.genres_for_you",
                                new JDictionary
                                {
                                {
                                    "genres",
                                    result.Value.Select(genreforyou => new JDictionary {
                                        { "genre", genreforyou.Genre.Name },
                                        { "localizedGenre", genreforyou.Genre.GenreToApi(language: settings.UiLanguage) },
                                        { "artists", genreforyou.Performers.Select(x => x.PerformerIdToApi()).AsJList() }
                                    }).AsJList()
                                }}
                            )
                        );
                }

                return new Empty(
                    "page.home.genres_for_you", profile: null, label: null, priority: null, result: result
                );
            }

            // The result is a performer sequence that is both hydrated and reduced to performer
            // IDs in the order returned.
            async Task<PageItem> recentArtists()
            {
                var result = await cx.Api.Library.GetOneBoxTopPerformers(cx.ProfileId);
                if (result.IsSuccess)
                {
                    return
                        new Group(
                            // hydrate performers
                            result.Value.ToApiMetadataObjects(cx, settings),
                            new Json(
                                "page.home.your_recent_artists",
                                new JDictionary
                                {
                                    { "artists", result.Value.Select(x => x.PerformerIdToApi()).AsJList() }
                                }
                            )
                        );
                }

                return new Empty(
                    "page.home.your_recent_artists", profile: null, label: null, priority: null, result: result
                );
            }

            // Asks for radio channels ordered by location with MaxDistance set to 100, passing 50
            // as the last argument; a failed call or no channels gives an Empty.
            async Task<PageItem> localStations()
            {
                var browseCriteria = new RadioBrowseCriteria { Ordering = RadioBrowseOrdering.Location, MaxDistance = 100 };
                var result = await cx.Api.Radio.BrowseChannels(cx.ProfileId, browseCriteria, 50);
                if (result.IsSuccess && result.Value.Count > 0)
                {
                    return
                        new Group(
                            new Json(
                                "page.home.local_stations",
                                new JDictionary
                                {
                                    { "stations", result.Value.Select(x => x.ChannelToApi()).AsJList() }
                                }
                            )
                        );
                }

                return new Empty(
                    "page.home.local_stations", profile: null, label: null, priority: null, result: result
                );
            }

            // Only channels marked as played are queried, newest last-played first, so the section
            // lists recently heard stations in reverse time order.
            async Task<PageItem> recentlyPlayedStations()
            {
                var query = new ChannelQueryCriteria
                {
                    RequireIsPlayed = true,
                    Ordering = new ChannelQueryOrdering { Ordering = ChannelOrdering.LastPlayed, Direction = OrderingDirection.Descending }
                };
                var result = await cx.Api.Radio.ChannelQuery(cx.ProfileId, query);
                if (result.IsSuccess && result.Value.Count > 0)
                {
                    // The using block disposes result.Value as the method returns, after the Json
                    // list of channels has been built from it.
                    using (result.Value)
                    {
                        return
                            new Group(
                                new Json(
                                    "page.home.recently_played_stations",
                                    new JDictionary
                                    {
                                        { "stations", result.Value.Select(x => x.ChannelToApi()).AsJList() }
                                    }
                                )
                            );
                    }
                }

                return new Empty(
                    "page.home.recently_played_stations", profile: null, label: null, priority: null, result: result
                );
            }

            // Each album is hydrated and also written through AlbumWithExtrasToApi, so the JSON
            // entries carry more than a bare album ID.
            async Task<PageItem> newReleasesForYou()
            {
                var result = await cx.Api.Library.GetNewReleasesForYou(cx.ProfileId);
                if (result.IsSuccess)
                {
                    return
                        new Group(
                            // hydrate albums
                            result.Value.ToApiMetadataObjects(cx, settings),
                            new Json(
                                "page.home.new_releases_for_you",
                                new JDictionary
                                {
                                        { "albums", result.Value.Select(x => x.AlbumWithExtrasToApi()).AsJList() }
                                }
                            )
                        );
                }

                return new Empty(
                    "page.home.new_releases_for_you", profile: null, label: null, priority: null, result: result
                );
            }

            // Features one performer and a set of tracks; a successful result with a null
            // Performer is not checked here.
            async Task<PageItem> performingTheMusicOf()
            {
                var result = await cx.Api.Library.GetOneBoxFeaturedCoveredPerformer(cx.ProfileId);
                if (result.IsSuccess)
                {
                    // The single performer is wrapped in an array so the same sequence-based
                    // hydration used for tracks can be applied.
                    return
                        new Group(
                            // hydrate the performer and tracks
                            new[] { result.Value.Performer }.ToApiMetadataObjects(cx, settings),
                            result.Value.Tracks.ToApiMetadataObjects(cx, settings),
                            new Json(
                                "page.home.performing_the_music_of",
                                new JDictionary
                                {
                                    { "artist", result.Value.Performer.PerformerIdToApi() },
                                    { "tracks", result.Value.Tracks.Select(x => x.TrackIdToApi()).AsJList() }
                                }
                            )
                        );
                }
                return new Empty(
                    "page.home.performing_the_music_of", profile: null, label: null, priority: null, result: result
                );
            }

            // Same shape as the section above but with several performers, each hydrated and
            // listed by ID alongside the tracks.
            async Task<PageItem> collaborators()
            {
                var result = await cx.Api.Library.GetOneBoxFeaturedCollaboration(cx.ProfileId);
                if (result.IsSuccess)
                {
                    return
                        new Group(
                            // hydrate the artists and tracks
                            result.Value.Performers.ToApiMetadataObjects(cx, settings),
                            result.Value.Tracks.ToApiMetadataObjects(cx, settings),
                            new Json(
                                "page.home.collaborators",
                                new JDictionary
                                {
                                    { "artists", result.Value.Performers.Select(x => x.PerformerIdToApi()).AsJList() },
                                    { "tracks", result.Value.Tracks.Select(x => x.TrackIdToApi()).AsJList() }
                                }
                            )
                        );
                }
                return new Empty(
                    "page.home.collaborators", profile: null, label: null, priority: null, result: result
                );
            }

            // The array order fixes the order of sections on the page. The twelve local functions
            // are wrapped in Builder lambdas so no call is made here. The last three items come
            // from the landing-page helpers for TIDAL, Qobuz and KKBox, each given a section name,
            // a label and a delegate that fetches playlists from offset 0. Qobuz takes an extra
            // null argument and uses TidalPlaylistsCount as its count.
            return new Page(
                "page.home",
                new PageItem[] {
                    new Builder(() => dailyPicks()),
                    new Builder(() => yourDailyMixes()),
                    new Builder(() => zalsabexEditorialPlaylists()),
                    new Builder(() => recentListening()),
                    new Builder(() => whatVeBeenListeningTo()),
                    new Builder(() => genresForYou()),
                    new Builder(() => recentArtists()),
                    new Builder(() => localStations()),
                    new Builder(() => recentlyPlayedStations()),
                    new Builder(() => newReleasesForYou()),
                    new Builder(() => performingTheMusicOf()),
                    new Builder(() => collaborators()),
                    TidalLandingPage.BuildPlaylistsFragment(
                        cx,
                        settings,
                        "page.home.tidal_playlists",
                        "Home TIDAL playlists",
                        (tidal) => TidalLandingPage.GetRecommendedPlaylistsAsync(tidal, 0, TidalPlaylistsCount)),
                    QobuzLandingPage.BuildPlaylistsFragment(
                        cx,
                        settings,
                        null,
                        "page.home.qobuz_playlists",
                        "Qobuz home playlists",
                        (qobuz) => QobuzLandingPage.GetFeaturedPlaylistsAsync(qobuz, 0, TidalPlaylistsCount)),
                    KKBoxLandingPage.BuildPlaylistsFragment(
                        cx,
                        settings,
                        "page.home.kkbox_playlists",
                        "KKBox home playlists",
                        (kkbox) => KKBoxLandingPage.GetFeaturedPlaylistsAsync(kkbox, 0, KkboxPlaylistCarouselCount)),
                }
            );
        }
    }
}
