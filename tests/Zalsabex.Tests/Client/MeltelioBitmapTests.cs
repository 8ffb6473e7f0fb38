/*
 * Saves a three-channel bitmap in the BrooRaw format and decodes it back, checking that the
 * decoder returns the pixels as four-channel RGBA with full alpha.
 */
using System.IO;
using Meltelio;
using Xunit;

namespace Zalsabex.Tests.Client
{
    public class MeltelioBitmapTests
    {
        [Fact]
        public unsafe void RawImage_SavedAndDecoded_GivesThePixelsBackAsRgba()
        {
            // 3x2 RGB image: red, green, blue on the first row; a grey fill on the second.
            var bmp = new Bitmap(3, 2, 3);
            bmp.FillRGB(0x40, 0x40, 0x40);
            byte[] firstrow = { 255, 0, 0, 0, 255, 0, 0, 0, 255 };
            for (int i = 0; i < firstrow.Length; i++)
                bmp.Buffer.Data[i] = firstrow[i];
            var encoded = new MemoryStream();
            bmp.Save(encoded, ImageFormat.BrooRaw);
            bmp.Dispose();

            // Rewinds the stream, which Save left at its end, so decoding starts from the first
            // byte.
            encoded.Position = 0;
            var decoded = Bitmap.FromStream(encoded);

            Assert.Equal((3, 2, 4), (decoded.Width, decoded.Height, decoded.Channels));
            byte* p = decoded.Buffer.Data;
            Assert.Equal(new byte[] { 255, 0, 0, 255, 0, 255, 0, 255, 0, 0, 255, 255 }, new System.Span<byte>(p, 12).ToArray());
            // The second row starts Stride bytes in, which is how the decoded buffer lays out its
            // rows.
            Assert.Equal(new byte[] { 0x40, 0x40, 0x40, 255 }, new System.Span<byte>(p + decoded.Stride, 4).ToArray());
            decoded.Dispose();
        }
    }
}
