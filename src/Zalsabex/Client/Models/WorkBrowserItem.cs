/*
 * Work row model: Work requests a lazy row load, and SortKey does not.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models;

public class WorkBrowserItem : DetailsBrowserItem<WorkBrowserItem, Zalsabex.Broker.Api.WorkBrowserItem>
{
	public Zalsabex.Broker.Api.WorkLite Work => LazyLoad(_item.Work);

	public string		SortKey => _item.SortKey;
}
