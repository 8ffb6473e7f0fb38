namespace Zalsabex.Broker.Music
{
	/// <summary>
	/// The user's background-work window as the phase 2 census reads it.
	/// </summary>
	internal interface IPhase2CensusSchedule
	{
		bool SchedulingEnabled { get; }
		bool SchedulingDisabledByUser { get; }
		bool IsWithinWindow { get; }
	}
}
