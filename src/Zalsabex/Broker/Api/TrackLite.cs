using Zalsabex.Broker.Remoting;
using System;
using Base;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// Lightweight track view used in lists.
    /// </summary>
    [ByRef]
    public interface TrackLite : TrackBase, FavoriteLite, FolderItem, ListenLaterLite
    {
        /// <summary>
        /// Zalsabex track id, or null when there is none.
        /// </summary>
        long? ZalsabexTrackId { get; }
        /// <summary>
        /// Content source of the track.
        /// </summary>
        MediaSource ContentSource { get; }
        /// <summary>
        /// Whether the track can be downloaded.
        /// </summary>
        bool IsDownloadSupported {get;}
        /// <summary>
        /// Track title.
        /// </summary>
        string Title { get; }
        /// <summary>
        /// String usable as a key in dictionary or search indexes.
        /// </summary>
        string FilterKey { get; }
        /// <summary>
        /// Collation key for natural sort order.
        /// </summary>
        string SortKey { get; }
        /// <summary>
        /// Whether the track has lyrics.
        /// </summary>
        bool HasLyrics { get; }
        /// <summary>
        /// Whether the track has LRC lyrics.
        /// </summary>
        bool HasLRC { get; }
        /// <summary>
        /// Album the track is on.
        /// </summary>
        AlbumLite Album { get; }
        /// <summary>
        /// Tags applied to the track.
        /// </summary>
        DataList<TagLite> Tags { get; }
        /// <summary>
        /// Credits for the track.
        /// </summary>
        DataList<Credit> Credits { get; }
        /// <summary>
        /// Length in seconds.
        /// </summary>
        int LengthSeconds { get; }
        /// <summary>
        /// Whether the track is a pick.
        /// </summary>
        bool IsPick { get; }
        /// <summary>
        /// Track number.
        /// </summary>
        int TrackNumber { get; }
        /// <summary>
        /// Media number.
        /// </summary>
        int MediaNumber { get; }
        /// <summary>
        /// Popularity, or null when unknown.
        /// </summary>
        double? Popularity { get; }
        /// <summary>
        /// Whether the track can be played.
        /// </summary>
        bool IsPlayable {get;}
        /// <summary>
        /// Whether the track is available.
        /// </summary>
        bool IsAvailable { get; }
        /// <summary>
        /// Whether the track is identified.
        /// </summary>
        bool IsIdentified { get; }
        /// <summary>
        /// Whether the track is a duplicate.
        /// </summary>
        bool IsDuplicate { get; }
        /// <summary>
        /// Whether the track is hidden.
        /// </summary>
        bool IsHidden { get; }
        /// <summary>
        /// Whether the track is deleted.
        /// </summary>
        bool IsDeleted { get; }
        /// <summary>
        /// Whether the track contains explicit content.
        /// </summary>
        bool ContainsExplicitContent { get; }
        /// <summary>
        /// Null when the track is not in the library.
        /// </summary>
        long? LibraryTrackId { get; }
        /// <summary>
        /// Whether the track can be exported.
        /// </summary>
        bool IsExportSupported { get; }
        /// <summary>
        /// Whether the file is corrupt.
        /// </summary>
        bool IsCorrupt { get; }
        /// <summary>
        /// Whether the track is a live recording.
        /// </summary>
        bool IsLive { get; }
        /// <summary>
        /// Loudness range, or null when unknown.
        /// </summary>
        double? LoudnessRange { get; }
        /// <summary>
        /// Import date, or null when unknown.
        /// </summary>
        DateTime? ImportDate { get; }
        /// <summary>
        /// Start date of the live performance.
        /// </summary>
        NullDate PerformanceStartDate { get; } // Only valid for live recordings
        /// <summary>
        /// End date of the live performance.
        /// </summary>
        NullDate PerformanceEndDate { get; } // Only valid for live recordings
        /// <summary>
        /// Where the live performance took place.
        /// </summary>
        string PerformanceLocation { get; } // Only valid for live recordings
        /// <summary>
        /// Recording id of the live performance.
        /// </summary>
        long? RecordingId { get; } // Only valid for live recordings
        /// <summary>
        /// Format description of the track.
        /// </summary>
        string Format { get; } // lossless 16/44.1, etc.
        /// <summary>
        /// File format of the track.
        /// </summary>
        string FileFormat { get; } // FLAC, MP3, etc.
        /// <summary>
        /// Sample rate of the track.
        /// </summary>
        int? SampleRate { get; } // 48000, 44100, etc.
        /// <summary>
        /// Bit depth of the track.
        /// </summary>
        int? BitDepth { get; } // 24, 16, etc.
        /// <summary>
        /// Channel count of the track.
        /// </summary>
        int? Channels { get; } // 1, 2, 6, 8, etc.
        /// <summary>
        /// Section the track belongs to.
        /// </summary>
        string SectionName { get; } // zalsabex: this is part of an operatic section
        /// <summary>
        /// Part the track belongs to.
        /// </summary>
        string PartName { get; }    // zalsabex: this is part of an operatic part

        /// <summary>
        /// Null for tracks that are not live.
        /// </summary>
        PerformanceLite Performance { get; /* only for Live tracks */ }
        /// <summary>
        /// The user-specific values below are held per profile.
        /// </summary>
        ProfileData<bool> IsFavorite { get; }
        /// <summary>
        /// Whether the track is banned, per profile.
        /// </summary>
        ProfileData<bool> IsBanned { get; }
        /// <summary>
        /// Whether the track is marked listen later, per profile.
        /// </summary>
        ProfileData<bool> IsListenLater {get;}
        /// <summary>
        /// Play info per profile.
        /// </summary>
        ProfileData<PlayInfo> PlayInfo { get; }
        /// <summary>
        /// Play info for the track, aggregated.
        /// </summary>
        ProfileData<PlayInfo> PlayInfoAggregated { get; }

        /// <summary>
        /// Type string for debugging.
        /// </summary>
        string DebugType {get;}

        /// <summary>
        /// Hides the inherited Changed so listeners receive a TrackLite.
        /// </summary>
        new event Action<TrackLite> Changed;
    }
}
