/*
 * Mezz is a measure spec: a mode (Exactly, AtMost or Unspecified) paired with a span. MeasureChild
 * takes a parent's width and height specs and derives specs for one child. It subtracts the
 * child's margins and extra space, clamps the result to the widget's grid-fitted maximum size, and
 * measures the widget. If the widget comes out smaller than its minimum size, it is measured again
 * with Exactly specs. Resolve turns a size a widget wants into its final size under a parent spec,
 * snapped to the engine's grid.
 */
using System;
using System.Drawing;
namespace QuameRio
{
	public struct Mezz
	{
        public MeasureSpec Spec { get; set; }
        public float Span { get; set; }

		/// <summary>
		/// The span is float.MaxValue, so subtracting padding in getChildMeasureSpec still leaves a
		/// very large span.
		/// </summary>
		public static Mezz Unspecified = new Mezz() { Spec = MeasureSpec.Unspecified, Span = float.MaxValue };

		public static Mezz AtMost(float span)
		{
			return new Mezz() { Spec = MeasureSpec.AtMost, Span = span };
		}

		public static Mezz Exactly(float span)
		{
			return new Mezz() { Spec = MeasureSpec.Exactly, Span = span };
		}

		public static void MeasureChild(Widget widget, Padding childmargin, LayoutSize childsize,
				Mezz w, float wextra, Mezz h, float hextra, RectangleF clip
				)
		{
			// Example: a parent spec of Exactly 200, a margin total of 10 and wextra 5 give a Fill
			// child Exactly 185 and an Auto child AtMost 185.
			var childwidth = Mezz.getChildMeasureSpec(w, childmargin.TotalWidth + wextra, (float)childsize.Width);
			var childheight = Mezz.getChildMeasureSpec(h, childmargin.TotalHeight + hextra, (float)childsize.Height);

			SizeF maxsize;

			maxsize = widget.MaxSize.GridFitClosest(widget.Engine.ScaleFactor);
			// A maximum of zero or less means no maximum. Unspecified becomes an AtMost bound at
			// the maximum.
			if(maxsize.Width > 0) { //if a max size is specified, clamp the width measurespec to it
				switch(childwidth.Spec)
				{
				case MeasureSpec.Unspecified:
					childwidth = AtMost(maxsize.Width);
					break;
				case MeasureSpec.AtMost:
				case MeasureSpec.Exactly:
					if(childwidth.Span > maxsize.Width) childwidth.Span = maxsize.Width;
					break;
				default: throw new Exception("what is this spec? " + childwidth.Spec.ToString());
				}
			}
			if(maxsize.Height > 0) { //if a max size is specified, clamp the height measurespec to it
				switch(childheight.Spec)
				{
				case MeasureSpec.Unspecified:
					childheight = AtMost(maxsize.Height);
					break;
				case MeasureSpec.AtMost:
				case MeasureSpec.Exactly:
					if(childheight.Span > maxsize.Height) childheight.Span = maxsize.Height;
					break;
				default: throw new Exception("what is this spec? " + childheight.Spec.ToString());
				}
			}
			widget.Measure(childwidth, childheight, clip);
			// The minimum is checked only after the first measure, and it is applied after the
			// maximum clamp. When the two conflict, the second pass uses the minimum.
			var minsize = widget.MinSize.GridFitClosest(widget.Engine.ScaleFactor);
			bool resolve = false;
			// Example: measured width 40 with minimum 60 gives a width spec of Exactly 60 for the
			// second pass, whatever the original mode was.
			if(widget.MeasuredWidth < minsize.Width) {
				resolve = true;
				if(childwidth.Spec == MeasureSpec.Exactly) childwidth.Span = minsize.Width;
				else if(childwidth.Spec == MeasureSpec.AtMost) childwidth = Mezz.Exactly(minsize.Width);
				else childwidth = Mezz.Exactly(minsize.Width);
			}
			if(widget.MeasuredHeight < minsize.Height) {
				resolve = true;
				if(childheight.Spec == MeasureSpec.Exactly) childheight.Span = minsize.Height;
				else if(childheight.Spec == MeasureSpec.AtMost) childheight = Mezz.Exactly(minsize.Height);
				else childheight = Mezz.Exactly(minsize.Height);
			}
			// The second measure runs only when at least one axis fell below its minimum, so most
			// widgets are measured once.
			if(resolve) widget.Measure(childwidth, childheight, clip);
		}
		/// <summary>
		/// The available span is the parent span minus padding, floored at 0. Fill and Auto follow
		/// the parent's mode, while a fixed child size becomes Exactly that size even if it exceeds
		/// the parent span.
		/// </summary>
		private static Mezz getChildMeasureSpec(Mezz parent, float padding, float childsize)
		{
			float resultSize = parent.Span - padding;
			if(resultSize < 0) resultSize = 0;
			switch(parent.Spec)
			{
			case MeasureSpec.Exactly:
				if(childsize == LayoutSize.Fill) return Mezz.Exactly(resultSize);
				else if(childsize == LayoutSize.Auto) return Mezz.AtMost(resultSize);
				else return Mezz.Exactly(childsize);
			case MeasureSpec.AtMost:
				// Under an AtMost parent, Fill cannot claim a definite size, so it gets the same
				// AtMost bound as Auto.
				if(childsize == LayoutSize.Fill) return Mezz.AtMost(resultSize);
				else if(childsize == LayoutSize.Auto) return Mezz.AtMost(resultSize);
				return Mezz.Exactly(childsize);
			case MeasureSpec.Unspecified:
				// An Unspecified parent passes no bound down to Fill or Auto children.
				if(childsize == LayoutSize.Fill) return Mezz.Unspecified;
				else if(childsize == LayoutSize.Auto) return Mezz.Unspecified;
				return Mezz.Exactly(childsize);
			}
			throw new Exception("what is this spec? " + parent.Spec.ToString());
		}

		/// <summary>
		/// Example: a child wanting 120 under AtMost 100 gets 100, under Exactly 100 also gets 100,
		/// and under Unspecified gets 120, each then grid-fitted.
		/// </summary>
		public static float Resolve(float child, Mezz parent, Engine e)
		{
			if(parent.Spec == MeasureSpec.AtMost) return e.GridFitClosest(Math.Min(child, parent.Span));
			if(parent.Spec == MeasureSpec.Exactly) return e.GridFitClosest(parent.Span);
			return e.GridFitClosest(child);
		}
		/// <summary>
		/// Spans are compared with float equality, so a NaN span never equals anything, itself
		/// included.
		/// </summary>
		public static bool operator ==(Mezz left, Mezz right) { return left.Span == right.Span && left.Spec == right.Spec; }
		public static bool operator !=(Mezz left, Mezz right) { return !(left == right); }
		public override bool Equals(Object obj) { if(!(obj is Mezz)) return false; var o = (Mezz)obj; return o.Span == this.Span && o.Spec == this.Spec; }
		public override int GetHashCode() { return this.Span.GetHashCode() ^ (int)this.Spec; }
		public override string ToString() { return string.Format("[{0},{1}]", Spec.ToString(), Span); }
	}
}
