/*
 * Queries AppKit screens for placement checks and for the usable size of the first screen.
 */
using System;

using AppKit;

namespace QuameRio;

public partial class OpenGlWindow
{
	public bool 
    IsRectangleOnDesktop (PointF upperleft, SizeF size)
	{
		// Only the upper-left point is tested, edges included; any screen containing it gives
		// true.
		foreach(NSScreen screen in NSScreen.Screens)
		{
			CoreGraphics.CGRect workarea = screen.VisibleFrame;
			if (upperleft.X >= (Single)workarea.Left && upperleft.X <= (Single)workarea.Right &&
				upperleft.Y >= (Single)workarea.Top && upperleft.Y <= (Single)workarea.Bottom)
			{
				return true;
			}
		}
		return false;
	}

	// --------------------------------------------------------
	public SizeF 
    PrimaryScreenSize 
    {
		get {
			CoreGraphics.CGRect r = NSScreen.Screens[0].VisibleFrame;
			return new SizeF ((float)r.Size.Width, (float)r.Size.Height);
		}
	}
}
