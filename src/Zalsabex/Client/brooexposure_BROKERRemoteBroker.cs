/*
 * Adds derived RemoteBroker values that scripts read beside the members the attributes map
 * directly: the last-seen time in local time, whether the broker is connected, and whether it
 * counts as hidden.
 */
using Base;
using Zendazo;
using Zalsabex.Broker.Api;
using Zalsabex.Client;

namespace Zalsabex.Client
{
    [Extension(typeof(RemoteBroker))]
    [ExposeProperty("name", nameof(RemoteBroker.Name))]
    [ExposeProperty("device_type", nameof(RemoteBroker.DeviceType))]
    [ExposeProperty("device_class", nameof(RemoteBroker.DeviceClass))]
    [ExposeProperty("connection_status", nameof(RemoteBroker.ConnectionStatus))]
    [ExposeProperty("protocol_version", nameof(RemoteBroker.ProtocolVersion))]
    [ExposeProperty("protocol_hash", nameof(RemoteBroker.ProtocolHash))]
    [ExposeProperty("ip_address", nameof(RemoteBroker.IPAddress))]
    [ExposeProperty("os_version", nameof(RemoteBroker.OSVersion))]
    [ExposeProperty("display_version", nameof(RemoteBroker.DisplayVersion))]
    [ExposeProperty("broker_id", nameof(RemoteBroker.BrokerId))]
    [ExposeProperty("broker", nameof(RemoteBroker.Broker))]
    [ExposeProperty("updates", nameof(RemoteBroker.Updates))]
    [ExposeProperty("is_internet_discovery", nameof(RemoteBroker.IsInternetDiscovery))]
    [ExposeProperty("invalid_version_reason", nameof(RemoteBroker.InvalidVersionReason))]
    [ExposeProperty("branch_name", nameof(RemoteBroker.BranchName))]
    [ExposeProperty("is_resuming_connection", nameof(RemoteBroker.IsResumingConnection))]
    [ExposeMethod("disable_resume_on_next_disconnect", nameof(RemoteBroker.DisableResumeOnNextDisconnect))]
    public static class brooexposure_BROKERRemoteBroker
    {
        /// <summary>
        /// Converts LastSeen with ToLocalTime before wrapping it in a NullDateTime.
        /// </summary>
        public static NullDateTime property_get_last_seen(RemoteBroker rb)
        {
            return new NullDateTime(rb.LastSeen.ToLocalTime());
        }


        /// <summary>
        /// Only brokers found through internet discovery can be hidden, and only while they are not
        /// connected, have an invalid version or failed to connect. A broker found any other way is
        /// never hidden, whatever its status, and any other status, such as Connected, keeps an
        /// internet broker visible.
        /// </summary>
        public static bool property_get_is_hidden(RemoteBroker rb)
        {
            if (!rb.IsInternetDiscovery)
                return false;

            if (rb.ConnectionStatus == ConnectionStatus.NotConnected ||
                rb.ConnectionStatus == ConnectionStatus.InvalidVersion ||
                rb.ConnectionStatus == ConnectionStatus.ConnectionFailed
                )
                return true;

            return false;
        }

        public static bool property_get_is_connected(RemoteBroker rb)
        {
            return rb.ConnectionStatus == ConnectionStatus.Connected;
        }
    }
}
