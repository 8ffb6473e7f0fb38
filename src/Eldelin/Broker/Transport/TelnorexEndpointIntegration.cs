/*
 * Adapts one discovered device to an endpoint integration by caching its mute, volume, power and
 * source values. The cache is refreshed on each Changed event of the internal device, and Changed
 * is raised only when a value differs. The volume and mute setters write the cache, send the value
 * to the device and raise Changed. When DisableVolume is set, volume reads as zero, mute reads as
 * false, and the setters return without effect. SelectSource powers the device on if needed, polls
 * until power is on, then switches to the network source. A sequence number lets a newer call
 * cancel an older one. Dispose only detaches the Changed handler.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Eldelin.Broker.Api;
using Base = DalriVik;
using Zalsabex.Audio;

namespace Eldelin.Broker.Transport
{
	[SuppressMessage( "Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "IDispose is passed as an argument to the constructor" )]
	public sealed class TelnorexEndpointIntegration : EndpointIntegration, IDisposable, EndpointIntegrationDoubleVolume
	{
		readonly TelnorexDevice _device;
		readonly State _state;

		public TelnorexEndpointIntegration( State state, Module module, TelnorexDevice device )
		{
			_device = device;
			_state = state;

			// No handler can be attached to Changed yet, so the call on the next lines only fills
			// _isstandby and _currentsource.
			_ismuted = device.InternalDevice.Data.Mute;
			_volume = device.InternalDevice.Data.Volume;
			_device.InternalDevice.Changed += ev_changed;
			ev_changed( _device.InternalDevice );
		}

		void ev_changed( Zalsabex.Audio.Telnorex.Device devdev )
		{
			// For example, PowerOn false with _isstandby still false counts as a change even when
			// mute and volume match.
			if( _ismuted != devdev.Data.Mute || _volume != devdev.Data.Volume || devdev.Data.PowerOn != !_isstandby || devdev.Data.CurrentSource != _currentsource ) {
				_ismuted = devdev.Data.Mute;
				_volume = devdev.Data.Volume;
				_isstandby = !devdev.Data.PowerOn;
				_currentsource = devdev.Data.CurrentSource;
				OnChanged();
			}
		}

		public string				AutoName { get { return null; } }
		public SourceControlStatus	SourceStatus { get {
			if( IsStandby ) return SourceControlStatus.Standby;
			// An index of -1 gives Indeterminate, because the current source cannot be compared to
			// it.
			if( _device.InternalDevice.NetworkSourceIndex == -1 ) return SourceControlStatus.Indeterminate;
			if( _currentsource == _device.InternalDevice.NetworkSourceIndex ) return SourceControlStatus.Selected;
			else return SourceControlStatus.Deselected;
		} }
		public bool SupportsStandby { get { return true; } }
		public bool IsStandby { get { return _isstandby; } }
		public bool SupportsSourceSelection { get { return true; } }

		public string DescriptiveName { get { return _device.DeviceData.DisplayName; } }
		public Guid? PrivateToMachineId { get { return null; } }
		public VolumeControlType VolumeControlType {
			get { 
				// Standby is checked before DisableVolume, so a device in standby reports
				// StandbyWhileLinked even when its volume is disabled.
				if( _isstandby ) {
					return VolumeControlType.StandbyWhileLinked;
				}
				if( _device.DisableVolume) {
					return VolumeControlType.NotDuringTransit;
				}
				return VolumeControlType.Inherent;
				
			}
		}

		/// <summary>
		/// The range is -97.5 to 30 in steps of 0.5; with volume disabled the minimum, maximum,
		/// value and step all read zero.
		/// </summary>
		public double MinVolumeDouble {
			get { 
				if( _device.DisableVolume ) {
					return 0;
				}
				else {
					return -97.5;
				}
			}
		}
		public double MaxVolumeDouble { 
			get {
				if( _device.DisableVolume ) {
					return 0;
				}
				else {
					return 30;
				}
			} 
		}
		public double VolumeDouble {
			get { 
				if( _device.DisableVolume ) {
					return 0;
				}
				else {
					return _volume; 
				}
			} 
		}
		public double VolumeStepDouble {
			get { 
				if( _device.DisableVolume ) {
					return 0;
				}
				else {
					return 0.5;
				}
			}
		}

		/// <summary>
		/// The int casts truncate toward zero: -97.5 becomes -97, and a volume of -12.5 reads as
		/// -12.
		/// </summary>
		public int MinVolume { get { return (int)MinVolumeDouble; } }
		public int MaxVolume { get { return (int)MaxVolumeDouble; } }
		public int Volume { get {
			if( _device.DisableVolume ) {
				return 0;
			}
			else {
				return (int)_volume;
			}
		} }

		public bool IsMuted { get {
			if( _device.DisableVolume ) {
				return false;
			}
			else {
				return _ismuted;
			}
		} }

		public AudioDeviceBranding BridgeBranding { get { return null; } }
		public AudioDeviceBranding Branding { get { return new AudioDeviceBranding() { ManufacturerKey="telnorex", ModelKey="expert" }; } }

		public void UpdateStatus( ZoneStatus status )
		{
		}

		internal TelnorexDevice Device { get { return _device; } }

		public void Standby()
		{
			_device.InternalDevice.SetPower( false );
		}
		public void ToggleStandby()
		{
			_device.InternalDevice.SetPower( !_device.InternalDevice.Data.PowerOn );
		}
		int _select_source_seq;
		public void SelectSource( Base.ResultCallback cb_result )
		{
			// Each call increments the counter, so a timer from an earlier call sees a mismatch
			// and reports Canceled.
			int seq = ++_select_source_seq;
			Action finish = () =>
			{
				// The source is changed only when the network index is known and differs;
				// otherwise the result is Success at once.
				if( _device.InternalDevice.NetworkSourceIndex != -1 && _device.InternalDevice.Data.CurrentSource != _device.InternalDevice.NetworkSourceIndex ) {
					Debug.WriteTrace( "[telnorex] [{0}] setting source index", seq );
					_device.InternalDevice.SetSource( _device.InternalDevice.NetworkSourceIndex );
					// After 1000 ms this reports Success unless a newer call has started; it does
					// not check that the device actually switched.
					CallingThread.Current.AddOneShotTimer( 1000, () =>
					{
						if( seq != _select_source_seq ) {
							Debug.WriteTrace( "[telnorex] [{0}] canceled (B)", seq );
							cb_result( Base.Status.Canceled );
							return;
						}

						Debug.WriteTrace( "[telnorex] [{0}] Selecting Source Succeeded", seq );
						cb_result( Base.Status.Success );
					} );
				}
				else cb_result( Base.Status.Success );
			};

			if( _device.InternalDevice.Data.PowerOn ) finish();
			else {
				_device.InternalDevice.SetPower( true );
				// Polls once a second for up to 30 ticks. The callback returns true in each branch
				// that reports a result and false only to keep waiting.
				int iter_left = 30;
				Debug.WriteTrace( "[telnorex] [{0}] waiting for power on...", seq );
				CallingThread.Current.AddPeriodicTimer( 1000, () =>
				{
					if( seq != _select_source_seq ) {
						Debug.WriteTrace( "[telnorex] [{0}] canceled (A)", seq );
						cb_result( Base.Status.Canceled );
						return true;
					}
					if( _device.InternalDevice.Data.PowerOn ) {
						Debug.WriteTrace( "[telnorex] [{0}] power is on!", seq );
						finish();
						return true;
					}
					// If power is still off on the 30th tick, the result is UnexpectedError.
					if( --iter_left == 0 ) {
						Debug.WriteWarning( "[telnorex] [{0}] timed out after 30 seconds. Device did not power up :(", seq );
						cb_result( Base.Status.UnexpectedError ); return true;
					}
					Debug.WriteTrace( "[telnorex] [{0}] waiting for power on...", seq );
					return false;

				} );
			}
		}

		public void SetVolume( int volume )
		{
			SetVolumeDouble( volume );
		}
		public void SetVolumeDouble( double volume )
		{
			if( _device.DisableVolume ) {
				return;
			}
			// Clamped to the range: 40 becomes 30 and -100 becomes -97.5. The cache is set before
			// the device confirms, and a later ev_changed overwrites it with the device's data.
			if( volume < MinVolumeDouble ) volume = MinVolumeDouble;
			if( volume > MaxVolumeDouble ) volume = MaxVolumeDouble;

			_volume = volume;

			_device.InternalDevice.SetVolume( volume );
			OnChanged();
		}
		public void IncrementVolumeDouble( double inc )
		{
			if( _device.DisableVolume ) {
				return;
			}
			SetVolumeDouble( _volume + inc );
		}
		public void IncrementVolume( int inc )
		{
			if( _device.DisableVolume ) {
				return;
			}
			// The int increment goes through the same double path, so the same clamping applies.
			SetVolumeDouble( _volume + inc );
		}

		public void SetMute( bool mute )
		{
			if( _device.DisableVolume ) {
				return;
			}
			// The cached flag changes at once, so a ToggleMute that follows reads the new value
			// even before the device reports back.
			_ismuted = mute;
			_device.InternalDevice.SetMute( mute );
			OnChanged();
		}

		public void ToggleMute()
		{
			if( _device.DisableVolume ) {
				return;
			}
			SetMute( !_ismuted );
		}

		public event EndpointIntegration_TransportSeekDelegate TransportSeek;
		public event EndpointIntegration_TransportControlDelegate TransportControl;
		public event EndpointIntegration_ChangedDelegate Changed;
		public event EndpointIntegration_UnlinkDelegate Unlink;

		void OnTransportSeek( int seconds, SeekMode mode ) { if( TransportSeek != null ) TransportSeek( this, seconds, mode ); }
		void OnTransportControl( string control ) { if( TransportControl != null ) TransportControl( this, control ); }
		void OnChanged() { if( Changed != null ) Changed( this ); }
		void OnUnlink() { if( Unlink != null ) Unlink( this ); }

		public void Dispose()
		{
			// Only the handler is removed; the device itself is not disposed here.
			_device.InternalDevice.Changed -= ev_changed;
		}

		/// <summary>
		/// These hold the last values seen from the device or last set locally, and ev_changed
		/// compares against them.
		/// </summary>
		bool _ismuted;
		double _volume;
		bool _isstandby;
		int _currentsource;

	}
}
