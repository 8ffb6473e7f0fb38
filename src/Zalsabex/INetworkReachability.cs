namespace Zalsabex;

/// <summary>
/// Surfaces host network state changes to the discovery core.
/// </summary>
public interface INetworkReachability
{
    /// <summary>
    /// Starts observing host network-change events and reporting them through the supplied report.
    /// </summary>
    void Watch(IReachabilityReport report);
}
