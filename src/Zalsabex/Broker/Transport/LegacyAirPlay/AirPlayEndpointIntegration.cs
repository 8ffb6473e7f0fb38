/*
 * Bridges one legacy AirPlay device group to the broker's endpoint interface. Volume and mute are
 * kept as a 0..100 level plus a flag, persisted through the module config, and converted to
 * decibels for every client in the group. Remote commands and volume changes from the device's
 * DACP server are posted to the construction thread, where they become transport-control events or
 * volume calls. Now-playing status is pushed as text, artwork and progress: the _last_* fields
 * suppress repeats, and sequence counters discard stale timer and image callbacks. Dispose undoes
 * the five event subscriptions made in the constructor.
 */
using System;
using System.Linq;
using Base;
using Zalsabex.Audio;
using Zalsabex.Audio.AirPlay.Legacy;
using Zalsabex.Broker.Api;
using Zalsabex.BitsManagement;
using Zalsabex.Logging;

namespace Zalsabex.Broker.Transport.LegacyAirPlay
{
	public sealed class AirPlayEndpointIntegration : EndpointIntegration, IDisposable
	{
		public AirPlayEndpointIntegration(State state, Module module, AirPlayDevice device)
		{
			_state = state;
			_module = module;
			_device = device;

			// A stored value wins; when nothing is saved the endpoint starts at 25 and unmuted.
			if (!_module.Config.TryLoadEndpointVolume(_device.EndpointId, out _volume))
				_volume = 25;

			if (!_module.Config.TryLoadEndpointIsMuted(_device.EndpointId, out _ismuted))
				_ismuted = false;

			// These subscriptions are mirrored in Dispose, and the device keeps a reference to
			// this object through them until then.
			_device.Connected += ev_connected;
			_device.Disconnected += ev_disconnected;
			_device.DACPServer.Control += ev_control;
			_device.DACPServer.Query += ev_query;

			// Devices that were already connected before this object existed get no Connected
			// event, so their volume is pushed here.
			foreach (var connectedDevice in _device.Devices)
			{
				if (connectedDevice.IsConnected && !connectedDevice.DisableVolume)
				{
					// Maps 0..100 linearly onto -30..0 dB, e.g. 25 gives -22.5 dB; muted sends -144 dB.
					var db = _ismuted ? -144.0 : (double)_volume * 0.3 - 30;
					VolumeLog.WriteDebug($"[AirPlayEndpointIntegration] initial device connected [{connectedDevice?.DeviceData?.DisplayName}]: zalsabex volume={_volume} airplay volume={db}db");
					connectedDevice.Client.SetVolume(db, result => { });
				}
			}

			_device.Changed += ev_changed;
		}

		void ev_changed(AirPlayAudioDevice device)
		{
			OnChanged();
		}

		/// <summary>
		/// Only the top-level device counts here. The cached metadata is cleared so the next status
		/// update is resent in full, and bumping _imgload_seq drops any artwork still loading.
		/// </summary>
		void ev_disconnected(AirPlayDevice device)
		{
			if (device != _device)
				return;

			Log.WriteInfo("[airplay] device disconnected: " + (device?.DeviceData?.DisplayName));

			_last_title = null;
			_last_artist = null;
			_last_album = null;
			_last_image = null;
			_last_length = null;
			_last_seek = null;
			++_imgload_seq;

			OnTransportControl("suspend");
		}

		void ev_connected(AirPlayDevice device)
		{
			Log.WriteInfo("[airplay] device connected: " + (device?.DeviceData?.DisplayName));

			// Sends the stored level to the newly connected client, e.g. volume 50 becomes -15 dB,
			// or -144 dB while muted; devices with volume disabled keep their own level.
			if (!device.DisableVolume && device.Client != null)
			{
				if (_ismuted)
				{
					VolumeLog.WriteDebug("[AirPlayEndpointIntegration] airplay device connected [" + (device?.DeviceData?.DisplayName) + "]: is muted, setting volume to -144db");
					device.Client.SetVolume(-144.0, result => { });
				}
				else
				{
					var db = (double)_volume * 0.3 - 30;
					VolumeLog.WriteDebug($"[AirPlayEndpointIntegration] airplay device connected [{device?.DeviceData?.DisplayName}]: zalsabex volume={_volume} airplay volume={db}db");
					device.Client.SetVolume(db, result => { });
				}
			}
		}

