/*
 * Listen-later states numbered by position; None is 0 and the default.
 */
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	#region Enums

	public enum ListenLaterState
	{
		None,
		Pending,
		Played,
	}
	#endregion
}
