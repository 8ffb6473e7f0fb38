/*
 * Shapes text with HarfBuzz over a FreeType face loaded from a BDF bitmap font built in memory, so
 * the expected glyph ids and advances come straight from the font. TestBdf writes the font text,
 * and OpenFace hands it to FreeType from unmanaged memory at 8 pixels. The test then checks that
 * shaping gives one glyph per character with the font's advances in 26.6 fixed point.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using FreeType;
using Harfbuzz;
using Xunit;

namespace Zalsabex.Tests.Client
{
    public class HarfbuzzShapingTests
    {
        /// <summary>
        /// A BDF bitmap font of the given glyphs (name, code, advance); by default two: 'A' advances
        /// 6 pixels, 'B' 8 pixels.
        /// </summary>
        internal static string TestBdf(params (string, int, int)[] glyphs)
        {
            // Called with no glyphs, the font holds the default two.
            if (glyphs.Length == 0)
                glyphs = new[] { ("A", 65, 6), ("B", 66, 8) };
            var sb = new StringBuilder();
            sb.Append("STARTFONT 2.1\nFONT -test-test-medium-r-normal--8-80-72-72-p-70-iso10646-1\nSIZE 8 72 72\n");
            sb.Append($"FONTBOUNDINGBOX 8 8 0 -2\nSTARTPROPERTIES 3\nPIXEL_SIZE 8\nFONT_ASCENT 6\nFONT_DESCENT 2\nENDPROPERTIES\nCHARS {glyphs.Length}\n");
            foreach (var (name, code, width) in glyphs)
            {
                // SWIDTH is the scalable width in thousandths of the size: at 8 pixels, an advance
                // of 6 pixels is 6 * 1000 / 8 = 750, which is width * 125. DWIDTH is the pixel
                // advance the shaping test expects back.
                sb.Append($"STARTCHAR {name}\nENCODING {code}\nSWIDTH {width * 125} 0\nDWIDTH {width} 0\nBBX {width} 8 0 -2\nBITMAP\n");
                for (int row = 0; row < 8; row++)
                    sb.Append(row % 2 == 0 ? "FC\n" : "84\n");
                sb.Append("ENDCHAR\n");
            }
            sb.Append("ENDFONT\n");
            return sb.ToString();
        }

        internal static unsafe FT.FT_FaceRec* OpenFace(string bdf, out IntPtr lib, out IntPtr mem)
        {
            Assert.Equal(0, FT.FT_Init_FreeType(out lib));
            var bytes = Encoding.ASCII.GetBytes(bdf);
            // FreeType reads the face from this memory without copying it, so the block must stay
            // allocated for as long as the face is used.
            mem = Marshal.AllocHGlobal(bytes.Length);
            Marshal.Copy(bytes, 0, mem, bytes.Length);
            Assert.Equal(0, FT.FT_New_Memory_Face(lib, mem, bytes.Length, 0, out var face));
            // The size is in 26.6 fixed point, so 8 * 64 asks for 8 points, which is 8 pixels at
            // 72 dpi.
            Assert.Equal(0, FT.FT_Set_Char_Size(face, 0, 8 * 64, 72, 72));
            return face;
        }

        [Fact]
        public unsafe void Shape_GivesOneGlyphPerCharWithTheFontsAdvances()
        {
            var face = OpenFace(TestBdf(), out var lib, out var mem);
            var font = HB.hb_ft_font_create_referenced(face);
            var buffer = HB.hb_buffer_create();
            try
            {
                // Adds the three UTF-16 units of "ABA", starting at item offset 0 with item length
                // 3.
                HB.hb_buffer_add_utf16(buffer, "ABA", 3, 0, 3);
                // Fills in direction, script and language from the text, which hb_shape needs
                // before it runs.
                HB.hb_buffer_guess_segment_properties(buffer);
                HB.hb_shape(font, buffer, null, 0);

                uint n;
                var infos = HB.hb_buffer_get_glyph_infos(buffer, &n);
                var positions = HB.hb_buffer_get_glyph_positions(buffer, &n);
                // Both getters set n to the same glyph count.
                Assert.Equal(3u, n);
                uint a = FT.FT_Get_Char_Index(face, (UIntPtr)'A');
                uint b = FT.FT_Get_Char_Index(face, (UIntPtr)'B');
                Assert.NotEqual(a, b);
                Assert.Equal(new[] { a, b, a }, new[] { infos[0].codepoint, infos[1].codepoint, infos[2].codepoint });
                // Each cluster is its character's source offset, in order, so no glyphs were
                // merged or reordered.
                Assert.Equal(new[] { 0u, 1u, 2u }, new[] { infos[0].cluster, infos[1].cluster, infos[2].cluster });
                // Advances come back in 26.6 fixed point: 6 pixels is 6 * 64 = 384.
                Assert.Equal(6 * 64, positions[0].x_advance);
                Assert.Equal(8 * 64, positions[1].x_advance);
                Assert.Equal(6 * 64, positions[2].x_advance);
            }
            finally
            {
                // The buffer and font are destroyed before the memory the face reads from is
                // freed.
                HB.hb_buffer_destroy(buffer);
                HB.hb_font_destroy(font);
                Marshal.FreeHGlobal(mem);
            }
        }
    }
}
