using System;

using Meltelio;

namespace Caltevia
{
    /***********************************************************************************/
    /* Renders complex text to provided Meltelio.Bitmap.                                  */
    /***********************************************************************************/
    public class MeltelioRenderer: Renderer
    {
        private Bitmap _bmp;

        public MeltelioRenderer(Bitmap bmp)
        {
            // Rejecting null here lets the render methods use the bitmap without checks.
            ArgumentNullException.ThrowIfNull(bmp, nameof(bmp));
            _bmp = bmp;
        }

        /*******************************************************************************/
        /*******************************************************************************/
        /*******************************************************************************/
        public unsafe void RenderGlyph(uint color, Glyph g, int x, int y)
        {
            // A glyph starting right of or below the bitmap draws nothing. Negative positions are
            // clipped through skipX and skipY instead.
            if (x >= _bmp.Width || y >= _bmp.Height)
                return;

            // These are the glyph pixels lying left of or above the bitmap. After adding them, x
            // and y are at least 0.
            int skipX = Math.Max(0, -x);
            int skipY = Math.Max(0, -y);

            x += skipX;
            y += skipY;

            // The byte offset and the write routine depend on the channel count. Other channel
            // counts draw nothing.
            if (_bmp.Channels == 4)
                g.RenderToBufferRGBA(_bmp.Buffer.Data + x * 4 + y * _bmp.Stride, _bmp.Stride, color, skipX, skipY, _bmp.Width - x, _bmp.Height - y);
            else
            if (_bmp.Channels == 3)
                g.RenderToBufferRGB(_bmp.Buffer.Data + x * 3 + y * _bmp.Stride, _bmp.Stride, color, skipX, skipY, _bmp.Width - x, _bmp.Height - y);
        }

        // Writes w pixels of 3 bytes each, using the first three bytes of color in memory order.
        private static unsafe void FillRowRGB(byte* p, int w, uint color)
        {
            byte* c = (byte*)&color;
            int k = 0;
            while (k++ < w)
            {
                p[0] = c[0];
                p[1] = c[1];
                p[2] = c[2];
                p += 3;
            }
        }

        /*******************************************************************************/
        /*******************************************************************************/
        /*******************************************************************************/
        public unsafe void RenderUnderline(uint color, int x1, int x2, int y, int h)
        {
            // these are all pixel-aligned coordinates

            int w = (x2 - x1);
            int dh = h;

            // One 32-bit value is written per pixel, so x1 is scaled by 4 bytes, except on
            // 3-channel bitmaps, which take 3 bytes per pixel. This method does no clipping.
            int bpp = _bmp.Channels == 3 ? 3 : 4;
            byte* b = _bmp.Buffer.Data + x1 * bpp + y * _bmp.Stride; 

            int hi=0;
            // This runs exactly dh rows. If h is zero or negative, or x2 <= x1, nothing is
            // written.
            while(hi++ < dh)
            {
                if (bpp == 3)
                {
                    FillRowRGB(b, w, color);
                    b += _bmp.Stride;
                    continue;
                }

                uint* p32 = (uint*)(b);

                int k = 0; 
                while (k++ < w)
                {
                    *p32 = color;
                    p32++;
                }

                // Rows advance by Stride rather than Width * 4, so padded rows are handled.
                b += _bmp.Stride; 
            }
        }

        /*******************************************************************************/
        /*******************************************************************************/
        /*******************************************************************************/
        public unsafe void RenderStrike(uint color, int x1, int x2, int y1, int h)
        {
            // these are all pixel-aligned coordinates

            int w = (x2 - x1);
            int dh = h;

            // Same layout as RenderUnderline: 4 bytes per pixel (3 on 3-channel bitmaps), no
            // clipping, and nothing is written when the width or height is not positive.
            int bpp = _bmp.Channels == 3 ? 3 : 4;
            byte* b = _bmp.Buffer.Data + x1 * bpp + y1 * _bmp.Stride;

            int hi=0;
            while(hi++ < dh)
            {
                if (bpp == 3)
                {
                    FillRowRGB(b, w, color);
                    b += _bmp.Stride;
                    continue;
                }

                uint* p32 = (uint*)(b);

                {
                    int y = 0; 
                    while (y++ < w)
                    {
                        *p32 = color;
                        p32++;
                    }
                }

                b += _bmp.Stride; 
            }
        }
    }

    /***********************************************************************************/
    /***********************************************************************************/
    /***********************************************************************************/
    public interface Renderer
    {
        /// <summary>
        /// x and y are the top-left pixel of the glyph bitmap and may be negative or past the
        /// bitmap edges.
        /// </summary>
        void RenderGlyph(uint color, Glyph g, int x, int y);
        void RenderUnderline(uint color, int x1, int x2, int y, int h);
        void RenderStrike(uint color, int x1, int x2, int y1, int y2);
    }

    /***********************************************************************************/
    /* Interface for glyph renderers.                                                  */
    /***********************************************************************************/
    public interface Glyph
    {
        bool IsPlaceholder { get; }

        (ulong, ulong) TextureCacheKey { get; }

        uint Cluster { get; set; }

        /// <summary>
        /// Horizontal advance in 64ths of a pixel.
        /// </summary>
        int Advance64ths { get; }

        /// <summary>
        /// Horizontal offset in 64ths of a pixel. Typically 0, but can be negative.
        /// </summary>
        int OffsetX64ths { get; }

        /// <summary>
        /// Vertical offset in whole pixels. Typically 0, but can be negative.
        /// </summary>
        int OffsetY { get; }

        /// <summary>
        /// Subpixel rendering offset in 64ths of a pixel. Typically zero, but spacing
        /// above can have non-zero. This is the actual non-negative part of the shifting.
        /// </summary>
        int SubPixelOffset64ths { get; set; }

        object PlaceholderObject { get; }

        void RenderToCallbackBuffer(out int width, out int height, out int top, out int left, Func<int, int, int, nint> bufferAllocFunc);

        nint RenderToInternalBuffer(out int width, out int height, out int top, out int left);
        void ClearInternalBuffer();

        unsafe void RenderAtlasBitmapToBufferRGBA(UInt32* buffer, int bufferSize);

        // rendering glyph to display buffer. alpha-only
        unsafe void RenderToBufferA8(byte* buffer, int stride, int availableWidth, int availableHeight);

        // rendering glyph to display buffer
        unsafe void RenderToBufferRGB(byte* buffer, int stride, uint color, int skipX, int skipY, int availableWidth, int availableHeight, bool srgbBuffer = true);

        // rendering glyph to bitmap
        unsafe void RenderToBufferRGBA(byte* buffer, int stride, uint color, int skipX, int skipY, int availableWidth, int availableHeight, bool srgbBuffer = true);
    }
}
