using System;

namespace Zalsabex.Broker.Music
{
	/// <summary>
	/// Where the phase 0 census records the epoch it last completed.
	/// </summary>
	internal interface IPhase0CensusMarkerStore
	{
		Phase0CensusMarker Read();
		void Write(int epoch, DateTime completed_utc);
	}
}
