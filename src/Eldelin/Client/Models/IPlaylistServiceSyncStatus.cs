/*
 * Contract for a playlist service's sync status. Sync records a status with optional track counts,
 * Retain and Release come in pairs, and SyncComputed passes the sender to handlers.
 */
using Zalsabex.Broker.Api;
using System;
using QuameRio;

namespace Eldelin.Client.Models
{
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
}
