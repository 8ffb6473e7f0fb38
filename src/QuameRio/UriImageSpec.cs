using System;
using System.IO;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Base;

namespace QuameRio
{
	/// <summary>
	/// An image fetched over HTTP. Seq is the server's version of the image, so a changed image
	/// gives a different spec.
	/// </summary>
	public sealed class UriImageSpec : ImageSpec
	{
		static readonly HttpClient _http = new HttpClient ();

		public string Uri { get; }
		public int Seq { get; set; }

		public UriImageSpec (string uri, int desired_texture_size, bool cacheable = true) :
			base (desired_texture_size)
		{
			Uri = uri;
			Cacheable = cacheable;
		}

		byte[] Fetch (ImageLoadOptions opts)
		{
			return FetchAsync (opts).GetAwaiter ().GetResult ();
		}

		/// <summary>
		/// The response body; with a BodyIdleTimeoutMs, a body that sends nothing for that long
		/// fails the fetch.
		/// </summary>
		async Task<byte[]> FetchAsync (ImageLoadOptions opts)
		{
			var idle = opts?.BodyIdleTimeoutMs ?? 0;
			using var cts = new CancellationTokenSource ();
			using var response = await _http.GetAsync (Uri, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait (false);
			response.EnsureSuccessStatusCode ();
			using var body = await response.Content.ReadAsStreamAsync ().ConfigureAwait (false);
			var output = new MemoryStream ();
			var buffer = new byte[64 * 1024];
			while (true) {
				if (idle > 0)
					cts.CancelAfter (idle);
				var n = await body.ReadAsync (buffer, 0, buffer.Length, cts.Token).ConfigureAwait (false);
				if (n == 0)
					break;
				output.Write (buffer, 0, n);
			}
			return output.ToArray ();
		}

		public override Stream GetImageStream (ImageLoadOptions opts = null)
		{
			return new MemoryStream (Fetch (opts));
		}

		public override void GetImageData (Action<IntPtr, int> dataCb, ImageLoadOptions opts = null)
		{
			var data = Fetch (opts);
			var pinner = GCHandle.Alloc (data, GCHandleType.Pinned);
			try {
				dataCb (pinner.AddrOfPinnedObject (), data.Length);
			} finally {
				pinner.Free ();
			}
		}

		public override async void Load (IImageSpecHelper helper, Action<ImageSpecLoadResult> cb_result, ImageLoadOptions opts = null)
		{
			byte[] data;
			try {
				data = await FetchAsync (opts);
			} catch (Exception e) {
				cb_result (new ImageSpecLoadResult { ErrorMessage = e.Message });
				return;
			}
			ImageSpecUtil.FinishLoad (this, helper, DesiredTextureSize, data, data.Length, cb_result, TextureDataEncoding.ENCODED_AUTODETECT);
		}

		public override string ToString ()
		{
			return string.Format ("UriImageSpec[Uri={0},Seq={1},base={2}]", Uri, Seq, base.ToString ());
		}

		public override int GetHashCode ()
		{
			return Uri.GetHashCode () ^ DesiredTextureSize ^ Seq;
		}

		public override bool Equals (object obj)
		{
			return obj is UriImageSpec other && other.Uri == Uri && other.DesiredTextureSize == DesiredTextureSize && other.Seq == Seq;
		}
	}
}
