/*
 * Adapts one connected Squeezebox device to the endpoint integration interface. It keeps a volume
 * from 0 to 100 and a mute flag, both saved per endpoint id, and turns them into gain sent to the
 * client. It also maps the device's buttons to transport-control strings, and it raises Changed
 * whenever volume or mute changes. The constructor subscribes to three client events, and Dispose
 * removes the same three handlers.
 */
using System;


namespace Zalsabex.Broker.Transport
{
	public sealed class SqueezeboxEndpointIntegration
	: EndpointIntegration
	, System.IDisposable
	{
		readonly Module _module;
		readonly SqueezeboxDevice _device;

		/// <summary>
		/// Kept in 0..100; mute does not change it.
		/// </summary>
		int _volume;
		bool _ismuted;

		public SqueezeboxEndpointIntegration(State state, Module module, Squeezebox squeezebox, SqueezeboxDevice device)
		{
			_module = module;
			_device = device;

			_device.Client.Control += new Action<SqueezeboxClient, SqueezeboxControl>(ev_control);
			_device.Client.UserVolume += new Action<SqueezeboxClient, int>(ev_user_volume);
			_device.Client.UserMuteToggle += new Action<SqueezeboxClient>(ev_user_mute_toggle);

			var has_speakers = _device.Client.DeviceData.HasSpeakers;

			// Without a saved value, a device with speakers starts at 25 and one without starts at
			// 100.
			if (!_module.Config.TryLoadEndpointVolume(_device.EndpointId, out _volume))
			{
				_volume = has_speakers ? 25 : 100;
			}

			if (!_module.Config.TryLoadEndpointIsMuted(_device.EndpointId, out _ismuted))
			{
				_ismuted = false;
			}

			// Sends the loaded or default level to the device right away.
			_SendVolume();
		}

		public string AutoName
		{
			get { return null; }
		}

		public Zalsabex.Broker.Api.VolumeControlType VolumeControlType
		{
			get
			{
				return _device.DisableVolumeInternal
					? Zalsabex.Broker.Api.VolumeControlType.Other
					: Zalsabex.Broker.Api.VolumeControlType.Other;
			}
		}

		public int MinVolume { get { return 0; } }

		public int MaxVolume { get { return 100; } }

		public int Volume { get { return _volume; } }

		public bool IsMuted { get { return _ismuted; } }

		public SourceControlStatus SourceStatus
		{
			get { return SourceControlStatus.Indeterminate; }
		}

		public bool SupportsStandby
		{
			get { return true; }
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
			get { return _device.DescriptiveName; }
		}

		public Guid? PrivateToMachineId
		{
			get { return null; }
		}

		internal SqueezeboxDevice Device { get { return _device; } }

		public Zalsabex.Audio.AudioDeviceBranding BridgeBranding
		{
			get { return null; }
		}

		public Zalsabex.Audio.AudioDeviceBranding Branding
		{
			get
			{
				return Zalsabex.Audio.AudioDeviceMunge.GetBranding(
					  Zalsabex.Audio.AudioDeviceMungeType.Squeezebox
					, "Logitech"
					, _device.Model
					, DescriptiveName
					, null
					);
			}
		}

		public void Standby()
		{
		}

		public void ToggleStandby()
		{
		}

		/// <summary>
		/// Reports success at once, since source selection is not supported.
		/// </summary>
		public void SelectSource(Base.ResultCallback cb_result)
		{
			cb_result(Base.Status.Success);
		}

		/// <summary>
		/// Mute sends gain 0 but leaves _volume unchanged, so unmuting restores the previous level.
		/// </summary>
		private void _SendVolume()
		{
			_device.Client.SendGain(_ismuted ? 0 : _volume);
		}

		public void SetVolume(int volume)
		{
			// The comparison uses the unclamped input: with _volume at 100, SetVolume(150) gets
			// past this check, clamps to 100, then sends, saves and raises Changed again.
			if (volume == _volume)
			{
				return;
			}

			_volume = volume;

			if (_volume > 100)
			{
				_volume = 100;
			}

			if (_volume < 0)
			{
				_volume = 0;
			}

			_SendVolume();

			// Gain is sent first, then the value is saved, then listeners are notified.
			_module.Config.SaveEndpointVolume(_device.EndpointId, _volume);

			OnChanged();
		}

		public void SetMute(bool mute)
		{
			if (mute == _ismuted)
			{
				return;
			}

			_ismuted = mute;
			_SendVolume();

			_module.Config.SaveEndpointIsMuted(_device.EndpointId, _ismuted);

			OnChanged();
		}

		public void IncrementVolume(int inc)
		{
			// For example, 99 plus 5 gives 104, which SetVolume clamps to 100.
			SetVolume(_volume + inc);
		}

		public void ToggleMute()
		{
			SetMute(!_ismuted);
		}

		private void ev_squeezebox_changed(Squeezebox device)
		{
			OnChanged();
		}

		public void UpdateStatus(ZoneStatus status)
		{
			_device.Client.UpdateZoneStatus(status);
		}

		private void OnTransportSeek(int seconds, SeekMode mode)
		{
			if (TransportSeek != null)
			{
				TransportSeek(this, seconds, mode);
			}
		}

		private void OnTransportControl(string control)
		{
			if (TransportControl != null)
			{
				TransportControl(this, control);
			}
		}

		private void OnChanged()
		{
			if (Changed != null)
			{
				Changed(this);
			}
		}

		private void OnUnlink()
		{
			if (Unlink != null)
			{
				Unlink(this);
			}
		}

		public event EndpointIntegration_TransportSeekDelegate TransportSeek;
		public event EndpointIntegration_TransportControlDelegate TransportControl;
		public event EndpointIntegration_ChangedDelegate Changed;
		public event EndpointIntegration_UnlinkDelegate Unlink;

		private void ev_user_mute_toggle(SqueezeboxClient client)
		{
			// A mute toggle from the device flips the flag and notifies listeners; it does not
			// send gain or save the flag.
			_ismuted = !_ismuted;
			OnChanged();
		}

		/// <summary>
		/// A volume set on the device is clamped, saved and announced, but not sent back to the
		/// client.
		/// </summary>
		private void ev_user_volume(SqueezeboxClient client, int volume)
		{
			_volume = volume;
			if (_volume > 100)
			{
				_volume = 100;
			}

			if (_volume < 0)
			{
				_volume = 0;
			}

			_module.Config.SaveEndpointVolume(_device.EndpointId, _volume);

			OnChanged();
		}

		private void ev_control(SqueezeboxClient client, SqueezeboxControl control)
		{
			// The volume buttons step by 1. Stop, Power and Sleep all map to "suspend", and Play,
			// Pause and PlayPause all map to "playpause". Values not listed are ignored.
			switch (control)
			{
			case SqueezeboxControl.VolumeDown: IncrementVolume(-1); break;
			case SqueezeboxControl.VolumeUp: IncrementVolume(1); break;
			case SqueezeboxControl.Stop: OnTransportControl("suspend"); break;
			case SqueezeboxControl.Power: OnTransportControl("suspend"); break;
			case SqueezeboxControl.Previous: OnTransportControl("previous"); break;
			case SqueezeboxControl.Pause: OnTransportControl("playpause"); break;
			case SqueezeboxControl.Next: OnTransportControl("next"); break;
			case SqueezeboxControl.Play: OnTransportControl("playpause"); break;
			case SqueezeboxControl.Shuffle: OnTransportControl("toggleshuffle"); break;
			case SqueezeboxControl.Repeat: OnTransportControl("toggleloop"); break;
			case SqueezeboxControl.Sleep: OnTransportControl("suspend"); break;
			case SqueezeboxControl.Mute: ToggleMute(); break;
			case SqueezeboxControl.ShuffleOn: OnTransportControl("shuffle_on"); break;
			case SqueezeboxControl.ShuffleOff: OnTransportControl("shuffle_off"); break;
			case SqueezeboxControl.RepeatOff: OnTransportControl("loop_off"); break;
			case SqueezeboxControl.RepeatOne: OnTransportControl("loop_one"); break;
			case SqueezeboxControl.RepeatAll: OnTransportControl("loop_on"); break;
			case SqueezeboxControl.PlayPause: OnTransportControl("playpause"); break;
			}
		}

		public void Dispose()
		{
			// The new delegates compare equal to the ones added in the constructor, since they
			// share the same target and method, so these lines remove those handlers.
			_device.Client.Control -= new Action<SqueezeboxClient, SqueezeboxControl>(ev_control);
			_device.Client.UserVolume -= new Action<SqueezeboxClient, int>(ev_user_volume);
			_device.Client.UserMuteToggle -= new Action<SqueezeboxClient>(ev_user_mute_toggle);
		}
	}
}
