/*
 * Wraps one FreeType face opened from an in-memory font file. It picks either the file's first
 * face or the face whose family and style names match a "Family/Style" string. Every collection
 * returned by GetSized shares this face.
 */
using System;
using System.Runtime.InteropServices;
using FreeType;

namespace Caltevia
{
	internal class NotoFontFace
	{
		internal unsafe FT.FT_FaceRec* _face = null;

		private NotoFont _font;
		public NotoFont Font { get { return _font; } }
		internal NotoFontFile File { get; }

		internal unsafe NotoFontFace(NotoFont font, NotoFontFile file, string famstyle = null)
		{
			this._font = font;
			this.File = file;

			if (famstyle == null)
			{
				// Face index 0 is the first face in the file; a null face pointer means the load
				// failed, and the FreeType error code goes into the message.
				var ec = FT.FT_New_Memory_Face(NotoFontSource._lib, file._file, file._filesz, 0, out _face);
	            if (_face == null)
	                throw new Exception("failed to load font (" + ec + "): " + file.Name);
			}
			else
			{
				string tfamily, tstyle;
				try
				{
					// Text after a second slash is ignored; a string with no slash fails the index
					// and becomes the ArgumentException.
					var ss = famstyle.Split('/');
					tfamily = ss[0];
					tstyle = ss[1];
				}
				catch
				{
					throw new ArgumentException("famstyle must be of format Family/Style, ie. famstyle='MS UI Gothic/Regular'");
				}

				bool found = false;
				int i = 0;
				// Opens face 0, 1, 2 and so on until family and style both match; running past the
				// last face leaves a null face and throws.
				do
				{
					FT.FT_New_Memory_Face(NotoFontSource._lib, file._file, file._filesz, i++, out _face);
					if (_face == null)
						throw new Exception("failed to load font famstyle: " + file.Name + " / " + famstyle);
					var family = Marshal.PtrToStringAnsi((IntPtr)_face->family_name);
					var style = Marshal.PtrToStringAnsi((IntPtr)_face->style_name);

					if (family == tfamily && style == tstyle)
					{
						found = true;
						break;
					}
				}
				while(true);

				if (!found)
					throw new Exception("failed to find famstyle \"" + famstyle + "\" in file: " + file.Name);
			}
		}

		public NotoGlyphCollection GetSized(float size, bool synthbold = false, bool synthitalic = false)
		{
			return new NotoGlyphCollection(this, size, synthbold, synthitalic);
		}
	}
}
