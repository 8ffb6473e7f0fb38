using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using QuameRio.WebView.Automation;

namespace Zendazo.Api
{
    /// <summary>
    /// The click action's two-owner dispatch decisions: how an agent answer maps onto an
    /// <see cref="ActionResult"/>, when a session's silence stands as the answer, and the
    /// budget rules that keep a sweep inside the caller's deadline.
    /// </summary>
    public static class WebViewDispatchPolicy
    {
        /// <summary>Smallest budget left before a sweep asks another session; below it the sweep stops.</summary>
        public const int MinFrameBudgetMs = 250;

        /// <summary>Default per-frame timeout.</summary>
        public const int DefaultFrameTimeoutMs = 5000;

        /// <summary>
        /// An owner reply as the action result. A missing reply is an execution error, and
        /// the owner's failure words map back onto the catalogue's own error kinds.
        /// </summary>
        public static ActionResult FromAgentAnswer(bool present, bool ok, string? error)
        {
            // An absent reply is always an execution error, whatever ok and error say.
            if (!present) return ActionResult.Fail(ActionError.ExecutionError, "no reply from the webview agent");
            if (ok) return ActionResult.Ok();

            // A null error on a failed reply reaches the final fallback as an execution error with
            // empty text.
            string reason = error ?? "";
            // All three reasons mean the node could not be found, so they collapse into one
            // stale-target result, which is what can start a sweep.
            if (reason == "not_found" || reason == "no_frames" || reason == "no_such_frame")
            {
                return ActionResult.Fail(ActionError.StaleTarget, "Widget not found — screen may have changed");
            }
            if (reason == "disabled") return ActionResult.Fail(ActionError.Disabled, "Widget is disabled");
            if (reason == "index_out_of_range") return ActionResult.Fail(ActionError.OutOfRange, reason);
            if (reason.StartsWith("unknown_action", StringComparison.Ordinal))
            {
                return ActionResult.Fail(ActionError.UnknownAction, reason);
            }
            // An unknown state is reported the same way as an unknown action.
            if (reason.StartsWith("unknown_state", StringComparison.Ordinal))
            {
                return ActionResult.Fail(ActionError.UnknownAction, reason);
            }
            if (reason.StartsWith("missing_param", StringComparison.Ordinal)
                || reason.StartsWith("bad_param", StringComparison.Ordinal))
            {
                return ActionResult.Fail(ActionError.MissingParam, reason);
            }
            if (reason == "no_owning_select" || reason == "no_checked_state" || reason == "no_unselect_for_option")
            {
                return ActionResult.Fail(ActionError.NoHandler, reason);
            }
            if (reason == "automation_stopped")
            {
                return ActionResult.Fail(ActionError.ExecutionError, "automation was stopped");
            }

            return ActionResult.Fail(ActionError.ExecutionError, reason);
        }

        /// <summary>
        /// Whether an owner's answer is a transport timeout: <see cref="WebViewRequestBudget"/>'s rule.
        /// </summary>
        public static bool IsTimeout(bool ok, string? error) =>
            WebViewRequestBudget.IsTimeout(ok, error);

        /// <summary>
        /// Whether the sweep may ask the owner a second time: only when its first ask did not time out.
        /// </summary>
        public static bool SweepAsksTheOwnerAgain(bool ok, string? error) =>
            !IsTimeout(ok, error);

        /// <summary>
        /// Whether a session's answer settles the sweep: a success, or a failure that is
        /// neither a not-found nor a silence.
        /// </summary>
        public static bool IsSweepVerdict(bool ok, string? error) =>
            ok || (error != null && error != "not_found" && !IsSessionSilent(error));

        /// <summary>
        /// Whether the click's target could name a page node at all.
        /// </summary>
        public static bool CouldNameAPageNode(string? widgetPath) => !string.IsNullOrEmpty(widgetPath);

