/*
 * Reads the WGL attributes of one pixel format on a device context through
 * wglGetPixelFormatAttribivARB. It keeps them as read-only properties and gives a one-line
 * ToString summary for logging.
 */
using System;
using QuameRio.OpenGL;

namespace QuameRio {
    class PixelFormatInfo {
        public int PixelType { get; }
        public int PixelFormat { get; }
        public int Acceleration { get; }
        public int ColorBits { get; }
        public int RedBits { get; }
        public int GreenBits { get; }
        public int BlueBits { get; }
        public int AlphaBits { get; }
        public int DepthBits { get; }
        public int StencilBits { get; }
        public int AccumBits { get; }
        public bool SrgbCapable { get; }

        /// <summary>
        /// Sums only the colour channels, so 8/8/8 with 8 alpha bits gives 24, not 32.
        /// </summary>
        public int RgbBits { get { return RedBits + GreenBits + BlueBits; } }

        public PixelFormatInfo(int pixelFormat, IntPtr deviceContext, bool hasWglSrgb) {
            PixelFormat = pixelFormat;
            int[] attribs = {
                0x2013, // WGL_PIXEL_TYPE_ARB
                0x2014, // WGL_COLOR_BITS_ARB
                0x2003, // WGL_ACCELERATION_ARB
                0x2015, // WGL_RED_BITS_ARB
                0x2017, // WGL_GREEN_BITS_ARB
                0x2019, // WGL_BLUE_BITS_ARB
                0x201B, // WGL_ALPHA_BITS_ARB
                0x2022, // WGL_DEPTH_BITS_ARB
                0x2023, // WGL_STENCIL_BITS_ARB
                0x201D, // WGL_ACCUM_BITS_ARB
                0x20A9  // WGL_FRAMEBUFFER_SRGB_CAPABLE_EXT
            };
            // The sRGB attribute is last in the array, so a count one short leaves it out of the
            // query when the extension is absent. The values array keeps full length either way.
            uint numAttribs = (uint)(hasWglSrgb ? attribs.Length : attribs.Length - 1);

            var values = new int[attribs.Length];
            Wgl.wglGetPixelFormatAttribivARB(deviceContext, pixelFormat, 0, numAttribs, attribs, values);
            // The driver fills values in the same order as attribs, so these sequential reads must
            // follow that order exactly.
            int i = 0;
            PixelType = values[i++];
            ColorBits = values[i++];
            Acceleration = values[i++];
            RedBits = values[i++];
            GreenBits = values[i++];
            BlueBits = values[i++];
            AlphaBits = values[i++];
            DepthBits = values[i++];
            StencilBits = values[i++];
            AccumBits = values[i++];
            // Without the extension the last slot is never read and SrgbCapable is false.
            SrgbCapable = hasWglSrgb ? values[i++] == 1 : false;
        }

        public override string ToString() {
            return $"Pixel format {PixelFormat}: Type {PixelType:X}, Accel {Acceleration:X}, {ColorBits}bpp (R{RedBits}G{GreenBits}B{BlueBits}A{AlphaBits}), {DepthBits} depth bits, {StencilBits} stencil bits, {AccumBits} accum bits, sRGB capable: {SrgbCapable}";
        }
    }
}
