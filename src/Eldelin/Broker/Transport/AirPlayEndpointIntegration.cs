/*
 * Presents one AirPlay device and its grouped Devices to the broker as an endpoint. It keeps a
 * 0–100 volume and a mute flag, saved per endpoint in the module config. The volume maps to
 * decibels as v*0.3-30 and mute to -144 dB, and a 50 ms debounce sends the value to every member
 * that has a client. Remote DACP controls are posted to the creating thread, where they become
 * transport-control events or volume changes; remote decibel values are mapped back onto the 0–100
 * scale. Now-playing status is pushed to each recording member as text, artwork and progress, and
 * last-sent caches avoid resending unchanged values.
 */
using System;
using System.Linq;
using Zalsabex.Messages;
using Zalsabex.Audio.AirPlay;
using Base;
using Zalsabex.Http;
using Zalsabex.Media;
using Zalsabex.Audio;
using Eldelin.Broker.Api;
using Zalsabex.Audio.Mdns;

namespace Eldelin.Broker.Transport
{
	public sealed class AirPlayEndpointIntegration : EndpointIntegration, IDisposable
	{
		private readonly State _state;
		private readonly Module _module;
		private readonly AirPlayDevice _device;
		/// <summary>
		/// Kept within 0..100 by _SetVolume; defaults to 25 when nothing is saved.
		/// </summary>
		private int _volume;
		/// <summary>
		/// Bumped on every device-volume request so that only the newest debounced request is sent.
		/// </summary>
		private int _volume_seq = 0;
		private bool _ismuted = false;
		private int _query_seq;
		/// <summary>
		/// While set, the next volume change from the remote is not accepted; it is opened by
		/// ev_query.
		/// </summary>
		private bool _ignore_next_vol_change;

		/// <summary>
		/// Cache of the last values each client accepted; cleared on disconnect or teardown so that
		/// everything is resent.
		/// </summary>
		private string _last_title;
		private string _last_artist;
		private string _last_album;
		private Eldelin.Broker.Api.Image _last_image;
		private int? _last_length;
		private int? _last_seek;

		/// <summary>
		/// Incremented to invalidate artwork loads that are still in flight.
		/// </summary>
		private int _imgload_seq = 0;

		private readonly CallingThread _cx = CallingThread.Current;
		private readonly Logger VolumeLog = new Logger("volume_debug", "volume_debug", "zalsabex.broker.set_volume_debugging", null);

		private void ev_changed( Eldelin.Broker.Api.AirPlayAudioDevice device )
		{
			OnChanged();
		}

		public AirPlayEndpointIntegration(State state, Module module, AirPlayDevice device)
		{
			_state = state;
			_module = module;
			_device = device;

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

			foreach( var d in _device.Devices )
			{
				if( d.IsConnected && !d.DisableVolume  )
				{
					// For example, volume 25 gives 7.5-30 = -22.5 dB, 100 gives 0 dB and 0 gives
					// -30 dB.
					double db = _volume * (30.0 / 100.0) - 30;

					var l = VolumeLog;

					l.WriteDebug( $"[AirPlayEndpointIntegration] initial device connected [{d?.DeviceData?.DisplayName}]: zalsabex volume={_volume} airplay volume={db}db" );
	 
					d.Client.SetVolume( _ismuted ? -144 : db, delegate( Result result ) { } );
				}
			}
			_device.Changed += ev_changed;
		}

		/// <summary>
		/// Clearing the caches forces a full metadata resend on the next status, and bumping
		/// _imgload_seq discards pending artwork.
		/// </summary>
		private void ev_disconnected( AirPlayDevice device )
		{
			if (device != _device) return;
			SentryHelper.AddBreadcrumb("AirPlay device disconnected: " + device?.DeviceData?.DisplayName, "device", Crumb.Info, "ev_disconnected");
			_last_title = null;
			_last_artist = null;
			_last_album = null;
			_last_image = null;
			_last_length = null;
			_last_seek = null;
			_imgload_seq++;
			OnTransportControl("suspend");
		}

