using Base;
using Zalsabex;
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Net;
using System.Runtime.InteropServices;

namespace Zalsabex.Media
{
	/// <summary>
	/// Opens a local file through the native stdio backend and wraps it in a native 32 KB read
	/// buffer.
	/// </summary>
	class StdioMediaFile : MediaFile
	{
		private IntPtr _handle;
		private bool _isdisposed = false;
		public override IntPtr Handle { get { return _handle; } }

		private object _lock = new object();

		public StdioMediaFile(string path)
		{
			// path should be UTF16, extended-length local path (with leading "\\?\")
			IoStatus status;
			// The caller passes a plain absolute path, and the "\\?\" prefix is added here.
			IntPtr wpath = Marshal.StringToHGlobalUni("\\\\?\\" + path);
			try
			{
				status = Native.raltadex_mediafile_open_local_wide(wpath, out _handle);
			}
			finally
			{
				// The unmanaged copy of the path is freed whether or not the open succeeded.
				Marshal.FreeHGlobal(wpath);
			}

			if (status != IoStatus.Ok)
				throw new Exception("[mediafile] failed to open stdio: " + status);
			// The buffered handle overwrites the raw one in _handle, so Dispose closes only the
			// buffered handle.
			if ((status = Native.raltadex_mediafile_open_buffered(_handle, out _handle, 32768)) != IoStatus.Ok)
				throw new Exception("[mediafile] failed to open buffered: " + status);
		}

		public override void InternalClose()
		{
		}

		protected override void Dispose(bool disposing)
		{
			// The lock and flag make the native close run at most once, even when Dispose races on
			// several threads.
			lock (_lock)
			{
				if (_isdisposed)
					return;
				_isdisposed = true;

				if (_handle != IntPtr.Zero)
				{
					IoStatus status = Native.raltadex_mediafile_close(_handle);
					if (status != IoStatus.Ok)
						throw new Exception("mediafile close returned " + status);

					_handle = IntPtr.Zero;
				}
			}

			base.Dispose(disposing);
		}
	}

	/// <summary>
	/// Hands native code a raw pointer into a view of the whole file instead of going through read
	/// callbacks.
	/// </summary>
	class MemoryMappedMediaFile : MediaFile
	{
		private bool _isdisposed = false;
		private IntPtr _handle;
		private GCHandle _gchandle;
		private MemoryMappedFile? _file;
		private MemoryMappedViewAccessor? _view;
		private Native.MediaFileCloseDelegate _close;
		public override IntPtr Handle { get { return _handle; } }

		// locking is needed because MemoryMappedFile isn't safe for multiple threads to call Dispose() on
		private object _lock = new object();

		unsafe private MemoryMappedMediaFile(MemoryMappedFile file)
		{
			_file = file;
			// The GCHandle keeps this instance reachable while native code holds _close, which is
			// an instance-method delegate. Close frees it.
			_gchandle = GCHandle.Alloc(this, GCHandleType.Normal);
			_view = _file.CreateViewAccessor(0, 0, MemoryMappedFileAccess.Read);
			// Stored in a field so the delegate is not collected while native code may still call
			// it.
			_close = Close;

			IoStatus status;

			byte* ptr = null;
			// AcquirePointer pins the view. It is matched by ReleasePointer in Close.
			_view.SafeMemoryMappedViewHandle.AcquirePointer(ref ptr);
			status = Native.raltadex_mediafile_open_ptr(new IntPtr((void*)ptr), _view.Capacity, _close, IntPtr.Zero, out _handle);
			if (status != IoStatus.Ok)
			{
				_gchandle.Free();
				throw new Exception("[mediafile] failed to open mmap: " + status);
			}
		}

		public MemoryMappedMediaFile(string path) : this(MemoryMappedFile.CreateFromFile(path, FileMode.Open))
		{
		}

		/// <summary>
		/// A fresh GUID name keeps this mapping from colliding with other named mappings. Passing
		/// leaveOpen false means disposing the mapping also closes fs.
		/// </summary>
		public MemoryMappedMediaFile(FileStream fs) : this(MemoryMappedFile.CreateFromFile(fs, Guid.NewGuid().ToString(), fs.Length, MemoryMappedFileAccess.Read, HandleInheritability.None, false))
		{
		}

		public override void InternalClose()
		{
		}

