using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Zalsabex.BitsManagement;

namespace Zalsabex.Broker.Music
{
    // A one-shot, cancellable timer on cx.
    internal sealed class MusicCensusOneShotTimer : System.IDisposable
    {
        /// <summary>
        /// The owner holds the timer so that Dispose can cancel it even when it has not fired yet.
        /// </summary>
        private readonly CallingThread.TimerOwner _owner = new CallingThread.TimerOwner();

        public MusicCensusOneShotTimer(Zalsabex.CallingThread cx, TimeSpan delay, System.Action fire)
        {
            _owner.TrySetTimer(() => cx.AddOneShotTimer(delay, fire));
        }

        public void Dispose()
        {
            _owner.DisposeAndCancel();
        }
    }

    // Where the shared census-bits refresher writes its lines.
    internal interface ICensusBitsRefreshLogger
    {
        void Info(string message);
        void Warning(string message);
    }

    internal sealed class BaseCensusBitsRefreshLogger : ICensusBitsRefreshLogger
    {
        public void Info(string message)
        {
            Base.Log.WriteInfo(message);
        }

        public void Warning(string message)
        {
            Base.Log.WriteWarning(message);
        }
    }

    // Brings the bit values up to date before the refresher reads them.
    internal interface ICensusBitsUpdater
    {
        // Calls done once the refresh has finished, however it went.
        void Refresh(System.Action done);
    }

    // A census the shared refresher re-evaluates when its bits change: Name labels its log lines,
    // Decision is read before and after ReEvaluate to log a change.
    internal interface ICensusBitsRefreshTarget
    {
        string Name { get; }
        string Decision { get; }
        void ReEvaluate();
    }

    // Updates Bits in the background, then posts done back onto cx.
    internal sealed class GlobalCensusBitsUpdater : ICensusBitsUpdater
    {
        private readonly Zalsabex.CallingThread _cx;
        private readonly ICensusBitsRefreshLogger _log;

        public GlobalCensusBitsUpdater(Zalsabex.CallingThread cx, ICensusBitsRefreshLogger log)
        {
            _cx = cx;
            _log = log;
        }

        public void Refresh(System.Action done)
        {
            var cx = _cx;
            var log = _log;
            Task.Run(async () =>
            {
                try
                {
                    // Any exception from the update is only logged, and done still runs below, so
                    // the refresher always re-arms.
                    await Zalsabex.BitsManagement.Bits.Update();
                }
                catch (System.Exception e)
                {
                    log.Warning("[censusbits] refresh failed, the passes keep the values they already had: " + e);
                }
                try
                {
                    // done is posted back onto cx so that the targets re-evaluate on their own
                    // thread rather than on the thread pool.
                    cx.Post(done);
                }
                catch (System.Exception e)
                {
                    log.Warning("[censusbits] could not post the re-evaluation back onto the library thread: " + e);
                }
            });
        }
    }

    // A snapshot of the census bit values, logged once per refresh.
    internal readonly struct CensusBitValues
    {
        public bool Phase0BytesEnabled { get; }

        public bool Phase0StorageEnabled { get; }

        public int Phase0Epoch { get; }
        public bool Phase2Enabled { get; }
        public int Phase2Epoch { get; }

        public CensusBitValues(
            bool phase0_bytes_enabled,
            bool phase0_storage_enabled,
            int phase0_epoch,
            bool phase2_enabled,
            int phase2_epoch)
        {
            Phase0BytesEnabled = phase0_bytes_enabled;
            Phase0StorageEnabled = phase0_storage_enabled;
            Phase0Epoch = phase0_epoch;
            Phase2Enabled = phase2_enabled;
            Phase2Epoch = phase2_epoch;
        }

        public static CensusBitValues Read()
        {
            var bytesgate = Phase0CensusGate.CaptureBytesCensus();
            var storagegate = Phase0CensusGate.CaptureStorageBackupSizeCensus();
            var phase2 = Phase2CensusGate.Capture();
            return new CensusBitValues(
                bytesgate.Enabled,
                storagegate.Enabled,
                bytesgate.Epoch,
                phase2.Enabled,
                phase2.Epoch);
        }

        public override string ToString()
        {
            return "phase0_bytes_enabled=" + Phase0BytesEnabled +
                " phase0_storage_enabled=" + Phase0StorageEnabled +
                " phase0_epoch=" + Phase0Epoch +
                " phase2_enabled=" + Phase2Enabled +
                " phase2_epoch=" + Phase2Epoch;
        }
    }

    // Exposes LibraryPhase0Census to the shared refresher. Its Decision
    // is LibraryPhase0Census.LastDecision, and ReEvaluate runs
    // LibraryPhase0Census.MaybeRun.
    internal sealed class Phase0CensusBitsRefreshTarget : ICensusBitsRefreshTarget
    {
        private readonly LibraryPhase0Census _census;

