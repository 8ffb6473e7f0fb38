// Cairo: a binding to the cairo 2D graphics library with the members QuameRio's DrooSurface,
// DrooGradient and CanvasWidget call. No registry serves the binding these files were written
// against, so this is a small replacement bound to the system's cairo (Debian's libcairo2). The
// files name cairo by its Windows file name, libcairo-2.dll, in their own imports too; the
// resolver below loads the system library under that name.
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Loader;

namespace Cairo
{
	/// <summary>
	/// The values match cairo's cairo_format_t numbering, but cairo's Invalid (-1) and its
	/// floating-point formats have no member here, so a format cairo reports in those cases cannot
	/// be named through this enum.
	/// </summary>
	public enum Format { Argb32 = 0, Rgb24 = 1, A8 = 2, A1 = 3, Rgb16565 = 4, Rgb30 = 5 }

	public enum Operator
	{
		Clear, Source, Over, In, Out, Atop, Dest, DestOver, DestIn, DestOut, DestAtop, Xor, Add,
		Saturate, Multiply, Screen, Overlay, Darken, Lighten, ColorDodge, ColorBurn, HardLight,
		SoftLight, Difference, Exclusion, HslHue, HslSaturation, HslColor, HslLuminosity,
	}

	public enum Antialias { Default, None, Gray, Subpixel, Fast, Good, Best }

	public enum FillRule { Winding, EvenOdd }

	public enum LineCap { Butt, Round, Square }

	public enum LineJoin { Miter, Round, Bevel }

	public enum Content { Color = 0x1000, Alpha = 0x2000, ColorAlpha = 0x3000 }

	public struct CairoPoint
	{
		public CairoPoint(double x, double y) { X = x; Y = y; }
		public double X { get; set; }
		public double Y { get; set; }
	}

	public struct CairoRectangle
	{
		public CairoRectangle(double x, double y, double width, double height)
		{
			X = x; Y = y; Width = width; Height = height;
		}
		public double X { get; set; }
		public double Y { get; set; }
		public double Width { get; set; }
		public double Height { get; set; }
	}

	/// <summary>cairo_matrix_t: x' = xx*x + xy*y + x0, y' = yx*x + yy*y + y0.</summary>
	[StructLayout(LayoutKind.Sequential)]
	public class Matrix
	{
		public double Xx, Yx, Xy, Yy, X0, Y0;

		public Matrix() : this(1, 0, 0, 1, 0, 0) { }

		public Matrix(double xx, double yx, double xy, double yy, double x0, double y0)
		{
			Xx = xx; Yx = yx; Xy = xy; Yy = yy; X0 = x0; Y0 = y0;
		}
	}

	/// <summary>A cairo path (cairo_path_t*), as CopyPath gives it; Dispose frees it.</summary>
	public class Path : IDisposable
	{
		public Path(IntPtr handle) { Handle = handle; }
		public IntPtr Handle { get; private set; }

		public void Dispose()
		{
			if (Handle != IntPtr.Zero)
				NativeMethods.cairo_path_destroy(Handle);
			Handle = IntPtr.Zero;
			GC.SuppressFinalize(this);
		}

		~Path() { Dispose(); }
	}

	/// <summary>A cairo pattern (cairo_pattern_t*) this object holds one reference to.</summary>
	public class Pattern : IDisposable
	{
		public Pattern(IntPtr handle) { Handle = handle; }
		public IntPtr Handle { get; private set; }

		public void Dispose()
		{
			if (Handle != IntPtr.Zero)
				NativeMethods.cairo_pattern_destroy(Handle);
			Handle = IntPtr.Zero;
			GC.SuppressFinalize(this);
		}

		~Pattern() { Dispose(); }
	}

	/// <summary>
	/// A cairo image surface. The object holds one reference (dropped by Dispose); Retain and
	/// Release add and drop further ones.
	/// </summary>
	public class ImageSurface : IDisposable
	{
		public ImageSurface(Format format, int width, int height)
		{
			Handle = NativeMethods.cairo_image_surface_create(format, width, height);
		}

		/// <summary>Draws on the caller's pixels, which must outlive the surface.</summary>
		public unsafe ImageSurface(byte* data, Format format, int width, int height, int stride)
		{
			Handle = NativeMethods.cairo_image_surface_create_for_data((IntPtr)data, format, width, height, stride);
		}

		public IntPtr Handle { get; private set; }

		public int Width => NativeMethods.cairo_image_surface_get_width(Handle);
		public int Height => NativeMethods.cairo_image_surface_get_height(Handle);
		public int Stride => NativeMethods.cairo_image_surface_get_stride(Handle);
		public IntPtr DataPtr => NativeMethods.cairo_image_surface_get_data(Handle);

