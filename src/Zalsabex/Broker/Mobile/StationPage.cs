/*
 * Builds the page for one radio station: a single async builder fetches the channel by id and
 * returns one of three results. On success it yields a first-priority JSON fragment with the
 * station, website, keywords, description, and its categories and streams mapped to API
 * dictionaries. A not-found status yields a not-found result, and any other failure yields an
 * error fragment; both are keyed by the station id.
 */
using Base;
using Zalsabex.JSONExtensions;
using System;
using System.Linq;
using Eldelin.Broker.Mobile;

namespace Zalsabex.Broker.Mobile
{
    public static class StationPage
    {
        public static Page Build(Context cx, System.Sooid stationid) {

            // Logged when the page is built; the builder below logs again when it runs.
            Log.WriteInfo("Station");

            return new Page("page.station", new PageItem[] {
                new Builder(async () => {
                    Log.WriteInfo($"GetStation {stationid}");

                    // get channel info for this station
                    var c = await cx.Api.Radio.GetChannel(stationid);
                    Log.WriteInfo("    result " + c.Status);

                    if (c.IsSuccess) {
                        var channel = c.Value;

                        // Category and stream ids are converted with SooidToApi and category
                        // images with ImageToApi, the same id conversion used for the key in the
                        // failure results below.
                        return new Group(new PageItem[] {
                            new Json(
                                "page.station.info",
                                new () {
                                    { "station", channel.ChannelToApi() },
                                    { "website", channel.Website },
                                    { "keywords", channel.Keywords.AsJList() },
                                    { "description", channel.Description },
                                    { "categories",
                                        channel.Categories.Select(category =>
                                            new JDictionary {
                                                { "categoryId", category.CategoryId.SooidToApi() },
                                                { "name", category.Name },
                                                { "imageUri", category.Image.ImageToApi() },
                                                { "description", category.Description }
                                            }).AsJList()
                                    },
                                    { "streams",
                                        channel.Streams.Select(stream =>
                                            new JDictionary {
                                                { "streamId", stream.StreamId.SooidToApi() },
                                                { "format", stream.Format },
                                                { "uri", stream.Url },
                                                { "isAvailable", stream.IsAvailable },
                                                { "isDefault", stream.IsDefault }
                                            }).AsJList()
                                    }
                                },
                                priority: Priority.First
                            )
                        });

                    } else if (c.Status == Base.Status.NotFound) {

                        // Not-found is returned as its own result rather than as an error, so only
                        // the remaining failure statuses reach ErrorFragment.
                        return new NotFound(
                            "page.not_found",
                            key: stationid.SooidToApi());

                    } else {

                        // The whole result c is passed along, so the fragment carries the failing
                        // status.
                        return new ErrorFragment(
                            "page.unexpected_error",
                            key: stationid.SooidToApi(),
                            result: c
                        );
                    }
                })
            });
        }

        static Zalsabex.Logging.Logger Log = new Zalsabex.Logging.Logger("mobile/page/station", "roonmobiledebug");
    }
}
