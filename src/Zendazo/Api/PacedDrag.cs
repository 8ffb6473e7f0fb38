using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

namespace Zendazo.Api
{
    /// <summary>
    /// A drag cancel that could not run when it was wanted, applied once later.
    /// </summary>
    internal sealed class PendingDragCancel
    {
        private int _pending;

        /// <summary>Marks a cancel as pending.</summary>
        public void Request()
        {
            // Repeated requests before Apply collapse into one pending cancel.
            Interlocked.Exchange(ref _pending, 1);
        }

        /// <summary>Runs <paramref name="cancel"/> once when a cancel is pending, and clears it.</summary>
        public void Apply(Action cancel)
        {
            // The exchange clears the flag before the call, so concurrent Apply calls run the
            // cancel at most once, and a throwing cancel is not retried.
            if (Interlocked.Exchange(ref _pending, 0) != 0)
            {
                cancel();
            }
        }
    }

    /// <summary>
    /// Remembers the item a drag started on, so later steps can check it is still the current one.
    /// </summary>
    internal sealed class DragBinding
    {
        private readonly Func<object> _currentItem;
        private readonly object _item;

        public DragBinding(Func<object> currentItem)
        {
            _currentItem = currentItem;
            // The item is captured once at construction; IsCurrent compares by reference against
            // later reads.
            _item = currentItem();
        }

        /// <summary>True while the current item is still the one the drag started on.</summary>
        public bool IsCurrent => _item == _currentItem();
    }

    /// <summary>
    /// The backend-neutral paced drag: press, move along a time-paced path, release over the
    /// target. Backends differ only in how each step is sent (<see cref="IPacedDragSteps"/>).
    /// </summary>
    internal static class PacedDrag
    {
        /// <summary>
        /// The longest accepted duration — the same bound as <see cref="GesturePlan.MaxDurationMs"/>.
        /// </summary>
        public static double MaxDurationMs => GesturePlan.MaxDurationMs;

        /// <summary>
        /// Parses the optional <c>duration_ms</c> param. Absent and zero both mean a moveless drag.
        /// </summary>
        /// <param name="parms">The action's params.</param>
        /// <param name="durationMs">0 when absent or zero; the parsed duration otherwise.</param>
        /// <returns>True when the param is absent, zero, or a positive duration within <see cref="MaxDurationMs"/>; false otherwise.</returns>
        public static bool TryParseDuration(IReadOnlyDictionary<string, string> parms, out double durationMs)
        {
            durationMs = 0;
            if (!parms.TryGetValue("duration_ms", out var raw))
            {
                return true;
            }
            // Only an explicit zero takes this path; a negative, unparseable or too-large value
            // goes to TryParsePositive and is rejected there.
            if (double.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out var explicitZero) && explicitZero == 0)
            {
                return true;
            }
            return ActionParams.TryParsePositive(raw, MaxDurationMs, out durationMs);
        }

        /// <summary>True when the request is a drag that moves over a positive duration — the only shape that takes the paced path.</summary>
        public static bool IsPaced(ActionRequest request)
        {
            // A drag with zero, absent or invalid duration is not paced and takes the ordinary
            // drag path.
            return request.ActionType == "drag" &&
                request.Params != null &&
                TryParseDuration(request.Params, out var d) && d > 0;
        }

        /// <summary>
        /// Runs a paced drag while holding <paramref name="pointer"/>.
        /// </summary>
        /// <param name="pointer">The shared pointer ownership.</param>
        /// <param name="drag">The paced drag to run while the pointer is held.</param>
        /// <returns>The drag's result — a failure naming the exception when the drag threw, or <see cref="PointerOwner.Busy"/> when the pointer was already held.</returns>
        public static async Task<ActionResult> RunHoldingPointer(PointerOwner pointer, Func<Task<ActionResult>> drag)
        {
            // Refusal happens before the try, so a caller that failed to acquire never releases
            // the other holder's pointer.
            if (!pointer.TryAcquire())
            {
                return PointerOwner.Busy("Another paced drag");
            }

            try
            {
                // A TimeoutException is left to propagate; the finally still releases the pointer.
                return await drag();
            }
            catch (Exception ex) when (!(ex is TimeoutException))
            {
                // An unexpected fault: name it rather than let it surface as a timeout.
                return ActionResult.Fail(ActionError.ExecutionError, "Drag threw: " + ex.Message);
            }
            finally
            {
                pointer.Release();
            }
        }

        /// <summary>
        /// Press, a paced path along gesture coordinates, release over the target.
        /// </summary>
        /// <param name="steps">The backend's press, per-frame move, release and cancel.</param>
        /// <param name="durationMs">The time the move frames are paced over, measured from the press.</param>
        /// <param name="inFrame">
        /// Schedules a step onto the host's frame pump, so each move and the target's answer
        /// stay in step.
        /// </param>
        /// <param name="nowMs">The pump's clock, in milliseconds.</param>
        public static async Task<PacedDragOutcome> Play(IPacedDragSteps steps, double durationMs,
            Func<Func<bool>, Task<bool>> inFrame, Func<double> nowMs)
        {
            // attempted is set inside the press frame, so a press that was never dispatched is not
            // cancelled.
            var attempted = false;
            var ended = false;
            try
            {
                // Press in its own frame: a press that fails to land reports NotEngaged
                // before any move is sent.
                double startMs = 0;
                if (!await inFrame(() =>
                {
                    attempted = true;
                    var pressed = steps.Press();
                    // The clock starts after the press, so the move time is measured from when the
                    // press landed.
                    startMs = nowMs();
                    return pressed;
                }))
                {
                    ended = true;
                    return PacedDragOutcome.NotEngaged;
                }

                var last = false;
                // Stays TargetLost unless a move or release reports the press gone.
                var failure = PacedDragOutcome.TargetLost;
                while (!last)
                {
                    var ok = await inFrame(() =>
                    {
                        // No move into a target that has gone.
                        if (!steps.TargetAlive)
                        {
                            return false;
                        }
                        // Example: 500 ms into a 1000 ms drag gives t = 0.5; t is capped at 1 so
                        // the last move lands on the target.
                        var t = Math.Min(1.0, (nowMs() - startMs) / durationMs);
                        if (!steps.Move(t))
                        {
                            failure = PacedDragOutcome.PressLost;
                            return false;
                        }
                        // The loop ends only after a move at t = 1, so at least one move is always
                        // sent before release.
                        last = t >= 1.0;
                        return true;
                    });
                    if (!ok)
                    {
                        // Returning here leaves ended false, so the finally cancels the held
                        // press.
                        return failure;
                    }
                }

                var released = await inFrame(() =>
                {
                    // Re-checked in the release frame: dropping onto a target that
                    // went away mid-drag must fail.
                    if (!steps.TargetAlive)
                    {
                        return false;
                    }
                    if (!steps.Release())
                    {
                        failure = PacedDragOutcome.PressLost;
                        return false;
                    }
                    // Set only after a successful release, so any failed release still gets
                    // cancelled.
                    ended = true;
                    return true;
                });
                return released ? PacedDragOutcome.Completed : failure;
            }
            finally
            {
                // Anything that stops short of a release after the press was attempted
                // would leave a pressed drag behind; cancel it.
                if (attempted && !ended)
                {
                    try
                    {
                        await inFrame(() =>
                        {
                            steps.Cancel();
                            return true;
                        });
                    }
                    catch (Exception inner)
                    {
                        // The cancel could not be dispatched; hand it back to the steps to apply later.
                        steps.DeferCancel(inner);
                    }
                }
            }
        }
    }
}
