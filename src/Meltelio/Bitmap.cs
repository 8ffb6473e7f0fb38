using System;
using System.Collections.Generic;
using System.Xml.Schema;
using Meltelio;
using System.Runtime.InteropServices;
using System.Reflection.Metadata.Ecma335;

namespace Meltelio
{
	/**
		Represents a image as a 1(greyscale), 3(rgb), or 4(rgba) channel, 8 bits per channel (or 8 bits
		for greyscale) Stored as row major data with lengths:
		channels(1,3,4) * width(any) * height(any)
		There is no padding between rows, the stride == width * channels, always
		Cloning a bitmap will share it's buffer
		No unnecessary conversions are done, ex convert RGB to XXXA, will only convert when actions
		require it to be so, while requiring the minimal number of memory allocs and reads/writes
	*///
	public class Bitmap : IDisposable
	{
		/// <summary>
		/// Reference held through the Buffer setter; assign through Buffer rather than here so the
		/// retain/release counts stay balanced.
		/// </summary>
		private MemoryBuffer _buffer;

		/// <summary>
		/// Size before any Crop or Scale. Decoders may set it apart from Width when an advisory max
		/// size shrinks the decode.
		/// </summary>
		public int OriginalWidth { get; private set; }
		public int OriginalHeight { get; private set; }

		public void Dispose ()
		{
			// Going through the setter releases this bitmap's reference. The memory is shared with
			// shallow clones and stays alive while they hold it.
			Buffer = null;
		}

		/// <summary>
		/// Width in pixels
		/// </summary>
		/// <value>The width.</value>
		public int Width { get; private set; }
		/// <summary>
		/// Height in pixels
		/// </summary>
		/// <value>The height.</value>
		public int Height { get; private set; }
		/// <summary>
		/// Image stride/pitch, aka bytes per row, including padding OPTIONAL
		/// </summary>
		/// <value>The stride.</value>
		public int Stride { get; private set; }
		/// <summary>
		/// How many channels exist?
		/// 1: Greyscale, 3: RGB, 4: RGBA
		/// </summary>
		public int Channels { get; private set; }
		/// <summary>
		/// A reference counted 1 dimensional array of data (1 byte per value) where:
		/// position = (Stride * CurrentRowIndex) + (Channels * CurrentColumnIndex) + ChannelIndex
		/// CurrentRowIndex is in the range of [0-Height-1]
		/// CurrentColumnIndex is in the range of [0-Width-1]
		/// ChannelIndex is 0,1,2,3 for Greyscale,R,G,B,A
		/// </summary>
		/// <value>The data.</value>
		public MemoryBuffer Buffer {
			// Returns the shared buffer without taking a reference; callers that keep it must
			// Retain it themselves.
			get {
				return _buffer;
			}
			private set {
				// Reassigning the current buffer must be a no-op. Releasing first could free it
				// before the retain runs.
				if (value == _buffer) {
					return;
				}

				if (_buffer != null) {
					// Drops only this bitmap's reference. Other bitmaps sharing the buffer keep it
					// alive.
					_buffer.Release ();
				}

				_buffer = value;

				if (_buffer != null) {
					// Every buffer stored here gets one retain, which is balanced by the release
					// above or in Dispose.
					_buffer.Retain ();
				}
			}
		}

		/// <summary>
		/// Wraps a buffer and qualifies it as a bitmap
		/// </summary>
		/// <returns>The <see cref="Bitmap"/>.</returns>
		/// <param name="stride">Stride.</param>
		/// <param name="width">Width.</param>
		/// <param name="height">Height.</param>
		/// <param name="channels">Channels.</param>
		/// <param name="buf">Buffer.</param>
		public Bitmap (int stride, int width, int height, int channels, MemoryBuffer buf)
		{
			// Nothing here checks that stride, height and channels agree with the buffer length;
			// callers must pass a buffer of at least stride * height bytes.
			Stride = stride;
			OriginalWidth = Width = width;
			OriginalHeight = Height = height;
			Channels = channels;
			Buffer = buf;
		}

		/// <summary>
		/// Allocs a bitmap
		/// </summary>
		/// <param name="stride">Stride.</param>
		/// <param name="width">Width.</param>
		/// <param name="height">Height.</param>
		/// <param name="channels">Channels.</param>
		public Bitmap (int stride, int width, int height, int channels)
			: this (stride, width, height, channels, null)
		{
			// checked makes an oversized stride * height throw OverflowException instead of
			// wrapping to a small allocation.
			Buffer = new MemoryBuffer (checked (stride * height));
			// The setter took its own reference, so this balances the one held since creation and
			// leaves the bitmap as the remaining holder.
			Buffer.Release ();
		}

		/// <summary>
		/// Allocs a bitmap (with an implicit stride)
		/// </summary>
		/// <param name="width">Width.</param>
		/// <param name="height">Height.</param>
		/// <param name="channels">Channels.</param>
		public Bitmap (int width, int height, int channels)
			: this (width * channels, width, height, channels)
		{
		}

		/// <summary>
		/// Clone this image, creating a new Bitmap that shares the underlying data
		/// </summary>
		/// <returns>The clone.</returns>
		public Bitmap ShallowClone ()
		{
			// The setter retains the same buffer, so pixel writes through either bitmap show in
			// both.
			return new Bitmap (Stride, Width, Height, Channels, Buffer) {
				OriginalWidth = OriginalWidth, 
				OriginalHeight = OriginalHeight
			};
		}

		/// <summary>
		/// Clone this image, creating a new Bitmap with its own copy of the underlying data
		/// </summary>
		/// <returns>The clone.</returns>
		public Bitmap DeepClone ()
		{
			// The copy starts with a reference owned by this method.
			var newbuffer = Buffer.Copy ();
			try {
				var bmp = new Bitmap (Stride, Width, Height, Channels, newbuffer) {
					OriginalWidth = OriginalWidth, 
					OriginalHeight = OriginalHeight
				};
				return bmp;
			} finally {
				// Runs after the new bitmap has retained the copy, so the copy survives with the
				// bitmap as its holder. If construction throws, the copy is freed.
				newbuffer.Release ();
			}
		}

		/// <summary>
		/// Changes the way this image is stored in memory by reflecting it along the X axis
		/// This is a completely memory-bandwidth-bound and memory-footprint free operation
		/// </summary>
		public unsafe void InplaceFlipX ()
		{
			// Works for any channel count, since each pixel swaps Channels bytes at a time.
			var data = Buffer.Data;
			for (int y = 0; y < Height; y++) {
				// Runs to Width / 2 so each pair is swapped once; the middle column of an odd
				// width stays put. For example, Width 5 swaps columns 0 with 4 and 1 with 3,
				// leaving 2.
				for (int x = 0; x < Width / 2; x++) {
					int mirroredX = Width - 1 - x;
					byte* row_ptr_1 = data + y * Stride + x * Channels;
					byte* row_ptr_2 = data + y * Stride + mirroredX * Channels;
					for (int c = 0; c < Channels; c++) {
						byte temp = row_ptr_1 [c];
						row_ptr_1 [c] = row_ptr_2 [c];
						row_ptr_2 [c] = temp;
					}
				}
			}
		}

