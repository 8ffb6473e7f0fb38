using System;

namespace Zalsabex.Broker.Music
{
	/// <summary>
	/// The user's background-work window as the phase 0 census reads it (BackgroundWorkPhase0CensusSchedule
	/// reads it from the live core).
	/// </summary>
	internal interface IPhase0CensusSchedule
	{
		bool SchedulingEnabled { get; }
		bool SchedulingDisabledByUser { get; }
		bool IsWithinWindow { get; }
		DateTime NextWindowOpen { get; }
	}
}
