using System.Collections.Generic;
using System.IO;
using System.Net;

namespace Zalsabex.Network.Platform.Windows;

/// <summary>
/// Reads the neighbour entries the kernel publishes in /proc/net/arp: the IP address is the first
/// column and a zero hardware address marks an incomplete entry. A host without that file answers
/// an empty table.
/// </summary>
public sealed class WindowsArpTable : IArpTable
{
    const string ArpFile = "/proc/net/arp";

    public IPAddress[] GetArpIPs()
    {
        var ips = new HashSet<IPAddress>();
        if (!File.Exists(ArpFile))
            return [];
        // The first line is the column header.
        foreach (var line in File.ReadLines(ArpFile).Skip(1))
        {
            var columns = line.Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
            if (columns.Length >= 4 && columns[3] != "00:00:00:00:00:00" && IPAddress.TryParse(columns[0], out var ip))
                ips.Add(ip);
        }
        return [.. ips];
    }
}
