/*
 * Reports device lifecycle analytics events through the shared event manager and suppresses
 * repeats by keeping one last-state string per device, keyed by the endpoint id's string form.
 * Each Notify method reads that state and returns early when the event would repeat it. Otherwise
 * it reports one event carrying the property map from AudioDeviceProperties, then records the new
 * state. The state is written only after Report returns, so if Report throws, the old state stays
 * and the next call reports again.
 */
using System;
using System.Collections.Generic;

namespace Eldelin.Broker.Transport
{
	/// <summary>
	/// Helper class for managing analytic event reporting
	/// for an audio device.
	///
	/// Last state for each device is stored in the EventManager so that
	/// duplicate events are suppressed.
	///
	/// The following event types are reported
	///  - <code>core.transport.endpoint_discovered</code>, when a device is seen for the first time
	///  - <code>core.transport.endpoint_enabled</code>, when a device is enabled
	///  - <code>core.transport.endpoint_disabled</code>, when a device is disabled by the user
	/// </summary>
	public static class AnalyticsHelper
	{
		/// <summary>
		/// Builds a flat property map for one device. Autodetect fields go under endpoint_raw_* and
		/// the bridged link under endpoint_bridged_raw_*; null fields are left out, so consumers
		/// see a missing key rather than a null value. Catalog fields are added only for exact
		/// product matches.
		/// </summary>
		static Dictionary<string, Zalsabex.Analytics.PropertyValue> AudioDeviceProperties(IAudioDevice device)
		{
			var p = new Dictionary<string, Zalsabex.Analytics.PropertyValue>();
			p["endpoint_id"] = device.EndpointId.ToString();
			p["endpoint_type"] = device.ToAnalyticsString();
			if (device.AutodetectData != null)
			{
                if (device.AutodetectData.Type.ToString().ToLowerInvariant() != null) {
                    p["endpoint_raw_type"] = device.AutodetectData.Type.ToString().ToLowerInvariant();
                }
                if (device.AutodetectData.Vendor != null) {
                    p["endpoint_raw_vendor"] = device.AutodetectData.Vendor;
                }
                if (device.AutodetectData.Model != null) {
                    p["endpoint_raw_model"] = device.AutodetectData.Model;
                }
                if (device.AutodetectData.DescriptiveName != null) {
                    p["endpoint_raw_descriptive_name"] = device.AutodetectData.DescriptiveName;
                }
                if (device.AutodetectData.UsbId != null) {
                    p["endpoint_raw_usb_id"] = device.AutodetectData.UsbId;
                }
                if (device.AutodetectData.AsioDriverId != null) {
                    p["endpoint_raw_asio_driver_id"] = device.AutodetectData.AsioDriverId;
                }
                // Only the first bridged link is followed; anything chained beyond Next is not
                // reported.
                if (device.AutodetectData.Next != null) {
                    if (device.AutodetectData.Next.Type.ToString().ToLowerInvariant() != null) {
                        p["endpoint_bridged_raw_type"] = device.AutodetectData.Next.Type.ToString().ToLowerInvariant();
                    }
                    if (device.AutodetectData.Next.Vendor != null) {
                        p["endpoint_bridged_raw_vendor"] = device.AutodetectData.Next.Vendor;
                    }
                    if (device.AutodetectData.Next.Model != null) {
                        p["endpoint_bridged_raw_model"] = device.AutodetectData.Next.Model;
                    }
                    if (device.AutodetectData.Next.DescriptiveName != null) {
                        p["endpoint_bridged_raw_descriptive_name"] = device.AutodetectData.Next.DescriptiveName;
                    }
                    if (device.AutodetectData.Next.UsbId != null) {
                        p["endpoint_bridged_raw_usb_id"] = device.AutodetectData.Next.UsbId;
                    }
                    if (device.AutodetectData.Next.AsioDriverId != null) {
                        p["endpoint_bridged_raw_asio_driver_id"] = device.AutodetectData.Next.AsioDriverId;
                    }
                }
			}
            // Casts to the concrete API device to read the product-match state and the matched
            // products.
            var x = device as Eldelin.Broker.Api.AudioDevice;
            // Any state other than exactly "exact_match" drops the product, so none of the
            // endpoint_vendor/model/ready/tested keys are written for that side.
            var product = x.ProductState == "exact_match" ? x.Product : null;
            var bridged_product = x.BridgedProductState == "exact_match" ? x.BridgedProduct : null;
			if (product != null)
			{
				p["endpoint_vendor"] = product.Vendor.Name;
				p["endpoint_model"] = product.ModelName;
				p["endpoint_is_zalsabex_ready"] = product.IsZalsabexReady;
				p["endpoint_is_zalsabex_tested"] = product.IsZalsabexTested;
			}
			if (bridged_product != null)
			{
				p["endpoint_bridged_vendor"] = bridged_product.Vendor.Name;
				p["endpoint_bridged_model"] = bridged_product.ModelName;
				p["endpoint_bridged_is_zalsabex_ready"] = bridged_product.IsZalsabexReady;
				p["endpoint_bridged_is_zalsabex_tested"] = bridged_product.IsZalsabexTested;
			}
			return p;
		}

