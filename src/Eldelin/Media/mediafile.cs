/*
 * Exposes several byte sources to native code as a media-file handle: a local path opened natively
 * and wrapped in a 32768-byte buffered layer, a read-only memory-mapped view handed over as a raw
 * pointer, and managed sources (a .NET Stream, a streaming cache entry, or HTTP range requests).
 * The managed sources answer native seek, read, tell, length and eof requests through callbacks.
 * CustomMediaFile registers one shared set of static delegates and passes a GCHandle to the
 * instance as userdata, so each static callback finds the owning object and forwards to its
 * override. Every class exposes the native pointer through Handle and closes it with
 * raltadex_mediafile_close in Dispose. Subclasses set their fields before calling
 * InitializeHandle, because the callbacks read those fields.
 */
namespace Eldelin.Media {
    using System;
    using System.IO;
    using System.IO.MemoryMappedFiles;
    using System.Net;
    using System.Runtime.InteropServices;

    using Base;

    /** @addtogroup Media
     *  @{
     */

    internal class StdioMediaFile : MediaFile {
        /// <summary>
        /// Opens the path natively, then replaces _handle with a 32768-byte buffered wrapper around
        /// it. The out parameter reuses _handle, so after success only the buffered handle is
        /// stored and later closed. A non-Ok status from either step throws with that status in the
        /// message.
        /// </summary>
        public StdioMediaFile(string path) {
            IoStatus status;
            
            if ((status = Native.raltadex_mediafile_open_local(path, out _handle)) != IoStatus.Ok) {
                throw new Exception("[mediafile] failed to open stdio: " + status);
            }

            if ((status = Native.raltadex_mediafile_open_buffered(_handle, out _handle, 32768)) != IoStatus.Ok) {
                throw new Exception("[mediafile] failed to open buffered: " + status);
            }
        }

        /// <summary>
        /// Does nothing; the native handle is released only in Dispose.
        /// </summary>
        public override void InternalClose() {

        }

        // ------------------------------------------------------------------ //
        // -------------------------- IDispose ------------------------------ //
        // ------------------------------------------------------------------ //

        protected override void Dispose(bool disposing) {
            // The lock and the _isdisposed flag make repeated or concurrent Dispose calls close
            // the native handle at most once. The flag is set before closing, so a close that
            // throws is not attempted again.
            lock (_lock) {
                if (_isdisposed) {
                    return;
                }

                _isdisposed = true;

                if (_handle != IntPtr.Zero) {
                    IoStatus status;
                    if ((status = Native.raltadex_mediafile_close(_handle)) != IoStatus.Ok) {
                        throw new Exception("mediafile close returned " + status);
                    }
                    // Clearing the pointer makes Handle return IntPtr.Zero afterwards.
                    _handle = IntPtr.Zero;
                }
            }
            // Reached only by the first call, because a repeated call returns inside the lock.
            base.Dispose(disposing);
        }

        public override IntPtr Handle {
            get {
                return _handle;
            }
        }

        /// <summary>
        /// Buffered native handle, or IntPtr.Zero once disposed.
        /// </summary>
        private IntPtr _handle;
        private bool _isdisposed;
        private object _lock = new object();
    }

    /// <summary>
    /// Gives native code the file's contents as a read-only memory-mapped region, so native reads
    /// use the mapped pointer and no managed read callbacks are involved.
    /// </summary>
    internal class MemoryMappedMediaFile : MediaFile {
        /// <summary>
        /// FileMode.Open requires the file to exist already.
        /// </summary>
        public MemoryMappedMediaFile(string path) :
            this(MemoryMappedFile.CreateFromFile(path, FileMode.Open)) {
        }

        /// <summary>
        /// Maps an already open stream under a fresh random map name, with capacity fs.Length, read
        /// access and no handle inheritance. Because leaveOpen is false, disposing the map also
        /// closes fs.
        /// </summary>
        public MemoryMappedMediaFile(FileStream fs) :
            this(MemoryMappedFile.CreateFromFile(fs, Guid.NewGuid().ToString(), fs.Length, MemoryMappedFileAccess.Read, HandleInheritability.None, false)) {
        }

