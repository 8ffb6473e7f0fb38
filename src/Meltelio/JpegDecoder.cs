/*
 * Decodes JPEG data from memory and provides a stream-backed input source for the native decoder.
 * Decode reads the header with the requested size and channel count, then asks allocFunc for a
 * destination buffer sized from the reported dimensions. decode_jpeg then fills that buffer,
 * reports the stride and passes progress to the callback. jpegsource uses the same GCHandle
 * pattern as the encoder: init allocates a 32 KB unmanaged buffer, fill copies stream chunks into
 * it, skip moves within it or seeks the stream, and term_source runs cleanup, which closes the
 * stream.
 */
using System.Runtime.InteropServices;

namespace Meltelio;

[System.Security.SuppressUnmanagedCodeSecurity]
public static class JpegDecoder
{
    [DllImport("jpegdds", CallingConvention = CallingConvention.Cdecl)]
    unsafe static extern nint read_jpeg(void *data, uint data_length,
                                        int desired_width, int desired_height, int desired_channels,
                                        out int original_width, out int original_height, 
                                        out int actual_width, out int actual_height, out int channels,
                                        bool fast_mode);

    [DllImport("jpegdds", CallingConvention = CallingConvention.Cdecl)]
    static extern int decode_jpeg(nint handle, int channels, ref int stride, nint buffer, ProgressCB cb);
   
    public delegate void ProgressCB(double pct);
    public unsafe static void Decode(byte* data, uint data_length, ProgressCB cb,
                                     int desired_width, int desired_height, int desired_channels, out int stride, 
                                     Func<int,int,int,int,int,bool,nint> allocFunc)
    {
        nint handle = read_jpeg(data, data_length, desired_width, desired_height, desired_channels, 
                                out int original_width, out int original_height,
                                out int width, out int height, out int channels, false);
        
        // A zero handle means the header could not be read, and allocFunc is never called.
        if (handle == IntPtr.Zero) { throw new System.Exception("failed to read jpeg header"); }

        // Starts at zero and goes to decode_jpeg by ref; whatever value it holds after that call
        // is what the caller receives.
        stride = 0;
        // Receives the actual width and height, the original width and height, the channel count
        // and true. decode_jpeg writes into the returned pointer, and Decode never frees it.
        nint buffer = allocFunc(width, height, original_width, original_height, channels, true);
        // A return of 0 counts as failure. The cb delegate is marshalled for the duration of this
        // call.
        if (decode_jpeg(handle, channels, ref stride, buffer, cb) == 0) { throw new System.Exception("failed to decode jpeg"); }
    }


    public class jpegsource : IDisposable
    {
        private System.IO.Stream fs;

        nint buffer; // stores jdata (otherwise we'd need to P/Invoke every time we wanted to access it)
        public const int readSize = 32768; // 32KB
        /// <summary>
        /// Managed staging array that Stream.Read fills before the bytes are copied into the
        /// unmanaged buffer. cleanup hands it back to the pool.
        /// </summary>
        Base.ByteBuffer tmpbuf = Base.ByteBuffer.Get(readSize);

