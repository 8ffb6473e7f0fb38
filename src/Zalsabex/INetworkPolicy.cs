namespace Zalsabex;

/// <summary>
/// Host capability and policy flags the discovery core uses for filtering, caching and
/// discovery-mode decisions.
/// </summary>
public interface INetworkPolicy
{
    /// <summary>True on platforms where link-local addresses are filtered out.</summary>
    bool FiltersLinkLocalAddresses { get; }

    /// <summary>True on platforms that ban an address that repeatedly fails.</summary>
    bool BansRepeatedBadAddress { get; }

    /// <summary>True on platforms that run unicast discovery in addition to multicast discovery.</summary>
    bool DualModeUnicastDiscovery { get; }

    /// <summary>True on platforms where interface addresses may be cached.</summary>
    bool CachesInterfaceAddresses { get; }
}