        /// <summary>
        /// GCHandle.Alloc(this) roots the instance while native code holds the close hook. A view
        /// from offset 0 with size 0 covers the whole mapping. The delegate is kept in _close so it
        /// stays reachable for as long as native code may call it.
        /// </summary>
        private unsafe MemoryMappedMediaFile(MemoryMappedFile file) {
            _file = file;
            _gchandle = GCHandle.Alloc(this);
            _view = _file.CreateViewAccessor(0, 0, MemoryMappedFileAccess.Read);
            _close = new Native.MediaFileCloseDelegate(Close);

            IoStatus status;
            byte* ptr = (byte*)0;
            // AcquirePointer pins the view's handle and yields its base address; Close pairs it
            // with ReleasePointer.
            _view.SafeMemoryMappedViewHandle.AcquirePointer(ref ptr);
            // Passes the base address, the view capacity and Close as the close hook, with no
            // userdata, because Close reads instance fields directly.
            status = Native.raltadex_mediafile_open_ptr(new IntPtr(ptr), _view.Capacity,
                _close, IntPtr.Zero, out _handle);
            // Only the GCHandle is freed on this path before throwing.
            if (status != IoStatus.Ok) {
                _gchandle.Free();
                throw new Exception("[mediafile] failed to open mmap: " + status);
            }
        }

        public override void InternalClose() {

        }

        /// <summary>
        /// Runs as the native close hook. It frees the GCHandle if still allocated, unpins the view
        /// pointer, and then disposes the view and the map. The view goes first because the pointer
        /// belongs to the view. Returns Ok.
        /// </summary>
        private IoStatus Close(IntPtr userdata) {
            if (_gchandle.IsAllocated) {
                _gchandle.Free();
            }
            _view.SafeMemoryMappedViewHandle.ReleasePointer();
            _view.Dispose();
            _file.Dispose();
            return IoStatus.Ok;
        }

        // ------------------------------------------------------------------ //
        // -------------------------- IDispose ------------------------------ //
        // ------------------------------------------------------------------ //

        protected override void Dispose(bool disposing) {
            // Guarded like StdioMediaFile.Dispose, so the native handle is closed at most once.
            lock (_lock) {
                if (_isdisposed) {
                    return;
                }

                _isdisposed = true;

                if (_handle != IntPtr.Zero) {
                    IoStatus status;
                    if ((status = Native.raltadex_mediafile_close(_handle)) != IoStatus.Ok) {
                        throw new Exception("mediafile close returned " + status);
                    }
                    _handle = IntPtr.Zero;
                }
            }
            base.Dispose(disposing);
        }

        public override IntPtr Handle {
            get {
                return _handle;
            }
        }

        private bool _isdisposed;
        private object _lock = new object();
        private IntPtr _handle;
        /// <summary>
        /// Allocated in the constructor and freed either in Close or when opening fails.
        /// </summary>
        private GCHandle _gchandle;
        private MemoryMappedFile _file;
        private MemoryMappedViewAccessor _view;
        /// <summary>
        /// Holds the delegate given to native code so it is not collected while it can still be
        /// called.
        /// </summary>
        private Native.MediaFileCloseDelegate _close;
    }

    /** This class represents a @ref Eldelin.DSP.Stream "Stream" that implements the
        @ref Eldelin.Media.MediaFile "MediaFile" interface. */
    public class StreamMediaFile : CustomMediaFile {
        /** Create a MediaFile instance that wraps an existing Stream instance.

            @method Eldelin.Media.StreamMediaFile
            @param stream the underlying stream
            @param buffersize the size of the buffer that wraps the underlying stream; this
                is required for efficiency reasons
         */
        public StreamMediaFile(Stream stream, int buffersize = 32768) {
            // Wraps the caller's stream in a BufferedStream of buffersize bytes. The same size
            // goes to InitializeHandle for the native buffered layer, so data is buffered on both
            // sides.
            _stream = new BufferedStream(stream, buffersize);
            // Read from the original stream once and fixed for the object's life. InitializeHandle
            // reports it to native code through IsSeekable, and the seek and length callbacks
            // refuse requests when it is false.
            _isseekable = stream.CanSeek;
            // Comes last because InitializeHandle reads IsSeekable and the callbacks use _stream.
            InitializeHandle(buffersize);
        }

        internal override bool IsSeekable {
            get {
                return _isseekable;
            }
        }