        /// <summary>
        /// Whether the click's target is a page handle, i.e. a path with a <c>#</c> after its
        /// first character.
        /// </summary>
        public static bool NamesAPageHandle(string? widgetPath) =>
            !string.IsNullOrEmpty(widgetPath) && widgetPath.IndexOf('#') > 0;

        /// <summary>
        /// Whether a failed first answer sends the click on to the live sessions: only a stale
        /// target, never for a drag, only when there are sessions and a path that could name a
        /// page node, and never for an instance id.
        /// </summary>
        public static bool ShouldAskTheFrames(bool zendazoSucceeded, ActionError? zendazoError, string? widgetPath, bool anySurfaces, string actionType)
        {
            if (zendazoSucceeded) return false;
            // Drags are never swept, so a gesture is not replayed on a second session.
            if (actionType == "drag") return false;
            if (!anySurfaces) return false;
            if (!CouldNameAPageNode(widgetPath)) return false;
            // A path that parses as an instance id names an engine widget, so the sessions are not
            // asked.
            if (ActionParams.TryParseInstanceId(widgetPath, out ulong _)) return false;

            // Any error other than a stale target stands as the answer.
            return zendazoError == ActionError.StaleTarget;
        }

        /// <summary>
        /// The wall-clock a dispatch's HTTP client and host deadline should allow, given its
        /// arguments: a gesture's own duration plus five seconds, never less than the base.
        /// </summary>
        public static int DispatchTimeoutSeconds(string actionType, IReadOnlyDictionary<string, string>? parms, int baseSeconds)
        {
            int durationMs = WebViewRequestBudget.GestureDurationMs(actionType, parms);
            // A zero or negative gesture duration keeps the base: baseSeconds 30 stays 30.
            if (durationMs <= 0) return baseSeconds;

            // Integer division rounds down: 12 500 ms gives 12 + 5 = 17 s, used only when above
            // the base.
            return Math.Max(baseSeconds, durationMs / 1000 + 5);
        }

        /// <summary>
        /// One per-frame question's budget, as <see cref="WebViewRequestBudget"/> computes it.
        /// </summary>
        public static int FrameBudgetMs(int perFrameMs, int msLeft, int framesRemaining) =>
            WebViewRequestBudget.FrameBudgetMs(perFrameMs, msLeft, framesRemaining);

        /// <summary>
        /// One per-frame question's budget, allowing for a gesture's own duration.
        /// </summary>
        public static int FrameBudgetMs(int perFrameMs, int msLeft, int framesRemaining, int gestureMs) =>
            WebViewRequestBudget.FrameBudgetMs(perFrameMs, msLeft, framesRemaining, gestureMs);

        /// <summary>
        /// The owner's share of the remaining budget.
        /// </summary>
        public static int OwnerShareMs(int msLeft, int sessions) =>
            WebViewRequestBudget.OwnerShareMs(msLeft, sessions);

        /// <summary>
        /// One session's share of the remaining budget within a sweep, shared across the
        /// sessions not yet asked.
        /// </summary>
        public static int SessionShareMs(int msLeft, int sessionsRemaining, int gestureMs) =>
            WebViewRequestBudget.SessionShareMs(msLeft, sessionsRemaining, gestureMs);

        /// <summary>
        /// An action's whole gesture duration in milliseconds.
        /// </summary>
        public static int GestureDurationMs(string? action, IReadOnlyDictionary<string, string>? parms) =>
            WebViewRequestBudget.GestureDurationMs(action, parms);

        /// <summary>
        /// Whether a session's failure is a silence: any error with a positive silence rank.
        /// </summary>
        public static bool IsSessionSilent(string? error) =>
            SilenceRank(false, error) > 0;

        /// <summary>
        /// The per-frame timeout for an action.
        /// </summary>
        public static int PerFrameTimeoutMs(string? action, IReadOnlyDictionary<string, string>? parms) =>
            WebViewRequestBudget.PerFrameTimeoutMs(action, parms);

        // --------------------------------------------------------------------
        // The dispatch choreography
        // --------------------------------------------------------------------

