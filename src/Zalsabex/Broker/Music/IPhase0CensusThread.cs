using System;

namespace Zalsabex.Broker.Music
{
	/// <summary>
	/// Runs the phase 0 census's library reads on the thread that owns the library.
	/// </summary>
	internal interface IPhase0CensusThread
	{
		void Run(Action work);
	}
}
