/*
 * Serves the mobile HTTP endpoints for live-show listings and for browsing an artist's albums,
 * shows and compositions. The four shows endpoints share one gate: a feature flag, a present
 * Zenvenex state and a signed-in user. Each then checks its path argument and calls a Zenvenex API
 * with a callback that writes either a JSON list or an error status. The three browse endpoints
 * are async: they resolve a performer from the body's artistId, build a spec from optional body
 * fields and browse the library. TryGetResult turns each failed step into 404 or 500, the
 * MakeBrowserItem overloads shape each item, and the browser object is discarded once the response
 * is written.
 */
using Base;
using MusicDb;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Zalsabex.BitsManagement;
using Zalsabex.Broker.Music;
using Zalsabex.Broker.Remoting;
using Zalsabex.Http;
using Zalsabex.JSONExtensions;
using Zalsabex.Logging;
using Zalsabex.ServiceProxies.MelveTro;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Eldelin.Broker.Mobile;

namespace Zalsabex.Broker.Mobile
{
    using TrackBrowserItem = Zalsabex.Broker.Api.TrackBrowserItem;
    using AlbumBrowserItem = Zalsabex.Broker.Api.AlbumBrowserItem;
    using WorkBrowserItem = Zalsabex.Broker.Api.WorkBrowserItem;
    public partial class Module : SharedObject<Module, MobileThread>, Zalsabex.Broker.Api.Mobile
    {
        /// <summary>
        /// Returns a completed true task without waiting for the lookup, so the response is written
        /// only from inside the callback. Every outcome, success or failure, must therefore respond
        /// from within that callback.
        /// </summary>
        private Task<bool> API_shows_by_venue(HttpTransaction tx, KeypairResponse kp, JDictionary body, string venueid)
        {
            var cx = GetContext();
            // The feature flag defaults to true when it is not set. A disabled flag, a missing
            // Zenvenex state or a signed-out user all give 404, so the client cannot tell these cases
            // apart.
            if (!(Bits.Get("zalsabex.broker.core.zenvenex_enabled.prod").GetBool(true) &&
                cx.State?.Zenvenex is {} zenvenex &&
                zenvenex.IsLoggedIn)) {
                tx.Response.Respond(HttpStatusCode.NotFound);
                return Task.FromResult(true);
            }

            // For example, "12" becomes the single-element list [12]. Non-numeric input such as
            // "abc" fails TryParse and gets 400, and so does a value too large for int such as
            // "99999999999".
            if (!int.TryParse(venueid, out var venueInt)) {
                tx.Response.Respond(HttpStatusCode.BadRequest);
                return Task.FromResult(true);
            }

            var venues = new List<int> { venueInt };
            // The fixed pair 0 and 100 goes with the one-venue list. A failed call gives 500;
            // otherwise each item becomes an API album id under the "shows" key.
            cx.Api.Zenvenex.GetReleasesByVenues(venues, 0, 100, (result) => {
                if (result.IsFailure) {
                    tx.Response.Respond(HttpStatusCode.InternalServerError);
                    return;
                }

                var items = result.Value.Items.ToList();
                tx.Response.RespondJson(HttpStatusCode.OK, kp, new JDictionary{
                    {"shows", items.Select(x => x.AlbumIdToApi()).AsJList()}});
            });
            return Task.FromResult(true);
        }

        /// <summary>
        /// Uses the same gate as the venue endpoint, so it gives the same indistinguishable 404.
        /// The title is not trimmed, so a whitespace-only title passes the emptiness check below.
        /// </summary>
        private Task<bool> API_shows_by_song(HttpTransaction tx, KeypairResponse kp, JDictionary body, string songTitle)
        {
            var cx = GetContext();
            if (!(Bits.Get("zalsabex.broker.core.zenvenex_enabled.prod").GetBool(true) &&
                cx.State?.Zenvenex is {} zenvenex &&
                zenvenex.IsLoggedIn)) {
                tx.Response.Respond(HttpStatusCode.NotFound);
                return Task.FromResult(true);
            }

            if (string.IsNullOrEmpty(songTitle)) {
                tx.Response.Respond(HttpStatusCode.BadRequest);
                return Task.FromResult(true);
            }

            // This call passes the fixed pair 0 and 50, where the venue and artist lookups pass 0
            // and 100.
            cx.Api.Zenvenex.GetSongReleases(songTitle, 0, 50, (result) => {
                if (result.IsFailure) {
                    tx.Response.Respond(HttpStatusCode.InternalServerError);
                    return;
                }

                var items = result.Value.Items.ToList();
                tx.Response.RespondJson(HttpStatusCode.OK, kp, new JDictionary{
                    {"shows", items.Select(x => x.AlbumIdToApi()).AsJList()}});
            });
            return Task.FromResult(true);
        }

