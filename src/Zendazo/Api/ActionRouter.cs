/*
 * Carries automation action requests out against a live widget tree held by the engine. Dispatch
 * resolves the request's widget path by instance id, then AutomationId, then name, preferring
 * visible matches. It rejects targets that are invisible, insensitive, not hit-testable for the
 * action, or behind a modal, then hands off to a per-action handler. Pointer actions bubble from
 * the target up through its parents until a widget with a matching handler is found, and scroll
 * and wheel actions climb to a scroll container chosen by ScrollRouting. A drag either runs whole
 * in one call or is prepared as a PacedDragRun that a caller steps across frames, and both compare
 * before and after snapshots of the source to report whether anything changed; key presses go
 * through the engine window's SendKey, found by reflection.
 */
using Base;
using QuameRio;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Zendazo.Api;

/// <summary>
/// Holds the engine, a cached reflection lookup for sending keys, the pointer ownership tracker and
/// the drop-files callback; every handler below reads the widget tree through the engine's window
/// list.
/// </summary>
public class ActionRouter
{
    private readonly QuameRio.Engine _engine;
    /// <summary>
    /// Window type that _sendKeyMethod was looked up for. When the engine's window has a different
    /// type, SendKeyToWindow repeats the lookup, so a missing SendKey method is remembered per type
    /// as a null.
    /// </summary>
    private Type _sendKeyTargetType;
    private MethodInfo _sendKeyMethod;

    /// <summary>
    /// Length, in milliseconds from the first probe, for which ReobserveDragEffect keeps probing a
    /// drag that first showed no change before settling on "none".
    /// </summary>
    internal const int DragEffectSettleWindowMs = 1000;
    /// <summary>
    /// Probe spacing paired with the settle window; at 50 ms apart, a 1000 ms window allows about
    /// twenty probes.
    /// </summary>
    internal const int DragEffectSettleIntervalMs = 50;

    /// <summary>
    /// Dispatch asks this before resolving any targeted action, and it may refuse depending on the
    /// action type.
    /// </summary>
    internal PointerOwner Pointer { get; } = new PointerOwner();

    public ActionRouter(QuameRio.Engine engine)
    {
        _engine = engine;
    }

    /// <summary>
    /// The centre of the widget in absolute coordinates; for a widget at (100, 40) sized 200 by 20
    /// this gives (200, 50).
    /// </summary>
    internal static (float x, float y) WidgetCenterAbsolute(Widget w) => WidgetPointAbsolute(w, 0.5f, 0.5f);

    /// <summary>
    /// Reads the per-type flag that turns off touch scrolling; a PageGridWidget reports it through
    /// ApiDisableDrag, and any other widget type counts as allowing it. DispatchWheel refuses wheel
    /// scrolling when this is true.
    /// </summary>
    internal static bool NoTouchScroll(Widget container)
    {
        if (container is ScrollPanel sp) return sp._notouchscroll;
        if (container is DynamicList dl) return dl._notouchscroll;
        if (container is PageGridWidget pg) return pg.ApiDisableDrag;
        return false;
    }

    /// <summary>
    /// A ListWidget, or any type not listed here, reports false and so is treated as a vertical
    /// scroller by FindScrollContainer and DispatchWheel.
    /// </summary>
    internal static bool IsHorizontalScroll(Widget container)
    {
        if (container is ScrollPanel sp) return sp.ScrollsHorizontally;
        if (container is DynamicList dl) return dl.ScrollsHorizontally;
        if (container is GridWidget gw) return gw.CanScrollInDirection(EventDirection.Horizontal);
        if (container is PageGridWidget pg) return pg.CanScrollInDirection(EventDirection.Horizontal);
        return false;
    }

    /// <summary>
    /// fx and fy are fractions of the widget's size added to its real location; a widget at x = 10
    /// and 80 wide with fx = 0.25 gives x = 30.
    /// </summary>
    private static (float x, float y) WidgetPointAbsolute(Widget w, float fx, float fy)
    {
        w.GetRealLocation(out var x, out var y);
        return (x + w.Size.Width * fx, y + w.Size.Height * fy);
    }

    /// <summary>
    /// Sets the engine's current mouse position to the same point the synthesized event will carry,
    /// so handlers that read the pointer and handlers that read the event agree.
    /// </summary>
    private (float x, float y) MovePointerTo(Widget w, float fx = 0.5f, float fy = 0.5f)
    {
        var point = WidgetPointAbsolute(w, fx, fy);
        _engine.CurrentMousePosition = new PointF(point.x, point.y);
        return point;
    }

