using System;

namespace Zalsabex.Broker.Music
{
	/// <summary>
	/// The window the phase 2 census may run in.
	/// </summary>
	internal interface IPhase2CensusWindow
	{
		event Action Opened;
		event Action Closed;
		bool IsOpen { get; }
		bool IsAlwaysOpen { get; }
	}
}
