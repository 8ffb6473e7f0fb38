/*
 * Extends background progress status with a flag reporting a stall on the network.
 */
using Base;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    [ByRef]
    public interface AdditionalImageRetrievalStatus : BackgroundStatusWithProgress
    {
        bool IsStalledOnNetwork { get; }
    }
}
