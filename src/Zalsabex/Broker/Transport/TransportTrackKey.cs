/*
 * Identifies a track by its track id only, so two tracks with equal ids give equal keys and the
 * same hash whatever their profile; TransportItem uses these keys to drop deleted tracks.
 */
using System;

namespace Zalsabex.Broker.Transport;

public struct TransportTrackKey : IEquatable<TransportTrackKey>
{
    public long TrackId;
        
    public TransportTrackKey(Api.TrackLite track)
    {
        TrackId = track.TrackId;
    }
        
    public TransportTrackKey(Transport.TransportTrack track)
        :this(track.Track)
    {
    }
        
    public bool Equals(TransportTrackKey other)
    {
        return other.TrackId == TrackId;
    }
        
    public override bool Equals(object other)
    {
        if (other is TransportTrackKey)
        {
            var key = (TransportTrackKey)other;
            return Equals(key);
        }
        return false;
    }
    public override int GetHashCode()
    {
        return TrackId.GetHashCode();
    }
}
