using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using QuameRio;

namespace Zendazo.Api
{
    /// <summary>
    /// Executes the timed fling and drag actions on the UI thread. Each holds the pointer for
    /// the gesture's whole duration, so no other pointer action can interleave.
    /// </summary>
    public sealed class GestureDriver
    {
        /// <summary>The scroller a fling resolved to and the point its touch starts at, or the refusal.</summary>
        private readonly struct Setup
        {
            public Setup(FlickableBase? flickable, float startX, float startY, ActionResult? error)
            {
                Flickable = flickable;
                StartX = startX;
                StartY = startY;
                Error = error;
            }

            public FlickableBase? Flickable { get; }
            public float StartX { get; }
            public float StartY { get; }
            public ActionResult? Error { get; }
        }

        private readonly ApiAdapter _adapter;

        /// <summary>1 while a fling is running, 0 otherwise; guards overlapping runs.</summary>
        private int _flingInFlight;

        public GestureDriver(ApiAdapter adapter)
        {
            _adapter = adapter;
        }

        // ----------------------------------------------------------------
        // Fling
        // ----------------------------------------------------------------

        /// <summary>
        /// Drives a <c>fling</c>: one touch that starts at the centre of the scroll container
        /// resolved from <c>widget_path</c>, moves in <c>direction</c> frame by frame and is
        /// lifted at the end. Params: <c>widget_path</c>, <c>direction</c> (required — up, down,
        /// left or right), and optionally <c>distance</c> (px, default 400) and
        /// <c>duration_ms</c> (default 120).
        /// </summary>
        public async Task<ActionResult> Fling(ActionRequest request)
        {
            PointerOwner pointer = _adapter.Router.Pointer;
            // Refused before the fling flag is taken, so a held pointer never counts as a running
            // fling.
            ActionResult? busy = _adapter.Router.Pointer.RefuseIfHeld(request.ActionType);
            if (busy != null) return busy;

            // Two flings at once would only interleave into a motion neither asked for.
            if (Interlocked.CompareExchange(ref _flingInFlight, 1, 0) != 0)
            {
                return ActionResult.Fail(
                    ActionError.ExecutionError,
                    "Another fling is already in progress; wait for it to finish before starting a new one");
            }
            try
            {
                // The pointer can still be taken between the refusal check above and this acquire;
                // a lost race is answered as busy rather than waited out.
                if (!pointer.TryAcquire())
                {
                    return PointerOwner.Busy("Another pointer action");
                }
                try
                {
                    return await FlingCore(request);
                }
                finally
                {
                    // Released before the fling flag is cleared, so a new fling never finds the
                    // flag free while the pointer is still held.
                    pointer.Release();
                }
            }
            finally
            {
                Interlocked.Exchange(ref _flingInFlight, 0);
            }
        }

