/*
 * Records a profile's media state and its timestamp, with flags for the favorite and banned
 * states.
 */
using System;

namespace Zalsabex.Broker.Music
{
    public struct LibraryProfileFavoriteBanData
    {
        public Guid ProfileId;
        public ProfileMediaState State;
        public DateTime StateTimestamp;

        public bool IsFavorite => State == ProfileMediaState.Favorite;
        public bool IsBanned => State == ProfileMediaState.Banned;
    }
}
