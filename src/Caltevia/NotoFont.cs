using System;
using System.Collections.Generic;
using System.IO;

namespace Caltevia
{
	/// <summary>
	/// A font is an ordered list of sized glyph collections, one per font file found. Glyph lookup
	/// takes the first collection that maps the character, so list order is fallback order.
	/// </summary>
	internal class NotoFont : Font
	{
		private Engine _e;
		public Engine Engine { get { return _e; } }

		private string _name;
		private float _size;

		private List<NotoGlyphCollection> _l = new List<NotoGlyphCollection>();

		private string _dir;

		internal NotoFont(Engine e, string dir, string name, float size) : base(name, size, 0)
		{
			_dir = dir;
			_e = e;
			_name = name;
			_size = size;

			// Faces and sized collections depend on the engine scale, so every cache is cleared
			// and the list is rebuilt in the same order as at construction.
			e.ScaleChanged += () => {
				_defaultfacecache.Clear();
				_facecache.Clear();
				_l.Clear();
				_Init(dir, name, size);
			};

			_Init(dir, name, size);
			if (_l.Count > 0)
				FtCache.SetPrimaryFontFile(name, _l[0]._nfface.File.Name);
		}

		/// <summary>
		/// The name is matched without case, and an unknown name throws. Files missing from dir are
		/// skipped, so the list can be shorter than the table, or even empty.
		/// </summary>
		private void _Init(string dir, string name, float size)
		{
			switch (name.ToLower())
			{
			case "regular":
			{
				// The tables hold pairs: a file name, then a "Family/Style" string or null for the
				// file's first face. That is why fi steps by 2 and reads fi+1.
				for (int fi = 0; fi < NotoFont._regular_fonts.Length; fi += 2)
				{
					var f = NotoFontFile.GetFile(Path.Combine(dir, NotoFont._regular_fonts[fi]));
					if (f != null)
					{
						var ff = this.GetFace(f, NotoFont._regular_fonts[fi+1]);
						if (ff != null)
						{
							var gg = ff.GetSized(size);
							if (gg != null)
								_l.Add(gg);
						}
					}
				}
				break;
			}
			case "bold":
			{
				for (int fi = 0; fi < NotoFont._regular_fonts.Length; fi += 2)
				{
					var f = NotoFontFile.GetFile(Path.Combine(dir, NotoFont._regular_fonts[fi]));
					if (f != null)
					{
						var ff = this.GetFace(f, NotoFont._regular_fonts[fi+1]);
						if (ff != null)
						{
							// Bold is synthesized by emboldening the regular outlines; no separate
							// bold files are loaded.
							var gg = ff.GetSized(size, true);
							if (gg != null)
								_l.Add(gg);
						}
					}
				}
				break;
			}
			case "italics":
			case "italic":
			{
				// Italic is synthesized by slanting the regular outlines, and IsItalic reports it
				// to callers.
				this.IsItalic = true;
				for (int fi = 0; fi < NotoFont._regular_fonts.Length; fi += 2)
				{
					var f = NotoFontFile.GetFile(Path.Combine(dir, NotoFont._regular_fonts[fi]));
					if (f != null)
					{
						var ff = this.GetFace(f, NotoFont._regular_fonts[fi+1]);
						if (ff != null)
						{
							var gg = ff.GetSized(size, false, true);
							if (gg != null)
								_l.Add(gg);
						}
					}
				}
				break;
			}
			case "serif":
			{
				// Serif files are added first so they win lookup. The sans list follows as
				// fallback for scripts that have no serif file.
				for (int fi = 0; fi < NotoFont._serif_fonts.Length; fi += 2)
				{
					var f = NotoFontFile.GetFile(Path.Combine(dir, NotoFont._serif_fonts[fi]));
					if (f != null)
					{
						var ff = this.GetFace(f, NotoFont._serif_fonts[fi+1]);
						if (ff != null)
						{
							var gg = ff.GetSized(size);
							if (gg != null)
								_l.Add(gg);
						}
					}
				}
				for (int fi = 0; fi < NotoFont._regular_fonts.Length; fi += 2)
				{
					var f = NotoFontFile.GetFile(Path.Combine(dir, NotoFont._regular_fonts[fi]));
					if (f != null)
					{
						var ff = this.GetFace(f, NotoFont._regular_fonts[fi+1]);
						if (ff != null)
						{
							var gg = ff.GetSized(size);
							if (gg != null)
								_l.Add(gg);
						}
					}
				}
				break;
			}
			default:
				throw new Exception("invalid Noto font name specified: " + name);
			}
		}

