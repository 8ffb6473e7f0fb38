/*
 * Mute element that holds only a channel list and a Changed event.
 */
using System;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	#region Interfaces

	[ByRef]
	public interface PEQMute
	{
		// Accessors
		// --- Many-to-Many Relation ---
		DataList<PEQChannel> Channels
		{
			get;
		}
		// Methods
		// Events
		event Action<PEQMute> Changed;
	}
	#endregion
}
