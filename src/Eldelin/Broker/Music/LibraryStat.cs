/*
 * Enumerates the library statistics, numbered from zero in declaration order. NumStats comes last,
 * so its value, 48, equals the number of statistics before it.
 */
using Base;
using Broker.Music.Misc;
using Eldelin.Broker.Music;
using Eldelin.Broker.Misc;
using Zalsabex;

using M=Eldelin.Broker.Music;

namespace Eldelin.Broker.Music
{
    public enum LibraryStat
    {
        AlbumCount,
        TrackCount,
        PerformerCount,
        WorkCount,
        PerformanceCount,
        MainPerformerCount,
        MainPerformerCountIncludingHidden,
        CreditCount, 
        AlbumsWithExtendedMetadata,
        TracksWithExtendedMetadata,
        MainPerformersWithExtendedMetadata,
        PerformersWithExtendedMetadata,
        AlbumsWithCovers,
        MainPerformersWithImages,
        PerformersWithImages,
        TracksWithLyrics,
        TracksIdentified,
        TracksFailedToIdentify,
        TracksAwaitingIdentification,
        DuplicateAlbums,
        HiddenTracks,
        HiddenAlbums,
        HiddenWorks,
        ComposerCount,
        ClassicalWorkCount,
        ClassicalComposerCount,
        TracksAnalyzed,
        TracksAwaitingAnalysis,
        TracksInDatabase,
        /// <summary>
        /// Each content source gets a track count and an album count, followed by the local counts.
        /// </summary>
        TidalTrackCount,
        TidalAlbumCount,
        QobuzTrackCount,
        QobuzAlbumCount,
        KKBoxTrackCount,
        KKBoxAlbumCount,
        LocalTrackCount,
        LocalAlbumCount,
        MultiDiscAlbumsCount,
        MultiDiscAlbumsIdentifiedCount,
        /// <summary>
        /// By their names, the histogram members form buckets: single counts 1 to 4, then 5–9,
        /// 10–19, 20–49, 50–99, and 100 upward.
        /// </summary>
        MediaCountHistogram_1,
        MediaCountHistogram_2,
        MediaCountHistogram_3,
        MediaCountHistogram_4,
        MediaCountHistogram_5_9,
        MediaCountHistogram_10_19,
        MediaCountHistogram_20_49,
        MediaCountHistogram_50_99,
        MediaCountHistogram_100_,
        NumStats
    }
}
