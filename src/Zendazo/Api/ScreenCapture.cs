/*
 * Turns per-frame render callbacks into screenshots and recorded frames. RequestScreenshot and
 * StartRecording/OnStateChanged only set flags. AfterRender, called after each frame, works out
 * the framebuffer size for the current render mode and waits until the backbuffer has been swapped
 * and the target is current. It then reads the pixels once, delivers a PNG to the screenshot
 * callback and/or pushes the RGBA frame to the FrameStreamer. Recording captures the first frame
 * and then one frame after each state change, and stops after maxFrames pushes.
 */
using System;
using System.Diagnostics;
using QuameRio;
using Meltelio;

namespace Zendazo.Api
{
	/// <summary>
	/// Captures screenshots and recordings from the OpenGL framebuffer.
	///
	/// Capture waits for a swapped backbuffer and an up-to-date target
	/// framebuffer, and reads from the offscreen framebuffer when rendering
	/// headless.
	/// </summary>
	public class ScreenCapture
	{
		readonly QuameRio.Engine _engine;
		bool _screenshotRequested;
		Action<byte[]> _screenshotCallback;
		bool _recording;
		int _maxFrames;
		int _streamedFrameCount;
		Stopwatch _recordingSw;
		/// <summary>
		/// Cleared after each pushed frame, so a new frame is captured only after OnStateChanged
		/// sets it again.
		/// </summary>
		bool _captureNextFrame;
		bool _noFboLogged;
		/// <summary>
		/// Logs a zero-size area once. It is reset after a valid size so that a later zero area
		/// logs again.
		/// </summary>
		bool _zeroAreaLogged;
		FrameStreamer _streamer;

		[System.Runtime.InteropServices.DllImport("opengl32", EntryPoint = "glReadPixels")]
		private static extern void glReadPixels(int x, int y, int width, int height, int format, int type, IntPtr pixels);

		[System.Runtime.InteropServices.DllImport("opengl32", EntryPoint = "glPixelStorei")]
		private static extern void glPixelStorei(int pname, int param);

		const string GL_LIB = "opengl32";
		const int GL_RGBA = 0x1908;
		const int GL_UNSIGNED_BYTE = 0x1401;
		const int GL_PACK_ALIGNMENT = 0x0D05;

		public bool IsCaptureRequested => _screenshotRequested || _captureNextFrame;
		public bool IsRecording => _recording;
		public int RecordedFrameCount => _streamedFrameCount;
		/// <summary>
		/// RecordedFrameCount and StreamedFrameCount read the same counter.
		/// </summary>
		public int StreamedFrameCount => _streamedFrameCount;

		/// <summary>
		/// Set the FrameStreamer for live push capture.
		/// When set, recording pushes frames directly to the streamer
		/// instead of caching them for later batch retrieval.
		/// </summary>
		public void SetFrameStreamer(FrameStreamer streamer)
		{
			_streamer = streamer;
		}

		public ScreenCapture(QuameRio.Engine engine)
		{
			_engine = engine;
		}

		/// <summary>
		/// Schedules a PNG capture for the next rendered frame. The encoded PNG
		/// bytes are delivered to <paramref name="callback"/> from inside AfterRender.
		/// </summary>
		public void RequestScreenshot(Action<byte[]> callback)
		{
			_screenshotCallback = callback;
			_screenshotRequested = true;
		}

		public void StartRecording(int maxFrames = 200)
		{
			_recording = true;
			_maxFrames = maxFrames;
			_streamedFrameCount = 0;
			_recordingSw = Stopwatch.StartNew();
			_captureNextFrame = true;
		}

		/// <summary>
		/// Frames were pushed to the streamer as they were captured, so nothing is returned. The
		/// frame count is kept until the next StartRecording.
		/// </summary>
		public byte[] StopRecording()
		{
			_recording = false;
			_captureNextFrame = false;
			// Push mode: frames were already streamed to client during recording.
			return Array.Empty<byte>();
		}

		public void OnStateChanged()
		{
			if (_recording && _streamedFrameCount < _maxFrames)
				_captureNextFrame = true;
		}

