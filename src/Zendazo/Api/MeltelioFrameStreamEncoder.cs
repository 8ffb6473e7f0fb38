using System;
using System.IO;
using Meltelio;

namespace Zendazo.Api
{
	/// <summary>
	/// Default JPEG encoder using Meltelio.dll.
	/// Strips the alpha channel from RGBA pixels, then encodes to JPEG base64.
	/// </summary>
	public sealed class MeltelioFrameStreamEncoder : IFrameStreamEncoder
	{
		public unsafe string EncodeBase64(byte[] rgbaPixels, int width, int height)
		{
			// Only the first three bytes of each pixel are kept, in the same order; the alpha byte
			// is dropped.
			var bgrPixels = new byte[width * height * 3];
			int srcIdx = 0;
			int dstIdx = 0;
			// Assumes the array holds exactly width*height*4 bytes; a longer array would write
			// past the output buffer.
			while (srcIdx < rgbaPixels.Length)
			{
				bgrPixels[dstIdx] = rgbaPixels[srcIdx];
				bgrPixels[dstIdx + 1] = rgbaPixels[srcIdx + 1];
				bgrPixels[dstIdx + 2] = rgbaPixels[srcIdx + 2];
				srcIdx += 4;
				dstIdx += 3;
			}

			using (var stream = new MemoryStream())
			{
				fixed (byte* pixels = bgrPixels)
				{
					JpegEncoder.Encode(pixels, width * 3, width, height, 3, true, stream);
				}
				var jpecBytes = stream.ToArray();
				return System.Convert.ToBase64String(jpecBytes);
			}
		}
	}
}
