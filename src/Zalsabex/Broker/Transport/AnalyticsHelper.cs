/*
 * Turns audio endpoint lifecycle changes into analytics events, each carrying properties built
 * from the device's detected data and its matched product. The public Notify methods read a
 * per-endpoint state string kept in EventManager's local state, keyed by the endpoint id. They
 * report an event only when that stored state differs from the one they would set, then record the
 * new state. Repeated calls for the same transition therefore report only once.
 */
using Zalsabex.Analytics;
using Zalsabex.Broker.Api;

namespace Zalsabex.Broker.Transport
{
    public static class AnalyticsHelper
    {
        /// <summary>
        /// Collects properties in three layers: the id and type string always, raw autodetect
        /// fields when detection data exists, and catalogue product fields only when the product
        /// lookup matched exactly. An optional string is added only when it is non-null, because
        /// the `is string` pattern fails on null, so a missing key means unknown rather than empty.
        /// </summary>
        private static Dictionary<string, PropertyValue> AudioDeviceProperties(IAudioDevice device)
        {
            Dictionary<string, PropertyValue> properties = new();

            properties["endpoint_id"] = device.EndpointId.ToString();
            properties["endpoint_type"] = device.ToAnalyticsString();

            if (device.AutodetectData != null)
            {
                // The detected type is lower-cased before it is reported.
                if (device.AutodetectData.Type.ToString().ToLowerInvariant() is string type)
                { properties["endpoint_raw_type"] = type; }

                if (device.AutodetectData.Vendor is string vendor)
                { properties["endpoint_raw_vendor"] = vendor; }

                if (device.AutodetectData.Model is string model)
                { properties["endpoint_raw_model"] = model; }

                if (device.AutodetectData.DescriptiveName is string descriptive_name)
                { properties["endpoint_raw_descriptive_name"] = descriptive_name; }

                if (device.AutodetectData.UsbId is string usb_id)
                { properties["endpoint_raw_usb_id"] = usb_id; }

                if (device.AutodetectData.AsioDriverId is string asio_driver_id)
                { properties["endpoint_raw_asio_driver_id"] = asio_driver_id; }

                // Only one bridged level is read, under keys with the endpoint_bridged_ prefix; no
                // further Next link is followed.
                if (device.AutodetectData.Next is Zalsabex.Broker.Audio.DeviceAutodetectData next)
                {
                    if (next.Type.ToString().ToLowerInvariant() is string bridged_type)
                    { properties["endpoint_bridged_raw_type"] = bridged_type; }

                    if (next.Vendor is string bridged_vendor)
                    { properties["endpoint_bridged_raw_vendor"] = bridged_vendor; }

                    if (next.Model is string bridged_model)
                    { properties["endpoint_bridged_raw_model"] = bridged_model; }

                    if (next.DescriptiveName is string bridged_descriptive_name)
                    { properties["endpoint_bridged_raw_descriptive_name"] = bridged_descriptive_name; }

                    if (next.UsbId is string bridged_usb_id)
                    { properties["endpoint_bridged_raw_usb_id"] = bridged_usb_id; }

                    if (next.AsioDriverId is string bridged_asio_driver_id)
                    { properties["endpoint_bridged_raw_asio_driver_id"] = bridged_asio_driver_id; }
                }
            }

            // The cast and the member accesses below expect every device passed in to be an
            // AudioDevice.
            AudioDevice dev_cls = device as AudioDevice;
            // Product details are used only when the state string is exactly exact_match; any
            // other state leaves out the product and its four keys.
            Api.Product product = (dev_cls.ProductState == "exact_match") ? dev_cls.Product : null;
            Api.Product bridged_product = (dev_cls.BridgedProductState == "exact_match") ? dev_cls.BridgedProduct : null;

            if (product != null)
            {
                properties["endpoint_vendor"] = product.Vendor.Name;
                properties["endpoint_model"] = product.ModelName;
                properties["endpoint_is_zalsabex_ready"] = product.IsZalsabexReady;
                properties["endpoint_is_zalsabex_tested"] = product.IsZalsabexTested;
            }

            if (bridged_product != null)
            {
                properties["endpoint_bridged_vendor"] = bridged_product.Vendor.Name;
                properties["endpoint_bridged_model"] = bridged_product.ModelName;
                properties["endpoint_bridged_is_zalsabex_ready"] = bridged_product.IsZalsabexReady;
                properties["endpoint_bridged_is_zalsabex_tested"] = bridged_product.IsZalsabexTested;
            }

            return properties;
        }

        private static string GetLastState(IAudioDevice device)
        {
            // The key is the endpoint id as a string; null means no transition has been recorded
            // for this endpoint yet.
            if (EventManager.Instance.TryGetLocalState(device.EndpointId.ToString(), out string state))
            {
                return state;
            }
            return null;
        }

        private static void SetLastState(IAudioDevice device, string state)
        {
            EventManager.Instance.SetLocalState(device.EndpointId.ToString(), state);
        }

        /// <summary>
        /// Reports discovery only when no state at all is stored, so an endpoint already
        /// discovered, enabled or disabled is never reported as discovered again.
        /// </summary>
        public static void NotifyDiscovered(IAudioDevice device)
        {
            if (GetLastState(device) != null)
            {
                return;
            }
            EventManager.Instance.Report(new Event
            {
                Type = "core.transport.endpoint_discovered",
                Properties = AudioDeviceProperties(device),
            });
            SetLastState(device, "discovered");
        }

        /// <summary>
        /// Reports whenever the last state is anything but enabled, including no state, so an
        /// enabled event can arrive without a preceding discovered one.
        /// </summary>
        public static void NotifyEnabled(IAudioDevice device)
        {
            if (GetLastState(device) == "enabled")
            {
                return;
            }
            EventManager.Instance.Report(new Event
            {
                Type = "core.transport.endpoint_enabled",
                Properties = AudioDeviceProperties(device),
            });
            SetLastState(device, "enabled");
        }

        public static void NotifyDisabled(IAudioDevice device)
        {
            // A device the user still has enabled is not reported as disabled, and its stored
            // state is left unchanged.
            if (device.IsUserEnabled)
            {
                return;
            }

            if (GetLastState(device) == "disabled")
            {
                return;
            }
            EventManager.Instance.Report(new Event
            {
                Type = "core.transport.endpoint_disabled",
                Properties = AudioDeviceProperties(device),
            });
            SetLastState(device, "disabled");
        }

        public static void NotifyLost(IAudioDevice device)
        {
            //no-op for now.
        }
    }
}
