/*
 * Blur pipeline steps that change a bitmap in place. Prepare scales it to ImageBlur.PreparedSize
 * and drops alpha, Blur applies repeated box passes, and ForUpload restores four channels.
 */
using Meltelio;

namespace QuameRio
{
	public static class ImageBlurSteps
	{
		public static void Prepare (Bitmap bmp)
		{
			var (newWidth, newHeight) = ImageBlur.PreparedSize (bmp.Width, bmp.Height);

			if (newWidth != bmp.Width || newHeight != bmp.Height) {
				bmp.Scale (newWidth, newHeight);
			}

			if (bmp.Channels == 4) {
				bmp.ConvertRGBAToRGB (premultiply: false);
			}
		}

		public static void Blur (Bitmap bmp, int radius, int count)
		{
			// A count of zero or less runs no passes.
			while (count-- > 0) {
				bmp.BoxBlur (radius);
			}
		}

		public static void ForUpload (Bitmap bmp)
		{
			bmp.ConvertRGBToRGBA ();
		}
	}
}
