namespace Zalsabex.Client.Models
{
    /// <summary>
    /// Counts the files of the current import run against its total.
    /// </summary>
    public sealed class ImportProgressCounter
    {
        /// <summary>
        /// Grows only through Enqueue; Reset is the only way back to zero.
        /// </summary>
        public int Total { get; private set; }

        public int Completed { get; private set; }

        /// <summary>True once every enqueued file has completed.</summary>
        public bool IsSettled => Completed >= Total;

        /// <summary>
        /// Add files to the current run, or, if the previous run settled, start fresh.
        /// </summary>
        public void Enqueue(int filecount)
        {
            // A settled run is discarded, so a new drop starts a fresh run instead of piling onto
            // totals that are already complete.
            if (IsSettled) Reset();
            Total += filecount;
        }

        /// <summary>
        /// Not capped at Total; calling it for more files than were enqueued still leaves IsSettled
        /// true.
        /// </summary>
        public void Complete(int filecount) { Completed += filecount; }

        /// <summary>
        /// Undo `filecount` completions. Never below zero.
        /// </summary>
        public void RollBack(int filecount) { Completed = System.Math.Max(0, Completed - filecount); }

        /// <summary>
        /// With both at zero, IsSettled is true, so an empty counter counts as settled.
        /// </summary>
        public void Reset() { Total = Completed = 0; }
    }

    /// <summary>
    /// Sequences import "groups" (batches of dropped paths), one at a time. A
    /// group enqueued while another is still in flight waits behind it. While
    /// `Error` is set, queued groups are not started.
    /// </summary>
    public sealed class ImportQueue<TGroup> where TGroup : class
    {
        public sealed class Run
        {
            public Run(TGroup group) { Group = group; }
            public TGroup Group { get; }
        }

        /// <summary>
        /// Groups waiting behind the in-flight one, in drop order; a retried group goes to the
        /// back.
        /// </summary>
        private readonly System.Collections.Generic.Queue<TGroup> _q = new System.Collections.Generic.Queue<TGroup>();
        private readonly System.Action<Run> _rungroup;
        private readonly System.Action _ondrained;
        /// <summary>
        /// Null when idle; only one group runs at a time.
        /// </summary>
        private Run _current;

        public ImportQueue(System.Action<Run> rungroup, System.Action ondrained)
        {
            _rungroup = rungroup;
            _ondrained = ondrained;
        }

        /// <summary>The latched failure status, or null.</summary>
        public string Error { get; private set; }

        /// <summary>True while a group is mid-flight; later drops should queue.</summary>
        public bool InProgress => _current != null;

        public void Enqueue(TGroup group)
        {
            // A new drop clears a latched error, so a user drop resumes a queue that had stopped.
            Error = null;
            _q.Enqueue(group);
            _Spin();
        }

        /// <summary>Record a failure status; while it is set, queued groups are not started.</summary>
        public void LatchError(string status) { Error = status; }

        public void Complete(Run run)
        {
            // Ignores a run that is not the one in flight, so a late callback cannot advance the
            // queue twice.
            if (!_IsInFlight(run)) return;
            _current = null;
            _Spin();
        }

        /// <summary>
        /// Back out an in-flight group for another attempt: clear the latched
        /// `Error` so `_Spin` will advance, and queue the group again.
        /// No-op for a stale run.
        /// </summary>
        public void Retry(Run run)
        {
            if (!_IsInFlight(run)) return;
            _current = null;
            Error = null;
            _q.Enqueue(run.Group);
            _Spin();
        }

        /// <summary>
        /// Give up on an in-flight group: drop it and latch `terminalstatus`,
        /// unless another group is already queued, which then runs.
        /// No-op for a stale run.
        /// </summary>
        public void Abandon(Run run, string terminalstatus)
        {
            if (!_IsInFlight(run)) return;
            _current = null;
            // The terminal status is latched only when nothing else waits; otherwise it is dropped
            // so the next group can start.
            Error = _q.Count > 0 ? null : terminalstatus;
            _Spin();
        }

        /// <summary>A stale/foreign run's late completion must not clear the current group.</summary>
        private bool _IsInFlight(Run run) { return ReferenceEquals(_current, run); }

        private void _Spin()
        {
            // Order matters: a running group blocks everything, an empty queue reports drained
            // even with a latched error, and only then does the error block a start.
            if (_current != null) return;
            // Also called when an Enqueue finds the queue busy? No: only reached when idle, so
            // ondrained fires on every idle spin with an empty queue.
            if (_q.Count == 0) { _ondrained(); return; }
            if (Error != null) return;
            // A fresh Run object per start lets _IsInFlight tell a retried attempt apart from the
            // stale one.
            _current = new Run(_q.Dequeue());
            _rungroup(_current);
        }
    }
}
