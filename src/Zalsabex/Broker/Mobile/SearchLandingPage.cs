/*
 * Builds the search landing page from three independent builders. The first lists the streaming
 * services the user is logged into. The second lists genres chosen for the profile, each with its
 * artists. The third lists popular radio stations. The service list needs no API call and is
 * always returned. The genre and station builders return an Empty fragment under their own key
 * when they fail, instead of aborting, and the station builder does the same when no channels come
 * back.
 */
using Base;
using Zalsabex.JSONExtensions;
using System.Linq;
using Eldelin.Broker.Mobile;

namespace Zalsabex.Broker.Mobile
{
    public static class SearchLandingPage
    {
        static readonly Zalsabex.Logging.Logger Log = new Zalsabex.Logging.Logger("mobile/page/search_landing", "roonmobiledebug");

        public static Page
        Build(Context cx, BrowseSettings settings)
        {
            Log.WriteInfo("SearchLanding");
            return new Page("page.searchlanding",
                            new Builder(async () =>
            {
                // The null-conditional makes each check false when State is null or when that
                // service's state is null, so a missing state simply leaves the service out; the
                // same pattern holds for the next three lines.
                bool hasZenvenexLogin = cx.State?.Zenvenex != null && cx.State.Zenvenex.IsLoggedIn;
                bool hasTidalLogin = cx.State?.Tidal != null && cx.State.Tidal.IsLoggedIn;
                bool hasQobuzLogin = cx.State?.Qobuz != null && cx.State.Qobuz.IsLoggedIn;
                bool hasKKBoxLogin = cx.State?.KKBox != null && cx.State.KKBox.IsLoggedIn;
                // Services are added in a fixed order, so the client always sees zenvenex, tidal,
                // qobuz, kkbox among those present; with no logins the list is empty but still
                // sent.
                var activeServices = new System.Collections.Generic.List<string>();
                if (hasZenvenexLogin) { activeServices.Add("zenvenex"); }
                if (hasTidalLogin) { activeServices.Add("tidal"); }
                if (hasQobuzLogin) { activeServices.Add("qobuz"); }
                if (hasKKBoxLogin) { activeServices.Add("kkbox"); }

                // The list is sent even when empty, so the client always receives this fragment.
                return new Json("page.searchlanding.services",
                                     new JDictionary() {
                                        { "services", activeServices.AsJList() },
                                     });
            }),

                            new Builder(async () => {
                                // Genres are fetched per profile and are independent of the
                                // service logins computed above.
                                var result = await cx.Api.Library.GetOneBoxGenresForYou(cx.ProfileId);
                                if (result.IsSuccess) {
                                    // Metadata objects cover every performer across all genres;
                                    // for example, two genres with three performers each give six
                                    // objects, while the genres list has two entries that
                                    // reference performers by id only.
                                    return new Group(result.Value
                                            .SelectMany(x => x.Performers)
                                            .ToApiMetadataObjects(cx, settings, Eldelin.Broker.Mobile.Priority.Default),
                                            new Json("page.searchlanding.genres_for_you", new JDictionary() {
                                            { "genres",
                                                    result.Value.Select(genreforyou => new JDictionary() {
                                                          { "genre", genreforyou.Genre.Name},
                                                          { "localizedGenre", genreforyou.Genre.GenreToApi(settings.UiLanguage) },
                                                          { "artists",genreforyou.Performers.Select(x=> x.PerformerIdToApi()).AsJList()}
                                                      }).AsJList()
                                                  },
                                          }
                                        ));
                                } else {
                                    // A failure yields an Empty fragment under the same key and
                                    // carries the failed result.
                                    return new Empty("page.searchlanding.genres_for_you", null, null, null, result);
                                }
                            }),
                            new Builder(async () => {
                                // Channels are browsed by popularity for the current profile.
                                var query = new Zalsabex.Broker.Api.RadioBrowseCriteria();
                                query.Ordering = Zalsabex.Broker.Api.RadioBrowseOrdering.Popular;
                                var result = await cx.Api.Radio.BrowseChannels(cx.ProfileId, query, 50);
                                // A successful call that returns zero channels takes the Empty
                                // branch, so the client never gets an empty stations list.
                                if (result.IsSuccess && result.Value.Count > 0) {
                                    return new Group(new Json("page.searchlanding.popular_stations",
                                                              new JDictionary() {
                                                                  { "stations",
                                                                  result.Value
                                                                      .Select(x => x.ChannelToApi())
                                                                      .AsJList() },
                                                              }
                                    ));
                                }
                                else {
                                    // In the zero-channel case the result passed here is a
                                    // success, so Empty also receives successful results.
                                    return new Empty("page.searchlanding.popular_stations", null, null, null, result);
                                }
                            })
            );
        }
    }
}
