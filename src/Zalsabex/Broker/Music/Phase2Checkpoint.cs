/*
 * Immutable value type for a paused walk. The checkpoint store writes and reads it. The run
 * planner compares CensusEpoch with the gate epoch and SnapshotTrackCount with the live track
 * count to choose between resuming and starting fresh. Drift above 25% in either direction forces
 * a fresh start.
 */
using System;
using System.Collections.Generic;

namespace Zalsabex.Broker.Music
{
    /// <summary>
    /// Where a paused census walk stands: the snapshot and epoch it belongs to, the next batch and cursor, and the
    /// counters gathered so far.
    /// </summary>
    internal readonly struct Phase2Checkpoint
    {
        public string SnapshotId { get; }
        public int CensusEpoch { get; }
        public int NextBatchIndex { get; }
        /// <summary>
        /// The last track handled in the snapshot order; the planner's resume text reports it as
        /// the track to continue after.
        /// </summary>
        public long CursorTrackId { get; }
        public int SnapshotTrackCount { get; }
        public long FilesOpened { get; }
        public long FilesSkipped { get; }
        public IReadOnlyDictionary<string, long> SkippedByReason { get; }
        public DateTime StartedAtUtc { get; }

        public Phase2Checkpoint(
            string snapshot_id,
            int census_epoch,
            int next_batch_index,
            long cursor_track_id,
            int snapshot_track_count,
            long files_opened,
            long files_skipped,
            IReadOnlyDictionary<string, long> skipped_by_reason,
            DateTime started_at_utc)
        {
            SnapshotId = snapshot_id;
            CensusEpoch = census_epoch;
            NextBatchIndex = next_batch_index;
            CursorTrackId = cursor_track_id;
            SnapshotTrackCount = snapshot_track_count;
            FilesOpened = files_opened;
            FilesSkipped = files_skipped;
            // Null counters become an empty dictionary, so readers can enumerate SkippedByReason
            // without a null check; a supplied dictionary is kept by reference.
            SkippedByReason = skipped_by_reason ?? new Dictionary<string, long>();
            StartedAtUtc = started_at_utc;
        }
    }
}
