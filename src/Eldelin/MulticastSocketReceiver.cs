/*
 * Opens one IPv4 UDP socket on a multicast group's port and joins the group on each usable IPv4
 * interface address. MulticastSocketReceiver then runs a background read loop on that socket and
 * sends to the group on every joined interface. MulticastSocketHelper owns the socket list and the
 * joined-interface list under one lock, and the receiver reads them only through the copying
 * Sockets and Interfaces properties. Bind must run before Send, which throws until a socket
 * exists. Dispose sets a volatile flag that the read loop polls, then closes the sockets; an
 * exception from a pending receive after that stops the loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Eldelin
{
    /// <summary>
    /// A UDP socket bound to a multicast group's port and joined to the group on every IPv4
    /// interface that can take multicast. Discovery (mDNS, SSDP, NAT-PMP, Valbedor NAKs) listens
    /// on its sockets.
    /// </summary>
    public class MulticastSocketHelper : IDisposable
    {
        /// <summary>
        /// Guards _sockets, _interfaces and the disposed check in Bind and Dispose, and is
        /// protected so derived classes can share it.
        /// </summary>
        protected readonly object _lock = new object();
        protected readonly IPEndPoint _group;
        private readonly int _rcvbuf;
        /// <summary>
        /// Holds at most one socket, because Bind returns early once one is present; Dispose
        /// empties it.
        /// </summary>
        private readonly List<Socket> _sockets = new List<Socket>();
        /// <summary>
        /// Filled during Bind with each address whose AddMembership succeeded. It stays empty when
        /// every join failed and the default-interface join was used, and Send then sends once
        /// without choosing an interface.
        /// </summary>
        private readonly List<IPAddress> _interfaces = new List<IPAddress>();
        /// <summary>
        /// Volatile so the read loop, running on a thread-pool thread, sees the write made by
        /// Dispose without taking the lock.
        /// </summary>
        protected volatile bool _isdisposed;

        /// <summary>
        /// Passing 0 leaves the operating system's receive buffer size alone, since Bind sets it
        /// only when the value is positive.
        /// </summary>
        public MulticastSocketHelper(IPEndPoint group) : this(group, 0)
        {
        }

        public MulticastSocketHelper(IPEndPoint group, int rcvbuf)
        {
            _group = group;
            _rcvbuf = rcvbuf;
        }

        public IEnumerable<Socket> Sockets
        {
            get
            {
                // Returns a snapshot, so callers can enumerate it while Bind or Dispose changes
                // the list.
                lock (_lock) return _sockets.ToList();
            }
        }

        /// <summary>
        /// Interface addresses the group was joined on; sends go out on each of them.
        /// </summary>
        protected IEnumerable<IPAddress> Interfaces
        {
            get
            {
                lock (_lock) return _interfaces.ToList();
            }
        }

        public virtual void Bind()
        {
            lock (_lock)
            {
                if (_isdisposed) throw new ObjectDisposedException(GetType().Name);
                // A second Bind keeps the existing socket rather than opening another.
                if (_sockets.Count != 0) return;

                var sock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                try
                {
                    // ReuseAddress has to be set before Bind so that more than one socket can bind
                    // the same port.
                    sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                    if (_rcvbuf > 0) sock.ReceiveBufferSize = _rcvbuf;
                    // Binding to IPAddress.Any on the group's port lets datagrams for the group
                    // arrive through every joined interface.
                    sock.Bind(new IPEndPoint(IPAddress.Any, _group.Port));
                    // With loopback on, datagrams this host sends to the group also reach
                    // listeners on the same host, this socket included.
                    sock.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastLoopback, true);

                    foreach (var addr in MulticastInterfaceAddresses())
                    {
                        try
                        {
                            // The group is joined once per interface address. A failed join is
                            // logged and skipped, so the remaining addresses still join.
                            sock.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(_group.Address, addr));
                            _interfaces.Add(addr);
                        }
                        catch (SocketException e)
                        {
                            Base.Log.WriteDebug("[multicast] could not join {0} on {1}: {2}", _group.Address, addr, e.Message);
                        }
                    }
                    if (_interfaces.Count == 0)
                    {
                        // No interface took the group: join it on the system's default interface.
                        sock.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(_group.Address));
                    }
                }
                catch
                {
                    // Any failure before the socket is stored closes it and rethrows, so _sockets
                    // never holds a half-configured socket.
                    sock.Dispose();
                    throw;
                }
                _sockets.Add(sock);
            }
        }

        private static IEnumerable<IPAddress> MulticastInterfaceAddresses()
        {
            foreach (var iface in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Skips interfaces that are down, lack multicast, or lack IPv4. An interface with
                // several IPv4 addresses yields each of them, so the group is joined once per
                // address.
                if (iface.OperationalStatus != OperationalStatus.Up || !iface.SupportsMulticast || !iface.Supports(NetworkInterfaceComponent.IPv4))
                    continue;
                foreach (var ua in iface.GetIPProperties().UnicastAddresses)
                {
                    if (ua.Address.AddressFamily == AddressFamily.InterNetwork)
                        yield return ua.Address;
                }
            }
        }

        public virtual void Dispose()
        {
            List<Socket> sockets;
            lock (_lock)
            {
                if (_isdisposed) return;
                _isdisposed = true;
                // The list is copied and cleared under the lock, and the sockets are closed
                // outside it; errors from closing are ignored.
                sockets = _sockets.ToList();
                _sockets.Clear();
            }
            foreach (var s in sockets)
            {
                try { s.Dispose(); }
                catch { }
            }
        }
    }

    /// <summary>
    /// A multicast socket that reads every datagram that reaches the group's port and raises Data
    /// for it, and sends to the group on each joined interface.
    /// </summary>
    public class MulticastSocketReceiver : MulticastSocketHelper
    {
        public event Action<Socket, IPEndPoint, byte[], int> Data;

        public MulticastSocketReceiver(IPEndPoint group, int rcvbuf) : base(group, rcvbuf)
        {
        }

        public override void Bind()
        {
            base.Bind();
            foreach (var s in Sockets)
            {
                var sock = s;
                // Starts one read loop per socket on the thread pool; Bind returns without waiting
                // for it.
                Task.Run(() => _ReadLoop(sock));
            }
        }

        private async Task _ReadLoop(Socket sock)
        {
            // One 64 KiB buffer serves the whole loop and is reused for every datagram. A Data
            // handler that keeps the bytes must copy the first count bytes before returning,
            // because the next receive overwrites them.
            var buf = new byte[0x10000];
            while (!_isdisposed)
            {
                SocketReceiveFromResult res;
                try
                {
                    res = await sock.ReceiveFromAsync(new ArraySegment<byte>(buf), SocketFlags.None, new IPEndPoint(IPAddress.Any, 0));
                }
                catch (ObjectDisposedException)
                {
                    // The socket was closed, so the loop ends.
                    return;
                }
                catch (SocketException e)
                {
                    if (_isdisposed) return;
                    // A datagram bigger than the buffer, or an ICMP error for an earlier send:
                    // the socket itself is still good.
                    Base.Log.WriteDebug("[multicast] receive on {0} failed: {1}", _group, e.Message);
                    continue;
                }

                // Zero-length datagrams are dropped without raising Data.
                if (res.ReceivedBytes == 0) continue;
                try
                {
                    // Handlers run on the loop's own thread, one datagram at a time, and the next
                    // receive starts only after every handler has returned.
                    Data?.Invoke(sock, (IPEndPoint)res.RemoteEndPoint, buf, res.ReceivedBytes);
                }
                catch (Exception e)
                {
                    // A throwing handler is logged and the loop carries on with the next datagram.
                    Base.Log.WriteWarning("[multicast] exception handling data from {0}: {1}", res.RemoteEndPoint, e);
                }
            }
        }

        /// <summary>Sends the datagram to the group, once on each joined interface.</summary>
        public void Send(byte[] buf)
        {
            var sock = Sockets.FirstOrDefault();
            if (sock == null) throw new InvalidOperationException("multicast socket is not bound");
            var interfaces = Interfaces.ToList();
            // When no interface was recorded, meaning only the default join in Bind took effect,
            // the datagram goes out once on the system's default route.
            if (interfaces.Count == 0)
            {
                sock.SendTo(buf, _group);
                return;
            }
            // Locking the socket keeps each MulticastInterface setting paired with its SendTo when
            // two callers send at once. For example, two joined addresses give two SendTo calls of
            // the same buffer, each on its own interface.
            lock (sock)
            {
                foreach (var addr in interfaces)
                {
                    sock.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, addr.GetAddressBytes());
                    sock.SendTo(buf, _group);
                }
            }
        }
    }
}
