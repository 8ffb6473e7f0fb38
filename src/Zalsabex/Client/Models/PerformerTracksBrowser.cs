/*
 * Client wrappers for the broker's performer-track browser and its groups. Neither class adds
 * members, so GetSections works on PerformerTracksGroup through what DetailsBrowser provides.
 */
namespace Zalsabex.Client.Models
{
    public class PerformerTracksBrowser : GroupedDetailsBrowser<Zalsabex.Broker.Api.PerformerTracksBrowser, Zalsabex.Broker.Api.PerformerTracksGroup, PerformerTracksGroup, Zalsabex.Broker.Api.TrackBrowserItem, TrackBrowserItem>
    {
        public PerformerTracksBrowser(Zalsabex.Broker.Api.PerformerTracksBrowser browser) : base(browser)
        {

        }
    }

    public class PerformerTracksGroup : DetailsBrowser<PerformerTracksGroup, Zalsabex.Broker.Api.PerformerTracksGroup, Zalsabex.Broker.Api.TrackBrowserItem, TrackBrowserItem>
    {

    }
}
