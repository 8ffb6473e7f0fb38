/*
 * Adds computed properties to TransportItem, all derived from its Tracks: a profile id taken from
 * the first track, lengths and played seconds summed across tracks, and the latest play time.
 */
using Zendazo;
using Zalsabex.Broker.Api;
using System;
using System.Linq;

namespace Eldelin.Client.Models
{
    [Extension(typeof(TransportItem))]
    [ExposeProperty("tracks", "Tracks")]
    [ExposeProperty("is_current", "IsCurrent")]
    [ExposeProperty("is_from_swim", "IsFromSwim")]
    [ExposeProperty("is_thumbs_up", "IsThumbsUp")]
    public static class brooexposure_BROKERTransportItem
    {
        /// <summary>
        /// Reads Tracks[0], so the item needs at least one track.
        /// </summary>
        public static Sooid property_get_profile_id(TransportItem self) { return self.Tracks[0].ProfileId; }
        public static int property_get_length_seconds(TransportItem self) { return self.Tracks.Sum(x => x.Track.LengthSeconds); }
        public static DateTime? property_get_last_played(TransportItem self)
        {
            if (self.Tracks.All(x => x.LastPlayed is null)) return null;
            // Max over nullable DateTime skips nulls; for example, null and 10:00 gives 10:00. The
            // check above guarantees at least one non-null value, so .Value has a value. That
            // value is then converted to local time.
            DateTime? lastPlayed = self.Tracks.Max(x => x.LastPlayed);
            return lastPlayed.Value.ToLocalTime();
        }
        public static int property_get_seconds_played(TransportItem self) { return self.Tracks.Sum(x => x.SecondsPlayed); }
    }
}
