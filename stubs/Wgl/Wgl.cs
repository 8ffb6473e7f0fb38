// Stand-in for WGL, Windows' binding of OpenGL to its windows: this machine has no WGL driver, so
// no pixel format can be described and the attribute query fails, leaving the values untouched.
using System;

namespace QuameRio.OpenGL
{
    public static class Wgl
    {
        public static bool wglGetPixelFormatAttribivARB(IntPtr hdc, int iPixelFormat, int iLayerPlane, uint nAttributes, int[] piAttributes, int[] piValues)
        {
            return false;
        }
    }
}