		public void Flush() => NativeMethods.cairo_surface_flush(Handle);
		public void Retain() => NativeMethods.cairo_surface_reference(Handle);
		public void Release() => NativeMethods.cairo_surface_destroy(Handle);

		public void Dispose()
		{
			if (Handle != IntPtr.Zero)
				NativeMethods.cairo_surface_destroy(Handle);
			Handle = IntPtr.Zero;
			GC.SuppressFinalize(this);
		}

		~ImageSurface() { Dispose(); }
	}

	/// <summary>A cairo drawing context (cairo_t*) on a surface.</summary>
	public class Context : IDisposable
	{
		/// <summary>
		/// Unlike the binding's Context, which accepts any Surface, this stub takes only an
		/// ImageSurface, because no Surface base type exists here. It also gives no FillRule,
		/// CurrentPoint or AppendPath members, although cairo_get_fill_rule, cairo_set_fill_rule,
		/// cairo_get_current_point and cairo_append_path are imported below and can only be called
		/// directly through NativeMethods.
		/// </summary>
		public Context(ImageSurface surface)
		{
			Handle = NativeMethods.cairo_create(surface.Handle);
		}

		public IntPtr Handle { get; private set; }

		public void Dispose()
		{
			if (Handle != IntPtr.Zero)
				NativeMethods.cairo_destroy(Handle);
			Handle = IntPtr.Zero;
			GC.SuppressFinalize(this);
		}

		~Context() { Dispose(); }

		public Operator Operator { get => NativeMethods.cairo_get_operator(Handle); set => NativeMethods.cairo_set_operator(Handle, value); }
		public Antialias Antialias { get => NativeMethods.cairo_get_antialias(Handle); set => NativeMethods.cairo_set_antialias(Handle, value); }
		public LineCap LineCap { get => NativeMethods.cairo_get_line_cap(Handle); set => NativeMethods.cairo_set_line_cap(Handle, value); }
		public LineJoin LineJoin { get => NativeMethods.cairo_get_line_join(Handle); set => NativeMethods.cairo_set_line_join(Handle, value); }
		public double LineWidth { get => NativeMethods.cairo_get_line_width(Handle); set => NativeMethods.cairo_set_line_width(Handle, value); }
		public double MiterLimit { get => NativeMethods.cairo_get_miter_limit(Handle); set => NativeMethods.cairo_set_miter_limit(Handle, value); }
		public double Tolerance { get => NativeMethods.cairo_get_tolerance(Handle); set => NativeMethods.cairo_set_tolerance(Handle, value); }

		public Matrix Matrix
		{
			get { var m = new Matrix(); NativeMethods.cairo_get_matrix(Handle, m); return m; }
			set => NativeMethods.cairo_set_matrix(Handle, value);
		}

