using System;
using System.Collections.Generic;

namespace Zendazo.Api
{
    /// <summary>
    /// One scroll container candidate as the host reports it: its kind, declared axis and
    /// whether it is marked as not scrollable.
    /// </summary>
    internal readonly struct ScrollCandidate
    {
        /// <param name="kind">The candidate's kind.</param>
        /// <param name="horizontal">True when the candidate's declared axis is horizontal.</param>
        /// <param name="noScroll">True when the candidate is marked as not scrollable.</param>
        public ScrollCandidate(ScrollKind kind, bool horizontal, bool noScroll = false)
        {
            // noScroll defaults to false, so candidates are scrollable unless the host marks them.
            Kind = kind;
            Horizontal = horizontal;
            NoScroll = noScroll;
        }

        /// <summary>The candidate's scrollable container kind.</summary>
        public ScrollKind Kind { get; }

        /// <summary>True when the candidate's declared axis is horizontal.</summary>
        public bool Horizontal { get; }

        /// <summary>True when the candidate is marked as not scrollable, so the axis rules skip it.</summary>
        public bool NoScroll { get; }
    }

    /// <summary>
    /// The scroll action's container choice, extracted from the host's tree so the
    /// contract — horizontal requests never land on vertical lists, an exact axis
    /// request rejects a mismatch — is the same code for every host.
    /// </summary>
    /// <remarks>
    /// The host supplies candidates nearest-first; this logic only decides among their
    /// declared axes (and owns parameter parsing and paging).
    /// </remarks>
    internal static class ScrollRouting
    {
        /// <summary>True when the direction scrolls along the horizontal axis — left/right as opposed to up/down.</summary>
        /// <param name="direction">The requested scroll direction.</param>
        internal static bool IsHorizontal(string direction)
        {
            return direction == "left" || direction == "right";
        }

        /// <summary>The wheel sign for a direction — 0 for an unknown one.</summary>
        internal static int DirectionSign(string direction)
        {
            // The opposite sign from GesturePlan.Fling's deltas, where "down" gives a negative Y.
            switch (direction)
            {
                case "down":
                case "right":
                    return 1;
                case "up":
                case "left":
                    return -1;
                default:
                    return 0;
            }
        }

        /// <summary>The shared direction check — run it before claiming a container, so a typo doesn't depend on what is on screen.</summary>
        internal static ActionResult ValidateDirection(string direction)
        {
            // Null or empty direction also fails here, since it matches no case.
            return DirectionSign(direction) == 0
                ? ActionResult.Fail(ActionError.MissingParam, "Unknown scroll direction: '" + direction + "'")
                : null;
        }