		private void ev_connected( AirPlayDevice device )
		{

			SentryHelper.AddBreadcrumb("AirPlay device connected: " + device?.DeviceData?.DisplayName, "device", Crumb.Info, "ev_connected");

			// Reapplies the stored volume, or -144 dB when muted, to a device that has just
			// connected.
			if (!device.DisableVolume)
			{
				if(device.Client != null )
				{
					if (_ismuted)
					{
						VolumeLog.WriteDebug("[AirPlayEndpointIntegration] airplay device connected [" + device?.DeviceData?.DisplayName + "]: is muted, setting volume to -144db");

						device.Client.SetVolume(-144, delegate(Result result) { });
					}
					else
					{
						double db = _volume * (30.0 / 100.0) - 30;

						var l = VolumeLog;

						l.WriteDebug( $"[AirPlayEndpointIntegration] airplay device connected [{device?.DeviceData?.DisplayName}]: zalsabex volume={_volume} airplay volume={db}db" );
						
						device.Client.SetVolume(db, delegate(Result result) { });
					}
				}
			}

		}

		public event Action<AirPlayEndpointIntegration> PlaybackPrevented;

		private void OnTransportSeek(int seconds, SeekMode mode)
		{
			if (TransportSeek != null)
				TransportSeek(this, seconds, mode);
		}

		private void OnTransportControl(string control)
		{
			if (TransportControl != null)
				TransportControl(this, control);
		}

		private void OnChanged()
		{
			if (Changed != null)
				Changed(this);
		}

		private void OnUnlink()
		{
			if( Unlink != null )
			{
				Unlink( this );
			}
		}

		/// <summary>
		/// Devices with DisableVolume report a fixed volume, with min, max and current volume all
		/// 0.
		/// </summary>
		public VolumeControlType VolumeControlType
		{
			get
			{
				if (!_device.DisableVolume)
				{
					return VolumeControlType.Dsp;
				}
				return VolumeControlType.FixedVolume;
			}
		}

		public int MinVolume
		{
			get
			{
				return (_device.DisableVolume ? 0 : 1);
			}
		}

		public int MaxVolume
		{
			get { return (_device.DisableVolume ? 0 : 100); }
		}

		public int Volume
		{
			get { return (_device.DisableVolume ? 0 : _volume); }
		}

		public bool IsMuted
		{
			get { return !_device.DisableVolume && _ismuted; }
		}

		public string AutoName
		{
			get { return null; }
		}

		public SourceControlStatus SourceStatus
		{
			get { return SourceControlStatus.Indeterminate; }
		}

		public bool SupportsStandby
		{
			get { return false; }
		}

		public bool IsStandby
		{
			get { return false; }
		}

		public bool SupportsSourceSelection
		{
			get { return false; }
		}

		public string DescriptiveName
		{
			get { return _device.DeviceData.DisplayName; }
		}

		public Guid? PrivateToMachineId
		{
			get { return null; }
		}

		public AudioDeviceBranding BridgeBranding
		{
			get { return null; }
		}

		public AudioDeviceBranding Branding
		{
			get
			{
				return Zalsabex.Audio.AudioDeviceMunge.GetBranding(AudioDeviceMungeType.AirPlay, null, _device.DeviceData.Model, _device.DeviceData.DisplayName, null);
			}
		}

		internal AirPlayDevice Device
		{
			get { return _device; }
		}

		public void Standby()
		{
		}

		public void ToggleStandby()
		{
		}

		public void SelectSource(ResultCallback cb_result)
		{
			cb_result(Status.Success);
		}

		/// <summary>
		/// Debounce: each call bumps _volume_seq, and after 50 ms only the timer whose seq still
		/// matches sends. For example, three calls within 50 ms send only the third dB value.
		/// </summary>
		private void _SetDeviceVolume(double db)
		{
			if (_device.DisableVolume) return;

			int seq = ++_volume_seq;

			CallingThread.Current.AddOneShotTimer(50, () =>
				{

					foreach( var d in _device.Devices )
					{
						if( d.Client != null && seq == _volume_seq )
						{
							var l = VolumeLog;

							l.WriteDebug( $"[AirPlayEndpointIntegration] _SetDeviceVolume [{d?.DeviceData?.DisplayName}]: final db sent to airplay device={db}" );
	
		
							d.Client.SetVolume(db, delegate(Result _) { });
						}
					}

				});
		}

