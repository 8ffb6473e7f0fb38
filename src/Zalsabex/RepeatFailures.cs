using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;

#nullable enable

namespace Zalsabex;

/// <summary>
/// Per-peer repeat-failure suppression for attempt loops that resume on a
/// fresh connection after every failure.
///
/// The first failure of a streak warrants a warning; repeats of a
/// known-expected network failure do not, while any other exception warns on
/// every occurrence, so a bug class never hides. Success resets the streak.
///
/// Shared is one process-wide instance; construct a second instance when a
/// subsystem must not share its streak table.
/// </summary>
public sealed class RepeatFailures {
    public static readonly RepeatFailures Shared = new();

    /// <summary>Distinct peers kept under suppression. When the table is full
    /// and a new peer fails, the table is cleared: the counters only limit
    /// warnings, so clearing them only re-arms the warnings.</summary>
    public const int MaxPeers = 1024;

    readonly ConcurrentDictionary<string, int> _failures =
        new(StringComparer.Ordinal);

    /// <summary>Increments this peer's streak. True only for the first failure
    /// of a streak — the caller's cue for its full-voice warning.</summary>
    public bool IsFirstFailure(string peer) {
        // Clearing only when a new peer would exceed the cap keeps the table bounded to MaxPeers.
        if(this._failures.Count >= MaxPeers && !this._failures.ContainsKey(peer))
            this._failures.Clear();
        // AddOrUpdate is atomic per key, so concurrent failures of one peer give exactly one count
        // of 1.
        return this._failures.AddOrUpdate(peer, 1, (_, n) => n + 1) == 1;
    }

    /// <summary>True when this failure warrants a warning: the first failure of
    /// a streak, or any exception that is not a known-expected network failure.</summary>
    public bool ShouldWarn(string peer, Exception e)
        => this.IsFirstFailure(peer) || !NetworkFailures.IsExpected(e);

    /// <summary>Success: returns the streak length it ended (0 if none), so
    /// callers that log recovery keep their existing signal.</summary>
    public int Succeeded(string peer)
        => this._failures.TryRemove(peer, out var n) ? n : 0;
}
