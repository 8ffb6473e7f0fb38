using QuameRio;
using System;

namespace Zalsabex.Client.Models
{
    public static class EssentialsReflection
    {
        /// <summary>
        /// The hero deck's reflection blur at design size.
        /// </summary>
        public const double DesktopBlur = 10;

        /// <summary>
        /// The phone's reflection blur at design size.
        /// </summary>
        public const double PhoneBlur = 12;

        /// <summary>
        /// Box blur passes.
        /// </summary>
        public const int BlurPasses = 3;

        /// <summary>
        /// The reflection's row measured from the photo's top.
        /// </summary>
        public static double PhotoRow(double bandY, double photoHeight) => photoHeight - bandY;

        /// <summary>
        /// The box blur radius for the reflection: the design blur scaled to the prepared image's width, turned
        /// into the radius of a box that spreads as far over BlurPasses passes.
        /// </summary>
        public static int BlurRadius(
            EssentialsLayout layout, double scale, double photoWidth, double photoHeight, double pixelScale)
        {
            double natural = photoWidth * pixelScale;
            // Written as negations so NaN also falls back to a radius of 1.
            if (!(natural > 0) || !(scale > 0))
            {
                return 1;
            }
            var width = (int)Math.Round(natural);
            // The radius is scaled to the width the blur actually works at, not the raw pixel
            // width.
            var size = ImageBlur.PreparedSize(width, (int)Math.Round(Math.Max(0.0, photoHeight) * pixelScale));
            double device = size.Item1;
            // Photo-width units turned into pixels of the prepared image.
            double photo = (layout == EssentialsLayout.Phone ? PhoneBlur : DesktopBlur) * scale * device / photoWidth;
            // Solves r(r+1) = photo² / 3 for three box passes; a blur of 10 gives about 8.2,
            // rounded to 8.
            double x = (Math.Sqrt(1 + 12 * photo * photo / BlurPasses) - 1) / 2;
            // Never below 1, so the blur always runs with a box.
            return Math.Max(1, (int)Math.Round(x));
        }

        public static string Blur(
            EssentialsLayout layout, double scale, double photoWidth, double photoHeight, double pixelScale) =>
            $"blurbox:{BlurRadius(layout, scale, photoWidth, photoHeight, pixelScale)}x{BlurPasses}";
    }
}
