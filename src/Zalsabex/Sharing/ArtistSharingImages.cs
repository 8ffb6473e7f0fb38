/*
 * Prepares artist sharing artwork from one image. _top is scaled to 512 wide, enlarged if needed
 * to reach at least 350 rows, centre-cropped, and given a gradient and an overlay. _blurred is a
 * FlipY copy of the scaled image, cropped to 512 wide, blurred and overlaid. GetTiled returns part
 * of _top for short heights; for taller ones it returns _top followed by alternating copies of
 * _blurred.
 */
using System;
using System.Diagnostics;
using Base;
using Meltelio;

namespace Zalsabex.Sharing
{
    public class ArtistSharingImages : SharingImages, IDisposable
    {
        readonly Bitmap _top;
        readonly Bitmap _blurred;

        const int _width = 512;
        const int _gradientheight = 200;

        public unsafe ArtistSharingImages(Bitmap image)
        {
            image = ImageGenerator.EnsureImage(image);

            var sw = new Stopwatch();
            sw.Start();

            _top = image.DeepClone();
            _top.EnsureXXX(true);
            double width = _top.Width;
            double height = _top.Height;
            // Example: a 1000x500 image gives a height of 256 at a width of 512. Because that is
            // under 350 rows, it becomes 700x350, which keeps the aspect ratio.
            height *= (double)_width / width;
            width = _width;
            if (height < 350)
            {
                width *= 350 / height;
                height = 350;
            }
            _top.Scale((int)width, (int)height);

            // _blurred is built from the scaled but still uncropped _top, so it keeps the full
            // scaled height, for example 350 or 1024 rows.
            _blurred = new Bitmap(_top.Stride, _top.Width, _top.Height, _top.Channels, Meltelio.Utils.FlipY(_top.Buffer.Data, _top.Stride, _top.Height));

            if (height > 350 || width > _width)
            {
                // For a 500x1000 image scaled to 512x1024, toff is 337, so the crop starts at row
                // 337 with a height of 687, which runs to the bottom of the image. For a 700x350
                // image, the crop starts at column 94 and row 0.
                var toff = (int)((height - 350) / 2);

                _top.Crop((int)((width - _width) / 2), toff, _width, (int)(height - toff));
            }

            if (_blurred.Width > _width)
            {
                _blurred.Crop((int)((width - _width) / 2), 0, _width, _blurred.Height);
            }

            _blurred.BoxBlur(4);
            _blurred.Overlay(0, 0, 0, 220, 0, 0, -1, -1);

            _top.OverlayGradient(0, 0, 0, 0, 220, 0, (_gradientheight - 100), _top.Width, _gradientheight + 50, Meltelio.Utils.GradientDirection.FromTop);
            if (_top.Height > 350)
            {
                _top.Overlay(0, 0, 0, 220, 0, 350, _top.Width, (_top.Height - 350));
            }

            sw.Stop();
            Log.WriteDebug("[sharing] artist images constructor, time: {0}", sw.ElapsedMilliseconds);
        }

        public unsafe Bitmap GetTiled(int height)
        {
            var sw = new Stopwatch();
            sw.Start();

            // A height that fits within _top needs no tiling, and this path skips the timing log.
            if (height <= _top.Height)
            {
                var part = _top.DeepClone();
                part.Crop(0, 0, _top.Width, height);

                return part;
            }

            {
                var flip = false;
                var composed = new Bitmap(_top.Width, height, 3);
                composed.Compose(_top, 0, 0, 255, true);

                // Tiles begin just below _top. The first is a plain clone of _blurred, the next a
                // FlipY copy, and so on, with the last cropped to the remaining rows.
                for (var y = _top.Height; y < height; y += _blurred.Height)
                {
                    var bg = flip ? new Bitmap(_blurred.Stride, _blurred.Width, _blurred.Height, _blurred.Channels, Meltelio.Utils.FlipY(_blurred.Buffer.Data, _blurred.Stride, _blurred.Height)) : _blurred.DeepClone();
                    bg.Crop(0, 0, _width, Math.Min(height - y, _blurred.Height));
                    composed.Compose(bg, 0, y, 255, true);
                    bg.Dispose();
                    flip = !flip;
                }

                sw.Stop();
                Log.WriteDebug("[sharing] get tiled, time: {0}", sw.ElapsedMilliseconds);

                return composed;
            }
        }

        public void Dispose()
        {
            _top.Dispose();
            _blurred.Dispose();
        }
    }
}
