/*
 * Holds one cover bitmap for sharing: the EnsureImage result is deep-cloned, passed through
 * EnsureXXX and fitted into a 105x105 box, and Dispose releases that clone.
 */
using System;
using System.Diagnostics;
using Base;
using Meltelio;

namespace Zalsabex.Sharing
{
    public class ArtistAlbumSharingImages : SharingImages, IDisposable
    {
        public readonly Bitmap Cover;

        const int _coversize = 105;

        public ArtistAlbumSharingImages(Bitmap cover)
        {
            cover = ImageGenerator.EnsureImage(cover);

            // Timing starts after EnsureImage, so the logged milliseconds cover only the cloning
            // and scaling.
            var sw = new Stopwatch();
            sw.Start();

            Cover = cover.DeepClone();
            Cover.EnsureXXX(true);
            Cover.ScaleFitBox(_coversize, _coversize);

            sw.Stop();
            Log.WriteDebug("[sharing] artist album images constructor, time: {0}", sw.ElapsedMilliseconds);
        }

        public void Dispose()
        {
            Cover.Dispose();
        }
    }
}
