using System;
using System.IO;

namespace QuameRio
{
	/// <summary>
	/// Describes an image that can be loaded into a texture: where its bytes come from (the
	/// subclasses) and the texture size it is wanted at. The original size and features, where
	/// known, come from the server's image record.
	/// </summary>
	public abstract class ImageSpec
	{
		protected ImageSpec (int desired_texture_size)
		{
			DesiredTextureSize = desired_texture_size;
		}

		/// <summary>
		/// The larger side, in pixels, of the texture the image is loaded into.
		/// </summary>
		public int DesiredTextureSize { get; }

		public int? OriginalWidth { get; set; }
		public int? OriginalHeight { get; set; }
		public ImageFeatures OriginalFeatures { get; set; }

		/// <summary>
		/// Whether the loader keeps the loaded image for reuse once nothing references it; a one-off
		/// image (a web view snapshot) is disposed at once.
		/// </summary>
		public bool Cacheable { get; set; } = true;

		public abstract Stream GetImageStream (ImageLoadOptions opts = null);

		/// <summary>
		/// Hands the image bytes to dataCb; the pointer is valid only while dataCb runs.
		/// </summary>
		public abstract void GetImageData (Action<IntPtr, int> dataCb, ImageLoadOptions opts = null);

		public abstract void Load (IImageSpecHelper helper, Action<ImageSpecLoadResult> cb_result, ImageLoadOptions opts = null);

		public override string ToString ()
		{
			return string.Format("DesiredTextureSize={0},OriginalWidth={1},OriginalHeight={2}", DesiredTextureSize, OriginalWidth, OriginalHeight);
		}
	}
}
