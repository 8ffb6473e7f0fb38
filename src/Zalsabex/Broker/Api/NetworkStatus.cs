/*
 * A single internet-connectivity flag; Changed carries the status object itself.
 */
using System;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	#region Interfaces

	[ByRef]
	public interface NetworkStatus
	{
		// Accessors
		// --- State ---
		bool IsInternetConnected
		{
			get;
		}
		// Methods
		// Events
		event Action<NetworkStatus> Changed;
	}
	#endregion
}
