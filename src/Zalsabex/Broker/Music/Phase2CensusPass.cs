/*
 * Runs a resumable, window-gated census upload over the local track catalog as a state machine
 * held in `_state`. Window edges, `Tick` and posted scheduler callbacks are the only entry points,
 * and each moves the pass one step through Idle, WaitingJitter, Starting, Running, WaitingBackoff,
 * Completing or WaitingWindow. In Running, each posted `_Pump` extracts one track into a buffer. A
 * full buffer is gzipped and sent through `_RunUpload`, and an accepted batch advances the cursor
 * and rewrites the checkpoint. After the last track a Complete request is sent, then the epoch
 * marker is written and read back before the checkpoint is cleared. Failures back off through
 * `_ScheduleRetry`, park in WaitingWindow, or abandon the snapshot against a per-epoch
 * fresh-snapshot allowance.
 */
using System;
using System.Collections.Generic;

namespace Zalsabex.Broker.Music
{
    // Orchestrates one background census of the local track catalog: start a snapshot, stream
    // extracted records in batches, write a checkpoint after each accepted batch, complete, then
    // stamp the epoch marker. Runs only inside the background windows, stops cleanly outside a
    // window and resumes the snapshot from its checkpoint in the next one. Upload failures retry
    // within the window up to a cap, then the pass waits for the next window; a missing account
    // token parks the pass until identity returns.
    //
    // The pass makes one request at a time and never overlaps snapshot operations. Uploads run
    // on the background lane and their results come back through a scheduler post; delayed retry
    // and jitter callbacks keep their own scheduler timers and are cancelled on Dispose.
    internal sealed class Phase2CensusPass : IDisposable
    {
        /// <summary>
        /// One-shot wrapper around a scheduler timer. Whichever of `Fire` or `Dispose` runs first
        /// sets `_finished`, removes the entry from the pass's list and disposes the timer, so the
        /// callback runs at most once and never after `Dispose`.
        /// </summary>
        private sealed class PendingDelayedCallback : IDisposable
        {
            private readonly Phase2CensusPass _pass;
            private Action _callback;
            private IDisposable _timer;
            private bool _finished;

            public PendingDelayedCallback(Phase2CensusPass pass, Action callback)
            {
                _pass = pass;
                _callback = callback;
            }

            public void SetTimer(IDisposable timer)
            {
                // The timer handle only arrives after `PostDelayed` returns. If `Fire` already ran
                // before then, or the pass was disposed meanwhile, the new handle is disposed here
                // instead of being kept alive.
                if (_finished || _pass._disposed)
                {
                    if (timer != null) timer.Dispose();
                    Dispose();
                    return;
                }
                _timer = timer;
            }

            public void Fire()
            {
                // Any second fire is ignored, including one that arrives after `Dispose`.
                if (_finished) return;
                _finished = true;
                _pass._delayed_callbacks.Remove(this);
                // The timer is cancelled and the callback reference dropped before invoking it. If
                // the callback schedules more delayed work, that work only adds fresh entries to
                // the list.
                _CancelTimer();
                Action callback = _callback;
                _callback = null;
                if (callback != null) callback();
            }

            public void Dispose()
            {
                if (_finished) return;
                _finished = true;
                // Removing the entry keeps `_delayed_callbacks` to live entries only. The pass's
                // `Dispose` depends on this: it loops until the list is empty.
                _pass._delayed_callbacks.Remove(this);
                _CancelTimer();
                _callback = null;
            }

            private void _CancelTimer()
            {
                IDisposable timer = _timer;
                _timer = null;
                if (timer != null) timer.Dispose();
            }
        }

        private readonly IPhase2CensusCatalog _catalog;
        private readonly IPhase2CensusMarkerStore _markers;
        private readonly IPhase2CheckpointStore _checkpoints;
        private readonly IPhase2FileExtractor _extractor;
        private readonly IPhase2CensusUploader _uploader;
        private readonly IPhase0CensusIdentitySource _identity_source;
        private readonly IPhase2CensusWindow _window;
        private readonly IPhase2CensusScheduler _sched;
        private readonly IPhase2CensusBackground _background;
        private readonly IPhase2CensusRandom _random;
        private readonly IPhase2CensusLogger _log;
        /// <summary>
        /// Producer of the epoch gate. `_MaybeStart` calls it only when no gate is captured, and
        /// the result stays in `_gate` until `ReleaseGateIfIdle` clears `_gate_captured`.
        /// </summary>
        private readonly Func<Phase2CensusGate> _gate_source;
        private readonly Func<string> _profile_id;
        private readonly Func<bool> _scheduling_enabled;
        private readonly Phase2CensusOptions _options;
        private Phase2PassState _state;
        private Phase2CensusGate _gate;
        private bool _gate_captured;
        private Phase2CensusIdentity _identity;
        /// <summary>
        /// Sorted track ids of the current snapshot above the resume cursor; `_next` indexes the
        /// next one to extract. Null means no snapshot is in hand, and several branches use that to
        /// choose Idle rather than Running.
        /// </summary>
        private long[] _ids;
        private int _next;
        private string _snapshot_id;
        private int _next_batch_index;
        /// <summary>
        /// Highest track id covered by the last accepted batch. It is written to the checkpoint, so
        /// a resume only snapshots ids above it.
        /// </summary>
        private long _cursor;
        private int _snapshot_track_count;
        private long _files_opened;
        private long _files_skipped;
        private long _rows_sent;
        private DateTime _started_at;
        /// <summary>
        /// Compressed payload and its SHA-256 hex, cached for the current `_pending` buffer. Both
        /// are nulled whenever a record is added, so a retry resends identical bytes while a
        /// changed buffer is re-encoded.
        /// </summary>
        private byte[] _pending_gzip;
        private string _pending_sha;
        /// <summary>
        /// Highest track id processed so far, skipped tracks included. `_OnBatchResult` copies the
        /// value captured at send time into `_cursor`.
        /// </summary>
        private long _batch_high_id;
        private bool _window_open;
        /// <summary>
        /// `_inflight` covers an extraction awaiting its callback; `_upload_inflight` covers a
        /// start, batch or complete request. `_Pump` does nothing while either is set, which keeps
        /// work to one operation at a time.
        /// </summary>
        private bool _inflight;
        private bool _upload_inflight;
        private bool _disposed;
        /// <summary>
        /// Set by a 401 on snapshot start. `_MaybeStart` refuses to plan until a window opens or
        /// the continuous-mode cooldown ends.
        /// </summary>
        private bool _start_blocked;
        private int _upload_attempts;
        /// <summary>
        /// Used only in always-open mode: the time after which `Tick` restores the attempt budget.
        /// Null means no cooldown is armed.
        /// </summary>
        private DateTime? _continuous_retry_after;
        /// <summary>
        /// The call to re-run once identity is back. Non-null means the pass is parked waiting for
        /// identity.
        /// </summary>
        private Action _missing_identity_retry;
        private bool _missing_identity_logged;
        /// <summary>
        /// Set when a Mismatch marker did not read back. The next window or cooldown end then only
        /// retries the marker write, with no snapshot work.
        /// </summary>
        private bool _pending_mismatch_marker_only;
        private int _complete_attempts;
        private Action _pending_retry;
        /// <summary>
        /// Generation stamp for backoff retries. Each delayed retry captures it, and bumping it
        /// turns any earlier delayed retry into a no-op.
        /// </summary>
        private int _retry_gen;
        /// <summary>
        /// Last skip reason logged, so a repeated Idle re-plan does not log the same reason on
        /// every tick.
        /// </summary>
        private string _last_skip_logged;
        private readonly Dictionary<string, long> _skipped_by_reason = new Dictionary<string, long>();
        private readonly List<Phase2FileRecord> _pending = new List<Phase2FileRecord>();
        private readonly List<PendingDelayedCallback> _delayed_callbacks = new List<PendingDelayedCallback>();

