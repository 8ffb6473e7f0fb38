namespace Zalsabex.Broker.Music {
    using System;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;

    /// <summary>
    /// Keeps the once-a-year Year In Sound upload alive inside the broker: arms a randomized delay on an
    /// existing scheduler, so uploads do not begin the moment the library becomes ready.
    /// </summary>
    /// <remarks>
    /// Invariants:
    /// - Single dispatch context: schedulers post every callback to one owner, and the uploader invokes the
    ///   read-side callbacks there, so no state needs locks.
    /// - No work runs before the library read consumer is ready.
    /// - The due time lives in the store and survives restarts: a restart resumes toward it.
    /// </remarks>
    internal sealed class YearInSoundScheduler : IDisposable {
        /// <summary>Longest single wait, so an activation is noticed promptly without one timer per marker.</summary>
        static readonly TimeSpan MaxWake = TimeSpan.FromHours(1);

        /// <summary>Delay before a queued upload is retried while another run is in progress.</summary>
        static readonly TimeSpan BusyRetry = TimeSpan.FromMinutes(5);

        /// <summary>Delay before a skipped upload is retried while the library reads is still catching up.</summary>
        static readonly TimeSpan NotReadyRetry = TimeSpan.FromMinutes(1);

        /// <summary>Ceiling for failure retries, which otherwise double up from <c>FailureRetry</c>.</summary>
        static readonly TimeSpan MaxFailureRetry = TimeSpan.FromHours(24);

        readonly IPhase2CensusScheduler _scheduler;
        readonly IPhase2CensusRandom _random;
        readonly YearInSoundUploader _uploader;
        readonly IYearInSoundStore _store;
        readonly IPhase2CensusLogger _log;
        readonly YearInSoundOptions _options;
        readonly Func<bool> _is_ready;
        readonly string _dump_directory;
        readonly bool _skip_delays;
        readonly Func<string> _server;
        IDisposable? _server_timer;
        string? _attempt_server;
        IDisposable? _upload_timer;
        IDisposable? _checkin_timer;
        string? _pending_reason;
        bool _busy;
        bool _disposed;
        int _failures;

        public YearInSoundScheduler(
            IPhase2CensusScheduler scheduler,
            IPhase2CensusRandom random,
            YearInSoundUploader uploader,
            IYearInSoundStore store,
            IPhase2CensusLogger log,
            YearInSoundOptions options,
            Func<bool> is_ready,
            string dump_directory,
            bool skip_delays,
            Func<string>? server = null) {
            _scheduler = scheduler;
            _random = random;
            _uploader = uploader;
            _store = store;
            _log = log;
            _options = options;
            _is_ready = is_ready;
            _dump_directory = dump_directory;
            _skip_delays = skip_delays;
            _server = server ?? YearInSoundBits.ReadServer;
        }

        /// <summary>
        /// Starts the yearly loop, or the one-shot dump when a dump directory is configured. Call on the
        /// scheduler's thread, after the library read consumer exists.
        /// </summary>
        public void Start() {
            if (!String.IsNullOrEmpty(_dump_directory)) {
                _log.Info("[yearinsound] dump mode, writing to " + _dump_directory + " and sending nothing");
                // Dump mode arms only this one timer; no check-in runs and no upload is sent, so
                // the yearly loop never starts in this process.
                _upload_timer = _scheduler.PostDelayed(
                    _skip_delays ? TimeSpan.Zero : _options.DumpDelay,
                    _OnDump);
                return;
            }

            // Upload and check-in are armed independently; both share _busy, so only one uploader
            // run is ever in flight.
            _ArmUpload(startup: true);
            _checkin_timer = _scheduler.PostDelayed(_StartupDelay(), _OnCheckinTimer);
        }

        public void Dispose() {
            if (_disposed) {
                return;
            }

            _disposed = true;
            _uploader.Cancel();
            _upload_timer?.Dispose();
            _checkin_timer?.Dispose();
            _server_timer?.Dispose();
        }

        /// <summary>Random restart delay inside [Min, Max), or zero when delays are skipped.</summary>
        TimeSpan _StartupDelay() {
            if (_skip_delays) {
                return TimeSpan.Zero;
            }

            // Assumes Max is not below Min; NextUnit scales the span, e.g. Min 10 min, Max 70 min
            // and 0.5 give 40 minutes.
            var span = _options.MaxStartupDelay - _options.MinStartupDelay;
            return _options.MinStartupDelay + TimeSpan.FromTicks((long)(span.Ticks * _random.NextUnit()));
        }

        DateTime? _ReadDue() {
            try {
                return _store.NextDueUtc;
            }
            catch (Exception ex) {
                _log.Warning("[yearinsound] could not read the due time: " + ex.Message);
                return null;
            }
        }

        /// <summary>Arms the next upload around the persisted due time: a startup delay when behind it (a fresh
        /// install, or one that slept through it), otherwise a wait that sleeps in bounded hops so a changed
        /// activation is acted on promptly.</summary>
        void _ArmUpload(bool startup) {
            var due = _ReadDue();
            var now = _scheduler.UtcNow;
            TimeSpan delay;
            // A missing or past due time means the upload is due now; at startup the random delay
            // spreads restarts, afterwards a short retry is enough.
            if (!due.HasValue || due.Value <= now) {
                delay = startup ? _StartupDelay() : NotReadyRetry;
            }
            else {
                var remaining = due.Value - now;
                // Capping at MaxWake means a due time 3 days out costs about 72 hourly wake-ups,
                // each re-reading the store.
                delay = remaining > MaxWake ? MaxWake : remaining;
            }

            _ArmUploadAfter(delay);
        }

        void _ArmUploadAfter(TimeSpan delay) {
            if (_disposed) {
                return;
            }

            // Disposing the old timer keeps at most one upload timer armed, so re-arming from
            // several paths never doubles a run.
            _upload_timer?.Dispose();
            _upload_timer = _scheduler.PostDelayed(delay, _OnUploadTimer);
        }

        void _OnUploadTimer() {
            _upload_timer = null;
            if (_disposed) {
                return;
            }

            // Readiness is checked before _busy so a not-ready library always gets the shorter
            // one-minute retry.
            if (!_is_ready()) {
                _ArmUploadAfter(NotReadyRetry);
                return;
            }

            if (_busy) {
                _ArmUploadAfter(BusyRetry);
                return;
            }

            // A parked timer is not trusted to fire at the moment it was armed: the persisted due time is
            // re-read here and the timer re-armed rather than running early.
            var due = _ReadDue();
            if (due.HasValue && due.Value > _scheduler.UtcNow) {
                _ArmUpload(startup: false);
                return;
            }

            // The server watch only matters between failures; a new attempt replaces it and
            // records which server it used.
            _server_timer?.Dispose();
            _server_timer = null;
            _attempt_server = _server();
            _busy = true;
            // _pending_reason carries a schedule change from check-in into the next upload and is
            // cleared only on Completed.
            _Observe(_uploader.RunUpload(_pending_reason, _attempt_server), _OnUploadDone);
        }

        void _OnUploadDone(YearInSoundRunResult result) {
            _busy = false;
            switch (result.Status) {
                case YearInSoundRunStatus.Completed:
                    // Any non-failure outcome resets the backoff so the next failure starts again
                    // from the base retry.
                    _failures = 0;
                    _pending_reason = null;
                    _ArmUpload(startup: false);
                    break;
                case YearInSoundRunStatus.NotYet:
                    _failures = 0;
                    _ArmUpload(startup: false);
                    break;
                case YearInSoundRunStatus.Off:
                    _failures = 0;
                    _ArmUploadAfter(_options.BitRecheck);
                    break;
                case YearInSoundRunStatus.Rejected:
                    // Rejected and Failed both back off exponentially, but a server change seen by
                    // the watch short-circuits the wait.
                    _WatchServer();
                    _ArmUploadAfter(_FailureWait(_options.RejectedRetry));
                    break;
                case YearInSoundRunStatus.Failed:
                    _WatchServer();
                    _ArmUploadAfter(_FailureWait(_options.FailureRetry));
                    break;
                default:
                    // Unknown statuses retry at the base interval without touching the failure
                    // count.
                    _ArmUploadAfter(_options.FailureRetry);
                    break;
            }
        }

        /// <summary>Failure retries may be up to a day away, so the server is read again on a short cadence
        /// and a changed server is tried at once.</summary>
        void _WatchServer() {
            _server_timer?.Dispose();
            _server_timer = _scheduler.PostDelayed(NotReadyRetry, _OnServerTimer);
        }

        void _OnServerTimer() {
            _server_timer = null;
            if (_disposed) {
                return;
            }

            // Comparing against the server used by the last attempt; a change resets backoff and
            // retries immediately.
            if (_server() != _attempt_server) {
                _failures = 0;
                _ArmUploadAfter(TimeSpan.Zero);
                return;
            }

            _WatchServer();
        }

        TimeSpan _FailureWait(TimeSpan retry) {
            _failures++;
            // Doubles per consecutive failure, with the shift capped at 10 to keep the tick value
            // from overflowing: a 15 minute base gives 15, 30, 60 minutes, then the 24 hour
            // ceiling wins.
            var wait = TimeSpan.FromTicks(retry.Ticks << Math.Min(_failures - 1, 10));
            return wait < MaxFailureRetry ? wait : MaxFailureRetry;
        }

        void _OnCheckinTimer() {
            _checkin_timer = null;
            if (_disposed) {
                return;
            }

            if (!_is_ready()) {
                _ArmCheckin(NotReadyRetry);
                return;
            }

            if (_busy) {
                _ArmCheckin(BusyRetry);
                return;
            }

            _busy = true;
            _Observe(_uploader.RunCheckin(), _OnCheckinDone);
        }

        void _OnCheckinDone(YearInSoundRunResult result) {
            _busy = false;
            switch (result.Status) {
                case YearInSoundRunStatus.Completed:
                    // The server may name the next check-in instant; otherwise the default cadence
                    // is used.
                    var wait = result.NextCheckinAfterUtc.HasValue
                        ? result.NextCheckinAfterUtc.Value - _scheduler.UtcNow
                        : _options.CheckinCadence;
                    if (wait <= TimeSpan.Zero) {
                        wait = MaxWake; // due already: ask again within the hour
                    }
                    // The wait is held between one minute and the cadence, so a far-off server
                    // hint never delays the next check-in past one cadence.
                    _ArmCheckin(_Clamp(wait, TimeSpan.FromMinutes(1), _options.CheckinCadence));
                    if (result.ScheduleChanged) {
                        // The account's settings changed. Queue an upload for the target the server returned.
                        _pending_reason = result.NextUploadReason;
                        _ArmUpload(startup: false);
                    }
                    break;
                case YearInSoundRunStatus.Off:
                    _ArmCheckin(_options.BitRecheck);
                    break;
                default: // transport failure: keep the cadence and ask later
                    _ArmCheckin(_options.CheckinCadence);
                    break;
            }
        }

        static TimeSpan _Clamp(TimeSpan value, TimeSpan min, TimeSpan max) {
            if (value < min) {
                return min;
            }

            return value > max ? max : value;
        }

        void _ArmCheckin(TimeSpan delay) {
            if (_disposed) {
                return;
            }

            _checkin_timer?.Dispose();
            _checkin_timer = _scheduler.PostDelayed(delay, _OnCheckinTimer);
        }

        void _OnDump() {
            // The dump reuses the upload timer slot so Dispose cancels it the same way.
            _upload_timer = null;
            if (_disposed) {
                return;
            }

            // The dump reads the same profile databases the upload does, so it waits for the same state
            if (!_is_ready()) {
                _upload_timer = _scheduler.PostDelayed(NotReadyRetry, _OnDump);
                return;
            }

            // Fire and forget: the dump runs once.
            _uploader.RunDump(_dump_directory);
        }

        /// <summary>Marshals a task's completion back onto the owner thread and hands it the result.</summary>
        void _Observe(Task<YearInSoundRunResult> task, Action<YearInSoundRunResult> done) {
            // The continuation runs on a pool thread; posting back keeps every state change on the
            // owner, preserving the no-lock invariant.
            _ = task.ContinueWith(t => _scheduler.Post(() => {
                if (_disposed) {
                    return;
                }

                // A faulted or cancelled task becomes a Failed result so backoff and the server
                // watch still apply.
                if (t.IsFaulted || t.IsCanceled) {
                    // Unexpected: the uploader catches its own exceptions into a status.
                    _log.Warning("[yearinsound] run failed: " + t.Exception?.Flatten().Message);
                    done(new YearInSoundRunResult(YearInSoundRunStatus.Failed, null, false, null, null));
                    return;
                }

                // Safe to read Result here: the task has completed and is neither faulted nor
                // cancelled.
                done(t.Result);
            }));
        }
    }
}
