using System;
using Zalsabex;

namespace Eldelin;

/// <summary>
/// Whether the network can be reached, as the platform's watcher (NetworkAccess.NetworkReachability)
/// reports it; ReachabilityChanged tells listeners when that changed.
/// </summary>
public class NetworkReachability : IReachabilityReport
{
    public enum NetworkStatus
    {
        NotReachable,
        Reachable,
        ReachableViaWifi,
    }

    static readonly object _lock = new object();
    static NetworkReachability _instance;

    /// <summary>
    /// The one report of this program; the first read starts the platform's watcher on it.
    /// </summary>
    public static NetworkReachability Instance
    {
        get
        {
            lock (_lock)
            {
                if (_instance == null)
                {
                    _instance = new NetworkReachability();
                    NetworkAccess.NetworkReachability.Watch(_instance);
                }
                return _instance;
            }
        }
    }

    public NetworkStatus Status { get; private set; } = NetworkStatus.Reachable;

    public bool? IsLAN { get; private set; }

    public event Action<NetworkReachability> ReachabilityChanged;

    bool IReachabilityReport.Reachable
    {
        set => Status = value ? NetworkStatus.Reachable : NetworkStatus.NotReachable;
    }

    bool? IReachabilityReport.IsLAN
    {
        set => IsLAN = value;
    }

    void IReachabilityReport.OnReachabilityChanged()
    {
        ReachabilityChanged?.Invoke(this);
    }

    /// <summary>
    /// This report keeps no copy of the local addresses, so there is nothing to drop.
    /// </summary>
    void IReachabilityReport.InvalidateAddressSnapshot()
    {
    }
}