        /// <summary>
        /// A <c>fling</c> action: validate the parameters, resolve the scroller on the UI thread,
        /// then deliver the touch - start, one move per planned frame, done - each step on the
        /// UI thread. A touch left down by a failure is cancelled.
        /// </summary>
        private async Task<ActionResult> FlingCore(ActionRequest request)
        {
            // A request with no params is treated as an empty set, so it fails on the missing
            // direction rather than on null.
            Dictionary<string, string> parms = request.Params ?? new Dictionary<string, string>();
            if (!parms.TryGetValue("direction", out string? direction))
            {
                return ActionResult.Fail(ActionError.MissingParam, "Fling action requires 'direction' parameter");
            }

            // Defaults stand only when the key is absent; a present but unparsable or non-positive
            // value is refused, not replaced.
            double distance = 400;
            double duration = 120;
            if (parms.TryGetValue("distance", out string? rawDistance)
                && !ActionParams.TryParsePositive(rawDistance, 100000, out distance))
            {
                return ActionResult.Fail(
                    ActionError.MissingParam,
                    $"Fling param 'distance' must be a positive number <= 100000 px, got '{rawDistance}'");
            }
            if (parms.TryGetValue("duration_ms", out string? rawDuration)
                && !ActionParams.TryParsePositive(rawDuration, GesturePlan.MaxDurationMs, out duration))
            {
                return ActionResult.Fail(
                    ActionError.MissingParam,
                    $"Fling param 'duration_ms' must be a positive number <= {GesturePlan.MaxDurationMs} ms " +
                    $"(500 frames), got '{rawDuration}'");
            }

            // Null means the direction was not recognised; an empty list means it was, but the
            // geometry produced no frames.
            IReadOnlyList<(float DX, float DY)>? frames = GesturePlan.Fling(direction, distance, duration);
            if (frames == null)
            {
                return ActionResult.Fail(ActionError.MissingParam, "Unknown fling direction: '" + direction + "'");
            }
            if (frames.Count == 0)
            {
                return ActionResult.Fail(
                    ActionError.MissingParam,
                    $"Fling geometry is empty for direction '{direction}', distance={distance}, duration_ms={duration}");
            }
            // The scroller and start point are read on the UI thread; every later touch step goes
            // back through it too.
            Setup setup = await _adapter.ExecuteOnMainLoop(() => Resolve(request.WidgetPath, direction), 5);
            if (setup.Error != null) return setup.Error;
            FlickableBase? flickable = setup.Flickable;
            float x = setup.StartX;
            float y = setup.StartY;

            // Set inside the UI-thread callback, so it is true only once TouchStart has actually
            // run.
            bool touchStarted = false;
            try
            {
                await _adapter.ExecuteOnMainLoop(() =>
                {
                    flickable.TouchStart(new TouchStartEvent { X = x, Y = y });
                    touchStarted = true;
                    return true;
                }, 5);
                foreach ((float dx, float dy) in frames)
                {
                    // The frames are offsets from the previous point, not from the start: frames
                    // (0,-10),(0,-10) from y=500 move to 490 then 480.
                    float mx = x + dx;
                    float my = y + dy;
                    // Copies are captured per frame, since the callback may run after x and y have
                    // moved on.
                    x = mx;
                    y = my;
                    await _adapter.ExecuteOnMainLoop(() =>
                    {
                        flickable.DoTouchMove(new TouchMoveEvent { X = mx, Y = my });
                        return true;
                    }, 5);
                }
                float fx = x;
                float fy = y;
                await _adapter.ExecuteOnMainLoop(() =>
                {
                    flickable.TouchDone(new TouchDoneEvent { X = fx, Y = fy });
                    // Cleared as soon as TouchDone runs, so a failure after it does not also
                    // cancel a lifted touch.
                    touchStarted = false;
                    return true;
                }, 5);
                touchStarted = false;
                return ActionResult.Ok();
            }
            catch (Exception ex) when (ex is not TimeoutException)
            {
                return ActionResult.Fail(ActionError.ExecutionError, "Fling failed: " + ex.Message);
            }
            finally
            {
                if (touchStarted)
                {
                    // A touch that was started but never lifted is cancelled, so no drag is left stuck.
                    try
                    {
                        await _adapter.ExecuteOnMainLoop(() =>
                        {
                            flickable.TouchCancel();
                            return true;
                        }, 5);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// A paced <c>drag</c>, holding the pointer throughout: prepared on the UI thread,
        /// played frame by frame against a wall clock, and its result built back on the UI thread.
        /// </summary>
        public Task<ActionResult> PacedDragAction(ActionRequest request)
        {
            return PacedDrag.RunHoldingPointer(_adapter.Router.Pointer, async () =>
            {
                (ActionResult? Error, ActionRouter.PacedDragRun Run) setup = await _adapter.ExecuteOnMainLoop(
                    () => (_adapter.Router.PrepareDrag(request, out ActionRouter.PacedDragRun run), run), 5);
                if (setup.Error != null) return setup.Error;

                // Started only after preparation, so the frames are timed from when play begins,
                // not from when the action was queued.
                Stopwatch clock = Stopwatch.StartNew();
                PacedDragOutcome outcome = await PacedDrag.Play(
                    setup.Run,
                    setup.Run.DurationMs,
                    work => _adapter.ExecuteOnMainLoop(work, 5),
                    () => clock.Elapsed.TotalMilliseconds);
                return await _adapter.ExecuteOnMainLoop(() => setup.Run.Result(outcome), 5);
            });
        }

        /// <summary>
        /// UI-thread half of a fling: guard the target, find its scroll container and that
        /// container's flickable, and the point the touch starts at.
        /// </summary>
        private Setup Resolve(string? widgetPath, string direction)
        {
            Widget? container = _adapter.Router.FindWidget(widgetPath);
            ActionResult? refusal = _adapter.Router.GuardTarget(container, widgetPath, "fling");
            if (refusal != null)
            {
                return new Setup(null, 0, 0, refusal);
            }

            // The scroll axis follows the direction: left and right seek a horizontal container,
            // up and down a vertical one.
            Widget? scrollTarget = ActionRouter.FindScrollContainer(
                container, ScrollRouting.IsHorizontal(direction));
            if (scrollTarget == null)
            {
                return new Setup(null, 0, 0, ActionRouter.NoScrollContainer(container, direction));
            }
            if (scrollTarget is PageGridWidget)
            {
                return new Setup(null, 0, 0, ActionResult.Fail(ActionError.NoHandler,
                    "fling is not supported on " + scrollTarget.GetType().Name));
            }
            if (ActionRouter.NoTouchScroll(scrollTarget))
            {
                return new Setup(null, 0, 0, ActionResult.Fail(ActionError.NoHandler,
                    "Scroll container '" + scrollTarget.Name
                    + "' has notouchscroll and does not accept touch-driven scroll"));
            }

            // The first of these types that matches supplies the flickable; a container of any
            // other type ends with no flickable and is refused.
            FlickableBase? flickable = (scrollTarget as ScrollPanel)?.ApiFlickable
                ?? (scrollTarget as DynamicList)?.ApiFlickable
                ?? (scrollTarget as ListWidget)?.ApiFlickable
                ?? (scrollTarget as GridWidget)?.ApiFlickable;
            if (flickable == null)
            {
                return new Setup(null, 0, 0, ActionResult.Fail(ActionError.NoHandler,
                    "Scroll container '" + scrollTarget.Name + "' has no flickable"));
            }
            (float x, float y) = ActionRouter.WidgetCenterAbsolute(scrollTarget);
            return new Setup(flickable, x, y, null);
        }
    }
}
