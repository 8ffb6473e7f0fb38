using System;
using System.IO;
using LevelDb;

namespace LevelDb
{
    /// <summary>
    /// The answer to "did this database actually fail?", given the exception that says it might have:
    /// none when the fault is the storage failing rather than the store.
    /// </summary>
    public sealed class CorruptionVerdict
    {
        CorruptionVerdict(System.Exception fault) => Fault = fault;
        public System.Exception Fault { get; }
        /// <summary>
        /// Only a LevelDb.Exception that reads as a storage fault gets no verdict. Any other
        /// exception type, or a null fault, gets a verdict.
        /// </summary>
        public static CorruptionVerdict For(System.Exception fault) => (fault as Exception)?.IsStorageUnavailable == true ? null : new CorruptionVerdict(fault);
        /// <summary>
        /// Removes the whole directory tree recursively.
        /// </summary>
        public void DeleteDatabase(string path) => Directory.Delete(path, true);
    }

    /// <summary>
    /// Allows up to a burst of claims per interval and counts the ones it refuses.
    /// Token bucket rather than a resetting counter, so a run of faults arriving across a period
    /// boundary cannot be spent twice over.
    /// </summary>
    public sealed class FaultThrottle
    {
        /// <summary>
        /// Guards every mutable field below, since claims may arrive from several threads.
        /// </summary>
        readonly object _lock = new();
        readonly int _intervalms;
        readonly int _burst;
        readonly Func<long> _nowms;
        bool _started;
        long _lastrefillms;
        int _tokens;
        int _suppressed;

        /// <summary>
        /// TickCount64 is monotonic milliseconds, so wall-clock changes do not refill or drain the
        /// bucket.
        /// </summary>
        public FaultThrottle(int intervalms, int burst = 3) : this(intervalms, burst, () => Environment.TickCount64) { }
        public FaultThrottle(int intervalms, int burst, Func<long> nowms)
        {
            if (intervalms < 1) throw new ArgumentOutOfRangeException(nameof(intervalms));
            if (burst < 1) throw new ArgumentOutOfRangeException(nameof(burst));
            if (nowms == null) throw new ArgumentNullException(nameof(nowms));
            // The bucket starts full, so a fault burst right after startup is still answered promptly.
            _intervalms = intervalms; _burst = burst; _nowms = nowms; _tokens = burst;
        }

        public bool TryClaim(out int suppressedsincelast)
        {
            lock (_lock)
            {
                var now = _nowms();
                // The clock starts at the first claim, so time before any fault earns no refills.
                if (!_started) { _started = true; _lastrefillms = now; }
                var elapsed = now - _lastrefillms;
                if (elapsed >= _intervalms)
                {
                    // Refill from the last interval boundary rather than from now, so a refill
                    // that arrives slightly late does not slowly stretch the interval.
                    var refill = elapsed / _intervalms;
                    _lastrefillms += refill * _intervalms;
                    // The refill is compared as a long before it is added, so a long idle gap
                    // cannot overflow the int, and tokens cap at the burst. For example, with
                    // burst 3, 0 tokens, interval 1000 and elapsed 2500: refill is 2, tokens
                    // become 2, and 500 ms carries into the next interval.
                    _tokens = refill >= (long)(_burst - _tokens) ? _burst : _tokens + (int)refill;
                }
                if (_tokens <= 0)
                {
                    // Saturates rather than wrapping to a negative count.
                    if (_suppressed < int.MaxValue) _suppressed++;
                    // A refused claim reports 0. The count is handed over, then reset, only on the
                    // next successful claim.
                    suppressedsincelast = 0;
                    return false;
                }
                _tokens--;
                suppressedsincelast = _suppressed;
                _suppressed = 0;
                return true;
            }
        }
    }