    /// <summary>
    /// Returns a result for every request and throws only if a handler outside the bubbling wrapper
    /// does. Targetless requests skip lookup and every guard; targeted ones first pass the pointer
    /// check, then the widget lookup and GuardTarget, before the switch on the action type.
    /// </summary>
    public ActionResult Dispatch(ActionRequest request)
    {
        if (ActionTargeting.IsTargetless(request))
        {
            // Only navigate and dropfiles have their own targetless handlers; any other targetless
            // request is treated as a key press aimed at no widget.
            if (request.ActionType == "navigate") return DispatchNavigate(request.Params);
            if (request.ActionType == "dropfiles") return DropFilesDispatch.Dispatch(request, DropFilesHandler);
            return DispatchKeyPress(null, request.Params);
        }

        // Checked before the widget lookup, so a held pointer refuses the action even when the
        // widget path would not resolve.
        var refusal = Pointer.RefuseIfHeld(request.ActionType);
        if (refusal != null) return refusal;

        var target = FindWidget(request.WidgetPath);
        var guard = GuardTarget(target, request.WidgetPath, request.ActionType);
        if (guard != null) return guard;

        switch (request.ActionType)
        {
            case "click":
                {
                    // x and y are optional fractions of the target's size in [0,1]; omitted, the
                    // click lands at the centre of whichever widget handles it, and a bad value
                    // fails with MissingParam before any event is sent.
                    float fx = 0.5f, fy = 0.5f;
                    bool hasPoint = false;
                    if (request.Params != null)
                    {
                        if (request.Params.TryGetValue("x", out var xStr))
                        {
                            if (!ActionParams.TryParseFraction(xStr, out fx))
                                return ActionResult.Fail(ActionError.MissingParam, $"Click param 'x' must be a number in [0,1], got '{xStr}'");
                            hasPoint = true;
                        }

                        if (request.Params.TryGetValue("y", out var yStr))
                        {
                            if (!ActionParams.TryParseFraction(yStr, out fy))
                                return ActionResult.Fail(ActionError.MissingParam, $"Click param 'y' must be a number in [0,1], got '{yStr}'");
                            hasPoint = true;
                        }
                    }
                    // With an explicit point, the click position is computed on the original
                    // target, not on the ancestor that bubbling chose; without one, it is the
                    // handler's own centre.
                    return DispatchWithBubble(target,
                        w => w.Sensitive && (w.ClickDownAction != null || w.ClickUpAction != null || w.ClickAction != null),
                        handler =>
                        {
                            float hx, hy;
                            if (!hasPoint) (hx, hy) = MovePointerTo(handler);
                            else (hx, hy) = MovePointerTo(target, fx, fy);
                            var ev = new TouchStartEvent { Shifted = false, X = hx, Y = hy };
                            // A TouchStart followed at once by a TouchDone at the same point forms
                            // a complete press and release; the continuation passed to TouchStart
                            // does nothing.
                            handler.TouchStart(ev, () => { });
                            handler.TouchDone(new TouchDoneEvent { Shifted = false, X = hx, Y = hy });
                            return ActionResult.Ok();
                        });
                }
            case "rightclick":
                return DispatchWithBubble(target,
                    w => w.Sensitive && w.RightClickAction != null,
                    handler =>
                    {
                        var (x, y) = MovePointerTo(handler);
                        handler.TouchRightClick(new TouchRightClickEvent { Shifted = false, X = x, Y = y });
                        return ActionResult.Ok();
                    });
            // Runs the handler's LongPressAction script directly with a clickeventargs holding the
            // start event and the handler's centre in its own coordinates, then calls TouchCancel
            // on the handler.
            case "long_press":
                return DispatchWithBubble(target,
                    w => w.Sensitive && w.LongPressAction != null,
                    handler =>
                    {
                        var (x, y) = MovePointerTo(handler);
                        var startEvent = new TouchStartEvent { Shifted = false, X = x, Y = y };
                        var scope = handler.LongPressAction.CreateScope();
                        scope.Set("args", new clickeventargs(startEvent, handler, false, handler.Size.Width / 2f, handler.Size.Height / 2f));
                        scope.Run();
                        handler.TouchCancel();
                        return ActionResult.Ok();
                    });
            // The predicate accepts any widget, so the target itself handles hover and no bubbling
            // takes place.
            case "hover":
                return DispatchWithBubble(target,
                    w => true, // Any widget can receive hover (MouseEnter/MouseMove)
                    handler =>
                    {
                        var (x, y) = WidgetCenterAbsolute(handler);
                        // SynthesizeHover returning false is reported as a press holding the
                        // pointer.
                        if (!_engine.SynthesizeHover(x, y)) return PointerOwner.Busy("A press");
                        // Passes the handler's hovered, floated, tooltip and enter-action state to
                        // PointerOwner, which may refuse the action as having missed the target.
                        var refusal = PointerOwner.RefuseIfHoverMissedTarget(
                            handler.Name, handler.Hovered, handler.Floated, handler.HasToolTip,
                            handler.EnterAction != null);
                        if (refusal != null) return refusal;
                        // The tooltip is shown at once instead of after the usual hover delay.
                        handler.ShowToolTipImmediate();
                        return ActionResult.Ok();
                    });
            // As with hover, the target itself always handles; a false return from
            // SynthesizeUnhover is reported as a held press.
            case "unhover":
                return DispatchWithBubble(target,
                    w => true,
                    handler => _engine.SynthesizeUnhover() ? ActionResult.Ok() : PointerOwner.Busy("A press"));
            // Matches a widget with a click-down or click action; only the press half is sent, so
            // a later release action completes it.
            case "press":
                return DispatchWithBubble(target,
                    w => w.ClickDownAction != null || w.ClickAction != null,
                    handler =>
                    {
                        var (x, y) = MovePointerTo(handler);
                        // Only ClickDown, NOT ClickUp. ClickAction handlers often swipe/navigate
                        // blindly without checking which button was released, causing premature navigation.
                        handler.TouchStart(new TouchStartEvent { Shifted = false, X = x, Y = y }, () => { });
                        return ActionResult.Ok();
                    });
            // Sends only TouchDone, to the nearest widget with a click-up action, as the second
            // half of a press.
            case "release":
                return DispatchWithBubble(target,
                    w => w.ClickUpAction != null,
                    handler =>
                    {
                        var (x, y) = MovePointerTo(handler);
                        handler.TouchDone(new TouchDoneEvent { Shifted = false, X = x, Y = y });
                        return ActionResult.Ok();
                    });
            case "drag":
                return DispatchDrag(target, request.Params);
            case "state":
                return DispatchState(target, request.Params);
            case "input":
                return DispatchInput(target, request.Params);
            case "select":
                return DispatchSelect(target, request.Params);
            case "keypress":
                return DispatchKeyPress(target, request.Params);
            case "scroll":
                return DispatchScroll(target, request.Params);
            case "wheel":
                return DispatchWheel(target, request.Params);
            // Unknown action types fail only after the target has passed every guard.
            default:
                return ActionResult.Fail(ActionError.UnknownAction, $"Unknown action type: '{request.ActionType}'");
        }
    }

    /// <summary>
    /// Tests the target, then each parent in turn; the first widget that canHandle accepts runs
    /// handle, and an exception it throws becomes an ExecutionError. For a button inside a panel
    /// inside a window, where only the panel has a handler, the panel runs it. If none matches, the
    /// failure names the original target.
    /// </summary>
    private ActionResult DispatchWithBubble(Widget target, Func<Widget, bool> canHandle, Func<Widget, ActionResult> handle)
    {
        // Try the target itself first, then walk up the parent tree (within the same window).
        Widget current = target;
        while (current != null)
        {
            if (canHandle(current))
            {
                try { return handle(current); }
                catch (Exception ex) { return ActionResult.Fail(ActionError.ExecutionError, $"Action threw: {ex.Message}"); }
            }
            // Don't bubble past window boundaries (e.g., from a dialog widget into the main window)
            if (current is WindowWidget) break;
            current = current.Parent;
        }
        return ActionResult.Fail(ActionError.NoHandler, $"No handler found on widget '{target.Name}' or its ancestors");
    }

    /// <summary>
    /// Runs a whole drag inside this call: parse, refuse paced drags and held pointers, then take a
    /// baseline snapshot, synthesize the gesture and take an after snapshot. Baseline and after
    /// capture errors are handled inside RunDragWithEffect, so the catch below covers point
    /// resolution and the synthesized gesture.
    /// </summary>
    private ActionResult DispatchDrag(Widget target, Dictionary<string, string> parms)
    {
        // Validate BEFORE reading or moving the pointer, so a bad request never changes state.
        var parsed = ParseDrag(parms, out var drag);
        if (parsed != null) return parsed;

        // A positive duration_ms goes through PrepareDrag and PacedDragRun instead, which spread
        // the gesture over frames.
        if (drag.DurationMs > 0)
        {
            return ActionResult.Fail(
                ActionError.ExecutionError,
                "A drag with duration_ms is paced across frames by GestureDriver, not run in one drain");
        }

        // A press in flight owns the pointer.
        if (_engine.IsPointerHeld) return PointerOwner.Busy("A press");

        DragEffectRunResult session;
        try
        {
            session = RunDragWithEffect(
                () =>
                {
                    // Settle layout before capturing the baseline.
                    _engine.PumpLayoutInsideDrain();
                    return CaptureDragEffectSnapshot(target);
                },
                () =>
                {
                    // Points are resolved after the baseline layout pump, so they reflect the
                    // laid-out positions of the source and destination.
                    var (fromX, fromY, toX, toY) = ResolveDragPoints(target, drag);
                    return _engine.SynthesizeDrag(drag.Shifted,
                        fromX, fromY,
                        toX, toY,
                        drag.Steps);
                },
                () =>
                {
                    _engine.PumpLayoutInsideDrain();
                    return CaptureDragEffectSnapshot(target);
                });
        }
        catch (Exception ex)
        {
            return ActionResult.Fail(ActionError.ExecutionError, $"Drag threw: {ex.Message}");
        }

        // Turns the session into "changed", "none" or "unknown", or into a failure if the press
        // did not engage.
        return DragOutcome(session);
    }

    /// <summary>
    /// Prepares a paced drag without moving anything: checks the pointer, resolves and guards the
    /// target, and parses the parameters. On success it returns null and sets run; on any failure
    /// run stays null and the failure is returned.
    /// </summary>
    internal ActionResult PrepareDrag(ActionRequest request, out PacedDragRun run)
    {
        run = null;
        if (_engine.IsPointerHeld) return PointerOwner.Busy("A press");
        var target = FindWidget(request.WidgetPath);
        var guard = GuardTarget(target, request.WidgetPath, request.ActionType);
        if (guard != null) return guard;
        var parsed = ParseDrag(request.Params, out var drag);
        if (parsed != null) return parsed;
        run = new PacedDragRun(_engine, target, drag);
        return null;
    }

    /// <summary>
    /// A paced drag checks this between steps so a disposed source stops the gesture.
    /// </summary>
    internal static bool DragTargetAlive(Widget widget) => !widget.IsDisposed;

    /// <summary>
    /// Logs any baseline or after-snapshot error; the returned result depends only on
    /// ToActionResult.
    /// </summary>
    internal static ActionResult DragOutcome(DragEffectRunResult run)
    {
        if (run.BaselineObservationError != null)
            Log.WriteException(
                "action drag effect baseline observation failed before gesture",
                run.BaselineObservationError);
        if (run.ObservationError != null)
            Log.WriteException("action drag effect observation failed after gesture", run.ObservationError);
        return ToActionResult(run);
    }

