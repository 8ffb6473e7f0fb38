/*
 * Wraps a Cairo image surface and its drawing context so that scripts draw in logical units while
 * pixels are stored at the engine's scale factor. The constructor and Resize both go through
 * _Resize, which rebuilds the surface and context and applies the scaled identity matrix. Most
 * members forward to the Cairo context, with a few P/Invoke calls for extents and raw pattern
 * sources. Drawing raises nothing by itself: Commit, or Resize to a new size, raises
 * SurfaceChanged, which is what CanvasWidget listens for before re-uploading the pixels.
 */
using Cairo;
using System.Runtime.InteropServices;
using Zendazo;
using Path = Cairo.Path;

namespace QuameRio;

public partial class DrooSurface : ScriptObject
{
    private LoadContext _loadcontext;
    private ImageSurface _surface;
    private Context _c;
    private float _w, _h;
    private int _scaledw, _scaledh;

    public DrooSurface(LoadContext loadcontext, float w, float h)
    {
        _loadcontext = loadcontext;
        _Resize(w, h);
    }

    /// <summary>
    /// Disposes the context before the surface, the reverse of creation. There is no null check,
    /// because the constructor always runs _Resize.
    /// </summary>
    public void Destroy()
    {
        _c.Dispose();
        _surface.Dispose();
    }

    /// <summary>
    /// Operator.Source replaces every pixel in the clip with the current source instead of blending
    /// over it. Save and Restore keep the operator change from leaking into later drawing.
    /// </summary>
    public void Clear()
    {
        _c.Save();
        _c.Operator = Cairo.Operator.Source;
        _c.Paint();
        _c.Restore();
    }

    /// <summary>
    /// The only way plain drawing reaches listeners: a CanvasWidget bound to this surface marks
    /// itself dirty and re-uploads on its next update.
    /// </summary>
    public void Commit()
    {
        SurfaceChanged?.Invoke(this);
    }

    /// <summary>
    /// The unchanged-size check avoids a rebuild, so same-size calls keep the pixels and raise
    /// nothing. Otherwise the surface and context are recreated: the old pixels, clip, source,
    /// saved states and transforms are lost.
    /// </summary>
    public void Resize(float w, float h)
    {
        if (_w == w && _h == h)
            return;

        _Resize(w, h);  
        SurfaceChanged?.Invoke(this);
    }

    private void _Resize(float w, float h)
    {
        if (_c != null)
            _c.Dispose();
        if (_surface != null)
            _surface.Dispose();

        var scale = _loadcontext.Engine.ScaleFactor;

        // Clamp to a 1px minimum so the surface and context are always
        // valid, even for a zero or negative size.
        w = Math.Max(1f, w);
        h = Math.Max(1f, h);

        _w = w;
        _h = h;
        // Example: w = 100.5 at scale 1.5 gives 150.75, which rounds to 151. With w = 1.25 at
        // scale 2, the result 2.5 rounds away from zero to 3. A requested w of 0 is first clamped
        // to 1, which gives 2 pixels at scale 2.
        _scaledw = (int)Math.Round(w * scale, MidpointRounding.AwayFromZero);
        _scaledh = (int)Math.Round(h * scale, MidpointRounding.AwayFromZero);
        _surface = new Cairo.ImageSurface(Cairo.Format.Argb32, _scaledw, _scaledh);
        _c = new Context(_surface);
        IdentityMatrix(); // scales coordinates by the scale factor to match surface pixels
    }

    public event Action<DrooSurface> SurfaceChanged;

    /// <summary>
    /// Replaced on every resize, so a reference taken earlier points at the disposed old surface.
    /// </summary>
    public Cairo.ImageSurface Surface => _surface;

    public float Width => _w;
    public float Height => _h;
    /// <summary>
    /// Device-pixel size of the backing surface, as opposed to Width and Height, which are logical
    /// units.
    /// </summary>
    public int ScaledWidth => _scaledw;
    public int ScaledHeight => _scaledh;
}

