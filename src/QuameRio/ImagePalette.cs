/*
 * Derives a soft gradient backdrop from an image's colours, and separately extracts an image's
 * pixels as packed RGB bytes, both off the calling thread. GenerateBackdropAsync decodes the
 * source on the thread pool, strips any alpha channel, and hands the bitmap to _Synthesise.
 * _Synthesise ranks every pixel by luma and averages a dark, a middle and a bright band into three
 * colour stops. Each stop gets stronger chroma from _Boost and a fixed brightness from _Relight,
 * and _Mix blends the stops across a small field bitmap. Results arrive through the done callback
 * on a pool thread, or synchronously with null when the source is null.
 */
using System;
using System.Threading;
using Base;
using Meltelio;

namespace QuameRio {
    public static class ImagePalette {
        /// <summary>
        /// Size of the generated gradient field: 128 columns by 8 rows of 3-byte pixels.
        /// </summary>
        const int FieldW = 128, FieldH = 8;
        /// <summary>
        /// Factor applied to each channel's distance from gray. For example, (100, 100, 200) has
        /// luma 107.22, so blue becomes 107.22 + 92.78 × 2.2 ≈ 311.3; values stay unclamped until
        /// _Clamp.
        /// </summary>
        const float ChromaBoost = 2.2f;
        /// <summary>
        /// Luma of the middle stop. The dark stop aims for 0.88 of it (151.36) and the bright stop
        /// for 1.12 of it (192.64), so the gradient always brightens from left to right.
        /// </summary>
        const float TargetLuma = 172f;

        public static unsafe void GenerateBackdropAsync(ImageSpec source, Action<ImageSpec> done) {
            // A null source is answered at once on the caller's thread, without queuing any work.
            if (source == null) { done(null); return; }
            ThreadPool.QueueUserWorkItem(_ => {
                Bitmap src = null;
                try {
                    // src is assigned only inside this callback, so if the callback never runs the
                    // null check below reports failure.
                    source.GetImageData((IntPtr dataPtr, int dataLength) => {
                        // Asks for a 64 by 64 decode, the same size arguments that ReadRgbAsync
                        // fills from its size parameter, which keeps the per-pixel work in
                        // _Synthesise small.
                        src = Bitmap.__FromData((byte*)dataPtr.ToPointer(), dataLength, 64, 64);
                    });
                    if (src == null) { done(null); return; }
                    // Drops alpha so pixels are 3 bytes each; _Synthesise still steps by Channels
                    // and Stride, so it also copes with other layouts.
                    if (src.Channels == 4) src.ConvertRGBAToRGB(false);
                    done(_Synthesise(src));
                } catch (Exception ex) {
                    Log.WriteDebug("[palette] backdrop failed: {0}", ex.Message);
                    done(null);
                } finally {
                    // Disposal errors are swallowed so they cannot replace the result already
                    // passed to done.
                    try { src?.Dispose(); } catch { }
                }
            });
        }

        /// <summary>
        /// Produces width × height × 3 bytes in row-major order with no row padding and no fourth
        /// channel, or null when decoding fails, yields fewer than 3 channels, or throws.
        /// </summary>
        public static unsafe void ReadRgbAsync(ImageSpec source, int size, Action<byte[]> done) {
            if (source == null) { done(null); return; }
            ThreadPool.QueueUserWorkItem(_ => {
                Bitmap src = null;
                byte[] rgb = null;
                try {
                    source.GetImageData((IntPtr dataPtr, int dataLength) => {
                        src = Bitmap.__FromData((byte*)dataPtr.ToPointer(), dataLength, size, size);
                    });
                    if (src != null && src.Channels >= 3) {
                        // The whole native buffer, including row padding, is copied into a managed
                        // array once, and the loop then reads from that array.
                        byte[] data = new byte[src.Stride * src.Height];
                        src.Buffer.CopyTo(data, 0, 0, data.Length);
                        rgb = new byte[src.Width * src.Height * 3];
                        int ch = src.Channels, k = 0;
                        for (int y = 0; y < src.Height; y++) {
                            for (int x = 0; x < src.Width; x++) {
                                // Rows are addressed by Stride, not Width × Channels, because rows
                                // may be padded. With Channels 4 and Stride 12, pixel (1, 2)
                                // starts at 2 × 12 + 1 × 4 = 28.
                                int p = y * src.Stride + x * ch;
                                rgb[k++] = data[p];
                                rgb[k++] = data[p + 1];
                                rgb[k++] = data[p + 2];
                            }
                        }
                    }
                } catch (Exception ex) {
                    Log.WriteDebug("[palette] pixels failed: {0}", ex.Message);
                    rgb = null;
                } finally {
                    try { src?.Dispose(); } catch { }
                }
                // Called after src is disposed; rgb is null on every failure path.
                done(rgb);
            });
        }

        struct Rgb { public float R, G, B; }