		/// <summary>
		/// With volume disabled the endpoint reports no control and a 0..0 range, so callers see a
		/// fixed-level device.
		/// </summary>
		public VolumeControlType VolumeControlType
		{
			get
			{
				if (!_device.DisableVolume)
					return VolumeControlType.Other;
				return VolumeControlType.None;
			}
		}
		/// <summary>
		/// The minimum of 1 matches the lower clamp applied to remote volume changes, though
		/// _SetVolume itself still accepts 0.
		/// </summary>
		public int MinVolume { get { return !_device.DisableVolume ? 1 : 0; } }
		public int MaxVolume { get { return !_device.DisableVolume ? 100 : 0; } }
		public int Volume { get { return !_device.DisableVolume ? _volume : 0; } }
		public bool IsMuted { get { return !_device.DisableVolume && _ismuted; } }

		public string AutoName { get { return null; } }
		public SourceControlStatus SourceStatus { get { return SourceControlStatus.Indeterminate; } }
		public bool SupportsStandby { get { return false; } }
		public bool IsStandby { get { return false; } }
		public bool SupportsSourceSelection { get { return false; } }

		public string DescriptiveName { get { return _device.DeviceData.DisplayName; } }
		public Guid? PrivateToMachineId { get { return null; } }

		public AudioDeviceBranding BridgeBranding { get { return null; } }
		public AudioDeviceBranding Branding
		{
			get
			{
				return AudioDeviceMunge.GetBranding
					(AudioDeviceMungeType.AirPlay,
					 null,
					 _device.DeviceData.Model,
					 _device.DeviceData.DisplayName,
					 null);
			}
		}

		internal AirPlayDevice Device { get { return _device; } }

		public void Standby()
		{
		}

		public void ToggleStandby()
		{
		}

		/// <summary>
		/// Source selection is unsupported, so this reports success immediately.
		/// </summary>
		public void SelectSource(ResultCallback cb_result)
		{
			cb_result(Status.Success);
		}

		readonly Logger VolumeLog = new Logger(prefix: "volume_debug", debugflag: "volume_debug", gate: Bits.Gate("zalsabex.broker.set_volume_debugging"));

		/// <summary>
		/// Debounces device writes. Each call bumps _volume_seq and schedules a 50 ms timer, and
		/// only the timer whose captured seq is still current sends. For example, three SetVolume
		/// calls within 50 ms end in one write of the last dB value to every client in the group.
		/// </summary>
		void _SetDeviceVolume(double db)
		{
			if (_device.DisableVolume)
				return;

			++_volume_seq;
			int seq = _volume_seq;
			CallingThread.Current.AddOneShotTimer(50, () =>
			{
				// This is wrong, but it's due to our multi-device-single-matrix-control design
				foreach (var device in _device.Devices)
				{
					if (device.Client != null && seq == _volume_seq)
					{
						VolumeLog.WriteDebug($"[AirPlayEndpointIntegration] _SetDeviceVolume [{device?.DeviceData?.DisplayName}]: final db sent to airplay device={db}");
						device.Client.SetVolume(db, _ => { });
					}
				}
			});
		}

		/// <summary>
		/// Clamps to 0..100, then stores and persists the level and raises Changed even while
		/// muted; a muted endpoint sends -144 dB instead of the mapped value. device_volume, when
		/// given, is the exact dB a remote reported, and it is sent instead of the mapping so
		/// rounding does not nudge the device.
		/// </summary>
		void _SetVolume(int zalsabex_volume, double? device_volume = null)
		{
			VolumeLog.WriteDebug($"[AirPlayEndpointIntegration] _SetVolume zalsabex volume={zalsabex_volume} device_volume={device_volume} is_muted={_ismuted} ");

			if (_device.DisableVolume)
				return;

			if (zalsabex_volume < 0)
				zalsabex_volume = 0;
			else if (zalsabex_volume > 100)
				zalsabex_volume = 100;

			_volume = zalsabex_volume;

			if (_ismuted)
			{
				VolumeLog.WriteDebug("[AirPlayEndpointIntegration]    _SetVolume volume: -144db");
				_SetDeviceVolume(-144.0);
			}
			else
			{
				var db = (double)_volume * 0.3 - 30;
				VolumeLog.WriteDebug($"[AirPlayEndpointIntegration]    _SetVolume volume: {device_volume.GetValueOrDefault(db)}db");
				_SetDeviceVolume(device_volume.GetValueOrDefault(db));
			}

			_module.Config.SaveEndpointVolume(_device.EndpointId, _volume);
			OnChanged();
		}

