namespace Zalsabex.Broker {

    /// <summary>
    /// Once-only gate for the <c>LIBRARY_SYNC</c> analytics payload, so several callers sharing one
    /// summary still report a single event.
    ///
    /// Construction validates its collaborators (fail-fast at the wiring seam, not at the first
    /// report).
    /// </summary>
    public sealed class LibrarySyncReporter {

        private readonly LibrarySyncSummary _summary;
        private readonly object _gate;
        private readonly System.Action<LibrarySyncSummary, LibrarySyncOutcome> _send;

        public LibrarySyncReporter(LibrarySyncSummary summary,
                                   object gate,
                                   System.Action<LibrarySyncSummary, LibrarySyncOutcome> send) {
            _summary = summary ?? throw new System.ArgumentNullException(nameof(summary));
            // Every reporter that shares this summary must pass the same gate object, or the claim
            // is not exclusive.
            _gate = gate ?? throw new System.ArgumentNullException(nameof(gate));
            _send = send ?? throw new System.ArgumentNullException(nameof(send));
        }

        /// <summary>
        /// Returns true the first time the payload ships, false on every later call. The claim and
        /// snapshot happen under the gate so two threads can't both send. A sync with nothing
        /// changed still claims the report but emits nothing.
        /// </summary>
        public bool Report(LibrarySyncOutcome outcome) {
            LibrarySyncSummary summary;

            lock (_gate) {
                // Claiming happens before the empty check. So an empty sync uses up the single
                // report, and later calls return false even if counts grow afterwards.
                if (!_summary.TryMarkReported()) {
                    // Already reported.
                    return false;
                }

                summary = _summary.Snapshot();
            }

            // This check runs outside the lock, on the snapshot, so later changes to the shared
            // summary cannot affect it.
            if (!summary.ShouldReport()) {
                return false;
            }

            // The send runs outside the lock, so a slow send does not block other callers. It runs
            // at most once per summary.
            _send(summary, outcome);
            return true;
        }
    }
}
