/*
 * Computes the axis-aligned screen bounds of a rectangle after a GlMatrix transform: the four
 * corners are transformed with w = 1, projected and reduced to their min and max, and when any
 * corner falls behind the near plane the quad is first clipped through GlVector.ClipToEye.
 */
using System;
using System.Drawing;

namespace QuameRio
{
	public static class TransformedAabb
	{
		public static void FromCorners(GlMatrix t, float x0, float y0, float x1, float y1, out float minX, out float minY, out float maxX, out float maxY)
		{
			var a = t * new GlVector(x0, y0, 0, 1);
			var b = t * new GlVector(x1, y0, 0, 1);
			var c = t * new GlVector(x1, y1, 0, 1);
			var d = t * new GlVector(x0, y1, 0, 1);

			// Projecting a corner whose w is below NearW would divide by the NearW floor and give
			// far-off coordinates, so such quads take the clipped path.
			if (!GlVector.InFrontOfEye(a, b, c, d))
			{
				ClippedBounds(a, b, c, d, out minX, out minY, out maxX, out maxY);
				return;
			}

			a = GlVector.Projected(a);
			b = GlVector.Projected(b);
			c = GlVector.Projected(c);
			d = GlVector.Projected(d);

			minX = Math.Min(Math.Min(a.m1, b.m1), Math.Min(c.m1, d.m1));
			minY = Math.Min(Math.Min(a.m2, b.m2), Math.Min(c.m2, d.m2));
			maxX = Math.Max(Math.Max(a.m1, b.m1), Math.Max(c.m1, d.m1));
			maxY = Math.Max(Math.Max(a.m2, b.m2), Math.Max(c.m2, d.m2));
		}

		private static void ClippedBounds(GlVector a, GlVector b, GlVector c, GlVector d, out float minX, out float minY, out float maxX, out float maxY)
		{
			var poly = GlVector.ClipToEye(a, b, c, d, out var n);
			minX = minY = float.MaxValue;
			maxX = maxY = float.MinValue;

			for (var i = 0; i < n; i++)
			{
				minX = Math.Min(minX, poly[i].m1);
				minY = Math.Min(minY, poly[i].m2);
				maxX = Math.Max(maxX, poly[i].m1);
				maxY = Math.Max(maxY, poly[i].m2);
			}
			// When every corner is behind the eye, no vertex survives and the bounds collapse to
			// zero instead of staying at the MaxValue and MinValue seeds.
			if (n == 0) minX = minY = maxX = maxY = 0;
		}

		public static RectangleF Of(RectangleF r, GlMatrix t)
		{
			FromCorners(t, r.X, r.Y, r.X + r.Width, r.Y + r.Height,
				out var minX, out var minY, out var maxX, out var maxY);
			return new RectangleF(minX, minY, maxX - minX, maxY - minY);
		}
	}
}