    /// <summary>
    /// Decides what a database's owner does about a fault: ignore a fault from an instance that was
    /// already replaced, keep the database on a storage fault, or clear and rebuild it otherwise.
    /// Each gate keeps its own budget for rebuilds and for storage-fault reports.
    /// </summary>
    public sealed class RebuildGate
    {
        readonly string _name;
        readonly string _keptconsequence;
        readonly bool _rebuildonfulldisk;
        readonly FaultThrottle _rebuild;
        readonly FaultThrottle _keptreport;

        public RebuildGate(string name, int intervalms, bool rebuildOnFullDisk, string keptConsequence) : this(name, intervalms, rebuildOnFullDisk, keptConsequence, () => Environment.TickCount64) { }
        /// <summary>
        /// Both throttles share the clock and interval but keep separate budgets, so storage
        /// reports never spend rebuild budget.
        /// </summary>
        public RebuildGate(string name, int intervalms, bool rebuildOnFullDisk, string keptConsequence, Func<long> nowms)
        {
            _name = name;
            _keptconsequence = keptConsequence;
            _rebuildonfulldisk = rebuildOnFullDisk;
            // Burst 3: the second and third faults of a failure are reported promptly.
            _rebuild = new FaultThrottle(intervalms, 3, nowms);
            // Burst 1: a storage fault repeats while the storage stays gone, so only the first
            // of each interval is reported.
            _keptreport = new FaultThrottle(intervalms, 1, nowms);
        }

        /// <summary>
        /// What the faulting call should do about it.
        ///
        /// A fault from an instance that was already replaced is logged and answered Stale. A storage
        /// fault is never a rebuild -- unless the gate rebuilds on a full disk and the disk is full --
        /// so it consumes no rebuild budget and is answered Kept. Everything else is a rebuild, within
        /// the budget; past it the answer is Throttled. The log lines carry the count of faults
        /// suppressed since the last one reported.
        /// </summary>
        public FaultResponse Decide(Database raising, Database held, System.Exception fault)
        {
            // A fault from any instance other than the one held now is only traced and spends no
            // budget.
            if (raising != held)
            {
                Base.Log.WriteTrace(
                    $"[{_name}] ignoring a database error from an instance that was already replaced: {fault.Message}");
                return FaultResponse.Stale;
            }
            // When the gate rebuilds on a full disk, an out-of-space fault falls through to the
            // rebuild path and spends rebuild budget; every other storage fault is still Kept.
            if (fault is Exception { IsStorageUnavailable: true } storage
                && !(_rebuildonfulldisk && storage.IsOutOfSpace))
            {
                // One line per fault, throttled like the rebuild line.
                if (_keptreport.TryClaim(out var keptsuppressed))
                    Base.Log.WriteError($"[{_name}] database storage is unavailable; the database is not corrupt " +
                        $"and was kept. {_keptconsequence}: {fault.Message}" +
                        (keptsuppressed > 0 ? $" ({keptsuppressed} further faults suppressed since the last report)" : ""));
                // Kept is answered whether or not the report was logged.
                return FaultResponse.Kept;
            }
            // A throttled rebuild logs nothing itself; it is counted and shows up in the next
            // clear line.
            if (!_rebuild.TryClaim(out var suppressed))
                return FaultResponse.Throttled;
            Base.Log.WriteWarning("[" + _name + "] Clearing cache due to error: " + fault.Message +
                (suppressed > 0 ? $" ({suppressed} further faults suppressed since the last clear)" : ""));
            return FaultResponse.Rebuild;
        }
    }

    /// <summary>
    /// The caller acts only on Rebuild; the other three answers leave the database as it is.
    /// </summary>
    public enum FaultResponse
    {
        /// <summary>The fault was raised against an instance that has since been replaced, and is not acted on.</summary>
        Stale,
        /// <summary>A storage fault: no rebuild budget spent, the database is kept.</summary>
        Kept,
        /// <summary>A rebuild was warranted, but the budget is spent; the caller must not rebuild.</summary>
        Throttled,
        /// <summary>Rebuild: the caller clears the cache and re-initialises.</summary>
        Rebuild,
    }
}