		/// <summary>
		/// Changes the way this image is stored in memory by reflecting it along the Y axis
		/// This is a completely memory-bandwidth-bound and memory-footprint free operation
		/// </summary>
		public unsafe void InplaceFlipY ()
		{
			byte* start = Buffer.Data;
			// Points at the last row. The pointers walk toward each other, and for an odd Height
			// the middle row is never touched.
			byte* end = Buffer.Data + (Height - 1) * Stride;
			for (int y = 0; y < Height / 2; y++) {
				// Only Width * Channels bytes per row are swapped, so any bytes past that within
				// the stride are left alone.
				for (int i = 0; i < Width * Channels; i++) {
					byte temp = start [i];
					start [i] = end [i];
					end [i] = temp;
				}
				start += Stride;
				end -= Stride;
			}
		}

		/// <summary>
		/// Inplace applies (destructively - write only transformation) the mask to the other image
		/// </summary>
		/// <param name="orig">Original.</param>
		/// <param name="mask">Mask.</param>
		public static unsafe Bitmap ApplyMask (Bitmap orig, Bitmap mask)
		{
			byte* orig_row_ptr = orig.Buffer.Data;
			byte* mask_row_ptr = mask.Buffer.Data;

			for (int y = 0; y < orig.Height; y++) {
				for (int x = 0; x < orig.Width; x++) {
					// Both images are addressed as 4 bytes per pixel. Both must be RGBA and the
					// mask at least as large as orig.
					int xx = y * orig.Stride + x * 4;
					int mm = y * mask.Stride + x * 4;
					byte r = mask_row_ptr [mm + 3];
					// Only fully transparent mask pixels write; every other pixel keeps its alpha.
					if (r == 0)
						orig_row_ptr [xx + 3] = r;
				}
			}

			return orig;
		}

		/// <summary>
		/// Loads a image from a file into a Image
		/// </summary>
		/// <param name="path">The path on the local filesystem to the image file to be loaded</param>
		/// <param name="advisory_max_w">optional advisory maximum width. this may load the image at a smaller size than it actually is in pixels. yes, really!</param>
		/// <param name="advisory_max_h">optional advisory maximum height. same warnings as above apply</param>
		/// <returns>A image</returns>
		public static unsafe Bitmap? FromFile (string path,
		        int advisory_max_w = int.MaxValue,
		        int advisory_max_h = int.MaxValue)
		{
			// Stays null when decoding throws, so the method returns null after logging instead of
			// propagating.
			Bitmap? decoded = null;
			try {
				// The using block releases the mapping once decoding has copied the pixels into
				// the new bitmap.
				using (var mapped = Base.Utils.MappedFileCache.AcquireMappedFile (path)) {
					decoded = __FromData (mapped.Bytes, (int)mapped.Size, advisory_max_w, advisory_max_h);
				}
			} catch (Exception ex) {
				Base.Log.WriteError ($"Bitmap.FromFile exception: {ex}");
			}

			return decoded;
		}

		/// <summary>
		/// Loads a image from a stream into a Image
		/// </summary>
		/// <param name="stream">The stream holding the encoded image to be loaded</param>
		/// <param name="advisory_max_w">optional advisory maximum width. this may load the image at a smaller size than it actually is in pixels.</param>
		/// <param name="advisory_max_h">optional advisory maximum height. same warnings as above apply</param>
		/// <returns>A image</returns>
		public static Bitmap FromStream (System.IO.Stream stream, int advisory_max_w = int.MaxValue, int advisory_max_h = int.MaxValue)
		{
			// Reads the whole stream into memory before decoding; the finally releases that copy
			// whether or not decoding succeeds.
			var buffer = Base.ByteBuffer.FromStream (stream);
			try {
				return __FromData (buffer.Data, buffer.Length, advisory_max_w, advisory_max_h);
			} finally {
				buffer.Release ();
			}
		}

		/// <summary>
		/// Loads a image from a array of bytes into a Image
		/// </summary>
		/// <param name="buf">The bytes of the encoded image to be loaded</param>
		/// <param name="advisory_max_w">optional advisory maximum width. this may load the image at a smaller size than it actually is in pixels.</param>
		/// <param name="advisory_max_h">optional advisory maximum height. same warnings as above apply</param>
		/// <returns>A image</returns>
		public static unsafe Bitmap FromBytes (byte[] buf,
		        int advisory_max_w = int.MaxValue,
		        int advisory_max_h = int.MaxValue)
		{
			return __FromData (buf, buf.Length, advisory_max_w, advisory_max_h);
		}

		/// <summary>
		/// Loads a image from a array of bytes into a Image
		/// </summary>
		/// <param name="buf">The bytes of the encoded image to be loaded</param>
		/// <param name="len">How many bytes of buf hold the encoded image</param>
		/// <param name="advisory_max_w">optional advisory maximum width. this may load the image at a smaller size than it actually is in pixels.</param>
		/// <param name="advisory_max_h">optional advisory maximum height. same warnings as above apply</param>
		/// <returns>A image</returns>
		public static unsafe Bitmap FromBytes (byte[] buf, int len,
		        int advisory_max_w = int.MaxValue,
		        int advisory_max_h = int.MaxValue)
		{
			return __FromData (buf, len, advisory_max_w, advisory_max_h);
		}

		/// <summary>
		/// Loads a image from a Base.ByteBuffer into a Image
		/// </summary>
		/// <param name="buf">The buffer holding the encoded image to be loaded</param>
		/// <param name="advisory_max_w">optional advisory maximum width. this may load the image at a smaller size than it actually is in pixels.</param>
		/// <param name="advisory_max_h">optional advisory maximum height. same warnings as above apply</param>
		/// <returns>A image</returns>
		public static unsafe Bitmap FromByteBuffer (Base.ByteBuffer buf,
		        int advisory_max_w = int.MaxValue,
		        int advisory_max_h = int.MaxValue)
		{
			return __FromData (buf.Data, buf.Length, advisory_max_w, advisory_max_h);
		}

		/// <summary>
		/// Decodes an encoded image into an a allocated buffer
		/// </summary>
		/// <param name="dataPtr">Pointer to the bytes of the encoded image</param>
		/// <param name="data_length">Length of the encoded data</param>
		/// <param name="allocFunc">Buffer allocation function: params (w, h, original_w, original_h, channels, opaque) -> ptr to buffer to fill</param>
		/// <param name="advisory_max_w">Advisory max w</param>
		/// <param name="advisory_max_h">Advisory max h</param>
		/// <param name="preferRGBA">use RGBA instead of RGB for opaque images</param>
		public static unsafe void DecodeData (IntPtr dataPtr,
		        int data_length,
		        Func<int, int, int, int, int, bool, IntPtr> allocFunc,
		        int advisory_max_w = int.MaxValue,
		        int advisory_max_h = int.MaxValue,
		        bool preferRGBA = false)
		{
			// The caller owns dataPtr and must keep it valid for data_length bytes until this
			// returns.
			__DecodeData ((byte*)dataPtr.ToPointer (), data_length, advisory_max_w, advisory_max_h, preferRGBA, allocFunc);
		}

