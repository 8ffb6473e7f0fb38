/*
 * Decides when to start one phase 0 byte census pass, then starts it. Every path ends in MaybeRun,
 * which asks Phase0CensusRunGate for a plan and records the decision in _lastdecision. If the plan
 * says run, MaybeRun claims Phase0CensusInFlight for the library identity and epoch, then hands
 * off to Phase0CensusBytesPass, whose completion callback releases that claim. Three drivers can
 * call MaybeRun: ScheduledWorkTracker or a self-rearming one-shot timer, chosen once by the drive
 * mode, and the shared census-bits refresher through Phase0CensusBitsRefreshTarget. Once _started
 * is set, later calls only log, and Dispose stops every driver this instance created.
 */
using System;
using System.Threading;
using CalriRio;
using Base;
using Zalsabex.BitsManagement;
using Zalsabex.Logging;

namespace Zalsabex.Broker.Music
{
    // Runs the phase 0 byte census. It registers its own calling thread
    // with ScheduledWorkTracker, so the census pauses and resumes with the
    // broker's other background work.
    //
    // When the user disables background work scheduling outright, the
    // tracker never fires, so the census would never run at all. In that
    // one case this runs a continuous timer instead: a first tick after
    // ContinuousTimerSettleDelay and then on ContinuousTimerSlowCadence,
    // until the gate accepts and the pass starts.
    internal sealed class LibraryPhase0Census : IDisposable
    {
        private readonly CallingThread _cx;
        private readonly IPhase0CensusSchedule _schedule;
        private readonly Phase0CensusRunGate _gate;
        private readonly Phase0CensusBytesPass _pass;
        private readonly ScheduledWorkTracker _scheduler;
        private readonly IPhase0CensusLogger _log;
        private readonly Action<TimeSpan, Action> _arm;
        /// <summary>
        /// Only the production continuous-mode arm delegate assigns this; with an injected arm it
        /// stays null.
        /// </summary>
        private Timer _timer;
        private readonly IDisposable _bitsrefresh;
        private bool _isdisposed;
        /// <summary>
        /// Set once the in-flight slot is claimed and the pass is handed off, and cleared only if
        /// _pass.Run throws. It ends timer re-arming and drops the scheduler's pending count to 0.
        /// </summary>
        private bool _started;

        // Log lines for which tick arming path was taken, so a test can
        // match an exact string. See LibraryPhase0Census.SelectDriveMode.
        internal const string DriveModeScheduledLine = "[phase0census] drive mode: scheduled window (ScheduledWorkTracker)";
        internal const string DriveModeContinuousLine = "[phase0census] drive mode: continuous timer (user disabled background work scheduling)";

        // Which tick arming path the census uses, a pure function of
        // whether the user disabled background work scheduling.
        internal static Phase0CensusDriveMode SelectDriveMode(IPhase0CensusSchedule schedule)
        {
            return schedule.SchedulingDisabledByUser
                ? Phase0CensusDriveMode.ContinuousTimer
                : Phase0CensusDriveMode.ScheduledWindow;
        }

        internal static string DriveModeLine(Phase0CensusDriveMode mode)
        {
            return mode == Phase0CensusDriveMode.ContinuousTimer ? DriveModeContinuousLine : DriveModeScheduledLine;
        }

        public LibraryPhase0Census(State state, Library library) : this(state, library, new BasePhase0CensusLogger())
        {
        }

        /// <summary>
        /// Before the first MaybeRun, readers such as the refresher's Decision see LibraryLoading.
        /// </summary>
        private Phase0CensusRunDecision _lastdecision = Phase0CensusRunDecision.LibraryLoading;

