/*
 * Streams audio to one or more networked devices as numbered packets and resends the packets that
 * device feedback reports as missing. StartStream sets per-stream state and starts a producer
 * thread. That thread paces packet creation against the reported playback position and hands each
 * packet to a work-queue thread, which sends it and throttles the rate. Device feedback updates
 * the shared position, drift averages, history trimming and missing-packet set under _lock. Pause,
 * unpause and stop change _pstate and pulse the monitor that the producer waits on.
 */
namespace Zalsabex.Broker.Transport {

	using Zalsabex.Audio;
	using Zalsabex.Audio.Telnorex;
	using Eldelin;
	using Debug = Eldelin.Debug;
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;
	using System.Threading;

	/// <summary>
	/// Packets are always sent through the first device in _devices, but signal-path updates come
	/// from every device's Changed event.
	/// </summary>
	public sealed class TelnorexZonePlayer : ZonePlayerBase, IDisposable {

		/// <summary>
		/// Number of feedback samples in the running means; reset per stream so the first sample
		/// replaces the old average.
		/// </summary>
		private long _feedbackDataSamplesCount;

		/// <summary>
		/// Packets kept from before a pause, sent again in order and renumbered after unpause.
		/// </summary>
		private Queue<MusicPacket> _unpause_replay = new Queue<MusicPacket>();

		private enum PlaybackState { Stopped, Playing, Paused };

		/// <summary>
		/// Random per-instance id used to claim the device; a device whose OwnerId is nonzero and
		/// different is treated as in use.
		/// </summary>
		private          uint   _owner_id = (uint) (Utils.Random.NextDouble() * uint.MaxValue);
		/// <summary>
		/// Stamped from each packet's send result; IsLossless is derived from how long ago this was
		/// last set.
		/// </summary>
		private          DateTime _last_lossy_time = DateTime.MinValue;
		private          bool _last_is_lossless = true;
		private readonly List<TelnorexDevice>  _devices;
		private          AudioStream           _stream;
		private          StreamFormat          _packet_format;
		private          Thread                _thread;

		/// <summary>
		/// Sent packets keyed by packet number (not frame), kept until feedback shows they can no
		/// longer be recalled.
		/// </summary>
		SortedDictionary<long, MusicPacket> _history = new SortedDictionary<long, MusicPacket>();

		/// feedback info and stream format
		private          uint                  _stream_id;
		private          PlaybackState         _pstate;
		private          bool                  _isplaying;
		private          bool                  _got_feedback;
		private          long                  _streamframe;
		private			 bool			       _stream_ended_naturally;
		private          long                  _buffer_size;
		/// <summary>
		/// Device-reported highest playable frame; compared with _buffer_size to decide when
		/// playback has started.
		/// </summary>
		private          long                  _highest_playable_frame;
		private          int                   _original_samplerate;
		private Thread _dead_thread;
		private Stopwatch _wqsw =new Stopwatch();
		private long _playingFrameNumber;
		private long _meanAbsoluteFrameDelta;
		private long _meanLocalFrameDelta;
		private          double                _last_bass;
		private          double                _last_treble;
		private          bool                  _last_invertphase;
		private          double                _last_balance;
		private          double                _accum_sleep;
		private          int                   _iter;
		/// <summary>
		/// Single sending thread shared across streams; created once and reused.
		/// </summary>
		WorkQueueThread<MusicPacket> _pq;

		private void ev_changed(Zalsabex.Audio.Telnorex.Device devdev) {
			_UpdateData(devdev);
		}

		/// <summary>
		/// Subscribes to each device's Changed event and seeds the tone and balance values from its
		/// current data.
		/// </summary>
		public TelnorexZonePlayer(State state, IEnumerable<Endpoint> realeps, IEnumerable<TelnorexEndpointIntegration> eps)
			: base (state, realeps) {

			_devices = (from x in eps select x.Device).ToList();

			foreach (var dev in _devices) {
				dev.InternalDevice.Changed += ev_changed;
				_UpdateData(dev.InternalDevice);
			}
		}