    /// <summary>
    /// Grab and drop points default to the centre, with 20 steps and zero duration. Either
    /// Destination is set, or ByX and ByY give a pixel offset from the grab point.
    /// </summary>
    internal sealed class DragParams
    {
        public float FromFx = 0.5f, FromFy = 0.5f;
        public bool Shifted;
        public Widget Destination;
        public float ToFx = 0.5f, ToFy = 0.5f;
        public float ByX, ByY;
        public int Steps = 20;
        public double DurationMs;
    }

    /// <summary>
    /// Returns null on success with drag filled in, else the first failure. A null dictionary is
    /// read as empty and so fails on the missing destination. A non-empty "to" wins over by_x and
    /// by_y; to_x and to_y are read only with a destination; with by_x alone, ByY stays 0. Steps
    /// must lie in 1 to 500.
    /// </summary>
    internal ActionResult ParseDrag(Dictionary<string, string> parms, out DragParams drag)
    {
        var p = parms ?? new Dictionary<string, string>();
        drag = new DragParams();
        // Only "true" or "1" turns on shifted; any other value, or none, leaves it off.
        drag.Shifted = p.TryGetValue("shifted", out var sv) && (sv == "true" || sv == "1");

        if (p.TryGetValue("from_x", out var fxs) && !ActionParams.TryParseFraction(fxs, out drag.FromFx))
            return ActionResult.Fail(ActionError.MissingParam, $"Drag param 'from_x' must be a number in [0,1], got '{fxs}'");
        if (p.TryGetValue("from_y", out var fys) && !ActionParams.TryParseFraction(fys, out drag.FromFy))
            return ActionResult.Fail(ActionError.MissingParam, $"Drag param 'from_y' must be a number in [0,1], got '{fys}'");

        // The destination goes through FindWidget like the source, so it can be an id, an
        // AutomationId or a name, and it must be visible now.
        if (p.TryGetValue("to", out var toName) && !string.IsNullOrEmpty(toName))
        {
            var destination = FindWidget(toName);
            if (destination == null)
                return ActionResult.Fail(ActionError.StaleTarget, $"Drag destination '{toName}' not found — screen may have changed", GetScreenContext());
            if (!destination.ReallyVisible)
                return ActionResult.Fail(ActionError.NotVisible, $"Drag destination '{toName}' is not currently visible");
            drag.Destination = destination;
            if (p.TryGetValue("to_x", out var txs) && !ActionParams.TryParseFraction(txs, out drag.ToFx))
                return ActionResult.Fail(ActionError.MissingParam, $"Drag param 'to_x' must be a number in [0,1], got '{txs}'");
            if (p.TryGetValue("to_y", out var tys) && !ActionParams.TryParseFraction(tys, out drag.ToFy))
                return ActionResult.Fail(ActionError.MissingParam, $"Drag param 'to_y' must be a number in [0,1], got '{tys}'");
        }
        else if (p.ContainsKey("by_x") || p.ContainsKey("by_y"))
        {
            if (p.TryGetValue("by_x", out var bxs) && !ActionParams.TryParseFloat(bxs, out drag.ByX))
                return ActionResult.Fail(ActionError.MissingParam, $"Drag param 'by_x' must be a number, got '{bxs}'");
            if (p.TryGetValue("by_y", out var bys) && !ActionParams.TryParseFloat(bys, out drag.ByY))
                return ActionResult.Fail(ActionError.MissingParam, $"Drag param 'by_y' must be a number, got '{bys}'");
        }
        else
        {
            return ActionResult.Fail(ActionError.MissingParam, "Drag action requires a 'to' destination widget or a 'by_x'/'by_y' offset");
        }

        if (p.TryGetValue("steps", out var stepsStr) && !ActionParams.TryParseInt(stepsStr, 1, 500, out drag.Steps))
            return ActionResult.Fail(ActionError.MissingParam, $"Drag param 'steps' must be a positive integer <= 500, got '{stepsStr}'");
        // The duration rule belongs to PacedDrag; a value of 0 keeps the drag on the single-call
        // path.
        if (!PacedDrag.TryParseDuration(p, out drag.DurationMs))
            return ActionResult.Fail(ActionError.MissingParam, $"Drag param 'duration_ms' must be 0 or a number in (0, {PacedDrag.MaxDurationMs}] ms, got '{p["duration_ms"]}'");
        return null;
    }

    /// <summary>
    /// Converts fractions to absolute points. For a source at (0, 0) sized 100 by 40 with default
    /// fractions and by_x = 30, the grab point is (50, 20) and the drop point (80, 20).
    /// </summary>
    internal static (float fromX, float fromY, float toX, float toY) ResolveDragPoints(Widget target, DragParams drag)
    {
        var from = WidgetPointAbsolute(target, drag.FromFx, drag.FromFy);
        var fromX = from.x;
        var fromY = from.y;
        float toX, toY;
        if (drag.Destination != null)
        {
            var to = WidgetPointAbsolute(drag.Destination, drag.ToFx, drag.ToFy);
            toX = to.x;
            toY = to.y;
        }
        else
        {
            toX = fromX + drag.ByX;
            toY = fromY + drag.ByY;
        }
        return (fromX, fromY, toX, toY);
    }

    /// <summary>
    /// Each key names one state bit, with "true" or "1" setting it and any other value clearing it.
    /// Keys are applied in order, so an unknown key after valid ones returns a failure with the
    /// earlier bits already changed. Bit 64 is the insensitive bit that GuardTarget also checks.
    /// </summary>
    private ActionResult DispatchState(Widget widget, Dictionary<string, string> parms)
    {
        foreach (var kvp in parms)
        {
            bool value = kvp.Value == "true" || kvp.Value == "1";
            int flag = kvp.Key switch
            {
                "selected" => 1,
                "selected2" => 2,
                "marked" => 4,
                "checked" => 8,
                "hover" => 16,
                "pressed" => 32,
                "insensitive" => 64,
                _ => 0
            };
            if (flag == 0)
                return ActionResult.Fail(ActionError.MissingParam, $"Unknown state flag: '{kvp.Key}'. Valid: selected, selected2, marked, checked, hover, pressed, insensitive");

            widget.State.Set(flag, value);
        }
        return ActionResult.Ok();
    }

    /// <summary>
    /// The walk starts with the widget itself, so a scroll container can be its own target. Each
    /// candidate records its kind, whether it scrolls horizontally and, for a ListWidget, its
    /// no-scroll flag. ScrollRouting returns an index into the nearest-first list, and a negative
    /// index means no container.
    /// </summary>
    internal static Widget FindScrollContainer(Widget widget, bool wantsHorizontal,
        bool exactAxis = false, bool anyAxis = false)
    {
        // Walk up and collect the scroll candidates, nearest first, tagged with their kind;
        // ScrollRouting picks the one to use.
        var hops = new List<Widget>();
        var candidates = new List<ScrollCandidate>();
        for (Widget current = widget; current != null; current = current.Parent)
        {
            ScrollKind kind;
            if (current is ScrollPanel) kind = ScrollKind.ScrollPanel;
            else if (current is DynamicList) kind = ScrollKind.DynamicList;
            else if (current is ListWidget) kind = ScrollKind.List;
            else if (current is GridWidget) kind = ScrollKind.Grid;
            else if (current is PageGridWidget) kind = ScrollKind.PageGrid;
            else continue;
            hops.Add(current);
            candidates.Add(new ScrollCandidate(kind, IsHorizontalScroll(current),
                current is ListWidget liw && liw._noscroll));
        }
        var index = anyAxis
            ? ScrollRouting.FindAnyAxisIndex(candidates)
            : ScrollRouting.FindIndex(candidates, wantsHorizontal, exactAxis);
        if (index >= 0) return hops[index];
        return null;
    }

