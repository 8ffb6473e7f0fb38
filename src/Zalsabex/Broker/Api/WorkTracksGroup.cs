/*
 * Track group inside a work browser, flagged when it holds a complete performance.
 */
namespace Zalsabex.Broker.Api
{
[Remoting.ByRef]
public interface WorkTracksGroup : Browser<WorkTracksGroup,TrackBrowserItem>
{
    bool IsCompletePerformance { get; }
}
}
