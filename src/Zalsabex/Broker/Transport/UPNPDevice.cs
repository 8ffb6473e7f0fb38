/*
 * Contract for a device: model, client, manager, endpoint id, local IP and a volume flag; only
 * ZoneCoordinator has a setter.
 */
namespace Zalsabex.Broker.Transport
{
    public interface UPNPDevice
    {
        string InternalModel { get; }
        UPNPClient Client { get; }
        UPNPDeviceManager Manager { get; }
        Sooid EndpointId { get; }
        string LocalIP { get; }
        string ZoneCoordinator { get; set; }
        string DeviceId { get; }
        bool DisableVolume { get; }
    }
}
