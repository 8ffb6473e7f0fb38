/*
 * Exposes an AudioDeviceSetup to the Zendazo layer. The class attributes map each snake_case name
 * to a property of the wrapped setup object, and each static method takes that setup as its first
 * argument and forwards to the matching broker call. Every forwarder passes its arguments through
 * by named parameter and hands the broker a lambda as cb_result, which reduces the result to its
 * Status cast to string before calling the caller's cb. The class keeps no state of its own, so
 * all state lives in the AudioDeviceSetup instance. RestoreDefaults, Commit and Abort follow the
 * same pattern but take only the callback.
 */
using QuameRio;

namespace Zalsabex.Client.Models;

using System;
using System.Collections.Generic;
using static ServiceManager;
using Zalsabex.Broker.Api;

/// <summary>
/// The setup and configuration for an audio device that's connected to Zalsabex.
/// </summary>
[Zendazo.Extension(typeof(global::Zalsabex.Broker.Api.AudioDeviceSetup))]
[Zendazo.ExposeProperty("device", "Device")]
[Zendazo.ExposeProperty("has_unsaved_changes", "HasUnsavedChanges")]
[Zendazo.ExposeProperty("supports_product", "SupportsProduct")]
[Zendazo.ExposeProperty("product", "Product")]
[Zendazo.ExposeProperty("supports_bridged_product", "SupportsBridgedProduct")]
[Zendazo.ExposeProperty("bridged_product", "BridgedProduct")]
[Zendazo.ExposeProperty("supports_is_private", "SupportsIsPrivate")]
[Zendazo.ExposeProperty("is_private", "IsPrivate")]
[Zendazo.ExposeProperty("supports_exclusive_mode", "SupportsExclusiveMode")]
[Zendazo.ExposeProperty("always_exclusive_mode", "AlwaysExclusiveMode")]
[Zendazo.ExposeProperty("exclusive_mode", "ExclusiveMode")]
[Zendazo.ExposeProperty("supports_dsd_strategy", "SupportsDsdStrategy")]
[Zendazo.ExposeProperty("dsd_strategy", "DsdStrategy")]
[Zendazo.ExposeProperty("supported_dsd_strategies", "SupportedDsdStrategies")]
[Zendazo.ExposeProperty("supports_volume_control", "SupportsVolumeControl")]
[Zendazo.ExposeProperty("volume_control", "VolumeControl")]
[Zendazo.ExposeProperty("supported_volume_controls", "SupportedVolumeControls")]
[Zendazo.ExposeProperty("supports_volume_limits", "SupportsVolumeLimits")]
[Zendazo.ExposeProperty("volume_hard_limit_min", "VolumeHardLimitMin")]
[Zendazo.ExposeProperty("volume_hard_limit_max", "VolumeHardLimitMax")]
[Zendazo.ExposeProperty("volume_soft_limit", "VolumeSoftLimit")]
[Zendazo.ExposeProperty("supports_auto_sleep_seconds", "SupportsAutoSleepSeconds")]
[Zendazo.ExposeProperty("auto_sleep_seconds", "AutoSleepSeconds")]
[Zendazo.ExposeProperty("supported_auto_sleep_seconds_values", "SupportedAutoSleepSecondsValues")]
[Zendazo.ExposeProperty("supports_max_sample_rate_multiplier", "SupportsMaxSampleRateMultiplier")]
[Zendazo.ExposeProperty("supported_max_sample_rate_multipliers", "SupportedMaxSampleRateMultipliers")]
[Zendazo.ExposeProperty("max_sample_rate_multiplier", "MaxSampleRateMultiplier")]
[Zendazo.ExposeProperty("supports_max_dsd_sample_rate_multiplier", "SupportsMaxDsdSampleRateMultiplier")]
[Zendazo.ExposeProperty("supported_max_dsd_sample_rate_multipliers", "SupportedMaxDsdSampleRateMultipliers")]
[Zendazo.ExposeProperty("max_dsd_sample_rate_multiplier", "MaxDsdSampleRateMultiplier")]
[Zendazo.ExposeProperty("supports_max_bits_per_sample", "SupportsMaxBitsPerSample")]
[Zendazo.ExposeProperty("max_bits_per_sample", "MaxBitsPerSample")]
[Zendazo.ExposeProperty("supported_max_bits_per_sample", "SupportedMaxBitsPerSample")]
[Zendazo.ExposeProperty("supports_resync_delay", "SupportsResyncDelay")]
[Zendazo.ExposeProperty("resync_delay", "ResyncDelay")]
[Zendazo.ExposeProperty("supports_external_source_controls", "SupportsExternalSourceControls")]
[Zendazo.ExposeProperty("external_source_controls", "ExternalSourceControls")]
[Zendazo.ExposeProperty("supports_output_channels", "SupportsOutputChannels")]
[Zendazo.ExposeProperty("supported_output_channels", "SupportedOutputChannels")]
[Zendazo.ExposeProperty("output_channels", "OutputChannels")]
[Zendazo.ExposeProperty("supports_swap_rear_and_surround_channels", "SupportsSwapRearAndSurroundChannels")]
[Zendazo.ExposeProperty("swap_rear_and_surround_channels", "SwapRearAndSurroundChannels")]
[Zendazo.ExposeProperty("supports_enable_stereo_channel_mapping", "SupportsEnableStereoChannelMapping")]
[Zendazo.ExposeProperty("enable_stereo_channel_mapping", "EnableStereoChannelMapping")]
[Zendazo.ExposeProperty("supports_output_mixing", "SupportsOutputMixing")]
[Zendazo.ExposeProperty("supported_output_mixing", "SupportedOutputMixing")]
[Zendazo.ExposeProperty("output_mixing", "OutputMixing")]
[Zendazo.ExposeProperty("supports_mqa_capabilities", "SupportsMQACapabilities")]
[Zendazo.ExposeProperty("supported_mqa_capabilities", "SupportedMQACapabilities")]
[Zendazo.ExposeProperty("mqa_capabilities", "MQACapabilities")]
[Zendazo.ExposeProperty("supports_enable_mqa_core_decoder", "SupportsEnableMQACoreDecoder")]
[Zendazo.ExposeProperty("enable_mqa_core_decoder", "EnableMQACoreDecoder")]
[Zendazo.ExposeProperty("airplay_supports_compat_mode", "AirPlay_SupportsCompatMode")]
[Zendazo.ExposeProperty("airplay_is_compat_mode", "AirPlay_IsCompatMode")]
[Zendazo.ExposeProperty("squeezebox_supports_nowplaying_display", "Squeezebox_SupportsNowPlayingDisplay")]
[Zendazo.ExposeProperty("squeezebox_supported_nowplaying_display_values", "Squeezebox_SupportedNowPlayingDisplayValues")]
[Zendazo.ExposeProperty("squeezebox_nowplaying_display", "Squeezebox_NowPlayingDisplay")]
[Zendazo.ExposeProperty("squeezebox_supports_nowplaying_display2", "Squeezebox_SupportsNowPlayingDisplay2")]
[Zendazo.ExposeProperty("squeezebox_supported_nowplaying_display2_values", "Squeezebox_SupportedNowPlayingDisplay2Values")]
[Zendazo.ExposeProperty("squeezebox_nowplaying_display2", "Squeezebox_NowPlayingDisplay2")]
[Zendazo.ExposeProperty("squeezebox_supports_inactive_display", "Squeezebox_SupportsInactiveDisplay")]
[Zendazo.ExposeProperty("squeezebox_supported_inactive_display_values", "Squeezebox_SupportedInactiveDisplayValues")]
[Zendazo.ExposeProperty("squeezebox_inactive_display", "Squeezebox_InactiveDisplay")]
[Zendazo.ExposeProperty("squeezebox_supports_timezone", "Squeezebox_SupportsTimeZone")]
[Zendazo.ExposeProperty("squeezebox_supported_timezone_values", "Squeezebox_SupportedTimeZoneValues")]
[Zendazo.ExposeProperty("squeezebox_timezone", "Squeezebox_TimeZone")]
[Zendazo.ExposeProperty("squeezebox_supports_use_24hour_clock", "Squeezebox_SupportsUse24HourClock")]
[Zendazo.ExposeProperty("squeezebox_use_24hour_clock", "Squeezebox_Use24HourClock")]
[Zendazo.ExposeProperty("squeezebox_supports_use_flac_compression", "Squeezebox_SupportsUseFlacCompression")]
[Zendazo.ExposeProperty("squeezebox_use_flac_compression", "Squeezebox_UseFlacCompression")]
[Zendazo.ExposeProperty("squeezebox_supports_brightness", "Squeezebox_SupportsBrightness")]
[Zendazo.ExposeProperty("squeezebox_brightness", "Squeezebox_Brightness")]
[Zendazo.ExposeProperty("telnorex_supports_buffer_size", "Telnorex_SupportsBufferSize")]
[Zendazo.ExposeProperty("telnorex_supported_buffer_sizes", "Telnorex_SupportedBufferSizes")]
[Zendazo.ExposeProperty("telnorex_buffer_size", "Telnorex_BufferSize")]
[Zendazo.ExposeProperty("raat_supports_clock_master_priority", "RAAT_SupportsClockMasterPriority")]
[Zendazo.ExposeProperty("raat_clock_master_priority", "RAAT_ClockMasterPriority")]
[Zendazo.ExposeProperty("raat_supports_sync_adjustment", "RAAT_SupportsSyncAdjustment")]
[Zendazo.ExposeProperty("raat_sync_adjustment", "RAAT_SyncAdjustment")]
[Zendazo.ExposeProperty("raat_supports_force_max_volume", "RAAT_SupportsForceMaxVolume")]
[Zendazo.ExposeProperty("raat_force_max_volume", "RAAT_ForceMaxVolume")]
[Zendazo.ExposeProperty("raat_supports_disable_mqa_device_support", "RAAT_SupportsDisableMQADeviceSupport")]
[Zendazo.ExposeProperty("raat_disable_mqa_device_support", "RAAT_DisableMQADeviceSupport")]
[Zendazo.ExposeProperty("raat_supports_integer_mode", "RAAT_SupportsIntegerMode")]
[Zendazo.ExposeProperty("raat_integer_mode", "RAAT_IntegerMode")]
[Zendazo.ExposeProperty("raat_supports_event_driven_mode", "RAAT_SupportsEventDrivenMode")]
[Zendazo.ExposeProperty("raat_event_driven_mode", "RAAT_EventDrivenMode")]
[Zendazo.ExposeProperty("raat_supports_nasty_format_probe", "RAAT_SupportsNastyFormatProbe")]
[Zendazo.ExposeProperty("raat_nasty_format_probe", "RAAT_NastyFormatProbe")]
[Zendazo.ExposeProperty("raat_supports_buffer_size", "RAAT_SupportsBufferSize")]
[Zendazo.ExposeProperty("raat_supported_buffer_sizes", "RAAT_SupportedBufferSizes")]
[Zendazo.ExposeProperty("raat_buffer_size", "RAAT_BufferSize")]
[Zendazo.ExposeProperty("raat_supports_use_max_buffer_size", "RAAT_SupportsUseMaxBufferSize")]
[Zendazo.ExposeProperty("raat_use_max_buffer_size", "RAAT_UseMaxBufferSize")]
[Zendazo.ExposeProperty("raat_supports_use_power_of_two_buffer_size", "RAAT_SupportsUsePowerOfTwoBufferSize")]
[Zendazo.ExposeProperty("raat_use_power_of_two_buffer_size", "RAAT_UsePowerOfTwoBufferSize")]
public static class brooexposure_BROKERAudioDeviceSetup
{
	// Forwards to SetBridgedProduct and returns without a value. The outcome reaches the caller
	// only when the broker invokes cb_result. The Product is passed as given, with no null check
	// in this wrapper.
	public static void
	method_set_bridged_product (global::Zalsabex.Broker.Api.AudioDeviceSetup self , global::Zalsabex.Broker.Api.Product value , Action<string> cb)
	{
		// The lambda drops everything on the result except Status. A null cb is not rejected up
		// front; it fails with a NullReferenceException only when the broker invokes the callback.
		self.SetBridgedProduct ( 
			bridged_product: value ,
			cb_result: r => cb ((string) r.Status ) 
		) ;
	}

