/*
 * Builds the census pass over the library and the registry marker and checkpoint stores, then
 * drives it from a chain of one-shot timers on the captured calling thread. It also hands Tick to
 * a ScheduledWorkTracker. Construction runs in a fixed order: an optional reset of stored state, a
 * log of the selected drive mode, building the pass with progress-wrapped extractor and uploader,
 * registration for bits refresh, then arming the first timer. Tick holds off while the library is
 * on its initial load and turns any pass exception into a warning. Dispose tears down the tracker,
 * the refresh registration, the pass, the window and the timer.
 */
using System;
using System.Threading;

namespace Zalsabex.Broker.Music
{
    /// <summary>
    /// Drives passes from a long-running timer: we rest until <see cref="FirstTickDelay"/>, pass once, then every
    /// <see cref="TickCadence"/>. We do one pass per tick; anything incomplete waits for the next tick.
    /// </summary>
    internal sealed class LibraryPhase2Census : IDisposable
    {
        internal static readonly TimeSpan FirstTickDelay = TimeSpan.FromMinutes(5);
        internal static readonly TimeSpan TickCadence = TimeSpan.FromMinutes(15);
        /// <summary>
        /// Exactly one of these two lines is logged at construction, chosen by DriveModeLine from
        /// the schedule's user setting.
        /// </summary>
        internal const string DriveModeScheduledLine = "[phase2census] drive mode: scheduled window (ScheduledWorkTracker)";
        internal const string DriveModeContinuousLine = "[phase2census] drive mode: continuous timer (user disabled background work scheduling)";

        /// <summary>
        /// Captured once at construction; the timers, the window, the pass scheduler and the
        /// tracker are all bound to this thread.
        /// </summary>
        private readonly CallingThread _cx;
        private readonly Library _library;
        private readonly IPhase2CensusLogger _log;
        private readonly BackgroundWorkPhase2CensusWindow _window;
        private readonly Phase2CensusPass _pass;
        private readonly ScheduledWorkTracker _scheduler;
        private readonly IDisposable _bitsrefresh;
        /// <summary>
        /// Replaced on every re-arm, so only the most recent one-shot timer is held here and
        /// disposed.
        /// </summary>
        private Timer _timer;
        private bool _isdisposed;
        /// <summary>
        /// Set by the first skip during initial load, so the loading notice is logged once per
        /// loading stretch; the first tick past the check clears it.
        /// </summary>
        private bool _logged_loading;

        /// <summary>
        /// Scheduled window only while core honors scheduled work policy — when the user disabled scheduling the plain
        /// timer drive mode is used instead.
        /// </summary>
        internal static Phase2CensusDriveMode SelectDriveMode(IPhase2CensusSchedule schedule)
        {
            if (!schedule.SchedulingDisabledByUser)
                return Phase2CensusDriveMode.ScheduledWindow;
            return Phase2CensusDriveMode.ContinuousTimer;
        }

        internal static string DriveModeLine(Phase2CensusDriveMode mode)
        {
            if (mode == Phase2CensusDriveMode.ContinuousTimer)
                return DriveModeContinuousLine;
            return DriveModeScheduledLine;
        }

        internal static TimeSpan StartJitterFromCommandLine(TimeSpan fallback)
        {
            // A missing or negative value keeps the fallback; for example 3 gives a three-minute
            // cap and 0 gives a zero cap.
            int? minutes = CommandLine.GetInt("phase2censusjitterminutes");
            if (!minutes.HasValue || minutes.Value < 0)
                return fallback;
            return TimeSpan.FromMinutes(minutes.Value);
        }

        public LibraryPhase2Census(State state, Library library)
            : this(state, library, new BasePhase2CensusLogger())
        {
        }