		/// <summary>
		/// Passed to native code at open. It releases in reverse order of acquisition: pointer,
		/// then view, then file.
		/// </summary>
		private IoStatus Close(IntPtr userdata)
		{
			if (this._gchandle.IsAllocated)
				this._gchandle.Free();

			_view!.SafeMemoryMappedViewHandle.ReleasePointer();
			_view!.Dispose();
			_file!.Dispose();

			return IoStatus.Ok;
		}

		protected override void Dispose(bool disposing)
		{
			lock (_lock)
			{
				if (_isdisposed)
					return;
				_isdisposed = true;

				if (_handle != IntPtr.Zero)
				{
					// Mapped memory is released in Close, the delegate handed to native open, not
					// here.
					IoStatus status = Native.raltadex_mediafile_close(_handle);
					if (status != IoStatus.Ok)
						throw new Exception("mediafile close returned " + status);

					_handle = IntPtr.Zero;
				}
			}
			base.Dispose(disposing);
		}
	}

	// This class is used to allow custom IO sources (Stream instances).
	public class StreamMediaFile : CustomMediaFile
	{
		private readonly BufferedStream _stream;
		private readonly bool _isseekable;

		// reads from an unseekable stream do not cease until EOF is reached.  once a short read indicating EOF
		// occurs, _iseof will prevent it from continuing to read beyond EOF.  this situation should not occur with
		// a well-behaved continuous stream, but is here for robustness.
		private bool _iseof = false;

		private long _position;

		public StreamMediaFile(Stream stream, int buffersize = 32768)
		{
			// Disposing this BufferedStream also disposes the caller's stream.
			_stream = new BufferedStream(stream, buffersize);
			_isseekable = stream.CanSeek;

			InitializeHandle(buffersize);
		}

		internal override bool IsSeekable
		{
			get { return _isseekable; }
		}

		internal override IoStatus SeekCallback(IntPtr userdata, long absolute_byte_offset)
		{
			try
			{
				if (_isseekable)
				{
					// An offset equal to Length is accepted and positions at the end.
					if (absolute_byte_offset < 0 || absolute_byte_offset > _stream.Length)
						return IoStatus.InvalidSeek;

					_position = _stream.Seek(absolute_byte_offset, SeekOrigin.Begin);

					// Seeking back before the end clears _iseof so reads resume. Seeking exactly
					// to the end keeps the previous flag.
					if (_position < _stream.Length)
						_iseof = false;

					return IoStatus.Ok;
				}

				// an unseekable source cannot seek
				return IoStatus.InvalidSeek;
			}
			catch
			{
				return IoStatus.UnknownFailure;
			}
		}

		internal override IoStatus ReadCallback(IntPtr userdata, IntPtr buf, IntPtr count, out IntPtr out_bytesread)
		{
			out_bytesread = new IntPtr(0);

			try
			{
				if (_iseof)
					return IoStatus.Eof;

				// count is pointer-sized, and ToInt32 throws above int.MaxValue, which the catch
				// reports as a read failure.
				int bytestoread = count.ToInt32();
				int written = 0; // how many bytes have been written to the target output location

				// A pooled buffer that Release returns to the pool. The loop keeps reading because
				// Stream.Read may return fewer bytes than asked.
				var data = ByteBuffer.Get(count.ToInt32());
				while (bytestoread > 0)
				{
					int bytesread = _stream.Read(data.Data, written, bytestoread); // how many bytes were read from the source, and written to this loop's destination

					if (bytesread <= 0)
						break;

					written += bytesread;
					bytestoread -= bytesread;
					out_bytesread = new IntPtr(out_bytesread.ToInt32() + bytesread); // a running total of bytes
					_position += bytesread;
				}

				// After a short total, the next read returns Eof without touching the stream.
				if (bytestoread > 0)
					_iseof = true; // if more data was requested than could be read, assume the source has been exhausted

				// Zero bytes is reported as Eof, not as Ok with an empty read.
				if (out_bytesread.ToInt32() == 0)
				{
					data.Release();
					return IoStatus.Eof;
				}

				Marshal.Copy(data.Data, 0, buf, out_bytesread.ToInt32());
				data.Release();
				return IoStatus.Ok;
			}
			catch (Exception e)
			{
				Log.WriteWarning("[streammediafile] error reading stream: " + e.Message);
				return IoStatus.FileReadFailure;
			}
		}

