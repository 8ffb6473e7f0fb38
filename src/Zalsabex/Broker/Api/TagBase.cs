/*
 * Minimal tag identity: a Sooid tag id and the owning Broker.
 */
using Zalsabex.Broker.Remoting;
using Base;

namespace Zalsabex.Broker.Api
{
    [ByRef]
    public interface TagBase
    {
        Sooid TagId { get; }
        Broker Broker { get; }
    }
}
