/*
 * Grouped browser of a performer's tracks, split into PerformerTracksGroup groups, that also
 * exposes filter info.
 */
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	[ByRef]
	public partial interface PerformerTracksBrowser : GroupedBrowser<PerformerTracksBrowser, PerformerTracksGroup, TrackBrowserItem>
	{
		TrackBrowserFilterInfo FilterInfo { get; }
	}
}
