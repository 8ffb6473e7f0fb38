/*
 * Sets a basic pixel format on this form's window, then creates a temporary WGL context and makes
 * it current. With that context it loads WGL extension entry points and reads the GL vendor and
 * renderer strings. It returns whether the extension load succeeded. Each failing step shows a
 * fatal box and calls AppEnvironment.Exit(-1), and each step is timed between PT.Start and PT.End.
 */
using System;
using System.Windows.Forms;
using Zendazo.Runtime;
using QuameRio.OpenGL;
using Zalsabex;

namespace QuameRio;

internal class WglLoaderWindow : Form {
    public unsafe bool LoadWgl(ref Gdi.PIXELFORMATDESCRIPTOR pfd, out string vendorString, out string rendererString) {
        PT.Start("set constants");
        // The descriptor size must equal the marshalled struct size.
        pfd.nSize = (short)System.Runtime.InteropServices.Marshal.SizeOf(typeof(Gdi.PIXELFORMATDESCRIPTOR));
        pfd.nVersion = 1;
        pfd.dwFlags = 0x225; // PFD_DRAW_TO_WINDOW | PFD_SUPPORT_OPENGL | PFD_SWAP_EXCHANGE | PFD_DOUBLEBUFFER
        pfd.iPixelType = 0; //PFD_TYPE_RGBA;
        // Only 24 colour bits and 24 depth bits are requested. The zeroed fields leave the rest to
        // ChoosePixelFormat.
        pfd.cColorBits = 24;
        pfd.cRedBits = 0;
        pfd.cRedShift = 0;
        pfd.cGreenBits = 0;
        pfd.cGreenShift = 0;
        pfd.cBlueBits = 0;
        pfd.cBlueShift = 0;
        pfd.cAlphaBits = 0;
        pfd.cAlphaShift = 0;
        pfd.cAccumBits = 0;
        pfd.cAccumRedBits = 0;
        pfd.cAccumGreenBits = 0;
        pfd.cAccumBlueBits = 0;
        pfd.cAccumAlphaBits = 0;
        pfd.cDepthBits = 24;
        pfd.cStencilBits = 0;
        pfd.cAuxBuffers = 0;
        pfd.iLayerType = 0; // PFD_MAIN_PLANE;
        pfd.bReserved = 0;
        pfd.dwLayerMask = 0;
        pfd.dwVisibleMask = 0;
        pfd.dwDamageMask = 0;
        PT.End();

        PT.Start("get device context");
        var hdc = GlWindow.GetDC(Handle);
        if (hdc == IntPtr.Zero) {
            FatalUi.Box("Can not create a GL device context.");
            AppEnvironment.Exit(-1);
        }
        PT.End();

        PT.Start("choose pixel format");
        // Returns the index of the closest matching format, where 0 means no match.
        var tmpPixelFormat = Gdi.ChoosePixelFormat(hdc, ref pfd);
        if (tmpPixelFormat == 0) {
            FatalUi.Box("Can not find a suitable tmpPixelFormat.");
            AppEnvironment.Exit(-1);
        }
        PT.End();

        PT.Start("set pixel format");
        // Windows lets a window's pixel format be set only once.
        if (!Gdi.SetPixelFormat(hdc, tmpPixelFormat, ref pfd)) {
            FatalUi.Box($"Can not set the chosen tmpPixelFormat.  Chosen tmpPixelFormat was {tmpPixelFormat}.");
            AppEnvironment.Exit(-1);
        }
        PT.End();

        PT.Start("wglCreateContext");
        var hglrc = Wgl.wglCreateContext(hdc);
        if (hglrc == IntPtr.Zero) {
            FatalUi.Box("Can not create temp GL rendering context 1.");
            AppEnvironment.Exit(-1);
        }
        PT.End();

        PT.Start("wglMakeCurrent");
        if (!Wgl.wglMakeCurrent(hdc, hglrc)) {
            FatalUi.Box("Can not activate the tmp GL rendering context.");
            AppEnvironment.Exit(-1);
        }
        PT.End();

        PT.Start("load wgl extensions");
        // Extension entry points can only be resolved while a context is current, hence this comes
        // after wglMakeCurrent.
        var success = Wgl.LoadWglExtensions();
        PT.End();

        PT.Start("ReleaseDC");
        GlWindow.ReleaseDC(Handle, hdc);

        // These queries read from the context made current above.
        vendorString = Gl.glGetString(Gl.GL_VENDOR);
        rendererString = Gl.glGetString(Gl.GL_RENDERER);
        PT.End();

        return success;
    }
}
