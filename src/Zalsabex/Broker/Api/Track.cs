/*
 * Extends TrackLite with media title, playlists, source track ids, performance details, nullable
 * MQA and lossy rates, hidden state and a persistent id.
 */
using Zalsabex.Broker.Remoting;
using Base;

namespace Zalsabex.Broker.Api
{
    [ByRef]
    public interface Track : TrackLite
    {
        string MediaTitle { get; }
        DataList<Playlist> Playlists { get; }
        DataList<long> SourceTrackIds { get; }
        Performance PerformanceDetails { get; }
        int? MQASampleRate { get; }
        int? LossyBitRate { get; }
        bool IsTrackHidden { get; }
        PersistentTrackId PersistentTrackId { get; }
    }
}
