/*
 * Contract for one signal path element, giving an integer id and its quality.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Broker.Transport
{
    public interface SignalPathElement
    {
        int UniqueId { get; }
        SignalPathQuality Quality { get; }
    }
}
