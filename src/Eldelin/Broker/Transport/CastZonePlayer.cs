/*
 * Plays a zone on Cast devices by serving the zone's audio as a live FLAC stream from a local HTTP
 * server and telling each device to fetch it. StartStream builds the endpoint stream, replaces the
 * CastHttpResponder under a fresh random path, and sends every device a URL made from its local
 * socket address and the server port. Incoming requests go to the current responder, which reads
 * samples, converts them, encodes them with libFLAC and feeds the response while staying about ten
 * seconds ahead of the device's reported position. Events from the first endpoint's device flow
 * back as transport commands, signal-path rebuilds, time updates and stream ends. SyncRoot guards
 * the responder swap and the stream fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Eldelin.Broker.Api;
using Zalsabex.Audio;
using Zalsabex.Audio.Cast;
using Zalsabex.Broker.Transport;
using Zalsabex.Http;

namespace Eldelin.Broker.Transport
{
	[System.Security.SuppressUnmanagedCodeSecurity]
	//================ Transport Backend ====================
	public sealed class CastZonePlayer : ZonePlayerBase, IDisposable
	{
		/// <summary>
		/// One logger per player, tagged with the names of all the integrations it drives.
		/// </summary>
		readonly Logger Log;

		private readonly List<CastEndpoint> _endpoints;

		//actual audio stream played
		private AudioStream _stream;

		//original sample rate (stream might be resampled)
		private int _original_samplerate;

		//http
		private CastHttpResponder _httpResponder;
		/// <summary>
		/// The server binds within the ephemeral port range. BoundPort is read when each device URL
		/// is built.
		/// </summary>
		readonly HttpServer _http = new HttpServer(0, 100, null, null, ZalsabexPorts.EphemeralPortRange, null, false);

		public CastZonePlayer(State state, IEnumerable<Endpoint> realeps, IEnumerable<CastEndpointIntegration> endpoints)
			: base(state, realeps)
		{
			Log = new Logger(null, "castdebug", "zalsabex.broker.transport.cast_debug", new string[] { "cast", string.Join(" + ", endpoints.Select(x => x.ToString())) }, null, null);

			// Zip pairs real endpoints and integrations by position and drops any surplus in the
			// longer sequence. The last argument is true only when there is more than one real
			// endpoint.
			_endpoints = realeps.Zip(endpoints, (x, y) => new CastEndpoint(this, x, y, realeps.Count() > 1)).ToList();

			// The signal path is computed here once and again on every receiver status change from
			// the first device.
			UpdateSignalPath();

			//only one for now, need to rebuild graph
			var device = endpoints.First().Device;
			device.TransportControl += OnDeviceTransportControl;
			device.ReceiverStatusChanged += OnReceiverStatusChanged;
			device.MediaStatusChanged += OnMediaStatusChanged;
			device.TimeUpdate += OnTimeUpdate;
			device.PlaybackEnded += OnPlaybackEnded;

			_http.Start();
			_http.HandleRequest += ev_http_request;
			// Server diagnostics go to this player's log. Error messages that come with an
			// exception are logged with the exception.
			_http.DebugMessage += m => Log.WriteDebug("[HTTP] " + m);
			_http.ErrorMessage += (m, e) => { if (e != null) Log.WriteException(m, e); else Log.WriteError("[http] " + m); };
		}

		/// <summary>
		/// Models in this list get a volume element in the signal path even when the status does
		/// not report Attenuation.
		/// </summary>
		private static string[] dspVolumeExceptions = new string[] {
			"Chromecast Audio"
			};

		private void UpdateSignalPath()
		{
			var SignalPathElements = new List<SignalPathElement>();

			var device = _endpoints.First().Device;

			// receiver status could be null for a few reasons, including having
			// disconnected. we have no idea if it would ultimately use dsp or passthrough
			var rs = device.ReceiverStatus;

			// there is 1 bass, treble, peaking EQ and gain parameter for the whole card
			var volume = rs?.CastVolumeStatus;
			var eq = rs?.UserEQ;
			// Bass and treble add elements only for a nonzero gain, and a missing EQ counts as 0
			// dB. Peaking EQs add a single element that carries their count.
			if ((eq?.LowShelf?.GainDb ?? 0) != 0)
			{
				SignalPathElements.Add(new EQSignalPathElement(SignalPathQuality.PossiblyDegraded, "bass", eq.LowShelf.GainDb));
			}
			if ((eq?.HighShelf?.GainDb ?? 0) != 0)
			{
				SignalPathElements.Add(new EQSignalPathElement(SignalPathQuality.PossiblyDegraded, "treble", eq.HighShelf.GainDb));
			}
			if (eq?.PeakingEQs?.Count > 0)
			{
				SignalPathElements.Add(new ParametricEQSignalPathElement(eq.PeakingEQs.Count));
			}

			// With Attenuation at level 0.8, the element is Degraded and "attenuating". At level
			// 1.0 it is Bit and "passthrough". A listed model with a null volume status also gets
			// passthrough, because the lifted comparison null < 1.0 is false.
			if ((volume != null && volume.VolumeControlType == CastReceiverChannel.CastVolumeStatus.ControlType.Attenuation)
				|| dspVolumeExceptions.Contains(device.Model))
			{
				if (volume?.Level < 1.0)
				{
					SignalPathElements.Add(new DigitalVolumeSignalPathElement(SignalPathQuality.Degraded, 0.0, "attenuating", "db"));
				}
				else
				{
					SignalPathElements.Add(new DigitalVolumeSignalPathElement(SignalPathQuality.Bit, 0.0, "passthrough", "db"));
				}
			}

			// The Cast output element is always appended last, after any EQ or volume elements.
			SignalPathElements.Add(new OutputSignalPathElement(OutputSignalPathElementType.Cast, SignalPathQuality.Bit));
			UpdatePostOutputSignalPath(_endpoints.First().Device, SignalPathElements);
		}

		protected override void StartStream(StartStreamParameters ps)
		{
			lock (SyncRoot)
			{
				// The pre-resampling rate is kept so that OnTimeUpdate can turn device time into
				// positions at both the original rate and the served rate.
				_original_samplerate = ps.Stream.Format.SampleRate;

				var output_elements = _endpoints.Select(ep => new OutputSignalPathElement(OutputSignalPathElementType.CastEndpoint, SignalPathQuality.Bit, ep.Device.DescriptiveName)).ToList();

				Env = ps.Env;

				_stream = GetDefaultEndpointStream(ps, _endpoints.Select<CastEndpoint, IAudioDevice>(x => x.Device).ToList(), output_elements);

				// Each stream gets a new GUID path. Requests for an older path get a 404 from the
				// new responder, and media status naming another content ID is ignored.
				var path = "/" + Guid.NewGuid().ToString("n");

				// The previous responder is disposed first, which flags it stopped so its response
				// loop exits, and deletes its encoder.
				_httpResponder?.Dispose();
				_httpResponder = new CastHttpResponder(_stream, path);

				foreach (var endpoint in _endpoints)
				{
					var addr = endpoint.Device.Client.LocalEndPoint.Address;
					Base.Utils.EnsureIPv4Address(ref addr);
					var url = $"http://{addr}:{_http.BoundPort}{path}";
					Log.WriteTrace("URL: {0}", url);

					// The MIME type matches the Content-Type header the responder sends. The Live
					// type marks the stream as live rather than a finite file.
					endpoint.Device.StartStream(url, "audio/flac", CastMediaChannel.StreamType.Live);
				}
			}
		}

		protected override void EndStream()
		{
			lock (SyncRoot)
			{
				foreach (var endpoint in _endpoints)
				{
					endpoint.Device.Stop();
				}

				// Stop only sets a flag. The encoder is released later, when the responder is
				// disposed.
				if (_httpResponder != null && !_httpResponder.IsStopped)
					_httpResponder.Stop();
			}
		}

		protected override void PauseStream()
		{
			lock (SyncRoot)
			{
				foreach (var endpoint in _endpoints)
				{
					endpoint.Device.Pause();
				}
			}
		}

		protected override void UnpauseStream()
		{
			lock (SyncRoot)
			{
				foreach (var endpoint in _endpoints)
				{
					endpoint.Device.Unpause();
				}
			}
		}

		private void ev_http_request(HttpTransaction tx)
		{
			CastHttpResponder httpResponder;
			lock (SyncRoot)
			{
				// The reference is copied under SyncRoot, so a concurrent StartStream swap cannot
				// change it during this call. Serving then runs outside the lock.
				httpResponder = _httpResponder;
			}

			if (httpResponder != null)
			{
				httpResponder.HandleHttpRequest(tx);
				return;
			}

			// Requests arriving before any stream has started get a 404.
			tx.Response.Respond(HttpStatusCode.NotFound);
		}

		private void OnDeviceTransportControl(string control)
		{
			// Deselection ends the stream as NotPlaying. Any other control string is passed on
			// unchanged.
			if (control == "deselected")
			{
				DalriVik.SentryHelper.AddBreadcrumb("Chromecast deselected, lost endpoint", "device", DalriVik.Crumb.Warning);
				OnStreamEnded(PlayFeedbackType.NotPlaying);
			}
			else
			{
				OnTransportControl(control);
			}
		}

		private void OnReceiverStatusChanged(CastReceiverChannel.CastReceiverStatus receiverStatus)
		{
			UpdateSignalPath();
		}

		private void OnMediaStatusChanged(CastMediaChannel.MediaStatus mediaStatus)
		{
			var contentId = mediaStatus?.Media?.ContentId;

			// Only status for the current stream's path counts. Stale status from an earlier
			// stream is dropped.
			if (contentId != null && _httpResponder != null && contentId.Contains(_httpResponder.Path))
			{
				if (mediaStatus.CurrentTime.HasValue)
				{
					OnTimeUpdate(mediaStatus.CurrentTime.Value);
				}
			}
		}

		private void OnTimeUpdate(double time)
		{
			// At 2.5 s with an original rate of 44100 and a stream rate of 48000, truepos is
			// 110250 and apos is 120000. Apos feeds the responder's buffer limit, and truepos is
			// reported as stream time.
			var truepos = (long)(time * _original_samplerate);
			var apos = (long)(time * _stream.Format.SampleRate);

			lock (SyncRoot)
			{
				if (_httpResponder != null)
				{
					// update the feed's position tracker
					_httpResponder.StreamPlaybackSamplePosition = apos;
				}
			}

			OnStreamTime(truepos);
		}

		private void OnPlaybackEnded(CastCalriRiolicationChannel.PlaybackEndedReason playbackEndedReason)
		{
			// Only end of stream and error end the zone's stream. Other reasons are ignored.
			switch (playbackEndedReason)
			{
				case CastCalriRiolicationChannel.PlaybackEndedReason.EndOfStream:
					DalriVik.SentryHelper.AddBreadcrumb("Chromecast playback ended: end of stream", "device", DalriVik.Crumb.Info);
					OnStreamEnded(PlayFeedbackType.EOF);
					break;
				case CastCalriRiolicationChannel.PlaybackEndedReason.Error:
					DalriVik.SentryHelper.AddBreadcrumb("Chromecast playback ended: error", "device", DalriVik.Crumb.Warning);
					OnStreamEnded(PlayFeedbackType.Error);
					break;
			}
		}

		protected override void Dispose(bool disposing)
		{
			// Cleanup happens only on explicit disposal. It mirrors the constructor by
			// unsubscribing from the same first device.
			if (disposing)
				lock (SyncRoot)
				{
					_httpResponder?.Dispose();
					_http.Dispose();

					var device = _endpoints.First().Device;
					device.TransportControl -= OnDeviceTransportControl;
					device.ReceiverStatusChanged -= OnReceiverStatusChanged;
					device.MediaStatusChanged -= OnMediaStatusChanged;
					device.TimeUpdate -= OnTimeUpdate;
					device.PlaybackEnded -= OnPlaybackEnded;
				}
		}

		/// <summary>
		/// Pairs a real endpoint with its integration. Device is taken from the integration, so
		/// both refer to the same CastDevice.
		/// </summary>
		class CastEndpoint : IDisposable
		{
			private readonly CastZonePlayer _zp;
			internal readonly Endpoint Endpoint;
			internal readonly CastDevice Device;
			internal readonly CastEndpointIntegration EndpointIntegration;
			internal Logger Log => Device.Log;

			public CastEndpoint(CastZonePlayer zp, Endpoint endpoint, CastEndpointIntegration endpointintegration, bool multizone)
			{
				_zp = zp;
				Endpoint = endpoint;
				EndpointIntegration = endpointintegration;
				Device = endpointintegration.Device;
			}

			public void Dispose()
			{

			}
		}

		/// <summary>
		/// Serves one stream path. It owns a native FLAC encoder and a queue of encoded chunks, and
		/// it paces encoding against the device's playback position.
		/// </summary>
		class CastHttpResponder : IDisposable
		{
			readonly object _lock;
			readonly Logger _logger;

			readonly AudioStream _audioStream;
			readonly StreamFormat _streamFormat;
			long _streamPlaybackSamplePosition;

			IntPtr _flacEncoder;
			FLAC__StreamEncoderWriteCallback _flacEncoderWriteCallback;
			uint _flacBlockSize;

			/// <summary>
			/// Filled by the encoder's write callback and drained into the HTTP buffer. Both sides
			/// run under _lock.
			/// </summary>
			readonly Queue<byte[]> _httpOutputQueue;

			/// <summary>
			/// _isDone is set after the encoder finishes on the last block. _isStopped is set by
			/// Stop, by empty input, or when the response stream ends.
			/// </summary>
			bool _isDone, _isStopped, _isDisposed;

			public string Path { get; }

			public long StreamPlaybackSamplePosition { set { lock (_lock) { _streamPlaybackSamplePosition = value; } } }
			public bool IsDone => _isDone;
			public bool IsStopped => _isStopped;
			/// <summary>
			/// Samples read minus the device position, divided as integers by the rate. For
			/// example, (1000000 − 500000) / 44100 gives 11, which is at or over the limit, so
			/// encoding pauses.
			/// </summary>
			private long BufferedSeconds { get { lock (_lock) { return (_audioStream.PositionSamples - _streamPlaybackSamplePosition) / _streamFormat.SampleRate; } } }

			//buffering a max of 10 seconds of audio
			const long KMaxBufferDurationSeconds = 10;

			public CastHttpResponder(AudioStream audioStream, string path)
			{
				_logger = new Logger(null, "castdebug", "zalsabex.broker.transport.cast_debug", new string[] { "cast/httpresponder", path }, null, null);

				_lock = new object();

				_audioStream = audioStream;
				_streamFormat = audioStream.Format;
				_streamPlaybackSamplePosition = 0;

				Path = path;
				_httpOutputQueue = new Queue<byte[]>();

				_isDone = false;
				_isStopped = false;
				_isDisposed = false;

				// A null handle means the native allocation failed, and construction throws.
				_flacEncoder = FLAC__stream_encoder_new();
				if (_flacEncoder == IntPtr.Zero)
					throw new InvalidOperationException("failed to create flac encoder");

				//need to hold a reference or the callback might be GC during streaming
				_flacEncoderWriteCallback = (encoder, buffer, bytes, samples, current_frame, client_data) =>
				{
					// Copies the native bytes into a managed array and queues them. It runs inside
					// process_interleaved or finish, both of which are called under _lock.
					// Returning 0 is libFLAC's write-OK status.
					var atob = new byte[bytes.ToInt32()];
					Marshal.Copy(buffer, atob, 0, atob.Length);
					_httpOutputQueue.Enqueue(atob);
					return 0;
				};

				// libFLAC only accepts these settings before init, so they must stay ahead of
				// init_stream. Compression level 6 is fixed.
				FLAC__stream_encoder_set_channels(_flacEncoder, (uint)_streamFormat.Channels);
				FLAC__stream_encoder_set_bits_per_sample(_flacEncoder, (uint)_streamFormat.BitsPerSample);
				FLAC__stream_encoder_set_sample_rate(_flacEncoder, (uint)_streamFormat.SampleRate);
				FLAC__stream_encoder_set_compression_level(_flacEncoder, 6);

				// Only a write callback is given. Seek, tell, metadata and client data are null. A
				// nonzero init status throws with the encoder state.
				if (FLAC__stream_encoder_init_stream(_flacEncoder, _flacEncoderWriteCallback, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero) != 0)
					throw new InvalidOperationException("init failed:" + FLAC__stream_encoder_get_state(_flacEncoder));

				// Read after init. Each ReadSamples call asks for this many samples.
				_flacBlockSize = FLAC__stream_encoder_get_blocksize(_flacEncoder);
			}

			public void HandleHttpRequest(HttpTransaction tx)
			{
				_logger.WriteInfo($"GOT REQUEST {tx.Request.Method} {tx.Request.Path}");
				_logger.WriteInfo("  current path: " + Path);

				//NOTE: This station only supports one http connection.
				//We are flagging any other connections as stopped so the encoder generate callback will return 0.
				//This will let those tasks stop and me marked as finished.

				if (tx.Request.Path == Path)
				{
					// Only an exact match on the current path is served. Anything else falls
					// through to a 404.
					_logger.WriteTrace("request matches current stream");

					tx.Response.Headers.SetNormalizedHeader("Content-Type", "audio/flac");
					tx.Response.Headers.SetNormalizedHeader("Access-Control-Allow-Origin", "*");

					// The async body alternates two phases: encode while under the buffer limits,
					// then wait for the HTTP buffer and move queued chunks into it.
					tx.Response.BeginResponse(HttpStatusCode.OK, async httpBuffer =>
					{
						//this will loop until a new flac stream is requested, in which case we will be stopped
						while (!IsDone && !IsStopped)
						{
							//keep decoding/encoding while we have room in the http output buffer and are not too far ahead
							while (BufferedSeconds < KMaxBufferDurationSeconds && _httpOutputQueue.Count < 128)
							{
								if (IsStopped || IsDone)
									break;

								bool last;
								byte[] samples;

								lock (_lock)
								{
									if (IsStopped || IsDone)
										break;

									// The flag marks the final block. That block's samples are
									// still encoded before the encoder is finished.
									last = _audioStream.ReadSamples(out samples, _flacBlockSize);

									// A null or empty read marks the responder stopped and ends
									// the response.
									if (!(samples?.Length > 0))
									{
										_isStopped = true;
										httpBuffer.SignalResponseEnd();
										break;
									}

									// Raw bytes are copied to native memory and transformed into
									// 32-bit samples, because the encoder takes an Int32 array.
									var samples32Temp = Marshal.AllocHGlobal(samples.Length);
									var samples32 = Marshal.AllocHGlobal(samples.Length * 4);

									Marshal.Copy(samples, 0, samples32Temp, samples.Length);
									BroadcastProcess.SampleTransform(samples32Temp, samples32, samples.Length, _streamFormat);

									var samples32Buffer = new int[samples.Length];
									Marshal.Copy(samples32, samples32Buffer, 0, samples32Buffer.Length);

									// The frame count is bytes per block frame. For example, 4096
									// bytes of 16-bit stereo give 4096 / (2 × 2) = 1024 frames.
									FLAC__stream_encoder_process_interleaved(_flacEncoder, samples32Buffer, (uint)(samples.Length / (_streamFormat.BitsPerSample / 8 * _streamFormat.Channels)));

									Marshal.FreeHGlobal(samples32Temp);
									Marshal.FreeHGlobal(samples32);
								}

								// On the last block, finish flushes the remaining frames through
								// the callback. The whole queue is then appended and the response
								// ended, unless the responder was stopped meanwhile.
								if (last)
								{
									lock (_lock)
									{
										if (!IsStopped)
										{
											FLAC__stream_encoder_finish(_flacEncoder);
											_isDone = true;
											while (_httpOutputQueue.Count > 0)
											{
												var bytes = _httpOutputQueue.Dequeue();
												httpBuffer.Append(bytes, 0, bytes.Length);
											}
											httpBuffer.SignalResponseEnd();
										}
									}
								}
							}

							//once we are ahead (or have filled up the http output buffer), we just wait until the data is finished being sent
							while (BufferedSeconds >= KMaxBufferDurationSeconds || _httpOutputQueue.Count >= 128)
							{
								if (IsStopped)
									break;

								var samples = await httpBuffer.BufferSizeReached(64 * 1024, CancellationToken.None);

								// A null or empty result ends the response and stops the
								// responder, so the outer loop exits.
								if (!(samples?.Length > 0))
								{
									_logger.WriteInfo("response stream end");
									_isStopped = true;
									httpBuffer.SignalResponseEnd();
									break;
								}
								else
								{
									lock (_lock)
									{
										// Each chunk is checked against the awaited length plus
										// that chunk's own size, not a running total. With 120 KiB
										// awaited, a 10 KiB chunk gives 130 KiB and stops the
										// drain.
										while (_httpOutputQueue.Count > 0 && (samples.Length + _httpOutputQueue.Peek().Length) < 128 * 1024)
										{
											var bytes = _httpOutputQueue.Dequeue();
											httpBuffer.Append(bytes, 0, bytes.Length);
										}
									}
								}
							}
						}
					}, null);

					return;
				}

				tx.Response.Respond(HttpStatusCode.NotFound);
			}

			/// <summary>
			/// Only a flag is set. The response loop notices it at its next check.
			/// </summary>
			public void Stop()
			{
				lock (_lock)
				{
					//stop
					_isStopped = true;
				}
			}

			private void DeleteFlacEncoder()
			{
				lock (_lock)
				{
					if (_flacEncoder != IntPtr.Zero)
					{
						_logger.WriteInfo("delete flac encoder");
						FLAC__stream_encoder_delete(_flacEncoder);
						_flacEncoder = IntPtr.Zero;
					}
				}
			}

			/// <summary>
			/// Runs once. Monitor locks are reentrant, so the nested locks in Stop and
			/// DeleteFlacEncoder do not block here.
			/// </summary>
			public void Dispose()
			{
				lock (_lock)
				{
					if (_isDisposed)
						return;

					Stop();

					DeleteFlacEncoder();
					_isDisposed = true;
				}
			}

			/// <summary>
			/// Cdecl delegate that matches libFLAC's stream-encoder write callback.
			/// </summary>
			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			delegate int FLAC__StreamEncoderWriteCallback(IntPtr encoder, IntPtr buffer, IntPtr bytes, int samples, int current_frame, IntPtr client_data);

			#region libFLAC API

			/// <summary>
			/// libFLAC stream-encoder entry points, imported from a native library and used only by
			/// this responder.
			/// </summary>
			[DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
			static extern int FLAC__stream_encoder_init_stream(IntPtr encoder, FLAC__StreamEncoderWriteCallback write_cb, IntPtr seek_callback, IntPtr tell_callback, IntPtr metadata_callback, IntPtr client_data);

			[DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
			static extern IntPtr FLAC__stream_encoder_new();

			[DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
			static extern int FLAC__stream_encoder_process_interleaved(IntPtr encoder, [In]Int32[] buffer, uint samples);

			[DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
			static extern int FLAC__stream_encoder_finish(IntPtr encoder);

			[DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
			static extern int FLAC__stream_encoder_get_state(IntPtr encoder);

			[DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
			static extern int FLAC__stream_encoder_delete(IntPtr encoder);

			[DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
			static extern int FLAC__stream_encoder_set_channels(IntPtr encoder, uint value);

			[DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
			static extern int FLAC__stream_encoder_set_bits_per_sample(IntPtr encoder, uint value);

			[DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
			static extern int FLAC__stream_encoder_set_sample_rate(IntPtr encoder, uint value);

			[DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
			static extern int FLAC__stream_encoder_set_compression_level(IntPtr encoder, uint value);

			[DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
			static extern int FLAC__stream_encoder_set_do_mid_side_stereo(IntPtr encoder, int value);

			[DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
			static extern uint FLAC__stream_encoder_get_blocksize(IntPtr encoder);
			#endregion
		}

	}
}
