/*
 * Wraps a broker PerformerWorksBrowser for the client, adding only a constructor that passes it to
 * the DetailsBrowser base.
 */
namespace Zalsabex.Client.Models {
	public class PerformerWorksBrowser : DetailsBrowser<Zalsabex.Client.Models.PerformerWorksBrowser, Zalsabex.Broker.Api.PerformerWorksBrowser, Zalsabex.Broker.Api.WorkBrowserItem, Zalsabex.Client.Models.WorkBrowserItem> {

		public PerformerWorksBrowser(Zalsabex.Broker.Api.PerformerWorksBrowser browser) : base(browser) {
		}

	}

}
