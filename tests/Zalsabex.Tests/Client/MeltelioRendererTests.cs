using Caltevia;
using Meltelio;
using Xunit;

namespace Zalsabex.Tests.Client
{
    public class MeltelioRendererTests
    {
        [Fact]
        public unsafe void Underline_OnAnRgbBitmap_WritesThreeBytesAPixelAndNoFurther()
        {
            // 4x2 RGB bitmap filled with 9s; an underline over the first two pixels of row 0 takes
            // the colour's bytes in memory order, as RenderGlyph does on RGB.
            var bmp = new Bitmap(4, 2, 3);
            bmp.FillRGB(9, 9, 9);
            new MeltelioRenderer(bmp).RenderUnderline(0x00332211, 0, 2, 0, 1);

            byte* p = bmp.Buffer.Data;
            Assert.Equal(new byte[] { 0x11, 0x22, 0x33, 0x11, 0x22, 0x33, 9, 9, 9, 9, 9, 9 }, new System.Span<byte>(p, 12).ToArray());
            Assert.Equal(new byte[] { 9, 9, 9, 9, 9, 9, 9, 9, 9, 9, 9, 9 }, new System.Span<byte>(p + bmp.Stride, 12).ToArray());
            bmp.Dispose();
        }
    }
}