		/// <summary>
		/// The position is tracked locally, so Tell works for unseekable streams too.
		/// </summary>
		internal override IoStatus TellCallback(IntPtr userdata, out long out_position)
		{
			out_position = _position;
			return IoStatus.Ok;
		}

		internal override IoStatus LengthCallback(IntPtr userdata, out long out_length)
		{
			try
			{
				if (_isseekable)
				{
					out_length = _stream.Length;
					return IoStatus.Ok;
				}
				else
				{
					// unseekable streams may not have a length
					out_length = 0;
					// With no length available, 0 is returned alongside InvalidSeek.
					return IoStatus.InvalidSeek;
				}
			}
			catch
			{
				out_length = 0;
				return IoStatus.UnknownFailure;
			}
		}

		internal override IoStatus EofCallback(IntPtr userdata, out bool iseof)
		{
			iseof = _iseof;
			return IoStatus.Ok;
		}

		public override void InternalClose()
		{
			try
			{
				_stream.Dispose();
			}
			catch
			{
			}
		}

		protected override void Dispose(bool disposing)
		{
			_stream.Dispose();
			base.Dispose(disposing);
		}
	}

	/// <summary>
	/// Seekable Uri media file that is read through a streaming media cache.
	/// </summary>
	internal class CachingSeekableUriMediaFile : CustomMediaFile
	{
		private IStreamingMediaFile? _file;
		private bool _iseof;
		private long _position;
		private IoStatus _error = IoStatus.Ok;

		internal CachingSeekableUriMediaFile(IStreamingMediaCache cache, Uri uri, CacheHints? cachehints = null)
		{
			_file = cache.Open(uri, cachehints);
			InitializeHandle();
		}

		internal override bool IsSeekable
		{
			get { return true; }
		}

		internal override IoStatus SeekCallback(IntPtr userdata, long absolute_byte_offset)
		{
			try
			{
				// Once an error is recorded, every callback returns it from then on.
				if (_error != IoStatus.Ok)
					return _error;

				if (absolute_byte_offset < 0 || absolute_byte_offset > _file!.Length)
					return IoStatus.InvalidSeek;

				// Seeking exactly to the end is allowed and marks EOF at once.
				_iseof = (absolute_byte_offset == _file!.Length);

				_position = absolute_byte_offset;
				return IoStatus.Ok;
			}
			catch (Exception e)
			{
				Log.WriteError("[cachingseekableurimediafile] while seeking: " + e);
				return _error = IoStatus.UnknownFailure;
			}
		}

		/// <summary>
		/// Internal callback wrapper into native code.
		/// </summary>
		internal override IoStatus ReadCallback(IntPtr userdata, IntPtr buf, IntPtr count, out IntPtr out_bytesread)
		{
			out_bytesread = new IntPtr(0);

			if (_error != IoStatus.Ok)
				return _error;

			try
			{
				if (_iseof)
					return IoStatus.Eof;

				ByteBuffer data = ByteBuffer.Get(count.ToInt32());
				// The cache is read at an explicit offset, so this class is the only holder of the
				// current position.
				out_bytesread = new IntPtr(_file!.Read(_position, data.Data, 0, count.ToInt32()));
				_position += out_bytesread.ToInt32();

				if (out_bytesread.ToInt32() < count.ToInt32())
					_iseof = true; // if more data was requested than could be read, assume the source has been exhausted

				if (out_bytesread.ToInt32() == 0)
				{
					data.Release();
					return IoStatus.Eof;
				}

				Marshal.Copy(data.Data, 0, buf, out_bytesread.ToInt32());
				data.Release();
				return IoStatus.Ok;
			}
			catch (Exception e)
			{
				Log.WriteError("[cachingseekableurimediafile] while reading: " + e);
				_error = IoStatus.FileReadFailure;
			}

			return _error;
		}

		internal override IoStatus TellCallback(IntPtr userdata, out long out_position)
		{
			out_position = _position;

			if (_error != IoStatus.Ok)
				return _error;

			return IoStatus.Ok;
		}

