using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Base;
using Zalsabex.Audio;
using Zalsabex.Broker.Api;
using Zalsabex.Http;

namespace Zalsabex.Broker.Transport
{
	/// <summary>
	/// One player's SlimProto connection. Frames from the player are a 4-byte opcode, a 4-byte
	/// big-endian length and the payload; frames to it a 2-byte big-endian length (opcode
	/// included), the opcode and the payload. The player says who it is in HELO and reports its
	/// stream state in STAT; it is told to stream (strm) from the server's HTTP port and its gain
	/// (audg). Events are raised on the thread that accepted the connection.
	/// </summary>
	public class SqueezeboxClient : IDisposable
	{
		static readonly string[] _models = {
			null, null, "squeezebox", "softsqueeze", "squeezebox2", "transporter", "softsqueeze3",
			"receiver", "squeezeslave", "controller", "boom", "softboom", "squeezeplay",
		};

		// The pcm sample-rate codes of strm, '0' onwards.
		static readonly int[] _pcmrates = { 11025, 22050, 32000, 44100, 48000, 8000, 12000, 16000, 24000, 96000, 88200, 176400, 192000, 352800, 384000 };

		readonly SqueezeboxServer _server;
		readonly Socket _sock;
		readonly CallingThread _cx;
		readonly object _sendlock = new object();
		readonly Thread _readthread;
		bool _isdisposed;
		SqueezeboxClientState _state = SqueezeboxClientState.Initializing;
		string _stream_path;

		int _volume = 50;
		bool _enable_dvc = true;
		ZoneStatus _zonestatus;
		uint _last_stat_received;
		uint _last_elapsed_ms;

		public SqueezeboxClient(SqueezeboxServer server, Socket sock)
		{
			_server = server;
			_sock = sock;
			_cx = CallingThread.Current;
			_readthread = new Thread(_ReadLoop) { IsBackground = true, Name = "squeezebox client" };
			_readthread.Start();
		}

		public SqueezeboxDeviceData DeviceData { get; private set; }

		/// <summary>
		/// The player's screen; drawing on it is not rebuilt, so this stays null.
		/// </summary>
		public SqueezeboxDisplay Display => null;

		public int SequenceNumber { get; set; }

		/// <summary>
		/// Estimated position of the playing stream now, in ms: the last reported elapsed time plus
		/// the time since that report.
		/// </summary>
		public uint LastPlayPoint => (uint)(_last_elapsed_ms + SqueezeboxClock.TimeDiff(SqueezeboxClock.Now, _last_stat_received));

		/// <summary>
		/// The elapsed time in ms the player reported when it paused.
		/// </summary>
		public uint PausePlayPoint { get; private set; }

		/// <summary>
		/// With it off the player's own gain stays at unity and the volume is the amplifier's.
		/// </summary>
		public bool EnableDigitalVolumeControl
		{
			get => _enable_dvc;
			set { _enable_dvc = value; if (_state == SqueezeboxClientState.Connected) SendGain(_volume); }
		}

		public event Action<SqueezeboxClient, SqueezeboxClientState> StateChanged;
		public event Action<SqueezeboxClient, SqueezeboxDeviceData> DataChanged;
		public event Action<SqueezeboxClient, SqueezeboxStat> Stat;
		public event Action<SqueezeboxClient, SqueezeboxControl> Control;
		public event Action<SqueezeboxClient, int> UserVolume;
		public event Action<SqueezeboxClient> UserMuteToggle;
		public event Action<SqueezeboxClient, JDictionary> PlayerStatus;

		public override string ToString()
		{
			return "SqueezeboxClient[" + (DeviceData?.MacAddress ?? _sock.RemoteEndPoint?.ToString()) + "]";
		}

		// ------------------------------------------------------------------------------------
		// sending
		// ------------------------------------------------------------------------------------

		public void Send(string opcode, byte[] payload)
		{
			var frame = new byte[2 + 4 + payload.Length];
			int len = 4 + payload.Length;
			frame[0] = (byte)(len >> 8);
			frame[1] = (byte)len;
			Encoding.ASCII.GetBytes(opcode, 0, 4, frame, 2);
			Buffer.BlockCopy(payload, 0, frame, 6, payload.Length);
			try
			{
				lock (_sendlock)
					_sock.Send(frame);
			}
			catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
			{
				Log.WriteWarning("[squeezebox] send {0} to {1} failed: {2}", opcode, this, e.Message);
			}
		}

