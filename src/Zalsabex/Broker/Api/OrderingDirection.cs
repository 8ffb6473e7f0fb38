/*
 * Sort directions; Default is 0 and kept apart from Ascending and Descending.
 */
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	#region Enums

	public enum OrderingDirection
	{
		Default,
		Ascending,
		Descending,
	}
	#endregion
}
