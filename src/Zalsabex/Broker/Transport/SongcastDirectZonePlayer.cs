using Eldelin.Broker;
//
// SongcastDirectZonePlayer.cs - Implementation of a zone player controlling a
//                               SongcastDirect device
//

namespace Zalsabex.Broker.Transport
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Net;
	using System.Net.Sockets;
	using System.Text;
	using System.Threading;
	using System.Xml;

	using OpenHome.Net.ControlPoint.Proxies;

	using Base;
	using Zalsabex.Audio;
	using Zalsabex.Broker.Api;
	using Zalsabex.Broker.ZalsabexApi;
	using Zalsabex.Concurrency;
	using Zalsabex.Logging;

	public sealed class SongcastDirectZonePlayer : ZonePlayerBase, IDisposable
	{
		readonly Logger Log;
		/// <summary>
		/// Index 0 is the master; every IsMaster check and every master-only command uses
		/// _endpoints[0].
		/// </summary>
		readonly List<ScdEndpoint> _endpoints;
		readonly TcpListener _listener;
		readonly IPEndPoint _localep;
		ScdState _scdstate;
		ScdClientConnection _client;
		/// <summary>
		/// Sample rate of the source stream captured in StartStream; OnStreamTime positions are
		/// whole seconds multiplied by this rate.
		/// </summary>
		int _original_sample_rate;
		AudioEnv _stream_env;
		AudioStream _stream;
		StreamFormat _format;
		bool _ispaused;
		/// <summary>
		/// The URI most recently sent to the master; IsMyUriStillActive compares the device's
		/// current track URI against it to decide whether transport events still concern this
		/// player.
		/// </summary>
		string _last_uri;
		bool _last_is_playing;
		/// <summary>
		/// Last transport state reported by the master; the time handlers ignore ticks unless this
		/// is Playing.
		/// </summary>
		TransportState _tstate = TransportState.Waiting;
		private readonly CallingThread.TimerOwner _deadReckoningTimer = new CallingThread.TimerOwner();

		#region Lifecycle

		/// <summary>
		/// Zip pairs real endpoints with devices by position, so any surplus items in the longer
		/// sequence are dropped. Sender and Receiver proxies are created only when there is more
		/// than one real endpoint. The listener starts accepting before LostControl is subscribed,
		/// so a connection can arrive at any point after this.
		/// </summary>
		public SongcastDirectZonePlayer(State state, IEnumerable<Endpoint> realeps, IEnumerable<SongcastDirectDevice> endpoints)
			: base(state, realeps)
		{
			this.Log = new Logger(debugflag: "scddebug", gate: Zalsabex.BitsManagement.Bits.Gate("zalsabex.broker.transport.songcast_direct_debug"), prefixes: new[] { "songcastdirect", string.Join(" + ", endpoints.Select(x => x.ToString()))});
			_endpoints = realeps.Zip(endpoints, (x, y) => new ScdEndpoint(this, x, y, realeps.Count() > 1)).ToList();
			_listener = new TcpListener(new LenientIPEndPoint(IPAddress.Any, 0));
			_listener.Start();
			_localep = (IPEndPoint)_listener.Server.LocalEndPoint;
			_BeginAccept();
			foreach (var ep in _endpoints)
			{
				ep.Device.LostControl += ev_lost_control;
			}
		}

		/// <summary>
		/// Reacts only when the reported role matches this player's view of the device, e.g. a loss
		/// reported with is_master=true for a device that is not _endpoints[0] is ignored. It
		/// passes stop:false because control of the device is already gone, so no stop commands are
		/// sent.
		/// </summary>
		void ev_lost_control(SongcastDirectDevice dev, bool is_master, string reason)
		{
			if (is_master == IsMaster(dev))
			{
				Log.WriteTrace("lost control of "
					+ (is_master ? "master" : "slave") + " device: " + reason);
				OnStreamEnded(PlayFeedbackType.StoppedLostEndpoint, reason);
				EndStream(stop: false);
			}
		}

		/// <summary>
		/// The finally clause posts the next accept after every outcome, so one failed accept does
		/// not stop listening. Once the listener is stopped, EndAcceptTcpClient throws
		/// ObjectDisposedException, and _isdisposed ends the chain.
		/// </summary>
		void _BeginAccept()
		{
			if (_isdisposed)
			{
				return;
			}
			_listener.BeginAcceptTcpClient(ar =>
			{
				try
				{
					var client = _listener.EndAcceptTcpClient(ar);
					OnClient(client);
				}
				catch (ObjectDisposedException)
				{
				}
				catch (SocketException e)
				{
					Log.WriteWarning("TcpListener.Accept: " + e.Message);
				}
				catch (Exception e)
				{
					Log.WriteException("TcpListener.Accept", e);
				}
				finally
				{
					_BeginAccept();
				}
			}, null);
		}
		#endregion

		#region ISongcastDirectDevice lifecycle

		bool IsMaster(SongcastDirectDevice dev)
		{
			return dev == _endpoints[0].Device;
		}
		bool IsMaster(ScdEndpoint ep)
		{
			return ep == _endpoints[0];
		}

		/// <summary>
		/// Makes a synchronous call to the master's Info service. Before any StartStream, _last_uri
		/// is null and will normally not match.
		/// </summary>
		bool IsMyUriStillActive()
		{
			string curr_uri, curr_meta;
			_endpoints[0].Info.SyncTrack(out curr_uri, out curr_meta);
			Log.WriteDebug($"IsMyUriStillActive(transport-uri={curr_uri} my-last-uri={_last_uri}) ==> {curr_uri == _last_uri}");
			return curr_uri == _last_uri;
		}

		/// <summary>
		/// Only the master's transport events count. "Buffering" while Idle with our URI asks the
		/// base to play. "Playing" or "Paused" that differ from _ispaused mean the device was
		/// controlled from elsewhere, so the change is mirrored back and the flag is updated.
		/// "Stopped" in WaitForEnd is the natural end of a fully sent stream. Any other "Stopped"
		/// on our URI suspends, but only when the feature bit is set.
		/// </summary>
		void NotifyTransportState(ScdEndpoint ep, string state)
		{
			if (!IsMaster(ep))
			{
				return;
			}
			lock (_lock)
			{
				Log.WriteDebug("NotifyTransportState(" + state + ")");

				_Locked_NotifyTransportIsPlaying(state == "Playing");

				switch (state)
				{
					case "Buffering":
						_tstate = TransportState.Buffering;
						if (_scdstate == ScdState.Idle && IsMyUriStillActive())
						{
							OnTransportControl("play");
						}
						break;
					case "Playing":
						_tstate = TransportState.Playing;
						if (_ispaused && IsMyUriStillActive())
						{
							OnTransportControl("play");
							_ispaused = false;
						}
						break;
					case "Paused":
						_tstate = TransportState.Paused;
						if (!_ispaused && IsMyUriStillActive())
						{
							OnTransportControl("pause");
							_ispaused = true;
						}
						break;
					case "Stopped":
						_tstate = TransportState.Stopped;
						if (_scdstate == ScdState.WaitForEnd)
						{
							Log.WriteTrace("Reached natural end. Reporting stream + Killing client.");
							OnStreamEnded();
							_Locked_KillClient();
						}
						else if (Zalsabex.BitsManagement.Bits.Get("zalsabex.broker.core.linn_ir_pause_fix").GetBool(false) && IsMyUriStillActive())
						{
							Log.WriteTrace("Suspending due to unexpected stopped state");
							OnTransportControl("suspend");
						}
						break;
					default:
						break;
				}
			}
		}

		void NotifyStreamTime(ScdEndpoint ep, uint seconds)
		{
			NotifyStreamTimeDeadReckoning(ep, seconds);
		}

		/// <summary>
		/// Generation counter for play/stop edges: each edge increments it, so a periodic timer
		/// started for an earlier edge sees a different value and returns true instead of
		/// reporting.
		/// </summary>
		int _is_playing_seq = 0;

		/// <summary>
		/// On a change to playing, installs a 300 ms periodic timer that extrapolates the device
		/// clock from the last Time tick, e.g. a report of 10 s received 1.4 s ago gives (uint)11.4
		/// = 11. Until a first tick has arrived (_last_time_ts is null), the timer reports nothing.
		/// </summary>
		void _Locked_NotifyTransportIsPlaying(bool is_playing)
		{
			if (is_playing != _last_is_playing)
			{
				_last_is_playing = is_playing;
				var is_playing_seq = ++_is_playing_seq;

				if (is_playing)
				{
					this._deadReckoningTimer.TrySetTimer(() => CallingThread.Current.AddPeriodicTimer(300, () =>
					{
						lock (_lock)
						{
							if (is_playing_seq != _is_playing_seq)
							{
								return true;
							}
							if (!_last_time_ts.HasValue)
							{
								return false;
							}
							else
							{
								var seconds = (uint)(_last_time_value + (DateTime.UtcNow - _last_time_ts.Value).TotalSeconds);
								_Locked_NotifyDeadReckoningTime(seconds);
							}
						}
						return false;
					}));
				}
			}
		}

		/// <summary>
		/// Acts only if seconds matches the display time of one of the first three queued pairs,
		/// which tolerates a few missed ticks while ignoring unrelated values. Example: queue
		/// [(5,10),(6,11),(7,12)] and seconds=11 drop (5,10) with a warning, match (6,11), and
		/// report 6 × 44100 = 264600 samples at 44.1 kHz.
		/// </summary>
		void _Locked_NotifyDeadReckoningTime(uint seconds)
		{
			if (_upcoming_timestamps.Take(3).Any(x => x.Item2 == seconds))
			{
				Tuple<int, int> upcoming;
				for (; ; )
				{
					if (_upcoming_timestamps.Count == 0)
					{
						Log.WriteWarning("no upcoming timestamps");
						return;
					}
					upcoming = _upcoming_timestamps[0];
					_upcoming_timestamps.RemoveAt(0);
					if (upcoming.Item2 == seconds)
					{
						break;
					}
					if (upcoming.Item2 != 0 && seconds != 1)
					{
						// ignore drops to 0
						Log.WriteWarning($"time discontinuity. Expected {upcoming.Item2}, Got {seconds}");
					}
				}
				// update position
				Log.WriteDebug("stream time matched, is {0} seconds", upcoming.Item1);

				OnStreamTime((long)upcoming.Item1 * _original_sample_rate);
			}
		}

		/// <summary>
		/// Called from every master Time event through NotifyStreamTime. It drops ticks while
		/// disposed, paused, not Playing, or repeating the previous value. It then records the
		/// value and arrival time that the 300 ms timer extrapolates from.
		/// </summary>
		void NotifyStreamTimeDeadReckoning(ScdEndpoint ep, uint seconds)
		{
			if (!IsMaster(ep))
			{
				return;
			}
			lock (_lock)
			{
				if (_isdisposed)
				{
					return;
				}
				if (_ispaused)
				{
					return;
				}
				if (_tstate != TransportState.Playing)
				{
					return;
				}
				if (seconds == _last_dead_reckoning_time)
				{
					return;
				}

				_last_dead_reckoning_time = seconds;
				Log.WriteDebug($"---[ Time Service @ {seconds} (DR ON) ]---");
				_last_time_value = seconds;
				_last_time_ts = DateTime.UtcNow;
				_Locked_NotifyDeadReckoningTime(seconds);
			}
		}

		/// <summary>
		/// Same matching as the dead-reckoning path, but it keeps no extrapolation base and warns
		/// on every skipped entry, including drops to 0.
		/// </summary>
		void NotifyStreamTimeOriginal(ScdEndpoint ep, uint seconds)
		{
			if (!IsMaster(ep))
			{
				return;
			}
			lock (_lock)
			{
				if (_isdisposed)
				{
					return;
				}
				if (_ispaused)
				{
					return;
				}
				if (_tstate != TransportState.Playing)
				{
					return;
				}
				Log.WriteDebug($"---[ Time Service @ {seconds} (DR OFF) ]---");
				if (seconds == _last_time)
				{
					return;
				}
				_last_time = seconds;

				if (!_upcoming_timestamps.Take(3).Any(x => x.Item2 == seconds))
				{
					// ignore times that don't match
					return;
				}
				Tuple<int, int> upcoming;
				for (; ; )
				{
					if (_upcoming_timestamps.Count == 0)
					{
						Log.WriteWarning("no upcoming timestamps");
						return;
					}
					upcoming = _upcoming_timestamps[0];
					_upcoming_timestamps.RemoveAt(0);
					if (upcoming.Item2 == seconds)
					{
						break;
					}
					Log.WriteWarning($"time discontinuity. Expected {upcoming.Item2}, Got {seconds}");
				}

				// update position
				Log.WriteDebug("stream time matched, is {0} seconds", upcoming.Item1);
				OnStreamTime((long)upcoming.Item1 * _original_sample_rate);
			}
		}

		/// <summary>
		/// Seconds, set from the base's buffered display time; the audio thread uses it as the
		/// start offset of Format messages and treats values of 3 or less as 0.
		/// </summary>
		double _last_display_time_buffered;
		uint _last_time_value;
		DateTime? _last_time_ts;
		uint _last_dead_reckoning_time = 0;
		uint _last_time = 0;
		/// <summary>
		/// Pairs of (stream seconds transmitted, device display seconds expected), appended in
		/// order by the audio thread and consumed from the front as device time ticks match.
		/// </summary>
		List<Tuple<int, int>> _upcoming_timestamps = (new List<Tuple<int, int>>());

		protected override void OnDisplayTimeBuffered(long time_ms)
		{
			_last_display_time_buffered = time_ms / 1000d;
		}

		/// <summary>
		/// Called on the audio thread each time the transmitted audio crosses a whole-second
		/// boundary.
		/// </summary>
		void NotifyTransmittedStreamTime(int stream_time, int time_time)
		{
			lock (_lock)
			{
				Log.WriteDebug($"NotifyTransmittedStreamTime stream_time={stream_time} at time_time={time_time}");
				_upcoming_timestamps.Add(Tuple.Create(stream_time, time_time));
			}
		}

		/// <summary>
		/// Run at the start of each connection's audio thread, so pairs left over from an earlier
		/// connection can never match the new stream's ticks.
		/// </summary>
		void NotifyStreamStart()
		{
			lock (_lock)
			{
				Log.WriteDebug("clear upcoming timestamps");
				_upcoming_timestamps.Clear();
			}
		}

		/// <summary>
		/// Called by the audio thread after it has queued Halt and Disconnect. Moving to WaitForEnd
		/// lets the next "Stopped" transport event be treated as the natural end instead of a
		/// suspend.
		/// </summary>
		void NotifyWaitForEnd()
		{
			lock (_lock)
			{
				if (_isdisposed)
				{
					return;
				}
				if (_ispaused)
				{
					return;
				}
				if (_scdstate != ScdState.Connected)
				{
					return;
				}
				Log.WriteDebug("waiting for stream end...");
				_Locked_Transition(ScdState.WaitForEnd);
			}
		}

		/// <summary>
		/// Ignores failures from a connection that is no longer current. The one-second sleep runs
		/// outside the lock on the failing socket's callback thread. If the device still shows our
		/// URI, the state stays ConnectionFailed, so a later "Buffering" cannot auto-play;
		/// otherwise the player resets to Idle first. Both paths report StoppedLostEndpoint.
		/// </summary>
		void OnClientFailure(ScdClientConnection client)
		{
			var becameidle = false;
			lock (_lock)
			{
				if (client == _client)
				{
					_Locked_KillClient();
					_Locked_Transition(ScdState.ConnectionFailed);
					becameidle = true;
				}
			}
			if (becameidle)
			{
				Thread.Sleep(1000);
				if (IsMyUriStillActive())
				{
					OnStreamEnded(PlayFeedbackType.StoppedLostEndpoint);
				}
				else
				{
					lock (_lock)
					{
						_Locked_TransitionToIdle();
					}
					OnStreamEnded(PlayFeedbackType.StoppedLostEndpoint);
				}
			}
		}

		enum ScdState
		{
			Idle,
			AwaitingConnection,
			Connected,
			WaitForEnd,
			ConnectionFailed,
		}

		enum TransportState
		{
			Buffering,
			Playing,
			Paused,
			Stopped,
			Waiting,
		}

		/// <summary>
		/// Strict form: throws unless the current state is exactly from and the step actually
		/// changes state; StartStream and OnClient use it to enforce their expected order.
		/// </summary>
		void _Locked_Transition(ScdState from, ScdState to)
		{
			if (_scdstate != from)
			{
				throw new InvalidOperationException($"expected state={from} got state={_scdstate}");
			}
			if (from == to)
			{
				throw new InvalidOperationException("no-op transition");
			}
			_Locked_Transition(to);
		}

		/// <summary>
		/// Lenient form: accepts any target state and logs only real changes.
		/// </summary>
		void _Locked_Transition(ScdState state)
		{
			if (state != _scdstate)
			{
				Log.WriteTrace($"Transition {_scdstate} => {state}");
				_scdstate = state;
			}
		}

		/// <summary>
		/// Disposing the connection queues a Disconnect and closes its socket five seconds later;
		/// clearing _client makes later failures from it look stale to OnClientFailure.
		/// </summary>
		void _Locked_KillClient()
		{
			if (_client != null)
			{
				_client.Dispose();
				_client = null;
			}
		}

		/// <summary>
		/// Runs on the accept callback thread. Connections arriving while not AwaitingConnection
		/// are closed. The new connection captures the stream chosen in StartStream, and its
		/// constructor starts sending immediately.
		/// </summary>
		void OnClient(TcpClient client)
		{
			Log.WriteTrace($"got Scd client {client.Client.RemoteEndPoint}");

			lock (_lock)
			{
				if (_scdstate != ScdState.AwaitingConnection)
				{
					Log.WriteWarning("Scd client was unexpectd. Killing it");
					client.Close();
					return;
				}

				_Locked_Transition(ScdState.AwaitingConnection, ScdState.Connected);

				_Locked_KillClient();
				_client = new ScdClientConnection(this, client, _format, _stream_env, _stream, _original_sample_rate);
			}
		}
		#endregion

		#region Commands

		protected override void StartStream(StartStreamParameters ps)
		{
			lock (_lock)
			{
				if (_scdstate != ScdState.Idle)
				{
					throw new InvalidOperationException();
				}
				var master = _endpoints[0];

				// no idea what this thing does, but if we setsender, we must send play
				// or devices get angry
				if (_endpoints.Count > 1)
				{
					var slaves = _endpoints.Skip(1).ToList();
					string metadata;
					master.Sender.SyncMetadata(out metadata);
					var didl_doc = new XmlDocument();
					didl_doc.LoadXml(metadata);

					string master_url = null;

					// XPath cannot match elements in a default namespace without a prefix, so the
					// DIDL-Lite namespace is bound to "def".
					var nsmgr = new XmlNamespaceManager(didl_doc.NameTable);
					nsmgr.AddNamespace("def", "urn:schemas-upnp-org:metadata-1-0/DIDL-Lite/");
					foreach (XmlElement node in didl_doc.SelectNodes("/def:DIDL-Lite/def:item/def:res", nsmgr))
					{
						var protocolinfo = node.GetAttribute("protocolInfo");
						if (protocolinfo!=null && protocolinfo.StartsWith("ohz:", StringComparison.Ordinal))
						{
							master_url = node.InnerText.Trim();
							if (!master_url.StartsWith("ohz://", StringComparison.Ordinal))
							{
								master_url = null;
								continue;
							}
							Log.WriteTrace($"Got master URL {master_url} from {master}");
							break;
						}
					}
					if (master_url != null)
					{
						foreach (var slave in slaves)
						{
							Log.WriteTrace($"Setting sender to {master_url} for {slave}");
							slave.Receiver.SyncSetSender(master_url, metadata);
							slave.Receiver.SyncPlay();
						}
					}
				}

				var uri = $"uri=scd://{master.Device.SongcastDirect.LocalIPAddress}:{_localep.Port}";
				Log.WriteDebug("scd uri: " + uri);
				_last_uri = uri;
				master.Transport.SyncPlayAs("SCD", uri);
				_Locked_Transition(ScdState.Idle, ScdState.AwaitingConnection);

				// Kept apart from _format, which comes from the endpoint stream built below and is
				// what the wire format describes.
				_original_sample_rate = ps.Stream.Format.SampleRate;

				// variables for our service
				var outputsignalpath = _endpoints.Select(ep =>
						new OutputSignalPathElement(
							OutputSignalPathElementType.SongcastDirect,
							SignalPathQuality.LowQuality,
							ep.Device.DescriptiveName, null))
						.ToList();

				_stream_env = ps.Env;
				_stream = GetDefaultEndpointStream(ps,
					_endpoints.Select(x => (IAudioDevice)x.Device)
					.ToList(),
					outputsignalpath
				);
				_format = _stream.Format;
				_ispaused = false;
			}

			// wait asynchronously for songcast connection to be established
			ThreadUtil.QueueUserWorkItem(_ =>
			{
				Log.WriteDebug("waiting for connection");
				for (int i = 0; i < 500; i++)
				{
					lock (_lock)
					{
						if (_scdstate == ScdState.Connected)
						{
							Log.WriteDebug("    ==> connected");
							// early out 
							return;
						}
					}
					Thread.Sleep(20);
				}
				Log.WriteDebug("connection timed out after 10s. reporting error");
				OnStreamEnded(PlayFeedbackType.StoppedLostEndpoint);
			}
			);
		}

		/// <summary>
		/// Caller must hold _lock. It drops everything captured for the current stream so the next
		/// StartStream starts from Idle with nothing left over.
		/// </summary>
		void _Locked_TransitionToIdle()
		{
			_Locked_KillClient();
			_Locked_Transition(ScdState.Idle);
			_format = null;
			_stream = null;
			_stream_env = null;
			_original_sample_rate = 0x0;
			_ispaused = false;
		}

		protected override void EndStream()
		{
			EndStream(true);
		}

		/// <summary>
		/// Does nothing when already Idle. With stop, the master's transport is stopped and each
		/// slave is detached by an empty sender, then stopped. Disposed devices are skipped and
		/// errors are swallowed, so ending the stream proceeds even when a device has vanished.
		/// </summary>
		void EndStream(bool stop = true)
		{
			lock (_lock)
			{
				if (_scdstate != ScdState.Idle)
				{
					_Locked_TransitionToIdle();
					if (stop)
					{
						foreach (var master_ep in _endpoints.Take(1))
						{
							if (!master_ep.Device.IsDisposed)
							{
								try
								{
									Base.Log.WriteInfo("SyncStop 1");
									master_ep.Transport.SyncStop();
								}
								catch
								{
								}
							}
						}
						foreach (var slave_ep in _endpoints.Skip(1))
						{
							if (!slave_ep.Device.IsDisposed)
							{
								try
								{
									slave_ep.Receiver.SyncSetSender("", "");
									Base.Log.WriteInfo("SyncStop 2");
									slave_ep.Receiver.SyncStop();
								}
								catch
								{
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// _ispaused is set before SyncPause so that the resulting "Paused" event matches the flag
		/// and is not echoed back as another pause command; UnpauseStream does the same for
		/// "Playing".
		/// </summary>
		protected override void PauseStream()
		{
			lock (_lock)
			{
				if (this._tstate == TransportState.Paused)
				{
					return;
				}
				var master = _endpoints[0];
				master.Log.WriteTrace("Pause");
				_ispaused = true;
				master.Transport.SyncPause();
			}
		}

		protected override void UnpauseStream()
		{
			lock (_lock)
			{
				if (this._tstate == TransportState.Playing)
				{
					return;
				}
				var master = _endpoints[0];
				master.Log.WriteTrace("Play");
				_ispaused = false;
				master.Transport.SyncPlay();
			}
		}

		/// <summary>
		/// Order matters: the timer is cancelled first so no extrapolated time fires, stopping the
		/// listener ends the accept chain, EndStream stops the devices, and only then are the
		/// proxies torn down.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			_deadReckoningTimer.DisposeAndCancel();
			_listener.Stop();
			EndStream();
			foreach (var ep in _endpoints)
			{
				ep.Device.LostControl -= ev_lost_control;
				ep.Dispose();
			}
		}
		#endregion

		#region ScdEndpoint

		/// <summary>
		/// Wraps one device's OpenHome proxies. Transport, Time and Product use the same handler
		/// for the initial event and for later changes. Sender and Receiver exist only in multizone
		/// mode and are null otherwise.
		/// </summary>
		class ScdEndpoint : IDisposable
		{
			readonly CallingThread _cx;
			readonly SongcastDirectZonePlayer _zp;
			internal readonly Endpoint Endpoint;
			internal readonly SongcastDirectDevice Device;
			internal readonly CpProxyAvOpenhomeOrgTransport1 Transport;
			internal readonly CpProxyAvOpenhomeOrgSender1 Sender;
			internal readonly CpProxyAvOpenhomeOrgReceiver1 Receiver;
			internal readonly CpProxyAvOpenhomeOrgTime1 Time;
			internal readonly CpProxyAvOpenhomeOrgInfo1 Info;
			internal readonly CpProxyAvOpenhomeOrgProduct2 Product;

			internal Logger Log { get { return Device.Log; } }

			public ScdEndpoint(SongcastDirectZonePlayer zp, Endpoint endpoint, SongcastDirectDevice device, bool multizone)
			{
				_zp = zp;
				_cx = CallingThread.Current;
				Endpoint = endpoint;
				Device = device;
				Log.WriteTrace($"new ScdEndpoint {Device}");
				Transport = new CpProxyAvOpenhomeOrgTransport1(device.CpDevice);

				this.Transport.SetPropertyInitialEvent(this.UpdateTransport);
				this.Transport.SetPropertyChanged(this.UpdateTransport);
				this.Transport.Subscribe();

				this.Info = new CpProxyAvOpenhomeOrgInfo1(device.CpDevice);

				Eldelin.Debug.WriteInfo($"---[ subscribe to time service on {device} ]-------");
				this.Time = new CpProxyAvOpenhomeOrgTime1(device.CpDevice);
				this.Time.SetPropertyInitialEvent(this.UpdateTime);
				this.Time.SetPropertyChanged(this.UpdateTime);
				this.Time.Subscribe();

				Product = new CpProxyAvOpenhomeOrgProduct2(device.CpDevice);
				Product.SetPropertyInitialEvent(this.UpdateProduct);
				Product.SetPropertyChanged(this.UpdateProduct);
				Product.Subscribe();

				if (multizone)
				{
					Sender = new CpProxyAvOpenhomeOrgSender1(device.CpDevice);
					Sender.SetPropertyInitialEvent(this.UpdateSender);
					Sender.SetPropertyChanged(this.UpdateSender);
					Sender.Subscribe();
					Receiver = new CpProxyAvOpenhomeOrgReceiver1(device.CpDevice);
					Receiver.SetPropertyInitialEvent(this.UpdateReceiver);
					Receiver.SetPropertyChanged(this.UpdateReceiver);
					Receiver.Subscribe();
				}

			}

			void UpdateProduct()
			{
				Log.WriteDebug($"ScdEndpoint {Device}: Product Updated");
			}

			void UpdateSender()
			{
				Log.WriteDebug($"ScdEndpoint {Device}: Sender Updated");
			}

			void UpdateReceiver()
			{
				Log.WriteDebug($"ScdEndpoint {Device}: Receiver Updated");
			}

			/// <summary>
			/// Exceptions are logged here so they do not escape into the proxy's event callback.
			/// </summary>
			void UpdateTime()
			{
				try
				{
					this._zp.NotifyStreamTime(this, this.Time.PropertySeconds());
				}
				catch (Exception e)
				{
					Log.WriteWarning($"in UpdateTime: {e}");
				}
			}

			void UpdateTransport()
			{
				try
				{
					Log.WriteDebug($"ScdEndpoint {Device}: Transport Updated State={Transport.PropertyTransportState()}");
					_zp.NotifyTransportState(this, this.Transport.PropertyTransportState());
				}
				catch (Exception e)
				{
					Log.WriteWarning($"in UpdateTransport: {e}");
				}
			}

			public void Dispose()
			{
				Log.WriteDebug("dispose ScdEndpoint");
				Transport.Unsubscribe();
				Transport.Dispose();
				Log.WriteInfo($"---[ Unsubscribe time service on {Device} ]-------");
				this.Time.Unsubscribe();
				this.Time.Dispose();
				this.Info.Unsubscribe();
				this.Info.Dispose();
				this.Product.Unsubscribe();
				this.Product.Dispose();
				if (this.Sender != null)
				{
					Sender.Unsubscribe();
					Sender.Dispose();
				}
				if (this.Receiver != null)
				{
					Receiver.Unsubscribe();
					Receiver.Dispose();
				}
			}
		}
		#endregion

		#region ScdClientConnection

		/// <summary>
		/// One TCP connection from the device. The constructor queues Ready, starts the read loop
		/// and starts the audio thread. Sends go through a byte-bounded queue with at most one
		/// socket send in flight, and audio sends block while the queue is full.
		/// </summary>
		class ScdClientConnection : IDisposable
		{
			/// <summary>
			/// Byte values written at header offset 4: Ready=0 through Audio=5, with 6 unused, then
			/// MetatextDidl=7 through Skip=12.
			/// </summary>
			internal enum MsgType : byte
			{
				Ready,
				MetadataDidl,
				MetadataOh,
				Format,
				FormatDsd,
				Audio,
				MetatextDidl = 7,
				MetatextOh,
				Halt,
				Disconnect,
				Seek,
				Skip
			};

			readonly Logger Log;
			readonly object _lock = new Object();
			readonly Queue<ByteBuffer> _sendq = new Queue<ByteBuffer>();
			readonly byte[] _read_buf = new byte[65536];
			readonly TcpClient _client;
			readonly SongcastDirectZonePlayer _zp;
			readonly AudioStream _stream;
			readonly StreamFormat _format;
			readonly AudioEnv _stream_env;
			readonly int _original_sample_rate;
			readonly Thread _audiothread;
			readonly int _samples_per_buf;
			/// <summary>
			/// Byte limit on queued plus in-flight data; only blocking sends wait for it, so
			/// non-blocking messages can push the depth above it.
			/// </summary>
			int MaxQueueDepth = 512 * 1024;
			bool _send_in_progress;
			bool _isdisposed;
			int _queuedepth;

			/// <summary>
			/// Returns an empty map when nothing is buffering. Track and channel data are read on
			/// the TransportThread through Post while this thread blocks on the event. The artwork
			/// URL points the device at the local HTTP server through the master's local IP
			/// address. "uri" is always added for non-null media.
			/// </summary>
			MultiDictionary<string, string> GetMetadata(IPlayable p)
			{

				var ret = new MultiDictionary<string, string>();
				var media = _zp.BufferingMedia;
				if (media == null)
				{
					return ret;
				}
				if (media is TransportTrack)
				{
					using (var mre = new ManualResetEvent(false))
					{
						SharedState<TransportThread>.Post(() =>
						{
							try
							{
								var track = ((TransportTrack)media).Track;

								if (track.Album.Image != null)
								{
									var key = ApiUtils.ToApiImageKey(track.Album.Image);
									int listenport = _zp._state.Server.HttpPort;
									string ipaddr = _zp._endpoints[0].Device.SongcastDirect.LocalIPAddress;
									string aaurl = $"http://{ipaddr}:{listenport}/api/image" + $"/{key}?scale=fit&width=512&height=512&format=image%2Fpng";
									ret.Add("albumArtwork", aaurl);
								}
								foreach (var credit in track.Credits.Where(x => x.Type == CreditType.Performer || x.Type == CreditType.Performer))
								{
									ret.Add("artist", credit.Performer.Name);
								}
								ret.Add("albumArtist", track.Album.PerformedBy);
								foreach (var genre in track.Album.Genres)
								{
									ret.Add("genre", genre);
								}
								ret.Add("albumTitle", track.Album.Title);
								foreach (var credit in track.Credits.Where(x => x.Type == CreditType.Conductor))
								{
									ret.Add("conductor", credit.Performer.Name);
								}
								foreach (var credit in track.Credits.Where(x => x.Type == CreditType.Composer))
								{
									ret.Add("composer", credit.Performer.Name);
								}
								if (track.Album.ReleaseDate != null)
								{
									ret.Add("year", track.Album.ReleaseDate.Year.ToString());
								}
								ret.Add("title", track.Title);
								ret.Add("disc", track.MediaNumber.ToString());
								ret.Add("track", track.TrackNumber.ToString());
								ret.Add("duration", track.LengthSeconds.ToString());
								ret.Add("type", "track");
							}
							finally
							{
								// Set in finally so that a throw while reading the track still
								// releases the waiting audio thread.
								mre.Set();
							}
						});
						mre.WaitOne();
					}
				}
				else if (media is ChannelMedia)
				{
					using (var mre = new ManualResetEvent(false))
					{
						SharedState<TransportThread>.Post(() =>
						{
							var chm = (ChannelMedia)media;
							var now_playing = chm.NowPlaying ?? new ChannelNowPlaying();

							ret.Add("title", chm.Channel.Name);
							ret.Add("show", now_playing.Subtitle ?? now_playing.Title ?? "");
							mre.Set();
						});
						mre.WaitOne();
					}
				}
				ret.Add("uri", _zp._last_uri);

				Log.WriteDebug("GetMetadata =>");
				foreach (var x in ret)
				{
					foreach (var y in x)
					{
						Log.WriteDebug("    " + x.Key + ": " + y);
					}
				}
				return ret;
			}

			/// <summary>
			/// Names not listed here count as not lossless; the result becomes bit 1 of the Format
			/// flags.
			/// </summary>
			bool FileFormatIsLossless(string ff)
			{
				switch (ff)
				{
					case "Unknown":
						return false;

					case "Flac":
						return true;

					case "Aac":
						return false;

					case "Alac":
						return true;

					case "Mp3":
						return false;

					case "Wav":
						return true;

					case "Ogg":
						return false;

					case "Aiff":
						return true;

					case "Wma":
						return true;

					case "Tidal":
						return true;

					case "Qobuz":
						return true;

					case "Dsf":
						return true;

					case "Dff":
						return true;
				}
				return false;
			}

			/// <summary>
			/// Order on the wire: metadata, then Format (or FormatDsd when BitsPerSample is 1),
			/// then Audio messages until the stream returns no samples, then Halt and Disconnect.
			/// When BufferingMedia changes mid-stream, metadata and format are resent with the new
			/// track's start and length.
			/// </summary>
			void AudioThread()
			{
				// Rounds the display time down to whole seconds in samples, e.g. 12.7 s at 44100
				// Hz gives 560070, minus 30870, which is 529200 (12 s); 3 s or less starts at 0.
				long GetStartTime()
				{
					var display_time_sec = _zp._last_display_time_buffered;
					if (display_time_sec <= 3)
						display_time_sec = 0;

					var t = (long)(_format.SampleRate * display_time_sec);
					t -= t % _format.SampleRate;

					Log.WriteDebug("Send Format message start=" + t);

					return t;
				}

				try
				{
					var buf = new AudioBuffer(_stream_env);
					double time_buffered = 0;
					_zp.NotifyStreamStart();
					IPlayable media = _zp.BufferingMedia;
					if (media != null)
					{

						Send(Msg_MetadataOh(GetMetadata(media)));
					}
					bool is_lossless = this.FileFormatIsLossless(_zp.BufferingTrack.FileFormat);
					Eldelin.Debug.WriteInfo($"buffering media is lossless {_zp.BufferingTrack.FileFormat} => {is_lossless}");
					double current = 0;
					int display_time_sec = (int)_zp._last_display_time_buffered;
					// Track length rounded up to whole seconds, then scaled to the stream rate,
					// e.g. 441000 frames at 44100 Hz is 10 s, which is 480000 at 48000 Hz; 0 when
					// FrameCount is unknown.
					long total = ((_zp.BufferingTrack.FrameCount == null) ? 0 : (long)(Math.Ceiling((double)_zp.BufferingTrack.FrameCount.Value / _zp.BufferingTrack.BackingFormat.SampleRate) * _stream.Format.SampleRate));
					if (_format.BitsPerSample == 1)
					{
						Send(Msg_FormatDsd(_format, GetStartTime(), total, _zp.BufferingTrack.FileFormat.ToUpperInvariant(), is_seekable: true, is_lossless: is_lossless, is_live: false, is_broadcastable: true));
					}
					else
					{
						Send(Msg_Format( _format, GetStartTime(), total, _zp.BufferingTrack.FileFormat.ToUpperInvariant(), is_seekable: true, is_lossless: is_lossless, is_live: false, is_broadcastable: true));
					}
					while (true)
					{
						lock (_lock)
						{
							if (_isdisposed)
								return;
						}
						int count;
						count = _stream.Read(buf, _samples_per_buf);
						// A count of 0 or less ends the stream: the device gets Halt and
						// Disconnect, and the player waits for "Stopped".
						if (count <= 0)
						{
							Send(Msg_Halt);
							Send(Msg_Disconnect);
							_zp.NotifyWaitForEnd();
							break;
						}
						if (_zp.BufferingMedia!= media)
						{
							media = _zp.BufferingMedia;
							Eldelin.Debug.WriteInfo("changemedia media={0} track={1}", media, _zp.BufferingTrack);
							if (media != null)
							{
								Send(Msg_MetadataOh(GetMetadata(media)));
								is_lossless = this.FileFormatIsLossless(_zp.BufferingTrack.FileFormat);
								double display_sec = _zp._last_display_time_buffered;
								if (display_sec <= 3)
								{
									display_sec = 0;
								}
								display_time_sec = (int)display_sec;
								Log.WriteDebug($"buffering media is lossless {_zp.BufferingTrack.FileFormat} => {is_lossless}");
								total = ((_zp.BufferingTrack.FrameCount == null) ? 0 : (long)(Math.Ceiling((double)_zp.BufferingTrack.FrameCount.Value / _zp.BufferingTrack.BackingFormat.SampleRate) * _stream.Format.SampleRate));
								if (_format.BitsPerSample == 1)
								{
									Send(Msg_FormatDsd(_format, GetStartTime(), total, _zp.BufferingTrack.FileFormat.ToUpperInvariant(), is_seekable: true, is_lossless: is_lossless, is_live: false, is_broadcastable: true));
								}
								else
								{
									Send(Msg_Format(_format, GetStartTime(), total, _zp.BufferingTrack.FileFormat.ToUpperInvariant(), is_seekable: true, is_lossless: is_lossless, is_live: false, is_broadcastable: true));
								}
							}
						}
						// Each time the integer part of the seconds sent changes, one pair is
						// recorded. For example, 16-bit stereo buffers of 16380 frames are about
						// 0.371 s each, so the third buffer moves the total from 0.74 to 1.11 and
						// records (1, display_time_sec).
						time_buffered += (double)count / _stream.Format.SampleRate;
						if ((int)current != (int)time_buffered)
						{
							_zp.NotifyTransmittedStreamTime((int)time_buffered, display_time_sec);
							display_time_sec++;
							current = time_buffered;
						}
						// Blocking send gives back-pressure: the read loop pauses while the send
						// queue is over MaxQueueDepth.
						Send(Msg_Audio(buf.ByteBuffer, 0, count), blocking: true);
					}
				}
				catch (ObjectDisposedException)
				{
				}
				catch (Exception e)
				{
					Log.WriteException("AudioThread", e);
				}
			}

			#region Messages

			/// <summary>
			/// The header is 11 bytes. The length at bytes 5–6 is patched in big-endian after the
			/// body is written and counts the whole message, header included, so anything over
			/// 65535 bytes throws.
			/// </summary>
			ByteBuffer Msg(MsgType type, Action<Stream> writebody = null)
			{
				using (var ms = new ByteBufferStream())
				{
					WriteHeader(ms, type);
					if (writebody != null)
					{
						writebody(ms);
					}

					var bb = ms.Buffer.Retain();
					uint length = (uint)bb.Length;
					if (length > 65535)
					{
						throw new InvalidOperationException("invalid message len: " + length);
					}
					bb.Data[5] = (byte)(length >> 8 & 0xff);
					bb.Data[6] = (byte)(length >> 0 & 0xff);
					return bb;
				}
			}

			/// <summary>
			/// Major and minor version as two 16-bit values; the constructor sends 1.0 as the first
			/// message.
			/// </summary>
			ByteBuffer Msg_Ready(int major, int minor)
			{
				return Msg(MsgType.Ready, s =>
				{
					WriteInt16(s, (ushort)major);
					WriteInt16(s, (ushort)minor);
				});
			}
			/// <summary>
			/// Body: bits per sample (1 byte), rate (4), channels (1), bit rate as rate × channels
			/// × bits (e.g. 44100 × 2 × 16 = 1411200) (4), start and total samples (8 each), flags
			/// (1), then a 1-byte length and the UTF-8 codec name. AudioThread's flags come to 11
			/// when lossless and 9 otherwise.
			/// </summary>
			ByteBuffer Msg_Format(StreamFormat format, long sample_start, long samples_total = 0, string codec_name = "PCM", bool is_seekable = false, bool is_lossless = false, bool is_live = false, bool is_broadcastable = true)
			{
				return Msg(MsgType.Format, s =>
				{
					var bits = 0;
					if (is_seekable)
						bits |= (1 << 0);
					if (is_lossless)
						bits |= (1 << 1);
					if (is_live)
						bits |= (1 << 2);
					if (is_broadcastable)
						bits |= (1 << 3);

					WriteInt8(s, (byte)format.BitsPerSample);
					WriteInt32(s, format.SampleRate);
					WriteInt8(s, (byte)format.Channels);
					WriteInt32(s, format.SampleRate * format.Channels * format.BitsPerSample);
					WriteInt64(s, sample_start);
					WriteInt64(s, samples_total);
					WriteInt8(s, (byte)bits);
					var codec_name_bytes = Encoding.UTF8.GetBytes(codec_name);
					WriteInt8(s, (byte)(codec_name_bytes.Length));
					s.Write(codec_name_bytes, 0, codec_name_bytes.Length);
				}
				);
			}


			/// <summary>
			/// Unlike the PCM form, there is no bits-per-sample byte or bit rate; a fixed 16-bit
			/// value of 32 follows the channel count.
			/// </summary>
			ByteBuffer Msg_FormatDsd(StreamFormat format, long sample_start, long samples_total = 0, string codec_name = "DSD", bool is_seekable = false, bool is_lossless = false, bool is_live = false, bool is_broadcastable = true)
			{
				return Msg(MsgType.FormatDsd, s =>
				{
					var bits = 0;
					if (is_seekable)
						bits |= (1 << 0);
					if (is_lossless)
						bits |= (1 << 1);
					if (is_live)
						bits |= (1 << 2);
					if (is_broadcastable)
						bits |= (1 << 3);

					WriteInt32(s, format.SampleRate); // Sample Rate in Hz
					WriteInt8(s, (byte)format.Channels); // Channels
					WriteInt16(s, 32);
					WriteInt64(s, sample_start);
					WriteInt64(s, samples_total);
					WriteInt8(s, (byte)bits); // Bitflags 0 = seekable, 1 = lossless, 2 = live, 3 = broadcastable
					var codec_name_bytes = Encoding.UTF8.GetBytes(codec_name);
					WriteInt8(s, (byte)(codec_name_bytes.Length));
					s.Write(codec_name_bytes, 0, codec_name_bytes.Length);
				}
				);
			}

			/// <summary>
			/// Body: a 1-byte count of all key/value pairs, so a key with three values counts
			/// three, then for each pair a 1-byte key length, key bytes, a 2-byte value length and
			/// value bytes, all UTF-8.
			/// </summary>
			ByteBuffer Msg_MetatextOh(MultiDictionary<string, string> meta)
			{
				return Msg(MsgType.MetatextOh, s =>
				{
					int len = 0;
					foreach (var x in meta)
						foreach (var y in x)
							len++;
					WriteInt8(s, (byte)len);
					foreach (var x in meta)
						foreach (var y in x)
						{
							byte[] bytes = Encoding.UTF8.GetBytes(x.Key);
							WriteInt8(s, (byte)bytes.Length);
							s.Write(bytes, 0, bytes.Length);
							bytes = Encoding.UTF8.GetBytes(y);
							WriteInt16(s, (short)bytes.Length);
							s.Write(bytes, 0, bytes.Length);
						}
				}
				);
			}

			ByteBuffer Msg_MetadataOh(MultiDictionary<string, string> meta)
			{
				return Msg(MsgType.MetadataOh, s =>
				{
					int len = 0;
					foreach (var x in meta)
						foreach (var y in x)
							len++;
					WriteInt8(s, (byte)len);
					foreach (var x in meta)
						foreach (var y in x)
						{
							byte[] bytes = Encoding.UTF8.GetBytes(x.Key);
							WriteInt8(s, (byte)bytes.Length);
							s.Write(bytes, 0, bytes.Length);
							bytes = Encoding.UTF8.GetBytes(y);
							WriteInt16(s, (short)bytes.Length);
							s.Write(bytes, 0, bytes.Length);
						}
				});
			}

			/// <summary>
			/// DSD data is 1 bit per sample, so (nsamples/8) × channels bytes are written in groups
			/// of four, reordered 0, 2, 1, 3; nsamples × channels must be a multiple of 32. For
			/// PCM, each sample's byte order is reversed, e.g. 16-bit [b0, b1] goes out as [b1,
			/// b0]; only 16 and 24 bits are accepted.
			/// </summary>
			ByteBuffer Msg_Audio(byte[] buf, int off, int nsamples)
			{
				return Msg(MsgType.Audio, s =>
				{
					if (_format.BitsPerSample == 1)
					{
						WriteInt16(s, (ushort)nsamples);
						if ((nsamples *_format.Channels) % 32 != 0)
						{
							throw new InvalidOperationException("invalid nsamples");
						}
						for (int i = 0; i < ( (nsamples/8)* _format.Channels); i += 4)
						{
							s.WriteByte(buf[i]);//0
							s.WriteByte(buf[ i + 2]);//2
							s.WriteByte(buf[i + 1]);//1
							s.WriteByte(buf[ i + 3]);//3
						}
					}
					else
					{
						// 13 is the 11-byte header plus the 2-byte sample count, so the check
						// mirrors Msg's 65535 limit before writing.
						if (13 + nsamples * _format.Channels * (_format.BitsPerSample / 8) > 65535)
						{
							throw new InvalidOperationException("too many samples");
						}
						WriteInt16(s, (ushort)nsamples);
						switch (_format.BitsPerSample)
						{
							case 16:
								for (int i = 0; i < nsamples * _format.Channels; i++)
								{
									s.WriteByte(buf[i * 2 + 1]);
									s.WriteByte(buf[i * 2 + 0]);
								}
								break;
							case 24:
								for (int i = 0; i < nsamples * _format.Channels; i++)
								{
									s.WriteByte(buf[i * 3 + 2]);
									s.WriteByte(buf[i * 3 + 1]);
									s.WriteByte(buf[i * 3 + 0]);
								}
								break;
							default:
								throw new InvalidOperationException("invalid bitspersample");
						}
					}
				});
			}
			#endregion
			#region Streaming IO

			ByteBuffer Msg_Halt
			{
				get { return Msg(MsgType.Halt); }
			}
			ByteBuffer Msg_Disconnect
			{
				get { return Msg(MsgType.Disconnect); }
			}

			internal ScdClientConnection(SongcastDirectZonePlayer zp, TcpClient client, StreamFormat format, AudioEnv env, AudioStream stream, int original_sample_rate)
			{
				_zp = zp;
				_client = client;
				_format = format;
				_stream = stream;
				_original_sample_rate = original_sample_rate;
				_stream_env = env;

				// The 13 bytes of header and count are reserved. DSD gives (65523/32)×32 = 65504
				// samples. PCM divides by frame size, e.g. 24-bit stereo at 6 bytes is 10920
				// frames, or 65520 + 13 = 65533 bytes.
				if (_format.BitsPerSample == 1)
				{
					_samples_per_buf = ((65536 - 13) / 32) * 32;
				}
				else
				{
					int bytes_per_buf = 65536 - 13;
					_samples_per_buf = bytes_per_buf / format.BytesPerFrame;
				}

				Log = _zp.Log.WithPrefix("client:" + client.Client.RemoteEndPoint);
				// Ready is queued before the read loop and the audio thread start, so it is the
				// first message on the wire.
				Send(Msg_Ready(1,0));
				_ReadLoop(_client);
				_audiothread = new Thread(this.AudioThread) { IsBackground = true };
				_audiothread.Start();
			}

			/// <summary>
			/// Only one receive is posted at a time, and a new one follows each non-empty read. A
			/// zero-byte read means the peer closed, which ends the loop without calling Fail.
			/// Received bytes are only logged.
			/// </summary>
			void _ReadLoop(TcpClient client)
			{
				Socket sock;
				lock (_lock)
				{
					if (_isdisposed) return;
					EndPoint ep = new IPEndPoint(0, 0);
					sock = client.Client;
					sock.BeginReceiveFrom(_read_buf, 0,
						_read_buf.Length, SocketFlags.None, ref ep, ar =>
						{
							try
							{
								var count = 0;
								EndPoint ep2 = new IPEndPoint(0, 0);
								count = sock.EndReceiveFrom(ar, ref ep2);
								OnRead(_read_buf, 0, count);
								if (count != 0)
								{
									_ReadLoop(client);
								}
							}
							catch (ObjectDisposedException)
							{
							}
							catch (SocketException e)
							{
								if (!_isdisposed)
								{
									Log.WriteTrace("ScdClientConnection.ReceiveFrom: " + e.Message);
									Fail();
								}
							}
							catch (Exception e)
							{
								if (!_isdisposed)
								{
									Log.WriteException("ScdClientConnection.ReceiveFrom", e);
									Fail();
								}
							}
						}, null);
				}
			}

			void OnRead(byte[] buf, int off, int count)
			{
				Log.WriteInfo($"OnRead(off={off}, count={count})");
			}

			void WriteInt8(Stream s, byte y) { s.WriteByte(y); }
			/// <summary>
			/// All integer writers are big-endian, most significant byte first.
			/// </summary>
			void WriteInt64(Stream s, ulong y)
			{
				s.WriteByte((byte)(y >> 56 & 0xff));
				s.WriteByte((byte)(y >> 48 & 0xff));
				s.WriteByte((byte)(y >> 40 & 0xff));
				s.WriteByte((byte)(y >> 32 & 0xff));
				s.WriteByte((byte)(y >> 24 & 0xff));
				s.WriteByte((byte)(y >> 16 & 0xff));
				s.WriteByte((byte)(y >> 8 & 0xff));
				s.WriteByte((byte)(y >> 0 & 0xff));
			}
			void WriteInt32(Stream s, uint y)
			{
				s.WriteByte((byte)(y >> 24 & 0xff));
				s.WriteByte((byte)(y >> 16 & 0xff));
				s.WriteByte((byte)(y >> 8 & 0xff));
				s.WriteByte((byte)(y >> 0 & 0xff));
			}
			void WriteInt16(Stream s, ushort y)
			{
				s.WriteByte((byte)(y >> 8 & 0xff));
				s.WriteByte((byte)(y >> 0 & 0xff));
			}
			void WriteInt64(Stream s, long y) { WriteInt64(s, (ulong)y); }
			void WriteInt32(Stream s, int y) { WriteInt32(s, (uint)y); }
			void WriteInt16(Stream s, short y) { WriteInt16(s, (ushort)y); }
			/// <summary>
			/// The zero at bytes 5–6 is a placeholder that Msg overwrites with the real length.
			/// </summary>
			void WriteHeader(Stream s, MsgType msgtype)
			{
				WriteInt8(s, (byte)'s');
				WriteInt8(s, (byte)'c');
				WriteInt8(s, (byte)'d');
				WriteInt8(s, (byte)' ');
				WriteInt8(s, (byte)msgtype);
				WriteInt16(s, 0);
				WriteInt32(s, 0);
			}

			/// <summary>
			/// Monitor.Wait releases _lock while waiting; completed sends pulse it and Dispose
			/// pulses all waiters. After disposal, messages are dropped without error.
			/// </summary>
			void Send(ByteBuffer msg, bool blocking = false)
			{
				lock (_lock)
				{
					while (blocking && !_isdisposed && _queuedepth + msg.Length > MaxQueueDepth)
					{
						Monitor.Wait(_lock);
					}
					if (_isdisposed)
						return;
					_sendq.Enqueue(msg);
					_queuedepth += msg.Length;
					SpinSendQueue();
				}
			}

			/// <summary>
			/// _send_in_progress keeps at most one BeginSend outstanding. Each completion subtracts
			/// its bytes from _queuedepth, wakes a blocked sender, and starts the next queued
			/// message.
			/// </summary>
			void SpinSendQueue()
			{
				Socket sock;
				ByteBuffer bb;
				lock (_lock)
				{
					if (_isdisposed) return;
					if (_send_in_progress) return;
					if (_sendq.Count == 0) return;
					sock = _client.Client;
					bb = _sendq.Dequeue();
					_send_in_progress = true;
					sock.BeginSend(bb.Data, 0, bb.Length, SocketFlags.None, ar =>
					{
						try
						{
							sock.EndSend(ar);
							lock (_lock)
							{
								_send_in_progress = false;
								_queuedepth -= bb.Length;
								Monitor.Pulse(_lock);
							}
							SpinSendQueue();
						}
						catch (ObjectDisposedException)
						{
						}
						catch (SocketException e)
						{
							Log.WriteTrace("ScdClientConnection.Send: " + e.Message);
							Fail();
						}
						catch (Exception e)
						{
							Log.WriteException("ScdClientConnection.Send", e);
							Fail();
						}
					}, null);
				}
			}

			/// <summary>
			/// Disposes under the connection lock but calls the zone player outside it.
			/// OnClientFailure takes the player's lock and disposes again through
			/// _Locked_KillClient, which returns early because the connection is already marked
			/// disposed.
			/// </summary>
			void Fail()
			{
				try
				{
					lock (_lock)
					{
						if (_isdisposed)
							return;
						Dispose();
					}
					_zp.OnClientFailure(this);

				}
				catch (Exception e)
				{
					Log.WriteWarning($"ScdClientConnection.Fail: {e}");
				}
			}

			#endregion
			/// <summary>
			/// Disconnect is queued before _isdisposed is set, because Send drops every message
			/// once the flag is set. PulseAll wakes an audio thread blocked in Send so it sees the
			/// flag and exits. The socket is closed on a 5 s one-shot timer rather than here.
			/// </summary>
			public void Dispose()
			{
				lock (_lock)
				{
					if (_isdisposed)
						return;

					try
					{
						Send(Msg_Disconnect);
					}
					catch
					{
					}

					// give five seconds for disconnect to get sent
					_isdisposed = true;
					Monitor.PulseAll(_lock);
					CallingThread.Current.AddOneShotTimer(5000, () =>
					{
						try
						{
							_client.Close();
						}
						catch
						{
						}
					});
				}
			}
		}

		#endregion

	}
}