		public void SetVolume(int volume)
		{
			_SetVolume(volume, null);
		}

		/// <summary>
		/// Works from the stored level, so +3 at 99 asks for 102 and _SetVolume clamps it to 100.
		/// </summary>
		public void IncrementVolume(int inc)
		{
			if (_device.DisableVolume)
				return;
			SetVolume(_volume + inc);
		}

		/// <summary>
		/// Unmuting re-sends the stored level, e.g. 40 gives -18 dB. The flag is changed only after
		/// the device write is scheduled, and is then persisted.
		/// </summary>
		public void SetMute(bool mute)
		{
			if (_device.DisableVolume)
				return;

			if (mute)
			{
				VolumeLog.WriteDebug("[AirPlayEndpointIntegration] SetMute volume: -144db");
				_SetDeviceVolume(-144.0);
			}
			else
			{
				var db = (double)_volume * 0.3 - 30;
				VolumeLog.WriteDebug($"[AirPlayEndpointIntegration] SetMute volume: {db}db");
				_SetDeviceVolume(db);
			}

			_ismuted = mute;
			_module.Config.SaveEndpointIsMuted(_device.EndpointId, mute);
			OnChanged();
		}

		public void ToggleMute()
		{
			if (_device.DisableVolume)
				return;

			SetMute(!_ismuted);
		}

		/// <summary>
		/// Resends the cached length and seek to clients that support progress; the zone player
		/// calls this before each stream start.
		/// </summary>
		internal void UpdateToLastPosition()
		{
			foreach (var y in _device.Devices)
			{
				if (y.Client != null && y.DeviceData.SupportedMetadata.Contains(AirPlayMetadata.Progress))
					y.Client.UpdatePosition(_last_length, _last_seek);
			}
		}

		/// <summary>
		/// Images count as equal when they are the same object or share a non-null Url. Two
		/// distinct images without a Url are treated as different, which forces a reload.
		/// </summary>
		bool _ImagesSame(Api.Image a, Api.Image b)
		{
			if (a == b)
				return true;
			if (a == null || b == null)
				return false;
			if (a.Url != null && a.Url == b.Url)
				return true;
			return false;
		}

		/// <summary>
		/// With nothing playing every field except seek is null, which clears the text and artwork
		/// shown on the devices.
		/// </summary>
		public void UpdateStatus(ZoneStatus status)
		{
			string title = null;
			string artist = null;
			string album = null;
			Api.Image image = null;
			int? length = null;
			int? seek = status.Seek;

			if (status.NowPlaying != null)
			{
				title = status.NowPlaying.Title;
				artist = status.NowPlaying.Artist;
				album = status.NowPlaying.Album;
				image = status.NowPlaying.Image;
				length = status.NowPlaying.Length;
			}

			UpdateMetadata(title, artist, album, (Image)image, length, seek);
		}

		/// <summary>
		/// Picks 1024-pixel artwork instead of 500 when the model string contains the checked
		/// substring, compared case-insensitively.
		/// </summary>
		bool EnableLargeArtwork
		{
			get
			{
				return _device.DeviceData.Model != null &&
					_device.DeviceData.Model.ToLowerInvariant().Contains("appletv");
			}
		}

		void UpdateMetadata(string title = null, string artist = null, string album = null, Image image = null,
			int? length = null, int? seek = null)
		{
			foreach (var l in _device.Devices)
				_UpdateMetadata(l, title, artist, album, image, length, seek);
		}