    /// <summary>
    /// With a direction, the message names the axis that ScrollRouting infers from it.
    /// </summary>
    internal static ActionResult NoScrollContainer(Widget widget, string direction = null)
    {
        var message = direction != null
            ? $"Widget '{widget.Name}' has no scrollable ancestor on the '{(ScrollRouting.IsHorizontal(direction) ? "horizontal" : "vertical")}' axis"
            : $"Widget '{widget.Name}' has no scrollable ancestor";
        return ActionResult.Fail(ActionError.NoHandler, message);
    }

    /// <summary>
    /// Jumps to the start of the container; a PageGridWidget goes to its home page. Other widget
    /// types return false, which DispatchScrollPosition reports as unsupported.
    /// </summary>
    private static bool TryScrollToStart(Widget container)
    {
        switch (container)
        {
            case ScrollPanel sp: sp.method_scroll_to_start(); return true;
            case DynamicList dl: dl.method_scroll_to_start(); return true;
            case ListWidget lw: lw.method_scroll_to_start(); return true;
            case GridWidget gw: gw.method_scroll_to_start(); return true;
            case PageGridWidget pg: pg.method_scroll_to_home(); return true;
            default: return false;
        }
    }

    private static bool TryScrollToEnd(Widget container)
    {
        switch (container)
        {
            case ScrollPanel sp: sp.method_scroll_to_end(); return true;
            case DynamicList dl: dl.method_scroll_to_end(); return true;
            case ListWidget lw: lw.method_scroll_to_end(); return true;
            case GridWidget gw: gw.method_scroll_to_end(); return true;
            case PageGridWidget pg: pg.method_scroll_to_end(); return true;
            default: return false;
        }
    }

    /// <summary>
    /// Only "top" and "bottom" are accepted, mapped to start and end; the container comes from an
    /// any-axis search.
    /// </summary>
    private static ActionResult DispatchScrollPosition(Widget container, string position)
    {
        switch (position)
        {
            case "top":
                if (!TryScrollToStart(container))
                    return ActionResult.Fail(ActionError.NoHandler, $"Scroll container '{container.Name}' does not support scrolling to the top");
                return ActionResult.Ok();
            case "bottom":
                if (!TryScrollToEnd(container))
                    return ActionResult.Fail(ActionError.NoHandler, $"Scroll container '{container.Name}' does not support scrolling to the bottom");
                return ActionResult.Ok();
            default:
                return ActionResult.Fail(ActionError.MissingParam, $"Unknown scroll position: '{position}'");
        }
    }

    /// <summary>
    /// ParsePixels chooses the mode. Rows mode falls back to one directional step, a page grid
    /// cannot take pixel scroll, and otherwise the parsed amount times DirectionSign(direction) is
    /// passed to method_scroll_by; a sign of -1 with 120 pixels passes -120.
    /// </summary>
    private static ActionResult DispatchScrollPixels(Widget container, string direction, string pixelsStr)
    {
        var error = ScrollRouting.ParsePixels(pixelsStr, container is PageGridWidget, out var amount, out var mode);
        if (error != null) return error;
        if (mode == PixelScrollMode.Rows) return DispatchScrollDirection(container, direction);
        if (mode == PixelScrollMode.Unsupported)
            return ActionResult.Fail(ActionError.NoHandler, "pixel scroll is not supported on page grid");

        var delta = ScrollRouting.DirectionSign(direction) * amount;
        switch (container)
        {
            case ScrollPanel sp: sp.method_scroll_by(delta); break;
            case DynamicList dl: dl.method_scroll_by(delta); break;
            case ListWidget lw: lw.method_scroll_by(delta); break;
            case GridWidget gw: gw.method_scroll_by(delta); break;
            default: return ActionResult.Fail(ActionError.NoHandler, $"Pixel scroll is not supported on '{container.Name}'");
        }
        return ActionResult.Ok();
    }

    /// <summary>
    /// One step per call. ScrollPanel, DynamicList and GridWidget fold right into down and left
    /// into up, and GridWidget moves by a page; ListWidget takes only up and down; PageGridWidget
    /// takes only left and right, one page each. Any other pairing falls through to NoHandler.
    /// </summary>
    private static ActionResult DispatchScrollDirection(Widget container, string direction)
    {
        switch (container)
        {
            case ScrollPanel sp:
                switch (direction)
                {
                    case "down": case "right": sp.method_scroll_row_down(); return ActionResult.Ok();
                    case "up": case "left": sp.method_scroll_row_up(); return ActionResult.Ok();
                }
                break;
            case DynamicList dl:
                switch (direction)
                {
                    case "down": case "right": dl.method_scroll_row_down(); return ActionResult.Ok();
                    case "up": case "left": dl.method_scroll_row_up(); return ActionResult.Ok();
                }
                break;
            case ListWidget lw:
                switch (direction)
                {
                    case "down": lw.method_scroll_row_down(); return ActionResult.Ok();
                    case "up": lw.method_scroll_row_up(); return ActionResult.Ok();
                }
                break;
            case GridWidget gw:
                switch (direction)
                {
                    case "down": case "right": gw.method_scroll_page_down(); return ActionResult.Ok();
                    case "up": case "left": gw.method_scroll_page_up(); return ActionResult.Ok();
                }
                break;
            case PageGridWidget pg:
                switch (direction)
                {
                    case "right": pg.method_page_down(); return ActionResult.Ok();
                    case "left": pg.method_page_up(); return ActionResult.Ok();
                }
                break;
        }
        return ActionResult.Fail(ActionError.NoHandler, $"Scroll container '{container.Name}' does not scroll '{direction}'");
    }

    // Snapshot this widget's position and its nearest scroll container, so a drag can be
    // compared before and after dispatch.
    private static DragEffectSnapshot CaptureDragEffectSnapshot(Widget source)
    {
        source.GetRealLocation(out var x, out var y);
        var container = FindDragContainer(source);
        // A page grid reports its DragEffectScrollOffset in place of a scroll position; with no
        // container the position is null.
        double? position = container switch
        {
            ScrollPanel sp => sp.property_scroll_position,
            DynamicList dl => dl.property_scroll_position,
            ListWidget lw => lw.property_scroll_position,
            GridWidget gw => gw.property_scroll_position,
            PageGridWidget pg => pg.DragEffectScrollOffset,
            _ => null,
        };
        return new DragEffectSnapshot(x, y, container, position, ContentSignature(container),
            container is PageGridWidget);
    }

    /// <summary>
    /// The nearest scrollable widget, counting the widget itself, chosen by type alone and not by
    /// axis, unlike FindScrollContainer.
    /// </summary>
    private static Widget FindDragContainer(Widget widget)
    {
        for (Widget current = widget; current != null; current = current.Parent)
        {
            if (current is ScrollPanel or DynamicList or ListWidget or GridWidget or PageGridWidget)
                return current;
        }
        return null;
    }

    // The scroll container's visible content: the text-bearing widgets under it that are
    // currently visible, read from their own location and text. Scrolling re-lays-out rows
    // rather than translating the container, so an in-bounds row carries different text
    // after a scroll while the position stays put.
    internal static string ContentSignature(Widget container)
    {
        // With no container there is no signature, so two snapshots without a container match on
        // content.
        if (container == null) return null;
        var rows = new List<(float y, float x, string text)>();
        CollectVisibleText(container, rows);
        return ContentSignature(rows);
    }

    /// <summary>
    /// A widget that is not really visible is skipped together with its whole subtree. Text comes
    /// from a property_text property found by reflection, and only non-empty text is recorded, with
    /// the widget's absolute location for sorting.
    /// </summary>
    private static void CollectVisibleText(Widget widget, List<(float y, float x, string text)> into)
    {
        if (!widget.ReallyVisible) return;

        var text = widget.GetType().GetProperty("property_text")?.GetValue(widget)?.ToString();
        if (!string.IsNullOrEmpty(text))
        {
            widget.GetRealLocation(out var x, out var y);
            into.Add((y, x, text));
        }
        foreach (var child in widget.AllChildren) CollectVisibleText(child, into);
    }

