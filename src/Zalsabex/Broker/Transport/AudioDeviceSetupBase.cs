/*
 * Holds one editing session for an audio device's settings. Clients stage changes through
 * asynchronous setters, and the session either writes them to the device, its common config and
 * its endpoint on Commit, or drops them on Abort. Each setter queues its work with Post, changes
 * only pending fields, calls Dirty and reports its status through the client context. Dirty only
 * raises a flag; ev_threadexit then runs Update, which follows the device's current endpoint,
 * recomputes derived support flags and the unsaved-changes state, and raises Changed. After Commit
 * or Abort the session is done: later calls answer InvalidOperation and its subscriptions are
 * removed.
 */
using System;
using Base;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

using Zalsabex.Logging;
using Zalsabex.Concurrency;
using Zalsabex;
using Zalsabex.Broker.Api;
using Zalsabex.Audio;

namespace Zalsabex.Broker.Transport
{
	/// <summary>
	/// The constraint requires SELFTYPE to derive from this class, so self in the Read lambdas
	/// exposes this class's members. Subclasses supply device-specific behaviour by overriding the
	/// virtual members and the abstract CommitImp and RestoreDefaultsImp.
	/// </summary>
	public abstract class AudioDeviceSetupBase<SELFTYPE, DEVICETYPE> : SharedObject<SELFTYPE,TransportThread>, AudioDeviceSetup, AudioDeviceSetupBase where SELFTYPE : AudioDeviceSetupBase<SELFTYPE, DEVICETYPE> where DEVICETYPE : IAudioDevice
	{
		protected Logger Log;
		readonly Module _module;
		/// <summary>
		/// The device's Endpoint may change during the session; Update follows it.
		/// </summary>
		protected readonly DEVICETYPE _device;

		/// <summary>
		/// The endpoint whose Changed event this session is subscribed to. Update swaps it when the
		/// device reports a different one, and Cleanup unsubscribes it.
		/// </summary>
		Endpoint _endpoint;

		/// <summary>
		/// The device's own controls followed by one wrapper per external volume control of the
		/// module, rebuilt on every Update. SetVolumeControl accepts only values found here.
		/// </summary>
		SharedList<Api.AudioDeviceVolumeControl, TransportThread> _supported_volume_controls = new ();
		/// <summary>
		/// Staged list of external source controls, seeded from the common config at construction.
		/// Commit replaces the stored list with it as a whole.
		/// </summary>
		SharedList<Api.ExternalSourceControl, TransportThread> _commonconfig_sourcecontrols = new ();

		/// <summary>
		/// Set by Commit or Abort. Once set, every further RestoreDefaults, Commit or Abort answers
		/// InvalidOperation.
		/// </summary>
		bool _is_done;
		/// <summary>
		/// Requests one deferred Update plus a Changed event at the next ev_threadexit.
		/// </summary>
		bool _dirty;
		/// <summary>
		/// Caches the result of the last Update; the interface property reads this cache rather
		/// than computing afresh.
		/// </summary>
		bool _has_unsaved_changes;

		/// <summary>
		/// The session starts with _dirty true, so the first ev_threadexit runs Update. That call
		/// subscribes to the endpoint and fills the volume control list and the support flags.
		/// </summary>
		public AudioDeviceSetupBase( Module module, DEVICETYPE dev )
		{
			Log = new Logger( prefixes: ["audiodevice/setup", dev.Name] );
			_module = module;
			_device = dev;

			InitCommonConfig();

			_module.Changed += ev_module_changed;
			_module.RegisterAudioDeviceSetup( this );
			_dirty = true;
		}

		/// <summary>
		/// Hook for subclasses. Update calls it before the base volume and common-config steps, so
		/// the overridden members those steps read are already current.
		/// </summary>
		protected virtual void UpdateImp()
		{
		}

		/// <summary>
		/// Only marks the session; the refresh waits for ev_threadexit, so several edits in one
		/// pass collapse into a single Update and Changed event. WriteBarrier and the transport
		/// thread's Check run before the flag is raised.
		/// </summary>
		protected void Dirty()
		{
			WriteBarrier();
			_module._state.TransportThread.Check();
			_dirty = true;
		}
		/// <summary>
		/// Clearing _dirty before Update means a Dirty raised during Update or a Changed handler
		/// stays set for the next call instead of being lost.
		/// </summary>
		public void ev_threadexit()
		{
			if( _dirty )
			{
				_dirty = false;
				Update();
				OnChanged();
			}
		}

		/// <summary>
		/// Endpoint and module changes only mark the session dirty; the following ev_threadexit
		/// recomputes everything.
		/// </summary>
		private void ev_endpoint_changed( Endpoint ep )
		{
			Dirty();
		}
		private void ev_module_changed( Zalsabex.Broker.Api.Transport module )
		{
			Dirty();
		}
		protected void Update()
		{
			// Moves the Changed subscription whenever the device reports a different endpoint,
			// including a change to or from null, so only the current endpoint can trigger Dirty.
			if( _endpoint != _device.Endpoint )
			{
				if( _endpoint != null )
					_endpoint.Changed -= ev_endpoint_changed;
				_endpoint = _device.Endpoint ;
				if( _endpoint != null )
					_endpoint.Changed += ev_endpoint_changed;
			}

			// UpdateVolumeLimits reads EffectiveVolumeControl, and UpdateCommonConfig reads
			// ExclusiveMode and SupportedFormats, so subclass state refreshed by UpdateImp must
			// come first.
			UpdateImp();
			UpdateVolumeControl();
			UpdateVolumeLimits();
			UpdateCommonConfig();

			// Any one of the four sources counts. The cache changes, and a trace line is written,
			// only on a transition, for example false to true when a staged volume limit first
			// differs from the endpoint.
			var has_unsaved_changes = HasUnsavedChanges || CommonConfigHasUnsavedChanges || VolumeControlHasUnsavedChanges || VolumeLimitsHasUnsavedChanges;
			if( has_unsaved_changes != _has_unsaved_changes )
			{
				Log.WriteTrace( $"unsaved changes {_has_unsaved_changes} => {has_unsaved_changes}" );
				_has_unsaved_changes = has_unsaved_changes;
			}
		}

