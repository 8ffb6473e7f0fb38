/*
 * Answers mDNS queries for the DACP remote-control service on behalf of the registered DACPServer
 * instances. MdnsDiscovery raises DACPQuery for each incoming question. The handler moves to a
 * worker thread and copies the server list under _lock. For a service-type query it builds one PTR
 * list packet; otherwise it builds a TXT/SRV/A packet for each server whose id appears in the
 * queried name. Each packet uses the local interface address that shares a subnet with the
 * querier, and it goes both to the mDNS multicast endpoint and directly back to the querier.
 * Servers join and leave the list through AddDACPServer and RemoveDACPServer, which
 * DACPServer.Start and Stop call.
 */
using Base;
using Zalsabex.Audio.Mdns;
using Zalsabex.Logging;
using Zalsabex.BitsManagement;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Zalsabex.Audio.AirPlay.Legacy
{
    public class DACPManager
    {
        private MdnsDiscovery _discovery;
        /// <summary>
        /// Registered servers. This list is touched only under _lock, and the query handler works
        /// on a copy, so building and sending packets happens outside the lock.
        /// </summary>
        private List<DACPServer> _dacp_servers = new List<DACPServer>();
        private readonly object _lock = new object();

        Logger Log = new Logger("airplay/dacp", "airplaydebug", Bits.Gate("zalsabex.broker.transport.airplay_debug"));

        public DACPManager(MdnsDiscovery discovery)
        {
            _discovery = discovery;

            _discovery.DACPQuery += ev_dacp_query;
        }

        void ev_dacp_query(Socket sock, string name, IPEndPoint ep, int query_id)
        {
            // Work is moved off the discovery callback, so packets for one query are built and
            // sent asynchronously and may interleave with those of another query.
            ThreadUtil.QueueUserWorkItem(delegate (object d)
            {
                List<DACPServer> servers = null;

                lock (_lock)
                {
                    // The copy is taken under the lock so that servers added or removed meanwhile
                    // don't disturb the loops below.
                    servers = _dacp_servers.ToList();
                }

                // Matching is case-insensitive because both the query and each server id are
                // upper-cased before comparison.
                var query = name.ToUpperInvariant();

                // A query for the bare service type lists all servers. With no servers registered,
                // the packet still goes out, carrying zero answers.
                if (query == "_DACP._TCP.LOCAL")
                {
                    var result = _MakeDACPListPacket(ep, query_id, servers);

                    if (result != null)
                    {
                        _SendDacpResponsePacket(sock, result, ep);
                    }
                }
                else
                {
                    foreach (var server in servers)
                    {
                        // This is a substring test. Any queried name that contains a server's id
                        // selects that server, such as the full instance name built in
                        // _MakeDACPResponsePacket. Every matching server answers with its own
                        // packet.
                        if (query.Contains(server.DACPId.ToUpperInvariant()))
                        {
                            var result = _MakeDACPResponsePacket(ep, query_id, server);

                            if (result != null)
                            {
                                // Query is raised only when a packet was actually built, and
                                // before that packet is sent.
                                server.OnQuery();
                                _SendDacpResponsePacket(sock, result, ep);
                            }
                        }
                    }
                }

            });
        }

        void _SendDacpResponsePacket(Socket sock, byte[] dacp_packet, IPEndPoint ep)
        {
            try
            {
                Log.WriteDebug("Sent mDNS discovery list response");

                // The same bytes go first to the multicast mDNS endpoint and then by unicast to
                // the querier. Send completions are only logged.
                sock.BeginSendTo(dacp_packet, 0, dacp_packet.Length, SocketFlags.None, _discovery.MdnsEndPoint, delegate (IAsyncResult ar)
                {
                    try
                    {
                        sock.EndSendTo(ar);
                    }
                    catch (Exception e)
                    {
                        Log.WriteDebug("UDP EndSendTo({0}) failed: {1}",
                            _discovery.MdnsEndPoint, e);
                    }
                }, null);

                sock.BeginSendTo(dacp_packet, 0, dacp_packet.Length, SocketFlags.None, ep, delegate (IAsyncResult ar)
                {
                    try
                    {
                        sock.EndSendTo(ar);
                    }
                    catch (Exception e)
                    {
                        Log.WriteDebug("UDP EndSendTo({0}) failed: {1}",
                            ep, e);
                    }
                }, null);

            }
            catch (Exception e)
            {
                Log.WriteDebug("UDP BeginSendTo({0}) failed: {1}",
                    _discovery.MdnsEndPoint, e);
            }
        }

        /// <summary>
        /// Builds the answer for one server: TXT and SRV answers for its instance name, plus an A
        /// record for this host as an additional record. A client can therefore resolve both port
        /// and address from one packet. Returns null when no local interface shares a subnet with
        /// the client.
        /// </summary>
        byte[] _MakeDACPResponsePacket(IPEndPoint clientep, int query_id, DACPServer server)
        {
            var clientaddr = clientep.Address;

            // Find the network interface that has this client on it.

            IPAddress localip;

            if (!_TryGetLocalIpForClient(clientaddr, out localip))
            {
                Log.WriteWarning("Couldn't find the network that has {0} for dacpid: {1}", clientaddr, server.DACPId);

                // Lists every local address and mask, to help diagnose why no interface matched
                // the client.
                foreach (var t in Eldelin.IPAddresses.GetSubNets())
                {
                    Log.WriteWarning("    I have iface {0} netmask {1}", t.Item1, t.Item2);
                }

                return null;
            }

            using (var ms = new MemoryStream())
            {
                ms.WriteDNSShort((short)query_id);
                ms.WriteDNSShort((short)unchecked((short)0x8400)); // flags
                ms.WriteDNSShort(0); // questions
                // The two answers are the TXT and SRV records. The A record written below is
                // counted under resources.
                ms.WriteDNSShort(2); // answers
                ms.WriteDNSShort(0); // nameservers
                ms.WriteDNSShort(1); // resources

                // First record is TXT for DACP.IPADDR._TCP.LOCAL

                var full_name = "iTunes_Ctrl_" + server.DACPId + "._dacp._tcp.local";
                ms.WriteDNSName(full_name);
                ms.WriteDNSShort((short)DNSRecordType.TXT);
                ms.WriteDNSShort((short)DNSClass.Data);
                // The TTL is 4500 seconds; the same value is used for every record built in this
                // class.
                ms.WriteDNSLong(4500);

                // TXT data is written to a separate stream first, so that its byte length can be
                // written ahead of it.
                var temp_ms = new MemoryStream();
                temp_ms.WriteDNSTXT("txtvers=1");
                temp_ms.WriteDNSTXT("Ver=131077");
                temp_ms.WriteDNSTXT("DbId=63B5E5C0C201542E");
                temp_ms.WriteDNSTXT("OSsi=0x1F5");

                var txt = temp_ms.ToArray();
                ms.WriteDNSShort((short)txt.Length);
                ms.Write(txt, 0, txt.Length);

                // Second record is SRV for DACP.IPADDR._TCP.LOCAL

                ms.WriteDNSName(full_name);
                ms.WriteDNSShort((short)DNSRecordType.SRV);
                ms.WriteDNSShort((short)DNSClass.Data);
                ms.WriteDNSLong(4500);

                var host = Environment.MachineName + ".local";

                // The length is 6 bytes for priority, weight and port, plus host.Length + 2. The
                // second part is the size of a name written as uncompressed labels with a zero
                // terminator. For example, "pc.local" gives 6 + 10 = 16.
                ms.WriteDNSShort((short)(host.Length + 8));
                ms.WriteDNSShort(0); // Priority
                ms.WriteDNSShort(0); // Weight
                // BoundPort reads the server's HTTP listener. Start registers a server only after
                // its listener is running, so every listed server has a port.
                ms.WriteDNSShort((short)server.BoundPort);
                ms.WriteDNSName(host);

                // Third record is A for HOST.LOCAL

                ms.WriteDNSName(host);
                ms.WriteDNSShort((short)DNSRecordType.A);
                ms.WriteDNSShort((short)DNSClass.Data);
                ms.WriteDNSLong(4500);

                ms.WriteDNSShort(4);

                // These are the four address bytes of the interface chosen above, so the A record
                // points the client at the network it is on.
                ms.Write(localip.GetAddressBytes(), 0, 4);

                return ms.ToArray();
            }
        }

        /// <summary>
        /// Builds the answer to a service-type browse: one PTR record per server, each pointing at
        /// that server's instance name, with no additional records. A client on no known network
        /// gets null, so nothing is sent.
        /// </summary>
        byte[] _MakeDACPListPacket(IPEndPoint clientep, int query_id, List<DACPServer> servers)
        {
            var clientaddr = clientep.Address;

            // Find the network interface that has this client on it.

            IPAddress localip;

            if (!_TryGetLocalIpForClient(clientaddr, out localip))
            {
                Log.WriteWarning("Couldn't find the network that has {0}", clientaddr);

                foreach (var t in Eldelin.IPAddresses.GetSubNets())
                {
                    Log.WriteWarning("    I have iface {0} netmask {1}", t.Item1, t.Item2);
                }

                return null;
            }

            using (var ms = new MemoryStream())
            {
                ms.WriteDNSShort((short)query_id);
                ms.WriteDNSShort((short)unchecked((short)0x8400)); // flags
                ms.WriteDNSShort(0); // questions
                // The answer count equals the number of PTR records the loop below writes.
                ms.WriteDNSShort((short)servers.Count); // answers
                ms.WriteDNSShort(0); // nameservers
                ms.WriteDNSShort(0); // resources

                // One PTR record per server for _dacp._tcp.local

                foreach (var server in servers)
                {
                    var full_name = "iTunes_Ctrl_" + server.DACPId + "._dacp._tcp.local";

                    ms.WriteDNSName("_dacp._tcp.local");
                    ms.WriteDNSShort((short)DNSRecordType.PTR);
                    ms.WriteDNSShort((short)DNSClass.Data);
                    ms.WriteDNSLong(4500);

                    // As with the TXT data, the name is encoded separately first so its length can
                    // be written before it.
                    MemoryStream temp_ms = new MemoryStream();
                    temp_ms.WriteDNSName(full_name);

                    var data = temp_ms.ToArray();
                    ms.WriteDNSShort((short)data.Length);
                    ms.Write(data, 0, data.Length);
                }

                return ms.ToArray();
            }
        }

        bool _TryGetLocalIpForClient(IPAddress clientip, out IPAddress ip)
        {
            if (IPAddress.IsLoopback(clientip))
            {
                ip = clientip;
                return true;
            }

            var ifaces = Eldelin.IPAddresses.GetSubNets();

            // Find the interface with an exact match first.

            foreach (var iface in ifaces)
            {
                if (iface.Item1 == clientip)
                {
                    ip = clientip;
                    return true;
                }
            }

            // Find the interface with the subnet that matches.

            // http://stackoverflow.com/questions/1499269/how-to-check-if-an-ip-address-is-within-a-particular-subnet

            foreach (var iface in ifaces)
            {
                var localip = iface.Item1;

                var maskbytes = iface.Item2.GetAddressBytes();

                var localipbytes = localip.GetAddressBytes();

                for (var i = 0; i < localipbytes.Length; i++)
                {
                    localipbytes[i] = (byte)((maskbytes[i] & localipbytes[i]));
                }

                IPAddress networkip = new IPAddress(localipbytes);

                var clientipbytes = clientip.GetAddressBytes();

                if (clientipbytes.Length != localipbytes.Length)
                {
                    // Address families don't match
                    continue;
                }

                for (var i = 0; i < clientipbytes.Length; i++)
                {
                    clientipbytes[i] = (byte)(maskbytes[i] & clientipbytes[i]);
                }

                IPAddress networkdestip = new IPAddress(clientipbytes);

                if (networkdestip.Equals(networkip))
                {
                    ip = localip;
                    return true;
                }
            }


            ip = IPAddress.Loopback;

            return false;
        }

        /// <summary>
        /// Start's _started guard keeps this to one entry per server.
        /// </summary>
        internal void AddDACPServer(DACPServer server)
        {
            lock (_lock)
            {
                _dacp_servers.Add(server);
            }
        }

        internal void RemoveDACPServer(DACPServer server)
        {
            lock (_lock)
            {
                // Removes one occurrence. Removing a server that isn't in the list does nothing.
                _dacp_servers.Remove(server);
            }
        }
    }
}
