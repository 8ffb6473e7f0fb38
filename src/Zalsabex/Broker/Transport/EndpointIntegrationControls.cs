/*
 * Adapts an EndpointIntegration to the IVolumeControl and ISourceControl interfaces by forwarding
 * each property and call to it. The volume adapter checks once, at construction, whether the
 * integration is an EndpointIntegrationDoubleVolume. If it is, volume values go through that
 * type's fractional members; otherwise they go through the integer members. Both adapters hold a
 * subscription on the integration's Changed event only while they have subscribers of their own,
 * and re-raise it with themselves as the sender.
 */
using System;

using Zalsabex.Http;
using Zalsabex.Concurrency;

using Broker = Zalsabex.Broker.Api;
using Zalsabex.Broker.Api;
using Zalsabex.Media;


namespace Zalsabex.Broker.Transport
{
	public class EndpointIntegrationVolumeControl : IVolumeControl
	{	
		private readonly EndpointIntegration					_epintegration;
		/// <summary>
		/// Null when the integration is not an EndpointIntegrationDoubleVolume, and each volume
		/// member tests this field to choose between the fractional and the integer API.
		/// </summary>
		private readonly EndpointIntegrationDoubleVolume		_doublevolume;

		public EndpointIntegrationVolumeControl(IAudioDevice device, EndpointIntegration epintegration) {
			_epintegration = epintegration;
			_doublevolume = epintegration as EndpointIntegrationDoubleVolume;
		}

		public VolumeControlType Type {
			get { return _epintegration.VolumeControlType; }
		}

		public double MinVolume { 
			get {
				if(_doublevolume!=null) {
					return _doublevolume.MinVolumeDouble;
				}
				return _epintegration.MinVolume; 
			} 
		}

		public double MaxVolume { 
			get {
				if(_doublevolume!=null) {
					return _doublevolume.MaxVolumeDouble;
				}
				return _epintegration.MaxVolume; 
			} 
		}

		public double Volume { 
			get {
				if(_doublevolume!=null) {
					return _doublevolume.VolumeDouble;
				}
				return _epintegration.Volume; 
			} 
		}

		public double VolumeStep {
			get {
				if(_doublevolume!=null) {
					return _doublevolume.VolumeStepDouble;
				}
				// Integer-only integrations report a fixed step of one unit.
				return 1.0;
			}
		}

		public bool IsMuted {
			get { return _epintegration.IsMuted; }
		}

		public void SetVolume(double volume) {
			if(_doublevolume!=null) {
				_doublevolume.SetVolumeDouble(volume);
			}
			else {
				// The cast truncates toward zero, so 42.9 becomes 42 before it reaches the integer
				// API.
				_epintegration.SetVolume((int)volume);
			}
		}

		public void IncrementVolume(double volume) {
			if(_doublevolume!=null) {
				_doublevolume.IncrementVolumeDouble(volume);
			}
			else {
				// Relative steps are truncated too: 2.7 sends 2, -1.5 sends -1, and any step
				// strictly between -1 and 1 sends 0.
				_epintegration.IncrementVolume((int)volume);
			}
		}

		public void SetMute(bool mute) {
			_epintegration.SetMute(mute);
		}

		public void ToggleMute() {
			_epintegration.ToggleMute();
		}

		private event Action<IVolumeControl> 					_Changed;
		public event Action<IVolumeControl>						Changed {
			add {
				// The adapter subscribes to the integration only when the first handler arrives,
				// and the remove accessor unsubscribes once the last one is gone.
				if(_Changed==null) { _epintegration.Changed += ev_changed; }
				_Changed += value;
			}
			remove {
				_Changed -= value;
				if(_Changed==null) { _epintegration.Changed -= ev_changed; }
			}
		}
		private void ev_changed(EndpointIntegration changed) {
			if(_Changed!=null) { _Changed(this); }
		}
	}

	public class EndpointIntegrationSourceControl : ISourceControl
	{
		private readonly EndpointIntegration					_epintegration;
		private readonly IAudioDevice							_device;
		
		public EndpointIntegrationSourceControl(IAudioDevice device, EndpointIntegration epintegration) {
			_device				= device;
			_epintegration		= epintegration;
		}

		public static string ResolveDisplayName(string auto_name, string device_name) {
			// prefer the auto name
			if(!string.IsNullOrEmpty(auto_name)) { return auto_name; }
			return device_name;
		}

		public string DisplayName { 
			// A null integration or an empty AutoName falls back to the device's own name.
			get { return ResolveDisplayName(_epintegration?.AutoName, _device.Name); }
		}

		public bool SupportsStandby {
			get { return _epintegration.SupportsStandby; }
		}

		public SourceControlStatus Status {
			get { return _epintegration.SourceStatus; }
		}

		public void Standby() {
			_epintegration.Standby();
		}

		public void ConvenienceSwitch(Base.ResultCallback cb_result) {
			if(_epintegration.SupportsSourceSelection) {
				_epintegration.SelectSource(cb_result);
			}
			else {
				// An integration without source selection reports success at once, synchronously,
				// so the callback is still called exactly once.
				cb_result(Base.Status.Success);
			}
		}

		/// <summary>
		/// Both accessors ignore the handler, so this adapter never raises LostSource.
		/// </summary>
		public event Action<ISourceControl, string>			LostSource { add {} remove {} }
		
		private event Action<ISourceControl>						_Changed;
		public event Action<ISourceControl>						Changed {
			add {
				if(_Changed==null) { _epintegration.Changed += ev_changed; }
				_Changed += value;
			}
			remove {
				_Changed -= value;
				if(_Changed==null) { _epintegration.Changed -= ev_changed; }
			}
		}
		private void ev_changed(EndpointIntegration changed) {
			if(_Changed!=null) { _Changed(this); }
		}
	}
}
