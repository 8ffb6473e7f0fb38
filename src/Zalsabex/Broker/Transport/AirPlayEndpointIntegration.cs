/*
 * Turns one AirPlay device and the members listed in its Devices into a zone endpoint. It keeps a
 * 0–100 volume and a mute flag, saved per endpoint in module config, converts them to receiver
 * decibels with AirPlayVolume, and pushes them to the member clients. DACP and remote control
 * events are posted onto the thread captured at construction. There they become volume changes,
 * prevent-playback or allow-playback settling, or transport control names raised through
 * TransportControl. Zone status becomes per-member now-playing metadata, and _sent records what
 * each member already received so unchanged text, artwork and progress are not sent again. Dispose
 * detaches the six device handlers that the constructor attaches.
 */
using System;
using System.Collections.Generic;
using Base;
using MusicDb;
using Meltelio;
using Messaging;
using Zalsabex.Audio;
using Zalsabex.Audio.AirPlay;
using Zalsabex.Broker.Api;
using Zalsabex.Http;
using Zalsabex.Kv;
using Zalsabex.Metadata;
using Zalsabex.ServiceProxies.MetadataService2;
using Eldelin;
using Zalsabex;
using CalriRio;
using AirPlayMetadata = Zalsabex.Audio.AirPlay.Legacy.AirPlayMetadata;
using ImageFormat = Meltelio.ImageFormat;

namespace Zalsabex.Broker.Transport
{
	public sealed class AirPlayEndpointIntegration : EndpointIntegration, IDisposable
	{
		/// <summary>
		/// Thread that created the instance; Control and ev_query post their work onto it, and both
		/// settles schedule their one-shot timers on it.
		/// </summary>
		private readonly CallingThread _cx = CallingThread.Current;

		private readonly State _state;

		private readonly Module _module;

		private readonly AirPlayDevice _device;

		/// <summary>
		/// Endpoint volume on the 0–100 scale; _SetVolume clamps it, and it defaults to 25 when
		/// config has no saved value.
		/// </summary>
		private int _volume;

		/// <summary>
		/// Latest-wins token for delayed device-volume sends: each request increments it, and a
		/// timer sends only if its captured value still matches.
		/// </summary>
		private int _volume_seq;

		private bool _ismuted;

		/// <summary>
		/// Latest-wins token for the 2-second ignore window opened by ev_query, so only the newest
		/// window's timer clears the flag.
		/// </summary>
		private int _query_seq;

		/// <summary>
		/// While set, the next remote setvolume is discarded and the current volume is re-sent
		/// instead; ev_query sets it for "Mu-so" models only.
		/// </summary>
		private bool _ignore_next_vol_change;

		private readonly PreventPlaybackSettle _prevent_playback;

		/// <summary>
		/// Its fire callback raises a "pause" transport control; Control hands grouped pause
		/// presses to it through Hold and reports other presses through Pressed.
		/// </summary>
		private readonly MemberPauseSettle _member_pause;

		private readonly Zalsabex.Logging.Logger VolumeLog = new Zalsabex.Logging.Logger("volume_debug", "volume_debug", AirPlayDebug.Gate, null, null, false);

		/// <summary>
		/// Per-member record of the text, artwork and progress last sent, used to skip resends and
		/// cleared on disconnect or teardown.
		/// </summary>
		private readonly SentNowPlayingByMember<AirPlayDevice> _sent = new SentNowPlayingByMember<AirPlayDevice>();

		/// <summary>
		/// Maps DACP command names to transport control names; "discrete-pause" collapses to
		/// "pause", and names not listed make TransportControlFor return null.
		/// </summary>
		private static readonly Dictionary<string, string> _transport_controls = new Dictionary<string, string>
		{
			["play"] = "play", ["pause"] = "pause", ["discrete-pause"] = "pause", ["playpause"] = "playpause", ["stop"] = "stop", ["nextitem"] = "next", ["previtem"] = "previous",
			["shuffle_songs"] = "toggleshuffle"
		};