        public Phase0CensusBitsRefreshTarget(LibraryPhase0Census census)
        {
            _census = census;
        }

        public string Name { get { return "phase0census"; } }
        public string Decision { get { return _census.LastDecision.ToString(); } }
        public void ReEvaluate() { _census.MaybeRun(); }
    }

    // Same shape as Phase0CensusBitsRefreshTarget, but for
    // LibraryPhase2Census instead of LibraryPhase0Census.
    internal sealed class Phase2CensusBitsRefreshTarget : ICensusBitsRefreshTarget
    {
        private readonly LibraryPhase2Census _census;

        public Phase2CensusBitsRefreshTarget(LibraryPhase2Census census)
        {
            _census = census;
        }

        public string Name { get { return "phase2census"; } }
        public string Decision { get { return _census.PassState.ToString(); } }

        // Releases an idle gate before ticking.
        public void ReEvaluate() { _census.ReleaseGateIfIdle(); _census.Tick(); }
    }

    // One shared refresher for this calling thread's census bit changes,
    // hosting any number of ICensusBitsRefreshTargets. A target that
    // throws while re-evaluating is logged and skipped.
    internal sealed class MusicCensusBitsRefresh : System.IDisposable
    {
        // The refresher reads the bits and re-evaluates its targets once
        // per interval.
        internal static readonly TimeSpan RefreshInterval = TimeSpan.FromHours(24);

        private readonly Func<TimeSpan, System.Action, System.IDisposable> _arm;
        private readonly ICensusBitsUpdater _updater;
        private readonly Func<CensusBitValues> _read;
        private readonly ICensusBitsRefreshLogger _log;
        private System.IDisposable _timer;
        private bool _isdisposed;
        private readonly object _targetslock = new object();
        private readonly List<ICensusBitsRefreshTarget> _targets = new List<ICensusBitsRefreshTarget>();

        public MusicCensusBitsRefresh(
            Func<TimeSpan, System.Action, System.IDisposable> arm,
            ICensusBitsUpdater updater,
            Func<CensusBitValues> read,
            ICensusBitsRefreshLogger log,
            params ICensusBitsRefreshTarget[] targets)
        {
            _arm = arm;
            _updater = updater;
            _read = read;
            _log = log;
            if (targets != null)
            {
                foreach (var target in targets)
                {
                    AddTarget(target);
                }
            }
            // The first readout comes one full interval (24 hours) after construction, not
            // immediately.
            _ArmNext();
        }

        public MusicCensusBitsRefresh(
            Zalsabex.CallingThread cx,
            ICensusBitsRefreshLogger log,
            params ICensusBitsRefreshTarget[] targets)
            : this(
                (delay, fire) => new MusicCensusOneShotTimer(cx, delay, fire),
                new GlobalCensusBitsUpdater(cx, log),
                CensusBitValues.Read,
                log,
                targets)
        {
        }

        public void Dispose()
        {
            if (_isdisposed)
            {
                return;
            }
            _isdisposed = true;
            _CancelTimer();
        }

        // Registers target to be re-evaluated on the next refresh readout,
        // see CensusBitsRefreshRegistry.Register for why this is the usual
        // caller rather than constructing a target list up front.
        internal void AddTarget(ICensusBitsRefreshTarget target)
        {
            if (target == null)
            {
                return;
            }
            lock (_targetslock)
            {
                // Duplicates are kept; each Add needs a matching Remove.
                _targets.Add(target);
            }
        }

        // Removes one registration of target. Returns how many targets
        // remain - CensusBitsRefreshRegistry disposes an otherwise-empty
        // refresher on its last removal rather than leaving its timer
        // running with nothing left to deliver to.
        internal int RemoveTarget(ICensusBitsRefreshTarget target)
        {
            lock (_targetslock)
            {
                // Removes only the first matching entry, so a target added twice stays registered
                // until it is removed twice.
                _targets.Remove(target);
                return _targets.Count;
            }
        }

        // A snapshot read, so a target can itself re-register from inside
        // its own ReEvaluate without mutating the list being iterated.
        private ICensusBitsRefreshTarget[] _Targets()
        {
            lock (_targetslock)
            {
                return _targets.ToArray();
            }
        }

        private void _ArmNext()
        {
            if (_isdisposed)
            {
                return;
            }
            // Should really never happen, _OnTimer always clears its own
            // reference first thing. Kept rather than trusting that, since
            // arming two timers here silently is the bug this whole object
            // exists to avoid.
            _CancelTimer();
            _timer = _arm(RefreshInterval, _OnTimer);
        }

        private void _OnTimer()
        {
            // Spent, so this drops the reference.
            _CancelTimer();
            // Checked after the cancel so that a tick arriving after Dispose does not start an
            // update.
            if (_isdisposed)
            {
                return;
            }
            _updater.Refresh(_AfterRefresh);
        }