public partial class DrooSurface // Helpers
{
    /// <summary>
    /// A full turn from 0 to 2π. As with Cairo's arc, an existing current point adds a line segment
    /// to the circle's start.
    /// </summary>
    public void Circle(double x, double y, double r)
    {
        _c.Arc(x, y, r, 0, 2 * Math.PI);
    }
}

public partial class DrooSurface // Drawing attributes
{
    public Antialias Antialias { get => _c.Antialias; set => _c.Antialias = value; }
    /// <summary>
    /// Reported in user space, so it is affected by the scale applied by IdentityMatrix.
    /// </summary>
    public CairoPoint CurrentPoint 
    {
        get
        {
            NativeMethods.cairo_get_current_point(_c.Handle, out var x, out var y);
            return new CairoPoint(x, y);
        }
    }
    public FillRule FillRule 
    { 
        get => NativeMethods.cairo_get_fill_rule(_c.Handle); 
        set => NativeMethods.cairo_set_fill_rule(_c.Handle, value);
    }
    public Cairo.LineCap LineCap { get => _c.LineCap; set => _c.LineCap = value; }
    public Cairo.LineJoin LineJoin { get => _c.LineJoin; set => _c.LineJoin = value; }
    public double LineThickness { get => _c.LineWidth; set => _c.LineWidth = value; }
    public double MiterLimit { get => _c.MiterLimit; set => _c.MiterLimit = value;  }
    public Cairo.Operator Operator { get => _c.Operator; set => _c.Operator = value; }
    public double Tolerance { get => _c.Tolerance; set => _c.Tolerance = value; }
    public Matrix Matrix { get => _c.Matrix; set => _c.Matrix = value; }
}

public partial class DrooSurface // Path & Drawing operators
{
    // Path operators

    public void AppendPath(Path path)
    {
        // Appends an existing path to the current one in the context's current user space.
        NativeMethods.cairo_append_path(_c.Handle, path.Handle);
    }

    public void Arc(double xc, double yc, double radius, double angle1, double angle2)
    {
        _c.Arc(xc, yc, radius, angle1, angle2);
    }

    public void ArcNegative(double xc, double yc, double radius, double angle1, double angle2)
    {
        _c.ArcNegative(xc, yc, radius, angle1, angle2);
    }
    
    /// <summary>
    /// Cairo reports extents as two corners. The wrappers below turn them into origin plus width
    /// and height.
    /// </summary>
    [DllImport(LIBCAIRO_DLL, CallingConvention = CallingConvention.Cdecl)]
    private static extern void cairo_clip_extents(IntPtr cr, out double x1, out double y1, out double x2, out double y2);
    
    public void Clip()
    {
        _c.Clip();

    }
    public void ClipPreserve()
    {
        _c.ClipPreserve();
    }
    public CairoRectangle ClipExtents()
    {
        // Example: corners (2, 3) and (10, 7) become a rectangle at (2, 3) of size 8x4.
        cairo_clip_extents(_c.Handle, out double x1, out double y1, out double x2, out double y2);
        return new CairoRectangle(x1, y1, x2 - x1, y2 - y1);
    }

    public void ClosePath()
    {
        _c.ClosePath();
    }
    public Path CopyPath()
    {
        return _c.CopyPath();
    }
    public Path CopyPathFlat()
    {
        return _c.CopyPathFlat();
    }

    public void CurveTo(double x1, double y1, double x2, double y2, double x3, double y3)
    {
        _c.CurveTo(x1, y1, x2, y2, x3, y3);
    }

    /// <summary>
    /// With the default scaled matrix at factor 2, device point (20, 20) maps to user point (10,
    /// 10). UserToDevice does the reverse.
    /// </summary>
    public CairoPoint DeviceToUser(double x, double y)
    {
        _c.DeviceToUser(ref x, ref y);
        return new CairoPoint(x, y);
    }
    
    public CairoPoint UserToDevice(double x, double y)
    {
        _c.UserToDevice(ref x, ref y);
        return new CairoPoint(x, y);
    }