		/// <summary>
		/// Writes the image to the specified destination location in the specified format.  Note: this
		/// aliases the buffer, so it's effectively free.
		/// </summary>
		/// <returns>The bitmap in the layout that was written</returns>
		/// <param name="file">Where to write the file</param>
		/// <param name="format">What format to use to write it</param>
		public Bitmap Save (string file, ImageFormat format)
		{
			using (var fs = System.IO.File.OpenWrite (file)) {
				// File.OpenWrite does not truncate, so without this an older, longer file would
				// keep trailing bytes.
				fs.SetLength (0);
				return Save (fs, format);
			}
		}

		/// <summary>
		/// Writes the image to the specified destination stream in the specified format (PNG when none is given).  Note: this
		/// aliases the buffer, so it's effectively free.
		/// </summary>
		/// <returns>The bitmap in the layout that was written</returns>
		/// <param name="output">Where to write the image</param>
		/// <param name="format">What format to use to write it</param>
		public unsafe Bitmap Save (System.IO.Stream output, ImageFormat format = ImageFormat.Png)
		{
			// Format conversions are done on a shallow clone so this bitmap keeps its layout. The
			// clone is returned so callers can see the layout that was written.
			var temp_bmp = this.ShallowClone ();
			if (format == ImageFormat.Jpeg) {
				// JPEG takes only 3 channels, so alpha is dropped without premultiplying and
				// greyscale is widened.
				if (temp_bmp.Channels == 4)
					temp_bmp.ConvertRGBAToRGB (false);
				if (temp_bmp.Channels == 1)
					temp_bmp.ConvertGreyscaleToRGB ();
				if (temp_bmp.Channels != 3)
					throw new Exception (string.Format ("can not save {0} channel bitmap to jpeg (must be 3)", temp_bmp.Channels));

				JpegEncoder.Encode (temp_bmp.Buffer.Data, temp_bmp.Stride, temp_bmp.Width, temp_bmp.Height,
				    temp_bmp.Channels, true, output);
			} else if (format == ImageFormat.Png) {
				if (temp_bmp.Channels == 1)
					temp_bmp.ConvertGreyscaleToRGB ();
				if (temp_bmp.Channels != 3 && temp_bmp.Channels != 4)
					throw new Exception (string.Format ("can not save {0} channel bitmap to png (must be 3 or 4)", temp_bmp.Channels));

				byte* encout;
				int encout_length;
				// The argument 9 is passed as the encoder's level setting.
				if (PNG.EncodeData (temp_bmp.Buffer.Data, temp_bmp.Stride, temp_bmp.Width, temp_bmp.Height,
				    temp_bmp.Channels, 9, out encout, out encout_length) != 0) {
					throw new Exception ("failed to save PNG");
				}
				// Copies out of native memory before it is freed below. If CopyTo throws, the
				// native buffer is not freed.
				var outstream = new System.IO.UnmanagedMemoryStream (encout, encout_length);
				outstream.CopyTo (output);
				PNG.FreeEncodeData (encout);
			} else if (format == ImageFormat.BrooRaw) {
				// BrooRaw output is always 4 channels; 16 is passed as the byte count reserved
				// ahead of the pixels for the header written next.
				if (Channels == 3) {
					var rgbadata = Utils.ConvertRGBToRGBA (Buffer.Data, Stride, Width, Height, 16);
					Utils.WriteZendazoRawHeader (rgbadata.Data, Width, Height);
					rgbadata.CopyTo (output);
					rgbadata.Release ();
				} else if (Channels == 4) {
					var rgbadata = Utils.ConvertRGBAToRGBA (Buffer.Data, Stride, Width, Height, 16);
					Utils.WriteZendazoRawHeader (rgbadata.Data, Width, Height);
					rgbadata.CopyTo (output);
					rgbadata.Release ();
				} else if (Channels == 1) {
					var rgbadata = Utils.ConvertGreyscaleToRGBA (Buffer.Data, Stride, Width, Height, 16);
					Utils.WriteZendazoRawHeader (rgbadata.Data, Width, Height);
					rgbadata.CopyTo (output);
					rgbadata.Release ();
				} else {
					throw new Exception (string.Format ("can not save {0} channel bitmap to DDS (must be 1 or 3)", Channels));
				}
			} else if (format == ImageFormat.Dxt1) {
				MemoryBuffer bgrdata;
				if (Channels == 3) {
					bgrdata = Utils.ConvertRGBToBGR (Buffer.Data, Stride, Width, Height, 0);
				} else if (Channels == 1) {
					bgrdata = Utils.ConvertGreyscaleToBGR (Buffer.Data, Stride, Width, Height, 0);
				} else {
					throw new Exception (string.Format ("can not save {0}channel bitmap to DDS (must be 1 or 3)", Channels));
				}
				int outlength;
				// First call passes a null destination to get the needed output length; the second
				// call fills a buffer of that size.
				NativeUtils.save_image_as_DXT1 (null, out outlength, 3 * temp_bmp.Width, temp_bmp.Width, temp_bmp.Height,
				                            temp_bmp.OriginalWidth, temp_bmp.OriginalHeight, 3, bgrdata.Data);

				var outbuffer = new MemoryBuffer (outlength);
				NativeUtils.save_image_as_DXT1 (outbuffer.Data, out outlength, 3 * temp_bmp.Width, temp_bmp.Width, temp_bmp.Height,
				                            temp_bmp.OriginalWidth, temp_bmp.OriginalHeight, 3, bgrdata.Data);

				outbuffer.CopyTo (output);
				outbuffer.Release ();
				bgrdata.Release ();
			} else if (format == ImageFormat.Bmp) {
				// 54 is the 14-byte file header plus the 40-byte info header.
				int headersize = 54;
				// Always 4 bytes per pixel, because every channel layout below is widened to BGRA.
				// For example, 10x10 gives 400 data bytes and a 454-byte file.
				int datasize = Width * Height * 4;
				int totalsize = headersize + datasize;

				// Create the file
				byte[] diskbuf = new byte[54];
				diskbuf [0] = (byte)'B';
				diskbuf [1] = (byte)'M';
				// Bitmap file size
				diskbuf [2] = (byte)((totalsize >> 0) & 0xff);
				diskbuf [3] = (byte)((totalsize >> 8) & 0xff);
				diskbuf [4] = (byte)((totalsize >> 16) & 0xff);
				diskbuf [5] = (byte)((totalsize >> 24) & 0xff);
				diskbuf [6] = 0;
				diskbuf [7] = 0;
				diskbuf [8] = 0;
				diskbuf [9] = 0;
				// Offset to start of pixel data
				diskbuf [0xa] = (byte)((headersize >> 0) & 0xff);
				diskbuf [0xb] = (byte)((headersize >> 8) & 0xff);
				diskbuf [0xc] = (byte)((headersize >> 16) & 0xff);
				diskbuf [0xd] = (byte)((headersize >> 24) & 0xff);

				// Bitmap info header
				// Header Size
				diskbuf [0xe] = 40;
				diskbuf [0xf] = 0;
				diskbuf [0x10] = 0;
				diskbuf [0x11] = 0;
				// Bitmap width
				diskbuf [0x12] = (byte)((Width >> 0) & 0xff);
				diskbuf [0x13] = (byte)((Width >> 8) & 0xff);
				diskbuf [0x14] = (byte)((Width >> 16) & 0xff);
				diskbuf [0x15] = (byte)((Width >> 24) & 0xff);
				// Bitmap height
				diskbuf [0x16] = (byte)((Height >> 0) & 0xff);
				diskbuf [0x17] = (byte)((Height >> 8) & 0xff);
				diskbuf [0x18] = (byte)((Height >> 16) & 0xff);
				diskbuf [0x19] = (byte)((Height >> 24) & 0xff);
				// number of color planes
				diskbuf [0x1a] = 1;
				diskbuf [0x1b] = 0;
				// bpp
				diskbuf [0x1c] = 32;
				diskbuf [0x1d] = 0;
				// Compression (none[0])
				diskbuf [0x1e] = 0;
				diskbuf [0x1f] = 0;
				diskbuf [0x20] = 0;
				diskbuf [0x21] = 0;
				// Bitmap datasize
				diskbuf [0x22] = (byte)((datasize >> 0) & 0xff);
				diskbuf [0x23] = (byte)((datasize >> 8) & 0xff);
				diskbuf [0x24] = (byte)((datasize >> 16) & 0xff);
				diskbuf [0x25] = (byte)((datasize >> 24) & 0xff);
				// Horizontal resolution (pixel per meter)
				// (2835 == 72dpi (dots per inch))
				diskbuf [0x26] = 0x12;
				diskbuf [0x27] = 0x0B;
				diskbuf [0x28] = 0;
				diskbuf [0x29] = 0;
				// Vertical resolution
				diskbuf [0x2a] = 0x12;
				diskbuf [0x2b] = 0x0B;
				diskbuf [0x2c] = 0;
				diskbuf [0x2d] = 0;
				// Colors in palette
				diskbuf [0x2e] = 0;
				diskbuf [0x2f] = 0;
				diskbuf [0x30] = 0;
				diskbuf [0x31] = 0;
				// Important colors
				diskbuf [0x32] = 0;
				diskbuf [0x33] = 0;
				diskbuf [0x34] = 0;
				diskbuf [0x35] = 0;

				output.Write (diskbuf, 0, 54);

				if (Channels == 4) {
					var bgradata = Utils.ConvertRGBAToBGRA (Buffer.Data, Stride, Width, Height, 0);
					// BMP stores rows bottom-up when the height is positive, so the rows are
					// reversed before writing.
					var flippedbgradata = Utils.FlipY (bgradata.Data, Width * 4, Height);
					flippedbgradata.CopyTo (output);
					bgradata.Release ();
					flippedbgradata.Release ();
				} else if (Channels == 3) {
					var bgradata = Utils.ConvertRGBToBGRA (Buffer.Data, Stride, Width, Height, 0);
					var flippedbgradata = Utils.FlipY (bgradata.Data, Width * 4, Height);
					flippedbgradata.CopyTo (output);
					bgradata.Release ();
					flippedbgradata.Release ();
				} else if (Channels == 1) {
					var bgradata = Utils.ConvertGreyscaleToBGRA (Buffer.Data, Stride, Width, Height, 0);
					var flippedbgradata = Utils.FlipY (bgradata.Data, Width * 4, Height);
					flippedbgradata.CopyTo (output);
					bgradata.Release ();
					flippedbgradata.Release ();
				} else {
					throw new Exception (string.Format ("can not save {0}channel bitmap to BMP (must be 1,3,4)", Channels));
				}
			} else {
				throw new Exception ("can not save to ImageFormat " + format);
			}
			// For JPEG and PNG this may be a converted clone; for the other formats it keeps this
			// bitmap's layout.
			return temp_bmp;
		}