		public event Action<AirPlayEndpointIntegration> PlaybackPrevented;

		public event Action<AirPlayEndpointIntegration> PlaybackAllowed;

		internal event Action<AirPlayEndpointIntegration, AirPlayDisconnect> Lost;

		public event EndpointIntegration_TransportSeekDelegate TransportSeek;

		public event EndpointIntegration_TransportControlDelegate TransportControl;

		public event EndpointIntegration_ChangedDelegate Changed;

		public event EndpointIntegration_UnlinkDelegate Unlink;

		/// <summary>
		/// When the device disables volume, this and the other volume properties report None, 0, 0,
		/// 0 and unmuted.
		/// </summary>
		public VolumeControlType VolumeControlType
		{
			get
			{
				if (_device.DisableVolume)
				{
					return VolumeControlType.None;
				}
				return VolumeControlType.Other;
			}
		}

		public int MinVolume
		{
			get
			{
				if (!_device.DisableVolume)
				{
					return 1;
				}
				return 0;
			}
		}

		public int MaxVolume
		{
			get
			{
				if (!_device.DisableVolume)
				{
					return 100;
				}
				return 0;
			}
		}

		public int Volume
		{
			get
			{
				if (!_device.DisableVolume)
				{
					return _volume;
				}
				return 0;
			}
		}

		public bool IsMuted
		{
			get
			{
				if (_device.DisableVolume)
				{
					return false;
				}
				return _ismuted;
			}
		}

		public string AutoName => null;

		public SourceControlStatus SourceStatus => SourceControlStatus.Indeterminate;

		public bool SupportsStandby => false;

		public bool IsStandby => false;

		public bool SupportsSourceSelection => false;

		public string DescriptiveName => _device.DeviceData.DisplayName;

		public Guid? PrivateToMachineId => null;

		public AudioDeviceBranding BridgeBranding => null;

		public AudioDeviceBranding Branding => AudioDeviceMunge.GetBranding(AudioDeviceMungeType.AirPlay, null, _device.DeviceData.Model, _device.DeviceData.DisplayName, null);

		internal AirPlayDevice Device => _device;

		public AirPlayEndpointIntegration(State state, Module module, AirPlayDevice device)
		{
			_state = state;
			_module = module;
			_device = device;
			// Both settles schedule their delays as one-shot timers on the captured thread;
			// prevent-playback settling ends in OnPlaybackPrevented.
			_prevent_playback = new PreventPlaybackSettle(delegate(int ms, Action fire)
			{
				_cx.AddOneShotTimer(ms, fire);
			}, OnPlaybackPrevented);
			_member_pause = new MemberPauseSettle(delegate(int ms, Action fire)
			{
				_cx.AddOneShotTimer(ms, fire);
			}, delegate
			{
				OnTransportControl("pause");
			});
			// Volume and mute are saved under the device's EndpointId, so an endpoint recreated
			// for the same device resumes its level; with nothing saved, it starts at 25 and
			// unmuted.
			if (!_module.Config.TryLoadEndpointVolume(_device.EndpointId, out _volume))
			{
				_volume = 25;
			}
			if (!_module.Config.TryLoadEndpointIsMuted(_device.EndpointId, out _ismuted))
			{
				_ismuted = false;
			}
			_device.Connected += ev_connected;
			_device.Disconnected += ev_disconnected;
			_device.DACPServer.Control += ev_control;
			_device.DACPServer.Query += ev_query;
			_device.RemoteControl += ev_remote_control;
			// Members that are already connected will not raise Connected, so the stored volume is
			// pushed to them here.
			foreach (AirPlayDevice device2 in _device.Devices)
			{
				if (device2.IsConnected)
				{
					ApplyVolume(device2);
				}
			}
			_device.Changed += ev_changed;
		}

		private void ev_changed(AirPlayAudioDevice device)
		{
			OnChanged();
		}