		internal override IoStatus LengthCallback(IntPtr userdata, out long out_length)
		{
			try
			{
				if (_error != IoStatus.Ok)
				{
					out_length = 0;
					return _error;
				}

				out_length = _file!.Length;
				return IoStatus.Ok;
			}
			catch (Exception e)
			{
				Log.WriteError("[seekableurimediafile] while determining length: " + e);
				out_length = 0;
				return _error = IoStatus.UnknownFailure;
			}
		}

		internal override IoStatus EofCallback(IntPtr userdata, out bool iseof)
		{
			iseof = _iseof;

			if (_error != IoStatus.Ok)
				return _error;

			return IoStatus.Ok;
		}

		public override void InternalClose()
		{
			try
			{
				_file!.Dispose();
			}
			catch
			{
			}
		}

		protected override void Dispose(bool disposing)
		{
			_file!.Dispose();
			base.Dispose(disposing);
		}
	}

	// This class is used to allow custom IO sources (seekable Uris).
	internal class SeekableUriMediaFile : CustomMediaFile
	{
		private readonly Uri _uri;

		// reads from a stream do not cease until EOF is reached.  once a short read indicating EOF
		// occurs, _iseof will prevent it from continuing to read beyond EOF.  this situation should not occur with
		// a well-behaved continuous stream, but is here for robustness.
		private bool _iseof;

		private HttpWebRequest? _request;
		private HttpWebResponse? _response;
		private Stream? _stream;

		private long _position;
		/// <summary>
		/// -1 means the length is not yet known.
		/// </summary>
		private long _length = -1;
		private IoStatus _error = IoStatus.Ok;

		internal SeekableUriMediaFile(Uri uri)
		{
			_uri = uri;
			InitializeHandle();
		}

		/// <summary>
		/// Opens a request starting at _position through a Range header. The connection is reused
		/// until _Kill clears _request.
		/// </summary>
		private IoStatus _Establish()
		{
			try
			{
				if (_request != null)
					return IoStatus.Ok;

				_request = (HttpWebRequest)WebRequest.Create(_uri);
				_request.AddRange(_position);
				_response = (HttpWebResponse)_request.GetResponse();

				if (_length == -1)
				{
					foreach (string headerKey in _response.Headers.Keys)
					{
						if (headerKey == "Content-Range")
						{
							string headerValue = _response.Headers.Get(headerKey)!;
							// The total comes after the slash, so "bytes 100-999/1000" gives 1000.
							_length = long.Parse(headerValue.Split('/')[1]);
						}
					}
					// ContentLength is the full length only when the range starts at 0; otherwise
					// it is the size of the remaining range.
					if (_length == -1 && _position == 0)
						_length = _response.ContentLength;
					if (_length == -1)
						Log.WriteWarning("[seekableurimediafile] could not determine length for Uri '" + LogRedaction.UrlForLog(_uri.ToString()) + "'");
				}

				_stream = _response.GetResponseStream();
				return IoStatus.Ok;
			}
			catch (WebException e)
			{
				Log.WriteWarning("[seekableurimediafile] while establishing connection: " + e.Message);
				_Kill();
				return _error = IoStatus.FileReadFailure;
			}
			catch (IOException e)
			{
				Log.WriteWarning("[seekableurimediafile] while establishing connection: " + e.Message);
				_Kill();
				return _error = IoStatus.FileReadFailure;
			}
		}

		private void _Kill()
		{
			if (_response != null)
			{
				try { _response.Close(); }
				catch { /* ignore */ }
			}
			if (_stream != null)
			{
				try { _stream.Close(); }
				catch { /* ignore */ }
			}
			_response = null;
			_request = null;
			_stream = null;
		}

		internal override bool IsSeekable { get { return true; } }

		internal override IoStatus SeekCallback(IntPtr userdata, long absolute_byte_offset)
		{
			try
			{
				if (_error != IoStatus.Ok)
					return _error;

				// Unlike the other classes, an offset equal to the known length is rejected here.
				if (absolute_byte_offset < 0 || (_length != -1 && absolute_byte_offset >= _length))
					return IoStatus.InvalidSeek;

				// Seeking to the current position keeps the open connection.
				if (_position == absolute_byte_offset)
					return IoStatus.Ok;

				// kill any existing request/response/stream, and set _position for future connection
				_Kill();
				_iseof = false;
				_position = absolute_byte_offset;
				return IoStatus.Ok;
			}
			catch (Exception e)
			{
				Log.WriteError("[seekableurimediafile] while seeking: " + e);
				_Kill();
				return _error = IoStatus.UnknownFailure;
			}
		}