        /// <summary>
        /// Dispatches one click. The page owner is asked first when there is one, otherwise
        /// the engine itself. When that answer is a stale target on a path that could name a
        /// page node, the live sessions are swept - those whose mirrors know the target first -
        /// each under its share of the remaining deadline, skipping an owner whose first ask
        /// timed out. A remembered silence replaces the answer when no session answered and the
        /// target is a page handle, or a timed-out frame may have held the target.
        /// </summary>
        /// <typeparam name="TSession">The service's live-session record type.</typeparam>
        /// <param name="target">The click's widget path.</param>
        /// <param name="actionType">The click's action type.</param>
        /// <param name="parms">The click's parameters, carrying any gesture duration.</param>
        /// <param name="deadline">The request's absolute deadline.</param>
        /// <param name="owner">The page session the screen names, if any.</param>
        /// <param name="sessions">Every live session.</param>
        /// <param name="knowsTarget">Whether a session's mirrors already name the target.</param>
        /// <param name="ask">Ask one session the click under a deadline.</param>
        /// <param name="askZendazo">Ask the Quamerio the click when there is no owner.</param>
        public static async Task<WebViewDispatchOutcome> DispatchAsync<TSession>(
            string target,
            string actionType,
            IReadOnlyDictionary<string, string>? parms,
            DateTime deadline,
            TSession? owner,
            Func<TSession[]> sessions,
            Func<TSession, bool> knowsTarget,
            Func<TSession, DateTime, Task<AgentAnswer>> ask,
            Func<Task<ActionResult>> askZendazo)
            where TSession : class
        {
            AgentAnswer? sweepSilence = null;
            bool aTimedOutFrameHeldTheTarget = false;
            int sweepSilenceRank = 0;
            bool anySessionAnswered = false;
            bool askOwnerAgain = true;
            ActionResult result;
            if (owner != null)
            {
                int ownerShareMs = OwnerShareMs(
                    (int)(deadline - DateTime.UtcNow).TotalMilliseconds,
                    sessions().Length);
                AgentAnswer first = await ask(owner, DateTime.UtcNow.AddMilliseconds(ownerShareMs));
                askOwnerAgain = SweepAsksTheOwnerAgain(first.Ok, first.Error);
                aTimedOutFrameHeldTheTarget |= first.MayHaveHeldTarget;
                // A silent owner is recorded as not found, so the stale-target rule can still send
                // the click on to the sweep.
                if (!first.Ok && IsSessionSilent(first.Error))
                {
                    if (TryRememberSilence(ref sweepSilenceRank, first.Ok, first.Error)) sweepSilence = first;
                    result = FromAgentAnswer(present: true, ok: false, error: "not_found");
                }
                else
                {
                    result = FromAgentAnswer(first);
                }
            }
            else
            {
                result = await askZendazo();
            }

            TSession[] all = sessions();

            // Once a timed-out frame may have held the target, no sweep is run, so the click is
            // not delivered twice.
            if (!aTimedOutFrameHeldTheTarget
                && ShouldAskTheFrames(result.Success, result.Error, target, all.Length > 0, actionType))
            {
                // Sessions whose mirrors know the target come first; OrderByDescending keeps the
                // given order among equals.
                TSession[] sweepSessions = all.OrderByDescending(knowsTarget).ToArray();
                // The position of a skipped owner, so sessions not yet asked are counted without
                // it.
                int skippedOwnerAt = !askOwnerAgain && owner != null
                    ? Array.IndexOf(sweepSessions, owner)
                    : -1;
                for (int si = 0; si < sweepSessions.Length; si++)
                {
                    TSession session = sweepSessions[si];
                    if (!askOwnerAgain && ReferenceEquals(session, owner)) continue;

                    int msLeft = (int)(deadline - DateTime.UtcNow).TotalMilliseconds;
                    // Stops rather than asking with less than 250 ms left; the earlier result then
                    // stands.
                    if (msLeft < MinFrameBudgetMs) break;
                    int perSessionMs = SessionShareMs(
                        msLeft, sweepSessions.Length - si - (skippedOwnerAt > si ? 1 : 0), GestureDurationMs(actionType, parms));
                    AgentAnswer second = await ask(session, DateTime.UtcNow.AddMilliseconds(perSessionMs));
                    aTimedOutFrameHeldTheTarget |= second.MayHaveHeldTarget;
                    // A frame that may have held the target ends the sweep whether or not its
                    // silence is kept.
                    if (second.MayHaveHeldTarget)
                    {
                        if (!TryRememberSilence(ref sweepSilenceRank, second.Ok, second.Error)) break;
                        sweepSilence = second;
                        break;
                    }

                    // A silent session does not settle the sweep; only the strongest silence so
                    // far is kept.
                    if (!second.Ok && IsSessionSilent(second.Error))
                    {
                        if (TryRememberSilence(ref sweepSilenceRank, second.Ok, second.Error)) sweepSilence = second;
                        continue;
                    }
                    // A not-found or a null-error failure goes on to the next session.
                    if (IsSweepVerdict(second.Ok, second.Error))
                    {
                        result = FromAgentAnswer(second);
                        anySessionAnswered = true;
                        break;
                    }
                }
            }

            // If no silence replaces it, the answer is the last result: the owner's or engine's,
            // or a session's verdict.
            if (RememberedSilenceReplacesBroosAnswer(
                    anySessionAnswered,
                    sweepSilence != null,
                    target,
                    sweepSilence != null && IsTimeout(sweepSilence.Ok, sweepSilence.Error),
                    aTimedOutFrameHeldTheTarget))
            {
                return new WebViewDispatchOutcome
                {
                    Result = FromAgentAnswer(sweepSilence!),
                    TimedOut = IsTimeout(sweepSilence!.Ok, sweepSilence.Error),
                };
            }

            return new WebViewDispatchOutcome { Result = result };
        }

