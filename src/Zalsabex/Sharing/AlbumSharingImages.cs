/*
 * Builds album sharing artwork from one cover: a clone fitted into 190x190 and a 512-wide
 * background clone that is box-blurred and overlaid, both made once in the constructor. GetTiled
 * stacks copies of that background down a new 3-channel bitmap of the requested height, and
 * Dispose frees both owned bitmaps.
 */
using System;
using System.Diagnostics;
using Base;
using Meltelio;

namespace Zalsabex.Sharing
{
    public class AlbumSharingImages : SharingImages, IDisposable
    {
        public readonly Bitmap Cover;

        readonly Bitmap _background;

        const int _width = 512;
        const int _coversize = 190;

        public AlbumSharingImages(Bitmap cover)
        {
            var sw = new Stopwatch();
            sw.Start();

            // Cover and _background are deep clones of the EnsureImage result, so the scaling and
            // blurring below leave the caller's bitmap untouched.
            cover = ImageGenerator.EnsureImage(cover);
            Cover = cover.DeepClone();
            Cover.EnsureXXX(true);
            Cover.ScaleFitBox(_coversize, _coversize);
            _background = cover.DeepClone();
            _background.EnsureXXX(true);
            _background.ScaleFillBox(_width, _width, true);

            _background.BoxBlur(20);
            _background.Overlay(0, 0, 0, 153, 0, 0, _width, _width);

            sw.Stop();
            Log.WriteDebug("[sharing] album images constructor, time: {0}", sw.ElapsedMilliseconds);
        }

        public unsafe Bitmap GetTiled(int height)
        {
            var sw = new Stopwatch();
            sw.Start();

            var flip = false;
            var composed = new Bitmap(_width, height, 3);
            // Tiles step by _background.Height. With a 512-row background and a height of 1200,
            // tiles start at y 0, 512 and 1024, and the last one is cropped to 176 rows.
            for (var y = 0; y < height; y += _background.Height)
            {
                // Every second tile is a FlipY copy. Each bg is a temporary that is disposed after
                // composing.
                var bg = flip ? new Bitmap(_background.Stride, _background.Width, _background.Height, _background.Channels, Meltelio.Utils.FlipY(_background.Buffer.Data, _background.Stride, _background.Height)) : _background.DeepClone();
                bg.Crop(0, 0, _width, Math.Min(height - y, _background.Height));
                composed.Compose(bg, 0, y, 255, true);
                bg.Dispose();
                flip = !flip;
            }

            sw.Stop();
            Log.WriteDebug("[sharing] get tiled, time: {0}", sw.ElapsedMilliseconds);

            return composed;
        }

        public void Dispose()
        {
            Cover.Dispose();
            _background.Dispose();
        }
    }
}