		/// <summary>
		/// Order sets lookup priority: NotoSans-Regular comes first, so characters it covers are
		/// taken from it before any script font. Each file name is followed by its family/style
		/// string or null.
		/// </summary>
		static string[] _regular_fonts = new[] {
			"NotoSans-Regular.ttf",
			null,

			// Important as a basic Asian language support for japanese.
			"NotoSansCJKjp-Regular.otf",
			null,

			// Supports Konkani, Balochi and shortened Arabic scripts as well.
			"NotoNastaliqUrdu-Regular.ttf",
			null,

			// Supports not only standard Arabic but also its extended characters like Pashto, Sindhi etc.
			"NotoKufiArabic-Regular.ttf",
			null,

			// Armenian
			"NotoSansArmenian-Regular.ttf",
			null,

			// Noto Sans Avestan is the sans serif typeface for the Avestan script.
			"NotoSansAvestan-Regular.ttf",
			null,

			// Noto Sans Balinese is the sans serif typeface for the Balinese script.
			"NotoSansBalinese-Regular.ttf",
			null,

			// Noto Sans Bamum is the sans serif typeface for the Bamum script.
			"NotoSansBamum-Regular.ttf",
			null,

			// Noto Sans Batak is the sans serif typeface for the Batak script.
			"NotoSansBatak-Regular.ttf",
			null,

			// Noto Sans Bengali is the sans serif typeface for the Bengali script.
			"NotoSansBengali-Regular.ttf",
			null,

			// Noto Sans Brahmi is the sans serif typeface for the Brahmi script.
			"NotoSansBrahmi-Regular.ttf",
			null,

			// Noto Sans Buginese is the sans serif typeface for the Buginese script.
			"NotoSansBuginese-Regular.ttf",
			null,

			// Noto Sans Buhid is the sans serif typeface for the Buhid script.
			"NotoSansBuhid-Regular.ttf",
			null,

			// Noto Sans Canadian Aboriginal is the sans serif typeface for the Canadian Aboriginal script.
			"NotoSansCanadianAboriginal-Regular.ttf",
			null,

			// Noto Sans Carian is the sans serif typeface for the Carian script.
			"NotoSansCarian-Regular.ttf",
			null,

			// Noto Sans Cham is the sans serif typeface for the Cham script.
			"NotoSansCham-Regular.ttf",
			null,

			// Noto Sans Cherokee is the sans serif typeface for the Cherokee script.
			"NotoSansCherokee-Regular.ttf",
			null,

			// Noto Sans Coptic is the sans serif typeface for the Coptic script.
			"NotoSansCoptic-Regular.ttf",
			null,

			// Noto Sans Cypriot is the sans serif typeface for the Cypriot script.
			"NotoSansCypriot-Regular.ttf",
			null,

			// Noto Sans Deseret is the sans serif typeface for the Deseret script.
			"NotoSansDeseret-Regular.ttf",
			null,

			// Noto Sans Devanagari supports notonly standard words in this Sanskrit script, including the characters used in Kurukh, Maithili, Nepal Bhasa (Newari), Southern Bhutanese (Dzongkha), Pali, Sanskrit and Sadri.
			"NotoSansDevanagari-Regular.ttf",
			null,

			// Noto Sans Ethiopic supports notonly characters in the standard Geez script, but also for Amharic, Blin, Me'en, Inibini (Tigre), Tigrinya.
			"NotoSansEthiopic-Regular.ttf",
			null,

			// Noto Sans Georgian supports notonly standard characters, but also regional characters for Adjar, Abkhaz, Archi, Avar etc.
			"NotoSansGeorgian-Regular.ttf",
			null,

			// Noto Sans Glagolitic is the sans serif typeface for the Glagolitic script.
			"NotoSansGlagolitic-Regular.ttf",
			null,

			// Noto Sans Gothic is the sans serif typeface for the Gothic script.
			"NotoSansGothic-Regular.ttf",
			null,

			// Noto Sans Gujarati supports notonly all the standard words in the script used for Gujerati, but also for Kachchi and Surti characters.
			"NotoSansGujarati-Regular.ttf",
			null,

			// Noto Sans Gurmukhi supports notonly standard characters in this script, but more specifically for Western Punjabi, also called Shahmukhi.
			"NotoSansGurmukhi-Regular.ttf",
			null,

			// Noto Sans Hanunoo is the sans serif typeface for the Hanunoo script.
 			"NotoSansHanunoo-Regular.ttf",
			null,

			// Noto Sans Hebrew supports notonly standard Hebrew characters, but can also typeset Yiddish, Judeo-Spanish, Judeo-Arabic, Judeo-Malayalam.
			"NotoSansHebrew-Regular.ttf",
			null,

			// Noto Sans Imperial Aramaic is the sans serif typeface for the Imperial Aramaic script.
			"NotoSansImperialAramaic-Regular.ttf",
			null,

			// Noto Sans Inscriptional Pahlavi is the sans serif typeface for the Inscriptional Pahlavi script.
			"NotoSansInscriptionalPahlavi-Regular.ttf",
			null,

			// Noto Sans Inscriptional Parthian is the sans serif typeface for the Inscriptional Parthian script.
			"NotoSansInscriptionalParthian-Regular.ttf",
			null,

			// Noto Sans Javanese is the sans serif typeface for the Javanese script.
			"NotoSansJavanese-Regular.ttf",
			null,

			// Noto Sans Kaithi is the sans serif typeface for the Kaithi script.
			"NotoSansKaithi-Regular.ttf",
			null,

			// Noto Sans Kannada is the sans serif typeface for the Kannada script.
			"NotoSansKannada-Regular.ttf",
			null,

			// Noto Sans Kayah Li is the sans serif typeface for the Kayah Li script.
			"NotoSansKayahLi-Regular.ttf",
			null,

			// Noto Sans Kharoshthi is the sans serif typeface for the Kharoshthi script.
			"NotoSansKharoshthi-Regular.ttf",
			null,

			// Noto Sans Khmer supports notonly standard words in this script, but also numerous Buddhism related characters of Pali.
			"NotoSansKhmer-Regular.ttf",
			null,

			// Noto Sans Lao supports notonly standard words in this script, but also for Sanskrit transliterations and other minority languages in the region.
			"NotoSansLao-Regular.ttf",
			null,

			// Noto Sans Lepcha is the sans serif typeface for the Lepcha script.
			"NotoSansLepcha-Regular.ttf",
			null,

			// Noto Sans Limbu is the sans serif typeface for the Limbu script.
			"NotoSansLimbu-Regular.ttf",
			null,

			// Noto Sans Linear B is the sans serif typeface for the Linear B script.
			"NotoSansLinearB-Regular.ttf",
			null,

			// Noto Sans Lisu is the sans serif typeface for the Lisu script.
			"NotoSansLisu-Regular.ttf",
			null,

			// Noto Sans Lycian is the sans serif typeface for the Lycian script.
			"NotoSansLycian-Regular.ttf",
			null,

			// Noto Sans Lydian is the sans serif typeface for the Lydian script.
			"NotoSansLydian-Regular.ttf",
			null,

			// Noto Sans Malayalam is the sans serif typeface for the Malayalam script.
			"NotoSansMalayalam-Regular.ttf",
			null,

			// Noto Sans Mandaic is the sans serif typeface for the Mandaic script.
			"NotoSansMandaic-Regular.ttf",
			null,

			// Noto Sans Meetei Mayek is the sans serif typeface for the Meetei Mayek script.
			"NotoSansMeeteiMayek-Regular.ttf",
			null,

			// Noto Sans Mongolian is the sans serif typeface for the Mongolian script.
			"NotoSansMongolian-Regular.ttf",
			null,

			// Noto Sans Myanmar is the sans serif typeface for the Myanmar script.
			"NotoSansMyanmar-Regular.ttf",
			null,

			// Noto Sans N’Ko is the sans serif typeface for the N’Ko script.
			"NotoSansNKo-Regular.ttf",
			null,

			// Noto Sans New Tai Lue is the sans serif typeface for the New Tai Lue script.
			"NotoSansNewTaiLue-Regular.ttf",
			null,

			// Noto Sans Ogham is the sans serif typeface for the Ogham script.
			"NotoSansOgham-Regular.ttf",
			null,

			// Noto Sans Ol Chiki is the sans serif typeface for the Ol Chiki script.
			"NotoSansOlChiki-Regular.ttf",
			null,

			// Noto Sans Old Persian is the sans serif typeface for the Old Persian script.
			"NotoSansOldPersian-Regular.ttf",
			null,

			// Noto Sans Old South Arabian is the sans serif typeface for the Old South Arabian script.
			"NotoSansOldSouthArabian-Regular.ttf",
			null,

			// Noto Sans Old Turkic is the sans serif typeface for the Old Turkic script.
			"NotoSansOldTurkic-Regular.ttf",
			null,

			// Noto Sans Oriya is the sans serif typeface for the Oriya script.
			"NotoSansOriya-Regular.ttf",
			null,

			// Noto Sans Osmanya is the sans serif typeface for the Osmanya script.
			"NotoSansOsmanya-Regular.ttf",
			null,

			// Noto Sans Phags Pa is the sans serif typeface for the Phags Pa script.
			"NotoSansPhagsPa-Regular.ttf",
			null,

			// Noto Sans Phoenician is the sans serif typeface for the Phoenician script.
			"NotoSansPhoenician-Regular.ttf",
			null,

			// Noto Sans Rejang is the sans serif typeface for the Rejang script.
			"NotoSansRejang-Regular.ttf",
			null,

			// Noto Sans Runic is the sans serif typeface for the Runic script.
			"NotoSansRunic-Regular.ttf",
			null,

			// Noto Sans Samaritan is the sans serif typeface for the Samaritan script.
			"NotoSansSamaritan-Regular.ttf",
			null,

			// Noto Sans Saurashtra is the sans serif typeface for the Saurashtra script.
			"NotoSansSaurashtra-Regular.ttf",
			null,

			// Noto Sans Shavian is the sans serif typeface for the Shavian script.
			"NotoSansShavian-Regular.ttf",
			null,

			// Noto Sans Sinhala is the sans serif typeface for the Sinhala script.
			"NotoSansSinhala-Regular.ttf",
			null,

			// Noto Sans Sundanese is the sans serif typeface for the Sundanese script.
			"NotoSansSundanese-Regular.ttf",
			null,

			// Noto Sans Syloti Nagri is the sans serif typeface for the Syloti Nagri script.
			"NotoSansSylotiNagri-Regular.ttf",
			null,

			// Noto Sans Syriac Eastern is the sans serif typeface for the Syriac script, Eastern variant.
			"NotoSansSyriacEastern-Regular.ttf",
			null,

			// Noto Sans Syriac Estrangela is the sans serif typeface for the Syriac script, Estrangela (Serto) variant.
			"NotoSansSyriacEstrangela-Regular.ttf",
			null,

			// Noto Sans Syriac Western is the sans serif typeface for the Syriac script, Western variant.
			"NotoSansSyriacWestern-Regular.ttf",
			null,

			// Noto Sans Tagalog is the sans serif typeface for the Tagalog script.
			"NotoSansTagalog-Regular.ttf",
			null,

			// Noto Sans Tagbanwa is the sans serif typeface for the Tagbanwa script.
			"NotoSansTagbanwa-Regular.ttf",
			null,

			// Noto Sans Tai Le is the sans serif typeface for the Tai Le script.
			"NotoSansTaiLe-Regular.ttf",
			null,

			// Noto Sans Tai Tham is the sans serif typeface for the Tai Tham script.
			"NotoSansTaiTham-Regular.ttf",
			null,

			// Noto Sans Tai Viet is the sans serif typeface for the Tai Viet script.
			"NotoSansTaiViet-Regular.ttf",
			null,

			// Noto Sans Tamil supports notonly standard characters in this script, but also for regional languages like Irula, Badaga, Lambadi, Paniya, Sourashtra, Tamil, Tangutur.
			"NotoSansTamil-Regular.ttf",
			null,

			// Noto Sans Telugu is the sans serif typeface for the Telugu script.
			"NotoSansTelugu-Regular.ttf",
			null,

			// Noto Sans Thaana is the sans serif typeface for the Thaana script.
			"NotoSansThaana-Regular.ttf",
			null,

			// Noto Sans Thai is the sans serif typeface for the Thai script.
			"NotoSansThai-Regular.ttf",
			null,

			// Noto Sans Tibetan is the sans serif typeface for the Tibetan script.
			"NotoSansTibetan-Regular.ttf",
			null,

			// Noto Sans Tifinagh is the sans serif typeface for the Tifinagh script.
			"NotoSansTifinagh-Regular.ttf",
			null,

			// Noto Sans Ugaritic is the sans serif typeface for the Ugaritic script.
			"NotoSansUgaritic-Regular.ttf",
			null,

			// Noto Sans Vai is the sans serif typeface for the Vai script.
			"NotoSansVai-Regular.ttf",
			null,

			// Noto Sans Yi is the sans serif typeface for the Yi script.
			"NotoSansYi-Regular.ttf",
			null,
		};