		/// <summary>
		/// Any member's disconnect clears its sent record so that a reconnect gets full metadata;
		/// only the primary device's own disconnect clears every member and may suspend the zone.
		/// </summary>
		private void ev_disconnected(AirPlayDevice device, AirPlayDisconnect cause)
		{
			_sent.Disconnected(device);
			if (device != _device)
			{
				return;
			}
			global::Base.Log.WriteInfo($"[airplay] device disconnected ({cause}): {device?.DeviceData?.DisplayName}");
			_sent.ForgetAll();
			// A disconnect with cause Ended leaves the zone alone; any other cause goes to the
			// Lost subscriber, or falls back to a "suspend" transport control when Lost has none.
			if (!SuspendsZone(cause))
			{
				return;
			}
			Action<AirPlayEndpointIntegration, AirPlayDisconnect> action = this.Lost;
			if (action != null)
			{
				action(this, cause);
			}
			else
			{
				OnTransportControl("suspend");
			}
		}

		internal static bool SuspendsZone(AirPlayDisconnect cause)
		{
			return cause != AirPlayDisconnect.Ended;
		}

		private void ev_connected(AirPlayDevice device)
		{
			global::Base.Log.WriteInfo("[airplay] device connected: " + device?.DeviceData?.DisplayName);
			ApplyVolume(device);
		}

		/// <summary>
		/// Returns null when internal volume is disabled; otherwise volume 50 unmuted gives
		/// 50*0.3-30 = -15 dB, and any muted volume gives -144 dB.
		/// </summary>
		internal double? VolumeDbFor()
		{
			if (_device.DisableVolumeInternal)
			{
				return null;
			}
			return AirPlayVolume.ReceiverDb(_volume, _ismuted);
		}

		/// <summary>
		/// Sends the stored level to one member at once, without the 50 ms delay of
		/// _SetDeviceVolume; nothing is sent when VolumeDbFor is null or the client is not an
		/// IAirPlayClient.
		/// </summary>
		private void ApplyVolume(AirPlayDevice member)
		{
			if (VolumeDbFor() is double num && member.Client is IAirPlayClient airPlayClient)
			{
				Zalsabex.Logging.Logger volumeLog = VolumeLog;
				volumeLog.WriteDebug($"[AirPlayEndpointIntegration] airplay device connected [{member.DeviceData?.DisplayName}]: zalsabex volume={_volume} is_muted={_ismuted} airplay volume={num}db");
				airPlayClient.SetVolume(num, delegate
				{
				});
			}
		}

		public void Standby()
		{
		}

		public void ToggleStandby()
		{
		}

		/// <summary>
		/// Source selection is not supported, so success is reported at once.
		/// </summary>
		public void SelectSource(ResultCallback cb_result)
		{
			cb_result(Status.Success);
		}

		/// <summary>
		/// Delays the send by 50 ms and sends only if no newer request has arrived; three calls
		/// within 20 ms therefore send only the last dB value, once to each member client.
		/// </summary>
		private void _SetDeviceVolume(double db)
		{
			if (_device.DisableVolume)
			{
				return;
			}
			int seq = ++_volume_seq;
			CallingThread.Current.AddOneShotTimer(50L, delegate
			{
				foreach (AirPlayDevice device2 in _device.Devices)
				{
					if (device2.Client is IAirPlayClient airPlayClient && seq == _volume_seq)
					{
						Zalsabex.Logging.Logger volumeLog = VolumeLog;
						volumeLog.WriteDebug($"[AirPlayEndpointIntegration] _SetDeviceVolume [{device2?.DeviceData?.DisplayName}]: final db sent to airplay device={db}");
						airPlayClient.SetVolume(db, delegate
						{
						});
					}
				}
			});
		}

