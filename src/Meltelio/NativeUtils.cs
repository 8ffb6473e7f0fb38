/*
 * Declares native bindings for saving an image as DXT1 in jpegdds and for scaling a bitmap between
 * sizes in the imagescaler library.
 */
using System.Runtime.InteropServices;

namespace Meltelio;

[System.Security.SuppressUnmanagedCodeSecurity]
public static class NativeUtils
{
    [DllImport("jpegdds", CallingConvention = CallingConvention.Cdecl)]
    static unsafe extern internal int save_image_as_DXT1(byte *buf, out int retlen, int stride, int width, int height,
                                                         int orig_width, int orig_height, int channels, byte *data);
    [DllImport("imagescaler", CallingConvention = CallingConvention.Cdecl)]
    static public extern int scale(System.IntPtr src_bmp, int stride, int src_w, int src_h, System.IntPtr dest_bmp, int dest_w, int dest_h, int channels);
}
