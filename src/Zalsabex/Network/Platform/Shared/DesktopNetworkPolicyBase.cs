namespace Zalsabex.Network.Platform.Shared;

/// <summary>
/// The desktop policy: link-local addresses are kept, no address is banned, interface addresses are
/// read fresh each time, and unicast discovery runs beside multicast discovery.
/// </summary>
public abstract class DesktopNetworkPolicyBase : INetworkPolicy
{
    public bool FiltersLinkLocalAddresses => false;

    public bool BansRepeatedBadAddress => false;

    public bool DualModeUnicastDiscovery => true;

    public bool CachesInterfaceAddresses => false;
}
