using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Zalsabex.Network.Platform.Windows;

/// <summary>
/// Windows picks a multicast interface by its index, so each IPv4 address maps to the index of the
/// interface that holds it.
/// </summary>
public sealed class WindowsMulticastInterface : IMulticastInterface
{
    public bool NamesInterfaceByIndex => true;

    public Dictionary<IPAddress, int> LookupInterfaceIndexes()
    {
        var indexes = new Dictionary<IPAddress, int>();
        foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
        {
            if (!nic.Supports(NetworkInterfaceComponent.IPv4))
                continue;
            var properties = nic.GetIPProperties();
            var index = properties.GetIPv4Properties().Index;
            foreach (var address in properties.UnicastAddresses)
                if (address.Address.AddressFamily == AddressFamily.InterNetwork)
                    indexes[address.Address] = index;
        }
        return indexes;
    }
}
