/*
 * Builds the folder browser page from a single builder that fetches the profile's top-level folder
 * data. Root folders are matched to the broker's known content locations, and favorite folders are
 * converted directly. The results are emitted as two JSON fragments in one group, with favorites
 * at first priority. If the fetch fails, the builder returns an abort. The fetched value is
 * discarded in a finally block, so both folder lists are built inside the try while it is still
 * available.
 */
using Base;
using Zalsabex.JSONExtensions;
using System.Linq;
using Eldelin.Broker.Mobile;

namespace Zalsabex.Broker.Mobile
{
    public static class FolderBrowser
    {
        /// <summary>
        /// Unlike the other page loggers, this one is constructed with a gate taken from a named
        /// bits setting.
        /// </summary>
        static readonly Zalsabex.Logging.Logger Log = new Zalsabex.Logging.Logger("mobile/page/folderbrowser", "roonmobiledebug", gate: Zalsabex.BitsManagement.Bits.Gate("zalsabex.broker.core.roonmobile_debug"));

        public static Page
        Build(Context cx, BrowseSettings settings)
        {
            Log.WriteInfo("FolderBrowser");
            // Build makes no API call directly; the fetch lives in the builder's async lambda.
            return new Page("page.folderbrowser",
                            new Builder(async () => {
                                Log.WriteInfo($"GetFolderBrowserToplevel profileid={cx.ProfileId}");
                                var result = await cx.Api.Library.GetFolderBrowserToplevel(cx.ProfileId);
                                Log.WriteInfo("    result " + result.Status);
                                if (result.IsSuccess)
                                {
                                    var rootItems = result.Value;
                                    
                                    try {
                                        var rootFolderLocations = rootItems.RootFolders
                                            .Select(x =>
                                            {
                                                // The cast to the concrete broker type is needed to
                                                // reach its location list, and FirstOrDefault gives
                                                // null when no location has a matching id.
                                                var location = ((Zalsabex.Broker.Api.Broker)cx.Api).Locations.Locations.FirstOrDefault(a => a.LocationId == x.ContentLocation.LocationId);
                                                // A root folder whose location id is unknown is
                                                // logged and dropped by the Where filter instead of
                                                // failing the page; for example, three roots with
                                                // one unknown id produce two entries.
                                                if (location == null) {
                                                    Log.WriteWarning($"Location not found for locationId={x.ContentLocation.LocationId}, folder path name={x.PathName}");
                                                    return null;
                                                }
                                                Log.WriteDebug($"[folder={x.PathName}] location.LocationToFolderLocationApi={location.LocationToFolderLocationApi(x, cx)}");
                                                return location.LocationToFolderLocationApi(x, cx);
                                            })
                                            .Where(x => x != null)
                                            .AsJList();

                                        Log.WriteDebug($"root folders={rootFolderLocations}");
                                        Log.WriteDebug($"favorite folders={rootItems.FavoriteFolders.Select(x => x.FolderItemToApi(cx)).AsJList()}");

                                        // Only favorites pass a priority; the root folders
                                        // fragment uses whatever default Json applies.
                                        return new Group(new Json("page.folderbrowser.favorites",
                                                                  new JDictionary() { { "folders", rootItems.FavoriteFolders.Select(x => x.FolderItemToApi(cx)).AsJList() } },
                                                                  priority: Priority.First),
                                                         new Json("page.folderbrowser.root_folders",
                                                                  new JDictionary() { { "folders", rootFolderLocations } }));
                                    } finally {
                                        // This is the same object as rootItems, and it is
                                        // discarded whether the mapping succeeds or throws.
                                        result.Value.Discard();
                                    }
                                }
                                else
                                {
                                    // A failed top-level fetch aborts the page rather than sending
                                    // empty sections.
                                    return new Abort();
                                }
                            })
            );
        }
    }
}