        /// <summary>
        /// Whether a candidate's declared axis serves the request.
        /// </summary>
        /// <param name="kind">The candidate's kind.</param>
        /// <param name="containerHorizontal">True when the candidate's declared axis is horizontal.</param>
        /// <param name="wantsHorizontal">True when the request wants the horizontal axis.</param>
        /// <param name="exactAxis">True when the request demands an exact axis match, where mismatch is an error rather than a skip.</param>
        /// <param name="nearerRefused">True when a closer container was already refused, so axis mismatch no longer counts as a match.</param>
        internal static bool Supports(ScrollKind kind, bool containerHorizontal, bool wantsHorizontal,
            bool exactAxis, bool nearerRefused)
        {
            switch (kind)
            {
                case ScrollKind.ScrollPanel:
                case ScrollKind.DynamicList:
                    // With no closer container known to have refused and no exact axis
                    // asked for, an axis mismatch is a match rather than a skip.
                    return containerHorizontal == wantsHorizontal || (!exactAxis && !nearerRefused);
                case ScrollKind.List:
                    // A list only ever scrolls vertically.
                    return !wantsHorizontal;
                case ScrollKind.Grid:
                    // Only ever for the request's own axis.
                    return containerHorizontal == wantsHorizontal;
                case ScrollKind.PageGrid:
                    // A pager is reachable only by a horizontal request.
                    return wantsHorizontal;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Index of the candidate to scroll, nearest first. Once a list or grid has been
        /// seen without qualifying, farther-out containers match only on their own axis,
        /// so an unrelated outer container is not scrolled while the nearer content stays put.
        /// </summary>
        internal static int FindIndex(IReadOnlyList<ScrollCandidate> nearestFirst, bool wantsHorizontal, bool exactAxis)
        {
            var nearerRefused = false;
            for (var i = 0; i < nearestFirst.Count; i++)
            {
                var c = nearestFirst[i];
                if (c.NoScroll)
                {
                    // Skipped candidates neither match nor set nearerRefused.
                    continue;
                }

                if (Supports(c.Kind, c.Horizontal, wantsHorizontal, exactAxis, nearerRefused))
                {
                    return i;
                }
                // Panels and dynamic lists that fail never set nearerRefused; only list, grid and
                // pager do.
                if (c.Kind == ScrollKind.List || c.Kind == ScrollKind.Grid || c.Kind == ScrollKind.PageGrid)
                {
                    nearerRefused = true;
                }
            }

            // -1 means no candidate, including an empty list; FindAnyAxisIndex is the looser
            // fallback.
            return -1;
        }

        /// <summary>
        /// Best-effort fallback when nothing serves the request's axis: the innermost
        /// candidate not marked NoScroll, whatever its kind or axis.
        /// </summary>
        internal static int FindAnyAxisIndex(IReadOnlyList<ScrollCandidate> nearestFirst)
        {
            for (var i = 0; i < nearestFirst.Count; i++)
            {
                if (!nearestFirst[i].NoScroll)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Parses a pixels param: 0 for missing/unparseable or zero/negative, a failure
        /// for a non-finite number, the value itself when positive.
        /// </summary>
        internal static ActionResult ParsePixels(string raw, out float pixels)
        {
            // A missing or unparseable value is not an error; it means direction-only scrolling.
            if (!ActionParams.TryParseFloat(raw, out pixels))
            {
                pixels = 0f;
                return null;
            }
            if (!float.IsFinite(pixels))
            {
                // NaN/infinity would read as "not positive" below; fail on the bad param instead.
                return ActionResult.Fail(ActionError.MissingParam,
                    "Scroll param 'pixels' must be a finite number, got '" + raw + "'");
            }
            // Negative values are clamped to 0 rather than reversing the direction.
            if (pixels <= 0f)
            {
                pixels = 0f;
            }
            return null;
        }

        /// <summary>
        /// Pixels mode for a target: no pixels means direction-only scrolling; page grids
        /// page at page granularity; anything else moves the pixels per notch.
        /// </summary>
        internal static ActionResult ParsePixels(string raw, bool pageGrid, out float pixels, out PixelScrollMode mode)
        {
            var fail = ParsePixels(raw, out pixels);
            if (fail != null)
            {
                // Mode is set on failure too, so the out parameter always has a value.
                mode = PixelScrollMode.Direction;
                return fail;
            }

            // Page mode is chosen only when a pixel value was given; a page grid with no pixels
            // still scrolls by direction.
            mode = pixels == 0f
                ? PixelScrollMode.Direction
                : pageGrid ? PixelScrollMode.Page : PixelScrollMode.PerNotch;
            return null;
        }

        /// <summary>
        /// Sign convention for Page mode: 'down'/'right' page forward, the rest back.
        /// e.g. PageWheel("down", 3, forward, backward) calls forward three times.
        /// </summary>
        internal static void PageWheel(string direction, int count, Action forward, Action backward)
        {
            // An unknown direction has sign 0 and pages backward; run ValidateDirection first.
            var action = DirectionSign(direction) > 0 ? forward : backward;
            // A count of zero or below calls neither action.
            for (var i = 0; i < count; i++)
            {
                action();
            }
        }
    }
}
