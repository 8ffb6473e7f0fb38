using Base;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Zalsabex.BitsManagement {

/// <summary>
/// Keeps bits loaded from the server's bits service fresh across a long-running process. The
/// startup fetch runs inside a startup budget; a miss doesn't block boot and the callers
/// simply see unset bits until the first background update lands. After each update the
/// refresher re-arms on the interval, and retries on the caller's delays while the fetch fails.
/// </summary>
public sealed class BitsRefresher : IDisposable {
    // Startup waits on the first fetch until this budget runs out, so on a fast
    // network boot still gets live bits; past it the fetch finishes in the
    // background and the first update publishes when it lands.
    public static readonly TimeSpan StartupBudget = TimeSpan.FromSeconds(1.0);
    /// <summary>
    /// Regular refresh period after a successful fetch.
    /// </summary>
    public static readonly TimeSpan Interval = TimeSpan.FromHours(24);
    // Backoff schedule a caller passes to Start(), back off to an hour and stay there until a
    // fetch succeeds.
    public static readonly IReadOnlyList<TimeSpan> RetryDelays =
        new[] { TimeSpan.FromSeconds(30), TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(5), TimeSpan.FromMinutes(15), TimeSpan.FromHours(1) };

    private readonly Func<Task<bool>> _update;
    private readonly TimeSpan _interval;
    private readonly IReadOnlyList<TimeSpan> _retryDelays;
    private ITimer _timer;
    private int _failures;

    private BitsRefresher(Func<Task<bool>> update, TimeSpan interval, IReadOnlyList<TimeSpan> retryDelays) {
        _update = update;
        _interval = interval;
        _retryDelays = retryDelays;
    }

    /// <summary>Blocking entry point. Call once at startup.</summary>
    public static BitsRefresher Start(params string[] prefixes) =>
        Start(prefixes, StartupBudget, Interval, RetryDelays, Bits.TryUpdate, ThreadPoolTimer.Create);

    internal static BitsRefresher Start(
        IEnumerable<string> prefixes,
        TimeSpan startupBudget,
        TimeSpan interval,
        IReadOnlyList<TimeSpan> retryDelays,
        Func<Task<bool>> update,
        Func<Action, ITimer> createTimer) {
        foreach (string prefix in prefixes)
            Bits.AddRequestPrefix(prefix);
        var refresher = new BitsRefresher(update, interval, retryDelays);
        // _Run swallows fetch failures and reports them as false, so awaiting it
        // here never throws, even when the fetch throws. Run it on the thread
        // pool and wait up to the budget: past the deadline, startup continues
        // without the fetch and _Run finishes and re-arms in the background, so
        // the timer must be wired before the .Wait below releases.
        refresher._timer = createTimer(() => refresher._Run());
        // Wait returning false only means the budget ran out; the task keeps running and will
        // still arm the timer.
        if (!Task.Run(refresher._Run).Wait(startupBudget))
            try { Log.WriteInfo("[bits] startup fetch still running after {0}ms, continuing without it", (int)startupBudget.TotalMilliseconds); } catch { }
        return refresher;
    }

    internal async Task _Run() {
        bool ok;
        try { ok = await _update(); }
        catch (Exception ex) {
            ok = false;
            try { Log.WriteWarning("[bits] refresh failed: {0}", ex.Message); }
            catch { }  // a logging failure must not break the guard's posture
        }
        TimeSpan due;
        if (ok) {
            // Any success resets the backoff, so the next failure starts again at the first delay.
            _failures = 0;
            due = _interval;
        } else {
            // The index sticks at the last delay, so with the default schedule repeated failures
            // retry hourly. Example: the third failure in a row waits 5 minutes.
            due = _retryDelays[Math.Min(_failures, _retryDelays.Count - 1)];
            _failures++;
            try { Log.WriteInfo("[bits] fetch failed, retrying in {0}s", (int)due.TotalSeconds); }
            catch { }  // a logging failure must not break the guard's posture
        }
        // After Dispose the field is null and no re-arm happens; a Dispose racing between the read
        // and Arm surfaces as ObjectDisposedException.
        try { Volatile.Read(ref _timer)?.Arm(due); }
        catch (ObjectDisposedException) { }  // Dispose raced this backoff loop's tail
    }

    /// <summary>Single-wait backoff timer: Arm may be called from a delay's own
    /// callback. Not a pulse source, no periodic ticking.</summary>
    internal interface ITimer : IDisposable {
        void Arm(TimeSpan due);
    }

    // One-shot thread-pool timer, re-armed after each run: suits a loop that
    // is armed once or twice a day at most.
    internal sealed class ThreadPoolTimer : ITimer {
        private readonly Timer _timer;
        private ThreadPoolTimer(Action callback) =>
            _timer = new Timer(_ => callback(), null, Timeout.Infinite, Timeout.Infinite);
        internal static ITimer Create(Action callback) => new ThreadPoolTimer(callback);
        public void Arm(TimeSpan due) => _timer.Change(due, Timeout.InfiniteTimeSpan);
        public void Dispose() => _timer.Dispose();
    }

    /// <summary>
    /// Exchange makes Dispose idempotent and is what stops _Run from re-arming.
    /// </summary>
    public void Dispose() => Interlocked.Exchange(ref _timer, null)?.Dispose();
}

}
