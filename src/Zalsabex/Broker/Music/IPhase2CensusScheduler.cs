using System;

namespace Zalsabex.Broker.Music
{
	/// <summary>
	/// Posts the phase 2 census's steps and tells it the time.
	/// </summary>
	internal interface IPhase2CensusScheduler
	{
		void Post(Action a);
		IDisposable PostDelayed(TimeSpan d, Action a);
		DateTime UtcNow { get; }
	}
}
