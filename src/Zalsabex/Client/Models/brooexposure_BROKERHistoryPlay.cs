/*
 * Exposes a play-history entry's track and seconds played as named properties, and adds a time
 * property that converts the play time to local time and wraps it in NullDateTime.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    [Zendazo.Extension(typeof(Zalsabex.Broker.Api.HistoryPlay))]
    [Zendazo.ExposeProperty("track", "Track")]
    [Zendazo.ExposeProperty("seconds_played", "SecondsPlayed")]
    public static class brooexposure_BROKERHistoryPlay
    {
        public static Zalsabex.NullDateTime property_get_time(Zalsabex.Broker.Api.HistoryPlay hp)
        {
            return new Zalsabex.NullDateTime(hp.Time.ToLocalTime());
        }
    }
}
