/*
 * Holds one cover bitmap for sharing: the EnsureImage result is deep-cloned, passed through
 * EnsureXXX and filled into a 144x77 box, and Dispose releases that clone.
 */
using System;
using System.Diagnostics;
using Base;
using Meltelio;

namespace Zalsabex.Sharing
{
    public class ArtistRelatedSharingImages : SharingImages, IDisposable
    {
        public readonly Bitmap Cover;

        const int _coverwidth = 144;
        const int _coverheight = 77;

        public ArtistRelatedSharingImages(Bitmap cover)
        {
            cover = ImageGenerator.EnsureImage(cover);

            var sw = new Stopwatch();
            sw.Start();

            Cover = cover.DeepClone();
            Cover.EnsureXXX(true);
            // This cover uses ScaleFillBox with its flag set, not the ScaleFitBox used by the
            // album cover classes.
            Cover.ScaleFillBox(_coverwidth, _coverheight, true);

            sw.Stop();
            Log.WriteDebug("[sharing] artist related images constructor, time: {0}", sw.ElapsedMilliseconds);
        }

        public void Dispose()
        {
            Cover.Dispose();
        }
    }
}