        public Phase2CensusPass(IPhase2CensusCatalog catalog,
            IPhase2CensusMarkerStore markers, IPhase2CheckpointStore checkpoints,
            IPhase2FileExtractor extractor,
            IPhase2CensusUploader uploader, IPhase0CensusIdentitySource identity, IPhase2CensusWindow window,
            IPhase2CensusScheduler scheduler, IPhase2CensusBackground background,
            IPhase2CensusRandom random, Phase2CensusOptions options,
            IPhase2CensusLogger log = null, Func<Phase2CensusGate> gate = null,
            Func<string> profile_id = null, Func<bool> scheduling_enabled = null)
        {
            _catalog = catalog ?? throw new ArgumentNullException(nameof(catalog));
            _markers = markers ?? throw new ArgumentNullException(nameof(markers));
            _checkpoints = checkpoints ?? throw new ArgumentNullException(nameof(checkpoints));
            _extractor = extractor ?? throw new ArgumentNullException(nameof(extractor));
            _uploader = uploader ?? throw new ArgumentNullException(nameof(uploader));
            _identity_source = identity ?? throw new ArgumentNullException(nameof(identity));
            _window = window ?? throw new ArgumentNullException(nameof(window));
            _sched = scheduler ?? throw new ArgumentNullException(nameof(scheduler));
            _background = background ?? throw new ArgumentNullException(nameof(background));
            _random = random ?? throw new ArgumentNullException(nameof(random));
            // The ten service dependencies must be non-null. Options and logger fall back to
            // defaults, the gate falls back to `Phase2CensusGate.Capture`, the profile id to null,
            // and scheduling to always enabled.
            _options = options ?? new Phase2CensusOptions();
            _log = log ?? new BasePhase2CensusLogger();
            // The lambda reads `_log` when it is called; `_log` was assigned on the line above.
            _gate_source = gate ?? (() => Phase2CensusGate.Capture(_log));
            _profile_id = profile_id ?? (() => null);
            _scheduling_enabled = scheduling_enabled ?? (() => true);
            // The cached flag is seeded from the window without starting anything. If the window
            // is already open, `OnWindowOpened` ignores the redundant edge, and the first `Tick`
            // reaches `_MaybeStart` from Idle.
            _window_open = _window.IsOpen;
            _window.Opened += OnWindowOpened;
            _window.Closed += OnWindowClosed;
        }

        public Phase2PassState State => _state;

        /// <summary>
        /// Tracks still to extract, including the record buffer not yet uploaded.
        /// </summary>
        public int QueueCount
        {
            get
            {
                // Example: 10 snapshot ids with `_next` at 4 and 3 buffered records gives 6 + 3 =
                // 9. A null snapshot counts only the buffer.
                int left = _ids == null ? 0 : _ids.Length - _next;
                if (left < 0) left = 0;
                return left + _pending.Count;
            }
        }

        /// <summary>
        /// Frees a finished pass's epoch gate so the owner can retire the pass: a pass that
        /// reached Done or Mismatch returns to Idle, and one still parked in WaitingWindow with no
        /// snapshot in hand does too. A parked snapshot keeps its pass alive and is never
        /// released. Returns whether the gate was released.
        /// </summary>
        public bool ReleaseGateIfIdle()
        {
            if (_disposed) return false;
            // Done or Mismatch is reset to Idle before release. Any state other than Idle, or
            // WaitingWindow with no snapshot, returns false and keeps the gate.
            if (_state == Phase2PassState.Done || _state == Phase2PassState.Mismatch)
                _state = Phase2PassState.Idle;
            else if (_state != Phase2PassState.Idle
                && !(_state == Phase2PassState.WaitingWindow && _ids == null))
                return false;
            // Clearing the flag makes the next `_MaybeStart` call `_gate_source` again, which may
            // yield a different epoch.
            _gate_captured = false;
            return true;
        }

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            _window.Opened -= OnWindowOpened;
            _window.Closed -= OnWindowClosed;
            // Index 0 is disposed repeatedly because each wrapper's `Dispose` removes itself from
            // the list; iterating with foreach would break on that modification.
            while (_delayed_callbacks.Count > 0)
                _delayed_callbacks[0].Dispose();
        }

        // One continuous-window retry cycle after the cooldown ends; bounds what always-on
        // mode costs against a persistently rejecting service.
        private static readonly TimeSpan ContinuousRetryCooldown = TimeSpan.FromMinutes(15);

        public void OnWindowOpened()
        {
            // Repeated Opened events are ignored because only a change of the cached flag counts
            // as an edge.
            if (_disposed || _window_open) return;
            _window_open = true;
            // Every new window grants a fresh upload-attempt budget and drops any continuous
            // cooldown; `_start_blocked` is lifted too, so a start refused with 401 is tried
            // again.
            _ResetUploadBudget();
            _start_blocked = false;
            // Cleared so the next skip reason is logged once more in this window.
            _last_skip_logged = null;
            // A parked pass retries exactly as its entry path does: the mismatch finish, the
            // identity wait, or a deferred retry reopened after close, with a fresh attempt budget.
            if (_pending_mismatch_marker_only)
            {
                _FinishEpoch(Phase2CensusMarkerStatus.Mismatch, Phase2PassState.Mismatch, true);
                return;
            }
            if (_missing_identity_retry != null)
            {
                _RetryMissingIdentity();
                return;
            }
            if (_pending_retry != null)
            {
                _ResumeDeferredRetry();
                return;
            }
            switch (_state)
            {
                case Phase2PassState.Idle:
                    _MaybeStart();
                    break;
                case Phase2PassState.WaitingWindow:
                    // WaitingWindow with no snapshot means nothing was started, for example jitter
                    // that elapsed after the window closed, so planning restarts from Idle. With
                    // ids in hand the snapshot resumes through a posted `_Pump`.
                    if (_ids == null) { _state = Phase2PassState.Idle; _MaybeStart(); break; }
                    _state = Phase2PassState.Running;
                    _sched.Post(_Pump);
                    break;
            }
        }