		/// <summary>
		/// device_volume carries the exact dB a remote reported, so that value is echoed unchanged
		/// instead of being recomputed from the rounded integer volume.
		/// </summary>
		private void _SetVolume(int zalsabex_volume, double? device_volume = null)
		{
			VolumeLog.WriteDebug($"[AirPlayEndpointIntegration] _SetVolume zalsabex volume={zalsabex_volume} device_volume={device_volume} is_muted={_ismuted} ");
			if (_device.DisableVolume)
			{
				return;
			}
			if (zalsabex_volume < 0)
			{
				zalsabex_volume = 0;
			}
			if (zalsabex_volume > 100)
			{
				zalsabex_volume = 100;
			}
			_volume = zalsabex_volume;
			// Example: 130 is clamped to 100, giving 0 dB; while muted, -144 dB is sent but
			// _volume is still updated and saved.
			double num = ((!_ismuted) ? (device_volume ?? AirPlayVolume.ToDb(_volume)) : (-144.0));
			VolumeLog.WriteDebug($"[AirPlayEndpointIntegration]    _SetVolume volume: {num}db");
			_SetDeviceVolume(num);
			_module.Config.SaveEndpointVolume(_device.EndpointId, _volume);
			OnChanged();
		}

		public void SetVolume(int volume)
		{
			_SetVolume(volume);
		}

		/// <summary>
		/// Relies on the clamp in _SetVolume: volume 2 with inc -3 gives -1, which is stored as 0.
		/// </summary>
		public void IncrementVolume(int inc)
		{
			if (!_device.DisableVolume)
			{
				SetVolume(_volume + inc);
			}
		}

		/// <summary>
		/// Mute is saved separately and _volume is left unchanged, so unmuting returns to the
		/// earlier level.
		/// </summary>
		public void SetMute(bool mute)
		{
			if (!_device.DisableVolume)
			{
				_ismuted = mute;
				double num = AirPlayVolume.ReceiverDb(_volume, _ismuted);
				VolumeLog.WriteDebug($"[AirPlayEndpointIntegration] SetMute volume: {num}db");
				_SetDeviceVolume(num);
				_module.Config.SaveEndpointIsMuted(_device.EndpointId, mute);
				OnChanged();
			}
		}

		public void ToggleMute()
		{
			if (!_device.DisableVolume)
			{
				SetMute(!_ismuted);
			}
		}

		/// <summary>
		/// Re-sends the last recorded length and seek to members that support progress, bypassing
		/// the ProgressDiffers check that _UpdateMetadata applies.
		/// </summary>
		internal void UpdateToLastPosition()
		{
			foreach (AirPlayDevice device in _device.Devices)
			{
				if (device.Client is IAirPlayClient airPlayClient && device.DeviceData.SupportedMetadata.Contains(AirPlayMetadata.Progress))
				{
					airPlayClient.UpdatePosition(SentTo(device).Length, SentTo(device).Seek);
				}
			}
		}

		/// <summary>
		/// With no NowPlaying, title, artist, album, image and length all go as null, which clears
		/// the members' display; seek still comes from the status.
		/// </summary>
		public void UpdateStatus(ZoneStatus status)
		{
			string title = null;
			string artist = null;
			string album = null;
			Zalsabex.Broker.Api.Image image = null;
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
			UpdateMetadata(title, artist, album, image, length, seek);
		}

		/// <summary>
		/// Models whose name contains "appletv" in any case get 1024-pixel artwork; all others,
		/// including a null model, get 500.
		/// </summary>
		private static int ArtworkSize(AirPlayDevice device)
		{
			if (device.DeviceData.Model == null || !device.DeviceData.Model.ToLowerInvariant().Contains("appletv"))
			{
				return 500;
			}
			return 1024;
		}

		private SentNowPlaying SentTo(AirPlayDevice device)
		{
			return _sent.For(device);
		}

		private void UpdateMetadata(string title = null, string artist = null, string album = null, Zalsabex.Broker.Api.Image image = null, int? length = null, int? seek = null)
		{
			foreach (AirPlayDevice device in _device.Devices)
			{
				_UpdateMetadata(device, title, artist, album, image, length, seek);
			}
		}