        /// <summary>
        /// Unlike the other shows endpoints, this one answers with artists rather than shows. Each
        /// item is mapped through ZenvenexArtistToApi and placed under the "artists" key.
        /// </summary>
        private Task<bool> API_artists_shows_by_year(HttpTransaction tx, KeypairResponse kp, JDictionary body, string year)
        {
            var cx = GetContext();
            if (!(Bits.Get("zalsabex.broker.core.zenvenex_enabled.prod").GetBool(true) &&
                cx.State?.Zenvenex is {} zenvenex &&
                zenvenex.IsLoggedIn)) {
                tx.Response.Respond(HttpStatusCode.NotFound);
                return Task.FromResult(true);
            }

            // A non-integer year such as "19x7" gets 400 before any remote call is made.
            if (!int.TryParse(year, out var yearInt)) {
                tx.Response.Respond(HttpStatusCode.BadRequest);
                return Task.FromResult(true);
            }

            cx.Api.Zenvenex.GetArtistsByYear(yearInt, (result) => {
                if (result.IsFailure) {
                    tx.Response.Respond(HttpStatusCode.InternalServerError);
                    return;
                }

                var items = result.Value.Items.ToList();
                tx.Response.RespondJson(HttpStatusCode.OK, kp, new JDictionary{
                    {"artists", items.Select(x => x.ZenvenexArtistToApi()).AsJList()}});
            });
            return Task.FromResult(true);
        }

        /// <summary>
        /// Expects rest in the form "{artistId}/in_year/{year}". For example, "abc/in_year/1977"
        /// splits into ["abc", "in_year", "1977"]. Any other shape, such as a missing segment or a
        /// different middle word, gives 404 rather than 400.
        /// </summary>
        private Task<bool> API_shows_by_artist(HttpTransaction tx, KeypairResponse kp, JDictionary body, string rest)
        {
            var cx = GetContext();
            if (!(Bits.Get("zalsabex.broker.core.zenvenex_enabled.prod").GetBool(true) &&
                cx.State?.Zenvenex is {} zenvenex &&
                zenvenex.IsLoggedIn)) {
                tx.Response.Respond(HttpStatusCode.NotFound);
                return Task.FromResult(true);
            }

            var parts = rest.Split('/');
            if (parts.Length != 3 || parts[1] != "in_year") {
                tx.Response.Respond(HttpStatusCode.NotFound);
                return Task.FromResult(true);
            }

            var artistId = parts[0];
            // The year stays a string here and is passed on unparsed, unlike the artists-by-year
            // endpoint, which rejects a non-integer year.
            var year = parts[2];

            var performerid = artistId.TinySooidFromApi();
            // Two callbacks are chained. If the performer lookup fails, the id is treated as a bad
            // request (400). If the later shows lookup fails, the error is a server error (500).
            cx.Api.Library.GetPerformerLite(performerid, (result) => {
                if (result.IsFailure) {
                    tx.Response.Respond(HttpStatusCode.BadRequest);
                    return;
                }

                cx.Api.Zenvenex.GetArtistShowsByYear(result.Value, year, 0, 100, (r) => {
                    if (r.IsFailure) {
                        tx.Response.Respond(HttpStatusCode.InternalServerError);
                        return;
                    }

                    var items = r.Value.Items.ToList();
                    tx.Response.RespondJson(HttpStatusCode.OK, kp, new JDictionary{
                        {"shows", items.Select(x => x.AlbumIdToApi()).AsJList()}});
                });
            });
            return Task.FromResult(true);
        }

        /// <summary>
        /// Maps a result to an HTTP outcome. NotFound becomes 404 with no log entry. Any other
        /// non-success status is logged as a warning with logstr and then becomes 500. Whenever
        /// this returns false a response has already been written and item is left at its default,
        /// so callers must return at once.
        /// </summary>
        private bool TryGetResult<T>(HttpTransaction tx, Result<T> result, out T item, string logstr)
        {
            item = default;
            if (result.Status == Status.NotFound) {
                tx.Response.Respond(HttpStatusCode.NotFound);
                return false;
            }
            if (!result.IsSuccess) {
                Log.WriteWarning($"{logstr}: {result.Status}");
                tx.Response.Respond(HttpStatusCode.InternalServerError);
                return false;
            }
            item = result.Value;
            return true;
        }

        /// <summary>
        /// Only a track whose Source is Library yields a one-element array holding its content
        /// source. Any other track, or a null Track, fails the pattern and yields an empty array.
        /// </summary>
        private string[] GetLibrarySources(TrackBrowserItem item) =>
            item.Track is TrackBase { Source: MediaSource.Library }
                ? [item.Track.ContentSource.ToString()]
                : [];