        private void _CancelTimer()
        {
            // The field is cleared before Dispose is called so that re-entry from the timer's
            // Dispose finds it already gone.
            var timer = _timer;
            _timer = null;
            if (timer != null)
            {
                timer.Dispose();
            }
        }

        private void _AfterRefresh()
        {
            // Runs on the updater's continuation, so this dispose may have
            // raced it, and a finished refresher has no business logging
            // into an application being torn down.
            if (_isdisposed)
            {
                return;
            }
            try
            {
                // One line per refresh, deliberately not filtered against
                // the previous one.
                _log.Info("[censusbits] refresh: " + _read());

                foreach (var target in _Targets())
                {
                    // Decision is read before and after so that only actual changes get a log
                    // line; a target that throws skips the comparison.
                    var decision = target.Decision;
                    try
                    {
                        target.ReEvaluate();
                    }
                    catch (System.Exception e)
                    {
                        _log.Warning("[censusbits] " + target.Name + " re-evaluation threw: " + e);
                        continue;
                    }
                    var after = target.Decision;
                    if (decision != after)
                    {
                        _log.Info("[censusbits] " + target.Name + " decision changed: " + decision + " -> " + after);
                    }
                }
            }
            finally
            {
                // Re-arms in finally so that an exception from _read or the logger does not stop
                // future refreshes; _ArmNext itself does nothing once disposed.
                _ArmNext();
            }
        }
    }

    // One MusicCensusBitsRefresh per calling thread, shared by any number
    // of targets and disposed once its last target unregisters. Keyed on
    // the CallingThread instance itself.
    internal static class CensusBitsRefreshRegistry
    {
        private static readonly object _lock = new object();
        private static readonly Dictionary<CallingThread, MusicCensusBitsRefresh> _bythread =
            new Dictionary<CallingThread, MusicCensusBitsRefresh>();

        // Factory can be replaced, so a test can install its own refresher.
        internal static readonly Func<CallingThread, MusicCensusBitsRefresh> DefaultFactory =
            cx => new MusicCensusBitsRefresh(cx, new BaseCensusBitsRefreshLogger());

        /// <summary>
        /// The factory is only consulted when a thread first registers; existing refreshers are not
        /// replaced.
        /// </summary>
        internal static Func<CallingThread, MusicCensusBitsRefresh> Factory = DefaultFactory;

         internal static int LiveRefreshCount
        {
            get
            {
                lock (_lock)
                {
                    return _bythread.Count;
                }
            }
        }

        public static System.IDisposable Register(ICensusBitsRefreshTarget target)
        {
            // A null target returns a registration whose Dispose does nothing, so callers can
            // always dispose the result.
            if (target == null)
            {
                return new Registration(null, null);
            }
            // Keyed on the registering thread, so a census must register from the thread its
            // refresher should post back to.
            var cx = CallingThread.Current;
            lock (_lock)
            {
                MusicCensusBitsRefresh refreshlocal;
                if (!_bythread.TryGetValue(cx, out refreshlocal))
                {
                    // Created under the lock so that two registrations on the same thread cannot
                    // each create a refresher with its own timer.
                    refreshlocal = Factory(cx);
                    _bythread[cx] = refreshlocal;
                }
                refreshlocal.AddTarget(target);
                return new Registration(cx, target);
            }
        }

        // Registration.Dispose's entire locked body, disposing the shared
        // refresher off _bythread as well once its last target is gone -
        // otherwise a refresher with nothing left to deliver to keeps
        // its own timer arming for the rest of the application's lifetime.
        private static void _Unregister(CallingThread cx, ICensusBitsRefreshTarget target)
        {
            lock (_lock)
            {
                MusicCensusBitsRefresh refreshlocal;
                if (!_bythread.TryGetValue(cx, out refreshlocal))
                {
                    return;
                }
                // Any remaining count, including duplicates of this target, keeps the refresher
                // alive.
                if (refreshlocal.RemoveTarget(target) > 0)
                {
                    return;
                }
                refreshlocal.Dispose();
                _bythread.Remove(cx);
            }
        }

        private sealed class Registration : System.IDisposable
        {
            private readonly CallingThread _cx;
            private ICensusBitsRefreshTarget _target;

            public Registration(CallingThread cx, ICensusBitsRefreshTarget target)
            {
                _cx = cx;
                _target = target;
            }

            public void Dispose()
            {
                // Clearing _target makes a second Dispose do nothing, so one registration is never
                // removed twice.
                var target = _target;
                if (target == null)
                {
                    return;
                }
                _target = null;
                CensusBitsRefreshRegistry._Unregister(_cx, target);
            }
        }
    }
}