    /// <summary>
    /// position wins over direction when both are given, and it searches for a container on any
    /// axis. Otherwise the direction is validated, picks the axis, and is carried out as a pixel
    /// scroll when pixels is present or as a single step when not.
    /// </summary>
    private ActionResult DispatchScroll(Widget widget, Dictionary<string, string> parms)
    {
        parms.TryGetValue("direction", out var direction);
        var hasPosition = parms.TryGetValue("position", out var position);
        if (!hasPosition && direction == null)
            return ActionResult.Fail(ActionError.MissingParam, "Scroll action requires 'direction' or 'position' parameter");

        if (hasPosition)
        {
            var posTarget = FindScrollContainer(widget, wantsHorizontal: false, anyAxis: true);
            if (posTarget == null) return NoScrollContainer(widget);
            return DispatchScrollPosition(posTarget, position);
        }

        var validation = ScrollRouting.ValidateDirection(direction);
        if (validation != null) return validation;
        var wantsHorizontal = ScrollRouting.IsHorizontal(direction);
        var container = FindScrollContainer(widget, wantsHorizontal);
        if (container == null) return NoScrollContainer(widget, direction);

        if (parms.TryGetValue("pixels", out var pixelsStr))
            return DispatchScrollPixels(container, direction, pixelsStr);
        return DispatchScrollDirection(container, direction);
    }

    /// <summary>
    /// Two modes. With axis horizontal, the event goes straight to the widget itself with no
    /// bubbling, and the widget must report that its horizontal wheel handler ran. Otherwise a
    /// direction is sent to the nearest scroll container on that axis.
    /// </summary>
    private ActionResult DispatchWheel(Widget widget, Dictionary<string, string> parms)
    {
        if (parms.TryGetValue("axis", out var axis) && axis == "horizontal")
        {
            if (widget.HorizontalWheelAction == null || !widget.Sensitive)
                return ActionResult.Fail(ActionError.NoHandler, $"Widget '{widget.Name}' has no sensitive hwheel handler");

            // amount defaults to 0 lines when omitted.
            double amount = 0;
            if (parms.TryGetValue("amount", out var amountStr))
            {
                if (!ActionParams.TryParseFloat(amountStr, out var a))
                    return ActionResult.Fail(ActionError.MissingParam, $"Wheel param 'amount' must be a number, got '{amountStr}'");
                amount = a;
            }

            WheelPhase? phase = null;
            if (parms.TryGetValue("phase", out var phaseStr))
            {
                phase = phaseStr switch
                {
                    "progress" => WheelPhase.InProgress,
                    "final" => WheelPhase.Final,
                    "canceled" => WheelPhase.Canceled,
                    _ => null,
                };
                if (phase == null)
                    return ActionResult.Fail(ActionError.MissingParam, $"Wheel param 'phase' must be progress, final or canceled, got '{phaseStr}'");
            }

            var (wx, wy) = WidgetCenterAbsolute(widget);
            // A phase marks the event as a trackpad pixel event; the direction is horizontal only
            // for progress and final, so canceled, or no phase, sends the vertical direction.
            var wheelEv = new MouseWheelEvent
            {
                X = wx,
                Y = wy,
                HorizontalLines = amount,
                IsPixels = phase != null,
                FromTrackpad = phase != null,
                Phase = phase,
                Direction = phase is WheelPhase.InProgress or WheelPhase.Final
                    ? EventDirection.Horizontal
                    : EventDirection.Vertical,
            };
            widget.MouseWheel(wheelEv);
            if (!wheelEv.RanHorizontalWheel)
                return ActionResult.Fail(ActionError.NoHandler, $"Widget '{widget.Name}' did not run its hwheel handler");
            return ActionResult.Ok();
        }

        // Vertical wheel mode: direction is required and picks the axis for the container search.
        if (!parms.TryGetValue("direction", out var direction))
            return ActionResult.Fail(ActionError.MissingParam, "Wheel action requires 'direction' parameter");
        var validation = ScrollRouting.ValidateDirection(direction);
        if (validation != null) return validation;
        var wantsHorizontal = ScrollRouting.IsHorizontal(direction);
        var container = FindScrollContainer(widget, wantsHorizontal);
        if (container == null) return NoScrollContainer(widget, direction);
        // A container that turns off touch scrolling refuses wheel scrolling too.
        if (NoTouchScroll(container))
            return ActionResult.Fail(ActionError.NoHandler,
                $"Scroll container '{container.Name}' has notouchscroll and does not accept wheel scroll");

        var count = 1;
        // count defaults to 1 and must lie in 1 to 500.
        if (parms.TryGetValue("count", out var countStr) && !ActionParams.TryParseInt(countStr, 1, 500, out count))
            return ActionResult.Fail(ActionError.MissingParam, $"Wheel param 'count' must be a positive integer <= 500, got '{countStr}'");

        double delta = ScrollRouting.DirectionSign(direction) * count;
        // A page grid turns pages through ScrollRouting.PageWheel instead of receiving a wheel
        // event.
        if (container is PageGridWidget pg)
        {
            ScrollRouting.PageWheel(direction, count, pg.method_page_down, pg.method_page_up);
            return ActionResult.Ok();
        }
        // A horizontally scrolling grid receives the delta as horizontal lines; every other
        // container gets it as vertical lines. For count 3, delta is DirectionSign(direction)
        // times 3.
        var horizontalGridWheel = container is GridWidget gw && IsHorizontalScroll(gw);
        // The pointer is moved to the container's centre, the same point the event carries.
        var (x, y) = MovePointerTo(container);
        var generic = new MouseWheelEvent { X = x, Y = y };
        generic.VerticalLines = horizontalGridWheel ? 0 : delta;
        generic.HorizontalLines = horizontalGridWheel ? delta : 0;
        generic.IsPixels = false;
        generic.Phase = null;
        container.MouseWheel(generic);
        return ActionResult.Ok();
    }

    /// <summary>
    /// Sends the key through a public instance SendKey method on the engine's window, found by
    /// reflection and cached per window type. A missing window or method throws
    /// NotSupportedException, which the key handlers turn into an ExecutionError.
    /// </summary>
    private void SendKeyToWindow(KeyEvent ev)
    {
        var window = _engine.Window;
        var windowType = window?.GetType();
        if (windowType == null)
            throw new NotSupportedException("Engine has no Window — cannot send keys");

        if (windowType != _sendKeyTargetType)
        {
            _sendKeyMethod = windowType.GetMethod("SendKey", BindingFlags.Public | BindingFlags.Instance);
            _sendKeyTargetType = windowType;
        }

        if (_sendKeyMethod == null)
            throw new NotSupportedException($"Window does not support SendKey on this platform ({windowType.Name})");

        _sendKeyMethod.Invoke(window, new object[] { ev });
    }

