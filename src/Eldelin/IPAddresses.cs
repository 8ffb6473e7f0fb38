using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Eldelin
{
    /// <summary>
    /// The host's own IPv4 addresses and subnets, read from the interfaces that are up.
    /// </summary>
    public static class IPAddresses
    {
        /// <summary>Every IPv4 address of the interfaces that are up, loopback included.</summary>
        public static IPAddress[] GetAll()
        {
            return GetSubNets().Select(x => x.Item1).ToArray();
        }

        /// <summary>(address, netmask) of each IPv4 address of the interfaces that are up.</summary>
        public static Tuple<IPAddress, IPAddress>[] GetSubNets()
        {
            var ret = new List<Tuple<IPAddress, IPAddress>>();
            foreach (var iface in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (iface.OperationalStatus != OperationalStatus.Up && iface.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    continue;
                foreach (var ua in iface.GetIPProperties().UnicastAddresses)
                {
                    if (ua.Address.AddressFamily != AddressFamily.InterNetwork)
                        continue;
                    var mask = ua.IPv4Mask;
                    if (mask == null || mask.Equals(IPAddress.Any))
                        mask = PrefixToMask(ua.PrefixLength);
                    ret.Add(Tuple.Create(ua.Address, mask));
                }
            }
            return ret.ToArray();
        }

        static IPAddress PrefixToMask(int prefix)
        {
            uint m = prefix <= 0 ? 0 : prefix >= 32 ? uint.MaxValue : uint.MaxValue << (32 - prefix);
            return new IPAddress(new[] { (byte)(m >> 24), (byte)(m >> 16), (byte)(m >> 8), (byte)m });
        }

        /// <summary>The addresses in the host's ARP table, from the platform's ARP table.</summary>
        public static IPAddress[] GetArpIPs()
        {
            return Zalsabex.NetworkAccess.ArpTable.GetArpIPs();
        }

        /// <summary>
        /// Finds this host's address on the network that holds <paramref name="remote"/>: the
        /// address itself when it is one of ours, else the address of the interface whose subnet
        /// contains it. False when no interface's subnet holds it.
        /// </summary>
        public static bool TryGetLocalInterfaceAddress(IPAddress remote, out IPAddress local)
        {
            local = null;
            if (remote == null)
                return false;
            if (remote.IsIPv4MappedToIPv6)
                remote = remote.MapToIPv4();
            if (remote.AddressFamily != AddressFamily.InterNetwork)
                return false;

            var subnets = GetSubNets();
            foreach (var sn in subnets)
            {
                if (sn.Item1.Equals(remote))
                {
                    local = sn.Item1;
                    return true;
                }
            }

            var r = remote.GetAddressBytes();
            foreach (var sn in subnets)
            {
                var a = sn.Item1.GetAddressBytes();
                var m = sn.Item2.GetAddressBytes();
                var same = true;
                for (var i = 0; i < 4 && same; i++)
                    same = (a[i] & m[i]) == (r[i] & m[i]);
                if (same)
                {
                    local = sn.Item1;
                    return true;
                }
            }
            return false;
        }
    }
}
