namespace Zalsabex.Audio.Mdns;

using System;
using System.Net;

/// <summary>
/// Folds one SRV answer into a device record.
/// </summary>
public static class MdnsSrvAddressUpdate
{
    /// <summary>
    /// Whether the caller should look the target up afresh. A resolved
    /// address is a new answer and stands on its own; a carried-over
    /// address stands only if the target hostname is the one that earned
    /// it.
    /// </summary>
    public static Boolean Apply(
        MdnsDiscoveryData data, String targetHost, Int32 port, Int32 ttl,
        IPAddress? resolvedAddr, IPAddress? resolvedResponder)
    {
        // Port and TTL always take the latest answer, whichever address branch follows.
        data.Port = port;
        data.TTL = ttl;
        // A freshly resolved address overrides whatever was held before, even when the hostname
        // changed.
        if (resolvedAddr != null)
        {
            data.Address = resolvedAddr;
            data.ResponderAddress = resolvedResponder;
            data.Name = targetHost;
            return false;
        }
        // The comparison must use the old Name before it is overwritten on the next line.
        Boolean sameHost = MdnsHostAddressCache.IsSameHost(data.Name, targetHost);
        data.Name = targetHost;
        if (!sameHost)
        {
            // An address learned under a different hostname no longer applies, so it is cleared
            // and a fresh lookup is forced.
            data.Address = null;
            data.ResponderAddress = null;
        }
        // With the same host, a carried-over address stands and no lookup is needed. Otherwise the
        // caller must look the target up.
        return data.Address == null;
    }
}
