/*
 * Client browser over a broker performer histogram that maps PerformerLite histogram items to
 * PerformerHistogramBrowserItem models; the constructor only forwards to the base.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models;

public class PerformerHistogramBrowser : DetailsBrowser<PerformerHistogramBrowser, Zalsabex.Broker.Api.PerformerHistogramBrowser, Zalsabex.Broker.Api.HistogramBrowserItem<Zalsabex.Broker.Api.PerformerLite>, PerformerHistogramBrowserItem>
{
	public PerformerHistogramBrowser(Zalsabex.Broker.Api.PerformerHistogramBrowser browser) : base(browser)
	{
	}
}