        public void OnWindowClosed()
        {
            if (_disposed || !_window_open) return;
            _window_open = false;
            // A pending backoff retry is invalidated by a generation bump and parked.
            // `_pending_retry` stays set, so the next open resumes it.
            if (_pending_retry != null) { _CancelRetryForWindowClose(); return; }
            // An in-flight extraction or upload is not interrupted. Its completion posts `_Pump`,
            // which sees the closed window and parks then.
            if (_state == Phase2PassState.Running && !_inflight && !_upload_inflight)
                _SetWaitingWindow();
        }

        /// <summary>
        /// Re-reads the open flag from the window, replaying any window edge the pass missed,
        /// restores the continuous-mode retry budget once its cooldown has passed, and then
        /// resumes whatever the current state allows.
        /// </summary>
        public void Tick()
        {
            if (_disposed) return;
            // Captured before reconciling, because replaying an Opened edge consumes the parked
            // identity retry itself.
            bool waiting_identity = _missing_identity_retry != null;
            bool window_resynced = _ReconcileWindow();
            // Runs after the reconcile, so a state it flips back to Idle or Running is acted on by
            // the switch below in this same tick.
            _ResumeContinuousRetryBudget();
            if (window_resynced && waiting_identity) return; // OnWindowOpened already retried.
            // The identity retry is attempted here only when no edge was replayed. It returns true
            // only when it restarted planning from Idle, which makes the switch redundant.
            if (!window_resynced && _RetryMissingIdentity()) return;
            switch (_state)
            {
                case Phase2PassState.Idle: _MaybeStart(); break;
                // Safe to call even with work in flight, since `_Pump` returns at once while an
                // extraction or upload is pending.
                case Phase2PassState.Running: _Pump(); break;
                default: break;
            }
        }

        /// <summary>
        /// Resyncs the cached open flag to the window, routing a divergence through the
        /// matching edge handler. Returns true only when the window was found open.
        /// </summary>
        private bool _ReconcileWindow()
        {
            bool open = _window.IsOpen;
            if (open == _window_open) return false;
            // A replayed close runs its handler and returns false, so `Tick` goes on to the state
            // switch.
            if (open) OnWindowOpened();
            else OnWindowClosed();
            return open;
        }

        /// <summary>
        /// Continuous mode's cooldown end: a pass parked after spending its attempt budget
        /// gets a fresh budget and one more try, after which backoff parks it for another cycle.
        /// </summary>
        private void _ResumeContinuousRetryBudget()
        {
            // A no-op unless the window is always open, a cooldown is armed, and `UtcNow` has
            // reached its deadline.
            if (!_window.IsAlwaysOpen || _continuous_retry_after == null
                || _sched.UtcNow < _continuous_retry_after.Value) return;
            _continuous_retry_after = null;
            _upload_attempts = 0;
            // Both the attempt counter and the 401 start block are lifted, giving a parked pass
            // exactly one fresh cycle.
            _start_blocked = false;
            if (_pending_mismatch_marker_only)
            {
                // A pending mismatch marker is retried alone; no snapshot work follows in this
                // call.
                _FinishEpoch(Phase2CensusMarkerStatus.Mismatch, Phase2PassState.Mismatch, true);
                return;
            }
            // The state is changed without posting `_Pump`; the `Tick` that called this acts on
            // the new state next.
            if (_state == Phase2PassState.WaitingWindow)
                _state = _ids == null ? Phase2PassState.Idle : Phase2PassState.Running;
        }

        private void _ResetUploadBudget()
        {
            _upload_attempts = 0;
            _continuous_retry_after = null;
        }

        /// <summary>
        /// Arms the continuous-mode cooldown as the exhausted attempt budget parks; a no-op
        /// for scheduled windows, where the window close is the stop.
        /// </summary>
        private void _HoldRetryBudget()
        {
            // Example: a budget exhausted in always-open mode sets the deadline to `UtcNow` plus
            // 15 minutes, and `Tick` restores the budget after that.
            if (_window.IsAlwaysOpen)
                _continuous_retry_after = _sched.UtcNow + ContinuousRetryCooldown;
        }

        private void _ParkForRetryWindow()
        {
            _HoldRetryBudget();
            _SetWaitingWindow();
        }

        internal void _SetWaitingWindow()
        {
            _state = Phase2PassState.WaitingWindow;
            // An always-open window never reopens, so WaitingWindow would last forever. When no
            // cooldown or identity park is armed, a cooldown is armed here so `Tick` eventually
            // revives the pass.
            if (_window.IsAlwaysOpen && _window_open && _continuous_retry_after == null
                && _missing_identity_retry == null)
            {
                _HoldRetryBudget();
                _log.Warning("[phase2census] continuous mode entered " + _state.ToString()
                    + " without a wake path, holding retry budget");
            }
        }

        /// <summary>
        /// Parks a pass that cannot act on a missing account token or machine id until a
        /// later tick or window finds the identity present again. Queued work and checkpoints
        /// are untouched, so nothing is lost while logged out.
        /// </summary>
        private void _ParkForMissingIdentity(Action retry, string reason)
        {
            _missing_identity_retry = retry;
            // The warning is logged once per park episode. Only a successful identity capture
            // resets the flag.
            if (!_missing_identity_logged)
            {
                _log.Warning("[phase2census] missing identity: " + reason);
                _missing_identity_logged = true;
            }
            _SetWaitingWindow();
        }

        // True when the parked identity retry restarted the pass from idle; false when nothing
        // was parked, the window is closed, or the retry resumed a snapshot in hand, so the
        // shared tick logic keeps running.
        private bool _RetryMissingIdentity()
        {
            if (!_window_open || _missing_identity_retry == null) return false;
            Action retry = _missing_identity_retry;
            _missing_identity_retry = null;
            // With no snapshot in hand, the stored retry is dropped and planning starts again from
            // Idle, which also covers a `_Resume` that parked before loading its checkpoint.
            // Otherwise the stored call, such as `_FlushBatch` or `_BeginComplete`, runs again in
            // Running.
            if (_ids == null)
            {
                _state = Phase2PassState.Idle;
                _MaybeStart();
                return true;
            }
            _state = Phase2PassState.Running;
            retry();
            return false;
        }

        private void _ClearMissingIdentityPark()
        {
            _missing_identity_retry = null;
            _missing_identity_logged = false;
        }

