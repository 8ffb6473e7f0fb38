/*
 * Holds one profile's play count for one playlist; all three fields are set once in the
 * constructor and then read-only.
 */
using System;

using Base;

namespace Zalsabex.Broker.Music
{
    public class PlaylistHitCount
    {
        public readonly Sooid ProfileId;
        public readonly Sooid PlaylistId;
        public readonly Int32 HitCount;

        public PlaylistHitCount(Sooid profileid, Sooid playlistid, int hitcount)
        {
            ProfileId = profileid;
            PlaylistId = playlistid;
            HitCount = hitcount;
        }
    }
}
