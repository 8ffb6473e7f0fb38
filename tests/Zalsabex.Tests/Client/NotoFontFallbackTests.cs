using System;
using System.IO;
using Caltevia;
using Xunit;

namespace Zalsabex.Tests.Client
{
    public class NotoFontFallbackTests
    {
        /// <summary>
        /// A Noto font takes each character from the first file of its table that maps it: Noto Sans
        /// before the script files, so 'B' comes from Noto Sans and 'C' only from the Hebrew file; a
        /// character no file maps is counted missing, and an unknown font name throws.
        /// </summary>
        [Fact]
        public void Shape_TakesEachCharFromTheFirstFileThatMapsIt()
        {
            var dir = Path.Combine(Path.GetTempPath(), "noto-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                File.WriteAllText(Path.Combine(dir, "NotoSans-Regular.ttf"), HarfbuzzShapingTests.TestBdf());
                File.WriteAllText(Path.Combine(dir, "NotoSansHebrew-Regular.ttf"),
                    HarfbuzzShapingTests.TestBdf(("B", 66, 4), ("C", 67, 5)));
                var source = new NotoFontSource(new Engine(), dir);

                var text = new uint[] { 'A', 'B', 'C', 'D' };
                var glyphs = new System.Collections.Generic.List<Glyph>(source.GetFont("Regular", 8).ShapeString(
                    text, text.Length, 0, text.Length, null, true, out var advance, out _, out _, out _, out _,
                    out var count, out var missing));

                Assert.Equal(3, count);
                Assert.Equal(1, missing);
                Assert.Equal((6 + 8 + 5) << 6, advance);
                Assert.Throws<Exception>(() => source.GetFont("fancy", 8));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