		/// <summary>
		/// Clamps the volume (for example 130 becomes 100) and stores it even while muted, so that
		/// unmuting restores it while the device keeps receiving -144 dB. A device_volume from the
		/// remote is sent as-is in place of the computed dB.
		/// </summary>
		private void _SetVolume(int zalsabex_volume, double? device_volume = null)
		{
			VolumeLog.WriteDebug($"[AirPlayEndpointIntegration] _SetVolume zalsabex volume={zalsabex_volume} device_volume={device_volume} is_muted={_ismuted} " );

			if (_device.DisableVolume) return;

			if (zalsabex_volume < 0) zalsabex_volume = 0;
			if (zalsabex_volume > 100) zalsabex_volume = 100;
			_volume = zalsabex_volume;

			
			if (_ismuted)
			{
				VolumeLog.WriteDebug("[AirPlayEndpointIntegration]    _SetVolume volume: -144db");

				_SetDeviceVolume(-144);
			}
			else
			{
				double db = _volume * (30.0 / 100.0) - 30;
				
				VolumeLog.WriteDebug($"[AirPlayEndpointIntegration]    _SetVolume volume: {device_volume ?? db}db" );
				
				_SetDeviceVolume(device_volume ?? db);
			}

			_module.Config.SaveEndpointVolume(_device.EndpointId, _volume);

			OnChanged();
		}

		public void SetVolume(int volume)
		{
			_SetVolume(volume);
		}

		public void IncrementVolume(int inc)
		{
			if (_device.DisableVolume) return;
			// Out-of-range results are left to the clamp in _SetVolume.
			SetVolume(_volume + inc);
		}

		/// <summary>
		/// Unmuting recomputes the dB value from the stored _volume; the mute state is saved per
		/// endpoint.
		/// </summary>
		public void SetMute(bool mute)
		{
			if (_device.DisableVolume) return;
			if (mute)
			{
				VolumeLog.WriteDebug("[AirPlayEndpointIntegration] SetMute volume: -144db");
				
				_SetDeviceVolume(-144);
			}
			else
			{
				double db = _volume * (30.0 / 100.0) - 30;
				
				VolumeLog.WriteDebug($"[AirPlayEndpointIntegration] SetMute volume: {db}db" );
				
				_SetDeviceVolume(db);
			}
			_ismuted = mute;
			_module.Config.SaveEndpointIsMuted(_device.EndpointId, mute);
			OnChanged();
		}

		public void ToggleMute()
		{
			if (_device.DisableVolume) return;
			SetMute(!_ismuted);
		}

		public event EndpointIntegration_TransportSeekDelegate TransportSeek;
		public event EndpointIntegration_TransportControlDelegate TransportControl;
		public event EndpointIntegration_ChangedDelegate Changed;
		public event EndpointIntegration_UnlinkDelegate Unlink;


		/// <summary>
		/// Resends the cached length and seek to members that support progress.
		/// </summary>
		internal void UpdateToLastPosition()
		{
			foreach (var d in _device.Devices)
			{
				if(d.Client != null )
				{
					if (d.DeviceData.SupportedMetadata.Contains(AirPlayMetadata.Progress))
					{
						d.Client.UpdatePosition(_last_length, _last_seek);
					}
				}
			}

		
		}

		/// <summary>
		/// Images match if they are the same reference, or both are non-null with an equal non-null
		/// Url; two different images without a Url never match.
		/// </summary>
		private bool _ImagesSame(Eldelin.Broker.Api.Image a, Eldelin.Broker.Api.Image b)
		{
			if (a == b)
				return true;
			if (a == null || b == null)
				return false;
			if (a.Url != null && a.Url == b.Url)
				return true;
			return false;
		}

		public void UpdateStatus(ZoneStatus status)
		{
			string title = null;
			string artist = null;
			string album = null;
			Eldelin.Broker.Api.Image image = null;
			int? length;
			// Seek is passed on even when nothing is playing, while length becomes null.
			int? seek = status.Seek;
			if (status.NowPlaying == null)
			{
				length = null;
			}
			else
			{
				title = status.NowPlaying.Title;
				artist = status.NowPlaying.Artist;
				album = status.NowPlaying.Album;
				image = status.NowPlaying.Image;
				length = status.NowPlaying.Length;
			}
			this.UpdateMetadata(title, artist, album, image, length, seek);
		}

