namespace Zalsabex.Broker.Music
{
	/// <summary>
	/// Where the phase 0 census writes its log lines (BasePhase0CensusLogger hands them to the base
	/// log).
	/// </summary>
	internal interface IPhase0CensusLogger
	{
		void Info(string message);
		void Warning(string message);
	}
}