        private void _MaybeStart()
        {
            // Planning only runs from Idle, with scheduling enabled, not disposed, and not blocked
            // by a start 401.
            if (_disposed || _state != Phase2PassState.Idle || !_scheduling_enabled()) return;
            if (_start_blocked) return;
            // The gate is captured once and reused across windows and passes until
            // `ReleaseGateIfIdle`, so the epoch stays fixed while a snapshot is in progress.
            if (!_gate_captured)
            {
                _gate = _gate_source();
                _gate_captured = true;
            }
            Phase2RunPlan plan = _Plan(_gate);
            switch (plan.Decision)
            {
                case Phase2RunDecision.SkipDisabled:
                case Phase2RunDecision.SkipCompleted:
                    // The state stays Idle after a skip, so every `Tick` re-plans; `_LogSkip`
                    // keeps the log from repeating.
                    _LogSkip(plan.Reason);
                    break;
                case Phase2RunDecision.StartFresh:
                    _log.Info("[phase2census] " + plan.Reason);
                    _BeginJitter();
                    break;
                case Phase2RunDecision.Resume:
                    _log.Info("[phase2census] " + plan.Reason);
                    _Resume(plan.Checkpoint.Value);
                    break;
            }
        }

        private Phase2RunPlan _Plan(Phase2CensusGate gate)
        {
            // A disabled gate is planned without reading the marker or checkpoint stores.
            if (!gate.Enabled) return Phase2RunPlanner.Plan(gate, Phase2CensusMarkerState.Absent, null,
                false, default(Phase2Checkpoint), 0);
            Phase2CensusMarkerState m = _markers.Read(out Phase2CensusMarker marker);
            // When the marker already records this epoch, the planner is told there is no
            // checkpoint, so a leftover checkpoint cannot trigger a resume.
            if (m == Phase2CensusMarkerState.Present && marker != null && marker.LatestEpoch == gate.Epoch)
                return Phase2RunPlanner.Plan(gate, m, marker, false, default(Phase2Checkpoint), 0);
            // The live track count is only read when the checkpoint belongs to this epoch.
            bool has_cp = _checkpoints.TryRead(out Phase2Checkpoint cp);
            int snapshot_count = has_cp && cp.CensusEpoch == gate.Epoch
                ? _catalog.LiveLocalTrackCount() : 0;
            return Phase2RunPlanner.Plan(gate, m, marker, has_cp, cp, snapshot_count);
        }

        private void _BeginJitter()
        {
            TimeSpan max = _options.MaxStartJitter;
            // Example: a 10-minute maximum and a unit draw of 0.25 give 600000 × 0.25 = 150000 ms,
            // a 150-second delay. A zero or negative maximum gives no delay.
            TimeSpan jitter = max <= TimeSpan.Zero ? TimeSpan.Zero
                : TimeSpan.FromMilliseconds(_Unit() * max.TotalMilliseconds);
            _state = Phase2PassState.WaitingJitter;
            _log.Info("[phase2census] start jitter " + ((long)jitter.TotalSeconds).ToString()
                + "s before epoch " + _gate.Epoch.ToString());
            _PostDelayed(jitter, () =>
            {
                // The state check drops a jitter callback that is no longer current, since the
                // pass may have left WaitingJitter before the delay ended.
                if (_disposed || _state != Phase2PassState.WaitingJitter) return;
                // The jittered POST is the first request of the pass: a scheduled window
                // that already closed parks instead of starting.
                if (!_window_open)
                {
                    _log.Info("[phase2census] start jitter elapsed outside the background"
                        + " window, waiting for the next one");
                    _SetWaitingWindow();
                    return;
                }
                _DoStart();
            });
        }

        private double _Unit()
        {
            double u = _random.NextUnit();
            // Clamps the draw into [0, 1]: NaN and negatives become 0 and values above 1 become 1,
            // so jitter never exceeds `MaxStartJitter`.
            if (double.IsNaN(u) || u < 0) return 0;
            return u > 1 ? 1 : u;
        }

        private void _DoStart()
        {
            // Passes itself as the retry, so an identity park later re-enters the start path.
            if (!_CaptureIdentity(_DoStart)) return;
            _state = Phase2PassState.Starting;
            // Identity, epoch and target are copied into locals, so the background call does not
            // read fields that later steps may change.
            Phase2CensusIdentity identity = _identity;
            int epoch = _gate.Epoch;
            string target = _gate.Target;
            _RunUpload(() => _uploader.Start(identity, epoch, target), _OnStartResult);
        }

        /// <summary>
        /// The account token and the machine id are the start's only identity preconditions:
        /// the pass parks until a later tick finds both present. A logged-out machine leaves
        /// this loop holding; the pass starts for real once the user logs in.
        /// </summary>
        private bool _CaptureIdentity(Action retry)
        {
            _identity = Phase2CensusIdentity.From(_identity_source.Capture(), _profile_id());
            if (_identity.IsComplete) { _ClearMissingIdentityPark(); return true; }
            var missing = new List<string>();
            if (string.IsNullOrEmpty(_identity.Token)) missing.Add("account token");
            if (string.IsNullOrEmpty(_identity.MachineId)) missing.Add("machine id");
            // Example: with both values empty the reason reads "no account token or no machine id,
            // not starting epoch N, will retry on a later tick".
            _ParkForMissingIdentity(retry, "no " + string.Join(" or no ", missing)
                + ", not starting epoch " + _gate.Epoch.ToString()
                + ", will retry on a later tick");
            return false;
        }

        private void _OnStartResult(Phase2UploadResult r)
        {
            if (_disposed) return;
            // Acceptance also requires a non-empty snapshot id. An Accepted result without one
            // falls through to the default case and parks.
            if (r.Outcome == Phase2UploadOutcome.Accepted && !string.IsNullOrEmpty(r.SnapshotId))
            {
                _snapshot_id = r.SnapshotId;
                _started_at = _sched.UtcNow;
                _next_batch_index = 0;
                _cursor = 0;
                _files_opened = 0;
                _files_skipped = 0;
                _rows_sent = 0;
                _ResetUploadBudget();
                _complete_attempts = 0;
                _batch_high_id = 0;
                _skipped_by_reason.Clear();
                _ClearPending();
                // A fresh snapshot takes every catalog id above 0, so ids at or below 0 are never
                // censused. The count is recorded for the checkpoint.
                _ids = _Snapshot(0);
                _next = 0;
                _snapshot_track_count = _ids.Length;
                _state = Phase2PassState.Running;
                _log.Info("[phase2census] pass start: epoch " + _gate.Epoch.ToString()
                    + ", target " + _gate.Target + ", snapshot " + _snapshot_id
                    + ", " + _ids.Length.ToString() + " local tracks in batches of "
                    + _options.BatchSize.ToString());
                _sched.Post(_Pump);
                return;
            }
            switch (r.Outcome)
            {
                case Phase2UploadOutcome.Unauthorized:
                    _log.Warning("[phase2census] snapshot start refused with 401, token invalid, rotated"
                        + " or revoked; holding until the next retry window");
                    // A 401 on start returns to Idle, blocked until the next window or continuous
                    // cooldown rather than retrying in this window.
                    _state = Phase2PassState.Idle;
                    _start_blocked = true;
                    _HoldRetryBudget();
                    return;
                case Phase2UploadOutcome.Throttled:
                case Phase2UploadOutcome.Transient:
                    _upload_attempts++;
                    // Example: with `MaxUploadAttemptsPerWindow` at 3, the first two failures back
                    // off using attempt indices 0 and 1, and the third failure parks for the next
                    // window.
                    if (_upload_attempts >= _options.MaxUploadAttemptsPerWindow)
                    {
                        _log.Warning("[phase2census] snapshot start still failing after "
                            + _upload_attempts.ToString() + " attempts (status "
                            + r.StatusCode.ToString() + "), waiting for the next retry window");
                        _ParkForRetryWindow();
                        return;
                    }
                    // Retrying with `_DoStart` recaptures identity before the request is resent.
                    _ScheduleRetry(Phase2Backoff.Next(_upload_attempts - 1, r.RetryAfter), _DoStart);
                    return;
                default:
                    _log.Warning("[phase2census] snapshot start failed with status "
                        + r.StatusCode.ToString() + " (" + r.Outcome.ToString()
                        + "), waiting for the next retry window");
                    _ParkForRetryWindow();
                    return;
            }
        }

