/*
 * Records a profile's listen state and its timestamp, with flags for the pending and played
 * states.
 */
using System;

namespace Zalsabex.Broker.Music
{
    public struct LibraryProfileListenLaterData
    {
        public Guid ProfileId;
        public ProfileListenState State;
        public DateTime StateTimestamp;

        public bool IsPending => State == ProfileListenState.Pending;
        public bool IsPlayed => State == ProfileListenState.Played;
    }
}