        /// <summary>
        /// An album's content source can hold several values, so ExplodeMediaSource splits it and
        /// each part becomes its own string.
        /// </summary>
        private IList<string> GetLibrarySources(AlbumBrowserItem item) =>
            item.Album is AlbumBase { Source: MediaSource.Library }
                ? LibraryUtils
                    .ExplodeMediaSource(item.Album.ContentSource)
                    .Select(x => x.ToString())
                    .ToList()
                : [];

        /// <summary>
        /// isInLibrary tests the concrete LibraryTrack type, while librarySources tests the Source
        /// property, so the two fields are computed independently.
        /// </summary>
        private JDictionary MakeBrowserItem(TrackBrowserItem item)
        {
            return new JDictionary {
                {"trackId", (item as IZalsabexMobileBrowserItem).ItemIdForZalsabexMobileFastpath},
                {"sortKey", item.SortKey},
                {"sources", item.Sources.Select(x => x.ToString()).AsJList()},
                {"librarySources", GetLibrarySources(item).AsJList()},
                {"isInLibrary", item.Track is LibraryTrack}
            };
        }

        /// <summary>
        /// With an empty body this gives descending order, the ordering "popularity" turned into
        /// Pascal case, and no complete-performance filter. UiLanguage, hidden-item inclusion and
        /// language preferences come from the settings, not from the body.
        /// </summary>
        private TrackBrowserSpec ParseTrackBrowserSpec(JDictionary body, BrowseSettings settings)
        {
            return new TrackBrowserSpec {
                UiLanguage = settings.UiLanguage,
                OrderingIsAscending = body.GetOptBool("ascending") ?? false,
                Ordering = (body.GetOptString("ordering") ?? "popularity").CamelToPascalCase(),
                IncludeHidden = settings.IncludeHiddenItems,
                Filter = new TrackBrowserFilter {
                    RequireIsCompletePerformance = body.GetOptBool("requireIsComplete") ?? false
                },
                LanguagePreferences = settings.LocalizationLanguages
            };
        }

        private JDictionary MakeBrowserItem(WorkBrowserItem item)
        {
            return new JDictionary {
                {"compositionId", (item as IZalsabexMobileBrowserItem).ItemIdForZalsabexMobileFastpath},
                {"sortKey", item.SortKey},
                {"isInLibrary", item.Work is LibraryWork},
            };
        }

        /// <summary>
        /// Unlike the track and album specs, this one sets neither UiLanguage nor IncludeHidden.
        /// </summary>
        private WorkBrowserSpec ParseWorkBrowserSpec(JDictionary body, BrowseSettings settings)
        {
            return new WorkBrowserSpec {
                OrderingIsAscending = body.GetOptBool("ascending") ?? false,
                Ordering = (body.GetOptString("ordering") ?? "popularity").CamelToPascalCase(),
                LanguagePreferences = settings.LocalizationLanguages
            };
        }

        private JDictionary MakeBrowserItem(AlbumBrowserItem item)
        {
            return new JDictionary {
                {"albumId", (item as IZalsabexMobileBrowserItem).ItemIdForZalsabexMobileFastpath},
                {"sortKey", item.SortKey},
                {"sources", item.Sources.Select(x => x.ToString()).AsJList()},
                {"librarySources", GetLibrarySources(item).AsJList()},
                {"isInLibrary", item.Album is LibraryAlbum},
            };
        }

        /// <summary>
        /// discographyVersion defaults to 1 when it is absent from the body.
        /// </summary>
        private AlbumBrowserSpec ParseAlbumBrowserSpec(JDictionary body, BrowseSettings settings)
        {
            return new AlbumBrowserSpec {
                OrderingIsAscending = body.GetOptBool("ascending") ?? false,
                Ordering = (body.GetOptString("ordering") ?? "popularity").CamelToPascalCase(),
                IncludeHidden = settings.IncludeHiddenItems,
                LanguagePreferences = settings.LocalizationLanguages,
                DiscographyVersion = body.GetOptInt("discographyVersion") ?? 1
            };
        }