		/// <summary>
		/// Overridable format list consulted by the output-channel, MQA and core-decoder support
		/// checks.
		/// </summary>
		protected virtual IList<StreamFormat> SupportedFormats => _device.SupportedFormats ;

		protected virtual bool HasUnsavedChanges => false;

		bool AudioDeviceSetup.HasUnsavedChanges => Read( self=>self._has_unsaved_changes ) ;

		/// <summary>
		/// Casts the generic device, and throws InvalidCastException if the instance is not an
		/// AudioDevice.
		/// </summary>
		public AudioDevice Device => (AudioDevice)_device ;

		/// <summary>
		/// Each optional capability from here on defaults to unsupported: Supports is false, the
		/// getters return false, zero or null, and the setter calls cb_result with NotImplemented
		/// synchronously, without Post. Subclasses override the groups their device provides.
		/// </summary>
		virtual public bool SupportsProduct => false;
		virtual public Api.Product Product => null;
		virtual public void SetProduct( Api.Product product, ResultCallback cb_result ) { cb_result( Status.NotImplemented ); }

		virtual public bool SupportsBridgedProduct => false;
		virtual public Api.Product BridgedProduct => null;
		virtual public void SetBridgedProduct( Api.Product product, ResultCallback cb_result ) { cb_result( Status.NotImplemented ); }

		virtual public bool SupportsIsPrivate => false;
		virtual public bool IsPrivate => false;
		virtual public void SetIsPrivate( bool value, ResultCallback cb_result ) { cb_result( Status.NotImplemented ); }

		virtual public bool SupportsExclusiveMode => false;
		virtual public bool ExclusiveMode => false;
		virtual public bool AlwaysExclusiveMode => false;
		virtual public void SetExclusiveMode( bool value, ResultCallback cb_result ) { cb_result( Status.NotImplemented ); }

		virtual public bool SupportsDsdStrategy => false;
		virtual public DataList<DsdStrategy> SupportedDsdStrategies => null;
		virtual public DsdStrategy DsdStrategy => 0 ;
		virtual public void SetDsdStrategy( DsdStrategy value, ResultCallback cb_result ) { cb_result( Status.NotImplemented ); }

		virtual public bool SupportsMaxSampleRateMultiplier => false;
		virtual public DataList<int> SupportedMaxSampleRateMultipliers => null;
		virtual public int? MaxSampleRateMultiplier => null;
		virtual public void SetMaxSampleRateMultiplier( int? mult, ResultCallback cb_result ) { cb_result( Status.NotImplemented ); }

		virtual public bool SupportsMaxDsdSampleRateMultiplier => false;
		virtual public DataList<int> SupportedMaxDsdSampleRateMultipliers => null;
		virtual public int? MaxDsdSampleRateMultiplier => null;
		virtual public void SetMaxDsdSampleRateMultiplier( int? mult, ResultCallback cb_result ) { cb_result( Status.NotImplemented ); }

		virtual public bool SupportsMaxBitsPerSample => false;
		virtual public DataList<int> SupportedMaxBitsPerSample => null;
		virtual public int? MaxBitsPerSample => null;
		virtual public void SetMaxBitsPerSample( int? mult, ResultCallback cb_result ) { cb_result( Status.NotImplemented ); }

		virtual public bool SupportsResyncDelay => false;
		virtual public double ResyncDelay => 0;
		virtual public void SetResyncDelay( double delay, ResultCallback cb_result ) { cb_result( Status.NotImplemented ); }

		virtual public bool AirPlay_SupportsCompatMode => false;
		virtual public bool AirPlay_IsCompatMode => false;
		virtual public void AirPlay_SetIsCompatMode( bool iscompatmode, ResultCallback cb_result ) { cb_result( Status.NotImplemented ); }

		virtual public bool Squeezebox_SupportsNowPlayingDisplay => false;
		virtual public DataList<string> Squeezebox_SupportedNowPlayingDisplayValues => null;
		virtual public string Squeezebox_NowPlayingDisplay => null;
		virtual public void Squeezebox_SetNowPlayingDisplay( string display, ResultCallback cb_result ) { cb_result( Status.NotImplemented ); }

		virtual public bool Squeezebox_SupportsNowPlayingDisplay2 => false;
		virtual public DataList<string> Squeezebox_SupportedNowPlayingDisplay2Values => null;
		virtual public string Squeezebox_NowPlayingDisplay2 => null;
		virtual public void Squeezebox_SetNowPlayingDisplay2( string display2, ResultCallback cb_result ) { cb_result( Status.NotImplemented ); }

		virtual public bool Squeezebox_SupportsInactiveDisplay => false;
		virtual public DataList<string> Squeezebox_SupportedInactiveDisplayValues => null;
		virtual public string Squeezebox_InactiveDisplay => null;
		virtual public void Squeezebox_SetInactiveDisplay( string display, ResultCallback cb_result ) { cb_result( Status.NotImplemented ); }

