/*
 * Stores four edge insets in top, right, bottom, left order, builds them from a ZendazoTuple, sums
 * them per axis, and snaps them to a grid of 1/scaleFactor by rounding, ceiling or truncation.
 */
using System;
using System.Globalization;
using System.Runtime;
using Zendazo.Runtime;

namespace QuameRio
{
	public struct Padding
	{
		public float Top;

		public float Right;

		public float Bottom;

		public float Left;

		/// <summary>
		/// Never assigned, so it keeps the default of all four edges at zero.
		/// </summary>
		public readonly static Padding ZeroPadding;

		public Padding(float t, float r, float b, float l)
		{
			Top = t;
			Right = r;
			Bottom = b;
			Left = l;
		}

		public Padding(ZendazoTuple t)
		{
			// A null tuple yields zero padding; otherwise indices 0 to 3 are read as top, right,
			// bottom and left.
			if (t == null)
			{
				this.Top = this.Left = this.Right = this.Bottom = 0;
			}
			else
			{
				this.Top 	= (float)Coerce.ToNumber(t[0]);
				this.Right 	= (float)Coerce.ToNumber(t[1]);
				this.Bottom = (float)Coerce.ToNumber(t[2]);
				this.Left 	= (float)Coerce.ToNumber(t[3]);
			}
		}

		public float TotalWidth
		{
			get
			{
				return Left + Right; 
			}
		}

		public float TotalHeight
		{
			get 
			{ 
				return Top + Bottom; 
			}
		}

		public Padding GridFitClosest(float scaleFactor)
		{
			// Each edge becomes the nearest multiple of 1/scaleFactor, with midpoints rounded away
			// from zero, e.g. Top 1.25 at scale 2 gives 2.5, rounds to 3, then 1.5.
			var top    = (float)Math.Round(Top    * scaleFactor, MidpointRounding.AwayFromZero) / scaleFactor;
			var right  = (float)Math.Round(Right  * scaleFactor, MidpointRounding.AwayFromZero) / scaleFactor;
			var bottom = (float)Math.Round(Bottom * scaleFactor, MidpointRounding.AwayFromZero) / scaleFactor;
			var left   = (float)Math.Round(Left   * scaleFactor, MidpointRounding.AwayFromZero) / scaleFactor;

			return new Padding(top, right, bottom, left);
		}

		//Grid-fit style "ceiling": snap each edge up to the next grid line.
		public Padding GridFitUp(float scaleFactor)
		{
			// Ceiling moves toward positive infinity, so a negative edge moves toward zero; e.g.
			// 1.2 at scale 2 gives 2.4, then 3, then 1.5.
			var top    = (float)Math.Ceiling(Top    * scaleFactor) / scaleFactor;
			var right  = (float)Math.Ceiling(Right  * scaleFactor) / scaleFactor;
			var bottom = (float)Math.Ceiling(Bottom * scaleFactor) / scaleFactor;
			var left   = (float)Math.Ceiling(Left   * scaleFactor) / scaleFactor;

			return new Padding(top, right, bottom, left);
		}

		//Snap each edge toward zero to the previous grid line.
		public Padding GridFitDown(float scaleFactor)
		{
			// Truncate moves toward zero for both signs: 1.7 at scale 2 gives 3.4, then 3, then
			// 1.5, and -1.7 gives -1.5.
			var top    = (float)Math.Truncate(Top    * scaleFactor) / scaleFactor;
			var right  = (float)Math.Truncate(Right  * scaleFactor) / scaleFactor;
			var bottom = (float)Math.Truncate(Bottom * scaleFactor) / scaleFactor;
			var left   = (float)Math.Truncate(Left   * scaleFactor) / scaleFactor;

			return new Padding(top, right, bottom, left);
		}

		public static Padding operator +(Padding a, Padding b)
		{
			return new Padding(a.Top + b.Top, a.Right + b.Right, a.Bottom + b.Bottom, a.Left + b.Left);
		}

		[TargetedPatchingOptOut("Performance critical to inline across NGen image boundaries")]
		public static bool operator == (Padding p1, Padding p2)
		{
			// Exact float comparison, so a NaN edge makes a padding unequal to itself.
			return ((p1.Top == p2.Top) &&
					(p1.Left == p2.Left) &&
					(p1.Right == p2.Right) &&
					(p1.Bottom == p2.Bottom));
		}

		[TargetedPatchingOptOut("Performance critical to inline across NGen image boundaries")]
		public static bool operator != (Padding p1, Padding p2)
		{
			return (!(p1 == p2));
		}

		public override bool Equals(object obj)
		{
			if (!(obj is Padding))
				return false;

			Padding comp = (Padding)obj;

			return (comp.Top == Top) && (comp.Left == Left) && (comp.Right == Right) && (comp.Bottom == Bottom);
		}

		public override int GetHashCode()
		{
			// XOR of the edge hashes ignores order, so paddings whose edges are permuted get the
			// same hash.
			return Left.GetHashCode() ^
					Top.GetHashCode() ^
					Right.GetHashCode() ^
					Bottom.GetHashCode();
		}

		public override string ToString()
		{
			// Uses the current culture, so the decimal separator in the output varies by locale.
			return "{Padding: " +
			"Top=" + Top.ToString(System.Globalization.CultureInfo.CurrentCulture) +
			", Right=" + Right.ToString(System.Globalization.CultureInfo.CurrentCulture) +
			", Bottom=" + Bottom.ToString(System.Globalization.CultureInfo.CurrentCulture) +
			", Left=" + Left.ToString(System.Globalization.CultureInfo.CurrentCulture) +
			"}";
		}
	}
}
