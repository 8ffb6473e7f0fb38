/*
 * Builds the TIDAL landing page, its genre and mood sub-pages, and the view-all lists for the
 * mobile client. Build, BuildGenre and BuildMood return a Page made of Builders. Each Builder
 * wraps a BuildFunction that reads cx.Api.Tidal, awaits one service query, drops null entries and
 * returns either a Group holding a Json item, plus metadata objects for albums, tracks and
 * artists, or an Empty under the same fragment type. The public Fetch methods take a category key
 * or a genre path and return a JDictionary: null for a missing service, a bad key or a failed
 * request, and an empty list when there are no items. Every service query goes through
 * InvokePartialList or InvokeList, which turn the callback API into Tasks.
 */
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.JSONExtensions;
using Zalsabex.Logging;
using Zalsabex.Metadata;
using System.Linq;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using Eldelin.Broker.Mobile;

namespace Zalsabex.Broker.Mobile {
    /// <summary>
    /// Keeps no per-request state. The only static fields are count constants, the logger and
    /// read-only fetcher tables, so every call works only from its Context and BrowseSettings
    /// arguments.
    /// </summary>
    public static class TidalLandingPage {
        /// <summary>
        /// Page sizes for the view-all fetches. Each one is requested at offset 0 in a single call,
        /// with no later pages. The landing rows use literal counts instead: 18 for mixes,
        /// playlists, albums and artists, and 5 for tracks.
        /// </summary>
        private const int ViewAllMixesCount = 100;
        private const int ViewAllPlaylistsCount = 100;
        private const int ViewAllAlbumsCount = 100;
        private const int ViewAllTracksCount = 100;
        private const int MoodPlaylistsViewMoreCount = 100;
        private const int GenreViewAllCount = 100;

        /// <summary>
        /// One logger serves every section and fetch. Section messages start with the logPrefix
        /// passed in by the caller or with a fixed section label, so lines from different rows can
        /// be told apart.
        /// </summary>
        private static Logger Log = new Logger("mobile/page/tidal_landing", "roonmobiledebug", null, null, null, false);

        /// <summary>
        /// Sections are listed in display order. Each one is built on its own, so a failing section
        /// becomes Empty without affecting the others.
        /// </summary>
        public static Page Build(Context cx, BrowseSettings settings) {
            // Logged when the page is assembled. Each section logs its own failures separately
            // under its prefix.
            Log.WriteInfo("TIDAL landing");

            // The popular and staff-picks playlist queries appear twice under different fragment
            // types, so each tab gets its own section.
            return new Page("page.tidallanding", new PageItem[] {
                BuildMixesForYou(cx, settings),
                BuildTracksFragment(cx, settings, "page.tidallanding.recommended_new_tracks", "TIDAL recommended new tracks", tidal => GetNewTracksAsync(tidal, 0, 5)),
                BuildAlbumsFragment(cx, settings, "page.tidallanding.suggested_new_albums", "TIDAL suggested new albums", tidal => GetNewAlbumsAsync(tidal, 0, 18)),
                BuildPlaylistsFragment(cx, settings, "page.tidallanding.playlists_popular", "TIDAL popular playlists", tidal => GetPopularPlaylistsAsync(tidal, 0, 18)),
                BuildHistoryMixesFragment(cx, settings),
                BuildPlaylistsFragment(cx, settings, "page.tidallanding.just_updated_playlists", "TIDAL just updated playlists", tidal => GetRecentlyUpdatedPlaylistsAsync(tidal, 0, 18)),
                BuildGenresFragment(cx, settings),
                BuildPlaylistsFragment(cx, settings, "page.tidallanding.hires_headphone_playlists", "TIDAL HiRes headphone classics", tidal => GetHiResHeadphoneClassicsPlaylistsAsync(tidal, 0, 18)),
                BuildAlbumsFragment(cx, settings, "page.tidallanding.staff_picks_albums", "TIDAL staff picks albums", tidal => GetRecommendedAlbumsAsync(tidal, 0, 18)),
                BuildPlaylistsFragment(cx, settings, "page.tidallanding.staff_picks_playlists", "TIDAL staff picks playlists", tidal => GetRecommendedPlaylistsAsync(tidal, 0, 18)),
                BuildTracksFragment(cx, settings, "page.tidallanding.staff_picks_tracks", "TIDAL staff picks tracks", tidal => GetRecommendedTracksAsync(tidal, 0, 5)),
                BuildMoodsFragment(cx, settings),
                BuildAlbumsFragment(cx, settings, "page.tidallanding.top_albums", "TIDAL top albums", tidal => GetTopAlbumsAsync(tidal, 0, 18)),
                BuildTracksFragment(cx, settings, "page.tidallanding.top_tracks", "TIDAL top tracks", tidal => GetTopTracksAsync(tidal, 0, 5)),
                BuildAlbumsFragment(cx, settings, "page.tidallanding.rising_albums", "TIDAL rising albums", tidal => GetRisingAlbumsAsync(tidal, 0, 18)),
                BuildTracksFragment(cx, settings, "page.tidallanding.rising_tracks", "TIDAL rising tracks", tidal => GetRisingTracksAsync(tidal, 0, 5)),
                BuildPlaylistsFragment(cx, settings, "page.tidallanding.playlists_new", "TIDAL new playlists", tidal => GetNewPlaylistsAsync(tidal, 0, 18)),
                BuildPlaylistsFragment(cx, settings, "page.tidallanding.playlists_staff_picks", "TIDAL staff playlists", tidal => GetRecommendedPlaylistsAsync(tidal, 0, 18)),
                BuildPlaylistsFragment(cx, settings, "page.tidallanding.playlists_popular_playlist_tab", "TIDAL popular playlists", tidal => GetPopularPlaylistsAsync(tidal, 0, 18)),
                BuildPlaylistsFragment(cx, settings, "page.tidallanding.playlists_essential", "TIDAL essential playlists", tidal => GetEssentialPlaylistsAsync(tidal, 0, 18)),
                BuildFavoriteArtistsFragment(cx, settings),
                BuildAlbumsFragment(cx, settings, "page.tidallanding.collection_favorite_albums", "TIDAL favorites albums", tidal => GetFavoriteAlbumsAsync(tidal, 0, 18)),
                BuildTracksFragment(cx, settings, "page.tidallanding.collection_favorite_tracks", "TIDAL favorites tracks", tidal => GetFavoriteTracksAsync(tidal, 0, 5)),
            });
        }

        /// <summary>
        /// Serves a "view all" list of mixes. Returns null when the service is unavailable, the
        /// category is unknown, the request fails or something throws. Returns an empty "mixes"
        /// list when there are simply no items.
        /// </summary>
        public static async Task<JDictionary> FetchMixesAsync(Context cx, string category, BrowseSettings settings) {
            // The service reference is read on every call, so a missing service gives null before
            // any category lookup, the same answer as for an unknown category or a failed request.
            var tidal = cx.Api.Tidal;
            if (tidal == null) {
                return null;
            }

            // Categories are matched case-insensitively against MixViewAllFetchers. A null or
            // empty category is rejected before the lookup.
            if (string.IsNullOrEmpty(category) ||
                !MixViewAllFetchers.TryGetValue(category, out var fetcher)) {
                // The raw category goes into the log line, so a null category appears as blank
                // text after the equals sign.
                Log.WriteWarning($"TIDAL mixes unknown category={category}");
                return null;
            }

            // The fetch, the filtering and the payload build all sit in one try. An exception at
            // any of these steps turns into null instead of reaching the caller.
            try {
                // Always offset 0 with ViewAllMixesCount (100). A service with more mixes than
                // that has the rest cut off.
                var result = await fetcher(tidal, 0, ViewAllMixesCount);
                // A failed result becomes null. The result object itself is dropped here, unlike
                // the landing sections, which pass it on to Empty.
                if (!result.IsSuccess) {
                    Log.WriteWarning($"TIDAL mixes request failed status={result.Status}");
                    return null;
                }

                // A null Value and a null Items both leave playlists null and fall into the
                // empty-list branch below. Null entries are removed first because
                // BuildMixPayloadAsync reads PlaylistId from each one.
                var playlists = result.Value?.Items
                    ?.Where(x => x != null)
                    .ToList();

                // Nothing to show is reported as success with an empty list, not as null, so
                // callers can tell "no items" from "failed".
                if (playlists == null || playlists.Count == 0) {
                    return new JDictionary {
                        { "mixes", new JList() }
                    };
                }

                // Payloads are built concurrently, one library lookup per mix. Task.WhenAll keeps
                // the input order, so mixes keep the order the service returned them in.
                var mixPayloads = await Task.WhenAll(playlists.Select(async mix => await BuildMixPayloadAsync(cx, settings, mix)));

                // A payload is null only when neither the library lookup nor the playlist fallback
                // produced one. Those mixes are skipped. Example: 10 playlists with 2 null
                // payloads send 8 mixes, still in service order.
                var validPayloads = mixPayloads
                    .Where(x => x != null)
                    .ToList();

                // Also empty rather than null when every mix payload came back null.
                if (validPayloads.Count == 0) {
                    return new JDictionary {
                        { "mixes", new JList() }
                    };
                }

                // Uses the same "mixes" key as the landing mix rows, so a view-all list and a
                // landing row have the same shape.
                return new JDictionary {
                    { "mixes", validPayloads.AsJList() }
                };
            }
            catch (Exception ex) {
                // Interpolating the exception logs its full ToString text, stack trace included.
                // The caller sees only null.
                Log.WriteWarning($"TIDAL mixes threw exception: {ex}");
                return null;
            }
        }

