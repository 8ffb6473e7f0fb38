/*
 * Gives SODD templates a DropEssential's fields plus an image spec for its artwork, which is null
 * when there is no image URL. ThumbSpec and CardSpec both load the art URL sized for 1024. They
 * differ only in the size they hand to UriImageSpec, 256 or 1024.
 */
using QuameRio;
using Zendazo;
using Zalsabex.Broker.Api;
using Zalsabex.Client.Models;

namespace Zalsabex.Client
{
    /// <summary>
    /// Exposes <see cref="DropEssential"/> to SODD templates for Drops Essentials strips.
    /// </summary>
    [Extension(typeof(DropEssential))]
    [ExposeProperty("image_url", "ImageUrl")]
    [ExposeProperty("zalsabex_track_id", "ZalsabexTrackId")]
    [ExposeProperty("drop_id", "DropId")]
    [ExposeProperty("drop_track_id", "DropTrackId")]
    public static class brooexposure_BROKERDropEssential
    {
        public static ImageSpec property_get_image(DropEssential o)
        {
            return o.ImageUrl == null
                ? null
                : ThumbSpec(o.ImageUrl);
        }

        internal static string ArtUrl(string url)
        {
            return DropsStripCache.SizedImageUrl(url, 1024);
        }

        internal static UriImageSpec ThumbSpec(string url)
        {
            return new UriImageSpec(ArtUrl(url), 256, false);
        }

        internal static UriImageSpec CardSpec(string url)
        {
            return new UriImageSpec(ArtUrl(url), 1024, false);
        }
    }
}
