using Zalsabex.Broker.Remoting;
using Base;
using System;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// Sort orders for tracks. The values are fixed, and TrackNumber is pinned at 13, so the value
    /// 12 is not used.
    /// </summary>
    public enum TrackOrdering
    {
        /// <summary>
        /// Sorts by track title.
        /// </summary>
        TrackTitle,
        /// <summary>
        /// Sorts by date.
        /// </summary>
        Date,
        /// <summary>
        /// Sorts by play count.
        /// </summary>
        PlayCount,
        /// <summary>
        /// Sorts by when last played.
        /// </summary>
        LastPlayed,
        /// <summary>
        /// Sorts by the album's performer.
        /// </summary>
        AlbumPerformedBy,
        /// <summary>
        /// Sorts by album title.
        /// </summary>
        AlbumTitle,
        /// <summary>
        /// Sorts by track length.
        /// </summary>
        TrackLength,
        /// <summary>
        /// Sorts by import date.
        /// </summary>
        ImportDate,
        /// <summary>
        /// Sorts by file path.
        /// </summary>
        Path,
        /// <summary>
        /// Sorts by loudness range.
        /// </summary>
        LoudnessRange,
        /// <summary>
        /// Sorts by the track's main performer.
        /// </summary>
        TrackMainPerformer,
        /// <summary>
        /// Sorts by the track's composer.
        /// </summary>
        TrackComposer,
        /// <summary>
        /// Sorts by track number.
        /// </summary>
        TrackNumber = 13,
        /// <summary>
        /// MostPopular is 14.
        /// </summary>
        MostPopular,
        /// <summary>
        /// Format is 15.
        /// </summary>
        Format,
        /// <summary>
        /// Random is 16.
        /// </summary>
        Random,
        /// <summary>
        /// Sorts by year.
        /// </summary>
        Year,
        /// <summary>
        /// Sorts by the highest bitrate.
        /// </summary>
        HighestBitrate,
        /// <summary>
        /// Sorts by the lowest rating.
        /// </summary>
        MinRating,
        /// <summary>
        /// Sorts by composers, then main performers.
        /// </summary>
        ComposersAndMainPerformers
    }
}