	// Same shape as the bridged-product setter, but it calls SetProduct. Each of the two setters
	// issues only its own broker call, so setting one does not pass anything for the other.
	public static void
	method_set_product (global::Zalsabex.Broker.Api.AudioDeviceSetup self , global::Zalsabex.Broker.Api.Product value , Action<string> cb)
	{
		self.SetProduct ( 
			product: value ,
			cb_result: r => cb ((string) r.Status ) 
		) ;
	}

	// Bool setters like this one pass the flag straight through. Nothing compares it with the
	// current IsPrivate value, so setting an unchanged value still makes a broker call.
	public static void
	method_set_is_private (global::Zalsabex.Broker.Api.AudioDeviceSetup self , bool value , Action<string> cb)
	{
		self.SetIsPrivate ( 
			value: value ,
			cb_result: r => cb ((string) r.Status ) 
		) ;
	}

	public static void
	method_set_exclusive_mode (global::Zalsabex.Broker.Api.AudioDeviceSetup self , bool value , Action<string> cb)
	{
		self.SetExclusiveMode ( 
			value: value ,
			cb_result: r => cb ((string) r.Status ) 
		) ;
	}

	// The DsdStrategy value is not checked against supported_dsd_strategies here. Any rule about
	// which strategies are allowed is left to SetDsdStrategy.
	public static void
	method_set_dsd_strategy (global::Zalsabex.Broker.Api.AudioDeviceSetup self , global::Zalsabex.Broker.Api.DsdStrategy value , Action<string> cb)
	{
		self.SetDsdStrategy ( 
			value: value ,
			cb_result: r => cb ((string) r.Status ) 
		) ;
	}

