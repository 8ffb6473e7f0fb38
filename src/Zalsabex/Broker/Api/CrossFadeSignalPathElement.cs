/*
 * Signal path step for crossfade that reports its length in milliseconds.
 */
namespace Zalsabex.Broker.Api
{
    using Remoting;
    [ByRef]
    public interface CrossFadeSignalPathElement
    {
        int Milliseconds { get; }
    }
}
