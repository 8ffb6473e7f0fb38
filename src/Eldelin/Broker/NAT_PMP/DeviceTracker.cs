using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

using Base;

namespace Eldelin.Broker.NAT_PMP
{
    public class DeviceTracker
    {
        static Logger Log = new Logger(null, null, null, new string[]
        {
            "natpmp", "tracker"
        },
        new string[]
        {
            "natpmpdebug", "roonmobiledebug"
        }, null, false);

        const string NATPMP_IP = "224.0.0.1";

        /// <summary>
        /// These are the NAT-PMP standard ports. Gateways send announcements to 5350; 5351 is the
        /// port requests go to.
        /// </summary>
        public const int CLIENT_PORT = 5350;
        public const int SERVER_PORT = 5351;

        private MulticastSocketReceiver _recv_sock;

        public IEnumerable<Device> Devices
        {
            get
            {
                // Filters on ExternalIP, so gateways that have not reported an external address
                // yet are hidden here, though they remain in the dictionary.
                return _devices.Values.Where(x => x.ExternalIP != null);
            }
        }

        private event Action<Device> _device_found;
        public event Action<Device> DeviceFound
        {
            add
            { 
                _device_found += value;
                // Calls only the new handler, once per entry already known, including entries
                // without an external address, so late subscribers still learn of them.
                foreach (var d in _devices.Values)
                {
                    value(d);
                }
            }

            remove
            {
                _device_found -= value;
            }
        }

        private Dictionary<IPAddress, Device> _devices = new Dictionary<IPAddress, Device>();

        public DeviceTracker()
        {
            // A socket failure is logged but does not stop construction, so gateway entries are
            // still created without multicast listening.
            try
            {
                _recv_sock = new MulticastSocketReceiver(new IPEndPoint(IPAddress.Parse(NATPMP_IP), CLIENT_PORT), 16 * 1024);
                _recv_sock.Data += ev_data;
                _recv_sock.Bind();
            }
            catch (Exception e)
            {
                Log.WriteException("NAT_PMP.DeviceTracker::Constructor", e);
            }

            foreach (var iface in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (iface.Supports(NetworkInterfaceComponent.IPv4))
                {
                    var props = iface.GetIPProperties();
                    // Only IPv4 gateways are added, because the multicast address is IPv4.
                    foreach (var gateway in props.GatewayAddresses)
                    {
                        if (gateway.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            GetOrCreateDevice(gateway.Address);
                        }
                    }
                }
            }

            Log.WriteDebug($"device tracker started, after {nameof(MulticastSocketHelper.Bind)}() and trying all gateway addresses");
        }

        /// <summary>
        /// Keyed by address, so repeated calls for one gateway return the same Device. For example,
        /// a gateway seen at startup and later in a datagram stays a single entry.
        /// </summary>
        public Device GetOrCreateDevice(IPAddress addr)
        {
            Device ret;
            if (!_devices.TryGetValue(addr, out ret))
            {
                ret = new Device(this, addr);
                _devices.Add(addr, ret);
            }
            return ret;
        }

        private void ev_data(Socket sock, IPEndPoint ep, byte[] b, int bytes)
        {
            // The hex dump is built only when debug logging is on, because formatting every packet
            // costs time.
            if (Log.IsDebugEnabled)
            {
                Log.WriteTrace("GOT NATPMP ----------------------------------\n" + Utils.ToXxd(b, 0, bytes) + "\nfrom: " + ep.Address.ToString() + "\n-----------------------");
            }

            IPAddress addr = ep.Address;
            Device d;
            // Packets from unknown senders create a Device on the spot, so gateways missing from
            // the interface scan are still tracked.
            if (!_devices.TryGetValue(addr, out d))
            {
                d = new Device(this, addr);
                _devices.Add(addr, d);
            }
            d.OnData(sock, b, bytes);
        }
    }
}
