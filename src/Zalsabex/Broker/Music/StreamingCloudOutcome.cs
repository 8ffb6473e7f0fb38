/*
 * Six result values, Hit through Timeout, for a streaming cloud outcome.
 */
using Base;

namespace Zalsabex.Broker.Music
{
    internal enum StreamingCloudOutcome
    {
        Hit,
        Miss,
        Rejected,
        Error,
        Stopped,
        Timeout
    }
}
