/*
 * Declares bindings for native GIF, BMP and TIFF decoders in the jpegdds library, plus constants
 * naming the native libraries. Each Decode takes a byte pointer and a length, reports width and
 * height through out parameters, and returns a native pointer. That pointer goes back to the
 * matching Free, as the parameter name says. TiffDecoder also has DecodeHeader, which returns an
 * int and the dimensions instead of a pointer.
 */
using System.Runtime.InteropServices;

namespace Meltelio;

[System.Security.SuppressUnmanagedCodeSecurity]
public static class GifDecoder
{
    [DllImport("jpegdds", EntryPoint = "gif_decode", CallingConvention = CallingConvention.Cdecl)]
    static public extern unsafe nint Decode(byte *buf, int buflen, out int w, out int h);

    [DllImport("jpegdds", EntryPoint = "gif_free_buf", CallingConvention = CallingConvention.Cdecl)]
    static public extern int Free(nint return_value_from_Decode);
}
/// <summary>
/// These name constants match the strings in the DllImport attributes, but the attributes use the
/// string literals directly rather than these constants.
/// </summary>
public static class JPEGDDS { public const string DLL = "jpegdds"; }
public static class IMAGESCALER { public const string DLL = "imagescaler"; }
public static class ACCELERATESCALER { public const string DLL = "acceleratescaler"; }

[System.Security.SuppressUnmanagedCodeSecurity]
public static class BmpDecoder
{
    [DllImport("jpegdds", EntryPoint = "bmp_decode", CallingConvention = CallingConvention.Cdecl)]
    static public extern unsafe nint Decode(byte *buf, int buflen, out int w, out int h);

    [DllImport("jpegdds", EntryPoint = "bmp_free_buf", CallingConvention = CallingConvention.Cdecl)]
    static public extern int Free(nint return_value_from_Decode);
}


[System.Security.SuppressUnmanagedCodeSecurity]
public static class TiffDecoder
{
    [DllImport("jpegdds", EntryPoint = "tiff_decode_header", CallingConvention = CallingConvention.Cdecl)]
    static public extern unsafe int DecodeHeader(byte *buf, int buflen, out int w, out int h);   
 
    [DllImport("jpegdds", EntryPoint = "tiff_decode", CallingConvention = CallingConvention.Cdecl)]
    static public extern unsafe nint Decode(byte *buf, int buflen, out int w, out int h);

    [DllImport("jpegdds", EntryPoint = "tiff_free_buf", CallingConvention = CallingConvention.Cdecl)]
    static public extern int Free(nint return_value_from_Decode);
} 
