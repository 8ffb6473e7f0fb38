using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	/// <summary>
	/// A performer's shows, grouped.
	/// </summary>
	[ByRef]
	public interface PerformerShowsBrowser : GroupedBrowser<PerformerShowsBrowser, PerformerShowsGroup, ShowBrowserItem>
	{
	}
}
