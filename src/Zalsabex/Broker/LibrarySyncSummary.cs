namespace Zalsabex.Broker {

    /// <summary>
    /// Accumulates a <c>LIBRARY_SYNC</c> result's counts during a sync so they can be reported once.
    /// Pure accumulation, no Broker globals.
    /// </summary>
    public sealed class LibrarySyncSummary {

        /// <summary>
        /// True once a report has been claimed. Mutated via TryMarkReported.
        /// </summary>
        private bool _reported;

        public long AddedCount { get; private set; }
        public long RemovedCount { get; private set; }

        /// <summary>
        /// Records one added item.
        /// </summary>
        public void RecordAddedItem() {
            // This increment is not synchronized. Counts are only consistent if recording finishes
            // before Snapshot, or runs under the same lock.
            AddedCount++;
        }

        /// <summary>
        /// Records one removed item.
        /// </summary>
        public void RecordRemovedItem() {
            RemovedCount++;
        }

        /// <summary>
        /// Whether anything was actually applied this sync — gates the report so a sync with nothing
        /// changed does not emit an all-zero event.
        /// </summary>
        public bool ShouldReport() {
            // The sum counts every change, so 2 adds and 2 removes give 4, which reports. Only
            // zero adds and zero removes suppress the event.
            return AddedCount + RemovedCount > 0;
        }

        /// <summary>
        /// Claims the right to report. Returns true for the first caller and false ever after.
        /// Callers must hold the reporter's lock around the call so two threads racing the first
        /// report can't each claim it.
        /// </summary>
        public bool TryMarkReported() {
            // This check and set is not atomic by itself. The reporter's lock is what makes the
            // first claim exclusive.
            if (_reported) {
                return false;
            }

            _reported = true;
            return true;
        }

        /// <summary>
        /// Snapshot copy of the counts, safe to hand on after the reporter's lock is released.
        /// </summary>
        public LibrarySyncSummary Snapshot() {
            // The copy starts with _reported false and never shares state with this instance.
            // Counting that continues on the original after this call does not change the copy.
            return new LibrarySyncSummary {
                AddedCount = AddedCount,
                RemovedCount = RemovedCount,
            };
        }
    }
}
