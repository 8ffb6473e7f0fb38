/*
 * Defines per-profile structs for favorite counts and for optional ratings with timestamps.
 */
using System;

namespace Eldelin.Broker.Music
{
    public struct LibraryProfileFavoriteCount
    {
        public Guid ProfileId;
        public int FavoriteCount;
    }

    public struct LibraryProfileRatingData
    {
        public Guid ProfileId;
        public int? Rating;
        public DateTime RatingTimestamp;
    }
}