        /// <summary>
        /// Accepts offsets from 0 up to and including the stream length. With Length 1000, offset
        /// 1000 succeeds and 1001 returns InvalidSeek. A seek before the end clears the eof flag; a
        /// seek exactly to the end leaves the flag unchanged. Non-seekable streams get InvalidSeek,
        /// and any exception becomes UnknownFailure.
        /// </summary>
        internal override IoStatus SeekCallback(IntPtr userdata, long absolute_byte_offset) {
            try {
                if (_isseekable) {
                    if (absolute_byte_offset < 0 || absolute_byte_offset > _stream.Length) {
                        return IoStatus.InvalidSeek;
                    }
                    // Stores the position that Seek reports, not the requested offset.
                    _position = _stream.Seek(absolute_byte_offset, SeekOrigin.Begin);
                    if (_position < _stream.Length) {
                        _iseof = false;
                    }
                    return IoStatus.Ok;
                } else {
                    return IoStatus.InvalidSeek;
                }
            } catch {
                return IoStatus.UnknownFailure;
            }
        }

        /// <summary>
        /// Fills buf with up to count bytes. It reads into a pooled ByteBuffer in a loop because
        /// one Stream.Read may return fewer bytes than asked. The loop ends when count is reached
        /// or Read returns 0.
        /// </summary>
        internal override IoStatus ReadCallback(IntPtr userdata, IntPtr buf, IntPtr count, out IntPtr out_bytesread) {
            out_bytesread = new System.IntPtr(0);

            try {
                if (_iseof) {
                    return IoStatus.Eof;
                }

                int totalbytesread = 0;
                int overallbytesread = 0;
                // ToInt32 throws OverflowException if count does not fit in an int; the catch
                // below turns that into FileReadFailure.
                int bytestoread = count.ToInt32();

                ByteBuffer b = ByteBuffer.Get(count.ToInt32());

                while (bytestoread > 0) {
                    totalbytesread = _stream.Read(b.Data, overallbytesread, bytestoread);
                    if (totalbytesread <= 0) {
                        break;
                    }
                    overallbytesread += totalbytesread;
                    bytestoread -= totalbytesread;

                    // out_bytesread grows together with overallbytesread. _position advances by
                    // each chunk so TellCallback matches the bytes delivered.
                    out_bytesread = new IntPtr(out_bytesread.ToInt32() + totalbytesread);
                    _position += totalbytesread;
                }

                // A short read marks eof, so the next call returns Eof without touching the
                // stream. For example, count 4096 with 1000 bytes left delivers 1000 bytes with
                // Ok, and the following call returns Eof.
                if (bytestoread > 0) {
                    _iseof = true;
                }

                // With zero bytes read there is nothing to copy, so the pooled buffer is returned
                // and Eof is reported.
                if (out_bytesread.ToInt32() == 0) {
                    b.Release();
                    return IoStatus.Eof;
                }
                // Copies only the bytes actually read into the native buffer, then returns the
                // pooled buffer.
                Marshal.Copy(b.Data, 0, buf, out_bytesread.ToInt32());
                b.Release();

                return IoStatus.Ok;
            } catch (Exception e) {
                // Logs the error and reports every exception as FileReadFailure.
                Log.WriteWarning("[streammediafile] error reading stream: " + e.Message);
                return IoStatus.FileReadFailure;
            }
        }

        /// <summary>
        /// Reports the locally tracked position instead of querying the stream, so it also works
        /// for non-seekable streams.
        /// </summary>
        internal override IoStatus TellCallback(IntPtr userdata, out long out_position) {
            out_position = _position;
            return IoStatus.Ok;
        }

        /// <summary>
        /// Only seekable streams report a length. Otherwise it returns InvalidSeek with 0, and an
        /// exception gives UnknownFailure with 0.
        /// </summary>
        internal override IoStatus LengthCallback(IntPtr userdata, out long out_length) {
            try {
                if (_isseekable) {
                    out_length = _stream.Length;
                    return IoStatus.Ok;
                } else {
                    out_length = 0;
                    return IoStatus.InvalidSeek;
                }
            } catch {
                out_length = 0;
                return IoStatus.UnknownFailure;
            }
        }

        /// <summary>
        /// Returns the flag that a short read sets and a seek before the end clears.
        /// </summary>
        internal override IoStatus EofCallback(IntPtr userdata, out bool iseof) {
            iseof = _iseof;
            return IoStatus.Ok;
        }

        // ------------------------------------------------------------------ //
        // -------------------------- IDispose ------------------------------ //
        // ------------------------------------------------------------------ //

        public override void InternalClose() {
            // Disposing the BufferedStream also disposes the caller's stream; exceptions are
            // swallowed.
            try {
                _stream.Dispose();
            } catch {
            }
        }

