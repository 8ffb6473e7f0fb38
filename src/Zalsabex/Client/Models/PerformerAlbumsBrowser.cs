/*
 * Thin client wrappers over the broker's performer-album browser and its items. All grouping and
 * detail behaviour comes from the generic bases. AlbumBrowserItem hides three base members with
 * values from the wrapped broker item and passes Album through LazyLoad.
 */
namespace Zalsabex.Client.Models
{
    public class PerformerAlbumsBrowser : GroupedDetailsBrowser<Zalsabex.Broker.Api.PerformerAlbumsBrowser, Zalsabex.Broker.Api.PerformerAlbumsGroup, PerformerAlbumsGroup, Zalsabex.Broker.Api.AlbumBrowserItem, AlbumBrowserItem>
    {

        public PerformerAlbumsBrowser(Zalsabex.Broker.Api.PerformerAlbumsBrowser browser) : base(browser)
        {

        }

    }

    public class AlbumBrowserItem : DetailsBrowserItem<AlbumBrowserItem, Zalsabex.Broker.Api.AlbumBrowserItem>
    {

        public new Zalsabex.Broker.Api.AlbumLite Album { get { return LazyLoad(_item.Album); } }

        public new Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.MediaSource> Sources { get { return _item.Sources; } }



        public new string? SortKey { get { return _item.SortKey; } }

    }
}
