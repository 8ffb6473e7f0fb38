/*
 * Tracks NAT-PMP gateways by listening for multicast announcements and by seeding one Device for
 * each IPv4 gateway of every interface. A single dictionary keyed by sender address is shared by
 * the constructor, GetOrCreateDevice and the receive callback, so each address maps to one Device.
 * Received packets go to their Device, and DeviceFound is raised when that Device first becomes
 * valid.
 */
using Eldelin;
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Linq;

namespace Zalsabex.Broker.NAT_PMP
{

    public class DeviceTracker
    {
        #region Consts

        const string NATPMP_IP = "224.0.0.1";

        #endregion

        #region Public Consts

        public const int CLIENT_PORT = 5350;
        public const int SERVER_PORT = 5351;

        #endregion

        #region API

        /// <summary>
        /// Only devices that have reported an external address are listed, so seeded gateways that
        /// never answered stay hidden.
        /// </summary>
        public IEnumerable<Device> Devices => _devices.Values.Where((x) => x.ExternalIP != null);

        public event Action<Device> DeviceFound
        {
            // A new handler is called at once for every tracked device, including those without an
            // external address, so late subscribers still see earlier devices.
            add
            {
                _device_found += value;

                foreach (var d in _devices.Values)
                    value(d);
            }

            remove { _device_found -= value; }
        }

        #endregion

        #region Private Variables

        Dictionary<IPAddress, Device> _devices = new Dictionary<IPAddress, Device>();
        MulticastSocketReceiver       _recv_sock;

        #endregion

        #region Constructor

        public DeviceTracker()
        {
            // If opening or binding the socket fails, the error is logged and gateways are still
            // seeded, but no announcements will arrive.
            try
            {
                _recv_sock = new MulticastSocketReceiver(new IPEndPoint(IPAddress.Parse(NATPMP_IP), CLIENT_PORT), 16384);
                _recv_sock.Data += ev_data;
                _recv_sock.Bind();
            }
            catch (Exception ex) { Log.WriteException("NAT_PMP.DeviceTracker::Constructor", ex); }

            foreach (var n in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (!n.Supports(NetworkInterfaceComponent.IPv4))
                    continue;

                var gateways = n.GetIPProperties().GatewayAddresses;

                foreach (var gateway in gateways)
                {
                    if (gateway.Address.AddressFamily != AddressFamily.InterNetwork)
                        continue;

                    GetOrCreateDevice(gateway.Address);
                }
            }

            Log.WriteDebug("device tracker started, after Bind() and trying all gateway addresses");
        }

        /// <summary>
        /// Returns the stored Device or adds one, so repeated calls never duplicate an entry.
        /// </summary>
        public Device GetOrCreateDevice(IPAddress addr)
        {
            if (!_devices.TryGetValue(addr, out Device ret))
            {
                _devices.Add(addr, ret = new Device(this, addr));
            }

            return ret;
        }

        #endregion

        #region Private Methods

        void ev_data(Socket sock, IPEndPoint ep, byte[] b, int bytes)
        {
            if(Log.IsDebugEnabled)
                Log.WriteTrace("GOT NATPMP ----------------------------------\n" + Utils.ToXxd(b, 0, bytes) + "\nfrom: " + ep.Address + "\n-----------------------");

            // Accepts only version 0 packets of at least 8 bytes whose opcode has the high bit
            // set, which marks a response, and drops any byte count larger than the buffer.
            if (b == null || bytes < 8 || bytes > b.Length || b[0] != 0 || b[1] < 128)
                return;

            var ip = ep.Address;

            // Any sender of a valid response becomes tracked, even if it was not seeded as a
            // gateway.
            if (!_devices.TryGetValue(ip, out Device dev))
            {
                _devices.Add(ip, dev = new Device(this, ip));
            }

            // A gateway that tells its external address for the first time is found.
            bool wasvalid = dev.IsValid;
            dev.OnData(sock, b, bytes);
            if (!wasvalid && dev.IsValid)
                _device_found?.Invoke(dev);
        }

        #endregion

        #region API / Events

        event Action<Device> _device_found;

        #endregion

        static Logging.Logger Log = new Logging.Logger(prefixes: new[] { "natpmp", "tracker" }, debugflags: new[] { "natpmpdebug", "roonmobiledebug" });
    }
}
