using System;
using System.Runtime.InteropServices;
using System.Threading;
using Zalsabex.Logging;
using System;

namespace Zendazo.Api
{
	/// <summary>
	/// Producer-consumer frame streamer using a ring buffer.
	///
	/// Producer: AfterRender() — cheap pixel memcpy + signal
	/// Consumer: worker thread — encode + send
	/// </summary>
	public class FrameStreamer : IDisposable
	{
		static readonly Zalsabex.Logging.Logger Log = new Zalsabex.Logging.Logger(
			"broo/api/framestreamer",
			"quilldebug",
			Zalsabex.BitsManagement.Bits.Gate("zalsabex.client.quill.debug"),
			null,
			null,
			false);

		const int BUFFER_SIZE = 16;
		class FrameSlot
		{
			/// <summary>
			/// Sign encodes the slot state so the worker can tell a half-written frame from a
			/// finished one without a lock.
			/// </summary>
			public long Timestamp; // 0 = empty, -ts = writing, +ts = complete
			public IntPtr Pixels;  // allocated once at startup
			public int PixelBufferSize; // allocated size
			public int Width;
			public int Height;
		}

		readonly FrameSlot[] _slots = new FrameSlot[BUFFER_SIZE];
		int _tail;  // next slot to write (AfterRender)
		int _head;  // next slot to read (worker)
		readonly ManualResetEventSlim _signal = new ManualResetEventSlim(false);
		readonly Thread _workerThread;
		readonly IFrameStreamEncoder _encoder;
		volatile bool _running;
		int _stopRequested;
		int _activePushes;
		int _completionStarted;
		volatile int _workerCurrentSlot = -1;
		int _workerLeft;
		readonly ManualResetEventSlim _completionFinished = new ManualResetEventSlim(false);
		public Action<long, string, int, int> OnFrameReady;

		/// <summary>
		/// With a 16-slot ring this holds about 0.8 s of frames before the producer laps the
		/// worker.
		/// </summary>
		const int MIN_FRAME_INTERVAL_MS = 50; // 20fps max
		long _lastFrameTs;
		bool _oversizedFrameLogged;

		public FrameStreamer(IFrameStreamEncoder encoder, int maxWidth = 3840, int maxHeight = 2160)
		{
			_encoder = encoder ?? throw new ArgumentNullException(nameof(encoder));
			// Default 3840*2160*4 = 33,177,600 bytes per slot, about 530 MB unmanaged for 16
			// slots, allocated once and reused.
			var maxBytes = maxWidth * maxHeight * 4;
			for (int i = 0; i < BUFFER_SIZE; i++)
			{
				_slots[i] = new FrameSlot
				{
					Pixels = Marshal.AllocHGlobal(maxBytes),
					PixelBufferSize = maxBytes,
				};
			}
			_running = true;
			_workerThread = new Thread(WorkerLoop) { Name = "FrameStreamer", IsBackground = true };
			_workerThread.Start();
		}

		/// <summary>
		/// Producer: called from AfterRender() — drops frames arriving within 50ms
		/// of the previous one to stay within the 20fps limit.
		/// - Take the slot at tail
		/// - Copy RGBA pixels to slot buffer
		/// - Mark complete
		/// - Signal worker
		/// </summary>
		public void PushFrame(byte[] rgbaPixels, int width, int height)
		{
			if (!_running) return;
			// The count lets CompleteShutdown wait for in-flight copies before freeing slot
			// memory; _running is checked again after the increment to close the race with
			// RequestStop.
			Interlocked.Increment(ref _activePushes);
			try
			{
				if (!_running) return;
				PushFrameCore(rgbaPixels, width, height);
			}
			finally
			{
				Interlocked.Decrement(ref _activePushes);
			}
		}

		void PushFrameCore(byte[] rgbaPixels, int width, int height)
		{
			var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

			// Dropped frames never reach the ring, so the worker sees at most one frame per 50 ms.
			if (now - _lastFrameTs < MIN_FRAME_INTERVAL_MS)
				return;

			_lastFrameTs = now;

			var tail = Volatile.Read(ref _tail);
			var slot = _slots[tail];

			if (width <= 0 || height <= 0)
				return;

			var n = width * height * 4;
			if (n > slot.PixelBufferSize)
			{
				if (!_oversizedFrameLogged)
				{
					Log.WriteWarning($"frame {width}×{height} ({n} bytes) exceeds slot buffer ({slot.PixelBufferSize} bytes) — dropping. " +
						$"Increase maxWidth/maxHeight at FrameStreamer construction to capture this resolution.");
					_oversizedFrameLogged = true;
				}
				return;
			}

			// Marks the slot as being written before the copy so a worker reading concurrently
			// sees ts <= 0 or a changed timestamp.
			slot.Timestamp = -now; // negative = writing
			Thread.MemoryBarrier();

			Marshal.Copy(rgbaPixels, 0, slot.Pixels, n);
			slot.Width = width;
			slot.Height = height;
			slot.Timestamp = now; // positive = complete

			Thread.MemoryBarrier();
			// The tail advances without checking the head, so a fast producer overwrites unsent
			// slots; the worker detects this through the timestamp recheck.
			Volatile.Write(ref _tail, (Volatile.Read(ref _tail) + 1) % BUFFER_SIZE);
			_signal.Set();
		}

