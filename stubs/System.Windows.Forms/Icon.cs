// Stand-in for System.Drawing.Icon (System.Drawing.Common runs on Windows only): holds the icon
// file read at the asked size; nothing is drawn here.
using System.IO;

namespace System.Drawing
{
    public sealed class Icon : IDisposable
    {
        public Icon(string fileName)
            : this(fileName, Size.Empty)
        {
        }

        public Icon(string fileName, Size size)
        {
            Data = File.ReadAllBytes(fileName);
            Size = size;
        }

        public Size Size { get; }

        internal byte[] Data { get; private set; }

        public void Dispose()
        {
            Data = null;
        }
    }
}
