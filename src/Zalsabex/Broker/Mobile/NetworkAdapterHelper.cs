/*
 * Reads gateway addresses and the hardware address from a network adapter, returning an empty
 * sequence or null respectively when the adapter is null.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using Base;
using Zalsabex.Logging;

namespace Zalsabex.Broker.Mobile
{
    internal static class NetworkAdapterHelper
    {
        public static IEnumerable<IPAddress> GetGatewayAddresses(NetworkInterface adapter) {
            return adapter?.GetIPProperties().GatewayAddresses.Select(x => x.Address) ?? Enumerable.Empty<IPAddress>();
        }

        public static PhysicalAddress GetPhysicalAddress(NetworkInterface adapter) {
            return adapter?.GetPhysicalAddress();
        }
    }
}
