using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models;

/// <summary>
/// A grouped browser for the tracks of a work
/// </summary>

public class WorkTracksBrowser : GroupedDetailsBrowser<Broker.Api.WorkTracksBrowser, Broker.Api.WorkTracksGroup, WorkTracksGroup, Broker.Api.TrackBrowserItem, TrackBrowserItem>
{
	/// <summary>
	/// Thin wrapper; grouping and item conversion come from the generic base.
	/// </summary>
	public WorkTracksBrowser(Broker.Api.WorkTracksBrowser browser) : base(browser) { }
}


/// <summary>
/// A group of tracks within a work, mapping broker track items to client items.
/// </summary>
public class WorkTracksGroup : DetailsBrowser<WorkTracksGroup, Broker.Api.WorkTracksGroup, Broker.Api.TrackBrowserItem, TrackBrowserItem>
{
}
