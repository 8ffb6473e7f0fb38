/*
 * Encodes a raw 3-bytes-per-pixel image to JPEG through the native write_jpeg and streams the
 * output into a .NET Stream via three callbacks. Encode wraps the stream in a jpegdestination and
 * passes that object's GCHandle pointer as the native destination. Each callback recovers that
 * object from cinfo through the userdata helper. init_destination allocates a 32 KB unmanaged
 * buffer, empty_output_buffer flushes it whole to the stream and reuses it, and term_destination
 * flushes the part that was written. Dispose frees the buffer, the handle and the pooled array,
 * and closes the stream unless keepopen was set.
 */
using System.Runtime.InteropServices;

namespace Meltelio;

[System.Security.SuppressUnmanagedCodeSecurity]
public class JpegEncoder
{
   [DllImport("jpegdds", CallingConvention = CallingConvention.Cdecl)]
    static extern int write_jpeg(IntPtr desination,
                                 jpegdestination.MethodVoidIntPtr init_destination_cb,
                                 jpegdestination.MethodIntIntPtr empty_output_buffer_cb,
                                 jpegdestination.MethodVoidIntPtr term_destination_cb,
                                 int w, int h, int stride, IntPtr buffer);


    /// <summary>
    /// Shared by all callers, so only one Encode call runs at a time across the process, for the
    /// whole native write.
    /// </summary>
    static object __lock = new object ();
    public unsafe static void Encode(byte* bmp, int stride, int width, int height, int bytesperpixel, bool keepopen, System.IO.Stream s)
    {
        lock (__lock)
        {
            // Any other pixel size throws before the destination or any native resource is
            // created.
            if (bytesperpixel != 3) { throw new System.NotSupportedException(); }
            // The using block disposes dest even when write_jpeg fails and the exception is
            // thrown, so the unmanaged buffer and the GCHandle are released on failure too.
            using (var dest = new jpegdestination(s, keepopen) )
            {
                // A return of 0 counts as failure. The bmp pointer is passed through unchanged, so
                // the caller must keep it valid for the whole call.
                if (write_jpeg(dest.ToIntPtr(), jpegdestination.init_destination_cb, jpegdestination.empty_output_buffer_cb, jpegdestination.term_destination_cb,
                               width, height, stride, new IntPtr(bmp)) == 0) { throw new System.Exception("failed to write jpeg"); }
            }
        }
    }

    public class jpegdestination : IDisposable
    {
        private System.IO.Stream       fs;
        nint                           buffer; // stores jdest (otherwise we'd need to P/Invoke every time we wanted to access it)
        public const int               writeSize = 32768; // 32KB
        /// <summary>
        /// Managed staging array of writeSize bytes. Bytes are copied into it from the unmanaged
        /// buffer before Stream.Write, and it is handed back to the pool in cleanup.
        /// </summary>
        Base.ByteBuffer                tmpbuf = Base.ByteBuffer.Get(writeSize);

        public jpegdestination(System.IO.Stream stream, bool keepopen) 
        { 
            fs = stream; 
            // The Normal handle keeps this object reachable while native code holds only its
            // IntPtr, and the callbacks turn that IntPtr back into the object with
            // GCHandle.FromIntPtr.
            _gchandle = GCHandle.Alloc(this, GCHandleType.Normal);
            _keepopen = keepopen;
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int MethodIntIntPtr(nint param);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int MethodIntIntPtrInt(nint param, int param1);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void MethodVoidIntPtr(nint param);

        /// <summary>
        /// Holding these delegates in static fields keeps them referenced, so the function pointers
        /// marshalled to write_jpeg stay valid.
        /// </summary>
        static public MethodVoidIntPtr init_destination_cb       = init_destination;
        static public MethodIntIntPtr  empty_output_buffer_cb    = empty_output_buffer;
        static public MethodVoidIntPtr term_destination_cb       = term_destination;
                
        [DllImport("jpegdds", CallingConvention = CallingConvention.Cdecl)]
        static extern System.IntPtr helper_compress_read_next_buffer_to_read(System.IntPtr cinfo, out nuint bufsize);

        [DllImport("jpegdds", CallingConvention = CallingConvention.Cdecl)]
        static extern void helper_compress_write_next_buffer_to_read(System.IntPtr cinfo, nint buf, nuint sz);

        [DllImport("jpegdds", CallingConvention = CallingConvention.Cdecl)]
        static extern System.IntPtr helper_get_userdata_from_j_compress_ptr(IntPtr cinfo);

        GCHandle _gchandle;
        bool _keepopen;

        [MonoPInvokeCallback(typeof(MethodVoidIntPtr))]
        static private void init_destination(System.IntPtr cinfo)
        {
            var hwnd = helper_get_userdata_from_j_compress_ptr(cinfo);
            var h = GCHandle.FromIntPtr(hwnd);
            jpegdestination src = (jpegdestination)h.Target;
            // Allocates writeSize bytes and registers the whole block as the native side's next
            // output buffer.
            src.buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(writeSize);
            helper_compress_write_next_buffer_to_read(cinfo, src.buffer, (nuint)writeSize);
        }

        [MonoPInvokeCallback(typeof(MethodIntIntPtr))]
        static private int empty_output_buffer(System.IntPtr cinfo)
        {
            var hwnd = helper_get_userdata_from_j_compress_ptr(cinfo);
            var h = GCHandle.FromIntPtr(hwnd);
            jpegdestination src = (jpegdestination)h.Target;
            // Copies and writes all writeSize bytes regardless of the reported size. It then
            // re-registers the same buffer at full size, so later output starts again at its
            // beginning. It always returns 1.
            Marshal.Copy(src.buffer, src.tmpbuf.Data, 0, writeSize);
            src.fs.Write(src.tmpbuf.Data, 0, writeSize);
            helper_compress_write_next_buffer_to_read(cinfo, src.buffer, (nuint)writeSize);
            return 1;
        }

        /// <summary>
        /// Each step checks its resource and then clears it, so a second call finds nothing left to
        /// free.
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
                if (!_keepopen) { fs.Close(); }
                fs = null; 
            }

            if (_gchandle.IsAllocated) { _gchandle.Free(); }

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
        static private void term_destination(System.IntPtr cinfo)
        {
            var hwnd = helper_get_userdata_from_j_compress_ptr(cinfo);
            var h = GCHandle.FromIntPtr(hwnd);
            jpegdestination src = (jpegdestination)h.Target;
            helper_compress_read_next_buffer_to_read(cinfo, out nuint bufsize);

            // This treats the reported size as unfilled space. For example, if 30000 is reported,
            // then 32768 - 30000 = 2768 bytes are copied and written.
            int remainder = writeSize - (int)bufsize.ToUInt32();
            Marshal.Copy(src.buffer, src.tmpbuf.Data, 0, remainder);
            src.fs.Write(src.tmpbuf.Data, 0, remainder);
        }

        public nint ToIntPtr()
        {
            // Returns zero once cleanup has freed the handle.
            if (_gchandle.IsAllocated) { return GCHandle.ToIntPtr(_gchandle); }
            return IntPtr.Zero;
        }
    }
}
