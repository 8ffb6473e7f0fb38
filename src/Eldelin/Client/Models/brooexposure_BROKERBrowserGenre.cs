/*
 * Supplies image values for a BrowserGenre, falling back to generic genre art when the genre has
 * no image of its own. The attributes pair further names with BrowserGenre properties.
 */
using Zendazo;
using Zalsabex.Broker.Api;
using Basics;
using Base;
using QuameRio;

namespace Eldelin.Client.Models
{
    [Extension(typeof(BrowserGenre))]
    [Zendazo.ExposeProperty("album_count", "AlbumCount")]
    [Zendazo.ExposeProperty("main_performer_count", "MainPerformerCount")]
    [Zendazo.ExposeProperty("sample_performers", "SamplePerformers")]
    [Zendazo.ExposeProperty("sample_albums", "SampleAlbums")]
    public static class brooexposure_BROKERBrowserGenre
    {
        public static ImageSpec property_get_image(BrowserGenre o)
        {
            // With no image, the generic image for the genre, taken as a GenreLite, supplies the
            // spec. Otherwise the genre's own image is turned into a spec at size 256.
            if (o.Image == null)
            {
                return RootBase.Instance.GenericImages.Get((GenreLite)o).GetImageSpec();
            }
            else
            {
                return RootBase.Instance.ImageHelper.GetImageSpec(o.Image, 256, null);
            }
        }

        public static object property_get_imageobj(BrowserGenre o)
        {
            if (o.Image == null)
            {
                return RootBase.Instance.GenericImages.Get((GenreLite)o);
            }
            else
            {
                return o.Image;
            }
        }
    }
}