		virtual public bool Squeezebox_SupportsTimeZone => false;
		virtual public DataList<string> Squeezebox_SupportedTimeZoneValues => null;
		virtual public string Squeezebox_TimeZone => null;
		virtual public void Squeezebox_SetTimeZone( string timezone, ResultCallback cb_result ) { cb_result( Status.NotImplemented ); }

		virtual public bool Squeezebox_SupportsUse24HourClock => false;
		virtual public bool Squeezebox_Use24HourClock => false;
		virtual public void Squeezebox_SetUse24HourClock( bool enabled, ResultCallback cb_result ) { cb_result( Status.NotImplemented ); }

		virtual public bool Squeezebox_SupportsUseFlacCompression => false;
		virtual public bool Squeezebox_UseFlacCompression => false;
		virtual public void Squeezebox_SetUseFlacCompression( bool enabled, ResultCallback cb_result ) { cb_result( Status.NotImplemented ); }

		virtual public bool Squeezebox_SupportsBrightness => false;
		virtual public int Squeezebox_Brightness => 0;
		virtual public void Squeezebox_SetBrightness( int value, ResultCallback cb_result ) { cb_result( Status.NotImplemented ); }

		virtual public bool Telnorex_SupportsBufferSize => false;
		virtual public DataList<int> Telnorex_SupportedBufferSizes => null;
		virtual public int? Telnorex_BufferSize => null;
		virtual public void Telnorex_SetBufferSize( int? value, ResultCallback cb_result ) { cb_result( Status.NotImplemented ); }

		virtual public bool RAAT_SupportsClockMasterPriority => false;
		virtual public int? RAAT_ClockMasterPriority => null;
		virtual public void RAAT_SetClockMasterPriority( int? value, ResultCallback cb_result ) { cb_result( Status.NotImplemented ); }

		virtual public bool RAAT_SupportsSyncAdjustment => false;
		virtual public double? RAAT_SyncAdjustment => null;
		virtual public void RAAT_SetSyncAdjustment( double? value, ResultCallback cb_result ) { cb_result( Status.NotImplemented ); }

		virtual public bool RAAT_SupportsForceMaxVolume => false;
		virtual public bool RAAT_ForceMaxVolume => false;
		virtual public void RAAT_SetForceMaxVolume( bool value, ResultCallback cb_result ) { cb_result( Status.NotImplemented ); }

		virtual public bool RAAT_SupportsDisableMQADeviceSupport => false;
		virtual public bool RAAT_DisableMQADeviceSupport => false;
		virtual public void RAAT_SetDisableMQADeviceSupport( bool value, ResultCallback cb_result ) { cb_result( Status.NotImplemented ); }

		virtual public bool RAAT_SupportsIntegerMode => false;
		virtual public bool RAAT_IntegerMode => false;
		virtual public void RAAT_SetIntegerMode( bool value, ResultCallback cb_result ) { cb_result( Status.NotImplemented ); }

		virtual public bool RAAT_SupportsNastyFormatProbe => false;
		virtual public bool RAAT_NastyFormatProbe => false;
		virtual public void RAAT_SetNastyFormatProbe( bool value, ResultCallback cb_result ) { cb_result( Status.NotImplemented ); }

		virtual public bool RAAT_SupportsEventDrivenMode => false;
		virtual public bool RAAT_EventDrivenMode => false;
		virtual public void RAAT_SetEventDrivenMode( bool value, ResultCallback cb_result ) { cb_result( Status.NotImplemented ); }

		virtual public bool RAAT_SupportsBufferSize => false;
		virtual public double? RAAT_BufferSize => null;
		virtual public DataList<double> RAAT_SupportedBufferSizes => null;
		virtual public void RAAT_SetBufferSize( double? value, ResultCallback cb_result ) { cb_result( Status.NotImplemented ); }

		virtual public bool RAAT_SupportsUseMaxBufferSize => false;
		virtual public bool RAAT_UseMaxBufferSize => false;
		virtual public void RAAT_SetUseMaxBufferSize( bool value, ResultCallback cb_result ) { cb_result( Status.NotImplemented ); }

		virtual public bool RAAT_SupportsUsePowerOfTwoBufferSize => false;
		virtual public bool RAAT_UsePowerOfTwoBufferSize => false;
		virtual public void RAAT_SetUsePowerOfTwoBufferSize( bool value, ResultCallback cb_result ) { cb_result( Status.NotImplemented ); }

		/////////////////////////////////////////////////////////////////////////////////
		//
		// VolumeControl

		virtual protected bool SupportsVolumeControl => false;
		/// <summary>
		/// The device's own volume controls; empty by default.
		/// </summary>
		virtual protected DataList<Api.AudioDeviceVolumeControl> SupportedVolumeControls => EmptyDataList<Api.AudioDeviceVolumeControl>.Instance ;
		virtual protected Api.AudioDeviceVolumeControl VolumeControl => null;
		virtual protected void SetVolumeControl( Api.AudioDeviceVolumeControl value ) { }

		/// <summary>
		/// Device controls come first, then one AudioDeviceExternalVolumeControl per external
		/// control of the module. For example, two internal controls and one external control give
		/// three entries.
		/// </summary>
		private void UpdateVolumeControl()
		{
			_supported_volume_controls.Replace( SupportedVolumeControls.Concat( _module.ExternalControls.ExternalVolumeControls.Select( x=>new AudioDeviceExternalVolumeControl( x ) )  ) );
		}

