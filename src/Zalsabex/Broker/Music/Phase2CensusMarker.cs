using System;
using System.Collections.Generic;

namespace Zalsabex.Broker.Music
{
    /// <summary>
    /// The durable proof that a census epoch has been carried to completion, together with the status history of the
    /// epochs recorded so far.
    /// </summary>
    internal sealed class Phase2CensusMarker
    {
        public int LatestEpoch { get; }
        public IReadOnlyList<Phase2CensusCompletion> History { get; }

        /// <summary>
        /// A null history becomes empty, so callers can enumerate History without a null check.
        /// </summary>
        public Phase2CensusMarker(int latest_epoch, IReadOnlyList<Phase2CensusCompletion> history)
        {
            LatestEpoch = latest_epoch;
            History = history ?? Array.Empty<Phase2CensusCompletion>();
        }

        public static Phase2CensusMarker Empty()
        {
            // Epoch zero with no history stands for "nothing completed".
            return new Phase2CensusMarker(0, null);
        }

        /// <summary>
        /// Returns null when the epoch has no record, which callers can tell apart from a recorded
        /// status.
        /// </summary>
        public Phase2CensusMarkerStatus? StatusFor(int epoch)
        {
            foreach (Phase2CensusCompletion done in History)
            {
                if (done.Epoch == epoch)
                    return done.Status;
            }
            return null;
        }

        /// <summary>
        /// Records a completion, replacing an earlier record for the same epoch in place.
        /// </summary>
        public Phase2CensusMarker WithCompletion(int epoch, DateTime completed_at_utc, Phase2CensusMarkerStatus status)
        {
            Phase2CensusCompletion done = new Phase2CensusCompletion
            {
                Epoch = epoch,
                CompletedAtUtc = completed_at_utc,
                Status = status
            };
            // The marker is immutable: a copy is edited and a new marker returned, and LatestEpoch
            // becomes the epoch just recorded even if it is lower than before.
            System.Collections.Generic.List<Phase2CensusCompletion> history = new System.Collections.Generic.List<Phase2CensusCompletion>(History);
            int index = history.FindIndex(e => e.Epoch == epoch);
            if (index >= 0)
                history[index] = done;
            else
                history.Add(done);
            return new Phase2CensusMarker(epoch, history);
        }
    }
}
