using Base;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// Progress of re-identifying the library's albums.
    /// </summary>
    [ByRef]
    public interface ReIdentifyStatus : BackgroundStatusWithProgress
    {
    }
}
