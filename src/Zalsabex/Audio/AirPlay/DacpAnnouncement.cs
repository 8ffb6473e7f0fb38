/*
 * Builds the two DNS response packets used to answer DACP queries and picks the local address a
 * querier can reach. ListPacket answers a query on the service type with one pointer record per
 * server id. ServicePacket answers a query on one service instance with its TXT and SRV records
 * plus an address record for this host. TryLocalAddressFor supplies that address by matching the
 * querier against the host's subnets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Zalsabex.Audio.Mdns;

namespace Zalsabex.Audio.AirPlay
{
    /// <summary>Packet body and local-subnet selection for the DACP
    /// announcement, kept free of sockets.</summary>
    internal static class DacpAnnouncement
    {
        // TTL for the PTR/SRV/TXT/A records, seconds.
        private const int Ttl = 4500;

        // The local address that should answer, seen from the receiver's own
        // subnet. A loopback receiver is its own source.
        internal static bool TryLocalAddressFor(
            IPAddress receiver,
            IEnumerable<(IPAddress address, IPAddress netmask)> subnets,
            out IPAddress local)
        {
            // Loopback is only a starting value, and a false return leaves it in place.
            local = IPAddress.Loopback;
            if (IPAddress.IsLoopback(receiver))
            {
                local = receiver;
                return true;
            }
            var subnet_list = subnets.ToList();
            // A querier that uses one of this host's own addresses gets that address back.
            if (subnet_list.Any(s => s.address.Equals(receiver)))
            {
                local = receiver;
                return true;
            }
            foreach (var subnet in subnet_list)
            {
                var iface = subnet.address;
                var mask = subnet.netmask;
                if (!OnNetwork(receiver, iface, mask))
                {
                    continue;
                }
                local = iface;
                return true;
            }
            return false;
        }

        private static bool OnNetwork(IPAddress address, IPAddress iface, IPAddress netmask)
        {
            var a = address.GetAddressBytes();
            var i = iface.GetAddressBytes();
            var m = netmask.GetAddressBytes();
            // An IPv4 address never matches an IPv6 interface, and neither matches through a mask
            // of another size.
            if (a.Length != i.Length || m.Length != i.Length)
            {
                return false;
            }
            for (int k = 0; k < a.Length; k++)
            {
                if ((a[k] & m[k]) != (i[k] & m[k]))
                {
                    return false;
                }
            }
            return true;
        }

        private static string ServiceName(string dacpId)
        {
            return "iTunes_Ctrl_" + dacpId + "._dacp._tcp.local";
        }

        internal static byte[] ServicePacket(int queryId, string dacpId, int port, string host, IPAddress address)
        {
            using (var s = new MemoryStream())
            {
                // Header: id, flags, then counts of 0 questions, 2 answers, 0 authority and 1
                // additional record. These counts match the TXT and SRV answers and the trailing
                // address record.
                s.WriteDNSShort((short)queryId);
                s.WriteDNSShort(unchecked((short)0x8400));
                s.WriteDNSShort(0);
                s.WriteDNSShort(2);
                s.WriteDNSShort(0);
                s.WriteDNSShort(1);

                var txt_svc = ServiceName(dacpId);
                s.WriteDNSName(txt_svc);
                s.WriteDNSShort((short)16);
                s.WriteDNSShort(1);
                s.WriteDNSLong(Ttl);

                // TXT data is built separately first so its byte length can be written in front of
                // it.
                using (var data = new MemoryStream())
                {
                    data.WriteDNSTXT("txtvers=1");
                    data.WriteDNSTXT("Ver=131077");
                    data.WriteDNSTXT("DbId=63B5E5C0C201542E");
                    data.WriteDNSTXT("OSsi=0x1F5");
                    var b = data.ToArray();
                    s.WriteDNSShort((short)b.Length);
                    s.Write(b, 0, b.Length);
                }

                s.WriteDNSName(txt_svc);
                s.WriteDNSShort((short)0x21);
                s.WriteDNSShort(1);
                s.WriteDNSLong(Ttl);
                // Data length is the six bytes of priority, weight and port plus the target name,
                // which takes host.Length + 2 bytes in uncompressed DNS label form.
                s.WriteDNSShort((short)(host.Length + 8));
                s.WriteDNSShort(0);
                s.WriteDNSShort(0);
                s.WriteDNSShort((short)port);
                s.WriteDNSName(host);
                // Additional A record for the SRV target: type 1, class 1, and four bytes of IPv4
                // address.
                s.WriteDNSName(host);
                s.WriteDNSShort(1);
                s.WriteDNSShort(1);
                s.WriteDNSLong(Ttl);
                s.WriteDNSShort(4);
                s.Write(address.GetAddressBytes(), 0, 4);

                return s.ToArray();
            }
        }

        internal static byte[] ListPacket(int queryId, IReadOnlyList<string> dacpIds)
        {
            using (var s = new MemoryStream())
            {
                s.WriteDNSShort((short)queryId);
                s.WriteDNSShort(unchecked((short)0x8400));
                s.WriteDNSShort(0);
                // One PTR answer per id, with no questions or other records; an empty list gives a
                // header with zero answers.
                s.WriteDNSShort((short)dacpIds.Count);
                s.WriteDNSShort(0);
                s.WriteDNSShort(0);

                foreach (var dacpId in dacpIds)
                {
                    s.WriteDNSName("_dacp._tcp.local");
                    s.WriteDNSShort((short)0x0C);
                    s.WriteDNSShort(1);
                    s.WriteDNSLong(Ttl);
                    // The instance name goes into its own stream first so its encoded length can
                    // be written in front of it.
                    using (var inner = new MemoryStream())
                    {
                        inner.WriteDNSName(ServiceName(dacpId));
                        var b = inner.ToArray();
                        s.WriteDNSShort((short)b.Length);
                        s.Write(b, 0, b.Length);
                    }
                }

                return s.ToArray();
            }
        }
    }
}
