/*
 * Round-trips small Meltelio bitmaps through Save and Bitmap.FromBytes for PNG, JPEG and BMP, and
 * checks that Scale averages boxes. The helpers reach pixels directly in Buffer.Data, at y times
 * Stride plus x times Channels plus the channel index, so tests can read and write single bytes.
 * Each codec test builds an image, saves it into a MemoryStream, decodes those bytes and compares
 * size, channel count and chosen pixels.
 */
using System.IO;
using Meltelio;
using Xunit;

namespace Zalsabex.Tests.Media
{
    /// <summary>
    /// Meltelio's image codecs and scaler as the image jobs use them: images made by Meltelio's
    /// own Save, decoded back by Bitmap.FromBytes.
    /// </summary>
    public class MeltelioCodecTests
    {
        /// <summary>
        /// Reads one channel byte. For example, with Stride 12 and 4 channels, pixel (2, 1) channel
        /// 3 is byte 12 + 8 + 3 = 23.
        /// </summary>
        static unsafe byte At(Bitmap b, int x, int y, int c)
        {
            return b.Buffer.Data[y * b.Stride + x * b.Channels + c];
        }

        /// <summary>
        /// Writes only the first Channels bytes of pixel, so extra values are ignored and a shorter
        /// array throws.
        /// </summary>
        static unsafe void Set(Bitmap b, int x, int y, params byte[] pixel)
        {
            for (int c = 0; c < b.Channels; c++)
                b.Buffer.Data[y * b.Stride + x * b.Channels + c] = pixel[c];
        }

        /// <summary>
        /// Fills columns from x0 up to but not including x1, on every row.
        /// </summary>
        static void Fill(Bitmap b, int x0, int x1, params byte[] pixel)
        {
            for (int y = 0; y < b.Height; y++)
                for (int x = x0; x < x1; x++)
                    Set(b, x, y, pixel);
        }

        /// <summary>
        /// ToArray returns the whole stream contents whatever the current position, so no rewind is
        /// needed.
        /// </summary>
        static byte[] Saved(Bitmap b, ImageFormat format)
        {
            var s = new MemoryStream();
            b.Save(s, format);
            return s.ToArray();
        }

        [Fact]
        public void PngDecodesToItsSizeAndPixels()
        {
            var image = new Bitmap(3, 2, 4);
            image.FillRGBA(0, 0, 0, 255);
            Set(image, 0, 0, 255, 0, 0, 255);
            Set(image, 2, 1, 0, 0, 255, 128);

            // PNG is lossless, so exact bytes are expected, including the half alpha of 128 at (2,
            // 1).
            var back = Bitmap.FromBytes(Saved(image, ImageFormat.Png));

            Assert.Equal((3, 2, 4), (back.Width, back.Height, back.Channels));
            Assert.Equal(new byte[] { 255, 0, 0, 255 }, new[] { At(back, 0, 0, 0), At(back, 0, 0, 1), At(back, 0, 0, 2), At(back, 0, 0, 3) });
            Assert.Equal(new byte[] { 0, 0, 255, 128 }, new[] { At(back, 2, 1, 0), At(back, 2, 1, 1), At(back, 2, 1, 2), At(back, 2, 1, 3) });
            // A pixel that Set never touched keeps the opaque black from FillRGBA.
            Assert.Equal(new byte[] { 0, 0, 0, 255 }, new[] { At(back, 1, 0, 0), At(back, 1, 0, 1), At(back, 1, 0, 2), At(back, 1, 0, 3) });
        }

        [Fact]
        public void JpegDecodesToItsSizeAndColour()
        {
            var image = new Bitmap(16, 8, 3);
            image.FillRGB(200, 100, 50);

            var back = Bitmap.FromBytes(Saved(image, ImageFormat.Jpeg));

            Assert.Equal((16, 8, 3), (back.Width, back.Height, back.Channels));
            // JPEG is lossy, so each channel is only held within 8 of the filled value, sampled at
            // an interior pixel.
            Assert.InRange(At(back, 7, 3, 0), 192, 208);
            Assert.InRange(At(back, 7, 3, 1), 92, 108);
            Assert.InRange(At(back, 7, 3, 2), 42, 58);
        }

        [Fact]
        public void JpegIsDecodedSmallerWhenASmallerSizeIsEnough()
        {
            var image = new Bitmap(64, 32, 3);
            image.FillRGB(10, 200, 10);

            // Asking for 16x8 gives an image decoded at that size, while OriginalWidth and
            // OriginalHeight still report the saved 64x32.
            var back = Bitmap.FromBytes(Saved(image, ImageFormat.Jpeg), 16, 8);

            Assert.Equal((16, 8), (back.Width, back.Height));
            Assert.Equal((64, 32), (back.OriginalWidth, back.OriginalHeight));
        }

        [Fact]
        public void BmpDecodesToItsSizeAndPixels()
        {
            var image = new Bitmap(2, 2, 3);
            image.FillRGB(1, 2, 3);
            Set(image, 1, 1, 250, 251, 252);

            var back = Bitmap.FromBytes(Saved(image, ImageFormat.Bmp));

            // BMP decodes with 4 channels although it was saved with 3, so only the first three
            // bytes of each pixel are compared.
            Assert.Equal((2, 2, 4), (back.Width, back.Height, back.Channels));
            Assert.Equal(new byte[] { 1, 2, 3 }, new[] { At(back, 0, 0, 0), At(back, 0, 0, 1), At(back, 0, 0, 2) });
            Assert.Equal(new byte[] { 250, 251, 252 }, new[] { At(back, 1, 1, 0), At(back, 1, 1, 1), At(back, 1, 1, 2) });
        }

        [Fact]
        public void ScalingDownAveragesEachBox()
        {
            var image = new Bitmap(4, 4, 4);
            // The left half is opaque red and the right half opaque blue.
            Fill(image, 0, 2, 255, 0, 0, 255);
            Fill(image, 2, 4, 0, 0, 255, 255);

            // Each output pixel averages one 2x2 box. Every box lies wholly in one half, so (0, 1)
            // stays pure red and (1, 0) pure blue.
            image.Scale(2, 2);

            Assert.Equal((2, 2), (image.Width, image.Height));
            Assert.Equal(new byte[] { 255, 0, 0, 255 }, new[] { At(image, 0, 1, 0), At(image, 0, 1, 1), At(image, 0, 1, 2), At(image, 0, 1, 3) });
            Assert.Equal(new byte[] { 0, 0, 255, 255 }, new[] { At(image, 1, 0, 0), At(image, 1, 0, 1), At(image, 1, 0, 2), At(image, 1, 0, 3) });
        }
    }
}
