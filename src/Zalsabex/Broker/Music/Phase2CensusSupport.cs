/*
 * Connects the phase 2 census to the broker's State and a calling thread.
 * BackgroundWorkPhase2CensusWindow combines the user's scheduling setting with the background-work
 * window's events and raises Opened or Closed only when its open state flips. It posts every
 * incoming event through a post delegate and recomputes everything in _Reconcile.
 * CxPhase2CensusScheduler posts work, with or without delay, onto the calling thread. One
 * Phase2CensusProgress instance is meant to be shared by the two decorators: the extractor wrapper
 * counts files, which drives the periodic log line, and the uploader wrapper counts accepted
 * batches.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Zalsabex.Broker.Music
{
    // Reads the background work schedule for the phase 2 census.
    internal sealed class BackgroundWorkPhase2CensusSchedule : IPhase2CensusSchedule
    {
        private readonly State _state;

        public BackgroundWorkPhase2CensusSchedule(State state)
        {
            _state = state;
        }

        /// <summary>
        /// SchedulingEnabled reads BackgroundWork state, while SchedulingDisabledByUser reads the
        /// user's Settings, so the two are separate sources.
        /// </summary>
        public bool SchedulingEnabled { get { return _state.BackgroundWork.BackgroundWorkSchedulingEnabled; } }
        public bool SchedulingDisabledByUser { get { return _state.Settings.BackgroundWorkSchedulingDisabled; } }
        public bool IsWithinWindow { get { return _state.BackgroundWork.IsWithinUserBackgroundUpdateTimeWindow; } }
    }

    // The window the phase 2 census may run in. When the user disabled
    // background work scheduling the window is always open; otherwise it
    // follows the background work window's opened and closed events.
    internal sealed class BackgroundWorkPhase2CensusWindow : IPhase2CensusWindow, IDisposable
    {
        private readonly IPhase2CensusWindowEvents _events;
        private readonly Action<Action> _post;
        private readonly IPhase2CensusSchedule _schedule;
        /// <summary>
        /// _always_open mirrors SchedulingDisabledByUser as of the last _Reconcile. _is_open is the
        /// state last reported through Opened or Closed, kept so duplicate events are suppressed.
        /// </summary>
        private bool _always_open;
        private bool _is_open;
        private bool _window_events_subscribed;
        private bool _disposed;

        public event Action Opened;
        public event Action Closed;

        /// <summary>
        /// Every event is posted onto cx, so _Reconcile runs on that calling thread.
        /// </summary>
        public BackgroundWorkPhase2CensusWindow(State state, Zalsabex.CallingThread cx, IPhase2CensusSchedule schedule)
            : this(new BackgroundWorkPhase2CensusWindowEvents(state), work => cx.Post(work), schedule)
        {
        }

        internal BackgroundWorkPhase2CensusWindow(IPhase2CensusWindowEvents events, Action<Action> post, IPhase2CensusSchedule schedule)
        {
            _events = events;
            _post = post;
            _schedule = schedule;
            _events.SettingsChanged += _OnSettingsChanged;
            // This first _Reconcile runs before any Opened or Closed handler can be attached. A
            // window that is already open sets _is_open with no event raised, so the initial state
            // shows only through IsOpen.
            _Reconcile();
        }

        /// <summary>
        /// Reads the schedule live rather than _is_open, so it can differ from the last raised
        /// event while a _Reconcile is still queued.
        /// </summary>
        public bool IsOpen { get { return _always_open || _schedule.IsWithinWindow; } }
        public bool IsAlwaysOpen { get { return _always_open; } }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            // A _Reconcile that was already posted still runs, but returns at its _disposed check.
            _events.SettingsChanged -= _OnSettingsChanged;
            _UnsubscribeWindowEvents();
        }

        private void _OnSettingsChanged()
        {
            // Settings events are never handled inline; reconciliation is deferred through _post.
            _post(_Reconcile);
        }

        private void _Reconcile()
        {
            if (_disposed)
            {
                return;
            }
            // Worked example: the user disables scheduling, so _always_open becomes true, window
            // events are dropped and _SetOpen(true) raises Opened if the window was closed.
            // Re-enabling while outside the window resubscribes, and _SetOpen(false) raises
            // Closed.
            _always_open = _schedule.SchedulingDisabledByUser;
            if (_always_open)
            {
                _UnsubscribeWindowEvents();
            }
            else
            {
                _SubscribeWindowEvents();
            }
            _SetOpen(_always_open || _schedule.IsWithinWindow);
        }

        private void _SubscribeWindowEvents()
        {
            if (_always_open)
            {
                return;
            }
            if (_window_events_subscribed)
            {
                return;
            }
            _events.WindowOpened += _OnWindowOpened;
            _events.WindowClosed += _OnWindowClosed;
            _window_events_subscribed = true;
        }

        private void _UnsubscribeWindowEvents()
        {
            if (!_window_events_subscribed)
            {
                return;
            }
            _events.WindowOpened -= _OnWindowOpened;
            _events.WindowClosed -= _OnWindowClosed;
            _window_events_subscribed = false;
        }

        private void _SetOpen(bool open)
        {
            // Repeated reconciles with an unchanged result raise nothing.
            if (_is_open == open)
            {
                return;
            }
            _is_open = open;
            if (open)
            {
                Opened?.Invoke();
                return;
            }
            Closed?.Invoke();
        }

        private void _OnWindowOpened()
        {
            // Both window events re-read IsWithinWindow in _Reconcile rather than assuming the
            // direction the event names.
            _post(_Reconcile);
        }

        private void _OnWindowClosed()
        {
            _post(_Reconcile);
        }
    }

    // Adapts the broker's settings and background work events to
    // IPhase2CensusWindowEvents.
    internal sealed class BackgroundWorkPhase2CensusWindowEvents : IPhase2CensusWindowEvents
    {
        private readonly BackgroundWork _bgwork;
        private readonly Zalsabex.Broker.Api.Settings _settings;
        /// <summary>
        /// Keyed by the caller's Action, so remove can detach the exact wrapper delegate that add
        /// attached to Settings.Changed.
        /// </summary>
        private readonly Dictionary<Action, Action<Zalsabex.Broker.Api.Settings>> _settings_handlers =
            new Dictionary<Action, Action<Zalsabex.Broker.Api.Settings>>();

        public BackgroundWorkPhase2CensusWindowEvents(State state)
        {
            _bgwork = state.BackgroundWork;
            _settings = state.Settings;
        }

        public event Action SettingsChanged
        {
            add
            {
                // Settings.Changed passes the Settings object; the wrapper discards it and calls
                // the plain Action.
                Action<Zalsabex.Broker.Api.Settings> handler = _ => value();
                _settings_handlers[value] = handler;
                _settings.Changed += handler;
            }
            remove
            {
                Action<Zalsabex.Broker.Api.Settings> handler;
                if (_settings_handlers.Remove(value, out handler))
                {
                    _settings.Changed -= handler;
                }
            }
        }

        public event Action WindowOpened
        {
            // Passed through unchanged, so the same delegate instance removes correctly.
            add { _bgwork.WindowOpened += value; }
            remove { _bgwork.WindowOpened -= value; }
        }

        public event Action WindowClosed
        {
            add { _bgwork.WindowClosed += value; }
            remove { _bgwork.WindowClosed -= value; }
        }
    }

    // Schedules phase 2 census work onto a calling thread.
    internal sealed class CxPhase2CensusScheduler : IPhase2CensusScheduler
    {
        private readonly Zalsabex.CallingThread _cx;

        public CxPhase2CensusScheduler(Zalsabex.CallingThread cx)
        {
            _cx = cx;
        }

        public void Post(Action a)
        {
            _cx.Post(a);
        }

        public IDisposable PostDelayed(TimeSpan d, Action a)
        {
            // A zero or negative delay posts at once and returns null, so there is nothing to
            // cancel. For example, d = 0 gives Post and null.
            if (d <= TimeSpan.Zero)
            {
                _cx.Post(a);
                return null;
            }
            // A positive delay gets a cancellable one-shot, and disposing the handle cancels it.
            return new MusicCensusOneShotTimer(_cx, d, a);
        }

        public DateTime UtcNow { get { return DateTime.UtcNow; } }
    }

    // Counts opened and skipped files and accepted batches, logging a
    // progress line every EveryFiles files.
    internal sealed class Phase2CensusProgress
    {
        public const int EveryFiles = 500;

        private readonly IPhase2CensusLogger _log;
        private readonly Func<int> _remaining;
        /// <summary>
        /// These three use plain increments in CountFile; only _batches goes through Interlocked,
        /// since the uploader wrapper updates it.
        /// </summary>
        private long _opened;
        private long _skipped;
        private long _batches;
        private long _logged_at;

        public Phase2CensusProgress(IPhase2CensusLogger log, Func<int> remaining)
        {
            _log = log;
            _remaining = remaining;
        }

        public void CountFile(bool skipped)
        {
            if (skipped)
            {
                _skipped++;
            }
            else
            {
                _opened++;
            }
            long total = _opened + _skipped;
            // Opened and skipped both count. Worked example: with _logged_at 0, file 500 gives
            // total 500, which is at least 500, so it logs and sets _logged_at to 500; the next
            // line comes at 1000.
            if (total - _logged_at < EveryFiles)
            {
                return;
            }
            _logged_at = total;
            _log.Info("[phase2census] progress opened=" + _opened + " skipped=" + _skipped + " batches=" + Interlocked.Read(ref _batches) + " remaining=" + _remaining());
        }

        public void CountAcceptedBatch()
        {
            Interlocked.Increment(ref _batches);
        }
    }

    // Counts each extracted file towards Phase2CensusProgress.
    internal sealed class ProgressPhase2FileExtractor : IPhase2FileExtractor
    {
        private readonly IPhase2FileExtractor _inner;
        private readonly Phase2CensusProgress _progress;

        public ProgressPhase2FileExtractor(IPhase2FileExtractor inner, Phase2CensusProgress progress)
        {
            _inner = inner;
            _progress = progress;
        }

        public void Extract(long trackId, Action<Phase2ExtractResult> done)
        {
            _inner.Extract(trackId, r =>
            {
                // A result with Skipped set counts as skipped, otherwise as opened. It is counted
                // before done runs, so the totals already include this file.
                _progress.CountFile(r.Skipped.HasValue);
                done(r);
            });
        }
    }

    // Counts each accepted batch towards Phase2CensusProgress.
    internal sealed class ProgressPhase2CensusUploader : IPhase2CensusUploader
    {
        private readonly IPhase2CensusUploader _inner;
        private readonly Phase2CensusProgress _progress;

        public ProgressPhase2CensusUploader(IPhase2CensusUploader inner, Phase2CensusProgress progress)
        {
            _inner = inner;
            _progress = progress;
        }

        public Phase2UploadResult Start(Phase2CensusIdentity id, int censusEpoch, string target)
        {
            return _inner.Start(id, censusEpoch, target);
        }

        public Phase2UploadResult UploadBatch(string token, string snapshotId, int batchIndex, byte[] gzipBody, string sha256Hex)
        {
            var result = _inner.UploadBatch(token, snapshotId, batchIndex, gzipBody, sha256Hex);
            // Only accepted batches count; rejected results are returned uncounted, and Start and
            // Complete pass straight through.
            if (result.IsAccepted)
            {
                _progress.CountAcceptedBatch();
            }
            return result;
        }

        public Phase2UploadResult Complete(string token, string snapshotId, int batchCount, long rowCount, long filesOpened, long filesSkipped, IReadOnlyDictionary<string, long> skippedByReason)
        {
            return _inner.Complete(token, snapshotId, batchCount, rowCount, filesOpened, filesSkipped, skippedByReason);
        }
    }
}
