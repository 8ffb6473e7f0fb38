/*
 * Builds the live radio page from one outer builder that first resolves the optional category and
 * then returns a group of section builders. Every section queries the radio API with the same
 * shared criteria: the language list (or an empty list), popular ordering and the resolved
 * category. Each section then turns its result into a Json item only when the call succeeded and
 * returned at least one entry, and into an Empty item with the same section id otherwise. The
 * order matters: the category must be known before the group is created, because each section's
 * lambda captures it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using Zalsabex.JSONExtensions;

namespace Zalsabex.Broker.Mobile
{
    /// <summary>
    /// Holds no state beyond the logger. Each Build call creates a fresh page, and the captured
    /// arguments stay fixed for that page.
    /// </summary>
    public static class LiveRadioPage
    {
        /// <summary>
        /// With a category id, the page shows that category's header and scopes every browse to it.
        /// Without one, it shows recently played and popular stations instead. A null language list
        /// is treated as no language filter.
        /// </summary>
        public static Page Build(Context cx, System.Sooid? categoryId, List<string> requireLanguages,
                                 int maxDistance) {

            // The page has a single top-level builder, so all API calls happen only when it runs.
            // The category lookup is awaited before any section builder exists.
            return new Page("page.liveradio", new[] {
                new Builder(async () => {
                    // Category stays null when no id is passed. That null then selects Skip for
                    // the header, enables recently played, and leaves the Category criterion unset
                    // for every browse below.
                    Zalsabex.Broker.Api.RadioCategory category = null;
                    // The category result's Value is taken without checking success. When it is
                    // null, the page falls back to the uncategorised layout.
                    if (categoryId.HasValue) {
                        // query the title at the top
                        var b = await cx.Api.Radio.GetCategory(categoryId.Value);
                        category = b.Value;
                    }

                    // Sections are listed in display order. Skip holds the place of a section that
                    // does not apply, so only one of category info and recently played is ever
                    // built.
                    return new Group(new PageItem[] {
                        (category != null) ?
                            new Builder(() =>
                                Task.FromResult<PageItem>(
                                    new Json(
                                        "page.liveradio.category_info",
                                        new () {
                                            { "category", category.RadioCategoryToApi() }
                                        }
                                    ))
                                ) :
                            new Skip(),

                        (category == null) ?
                            new Builder(async () => {
                                // recently played stations
                                var c = await cx.Api.Radio.ChannelQuery(cx.ProfileId, new Zalsabex.Broker.Api.ChannelQueryCriteria() {
                                    RequireIsPlayed = true,
                                    Ordering = new Zalsabex.Broker.Api.ChannelQueryOrdering {
                                        Ordering = Zalsabex.Broker.Api.ChannelOrdering.LastPlayed,
                                        Direction = Zalsabex.Broker.Api.OrderingDirection.Descending
                                    }
                                });

                                // An empty recently-played list is reported as Empty, the same as
                                // a failure, so the client can hide the section.
                                if (c.IsSuccess && c.Value.Count > 0) {
                                    var json = new Json(
                                        "page.liveradio.recently_played",
                                        new () {
                                            { "stations", c.Value.Select(x => x.ChannelToApi()).AsJList() }
                                        }
                                    );

                                    // The query result is disposed only after the JSON has been
                                    // built from it. On the Empty path it is not disposed here.
                                    c.Value.Dispose();

                                    // The JSON handed back was built before the dispose above, so
                                    // it holds converted station data rather than live references
                                    // into the query result.
                                    return json;
                                } else
                                    return new Empty("page.liveradio.recently_played", result: c);
                            }) :
                            new Skip(),

                        new Builder(async () => {
                            // languages
                            var c = await cx.Api.Radio.BrowseLanguages(cx.ProfileId, new Zalsabex.Broker.Api.RadioBrowseCriteria() {
                                RequireLanguages = requireLanguages ?? new List<string>(),
                                Ordering = Zalsabex.Broker.Api.RadioBrowseOrdering.Popular,
                                Category = category
                            });

                            // A successful call that returns zero languages also takes the Empty
                            // branch. For example, a category with no matching languages reports
                            // Empty with a success result.
                            if (c.IsSuccess && c.Value.Count > 0) {
                                // Languages are sent through AsJList as the API returns them, with
                                // no per-item converter, unlike the station and category sections.
                                return new Json(
                                    "page.liveradio.languages",
                                    new () {
                                        { "languages", c.Value.AsJList() }
                                    }
                                );

                            } else
                                return new Empty("page.liveradio.languages", result: c);
                        }),

                        new Builder(async () => {
                            // local stations
                            var c = await cx.Api.Radio.BrowseChannels(cx.ProfileId, new Zalsabex.Broker.Api.RadioBrowseCriteria() {
                                RequireLanguages = requireLanguages ?? new List<string>(),
                                MaxDistance = maxDistance,
                                Ordering = Zalsabex.Broker.Api.RadioBrowseOrdering.Popular,
                                Category = category
                            }, count: 100);

                            // Local stations use the same criteria as the final stations section
                            // plus MaxDistance. Both ask for at most 100 channels, so the two
                            // lists can overlap.
                            if (c.IsSuccess && c.Value.Count > 0) {
                                return new Json(
                                    "page.liveradio.local_stations",
                                    new () {
                                        { "stations", c.Value.Select(x => x.ChannelToApi()).AsJList() }
                                    }
                                );

                            } else
                                return new Empty("page.liveradio.local_stations", result: c);
                        }),

                        new Builder(async () => {
                            // categories
                            var c = await cx.Api.Radio.BrowseCategories(cx.ProfileId, new Zalsabex.Broker.Api.RadioBrowseCriteria() {
                                RequireLanguages = requireLanguages ?? new List<string>(),
                                Ordering = Zalsabex.Broker.Api.RadioBrowseOrdering.Popular,
                                Category = category
                            });

                            // Categories use RadioCategoryToApi, the same converter as the header,
                            // so a category looks the same in both places.
                            if (c.IsSuccess && c.Value.Count > 0) {
                                return new Json(
                                    "page.liveradio.categories",
                                    new () {
                                        { "categories", c.Value.Select(x => x.RadioCategoryToApi()).AsJList() }
                                    }
                                );

                            } else
                                return new Empty("page.liveradio.categories", result: c);
                        }),

                        new Builder(async () => {
                            // stations
                            var c = await cx.Api.Radio.BrowseChannels(cx.ProfileId, new Zalsabex.Broker.Api.RadioBrowseCriteria() {
                                RequireLanguages = requireLanguages ?? new List<string>(),
                                Ordering = Zalsabex.Broker.Api.RadioBrowseOrdering.Popular,
                                Category = category
                            }, count: 100);

                            // The section id depends on categoryId.HasValue, not on whether the
                            // lookup returned a category. Suppose an id is given but the lookup
                            // yields null. The page then takes the uncategorised layout, and
                            // browses run with Category null, yet this section is still named
                            // page.liveradio.stations instead of page.liveradio.popular_stations.
                            if (c.IsSuccess && c.Value.Count > 0) {
                                // The Json and the Empty below choose their id with the same
                                // condition, so the client sees one section id whether or not data
                                // came back.
                                return new Json(
                                    categoryId.HasValue ? "page.liveradio.stations" : "page.liveradio.popular_stations",
                                    new () {
                                        { "stations", c.Value.Select(x => x.ChannelToApi()).AsJList() }
                                    }
                                );

                            } else
                                return new Empty(categoryId.HasValue ? "page.liveradio.stations" : "page.liveradio.popular_stations", result: c);
                        })
                    });
                })
            });
        }

        /// <summary>
        /// A static logger for this page, created once for the class under the
        /// mobile/page/liveradio name.
        /// </summary>
        static Zalsabex.Logging.Logger Log = new Zalsabex.Logging.Logger("mobile/page/liveradio", "roonmobiledebug");
    }
}