		/// <summary>
		/// Skipped unless the client exists and is recording. Change detection uses the endpoint's
		/// shared _last_* fields, and the text and progress caches are updated only when the client
		/// accepts the update, so a refused update is retried on the next status.
		/// </summary>
		void _UpdateMetadata(AirPlayDevice device, string title = null, string artist = null, string album = null,
			Image image = null, int? length = null, int? seek = null)
		{
			if (device.Client == null || !device.Client.IsRecording)
				return;

			if (device.DeviceData.SupportedMetadata.Contains(AirPlayMetadata.Text))
			{
				if (_last_title != title || _last_artist != artist || _last_album != album)
				{
					if (device.Client.UpdateMetadata(title, artist, album))
					{
						_last_title = title;
						_last_artist = artist;
						_last_album = album;
					}
				}
			}

			if (device.DeviceData.SupportedMetadata.Contains(AirPlayMetadata.Artwork) && !_ImagesSame(_last_image, image))
			{
				// Each artwork change takes a new sequence number. The async result is applied
				// only if no later change, disconnect or teardown has bumped _imgload_seq
				// meanwhile, and a failed load clears the artwork.
				var img_seq = ++_imgload_seq;
				if (image == null)
				{
					device.Client.UpdateImage(null);
				}
				else
				{
					var img_size = EnableLargeArtwork ? 1024 : 500;
					var imgspec = new ImageScaleSpec
					{
						Size = img_size,
					};

					_state.Images.GetDisplayImageBytes(image, imgspec, Meltelio.ImageFormat.Jpeg,
						result =>
						{
							if (result.IsSuccess)
							{
								if (img_seq == _imgload_seq && device.Client != null)
								{
									device.Client.UpdateImage(result.Value);
								}
							}
							else
							{
								if (img_seq == _imgload_seq && device.Client != null)
								{
									device.Client.UpdateImage(null);
								}
							}
						});
				}

				// _last_image is recorded when the load starts rather than when it completes, so
				// the same image is not requested again while it is still loading.
				_last_image = image;
			}

			if (device.DeviceData.SupportedMetadata.Contains(AirPlayMetadata.Progress))
			{
				if (_last_length != length || _last_seek != seek)
				{
					if (device.Client.UpdatePosition(length, seek))
					{
						_last_length = length;
						_last_seek = seek;
					}
				}
			}
		}

		/// <summary>
		/// Captures the thread that built the object; DACP callbacks are posted to it so that all
		/// state changes happen there.
		/// </summary>
		readonly CallingThread _cx = CallingThread.Current;

		internal void NotifyTeardown()
		{
			// If we encounter a PREVENT_PLAYBACK, we need to tear down everything;
			// notify the endpoint object so it isn't left in an inconsistent state
			_last_title = null;
			_last_artist = null;
			_last_album = null;
			_last_image = null;
			_last_length = null;
			_last_seek = null;
			// Invalidates artwork loads still in flight so they cannot repaint a torn-down client.
			++_imgload_seq;
		}

		/// <summary>
		/// Converts a remote dB value back to 0..100. For example, -15 dB gives (-15+30)×100/30 =
		/// 50, and -30 dB gives 0, which is raised to 1. Anything below -30 mutes instead.
		/// </summary>
		void _SetVolumeFromRemote(double device_volume)
		{
			// When a query has armed the flag, exactly one change is swallowed and the stored
			// level is re-sent instead.
			if (_ignore_next_vol_change)
			{
				_ignore_next_vol_change = false;
				VolumeLog.WriteDebug($"[AirPlayEndpointIntegration] _SetVolumeFromRemote _ignore_next_vol_change={_ignore_next_vol_change}");
				// For some reason the Mu-so thinks it writes the volume but really it just doesn't write it at all, so we need
				// to write it by pretending it's written
				SetVolume(_volume);
				return;
			}

			if (device_volume < -30)
			{
				SetMute(true);
				return;
			}


			var zalsabex_volume = device_volume + 30;
			zalsabex_volume *= 100.0 / 30.0;
			if (zalsabex_volume < 1.0)
				zalsabex_volume = 1.0;
			if (zalsabex_volume > 100.0)
				zalsabex_volume = 100.0;

			// The cast truncates, e.g. 50.9 becomes 50, while the devices still receive the
			// original dB.
			_SetVolume((int)zalsabex_volume, device_volume);
		}