		/// <summary>
		/// Converts premultiplied or straight alpha RGBA to RGB.
		/// If the image is premultiplied, we simply discard the alpha channel.
		/// If the image has straight alpha, we multiply RGB against A before discarding A.
		/// </summary>
		/// <param name="premultiply">True for straight alpha</param>
		public unsafe void ConvertRGBAToRGB (bool premultiply)
		{
			if (Channels != 4) {
				throw new Exception (string.Format ("can not convert {0}channel bitmap from RGBA to RGB (must be 4)", Channels));
			}

			// The new buffer is retained by the setter, and the old one is released there. The
			// Release below drops the creating reference from the conversion call.
			Buffer = Utils.ConvertRGBAToRGB (premultiply, Buffer.Data, Stride, Width, Height, 0);
			// The converted buffer is tightly packed, so any old padding is gone.
			Stride = Width * 3;
			Channels = 3;
			Buffer.Release ();
		}

		/// <summary>
		/// Converts premultiplied or straight alpha RGBA to BGR.
		/// If the image is premultiplied, we simply discard the alpha channel.
		/// If the image has straight alpha, we multiply RGB against A before discarding A.
		/// </summary>
		/// <param name="premultiply">True for straight alpha</param>
		public unsafe void ConvertRGBAToBGR (bool premultiply)
		{
			if (Channels != 4) {
				throw new Exception (string.Format ("can not convert {0}channel bitmap from RGBA to BGR (must be 4)", Channels));
			}

			Buffer = Utils.ConvertRGBAToBGR (premultiply, Buffer.Data, Stride, Width, Height, 0);
			Stride = Width * 3;
			Channels = 3;
			Buffer.Release ();
		}

		/// <summary>
		/// Converts RGBA to BGRA in place by swapping the R and B channels of every pixel
		/// </summary>
		public unsafe void ConvertRGBAToBGRA ()
		{
			if (Channels != 4) {
				throw new Exception (string.Format ("can not convert {0}channel bitmap from RGBA to BGRA (must be 4)", Channels));
			}

			// Swaps in place, so shallow clones sharing this buffer see the change too.
			Utils.InplaceConvertRGBAToBGRA (Buffer.Data, Stride, Width, Height);
		}

		/// <summary>
		/// Converts RGB by allocating a new buffer that is wide enough to store RGB + Alpha and copying the data from one to the other, then filling in the alpha channel
		/// </summary>
		public unsafe void ConvertRGBToRGBA ()
		{
			if (Channels != 3) {
				throw new Exception (string.Format ("can not convert {0}channel bitmap from RGB to RGBA (must be 3)", Channels));
			}

			// Allocates rather than widening in place; shallow clones keep the old RGB buffer.
			Buffer = Utils.ConvertRGBToRGBA (Buffer.Data, Stride, Width, Height, 0);
			Stride = Width * 4;
			Channels = 4;
			Buffer.Release ();
		}

		/// <summary>
		/// Converts 3 channel RGB to 4 channel RGBA, with B in the low byte (default is R)
		/// </summary>
		public unsafe void ConvertRGBToBGRA ()
		{
			if (Channels != 3) {
				throw new Exception (string.Format ("can not convert {0}channel bitmap from RGB to BGRA (must be 3)", Channels));
			}

			Buffer = Utils.ConvertRGBToBGRA (Buffer.Data, Stride, Width, Height, 0);
			Stride = Width * 4;
			Channels = 4;
			Buffer.Release ();
		}

		/// <summary>
		/// Converts 3 channel RGB to 3 channel BGR, with B in the low byte (default is R)
		/// </summary>
		public unsafe void ConvertRGBToBGR ()
		{
			if (Channels != 3) {
				throw new Exception (string.Format ("can not convert {0}channel bitmap from RGB to BGR (must be 3)", Channels));
			}

			Buffer = Utils.ConvertRGBToBGR (Buffer.Data, Stride, Width, Height, 0);
			Stride = Width * 3;
			Channels = 3;
			Buffer.Release ();
		}

