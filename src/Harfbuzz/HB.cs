using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Runtime.CompilerServices;

namespace Harfbuzz
{
	/// <summary>
	/// On .NET 10 this attribute has no effect. Each call below still goes through normal interop
	/// marshalling, so a string or StringBuilder argument is converted on every call.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	public static class HB
	{
		/// <summary>
		/// Every import in this class resolves through this single name. The runtime probes
		/// platform forms of it, such as harfbuzz.dll or libharfbuzz.so, so renaming it retargets
		/// all bindings at once.
		/// </summary>
		const string HB_NATIVE_LIBRARY = "harfbuzz";

		/// <summary>
		/// HarfBuzz exports plain C functions, so cdecl must match on every import. The destroy
		/// callback delegate uses the same convention, so native code can call back into managed
		/// code. A delegate handed to hb_ft_font_create must stay referenced on the managed side as
		/// long as the font can call it. If it is collected first, that callback invokes a dead
		/// thunk.
		/// </summary>
		const CallingConvention HB_CALLING_CONVENTION = CallingConvention.Cdecl;

		// HB_EXTERN hb_font_t *
		// hb_ft_font_create (FT_Face	  ft_face, hb_destroy_func_t destroy);
		[DllImport(HB_NATIVE_LIBRARY, CallingConvention = HB_CALLING_CONVENTION)]
		public static extern unsafe IntPtr hb_ft_font_create (FreeType.FT.FT_FaceRec* ft_face, HbDestroyFuncDelegate destroyDelegate);
		
		// HB_EXTERN hb_font_t *
		// hb_ft_font_create_referenced (FT_Face	  ft_face);
		[DllImport(HB_NATIVE_LIBRARY, CallingConvention = HB_CALLING_CONVENTION)]
		public static extern unsafe IntPtr hb_ft_font_create_referenced (FreeType.FT.FT_FaceRec* ft_face);
		
		// HB_EXTERN void
		// hb_ft_font_set_load_flags (hb_font_t *font, int load_flags);
		[DllImport(HB_NATIVE_LIBRARY, CallingConvention = HB_CALLING_CONVENTION)]
		public static extern void hb_ft_font_set_load_flags (IntPtr hb_font, int load_flags);
		
		// HB_EXTERN void
		// hb_ft_font_changed (hb_font_t *font);
		[DllImport(HB_NATIVE_LIBRARY, CallingConvention = HB_CALLING_CONVENTION)]
		public static extern void hb_ft_font_changed (IntPtr hb_font);

		// HB_EXTERN hb_font_t *
		// hb_font_create (hb_face_t *face);
		[DllImport(HB_NATIVE_LIBRARY, CallingConvention = HB_CALLING_CONVENTION)]
		public static extern IntPtr hb_font_create (IntPtr hb_face);
		
		// HB_EXTERN void
		// hb_font_destroy (hb_font_t *font);
		[DllImport(HB_NATIVE_LIBRARY, CallingConvention = HB_CALLING_CONVENTION)]
		public static extern void hb_font_destroy (IntPtr hb_font);

		// HB_EXTERN hb_face_t *
		// hb_ft_face_create_cached (FT_Face ft_face);
		[DllImport(HB_NATIVE_LIBRARY, CallingConvention = HB_CALLING_CONVENTION)]
		public static extern unsafe IntPtr hb_ft_face_create_cached (FreeType.FT.FT_FaceRec* ft_face);
		
		// HB_EXTERN void
		// hb_face_destroy (hb_face_t *face);
		[DllImport(HB_NATIVE_LIBRARY, CallingConvention = HB_CALLING_CONVENTION)]
		public static extern void hb_face_destroy (IntPtr face);

		// HB_EXTERN hb_bool_t
		// hb_font_get_glyph_name (hb_font_t *font, hb_codepoint_t codepoint, char *name, unsigned int size);
		[DllImport(HB_NATIVE_LIBRARY, CallingConvention = HB_CALLING_CONVENTION)]
		public static extern int hb_font_get_glyph_name (IntPtr hb_font, uint codepoint, StringBuilder nameBuilder, uint builderSize);

		// HB_EXTERN hb_language_t
		// hb_language_from_string (const char *str, int len);
		[DllImport(HB_NATIVE_LIBRARY, CallingConvention = HB_CALLING_CONVENTION)]
		public static extern IntPtr hb_language_from_string ([MarshalAs (UnmanagedType.LPStr)] string str, int len);

		// HB_EXTERN hb_buffer_t *
		// hb_buffer_create (void);
		[DllImport(HB_NATIVE_LIBRARY, CallingConvention = HB_CALLING_CONVENTION)]
		public static extern IntPtr hb_buffer_create ();
		
		// HB_EXTERN void
		// hb_buffer_destroy (hb_buffer_t *buffer);
		[DllImport(HB_NATIVE_LIBRARY, CallingConvention = HB_CALLING_CONVENTION)]
		public static extern void hb_buffer_destroy (IntPtr buffer);
		
		// HB_EXTERN void
		// hb_buffer_set_content_type (hb_buffer_t *buffer, hb_buffer_content_type_t type);
		[DllImport(HB_NATIVE_LIBRARY, CallingConvention = HB_CALLING_CONVENTION)]
		public static extern void hb_buffer_set_content_type (IntPtr buffer, int type);

		// HB_EXTERN void
		// hb_buffer_set_language (hb_buffer_t *buffer, hb_language_t language);
		[DllImport(HB_NATIVE_LIBRARY, CallingConvention = HB_CALLING_CONVENTION)]
		public static extern void hb_buffer_set_language (IntPtr buffer, IntPtr language);

		// HB_EXTERN void
		// hb_buffer_guess_segment_properties (hb_buffer_t *buffer);
		[DllImport(HB_NATIVE_LIBRARY, CallingConvention = HB_CALLING_CONVENTION)]
		public static extern void hb_buffer_guess_segment_properties (IntPtr buffer);

		// HB_EXTERN void
		// hb_buffer_set_segment_properties (hb_buffer_t *buffer, const hb_segment_properties_t *props);
		[DllImport(HB_NATIVE_LIBRARY, CallingConvention = HB_CALLING_CONVENTION)]
		public static extern void hb_buffer_set_segment_properties (IntPtr buffer, ref hb_segment_properties_t props);

		// HB_EXTERN void
		// hb_buffer_get_segment_properties (hb_buffer_t *buffer, hb_segment_properties_t *props);
		[DllImport(HB_NATIVE_LIBRARY, CallingConvention = HB_CALLING_CONVENTION)]
		public static extern void hb_buffer_get_segment_properties (IntPtr buffer, ref hb_segment_properties_t props);

		// HB_EXTERN void
		// hb_buffer_add (hb_buffer_t *buffer, hb_codepoint_t codepoint, unsigned int cluster);
		[DllImport(HB_NATIVE_LIBRARY, CallingConvention = HB_CALLING_CONVENTION)]
		public static extern void hb_buffer_add (IntPtr buffer, uint codepoint, uint cluster);

		// HB_EXTERN void
		// hb_buffer_add_utf8 (hb_buffer_t *buffer, const char *text, int text_length, unsigned int item_offset, int item_length);
		[DllImport(HB_NATIVE_LIBRARY, CallingConvention = HB_CALLING_CONVENTION)]
		public static extern void hb_buffer_add_utf8 (IntPtr buffer, [MarshalAs (UnmanagedType.LPUTF8Str)] string text, int text_length, uint item_offset, int item_length);

		// HB_EXTERN void
		// hb_buffer_add_utf16 (hb_buffer_t *buffer, const uint16_t *text, int text_length, unsigned int item_offset, int item_length);
		[DllImport(HB_NATIVE_LIBRARY, CallingConvention = HB_CALLING_CONVENTION)]
		public static extern void hb_buffer_add_utf16 (IntPtr buffer, [MarshalAs (UnmanagedType.LPWStr)] string text, int text_length, uint item_offset, int item_length);

		// HB_EXTERN void
		// hb_buffer_add_utf32 (hb_buffer_t *buffer, const uint32_t *text, int text_length, unsigned int item_offset, int item_length);
		[DllImport(HB_NATIVE_LIBRARY, CallingConvention = HB_CALLING_CONVENTION)]
		public static extern void hb_buffer_add_utf32 (IntPtr buffer, uint[] text, int text_length, uint item_offset, int item_length);

		// HB_EXTERN void
		// hb_buffer_add_codepoints (hb_buffer_t *buffer, const hb_codepoint_t *text, int text_length, unsigned int item_offset, int item_length);
		[DllImport(HB_NATIVE_LIBRARY, CallingConvention = HB_CALLING_CONVENTION)]
		public static extern void hb_buffer_add_codepoints (IntPtr buffer, uint[] text, int text_length, uint item_offset, int item_length);
		
		// HB_EXTERN unsigned int
		// hb_buffer_get_length (hb_buffer_t *buffer);
		[DllImport(HB_NATIVE_LIBRARY, CallingConvention = HB_CALLING_CONVENTION)]
		public static extern uint hb_buffer_get_length (IntPtr buffer);
		
		// HB_EXTERN hb_glyph_info_t *
		// hb_buffer_get_glyph_infos (hb_buffer_t *buffer, unsigned int *length);
		[DllImport(HB_NATIVE_LIBRARY, CallingConvention = HB_CALLING_CONVENTION)]
		public static extern unsafe hb_glyph_info_t* hb_buffer_get_glyph_infos (IntPtr hb_buffer, uint* length);
		
		// HB_EXTERN hb_glyph_position_t *
		// hb_buffer_get_glyph_positions (hb_buffer_t *buffer, unsigned int *length);
		[DllImport(HB_NATIVE_LIBRARY, CallingConvention = HB_CALLING_CONVENTION)]
		public static extern unsafe hb_glyph_position_t* hb_buffer_get_glyph_positions (IntPtr hb_buffer, uint* length);

		// HB_EXTERN void
		// hb_shape (hb_font_t *font, hb_buffer_t *buffer, const hb_feature_t *features, unsigned int num_features);
		[DllImport(HB_NATIVE_LIBRARY, CallingConvention = HB_CALLING_CONVENTION)]
		public static extern void hb_shape (IntPtr hb_font, IntPtr hb_buffer, hb_feature_t[] features, uint num_features);
		
		// Types ---

		[UnmanagedFunctionPointer(HB_CALLING_CONVENTION)]
		public delegate void HbDestroyFuncDelegate (IntPtr userdata);
		
		// enum hb_direction_t {
		public enum hb_direction_t {
			/// <summary>
			/// These values must equal the native enum exactly, because the field is marshalled as
			/// a raw int inside hb_segment_properties_t. Zero means direction unset, which is also
			/// what a default-initialised struct holds. hb_buffer_guess_segment_properties replaces
			/// it with a real direction before shaping.
			/// </summary>
			HB_DIRECTION_INVALID	= 0,
			/// <summary>
			/// The valid directions occupy 4 to 7, so their low two bits encode the layout. Bit 1
			/// clear means horizontal and bit 1 set means vertical. Bit 0 clear means forward and
			/// bit 0 set means backward. For example, LTR is 4 (100), RTL is 5 (101), TTB is 6
			/// (110) and BTT is 7 (111). Masking off bit 0 yields 4 for both horizontal directions
			/// and 6 for both vertical ones.
			/// </summary>
			HB_DIRECTION_LTR		= 4,
			/// <summary>
			/// Right-to-left is the backward horizontal direction, 4 with bit 0 set. Glyph order
			/// and advances in the shaped output follow this direction rather than the order of the
			/// input text.
			/// </summary>
			HB_DIRECTION_RTL		= 5,
			/// <summary>
			/// Top-to-bottom is the forward vertical direction. Shaping then produces y_advance
			/// values, and x_advance is typically zero.
			/// </summary>
			HB_DIRECTION_TTB		= 6,
			/// <summary>
			/// Bottom-to-top is the backward vertical direction, 6 with bit 0 set. Any value
			/// outside 4 to 7 other than 0 has no meaning to the native side.
			/// </summary>
			HB_DIRECTION_BTT		= 7,
		}
		
		// struct hb_glyph_info_t {
		[StructLayoutAttribute(LayoutKind.Sequential)]
		public struct hb_glyph_info_t
		{
			// hb_codepoint_t	codepoint;	/* either a unicode code point (before shaping) or a glyph index (after shaping). */
			public uint codepoint;

			// hb_mask_t	mask;
			public uint mask;

			// uint32_t	cluster;
			public uint cluster;

			// union {
			//     uint32_t var1;
			//     uint16_t offset_x;
			// };
			public int var1;
			     
			// union {
			//     uint32_t var2;
			//     uint16_t offset_y;
			// };
			public int var2;
		};

		// struct hb_glyph_position_t {
		[StructLayoutAttribute(LayoutKind.Sequential)]
		public struct hb_glyph_position_t
		{
			// hb_position_t	x_advance;
			public int x_advance;

			// hb_position_t	y_advance;
			public int y_advance;

			// hb_position_t	x_offset;
			public int x_offset;

			// hb_position_t	y_offset;
			public int y_offset;

			// uint32_t	var ;
			public int var ;
		};
		
		// typedef struct hb_feature_t {
		[StructLayoutAttribute(LayoutKind.Sequential)]
		public struct hb_feature_t
		{
			// hb_tag_t	tag;
			public uint tag;

			// uint32_t	value;
			public uint value;

			// unsigned int	start;
			public uint start;

			// unsigned int	end;
			public uint end;
		};
		
		// struct hb_segment_properties_t {
		[StructLayoutAttribute(LayoutKind.Sequential)]
		public struct hb_segment_properties_t
		{
			// hb_direction_t	direction;
			public hb_direction_t direction;
			
			// hb_script_t script;
			public int script;

			// hb_language_t language;
			public IntPtr language;

			// void *reserved1; 
			public IntPtr reserved1; 

			// void *reserved2; 
			public IntPtr reserved2; 
		}

	}
}
