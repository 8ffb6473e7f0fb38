// Stand-in for Windows Forms (not shipped by .NET on Linux): painting. There is no screen here,
// so nothing asks a control to paint and Invalidate has nothing to redraw.
using System.Drawing;

namespace System.Windows.Forms
{
    [Flags]
    public enum ControlStyles
    {
        SupportsTransparentBackColor = 0x800,
        AllPaintingInWmPaint = 0x2000,
        DoubleBuffer = 0x10000,
    }

    public delegate void MethodInvoker();

    public class PaintEventArgs : EventArgs
    {
        public Graphics Graphics { get; }
    }
}
