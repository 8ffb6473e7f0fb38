namespace Zalsabex.Broker.Music
{
	/// <summary>
	/// Sends a finished phase 0 census report; false when it was not accepted.
	/// </summary>
	internal interface IPhase0CensusSubmission
	{
		bool Submit(Phase0CensusReport report);
	}
}
