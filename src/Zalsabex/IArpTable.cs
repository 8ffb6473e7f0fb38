using System.Net;

namespace Zalsabex;

/// <summary>
/// Reads the host's ARP table.
/// </summary>
public interface IArpTable
{
    /// <summary>Returns the IP addresses currently present in the host's ARP table.</summary>
    IPAddress[] GetArpIPs();
}
