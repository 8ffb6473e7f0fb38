namespace Zalsabex.Network.Platform.Shared;

/// <summary>
/// Holds the report a platform's watcher answers into: Start begins watching, and the platform
/// sets Status and IsLAN, then calls OnReachabilityChanged when the state changed.
/// </summary>
public abstract class NetworkReachabilityBase : INetworkReachability
{
    public enum NetworkStatus
    {
        NotReachable,
        ReachableViaWifi,
    }

    IReachabilityReport _report;
    NetworkStatus _status;

    public void Watch(IReachabilityReport report)
    {
        _report = report;
        Start();
    }

    protected abstract void Start();

    protected NetworkStatus Status
    {
        get => _status;
        set
        {
            _status = value;
            _report.Reachable = value != NetworkStatus.NotReachable;
        }
    }

    protected bool? IsLAN
    {
        set => _report.IsLAN = value;
    }

    /// <summary>
    /// The local addresses may have changed with the network, so the snapshot is dropped before
    /// listeners hear of the change.
    /// </summary>
    protected void OnReachabilityChanged()
    {
        _report.InvalidateAddressSnapshot();
        _report.OnReachabilityChanged();
    }
}
