/*
 * Binds two native jpegdds calls: one reads a WebP image's width and height, and the other decodes
 * it into memory the caller owns.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Meltelio
{
	[SuppressUnmanagedCodeSecurity]
	public static class WebpDecoder
	{
		[DllImport("jpegdds", EntryPoint = "webp_getinfo", CallingConvention = CallingConvention.Cdecl)] public static unsafe extern int DecodeHeader(byte* buf, int buflen, out int w, out int h);
		/// <summary>
		/// The caller sizes the output buffer and passes its length and row stride.
		/// </summary>
		[DllImport("jpegdds", EntryPoint = "webp_decode", CallingConvention = CallingConvention.Cdecl)] public static unsafe extern IntPtr Decode(byte* buf, int buflen, IntPtr output, int outputlen, int stride);
	}
}
