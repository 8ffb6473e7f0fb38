namespace Zalsabex.Audio.Mdns;

using System;
using System.Collections.Generic;

/// <summary>
/// Per-response record of the TTL seen for each device, keyed by device
/// id. A TTL of zero is mDNS's goodbye signal; once a device has been
/// observed with TTL 0 in this response, later observations do not
/// overwrite it.
/// </summary>
public sealed class MdnsPacketTtls
{
    private readonly Dictionary<String, Int32> _ttlByDeviceId = new();

    public void Observe(String? deviceId, Int32 ttl)
    {
        if (deviceId == null)
        {
            return;
        }
        // Goodbye is sticky within one response. For example, Observe(id, 0) then Observe(id, 120)
        // still resolves to 0.
        if (_ttlByDeviceId.TryGetValue(deviceId, out Int32 existing) && existing == 0)
        {
            return;
        }
        // A nonzero TTL replaces an earlier nonzero one, so the last live value seen wins.
        _ttlByDeviceId[deviceId] = ttl;
    }

    public Boolean TryResolve(String? deviceId, out Int32 ttl)
    {
        if (deviceId == null)
        {
            // The out value is meaningless on false; 0 here must not be read as a goodbye.
            ttl = 0;
            return false;
        }
        return _ttlByDeviceId.TryGetValue(deviceId, out ttl);
    }
}
