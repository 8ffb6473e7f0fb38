/*
 * Thin wrapper over a native encoder handle that converts the native write and finish results into
 * Status values.
 */
using System;

namespace Zalsabex.Media
{
	internal class Encoder : IEncoder
	{
		IntPtr _handle;

		public Encoder(IntPtr handle)
		{
			_handle = handle;
		}

		public Status Write(int[] buf, int nframes) {
			return Native.ConvertEncoderStatus(Native.raltadex_encoder_write_frames(_handle, buf, nframes));
		}

		public Status Finish() {
			return Native.ConvertEncoderStatus(Native.raltadex_encoder_finish(_handle));
		}

		/// <summary>
		/// Zeroing the handle makes a second Dispose skip the native delete.
		/// </summary>
		public void Dispose() {
			if (_handle != IntPtr.Zero) {
				Native.raltadex_encoder_delete(_handle);
				_handle = IntPtr.Zero;
			}
		}
	}
}
