using System.Diagnostics.CodeAnalysis;
using System.Drawing;

namespace QuameRio
{
    /// <summary>
    /// Whether <c>Widget.HitTestThickness</c> is currently claimed by this widget.
    /// </summary>
    internal struct HitTestParticipation
    {
        internal bool Active { get; private set; }

        /// <summary>
        /// One while the widget holds the hit-test claim, zero otherwise.
        /// </summary>
        internal int Thickness =>
            Active
                ? 1
                : 0;

        /// <summary>
        /// Reports only actual changes, so callers can keep a count of claims balanced. Asking for
        /// the same state again returns None.
        /// </summary>
        internal HitTestChange Reconcile(bool needed)
        {
            if (needed == Active)
            {
                return HitTestChange.None;
            }

            Active = needed;
            return needed
                ? HitTestChange.Acquired
                : HitTestChange.Released;
        }
    }

    /// <summary>
    /// Which verbs fire on a left-mouse-up inside a widget, given its visible state and what
    /// the pressed effect provides.
    /// </summary>
    internal readonly struct ClickRelease
    {
        /// <summary>The pressed pulse plays the widget's click transition.</summary>
        internal readonly bool Pulse;

        /// <summary>The release invokes the widget's click action.</summary>
        internal readonly bool Claims;

        private ClickRelease(bool pulse, bool claims)
        {
            Pulse = pulse;
            Claims = claims;
        }

        /// <summary>
        /// A hidden widget fires neither verb.
        /// </summary>
        internal static ClickRelease Of(
            bool reallyVisible,
            bool hasClickAction,
            bool hasClickTransition)
        {
            // Pulse and Claims are decided separately; a visible widget can play its transition
            // with no action to run, or the reverse.
            return new ClickRelease(
                pulse: reallyVisible && hasClickTransition,
                claims: reallyVisible && hasClickAction);
        }
    }

    /// <summary>
    /// Geometry of a widget's hit-testing quad: populating it from a placement rectangle,
    /// projecting it through the model-view matrix, and the two containment tests.
    /// </summary>
    internal static class HitTestGeometry
    {
        /// <summary>
        /// Fills the quad's four corners for the placement rectangle and returns the rectangle
        /// those corners span, which is exactly what the containment tests measure against.
        /// </summary>
        internal static RectangleF PopulateQuad(Vertex[] quad, float x, float y, int z, float w, float h)
        {
            quad[0].x = x;
            quad[0].y = y;
            quad[0].z = z;

            // Corners lie on the last pixel inside the rectangle, so a 10-wide widget at x 0 has
            // corners at 0 and 9, while the rectangle returned is still 10 wide.
            quad[1].x = x + w - 1;
            quad[1].y = y;
            quad[1].z = z;

            quad[2].x = x + w - 1;
            quad[2].y = y + h - 1;
            quad[2].z = z;

            quad[3].x = x;
            quad[3].y = y + h - 1;
            quad[3].z = z;

            return new RectangleF(x, y, w, h);
        }

        /// <summary>
        /// Box enclosing a widget's transformed hit quad in screen space. Transformed afresh
        /// through the model-view matrix so a child resolving against an ancestor captures that
        /// ancestor's rotation, scale, and perspective rather than only its translation.
        /// </summary>
        internal static RectangleF ScreenBoundsOf(RectangleF hitTestBounds, GlMatrix transform)
        {
            // An empty box stays empty, so a widget that was never placed does not grow its
            // parent's bounds.
            if (hitTestBounds.IsEmpty)
            {
                return RectangleF.Empty;
            }

            return TransformedAabb.Of(hitTestBounds, transform);
        }

        /// <summary>
        /// Grows <paramref name="bounds"/> by a child's box so a rotated child is not cut off by
        /// its parent's rectangle, which is a placement box and not a clip.
        /// </summary>
        internal static RectangleF ExtendWithChild(RectangleF bounds, RectangleF childScreenBounds)
        {
            if (childScreenBounds.IsEmpty)
            {
                return bounds;
            }

            return RectangleF.Union(bounds, childScreenBounds);
        }

        /// <summary>
        /// Confines <paramref name="bounds"/> to a scissor rectangle, as the GPU scissor does.
        /// </summary>
        internal static RectangleF ClipToScissor(RectangleF bounds, RectangleF scissor)
        {
            return RectangleF.Intersect(bounds, scissor);
        }

