/*
 * Functions that take a PlaylistItem. The export-support check reads straight from the item's
 * Track, so a null Track would throw.
 */
using System;
using Zendazo;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    [ExposeProperty("track", "Track")]
    [ExposeProperty("index", "Index")]
    [ExposeProperty("playlist_item_id", "PlaylistItemId")]
    [Extension(typeof(PlaylistItem))]
    public static class brooexposure_BROKERPlaylistItem
    {
        public static Boolean property_get_is_export_supported(PlaylistItem item)
        {
            return item.Track.IsExportSupported;
        }
    }
}
