/*
 * Builds the station browser page: one async builder queries the profile's radio channels that are
 * in the library and turns them into a single JSON fragment of items. Each item carries the
 * station data, a name sort key and a list of text filter keys. A failed query aborts the page.
 */
using Base;
using Zalsabex.JSONExtensions;
using System.Linq;

namespace Zalsabex.Broker.Mobile {
    public static class StationBrowserPage {
        public static Page Build(Context cx, BrowseSettings settings) {

            return new Page("page.stationbrowser", new[] {
                new Builder(async () => {
                    Log.WriteInfo("ChannelQuery");

                    var c = await cx.Api.Radio.ChannelQuery(cx.Profile.ProfileId, new Zalsabex.Broker.Api.ChannelQueryCriteria {
                        Ordering = new Zalsabex.Broker.Api.ChannelQueryOrdering(),
                        RequireInLibrary = true,
                    });

                    Log.WriteInfo("    result " + c.Status);

                    if (c.IsSuccess) {
                        // using disposes the query result once the item list has been built.
                        using var q = c.Value;

                        // Build the list
                        var items = new JList();
                        foreach (var channel in q) {
                            items.Add(new JDictionary {
                                { "station", channel.ChannelToApi() },
                                { "sortKeys", new JDictionary {
                                    { "name", NameSortKey(cx, settings, channel) },
                                } },
                                { "textFilterKeys", new JList(TextFilterKeys(channel)) }
                            });
                        }

                        return new Group(new Json[] {
                            new Json(
                                "page.stationbrowser.items",
                                new () {
                                    { "items", items }
                                }
                            )
                        });


                    } else
                        return new Abort();
                })
            });
        }

        static string NameSortKey(Context cx, BrowseSettings settings, Zalsabex.Broker.Api.Channel channel) {
            // The channel id after a newline keeps keys distinct for stations with the same name,
            // which then sort by id. For example, name "Jazz" with id 7 gives the sort key of
            // "Jazz", a newline, then 7.
            return $"{KeyNameHelper.DefaultSortKey(channel.Name)}\n{channel.ChannelId}";
        }

        static string[] TextFilterKeys(Zalsabex.Broker.Api.Channel channel) {
            // The name key is always present, the location key only when Location is set, and
            // frequency and band, joined with a space as in "101.1 FM", only when both are set.
            // Nulls are removed, so the array holds one to three keys.
            return new string[] {
                KeyNameHelper.DefaultSortKey(channel.Name),
                channel.Location != null ? KeyNameHelper.DefaultSortKey(channel.Location) : null,
                (channel.Frequency != null && channel.Band != null) ? KeyNameHelper.DefaultSortKey(channel.Frequency + " " + channel.Band) : null
            }.Where(x => x != null).ToArray();
        }

        static Zalsabex.Logging.Logger Log = new Zalsabex.Logging.Logger("mobile/page/stationbrowser", "roonmobiledebug");
    }
}