    /// <summary>
    /// widget is null for targetless key presses. If text is present it wins over key and is sent
    /// one character at a time; otherwise key is sent as one event. modified upper-cases the key
    /// name, and a failure partway through text leaves the earlier characters already sent.
    /// </summary>
    private ActionResult DispatchKeyPress(Widget widget, Dictionary<string, string> parms)
    {
        bool modified = parms.TryGetValue("modified", out var modVal) && (modVal == "true" || modVal == "1");
        bool shifted = parms.TryGetValue("shifted", out var shiftVal) && (shiftVal == "true" || shiftVal == "1");

        // Activate the target widget (give it focus)
        if (widget != null)
        {
            try
            {
                // Any widget type with a public method_activate is activated first, and an
                // exception from it is swallowed so the keys are still sent.
                var activateMethod = widget.GetType().GetMethod("method_activate");
                if (activateMethod != null)
                    activateMethod.Invoke(widget, null);
            }
            catch { }
        }

        // Handle text input — send each character as a keypress
        if (parms.TryGetValue("text", out var text))
        {
            try
            {
                foreach (var ch in text)
                {
                    // A space goes as the key name SPACE; every other character goes as itself.
                    var key = ch switch
                    {
                        ' ' => "SPACE",
                        _ => ch.ToString()
                    };
                    // Shift is set for an upper-case character even without shifted, so "Ab" sends
                    // A shifted and b unshifted.
                    bool needsShift = shifted || char.IsUpper(ch);
                    if (modified)
                        key = key.ToUpperInvariant();
                    var ev = new KeyEvent(modified, key)
                    {
                        IsShifted = needsShift
                    };
                    SendKeyToWindow(ev);
                }
                return ActionResult.Ok();
            }
            catch (Exception ex)
            {
                return ActionResult.Fail(ActionError.ExecutionError, $"text input failed: {ex.Message}");
            }
        }

        // Handle single key press
        if (!parms.TryGetValue("key", out var keyChar))
            return ActionResult.Fail(ActionError.MissingParam, "keypress action requires 'key' or 'text' parameter");

        try
        {
            if (modified)
                keyChar = keyChar.ToUpperInvariant();
            var ev = new KeyEvent(modified, keyChar) { IsShifted = shifted };
            SendKeyToWindow(ev);
            return ActionResult.Ok();
        }
        catch (Exception ex)
        {
            return ActionResult.Fail(ActionError.ExecutionError, $"keypress failed: {ex.Message}");
        }
    }

    /// <summary>
    /// An InputWidget gets its stored text set by reflection, is activated, and then has its
    /// ActionChange script run with the new text. Any other widget needs a writable property_text,
    /// and if it has none the action fails with NoHandler.
    /// </summary>
    private ActionResult DispatchInput(Widget widget, Dictionary<string, string> parms)
    {
        if (!parms.TryGetValue("text", out var text))
            return ActionResult.Fail(ActionError.MissingParam, "Input action requires 'text' parameter");

        try
        {
            // Try InputWidget specifically — set both _str and fire ActionChange
            if (widget is InputWidget iw)
            {
                // Set the internal _str field FIRST so ApplyText reads the right value
                var strField = typeof(InputWidget).GetInstanceField("_str");
                if (strField != null) strField.SetValue(iw, text);

                // Activate to set up internal state
                iw.method_activate();

                // Fire the ActionChange lambda with args.Self so ApplyText works
                if (iw.ActionChange != null)
                {
                    var scope = iw.ActionChange.CreateScope();
                    var args = new InputWidget.changehandlerargs { Self = iw, Text = text };
                    scope.Set("args", args);
                    scope.Run();
                }
                return ActionResult.Ok();
            }

            // Generic: try property_text property on any widget
            var prop = widget.GetType().GetProperty("property_text");
            if (prop != null && prop.CanWrite)
            {
                prop.SetValue(widget, text);
                return ActionResult.Ok();
            }

            return ActionResult.Fail(ActionError.NoHandler, $"Widget '{widget.Name}' does not accept text input");
        }
        catch (Exception ex)
        {
            return ActionResult.Fail(ActionError.ExecutionError, $"Input failed: {ex.Message}");
        }
    }

    /// <summary>
    /// The index counts the visible widgets in AllChildren order; with children A visible, B hidden
    /// and C visible, index 1 picks C. The chosen item must have a click action, which method_click
    /// then triggers.
    /// </summary>
    private ActionResult DispatchSelect(Widget widget, Dictionary<string, string> parms)
    {
        if (!parms.TryGetValue("index", out var indexStr) || !ActionParams.TryParseInt(indexStr, out var index))
            return ActionResult.Fail(ActionError.MissingParam, "Select action requires integer 'index' parameter");

        var children = widget.AllChildren.Where(c => c.ReallyVisible).ToList();
        if (index < 0 || index >= children.Count)
            return ActionResult.Fail(ActionError.OutOfRange, $"Index {index} out of range (list has {children.Count} visible items)");

        var selected = children[index];
        if (selected.ClickAction != null)
        {
            selected.method_click();
            return ActionResult.Ok();
        }

        return ActionResult.Fail(ActionError.NoHandler, $"List item [{index}] has no click handler");
    }

    /// <summary>
    /// Looks the target up by name only, not by id or AutomationId; a missing widget and a widget
    /// without a click action both fail as StaleTarget.
    /// </summary>
    private ActionResult DispatchNavigate(Dictionary<string, string> parms)
    {
        if (!parms.TryGetValue("target", out var targetName))
            return ActionResult.Fail(ActionError.MissingParam, "Navigate action requires 'target' parameter");

        var navTarget = FindWidgetByName(targetName);
        if (navTarget?.ClickAction != null)
        {
            navTarget.method_click();
            return ActionResult.Ok();
        }

        return ActionResult.Fail(ActionError.StaleTarget, $"Navigation target '{targetName}' not found");
    }

    // --- Widget search ---

    public Widget FindWidget(string path)
    {
        // A null or empty path finds nothing, which GuardTarget reports as a stale target.
        if (string.IsNullOrEmpty(path)) return null;

        // Stable selectors: a bare instance ID, or the AutomationId a widget declared.
        // Tried before the name walk, so a name that collides with an id'd widget never
        // shadows it.
        if (ActionParams.TryParseInstanceId(path, out var id))
        {
            // An id that parses but matches no widget falls through to the AutomationId and name
            // searches.
            var byId = FindWidgetById(id);
            if (byId != null) return byId;
        }

        var byAutomationId = FindWidgetByAutomationId(path);
        if (byAutomationId != null) return byAutomationId;

        return FindWidgetByName(path);
    }

    /// <summary>
    /// Searches every window, visible or not, first for a visible holder of the id and only then
    /// for any holder.
    /// </summary>
    private Widget FindWidgetByAutomationId(string automationId)
    {
        var windows = _engine.GetWindows();
        // Visible matches first; a hidden widget that still holds the id is the last resort.
        foreach (var w in windows)
        {
            var hit = SearchByAutomationId(w, automationId, requireVisible: true);
            if (hit != null) return hit;
        }
        foreach (var w in windows)
        {
            var hit = SearchByAutomationId(w, automationId, requireVisible: false);
            if (hit != null) return hit;
        }
        return null;
    }

    /// <summary>
    /// Depth-first, testing the widget itself before its children, so the first match in tree order
    /// wins.
    /// </summary>
    private Widget SearchByAutomationId(Widget widget, string automationId, bool requireVisible)
    {
        if (widget.AutomationId == automationId && (!requireVisible || widget.ReallyVisible))
            return widget;
        foreach (var child in widget.AllChildren)
        {
            var found = SearchByAutomationId(child, automationId, requireVisible);
            if (found != null) return found;
        }
        return null;
    }

    /// <summary>
    /// Ids are matched with no visibility preference, in window order.
    /// </summary>
    private Widget FindWidgetById(ulong id)
    {
        var windows = _engine.GetWindows();
        foreach (var w in windows)
        {
            var found = SearchById(w, id);
            if (found != null) return found;
        }
        return null;
    }

    private Widget SearchById(Widget widget, ulong id)
    {
        if (widget.Id == id) return widget;
        foreach (var child in widget.AllChildren)
        {
            var found = SearchById(child, id);
            if (found != null) return found;
        }
        return null;
    }

    private Widget FindWidgetByName(string name)
    {
        // Prefer visible matches — workspace switching creates ghost widgets that share names
        var windows = _engine.GetWindows().Where(w => w.ReallyVisible).ToList();
        // Only visible windows are searched in either pass, and a window's own name is tested only
        // in the first; the second pass lets hidden descendants inside visible windows match.
        foreach (var w in windows)
        {
            if (w.RawName == name) return w;
            var found = SearchByName(w, name, requireVisible: true);
            if (found != null) return found;
        }
        // Fallback: search hidden widgets if no visible match
        foreach (var w in windows)
        {
            var found = SearchByName(w, name, requireVisible: false);
            if (found != null) return found;
        }
        return null;
    }

