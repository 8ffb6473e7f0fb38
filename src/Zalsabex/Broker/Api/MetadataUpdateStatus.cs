using Base;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// Progress of updating the library's metadata.
    /// </summary>
    [ByRef]
    public interface MetadataUpdateStatus : BackgroundStatusWithProgress
    {
    }
}
