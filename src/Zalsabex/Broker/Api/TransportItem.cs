/*
 * One transport item: numeric id, its tracks, three state flags and a self-passing Changed event.
 */
namespace Zalsabex.Broker.Api {
[Remoting.ByRef]
public interface TransportItem {
    long TransportItemId { get; }
    DataList<TransportTrack> Tracks { get; }
    bool IsCurrent { get; }
    bool IsFromSwim { get; }
    bool IsThumbsUp { get; }

    event System.Action<TransportItem> Changed;
}

}