		static string[] _serif_fonts = new[] {
			"NotoSerif-Regular.ttf",
			null,

			// Noto Serif Armenian is the serif design of a universal font that supports the Armenian language family.
			"NotoSerifArmenian-Regular.ttf",
			null,

			// Noto Serif Georgian is the serif design of a universal font that supports the Georgian language family.
			"NotoSerifGeorgian-Regular.ttf",
			null,

			// Noto Serif Khmer is the serif design of a universal font that supports the Khmer language family.
			"NotoSerifKhmer-Regular.ttf",
			null,

			// Noto Serif Lao is the serif design of a universal font that supports the Lao language family.
			"NotoSerifLao-Regular.ttf",
			null,

			// Noto Serif Thai is the serif design of a universal font that supports the Thai language family.
			"NotoSerifThai-Regular.ttf",
			null,
		};

		public string Name { get { return _name; } }
		public float Size { get { return _size; } }

		public bool IsItalic { get; private set; }

		public override Font Clone(float? size = null, float? stroke = null)
		{
			return new NotoFont(_e, _dir, _name, size ?? _size);
		}

		/// <summary>
		/// One glyph a character, each from the first collection that maps it; characters no
		/// collection maps are counted as missing and left out.
		/// </summary>
		public override IEnumerable<Glyph> ShapeString(uint[] utf32Chars, int utf32UsedLength, int offset, int length, string language, bool useFallback, out int xAdvance64ths, out int fontBaseline, out int fontHeight, out int fontUnderlinePosition, out int fontUnderlineThickness, out int fontGlyphCount, out int fontMissingGlyphCount, bool debug = false)
		{
			var glyphs = new List<Glyph>();
			xAdvance64ths = fontBaseline = fontHeight = fontUnderlinePosition = fontUnderlineThickness = fontMissingGlyphCount = 0;
			for (int i = offset; i < offset + length && i < utf32UsedLength; ++i)
			{
				NotoGlyphCollection col;
				var g = FindGlyph((char)utf32Chars[i], out col);
				if (g == null) { ++fontMissingGlyphCount; continue; }
				g.Cluster = (uint)i;
				xAdvance64ths += g.Advance64ths;
				fontBaseline = Math.Max(fontBaseline, (int)Math.Ceiling(col.Baseline));
				fontHeight = Math.Max(fontHeight, (int)Math.Ceiling(col.Height));
				glyphs.Add(g);
			}
			fontUnderlinePosition = fontBaseline + Math.Max(1, fontHeight / 16);
			fontUnderlineThickness = Math.Max(1, fontHeight / 16);
			fontGlyphCount = glyphs.Count;
			return glyphs;
		}