        /// <summary>
        /// Sections report a missing service, a failed request or an empty result as Empty under
        /// the same fragment type, so the page keeps its layout and just drops the section.
        /// </summary>
        private static Builder BuildMixesForYou(Context cx, BrowseSettings settings) {
            // The lambda captures cx and settings. cx.Api.Tidal is read each time the function
            // runs, not when Build is called, so the service check reflects the moment the section
            // is built.
            var builder = new BuildFunction(async () => {
                var tidal = cx.Api.Tidal;
                if (tidal == null) {
                    // Empty with no result attached, since no request has been made yet.
                    return new Empty("page.tidallanding.mixes_for_you");
                }

                // This section needs genre browsing support, unlike history mixes, which check
                // only that the service is present.
                if (!tidal.SupportsGenreBrowsing) {
                    return new Empty("page.tidallanding.mixes_for_you");
                }

                try {
                    // 18 mixes from offset 0, the same landing-row size used for playlists and
                    // albums.
                    var result = await GetDailyMixesAsync(tidal, 0, 18);
                    if (!result.IsSuccess) {
                        Log.WriteWarning($"TIDAL mixes for you request failed with status={result.Status}");
                        // The failed result goes along with Empty. Exceptions produce Empty
                        // without a result, because no result exists then.
                        return new Empty("page.tidallanding.mixes_for_you", result: result);
                    }

                    // A success whose Value or Items is null counts as a content problem, not a
                    // status error. It is logged with its own message but still carries the result
                    // into Empty.
                    var mixes = result.Value?.Items;
                    if (mixes == null) {
                        Log.WriteWarning("TIDAL mixes for you request returned null items despite success");
                        return new Empty("page.tidallanding.mixes_for_you", result: result);
                    }

                    // Take(18) is applied after nulls are removed. Because the request asked for
                    // 18, it only trims anything when the service returns more than requested.
                    var usableMixes = mixes
                        .Where(x => x != null)
                        .Take(18)
                        .ToList();

                    // Reached when every returned entry was null, or when the service returned an
                    // empty list.
                    if (usableMixes.Count == 0) {
                        Log.WriteWarning("TIDAL mixes for you request yielded zero usable mixes");
                        return new Empty("page.tidallanding.mixes_for_you", result: result);
                    }

                    // All mix lookups run at once. BuildMixPayloadAsync catches its own exceptions
                    // and returns null, so one bad mix cannot fault the whole WhenAll.
                    var mixPayloads = await Task.WhenAll(
                        usableMixes.Select(async mix => await BuildMixPayloadAsync(cx, settings, mix))
                    );

                    var validPayloads = mixPayloads.Where(x => x != null).ToList();

                    // Example: 18 usable mixes whose library lookups all fail and whose fallbacks
                    // are null leave zero payloads, so the row becomes Empty even though the
                    // request succeeded.
                    if (validPayloads.Count == 0) {
                        Log.WriteWarning("TIDAL mixes for you failed to build payload for all mixes");
                        return new Empty("page.tidallanding.mixes_for_you", result: result);
                    }

                    // The same "mixes" wrapper that FetchMixesAsync returns, so the landing row
                    // and the view-all list hold entries of the same form.
                    var playlistsData = new JDictionary {
                        { "mixes", validPayloads.AsJList() }
                    };

                    // Logs the character length of the serialized payload, for sizing the row in
                    // trace logs.
                    Log.WriteTrace($"TIDAL mixes for you payload size={playlistsData.ToOneLine().Length}");

                    // A single-item Group. The Json item's fragment type matches the one every
                    // Empty in this method uses, so the section keeps one identity whatever the
                    // outcome.
                    return new Group(new PageItem[] {
                        new Json("page.tidallanding.mixes_for_you", playlistsData)
                    });
                }
                catch (Exception ex) {
                    // Catches exceptions from the query task, including a fault set by
                    // InvokePartialList when the service call throws synchronously, and any
                    // exception raised while the payloads are built.
                    Log.WriteWarning($"TIDAL mixes for you threw exception: {ex}");
                    return new Empty("page.tidallanding.mixes_for_you");
                }
            });

            // Build places this Builder in its item array; the BuildFunction inside is what
            // produces the section's content.
            return new Builder(builder);
        }

        /// <summary>
        /// Mirrors BuildMixesForYou for history mixes, but without the genre browsing check.
        /// </summary>
        private static Builder BuildHistoryMixesFragment(Context cx, BrowseSettings settings) {
            var builder = new BuildFunction(async () => {
                var tidal = cx.Api.Tidal;
                // Only the service is checked. This row can still be built when the mixes-for-you
                // row is Empty because SupportsGenreBrowsing is false.
                if (tidal == null) {
                    return new Empty("page.tidallanding.history_mixes");
                }

                try {
                    // Same request shape as mixes for you, 18 from offset 0, but against the
                    // history mixes query.
                    var result = await GetHistoryMixesAsync(tidal, 0, 18);
                    if (!result.IsSuccess) {
                        Log.WriteWarning($"TIDAL history mixes request failed with status={result.Status}");
                        return new Empty("page.tidallanding.history_mixes", result: result);
                    }

                    // Null Value and null Items take this branch; a list of only null entries
                    // takes the zero-usable branch below, with its own log line.
                    var mixes = result.Value?.Items;
                    if (mixes == null) {
                        Log.WriteWarning("TIDAL history mixes request returned null items despite success");
                        return new Empty("page.tidallanding.history_mixes", result: result);
                    }

                    var usableMixes = mixes
                        .Where(x => x != null)
                        .Take(18)
                        .ToList();

                    if (usableMixes.Count == 0) {
                        Log.WriteWarning("TIDAL history mixes request yielded zero usable mixes (after filtering nulls)");
                        return new Empty("page.tidallanding.history_mixes", result: result);
                    }

                    // History mixes go through the same BuildMixPayloadAsync, so a failed library
                    // lookup falls back to the playlist-based ArtistMix payload exactly as in
                    // mixes for you.
                    var mixPayloads = await Task.WhenAll(
                        usableMixes.Select(async mix => await BuildMixPayloadAsync(cx, settings, mix))
                    );

                    var validPayloads = mixPayloads.Where(x => x != null).ToList();

                    // Every mix failed to produce a payload, so the section is dropped but the
                    // successful request is still attached to Empty.
                    if (validPayloads.Count == 0) {
                        Log.WriteWarning("TIDAL history mixes failed to build payload for all mixes");
                        return new Empty("page.tidallanding.history_mixes", result: result);
                    }

                    var playlistsData = new JDictionary {
                        { "mixes", validPayloads.AsJList() }
                    };

                    Log.WriteTrace($"TIDAL history mixes payload size={playlistsData.ToOneLine().Length}");

                    // Uses the history_mixes fragment type; apart from that and the log text, the
                    // output shape is identical to mixes for you.
                    return new Group(new PageItem[] {
                        new Json("page.tidallanding.history_mixes", playlistsData)
                    });
                }
                catch (Exception ex) {
                    // As in mixes for you, an exception leaves nothing to attach, so Empty has no
                    // result.
                    Log.WriteWarning($"TIDAL history mixes threw exception: {ex}");
                    return new Empty("page.tidallanding.history_mixes");
                }
            });

            return new Builder(builder);
        }

        /// <summary>
        /// Prefers the full mix from the library. On a failed result, a null value or an exception
        /// it falls back to a payload built from the playlist fields alone. Returns null only when
        /// that fallback is also null.
        /// </summary>
        private static async Task<JDictionary> BuildMixPayloadAsync(Context cx, BrowseSettings settings, Playlist playlist) {
            // The try covers only the library lookup. The fallback below runs outside it, so an
            // exception inside BuildMixPayloadFromPlaylist propagates to the caller, where the
            // callers' own try blocks handle it.
            try {
                // settings may be null; the null-conditional then passes null as the localization
                // languages.
                var mixResult = await cx.Api.Library.GetMix(
                    playlist.PlaylistId,
                    settings?.LocalizationLanguages
                );

                // A success with a null Value is treated like a failure: it falls through to the
                // warning and then to the fallback.
                if (mixResult.IsSuccess && mixResult.Value != null) {
                    // The library result is returned as MixToApi produces it; none of the fallback
                    // fields below are merged into it.
                    return mixResult.Value.MixToApi();
                }

                // Status and error text are logged, then execution continues to the fallback
                // rather than returning.
                Log.WriteWarning(
                    $"TIDAL mix payload library fetch failed playlistId={playlist.PlaylistId.SooidToApi()} status={mixResult.Status} errorText={mixResult.ErrorText}"
                );
            }
            catch (Exception ex) {
                Log.WriteWarning(
                    $"TIDAL mix payload library fetch threw exception playlistId={playlist.PlaylistId.SooidToApi()} exception={ex}"
                );
            }

            // The fallback is reached both after a failed library result and after an exception,
            // since only the success path returns early.
            var fallback = BuildMixPayloadFromPlaylist(playlist);
            // BuildMixPayloadFromPlaylist returns null only for a null playlist, so this warning
            // marks that case.
            if (fallback == null) {
                Log.WriteWarning($"TIDAL mix payload fallback unavailable playlistId={playlist.PlaylistId.SooidToApi()}");
            }

            return fallback;
        }