        /// <summary>
        /// Disposes the stream first, then lets CustomMediaFile close the native handle.
        /// </summary>
        protected override void Dispose(bool disposing) {
            _stream.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// The BufferedStream wrapper, not the stream the caller passed in.
        /// </summary>
        private readonly Stream _stream;
        private readonly bool _isseekable;

        private bool _iseof = false;

        // The position in the stream when it is read by
        // libmediafileNativePtr. This will keep track of the position in casess 
        // when libmediafileNativePtr seeks forward in a non-seekable stream. Without this
        // we won't know how far libmediafileNativePtr is forward in the stream when reading
        // it the next time.
        private long _position = 0;
    }

    /// <summary>
    /// Serves a URI through an IStreamingMediaCache entry. Reads are positional calls into the
    /// cache file, so a seek only moves _position and does no I/O.
    /// </summary>
    internal class CachingSeekableUriMediaFile : CustomMediaFile {
        internal CachingSeekableUriMediaFile(IStreamingMediaCache cache, Uri uri, CacheHints cachehints = null) {
            // The cache entry must be open before InitializeHandle because the callbacks use
            // _file.
            _file = cache.Open(uri, cachehints);
            InitializeHandle();
        }

        internal override bool IsSeekable {
            get {
                return true;
            }
        }

        /// <summary>
        /// Once any callback has stored a non-Ok _error, every later call returns that error. Valid
        /// offsets run from 0 to _file.Length inclusive. A seek exactly to the length sets eof, and
        /// any other valid offset clears it. With length 500, seeking to 500 gives Ok with eof
        /// true; seeking to 499 gives Ok with eof false.
        /// </summary>
        internal override IoStatus SeekCallback(IntPtr userdata, long absolute_byte_offset) {
            try {
                if (_error != IoStatus.Ok) {
                    return _error;
                }
                if (absolute_byte_offset < 0 || absolute_byte_offset > _file.Length) {
                    return IoStatus.InvalidSeek;
                }

                _iseof = (absolute_byte_offset == _file.Length);
                _position = absolute_byte_offset;

                return IoStatus.Ok;
            } catch (Exception x) {
                Log.WriteError("[cachingseekableurimediafile] while seeking: " + x);
                // Stores the failure in _error so every later callback fails with it too.
                return _error = IoStatus.UnknownFailure;
            }
        }

        /// <summary>
        /// Checks the stored error outside the try. It then asks the cache for count bytes at
        /// _position in a single call, with no loop, so any short result is treated as eof.
        /// </summary>
        internal override IoStatus ReadCallback(IntPtr userdata, IntPtr buf, IntPtr count, out IntPtr out_bytesread) {
            out_bytesread = new IntPtr(0);

            if (_error != IoStatus.Ok) {
                return _error;
            }

            try {
                if (_iseof) {
                    return IoStatus.Eof;
                }

                var b = ByteBuffer.Get(count.ToInt32());
                out_bytesread = new IntPtr(_file.Read(_position, b.Data, 0, count.ToInt32()));
                // Advances by the bytes returned so the next read continues where this one
                // stopped.
                _position += out_bytesread.ToInt32();

                // if we read fewer bytes than requested then wewent past
                // eof or encountered some problem
                if (out_bytesread.ToInt32() < count.ToInt32()) {
                    _iseof = true;
                }

                // return eof if we read zero bytes
                if (out_bytesread.ToInt32() == 0) {
                    b.Release();
                    return IoStatus.Eof;
                }

                // write read bytes back into buf for Native libary
                Marshal.Copy(b.Data, 0, buf, out_bytesread.ToInt32());
                b.Release();
                return IoStatus.Ok;
            } catch (Exception x) {
                Log.WriteError("[cachingseekableurimediafile] while reading: " + x);
                // A read failure is stored as FileReadFailure for all later calls.
                return _error = IoStatus.FileReadFailure;
            }
        }

        /// <summary>
        /// out_position is filled even when the stored error is returned.
        /// </summary>
        internal override IoStatus TellCallback(IntPtr userdata, out long out_position) {
            out_position = _position;

            if (_error != IoStatus.Ok) {
                return _error;
            }

            return IoStatus.Ok;
        }

        /// <summary>
        /// Asks the cache entry for its Length on each call; an exception stores UnknownFailure.
        /// </summary>
        internal override IoStatus LengthCallback(IntPtr userdata, out long out_length) {
            try {
                if (_error != IoStatus.Ok) {
                    out_length = 0;
                    return _error;
                }

                out_length = _file.Length;

                return IoStatus.Ok;
            } catch (Exception x) {
                Log.WriteError("[seekableurimediafile] while determining length: " + x);
                out_length = 0;
                return _error = IoStatus.UnknownFailure;
            }
        }

