/*
 * Tracks the sync state of one streaming service's playlists by keeping one SyncData entry per
 * sync id and folding the entries into an overall status and track totals. Each Sync or Reset call
 * rebuilds that aggregate in _Compute and then raises SyncComputed. Retain and Release keep a
 * counter; while it is above zero, finished entries are not pruned during the rebuild.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using Base;

namespace Zalsabex.Client.Models
{
    /// <summary>
    /// Snapshot of one sync run; counts that were not supplied are stored as 0.
    /// </summary>
    public class SyncData
    {
        public SyncStatus Status { get; set; }
        public int TotalTrackCount { get; set; }
        public int UntranslatedTrackCount { get; set; }
    }

    public class PlaylistServiceSyncStatus : IPlaylistServiceSyncStatus
    {
        public SyncStatus Status => _status;
        public string ServiceName => _service_name;
        public int TotalUntranslatedTrackCount => _total_untranslated_track_count;
        public int TotalTrackCount => _total_track_count;
        public SyncData LastSyncData => _last_sync_data;
        public event SyncComputedHandler SyncComputed;
        protected void OnChanged()
        {
            SyncComputed?.Invoke(this);
        }

        /// <summary>
        /// Keyed by sync id; reporting the same id again replaces the earlier entry.
        /// </summary>
        Dictionary<Guid, SyncData> _sync_items;
        SyncStatus _status;
        string _service_name;
        int _total_untranslated_track_count;
        int _total_track_count;
        SyncData _last_sync_data;
        int _refcount;

        public PlaylistServiceSyncStatus(string service_name)
        {
            _status = SyncStatus.None;
            _service_name = service_name;
            _total_untranslated_track_count = 0;
            _total_track_count = 0;
            _sync_items = new Dictionary<Guid, SyncData>();
            _refcount = 0;
        }

        public void Sync(Guid sync_id, SyncStatus status, int? total_track_count, int? untranslated_track_count)
        {
            _sync_items[sync_id] = new SyncData
            {
                Status = status,
                TotalTrackCount = total_track_count.GetValueOrDefault(),
                UntranslatedTrackCount = untranslated_track_count.GetValueOrDefault()
            };
            // Captured before _Compute runs, so this can still point at an entry that _Compute
            // then prunes from _sync_items.
            _last_sync_data = _sync_items[sync_id];
            _Compute();
        }

        public void Reset()
        {
            _sync_items.Clear();
            _last_sync_data = null;
            _Compute();
        }

        public void Retain()
        {
            _refcount += 1;
        }

        public void Release()
        {
            _refcount -= 1;
        }

        void _Compute()
        {
            var old_status=_status;
            // The empty case resets the totals and notifies, but it skips the log line below.
            if (_sync_items.Count == 0)
            {
                _status = SyncStatus.None;
                _total_untranslated_track_count = 0;
                _total_track_count = 0;
                OnChanged();
                return;
            }

            var new_status = SyncStatus.None;
            var new_total_untranslated_track_count = 0;
            var new_total_track_count = 0;

            // 僅在整個page沒有吃任何playlist sync的時候，才會做清除，如果page有在call的話，就會retain，所以不清除
            if (_refcount == 0)
            {
                // Keys are copied to a list so that entries can be removed while iterating.
                var keys = _sync_items.Keys.ToList();
                foreach (var k in keys)
                {
                    if (_sync_items[k].Status == SyncStatus.Success || _sync_items[k].Status == SyncStatus.UnknownError || _sync_items[k].Status == SyncStatus.MatchingError)
                        _sync_items.Remove(k);
                }
            }

            // Runs after pruning, so with a zero refcount only entries in some other state are
            // counted; if every entry was pruned, status stays None and the totals stay 0. For
            // example, entries with totals 10 and 5 and untranslated counts 2 and 0 sum to 15 and
            // 2.
            foreach (var i in _sync_items.Values)
            {
                // Keeps whichever status has the greater underlying enum value.
                new_status = i.Status > new_status ? i.Status : new_status;
                new_total_untranslated_track_count += i.UntranslatedTrackCount;
                new_total_track_count += i.TotalTrackCount;
            }

            _status = new_status;
            _total_untranslated_track_count = new_total_untranslated_track_count;
            _total_track_count = new_total_track_count;

            Log.WriteInfo($"[service sync status] {_service_name} {old_status} -> {_status}");

            OnChanged();
        }
    }
}
