/*
 * Tracks when a maintenance window is open, when maintenance last ran successfully, and which
 * background operations are in progress. A five-minute timer, and any settings change, post
 * _OrchestrateTick. Each tick compares the clock with the configured window, raises WindowOpened
 * or WindowClosed when the window opens or closes, and raises ScheduledWorkTime on every tick
 * inside it. A run counts as successful once the window has been open past a threshold and the
 * last success is at least 12 hours old. That timestamp and the snooze state are kept in registry
 * entries as round-trip strings, so they survive restarts. The staleness alert snooze grows by one
 * day per snooze, up to seven, and is cleared by a newer successful run. Operations are added on
 * begin and removed on end, with removal optionally delayed by a one-second debounce timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Eldelin.Concurrency;

namespace Eldelin.Broker
{
    public class BackgroundWork : SharedObject<BackgroundWork, MiscThread>,
                                  Api.BackgroundWork
    {
        #region Private Members

        /// <summary>
        /// Supplies the Settings read for the window bounds, the ApiRoot remote clock used for
        /// local-time conversion, and the music library told about window closes and memory marks.
        /// </summary>
        private readonly State _state;
        /// <summary>
        /// Status objects handed out unchanged through the public and explicit interface properties
        /// below.
        /// </summary>
        private readonly ImportStatus _import = new ImportStatus();
        private readonly MetadataImprovementStatus _metadataimprovement = new MetadataImprovementStatus();
        private readonly ReTagExtractStatus _retagextract;
        private readonly ReIdentifyStatus _reidentify;
        private readonly AudioAnalysisStatus _audioanalysis;
        private readonly MetadataUpdateStatus _metadataupdate;
        private readonly AdditionalImageRetrievalStatus _additionalimageretrieval;
        /// <summary>
        /// The three service library sync statuses each get Initialized() and a memory-logging hook
        /// in the constructor.
        /// </summary>
        private readonly ServiceLibrarySyncStatus _tidallibrarysync = new ServiceLibrarySyncStatus();
        private readonly ServiceLibrarySyncStatus _qobuzlibrarysync = new ServiceLibrarySyncStatus();
        private readonly ServiceLibrarySyncStatus _kkboxlibrarysync = new ServiceLibrarySyncStatus();

        /// <summary>
        /// Operations currently shown to API clients; this class changes it only inside posted
        /// lambdas.
        /// </summary>
        private readonly SharedList<Api.BackgroundOperation, MiscThread> _bgoperations = new SharedList<Api.BackgroundOperation, MiscThread>();
        /// <summary>
        /// Ended operations keyed by KeyName, waiting for the debounce timer. Parking them here
        /// keeps a list observer from seeing an entry vanish and reappear when the same key ends
        /// and begins again within the delay.
        /// </summary>
        private readonly Dictionary<string, Api.BackgroundOperation> _pending_removes = new Dictionary<string, Api.BackgroundOperation>();
        /// <summary>
        /// Created only when _debounce is true and left null otherwise; only the debounced branches
        /// touch it.
        /// </summary>
        private readonly System.Threading.Timer _debounce_timer;
        /// <summary>
        /// The initializer is overwritten in the constructor from a bit, so this default does not
        /// decide debouncing.
        /// </summary>
        private readonly bool _debounce = true;

        private Bit _bit_background_work_scheduling_enabled = Bits.Get("zalsabex.broker.core.background_work_scheduling_enabled.prod");
        private Bit _bit_background_work_scheduling_past_due_days = Bits.Get("zalsabex.broker.core.background_work_scheduling_past_due_days");
        /// <summary>
        /// Passes true to GetBool as the fallback value; when this is false, every orchestration
        /// tick and settings-triggered recheck returns at once.
        /// </summary>
        public bool BackgroundWorkSchedulingEnabled => _bit_background_work_scheduling_enabled.GetBool(true);
        public int BackgroundWorkSchedulingPastDueDays => _bit_background_work_scheduling_past_due_days.GetInt(3);

        #region Orchestration State

        /// <summary>
        /// Periodic timer whose first tick comes five minutes after construction, then one every
        /// five minutes.
        /// </summary>
        private readonly System.Threading.Timer _orchestration_timer;
        /// <summary>
        /// Window state seen by the previous non-disabled tick; comparing it with the current state
        /// detects open and close transitions.
        /// </summary>
        private bool _wasInWindow;
        /// <summary>
        /// Window flag exposed through Api.BackgroundWork.IsWithinMaintenanceWindow; it stays false
        /// until the first tick or settings-triggered recheck.
        /// </summary>
        private bool _isWithinMaintenanceWindow;
        /// <summary>
        /// UTC instant the current window was seen opening, null outside a window; it drives the
        /// success threshold and the closed-window duration.
        /// </summary>
        private DateTime? _windowEntryTime;
        private DateTime? _lastSuccessfulMaintenanceRunUtc;
        /// <summary>
        /// Holds a round-trip "o" formatted timestamp, or an empty string meaning no successful run
        /// yet.
        /// </summary>
        private readonly EldelinRegistry _reg_last_successful_maintenance_run = new EldelinRegistry("Core", "last_successful_maintenance_run");

        #endregion

        #region Snooze State

        private DateTime? _snoozeUntilUtc;
        /// <summary>
        /// Number of snoozes since the last reset, kept between 0 and 7 by SnoozeAlert.
        /// </summary>
        private int _snoozeCount;
        /// <summary>
        /// Last successful run as it stood at snooze time; a later successful run is the signal
        /// that clears the snooze.
        /// </summary>
        private DateTime? _lastRunWhenSnoozedUtc;
        private readonly EldelinRegistry _reg_snooze_until = new EldelinRegistry("Core", "background_work_snooze_until");
        private readonly EldelinRegistry _reg_snooze_count = new EldelinRegistry("Core", "background_work_snooze_count");
        private readonly EldelinRegistry _reg_last_run_when_snoozed = new EldelinRegistry("Core", "background_work_last_run_when_snoozed");

        #endregion

        #endregion

        #region Orchestration Events

        /// <summary>
        /// Fires on every orchestration tick (every 5 minutes) when the server
        /// is within its maintenance window. Consumers can use this for snapshot
        /// operations like building analytics reports.
        /// </summary>
        public event Action ScheduledWorkTime;

        /// <summary>
        /// Fires once when the server transitions from outside the maintenance
        /// window to inside it.
        /// </summary>
        public event Action WindowOpened;

        /// <summary>
        /// Fires once when the server transitions from inside the maintenance
        /// window to outside of it.
        /// </summary>
        public event Action WindowClosed;

        #endregion

        #region Orchestration State Persistence

        /// <summary>
        /// Yields null for a missing or empty entry. A parse failure is logged and also yields
        /// null, so a corrupt value reads as "never ran" instead of failing construction.
        /// </summary>
        private void _LoadLastSuccessfulMaintenanceRunFromRegistry()
        {
            if (!_reg_last_successful_maintenance_run.Exists ||
                _reg_last_successful_maintenance_run.String == "")
            {
                _lastSuccessfulMaintenanceRunUtc = null;
                return;
            }

            try
            {
                // RoundtripKind keeps the DateTimeKind that the "o" string encodes, so a value
                // saved from UTC comes back as UTC.
                _lastSuccessfulMaintenanceRunUtc = DateTime.Parse(
                    _reg_last_successful_maintenance_run.String,
                    null,
                    System.Globalization.DateTimeStyles.RoundtripKind);
            }
            catch (Exception ex)
            {
                Log.WriteWarning("[bgwork] failed to parse last_successful_maintenance_run: " + ex);
                _lastSuccessfulMaintenanceRunUtc = null;
            }
        }

        /// <summary>
        /// Unlike the maintenance loader, parse failures here are swallowed without a log. Fields
        /// whose entry is missing or empty keep their default null.
        /// </summary>
        private void _LoadSnoozeStateFromRegistry()
        {
            if (_reg_snooze_until.Exists && _reg_snooze_until.String != "")
            {
                try
                {
                    _snoozeUntilUtc = DateTime.Parse(
                        _reg_snooze_until.String, null,
                        System.Globalization.DateTimeStyles.RoundtripKind);
                }
                catch { _snoozeUntilUtc = null; }
            }

            // A missing count entry means no snoozes, so it becomes 0.
            _snoozeCount = _reg_snooze_count.Exists ? _reg_snooze_count.Int : 0;

            if (_reg_last_run_when_snoozed.Exists && _reg_last_run_when_snoozed.String != "")
            {
                try
                {
                    _lastRunWhenSnoozedUtc = DateTime.Parse(
                        _reg_last_run_when_snoozed.String, null,
                        System.Globalization.DateTimeStyles.RoundtripKind);
                }
                catch { _lastRunWhenSnoozedUtc = null; }
            }
        }

        /// <summary>
        /// An empty string stands for null, matching the Exists/empty checks in the loaders.
        /// </summary>
        private void _SaveLastSuccessfulMaintenanceRunToRegistry(DateTime? value)
        {
            _reg_last_successful_maintenance_run.String = value?.ToString("o") ?? "";
        }

        /// <summary>
        /// Updates memory, persists, may clear the snooze, and raises Changed last, so listeners
        /// see the new run and the reset snooze together.
        /// </summary>
        private void _SetLastSuccessfulMaintenanceRunUtc(DateTime? value)
        {
            WriteBarrier();
            _lastSuccessfulMaintenanceRunUtc = value;
            _SaveLastSuccessfulMaintenanceRunToRegistry(value);

            // If a successful maintenance run just completed after a snooze,
            // that's the "work was done" signal - reset snooze immediately.
            if (value.HasValue && _lastRunWhenSnoozedUtc.HasValue &&
                value.Value > _lastRunWhenSnoozedUtc.Value)
            {
                _ResetSnooze();
            }

            OnChanged();
        }

        #endregion

        #region Snooze Methods

        /// <summary>
        /// Clears both the in-memory fields and their registry entries, so a restart does not bring
        /// back a stale snooze.
        /// </summary>
        private void _ResetSnooze()
        {
            _snoozeUntilUtc = null;
            _snoozeCount = 0;
            _lastRunWhenSnoozedUtc = null;
            _reg_snooze_until.String = "";
            _reg_snooze_count.Int = 0;
            _reg_last_run_when_snoozed.String = "";
            Log.WriteInfo("[bgwork] snooze reset due to new successful maintenance run");
        }

        /// <summary>
        /// Each call lengthens the snooze. The first snooze lasts 1 day from now and the third
        /// lasts 3 days. From the seventh call on, the count stays at 7 and each snooze lasts 7
        /// days until a reset.
        /// </summary>
        public void SnoozeAlert()
        {
            Post(() =>
            {
                WriteBarrier();

                // The cap of 7 bounds both the count and the snooze length.
                _snoozeCount = Math.Min(_snoozeCount + 1, 7);
                _reg_snooze_count.Int = _snoozeCount;
                _snoozeUntilUtc = RealTime.UtcNow.AddDays(_snoozeCount);

                // Debug support: bgworkaggressivenag uses minutes instead of days
                if (Zalsabex.CommandLine.Get("bgworkaggressivenag") != null)
                {
                    // This overrides the day-based value computed just above, so the same count
                    // becomes minutes.
                    _snoozeUntilUtc = RealTime.UtcNow.AddMinutes(_snoozeCount);
                }

                _reg_snooze_until.String = _snoozeUntilUtc?.ToString("o") ?? "";

                // Captures the current last run as the baseline that
                // _SetLastSuccessfulMaintenanceRunUtc compares against.
                _lastRunWhenSnoozedUtc = _lastSuccessfulMaintenanceRunUtc;
                _reg_last_run_when_snoozed.String = _lastRunWhenSnoozedUtc?.ToString("o") ?? "";

                // Report analytics
                try
                {
                    // The long cast drops the fractional part, so 2.9 days reports as 2. With no
                    // run recorded, the reported value falls back to 0.
                    long? stale_age_days = _lastSuccessfulMaintenanceRunUtc.HasValue
                        ? (long?)(RealTime.UtcNow - _lastSuccessfulMaintenanceRunUtc.Value).TotalDays
                        : null;

                    // Moves the UTC instant into the remote server's local time by adding the gap
                    // between RemoteLocalDateTime and the current UTC. If no remote clock is
                    // known, it uses this machine's local zone.
                    var snooze_until_local = _snoozeUntilUtc.HasValue
                        ? _state.ApiRoot.RemoteLocalDateTime.HasValue
                            ? _snoozeUntilUtc.Value + (_state.ApiRoot.RemoteLocalDateTime.Value - DateTime.UtcNow)
                            : _snoozeUntilUtc.Value.ToLocalTime()
                        : (DateTime?)null;

                    // Reporting sits inside try/catch so an analytics failure is only logged and
                    // does not skip the log line and Changed notification below.
                    Zalsabex.Analytics.EventManager.Instance.Report(new Zalsabex.Analytics.Event
                    {
                        Type = "core.background_work.staleness_notification.snoozed",
                        Properties = {
                            { "stale_age_days", stale_age_days ?? 0 },
                            { "snooze_count", (long)_snoozeCount },
                            { "snooze_until", snooze_until_local?.ToString("o") ?? "" },
                            { "last_successful_run", _lastSuccessfulMaintenanceRunUtc?.ToString("o") ?? "" }
                        }
                    });
                }
                catch (Exception ex)
                {
                    Log.WriteWarning($"[bgwork] failed to report snooze analytics: {ex}");
                }

                Log.WriteInfo($"[bgwork] alert snoozed for {_snoozeCount} (count={_snoozeCount})");
                OnChanged();
            });
        }

        /// <summary>
        /// Compared against the clock on every read, so the snooze lapses without any event being
        /// raised.
        /// </summary>
        public bool IsAlertSnoozed
        {
            get
            {
                DateTime? snooze_until = Read(self => self._snoozeUntilUtc);
                return snooze_until.HasValue && RealTime.UtcNow < snooze_until.Value;
            }
        }

        /// <summary>
        /// Converts with the remote clock's offset from UTC. For example, a remote clock two hours
        /// ahead turns 06:00 UTC into 08:00. Without a remote clock, it falls back to machine local
        /// time.
        /// </summary>
        public DateTime? SnoozeUntil
        {
            get
            {
                DateTime? utc = Read(self => self._snoozeUntilUtc);
                if (!utc.HasValue) return null;
                var remote = _state.ApiRoot.RemoteLocalDateTime;
                if (remote.HasValue)
                {
                    var offset = remote.Value - DateTime.UtcNow;
                    return utc.Value + offset;
                }
                return utc.Value.ToLocalTime();
            }
        }

        /// <summary>
        /// Read through the shared-object Read accessor like the other snooze fields.
        /// </summary>
        public int SnoozeCount => Read(self => self._snoozeCount);

        #endregion

        /// <summary>
        /// Same remote-offset conversion as SnoozeUntil, applied to the last successful run.
        /// </summary>
        public DateTime? LastSuccessfulMaintenanceRun
        {
            get
            {
                DateTime? utc = Read(self => self._lastSuccessfulMaintenanceRunUtc);
                if (!utc.HasValue) return null;
                var remote = _state.ApiRoot.RemoteLocalDateTime;
                if (remote.HasValue)
                {
                    var offset = remote.Value - DateTime.UtcNow;
                    return utc.Value + offset;
                }
                return utc.Value.ToLocalTime();
            }
        }

        public DateTime? LastSuccessfulMaintenanceRunUtc
        {
            get { return Read(self => self._lastSuccessfulMaintenanceRunUtc); }
        }

        #region Constructor/Destructor
        /// <summary>
        /// Persisted state is loaded before the timers and the settings subscription are created,
        /// so the first tick already sees the stored last run and snooze.
        /// </summary>
        public BackgroundWork(State state)
        {
            _state = state;
            _audioanalysis = new AudioAnalysisStatus();
            _retagextract = new ReTagExtractStatus();
            _reidentify = new ReIdentifyStatus();
            _metadataupdate = new MetadataUpdateStatus();
            _additionalimageretrieval = new AdditionalImageRetrievalStatus();

            _LoadLastSuccessfulMaintenanceRunFromRegistry();
            _LoadSnoozeStateFromRegistry();

            _tidallibrarysync.Initialized();
            _qobuzlibrarysync.Initialized();
            _kkboxlibrarysync.Initialized();

            _SetupMemoryLogging(_tidallibrarysync, "tidal");
            _SetupMemoryLogging(_qobuzlibrarysync, "qobuz");
            _SetupMemoryLogging(_kkboxlibrarysync, "kkbox");
            _SetupMemoryLogging(_metadataupdate);

            // Arms nothing yet: the timer is created with infinite due time and period, and
            // EndBackgroundOperation starts it as a one-shot.
            _debounce = Bits.Get("zalsabex.broker.core.debounce_backgroundwork_removal").GetBool(debug: true);
            if (_debounce) {
                _debounce_timer = new System.Threading.Timer((_) => {
                        Post(() => {
                            Debug.WriteInfo("[bgwork] cleaning up pending bg operation removals");
                            // Flushes every parked operation from both the pending map and the
                            // visible list in one posted batch.
                            foreach (var o in _pending_removes)
                            {
                                _pending_removes.Remove(o.Key);
                                _bgoperations.Remove(o.Value);
                            }
                        });
                    }, null, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
            }

            // Polls every 5 minutes to check window state and fire orchestration events.
            _orchestration_timer = new System.Threading.Timer(
                _ => Post(_OrchestrateTick),
                null,
                TimeSpan.FromMinutes(5),
                TimeSpan.FromMinutes(5));

            // Rechecks the window as soon as settings change, so a new window takes effect without
            // waiting up to five minutes for the timer.
            _state.Settings.Changed += _OnSettingsChanged;

            // Registered as a subscriber in the same way as external consumers, so it runs after
            // the close analytics in OnWindowClosed.
            WindowClosed += () => _state.Music?.Library?.OnMaintenanceWindowClosed();
        }

        /// <summary>
        /// The captured prev flag belongs to this status's closure. Changed events that leave
        /// IsWorking unchanged are ignored, so a false-to-true change logs
        /// "&lt;service&gt;.sync_start" once and true-to-false logs "&lt;service&gt;.sync_end"
        /// once.
        /// </summary>
        private void _SetupMemoryLogging(ServiceLibrarySyncStatus status, string service)
        {
            bool prev = false;
            status.Changed += (_) => {
                if (status.IsWorking == prev) {
                    return;
                }
                prev = status.IsWorking;
                string mark = prev ? $"{service}.sync_start" : $"{service}.sync_end";
                _state.Music?.Library?.LogMemoryReport(mark);
            };
        }

        /// <summary>
        /// Same transition filter as the sync overload, with fixed metadata update marks.
        /// </summary>
        private void _SetupMemoryLogging(MetadataUpdateStatus status)
        {
            bool prev = false;
            status.Changed += (_) => {
                if (status.IsWorking == prev) {
                    return;
                }
                prev = status.IsWorking;
                string mark = prev ? $"metadata.update_start" : $"metadata.update_end";
                _state.Music?.Library?.LogMemoryReport(mark);
            };
        }
		#endregion

        #region Orchestration Logic

        /// <summary>
        /// Applies the same scheduling-enabled gate as the timer path, then runs a tick inside the
        /// posted lambda.
        /// </summary>
        private void _OnSettingsChanged(Api.Settings settings)
        {
            Post(() =>
            {
                if (!BackgroundWorkSchedulingEnabled)
                {
                    return;
                }

                Log.WriteTrace("[bgwork] settings changed, re-checking window state");
                _OrchestrateTick();
            });
        }

        /// <summary>
        /// Runs inside posted lambdas from the timer and from settings changes. When the scheduling
        /// bit is off, it returns before touching any window state, so the last computed state
        /// stays in place.
        /// </summary>
        private void _OrchestrateTick()
        {
            if (!BackgroundWorkSchedulingEnabled)
            {
                return;
            }

            // Debug path: scheduling is disabled, so the window is permanently
            // open. Fire ScheduledWorkTime continuously so all gated operations
            // (import, reidentify, metadataimprovement, audioanalysis) run.
            if (_state.Settings.BackgroundWorkSchedulingDisabled)
            {
                // With scheduling disabled in settings, the window is treated as open permanently;
                // Changed fires only when the flag first flips.
                if (!_isWithinMaintenanceWindow)
                {
                    WriteBarrier();
                    _isWithinMaintenanceWindow = true;
                    OnChanged();
                }
                // With scheduling disabled, record a successful maintenance run
                // immediately whenever the last one is older than the staleness threshold.
                if (!_lastSuccessfulMaintenanceRunUtc.HasValue ||
                    RealTime.UtcNow - _lastSuccessfulMaintenanceRunUtc.Value >= TimeSpan.FromHours(12))
                {
                    Log.WriteInfo("[bgwork] recording successful maintenance run (scheduling disabled, work runs continuously)");
                    _SetLastSuccessfulMaintenanceRunUtc(RealTime.UtcNow);
                }
                return;
            }

            // Evaluated once per tick, so the flag, the transitions and the success check below
            // all use the same answer.
            bool in_window = IsWithinUserBackgroundUpdateTimeWindow;

            if (_isWithinMaintenanceWindow != in_window)
            {
                WriteBarrier();
                _isWithinMaintenanceWindow = in_window;
            }

            // Detect window open transition
            if (in_window && !_wasInWindow)
            {
                Log.WriteInfo("[bgwork] entering scheduled work window");
                _windowEntryTime = RealTime.UtcNow;
                OnWindowOpened();
                OnChanged();
            }
            // Detect window close transition
            else if (!in_window && _wasInWindow)
            {
                Log.WriteInfo("[bgwork] leaving scheduled work window");
                OnWindowClosed();
                _windowEntryTime = null;
                OnChanged();
            }

            // Fire scheduled work time within window
            if (in_window)
            {
                // Fires on each tick the window is open, including the tick that opened it.
                OnScheduledWorkTime();

                // Track successful runs: if > BgworkSuccessDurationMinutes have
                // elapsed in this window, mark it as a successful run.
                // This acts as a "debounce" and later determines the staleness level
                if (_windowEntryTime.HasValue)
                {
                    // For example, with the default 30 minutes and entry at 02:00, the ticks at
                    // 02:05 through 02:25 fall short, and the first tick at or after 02:30 records
                    // a run. The 12-hour staleness check then stops later ticks in the same window
                    // from recording again.
                    var elapsed = RealTime.UtcNow - _windowEntryTime.Value;
                    // The bit is read on every tick, with 30 passed as the fallback, so a changed
                    // value applies to a window that is already open.
                    var threshold_minutes = Bits.Get("zalsabex.broker.core.bgwork_success_duration_minutes").GetInt(30);
                    bool in_window_threshold = elapsed >= TimeSpan.FromMinutes(threshold_minutes);
                    bool stale_threshold =
                        !_lastSuccessfulMaintenanceRunUtc.HasValue ||
                        RealTime.UtcNow - _lastSuccessfulMaintenanceRunUtc.Value >= TimeSpan.FromHours(12);

                    if (in_window_threshold && stale_threshold)
                    {
                        Log.WriteInfo($"[bgwork] recording successful maintenance run: server has been in window for {elapsed}");
                        _SetLastSuccessfulMaintenanceRunUtc(RealTime.UtcNow);
                    }
                }
            }

            // Stored last, so the next tick compares against this tick's result.
            _wasInWindow = in_window;
        }

        protected void OnScheduledWorkTime()
        {
            // Copying the delegate to a local first means a handler removed by another thread
            // cannot turn the field null between the check and the call.
            var handler = ScheduledWorkTime;
            if (handler != null)
            {
                Log.WriteTrace("[bgwork] notifying modules: scheduled work time");
                handler();
            }
        }

        /// <summary>
        /// Subscribers run before the analytics event. The state counts as stale when no run exists
        /// or the last one is at least 7 days old, and the hours value is truncated to whole hours.
        /// </summary>
        protected void OnWindowOpened()
        {
            var handler = WindowOpened;
            if (handler != null)
            {
                Log.WriteInfo("[bgwork] notifying modules: window opened");
                handler();
            }

            // Report analytics
            var now = RealTime.UtcNow;
            long? stale_age_hours = _lastSuccessfulMaintenanceRunUtc.HasValue
                ? (long?)(now - _lastSuccessfulMaintenanceRunUtc.Value).TotalHours
                : null;

            bool is_stale_state = !_lastSuccessfulMaintenanceRunUtc.HasValue ||
                (now - _lastSuccessfulMaintenanceRunUtc.Value) >= TimeSpan.FromDays(7);

            Zalsabex.Analytics.EventManager.Instance.Report(new Zalsabex.Analytics.Event
            {
                Type = "core.background_work.maintenance_window.opened",
                Properties = {
                    { "window_start_hour", (int)_state.Settings.BackgroundWorkScheduledStart.TotalHours },
                    { "window_end_hour", (int)_state.Settings.BackgroundWorkScheduledEnd.TotalHours },
                    { "is_stale_state", is_stale_state },
                    { "last_successful_run_timestamp", _lastSuccessfulMaintenanceRunUtc?.ToString("o") ?? null },
                    { "stale_age_hours", stale_age_hours ?? null }
                }
            });
        }

        /// <summary>
        /// Analytics go first, while _windowEntryTime still holds the open instant, and subscribers
        /// run after.
        /// </summary>
        protected void OnWindowClosed()
        {
            _ReportWindowClosedAnalytics();

            var handler = WindowClosed;
            if (handler != null)
            {
                Log.WriteInfo("[bgwork] notifying modules: window closed");
                handler();
            }
        }

        private void _ReportWindowClosedAnalytics()
        {
            // Whole seconds since the window was seen opening, or 0 if no entry time was recorded.
            long actual_open_duration_seconds = _windowEntryTime.HasValue
                ? (long)(RealTime.UtcNow - _windowEntryTime.Value).TotalSeconds
                : 0;

            Zalsabex.Analytics.EventManager.Instance.Report(new Zalsabex.Analytics.Event
            {
                Type = "core.background_work.maintenance_window.closed",
                Properties = {
                    { "window_start_hour", (int)_state.Settings.BackgroundWorkScheduledStart.TotalHours },
                    { "window_end_hour", (int)_state.Settings.BackgroundWorkScheduledEnd.TotalHours },
                    { "actual_open_duration_seconds", actual_open_duration_seconds }
                }
            });
        }
		#endregion

        #region Api.BackgroundWork

        /// <summary>
        /// Raises the Changed event through the static ChangedEvent key with this instance as the
        /// argument.
        /// </summary>
        private void OnChanged()
        {
            FireEvent( ChangedEvent, h => h( this ) );
        }

        /// <summary>
        /// Uses the remote server's local time of day when known, otherwise this machine's. Both
        /// bounds are inclusive. For a 20:00 to 02:00 window, 23:00 and 01:00 are inside and 03:00
        /// is outside. When start equals end, the else branch is true at every time of day.
        /// </summary>
        public bool IsWithinUserBackgroundUpdateTimeWindow
        {
            get
            {
                if (_state.Settings.BackgroundWorkSchedulingDisabled) {
                    return true;
                }

                var time = _state.ApiRoot.RemoteLocalDateTime?.TimeOfDay ?? DateTime.Now.TimeOfDay;
                var scheduled_start = _state.Settings.BackgroundWorkScheduledStart;
                var scheduled_end = _state.Settings.BackgroundWorkScheduledEnd;

                if (scheduled_start < scheduled_end)
                {
                    // Normal daytime window (e.g. 02:00 to 04:00)
                    return scheduled_start <= time && time <= scheduled_end;
                }
                else
                {
                    // Overnight window crossing midnight (e.g. 20:00 to 02:00)
                    return time >= scheduled_start || time <= scheduled_end;
                }
            }
        }

        /// <summary>
        /// Returns true if background work should be scheduled: time_past_due is positive
        /// and the current time falls within the user's scheduled work window.
        /// </summary>
        public bool ShouldScheduleBackgroundWork(TimeSpan time_past_due)
        {
            // A zero or negative past-due span never schedules, whatever the window says.
            return time_past_due > TimeSpan.Zero && IsWithinUserBackgroundUpdateTimeWindow;
        }

        /// <summary>
        /// Concrete-typed accessors; the explicit interface members below forward to them.
        /// </summary>
        public ImportStatus Import { get { return _import; } }
        public MetadataImprovementStatus MetadataImprovement { get { return _metadataimprovement; } }
        public ReTagExtractStatus ReTagExtract { get { return _retagextract; } }
        public ReIdentifyStatus ReIdentify { get { return _reidentify; } }
        public AudioAnalysisStatus AudioAnalysis { get { return _audioanalysis; } }
        public MetadataUpdateStatus MetadataUpdate { get { return _metadataupdate; } }
        public ServiceLibrarySyncStatus TidalLibrarySync { get { return _tidallibrarysync; } }
        public ServiceLibrarySyncStatus QobuzLibrarySync { get { return _qobuzlibrarysync; } }
        public ServiceLibrarySyncStatus KKBoxLibrarySync { get { return _kkboxlibrarysync; } }
        public AdditionalImageRetrievalStatus AdditionalImageRetrieval { get { return _additionalimageretrieval; } }

        Api.ImportStatus Api.BackgroundWork.Import { get { return Import; } }
        Api.MetadataImprovementStatus Api.BackgroundWork.MetadataImprovement { get { return MetadataImprovement; } }
        Api.AdditionalImageRetrievalStatus Api.BackgroundWork.AdditionalImageRetrieval { get { return AdditionalImageRetrieval; } }
        Api.ReTagExtractStatus Api.BackgroundWork.ReTagExtract { get { return ReTagExtract; } }
        Api.ReIdentifyStatus Api.BackgroundWork.ReIdentify { get { return ReIdentify; } }
        Api.AudioAnalysisStatus Api.BackgroundWork.AudioAnalysis { get { return AudioAnalysis; } }
        Api.MetadataUpdateStatus Api.BackgroundWork.MetadataUpdate { get { return MetadataUpdate; } }
        Api.ServiceLibrarySyncStatus Api.BackgroundWork.TidalLibrarySync { get { return TidalLibrarySync; } }
        Api.ServiceLibrarySyncStatus Api.BackgroundWork.QobuzLibrarySync { get { return QobuzLibrarySync; } }
        Api.ServiceLibrarySyncStatus Api.BackgroundWork.KKBoxLibrarySync { get { return KKBoxLibrarySync; } }
        /// <summary>
        /// Hands out the live shared list rather than a snapshot.
        /// </summary>
        Api.DataList<Api.BackgroundOperation> Api.BackgroundWork.BackgroundOperations { get { return _bgoperations; } }
        /// <summary>
        /// Read through Read, unlike the public IsWithinUserBackgroundUpdateTimeWindow, which
        /// recomputes from the clock each call.
        /// </summary>
        bool Api.BackgroundWork.IsWithinMaintenanceWindow { get { return Read(self => self._isWithinMaintenanceWindow); } }
        DateTime? Api.BackgroundWork.LastSuccessfulMaintenanceRun { get { return LastSuccessfulMaintenanceRun; } }
        DateTime? Api.BackgroundWork.LastSuccessfulMaintenanceRunUtc { get { return LastSuccessfulMaintenanceRunUtc; } }
        bool Api.BackgroundWork.IsAlertSnoozed { get { return IsAlertSnoozed; } }
        DateTime? Api.BackgroundWork.SnoozeUntil { get { return SnoozeUntil; } }

        // BackgroundOperation lifecycle

        internal void EndBackgroundOperation(BackgroundOperation op)
        {
            // With debounce, the ended op is parked and its list entry stays visible. An op
            // already parked under the same key is dropped from the list immediately, so only one
            // parked op exists per key. Each call re-arms the one-second one-shot, so parked ops
            // are removed together one second after the most recent end call.
            Post(() =>
            {
                Debug.WriteInfo("[bgwork] end bg operation {0}", op.KeyName);
                if (_debounce) {
                    if (_pending_removes.TryGetValue(op.KeyName, out var prev)) {
                        _bgoperations.Remove(prev);
                        _pending_removes.Remove(op.KeyName);
                    }
                    _pending_removes.Add(op.KeyName, op);
                    _debounce_timer.Change(1000, System.Threading.Timeout.Infinite);
                } else {
                    _bgoperations.Remove(op);
                }
            });
        }

        /// <summary>
        /// The operation is built and returned at once, but it is added to the list later, inside
        /// the posted lambda. Both counts default to 0.
        /// </summary>
        internal BackgroundOperation BeginBackgroundOperation(string key, int? total_items = 0, int? completed_items = 0)
        {
            BackgroundOperation op = new BackgroundOperation(key, total_items, completed_items);
            Post(() =>
            {
                Debug.WriteInfo("[bgwork] begin bg operation {0} @ {1}/{2}", op.KeyName, completed_items, total_items);
                // Beginning a key whose previous op is still parked removes that op now instead of
                // waiting for the timer.
                if (_debounce && _pending_removes.TryGetValue(key, out var prev)) {
                    _bgoperations.Remove(prev);
                    _pending_removes.Remove(key);
                }
                _bgoperations.Add(op);
            });
            return op;
        }

        #region Snooze

        /// <summary>
        /// Explicit interface entry that forwards to the public posted SnoozeAlert.
        /// </summary>
        void Api.BackgroundWork.SnoozeAlert()
        {
            SnoozeAlert();
        }

        #endregion

        #endregion

        #region Shared Methods

        /// <summary>
        /// MemberwiseClone is shallow, so the copy shares the same status objects, list,
        /// dictionary, timers, registry handles and state reference with this instance.
        /// </summary>
        protected override BackgroundWork Copy() { return (BackgroundWork) MemberwiseClone(); }

        #endregion

        #region Change Events

        /// <summary>
        /// Subscriptions are stored through AddHandler/RemoveHandler under the ChangedEvent key,
        /// and OnChanged raises them through FireEvent.
        /// </summary>
        public event Action<Api.BackgroundWork> Changed
        {
            add    { AddHandler   (ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }

        /// <summary>
        /// Static, so one key object serves every instance's AddHandler, RemoveHandler and
        /// FireEvent calls.
        /// </summary>
        private static Event<Action<Api.BackgroundWork>> ChangedEvent = new Event < Action < Api.BackgroundWork > >();


        #endregion
    }
}
