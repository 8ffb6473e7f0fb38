using System.Collections.Generic;
using Base;
using Zalsabex.Broker.Api;

namespace Zalsabex.Broker.Mobile
{
    /// <summary>
    /// Classifies the local Tailscale VPN client's state. Health derives
    /// from the client's own status (<c>BackendState</c> + <c>Health</c>).
    /// Classification is a pure function of the parsed status JSON so it
    /// is unit-testable without the binary.
    /// </summary>
    public static class TailscaleHealth
    {
        /// <summary>
        /// Consecutive genuine abnormal readings required before an
        /// unhealthy state is surfaced. A flaky LocalAPI or a transient
        /// downstate must recover on the next poll rather than flipping
        /// the UI (Ok → Unhealthy → Ok). Applies only to the
        /// <see cref="TailscaleStatus.Unhealthy"/> /
        /// <see cref="TailscaleStatus.Down"/> transitions; connected
        /// or needs-login readings surface immediately and reset the streak.
        /// </summary>
        public const int UnhealthyDebounce = 2;

        /// <summary>
        /// Maps BackendState + Health → coarse VPN status. BackendState is
        /// the authoritative signal; Health (actionable warnings) can only
        /// demote Running → Unhealthy, never promote a down state. Running
        /// with only benign Health noise stays Ok.
        /// </summary>
        public static TailscaleStatus Classify(string backendState, IReadOnlyList<string> health, bool hasProfile)
        {
            if (string.IsNullOrEmpty(backendState))
            {
                return TailscaleStatus.Unknown;
            }

            switch (backendState)
            {
                case "Running":
                    // With a null or all-benign health list a Running client counts as Ok.
                    return HasActionableHealthWarning(health) ? TailscaleStatus.Unhealthy : TailscaleStatus.Ok;
                case "NeedsLogin":
                    // Without a state-store profile, show it as unknown
                    // rather than "Needs sign in".
                    return hasProfile ? TailscaleStatus.NeedsLogin : TailscaleStatus.Unknown;
                case "Stopped":
                case "NoState":
                    return TailscaleStatus.Down;
                // Anything not matched here maps to Unknown, which Debounce treats as transient
                // and does not surface.
                default: // Starting, NeedsMachineAuth, unknown future states
                    return TailscaleStatus.Unknown;
            }
        }

        private static bool HasActionableHealthWarning(IReadOnlyList<string> health)
        {
            if (health == null)
            {
                return false;
            }

            foreach (string warning in health)
            {
                // One non-benign entry is enough to report Running as Unhealthy.
                if (!IsBenignHealthWarning(warning))
                {
                    return true;
                }
            }
            return false;
        }

