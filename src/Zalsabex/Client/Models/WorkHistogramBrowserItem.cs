/*
 * Work histogram row: reading Work requests a lazy row load, and Count is read directly.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models;

public class WorkHistogramBrowserItem : DetailsBrowserItem<WorkHistogramBrowserItem, Zalsabex.Broker.Api.HistogramBrowserItem<Zalsabex.Broker.Api.WorkLite>>
{
	public Zalsabex.Broker.Api.WorkLite Work => LazyLoad(_item.Value);

	public int		Count => _item.Count;
}