        /// <summary>
        /// Builds a minimal ArtistMix payload from playlist fields. Example: with Name empty and
        /// SampleArtistNames ["", "A", "B"], touchstones become ["A", "B"] and artistName becomes
        /// "A". If both are empty, the name is "Mix".
        /// </summary>
        private static JDictionary BuildMixPayloadFromPlaylist(Playlist playlist) {
            // A null playlist gives null, which every caller then filters out with its non-null
            // check.
            if (playlist == null) {
                return null;
            }

            // A cover image wins over the image list. With neither present, avatarUri is null and
            // the payload still carries both keys.
            var avatarUri = playlist.CoverImage != null
                ? playlist.CoverImage.ImageToApi()
                : playlist.Images?.FirstOrDefault()?.ImageToApi();

            // Blank names are dropped and at most four are kept. A null list becomes empty, so
            // touchstones is never null.
            var touchstones = playlist.SampleArtistNames?
                                  .Where(x => !string.IsNullOrWhiteSpace(x))
                                  .Take(4)
                                  .ToList() ?? new List<string>();

            // The playlist name takes priority. Touchstones are only a fallback when the name is
            // blank.
            var artistName = string.IsNullOrWhiteSpace(playlist.Name)
                                 ? touchstones.FirstOrDefault()
                                 : playlist.Name;

            // Reached when the name is blank and there is no non-blank sample artist, including
            // when SampleArtistNames is null, so artistName is never null or blank in the payload.
            if (string.IsNullOrWhiteSpace(artistName)) {
                artistName = "Mix";
            }

            // The same avatarUri value goes under both avatarUri and photoUri, so the two always
            // match. Example: with CoverImage null and Images [a, b], both keys hold a's
            // ImageToApi value; with neither present, both are null.
            return new JDictionary {
                { "mixId", playlist.PlaylistId.SooidToApi() },
                { "descriptionType", "ArtistMix" },
                {
                    "artistMixDescription", new JDictionary {
                        { "artistName", artistName },
                        { "touchstones", touchstones.AsJList() },
                        { "avatarUri", avatarUri },
                        { "photoUri", avatarUri }
                    }
                }
            };
        }

        /// <summary>
        /// Playlist section for one genre. Unlike the album and track sections, it emits only the
        /// Json item, with no metadata objects.
        /// </summary>
        private static Builder BuildGenrePlaylistsFragment(Context cx, BrowseSettings settings, TidalGenre genre, string fragmentType, string logPrefix) {
            // The genre is captured, so every run of this section queries the same genre object
            // that BuildGenre created, including its Name.
            var builder = new BuildFunction(async () => {
                var tidal = cx.Api.Tidal;
                if (tidal == null) {
                    return new Empty(fragmentType);
                }

                // Checked after the service check. A service without genre browsing gives Empty
                // with no request and no log line.
                if (!tidal.SupportsGenreBrowsing) {
                    return new Empty(fragmentType);
                }

                try {
                    // The landing-page genre section asks for the first 18 playlists. The view-all
                    // variant asks for ViewAllPlaylistsCount.
                    var result = await GetGenrePlaylistsAsync(tidal, genre, 0, 18);
                    // A failed status is logged and attached to Empty, the same way as the generic
                    // playlist section.
                    if (!result.IsSuccess) {
                        Log.WriteWarning($"{logPrefix} request failed with status={result.Status}");
                        return new Empty(fragmentType, result: result);
                    }

                    // A null Value, a null Items and an all-null list all reach the single
                    // zero-usable branch below; unlike BuildPlaylistsFragment, they are not logged
                    // separately.
                    var playlists = result.Value?.Items?
                                       .Where(p => p != null)
                                       .ToList();

                    if (playlists == null || playlists.Count == 0) {
                        Log.WriteWarning($"{logPrefix} request yielded zero usable playlists");
                        return new Empty(fragmentType, result: result);
                    }

                    // The inner catch separates serialization failures from request failures and
                    // keeps the result for Empty. The outer catch has none to pass.
                    try {
                        var playlistsData = new JDictionary {
                            { "playlists", playlists.Select(p => p.PlaylistToApi()).AsJList() }
                        };

                        Log.WriteTrace($"{logPrefix} payload size={playlistsData.ToOneLine().Length}");

                        // The group holds only this Json item, so each playlist entry carries just
                        // what PlaylistToApi puts in it.
                        var py = new Json(fragmentType, playlistsData);
                        return new Group(new PageItem[] { py });
                    }
                    catch (Exception payloadEx) {
                        Log.WriteWarning($"{logPrefix} failed while building payload: {payloadEx}");
                        return new Empty(fragmentType, result: result);
                    }
                }
                catch (Exception ex) {
                    // Covers the request itself, including a task faulted by InvokePartialList.
                    Log.WriteWarning($"{logPrefix} threw exception: {ex}");
                    return new Empty(fragmentType);
                }
            });

            return new Builder(builder);
        }

        /// <summary>
        /// View-all playlists for a category key in PlaylistViewAllFetchers. It follows the same
        /// null-versus-empty rules as FetchMixesAsync.
        /// </summary>
        public static async Task<JDictionary> FetchPlaylistsAsync(Context cx, string category, BrowseSettings settings) {
            // Same early null for a missing service as the other view-all fetches.
            var tidal = cx.Api.Tidal;
            if (tidal == null) {
                return null;
            }

            // Example: "STAFFPICKS" finds the staffPicks entry because the table uses
            // OrdinalIgnoreCase, but "staff_picks" finds nothing and yields null.
            if (string.IsNullOrEmpty(category) ||
                !PlaylistViewAllFetchers.TryGetValue(category, out var fetcher)) {
                Log.WriteWarning($"TIDAL playlists unknown category={category}");
                return null;
            }

            try {
                // One page of ViewAllPlaylistsCount (100) from offset 0.
                var result = await fetcher(tidal, 0, ViewAllPlaylistsCount);
                if (!result.IsSuccess) {
                    Log.WriteWarning($"TIDAL playlists request failed status={result.Status}");
                    return null;
                }

                var playlists = result.Value?.Items?
                                    .Where(p => p != null)
                                    .ToList();

                // A null Value, a null Items or an all-null list gives an empty "playlists" list,
                // not null.
                if (playlists == null || playlists.Count == 0) {
                    return new JDictionary {
                        { "playlists", new JList() }
                    };
                }

                // Each entry is a full PlaylistToApi object, unlike the album and track fetches,
                // which send only ids.
                return new JDictionary {
                    { "playlists", playlists.Select(p => p.PlaylistToApi()).AsJList() }
                };
            }
            catch (Exception ex) {
                // Any exception after the key lookup ends here and gives null, the same as a
                // failed status.
                Log.WriteWarning($"TIDAL playlists threw exception: {ex}");
                return null;
            }
        }

        /// <summary>
        /// Generic playlist section. The fetcher decides the query and the count, so the same
        /// builder serves every playlist row in Build.
        /// </summary>
        internal static PageItem BuildPlaylistsFragment(Context cx, BrowseSettings settings, string fragmentType, string logPrefix, Func<Zalsabex.Broker.Api.Tidal, Task<Base.Result<PartialList<Playlist>>>> fetcher) {
            // The fetcher holds its own offset and count, so this builder never sees them. Build
            // passes 18 from offset 0 for every playlist row, so rows differ only in query,
            // fragment type and log prefix.
            var builder = new BuildFunction(async () => {
                var tidal = cx.Api.Tidal;
                if (tidal == null) {
                    return new Empty(fragmentType);
                }

                try {
                    // Any exception from the fetcher, thrown synchronously or carried by the task,
                    // reaches the outer catch.
                    var result = await fetcher(tidal);
                    if (!result.IsSuccess) {
                        Log.WriteWarning($"{logPrefix} request failed with status={result.Status}");
                        return new Empty(fragmentType, result: result);
                    }

                    // A success with null items is logged separately from a success with only null
                    // entries, so the two can be told apart in logs.
                    var items = result.Value?.Items;
                    if (items == null) {
                        Log.WriteWarning($"{logPrefix} request returned null items despite success");
                        return new Empty(fragmentType, result: result);
                    }

                    // Null entries are dropped, but the list is not capped here; the row holds
                    // whatever number the fetcher returned.
                    var playlists = items.Where(p => p != null).ToList();
                    if (playlists.Count == 0) {
                        Log.WriteWarning($"{logPrefix} request yielded zero usable playlists");
                        return new Empty(fragmentType, result: result);
                    }

                    // A serialization failure here still carries the successful result into Empty,
                    // which separates it from a request failure.
                    try {
                        var playlistsData = new JDictionary {
                            { "playlists", playlists.Select(p => p.PlaylistToApi()).AsJList() }
                        };

                        Log.WriteTrace($"{logPrefix} payload size={playlistsData.ToOneLine().Length}");
                        return new Group(new PageItem[] { new Json(fragmentType, playlistsData) });
                    }
                    catch (Exception payloadex) {
                        Log.WriteWarning($"{logPrefix} failed while building payload: {payloadex}");
                        return new Empty(fragmentType, result: result);
                    }
                }
                catch (Exception ex) {
                    // Exceptions from the request leave no result to attach.
                    Log.WriteWarning($"{logPrefix} threw exception: {ex}");
                    return new Empty(fragmentType);
                }
            });

            // The method is declared to return PageItem and returns a Builder, which is how Build
            // can put it in the same array as the other sections.
            return new Builder(builder);
        }

