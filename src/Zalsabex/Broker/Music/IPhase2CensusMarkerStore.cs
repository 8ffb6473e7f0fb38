namespace Zalsabex.Broker.Music
{
	/// <summary>
	/// Where the phase 2 census records what it last completed.
	/// </summary>
	internal interface IPhase2CensusMarkerStore
	{
		Phase2CensusMarkerState Read(out Phase2CensusMarker marker);
		void Write(Phase2CensusMarker marker);
	}
}