		static void _PutU32(byte[] b, int off, uint v)
		{
			b[off] = (byte)(v >> 24); b[off + 1] = (byte)(v >> 16); b[off + 2] = (byte)(v >> 8); b[off + 3] = (byte)v;
		}

		/// <summary>
		/// A strm frame: the command ('s' start, 'p' pause, 'u' unpause, 'q' stop, 't' status, 'f'
		/// flush) with its stream parameters; for 'p' replaygain is the pause in ms, for 'u' the
		/// player clock time at which to resume. httpheaders is the request the player sends to the
		/// server's HTTP port.
		/// </summary>
		public void Stream(char command, char autostart, char format, char pcmsamplesize, char pcmsamplerate, char pcmchannels, char pcmendian,
			byte threshold, char spdif, byte transitionperiod, char transitiontype, byte flags, byte outputthreshold, uint replaygain,
			string httpheaders, bool trace)
		{
			var http = Encoding.ASCII.GetBytes(httpheaders ?? "");
			var p = new byte[24 + http.Length];
			p[0] = (byte)command; p[1] = (byte)autostart; p[2] = (byte)format;
			p[3] = (byte)pcmsamplesize; p[4] = (byte)pcmsamplerate; p[5] = (byte)pcmchannels; p[6] = (byte)pcmendian;
			p[7] = threshold; p[8] = (byte)spdif; p[9] = transitionperiod; p[10] = (byte)transitiontype;
			p[11] = flags; p[12] = outputthreshold; p[13] = 0;
			_PutU32(p, 14, replaygain);
			p[18] = (byte)(_server.HttpPort >> 8); p[19] = (byte)_server.HttpPort;
			// Server address 0: the player connects to the address it speaks SlimProto to.
			_PutU32(p, 20, 0);
			Buffer.BlockCopy(http, 0, p, 24, http.Length);
			if (trace)
				Log.WriteTrace("[squeezebox] {0} strm {1}", this, command);
			Send("strm", p);
		}

		public void Unpause(uint? at)
		{
			Stream('u', '0', 'p', '1', '3', '2', '1', 0, '0', 0, '0', 0, 0, at ?? 0, "", false);
		}

		/// <summary>
		/// Registers a fresh stream path with the server and tells the player to fetch it: raw PCM
		/// in format, or FLAC when format is null. cb_result gets the player's HTTP request, on the
		/// calling thread.
		/// </summary>
		public void StartStream(StreamFormat format, bool autostart, ResultCallback<HttpTransaction> cb_result)
		{
			var cx = CallingThread.Current;
			if (_stream_path != null)
				_server.UnregisterHttpHandler(_stream_path);
			var path = _stream_path = "/stream/" + Guid.NewGuid().ToString("n") + (format == null ? ".flac" : ".pcm");
			_server.RegisterHttpHandler(path, tx => cx.Post(() => cb_result(tx)));

			char fmt, size, rate, channels, endian;
			if (format == null)
			{
				fmt = 'f'; size = '?'; rate = '?'; channels = '?'; endian = '?';
			}
			else
			{
				int r = Array.IndexOf(_pcmrates, format.SampleRate);
				if (r < 0)
				{
					cb_result(new Result<HttpTransaction>(Status.NotSupported));
					return;
				}
				fmt = 'p';
				size = format.BitsPerSample switch { 8 => '0', 16 => '1', 24 => '2', _ => '3' };
				rate = (char)('0' + r);
				channels = format.Channels == 1 ? '1' : '2';
				endian = '1';
			}
			Stream('s', autostart ? '1' : '0', fmt, size, rate, channels, endian, 255, '0', 0, '0', 0, 0, 0,
				"GET " + path + " HTTP/1.0\r\n\r\n", true);
		}