		public void Save() => NativeMethods.cairo_save(Handle);
		public void Restore() => NativeMethods.cairo_restore(Handle);
		public void Paint() => NativeMethods.cairo_paint(Handle);
		public void PaintWithAlpha(double alpha) => NativeMethods.cairo_paint_with_alpha(Handle, alpha);
		public void Arc(double xc, double yc, double radius, double angle1, double angle2) => NativeMethods.cairo_arc(Handle, xc, yc, radius, angle1, angle2);
		public void ArcNegative(double xc, double yc, double radius, double angle1, double angle2) => NativeMethods.cairo_arc_negative(Handle, xc, yc, radius, angle1, angle2);
		public void Clip() => NativeMethods.cairo_clip(Handle);
		public void ClipPreserve() => NativeMethods.cairo_clip_preserve(Handle);
		public void ResetClip() => NativeMethods.cairo_reset_clip(Handle);
		public void ClosePath() => NativeMethods.cairo_close_path(Handle);
		public Path CopyPath() => new Path(NativeMethods.cairo_copy_path(Handle));
		public Path CopyPathFlat() => new Path(NativeMethods.cairo_copy_path_flat(Handle));
		public void CurveTo(double x1, double y1, double x2, double y2, double x3, double y3) => NativeMethods.cairo_curve_to(Handle, x1, y1, x2, y2, x3, y3);
		public void RelCurveTo(double dx1, double dy1, double dx2, double dy2, double dx3, double dy3) => NativeMethods.cairo_rel_curve_to(Handle, dx1, dy1, dx2, dy2, dx3, dy3);
		public void LineTo(double x, double y) => NativeMethods.cairo_line_to(Handle, x, y);
		public void RelLineTo(double dx, double dy) => NativeMethods.cairo_rel_line_to(Handle, dx, dy);
		public void MoveTo(double x, double y) => NativeMethods.cairo_move_to(Handle, x, y);
		public void RelMoveTo(double dx, double dy) => NativeMethods.cairo_rel_move_to(Handle, dx, dy);
		public void NewPath() => NativeMethods.cairo_new_path(Handle);
		public void NewSubPath() => NativeMethods.cairo_new_sub_path(Handle);
		public void Rectangle(double x, double y, double width, double height) => NativeMethods.cairo_rectangle(Handle, x, y, width, height);
		public void DeviceToUser(ref double x, ref double y) => NativeMethods.cairo_device_to_user(Handle, ref x, ref y);
		public void UserToDevice(ref double x, ref double y) => NativeMethods.cairo_user_to_device(Handle, ref x, ref y);
		public void DeviceToUserDistance(ref double dx, ref double dy) => NativeMethods.cairo_device_to_user_distance(Handle, ref dx, ref dy);
		public void UserToDeviceDistance(ref double dx, ref double dy) => NativeMethods.cairo_user_to_device_distance(Handle, ref dx, ref dy);
		public void Fill() => NativeMethods.cairo_fill(Handle);
		public void FillPreserve() => NativeMethods.cairo_fill_preserve(Handle);
		public void Stroke() => NativeMethods.cairo_stroke(Handle);
		public void StrokePreserve() => NativeMethods.cairo_stroke_preserve(Handle);
		public bool InFill(double x, double y) => NativeMethods.cairo_in_fill(Handle, x, y) != 0;
		public bool InStroke(double x, double y) => NativeMethods.cairo_in_stroke(Handle, x, y) != 0;
		public void IdentityMatrix() => NativeMethods.cairo_identity_matrix(Handle);
		public void Scale(double sx, double sy) => NativeMethods.cairo_scale(Handle, sx, sy);
		public void Translate(double tx, double ty) => NativeMethods.cairo_translate(Handle, tx, ty);
		public void Rotate(double angle) => NativeMethods.cairo_rotate(Handle, angle);
		public void Transform(Matrix m) => NativeMethods.cairo_transform(Handle, m);
		public void Mask(Pattern pattern) => NativeMethods.cairo_mask(Handle, pattern.Handle);
		public Pattern PopGroup() => new Pattern(NativeMethods.cairo_pop_group(Handle));
		public void PopGroupToSource() => NativeMethods.cairo_pop_group_to_source(Handle);
		public void PushGroup() => NativeMethods.cairo_push_group(Handle);
		public void PushGroup(Content content) => NativeMethods.cairo_push_group_with_content(Handle, content);
		public void SetDash(double[] dashes, double offset) => NativeMethods.cairo_set_dash(Handle, dashes, dashes.Length, offset);
		public void SetSource(Pattern pattern) => NativeMethods.cairo_set_source(Handle, pattern.Handle);
		public void SetSource(ImageSurface surface) => SetSource(surface, 0, 0);
		public void SetSource(ImageSurface surface, double x, double y) => NativeMethods.cairo_set_source_surface(Handle, surface.Handle, x, y);
		public void SetSourceRGBA(double r, double g, double b, double a) => NativeMethods.cairo_set_source_rgba(Handle, r, g, b, a);
	}

	public static class NativeMethods
	{
		public const string LIBCAIRO_DLL = "libcairo-2.dll";

		[ModuleInitializer]
		internal static void RegisterResolver()
		{
			// Only the Windows file name is imported; elsewhere the system library stands for it.
			AssemblyLoadContext.Default.ResolvingUnmanagedDll += (Assembly asm, string name) => {
				if (name != LIBCAIRO_DLL)
					return IntPtr.Zero;
				foreach (var lib in new[] { "libcairo.so.2", "libcairo.2.dylib", "libcairo.so" })
					if (NativeLibrary.TryLoad(lib, out var handle))
						return handle;
				return IntPtr.Zero;
			};
		}