	// As with DSD strategy, the volume control value is forwarded without being matched against
	// supported_volume_controls.
	public static void
	method_set_volume_control (global::Zalsabex.Broker.Api.AudioDeviceSetup self , global::Zalsabex.Broker.Api.AudioDeviceVolumeControl value , Action<string> cb)
	{
		self.SetVolumeControl ( 
			value: value ,
			cb_result: r => cb ((string) r.Status ) 
		) ;
	}

	// The nullable int is forwarded unchanged, so null reaches SetAutoSleepSeconds as null rather
	// than being turned into 0. What null means is decided by the broker.
	public static void
	method_set_auto_sleep_seconds (global::Zalsabex.Broker.Api.AudioDeviceSetup self , int? value , Action<string> cb)
	{
		self.SetAutoSleepSeconds ( 
			value: value ,
			cb_result: r => cb ((string) r.Status ) 
		) ;
	}

	// Same nullable-int pass-through as auto sleep. The multiplier is not checked against
	// supported_max_sample_rate_multipliers in this wrapper.
	public static void
	method_set_max_sample_rate_multiplier (global::Zalsabex.Broker.Api.AudioDeviceSetup self , int? value , Action<string> cb)
	{
		self.SetMaxSampleRateMultiplier ( 
			value: value ,
			cb_result: r => cb ((string) r.Status ) 
		) ;
	}

