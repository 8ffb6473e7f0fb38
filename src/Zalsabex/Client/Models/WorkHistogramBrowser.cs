/*
 * Client browser over a broker work histogram that maps WorkLite histogram items to
 * WorkHistogramBrowserItem models through the base class.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models;

public class WorkHistogramBrowser : DetailsBrowser<WorkHistogramBrowser, Zalsabex.Broker.Api.WorkHistogramBrowser, Zalsabex.Broker.Api.HistogramBrowserItem<Zalsabex.Broker.Api.WorkLite>, WorkHistogramBrowserItem>
{
	public WorkHistogramBrowser(Zalsabex.Broker.Api.WorkHistogramBrowser browser) : base(browser)
	{
	}
}
