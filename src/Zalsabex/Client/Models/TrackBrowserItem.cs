/*
 * Track row model: only Track requests a lazy row load, while Sources and SortKey read the broker
 * item without one.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models;

public class TrackBrowserItem : DetailsBrowserItem<TrackBrowserItem, Zalsabex.Broker.Api.TrackBrowserItem>
{
	public Zalsabex.Broker.Api.TrackLite Track => LazyLoad(_item.Track);
	public Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.MediaSource>	Sources => _item.Sources;

	public string			SortKey => _item.SortKey;
}