		/// <summary>
		/// Reported as supported if the device has its own control or the module offers at least
		/// one external control, even when the protected SupportsVolumeControl is false.
		/// </summary>
		bool        AudioDeviceSetup.SupportsVolumeControl => SupportsVolumeControl || _module.ExternalControls.ExternalVolumeControls.Count > 0;
		DataList<Api.AudioDeviceVolumeControl> AudioDeviceSetup.SupportedVolumeControls => _supported_volume_controls;

		// The volume control now works differently. Instead of
		// allowing the user to configure a device controlling
		// volume via some local control (which means, the
		// XXXXOutput class), you use one of the "external volume
		// controls". So, if there's an internal volume control,
		// it's shown as a pseudo or virtual opton in the list.
		//
		// The implementation is slightly hacky because the thing
		// is a group of things. In order to switch to one
		// volume control, you have to release all the other
		// volume controls.

		bool VolumeControlHasUnsavedChanges => !object.Equals( OriginalVolumeControl, EffectiveVolumeControl );

		/// <summary>
		/// The stored choice: a wrapper of the common config's external control when one is saved,
		/// otherwise the device's own current control.
		/// </summary>
		Api.AudioDeviceVolumeControl OriginalVolumeControl => _commonconfig_info.ExternalVolumeControl == null ? VolumeControl : new AudioDeviceExternalVolumeControl( _commonconfig_info.ExternalVolumeControl );
		/// <summary>
		/// A staged choice wins over the stored one, even when the staged value is null.
		/// </summary>
		Api.AudioDeviceVolumeControl EffectiveVolumeControl => _volume_control_edited ? _new_volume_control : OriginalVolumeControl;

		Api.AudioDeviceVolumeControl AudioDeviceSetup.VolumeControl => Read( self=>self.EffectiveVolumeControl );

		/// <summary>
		/// Stages the device's own current control. For a non-external value, Commit then clears
		/// any stored external control.
		/// </summary>
		public void RestoreDefaultsVolumeControl()
		{
			_volume_control_edited = true;
			_new_volume_control = VolumeControl;
		}

		/// <summary>
		/// Only one control may be active. Choosing an external control first switches the device
		/// to its "fixed" control, if it has one, and stages the external control for the
		/// common-config edit. Choosing a device control first stages removal of any stored
		/// external control, then applies the device control. Nothing happens unless a choice was
		/// staged.
		/// </summary>
		public void CommitVolumeControl()
		{
			if( _volume_control_edited )
			{
				if( _new_volume_control is AudioDeviceExternalVolumeControl xxx )
				{
					// A control of Type "fixed" serves as the neutral setting that releases the
					// device's own control.
					var existing_control = SupportedVolumeControls.FirstOrDefault( x=>x.Type=="fixed" );
					if( existing_control != null )
					{
						// clear existing volume control
						SetVolumeControl( existing_control );
					}

					_commonconfig_edit_volumecontrol = true;
					_commonconfig_volumecontrol = xxx.ExternalControl;
					_commonconfig_dirty = true;
				}
				else
				{
					// This field starts as the stored external control, so a non-null value means
					// one is saved and must be removed.
					if( _commonconfig_volumecontrol != null )
					{
						// clear existing commonconfig volumecontrol setting
						_commonconfig_edit_volumecontrol = true;
						_commonconfig_volumecontrol = null;
						_commonconfig_dirty = true;
					}

					SetVolumeControl( _new_volume_control );
				}
			}

		}

		/// <summary>
		/// Accepts only members of the list built at the last Update, compared with Equals.
		/// Anything else answers InvalidArgument and leaves the staged choice untouched.
		/// </summary>
		void AudioDeviceSetup.SetVolumeControl( Api.AudioDeviceVolumeControl value, ResultCallback cb_result )
		{
			Post( clientcx =>
			{
				if( !_supported_volume_controls.Any( x=>x.Equals(value) ) )
				{
					clientcx.Post(()=> {cb_result(Status.InvalidArgument);});
					return;
				}
				Dirty();
				_volume_control_edited = true;
				_new_volume_control = value;
				clientcx.Post(()=> {cb_result(Status.Success);});
			});
		}
		/////////////////////////////////////////////////////////////////////////////////
		//
		// CommonConfig

		void UpdateCommonConfig()
		{
			// MQA capabilities are offered only when the config allows them, exclusive mode is on
			// or forced, and some format has at least 24 bits. A device listing only 16-bit
			// formats gets false.
			_supports_mqa_capabilities = _commonconfig_info.SupportsMQACapabilities && ( ExclusiveMode || AlwaysExclusiveMode ) && SupportedFormats.Any( x=>x.BitsPerSample>=24 );
		}

		/// <summary>
		/// Takes one snapshot of the stored config: _commonconfig_info stays as the baseline, and
		/// the editable fields start as copies of it. The MQA and auto-sleep fields are copied only
		/// when supported; otherwise they keep their defaults of null or false.
		/// </summary>
		void InitCommonConfig()
		{
			var info = _commonconfig_info = _device.CommonConfig.GetInfo();
			_commonconfig_volumecontrol = info.ExternalVolumeControl;
			_commonconfig_sourcecontrols.Replace( info.ExternalSourceControls );
			_commonconfig_output_channels = info.OutputChannels;
			_commonconfig_output_mixing = info.OutputMixing;
			_commonconfig_swap_rear_and_surround_channels = info.SwapRearAndSurroundChannels;
			_commonconfig_enable_stereo_channel_mapping = info.EnableStereoChannelMapping;
			if( info.SupportsMQACapabilities )
				_commonconfig_mqa_capabilities = info.MQACapabilities;
			if( info.SupportsEnableMQACoreDecoder )
				_commonconfig_enable_mqa_core_decoder = info.EnableMQACoreDecoder;
			if( info.SupportsAutoSleepSeconds )
				_commonconfig_auto_sleep_seconds = info.AutoSleepSeconds;
		}

