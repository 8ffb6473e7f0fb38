// Stand-in for WGL, Windows' binding of OpenGL to its windows: this machine has no WGL driver, so
// no pixel format can be described, the attribute query fails leaving the values untouched, and
// no context is created or made current.
using System;

namespace QuameRio.OpenGL
{
    public static class Wgl
    {
        public static bool wglGetPixelFormatAttribivARB(IntPtr hdc, int iPixelFormat, int iLayerPlane, uint nAttributes, int[] piAttributes, int[] piValues)
        {
            return false;
        }

        public static IntPtr wglCreateContext(IntPtr hdc)
        {
            return IntPtr.Zero;
        }

        public static bool wglMakeCurrent(IntPtr hdc, IntPtr hglrc)
        {
            return false;
        }

        /// <summary>
        /// Loads the WGL extension entry points; there are none here.
        /// </summary>
        public static bool LoadWglExtensions()
        {
            return false;
        }
    }
}
