/*
 * Supplies image bytes from a local file path in three ways: an opened read stream, a
 * memory-mapped view passed to a callback, or an asynchronous full read passed to
 * ImageSpecUtil.FinishLoad. Equality and hashing use both the path and the desired texture size,
 * so one path at two sizes gives two distinct specs.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Base;

namespace QuameRio
{
	/// <summary>
	/// An image in a file on this machine.
	/// </summary>
	public sealed class FileImageSpec : ImageSpec
	{
		public string Path { get; }

		public FileImageSpec (string path, int desired_texture_size) :
			base (desired_texture_size)
		{
			Path = path;
		}

		public override Stream GetImageStream (ImageLoadOptions opts = null)
		{
			return File.OpenRead (Path);
		}

		public override void GetImageData (Action<IntPtr, int> dataCb, ImageLoadOptions opts = null)
		{
			// The pointer passed to dataCb is usable only during the call; the mapping is released
			// when the using block ends.
			using (var mapped = Utils.MappedFileCache.AcquireMappedFile (Path))
				dataCb (mapped.BytesPtr, (int)mapped.Size);
		}

		public override async void Load (IImageSpecHelper helper, Action<ImageSpecLoadResult> cb_result, ImageLoadOptions opts = null)
		{
			byte[] data;
			// Only the file read is inside the try; a failure there reaches cb_result as an
			// ErrorMessage, and FinishLoad is then never called.
			try {
				data = await File.ReadAllBytesAsync (Path);
			} catch (Exception e) {
				cb_result (new ImageSpecLoadResult { ErrorMessage = e.Message });
				return;
			}
			ImageSpecUtil.FinishLoad (this, helper, DesiredTextureSize, data, data.Length, cb_result, TextureDataEncoding.ENCODED_AUTODETECT);
		}

		public override string ToString ()
		{
			return string.Format ("FileImageSpec[Path={0},base={1}]", Path, base.ToString ());
		}

		public override int GetHashCode ()
		{
			return Path.GetHashCode () ^ DesiredTextureSize;
		}

		public override bool Equals (object obj)
		{
			return obj is FileImageSpec other && other.Path == Path && other.DesiredTextureSize == DesiredTextureSize;
		}
	}
}
