using System;

namespace Zalsabex.Broker.Music
{
	/// <summary>
	/// Runs the phase 0 census off the library's thread.
	/// </summary>
	internal interface IPhase0CensusBackground
	{
		void Run(Action work);
	}
}