        /// <summary>
        /// Two awaited stages, the performer lookup and then the album browse, each end the request
        /// early once TryGetResult has already responded.
        /// </summary>
        private async Task API_browse_artist_albums(HttpTransaction tx, KeypairResponse kp, JDictionary body)
        {
            var cx = GetContext(body);
            long performerid = body.GetString("artistId").TinySooidFromApi();
            var performerResult = await cx.Api.Library.GetPerformerLite(performerid);
            if (!TryGetResult(tx, performerResult, out var performer, $"{nameof(API_browse_artist_albums)}->{nameof(BrokerApiExtensions.GetPerformerLite)}({performerid})")) {
                return;
            }
            // BrowseSettings is built from the same body, so language and hidden-item options
            // travel in the request body alongside the ordering fields.
            var spec = ParseAlbumBrowserSpec(body, new BrowseSettings(body));
            var browseResult = await cx.Api.Library.BrowsePerformerAlbums(cx.Profile, performer, spec);
            if (!TryGetResult(tx, browseResult, out var browser, $"{nameof(API_browse_artist_albums)}->{nameof(BrokerApiExtensions.BrowsePerformerAlbums)}({performerid})")) {
                return;
            }
            // The finally block runs Discard even if building or sending the JSON throws. A null
            // group Type stays null instead of being converted to camel case.
            try {
                var js = new JDictionary
                {
                    { "groups",
                      browser.Groups
                          .Select(group =>
                            new JDictionary
                            {
                                { "type", group.Type?.PascalToCamelCase() },
                                { "collaboratorName", group.CollaboratorName },
                                { "items", group.Items.Select(x => MakeBrowserItem(x)).AsJList() }
                            })
                          .AsJList()
                    }
                };
                tx.Response.RespondJson(HttpStatusCode.OK, kp, js);
            } finally {
                browser.Discard();
            }
        }

        /// <summary>
        /// Takes no ordering spec. Groups are keyed by year, and each item is built inline. Its
        /// librarySources field comes straight from the item's LibrarySources instead of going
        /// through GetLibrarySources.
        /// </summary>
        private async Task API_browse_artist_shows(HttpTransaction tx, KeypairResponse kp, JDictionary body)
        {
            var cx = GetContext(body);
            long performerid = body.GetString("artistId").TinySooidFromApi();
            var performerResult = await cx.Api.Library.GetPerformerLite(performerid);
            if (!TryGetResult(tx, performerResult, out var performer, $"{nameof(API_browse_artist_shows)}->{nameof(BrokerApiExtensions.GetPerformerLite)}({performerid})")) {
                return;
            }
            var browseResult = await cx.Api.Library.BrowsePerformerShows(cx.Profile, performer);
            if (!TryGetResult(tx, browseResult, out var browser, $"{nameof(API_browse_artist_shows)}->{nameof(BrokerApiExtensions.BrowsePerformerShows)}({performerid})")) {
                return;
            }
            // Discard runs in the finally block, so the browser is released even when
            // serialization fails.
            try {
                var js = new JDictionary
                {
                    { "groups",
                      browser.Groups
                          .Select(group =>
                            new JDictionary
                            {
                                { "year", group.Year },
                                { "items", group.Items.Select(item =>
                                    new JDictionary
                                    {
                                        { "albumId", (item as IZalsabexMobileBrowserItem).ItemIdForZalsabexMobileFastpath },
                                        { "sources", item.Sources.Select(x => x.ToString()).AsJList() },
                                        { "librarySources", item.LibrarySources.Select(x => x.ToString()).AsJList() },
                                    }).AsJList()}
                            })
                          .AsJList()
                    }
                };
                tx.Response.RespondJson(HttpStatusCode.OK, kp, js);
            } finally {
                browser.Discard();
            }
        }

        /// <summary>
        /// The browse result is a flat item list rather than groups. The response wraps every item
        /// into a single group whose type is null and adds filterInfo listing the values of the
        /// catalog numbering systems.
        /// </summary>
        private async Task API_browse_artist_compositions(HttpTransaction tx, KeypairResponse kp, JDictionary body)
        {
            var cx = GetContext(body);
            long performerid = body.GetString("artistId").TinySooidFromApi();
            var performerResult = await cx.Api.Library.GetPerformerLite(performerid);
            if (!TryGetResult(tx, performerResult, out var performer, $"API_browse_artist_performers->{nameof(BrokerApiExtensions.GetPerformerLite)}({performerid})")) {
                return;
            }
            // The work spec reads only ascending, ordering and language preferences, so other body
            // options do not affect this browse.
            var spec = ParseWorkBrowserSpec(body, new BrowseSettings(body));
            var browseResult = await cx.Api.Library.BrowsePerformerWorks(cx.Profile, performer, spec);
            if (!TryGetResult(tx, browseResult, out var browser, $"API_browse_artist_works->{nameof(BrokerApiExtensions.BrowsePerformerWorks)}({performerid})")) {
                return;
            }
            try {
                var js = new JDictionary
                {
                    { "filterInfo",
                      new JDictionary {
                          { "catalogNumberingSystems", browser.FilterInfo.CatalogNumberingSystems.Select(x => x.Value).AsJList() }
                      }
                    },
                    { "groups",
                      new JList {
                        new JDictionary
                        {
                            { "type", null },
                            { "items", browser.Items.Select(x => MakeBrowserItem(x)).AsJList() }
                        }
                      }
                    }
                };
                tx.Response.RespondJson(HttpStatusCode.OK, kp, js);
            } finally {
                // As in the other browse endpoints, Discard runs whether or not the response was
                // written successfully.
                browser.Discard();
            }
        }
    }
}
