/*
 * One group of track items in a performer's track browser, flagged for complete performance.
 */
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	[ByRef]
	public partial interface PerformerTracksGroup : Browser<PerformerTracksGroup, TrackBrowserItem>
	{
		bool                   IsCompletePerformance				{ get; }
	}
}
