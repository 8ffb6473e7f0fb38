/*
 * Browser over a performer's work items that also exposes work filter info.
 */
using Base;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	[ByRef]
	public partial interface PerformerWorksBrowser : Browser<PerformerWorksBrowser, WorkBrowserItem>
	{
		WorkBrowserFilterInfo FilterInfo { get; }
	}
}
