using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Base;

namespace QuameRio
{
	/// <summary>
	/// The last step every image spec's Load shares: the data goes into a texture on the engine's
	/// device, and the texture comes back as a DynamicImage. cb_result runs on the thread Load was
	/// called on (the UI thread), with a null Image when the data could not be loaded.
	/// </summary>
	public static class ImageSpecUtil
	{
		/// <summary>
		/// Encoded (or, with another encoding, raw) image bytes; the texture is at most
		/// desired_texture_size on its larger side.
		/// </summary>
		public static void FinishLoad (ImageSpec spec, IImageSpecHelper helper, int desired_texture_size, byte[] data, int length, Action<ImageSpecLoadResult> cb_result, TextureDataEncoding encoding)
		{
			var pin = GCHandle.Alloc (data, GCHandleType.Pinned);
			FinishLoad (spec, helper, desired_texture_size, desired_texture_size, pin.AddrOfPinnedObject (), length, result => {
				pin.Free ();
				cb_result (result);
			}, encoding);
		}

		/// <summary>
		/// Image data at data (size bytes), which must stay valid until cb_result runs; raw pixel
		/// data is width x height.
		/// </summary>
		public static async void FinishLoad (ImageSpec spec, IImageSpecHelper helper, int width, int height, IntPtr data, int size, Action<ImageSpecLoadResult> cb_result, TextureDataEncoding encoding)
		{
			DeviceTexture texture = null;
			string error = null;
			try {
				texture = await helper.Engine.DeviceTarget.LoadImageIntoTexture (data, size, width, height, format: encoding);
			} catch (Exception e) {
				error = e.Message;
			}
			if (texture == null) {
				cb_result (new ImageSpecLoadResult { ErrorMessage = error ?? $"could not load {spec} into a texture" });
				return;
			}
			var memsize = texture is OpenGlTexture gt ? gt.MemorySize : texture.Width * texture.Height * 4;
			var image = new DynamicImage (spec, texture, 0, 0, texture.ContentUvWidth, texture.ContentUvHeight, memsize,
				texture.ContentWidth, texture.ContentHeight,
				spec.OriginalWidth ?? texture.ContentWidth, spec.OriginalHeight ?? texture.ContentHeight,
				!texture.ContentIsOpaque);
			cb_result (new ImageSpecLoadResult { Image = image });
		}
	}
}
