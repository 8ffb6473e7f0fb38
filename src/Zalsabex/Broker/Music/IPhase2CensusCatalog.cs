namespace Zalsabex.Broker.Music
{
	/// <summary>
	/// The library's local tracks as the phase 2 census plans them.
	/// </summary>
	internal interface IPhase2CensusCatalog
	{
		long[] SortedLocalTrackIds();
		int LiveLocalTrackCount();
	}
}