        /// <summary>
        /// View-all albums for a key in AlbumViewAllFetchers. Only album ids are returned, with no
        /// metadata objects.
        /// </summary>
        public static async Task<JDictionary> FetchAlbumsAsync(Context cx, string category, BrowseSettings settings) {
            // Same null-versus-empty contract as FetchPlaylistsAsync, with keys taken from
            // AlbumViewAllFetchers.
            var tidal = cx.Api.Tidal;
            if (tidal == null) {
                return null;
            }

            if (string.IsNullOrEmpty(category) ||
                !AlbumViewAllFetchers.TryGetValue(category, out var fetcher)) {
                Log.WriteWarning($"TIDAL albums unknown category={category}");
                return null;
            }

            try {
                // ViewAllAlbumsCount (100) from offset 0 in one request.
                var result = await fetcher(tidal, 0, ViewAllAlbumsCount);
                if (!result.IsSuccess) {
                    Log.WriteWarning($"TIDAL albums request failed status={result.Status}");
                    return null;
                }

                // A null Value or null Items leaves albums null, which the next check turns into
                // an empty list.
                var albums = result.Value?.Items
                                 ?.Where(a => a != null)
                                 .ToList();

                if (albums == null || albums.Count == 0) {
                    return new JDictionary {
                        { "albums", new JList() }
                    };
                }

                // Only ids are sent; this response attaches no metadata objects for the albums.
                return new JDictionary {
                    { "albums", albums.Select(a => a.AlbumIdToApi()).AsJList() }
                };
            }
            catch (Exception ex) {
                Log.WriteWarning($"TIDAL albums threw exception: {ex}");
                return null;
            }
        }

        /// <summary>
        /// Album section. The metadata objects come before the Json item in the group, so the
        /// albums it references are sent along with it.
        /// </summary>
        private static Builder BuildAlbumsFragment(Context cx, BrowseSettings settings, string fragmentType, string logPrefix, Func<Zalsabex.Broker.Api.Tidal, Task<Base.Result<PartialList<AlbumLite>>>> fetcher) {
            // Build uses this for five album rows, each asking for 18 albums from offset 0 through
            // its fetcher.
            var builder = new BuildFunction(async () => {
                var tidal = cx.Api.Tidal;
                if (tidal == null) {
                    return new Empty(fragmentType);
                }

                try {
                    // The fetcher decides the query; this builder only checks and reshapes the
                    // result.
                    var result = await fetcher(tidal);
                    if (!result.IsSuccess) {
                        Log.WriteWarning($"{logPrefix} request failed with status={result.Status}");
                        return new Empty(fragmentType, result: result);
                    }

                    var items = result.Value?.Items;
                    if (items == null) {
                        Log.WriteWarning($"{logPrefix} request returned null items despite success");
                        return new Empty(fragmentType, result: result);
                    }

                    // No cap: every non-null album goes into both the id list and the metadata
                    // objects, built from the same list, so the two match one for one.
                    var albums = items.Where(a => a != null).ToList();
                    if (albums.Count == 0) {
                        Log.WriteWarning($"{logPrefix} request yielded zero usable albums");
                        return new Empty(fragmentType, result: result);
                    }

                    try {
                        // Album ids only, under "albums"; details come from the metadata objects
                        // placed beside them in the group.
                        var albumsData = new JDictionary {
                            { "albums", albums.Select(a => a.AlbumIdToApi()).AsJList() }
                        };

                        // This log call and both payload steps run inside the inner try, so an
                        // exception in any of them becomes Empty with the result attached.
                        Log.WriteTrace($"{logPrefix} payload size={albumsData.ToOneLine().Length}");
                        // Order in the group is metadata first, then the id list.
                        return new Group(new PageItem[] { albums.ToApiMetadataObjects(cx, settings, Priority.Default), new Json(fragmentType, albumsData) });
                    }
                    catch (Exception payloadex) {
                        // Covers AlbumIdToApi, ToApiMetadataObjects and the size log, since all
                        // three run inside this try.
                        Log.WriteWarning($"{logPrefix} failed while building payload: {payloadex}");
                        return new Empty(fragmentType, result: result);
                    }
                }
                catch (Exception ex) {
                    Log.WriteWarning($"{logPrefix} threw exception: {ex}");
                    return new Empty(fragmentType);
                }
            });

            return new Builder(builder);
        }

        /// <summary>
        /// View-all tracks for a key in TrackViewAllFetchers. Only track ids are returned.
        /// </summary>
        public static async Task<JDictionary> FetchTracksAsync(Context cx, string category, BrowseSettings settings) {
            // Same null-versus-empty contract as the other view-all fetches, with keys from
            // TrackViewAllFetchers.
            var tidal = cx.Api.Tidal;
            if (tidal == null) {
                return null;
            }

            if (string.IsNullOrEmpty(category) ||
                !TrackViewAllFetchers.TryGetValue(category, out var fetcher)) {
                Log.WriteWarning($"TIDAL tracks unknown category={category}");
                return null;
            }

            try {
                // ViewAllTracksCount (100) from offset 0, far more than the 5 tracks the landing
                // rows ask for.
                var result = await fetcher(tidal, 0, ViewAllTracksCount);
                if (!result.IsSuccess) {
                    Log.WriteWarning($"TIDAL tracks request failed status={result.Status}");
                    return null;
                }

                // Null entries are dropped before the ids are built, so TrackIdToApi never sees
                // null.
                var tracks = result.Value?.Items
                                 ?.Where(t => t != null)
                                 .ToList();

                if (tracks == null || tracks.Count == 0) {
                    return new JDictionary {
                        { "tracks", new JList() }
                    };
                }

                // Ids only, with no metadata objects, as in FetchAlbumsAsync.
                return new JDictionary {
                    { "tracks", tracks.Select(t => t.TrackIdToApi()).AsJList() }
                };
            }
            catch (Exception ex) {
                Log.WriteWarning($"TIDAL tracks threw exception: {ex}");
                return null;
            }
        }

        /// <summary>
        /// Track section. Built the same way as the album section, with metadata objects placed
        /// before the id list.
        /// </summary>
        private static Builder BuildTracksFragment(Context cx, BrowseSettings settings, string fragmentType, string logPrefix, Func<Zalsabex.Broker.Api.Tidal, Task<Base.Result<PartialList<TrackLite>>>> fetcher) {
            // Build uses this for six track rows, each fetcher asking for 5 tracks from offset 0.
            var builder = new BuildFunction(async () => {
                var tidal = cx.Api.Tidal;
                if (tidal == null) {
                    return new Empty(fragmentType);
                }

                try {
                    var result = await fetcher(tidal);
                    if (!result.IsSuccess) {
                        Log.WriteWarning($"{logPrefix} request failed with status={result.Status}");
                        return new Empty(fragmentType, result: result);
                    }

                    var items = result.Value?.Items;
                    if (items == null) {
                        Log.WriteWarning($"{logPrefix} request returned null items despite success");
                        return new Empty(fragmentType, result: result);
                    }

                    // Not capped here; the row holds as many non-null tracks as the fetcher
                    // returned.
                    var tracks = items.Where(t => t != null).ToList();
                    if (tracks.Count == 0) {
                        Log.WriteWarning($"{logPrefix} request yielded zero usable tracks");
                        return new Empty(fragmentType, result: result);
                    }

                    try {
                        var tracksData = new JDictionary {
                            { "tracks", tracks.Select(t => t.TrackIdToApi()).AsJList() }
                        };

                        Log.WriteTrace($"{logPrefix} payload size={tracksData.ToOneLine().Length}");
                        // Same order as the album section: metadata first, then the id list, both
                        // built from the same filtered tracks.
                        return new Group(new PageItem[] { tracks.ToApiMetadataObjects(cx, settings, Priority.Default), new Json(fragmentType, tracksData) });
                    }
                    catch (Exception payloadex) {
                        // The successful result is kept on Empty, which separates a payload
                        // failure from a request failure.
                        Log.WriteWarning($"{logPrefix} failed while building payload: {payloadex}");
                        return new Empty(fragmentType, result: result);
                    }
                }
                catch (Exception ex) {
                    Log.WriteWarning($"{logPrefix} threw exception: {ex}");
                    return new Empty(fragmentType);
                }
            });

            return new Builder(builder);
        }

