/*
 * Builds a native Cairo linear or radial gradient pattern whose colour stops are parsed with the
 * load context's colour parser. DrooSurface.SetSource hands the raw Handle straight to
 * cairo_set_source. Discard destroys the native pattern and clears the handle.
 */
using System;
using System.Runtime.InteropServices;

namespace QuameRio;

public class DrooGradient
{
    private LoadContext _loadcontext;
    internal IntPtr Handle;

	
    /// <summary>
    /// Linear gradient running from (x1, y1) to (x2, y2).
    /// </summary>
    public DrooGradient(LoadContext loadcontext, double x1, double y1, double x2, double y2)
	{
        _loadcontext = loadcontext;
        Handle = cairo_pattern_create_linear(x1, y1, x2, y2);
	}
	
	/// <summary>
	/// Radial gradient between the circle centred at (x1, y1) with radius r1 and the circle centred
	/// at (x2, y2) with radius r2.
	/// </summary>
	public DrooGradient(LoadContext loadcontext, double x1, double y1, double r1, double x2, double y2, double r2)
	{
        _loadcontext = loadcontext;
        Handle = cairo_pattern_create_radial(x1, y1, r1, x2, y2, r2);
	}

    
    [DllImport(LIBCAIRO_DLL, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void cairo_pattern_destroy(IntPtr pattern);
  
    [DllImport(LIBCAIRO_DLL, CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr cairo_pattern_create_radial(double cx0, double cy0, double radius0, double cx1, double cy1, double radius1);
 
    [DllImport(LIBCAIRO_DLL, CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr cairo_pattern_create_linear(double x0, double y0, double x1, double y1);
 
    public void AddStop(double offset, string color)
    {
        // The second argument passed to ParseColor is the same one DrooSurface.SetSource uses for
        // '#' colours.
        var c = _loadcontext.ParseColor(color, true);

        // Cairo expects each stop's sRGB components as they are.
        var cr = c.Rd;
        var cg = c.Gd;
        var cb = c.Bd;

        // Alpha is passed through unconverted. The colour channels are passed through unconverted too.
        cairo_pattern_add_color_stop_rgba(Handle, offset, cr, cg, cb, c.Ad);
    }

    [DllImport(LIBCAIRO_DLL, CallingConvention = CallingConvention.Cdecl)]
    private static extern void cairo_pattern_add_color_stop_rgba(IntPtr pattern, double offset, double red, double green, double blue, double alpha);
 
    /// <summary>
    /// Zeroing Handle after the destroy call leaves the instance without a reference to the freed
    /// pattern.
    /// </summary>
    public void Discard() 
    {
        cairo_pattern_destroy(Handle);
        Handle = IntPtr.Zero;
    }
 
    const string LIBCAIRO_DLL = "libcairo-2.dll";
}