		/// <summary>
		/// Returns null when nothing was recorded for this endpoint; the Notify methods read null
		/// as "never reported".
		/// </summary>
		static string GetLastState(IAudioDevice device)
		{
			string state;
			if (Zalsabex.Analytics.EventManager.Instance.TryGetLocalState(device.EndpointId.ToString(), out state))
			{
				return state;
			}
			return null;
		}

		static void SetLastState(IAudioDevice device, string state)
		{
			Zalsabex.Analytics.EventManager.Instance.SetLocalState(device.EndpointId.ToString(), state);
		}

		/// <summary>
		/// Fires only when no state exists at all, so a device already recorded as "enabled" or
		/// "disabled" never reports discovered again.
		/// </summary>
		public static void NotifyDiscovered(IAudioDevice device)
		{
			if (GetLastState(device) != null)
			{
				return;
			}
			Zalsabex.Analytics.EventManager.Instance.Report(new[] { new Zalsabex.Analytics.Event
			{
				Type = "core.transport.endpoint_discovered",
				Properties = AudioDeviceProperties(device),
			} });
			// Recorded only after a successful report, so a discovery is sent at most once per
			// endpoint id.
			SetLastState(device, "discovered");
		}

		/// <summary>
		/// Suppresses only a repeat of "enabled". For example, the state sequence discovered,
		/// enabled, enabled, disabled, enabled reports four events and skips the second enable.
		/// </summary>
		public static void NotifyEnabled(IAudioDevice device)
		{
            if (GetLastState(device) == "enabled") {
                return;
            }
			Zalsabex.Analytics.EventManager.Instance.Report(new[] { new Zalsabex.Analytics.Event
			{
				Type = "core.transport.endpoint_enabled",
				Properties = AudioDeviceProperties(device),
			} });
			SetLastState(device, "enabled");
		}

		public static void NotifyDisabled(IAudioDevice device)
		{
            // A device the user still has enabled is ignored without touching the stored state, so
            // this method only reports user-disabled devices.
            if (device.IsUserEnabled) {
                return;
            }
            if (GetLastState(device) == "disabled") {
                return;
            }
			Zalsabex.Analytics.EventManager.Instance.Report(new[] { new Zalsabex.Analytics.Event
			{
				Type = "core.transport.endpoint_disabled",
				Properties = AudioDeviceProperties(device),
			} });
			SetLastState(device, "disabled");
		}

		/// <summary>
		/// Reports nothing and leaves the stored state as it is, so a device that later reappears
		/// is not reported as discovered again.
		/// </summary>
		public static void NotifyLost(IAudioDevice device)
		{
		}
	}
}
