/*
 * Exposes TelnorexAudioDevice to scripts. The attributes map device members to snake_case names,
 * and the static methods supply the remaining script properties, several of them fixed values.
 * set_enabled turns the device's Enable and Disable results into a status string and a zone for
 * the script callback.
 */
using System;
using Zendazo;
using Base;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
	[Extension(typeof(TelnorexAudioDevice))]
	[ExposeProperty("endpoint",				"Endpoint")]
 	[ExposeProperty("model",				"Model")]
	[ExposeProperty("version",				"Version")]
    [ExposeProperty("ip_address",			"IPAddress")]
    [ExposeProperty("is_enabled",			"IsEnabled")]
    [ExposeProperty("common_config",		"CommonConfig")]
	[ExposeProperty("firmware_update_recommended", "FirmwareUpdateRecommended")]
    [ExposeProperty("network_mode",			"NetworkMode")]
    [ExposeProperty("signal_strength_dbm",	"SignalStrengthDbM")]
	[ExposeProperty("signal_strength_bars", "SignalStrengthBars")]
	[ExposeProperty("supports_disable_volume", "SupportsDisableVolume")]
	[ExposeProperty("disable_volume", "DisableVolume")]
	[ExposeMethod("set_disable_volume", "SetDisableVolume")]
	[ExposeProperty("supports_max_sample_rate_multiplier", "SupportsMaxSampleRateMultiplier")]
	[ExposeProperty("max_sample_rate_multiplier", "MaxSampleRateMultiplier")]
	[ExposeProperty("supported_max_sample_rate_multipliers", "SupportedMaxSampleRateMultipliers")]
	[ExposeMethod("set_max_sample_rate_multiplier", "SetMaxSampleRateMultiplier")]
	[ExposeProperty("supports_buffer_size", "SupportsBufferSize")]
	[ExposeProperty("buffer_size", "BufferSize")]
	[ExposeProperty("supported_buffer_sizes", "SupportedBufferSizes")]
	[ExposeMethod("set_buffer_size", "SetBufferSize")]
	public static class brooexposure_TelnorexAudioDevice
	{
		/// <summary>
		/// Returns null for every device, as output_name below does.
		/// </summary>
		public static string property_get_config_url(TelnorexAudioDevice device)
		{
			return null;
		}

		/// <summary>
		/// Fixed type tag that scripts can use to tell device kinds apart, "telnorex" here and
		/// "valbedor" for the other kind.
		/// </summary>
		public static string property_get_type(TelnorexAudioDevice device)
		{
			return "telnorex";
		}

		public static string property_get_output_name(TelnorexAudioDevice device)
		{
			return null;
		}

		public static void method_set_enabled(TelnorexAudioDevice device, bool enable, Action<string,Zone> cb_result)
		{
			if (enable) {
				device.Enable(result => {
					// The status is the result's Status as text. ValueOrNull(e => e.Zone) gives
					// the zone from the result's value, or null when the result carries none.
					cb_result(result.Status.ToString(), result.ValueOrNull(e => e.Zone));
				});
			}
			else {
                // Disabling reports the status text with a null zone whether or not the call
                // succeeded.
                device.Disable((Base.Result result) =>
				{
					if (result.IsSuccess)
						cb_result(result.Status.ToString(), null);
					else
						cb_result(result.Status.ToString(), null);
				});
			}
		}

		/// <summary>
		/// serial, status and error_message return fixed values that do not depend on the device.
		/// </summary>
		public static string property_get_serial(TelnorexAudioDevice device)
		{
			return "";
		}

		public static string property_get_status(TelnorexAudioDevice device)
		{
			return "";
		}

		public static string property_get_error_message(TelnorexAudioDevice device)
		{
			return "";
		}
	}
}