        public LibraryPhase2Census(State state, Library library, IPhase2CensusLogger log)
        {
            _cx = CallingThread.Current;
            _library = library;
            _log = log;
            RegistryPhase2CensusMarkerStore markers = new RegistryPhase2CensusMarkerStore();
            RegistryPhase2CheckpointStore checkpoints = new RegistryPhase2CheckpointStore();
            // The reset runs before the pass is built, so the first tick already sees cleared
            // stores.
            MaybeReset(checkpoints);
            BackgroundWorkPhase2CensusSchedule schedule = new BackgroundWorkPhase2CensusSchedule(state);
            Phase2CensusDriveMode drive_mode = SelectDriveMode(schedule);
            _log.Info(DriveModeLine(drive_mode));
            _window = new BackgroundWorkPhase2CensusWindow(state, _cx, schedule);
            Phase2CensusOptions options = new Phase2CensusOptions
            {
                MaxStartJitter = StartJitterFromCommandLine(new Phase2CensusOptions().MaxStartJitter)
            };
            // The progress object exists before _pass is assigned, so the count callback checks
            // for null and reports 0 until the pass is built.
            Phase2CensusProgress progress = new Phase2CensusProgress(_log, () => _pass == null ? 0 : _pass.QueueCount);
            // The last three arguments are delegates, so the gate bits and the scheduling flag are
            // read when the pass invokes them rather than captured once here.
            _pass = new Phase2CensusPass(
                new LibraryPhase2CensusCatalog(library),
                markers,
                checkpoints,
                new ProgressPhase2FileExtractor(new LibraryPhase2FileExtractor(state, library), progress),
                new ProgressPhase2CensusUploader(new HttpPhase2CensusUploader(_log), progress),
                new BrokerPhase0CensusIdentitySource(state),
                _window,
                new CxPhase2CensusScheduler(_cx),
                new ThreadPoolPhase2CensusBackground(),
                new SystemPhase2CensusRandom(),
                options,
                _log,
                () => Phase2CensusGate.Capture(_log),
                () => null,
                () => schedule.SchedulingEnabled);
            // Registers this instance for bits refresh; the returned handle is disposed in Dispose
            // to end the registration.
            _bitsrefresh = CensusBitsRefreshRegistry.Register(new Phase2CensusBitsRefreshTarget(this));
            // The tracker calls the same Tick as the timer and reads the pass queue length as its
            // pending-work count.
            _scheduler = new ScheduledWorkTracker(_cx, state.BackgroundWork, "phase2census",
                () => state.BackgroundWork.BackgroundWorkSchedulingEnabled,
                () => _pass.QueueCount,
                Tick, null, null);
            // First run after five minutes; each later run is armed by _OnTimerTick with the
            // fifteen-minute cadence.
            _ArmNextTick(FirstTickDelay);
        }

        internal Phase2PassState PassState
        {
            // Reports Idle while the pass has not been built.
            get { return _pass == null ? Phase2PassState.Idle : _pass.State; }
        }

        internal bool ReleaseGateIfIdle()
        {
            return _pass != null && _pass.ReleaseGateIfIdle();
        }

        public void Dispose()
        {
            // Guarded so a second Dispose is a no-op; setting the flag first also stops Tick and
            // _ArmNextTick from doing more work.
            if (_isdisposed)
                return;
            _isdisposed = true;
            _scheduler?.Dispose();
            _bitsrefresh?.Dispose();
            _pass?.Dispose();
            _window?.Dispose();
            _timer?.Dispose();
            _timer = null;
        }

        private void _ArmNextTick(TimeSpan delay)
        {
            // Ends the re-arm chain once disposed, so a timer firing late does not schedule
            // another.
            if (_isdisposed)
                return;
            // A one-shot timer means the next tick is armed only after the current Tick returns,
            // so the cadence counts from the end of each run.
            _timer = _cx.AddOneShotTimer(delay, _OnTimerTick, null);
        }

        private void _OnTimerTick()
        {
            Tick();
            // Tick turns pass failures into warnings, so a failing pass does not stop the chain
            // from re-arming.
            _ArmNextTick(TickCadence);
        }

        internal void Tick()
        {
            if (_isdisposed)
                return;
            // A null library skips the loading check and lets the pass run.
            if (_library != null && _library.IsInitialLoad)
            {
                if (_logged_loading)
                    return;
                _logged_loading = true;
                _log.Info("[phase2census] skip: library still loading (IsInitialLoad)");
                return;
            }
            _logged_loading = false;
            // All exceptions are caught here, because both the timer chain and the tracker call
            // this method and should keep running after a failed pass.
            try
            {
                _pass.Tick();
            }
            catch (Exception ex)
            {
                _log.Warning("[phase2census] orchestrator tick failed: " + ex);
            }
        }

        private void MaybeReset(IPhase2CheckpointStore checkpoints)
        {
            // Runs only when the resetphase2census command-line switch is set.
            if (!CommandLine.GetBool("resetphase2census"))
                return;
            try
            {
                checkpoints.Clear();
                checkpoints.ClearFreshAttempts();
                // Deletes the marker key directly, using the store's public product and key names
                // under the default root.
                new Eldelin.EldelinRegistry(RegistryPhase2CensusMarkerStore.RegistryProduct, RegistryPhase2CensusMarkerStore.RegistryKey).Delete();
                _log.Info("[phase2census] reset: marker, checkpoint and retry allowance cleared");
            }
            catch (Exception ex)
            {
                // Any step may have completed before the failure, so the reset can be partial.
                _log.Warning("[phase2census] reset failed, the marker or checkpoint may still be present: " + ex);
            }
        }
    }
}
