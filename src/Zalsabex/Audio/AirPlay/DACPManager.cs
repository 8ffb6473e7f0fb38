/*
 * Answers mDNS queries about DACP services for every DACPServer registered here. The discovery
 * object raises DACPQuery, and the handler moves off that thread and snapshots the registered
 * servers under the lock. For a query on the service type it lists every server; otherwise it
 * describes each server whose id appears in the queried name. DacpAnnouncement builds the packets
 * using the local address on the querier's subnet, and each packet is sent twice: once to the mDNS
 * endpoint and once directly to the querier. DACPServer adds and removes itself here as it starts
 * and stops.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Linq;
using Zalsabex.Audio.Mdns;

namespace Zalsabex.Audio.AirPlay
{
    public class DACPManager : IDacpRegistry
    {
        MdnsDiscovery _discovery;
        /// <summary>
        /// Guarded by _lock and read only as a copy, so building and sending packets never hold the
        /// lock.
        /// </summary>
        List<DACPServer> _dacp_servers = new List<DACPServer>();
        object _lock = new object();

        Logging.Logger Log = new Logging.Logger("airplay/dacp", "airplaydebug", AirPlayDebug.Gate, null, null, false);

        public DACPManager(MdnsDiscovery discovery)
        {
            _discovery = discovery;
            _discovery.DACPQuery += ev_dacp_query;
        }

        private void ev_dacp_query(Socket sock, string name, IPEndPoint ep, int query_id)
        {
            // Work is queued so the discovery callback returns at once; failures inside are logged
            // as warnings and never reach the caller.
            ThreadUtil.QueueUserWorkItem(_ =>
            {
                try
                {
                    List<DACPServer> servers = null;
                    lock (_lock)
                    {
                        servers = _dacp_servers.ToList();
                    }

                    // Names are compared upper-cased, so the service type and server ids match in
                    // any letter case.
                    var upper_name = name.ToUpperInvariant();
                    if (upper_name == "_DACP._TCP.LOCAL")
                    {
                        byte[] buf = _MakeDACPListPacket(ep, query_id, servers);
                        if (buf != null)
                        {
                            _SendDacpResponsePacket(sock, buf, ep);
                        }
                    }
                    else
                    {
                        foreach (var server in servers)
                        {
                            // A name matches when it holds the server's id anywhere; for example,
                            // id 1A2B3C4D5E6F7A8B is found in
                            // "ITUNES_CTRL_1A2B3C4D5E6F7A8B._DACP._TCP.LOCAL".
                            if (upper_name.Contains(server.DACPId.ToUpperInvariant()))
                            {
                                byte[] dacp_packet = _MakeDACPResponsePacket(ep, query_id, server);
                                if (dacp_packet != null)
                                {
                                    // The server's Query event fires only when a response packet
                                    // was actually built.
                                    server.OnQuery();
                                    _SendDacpResponsePacket(sock, dacp_packet, ep);
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.WriteWarning(
                        "could not answer the DACP query for {0}: {1}",
                        name, e);
                }
            });
        }

        private void _SendDacpResponsePacket(Socket sock, byte[] dacp_packet, IPEndPoint ep)
        {
            try
            {
                Log.WriteDebug("Sent mDNS discovery list response");
                // Both sends are started without waiting, and a failure while completing either
                // one is logged at debug level and dropped. If starting the first send throws, the
                // second is never attempted.
                sock.BeginSendTo(dacp_packet, 0, dacp_packet.Length,
                                 SocketFlags.None, _discovery.MdnsEndPoint, ar =>
                    {
                        try { sock.EndSendTo(ar); }
                        catch (Exception e)
                        {
                            // Well fine.
                            Log.WriteDebug(
                              "UDP EndSendTo({0}) failed: {1}",
                              _discovery.MdnsEndPoint, e
                            );
                        }
                    }, null);
                sock.BeginSendTo(dacp_packet, 0, dacp_packet.Length,
                                 SocketFlags.None, ep, ar =>
                    {
                        try { sock.EndSendTo(ar); }
                        catch (Exception e)
                        {
                            // Well fine.
                            Log.WriteDebug(
                              "UDP EndSendTo({0}) failed: {1}",
                              ep, e
                            );
                        }
                    }, null);
            }
            catch (Exception e)
            {
                Log.WriteDebug("UDP BeginSendTo({0}) failed: {1}",
                               _discovery.MdnsEndPoint, e);
            }
        }

        byte[] _MakeDACPResponsePacket(IPEndPoint clientep, int query_id, DACPServer server)
        {
            IPAddress local;
            // Returns null when no local subnet holds the querier or when the server is no longer
            // bound; the caller then sends nothing.
            if (!DacpAnnouncement.TryLocalAddressFor(clientep.Address, Subnets(), out local))
            {
                LogNoNetworkFor(clientep.Address);
                return null;
            }

            int port = server.BoundPort;
            if (port == 0)
            {
                // Server stopped between query and response.
                return null;
            }

            return DacpAnnouncement.ServicePacket(
                query_id, server.DACPId, port, Environment.MachineName + ".local", local);
        }

        byte[] _MakeDACPListPacket(IPEndPoint clientep, int query_id, List<DACPServer> servers)
        {
            IPAddress local;
            // Only this lookup can make the method return null, because the list packet carries
            // nothing but the server ids.
            if (!DacpAnnouncement.TryLocalAddressFor(clientep.Address, Subnets(), out local))
            {
                LogNoNetworkFor(clientep.Address);
                return null;
            }

            return DacpAnnouncement.ListPacket(
                query_id, servers.Select(server => server.DACPId).ToList());
        }

        /// <summary>
        /// Re-reads the host's subnets on each call, renaming Item1 to address and Item2 to
        /// netmask.
        /// </summary>
        static (IPAddress address, IPAddress netmask)[] Subnets()
        {
            return Eldelin.IPAddresses.GetSubNets()
                .Select(subnet => (subnet.Item1, subnet.Item2))
                .ToArray();
        }

        /// <summary>
        /// Logs each subnet that was checked, so a failed match can be compared against the
        /// querier's address.
        /// </summary>
        void LogNoNetworkFor(IPAddress clientip)
        {
            Log.WriteWarning("Couldn't find the network that has {0}", clientip);
            foreach (var subnet in Subnets())
            {
                var iface = subnet.address;
                var mask = subnet.netmask;
                Log.WriteWarning("    I have iface {0} netmask {1}", iface, mask);
            }
        }

        public void AddDACPServer(DACPServer server)
        {
            lock (_lock)
            {
                _dacp_servers.Add(server);
            }
        }

        public void RemoveDACPServer(DACPServer server)
        {
            lock (_lock)
            {
                _dacp_servers.Remove(server);
            }
        }
    }
}
