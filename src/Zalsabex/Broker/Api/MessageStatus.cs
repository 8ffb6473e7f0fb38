/*
 * Message statuses in order: Delivered 0, Seen 1, Engaged 2.
 */
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	#region Enums

	public enum MessageStatus
	{
		Delivered,
		Seen,
		Engaged,
	}
	#endregion
}