	// The DSD multiplier is a separate call and value from the PCM multiplier above. Setting one
	// passes nothing for the other.
	public static void
	method_set_max_dsd_sample_rate_multiplier (global::Zalsabex.Broker.Api.AudioDeviceSetup self , int? value , Action<string> cb)
	{
		self.SetMaxDsdSampleRateMultiplier ( 
			value: value ,
			cb_result: r => cb ((string) r.Status ) 
		) ;
	}

	// The bit depth is forwarded as a nullable int with no check against
	// supported_max_bits_per_sample.
	public static void
	method_set_max_bits_per_sample (global::Zalsabex.Broker.Api.AudioDeviceSetup self , int? value , Action<string> cb)
	{
		self.SetMaxBitsPerSample ( 
			value: value ,
			cb_result: r => cb ((string) r.Status ) 
		) ;
	}

	// Unlike the nullable setters, resync delay takes a plain double, so a caller cannot pass null
	// through this wrapper.
	public static void
	method_set_resync_delay (global::Zalsabex.Broker.Api.AudioDeviceSetup self , double value , Action<string> cb)
	{
		self.SetResyncDelay ( 
			value: value ,
			cb_result: r => cb ((string) r.Status ) 
		) ;
	}

	// The list reference is handed to SetExternalSourceControls as received. This wrapper makes no
	// copy of it and does not check it for null or empty.
	public static void
	method_set_external_source_controls (global::Zalsabex.Broker.Api.AudioDeviceSetup self , IList< global::Zalsabex.Broker.Api.ExternalSourceControl> value , Action<string> cb)
	{
		self.SetExternalSourceControls ( 
			value: value ,
			cb_result: r => cb ((string) r.Status ) 
		) ;
	}

