/*
 * Reports macOS network reachability by turning SystemConfiguration flags into a status value. The
 * base class is built with the native SystemConfiguration bindings, and two of its hooks are
 * overridden here. Schedule attaches a reachability target to a run loop, and Answer converts the
 * flags it receives into Status.
 */
using System;
using OSXUtils;
using Zalsabex.Network.Platform.Apple;
using Zalsabex.Network.Platform.Shared;

namespace Zalsabex.Network.Platform.MacOS;

public sealed class MacNetworkReachability : SystemConfigurationReachabilityBase
{
    public MacNetworkReachability()
        : base(new MacSCNetworkReachability())
    {
    }

    /// <summary>
    /// Status and IsLAN are updated on every call, but listeners are notified only when changed is
    /// true. IsLAN is set to true whatever the flags say.
    /// </summary>
    protected override void Answer(SCNetworkReachabilityFlags flags, bool changed)
    {
        Status = _Convert(flags);
        IsLAN = true;
        if (changed)
        {
            OnReachabilityChanged();
        }
    }

    /// <summary>
    /// Registers the target in the default mode of the run loop that RunLoopHelper returns.
    /// </summary>
    protected override void Schedule(IntPtr target)
    {
        SCNetworkReachability.ScheduleWithRunLoop(
            target,
            RunLoopHelper.GetRunLoop(),
            CoreFoundation.kCFRunLoopDefaultMode);
    }

    /// <summary>
    /// Maps flags to only two outcomes, NotReachable or ReachableViaWifi. For example,
    /// Reachable|ConnectionRequired|ConnectionOnTraffic yields ReachableViaWifi, while adding
    /// InterventionRequired to those flags yields NotReachable.
    /// </summary>
    private static NetworkReachabilityBase.NetworkStatus _Convert(SCNetworkReachabilityFlags flags)
    {
        if ((flags & SCNetworkReachabilityFlags.kSCNetworkReachabilityFlagsReachable) == 0)
        {
            return NetworkReachabilityBase.NetworkStatus.NotReachable;
        }
        else if ((flags & SCNetworkReachabilityFlags.kSCNetworkReachabilityFlagsConnectionRequired) == 0)
        {
            return NetworkReachabilityBase.NetworkStatus.ReachableViaWifi;
        }
        else if ((flags & SCNetworkReachabilityFlags.kSCNetworkReachabilityFlagsConnectionOnDemand) != 0 ||
                 (flags & SCNetworkReachabilityFlags.kSCNetworkReachabilityFlagsConnectionOnTraffic) != 0)
        {
            if ((flags & SCNetworkReachabilityFlags.kSCNetworkReachabilityFlagsInterventionRequired) == 0)
            {
                return NetworkReachabilityBase.NetworkStatus.ReachableViaWifi;
            }
        }
        // Reached when a connection is required but cannot start on demand or on traffic, or when
        // it needs user intervention.
        return NetworkReachabilityBase.NetworkStatus.NotReachable;
    }
}
