/*
 * Exposes a fixed set of image properties for a GenericImage, each a static function taking the
 * image as its first argument.
 */
using QuameRio;

namespace Zalsabex.Client.Models
{
    [Zendazo.Extension(typeof(Zalsabex.Client.Models.GenericImage))]
    public static class brooexposure_GenericImage
    {
        public static ImageSpec property_get_image(Zalsabex.Client.Models.GenericImage o)
        {
            return o.GetImageSpec();
        }

        /// <summary>
        /// Width, height and scale factor are not used; the result is the same spec that
        /// property_get_image returns.
        /// </summary>
        public static ImageSpec method_get_spec(Zalsabex.Client.Models.GenericImage o, float width, float height, float scaleFactor)
        {
            return o.GetImageSpec();
        }

        /// <summary>
        /// Likewise ignores the aspect and size arguments.
        /// </summary>
        public static ImageSpec method_get_spec_aspect(Zalsabex.Client.Models.GenericImage o, string aspect, float width, float height, float scaleFactor)
        {
            return o.GetImageSpec();
        }

        /// <summary>
        /// A non-null image always reports 512 by 512 with aspect ratio 1.0; null gives null for
        /// each.
        /// </summary>
        public static int? property_get_width(Zalsabex.Client.Models.GenericImage o)
        {
            if (o != null)
            {
                return 512;
            }
            return null;
        }

        public static int? property_get_height(Zalsabex.Client.Models.GenericImage o)
        {
            if (o != null)
            {
                return 512;
            }
            return null;
        }

        public static double? property_get_aspect_ratio(Zalsabex.Client.Models.GenericImage o)
        {
            if (o != null)
            {
                return 1.0;
            }
            return null;
        }

        /// <summary>
        /// Returns true even when the image is null.
        /// </summary>
        public static bool property_get_is_generic(Zalsabex.Client.Models.GenericImage o)
        {
            return true;
        }

        /// <summary>
        /// Format is the fixed string "Jpeg" for any non-null image.
        /// </summary>
        public static string property_get_format(Zalsabex.Client.Models.GenericImage o)
        {
            if (o == null)
            {
                return null;
            }
            return "Jpeg";
        }
    }
}