        private void _Resume(Phase2Checkpoint cp)
        {
            // The retry closure captures `cp`, so a pass parked for identity resumes the same
            // checkpoint.
            if (!_CaptureIdentity(() => _Resume(cp))) return;
            _snapshot_id = cp.SnapshotId;
            _next_batch_index = cp.NextBatchIndex;
            _cursor = cp.CursorTrackId;
            _snapshot_track_count = cp.SnapshotTrackCount;
            _files_opened = cp.FilesOpened;
            _files_skipped = cp.FilesSkipped;
            _started_at = cp.StartedAtUtc;
            _upload_attempts = 0;
            _complete_attempts = 0;
            _batch_high_id = cp.CursorTrackId;
            _skipped_by_reason.Clear();
            foreach (var kv in cp.SkippedByReason) _skipped_by_reason[kv.Key] = kv.Value;
            // Rows sent are not stored in the checkpoint, so they are derived as files opened
            // minus files skipped, clamped at 0. Example: 120 opened and 20 skipped give 100.
            _rows_sent = cp.FilesOpened - cp.FilesSkipped;
            if (_rows_sent < 0) _rows_sent = 0;
            _ClearPending();
            // The snapshot is rebuilt from the live catalog, keeping only ids above the checkpoint
            // cursor. The track count stays as recorded at snapshot start.
            _ids = _Snapshot(cp.CursorTrackId);
            _next = 0;
            _state = Phase2PassState.Running;
            _log.Info("[phase2census] pass resume: epoch " + _gate.Epoch.ToString()
                + ", snapshot " + _snapshot_id + ", batch index " + _next_batch_index.ToString()
                + ", " + _ids.Length.ToString() + " tracks above cursor " + _cursor.ToString()
                + ", " + _files_opened.ToString() + " opened and " + _files_skipped.ToString()
                + " skipped so far");
            _sched.Post(_Pump);
        }

        private long[] _Snapshot(long above)
        {
            long[] all = _catalog.SortedLocalTrackIds() ?? Array.Empty<long>();
            var list = new List<long>(all.Length);
            // Ids are filtered and re-sorted here, so `_ids` ascends whatever order the catalog
            // returns. A null catalog result yields an empty snapshot.
            foreach (long id in all) if (id > above) list.Add(id);
            long[] result = list.ToArray();
            Array.Sort(result);
            return result;
        }

        private void _Pump()
        {
            if (_disposed || _state != Phase2PassState.Running) return;
            if (_inflight || _upload_inflight) return;
            if (!_window_open)
            {
                _log.Info("[phase2census] outside the background window, waiting with "
                    + QueueCount.ToString() + " tracks left");
                _SetWaitingWindow();
                return;
            }
            // Once every id has been handed out, `_Finish` flushes any remainder or moves to
            // Complete.
            if (_next >= _ids.Length)
            {
                _Finish();
                return;
            }
            // A buffer already full, such as a batch held across a window close, is flushed before
            // any more tracks are extracted.
            if (_pending.Count >= _options.BatchSize)
            {
                _FlushBatch();
                return;
            }
            // The index and counter advance before extraction, so a throwing extractor still
            // counts the track as opened and then skipped.
            long id = _ids[_next++];
            _files_opened++;
            _inflight = true;
            try
            {
                // The callback carries the id, so `_OnExtracted` can raise `_batch_high_id` even
                // for a skipped track.
                _extractor.Extract(id, (Phase2ExtractResult result) => _OnExtracted(id, result));
            }
            catch (Exception error)
            {
                _log.Warning("[phase2census] extraction threw for track " + id.ToString()
                    + ", counting it as a skip: " + error);
                _OnExtracted(id, Phase2ExtractResult.Skip(Phase2SkipReason.OpenFailed));
            }
        }

        private void _OnExtracted(long id, Phase2ExtractResult result)
        {
            if (_disposed) return;
            // Cleared before anything else, so `_Pump` can continue after either a record or a
            // skip.
            _inflight = false;
            if (result.Skipped != null)
            {
                _files_skipped++;
                string name = Phase2SkipReasonName.Of(result.Skipped.Value);
                _skipped_by_reason.TryGetValue(name, out long n);
                _skipped_by_reason[name] = n + 1;
            }
            else
            {
                _pending.Add(result.Record);
                // The buffer changed, so any cached payload no longer matches and must be
                // re-encoded.
                _pending_gzip = null;
                _pending_sha = null;
            }
            // Skipped ids raise the high id too. The cursor after an accepted batch therefore also
            // covers the skips extracted before it, and a resume does not reopen them.
            if (id > _batch_high_id) _batch_high_id = id;
            if (_pending.Count >= _options.BatchSize)
            {
                // A full buffer found after the window closed is held and the pass parks. On the
                // next open the state returns to Running, and `_Pump` flushes the held batch.
                if (!_window_open)
                {
                    _SetWaitingWindow();
                    return;
                }
                _FlushBatch();
                return;
            }
            // The next step is posted rather than called directly, so the extraction loop yields
            // to the scheduler between tracks.
            _sched.Post(_Pump);
        }

        private void _Finish()
        {
            // A partial last batch is flushed first. Its acceptance posts `_Pump`, which reaches
            // `_Finish` again with an empty buffer and starts Complete.
            if (_pending.Count > 0)
            {
                _FlushBatch();
                return;
            }
            _BeginComplete();
        }