        /// <summary>
        /// Whether a remembered silence is the answer: no session answered, a silence was
        /// remembered, and the target could name a page node.
        /// </summary>
        public static bool RememberedSilenceIsTheAnswer(bool anySessionAnswered, bool haveRememberedSilence, string? widgetPath)
        {
            return !anySessionAnswered && haveRememberedSilence && CouldNameAPageNode(widgetPath);
        }

        /// <summary>
        /// Whether a dispatch's remembered silence replaces the answer it already has: the
        /// target is a page handle, or the silence timed out while a timed-out frame may have
        /// held the target - and the silence is the answer at all.
        /// </summary>
        public static bool RememberedSilenceReplacesBroosAnswer(
            bool anySessionAnswered,
            bool haveRememberedSilence,
            string? widgetPath,
            bool silenceTimedOut,
            bool aTimedOutFrameHeldTheTarget)
        {
            // Both halves need a remembered silence, no session answer, and a non-empty path.
            return (NamesAPageHandle(widgetPath) || (silenceTimedOut && aTimedOutFrameHeldTheTarget)) &&
                   RememberedSilenceIsTheAnswer(anySessionAnswered, haveRememberedSilence, widgetPath);
        }

        /// <summary>
        /// How firmly a dispatch remembers a session's silence; 0 when the answer is no silence.
        /// </summary>
        public static int SilenceRank(bool ok, string? error)
        {
            return WebViewRequestBudget.SilenceRank(ok, error);
        }

        /// <summary>
        /// Remembers the richest silence a dispatch has seen; returns whether this one is kept.
        /// </summary>
        public static bool TryRememberSilence(ref int bestRank, bool ok, string? error)
        {
            return WebViewRequestBudget.TryRememberSilence(ref bestRank, ok, error);
        }

        private static ActionResult FromAgentAnswer(AgentAnswer? answer)
        {
            return FromAgentAnswer(answer != null, answer != null && answer.Ok, answer?.Error);
        }
    }
}
