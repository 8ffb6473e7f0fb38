using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Net.NetworkInformation;
using Zalsabex.Qobuz;
using Base;
using Zalsabex.Broker;
using Zalsabex.Broker.Qobuz;
using Eldelin;
using Zalsabex.Storage;
using Zalsabex;
using Zalsabex.Broker.Streaming;
using Zalsabex.Broker.Api;
using System.Security.Cryptography;
using System.Net.Sockets;
using System.Net.Http;
namespace Zalsabex.Broker.Qobuz {
  // Consecutive-failure accounting for full resyncs that drained the stream but were discarded.
  internal static class FullResyncRetryPolicy {
    internal const int ProbeAttempts = 3;
    internal static readonly TimeSpan MaxBackoff = TimeSpan.FromHours(24);
    internal static readonly TimeSpan ProbeRetryDelay = TimeSpan.FromSeconds(5.0);
    internal static readonly TimeSpan ProbeTimeout = TimeSpan.FromMinutes (5.0);

    // 2h, 4h, 8h, 16h ... capped at 24h. The initial attempt always runs; this is only consulted
    // once a verification failure has been recorded.
    internal static TimeSpan BackoffFor(int consecutivefailures) {
      // Zero or one failure gives the base 2h.
      if (consecutivefailures <= 1) {
        return TimeSpan.FromHours(2);
      }
      // For example, 2 failures gives 4h, 3 gives 8h, 4 gives 16h, and 5 gives 32h, which is
      // capped to 24h. The exponent is clamped at 10 so a huge failure count cannot push Pow
      // toward infinity.
      double hours = 2 * Math.Pow(2, Math.Min(consecutivefailures - 1, 10));
      if (hours >= MaxBackoff.TotalHours) {
        return MaxBackoff;
      }
      return TimeSpan.FromHours(hours);
    }
    internal static bool ShouldAttemptFullResync(int consecutivefailures, TimeSpan sincelastattempt) {
      // With no recorded failure, the attempt is always allowed, whatever the time since the last
      // one.
      if (consecutivefailures <= 0) {
        return true;
      }
      return sincelastattempt >= BackoffFor(consecutivefailures);
    }
  }

  // Failure accounting for full resyncs.
  internal sealed class FullResyncRetryState {
    private readonly IFullResyncRetryStore _store;
    private readonly Func<DateTime> _now;

    internal FullResyncRetryState(IFullResyncRetryStore store, Func<DateTime> now) {
      _store = store;
      _now = now;
    }

    internal int Failures {
      get { return _store.Failures; }
    }
    internal TimeSpan SinceLastAttempt {
      get {
        DateTime? last = _store.LastAttempt;
        // If no attempt has ever been recorded, this returns MaxValue so that any backoff is
        // satisfied. If the clock has moved back, the result here can be negative, and the attempt
        // stays declined until time catches up.
        if (last == null) return TimeSpan.MaxValue;
        return _now() - last.Value;
      }
    }
    internal TimeSpan CurrentBackoff {
      get { return FullResyncRetryPolicy.BackoffFor(_store.Failures); }
    }

    internal bool ShouldAttempt() {
      return FullResyncRetryPolicy.ShouldAttemptFullResync(_store.Failures, SinceLastAttempt);
    }
    // Called BEFORE the paid request so a crashed/cancelled attempt still backs off next round.
    internal void RecordAttempt() {
      _store.LastAttempt = _now();
    }
    // A full rebuild whose verification failed: the stream was DRAINED and then discarded.
    internal void RecordDiscardedRebuild() {
      _store.Failures = _store.Failures + 1;
    }
    internal void RecordSuccess() {
      _store.Failures = 0;
    }
  }

  // Sequences one full-rebuild attempt around FullResyncRetryState:
  //   - Begin() takes the rebuild decision; a granted one records LastAttempt BEFORE any
  //     network work
  //   - OnForcedRebuild() forces the attempt into a full rebuild and records the attempt
  //   - OnStreamExhausted() marks the attempt paid, but only for a full rebuild
  //   - RunAsync records the outcome afterward: Paid + Success credits a verified rebuild; Paid +
  //     a returned failure or a thrown failure fault counts a discarded rebuild
  internal sealed class FullRebuildAttempt {
    private readonly FullResyncRetryState _state;
    private readonly bool _isplaylistonly;
    private bool _fullrebuild;

    private FullRebuildAttempt(FullResyncRetryState state, bool isplaylistonly) {
      _state = state;
      _isplaylistonly = isplaylistonly;
    }

    internal bool Paid { get; private set; }