		/// <summary>
		/// Rebuilds the signal path only when bass, treble, phase or balance actually changed, so
		/// repeated Changed events with equal data cost nothing.
		/// </summary>
		private void _UpdateData(Zalsabex.Audio.Telnorex.Device devdev) {
			var dddata = devdev.Data;
			var bass = dddata.Bass;
			var treble = dddata.Treble;
			var invphase = dddata.InvertPhase;
			var balance = dddata.Balance;
			if (bass != _last_bass || treble != _last_treble || invphase != _last_invertphase || balance != _last_balance) {
				_last_bass = bass;
				_last_treble = treble;
				_last_invertphase = invphase;
				_last_balance = balance;
				_UpdateSignalPath();
			}
		}

		/// <summary>
		/// EQ, balance and phase elements are added only for non-default values; the quality of the
		/// first element follows IsLossless.
		/// </summary>
		private void _UpdateSignalPath() {
			var signalpath = new List<SignalPathElement>();
			signalpath.Add(new TelnorexAirSignalPathElement(IsLossless ? Broker.Api.SignalPathQuality.Lossless : Broker.Api.SignalPathQuality.LowQuality,
				IsLossless ? "bitperfect" : "fixed"));
			if (_last_treble != 0) {
				signalpath.Add(new EQSignalPathElement(Broker.Api.SignalPathQuality.HighQuality, "treble", _last_treble));
			}
			if (_last_bass != 0) {
				signalpath.Add(new EQSignalPathElement(Broker.Api.SignalPathQuality.HighQuality, "bass", _last_bass));
			}
			if (_last_balance != 0) {
				signalpath.Add(new BalanceSignalPathElement(Broker.Api.SignalPathQuality.HighQuality, (object)_last_balance));
			}
			if (_last_invertphase) {
				signalpath.Add(new InvertPhaseSignalPathElement());
			}
			signalpath.Add(new OutputSignalPathElement(Broker.Api.OutputSignalPathElementType.Telnorex, Broker.Api.SignalPathQuality.Lossless));
			UpdatePostOutputSignalPath(_devices.First(), signalpath);
		}



		/// <summary>
		/// Ends any current stream first, then joins its thread outside the lock so its cleanup
		/// (stop packet, EndPlayback) finishes before a new playback loop claims the device.
		/// </summary>
		protected override void StartStream (StartStreamParameters ps) {

			EndStream();

			Thread dead_thread = null;
			lock (_lock) {
				if (_dead_thread!=null) {
					dead_thread = _dead_thread;
					_dead_thread=null;
				}
			}
			if (dead_thread!=null) {
				dead_thread.Join();
			}

			// The loss state is reset to lossless for every new stream before the signal path is
			// published.
			lock (_lock) {
				_original_samplerate = ps.Stream.Format.SampleRate;
				_stream = GetDefaultEndpointStream(
					ps, _devices.Select(x => (IAudioDevice)x).ToList(), new List<SignalPathElement>());

				lock (_lock) {
					_last_lossy_time = DateTime.MinValue;
					_last_is_lossless = true;
					_UpdateSignalPath();
					_Locked_StartStream(_devices);
				}
			}
		}

		/// <summary>
		/// Lowest stream frame still worth resending. Example: playing 10000, mean absolute delta
		/// 8000, mean local delta 2000 gives 10000 + 3000 = 13000. Before playback starts it is 0,
		/// so nothing is dropped.
		/// </summary>
		private long computeMinRecallFrame() {
			if (!_isplaying) {
				return 0;
			}
			return _playingFrameNumber + (_meanAbsoluteFrameDelta - _meanLocalFrameDelta) / 2;
		}

		private long? _last_sample_played;
		private DateTime? _last_sample_played_time;
		private long _feedback_offset=0;
		private DateTime _last_timefeedback=DateTime.UtcNow;

