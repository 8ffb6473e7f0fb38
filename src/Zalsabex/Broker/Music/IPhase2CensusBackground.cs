using System;

namespace Zalsabex.Broker.Music
{
	/// <summary>
	/// Runs the phase 2 census's work off the library's thread; onFault gets what it throws.
	/// </summary>
	internal interface IPhase2CensusBackground
	{
		void Run(Action work, Action<Exception> onFault);
	}
}
