using System;
using System.Globalization;

namespace QuameRio
{
	/// <summary>A point in logical (device-independent) units.</summary>
	public struct PointF : IEquatable<PointF>
	{
		public float X;

		public float Y;

		public static readonly PointF Empty;

		public PointF(float x, float y)
		{
			X = x;
			Y = y;
		}

		public bool IsEmpty => X == 0 && Y == 0;

		/// <summary>Style offsets (drop shadows) are given in whole units.</summary>
		public static implicit operator PointF(System.Drawing.Point p) => new PointF(p.X, p.Y);

		public static PointF operator +(PointF p, SizeF s) => new PointF(p.X + s.Width, p.Y + s.Height);

		public static PointF operator -(PointF p, SizeF s) => new PointF(p.X - s.Width, p.Y - s.Height);

		public static bool operator ==(PointF a, PointF b) => a.X == b.X && a.Y == b.Y;

		public static bool operator !=(PointF a, PointF b) => !(a == b);

		public bool Equals(PointF other) => this == other;

		public override bool Equals(object obj) => obj is PointF p && this == p;

		public override int GetHashCode() => HashCode.Combine(X, Y);

		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{{X={0}, Y={1}}}", X, Y);
	}
}
