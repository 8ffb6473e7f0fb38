namespace Zalsabex.Broker.Music
{
	/// <summary>
	/// Walks the library's tracks into the phase 0 census accumulator.
	/// </summary>
	internal interface IPhase0CensusCatalog
	{
		void Walk(Phase0CensusAccumulator acc);
	}
}