        /// <summary>
        /// Maps the client's category key to a fetcher. Keys are case-insensitive, and an unlisted
        /// key makes FetchPlaylistsAsync return null.
        /// </summary>
        private static readonly Dictionary<string, Func<Zalsabex.Broker.Api.Tidal, int, int, Task<Base.Result<PartialList<Playlist>>>>> PlaylistViewAllFetchers = new Dictionary<string, Func<Zalsabex.Broker.Api.Tidal, int, int, Task<Base.Result<PartialList<Playlist>>>>>(StringComparer.OrdinalIgnoreCase) {
            { "new", (tidal, offset, count) => GetNewPlaylistsAsync(tidal, offset, count) },
            { "staffPicks", (tidal, offset, count) => GetRecommendedPlaylistsAsync(tidal, offset, count) },
            { "popular", (tidal, offset, count) => GetPopularPlaylistsAsync(tidal, offset, count) },
            { "essentials", (tidal, offset, count) => GetEssentialPlaylistsAsync(tidal, offset, count) },
            { "justUpdated", (tidal, offset, count) => GetRecentlyUpdatedPlaylistsAsync(tidal, offset, count) },
            { "hiresHeadphone", (tidal, offset, count) => GetHiResHeadphoneClassicsPlaylistsAsync(tidal, offset, count) }
        };

        /// <summary>
        /// Keys for FetchAlbumsAsync, matched case-insensitively.
        /// </summary>
        private static readonly Dictionary<string, Func<Zalsabex.Broker.Api.Tidal, int, int, Task<Base.Result<PartialList<AlbumLite>>>>> AlbumViewAllFetchers = new Dictionary<string, Func<Zalsabex.Broker.Api.Tidal, int, int, Task<Base.Result<PartialList<AlbumLite>>>>>(StringComparer.OrdinalIgnoreCase) {
            { "suggestedNewAlbums", (tidal, offset, count) => GetNewAlbumsAsync(tidal, offset, count) },
            { "staffPicksAlbums", (tidal, offset, count) => GetRecommendedAlbumsAsync(tidal, offset, count) },
            { "risingAlbums", (tidal, offset, count) => GetRisingAlbumsAsync(tidal, offset, count) },
            { "topAlbums", (tidal, offset, count) => GetTopAlbumsAsync(tidal, offset, count) },
            { "favoriteAlbums", (tidal, offset, count) => GetFavoriteAlbumsAsync(tidal, offset, count) },
        };

        /// <summary>
        /// Keys for FetchTracksAsync, matched case-insensitively.
        /// </summary>
        private static readonly Dictionary<string, Func<Zalsabex.Broker.Api.Tidal, int, int, Task<Base.Result<PartialList<TrackLite>>>>> TrackViewAllFetchers = new Dictionary<string, Func<Zalsabex.Broker.Api.Tidal, int, int, Task<Base.Result<PartialList<TrackLite>>>>>(StringComparer.OrdinalIgnoreCase) {
            { "recommendedNewTracks", (tidal, offset, count) => GetNewTracksAsync(tidal, offset, count) },
            { "staffPicksTracks", (tidal, offset, count) => GetRecommendedTracksAsync(tidal, offset, count) },
            { "risingTracks", (tidal, offset, count) => GetRisingTracksAsync(tidal, offset, count) },
            { "topTracks", (tidal, offset, count) => GetTopTracksAsync(tidal, offset, count) },
            { "favoriteTracks", (tidal, offset, count) => GetFavoriteTracksAsync(tidal, offset, count) },
        };

        /// <summary>
        /// Keys for FetchMixesAsync. Both entries return playlists, which are then resolved into
        /// mix payloads.
        /// </summary>
        private static readonly Dictionary<string, Func<Zalsabex.Broker.Api.Tidal, int, int, Task<Base.Result<PartialList<Playlist>>>>> MixViewAllFetchers = new Dictionary<string, Func<Zalsabex.Broker.Api.Tidal, int, int, Task<Base.Result<PartialList<Playlist>>>>>(StringComparer.OrdinalIgnoreCase) {
            { "mixesForYou", (tidal, offset, count) => GetDailyMixesAsync(tidal, offset, count) },
            { "historyMixes", (tidal, offset, count) => GetHistoryMixesAsync(tidal, offset, count) }
        };

        /// <summary>
        /// Each of these wrappers binds one service query and its paging arguments into the invoker
        /// shape that InvokePartialList expects; the adapter supplies the callback cb.
        /// </summary>
        private static Task<Base.Result<PartialList<Playlist>>> GetDailyMixesAsync(Zalsabex.Broker.Api.Tidal tidal, int offset, int count) {
            return InvokePartialList<Playlist>(cb => tidal.GetDailyMixes(offset, count, cb));
        }

        private static Task<Base.Result<PartialList<AlbumLite>>> GetNewAlbumsAsync(Zalsabex.Broker.Api.Tidal tidal, int offset, int count) {
            return InvokePartialList<AlbumLite>(cb => tidal.GetNewAlbums(offset, count, cb));
        }

        private static Task<Base.Result<PartialList<TrackLite>>> GetNewTracksAsync(Zalsabex.Broker.Api.Tidal tidal, int offset, int count) {
            return InvokePartialList<TrackLite>(cb => tidal.GetNewTracks(offset, count, cb));
        }

        private static Task<Base.Result<PartialList<AlbumLite>>> GetRecommendedAlbumsAsync(Zalsabex.Broker.Api.Tidal tidal, int offset, int count) {
            return InvokePartialList<AlbumLite>(cb => tidal.GetRecommendedAlbums(offset, count, cb));
        }

        /// <summary>
        /// Internal rather than private, so it can be reached from elsewhere in the assembly, not
        /// only from this class.
        /// </summary>
        internal static Task<Base.Result<PartialList<Playlist>>> GetRecommendedPlaylistsAsync(Zalsabex.Broker.Api.Tidal tidal, int offset, int count) {
            return InvokePartialList<Playlist>(cb => tidal.GetRecommendedPlaylists(offset, count, cb));
        }

        private static Task<Base.Result<PartialList<TrackLite>>> GetRecommendedTracksAsync(Zalsabex.Broker.Api.Tidal tidal, int offset, int count) {
            return InvokePartialList<TrackLite>(cb => tidal.GetRecommendedTracks(offset, count, cb));
        }

        private static Task<Base.Result<PartialList<AlbumLite>>> GetTopAlbumsAsync(Zalsabex.Broker.Api.Tidal tidal, int offset, int count) {
            return InvokePartialList<AlbumLite>(cb => tidal.GetTopAlbums(offset, count, cb));
        }

        private static Task<Base.Result<PartialList<TrackLite>>> GetTopTracksAsync(Zalsabex.Broker.Api.Tidal tidal, int offset, int count) {
            return InvokePartialList<TrackLite>(cb => tidal.GetTopTracks(offset, count, cb));
        }

        private static Task<Base.Result<PartialList<AlbumLite>>> GetRisingAlbumsAsync(Zalsabex.Broker.Api.Tidal tidal, int offset, int count) {
            return InvokePartialList<AlbumLite>(cb => tidal.GetRisingAlbums(offset, count, cb));
        }

        private static Task<Base.Result<PartialList<TrackLite>>> GetRisingTracksAsync(Zalsabex.Broker.Api.Tidal tidal, int offset, int count) {
            return InvokePartialList<TrackLite>(cb => tidal.GetRisingTracks(offset, count, cb));
        }

        private static Task<Base.Result<PartialList<Playlist>>> GetNewPlaylistsAsync(Zalsabex.Broker.Api.Tidal tidal, int offset, int count) {
            return InvokePartialList<Playlist>(cb => tidal.GetNewPlaylists(offset, count, cb));
        }

        private static Task<Base.Result<PartialList<Playlist>>> GetExclusivePlaylistsAsync(Zalsabex.Broker.Api.Tidal tidal, int offset, int count) {
            return InvokePartialList<Playlist>(cb => tidal.GetExclusivePlaylists(offset, count, cb));
        }

        /// <summary>
        /// Backs the HiRes headphone row in Build and the hiresHeadphone key in
        /// PlaylistViewAllFetchers.
        /// </summary>
        private static Task<Base.Result<PartialList<Playlist>>> GetHiResHeadphoneClassicsPlaylistsAsync(Zalsabex.Broker.Api.Tidal tidal, int offset, int count) {
            return InvokePartialList<Playlist>(cb => tidal.GetHiResHeadphoneClassicsPlaylists(offset, count, cb));
        }

        private static Task<Base.Result<PartialList<Playlist>>> GetPopularPlaylistsAsync(Zalsabex.Broker.Api.Tidal tidal, int offset, int count) {
            return InvokePartialList<Playlist>(cb => tidal.GetPopularPlaylists(offset, count, cb));
        }