		public void AfterRender()
		{
			if (!_screenshotRequested && !_captureNextFrame) return;

			int width, height;
			// Size source: the render FBO when headless, else the bound target framebuffer, else
			// the window area times the scale factor. For example, an 800x600 area at scale 1.5
			// gives 1200x900; the int cast truncates fractions.
			if (HeadlessRender.Enabled)
			{
				var s = _engine.DeviceTarget.RenderFboSize;
				width = s.Width;
				height = s.Height;
				if (!_engine.DeviceTarget.HasOffscreenRenderTarget)
				{
					if (!_noFboLogged)
					{
						Base.Log.WriteError("[broo/api] headless capture has no offscreen framebuffer");
						_noFboLogged = true;
					}
					// The screenshot callback receives an empty array and the pending record frame
					// is dropped, but recording stays on.
					FailPendingCaptures();
					return;
				}
			}
			else if (_engine.DeviceTarget.TargetFramebufferId != 0)
			{
				var s = _engine.DeviceTarget.TargetFramebufferSize;
				width = s.Width;
				height = s.Height;
			}
			else
			{
				var area = _engine.Window.RenderAreaSize;
				var scale = _engine.ScaleFactor;
				width = (int)(area.Width * scale);
				height = (int)(area.Height * scale);
			}

			// These returns leave the requests pending, so they are retried on a later frame.
			if (!_engine.DeviceTarget.SwappedBufferOnce) return;
			if (!_engine.DeviceTarget.TargetFramebufferCurrent) return;

			if (width <= 0 || height <= 0)
			{
				if (!_zeroAreaLogged)
				{
					Base.Log.WriteWarning($"[broo/api] capture waiting, render area is {width}x{height}");
					_zeroAreaLogged = true;
				}
				return;
			}
			_zeroAreaLogged = false;

			var doScreenshot = _screenshotRequested;
			// Without a streamer, a record request is never served or cleared.
			var doRecordFrame = _captureNextFrame && _recording && _streamer != null;
			if (!doScreenshot && !doRecordFrame)
				return;

			// One framebuffer read serves both the screenshot and the recorded frame.
			var rgbaPixels = ReadFramebuffer(width, height);

			if (doScreenshot)
			{
				// The request and callback are cleared before invoking, so the callback can
				// schedule a new screenshot.
				_screenshotRequested = false;
				var cb = _screenshotCallback;
				_screenshotCallback = null;
				if (cb != null)
				{
					var pngBytes = EncodePng(rgbaPixels, width, height);
					cb(pngBytes);
				}
			}

			if (doRecordFrame)
			{
				_captureNextFrame = false;
				_streamer.PushFrame(rgbaPixels, width, height);
				// Counts every push, including frames FrameStreamer drops for arriving within 50
				// ms of the previous one.
				_streamedFrameCount++;
				if (_streamedFrameCount >= _maxFrames)
					_recording = false;
			}
		}

		void FailPendingScreenshot()
		{
			if (!_screenshotRequested) return;
			_screenshotRequested = false;
			var cb = _screenshotCallback;
			_screenshotCallback = null;
			// Pending screenshot requests get an empty array rather than no callback.
			cb?.Invoke(Array.Empty<byte>());
		}

		void FailPendingCaptures()
		{
			FailPendingScreenshot();
			_captureNextFrame = false;
		}

		/// <summary>
		/// Reads RGBA pixels from the offscreen or target framebuffer (or the
		/// default one when none is bound) and flips them to top-down row order.
		/// </summary>
		byte[] ReadFramebuffer(int width, int height)
		{
			var row = width * 4;
			var pixels = new byte[row * height];
			// Pinned so the native read can write straight into the managed array; it is released
			// in the finally block.
			var pinned = System.Runtime.InteropServices.GCHandle.Alloc(pixels, System.Runtime.InteropServices.GCHandleType.Pinned);
			var fboId = HeadlessRender.Enabled && _engine.DeviceTarget.HasOffscreenRenderTarget
				? _engine.DeviceTarget.RenderFboId
				: _engine.DeviceTarget.TargetFramebufferId;
			var boundFbo = fboId != 0;
			try
			{
				if (boundFbo)
					QuameRio.OpenGL.Gl.glBindFramebuffer(0x8CA8, fboId);
				// Alignment 1 makes each row occupy exactly width*4 bytes, matching the buffer
				// size.
				glPixelStorei(GL_PACK_ALIGNMENT, 1);
				glReadPixels(0, 0, width, height, GL_RGBA, GL_UNSIGNED_BYTE, pinned.AddrOfPinnedObject());
			}
			finally
			{
				if (boundFbo)
					QuameRio.OpenGL.Gl.glBindFramebuffer(0x8CA8, 0u);
				pinned.Free();
			}

			var flipped = new byte[pixels.Length];
			for (int y = 0; y < height; y++)
				Buffer.BlockCopy(pixels, (height - 1 - y) * row, flipped, y * row, row);
			return flipped;
		}

		unsafe byte[] EncodePng(byte[] rgbaPixels, int width, int height)
		{
			fixed (byte* ptr = rgbaPixels)
			{
				byte* encoded;
				int encodedSize;
				var result = PNG.EncodeData(ptr, width * 4, width, height, 4, 6, out encoded, out encodedSize);
				// An encoder failure yields an empty array. On success the native buffer is copied
				// out and then freed.
				if (result != 0) return Array.Empty<byte>();
				var outData = new byte[encodedSize];
				System.Runtime.InteropServices.Marshal.Copy((IntPtr)encoded, outData, 0, encodedSize);
				PNG.FreeEncodeData(encoded);
				return outData;
			}
		}
	}
}