		/// <summary>
		/// Faces are cached by file name, and also by family/style string when one is given, so
		/// each face is opened once per font.
		/// </summary>
		private Dictionary<string, NotoFontFace> _defaultfacecache = new Dictionary<string, NotoFontFace>();
		private Dictionary<string,Dictionary<string, NotoFontFace>> _facecache = new Dictionary<string, Dictionary<string, NotoFontFace>>();
		private NotoFontFace GetFace(NotoFontFile file, string famstyle = null)
		{
			NotoFontFace ff;
			if (famstyle == null)
			{
				if (!_defaultfacecache.TryGetValue(file.Name, out ff))
					_defaultfacecache[file.Name] = ff = new NotoFontFace(this, file);
				return ff;
			}
			Dictionary<string, NotoFontFace> dict;
			if (!_facecache.TryGetValue(famstyle, out dict))
				_facecache[famstyle] = dict = new Dictionary<string, NotoFontFace>();
			if (!dict.TryGetValue(file.Name, out ff))
				dict[file.Name] = ff = new NotoFontFace(this, file, famstyle);
			return ff;
		}

		/// <summary>
		/// Returns the first glyph found in list order together with the collection it came from.
		/// Both are null if no collection maps the character.
		/// </summary>
		public Glyph FindGlyph(char c, out NotoGlyphCollection glyphs)
		{
			foreach (var glyphcol in _l)
			{
				var glyph = glyphcol.GetGlyph(c);
				if (glyph != null)
				{
					glyphs = glyphcol;
					return glyph;
				}
			}

			glyphs = null;
			return null;
		}
	}
}