		/// <summary>
		/// Internal callback wrapper into native code.
		/// </summary>
		internal override IoStatus ReadCallback(IntPtr userdata, IntPtr buf, IntPtr count, out IntPtr out_bytesread)
		{
			out_bytesread = new IntPtr(0);

			if (_error != IoStatus.Ok)
				return _error;

			try
			{
				if (_iseof)
					return IoStatus.Eof;

				// _Establish records its failure in _error, which is what gets returned.
				if (_Establish() != IoStatus.Ok)
					return _error;

				int bytestoread = count.ToInt32();
				int written = 0; // how many bytes have been written to the target output location

				var data = ByteBuffer.Get(count.ToInt32());
				while (bytestoread > 0)
				{
					int bytesread = _stream!.Read(data.Data, written, bytestoread); // how many bytes were read from the source, and written to this loop's destination

					if (bytesread <= 0)
						break;

					written += bytesread;
					bytestoread -= bytesread;
					out_bytesread = new IntPtr(out_bytesread.ToInt32() + bytesread); // a running total of bytes
					_position += bytesread;
				}

				if (bytestoread > 0)
					_iseof = true; // if more data was requested than could be read, assume the source has been exhausted

				if (out_bytesread.ToInt32() == 0)
				{
					data.Release();
					return IoStatus.Eof;
				}

				Marshal.Copy(data.Data, 0, buf, out_bytesread.ToInt32());
				data.Release();
				return IoStatus.Ok;
			}
			catch (Exception e)
			{
				Log.WriteError("[seekableurimediafile] while reading: " + e);
				_Kill();
				_error = IoStatus.FileReadFailure;
			}

			return _error;
		}

		internal override IoStatus TellCallback(IntPtr userdata, out long out_position)
		{
			out_position = _position;

			if (_error != IoStatus.Ok)
				return _error;

			return IoStatus.Ok;
		}

		internal override IoStatus LengthCallback(IntPtr userdata, out long out_length)
		{
			try
			{
				if (_error != IoStatus.Ok)
				{
					out_length = 0;
					return _error;
				}

				// only obtain the length if it's not already known
				if (_length != -1)
				{
					out_length = _length;
					return IoStatus.Ok;
				}

				// An unknown length needs a connection. It can still be -1 if the server sent
				// neither header.
				IoStatus status = _Establish();
				out_length = _length;
				return status;
			}
			catch (Exception e)
			{
				Log.WriteError("[seekableurimediafile] while determining length: " + e);
				out_length = 0;
				return _error = IoStatus.UnknownFailure;
			}
		}

		internal override IoStatus EofCallback(IntPtr userdata, out bool iseof)
		{
			iseof = _iseof;

			if (_error != IoStatus.Ok)
				return _error;

			return IoStatus.Ok;
		}

		public override void InternalClose()
		{
			try
			{
				_Kill();
			}
			catch
			{
			}
		}

		protected override void Dispose(bool disposing)
		{
			_Kill();
			base.Dispose(disposing);
		}
	}

	/// <summary>
	/// This class is used as the parent class to allow us to do callback I/O into a .Net IStreamMediaFile.
	/// It's not intended to be subclassed by anyone other than classes in this file--id est, StreamMediaFile and
	/// SeekableUriMediaFile.
	/// THREAD SAFETY: this class heavily uses static and instance level variables, or locks to prevent
	/// concurrent access.
	/// </summary>
	public abstract class CustomMediaFile : MediaFile
	{
		private readonly object _lock = new object(); // for IDisposable
		private bool _isdisposed;
		private IntPtr _handle;

		// these prevent the callbacks from getting garbage collected while the native side is still active
		private static Native.MediaFileSeekDelegate _seek;
		private static Native.MediaFileReadDelegate _read;
		private static Native.MediaFileTellDelegate _tell;
		private static Native.MediaFileLengthDelegate _length;
		private static Native.MediaFileEofDelegate _eof;
		private static Native.MediaFileCloseDelegate _close;

		// this allows us to recover a known reference to a specific instance of CustomMediaFile when we receive
		// an unqualified callback from C. this is an instance level variable because the callbacks are instance
		// methods.
		private GCHandle _gchandle;

