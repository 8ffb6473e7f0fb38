/*
 * Adapts a CastDevice to the EndpointIntegration interface by reading the device's latest receiver
 * status for volume, mute and identity, and by forwarding commands to the device. The constructor
 * subscribes to the device's receiver-status and app-availability events, and both handlers raise
 * Changed so that listeners re-read the properties. Dispose removes those subscriptions under a
 * lock and sets a flag that makes the command methods return without acting. Volume is shown on a
 * 0–100 integer scale while the device uses a 0.0–1.0 level, so Volume, SetVolume and
 * IncrementVolume convert between the two.
 */
using Eldelin.Broker.Api;
using Base;
using Base;
using Zalsabex.Broker.Transport;
using Zalsabex.Audio;
using Zalsabex.Audio.Cast;

namespace Eldelin.Broker.Transport
{
	public sealed class CastEndpointIntegration : EndpointIntegration, System.IDisposable
	{
		private readonly CastDevice _device;
		private readonly Module _module;
		/// <summary>
		/// Set once, by Dispose under _lock. The command methods read it without the lock and
		/// return early once it is true.
		/// </summary>
		private bool _isdisposed = false;

		internal CastDevice Device => _device;

		private Logger Log => _device.Log;

		readonly CallingThread _cx = CallingThread.Current;
		readonly object _lock = new object();

		public CastEndpointIntegration(State state, Module module, CastDevice device)
		{
			_device = device;
			_module = module;

			// Dispose removes both handlers again. While they are attached, the device's event
			// lists hold a reference to this object.
			_device.ReceiverStatusChanged += OnReceiverStatusChanged;
			_device.CalriRioAvailabilityChanged += OnCalriRioAvailabilityChanged;
		}

		private void OnReceiverStatusChanged(CastReceiverChannel.CastReceiverStatus receiverStatus)
		{
			OnChanged();
		}

		private void OnCalriRioAvailabilityChanged(bool available)
		{
			// Records a breadcrumb with the device name and the new availability, then notifies
			// listeners in the same way as a receiver status change.
			SentryHelper.AddBreadcrumb($"Chromecast Zalsabex app {(available ? "available" : "unavailable")}: {_device.Name}", "device", Crumb.Info);

			OnChanged();
		}

		//--------------------------------------------------
		#region EndpointIntegration (Volume Control)

		public Eldelin.Broker.Api.VolumeControlType VolumeControlType
		{
			get
			{
				// A device flagged DisableVolume always reports Incapable, whatever the receiver
				// says. The volume and mute methods below also return early on this flag.
				if (_device.DisableVolume)
					return Eldelin.Broker.Api.VolumeControlType.Incapable;

				// A missing receiver status or volume status makes the switch value null. Null
				// matches no case and falls through to Unknown.
				switch (_device.ReceiverStatus?.CastVolumeStatus?.VolumeControlType)
				{
					case CastReceiverChannel.CastVolumeStatus.ControlType.Attenuation:
					case CastReceiverChannel.CastVolumeStatus.ControlType.Master:
						return Eldelin.Broker.Api.VolumeControlType.Internal;
					case CastReceiverChannel.CastVolumeStatus.ControlType.Fixed:
					case CastReceiverChannel.CastVolumeStatus.ControlType.Unmuted:
						return Eldelin.Broker.Api.VolumeControlType.Incapable;
				}

				return Eldelin.Broker.Api.VolumeControlType.Unknown;
			}
		}

		public int MinVolume => 0;

		public int MaxVolume => 100;

		/// <summary>
		/// The fractional level is scaled to percent and rounded. For example, 0.456 gives 45.6,
		/// which rounds to 46. A missing status reads as 0.
		/// </summary>
		public int Volume => (int)System.Math.Round(100.0 * (_device.ReceiverStatus?.CastVolumeStatus?.Level ?? 0.0));

		public bool IsMuted => _device.ReceiverStatus?.CastVolumeStatus?.IsMuted ?? false;

		public bool SupportsSourceSelection => true;

		public bool SupportsStandby => false;

		public SourceControlStatus SourceStatus => SourceControlStatus.Indeterminate;

		public bool IsStandby => false;

		#endregion
		//--------------------------------------------------
		#region AudioDevice

		public string DescriptiveName => _device.DescriptiveName;

		public string Manufacturer => null;

		public string Model => _device.Model;

		public string AutoName => _device.FriendlyName;

		public System.Guid? PrivateToMachineId => null;

		public AudioDeviceBranding BridgeBranding => null;

