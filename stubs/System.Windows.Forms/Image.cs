// Stand-in for System.Drawing's Image, Graphics and Brushes (System.Drawing.Common runs on Windows
// only): an image has the size read from its PNG header; nothing is drawn here.
using System.Buffers.Binary;
using System.IO;

namespace System.Drawing
{
    public sealed class Image : IDisposable
    {
        private Image(byte[] data)
        {
            // A PNG file starts with an 8-byte signature and its IHDR chunk: width and height are
            // big-endian at bytes 16 and 20.
            if (data.Length >= 24)
            {
                Size = new Size(BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(16)), BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(20)));
            }
        }

        public static Image FromFile(string filename) => new Image(File.ReadAllBytes(filename));

        public Size Size { get; }

        public void Dispose()
        {
        }
    }

    public class Brush
    {
    }

    public static class Brushes
    {
        public static Brush White { get; } = new Brush();
    }

    public sealed class Graphics
    {
        public void Clear(Color color)
        {
        }

        public void DrawImage(Image image, Rectangle rect)
        {
        }

        public void FillRectangle(Brush brush, Rectangle rect)
        {
        }
    }
}