		/// <summary>
		/// Skips members without an IAirPlayClient that is recording. Text, artwork and progress
		/// are each sent only if the member supports that kind and the value differs from what was
		/// last sent. Text and progress are recorded as sent only when the client call returns
		/// true.
		/// </summary>
		private void _UpdateMetadata(AirPlayDevice device, string title = null, string artist = null, string album = null, Zalsabex.Broker.Api.Image image = null, int? length = null, int? seek = null)
		{
			if (!(device.Client is IAirPlayClient airPlayClient) || !airPlayClient.IsRecording)
			{
				return;
			}
			SentNowPlaying sentNowPlaying = SentTo(device);
			if (device.DeviceData.SupportedMetadata.Contains(AirPlayMetadata.Text) && sentNowPlaying.TextDiffers(title, artist, album) && airPlayClient.UpdateMetadata(title, artist, album))
			{
				sentNowPlaying.SentText(title, artist, album);
			}
			if (device.DeviceData.SupportedMetadata.Contains(AirPlayMetadata.Artwork) && sentNowPlaying.ImageDiffers(image))
			{
				// The load token lets the callback drop a result that a newer load has superseded,
				// so slow art for an earlier track cannot replace newer art; a failed load sends a
				// null image.
				int num = sentNowPlaying.BeginImageLoad();
				if (image == null)
				{
					airPlayClient.UpdateImage(null);
				}
				else
				{
					_state.Images.GetDisplayImageBytes(image, new ImageScaleSpec
					{
						Size = ArtworkSize(device)
					}, ImageFormat.Png, delegate(Result<ByteBuffer> result)
					{
						if (sentNowPlaying.IsLatestImageLoad(num) && device.Client is IAirPlayClient airPlayClient2)
						{
							airPlayClient2.UpdateImage(result.IsSuccess ? result.Value : null);
						}
					});
				}
				// Recorded before the bytes arrive, so the same image is not requested again while
				// its load is still running.
				sentNowPlaying.SentImage(image);
			}
			if (device.DeviceData.SupportedMetadata.Contains(AirPlayMetadata.Progress) && sentNowPlaying.ProgressDiffers(length, seek) && airPlayClient.UpdatePosition(length, seek))
			{
				sentNowPlaying.SentProgress(length, seek);
			}
		}

		/// <summary>
		/// Forgets every member's sent record so the next status update sends everything again.
		/// </summary>
		internal void NotifyTeardown()
		{
			_sent.ForgetAll();
		}

		internal void Suspend()
		{
			OnTransportControl("suspend");
		}

		/// <summary>
		/// Inside the Mu-so ignore window, the first remote volume is dropped and the current level
		/// is re-sent. Otherwise -15 dB maps to volume 50 and -15 dB is sent back unchanged, while
		/// anything below -30 dB mutes instead.
		/// </summary>
		private void _SetVolumeFromRemote(double device_volume)
		{
			if (_ignore_next_vol_change)
			{
				_ignore_next_vol_change = false;
				VolumeLog.WriteDebug("[AirPlayEndpointIntegration] _SetVolumeFromRemote _ignore_next_vol_change=" + _ignore_next_vol_change);
				SetVolume(_volume);
			}
			else if (AirPlayVolume.FromDb(device_volume) is int volume)
			{
				_SetVolume(volume, device_volume);
			}
			else
			{
				SetMute(mute: true);
			}
		}

		internal static string TransportControlFor(string dacpCommand)
		{
			if (!_transport_controls.TryGetValue(dacpCommand, out var value))
			{
				return null;
			}
			return value;
		}

		/// <summary>
		/// DACP presses may hold a grouped pause; remote-control presses always take effect at
		/// once.
		/// </summary>
		private void ev_control(DACPServer client, string control, double value)
		{
			Control(control, value, holdsPause: true);
		}

		private void ev_remote_control(string control)
		{
			Control(control, 0.0, holdsPause: false);
		}

