/*
 * Phase inversion element that holds only a channel list and a Changed event.
 */
using System;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	#region Interfaces

	[ByRef]
	public interface PEQInvertPhase
	{
		// Accessors
		// --- Many-to-Many Relation ---
		DataList<PEQChannel> Channels
		{
			get;
		}
		// Methods
		// Events
		event Action<PEQInvertPhase> Changed;
	}
	#endregion
}
