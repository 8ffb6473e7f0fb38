// FreeType binding: the calls and records the text parts use (src/Harfbuzz, src/Caltevia), bound
// to the system's FreeType library (Debian's libfreetype-dev links libfreetype.so). No registry
// serves the binding these parts were written against, so this is a small replacement with only
// what they call. Records follow FreeType's public C layout for 64-bit Linux and macOS, where C
// `long` (FT_Long, FT_Pos, FT_Fixed) is 64 bits wide and therefore declared as nint.
using System;
using System.Runtime.InteropServices;

namespace FreeType
{
	public static unsafe class FT
	{
		const string FT_NATIVE_LIBRARY = "freetype";


		public enum FT_Render_Mode
		{
			FT_RENDER_MODE_NORMAL = 0,
			FT_RENDER_MODE_LIGHT,
			FT_RENDER_MODE_MONO,
			FT_RENDER_MODE_LCD,
			FT_RENDER_MODE_LCD_V,
			FT_RENDER_MODE_SDF,
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct FT_Generic
		{
			public IntPtr data;
			public IntPtr finalizer;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct FT_Vector
		{
			public nint x;
			public nint y;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct FT_BBox
		{
			public nint xMin, yMin;
			public nint xMax, yMax;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct FT_Glyph_Metrics
		{
			public nint width;
			public nint height;
			public nint horiBearingX;
			public nint horiBearingY;
			public nint horiAdvance;
			public nint vertBearingX;
			public nint vertBearingY;
			public nint vertAdvance;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct FT_Bitmap
		{
			public int rows;
			public int width;
			public int pitch;
			public byte* buffer;
			public ushort num_grays;
			public byte pixel_mode;
			public byte palette_mode;
			public IntPtr palette;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct FT_GlyphSlotRec
		{
			public IntPtr library;
			public FT_FaceRec* face;
			public FT_GlyphSlotRec* next;
			public uint glyph_index;
			public FT_Generic generic;
			public FT_Glyph_Metrics metrics;
			public nint linearHoriAdvance;
			public nint linearVertAdvance;
			public FT_Vector advance;
			public uint format;
			public FT_Bitmap bitmap;
			public int bitmap_left;
			public int bitmap_top;
			// The outline and the private fields follow; the record is only read through pointers.
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct FT_Size_Metrics
		{
			public ushort x_ppem;
			public ushort y_ppem;
			public nint x_scale;
			public nint y_scale;
			public nint ascender;
			public nint descender;
			public nint height;
			public nint max_advance;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct FT_SizeRec
		{
			public FT_FaceRec* face;
			public FT_Generic generic;
			public FT_Size_Metrics metrics;
			public IntPtr @internal;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct FT_FaceRec
		{
			public nint num_faces;
			public nint face_index;
			public nint face_flags;
			public nint style_flags;
			public nint num_glyphs;
			public byte* family_name;
			public byte* style_name;
			public int num_fixed_sizes;
			public IntPtr available_sizes;
			public int num_charmaps;
			public IntPtr charmaps;
			public FT_Generic generic;
			public FT_BBox bbox;
			public ushort units_per_EM;
			public short ascender;
			public short descender;
			public short height;
			public short max_advance_width;
			public short max_advance_height;
			public short underline_position;
			public short underline_thickness;
			public FT_GlyphSlotRec* glyph;
			public FT_SizeRec* size;
			public IntPtr charmap;
			// The private fields follow; faces are only read through pointers FreeType hands out.
		}

		[DllImport(FT_NATIVE_LIBRARY)]
		public static extern int FT_Init_FreeType(out IntPtr alibrary);

		[DllImport(FT_NATIVE_LIBRARY)]
		public static extern void FT_Library_Version(IntPtr library, ref int amajor, ref int aminor, ref int apatch);

		[DllImport(FT_NATIVE_LIBRARY)]
		public static extern int FT_New_Memory_Face(IntPtr library, IntPtr file_base, nint file_size, nint face_index, out FT_FaceRec* aface);

		[DllImport(FT_NATIVE_LIBRARY)]
		public static extern int FT_New_Size(FT_FaceRec* face, out IntPtr size);

		[DllImport(FT_NATIVE_LIBRARY)]
		public static extern int FT_Activate_Size(IntPtr size);

		[DllImport(FT_NATIVE_LIBRARY)]
		public static extern int FT_Set_Char_Size(FT_FaceRec* face, nint char_width, nint char_height, uint horz_resolution, uint vert_resolution);

		[DllImport(FT_NATIVE_LIBRARY)]
		public static extern uint FT_Get_Char_Index(FT_FaceRec* face, UIntPtr charcode);

		[DllImport(FT_NATIVE_LIBRARY)]
		public static extern int FT_Load_Glyph(FT_FaceRec* face, uint glyph_index, int load_flags);

		[DllImport(FT_NATIVE_LIBRARY)]
		public static extern void FT_GlyphSlot_Embolden(IntPtr slot);

		[DllImport(FT_NATIVE_LIBRARY)]
		public static extern void FT_GlyphSlot_Oblique(IntPtr slot);

		[DllImport(FT_NATIVE_LIBRARY)]
		public static extern int FT_Render_Glyph(IntPtr slot, FT_Render_Mode render_mode);
	}
}