        public LibraryPhase0Census(State state, Library library, IPhase0CensusLogger log)
        {
            _cx = CallingThread.Current;
            _log = log;
            var markerstore = new RegistryPhase0CensusMarkerStore();
            _schedule = new BackgroundWorkPhase0CensusSchedule(state);
            _gate = new Phase0CensusRunGate(
                _schedule,
                markerstore,
                () => library.IsInitialLoad,
                () => Phase0CensusGate.CaptureBytesCensus(_log),
                () => -1L,
                library);
            _pass = new Phase0CensusBytesPass(
                new MediaThreadPhase0CensusThread(state),
                new LibraryPhase0CensusCatalog(library),
                new BrokerPhase0CensusIdentitySource(state),
                new BitGatedPhase0StorageBackupSizeSource(
                    Phase0CensusBits.StorageBackupSizeCensusEnabled,
                    () => new StorageBackupSizeCensus(state)),
                new HttpPhase0CensusSubmission(_log),
                new Phase0CensusCompletionRecorder(markerstore, () => DateTime.UtcNow, _log),
                new ThreadPoolPhase0CensusBackground(),
                () => DateTime.UtcNow,
                _log,
                null);
            // The one shared per-thread refresher hosts this census, see
            // CensusBitsRefreshRegistry.Register.
            _bitsrefresh = CensusBitsRefreshRegistry.Register(new Phase0CensusBitsRefreshTarget(this));
            // Chosen once here, so changing the user setting later does not switch this instance's
            // mode.
            var drivemode = SelectDriveMode(_schedule);
            _log.Info(DriveModeLine(drivemode));
            if (drivemode == Phase0CensusDriveMode.ContinuousTimer)
            {
                // Each arming overwrites _timer. The previous one-shot has already fired, since
                // arming happens only here and at the end of _OnTimerTick.
                _arm = (delay, fire) => { _timer = _cx.AddOneShotTimer(delay, fire); };
                _ArmNextTick(ContinuousTimerSettleDelay);
                // Returning here leaves _scheduler null in continuous mode, which Dispose's
                // null-conditional call allows for.
                return;
            }
            // The pending-work count is 1 until the pass starts and 0 after, and MaybeRun is the
            // callback the tracker invokes.
            _scheduler = new ScheduledWorkTracker(
                _cx,
                state.BackgroundWork,
                "phase0census",
                () => state.BackgroundWork.BackgroundWorkSchedulingEnabled,
                () => _started ? 0 : 1,
                MaybeRun);
        }

        /// <summary>
        /// Takes no calling thread, makes no bits-refresh registration and no scheduler. With arm
        /// null nothing is armed, so the caller drives MaybeRun itself.
        /// </summary>
        internal LibraryPhase0Census(
            IPhase0CensusSchedule schedule,
            Phase0CensusRunGate gate,
            Phase0CensusBytesPass pass,
            IPhase0CensusLogger log,
            Action<TimeSpan, Action> arm = null)
        {
            _schedule = schedule;
            _gate = gate;
            _pass = pass;
            _log = log;
            if (arm == null) return;
            _arm = arm;
            var drivemode = SelectDriveMode(schedule);
            _log.Info(DriveModeLine(drivemode));
            if (drivemode == Phase0CensusDriveMode.ContinuousTimer)
            {
                _ArmNextTick(ContinuousTimerSettleDelay);
            }
        }

        public void Dispose()
        {
            if (_isdisposed) return;
            _isdisposed = true;
            // _isdisposed is already set, so a tick or refresh already queued returns early in
            // MaybeRun or _ArmNextTick.
            _scheduler?.Dispose();
            _bitsrefresh?.Dispose();
            _timer?.Dispose();
            _timer = null;
        }

        private void _ArmNextTick(TimeSpan delay)
        {
            // Once the pass has started or the object is disposed, the timer chain ends because
            // nothing re-arms.
            if (_isdisposed || _started) return;
            _arm(delay, _OnTimerTick);
        }

        private void _OnTimerTick()
        {
            MaybeRun();
            // Worked example: the constructor arms 1 minute; at 1 minute the gate says
            // LibraryLoading, so the next tick is 1 minute later; once it says something else,
            // such as Disabled, the next is 6 hours later; if the pass started, _ArmNextTick
            // returns.
            var delay = _lastdecision == Phase0CensusRunDecision.LibraryLoading
                ? ContinuousTimerSettleDelay
                : ContinuousTimerSlowCadence;
            _ArmNextTick(delay);
        }