		/// <summary>
		/// Ignores feedback for old stream ids or stopped playback, then updates position, drift
		/// means, history and the missing-packet set; ending the stream happens after the lock is
		/// released.
		/// </summary>
		private void ev_feedback (Zalsabex.Audio.Telnorex.Device devdev, Feedback fb) {
			bool stream_has_ended = false;

			lock (_lock) {
				// races all over
				if (_stream==null) {
					return;
				}
				if (fb.StreamId!=_stream_id) {
					return;
				}
				if (_pstate==PlaybackState.Stopped) {
					return;
				}

				var now = DateTime.UtcNow;
				_got_feedback = true;
				// Natural end is only signalled once the device has played up to the last frame
				// produced.
				if (_stream_ended_naturally && fb.FrameNumberCurrentlyPlaying >= _streamframe) {
					stream_has_ended = true;
				}
				if (fb.FrameNumberCurrentlyPlaying>0) {
					_last_sample_played_time = now;
					_last_sample_played = fb.FrameNumberCurrentlyPlaying;
				}

				_highest_playable_frame = fb.HighestPlayableFrameNumber;
				_playingFrameNumber=fb.FrameNumberCurrentlyPlaying;
				_feedbackDataSamplesCount++;
				// Absolute delta is frames produced ahead of playback; local delta is frames the
				// device already holds ahead of playback.
				var absoluteFrameDelta=_streamframe-fb.FrameNumberCurrentlyPlaying;
				var localFrameDelta=fb.HighestReceivedFrameNumber-fb.FrameNumberCurrentlyPlaying;
				// Incremental mean with integer division: mean 100, new value 130, n = 3 gives 100
				// + 10 = 110.
				_meanAbsoluteFrameDelta+=((absoluteFrameDelta-_meanAbsoluteFrameDelta) / _feedbackDataSamplesCount);
				_meanLocalFrameDelta+=((localFrameDelta-_meanLocalFrameDelta) / _feedbackDataSamplesCount);

				// Stream time is reported at most every 200 ms; the offset carries time across
				// pauses and the rate ratio maps packet frames back to source frames.
				if ((now-_last_timefeedback) > TimeSpan.FromMilliseconds(200)) {
					var adjframe = fb.FrameNumberCurrentlyPlaying + _feedback_offset;
					OnStreamTime((long)(adjframe*((double)_original_samplerate/(double)_packet_format.SampleRate)));
					_last_timefeedback = now;
				}
				// History is sorted by packet number, so trimming from the front stops at the
				// first packet still at or past the recall frame.
				long recallFrame = computeMinRecallFrame();
				// remove entries we won't need anymore from the history
				while (_history.Count > 0) {
					var first = _history.First();
					if (first.Value.StreamFrame >= recallFrame) {
						break;
					}
					_history.Remove(first.Key);
				}

				// update missing packets
				_missing_packets.Clear();
				// Only reported packets that are still in history and not before the recall frame
				// are queued for resend.
				foreach (var mp in fb.MissingPacketNumbers) {
					MusicPacket mpex;
					if ((mp * devdev.SamplesPerMusicPacket) >= recallFrame
					 && _history.TryGetValue(mp, out mpex)) {
						_missing_packets.Add(mp);
					}
				}

				if (fb.MissingPacketNumbers.Count > 0) {
					Debug.WriteDebug("[telnorex] NAK[{0}]", fb.MissingPacketNumbers.Count);
				}
			}

			if (stream_has_ended) {
				EndStream();
				OnStreamEnded();
			}
		}

		/// <summary>
		/// One audio packet plus send bookkeeping; SentCount and LastSent drive resend limits and
		/// hold-off.
		/// </summary>
		private class MusicPacket {
			//info
			public uint StreamId { get; set; }
			public StreamFormat Format { get; set; }
			public long StreamFrame { get; set; }
			public int Frames { get; set; }
			public int SentCount { get; set; }
			public DateTime? LastSent { get; set; }
			public bool IsResend { get; set; }
			public double Duration { get; set; }

