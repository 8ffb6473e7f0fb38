/*
 * Wraps encoded image bytes as an image source. The bytes come either from an array through
 * ByteBuffer.Get or from an existing ByteBuffer. Load passes them to FinishLoad with the caller's
 * desired texture size and lets the format be autodetected. Equality and hashing follow the buffer
 * reference.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Base;
using QuameRio;

namespace QuameRio
{
	public sealed class BytesImageSpec : ImageSpec
	{
		readonly ByteBuffer _data;
		
		public BytesImageSpec (byte[] data, int desired_texture_size) :
			base (desired_texture_size)
		{
			_data = ByteBuffer.Get (data);
		}
		public BytesImageSpec (ByteBuffer data, int desired_texture_size) :
			base (desired_texture_size)
		{
			_data = data;
		}

		public override Stream GetImageStream (ImageLoadOptions opts = null)
		{
			return _data.ToStream ();
		}

		public override void GetImageData (Action<IntPtr,int> dataCb, ImageLoadOptions opts = null)
		{
			// Pinning stops the collector from moving the array while the callback reads it
			// through a raw pointer. The pointer is no longer valid once Free runs after the
			// callback returns.
			var pinner = GCHandle.Alloc (_data.Data, GCHandleType.Pinned);
			try {
				dataCb (pinner.AddrOfPinnedObject (), _data.Length);
			} finally {
				pinner.Free ();
			}
		}

		public override void Load (IImageSpecHelper helper, Action<ImageSpecLoadResult> cb_result, ImageLoadOptions opts = null)
		{
			ImageSpecUtil.FinishLoad (this, helper, DesiredTextureSize, _data.Data, _data.Length, cb_result, TextureDataEncoding.ENCODED_AUTODETECT);
		}

		public ByteBuffer Bytes{ 
			get {
				return _data;
			}
		}

		public override string ToString ()
		{
			return string.Format("BytesImageSpec[Length={0},base={1}]", _data.Length, base.ToString ());
		}

		public override int GetHashCode ()
		{
			return _data.GetHashCode ();
		}

		public override bool Equals (object obj)
		{
			BytesImageSpec other = obj as BytesImageSpec;
			if (other == null)
				return false;

			return (object)other._data == (object)_data;
		}
	}
}
