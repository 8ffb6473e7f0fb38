/*
 * Declares the native PNG bindings in jpegdds. DecodeHeader returns a handle along with width,
 * height and channel count; DecodeData writes pixels for that handle into a destination buffer,
 * and Free takes the handle. EncodeData returns its output through a byte pointer and a length,
 * and FreeEncodeData takes a byte pointer.
 */
using System.Runtime.InteropServices;

namespace Meltelio;

[System.Security.SuppressUnmanagedCodeSecurity]
public static class PNG
{
    [DllImport("jpegdds", EntryPoint = "sls_png_decode_header", CallingConvention = CallingConvention.Cdecl)]
    static public extern unsafe nint DecodeHeader(byte *pngdata, int length, out int w, out int h, out int channels);
    
    [DllImport("jpegdds", EntryPoint = "sls_png_decode_data", CallingConvention = CallingConvention.Cdecl)]
    static public extern void DecodeData(nint pnghandle, nint dest_buffer);

    [DllImport("jpegdds", EntryPoint = "sls_png_free_buffer", CallingConvention = CallingConvention.Cdecl)]
    static public extern void Free(nint pnghandle);

    [DllImport("jpegdds", EntryPoint = "sls_png_encode_data", CallingConvention = CallingConvention.Cdecl)]
    static public extern unsafe int EncodeData(byte* rawdata, int stride, int w, int h, int channels, int compression_level, out byte *outbuf, out int outlen);
              
    [DllImport("jpegdds", EntryPoint = "sls_png_free_encode_data", CallingConvention = CallingConvention.Cdecl)]
    static unsafe public extern int FreeEncodeData(byte *rawdata);
}
