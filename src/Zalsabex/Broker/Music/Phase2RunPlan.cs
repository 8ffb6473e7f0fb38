using System;
using System.Globalization;

namespace Zalsabex.Broker.Music
{
    /// <summary>
    /// One tick's decision, carrying the checkpoint to resume from when there is one.
    /// </summary>
    internal readonly struct Phase2RunPlan
    {
        public Phase2RunDecision Decision { get; }
        public string Reason { get; }
        public Phase2Checkpoint? Checkpoint { get; }

        public Phase2RunPlan(Phase2RunDecision decision, string reason, Phase2Checkpoint? checkpoint)
        {
            Decision = decision;
            Reason = reason;
            Checkpoint = checkpoint;
        }
    }

    /// <summary>
    /// The orchestrator's single decision point, pure so each branch is tested without a registry or a window.
    /// <para>Plan drift fails closed and starts fresh. A size that grew more than 25% since the snapshot could be a mass
    /// import; a size that shrank more than 25% could be a mount losing its file servers. Either way the safe answer is to
    /// re-read the whole library, never to trust a half walk.</para>
    /// </summary>
    internal static class Phase2RunPlanner
    {
        public const double MaxResumeDriftFraction = 0.25;

        public static Phase2RunPlan Plan(
            Phase2CensusGate gate,
            Phase2CensusMarkerState marker_state,
            Phase2CensusMarker marker,
            bool has_checkpoint,
            Phase2Checkpoint checkpoint,
            int live_local_track_count)
        {
            // The enable bit wins over everything: a disabled census neither resumes nor reports
            // completion.
            if (!gate.Enabled)
                return new Phase2RunPlan(Phase2RunDecision.SkipDisabled, "disabled: the enable bit is off", null);

            string caveat = marker_state == Phase2CensusMarkerState.Unreadable ? " (marker unreadable, treated as absent)" : "";
            // Only a marker whose LatestEpoch matches the current epoch skips; a marker for an
            // older epoch still leads to a run.
            if (marker_state == Phase2CensusMarkerState.Present && marker != null && marker.LatestEpoch == gate.Epoch)
            {
                // A matching epoch with no history entry reports "completed", the default status.
                Phase2CensusMarkerStatus status = marker.StatusFor(gate.Epoch).GetValueOrDefault();
                return new Phase2RunPlan(Phase2RunDecision.SkipCompleted,
                    "already finished at epoch " + gate.Epoch + " with status " + (status == Phase2CensusMarkerStatus.Mismatch ? "mismatch" : "completed"),
                    null);
            }

            if (!has_checkpoint)
                return new Phase2RunPlan(Phase2RunDecision.StartFresh, "no checkpoint: starting epoch " + gate.Epoch + " fresh" + caveat, null);

            // A checkpoint from another epoch is never resumed, whatever its position.
            if (checkpoint.CensusEpoch != gate.Epoch)
                return new Phase2RunPlan(Phase2RunDecision.StartFresh,
                    "epoch changed: checkpoint is for epoch " + checkpoint.CensusEpoch + ", bit says " + gate.Epoch + caveat, null);

            double drift = Drift(checkpoint.SnapshotTrackCount, live_local_track_count);
            // Exactly 25% still resumes; the drift must exceed it. For example, 1000 snapshot
            // tracks and 1250 live gives 0.25 and resumes, while 1251 starts fresh.
            if (drift > MaxResumeDriftFraction)
                return new Phase2RunPlan(Phase2RunDecision.StartFresh,
                    "drift: local track count moved from " + checkpoint.SnapshotTrackCount + " to " + live_local_track_count + ", beyond " + MaxResumeDriftFraction.ToString("0.##", CultureInfo.InvariantCulture) + caveat, null);

            return new Phase2RunPlan(Phase2RunDecision.Resume,
                "resuming snapshot " + checkpoint.SnapshotId + " at batch index " + checkpoint.NextBatchIndex + " after track " + checkpoint.CursorTrackId + caveat,
                checkpoint);
        }

        public static double Drift(int snapshot_track_count, int live_local_track_count)
        {
            // Long subtraction avoids int overflow, and a zero snapshot count divides by 1, so 0
            // to 5 tracks gives a drift of 5.
            return (double)Math.Abs((long)live_local_track_count - snapshot_track_count) / Math.Max(snapshot_track_count, 1);
        }
    }
}
