/*
 * Builds the mobile album browser page for one profile by querying the library for albums and
 * turning them into JSON fragments. Build picks a builder by protocol version. Version 1 runs one
 * query and sends every album with all its sort keys and filter keys inline. Versions 2 and 3
 * start six differently ordered queries, await them together, and pass each successful result to
 * Indexed, which emits per-ordering id lists and indexes; version 3 also narrows the criteria with
 * focus criteria from the request body and adds query info. The sort-key helpers share one layout,
 * "primary\ntiebreak\ttiebreak\talbumId", which Indexed relies on to separate albums with no
 * primary value. Query results are disposed in finally blocks after the fragments are built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.JSONExtensions;
using Zalsabex.Logging;
using Eldelin.Broker.Mobile;

namespace Zalsabex.Broker.Mobile;

public static class AlbumBrowserPage
{
    /// <summary>
    /// Returns the ToYYYYMMDDString form of the first non-null date in argument order, so callers
    /// pass the preferred date first and the fallback after it. If every date is null, or none is
    /// passed, it returns "", which leaves the caller's key starting with "\n"; Indexed then puts
    /// that album in fallbackSort.
    /// </summary>
    public static string GetDateSortKey(params NullDate[] vals)
    {
        foreach (var val in vals)
        {
            if (val != null)
            {
                return val.ToYYYYMMDDString();
            }
        }

        return "";
    }
    /// <summary>
    /// When OrderVariousArtistsAlbumsByAlbumTitle is set, a various-artists album uses its title
    /// key in place of a performer key, so it is filed by title wherever a performer key is
    /// expected. All other albums use the performed-by key.
    /// </summary>
    public static string GetPerformedBySortKey(Context cx, BrowseSettings settings, AlbumLite album)
    {
        if (settings.OrderVariousArtistsAlbumsByAlbumTitle && album.IsVariousArtists)
        {
            return album.AlbumSortKeyForMobile(cx, settings);
        }
        else
        {
            return album.AlbumPerformedBySortKeyForMobile(cx, settings);
        }
    }
    /// <summary>
    /// Supplies the first of the two text filter keys built by TextFilterKeys; the performed-by
    /// variant below supplies the second.
    /// </summary>
    static string GetAlbumFilterKey(Context cx, BrowseSettings settings, AlbumLite album)
    {
        return album.AlbumFilterKeyForMobile(cx, settings);
    }
    static string GetAlbumPerformedByFilterKey(Context cx, BrowseSettings settings, AlbumLite album)
    {
        return album.AlbumPerformedByFilterKeyForMobile(cx, settings);
    }
    /// <summary>
    /// The AlbumDatePreference setting chooses which date comes first. Example: with
    /// OriginalReleaseDate preferred, an album with a null original date and a release date still
    /// gets the release date as its key, and it gets "" only when both dates are null.
    /// </summary>
    public static string GetDateSortKey(Context cx, BrowseSettings settings, AlbumLite album)
    {
        if (settings.OrderAlbumsByDate == AlbumDatePreference.OriginalReleaseDate)
        {
            return GetDateSortKey(album.OriginalReleaseDate, album.ReleaseDate);
        }
        else
        {
            return GetDateSortKey(album.ReleaseDate, album.OriginalReleaseDate);
        }
    }
    public static string MostPlayedSortKey(Context cx, BrowseSettings settings, AlbumLite album)
    {
        // Play info is looked up by the context's profile, so the count is per profile.
        var album_play_info = album.PlayInfo[cx.Profile];
        var play_count = album_play_info.PlayCount;
        // A zero count gives an empty primary part, so the key begins with "\n" and Indexed lists
        // never-played albums under fallbackSort rather than ranking them. Example: 12 plays gives
        // "12\n..." and 0 plays gives "\n...". The count is written in plain decimal with no
        // padding.
        string play_count_string = (play_count == 0) ? "" : $"{play_count}";
        // The tiebreakers after the newline are the performer key, the title key and the album id,
        // with the id last so that no two albums share a key.
        return $"{play_count_string}\n{GetPerformedBySortKey(cx, settings, album)}\t{album.AlbumSortKeyForMobile(cx, settings)}\t{album.AlbumIdForMobile()}";
    }
    public static string DateAddedSortKey(Context cx, BrowseSettings settings, AlbumLite album)
    {
        string date;
        {
            // ImportDate is formatted with the round-trip "o" format; a null ImportDate gives null
            // here and then "" below.
            var d = album.ImportDate?.ToString("o");
            {
                var tmp0_safe_smartcast = d;
                // An empty date leaves the key starting with "\n", which sends the album to
                // fallbackSort in Indexed.
                if (tmp0_safe_smartcast != null)
                {
                    date = tmp0_safe_smartcast;
                }
                else
                {
                    date = "";
                }
            }
        }
        var m_date = date;
        return $"{m_date}\n{GetPerformedBySortKey(cx, settings, album)}\t{album.AlbumSortKeyForMobile(cx, settings)}\t{album.AlbumIdForMobile()}";
    }
    /// <summary>
    /// One logger is shared by every page this class builds.
    /// </summary>
    private static Logger Log = new Logger("mobile/page/albumbrowser", "roonmobiledebug");
    /// <summary>
    /// version chooses the builder. body is read only by version 3, and any version other than 1, 2
    /// or 3 throws InvalidOperationException.
    /// </summary>
    public static Page Build(Context cx, BrowseSettings settings, int version, JDictionary body)
    {
        if (version == 1)
        {
            return BuildV1(cx, settings);
        }
        else if (version == 2)
        {
            return BuildV2(cx, settings);
        }
        else if (version == 3)
        {
            return BuildV3(cx, settings, body);
        }
        else
        {
            throw new InvalidOperationException();
        }
    }
    /// <summary>
    /// Runs one query with a default AlbumQueryOrdering and puts the sorting work on the client:
    /// each item carries its api album id, all five sort keys and its text filter keys.
    /// </summary>
    public static Page BuildV1(Context cx, BrowseSettings settings)
    {
        return new Page("page.albumbrowser", new Builder(async () =>
        {
            Log.WriteInfo("AlbumQuery");
            // Only IncludeHidden comes from settings here. Versions 2 and 3 also pass the artist,
            // composer and date ordering options and the language preferences.
            var query_result = await cx.Api.Library.AlbumQuery(cx.ProfileId, new AlbumQueryCriteria { Ordering = new AlbumQueryOrdering(), IncludeHidden = settings.IncludeHiddenItems });
            Log.WriteInfo($"    result {query_result.Status}");
            // A failed query yields Abort, so no partial page is sent.
            if (query_result.IsSuccess)
            {
                var query = query_result.Value;
                // The try/finally disposes the query after every album has been read, even when
                // building a key throws. It is entered only on success, because a failed result
                // has no query to dispose.
                try
                {
                    var albumitems = new JList();
                    foreach (var album in query)
                    {
                        albumitems.Add(new JDictionary {
                            {"albumId", album.AlbumIdForMobile().TinySooidToApi()},
                            {"sortKeys", new JDictionary {
                                {"dateAdded", DateAddedSortKey(cx, settings, album)},
                                {"mostPlayed", MostPlayedSortKey(cx, settings, album)},
                                {"date", DateSortKey(cx, settings, album)},
                                {"albumArtist", AlbumArtistSortKey(cx, settings, album)},
                                {"albumTitle", AlbumTitleSortKey(cx, settings, album)},
                            }},
                            {"textFilterKeys", new JList(TextFilterKeys(cx, settings, album))},
                        });
                    }

                    return new Group(new Json("page.albumbrowser.items", new JDictionary {
                        {"items", albumitems},
                    }));
                }
                finally
                {
                    query.Dispose();
                }
            }
            else
            {
                return new Abort();
            }
        }));
    }

    /// <summary>
    /// Builds the page from six queries, one for each client-side ordering, so the server supplies
    /// the order and the client gets id lists and indexes instead of raw keys.
    /// </summary>
    public static Page BuildV2(Context cx, BrowseSettings settings)
    {
        return new Page("page.albumbrowser", new Builder(async () =>
        {
            Log.WriteInfo("AlbumQuery");
            List<PageItem> fragments = new List<PageItem>();
            IEnumerable<AlbumLite>? toFilterAlbums = null;
            {
                // The shared ordering options and criteria come from settings. Each query below
                // gets its own clone of this criteria and sets only its ordering field and, for
                // most played, its direction.
                var ordering = new AlbumQueryOrdering {OrderByLastFirstName = settings.OrderArtistsByLastFirstName, OrderComposersByLastFirstName = settings.OrderComposersByLastFirstName, OrderVariousArtistsByAlbumTitle = settings.OrderVariousArtistsAlbumsByAlbumTitle, AlbumDatePreference = settings.OrderAlbumsByDate};
                var criteria = new AlbumQueryCriteria {Ordering = ordering, IncludeHidden = settings.IncludeHiddenItems, UiLanguage = settings.UiLanguage, LanguagePreferences = settings.LocalizationLanguages};
                // The results are declared outside the try so the finally block can dispose
                // whichever of them were assigned.
                Result<Query<AlbumLite>>? dateAddedResult = null;
                Result<Query<AlbumLite>>? mostPlayedResult = null;
                Result<Query<AlbumLite>>? mostPlayedAscendingResult = null;
                Result<Query<AlbumLite>>? dateResult = null;
                Result<Query<AlbumLite>>? albumArtistResult = null;
                Result<Query<AlbumLite>>? albumTitleResult = null;
                try
                {
                    var dateAddedCriteria = criteria.Clone();
                    dateAddedCriteria.Ordering.Ordering = AlbumOrdering.ImportDate;
                    var dateAddedTask = cx.Api.Library.AlbumQuery(cx.ProfileId, dateAddedCriteria);
                    var mostPlayedCriteria = criteria.Clone();
                    mostPlayedCriteria.Ordering.Ordering = AlbumOrdering.MostPlayed;
                    // Most played is queried twice, descending and ascending, and both fragments
                    // use the same MostPlayedSortKey.
                    mostPlayedCriteria.Ordering.Direction = OrderingDirection.Descending;
                    var mostPlayedTask = cx.Api.Library.AlbumQuery(cx.ProfileId, mostPlayedCriteria);
                    var mostPlayedAscendingCriteria = criteria.Clone();
                    mostPlayedAscendingCriteria.Ordering.Ordering = AlbumOrdering.MostPlayed;
                    mostPlayedAscendingCriteria.Ordering.Direction = OrderingDirection.Ascending;
                    var mostPlayedAscendingTask = cx.Api.Library.AlbumQuery(cx.ProfileId, mostPlayedAscendingCriteria);
                    var dateCriteria = criteria.Clone();
                    dateCriteria.Ordering.Ordering = AlbumOrdering.Date;
                    var dateTask = cx.Api.Library.AlbumQuery(cx.ProfileId, dateCriteria);
                    var albumArtistCriteria = criteria.Clone();
                    albumArtistCriteria.Ordering.Ordering = AlbumOrdering.MainPerformerName;
                    var albumArtistTask = cx.Api.Library.AlbumQuery(cx.ProfileId, albumArtistCriteria);
                    var albumTitleCriteria = criteria.Clone();
                    albumTitleCriteria.Ordering.Ordering = AlbumOrdering.Title;
                    var albumTitleTask = cx.Api.Library.AlbumQuery(cx.ProfileId, albumTitleCriteria);
                    // All six queries are started before any is awaited, so they run together.
                    // Reading .Result afterwards cannot block because WhenAll has already
                    // completed.
                    await Task.WhenAll(new[] {dateAddedTask, mostPlayedTask, mostPlayedAscendingTask, dateTask, albumArtistTask, albumTitleTask});
                    dateAddedResult = dateAddedTask.Result;
                    mostPlayedResult = mostPlayedTask.Result;
                    mostPlayedAscendingResult = mostPlayedAscendingTask.Result;
                    dateResult = dateTask.Result;
                    albumArtistResult = albumArtistTask.Result;
                    albumTitleResult = albumTitleTask.Result;
                    // The order of these Indexed calls matters, because the first successful query
                    // becomes toFilterAlbums. Date added is chosen when it succeeds, otherwise the
                    // next successful ordering is used. A failed ordering is skipped and adds no
                    // fragment.
                    if (dateAddedResult.IsSuccess)
                    {
                        var query = dateAddedResult.Value;
                        Indexed(query, album => DateAddedSortKey(cx, settings, album), "page.albumbrowser.items.sorted.date_added", IndexMode.Date, ref toFilterAlbums, ref fragments);
                    }

                    if (mostPlayedResult.IsSuccess)
                    {
                        var query = mostPlayedResult.Value;
                        // Most played uses IndexMode.None, while the date orderings use Date and
                        // the name orderings use Alpha.
                        Indexed(query, album => MostPlayedSortKey(cx, settings, album), "page.albumbrowser.items.sorted.most_played", IndexMode.None, ref toFilterAlbums, ref fragments);
                    }

                    if (mostPlayedAscendingResult.IsSuccess)
                    {
                        var query = mostPlayedAscendingResult.Value;
                        Indexed(query, album => MostPlayedSortKey(cx, settings, album), "page.albumbrowser.items.sorted.most_played_ascending", IndexMode.None, ref toFilterAlbums, ref fragments);
                    }

                    if (dateResult.IsSuccess)
                    {
                        var query = dateResult.Value;
                        Indexed(query, album => DateSortKey(cx, settings, album), "page.albumbrowser.items.sorted.date", IndexMode.Date, ref toFilterAlbums, ref fragments);
                    }

                    if (albumArtistResult.IsSuccess)
                    {
                        var query = albumArtistResult.Value;
                        Indexed(query, album => AlbumArtistSortKey(cx, settings, album), "page.albumbrowser.items.sorted.album_artist", IndexMode.Alpha, ref toFilterAlbums, ref fragments);
                    }

                    if (albumTitleResult.IsSuccess)
                    {
                        var query = albumTitleResult.Value;
                        Indexed(query, album => AlbumTitleSortKey(cx, settings, album), "page.albumbrowser.items.sorted.album_title", IndexMode.Alpha, ref toFilterAlbums, ref fragments);
                    }

                    // toFilterAlbums stays null only when all six queries failed, and in that case
                    // the page aborts.
                    if (toFilterAlbums != null)
                    {
                        // Lists the api ids of albums that support download, taken from the same
                        // album set that is used for filtering.
                        fragments.Add(new Json("page.albumbrowser.items.is_download_supported", new JDictionary {
                            {"albumIds", toFilterAlbums.Where(x => x.IsDownloadSupported).Select(x => x.AlbumIdForMobile().TinySooidToApi()).AsJList()},
                        }));
                        {
                            // Maps each api album id to its two text filter keys. This enumerates
                            // the query result again, so it has to run before the finally block
                            // disposes the query.
                            var filterdb = new JDictionary();
                            foreach (var toFilterAlbum in toFilterAlbums)
                            {
                                filterdb[toFilterAlbum.AlbumIdForMobile().TinySooidToApi()] = new JList(TextFilterKeys(cx, settings, toFilterAlbum));
                            }

                            fragments.Add(new Json("page.albumbrowser.items.filter", filterdb));
                        }

                        return new Group(fragments);
                    }

                    return new Abort();
                }
                finally
                {
                    // Only results that were both assigned and successful hold a query to dispose.
                    // Results left null, for example when WhenAll throws before assignment, are
                    // skipped.
                    if (dateAddedResult != null && dateAddedResult.IsSuccess)
                    {
                        dateAddedResult.Value.Dispose();
                    }

                    if (mostPlayedResult != null && mostPlayedResult.IsSuccess)
                    {
                        mostPlayedResult.Value.Dispose();
                    }

                    if (mostPlayedAscendingResult != null && mostPlayedAscendingResult.IsSuccess)
                    {
                        mostPlayedAscendingResult.Value.Dispose();
                    }

                    if (dateResult != null && dateResult.IsSuccess)
                    {
                        dateResult.Value.Dispose();
                    }

                    if (albumArtistResult != null && albumArtistResult.IsSuccess)
                    {
                        albumArtistResult.Value.Dispose();
                    }

                    if (albumTitleResult != null && albumTitleResult.IsSuccess)
                    {
                        albumTitleResult.Value.Dispose();
                    }
                }
            }
        }));
    }

    /// <summary>
    /// Works like version 2, with two additions: optional focus criteria from the request body
    /// narrow every query, and a seventh call fetches query info for the focused set.
    /// </summary>
    public static Page BuildV3(Context cx, BrowseSettings settings, JDictionary body)
    {
        // This timestamp is written when the page object is built, not when its builder runs. The
        // matching end line is written in the builder's finally block.
        Console.WriteLine("buildv3 start {0}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
        return new Page("page.albumbrowser", new Builder(async () =>
        {
            Log.WriteInfo("AlbumQuery");
            IEnumerable<AlbumLite>? toFilterAlbums = null;
            List<PageItem> fragments = new List<PageItem>();
            {
                var ordering = new AlbumQueryOrdering {OrderByLastFirstName = settings.OrderArtistsByLastFirstName, OrderComposersByLastFirstName = settings.OrderComposersByLastFirstName, OrderVariousArtistsByAlbumTitle = settings.OrderVariousArtistsAlbumsByAlbumTitle, AlbumDatePreference = settings.OrderAlbumsByDate};
                var baseCriteria = new AlbumQueryCriteria {Ordering = ordering, IncludeHidden = settings.IncludeHiddenItems, UiLanguage = settings.UiLanguage, LanguagePreferences = settings.LocalizationLanguages};
                // A missing "focusCriteria" entry, or one that is not a JDictionary, leaves the
                // base criteria as built from settings.
                if (body.ContainsKey("focusCriteria"))
                {
                    var focusCriteriaDict = body["focusCriteria"] as JDictionary;
                    if (focusCriteriaDict != null)
                    {
                        var focusCriteriaDictSafe = focusCriteriaDict;
                        // The base criteria are populated before any clone is taken, so the focus
                        // applies to all seven calls below.
                        await AlbumQueryCriteriaHelpers.PopulateFromDictionary(focusCriteriaDictSafe, baseCriteria, cx);
                    }
                }

                Result<Query<AlbumLite>>? dateAddedResult = null;
                Result<Query<AlbumLite>>? mostPlayedResult = null;
                Result<Query<AlbumLite>>? mostPlayedAscendingResult = null;
                Result<Query<AlbumLite>>? dateResult = null;
                Result<Query<AlbumLite>>? albumArtistResult = null;
                Result<Query<AlbumLite>>? albumTitleResult = null;
                Result<AlbumQueryInfo>? albumQueryInfoResult = null;
                try
                {
                    var dateAddedCriteria = baseCriteria.Clone();
                    dateAddedCriteria.Ordering.Ordering = AlbumOrdering.ImportDate;
                    var dateAddedTask = cx.Api.Library.AlbumQuery(cx.ProfileId, dateAddedCriteria);
                    var mostPlayedCriteria = baseCriteria.Clone();
                    mostPlayedCriteria.Ordering.Ordering = AlbumOrdering.MostPlayed;
                    mostPlayedCriteria.Ordering.Direction = OrderingDirection.Descending;
                    var mostPlayedTask = cx.Api.Library.AlbumQuery(cx.ProfileId, mostPlayedCriteria);
                    var mostPlayedAscendingCriteria = baseCriteria.Clone();
                    mostPlayedAscendingCriteria.Ordering.Ordering = AlbumOrdering.MostPlayed;
                    mostPlayedAscendingCriteria.Ordering.Direction = OrderingDirection.Ascending;
                    var mostPlayedAscendingTask = cx.Api.Library.AlbumQuery(cx.ProfileId, mostPlayedAscendingCriteria);
                    var dateCriteria = baseCriteria.Clone();
                    dateCriteria.Ordering.Ordering = AlbumOrdering.Date;
                    var dateTask = cx.Api.Library.AlbumQuery(cx.ProfileId, dateCriteria);
                    var albumArtistCriteria = baseCriteria.Clone();
                    albumArtistCriteria.Ordering.Ordering = AlbumOrdering.MainPerformerName;
                    var albumArtistTask = cx.Api.Library.AlbumQuery(cx.ProfileId, albumArtistCriteria);
                    var albumTitleCriteria = baseCriteria.Clone();
                    albumTitleCriteria.Ordering.Ordering = AlbumOrdering.Title;
                    var albumTitleTask = cx.Api.Library.AlbumQuery(cx.ProfileId, albumTitleCriteria);
                    // The query-info call uses the focused criteria with the settings ordering and
                    // sets no ordering of its own.
                    var albumQueryInfoCriteria = baseCriteria.Clone();
                    var albumQueryInfoTask = cx.Api.Library.GetAlbumQueryInfo(cx.ProfileId, albumQueryInfoCriteria);
                    // The tasks have different result types, so they are collected as a plain Task
                    // array.
                    await Task.WhenAll(new Task[] {dateAddedTask, mostPlayedTask, mostPlayedAscendingTask, dateTask, albumArtistTask, albumTitleTask, albumQueryInfoTask});
                    dateAddedResult = dateAddedTask.Result;
                    mostPlayedResult = mostPlayedTask.Result;
                    mostPlayedAscendingResult = mostPlayedAscendingTask.Result;
                    dateResult = dateTask.Result;
                    albumArtistResult = albumArtistTask.Result;
                    albumTitleResult = albumTitleTask.Result;
                    albumQueryInfoResult = albumQueryInfoTask.Result;
                    if (dateAddedResult.IsSuccess)
                    {
                        var query = dateAddedResult.Value;
                        Indexed(query, album => DateAddedSortKey(cx, settings, album), "page.albumbrowser.items.sorted.date_added", IndexMode.Date, ref toFilterAlbums, ref fragments);
                    }

                    if (mostPlayedResult.IsSuccess)
                    {
                        var query = mostPlayedResult.Value;
                        Indexed(query, album => MostPlayedSortKey(cx, settings, album), "page.albumbrowser.items.sorted.most_played", IndexMode.None, ref toFilterAlbums, ref fragments);
                    }

                    if (mostPlayedAscendingResult.IsSuccess)
                    {
                        var query = mostPlayedAscendingResult.Value;
                        Indexed(query, album => MostPlayedSortKey(cx, settings, album), "page.albumbrowser.items.sorted.most_played_ascending", IndexMode.None, ref toFilterAlbums, ref fragments);
                    }

                    if (dateResult.IsSuccess)
                    {
                        var query = dateResult.Value;
                        Indexed(query, album => DateSortKey(cx, settings, album), "page.albumbrowser.items.sorted.date", IndexMode.Date, ref toFilterAlbums, ref fragments);
                    }

                    if (albumArtistResult.IsSuccess)
                    {
                        var query = albumArtistResult.Value;
                        Indexed(query, album => AlbumArtistSortKey(cx, settings, album), "page.albumbrowser.items.sorted.album_artist", IndexMode.Alpha, ref toFilterAlbums, ref fragments);
                    }

                    if (albumTitleResult.IsSuccess)
                    {
                        var query = albumTitleResult.Value;
                        Indexed(query, album => AlbumTitleSortKey(cx, settings, album), "page.albumbrowser.items.sorted.album_title", IndexMode.Alpha, ref toFilterAlbums, ref fragments);
                    }

                    // Query info is added when it succeeds, but on its own it does not keep the
                    // page from aborting. The page still needs at least one successful album
                    // query.
                    if (albumQueryInfoResult.IsSuccess)
                    {
                        var queryInfo = albumQueryInfoResult.Value;
                        var queryInfoJson = queryInfo.ToJson(cx, settings);
                        fragments.Add(new Json("page.albumbrowser.focus_query_info", queryInfoJson));
                    }

                    // As in version 2, the first successful ordered query supplies the albums used
                    // for the download list and the filter map.
                    if (toFilterAlbums != null)
                    {
                        fragments.Add(new Json("page.albumbrowser.items.is_download_supported", new JDictionary {
                            {"albumIds", toFilterAlbums.Where(x => x.IsDownloadSupported).Select(x => x.AlbumIdForMobile().TinySooidToApi()).AsJList()},
                        }));
                        {
                            var filterdb = new JDictionary();
                            foreach (var toFilterAlbum in toFilterAlbums)
                            {
                                filterdb[toFilterAlbum.AlbumIdForMobile().TinySooidToApi()] = new JList(TextFilterKeys(cx, settings, toFilterAlbum));
                            }

                            fragments.Add(new Json("page.albumbrowser.items.filter", filterdb));
                        }

                        return new Group(fragments);
                    }
                    else
                    {
                        return new Abort();
                    }
                }
                finally
                {
                    if (dateAddedResult != null && dateAddedResult.IsSuccess)
                    {
                        dateAddedResult.Value.Dispose();
                    }

                    if (mostPlayedResult != null && mostPlayedResult.IsSuccess)
                    {
                        mostPlayedResult.Value.Dispose();
                    }

                    if (mostPlayedAscendingResult != null && mostPlayedAscendingResult.IsSuccess)
                    {
                        mostPlayedAscendingResult.Value.Dispose();
                    }

                    if (dateResult != null && dateResult.IsSuccess)
                    {
                        dateResult.Value.Dispose();
                    }

                    if (albumArtistResult != null && albumArtistResult.IsSuccess)
                    {
                        albumArtistResult.Value.Dispose();
                    }

                    if (albumTitleResult != null && albumTitleResult.IsSuccess)
                    {
                        albumTitleResult.Value.Dispose();
                    }

                    // The query-info value is disposed like the album queries, and only when it
                    // succeeded.
                    if (albumQueryInfoResult != null && albumQueryInfoResult.IsSuccess)
                    {
                        albumQueryInfoResult.Value.Dispose();
                    }

                    // Runs in the finally block, so the end time is written even when building
                    // fails.
                    Console.WriteLine("buildv3 end {0}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                }
            }
        }));
    }


    /// <summary>
    /// The date key uses the preferred-date rule from GetDateSortKey, then performer, title and id.
    /// Example: "20010503\n&lt;performer&gt;\t&lt;title&gt;\t&lt;id&gt;". An album with neither
    /// date gets "\n..." and goes to fallback.
    /// </summary>
    public static string DateSortKey(Context cx, BrowseSettings settings, AlbumLite album)
    {
        var date = GetDateSortKey(cx, settings, album);
        var performedby = GetPerformedBySortKey(cx, settings, album);
        var albumtitle = album.AlbumSortKeyForMobile(cx, settings);
        var albumid = album.AlbumIdForMobile();
        return $"{date}\n{performedby}\t{albumtitle}\t{albumid}";
    }
    public static string PopularitySortKey(Context cx, BrowseSettings settings, AlbumLite album)
    {
        // Popularity is scaled by 10000 and truncated to an int, and a null popularity counts as
        // 0. Example: 0.12345 becomes 1234. This primary part is never empty, so the key never
        // starts with "\n".
        var popularity = ((int)((album.Popularity ?? 0) * 10000));
        var performedby = GetPerformedBySortKey(cx, settings, album);
        var albumtitle = album.AlbumSortKeyForMobile(cx, settings);
        var albumid = album.AlbumIdForMobile();
        return $"{popularity}\n{performedby}\t{albumtitle}\t{albumid}";
    }
    /// <summary>
    /// The title is the primary part, and the tiebreakers are performer, date and then id.
    /// </summary>
    public static string AlbumTitleSortKey(Context cx, BrowseSettings settings, AlbumLite album)
    {
        var date = GetDateSortKey(cx, settings, album);
        var title = album.AlbumSortKeyForMobile(cx, settings);
        var performedby = GetPerformedBySortKey(cx, settings, album);
        var id = album.AlbumIdForMobile();
        return $"{title}\n{performedby}\t{date}\t{id}";
    }
    /// <summary>
    /// The performer key, or the title key for various-artists albums when that setting is on, is
    /// the primary part. Date, title and id follow it.
    /// </summary>
    public static string AlbumArtistSortKey(Context cx, BrowseSettings settings, AlbumLite album)
    {
        var performedby = GetPerformedBySortKey(cx, settings, album);
        var date = GetDateSortKey(cx, settings, album);
        var title = album.AlbumSortKeyForMobile(cx, settings);
        var id = album.AlbumIdForMobile();
        return $"{performedby}\n{date}\t{title}\t{id}";
    }
    public static string[] TextFilterKeys(Context cx, BrowseSettings settings, AlbumLite album)
    {
        // Always two entries, in this order: the album filter key, then the performed-by filter
        // key.
        string[] r = {GetAlbumFilterKey(cx, settings, album), GetAlbumPerformedByFilterKey(cx, settings, album)};
        return r;
    }
    // IT IS VERY IMPORTANT THAT EVERY SORT KEY CONTAINS THE ALBUM ID FOR STABLE SORTING
    static void Indexed(IEnumerable<AlbumLite> albums, Func<AlbumLite, string> cb_sortkey, string fragmentType, IndexMode indexmode, ref IEnumerable<AlbumLite>? toFilterAlbums, ref List<PageItem> fragments)
    {
        // Only the first call, whose query is the first successful one, sets toFilterAlbums. Later
        // calls leave it alone. Because it is passed by ref, the caller's variable is updated.
        if (toFilterAlbums == null)
        {
            toFilterAlbums = albums;
        }

        var primarysort = new JList();
        List<(string, string)> primarysort_tuples = new List<(string, string)>();
        List<(string, string)> fallbacksort_tuples = new List<(string, string)>();
        foreach (var album in albums)
        {
            // Ids go out in api form, the same form used for the download list and the filter map.
            var album_id = album.AlbumIdForMobile().TinySooidToApi();
            var sortkey = cb_sortkey.Invoke(album);
            // A key whose first character is "\n" has an empty primary part, such as no date or
            // zero plays, so that album goes to fallbackSort. Within each list, albums keep the
            // order in which the query returned them.
            if (sortkey.IndexOf('\n') == 0)
            {
                fallbacksort_tuples.Add((album_id, sortkey));
                continue;
            }
            else
            {
                primarysort_tuples.Add((album_id, sortkey));
            }
        }

        // ascendingIndex is built over the primary keys followed by the fallback keys.
        // descendingIndex reverses only the primary keys and keeps the fallback keys after them,
        // so albums without a primary value stay at the end in both directions. Example: primary
        // A, B, C and fallback F give A B C F ascending and C B A F descending.
        fragments.Add(new Json(fragmentType, new JDictionary {
            {"primarySort", primarysort_tuples.Select(x => x.Item1).AsJList()},
            {"fallbackSort", fallbacksort_tuples.Select(x => x.Item1).AsJList()},
            {"ascendingIndex", IndexHelper.MakeIndex(primarysort_tuples.Select(x => x.Item2).Concat(fallbacksort_tuples.Select(x => x.Item2)), indexmode)},
            {"descendingIndex", IndexHelper.MakeIndex(primarysort_tuples.Select(x => x.Item2).Reverse().Concat(fallbacksort_tuples.Select(x => x.Item2)), indexmode)},
        }));
    }
}
