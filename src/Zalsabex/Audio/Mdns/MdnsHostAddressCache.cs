namespace Zalsabex.Audio.Mdns;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;

/// <summary>
/// Last-known address per advertised hostname, together with the address
/// of the responder that supplied it.
/// </summary>
public sealed class MdnsHostAddressCache
{
    private readonly Object _lock = new Object();
    /// <summary>
    /// The key comparer ignores case to match IsSameHost, so "Host.local" and "host.local" share
    /// one entry.
    /// </summary>
    private readonly Dictionary<String, Tuple<IPAddress?, IPAddress?>> _addresses =
        new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Whether two advertised hostnames name the same host. DNS names
    /// are case-insensitive, so the comparison ignores case.
    /// </summary>
    public static Boolean IsSameHost(String a, String b) =>
        String.Equals(a, b, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Matches on the device's Name, which MdnsSrvAddressUpdate.Apply sets to the SRV target
    /// hostname.
    /// </summary>
    public static List<MdnsDiscoveryData> OnHost(IEnumerable<MdnsDiscoveryData> devices, String hostname) =>
        devices.Where(device => IsSameHost(device.Name, hostname)).ToList();

    public void Set(String hostname, IPAddress? address, IPAddress? responder)
    {
        lock (_lock)
        {
            // Each call replaces the whole pair, so a null address or responder overwrites an
            // earlier non-null one.
            _addresses[hostname] = new Tuple<IPAddress?, IPAddress?>(address, responder);
        }
    }

    /// <summary>Null when the hostname has never been set; otherwise the
    /// last (address, responder) pair, whose parts may themselves be
    /// null.</summary>
    public Tuple<IPAddress?, IPAddress?>? TryGet(String hostname)
    {
        lock (_lock)
        {
            _addresses.TryGetValue(hostname, out Tuple<IPAddress?, IPAddress?>? result);
            return result;
        }
    }
}