        /// <summary>
        /// Whether (x, y) lies inside an axis-aligned screen-space rectangle.
        /// </summary>
        internal static bool WithinScreenBounds(RectangleF bounds, float x, float y)
        {
            if (x < bounds.X)
            {
                return false;
            }

            if (y < bounds.Y)
            {
                return false;
            }

            // The right and bottom edges count as inside, so a point exactly on the edge hits.
            if (x > bounds.X + bounds.Width)
            {
                return false;
            }

            if (y > bounds.Y + bounds.Height)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The vertex at <paramref name="vi"/> taken through the model-view matrix and onto the
        /// screen. The transform may be perspective, so the divide is carried through.
        /// </summary>
        internal static GlVector Project(Vertex[] verts, int vi, GlMatrix transform)
        {
            return GlVector.Projected(transform * new GlVector(verts[vi].x, verts[vi].y, 0, 1));
        }

        /// <summary>
        /// Whether the screen point (x, y) falls inside the quad at verts[vi .. vi + 3], wound
        /// vi, vi + 1, vi + 2, vi + 3. The corners are taken through the model-view matrix; a quad
        /// that is not wholly in front of the eye is clipped to the eye before the test, otherwise
        /// its corners are projected and tested directly.
        /// </summary>
        internal static bool QuadContains(Vertex[] verts, int vi, GlMatrix transform, float x, float y)
        {
            // Corners are kept in homogeneous form so the eye test can look at w before anything
            // is divided by it.
            GlVector a = transform * new GlVector(verts[vi].x, verts[vi].y, 0, 1);
            GlVector b = transform * new GlVector(verts[vi + 1].x, verts[vi + 1].y, 0, 1);
            GlVector c = transform * new GlVector(verts[vi + 2].x, verts[vi + 2].y, 0, 1);
            GlVector d = transform * new GlVector(verts[vi + 3].x, verts[vi + 3].y, 0, 1);

            // Dividing by w for a corner at or behind the eye would flip or blow up its position,
            // so such quads are clipped first.
            if (!GlVector.InFrontOfEye(a, b, c, d))
            {
                return ClippedContains(a, b, c, d, x, y);
            }

            a = GlVector.Projected(a);
            b = GlVector.Projected(b);
            c = GlVector.Projected(c);
            d = GlVector.Projected(d);

            // Even-odd crossing test: each edge that crosses the horizontal line through y to the
            // left of x flips the result.
            bool wasIn = false;

            // One bound is strict and the other inclusive, so a vertex lying on the line is
            // counted once, not twice, and horizontal edges never divide by zero.
            if ((a.m2 < y && d.m2 >= y) || (d.m2 < y && a.m2 >= y))
            {
                // When both ends are right of x the crossing must be right of it too, so the
                // division is skipped.
                if (a.m1 <= x || d.m1 <= x)
                {
                    wasIn ^= a.m1 + (y - a.m2) / (d.m2 - a.m2) * (d.m1 - a.m1) < x;
                }
            }

            if ((b.m2 < y && a.m2 >= y) || (a.m2 < y && b.m2 >= y))
            {
                if (b.m1 <= x || a.m1 <= x)
                {
                    wasIn ^= b.m1 + (y - b.m2) / (a.m2 - b.m2) * (a.m1 - b.m1) < x;
                }
            }

            if ((c.m2 < y && b.m2 >= y) || (b.m2 < y && c.m2 >= y))
            {
                if (c.m1 <= x || b.m1 <= x)
                {
                    wasIn ^= c.m1 + (y - c.m2) / (b.m2 - c.m2) * (b.m1 - c.m1) < x;
                }
            }

            if ((d.m2 < y && c.m2 >= y) || (c.m2 < y && d.m2 >= y))
            {
                if (d.m1 <= x || c.m1 <= x)
                {
                    wasIn ^= d.m1 + (y - d.m2) / (c.m2 - d.m2) * (c.m1 - d.m1) < x;
                }
            }

            return wasIn;
        }

        private static bool ClippedContains(GlVector v0, GlVector v1, GlVector v2, GlVector v3, float x, float y)
        {
            GlVector[] hull = GlVector.ClipToEye(v0, v1, v2, v3, out int count);
            bool wasIn = false;

            // previous starts at the last vertex so the closing edge back to the first vertex is
            // tested as well.
            for (int index = 0, previous = count - 1; index < count; previous = index++)
            {
                GlVector hi = hull[index], lo = hull[previous];

                if ((hi.m2 < y && lo.m2 >= y) || (lo.m2 < y && hi.m2 >= y))
                {
                    if (hi.m1 <= x || lo.m1 <= x)
                    {
                        wasIn ^= hi.m1 + (y - hi.m2) / (lo.m2 - hi.m2) * (lo.m1 - hi.m1) < x;
                    }
                }
            }

            return wasIn;
        }

        /// <summary>
        /// Ordering for the hits found under a point: higher z first, then display geometry
        /// ahead of other hits at the same z.
        /// </summary>
        internal static int CompareTopmost(int az, bool aIsDisplayGeometry, int bz, bool bIsDisplayGeometry)
        {
            // Reversed operands put higher z first.
            if (bz != az)
            {
                return bz.CompareTo(az);
            }

            if (bIsDisplayGeometry == aIsDisplayGeometry)
            {
                return 0;
            }

            // At the same z, display geometry sorts ahead of other hits.
            return bIsDisplayGeometry
                ? 1
                : -1;
        }

        /// <summary>
        /// Walks <paramref name="sortedHits"/> — which must already be in topmost order — resolves
        /// each hit to its widget, and calls <paramref name="addHit"/> for every hit, creating a
        /// group and calling <paramref name="emit"/> once per distinct widget when the first of
        /// its hits is encountered. Hits without a visible widget are skipped.
        /// </summary>
        internal static void GroupByWidgetInOrder<THit, TWidget, TGroup>(
            IEnumerable<THit> sortedHits,
            Func<THit, TWidget?> visibleWidgetOf,
            Func<TWidget, TGroup> createGroup,
            Action<TGroup, THit> addHit,
            Action<TGroup> emit,
            Dictionary<TWidget, TGroup> seen)
            where TWidget : class
        {
            foreach (THit hit in sortedHits)
            {
                TWidget? widget = visibleWidgetOf(hit);

                if (widget is null)
                {
                    continue;
                }

                if (seen.TryGetValue(widget, out TGroup? group))
                {
                    addHit(group, hit);

                    continue;
                }

                group = createGroup(widget);
                addHit(group, hit);
                seen[widget] = group;
                // Emitted when the group is created, so later hits for the widget are added after
                // emit has already run. Emit order follows each widget's topmost hit.
                emit(group);
            }
        }
    }
}
