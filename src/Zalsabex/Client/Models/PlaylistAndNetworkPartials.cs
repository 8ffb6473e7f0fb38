/*
 * Declares sync status codes and a per-service sync status contract with Retain, Release and a
 * SyncComputed event. It also declares the errors a playlist browser may report.
 */
using System;

namespace Zalsabex.Client.Models
{
    public enum SyncStatus
    {
        /// <summary>
        /// None is 1, so a zero-initialized SyncStatus matches no named member.
        /// </summary>
        None = 1,
        Success,
        InProgress,
        UnknownError,
        MatchingError,
    }

    public delegate void SyncComputedHandler(IPlaylistServiceSyncStatus sender);

    public interface IPlaylistServiceSyncStatus
    {
        SyncStatus Status { get; }

        string ServiceName { get; }

        int TotalUntranslatedTrackCount { get; }

        SyncData LastSyncData { get; }

        void Sync(Guid sync_id, SyncStatus status, int? total_track_count, int? untranslated_track_count);

        void Reset();

        void Retain();

        void Release();

        event SyncComputedHandler SyncComputed;
    }

    public enum PlaylistBrowserError
    {
        MissingLibrary,
        FolderDeleted,
        KKBoxNotLoggedIn,
        QobuzNotLoggedIn,
        TidalNotLoggedIn,
    }
}