        private static Task<Base.Result<PartialList<Playlist>>> GetEssentialPlaylistsAsync(Zalsabex.Broker.Api.Tidal tidal, int offset, int count) {
            return InvokePartialList<Playlist>(cb => tidal.GetEssentialPlaylists(offset, count, cb));
        }

        private static Task<Base.Result<PartialList<Playlist>>> GetRecentlyUpdatedPlaylistsAsync(Zalsabex.Broker.Api.Tidal tidal, int offset, int count) {
            return InvokePartialList<Playlist>(cb => tidal.GetRecentlyUpdatedPlaylists(offset, count, cb));
        }

        /// <summary>
        /// Backs both the history mixes landing row and the historyMixes view-all key.
        /// </summary>
        private static Task<Base.Result<PartialList<Playlist>>> GetHistoryMixesAsync(Zalsabex.Broker.Api.Tidal tidal, int offset, int count) {
            return InvokePartialList<Playlist>(cb => tidal.GetHistoryMixes(offset, count, cb));
        }

        private static Task<Base.Result<PartialList<Playlist>>> GetForgottenPlaylistsAsync(Zalsabex.Broker.Api.Tidal tidal, int offset, int count) {
            return InvokePartialList<Playlist>(cb => tidal.GetForgottenFavoritePlaylists(offset, count, cb));
        }

        /// <summary>
        /// The genre object is passed through as given. The genre fetches build it with Path only,
        /// while BuildGenre also sets Name.
        /// </summary>
        private static Task<Base.Result<PartialList<Playlist>>> GetGenrePlaylistsAsync(Zalsabex.Broker.Api.Tidal tidal, TidalGenre genre, int offset, int count) {
            return InvokePartialList<Playlist>(cb => tidal.GetGenrePlaylists(genre, offset, count, cb));
        }

        /// <summary>
        /// The mood object comes from BuildMood with both Path and Name set.
        /// </summary>
        private static Task<Base.Result<PartialList<Playlist>>> GetMoodPlaylistsAsync(Zalsabex.Broker.Api.Tidal tidal, TidalMood mood, int offset, int count) {
            return InvokePartialList<Playlist>(cb => tidal.GetMoodPlaylists(mood, offset, count, cb));
        }

        private static Task<Base.Result<PartialList<AlbumLite>>> GetGenreAlbumsAsync(Zalsabex.Broker.Api.Tidal tidal, TidalGenre genre, int offset, int count) {
            return InvokePartialList<AlbumLite>(cb => tidal.GetGenreAlbums(genre, offset, count, cb));
        }

        private static Task<Base.Result<PartialList<TrackLite>>> GetGenreTracksAsync(Zalsabex.Broker.Api.Tidal tidal, TidalGenre genre, int offset, int count) {
            return InvokePartialList<TrackLite>(cb => tidal.GetGenreTracks(genre, offset, count, cb));
        }

        /// <summary>
        /// Genre lookups need a non-empty path and genre browsing support. Only Path is set on the
        /// genre here, not Name.
        /// </summary>
        public static async Task<JDictionary> FetchGenrePlaylistsAsync(Context cx, string genrePath, BrowseSettings settings) {
            // Returns the same "playlists" shape as FetchPlaylistsAsync, but for one genre path
            // and not a category key.
            var tidal = cx.Api.Tidal;
            if (tidal == null) {
                return null;
            }

            // The path is checked before the capability, so an empty path is logged as such even
            // on a service without genre browsing.
            if (string.IsNullOrEmpty(genrePath)) {
                Log.WriteWarning("TIDAL genre playlists: empty genrePath");
                return null;
            }

            // Returns null instead of an empty list, so the caller sees an unsupported service as
            // a failure.
            if (!tidal.SupportsGenreBrowsing) {
                Log.WriteWarning("TIDAL genre playlists: genre browsing not supported");
                return null;
            }

            try {
                // Built inside the try, so even building the genre object cannot throw out of this
                // method.
                var genre = new TidalGenre { Path = genrePath };
                // ViewAllPlaylistsCount (100) from offset 0, against the 18 that the genre landing
                // row requests.
                var result = await GetGenrePlaylistsAsync(tidal, genre, 0, ViewAllPlaylistsCount);

                if (!result.IsSuccess) {
                    Log.WriteWarning($"TIDAL genre playlists failed status={result.Status}");
                    return null;
                }

                var playlists = result.Value?.Items?
                                    .Where(p => p != null)
                                    .ToList();

                // An empty result is returned as an empty list, which tells the caller the genre
                // exists but holds nothing.
                if (playlists == null || playlists.Count == 0) {
                    return new JDictionary {
                        { "playlists", new JList() }
                    };
                }

                return new JDictionary {
                    { "playlists", playlists.Select(p => p.PlaylistToApi()).AsJList() }
                };
            }
            catch (Exception ex) {
                Log.WriteWarning($"TIDAL genre playlists threw: {ex}");
                return null;
            }
        }

        /// <summary>
        /// Same preconditions and null-versus-empty rules as FetchGenrePlaylistsAsync, returning
        /// album ids.
        /// </summary>
        public static async Task<JDictionary> FetchGenreAlbumsAsync(Context cx, string genrePath, BrowseSettings settings) {
            // Checks run in the same order as FetchGenrePlaylistsAsync: service, path, then genre
            // browsing support.
            var tidal = cx.Api.Tidal;
            if (tidal == null) {
                return null;
            }

            if (string.IsNullOrEmpty(genrePath)) {
                Log.WriteWarning("TIDAL genre albums: empty genrePath");
                return null;
            }

            if (!tidal.SupportsGenreBrowsing) {
                Log.WriteWarning("TIDAL genre albums: genre browsing not supported");
                return null;
            }

            try {
                var genre = new TidalGenre { Path = genrePath };
                // ViewAllAlbumsCount (100) from offset 0, against 18 in the genre landing row.
                var result = await GetGenreAlbumsAsync(tidal, genre, 0, ViewAllAlbumsCount);

                if (!result.IsSuccess) {
                    Log.WriteWarning($"TIDAL genre albums failed status={result.Status}");
                    return null;
                }

                var albums = result.Value?.Items?
                                 .Where(a => a != null)
                                 .ToList();

                if (albums == null || albums.Count == 0) {
                    return new JDictionary {
                        { "albums", new JList() }
                    };
                }

                // Album ids only, with no metadata objects, like FetchAlbumsAsync.
                return new JDictionary {
                    { "albums", albums.Select(a => a.AlbumIdToApi()).AsJList() }
                };
            }
            catch (Exception ex) {
                Log.WriteWarning($"TIDAL genre albums threw: {ex}");
                return null;
            }
        }

        /// <summary>
        /// Same preconditions as the other genre fetches, returning track ids.
        /// </summary>
        public static async Task<JDictionary> FetchGenreTracksAsync(Context cx, string genrePath, BrowseSettings settings) {
            // The genre browsing check applies here even though the genre track landing row skips
            // it.
            var tidal = cx.Api.Tidal;
            if (tidal == null) {
                return null;
            }

            if (string.IsNullOrEmpty(genrePath)) {
                Log.WriteWarning("TIDAL genre tracks: empty genrePath");
                return null;
            }

            if (!tidal.SupportsGenreBrowsing) {
                Log.WriteWarning("TIDAL genre tracks: genre browsing not supported");
                return null;
            }

            try {
                var genre = new TidalGenre { Path = genrePath };
                // ViewAllTracksCount (100) from offset 0, against 5 in the genre landing row.
                var result = await GetGenreTracksAsync(tidal, genre, 0, ViewAllTracksCount);

                if (!result.IsSuccess) {
                    Log.WriteWarning($"TIDAL genre tracks failed status={result.Status}");
                    return null;
                }

                var tracks = result.Value?.Items?
                                 .Where(t => t != null)
                                 .ToList();

                if (tracks == null || tracks.Count == 0) {
                    return new JDictionary {
                        { "tracks", new JList() }
                    };
                }

                // Track ids only, like FetchTracksAsync.
                return new JDictionary {
                    { "tracks", tracks.Select(t => t.TrackIdToApi()).AsJList() }
                };
            }
            catch (Exception ex) {
                Log.WriteWarning($"TIDAL genre tracks threw: {ex}");
                return null;
            }
        }

        /// <summary>
        /// Genres and moods come back as plain lists with no offset or count, so these two use
        /// InvokeList instead of InvokePartialList.
        /// </summary>
        private static Task<Base.Result<System.Collections.Generic.IList<TidalGenre>>> GetGenresAsync(Zalsabex.Broker.Api.Tidal tidal) {
            return InvokeList<TidalGenre>(cb => tidal.GetGenres(cb));
        }

        private static Task<Base.Result<System.Collections.Generic.IList<TidalMood>>> GetMoodsAsync(Zalsabex.Broker.Api.Tidal tidal) {
            return InvokeList<TidalMood>(cb => tidal.GetMoods(cb));
        }

