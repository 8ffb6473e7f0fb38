namespace Zalsabex.Broker.Music
{
	/// <summary>
	/// The phase 2 census's source of random numbers in [0, 1).
	/// </summary>
	internal interface IPhase2CensusRandom
	{
		double NextUnit();
	}
}
