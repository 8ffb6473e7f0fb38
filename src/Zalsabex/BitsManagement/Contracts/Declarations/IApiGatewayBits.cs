/*
 * Base bits: three phases of routing HTTP traffic through the API gateway, DNS resolution
 * preferences, the lifetime of a cached list of interface addresses, bridge analytics, performance
 * and statistics timers, and the log file limit. The gateway phases split traffic by kind of
 * domain: non-critical, critical and third-party. Some properties set an explicit Path, and
 * numeric bits carry Unit and Clamp attributes that give their unit and bounds.
 */
using Zalsabex;

namespace Zalsabex.BitsManagement.Contracts.Declarations
{
    [BitGroup("zalsabex.base")]
    public interface IApiGatewayBits : ITypedBitGroup
    {
        /// <summary>
        /// Each gateway phase sets an explicit snake_case Path, while most other properties in this
        /// group set none.
        /// </summary>
        [Bit("This bit causes all HTTP access to non-critical domains (i.e. not important stuff like bits, updates, accounts, download, auth) to go through our API gateway. See https://notes.example/gateway-plan?view", Path = "api_gateway_phase_1")]
        bool ApiGatewayPhase1 => false;

        [Bit("This bit causes all HTTP access tocritical domains (i.e. important stuff like bits, updates, accounts, download, auth) to go through our API gateway. See https://notes.example/gateway-plan?view", Path = "api_gateway_phase_2")]
        bool ApiGatewayPhase2 => false;

        [Bit("This bit causes all HTTP access to third parties like TIDAL/Qobuz to go through our API gateway. See https://notes.example/gateway-plan?view", Path = "api_gateway_phase_3")]
        bool ApiGatewayPhase3 => false;

        /// <summary>
        /// This bit and the Dotnet variant below are separate switches, both on by default, so
        /// turning one off leaves the other in effect.
        /// </summary>
        [Bit("enable ipv4 preference when resolving DNS in Zalsabex. Set to false if it causes problems.")]
        bool DnsEnableIpv4Preference => true;

        [Bit("enable ipv4 preference when resolving DNS in Zalsabex using .NET. Set to false if it causes problems.")]
        bool DnsEnableIpv4PreferenceDotnet => true;

        [Bit("Remove the delay before public DNS requests when local DNS fails too often. Public DNS requests normally start slightly after the .NET DNS request. When local DNS has failed 10 or more times in the last 10 minutes, this makes them start at the same time. When it is off, the delay is always present. Client applications only.")]
        bool DnsSkipPublicDelayIfLocalIsBad => true;

        /// <summary>
        /// The explicit Path puts this bit under a dotted sub-path of the group, not directly under
        /// it.
        /// </summary>
        [Bit("[INFERRED] The longest time that the cached list of network interface addresses is used before the interfaces are enumerated again. An address change also clears the cache. The max age covers a link that goes down with its address in place, which raises no address change.", Path = "ipaddresses.snapshot_max_age")]
        [Unit("s")]
        [Clamp<double>(0, 3600)]
        double IpaddressesSnapshotMaxAge => 10;

        [Bit("[INFERRED] Let ZalsabexBridgeHelper send its analytics events. When it is off, each batch of stored events is deleted and not sent. The helper reads the bit for each batch, so a change takes effect on the next batch.")]
        bool BridgeAnalyticsEnabled => true;

        [Bit("[INFERRED] Turn on performance timers. Each instrumented section is timed, and when the outermost section on a thread takes longer than the display threshold, the full nested start and end trace is written to the debug log. Read once when the application starts.")]
        bool EnablePerfTimers => false;

        [Bit("[INFERRED] Turn on statistics timers. They add up the total time spent in each named section and write the totals to the debug log every 15 seconds, largest first. Read once when the application starts.")]
        bool EnableStatTimers => false;

        /// <summary>
        /// This is the display threshold EnablePerfTimers compares against. It matters only while
        /// that bit is on and, unlike the other two numeric bits here, has no Clamp.
        /// </summary>
        [Bit("perftimers with a total time below this number will not print.")]
        [Unit("ms")]
        int PerfTimersDisplaythresholdMs => 15;

        [Bit("The maximum number of log files before rolling off old files.")]
        [Clamp(2, 1000)]
        int MaxLogFiles => 20;
    }
}