        /// <summary>
        /// Like TellCallback, it fills the out value before checking the stored error.
        /// </summary>
        internal override IoStatus EofCallback(IntPtr userdata, out bool iseof) {
            iseof = _iseof;

            if (_error != IoStatus.Ok) {
                return _error;
            }

            return IoStatus.Ok;
        }

        // ------------------------------------------------------------------ //
        // -------------------------- IDispose ------------------------------ //
        // ------------------------------------------------------------------ //

        public override void InternalClose() {
            // Disposes the cache entry and ignores any exception.
            try {
                _file.Dispose();
            } catch {
            }
        }

        protected override void Dispose(bool disposing) {
            _file.Dispose();
            base.Dispose(disposing);
        }

        private IStreamingMediaFile _file;
        private bool _iseof = false;
        // The position in the stream when it is read by
        // libmediafileNativePtr. This will keep track of the position in casess 
        // when libmediafileNativePtr seeks forward in a non-seekable stream. Without this
        // we won't know how far libmediafileNativePtr is forward in the stream when reading
        // it the next time.
        private long _position = 0;
        /// <summary>
        /// Ok until the first failure. Only failure paths assign it, so a failure lasts for the
        /// rest of this object's life.
        /// </summary>
        private IoStatus _error = IoStatus.Ok;
    }

    /// <summary>
    /// Reads a URI over HTTP with byte-range requests. A seek drops the current connection, and the
    /// next read opens a new request starting at _position.
    /// </summary>
    internal class SeekableUriMediaFile : CustomMediaFile {
        /// <summary>
        /// Stores only the URI. No connection is made until the first read or length request.
        /// </summary>
        internal SeekableUriMediaFile(Uri uri) {
            _uri = uri;
            InitializeHandle();
        }

        /// <summary>
        /// Returns at once if a request is already active. Otherwise it sends a request whose Range
        /// starts at _position and runs to the end, and keeps the response stream. The total length
        /// is learned once: from the part after '/' in Content-Range ('bytes 100-999/1000' yields
        /// 1000), or from ContentLength when the range starts at 0. If neither gives a value, it
        /// stays -1 and a warning is logged.
        /// </summary>
        private IoStatus _Establish() {
            try {
                if (_request != null) {
                    return IoStatus.Ok;
                }

                _request = (HttpWebRequest)WebRequest.Create(_uri);
                _request.AddRange(_position);
                _response = (HttpWebResponse)_request.GetResponse();

                if (_length == -1) {
                    foreach (string key in _response.Headers.Keys) {
                        if (key.Equals("Content-Range")) {
                            var components = _response.Headers.Get(key);
                            // long.Parse throws FormatException when the total is not numeric.
                            // That is neither of the two exception types caught below, so it
                            // reaches the catch of the callback that called _Establish.
                            _length = long.Parse(components.Split('/')[1]);
                        }
                    }

                    // Without Content-Range, ContentLength equals the whole size only when the
                    // range started at 0; from a later offset it would count only the remaining
                    // bytes.
                    if (_length == -1 && _position == 0) {
                        _length = _response.ContentLength;
                    }

                    if (_length == -1) {
                        Log.WriteWarning("[seekableurimediafile] could not determine length for Uri '" + _uri + "'");
                    }
                }

                _stream = _response.GetResponseStream();

                return IoStatus.Ok;
            } catch (WebException x) {
                // Network and IO failures tear down any partial connection and store
                // FileReadFailure for all later calls.
                Log.WriteWarning("[seekableurimediafile] while establishing connection: " + x.Message);
                _Kill();
                return _error = IoStatus.FileReadFailure;
            } catch (IOException x) {
                Log.WriteWarning("[seekableurimediafile] while establishing connection: " + x.Message);
                _Kill();
                return _error = IoStatus.FileReadFailure;
            }
        }

        /// <summary>
        /// Closes the response and the stream while ignoring errors. It then clears all three
        /// fields so the next _Establish opens a fresh request.
        /// </summary>
        private void _Kill() {
            if (_response != null) {
                try {
                    _response.Close();
                } catch {
                }
            }

            if (_stream != null) {
                try {
                    _stream.Close();
                } catch {
                }
            }

            _response = null;
            _request = null;
            _stream = null;
        }