    /// <summary>
    /// The distance variants ignore translation and apply only the linear part of the matrix, so
    /// they suit widths and offsets rather than positions.
    /// </summary>
    public CairoPoint DeviceToUserDistance(double dx, double dy)
    {
        _c.DeviceToUserDistance(ref dx, ref dy);
        return new CairoPoint(dx, dy);
    }
    public CairoPoint UserToDeviceDistance(double dx, double dy)
    {
        _c.UserToDeviceDistance(ref dx, ref dy);
        return new CairoPoint(dx, dy);
    }

    // Drawing operators

    public void Fill()
    {
        _c.Fill();
    }

    [DllImport(LIBCAIRO_DLL, CallingConvention = CallingConvention.Cdecl)]
    private static extern void cairo_fill_extents(IntPtr cr, out double x1, out double y1, out double x2, out double y2);

    /// <summary>
    /// Measures the area the current path would fill without drawing it or consuming the path.
    /// </summary>
    public CairoRectangle FillExtents()
    {
        cairo_fill_extents(_c.Handle, out double x1, out double y1, out double x2, out double y2);
        return new CairoRectangle(x1, y1, x2 - x1, y2 - y1);
    }

    public void FillPreserve()
    {
        _c.FillPreserve();
    }

    /// <summary>
    /// Resets the matrix and then scales by the engine factor, so user units are logical pixels. At
    /// factor 2, MoveTo(10, 10) lands on device pixel (20, 20). _Resize calls this after every
    /// rebuild.
    /// </summary>
    public void IdentityMatrix()
    {
        _c.IdentityMatrix();
        _c.Scale(_loadcontext.Engine.ScaleFactor, _loadcontext.Engine.ScaleFactor);
    }
    
    /// <summary>
    /// Leaves user units equal to device pixels, for drawing against ScaledWidth and ScaledHeight.
    /// </summary>
    public void UnscaledIdentityMatrix()
    {
        _c.IdentityMatrix();
    }

    public bool InFill(double x, double y)
    {
        return _c.InFill(x, y);
    }

    public bool InStroke(double x, double y)
    {
        return _c.InStroke(x, y);
    }

    public void LineTo(double x, double y)
    {
        _c.LineTo(x, y);
    }
    public void Mask(Pattern pattern)
    {
        _c.Mask(pattern);
    }
    
    public void MoveTo(double x, double y)
    {
        _c.MoveTo(x, y);
    }
    public void NewPath()
    {
        _c.NewPath();
    }
    public void NewSubPath()
    {
        _c.NewSubPath();
    }

    public void Paint()
    {
        _c.Paint();
    }
    public void PaintWithAlpha(double alpha)
    {
        _c.PaintWithAlpha(alpha);
    }

    /// <summary>
    /// Must match an earlier PushGroup. It returns the group as a pattern instead of installing it
    /// as the source, as PopGroupToSource does.
    /// </summary>
    public Pattern PopGroup()
    {
        return _c.PopGroup();
    }
    
    public void PopGroupToSource()
    {
        _c.PopGroupToSource();
    }
    public void PushGroup()
    {
        _c.PushGroup();
    }
    public void PushGroup(Content content)
    {
        _c.PushGroup(content);
    }
    
    public void Rectangle(double x, double y, double width, double height)
    {
        _c.Rectangle(x, y, width, height);
    }
    
    public void RelCurveTo(double dx1, double dy1, double dx2, double dy2, double dx3, double dy3)
    {
        _c.RelCurveTo(dx1, dy1, dx2, dy2, dx3, dy3);
    }

    public void RelLineTo(double dx, double dy)
    {
        _c.RelLineTo(dx, dy);
    }
    public void RelMoveTo(double dx, double dy)
    {
        _c.RelMoveTo(dx, dy);
    }

    public void ResetClip()
    {
        _c.ResetClip();
    }

    public void Restore()
    {
        _c.Restore();
    }

    public void Rotate(double angle)
    {
        _c.Rotate(angle);
    }

    public void Save()
    {
        _c.Save();
    }
    
    public void Scale(double sx, double sy) 
    {
        _c.Scale(sx, sy);
    }

    public void SetDash(double[] dashes, double offset)
    {
        _c.SetDash(dashes, offset);
    }

    /// <summary>
    /// Places the other surface's top-left corner at (x, y) in the current user space.
    /// </summary>
    public void SetSource(DrooSurface s, double x, double y)
    {
        _c.SetSource(s._surface, x, y);
    }
    
