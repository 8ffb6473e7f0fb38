/*
 * One face at one pixel size, with optional synthetic bold or italic, holding its own FreeType
 * size object and looking up glyphs by character. Lookups activate this size on the shared face
 * first, since other collections may have switched it.
 */
using System;
using FreeType;

namespace Caltevia
{
	internal class NotoGlyphCollection
	{
		internal const int LoadTargetLight = 0x10000;
		internal const int LoadTargetMono = 0x20000;

		internal NotoFontFace _nfface;
		internal IntPtr _sizeptr;
		internal bool _synthbold;
		internal bool _synthitalic;

		public float Baseline { get; private set; }
		public float Height { get; private set; }

		internal unsafe NotoGlyphCollection(NotoFontFace famstyle, float size, bool synthbold, bool synthitalic)
		{
			this._nfface = famstyle;
			this._synthbold = synthbold;
			this._synthitalic = synthitalic;
			FT.FT_New_Size(_nfface._face, out _sizeptr);

			FT.FT_Activate_Size(_sizeptr);
			// 72 dpi scaled by the engine scale
			var scale = _nfface.Font.Engine.DisplayScale * _nfface.Font.Engine.FontScaleEffective;
			// Size is passed in 64ths of a point, so 12 becomes 768. Display scale 1 with font
			// scale 2 gives 144 dpi on both axes.
			FT.FT_Set_Char_Size(_nfface._face, (int)(size * 64.0f), (int)(size * 64.0f), (uint)(72.0f * scale), (uint)(72.0f * scale));

			// Font units become pixels via y_ppem / units_per_EM: an ascender of 1000 on a
			// 2048-unit em at 24 ppem gives about 11.7.
			Baseline = (float)_nfface._face->ascender * (float)_nfface._face->size->metrics.y_ppem / (float)_nfface._face->units_per_EM;
			Height = (float)_nfface._face->height * (float)_nfface._face->size->metrics.y_ppem / (float)_nfface._face->units_per_EM;
		}

		public unsafe Glyph GetGlyph(char c)
		{
			FT.FT_Activate_Size(this._sizeptr);

			// Index 0 means the face has no glyph for the character, which lets NotoFont.FindGlyph
			// move on to the next collection.
			uint code = FT.FT_Get_Char_Index(_nfface._face, (((UIntPtr)(uint)c)));
			if (code == 0)
				return null;


			var engine = _nfface.Font.Engine;

			if (_synthbold)
			{
				FT.FT_Load_Glyph(_nfface._face, (uint)code, engine.ForBitmapDisplay ? LoadTargetMono : LoadTargetLight);
				FT.FT_GlyphSlot_Embolden((IntPtr)_nfface._face->glyph);
			}
			else
			{
				FT.FT_Load_Glyph(_nfface._face, (uint)code, engine.ForBitmapDisplay ? LoadTargetMono : LoadTargetLight);
			}
			
			if (_synthitalic)
				FT.FT_GlyphSlot_Oblique((IntPtr)_nfface._face->glyph);
			
			// Metrics are 26.6 fixed point; shifting by 6 keeps whole pixels and drops the
			// fraction, so 1000 becomes 15.
			return new NotoGlyph
			{
				GlyphCollection = this,
					Index = code,
					Char = c,
					Width = _nfface._face->glyph->metrics.width >> 6,
					Height = _nfface._face->glyph->metrics.height >> 6,
					Left = _nfface._face->glyph->metrics.horiBearingX >> 6,
					Top = _nfface._face->glyph->metrics.horiBearingY >> 6,
					Advance = _nfface._face->glyph->advance.x >> 6
					};
		}
	}
}