        public jpegsource(System.IO.Stream stream)
        { 
            fs = stream;
            // Keeps this object alive while native code holds only the handle's IntPtr, which
            // ToIntPtr returns.
            _gchandle = GCHandle.Alloc(this, GCHandleType.Normal);
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int MethodIntIntPtr(nint param);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int MethodIntIntPtrInt(nint param, int param1);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void MethodVoidIntPtr(nint param);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void MethodVoidIntPtrInt(nint param, int param1);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void MethodVoidIntPtrIntPtr(nint param, nint param1);

        /// <summary>
        /// Static fields keep these delegates referenced, so any function pointers made from them
        /// stay valid.
        /// </summary>
        public static MethodVoidIntPtr       init_source_cb       = init_source;
        public static MethodIntIntPtr        fill_input_buffer_cb = fill_input_buffer;
        public static MethodVoidIntPtrIntPtr skip_input_data_cb   = skip_input_data;
        public static MethodVoidIntPtr       term_source_cb       = term_source;

        [DllImport("jpegdds", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr helper_decompress_read_next_buffer_to_read(IntPtr cinfo, out nuint bufsize);

        [DllImport("jpegdds", CallingConvention = CallingConvention.Cdecl)]
        static extern void helper_decompress_write_next_buffer_to_read(IntPtr cinfo, nint buf, nuint sz);

        [DllImport("jpegdds", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr helper_get_userdata_from_j_decompress_ptr(IntPtr cinfo);

        GCHandle _gchandle;

        [MonoPInvokeCallback(typeof(MethodVoidIntPtr))]
        static private void init_source(IntPtr cinfo)
        {
            var hwnd = helper_get_userdata_from_j_decompress_ptr(cinfo);
            var h = GCHandle.FromIntPtr(hwnd);
            jpegsource src = (jpegsource)h.Target;
            // Allocates the buffer but does not register it; the native side first gets data from
            // fill_input_buffer.
            src.buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(readSize);
        }

        [MonoPInvokeCallback(typeof(MethodIntIntPtr))]
        static private int fill_input_buffer(IntPtr cinfo)
        {
            var hwnd = helper_get_userdata_from_j_decompress_ptr(cinfo);
            var h = GCHandle.FromIntPtr(hwnd);
            jpegsource src = (jpegsource) h.Target;

            // Reads up to readSize bytes, then copies only the n bytes actually read into the
            // unmanaged buffer and registers that count.
            int n = src.fs.Read(src.tmpbuf.Data, 0, readSize);
            if (n != 0) { Marshal.Copy(src.tmpbuf.Data, 0, src.buffer, n); }
            else
            {
                // signal end of image
                Marshal.Copy(new byte[] { (byte)0xff, (byte)0xd9 }, 0, src.buffer, 2);
                n = 2;
            }
            helper_decompress_write_next_buffer_to_read(cinfo, src.buffer, (nuint)n);
            return 1;
        }

        [MonoPInvokeCallback(typeof(MethodVoidIntPtrIntPtr))]
        static private void skip_input_data(IntPtr cinfo, IntPtr skipbytes_p)
        {
            // IntPtr.ToInt32 throws OverflowException on a 64-bit process if the value does not
            // fit in an int.
            int skiprem = skipbytes_p.ToInt32();

            var hwnd = helper_get_userdata_from_j_decompress_ptr(cinfo);
            var h = GCHandle.FromIntPtr(hwnd);
            jpegsource src = (jpegsource)h.Target;

            nuint bufsize;
            IntPtr buf = helper_decompress_read_next_buffer_to_read(cinfo, out bufsize);
            // For example, with 100 bytes buffered and a skip of 250, the 100 buffered bytes are
            // dropped and the stream seeks forward 150. The buffer is then registered as empty.
            if ((ulong)skiprem >= bufsize.ToUInt64()) // we have to skip more than a buffer
            {
                skiprem -= (int)bufsize.ToUInt64();
                src.fs.Seek(skiprem, System.IO.SeekOrigin.Current);
                helper_decompress_write_next_buffer_to_read(cinfo, IntPtr.Zero, UIntPtr.Zero);
                return;
            }

            // we have to skip just a portion of the buffer, so re-point the start to just past our skip
            buf = helper_decompress_read_next_buffer_to_read(cinfo, out bufsize);
            // Example: with 100 bytes buffered and a skip of 30, the start moves 30 bytes forward
            // and the size drops to 70.
            helper_decompress_write_next_buffer_to_read(cinfo, IntPtr.Add(buf, skiprem), UIntPtr.Add(bufsize, -skiprem));
        }
        
        /// <summary>
        /// Unlike the encoder, this always closes the stream. Every step clears its field, so
        /// running it again does nothing.
        /// </summary>
        private void cleanup()
        {
            if (buffer != IntPtr.Zero)
            { 
                System.Runtime.InteropServices.Marshal.FreeHGlobal(buffer);
                buffer = IntPtr.Zero;
            }

            if (fs != null)
            {
                fs.Close();
                fs = null; 
            }

            if (_gchandle.IsAllocated)
            {
                _gchandle.Free();
            }

            if (tmpbuf != null) 
            {
                tmpbuf.Release(); 
                tmpbuf = null;
            }
        }

        public void Dispose()
        {
            cleanup();
        }

        [MonoPInvokeCallback(typeof(MethodVoidIntPtr))]
        static private void term_source(IntPtr cinfo)
        {
            var hwnd = helper_get_userdata_from_j_decompress_ptr(cinfo);
            var h = GCHandle.FromIntPtr(hwnd);
            jpegsource src = (jpegsource)h.Target;
            // Cleanup runs as soon as the source terminates, so a later Dispose finds everything
            // already released.
            src.cleanup();
        }

        public nint ToIntPtr()
        {
            // Zero is returned after cleanup has freed the handle.
            if (_gchandle.IsAllocated)
            {
                return GCHandle.ToIntPtr(_gchandle);
            }
            return IntPtr.Zero;
        }
    }
}
