/*
 * Wraps a broker WorkAlbumsBrowser for the client, adding only a constructor that passes it to the
 * DetailsBrowser base.
 */
namespace Zalsabex.Client.Models {
	public class WorkAlbumsBrowser : DetailsBrowser<Zalsabex.Client.Models.WorkAlbumsBrowser, Zalsabex.Broker.Api.WorkAlbumsBrowser, Zalsabex.Broker.Api.AlbumBrowserItem, Zalsabex.Client.Models.AlbumBrowserItem> {

		public WorkAlbumsBrowser(Zalsabex.Broker.Api.WorkAlbumsBrowser browser) : base(browser) {
		}

	}

}
