using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	/// <summary>
	/// Histogram of the performers in a filtered album or track list.
	/// </summary>
	[ByRef]
	public interface PerformerHistogramBrowser : Browser<PerformerHistogramBrowser, HistogramBrowserItem<PerformerLite>>
	{
	}
}
