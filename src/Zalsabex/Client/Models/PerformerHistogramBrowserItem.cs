/*
 * Performer histogram row: reading Performer requests a row load if the row is unloaded, while
 * Count is read without one.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models;

public class PerformerHistogramBrowserItem : DetailsBrowserItem<PerformerHistogramBrowserItem, Zalsabex.Broker.Api.HistogramBrowserItem<Zalsabex.Broker.Api.PerformerLite>>
{
	public Zalsabex.Broker.Api.PerformerLite Performer => LazyLoad(_item.Value);

	public int		Count => _item.Count;
}
