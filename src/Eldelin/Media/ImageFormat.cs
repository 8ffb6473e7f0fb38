/*
 * Image formats numbered from zero: Png, Jpeg, Gif, Bmp, Tiff.
 */
namespace Eldelin.Media
{
    public enum ImageFormat
    {
        Png      = 0,
        Jpeg     = 1,
        Gif      = 2,
        Bmp      = 3,
        Tiff     = 4,
   }
}
