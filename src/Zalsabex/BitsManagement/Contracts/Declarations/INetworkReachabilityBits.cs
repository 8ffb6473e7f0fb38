/*
 * Declares the reachability tuning under zalsabex.broker.core.network_reachability. It holds a
 * simulation switch, two throttle values in seconds that limit how often change events fire, and
 * the poll interval used on Windows and Linux.
 */
using Zalsabex.BitsManagement;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

[BitGroup("zalsabex.broker.core.network_reachability")]
public interface INetworkReachabilityBits : ITypedBitGroup
{
    [Bit("For simulating network reachability changes, to be used with (zalsabex.broker.core.network_reachability.throttle_min_interval) and (zalsabex.broker.core.network_reachability.throttle_rate_interval)")]
    public bool SimulateNetworkReachability => false;

    [Bit("Network Reachability Debounce time, don't fire an event if it triggers again in less than this")]
    [Unit("s")]
    [Clamp<double>(0.0, 86400.0)]
    public double ThrottleMinInterval => 3.0;

    /// <summary>
    /// The Clamp floor of 0.001 s keeps this interval above zero. The default is 60 s, and
    /// ThrottleMinInterval still requires at least 3 s between events.
    /// </summary>
    [Bit("Network Reachability - ThrottleRateInterval, Max average rate")]
    [Unit("s")]
    [Clamp<double>(0.001, 86400.0)]
    public double ThrottleRateInterval => 60.0;

    /// <summary>
    /// The Clamp enforces the one-second floor that the description mentions.
    /// </summary>
    [Bit("[INFERRED] On Windows and Linux, how often the reachability watcher asks the operating system whether a network is available. A change in the answer raises a reachability change. Values below one second are treated as one second.")]
    [Unit("s")]
    [Clamp<double>(1.0, double.MaxValue)]
    public double AvailabilityPollInterval => 5.0;
}
