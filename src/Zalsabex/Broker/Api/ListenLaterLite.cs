/*
 * Answers per profile Guid whether an item is marked listen-later, through a method rather than a
 * property.
 */
using System;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	#region Interfaces

	public interface ListenLaterLite
	{
		// Accessors
		// --- State ---
		bool GetIsListenLater(Guid profileid);
		// Methods
		// Events
	}
	#endregion
}