        private void _FlushBatch()
        {
            if (_disposed || _pending.Count == 0 || _upload_inflight) return;
            // Encoding happens once per buffer content; backoff retries of the same batch reuse
            // the cached bytes and hash.
            if (_pending_gzip == null)
            {
                var lines = new List<string>(_pending.Count);
                foreach (var record in _pending) lines.Add(Phase2CensusPayload.ToJsonLine(record));
                _pending_gzip = Phase2CensusPayload.GzipUtf8(lines);
                _pending_sha = Phase2CensusPayload.Sha256Hex(_pending_gzip);
            }
            // The token is read fresh for every batch rather than taken from `_identity`.
            if (!_CaptureUploadToken(out string account_token, () => _FlushBatch())) return;
            _upload_inflight = true;
            // Values are copied into locals for the background call. `rows` and `high` go to the
            // result handler, so acceptance applies the counts of the batch that was actually
            // sent.
            string snapshot = _snapshot_id;
            int index = _next_batch_index;
            byte[] gzip = _pending_gzip;
            string sha = _pending_sha;
            int rows = _pending.Count;
            long high = _batch_high_id;
            _RunUpload(() => _uploader.UploadBatch(account_token, snapshot, index, gzip, sha),
                r => _OnBatchResult(r, rows, high));
        }

        private void _OnBatchResult(Phase2UploadResult r, int rows, long high)
        {
            if (_disposed) return;
            _upload_inflight = false;
            if (r.IsAccepted)
            {
                // On acceptance the index and cursor advance, the attempt budget resets and the
                // buffer clears. The checkpoint is written only then, so a resume starts after
                // this batch.
                _rows_sent += rows;
                _next_batch_index++;
                _cursor = high;
                _ResetUploadBudget();
                _ClearPending();
                _WriteCheckpoint();
                _sched.Post(_Pump);
                return;
            }
            switch (r.Outcome)
            {
                case Phase2UploadOutcome.Throttled:
                case Phase2UploadOutcome.Transient:
                    _upload_attempts++;
                    if (_upload_attempts >= _options.MaxUploadAttemptsPerWindow)
                    {
                        _log.Warning("[phase2census] batch " + _next_batch_index.ToString()
                            + " still failing after " + _upload_attempts.ToString() + " attempts (status "
                            + r.StatusCode.ToString() + "), holding " + _pending.Count.ToString()
                            + " records for the next retry window");
                        _ParkForRetryWindow();
                        return;
                    }
                    _log.Warning("[phase2census] batch " + _next_batch_index.ToString()
                        + " failed with status " + r.StatusCode.ToString() + " ("
                        + r.Outcome.ToString() + "), attempt " + _upload_attempts.ToString()
                        + ", retrying");
                    _ScheduleRetry(Phase2Backoff.Next(_upload_attempts - 1, r.RetryAfter), _FlushBatch);
                    return;
                case Phase2UploadOutcome.Unauthorized:
                    _log.Warning("[phase2census] batch " + _next_batch_index.ToString()
                        + " refused with 401, token invalid, rotated or revoked; holding the batch"
                        + " until the next retry window");
                    // A 401 keeps the batch in memory and waits; it does not abandon the snapshot.
                    _ParkForRetryWindow();
                    return;
                case Phase2UploadOutcome.Forbidden:
                case Phase2UploadOutcome.Conflict:
                case Phase2UploadOutcome.TooLarge:
                case Phase2UploadOutcome.BadRequest:
                    // These outcomes end the snapshot; `_AbandonRejectedSnapshot` decides between
                    // a fresh snapshot and marking the epoch as mismatch.
                    _AbandonRejectedSnapshot(r, "batch " + _next_batch_index.ToString());
                    return;
                default:
                    _log.Warning("[phase2census] batch " + _next_batch_index.ToString()
                        + " failed with status " + r.StatusCode.ToString() + " ("
                        + r.Outcome.ToString() + "), waiting for the next retry window");
                    _ParkForRetryWindow();
                    return;
            }
        }

        private void _WriteCheckpoint()
        {
            // The checkpoint records the gate epoch. `_Plan` only reads the live track count when
            // that epoch matches the current gate.
            _checkpoints.Write(new Phase2Checkpoint(_snapshot_id, _gate.Epoch, _next_batch_index,
                _cursor, _snapshot_track_count, _files_opened, _files_skipped, _SkippedCopy(), _started_at));
        }

        private void _BeginComplete()
        {
            if (_disposed || _upload_inflight) return;
            if (!_CaptureUploadToken(out string account_token, () => _BeginComplete())) return;
            // Marked in flight before the state changes to Completing, which stops `_Pump` until
            // the result arrives.
            _upload_inflight = true;
            _state = Phase2PassState.Completing;
            string snapshot = _snapshot_id;
            // The totals are copied at request time, so the Complete request declares exactly the
            // batches and counts held at this moment.
            int batches = _next_batch_index;
            long rows = _rows_sent;
            long opened = _files_opened;
            long skipped = _files_skipped;
            IReadOnlyDictionary<string, long> reasons = _SkippedCopy();
            _RunUpload(() => _uploader.Complete(account_token, snapshot, batches, rows, opened,
                skipped, reasons), _OnCompleteResult);
        }

        /// <summary>
        /// A request cannot carry a missing token: hold at the same park the identity wait
        /// uses until the account token returns, retrying this call later with all progress
        /// intact.
        /// </summary>
        private bool _CaptureUploadToken(out string account_token, Action retry)
        {
            // Only the account token is checked here; the machine id was checked when the pass
            // started or resumed.
            account_token = _identity_source.Capture().Token;
            if (!string.IsNullOrEmpty(account_token))
            { _ClearMissingIdentityPark(); return true; }
            _ParkForMissingIdentity(retry, "no account token, holding snapshot until identity returns");
            return false;
        }

