using System;
using System.Globalization;

namespace QuameRio
{
	/// <summary>A size in logical (device-independent) units.</summary>
	public struct SizeF : IEquatable<SizeF>
	{
		public float Width;

		public float Height;

		public static readonly SizeF Empty;

		public SizeF(float width, float height)
		{
			Width = width;
			Height = height;
		}

		public bool IsEmpty => Width == 0 && Height == 0;

		/// <summary>Each side snapped to the nearest device pixel at <paramref name="scaleFactor"/>, as Padding.GridFitClosest does.</summary>
		public SizeF GridFitClosest(float scaleFactor)
		{
			return new SizeF(
				(float)Math.Round(Width * scaleFactor, MidpointRounding.AwayFromZero) / scaleFactor,
				(float)Math.Round(Height * scaleFactor, MidpointRounding.AwayFromZero) / scaleFactor);
		}

		/// <summary>Each side snapped toward zero to the previous device pixel.</summary>
		public SizeF GridFitDown(float scaleFactor)
		{
			return new SizeF(
				(float)Math.Truncate(Width * scaleFactor) / scaleFactor,
				(float)Math.Truncate(Height * scaleFactor) / scaleFactor);
		}

		public static SizeF operator +(SizeF a, SizeF b) => new SizeF(a.Width + b.Width, a.Height + b.Height);

		public static SizeF operator -(SizeF a, SizeF b) => new SizeF(a.Width - b.Width, a.Height - b.Height);

		public static bool operator ==(SizeF a, SizeF b) => a.Width == b.Width && a.Height == b.Height;

		public static bool operator !=(SizeF a, SizeF b) => !(a == b);

		public bool Equals(SizeF other) => this == other;

		public override bool Equals(object obj) => obj is SizeF s && this == s;

		public override int GetHashCode() => HashCode.Combine(Width, Height);

		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{{Width={0}, Height={1}}}", Width, Height);
	}
}
