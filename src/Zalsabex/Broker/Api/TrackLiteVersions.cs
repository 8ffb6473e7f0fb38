/*
 * Holds one DataList of TrackLite objects under the name Tracks.
 */
using Zalsabex.Broker.Remoting;
using Base;

namespace Zalsabex.Broker.Api
{
    [ByRef]
    public interface TrackLiteVersions
    {
        DataList<TrackLite> Tracks { get; }
    }
}
