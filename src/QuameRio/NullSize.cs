namespace QuameRio
{
	/// <summary>
	/// A size as markup gives it: either side may be left out (null), in which case the side keeps
	/// whatever default the receiving property has.
	/// </summary>
	public struct NullSize
	{
		public float? Width;
		public float? Height;

		/// <summary>Neither side given.</summary>
		public static readonly NullSize Null;

		public NullSize(float? width, float? height)
		{
			Width = width;
			Height = height;
		}

		public static bool operator ==(NullSize a, NullSize b) => a.Width == b.Width && a.Height == b.Height;

		public static bool operator !=(NullSize a, NullSize b) => !(a == b);

		public override bool Equals(object obj) => obj is NullSize other && this == other;

		public override int GetHashCode() => (Width, Height).GetHashCode();
	}
}