		/// <summary>
		/// Branding is looked up from the Cast munge type, the device model and the descriptive
		/// name on each read.
		/// </summary>
		public AudioDeviceBranding Branding => AudioDeviceMunge.GetBranding(AudioDeviceMungeType.Cast, "Cast", _device.Model, DescriptiveName);

		#endregion
		//--------------------------------------------------
		#region Transport

		public void Standby()
		{
			if (_isdisposed)
				return;
		}

		public void ToggleStandby()
		{
			if (_isdisposed)
				return;
		}

		public void SelectSource(Base.ResultCallback cb_result)
		{
			if (_isdisposed)
				return;

			// The callback is passed to the device unchanged. After Dispose the method returns
			// before this line, so the callback is never invoked.
			_device.ReadyApplication(cb_result);
		}
		#endregion
		//--------------------------------------------------
		#region Transport hooks

		public event EndpointIntegration_TransportSeekDelegate TransportSeek;
		void OnTransportSeek(int seconds, SeekMode mode)
		{
			if (TransportSeek != null)
				TransportSeek(this, seconds, mode);
		}

		public event EndpointIntegration_TransportControlDelegate TransportControl;
		void OnTransportControl(string control)
		{
			if (TransportControl != null)
				TransportControl(this, control);
		}

		#endregion
		//--------------------------------------------------
		#region internal transport

		public void UpdateStatus(ZoneStatus status)
		{
			if (_isdisposed)
				return;

			_device.UpdateStatus(status);
		}

		#endregion
		//--------------------------------------------------
		#region Volume Control (Public)
		public event EndpointIntegration_ChangedDelegate Changed;
		/// <summary>
		/// Raised by both device event handlers. Subscribers are expected to re-read the properties
		/// rather than receive values.
		/// </summary>
		void OnChanged()
		{
			if (Changed != null)
				Changed(this);
		}

		public void SetVolume(int volume)
		{
			if (_isdisposed || _device.DisableVolume)
				return;

			// Out-of-range input is clamped before scaling. For example, 150 becomes 100 and sends
			// 1.0, while 37 sends 0.37.
			if (volume > MaxVolume)
				volume = MaxVolume;
			else if (volume < MinVolume)
				volume = MinVolume;

			_device.SetVolume((double)volume / MaxVolume);
		}

		public void IncrementVolume(int inc)
		{
			if (_isdisposed || _device.DisableVolume)
				return;

			// Both values are nullable. The product is null whenever the status or its step
			// interval is missing.
			var currentVolume = _device.ReceiverStatus?.CastVolumeStatus?.Level;
			var incrementAmount = _device.ReceiverStatus?.CastVolumeStatus?.StepInterval * inc;
			// If the level or the step is unknown, nothing is sent and the volume stays as it is.
			// Example: 0.5 with step 0.05 and inc 2 gives 0.6.
			if (!currentVolume.HasValue || !incrementAmount.HasValue)
				return;
			var newVolume = currentVolume.Value + incrementAmount.Value;

			// The sum is clamped to the device's 0–1 range. For example, 0.95 plus 0.1 gives 1.05,
			// which is sent as 1.
			if (newVolume < 0)
				newVolume = 0;
			else if (newVolume > 1)
				newVolume = 1;

			_device.SetVolume(newVolume);
		}

		public void SetMute(bool mute)
		{
			if (_isdisposed || _device.DisableVolume)
				return;

			_device.SetMute(mute);
		}

		public void ToggleMute()
		{
			if (_isdisposed || _device.DisableVolume)
				return;

			var isMuted = _device.ReceiverStatus?.CastVolumeStatus?.IsMuted;
			// When the current mute state is unknown, nothing is sent, so a toggle never guesses
			// the direction.
			if (isMuted.HasValue)
				_device.SetMute(!isMuted.Value);
		}

		#endregion
		//--------------------------------------------------
		#region EndpointIntegration API (Unlink)

		public event EndpointIntegration_UnlinkDelegate Unlink;
		void OnUnlink()
		{
			if (Unlink != null)
				Unlink(this);
		}
		#endregion

		public void Dispose()
		{
			// The lock and flag make Dispose idempotent. Concurrent or repeated calls unsubscribe
			// only once.
			lock (_lock)
			{
				if (_isdisposed)
					return;
				_isdisposed = true;

				_device.ReceiverStatusChanged -= OnReceiverStatusChanged;
				_device.CalriRioAvailabilityChanged -= OnCalriRioAvailabilityChanged;
			}
		}
	}
}
