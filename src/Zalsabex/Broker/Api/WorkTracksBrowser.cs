namespace Zalsabex.Broker.Api
{
// This browser is only meant to be used when browsing the performance a user is playing — no merging, etc.
[Remoting.ByRef]
public interface WorkTracksBrowser: GroupedBrowser<WorkTracksBrowser,WorkTracksGroup,TrackBrowserItem>
{
    TrackBrowserFilterInfo FilterInfo { get; }
}
}
