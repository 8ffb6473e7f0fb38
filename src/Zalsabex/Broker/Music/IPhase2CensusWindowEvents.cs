using System;

namespace Zalsabex.Broker.Music
{
	/// <summary>
	/// The background-work window's events that the phase 2 census window follows.
	/// </summary>
	internal interface IPhase2CensusWindowEvents
	{
		event Action SettingsChanged;
		event Action WindowOpened;
		event Action WindowClosed;
	}
}
