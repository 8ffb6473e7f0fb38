using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalsabex.Broker.Music
{
    /// <summary>
    /// THE metadata-refresh run: the queue, the wait queue, the generation gate, the
    /// batch loop, the progress it reports, and its network retry. One instance per
    /// kind of work; the bits that are really about that kind of work sit behind
    /// <see cref="IMetadataRefreshRunHost{T}"/>. While a run is open the only thing
    /// allowed to write its watermark is this loop finishing the queue.
    /// </summary>
    /// <remarks>
    /// Generation model: a refresh generation is a run of batches that drain back
    /// to empty. A later eligible change opens a new generation, which stamps the
    /// watermark only when it completes having done work.
    /// </remarks>
    internal sealed class MetadataRefreshRun<T>
    {
        public MetadataRefreshRun(
            IMetadataRefreshWatermarkStore store,
            IMetadataRefreshSchedule schedule,
            Func<DateTime> now,
            Func<TimeSpan> interval,
            MetadataBatchGate batchgate,
            NetworkBackoff backoff,
            IMetadataRefreshRunHost<T> host,
            Action<List<T>, long, Action<int>> send)
        {
            if (batchgate == null) throw new ArgumentNullException("batchgate");
            if (backoff == null) throw new ArgumentNullException("backoff");
            if (host == null) throw new ArgumentNullException("host");
            if (send == null) throw new ArgumentNullException("send");

            _generation = new MetadataRefreshGeneration(store, schedule, now, interval);
            _batchgate = batchgate;
            _backoff = backoff;
            _host = host;
            _send = send;
        }

        public DateTime LastCompleted { get { return _generation.LastCompleted; } }

        public bool IsOpen { get { return _generation.IsOpen; } }

        public bool CanOpen()
        {
            return _generation.CanOpen();
        }

        public int QueuedCount { get { return _q.Count; } }

        /// <summary>
        /// Counts the queue plus additions held back while a run is open, so a closing window
        /// reports work that has not been queued yet.
        /// </summary>
        public int OutstandingCount { get { return _q.Count + _pendingtracks.AddCount; } }

        /// <summary>
        /// Record that an item should or should not be queued; the change takes
        /// effect at the next <see cref="Flush"/>. Ignored while disabled.
        /// </summary>
        public void SetQueued(T item, bool queued)
        {
            if (!_host.Enabled)
                return;

            // Membership is judged against the queue and the in-flight batch, so asking to remove
            // a track just dispatched still records a removal instead of being dropped as already
            // absent.
            _pendingtracks.SetMember(item, queued, _q, _inflight);
        }

        /// <summary>
        /// Open a new generation when it is time, and let the batch loop run. Called
        /// when tracks are added or removed, and on a window boundary.
        /// </summary>
        public void Flush()
        {
            if (!_host.Enabled)
            {
                _host.Trace("Flush called but disabled");
                return;
            }

            // If a metadata refresh sequence is already in progress, do not create a
            // new generation. Apply removals from the pending track queue and just spin the existing queue.
            if (_generation.IsOpen)
            {
                // Only removals apply mid-run; additions stay pending until the next generation
                // opens, so an open run never grows. Removals of in-flight tracks stay pending as
                // well.
                var removed = _pendingtracks.ApplyRemovalsTo(_q, _inflight);
                if (removed != 0)
                {
                    _host.Trace(string.Format(
                        "Flush: refresh in progress, dropped {0} queued tracks, holding {1} additions for the next run",
                        -removed, _pendingtracks.AddCount));
                    _progress.Adjust(removed);
                    _PublishProgress();
                }

                SpinQueue();
                return;
            }

            // A generation opens only when something changed; an empty pending set never starts a
            // run, even if one is overdue.
            bool should_open = _pendingtracks.PendingTrackCount > 0;

            // Open a new generation when tracks change and the gate allows it, then apply
            // pending final track states to the queue. This keeps preference changes and bulk ingress batched while
            // still starting immediately when automatic scheduling is disabled.
            if (should_open && _generation.CanOpen())
            {
                _generation.Open();
                _host.Info(string.Format(
                    "Flush: pending transitions={0}, unique tracks={1}, overwritten transitions={2}, final adds={3}, final removes={4}, current q size={5}",
                    _pendingtracks.TransitionCount, _pendingtracks.PendingTrackCount, _pendingtracks.OverwrittenTransitionCount,
                    _pendingtracks.AddCount, _pendingtracks.RemoveCount, _q.Count));

                _host.Info(string.Format("Flush: ready for full refresh, applying {0} final track states to queue",
                                         _pendingtracks.PendingTrackCount));

                int before_count = _q.Count;
                // Pending state is cleared by ApplyTo, so each change reaches the queue once. The
                // delta can be negative when removals outnumber additions.
                int delta = _pendingtracks.ApplyTo(_q);
                _host.Info(string.Format("Flush: queue updated from {0} to {1} items (delta: {2})",
                                         before_count, _q.Count, delta));
                _progress.Adjust(delta);
                _PublishProgress();
                SpinQueue();
            }
            else if (!should_open)
            {
                _host.Trace("Flush: no pending tracks to flush");
            }
            else
            {
                _host.Trace(string.Format("Flush: not ready for full refresh, keeping {0} final track states", _pendingtracks.PendingTrackCount));
            }
        }

        /// <summary>
        /// Send another batch if the queue, gate and window all agree. A drain while
        /// a run is open closes it, and that is where <see cref="LastCompleted"/> is
        /// recorded.
        /// </summary>
        public void SpinQueue()
        {
            if (!_host.Enabled)
            {
                _host.Trace("_SpinQueue called but disabled");
                return;
            }

            // A network error earned a back-off. Leave the queue alone: the timer
            // starts us up again.
            if (_backoff.IsWaiting)
            {
                _host.Trace(string.Format("_SpinQueue called but backing off (retryat={0})", _backoff.RetryAt));
                return;
            }

            // Don't start a new batch if one is already in progress
            if (_batchgate.Busy)
            {
                _host.Trace("_SpinQueue called but work already in progress");
                return;
            }

            // The run has drained: close it, which writes the watermark if it did work.
            if (_generation.IsOpen && _q.Count == 0)
            {
                _host.Info("_SpinQueue: run drained, closing it");
                _NoteGenerationDrained();
                return;
            }

            if (!_generation.CanContinue())
            {
                _host.Trace(_generation.IsOpen ? "outside window, waiting" : "no refresh in progress, waiting");
                return;
            }

            _host.Info(string.Format("_SpinQueue: q size={0}, pending unique tracks={1}",
                                     _q.Count, _pendingtracks.PendingTrackCount));

            var batch = new List<T>();
            // Companions are added without checking the size, so a batch can exceed BatchSize. For
            // example, with 49 taken and an item bringing two companions, the batch holds 52.
            while (_q.Count > 0 && batch.Count < MetadataRefreshGeneration.BatchSize)
            {
                // Take items from _q, in order (FIFO)
                var item = _q.First();
                _q.Remove(item);
                batch.Add(item);

                // An item arrives with whatever else it needs from the same query, if
                // any of it is still waiting.
                foreach (var companion in _host.BatchCompanions(item))
                {
                    if (_q.Remove(companion))
                        batch.Add(companion);
                }
            }

            _host.Info(string.Format("_SpinQueue: processing batch of {0} tracks (remaining in queue: {1})",
                                     batch.Count, _q.Count));

            if (!_startedreported)
                _startedreported = _host.ReportStarted(batch.Count + _q.Count);

            // Remember the batch as in flight until its completion arrives.
            _inflight.Clear();
            foreach (T item in batch)
                _inflight.Add(item);

            // The gate's callback puts the batch back if no completion arrives, so a silent send
            // cannot block the run.
            long batchtoken = _batchgate.Begin(() => _AbandonBatch(batch));

            _send(batch, batchtoken, delegate(int advanced)
            {
                // A completion that arrives after the watchdog abandoned its batch has a stale
                // token and must not credit progress or respin, or the tracks would count twice.
                if (!_batchgate.TryComplete(batchtoken))
                {
                    _host.Warning(string.Format("ignoring a stale completion for a batch of {0} tracks", batch.Count));
                    return;
                }

                // Only a batch that reports advanced tracks counts as work, so a run made only of
                // no-op batches leaves the watermark unchanged.
                if (advanced > 0)
                    _generation.NoteWorkDone();
                _inflight.Clear();
                // The whole batch is credited even when advanced is smaller, because every item in
                // it has left the queue.
                _progress.Credit(batch.Count);
                _PublishProgress();

                if (_q.Count > 0)
                {
                    SpinQueue();
                    return;
                }

                _NoteGenerationDrained();
            });
        }

        /// <summary>
        /// Put back the items a batch was in, then wait out the back-off before
        /// spinning the queue again, so the run carries on rather than restarting.
        /// </summary>
        public void RetryAfterNetworkError(System.Collections.Generic.IEnumerable<T> items)
        {
            // Items go back into the set, so duplicates collapse; without the back-off SpinQueue
            // would resend them straight away.
            foreach (var item in items)
                _q.Add(item);

            _backoff.OnNetworkError(SpinQueue);
        }

        /// <summary>
        /// The metadata refresh window has closed. If work is still outstanding the
        /// host is told how much, and the next window reports its start afresh.
        /// </summary>
        public void OnWindowClosed()
        {
            int outstanding = OutstandingCount;
            if (outstanding > 0)
                _host.ReportWindowClosed(outstanding);

            // The flag is cleared whether or not work remains, so the next window sends its own
            // ReportStarted.
            _startedreported = false;
        }

        // A batch that never called back cannot be allowed to hold the gate forever.
        private void _AbandonBatch(List<T> batch)
        {
            _inflight.Clear();
            _host.Warning(string.Format(
                "watchdog: no completion for a batch of {0} tracks; returning them to the queue", batch.Count));
            RetryAfterNetworkError(batch);
        }

        // A drained generation records its completion only if it did work.
        private void _NoteGenerationDrained()
        {
            bool recorded_completion;
            // A false result means no run was open, so nothing is reported and the started flag
            // keeps its value.
            if (!_generation.NoteDrained(out recorded_completion))
                return;

            _startedreported = false;
            if (!recorded_completion)
            {
                _host.Info("run closed without refreshing anything; watermark unchanged");
                return;
            }

            _host.Info("finished processing all _q items");
            _host.ReportCompleted();
        }

        private void _PublishProgress()
        {
            // Settle runs before publishing, so the host never sees a negative total or completed
            // above total, and sees 0/0 once all is done.
            _progress.Settle();
            _host.PublishProgress(_progress.Total, _progress.Completed);
        }

        private readonly MetadataRefreshGeneration _generation;
        private readonly MetadataBatchGate _batchgate;
        private readonly NetworkBackoff _backoff;
        private readonly IMetadataRefreshRunHost<T> _host;
        private readonly Action<List<T>, long, Action<int>> _send;
        private readonly HashSet<T> _q = new HashSet<T>();
        private readonly PendingSetChanges<T> _pendingtracks = new PendingSetChanges<T>();
        private readonly HashSet<T> _inflight = new HashSet<T>();
        private readonly ProgressPair _progress = new ProgressPair();
        private bool _startedreported;
    }
}
