/*
 * Declares twelve settings on the base path: nine booleans, one double and two integers, with
 * every getter querying BitsRuntime again on each access. Subscribe wires one raw subscription per
 * key to a single shared callback and bundles them into one handle, so the caller cannot tell
 * which key changed and must re-read whatever it needs. Each key string appears twice, once in its
 * getter and once in the subscription list, and both copies must stay in step.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Zalsabex.BitsManagement;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

internal sealed class ApiGatewayBits : IApiGatewayBits, ITypedBitGroup
{
    public string Path => "zalsabex.base";

    public bool ApiGatewayPhase1 => BitsRuntime.GetBool("zalsabex.base.api_gateway_phase_1", false);
    public bool ApiGatewayPhase2 => BitsRuntime.GetBool("zalsabex.base.api_gateway_phase_2", false);
    public bool ApiGatewayPhase3 => BitsRuntime.GetBool("zalsabex.base.api_gateway_phase_3", false);
    public bool DnsEnableIpv4Preference => BitsRuntime.GetBool("zalsabex.base.dns_enable_ipv4_preference", true);
    public bool DnsEnableIpv4PreferenceDotnet => BitsRuntime.GetBool("zalsabex.base.dns_enable_ipv4_preference_dotnet", true);
    public bool DnsSkipPublicDelayIfLocalIsBad => BitsRuntime.GetBool("zalsabex.base.dns_skip_public_delay_if_local_is_bad", true);
    /// <summary>
    /// This key has an extra dotted segment under the base path, and its default of 10.0 sits
    /// inside the 0.0 to 3600.0 bounds passed to the clamped getter.
    /// </summary>
    public double IpaddressesSnapshotMaxAge => BitsRuntime.GetDoubleClamped("zalsabex.base.ipaddresses.snapshot_max_age", 10.0, 0.0, 3600.0);
    public bool BridgeAnalyticsEnabled => BitsRuntime.GetBool("zalsabex.base.bridge_analytics_enabled", true);
    public bool EnablePerfTimers => BitsRuntime.GetBool("zalsabex.base.enable_perf_timers", false);
    public bool EnableStatTimers => BitsRuntime.GetBool("zalsabex.base.enable_stat_timers", false);
    /// <summary>
    /// This value is read with plain GetInt, so no bounds are passed for it, unlike MaxLogFiles
    /// below.
    /// </summary>
    public int PerfTimersDisplaythresholdMs => BitsRuntime.GetInt("zalsabex.base.perf_timers_displaythreshold_ms", 15);
    /// <summary>
    /// The default of 20 lies within the bounds of 2 to 1000 passed here.
    /// </summary>
    public int MaxLogFiles => BitsRuntime.GetIntClamped("zalsabex.base.max_log_files", 20, 2, 1000);

    public IDisposable Subscribe(SynchronizationContext? context, Action onAnyChanged)
    {
        if (onAnyChanged is null) throw new ArgumentNullException(nameof(onAnyChanged));

        // A property added above also needs its key in this list, or changes to it will not invoke
        // the callback.
        return new CompositeSubscription(new List<IDisposable>
        {
            BitsRuntime.SubscribeRaw("zalsabex.base.api_gateway_phase_1", context, onAnyChanged),
            BitsRuntime.SubscribeRaw("zalsabex.base.api_gateway_phase_2", context, onAnyChanged),
            BitsRuntime.SubscribeRaw("zalsabex.base.api_gateway_phase_3", context, onAnyChanged),
            BitsRuntime.SubscribeRaw("zalsabex.base.dns_enable_ipv4_preference", context, onAnyChanged),
            BitsRuntime.SubscribeRaw("zalsabex.base.dns_enable_ipv4_preference_dotnet", context, onAnyChanged),
            BitsRuntime.SubscribeRaw("zalsabex.base.dns_skip_public_delay_if_local_is_bad", context, onAnyChanged),
            BitsRuntime.SubscribeRaw("zalsabex.base.ipaddresses.snapshot_max_age", context, onAnyChanged),
            BitsRuntime.SubscribeRaw("zalsabex.base.bridge_analytics_enabled", context, onAnyChanged),
            BitsRuntime.SubscribeRaw("zalsabex.base.enable_perf_timers", context, onAnyChanged),
            BitsRuntime.SubscribeRaw("zalsabex.base.enable_stat_timers", context, onAnyChanged),
            BitsRuntime.SubscribeRaw("zalsabex.base.perf_timers_displaythreshold_ms", context, onAnyChanged),
            BitsRuntime.SubscribeRaw("zalsabex.base.max_log_files", context, onAnyChanged),
        });
    }
}