	// Output channels are a string and are not compared with supported_output_channels here. A
	// null string is forwarded as null.
	public static void
	method_set_output_channels (global::Zalsabex.Broker.Api.AudioDeviceSetup self , string value , Action<string> cb)
	{
		self.SetOutputChannels ( 
			value: value ,
			cb_result: r => cb ((string) r.Status ) 
		) ;
	}

	public static void
	method_set_swap_rear_and_surround_channels (global::Zalsabex.Broker.Api.AudioDeviceSetup self , bool value , Action<string> cb)
	{
		self.SetSwapRearAndSurroundChannels ( 
			value: value ,
			cb_result: r => cb ((string) r.Status ) 
		) ;
	}

	public static void
	method_set_enable_stereo_channel_mapping (global::Zalsabex.Broker.Api.AudioDeviceSetup self , bool value , Action<string> cb)
	{
		self.SetEnableStereoChannelMapping ( 
			value: value ,
			cb_result: r => cb ((string) r.Status ) 
		) ;
	}

	// Output mixing is a string value, forwarded unchecked like output channels.
	public static void
	method_set_output_mixing (global::Zalsabex.Broker.Api.AudioDeviceSetup self , string value , Action<string> cb)
	{
		self.SetOutputMixing ( 
			value: value ,
			cb_result: r => cb ((string) r.Status ) 
		) ;
	}

	// MQA capabilities are also set by string. The separate bool setter below handles the core
	// decoder, so the two settings go through different broker calls.
	public static void
	method_set_mqa_capabilities (global::Zalsabex.Broker.Api.AudioDeviceSetup self , string value , Action<string> cb)
	{
		self.SetMQACapabilities ( 
			value: value ,
			cb_result: r => cb ((string) r.Status ) 
		) ;
	}

	public static void
	method_set_enable_mqa_core_decoder (global::Zalsabex.Broker.Api.AudioDeviceSetup self , bool value , Action<string> cb)
	{
		self.SetEnableMQACoreDecoder ( 
			value: value ,
			cb_result: r => cb ((string) r.Status ) 
		) ;
	}

	// This is the only setter that carries several values. The minimum, maximum and soft limit go
	// to the broker in one call, each nullable and forwarded as given. Nothing here orders or
	// compares them, so a minimum of 0.8 with a maximum of 0.2 reaches SetVolumeLimits unchanged.
	public static void
	method_set_volume_limits (global::Zalsabex.Broker.Api.AudioDeviceSetup self , double? hard_limit_min , double? hard_limit_max , double? soft_limit , Action<string> cb)
	{
		self.SetVolumeLimits ( 
			hard_limit_min: hard_limit_min ,
			hard_limit_max: hard_limit_max ,
			soft_limit: soft_limit ,
			cb_result: result => cb ((string) result.Status ) 
		) ;
	}

