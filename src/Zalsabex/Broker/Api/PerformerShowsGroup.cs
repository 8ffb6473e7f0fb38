/*
 * Browser group of show items for a performer, with an optional year.
 */
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	[ByRef]
	public partial interface PerformerShowsGroup : Browser<PerformerShowsGroup, ShowBrowserItem>
	{
		int? Year														{ get; }
	}
}
