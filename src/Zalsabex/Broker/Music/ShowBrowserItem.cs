/*
 * Presents one lite album as a show entry in a browser, built fully loaded from the album passed
 * to the constructor. The load methods do nothing and the Changed event keeps no handlers, since
 * the item never changes.
 */
using System;
using Zalsabex.Broker.Mobile;
using Eldelin.Broker.Music;

namespace Zalsabex.Broker.Music {
	public class ShowBrowserItem : Api.ShowBrowserItem, Api.BrowserItem, IBrowserItem<Api.AlbumLite>, Eldelin.Broker.Mobile.IZalsabexMobileBrowserItem {
		private readonly Api.AlbumLite _show;

		public ShowBrowserItem(Api.AlbumLite show) {
			_show=show;
		}

		public string ItemIdForZalsabexMobileFastpath => _show.AlbumIdForMobile().TinySooidToApi();

		/// <summary>
		/// Shows without a release date get an empty key.
		/// </summary>
		public string SortKey => _show.ReleaseDate?.Year.ToString() ?? "";

		public Api.DataList<Api.MediaSource> Sources => new Api.MediaSource[] { _show.Source }.ToDataList();

		public Api.DataList<Api.MediaSource> LibrarySources {
			get {
				// Non-library shows report no library sources; library shows report their content
				// source.
				if(_show.Source!=Api.MediaSource.Library) return Array.Empty<Api.MediaSource>().ToDataList();
				return new Api.MediaSource[] { _show.ContentSource }.ToDataList();
			}
		}

		public Sooid ItemId => new Sooid((byte)47, _show.AlbumId);

		public bool IsLoaded => true;

		public bool IsLoading => false;

		public void BeginLoad() {
		}

		public void EndLoad(Api.AlbumLite item) {
		}

		public Api.BrowserItemLoadState LoadState => Api.BrowserItemLoadState.Loaded;

		public event Action<Api.BrowserItem> Changed {
			// Handlers are discarded, so subscribers are never called.
			add { }
			remove { }
		}
	}
}
