/*
 * Adapts the census logger interface to the shared Log, passing info and warning text through
 * unchanged.
 */
using Base;

namespace Zalsabex.Broker.Music
{
    internal sealed class BasePhase2CensusLogger : IPhase2CensusLogger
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