        internal override bool IsSeekable {
            get {
                return true;
            }
        }

        /// <summary>
        /// Rejects negative offsets and, when the length is known, offsets at or past it. With an
        /// unknown length (-1), any non-negative offset passes. Seeking to the current position
        /// keeps the open connection. Any other target closes the connection, clears eof and
        /// records the offset for the next _Establish.
        /// </summary>
        internal override IoStatus SeekCallback(IntPtr userdata, long absolute_byte_offset) {
            try {
                if (_error != IoStatus.Ok) {
                    return _error;
                }
                if (absolute_byte_offset < 0 || (_length != -1 && absolute_byte_offset >= _length)) {
                    return IoStatus.InvalidSeek;
                }

                // no actual change in position
                if (_position == absolute_byte_offset) {
                    return IoStatus.Ok;
                }

                _Kill();
                _iseof = false;
                _position = absolute_byte_offset;

                return IoStatus.Ok;
            } catch (Exception x) {
                Log.WriteError("[seekableurimediafile] while seeking: " + x);
                _Kill();
                return _error = IoStatus.UnknownFailure;
            }
        }

        /// <summary>
        /// Connects on demand through _Establish and returns the stored error if that fails. It
        /// then loops over stream reads like StreamMediaFile, because a network stream can return
        /// partial chunks.
        /// </summary>
        internal override IoStatus ReadCallback(IntPtr userdata, IntPtr buf, IntPtr count, out IntPtr out_bytesread) {
            out_bytesread = new IntPtr(0);

            if (_error != IoStatus.Ok) {
                return _error;
            }

            try {
                if (_iseof) {
                    return IoStatus.Eof;
                }

                if (_Establish() != IoStatus.Ok) {
                    return _error;
                }

                int totalbytesread = 0;
                int overallbytesread = 0;
                int bytestoread = count.ToInt32();

                var b = ByteBuffer.Get(count.ToInt32());

                while (bytestoread > 0) {
                    totalbytesread = _stream.Read(b.Data, overallbytesread, bytestoread);
                    if (totalbytesread <= 0) {
                        break;
                    }
                    overallbytesread += totalbytesread;
                    bytestoread -= totalbytesread;

                    out_bytesread = new IntPtr(out_bytesread.ToInt32() + totalbytesread);
                    // Counts the bytes consumed so that a reconnect after a seek or kill resumes
                    // at the right offset.
                    _position += totalbytesread;
                }

                // A short read marks eof, and the next call returns Eof.
                if (bytestoread > 0) {
                    _iseof = true;
                }

                if (out_bytesread.ToInt32() == 0) {
                    b.Release();
                    return IoStatus.Eof;
                }

                Marshal.Copy(b.Data, 0, buf, out_bytesread.ToInt32());
                b.Release();
                
                return IoStatus.Ok;
            } catch (Exception x) {
                Log.WriteError("[seekableurimediafile] while reading: " + x);
                // A failure during a read drops the connection and stores FileReadFailure for all
                // later calls.
                _Kill();
                return _error = IoStatus.FileReadFailure;
            }
        }

        /// <summary>
        /// out_position is filled even when the stored error is returned.
        /// </summary>
        internal override IoStatus TellCallback(IntPtr userdata, out long out_position) {
            out_position = _position;

            if (_error != IoStatus.Ok) {
                return _error;
            }

            return IoStatus.Ok;
        }

        /// <summary>
        /// Returns the cached length when known. Otherwise it opens a connection only to read the
        /// headers, which can still leave _length at -1 while returning Ok.
        /// </summary>
        internal override IoStatus LengthCallback(IntPtr userdata, out long out_length) {
            try {
                if (_error != IoStatus.Ok) {
                    out_length = 0;
                    return _error;
                }

                if (_length != -1) {
                    out_length = _length;
                    return IoStatus.Ok;
                }

                var status = _Establish();
                out_length = _length;
                return status;
            } catch (Exception x) {
                Log.WriteError("[seekableurimediafile] while determining length: " + x);
                out_length = 0;
                return _error = IoStatus.UnknownFailure;
            }
        }

        internal override IoStatus EofCallback(IntPtr userdata, out bool iseof) {
            iseof = _iseof;

            if (_error != IoStatus.Ok) {
                return _error;
            }

            return IoStatus.Ok;
        }

        // ------------------------------------------------------------------ //
        // -------------------------- IDispose ------------------------------ //
        // ------------------------------------------------------------------ //