		/// <summary>
		/// Chooses 1024-pixel artwork instead of 500 when the model name contains the checked text.
		/// </summary>
		private bool EnableLargeArtwork =>
			(_device.DeviceData.Model != null &&
			 _device.DeviceData.Model.ToLowerInvariant().Contains("appletv"));

		/// <summary>
		/// Resets the caches to their values before the call for each member, so every device is
		/// compared against the same baseline. A field group that any device changed is kept as the
		/// new cache value; if several devices changed it, the last one wins.
		/// </summary>
		private void UpdateMetadata(string title = null, string artist = null, string album = null, Eldelin.Broker.Api.Image image = null, int? length = null, int? seek = null)
		{
			string prev_title = _last_title, prev_artist = _last_artist, prev_album = _last_album;
			Eldelin.Broker.Api.Image prev_image = _last_image;
			int? prev_length = _last_length, prev_seek = _last_seek;
			int prev_seq = _imgload_seq;
			string n_title = prev_title, n_artist = prev_artist, n_album = prev_album;
			Eldelin.Broker.Api.Image n_image = prev_image;
			int? n_length = prev_length, n_seek = prev_seek;
			int n_seq = prev_seq;
			foreach (AirPlayDevice d in _device.Devices)
			{
				_last_title = prev_title; _last_artist = prev_artist; _last_album = prev_album;
				_last_image = prev_image; _last_length = prev_length; _last_seek = prev_seek;
				_imgload_seq = prev_seq;
				this._UpdateMetadata(d, title, artist, album, image, length, seek);
				if (_last_title != prev_title || _last_artist != prev_artist || _last_album != prev_album)
				{
					n_title = _last_title; n_artist = _last_artist; n_album = _last_album;
				}
				if (!ReferenceEquals(_last_image, prev_image))
					n_image = _last_image;
				if (_last_length != prev_length || _last_seek != prev_seek)
				{
					n_length = _last_length; n_seek = _last_seek;
				}
				if (_imgload_seq != prev_seq)
					n_seq = _imgload_seq;
			}
			_last_title = n_title; _last_artist = n_artist; _last_album = n_album;
			_last_image = n_image; _last_length = n_length; _last_seek = n_seek;
			_imgload_seq = n_seq;
		}

		/// <summary>
		/// Skips devices that have no client or are not recording. Text and progress caches change
		/// only when the client reports that it accepted the update.
		/// </summary>
		private void _UpdateMetadata(AirPlayDevice device, string title = null, string artist = null, string album = null, Eldelin.Broker.Api.Image image = null, int? length = null, int? seek = null)
		{
			int imgload_seq;
			if (device.Client == null || !device.Client.IsRecording)
				return;
			if (device.DeviceData.SupportedMetadata.Contains(AirPlayMetadata.Text) && (_last_title != title || _last_artist != artist || _last_album != album) && device.Client.UpdateMetadata(title, artist, album))
			{
				_last_title = title;
				_last_artist = artist;
				_last_album = album;
			}
			if (device.DeviceData.SupportedMetadata.Contains(AirPlayMetadata.Artwork) && !this._ImagesSame(_last_image, image))
			{
				// The cache is shared by all speakers in the group; UpdateMetadata gives each
				// speaker the cache as it was before this status.
				imgload_seq = ++_imgload_seq;
				if (image == null)
				{
					device.Client.UpdateImage(null);
				}
				else
				{
					var size = EnableLargeArtwork ? 1024 : 500;
					_state.Images.GetDisplayImageBytes(image, new ImageScaleSpec {Size = size}, Meltelio.ImageFormat.Jpeg, (Result<ByteBuffer> result) =>
					{
						if (result.IsSuccess)
						{
							// A result is dropped if a newer load or a disconnect bumped
							// _imgload_seq, or if the client has gone.
							if (imgload_seq == _imgload_seq && device.Client != null)
							{
								device.Client.UpdateImage(result.Value);
							}
						}
						else if (imgload_seq == _imgload_seq && device.Client != null)
						{
							device.Client.UpdateImage(null);
						}
					});
				}
				_last_image = image;
			}
			if (!device.DeviceData.SupportedMetadata.Contains(AirPlayMetadata.Progress))
				return;
			if (!(_last_length == length) || !(_last_seek == seek))
			{
				if (device.Client.UpdatePosition(length, seek))
				{
					_last_length = length;
					_last_seek = seek;
				}
			}
		}