    /// <summary>
    /// Tests children and not the parent itself, depth-first, so the first matching descendant in
    /// tree order wins.
    /// </summary>
    private Widget SearchByName(Widget parent, string name, bool requireVisible)
    {
        foreach (var child in parent.AllChildren)
        {
            if (child.RawName == name && (!requireVisible || child.ReallyVisible))
                return child;
            var found = SearchByName(child, name, requireVisible);
            if (found != null) return found;
        }
        return null;
    }

    // --- Widget state checks ---

    private static Widget ContainingWindow(Widget widget)
    {
        // Walks to the root of the tree; the root need not be a WindowWidget.
        var root = widget;
        while (root.Parent != null) root = root.Parent;
        return root;
    }

    /// <summary>
    /// Null when no visible dialog window exists.
    /// </summary>
    public string ActiveModalName() => FindActiveModal()?.RawName;

    /// <summary>
    /// Returns null when the target may be acted on, else the first failure in this order: not
    /// found, with screen context; not visible; insensitive or holding state bit 64; not
    /// hit-testable for this action; blocked by a modal, with the dialog's actions.
    /// </summary>
    internal ActionResult GuardTarget(Widget target, string widgetPath, string actionType)
    {
        if (target == null)
            return ActionResult.Fail(ActionError.StaleTarget, $"Widget '{widgetPath}' not found — screen may have changed", GetScreenContext());

        if (!target.ReallyVisible)
            return ActionResult.Fail(ActionError.NotVisible, $"Widget '{widgetPath}' is not currently visible");

        if (!target.Sensitive || target.State.ContainsPlus(64))
            return ActionResult.Fail(ActionError.Disabled, $"Widget '{widgetPath}' is disabled (insensitive)");

        var hitRefusal = ActionTargeting.HitTestRefusal(actionType, target.HitTestable, widgetPath);
        if (hitRefusal != null)
            return hitRefusal;

        var modal = BlockingModal(target);
        if (modal != null)
            return ActionResult.Fail(ActionError.ModalBlocking, $"Modal dialog '{modal.Name}' is blocking", GetModalContext(modal));

        return null;
    }

    /// <summary>
    /// Uses the topmost visible dialog. A target whose window sits at or above that dialog in the
    /// window list is not blocked; with windows [main, dialog], a target in main (index 0) is
    /// blocked and one in the dialog (index 1) is not. A target outside any WindowWidget counts as
    /// index -1 and is blocked.
    /// </summary>
    internal WindowWidget BlockingModal(Widget target)
    {
        var modal = FindActiveModal();
        if (modal == null) return null;
        // A widget with the dialog_backdrop AutomationId stays reachable even while a modal is
        // open.
        if (target.AutomationId == "dialog_backdrop") return null;

        var windows = _engine.GetWindows();
        var modalIndex = windows.IndexOf(modal);
        var targetWindow = ContainingWindow(target) as WindowWidget;
        if ((targetWindow != null ? windows.IndexOf(targetWindow) : -1) >= modalIndex)
            return null;

        return modal;
    }

    /// <summary>
    /// Scans from the end of the window list, so the last visible Dialog or DialogWidget is
    /// returned.
    /// </summary>
    private WindowWidget FindActiveModal()
    {
        var windows = _engine.GetWindows();
        for (int i = windows.Count - 1; i >= 0; i--)
        {
            var w = windows[i];
            if (!w.ReallyVisible) continue;
            if (w is Dialog || w is DialogWidget) return w;
        }
        return null;
    }

    // --- Drop files ---

    public Func<string[], DropOutcome> DropFilesHandler { get; set; }

    // --- Context helpers ---

    private Dictionary<string, object> GetScreenContext()
    {
        // The first visible window in list order names the current screen, or "unknown" when none
        // is visible.
        var windows = _engine.GetWindows();
        var active = windows.FirstOrDefault(w => w.ReallyVisible);
        return new Dictionary<string, object>
        {
            ["current_screen"] = active?.Name ?? "unknown"
        };
    }

    /// <summary>
    /// Lists the dialog's visible children in AllChildren that have a click action, by name or, if
    /// unnamed, by type name.
    /// </summary>
    private Dictionary<string, object> GetModalContext(Widget modal)
    {
        var actions = new List<string>();
        foreach (var child in modal.AllChildren)
        {
            if (child.ClickAction != null && child.ReallyVisible)
                actions.Add(child.Name ?? child.GetType().Name);
        }
        return new Dictionary<string, object>
        {
            ["dialog"] = modal.Name,
            ["available_actions"] = actions
        };
    }

    internal readonly struct DragEffectSnapshot
    {
        internal readonly float X;
        internal readonly float Y;
        /// <summary>
        /// Stored as object, so DragEffectChanged compares containers by reference.
        /// </summary>
        internal readonly object ScrollContainer;
        internal readonly double? ScrollPosition;
        internal readonly string Content;
        internal readonly bool IsPageGrid;

        internal DragEffectSnapshot(
            float x, float y, object scrollContainer, double? scrollPosition, string content,
            bool isPageGrid = false)
        {
            this.IsPageGrid = isPageGrid;
            X = x;
            Y = y;
            ScrollContainer = scrollContainer;
            ScrollPosition = scrollPosition;
            Content = content;
        }
    }

    /// <summary>
    /// Sorts rows top to bottom, then left to right, and joins their text with U+001F; rows (y 20,
    /// "B") and (y 10, "A") give "A", the separator, then "B".
    /// </summary>
    internal static string ContentSignature(
        IEnumerable<(float y, float x, string text)> rows)
    {
        var ordered = rows.ToList();
        ordered.Sort((a, b) => a.y != b.y
            ? a.y.CompareTo(b.y)
            : a.x.CompareTo(b.x));
        return string.Join("\u001F", ordered.Select(r => r.text));
    }

    /// <summary>
    /// Two page-grid snapshots differ only by container or offset, since a page grid's pages may
    /// move the source without it counting. Otherwise any change in the source's absolute position,
    /// the container reference, the scroll position (two nulls match) or the ordinal content
    /// signature counts as a change.
    /// </summary>
    internal static bool DragEffectChanged(DragEffectSnapshot before, DragEffectSnapshot after)
    {
        // PageGrid: only the container and its scroll offset count.
        if (before.IsPageGrid && after.IsPageGrid)
            return before.ScrollContainer != after.ScrollContainer
                || before.ScrollPosition != after.ScrollPosition;
        if (before.X != after.X) return true;
        if (before.Y != after.Y) return true;
        if (before.ScrollContainer != after.ScrollContainer) return true;
        if (before.ScrollPosition != after.ScrollPosition) return true;
        // With position and scroll unchanged, the visible content tells a reorder apart from a miss.
        return !string.Equals(before.Content, after.Content, StringComparison.Ordinal);
    }

    /// <summary>
    /// A press that did not engage fails with an ExecutionError. Otherwise the effect is returned
    /// as context, and a "none" result also carries the re-observe probe so the caller can look
    /// again later.
    /// </summary>
    internal static ActionResult ToActionResult(DragEffectRunResult drag)
    {
        if (!drag.GestureSucceeded)
            return ActionResult.Fail(
                ActionError.ExecutionError,
                "Drag press did not engage a widget at the grab point, so nothing moved. The source may be occluded, off-screen, or zero-sized.");
        var result = ActionResult.Ok();
        result.Context = new Dictionary<string, object> { ["effect"] = drag.Effect };
        if (drag.Effect == "none") result.DragEffectProbe = drag.Reobserve;
        return result;
    }

    /// <summary>
    /// Effect is null when the gesture failed, and otherwise "changed", "none" or "unknown";
    /// Reobserve is set only for "none".
    /// </summary>
    internal readonly struct DragEffectRunResult
    {
        internal readonly bool GestureSucceeded;
        internal readonly string Effect;
        internal readonly Exception BaselineObservationError;
        internal readonly Exception ObservationError;
        internal readonly Func<bool> Reobserve;

        internal DragEffectRunResult(
            bool gestureSucceeded,
            string effect,
            Exception baselineObservationError,
            Exception observationError,
            Func<bool> reobserve = null)
        {
            GestureSucceeded = gestureSucceeded;
            Effect = effect;
            BaselineObservationError = baselineObservationError;
            ObservationError = observationError;
            Reobserve = reobserve;
        }
    }