		/// <summary>
		/// Converts Greyscale to 3 channel RGB by allocing a new 3 channel buffer and copying the greyscale across the 3 channels
		/// </summary>
		public unsafe void ConvertGreyscaleToRGB ()
		{
			if (Channels != 1) {
				throw new Exception (string.Format ("can not convert {0}channel bitmap from Greyscale to RGB (must be 1)", Channels));
			}

			Buffer = Utils.ConvertGreyscaleToRGB (Buffer.Data, Stride, Width, Height, 0);
			Stride = Width * 3;
			Channels = 3;
			Buffer.Release ();
		}

		/// <summary>
		/// Converts Greyscale to 3 channel BGR by allocing a new 3 channel buffer and copying the greyscale across the 3 channels
		/// </summary>
		public unsafe void ConvertGreyscaleToBGR ()
		{
			if (Channels != 1) {
				throw new Exception (string.Format ("can not convert {0}channel bitmap from Greyscale to BGR (must be 1)", Channels));
			}

			Buffer = Utils.ConvertGreyscaleToBGR (Buffer.Data, Stride, Width, Height, 0);
			Stride = Width * 3;
			Channels = 3;
			Buffer.Release ();
		}

		/// <summary>
		/// Converts Greyscale to 4 channel RGBA by allocing a new 4 channel buffer, copying the greyscale values across the RGB channels and setting the A channel to all 1's
		/// </summary>
		public unsafe void ConvertGreyscaleToRGBA ()
		{
			if (Channels != 1) {
				throw new Exception (string.Format ("can not convert {0}channel bitmap from Greyscale to RGB (must be 1)", Channels));
			}

			Buffer = Utils.ConvertGreyscaleToRGBA (Buffer.Data, Stride, Width, Height, 0);
			Stride = Width * 4;
			Channels = 4;
			Buffer.Release ();
		}

		/// <summary>
		/// Converts Greyscale to 4 channel BGRA by allocing a new 4 channel buffer, copying the greyscale values across the RGB channels and setting the A channel to all 1's
		/// </summary>
		public unsafe void ConvertGreyscaleToBGRA ()
		{
			if (Channels != 1) {
				throw new Exception (string.Format ("can not convert {0}channel bitmap from Greyscale to BGR (must be 1)", Channels));
			}

			Buffer = Utils.ConvertGreyscaleToBGRA (Buffer.Data, Stride, Width, Height, 0);
			Stride = Width * 4;
			Channels = 4;
			Buffer.Release ();
		}

		/// <summary>
		/// Converts the bitmap to XXXA in exactly the same manner as ConvertRGBToRGBA
		/// </summary>
		public void EnsureXXXA ()
		{
			// RGBA input is already XXXA and is left unchanged.
			if (Channels == 1) {
				throw new Exception ("can not convert 1 channel bitmap to XXXA");
			} else if (Channels == 3) {
				ConvertRGBToRGBA ();
			}
		}

		/// <summary>
		/// Converts the bitmap to XXX in exactly the same manner as ConvertRGBToRGBA (if RGBA see ConvertRGBAToRGB)
		/// </summary>
		public void EnsureXXX (bool premultiply)
		{
			// RGB input is already XXX and is left unchanged.
			if (Channels == 1) {
				throw new Exception ("can not convert 1 channel bitmap to XXX");
			} else if (Channels == 4) {
				ConvertRGBAToRGB (premultiply);
			}
		}

		/// <summary>
		/// Fill the entire image with the color R,G,B,A without premultiplying, overwriting any existing color at each pixel. Ignores any existing premultiplication.
		/// </summary>
		/// <param name="r">red</param>
		/// <param name="g">green</param>
		/// <param name="b">blue</param>
		/// <param name="a">alpha</param>
		public unsafe void FillRGBA (byte r, byte g, byte b, byte a, int x = 0, int y = 0, int w = -1, int h = -1)
		{
			// Clamps the start to the image so that Width - x below is never negative. w or h
			// below 0 means "to the edge"; for example, Width 100 and x 30 give w 70.
			x = System.Math.Min (Width, x);
			y = System.Math.Min (Height, y);
			if (w < 0)
				w = (Width - x);
			if (h < 0)
				h = (Height - y);
			w = System.Math.Min (Width - x, w);
			h = System.Math.Min (Height - y, h);

			// An empty region returns before any pixel is touched.
			if (w == 0)
				return;
			if (h == 0)
				return;

			var row_ptr = this.Buffer.Data + x * Channels + y * Stride;
			if (Channels == 4) {
				for (int row = 0; row < h; row++) {
					byte* power_ptr = row_ptr;
					for (int col = 0; col < w; col++) {
						*power_ptr++ = r;
						*power_ptr++ = g;
						*power_ptr++ = b;
						*power_ptr++ = a;
					}

					row_ptr += Stride;
				}
			} else if (Channels == 3) {
				for (int row = 0; row < h; row++) {
					byte* power_ptr = row_ptr;
					for (int col = 0; col < w; col++) {
						*power_ptr++ = r;
						*power_ptr++ = g;
						*power_ptr++ = b;
					}

					row_ptr += Stride;
				}
			} else
				for (int row = 0; row < h; row++) {
					byte* temp_ptr = row_ptr;
					for (int col = 0; col < w; col++) {
						*temp_ptr++ = b;
					}

					row_ptr += Stride;
				}
		}

		/// <summary>
		/// Fill the entire image with the color R,G,B If the image has an alpha channel, will premultiply this color against each pixels existing alpha value, and then overwrite the RGB values. Ignores any existing premultiplication.
		/// </summary>
		/// <param name="r">red</param>
		/// <param name="g">green</param>
		/// <param name="b">blue</param>
		public unsafe void FillRGB (byte r, byte g, byte b, int x = 0, int y = 0, int w = -1, int h = -1)
		{
			x = System.Math.Min (Width, x);
			y = System.Math.Min (Height, y);
			if (w < 0)
				w = (Width - x);
			if (h < 0)
				h = (Height - y);
			w = System.Math.Min (Width - x, w);
			h = System.Math.Min (Height - y, h);

			if (w == 0)
				return;
			if (h == 0)
				return;

			var row_ptr = this.Buffer.Data + x * Channels + y * Stride;
			if (Channels == 4) {
				for (int row = 0; row < h; row++) {
					var power_ptr = row_ptr;
					for (int col = 0; col < w; col++) {
						// Reads the existing alpha before the pointer moves past the RGB bytes.
						byte a = power_ptr [3];
						*power_ptr++ = (byte)(r * a * 257 + 257 >> 16);
						*power_ptr++ = (byte)(g * a * 257 + 257 >> 16);
						*power_ptr++ = (byte)(b * a * 257 + 257 >> 16);
						power_ptr++;
					}

					row_ptr += Stride;
				}
			} else if (Channels == 3) {
				for (int row = 0; row < h; row++) {
					var power_ptr = row_ptr;
					for (int col = 0; col < w; col++) {
						*power_ptr++ = r;
						*power_ptr++ = g;
						*power_ptr++ = b;
					}

					row_ptr += Stride;
				}
			} else
				for (int row = 0; row < h; row++) {
					var temp_ptr = row_ptr;
					for (int col = 0; col < w; col++) {
						*temp_ptr++ = b;
					}

					row_ptr += Stride;
				}
		}