        /// <summary>
        /// 18 from offset 0 when called from the favourite artists row.
        /// </summary>
        private static Task<Base.Result<PartialList<PerformerLite>>> GetFavoriteArtistsAsync(Zalsabex.Broker.Api.Tidal tidal, int offset, int count) {
            return InvokePartialList<PerformerLite>(cb => tidal.GetFavoriteArtists(offset, count, cb));
        }

        private static Task<Base.Result<PartialList<AlbumLite>>> GetFavoriteAlbumsAsync(Zalsabex.Broker.Api.Tidal tidal, int offset, int count) {
            return InvokePartialList<AlbumLite>(cb => tidal.GetFavoriteAlbums(offset, count, cb));
        }

        private static Task<Base.Result<PartialList<TrackLite>>> GetFavoriteTracksAsync(Zalsabex.Broker.Api.Tidal tidal, int offset, int count) {
            return InvokePartialList<TrackLite>(cb => tidal.GetFavoriteTracks(offset, count, cb));
        }

        /// <summary>
        /// Adapts a callback-style service call to a Task. The task never completes if the service
        /// never invokes the callback; no timeout is applied here.
        /// </summary>
        private static Task<Base.Result<PartialList<T>>> InvokePartialList<T>(Action<ResultCallback<PartialList<T>>> invoker) {
            // RunContinuationsAsynchronously keeps the awaiting code from running inline on the
            // thread that fires the callback, so a slow continuation cannot hold up the service's
            // callback thread.
            var tcs = new TaskCompletionSource<Base.Result<PartialList<T>>>(TaskCreationOptions.RunContinuationsAsynchronously);
            // The invoker is called synchronously here, so the service request starts before this
            // method returns the task.
            try {
                // TrySetResult rather than SetResult: if the callback fires twice, or fires after
                // the invoker already threw, the extra completion is ignored and does not throw.
                invoker(result => tcs.TrySetResult(result));
            }
            catch (Exception ex) {
                // An invoker that throws synchronously surfaces as a faulted task, so the awaiting
                // builder's catch handles it the same way as a failed request.
                tcs.TrySetException(ex);
            }

            // The task may already be complete here if the service invoked the callback
            // synchronously inside invoker.
            return tcs.Task;
        }

        /// <summary>
        /// Same callback-to-Task adapter as InvokePartialList, for calls that return a plain list
        /// without paging.
        /// </summary>
        private static Task<Base.Result<System.Collections.Generic.IList<T>>> InvokeList<T>(Action<ResultCallback<System.Collections.Generic.IList<T>>> invoker) {
            // Uses RunContinuationsAsynchronously for the same reason as InvokePartialList.
            var tcs = new TaskCompletionSource<Base.Result<System.Collections.Generic.IList<T>>>(TaskCreationOptions.RunContinuationsAsynchronously);
            try {
                // TrySetResult and TrySetException work as in InvokePartialList: only the first
                // completion counts.
                invoker(result => tcs.TrySetResult(result));
            }
            catch (Exception ex) {
                tcs.TrySetException(ex);
            }

            return tcs.Task;
        }

        /// <summary>
        /// Genre album row, capped at 18 by the request and gated on genre browsing support.
        /// </summary>
        private static Builder BuildGenreAlbumsFragment(Context cx, BrowseSettings settings, TidalGenre genre, string fragmentType, string logPrefix) {
            // Used only by BuildGenre, with that page's genre captured for every run.
            var builder = new BuildFunction(async () => {
                var tidal = cx.Api.Tidal;
                if (tidal == null) {
                    return new Empty(fragmentType);
                }

                // Without genre browsing this row is Empty with no request made.
                if (!tidal.SupportsGenreBrowsing) {
                    return new Empty(fragmentType);
                }

                try {
                    // 18 albums from offset 0, the landing-row size.
                    var result = await GetGenreAlbumsAsync(tidal, genre, 0, 18);
                    if (!result.IsSuccess) {
                        Log.WriteWarning($"{logPrefix} request failed with status={result.Status}");
                        return new Empty(fragmentType, result: result);
                    }

                    // A null Value and null Items are logged separately from an all-null list, as
                    // in BuildAlbumsFragment.
                    var items = result.Value?.Items;
                    if (items == null) {
                        Log.WriteWarning($"{logPrefix} request returned null items despite success");
                        return new Empty(fragmentType, result: result);
                    }

                    var albums = items.Where(a => a != null).ToList();
                    if (albums.Count == 0) {
                        Log.WriteWarning($"{logPrefix} request yielded zero usable albums");
                        return new Empty(fragmentType, result: result);
                    }

                    try {
                        var albumsData = new JDictionary {
                            { "albums", albums.Select(a => a.AlbumIdToApi()).AsJList() }
                        };

                        Log.WriteTrace($"{logPrefix} payload size={albumsData.ToOneLine().Length}");
                        // Metadata objects first, then the id list, both from the same filtered
                        // albums.
                        return new Group(new PageItem[] { albums.ToApiMetadataObjects(cx, settings, Priority.Default), new Json(fragmentType, albumsData) });
                    }
                    catch (Exception payloadex) {
                        Log.WriteWarning($"{logPrefix} failed while building payload: {payloadex}");
                        return new Empty(fragmentType, result: result);
                    }
                }
                catch (Exception ex) {
                    Log.WriteWarning($"{logPrefix} threw exception: {ex}");
                    return new Empty(fragmentType);
                }
            });

            return new Builder(builder);
        }

        /// <summary>
        /// Genre track row, requesting 5 tracks. Unlike the genre playlists and albums rows, it
        /// does not check genre browsing support.
        /// </summary>
        private static Builder BuildGenreTracksFragment(Context cx, BrowseSettings settings, TidalGenre genre, string fragmentType, string logPrefix) {
            // Used only by BuildGenre. It still queries a genre, but proceeds even when
            // SupportsGenreBrowsing is false.
            var builder = new BuildFunction(async () => {
                var tidal = cx.Api.Tidal;
                if (tidal == null) {
                    return new Empty(fragmentType);
                }

                try {
                    // 5 tracks from offset 0, the same size as the landing track rows.
                    var result = await GetGenreTracksAsync(tidal, genre, 0, 5);
                    if (!result.IsSuccess) {
                        Log.WriteWarning($"{logPrefix} request failed with status={result.Status}");
                        return new Empty(fragmentType, result: result);
                    }

                    var items = result.Value?.Items;
                    if (items == null) {
                        Log.WriteWarning($"{logPrefix} request returned null items despite success");
                        return new Empty(fragmentType, result: result);
                    }

                    var tracks = items.Where(t => t != null).ToList();
                    if (tracks.Count == 0) {
                        Log.WriteWarning($"{logPrefix} request yielded zero usable tracks");
                        return new Empty(fragmentType, result: result);
                    }

                    try {
                        var tracksData = new JDictionary {
                            { "tracks", tracks.Select(t => t.TrackIdToApi()).AsJList() }
                        };

                        Log.WriteTrace($"{logPrefix} payload size={tracksData.ToOneLine().Length}");
                        // Same metadata-then-ids grouping as the other track sections.
                        return new Group(new PageItem[] { tracks.ToApiMetadataObjects(cx, settings, Priority.Default), new Json(fragmentType, tracksData) });
                    }
                    catch (Exception payloadex) {
                        Log.WriteWarning($"{logPrefix} failed while building payload: {payloadex}");
                        return new Empty(fragmentType, result: result);
                    }
                }
                catch (Exception ex) {
                    // Exceptions from the request end here with no result attached.
                    Log.WriteWarning($"{logPrefix} threw exception: {ex}");
                    return new Empty(fragmentType);
                }
            });

            return new Builder(builder);
        }

        /// <summary>
        /// Mood row. It requests 100 playlists directly instead of the smaller landing-page count,
        /// and it does not check genre browsing support.
        /// </summary>
        private static Builder BuildMoodPlaylistsFragment(Context cx, BrowseSettings settings, TidalMood mood, string fragmentType, string logPrefix) {
            // Used only by BuildMood, with that page's mood captured.
            var builder = new BuildFunction(async () => {
                var tidal = cx.Api.Tidal;
                if (tidal == null) {
                    return new Empty(fragmentType);
                }

                try {
                    // 100 playlists from offset 0 in one request; no further pages are fetched.
                    var result = await GetMoodPlaylistsAsync(tidal, mood, 0, 100);
                    if (!result.IsSuccess) {
                        Log.WriteWarning($"{logPrefix} request failed with status={result.Status}");
                        return new Empty(fragmentType, result: result);
                    }

                    // A null Value, a null Items and an all-null list all reach the zero-usable
                    // branch below.
                    var playlists = result.Value?.Items?
                                       .Where(p => p != null)
                                       .ToList();

                    if (playlists == null || playlists.Count == 0) {
                        Log.WriteWarning($"{logPrefix} request yielded zero usable playlists");
                        return new Empty(fragmentType, result: result);
                    }

                    try {
                        var playlistsData = new JDictionary {
                            { "playlists", playlists.Select(p => p.PlaylistToApi()).AsJList() }
                        };

                        Log.WriteTrace($"{logPrefix} payload size={playlistsData.ToOneLine().Length}");

                        // Playlists only, with no metadata objects, like the genre playlist row.
                        var py = new Json(fragmentType, playlistsData);
                        return new Group(new PageItem[] { py });
                    }
                    catch (Exception payloadEx) {
                        Log.WriteWarning($"{logPrefix} failed while building payload: {payloadEx}");
                        return new Empty(fragmentType, result: result);
                    }
                }
                catch (Exception ex) {
                    Log.WriteWarning($"{logPrefix} threw exception: {ex}");
                    return new Empty(fragmentType);
                }
            });

            return new Builder(builder);
        }

