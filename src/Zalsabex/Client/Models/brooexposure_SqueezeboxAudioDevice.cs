/*
 * Gives SqueezeboxAudioDevice, for the Zendazo layer, a set of named properties and setters
 * through attributes that map snake_case names to the device's own members. The static
 * property_get_* methods supply the remaining fields. Apart from serial, which comes from the MAC
 * address, they return fixed values: a type tag, null or an empty string. method_set_enabled
 * forwards to Enable or Disable and reports the result's Status, converted with ToString, together
 * with a zone.
 */
using QuameRio;

namespace Zalsabex.Client.Models;

using System;
using Base;
using static ServiceManager;
using Zalsabex.Broker.Api;

/// <summary>
/// A Squeezebox AudioDevice.
/// </summary>
[Zendazo.Extension(typeof(global::Zalsabex.Broker.Api.SqueezeboxAudioDevice))]
[Zendazo.ExposeProperty("endpoint", "Endpoint")]
[Zendazo.ExposeProperty("model", "Model")]
[Zendazo.ExposeProperty("max_sample_rate", "MaxSampleRate")]
[Zendazo.ExposeProperty("ip_address", "IPAddress")]
[Zendazo.ExposeProperty("is_enabled", "IsEnabled")]
[Zendazo.ExposeProperty("common_config", "CommonConfig")]
[Zendazo.ExposeProperty("supports_nowplaying_display", "SupportsNowPlayingDisplay")]
[Zendazo.ExposeProperty("supported_nowplaying_display_values", "SupportedNowPlayingDisplayValues")]
[Zendazo.ExposeProperty("nowplaying_display", "NowPlayingDisplay")]
[Zendazo.ExposeMethod("set_nowplaying_display", "SetNowPlayingDisplay")]
[Zendazo.ExposeProperty("supports_nowplaying_display2", "SupportsNowPlayingDisplay2")]
[Zendazo.ExposeProperty("supported_nowplaying_display2_values", "SupportedNowPlayingDisplay2Values")]
[Zendazo.ExposeProperty("nowplaying_display2", "NowPlayingDisplay2")]
[Zendazo.ExposeMethod("set_nowplaying_display2", "SetNowPlayingDisplay2")]
[Zendazo.ExposeProperty("supports_inactive_display", "SupportsInactiveDisplay")]
[Zendazo.ExposeProperty("supported_inactive_display_values", "SupportedInactiveDisplayValues")]
[Zendazo.ExposeProperty("inactive_display", "InactiveDisplay")]
[Zendazo.ExposeMethod("set_inactive_display", "SetInactiveDisplay")]
[Zendazo.ExposeProperty("supports_timezone", "SupportsTimeZone")]
[Zendazo.ExposeProperty("supported_timezone_values", "SupportedTimeZoneValues")]
[Zendazo.ExposeProperty("timezone", "TimeZone")]
[Zendazo.ExposeMethod("set_timezone", "SetTimeZone")]
[Zendazo.ExposeProperty("supports_use_24hour_clock", "SupportsUse24HourClock")]
[Zendazo.ExposeProperty("use_24hour_clock", "Use24HourClock")]
[Zendazo.ExposeMethod("set_use_24hour_clock", "SetUse24HourClock")]
[Zendazo.ExposeProperty("supports_use_flac_compression", "SupportsUseFlacCompression")]
[Zendazo.ExposeProperty("use_flac_compression", "UseFlacCompression")]
[Zendazo.ExposeMethod("set_use_flac_compression", "SetUseFlacCompression")]
[Zendazo.ExposeProperty("supports_max_sample_rate_multiplier", "SupportsMaxSampleRateMultiplier")]
[Zendazo.ExposeMethod("set_max_sample_rate_multiplier", "SetMaxSampleRateMultiplier")]
[Zendazo.ExposeProperty("max_sample_rate_multiplier", "MaxSampleRateMultiplier")]
[Zendazo.ExposeProperty("supports_dsd_strategy", "SupportsDsdStrategy")]
[Zendazo.ExposeProperty("dsd_strategy", "DsdStrategy")]
[Zendazo.ExposeProperty("supported_dsd_strategies", "SupportedDsdStrategies")]
[Zendazo.ExposeMethod("set_dsd_strategy", "SetDsdStrategy")]
[Zendazo.ExposeProperty("supports_disable_volume", "SupportsDisableVolume")]
[Zendazo.ExposeProperty("disable_volume", "DisableVolume")]
[Zendazo.ExposeMethod("set_disable_volume", "SetDisableVolume")]
[Zendazo.ExposeProperty("supports_resync_delay", "SupportsResyncDelay")]
[Zendazo.ExposeProperty("resync_delay", "ResyncDelay")]
[Zendazo.ExposeMethod("set_resync_delay", "SetResyncDelay")]
[Zendazo.ExposeProperty("supports_brightness", "SupportsBrightness")]
[Zendazo.ExposeProperty("brightness", "Brightness")]
[Zendazo.ExposeMethod("set_brightness", "SetBrightness")]
public static class brooexposure_SqueezeboxAudioDevice
{
	// The type tag is the constant "squeezebox" for every instance, and the device argument is not
	// read.
	public static string
	property_get_type (global::Zalsabex.Broker.Api.SqueezeboxAudioDevice device)
	{
		return "squeezebox";
	}
	
	// Output name, config URL and version all return null for this device type, so consumers must
	// handle them as absent.
	public static string
	property_get_output_name (global::Zalsabex.Broker.Api.SqueezeboxAudioDevice device)
	{
		return null;
	}
	
	// Picks Enable or Disable from the flag. Either way the caller gets the status string and a
	// zone, which the disable path always leaves null.
	public static void
	method_set_enabled (global::Zalsabex.Broker.Api.SqueezeboxAudioDevice device, bool enable , Action<string,Zalsabex.Broker.Api.Zone> cb_result)
	{
		if (enable) {
			// On enable, the result is read as holding an Endpoint, and ValueOrNull with the
			// selector e => e.Zone yields the zone passed along with the status.
			device.Enable ( cb_result: (result) => cb_result (result.Status.ToString() , ((result ) . ValueOrNull< global::Zalsabex.Broker.Api.Endpoint ,global::Zalsabex.Broker.Api.Zone >((e) => e.Zone)) ) ) ;
		} else {
			 device.Disable ( 
				cb_result: result => { 
					// Success and failure make the same call, so disabling never reports a zone.
					if (result.IsSuccess) { cb_result(result.Status.ToString(), null) ; } 
					else { cb_result(result.Status.ToString(), null); } 
					return ; 
				}
			) ;
		}
	}
	
	public static string
	property_get_config_url (global::Zalsabex.Broker.Api.SqueezeboxAudioDevice device)
	{
		return null;
	}
	
	// Serial is the device's MacAddress, returned unchanged.
	public static string
	property_get_serial (global::Zalsabex.Broker.Api.SqueezeboxAudioDevice device)
	{
		return device.MacAddress;
	}
	
	public static string
	property_get_version (global::Zalsabex.Broker.Api.SqueezeboxAudioDevice device)
	{
		return null;
	}
	
	// Status and error message return empty strings rather than null, unlike the null-returning
	// getters above.
	public static string
	property_get_status (global::Zalsabex.Broker.Api.SqueezeboxAudioDevice device)
	{
		return "";
	}
	
	public static string
	property_get_error_message (global::Zalsabex.Broker.Api.SqueezeboxAudioDevice device)
	{
		return "";
	}
}
