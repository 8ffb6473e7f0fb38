using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	/// <summary>
	/// Histogram of the works in a filtered track list.
	/// </summary>
	[ByRef]
	public interface WorkHistogramBrowser : Browser<WorkHistogramBrowser, HistogramBrowserItem<WorkLite>>
	{
	}
}