		/// <summary>
		/// volume is 0..100; each step below 100 is 0.5 dB down, 0 is silence.
		/// </summary>
		public void SendGain(int volume)
		{
			_volume = volume;
			uint gain = volume <= 0 ? 0u : (uint)(65536.0 * Math.Pow(10.0, (volume - 100) * 0.5 / 20.0));
			if (!_enable_dvc)
				gain = 65536;
			var p = new byte[18];
			_PutU32(p, 0, gain);
			_PutU32(p, 4, gain);
			p[8] = (byte)(_enable_dvc ? 1 : 0);
			p[9] = 255;
			_PutU32(p, 10, gain);
			_PutU32(p, 14, gain);
			Send("audg", p);
			NotifyPlayerStatus();
		}

		// ------------------------------------------------------------------------------------
		// player status for the controllers' comet connection
		// ------------------------------------------------------------------------------------

		public void UpdateZoneStatus(ZoneStatus status)
		{
			_zonestatus = status;
			NotifyPlayerStatus();
		}

		public JDictionary GetPlayerStatus()
		{
			var st = _zonestatus;
			var np = st?.NowPlaying;
			string mode = st == null ? "stop" : st.State == ZoneState.Playing ? "play" : st.State == ZoneState.Paused ? "pause" : "stop";
			var jd = new JDictionary {
				{ "player_name", DeviceData?.Name },
				{ "player_connected", _state == SqueezeboxClientState.Connected ? 1 : 0 },
				{ "power", 1 },
				{ "mode", mode },
				{ "mixer volume", _volume },
				{ "seq_no", SequenceNumber },
				{ "playlist_tracks", np == null ? 0 : 1 },
			};
			if (st?.Seek != null)
				jd["time"] = st.Seek.Value;
			if (np != null)
			{
				if (np.Length != null)
					jd["duration"] = np.Length.Value;
				jd["playlist_cur_index"] = 0;
				jd["playlist_loop"] = new JList {
					new JDictionary {
						{ "playlist index", 0 },
						{ "track", np.Title ?? np.OneLine },
						{ "artist", np.Artist },
						{ "album", np.Album },
					}
				};
			}
			return jd;
		}

		public void NotifyPlayerStatus()
		{
			if (DeviceData == null)
				return;
			var jd = GetPlayerStatus();
			_cx.Post(() => PlayerStatus?.Invoke(this, jd));
		}

		// ------------------------------------------------------------------------------------
		// what the player or a controller asked for
		// ------------------------------------------------------------------------------------

		public void OnControl(SqueezeboxControl control) => _cx.Post(() => Control?.Invoke(this, control));
		public void OnUserVolume(int volume) => _cx.Post(() => UserVolume?.Invoke(this, volume));
		public void OnUserMuteToggle() => _cx.Post(() => UserMuteToggle?.Invoke(this));

		// ------------------------------------------------------------------------------------
		// receiving
		// ------------------------------------------------------------------------------------

		static uint _U32(byte[] b, int off) => (uint)(b[off] << 24 | b[off + 1] << 16 | b[off + 2] << 8 | b[off + 3]);
		static int _U16(byte[] b, int off) => b[off] << 8 | b[off + 1];

		void _ReadExactly(byte[] buf, int count)
		{
			int got = 0;
			while (got < count)
			{
				int n = _sock.Receive(buf, got, count - got, SocketFlags.None);
				if (n <= 0)
					throw new EndOfStreamException();
				got += n;
			}
		}

		void _ReadLoop()
		{
			try
			{
				var head = new byte[8];
				while (!_isdisposed)
				{
					_ReadExactly(head, 8);
					var opcode = Encoding.ASCII.GetString(head, 0, 4);
					int len = (int)_U32(head, 4);
					if (len < 0 || len > 1 << 20)
						throw new IOException("bad frame length " + len);
					var payload = new byte[len];
					_ReadExactly(payload, len);
					_cx.Post(() => _HandleFrame(opcode, payload));
					if (opcode == "BYE!")
						break;
				}
			}
			catch (Exception e) when (e is SocketException || e is IOException || e is ObjectDisposedException || e is EndOfStreamException)
			{
			}
			_cx.Post(_Disconnected);
		}

		void _Disconnected()
		{
			if (_state == SqueezeboxClientState.Disconnected)
				return;
			_state = SqueezeboxClientState.Disconnected;
			if (_stream_path != null)
				_server.UnregisterHttpHandler(_stream_path);
			_server._RemoveClient(this);
			StateChanged?.Invoke(this, _state);
		}