		/// <summary>
		/// Overlay a color R,G,B,A (premuliplying by A) on top of each pixel in the image. Ignores any existing premultiplication.
		/// </summary>
		/// <param name="r">red</param>
		/// <param name="g">green</param>
		/// <param name="b">blue</param>
		/// <param name="a">alpha</param>
		public unsafe void Overlay (byte r, byte g, byte b, byte a, int x = 0, int y = 0, int w = -1, int h = -1)
		{
			x = System.Math.Min (Width, x);
			y = System.Math.Min (Height, y);
			if (w < 0)
				w = (Width - x);
			if (h < 0)
				h = (Height - y);
			w = System.Math.Min (Width - x, w);
			h = System.Math.Min (Height - y, h);

			if (w == 0)
				return;
			if (h == 0)
				return;

			if (Channels == 1) {
				throw new NotImplementedException ("greyscale overlay");
			}

			// The colour is premultiplied once by a, so each pixel only needs dst * (255 - a)
			// added. With a = 0 the colour becomes 0 and the pixels are left nearly unchanged.
			r = (byte)(r * a * 257 + 257 >> 16);
			g = (byte)(g * a * 257 + 257 >> 16);
			b = (byte)(b * a * 257 + 257 >> 16);

			// Starts at the region's top-left. After each row the pointer skips the rest of the
			// stride to reach the next row's start.
			var temp_ptr = Buffer.Data + x * Channels + y * Stride;
			for (int row = 0; row < h; row++) {
				if (Channels == 3) {
					for (int col = 0; col < w; col++) {
						*temp_ptr = (byte)(r + (*temp_ptr * (255 - a) * 257 + 257 >> 16));
						temp_ptr++;
						*temp_ptr = (byte)(g + (*temp_ptr * (255 - a) * 257 + 257 >> 16));
						temp_ptr++;
						*temp_ptr = (byte)(b + (*temp_ptr * (255 - a) * 257 + 257 >> 16));
						temp_ptr++;
					}
				} else {
					for (int col = 0; col < w; col++) {
						byte a2 = temp_ptr [3];
						// Source-over alpha: a + a2 * (1 - a). For example, a 128 over a2 255
						// gives 255.
						byte target_alpha = (byte)(a + (a2 * (255 - a) * 257 + 257 >> 16));

						*temp_ptr = (byte)((r + (*temp_ptr * (255 - a) * 257 + 257 >> 16)) * target_alpha * 257 + 257 >> 16);
						temp_ptr++;
						*temp_ptr = (byte)((g + (*temp_ptr * (255 - a) * 257 + 257 >> 16)) * target_alpha * 257 + 257 >> 16);
						temp_ptr++;
						*temp_ptr = (byte)((b + (*temp_ptr * (255 - a) * 257 + 257 >> 16)) * target_alpha * 257 + 257 >> 16);
						temp_ptr++;
						*temp_ptr++ = target_alpha;
					}
				}

				temp_ptr += Stride - w * Channels;
			}
		}

		/// <summary>
		/// Fills the entire image with a gradient of 2 colors in 2 directions. no premultiplication is occur
		/// </summary>
		/// <param name="r">Red.</param>
		/// <param name="g">Green.</param>
		/// <param name="b">Blue.</param>
		/// <param name="start_a">Start a.</param>
		/// <param name="end_a">End a.</param>
		/// <param name="x">The x coordinate.</param>
		/// <param name="y">The y coordinate.</param>
		/// <param name="w">The width.</param>
		/// <param name="h">The height.</param>
		/// <param name="dir">Dir.</param>
		public unsafe void OverlayGradient (byte r, byte g, byte b, byte start_a, byte end_a, int x, int y, int w, int h, Meltelio.Utils.GradientDirection dir)
		{
			// x equal to Width with w 0 is accepted as an empty region.
			if (x < 0 || x > Width)
				throw new ArgumentException ("x out of range");
			if (y < 0 || y > Height)
				throw new ArgumentException ("y out of range");
			if (w < 0 || w + x > Width)
				throw new ArgumentException ("w out of range");
			if (h < 0 || h + y > Height)
				throw new ArgumentException ("h out of range");
			if (Channels == 1) {
				throw new NotImplementedException ("greyscale overlay");
			}

			// Gradient helpers are given start_a <= end_a. Swapping the ends and reversing the
			// direction draws the same ramp.
			if (start_a > end_a) {
				byte temp = start_a;
				start_a = end_a;
				end_a = temp;

				if (dir == Utils.GradientDirection.FromTop)
					dir = Utils.GradientDirection.FromBottom;
				else if (dir == Utils.GradientDirection.FromRight)
					dir = Utils.GradientDirection.FromLeft;
				else if (dir == Utils.GradientDirection.FromBottom)
					dir = Utils.GradientDirection.FromTop;
				else if (dir == Utils.GradientDirection.FromLeft)
					dir = Utils.GradientDirection.FromRight;
			}

			if (Channels == 3) {
				Utils.ComposeRGBGradientOnRGB (Buffer.Data, Stride, x, y, Width, Height, w, h, r, g, b, start_a, end_a, dir);
			} else if (Channels == 4) {
				Utils.ComposeRGBGradientOnRGBA (Buffer.Data, Stride, x, y, Width, Height, w, h, r, g, b, start_a, end_a, dir);
			}
		}

		/// <summary>
		/// Compose the specified source on top of this bitmap
		/// </summary>
		/// <param name="source">Source.</param>
		/// <param name="dstx">Dstx.</param>
		/// <param name="dsty">Dsty.</param>
		/// <param name="alpha_multiplier">Global alpha modifier. Set to 255 to ignore</param>
		/// <param name="is_source_premultiplied">Is source premultiplied (otherwise nonlinear blending will occur). If this is not premultiplied (false) this function will premultiply it internally and must allocate a temporary buffer to store a copy which is this wide throughout the composition.</param>
		public unsafe void Compose (Bitmap source, int dstx, int dsty, byte alpha_multiplier = 255, bool is_source_premultiplied = true)
		{
			if (Channels == 1 || source.Channels == 1) {
				throw new ArgumentException ("cannot compose greyscale images");
			}

			// A destination starting past the right or bottom edge draws nothing.
			if (dstx >= Width)
				return;
			if (dsty >= Height)
				return;

			int srcx = 0;
			int srcy = 0;
			// A negative offset clips the source instead. For example, dstx -10 starts drawing at
			// source column 10 at destination column 0.
			if (dstx < 0) {
				srcx = -dstx;
				dstx = 0;
			}

			if (dsty < 0) {
				srcy = -dsty;
				dsty = 0;
			}

			// Overlap of what is left of the source and the destination. The clip helpers get the
			// full destination size as well.
			var w = System.Math.Min (source.Width - srcx, Width - dstx);
			var h = System.Math.Min (source.Height - srcy, Height - dsty);

			if (Channels == 3) {
				if (source.Channels == 3) {
					Utils.ComposeRGBOnRGB (source.Buffer.Data, source.Stride, srcx, srcy, w, h, Buffer.Data, Stride, dstx, dsty, Width, Height, alpha_multiplier);
				} else if (source.Channels == 4) {
					Utils.ComposeRGBAOnRGB (source.Buffer.Data, source.Stride, srcx, srcy, w, h, Buffer.Data, Stride, dstx, dsty, Width, Height, alpha_multiplier, is_source_premultiplied);
				}
			} else if (Channels == 4) {
				if (source.Channels == 3) {
					Utils.ComposeRGBOnRGBA (source.Buffer.Data, source.Stride, srcx, srcy, w, h, Buffer.Data, Stride, dstx, dsty, Width, Height, alpha_multiplier);
				} else if (source.Channels == 4) {
					Utils.ComposeRGBAOnRGBA (source.Buffer.Data, source.Stride, srcx, srcy, w, h, Buffer.Data, Stride, dstx, dsty, Width, Height, alpha_multiplier, is_source_premultiplied);
				}
			}
		}