		/// <summary>
		/// Compares each staged field with the construction snapshot. A field that is edited and
		/// then set back to its stored value no longer counts as changed.
		/// </summary>
		public bool CommonConfigHasUnsavedChanges => OutputChannels!=_commonconfig_info.OutputChannels ||
			SwapRearAndSurroundChannels!=_commonconfig_info.SwapRearAndSurroundChannels ||
			EnableStereoChannelMapping!=_commonconfig_info.EnableStereoChannelMapping ||
			OutputMixing!=_commonconfig_info.OutputMixing ||
			MQACapabilities!=_commonconfig_info.MQACapabilities ||
			EnableMQACoreDecoder!=_commonconfig_info.EnableMQACoreDecoder ||
			AutoSleepSeconds!=_commonconfig_info.AutoSleepSeconds ||
			!SourceControlsEqual( _commonconfig_sourcecontrols, _commonconfig_info.ExternalSourceControls ) ;

		/// <summary>
		/// Compares element by element with Equals, so order matters: [A,B] against [B,A] gives
		/// false. Differing counts return false at once.
		/// </summary>
		bool SourceControlsEqual( SharedList<Api.ExternalSourceControl,TransportThread> a, IList<Api.ExternalSourceControl> b )
		{
			if( a.Count != b.Count )
				return false;

			for( int i=0; i<a.Count; ++i )
			{
				if( !a[ i ].Equals( b[ i ] ) )
					return false;
			}

			return true;
		}


		public bool              SupportsExternalSourceControls => _commonconfig_info.SupportsExternalSourceControl;
		public DataList<Api.ExternalSourceControl> ExternalSourceControls => _commonconfig_sourcecontrols;

		/// <summary>
		/// Stages the whole list. Commit clears the stored list and adds these, so passing an empty
		/// list removes them all.
		/// </summary>
		public void SetExternalSourceControls( IList<Api.ExternalSourceControl> value, ResultCallback cb_result )
		{
			Post(clientcx=>
			{
				Dirty();
				_commonconfig_dirty = true;

				_commonconfig_sourcecontrols.Replace( value );
				clientcx.Post( ()=> cb_result( Status.Success ) );
			});
		}

		/// <summary>
		/// Requires the config to allow it and some supported format to carry more than two
		/// channels.
		/// </summary>
		public bool           SupportsOutputChannels => _commonconfig_info.SupportsOutputChannels && SupportedFormats.Any( x=>x.Channels>2 ) ;
		public DataList<string> SupportedOutputChannels => _commonconfig_info.SupportedOutputChannels.ToDataList();

		public string OutputChannels => Read( self=>self._commonconfig_output_channels );

		/// <summary>
		/// Like the other common-config setters, this queues the change with Post, stages it,
		/// raises both Dirty and _commonconfig_dirty, and answers Success. The value reaches the
		/// device only on Commit.
		/// </summary>
		public void SetOutputChannels( string value, ResultCallback cb_result )
		{
			Post(clientcx=>{
				Dirty();
				_commonconfig_dirty = true;
				_commonconfig_output_channels = value;
				clientcx.Post( ()=> cb_result( Status.Success ) );
			});
		}


		/// <summary>
		/// Offered only while the staged output channels are exactly "7.1".
		/// </summary>
		public bool SupportsSwapRearAndSurroundChannels => Read( self=>self._commonconfig_info.SupportsSwapRearAndSurroundChannels && self._commonconfig_output_channels=="7.1" );
		public bool SwapRearAndSurroundChannels => Read( self=>self._commonconfig_swap_rear_and_surround_channels );

		public void SetSwapRearAndSurroundChannels( bool value, ResultCallback cb_result )
		{
			Post(clientcx=>{
				Dirty();
				_commonconfig_dirty = true;
				_commonconfig_swap_rear_and_surround_channels = value;
				clientcx.Post( ()=> cb_result( Status.Success ) );
			});
		}


		/// <summary>
		/// Gated by the same info flag as the swap option, and offered for any staged channel
		/// setting other than "2.0".
		/// </summary>
		public bool SupportsEnableStereoChannelMapping => Read( self=>self._commonconfig_info.SupportsSwapRearAndSurroundChannels && self._commonconfig_output_channels!="2.0" );
		public bool EnableStereoChannelMapping => Read( self=>self._commonconfig_enable_stereo_channel_mapping );

		public void SetEnableStereoChannelMapping( bool value, ResultCallback cb_result )
		{
			Post(clientcx=>{
				Dirty();
				_commonconfig_dirty = true;
				_commonconfig_enable_stereo_channel_mapping = value;
				clientcx.Post( ()=> cb_result( Status.Success ) );
			});
		}


		public bool          SupportsOutputMixing => _commonconfig_info.SupportsOutputMixing;
		public DataList<string> SupportedOutputMixing => _commonconfig_info.SupportedOutputMixing.ToDataList();

		public string OutputMixing => Read( self=>self._commonconfig_output_mixing );

		public void SetOutputMixing( string value, ResultCallback cb_result )
		{
			Post(clientcx=>{
				Dirty();
				_commonconfig_dirty = true;
				_commonconfig_output_mixing = value;
				clientcx.Post( ()=> cb_result( Status.Success ) );
			});
		}