        /// <summary>
        /// Throws on an empty path rather than returning an empty page, since every section below
        /// depends on that path.
        /// </summary>
        public static Page BuildGenre(Context cx, string genrePath, string genreName, BrowseSettings settings) {
            // Only the path is checked; genreName may be null or empty and is passed on as is.
            if (string.IsNullOrEmpty(genrePath)) {
                throw new ArgumentException("genrePath must be provided", nameof(genrePath));
            }

            // One genre object is shared by all three sections on the page.
            var genre = new TidalGenre {
                Path = genrePath,
                Name = genreName
            };

            // Three sections under fragment types with the genre prefix: playlists and albums
            // check genre browsing, tracks does not.
            return new Page("page.tidallanding.genre", new PageItem[] {
                BuildGenrePlaylistsFragment(cx, settings, genre, "page.tidallanding.genre.new_playlists", "TIDAL landing genre playlists"),
                BuildGenreAlbumsFragment(cx, settings, genre, "page.tidallanding.genre.new_albums", "TIDAL landing genre albums"),
                BuildGenreTracksFragment(cx, settings, genre, "page.tidallanding.genre.new_tracks", "TIDAL landing genre tracks")
            });
        }

        /// <summary>
        /// Throws on an empty path, for the same reason as BuildGenre.
        /// </summary>
        public static Page BuildMood(Context cx, string moodPath, string moodName, BrowseSettings settings) {
            // Only the path is checked; moodName may be null or empty.
            if (string.IsNullOrEmpty(moodPath)) {
                throw new ArgumentException("moodPath must be provided", nameof(moodPath));
            }

            var mood = new TidalMood {
                Path = moodPath,
                Name = moodName
            };

            // A single section, so this page is either that playlist row or Empty.
            return new Page("page.tidallanding.mood", new PageItem[] {
                BuildMoodPlaylistsFragment(cx, settings, mood, "page.tidallanding.mood.playlists", "TIDAL landing mood playlists")
            });
        }

        /// <summary>
        /// Sends name, path and image for each genre. The path is what the client passes back to
        /// BuildGenre or to the genre fetches.
        /// </summary>
        private static Builder BuildGenresFragment(Context cx, BrowseSettings settings) {
            // Part of the landing page; it lists the genres whose paths lead to BuildGenre.
            var builder = new BuildFunction(async () => {
                var tidal = cx.Api.Tidal;
                if (tidal == null) {
                    return new Empty("page.tidallanding.explore_genres");
                }

                // Genre browsing gates this list, so a service without it shows no genre entry
                // points.
                if (!tidal.SupportsGenreBrowsing) {
                    return new Empty("page.tidallanding.explore_genres");
                }

                try {
                    // A plain list with no paging, so every genre the service returns is sent.
                    var result = await GetGenresAsync(tidal);
                    if (!result.IsSuccess) {
                        Log.WriteWarning($"{"TIDAL explore genres"} request failed with status={result.Status}");
                        return new Empty("page.tidallanding.explore_genres", result: result);
                    }

                    // Only null entries are dropped; genres with a null name or path are passed
                    // through as they are.
                    var genres = result.Value?.Where(x => x != null).ToList();
                    if (genres == null || genres.Count == 0) {
                        Log.WriteWarning("TIDAL explore genres request yielded no genres");
                        return new Empty("page.tidallanding.explore_genres", result: result);
                    }

                    // Example: a genre with Name "Jazz", Path "jazz" and no Image becomes name
                    // "Jazz", path "jazz", image null. The image key is always present.
                    var payload = new JDictionary {
                        {
                            "genres", genres.Select(g => new JDictionary {
                                { "name", g.Name },
                                { "path", g.Path },
                                { "image", g.Image?.ImageToApi() }
                            }).AsJList()
                        }
                    };

                    Log.WriteTrace($"{"TIDAL explore genres"} payload size={payload.ToOneLine().Length}");
                    // Only a Json item; genres carry no metadata objects.
                    return new Group(new PageItem[] { new Json("page.tidallanding.explore_genres", payload) });
                }
                catch (Exception ex) {
                    Log.WriteWarning($"{"TIDAL explore genres"} threw exception: {ex}");
                    return new Empty("page.tidallanding.explore_genres");
                }
            });

            return new Builder(builder);
        }

        /// <summary>
        /// Mood list section. Unlike the genres section, it does not check genre browsing support.
        /// </summary>
        private static Builder BuildMoodsFragment(Context cx, BrowseSettings settings) {
            // Lists the moods whose paths lead to BuildMood.
            var builder = new BuildFunction(async () => {
                var tidal = cx.Api.Tidal;
                if (tidal == null) {
                    return new Empty("page.tidallanding.explore_moods");
                }

                try {
                    // Not gated on genre browsing, so moods can appear while genres are Empty.
                    var result = await GetMoodsAsync(tidal);
                    if (!result.IsSuccess) {
                        Log.WriteWarning($"{"TIDAL explore moods"} request failed with status={result.Status}");
                        return new Empty("page.tidallanding.explore_moods", result: result);
                    }

                    // Only null moods are dropped; a mood with a null name or path is still sent.
                    var moods = result.Value?.Where(x => x != null).ToList();
                    if (moods == null || moods.Count == 0) {
                        Log.WriteWarning("TIDAL explore moods request yielded no moods");
                        return new Empty("page.tidallanding.explore_moods", result: result);
                    }

                    // Same name, path and image shape as the genre entries, under the "moods" key.
                    var payload = new JDictionary {
                        {
                            "moods", moods.Select(m => new JDictionary {
                                { "name", m.Name },
                                { "path", m.Path },
                                { "image", m.Image?.ImageToApi() }
                            }).AsJList()
                        }
                    };

                    Log.WriteTrace($"{"TIDAL explore moods"} payload size={payload.ToOneLine().Length}");
                    return new Group(new PageItem[] { new Json("page.tidallanding.explore_moods", payload) });
                }
                catch (Exception ex) {
                    Log.WriteWarning($"{"TIDAL explore moods"} threw exception: {ex}");
                    return new Empty("page.tidallanding.explore_moods");
                }
            });

            return new Builder(builder);
        }

        /// <summary>
        /// Favourite artists row, capped at 18 both in the request and after filtering.
        /// </summary>
        private static Builder BuildFavoriteArtistsFragment(Context cx, BrowseSettings settings) {
            // Part of the landing page, placed before the favourite albums and tracks rows.
            var builder = new BuildFunction(async () => {
                var tidal = cx.Api.Tidal;
                if (tidal == null) {
                    return new Empty("page.tidallanding.collection_favorite_artists");
                }

                try {
                    // 18 artists from offset 0.
                    var result = await GetFavoriteArtistsAsync(tidal, 0, 18);
                    if (!result.IsSuccess) {
                        Log.WriteWarning($"{"TIDAL favorite artists"} request failed with status={result.Status}");
                        return new Empty("page.tidallanding.collection_favorite_artists", result: result);
                    }

                    // A null Value and a null Items both give null here and share the no-artists
                    // branch, unlike the album and track sections, which log them separately.
                    var artists = result.Value?.Items?.Where(a => a != null).Take(18).ToList();
                    if (artists == null || artists.Count == 0) {
                        Log.WriteWarning("TIDAL favorite artists request yielded no artists");
                        return new Empty("page.tidallanding.collection_favorite_artists", result: result);
                    }

                    // The cast to PerformerBase reaches PerformerId, which is then sent through
                    // TinySooidToApi as the only field of each artist entry.
                    var payload = new JDictionary {
                        { "artists", artists.Select(a => new JDictionary {
                          { "artistId", ((PerformerBase)a).PerformerId.TinySooidToApi() }
                        }).AsJList() }
                    };

                    // Logs the size of the id payload only; the metadata objects are not included
                    // in this figure.
                    Log.WriteTrace($"{"TIDAL favorite artists"} payload size={payload.ToOneLine().Length}");

                    // Artist metadata objects are sent before the id list, as in the album and
                    // track sections.
                    return new Group(new PageItem[] { artists.ToApiMetadataObjects(cx, settings, Priority.Default), new Json("page.tidallanding.collection_favorite_artists", payload) });
                }
                catch (Exception ex) {
                    // An exception leaves no result to attach, so Empty is returned without one.
                    Log.WriteWarning($"{"TIDAL favorite artists"} threw exception: {ex}");
                    return new Empty("page.tidallanding.collection_favorite_artists");
                }
            });

            return new Builder(builder);
        }
    }
}
