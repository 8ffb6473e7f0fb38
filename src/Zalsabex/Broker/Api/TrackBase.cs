/*
 * Minimal track identity: a long TrackId, the owning Broker and its MediaSource.
 */
using Zalsabex.Broker.Remoting;
using Base;

namespace Zalsabex.Broker.Api
{
    [ByRef]
    public interface TrackBase
    {
        long TrackId { get; }
        Broker Broker { get; }
        MediaSource Source { get; }
    }
}
