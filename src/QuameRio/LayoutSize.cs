using System;

namespace QuameRio
{
	/// <summary>
	/// A child's declared size on each axis inside its panel: a number of logical units, or one of
	/// the markers <see cref="Fill"/> (take the space the parent offers), <see cref="Auto"/> (the
	/// child's own size) or -3 (not set: the panel picks Fill or Auto by its orientation).
	/// </summary>
	public struct LayoutSize
	{
		public const float Fill = -1f;
		public const float Auto = -2f;

		public float? Width;
		public float? Height;

		public static LayoutSize New(float width, float height)
		{
			return new LayoutSize { Width = width, Height = height };
		}

		/// <summary>
		/// Each fixed side snapped to the nearest device pixel, as SizeF.GridFitClosest does. The
		/// markers are negative and stay as they are, so Fill and Auto still compare equal after
		/// grid fitting at any scale.
		/// </summary>
		public LayoutSize GridFitClosest(float scaleFactor)
		{
			return new LayoutSize { Width = GridFit(Width, scaleFactor), Height = GridFit(Height, scaleFactor) };
		}

		private static float? GridFit(float? side, float scaleFactor)
		{
			if (side == null || side.Value < 0)
				return side;
			return (float)Math.Round(side.Value * scaleFactor, MidpointRounding.AwayFromZero) / scaleFactor;
		}
	}
}
