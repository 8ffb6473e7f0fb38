using System;

namespace QuameRio
{
	/// <summary>A rectangle in whole pixels (image regions such as detected faces, window bounds).</summary>
	public struct Rectangle : IEquatable<Rectangle>
	{
		public int X;

		public int Y;

		public int Width;

		public int Height;

		/// <summary>No bound: the scissor of a hit test that is not clipped.</summary>
		public static readonly Rectangle All = new Rectangle(int.MinValue / 2, int.MinValue / 2, int.MaxValue, int.MaxValue);

		public Rectangle(int x, int y, int width, int height)
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}

		public int Left => X;

		public int Top => Y;

		public int Right => X + Width;

		public int Bottom => Y + Height;

		public static bool operator ==(Rectangle a, Rectangle b) => a.X == b.X && a.Y == b.Y && a.Width == b.Width && a.Height == b.Height;

		public static bool operator !=(Rectangle a, Rectangle b) => !(a == b);

		public bool Equals(Rectangle other) => this == other;

		public override bool Equals(object obj) => obj is Rectangle r && this == r;

		public override int GetHashCode() => HashCode.Combine(X, Y, Width, Height);
	}
}