			// data
			public byte[] Data { get; set; }
		}

		/// <summary>
		/// Resends go to the high-priority queue so they overtake new packets waiting to be sent.
		/// </summary>
		private void _Send(Zalsabex.Audio.Telnorex.Device devdev, MusicPacket packet) {
			++packet.SentCount;
			if (packet.SentCount>2) {
				Debug.WriteWarning("[telnorex] sent packet {1} {0} times!", packet.SentCount, packet.StreamFrame/200);
			}
			if (packet.IsResend) {
				_pq.QueueRequestHigh(packet);
			}
			else {
				_pq.QueueRequest(packet);
			}
		}

		/// <summary>
		/// Runs on the work-queue thread. _accum_sleep gains 85% of each packet's duration and
		/// loses the real time spent, sleeping only once 5 ms has built up. Example: 200 frames at
		/// 44100 Hz is about 4.5 ms, adding about 3.9 ms per packet, so a sleep happens roughly
		/// every second packet.
		/// </summary>
		private void SendPacketInWorkQueue(MusicPacket packet) {
			_wqsw.Restart();
			var dev = _devices.First();
			var devdev = dev.InternalDevice;
			var now=DateTime.UtcNow;
			bool pkt_lossy;
			devdev.SendMusicPacket(packet.StreamId, _isplaying, packet.Format, packet.StreamFrame, packet.Frames, packet.Data, packet.SentCount==6, out pkt_lossy);
			packet.LastSent=now;
			_accum_sleep += packet.Duration*0.85;
			if (_accum_sleep>=0.005) {
				Thread.Sleep((int) (_accum_sleep*1000));
			}
			// The loss flag is computed against a 5-second window and the signal path is
			// republished only when the flag flips.
			lock (_lock) {
				if (!pkt_lossy)
					_last_lossy_time=now;
				var lossless=((now-_last_lossy_time)>TimeSpan.FromSeconds(5));
				if (_last_is_lossless!=lossless) {
					_last_is_lossless=lossless;
					_UpdateSignalPath();
				}
			}
			_iter++;
			if (_iter%10000==0) {
				Debug.WriteTrace("[telnorex/audiosource] Sent {0} packets, qdepth={1}", _iter, _pq.Count);
			}
			_accum_sleep-=_wqsw.Elapsed.TotalSeconds;
		}

		public bool IsLossless { 
			get {
				return _last_is_lossless;
			}
		}