		/// <summary>
		/// In place maps a bitmap's values through a gradient-like mapping
		/// </summary>
		/// <param name="r1">Red 1</param>
		/// <param name="g1">Green 1</param>
		/// <param name="b1">Blue 1</param>
		/// <param name="r2">Red 2</param>
		/// <param name="g2">Green 2</param>
		/// <param name="b2">Blue 2</param>
		/// <param name="r3">Red 3</param>
		/// <param name="g3">Green 3</param>
		/// <param name="b3">Blue 3</param>
		/// <param name="c2pos">Where should the middle color be placed?</param>
		public unsafe void GradientMap (byte r1, byte g1, byte b1, byte r2, byte g2, byte b2, byte r3, byte g3, byte b3, byte c2pos, int x = 0, int y = 0, int w = -1, int h = -1)
		{
			// Same region clamping as FillRGBA: negative w or h means up to the edge, and an empty
			// region returns early.
			x = System.Math.Min (Width, x);
			y = System.Math.Min (Height, y);
			if (w < 0)
				w = (Width - x);
			if (h < 0)
				h = (Height - y);
			w = System.Math.Min (Width - x, w);
			h = System.Math.Min (Height - y, h);

			if (w == 0)
				return;
			if (h == 0)
				return;

			Utils.GradientMap (Buffer.Data, Stride, x, y, w, h, r1, g1, b1, r2, g2, b2, r3, g3, b3, c2pos, Channels);
		}

		/// <summary>
		/// Crops image data, changing the width and height of the image, but does not change the OriginalWidth or OriginalHeight
		/// </summary>
		/// <param name="x">Start offset in x</param>
		/// <param name="y">Start offset in y</param>
		/// <param name="w">Desired width</param>
		/// <param name="h">Desired height</param>
		public unsafe void Crop (int x, int y, int w, int h)
		{
			// Utils.Crop returns a new packed buffer. Shallow clones keep the uncropped data.
			Buffer = Utils.Crop (Buffer.Data, Stride, Height, x, y, w, h, Channels);
			Width = w;
			Height = h;
			Stride = Width * Channels;
			Buffer.Release ();
		}

		/// <summary>
		/// Scales the image buffer data, changing the width and height of the image, but does not change the OriginalWidth or OriginalHeight.
		/// This is a synchronous operation which will allocate an appropriately sized buffer as well as perform the largest memory copy in the library.
		/// </summary>
		/// <param name="w">Desired width</param>
		/// <param name="h">Desired height</param>
		public unsafe void Scale (int w, int h)
		{
			// OriginalWidth and OriginalHeight are kept, so they still describe the image before
			// scaling.
			Buffer = Utils.Scale (Buffer.Data, Stride, Width, Height, w, h, Channels);
			Width = w;
			Height = h;
			Stride = Width * Channels;
			Buffer.Release ();
		}

		/// <summary>
		/// Scales the image so that it fits within a box with the specified dimensions. The actual output dimensions might be smaller than these (see ImageFit.FitBox)
		/// </summary>
		/// <param name="w">Desired width</param>
		/// <param name="h">Desired height</param>
		public void ScaleFitBox (int w, int h)
		{
			var dim = ImageFit.FitBox (Width, Height, w, h);
			var definitelyscaledwidth = dim.Item1;
			var definitelyscaledheight = dim.Item2;
			Scale (definitelyscaledwidth, definitelyscaledheight);
		}

		/// <summary>
		/// Scales the image so that it fills the destination box with the specified dimensions. The actual output dimensions will be the same as the requested dimensions
		/// </summary>
		/// <param name="w">Desired width</param>
		/// <param name="h">Desired height</param>
		public void ScaleFillBox (int w, int h, bool crop = true)
		{
			// fit width or fit height, whichever keeps both of our final dimensions >= to the box we want to fit
			double scalefactor = System.Math.Max ((double)w / Width, (double)h / Height);
			int width_if_scaled_by_scalefactor = (int)System.Math.Ceiling (Width * scalefactor);
			int height_if_scaled_by_scalefactor = (int)System.Math.Ceiling (Height * scalefactor);
			Scale (width_if_scaled_by_scalefactor, height_if_scaled_by_scalefactor);
			if (crop) {
				// Crops the overflowing axis around its centre. In the example, (100 - 50) / 2 =
				// 25 columns come off the left.
				if (width_if_scaled_by_scalefactor > w) {
					Crop ((width_if_scaled_by_scalefactor - w) / 2, 0, w, h);
				} else if (height_if_scaled_by_scalefactor > h) {
					Crop (0, (height_if_scaled_by_scalefactor - h) / 2, w, h);
				}
			}
		}

		/// <summary>
		/// Performs and inplace box blur on the image and updates this bitmap to reflect the result
		/// </summary>
		/// <param name="radius">The blur radius in pixels. 1 has no effect (but is valid). A 0 or negative value will return without performing the blur</param>
		public unsafe void BoxBlur (int radius)
		{
			// A radius below 1 returns before the channel check, so it never throws.
			if (radius < 1)
				return;

			if (Channels != 3) {
				throw new Exception (string.Format ("can not boxblur {0}channel bitmap (must be 3)", Channels));
			}

			// Blurs into a new buffer; Width and Height are unchanged.
			Buffer = Utils.BoxBlurRGB (Buffer.Data, Stride, Width, Height, radius, 0);
			Stride = Width * Channels;
			Buffer.Release ();
		}

		public unsafe void BoxBlur (int radius, int x = 0, int y = 0, int w = -1, int h = -1)
		{
			if (radius < 1)
				return;

			if (Channels != 3) {
				throw new Exception (string.Format ("can not boxblur {0}channel bitmap (must be 3)", Channels));
			}

			int offset = x * Channels + y * Stride;

			x = System.Math.Min (Width, x);
			y = System.Math.Min (Height, y);
			if (w < 0)
				w = (Width - x);
			if (h < 0)
				h = (Height - y);
			w = System.Math.Min (Width - x, w);
			h = System.Math.Min (Height - y, h);

			if (w == 0)
				return;
			if (h == 0)
				return;

			// The region is blurred from a packed copy, and the blurred region is copied back over
			// the source area at full opacity through the compose helper.
			var packed = Utils.Crop (Buffer.Data, Stride, Height, x, y, w, h, Channels);
			var membuf = Utils.BoxBlurRGB (packed.Data, w * Channels, w, h, radius, 0);
			packed.Release ();
			Utils.ComposeRGBOnRGB (membuf.Data, w * Channels, 0, 0, w, h, Buffer.Data + offset, Stride, 0, 0, w, h, 255);
			membuf.Release ();
		}

