using System;
using System.Drawing;
using System.Globalization;

namespace QuameRio
{
    /// <summary>
    /// The rules behind the hosted text editor that need no native window: newline handling,
    /// length limits, wheel routing, keyboard avoidance, caret hit-testing and the geometry of
    /// the selection and caret marks.
    /// </summary>
    public static class TextAreaLogic
    {
        // Editors may leave line breaks as CR or as U+2028 / U+2029, and an attached object as
        // the object-replacement character.

        /// <summary>
        /// The text with CR, CR LF, U+2028 and U+2029 turned into LF and object-replacement
        /// characters removed.
        /// </summary>
        public static string NormalizeNewlines(string s)
        {
            // Returns the same instance when nothing needs changing. TextToInsert relies on that
            // to detect an unchanged string by reference. A plain LF needs no work, so it is not
            // in the list.
            if (s == null || s.IndexOfAny(NormalizedChars) < 0) { return s; }

            // CR LF goes first so it becomes one LF rather than two.
            return s.Replace("\r\n", "\n").Replace('\r', '\n').Replace((char)0x2028, '\n').Replace((char)0x2029, '\n').Replace("\uFFFC", "");
        }

        /// <summary>
        /// The length of <paramref name="replacement"/> that fits the field's ceiling once it
        /// replaces a range of <paramref name="rangeLength"/>, cut at a text element boundary.
        /// The ceiling counts UTF-16 code units; an element that no longer fits whole isn't
        /// taken at all.
        /// </summary>
        public static int AllowedInsertLength(int length, int rangeLength, string replacement, int maxChars)
        {
            // maxChars of 0 or less is no limit. A replacement no longer than the range it
            // replaces cannot grow the text. replacement must not be null.
            if (maxChars <= 0 || replacement.Length <= rangeLength) { return replacement.Length; }

            // With text length 10, a 2-code-unit range and a max of 12, room is 12 - 8 = 4.
            var room = Math.Max(0, maxChars - (length - rangeLength));

            if (replacement.Length <= room) { return replacement.Length; }

            var allowed = 0;

            while (allowed < replacement.Length)
            {
                // Steps by whole text elements, so a surrogate pair or combining sequence is never
                // split.
                var step = StringInfo.GetNextTextElementLength(replacement.AsSpan(allowed));

                if (allowed + step > room) { break; }

                allowed += step;
            }

            return allowed;
        }

        /// <summary>
        /// The text an edit's replacement should be turned into, or null when the replacement
        /// can go in unchanged. A marked-text change or a replacing edit that does not fit whole
        /// gets the empty string.
        /// </summary>
        public static string TextToInsert(int length, int rangeLength, string replacement, int maxChars, bool markedTextChange, bool replacesText)
        {
            // Marked text is kept as it arrives.
            var shown = markedTextChange ? replacement : NormalizeNewlines(replacement);

            var allowed = AllowedInsertLength(length, rangeLength, shown, maxChars);

            // Null tells the caller to let the edit go through untouched. A normalized copy is
            // returned instead.
            if (allowed == shown.Length) { return !ReferenceEquals(shown, replacement) ? shown : null; }

            // Marked text and replacing edits are all-or-nothing: a partial one is dropped
            // entirely.
            if (markedTextChange || replacesText) { return ""; }

            return shown.Substring(0, allowed);
        }

        /// <summary>
        /// Whether a wheel turn stays with the text: the vertical part must be at least as large
        /// as the horizontal one.
        /// </summary>
        public static bool WheelKeepsTextArea(double verticalLines, double horizontalLines)
        {
            return Math.Abs(verticalLines) >= Math.Abs(horizontalLines);
        }