		public bool          SupportsMQACapabilities => Read( self=>self._supports_mqa_capabilities );

		public string MQACapabilities => Read( self=>self._commonconfig_mqa_capabilities );

		/// <summary>
		/// Falls back to an empty list when the config reports none.
		/// </summary>
		public DataList<string> SupportedMQACapabilities => _commonconfig_info.SupportedMQACapabilities?.ToDataList() ?? (DataList<string>)EmptyDataList<string>.Instance ;

		/// <summary>
		/// The _changed flag makes Commit send this value; without it, Commit sends null for this
		/// field.
		/// </summary>
		public void SetMQACapabilities( string value, ResultCallback cb_result )
		{
			Post(clientcx=>{
				Dirty();
				_commonconfig_dirty = true;
				_commonconfig_mqa_capabilities = value;
				_commonconfig_mqa_capabilities_changed = true;

				clientcx.Post( ()=> cb_result( Status.Success ) );
			});
		}
		/// <summary>
		/// Requires a supported format whose SampleRate is 88200 or 96000.
		/// </summary>
		public bool         SupportsEnableMQACoreDecoder => _commonconfig_info.SupportsEnableMQACoreDecoder && SupportedFormats.Any( x=>x.SampleRate==88200 || x.SampleRate==96000 );

		public bool         EnableMQACoreDecoder => Read( self=>self._commonconfig_enable_mqa_core_decoder );

		public void SetEnableMQACoreDecoder( bool value, ResultCallback cb_result )
		{
			Post(clientcx=>{
				Dirty();
				_commonconfig_dirty = true;
				_commonconfig_enable_mqa_core_decoder = value;
				_commonconfig_enable_mqa_core_decoder_changed = true;

				clientcx.Post( ()=> cb_result( Status.Success ) );
			});
		}

		public bool          SupportsAutoSleepSeconds => Read( self=>self._commonconfig_info.SupportsAutoSleepSeconds );

		public int? AutoSleepSeconds => Read( self=>self._commonconfig_auto_sleep_seconds );

		public DataList<int> SupportedAutoSleepSecondsValues => _commonconfig_info.SupportedAutoSleepSecondsValues?.ToDataList() ?? (DataList<int>)EmptyDataList<int>.Instance;

		/// <summary>
		/// A null value means no auto-sleep. With the changed flag set, Commit turns it into a
		/// clear request.
		/// </summary>
		public void SetAutoSleepSeconds( int? value, ResultCallback cb_result )
		{
			Post( clientcx => {
				Dirty();
				_commonconfig_dirty = true;
				_commonconfig_auto_sleep_seconds = value;
				_commonconfig_auto_sleep_seconds_changed = true;

				clientcx.Post( () => cb_result( Status.Success ) );
			} );
		}

		/// <summary>
		/// MQA capabilities used when restoring defaults; taken from the device unless overridden.
		/// </summary>
		virtual protected MQACapabilities? DefaultMQACapabilities => _device.MQACapabilities;

		/// <summary>
		/// Resets the staged fields only; the stored config is untouched until Commit. Output
		/// channels become the first supported entry, and First throws if that list is empty. The
		/// MQA values are reset only when the config supports them. Auto-sleep is always reset to
		/// null, which Commit sends as a clear.
		/// </summary>
		private void RestoreDefaultsCommonConfig()
		{
			_commonconfig_dirty = true;
			_commonconfig_sourcecontrols.Clear();
			_commonconfig_output_channels = _commonconfig_info.SupportedOutputChannels.First();
			_commonconfig_output_mixing = "downmix_only";
			_commonconfig_swap_rear_and_surround_channels = false;
			_commonconfig_enable_stereo_channel_mapping = false;

			if( _commonconfig_info.SupportsMQACapabilities )
			{
				_commonconfig_mqa_capabilities_changed = true;
				_commonconfig_mqa_capabilities = DefaultMQACapabilities.ToApiString();
				_commonconfig_enable_mqa_core_decoder = _device.IsMQADevice();
				_commonconfig_enable_mqa_core_decoder_changed = true;
			}

			_commonconfig_auto_sleep_seconds_changed = true;
			_commonconfig_auto_sleep_seconds = null;
		}

		/// <summary>
		/// Sends one edit, and only if something staged the common config. Fields without a
		/// _changed flag are always sent with their staged values, and flagged fields go as null
		/// when untouched. For auto-sleep: untouched gives Clear false and null; set to 600 gives
		/// Clear false and 600; reset to null gives Clear true and null.
		/// </summary>
		private void CommitCommonConfig()
		{
			if( _commonconfig_dirty )
			{
				var commonconfig = _device.CommonConfig;
				commonconfig.EditConfig( new AudioDeviceCommonConfigEdit
				{
					ClearExternalVolumeControl = _commonconfig_edit_volumecontrol, // clear existing control
					ExternalVolumeControl = _commonconfig_volumecontrol, // replace the value

					ClearExternalSourceControls = true,
					AddExternalSourceControls = _commonconfig_sourcecontrols,

					OutputChannels = _commonconfig_output_channels,
					OutputMixing = _commonconfig_output_mixing,
					SwapRearAndSurroundChannels = _commonconfig_swap_rear_and_surround_channels,
					EnableStereoChannelMapping  = _commonconfig_enable_stereo_channel_mapping,

					MQACapabilities          = _commonconfig_mqa_capabilities_changed ? _commonconfig_mqa_capabilities : null,
					EnableMQACoreDecoder     = _commonconfig_enable_mqa_core_decoder_changed ? (bool?)_commonconfig_enable_mqa_core_decoder : null,

					ClearAutoSleepSeconds = _commonconfig_auto_sleep_seconds_changed && !_commonconfig_auto_sleep_seconds.HasValue,
					AutoSleepSeconds = _commonconfig_auto_sleep_seconds_changed ? _commonconfig_auto_sleep_seconds : null
				} );
			}
		}

