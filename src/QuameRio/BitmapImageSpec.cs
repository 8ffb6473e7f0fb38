/*
 * Wraps an in-memory bitmap as an image source. The base size is set from the larger of width and
 * height, and the spec holds its own ShallowClone of the bitmap. Load passes the raw pixel buffer
 * to ImageSpecUtil.FinishLoad as uncompressed RGB or RGBA, and its completion callback copies
 * HasAlpha onto the loaded image. Equality and hashing follow the held Bitmap reference.
 */
using System;
using System.IO;
using Meltelio;

namespace QuameRio
{
	public sealed class BitmapImageSpec : ImageSpec
	{
		public Bitmap Bitmap{ get; }

		public BitmapImageSpec (Bitmap bmp) :
			base (Math.Max (bmp.Width, bmp.Height))
		{
			this.Bitmap = bmp.ShallowClone ();
			// Only four-channel bitmaps start with alpha on, so a three-channel bitmap starts
			// false.
			HasAlpha = bmp.Channels == 4;
		}

		/// <summary>Whether the pixels carry alpha that shows; the loaded image is drawn opaque when not.</summary>
		public bool HasAlpha { get; set; }
		~BitmapImageSpec ()
		{
			Bitmap.Dispose ();
		}


		public override Stream GetImageStream (ImageLoadOptions opts = null)
		{
			return Bitmap.Buffer.GetStream ();
		}

		public override unsafe void GetImageData (Action<IntPtr, int> dataCb, ImageLoadOptions opts = null)
		{
			// The byte count is width times height times channels: a 100x50 RGBA bitmap gives
			// 20000.
			dataCb (new IntPtr ((void*)Bitmap.Buffer.Data), Bitmap.Width * Bitmap.Height * Bitmap.Channels);
		}

		public override unsafe void Load (IImageSpecHelper helper, Action<ImageSpecLoadResult> cb_result, ImageLoadOptions opts = null)
		{
			var data_size = Bitmap.Width * Bitmap.Height * Bitmap.Channels;
			// Any channel count other than 3 is labelled RGBA.
			var data_type = Bitmap.Channels == 3 ? TextureDataEncoding.ENCODED_UNCOMPRESSED_RGB : TextureDataEncoding.ENCODED_UNCOMPRESSED_RGBA;
			// Retain keeps the buffer alive until the load callback releases it, even if
			// FinishLoad completes later.
			var buffer = Bitmap.Buffer.Retain ();
			ImageSpecUtil.FinishLoad (this, helper, Bitmap.Width, Bitmap.Height, new IntPtr((void*)buffer.Data), data_size, result => {
				buffer.Release ();
				if (result.Image != null)
					result.Image._hasalpha = HasAlpha;
				cb_result (result);
			}, data_type);
		}

		public override string ToString ()
		{
			return string.Format("BitmapImageSpec[base={0}]", base.ToString ());
		}

		public override int GetHashCode ()
		{
			return Bitmap.GetHashCode ();
		}

		public override bool Equals (object obj)
		{
			BitmapImageSpec other = obj as BitmapImageSpec;
			if (other == null)
				return false;

			return (object)other.Bitmap == (object)Bitmap;
		}
	}
}
