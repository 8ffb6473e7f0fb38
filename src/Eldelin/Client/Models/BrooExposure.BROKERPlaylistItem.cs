/*
 * Exposes three PlaylistItem members under snake_case names and takes export support from each
 * item's track.
 */
using Zendazo;

namespace Eldelin.Client.Models;

[Extension(typeof(Zalsabex.Broker.Api.PlaylistItem))]
[ExposeProperty("track", nameof(Zalsabex.Broker.Api.PlaylistItem.Track))]
[ExposeProperty("index", nameof(Zalsabex.Broker.Api.PlaylistItem.Index))]
[ExposeProperty("playlist_item_id", nameof(Zalsabex.Broker.Api.PlaylistItem.PlaylistItemId))]
public static class brooexposure_BROKERPlaylistItem
{
    /// <summary>
    /// Export support comes from the item's Track, not from the item itself.
    /// </summary>
    public static bool property_get_is_export_supported(this Zalsabex.Broker.Api.PlaylistItem item) => item.Track.IsExportSupported;

}