		public override string ToString ()
		{
			return string.Format ("[Bitmap: {0}x{1}, orig:{2}x{3}, stride:{4}, channels:{5}]", Width, Height, OriginalWidth,
			                    OriginalHeight, Stride, Channels);
		}

		public Base.ByteBuffer ToByteBuffer ()
		{
			using (var s = new Base.ByteBufferStream ()) {
				Buffer.CopyTo (s);
				// The extra Retain keeps the buffer alive past the stream's disposal; the caller
				// owns that reference.
				return s.Buffer.Retain ();
			}
		}

		// Helper function for transferring an image from an encoded byte[] directly into a Image
		public unsafe static Bitmap __FromData (byte[] data, int data_length, int advisory_max_w, int advisory_max_h)
		{
			// Pins the managed array so the native decoders can read it through a pointer during
			// the call.
			fixed (byte* dataRef = data) {
				return __FromData (dataRef, data_length, advisory_max_w, advisory_max_h);
			}
		}

		/// <summary>
		/// Helper function for transferring an image from an encoded byte[] directly into a Image
		/// </summary>
		/// <returns>The from data.</returns>
		/// <param name="data">Data.</param>
		/// <param name="data_length">Data length.</param>
		/// <param name="advisory_max_w">Advisory max w.</param>
		/// <param name="advisory_max_h">Advisory max h.</param>
		public unsafe static Bitmap __FromData (byte* data, int data_length, int advisory_max_w, int advisory_max_h)
		{
			Bitmap? bmp = null;

			__DecodeData (data, data_length, advisory_max_w, advisory_max_h, false,
					(int w, int h, int ow, int oh, int channels, bool opaque) => {
						// Decoders write packed rows into this allocation, so stride is w *
						// channels.
						bmp = new Bitmap (w, h, channels);
						bmp.OriginalWidth = ow;
						bmp.OriginalHeight = oh;
						return new IntPtr (bmp.Buffer.Data);
					}
				);

			// Stays null if a decoder finishes without calling the allocator.
			return bmp;
		}

		private static int DecodedSize (int width, int height, int channels)
		{
			if (width < 0 || height < 0 || channels < 0)
				throw new FormatException ("bad image dimensions");
			// Multiplies in long so that large sizes are rejected instead of wrapping. For
			// example, 50000 * 50000 * 4 = 10^10, which is over int.MaxValue.
			long size = (long)width * height * channels;
			if (size > int.MaxValue)
				throw new FormatException ("image dimensions too large");
			return (int)size;
		}

		public unsafe static void __DecodeData (byte* dataptr, int data_length, int advisory_max_w, int advisory_max_h, bool preferRGBA, Func<int, int, int, int, int, bool, IntPtr> rawAllocFunc)
		{
			// Validate everything
			var allocFunc = new Func<int, int, int, int, int, bool, IntPtr> ((int aw, int ah, int aow, int aoh, int achannels, bool aopaque) => {
				var ad = rawAllocFunc (aw, ah, aow, aoh, achannels, aopaque);
				if (ad == IntPtr.Zero)
					throw new InvalidOperationException ($"no buffer to decode a {aw}x{ah} {achannels} channel image into");
				return ad;
			});

			// Try to detect our input image type
			int width, height, encodedChannels;
			var type = Utils.DetectFormat (dataptr, data_length, out width, out height, out encodedChannels);

			if (type == ImageFormat.Png) {
				// Width, height and channels come from the PNG header, which overrides what
				// DetectFormat returned.
				var info = PNG.DecodeHeader (dataptr, data_length, out width, out height, out var desiredChannels);
				if (info == IntPtr.Zero)
					throw new FormatException ("bad png data");
				try {
					// Fewer than 4 channels means there is no alpha, so the image is reported as
					// opaque.
					bool opaque = desiredChannels < 4;
					var data = allocFunc (width, height, width, height, desiredChannels, opaque);
					PNG.DecodeData (info, data);
				} finally {
					PNG.Free (info);
				}
			} else if (type == ImageFormat.BrooRaw) {
				// The detected value is divided by 8 to get bytes per pixel; for example, 32 gives
				// 4.
				int fmt = encodedChannels / 8;
				int size = DecodedSize (width, height, fmt);
				// The 16-byte header must be present, followed by at least width * height * fmt
				// pixel bytes.
				if (data_length < 16 || data_length - 16 < size) {
					throw new Exception ("broorawdata is too small");
				}

				bool opaque = fmt < 4;
				var data = allocFunc (width, height, width, height, fmt, opaque);
				// this is just the data in D3DFMT_PIXEL_BROORAW format; simply memcpy and return
				System.Buffer.MemoryCopy (new IntPtr ((dataptr + 16)).ToPointer (), data.ToPointer (), size, size);
			} else if (type == ImageFormat.Gif) {
				var buf = GifDecoder.Decode (dataptr, data_length, out width, out height);
				if (buf == IntPtr.Zero) {
					throw new Exception ("Could not decode GIF data");
				}
				try {
					// GIF output is always taken as 3 channels, and the size check guards the copy
					// length.
					int size = DecodedSize (width, height, 3);
					var data = allocFunc (width, height, width, height, 3, true);
					System.Buffer.MemoryCopy (buf.ToPointer (), data.ToPointer (), size, size);
				} finally {
					GifDecoder.Free (buf);
				}
			} else if (type == ImageFormat.Tiff) {
				var buf = TiffDecoder.Decode (dataptr, data_length, out width, out height);
				if (buf == IntPtr.Zero) {
					throw new Exception ("Could not decode TIFF data");
				}

				try {
					int size = DecodedSize (width, height, 4);
					var data = allocFunc (width, height, width, height, 4, false);
					System.Buffer.MemoryCopy (buf.ToPointer (), data.ToPointer (), size, size);
				} finally {
					TiffDecoder.Free (buf);
				}
			} else if (type == ImageFormat.Bmp) {
				var buf = BmpDecoder.Decode (dataptr, data_length, out width, out height);
				if (buf == IntPtr.Zero) {
					throw new Exception ("Could not decode BMP data");
				}

				try {
					var size = DecodedSize (width, height, 4);
					var data = allocFunc (width, height, width, height, 4, false);
					System.Buffer.MemoryCopy (buf.ToPointer (), data.ToPointer (), size, size);
				} finally {
					BmpDecoder.Free (buf);
				}
			} else if (type == ImageFormat.Jpeg) {
				// Only JPEG uses the advisory size and preferRGBA; the decoder calls allocFunc
				// itself with the size it chose.
				JpegDecoder.Decode (dataptr, (uint)data_length, null, advisory_max_w, advisory_max_h, preferRGBA ? 4 : 3, out var qualifier, allocFunc);
			} else {
				throw new NotSupportedException ("image format '" + type + "' is not supported");
			}
		}
	}
}
