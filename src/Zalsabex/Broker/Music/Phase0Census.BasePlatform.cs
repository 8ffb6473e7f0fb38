/*
 * Passes each census log message unchanged to the Base Log at the matching level.
 */
using Base;

namespace Zalsabex.Broker.Music
{
	internal sealed class BasePhase0CensusLogger : IPhase0CensusLogger
	{
		public void Info(string message)
		{
			Log.WriteInfo(message);
		}

		public void Warning(string message)
		{
			Log.WriteWarning(message);
		}
	}
}