		/// <summary>
		/// Clears the caches so that the next status resends everything, and invalidates pending
		/// artwork.
		/// </summary>
		internal void NotifyTeardown()
		{
			_last_title = null;
			_last_artist = null;
			_last_album = null;
			_last_image = null;
			_last_length = null;
			_last_seek = null;
			_imgload_seq++;
		}

		/// <summary>
		/// While the ignore window is open, the current volume is reasserted instead of taking the
		/// remote value. Below -30 dB counts as mute. Otherwise (dB+30)*100/30 is clamped to
		/// 1..100; for example, -15 dB gives 50.
		/// </summary>
		private void _SetVolumeFromRemote(double device_volume)
		{
			if (_ignore_next_vol_change)
			{
				_ignore_next_vol_change = false;
				VolumeLog.WriteDebug($"[AirPlayEndpointIntegration] _SetVolumeFromRemote _ignore_next_vol_change={_ignore_next_vol_change}" );
				SetVolume(_volume);
				return;
			}
			if (device_volume < -30.0)
			{
				SetMute(true);
				return;
			}
			double vol = device_volume + 30.0;
			vol *= 3.3333333333333335;
			if (vol < 1.0)
				vol = 1.0;
			if (vol > 100.0)
				vol = 100.0;
			_SetVolume((int)vol, device_volume);
		}

		/// <summary>
		/// Runs on the creating thread and maps DACP control names to broker transport commands or
		/// volume actions.
		/// </summary>
		private void ev_control(DACPServer client, string control, double value)
		{
			_cx.Post(() =>
			{
				switch (control)
				{
					case "preventplayback":
						OnTransportControl("suspend");
						var pp = PlaybackPrevented;
						pp?.Invoke(this);
						return;
					case "setvolume":
						_SetVolumeFromRemote(value);
						return;
					case "shuffle_songs":
						OnTransportControl("toggleshuffle");
						return;
					case "nextitem":
						OnTransportControl("next");
						return;
					case "previtem":
						OnTransportControl("previous");
						return;
					case "pause":
						OnTransportControl("pause");
						return;
					case "discrete-pause":
						OnTransportControl("pause");
						return;
					case "playpause":
						OnTransportControl("playpause");
						return;
					case "play":
						OnTransportControl("play");
						return;
					case "stop":
						OnTransportControl("stop");
						return;
					case "mutetoggle":
						ToggleMute();
						break;
					case "volumedown":
						IncrementVolume(-3);
						return;
					case "volumeup":
						IncrementVolume(3);
						return;
					// These controls are accepted and ignored.
					case "beginff":
						return;
					case "beginrew":
						return;
					case "playresume":
						return;
					default:
						Log.WriteTrace("[airplay] unknown transport control: " + control);
						return;
				}
			});
		}

		/// <summary>
		/// For one internal model only, a query opens a 2-second window that ignores the next
		/// remote volume change. A newer query restarts the window through _query_seq, and queries
		/// that arrive while the window is open are skipped.
		/// </summary>
		private void ev_query(DACPServer client)
		{
			if (_ignore_next_vol_change)
				return;

			_cx.Post( () =>
			{
				if (_device.InternalModel != "Mu-so")
					return;
				int seq = ++_query_seq;
				_ignore_next_vol_change = true;
				CallingThread.Current.AddOneShotTimer(2000, () =>
				{
					if (seq == _query_seq)
						_ignore_next_vol_change = false;
				});
			} );
		}

		/// <summary>
		/// Unhooks the handlers from every member device as well as from the device itself.
		/// </summary>
		public void Dispose()
		{
			foreach (var d in _device.Devices)
			{
				d.DACPServer.Query -= ev_query;
				d.DACPServer.Control -= ev_control;
				d.Disconnected -= ev_disconnected;
				d.Changed -= ev_changed;
			}
			_device.Connected -= ev_connected;
			_device.Disconnected -= ev_disconnected;
			_device.Changed -= ev_changed;
			_device.DACPServer.Query -= ev_query;
			_device.DACPServer.Control -= ev_control;
		}
	}
}
