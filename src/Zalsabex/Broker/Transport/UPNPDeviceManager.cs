/*
 * Contract through which a device manager receives zone state as a string.
 */
using Zalsabex.Http;

namespace Zalsabex.Broker.Transport
{
    public interface UPNPDeviceManager
    {
        void OnZoneUpdate(string zonestate);
    }
}
