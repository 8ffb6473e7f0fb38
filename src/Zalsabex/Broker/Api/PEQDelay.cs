/*
 * Per-channel delay: a list of delay rules, with Changed passing itself.
 */
using System;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	#region Interfaces

	[ByRef]
	public interface PEQDelay
	{
		// Accessors
		// --- State ---
		DataList<PEQDelayRule> Rules
		{
			get;
		}
		// Methods
		// Events
		event Action<PEQDelay> Changed;
	}
	#endregion
}