    // Captures the baseline, runs the gesture, then observes one after snapshot. A failed
    // baseline classifies as unknown, not success.
    internal static DragEffectRunResult RunDragWithEffect(
        Func<DragEffectSnapshot> captureBefore,
        Func<bool> synthesizeDrag,
        Func<DragEffectSnapshot> captureAfter)
    {
        // If the baseline throws, before keeps its default value, but ObserveDragEffect never
        // compares against it because the error is passed along.
        var before = default(DragEffectSnapshot);
        Exception baselineError = null;
        try { before = captureBefore(); }
        catch (Exception ex) { baselineError = ex; }

        // A gesture that did not engage returns at once without an after snapshot.
        if (!synthesizeDrag())
            return new DragEffectRunResult(false, null, baselineError, null);

        return ObserveDragEffect(before, baselineError, captureAfter);
    }

    /// <summary>
    /// A baseline error gives "unknown" without capturing again, and an error capturing after gives
    /// "unknown" with that error kept. For "none", the probe captures anew on each call and
    /// compares with the same baseline.
    /// </summary>
    internal static DragEffectRunResult ObserveDragEffect(
        DragEffectSnapshot before,
        Exception baselineObservationError,
        Func<DragEffectSnapshot> captureAfter)
    {
        if (baselineObservationError != null)
            return new DragEffectRunResult(true, "unknown", baselineObservationError, null);

        try
        {
            var after = captureAfter();
            var changed = DragEffectChanged(before, after);
            return new DragEffectRunResult(
                true,
                changed ? "changed" : "none",
                null,
                null,
                changed ? null : () => DragEffectChanged(before, captureAfter()));
        }
        catch (Exception ex)
        {
            return new DragEffectRunResult(true, "unknown", null, ex);
        }
    }

    // Probes once per frame, each probe after the first preceded by one delay. A change gives
    // "changed", an error "unknown", and the settle window elapsing unchanged "none".
    internal static async Task<string> ReobserveDragEffect(
        Func<Task<bool>> changedNow,
        Func<Task> delay,
        Func<long> nowMs,
        Action<Exception> onError = null)
    {
        // The elapsed time is checked after each probe, so at least one probe runs; with 50 ms
        // delays and no change, probes run near 0, 50, ... ms and "none" returns once 1000 ms have
        // passed.
        var start = nowMs();
        bool first = true;
        while (true)
        {
            if (!first) await delay();
            first = false;
            try
            {
                if (await changedNow()) return "changed";
            }
            catch (Exception ex)
            {
                onError?.Invoke(ex);
                return "unknown";
            }
            if (nowMs() - start >= DragEffectSettleWindowMs) return "none";
        }
    }

    /// <summary>
    /// Steps a drag across frames: Press once, Move with t rising toward 1, then Release, and
    /// finally Result, with Cancel or DeferCancel on abort. Grab and drop points, the baseline and
    /// the outcome are held between calls.
    /// </summary>
    internal sealed class PacedDragRun : IPacedDragSteps
    {
        private readonly QuameRio.Engine _engine;
        private readonly Widget _target;
        private readonly DragParams _drag;
        /// <summary>
        /// One binding per realized DynamicList row the target sits in; TargetAlive needs every
        /// binding to report IsCurrent.
        /// </summary>
        private readonly List<DragBinding> _bindings = new List<DragBinding>();
        private float _fromX, _fromY, _toX, _toY;
        private DragEffectSnapshot _before;
        private Exception _baselineError;
        private DragEffectRunResult _effect;
        /// <summary>
        /// Tells a press refused because the pointer was held apart from a press that did not
        /// engage.
        /// </summary>
        private bool _pressRefused;

        public PacedDragRun(QuameRio.Engine engine, Widget target, DragParams drag)
        {
            _engine = engine;
            _target = target;
            _drag = drag;
        }

        // The widget and every bound row item must still be current.
        public bool TargetAlive =>
            DragTargetAlive(_target)
            && _bindings.TrueForAll((DragBinding binding) => binding.IsCurrent);

        public double DurationMs => _drag.DurationMs;

        /// <summary>
        /// Refuses if the pointer is held. Otherwise it captures the baseline, keeping any error,
        /// and returns false without pressing if the target is disposed or hidden. It then resolves
        /// both points once for the whole gesture, binds rows and presses; a press that fails is
        /// cancelled before returning false.
        /// </summary>
        public bool Press()
        {
            if (_engine.IsPointerHeld)
            {
                _pressRefused = true;
                return false;
            }
            try
            {
                _engine.PumpLayoutInsideDrain();
                _before = CaptureDragEffectSnapshot(_target);
            }
            catch (Exception ex)
            {
                _baselineError = ex;
            }
            if (_target.IsDisposed || !_target.ReallyVisible) return false;
            var (fx, fy, tx, ty) = ResolveDragPoints(_target, _drag);
            _fromX = fx;
            _fromY = fy;
            _toX = tx;
            _toY = ty;
            // Bind to the item of every realized DynamicList row the target sits in
            for (Widget w = _target; w != null; w = w.Parent)
                if (w.Parent is DynamicList list)
                {
                    // The binding receives a function that reads the row's item on each check
                    // rather than the item at press time.
                    var row = list.FindRealizedCell(w);
                    if (row != null)
                        _bindings.Add(new DragBinding(() => row.Cell.Item));
                }
            if (_engine.SynthesizeDragPress(_drag.Shifted, _fromX, _fromY)) return true;
            _engine.CancelSynthesizedDrag();
            return false;
        }

        /// <summary>
        /// Linear interpolation between the fixed points; from (10, 20) to (110, 20) at t = 0.25
        /// the pointer moves to (35, 20).
        /// </summary>
        public bool Move(double t)
        {
            return _engine.SynthesizeDragMove(
                _drag.Shifted,
                _fromX + (float)((_toX - _fromX) * t),
                _fromY + (float)((_toY - _fromY) * t));
        }

        /// <summary>
        /// Releases at the drop point and only then observes the effect; if the release fails, no
        /// effect is recorded and false is returned.
        /// </summary>
        public bool Release()
        {
            if (!_engine.SynthesizeDragRelease(_drag.Shifted, _toX, _toY)) return false;
            // Observed after the drop completes.
            _effect = ObserveDragEffect(
                _before,
                _baselineError,
                () =>
                {
                    _engine.PumpLayoutInsideDrain();
                    return CaptureDragEffectSnapshot(_target);
                });
            return true;
        }

        public void Cancel() => _engine.CancelSynthesizedDrag();

        /// <summary>
        /// Asks the engine to cancel the synthesized drag later instead of now, and logs the error
        /// that made the immediate cancel fail.
        /// </summary>
        public void DeferCancel(Exception error)
        {
            _engine.RequestSynthesizedDragCancel();
            Log.WriteException("Paced drag cleanup cancel failed", error);
        }

        /// <summary>
        /// Completed reports the observed effect. NotEngaged reports a busy pointer if the press
        /// was refused, else a press that did not engage. PressLost is an ExecutionError, and any
        /// other outcome means the widget or a bound row went stale.
        /// </summary>
        public ActionResult Result(PacedDragOutcome outcome)
        {
            return outcome switch
            {
                PacedDragOutcome.Completed => DragOutcome(_effect),
                PacedDragOutcome.NotEngaged
                    => _pressRefused
                        ? PointerOwner.Busy("A press")
                        : DragOutcome(new DragEffectRunResult(false, null, _baselineError, null)),
                PacedDragOutcome.PressLost => ActionResult.Fail(
                    ActionError.ExecutionError, "The drag press was lost mid-gesture."),
                _ => ActionResult.Fail(
                    ActionError.StaleTarget,
                    "The dragged widget was disposed or rebound mid-gesture. The pointer was cancelled, not released."),
            };
        }
    }
}