		//////////////////////////////////////////////////////////////////////
		//
		// VOLUME LIMITS
		//

		bool VolumeLimitsHasUnsavedChanges =>
			(_new_volume_hard_limit_min ?? _volume_hard_limit_min) != _volume_hard_limit_min ||
			(_new_volume_hard_limit_max ?? _volume_hard_limit_max) != _volume_hard_limit_max ||
			(_new_volume_soft_limit     ?? _volume_soft_limit)     != _volume_soft_limit ;

		public bool   SupportsVolumeLimits => Read( self=>self._supports_volume_limits );
		/// <summary>
		/// A null staged limit falls back to the endpoint's value from the last Update. With a
		/// current minimum of -60, a staged null reads -60; a staged -50 reads -50 and makes the
		/// unsaved-changes check true.
		/// </summary>
		public double VolumeHardLimitMin   => Read( self=>self._new_volume_hard_limit_min ?? self._volume_hard_limit_min );
		public double VolumeHardLimitMax   => Read( self=>self._new_volume_hard_limit_max ?? self._volume_hard_limit_max );
		public double VolumeSoftLimit      => Read( self=>self._new_volume_soft_limit     ?? self._volume_soft_limit     );
		/// <summary>
		/// The endpoint validates the three values together, and without an endpoint the call
		/// answers InvalidArgument. Nulls are staged as they are; the getters then fall back to the
		/// endpoint's current values.
		/// </summary>
		public void   SetVolumeLimits( double? hard_limit_min, double? hard_limit_max, double? soft_limit, ResultCallback cb_result )
		{
			Post(clientcx=>
			{
				if( _endpoint != null && _endpoint.ValidateVolumeLimits( hard_limit_min, hard_limit_max, soft_limit ) )
				{
					Dirty();
					_volume_limits_dirty = true;
					_new_volume_hard_limit_min = hard_limit_min;
					_new_volume_hard_limit_max = hard_limit_max;
					_new_volume_soft_limit     = soft_limit;

					clientcx.Post(()=> cb_result( Status.Success ) );
				}
				else
				{
					clientcx.Post(()=> cb_result( Status.InvalidArgument ) );
				}
			});
		}

		/// <summary>
		/// The defaults span the endpoint's full range: the hard minimum at its minimum volume, and
		/// the hard maximum and soft limit at its maximum. Nothing is staged without an endpoint or
		/// when limits are unsupported, but Dirty is raised either way.
		/// </summary>
		void RestoreDefaultsVolumeLimits()
		{
			Dirty();
			if( _endpoint != null && _supports_volume_limits )
			{
				_volume_limits_dirty = true;
				_new_volume_hard_limit_min = _endpoint.MinVolumeDouble;
				_new_volume_hard_limit_max = _endpoint.MaxVolumeDouble;
				_new_volume_soft_limit     = _endpoint.MaxVolumeDouble;
			}
		}

		/// <summary>
		/// Limits need an endpoint that supports them, the device's own volume control support, and
		/// an effective control that is neither null nor of Type "fixed". Without an endpoint,
		/// every value drops to zero.
		/// </summary>
		public void UpdateVolumeLimits()
		{
			if( _endpoint != null )
			{
				_supports_volume_limits    = _endpoint.SupportsVolumeLimits && SupportsVolumeControl && EffectiveVolumeControl != null && EffectiveVolumeControl.Type != "fixed";
				_volume_hard_limit_min     = _endpoint.VolumeHardLimitMin;
				_volume_hard_limit_max     = _endpoint.VolumeHardLimitMax;
				_volume_soft_limit         = _endpoint.VolumeSoftLimit;
			}
			else
			{
				_supports_volume_limits    = false;
				_volume_hard_limit_min     = 0;
				_volume_hard_limit_max     = 0;
				_volume_soft_limit         = 0;
			}
		}

		/// <summary>
		/// A refused write, or a missing endpoint, only logs a warning. Commit continues and still
		/// reports the subclass result.
		/// </summary>
		void CommitVolumeLimits()
		{
			if( _volume_limits_dirty)
			{
				if( _endpoint==null || !_endpoint.SetVolumeLimits( _new_volume_hard_limit_min, _new_volume_hard_limit_max, _new_volume_soft_limit ) )
				{
					Log.WriteWarning("failed to set volume limits");
				}
			}
		}


		//////////////////////////////////////////////////////////////

		///
		/// RESTORE
		///

		abstract protected void RestoreDefaultsImp( ResultCallback cb_result );

		///
		/// COMMIT
		///

		abstract protected void CommitImp( ResultCallback cb_result );
		/// <summary>
		/// The default abort has nothing device-specific to undo and succeeds at once.
		/// </summary>
		virtual protected void AbortImp( ResultCallback cb_result )
		{
			cb_result( Status.Success );
		}


		/// <summary>
		/// CommitVolumeControl must run before CommitCommonConfig, because it stages the
		/// common-config volume fields and raises the _commonconfig_dirty flag that the latter
		/// reads.
		/// </summary>
		void CommitCommon()
		{
			CommitVolumeControl();
			CommitVolumeLimits();
			CommitCommonConfig();
		}
		/// <summary>
		/// Runs from RestoreDefaults' callback, after the subclass defaults have been applied.
		/// </summary>
		void RestoreDefaultsCommon()
		{
			RestoreDefaultsVolumeControl();
			RestoreDefaultsVolumeLimits();
			RestoreDefaultsCommonConfig();
		}
		void AbortCommon()
		{
		}


