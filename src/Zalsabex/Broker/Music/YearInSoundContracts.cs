/*
 * Result codes for a year-in-sound run, and the four classes an HTTP outcome can take.
 */
namespace Zalsabex.Broker.Music
{
    internal enum YearInSoundRunStatus
    {
        Completed,
        NotYet,
        Off,
        Stopped,
        Rejected,
        Failed,
        NoIdentity,
        Dumped,
        Unsettled
    }

    internal enum YearInSoundHttpOutcome
    {
        Accepted,
        Throttled,
        Transient,
        Rejected
    }
}