        public override void InternalClose() {
            try {
                // Drops any open connection; _Kill already ignores close errors.
                _Kill();
            } catch {
            }
        }

        protected override void Dispose(bool disposing) {
            // Drops the connection before CustomMediaFile closes the native handle.
            _Kill();
            base.Dispose(disposing);
        }

        private readonly Uri _uri;

        private bool _iseof = false;
        private HttpWebRequest _request;
        private HttpWebResponse _response;
        private Stream _stream;

        // The position in the stream when it is read by
        // libmediafileNativePtr. This will keep track of the position in casess 
        // when libmediafileNativePtr seeks forward in a non-seekable stream. Without this
        // we won't know how far libmediafileNativePtr is forward in the stream when reading
        // it the next time.
        private long _position = 0;
        /// <summary>
        /// -1 means the total length is not yet known or could not be determined.
        /// </summary>
        private long _length = -1;
        /// <summary>
        /// Stored failure status, returned by every callback after the first failure.
        /// </summary>
        private IoStatus _error = IoStatus.Ok;

    }

    /** This class represents a delegate implemented @ref Eldelin.Media.MediaFile "MediaFile" object.
        To use this class create a subclass that implements the following abstract methods:

        @ref Eldelin.Media.CustomMediaFile.InternalClose(),
        @ref Eldelin.Media.CustomMediaFile.IsSeekable, @ref Eldelin.Media.CustomMediaFile.SeekCallback(IntPtr,long),
        @ref Eldelin.Media.CustomMediaFile.ReadCallback(IntPtr,IntPtr,IntPtr,out IntPtr),
        @ref Eldelin.Media.CustomMediaFile.TellCallback(IntPtr,out long), @ref
        Eldelin.Media.CustomMediaFile.LengthCallback(IntPtr,out long),
        and @ref Eldelin.Media.CustomMediaFile.EofCallback(IntPtr,out bool).

        This class would be used in cases where no implementation is provided, like when
        dealing with a @ref Eldelin.DSP.Stream "Stream" object. @ref Eldelin.Media.StreamMediaFile
        is an example of a @ref CustomMediaFile. */
    public abstract class CustomMediaFile : MediaFile {
        /// <summary>
        /// Each callback receives the GCHandle pointer as userdata and returns an IoStatus; values
        /// come back through out parameters.
        /// </summary>
        internal abstract IoStatus SeekCallback(IntPtr userdata, long absolute_byte_offset);

        internal abstract IoStatus ReadCallback(IntPtr userdata, IntPtr buf, IntPtr count, out IntPtr out_bytesread);

        internal abstract IoStatus TellCallback(IntPtr userdata, out long out_position);

        internal abstract IoStatus LengthCallback(IntPtr userdata, out long out_length);

        internal abstract IoStatus EofCallback(IntPtr userdata, out bool iseof);

        internal abstract bool IsSeekable { get; }

        protected CustomMediaFile() {
        }

        public override IntPtr Handle {
            get {
                return _handle;
            }
        }

        /// <summary>
        /// The delegates are created once and kept in static fields, so the function pointers given
        /// to native code stay reachable and are shared by all instances. Instances are told apart
        /// only by userdata.
        /// </summary>
        static CustomMediaFile() {
            _seek = new Native.MediaFileSeekDelegate(CallbackableSeekCallback);
            _read = new Native.MediaFileReadDelegate(CallbackableReadCallback);
            _tell = new Native.MediaFileTellDelegate(CallbackableTellCallback);
            _length = new Native.MediaFileLengthDelegate(CallbackableLengthCallback);
            _eof = new Native.MediaFileEofDelegate(CallbackableEofCallback);
            _close = new Native.MediaFileCloseDelegate(CallbackableCloseCallback);
        }

        /// <summary>
        /// Subclass constructors call this once their fields are ready. It roots the instance with
        /// a GCHandle, opens a custom native file with the static delegates and the handle pointer
        /// as userdata, and then wraps that file in a buffered layer of buffersize bytes, replacing
        /// _handle. If either step fails, the GCHandle is freed and an exception carrying the
        /// status is thrown.
        /// </summary>
        internal void InitializeHandle(int buffersize = 32768) {
            _gchandle = GCHandle.Alloc(this);

            IoStatus status;
            if ((status = Native.raltadex_mediafile_open_custom(IsSeekable, _seek, _read, _tell, _length, _eof, _close,
                GCHandle.ToIntPtr(_gchandle), out _handle)) != IoStatus.Ok) {
                _gchandle.Free();
                throw new Exception("[mediafile] failed to open custom: " + status);
            }

            if ((status = Native.raltadex_mediafile_open_buffered(_handle, out _handle, buffersize)) != IoStatus.Ok) {
                _gchandle.Free();
                throw new Exception("[mediafile] failed to open buffered: " + status);
            }
        }