		/// <summary>
		/// Posts to the captured thread so that every branch runs there, whichever thread raised
		/// the event.
		/// </summary>
		private void Control(string control, double value, bool holdsPause)
		{
			_cx.Post(delegate
			{
				switch (control)
				{
				case "preventplayback":
					// Prevented returning true means a pause came just before; that case is only
					// logged, and the prevent-playback settle is raised either way.
					if (_member_pause.Prevented())
					{
						global::Base.Log.WriteDebug("[airplay] {0} raised prevent-playback after a pause; it is powering off, so its group is not paused", _device);
					}
					_prevent_playback.Raise();
					break;
				case "allowplayback":
					_prevent_playback.Clear();
					this.PlaybackAllowed?.Invoke(this);
					break;
				case "setvolume":
					_SetVolumeFromRemote(value);
					break;
				case "mutetoggle":
					ToggleMute();
					break;
				case "volumedown":
					IncrementVolume(-3);
					break;
				case "volumeup":
					IncrementVolume(3);
					break;
				// These commands are accepted and do nothing, instead of being logged as unknown.
				case "beginff":
				case "beginrew":
				case "playresume":
					break;
				default:
				{
					string transportControlFor = TransportControlFor(control);
					if (transportControlFor == null)
					{
						global::Base.Log.WriteTrace("[airplay] unknown transport control: " + control);
					}
					else if (holdsPause && HoldsPause(transportControlFor))
					{
						_member_pause.Hold(transportControlFor);
					}
					else
					{
						_member_pause.Pressed();
						OnTransportControl(transportControlFor);
					}
					break;
				}
				}
			});
		}

		/// <summary>
		/// Returns false when the device has no endpoint or zone, so the pause fires immediately.
		/// </summary>
		private bool HoldsPause(string transport)
		{
			Zone zone = _device.Endpoint?.Zone;
			if (zone != null)
			{
				return HoldsPause(transport, zone.Endpoints.Count, zone.State);
			}
			return false;
		}

		/// <summary>
		/// Only "pause" and "playpause" hold, and only in a zone with more than one endpoint that
		/// is Playing or Paused. For example, "pause" with 3 endpoints while Playing holds, but
		/// with 1 endpoint it does not.
		/// </summary>
		internal static bool HoldsPause(string transport, int zoneEndpoints, ZoneState state)
		{
			if ((transport == "pause" || transport == "playpause") && zoneEndpoints > 1)
			{
				return state == ZoneState.Playing || state == ZoneState.Paused;
			}
			return false;
		}

		/// <summary>
		/// With no PlaybackPrevented subscriber, the zone is suspended instead.
		/// </summary>
		private void OnPlaybackPrevented()
		{
			Action<AirPlayEndpointIntegration> action = this.PlaybackPrevented;
			if (action != null)
			{
				action(this);
			}
			else
			{
				OnTransportControl("suspend");
			}
		}

		/// <summary>
		/// Queries that arrive while the window is open are ignored, so they do not extend it; for
		/// a "Mu-so" model a query opens a 2-second window in which the next remote volume is
		/// discarded.
		/// </summary>
		private void ev_query(DACPServer client)
		{
			if (_ignore_next_vol_change)
			{
				return;
			}
			_cx.Post(delegate
			{
				if (_device.InternalModel == "Mu-so")
				{
					int seq = ++_query_seq;
					_ignore_next_vol_change = true;
					CallingThread.Current.AddOneShotTimer(2000L, delegate
					{
						if (seq == _query_seq)
						{
							_ignore_next_vol_change = false;
						}
					});
				}
			});
		}

		private void OnTransportSeek(int seconds, SeekMode mode)
		{
			if (this.TransportSeek != null)
			{
				this.TransportSeek(this, seconds, mode);
			}
		}

		private void OnTransportControl(string control)
		{
			if (this.TransportControl != null)
			{
				this.TransportControl(this, control);
			}
		}

		private void OnChanged()
		{
			if (this.Changed != null)
			{
				this.Changed(this);
			}
		}

		private void OnUnlink()
		{
			if (this.Unlink != null)
			{
				this.Unlink(this);
			}
		}

		public void Dispose()
		{
			_device.Connected -= ev_connected;
			_device.Disconnected -= ev_disconnected;
			_device.DACPServer.Control -= ev_control;
			_device.DACPServer.Query -= ev_query;
			_device.RemoteControl -= ev_remote_control;
			_device.Changed -= ev_changed;
		}
	}
}
