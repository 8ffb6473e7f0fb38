using System;
using System.Linq;

namespace Zalsabex.Broker.Music
{
    /// <summary>
    /// Owns the cursor that says when the last complete metadata refresh
    /// finished. The run just asks <see cref="CanOpen"/> and <see cref="Open"/>.
    /// </summary>
    /// <remarks>
    /// The timestamp is written only when an open run drains after doing work; a run
    /// that closes without refreshing anything leaves it alone. A missing timestamp
    /// is stamped with the current time, so the first run waits one interval.
    /// </remarks>
    internal sealed class MetadataRefreshGeneration
    {
        internal const int BatchSize = 50; //target tracks queued per batch (see SpinQueue)

        public MetadataRefreshGeneration(
            IMetadataRefreshWatermarkStore store,
            IMetadataRefreshSchedule schedule,
            Func<DateTime> now,
            Func<TimeSpan> interval)
        {
            _store = store;
            _schedule = schedule;
            _now = now;
            _interval = interval;
        }

        public bool IsOpen
        {
            get { return _open; }
        }

        public DateTime LastCompleted
        {
            get
            {
                var completed = _store.Read();
                if (completed.HasValue)
                    return completed.Value;

                // Missing timestamp: stamp it so the clock starts now.
                // Later runs stamp after the whole run drains.
                var now = _now();
                _store.Write(now);
                return now;
            }
        }

        /// <summary>
        /// How long overdue the next run is. Zero means it is due now; negative means
        /// it will come due after another <c>interval - pastdue</c>.
        /// </summary>
        public TimeSpan TimePastDue
        {
            // Worked example: with an interval of 6h and a last completion 7h ago this is +1h, so
            // the run is overdue; 5h ago gives -1h. Reading LastCompleted here can itself write
            // the store when no timestamp exists, which makes the result exactly minus one
            // interval.
            get { return (_now() - LastCompleted) - _interval(); }
        }

        public bool CanOpen()
        {
            // An open run is never reopened, so a second Flush while busy cannot reset _didwork
            // and lose the record that work was done.
            if (_open) return false;
            // With scheduling off the gate always allows a run, so changes start at once.
            if (!_schedule.SchedulingEnabled) return true;
            return _schedule.ShouldSchedule(TimePastDue);
        }

        public void Open()
        {
            _open = true;
            _didwork = false;
        }

        public bool CanContinue()
        {
            // A run that leaves its window stays open but stops batching; it resumes when the
            // window reopens and SpinQueue is called again.
            return _open && (!_schedule.SchedulingEnabled || _schedule.IsWithinWindow);
        }

        /// <summary>
        /// A batch was answered: the run may now legitimately write the cursor when
        /// its queue drains.
        /// </summary>
        public void NoteWorkDone()
        {
            // Ignored when closed, so a late completion cannot mark work done on a run that is not
            // open.
            if (_open) _didwork = true;
        }

        /// <summary>
        /// The run's queue reached empty. Returns true when the run that was in
        /// progress has just closed; a close that refreshed at least one track
        /// wrote the cursor on the way out.
        /// </summary>
        public bool NoteDrained()
        {
            bool recorded_completion;

            return NoteDrained(out recorded_completion);
        }

        /// <summary>
        /// Caller-visible overload for runners that must distinguish a real
        /// completion from a close without work.
        /// </summary>
        public bool NoteDrained(out bool recorded_completion)
        {
            recorded_completion = false;

            // Only the first drain of an open run counts; repeated drains return false and never
            // rewrite the watermark.
            if (!_open) return false;
            _open = false;

            if (!_didwork)
                return true;

            // Cleared before writing so the flag never leaks into the next Open, which also resets
            // it.
            _didwork = false;
            recorded_completion = true;
            _store.Write(_now());
            return true;
        }

        private readonly IMetadataRefreshWatermarkStore _store;
        private readonly IMetadataRefreshSchedule _schedule;
        private readonly Func<DateTime> _now;
        private readonly Func<TimeSpan> _interval;

        private bool _open;
        private bool _didwork;
    }
}
