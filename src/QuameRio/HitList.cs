using System;
using System.Collections.Generic;

namespace QuameRio
{
	/// <summary>
	/// The widgets under a point, topmost first, each followed by its ancestors (see RenderHelper.HitTest).
	/// </summary>
	public class HitList : List<Hit>
	{
		public bool constmethod_has_widget(Widget w)
		{
			foreach (var hit in this)
				if (hit.Widget == w)
					return true;
			return false;
		}

		/// <summary>The hit of that widget, or null when the point missed it.</summary>
		public Hit GetHit(Widget w)
		{
			foreach (var hit in this)
				if (hit.Widget == w)
					return hit;
			return null;
		}
	}

	[Flags]
	public enum HitFlags
	{
		None = 0,
		IncludeToolTips = 1 << 0,
		IncludeTransparent = 1 << 1,
		ExcludeTransparentForWheel = 1 << 2,
	}
}
