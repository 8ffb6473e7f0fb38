namespace Zalsabex;

/// <summary>
/// Receiver for reachability state reported by the platform.
/// </summary>
public interface IReachabilityReport
{
    /// <summary>Whether the network is currently reachable.</summary>
    bool Reachable { set; }

    /// <summary>Whether the current network is a LAN, or <c>null</c> when unknown.</summary>
    bool? IsLAN { set; }

    /// <summary>Called when reachability changes.</summary>
    void OnReachabilityChanged();

    /// <summary>Forces the local address snapshot to re-enumerate.</summary>
    void InvalidateAddressSnapshot();
}