		[DllImport(LIBCAIRO_DLL)] public static extern IntPtr cairo_image_surface_create(Format format, int width, int height);
		[DllImport(LIBCAIRO_DLL)] public static extern IntPtr cairo_image_surface_create_for_data(IntPtr data, Format format, int width, int height, int stride);
		[DllImport(LIBCAIRO_DLL)] public static extern int cairo_image_surface_get_width(IntPtr surface);
		[DllImport(LIBCAIRO_DLL)] public static extern int cairo_image_surface_get_height(IntPtr surface);
		[DllImport(LIBCAIRO_DLL)] public static extern int cairo_image_surface_get_stride(IntPtr surface);
		[DllImport(LIBCAIRO_DLL)] public static extern IntPtr cairo_image_surface_get_data(IntPtr surface);
		[DllImport(LIBCAIRO_DLL)] public static extern void cairo_surface_flush(IntPtr surface);
		[DllImport(LIBCAIRO_DLL)] public static extern IntPtr cairo_surface_reference(IntPtr surface);
		[DllImport(LIBCAIRO_DLL)] public static extern void cairo_surface_destroy(IntPtr surface);
		[DllImport(LIBCAIRO_DLL)] public static extern void cairo_path_destroy(IntPtr path);
		[DllImport(LIBCAIRO_DLL)] public static extern void cairo_pattern_destroy(IntPtr pattern);
		[DllImport(LIBCAIRO_DLL)] public static extern IntPtr cairo_create(IntPtr surface);
		[DllImport(LIBCAIRO_DLL)] public static extern void cairo_destroy(IntPtr cr);
		[DllImport(LIBCAIRO_DLL)] public static extern Operator cairo_get_operator(IntPtr cr);
		[DllImport(LIBCAIRO_DLL)] public static extern void cairo_set_operator(IntPtr cr, Operator op);
		[DllImport(LIBCAIRO_DLL)] public static extern Antialias cairo_get_antialias(IntPtr cr);
		[DllImport(LIBCAIRO_DLL)] public static extern void cairo_set_antialias(IntPtr cr, Antialias antialias);
		[DllImport(LIBCAIRO_DLL)] public static extern LineCap cairo_get_line_cap(IntPtr cr);
		[DllImport(LIBCAIRO_DLL)] public static extern void cairo_set_line_cap(IntPtr cr, LineCap cap);
		[DllImport(LIBCAIRO_DLL)] public static extern LineJoin cairo_get_line_join(IntPtr cr);
		[DllImport(LIBCAIRO_DLL)] public static extern void cairo_set_line_join(IntPtr cr, LineJoin join);
		[DllImport(LIBCAIRO_DLL)] public static extern double cairo_get_line_width(IntPtr cr);
		[DllImport(LIBCAIRO_DLL)] public static extern void cairo_set_line_width(IntPtr cr, double width);
		[DllImport(LIBCAIRO_DLL)] public static extern double cairo_get_miter_limit(IntPtr cr);
		[DllImport(LIBCAIRO_DLL)] public static extern void cairo_set_miter_limit(IntPtr cr, double limit);
		[DllImport(LIBCAIRO_DLL)] public static extern double cairo_get_tolerance(IntPtr cr);
		[DllImport(LIBCAIRO_DLL)] public static extern void cairo_set_tolerance(IntPtr cr, double tolerance);
		[DllImport(LIBCAIRO_DLL)] public static extern FillRule cairo_get_fill_rule(IntPtr cr);
		[DllImport(LIBCAIRO_DLL)] public static extern void cairo_set_fill_rule(IntPtr cr, FillRule rule);
		[DllImport(LIBCAIRO_DLL)] public static extern void cairo_get_current_point(IntPtr cr, out double x, out double y);
		[DllImport(LIBCAIRO_DLL)] public static extern void cairo_get_matrix(IntPtr cr, [Out] Matrix matrix);
		[DllImport(LIBCAIRO_DLL)] public static extern void cairo_set_matrix(IntPtr cr, Matrix matrix);
		[DllImport(LIBCAIRO_DLL)] public static extern void cairo_transform(IntPtr cr, Matrix matrix);
		[DllImport(LIBCAIRO_DLL)] public static extern void cairo_identity_matrix(IntPtr cr);
		[DllImport(LIBCAIRO_DLL)] public static extern void cairo_scale(IntPtr cr, double sx, double sy);
		[DllImport(LIBCAIRO_DLL)] public static extern void cairo_translate(IntPtr cr, double tx, double ty);
		[DllImport(LIBCAIRO_DLL)] public static extern void cairo_rotate(IntPtr cr, double angle);
		[DllImport(LIBCAIRO_DLL)] public static extern void cairo_save(IntPtr cr);
		[DllImport(LIBCAIRO_DLL)] public static extern void cairo_restore(IntPtr cr);
		[DllImport(LIBCAIRO_DLL)] public static extern void cairo_paint(IntPtr cr);
		[DllImport(LIBCAIRO_DLL)] public static extern void cairo_paint_with_alpha(IntPtr cr, double alpha);
		[DllImport(LIBCAIRO_DLL)] public static extern void cairo_arc(IntPtr cr, double xc, double yc, double radius, double angle1, double angle2);
		[DllImport(LIBCAIRO_DLL)] public static extern void cairo_arc_negative(IntPtr cr, double xc, double yc, double radius, double angle1, double angle2);
		[DllImport(LIBCAIRO_DLL)] public static extern void cairo_clip(IntPtr cr);
		[DllImport(LIBCAIRO_DLL)] public static extern void cairo_clip_preserve(IntPtr cr);
		[DllImport(LIBCAIRO_DLL)] public static extern void cairo_reset_clip(IntPtr cr);
		[DllImport(LIBCAIRO_DLL)] public static extern void cairo_close_path(IntPtr cr);
		[DllImport(LIBCAIRO_DLL)] public static extern IntPtr cairo_copy_path(IntPtr cr);
		[DllImport(LIBCAIRO_DLL)] public static extern IntPtr cairo_copy_path_flat(IntPtr cr);
		[DllImport(LIBCAIRO_DLL)] public static extern void cairo_append_path(IntPtr cr, IntPtr path);
		[DllImport(LIBCAIRO_DLL)] public static extern void cairo_curve_to(IntPtr cr, double x1, double y1, double x2, double y2, double x3, double y3);
		[DllImport(LIBCAIRO_DLL)] public static extern void cairo_rel_curve_to(IntPtr cr, double dx1, double dy1, double dx2, double dy2, double dx3, double dy3);
		[DllImport(LIBCAIRO_DLL)] public static extern void cairo_line_to(IntPtr cr, double x, double y);
		[DllImport(LIBCAIRO_DLL)] public static extern void cairo_rel_line_to(IntPtr cr, double dx, double dy);
		[DllImport(LIBCAIRO_DLL)] public static extern void cairo_move_to(IntPtr cr, double x, double y);
		[DllImport(LIBCAIRO_DLL)] public static extern void cairo_rel_move_to(IntPtr cr, double dx, double dy);
		[DllImport(LIBCAIRO_DLL)] public static extern void cairo_new_path(IntPtr cr);
		[DllImport(LIBCAIRO_DLL)] public static extern void cairo_new_sub_path(IntPtr cr);
		[DllImport(LIBCAIRO_DLL)] public static extern void cairo_rectangle(IntPtr cr, double x, double y, double width, double height);
		[DllImport(LIBCAIRO_DLL)] public static extern void cairo_device_to_user(IntPtr cr, ref double x, ref double y);
		[DllImport(LIBCAIRO_DLL)] public static extern void cairo_user_to_device(IntPtr cr, ref double x, ref double y);
		[DllImport(LIBCAIRO_DLL)] public static extern void cairo_device_to_user_distance(IntPtr cr, ref double dx, ref double dy);
		[DllImport(LIBCAIRO_DLL)] public static extern void cairo_user_to_device_distance(IntPtr cr, ref double dx, ref double dy);
		[DllImport(LIBCAIRO_DLL)] public static extern void cairo_fill(IntPtr cr);
		[DllImport(LIBCAIRO_DLL)] public static extern void cairo_fill_preserve(IntPtr cr);
		[DllImport(LIBCAIRO_DLL)] public static extern void cairo_stroke(IntPtr cr);
		[DllImport(LIBCAIRO_DLL)] public static extern void cairo_stroke_preserve(IntPtr cr);
		[DllImport(LIBCAIRO_DLL)] public static extern int cairo_in_fill(IntPtr cr, double x, double y);
		[DllImport(LIBCAIRO_DLL)] public static extern int cairo_in_stroke(IntPtr cr, double x, double y);
		[DllImport(LIBCAIRO_DLL)] public static extern void cairo_mask(IntPtr cr, IntPtr pattern);
		[DllImport(LIBCAIRO_DLL)] public static extern IntPtr cairo_pop_group(IntPtr cr);
		[DllImport(LIBCAIRO_DLL)] public static extern void cairo_pop_group_to_source(IntPtr cr);
		[DllImport(LIBCAIRO_DLL)] public static extern void cairo_push_group(IntPtr cr);
		[DllImport(LIBCAIRO_DLL)] public static extern void cairo_push_group_with_content(IntPtr cr, Content content);
		[DllImport(LIBCAIRO_DLL)] public static extern void cairo_set_dash(IntPtr cr, double[] dashes, int numDashes, double offset);
		[DllImport(LIBCAIRO_DLL)] public static extern void cairo_set_source(IntPtr cr, IntPtr pattern);
		[DllImport(LIBCAIRO_DLL)] public static extern void cairo_set_source_surface(IntPtr cr, IntPtr surface, double x, double y);
		[DllImport(LIBCAIRO_DLL)] public static extern void cairo_set_source_rgba(IntPtr cr, double r, double g, double b, double a);
	}
}
