// Stand-in for the ohNet UPnP library (OpenHome.Net, not served by any registry here): the
// library, its network adapter list and the control point stack, with the members that the
// Songcast Direct transport calls. Adapters come from .NET's NetworkInterface.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace OpenHome.Net.Core
{
    public class InitParams
    {
    }

    /// <summary>
    /// One IPv4 address of an adapter that is up. Address, subnet and mask are the address bytes
    /// read in machine byte order, as ohNet hands them out (the first octet in the low byte).
    /// </summary>
    public class NetworkAdapter
    {
        private readonly uint _address;
        private readonly uint _mask;
        private readonly string _name;

        internal NetworkAdapter(IPAddress address, IPAddress mask, string name)
        {
            _address = BitConverter.ToUInt32(address.GetAddressBytes(), 0);
            _mask = BitConverter.ToUInt32(mask.GetAddressBytes(), 0);
            _name = name;
        }

        public uint Address() { return _address; }
        public uint Subnet() { return _address & _mask; }
        public uint Mask() { return _mask; }
        public string Name() { return _name; }

        internal IPAddress IpAddress { get { return new IPAddress(BitConverter.GetBytes(_address)); } }

        /// <summary>Loopback adapters are left out, as ohNet does unless told otherwise.</summary>
        internal static List<NetworkAdapter> Current()
        {
            var list = new List<NetworkAdapter>();
            foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.OperationalStatus != OperationalStatus.Up || nic.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                    continue;
                foreach (var ua in nic.GetIPProperties().UnicastAddresses)
                {
                    if (ua.Address.AddressFamily != AddressFamily.InterNetwork || IPAddress.IsLoopback(ua.Address))
                        continue;
                    list.Add(new NetworkAdapter(ua.Address, ua.IPv4Mask, nic.Name));
                }
            }
            return list;
        }
    }

    public class SubnetList : IDisposable
    {
        private readonly List<NetworkAdapter> _adapters;

        public SubnetList()
        {
            // One entry a subnet: the first adapter found on it stands for it.
            _adapters = NetworkAdapter.Current().GroupBy(a => a.Subnet()).Select(g => g.First()).ToList();
        }

        public uint Size() { return (uint)_adapters.Count; }
        public NetworkAdapter SubnetAt(uint index) { return _adapters[(int)index]; }
        public void Dispose() { }
    }

    public class Library : IDisposable
    {
        private ControlPointStack _cp;

        public static Library Create(InitParams initParams)
        {
            return new Library();
        }

        /// <summary>Starts the control point on the adapter of the given subnet.</summary>
        public ControlPointStack StartCp(uint subnet)
        {
            var adapter = NetworkAdapter.Current().FirstOrDefault(a => a.Subnet() == subnet);
            if (adapter == null)
                throw new LibraryException("no network adapter on subnet " + subnet.ToString("x"));
            _cp = new ControlPointStack(adapter);
            return _cp;
        }

        /// <summary>Moves the running control point to another adapter; later searches, actions and
        /// subscriptions go out from there.</summary>
        public void SetCurrentSubnet(NetworkAdapter adapter)
        {
            if (_cp != null)
                _cp.Adapter = adapter;
        }

        public void Dispose()
        {
            _cp = null;
        }
    }

    public class LibraryException : Exception
    {
        public LibraryException(string message) : base(message) { }
    }

    public class ControlPointStack
    {
        internal ControlPointStack(NetworkAdapter adapter)
        {
            Adapter = adapter;
        }

        internal volatile NetworkAdapter Adapter;
    }
}