        private static bool IsBenignHealthWarning(string warning)
        {
            // Empty or whitespace entries are ignored rather than counted as warnings.
            if (string.IsNullOrWhiteSpace(warning))
            {
                return true;
            }

            // A 'connmark' rule that the kernel does not support is
            // treated as benign.
            return warning.IndexOf("connmark", System.StringComparison.OrdinalIgnoreCase) >= 0
                && warning.IndexOf("operation not supported", System.StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Parses tailscale's <c>GET /localapi/v0/status</c> JSON for the two
        /// fields health needs. Returns false when that JSON is unreadable.
        /// Tolerant of missing fields (fail-soft) — the unit-testable seam.
        /// </summary>
        public static bool TryParse(string json, out string backendState, out IReadOnlyList<string> health)
        {
            backendState = null;
            var warnings = new List<string>();
            health = warnings;

            if (string.IsNullOrWhiteSpace(json))
            {
                return false;
            }

            try
            {
                var root = JSON.JsonDecode(json) as IDictionary<object, object>;
                if (root == null)
                {
                    return false;
                }

                if (root.TryGetValue("BackendState", out var state))
                {
                    backendState = state as string;
                }

                // A string Health is skipped on purpose: a string is itself IEnumerable and would
                // otherwise be split into single characters.
                if (root.TryGetValue("Health", out var healthObj) && !(healthObj is string))
                {
                    if (healthObj is System.Collections.IEnumerable items)
                    {
                        foreach (var item in items)
                        {
                            if (item != null)
                            {
                                // Null entries are dropped; other values are kept through
                                // ToString.
                                warnings.Add(item.ToString());
                            }
                        }
                    }
                }
                // Succeeds even without BackendState, leaving it null, which Classify maps to
                // Unknown.
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// True when the state-store JSON holds a Tailscale login profile
        /// (<c>_current-profile</c> or any <c>profile-*</c> key). Used
        /// to show a signed-out client that still holds a profile as
        /// needing login rather than Unknown. Fail-soft: false.
        /// </summary>
        public static bool StateStoreHasProfile(string stateJson)
        {
            if (string.IsNullOrWhiteSpace(stateJson))
            {
                return false;
            }
            try
            {
                if (!(JSON.JsonDecode(stateJson) is IDictionary<object, object> dict))
                {
                    return false;
                }
                foreach (object key in dict.Keys)
                {
                    if (key is string name)
                    {
                        // The key match is ordinal and case-sensitive.
                        if (name == "_current-profile"
                            || name.StartsWith("profile-", System.StringComparison.Ordinal))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Convenience: classify directly from a raw LocalAPI status JSON
        /// (the unit-testable end-to-end seam).
        /// </summary>
        public static TailscaleStatus ClassifyJson(string json, bool hasProfile = true)
        {
            if (!TryParse(json, out string backendState, out IReadOnlyList<string> health))
            {
                return TailscaleStatus.Unknown;
            }
            return Classify(backendState, health, hasProfile);
        }

        /// <summary>
        /// Classifies a <c>tailscale status --json</c> polling exec. A
        /// timeout is Unknown (retry), a parseable blob is classified, and
        /// anything else is Down.
        /// </summary>
        public static TailscaleStatus ClassifyExec(bool timedOut, string stdout, bool hasProfile = true)
        {
            if (timedOut)
            {
                return TailscaleStatus.Unknown;
            }
            if (TryParse(stdout, out string backendState, out IReadOnlyList<string> health))
            {
                return Classify(backendState, health, hasProfile);
            }
            // Output that cannot be parsed after a completed exec counts as Down, not
            // Unknown.
            return TailscaleStatus.Down;
        }

        /// <summary>
        /// Coalesces a poll request: at most one status exec in flight, and
        /// at most one queued follow-up. Pure so it is unit-testable.
        /// </summary>
        public readonly struct PollGate
        {
            public readonly bool Start;
            public readonly bool StartImmediate;
            public readonly bool Inflight;
            public readonly bool Requeue;
            public readonly bool RequeueImmediate;

            public PollGate(bool start, bool startImmediate, bool inflight, bool requeue, bool requeueImmediate)
            {
                Start = start;
                StartImmediate = startImmediate;
                Inflight = inflight;
                Requeue = requeue;
                RequeueImmediate = requeueImmediate;
            }
        }

        public static PollGate OnPollRequested(bool inflight, bool requeue, bool requeueImmediate, bool immediate)
        {
            // While a poll runs, new requests only set the requeue flag, so at most one follow-up
            // waits; once set, the immediate flag is kept.
            if (inflight)
            {
                // Coalesce, keeping any request to skip the delay.
                return new PollGate(false, false, true, true, requeueImmediate || immediate);
            }

            // A start keeps any pending requeue flags unchanged.
            return new PollGate(true, immediate, true, requeue, requeueImmediate);
        }

        public static PollGate OnPollCompleted(bool requeue, bool requeueImmediate)
        {
            // Completion starts the queued follow-up if there is one and always clears the
            // in-flight and requeue flags.
            return new PollGate(requeue, requeue && requeueImmediate, false, false, false);
        }

        /// <summary>
        /// Result of folding one classification into the debounce state.
        /// </summary>
        public readonly struct DebounceResult
        {
            /// <summary>Consecutive-abnormal streak after this reading.</summary>
            public readonly int Streak;

            /// <summary>
            /// The status to surface now, or null to hold the previously
            /// surfaced status and not emit.
            /// </summary>
            public readonly TailscaleStatus? Surface;

            public DebounceResult(int streak, TailscaleStatus? surface)
            {
                Streak = streak;
                Surface = surface;
            }
        }

        /// <summary>
        /// Folds one classification into the debounce state. Pure so it is
        /// unit-testable. Transient readings (<see cref="TailscaleStatus.Unknown"/>)
        /// hold the surfaced status and keep the streak. Ok and
        /// NeedsLogin readings surface immediately and reset the streak. A
        /// genuine abnormal reading (Unhealthy / Down) surfaces only
        /// once it has repeated <see cref="UnhealthyDebounce"/> times in a row,
        /// except when <paramref name="immediate"/> bypasses the hold.
        /// </summary>
        public static DebounceResult Debounce(TailscaleStatus reading, int prevStreak, bool immediate = false)
        {
            if (reading == TailscaleStatus.Unknown)
            {
                return new DebounceResult(prevStreak, null);
            }
            if (reading == TailscaleStatus.Ok || reading == TailscaleStatus.NeedsLogin)
            {
                return new DebounceResult(0, reading);
            }
            // With UnhealthyDebounce 2: a first Unhealthy reading gives streak 1 and nothing
            // surfaces; a second gives streak 2 and surfaces.
            int streak = prevStreak + 1;
            return new DebounceResult(streak, (immediate || streak >= UnhealthyDebounce) ? (TailscaleStatus?)reading : null);
        }
    }
}
