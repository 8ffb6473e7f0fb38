using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace Meltelio
{
	/// <summary>
	/// Reference-counted block of unmanaged memory holding pixel data. A new buffer holds one
	/// reference; Retain adds one and Release drops one, and the memory is freed when the last is
	/// dropped (or by the finalizer, for a buffer nobody released).
	/// </summary>
	public unsafe sealed class MemoryBuffer
	{
		private IntPtr _data;
		private int _refcount = 1;

		public MemoryBuffer (int length)
		{
			if (length < 0)
				throw new ArgumentOutOfRangeException (nameof (length));
			Length = length;
			// At least one byte, so a zero-length buffer still has a valid pointer.
			_data = Marshal.AllocHGlobal (Math.Max (length, 1));
		}

		~MemoryBuffer ()
		{
			Free ();
		}

		public int Length { get; }

		public byte* Data {
			get {
				if (_data == IntPtr.Zero)
					throw new ObjectDisposedException ("MemoryBuffer");
				return (byte*)_data;
			}
		}

		public MemoryBuffer Retain ()
		{
			if (Interlocked.Increment (ref _refcount) <= 1)
				throw new ObjectDisposedException ("MemoryBuffer");
			return this;
		}

		public void Release ()
		{
			var left = Interlocked.Decrement (ref _refcount);
			if (left == 0) {
				Free ();
				GC.SuppressFinalize (this);
			} else if (left < 0) {
				throw new InvalidOperationException ("MemoryBuffer released more often than retained");
			}
		}

		/// <summary>
		/// A new buffer holding a copy of the bytes, with one reference owned by the caller.
		/// </summary>
		public MemoryBuffer Copy ()
		{
			var copy = new MemoryBuffer (Length);
			System.Buffer.MemoryCopy (Data, copy.Data, Length, Length);
			return copy;
		}

		/// <summary>
		/// A read-only stream over the bytes; it does not hold a reference, so the buffer must
		/// stay retained while the stream is read.
		/// </summary>
		public Stream GetStream ()
		{
			return new UnmanagedMemoryStream (Data, Length);
		}

		public void CopyTo (Stream output)
		{
			output.Write (new ReadOnlySpan<byte> (Data, Length));
		}

		/// <summary>
		/// Copies count bytes from offset srcoffset of this buffer to offset destoffset of dest.
		/// </summary>
		public void CopyTo (byte[] dest, int srcoffset, int destoffset, int count)
		{
			if (srcoffset < 0 || count < 0 || srcoffset + count > Length)
				throw new ArgumentOutOfRangeException (nameof (count));
			new ReadOnlySpan<byte> (Data + srcoffset, count).CopyTo (new Span<byte> (dest, destoffset, count));
		}

		/// <summary>
		/// Copies count bytes from offset srcoffset of src to offset destoffset of this buffer.
		/// </summary>
		public void CopyFrom (byte[] src, int srcoffset, int destoffset, int count)
		{
			if (destoffset < 0 || count < 0 || destoffset + count > Length)
				throw new ArgumentOutOfRangeException (nameof (count));
			new ReadOnlySpan<byte> (src, srcoffset, count).CopyTo (new Span<byte> (Data + destoffset, count));
		}

		private void Free ()
		{
			var p = Interlocked.Exchange (ref _data, IntPtr.Zero);
			if (p != IntPtr.Zero)
				Marshal.FreeHGlobal (p);
		}
	}
}