		/// <summary>
		/// Reverses the subscriptions made by the constructor and by Update, and the module
		/// registration. Called after Commit or Abort completes.
		/// </summary>
		void Cleanup()
		{
			if( _endpoint != null )
				_endpoint.Changed -= ev_endpoint_changed;
			_module.Changed -= ev_module_changed;
			_module.UnregisterAudioDeviceSetup( this );
		}


		///////////////////////////////////////////////////////////////////

		public void RestoreDefaults( ResultCallback cb_result )
		{
			// Restoring does not end the session; defaults are only staged. The common defaults
			// run after the subclass callback, whatever its result.
			Post(clientcx=>
			{
				if( _is_done )
				{
					clientcx.Post( ()=>cb_result( Status.InvalidOperation ) );
					return;
				}

				Log.WriteTrace("restore defaults");
				Dirty();

				RestoreDefaultsImp( result=>
				{
					Dirty();
					RestoreDefaultsCommon();
					clientcx.Post( ()=>cb_result( result ) );
				});
			});
		}
		public void Commit(ResultCallback cb_result)
		{
			// _is_done is set before any commit work, so a second Commit or Abort gets
			// InvalidOperation even while this one is still pending. Common settings are written
			// before CommitImp; once it answers, the endpoint is marked dirty and the session
			// cleans up.
			Post(clientcx=>
			{
				if( _is_done )
				{
					clientcx.Post( ()=>cb_result( Status.InvalidOperation ) );
					return;
				}

				Log.WriteTrace("commit");
				_is_done=true;

				CommitCommon();

				CommitImp( result =>
				{
					clientcx.Post( ()=>cb_result( result ) );
					if( _device.Endpoint!=null )
						_device.Endpoint.Dirty();
					Cleanup();
				});
			});
		}
		public void Abort( ResultCallback cb_result)
		{
			// Staged values are simply dropped; nothing is written to the device or the endpoint.
			Post(clientcx=>
			{
				if( _is_done )
				{
					clientcx.Post( ()=>cb_result( Status.InvalidOperation ) );
					return;
				}

				Log.WriteTrace("abort");
				_is_done=true;

				AbortCommon();

				AbortImp( result =>
				{
					clientcx.Post( ()=>cb_result( result ) );
					Cleanup();
				});
			});
		}

		/// <summary>
		/// Static, so one Event instance is shared by every instance of the same closed generic
		/// type and passed to FireEvent, AddHandler and RemoveHandler.
		/// </summary>
		static Event<Action<AudioDeviceSetup>> ChangedEvent = new();

		/// <summary>
		/// Called from ev_threadexit after Update, so handlers see refreshed values.
		/// </summary>
		private void OnChanged() { FireEvent<Action<AudioDeviceSetup>>( ChangedEvent, h=>h( this ) ) ; }

		event Action<AudioDeviceSetup> AudioDeviceSetup.Changed
		{
			add => AddHandler( ChangedEvent, value );
			remove => RemoveHandler( ChangedEvent, value );
		}


		/// <summary>
		/// Tells a staged choice apart from no choice, since a staged null is valid.
		/// </summary>
		bool _volume_control_edited;
		Api.AudioDeviceVolumeControl _new_volume_control; // may be an AudioDeviceExternalVolumeControl
		/// <summary>
		/// Snapshot taken at construction and never refreshed, so it remains the baseline for
		/// unsaved-change checks and support flags.
		/// </summary>
		AudioDeviceCommonConfigInfo _commonconfig_info;

		/// <summary>
		/// Gates CommitCommonConfig. The setters, the restore step and CommitVolumeControl raise
		/// it.
		/// </summary>
		bool _commonconfig_dirty;
		/// <summary>
		/// When true, Commit clears the stored external volume control and writes
		/// _commonconfig_volumecontrol, which may be null to leave none.
		/// </summary>
		bool _commonconfig_edit_volumecontrol;
		Api.ExternalVolumeControl _commonconfig_volumecontrol;
		string _commonconfig_output_channels;
		string _commonconfig_output_mixing;
		bool _commonconfig_swap_rear_and_surround_channels;
		bool _commonconfig_enable_stereo_channel_mapping;

		/// <summary>
		/// Each _changed flag decides whether Commit sends its paired value or null.
		/// </summary>
		string _commonconfig_mqa_capabilities;
		bool _commonconfig_mqa_capabilities_changed;
		bool _commonconfig_enable_mqa_core_decoder;
		bool _commonconfig_enable_mqa_core_decoder_changed;
		/// <summary>
		/// Derived in Update rather than stored in the config.
		/// </summary>
		bool _supports_mqa_capabilities;
		int? _commonconfig_auto_sleep_seconds;
		bool _commonconfig_auto_sleep_seconds_changed;

		/// <summary>
		/// The staged limits are nullable, and null keeps the endpoint's value in the getters. The
		/// plain fields mirror the endpoint as of the last Update.
		/// </summary>
		bool _volume_limits_dirty;
		bool   _supports_volume_limits;
		double _volume_hard_limit_min;
		double _volume_hard_limit_max;
		double _volume_soft_limit;
		double? _new_volume_hard_limit_min;
		double? _new_volume_hard_limit_max;
		double? _new_volume_soft_limit;
	}
}