		void _HandleFrame(string opcode, byte[] p)
		{
			if (_isdisposed)
				return;
			switch (opcode)
			{
				case "HELO": _OnHelo(p); break;
				case "STAT": _OnStat(p); break;
				case "BYE!": _Disconnected(); break;
			}
		}

		void _OnHelo(byte[] p)
		{
			if (p.Length < 8)
				return;
			int deviceid = p[0];
			var mac = string.Join(":", p.Skip(2).Take(6).Select(b => b.ToString("x2")));
			string uuid = p.Length >= 36 ? string.Concat(p.Skip(8).Take(16).Select(b => b.ToString("x2"))) : null;
			// The capabilities follow the fixed fields: "Model=...,ModelName=...,MaxSampleRate=...,flc,pcm,dsf,..."
			int capoff = p.Length >= 36 ? 36 : 20;
			var caps = p.Length > capoff ? Encoding.ASCII.GetString(p, capoff, p.Length - capoff).Split(',') : Array.Empty<string>();
			string cap(string name) => caps.Where(x => x.StartsWith(name + "=", StringComparison.Ordinal)).Select(x => x.Substring(name.Length + 1)).FirstOrDefault();

			var model = (deviceid < _models.Length ? _models[deviceid] : null) ?? "squeezebox";
			int maxrate;
			var data = new SqueezeboxDeviceData {
				ModelKey = cap("Model") ?? model,
				Model = cap("ModelName") ?? cap("Model") ?? model,
				Uuid = uuid,
				Name = cap("ModelName") ?? model,
				MacAddress = mac,
				IPEndPoint = _sock.RemoteEndPoint as IPEndPoint,
				MaxSampleRate = int.TryParse(cap("MaxSampleRate"), out maxrate) ? maxrate : 48000,
				SupportsDsf = caps.Contains("dsf"),
				SupportsDff = caps.Contains("dff"),
				HasSpeakers = model == "boom" || model == "softboom",
				HasDigitalOut = model == "transporter" || model == "squeezebox2" || model == "receiver",
			};

			bool first = DeviceData == null;
			DeviceData = data;
			if (first)
			{
				_state = SqueezeboxClientState.Connected;
				// A fresh connection starts stopped, with its gain in place.
				Stream('q', '0', 'p', '1', '3', '2', '1', 0, '0', 0, '0', 0, 0, 0, "", false);
				SendGain(_volume);
				_server._NotifyClientConnected(this);
				StateChanged?.Invoke(this, _state);
			}
			else
			{
				DataChanged?.Invoke(this, data);
			}
		}

		void _OnStat(byte[] p)
		{
			if (p.Length < 36)
				return;
			var stat = new SqueezeboxStat {
				EventCode = Encoding.ASCII.GetString(p, 0, 4),
				CrLfCount = p[4],
				MasInitialized = (char)p[5],
				MasMode = p[6],
				BufferSize = (int)_U32(p, 7),
				BufferFullness = (int)_U32(p, 11),
				BytesRecieved = (long)((ulong)_U32(p, 15) << 32 | _U32(p, 19)),
				WirelessSignal = _U16(p, 23),
				Jiffies = _U32(p, 25),
				OutputBufferSize = (int)_U32(p, 29),
			};
			if (p.Length >= 53)
			{
				stat.HasExtendedFields = true;
				stat.OutputBufferFullness = (int)_U32(p, 33);
				stat.ElapsedSeconds = (int)_U32(p, 37);
				stat.Voltage = _U16(p, 41);
				stat.ElapsedMilliseconds = _U32(p, 43);
				stat.ServerTimestamp = _U32(p, 47);
				stat.ErrorCode = _U16(p, 51);
				_last_elapsed_ms = stat.ElapsedMilliseconds;
				_last_stat_received = SqueezeboxClock.Now;
				if (stat.EventCode == "STMp")
					PausePlayPoint = stat.ElapsedMilliseconds;
			}
			Stat?.Invoke(this, stat);
		}

		public void Dispose()
		{
			if (_isdisposed)
				return;
			_isdisposed = true;
			try { _sock.Shutdown(SocketShutdown.Both); } catch { }
			try { _sock.Close(); } catch { }
			_cx.Post(_Disconnected);
		}
	}
}
