using Base;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// Progress of analysing the library's audio.
    /// </summary>
    [ByRef]
    public interface AudioAnalysisStatus : BackgroundStatusWithProgress
    {
    }
}
