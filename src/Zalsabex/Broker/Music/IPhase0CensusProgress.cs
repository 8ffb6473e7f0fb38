namespace Zalsabex.Broker.Music
{
	/// <summary>
	/// Told how far the phase 0 census walk has come.
	/// </summary>
	internal interface IPhase0CensusProgress
	{
		void Report(int epoch, long tracks_visited, long expected_tracks);
	}
}