		/// <summary>
		/// Worker thread: encode and send frames in ring order.
		/// - Wait for complete frame in _head
		/// - Skip if already sent (ts not newer)
		/// - Copy pixels, verify the slot was not overwritten
		/// - Encode and send
		/// - Advance head
		/// </summary>
		void WorkerLoop()
		{
			try
			{
				long lastSentTs = 0;

				while (_running)
				{
					var head = Volatile.Read(ref _head);
					var tail = Volatile.Read(ref _tail);

					if (head == tail)
					{
						// The timeout bounds how long a missed signal or a stop request can go
						// unnoticed.
						_signal.Wait(100);
						_signal.Reset();
						continue;
					}

					var slot = _slots[head];
					var ts = Interlocked.Read(ref slot.Timestamp);

					if (ts <= 0)
					{
						Thread.SpinWait(100);
						continue;
					}

					// Slots still holding an older frame from a previous lap are skipped rather
					// than resent.
					if (ts <= lastSentTs)
					{
						Interlocked.Exchange(ref _head, (head + 1) % BUFFER_SIZE);
						continue;
					}

					// Guards the size computed next from a header half-updated by the producer,
					// which could overrun the slot buffer.
					var copyWidth = slot.Width;
					var copyHeight = slot.Height;
					if (IsDimensionTorn(copyWidth, copyHeight, slot.PixelBufferSize))
					{
						Thread.SpinWait(100);
						continue;
					}

					// Copy pixels out before acting on ts — Width/Height/Pixels/Timestamp are not
					// written atomically, so a producer that overwrote this slot mid-read will
					// expose a consistent-looking (but wrong-dimension) header. We do the
					// memcpy first, read the timestamp last, and reject the frame if it changed.
					var n = copyWidth * copyHeight * 4;
					// Published so shutdown will not free the slot this copy is reading.
					_workerCurrentSlot = head;
					var pixelsCopy = new byte[n];
					Marshal.Copy(slot.Pixels, pixelsCopy, 0, n);
					_workerCurrentSlot = -1;

					Thread.MemoryBarrier();
					var afterTs = Interlocked.Read(ref slot.Timestamp);
					if (ts != afterTs)
					{
						// Producer raced us. Walk forward to the next complete slot that is
						// not newer than the overwritten frame, or wait if a full lap around
						// the ring finds none.
						var discardedTs = Math.Abs(afterTs);
						var startSlot = head;
						long afterTs2;
						do
						{
							head = (head + 1) % BUFFER_SIZE;
							if (head == startSlot)
							{
								_signal.Wait(MIN_FRAME_INTERVAL_MS);
								_signal.Reset();
								break;
							}
							afterTs2 = Interlocked.Read(ref _slots[head].Timestamp);
						} while (afterTs2 <= 0 || afterTs2 > discardedTs);
						Interlocked.Exchange(ref _head, head);
						continue;
					}

					try
					{
						string base64 = _encoder.EncodeBase64(pixelsCopy, copyWidth, copyHeight);
						OnFrameReady?.Invoke(ts, base64, copyWidth, copyHeight);
						lastSentTs = ts;
					}
					catch (Exception ex)
					{
						Log.WriteError("encode/send error: " + ex.Message);
					}

					Interlocked.Exchange(ref _head, (head + 1) % BUFFER_SIZE);
				}
			}
			finally
			{
				Volatile.Write(ref _workerLeft, 1);
			}
		}

		public void RequestStop()
		{
			if (Interlocked.Exchange(ref _stopRequested, 1) != 0) return;
			_running = false;
			_signal.Set();
		}

		public void CompleteShutdown()
		{
			RequestStop();
			if (Interlocked.CompareExchange(ref _completionStarted, 1, 0) != 0)
			{
				_completionFinished.Wait();
				return;
			}
			try
			{
				// If the worker or a push outlives these waits, the buffers are leaked instead of
				// freed under them.
				var workerExited = _workerThread.Join(5000);
				var pushesDrained = SpinWait.SpinUntil(() => Volatile.Read(ref _activePushes) == 0, 5000);
				var workerLeft = workerExited
					|| SpinWait.SpinUntil(() => Volatile.Read(ref _workerLeft) == 1, 200);
				if (!pushesDrained || !workerLeft)
				{
					Log.WriteWarning("frame producer or worker still active after shutdown, leaking buffers to avoid UAF");
					return;
				}
				var currentSlot = _workerCurrentSlot;
				for (int i = 0; i < BUFFER_SIZE; i++)
				{
					if (i == currentSlot)
					{
						// Worker is still mid-Marshal.Copy on this slot — freeing would be UAF.
						Log.WriteWarning($"worker still in slot {i} after shutdown — leaking {_slots[i].PixelBufferSize} bytes to avoid UAF");
						continue;
					}
					if (_slots[i].Pixels != IntPtr.Zero)
					{
						Marshal.FreeHGlobal(_slots[i].Pixels);
						_slots[i].Pixels = IntPtr.Zero;
					}
				}
			}
			finally
			{
				_completionFinished.Set();
			}
		}

		public void Dispose()
		{
			RequestStop();
			CompleteShutdown();
		}

		/// <summary>
		/// Computed in long so large width*height cannot overflow into a small positive size.
		/// </summary>
		internal static bool IsDimensionTorn(int width, int height, int pixelBufferSize)
		{
			var requiredBytes = (long)width * (long)height * 4;
			return requiredBytes <= 0 || requiredBytes > pixelBufferSize;
		}
	}
}
