namespace Zalsabex.Broker.Music
{
    /// <summary>
    /// Where the phase 2 census and its uploaders write their log lines (BasePhase2CensusLogger
    /// hands them to the base log).
    /// </summary>
    internal interface IPhase2CensusLogger
    {
        void Info(string message);
        void Warning(string message);
    }
}