        /// <summary>
        /// Where a wheel event over the editor goes. An all-zero event at a gesture's edge
        /// answers <see cref="WheelRoute.Both"/>; a mostly horizontal one, or one that scrolls
        /// past an end the box has already reached, goes to the page; anything else stays with
        /// the box.
        /// </summary>
        public static WheelRoute RouteEditorWheel(double vertical, double horizontal, double offset, double maxOffset, bool gestureEdge)
        {
            // Only the zero event at a gesture's edge goes to both, so each side sees the gesture
            // end.
            if (vertical == 0 && horizontal == 0 && gestureEdge)
            {
                return WheelRoute.Both;
            }

            if (!WheelKeepsTextArea(vertical, horizontal)) { return WheelRoute.Page; }

            // A turn toward an end the box has already reached (offset 0 or maxOffset) hands
            // scrolling to the page.
            if (vertical > 0 && offset <= 0 || vertical < 0 && offset >= maxOffset) { return WheelRoute.Page; }

            return WheelRoute.Box;
        }

        /// <summary>
        /// How much of the view the keyboard hides, given the keyboard's top and the view's own
        /// offset. 0 when nothing is covered.
        /// </summary>
        public static double KeyboardCover(double viewHeight, double keyboardTop, double viewOffset)
        {
            // Example: a view of 800, keyboard top 500 and offset 0 give a cover of 300.
            return Math.Max(0, viewHeight - (keyboardTop + viewOffset));
        }

        /// <summary>
        /// How far the view pans so a caret near its bottom edge clears the keyboard plus a
        /// margin, never more than the keyboard's height.
        /// </summary>
        public static double PanShift(double caretBottom, double viewHeight, double keyboard, double margin)
        {
            // Example: caret bottom 700, margin 10, view 800 and keyboard 300 give 710 - 500 =
            // 210.
            return Math.Min(keyboard, Math.Max(0, caretBottom + margin - (viewHeight - keyboard)));
        }

        /// <summary>
        /// One edit of a single-line editor's text: the replacement with its newline runs
        /// collapsed and cut to the ceiling, or null when it can go in unchanged
        /// (<see cref="TextToInsert"/>'s conditions, on the collapsed wording).
        /// </summary>
        public static string SingleLineInsert(int length, int rangeLength, string replacement, int maxChars, bool markedTextChange)
        {
            // The marked text is deliberately left as it comes.
            var shown = markedTextChange ? replacement : CollapseNewlines(replacement) ?? "";

            // In a single-line field, any edit over a non-empty range that does not fit whole
            // becomes empty.
            var keep = TextToInsert(length, rangeLength, shown, maxChars, markedTextChange, rangeLength > 0 && !markedTextChange) ?? shown;

            // Value comparison: null when collapsing and cutting left the text equal to what was
            // typed.
            return keep != replacement ? keep : null;
        }

        /// <summary>
        /// The index a click puts the caret at, given the index the hit test landed on and that
        /// glyph's extent: a click in the right half of a glyph on the same line moves the caret
        /// past it.
        /// </summary>
        public static int CaretAfterHit(int index, int left, int right, bool sameLine, int x)
        {
            // Integer division; a click exactly on the midpoint keeps the caret before the glyph.
            return sameLine && x > (left + right) / 2 ? index + 1 : index;
        }

        /// <summary>
        /// One line of text with every newline run collapsed to a single space.
        /// </summary>
        public static string CollapseNewlines(string s)
        {
            if (s == null || s.IndexOfAny(LineBreaks) < 0) { return s; }

            var builder = new System.Text.StringBuilder(s.Length);

            var pending = false;

            foreach (var character in s)
            {
                var breaks = Array.IndexOf(LineBreaks, character) >= 0;

                if (!breaks) { builder.Append(character); }

                else if (!pending) { builder.Append(' '); }

                // Tracks whether the previous character was a break, so a run such as CR LF gives
                // one space.
                pending = breaks;
            }

            return builder.ToString();
        }