		/// <summary>
		/// The switch is posted to the construction thread rather than run in the caller. Volume
		/// buttons step by 3, and fast-forward, rewind and resume are accepted but ignored.
		/// </summary>
		void ev_control(DACPServer client, string control, double value)
		{
			_cx.Post(() =>
			{
				switch (control)
				{
				// Suspends the zone first, then raises PlaybackPrevented so the zone player can
				// tear down its clients.
				case "preventplayback":
					OnTransportControl("suspend");
					var h = PlaybackPrevented;
					if (h != null)
						h(this);
					break;

				case "setvolume":
					_SetVolumeFromRemote(value);
					break;

				case "shuffle_songs": OnTransportControl("toggleshuffle"); break;
				case "nextitem": OnTransportControl("next"); break;
				case "previtem": OnTransportControl("previous"); break;
				case "pause": OnTransportControl("pause"); break;
				case "discrete-pause": OnTransportControl("pause"); break;
				case "playpause": OnTransportControl("playpause"); break;
				case "play": OnTransportControl("play"); break;
				case "stop": OnTransportControl("stop"); break;
				case "mutetoggle": ToggleMute(); break;
				case "volumedown": IncrementVolume(-3); break;
				case "volumeup": IncrementVolume(+3); break;
				case "beginff":
					break;
				case "beginrew":
					break;
				case "playresume":
					break;
				default:
					Log.WriteTrace("[airplay] unknown transport control: " + control);
					break;
				}
			});
		}

		/// <summary>
		/// For one model, a query arms _ignore_next_vol_change for 2 s, and _query_seq lets only
		/// the latest query's timer clear it. While the flag is armed, further queries return at
		/// once and do not extend the window.
		/// </summary>
		void ev_query(DACPServer client)
		{
			if (_ignore_next_vol_change)
				return;


			_cx.Post(() =>
			{
				// For discovered Muso devices, this can be inconsistent - sometimes it will be intepreted as a remote volume control even when it's not.
				if (_device.InternalModel == "Mu-so")
				{
					var seq = ++_query_seq;
					_ignore_next_vol_change = true;

					Zalsabex.CallingThread.Current.AddOneShotTimer(2000, () =>
					{
						if (seq == _query_seq)
							_ignore_next_vol_change = false;
					});
				}
			});
		}

		readonly State _state;
		readonly Module _module;
		readonly AirPlayDevice _device;

		/// <summary>
		/// The 0..100 level the user sees; it is kept and persisted even while muted.
		/// </summary>
		int _volume;
		/// <summary>
		/// Bumped on each device write request so that only the newest pending 50 ms timer sends.
		/// </summary>
		int _volume_seq;
		bool _ismuted;

		int _query_seq;
		bool _ignore_next_vol_change;

		string _last_title;
		string _last_artist;
		string _last_album;
		Api.Image _last_image;
		int? _last_length;
		int? _last_seek;
		/// <summary>
		/// Bumped on every artwork change and on every reset so that late image callbacks are
		/// dropped.
		/// </summary>
		int _imgload_seq;

		/// <summary>
		/// Raised on a prevent-playback control after the zone has been told to suspend.
		/// </summary>
		public event Action<AirPlayEndpointIntegration> PlaybackPrevented;

		void OnTransportSeek(int seconds, SeekMode mode) { if (TransportSeek != null) TransportSeek(this, seconds, mode); }
		void OnTransportControl(string control) { if (TransportControl != null) TransportControl(this, control); }
		void OnChanged() { if (Changed != null) Changed(this); }
		void OnUnlink() { if (Unlink != null) Unlink(this); }

		public event EndpointIntegration_TransportSeekDelegate TransportSeek;
		public event EndpointIntegration_TransportControlDelegate TransportControl;
		public event EndpointIntegration_ChangedDelegate Changed;
		public event EndpointIntegration_UnlinkDelegate Unlink;

		/// <summary>
		/// Removes exactly the handlers added in the constructor and changes no device state.
		/// </summary>
		public void Dispose()
		{
			_device.Connected -= ev_connected;
			_device.Disconnected -= ev_disconnected;
			_device.DACPServer.Control -= ev_control;
			_device.DACPServer.Query -= ev_query;
			_device.Changed -= ev_changed;
		}
	}
}
