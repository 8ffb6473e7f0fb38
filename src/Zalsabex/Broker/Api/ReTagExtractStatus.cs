using Base;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// Progress of re-extracting tags from the library's files.
    /// </summary>
    [ByRef]
    public interface ReTagExtractStatus : BackgroundStatusWithProgress
    {
    }
}
