/*
 * Combines four host network services (reachability, policy, multicast interfaces, ARP table) into
 * one object and exposes each through a static property. The static Create method builds that
 * object by resolving every service from a container, and the static accessors read it back
 * through Instance, which is inherited from the base resolver class.
 */
namespace Zalsabex;

/// <summary>
/// Network-side access gateway. Composes the network services supplied by the platform container
/// into a single access object and exposes them as shared static accessors.
/// </summary>
public class NetworkAccess : Zalsabex.Platform.PlatformAccessResolver<NetworkAccess>, Zalsabex.Platform.IPlatformAccess<NetworkAccess>
{
    readonly INetworkReachability _networkReachability;
    readonly INetworkPolicy _networkPolicy;
    readonly IMulticastInterface _multicastInterface;
    readonly IArpTable _arpTable;

    /// <summary>
    /// Stores each service as given, with no null checks; the readonly fields cannot be changed
    /// after construction.
    /// </summary>
    public NetworkAccess(
        INetworkReachability networkReachability,
        INetworkPolicy networkPolicy,
        IMulticastInterface multicastInterface,
        IArpTable arpTable)
    {
        _networkReachability = networkReachability;
        _networkPolicy = networkPolicy;
        _multicastInterface = multicastInterface;
        _arpTable = arpTable;
    }

    /// <summary>
    /// This is an explicit static interface implementation, so it can only be called through
    /// IPlatformAccess&lt;NetworkAccess&gt;, not as NetworkAccess.Create.
    /// </summary>
    static NetworkAccess Zalsabex.Platform.IPlatformAccess<NetworkAccess>.Create(Zalsabex.Platform.IContainer container)
        => new NetworkAccess(
            container.Resolve<INetworkReachability>(),
            container.Resolve<INetworkPolicy>(),
            container.Resolve<IMulticastInterface>(),
            container.Resolve<IArpTable>());

    /// <summary>
    /// Each accessor reads Instance on every call rather than caching it.
    /// </summary>
    public static INetworkReachability NetworkReachability => Instance._networkReachability;
    public static INetworkPolicy NetworkPolicy => Instance._networkPolicy;
    public static IMulticastInterface MulticastInterface => Instance._multicastInterface;
    public static IArpTable ArpTable => Instance._arpTable;
}
