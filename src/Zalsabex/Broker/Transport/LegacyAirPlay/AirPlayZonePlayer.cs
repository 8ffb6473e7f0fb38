/*
 * Plays one zone's audio stream to a set of legacy AirPlay device groups. StartStream builds the
 * output stream, and _Prepare connects and prepares every client in every group. A background
 * thread then feeds the prepared clients, pacing 352-frame packets against wall-clock time. Pause
 * and end flush the clients and tear them down after 5 s unless a new start intervenes. _start_seq
 * invalidates pending prepares and delayed teardowns, while _stream_seq stops the streaming thread
 * and heartbeats.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Base;
using Zalsabex.Audio;
using Zalsabex.Broker.Api;
using CalriRio;
using Eldelin;

namespace Zalsabex.Broker.Transport.LegacyAirPlay
{
	public sealed class AirPlayZonePlayer : ZonePlayerBase, IDisposable
	{
		public AirPlayZonePlayer(State state, IEnumerable<Endpoint> realeps, IEnumerable<AirPlayEndpointIntegration> eps) :
			base(state, realeps)
		{
			// _devices holds the top-level devices; each may contain several clients in its
			// Devices list.
			_eps = eps.ToList();
			_devices = eps.Select(x => x.Device).ToList();

			foreach (var e in eps)
			{
				e.PlaybackPrevented += ev_playbackprevented;
			}
		}

		// It would be nicer if this used reference counting, but
		// 1) we have not one endpoint per-device, but rather one endpoint per
		// top-level device, so if that's all we need to worry about, we're fine
		// 2) this isn't really a proper long-term use case (you can't really
		// reconnect a device that is using PREVENT_PLAYBACK ...)
		void ev_playbackprevented(AirPlayEndpointIntegration ep)
		{
			Log.WriteWarning("[airplay] playback prevented, tearing down");

			// Only clients that were streaming are torn down, each disconnected once its teardown
			// answers. The endpoints then drop their cached metadata so it is resent later.
			foreach (var device in _current_devices)
			{
				if (device.Client != null)
				{
					device.Client.Teardown(result =>
					{
						device.Disconnect();
					});
				}
			}

			foreach (var e in _eps)
			{
				e.NotifyTeardown();
			}
		}

		/// <summary>
		/// Reads from whichever stream is current and returns the number of legacy frames copied. A
		/// missing or disposed stream yields 0, which the streaming loop treats as end of stream.
		/// </summary>
		int _ReadFrames(byte[] buf, int off, int frames, long stream_frame)
		{
			try
			{
				var stream = _stream;
				if (stream == null)
					return 0;

				var bbuf = new AudioBuffer(stream.Env);
				var rd = stream.Read(bbuf, (int)stream.Format.LegacyFramesToSamples(frames));
				if (rd == 0)
					return 0;
				Buffer.BlockCopy(bbuf.ByteBuffer, 0, buf, off, AudioStreamUtil.ComputeByteBufferSize(stream.Format, rd));
				return stream.Format.SamplesToLegacyFrames(rd);
			}
			catch (ObjectDisposedException)
			{
				return 0;
			}
		}

		protected override void StartStream(StartStreamParameters ps)
		{
			lock (_lock)
			{
				// Kept so the reported stream time can be scaled back from the 44.1 kHz frames
				// sent to devices.
				_original_samplerate = ps.Stream.Format.SampleRate;
				var ofmt = _devices
					.Select(device => new OutputSignalPathElement
						(OutputSignalPathElementType.AirPlay,
						 SignalPathQuality.Lossless,
						 device.InternalModel,
						 device.DeviceData.AirPlayVersion > 0 ? device.DeviceData.AirPlayVersion.ToString() : null))
					.ToList();
				_stream = GetDefaultEndpointStream(ps, _devices.Select(x => (IAudioDevice)x).ToList(), ofmt);

				// The frame count restarts only on a fresh start, not when unpausing.
				_Prepare(devices =>
				{
					lock (_lock)
					{
						_streamframe = 0;
						_Locked_StartStream(devices);
					}
				});
			}
		}

		/// <summary>
		/// Counts one pending callback per group member plus one for the final finish() below, so
		/// cb_devices cannot fire while the loops are still running, even if clients answer
		/// synchronously. It runs only if at least one client prepared and no newer start or end
		/// has bumped _start_seq; clients that fail are left out.
		/// </summary>
		void _Prepare(Action<List<AirPlayDevice>> cb_devices)
		{
			var start_seq = ++_start_seq;
			_ispaused = false;

			var remaining = _devices.Sum(x => x.GroupCount) + 1;
			var prepared_devices = new List<AirPlayDevice>();
			var finish = new Action(() =>
			{
				if (--remaining == 0 && prepared_devices.Count > 0 && start_seq == _start_seq)
				{
					cb_devices(prepared_devices);
				}
			});

			foreach (var group in _devices)
			{
				foreach (var device in group.Devices)
				{
					if (device.Client != null && device.Client.IsPrepared)
					{
						prepared_devices.Add(device);
						finish();
						continue;
					}

					if (device.Client != null)
					{
						device.Client.Prepare_44100_16_2(result =>
						{
							if (result.IsSuccess)
								prepared_devices.Add(device);
							finish();
						});
					}
					else
					{
						device.Connect(connect_result =>
						{
							if (connect_result.IsSuccess)
							{
								device.Client.Prepare_44100_16_2(result =>
								{
									if (result.IsSuccess)
										prepared_devices.Add(device);
									finish();
								});
							}
							else
							{
								finish();
							}
						});
					}
				}
			}

			finish();
		}

		/// <summary>
		/// The streaming thread waits up to 20 ms per round, then sends packets until delta, the
		/// audio time sent so far, catches up with elapsed wall time. Each 352-frame packet adds
		/// 352/44100 ≈ 0.008 s. The thread stops when _stream_seq changes or a pause is set.
		/// </summary>
		void _Locked_StartStream(IList<AirPlayDevice> devices)
		{
			foreach (var e in _eps)
			{
				e.UpdateToLastPosition();
			}

			_ispaused = false;

			_current_devices.Replace(devices);
			var stream_seq = ++_stream_seq;
			var t = new Thread(() =>
			{
				try
				{
					var tstart = DateTime.Now;

					// delta is in seconds
					double delta = 0;

					// The read buffer is larger than a packet. buf2 is exactly 352 frames × 2
					// channels × 2 bytes = 1408 bytes, and a short final read leaves its tail
					// zero.
					var buf = new byte[352 * 6];

					while (stream_seq == _stream_seq)
					{
						if (_ispaused)
							return;

						var t = (DateTime.Now - tstart).TotalSeconds;
						while (delta < t)
						{
							var buf2 = new byte[352 * 4];

							var rd = _ReadFrames(buf, 0, 352, _streamframe);
							Buffer.BlockCopy(buf, 0, buf2, 0, rd * sizeof(Int16) * 2);

							if (rd > 0)
							{
								foreach (var device in devices)
									device.Client.WriteFrames(buf2);

								if (_stream_seq == stream_seq)
									OnStreamTime((long)(_streamframe * (_original_samplerate / 44100.0)));

								delta += ((352.0 * 1e9 / 44100.0) * 1e-9);
								_streamframe += rd;
							}

							// A short read marks the end of the stream. After 2 s, if the stream
							// is still current, the zone is told the stream ended; 5 s later the
							// clients are torn down unless a new start has happened.
							if (rd < 352)
							{
								// 2000ms
								CallingThread.Current.AddOneShotTimer(2000, () =>
								{
									if (stream_seq != _stream_seq)
										return;

									lock (_lock)
									{
										OnStreamEnded();

										// 5000ms
										var start_seq = _start_seq;
										CallingThread.Current.AddOneShotTimer(5000, () =>
										{
											try
											{
												if (start_seq != _start_seq || _isdisposed)
													return;

												foreach (var device in _current_devices)
												{
													device.Client.Teardown(result =>
													{
														device.Disconnect();
													});
												}

												foreach (var e in _eps)
												{
													e.NotifyTeardown();
												}
											}
											catch
											{
											}
										});
									}
								});
								return;
							}
						}

						// Pause and end set this so the thread rechecks its state at once instead
						// of waiting the full 20 ms.
						_ev.WaitOne(20);
					}
				}
				catch (Exception ex)
				{
					Log.WriteError("[zoneplayer/airplay] Error during streaming: " + ex);
				}
			}) { IsBackground = true };
			t.Start();

			foreach (var device in devices)
				_Heartbeat(device, stream_seq);
		}

		/// <summary>
		/// Flushes now but defers teardown by 5 s. It works from a snapshot of the clients, since
		/// callers clear _current_devices right after, and a start within that window bumps
		/// _start_seq and cancels the teardown.
		/// </summary>
		void _FlushThenTeardown()
		{
			int start_seq;
			List<AirPlayDevice> devices_to_teardown;
			lock (_lock)
			{
				foreach (var device in _current_devices)
				{
					if (device.Client != null)
					{
						device.Client.Flush(result =>
						{
						});
					}
				}

				// Always tear down after a short while; a flush can (temporarily)
				// result in out-of-order timestamps so that the output hardware
				// might become unresponsive until teardown.
				devices_to_teardown = _current_devices.ToList();

				start_seq = _start_seq;
				CallingThread.Current.AddOneShotTimer(5000, () =>
				{
					if (start_seq != _start_seq || _isdisposed)
						return;

					foreach (var device in devices_to_teardown)
					{
						if (device.Client != null)
						{
							device.Client.Teardown(result =>
							{
								device.Disconnect();
							});
						}
					}

					foreach (var e in _eps)
					{
						e.NotifyTeardown();
					}
				});
			}
		}

		/// <summary>
		/// Sends feedback every 20 s while the stream is current; a failed feedback ends the chain
		/// for that client.
		/// </summary>
		void _Heartbeat(AirPlayDevice device, int stream_seq)
		{
			if (stream_seq != _stream_seq)
				return;

			if (device.Client == null)
				return;

			device.Client.Feedback(result =>
			{
				if (result.IsSuccess)
				{
					// 20sec
					CallingThread.Current.AddOneShotTimer(20000, () =>
					{
						_Heartbeat(device, stream_seq);
					});
				}
			});
		}

		/// <summary>
		/// With nothing streaming, only pending prepares are cancelled. Otherwise both counters are
		/// bumped first, which stops the thread, heartbeats, pending prepares and delayed
		/// teardowns; the flush then schedules its own teardown against the new _start_seq.
		/// </summary>
		protected override void EndStream()
		{
			lock (_lock)
			{
				if (_current_devices.Count == 0)
				{
					++_start_seq;
					return;
				}

				++_stream_seq;
				++_start_seq;

				_ispaused = false;

				foreach (var d in _current_devices)
				{
					if (d.IsConnected)
						d.Client.SetFirstSync();
				}

				_ev.Set();
				_FlushThenTeardown();
				_current_devices.Clear();
			}

			Thread.Sleep(200);
		}

		/// <summary>
		/// Pausing also flushes and schedules a teardown, and _ispaused makes the thread return.
		/// UnpauseStream re-prepares, which bumps _start_seq and cancels that teardown if it has
		/// not run yet.
		/// </summary>
		protected override void PauseStream()
		{
			lock (_lock)
			{
				if (_current_devices.Count == 0)
					return;

				_FlushThenTeardown();
				_ispaused = true;

				foreach (var d in _current_devices)
				{
					if (d.IsConnected)
						d.Client.SetFirstSync();
				}

				_ev.Set();
			}
		}

		/// <summary>
		/// _Prepare reconnects any clients torn down meanwhile, and the stream frame count
		/// continues from where the pause left it.
		/// </summary>
		protected override void UnpauseStream()
		{
			lock (_lock)
			{
				if (_current_devices.Count == 0)
					return;

				_ispaused = false;
				_Prepare(devices =>
				{
					if (devices.Count == 0)
						return;
					lock (_lock)
					{
						_Locked_StartStream(devices);
					}
				});
			}
		}

		protected override void Dispose(bool disposing)
		{
			foreach (var e in _eps)
			{
				e.PlaybackPrevented -= ev_playbackprevented;
			}
		}

		readonly List<AirPlayDevice> _devices;
		/// <summary>
		/// Clients that are currently streaming; replaced on each start and cleared on end.
		/// </summary>
		readonly List<AirPlayDevice> _current_devices = new List<AirPlayDevice>();
		readonly List<AirPlayEndpointIntegration> _eps = new List<AirPlayEndpointIntegration>();
		readonly AutoResetEvent _ev = new AutoResetEvent(false);
		bool _ispaused;
		/// <summary>
		/// _start_seq guards prepares and delayed teardowns; _stream_seq guards the streaming
		/// thread, end-of-stream timers and heartbeats.
		/// </summary>
		int _start_seq, _stream_seq, _original_samplerate;
		long _streamframe;
		AudioStream _stream;
	}
}
