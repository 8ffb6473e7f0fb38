/*
 * Produces the page for one genre list: a single builder fetches the top-level genres and turns
 * each one into a JSON entry carrying the genre itself, sort keys and text-filter keys. The
 * hidden-items flag and UI language are read from settings only when the builder runs, not when
 * Build is called. Once the list is built, the fetched genre result is destroyed. A failed fetch
 * aborts the page, and no error or not-found fragment is produced.
 */
using Base;
using Zalsabex.JSONExtensions;
using Zalsabex.Broker.Api;

namespace Zalsabex.Broker.Mobile
{
    /// <summary>
    /// Builds the list of top-level genres with per-genre sort and filter keys for client-side
    /// ordering and search.
    /// </summary>
    public static class GenreBrowserPage
    {
        /// <summary>
        /// One logger is shared by every build of this page, and each call writes only info lines
        /// to it.
        /// </summary>
        static readonly Zalsabex.Logging.Logger Log = new Zalsabex.Logging.Logger("mobile/page/genrebrowser", "roonmobiledebug");

        public static Page
        Build(Context cx, BrowseSettings settings)
        {
            return new Page("page.genrebrowser",
                            new Builder(async () => {
                                Log.WriteInfo("GetToplevelGenres");
                                var getgenreparams = new GetGenreParameters() { IncludeHidden = settings.IncludeHiddenItems };
                                // The awaited result carries both a status and a value; the status
                                // is logged before it is checked.
                                var result = await cx.Api.Library.GetToplevelGenres(getgenreparams);
                                Log.WriteInfo("    result " + result.Status);
                                if (result.IsSuccess)
                                {
                                    var ng = result.Value;
                                    // The genre result must be destroyed once the JSON is built,
                                    // even if building throws, hence the finally.
                                    try
                                    {
                                        var uiLanguage = settings.UiLanguage;
                                        var genres = new JList();
                                        // An empty genre collection still produces an items entry
                                        // holding an empty list.
                                        foreach (var genre in ng.Genres)
                                        {
                                            var localizedName = genre.GetLocalizedName(uiLanguage);
                                            // The sort key comes from the localized name, falling
                                            // back to the raw name when no localization exists, so
                                            // sorting follows the language the user sees.
                                            var sortkey = Zalsabex.KeyNameHelper.DefaultSortKey(!string.IsNullOrEmpty(localizedName) ? localizedName : genre.Name, false);
                                            // The name key ends with a newline. The album-count
                                            // key puts the count before that newline and the sort
                                            // key after it, so genres with equal counts fall back
                                            // to name order; for example, count 12 and sort key
                                            // rock give "12\nrock". The text filter matches
                                            // against that same sort key.
                                            genres.Add(new JDictionary() {
                                                    { "genre", genre.BrowserGenreToApi(uiLanguage) },
                                                    { "sortKeys", new JDictionary() {
                                                                    { "name", sortkey + "\n" },
                                                                    { "albumCount", $"{genre.AlbumCount}\n{sortkey}"}
                                                                }
                                                    },
                                                    { "textFilterKeys", new string[] { sortkey }.AsJList() }
                                                });
                                        }
                                        // The return expression is evaluated before the finally
                                        // block runs, so Destroy happens only after the whole
                                        // items list has been built.
                                        return new Group(new Json("page.genrebrowser.items",
                                                                new JDictionary() { { "items", genres } }
                                                    )
                                        );

                                    }
                                    finally
                                    {
                                        // This also runs when an exception escapes the loop, so
                                        // the fetched result is released on both paths.
                                        ng.Destroy();
                                    }
                                } else {
                                    return new Abort();
                                }
                            })
            );
        }
    }
}