	// Family-specific settings carry a prefix (AirPlay, Squeezebox, Telnorex, RAAT). Each forwards
	// to the broker method with the same prefix on this shared setup object, not on the device
	// itself.
	public static void
	method_airplay_set_is_compat_mode (global::Zalsabex.Broker.Api.AudioDeviceSetup self , bool value , Action<string> cb)
	{
		self.AirPlay_SetIsCompatMode ( 
			value: value ,
			cb_result: r => cb ((string) r.Status ) 
		) ;
	}

	// Squeezebox display choices are strings. They are not checked here against the matching
	// supported_*_values lists.
	public static void
	method_squeezebox_set_nowplaying_display (global::Zalsabex.Broker.Api.AudioDeviceSetup self , string value , Action<string> cb)
	{
		self.Squeezebox_SetNowPlayingDisplay ( 
			value: value ,
			cb_result: r => cb ((string) r.Status ) 
		) ;
	}

	public static void
	method_squeezebox_set_nowplaying_display2 (global::Zalsabex.Broker.Api.AudioDeviceSetup self , string value , Action<string> cb)
	{
		self.Squeezebox_SetNowPlayingDisplay2 ( 
			value: value ,
			cb_result: r => cb ((string) r.Status ) 
		) ;
	}

	public static void
	method_squeezebox_set_inactive_display (global::Zalsabex.Broker.Api.AudioDeviceSetup self , string value , Action<string> cb)
	{
		self.Squeezebox_SetInactiveDisplay ( 
			value: value ,
			cb_result: r => cb ((string) r.Status ) 
		) ;
	}

	// The time zone string is forwarded as is and is not matched against
	// squeezebox_supported_timezone_values.
	public static void
	method_squeezebox_set_timezone (global::Zalsabex.Broker.Api.AudioDeviceSetup self , string value , Action<string> cb)
	{
		self.Squeezebox_SetTimeZone ( 
			value: value ,
			cb_result: r => cb ((string) r.Status ) 
		) ;
	}

	public static void
	method_squeezebox_set_use_24hour_clock (global::Zalsabex.Broker.Api.AudioDeviceSetup self , bool value , Action<string> cb)
	{
		self.Squeezebox_SetUse24HourClock ( 
			value: value ,
			cb_result: r => cb ((string) r.Status ) 
		) ;
	}

	public static void
	method_squeezebox_set_use_flac_compression (global::Zalsabex.Broker.Api.AudioDeviceSetup self , bool value , Action<string> cb)
	{
		self.Squeezebox_SetUseFlacCompression ( 
			value: value ,
			cb_result: r => cb ((string) r.Status ) 
		) ;
	}

	// Brightness is a plain int, so it cannot be null. This wrapper applies no range limit to it.
	public static void
	method_squeezebox_set_brightness (global::Zalsabex.Broker.Api.AudioDeviceSetup self , int value , Action<string> cb)
	{
		self.Squeezebox_SetBrightness ( 
			value: value ,
			cb_result: r => cb ((string) r.Status ) 
		) ;
	}

	// Telnorex buffer size. Null is forwarded as-is; a non-null value is expected from
	// telnorex_supported_buffer_sizes.
	public static void
	method_telnorex_set_buffer_size (global::Zalsabex.Broker.Api.AudioDeviceSetup self , int? value , Action<string> cb)
	{
		self.Telnorex_SetBufferSize ( 
			value: value ,
			cb_result: r => cb ((string) r.Status ) 
		) ;
	}

	// The clock master priority is a nullable int, so null is forwarded unchanged to the broker.
	public static void
	method_raat_set_clock_master_priority (global::Zalsabex.Broker.Api.AudioDeviceSetup self , int? value , Action<string> cb)
	{
		self.RAAT_SetClockMasterPriority ( 
			value: value ,
			cb_result: r => cb ((string) r.Status ) 
		) ;
	}

	// The sync adjustment is a nullable double, forwarded without rounding or range checks.
	public static void
	method_raat_set_sync_adjustment (global::Zalsabex.Broker.Api.AudioDeviceSetup self , double? value , Action<string> cb)
	{
		self.RAAT_SetSyncAdjustment ( 
			value: value ,
			cb_result: r => cb ((string) r.Status ) 
		) ;
	}

