/*
 * Produces the page for one playlist id in two stages. The outer builder fetches the playlist and
 * returns its info JSON together with a nested builder. That nested builder later asks the fetched
 * playlist object for its items, so items are requested only after the playlist lookup succeeds.
 * It then emits metadata for the item tracks plus the item list. A failed playlist lookup gives a
 * not-found or error fragment, and a failed item fetch gives an abort.
 */
using Base;
using Zalsabex.JSONExtensions;
using System.Linq;
using Eldelin.Broker.Mobile;

namespace Zalsabex.Broker.Mobile
{
    /// <summary>
    /// Builds a playlist page: playlist info with link, description and genres first, then its
    /// items in a nested builder.
    /// </summary>
    public static class PlaylistPage
    {
        /// <summary>
        /// One logger is shared by every build of this page; each fetch logs its name and then its
        /// result status.
        /// </summary>
        static readonly Zalsabex.Logging.Logger Log = new Zalsabex.Logging.Logger("mobile/page/playlist", "roonmobiledebug");

        /// <summary>
        /// The playlist id is used for the lookup and is also echoed in the not-found and error
        /// fragments through SooidToApi.
        /// </summary>
        public static Page
        Build(Context cx, System.Sooid playlistid, BrowseSettings settings)
        {
            Log.WriteInfo("Playlist");
            return new Page("page.playlist",
                            new Builder(async () => {
                                Log.WriteInfo($"GetPlaylist {playlistid}");
                                // The status on this result decides, below, between the
                                // info-and-items group, a not-found fragment and an error
                                // fragment.
                                var result = await cx.Api.Library.Playlists.GetPlaylist(playlistid);
                                Log.WriteInfo("    result " + result.Status);
                                if (result.IsSuccess) {
                                    // The nested builder captures this playlist object, and items
                                    // are loaded from it rather than by a second lookup by id.
                                    var playlist = result.Value;
                                    // Info is marked First so the header can be shown while the
                                    // items are still loading.
                                    return new Group(new Json("page.playlist.info",
                                                              new JDictionary() {
                                                                  { "playlist", playlist.PlaylistToApi() },
                                                                  { "externalLink", playlist.ExternalLink },
                                                                  { "description", playlist.Description },
                                                                  { "genres", playlist.Genres.AsJList() }
                                                              }, priority: Priority.First),
                                                     new Builder(async () => {
                                                             Log.WriteInfo($"GetPlaylistitems {playlistid}");
                                                             // The item fetch runs only when the inner builder is
                                                             // executed, after the outer builder has already
                                                             // produced the info part.
                                                             var itemsresult = await  playlist.GetItems();
                                                             Log.WriteInfo("    result " + itemsresult.Status);
                                                             if (itemsresult.IsSuccess) {
                                                                 // Items without a track are left out of the metadata
                                                                 // but kept in the items list. For example, three
                                                                 // items where one has a null track give two metadata
                                                                 // objects and three item entries.
                                                                 return new Group(itemsresult.Value
                                                                                  .Select(x => x.Track)
                                                                                  .Where(x => x != null)
                                                                                  .ToApiMetadataObjects(cx, settings, Priority.Default),
                                                                                  new Json("page.playlist.items", new JDictionary() {
                                                                                      { "items", itemsresult.Value.Select(x => x.PlaylistItemToApi()).AsJList() }
                                                                                  }));
                                                             } else {
                                                                 // Failing to load items aborts the items part only;
                                                                 // the info part is already built.
                                                                 return new Abort();
                                                             }
                                                         })
                                    );
                                } else {
                                    // A missing playlist gives a not-found page; any other failure
                                    // gives an error that carries the result.
                                    if (result.Status == Base.Status.NotFound)
                                    {
                                        return new NotFound("page.not_found", null, playlistid.SooidToApi());
                                    } else {
                                        // The whole failed result is passed along, so the error
                                        // fragment carries its status beyond the log line above.
                                        return new ErrorFragment("page.unexpected_error", null, playlistid.SooidToApi(), null, result);
                                    }
                                }
                            })
            );
        }
    }
}