        /// <summary>
        /// The selection's boxes between the start and end carets: one when both sit on the same
        /// line, otherwise the rest of the first line, the full lines between, and the start of
        /// the last line.
        /// </summary>
        public static System.Collections.Generic.List<RectangleF> SelectionRects(RectangleF start, RectangleF end, float left, float right)
        {
            var rows = new System.Collections.Generic.List<RectangleF>(3);

            void add(float x1, float x2, float top, float bottom)
            {
                if (x2 > x1 && bottom > top) { rows.Add(new RectangleF(x1, top, x2 - x1, bottom - top)); }
            }

            // Tolerates half a line of drift between carets measured on the same line.
            if (end.Y - start.Y < start.Height / 2)
            {
                // Same line.
                add(start.X, end.X, start.Y, start.Bottom);

                return rows;
            }

            add(start.X, right, start.Y, start.Bottom);

            // When the carets are on adjacent lines this band has no height, and add drops it.
            add(left, right, start.Bottom, end.Y);

            add(left, end.X, end.Y, end.Bottom);

            return rows;
        }

        /// <summary>
        /// The selection bands and the caret mark to paint for one frame, each cut to
        /// <paramref name="box"/> and moved by <paramref name="offset"/>. The caret is only
        /// drawn with no selection and while <paramref name="caretOn"/>.
        /// </summary>
        public static (System.Collections.Generic.List<RectangleF> bands, RectangleF caret) MirrorMarks(
            RectangleF caret, RectangleF startCaret, int selectionLength, bool caretOn,
            RectangleF box, float textLeft, float textRight, PointF offset)
        {
            RectangleF Place(RectangleF r)
            {
                r = RectangleF.Intersect(r, box);

                // Fully clipped marks stay empty rather than being offset into a bogus rectangle.
                return r.IsEmpty ? RectangleF.Empty : new RectangleF(r.X + offset.X, r.Y + offset.Y, r.Width, r.Height);
            }

            var bands = new System.Collections.Generic.List<RectangleF>(3);

            // A start caret with no height means no selection has been reported yet.
            if (selectionLength > 0 && startCaret.Height > 0)
            {
                foreach (var row in SelectionRects(startCaret, caret, textLeft, textRight))
                {
                    var band = Place(row);

                    if (!band.IsEmpty) { bands.Add(band); }
                }
            }

            var at = RectangleF.Empty;

            if (selectionLength == 0 && caretOn && caret.Height > 0)
            {
                // The caret is drawn one unit wide at its reported height.
                at = Place(new RectangleF(caret.X, caret.Y, 1, caret.Height));
            }

            return (bands, at);
        }

        /// <summary>
        /// The label height that keeps scrolled text where the editor shows it: the box height
        /// when not scrolled, otherwise the box height grown by the scroll, at least the
        /// measured height.
        /// </summary>
        public static float MirroredLabelHeight(float boxHeight, float scroll, float measuredHeight)
        {
            // Exact zero on purpose: any scroll grows the label so the scrolled text lines up.
            return scroll == 0 ? boxHeight : Math.Max(boxHeight + scroll, measuredHeight);
        }

        /// <summary>
        /// The content offset that brings the target region, with its margin, into the part of
        /// <paramref name="viewport"/> above <paramref name="bottomInset"/>, preferring its top
        /// when it does not fit, clamped to the scrollable range.
        /// </summary>
        public static float EnsureVisibleOffset(float offset, float viewport, float content, float targetTop, float targetBottom, float bottomInset, float margin)
        {
            var free = Math.Max(0f, viewport - bottomInset);

            var top = targetTop - margin;

            var bottom = targetBottom + margin;

            if (top < offset) { offset = top; }

            else if (bottom > offset + free) { offset = Math.Min(top, bottom - free); }

            // When content is shorter than the viewport the negative upper bound is overridden by
            // 0.
            return Math.Max(0, Math.Min(offset, content - viewport));
        }

        private static readonly char[] NormalizedChars = { '\r', '\uFFFC', '\u2028', '\u2029' };

        private static readonly char[] LineBreaks = { '\r', '\n', '\u2028', '\u2029' };

        /// <summary>
        /// Where a wheel event over the editor goes.
        /// </summary>
        public enum WheelRoute
        {
            /// <summary>
            /// Over the text.
            /// </summary>
            Box,
            /// <summary>
            /// Over the page.
            /// </summary>
            Page,
            /// <summary>
            /// The gesture's edge, answered for both.
            /// </summary>
            Both,
        }
    }
}
