/*
 * Signal path step for delay, with an optional delay in milliseconds.
 */
namespace Zalsabex.Broker.Api
{
    using Remoting;
    [ByRef]
    public interface DelaySignalPathElement
    {
        double? DelayMs { get; }
    }
}
