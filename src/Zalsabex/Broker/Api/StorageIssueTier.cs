/*
 * Two severity levels for a storage issue: Warn and Critical.
 */
using Zalsabex.Broker.Remoting;
using Base;

namespace Zalsabex.Broker.Api
{
    public enum StorageIssueTier
    {
        Warn,
        Critical,
    }
}
