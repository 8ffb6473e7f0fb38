/*
 * Builds a mix page in two stages. The outer builder fetches the mix in the requested localization
 * languages and, on success, returns the mix info at first priority together with a nested
 * builder. The nested builder uses the returned mix object to fetch its items, then emits metadata
 * objects for every track and a JSON list of the items. If the mix fetch fails, a not-found status
 * becomes a not-found fragment and any other failure becomes an error fragment carrying the failed
 * result.
 */
using Base;
using Zalsabex.JSONExtensions;
using System.Linq;
using Eldelin.Broker.Mobile;

namespace Zalsabex.Broker.Mobile
{
    public static class MixPage
    {
        static readonly Zalsabex.Logging.Logger Log = new Zalsabex.Logging.Logger("mobile/page/mix", "roonmobiledebug");

        public static Page
        Build(Context cx, System.Sooid mixid, BrowseSettings settings)
        {
            Log.WriteInfo("Mix");
            return new Page("page.mix",
                            new Builder(async () => {
                                Log.WriteInfo($"GetMix {mixid}");
                                var result = await cx.Api.Library.GetMix(mixid, settings.LocalizationLanguages);
                                Log.WriteInfo("    result " + result.Status);
                                if (result.IsSuccess) {
                                    // The nested builder captures this mix, so the items are only
                                    // fetched after the mix fetch has succeeded.
                                    var mix = result.Value;
                                    return new Group(new Json("page.mix.info",
                                                              new JDictionary() {
                                                                  { "mix", mix.MixToApi() },
                                                              }, priority: Priority.First),
                                                     new Builder(async () => {
                                                             Log.WriteInfo($"GetMixitems {mixid}");
                                                             // Items are fetched through the mix object, not
                                                             // through the library API with the id.
                                                             var itemsresult = await mix.GetItems();
                                                             Log.WriteInfo("    result " + itemsresult.Status);
                                                             if (itemsresult.IsSuccess) {
                                                                 // SelectMany flattens the tracks of all items, so
                                                                 // metadata counts follow tracks, not items; for
                                                                 // example, two items holding three tracks and one
                                                                 // track give four metadata objects, while the items
                                                                 // list has two entries.
                                                                 return new Group(itemsresult.Value
                                                                                  .SelectMany(x => x.Tracks)
                                                                                  .ToApiMetadataObjects(cx, settings, Priority.Default),
                                                                                  new Json("page.mix.items", new JDictionary() {
                                                                                      { "items", itemsresult.Value.Select(x => x.MixItemToApi()).AsJList() }
                                                                                  }));
                                                             } else {
                                                                 // An items failure returns an abort from the nested
                                                                 // builder, after the info fragment has already been
                                                                 // placed in the group.
                                                                 return new Abort();
                                                             }
                                                         })
                                    );
                                } else {
                                    // Both failure fragments carry the mix id converted by
                                    // SooidToApi, so the client can tell which mix was requested.
                                    if (result.Status == Base.Status.NotFound)
                                    {
                                        return new NotFound("page.not_found", null, mixid.SooidToApi());
                                    } else {
                                        // The failed result is passed along so the error fragment
                                        // carries its status.
                                        return new ErrorFragment("page.unexpected_error", null, mixid.SooidToApi(), null, result);
                                    }
                                }
                            })
            );
        }
    }
}