		/// <summary>
		/// Resets all per-stream state under the lock, builds silence and format data, then starts
		/// the producer thread.
		/// </summary>
		private void _Locked_StartStream (IList<TelnorexDevice> devices) {
			var dev = devices.First();
			var devdev = dev.InternalDevice;

			if (_pq==null) {
				_pq=new WorkQueueThread<MusicPacket>();
				_pq.ProcessRequest += SendPacketInWorkQueue;
				_pq.Start();
			}

			int  SAMPLES_PER_PACKET = devdev.SamplesPerMusicPacket;

			_accum_sleep=0;
			_pstate      = PlaybackState.Playing;
			var last_state = _pstate;
			long packetnumber         = 0;
			_feedback_offset=0;
			_streamframe = 0;
			_got_feedback  = false;
			_meanAbsoluteFrameDelta=0;
			_meanLocalFrameDelta=0;
			_feedbackDataSamplesCount=0;
			_iter=0;
			_last_recall_time  = null;
			_isplaying = false;
			_history.Clear();
			_unpause_replay.Clear();

			int correct_source = devdev.NetworkSourceIndex;

			var format = _stream.Format;
			_packet_format      = _stream.Format;
			_highest_playable_frame = 0;
			_last_sample_played_time=null;
			_last_sample_played=null;
			_stream_ended_naturally = false;

			// Packets per second rounded up: 44100 Hz with 200-frame packets gives 220 remainder
			// 100, so 221; with RecallPercent 10 the resend budget is 22 per second.
			_targetLivePacketsPerSecond = (format.SampleRate / SAMPLES_PER_PACKET) + (format.SampleRate%SAMPLES_PER_PACKET!=0 ? 1 : 0);
			_targetRecallPacketsPerSecond = _targetLivePacketsPerSecond * devdev.RecallPercent / 100;

			_missing_packets.Clear();

			var audiobuf           = new AudioBuffer(_stream.Env);
			int audiobuf_count     = 0;
			int audiobuf_left      = 0;

			// Each start, pause, resume and shutdown uses a fresh stream id so feedback for
			// earlier packets is ignored.
			uint stream_id=++_stream_id;

			// One-bit input is repacked into 6-byte frames with alternating marker bytes and sent
			// in a fixed 24-bit stereo format at 4 x 44100 Hz.
			var is_dsd = format.BitsPerSample==1;
			var bytes_per_frame   = is_dsd ? 6 : format.BytesPerFrame;
			var silence_data      = new byte [bytes_per_frame*SAMPLES_PER_PACKET];
			bool dop_flipper = false;
			if (is_dsd) {
				for (int c=0;c<SAMPLES_PER_PACKET;++c) {
					silence_data[c*6+0] = 105;
					silence_data[c*6+1] = 105;
					silence_data[c*6+2] = dop_flipper ? (byte) 5 : (byte)250;
					silence_data[c*6+3] = 105;
					silence_data[c*6+4] = 105;
					silence_data[c*6+5] = dop_flipper ? (byte) 5 : (byte)250;
					dop_flipper = !dop_flipper;
				}
				_packet_format      = new StreamFormat(2,24,44100*4,StreamChannelLayout.Stereo,false);
			}

			// Device buffer in frames: 176400 Hz with 500 ms gives 88200 frames.
			_buffer_size = (long)(_packet_format.SampleRate * (dev.BufferSizeInternal / 1000.0));

			// Preroll sends silence packets first, half a second's worth, e.g. 44100 x 0.5 / 200 =
			// 110 packets.
			int preroll_remaining = ((_last_srate==format.SampleRate) ? 0 : (int) (_packet_format.SampleRate*0.5/SAMPLES_PER_PACKET));

			_thread = new Thread (() => {

				try {

					// The device is claimed before any packets are sent; failing to claim it ends
					// the stream with an error.
					if (devdev.Data.OwnerId != 0 && devdev.Data.OwnerId != _owner_id) {
						Debug.WriteTrace("[telnorex] device in use (wrong owner id)");
						OnStreamEnded(Zalsabex.Audio.PlayFeedbackType.StoppedError);
						return;
					}

					{
						if (!devdev.TryBeginPlayback(_owner_id)) {
							Debug.WriteTrace("[telnorex] device in use (try begin playback failed");
							OnStreamEnded(Zalsabex.Audio.PlayFeedbackType.StoppedError);
							return;
						}
						devdev.Feedback +=ev_feedback;
					}

					var last_send = DateTime.UtcNow;

					while (true) {

						Zalsabex.Audio.AudioStream stream = null;

						lock (_lock) {

							// determine what to do
							while (_pstate == PlaybackState.Paused) {
								// On entering pause, a stop packet is sent and history moves to
								// the replay queue, so unpause resends unplayed audio under a new
								// stream id.
								if (last_state == PlaybackState.Playing) {
									last_state = PlaybackState.Paused;
									packetnumber = 0;
									stream_id = ++_stream_id;
									devdev.SendStopPacket(stream_id, format);
									_unpause_replay = new Queue<MusicPacket>(_history.Values);
									// Keeps reported time continuous: stream frame 50000 with 10
									// replay packets of 200 adds 48000, and device frame 0 after
									// resuming reports as 48000.
									_feedback_offset += _streamframe-(_unpause_replay.Count*SAMPLES_PER_PACKET);
									_history.Clear();
								}
								Monitor.Wait(_lock);
							}

							if (_pstate == PlaybackState.Stopped) {
								break;
							}

							if (_pstate != PlaybackState.Playing) {
								throw new InvalidOperationException("expected playing state");
							}
							stream = _stream;

							// On resume the frame counter restarts at 0 and playback must fill the
							// buffer again before it counts as playing.
							if (last_state == PlaybackState.Paused) {
								last_send = DateTime.UtcNow;
								_streamframe = 0;
								last_state = PlaybackState.Playing;
								stream_id = ++_stream_id;
								_isplaying = false;
								_last_sample_played=null;
								_last_sample_played_time=null;
								_highest_playable_frame=0;
							}

							if (stream == null) {
								throw new InvalidOperationException("expected stream in playing state");
							}
						}

						var now=DateTime.UtcNow;

						long played_ns;
						lock (_lock) {
							// Target production point: wall-clock time since start before any
							// playback; last reported frame plus time elapsed since that report
							// plus the buffer once playing; otherwise just the buffer size.
							if ((!_last_sample_played.HasValue && _streamframe < _buffer_size) && !_isplaying) {
								played_ns = (now.Ticks - last_send.Ticks) * 100;
							} 
							else if (_isplaying) {
								played_ns = _packet_format.SamplesToNs(_last_sample_played.Value) 
								+ (now.Ticks-_last_sample_played_time.Value.Ticks)*100
								+ _packet_format.SamplesToNs( _buffer_size);
							}
							else {
								played_ns = _packet_format.SamplesToNs(_buffer_size);
							}
						}
						// Packets are produced until _streamframe reaches this frame, keeping
						// production about one buffer ahead of playback.
						long toplay_samples = _packet_format.NsToSamples(played_ns);

						if (_streamframe % 200 != 0) {
							throw new InvalidOperationException();
						}

						// generate some more packets
						while (_streamframe < toplay_samples) {

							MusicPacket packet;

							// Preroll comes first, then replayed packets from before a pause, then
							// fresh audio.
							if (preroll_remaining-->0) {
								packet = new MusicPacket {
									StreamFrame     = _streamframe,
									StreamId        = stream_id,
									Format          = _packet_format,
									Duration        = ((double)SAMPLES_PER_PACKET)/((double)_packet_format.SampleRate),
									Frames          = SAMPLES_PER_PACKET,
									Data            = silence_data
								};
							}
							else if (_unpause_replay.Count>0) {
								// Replayed packets keep their data but are renumbered and have
								// their send state cleared.
								packet=_unpause_replay.Dequeue();

								packet.StreamFrame    = _streamframe;
								packet.StreamId       = stream_id;
								packet.SentCount      = 0;
								packet.LastSent       = null;
								packet.IsResend       = false;
							} else {
								packet = new MusicPacket {
									StreamFrame     = _streamframe,
									StreamId        = stream_id,
									Format          = _packet_format,
									Duration        = ((double)SAMPLES_PER_PACKET)/((double)_packet_format.SampleRate)
								};

								if (audiobuf_left == 0) {
									// Reads whole packets of about 200 ms: 44100 / 5 / 200 x 200 =
									// 8800 frames.
									var max_read = _packet_format.SampleRate / 5 / SAMPLES_PER_PACKET * SAMPLES_PER_PACKET; // load 200ms at a time
									if (is_dsd) { max_read*=16; } // but DSD data is larger
									audiobuf_left = audiobuf_count = stream.Read(audiobuf, max_read);
									if (is_dsd) { audiobuf_left/=16; audiobuf_count/=16; } // convert back to sample count
								}

								var rd = Math.Min(audiobuf_left, SAMPLES_PER_PACKET);

								// The final short read is zero-padded because the array starts
								// zeroed, yet the packet still claims a full packet of frames.
								packet.Frames = SAMPLES_PER_PACKET;
								packet.Data   = new byte [bytes_per_frame*SAMPLES_PER_PACKET];
								if (rd > 0) {
									if (is_dsd) {
										// Each source frame takes 4 bytes, so the offset of the
										// unread part is counted in 4-byte units.
										var offset = (audiobuf_count-audiobuf_left)*4;
										for (int c=0;c<SAMPLES_PER_PACKET;++c) {
											packet.Data[c*6+0] = audiobuf.ByteBuffer[offset+c*4+2];
											packet.Data[c*6+1] = audiobuf.ByteBuffer[offset+c*4+0];
											packet.Data[c*6+2] = dop_flipper ? (byte)5 : (byte)250;
											packet.Data[c*6+3] = audiobuf.ByteBuffer[offset+c*4+3];
											packet.Data[c*6+4] = audiobuf.ByteBuffer[offset+c*4+1];
											packet.Data[c*6+5] = dop_flipper ? (byte)5 : (byte)250;
											dop_flipper = !dop_flipper;
										}
									}
									else {
										Buffer.BlockCopy(audiobuf.ByteBuffer, (audiobuf_count-audiobuf_left)*bytes_per_frame, packet.Data, 0, rd*bytes_per_frame);
									}
									audiobuf_left -= rd;
								}
								// An empty read marks the natural end; feedback then ends the
								// stream once playback reaches _streamframe.
								if (rd==0) {
									_stream_ended_naturally = true;
									break;
								}

							}

							lock (_lock) {
								// Packets enter history before sending so feedback can find them
								// to resend.
								_history[packetnumber++] = packet;
								_streamframe+=packet.Frames;
								_Send(devdev, packet);
							}
						}

						lock (_lock) {
							// Filling nearly the whole buffer without any feedback is treated as
							// the device being used elsewhere.
							if ((_streamframe >= _buffer_size-SAMPLES_PER_PACKET) && !_got_feedback) {
								Debug.WriteTrace("[telnorex] device in use (feedback timeout)");
								OnStreamEnded(Zalsabex.Audio.PlayFeedbackType.StoppedError);
								return;
							}
							bool buffer_filled = (_highest_playable_frame >= (_buffer_size-SAMPLES_PER_PACKET));
							if (!_isplaying && !buffer_filled) {
								// If the device never reports a full buffer, playing is forced
								// after twice the buffer time in milliseconds.
								if ((now-last_send).TotalMilliseconds>(dev.BufferSizeInternal*2)) {	  
									Debug.WriteWarning("[telnorex] timeout waiting for start. Forcing start");
									buffer_filled=true;
								}
							}
							if (buffer_filled && !_isplaying) {
								Debug.WriteInfo("[telnorex] Transition to playing!! HPFN = {0}",_highest_playable_frame);
								_isplaying=true;
								_last_sample_played=0;
								_last_sample_played_time=now;
							}
						}

						Thread.Sleep(10);

						lock (_lock) {
							// Resending runs on the first tick and whenever packets are missing;
							// the budget is elapsed time times the recall rate plus one.
							if (!_last_recall_time.HasValue || _missing_packets.Count>0) { // keep the graph going
								double dt;

								if (_last_recall_time.HasValue) {
									dt=(now-_last_recall_time.Value).TotalSeconds/1.0;
								}
								else {
									dt=0.1;
									_last_recall_time=now;
								}

								// Example: 0.05 s at 22 per second gives 1 + 1 = 2 packets this
								// tick.
								var packetstoresend=(int)(dt * _targetRecallPacketsPerSecond) + 1;

								long recallFrame = computeMinRecallFrame();

								// resend some missing packets only if they've not been sent recently
								while (_missing_packets.Count>0 && packetstoresend>0) {
									var mp=_missing_packets.First();
									_missing_packets.Remove(mp);
									MusicPacket packet;
									if (_history.TryGetValue(mp, out packet)) {
										// A packet is resent at most until its sixth send, only
										// while still recallable, and not again within the
										// hold-off window.
										if (packet.SentCount<6 && packet.StreamFrame>=recallFrame && !_SentRecently(packet)) {
											packetstoresend--;
											packet.IsResend=true;
											_Send(devdev,packet);
										}
									}
								}
							}
							_last_recall_time=now;
						}

						// A NetworkSourceIndex of -1 turns off the check that the device still has
						// this source selected.
						if (correct_source != -1 && devdev.Data.CurrentSource != correct_source) {
							Debug.WriteInfo("expected source {1}, got source {0}", devdev.Data.CurrentSource, correct_source);
							OnStreamEnded(Zalsabex.Audio.PlayFeedbackType.StoppedLostEndpoint, "source_deselected");
							break;
						}
						if (!devdev.Data.PowerOn) {
							OnStreamEnded(Zalsabex.Audio.PlayFeedbackType.StoppedLostEndpoint, "standby");
						}
					}

				}
				catch (Exception ex) {
					Debug.WriteWarning("[telnorex] while writing to device: "+ex);
					OnStreamEnded(Zalsabex.Audio.PlayFeedbackType.StoppedError);
				}
				finally {
					// Cleanup runs on every exit: pending sends are flushed, feedback
					// unsubscribed, and a stop packet with a fresh id is sent before releasing the
					// device.
					try {
						lock (_lock) {
							_pq.Flush();
							devdev.Feedback -=ev_feedback;
							_history.Clear();
							stream_id=++_stream_id;
							devdev.SendStopPacket(stream_id,_packet_format);
							devdev.EndPlayback();
						}
					}
					catch (Exception ex) {
						Debug.WriteWarning("[telnorex] while shutting down playback: "+ex);
					}
				}

			}) { IsBackground = true };

			_thread.Start();
		}

