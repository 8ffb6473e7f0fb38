/*
 * Exposes ValbedorAudioDevice to scripts in the same way as the Telnorex class. Here version and
 * is_enabled are computed: the version combines two device fields, and enabled means the device is
 * paired with the broker this client currently holds.
 */
using System;
using Zendazo;
using Base;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
	[Extension(typeof(ValbedorAudioDevice))]
	[ExposeProperty("endpoint",				"Endpoint")]
 	[ExposeProperty("model",				"Model")]
    [ExposeProperty("serial",				"Serial")]
    [ExposeProperty("ip_address",			"IPAddress")]
    [ExposeProperty("common_config",		"CommonConfig")]
	[ExposeProperty("supports_disable_volume", "SupportsDisableVolume")]
	[ExposeProperty("disable_volume", "DisableVolume")]
	[ExposeMethod("set_disable_volume", "SetDisableVolume")]
	[ExposeProperty("supports_resync_delay", "SupportsResyncDelay")]
	[ExposeProperty("resync_delay", "ResyncDelay")]
	[ExposeMethod("set_resync_delay", "SetResyncDelay")]
	public static class brooexposure_ValbedorAudioDevice
	{
		public static string property_get_config_url(ValbedorAudioDevice device)
		{
			return null;
		}

		public static string property_get_type(ValbedorAudioDevice device)
		{
			return "valbedor";
		}

		public static string property_get_output_name(ValbedorAudioDevice device)
		{
			return null;
		}

		public static string property_get_version(ValbedorAudioDevice device)
		{
			// Puts the display version first and the update version in parentheses, so "2.1" and
			// "345" give "2.1 (345)".
			return device.DisplayVersion + " ("+device.UpdateVersion+")";
		}

		public static bool property_get_is_enabled(ValbedorAudioDevice device)
		{
			// With no current broker, no device counts as enabled. A device paired with a
			// different broker id also reports false.
			if (RootBase.Instance.Broker == null)
				return false;
			return (device.IsPaired && device.PairedBrokerId == RootBase.Instance.Broker.BrokerId);
		}

		/// <summary>
		/// Enabling pairs the device with the broker and disabling unpairs it; the callback has the
		/// same (status, zone) shape as the Telnorex one.
		/// </summary>
		public static void method_set_enabled(ValbedorAudioDevice device, bool enable, Action<string,Zone> cb_result)
		{
			if (enable) {
				device.Pair(result => {
					// The zone is taken from the pairing result's value and is null when that
					// value is absent.
					cb_result(result.Status.ToString(), result.ValueOrNull(e => e.Zone));
				});
			}
			else {
				// Unpairing reports the status with a null zone in both outcomes.
				device.Unpair((Result result) =>
				{
					if (result.IsSuccess)
						cb_result(result.Status.ToString(), null);
					else
						cb_result(result.Status.ToString(), null);
				});
			}
		}

		/// <summary>
		/// status and error_message return fixed values that do not depend on the device.
		/// </summary>
		public static string property_get_status(ValbedorAudioDevice device)
		{
			return "";
		}

		public static string property_get_error_message(ValbedorAudioDevice device)
		{
			return "";
		}
	}
}
