/*
 * One track inside a TransportItem: profile, track, optional playlist item id, play statistics and
 * a Changed event.
 */
namespace Zalsabex.Broker.Api {
[Remoting.ByRef]
public interface TransportTrack {
    System.Sooid ProfileId { get; }
    TrackLite Track { get; }
    bool IsCurrent { get; }
    long? PlaylistItemId { get; }
    System.DateTime? LastPlayed { get; }
    int SecondsPlayed { get; }

    event System.Action<TransportTrack> Changed;
}

}
