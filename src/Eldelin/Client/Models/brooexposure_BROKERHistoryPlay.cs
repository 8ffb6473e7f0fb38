/*
 * Exposes a history play's track and seconds played, and adds a time property that converts the
 * stored time to local time and wraps it in NullDateTime.
 */
using QuameRio;
using Zendazo.Runtime;
using Zalsabex.Broker.Api;
using Eldelin;
using Zalsabex;

namespace Eldelin.Client.Models
{
    [Extension(typeof(HistoryPlay))]
    [ExposeProperty(name: "track", field: nameof(HistoryPlay.Track))]
    [ExposeProperty(name: "seconds_played", field: nameof(HistoryPlay.SecondsPlayed))]
    public static class brooexposure_BROKERHistoryPlay
    {
        public static NullDateTime property_get_time(HistoryPlay hp)
        {
            return new NullDateTime(hp.Time.ToLocalTime());
        }
    }
}
