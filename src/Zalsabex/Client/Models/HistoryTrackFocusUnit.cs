/*
 * A set of TrackLite items; subscript_get returns whether the list contains the given track.
 */
using System;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class HistoryTrackFocusUnit : SetFocusUnit<TrackLite>
    {
        public HistoryTrackFocusUnit()
        {
        }

        public bool subscript_get(TrackLite t)
        {
            return _list.Contains(t);
        }

    }
}