    internal Gate Begin(bool fullrebuild) {
      _fullrebuild = fullrebuild;
      // A sync that is not a full rebuild, or that only covers playlists, never touches the
      // failure accounting.
      if (!fullrebuild || _isplaylistonly) return Gate.NotFull;
      if (!_state.ShouldAttempt()) return Gate.Declined;
      _state.RecordAttempt();
      return Gate.Begun;
    }
    internal void OnForcedRebuild() {
      _fullrebuild = true;
      _state.RecordAttempt();
    }
    internal void OnStreamExhausted() {
      // Only a drained full rebuild counts as paid. Without this call, RunAsync records neither
      // success nor failure.
      Paid = _fullrebuild && !_isplaylistonly;
    }

    internal static async Task<Result<T>> RunAsync<T>(
        FullResyncRetryState state,
        bool isplaylistonly,
        Func<FullRebuildAttempt, Task<Result<T>>> body,
        Func<Exception, bool, Result<T>> onthrow) {
      var attempt = new FullRebuildAttempt(state, isplaylistonly);
      Result<T> r;
      try {
        r = await body(attempt);
      } catch (OperationCanceledException) {
        throw; // settle the task cancelled, not faulted
      } catch (Exception e) {
        // The failure is counted before onthrow runs, so it is recorded even if onthrow throws.
        if (attempt.Paid) state.RecordDiscardedRebuild();
        return onthrow(e, attempt.Paid);
      }
      // Outcomes that were not paid leave the state untouched, so the backoff is unaffected.
      if (attempt.Paid) {
        if (r.IsSuccess) {
          state.RecordSuccess();
        } else {
          state.RecordDiscardedRebuild();
        }
      }
      return r;
    }

    internal enum Gate {
      NotFull,
      Begun,
      Declined,
    }
  }

  internal sealed class RegistryFullResyncRetryStore : IFullResyncRetryStore {
    private readonly EldelinRegistry _failures;
    private readonly EldelinRegistry _lastattempt;

    internal RegistryFullResyncRetryStore(string userid) {
      // The user id is hashed into the key, giving each user separate counters.
      string key = Base.Utils.StringMD5 (userid);
      _failures = new EldelinRegistry("Core", "Qobuz_full_resync_verify_failures_" + key);
      _lastattempt = new EldelinRegistry("Core", "Qobuz_full_resync_last_attempt_" + key);
    }

    public int Failures {
      get {
        // A missing value reads as zero failures.
        if (!_failures.Exists) return 0;
        return _failures.Int;
      }
      set {
        _failures.Int = value;
      }
    }
    public DateTime? LastAttempt {
      get {
        if (!_lastattempt.Exists) return null;
        DateTime v;
        // A value that cannot be parsed is treated as no attempt. That makes the next full resync
        // eligible at once.
        if (!DateTime.TryParse(_lastattempt.String, null,
            DateTimeStyles.RoundtripKind, out v)) return null;
        return v;
      }
      set {
        _lastattempt.String = value.HasValue
          ? value.Value.ToString("o", CultureInfo.InvariantCulture)
          : "";
      }
    }
  }

  // Two-probe liveness check before a full resync, retried while either probe fails.
  internal static class FullResyncProbeRunner {
    internal static async Task<(Result<TA> a, Result<TB> b)> RunWithRetry<TA, TB>(
        Func<Task<Result<TA>>> probea,
        Func<Task<Result<TB>>> probeb,
        Func<TimeSpan, Task> delay,
        TimeSpan probetimeout,
        Action<int, Result, Result> onretry = null) {
      Result<TA> ra = null;
      Result<TB> rb = null;
      int attempt = 1;
      while (attempt <= FullResyncRetryPolicy.ProbeAttempts) {
        // Both probes are started before either is awaited, so they run concurrently. A probe that
        // has already succeeded keeps its result and is not re-run.
        Task<Result<TA>> ta = (ra == null || ra.IsFailure)
          ? BoundedWait.OrNetworkTimeout(probea(), probetimeout) : null;
        Task<Result<TB>> tb = (rb == null || rb.IsFailure)
          ? BoundedWait.OrNetworkTimeout(probeb(), probetimeout) : null;
        if (ta != null) {
          ra = await ta;
        }
        if (tb != null) {
          rb = await tb;
        }
        // ra and rb are always set here, because on the first pass both probes run.
        if (ra.IsSuccess && rb.IsSuccess) {
          break;
        }
        // The hook is called and the delay taken only between attempts, never after the last one.
        // The returned pair can still hold failures after ProbeAttempts rounds.
        if (attempt < FullResyncRetryPolicy.ProbeAttempts) {
          onretry?.Invoke(attempt, ra, rb);
          await delay(FullResyncRetryPolicy.ProbeRetryDelay);
        }
        attempt++;
      }
      return (ra, rb);
    }
  }
}