        /// <summary>
        /// Returns null for images with fewer than 3 channels or no readable pixels; otherwise
        /// returns a new image spec wrapping the gradient field.
        /// </summary>
        static ImageSpec _Synthesise(Bitmap src) {
            int ch = src.Channels;
            if (ch < 3) return null;
            byte[] data = new byte[src.Stride * src.Height];
            src.Buffer.CopyTo(data, 0, 0, data.Length);

            var px = new System.Collections.Generic.List<(float, int, int, int)>(src.Width * src.Height);
            for (int y = 0; y < src.Height; y++) {
                int row = y * src.Stride;
                for (int x = 0; x < src.Width; x++) {
                    int i = row + x * ch;
                    // Skips any pixel whose three colour bytes would run past the end of the
                    // copied buffer.
                    if (i + 2 >= data.Length) continue;
                    int r = data[i], g = data[i + 1], b = data[i + 2];
                    // Each entry pairs the Rec. 709 luma of the pixel with its raw channels.
                    px.Add((0.2126f * r + 0.7152f * g + 0.0722f * b, r, g, b));
                }
            }
            if (px.Count == 0) return null;
            // Sorting by ascending luma turns the band fractions below into percentile ranges.
            px.Sort((a, b) => a.Item1.CompareTo(b.Item1));

            // The stops come from the 5–28%, 38–62% and 72–95% luma percentiles. The darkest and
            // brightest 5% are left out, as are the gaps between bands.
            var s1 = _Relight(_Band(px, 0.05f, 0.28f), TargetLuma * 0.88f);
            var s2 = _Relight(_Band(px, 0.38f, 0.62f), TargetLuma);
            var s3 = _Relight(_Band(px, 0.72f, 0.95f), TargetLuma * 1.12f);

            var field = new Bitmap(FieldW, FieldH, 3);
            byte[] fbuf = new byte[field.Stride * field.Height];
            for (int row = 0; row < FieldH; row++) {
                for (int col = 0; col < FieldW; col++) {
                    // The column drives 80% of t and the row 20%, so the gradient runs mostly
                    // horizontally with a slight diagonal. At column 64, row 0, t = 64/127 × 0.8 ≈
                    // 0.403; at column 127, row 7, t = 1.
                    float t = (col / (float)(FieldW - 1)) * 0.8f + (row / (float)(FieldH - 1)) * 0.2f;
                    // Below 0.5, t blends the dark stop into the middle one, and above it the
                    // middle into the bright one. t = 0.403 gives _Mix(s1, s2, 0.806).
                    var c = t < 0.5f ? _Mix(s1, s2, t * 2f) : _Mix(s2, s3, (t - 0.5f) * 2f);
                    int i = row * field.Stride + col * 3;
                    fbuf[i] = _Clamp(c.R);
                    fbuf[i + 1] = _Clamp(c.G);
                    fbuf[i + 2] = _Clamp(c.B);
                }
            }
            // The field is filled in a managed array and written to the bitmap in one copy.
            field.Buffer.CopyFrom(fbuf, 0, 0, fbuf.Length);
            var spec = new BitmapImageSpec(field);
            field.Dispose();
            return spec;
        }

        /// <summary>
        /// Averages the pixels between the lo and hi fractions of the sorted list, then boosts the
        /// chroma. Indices are truncated; with n = 3, lo 0.05 and hi 0.28 give from = to = 0, so
        /// the band falls back to every pixel.
        /// </summary>
        static Rgb _Band(System.Collections.Generic.List<(float y, int r, int g, int b)> px, float lo, float hi) {
            int n = px.Count;
            int from = (int)(n * lo), to = (int)(n * hi);
            if (to <= from) { from = 0; to = n; }
            long r = 0, g = 0, b = 0; int c = 0;
            for (int i = from; i < to; i++) { r += px[i].r; g += px[i].g; b += px[i].b; c++; }
            if (c == 0) return new Rgb { R = 128, G = 128, B = 128 };
            return _Boost(r / (float)c, g / (float)c, b / (float)c);
        }

        /// <summary>
        /// Because the three luma weights sum to 1, scaling each channel's offset from luma leaves
        /// the luma itself unchanged and only makes the colour more saturated.
        /// </summary>
        static Rgb _Boost(float r, float g, float b) {
            float y = 0.2126f * r + 0.7152f * g + 0.0722f * b;
            return new Rgb { R = y + (r - y) * ChromaBoost, G = y + (g - y) * ChromaBoost, B = y + (b - y) * ChromaBoost };
        }

        /// <summary>
        /// Scales all channels by targetY / y so the result's luma equals targetY. Colours with
        /// luma below 1 cannot be scaled usefully and become a flat gray at the target.
        /// </summary>
        static Rgb _Relight(Rgb c, float targetY) {
            float y = 0.2126f * c.R + 0.7152f * c.G + 0.0722f * c.B;
            if (y < 1f) return new Rgb { R = targetY, G = targetY, B = targetY };
            float k = targetY / y;
            return new Rgb { R = c.R * k, G = c.G * k, B = c.B * k };
        }

        /// <summary>
        /// Linear interpolation per channel: t = 0 returns a and t = 1 returns b.
        /// </summary>
        static Rgb _Mix(Rgb a, Rgb b, float t) {
            return new Rgb { R = a.R + (b.R - a.R) * t, G = a.G + (b.G - a.G) * t, B = a.B + (b.B - a.B) * t };
        }

        /// <summary>
        /// Rounds half up inside 0–255 and clamps outside it, so 311.3 → 255, −5 → 0 and 91.34 →
        /// 91.
        /// </summary>
        static byte _Clamp(float v) => (byte)(v < 0 ? 0 : v > 255 ? 255 : (int)(v + 0.5f));
    }
}