        /// <summary>
        /// Each static trampoline turns userdata back into its instance through GCHandle.FromIntPtr
        /// and forwards the call to the instance override.
        /// </summary>
        [MonoPInvokeCallback(typeof(Native.MediaFileSeekDelegate))]
        internal static IoStatus CallbackableSeekCallback(IntPtr userdata, long absolute_byte_offset) {
            return (GCHandle.FromIntPtr(userdata).Target as CustomMediaFile).SeekCallback(userdata, absolute_byte_offset);
        }

        [MonoPInvokeCallback(typeof(Native.MediaFileReadDelegate))]
        internal static IoStatus CallbackableReadCallback(IntPtr userdata, IntPtr buf, IntPtr count, out IntPtr out_bytesread) {
            return (GCHandle.FromIntPtr(userdata).Target as CustomMediaFile).ReadCallback(userdata, buf, count, out out_bytesread);
        }

        [MonoPInvokeCallback(typeof(Native.MediaFileTellDelegate))]
        internal static IoStatus CallbackableTellCallback(IntPtr userdata, out long out_position) {
            return (GCHandle.FromIntPtr(userdata).Target as CustomMediaFile).TellCallback(userdata, out out_position);
        }

        [MonoPInvokeCallback(typeof(Native.MediaFileLengthDelegate))]
        internal static IoStatus CallbackableLengthCallback(IntPtr userdata, out long out_length) {
            return (GCHandle.FromIntPtr(userdata).Target as CustomMediaFile).LengthCallback(userdata, out out_length);
        }

        [MonoPInvokeCallback(typeof(Native.MediaFileEofDelegate))]
        internal static IoStatus CallbackableEofCallback(IntPtr userdata, out bool iseof) {
            return (GCHandle.FromIntPtr(userdata).Target as CustomMediaFile).EofCallback(userdata, out iseof);
        }

        [MonoPInvokeCallback(typeof(Native.MediaFileCloseDelegate))]
        internal static IoStatus CallbackableCloseCallback(IntPtr userdata) {
            return (GCHandle.FromIntPtr(userdata).Target as CustomMediaFile).CloseCallback(userdata);
        }

        /// <summary>
        /// Freeing the GCHandle lets the instance be collected. The IsAllocated check makes a
        /// second close harmless.
        /// </summary>
        private IoStatus CloseCallback(IntPtr userdata) {
            if (_gchandle.IsAllocated) {
                _gchandle.Free();
            }

            return IoStatus.Ok;
        }

        // ------------------------------------------------------------------ //
        // -------------------------- IDispose ------------------------------ //
        // ------------------------------------------------------------------ //

        protected override void Dispose(bool disposing) {
            // Runs its body once under the lock. The inner Dispose(true) call re-enters the lock
            // and returns at the _isdisposed check. The status of the native close is not examined
            // here.
            lock (_lock) {
                if (_isdisposed) {
                    return;
                }
                _isdisposed = true;

                Dispose(true);

                if (_handle != IntPtr.Zero) {
                    Native.raltadex_mediafile_close(_handle);
                    _handle = IntPtr.Zero;
                }

                // Stops any finalizer from running for this instance after disposal.
                GC.SuppressFinalize(this);
            }
            base.Dispose(disposing);
        }

        private readonly object _lock = new object();

        private bool _isdisposed;
        /// <summary>
        /// Buffered native handle after InitializeHandle, and IntPtr.Zero after Dispose.
        /// </summary>
        private IntPtr _handle;

        static private Native.MediaFileSeekDelegate _seek;
        static private Native.MediaFileReadDelegate _read;
        static private Native.MediaFileTellDelegate _tell;
        static private Native.MediaFileLengthDelegate _length;
        static private Native.MediaFileEofDelegate _eof;
        static private Native.MediaFileCloseDelegate _close;

        /// <summary>
        /// Allocated in InitializeHandle; freed by CloseCallback or when initialization fails.
        /// </summary>
        private GCHandle _gchandle;
    }
    /** @} */
}