        private void _OnCompleteResult(Phase2UploadResult r)
        {
            if (_disposed) return;
            _upload_inflight = false;
            if (r.IsAccepted)
            {
                _ResetUploadBudget();
                _log.Info("[phase2census] pass end: epoch " + _gate.Epoch.ToString()
                    + ", snapshot " + _snapshot_id + ", " + _next_batch_index.ToString() + " batches, "
                    + _rows_sent.ToString() + " rows, " + _files_opened.ToString()
                    + " files opened, " + _files_skipped.ToString() + " skipped" + _SkippedBreakdown());
                // The epoch reached its conclusion, so its exhaustion counter retires and
                // a future epoch spends its own allowance.
                _checkpoints.ClearFreshAttempts();
                _FinishEpoch(Phase2CensusMarkerStatus.Completed, Phase2PassState.Done);
                return;
            }
            switch (r.Outcome)
            {
                case Phase2UploadOutcome.Conflict:
                    // 409s are counted against `MaxCompleteAttempts`, separately from the upload
                    // budget. Example: with a cap of 3, two 409s retry Complete and the third goes
                    // to `_OnCompleteMismatch`.
                    _complete_attempts++;
                    if (_complete_attempts >= _options.MaxCompleteAttempts)
                    {
                        _OnCompleteMismatch(r);
                        return;
                    }
                    _log.Warning("[phase2census] snapshot complete returned 409: declared "
                        + _next_batch_index.ToString() + " batches, service holds "
                        + (r.PresentBatches == null ? "an unreported number" : r.PresentBatches.Value.ToString())
                        + ", attempt " + _complete_attempts.ToString() + ", retrying");
                    _ScheduleRetry(Phase2Backoff.Next(_complete_attempts - 1, r.RetryAfter), _BeginComplete);
                    return;
                case Phase2UploadOutcome.Throttled:
                case Phase2UploadOutcome.Transient:
                    _upload_attempts++;
                    if (_upload_attempts >= _options.MaxUploadAttemptsPerWindow)
                    {
                        _log.Warning("[phase2census] snapshot complete still failing after "
                            + _upload_attempts.ToString() + " attempts (status "
                            + r.StatusCode.ToString() + "), waiting for the next retry window with the"
                            + " checkpoint intact");
                        // Parking leaves ids and the checkpoint in place. On reopen, `_Pump` finds
                        // no ids left and calls `_Finish`, which resends Complete.
                        _ParkForRetryWindow();
                        return;
                    }
                    _log.Warning("[phase2census] snapshot complete failed with status "
                        + r.StatusCode.ToString() + " (" + r.Outcome.ToString()
                        + "), retrying with the checkpoint intact");
                    _ScheduleRetry(Phase2Backoff.Next(_upload_attempts - 1, r.RetryAfter),
                        _BeginComplete);
                    return;
                case Phase2UploadOutcome.Unauthorized:
                    _log.Warning("[phase2census] snapshot complete refused with 401, token invalid,"
                        + " rotated or revoked; holding until the next retry window with the checkpoint"
                        + " intact");
                    _ParkForRetryWindow();
                    return;
                default:
                    // Any other rejection of Complete abandons the snapshot in the same way as a
                    // rejected batch.
                    _AbandonRejectedSnapshot(r, "snapshot complete");
                    return;
            }
        }

        // A snapshot the service refuses outright will never accept this token's uploads, so
        // re-posting batches would only burn requests. The checkpoint clears either way;
        // whether the abandoned snapshot can be replaced depends on whether this epoch still
        // has fresh attempts to spend, otherwise the epoch is marked as mismatch.
        private void _AbandonRejectedSnapshot(Phase2UploadResult r, string operation)
        {
            int epoch = _gate.Epoch;
            int attempts = _checkpoints.ReadFreshAttempts(epoch);
            int max = _options.MaxFreshSnapshotsPerEpoch;
            string detail = operation + " rejected with status " + r.StatusCode.ToString()
                + " (" + r.Outcome.ToString() + ")";
            // Example: with `MaxFreshSnapshotsPerEpoch` at 2, a stored count of 2 marks the epoch
            // as mismatch. A stored count of 1 is raised to 2, the checkpoint is cleared and the
            // pass goes Idle for a new start.
            if (attempts >= max)
            {
                _log.Warning("[phase2census] " + detail + "; " + attempts.ToString()
                    + " fresh snapshots already spent on epoch " + epoch.ToString()
                    + ", marking it as mismatch");
                _FinishEpoch(Phase2CensusMarkerStatus.Mismatch, Phase2PassState.Mismatch, true);
                return;
            }
            // The allowance persists before the next snapshot starts, so exhaustion can
            // never slip through a crash between the attempt and the count.
            _checkpoints.WriteFreshAttempts(epoch, attempts + 1);
            _log.Warning("[phase2census] " + detail + ", abandoning snapshot " + _snapshot_id
                + "; fresh attempt " + (attempts + 1).ToString() + " of " + max.ToString()
                + " starts in the next background window");
            _checkpoints.Clear();
            // Idle with no checkpoint means the next `_MaybeStart` plans from scratch for the same
            // captured epoch.
            _AbandonToIdle();
        }

        private void _OnCompleteMismatch(Phase2UploadResult r)
        {
            int epoch = _gate.Epoch;
            int declared = _next_batch_index;
            // The service may not report its batch count; the log then says so instead of showing
            // a number.
            string present = r.PresentBatches == null
                ? "an unreported number" : r.PresentBatches.Value.ToString();
            int attempts = _checkpoints.ReadFreshAttempts(epoch);
            int max = _options.MaxFreshSnapshotsPerEpoch;
            // The same allowance check as for a rejected snapshot, applied after the 409 retries
            // run out.
            if (attempts >= max)
            {
                _log.Warning("[phase2census] snapshot complete still mismatched after "
                    + _complete_attempts.ToString() + " attempts: declared " + declared.ToString()
                    + " batches, service holds " + present + "; " + attempts.ToString()
                    + " fresh snapshots already spent on epoch " + epoch.ToString()
                    + ", marking it as mismatch");
                _FinishEpoch(Phase2CensusMarkerStatus.Mismatch, Phase2PassState.Mismatch, true);
                return;
            }
            // The allowance persists before the next snapshot starts, so exhaustion can
            // never slip through a crash between the attempt and the count.
            _checkpoints.WriteFreshAttempts(epoch, attempts + 1);
            _log.Warning("[phase2census] snapshot complete still mismatched after "
                + _complete_attempts.ToString() + " attempts: declared " + declared.ToString()
                + " batches, service holds " + present + "; abandoning snapshot " + _snapshot_id
                + ", fresh attempt " + (attempts + 1).ToString() + " of " + max.ToString()
                + " starts in the next background window");
            _checkpoints.Clear();
            _AbandonToIdle();
        }

        private void _FinishEpoch(Phase2CensusMarkerStatus status, Phase2PassState final_state,
            bool retry_mismatch_marker_only = false)
        {
            int epoch = _gate.Epoch;
            // The completion is merged into the existing marker via `WithCompletion`; a missing or
            // unreadable marker starts from `Phase2CensusMarker.Empty()`.
            Phase2CensusMarker existing = _markers.Read(out Phase2CensusMarker m)
                == Phase2CensusMarkerState.Present && m != null ? m : Phase2CensusMarker.Empty();
            _markers.Write(existing.WithCompletion(epoch, _sched.UtcNow, status));
            if (!_MarkerReadsBack(epoch, status))
            {
                // When the read-back fails, a Mismatch outcome drops the snapshot so later retries
                // only rewrite the marker. A Completed outcome keeps ids and checkpoint, and the
                // reopened `_Pump` reaches `_Finish` and sends Complete again.
                if (final_state == Phase2PassState.Mismatch)
                {
                    // OR-assigned, so a flag already set by an earlier failure is never cleared
                    // here.
                    _pending_mismatch_marker_only |= retry_mismatch_marker_only;
                    _ids = null;
                    _next = 0;
                    _ClearPending();
                }
                string retry = _pending_mismatch_marker_only
                    ? "retries the mismatch marker" : "re-completes snapshot";
                _log.Warning("[phase2census] marker write FAILED at epoch " + epoch.ToString()
                    + ", keeping the checkpoint so the next background window " + retry + " "
                    + _snapshot_id);
                _ParkForRetryWindow();
                return;
            }
            // The checkpoint is cleared only after the marker has been confirmed on disk.
            _checkpoints.Clear();
            _pending_mismatch_marker_only = false;
            // Both terminal outcomes drop the snapshot, so `ReleaseGateIfIdle` and a later start
            // begin cleanly.
            if (final_state == Phase2PassState.Mismatch || final_state == Phase2PassState.Done)
            {
                _ids = null;
                _next = 0;
                _ClearPending();
            }
            _state = final_state;
        }