        // The most recent Phase0CensusRunGate.Decide() result in either
        // drive mode, starting at LibraryLoading. The shared census-bits
        // refresher reads this via Phase0CensusBitsRefreshTarget.Decision.
        internal Phase0CensusRunDecision LastDecision { get { return _lastdecision; } }

        internal void MaybeRun()
        {
            if (_isdisposed)
            {
                _log.Info("[phase0census] not starting: scheduler is disposed");
                return;
            }
            if (_started)
            {
                _log.Info("[phase0census] not starting: pass already started");
                return;
            }
            // The decision is stored before ShouldRun is checked, so LastDecision also reflects
            // skips.
            var plan = _gate.Decide();
            _lastdecision = plan.Decision;
            if (!plan.ShouldRun)
            {
                _LogSkip(plan);
                return;
            }
            var identity = _gate.LibraryIdentity;
            int epoch = plan.Gate.Epoch;
            // The slot is static and keyed by identity and epoch. If it is already held, this
            // instance records AlreadyInFlight and retries on its next tick or scheduler call.
            if (!Phase0CensusInFlight.TryStart(identity, epoch))
            {
                _lastdecision = Phase0CensusRunDecision.AlreadyInFlight;
                _log.Info("[phase0census] skip: pass already in flight at epoch " + epoch);
                return;
            }
            // Set before Run, so a MaybeRun reached during Run returns at the _started check.
            _started = true;
            _log.Info("[phase0census] pass start epoch=" + plan.Gate.Epoch + " target=" + plan.Gate.Target + " previous_registry_epoch=" + (plan.PreviousEpoch.HasValue ? plan.PreviousEpoch.Value.ToString() : "never") + " library_track_count=" + (plan.LibraryTrackCount >= 0 ? plan.LibraryTrackCount.ToString() : "unknown"));
            // Installed before Run, so whenever the pass finishes, the in-flight slot for this
            // identity and epoch is released.
            _pass.SetCompletion(() => Phase0CensusInFlight.Complete(identity, epoch));
            try
            {
                _pass.Run(plan.Gate, plan.LibraryTrackCount);
            }
            catch (Exception e)
            {
                // Rolls back every step taken above. Clearing _started lets a later call retry,
                // clearing the completion stops it firing later, and the slot is released here
                // directly.
                _started = false;
                _pass.SetCompletion(null);
                Phase0CensusInFlight.Complete(identity, epoch);
                _log.Warning("[phase0census] pass failed to start: " + e);
            }
        }

        private void _LogSkip(Phase0CensusRunPlan plan)
        {
            // Only gate decisions log here. AlreadyInFlight is set and logged in MaybeRun itself,
            // and any decision not listed logs nothing.
            switch (plan.Decision)
            {
                case Phase0CensusRunDecision.SchedulingDisabled:
                    _log.Info("[phase0census] skip: background work scheduling is disabled");
                    break;
                case Phase0CensusRunDecision.OutsideWindow:
                    _log.Info("[phase0census] skip: outside the background work window, next opens at " + _schedule.NextWindowOpen);
                    break;
                case Phase0CensusRunDecision.LibraryLoading:
                    _log.Info("[phase0census] skip: library still loading (IsInitialLoad)");
                    break;
                case Phase0CensusRunDecision.Disabled:
                    _log.Info("[phase0census] skip: census bit off or epoch unset, enabled=" + plan.Gate.Enabled + " current_epoch=" + plan.Gate.Epoch);
                    break;
                case Phase0CensusRunDecision.AlreadyCompleted:
                    _log.Info("[phase0census] skip: already completed at epoch " + (plan.PreviousEpoch.HasValue ? plan.PreviousEpoch.Value.ToString() : "unknown") + ", current bit epoch " + plan.Gate.Epoch);
                    break;
            }
        }

        // The delay before the first continuous tick, and between ticks
        // while the library is still loading.
        internal static readonly TimeSpan ContinuousTimerSettleDelay = TimeSpan.FromMinutes(1);

        // Re-checks once this many hours after the settle delay's one-shot,
        // until the pass starts.
        internal static readonly TimeSpan ContinuousTimerSlowCadence = TimeSpan.FromHours(6);
    }
}