    /// <summary>
    /// Chooses by runtime type: a Cairo pattern, a DrooGradient's raw handle, a '#' colour string,
    /// a decoded bitmap or an ImageSpec. Any other value, including a string without '#', leaves
    /// the current source unchanged.
    /// </summary>
    public unsafe void SetSource(object img)
    {
        if (img is Cairo.Pattern p) _c.SetSource(p);
        else if (img is DrooGradient g) cairo_set_source(_c.Handle, g.Handle);
        else if (img is string s && s.StartsWith('#'))
        {
            var c = _loadcontext.ParseColor(s, true);
            _c.SetSourceRGBA(c.Rd, c.Gd, c.Bd, c.Ad);
        }
        else if (img is Meltelio.Bitmap bmp)
        {
            // Four channels are read as Argb32 and anything else as Rgb24. The temporary surface
            // is disposed when this branch ends, after it has been installed as the source.
            using var surface = new Cairo.ImageSurface(bmp.Buffer.Data,
                bmp.Channels == 4 ? Cairo.Format.Argb32 : Cairo.Format.Rgb24,
                bmp.Width, bmp.Height, bmp.Stride);
            _c.SetSource(surface);
        } 
        else if (img is ImageSpec spec)
        {
            // Transparent while the image loads; stays transparent if the
            // bitmap fails to decode.
            _c.SetSourceRGBA(0, 0, 0, 0);
            spec.GetImageData((dataPtr, dataLength) =>
            {
                // A null pointer or a non-positive length returns early, leaving the transparent
                // source in place.
                if (dataPtr == IntPtr.Zero || dataLength <= 0) return;

                try
                {
                    var decoded = Meltelio.Bitmap.__FromData((byte*)dataPtr.ToPointer(), dataLength,
                        8192, 8192); // arbitrary max

                    // Uses the same channel-to-format rule as the Bitmap branch.
                    using var decodedSurface = new Cairo.ImageSurface(decoded.Buffer.Data,
                        decoded.Channels == 4 ? Cairo.Format.Argb32 : Cairo.Format.Rgb24,
                        decoded.Width, decoded.Height, decoded.Stride);
                    _c.SetSource(decodedSurface);
                }
                catch (Exception ex)
                {
                    // Decode failed: keep the transparent source set above.
                    Base.Log.WriteWarning("SetSource(ImageSpec) decode failed: {0}", ex);
                }
            }, null);
        }
    }

    [DllImport(LIBCAIRO_DLL, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void cairo_set_source(IntPtr cr, IntPtr pattern);

    public void Stroke()
    {
        _c.Stroke();
    }

    [DllImport(LIBCAIRO_DLL, CallingConvention = CallingConvention.Cdecl)]
    private static extern void cairo_stroke_extents(IntPtr cr, out double x1, out double y1, out double x2, out double y2);

    public CairoRectangle StrokeExtents()
    {
        cairo_stroke_extents(_c.Handle, out double x1, out double y1, out double x2, out double y2);
        return new CairoRectangle(x1, y1, x2 - x1, y2 - y1);
    }

    [DllImport(LIBCAIRO_DLL, CallingConvention = CallingConvention.Cdecl)]
    private static extern void cairo_path_extents(IntPtr cr, out double x1, out double y1, out double x2, out double y2);

    /// <summary>
    /// Bounds of the current path's geometry alone, without the stroke width or fill rule that
    /// StrokeExtents and FillExtents take into account.
    /// </summary>
    public CairoRectangle PathExtents()
    {
        cairo_path_extents(_c.Handle, out double x1, out double y1, out double x2, out double y2);
        return new CairoRectangle(x1, y1, x2 - x1, y2 - y1);
    }

    public void StrokePreserve()
    {
        _c.StrokePreserve();
    }

    public void Transform(Matrix m)
    {
        _c.Transform(m);
    }
    
    public void Translate(double tx, double ty)
    {
        _c.Translate(tx, ty);
    }

    private const string LIBCAIRO_DLL = "libcairo-2.dll";
}
