using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public static class BROKERZoneExtensions
    {
        // The current track in the zone's now-playing list, or null when the
        // zone plays a channel, has nothing playing, or no track is current.
        public static TrackLite GetTrack(this Zone z)
        {
            // A channel zone reports no track even when its now-playing list has one.
            if (z.Mode == ZoneMode.Channel)
                return null;
            if (z.NowPlaying == null)
                return null;
            // The first track marked current wins if several are.
            foreach (TransportTrack t in z.NowPlaying.Tracks)
                if (t.IsCurrent)
                    return t.Track;
            return null;
        }
    }
}
