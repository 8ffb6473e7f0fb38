using System;
using System.Globalization;

namespace QuameRio
{
	/// <summary>
	/// A rectangle in logical units. <see cref="All"/> stands for "no bound" (an unclipped scissor):
	/// intersecting it with a rectangle gives that rectangle.
	/// </summary>
	public struct RectangleF : IEquatable<RectangleF>, IComparable<RectangleF>
	{
		public float X;

		public float Y;

		public float Width;

		public float Height;

		public static readonly RectangleF Empty;

		public static readonly RectangleF All = new RectangleF(-float.MaxValue / 2, -float.MaxValue / 2, float.MaxValue, float.MaxValue);

		public RectangleF(float x, float y, float width, float height)
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}

		public RectangleF(PointF location, SizeF size) : this(location.X, location.Y, size.Width, size.Height)
		{
		}

		public static RectangleF FromLTRB(float left, float top, float right, float bottom) => new RectangleF(left, top, right - left, bottom - top);

		public float Left => X;

		public float Top => Y;

		public float Right => X + Width;

		public float Bottom => Y + Height;

		public PointF Location
		{
			get => new PointF(X, Y);
			set { X = value.X; Y = value.Y; }
		}

		public SizeF Size
		{
			get => new SizeF(Width, Height);
			set { Width = value.Width; Height = value.Height; }
		}

		public bool IsEmpty => Width <= 0 || Height <= 0;

		public bool IsAll => this == All;

		/// <summary>A total order by X, Y, Width, Height, so draw states sort stably by scissor and clip.</summary>
		public int CompareTo(RectangleF o)
		{
			int c = X.CompareTo(o.X);
			if (c != 0) return c;
			c = Y.CompareTo(o.Y);
			if (c != 0) return c;
			c = Width.CompareTo(o.Width);
			if (c != 0) return c;
			return Height.CompareTo(o.Height);
		}

		public bool Contains(float x, float y) => x >= X && x < Right && y >= Y && y < Bottom;

		public bool Contains(PointF p) => Contains(p.X, p.Y);

		public bool IntersectsWith(RectangleF r) => r.X < Right && X < r.Right && r.Y < Bottom && Y < r.Bottom;

		/// <summary>The overlap of a and b, or Empty where they do not overlap.</summary>
		public static RectangleF Intersect(RectangleF a, RectangleF b)
		{
			float left = Math.Max(a.X, b.X);
			float right = Math.Min(a.Right, b.Right);
			float top = Math.Max(a.Y, b.Y);
			float bottom = Math.Min(a.Bottom, b.Bottom);
			if (right >= left && bottom >= top)
				return FromLTRB(left, top, right, bottom);
			return Empty;
		}

		public static RectangleF Union(RectangleF a, RectangleF b) =>
			FromLTRB(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Max(a.Right, b.Right), Math.Max(a.Bottom, b.Bottom));

		/// <summary>The bounds of r taken through t (its four corners, projected).</summary>
		public static RectangleF Transform(RectangleF r, GlMatrix t)
		{
			if (r.IsAll)
				return r;
			return TransformedAabb.Of(r, t);
		}

		public static bool operator ==(RectangleF a, RectangleF b) => a.X == b.X && a.Y == b.Y && a.Width == b.Width && a.Height == b.Height;

		public static bool operator !=(RectangleF a, RectangleF b) => !(a == b);

		public bool Equals(RectangleF other) => this == other;

		public override bool Equals(object obj) => obj is RectangleF r && this == r;

		public override int GetHashCode() => HashCode.Combine(X, Y, Width, Height);

		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{{X={0}, Y={1}, Width={2}, Height={3}}}", X, Y, Width, Height);
	}
}