		/// <summary>
		/// A packet sent only once is never held back; after that, a resend waits 133 ms since
		/// LastSent, and a null LastSent never counts as recent.
		/// </summary>
		private bool _SentRecently(MusicPacket packet) {
			// hold off
			if (packet.SentCount==1) {
				return false;
			}
			var tts=DateTime.UtcNow-packet.LastSent;
			if (tts < TimeSpan.FromMilliseconds(133)) {
				return true;
			}
			return false;
		}

		private DateTime? _last_recall_time;
		private SortedSet<long> _missing_packets=new SortedSet<long>();
		private int _targetRecallPacketsPerSecond;
		private int _targetLivePacketsPerSecond;
		private int _last_srate;

		/// <summary>
		/// Marks the loop stopped and wakes it if paused; the thread is left in _dead_thread for
		/// the next StartStream to join.
		/// </summary>
		protected override void EndStream () {
			lock (_lock) {
				if (_thread == null) {
					return;
				}
				_pstate = PlaybackState.Stopped;
				Monitor.Pulse(_lock);

				_dead_thread = _thread;
				_thread = null;
			}
		}

		/// <summary>
		/// Pausing is only allowed from playing; the pulse wakes the producer's wait so it can send
		/// the stop packet.
		/// </summary>
		protected override void PauseStream () {
			lock (_lock) {
				if (_pstate != PlaybackState.Playing) {
					throw new InvalidOperationException("expected paused state in playing");
				}
				_pstate = PlaybackState.Paused;
				Monitor.Pulse(_lock);
			}
		}

		protected override void UnpauseStream () {
			lock (_lock) {
				if (_pstate != PlaybackState.Paused) {
					throw new InvalidOperationException("expected paused state in unpause");
				}
				_pstate = PlaybackState.Playing;
				Monitor.Pulse(_lock);
			}
		}

		/// <summary>
		/// Only detaches the Changed handlers added in the constructor.
		/// </summary>
		protected override void Dispose(bool disposing) {
			foreach (var dev in _devices) {
				dev.InternalDevice.Changed -= ev_changed;
			}
		}

	}

}
