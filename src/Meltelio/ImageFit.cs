/*
 * Scales a size by one shared factor so it fits inside a box, keeping its proportions.
 */
namespace Meltelio;

public static class ImageFit
{
    public static (int Width, int Height) FitBox(
        int width,
        int height,
        int boxWidth,
        int boxHeight)
    {
        // The tighter axis wins: 400x200 into 100x100 gives min(0.25, 0.5), so 100x50.
        var scale = Math.Min(
            (double)boxWidth / width,
            (double)boxHeight / height);

        return (
            (int)(width * scale),
            (int)(height * scale));
    }
}
