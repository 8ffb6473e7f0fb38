using Zalsabex.Broker.Remoting;
using Base;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// Connection status of the Tailscale client.
    /// </summary>
    public enum TailscaleStatus
    {
        /// <summary>
        /// Status could not be determined.
        /// </summary>
        Unknown,
        // Tailscale is on the network (and online)
        Ok,
        // You haven't logged into the Tailscale client
        NeedsLogin,
        // You are logged in but not on the network
        Down,
        // You are logged  into the Tailscale client but reports "Unhealthy" status
        Unhealthy,
    }
}