        // Confirms the epoch marker on disk carries this outcome before the checkpoint clears:
        // the clear is the last durable trace of the finished snapshot, and clearing after a
        // failed or unread marker write would strand the epoch with no marker, no checkpoint
        // and no path to ever complete again.
        private bool _MarkerReadsBack(int epoch, Phase2CensusMarkerStatus status)
        {
            if (_markers.Read(out Phase2CensusMarker m) != Phase2CensusMarkerState.Present
                || m == null) return false;
            if (m.LatestEpoch != epoch) return false;
            return m.StatusFor(epoch) == status;
        }

        private void _RunUpload(Func<Phase2UploadResult> call, Action<Phase2UploadResult> done)
        {
            // The call runs on the background lane, and both the result and any fault come back
            // through `_sched.Post`. A throw or cancellation becomes a Transient result with
            // status 0, so it uses the normal retry budget.
            _background.Run(() =>
            {
                Phase2UploadResult result = call();
                _sched.Post(() => done(result));
            }, (Exception error) => _sched.Post(() =>
            {
                _log.Warning("[phase2census] upload threw " + _FormatUploadFault(error)
                    + ", treating it as transient");
                done(new Phase2UploadResult(Phase2UploadOutcome.Transient, 0, null, null, null));
            }));
        }

        private static string _FormatUploadFault(Exception error)
        {
            // A null error is reported as a cancellation.
            if (error == null) return "background upload was canceled";
            // An aggregate is flattened and each inner exception is formatted, joined with " | ".
            // An aggregate with no inner exceptions is formatted as itself.
            if (!(error is AggregateException aggregate)
                || aggregate.Flatten().InnerExceptions.Count == 0)
                return _FormatException(error);
            var details = new List<string>();
            foreach (var inner in aggregate.Flatten().InnerExceptions)
                details.Add(_FormatException(inner));
            return string.Join(" | ", details);
        }

        private static string _FormatException(Exception error)
        {
            // Line breaks are replaced with spaces so each warning stays on one log line.
            string message = error.Message.Replace('\r', ' ').Replace('\n', ' ');
            return error.GetType().Name + ": " + message;
        }

        private void _ScheduleRetry(TimeSpan delay, Action retry)
        {
            // The state becomes WaitingBackoff, which `_Pump` ignores, so no new work starts while
            // a retry is pending.
            _state = Phase2PassState.WaitingBackoff;
            _pending_retry = retry;
            // The callback captures this generation. A window close or a reopen-time resume bumps
            // `_retry_gen`, and the stale callback then does nothing.
            int gen = ++_retry_gen;
            _PostDelayed(delay, () =>
            {
                if (_disposed || gen != _retry_gen) return;
                if (_pending_retry == null) return;
                // Covers a retry scheduled after the window had already closed, for example from a
                // result that arrived after the close. The retry stays pending for the next open.
                if (!_window_open)
                {
                    _SetWaitingWindow();
                    return;
                }
                Action call = _pending_retry;
                _pending_retry = null;
                _state = Phase2PassState.Running;
                call();
            });
        }

        private void _PostDelayed(TimeSpan delay, Action callback)
        {
            var pending = new PendingDelayedCallback(this, callback);
            // Registered before the timer is posted, so removal by `Fire` or `Dispose` always
            // finds the entry. If `PostDelayed` throws, the wrapper is disposed and the exception
            // rethrown.
            _delayed_callbacks.Add(pending);
            try { pending.SetTimer(_sched.PostDelayed(delay, pending.Fire)); }
            catch { pending.Dispose(); throw; }
        }

        /// <summary>
        /// A scheduled window ending closes the pass: the parked retry's delayed callback is
        /// invalidated and the pass waits, resuming the retry on the next window with the
        /// checkpoint intact.
        /// </summary>
        private void _CancelRetryForWindowClose()
        {
            // The bump orphans the delayed callback, and `_pending_retry` stays set for
            // `OnWindowOpened`.
            _retry_gen++;
            _SetWaitingWindow();
        }

        /// <summary>
        /// A window reopening with a retry parked resumes that retry at once:
        /// _ResetUploadBudget already restored the attempt budget. The delayed callback this
        /// orphans still fires later and no-ops.
        /// </summary>
        private void _ResumeDeferredRetry()
        {
            Action call = _pending_retry;
            _pending_retry = null;
            // The bump guarantees that the orphaned delayed callback no-ops even though
            // `_pending_retry` may be set again by then.
            _retry_gen++;
            _state = Phase2PassState.Running;
            call();
        }

        private void _AbandonToIdle()
        {
            // Resets only in-memory snapshot state; callers clear the checkpoint first. Counters
            // such as `_files_opened` stay as they are and are reset when the next snapshot
            // starts.
            _ids = null;
            _next = 0;
            _snapshot_id = null;
            _next_batch_index = 0;
            _cursor = 0;
            _batch_high_id = 0;
            _ResetUploadBudget();
            _complete_attempts = 0;
            _ClearPending();
            _state = Phase2PassState.Idle;
        }

        private void _ClearPending()
        {
            _pending.Clear();
            _pending_gzip = null;
            _pending_sha = null;
        }

        private void _LogSkip(string reason)
        {
            // Compared ordinally. `OnWindowOpened` resets the stored reason, so each window logs
            // its first skip again.
            if (string.Equals(_last_skip_logged, reason, StringComparison.Ordinal)) return;
            _last_skip_logged = reason;
            _log.Info("[phase2census] not starting: " + reason);
        }

        private IReadOnlyDictionary<string, long> _SkippedCopy()
        {
            // A copy, so the checkpoint and the Complete request get a fixed view while the live
            // dictionary keeps changing.
            return new Dictionary<string, long>(_skipped_by_reason);
        }

        private string _SkippedBreakdown()
        {
            // Example: two reasons counted 3 and 1 yield " (first=3, second=1)" in dictionary
            // order. An empty dictionary yields an empty string, so the end-of-pass log gets no
            // suffix.
            if (_skipped_by_reason.Count == 0) return "";
            string s = " (";
            bool first = true;
            foreach (var kv in _skipped_by_reason)
            {
                if (!first) s += ", ";
                s += kv.Key + "=" + kv.Value.ToString();
                first = false;
            }
            return s + ")";
        }
    }
}