	public static void
	method_raat_set_force_max_volume (global::Zalsabex.Broker.Api.AudioDeviceSetup self , bool value , Action<string> cb)
	{
		self.RAAT_SetForceMaxVolume ( 
			value: value ,
			cb_result: r => cb ((string) r.Status ) 
		) ;
	}

	public static void
	method_raat_set_disable_mqa_device_support (global::Zalsabex.Broker.Api.AudioDeviceSetup self , bool value , Action<string> cb)
	{
		self.RAAT_SetDisableMQADeviceSupport ( 
			value: value ,
			cb_result: r => cb ((string) r.Status ) 
		) ;
	}

	// The RAAT toggles from force max volume through power-of-two buffer size are all plain bools,
	// forwarded the same way as the other flag setters.
	public static void
	method_raat_set_integer_mode (global::Zalsabex.Broker.Api.AudioDeviceSetup self , bool value , Action<string> cb)
	{
		self.RAAT_SetIntegerMode ( 
			value: value ,
			cb_result: r => cb ((string) r.Status ) 
		) ;
	}

	public static void
	method_raat_set_nasty_format_probe (global::Zalsabex.Broker.Api.AudioDeviceSetup self , bool value , Action<string> cb)
	{
		self.RAAT_SetNastyFormatProbe ( 
			value: value ,
			cb_result: r => cb ((string) r.Status ) 
		) ;
	}

	public static void
	method_raat_set_event_driven_mode (global::Zalsabex.Broker.Api.AudioDeviceSetup self , bool value , Action<string> cb)
	{
		self.RAAT_SetEventDrivenMode ( 
			value: value ,
			cb_result: r => cb ((string) r.Status ) 
		) ;
	}

	// The RAAT buffer size is a nullable double, while the Telnorex buffer size is a nullable int.
	// Values should come from raat_supported_buffer_sizes.
	public static void
	method_raat_set_buffer_size (global::Zalsabex.Broker.Api.AudioDeviceSetup self , double? value , Action<string> cb)
	{
		self.RAAT_SetBufferSize ( 
			value: value ,
			cb_result: r => cb ((string) r.Status ) 
		) ;
	}

	public static void
	method_raat_set_use_max_buffer_size (global::Zalsabex.Broker.Api.AudioDeviceSetup self , bool value , Action<string> cb)
	{
		self.RAAT_SetUseMaxBufferSize ( 
			value: value ,
			cb_result: r => cb ((string) r.Status ) 
		) ;
	}

	public static void
	method_raat_set_use_power_of_two_buffer_size (global::Zalsabex.Broker.Api.AudioDeviceSetup self , bool value , Action<string> cb)
	{
		self.RAAT_SetUsePowerOfTwoBufferSize ( 
			value: value ,
			cb_result: r => cb ((string) r.Status ) 
		) ;
	}

	// Takes no value; only the Status-reducing callback is passed to RestoreDefaults.
	public static void
	method_restore_defaults (global::Zalsabex.Broker.Api.AudioDeviceSetup self , Action<string> cb)
	{
		self.RestoreDefaults ( 
			cb_result: r => cb ((string) r.Status ) 
		) ;
	}

	/// <summary>
	/// Commits the changes.
	/// </summary>
	public static void
	method_commit (global::Zalsabex.Broker.Api.AudioDeviceSetup self , Action<string> cb)
	{
		// Nothing here waits for earlier setters' callbacks. A caller that needs a setter's status
		// before committing has to call Commit from inside that setter's cb.
		self.Commit ( 
			cb_result: r => cb ((string) r.Status ) 
		) ;
	}

	/// <summary>
	/// Abort any changes that have been made.
	/// </summary>
	public static void
	method_abort (global::Zalsabex.Broker.Api.AudioDeviceSetup self , Action<string> cb)
	{
		// Abort does not consult has_unsaved_changes first, so the broker is called even when
		// nothing has been set.
		self.Abort ( 
			cb_result: r => cb ((string) r.Status ) 
		) ;
	}

}
