using System.Net.NetworkInformation;
using Zalsabex.Network.Platform.Shared;

namespace Zalsabex.Network.Platform.Windows;

/// <summary>
/// Answers from .NET's network-change events: any usable interface counts as reachable.
/// </summary>
public sealed class WindowsNetworkReachability : NetworkReachabilityBase
{
    protected override void Start()
    {
        // The current state is reported once, as unchanged, before the events deliver changes.
        _Answer(false);
        NetworkChange.NetworkAddressChanged += (_, _) => _Answer(true);
        NetworkChange.NetworkAvailabilityChanged += (_, _) => _Answer(true);
    }

    void _Answer(bool changed)
    {
        Status = NetworkInterface.GetIsNetworkAvailable() ? NetworkStatus.ReachableViaWifi : NetworkStatus.NotReachable;
        IsLAN = true;
        if (changed)
        {
            OnReachabilityChanged();
        }
    }
}
