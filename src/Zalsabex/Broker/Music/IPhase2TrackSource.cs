namespace Zalsabex.Broker.Music
{
	/// <summary>
	/// Reads a track's snapshot for the phase 2 census; false when the track is gone.
	/// </summary>
	internal interface IPhase2TrackSource
	{
		bool TryGet(long trackId, out Phase2TrackSnapshot snapshot);
	}
}
