/*
 * Answers mDNS queries for DACP services on behalf of registered DACPServer instances.
 * MdnsDiscovery raises DACPQuery for each incoming question, and the handler works on a locked
 * copy of the server list. A question for the whole service type gets one list packet of PTR
 * records. A question naming a server's id gets that server's TXT, SRV and A records. Each packet
 * goes out on the querying socket to both the discovery's multicast endpoint and the asker's own
 * endpoint. The reply address is the local interface on the asker's subnet.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Eldelin.Audio.Mdns;

namespace Eldelin.Audio.AirPlay
{
    public class DACPManager
    {
        private MdnsDiscovery _discovery;
        /// <summary>
        /// Registered servers; _lock guards every read and write, since AddDACPServer and
        /// RemoveDACPServer may run while queries are being answered.
        /// </summary>
        private List<DACPServer> _dacp_servers = new List<DACPServer>();
        private object _lock = new object ();
        private Logger Log = new Logger ("airplay/dacp", "airplaydebug", "zalsabex.broker.transport.airplay_debug");

        public DACPManager (MdnsDiscovery discovery)
        {
            _discovery = discovery;
            // Every DACP question seen by discovery now arrives in ev_dacp_query.
            _discovery.DACPQuery += ev_dacp_query;
        }

        void ev_dacp_query (Socket sock, string name, IPEndPoint ep, int query_id)
        {
            // The whole answer is built and sent inside the delegate handed to
            // ThreadUtil.QueueUserWorkItem, not directly in the event handler.
            ThreadUtil.QueueUserWorkItem (delegate
            {
                List<DACPServer> servers;

                // Packets are built from a snapshot so the lock is not held while sockets are
                // used; a server added or removed meanwhile only affects later queries.
                lock (_lock)
                    servers = _dacp_servers.ToList ();

                // Both the name and each DACPId are upper-cased, so matching ignores case.
                var n = name.ToUpperInvariant ();

                if (n == "_DACP._TCP.LOCAL")
                {
                    byte[] packet = _MakeDACPListPacket (ep, query_id, servers);
                    if (packet != null)
                        _SendDacpResponsePacket (sock, packet, ep);
                }
                else
                {
                    foreach (var server in servers)
                    {
                        // This is a substring test, so any queried name containing the id matches.
                        // Every matching server is answered, so a server added twice gets two
                        // replies.
                        if (n.Contains (server.DACPId.ToUpperInvariant ()))
                        {
                            byte[] packet = _MakeDACPResponsePacket (ep, query_id, server);
                            if (packet != null)
                            {
                                // OnQuery runs only when a packet was actually built, i.e. a local
                                // interface for the asker was found.
                                server.OnQuery ();
                                _SendDacpResponsePacket (sock, packet, ep);
                            }
                        }
                    }
                }
            });
        }

        private void _SendDacpResponsePacket (Socket sock, byte[] dacp_packet, IPEndPoint ep)
        {
            try
            {
                Log.WriteDebug ("Sent mDNS discovery list response");
                // The same bytes are sent twice, first to the discovery's multicast endpoint and
                // then straight to the asker. Completion errors are only logged in the callbacks.
                // The outer catch covers failures thrown while starting either send.
                sock.BeginSendTo (dacp_packet, 0, dacp_packet.Length, SocketFlags.None, _discovery.MdnsEndPoint, delegate (IAsyncResult ar) {
                    try {
                        sock.EndSendTo (ar);
                    } catch (Exception e) {
                        Log.WriteDebug ("UDP EndSendTo({0}) failed: {1}", _discovery.MdnsEndPoint, e);
                    }
                }, null);
                
                sock.BeginSendTo (dacp_packet, 0, dacp_packet.Length, SocketFlags.None, ep, delegate (IAsyncResult ar) {
                    try {
                        sock.EndSendTo (ar);
                    } catch (Exception e) {
                        Log.WriteDebug ("UDP EndSendTo({0}) failed: {1}", ep, e);
                    }
                }, null);
            }
            catch (Exception e)
            {
                Log.WriteDebug ("UDP BeginSendTo({0}) failed: {1}", _discovery.MdnsEndPoint, e);
            }
        }

        private byte[] _MakeDACPResponsePacket (IPEndPoint clientep, int query_id, DACPServer server)
        {
            IPAddress localip;
            var clientip = clientep.Address;
            if (!_TryGetLocalIpForClient (clientip, out localip))
            {
                Log.WriteWarning ("Couldn't find the network that has {0} for dacpid: {1}", clientip, server.DACPId);
                foreach (var x in IPAddresses.GetSubNets ())
                    Log.WriteWarning ("    I have iface {0} netmask {1}", x.Item1, x.Item2);
                return null;
            }

            // The header claims two answers (TXT then SRV) and one additional record (A), matching
            // the three records written below. Each uses class 1 and a TTL of 4500.
            using (var p = new MemoryStream ())
            {
                var pkttype = unchecked((short)0x8400);

                p.WriteDNSShort ((short)query_id);
                p.WriteDNSShort (pkttype);
                p.WriteDNSShort (0); // qd count
                p.WriteDNSShort (2); // an count
                p.WriteDNSShort (0); // ns count
                p.WriteDNSShort (1); // ar count

                var q1 = "iTunes_Ctrl_" + server.DACPId + "._dacp._tcp.local";
        
                p.WriteDNSName (q1);
                p.WriteDNSShort ((short)MdnsDiscovery.DNSType.Text);
                p.WriteDNSShort (1);
                p.WriteDNSLong (4500);

                // TXT data is built in its own stream first, so its byte count can be written as
                // the record's length prefix ahead of it.
                using (var txt = new MemoryStream ())
                {
                    txt.WriteDNSTXT ("txtvers=1");
                    txt.WriteDNSTXT ("Ver=131077");
                    txt.WriteDNSTXT ("DbId=63B5E5C0C201542E");
                    txt.WriteDNSTXT ("OSsi=0x1F5");                

                    var data = txt.ToArray ();
                    p.WriteDNSShort ((short)data.Length);
                    p.Write (data, 0, data.Length);
                }

                p.WriteDNSName (q1);
                p.WriteDNSShort ((short)MdnsDiscovery.DNSType.SRV);
                p.WriteDNSShort (1);
                p.WriteDNSLong (4500);
                var host = Environment.MachineName + ".local";
                // SRV data length is the host string length plus eight: six bytes for priority,
                // weight and port and two more for label framing. For "box.local" (9 chars) that
                // gives 17, matching the 11-byte label form 3box5local0 plus 6.
                p.WriteDNSShort ((short)(host.Length + 2 + 2 + 2 + 2));

                p.WriteDNSShort (0); // priority
                p.WriteDNSShort (0); // weight
                p.WriteDNSShort ((short)server.BoundPort);
                p.WriteDNSName (host);

                p.WriteDNSName (host);
                p.WriteDNSShort ((short)MdnsDiscovery.DNSType.A);
                p.WriteDNSShort (1);
                p.WriteDNSLong (4500);
                p.WriteDNSShort (4);
                // Exactly four address bytes are copied, as declared by the length of 4 above.
                p.Write (localip.GetAddressBytes (), 0, 4);

                return p.ToArray ();
            }
        }

        private byte[] _MakeDACPListPacket (IPEndPoint clientep, int query_id, List<DACPServer> servers)
        {
            IPAddress localip;
            var clientip = clientep.Address;
            if (!_TryGetLocalIpForClient (clientip, out localip))
            {
                Log.WriteWarning ("Couldn't find the network that has {0}", clientip);
                foreach (var x in IPAddresses.GetSubNets ())
                    Log.WriteWarning ("    I have iface {0} netmask {1}", x.Item1, x.Item2);
                return null;
            }

            using (var p = new MemoryStream ())
            {
                var pkttype = unchecked((short)0x8400);

                p.WriteDNSShort ((short)query_id);
                p.WriteDNSShort (pkttype);
                p.WriteDNSShort (0); // qd count
                // One answer per server. With an empty list the packet is just a header claiming
                // zero answers, and it is still sent.
                p.WriteDNSShort ((short)(servers.Count)); // an count
                p.WriteDNSShort (0); // ns count
                p.WriteDNSShort (0); // ar count

                foreach (var server in servers)
                {
                    var q1 = "iTunes_Ctrl_" + server.DACPId + "._dacp._tcp.local";
        
                    p.WriteDNSName ("_dacp._tcp.local");
                    p.WriteDNSShort ((short)MdnsDiscovery.DNSType.PTR);
                    p.WriteDNSShort (1);
                    p.WriteDNSLong (4500);
                    // The PTR data is the server's instance name, written to a separate stream so
                    // its length can prefix it.
                    using (var ptr = new MemoryStream ())
                    {
                        ptr.WriteDNSName (q1);

                        var data = ptr.ToArray ();
                        p.WriteDNSShort ((short)data.Length);
                        p.Write (data, 0, data.Length);
                    }
                }

                return p.ToArray ();
            }
        }

        private bool _TryGetLocalIpForClient (IPAddress clientip, out IPAddress ip)
        {
            // A loopback asker is answered with its own address.
            if (IPAddress.IsLoopback (clientip))
            {
                ip = clientip;
                return true;
            }

            var subnets = IPAddresses.GetSubNets ();

            // If the asker's address is one of this machine's interface addresses, that address is
            // returned unchanged.
            foreach (var subnet in subnets)
                if (subnet.Item1 == clientip)
                {
                    ip = clientip;
                    return true;
                }

            foreach (var subnet in subnets)
            {
                // get the network address bytes
                var ipaddr = subnet.Item1;
                var mask = subnet.Item2.GetAddressBytes ();
                var netbytes = ipaddr.GetAddressBytes ();

                // mask the iface ip to get the network address
                for (var i = 0; i < netbytes.Length; ++i)
                    netbytes[i] = (byte) (mask[i] & netbytes[i]);

                // mask the client ip to get the network address
                var clientbytes = clientip.GetAddressBytes();
                if (clientbytes.Length == netbytes.Length)
                {
                    for (var i = 0; i < clientbytes.Length; ++i)
                        clientbytes[i] = (byte) (mask[i] & clientbytes[i]);

                    var clientmask = new IPAddress(clientbytes);
                    var netmask = new IPAddress(netbytes);

                    if (clientmask.Equals(netmask))
                    {
                        ip = ipaddr;
                        return true;
                    }
                }
            }

            // With no matching subnet the result is false. Both callers then log the interfaces
            // and build no packet, so the loopback value is never sent.
            ip = IPAddress.Loopback;
            return false;
        }

        internal void AddDACPServer (DACPServer server)
        {
            lock (_lock)
                _dacp_servers.Add (server);
        }

        internal void RemoveDACPServer (DACPServer server)
        {
            // Removing a server that is not registered leaves the list unchanged. Only the first
            // copy of a duplicate is removed.
            lock (_lock)
                _dacp_servers.Remove (server);
        }
    }
}
