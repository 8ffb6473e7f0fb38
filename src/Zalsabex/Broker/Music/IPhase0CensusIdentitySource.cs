namespace Zalsabex.Broker.Music
{
	/// <summary>
	/// Captures the identity the phase 0 census reports under.
	/// </summary>
	internal interface IPhase0CensusIdentitySource
	{
		Phase0CensusIdentity Capture();
	}
}
