/*
 * Turns four-component homogeneous points into 2D screen positions: Projected divides x and y by
 * w, InFrontOfEye tests a quad against the near plane w = NearW, and ClipToEye cuts a quad at that
 * plane before projecting its vertices.
 */
using System;

namespace QuameRio
{
	public struct GlVector
	{
		public float m1;
		public float m2;
		public float m3;
		public float m4;

		/// <summary>
		/// Smallest w counted as in front of the eye, and also the floor Projected applies to w
		/// before dividing.
		/// </summary>
		public const float NearW = 0.001f;

		public GlVector(float m1, float m2, float m3, float m4)
		{
			this.m1 = m1;
			this.m2 = m2;
			this.m3 = m3;
			this.m4 = m4;
		}

		public static GlVector Projected(GlVector v)
		{
			if (v.m4 == 1.0) return v;
			var w = Math.Max(v.m4, NearW);
			return new GlVector(
				v.m1 / w,
				v.m2 / w,
				v.m3,
				1.0f
				);
		}
	
		public static bool InFrontOfEye(GlVector a, GlVector b, GlVector c, GlVector d)
		{
			return a.m4 >= NearW && b.m4 >= NearW && c.m4 >= NearW && d.m4 >= NearW;
		}

		public static GlVector[] ClipToEye(GlVector a, GlVector b, GlVector c, GlVector d, out int count)
		{
			var src = new[] { a, b, c, d };
			var dst = new GlVector[5];
			count = 0;

			for (var i = 0; i < 4; i++)
			{
				var p = src[i];
				var q = src[(i + 1) % 4];
				var pIn = p.m4 >= NearW;
				var qIn = q.m4 >= NearW;

				if (pIn)
					dst[count++] = Projected(p);

				if (pIn != qIn)
				{
					// t is where w along the edge equals NearW, e.g. p.m4 = -1 and q.m4 = 1 give t
					// = 1.001 / 2 ≈ 0.5005.
					var t = (NearW - p.m4) / (q.m4 - p.m4);
					var ip = new GlVector(
						p.m1 + (q.m1 - p.m1) * t,
						p.m2 + (q.m2 - p.m2) * t,
						p.m3 + (q.m3 - p.m3) * t,
						NearW);
					dst[count++] = Projected(ip);
				}
			}
			return dst;
		}
	}
}