		static CustomMediaFile()
		{
			_seek = CallbackableSeekCallback;
			_read = CallbackableReadCallback;
			_tell = CallbackableTellCallback;
			_length = CallbackableLengthCallback;
			_eof = CallbackableEofCallback;
			_close = CallbackableCloseCallback;
		}

		internal void InitializeHandle(int buffersize = 32768)
		{
			// A Normal handle keeps the instance reachable until native close invokes
			// CloseCallback.
			_gchandle = GCHandle.Alloc(this, GCHandleType.Normal);

			// The GCHandle pointer passed as userdata is how the static callbacks find this
			// instance again.
			IoStatus status = Native.raltadex_mediafile_open_custom(IsSeekable, _seek, _read, _tell, _length, _eof, _close, GCHandle.ToIntPtr(_gchandle), out IntPtr unbufferedhandle);
			if (status != IoStatus.Ok)
			{
				_gchandle.Free();
				throw new Exception("[mediafile] failed to open custom: " + status);
			}

			// The buffered handle wraps the unbuffered one, and only the buffered handle is kept.
			status = Native.raltadex_mediafile_open_buffered(unbufferedhandle, out _handle, buffersize);
			if (status != IoStatus.Ok)
			{
				_gchandle.Free();
				throw new Exception("[mediafile] failed to open buffered: " + status);
			}
		}

		// static explicitly converts each callback IntPtr into an object instance via the corresponding GCHandle stored in IntPtr
		// and invokes it.
		internal static IoStatus CallbackableSeekCallback(IntPtr userdata, long absolute_byte_offset)
		{
			return ((CustomMediaFile)GCHandle.FromIntPtr(userdata).Target!).SeekCallback(userdata, absolute_byte_offset);
		}

		internal static IoStatus CallbackableReadCallback(IntPtr userdata, IntPtr buf, IntPtr count, out IntPtr out_bytesread)
		{
			return ((CustomMediaFile)GCHandle.FromIntPtr(userdata).Target!).ReadCallback(userdata, buf, count, out out_bytesread);
		}

		internal static IoStatus CallbackableTellCallback(IntPtr userdata, out long out_position)
		{
			return ((CustomMediaFile)GCHandle.FromIntPtr(userdata).Target!).TellCallback(userdata, out out_position);
		}

		internal static IoStatus CallbackableLengthCallback(IntPtr userdata, out long out_length)
		{
			return ((CustomMediaFile)GCHandle.FromIntPtr(userdata).Target!).LengthCallback(userdata, out out_length);
		}

		internal static IoStatus CallbackableEofCallback(IntPtr userdata, out bool iseof)
		{
			return ((CustomMediaFile)GCHandle.FromIntPtr(userdata).Target!).EofCallback(userdata, out iseof);
		}

		internal static IoStatus CallbackableCloseCallback(IntPtr userdata)
		{
			return ((CustomMediaFile)GCHandle.FromIntPtr(userdata).Target!).CloseCallback(userdata);
		}

		/// <summary>
		/// After this, userdata no longer resolves to an instance, so native code must make no
		/// further callbacks with it.
		/// </summary>
		private IoStatus CloseCallback(IntPtr userdata)
		{
			if (this._gchandle.IsAllocated)
				this._gchandle.Free();

			return IoStatus.Ok;
		}

		protected override void Dispose(bool disposing)
		{
			lock (_lock)
			{
				if (_isdisposed)
					return;

				_isdisposed = true;

				Dispose(true);
				if (_handle != IntPtr.Zero)
				{
					Native.raltadex_mediafile_close(_handle);
					_handle = IntPtr.Zero;
				}

				GC.SuppressFinalize(this);
			}

			base.Dispose(disposing);
		}

		internal abstract bool IsSeekable { get; }

		// none of these are to be invoked externally
		internal abstract IoStatus SeekCallback(IntPtr userdata, long absolute_byte_offset);

		internal abstract IoStatus ReadCallback(IntPtr userdata, IntPtr buf, IntPtr count, out IntPtr out_bytesread);

		internal abstract IoStatus TellCallback(IntPtr userdata, out long out_position);

		internal abstract IoStatus LengthCallback(IntPtr userdata, out long out_length);

		internal abstract IoStatus EofCallback(IntPtr userdata, out bool iseof);

		public override IntPtr Handle { get { return _handle; } }
	}
}
