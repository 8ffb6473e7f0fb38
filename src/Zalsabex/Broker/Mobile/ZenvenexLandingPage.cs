/*
 * Builds a mobile landing page for the Zenvenex service as one Page of nine sections, from
 * followed and featured artists to recent, popular, recommended and saved shows, plus years
 * grouped by decade. Each section is an async Builder delegate that checks isZenvenexEnabled, then
 * makes a callback-style call on the broker's Zenvenex client awaitable through a
 * TaskCompletionSource. A disabled or failed section becomes an Empty item carrying that section's
 * type string. Otherwise it becomes a Group that pairs metadata objects with a Json item listing
 * the same artists or albums. Every delegate captures the same Context and BrowseSettings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Base;
using Zalsabex.BitsManagement;
using Zalsabex.Broker.Api;
using Zalsabex.JSONExtensions;
using Zalsabex.Logging;
using Eldelin.Broker.Mobile;

namespace Zalsabex.Broker.Mobile;

public static class ZenvenexLandingPage
{
    /// <summary>
    /// Shared by all calls; Build writes a single info line each time it runs, and the section
    /// delegates log nothing.
    /// </summary>
    private static readonly Logger Log = new Logger("mobile/page/zenvenex_landing", "roonmobiledebug");

    /// <summary>
    /// Build only creates the lambdas; no Zenvenex request runs inside Build itself. Each fetch
    /// happens when its Builder's delegate is invoked, so the enabled check and the API calls
    /// reflect the state at that moment, not at build time.
    /// </summary>
    public static Page Build(Context cx, BrowseSettings settings)
    {
        Log.WriteInfo("ZenvenexLanding");
        return new Page("page.nugslanding", new PageItem[] {
            new Builder(
                async () =>
                {
                    // The check is repeated inside every delegate rather than done once in Build,
                    // so each section decides on its own when it runs; a disabled or logged-out
                    // user gets an Empty item that still keeps this section's type string.
                    if (!isZenvenexEnabled(cx))
                        return new Empty("page.nugslanding.followed_artists");

                    // Bridges the callback API to await: the delegate suspends until the callback
                    // calls SetResult. If the callback fired twice, SetResult would throw
                    // InvalidOperationException on the second call, so it must run once.
                    var tcs = new TaskCompletionSource<Result<PartialList<ZenvenexArtist>>>();
                    ((Api.Broker)cx.Api).Zenvenex.GetFavoriteArtists(
                        0,
                        100,
                        result => tcs.SetResult(result));

                    // The cast on the line above throws InvalidCastException if cx.Api is not an
                    // Api.Broker; that exception surfaces from this delegate's task.
                    var result = await tcs.Task;
                    // A failed request gives an empty section with no logging and no error detail
                    // passed on.
                    if (result.IsFailure)
                        return new Empty("page.nugslanding.followed_artists");

                    // Select is lazy, so ZenvenexArtistToApi runs when AsJList builds the list. Here
                    // that happens once, before the group is assembled.
                    var artists = result.Value.Items.Select(
                        (Func<ZenvenexArtist, JDictionary>)(x => x.ZenvenexArtistToApi())).AsJList<JDictionary>();
                    // This is a lazy Select over the same Items list, so x.Artist is read only
                    // when ToApiMetadataObjects enumerates it, and the refs keep the same order as
                    // the JSON artist entries.
                    var artistRefs = result.Value.Items.Select(
                        (Func<ZenvenexArtist, PerformerLite>)(x => x.Artist));

                    // This Group is built without a priority argument, while the album sections
                    // below pass priority: null explicitly.
                    return new Group(new PageItem[] {
                        artistRefs.ToApiMetadataObjects(cx, settings, Priority.Default),
                        new Json(
                            data: new JDictionary { { "artists", artists } },
                            type: "page.nugslanding.followed_artists")
                    });
                }),
            new Builder(
                async () =>
                {
                    if (!isZenvenexEnabled(cx))
                        return new Empty("page.nugslanding.recently_added_shows");

                    // Same await bridge as the artist sections, but the result holds AlbumLite
                    // items, which go straight into ToApiMetadataObjects without any projection.
                    var tcs = new TaskCompletionSource<Result<PartialList<AlbumLite>>>();
                    ((Api.Broker)cx.Api).Zenvenex.GetRecentReleases(
                        0,
                        100,
                        result => tcs.SetResult(result));

                    var result = await tcs.Task;
                    // Only a single call with the arguments 0 and 100 is made, so the section
                    // shows whatever one PartialList comes back; no further pages are requested.
                    if (result.IsFailure)
                        return new Empty("page.nugslanding.recently_added_shows");


                    // albums and the "shows" list below both come from result.Value.Items, so
                    // every metadata object has a matching AlbumIdToApi entry in the same order.
                    var albums = result.Value.Items;

                    return new Group(new PageItem[] {
                        albums.ToApiMetadataObjects(cx, settings, Priority.Default),
                        new Json(
                            data: new JDictionary { { "shows", result.Value.Items.Select((Func<AlbumLite, JDictionary>)(x => x.AlbumIdToApi())).AsJList<JDictionary>() } },
                            type: "page.nugslanding.recently_added_shows"),
                    }, priority: null);
                }),
            new Builder(
                async () =>
                {
                    if (!isZenvenexEnabled(cx))
                        return new Empty("page.nugslanding.most_popular_releases");

                    // Identical in shape to the recently added section; only the client call and
                    // the section type string differ.
                    var tcs = new TaskCompletionSource<Result<PartialList<AlbumLite>>>();
                    ((Api.Broker)cx.Api).Zenvenex.GetPopularReleases(
                        0,
                        100,
                        result => tcs.SetResult(result));

                    var result = await tcs.Task;
                    if (result.IsFailure)
                        return new Empty("page.nugslanding.most_popular_releases");

                    var albums = result.Value.Items;
                    return new Group(new PageItem[] {
                        albums.ToApiMetadataObjects(cx, settings, Priority.Default),
                        new Json(
                            data: new JDictionary { { "shows", result.Value.Items.Select((Func<AlbumLite, JDictionary>)(x => x.AlbumIdToApi())).AsJList<JDictionary>() } },
                            type: "page.nugslanding.most_popular_releases"),
                    }, priority: null);
                }),
            new Builder(
                async () =>
                {
                    if (!isZenvenexEnabled(cx))
                        return new Empty("page.nugslanding.artists_you_might_like");

                    // Recommended artists follow the followed-artists pattern: one JSON artist
                    // list plus a lazy projection to PerformerLite for the metadata objects.
                    var tcs = new TaskCompletionSource<Result<PartialList<ZenvenexArtist>>>();
                    ((Api.Broker)cx.Api).Zenvenex.GetRecommendedArtists(
                        0,
                        100,
                        result => tcs.SetResult(result));

                    var result = await tcs.Task;
                    if (result.IsFailure)
                        return new Empty("page.nugslanding.artists_you_might_like");

                    var artists = result.Value.Items.Select(
                        (Func<ZenvenexArtist, JDictionary>)(x => x.ZenvenexArtistToApi())).AsJList<JDictionary>();
                    var artistRefs = result.Value.Items.Select(
                        (Func<ZenvenexArtist, PerformerLite>)(x => x.Artist));

                    return new Group(new PageItem[] {
                        artistRefs.ToApiMetadataObjects(cx, settings, Priority.Default),
                        new Json(
                            data: new JDictionary { { "artists", artists } },
                            type: "page.nugslanding.artists_you_might_like")
                    });
                }),
            new Builder(
                async () =>
                {
                    if (!isZenvenexEnabled(cx))
                        return new Empty("page.nugslanding.recommended_shows");

                    // Recommended shows use the same album pattern, with the JSON key "shows".
                    var tcs = new TaskCompletionSource<Result<PartialList<AlbumLite>>>();
                    ((Api.Broker)cx.Api).Zenvenex.GetRecommendedReleases(
                        0,
                        100,
                        result => tcs.SetResult(result));

                    var result = await tcs.Task;
                    if (result.IsFailure)
                        return new Empty("page.nugslanding.recommended_shows");

                    var albums = result.Value.Items;

                    return new Group(new PageItem[] {
                        albums.ToApiMetadataObjects(cx, settings, Priority.Default),
                        new Json(
                            data: new JDictionary { { "shows", result.Value.Items.Select((Func<AlbumLite, JDictionary>)(x => x.AlbumIdToApi())).AsJList<JDictionary>() } },
                            type: "page.nugslanding.recommended_shows"),
                    }, priority: null);
                }),
            new Builder(
                async () =>
                {
                    if (!isZenvenexEnabled(cx))
                        return new Empty("page.nugslanding.featured_artists");

                    // Featured artists use the same artist pattern, with the JSON key "artists".
                    var tcs = new TaskCompletionSource<Result<PartialList<ZenvenexArtist>>>();
                    ((Api.Broker)cx.Api).Zenvenex.GetFeaturedArtists(
                        0,
                        100,
                        result => tcs.SetResult(result));

                    var result = await tcs.Task;
                    if (result.IsFailure)
                        return new Empty("page.nugslanding.featured_artists");

                    var artists = result.Value.Items.Select(
                        (Func<ZenvenexArtist, JDictionary>)(x => x.ZenvenexArtistToApi())).AsJList<JDictionary>();
                    var artistRefs = result.Value.Items.Select(
                        (Func<ZenvenexArtist, PerformerLite>)(x => x.Artist));

                    return new Group(new PageItem[] {
                        artistRefs.ToApiMetadataObjects(cx, settings, Priority.Default),
                        new Json(
                            data: new JDictionary { { "artists", artists } },
                            type: "page.nugslanding.featured_artists")
                    });
                }),
            new Builder(
                async () =>
                {
                    if (!isZenvenexEnabled(cx))
                        return new Empty("page.nugslanding.browse_artists");

                    var tcs = new TaskCompletionSource<Result<PartialList<ZenvenexArtist>>>();
                    ((Api.Broker)cx.Api).Zenvenex.GetAllArtists(
                        0,
                        100,
                        result => tcs.SetResult(result));

                    var result = await tcs.Task;
                    if (result.IsFailure)
                        return new Empty("page.nugslanding.browse_artists");

                    var artists = result.Value.Items.Select(
                        (Func<ZenvenexArtist, JDictionary>)(x => x.ZenvenexArtistToApi())).AsJList<JDictionary>();
                    // Unlike the other artist sections, only the first 20 refs become metadata
                    // objects, while the JSON still lists every item. For example, 100 returned
                    // artists give 100 "artists" entries but 20 metadata objects; 12 returned give
                    // 12 of each. AsJList also builds the list here rather than leaving it lazy.
                    var artistRefs = result.Value.Items
                        .Select(x => x.Artist)
                        .Take(20)
                        .AsJList<PerformerLite>();

                    return new Group(new PageItem[] {
                        artistRefs.ToApiMetadataObjects(cx, settings, Priority.Default),
                        new Json(
                            data: new JDictionary { { "artists", artists } },
                            type: "page.nugslanding.browse_artists")
                    });
                }),
            new Builder(
                async () =>
                {
                    if (!isZenvenexEnabled(cx))
                        return new Empty("page.nugslanding.browse_years");

                    // GetAllPerformanceYears takes no paging arguments and its result is a plain
                    // IList of decades, not a PartialList, so the code reads result.Value directly
                    // instead of result.Value.Items.
                    var tcs = new TaskCompletionSource<Result<IList<ZenvenexDecade>>>();
                    ((Api.Broker)cx.Api).Zenvenex.GetAllPerformanceYears(
                        result => tcs.SetResult(result));

                    var result = await tcs.Task;
                    if (result.IsFailure)
                        return new Empty("page.nugslanding.browse_years");

                    // Each decade is turned into a dictionary by ZenvenexDecadeToApi, and AsJList
                    // is called here without a type argument.
                    var decades = result.Value.Select(
                        (Func<ZenvenexDecade, JDictionary>)(x => x.ZenvenexDecadeToApi())).AsJList();

                    // This section returns a lone Json item rather than a Group, since there are
                    // no artists or albums to turn into metadata objects.
                    return new Json(
                        data: new JDictionary { { "decades", decades } },
                        type: "page.nugslanding.browse_years");
                }),
            new Builder(
                async () =>
                {
                    if (!isZenvenexEnabled(cx))
                        return new Empty("page.nugslanding.my_shows");

                    // The user's saved shows, built with the same album pattern as the other show
                    // sections.
                    var tcs = new TaskCompletionSource<Result<PartialList<AlbumLite>>>();

                    ((Api.Broker)cx.Api).Zenvenex.GetFavoriteReleases(
                        0,
                        100,
                        result => tcs.SetResult(result));

                    var result = await tcs.Task;
                    if (result.IsFailure)
                        return new Empty("page.nugslanding.my_shows");

                    var albums = result.Value.Items;

                    return new Group(new PageItem[] {
                        albums.ToApiMetadataObjects(cx, settings, Priority.Default),
                        new Json(
                            data: new JDictionary { { "shows", result.Value.Items.Select((Func<AlbumLite, JDictionary>)(x => x.AlbumIdToApi())).AsJList<JDictionary>() } },
                            type: "page.nugslanding.my_shows"),
                    }, priority: null);
                })
        });
    }

    /// <summary>
    /// All three conditions must hold for true: the bit
    /// "zalsabex.broker.core.zenvenex_enabled.prod" read with GetBool(true), a non-null Zenvenex
    /// state on the context, and IsLoggedIn. If the bit reads false, a null State or null Zenvenex,
    /// or a logged-out session, the result is false.
    /// </summary>
    private static bool isZenvenexEnabled(Context cx)
    {
        if (Bits.Get("zalsabex.broker.core.zenvenex_enabled.prod").GetBool(true))
        {
            // The null-conditional covers a null cx.State as well as a null Zenvenex, so neither
            // case throws; both fall through to false.
            if (cx.State?.Zenvenex != null)
            {
                return cx.State.Zenvenex.IsLoggedIn;
            }
        }
        return false;
    }
}
