/*
 * Draws overlays onto a Bitmap in place: a small logo at the bottom right, a generated speech
 * bubble near the horizontal center, and a left-to-right row of genre bubbles. Each overlay is
 * disposed after composing.
 */
using System.Collections.Generic;
using System;
using Meltelio;
using Caltevia;


namespace Zalsabex.Sharing
{
    static class ExtensionMethods
    {
        public static void AddLogo(this Bitmap image)
        {
            using(var small_logo = Bitmap.FromFile( AppEnvironment.PathForResource("zalsabex_logo_small.png", false), int.MaxValue, int.MaxValue ))
            {
                // Leaves a 10-pixel margin, so a 400x300 image with a 50x20 logo draws it at (340,
                // 270).
                image.Compose(small_logo, image.Width - (small_logo.Width + 10), image.Height - (small_logo.Height + 10), 0xff, false);
            }
        }

        public static void AddSpeechBubble(this Bitmap image, string quote, string name, int maxwidth, int maxheight, int y)
        {
            int speechbubble_y;
            using(var speechbubble = ImageGenerator.GenSpeechBubble( quote, name, maxwidth, out speechbubble_y ))
            {
                // Centers the bubble horizontally, then shifts it left by the offset
                // GenSpeechBubble returns.
                image.Compose(speechbubble, (image.Width - speechbubble.Width) / 2 - speechbubble_y, y, 0xff, false);
            }
        }

        public static void AddGenreBubbles(this Bitmap image, IList<string> genres, int x, int y, int right_pad, int spacing, int min_size)
        {
            // Starting at -spacing puts the first bubble at x with no leading gap.
            int gx = - spacing;
            foreach(var genre in genres)
            {
                gx += spacing;
                using(var genre_image = ImageGenerator.GenGenreBubble( genre, image.Width - (gx + x + right_pad)))
                {
                    image.Compose( genre_image, x + gx, y, 0xff );
                    gx += genre_image.Width;
                    // Stops once the remaining width falls below min_size, so later genres are
                    // skipped.
                    if(image.Width - (gx + x + right_pad) < min_size )
                        break;
                }
            }
        }
    }
}
